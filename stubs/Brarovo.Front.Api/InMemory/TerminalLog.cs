// Stand-in for the Brarovo Front host API: the plug-in log, written to the console and to the plug-in's log file.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Brarovo.Front.Api.InMemory
{
    /// <summary>
    /// Each line: time, thread, level, message. Lines go to standard output and are appended to the
    /// log file, which others may read (and write) while it is open.
    /// </summary>
    internal sealed class TerminalLog : ILog
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private readonly object _sync = new object();

        public TerminalLog(string filePath)
        {
            FilePath = filePath;
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        public string FilePath { get; }

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void Error(string message) => Write("ERROR", message);

        public void Error(string message, Exception exception) => Write("ERROR", message + Environment.NewLine + exception);

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {level} {message}";
            lock (_sync)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
                using (var stream = new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                using (var writer = new StreamWriter(stream, Utf8))
                {
                    writer.WriteLine(line);
                }
            }
        }
    }
}
