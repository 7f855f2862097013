/*
 * Exception type that carries only a message; the caller supplies all the text.
 */
using System;

namespace POPsAPI.Exceptions
{
    public class ItemDoesNotExistsException : Exception
    {
        public ItemDoesNotExistsException(string message) : base(message)
        {
        }
    }
}
