namespace Models.IntegrationAccSystem.DataModels.Other
{
    /// <summary>Progress (0–100) of one accounting operation, reported to the caller.</summary>
    public abstract class ProgressBase
    {
        public int Percentage { get; }

        protected ProgressBase(int percentage)
        {
            Percentage = percentage;
        }
    }

    /// <summary>Progress of an invoice operation.</summary>
    public class InvoiceProgressData : ProgressBase
    {
        public SaleIDAccounting Sale { get; }

        public InvoiceProgressData(int percentage, SaleIDAccounting sale) : base(percentage)
        {
            Sale = sale;
        }
    }

    /// <summary>Progress of a house-account payment.</summary>
    public class PaymentProgressData : ProgressBase
    {
        public HAPaymentID Payment { get; }

        public PaymentProgressData(int percentage, HAPaymentID payment) : base(percentage)
        {
            Payment = payment;
        }
    }
}
