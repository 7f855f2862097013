using System;
using System.Collections.Generic;

namespace POPs
{
    /// <summary>
    /// The check being ordered or printed: its key (saledate, check_num), table, customer, discounts, charges,
    /// taxes and totals, gift card and points. A struct: it is copied when passed, and ref lets a callee change it.
    /// </summary>
    public struct TABLEINFO
    {
        public string saledate, check_num, tablecode, tablename, branch;
        /// <summary>Business type of the check (ORDER_H.BUSI_TYPE: A, D, T, E, R, C).</summary>
        public string strprocess;
        public string numguest, EmpCode, EmpName, serviceProvider, CarNumber;
        public string CustomerName, CustomerPhone, CustomerEmail;
        public string PagerNo, TablePagerNo, TablePagerLabel, Copoun, DiscountBy;
        public bool IsDelivery, IsFromSelCheck;
        /// <summary>When a collection order is to be collected (written as its FIRST_DATE).</summary>
        public DateTime CollectDate;

        /// <summary>Whole-check discount: rate, amounts and total, and its BAS_D code.</summary>
        public double dcrate, dcprice, dccdprice, dcall;
        public string dc_ratebas;

        public double dSurcharge_Rate, dSurcharge, dSurcharge_Tax, dDelCharge, dDelChargeTax, TipAmt;
        /// <summary>BAS_D code of the surcharge rate applied.</summary>
        public string strSurcharge_Rate_Bas;
        /// <summary>Tax of the surcharge and of the delivery charge by tax (TAX1, TAX2, TAX3).</summary>
        public SortedList<string, double> slstSurchargeTaxs, slstDeliveryChargeTax;

        public double SubTotal, Tax, Tax1, Tax2, Tax3, TotalAmount;

        /// <summary>Gift card sold or recharged on the check: number, recharged amount, balance; GiftSaletype true for a recharge.</summary>
        public string GiftCardNo;
        public double GiftReAMT, GiftBalance;
        public bool GiftSaletype;

        /// <summary>Points customer and the points left.</summary>
        public string PointCustCode;
        public double RemainPoint;
    }
}
