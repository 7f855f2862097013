/*
 * Reads and updates item and category data using SQL text built from the arguments, with each
 * string's single quotes doubled before it is spliced in. Lookups return a scalar string, a
 * DataTable, a DataSet, a string array, or a single DataRow that is null when nothing matches. The
 * two cost updates write only when clsConfig.codevals("CF155", 8) returns "1". GetItemRecipe takes
 * its costs from the stored procedure dbo.CalculateRecipeCost. Each call builds and sends its own
 * query without relying on state from another call.
 */
using ZENMETOR.Util;
using Models;
using POPsAPI.Helper;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Text;

namespace POPsAPI.Repositories
{
    public class ItemRepository : BaseRepository
    {
        /// <summary>
        /// Method to get the item's code by its name 
        /// </summary>
        /// <param name="name">Item's name</param>
        /// <returns> Item's code </returns>
        public static string GetItemCodeByName(string name)
        {
            // A null name is interpolated as an empty literal, so it matches only items whose
            // NAME1 is an empty string.
            return clsDBProcess.DBSelect("SELECT ITEM_CODE FROM ITEM WHERE NAME1 ='" + name?.Replace("'", "''") + "'", true);
        }
        /// <summary>
        /// Method to get the item's Name by its code
        /// </summary>
        /// <param name="itemCode">Item's code</param>
        /// <returns>Item name</returns>
        public static string GetNameByItemCode(string itemCode)
        {
            return clsDBProcess.DBSelect("SELECT NAME1 FROM ITEM WHERE ITEM_CODE='" + itemCode?.Replace("'", "''") + "'", true);
        }

        /// <summary>
        /// Returns two result sets from one batch. The first holds categories of type 'S' and the
        /// second those of type 'I'. Each is ordered by name and carries a constant NO of 0 and a
        /// COUNT of its items.
        /// </summary>
        public static DataSet GetCategories()
        {
            StringBuilder qry = new StringBuilder();
            
            qry.AppendLine(" SELECT 0 AS 'NO'");
            qry.AppendLine("      , A.CATEGORY_CODE");
            qry.AppendLine("      , A.CATEGORY_NAME");
            qry.AppendLine("      , A.HIDE");
            qry.AppendLine("      , A.CATEGORY_TYPE");
            // COUNT counts the category's items whose SUBPROCESS is neither 'S' nor 'C'. Rows with
            // a NULL SUBPROCESS drop out too, because <> against NULL is never true.
            qry.AppendLine("      , (SELECT COUNT(*) ");
            qry.AppendLine("           FROM ITEM C ");
            qry.AppendLine("          WHERE C.CATEGORY_CODE = A.CATEGORY_CODE");
            qry.AppendLine("            AND SUBPROCESS <> 'S' ");
            qry.AppendLine("            AND SUBPROCESS <> 'C') AS 'COUNT'");
            qry.AppendLine("  FROM ITEM_CATEGORY A");
            qry.AppendLine("  LEFT OUTER JOIN ITEM B ");
            qry.AppendLine("    ON A.CATEGORY_CODE = B.CATEGORY_CODE");
            qry.AppendLine(" WHERE A.HIDE = 0 ");
            qry.AppendLine("   AND (ITEMTYPE = 0 OR ITEMTYPE = 2) ");
            qry.AppendLine("   AND A.CATEGORY_TYPE = 'S'");
            qry.AppendLine(" GROUP BY A.CATEGORY_CODE");
            qry.AppendLine("       , A.CATEGORY_NAME");
            qry.AppendLine("       , A.HIDE");
            qry.AppendLine("       , A.CATEGORY_TYPE");
            // HAVING repeats the same count, so a category whose only items are 'S' or 'C' is left
            // out.
            qry.AppendLine("HAVING (SELECT COUNT(*) ");
            qry.AppendLine("          FROM ITEM C ");
            qry.AppendLine("         WHERE C.CATEGORY_CODE = A.CATEGORY_CODE ");
            qry.AppendLine("           AND SUBPROCESS <> 'S' ");
            qry.AppendLine("           AND SUBPROCESS <> 'C') > 0");
            qry.AppendLine("ORDER BY CATEGORY_NAME");
            // The blank line separates the two SELECT statements, which still run as one batch.
            qry.AppendLine();
            qry.AppendLine(" SELECT 0 AS 'NO'");
            qry.AppendLine("      , A.CATEGORY_CODE");
            qry.AppendLine("      , A.CATEGORY_NAME");
            qry.AppendLine("      , A.HIDE");
            qry.AppendLine("      , A.CATEGORY_TYPE");
            qry.AppendLine("      , (SELECT COUNT(*) ");
            qry.AppendLine("           FROM ITEM C ");
            qry.AppendLine("          WHERE C.CATEGORY_CODE = A.CATEGORY_CODE");
            qry.AppendLine("            AND SUBPROCESS <> 'S' ");
            qry.AppendLine("            AND SUBPROCESS <> 'C') AS 'COUNT'");
            qry.AppendLine("  FROM ITEM_CATEGORY A");
            qry.AppendLine("  LEFT OUTER JOIN ITEM B ");
            qry.AppendLine("    ON A.CATEGORY_CODE = B.CATEGORY_CODE");
            qry.AppendLine(" WHERE A.HIDE = 0 ");
            qry.AppendLine("   AND (ITEMTYPE = 0 OR ITEMTYPE = 2) ");
            qry.AppendLine("   AND A.CATEGORY_TYPE = 'I'");
            qry.AppendLine(" GROUP BY A.CATEGORY_CODE");
            qry.AppendLine("       , A.CATEGORY_NAME");
            qry.AppendLine("       , A.HIDE");
            qry.AppendLine("       , A.CATEGORY_TYPE");
            qry.AppendLine("HAVING (SELECT COUNT(*) ");
            qry.AppendLine("          FROM ITEM C ");
            qry.AppendLine("         WHERE C.CATEGORY_CODE = A.CATEGORY_CODE ");
            qry.AppendLine("           AND SUBPROCESS <> 'S' ");
            qry.AppendLine("           AND SUBPROCESS <> 'C') > 0");
            qry.AppendLine("ORDER BY CATEGORY_NAME");

            DataSet dataSet = new DataSet();
            clsDBProcess.DBSelect(qry.ToString(), dataSet, true);
            return dataSet;
        }
        /// <summary>
        /// Get Item name in array
        /// </summary>
        /// <returns>string[] of name</returns>
        public static string[] GetItemsNames()
        {
            // DBSelect fills the list with one string[] per row; only the first column, NAME1, is
            // kept.
            ArrayList result = new ArrayList();
            // Leaves out item codes 100000 and 999999 and every row with no NAME1.
            clsDBProcess.DBSelect($"SELECT NAME1 FROM ITEM WHERE NAME1 IS NOT NULL AND ITEM_CODE NOT IN(100000, 999999)", result, true);
            List<string> list = new List<string>(); 
            for (int i = 0; i < result.Count; i++)
            {
                list.Add(((string[])result[i])[0]);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Lists the visible items of one category, leaving out code 100000 and items with
        /// SUBPROCESS 'S'. When ItemCode is null or empty nothing else is excluded; otherwise that
        /// one item is left out too.
        /// </summary>
        public static DataTable GetItemsByCategoryExclude(string CategoryCode, string ItemCode)
        {
            StringBuilder qry = new StringBuilder();
            qry.AppendLine("SELECT ITEM_CODE");
            qry.AppendLine("      ,NAME1");
            qry.AppendLine("      ,NAME2");
            qry.AppendLine("      ,CATEGORY_CODE");
            qry.AppendLine("      ,ITEM_ALIAS");
            qry.AppendLine("      ,ITEMTYPE");
            qry.AppendLine("      ,BARCODE");
            qry.AppendLine("      ,PRICE");
            qry.AppendLine("      ,COST,DINEINPRICE,QSERVEPRICE,DELIVERYPRICE,DRIVETHRUPRICE");
            qry.AppendLine("  FROM ITEM");
            qry.AppendLine("  WHERE (ITEMTYPE = 0 OR ITEMTYPE = 2) ");
            qry.AppendLine("    AND HIDE = '0'");
            qry.AppendLine("    AND ITEM_CODE != '100000'");
            qry.AppendLine("    AND SUBPROCESS != 'S'");
            qry.AppendLine($"    AND CATEGORY_CODE = '{CategoryCode?.Replace("'", "''")}'");
            if (!String.IsNullOrEmpty(ItemCode))
            {
                qry.AppendLine($"    AND ITEM_CODE <> '{ItemCode.Replace("'", "''")}'");
            }
            qry.AppendLine("ORDER BY NAME1, NAME2 ");
            DataTable dtresult = new DataTable();
            clsDBProcess.DBSelect(qry.ToString(), dtresult, true, true);
            return dtresult;
        }

        public static DataTable GetSubItemByCode(string ItemCode)
        {
            StringBuilder qry = new StringBuilder();
            qry.AppendLine("SELECT A.ITEM_CODE");
            qry.AppendLine("      ,A.SUBMENU_CODE");
            // SEL is a constant 0 in every row.
            qry.AppendLine("      ,0 AS SEL");
            qry.AppendLine("      ,A.SUBMENU_LEVEL");
            qry.AppendLine("      ,A.LEVEL_NAME");
            qry.AppendLine("      ,B.NAME1");
            qry.AppendLine("      ,B.SUBPROCESS");
            qry.AppendLine("      ,A.PRICE");
            qry.AppendLine("      ,A.DINEIN");
            qry.AppendLine("      ,A.TAKEOUT");
            qry.AppendLine("      ,A.DRIVETHRU");
            qry.AppendLine("      ,A.DELIVERY");
            qry.AppendLine("   FROM ITEM_SUBMENU A");
            // The LEFT JOIN keeps submenu entries whose SUBMENU_CODE has no ITEM row; their NAME1
            // and SUBPROCESS come back NULL.
            qry.AppendLine("   LEFT OUTER JOIN ITEM B");
            qry.AppendLine("     ON B.ITEM_CODE = A.SUBMENU_CODE");
            qry.AppendLine($"  WHERE A.ITEM_CODE = '{ItemCode?.Replace("'", "''")}'");
            // Sorted by SUBMENU_LEVEL first, then name, then code, so the entries of each level
            // stay together.
            qry.AppendLine("  ORDER BY SUBMENU_LEVEL,B.NAME1, SUBMENU_CODE");


            DataTable dtresult = new DataTable();
            clsDBProcess.DBSelect(qry.ToString(), dtresult, true, true);
            return dtresult;
        }
        /// <summary>
        /// Runs dbo.CalculateRecipeCost for the item and returns its rows with each ingredient's
        /// NAME1 added.
        /// </summary>
        public static DataTable GetItemRecipe(string ItemCode, string SizeCode = null)
        {
            StringBuilder qry = new StringBuilder();

            // The procedure's output is captured in a temporary table so it can be joined to ITEM
            // in the same batch. INSERT ... EXEC requires the procedure's result columns to fit
            // these four columns in order.
            qry.AppendLine("CREATE TABLE #RecipeCost (RECIPE_CODE CHAR(6),ITEM_CODE CHAR(6),IVCONVERT DECIMAL(18, 5), PRICE DECIMAL(18, 5))");
            // SizeCode is passed as a second argument only when it is not blank. ItemCode A1 with
            // SizeCode L gives EXEC dbo.CalculateRecipeCost 'A1' ,'L'; without a size, just 'A1'.
            qry.AppendLine($"INSERT #RecipeCost EXEC dbo.CalculateRecipeCost '{ItemCode?.Replace("'", "''")}' " + (!string.IsNullOrWhiteSpace(SizeCode) ? ",'" + SizeCode.Replace("'", "''") + "'" : ""));
            qry.AppendLine("SELECT R.*,I.NAME1 FROM #RecipeCost R");
            // COLLATE sets one collation for the comparison, because the temp table's CHAR columns
            // take the tempdb default collation. The inner join drops recipe rows with no matching
            // ITEM.
            qry.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=R.ITEM_CODE COLLATE SQL_Latin1_General_CP1_CI_AS");

            DataTable dtresult = new DataTable();
            clsDBProcess.DBSelect(qry.ToString(), dtresult, true, true);
            return dtresult;
        }
        public static void UpdateItemCost(string ItemCode, double Cost)
        {
            // Does nothing unless clsConfig.codevals("CF155", 8) returns "1".
            if (clsConfig.codevals("CF155", 8) == "1")
            {
                // Cost is written as a quoted literal, for example 3.5 gives COST='3.5', and SQL
                // Server converts it to the column's type.
                clsDBProcess.DBExec($"UPDATE ITEM SET COST='{Cost}' WHERE ITEM_CODE='{ItemCode?.Replace("'", "''")}'", true);
            }
        }
        public static void UpdateItemSizeCost(string ItemCode, string SizeCode, double Cost)
        {
            // Needs both a non-blank SizeCode and the same CF155 setting as UpdateItemCost;
            // otherwise nothing is written.
            if (!string.IsNullOrWhiteSpace(SizeCode) && clsConfig.codevals("CF155", 8) == "1")
            {
                clsDBProcess.DBExec($"UPDATE ITEM_SIZE SET Cost='{Cost}' WHERE ItemCode='{ItemCode?.Replace("'", "''")}' AND SizeCode='{SizeCode.Replace("'", "''")}'", true);
            }
        }

        public static void InsertItemCategory(string CategoryName, string CategoryType)
        {
            StringBuilder qry = new StringBuilder();
            qry.AppendLine("DECLARE @CategoryCode varchar(10);");
            // The new code is the highest existing code plus one, ignoring 9999. With 1001 to 1005
            // present the new code is 1006, and an empty table starts at 1001 from the '1000'
            // default.
            qry.AppendLine("SELECT @CategoryCode = ISNULL(MAX(CATEGORY_CODE),'1000')+1 FROM ITEM_CATEGORY WHERE CATEGORY_CODE!='9999'");
            qry.AppendLine("INSERT INTO ITEM_CATEGORY (CATEGORY_CODE,CATEGORY_NAME,HIDE,CATEGORY_TYPE,REG_DATE) ");
            qry.AppendLine("VALUES (@CategoryCode");
            // The name goes in as an N literal so non-ASCII characters are kept. New categories
            // start visible, with HIDE '0' and REG_DATE set by the server.
            qry.AppendLine($",N'{CategoryName?.Replace("'", "''")}'");
            qry.AppendLine($",'0'");
            qry.AppendLine($",'{CategoryType?.Replace("'", "''")}'");
            qry.AppendLine($",GETDATE()); ");

            clsDBProcess.DBExec(qry.ToString(), true);
        }

        /// <summary>
        /// Get item by item_code
        /// </summary>
        /// <param name="itemCode">String of item_code</param>
        /// <returns>Item item_code </returns>
        internal static DataRow GetItem(string itemCode)
        {
            // Returns the first matching row, or null when the code matches nothing.
            DataTable dt = new DataTable();
            clsDBProcess.DBSelect($"SELECT * FROM ITEM WHERE Item_code = '{itemCode?.Replace("'", "''")}'", dt, true, true);
            if (dt.Rows.Count > 0)
                return dt.Rows[0];
            return null;
        }
        /// <summary>
        /// Get item by Name1
        /// </summary>
        /// <param name="name1">String of name1</param>
        /// <returns>Item name1 </returns>
        internal static DataRow GetItemByName(string name1)
        {
            DataTable dt = new DataTable();
            // name1 must not be null, since Replace is called on it without a guard. With
            // duplicate names, which row comes first is not fixed, because the query has no ORDER
            // BY.
            clsDBProcess.DBSelect($"SELECT * FROM ITEM WHERE name1 = N'{name1.Replace("'", "''")}'", dt, true, true);
            if (dt.Rows.Count > 0)
                return dt.Rows[0];
            return null;
        }
        /// <summary>
        /// Get item by Item_category by name 
        /// </summary>
        /// <param name="CategoryName">String of category_name</param>
        /// <returns>Item_category by category_name </returns>
        internal static DataRow GetCategoryByName(string CategoryName)
        {
            DataTable dt = new DataTable();
            // CategoryName must not be null, for the same reason. The N literal lets non-ASCII
            // category names match.
            clsDBProcess.DBSelect($"SELECT * FROM ITEM_CATEGORY WHERE CATEGORY_NAME= N'{CategoryName.Replace("'", "''")}'", dt, true, true);
            if (dt.Rows.Count > 0)
                return dt.Rows[0];
            return null;
        }
    }
}
