using System;
using System.Collections;
using System.Data.SqlClient;
using System.Linq;
using ZENMETOR.Util;

namespace POPsAPI.Common
{
    /// <summary>What a displayed number is: an amount (price format FM110) or a count.</summary>
    public enum BASQTY
    {
        AMT,
        CNT
    }

    /// <summary>Helpers of the cashier screens: number display, cash-unit lists as SQL values, and table/check locks (TAB_LOCK).</summary>
    public class CLS_COMMON
    {
        public string FN_Qty_Display(object value, BASQTY kind, bool zeroAsBlank)
        {
            return FN_Qty_Display(clsUtil.str2float(value), kind, zeroAsBlank);
        }

        /// <summary>An amount in the price format, a count as a whole number; "" for zero when zeroAsBlank.</summary>
        public string FN_Qty_Display(double value, BASQTY kind, bool zeroAsBlank)
        {
            if (zeroAsBlank && value == 0)
                return "";
            if (kind == BASQTY.CNT)
                return Math.Round(value).ToString("#,##0");
            string format = "";
            clsConfig.getformat("110", ref format);
            return value.ToString(format);
        }

        /// <summary>
        /// The first count items of the list as SQL values joined by separator, 0 for a missing or empty
        /// item; e.g. the counts of the cash units CU100..CU115.
        /// </summary>
        public string FN_ArraytoString(ArrayList list, string separator, int count)
        {
            return string.Join(separator, Enumerable.Range(0, count).Select(i =>
            {
                double value = i < list.Count ? clsUtil.str2float(list[i]) : 0;
                return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }));
        }

        /// <summary>
        /// The POS id of the terminal that holds the table, the check or either (lockType) open; "" when none does.
        /// Locks held by the terminal posId are not counted (-100: count every terminal).
        /// </summary>
        public string FN_LockCheck(string tabCode, string saleDate, string checkNo, int posId, OrdCommon.TableCheckLockType lockType)
        {
            string byTable = "TAB_CODE = @tab", byCheck = "(SALEDATE = @saledate AND CHECK_NO = @checkno)";
            string where = lockType == OrdCommon.TableCheckLockType.Table ? byTable
                : lockType == OrdCommon.TableCheckLockType.CheckNO ? byCheck : byTable + " OR " + byCheck;
            SqlCommand cmd = new SqlCommand($"SELECT POS_ID FROM TAB_LOCK WHERE ({where}) AND POS_ID <> @pos");
            cmd.Parameters.AddWithValue("@tab", tabCode ?? "");
            cmd.Parameters.AddWithValue("@saledate", saleDate ?? "");
            cmd.Parameters.AddWithValue("@checkno", checkNo ?? "");
            cmd.Parameters.AddWithValue("@pos", posId.ToString());
            return clsDBProcess.DBSelect(cmd);
        }
    }
}
