using System;
using Models.CSharp;

namespace Models.IntegrationAccSystem.DataModels
{
    /// <summary>
    /// A sale as the accounting system knows it: the invoice date and reference (the last 9
    /// characters of the CHECK_LINK, or the 5-digit check number when read back), plus the local sale.
    /// </summary>
    public class SaleIDAccounting
    {
        public DateTime Date { get; set; }
        public string InvoiceRef { get; set; }
        public DateTime? LastUpdate { get; set; }
        public SaleID SaleID { get; set; }

        public SaleIDAccounting(DateTime date, string invoiceRef)
        {
            Date = date;
            InvoiceRef = invoiceRef;
        }

        /// <summary>The local CHECK_LINK: the sale's own, or yyyyMMdd of Date plus the check number (last 5 of InvoiceRef).</summary>
        public string ToLocalCheckLink()
        {
            if (!string.IsNullOrEmpty(SaleID?.CheckLink))
                return SaleID.CheckLink;
            return Date.ToString("yyyyMMdd") + InvoiceRef.Right(5);
        }
    }
}
