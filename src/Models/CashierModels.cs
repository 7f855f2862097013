/*
 * Plain data holders for the cashier-out report and the close slip, with no logic of their own.
 * Cash_Out_Data keeps every total as an already formatted string, while CashierOutReport_N keeps
 * raw doubles, so callers format values before filling the first and read numbers from the second.
 * Foreign cash ties a Currencies entry either to counted CashUnit denominations (ForeignCashUnit)
 * or to a cash-out versus register pair (ForeignCashOut). Cash_Out_Data is a struct, so assigning
 * or passing it copies all of its fields.
 */
using System.Collections.Generic;

namespace Models
{
    /// <summary>Cashier-out / staff-bank-out totals as printed on the close slip (formatted amounts and counts).</summary>
    public struct Cash_Out_Data
    {
        /// <summary>
        /// Each tender has an amount property followed by its count, both strings, and the count
        /// spellings differ (Cash_count, Card_Count), so names must be matched exactly.
        /// </summary>
        public string Cash { get; set; }
        public string Cash_count { get; set; }
        public string Card { get; set; }
        public string Card_Count { get; set; }
        public string Check { get; set; }
        public string Check_Count { get; set; }
        public string Coupon { get; set; }
        public string Coupon_Count { get; set; }
        public string Misu { get; set; }
        public string Misu_Count { get; set; }
        public string Point { get; set; }
        public string Point_Count { get; set; }
        public string PosCash { get; set; }
        public string TotalAmt { get; set; }
        public string CashBoxName { get; set; }
        public string CashInAmt { get; set; }
        public string Samt { get; set; }
        public string Person { get; set; }
        public string TableCnt { get; set; }
        public string DC_Amt { get; set; }
        public string Tip_Amt { get; set; }
        public string Scount { get; set; }
        public string Trate { get; set; }
        public string PayIn { get; set; }
        public string PayOut { get; set; }
        /// <summary>
        /// Diffamt is text like the rest, so any arithmetic between these values needs them parsed
        /// back first.
        /// </summary>
        public string Diffamt { get; set; }
    }

    /// <summary>A currency of BAS_D 'FC': code, name and rate to the local currency.</summary>
    public class Currencies
    {
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ConvRate is a plain double, and nothing here rejects zero or negative rates.
        /// </summary>
        public double ConvRate { get; set; }
    }

    /// <summary>Foreign cash counted at cashier-out: loose amount plus counted units of one currency.</summary>
    public class ForeignCashUnit
    {
        public Currencies currency { get; set; }
        public double Cash { get; set; }
        /// <summary>
        /// Initialised to an empty list, so a new object has a non-null list unless a caller
        /// assigns null.
        /// </summary>
        public List<CashUnit> cashUnits { get; set; } = new List<CashUnit>();
    }

    /// <summary>A counted denomination (BAS_D 'CU') of a currency.</summary>
    public class CashUnit
    {
        public string UnitCode { get; set; }
        public string UnitName { get; set; }
        /// <summary>
        /// Qty and Total are independent, and Total is not computed from Qty here, so whoever fills
        /// the object must keep them consistent.
        /// </summary>
        public int Qty { get; set; }
        public double Total { get; set; }
    }

    /// <summary>One currency's cash-out against what the register should hold.</summary>
    public class ForeignCashOut
    {
        public Currencies currency { get; set; }
        /// <summary>
        /// CashOut and TotalCashInRegister are stored side by side, and any difference between them
        /// is left to the reader.
        /// </summary>
        public double CashOut { get; set; }
        public double TotalCashInRegister { get; set; }
    }

    /// <summary>A service provider's orders and payments within a cashier session.</summary>
    public class ServiceProviderSales
    {
        public string ID { get; set; }
        public string ProviderCode { get; set; }
        public string ProviderName { get; set; }
        /// <summary>
        /// Counts are int and amounts double, paired as OrdersCnt/OrdersAmt, PaidCnt/PaidDelivery,
        /// CreditCnt/PaidCredit and DebitCnt/PaidDebit.
        /// </summary>
        public int OrdersCnt { get; set; }
        public double OrdersAmt { get; set; }
        public int PaidCnt { get; set; }
        public double PaidDelivery { get; set; }
        public int CreditCnt { get; set; }
        public double PaidCredit { get; set; }
        public int DebitCnt { get; set; }
        public double PaidDebit { get; set; }
    }

    /// <summary>
    /// Totals of a cashier session for the cashier-out report: sales by tender (sale*) and by
    /// tender of earlier-day checks paid now (pre_sale*), taxes, charges, cash movements, gift
    /// cards, house accounts and service providers.
    /// </summary>
    public class CashierOutReport_N
    {
        public string CashierIn { get; set; }
        public string CashierOut { get; set; }
        public int ComplimentaryCount { get; set; }
        /// <summary>
        /// Neither sequence has an initializer, so both are null until assigned and must be checked
        /// before iterating.
        /// </summary>
        public IEnumerable<ServiceProviderSales> providerSales { get; set; }
        public IEnumerable<ForeignCashOut> ForeignCashDetails { get; set; }
        public double CashCollections { get; set; }
        public double CashDelShort { get; set; }
        public double CashDifAmt { get; set; }
        /// <summary>
        /// CashInAmt and cashinamt differ only in case, and C# keeps them as two separate
        /// properties, so a value set on one is not seen through the other.
        /// </summary>
        public double CashInAmt { get; set; }
        public double CashOutAmt { get; set; }
        public double CashPayIn { get; set; }
        public double CashPayOut { get; set; }
        public double CashRegister { get; set; }
        public double CashTotal { get; set; }
        public double CharityAmt { get; set; }
        public double Pre_CharityAmt { get; set; }
        public double SalesTotal { get; set; }
        public double ServiceTotal { get; set; }
        public double SproviderPaidCreditTotal { get; set; }
        public double SproviderPaidDebitTotal { get; set; }
        public double SproviderPaidOnDeliveryTotal { get; set; }
        public double abctotal { get; set; }
        public double cashinamt { get; set; }
        public double delcharge { get; set; }
        public double discount { get; set; }
        public double etotal { get; set; }
        public double giftAct { get; set; }
        /// <summary>
        /// Counts such as giftActcnt are doubles here, unlike the int counts of
        /// ServiceProviderSales.
        /// </summary>
        public double giftActcnt { get; set; }
        public double giftAdd { get; set; }
        public double giftAddcnt { get; set; }
        public double housecard { get; set; }
        public double housecardcnt { get; set; }
        public double housecash { get; set; }
        public double housecashcnt { get; set; }
        public double housecheck { get; set; }
        public double housecheckcnt { get; set; }
        public double itemDC { get; set; }
        public double itemTotal { get; set; }
        public double pending { get; set; }
        public double pendingcnt { get; set; }
        public double pre_abctotal { get; set; }
        /// <summary>
        /// Each pre_ tender pairs with the same-named sale tender, e.g. pre_salecard with salecard,
        /// and each has its own cnt companion.
        /// </summary>
        public double pre_salecard { get; set; }
        public double pre_salecardcnt { get; set; }
        public double pre_salecash { get; set; }
        public double pre_salecashcnt { get; set; }
        public double pre_salecheck { get; set; }
        public double pre_salecheckcnt { get; set; }
        public double pre_salegift { get; set; }
        public double pre_salegiftcnt { get; set; }
        public double pre_salehouse { get; set; }
        public double pre_salehousecnt { get; set; }
        public double pre_saleother { get; set; }
        public double pre_saleothercnt { get; set; }
        public double pre_salepoint { get; set; }
        public double pre_salepointcnt { get; set; }
        /// <summary>
        /// pre_saletotal stands beside saletotal, and nothing in this class ties either total to
        /// its per-tender sums.
        /// </summary>
        public double pre_saletotal { get; set; }
        public double salecard { get; set; }
        public double salecardcnt { get; set; }
        public double salecash { get; set; }
        public double salecashcnt { get; set; }
        public double salecheck { get; set; }
        public double salecheckcnt { get; set; }
        public double salegift { get; set; }
        public double salegiftcnt { get; set; }
        public double salehouse { get; set; }
        public double salehousecnt { get; set; }
        public double saleother { get; set; }
        public double saleothercnt { get; set; }
        public double salepoint { get; set; }
        public double salepointcnt { get; set; }
        public double saletotal { get; set; }
        public double surcharge { get; set; }
        /// <summary>
        /// tax1 to tax3 are three separate amounts, and none is derived from the others here.
        /// </summary>
        public double tax1 { get; set; }
        public double tax2 { get; set; }
        public double tax3 { get; set; }
        public double thousetotal { get; set; }
        public double tip { get; set; }
        public double tip_adj { get; set; }
        public double tpaidtotal { get; set; }
        public double trefundtotal { get; set; }
        public double tvoidtotal { get; set; }
    }
}
