/*
 * Exception type that carries only a message, with no inner exception.
 */
namespace POPsAPI.Exceptions
{
    public class DataProcessException : System.Exception
    {
        public DataProcessException(string message) : base(message)
        {

        }
    }
}
