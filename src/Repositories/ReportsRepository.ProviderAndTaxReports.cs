/*
 * Builds and runs the SQL for a group of sales and purchase reports: per-provider sales by pay
 * type, sales and purchase tax totals and details, customer evaluation answers, cash-drawer
 * openings and itemised sales. Each method assembles its statement in a StringBuilder and limits
 * it to a day range built from From and To through ReportDateTime. Most methods also add a
 * REG_DATE time window, but only when both inputs are longer than 10 characters. Values reach the
 * SQL either as SqlCommand parameters or as literals spliced into the text. The finished text or
 * command goes to clsDBProcess.DBSelect, which fills the returned DataTable or DataSet. The
 * methods share no state, so each call stands on its own.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using ZENMETOR.Util;
using System.Text.RegularExpressions;

namespace POPsAPI.Repositories
{
    public partial class ReportsRepository
    {
        /// <summary>
        /// Returns per-day sales for each service provider as two SELECTs in one command. The first
        /// gives one row per day, provider and pay type. The second gives one 'TOTAL' row per day
        /// and provider. A non-empty ServiceProvider narrows both statements to that provider code.
        /// </summary>
        public static DataSet REP_ServiceProvider(string From, string To, string ServiceProvider = null)
        {
            var sb = new StringBuilder();

            sb.AppendLine("SELECT SH.HDATE AS DATE, SH.SPROVIDER_CODE AS EMPCODE, SV.NAME AS EMPNAME ");
            // PY100 gets a fixed 'CASH' label. The other listed codes and the ELSE branch take
            // their labels from clsConfig.getmsg, so their wording depends on that lookup.
            sb.AppendLine(", (CASE WHEN SA.PAY_TYPE = 'PY100' THEN N'CASH' ");
            sb.AppendLine(string.Format("\t\tWHEN SA.PAY_TYPE = 'PY101' THEN N'{0}' ", clsConfig.getmsg(5198)));
            sb.AppendLine(string.Format("\t\tWHEN SA.PAY_TYPE = 'PY102' THEN N'{0}' ", clsConfig.getmsg(1586)));
            sb.AppendLine(string.Format("\t\tWHEN SA.PAY_TYPE = 'PY103' THEN N'{0}' ", clsConfig.getmsg(1735)));
            sb.AppendLine(string.Format("\t\tWHEN SA.PAY_TYPE = 'PY104' THEN N'{0}' ", clsConfig.getmsg(1644)));
            sb.AppendLine(string.Format("\t\tWHEN SA.PAY_TYPE = 'PY105' THEN N'{0}' ELSE N'{1}' END) AS PAY_TYPE ", clsConfig.getmsg(5066), clsConfig.getmsg(5067)));
            // COUNT(SH.SALETYPE) skips NULLs, so the difference counts only the joined rows whose
            // SALETYPE is NULL. For example, 5 rows with 2 non-null SALETYPE values give CNT 3.
            sb.AppendLine(", COUNT(*) - COUNT(SH.SALETYPE) AS CNT ");
            sb.AppendLine(", SUM(SA.TAPPAMT) AS AMT ");
            // The left join yields NULL when a payment row has no matching discount row. ISNULL
            // turns a sum over only NULLs into 0.
            sb.AppendLine(", ISNULL(SUM(SD.DC_AMT),0) DC_AMT ");
            // A sale can join several payment rows. Header amounts such as tip, surcharge and tax
            // are taken only from rows with SNO of 1 or less, so a 10 tip on a sale with two
            // payments adds 10, not 20. In this per-pay-type statement those amounts fall into the
            // group of that first row's pay type.
            sb.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TIP_AMT END) TIP_AMT ");
            sb.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SA.TIP_AMT END) TIP_ADJ ");
            sb.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.SURCHARGE END) SURCHARGE ");
            sb.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TAX1+SH.TAX2+SH.TAX3+SH.DEL_CHARGE_TAX+SH.SURCHARGE_TAX END) AS TAX ");
            sb.AppendLine(", SUM(SA.TAPPAMT) AS TOTAL_AMOUNT ");
            sb.AppendLine("FROM SALE_H SH ");
            sb.AppendLine("JOIN SERVICE_PROVIDER SV ON SV.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sb.AppendLine("JOIN VIEW_SALE_AC SA ON SH.HDATE = SA.HDATE AND SH.HNO = SA.HNO ");
            sb.AppendLine("LEFT JOIN SALE_DC SD ON SH.HDATE = SD.HDATE AND SH.HNO = SD.HNO AND SA.SNO = SD.SNO ");
            // @datefrom and @dateto are yyyyMMdd strings, so HDATE is compared against whole-day
            // keys.
            sb.AppendLine("WHERE SH.HDATE BETWEEN @datefrom AND @dateto ");
            // Both inputs must exceed 10 characters. A bare yyyy-MM-dd date is exactly 10, while
            // one with an HH:mm time is 16 and turns the window on. In this first statement the
            // bounds are reformatted to yyyy-MM-dd HH:mm and spliced in as literals.
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            if (!string.IsNullOrEmpty(ServiceProvider))
            {
                sb.AppendLine(" AND SH.SPROVIDER_CODE = @employee_code ");
            }

            sb.AppendLine("GROUP BY SH.HDATE, SH.SPROVIDER_CODE, SA.PAY_TYPE, SV.NAME ");
            sb.AppendLine("ORDER BY EMPNAME, PAY_TYPE ");
            sb.AppendLine(" ");
            // Second statement: PAY_TYPE is fixed to 'TOTAL' and the rows are not grouped by pay
            // type, so its sums span all payments of the day for the provider.
            sb.AppendLine("SELECT SH.HDATE AS DATE, SH.SPROVIDER_CODE AS EMPCODE, SV.NAME AS EMPNAME ");
            sb.AppendLine(", 'TOTAL' AS PAY_TYPE ");
            // CNT comes from a subquery over SALE_H that is correlated only on the provider code.
            // It uses the same HDATE bounds and, when times are given, the same REG_DATE window.
            sb.AppendLine(", (SELECT COUNT(HDATE) FROM SALE_H ");
            sb.AppendLine("WHERE SPROVIDER_CODE=SH.SPROVIDER_CODE AND HDATE BETWEEN @datefrom AND @dateto");
            if (From.Length > 10 && To.Length > 10)
            {
                // Unlike the first statement, this window binds the raw From and To strings as
                // parameters and leaves the conversion to CONVERT.
                sb.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,@regfrom) AND CONVERT(DATETIME,@regto)");
            }
            sb.AppendLine(") AS CNT");
            // AMT adds the header discount back to the applied amount, then subtracts tip,
            // surcharge and taxes, once per sale through the SNO guard. For example, TAPPAMT 110,
            // DC_AMT 5, TIP_AMT 10, SURCHARGE 0 and taxes 5 give 110 + 5 - 10 - 0 - 5 = 100.
            sb.AppendLine(", SUM(SA.TAPPAMT + (CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.DC_AMT END) -(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TIP_AMT END) ");
            sb.AppendLine("  - (CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.SURCHARGE END) ");
            sb.AppendLine("  - (CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TAX1+SH.TAX2+SH.TAX3+SH.DEL_CHARGE_TAX+SH.SURCHARGE_TAX END)) AMT ");
            sb.AppendLine(", ISNULL(SUM(SD.DC_AMT),0) DC_AMT ");
            sb.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TIP_AMT END) TIP_AMT ");
            sb.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SA.TIP_AMT END) TIP_ADJ ");
            sb.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.SURCHARGE END) SURCHARGE ");
            sb.AppendLine(", SUM(CASE WHEN SA.SNO > 1 THEN 0 ELSE SH.TAX1+SH.TAX2+SH.TAX3+SH.DEL_CHARGE_TAX+SH.SURCHARGE_TAX END) AS TAX ");
            sb.AppendLine(", SUM(SA.TAPPAMT) AS TOTAL_AMOUNT ");
            sb.AppendLine("FROM SALE_H SH ");
            sb.AppendLine("JOIN VIEW_SALE_AC SA ON SH.HDATE = SA.HDATE AND SH.HNO = SA.HNO ");
            sb.AppendLine("LEFT JOIN SALE_DC SD ON SH.HDATE = SD.HDATE AND SH.HNO = SD.HNO AND SA.SNO = SD.SNO ");
            sb.AppendLine("JOIN SERVICE_PROVIDER SV ON SV.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sb.AppendLine("WHERE SH.HDATE BETWEEN @datefrom AND @dateto ");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND SH.REG_DATE BETWEEN CONVERT(DATETIME,@regfrom) AND CONVERT(DATETIME,@regto)");
            }
            if (!string.IsNullOrEmpty(ServiceProvider))
            {
                sb.AppendLine(" AND SH.SPROVIDER_CODE = @employee_code ");
            }
            sb.AppendLine("GROUP BY SH.HDATE, SH.SPROVIDER_CODE, SV.NAME ");
            sb.AppendLine("ORDER BY EMPNAME ");

            // Every parameter is added even when the text does not reference it, and
            // @employee_code holds DBNull when no provider is given. AddWithValue receives the
            // SqlDbType as its value, which the .Value assignment then replaces, so each
            // parameter's type is inferred from the assigned string.
            var cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@employee_code", SqlDbType.VarChar).Value = (object)ServiceProvider ?? DBNull.Value;
            cmd.Parameters.AddWithValue("@regfrom", SqlDbType.VarChar).Value = From;
            cmd.Parameters.AddWithValue("@regto", SqlDbType.VarChar).Value = To;

            cmd.CommandText = sb.ToString();

            DataSet ds = new DataSet();
            // Both statements run in a single DBSelect call that fills the DataSet.
            clsDBProcess.DBSelect(cmd, ds, true);
            return ds;
        }

        /// <summary>
        /// Returns a single row of sale totals for the day range. NetAmount sums AMT, Vat sums the
        /// five tax columns, and TotalAmount sums both. When no sales match, SUM yields NULL in
        /// each column rather than 0.
        /// </summary>
        public static DataTable REP_SalesTaxTotal(string From, string To)
        {
            var sb = new StringBuilder();

            sb.AppendLine("SELECT SUM(AMT) NetAmount,SUM(TAX1+TAX2+TAX3+DEL_CHARGE_TAX+SURCHARGE_TAX) Vat,SUM(TAX1+TAX2+TAX3+DEL_CHARGE_TAX+SURCHARGE_TAX+AMT) TotalAmount FROM SALE_H ");
            // Here the yyyyMMdd bounds are spliced into the text as literals rather than bound as
            // parameters.
            sb.AppendLine("WHERE HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            DataTable dtData = new DataTable();
            clsDBProcess.DBSelect(sb.ToString(), dtData, true, true);
            return dtData;
        }

        /// <summary>
        /// Returns one row per receipt in the day range, with the item amount, header amounts,
        /// rounded taxes, and the configured tax ID and rates. Only HDATE is filtered here, so any
        /// time part in From and To has no effect. A given InvNo must match the start of the
        /// receipt's second segment.
        /// </summary>
        public static DataTable REP_SalesTaxDetail(string From, string To, string InvNo = null)
        {
            var sb = new StringBuilder();

            // RECEIPT_NUMBER joins CHECK_LINK characters 1 to 8 and 9 to 13 with a hyphen, so
            // ABCDEFGH12345 becomes ABCDEFGH-12345. MAMT sums the joined item lines, while
            // grouping on the header columns keeps one row per receipt.
            sb.AppendLine("SELECT A.REG_DATE, SUBSTRING(CHECK_LINK, 1, 8) + '-' + SUBSTRING(CHECK_LINK, 9, 5) AS RECEIPT_NUMBER, SUM(MAMT) MAMT, AMT, DC_AMT ");
            // @round sets the number of decimal places used by ROUND.
            sb.AppendLine(", ROUND(TAX1, @round) AS TAX1,  ROUND(TAX2, @round) AS TAX2,  ROUND(TAX3, @round) AS TAX3,  ROUND(DEL_CHARGE_TAX, @round) AS DEL_CHARGE_TAX,  ROUND(SURCHARGE_TAX, @round) AS SURCHARGE_TAX, ROUND(TAMT, @round) AS TAMT ");
            // These scalar subqueries read fixed BAS_D rows under BASH_CODE 'CF'. Each must match
            // at most one row or SQL Server raises an error, and a missing row gives NULL.
            sb.AppendLine(", (SELECT FILED9 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE=109) AS TAX_ID");
            sb.AppendLine(", (SELECT FILED2 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '101') AS TAX1_RATE");
            sb.AppendLine(", (SELECT FILED2 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '102') AS TAX2_RATE");
            sb.AppendLine(", (SELECT FILED2 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '103') AS TAX3_RATE");
            sb.AppendLine(", A.HDATE AS HDATE");


            sb.AppendLine("FROM SALE_H A ");
            sb.AppendLine("LEFT OUTER JOIN TAB B ON A.TAB_CODE = B.TAB_CODE");
            sb.AppendLine("LEFT OUTER JOIN VIEW_SALE_ACSUM C ON A.HDATE = C.HDATE AND A.HNO = C.HNO ");
            // Derived table D sums quantity per sale line and item, and MAMT is the summed
            // quantity times the unit price. HAVING drops lines whose quantities net to zero, such
            // as +2 and -2 on the same line.
            sb.AppendLine("JOIN ( ");
            // When an item's code differs from ITEM_SUBMENU, its name, looked up through
            // ITEM_SUBMENU, gets a '  - ' prefix.
            sb.AppendLine("SELECT HDATE, HNO, LNO, A.ITEM_CODE, (CASE WHEN A.ITEM_CODE = A.ITEM_SUBMENU THEN NAME1 ELSE '  - ' + NAME1 END) AS NAME1 ");
            sb.AppendLine(", SUM(A.QTY) QTY, SPRICE, (SUM(A.QTY)*SPRICE) MAMT ");
            sb.AppendLine("FROM SALE_D A LEFT OUTER JOIN ITEM B ON A.ITEM_SUBMENU = B.ITEM_CODE");
            sb.AppendLine("GROUP BY HDATE, HNO, LNO, A.ITEM_CODE, NAME1, SPRICE, A.ITEM_SUBMENU");
            sb.AppendLine("HAVING SUM(A.QTY) <> 0 ");
            sb.AppendLine(") D ON A.HDATE = D.HDATE AND A.HNO = D.HNO");
            sb.AppendLine("WHERE A.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "'");
            if (!string.IsNullOrEmpty(InvNo))
            {
                // The prefix is bound as @invno and LIKE appends %, so 12 matches both 12345 and
                // 12000.
                sb.AppendLine(" AND SUBSTRING(CHECK_LINK, 9, 5) LIKE @invno + '%'");
            }
            sb.AppendLine("GROUP BY A.REG_DATE, CHECK_LINK,AMT, DC_AMT,TAX1, TAX2, TAX3, DEL_CHARGE_TAX, SURCHARGE_TAX, TAMT, A.HDATE");

            var cmd = new SqlCommand();
            // The codevals result must convert to an integer, or Convert.ToInt32 throws before the
            // query runs.
            cmd.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            // @invno is added only when the text references it.
            if (!string.IsNullOrEmpty(InvNo))
            {
                cmd.Parameters.AddWithValue("@invno", SqlDbType.VarChar).Value = InvNo;
            }

            cmd.CommandText = sb.ToString();

            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(cmd, dt, true);
            return dt;
            
        }

        /// <summary>
        /// Returns a DataSet from two statements separated by ';': first the distinct vendors with
        /// purchases in range, then their purchase lines. Both statements read HTYPE '23' headers
        /// and share the optional REG_DATE window and the Vendor filter. InvNo narrows only the
        /// line statement, so the vendor list can include vendors that have no listed lines.
        /// </summary>
        public static DataSet REP_PurchaseTaxVendor(string From, string To, string Vendor = null , string InvNo = null)
        {
            DataSet ds = new DataSet();
            var sb = new StringBuilder();

            //Vendor
            sb.AppendLine("SELECT S.CUSTOMER_CODE,C.LASTNAME,C.TaxNo");
            sb.AppendLine("FROM SAH S");
            sb.AppendLine("INNER JOIN SAD D ON D.HDATE=S.HDATE AND D.HNO=S.HNO");
            sb.AppendLine("INNER JOIN CUSTOMER C ON C.CUSTOMER_CODE=S.CUSTOMER_CODE");
            sb.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=D.ITEM_CODE");
            sb.AppendLine("WHERE S.HTYPE='23' AND S.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "' ");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND S.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(Vendor))
            {
                // Vendor is spliced in as a literal with its single quotes doubled, so a quote
                // inside the code stays part of the string.
                sb.AppendLine("AND S.CUSTOMER_CODE='" + Vendor.Replace("'", "''") + "'");
            }
            sb.AppendLine("GROUP BY S.CUSTOMER_CODE, C.LASTNAME,C.TaxNo;");
            // QTY and PRICE are expressed per single unit: quantity is multiplied and price
            // divided by PACKSIZE. A NULL or 0 PACKSIZE counts as 1, which avoids a division by
            // zero. Three packs of 12 at 24 become QTY 36 and PRICE 2, so QTY times PRICE stays
            // 72.
            sb.AppendLine("SELECT S.REG_DATE, D.QTY*(CASE WHEN D.PACKSIZE IS NULL OR D.PACKSIZE = 0 THEN 1 ELSE D.PACKSIZE END) QTY,");
            sb.AppendLine("D.PRICE/(CASE WHEN D.PACKSIZE IS NULL OR D.PACKSIZE = 0 THEN 1 ELSE D.PACKSIZE END) PRICE,");
            sb.AppendLine("D.TAXRATE,D.VAT,D.AMT,S.InvNo,I.NAME1,TaxNo, ");
            sb.AppendLine("S.CUSTOMER_CODE,C.LASTNAME");
            sb.AppendLine("FROM SAH S");
            sb.AppendLine("INNER JOIN SAD D ON D.HDATE=S.HDATE AND D.HNO=S.HNO");
            sb.AppendLine("INNER JOIN CUSTOMER C ON C.CUSTOMER_CODE=S.CUSTOMER_CODE");
            sb.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=D.ITEM_CODE");
            sb.AppendLine("WHERE S.HTYPE='23' AND S.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "' ");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND S.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(Vendor))
            {
                sb.AppendLine("AND S.CUSTOMER_CODE='" + Vendor.Replace("'", "''") + "'");
            }
            if (!string.IsNullOrEmpty(InvNo))
            {
                // InvNo is a prefix match: its quotes are doubled and % is appended after it.
                sb.AppendLine("AND S.InvNo LIKE '" + InvNo.Replace("'", "''") + "%'");
            }
            
            clsDBProcess.DBSelect(sb.ToString(), ds, true);
            return ds;
        }

        /// <summary>
        /// Returns one row of purchase totals over HTYPE '23' headers: NetAmount from AMT, VAT from
        /// VAT, and TotalAmount from MISU. Each column is NULL when nothing matches.
        /// </summary>
        public static DataTable REP_PurchaseTaxTotal(string From, string To)
        {
            var sb = new StringBuilder();

            sb.AppendLine("SELECT SUM(AMT) NetAmount,SUM(VAT) VAT,SUM(MISU) AS TotalAmount");
            sb.AppendLine("FROM SAH");
            sb.AppendLine("WHERE HTYPE='23' AND HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            DataTable dtData = new DataTable();
            clsDBProcess.DBSelect(sb.ToString(), dtData, true, true);
            return dtData;
        }

        /// <summary>
        /// Returns the same purchase lines as the second statement of REP_PurchaseTaxVendor, but
        /// without the vendor columns or the vendor filter. The inner join to CUSTOMER drops lines
        /// whose header has no matching customer row.
        /// </summary>
        public static DataTable REP_PurchaseTaxDetail(string From, string To, string InvNo = null)
        {
            var sb = new StringBuilder();

            sb.AppendLine("SELECT S.REG_DATE, D.QTY*(CASE WHEN D.PACKSIZE IS NULL OR D.PACKSIZE = 0 THEN 1 ELSE D.PACKSIZE END) QTY,");
            sb.AppendLine("D.PRICE/(CASE WHEN D.PACKSIZE IS NULL OR D.PACKSIZE = 0 THEN 1 ELSE D.PACKSIZE END) PRICE,D.TAXRATE,D.VAT,D.AMT,S.InvNo,I.NAME1,TaxNo ");
            sb.AppendLine("FROM SAH S ");
            sb.AppendLine("INNER JOIN SAD D ON D.HDATE=S.HDATE AND D.HNO=S.HNO ");
            sb.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=D.ITEM_CODE ");
            sb.AppendLine("INNER JOIN CUSTOMER C ON C.CUSTOMER_CODE=S.CUSTOMER_CODE");
            sb.AppendLine("WHERE S.HTYPE='23' AND S.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "' ");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND S.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvNo))
            {
                sb.AppendLine(" AND S.InvNo LIKE '" + InvNo.Replace("'", "''") + "%'");
            }
            DataTable dtData = new DataTable();

            clsDBProcess.DBSelect(sb.ToString(), dtData, true, true);
            return dtData;
        }
        /// <summary>
        /// Returns evaluation answers with question names and the customer's last name over the day
        /// range. FiledLang names the column to search, and Question is the text that column must
        /// start with.
        /// </summary>
        public static DataTable REP_CustomerEvaluation(string From, string To, string FiledLang = null, string Question = null)
        {
            var sb = new StringBuilder();

            sb.AppendLine("SELECT CE.REG_DATE,Answer,NAME,NAME2,C.LASTNAME FROM CUSTOMER_EVALUATION CE");
            sb.AppendLine("INNER JOIN QuestionsTbl Q ON Q.ID=CE.QuesID");
            // A NULL customer code on an evaluation is matched against the fixed code '10000000'
            // instead. When no customer row matches, LASTNAME is NULL.
            sb.AppendLine("LEFT JOIN CUSTOMER C ON C.CUSTOMER_CODE=CASE WHEN CE.CUSTOMER_CODE IS NULL THEN '10000000' ELSE CE.CUSTOMER_CODE END");
            // Style 112 renders REG_DATE as yyyymmdd, so it can be compared with the same day
            // strings the other reports use for HDATE.
            sb.AppendLine("WHERE CONVERT(varchar,CE.REG_DATE,112) BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "' ");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND CE.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // FiledLang is inserted into the text as a column identifier, so it is used only when
            // it holds nothing but letters, digits, underscores and dots. If it fails that check,
            // or Question is empty, the filter is dropped without an error. Question goes into an
            // N'' Unicode literal as a prefix, with its quotes doubled.
            if (!string.IsNullOrEmpty(Question) && Regex.IsMatch(FiledLang ?? string.Empty, @"^[A-Za-z0-9_\.]+$"))
            {
                sb.AppendLine(string.Format("AND {0} LIKE N'{1}%'", FiledLang, Question.Replace("'", "''")));
            }
            DataTable dtData = new DataTable();
            clsDBProcess.DBSelect(sb.ToString(), dtData, true, true);
            return dtData;
        }

        /// <summary>
        /// Lists cash-drawer log entries in the day range with POS name, open-type label, employee
        /// name and note, ordered by day and then registration time. The left joins keep entries
        /// whose POS or employee has no match, leaving those names NULL.
        /// </summary>
        public static DataTable REP_DrawerOpen(String From, String To)
        {
            var sb = new StringBuilder();

            sb.AppendLine("SELECT CONVERT(DATETIME, C.HDATE) HDATE, C.REG_DATE REGDATE, P.NAME NAME");
            // OPEN_TYPE 0 takes the @type0 label, and every other value, NULL included, takes
            // @type1. Both labels come from clsConfig.getmsg.
            sb.AppendLine(", CASE WHEN OPEN_TYPE = 0 THEN @type0 ELSE @type1 END TYPE");
            sb.AppendLine(", E.EMPLOYEE_NAME EMP, C.NOTE NOTE");
            sb.AppendLine("FROM CASHDRAW_LOG [C]");  
            sb.AppendLine("LEFT JOIN POS [P] ON C.POSID = P.POS_ID");  
            sb.AppendLine("LEFT JOIN VIEW_EMPLOYEE [E] ON C.REG_EMPCODE = E.EMPLOYEE_CODE");

            sb.AppendLine("WHERE HDATE BETWEEN @datefrom AND @dateto");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND C.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sb.AppendLine("ORDER BY HDATE, REGDATE");

            var cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@type0", SqlDbType.VarChar).Value = clsConfig.getmsg("1981");
            cmd.Parameters.AddWithValue("@type1", SqlDbType.VarChar).Value = clsConfig.getmsg("1984");

            cmd.CommandText = sb.ToString();

            DataTable dt = new DataTable();            
            clsDBProcess.DBSelect(cmd, dt, true);
            return dt;
        }

        /// <summary>
        /// Returns itemised sales: one row per item line with a non-zero quantity, carrying receipt
        /// number, seating name, size, unit format, and the receipt's header and payment amounts.
        /// With SubMenu false only lines with LNO 0 are kept; with true, all lines are kept. A
        /// given InvNo is a prefix on the receipt's second segment.
        /// </summary>
        public static DataTable REP_SalesDetail(string From, string To, Boolean SubMenu = false, string InvNo = null)
        {
            var sb = new StringBuilder();

            sb.AppendLine("SELECT A.REG_DATE");
            sb.AppendLine(", SUBSTRING(CHECK_LINK, 1, 8) + '-' + SUBSTRING(CHECK_LINK, 9, 5) AS RECEIPT_NUMBER");
            // NAME is 'Take Out' for BUSI_TYPE E, a getmsg label for R, and another getmsg label
            // for tab 1000 with C. Otherwise it is the TAB name, which is NULL when the left join
            // finds no tab.
            sb.AppendLine(string.Format(", CASE WHEN A.BUSI_TYPE = 'E' THEN 'Take Out' ELSE CASE WHEN A.BUSI_TYPE = 'R' THEN '{0}' WHEN A.TAB_CODE = '1000' AND A.BUSI_TYPE = 'C' THEN '{1}' ELSE B.NAME END END AS NAME", clsConfig.getmsg("1137"),clsConfig.getmsg("1136"))); //  CONDITION TO SHOW ROOM SERVICE NAME COLUMN
            // Header columns such as AMT, TAX and the payment amounts repeat on every item row of
            // a receipt, so summing them across rows counts each receipt once per item line.
            sb.AppendLine(", PERSON, NAME1 MENU, D.SizeName, D.QTY, SPRICE, MAMT, AMT, DC_AMT ");
            sb.AppendLine(", ROUND(TAX1+TAX2+TAX3+SURCHARGE_TAX+DEL_CHARGE_TAX, @round) AS TAX ");
            sb.AppendLine(", ROUND(TIP_AMT, @round) AS TIP_AMT, ROUND(SURCHARGE, @round) AS SURCHARGE");
            sb.AppendLine(", ROUND(DEL_CHARGE, @round) AS DEL_CHARGE, ROUND(TAMT, @round) AS TAMT");
            // The payment columns come from the left-joined VIEW_SALE_ACSUM and are NULL for a
            // sale with no row there.
            sb.AppendLine(", CASHAMT, CARDAMT, CHECKAMT, GIFTAMT, HOUSEACCOUNTAMT");
            sb.AppendLine(", POINTAMT, OTHERTAMT, QtyFormat");
            sb.AppendLine("FROM SALE_H A");
            sb.AppendLine("LEFT OUTER JOIN TAB B");
            sb.AppendLine("ON A.TAB_CODE = B.TAB_CODE");
            sb.AppendLine("LEFT OUTER JOIN VIEW_SALE_ACSUM C");
            sb.AppendLine("ON A.HDATE = C.HDATE AND A.HNO = C.HNO");
            sb.AppendLine("JOIN (");
            sb.AppendLine("SELECT HDATE, HNO, LNO, A.ITEM_CODE, (CASE WHEN A.ITEM_CODE = A.ITEM_SUBMENU THEN NAME1 ELSE '  - ' + NAME1 END) AS NAME1");
            sb.AppendLine(",SUM(A.QTY) QTY, SPRICE, SUM((A.QTY))*SPRICE MAMT,BD.[NAME] SizeName,BF.FILED2 AS QtyFormat");
            sb.AppendLine("FROM SALE_D A ");
            sb.AppendLine("LEFT OUTER JOIN ITEM B ON A.ITEM_SUBMENU = B.ITEM_CODE");
            // Size and unit-format names join BAS_D on its header code concatenated with the
            // detail code as text, so header AB with detail 3 matches the value AB3.
            sb.AppendLine("LEFT JOIN BAS_D BD ON BD.BASH_CODE+CONVERT(varchar,BD.BASD_CODE)=A.ItemSize");
            sb.AppendLine("LEFT JOIN BAS_D BF ON BF.BASH_CODE+CONVERT(varchar,BF.BASD_CODE)=B.UNIT");
            // The LNO 0 restriction applies inside D, before the quantities are grouped.
            if (!SubMenu)
            {
                sb.AppendLine("WHERE LNO = 0");
            }
            sb.AppendLine("GROUP BY HDATE, HNO, LNO, A.ITEM_CODE, NAME1, SPRICE, A.ITEM_SUBMENU,BD.[NAME],BF.FILED2,SPRICE");            
            sb.AppendLine("HAVING SUM(A.QTY) <> 0");
            sb.AppendLine(") D");
            sb.AppendLine("ON A.HDATE = D.HDATE AND A.HNO = D.HNO");
            sb.AppendLine("WHERE A.HDATE BETWEEN @datefrom AND @dateto");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvNo))
            {
                sb.AppendLine("AND SUBSTRING(CHECK_LINK, 9, 5) LIKE @invno + '%'");
            }
            // Rows sort by receipt number first, which keeps rows with the same receipt number
            // together, then by day, line number and tab name.
            sb.AppendLine("ORDER BY RECEIPT_NUMBER, A.HDATE, D.LNO, B.NAME");

            var cmd = new SqlCommand();

            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            // @round uses the same FM101 lookup as REP_SalesTaxDetail, and it too throws if the
            // value is not numeric.
            cmd.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            if (!string.IsNullOrEmpty(InvNo))
            {
                cmd.Parameters.AddWithValue("@invno", SqlDbType.VarChar).Value = InvNo;
            }
            cmd.CommandText = sb.ToString();

            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(cmd, dt, true);
            return dt;
        }
    }
}
