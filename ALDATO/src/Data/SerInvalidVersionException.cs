/*
 * Thrown by DeserializeObjects when a stream's version number is higher than
 * SerializationContext.CurrentVersion; it offers the standard exception constructors plus the
 * protected one needed for Serializable.
 */
using System;
using System.Runtime.Serialization;

namespace ALDATO.Data
{
    [Serializable()]
    public class SerInvalidVersionException : System.Exception
    {
        public SerInvalidVersionException() : base() { }
        public SerInvalidVersionException(string message) : base(message) { }
        public SerInvalidVersionException(string message, System.Exception inner) : base(message, inner) { }

        protected SerInvalidVersionException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
