// Stand-in for the Brarovo Front host API: exceptions for entities changed or locked elsewhere.
using System;

namespace Brarovo.Front.Api.Exceptions
{
    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message)
        {
        }
    }

    public class EntityModifiedException : Exception
    {
        public EntityModifiedException(string message) : base(message)
        {
        }
    }
}
