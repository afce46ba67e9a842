/*
 * Custom exception with the three standard constructors. ExceptionHelper matches it as a separate
 * case when logging.
 */
using System;

namespace Brarovo.Front.Api.PrideNix.Services
{
    public class UserDefinedException : Exception
    {
        public UserDefinedException() { }

        public UserDefinedException(string message) : base(message) { }

        public UserDefinedException(string message, Exception innerException)
            : base (message, innerException) { }
    }
}
