using System;

namespace Models
{
    /// <summary>A closed sale: SALE_H key HDATE + HNO, its CHECK_LINK and what the accounting pipe reads with it.</summary>
    public class SaleID
    {
        public string Hdate { get; set; }
        public string Hno { get; set; }
        public string CheckLink { get; set; }
        /// <summary>SALE_H.SALETYPE ("R" refund, …).</summary>
        public string SaleType { get; set; }
        public double TAMT { get; set; }
        public DateTime RegDate { get; set; }
        /// <summary>Latest REG_DATE of the sale's payments (SALE_AC), if any.</summary>
        public DateTime? SaleAcLastUpdate { get; set; }
        public string CusotmerName { get; set; }

        public SaleID(string hdate, string hno)
        {
            Hdate = hdate;
            Hno = hno;
        }

        public SaleID(string hdate, string hno, string checkLink) : this(hdate, hno)
        {
            CheckLink = checkLink;
        }
    }
}
