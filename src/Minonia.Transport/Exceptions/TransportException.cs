/*
 * Base type for transport errors, so callers can catch transport failures, including
 * PortInUseException, with one catch clause.
 */
using System;
using System.Runtime.Serialization;

namespace Minonia.Transport.Exceptions
{
    [Serializable]
    public class TransportException : Exception
    {
        public TransportException()
        { }

        public TransportException(string message)
            : base(message)
        { }

        public TransportException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected TransportException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Adds nothing to Exception.ToString; PortInUseException replaces it with a shorter form.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
