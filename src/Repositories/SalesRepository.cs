/*
 * Reads and writes sale records in SQL Server through Util.clsDBProcess. InsertFinalPay closes
 * each check of a payment by running PROC_SALE_PROCESS, then records delivery shortages, builds or
 * prints receipts and sends a tender notification; InsertCashPayment adds one payment row to
 * ORDER_AC. The other methods look up posted sales in SALE_H and their SALE_D, SALE_DC and SALE_AC
 * rows, keyed by an HDATE and HNO pair that many queries compare as the one concatenated string
 * HDATE+HNO. SelectScalar and SaleIdCommand are the shared helpers for single-value lookups. The
 * class holds no state; InsertFinalPay waits on OrderRepository.PrintTasks and starts background
 * print and notify tasks.
 */
using Models;
using Models.Enum;
using POPsAPI.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Util = ZENMETOR.Util;
using ZENMETOR.Util;

namespace POPsAPI.Repositories
{
    /// <summary>
    /// All members are static and build a fresh SqlCommand per call, so callers need no instance
    /// and no call order beyond the data already existing in the tables each query reads.
    /// </summary>
    public class SalesRepository
    {
        #region Public Methods
        /// <summary>
        /// Convenience overload that asks for no receipt images, uses the configured POS id and
        /// cash box, and returns only the success flag of the full overload.
        /// </summary>
        public static bool InsertFinalPay(List<SCHKINFO> checks, string _type, SettleType settleType,
            string strprocess, bool partialPayment, bool clearTable, bool print, PAYINFO _payinfo, double remBalance, string vncode, double totalAmt)
        {
            return InsertFinalPay(checks, _type, settleType, strprocess, partialPayment, clearTable, print,
                _payinfo, remBalance, vncode, totalAmt, false).Item1;
        }

        /// <summary>
        /// Closes every check in the list in order and returns a success flag plus the receipt
        /// bitmaps; the list is non-null only when getReceiptImage is true. The first check that
        /// fails stops the loop and returns false with no images, so checks before it stay closed.
        /// </summary>
        public static Tuple<bool, List<Bitmap>> InsertFinalPay(List<SCHKINFO> checks, string _type, SettleType settleType,
            string strprocess, bool partialPayment, bool clearTable, bool print, PAYINFO _payinfo,
            double remBalance, string vncode, double totalAmt, bool getReceiptImage, string posID = null, string cashbox = null)
        {
            // A partial payment reports success without touching the database, printing or
            // notifying; only the final payment closes the checks.
            if (partialPayment)
                return new Tuple<bool, List<Bitmap>>(true, null);

            // Blocks until every queued order print task has finished before any check is closed.
            Task.WaitAll(OrderRepository.PrintTasks.AsParallel().ToArray());
            // Set when a delivery receipt should be replaced by one combined summary printed after
            // the loop.
            bool deliverySummary = false;
            List<Bitmap> receiptFiles = null;
            if (getReceiptImage)
                receiptFiles = new List<Bitmap>();

            // Collects the HDATE and HNO returned for each closed check; only the delivery summary
            // reads it.
            List<KeyValuePair<string, string>> hnoAndDates = new List<KeyValuePair<string, string>>();

            // A queue copy of the list; each check is dequeued once, so the list itself is never
            // changed.
            Queue<SCHKINFO> checkQueue = new Queue<SCHKINFO>();
            foreach (SCHKINFO check in checks)
                checkQueue.Enqueue(check);

            POPs.BILLPRINTOPT bilprintopt;
            // The receipt is printed here only under POS_MANAGEMENT and when print is true;
            // getReceiptImage forces building it regardless.
            bilprintopt = Util.clsConfig.codevals("CF120", 6) == "1" ? POPs.BILLPRINTOPT.POS_MANAGEMENT : POPs.BILLPRINTOPT.INDIV;
            Util.clsUtil.L4NLogger.AppendLog(" Beginning of InsertFinalPay \n");

            // Passed to the procedure as the string "0" or "3" through @CLEAR_GBN.
            int clearTables = 0;
            if (clearTable)
            {
                clearTables = 3;
            }

            string strCloseTime = Util.clsConfig.codevals("CF110", 2);
            // Turns the four-character config value into HH:MM, for example "2330" becomes
            // "23:30"; a value shorter than four characters makes Substring throw.
            strCloseTime = strCloseTime.Substring(0, 2) + ":" + strCloseTime.Substring(2, 2);

            string stemp = "";
            // stemp receives the numeric format string used below to round the point value.
            Util.clsConfig.getformat("110", ref stemp);

            while (checkQueue.Count > 0)
            {
                SCHKINFO check = checkQueue.Dequeue();

                // Asks the database function for the points this check earns; SelectScalar yields
                // "" when the query returns no row.
                SqlCommand pointCmd = new SqlCommand("SELECT dbo.F_CALCPOINT(@saledate, @checkNo, @pointCode)");
                pointCmd.Parameters.AddWithValue("@saledate", (object)check.saledate ?? DBNull.Value);
                pointCmd.Parameters.AddWithValue("@checkNo", (object)check.check_num ?? DBNull.Value);
                pointCmd.Parameters.AddWithValue("@pointCode", (object)Util.clsConfig.codevals("CF130", 8) ?? DBNull.Value);
                string strVal = SelectScalar(pointCmd);
                // Only NORMAL settlements earn points; any other settle type forces zero.
                if (settleType != SettleType.NORMAL)
                    strVal = "0";

                strVal = Util.clsUtil.str2float(strVal).ToString(stemp);

                // A null or blank customer code is stored as "10000000" and earns no points.
                string cust = string.IsNullOrEmpty(check.customercode) ? "" : check.customercode.Trim();
                if (string.IsNullOrEmpty(cust))
                {
                    cust = "10000000";
                    strVal = "0";
                }
                else if (cust != "10000000")
                {
                    // Any other code missing from CUSTOMER is inserted with type 0 and HIDE 0
                    // before the sale is posted; if the lookup itself fails, no insert is made.
                    DataTable chkcust = new DataTable();
                    SqlCommand custCmd = new SqlCommand("SELECT * FROM CUSTOMER WHERE CUSTOMER_CODE = @customer");
                    custCmd.Parameters.AddWithValue("@customer", cust);
                    if (Util.clsDBProcess.DBSelect(custCmd, chkcust) == 0 &&
                    chkcust.Rows.Count < 1)
                    {
                        SqlCommand insertCustCmd = new SqlCommand("INSERT INTO CUSTOMER (CUSTOMER_CODE, CUSTOMERTYPE, HIDE) VALUES (@customer, 0, 0)");
                        insertCustCmd.Parameters.AddWithValue("@customer", cust);
                        Util.clsDBProcess.DBExec(insertCustCmd);
                    }
                }

                // Tax flag for @TAXAPP: a check marked NOTAX = "1" always gets "1", otherwise the
                // value depends on the process type, and any process not listed stays "0".
                string strAutoTax = "0";
                SqlCommand noTaxCmd = new SqlCommand(" SELECT NOTAX FROM ORDER_H WHERE SALEDATE = @saledate AND CHECK_NO = @checkNo ");
                noTaxCmd.Parameters.AddWithValue("@saledate", (object)check.saledate ?? DBNull.Value);
                noTaxCmd.Parameters.AddWithValue("@checkNo", (object)check.check_num ?? DBNull.Value);
                if (SelectScalar(noTaxCmd) == "1")
                {
                    strAutoTax = "1";
                }
                else
                {
                    switch (strprocess)
                    {
                        case "DINEIN":
                            strAutoTax = Util.clsConfig.codevals("CF109", 5);
                            break;

                        case "GIFTCARD":
                        case "TAKEOUT":

                            // The filter returns a value only for business types E and T, so any
                            // other type, or no order row, falls to the empty-string case.
                            SqlCommand busiTypeCmd = new SqlCommand(" SELECT BUSI_TYPE FROM ORDER_H WHERE SALEDATE = @saledate AND CHECK_NO = @checkNo AND BUSI_TYPE IN ('E','T') ");
                            busiTypeCmd.Parameters.AddWithValue("@saledate", (object)check.saledate ?? DBNull.Value);
                            busiTypeCmd.Parameters.AddWithValue("@checkNo", (object)check.check_num ?? DBNull.Value);
                            string strBusiType = SelectScalar(busiTypeCmd);
                            switch (strBusiType)
                            {
                                case "":
                                    strAutoTax = Util.clsConfig.codevals("CF109", 6);
                                    break;

                                case "E":
                                    strAutoTax = Util.clsConfig.codevals("CF109", 7);
                                    break;

                                case "T":
                                    // For type T the CF109 position 8 value applies only when
                                    // position 6 is "1"; otherwise tax is "0".
                                    if (Util.clsConfig.codevals("CF109", 6) != "1")
                                    {
                                        strAutoTax = "0";
                                    }
                                    else
                                    {
                                        strAutoTax = Util.clsConfig.codevals("CF109", 8);
                                    }
                                    break;
                            }
                            break;

                        default:

                            break;
                    }
                }

                // The stored procedure posts the check and returns a row with RESULT, HDATE and
                // HNO.
                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter sqlParameter = null;
                sqlParameter = new SqlParameter("@TABLECODE", check.tab_code);
                cmd.Parameters.Add(sqlParameter);
                sqlParameter = new SqlParameter("@SALEDATE", check.saledate);
                cmd.Parameters.Add(sqlParameter);
                sqlParameter = new SqlParameter("@CHECKNO", check.check_num);
                cmd.Parameters.Add(sqlParameter);
                sqlParameter = new SqlParameter("@CLOSETIME", strCloseTime);
                cmd.Parameters.Add(sqlParameter);
                // Explicit cashbox and posID arguments win; null falls back to the values
                // configured on this terminal.
                sqlParameter = new SqlParameter("@CASHBOX", cashbox ?? Util.clsConfig.getcashboxcode());
                cmd.Parameters.Add(sqlParameter);
                sqlParameter = new SqlParameter("@POSID", posID ?? Util.clsUtil.getposid());
                cmd.Parameters.Add(sqlParameter);
                // A check with no registering employee is posted under the currently signed-in
                // employee.
                if (check.regempcode == null)
                    sqlParameter = new SqlParameter("@REGEMP", Util.clsUtil.getempno());
                else
                    sqlParameter = new SqlParameter("@REGEMP", check.regempcode);
                cmd.Parameters.Add(sqlParameter);

                sqlParameter = new SqlParameter("@CUSTOMER", cust);
                cmd.Parameters.Add(sqlParameter);

                // strVal is already rounded with stemp, so the points sent are the rounded figure.
                sqlParameter = new SqlParameter("@ADDPOINT", Util.clsUtil.str2float(strVal));
                cmd.Parameters.Add(sqlParameter);
                sqlParameter = new SqlParameter("@CLEAR_GBN", clearTables.ToString());
                cmd.Parameters.Add(sqlParameter);
                sqlParameter = new SqlParameter("@PAGERNO", check.pagerNo ?? "");
                cmd.Parameters.Add(sqlParameter);

                cmd.CommandText = "PROC_SALE_PROCESS";
                sqlParameter = new SqlParameter("@TAXAPP", strAutoTax);
                cmd.Parameters.Add(sqlParameter);

                Util.clsUtil.L4NLogger.AppendLog(" PROC_SALE_PROCESS Start ");

                DataTable dtproc = new DataTable();
                bool err = false;
                // If the procedure call fails or returns no row, no shortage row, receipt,
                // notification or summary entry is made for the check, and the method returns
                // false.
                if (Util.clsDBProcess.DBSelect(cmd, dtproc) == 0 &&
                    dtproc.Rows.Count > 0)
                {
                    err = false;
                    try
                    {
                        // A positive RESULT, or one that cannot be read as an integer, marks the
                        // check as failed; that flag is acted on only after the receipt and
                        // notification steps below.
                        if (Convert.ToInt32(dtproc.Rows[0]["RESULT"].ToString()) > 0) err = true;
                        else err = false;
                    }
                    catch
                    {
                        err = true;
                    }

                    string hdate = dtproc.Rows[0]["HDATE"].ToString();
                    string HNO = dtproc.Rows[0]["HNO"].ToString();

                    // Delivery payments with a shortage or cash-over link the new sale to this
                    // POS's open cashier bank.
                    if (strprocess == "DELIVERY" && (_payinfo.shortage != 0 || _payinfo.cashover != 0))
                        InsertIntoDelShort(hdate, HNO);

                    if ((bilprintopt == POPs.BILLPRINTOPT.POS_MANAGEMENT && print) || getReceiptImage)
                    {
                        // With CF124 position 16 equal to "0", delivery checks get no individual
                        // receipt; one summary is printed after all checks succeed.
                        if (strprocess == "DELIVERY" && Util.clsConfig.codevals("CF124", 16) == "0")
                        {
                            deliverySummary = true;
                        }
                        else
                        {
                            // A new list per check, so the background task below prints only this
                            // check's lines.
                            ArrayList pList = new ArrayList();
                            if (getReceiptImage)
                            {
                                // Image requests build the receipt synchronously so the bitmap is
                                // in the returned list before the method ends.
                                receiptFiles.Add(
                                    Initializer.clsOrdCommon.MakeFinalCheck(check.saledate + check.check_num, pList, _type, _payinfo,
                                        PrintTypeEnum.Check, remBalance, vncode, true, posID));
                            }
                            else
                            {
                                // Printing runs in the background and is not awaited; a print
                                // error does not change the result.
                                Task.Run(() =>
                               {
                                   Initializer.clsOrdCommon.MakeFinalCheck(check.saledate + check.check_num, pList, _type, _payinfo, PrintTypeEnum.Check, remBalance, vncode, false, posID);
                                   Initializer.clsOrdCommon.Printout(pList);
                               });
                            }
                        }
                    }

                    // The notification carries the posted sale key HDATE+HNO and the whole payment
                    // total, not a per-check amount.
                    SendNotify(hdate + HNO, totalAmt);

                    // Because this check comes after printing and notifying, a check whose RESULT
                    // is positive still gets its receipt and notification before false is
                    // returned.
                    if (err)
                    {
                        Util.clsUtil.writeerrlog("Process filed.. unable to finish the Procedure... ");
                        return new Tuple<bool, List<Bitmap>>(false, null);
                    }

                    // Recorded only for checks whose procedure reported no error.
                    hnoAndDates.Add(new KeyValuePair<string, string>(hdate, HNO));
                }
                else
                {
                    Util.clsUtil.writeerrlog("Process failed.. unable to run the Procedure... ");
                    return new Tuple<bool, List<Bitmap>>(false, null);
                }
            }

            // Reached only when every check succeeded, so the summary lists all of them.
            if (deliverySummary)
            {
                Initializer.clsOrdCommon.PrintDeliveryDetails(hnoAndDates, totalAmt, _payinfo.dpayed, _payinfo.shortage, _payinfo.cashover);
            }

            Util.clsUtil.L4NLogger.AppendLog(" PROC_SALE_PROCESS Finished ");

            return new Tuple<bool, List<Bitmap>>(true, receiptFiles);
        }


        /// <summary>
        /// Latest payment time of a sale; a sale with no SALE_AC rows yields "" from SelectScalar,
        /// and DateTime.Parse then throws FormatException.
        /// </summary>
        internal static DateTime GetSaleAcMaxDate(SaleID saleID) => DateTime.Parse(
            SelectScalar(SaleIdCommand(
                    "SELECT MAX(AC.REG_DATE) FROM SALE_AC AC INNER JOIN SALE_H H ON AC.HDATE = H.HDATE AND AC.HNO = H.HNO WHERE H.HDATE + H.HNO = @saleId", saleID)));

        /// <summary>
        /// Returns the first matching sale or null; a null link is searched as "".
        /// </summary>
        internal static SaleID GetSaleByCheckLink(string checkLink)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand("SELECT HDATE, HNO FROM SALE_H WHERE CHECK_LINK = @checkLink");
            cmd.Parameters.AddWithValue("@checkLink", checkLink ?? "");
            Util.clsDBProcess.DBSelect(cmd, dt);
            if (dt.Rows.Count > 0)
                return new SaleID(dt.Rows[0]["HDATE"].ToString(), dt.Rows[0]["HNO"].ToString(), checkLink);

            return null;
        }
        /// <summary>
        /// Total amount of the sale; throws FormatException when no sale matches, because the empty
        /// result cannot be parsed.
        /// </summary>
        public static double GetTAMT(SaleID saleId) => double.Parse(
            SelectScalar(SaleIdCommand("SELECT TAMT FROM SALE_H WHERE HDATE+HNO = @saleId", saleId)));

        /// <summary>
        /// Lists sales in the HDATE range for integration, each query limited to
        /// CAN_INSERT_INTEGRATION = 1 and each row carrying its last payment time and customer last
        /// name.
        /// </summary>
        public static SaleID[] GetCheckLinkBetween(DateTime from, DateTime to, SaleStatusEnum status)
        {
            List<SaleID> result = new List<SaleID>();
            DataTable dt = new DataTable();
            string saleType = null;
            StringBuilder sb = new StringBuilder();
            switch (status)
            {
                // Normal sales are those with no SALETYPE.
                case SaleStatusEnum.Normal:
                    sb.AppendLine("SELECT HDATE, HNO, CHECK_LINK, TAMT, REG_DATE ");
                    sb.AppendLine(", (SELECT MAX(AC.REG_DATE) FROM SALE_AC AC WHERE HDATE = H.HDATE AND HNO = H.HNO) AS AC_LASTDATE");
                    sb.AppendLine(", (SELECT C.LASTNAME FROM CUSTOMER C WHERE C.CUSTOMER_CODE = H.CUSTOMER_CODE) AS CUSTOMERNAME");
                    sb.AppendLine($"FROM SALE_H H WHERE HDATE BETWEEN {from.ToHdateFormat()} AND {to.ToHdateFormat()} AND SALETYPE IS NULL AND CAN_INSERT_INTEGRATION = 1");
                    break;

                // Void and refund rows in the range are used only to collect REFUND_LINK values;
                // the rows returned are the sales those links name, which are not filtered by date
                // themselves.
                case SaleStatusEnum.Void:
                case SaleStatusEnum.Refund:
                    saleType = "V";
                    if (status == SaleStatusEnum.Refund) saleType = "R";
                    sb.AppendLine("WITH CTE");
                    sb.AppendLine("AS");
                    sb.AppendLine("(");
                    sb.AppendLine($"SELECT REFUND_LINK FROM SALE_H WHERE HDATE BETWEEN {from.ToHdateFormat()} AND '{to.ToHdateFormat()}'");
                    sb.AppendLine($"AND SALETYPE = '{saleType}'");
                    sb.AppendLine("\tAND REFUND_LINK IS NOT NULL");
                    sb.AppendLine(")");
                    sb.AppendLine("SELECT HDATE, HNO, CHECK_LINK, TAMT, REG_DATE");
                    sb.AppendLine(", (SELECT MAX(AC.REG_DATE) FROM SALE_AC AC WHERE HDATE = H.HDATE AND HNO = H.HNO) AS AC_LASTDATE");
                    sb.AppendLine(", (SELECT C.LASTNAME FROM CUSTOMER C WHERE C.CUSTOMER_CODE = H.CUSTOMER_CODE) AS CUSTOMERNAME");
                    sb.AppendLine($"FROM SALE_H H WHERE HDATE+HNO IN (SELECT REFUND_LINK FROM CTE)");
                    sb.AppendLine($"AND CAN_INSERT_INTEGRATION = 1");
                    break;

                // Item voids are the rows whose SALETYPE is 'C'.
                case SaleStatusEnum.VoidItem:
                    saleType = "C";
                    sb.AppendLine("SELECT HDATE, HNO, CHECK_LINK, TAMT, REG_DATE ");
                    sb.AppendLine(", (SELECT MAX(AC.REG_DATE) FROM SALE_AC AC WHERE HDATE = H.HDATE AND HNO = H.HNO) AS AC_LASTDATE");
                    sb.AppendLine(", (SELECT C.LASTNAME FROM CUSTOMER C WHERE C.CUSTOMER_CODE = H.CUSTOMER_CODE) AS CUSTOMERNAME");
                    sb.AppendLine($"FROM SALE_H H WHERE HDATE BETWEEN {from.ToHdateFormat()} AND {to.ToHdateFormat()} AND SALETYPE = '{saleType}' AND CAN_INSERT_INTEGRATION = 1");
                    break;

                // Total returns every non-negative sale in the range whatever its SALETYPE, and
                // leaves saleType null.
                case SaleStatusEnum.Total:
                    sb.AppendLine("SELECT HDATE, HNO, CHECK_LINK, TAMT, REG_DATE ");
                    sb.AppendLine(", (SELECT MAX(AC.REG_DATE) FROM SALE_AC AC WHERE HDATE = H.HDATE AND HNO = H.HNO) AS AC_LASTDATE");
                    sb.AppendLine(", (SELECT C.LASTNAME FROM CUSTOMER C WHERE C.CUSTOMER_CODE = H.CUSTOMER_CODE) AS CUSTOMERNAME");
                    sb.AppendLine($"FROM SALE_H H WHERE HDATE BETWEEN {from.ToHdateFormat()} AND {to.ToHdateFormat()} AND TAMT >= 0 AND CAN_INSERT_INTEGRATION = 1");
                    break;
            }

            Util.clsDBProcess.DBSelect(sb.ToString(), dt);
            foreach (DataRow row in dt.Rows)
            {
                // SaleType echoes the filter used, so for Void and Refund it is "V" or "R" even
                // though the row is the linked original sale; Normal and Total leave it null.
                SaleID saleID = new SaleID(row["HDATE"].ToString(), row["HNO"].ToString(), row["CHECK_LINK"].ToString())
                {
                    SaleType = saleType,
                    TAMT = Util.clsUtil.str2float(row["TAMT"].ToString()),
                    RegDate =  DateTime.Parse(row["REG_DATE"].ToString()),
                    SaleAcLastUpdate = string.IsNullOrWhiteSpace(row["AC_LASTDATE"]?.ToString())? null : new DateTime?(DateTime.Parse(row["AC_LASTDATE"].ToString())),
                    CusotmerName = !string.IsNullOrWhiteSpace(row["CUSTOMERNAME"]?.ToString()) ? row["CUSTOMERNAME"].ToString() : null,
                };

                result.Add(saleID);
            }

            return result.ToArray();
        }

        private static string GetCustomerName(SaleID saleID)
        {
            return  SelectScalar(SaleIdCommand(
                    "SELECT (SELECT C.LASTNAME FROM CUSTOMER C WHERE C.CUSTOMER_CODE = H.CUSTOMER_CODE) FROM SALE_H H WHERE H.HDATE+H.HNO = @saleId", saleID));
        }
        /// <summary>
        /// Last name of the employee who registered the sale, or "" when the sale or employee is
        /// not found.
        /// </summary>
        internal static string GetEmpNameOfSale(SaleID saleID) => SelectScalar(SaleIdCommand(
                    "SELECT (SELECT LASTNAME FROM EMPLOYEE WHERE EMPLOYEE_CODE = REG_EMPCODE) FROM SALE_H WHERE HDATE+HNO = @saleId", saleID));

        /// <summary>
        /// Finds the sale whose REFUND_LINK points at the given sale, the reverse of the link
        /// followed in GetCheckLinkBetween; null when none exists.
        /// </summary>
        internal static SaleID GetSaleIDByRefundLink(SaleID saleID)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand("SELECT HDATE, HNO, CHECK_LINK FROM SALE_H WHERE REFUND_LINK = @refundLink");
            cmd.Parameters.AddWithValue("@refundLink", saleID.Hdate + saleID.Hno);
            Util.clsDBProcess.DBSelect(cmd, dt);
            if (dt.Rows.Count > 0)
                return new SaleID( dt.Rows[0]["HDATE"].ToString(), dt.Rows[0]["HNO"].ToString(), dt.Rows[0]["CHECK_LINK"].ToString());
            return null;
        }

        /// <summary>
        /// Copies every open cashier bank row (CLOSE_TYPE '0') of this terminal into DEL_SHORT_D
        /// with the sale key; no open bank inserts nothing, several insert one row each.
        /// </summary>
        private static void InsertIntoDelShort(string hdate, string HNO)
        {
            StringBuilder squery = new StringBuilder();

            squery.Append("insert into DEL_SHORT_D(HDATE, HNO, CASHBOX, POS_ID, SALE_HDATE, SALE_HNO)");

            squery.Append("          SELECT  HDATE, HNO, CASHBOX, POS_ID, @saleHdate, @saleHno");
            squery.Append("          FROM CASHIER_BANK WHERE POS_ID = @posId AND CLOSE_TYPE = '0' ");

            SqlCommand cmd = new SqlCommand(squery.ToString());
            cmd.Parameters.AddWithValue("@saleHdate", hdate ?? "");
            cmd.Parameters.AddWithValue("@saleHno", HNO ?? "");
            // Always uses the locally configured POS id, even when InsertFinalPay was given a
            // different posID.
            cmd.Parameters.AddWithValue("@posId", Util.clsUtil.getposid() ?? "");
            Util.clsDBProcess.DBExec(cmd);
        }

        /// <summary>
        /// Adds one payment row to ORDER_AC for the check and stamps its employee on ORDER_H, in
        /// one batch; returns true only when DBExec returns 0.
        /// </summary>
        public static bool InsertCashPayment(PAYINFO res, string App_type, SCHKINFO sckinfo, bool onlyPaidAmt = false, string posID = null, string cashBox = null)
        {
            StringBuilder sqlcmd = new StringBuilder();

            // The next SNO is one past the highest for this table, date and check, so the first
            // payment of a check gets 1.
            sqlcmd.AppendLine("DECLARE @nextsno INT");
            sqlcmd.AppendLine("SELECT @nextsno = ISNULL(MAX(SNO),0)+1 ");
            sqlcmd.AppendLine(" FROM ORDER_AC WHERE TAB_CODE = @tab_code");
            sqlcmd.AppendLine(" AND SALEDATE = @saledate");
            sqlcmd.AppendLine(" AND CHECK_NO = @check_no");
            sqlcmd.AppendLine("");
            sqlcmd.AppendLine(" INSERT INTO ORDER_AC (TAB_CODE, SALEDATE, CHECK_NO, SNO");
            sqlcmd.AppendLine(", POS_ID, CASHBOX, PAY_GUBUN, PAY_TYPE");
            sqlcmd.AppendLine(", APPAMT, AMT, VAT, TIP_AMT, REG_EMPCODE");
            sqlcmd.AppendLine(", REG_DATE, APPTYPE, APPNO, APPDATE, EXPDATE");
            sqlcmd.AppendLine(", IDSTR, CARDCOMPANY_NAME, CARDCOMPANY_CODE, SETTLE_END, INMM");
            sqlcmd.AppendLine(" , CASH_PAID, CASH_CHANGE, CurrencyCode, CurrencyConvRate");
            sqlcmd.AppendLine(") ");
            sqlcmd.AppendLine(" VALUES ( ");
            sqlcmd.AppendLine(" @tab_code, @saledate, @check_no, @nextsno");
            sqlcmd.AppendLine(", @pos_id, @cashbox, '0', 'PY100'");
            sqlcmd.AppendLine(", @appamt, @amt, @vat, @tip_amt, @reg_empcode");
            sqlcmd.AppendLine(", GETDATE(), @apptype, @appno, @appdate, ''");
            sqlcmd.AppendLine(", @idstr, @cardcompany_name, @cardcompany_code, '0' ,'00'");
            sqlcmd.AppendLine(", @cash_paid, @cash_change, @CurrencyCode, @CurrencyConvRate");
            sqlcmd.AppendLine(" )");
            sqlcmd.AppendLine("");
            sqlcmd.AppendLine("UPDATE ORDER_H ");
            sqlcmd.AppendLine("SET REG_EMPCODE = @reg_empcode ");
            sqlcmd.AppendLine("WHERE TAB_CODE = @tab_code ");
            sqlcmd.AppendLine(" AND SALEDATE = @saledate ");
            sqlcmd.AppendLine(" AND CHECK_NO = @check_no ");

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@tab_code", SqlDbType.Char).Value = (object)sckinfo.tab_code ?? DBNull.Value;
            cmd.Parameters.AddWithValue("@saledate", SqlDbType.Char).Value = (object)sckinfo.saledate ?? DBNull.Value;
            cmd.Parameters.AddWithValue("@check_no", SqlDbType.Char).Value = (object)sckinfo.check_num ?? DBNull.Value;
            cmd.Parameters.AddWithValue("@pos_id", SqlDbType.Char).Value = posID ?? Util.clsUtil.getposid();
            cmd.Parameters.AddWithValue("@cashbox", SqlDbType.Char).Value = cashBox ?? Util.clsConfig.getcashboxcode();
            // The recorded amount is the cash paid when there is no change or onlyPaidAmt is set,
            // otherwise the original balance; for 50 paid on a 42.50 balance with 7.50 change it
            // records 42.50, or 50 with onlyPaidAmt.
            cmd.Parameters.AddWithValue("@appamt", SqlDbType.Money).Value = res.dchange == 0 | onlyPaidAmt ? res.dpayed : res.dorgbal;
            cmd.Parameters.AddWithValue("@amt", SqlDbType.Money).Value = res.dchange == 0 | onlyPaidAmt ? res.dpayed : res.dorgbal;
            cmd.Parameters.AddWithValue("@vat", SqlDbType.Money).Value = res.dpayedvat;
            cmd.Parameters.AddWithValue("@tip_amt", SqlDbType.Money).Value = res.dpayedsvr;
            cmd.Parameters.AddWithValue("@reg_empcode", SqlDbType.Char).Value = (object)sckinfo.regempcode ?? DBNull.Value;
            cmd.Parameters.AddWithValue("@apptype", SqlDbType.Char).Value = (object)App_type ?? DBNull.Value;
            cmd.Parameters.AddWithValue("@appno", SqlDbType.VarChar).Value = (object)res.strappno ?? DBNull.Value;
            cmd.Parameters.AddWithValue("@appdate", SqlDbType.VarChar).Value = (object)res.strappdate ?? DBNull.Value;
            cmd.Parameters.AddWithValue("@idstr", SqlDbType.NVarChar).Value = (object)res.strcardno ?? DBNull.Value;
            cmd.Parameters.AddWithValue("@cardcompany_name", SqlDbType.NVarChar).Value = (object)res.strcpname ?? DBNull.Value;
            cmd.Parameters.AddWithValue("@cardcompany_code", SqlDbType.VarChar).Value = (object)res.strcodeCP ?? DBNull.Value;
            cmd.Parameters.AddWithValue("@cash_paid", SqlDbType.Money).Value = res.dpayed;
            cmd.Parameters.AddWithValue("@cash_change", SqlDbType.Money).Value = res.dchange;
            // A missing or blank currency code is stored as "FC100".
            cmd.Parameters.AddWithValue("@CurrencyCode", SqlDbType.Char).Value = string.IsNullOrWhiteSpace(res.Currency?.Code) ? "FC100" : res.Currency?.Code;
            // The rate falls back to 1.0 when Currency is null or its rate prints as blank.
            cmd.Parameters.AddWithValue("@CurrencyConvRate", SqlDbType.Decimal).Value = string.IsNullOrWhiteSpace(res.Currency?.ConvRate.ToString())? 1.0 : res.Currency?.ConvRate;
            cmd.CommandText = sqlcmd.ToString();

            if (Util.clsDBProcess.DBExec(cmd) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the full SALE_H row for the sale, or null when none matches.
        /// </summary>
        public static DataRow GetSale(SaleID saleId)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand("SELECT * FROM SALE_H WHERE HDATE+HNO = @saleId");
            cmd.Parameters.AddWithValue("@saleId", saleId.Hdate + saleId.Hno);
            Util.clsDBProcess.DBSelect(cmd, dt);
            if (dt.Rows.Count > 0)
                return dt.Rows[0];
            return null;
        }

        /// <summary>
        /// All line rows of the sale; an unknown sale gives an empty table, never null.
        /// </summary>
        public static DataTable GetSaleDetails(SaleID saleId)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand("SELECT * FROM SALE_D WHERE HDATE+HNO = @saleId");
            cmd.Parameters.AddWithValue("@saleId", saleId.Hdate + saleId.Hno);
            Util.clsDBProcess.DBSelect(cmd, dt);
            return dt;
        }

        /// <summary>
        /// Same as the overload below, then keeps only rows whose SNO equals sno as text.
        /// </summary>
        internal static IEnumerable<DataRow> GetSaleDiscounts(SaleID saleID, string sno, bool onlyAmountsDiscount = false)
            => GetSaleDiscounts(saleID, onlyAmountsDiscount).Where(o => o["SNO"].ToString() == sno);

        internal static IEnumerable<DataRow> GetSaleDiscounts(SaleID saleID, bool onlyAmountsDiscount = false)
        {
            DataTable dt = new DataTable();
            // With onlyAmountsDiscount the query keeps only rows whose SALE_DID is '0'.
            SqlCommand cmd = new SqlCommand($"SELECT * FROM SALE_DC WHERE hdate = @hdate AND HNO = @hno {(onlyAmountsDiscount ? "AND SALE_DID = '0'" : "")}");
            cmd.Parameters.AddWithValue("@hdate", saleID.Hdate ?? "");
            cmd.Parameters.AddWithValue("@hno", saleID.Hno ?? "");
            Util.clsDBProcess.DBSelect(cmd, dt);
            // Copied into an array so the rows stay usable after the table goes out of scope.
            return dt.Rows.Cast<DataRow>().ToArray();
        }

        /// <summary>
        /// Earliest sale registration time, or null when SALE_H is empty, the value is not a date,
        /// or the query throws.
        /// </summary>
        public static DateTime? GetSaleMinDate()
        {
            try
            {
                string result = Util.clsDBProcess.DBSelect("SELECT min(REG_DATE) FROM SALE_H ");
                if (!string.IsNullOrWhiteSpace(result))
                    return DateTime.Parse(result);
                return null;
            }
            catch { }
            return null;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Returns the first column of the first row as text; no row, no column or a database NULL
        /// all come back as "", which callers treat as not found.
        /// </summary>
        private static string SelectScalar(SqlCommand cmd)
        {
            DataTable dt = new DataTable();
            Util.clsDBProcess.DBSelect(cmd, dt);
            if (dt.Rows.Count > 0 && dt.Columns.Count > 0)
                return dt.Rows[0][0].ToString();
            return "";
        }

        private static SqlCommand SaleIdCommand(string query, SaleID saleID)
        {
            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.AddWithValue("@saleId", saleID.Hdate + saleID.Hno);
            return cmd;
        }

        /// <summary>
        /// Sends the tender notification on a background task so the sale loop does not wait;
        /// nothing is sent when CommonucationCenter is null.
        /// </summary>
        private static void SendNotify(string check, double amount)
        {
            try
            {
                Task.Run(() =>
                {
                    Initializer.CommonucationCenter?.NotifyServer.SendNotify(
                        POPsManagemntNotificationType.Tender, new object[] { check, amount.ToString() });
                });
            }
            catch { }
        }

        private static void SendToAccountingSoftware(string hdate , string hno)
        {
            Task.Run(() =>
            {
                try 
                {
                    SaleID saleID = new SaleID(hdate, hno);
                }
                catch { }
            });
        }


        #endregion

        /// <summary>
        /// Matches the last five characters of CHECK_LINK against orderNum and REG_DATE on the same
        /// calendar day, ignoring the time; returns the first match or null.
        /// </summary>
        internal static SaleID GetSaleIDByOrderNumberAndRegDate(string orderNum ,DateTime dateTime)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand("SELECT HDATE, HNO, CHECK_LINK FROM SALE_H WHERE RIGHT(CHECK_LINK, 5) = @orderNum AND DATEPART(year,REG_DATE) = @year AND DATEPART(MONTH,REG_DATE) = @month AND DATEPART(day,REG_DATE) = @day");
            cmd.Parameters.AddWithValue("@orderNum", orderNum ?? "");
            cmd.Parameters.AddWithValue("@year", dateTime.Year);
            cmd.Parameters.AddWithValue("@month", dateTime.Month);
            cmd.Parameters.AddWithValue("@day", dateTime.Day);
            Util.clsDBProcess.DBSelect(cmd, dt);
            if (dt.Rows.Count > 0)
                return new SaleID(dt.Rows[0]["HDATE"].ToString(), dt.Rows[0]["HNO"].ToString(), dt.Rows[0]["CHECK_LINK"].ToString());
            return null;
        }

        /// <summary>
        /// All payment rows of the sale, matched on HDATE and HNO separately; an unknown sale gives
        /// an empty table.
        /// </summary>
        internal static DataTable GetSaleAc(SaleID sale)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand("SELECT * FROM SALE_AC WHERE HDATE = @hdate AND HNO = @hno");
            cmd.Parameters.AddWithValue("@hdate", sale.Hdate ?? "");
            cmd.Parameters.AddWithValue("@hno", sale.Hno ?? "");
            Util.clsDBProcess.DBSelect(cmd, dt);
            return dt;
        }
    }
}
