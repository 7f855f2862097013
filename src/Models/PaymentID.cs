using System;

namespace Models
{
    /// <summary>A payment as read back from the accounting system: its id and the transaction it was applied to.</summary>
    public class PaymentID
    {
        public DateTime Date { get; set; }
        public string PaymentId { get; set; }
        public string AppliedToTxnId { get; set; }
        public string Memo { get; set; }
        public string CustomerCode { get; set; }

        public PaymentID(DateTime date, string paymentId, string appliedToTxnId)
        {
            Date = date;
            PaymentId = paymentId;
            AppliedToTxnId = appliedToTxnId;
        }
    }
}
