/*
 * Provides extension methods on ILog that prefix every message with the calling file name, line
 * and member, filled in by caller-info attributes, then hand it to Info, Warn or Error. Start and
 * finish markers add text plus the runtime type and JSON of the data, debug variants append only
 * the JSON, and the exception variants append messages and the stack trace. BaseMessage, Message
 * and Serialize build the parts, and LogMessage joins them with " :: ".
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.PrideNix.Extension
{
    static class PluginLog
    {
        private const string StartFunction = "Start";
        private const string FinishFunction = "Finish";
        /// <summary>
        /// Output is indented, reference loops are skipped so that self-referencing object graphs
        /// still serialize, and enums are written by name.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = new List<JsonConverter> { new Newtonsoft.Json.Converters.StringEnumConverter() },
        };

        public static void StartMethod(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(
                BaseMessage(functionName, lineNumber, filename),
                Message(StartFunction, text, data),
                log.Info);
        }

        public static void FinishMethod(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(
                BaseMessage(functionName, lineNumber, filename),
                Message(FinishFunction, text, data),
                log.Info);
        }

        /// <summary>
        /// Unlike StartMethod, this omits the data's type name, and with null data the message ends
        /// in a bare colon after the text.
        /// </summary>
        public static void DebugInfo(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(
                BaseMessage(functionName, lineNumber, filename), 
                $"{text}:{Serialize(data)}",
                log.Info);
        }

        /// <summary>
        /// Uses the same layout as DebugInfo but is written through log.Warn.
        /// </summary>
        public static void DebugWarn(this ILog log, string text = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(
                BaseMessage(functionName, lineNumber, filename), 
                $"{text}:{Serialize(data)}",
                log.Warn);
        }

        /// <summary>
        /// Puts the exception message and the inner exception message on separate lines, followed
        /// by the stack trace; when there is no inner exception, that line is left empty.
        /// </summary>
        public static void DebugError(this ILog log, string text, Exception ex,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(
                BaseMessage(functionName, lineNumber, filename), 
                $"{text}: ERROR: {ex.Message}{Environment.NewLine}{ex.InnerException?.Message}{Environment.NewLine} StackTrace: {ex?.StackTrace}",
                log.Error);
        }

        /// <summary>
        /// A string passed with an Exception binds to the overload above, so this one serves calls
        /// that pass the exception alone.
        /// </summary>
        public static void DebugError(this ILog log, Exception ex,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(
                BaseMessage(functionName, lineNumber, filename), 
                $"ERROR: {ex.Message}{Environment.NewLine}{ex.InnerException?.Message}  {Environment.NewLine}     StackTrace: {ex?.StackTrace}",
                log.Error);
        }

        /// <summary>
        /// errorText appears twice, once before and once after "ERROR:", followed by the serialized
        /// data.
        /// </summary>
        public static void DebugError(this ILog log, string errorText = "", object data = null,
            [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(
                BaseMessage(functionName, lineNumber, filename),
                $"{errorText}: ERROR: {errorText}:{Serialize(data)}",
                log.Error);
        }

        /// <summary>
        /// Null gives an empty string; otherwise the JSON starts on a new line, so indented output
        /// begins at the margin.
        /// </summary>
        private static string Serialize(object data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            return "\n" + JsonConvert.SerializeObject(data, _jsonSerializerSettings);
        }

        private static void LogMessage(string baseMessage, string content, Action<string> logMethod)
        {
            // A null log method turns the call into a no-op.
            logMethod?.Invoke(baseMessage + " :: " + content);
        }

        private static string BaseMessage(string functionName, long lineNumber, string filename)
        {
            // Path.GetFileName drops the directory from the compile-time path and keeps only the
            // file name.
            return $"(File: {Path.GetFileName(filename)}, line {lineNumber}), Function:: {functionName}";
        }

        /// <summary>
        /// Example: Message("Start", "load", 5) gives "Start:: load: System.Int32 is:\n5".
        /// </summary>
        private static string Message(string function, string text, object data)
        {
            var dataMessage = string.Empty;
            if (data != null)
            {
                dataMessage = $"{data.GetType()} is:{Serialize(data)}";
            }

            return function + ":: " + text + ": " + dataMessage;
        }
    }
}
