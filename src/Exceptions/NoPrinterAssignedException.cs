/*
 * Exception with a fixed default message when built without arguments, or a custom one.
 */
using System;

namespace POPsAPI.Exceptions
{
    public class NoPrinterAssignedException : Exception
    {
        public NoPrinterAssignedException() : base("No printer assigned")
        {
        }

        public NoPrinterAssignedException(string message) : base(message)
        {
        }
    }
}
