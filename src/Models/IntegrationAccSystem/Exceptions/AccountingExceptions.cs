using System;

namespace Models.IntegrationAccSystem.Exceptions
{
    /// <summary>An item could not be created in the accounting system.</summary>
    public class ItemNotValidException : Exception
    {
        public enum NotValidType
        {
            NameExistsOrNameIsInvalid,
            NotValid,
            CannotInsert,
        }

        public ItemNotValidException(string message) : base(message)
        {
        }
    }

    /// <summary>A payment could not be sent to the accounting system.</summary>
    public class PaymentException : Exception
    {
        public PaymentException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
