/*
 * Defines the exception for failed deserialization, an ApplicationException subtype whose
 * constructors pass the message and cause straight to the base class unchanged.
 */
using System;

namespace Halfling.Serialization
{
    /// <summary>
    /// Exception thrown during deserialization.
    /// </summary>
    public class DeserializeException : ApplicationException
    {
        public DeserializeException() { }

        public DeserializeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps a lower-level error, which stays reachable through InnerException for whoever
        /// catches this one.
        /// </summary>
        public DeserializeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
