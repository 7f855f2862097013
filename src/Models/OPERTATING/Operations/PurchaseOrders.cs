using System.Collections.Generic;

namespace Models.OPERTATING.Operations
{
    /// <summary>SAH.HTYPE of an inventory document.</summary>
    public enum PurchaseTypeEnum
    {
        Purchase = 23,
        InventoryAdjust = 80,
        InventoryLoss = 88,
        InventoryTransfer = 90,
    }

    /// <summary>A purchase or inventory-change document (SAH) and its lines (SAD).</summary>
    public class PurchaseOrders
    {
        public PurchaseTypeEnum type { get; set; }
        /// <summary>HDATE, yyyyMMdd.</summary>
        public string PurchaseDate { get; set; }
        /// <summary>HNO of an existing document (update).</summary>
        public string HNO { get; set; }
        /// <summary>CUSTOMER_CODE of the vendor.</summary>
        public string Vendor { get; set; }
        public string InvNo { get; set; }
        public string Notes { get; set; }
        public double TotalAmount { get; set; }
        public double TotalTax { get; set; }
        public double CashAmt { get; set; }
        public double BankAmt { get; set; }
        public double CardAmt { get; set; }
        public double PointAmt { get; set; }
        public double Copoun { get; set; }
        public double Etc { get; set; }
        public double CreditAmt { get; set; }
        public List<PurchaseOrderItems> items { get; set; } = new List<PurchaseOrderItems>();
    }

    /// <summary>One line (SAD) of a purchase document.</summary>
    public class PurchaseOrderItems
    {
        public string ItemName { get; set; }
        public string ItemCode { get; set; }
        public string PackSize { get; set; }
        public double Qty { get; set; }
        public double Price { get; set; }
        public double TaxRate { get; set; }
        public double Amount { get; set; }
        public double Tax { get; set; }
        public string Note { get; set; }
    }
}
