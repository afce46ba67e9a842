/*
 * JSON-RPC exception whose constructors both set error code -33000, so callers receive that code
 * in the error response.
 */
using StreamJsonRpc;

namespace Brarovo.Front.Api.PrideNix.Rpc
{
    public class RpcException : LocalRpcException
    {
        /// <summary>
        /// Field initializers run before the base constructor, so both constructor bodies see this
        /// value.
        /// </summary>
        private readonly int _errorCode = -33000;

        public RpcException(string message) : base(message)
        {
            base.ErrorCode = _errorCode;
        }

        protected RpcException(string message, System.Exception innerException) : base(message, innerException)
        {
            base.ErrorCode = _errorCode;
        }
    }
}
