/*
 * Builds T-SQL report queries over sales headers, payment and discount rows, sale lines, expenses,
 * tips and cash movements, runs them through clsDBProcess.DBSelect, and returns the filled
 * DataTable or DataSet. Each method builds its batch in a StringBuilder, appends date filters and
 * optional employee, invoice or POS filters, then binds values to a SqlCommand, except the hourly
 * report, which writes its values into declared SQL variables. HDATE is matched against yyyyMMdd
 * text. A further REG_DATE BETWEEN clause is added only when both input strings are longer than
 * ten characters. Several methods put two SELECTs in one batch, so the DataSet gets a detail set
 * followed by a summary set. The methods share no state, and each call builds its own command.
 */
using ZENMETOR.Util;
using Models;
using Models.CSharp;
using Models.Enum;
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
        /// Returns two result sets for the employee sales report. The first has one row per
        /// registration date, server employee and payment label. The second has one 'TOTAL' row per
        /// business date and employee.
        /// </summary>
        public static DataSet REP_SalesByEmployee(string from, string to, string EmployeeCode = null)
        {

            DataSet ds = new DataSet();

            StringBuilder Sql = new StringBuilder();

            #region SqlCommand
            Sql.AppendLine("SELECT SH.REG_DATE, SH.SERVER_EMPCODE AS EMPCODE, EMP.EMPLOYEE_NAME AS EMPNAME ");
            // Each PAY_TYPE code becomes a localized label from clsConfig.getmsg. The label is
            // embedded as an N'' literal, so grouping and ordering use the code while the label is
            // what is output.
            Sql.AppendLine(string.Format(", (CASE WHEN SA.PAY_TYPE = 'PY100' THEN N'{0}' ", clsConfig.getmsg(1584)));
            Sql.AppendLine(string.Format("\t\tWHEN SA.PAY_TYPE = 'PY101' THEN N'{0}' ", clsConfig.getmsg(5198)));
            Sql.AppendLine(string.Format("\t\tWHEN SA.PAY_TYPE = 'PY102' THEN N'{0}' ", clsConfig.getmsg(1586)));
            Sql.AppendLine(string.Format("\t\tWHEN SA.PAY_TYPE = 'PY103' THEN N'{0}' ", clsConfig.getmsg(1735)));
            Sql.AppendLine(string.Format("\t\tWHEN SA.PAY_TYPE = 'PY104' THEN N'{0}' ", clsConfig.getmsg(1644)));
            Sql.AppendLine(string.Format("\t\tWHEN SA.PAY_TYPE = 'PY105' THEN N'{0}' ", clsConfig.getmsg(5066)));
            // Codes not listed here, such as PY106 or any unknown value, all fall into the ELSE
            // label.
            Sql.AppendLine(string.Format("\t\tWHEN SA.PAY_TYPE = 'PY107' THEN N'{0}' ELSE N'{1}' END) AS PAY_TYPE ", clsConfig.getmsg(6211), clsConfig.getmsg(5067)));
            // COUNT(column) skips NULLs, so this counts the joined rows whose SALETYPE is NULL.
            // For example, 5 rows of which 2 have a SALETYPE give 3.
            Sql.AppendLine(", COUNT(*) - COUNT(SH.SALETYPE) AS CNT ");
            Sql.AppendLine(", SUM(SA.TAPPAMT) AS AMT ");
            // SALE_DC is LEFT JOINed, so a group with no discount rows sums to NULL. ISNULL turns
            // that NULL into 0.
            Sql.AppendLine(", ISNULL(SUM(SD.DC_AMT),0) DC_AMT ");
            // A sale with several payment rows joins once per row, while tip, surcharge and tax
            // live on the header. Only rows with SNO 1 or lower count these header values.
            // Example: a sale split over two tenders with header tax 5 gives two rows, and TAX
            // sums to 5 rather than 10.
            Sql.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TIP_AMT END) TIP_AMT ");
            Sql.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SA.TIP_AMT END) TIP_ADJ ");
            Sql.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.SURCHARGE END) SURCHARGE ");
            Sql.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TAX1+SH.TAX2+SH.TAX3+SH.DEL_CHARGE_TAX+SH.SURCHARGE_TAX END) AS TAX ");
            Sql.AppendLine(", SUM(SA.TAPPAMT) AS TOTAL_AMOUNT ");
            Sql.AppendLine("FROM SALE_H SH ");
            Sql.AppendLine("JOIN VIEW_SALE_AC SA ON SH.HDATE = SA.HDATE AND SH.HNO = SA.HNO ");
            Sql.AppendLine("LEFT JOIN SALE_DC SD ON SH.HDATE = SD.HDATE AND SH.HNO = SD.HNO AND SA.SNO = SD.SNO ");
            Sql.AppendLine("JOIN VIEW_EMPLOYEE EMP ON  SH.SERVER_EMPCODE= EMP.EMPLOYEE_CODE ");
            Sql.AppendLine("WHERE SH.HDATE BETWEEN @datefrom AND @dateto AND BUSI_TYPE!='R' ");
            // The REG_DATE clause is added only when both strings exceed ten characters, which a
            // bare yyyy-MM-dd date does not. The formatted values are concatenated into the SQL as
            // text literals.
            if (from.Length > 10 && to.Length > 10)
            {
                Sql.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(from).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(to).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                Sql.AppendLine(" AND SH.SERVER_EMPCODE = @employee_code ");
            }
            // Grouping by REG_DATE, not HDATE, splits an employee's figures by each distinct
            // registration timestamp as well as by payment type.
            Sql.AppendLine("GROUP BY SH.REG_DATE, SH.SERVER_EMPCODE, SA.PAY_TYPE, EMP.EMPLOYEE_NAME ");
            Sql.AppendLine("ORDER BY EMPNAME, PAY_TYPE ");
            Sql.AppendLine(" ");
            // The second SELECT in the batch becomes the second result set. It is grouped by
            // business date and employee only, so all payment types roll into one 'TOTAL' row.
            Sql.AppendLine("SELECT SH.HDATE REG_DATE, SH.SERVER_EMPCODE AS EMPCODE, EMP.EMPLOYEE_NAME AS EMPNAME ");
            Sql.AppendLine(", 'TOTAL' AS PAY_TYPE ");
            Sql.AppendLine(", COUNT(*) - COUNT(SH.SALETYPE) AS CNT ");
            // AMT here is net sales per row: the applied amount plus the header discount, minus
            // tip, surcharge and tax. Each header part counts only on SNO 1 or lower. Example:
            // applied 110, discount 0, tip 5, surcharge 0, tax 5 gives AMT 100.
            Sql.AppendLine(", SUM(SA.TAPPAMT + (CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.DC_AMT END) -(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TIP_AMT END) ");
            Sql.AppendLine("  - (CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.SURCHARGE END) ");
            Sql.AppendLine("  - (CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TAX1+SH.TAX2+SH.TAX3+SH.DEL_CHARGE_TAX+SH.SURCHARGE_TAX END)) AMT ");
            Sql.AppendLine(", ISNULL(SUM(SD.DC_AMT),0) DC_AMT ");
            Sql.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TIP_AMT END) TIP_AMT ");
            Sql.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SA.TIP_AMT END) TIP_ADJ ");
            Sql.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.SURCHARGE END) SURCHARGE ");
            Sql.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TAX1+SH.TAX2+SH.TAX3+SH.DEL_CHARGE_TAX+SH.SURCHARGE_TAX END) AS TAX ");
            Sql.AppendLine(", SUM(SA.TAPPAMT) AS TOTAL_AMOUNT ");
            Sql.AppendLine("FROM SALE_H SH ");
            Sql.AppendLine("JOIN VIEW_SALE_AC SA ON SH.HDATE = SA.HDATE AND SH.HNO = SA.HNO ");
            Sql.AppendLine("LEFT JOIN SALE_DC SD ON SH.HDATE = SD.HDATE AND SH.HNO = SD.HNO AND SA.SNO = SD.SNO ");
            Sql.AppendLine("JOIN VIEW_EMPLOYEE EMP ON  SH.SERVER_EMPCODE= EMP.EMPLOYEE_CODE ");
            Sql.AppendLine("WHERE SH.HDATE BETWEEN @datefrom AND @dateto AND BUSI_TYPE!='R' ");
            if (from.Length > 10 && to.Length > 10)
            {
                Sql.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(from).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(to).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                Sql.AppendLine(" AND SH.SERVER_EMPCODE = @employee_code ");
            }
            Sql.AppendLine("GROUP BY SH.HDATE, SH.SERVER_EMPCODE, EMP.EMPLOYEE_NAME ");
            Sql.AppendLine("ORDER BY EMPNAME ");

            #endregion

            SqlCommand cmd = new SqlCommand();
            // The Value assignment replaces the enum passed to AddWithValue, so the parameter
            // holds the yyyyMMdd string that is compared with HDATE.
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(from).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(to).ToString("yyyyMMdd");
            // An empty EmployeeCode still adds @employee_code here. The SQL only references it
            // when the code is non-empty, so an empty code returns every employee.
            if (EmployeeCode != null)
            {
                cmd.Parameters.AddWithValue("@employee_code", SqlDbType.VarChar).Value = EmployeeCode;
            }

            cmd.CommandText = Sql.ToString();
            clsDBProcess.DBSelect(cmd, ds, false);

            return ds;
        }

        /// <summary>
        /// Returns revenue, sale count and head count per business date and hour of FIRST_DATE. The
        /// share column is revenue-based or person-based depending on totalType. Any other
        /// totalType leaves the batch with only its declarations, so no SELECT runs.
        /// </summary>
        public static DataTable REP_SALES_BY_HOUR(string dateFrom, string dateTo, SalesByHourType totalType)
        {
            DataTable dt = new DataTable();

            StringBuilder Sql = new StringBuilder();
            #region SqlCommand
            // This batch uses SQL variables instead of SqlCommand parameters, so each value is
            // written into the text with its single quotes doubled.
            Sql.AppendLine("declare @round int");
            Sql.AppendLine("declare @datefrom datetime");
            Sql.AppendLine("declare @dateto datetime");

            // The rounding digits come from configuration and are applied with ROUND to each
            // header amount before summing.
            Sql.AppendLine($"set @round = '{clsConfig.codevals("FM101", 3)}'");
            Sql.AppendLine($"set @datefrom = '{dateFrom?.Replace("'", "''")}'");
            Sql.AppendLine($"set @dateto = '{dateTo?.Replace("'", "''")}'");

            if (totalType == SalesByHourType.ReportTotalSale)
            {
                Sql.AppendLine("SELECT HDATE, DATEPART(HOUR, H.FIRST_DATE) AS [HOUR]");
                Sql.AppendLine("       , COUNT(HNO) AS [SALE COUNT]");
                Sql.AppendLine("       , CONVERT(NUMERIC,SUM(H.PERSON)) AS [PERSON]");
                Sql.AppendLine("       , SUM(ROUND(H.TAMT, @round)) AS [TOTAL REVENUE]");
                // Inside the subquery, the H.TAMT aggregate belongs to the outer group, so this
                // gives the group's share of all revenue in the HDATE range, times 100. Example:
                // 250 out of 1000 gives 25. A zero total yields NULL instead of dividing by zero.
                // The denominator ignores the REG_DATE narrowing.
                Sql.AppendLine("       , (SELECT CASE WHEN SUM(ROUND(TAMT, @round)) <> 0 THEN SUM(ROUND(H.TAMT, @round)) / SUM(ROUND(TAMT, @round)) * 100 ELSE NULL END ");
                Sql.AppendLine("          FROM SALE_H");
                Sql.AppendLine("          WHERE HDATE BETWEEN @datefrom AND @dateto) AS [%]");
                Sql.AppendLine(" FROM SALE_H H");
                Sql.AppendLine(" WHERE H.HDATE BETWEEN @datefrom AND @dateto");
                if (dateFrom.Length > 10 && dateTo.Length > 10)
                {
                    Sql.AppendLine("AND H.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(dateFrom).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(dateTo).ToString("yyyy-MM-dd HH:mm") + "')");
                }
                // Grouping includes HDATE, so over several days the same hour appears once per
                // day.
                Sql.AppendLine(" GROUP BY HDATE,  DATEPART(HOUR, H.FIRST_DATE)");
                Sql.AppendLine(" ORDER BY [HOUR] ASC");
                Sql.AppendLine("");
            }
            else if (totalType == SalesByHourType.ReportNumberOfCustomer)
            {
                // This branch drops HDATE from the select list but still groups by it, so a range
                // of several days returns repeated HOUR rows with no date column to tell them
                // apart.
                Sql.AppendLine("SELECT DATEPART(HOUR, H.FIRST_DATE) AS [HOUR]");
                Sql.AppendLine("       , COUNT(HNO) AS [SALE COUNT]");
                Sql.AppendLine("       , CONVERT(NUMERIC,SUM(H.PERSON)) AS [PERSON]");
                Sql.AppendLine("       , SUM(ROUND(H.TAMT, @round)) AS [TOTAL REVENUE]");
                // Same share pattern as the revenue branch, applied to PERSON: the group's head
                // count over the range total, times 100, or NULL when the total is zero.
                Sql.AppendLine("       , (SELECT CASE WHEN SUM(ROUND(PERSON, @round)) <> 0 THEN SUM(ROUND(H.PERSON, @round)) / SUM(ROUND(PERSON, @round)) * 100 ELSE NULL END ");
                Sql.AppendLine("          FROM SALE_H");
                Sql.AppendLine("          WHERE HDATE BETWEEN @datefrom AND @dateto) AS [%]");
                Sql.AppendLine(" FROM SALE_H H");
                Sql.AppendLine(" WHERE H.HDATE BETWEEN @datefrom AND @dateto");
                if (dateFrom.Length > 10 && dateTo.Length > 10)
                {
                    Sql.AppendLine("AND H.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(dateFrom).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(dateTo).ToString("yyyy-MM-dd HH:mm") + "')");
                }
                Sql.AppendLine(" GROUP BY HDATE,  DATEPART(HOUR, H.FIRST_DATE)");
                Sql.AppendLine(" ORDER BY [HOUR] ASC");
                Sql.AppendLine("");
            }
            #endregion

            clsDBProcess.DBSelect(Sql.ToString(), dt, true, true);

            return dt;
        }

        /// <summary>
        /// Returns two result sets. The first holds the top numberOfItems main lines (LNO = 0),
        /// ranked by quantity when rbQty is true and by amount otherwise. The second holds every
        /// item grouped by code and price, labelled 'ETC'.
        /// </summary>
        public static DataSet REP_TOP_SALES_ITEM(string dateFrom, string dateTo, bool rbQty, string numberOfItems)
        {
            DataSet ds = new DataSet();
            StringBuilder Sql = new StringBuilder();
            #region SqlCommand
            if (rbQty)  // SELL QTY
            {
                // numberOfItems goes through clsUtil.str2int32 before being placed after TOP, so
                // only the converted integer reaches the SQL. NO is a constant 0 on every row.
                Sql.AppendLine("SELECT TOP " + clsUtil.str2int32(numberOfItems) + " 0 [NO], I.NAME1 [NAME]");
                Sql.AppendLine(", SUM(S.QTY) [QTY], S.SPRICE [PRICE], SUM(S.QTY * S.SPRICE) [TOTAL]");
                Sql.AppendLine(", (\tSUM(S.QTY)");
                // The denominator is the quantity total of all LNO = 0 lines in the range. A zero
                // total becomes NULL, so the share is NULL instead of a divide-by-zero error.
                // Example: 30 of 120 gives 25.
                Sql.AppendLine("/ (\tSELECT CASE WHEN SUM(QTY) <> 0 THEN SUM(QTY) ELSE NULL END");
                Sql.AppendLine("FROM SALE_D");
                Sql.AppendLine("WHERE HDATE BETWEEN @datefrom AND @dateto AND LNO = 0");
                Sql.AppendLine(") * 100) [%]");
                Sql.AppendLine("FROM SALE_D [S]");
                Sql.AppendLine("LEFT JOIN ITEM [I] ON S.ITEM_CODE = I.ITEM_CODE");
                Sql.AppendLine("WHERE S.HDATE BETWEEN @datefrom AND @dateto AND S.LNO = 0");
                // Grouping is by item name and selling price, so one item sold at two prices
                // yields two rows, and items with no ITEM match group under a NULL name.
                Sql.AppendLine("GROUP BY I.NAME1, S.SPRICE");
                // Groups whose quantities net to zero, for example a sale fully offset by a
                // return, are excluded from the ranking.
                Sql.AppendLine("HAVING SUM(S.QTY) <> 0");
                Sql.AppendLine("ORDER BY [QTY] DESC, [TOTAL] DESC");
            }
            else        // SELL AMOUNT
            {
                Sql.AppendLine("SELECT TOP " + clsUtil.str2int32(numberOfItems) + " 0 [NO], I.NAME1 [NAME]");
                Sql.AppendLine(", SUM(S.QTY) [QTY], S.SPRICE [PRICE], SUM(S.QTY * S.SPRICE) [TOTAL]");
                // In amount mode the share is the group's QTY × SPRICE over the range total of QTY
                // × SPRICE, with NULL when that total is zero.
                Sql.AppendLine(", (\tSUM(S.QTY * S.SPRICE)");
                Sql.AppendLine("/ (\tSELECT CASE WHEN SUM(QTY * SPRICE) <> 0 THEN SUM(QTY * SPRICE) ELSE NULL END");
                Sql.AppendLine("FROM SALE_D WHERE HDATE BETWEEN @datefrom AND @dateto AND LNO = 0) * 100) [%]");
                Sql.AppendLine("FROM SALE_D [S]");
                Sql.AppendLine("LEFT JOIN ITEM [I] ON S.ITEM_CODE = I.ITEM_CODE");
                Sql.AppendLine("WHERE S.HDATE BETWEEN @datefrom AND @dateto AND S.LNO = 0");
                Sql.AppendLine("GROUP BY I.NAME1, S.SPRICE");
                Sql.AppendLine("HAVING SUM(S.QTY) <> 0");
                Sql.AppendLine("ORDER BY [%] DESC, [QTY] DESC");
            }
            Sql.AppendLine("");
            // The 'ETC' set has no TOP, so it lists every item-and-price group. Its share column
            // is the constant 100.
            Sql.AppendLine("SELECT 0 [NO], 'ETC' [NAME]");
            Sql.AppendLine(", SUM(S.QTY) [QTY], S.PRICE [PRICE], SUM(S.QTY * S.SPRICE) [TOTAL]");
            Sql.AppendLine(", 100 [%]");
            Sql.AppendLine("FROM SALE_D [S]");
            Sql.AppendLine("WHERE S.HDATE BETWEEN @datefrom AND @dateto AND S.LNO = 0");
            Sql.AppendLine("GROUP BY S.ITEM_CODE, S.PRICE");
            Sql.AppendLine("HAVING SUM(S.QTY) <> 0");
            Sql.AppendLine("ORDER BY [QTY] DESC, [TOTAL] DESC");
            #endregion

            SqlCommand cmd = new SqlCommand();
            // Both bounds are passed through ToHdateFormat rather than ReportDateTime, unlike the
            // other reports in this class.
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = dateFrom.ToHdateFormat();
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = dateTo.ToHdateFormat();

            cmd.CommandText = Sql.ToString();
            clsDBProcess.DBSelect(cmd, ds, false);
            return ds;
        }
        /// <summary>
        /// Returns expense rows when period is null. When period is set, it returns one rounded
        /// total per period bucket. The round argument overrides the configured rounding digits.
        /// </summary>
        public static DataTable REP_Expense(string from, string To, int? round, SelectedPeriodTabEnum? period, string InvNo = null)
        {
            StringBuilder Sql = new StringBuilder();

            #region SqlCommand
            Sql.AppendLine("declare @round int");
            // If round is null, the configured value goes through Convert.ToInt32, which throws on
            // text that is not an integer.
            Sql.AppendLine("SET @round = " + (round ?? Convert.ToInt32(clsConfig.codevals("FM101", 3))));

            // With no period, every expense column is returned together with the account name, the
            // employee name and an unrounded AMT + TAX total.
            if (period == null)
                Sql.AppendLine("SELECT E.*,A.NAME AccountName,D.EMPLOYEE_NAME, E.AMT + E.TAX AS TOTAL FROM EXPENSE E");
            else
                Sql.AppendLine($"SELECT {Util.GetHdateColumnByPeriod(period, "E.HDATE")} AS Period , sum(round(E.AMT + E.TAX, @round)) AS TOTAL FROM EXPENSE E");

            // The INNER JOIN drops expenses without a matching ACCOUNT, while the LEFT JOIN keeps
            // expenses whose REG_EMPCODE matches no employee.
            Sql.AppendLine("INNER JOIN ACCOUNT A ON A.ACCOUNT_CODE=E.ACCOUNT_CODE");
            Sql.AppendLine("LEFT JOIN VIEW_EMPLOYEE D ON E.REG_EMPCODE = D.EMPLOYEE_CODE");
            // The date condition is produced by Util.GetWhereHdateColumnByPeriod from the parsed
            // bounds. @datefrom and @dateto are still bound below whether or not that text uses
            // them.
            Sql.AppendLine($"WHERE {Util.GetWhereHdateColumnByPeriod(period, ReportDateTime(from), ReportDateTime(To), "E.HDATE")} ");
            Sql.AppendLine("AND (A.CUSTTYPE='E' OR A.CUSTTYPE='M' OR E.ACCOUNT_CODE = '1235')");
            if (from.Length > 10 && To.Length > 10)
            {
                Sql.AppendLine("AND E.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(from).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvNo))
            {
                // A prefix match: the invoice number must start with the given text.
                Sql.AppendLine(" AND InvNo LIKE @invno + '%'");
            }
            // The GROUP BY uses the same period expression as the SELECT, so each bucket collapses
            // to one summed row.
            if (period != null)
                Sql.AppendLine($"GROUP BY " + Util.GetHdateColumnByPeriod(period, "E.HDATE"));
            #endregion

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(from).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            if (!string.IsNullOrEmpty(InvNo))
            {
                cmd.Parameters.AddWithValue("@invno", SqlDbType.VarChar).Value = InvNo;
            }

            cmd.CommandText = Sql.ToString();
            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(cmd, dt, true);

            return dt;
        }


        /// <summary>
        /// Returns two result sets for sales with a non-zero tip. The first lists each sale's check
        /// link, total, tip and registration time. The second sums totals and tips per server
        /// employee over the same filtered rows.
        /// </summary>
        public static DataSet REP_GratuityReport(string from, string to, string EmployeeCode = null)
        {

            string dateFrom = from;
            string dateTo = to;

            StringBuilder Sql = new StringBuilder();
            #region SqlCommand

            Sql.AppendLine("SELECT SERVER_EMPCODE, dbo.F_GETEMPNAME(SERVER_EMPCODE) EMPNAME ");
            Sql.AppendLine("\t\t, CHECK_LINK CHECKLINK ");
            Sql.AppendLine("\t\t, TAMT ");
            Sql.AppendLine("\t\t, TIP_AMT ");
            Sql.AppendLine("\t\t, REG_DATE ");
            Sql.AppendLine("FROM SALE_H ");
            Sql.AppendLine("WHERE HDATE ");
            Sql.AppendLine("BETWEEN @datefrom ");
            Sql.AppendLine("AND @dateto ");
            // TIP_AMT is compared with the text '0'. SQL Server converts that text to the column's
            // type, so zero-tip sales are excluded.
            Sql.AppendLine("   AND TIP_AMT <> '0' ");
            if (dateFrom.Length > 10 && dateTo.Length > 10)
            {
                Sql.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(dateFrom).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(dateTo).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                Sql.AppendLine("   AND SERVER_EMPCODE = @employee_code ");
            }
            Sql.AppendLine("ORDER BY SERVER_EMPCODE ");
            Sql.AppendLine(" ");
            // The outer query repeats the first query as a derived table so that both sets apply
            // identical filters. Its totals therefore match the detail rows employee by employee.
            Sql.AppendLine("SELECT SERVER_EMPCODE,dbo.F_GETEMPNAME(SERVER_EMPCODE) EMPNAME, SUM(TAMT) SUMTAMT, SUM(TIP_AMT) SUMTIP ");
            Sql.AppendLine("FROM (SELECT SERVER_EMPCODE, dbo.F_GETEMPNAME(SERVER_EMPCODE) EMPNAME ");
            Sql.AppendLine("\t\t, CHECK_LINK CHECKLINK ");
            Sql.AppendLine("\t\t, TAMT ");
            Sql.AppendLine("\t\t, TIP_AMT ");
            Sql.AppendLine("\t\t, REG_DATE ");
            Sql.AppendLine("FROM SALE_H ");
            Sql.AppendLine("WHERE HDATE ");
            Sql.AppendLine("BETWEEN @datefrom ");
            Sql.AppendLine("AND @dateto ");
            Sql.AppendLine("   AND TIP_AMT <> '0' ");
            if (dateFrom.Length > 10 && dateTo.Length > 10)
            {
                Sql.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(dateFrom).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(dateTo).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                Sql.AppendLine(" AND SERVER_EMPCODE = @employee_code ");
            }
            Sql.AppendLine(") A ");
            // Grouping only by SERVER_EMPCODE is enough because EMPNAME is computed from that
            // column by dbo.F_GETEMPNAME.
            Sql.AppendLine("GROUP BY SERVER_EMPCODE ");
            Sql.AppendLine("ORDER BY SERVER_EMPCODE ");
            #endregion

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(dateFrom).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(dateTo).ToString("yyyyMMdd");
            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                cmd.Parameters.AddWithValue("@employee_code", SqlDbType.VarChar).Value = EmployeeCode;
            }

            cmd.CommandText = Sql.ToString();
            DataSet ds = new DataSet();
            clsDBProcess.DBSelect(cmd, ds, true);

            return ds;
        }

        /// <summary>
        /// Returns cash movements summed by business date, registration time, counter, cash type,
        /// account, employee and remark. A posMachine of "ALL" is treated as no counter filter.
        /// </summary>
        public static DataTable REP_CashInOut(string from, string to, string posMachine = null)
        {
            // string.Compare returns 0 only for an exact "ALL". A null posMachine compares as
            // non-zero and stays null.
            if (string.Compare(posMachine, "ALL") == 0)
            {
                posMachine = null;
            }

            DataTable dt = new DataTable();
            StringBuilder Sql = new StringBuilder();

            #region SqlCommand
            Sql.AppendLine("SELECT CONVERT(DATETIME, HDATE) HDATE, A.REG_DATE REGDATE, B.NAME COUNTER,\t\t");
            // The cash type labels are bound as parameters rather than embedded in the text.
            // CASH_TYPE '4' maps to @type3, and unlisted types give a NULL CTYPE.
            Sql.AppendLine("\t(CASE WHEN CASH_TYPE = '0' THEN @type0\t\t\t\t\t\t\t\t\t\t");
            Sql.AppendLine("\t\t\tWHEN CASH_TYPE = '1' THEN @type1\t\t\t\t\t\t         \t");
            Sql.AppendLine("\t\t\tWHEN CASH_TYPE = '2' THEN @type2\t\t\t\t\t\t\t    \t");
            Sql.AppendLine("\t\t\tWHEN CASH_TYPE = '4' THEN @type3\t\t\t\t\t\t\t\t\t");
            Sql.AppendLine("\t\t\tELSE NULL END) AS CTYPE,\t\t\t\t\t\t\t\t\t\t\t");
            Sql.AppendLine("       C.NAME ACCOUNT_NAME, SUM(AMT) AMT,\t\t\t\t\t\t\t\t\t\t");
            Sql.AppendLine("       EMPLOYEE_NAME AS EMP, A.REMA\t\t\t\t\t\t\t\t\t\t\t\t");
            Sql.AppendLine("FROM CASH A\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
            Sql.AppendLine("LEFT JOIN POS B ON A.POS_ID = B.POS_ID\t\t\t\t\t\t\t\t\t\t\t");
            Sql.AppendLine("LEFT JOIN ACCOUNT C ON A.ACCOUNT_CODE = C.ACCOUNT_CODE\t\t\t\t\t\t\t");
            Sql.AppendLine("LEFT JOIN VIEW_EMPLOYEE D ON A.REG_EMPCODE = D.EMPLOYEE_CODE\t\t\t\t\t");
            Sql.AppendLine("WHERE HDATE BETWEEN @datefrom AND @dateto                                       ");
            if (from.Length > 10 && to.Length > 10)
            {
                Sql.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(from).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(to).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(posMachine))
            {
                // The POS join is a LEFT JOIN, but this WHERE condition on b.name removes any cash
                // row without a matching POS whenever a counter is chosen.
                Sql.AppendLine(" and b.name = @name   \t\t\t\t\t\t                           \t\t");
            }
            // REMA and REG_DATE are part of the grouping, so entries with different remarks or
            // registration times stay on separate rows.
            Sql.AppendLine("GROUP BY HDATE, A.REG_DATE, B.NAME, CASH_TYPE, C.NAME, EMPLOYEE_NAME, A.REMA\t");
            // Groups whose amounts net to zero are left out of the report.
            Sql.AppendLine("HAVING SUM(AMT) <> 0\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
            #endregion

            SqlCommand cmd = new SqlCommand();

            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(from).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(to).ToString("yyyyMMdd");

            // Each label is fetched from clsConfig.getmsg at call time and passed in as the text
            // for its cash type.
            cmd.Parameters.AddWithValue("@type0", SqlDbType.VarChar).Value = clsConfig.getmsg("5399");
            cmd.Parameters.AddWithValue("@type1", SqlDbType.VarChar).Value = clsConfig.getmsg("2095");
            cmd.Parameters.AddWithValue("@type2", SqlDbType.VarChar).Value = clsConfig.getmsg("2096");
            cmd.Parameters.AddWithValue("@type3", SqlDbType.VarChar).Value = clsConfig.getmsg("1983");
            if (!string.IsNullOrEmpty(posMachine))
            {
                cmd.Parameters.AddWithValue("@name", SqlDbType.VarChar).Value = posMachine;
            }

            cmd.CommandText = Sql.ToString();
            clsDBProcess.DBSelect(cmd, dt, false);

            return dt;
        }
    }
}
