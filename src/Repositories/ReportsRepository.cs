/*
 * Runs sales, payment, profit and branch reports against the POS database and returns the rows as
 * ADO.NET tables. Each report method is static and shares no state: it builds a SqlCommand or a
 * raw SQL string, fills a new DataTable or DataSet through clsDBProcess.DBSelect, and returns it.
 * Some reports only call a stored procedure with their arguments. Others assemble T-SQL in a
 * StringBuilder, where the order of the appends decides the clause order. Many queries round every
 * amount with a @round precision taken from clsConfig.codevals("FM101", 3).
 */
using ZENMETOR.Util;
using Models.CSharp;
using System;
using System.Data.SqlClient;

namespace POPsAPI.Repositories
{
    public partial class ReportsRepository
    {
        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        public static void Do()
        {

        }

        /// <summary>
        /// Calls stored procedure dbo.SPC_REP_SALES_TOTAL with the two date strings unchanged. The
        /// columns of the returned table are whatever the procedure returns.
        /// </summary>
        public static System.Data.DataTable Rep_Sales_Total(string hdate_from, string hdate_to)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            var oCommand = new SqlCommand
            {
                CommandText = "exec dbo.SPC_REP_SALES_TOTAL @hdate_from, @hdate_to "
            };
            oCommand.Parameters.AddWithValue("@hdate_from", hdate_from);
            oCommand.Parameters.AddWithValue("@hdate_to", hdate_to);
            clsDBProcess.DBSelect(oCommand, dt, false);
            return dt;
        }

        /// <summary>
        /// Returns one row of totals for one business type over a date range. An outer query sums
        /// the rows of a UNION whose first branch comes from orders (ORDER_H/ORDER_D) and whose
        /// second comes from closed sales (SALE_H). Both branches must produce the same eleven
        /// columns in the same order for the UNION to be valid.
        /// </summary>
        public static System.Data.DataTable Rep_Sales_Total_Sections(string From, string To, string Busi_Type, bool includeOrders = true)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("SELECT SUM(ROUND(ISNULL(TOTAL_AMT,0), @round)) AS TOTAL_AMT");
            sb.AppendLine(", SUM(ROUND(ISNULL(TOTAL_TAX1,0), @round))  AS TOTAL_TAX1");
            sb.AppendLine(", SUM(ROUND(ISNULL(TOTAL_TAX2,0), @round))  AS TOTAL_TAX2");
            sb.AppendLine(", SUM(ROUND(ISNULL(TOTAL_TAX3,0), @round))  AS TOTAL_TAX3");
            sb.AppendLine(", SUM(ROUND(ISNULL(TOTAL_DCAMT,0), @round)) AS TOTAL_DCAMT");
            sb.AppendLine(", SUM(ROUND(ISNULL(TOTAL_TIPAMT,0), @round)) AS TOTAL_TIPAMT");
            sb.AppendLine(", SUM(ROUND(ISNULL(TOTAL_SURCHARGE,0), @round)) AS TOTAL_SURCHARGE");
            sb.AppendLine(", SUM(ROUND(ISNULL(TOTAL_TABLECHARGE,0), @round)) AS TOTAL_TABLECHARGE");
            sb.AppendLine(", SUM(ROUND(ISNULL(TOTAL_DEL_CHARGE,0), @round))  AS TOTAL_DEL_CHARGE");
            sb.AppendLine(", SUM(ROUND(ISNULL(TAMT_NO_TAX,0), @round)) AS TAMT_NO_TAX");
            sb.AppendLine(", SUM(ROUND(ISNULL(TAMT_TAX,0), @round))  AS TAMT_TAX");
            sb.AppendLine(" FROM (  ");

            // When orders are excluded, a constant row of zeros stands in for the order branch, so
            // the UNION keeps two branches with matching columns.
            if (includeOrders)
            {
                sb.AppendLine("SELECT SUM(ROUND(ISNULL(OH.AMT, 0), @round)) AS TOTAL_AMT");
                sb.AppendLine(", SUM(ROUND(ISNULL(OD.TAX1, 0), @round)) AS TOTAL_TAX1");
                sb.AppendLine(", SUM(ROUND(ISNULL(OD.TAX2, 0), @round)) AS TOTAL_TAX2");
                sb.AppendLine(", SUM(ROUND(ISNULL(OD.TAX3, 0), @round)) AS TOTAL_TAX3");
                sb.AppendLine(", SUM(ROUND(ISNULL(OH.DC_ALL, 0), @round))  AS TOTAL_DCAMT");
                sb.AppendLine(", SUM(ROUND(ISNULL(OH.TIP_AMT, 0), @round)) AS TOTAL_TIPAMT");
                sb.AppendLine(", SUM(ROUND(ISNULL(OH.SURCHARGE, 0), @round)) AS TOTAL_SURCHARGE");
                sb.AppendLine(", SUM(ROUND(ISNULL(OH.TABLE_CHARGE, 0), @round)) AS TOTAL_TABLECHARGE");
                sb.AppendLine(", SUM(ROUND(ISNULL(OH.DEL_CHARGE, 0), @round)) AS TOTAL_DEL_CHARGE");
                // Net amount per order: AMT minus discount plus tip, surcharge, delivery and table
                // charges. For example, AMT 100, DC_ALL 10, TIP_AMT 5, SURCHARGE 2, DEL_CHARGE 3
                // and TABLE_CHARGE 0 give 100.
                sb.AppendLine(", SUM(ROUND(ISNULL(OH.AMT, 0) - ISNULL(OH.DC_ALL, 0) + ISNULL(OH.TIP_AMT, 0) + ISNULL(OH.SURCHARGE, 0) + ISNULL(OH.DEL_CHARGE, 0) + ISNULL(OH.TABLE_CHARGE, 0), @round)) AS TAMT_NO_TAX");
                // Adds the header TAX, SURCHARGE_TAX and DEL_CHARGE_TAX to the net amount.
                // Continuing the example, 100 + 8 + 0.2 + 0.3 gives 108.5.
                sb.AppendLine(", SUM(ROUND(ISNULL(OH.AMT, 0) - ISNULL(OH.DC_ALL, 0) + ISNULL(OH.TIP_AMT, 0) + ISNULL(OH.SURCHARGE, 0) + ISNULL(OH.DEL_CHARGE, 0) + ISNULL(OH.TABLE_CHARGE, 0) + ISNULL(OH.TAX, 0) + ISNULL(OH.SURCHARGE_TAX, 0) + ISNULL(OH.DEL_CHARGE_TAX, 0), @round)) AS TAMT_TAX");
                sb.AppendLine("FROM ORDER_H OH");

                // Detail taxes are summed first per SALEDATE, CHECK_NO, TAB_CODE and BUSI_TYPE.
                // The join uses all four keys, so each ORDER_H row matches at most one OD row and
                // header amounts are not repeated once per detail line.
                sb.AppendLine("INNER JOIN (SELECT SALEDATE,CHECK_NO,TAB_CODE,BUSI_TYPE,SUM(ROUND(TAX1, @round)) TAX1, SUM(ROUND(TAX2, @round)) TAX2, SUM(ROUND(TAX3, @round)) TAX3");
                sb.AppendLine("FROM ORDER_D OD");
                sb.AppendLine("GROUP BY SALEDATE,CHECK_NO,TAB_CODE,BUSI_TYPE) OD");
                sb.AppendLine("ON OH.SALEDATE = OD.SALEDATE");
                sb.AppendLine("AND OH.CHECK_NO = OD.CHECK_NO");
                sb.AppendLine("AND OH.TAB_CODE = OD.TAB_CODE");
                sb.AppendLine("AND OH.BUSI_TYPE = OD.BUSI_TYPE");
                sb.AppendLine("WHERE OH.BUSI_TYPE=@busiType AND OH.SALEDATE BETWEEN @from AND @to");
                // Gives one row per distinct TAX1/TAX2/TAX3 combination, so this branch can return
                // several rows, which the outer SUM then adds together.
                sb.AppendLine("GROUP BY TAX1,TAX2,TAX3");
            }
            else
            {
                sb.AppendLine("SELECT 0 TOTAL_AMT, 0 TOTAL_TAX1, 0 TOTAL_TAX2, 0 TOTAL_TAX3");
                sb.AppendLine(", 0 TOTAL_DCAMT, 0 TOTAL_TIPAMT, 0 TOTAL_SURCHARGE, 0 TOTAL_TABLECHARGE");
                sb.AppendLine(", 0 TOTAL_DEL_CHARGE, 0 TAMT_NO_TAX, 0 TAMT_TAX");
            }

            // UNION removes duplicate rows before the outer sum runs, so the order branch and the
            // sales branch are counted separately only when their rows differ.
            sb.AppendLine("UNION");

            // This aggregate has no GROUP BY, so it returns one row even when no sales match. That
            // row is all NULL, and the outer SUM skips NULL values.
            sb.AppendLine("SELECT SUM(ROUND(ISNULL(SH.AMT, 0), @round))  AS TOTAL_AMT");
            sb.AppendLine(", SUM(ROUND(ISNULL(SH.TAX1, 0), @round))  AS TOTAL_TAX1");
            sb.AppendLine(", SUM(ROUND(ISNULL(SH.TAX2, 0), @round))  AS TOTAL_TAX2");
            sb.AppendLine(", SUM(ROUND(ISNULL(SH.TAX3, 0), @round))  AS TOTAL_TAX3");
            sb.AppendLine(", SUM(ROUND(ISNULL(SH.DC_AMT, 0), @round))  AS TOTAL_DCAMT");
            sb.AppendLine(", SUM(ROUND(ISNULL(SH.TIP_AMT, 0), @round))  AS TOTAL_TIPAMT");
            sb.AppendLine(", SUM(ROUND(ISNULL(SH.SURCHARGE, 0), @round))  AS TOTAL_SURCHARGE");
            sb.AppendLine(", SUM(ROUND(ISNULL(SH.TABLE_CHARGE, 0), @round))  AS TOTAL_TABLECHARGE");
            sb.AppendLine(", SUM(ROUND(ISNULL(SH.DEL_CHARGE, 0), @round))  AS TOTAL_DEL_CHARGE");
            // Sales store only the tax-inclusive TAMT, so the net amount is TAMT minus every tax
            // column. For example, TAMT 108.5 minus TAX1 8, SURCHARGE_TAX 0.2 and DEL_CHARGE_TAX
            // 0.3 gives 100.
            sb.AppendLine(", SUM(ROUND(ISNULL(SH.TAMT, 0) - ISNULL(SH.TAX1, 0) - ISNULL(SH.TAX2, 0) - ISNULL(SH.TAX3, 0)  - ISNULL(SH.SURCHARGE_TAX, 0) - ISNULL(SH.DEL_CHARGE_TAX, 0) , @round))  AS TAMT_NO_TAX");
            sb.AppendLine(", SUM(ROUND(ISNULL(SH.TAMT, 0), @round))  AS TAMT_TAX");
            sb.AppendLine("from sale_h SH");
            sb.AppendLine("WHERE SH.BUSI_TYPE = @busiType");
            sb.AppendLine("AND SH.HDATE BETWEEN @from AND @to");
            sb.AppendLine(" ) A ");

            var oCommand = new SqlCommand();
            // The precision is converted with Convert.ToInt32 before the query runs. A
            // configuration value that cannot be converted throws here, so no SQL is executed.
            oCommand.Parameters.AddWithValue("@round", System.Data.SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            // Null arguments are sent as empty strings, so each named parameter always has a
            // value.
            oCommand.Parameters.AddWithValue("@busiType", Busi_Type ?? string.Empty);
            oCommand.Parameters.AddWithValue("@from", From ?? string.Empty);
            oCommand.Parameters.AddWithValue("@to", To ?? string.Empty);
            oCommand.CommandText = sb.ToString();
            clsDBProcess.DBSelect(oCommand, dt, true);
            return dt;
        }

        /// <summary>
        /// Returns one row per sale date and e-wallet, with the number of distinct sales and their
        /// total, and the number of payment rows and their amount. Only payments whose PAY_TYPE
        /// matches an EWALLET.BAS_PY are included.
        /// </summary>
        public static System.Data.DataTable REP_SalesByEWallet_Header(string from, string to, string walletCode = null)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("SELECT ");
            sb.AppendLine("	H.HDATE AS Date");
            sb.AppendLine("	, E.WalletCode AS WalletCode");
            sb.AppendLine("	, E.NAME AS WalletName");
            // Distinct sales are counted by the combined HDATE + HNO key, so a sale paid in
            // several e-wallet rows counts once here.
            sb.AppendLine("	, COUNT(DISTINCT H.HDATE + H.HNO) AS SaleCount");
            // TAMT is summed once per payment row. A sale paid in two e-wallet rows adds its TAMT
            // twice to SaleTAMT but counts once in SaleCount.
            sb.AppendLine("	, SUM(ROUND(A.TAMT, @round))  AS SaleTAMT");
            sb.AppendLine("	, COUNT(*) AS PayCount");
            sb.AppendLine("	, SUM(ROUND(AC.APPAMT, @round))  AS PayTAMT");
            sb.AppendLine("FROM SALE_AC AC");
            sb.AppendLine("INNER JOIN SALE_H H ON H.HDATE = AC.HDATE AND H.HNO = AC.HNO");
            sb.AppendLine("INNER JOIN EWALLET E ON AC.PAY_TYPE = E.BAS_PY");
            // Joins SALE_H a second time on the same HDATE/HNO key and supplies the TAMT that is
            // summed above.
            sb.AppendLine("INNER JOIN ");
            sb.AppendLine("(");
            sb.AppendLine("	SELECT HDATE, HNO, TAMT FROM SALE_H");
            sb.AppendLine(") A ON A.HDATE = H.HDATE AND A.HNO = H.HNO");
            sb.AppendLine("WHERE AC.HDATE BETWEEN @from AND @to");

            var oCommand = new SqlCommand();
            // Both dates are reformatted with ToHdateFormat, and a null result is sent as an empty
            // string.
            oCommand.Parameters.AddWithValue("@from", from.ToHdateFormat() ?? string.Empty);
            oCommand.Parameters.AddWithValue("@to", to.ToHdateFormat() ?? string.Empty);

            // The optional wallet filter must be appended after the WHERE line and before GROUP BY
            // for the SQL to stay valid.
            if (!string.IsNullOrWhiteSpace(walletCode))
            {
                sb.AppendLine("AND E.WalletCode = @walletCode");
                oCommand.Parameters.AddWithValue("@walletCode", walletCode);
            }

            sb.AppendLine("GROUP BY H.HDATE, E.WalletCode, E.NAME");

            // Parameters are named, so adding @round after the filter parameter does not affect
            // how they bind.
            oCommand.Parameters.AddWithValue("@round", System.Data.SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            oCommand.CommandText = sb.ToString();
            clsDBProcess.DBSelect(oCommand, dt, true);

            return dt;
        }

        /// <summary>
        /// Lists each e-wallet payment row with a formatted receipt number, the server's name, the
        /// rounded sale and payment amounts, and FIELD1 as the reference number.
        /// </summary>
        public static System.Data.DataTable REP_SalesByEWallet_Details(string walletCode = null, string date = null)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            var oCommand = new SqlCommand();
            sb.AppendLine("SELECT ");
            // Splits CHECK_LINK into its first eight characters and the next five, joined by a
            // dash. For example, 'AAAAAAAABBBBB' becomes 'AAAAAAAA-BBBBB'.
            sb.AppendLine("  SUBSTRING(CHECK_LINK, 1, 8) + '-' + SUBSTRING(CHECK_LINK, 9, 5) AS ReceptNumber");
            // The employee name comes from the scalar function dbo.F_GETEMPNAME applied to the
            // server's employee code.
            sb.AppendLine(" , (SELECT dbo.F_GETEMPNAME(H.SERVER_EMPCODE)) AS Employee");
            sb.AppendLine(" , ROUND(H.TAMT, @ROUND) as SaleTAMT");
            sb.AppendLine(" , ROUND(AC.APPAMT, @ROUND) As PayTAMT");
            sb.AppendLine(" , AC.FIELD1 AS RefNumber FROM SALE_AC AC");
            sb.AppendLine("INNER JOIN SALE_H H ON H.HDATE = AC.HDATE AND H.HNO = AC.HNO ");
            sb.AppendLine("INNER JOIN EWALLET E ON AC.PAY_TYPE = E.BAS_PY ");
            // The wallet condition extends the ON clause of the inner EWALLET join, so it must be
            // appended before any WHERE. It still removes payments from other wallets.
            if (!string.IsNullOrWhiteSpace(walletCode))
            {
                sb.AppendLine("AND E.WalletCode = @walletCode ");
                oCommand.Parameters.AddWithValue("@walletCode", walletCode);
            }
            // Without a date, no WHERE clause is written, so payments from every date are
            // returned.
            if (!string.IsNullOrWhiteSpace(date))
            {
                sb.AppendLine("WHERE AC.HDATE = @date AND AC.PAY_TYPE = E.BAS_PY");
                oCommand.Parameters.AddWithValue("@date", date.ToHdateFormat() ?? string.Empty);
            }

            oCommand.Parameters.AddWithValue("@round", System.Data.SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            oCommand.CommandText = sb.ToString();
            clsDBProcess.DBSelect(oCommand, dt, true);

            return dt;
        }

        /// <summary>
        /// Runs the same stored procedure, with the same parameters, as Rep_Sales_Total.
        /// </summary>
        public static System.Data.DataTable Rep_Total_Paid_sales(string hdate_from, string hdate_to)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            var oCommand = new SqlCommand { CommandText = "exec dbo.SPC_REP_SALES_TOTAL @hdate_from, @hdate_to " };
            oCommand.Parameters.AddWithValue("@hdate_from", hdate_from);
            oCommand.Parameters.AddWithValue("@hdate_to", hdate_to);
            clsDBProcess.DBSelect(oCommand, dt, false);
            return dt;
        }

        /// <summary>
        /// Builds a DateTime from the first eight characters, read as a four-digit year, a
        /// two-digit month and a two-digit day. Extra characters are ignored. A shorter string or
        /// an out-of-range month or day throws ArgumentOutOfRangeException, and non-digit
        /// characters make int.Parse throw FormatException.
        /// </summary>
        private static DateTime GetDate(string date)
        {
            return new DateTime(int.Parse(date.Substring(0, 4)), int.Parse(date.Substring(4, 2)), int.Parse(date.Substring(6, 2)));
        }

        /// <summary>
        /// Calls dbo.SPC_REP_CASHIEROUT with the date range, POS id and cashbox, and returns its
        /// rows.
        /// </summary>
        public static System.Data.DataTable REP_CASHIEROUT_DCDATA(string hdate_from, string hdate_to, int posid, string cashbox)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            var oCommand = new SqlCommand
            {
                CommandText = "exec dbo.SPC_REP_CASHIEROUT @startdate, @enddate, @posid, @cashbox"
            };
            oCommand.Parameters.AddWithValue("@startdate", hdate_from);
            oCommand.Parameters.AddWithValue("@enddate", hdate_to);
            oCommand.Parameters.AddWithValue("@posid", posid);
            oCommand.Parameters.AddWithValue("@cashbox", cashbox);
            clsDBProcess.DBSelect(oCommand, dt, true);
            return dt;
        }

        /// <summary>
        /// Calls dbo.SPC_REP_CASHIEROUT_PAYTYPE with the same four arguments as the cashier-out
        /// report.
        /// </summary>
        public static System.Data.DataTable REP_CASHINOUT_PAYTYPE(string hdate_from, string hdate_to, int posid, string cashbox)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            var oCommand = new SqlCommand
            {
                CommandText = "exec dbo.SPC_REP_CASHIEROUT_PAYTYPE @startdate, @enddate, @posid, @cashbox"
            };
            oCommand.Parameters.AddWithValue("@startdate", hdate_from);
            oCommand.Parameters.AddWithValue("@enddate", hdate_to);
            oCommand.Parameters.AddWithValue("@posid", posid);
            oCommand.Parameters.AddWithValue("@cashbox", cashbox);
            clsDBProcess.DBSelect(oCommand, dt, true);
            return dt;
        }

        /// <summary>
        /// Runs one batch that loads tax rates, copies per-item price, total and cost rows into the
        /// temp table #Result, and then selects from it. The rows are either grouped by period with
        /// summed cost, total and profit, or returned one per line with profit and margin.
        /// </summary>
        public static System.Data.DataTable REP_PROFIT_LOSS_REPORT(string from,
                                                                      string to,
                                                                      int? round = null,
                                                                      global::Models.Enum.SelectedPeriodTabEnum? period = null)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine("declare @taxRate1 FLOAT");
            sb.AppendLine("declare @taxRate2 FLOAT");
            sb.AppendLine("declare @taxRate3 FLOAT");
            sb.AppendLine("declare @taxRateSum FLOAT");
            sb.AppendLine("declare @round int");
            sb.AppendLine("");

            // Each rate is filed2 from bas_d divided by 100, so a stored 10 becomes 0.10. If a row
            // is missing its variable stays NULL, which makes @taxRateSum NULL and the tax-type-2
            // prices NULL.
            sb.AppendLine("SELECT @taxRate1 = CAST( filed2 AS FLOAT) / 100.0 from bas_d where bash_code = 'CF' and basd_code = '101'");
            sb.AppendLine("SELECT @taxRate2 = CAST( filed2 AS FLOAT) / 100.0 from bas_d where bash_code = 'CF' and basd_code = '102'");
            sb.AppendLine("SELECT @taxRate3 = CAST( filed2 AS FLOAT) / 100.0 from bas_d where bash_code = 'CF' and basd_code = '103'");
            sb.AppendLine("SET @taxRateSum = @taxRate1 + @taxRate2 + @taxRate3");
            // The precision is written into the SQL text as an integer: the round argument when
            // given, otherwise the configured value.
            sb.AppendLine($"SET @round = {round ?? Convert.ToInt32(clsConfig.codevals("FM101", 3))}");
            sb.AppendLine($" SELECT SD.HDATE, I.NAME1 ");

            sb.AppendLine($" , SD.QTY");
            // For tax types 0 and 1 the price is SPRICE unchanged. For type 2 the expression
            // reduces to SPRICE / (@taxRateSum + 1), which removes included tax. For example,
            // SPRICE 110 with a rate sum of 0.10 gives 100.
            sb.AppendLine($" ,		CASE WHEN TAXTYPE1 = 0 OR TAXTYPE1 = 1 THEN SD.SPRICE");
            sb.AppendLine($"		WHEN TAXTYPE1 = 2 THEN SD.SPRICE - (SD.SPRICE - (SD.SPRICE / (@taxRateSum + 1))) ");
            sb.AppendLine($"	    ELSE SD.SPRICE END AS PRICE");
            // Same price rule multiplied by QTY. For example, the type-2 price of 100 with QTY 3
            // gives 300.
            sb.AppendLine($" ,		CASE WHEN TAXTYPE1 = 0 OR TAXTYPE1 = 1 THEN SD.SPRICE * SD.QTY");
            sb.AppendLine($"		WHEN TAXTYPE1 = 2 THEN (SD.SPRICE - (SD.SPRICE - (SD.SPRICE / (@taxRateSum + 1)))) * SD.QTY ");
            sb.AppendLine($"	    ELSE SD.SPRICE * SD.QTY END AS TOTAL");
            // Sized items take their cost from ITEM_SIZE, matched on size and ITEM_SUBMENU. Other
            // items use SALE_D.COST. Because the join is a LEFT JOIN, a size without an ITEM_SIZE
            // row yields a NULL cost.
            sb.AppendLine($" , CASE WHEN SD.ItemSize IS NOT NULL THEN MS.Cost * SD.QTY ELSE SD.COST * SD.QTY END AS COST");
            // SELECT INTO creates #Result in this batch, so the select that follows must run in
            // the same command.
            sb.AppendLine($" INTO #Result FROM SALE_D SD JOIN ITEM I ON SD.ITEM_CODE = I.ITEM_CODE ");
            sb.AppendLine($"LEFT JOIN ITEM_SIZE MS ON MS.SizeCode=SD.ItemSize AND MS.ItemCode=SD.ITEM_SUBMENU");

            // The date condition on SD.HDATE is SQL text returned by
            // Helper.Util.GetWhereHdateColumnByPeriod, built from the period and both dates parsed
            // by ReportDateTime.
            sb.AppendLine($" WHERE  {Helper.Util.GetWhereHdateColumnByPeriod(period, ReportDateTime(from), ReportDateTime(to), "SD.HDATE")}");

            // Keeps only sale lines whose ITEM_CODE equals their ITEM_SUBMENU.
            sb.AppendLine($" AND SD.ITEM_CODE = SD.ITEM_SUBMENU ");
            sb.AppendLine($"");

            // With a period, rows are grouped by the period expression that
            // Helper.Util.GetHdateColumnByPeriod builds from HDATE, and the sums are cast to
            // decimal(18,5).
            if (period != null)
            {
                sb.AppendLine($" SELECT {Helper.Util.GetHdateColumnByPeriod(period, "HDATE")} as Period");
                sb.AppendLine($", cast(sum(round(COST, @round)) as decimal(18,5)) as COST");
                sb.AppendLine($", cast(sum(round(TOTAL, @round)) as decimal(18,5)) TOTAL");
                sb.AppendLine($", cast(sum(round(TOTAL - COST, @round)) as decimal(18,5)) AS PROFIT");
                sb.AppendLine($" FROM #Result");
                sb.AppendLine($" GROUP BY  {Helper.Util.GetHdateColumnByPeriod(period, "HDATE")}");
            }
            else
            {
                sb.AppendLine($" SELECT *");
                sb.AppendLine($", (TOTAL - COST) AS PROFIT");
                // Margin is profit as a percentage of TOTAL, and 0 when PRICE is 0. For example,
                // TOTAL 300 and COST 180 give 40.
                sb.AppendLine($", CASE WHEN PRICE = 0 THEN 0 ELSE ((TOTAL - COST) / TOTAL) * 100 END AS MARGIN");
                sb.AppendLine($" FROM #Result");
            }

            var oCommand = new SqlCommand();
            // Both dates are sent as yyyyMMdd strings produced from ReportDateTime.
            oCommand.Parameters.AddWithValue("@datefrom", System.Data.SqlDbType.VarChar).Value = ReportDateTime(from).ToString("yyyyMMdd");
            oCommand.Parameters.AddWithValue("@dateto", System.Data.SqlDbType.VarChar).Value = ReportDateTime(to).ToString("yyyyMMdd");
            oCommand.CommandText = sb.ToString();
            clsDBProcess.DBSelect(oCommand, dt, false);

            return dt;
        }

        /// <summary>
        /// Returns a DataSet with three result sets in this order: order counts and share per
        /// branch name, order counts per branch code, and one detail row per mapped order. All
        /// three use ORDER_H rows in the date range with SOURCE_TYPE 1 and a non-null BRANCH_CODE.
        /// </summary>
        public static System.Data.DataSet REB_ORDERBYBRANCH(string dateFrom, string dateTo)
        {
            System.Data.DataSet dt = new System.Data.DataSet();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();


            sb.AppendLine($" declare @datefrom varchar(max) ");
            sb.AppendLine($" declare @dateTo varchar(max)  ");
            // @allcount is decimal, so COUNT(*) / @allcount is not integer division. For example,
            // 3 orders out of 12 give 0.25, shown as 25.
            sb.AppendLine($" declare @allcount decimal  ");
            // The dates are embedded as literals with each single quote doubled, so the value
            // stays inside one literal. A null date becomes ''.
            sb.AppendLine($" set @datefrom = '{dateFrom?.Replace("'", "''")}'  ");
            sb.AppendLine($" set @dateTo = '{dateTo?.Replace("'", "''")}'   ");
            // The total counts every matching order, including orders whose branch code has no
            // BRANCHES row. Those orders never appear in the grouped rows below, so the
            // percentages can add up to less than 100.
            sb.AppendLine($" select @allcount = COUNT (*) FROM ORDER_H WHERE SALEDATE BETWEEN @datefrom AND @dateto AND SOURCE_TYPE = 1 AND BRANCH_CODE IS NOT NULL ");
            // Grouped by branch name only, so branches that share a name appear as one row. When
            // @allcount is 0 this query has no rows, because it filters the same ORDER_H rows.
            sb.AppendLine($"SELECT B.NAME,  ");
            sb.AppendLine($" \t   COUNT(*) AS CNT,\t  ");
            sb.AppendLine($"        ( COUNT(*) / @allcount) * 100  AS [%]  ");
            sb.AppendLine($" FROM ORDER_H H  ");
            sb.AppendLine($"INNER JOIN BRANCHES B ON B.BRANCH_CODE = H.BRANCH_CODE ");
            sb.AppendLine($" WHERE H.SALEDATE BETWEEN @datefrom AND @dateto AND H.SOURCE_TYPE = 1 AND H.BRANCH_CODE IS NOT NULL ");
            sb.AppendLine($" GROUP BY B.NAME   ");
            sb.AppendLine($" ORDER BY [%] DESC, CNT DESC  ");
            sb.AppendLine($" ");
            sb.AppendLine($" ");
            sb.AppendLine($"SELECT  B.BRANCH_CODE AS BRANCH,");
            sb.AppendLine($"	B.NAME AS NAME, ");
            sb.AppendLine($"	 COUNT(*) AS CNT ");
            sb.AppendLine($"FROM ORDER_H H ");
            sb.AppendLine($"INNER JOIN BRANCHES B ON B.BRANCH_CODE = H.BRANCH_CODE ");
            sb.AppendLine($"WHERE SALEDATE BETWEEN @datefrom AND @dateto AND SOURCE_TYPE = 1 AND H.BRANCH_CODE IS NOT NULL ");
            sb.AppendLine($"GROUP BY B.BRANCH_CODE , B.NAME ");
            sb.AppendLine($" ");
            // The inner joins to ORDER_MAPPING and EMPLOYEE drop orders that lack a mapping or a
            // matching employee. The customer columns are NULL when no customer matches.
            sb.AppendLine($"SELECT  B.BRANCH_CODE AS BRANCH,");
            sb.AppendLine($"	 M.LOCAL_SALEDATE + '-' + M.LOCAL_CHECKNO AS LOCALCHECK, ");
            sb.AppendLine($"	 M.REMOTE_SALEDATE + '-' + M.REMOTE_CHECKNO AS REMOTECHECK, ");
            sb.AppendLine($"	 SH.BUSI_TYPE, ");
            sb.AppendLine($"	 C.LASTNAME AS CUSTOMER_NAME, ");
            sb.AppendLine($"	 C.PHONE AS CUSTOMER_PHONE, ");
            sb.AppendLine($"	 E.LASTNAME AS EMPNAME, ");
            sb.AppendLine($"	 M.REG_DATE, ");
            sb.AppendLine($"	 M.STATUS as MAPPING_STATUS,");
            sb.AppendLine($"	 M.ORDER_LASTSTATUS ");
            sb.AppendLine($"FROM ORDER_H SH  ");
            sb.AppendLine($"INNER JOIN BRANCHES B ON B.BRANCH_CODE = SH.BRANCH_CODE ");
            sb.AppendLine($"INNER JOIN ORDER_MAPPING M ON M.LOCAL_SALEDATE = SH.SALEDATE AND M.LOCAL_CHECKNO = SH.CHECK_NO ");
            sb.AppendLine($"INNER JOIN EMPLOYEE E ON SH.SERVER_EMPCODE = E.EMPLOYEE_CODE ");
            sb.AppendLine($"LEFT JOIN CUSTOMER C ON C.CUSTOMER_CODE = SH.CUSTOMER_CODE ");
            sb.AppendLine($"WHERE SALEDATE BETWEEN @datefrom AND @dateto AND SOURCE_TYPE = 1 AND SH.BRANCH_CODE IS NOT NULL ");
            // The raw SQL string is passed in, and the result sets fill the DataSet's tables in
            // the order the SELECTs appear.
            clsDBProcess.DBSelect(sb.ToString(), dt, true);

            return dt;
        }

        /// <summary>
        /// Returns a DataSet with the sale share per source type and the totals per POS. When
        /// Details is true, a third set lists every sale.
        /// </summary>
        public static System.Data.DataSet REP_SOURCETYPE(string dateFrom, string dateTo, bool Details)
        {
            System.Data.DataSet dt = new System.Data.DataSet();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();


            sb.AppendLine($" declare @datefrom varchar(max) ");
            sb.AppendLine($" declare @dateTo varchar(max) ");
            sb.AppendLine($" declare @allcount decimal ");
            sb.AppendLine($" set @datefrom = '{dateFrom?.Replace("'", "''")}' ");
            sb.AppendLine($" set @dateTo = '{dateTo?.Replace("'", "''")}' ");
            // The denominator counts every sale in the range, including SOURCE_TYPE 1, which the
            // grouped rows exclude. The listed percentages therefore sum to 100 only when no such
            // sales exist.
            sb.AppendLine($" select @allcount = COUNT (*) FROM SALE_H WHERE HDATE BETWEEN @datefrom AND @dateto ");
            sb.AppendLine($"SELECT ISNULL(H.SOURCE_TYPE, 0) AS SOURCE, ");
            sb.AppendLine($" \t   COUNT(*) AS CNT,\t ");
            sb.AppendLine($"        ( COUNT(*) / @allcount) * 100  AS [%] ");
            sb.AppendLine($" FROM SALE_H H ");
            // A NULL SOURCE_TYPE is reported as source 0.
            sb.AppendLine($" WHERE H.HDATE BETWEEN @datefrom AND @dateto AND ISNULL(H.SOURCE_TYPE, 0) <> 1 ");
            sb.AppendLine($" GROUP BY ISNULL(H.SOURCE_TYPE, 0)  ");
            sb.AppendLine($" ORDER BY [%] DESC, CNT DESC ");

            sb.AppendLine($"SELECT SA.POS_ID,P.[NAME] ");
            // CNT is a correlated count straight from SALE_H, so it is not inflated when one sale
            // has several payment rows in VIEW_SALE_AC.
            sb.AppendLine($", (SELECT COUNT (*) FROM SALE_H WHERE HDATE BETWEEN @datefrom AND @dateto AND POS_ID = SA.POS_ID) AS CNT  ");
            // Header-level discount, tip, surcharge and taxes are applied only on payment rows
            // with SNO 1 or lower, so a split payment adjusts them once. For example, payments of
            // 60 (SNO 1) and 50 (SNO 2) with tip 5 and tax 5 give 60 - 5 - 5 + 50 = 100.
            sb.AppendLine($", SUM(SA.TAPPAMT + (CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.DC_AMT END) -(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TIP_AMT END)  ");
            sb.AppendLine($"  - (CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.SURCHARGE END)  ");
            sb.AppendLine($"  - (CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TAX1+SH.TAX2+SH.TAX3+SH.DEL_CHARGE_TAX+SH.SURCHARGE_TAX END)) AMT  ");
            // Discounts come from SALE_DC matched per payment SNO. Payments without a discount
            // contribute nothing, and ISNULL turns an all-NULL sum into 0.
            sb.AppendLine($", ISNULL(SUM(SD.DC_AMT),0) DC_AMT  ");
            sb.AppendLine($", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TIP_AMT END) TIP_AMT  ");
            // TIP_ADJ sums the payment-level TIP_AMT from the view, whereas TIP_AMT above sums the
            // sale header tip.
            sb.AppendLine($", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SA.TIP_AMT END) TIP_ADJ  ");
            sb.AppendLine($", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.SURCHARGE END) SURCHARGE  ");
            sb.AppendLine($", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TAX1+SH.TAX2+SH.TAX3+SH.DEL_CHARGE_TAX+SH.SURCHARGE_TAX END) AS TAX  ");
            sb.AppendLine($", SUM(SA.TAPPAMT) AS TOTAL_AMOUNT ");
            sb.AppendLine($"FROM SALE_H SH ");
            sb.AppendLine($"JOIN VIEW_SALE_AC SA ON SH.HDATE = SA.HDATE AND SH.HNO = SA.HNO  ");
            sb.AppendLine($"LEFT JOIN SALE_DC SD ON SH.HDATE = SD.HDATE AND SH.HNO = SD.HNO AND SA.SNO = SD.SNO  ");
            sb.AppendLine($"LEFT JOIN POS P ON P.POS_ID=SA.POS_ID");
            sb.AppendLine($"WHERE SH.HDATE BETWEEN @datefrom AND @dateto  ");
            sb.AppendLine($"GROUP BY SA.POS_ID,P.[NAME] ");
            sb.AppendLine($"ORDER BY SA.POS_ID ");
            // Without Details the DataSet holds only the two result sets above.
            if (Details)
            {
                sb.AppendLine($"SELECT SH.SOURCE_TYPE AS SOURCE, SH.CHECK_LINK ");
                sb.AppendLine($", SH.AMT, SH.DC_AMT, SH.TIP_AMT, SH.SURCHARGE, (SH.TAX1+SH.TAX2+SH.TAX3+SH.DEL_CHARGE_TAX+SH.SURCHARGE_TAX) TAX ,SH.TAMT, SH.POS_ID,DEL_CHARGE  ");
                sb.AppendLine($"FROM SALE_H SH ");
                sb.AppendLine($"WHERE SH.HDATE BETWEEN @datefrom AND @dateto  ");
                sb.AppendLine($"ORDER BY SH.SOURCE_TYPE  ");
            }


            clsDBProcess.DBSelect(sb.ToString(), dt, true);

            return dt;
        }

        public static System.Data.DataTable REP_SALESTOTAL_CATEGORY(string hdate_from, string hno, int pos_id, string cashbox)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            var oCommand = new SqlCommand
            {
                CommandText = "exec dbo.SPC_SALESTOTAL_CATEGORY @hdate, @hno, @posid, @cashbox "
            };
            oCommand.Parameters.AddWithValue("@hdate", hdate_from);
            oCommand.Parameters.AddWithValue("@hno", hno);
            oCommand.Parameters.AddWithValue("@posid", pos_id);
            oCommand.Parameters.AddWithValue("@cashbox", cashbox);
            clsDBProcess.DBSelect(oCommand, dt, true);
            return dt;
        }

        /// <summary>
        /// Calls SPC_ACTUAL_SALESTOTAL_CAT_SUMMARY with the begin and end dates unchanged.
        /// </summary>
        public static System.Data.DataTable REP_ACTUAL_SALESTOTAL_CAT_SUMMARY(string hdate_from, string hdate_to)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            var oCommand = new SqlCommand
            {
                CommandText = "exec SPC_ACTUAL_SALESTOTAL_CAT_SUMMARY @begdate, @enddate"
            };
            oCommand.Parameters.AddWithValue("@begdate", hdate_from);
            oCommand.Parameters.AddWithValue("@enddate", hdate_to);
            clsDBProcess.DBSelect(oCommand, dt, true);
            return dt;
        }

        /// <summary>
        /// Calls dbo.SPC_SERVER_AMOUNT with the begin and end dates unchanged.
        /// </summary>
        public static System.Data.DataTable REP_SERVER_AMOUNT(string hdate_from, string hdate_to)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            var oCommand = new SqlCommand
            {
                CommandText = "exec dbo.SPC_SERVER_AMOUNT @begdate, @enddate"
            };
            oCommand.Parameters.AddWithValue("@begdate", hdate_from);
            oCommand.Parameters.AddWithValue("@enddate", hdate_to);
            clsDBProcess.DBSelect(oCommand, dt, true);
            return dt;
        }
    }
}
