/*
 * Exception that always needs both a message and the inner exception that caused it.
 */
namespace POPsAPI.Exceptions
{
    public class PrintFailedException : System.Exception
    {
        public PrintFailedException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
