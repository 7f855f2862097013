using System;
using Models.IntegrationAccSystem.DataModels.Enum;

namespace Models.IntegrationAccSystem.DataModels
{
    /// <summary>An invoice built from one sale (SALE_H / SALE_D and its charges).</summary>
    public class Invoice
    {
        public DateTime Date { get; set; }
        public string InvoiceNumber { get; set; }
        public string CustomerCode { get; set; }
        public string Memo { get; set; }
        /// <summary>Latest REG_DATE of the sale's payments.</summary>
        public DateTime LastUpdate { get; set; }
        public InvoiceLine[] Lines { get; set; }
    }

    /// <summary>The lines that turn an existing invoice into a voided one (all amounts zero).</summary>
    public class VoidInvoice
    {
        public InvoiceLine[] Lines { get; set; }
        public DateTime LastUpdate { get; set; }
        public string Memo { get; set; }
    }

    /// <summary>The original invoice's lines less what a refund sale gave back.</summary>
    public class RefundInvoice
    {
        public InvoiceLine[] Lines { get; set; }
        public DateTime LastUpdate { get; set; }
        public string Memo { get; set; }
    }

    /// <summary>
    /// One invoice line. Idenetity pairs the lines of an original and a refund invoice (item code +
    /// SNO; that id + the tax column for an item's tax; or the value column of another charge).
    /// </summary>
    public class InvoiceLine
    {
        public string Idenetity { get; set; }
        public InvoiceLineType Type { get; set; }
        /// <summary>Name of the accounting-system item the line is booked to.</summary>
        public string ItemRef { get; set; }
        public string Discription { get; set; }
        public double? Rate { get; set; }
        public double? Qty { get; set; }
        public double? Amount { get; set; }
        public bool RefundedMenuItem { get; set; }

        public InvoiceLine(string identity, InvoiceLineType type)
        {
            Idenetity = identity;
            Type = type;
        }
    }
}
