/*
 * Defines the exception for failed serialization, an ApplicationException subtype like the
 * deserialization one, whose constructors forward the message and cause unchanged.
 */
using System;

namespace Halfling.Serialization
{
    /// <summary>
    /// Exception thrown during serialization.
    /// </summary>
    public class SerializeException : ApplicationException
    {
        public SerializeException() { }

        public SerializeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps a lower-level error, which stays reachable through InnerException for whoever
        /// catches this one.
        /// </summary>
        public SerializeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
