/*
 * Records a payment for each delivery check in a batch, then settles the batch as a whole. For
 * each check it reads the amount from dbo.F_GetOrderTotalAmt and picks a pay type from the order's
 * service provider. It then sends one SQL batch that numbers and inserts an ORDER_AC payment line
 * and stamps the employee on the ORDER_H header. The amounts are summed as the loop goes. After
 * every check has been processed, the sum and the full list go to InsertFinalPay in a single call.
 */
using ZENMETOR.Util;
using Models;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using static POPsAPI.Repositories.SalesRepository;
using POPsAPI.Helper;
using Models.Enum;
using System.Data;

namespace POPsAPI.Repositories
{
    public class DeliveryRepository : BaseRepository
    {
        /// <summary>
        /// checks must not be null, since the foreach reads it. An empty array skips the loop and
        /// still calls InsertFinalPay with an empty list and a total of 0. When posID or cashBox is
        /// null, each payment row uses clsUtil.getposid() or clsConfig.getcashboxcode() instead.
        /// </summary>
        public static void SettleOrders(SCHKINFO[] checks, string posID = null, string cashBox = null)
        {
            // Running sum of the recorded amounts: with checks of 12.50 and 7.25 it ends at 19.75
            // and becomes the last argument of InsertFinalPay.
            var totalAmt = 0.0;
            // APPTYPE value written on every payment row this method inserts.
            string eAPPTYPE = "3";
            foreach(var i in checks)
            {
                // The paid amount is whatever dbo.F_GetOrderTotalAmt returns for the check's date
                // and number, parsed by clsUtil.str2float. Change, VAT and tip are zero and every
                // card field is empty. Values spliced into SQL text have their single quotes
                // doubled, so O'Neil becomes O''Neil and stays inside the literal.
                var pay = new PAYINFO
                {
                    dpayed = clsUtil.str2float(clsDBProcess.DBSelect($"SELECT dbo.F_GetOrderTotalAmt('{i.saledate?.Replace("'", "''")}','{i.check_num?.Replace("'", "''")}')", true)),
                    dchange = 0.0,
                    dpayedvat = 0.0,
                    dpayedsvr = 0.0,
                    strappno = "",
                    strappdate = "",
                    strcardno = "",
                    strcpname = "",
                    strcodeCP = "",
                };
                var provider = clsDBProcess.DBSelect($"SELECT SPROVIDER_CODE FROM ORDER_H WHERE TAB_CODE='{i.tab_code?.Replace("'", "''")}' AND SALEDATE='{i.saledate?.Replace("'", "''")}' AND CHECK_NO='{i.check_num?.Replace("'", "''")}'", true);
                // Default pay type. It is replaced only when the order has a provider, its PAID
                // column is "1" and that provider has a non-empty AccountCode.
                var payType = "PY100";
                // The && short-circuits, so the PAID query runs only when a provider code was
                // found.
                if (!string.IsNullOrEmpty(provider) && clsDBProcess.DBSelect($"SELECT PAID FROM ORDER_H WHERE TAB_CODE='{i.tab_code?.Replace("'", "''")}' AND SALEDATE='{i.saledate?.Replace("'", "''")}' AND CHECK_NO='{i.check_num?.Replace("'", "''")}'", true) == "1")
                {
                    // provider is known to be non-empty here, so calling Replace on it needs no
                    // null guard.
                    var payCode = clsDBProcess.DBSelect($"SELECT AccountCode FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE='{provider.Replace("'", "''")}'", true);
                    if (!string.IsNullOrEmpty(payCode))
                        payType = payCode;
                }

                // One batch per check. The SNO lookup and the INSERT must share it, because
                // @nextsno is a T-SQL variable that lives only for that batch.
                var query = new StringBuilder();

                query.AppendLine("DECLARE @nextsno INT");
                // Next line number for this check is one more than the highest SNO already in
                // ORDER_AC, or 1 when none exist; with SNO 1 and 2 present, the new row gets 3.
                query.AppendLine("SELECT @nextsno = ISNULL(MAX(SNO),0)+1 ");
                query.AppendLine(" FROM ORDER_AC WHERE TAB_CODE = @tab_code");
                query.AppendLine(" AND SALEDATE = @saledate");
                query.AppendLine(" AND CHECK_NO = @check_no");
                query.AppendLine("");

                // INSERT ORDER_AC
                query.AppendLine(" INSERT INTO ORDER_AC (TAB_CODE, SALEDATE, CHECK_NO, SNO");
                query.AppendLine(", POS_ID, CASHBOX, PAY_GUBUN, PAY_TYPE");
                query.AppendLine(", APPAMT, AMT, VAT, TIP_AMT, REG_EMPCODE");
                query.AppendLine(", REG_DATE, APPTYPE, APPNO, APPDATE, EXPDATE");
                query.AppendLine(", IDSTR, CARDCOMPANY_NAME, CARDCOMPANY_CODE, SETTLE_END, INMM");
                query.AppendLine(" , CASH_PAID, CASH_CHANGE, CurrencyCode, CurrencyConvRate");
                query.AppendLine(") ");

                query.AppendLine(" VALUES ( ");
                query.AppendLine(" @tab_code, @saledate, @check_no, @nextsno");
                // PAY_GUBUN is fixed at '0'. Further down, EXPDATE is an empty string, SETTLE_END
                // is '0' and INMM is '00'.
                query.AppendLine(", @pos_id, @cashbox, '0', @paytype");
                query.AppendLine(", @appamt, @amt, @vat, @tip_amt, @reg_empcode");
                query.AppendLine(", GETDATE(), @apptype, @appno, @appdate, ''");
                query.AppendLine(", @idstr, @cardcompany_name, @cardcompany_code, '0' ,'00'");
                query.AppendLine(", @cash_paid, @cash_change, @CurrencyCode, @CurrencyConvRate");
                query.AppendLine(" )");
                query.AppendLine("");

                // Besides the payment row, the header's REG_EMPCODE is overwritten with the
                // check's regempcode, which becomes NULL when the check has none.
                query.AppendLine("UPDATE ORDER_H ");
                query.AppendLine("SET REG_EMPCODE = @reg_empcode ");
                query.AppendLine("WHERE TAB_CODE = @tab_code ");
                query.AppendLine(" AND SALEDATE = @saledate ");
                query.AppendLine(" AND CHECK_NO = @check_no ");

                SqlCommand cmd = new SqlCommand();
                // In these AddWithValue calls the SqlDbType argument is only the initial value and
                // is replaced by the assignment. Each parameter's type is therefore inferred from
                // the assigned value, and null inputs become DBNull.Value.
                cmd.Parameters.AddWithValue("@tab_code", SqlDbType.Char).Value = (i.tab_code == null) ? (object)DBNull.Value : i.tab_code;
                cmd.Parameters.AddWithValue("@saledate", SqlDbType.Char).Value = (i.saledate == null) ? (object)DBNull.Value : i.saledate;
                cmd.Parameters.AddWithValue("@check_no", SqlDbType.Char).Value = (i.check_num == null) ? (object)DBNull.Value : i.check_num;
                cmd.Parameters.AddWithValue("@pos_id", SqlDbType.Char).Value = (posID == null) ? (object)clsUtil.getposid() : posID;
                cmd.Parameters.AddWithValue("@cashbox", SqlDbType.Char).Value = (cashBox == null) ? (object)clsConfig.getcashboxcode() : cashBox;
                cmd.Parameters.AddWithValue("@paytype", SqlDbType.Char).Value = payType;
                // APPAMT, AMT and CASH_PAID all receive the same amount read for the check.
                cmd.Parameters.AddWithValue("@appamt", SqlDbType.Money).Value = pay.dpayed;
                cmd.Parameters.AddWithValue("@amt", SqlDbType.Money).Value = pay.dpayed;
                cmd.Parameters.AddWithValue("@vat", SqlDbType.Money).Value = pay.dpayedvat;
                cmd.Parameters.AddWithValue("@tip_amt", SqlDbType.Money).Value = pay.dpayedsvr;
                cmd.Parameters.AddWithValue("@reg_empcode", SqlDbType.Char).Value = (i.regempcode == null) ? (object)DBNull.Value : i.regempcode;
                cmd.Parameters.AddWithValue("@apptype", SqlDbType.Char).Value = (eAPPTYPE == null) ? (object)DBNull.Value : eAPPTYPE;
                cmd.Parameters.AddWithValue("@appno", SqlDbType.VarChar).Value = (pay.strappno == null) ? DBNull.Value : (object)pay.strappno;
                cmd.Parameters.AddWithValue("@appdate", SqlDbType.VarChar).Value = (pay.strappdate == null) ? DBNull.Value : (object)pay.strappdate;
                cmd.Parameters.AddWithValue("@idstr", SqlDbType.NVarChar).Value = (pay.strcardno == null) ? (object)DBNull.Value : pay.strcardno;
                cmd.Parameters.AddWithValue("@cardcompany_name", SqlDbType.NVarChar).Value = (pay.strcpname == null) ? (object)DBNull.Value : pay.strcpname;
                cmd.Parameters.AddWithValue("@cardcompany_code", SqlDbType.VarChar).Value = (pay.strcodeCP == null) ? (object)DBNull.Value : pay.strcodeCP;
                cmd.Parameters.AddWithValue("@cash_paid", SqlDbType.Money).Value = pay.dpayed;
                cmd.Parameters.AddWithValue("@cash_change", SqlDbType.Money).Value = pay.dchange;
                // Falls back to currency code FC100 when pay has no non-blank currency code.
                cmd.Parameters.AddWithValue("@CurrencyCode", SqlDbType.Char).Value = (!String.IsNullOrWhiteSpace(pay.Currency?.Code)) ? pay.Currency?.Code : "FC100";
                // If Currency is null, the ToString result is null, so the rate becomes 1.
                cmd.Parameters.AddWithValue("@CurrencyConvRate", SqlDbType.Decimal).Value = (!String.IsNullOrWhiteSpace(pay.Currency?.ConvRate.ToString())) ? pay.Currency?.ConvRate : 1;
                cmd.CommandText = query.ToString();
               

                // Each check's batch is executed before the next check is read.
                clsDBProcess.DBExec(cmd);
                totalAmt += pay.dpayed;
            }
            // Settles the batch in one call with the summed total. The other arguments are fixed:
            // settle type Delivery, label DELIVERY, an empty PAYINFO and 0.
            InsertFinalPay(checks.ToList(), "", SettleType.Delivery, "DELIVERY", false, false, true, new PAYINFO(), 0, "", totalAmt);
        }
    }
}
