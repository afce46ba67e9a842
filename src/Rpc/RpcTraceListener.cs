/*
 * Collects trace text in a buffer and, at each WriteLine, either drops it or writes it as one info
 * entry under the RpcService source.
 */
using Brarovo.Front.Api.PrideNix;
using System.Diagnostics;
using System.Text;

namespace Brarovo.Front.Api.PrideNix.Rpc
{
    public class RpcTraceListener : TraceListener
    {
        private readonly PluginLogger _logger;
        private readonly string _source = "RpcService";
        private StringBuilder _messageBuilder = new StringBuilder();

        public RpcTraceListener(PluginLogger logger)
        {
            Name = "RpcTraceListener";
            NeedIndent = false;
            _logger = logger;
        }

        public override void Write(string message)
        {
            _messageBuilder.Append(message);
        }

        public override void WriteLine(string message)
        {
            _messageBuilder.Append(message);

            // Lines containing "Information" anywhere, including text from earlier Write calls,
            // are dropped with the whole buffer.
            if (_messageBuilder.ToString().Contains("Information"))
            {
                _messageBuilder.Clear();
                return;
            }

            // Removes line breaks and pairs of spaces: "a\r\n   b" becomes "a b", since three
            // spaces leave one.
            _messageBuilder.Replace("\r\n", "").Replace("  ", "");
            _logger.LogInfo(_messageBuilder.ToString(), _source, false);
            _messageBuilder.Clear();
        }
    }
}
