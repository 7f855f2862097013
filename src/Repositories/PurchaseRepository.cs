/*
 * Reads and writes stock documents stored as a SAH header plus SAD line rows, linked by HTYPE,
 * HDATE and HNO. The document loaders return the header and its lines as two tables of one
 * DataSet; item lookups and the inventory change list return a single table. InsertPurchaseOrder
 * builds a header insert or update, appends the line inserts from InsertPurchaseItems, and runs
 * the whole text as one DBExec batch.
 */
using ZENMETOR.Util;
using Models.OPERTATING.Operations;
using POPsAPI.Helper;
using System;
using System.Data;
using System.Text;

namespace POPsAPI.Repositories
{
    public class PurchaseRepository : BaseRepository
    {
        /// <summary>
        /// Two SELECTs in one batch fill ds with two tables: the purchase header first, then its
        /// lines ordered by SNO, both with HTYPE fixed to '23'.
        /// </summary>
        public static DataSet LoadPurchaseData(string hdate, string hno)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT A.CUSTOMER_CODE, B.LASTNAME, A.SH_LINK, A.REMA");
            sql.AppendLine("     , A.AMT, A.VAT");
            sql.AppendLine("     , A.CASH, A.BANK, A.CARD, A.POINT, A.SAHETC, A.MISU,A.InvNo");
            sql.AppendLine("  FROM SAH A");
            // An inner join, so a header whose CUSTOMER_CODE has no CUSTOMER row returns no header
            // row.
            sql.AppendLine(" INNER JOIN CUSTOMER B ");
            sql.AppendLine("    ON B.CUSTOMER_CODE = A.CUSTOMER_CODE");
            sql.AppendLine(" WHERE A.HTYPE = '23'");
            sql.AppendLine($"   AND A.HDATE = '{EscapeSql(hdate)}'");
            sql.AppendLine($"   AND A.HNO = '{EscapeSql(hno)}'");
            sql.AppendLine();
            sql.AppendLine("SELECT B.BARCODE, B.NAME1, A.ITEM_CODE, A.QTY, C.NAME AS UNITIN, A.PACKSIZE, A.PRICE, A.TAXRATE");
            sql.AppendLine("     , A.AMT, A.VAT, (A.AMT + A.VAT) AS SUMAMT, A.NOTE, A.ITEM_CODE, B.TAX1CHK");
            // TOTALAMT, TOTALTAX and TOTAL repeat AMT, VAT and their sum under the column names
            // LoadPurchaseItemInfo also returns.
            sql.AppendLine("     , A.AMT AS TOTALAMT");
            sql.AppendLine("     , A.VAT AS TOTALTAX");
            sql.AppendLine("     , (A.AMT + A.VAT) AS TOTAL");
            sql.AppendLine("  FROM SAD A");
            sql.AppendLine(" INNER JOIN ITEM B ");
            sql.AppendLine("    ON B.ITEM_CODE = A.ITEM_CODE");
            // The unit name comes from BAS_D keyed by UNITIN split in two, so 'AB123' looks up
            // BASH_CODE 'AB' and BASD_CODE '123'. A miss leaves UNITIN null instead of dropping
            // the line.
            sql.AppendLine("  LEFT JOIN BAS_D C ");
            sql.AppendLine("    ON C.BASH_CODE = SUBSTRING(B.UNITIN, 1, 2)");
            sql.AppendLine("   AND C.BASD_CODE = SUBSTRING(B.UNITIN, 3, 3)");
            sql.AppendLine(" WHERE A.HTYPE = '23'");
            sql.AppendLine($"   AND A.HDATE = '{EscapeSql(hdate)}'");
            sql.AppendLine($"   AND A.HNO = '{EscapeSql(hno)}'");
            sql.AppendLine(" ORDER BY A.SNO");

            DataSet ds = new DataSet();
            clsDBProcess.DBSelect(sql.ToString(), ds, true);

            return ds;
        }

        /// <summary>
        /// Returns the ITEM rows whose code matches, with the price and tax rate this vendor has in
        /// PURCHASE_I, or 0 for both when the vendor has no entry.
        /// </summary>
        public static DataTable LoadPurchaseItemInfo(string Vendor, string ItemCode)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT A.NAME1");
            sql.AppendLine("     , A.ITEM_CODE");
            sql.AppendLine("     , A.COST");
            sql.AppendLine("     , ISNULL(B.PRICE, 0) AS PRICE");
            sql.AppendLine("     , ISNULL(B.TAXRATE, 0) AS TAXRATE");
            sql.AppendLine("     , A.TAX1CHK");
            sql.AppendLine("     , A.UNITIN");
            sql.AppendLine("     , C.NAME AS UNITNAME,A.SAFEIV PackSize");
            sql.AppendLine("     , A.BARCODE");
            sql.AppendLine("     , B.NOTE");
            // These three columns come back as empty strings here, under the same names
            // LoadPurchaseData fills with amounts.
            sql.AppendLine("     , '' AS TOTALAMT");
            sql.AppendLine("     , '' AS TOTALTAX");
            sql.AppendLine("     , '' AS TOTAL");
            sql.AppendLine("  FROM ITEM A");
            sql.AppendLine("  LEFT OUTER JOIN PURCHASE_I B ");
            sql.AppendLine("    ON B.ITEM_CODE = A.ITEM_CODE");
            sql.AppendLine($"   AND B.CUSTOMER_CODE = '{EscapeSql(Vendor)}'");
            sql.AppendLine("  LEFT OUTER JOIN BAS_D C");
            // Here the unit key is a fixed BASH_CODE of 'UN' plus characters 3 to 5 of UNITIN,
            // unlike the two-part split in the load queries.
            sql.AppendLine("    ON C.BASH_CODE = 'UN'");
            sql.AppendLine("   AND C.BASD_CODE = SUBSTRING(A.UNITIN, 3, 3)");
            // The column is upper-cased, but ItemCode is inserted as given.
            sql.AppendLine($" WHERE UPPER(A.ITEM_CODE) = '{EscapeSql(ItemCode)}'");


            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(sql.ToString(), dt, true, true);

            return dt;
        }

        /// <summary>
        /// Lists SAH headers of types '80', '88' and '90' within an inclusive HDATE range, with a
        /// type label, total and the registering employee's last name.
        /// </summary>
        public static DataTable LoadInventoryChangeList(string From, string To, string Type)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT SAH.HDATE, SAH.HNO");
            // Each label is fetched from clsConfig.getmsg by message number and placed in the SQL
            // as a quoted literal. Any other HTYPE would give NULL, though the filter below admits
            // only these three.
            sql.AppendLine($@"     , (CASE SAH.HTYPE WHEN '80' THEN '{clsConfig.getmsg("5075")}' WHEN '88' THEN '{clsConfig.getmsg("5076")}' WHEN '90' THEN '{clsConfig.getmsg("6324") }' END) AS TYPE");
            sql.AppendLine("     , SAH.AMT + SAH.VAT AS TOTAL");
            sql.AppendLine("     , EP.LASTNAME, SAH.REG_DATE, SAH.REMA, SAH.HTYPE");
            sql.AppendLine("  FROM SAH");
            // A LEFT JOIN, so rows whose REG_EMPCODE has no EMPLOYEE match still appear, with
            // LASTNAME null.
            sql.AppendLine("  LEFT JOIN EMPLOYEE EP ");
            sql.AppendLine("    ON SAH.REG_EMPCODE = EP.EMPLOYEE_CODE");
            // An empty Type lists all three types, and Type '88' lists only those. A Type outside
            // the three, such as '23', returns no rows because of the HTYPE filter below.
            sql.AppendLine($" WHERE ('{EscapeSql(Type)}' = '' OR SAH.HTYPE  = '{EscapeSql(Type)}')");
            sql.AppendLine($"   AND SAH.HDATE BETWEEN '{EscapeSql(From)}' AND '{EscapeSql(To)}'");
            sql.AppendLine("   AND (SAH.HTYPE = '80' OR SAH.HTYPE = '88' OR SAH.HTYPE='90')");
            sql.AppendLine(" ORDER BY SAH.HDATE,SAH.HNO");

            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(sql.ToString(), dt, true, true);

            return dt;
        }

        /// <summary>
        /// Same two-table shape as LoadPurchaseData, but for any Htype and without the customer
        /// join: header REMA, AMT and VAT first, then the lines ordered by SNO.
        /// </summary>
        public static DataSet LoadInvChangeData(string Htype, string Hdate, string Hno)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT A.REMA");
            sql.AppendLine("     , A.AMT, A.VAT");
            sql.AppendLine("  FROM SAH A");
            sql.AppendLine($" WHERE A.HTYPE = '{EscapeSql(Htype)}'");
            sql.AppendLine($"   AND A.HDATE = '{EscapeSql(Hdate)}'");
            sql.AppendLine($"   AND A.HNO = '{EscapeSql(Hno)}'");
            sql.AppendLine("");
            sql.AppendLine("SELECT B.BARCODE, B.NAME1, A.ITEM_CODE, A.QTY, C.NAME AS UNITIN, A.PRICE");
            sql.AppendLine("     , A.AMT, A.NOTE, A.ITEM_CODE");
            sql.AppendLine("  FROM SAD A");
            sql.AppendLine(" INNER JOIN ITEM B ");
            sql.AppendLine("    ON B.ITEM_CODE = A.ITEM_CODE");
            sql.AppendLine("  LEFT JOIN BAS_D C ");
            sql.AppendLine("    ON C.BASH_CODE = SUBSTRING(B.UNITIN, 1, 2)");
            sql.AppendLine("   AND C.BASD_CODE = SUBSTRING(B.UNITIN, 3, 3)");
            sql.AppendLine($" WHERE A.HTYPE = '{EscapeSql(Htype)}'");
            sql.AppendLine($"   AND A.HDATE = '{EscapeSql(Hdate)}'");
            sql.AppendLine($"   AND A.HNO = '{EscapeSql(Hno)}'");
            sql.AppendLine(" ORDER BY A.SNO");

            DataSet ds = new DataSet();
            clsDBProcess.DBSelect(sql.ToString(), ds, true);
            return ds;
        }

        /// <summary>
        /// Builds one batch that writes the SAH header, either as a new row or as an update of an
        /// existing one, then the SAD lines, and runs it once.
        /// </summary>
        public static void InsertPurchaseOrder(PurchaseOrders purchase, bool Update = false)
        {
            StringBuilder sb = new StringBuilder();
            string hno = string.Empty;

            if (!Update)
            {
                // On insert, hno holds the SQL variable name, not a value. The batch computes @HNO
                // with DBO.F_GETHNO_SAH for the type and date, and the header and every line
                // insert then read that variable.
                hno = @"@HNO";
                sb.AppendLine("DECLARE @HNO CHAR(4)");
                sb.AppendLine($"SELECT @HNO = DBO.F_GETHNO_SAH('{(int)purchase.type}', '{EscapeSql(purchase.PurchaseDate)}')");
                sb.AppendLine("INSERT INTO SAH (");
                sb.AppendLine("  HTYPE");
                sb.AppendLine(", HDATE");
                sb.AppendLine(", HNO");
                sb.AppendLine(", CUSTOMER_CODE");
                sb.AppendLine(", InvNo");
                sb.AppendLine(", AMT");
                sb.AppendLine(", VAT");
                sb.AppendLine(", CASH");
                sb.AppendLine(", BANK");
                sb.AppendLine(", CARD");
                sb.AppendLine(", POINT");
                sb.AppendLine(", COUPON");
                sb.AppendLine(", SAHETC");
                sb.AppendLine(", MISU");
                sb.AppendLine(", REMA");
                sb.AppendLine(", REMB");
                sb.AppendLine(", SH_LINK");
                sb.AppendLine(", REG_EMPCODE");
                sb.AppendLine(", REG_DATE");
                sb.AppendLine(") VALUES (");
                // The VALUES list pairs in order with the column list above, so a new column needs
                // a value at the same position; numeric amounts are written without quotes.
                sb.AppendLine($"  '{(int)purchase.type}' -- HTYPE");
                sb.AppendLine($", '{EscapeSql(purchase.PurchaseDate)}' -- HDATE");
                sb.AppendLine($",  {hno}  -- HNO");
                sb.AppendLine($", {purchase.Vendor.GetValueOrNULL(false)} -- CUSTOMER_CODE");
                sb.AppendLine($", {purchase.InvNo.GetValueOrNULL(false)} -- Invoice No");
                sb.AppendLine($",  {purchase.TotalAmount}  -- AMT");
                sb.AppendLine($",  {purchase.TotalTax}  -- VAT");
                sb.AppendLine($",  {purchase.CashAmt}  -- CASH");
                sb.AppendLine($",  {purchase.BankAmt}  -- BANK");
                sb.AppendLine($",  {purchase.CardAmt}  -- CARD");
                sb.AppendLine($",  {purchase.PointAmt}  -- POINT");
                sb.AppendLine($",  {purchase.Copoun}  -- COUPON");
                sb.AppendLine($",  {purchase.Etc}  -- SAHETC");
                sb.AppendLine($",  {purchase.CreditAmt}  -- MISU");
                sb.AppendLine($", '{EscapeSql(purchase.Notes)}' -- REMA");
                sb.AppendLine($", '{string.Empty}' -- REMB");
                sb.AppendLine($", '{string.Empty}' -- SH_LINK");
                sb.AppendLine($", '{clsUtil.getempno()}' -- REG_EMPCODE");
                sb.AppendLine($",  {"GETDATE()"}  -- REG_DATE");
                sb.AppendLine(")");
            }
            else
            { // UPDATE
                // On update, the existing document number comes from purchase.HNO and is quoted as
                // a literal wherever it is used.
                hno = purchase.HNO;
                sb.AppendLine("UPDATE SAH");
                // CUSTOMER_CODE and COUPON are not in this SET list, so an update keeps the stored
                // vendor and coupon amount.
                sb.AppendLine($"   SET AMT = {purchase.TotalAmount}");
                sb.AppendLine($",InvNo={purchase.InvNo.GetValueOrNULL(false)}");
                sb.AppendLine($"     , VAT = {purchase.TotalTax}");
                sb.AppendLine($"     , CASH = {purchase.CashAmt}");
                sb.AppendLine($"     , BANK = {purchase.BankAmt}");
                sb.AppendLine($"     , CARD = {purchase.CardAmt}");
                sb.AppendLine($"     , POINT = {purchase.PointAmt}");
                sb.AppendLine($"     , SAHETC = {purchase.Etc}");
                sb.AppendLine($"     , MISU = {purchase.CreditAmt}");
                sb.AppendLine($"     , REMA = '{EscapeSql(purchase.Notes)}'");
                sb.AppendLine($"     , REG_EMPCODE = '{clsUtil.getempno()}'");
                sb.AppendLine($"     , REG_DATE = GETDATE()");
                sb.AppendLine($" WHERE HTYPE = '{(int)purchase.type}'");
                sb.AppendLine($"   AND HDATE = '{EscapeSql(purchase.PurchaseDate)}'");
                sb.AppendLine($"   AND HNO = '{EscapeSql(hno)}'");
                sb.AppendLine();
                // All lines of the document are deleted before the items are reinserted below, so
                // the update replaces the whole line set and renumbers SNO from 1. This statement
                // must stay ahead of the inserts.
                sb.AppendLine($"DELETE SAD WHERE HTYPE = '{(int)purchase.type}' AND HDATE = '{EscapeSql(purchase.PurchaseDate)}' AND HNO = '{EscapeSql(hno)}'");
            }

            sb.AppendLine();
            // hno is quoted only on update: the literal number needs quotes, while the insert path
            // must pass the bare @HNO variable name.
            sb.Append(InsertPurchaseItems(purchase.PurchaseDate, Update ? $"'{EscapeSql(hno)}'" : hno, (int)purchase.type, purchase.items.ToArray()));
            clsDBProcess.DBExec(sb.ToString(), true);
        }

        /// <summary>
        /// Returns INSERT statements for SAD, one per item, without running them. HNO is spliced in
        /// unquoted, so the caller passes either a SQL variable name or an already quoted literal.
        /// </summary>
        private static string InsertPurchaseItems(string Hdate, string HNO, int Type, PurchaseOrderItems[] items)
        {
            StringBuilder sb = new StringBuilder();
            // An empty items array yields an empty string, so only the header statements run; on
            // update that leaves the document with no lines.
            foreach (var item in items)
            {
                // SNO is the item's position in items, counting from 1: three distinct items get
                // 1, 2 and 3.
                int num = Array.IndexOf(items, item) + 1;
                sb.AppendLine("INSERT INTO SAD (");
                sb.AppendLine("  HTYPE");
                sb.AppendLine(", HDATE");
                sb.AppendLine(", HNO");
                sb.AppendLine(", SNO");
                sb.AppendLine(", ITEM_CODE");
                sb.AppendLine(", PACKSIZE");
                sb.AppendLine(", QTY");
                sb.AppendLine(", PRICE");
                sb.AppendLine(", TAXRATE");
                sb.AppendLine(", AMT");
                sb.AppendLine(", VAT");
                sb.AppendLine(", NOTE");
                sb.AppendLine(", REG_EMPCODE");
                sb.AppendLine(", REG_DATE");
                sb.AppendLine(") VALUES (");
                sb.AppendLine($"  '{Type}' -- HTYPE");
                sb.AppendLine($", '{EscapeSql(Hdate)}' -- HDATE");
                sb.AppendLine($",  {HNO}  -- HNO");
                sb.AppendLine($", '{num}' -- SNO");
                sb.AppendLine($", '{EscapeSql(item.ItemCode)}' -- ITEM_CODE");
                sb.AppendLine($",'{EscapeSql(item.PackSize)}'");
                // Qty is written unquoted, while Price, TaxRate, Amount and Tax go through
                // EscapeSql as quoted text, leaving their conversion to the database.
                sb.AppendLine($",  {item.Qty}  -- QTY");
                sb.AppendLine($", '{EscapeSql(item.Price)}' -- PRICE");
                sb.AppendLine($", '{EscapeSql(item.TaxRate)}' -- TAXRATE");
                sb.AppendLine($", '{EscapeSql(item.Amount)}' -- AMT");
                sb.AppendLine($", '{EscapeSql(item.Tax)}' -- VAT");
                sb.AppendLine($", '{EscapeSql(item.Note)}' -- NOTE");
                sb.AppendLine($",'{clsUtil.getempno()}',GETDATE()");
                sb.AppendLine(")");
                sb.AppendLine();
            }

            return sb.ToString();
        }
    }
}
