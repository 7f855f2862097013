/*
 * Builds a two-statement SQL batch that reports sales quantity, value and share of total sales,
 * first per item and price within each category, then per category. Both statements read SALE_D
 * rows with LNO = 0 whose HDATE falls within the range, joined to ITEM and ITEM_CATEGORY for
 * names. When both bounds carry more than 10 characters, an extra REG_DATE filter and its
 * parameters are added in step. The finished command is passed to clsDBProcess.DBSelect to fill
 * the returned DataSet.
 */
using ZENMETOR.Util;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Text;

namespace POPsAPI.Repositories
{
    public partial class ReportsRepository
    {
        /// <summary>
        /// From and To always bound HDATE by day; when both are longer than 10 characters they also
        /// bound REG_DATE to the minute.
        /// </summary>
        public static DataSet F_REP_ITEMTYPE_N(String From, String To)
        {
            DataSet ds = new DataSet();

            StringBuilder strGetData = new StringBuilder();
            #region SQL
            // The [%] column is this row's total over the range-wide total, times 100; for
            // example, 250 out of 1000 gives 25.
            strGetData.AppendLine(" SELECT C.CATEGORY_NAME AS CATEGORY , B.CATEGORY_CODE, B.NAME1 AS NAME,						    ");
            strGetData.AppendLine(" 	   SUM(A.QTY) AS QTY,  A.SPRICE AS PRICE, SUM(A.QTY * A.SPRICE) AS TOTAL,								    ");
            strGetData.AppendLine("        ( SUM(A.QTY * A.SPRICE) /																			");
            // A zero range total becomes NULL, so [%] comes out NULL instead of failing on
            // division by zero. This subquery has no REG_DATE condition, so its total spans the
            // whole HDATE range.
            strGetData.AppendLine(" 	    (SELECT CASE WHEN SUM(QTY * SPRICE) <> 0 THEN SUM(QTY * SPRICE) ELSE NULL END							");
            strGetData.AppendLine("          FROM SALE_D WHERE HDATE BETWEEN @datefrom AND @dateto AND LNO=0)										");
            strGetData.AppendLine("         * 100) AS [%]																						");
            strGetData.AppendLine(" FROM SALE_D A																								");
            strGetData.AppendLine(" LEFT JOIN ITEM B ON  A.ITEM_CODE = B.ITEM_CODE																");
            strGetData.AppendLine(" LEFT JOIN ITEM_CATEGORY C ON  B.CATEGORY_CODE = C.CATEGORY_CODE												");
            strGetData.AppendLine(" WHERE A.HDATE BETWEEN @datefrom AND @dateto AND A.LNO = 0													");
            // A plain 10-character date such as yyyy-MM-dd skips this clause; only longer strings
            // that carry a time add it.
            if (From.Length>10 && To.Length>10)
            {
                strGetData.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,@regfrom) AND CONVERT(DATETIME,@regto)");
            }
            // Grouping by SPRICE splits one item sold at two prices into two rows.
            strGetData.AppendLine(" GROUP BY B.CATEGORY_CODE, C.CATEGORY_NAME, B.NAME1 , A.SPRICE												    ");
            strGetData.AppendLine(" HAVING SUM(A.QTY) <> 0					                                                                    ");
            strGetData.AppendLine(" ORDER BY B.CATEGORY_CODE																					");
            // The blank line ends the first statement, so the batch returns a second result set.
            strGetData.AppendLine("");
            // Empty NAME and a PRICE of 0 keep the category rows in the same column layout as the
            // item rows.
            strGetData.AppendLine(" SELECT C.CATEGORY_NAME AS CATEGORY , B.CATEGORY_CODE, '' AS NAME,  										");
            strGetData.AppendLine(" 	   SUM(A.QTY) AS QTY,  0 AS PRICE, SUM(A.QTY * A.SPRICE) AS TOTAL,	        							    ");
            strGetData.AppendLine("        ( SUM(A.QTY * A.SPRICE) /																			");
            strGetData.AppendLine(" 	    (SELECT CASE WHEN SUM(QTY * SPRICE) <> 0 THEN SUM(QTY * SPRICE) ELSE NULL END							");
            strGetData.AppendLine("          FROM SALE_D WHERE HDATE BETWEEN @datefrom AND @dateto AND LNO=0)									");
            strGetData.AppendLine("         * 100) AS [%]																						");
            strGetData.AppendLine(" FROM SALE_D A																								");
            strGetData.AppendLine(" LEFT JOIN ITEM B ON  A.ITEM_CODE = B.ITEM_CODE																");
            strGetData.AppendLine(" LEFT JOIN ITEM_CATEGORY C ON  B.CATEGORY_CODE = C.CATEGORY_CODE												");
            strGetData.AppendLine(" WHERE A.HDATE BETWEEN @datefrom AND @dateto AND A.LNO = 0													");
            if (From.Length > 10 && To.Length > 10)
            {
                strGetData.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,@regfrom) AND CONVERT(DATETIME,@regto)");
            }
            strGetData.AppendLine(" GROUP BY B.CATEGORY_CODE, C.CATEGORY_NAME                  													");
            strGetData.AppendLine(" HAVING SUM(A.QTY) <> 0																						");
            // Categories are ordered by share of sales, and ties are broken by quantity.
            strGetData.AppendLine(" ORDER BY [%] DESC, QTY DESC																					");
            #endregion
            SqlCommand orsSQL = new SqlCommand();

            // HDATE is compared against the yyyyMMdd form of each bound, so any time of day is
            // dropped here.
            orsSQL.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            orsSQL.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            orsSQL.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            // This test must match the two clause tests above, or the SQL would use @regfrom and
            // @regto without their being declared.
            if (From.Length > 10 && To.Length > 10)
            {
                orsSQL.Parameters.Add("@regfrom", SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyy-MM-dd HH:mm");
                orsSQL.Parameters.Add("@regto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyy-MM-dd HH:mm");
            }
            orsSQL.CommandText = strGetData.ToString();
            clsDBProcess.DBSelect(orsSQL, ds, true);

            return ds;
        }
    }
}
