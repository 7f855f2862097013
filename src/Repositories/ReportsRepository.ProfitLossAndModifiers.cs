/*
 * Builds report queries for profit and loss on inventory, modifier usage, promotions, automatic
 * purchase orders and inventory adjustments, each as one SQL batch run through
 * clsDBProcess.DBSelect. Every method turns its From and To strings into dates with
 * ReportDateTime, filters on the yyyyMMdd day range of HDATE, and adds a minute-precise REG_DATE
 * window when both strings are longer than ten characters. The methods that return a DataSet send
 * several SELECT statements in one batch. Some first fill a #Checks temporary table that later
 * statements in the same batch read, so the statements must stay in this order within one call.
 * The methods share no state beyond the batch text they build.
 */
using System;
using System.Text;
using System.Dynamic;
using System.Web;
using System.Data;


using ZENMETOR.Util;



namespace POPsAPI.Repositories{
    public partial class ReportsRepository{

        /// <summary>
        /// Sends one batch that yields three result sets, in this order: the distinct formatted
        /// check links in #Checks, the cost and price rows per check and inventory item, and the
        /// billed price of every line on those checks.
        /// </summary>
        public static DataSet REP_ProfitLossInventory(string From,string To)
        {
            StringBuilder sbSql = new StringBuilder();

            // Check links are shown as the first eight characters, a dash, then five characters
            // from position nine. For example, a link ABCDEFGH12345 becomes ABCDEFGH-12345.
            // #Checks stores this formatted text, so later lookups must format SH.CHECK_LINK the
            // same way to match it.
            sbSql.AppendLine("SELECT SUBSTRING(SH.CHECK_LINK, 1, 8) + '-' + SUBSTRING(SH.CHECK_LINK, 9, 5) AS CHECK_LINK");
            sbSql.AppendLine("INTO #Checks FROM SALE_D SD");
            // A recipe row matches only when its ItemSize equals the sold size, and a NULL sold
            // size is compared as an empty string. Rows with IVCONVERT of zero or less are dropped
            // by the WHERE clause.
            sbSql.AppendLine("INNER JOIN ITEM_RECIPE IR ON IR.RECIPE_CODE=SD.ITEM_SUBMENU AND IR.ItemSize=CASE WHEN SD.ItemSize IS NOT NULL THEN SD.ItemSize ELSE '' END");
            // Joins at most the single SAD row of type '23' for the item whose HDATE+HNO is the
            // greatest. When the item has no such row, the PD columns are NULL.
            sbSql.AppendLine("LEFT JOIN SAD PD ON PD.ITEM_CODE=IR.ITEM_CODE AND PD.HTYPE='23' AND PD.HDATE+PD.HNO=(SELECT MAX(HDATE+HNO) FROM SAD WHERE ITEM_CODE=IR.ITEM_CODE AND HTYPE='23')");
            sbSql.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=IR.ITEM_CODE");
            sbSql.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE=SD.HDATE AND SH.HNO=SD.HNO");
            sbSql.AppendLine("WHERE SD.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd")+ "' AND IR.IVCONVERT>0");
            // The day range alone covers whole days. Only when both inputs are longer than ten
            // characters is this REG_DATE window added, which narrows the result to the minute.
            if (From.Length>10 && To.Length>10)
            {
                sbSql.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'"+ ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sbSql.AppendLine("GROUP BY SH.CHECK_LINK");
            // UNION removes duplicates, so a check reached through both recipe ingredients and
            // directly sold items appears once in #Checks. The INTO in the first SELECT receives
            // the combined rows.
            sbSql.AppendLine("UNION");
            sbSql.AppendLine("SELECT SUBSTRING(SH.CHECK_LINK, 1, 8) + '-' + SUBSTRING(SH.CHECK_LINK, 9, 5) AS CHECK_LINK");
            sbSql.AppendLine("FROM SALE_D SD");
            sbSql.AppendLine("LEFT JOIN SAD PD ON PD.ITEM_CODE=SD.ITEM_SUBMENU AND PD.HTYPE='23' AND PD.HDATE+PD.HNO=(SELECT MAX(HDATE+HNO) FROM SAD WHERE ITEM_CODE=SD.ITEM_SUBMENU AND HTYPE='23')");
            // ITEM is joined on PD.ITEM_CODE, so this branch keeps only sold items that have a
            // type '23' SAD row and whose ITEMTYPE is 2.
            sbSql.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=PD.ITEM_CODE");
            sbSql.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE=SD.HDATE AND SH.HNO=SD.HNO");
            sbSql.AppendLine("WHERE SD.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd")+"' AND SD.QTY>0 AND I.ITEMTYPE=2");
            if (From.Length>10 && To.Length>10)
            {
                sbSql.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sbSql.AppendLine("GROUP BY SH.CHECK_LINK");
            sbSql.AppendLine();
            sbSql.AppendLine("SELECT * FROM #Checks");
            sbSql.AppendLine();
            // The first branch costs recipe ingredients. InvUsedQty is IVCONVERT times quantity
            // sold, and the unit cost is PRICE divided by PACKSIZE. For example, a price of 12
            // with a pack size of 6 gives a unit cost of 2. With IVCONVERT 0.5 and 4 sold, the
            // used quantity is 2 and TotalCost is 4.
            sbSql.AppendLine("SELECT SD.HDATE,SUBSTRING(SH.CHECK_LINK, 1, 8) + '-' + SUBSTRING(SH.CHECK_LINK, 9, 5) AS CHECK_LINK,I.ITEM_CODE InvCode,I.NAME1 InvName,M.NAME1 MenuName,PD.PRICE / PD.PACKSIZE ItemCost,SUM(IR.IVCONVERT*SD.QTY) InvUsedQty,");
            // Without a type '23' SAD row, the cost falls back to I.COST times the summed quantity
            // sold, and IVCONVERT is not applied.
            sbSql.AppendLine("CASE WHEN PD.PRICE IS NOT NULL THEN SUM((PD.PRICE / PD.PACKSIZE) * (IR.IVCONVERT*SD.QTY)) ELSE I.COST * SUM(SD.QTY) END TotalCost,");
            sbSql.AppendLine("SUM(SD.SPRICE * SD.QTY) ItemPrice");
            sbSql.AppendLine("FROM SALE_D SD");
            sbSql.AppendLine("INNER JOIN ITEM_RECIPE IR ON IR.RECIPE_CODE=SD.ITEM_SUBMENU AND IR.ItemSize=CASE WHEN SD.ItemSize IS NOT NULL THEN SD.ItemSize ELSE '' END");
            sbSql.AppendLine("LEFT JOIN SAD PD ON PD.ITEM_CODE=IR.ITEM_CODE AND PD.HTYPE='23' AND PD.HDATE+PD.HNO=(SELECT MAX(HDATE+HNO) FROM SAD WHERE ITEM_CODE=IR.ITEM_CODE AND HTYPE='23')");
            sbSql.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=IR.ITEM_CODE");
            sbSql.AppendLine("INNER JOIN ITEM M ON M.ITEM_CODE=SD.ITEM_SUBMENU");
            sbSql.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE=SD.HDATE AND SH.HNO=SD.HNO");
            sbSql.AppendLine("WHERE SD.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "'" + " AND IR.IVCONVERT>0");
            if (From.Length>10 && To.Length>10)
            {
                sbSql.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // PD.PRICE, PD.PACKSIZE and I.COST are grouping columns, so the CASE can refer to them
            // outside an aggregate.
            sbSql.AppendLine("GROUP BY SD.HDATE,I.ITEM_CODE,I.NAME1,PD.PRICE,PD.PACKSIZE,SH.CHECK_LINK,M.NAME1,I.COST");
            sbSql.AppendLine();
            sbSql.AppendLine("UNION");
            sbSql.AppendLine();
            // The second branch costs items sold directly, with one unit of inventory per unit
            // sold.
            sbSql.AppendLine("SELECT SD.HDATE,SUBSTRING(SH.CHECK_LINK, 1, 8) + '-' + SUBSTRING(SH.CHECK_LINK, 9, 5) AS CHECK_LINK,I.ITEM_CODE InvCode,I.NAME1 InvName,M.NAME1 MenuName,PD.PRICE / PD.PACKSIZE ItemCost,SUM(SD.QTY) InvUsedQty,");
            sbSql.AppendLine("CASE WHEN PD.PRICE IS NOT NULL THEN SUM((PD.PRICE / PD.PACKSIZE) * (SD.QTY)) ELSE I.COST * SUM(SD.QTY) END TotalCost,");
            sbSql.AppendLine("SUM(SD.SPRICE * SD.QTY) ItemPrice");
            sbSql.AppendLine("FROM SALE_D SD");
            sbSql.AppendLine("LEFT JOIN SAD PD ON PD.ITEM_CODE=SD.ITEM_SUBMENU AND PD.HTYPE='23' AND PD.HDATE+PD.HNO=(SELECT MAX(HDATE+HNO) FROM SAD WHERE ITEM_CODE=SD.ITEM_SUBMENU AND HTYPE='23')");
            sbSql.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=PD.ITEM_CODE");
            sbSql.AppendLine("INNER JOIN ITEM M ON M.ITEM_CODE=SD.ITEM_SUBMENU");
            sbSql.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE=SD.HDATE AND SH.HNO=SD.HNO");
            sbSql.AppendLine("WHERE SD.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "'" + " AND SD.QTY>0 AND I.ITEMTYPE=2");
            if (From.Length>10 && To.Length>10)
            {
                sbSql.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sbSql.AppendLine("GROUP BY SD.HDATE,I.ITEM_CODE,I.NAME1,PD.PRICE,PD.PACKSIZE,SH.CHECK_LINK,M.NAME1,I.COST");
            sbSql.AppendLine("UNION");
            sbSql.AppendLine();
            // The third branch costs modifier inventory recorded in IV_SALE with IVTYPE 'M'.
            // Converting SM.HDATE to DATETIME makes the union's HDATE column a datetime, following
            // SQL Server type precedence.
            sbSql.AppendLine("SELECT CONVERT(DATETIME,SM.HDATE) HDATE,SUBSTRING(SH.CHECK_LINK, 1, 8) + '-' + SUBSTRING(SH.CHECK_LINK, 9, 5) AS CHECK_LINK,");
            // MenuName joins the menu item name, the BAS_D name and the modifier entity name. For
            // example, Burger, Extra and Cheese give "Burger - Extra Cheese".
            sbSql.AppendLine("IV.ITEM_CODE InvCode,INV.NAME1 InvName,I.NAME1 + ' - ' + AD.NAME + ' ' + M.NAME MenuName,");
            sbSql.AppendLine("CASE WHEN PD.PRICE IS NOT NULL THEN PD.PRICE / PD.PACKSIZE ELSE INV.COST END ItemCost,");
            // IV.QTY is summed and made positive with ABS, and ISNULL turns a NULL sum into 0.
            sbSql.AppendLine("ISNULL(ABS(SUM(IV.QTY)),0) InvUsedQty,");
            // The conversion factor comes from ITEM_MODIFIER_ADDITIONAL for this inventory item
            // when such a row exists. Otherwise it comes from MODIFIER_ENTITY_ADDITIONAL. The
            // factor is multiplied by the summed quantity of the sale line.
            sbSql.AppendLine("CASE WHEN PD.PRICE IS NOT NULL THEN (PD.PRICE / PD.PACKSIZE) * (CASE WHEN IA.IVCONVERT IS NULL THEN E.IVCONVERT*SUM(SD.QTY) ELSE IA.IVCONVERT*SUM(SD.QTY) END) ");
            sbSql.AppendLine("ELSE INV.COST * (CASE WHEN IA.IVCONVERT IS NULL THEN E.IVCONVERT*SUM(SD.QTY) ELSE IA.IVCONVERT*SUM(SD.QTY) END) END TotalCost,");
            // The modifier price is multiplied by the quantity of its sale line before summing.
            sbSql.AppendLine("SUM(SM.MPRICE * SD.QTY) ItemPrice");
            sbSql.AppendLine("FROM SALE_M SM");
            sbSql.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE=SM.HDATE AND SH.HNO=SM.HNO");
            sbSql.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SM.HDATE AND SD.HNO=SM.HNO AND SD.SNO=SM.SNO AND SD.LNO=SM.LNO");
            // IV_SALE links to the modifier row through SH_LINK. Its first eight characters must
            // equal HDATE, and the four characters from position nine must equal HNO. SNO, LNO and
            // TNO must also match.
            sbSql.AppendLine("INNER JOIN IV_SALE IV ON SUBSTRING(IV.SH_LINK, 1, 8)=SM.HDATE AND SUBSTRING(IV.SH_LINK,9,4)=SM.HNO AND IV.SNO=SM.SNO AND IV.LNO=SM.LNO AND IV.TNO=SM.TNO");
            sbSql.AppendLine("LEFT JOIN SAD PD ON PD.ITEM_CODE=IV.ITEM_CODE AND PD.HTYPE='23' AND PD.HDATE+PD.HNO=(SELECT MAX(HDATE+HNO) FROM SAD WHERE ITEM_CODE=IV.ITEM_CODE AND HTYPE='23')");
            sbSql.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=SD.ITEM_SUBMENU");
            sbSql.AppendLine("INNER JOIN ITEM INV ON INV.ITEM_CODE=IV.ITEM_CODE");
            sbSql.AppendLine("INNER JOIN ITEM_CATEGORY IC ON IC.CATEGORY_CODE=INV.CATEGORY_CODE");
            sbSql.AppendLine("LEFT JOIN ITEM_MODIFIER_ADDITIONAL IA ON IA.ITEM_CODE=IV.ITEM_CODE AND IA.MODIFIER_HCODE=SM.MODIFIER_HCODE AND IA.MODIFIER_ECODE=SM.MODIFIER_ECODE AND IA.ADDITIONAL_CODE=SM.ADDITIONAL_CODE");
            sbSql.AppendLine("INNER JOIN MODIFIER_ENTITY_ADDITIONAL E ON E.MODIFIER_HCODE=SM.MODIFIER_HCODE AND E.MODIFIER_ECODE=SM.MODIFIER_ECODE AND E.ADDITIONAL_CODE=SM.ADDITIONAL_CODE");
            sbSql.AppendLine("INNER JOIN MODIFIER_ENTITY M ON M.MODIFIER_ECODE=SM.MODIFIER_ECODE");
            // BAS_D is matched by joining BASH_CODE with BASD_CODE as text and comparing the
            // result to ADDITIONAL_CODE.
            sbSql.AppendLine("INNER JOIN BAS_D AD ON AD.BASH_CODE+CONVERT(varchar,AD.BASD_CODE)=SM.ADDITIONAL_CODE");
            sbSql.AppendLine("WHERE IV.ITEM_CODE!='999999' AND SD.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "' AND IV.IVTYPE='M'");
            if(From.Length>10 && To.Length>10)
            {
		        sbSql.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sbSql.AppendLine("GROUP BY SM.HDATE,SH.CHECK_LINK,IV.ITEM_CODE,INV.NAME1,I.NAME1,AD.NAME,M.NAME,PD.PRICE,PD.PACKSIZE,IA.IVCONVERT,E.IVCONVERT,INV.COST");
            sbSql.AppendLine();
            // This ORDER BY sorts the whole three-branch union by the formatted check link.
            sbSql.AppendLine("ORDER BY CHECK_LINK");
            sbSql.AppendLine();
            // Returns each item line of the checks listed in #Checks with SPRICE times the summed
            // quantity. Only checks that had costed rows get bill prices.
            sbSql.AppendLine("SELECT SD.ITEM_SUBMENU,SUBSTRING(SH.CHECK_LINK, 1, 8) + '-' + SUBSTRING(SH.CHECK_LINK, 9, 5) AS CHECK_LINK,SD.HDATE,SD.HNO,SD.SPRICE*SUM(SD.QTY) BillPrice");
            sbSql.AppendLine("FROM SALE_D SD");
            sbSql.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE=SD.HDATE AND SH.HNO=SD.HNO");
            sbSql.AppendLine("WHERE SD.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "' AND SUBSTRING(SH.CHECK_LINK, 1, 8) + '-' + SUBSTRING(SH.CHECK_LINK, 9, 5) IN (SELECT CHECK_LINK FROM #Checks)");
            if (From.Length>10 && To.Length>10)
            {
                sbSql.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sbSql.AppendLine("GROUP BY SD.ITEM_SUBMENU,SH.CHECK_LINK,SD.HDATE,SD.HNO,SD.SPRICE");
            DataSet dt = new DataSet();
            // DBSelect receives the whole batch at once, because the later statements read
            // #Checks, which exists only within this batch.
            clsDBProcess.DBSelect(sbSql.ToString(), dt, true);
            return dt;
        }

        /// <summary>
        /// Totals modifier rows per modifier entity name into one table. QTY sums the quantity of
        /// the sale line behind each modifier row, so a line with two modifiers counts twice.
        /// MPRICE is summed as stored, without multiplying by quantity.
        /// </summary>
        public static DataTable REP_MODIFIERUSAGESUM(string From,string To)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT SUM(SD.QTY) QTY,ME.NAME,SUM(MPRICE) MPRICE FROM SALE_M SM ");
            sbSql.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SM.HDATE AND SD.HNO=SM.HNO AND SD.SNO=SM.SNO AND SD.LNO=SM.LNO");
            // With the LEFT JOIN, modifier rows that have no MODIFIER_ENTITY match are grouped
            // together under a NULL name.
            sbSql.AppendLine("LEFT JOIN MODIFIER_ENTITY ME ON ME.MODIFIER_ECODE=SM.MODIFIER_ECODE");
            sbSql.AppendLine("WHERE SD.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd")+"'");
            if (From.Length>10 && To.Length>10)
            {
                sbSql.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sbSql.AppendLine("GROUP BY ME.NAME");
            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(sbSql.ToString(), dt, true,true);
            return dt;

        }
        /// <summary>
        /// Returns two result sets. The first holds totals per modifier entity, and the second
        /// holds totals per additional option name. Both carry MODIFIER_ECODE, so a caller can nest
        /// the second set under the first.
        /// </summary>
        public static DataSet REP_MODIFIERUSAGE(string From,string To)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT SUM(SD.QTY) QTY,ME.NAME,SM.MODIFIER_ECODE,SUM(MPRICE) MPRICE FROM SALE_M SM ");
            sbSql.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SM.HDATE AND SD.HNO=SM.HNO AND SD.SNO=SM.SNO AND SD.LNO=SM.LNO");
            sbSql.AppendLine("LEFT JOIN MODIFIER_ENTITY ME ON ME.MODIFIER_ECODE=SM.MODIFIER_ECODE");
            sbSql.AppendLine("WHERE SD.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd")+"'");
            if (From.Length>10 && To.Length>10)
            {
                sbSql.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sbSql.AppendLine("GROUP BY ME.NAME,SM.MODIFIER_ECODE");
            sbSql.AppendLine();
            sbSql.AppendLine("SELECT SUM(SD.QTY) QTY,B.NAME,SUM(MPRICE) MPRICE,SM.MODIFIER_ECODE");
            sbSql.AppendLine("FROM SALE_M SM ");
            sbSql.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SM.HDATE AND SD.HNO=SM.HNO AND SD.SNO=SM.SNO AND SD.LNO=SM.LNO");
            sbSql.AppendLine("LEFT JOIN MODIFIER_ENTITY ME ON ME.MODIFIER_ECODE=SM.MODIFIER_ECODE");
            // The inner join to BAS_D drops modifier rows whose ADDITIONAL_CODE matches no
            // BASH_CODE plus BASD_CODE pair, so the second set can total less than the first.
            sbSql.AppendLine("INNER JOIN BAS_D B ON B.BASH_CODE+CONVERT(varchar,B.BASD_CODE)=SM.ADDITIONAL_CODE");
            sbSql.AppendLine("WHERE SD.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd")+"'");
            if (From.Length>10 && To.Length>10)
            {
                sbSql.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sbSql.AppendLine("GROUP BY B.NAME,SM.MODIFIER_ECODE");
            DataSet dt = new DataSet() ;
            clsDBProcess.DBSelect(sbSql.ToString(), dt, true);
            return dt;

        }
        /// <summary>
        /// Returns two result sets: the checks that contain any line with IsEntertainer set to 1,
        /// and every line of those checks. InvNo, when it is not blank, narrows both to check
        /// numbers starting with that text.
        /// </summary>
        public static DataSet REP_PROMOTIONS(string From,string To,string InvNo=null)
        {
            StringBuilder sbSql = new StringBuilder();
            
            // CHECK_NO takes up to fifteen characters from position nine, while other reports take
            // five. CHECK_LINK is kept unformatted so the detail query can match it directly.
            sbSql.AppendLine("SELECT H.HDATE,CHECK_LINK,SUBSTRING(H.CHECK_LINK,1,8) + '-' + SUBSTRING(H.CHECK_LINK,9,15) CHECK_NO ");
            sbSql.AppendLine("INTO #Checks FROM SALE_H H");
            sbSql.AppendLine("INNER JOIN SALE_D D ON D.HDATE=H.HDATE AND D.HNO=H.HNO");
            sbSql.AppendLine("WHERE IsEntertainer=1");
            sbSql.AppendLine("AND H.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd")+"'");
            if (!string.IsNullOrWhiteSpace(InvNo))
            {
                // Quotes in InvNo are doubled so the value stays inside the LIKE literal. The
                // trailing % makes it a prefix match on the five characters from position nine.
                sbSql.AppendLine("AND SUBSTRING(H.CHECK_LINK, 9, 5) LIKE '" + InvNo.Replace("'", "''") + "%'");
            }
            sbSql.AppendLine("GROUP BY H.HDATE,CHECK_LINK");
            sbSql.AppendLine();
            // Reads back the temporary table as the first result set. The SELECT INTO above
            // returns no rows to the caller.
            sbSql.AppendLine("SELECT HDATE,CHECK_LINK,CHECK_NO FROM #Checks");
            sbSql.AppendLine("WHERE HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd")+"'");
            if (!string.IsNullOrWhiteSpace(InvNo))
            {	
                sbSql.AppendLine("AND SUBSTRING(CHECK_LINK, 9, 5) LIKE '" + InvNo.Replace("'", "''") + "%'");
            }
                sbSql.AppendLine();

            sbSql.AppendLine("SELECT H.CHECK_LINK,D.HDATE,D.ITEM_SUBMENU,D.QTY,D.PRICE,D.SPRICE,");
            sbSql.AppendLine("SUBSTRING(H.CHECK_LINK,1,8) + '-' + SUBSTRING(H.CHECK_LINK,9,15) CHECK_NO, ");
            // Maps BUSI_TYPE to a label. Four codes use texts from clsConfig.getmsg, written as N
            // literals so they keep Unicode, and 'D' uses the table name from TAB. Any other code
            // yields NULL.
            sbSql.AppendLine("CASE WHEN D.BUSI_TYPE='T' THEN N'" + ZENMETOR.Util.clsConfig.getmsg("5452") + "' ");
            sbSql.AppendLine("WHEN D.BUSI_TYPE='E' THEN N'" + ZENMETOR.Util.clsConfig.getmsg("5451") + "'");
            sbSql.AppendLine("WHEN D.BUSI_TYPE='D' THEN T.NAME");
            sbSql.AppendLine("WHEN D.BUSI_TYPE='R' THEN N'" + ZENMETOR.Util.clsConfig.getmsg("1137") + "'");
	        sbSql.AppendLine("WHEN D.BUSI_TYPE='C' THEN N'" + ZENMETOR.Util.clsConfig.getmsg("1136") + "' END AS OrderType,");
            // Status is set for each line, so a check with a free line can also show paid lines.
            sbSql.AppendLine("CASE WHEN IsEntertainer=1 THEN 'Free' ELSE 'Paid' END AS [Status],I.NAME1");
            sbSql.AppendLine("FROM SALE_H H");
            sbSql.AppendLine("INNER JOIN SALE_D D ON D.HDATE=H.HDATE AND D.HNO=H.HNO");
            sbSql.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=D.ITEM_SUBMENU");
            sbSql.AppendLine("LEFT JOIN TAB T ON T.TAB_CODE=H.TAB_CODE");
            sbSql.AppendLine("WHERE H.CHECK_LINK IN (SELECT CHECK_LINK FROM #Checks)");
            sbSql.AppendLine("AND H.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd")+"'");
	        // The REG_DATE window applies only to the detail lines. The check list in the first
	        // result set is limited by day alone.
	        if (From.Length>10 && To.Length>10)
            {
                sbSql.AppendLine("AND D.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrWhiteSpace(InvNo))
            {
                sbSql.AppendLine("AND SUBSTRING(H.CHECK_LINK, 9, 5) LIKE '" + InvNo.Replace("'", "''") + "%'");
            }
            DataSet dt = new DataSet();
            clsDBProcess.DBSelect(sbSql.ToString(), dt, true);
            return dt;
        }

        /// <summary>
        /// Lists items whose stock is at or below their minimum level, with the automatic order
        /// quantity. A NULL MIN_LEVEL counts as 0, so an item with stock 0 and no minimum is
        /// listed, as is one with stock 3 and minimum 5.
        /// </summary>
        public static DataTable REP_AUTOPURCHASEORDER(string CategoryCode)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT I.ITEM_CODE,IC.CATEGORY_NAME,I.NAME1,IV.QTY,I.MIN_LEVEL,I.AUTO_ORDQTY ");
            sbSql.AppendLine("FROM IV");
            sbSql.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=IV.ITEM_CODE");
            sbSql.AppendLine("INNER JOIN ITEM_CATEGORY IC ON IC.CATEGORY_CODE=I.CATEGORY_CODE");
            sbSql.AppendLine("WHERE IV.QTY<=ISNULL(I.MIN_LEVEL,0) AND IV.ITEM_CODE!='999999'");
            if (!string.IsNullOrWhiteSpace(CategoryCode))
            {
                // A blank CategoryCode means all categories. Otherwise quotes are doubled before
                // the code is placed into the literal.
                sbSql.AppendLine("AND I.CATEGORY_CODE='" + CategoryCode.Replace("'", "''") + "'");
            }
            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(sbSql.ToString(), dt, true, true);
            return dt;
        }
        

        /// <summary>
        /// Returns two result sets from one batch: adjustment headers from SAH, then adjustment
        /// lines from SAD, both for HTYPE 80, 88 or 90.
        /// </summary>
        public static DataSet REP_INVADJUSTMENT(string From, string To,string CategoryCode)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("SELECT HTYPE,HDATE,HNO,AMT,REMa NOTE, ");
            // Each of the three types gets a message text from clsConfig.getmsg as its label. The
            // employee name comes from dbo.F_GETEMPNAME applied to REG_EMPCODE.
            sbSql.AppendLine("CASE WHEN HTYPE=80 THEN N'" + ZENMETOR.Util.clsConfig.getmsg("5075") + "' WHEN HTYPE=88 THEN N'" + ZENMETOR.Util.clsConfig.getmsg("5076") + "' " +
                "WHEN HTYPE=90 THEN N'" + ZENMETOR.Util.clsConfig.getmsg("6324") + "' END AS [Type],dbo.F_GETEMPNAME(REG_EMPCODE) AdjustedBy ");
            sbSql.AppendLine("FROM SAH");
            sbSql.AppendLine("WHERE HTYPE IN (80,88,90)");
            sbSql.AppendLine("AND HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd")+"'");
            if (From.Length>10 && To.Length>10)
            {
                sbSql.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // AppendLine ends the first statement with a newline, so this SELECT runs as a
            // separate statement and produces the second result set.
            sbSql.AppendLine("SELECT D.HTYPE,D.HDATE,D.HNO,D.ITEM_CODE,I.NAME1,D.QTY,D.PRICE,D.NOTE,dbo.F_GETEMPNAME(D.REG_EMPCODE) AdjustedBy ");
            sbSql.AppendLine("FROM SAD D");
            sbSql.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=D.ITEM_CODE");
            sbSql.AppendLine("INNER JOIN ITEM_CATEGORY IC ON IC.CATEGORY_CODE=I.CATEGORY_CODE");
            sbSql.AppendLine("WHERE HTYPE IN (80,88,90)");
            sbSql.AppendLine("AND D.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd")+"'");
            if (From.Length>10 && To.Length>10)
            {
                sbSql.AppendLine("AND D.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // The category filter narrows only the detail lines. Headers for the same days are
            // returned for every category.
            if (!string.IsNullOrWhiteSpace(CategoryCode))
            {
                sbSql.AppendLine("AND I.CATEGORY_CODE='" + CategoryCode.Replace("'", "''") + "'");
            }
            DataSet dt = new DataSet();
            clsDBProcess.DBSelect(sbSql.ToString(), dt, true);
            return dt;
        }

    }
}
