using System;

namespace SoldeVex
{
    /// <summary>
    /// Thrown when a signature or its timestamp cannot be read or does not verify
    /// </summary>
    public class DSVerificationFailedException : Exception
    {
        /// <summary>
        /// Creates the exception with the given message
        /// </summary>
        /// <param name="message">Reason of the failure</param>
        public DSVerificationFailedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates the exception with the given message and the exception that caused it
        /// </summary>
        /// <param name="message">Reason of the failure</param>
        /// <param name="innerException">The exception that caused the failure</param>
        public DSVerificationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
