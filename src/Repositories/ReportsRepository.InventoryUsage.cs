/*
 * Builds and runs three T-SQL reports over sales lines: sales by account category, inventory usage
 * per receipt, and inventory usage summed per inventory item. Each method builds its SQL text in a
 * StringBuilder and filters the sale day by yyyyMMdd strings taken from ReportDateTime. A
 * minute-precision REG_DATE range is added only when both From and To are longer than 10
 * characters. The inventory reports link IV_SALE rows back to SALE_H and SALE_D through SH_LINK,
 * and they price usage from the SAD row of type '23' with the highest HDATE+HNO for the item, else
 * from ITEM.COST. Results come back through clsDBProcess.DBSelect as a DataSet or a DataTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using ZENMETOR.Util;

namespace POPsAPI.Repositories
{
    public partial class ReportsRepository
    {


        /// <summary>
        /// Sales grouped by account category, with detail rows and category totals.
        /// </summary>
        /// <returns><see cref="DataSet"/></returns>
        public static DataSet REP_SalesByAccountType(string From, string To)
        {
            // Two SELECTs are appended into one batch. The first gives one row per account
            // category, item name, unit price and unit; the second gives one total row per
            // category. The returned DataSet therefore holds the detail table first and the
            // category totals second.
            StringBuilder sb = new StringBuilder();
            // Sale lines whose item has no matching ACCOUNT row fall under the @name text, so the
            // left joins keep them listed under that name instead of a NULL category.
            sb.AppendLine("SELECT ISNULL(C.NAME, @name) AS 'Category' , B.ACCOUNT_CODE AS 'Category_Code', B.NAME1 AS NAME,");
            sb.AppendLine("SUM(A.QTY) AS QTY,  A.SPRICE AS Price, SUM(A.QTY * A.SPRICE) AS Total,");
            // [%] is the group's sales value divided by the value of all LNO=0 lines in the day
            // range, times 100; for example, 250 out of 1000 gives 25. The CASE turns a zero grand
            // total into NULL, so the division returns NULL instead of raising a divide-by-zero
            // error.
            sb.AppendLine("( SUM(A.QTY * A.SPRICE) /");
            sb.AppendLine("(SELECT CASE WHEN SUM(QTY * SPRICE) <> 0 THEN SUM(QTY * SPRICE) ELSE NULL END");
            sb.AppendLine("FROM SALE_D WHERE HDATE BETWEEN @datefrom AND @dateto AND LNO=0)");
            // UnitCode is characters 3 to 5 of ITEM.UNIT.
            sb.AppendLine("* 100) AS [%], SUBSTRING(B.UNIT,3,3) UnitCode");

            sb.AppendLine(" FROM SALE_D A");
            sb.AppendLine(" LEFT JOIN ITEM B ON  A.ITEM_CODE = B.ITEM_CODE");
            sb.AppendLine(" LEFT JOIN ACCOUNT C ON B.ACCOUNT_CODE = C.ACCOUNT_CODE");
            sb.AppendLine(" WHERE A.HDATE BETWEEN @datefrom AND @dateto");
            // The REG_DATE range is added only when both strings are longer than 10 characters. If
            // either one is 10 characters or shorter, only the whole-day HDATE range filters the
            // rows.
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // LNO = 0 keeps only lines with line number zero, the same filter the percentage
            // subquery uses.
            sb.AppendLine(" AND A.LNO = 0");
            sb.AppendLine(" GROUP BY B.ACCOUNT_CODE, C.NAME, B.NAME1 , A.SPRICE, B.UNIT");
            // Groups whose quantities net to zero are left out, for example +2 and -2 of the same
            // item at the same price.
            sb.AppendLine(" HAVING SUM(A.QTY) <> 0");
            sb.AppendLine(" ORDER BY CATEGORY_CODE, Category, B.NAME1");

            sb.AppendLine("");

            // Uses the same joins and filters as the detail query but groups only by category.
            // NAME is blank and Price is 0, so the totals table has the detail table's columns
            // apart from UnitCode.
            sb.AppendLine("SELECT ISNULL(C.NAME, @name) AS 'Category' , B.ACCOUNT_CODE AS 'Category_Code', '' AS NAME,");
            sb.AppendLine("SUM(A.QTY) AS QTY,  0 AS Price, SUM(A.QTY * A.SPRICE) AS Total,");
            sb.AppendLine("( SUM(A.QTY * A.SPRICE) /");
            sb.AppendLine("(SELECT CASE WHEN SUM(QTY * SPRICE) <> 0 THEN SUM(QTY * SPRICE) ELSE NULL END");
            sb.AppendLine("FROM SALE_D WHERE HDATE BETWEEN @datefrom AND @dateto AND LNO=0)");
            sb.AppendLine("* 100) AS [%]");
            sb.AppendLine("FROM SALE_D A");
            sb.AppendLine("LEFT JOIN ITEM B ON  A.ITEM_CODE = B.ITEM_CODE");
            sb.AppendLine("LEFT JOIN ACCOUNT C ON B.ACCOUNT_CODE = C.ACCOUNT_CODE");
            sb.AppendLine("WHERE A.HDATE BETWEEN @datefrom AND @dateto");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sb.AppendLine("AND A.LNO = 0");
            sb.AppendLine("GROUP BY B.ACCOUNT_CODE, C.NAME");
            sb.AppendLine("HAVING SUM(A.QTY) <> 0");
            sb.AppendLine("ORDER BY CATEGORY_CODE, Category");





            var parameters = new SqlCommand();
            // The message text from clsConfig.getmsg becomes the category name for unmatched
            // accounts. The two date parameters are yyyyMMdd strings compared against HDATE,
            // inclusive at both ends.
            parameters.Parameters.AddWithValue("@name", SqlDbType.VarChar).Value = clsConfig.getmsg("1851");
            parameters.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            parameters.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            parameters.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));

            parameters.CommandText = sb.ToString();



            var ds = new DataSet();
            // DBSelect fills the DataSet with one table per SELECT in the batch.
            clsDBProcess.DBSelect(parameters, ds, true);
            return ds;
        }


        /// <summary>
        /// Returns inventory consumption per receipt line for a day range, optionally limited to
        /// one inventory category code. The batch yields two tables: the categories that have
        /// matching usage, and the detail rows read back from a #Result temp table.
        /// </summary>
        public static DataSet REP_InvUsage(string From, string To, string InvCategory = null)
        {
            DataSet ds = new DataSet();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT IC.CATEGORY_CODE InvCategoryCode,IC.CATEGORY_NAME InvCategoryName");
            sb.AppendLine("FROM IV_SALE IV");
            // SH_LINK holds HDATE followed by HNO. Characters 1 to 8 match SD.HDATE and characters
            // 9 to 12 match SD.HNO, while SNO and LNO pick the sale line.
            sb.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE+SH.HNO=IV.SH_LINK");
            sb.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SUBSTRING(IV.SH_LINK, 1, 8) AND SD.HNO=SUBSTRING(IV.SH_LINK,9,4) AND SD.SNO=IV.SNO AND SD.LNO=IV.LNO");
            sb.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=SD.ITEM_SUBMENU");
            sb.AppendLine("INNER JOIN ITEM INV ON INV.ITEM_CODE=IV.ITEM_CODE");
            sb.AppendLine("INNER JOIN ITEM_CATEGORY IC ON IC.CATEGORY_CODE=INV.CATEGORY_CODE");
            // Item code '999999' is excluded in every query in this method and the next. The HDATE
            // bounds are written into the text as yyyyMMdd literals.
            sb.AppendLine($"WHERE IV.ITEM_CODE!='999999' AND SD.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvCategory))
            {
                // Single quotes in the category code are doubled so the value stays one SQL string
                // literal.
                sb.AppendLine($"AND IC.CATEGORY_CODE='{InvCategory.Replace("'", "''")}'");
            }
            // This first table has no IVTYPE filter, so it lists each category that has usage rows
            // of any type.
            sb.AppendLine("GROUP BY IC.CATEGORY_CODE,IC.CATEGORY_NAME");


            sb.AppendLine();
            // SELECT ... INTO placed before UNION ALL creates #Result from the combined rows of
            // both SELECTs and returns no result set of its own. RECEIPT_NUMBER joins the first 8
            // and the next 5 characters of CHECK_LINK with a dash.
            sb.AppendLine("SELECT CONVERT(DATETIME,SD.HDATE) HDATE,SUBSTRING(SH.CHECK_LINK, 1, 8) + '-' + SUBSTRING(SH.CHECK_LINK, 9, 5) AS RECEIPT_NUMBER,");
            sb.AppendLine("I.ITEM_CODE ItemCode,I.NAME1 ItemName,IC.CATEGORY_CODE InvCategoryCode,IC.CATEGORY_NAME InvCategoryName,IV.ITEM_CODE InvCode,INV.NAME1 InvItem,SUM(SD.QTY) ItemQty,ISNULL(ABS(SUM(IV.QTY)),0) InvQty,SD.SPRICE,");
            // When a type '23' SAD row exists, Cost is the per-unit price PRICE/PACKSIZE times the
            // recipe conversion (1 when no recipe row matches) times the quantity sold. For
            // example, PRICE 120, PACKSIZE 12, IVCONVERT 2 and QTY 3 give 10 × 6 = 60. Without
            // such a row, Cost is ITEM.COST times the quantity sold.
            sb.AppendLine("CASE WHEN PD.PRICE IS NOT NULL THEN (PD.PRICE / PD.PACKSIZE) * (ISNULL(IR.IVCONVERT,1)*SUM(SD.QTY)) ELSE INV.COST * SUM(SD.QTY) END Cost");
            sb.AppendLine("INTO #Result FROM IV_SALE IV");
            sb.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE+SH.HNO=IV.SH_LINK");
            sb.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SUBSTRING(IV.SH_LINK, 1, 8) AND SD.HNO=SUBSTRING(IV.SH_LINK,9,4) AND SD.SNO=IV.SNO AND SD.LNO=IV.LNO");
            // The recipe row must match the sold menu item, its size (a NULL size is compared as
            // an empty string) and the inventory item.
            sb.AppendLine("LEFT JOIN ITEM_RECIPE IR ON IR.RECIPE_CODE=SD.ITEM_SUBMENU AND IR.ItemSize=ISNULL(SD.ItemSize,'') AND IR.ITEM_CODE=IV.ITEM_CODE");
            // The subquery picks the type '23' SAD row with the largest HDATE+HNO string for this
            // inventory item, so at most that row's HDATE and HNO qualify.
            sb.AppendLine("LEFT JOIN SAD PD ON PD.ITEM_CODE=IV.ITEM_CODE AND PD.HTYPE='23' AND PD.HDATE+PD.HNO=(SELECT MAX(HDATE+HNO) FROM SAD WHERE ITEM_CODE=IV.ITEM_CODE AND HTYPE='23')");
            sb.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=SD.ITEM_SUBMENU");
            sb.AppendLine("INNER JOIN ITEM INV ON INV.ITEM_CODE=IV.ITEM_CODE");
            sb.AppendLine("INNER JOIN ITEM_CATEGORY IC ON IC.CATEGORY_CODE=INV.CATEGORY_CODE");
            // This branch takes IVTYPE 'R' rows and reports the sold menu item from
            // SD.ITEM_SUBMENU as ItemCode.
            sb.AppendLine($"WHERE IV.ITEM_CODE!='999999' AND SD.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}' AND IV.IVTYPE='R'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvCategory))
            {
                sb.AppendLine($"AND IC.CATEGORY_CODE='{InvCategory.Replace("'", "''")}'");
            }
            sb.AppendLine("GROUP BY SD.HDATE,SH.CHECK_LINK,I.ITEM_CODE,I.NAME1,IC.CATEGORY_CODE,IC.CATEGORY_NAME,IV.ITEM_CODE,INV.NAME1,SD.SPRICE,");
            sb.AppendLine("PD.PRICE, PD.PACKSIZE, IR.IVCONVERT,INV.COST");


            sb.AppendLine("UNION ALL");
            sb.AppendLine("SELECT CONVERT(DATETIME,SD.HDATE) HDATE,SUBSTRING(SH.CHECK_LINK, 1, 8) + '-' + SUBSTRING(SH.CHECK_LINK, 9, 5) AS RECEIPT_NUMBER,");
            // For IVTYPE 'I' rows, ItemCode and ItemName are the inventory item itself and SPRICE
            // is summed. InvQty adds the absolute value of each row.
            sb.AppendLine("INV.ITEM_CODE ItemCode,INV.NAME1 ItemName,IC.CATEGORY_CODE InvCategoryCode,IC.CATEGORY_NAME InvCategoryName,IV.ITEM_CODE InvCode,INV.NAME1 InvItem,SUM(SD.QTY) ItemQty,ISNULL(SUM(ABS(IV.QTY)),0) InvQty,SUM(SD.SPRICE) SPRICE,");
            // No recipe conversion applies here, so the per-unit price is multiplied by the
            // quantity sold alone.
            sb.AppendLine("CASE WHEN PD.PRICE IS NOT NULL THEN (PD.PRICE / PD.PACKSIZE) * SUM(SD.QTY) ELSE INV.COST * SUM(SD.QTY) END Cost");
            sb.AppendLine("FROM IV_SALE IV");
            sb.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE+SH.HNO=IV.SH_LINK");
            sb.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SUBSTRING(IV.SH_LINK, 1, 8) AND SD.HNO=SUBSTRING(IV.SH_LINK,9,4) AND SD.SNO=IV.SNO AND SD.LNO=IV.LNO");
            sb.AppendLine("LEFT JOIN SAD PD ON PD.ITEM_CODE=IV.ITEM_CODE AND PD.HTYPE='23' AND PD.HDATE+PD.HNO=(SELECT MAX(HDATE+HNO) FROM SAD WHERE ITEM_CODE=IV.ITEM_CODE AND HTYPE='23')");
            sb.AppendLine("INNER JOIN ITEM INV ON INV.ITEM_CODE=IV.ITEM_CODE");
            sb.AppendLine("INNER JOIN ITEM_CATEGORY IC ON IC.CATEGORY_CODE=INV.CATEGORY_CODE");
            sb.AppendLine($"WHERE IV.ITEM_CODE!='999999' AND SD.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}' AND IV.IVTYPE='I'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvCategory))
            {
                sb.AppendLine($"AND IC.CATEGORY_CODE='{InvCategory.Replace("'", "''")}'");
            }
            sb.AppendLine("GROUP BY SD.HDATE,SH.CHECK_LINK,INV.ITEM_CODE,INV.NAME1,IC.CATEGORY_CODE,IC.CATEGORY_NAME,IV.ITEM_CODE,INV.NAME1,SD.SPRICE,");
            sb.AppendLine("PD.PRICE, PD.PACKSIZE,INV.COST");


            sb.AppendLine();
            // Grouping by every column collapses rows that are identical in all columns, which
            // UNION ALL had kept. This result is the second table of the DataSet.
            sb.AppendLine("SELECT HDATE,RECEIPT_NUMBER,ItemCode,ItemName,InvCategoryCode,InvCategoryName,InvCode,InvItem,ItemQty,InvQty,SPRICE,Cost");
            sb.AppendLine("FROM #Result");
            sb.AppendLine("GROUP BY HDATE,RECEIPT_NUMBER,ItemCode,ItemName,InvCategoryCode,InvCategoryName,InvCode,InvItem,ItemQty,InvQty,SPRICE,Cost");


            // Uses the overload that takes plain SQL text, because every value is already written
            // into the string.
            clsDBProcess.DBSelect(sb.ToString(), ds, true);
            return ds;
        }


        /// <summary>
        /// Returns one DataTable of inventory usage per category and inventory item. It is built
        /// from three SELECTs for IVTYPE 'R', 'I' and 'M' rows joined with UNION, so rows identical
        /// in every column appear once. An item used through more than one type gets one row per
        /// type unless those rows are identical.
        /// </summary>
        public static DataTable REP_InvUsageSummary(string From, string To, string InvCategory = null)
        {
            DataTable dt = new DataTable();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT IC.CATEGORY_CODE InvCategoryCode,IC.CATEGORY_NAME InvCategoryName,IV.ITEM_CODE InvCode,INV.NAME1 InvItem,ISNULL(ABS(SUM(IV.QTY)),0) InvQty,SUM(SD.SPRICE) SPRICE,");
            // Here the per-unit price times the converted quantity is computed per sale line
            // inside SUM. PD.PRICE is in the GROUP BY because the CASE tests it outside the
            // aggregate.
            sb.AppendLine("CASE WHEN PD.PRICE IS NOT NULL THEN SUM((PD.PRICE / PD.PACKSIZE) * (ISNULL(IR.IVCONVERT,1)*SD.QTY)) ELSE SUM(INV.COST * SD.QTY) END Cost");
            sb.AppendLine("FROM IV_SALE IV");
            sb.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE+SH.HNO=IV.SH_LINK");
            sb.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SUBSTRING(IV.SH_LINK, 1, 8) AND SD.HNO=SUBSTRING(IV.SH_LINK,9,4) AND SD.SNO=IV.SNO AND SD.LNO=IV.LNO");
            sb.AppendLine("LEFT JOIN ITEM_RECIPE IR ON IR.RECIPE_CODE=SD.ITEM_SUBMENU AND IR.ItemSize=ISNULL(SD.ItemSize,'') AND IR.ITEM_CODE=IV.ITEM_CODE");
            sb.AppendLine("LEFT JOIN SAD PD ON PD.ITEM_CODE=IV.ITEM_CODE AND PD.HTYPE='23' AND PD.HDATE+PD.HNO=(SELECT MAX(HDATE+HNO) FROM SAD WHERE ITEM_CODE=IV.ITEM_CODE AND HTYPE='23')");
            sb.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=SD.ITEM_SUBMENU");
            sb.AppendLine("INNER JOIN ITEM INV ON INV.ITEM_CODE=IV.ITEM_CODE");
            sb.AppendLine("INNER JOIN ITEM_CATEGORY IC ON IC.CATEGORY_CODE=INV.CATEGORY_CODE");
            sb.AppendLine($"WHERE IV.ITEM_CODE!='999999' AND SD.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}' AND IV.IVTYPE='R'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvCategory))
            {
                sb.AppendLine($"AND IC.CATEGORY_CODE='{InvCategory.Replace("'", "''")}'");
            }
            sb.AppendLine("GROUP BY IC.CATEGORY_CODE,IC.CATEGORY_NAME,IV.ITEM_CODE,INV.NAME1,PD.PRICE");
            sb.AppendLine("UNION");
            sb.AppendLine("SELECT IC.CATEGORY_CODE InvCategoryCode,IC.CATEGORY_NAME InvCategoryName,IV.ITEM_CODE InvCode,INV.NAME1 InvItem,ISNULL(ABS(SUM(IV.QTY)),0) InvQty, SUM(SD.SPRICE) SPRICE,");
            // The 'I' branch multiplies by the quantity sold without a recipe conversion.
            sb.AppendLine("CASE WHEN PD.PRICE IS NOT NULL THEN SUM((PD.PRICE / PD.PACKSIZE) * SD.QTY) ELSE SUM(INV.COST * SD.QTY) END Cost");
            sb.AppendLine("FROM IV_SALE IV");
            sb.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE+SH.HNO=IV.SH_LINK");
            sb.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SUBSTRING(IV.SH_LINK, 1, 8) AND SD.HNO=SUBSTRING(IV.SH_LINK,9,4) AND SD.SNO=IV.SNO AND SD.LNO=IV.LNO");
            sb.AppendLine("LEFT JOIN SAD PD ON PD.ITEM_CODE=IV.ITEM_CODE AND PD.HTYPE='23' AND PD.HDATE+PD.HNO=(SELECT MAX(HDATE+HNO) FROM SAD WHERE ITEM_CODE=IV.ITEM_CODE AND HTYPE='23')");
            sb.AppendLine("INNER JOIN ITEM INV ON INV.ITEM_CODE=IV.ITEM_CODE");
            sb.AppendLine("INNER JOIN ITEM_CATEGORY IC ON IC.CATEGORY_CODE=INV.CATEGORY_CODE");
            sb.AppendLine($"WHERE IV.ITEM_CODE!='999999' AND SD.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}' AND IV.IVTYPE='I'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvCategory))
            {
                sb.AppendLine($"AND IC.CATEGORY_CODE='{InvCategory.Replace("'", "''")}'");
            }
            sb.AppendLine("GROUP BY IC.CATEGORY_CODE,IC.CATEGORY_NAME,IV.ITEM_CODE,INV.NAME1,PD.PRICE");
            sb.AppendLine();
            sb.AppendLine("UNION");
            // For 'M' rows, SPRICE is the sum of SALE_M.MPRICE. The quantity is converted by the
            // item's ITEM_MODIFIER_ADDITIONAL factor when one exists, else by the
            // MODIFIER_ENTITY_ADDITIONAL factor; for example, a factor of 2 with QTY 3 counts 6
            // units.
            sb.AppendLine("SELECT IC.CATEGORY_CODE InvCategoryCode,IC.CATEGORY_NAME InvCategoryName,IV.ITEM_CODE InvCode,INV.NAME1 InvItem,ISNULL(ABS(SUM(IV.QTY)),0) InvQty, SUM(SM.MPRICE) SPRICE,");
            sb.AppendLine("CASE WHEN PD.PRICE IS NOT NULL THEN SUM((PD.PRICE / PD.PACKSIZE) * (CASE WHEN IA.IVCONVERT IS NULL THEN E.IVCONVERT*SD.QTY ELSE IA.IVCONVERT*SD.QTY END)) ELSE SUM(INV.COST * (CASE WHEN IA.IVCONVERT IS NULL THEN E.IVCONVERT*SD.QTY ELSE IA.IVCONVERT*SD.QTY END)) END Cost");
            sb.AppendLine("FROM IV_SALE IV");
            sb.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE+SH.HNO=IV.SH_LINK");
            sb.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SUBSTRING(IV.SH_LINK, 1, 8) AND SD.HNO=SUBSTRING(IV.SH_LINK,9,4) AND SD.SNO=IV.SNO AND SD.LNO=IV.LNO");
            // The SALE_M row is matched on the same date, HNO, SNO and LNO, plus TNO.
            sb.AppendLine("INNER JOIN SALE_M SM ON SM.HDATE=SUBSTRING(IV.SH_LINK, 1, 8) AND SM.HNO=SUBSTRING(IV.SH_LINK,9,4) AND SM.SNO=IV.SNO AND SM.LNO=IV.LNO AND SM.TNO=IV.TNO");
            sb.AppendLine("LEFT JOIN SAD PD ON PD.ITEM_CODE=IV.ITEM_CODE AND PD.HTYPE='23' AND PD.HDATE+PD.HNO=(SELECT MAX(HDATE+HNO) FROM SAD WHERE ITEM_CODE=IV.ITEM_CODE AND HTYPE='23')");
            sb.AppendLine("INNER JOIN ITEM INV ON INV.ITEM_CODE=IV.ITEM_CODE");
            sb.AppendLine("INNER JOIN ITEM_CATEGORY IC ON IC.CATEGORY_CODE=INV.CATEGORY_CODE");
            sb.AppendLine("LEFT JOIN ITEM_MODIFIER_ADDITIONAL IA ON IA.ITEM_CODE=IV.ITEM_CODE AND IA.MODIFIER_HCODE=SM.MODIFIER_HCODE AND IA.MODIFIER_ECODE=SM.MODIFIER_ECODE AND IA.ADDITIONAL_CODE=SM.ADDITIONAL_CODE");
            // This is an inner join, so 'M' rows whose modifier and additional codes have no
            // MODIFIER_ENTITY_ADDITIONAL row are left out, even when an item-specific factor
            // exists.
            sb.AppendLine("INNER JOIN MODIFIER_ENTITY_ADDITIONAL E ON E.MODIFIER_HCODE=SM.MODIFIER_HCODE AND E.MODIFIER_ECODE=SM.MODIFIER_ECODE AND E.ADDITIONAL_CODE=SM.ADDITIONAL_CODE");
            sb.AppendLine($"WHERE IV.ITEM_CODE!='999999' AND SD.HDATE BETWEEN '{ReportDateTime(From).ToString("yyyyMMdd")}' AND '{ReportDateTime(To).ToString("yyyyMMdd")}' AND IV.IVTYPE='M'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvCategory))
            {
                sb.AppendLine($"AND IC.CATEGORY_CODE='{InvCategory.Replace("'", "''")}'");
            }
            sb.AppendLine("GROUP BY IC.CATEGORY_CODE,IC.CATEGORY_NAME,IV.ITEM_CODE,INV.NAME1,PD.PRICE");


            // The three unioned SELECTs form one result set, read into the single DataTable that
            // is returned.
            clsDBProcess.DBSelect(sb.ToString(), dt, true, true);
            return dt;
        }


    }
}
