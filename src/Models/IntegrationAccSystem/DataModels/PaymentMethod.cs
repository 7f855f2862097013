using System;

namespace Models.IntegrationAccSystem.DataModels
{
    /// <summary>One payment row (SALE_AC / CUSTOMER_AC) of a sale or a house-account payment.</summary>
    public class PaymentMethod
    {
        /// <summary>PAY_TYPE, e.g. PY100.</summary>
        public string PayCode { get; set; }
        public string Hdate { get; set; }
        public string Hno { get; set; }
        public string Sno { get; set; }
        public DateTime PaymentDateTime { get; set; }
        public double Received { get; set; }

        public PaymentMethod(string payCode)
        {
            PayCode = payCode;
        }

        /// <summary>The local id of the payment row: HDATE + HNO + SNO.</summary>
        public string ToID()
        {
            return Hdate + Hno + Sno;
        }

        public override string ToString()
        {
            return PayCode + " " + ToID();
        }
    }
}
