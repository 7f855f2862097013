/*
 * Exception type that carries only a message, with no inner exception.
 */
using System;

namespace POPsAPI.Exceptions
{
    public class NotInitallizedException : Exception
    {
        public NotInitallizedException(string message) : base(message)
        {
        }
    }
}
