/*
 * Builds and runs SQL Server report queries over the sales, payment, delivery and cashier tables,
 * and every public method returns the DataSet or DataTable filled by clsDBProcess.DBSelect. Each
 * method assembles a T-SQL batch in a StringBuilder and appends optional filters only when the
 * matching argument is not empty. It binds date bounds passed through ReportDateTime and formatted
 * as yyyyMMdd, and in most methods also binds a rounding scale read from clsConfig.codevals.
 * Several batches return a detail result set followed by a summary built from a #Result temporary
 * table. When both date arguments are longer than ten characters, some queries also get a REG_DATE
 * time window.
 */
using ZENMETOR.Util;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace POPsAPI.Repositories
{
    public partial class ReportsRepository
    {
        #region Getting Sales by receipt in details under each currency [Foreign Sales]
        /// <summary>
        /// this method is used to get the receipts and a currency filter is applied depending on the CurrencyCode
        /// </summary>
        /// <param name="from">dateFrom</param>
        /// <param name="to">dateTo</param>
        /// <param name="CurrencyCode">currency code for additional filter</param>
        /// <returns>dataset of 2 tables</returns>
        public static DataSet REP_DetailSalesByForeignCurrencies(string from, string to, string CurrencyCode = null)
        {
            // The batch returns two result sets, the receipt detail rows and then the per-currency
            // summary. The SELECT INTO between them returns no rows to the caller.
            DataSet dt = new DataSet();
            StringBuilder sb = new StringBuilder();

            // Receipts whose SALE_AC row has a NULL CurrencyCode are reported and joined under
            // 'FC100'.
            sb.AppendLine("SELECT FC.NAME AS CurrencyName, ISNULL(SA.CurrencyCode, 'FC100') AS CurrencyCode, A.REG_DATE");
            // RECEIPT_NUMBER is the first eight characters of CHECK_LINK, a dash, and the next
            // five. For example, 'ABCDEFGH12345' becomes 'ABCDEFGH-12345'.
            sb.AppendLine(", SUBSTRING(CHECK_LINK, 1, 8) + '-' + SUBSTRING(CHECK_LINK, 9, 5) AS RECEIPT_NUMBER");
            // ORDER_TYPE checks BUSI_TYPE 'E' first, then 'R', then TAB_CODE '1000' with BUSI_TYPE
            // 'C'. Any other receipt shows the TAB name, which is NULL when the left join finds no
            // table. The two labels come from clsConfig.getmsg and are spliced into the SQL text.
            sb.AppendLine(", CASE WHEN A.BUSI_TYPE = 'E' THEN 'Take Out' ELSE CASE WHEN A.BUSI_TYPE = 'R' THEN '" + clsConfig.getmsg("1137") + "' WHEN A.TAB_CODE = '1000' AND A.BUSI_TYPE = 'C' THEN '" + clsConfig.getmsg("1136") + "' ELSE B.NAME END END AS ORDER_TYPE");
            sb.AppendLine(", SUM(SPRICE) AS SPRICE, SUM(MAMT) AS MAMT, SUM(A.AMT) AS AMT, SUM(DC_AMT) AS DC_AMT ");
            // The tax parts are added per row and rounded to @round, and those rounded values are
            // then summed.
            sb.AppendLine(", SUM(ROUND(TAX1+TAX2+TAX3+SURCHARGE_TAX+DEL_CHARGE_TAX, @round)) AS TAX ");
            sb.AppendLine(", SUM(ROUND(A.TIP_AMT, @round)) AS TIP_AMT, SUM(ROUND(SURCHARGE, @round)) AS SURCHARGE");
            sb.AppendLine(", SUM(ROUND(DEL_CHARGE, @round)) AS DEL_CHARGE, ROUND(A.TAMT, @round) AS TAMT");
            // A NULL conversion rate counts as 1, so the foreign amount equals TAMT. With a rate
            // of 0.5 and TAMT 10, the result is 5.
            sb.AppendLine(", ROUND(ISNULL(SA.CurrencyConvRate,1) * A.TAMT, @round) AS ForiegnAMT");
            sb.AppendLine(", ROUND(SA.CASH_PAID, @round) AS CASH_PAID, ROUND(SA.CASH_CHANGE, @round) AS CASH_CHANGE");
            sb.AppendLine("FROM SALE_H A");
            sb.AppendLine("LEFT OUTER JOIN TAB B");
            sb.AppendLine("ON A.TAB_CODE = B.TAB_CODE");
            sb.AppendLine("LEFT OUTER JOIN VIEW_SALE_ACSUM C");
            sb.AppendLine("ON A.HDATE = C.HDATE AND A.HNO = C.HNO");
            // This inner join drops receipts that have no SALE_AC row. A receipt with several
            // SALE_AC rows is repeated once per row.
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE = A.HDATE AND SA.HNO = A.HNO");
            // BAS_D codes are rebuilt by appending BASD_CODE as text to BASH_CODE, so 'FC' and 100
            // give 'FC100'. A receipt whose currency code has no BAS_D match is removed.
            sb.AppendLine("INNER JOIN BAS_D FC ON FC.BASH_CODE + CONVERT(varchar, FC.BASD_CODE) = ISNULL(SA.CurrencyCode, 'FC100')");
            sb.AppendLine("JOIN (");
            // Derived table D gives one row per sale line and item. Items whose ITEM_CODE differs
            // from ITEM_SUBMENU get an indented '  - ' prefix. The HAVING clause drops lines whose
            // quantities sum to zero.
            sb.AppendLine("SELECT HDATE, HNO, LNO, A.ITEM_CODE, (CASE WHEN A.ITEM_CODE = A.ITEM_SUBMENU THEN NAME1 ELSE '  - ' + NAME1 END) AS NAME1");
            sb.AppendLine(", SUM(A.QTY) QTY, SPRICE, (SUM(A.QTY))*SPRICE MAMT,BD.[NAME] SizeName");
            sb.AppendLine("FROM SALE_D A LEFT OUTER JOIN ITEM B ON A.ITEM_SUBMENU = B.ITEM_CODE");
            sb.AppendLine("LEFT JOIN ITEM_SIZE MS ON MS.SizeCode=A.ItemSize");
            sb.AppendLine("LEFT JOIN BAS_D BD ON BD.BASH_CODE+CONVERT(varchar,BD.BASD_CODE)=MS.SizeCode");
            sb.AppendLine("LEFT JOIN BAS_D BF ON BF.BASH_CODE+CONVERT(varchar,BF.BASD_CODE)=B.UNIT");
            sb.AppendLine("GROUP BY HDATE, HNO, LNO, A.ITEM_CODE, NAME1, SPRICE, A.ITEM_SUBMENU,BD.[NAME],BF.FILED2,SPRICE");
            sb.AppendLine("HAVING SUM(A.QTY) <> 0");
            sb.AppendLine(") D");
            sb.AppendLine("ON A.HDATE = D.HDATE AND A.HNO = D.HNO");
            // HDATE is compared with the yyyyMMdd strings bound below, and BETWEEN includes both
            // end days.
            sb.AppendLine("WHERE A.HDATE BETWEEN @datefrom AND @dateto  AND A.PAID=0");

            // Required for getting data day by day.
            if (from.Length > 10 && to.Length > 10)
            {
                // A ten-character value, such as a bare yyyy-MM-dd date, adds no time window.
                // Longer values add a REG_DATE window at minute precision, and the window is
                // written into the SQL text rather than bound as a parameter.
                sb.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(from).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(to).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            // A null or empty CurrencyCode leaves both result sets unfiltered by currency.
            if (!string.IsNullOrEmpty(CurrencyCode))
            {
                sb.AppendLine(" AND ISNULL(SA.CurrencyCode, 'FC100') = @tables_group ");
            }

            // D.LNO is a grouping key, so each receipt yields one row per line number, with the
            // item values summed inside it. TAMT, the rate and the cash fields are receipt-level
            // values carried through the grouping.
            sb.AppendLine("GROUP BY A.REG_DATE, FC.NAME, SA.CurrencyCode, A.CHECK_LINK, A.BUSI_TYPE, A.TAB_CODE, B.NAME, A.HDATE, D.LNO, A.TAMT, SA.CurrencyConvRate, SA.CASH_PAID, SA.CASH_CHANGE");
            // Ordering by RECEIPT_NUMBER first keeps each receipt's lines together.
            sb.AppendLine("ORDER BY RECEIPT_NUMBER, A.HDATE, D.LNO, B.NAME");

            sb.AppendLine(" ");

            // Here an empty-string CurrencyCode also falls back to 'FC100', whereas the detail
            // query's ISNULL only replaces NULL.
            sb.AppendLine("SELECT CASE WHEN SA.CurrencyCode IS NULL OR SA.CurrencyCode = '' THEN 'FC100' ELSE SA.CurrencyCode END AS CurrencyCode, SUM(ROUND(TAMT, @round)) AS TAMT");
            // COUNT(*) counts the joined SALE_H and SALE_AC rows for each currency code and rate.
            sb.AppendLine(", COUNT(*) AS TOTAL, SUM(ROUND(SA.CASH_PAID, @round)) AS CASH_PAID, SUM(ROUND(SA.CASH_CHANGE, @round)) AS CASH_CHANGE, ISNULL(SA.CurrencyConvRate,1) CurrencyConvRate");
            // #Result holds one row per currency code and conversion rate, and it feeds the final
            // summary.
            sb.AppendLine("INTO #Result FROM SALE_H A");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE = A.HDATE AND SA.HNO = A.HNO");
            sb.AppendLine("WHERE A.HDATE BETWEEN @datefrom AND @dateto AND A.PAID=0");

            // Required for getting data day by day.
            if (from.Length > 10 && to.Length > 10)
            {
                sb.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(from).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(to).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // Grouping by rate as well splits one currency into several rows when more than one
            // rate occurs in the range.
            sb.AppendLine("GROUP BY SA.CurrencyCode,SA.CurrencyConvRate");
            sb.AppendLine("ORDER BY SA.CurrencyCode");

            // The final summary regroups #Result by currency, which merges the per-rate rows. For
            // example, two rows with TOTAL 3 and 4 give TOTAL 7.
            sb.AppendLine("SELECT FC.NAME AS CurrencyName, R.CurrencyCode AS CurrencyCode, SUM(ROUND(TAMT, @round)) AS TAMT, SUM(TOTAL) AS TOTAL ");
            // ForiegnAMT rounds TAMT to 3 places, multiplies it by the rate, and rounds again to 3
            // places, whatever @round is.
            sb.AppendLine(", SUM(ROUND(R.CurrencyConvRate * ROUND(TAMT, 3), 3)) AS ForiegnAMT, SUM(R.CASH_PAID) CASH_PAID, SUM(R.CASH_CHANGE) CASH_CHANGE");
            sb.AppendLine("FROM #Result R");
            // Currency codes with no BAS_D entry are dropped from the summary.
            sb.AppendLine("INNER JOIN BAS_D FC ON FC.BASH_CODE + CONVERT(varchar, FC.BASD_CODE) = R.CurrencyCode");
            if (!string.IsNullOrEmpty(CurrencyCode))
            {
                // The currency filter sits in the inner join's ON clause, where it removes
                // non-matching rows just as a WHERE would.
                sb.AppendLine(" AND CurrencyCode = @tables_group ");
            }
            sb.AppendLine("GROUP BY FC.NAME, R.CurrencyCode");
            sb.AppendLine("ORDER BY R.CurrencyCode");

            SqlCommand cmd = new SqlCommand();
            // Both bounds are sent as yyyyMMdd text, so any time part is dropped here. Time only
            // reaches the query through the REG_DATE window.
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(from).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(to).ToString("yyyyMMdd");
            // Every ROUND(..., @round) in the batch uses this one scale, taken from the
            // configuration entry FM101.
            cmd.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            // The currency code is bound under the name @tables_group, and both currency filters
            // read it.
            if (CurrencyCode != null) cmd.Parameters.AddWithValue("@tables_group", SqlDbType.VarChar).Value = CurrencyCode;

            cmd.CommandText = sb.ToString();
            clsDBProcess.DBSelect(cmd, dt, false);

            return dt;
        }
        #endregion

        #region Foreign Currency Sales by Day
        /// <summary>
        /// Returns one row per sale day, currency and conversion rate, holding the rounded total of
        /// SALE_AC amounts for receipts with PAID=0.
        /// </summary>
        public static DataTable REP_FOREIGN_CURRENCY_SALES_BY_DAY(String dateFrom, String dateTo)
        {
            DataTable dt = new DataTable();
            StringBuilder sb = new StringBuilder();

            // The batch declares its own @round, @datefrom and @dateto variables and fills the
            // dates from the bound @datefrom_value and @dateto_value.
            sb.AppendLine("declare @round int");
            sb.AppendLine("declare @datefrom datetime");
            sb.AppendLine("declare @dateto datetime");
            // The rounding scale is written into the SQL text as a literal, and SQL Server
            // converts it to int on assignment.
            sb.AppendLine("set @round = '" + clsConfig.codevals("FM101", 3) + "'");
            // A yyyyMMdd string assigned to a datetime variable becomes midnight of that day.
            sb.AppendLine("set @datefrom = @datefrom_value");
            sb.AppendLine("set @dateto = @dateto_value");

            // Each payment amount is rounded to @round, summed, rounded again, and cast to a
            // decimal whose scale is the same configured value spliced in as text. SaleDay casts
            // HDATE to datetime and is used for both grouping and ordering.
            sb.AppendLine("select cast(SA.HDATE as datetime) as SaleDay, CAST(ROUND(sum(ROUND(SA.AMT, @round)), @round) as decimal(18, " + clsConfig.codevals("FM101", 3) + "))  TotalAmount, FC.NAME AS CurrencyName, ");
            sb.AppendLine("ISNULL(SA.CurrencyCode, 'FC100') AS CurrencyCode, SA.CurrencyConvRate from SALE_AC SA");
            sb.AppendLine("INNER JOIN SALE_H H ON H.HDATE=SA.HDATE AND H.HNO=SA.HNO");
            // NULL currency codes are grouped under 'FC100', and codes without a BAS_D row are
            // excluded.
            sb.AppendLine("INNER JOIN BAS_D FC ON FC.BASH_CODE + CONVERT(varchar, FC.BASD_CODE) = ISNULL(SA.CurrencyCode, 'FC100')");
            sb.AppendLine(" WHERE SA.HDATE BETWEEN @datefrom AND @dateto AND H.PAID=0");
            if (dateFrom.Length > 10 && dateTo.Length > 10)
            {
                // The time window here tests SA.REG_DATE, the registration time of the payment
                // row.
                sb.AppendLine("AND SA.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(dateFrom).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(dateTo).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // Rate is a grouping key, so one day and currency yields separate rows when the rate
            // differs.
            sb.AppendLine("GROUP BY cast(SA.HDATE as datetime), FC.NAME, ISNULL(SA.CurrencyCode, 'FC100'), SA.CurrencyConvRate");
            sb.AppendLine("order by SaleDay;");
            sb.AppendLine("");

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@datefrom_value", SqlDbType.NVarChar).Value = ReportDateTime(dateFrom).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto_value", SqlDbType.NVarChar).Value = dateTo;

            cmd.CommandText = sb.ToString();
            clsDBProcess.DBSelect(cmd, dt, true);
            return dt;
        }
        #endregion

        #region Getting Sales by receipt in details under each diningsection [Dine-In]
        /// <summary>
        /// this method is used to get the receipts and TAB_CODE filter is applied depending on the TablesGroup
        /// </summary>
        /// <param name="from">dateFrom</param>
        /// <param name="to">dateTo</param>
        /// <param name="TablesGroup">table group for additional filter</param>
        /// <returns>dataset of 2 tables</returns>
        public static DataSet REP_SalesByDineInSections(string from, string to, string TablesGroup = null)
        {
            DataSet dt = new DataSet();
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT A.REG_DATE ");
            sb.AppendLine("     , SUBSTRING(CHECK_LINK, 1, 8) + '-' + SUBSTRING(CHECK_LINK, 9, 5) AS RECEIPT_NUMBER ");
            // TAMT adds TABLE_CHARGE and rounds to a fixed 3 places. TABG_CODE comes through
            // TAB_INFORMATION and is NULL for tables without a group.
            sb.AppendLine("     , B.NAME, PERSON, NAME1 MENU, ROUND(TAMT + TABLE_CHARGE, 3) AS TAMT, TG.TABG_CODE ");
            sb.AppendLine("  FROM SALE_H A ");
            sb.AppendLine("  LEFT OUTER JOIN TAB B ");
            sb.AppendLine("    ON A.TAB_CODE = B.TAB_CODE ");
            sb.AppendLine("  LEFT OUTER JOIN VIEW_SALE_ACSUM C ");
            sb.AppendLine("    ON A.HDATE = C.HDATE AND A.HNO = C.HNO ");
            sb.AppendLine("  LEFT OUTER JOIN TAB_INFORMATION TI ");
            sb.AppendLine("    ON A.TAB_CODE = TI.TAB_CODE ");
            sb.AppendLine("  LEFT OUTER JOIN TAB_GROUP TG ");
            sb.AppendLine("    ON TG.TABG_CODE = TI.TABG_CODE ");
            sb.AppendLine("  JOIN ( ");
            sb.AppendLine("        SELECT HDATE, HNO, LNO, A.ITEM_CODE, (CASE WHEN A.ITEM_CODE = A.ITEM_SUBMENU THEN NAME1 ELSE '  - ' + NAME1 END) AS NAME1 ");
            sb.AppendLine("             , SUM(A.QTY) QTY, SPRICE, (SUM(A.QTY)*SPRICE) MAMT ");
            sb.AppendLine("          FROM SALE_D A LEFT OUTER JOIN ITEM B ON A.ITEM_SUBMENU = B.ITEM_CODE ");
            // Only sale lines with LNO 0 are joined, so each receipt lists just the items on that
            // line.
            sb.AppendLine("         WHERE LNO = 0 ");
            sb.AppendLine("         GROUP BY HDATE, HNO, LNO, A.ITEM_CODE, NAME1, SPRICE, A.ITEM_SUBMENU ");
            sb.AppendLine("        HAVING SUM(A.QTY) <> 0 ");
            sb.AppendLine("        ) D ");
            sb.AppendLine("    ON A.HDATE = D.HDATE AND A.HNO = D.HNO ");
            sb.AppendLine(" WHERE A.HDATE BETWEEN @datefrom AND @dateto ");
            // Receipts on TAB_CODE 1000 are left out of the detail rows.
            sb.AppendLine(" AND A.TAB_CODE <> 1000 ");

            // A null or empty TablesGroup leaves both result sets unfiltered by group.
            if (!string.IsNullOrEmpty(TablesGroup))
            {
                sb.AppendLine(" AND TG.TABG_CODE = @tables_group ");
            }

            sb.AppendLine(" ORDER BY RECEIPT_NUMBER, A.HDATE, D.LNO, B.NAME");

            sb.AppendLine(" ");

            // #Result totals TAMT plus TABLE_CHARGE for each table group. Because SALE_AC is
            // joined, a receipt with two SALE_AC rows contributes two rows to both the sum and
            // COUNT(*).
            sb.AppendLine("SELECT TG.TABG_CODE, SUM(ROUND(TAMT + TABLE_CHARGE, @round)) AS TAMT");
            sb.AppendLine(", COUNT(*) AS TOTAL");
            sb.AppendLine("INTO #Result FROM SALE_H A");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE = A.HDATE AND SA.HNO = A.HNO");
            sb.AppendLine("INNER JOIN TAB T ON T.TAB_CODE = A.TAB_CODE");
            sb.AppendLine("INNER JOIN TAB_INFORMATION TI ON T.TAB_CODE = TI.TAB_CODE");
            // These inner joins mean only receipts whose table has a TAB_INFORMATION row and a
            // TAB_GROUP enter the totals.
            sb.AppendLine("INNER JOIN TAB_GROUP TG ON TG.TABG_CODE = TI.TABG_CODE");
            sb.AppendLine("WHERE A.HDATE BETWEEN @datefrom AND @dateto");

            // Required for getting data day by day.
            if (from.Length > 10 && to.Length > 10)
            {
                // This REG_DATE window belongs to the summary query.
                sb.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(from).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(to).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            sb.AppendLine("GROUP BY TG.TABG_CODE");
            sb.AppendLine("ORDER BY TG.TABG_CODE");

            // The final select adds the group names, and its join conditions drop TABG_CODE 1000
            // and apply the optional group filter.
            sb.AppendLine("SELECT TG.NAME, R.TABG_CODE, SUM(ROUND(TAMT, @round)) AS TAMT, SUM(TOTAL) AS TOTAL");
            sb.AppendLine("FROM #Result R");
            sb.AppendLine("INNER JOIN TAB_GROUP TG ON TG.TABG_CODE = R.TABG_CODE");
            sb.AppendLine("AND TG.TABG_CODE <> 1000");
            if (!string.IsNullOrEmpty(TablesGroup))
            {
                sb.AppendLine(" AND TG.TABG_CODE = @tables_group ");
            }
            sb.AppendLine("GROUP BY TG.NAME, R.TABG_CODE");
            sb.AppendLine("ORDER BY R.TABG_CODE");

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(from).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(to).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            // TablesGroup is bound as @tables_group only when it is not null, and both group
            // filters read it.
            if (TablesGroup != null) cmd.Parameters.AddWithValue("@tables_group", SqlDbType.VarChar).Value = TablesGroup;

            cmd.CommandText = sb.ToString();
            clsDBProcess.DBSelect(cmd, dt, false);

            return dt;
        }
        #endregion

        #region Staff Bank Closure

        /// <summary>
        /// Returns the CASHIER_BANK rows in the HDATE range that have CLOSE_TYPE '1' and
        /// CASHIER_TYPE 'S', with the cash box name and employee name resolved.
        /// </summary>
        public static DataTable REP_STAFF_BANK(String dateFrom, String dateTo, Boolean getIn, Boolean getOut)
        {

            DataTable dt = new DataTable();
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT C.CASHIERIN, C.CASHIEROUT,B.NAME AS CASHBOXNAME");
            sb.AppendLine(", dbo.F_GETEMPNAME(C.EMPLOYEE_CODE) AS EMPNAME");
            // HDATEHNO concatenates HDATE and HNO into one key string.
            sb.AppendLine(", C.HDATE + C.HNO AS HDATEHNO, C.CASHBOX, C.CASHERINAMT, C.CASHEROUTAMT, C.POS_ID, IsStartOfDay, IsEndOfDay");
            sb.AppendLine("FROM CASHIER_BANK C");
            // Cash box codes are matched against BAS_D codes rebuilt from BASH_CODE and BASD_CODE,
            // and rows whose box has no BAS_D entry are left out.
            sb.AppendLine("INNER JOIN BAS_D AS B ON C.CASHBOX = B.BASH_CODE + CAST(B.BASD_CODE AS VARCHAR)");
            // The date and type conditions sit in the inner join's ON clause, so they filter rows
            // the same way a WHERE would.
            sb.AppendLine(" AND C.HDATE BETWEEN @datefrom AND @dateto");
            sb.AppendLine("AND CLOSE_TYPE = '1'");
            sb.AppendLine("AND CASHIER_TYPE = 'S'");
            // Rows are sorted by cashier-out time, then by cashier-in time.
            sb.AppendLine("ORDER BY C.CASHIEROUT, C.CASHIERIN");

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(dateFrom).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(dateTo).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));

            cmd.CommandText = sb.ToString();
            clsDBProcess.DBSelect(cmd, dt, true);
            return dt;
        }
        #endregion

        #region
        /// <summary>
        /// Returns per-receipt commission rows and a per-driver summary for deliveries in SALE_DEL,
        /// optionally limited to one employee code.
        /// </summary>
        public static DataSet REP_DriverCommission(string from, string to, string EmployeeCode = null)
        {
            DataSet dt = new DataSet();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT E.EMPLOYEE_CODE AS EmployeeCode,dbo.F_GETEMPNAME(E.EMPLOYEE_CODE) AS EmployeeName");
            sb.AppendLine(", SH.REG_DATE, SH.HDATE + CONVERT(varchar, SH.HNO) AS ReceiptNumber, SUM(SH.TAMT) AS TAMT");
            // Commission per payment row is cash paid divided by the rate (1 when NULL), minus
            // change, times Commission / 100. For example, paid 20 at rate 2 with change 3 leaves
            // 7 before the percentage is applied.
            sb.AppendLine(", Commission AS Rate,SUM(((AC.CASH_PAID/ISNULL(AC.CurrencyConvRate,1)) - AC.CASH_CHANGE) * (E.Commission / 100)) AS Commission");
            sb.AppendLine("FROM SALE_DEL SD");
            sb.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE = SD.HDATE AND SH.HNO = SD.HNO");
            sb.AppendLine("INNER JOIN SALE_AC AC ON AC.HDATE = SH.HDATE AND AC.HNO = SH.HNO");
            // Only deliveries whose DEL_EMPCODE matches an EMPLOYEE row are counted.
            sb.AppendLine("INNER JOIN EMPLOYEE E ON E.EMPLOYEE_CODE = SD.DEL_EMPCODE");
            sb.AppendLine(" WHERE SH.HDATE BETWEEN @datefrom AND @dateto ");

            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                sb.AppendLine(" AND E.EMPLOYEE_CODE = @employee_code ");
            }

            // SH.HNO and SH.TAMT are grouping keys, so each receipt forms its own row, and its
            // TAMT is summed once per joined SALE_AC row.
            sb.AppendLine("GROUP BY E.EMPLOYEE_CODE, SH.REG_DATE, SH.HDATE, SH.HNO, E.Commission, SH.TAMT");

            sb.AppendLine(" ");

            // #Result holds one row per employee code and commission rate, and COUNT(*) counts the
            // joined rows behind it.
            sb.AppendLine("SELECT E.EMPLOYEE_CODE AS EmployeeCode, E.Commission, SUM(SH.TAMT) AS TAMT");
            sb.AppendLine(", SUM(((AC.CASH_PAID / ISNULL(AC.CurrencyConvRate, 1)) - AC.CASH_CHANGE) * (E.Commission / 100)) AS TotalCommission");
            sb.AppendLine(", COUNT(*) AS TOTAL");
            sb.AppendLine("INTO #Result FROM SALE_DEL SD");
            sb.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE = SD.HDATE AND SH.HNO = SD.HNO");
            sb.AppendLine("INNER JOIN SALE_AC AC ON AC.HDATE = SH.HDATE AND AC.HNO = SH.HNO");
            sb.AppendLine("INNER JOIN EMPLOYEE E ON E.EMPLOYEE_CODE = SD.DEL_EMPCODE");
            // The date range sits in the inner join condition, where it acts as a filter.
            sb.AppendLine("AND SH.HDATE BETWEEN @datefrom AND @dateto");

            // Required for getting data day by day.
            if (from.Length > 10 && to.Length > 10)
            {
                // This REG_DATE window applies to the summary query.
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(from).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(to).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            sb.AppendLine("GROUP BY E.EMPLOYEE_CODE, E.Commission");
            sb.AppendLine("ORDER BY E.EMPLOYEE_CODE");

            // The final select adds LASTNAME and rounds the totals to @round. Rounding is applied
            // per #Result row before summing.
            sb.AppendLine("SELECT E.LASTNAME, R.EmployeeCode, SUM(ROUND(R.TAMT, @round)) AS TOTAL_TAMT, SUM(ROUND(R.TotalCommission, @round)) AS TotalCommission, SUM(R.TOTAL) AS TOTAL, R.Commission");
            sb.AppendLine("FROM #Result R");
            sb.AppendLine("INNER JOIN EMPLOYEE E ON R.EmployeeCode = E.EMPLOYEE_CODE");
            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                sb.AppendLine(" AND E.EMPLOYEE_CODE = @employee_code ");
            }
            sb.AppendLine("GROUP BY E.LASTNAME, R.EmployeeCode, R.Commission");
            sb.AppendLine("ORDER BY R.EmployeeCode");

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(from).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(to).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            // EmployeeCode is bound only when it is not null, and both employee filters read it.
            if (EmployeeCode != null) cmd.Parameters.AddWithValue("@employee_code", SqlDbType.VarChar).Value = EmployeeCode;

            cmd.CommandText = sb.ToString();
            clsDBProcess.DBSelect(cmd, dt, false);

            return dt;
        }

        #endregion

        #region
        /// <summary>
        /// Returns one row per delivered receipt with the order amount, driver, customer and a
        /// labelled address, filtered by HDATE and optionally by receipt number prefix and driver.
        /// </summary>
        public static DataTable REP_DeliveryDetails(string From, string To, string InvNo = null, string EmployeeCode = null)
        {
            StringBuilder sb = new StringBuilder();


            // In SQL Server, SUBSTRING starting at 0 with length 9 yields the first eight
            // characters, so CheckNo has the same eight-dash-five shape as RECEIPT_NUMBER.
            sb.AppendLine("SELECT SH.REG_DATE,SUBSTRING(CHECK_LINK,0,9) + '-' + SUBSTRING(CHECK_LINK,9,5) CheckNo,SH.TAMT OrderAmt,");
            sb.AppendLine("dbo.F_GETEMPNAME(E.EMPLOYEE_CODE) DeliveryPerson,dbo.F_GETCUSTOMERNAME(C.CUSTOMER_CODE) CustomerName,");
            // The address labels come from clsConfig.getmsg and are embedded as N'' literals. When
            // ADDRESS_CODE is NULL, the column is NULL.
            sb.AppendLine("CASE WHEN DL.ADDRESS_CODE IS NOT NULL THEN N'" + clsConfig.getmsg("1263") + ": ' + CA.[Address] + N', " + clsConfig.getmsg("1264") + ": ' + CA.City + ");
            sb.AppendLine("N', " + clsConfig.getmsg("5441") + ": ' + CA.Zip + N', " + clsConfig.getmsg("5442") + ": ' + CA.Street + N', " + clsConfig.getmsg("1265") + ": ' + CA.[State] ELSE NULL END AS DeliveredAddress,");
            sb.AppendLine("DL.DEP_DATE DepartureTime,DL.ARR_DATE ArrivalTime");
            sb.AppendLine("FROM SALE_H SH");
            // The inner join to SALE_DEL limits the rows to receipts that have delivery records.
            sb.AppendLine("INNER JOIN SALE_DEL DL ON DL.HDATE=SH.HDATE AND DL.HNO=SH.HNO");
            // EMPLOYEE is left-joined, so a delivery with no matching driver still appears with a
            // NULL DeliveryPerson, unless an employee filter is applied.
            sb.AppendLine("LEFT JOIN EMPLOYEE E ON E.EMPLOYEE_CODE=DL.DEL_EMPCODE");
            sb.AppendLine("LEFT JOIN TAB T ON T.TAB_CODE=SH.TAB_CODE");
            sb.AppendLine("LEFT JOIN CUSTOMER C ON C.CUSTOMER_CODE=SH.CUSTOMER_CODE");
            sb.AppendLine("LEFT JOIN CUSTOMER_ADDRESS CA ON CA.ADDRESS_CODE=DL.ADDRESS_CODE");
            sb.AppendLine("WHERE SH.HDATE BETWEEN @datefrom AND @dateto");

            // Required for getting data day by day.
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            if (!string.IsNullOrEmpty(InvNo))
            {
                // InvNo is a prefix match on the five characters from position 9 of CHECK_LINK.
                // For example, '12' matches both '12345' and '12999'.
                sb.AppendLine("AND SUBSTRING(SH.CHECK_LINK, 9, 5) LIKE @inv_no + '%'");
            }

            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                sb.AppendLine(" AND E.EMPLOYEE_CODE = @employee_code ");
            }
            DataTable dt = new DataTable();

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            // Each parameter is bound under the same empty check that adds its condition, so the
            // SQL never references an unbound name.
            if (!string.IsNullOrEmpty(InvNo)) cmd.Parameters.AddWithValue("@inv_no", SqlDbType.VarChar).Value = InvNo;
            if (!string.IsNullOrEmpty(EmployeeCode)) cmd.Parameters.AddWithValue("@employee_code", SqlDbType.VarChar).Value = EmployeeCode;

            cmd.CommandText = sb.ToString();
            clsDBProcess.DBSelect(cmd, dt, true);

            return dt;
        }

        #endregion
    }
}
