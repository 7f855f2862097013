/*
 * Builds SQL Server report batches as text and runs them through clsDBProcess.DBSelect. The
 * reports cover staff meals, receipt lines with meal-period bounds, menu prices by size, and
 * service-provider payment totals and details. Each method fills its own StringBuilder; the
 * methods share no state. The business day range always reaches HDATE as eight-digit yyyyMMdd
 * text. When both From and To are longer than ten characters, a REG_DATE range at minute precision
 * is added as well. The service-provider methods first append the ExcludeCancelledPayment script,
 * then fill temp tables, and then join those tables to SERVICE_PROVIDER.
 */
using ZENMETOR.Util;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace POPsAPI.Repositories
{
	/// <summary>
	/// Zenmetor Restaurant Web Dashboard Report Repository
	/// </summary>
	public partial class ReportsRepository
	{
        #region HRWD
        /// <summary>
        /// Report for staff meal log
        /// </summary>
        /// <param name="From"></param>
        /// <param name="To"></param>
        /// <param name="EmployeeCode"></param>
        /// <returns></returns>
        public static System.Data.DataSet REP_StaffMeals(string From, string To, string EmployeeCode)
        {
            // The batch holds two statements: detail rows for each staff meal line first, then one
            // total row per employee.
            StringBuilder Sql = new StringBuilder();

            Sql.AppendLine("SELECT I.NAME1 AS ITEM_NAME, SD.QTY, SD.PRICE AS PRICE , SD.SPRICE AS SPRICE");
            // F_GETEMPNAME is applied to three different codes on the line: the meal's employee,
            // the one who placed it, and the one who authorized it.
            Sql.AppendLine(", SD.REG_DATE AS DATE, dbo.F_GETEMPNAME(SD.StaffMeal) AS EMPLOYEE_NAME, SD.StaffMeal AS EMPLOYEE_CODE,");
            Sql.AppendLine("dbo.F_GETEMPNAME(SD.REG_EMPCODE) PlacedBy, dbo.F_GETEMPNAME(SD.StaffMealBy) AuthorizedBy");
            Sql.AppendLine("FROM SALE_D SD");
            Sql.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE = SD.ITEM_CODE");
            Sql.AppendLine("WHERE SD.HDATE BETWEEN @datefrom AND @dateto");
            // Only sale lines with a StaffMeal code count as staff meals.
            Sql.AppendLine("AND StaffMeal IS NOT NULL");

            // Both strings must exceed ten characters. If either has ten or fewer, only the
            // day-level HDATE filter applies.
            if (From.Length > 10 && To.Length > 10)
            {
                Sql.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            // An empty EmployeeCode means every employee. The @employeeCode parameter is still
            // added below, and the SQL simply leaves it unused.
            if (EmployeeCode != "")
            {
                Sql.AppendLine("AND SD.StaffMeal = @employeeCode");
            }
            // This ORDER BY closes the first statement. The next SELECT starts a second result set
            // in the same batch.
            Sql.AppendLine("ORDER BY SD.REG_DATE");

            // second result set
            Sql.AppendLine("SELECT E.EMPLOYEE_CODE, E.LASTNAME AS EMPLOYEE_NAME ");
            // COUNT(SD.ORDER_TYPE) counts only lines whose ORDER_TYPE is not null. Both sums add
            // the lines' two price columns as stored.
            Sql.AppendLine(", COUNT(SD.ORDER_TYPE) AS MEALS_TAKEN, SUM(SD.PRICE) AS TOTALPRICE, SUM(SD.SPRICE) AS TOTALSPRICE");
            Sql.AppendLine("FROM SALE_D SD ");
            // The inner join on StaffMeal drops lines with no StaffMeal, matching the explicit
            // check in the first statement. It also drops codes that have no EMPLOYEE row.
            Sql.AppendLine("INNER JOIN EMPLOYEE E ON E.EMPLOYEE_CODE = SD.StaffMeal ");
            Sql.AppendLine("WHERE SD.HDATE BETWEEN @datefrom AND @dateto ");
            if (From.Length > 10 && To.Length > 10)
            {
                Sql.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            if (EmployeeCode != "")
            {
                Sql.AppendLine("AND E.EMPLOYEE_CODE = @employeeCode");
            }

            // Grouping by code and last name gives one row per employee.
            Sql.AppendLine("GROUP BY E.EMPLOYEE_CODE, E.LASTNAME ");
            Sql.AppendLine("ORDER BY E.LASTNAME ");

            SqlCommand comm = new SqlCommand();
            comm.Parameters.AddWithValue("@employeeCode", SqlDbType.VarChar).Value = EmployeeCode;
            // The HDATE bounds are compared as eight-digit year, month and day strings, which sort
            // in date order.
            comm.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            comm.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            comm.CommandText = Sql.ToString();

            System.Data.DataSet dsResult = new System.Data.DataSet();

            clsDBProcess.DBSelect(comm, dsResult, false);

            return dsResult;
        }

        /// <summary>
        /// Report for receipts
        /// </summary>
        /// <param name="From"></param>
        /// <param name="To"></param>
        /// <returns></returns>
        public static System.Data.DataSet REP_BusinessHoursSalesReport(string From, string To)
        {
            // Two statements: the first reads meal-period start and end values from two BAS_D
            // rows, and the second lists the lines of each receipt.
            StringBuilder Sql = new StringBuilder();

            Sql.AppendLine("SELECT B1.FILED3 AS StartBreakFast, B1.FILED4 AS EndBreakFast");
            Sql.AppendLine(", B2.FILED4 AS StartLunch, B2.FILED5 AS EndLunch");
            Sql.AppendLine(", B2.FILED6 AS StartDinner, B2.FILED7 AS EndDinner");
            Sql.AppendLine("FROM BAS_D AS B1");
            // Every filter sits in the ON clause. B1 is the 'CF' row with BASD_CODE '148' and B2
            // is the 'CF' row with '110', so the first result has one row when both exist and none
            // otherwise.
            Sql.AppendLine("INNER JOIN BAS_D AS B2 ON B1.BASH_CODE = 'CF'");
            Sql.AppendLine("AND B2.BASH_CODE = B1.BASH_CODE AND B2.BASD_CODE = '110'");
            Sql.AppendLine("AND B1.BASD_CODE = '148'");

            // next query
            Sql.AppendLine("SELECT A.REG_DATE");
            // The receipt number is the first eight characters of CHECK_LINK, a hyphen, then the
            // next five; "ABCDEFGH12345" becomes "ABCDEFGH-12345".
            Sql.AppendLine(", SUBSTRING(CHECK_LINK, 1, 8) + '-' + SUBSTRING(CHECK_LINK, 9, 5) AS RECEIPT_NUMBER");
            // 'E' gives the fixed text 'Take Out', 'R' gives message 1137, and table '1000' with
            // type 'C' gives message 1136. Anything else gives the TAB name, which is null when
            // the left join finds no table. The message text is inlined as a literal when the
            // query is built.
            Sql.AppendLine(", CASE WHEN A.BUSI_TYPE = 'E' THEN 'Take Out' ELSE CASE WHEN A.BUSI_TYPE = 'R' THEN '" + clsConfig.getmsg("1137") + "' WHEN A.TAB_CODE = '1000' AND A.BUSI_TYPE = 'C' THEN '" + clsConfig.getmsg("1136") + "' ELSE B.NAME END END AS NAME");
            Sql.AppendLine(", PERSON, NAME1 MENU, D.SizeName, D.QTY, SPRICE, MAMT, AMT, DC_AMT ");
            // Five tax columns are added and rounded to @round decimals. A null in any term makes
            // TAX null.
            Sql.AppendLine(", ROUND(TAX1+TAX2+TAX3+SURCHARGE_TAX+DEL_CHARGE_TAX, @round) AS TAX ");
            Sql.AppendLine(", ROUND(TIP_AMT, @round) AS TIP_AMT, ROUND(SURCHARGE, @round) AS SURCHARGE");
            Sql.AppendLine(", ROUND(DEL_CHARGE, @round) AS DEL_CHARGE, ROUND(TAMT, @round) AS TAMT");
            Sql.AppendLine(", CASHAMT, CARDAMT, CHECKAMT, GIFTAMT, HOUSEACCOUNTAMT");
            Sql.AppendLine(", POINTAMT");
            // Style 108 yields hh:mi:ss, char(5) keeps hh:mi, and REPLACE drops the colon, so
            // 14:05:33 becomes "1405".
            Sql.AppendLine(", REPLACE(CONVERT(char(5), A.REG_DATE, 108), ':', '') AS TIME");
            Sql.AppendLine("FROM SALE_H A");
            Sql.AppendLine("LEFT OUTER JOIN TAB B");
            Sql.AppendLine("ON A.TAB_CODE = B.TAB_CODE");
            // The left join keeps receipts that have no matching row in VIEW_SALE_ACSUM.
            Sql.AppendLine("LEFT OUTER JOIN VIEW_SALE_ACSUM C");
            Sql.AppendLine("ON A.HDATE = C.HDATE AND A.HNO = C.HNO");
            Sql.AppendLine("JOIN (");
            // Derived table D holds LNO = 0 lines grouped per receipt and item. Lines whose
            // ITEM_CODE differs from ITEM_SUBMENU get a "  - " prefix so they list under the main
            // item. The item name is looked up through ITEM_SUBMENU.
            Sql.AppendLine("SELECT HDATE, HNO, LNO, A.ITEM_CODE, (CASE WHEN A.ITEM_CODE = A.ITEM_SUBMENU THEN NAME1 ELSE '  - ' + NAME1 END) AS NAME1");
            // MAMT is the summed quantity times the unit SPRICE; 3 units at 4.50 give 13.50.
            Sql.AppendLine(", SUM(A.QTY) QTY, SPRICE, (SUM(A.QTY)*SPRICE) MAMT,BD.[NAME] SizeName");
            Sql.AppendLine("FROM SALE_D A LEFT OUTER JOIN ITEM B ON A.ITEM_SUBMENU = B.ITEM_CODE");
            Sql.AppendLine("LEFT JOIN ITEM_SIZE MS ON MS.SizeCode=A.ItemSize");
            // The size name is found by joining BASH_CODE to BASD_CODE as text; 'AB' and 12 give
            // 'AB12', which must equal ITEM_SIZE.SizeCode.
            Sql.AppendLine("LEFT JOIN BAS_D BD ON BD.BASH_CODE+CONVERT(varchar,BD.BASD_CODE)=MS.SizeCode");
            Sql.AppendLine("WHERE LNO = 0");
            Sql.AppendLine("GROUP BY HDATE, HNO, LNO, A.ITEM_CODE, NAME1, SPRICE, A.ITEM_SUBMENU,BD.[NAME]");
            // Items whose quantities net to zero, such as +2 and -2, are dropped.
            Sql.AppendLine("HAVING SUM(A.QTY) <> 0");
            Sql.AppendLine(") D");
            // This inner join drops receipts that have no remaining D rows. Header columns repeat
            // on every item row of a receipt.
            Sql.AppendLine("ON A.HDATE = D.HDATE AND A.HNO = D.HNO");
            Sql.AppendLine("WHERE A.HDATE BETWEEN @datefrom AND @dateto");
            if (From.Length > 10 && To.Length > 10)
            {
                Sql.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            Sql.AppendLine("ORDER BY RECEIPT_NUMBER, A.HDATE, D.LNO, B.NAME");

            SqlCommand comm = new SqlCommand();
            comm.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            comm.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            // The number of decimals used by every ROUND comes from the FM101 configuration value.
            comm.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            comm.CommandText = Sql.ToString();

            System.Data.DataSet dsResult = new System.Data.DataSet();

            clsDBProcess.DBSelect(comm, dsResult, false);

            return dsResult;
        }

        /// <summary>
        /// Get menu report that shows each menu price by size
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataTable REP_MENU_REPORT()
        {
            // One statement. It returns a row per visible item and active size, or a single
            // 'Normal' row for an item with no active size.
            System.Data.DataTable dt = new System.Data.DataTable();
            StringBuilder SQL = new StringBuilder();
            SqlCommand comm = new SqlCommand();

            SQL.AppendLine(" SELECT IC.CATEGORY_NAME AS CATEGORY ");
            // Size prices win over item prices. Each channel price falls back from the size's
            // channel price to the item's channel price, then to the item's base price. With no
            // size row, a null DINEINPRICE and Price 10, DINEINPRICE is 10.
            SQL.AppendLine(" , I.NAME1 AS ITEM, ISNULL(B.NAME, 'Normal') AS SIZE, ISNULL(ITS.Price,I.Price) AS PRICE ");
            SQL.AppendLine(" , ISNULL(ITS.DineIn,ISNULL(I.DINEINPRICE, I.Price)) AS DINEINPRICE ");
            SQL.AppendLine(" , ISNULL(ITS.QServe,ISNULL(I.QSERVEPRICE, I.Price)) AS QSERVEPRICE ");
            SQL.AppendLine(" , ISNULL(ITS.Delivery,ISNULL(I.DELIVERYPRICE, I.Price)) AS DELIVERYPRICE FROM ITEM I ");
            SQL.AppendLine(" INNER JOIN ITEM_CATEGORY IC ");
            // Because the join is inner, HIDE = 0 in its ON clause excludes hidden items just as a
            // WHERE would.
            SQL.AppendLine(" ON IC.CATEGORY_CODE = I.CATEGORY_CODE AND I.HIDE = 0 ");
            // Keeping Active = 1 inside the left join drops inactive sizes without dropping the
            // item. The item then comes through once with null size columns.
            SQL.AppendLine(" LEFT JOIN ITEM_SIZE ITS ON ITS.ItemCode = I.ITEM_CODE AND ITS.Active = 1 ");
            // Same text concatenation match on SizeCode as in the receipt report.
            SQL.AppendLine(" LEFT JOIN BAS_D B ON B.BASH_CODE+CONVERT(varchar,B.BASD_CODE) = ITS.SizeCode ");
            SQL.AppendLine(" ORDER BY IC.CATEGORY_NAME, I.NAME1 ");

            comm.CommandText = SQL.ToString();
            clsDBProcess.DBSelect(comm, dt, false);

            return dt;
        }

        /// <summary>
        /// Get the total amount by service provider
        /// </summary>
        /// <param name="From"></param>
        /// <param name="To"></param>
        /// <param name="ServiceProvider"></param>
        /// <returns></returns>
        public static System.Data.DataTable REP_SProviderSalesSum(string From, string To, string ServiceProvider = null)
        {
            // Three temp tables, one each for cash, credit and debit totals per provider, are
            // filled first. One final select joins them to SERVICE_PROVIDER.
            StringBuilder SQL = new StringBuilder();

            // The statements below read Reciept from #ExList, so this script must come first in
            // the batch. It gets the quoted day bounds and the column name HDATE.
            SQL.AppendLine(ExcludeCancelledPayment($"'{ReportDateTime(From).ToString("yyyyMMdd")}'", $"'{ReportDateTime(To).ToString("yyyyMMdd")}'", "HDATE"));

            #region Cash Payments
            // Each payment is divided by its conversion rate, with 1 when the rate is null; 100 at
            // rate 4 counts as 25.
            SQL.AppendLine("SELECT SH.SPROVIDER_CODE,[NAME],SUM(SA.APPAMT/ISNULL(SA.CurrencyConvRate,1)) LocallyPayment");
            SQL.AppendLine("INTO #CashPaid FROM SALE_H SH");
            SQL.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            SQL.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            // The cash branch takes unpaid provider receipts (PAID=0) and only the payment rows
            // whose PAY_TYPE is not the provider's AccountCode.
            SQL.AppendLine("WHERE SH.SPROVIDER_CODE IS NOT NULL AND SH.PAID=0 AND SA.PAY_TYPE!=SP.AccountCode");
            SQL.AppendLine($"AND SH.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}'");
            // Payment rows with a null CANCEL_SNO or '0' are kept; any other value is left out.
            SQL.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            // The payment key is built from HDATE, HNO and SNO, with SNO converted to text. It
            // must have the same form as the Reciept values in #ExList to be excluded.
            SQL.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (From.Length > 10 && To.Length > 10)
            {
                SQL.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            // One row per provider code and name.
            SQL.AppendLine("GROUP BY SH.SPROVIDER_CODE,[NAME]");
            #endregion

            #region Credit Card Payments
            // The credit branch takes paid receipts whose PAYCARD equals the Credit member's
            // integer value, quoted. It counts only payments on the provider's AccountCode.
            SQL.AppendLine("SELECT SH.SPROVIDER_CODE,[NAME],SUM(SA.APPAMT/ISNULL(SA.CurrencyConvRate,1)) CreditPayment");
            SQL.AppendLine("INTO #CreditPaid FROM SALE_H SH");
            SQL.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            SQL.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            SQL.AppendLine($"WHERE SH.SPROVIDER_CODE IS NOT NULL AND SH.PAID=1 AND SH.PAYCARD='{(int)Models.Enum.PayCardType.Credit}' AND SA.PAY_TYPE=SP.AccountCode");
            SQL.AppendLine($"AND SH.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}'");
            SQL.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            SQL.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (From.Length > 10 && To.Length > 10)
            {
                SQL.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            SQL.AppendLine("GROUP BY SH.SPROVIDER_CODE,[NAME]");
            #endregion

            #region Debit Card Payments
            // Same as the credit branch, with the Debit member of the enum.
            SQL.AppendLine("SELECT SH.SPROVIDER_CODE,[NAME],SUM(SA.APPAMT/ISNULL(SA.CurrencyConvRate,1)) DebitPayment");
            SQL.AppendLine("INTO #DebitPaid FROM SALE_H SH");
            SQL.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            SQL.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            SQL.AppendLine($"WHERE SH.SPROVIDER_CODE IS NOT NULL AND SH.PAID=1 AND SH.PAYCARD='{(int)Models.Enum.PayCardType.Debit}' AND SA.PAY_TYPE=SP.AccountCode");
            SQL.AppendLine($"AND SH.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}'");
            SQL.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            SQL.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (From.Length > 10 && To.Length > 10)
            {
                SQL.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            SQL.AppendLine("GROUP BY SH.SPROVIDER_CODE,[NAME]");
            #endregion

            // Starting from SERVICE_PROVIDER lists every provider. A payment column is null when
            // that provider has no rows in the matching temp table.
            SQL.AppendLine("SELECT SP.SPROVIDER_CODE,SP.[NAME],LocallyPayment,CreditPayment,DebitPayment ");
            SQL.AppendLine("FROM SERVICE_PROVIDER SP");
            SQL.AppendLine("LEFT JOIN #CashPaid CP ON CP.SPROVIDER_CODE=SP.SPROVIDER_CODE");
            SQL.AppendLine("LEFT JOIN #CreditPaid OP ON OP.SPROVIDER_CODE=SP.SPROVIDER_CODE");
            SQL.AppendLine("LEFT JOIN #DebitPaid DP ON DP.SPROVIDER_CODE=SP.SPROVIDER_CODE");

            // A null or blank ServiceProvider means all providers. Single quotes are doubled so
            // the code stays one string literal.
            if (!string.IsNullOrWhiteSpace(ServiceProvider))
            {
                SQL.AppendLine($"WHERE SP.SPROVIDER_CODE='{ServiceProvider.Replace("'", "''")}'");
            }


            System.Data.DataTable dt = new System.Data.DataTable();

            // This DBSelect overload takes the SQL text directly, with two flags, instead of a
            // SqlCommand.
            clsDBProcess.DBSelect(SQL.ToString(), dt, true, true);

            return dt;
        }

        /// <summary>
        /// Get the details of sales by service provider
        /// </summary>
        /// <param name="From"></param>
        /// <param name="To"></param>
        /// <param name="ServiceProvider"></param>
        /// <returns></returns>
        public static System.Data.DataSet REP_SProviderSalesDetails(string From, string To, string ServiceProvider = null)
        {
            // The batch builds the same three temp tables as the summary report, then a header
            // select and a detail select, which are named after the call.
            StringBuilder SQL = new StringBuilder();

            // As in the summary report, this script must come first so #ExList exists for the
            // exclusions below.
            SQL.AppendLine(ExcludeCancelledPayment($"'{ReportDateTime(From).ToString("yyyyMMdd")}'", $"'{ReportDateTime(To).ToString("yyyyMMdd")}'", "HDATE"));

            #region Cash Payments
            SQL.AppendLine("SELECT SH.SPROVIDER_CODE,[NAME],SUM(SA.APPAMT/ISNULL(SA.CurrencyConvRate,1)) LocallyPayment");
            SQL.AppendLine("INTO #CashPaid FROM SALE_H SH");
            SQL.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            SQL.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            SQL.AppendLine("WHERE SH.SPROVIDER_CODE IS NOT NULL AND SH.PAID=0 AND SA.PAY_TYPE!=SP.AccountCode");
            SQL.AppendLine($"AND SH.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}'");
            SQL.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            SQL.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (From.Length > 10 && To.Length > 10)
            {
                SQL.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            SQL.AppendLine("GROUP BY SH.SPROVIDER_CODE,[NAME]");
            SQL.AppendLine();
            #endregion

            #region Credit Card Payments
            SQL.AppendLine("SELECT SH.SPROVIDER_CODE,[NAME],SUM(SA.APPAMT/ISNULL(SA.CurrencyConvRate,1)) CreditPayment");
            SQL.AppendLine("INTO #CreditPaid FROM SALE_H SH");
            SQL.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            SQL.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            SQL.AppendLine($"WHERE SH.SPROVIDER_CODE IS NOT NULL AND SH.PAID=1 AND SH.PAYCARD='{(int)Models.Enum.PayCardType.Credit}' AND SA.PAY_TYPE=SP.AccountCode");
            SQL.AppendLine($"AND SH.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}'");
            SQL.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            SQL.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (From.Length > 10 && To.Length > 10)
            {
                SQL.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            SQL.AppendLine("GROUP BY SH.SPROVIDER_CODE,[NAME]");
            SQL.AppendLine();
            #endregion

            #region Debit Card Payments
            SQL.AppendLine("SELECT SH.SPROVIDER_CODE,[NAME],SUM(SA.APPAMT/ISNULL(SA.CurrencyConvRate,1)) DebitPayment");
            SQL.AppendLine("INTO #DebitPaid FROM SALE_H SH");
            SQL.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE=SH.HDATE AND SA.HNO=SH.HNO");
            SQL.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            SQL.AppendLine($"WHERE SH.SPROVIDER_CODE IS NOT NULL AND SH.PAID=1 AND SH.PAYCARD='{(int)Models.Enum.PayCardType.Debit}' AND SA.PAY_TYPE=SP.AccountCode");
            SQL.AppendLine($"AND SH.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}'");
            SQL.AppendLine("AND ISNULL(SA.CANCEL_SNO, '0') = '0' ");
            SQL.AppendLine("AND SA.HDATE + SA.HNO + CONVERT(VARCHAR,SA.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (From.Length > 10 && To.Length > 10)
            {
                SQL.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            SQL.AppendLine("GROUP BY SH.SPROVIDER_CODE,[NAME]");
            SQL.AppendLine();
            #endregion

            // The header adds OrdersCount by joining the provider's receipts in range.
            // COUNT(SH.HDATE) gives 0 for a provider with none, because the left join leaves HDATE
            // null. The payment columns are grouped on since each provider has at most one value.
            SQL.AppendLine("SELECT SP.SPROVIDER_CODE,SP.[NAME],LocallyPayment,CreditPayment,DebitPayment,COUNT(SH.HDATE) OrdersCount");
            SQL.AppendLine("FROM SERVICE_PROVIDER SP");
            // Both date filters sit in the ON clause, so providers with no receipts in the window
            // still get a header row.
            SQL.AppendLine("LEFT JOIN SALE_H SH ON SH.SPROVIDER_CODE=SP.SPROVIDER_CODE AND SH.HDATE BETWEEN @hdateFrom AND @hdateTo");
            if (From.Length > 10 && To.Length > 10)
                SQL.AppendLine("AND SH.REG_DATE BETWEEN @regFrom AND @regTo");
            SQL.AppendLine("LEFT JOIN #CashPaid CP ON CP.SPROVIDER_CODE=SP.SPROVIDER_CODE");
            SQL.AppendLine("LEFT JOIN #CreditPaid OP ON OP.SPROVIDER_CODE=SP.SPROVIDER_CODE");
            SQL.AppendLine("LEFT JOIN #DebitPaid DP ON DP.SPROVIDER_CODE=SP.SPROVIDER_CODE");

            // This WHERE follows all the joins and limits the header to one provider.
            if (!string.IsNullOrWhiteSpace(ServiceProvider))
            {
                SQL.AppendLine($"WHERE SP.SPROVIDER_CODE='{ServiceProvider.Replace("'", "''")}'");
            }

            SQL.AppendLine("GROUP BY SP.SPROVIDER_CODE,SP.[NAME],LocallyPayment,CreditPayment,DebitPayment");
            SQL.AppendLine();

            // SECOND TABLE
            SQL.AppendLine("SELECT SH.REG_DATE,SUBSTRING(CHECK_LINK,0,9) + '-' + SUBSTRING(CHECK_LINK,9,5) CheckNo,SH.SPROVIDER_CODE,SH.TAMT OrderAmt,");
            // 'D' adds the table name in parentheses, which makes the whole text null when the
            // name is null. 'A' splits on whether a SALE_DEL row exists. Any other BUSI_TYPE gives
            // a null OrderType.
            SQL.AppendLine($"CASE WHEN SH.BUSI_TYPE='D' THEN N'{clsConfig.getmsg("1134")} (' + T.[NAME] + ')'");
            SQL.AppendLine($"WHEN SH.BUSI_TYPE='T' THEN N'{clsConfig.getmsg("5452")}'");
            SQL.AppendLine($"WHEN SH.BUSI_TYPE='E' THEN N'{clsConfig.getmsg("5451")}'");
            SQL.AppendLine($"WHEN SH.BUSI_TYPE='R' THEN N'{clsConfig.getmsg("1137")}'");
            SQL.AppendLine($"WHEN SH.BUSI_TYPE='C' THEN N'{clsConfig.getmsg("1136")}'");
            SQL.AppendLine($"WHEN SH.BUSI_TYPE='A' AND DL.HDATE IS NULL THEN '{clsConfig.getmsg("6660")}'");
            SQL.AppendLine($"WHEN SH.BUSI_TYPE='A' AND DL.HDATE IS NOT NULL THEN '{clsConfig.getmsg("6661")}' END AS OrderType,");
            SQL.AppendLine("dbo.F_GETEMPNAME(E.EMPLOYEE_CODE) DeliveryPerson,dbo.F_GETCUSTOMERNAME(C.CUSTOMER_CODE) CustomerName,");
            // The labeled address is built only when the delivery row has an address code. A null
            // part, such as a missing Zip, makes the whole address null.
            SQL.AppendLine($"CASE WHEN DL.ADDRESS_CODE IS NOT NULL THEN N'{clsConfig.getmsg("1263")}: ' + CA.[Address] + N', {clsConfig.getmsg("1264")}: ' + CA.City + ");
            SQL.AppendLine($"N', {clsConfig.getmsg("5441")}: ' + CA.Zip + N', {clsConfig.getmsg("5442")}: ' + CA.Street + N', {clsConfig.getmsg("1265")}: ' + CA.[State] ELSE NULL END AS DeliveredAddress,");
            SQL.AppendLine("DL.DEP_DATE DepartureTime,DL.ARR_DATE ArrivalTime,");
            // PAID=0 maps to one message, and PAID=1 maps to a credit or debit message by PAYCARD.
            // Any other combination yields null.
            SQL.AppendLine($"CASE WHEN SH.PAID=0 THEN N'{clsConfig.getmsg("6672")}' WHEN SH.PAID=1 AND SH.PAYCARD='{(int)Models.Enum.PayCardType.Credit}' THEN N'{clsConfig.getmsg("6673")}' WHEN SH.PAID=1 AND SH.PAYCARD='{(int)Models.Enum.PayCardType.Debit}' THEN N'{clsConfig.getmsg("6852")}' END AS PaymentStatus");
            SQL.AppendLine("FROM SALE_H SH");
            // Left joins keep receipts without a delivery row. Their delivery person, address and
            // times then come back null.
            SQL.AppendLine("LEFT JOIN SALE_DEL DL ON DL.HDATE=SH.HDATE AND DL.HNO=SH.HNO");
            SQL.AppendLine("LEFT JOIN EMPLOYEE E ON E.EMPLOYEE_CODE=DL.DEL_EMPCODE");
            SQL.AppendLine("LEFT JOIN TAB T ON T.TAB_CODE=SH.TAB_CODE");
            SQL.AppendLine("LEFT JOIN CUSTOMER C ON C.CUSTOMER_CODE=SH.CUSTOMER_CODE");
            SQL.AppendLine("LEFT JOIN CUSTOMER_ADDRESS CA ON CA.ADDRESS_CODE=DL.ADDRESS_CODE");
            // The detail statement inlines its day bounds as text rather than using the @hdate
            // parameters.
            SQL.AppendLine($"WHERE SH.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}'");
            SQL.AppendLine("AND SH.SPROVIDER_CODE IS NOT NULL");

            if (From.Length > 10 && To.Length > 10)
            {
                SQL.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            if (!string.IsNullOrWhiteSpace(ServiceProvider))
            {
                SQL.AppendLine($"AND SH.SPROVIDER_CODE='{ServiceProvider.Replace("'", "''")}'");
            }

            System.Data.DataSet ds = new System.Data.DataSet();

            // The four parameters are used only by the header statement; every other statement has
            // its values inlined.
            SqlCommand cmd = new SqlCommand(SQL.ToString());
            cmd.Parameters.AddWithValue("@hdateFrom", ReportDateTime(From).ToString("yyyyMMdd"));
            cmd.Parameters.AddWithValue("@hdateTo", ReportDateTime(To).ToString("yyyyMMdd"));
            cmd.Parameters.AddWithValue("@regFrom", ReportDateTime(From));
            cmd.Parameters.AddWithValue("@regTo", ReportDateTime(To));
            clsDBProcess.DBSelect(cmd, ds);

            // The renames expect the header select to be the first result set and the detail
            // select the second. SELECT ... INTO returns no rows to the client, so only the
            // #ExList script could change that order.
            ds.Tables[0].TableName = "Header";
            ds.Tables[1].TableName = "Details";

            return ds;
        }
        #endregion
    }
}
