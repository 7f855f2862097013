/*
 * Holds one tender as a plain property bag. Every member is a settable auto-property, with no
 * check, default or derived value, so whoever fills it must keep the amounts, card details and
 * terminal answer consistent with each other. An unset string stays null and an unset amount stays
 * 0.
 */
namespace Models
{
    /// <summary>
    /// One tender of a settlement: what was paid and how (amounts, card and terminal answers,
    /// currency), as written to ORDER_AC / SALE_AC and printed on receipts and card slips.
    /// </summary>
    public class PAYINFO
    {
        // amounts
        public double dpayed { get; set; }
        /// <summary>
        /// Amounts are double, so a sum of tenders can carry binary rounding error. Round, or
        /// compare with a tolerance, before matching it to a total.
        /// </summary>
        public double dchange { get; set; }
        public double dorgbal { get; set; }
        public double dafterbal { get; set; }
        public double dpayedvat { get; set; }
        public double dpayedsvr { get; set; }
        public double dCashback { get; set; }
        public double dCashPaid { get; set; }
        public double shortage { get; set; }
        public double cashover { get; set; }
        public Currencies Currency { get; set; }

        // tender and card
        public string vncode { get; set; }
        public string strcustomercode { get; set; }
        public string CustomerName { get; set; }
        public string strcardno { get; set; }
        public string strcardexpdate { get; set; }
        public string strcardname { get; set; }
        public string strcodeCP { get; set; }
        public string strcpname { get; set; }
        public string strcompanyno { get; set; }
        public string strappno { get; set; }
        public string strappdate { get; set; }
        public string strTroutID { get; set; }
        /// <summary>
        /// Swiped and Chip are independent flags, and nothing here stops both being true or both
        /// being false.
        /// </summary>
        public bool Swiped { get; set; }
        public bool Chip { get; set; }
        public string RefundReason { get; set; }

        // payment terminal answer
        public string TenderType { get; set; }
        public string TranType { get; set; }
        public string TranStatus { get; set; }
        public string MerchantID { get; set; }
        public string TerminalID { get; set; }
        public string EntryMethod { get; set; }
        public string BatchNum { get; set; }
        public string InvoiceNum { get; set; }
        public string AuthCode { get; set; }
        public string AVS { get; set; }
        public string CVV2 { get; set; }
        /// <summary>
        /// ApprovedAmount, Cashback and Gratuity are strings, unlike the double amounts above. So
        /// Cashback and dCashback may differ, and each needs a parse before it can be compared or
        /// added.
        /// </summary>
        public string ApprovedAmount { get; set; }
        public string Cashback { get; set; }
        public string Gratuity { get; set; }
        // EMV chip data
        public string ApplicationLabel { get; set; }
        public string AID { get; set; }
        public string TVR { get; set; }
        public string IAD { get; set; }
        public string TSI { get; set; }
        public string ARC { get; set; }
        public string CVM { get; set; }
    }
}
