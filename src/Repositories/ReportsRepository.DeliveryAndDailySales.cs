/*
 * Builds and runs the SQL Server queries behind a set of sales reports: drive-thru receipt lines,
 * delivery receipts, daily totals, customer totals and card approvals. Each static method
 * assembles its SQL text with a StringBuilder and binds named parameters on a new SqlCommand. It
 * then fills a DataTable or DataSet through clsDBProcess.DBSelect and returns it. Every method
 * limits SALE_H or the views by an HDATE range given as yyyyMMdd text built from ReportDateTime,
 * and adds a REG_DATE time window only when both From and To are longer than ten characters. The
 * methods share no state; AppTypeValue serves only REP_SalesByCardTypes.
 */
#region USING

using ZENMETOR.Util;
using System;
using System.Data.SqlClient;
using System.Text;

#endregion

namespace POPsAPI.Repositories
{
    public partial class ReportsRepository
    {
        /// <summary>
        /// Returns one row per surviving sale line of each SALE_H receipt whose BUSI_TYPE is 'C'
        /// within the range, with that receipt's header amounts repeated on every one of its line
        /// rows. Summing header columns such as TAMT over the result therefore counts a receipt
        /// once per line.
        /// </summary>
        public static System.Data.DataTable REP_DriveThru(string From, string To,
            bool SubMenu = false, string InvNo = null)
        {
            StringBuilder objSelectQuery = new StringBuilder();
            objSelectQuery.AppendLine("SELECT A.REG_DATE, A.HDATE");
            // Formats the receipt number from CHECK_LINK as characters 1–8, a dash, then
            // characters 9–13; a CHECK_LINK of ABCDEFGH12345 becomes ABCDEFGH-12345, and ORDER BY
            // below sorts on this text.
            objSelectQuery.AppendLine(", SUBSTRING(CHECK_LINK, 1, 8) + '-' + SUBSTRING(CHECK_LINK, 9, 5) AS RECEIPT_NUMBER");
            // Picks the label from the message parameters bound below when a branch matches;
            // otherwise it uses the TAB name, which is NULL when the left join finds no TAB row.
            objSelectQuery.AppendLine(", CASE WHEN A.BUSI_TYPE = 'E' THEN 'Take Out' ELSE CASE WHEN A.BUSI_TYPE = 'R' THEN @msg1137 WHEN A.TAB_CODE = '1000' AND A.BUSI_TYPE = 'C' THEN @msg1136 ELSE B.NAME END END AS NAME");
            objSelectQuery.AppendLine(", PERSON, NAME1 MENU, D.QTY, SPRICE, MAMT, AMT, DC_AMT ");
            // Adds the five tax parts first and rounds once, so 1.004 + 2.004 with @round 2 gives
            // 3.01 rather than 1.00 + 2.00.
            objSelectQuery.AppendLine(", ROUND(TAX1+TAX2+TAX3+SURCHARGE_TAX+DEL_CHARGE_TAX, @round) AS TAX ");

            objSelectQuery.AppendLine(", ROUND(TIP_AMT, @round) AS TIP_AMT, ROUND(SURCHARGE, @round) AS SURCHARGE");
            objSelectQuery.AppendLine(", ROUND(DEL_CHARGE, @round) AS DEL_CHARGE, ROUND(TAMT, @round) AS TAMT");
            objSelectQuery.AppendLine(", CASHAMT, CARDAMT, CHECKAMT, GIFTAMT, HOUSEACCOUNTAMT");
            objSelectQuery.AppendLine(", POINTAMT, OTHERTAMT");
            objSelectQuery.AppendLine("FROM SALE_H A");
            objSelectQuery.AppendLine("LEFT OUTER JOIN TAB B");
            objSelectQuery.AppendLine("ON A.TAB_CODE = B.TAB_CODE");
            // A left join keeps receipts that have no VIEW_SALE_ACSUM row for their HDATE and HNO.
            objSelectQuery.AppendLine("LEFT OUTER JOIN VIEW_SALE_ACSUM C");
            objSelectQuery.AppendLine("ON A.HDATE = C.HDATE AND A.HNO = C.HNO");
            // This is an inner join, so a receipt whose lines are all removed by the WHERE or
            // HAVING of D drops out of the report entirely.
            objSelectQuery.AppendLine("JOIN (");
            // Lines whose ITEM_CODE differs from ITEM_SUBMENU get a leading '  - ' so they print
            // indented under their parent item; the name is looked up by ITEM_SUBMENU.
            objSelectQuery.AppendLine("SELECT HDATE, HNO, LNO, A.ITEM_CODE, (CASE WHEN A.ITEM_CODE = A.ITEM_SUBMENU THEN NAME1 ELSE '  - ' + NAME1 END) AS NAME1");
            // MAMT is the netted quantity times the unit price per group, e.g. QTY rows of 2 and 1
            // at SPRICE 4.50 give QTY 3 and MAMT 13.50.
            objSelectQuery.AppendLine(", SUM(A.QTY) QTY, SPRICE, (SUM(A.QTY)*SPRICE) MAMT");
            objSelectQuery.AppendLine("FROM SALE_D A LEFT OUTER JOIN ITEM B ON A.ITEM_SUBMENU = B.ITEM_CODE");
            // Without SubMenu only lines with LNO 0 are kept; with it every line number is
            // grouped, which is when the indented sub-item names appear.
            if (!SubMenu)
            {
                objSelectQuery.AppendLine("WHERE LNO = 0");
            }
            objSelectQuery.AppendLine("GROUP BY HDATE, HNO, LNO, A.ITEM_CODE, NAME1, SPRICE, A.ITEM_SUBMENU");
            // Drops groups whose quantities cancel out, e.g. a line rung up as +2 and then -2.
            objSelectQuery.AppendLine("HAVING SUM(A.QTY) <> 0");
            objSelectQuery.AppendLine(") D");
            objSelectQuery.AppendLine("ON A.HDATE = D.HDATE AND A.HNO = D.HNO");

            // The bounds are yyyyMMdd text and BETWEEN includes both ends, so a single-day report
            // passes the same value for both.
            objSelectQuery.AppendLine("WHERE A.HDATE BETWEEN @datefrom AND @dateto AND A.BUSI_TYPE='C'");

            // Only the length of From and To is checked; a ten-character value such as a bare
            // yyyy-MM-dd date adds no time window. A null From or To throws here.
            if (From.Length > 10 && To.Length > 10)
            {
                // The times go into the SQL text at minute precision and BETWEEN is inclusive, so
                // an end of 18:30 keeps a sale at 18:30:00 but not one at 18:30:40.
                objSelectQuery.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") +
                                          "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvNo))
            {
                // InvNo is matched as a prefix of characters 9–13 of CHECK_LINK: 12 matches 12345
                // and 12999. Any % or _ it contains acts as a LIKE wildcard.
                objSelectQuery.AppendLine("AND SUBSTRING(CHECK_LINK, 9, 5) LIKE @invno + '%'");
            }

            // Sorting by receipt number first, then line number, keeps each receipt's lines
            // together and in entry order.
            objSelectQuery.AppendLine("ORDER BY RECEIPT_NUMBER, A.HDATE, D.LNO, B.NAME");

            SqlCommand objCommand = new SqlCommand();

            // Parameters are bound by name, so their order does not matter, but every name used in
            // the SQL text must be added before the command runs.
            objCommand.Parameters.AddWithValue("@datefrom", System.Data.SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            objCommand.Parameters.AddWithValue("@dateto", System.Data.SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            // The configured value is converted to an int and used as the digit count of every
            // ROUND above; a value that is not numeric makes Convert.ToInt32 throw.
            objCommand.Parameters.AddWithValue("@round", System.Data.SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            objCommand.Parameters.AddWithValue("@msg1137", System.Data.SqlDbType.NVarChar).Value = clsConfig.getmsg("1137");
            objCommand.Parameters.AddWithValue("@msg1136", System.Data.SqlDbType.NVarChar).Value = clsConfig.getmsg("1136");
            // Uses the same test as the condition that put @invno into the SQL, so the text and
            // the parameter list stay in step; changing one test requires changing the other.
            if (!string.IsNullOrEmpty(InvNo))
            {
                objCommand.Parameters.AddWithValue("@invno", System.Data.SqlDbType.VarChar).Value = InvNo;
            }
            objCommand.CommandText = objSelectQuery.ToString();

            System.Data.DataTable objTable = new System.Data.DataTable();
            // The query runs only here; until this call the command holds text and parameters
            // alone.
            clsDBProcess.DBSelect(objCommand, objTable, true);

            return objTable;
        }

        /// <summary>
        /// Returns one row per SALE_H receipt with BUSI_TYPE 'R' in the range, joined to its
        /// SALE_DEL rows, so a receipt with two SALE_DEL rows appears twice and one with none
        /// appears once with a NULL DEL_CHARGE.
        /// </summary>
        public static System.Data.DataTable REP_DeliveryReport(string From, string To, string InvNo = null, string EmployeeCode = null)
        {
            StringBuilder objSelectQuery = new StringBuilder();

            objSelectQuery.AppendLine("SELECT H.HDATE, (SUBSTRING(H.CHECK_LINK, 1, 8) + '-' + SUBSTRING(H.CHECK_LINK, 9, 5)) AS RECEIPT_NO, H.AMT ");
            // Each charge and tax part is rounded separately here, unlike REP_DriveThru, which
            // adds the taxes before rounding; H.AMT is returned unrounded.
            objSelectQuery.AppendLine(", ROUND(DEL.DEL_CHARGE, @round) AS DEL_CHARGE, ROUND(SURCHARGE, @round) Surcharge, ROUND(TAX1, @round) Tax1");
            objSelectQuery.AppendLine(", ROUND(TAX2, @round) Tax2, ROUND(TAX3,@round) Tax3, ROUND(DEL_CHARGE_TAX, @round) DelChargeTax,ROUND(SURCHARGE_TAX, @round) SurchargeTax, ROUND(H.TAMT, @round) AS TAMT ");
            // The name comes from the database function dbo.F_GETEMPNAME applied to EMPLOYEE_CODE.
            objSelectQuery.AppendLine(", dbo.F_GETEMPNAME(EMPLOYEE_CODE) AS NAME ");
            objSelectQuery.AppendLine("FROM SALE_H H ");
            objSelectQuery.AppendLine("LEFT JOIN SALE_DEL DEL ON H.HDATE = DEL.HDATE AND H.HNO = DEL.HNO ");
            objSelectQuery.AppendLine("LEFT JOIN EMPLOYEE E ON DEL.DEL_EMPCODE = E.EMPLOYEE_CODE ");
            objSelectQuery.AppendLine("WHERE H.BUSI_TYPE = 'R' ");
            objSelectQuery.AppendLine("AND H.HDATE BETWEEN @datefrom AND @dateto ");

            if (From.Length > 10 && To.Length > 10)
            {
                objSelectQuery.AppendLine("AND H.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") +
                                          "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            if (!string.IsNullOrEmpty(InvNo))
            {
                objSelectQuery.AppendLine("AND SUBSTRING(H.CHECK_LINK, 9, 5) LIKE @invno + '%'");
            }

            // The employee condition and its @employee_code parameter below are both added only
            // when EmployeeCode is non-empty, under the same test.
            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                objSelectQuery.AppendLine(" AND EMPLOYEE_CODE = @employee_code ");
            }

            SqlCommand objCommand = new SqlCommand();

            objCommand.Parameters.AddWithValue("@datefrom", System.Data.SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            objCommand.Parameters.AddWithValue("@dateto", System.Data.SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                objCommand.Parameters.AddWithValue("@employee_code", System.Data.SqlDbType.VarChar).Value = EmployeeCode;
            }
            if (!string.IsNullOrEmpty(InvNo))
            {
                objCommand.Parameters.AddWithValue("@invno", System.Data.SqlDbType.VarChar).Value = InvNo;
            }
            objCommand.Parameters.AddWithValue("@round", System.Data.SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            objCommand.CommandText = objSelectQuery.ToString();

            System.Data.DataTable objTable = new System.Data.DataTable();
            clsDBProcess.DBSelect(objCommand, objTable, true);

            return objTable;
        }

        /// <summary>
        /// Returns the same header rows as REP_DeliveryReport followed by a second result set of
        /// sale lines, sent to the server as two SELECT statements in one command.
        /// </summary>
        public static System.Data.DataSet REP_DeliveryReportDataSet(string From, string To, string InvNo = null, string EmployeeCode = null)
        {
            StringBuilder objSelectQuery = new StringBuilder();

            objSelectQuery.AppendLine("SELECT H.HDATE, (SUBSTRING(H.CHECK_LINK, 1, 8) + '-' + SUBSTRING(H.CHECK_LINK, 9, 5)) AS RECEIPT_NO, H.AMT ");
            objSelectQuery.AppendLine(", ROUND(DEL.DEL_CHARGE, @round) AS DEL_CHARGE, ROUND(SURCHARGE, @round) Surcharge, ROUND(TAX1, @round) Tax1");
            objSelectQuery.AppendLine(", ROUND(TAX2, @round) Tax2, ROUND(TAX3,@round) Tax3, ROUND(DEL_CHARGE_TAX, @round) DelChargeTax, ROUND(SURCHARGE_TAX, @round) SurchargeTax, ROUND(H.TAMT, @round) AS TAMT ");
            objSelectQuery.AppendLine(", dbo.F_GETEMPNAME(EMPLOYEE_CODE) AS NAME ");
            objSelectQuery.AppendLine("FROM SALE_H H ");
            objSelectQuery.AppendLine("LEFT JOIN SALE_DEL DEL ON H.HDATE = DEL.HDATE AND H.HNO = DEL.HNO ");
            objSelectQuery.AppendLine("LEFT JOIN EMPLOYEE E ON DEL.DEL_EMPCODE = E.EMPLOYEE_CODE ");
            objSelectQuery.AppendLine("WHERE H.BUSI_TYPE = 'R' ");
            objSelectQuery.AppendLine("AND H.HDATE BETWEEN @datefrom AND @dateto ");

            if (From.Length > 10 && To.Length > 10)
            {
                objSelectQuery.AppendLine("AND H.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") +
                                          "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            if (!string.IsNullOrEmpty(InvNo))
            {
                objSelectQuery.AppendLine("AND SUBSTRING(H.CHECK_LINK, 9, 5) LIKE @invno + '%'");
            }

            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                objSelectQuery.AppendLine(" AND EMPLOYEE_CODE = @employee_code ");
            }

            // The second statement lists individual SALE_D lines with TOTAL computed per line as
            // SPRICE times QTY, with no grouping, so returned or voided quantities show as their
            // own rows.
            objSelectQuery.AppendLine("SELECT SD.HDATE, IT.NAME1, SD.SPRICE, SD.QTY, (SD.SPRICE * SD.QTY) AS TOTAL FROM SALE_D SD ");
            objSelectQuery.AppendLine(" LEFT JOIN SALE_H SH ON SD.HDATE = SH.HDATE AND SD.HNO = SH.HNO ");
            // Items are looked up here by ITEM_CODE, while REP_DriveThru looks them up by
            // ITEM_SUBMENU.
            objSelectQuery.AppendLine(" LEFT JOIN ITEM IT ON SD.ITEM_CODE = IT.ITEM_CODE ");
            // LNO < 1 keeps line numbers 0 and any below it.
            objSelectQuery.AppendLine(" WHERE SD.LNO < 1 ");

            if (!string.IsNullOrEmpty(InvNo))
            {
                // Here InvNo is read the same way as in the header query above: as a prefix of
                // characters 9 onward, so a single input filters both result sets alike.
                objSelectQuery.AppendLine(" AND SUBSTRING(SH.CHECK_LINK, 9, 5) LIKE @invno + '%' ");
            }

            // Its filters are the date range, LNO < 1 and, when given, the InvNo prefix; the
            // header statement's BUSI_TYPE, time-window and employee conditions are not repeated
            // in this statement.
            objSelectQuery.AppendLine("AND SD.HDATE BETWEEN @datefrom AND @dateto ");

            SqlCommand objCommand = new SqlCommand();

            objCommand.Parameters.AddWithValue("@datefrom", System.Data.SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            objCommand.Parameters.AddWithValue("@dateto", System.Data.SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            
            if (!string.IsNullOrEmpty(EmployeeCode))
            {
                objCommand.Parameters.AddWithValue("@employee_code", System.Data.SqlDbType.VarChar).Value = EmployeeCode;
            }
            
            if (!string.IsNullOrEmpty(InvNo))
            {
                objCommand.Parameters.AddWithValue("@receipt_no", System.Data.SqlDbType.VarChar).Value = InvNo;
                objCommand.Parameters.AddWithValue("@invno", System.Data.SqlDbType.VarChar).Value = InvNo;
            }

            objCommand.Parameters.AddWithValue("@round", System.Data.SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            objCommand.CommandText = objSelectQuery.ToString();

            System.Data.DataSet objTable = new System.Data.DataSet();
            clsDBProcess.DBSelect(objCommand, objTable, true);

            return objTable;
        }

        /// <summary>
        /// Returns one row per business date: each receipt's rounded amounts are summed per date
        /// together with that receipt's payment totals by type.
        /// </summary>
        public static System.Data.DataTable REP_DailySales(string From, string To)
        {
            StringBuilder objSelectQuery = new StringBuilder();
            objSelectQuery.AppendLine(" SELECT CONVERT(DATETIME, A.HDATE) HDATE, SUM(PERSON) PERSON");
            objSelectQuery.AppendLine(", SUM(AMT) AMT, SUM(DC_AMT) DC_AMT	");
            objSelectQuery.AppendLine(", SUM(SUB) SUB, SUM(TAX) TAX, SUM(TIP_AMT) TIP_AMT, SUM(SURCHARGE) SURCHARGE");
            objSelectQuery.AppendLine(", SUM(DEL_CHARGE) DEL_CHARGE, SUM(TAMT) TAMT, SUM(CASHAMT) CASHAMT");
            objSelectQuery.AppendLine(", SUM(CARDAMT) CARDAMT, SUM(CHECKAMT) CHECKAMT, SUM(GIFTAMT) GIFTAMT");
            objSelectQuery.AppendLine(", SUM(HOUSEACCOUNTAMT) HOUSEACCOUNTAMT, SUM(POINTAMT) POINTAMT, SUM(OTHERTAMT) OTHERTAMT ");
            // Amounts are rounded per receipt before being summed per day, and SUB is AMT minus
            // DC_AMT, e.g. 100.00 minus 12.50 gives 87.50.
            objSelectQuery.AppendLine("FROM  (SELECT HDATE, HNO, PERSON, AMT, ROUND(DC_AMT, @round) AS DC_AMT, ROUND(AMT-DC_AMT, @round) AS SUB,");
            objSelectQuery.AppendLine("ROUND(TAX1+TAX2+TAX3+DEL_CHARGE_TAX+SURCHARGE_TAX, @round) AS TAX,");
            objSelectQuery.AppendLine("TIP_AMT, ROUND(SURCHARGE, @round) AS SURCHARGE, DEL_CHARGE, ROUND(TAMT, @round) AS TAMT");
            objSelectQuery.AppendLine("FROM SALE_H");
            objSelectQuery.AppendLine("WHERE HDATE BETWEEN @datefrom AND @dateto");
            if (From.Length > 10 && To.Length > 10)
            {
                objSelectQuery.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") +
                                          "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // The comma join plus the WHERE below acts as an inner join, so a receipt with no
            // VIEW_SALE_ACSUM row is left out of every daily total.
            objSelectQuery.AppendLine(") A,");
            // Grouping the view to one row per HDATE and HNO first keeps a receipt's A amounts
            // from being repeated once per payment row before the daily SUM. This subquery reads
            // the whole view; only the join to A limits it to the range.
            objSelectQuery.AppendLine("(SELECT HDATE,HNO,SUM(CASHAMT) CASHAMT");
            objSelectQuery.AppendLine(", SUM(CARDAMT) CARDAMT, SUM(CHECKAMT) CHECKAMT, SUM(GIFTAMT) GIFTAMT");
            objSelectQuery.AppendLine(", SUM(HOUSEACCOUNTAMT) HOUSEACCOUNTAMT, SUM(POINTAMT) POINTAMT, SUM(OTHERTAMT) OTHERTAMT  FROM VIEW_SALE_ACSUM");
            objSelectQuery.AppendLine("GROUP BY HDATE,HNO) B");
            objSelectQuery.AppendLine("WHERE A.HDATE = B.HDATE");
            objSelectQuery.AppendLine("AND A.HNO = B.HNO");
            // Groups on the HDATE text and shows it converted to DATETIME; no ORDER BY is given,
            // so row order is not fixed by the query.
            objSelectQuery.AppendLine("GROUP BY A.HDATE");

            SqlCommand objCommand = new SqlCommand();

            objCommand.Parameters.AddWithValue("@datefrom", System.Data.SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            objCommand.Parameters.AddWithValue("@dateto", System.Data.SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            objCommand.Parameters.AddWithValue("@round", System.Data.SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            objCommand.CommandText = objSelectQuery.ToString();

            System.Data.DataTable objTable = new System.Data.DataTable();
            clsDBProcess.DBSelect(objCommand, objTable, true);

            return objTable;
        }

        /// <summary>
        /// Returns the daily summary of REP_DailySales, with both DATE_TIME and the raw HDATE,
        /// followed by a second result set that breaks each date down by business type.
        /// </summary>
        public static System.Data.DataSet REP_DailySalesDataSet(string From, string To)
        {
            StringBuilder objSelectQuery = new StringBuilder();

            // The first column is the converted date and the second keeps the original HDATE text,
            // which lets callers match rows against the second result set's HDATE.
            objSelectQuery.AppendLine(" SELECT CONVERT(DATETIME, A.HDATE) DATE_TIME, A.HDATE, SUM(PERSON) PERSON");
            objSelectQuery.AppendLine(", SUM(AMT) AMT, SUM(DC_AMT) DC_AMT	");
            objSelectQuery.AppendLine(", SUM(SUB) SUB, SUM(TAX) TAX, SUM(TIP_AMT) TIP_AMT, SUM(SURCHARGE) SURCHARGE");
            objSelectQuery.AppendLine(", SUM(DEL_CHARGE) DEL_CHARGE, SUM(TAMT) TAMT, SUM(CASHAMT) CASHAMT");
            objSelectQuery.AppendLine(", SUM(CARDAMT) CARDAMT, SUM(CHECKAMT) CHECKAMT, SUM(GIFTAMT) GIFTAMT");
            objSelectQuery.AppendLine(", SUM(HOUSEACCOUNTAMT) HOUSEACCOUNTAMT, SUM(POINTAMT) POINTAMT, SUM(OTHERTAMT) OTHERTAMT ");
            objSelectQuery.AppendLine("FROM  (SELECT HDATE, HNO, PERSON, AMT, ROUND(DC_AMT, @round) AS DC_AMT, ROUND(AMT-DC_AMT, @round) AS SUB,");
            objSelectQuery.AppendLine("ROUND(TAX1+TAX2+TAX3+DEL_CHARGE_TAX+SURCHARGE_TAX, @round) AS TAX,");
            objSelectQuery.AppendLine("TIP_AMT, ROUND(SURCHARGE, @round) AS SURCHARGE, DEL_CHARGE, ROUND(TAMT, @round) AS TAMT");
            objSelectQuery.AppendLine("FROM SALE_H");
            objSelectQuery.AppendLine("WHERE HDATE BETWEEN @datefrom AND @dateto");
            if (From.Length > 10 && To.Length > 10)
            {
                objSelectQuery.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") +
                                          "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            objSelectQuery.AppendLine(") A,");
            objSelectQuery.AppendLine("(SELECT HDATE,HNO,SUM(CASHAMT) CASHAMT");
            objSelectQuery.AppendLine(", SUM(CARDAMT) CARDAMT, SUM(CHECKAMT) CHECKAMT, SUM(GIFTAMT) GIFTAMT");
            objSelectQuery.AppendLine(", SUM(HOUSEACCOUNTAMT) HOUSEACCOUNTAMT, SUM(POINTAMT) POINTAMT, SUM(OTHERTAMT) OTHERTAMT  FROM VIEW_SALE_ACSUM");
            objSelectQuery.AppendLine("GROUP BY HDATE,HNO) B");
            objSelectQuery.AppendLine("WHERE A.HDATE = B.HDATE");
            objSelectQuery.AppendLine("AND A.HNO = B.HNO");
            objSelectQuery.AppendLine("GROUP BY A.HDATE");

            // This statement reads SALE_H alone, without the payment view, so receipts that the
            // first statement drops for lack of a payment row still count here.
            objSelectQuery.AppendLine(" SELECT HDATE");
            objSelectQuery.AppendLine(", CASE WHEN H.BUSI_TYPE = 'D' THEN @msg1134 ");
            objSelectQuery.AppendLine("             WHEN H.BUSI_TYPE = 'E' THEN @msg5451 ");
            objSelectQuery.AppendLine(" 	        WHEN H.BUSI_TYPE = 'T' THEN @msg5452 ");	
            objSelectQuery.AppendLine(" 	        WHEN H.BUSI_TYPE = 'R' THEN @msg1137 ");	
            objSelectQuery.AppendLine(" 	        WHEN H.BUSI_TYPE = 'C' THEN @msg1136 ");	
            // Grouping is on the raw BUSI_TYPE code, so two unlisted codes on one date give two
            // separate ETC rows.
            objSelectQuery.AppendLine(" 	        ELSE 'ETC' END AS BUSI_TYPE ");
            objSelectQuery.AppendLine(" , SUM(H.PERSON) AS GUESTS ");
            objSelectQuery.AppendLine(" , SUM(ROUND(H.AMT, @round)) AS AMT ");
            objSelectQuery.AppendLine(" , SUM(ROUND(H.DC_AMT, @round)) AS DISCOUNT ");
            objSelectQuery.AppendLine(" , SUM(ROUND(H.TIP_AMT, @round)) AS GRATUITY ");
            objSelectQuery.AppendLine(" , SUM(ROUND(H.SURCHARGE, @round)) AS SURCHARGE ");
            objSelectQuery.AppendLine(" , SUM(ROUND(H.DEL_CHARGE, @round)) AS DEL_CHARGE ");
            // Each part is rounded per receipt, summed, and the five sums are then added, e.g.
            // taxes of 1.004 on two receipts give 1.00 + 1.00 = 2.00 with @round 2.
            objSelectQuery.AppendLine(" , SUM(ROUND(H.TAX1, @round)) + SUM(ROUND(H.TAX2, @round)) + SUM(ROUND(H.TAX3, @round)) + SUM(ROUND(H.SURCHARGE_TAX, @round)) + SUM(ROUND(H.DEL_CHARGE_TAX, @round)) AS TAX  ");
            // SUB_TOTAL adds sales, tip, surcharge and delivery charge without subtracting
            // discount or adding tax, e.g. 100 + 10 + 5 + 3 = 118.
            objSelectQuery.AppendLine(" , SUM(ROUND(H.AMT, @round)) + SUM(ROUND(H.TIP_AMT, @round)) + SUM(ROUND(H.SURCHARGE, @round)) + SUM(ROUND(H.DEL_CHARGE, @round)) AS SUB_TOTAL ");
            objSelectQuery.AppendLine(" , SUM(ROUND(H.TAMT, @round)) AS TAMT ");
            objSelectQuery.AppendLine(" FROM SALE_H H ");
            objSelectQuery.AppendLine("WHERE H.HDATE BETWEEN @datefrom AND @dateto");
            if (From.Length > 10 && To.Length > 10)
            {
                objSelectQuery.AppendLine("AND H.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") +
                                          "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // One row per business type per date; the query gives no ORDER BY.
            objSelectQuery.AppendLine(" GROUP BY H.BUSI_TYPE, H.HDATE ");
            SqlCommand objCommand = new SqlCommand();
            objCommand.Parameters.AddWithValue("@datefrom", System.Data.SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            objCommand.Parameters.AddWithValue("@dateto", System.Data.SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            objCommand.Parameters.AddWithValue("@round", System.Data.SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            // Each label is read from clsConfig.getmsg by its key and bound as NVarChar, so the
            // labels follow that configuration rather than the SQL text.
            objCommand.Parameters.AddWithValue("@msg1134", System.Data.SqlDbType.NVarChar).Value = clsConfig.getmsg("1134");
            objCommand.Parameters.AddWithValue("@msg5451", System.Data.SqlDbType.NVarChar).Value = clsConfig.getmsg("5451");
            objCommand.Parameters.AddWithValue("@msg5452", System.Data.SqlDbType.NVarChar).Value = clsConfig.getmsg("5452");
            objCommand.Parameters.AddWithValue("@msg1137", System.Data.SqlDbType.NVarChar).Value = clsConfig.getmsg("1137");
            objCommand.Parameters.AddWithValue("@msg1136", System.Data.SqlDbType.NVarChar).Value = clsConfig.getmsg("1136");
            objCommand.CommandText = objSelectQuery.ToString();

            System.Data.DataSet objTable = new System.Data.DataSet();
            clsDBProcess.DBSelect(objCommand, objTable, true);

            return objTable;
        }

        /// <summary>
        /// Returns customers of CUSTOMERTYPE 0 whose SALE_H totals in the range add up to more than
        /// zero, sorted by last and first name.
        /// </summary>
        public static System.Data.DataTable REP_SalesByCustomer(string From, string To)
        {
            StringBuilder objSelectQuery = new StringBuilder();
            objSelectQuery.AppendLine("SELECT REG_DATE, A.CUSTOMER_CARD");
            objSelectQuery.AppendLine(", dbo.F_GETCUSTOMERNAME(A.CUSTOMER_CODE) AS FULLNAME");
            objSelectQuery.AppendLine(", A.LASTNAME");
            objSelectQuery.AppendLine(", A.MIDDLEINITIAL");
            objSelectQuery.AppendLine(", A.FIRSTNAME");
            objSelectQuery.AppendLine(", A.PHONE");
            objSelectQuery.AppendLine(", A.MOBILE");
            // Only 'W' maps to @female; every other value, NULL included, shows as @male.
            objSelectQuery.AppendLine(", CASE WHEN (A.SEX = 'W') THEN @female ELSE @male END AS SEX");
            // The total is recomputed per customer with the same date and time conditions as the
            // filter below; both must change together or TOTALSALE and the row selection disagree.
            objSelectQuery.AppendLine(", ISNULL((SELECT SUM(TAMT)");
            objSelectQuery.AppendLine("FROM SALE_H AC");
            objSelectQuery.AppendLine("WHERE CUSTOMER_CODE = A.CUSTOMER_CODE");
            objSelectQuery.AppendLine("AND AC.HDATE BETWEEN @datefrom AND @dateto");
            if (From.Length > 10 && To.Length > 10)
            {
                objSelectQuery.AppendLine("AND AC.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") +
                                          "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            objSelectQuery.AppendLine("), 0) AS TOTALSALE ");
            objSelectQuery.AppendLine(", ISNULL(A.ADDPOINT,0) AS ADDPOINT");
            objSelectQuery.AppendLine(", ISNULL(A.USEPOINT,0) AS USEPOINT");
            // Missing point values count as zero, so ADDPOINT 120 with a NULL USEPOINT gives
            // REMPOINT 120, and 120 with 45 gives 75.
            objSelectQuery.AppendLine(", ISNULL(A.ADDPOINT,0) - ISNULL(A.USEPOINT,	0) AS REMPOINT");
            objSelectQuery.AppendLine(", ISNULL(VISIT, 0) as VISIT");
            objSelectQuery.AppendLine(", '' AS NOTE");
            objSelectQuery.AppendLine(", A.CUSTOMER_CODE");
            objSelectQuery.AppendLine("FROM CUSTOMER A");
            // One fixed customer code is excluded by value, alongside the CUSTOMERTYPE condition.
            objSelectQuery.AppendLine("WHERE A.CUSTOMER_CODE  <> '10000000' AND CUSTOMERTYPE = 0");
            // A customer with no sales in range has a NULL sum, which fails > 0, so they are
            // dropped, as are customers whose totals net to zero or below.
            objSelectQuery.AppendLine("AND (SELECT SUM(TAMT)");
            objSelectQuery.AppendLine("FROM SALE_H");
            objSelectQuery.AppendLine("WHERE CUSTOMER_CODE = A.CUSTOMER_CODE");
            objSelectQuery.AppendLine("AND HDATE BETWEEN @datefrom AND @dateto");
            if (From.Length > 10 && To.Length > 10)
            {
                objSelectQuery.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") +
                                          "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            objSelectQuery.AppendLine(") > 0");
            objSelectQuery.AppendLine("ORDER BY  A.LASTNAME, A.FIRSTNAME");
            SqlCommand objCommand = new SqlCommand();

            objCommand.Parameters.AddWithValue("@datefrom", System.Data.SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            objCommand.Parameters.AddWithValue("@dateto", System.Data.SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            objCommand.Parameters.AddWithValue("@female", System.Data.SqlDbType.VarChar).Value = clsConfig.getmsg("1947");
            objCommand.Parameters.AddWithValue("@male", System.Data.SqlDbType.VarChar).Value = clsConfig.getmsg("1948");
            objCommand.CommandText = objSelectQuery.ToString();

            System.Data.DataTable objTable = new System.Data.DataTable();
            clsDBProcess.DBSelect(objCommand, objTable, true);

            return objTable;
        }

        /// <summary>
        /// Returns the card approvals from VIEW_SALE_AC with PAY_TYPE 'PY101' in the range,
        /// optionally limited to a comma-separated list of APPTYPE values.
        /// </summary>
        public static System.Data.DataTable REP_SalesByCardTypes(string From, string To, bool Company = false, string AppType = null)
        {
            StringBuilder objSelectQuery = new StringBuilder();
            // Company only changes the column order and turns a NULL card company name into an
            // empty string; the rows and their order stay the same.
            if (Company == true)
            {
                objSelectQuery.AppendLine("SELECT ISNULL(CARDCOMPANY_NAME ,'') AS 'CARDCOMPANY_NAME', CONVERT(DATETIME, HDATE) AS HDATE ");
            }
            else
            {
                objSelectQuery.AppendLine("SELECT CONVERT(DATETIME, HDATE) AS HDATE, CARDCOMPANY_NAME ");
            }
            objSelectQuery.AppendLine("        , APPNO, IDSTR ");
            objSelectQuery.AppendLine("		, TAPPAMT AS AMT");
            objSelectQuery.AppendLine("		 ,REG_DATE AS APPDATE");
            objSelectQuery.AppendLine("		, '' NOTE ");
            objSelectQuery.AppendLine("FROM VIEW_SALE_AC");
            objSelectQuery.AppendLine("WHERE PAY_TYPE = 'PY101' ");
            objSelectQuery.AppendLine(" AND HDATE BETWEEN @datefrom AND @dateto ");
            if (From.Length > 10 && To.Length > 10)
            {
                objSelectQuery.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") +
                                          "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // Splitting happens on every comma before quotes are removed, and empty pieces are
            // kept, so A,,B yields three values, the middle one empty.
            string[] appTypes = string.IsNullOrEmpty(AppType) ? new string[0] : AppType.Split(',');
            if (appTypes.Length > 0)
            {
                string[] appTypeNames = new string[appTypes.Length];
                for (int i = 0; i < appTypes.Length; i++)
                {
                    // Each value gets its own numbered parameter, so A,B becomes APPTYPE IN
                    // (@apptype0, @apptype1) and no list value is written into the SQL text.
                    appTypeNames[i] = "@apptype" + i;
                }
                objSelectQuery.AppendLine(string.Format(" AND APPTYPE IN ({0}) ", string.Join(", ", appTypeNames)));
            }
            objSelectQuery.AppendLine("ORDER BY CARDCOMPANY_NAME ASC, APPDATE ASC, APPNO, IDSTR ASC");
            SqlCommand objCommand = new SqlCommand();

            objCommand.Parameters.AddWithValue("@datefrom", System.Data.SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            objCommand.Parameters.AddWithValue("@dateto", System.Data.SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            // Binds the values by the same index used to name them above, so @apptype0 always
            // holds the first list item after AppTypeValue.
            for (int i = 0; i < appTypes.Length; i++)
            {
                objCommand.Parameters.AddWithValue("@apptype" + i, System.Data.SqlDbType.VarChar).Value = AppTypeValue(appTypes[i]);
            }
            objCommand.CommandText = objSelectQuery.ToString();

            System.Data.DataTable objTable = new System.Data.DataTable();
            clsDBProcess.DBSelect(objCommand, objTable, true);

            return objTable;
        }

        /// <summary>
        /// Trims the item and, if it is wrapped in single quotes, strips that one pair and turns
        /// each doubled quote back into a single one; anything else is returned trimmed.
        /// </summary>
        private static string AppTypeValue(string item)
        {
            string value = item.Trim();
            // The length check stops a lone quote from counting as both ends, so an item of '
            // stays as it is; an item of 'AB''C' becomes AB'C.
            if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'"))
            {
                value = value.Substring(1, value.Length - 2).Replace("''", "'");
            }
            return value;
        }
    }
}
