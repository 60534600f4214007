/*
 * Defines the exception TCClient throws whenever a TeamCity GET or POST returns a status other
 * than OK, with the status code and reason phrase in the message.
 */
using System;
using System.Runtime.Serialization;

namespace FennoRo.TeamCity
{
    /// <summary>
    /// Generic failure for the TCClient
    /// </summary>
    [Serializable]
    public class TCException : Exception
    {
        public TCException()
        {
        }

        public TCException(string message) : base(message)
        {
        }

        public TCException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, as the Serializable attribute expects.
        /// </summary>
        protected TCException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
