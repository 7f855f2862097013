using System;

namespace Models
{
    /// <summary>A house-account payment: the CUSTOMER_AC row HDATE + HNO + SNO of one customer.</summary>
    public class HAPaymentID
    {
        public string HDATE { get; set; }
        public string HNO { get; set; }
        public string Sno { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        /// <summary>APPAMT of the payment.</summary>
        public double Amount { get; set; }
        public DateTime RegDate { get; set; }

        public HAPaymentID(string hdate, string hno, string sno, string customerCode, double amount)
        {
            HDATE = hdate;
            HNO = hno;
            Sno = sno;
            CustomerCode = customerCode;
            Amount = amount;
        }

        /// <summary>The local id, as stored in ACT_SYS_INTEGRATION_LOG_HA.LocalPaymentID.</summary>
        public string ToLocalRef()
        {
            return HDATE + HNO + Sno;
        }

        /// <summary>The reference number in the accounting system: MMdd + HNO + SNO (the year is in the payment's date).</summary>
        public string ToAccountingRef()
        {
            return (HDATE != null && HDATE.Length >= 8 ? HDATE.Substring(4, 4) : HDATE) + HNO + Sno;
        }
    }
}
