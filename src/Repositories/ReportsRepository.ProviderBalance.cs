/*
 * Builds and runs T-SQL batches for per-provider balance reports and for a listing of zero-priced
 * sale lines. The two provider reports work in the same order. They append the exclusion text
 * first, then stage per-provider sums of local, credit and debit payment lines into temp tables.
 * Next they build a per-provider result that uses FirstPaymentJoin to count each order once.
 * Finally they attach settlement amounts from SPROVIDER_AC rows whose range touches the report
 * dates. Day bounds are compared to HDATE as yyyyMMdd text, and a REG_DATE window is added only
 * when both input strings are longer than 10 characters.
 */
using ZENMETOR.Util;
using POPsAPI.Helper;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace POPsAPI.Repositories
{
    public partial class ReportsRepository
    {
        /// <summary>
        /// Returns one row per provider that has kept payment lines in the range, with TotalAmount,
        /// DelCharge, the three payment-type sums, OrdersCount, Settlement and the provider's rate
        /// columns. All statements run as one batch, so the temp tables made early are still there
        /// for the later SELECTs.
        /// </summary>
        public static DataTable REP_SPROVIDERBalSum(string From, string To, string ProviderCode = null)
        {
            StringBuilder sb = new StringBuilder();
            string dateFrom = ReportDateTime(From).ToString("yyyyMMdd");
            string dateTo = ReportDateTime(To).ToString("yyyyMMdd");
            // The statements below read Reciept from #ExList, so this text has to come first in
            // the batch. A payment line is dropped when its HDATE, HNO and SNO, joined as text,
            // equal a Reciept value there.
            sb.AppendLine(ExcludeCancelledPayment("'" + dateFrom + "'", "'" + dateTo + "'", "HDATE"));
            // Local payments are lines whose PAY_TYPE differs from the provider's AccountCode.
            // Each APPAMT is divided by its conversion rate, and a null rate counts as 1: APPAMT
            // 50 at rate 2 adds 25, while APPAMT 50 with a null rate adds 50.
            sb.AppendLine("SELECT SUM(APPAMT/ISNULL(SA.CurrencyConvRate,1)) LocalPayment,SP.SPROVIDER_CODE INTO #LocalPayment FROM SALE_H SH ");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sb.AppendLine("WHERE SH.HDATE BETWEEN '" + dateFrom + "' AND '" + dateTo + "' AND PAY_TYPE!=SP.AccountCode");
            // ISNULL maps a null CANCEL_SNO to '0', so a line is kept when CANCEL_SNO is either
            // null or '0'.
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (!string.IsNullOrWhiteSpace(ProviderCode))
            {
                // Single quotes in the code are doubled so the value stays inside the SQL string
                // literal. A null, empty or whitespace code adds no filter, and then every
                // provider is reported.
                sb.AppendLine("AND SP.SPROVIDER_CODE='" + ProviderCode.Replace("'", "''") + "'");
            }

            // Both From and To must be longer than 10 characters to count as carrying a time. Only
            // then is a REG_DATE window added, at minute precision, on top of the HDATE day range.
            // If either string is 10 characters or fewer, whole days are used.
            if ((From.Length > 10) && (To.Length) > 10)
            {
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sb.AppendLine("GROUP BY SP.SPROVIDER_CODE");
            sb.AppendLine();
            // Credit payments need the order to have PAID=1 and PAYCARD '1', and the line's
            // PAY_TYPE must equal the provider's AccountCode. These are exactly the lines that
            // #LocalPayment leaves out, here split by PAYCARD.
            sb.AppendLine("SELECT SUM(APPAMT/ISNULL(SA.CurrencyConvRate,1)) CreditPayment,SP.SPROVIDER_CODE INTO #CreditPayment FROM SALE_H SH ");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sb.AppendLine("WHERE SH.HDATE BETWEEN '" + dateFrom + "' AND '" + dateTo + "' AND SH.PAID=1 AND SH.PAYCARD='" + 1 + "' AND PAY_TYPE=SP.AccountCode");
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (!string.IsNullOrWhiteSpace(ProviderCode))
            {
                sb.AppendLine("AND SP.SPROVIDER_CODE='" + ProviderCode.Replace("'", "''") + "'");
            }

            if ((From.Length > 10) && (To.Length) > 10)
            {
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sb.AppendLine("GROUP BY SP.SPROVIDER_CODE");
            sb.AppendLine();
            // This works like the credit block but with PAYCARD '2'. A line on the account code
            // with any other PAYCARD value, or on an order without PAID=1, falls into none of the
            // three sums.
            sb.AppendLine("SELECT SUM(APPAMT/ISNULL(SA.CurrencyConvRate,1)) DebitPayment,SP.SPROVIDER_CODE INTO #DebitPayment FROM SALE_H SH ");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sb.AppendLine("WHERE SH.HDATE BETWEEN '" + dateFrom + "' AND '" + dateTo + "' AND SH.PAID=1 AND SH.PAYCARD='" + 2 + "' AND PAY_TYPE=SP.AccountCode");
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (!string.IsNullOrWhiteSpace(ProviderCode))
            {
                sb.AppendLine("AND SP.SPROVIDER_CODE='" + ProviderCode.Replace("'", "''") + "'");
            }

            if ((From.Length > 10) && (To.Length) > 10)
            {
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sb.AppendLine("GROUP BY SP.SPROVIDER_CODE");
            sb.AppendLine();
            // When ChargeCollector is 1, the delivery charge is summed from each order's SALE_DEL
            // row. Otherwise the provider's fixed DelCharge is summed once per order. Both sums,
            // and the order count, take only each order's first kept payment line (F), so an
            // order with two payment lines counts once.
            sb.AppendLine("SELECT ISNULL(SUM(SA.APPAMT/ISNULL(SA.CurrencyConvRate,1)),0) TotalAmount,CASE WHEN SP.ChargeCollector=1 THEN ISNULL(SUM(CASE WHEN F.SNO IS NOT NULL THEN DL.DEL_CHARGE END),0) ELSE ISNULL(SUM(CASE WHEN F.SNO IS NOT NULL THEN SP.DelCharge END),0) END DelCharge,");
            // OrdersCount counts F.SNO, which is non-null only on each order's first kept line, so
            // the count is of orders rather than payment lines. The three payment sums come
            // through LEFT JOINs and stay NULL here for a provider that has no such lines.
            sb.AppendLine("L.LocalPayment,O.CreditPayment,DP.DebitPayment,COUNT(F.SNO) OrdersCount,SP.SPROVIDER_CODE,SP.NAME,");
            sb.AppendLine("SP.[Percentage] [Percent], SP.CashPercent,SP.CreditPercent,SP.DebitPercent,SP.ChargeCollector");
            sb.AppendLine("INTO #Result FROM SALE_H SH");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            // The LEFT JOIN keeps orders that have no SALE_DEL row; their DL.DEL_CHARGE is null,
            // and SUM skips it.
            sb.AppendLine("LEFT JOIN SALE_DEL DL ON DL.HDATE=SH.HDATE AND DL.HNO=SH.HNO");
            sb.AppendLine(FirstPaymentJoin(dateFrom, dateTo));
            sb.AppendLine("LEFT JOIN #LocalPayment L ON L.SPROVIDER_CODE=SP.SPROVIDER_CODE");
            sb.AppendLine("LEFT JOIN #CreditPayment O ON O.SPROVIDER_CODE=SP.SPROVIDER_CODE");
            sb.AppendLine("LEFT JOIN #DebitPayment DP ON DP.SPROVIDER_CODE=SP.SPROVIDER_CODE");
            // The main query repeats the day, cancellation, exclusion, provider and time filters
            // of the staging queries. TotalAmount therefore covers the same set of lines that the
            // three payment sums are drawn from.
            sb.AppendLine("WHERE SH.HDATE BETWEEN '" + dateFrom + "' AND '" + dateTo + "'");
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (!string.IsNullOrWhiteSpace(ProviderCode))
            {
                sb.AppendLine("AND SP.SPROVIDER_CODE='" + ProviderCode.Replace("'", "''") + "'");
            }

            if ((From.Length > 10) && (To.Length) > 10)
            {
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // Every non-aggregated column is grouped, including the joined sums and the provider's
            // rate columns. Each has one value per provider, so the grouping still gives one row
            // per provider.
            sb.AppendLine("GROUP BY SP.SPROVIDER_CODE,L.LocalPayment,O.CreditPayment,DP.DebitPayment,SP.NAME,SP.[Percentage], SP.CashPercent,SP.CreditPercent,SP.DebitPercent,SP.ChargeCollector");
            sb.AppendLine();
            // Settlement sums APPAMT over the matching SPROVIDER_AC rows and gives 0 when none
            // match. Unlike the sales amounts, it is not divided by a conversion rate.
            sb.AppendLine("SELECT R.TotalAmount,R.DelCharge,R.LocalPayment,R.CreditPayment,R.DebitPayment,R.OrdersCount,R.SPROVIDER_CODE,R.NAME,ISNULL(SUM(PA.APPAMT),0) Settlement,");
            sb.AppendLine("R.[Percent], R.CashPercent,R.CreditPercent,R.DebitPercent,R.ChargeCollector");
            sb.AppendLine("FROM #Result R");
            // A settlement row matches when its RangeFrom or its RangeTo falls between the
            // report's day bounds. Because this is a LEFT JOIN, a provider with no matching
            // settlement still appears.
            sb.AppendLine("LEFT JOIN SPROVIDER_AC PA ON (PA.RangeFrom BETWEEN '"+ dateFrom + "' AND '" + dateTo + "' OR PA.RangeTo BETWEEN '" + dateFrom + "' AND '" + dateTo + "') AND PA.SPROVIDER_CODE=R.SPROVIDER_CODE");

            if (!string.IsNullOrWhiteSpace(ProviderCode))
            {
                // This filter is appended to the ON clause of the LEFT JOIN, so it narrows which
                // settlement rows are joined. #Result is already limited to this provider by the
                // earlier filter.
                sb.AppendLine("AND R.SPROVIDER_CODE='" + ProviderCode.Replace("'", "''") + "'");
            }
            // Grouping on every #Result column collapses the joined settlement rows back to one
            // row per provider.
            sb.AppendLine("GROUP BY R.TotalAmount,R.DelCharge,R.LocalPayment,R.CreditPayment,R.DebitPayment,R.OrdersCount,R.SPROVIDER_CODE,R.NAME,");
            sb.AppendLine("R.[Percent], R.CashPercent,R.CreditPercent,R.DebitPercent,R.ChargeCollector");

            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(sb.ToString(), dt, true, true);

            return dt;
        }

        /// <summary>
        /// Returns a DataSet with two tables. "Header" has one row per provider with rounded sums,
        /// settlement and charges worked out from the provider's rates. "Details" lists the
        /// matching settlement rows. The staging steps are the same as in REP_SPROVIDERBalSum, but
        /// the sums are wrapped in ISNULL and ROUND.
        /// </summary>
        public static DataSet REP_SPROVIDERBalDetails(string From, string To,string ProviderCode = null)
        {
            StringBuilder sb = new StringBuilder();
            string dateFrom = ReportDateTime(From).ToString("yyyyMMdd");
            string dateTo = ReportDateTime(To).ToString("yyyyMMdd");
            sb.AppendLine(ExcludeCancelledPayment("'" + dateFrom + "'", "'" + dateTo + "'", "HDATE"));
            sb.AppendLine("SELECT ISNULL(SUM(APPAMT/ISNULL(SA.CurrencyConvRate,1)),0) LocalPayment,SP.SPROVIDER_CODE INTO #LocalPayment FROM SALE_H SH ");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sb.AppendLine("WHERE SH.HDATE BETWEEN '" + dateFrom + "' AND '" + dateTo + "' AND PAY_TYPE!=SP.AccountCode");
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");
            if (!string.IsNullOrWhiteSpace(ProviderCode))
            {
                sb.AppendLine("AND SP.SPROVIDER_CODE='" + ProviderCode.Replace("'", "''") + "'");
            }
            if ((From.Length > 10) && (To.Length) > 10)
            {
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sb.AppendLine("GROUP BY SP.SPROVIDER_CODE");
            sb.AppendLine();
            sb.AppendLine("SELECT ISNULL(SUM(APPAMT/ISNULL(SA.CurrencyConvRate,1)),0) CreditPayment,SP.SPROVIDER_CODE INTO #CreditPayment FROM SALE_H SH ");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sb.AppendLine("WHERE SH.HDATE BETWEEN '" + dateFrom + "' AND '" + dateTo + "' AND SH.PAID=1 AND SH.PAYCARD='" + 1 + "' AND PAY_TYPE=SP.AccountCode");
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (!string.IsNullOrWhiteSpace(ProviderCode))
            {
                sb.AppendLine("AND SP.SPROVIDER_CODE='" + ProviderCode.Replace("'", "''") + "'");
            }

            if ((From.Length > 10) && (To.Length) > 10)
            {
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sb.AppendLine("GROUP BY SP.SPROVIDER_CODE");
            sb.AppendLine();
            sb.AppendLine("SELECT ISNULL(SUM(APPAMT/ISNULL(SA.CurrencyConvRate,1)),0) DebitPayment,SP.SPROVIDER_CODE INTO #DebitPayment FROM SALE_H SH ");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sb.AppendLine("WHERE SH.HDATE BETWEEN '" + dateFrom + "' AND '" + dateTo + "' AND SH.PAID=1 AND SH.PAYCARD='" + 2 + "' AND PAY_TYPE=SP.AccountCode");
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (!string.IsNullOrWhiteSpace(ProviderCode))
            {
                sb.AppendLine("AND SP.SPROVIDER_CODE='" + ProviderCode.Replace("'", "''") + "'");
            }

            if ((From.Length > 10) && (To.Length) > 10)
            {
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sb.AppendLine("GROUP BY SP.SPROVIDER_CODE");
            sb.AppendLine();
            // Util.Round is concatenated into the SQL text as ROUND's precision argument. It is
            // applied here to TotalAmount, and below to the payment sums, the settlement and each
            // charge.
            sb.AppendLine("SELECT ROUND(ISNULL(SUM(SA.APPAMT/ISNULL(SA.CurrencyConvRate,1)),0)," + Util.Round + ") TotalAmount,CASE WHEN SP.ChargeCollector=1 THEN ISNULL(SUM(CASE WHEN F.SNO IS NOT NULL THEN DL.DEL_CHARGE END),0) ELSE ISNULL(SUM(CASE WHEN F.SNO IS NOT NULL THEN SP.DelCharge END),0) END DelCharge,");
            // ISNULL turns a provider that is missing from a staging table into 0 before rounding.
            // The products in #Balance are then numbers rather than NULL.
            sb.AppendLine("ROUND(ISNULL(L.LocalPayment,0)," + Util.Round + ") LocalPayment,ROUND(ISNULL(O.CreditPayment,0)," + Util.Round + ") CreditPayment,ROUND(ISNULL(DP.DebitPayment,0)," + Util.Round + ") DebitPayment,");
            sb.AppendLine("COUNT(F.SNO) OrdersCount,SP.SPROVIDER_CODE,SP.NAME");
            sb.AppendLine("INTO #Result FROM SALE_H SH");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sb.AppendLine("LEFT JOIN SALE_DEL DL ON DL.HDATE=SH.HDATE AND DL.HNO=SH.HNO");
            sb.AppendLine(FirstPaymentJoin(dateFrom, dateTo));
            sb.AppendLine("LEFT JOIN #LocalPayment L ON L.SPROVIDER_CODE=SP.SPROVIDER_CODE");
            sb.AppendLine("LEFT JOIN #CreditPayment O ON O.SPROVIDER_CODE=SP.SPROVIDER_CODE");
            sb.AppendLine("LEFT JOIN #DebitPayment DP ON DP.SPROVIDER_CODE=SP.SPROVIDER_CODE");
            sb.AppendLine("WHERE SH.HDATE BETWEEN '" + dateFrom + "' AND '" + dateTo + "'");
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (!string.IsNullOrWhiteSpace(ProviderCode))
            {
                sb.AppendLine("AND SP.SPROVIDER_CODE='" + ProviderCode.Replace("'", "''") + "'");
            }

            if ((From.Length > 10) && (To.Length) > 10)
            {
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // ChargeCollector is grouped so that the CASE around the DelCharge sums can read it.
            // The rate columns are not carried in #Result, so they are read again from
            // SERVICE_PROVIDER when #Balance is built.
            sb.AppendLine("GROUP BY SP.SPROVIDER_CODE,L.LocalPayment,O.CreditPayment,DP.DebitPayment,SP.NAME,SP.ChargeCollector");
            sb.AppendLine();
            sb.AppendLine("SELECT R.TotalAmount,R.DelCharge,R.LocalPayment,R.CreditPayment,R.DebitPayment,R.OrdersCount,R.SPROVIDER_CODE,R.NAME,ROUND(ISNULL(SUM(PA.APPAMT),0)," + Util.Round + ") Settlement,");
            // Each charge is a sum multiplied by the stored rate as it stands, then rounded. For
            // example, TotalAmount 200 with Percentage 0.05 gives ProviderCharge 10, and
            // LocalPayment 80 with CashPercent 0.025 gives CashPayCharge 2.
            sb.AppendLine("ROUND(R.TotalAmount * SP.Percentage," + Util.Round + ") AS ProviderCharge,ROUND(R.LocalPayment * SP.CashPercent," + Util.Round + ") AS CashPayCharge,ROUND(R.CreditPayment * SP.CreditPercent," + Util.Round + ") AS CreditCharge, ROUND(R.DebitPayment * SP.DebitPercent," + Util.Round + ") AS DebitCharge");
            sb.AppendLine("INTO #Balance FROM #Result R");
            // The INNER JOIN back to SERVICE_PROVIDER supplies the rates. Every #Result row came
            // from a joined provider row, so no provider is lost here.
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=R.SPROVIDER_CODE");
            sb.AppendLine("LEFT JOIN SPROVIDER_AC PA ON (PA.RangeFrom BETWEEN '" + dateFrom + "' AND '" + dateTo + "' OR PA.RangeTo BETWEEN '" + dateFrom + "' AND '" + dateTo + "') AND PA.SPROVIDER_CODE=R.SPROVIDER_CODE");

            if (!string.IsNullOrWhiteSpace(ProviderCode))
            {
                sb.AppendLine("AND R.SPROVIDER_CODE='" + ProviderCode.Replace("'", "''") + "'");
            }
            // The rates are grouped so they can be used in the charge expressions next to the
            // aggregated Settlement, which still leaves one row per provider.
            sb.AppendLine("GROUP BY R.TotalAmount,R.DelCharge,R.LocalPayment,R.CreditPayment,R.DebitPayment,R.OrdersCount,R.SPROVIDER_CODE,R.NAME,SP.Percentage,");
            sb.AppendLine("SP.CashPercent,SP.CreditPercent,SP.DebitPercent");
            sb.AppendLine();
            // This is the Header result. #Balance is joined once more to SERVICE_PROVIDER to add
            // the rate columns and ChargeCollector next to the computed charges.
            sb.AppendLine("SELECT B.TotalAmount,B.DelCharge,B.LocalPayment,B.CreditPayment,B.DebitPayment,B.OrdersCount,B.SPROVIDER_CODE,B.NAME,B.Settlement,");
            sb.AppendLine("ProviderCharge,CashPayCharge,CreditCharge,DebitCharge,SP.[Percentage] [Percent], SP.CashPercent,SP.CreditPercent,SP.DebitPercent,SP.ChargeCollector");
            sb.AppendLine("FROM #Balance B");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=B.SPROVIDER_CODE");
            sb.AppendLine();
            // This is the Details result: one row for each settlement row matching a provider in
            // #Balance. A provider with no settlement still yields one row, with null settlement
            // columns, because of the LEFT JOIN.
            sb.AppendLine("SELECT HDATE,PA.SPROVIDER_CODE,PA.APPAMT,ReceivedBy,BankName,BankNo,RecipientName,TranNo,TranDate,dbo.F_GETEMPNAME(REG_EMPCODE) ProcessedBy,");
            // PayType is a configured message text for PY100, PY102 and PY108. Any other PAY_TYPE
            // gives NULL, since the CASE has no ELSE. The N prefix makes each label a Unicode
            // literal.
            sb.AppendLine("CASE WHEN PAY_TYPE='PY100' THEN N'" + clsConfig.getmsg("1584") + "' WHEN PAY_TYPE='PY102' THEN N'" + clsConfig.getmsg("1586") + "' "
                + "WHEN PAY_TYPE='PY108' THEN N'" + clsConfig.getmsg("6684") + "' END AS PayType");
            sb.AppendLine("FROM #Balance R");
            sb.AppendLine("LEFT JOIN SPROVIDER_AC PA ON (PA.RangeFrom BETWEEN '" + dateFrom + "' AND '" + dateTo + "' OR PA.RangeTo BETWEEN '" + dateFrom + "' AND '" + dateTo + "') ");
            sb.AppendLine("AND PA.SPROVIDER_CODE=R.SPROVIDER_CODE");

            DataSet ds = new DataSet();
            clsDBProcess.DBSelect(sb.ToString(), ds, true);
            // The staging statements shown all write INTO temp tables, so the Header and Details
            // SELECTs arrive as tables 0 and 1 in that order. Swapping the two SELECTs would swap
            // the names.
            ds.Tables[0].TableName = "Header";
            ds.Tables[1].TableName = "Details";

            return ds;
        }

        /// <summary>
        /// Joins each order's first kept payment line (F: lowest SNO, not cancelled, not excluded),
        /// so per-order sums and counts over SALE_AC rows take one row per order.
        /// </summary>
        private static string FirstPaymentJoin(string dateFrom, string dateTo)
        {
            // The subquery applies the same cancellation and exclusion checks, so "first" means
            // the first kept line. Example: an order whose SNO 1 is cancelled and which also has
            // SNO 2 and 3 gets F.SNO 2. Only row 2 then carries F, COUNT(F.SNO) gives 1, and the
            // delivery charge is added once.
            return "LEFT JOIN (SELECT HDATE,HNO,MIN(SNO) SNO FROM SALE_AC WHERE HDATE BETWEEN '" + dateFrom + "' AND '" + dateTo + "' AND ISNULL(CANCEL_SNO, '0') = '0' AND HDATE + HNO + CONVERT(VARCHAR,SNO) NOT IN (SELECT Reciept FROM #ExList) GROUP BY HDATE,HNO) F ON F.HDATE=SA.HDATE AND F.HNO=SA.HNO AND F.SNO=SA.SNO";
        }

        /// <summary>
        /// Lists the zero-priced sale lines in the date range, skipping staff meals and entertainer
        /// items. Each row is one grouped line item, with its receipt's header amounts repeated on
        /// every line of that receipt.
        /// </summary>
        public static DataTable REP_SalesComplimentary(string From, string To)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT A.REG_DATE");
            // The first 8 characters of CHECK_LINK and the next 5 are joined with a hyphen. A
            // 13-character value therefore splits after its eighth character.
            sb.AppendLine(", SUBSTRING(CHECK_LINK, 1, 8) + '-' + SUBSTRING(CHECK_LINK, 9, 5) AS RECEIPT_NUMBER");
            // BUSI_TYPE 'E' shows the fixed text 'Take Out'. 'R', and 'C' on tab '1000', show
            // configured messages. Every other order shows its table's name from TAB, which is
            // null when no TAB row matches.
            sb.AppendLine(", CASE WHEN A.BUSI_TYPE = 'E' THEN 'Take Out' ELSE CASE WHEN A.BUSI_TYPE = 'R' THEN '" + clsConfig.getmsg("1137") + "'" +
                " WHEN A.TAB_CODE = '1000' AND A.BUSI_TYPE = 'C' THEN '" + clsConfig.getmsg("1136") + "' ELSE B.NAME END END AS NAME");
            sb.AppendLine(", PERSON, NAME1 MENU, D.SizeName, D.QTY, SPRICE, MAMT, AMT, DC_AMT ");
            sb.AppendLine(", ROUND(TAX1+TAX2+TAX3+SURCHARGE_TAX+DEL_CHARGE_TAX, @round) AS TAX ");
            sb.AppendLine(", ROUND(TIP_AMT, @round) AS TIP_AMT, ROUND(SURCHARGE, @round) AS SURCHARGE");
            sb.AppendLine(", ROUND(DEL_CHARGE, @round) AS DEL_CHARGE, ROUND(TAMT, @round) AS TAMT");
            sb.AppendLine(", CASHAMT, CARDAMT, CHECKAMT, GIFTAMT, HOUSEACCOUNTAMT");
            sb.AppendLine(", POINTAMT, OTHERTAMT");
            sb.AppendLine("FROM SALE_H A");
            sb.AppendLine("LEFT OUTER JOIN TAB B");
            sb.AppendLine("ON A.TAB_CODE = B.TAB_CODE");
            sb.AppendLine("LEFT OUTER JOIN VIEW_SALE_ACSUM C");
            sb.AppendLine("ON A.HDATE = C.HDATE AND A.HNO = C.HNO");
            sb.AppendLine("JOIN (");
            // Names are looked up in ITEM by ITEM_SUBMENU. A line whose ITEM_CODE differs from its
            // ITEM_SUBMENU gets a leading '  - ' before its name.
            sb.AppendLine("SELECT HDATE, HNO, LNO, A.ITEM_CODE, (CASE WHEN A.ITEM_CODE = A.ITEM_SUBMENU THEN NAME1 ELSE '  - ' + NAME1 END) AS NAME1");
            sb.AppendLine(", SUM(A.QTY) QTY, SPRICE, (SUM(A.QTY)*SPRICE) MAMT,BD.[NAME] SizeName");
            sb.AppendLine("FROM SALE_D A LEFT OUTER JOIN ITEM B ON A.ITEM_SUBMENU = B.ITEM_CODE");
            sb.AppendLine("LEFT JOIN ITEM_SIZE MS ON MS.SizeCode=A.ItemSize");
            // The size name is found by joining BAS_D's BASH_CODE and BASD_CODE as text and
            // matching the result to the item size's SizeCode.
            sb.AppendLine("LEFT JOIN BAS_D BD ON BD.BASH_CODE+CONVERT(varchar,BD.BASD_CODE)=MS.SizeCode");
            sb.AppendLine("LEFT JOIN BAS_D BF ON BF.BASH_CODE+CONVERT(varchar,BF.BASD_CODE)=B.UNIT");
            sb.AppendLine("WHERE StaffMeal IS NULL AND IsEntertainer=0");
            sb.AppendLine("GROUP BY HDATE, HNO, LNO, A.ITEM_CODE, NAME1, SPRICE, A.ITEM_SUBMENU,BD.[NAME],BF.FILED2");
            // Lines are grouped by receipt, line number, item, name, price and size. HAVING drops
            // any group whose quantities sum to zero, for example a +1 and a -1 on the same line.
            sb.AppendLine("HAVING SUM(A.QTY) <> 0");
            sb.AppendLine(") D");
            // This inner join with SPRICE = '0' keeps only zero-priced lines and drops receipts
            // that have none. MAMT, which is quantity times SPRICE, is therefore 0 on every row.
            sb.AppendLine("ON A.HDATE = D.HDATE AND A.HNO = D.HNO AND SPRICE = '0'");
            // Here the day bounds are passed as @datefrom and @dateto parameters rather than
            // concatenated into the text as in the provider reports. The REG_DATE window below is
            // still concatenated.
            sb.AppendLine("WHERE A.HDATE BETWEEN @datefrom AND @dateto");

            if ((From.Length > 10) && (To.Length) > 10)
            {
                sb.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            sb.AppendLine("ORDER BY RECEIPT_NUMBER, A.HDATE, D.LNO, B.NAME");

            SqlCommand com = new SqlCommand();
            com.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            com.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            // @round is the FM101 configuration value at index 3, converted to an int. ROUND uses
            // it for TAX, TIP_AMT, SURCHARGE, DEL_CHARGE and TAMT.
            com.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            com.CommandText = sb.ToString();

            DataTable dt = new DataTable();
            // The command carries both the SQL text and the three parameters, so this DBSelect
            // overload takes the SqlCommand rather than a plain string.
            clsDBProcess.DBSelect(com, dt, true);
            return dt;
        }
    }
}
