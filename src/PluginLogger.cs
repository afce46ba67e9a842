/*
 * Wraps PluginContext.Log and can prefix each message with a source tag. Info messages can also
 * carry a batch id that is fixed per logger instance, so lines from one instance can be grouped.
 * WaitAndLog takes a flag held by the caller, so repeated calls log their message only once.
 */
using System;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.PrideNix
{
    public class PluginLogger
    {
        private readonly TimeSpan LogDelay = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Generated once per instance and added to each info line logged with withBatchId left
        /// true.
        /// </summary>
        private readonly Guid _messageBatchId = Guid.NewGuid();

        public void LogInfo(string message, string source = "", bool withBatchId = true)
        {
            string chosenMessage = withBatchId
                ? GetResultMessageWithBatchId(message, source)
                : GetResultMessage(message, source);

            PluginContext.Log.Info(chosenMessage);
        }

        public void LogError(string message, string source = "")
        {
            string fullMessage = GetResultMessage(message, source);
            PluginContext.Log.Error(fullMessage);
        }

        public void WaitAndLog(string message, ref bool isWaitMessageAlreadyLogged)
        {
            if (!isWaitMessageAlreadyLogged)
            {
                LogInfo(message);

                isWaitMessageAlreadyLogged = true;
            }

            // Runs on every call, even after the message is logged, so each call blocks the
            // calling thread for three seconds.
            Task.Delay(LogDelay).Wait();
        }

        private string GetResultMessage(string message, string source)
        {
            return string.IsNullOrWhiteSpace(source)
                ? message
                : $"[{source}]: {message}";
        }

        private string GetResultMessageWithBatchId(string message, string source)
        {
            return string.IsNullOrWhiteSpace(source)
                ? $"[MessageBatchId: {_messageBatchId}]: {message}"
                : $"[MessageBatchId: {_messageBatchId}] [{source}]: {message}";
        }
    }
}
