/*
 * Reads and writes service providers, each paired with a chart-of-account row in BAS_D under the
 * PY head, whose key the provider row keeps in AccountCode. Insert creates the account row first,
 * then the provider row holding that key. Update and toggle change the provider row and then the
 * matching account row, found by the BASH_CODE plus BASD_CODE string. Most statements are built as
 * text with values inlined through Escape, while the update uses command parameters. The balance
 * report sends one multi-statement batch that sums a provider's payments over a day range and adds
 * its settlements.
 */
using System;
using System.Data;
using System.Text;
using ZENMETOR.Util;
using System.Data.SqlClient;
using Models.OPERTATING.Settings;
using POPsAPI.Helper;

namespace POPsAPI.Repositories
{
    public class ServiceProviderRepository : BaseRepository
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a T-SQL quoted literal, e.g. it's
        /// becomes it''s; null stays null.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns the new SPROVIDER_CODE as text and, along the way, sets
        /// serviceProvider.AccountCode to the new account key.
        /// </summary>
        public static string InsertServiceProvider(ServiceProvider serviceProvider)
        {
            try
            {
                StringBuilder SqlCommand = new StringBuilder();
                //First we insert service Provider acount into chart Of Account BAS_D
                SqlCommand.AppendLine("INSERT INTO BAS_D(BASH_CODE,BASD_CODE,[NAME],HIDE,NAME2)");
                // OUTPUT hands back the new key as head plus number, e.g. 'PY' and 153 give
                // "PY153", the form later used to find this BAS_D row.
                SqlCommand.AppendLine("OUTPUT INSERTED.BASH_CODE + CONVERT(varchar,INSERTED.BASD_CODE)");
                // Numbering under PY starts at 150: with no PY rows ISNULL turns MAX into 0 and
                // 150 is used; with a highest code of 152 the row gets 153. The name fills both
                // NAME and NAME2, and HIDE starts at 0.
                SqlCommand.AppendLine(string.Format("SELECT 'PY', CASE WHEN ISNULL(MAX(BASD_CODE),0) < 150 THEN 150 ELSE MAX(BASD_CODE)+1 END, N'{0}',0,N'{1}' FROM BAS_D WHERE BASH_CODE='PY'",Escape(serviceProvider.Name),Escape(serviceProvider.Name)));
                // Must run before the provider insert below, which writes this AccountCode into
                // the new provider row.
                serviceProvider.AccountCode = clsDBProcess.DBSelect(SqlCommand.ToString(), true);         
                //Then inserting the service provider
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("  DECLARE @code varchar(max)");
                // Provider codes start at 1000 on an empty table; otherwise they are one past the
                // highest, e.g. 1004 gives 1005.
                sb.AppendLine("  set @code = 	(SELECT ISNULL(MAX(SPROVIDER_CODE) + 1, 1000) FROM SERVICE_PROVIDER)");
                sb.AppendLine(" INSERT INTO SERVICE_PROVIDER (SPROVIDER_CODE, NAME, Percentage, CreditPercent, DebitPercent,CashPercent,ChargeCollector,DelCharge,RefundProcessor,AccountCode, HIDE)");
                sb.AppendLine(" OUTPUT Inserted.SPROVIDER_CODE");
                sb.AppendLine(" VALUES");
                sb.AppendLine(" (");
                sb.AppendLine("   @code");
                sb.AppendLine(" , N'" + Escape(serviceProvider.Name) + "'");
                // Percentages and delivery charge are inlined with their default string
                // formatting; both enums are written as their integer values.
                sb.AppendLine(string.Format(",'{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}'",serviceProvider.Percent,serviceProvider.CreditPercent,serviceProvider.DebitPercent,serviceProvider.CashPercent,(int)serviceProvider.chargeCollector,serviceProvider.DelCharge,(int)serviceProvider.Refunder,Escape(serviceProvider.AccountCode)));
                // New providers are created visible, with HIDE 0.
                sb.AppendLine(" , 0");
                sb.AppendLine(" )");
                return clsDBProcess.DBSelect(sb.ToString(), true); 
            }
            catch 
            {
                // A failure in either insert surfaces as this one exception type; the original
                // exception is not passed on.
                throw new POPsAPI.Exceptions.DataProcessException("Error while inserting service provider");
            }
          
        }

        /// <summary>
        /// Overwrites the editable columns of the provider row found by SPCode, then updates the
        /// linked BAS_D row; AccountCode itself is not changed here.
        /// </summary>
        public static void UpdateServiceProvider(ServiceProvider serviceProvider)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("UPDATE SERVICE_PROVIDER");
            sb.AppendLine("SET NAME = @name,Percentage = @Percent,CreditPercent=@CreditPercent,CashPercent=@CashPercent,ChargeCollector=@ChargeCollector");
            sb.AppendLine(",DelCharge=@DelCharge,RefundProcessor=@RefundProcessor, DebitPercent=@DebitPercent, HIDE = @hide");
            sb.AppendLine("WHERE SPROVIDER_CODE = @code ");

            SqlCommand comm = new SqlCommand();
            comm.Parameters.AddWithValue("@code", SqlDbType.NVarChar).Value = serviceProvider.SPCode;
            comm.Parameters.AddWithValue("@name", SqlDbType.NVarChar).Value = serviceProvider.Name;
            comm.Parameters.AddWithValue("@Percent", SqlDbType.Float).Value = serviceProvider.Percent;
            comm.Parameters.AddWithValue("@CreditPercent", SqlDbType.Float).Value = serviceProvider.CreditPercent;
            comm.Parameters.AddWithValue("@DebitPercent", SqlDbType.Float).Value = serviceProvider.DebitPercent;
            comm.Parameters.AddWithValue("@CashPercent", SqlDbType.Float).Value = serviceProvider.CashPercent;
            comm.Parameters.AddWithValue("@ChargeCollector", SqlDbType.Int).Value = (int)serviceProvider.chargeCollector;
            comm.Parameters.AddWithValue("@DelCharge", SqlDbType.Decimal).Value = serviceProvider.DelCharge;
            comm.Parameters.AddWithValue("@RefundProcessor", SqlDbType.Int).Value = (int)serviceProvider.Refunder;
            // The bool Hide is stored as 0 or 1.
            comm.Parameters.AddWithValue("@hide", SqlDbType.NVarChar).Value = Convert.ToInt16(serviceProvider.Hide);
            comm.CommandText =sb.ToString();
            clsDBProcess.DBExec(comm);
            // Runs as a separate statement after the provider update and relies on
            // serviceProvider.AccountCode to find the account row.
            UpdateServiceProviderAccount(serviceProvider);
        }

        /// <summary>
        /// Hides (Delete true, HIDE '1') or shows (Delete false, HIDE '0') a provider and its
        /// account row together; both UPDATEs go in one batch.
        /// </summary>
        public static void ToggleServiceProvider(string providerCode,string AccountCode, bool Delete)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("UPDATE SERVICE_PROVIDER SET HIDE = '{0}' WHERE SPROVIDER_CODE='{1}'",Convert.ToInt16(Delete), Escape(providerCode)));
            // The account row is matched on the same head-plus-number string that
            // InsertServiceProvider stored in AccountCode.
            sb.AppendLine(string.Format("UPDATE BAS_D SET HIDE='{0}' WHERE BASH_CODE+CONVERT(varchar,BASD_CODE)='{1}'", Convert.ToInt16(Delete),Escape(AccountCode)));
            clsDBProcess.DBExec(sb.ToString(), true);
        }

        /// <summary>
        /// Looks up a provider code by exact Unicode name match.
        /// </summary>
        public static string GetServiceProviderCodeByName(string name)
        {
            StringBuilder SqlCommand = new StringBuilder();
            SqlCommand.AppendLine("SELECT SPROVIDER_CODE FROM SERVICE_PROVIDER ");
            SqlCommand.AppendLine(string.Format("WHERE NAME = N'{0}'",Escape(name)));
            var output = clsDBProcess.DBSelect(SqlCommand.ToString(), true);
            // An empty or whitespace-only result is turned into null.
            if (!string.IsNullOrWhiteSpace(output)) return output;
            return null;

        }

        /// <summary>
        /// fetches service provider payment balance for period specified
        /// </summary>
        public static DataTable ServiceProviderPayBal(string From, string To, string ProviderCode)
        {
            // Both bounds are cut to yyyyMMdd strings and compared with HDATE by day; BETWEEN
            // keeps both ends inclusive.
            var sb = new StringBuilder();
            string fromdate = clsUtil.str2datetime(From).ToString("yyyyMMdd");
            string todate = clsUtil.str2datetime(To).ToString("yyyyMMdd");
            // These totals stay NULL when no line matches, since SUM over no rows is NULL, and
            // ROUND keeps them NULL in the output.
            sb.AppendLine("DECLARE @LocalPayment DECIMAL(18, 5);");
            sb.AppendLine("DECLARE @CreditPayment DECIMAL(18, 5);");
            sb.AppendLine("DECLARE @DebitPayment DECIMAL(18, 5);");
            sb.AppendLine();
            // Builds #ExList, the receipts from cancelled payments, which the queries below leave
            // out.
            sb.AppendLine(ReportsRepository.ExcludeCancelledPayment($"'{fromdate}'", $"'{todate}'",FilterCol:"HDATE"));
            sb.AppendLine();
            // Local payments are the uncancelled lines not paid to the provider's own account, in
            // base currency; a missing rate counts as 1.
            sb.AppendLine("SELECT @LocalPayment = SUM(APPAMT/ISNULL(SA.CurrencyConvRate,1)) FROM SALE_H SH ");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sb.AppendLine($"WHERE SH.HDATE BETWEEN '{fromdate}' AND '{todate}' AND PAY_TYPE!=SP.AccountCode");
            sb.AppendLine($"AND SP.SPROVIDER_CODE='{Escape(ProviderCode)}'");
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");
            // Only when both inputs are longer than ten characters is REG_DATE also narrowed to
            // the minute; otherwise the day range alone applies. Each later query repeats this
            // check.
            if (From.Length > 10 && To.Length > 10 )sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + clsUtil.str2datetime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + clsUtil.str2datetime(To).ToString("yyyy-MM-dd HH:mm") + "')");

            sb.AppendLine();
            sb.AppendLine("SELECT @CreditPayment = SUM(APPAMT/ISNULL(SA.CurrencyConvRate,1)) FROM SALE_H SH ");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            // {1} in this interpolated string just inlines the number, so the filter reads
            // PAID='1' AND PAYCARD='1'; the debit query below uses PAYCARD='2'. Both count only
            // lines paid to the provider's own account.
            sb.AppendLine($"WHERE SH.HDATE BETWEEN '{fromdate}' AND '{todate}' AND SH.PAID='{1}' AND SH.PAYCARD='{1}' AND PAY_TYPE=SP.AccountCode");
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");
            sb.AppendLine($"AND SP.SPROVIDER_CODE='{Escape(ProviderCode)}'");
            if (From.Length > 10 && To.Length > 10) sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + clsUtil.str2datetime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + clsUtil.str2datetime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            sb.AppendLine();
            sb.AppendLine("SELECT @DebitPayment = SUM(APPAMT/ISNULL(SA.CurrencyConvRate,1)) FROM SALE_H SH ");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sb.AppendLine($"WHERE SH.HDATE BETWEEN '{fromdate}' AND '{todate}' AND SH.PAID='{1}' AND SH.PAYCARD='{2}' AND PAY_TYPE=SP.AccountCode");
            sb.AppendLine($"AND SP.SPROVIDER_CODE='{Escape(ProviderCode)}'");
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");
            if (From.Length > 10 && To.Length > 10) sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + clsUtil.str2datetime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + clsUtil.str2datetime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            sb.AppendLine();
            // When ChargeCollector is 1 the delivery charge is summed from SALE_DEL per order;
            // otherwise the provider's fixed DelCharge is counted once per order.
            sb.AppendLine($"SELECT ROUND(ISNULL(SUM(SA.APPAMT/ISNULL(SA.CurrencyConvRate,1)),0),{Helper.Util.Round}) TotalAmount,CASE WHEN SP.ChargeCollector=1 THEN ISNULL(SUM(DL.DEL_CHARGE),0) ELSE ISNULL(MAX(SP.DelCharge)*COUNT(DISTINCT SH.HDATE+SH.HNO),0) END DelCharge,");
            sb.AppendLine($"ROUND(@LocalPayment,{Helper.Util.Round}) LocalPayment,ROUND(@CreditPayment,{Helper.Util.Round}) CreditPayment,ROUND(@DebitPayment,{Helper.Util.Round}) DebitPayment,COUNT(DISTINCT SH.HDATE+SH.HNO) OrdersCount,SP.SPROVIDER_CODE");
            // #Result holds at most one row, because the query is limited to one provider and
            // grouped by it; with no matching sales it is empty and the final select returns no
            // rows.
            sb.AppendLine("INTO #Result FROM SALE_H SH");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            sb.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            // Delivery rows join only to the order's lowest-numbered uncancelled, non-excluded
            // payment line, so an order paid in two lines adds its SALE_DEL charge once, not
            // twice.
            sb.AppendLine("LEFT JOIN SALE_DEL DL ON DL.HDATE=SH.HDATE AND DL.HNO=SH.HNO AND SA.SNO=(SELECT MIN(S2.SNO) FROM SALE_AC S2 WHERE S2.HDATE=SH.HDATE AND S2.HNO=SH.HNO AND ISNULL(S2.CANCEL_SNO, '0') = '0' AND S2.HDATE + S2.HNO + CONVERT(VARCHAR,S2.SNO) NOT IN (SELECT Reciept FROM #ExList))");
            sb.AppendLine($"WHERE SH.HDATE BETWEEN '{fromdate}' AND '{todate}'");
            sb.AppendLine($"AND SP.SPROVIDER_CODE='{Escape(ProviderCode)}'");
            sb.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            sb.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");
            if (From.Length > 10 && To.Length > 10) sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + clsUtil.str2datetime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + clsUtil.str2datetime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            sb.AppendLine("GROUP BY SP.SPROVIDER_CODE,SP.ChargeCollector");
            sb.AppendLine();
            sb.AppendLine($"SELECT R.TotalAmount,R.DelCharge,R.LocalPayment,R.CreditPayment,R.DebitPayment,R.OrdersCount,R.SPROVIDER_CODE,ROUND(ISNULL(SUM(PA.APPAMT),0),{Helper.Util.Round}) Settlement");
            sb.AppendLine("FROM #Result R");
            // Settlements count when either RangeFrom or RangeTo lies within the period; with
            // none, Settlement becomes 0 through ISNULL.
            sb.AppendLine($"LEFT JOIN SPROVIDER_AC PA ON (PA.RangeFrom BETWEEN '{fromdate}' AND '{todate}' OR PA.RangeTo BETWEEN '{fromdate}' AND '{todate}') AND PA.SPROVIDER_CODE=R.SPROVIDER_CODE");
            sb.AppendLine($"AND R.SPROVIDER_CODE='{Escape(ProviderCode)}'");
            sb.AppendLine("GROUP BY R.TotalAmount,R.DelCharge,R.LocalPayment,R.CreditPayment,R.DebitPayment,R.OrdersCount,R.SPROVIDER_CODE");
            DataTable result= new DataTable();
            clsDBProcess.DBSelect(sb.ToString(), result,true,true);
            return result;
        }

        /// <summary>
        /// Writes the provider's name into both NAME and NAME2 and its hide flag onto the BAS_D row
        /// keyed by AccountCode, matching the layout InsertServiceProvider created.
        /// </summary>
        internal static void UpdateServiceProviderAccount(ServiceProvider serviceProvider)
        {
            StringBuilder SqlCommand = new StringBuilder();
            SqlCommand.AppendLine(string.Format(
                "UPDATE BAS_D SET NAME=N'{0}',HIDE='{1}',NAME2=N'{2}' WHERE BASH_CODE+CONVERT(varchar,BASD_CODE)='{3}'",
                Escape(serviceProvider.Name),Convert.ToInt16(serviceProvider.Hide), Escape(serviceProvider.Name), Escape(serviceProvider.AccountCode)));
            clsDBProcess.DBExec(SqlCommand.ToString(), true);
        }
    }
}
