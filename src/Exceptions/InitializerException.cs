/*
 * Exception that records which initializer kind failed and wraps the underlying cause.
 */
using System;

namespace POPsAPI.Exceptions
{
    public class InitializerException : Exception
    {
        public enum Type
        {
            DbInitializer,
            POSInitiallizer,
        }

        /// <summary>
        /// Set only by the constructor and read-only afterwards.
        /// </summary>
        public InitializerException.Type ErrorType { get; private set; }

        public InitializerException(InitializerException.Type errorType, string message, Exception innerEx) : base(message, innerEx)
        {
            ErrorType = errorType;
        }

    }
}
