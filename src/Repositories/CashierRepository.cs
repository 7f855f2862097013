/*
 * Opens and closes cashier and staff-bank drawers, settles card batches, and prints drawer
 * receipts and close-out reports. Opening a drawer writes CASH, CASHIER_BANK and CASHIER_CASHUNIT
 * rows under the local date and a number from GetHno. Closing reads the stored CASHIERIN time,
 * totals sales and cash movements between that time and now, fills the caller's Cash_Out_Data and
 * runs all writes as one SQL batch. CashierOut may first call SettleTransactions, and its result
 * decides the SALE_AC update and the -2 return. Printing builds a list of printer command rows and
 * either sends it to the R00 port or renders a Bitmap; report figures come from MakeReportsData,
 * whose DataSet tables are read by position.
 */
using ZENMETOR.Util;
using Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using POPsAPI.Common;
using PrintXP.POSPrinter;
using POPsAPI.Helper;
using Models.Enum;
using PayPlus;
using System.Xml;
using POPsAPI.Exceptions;

namespace POPsAPI.Repositories
{
    /// <summary>
    /// Every member is static, so the class keeps no state between calls. Each method builds its
    /// SQL as text and runs it through clsDBProcess.
    /// </summary>
    public class CashierRepository : BaseRepository
    {
        #region 거래 정보
        /// <summary> 
        /// 출퇴근 정보
        /// </summary> 
        public static DataSet LoadCashierInfos(int G_Type, string cashBox, string startDate, string endDate)
        {
            // Builds a batch of one or two SELECT statements, so the returned DataSet has either
            // one table or two. Tables[0] always holds the visible BAS_D rows with BASH_CODE 'CU'.
            // Tables[1] exists only for G_Type 1 or 5.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT BASD_CODE, NAME, HIDE, FILED1 AS UNIT ");
            sb.AppendLine("FROM BAS_D ");
            sb.AppendLine("WHERE (BASH_CODE = 'CU') AND HIDE = '0'");
            // FILED1 is stored as text, so it is cast to DECIMAL(18,5) to sort by value. A plain
            // string sort would put "100" before "20".
            sb.AppendLine("ORDER BY CAST(FILED1 AS DECIMAL(18,5)) DESC");
            // The blank line separates the two statements in the batch, so DBSelect fills one
            // table for each.
            sb.AppendLine("");
            // Any other G_Type, including 0, gets only the unit table. The exception message below
            // reports "In" only for 0, so 1 and 5 both report "Out".
            if (G_Type == 1 || G_Type == 5)
            {
                sb.AppendLine("SELECT PAY_TYPE, APPTYPE, TAPPAMT AS AMTS");
                sb.AppendLine("FROM VIEW_SALE_AC");
                // The POS id comes from clsUtil.getposid(), not from a parameter, so this always
                // queries the local terminal.
                sb.AppendLine("WHERE (POS_ID = '" + clsUtil.getposid() + "')");
                sb.AppendLine(" AND (CASHBOX = '" + cashBox + "')");
                // Only the three pay types PY101, PY102 and PY104 are listed. Any other pay type
                // in the window is left out of Tables[1].
                sb.AppendLine(" AND (PAY_TYPE IN ('PY101', 'PY102', 'PY104'))");
                // Convert.ToDateTime parses in the current culture and throws FormatException on
                // text it cannot read. Both bounds are inclusive and are written in yyyy-MM-dd
                // HH:mm:ss form for the SQL literal.
                sb.AppendLine(" AND (REG_DATE >= '" + Convert.ToDateTime(startDate).ToString("yyyy-MM-dd HH:mm:ss") + "') ");
                sb.AppendLine(" AND (REG_DATE <= '" + Convert.ToDateTime(endDate).ToString("yyyy-MM-dd HH:mm:ss") + "') ");
                sb.AppendLine("ORDER BY PAY_TYPE, REG_DATE");
            }

            DataSet ds = new DataSet();
            // A -1 from DBSelect is the only failure case checked. It becomes a
            // DataProcessException instead of a return code, so callers must catch it.
            if (clsDBProcess.DBSelect(sb.ToString(), ds) == -1)
                throw new DataProcessException(String.Format("Cashier {0} Failed", G_Type == 0 ? "In" : "Out"));

            return ds;
        }
        #endregion

        #region 입출금 Main
        /// <summary>
        /// Closes a cashier drawer. It returns 0 on success, -2 when settlement was requested and
        /// failed but the database write succeeded, and -1 when the grouped pay query, the
        /// pay-in/out query or the final batch fails. G_OutData is filled for display, dt_Print is
        /// reused as the scratch table for two aggregate queries, and any other exception is logged
        /// with the SQL built so far and rethrown.
        /// </summary>
        public static int CashierOut(ref Cash_Out_Data G_OutData, ref DataTable dt_Print, POPsAPI.Common.CLS_COMMON cmm, string hdate, string hno, string posid, string cashBox,
            ArrayList cuList, double customAmt, double totalAmt, bool editBlind, bool endOfDay, bool settle, string employeeCode, Action<string> cashierFormCallBack, IEnumerable<ForeignCashUnit> foreignCash = null)
        {
            StringBuilder sb = new StringBuilder();
            // G_Type 1 is the close type written into the closing CASHIER_CASHUNIT and
            // CASHIER_FOREIGNCASHUNIT rows. It is also the close type the blind-edit UPDATE
            // matches on.
            int G_Type = 1;
            // The opening time is looked up only by HDATE and HNO, not by cash box. If the value
            // cannot be parsed, the first Convert.ToDateTime that runs outside the inner try
            // throws, and the outer catch logs and rethrows.
            string cashier_in_dt = clsDBProcess.DBSelect(string.Format("SELECT CASHIERIN FROM CASHIER_BANK WHERE HDATE = '{0}' AND HNO = '{1}'", hdate, hno));
            // The end of the window is taken once from the client clock and reused in every window
            // query and in CASHIEROUT. This keeps the totals and the stored close time consistent.
            // The round trip through ToString and Convert.ToDateTime drops fractions of a second.
            string cashier_out_dt = DateTime.Now.ToString();

            // Everything from here runs under one handler that logs the SQL in sb and rethrows.
            // Early failures are therefore logged with an empty builder.
            try
            {
                DataTable dt_1 = new DataTable();
                string G_PCash = "";

                // This inner try swallows every exception from the grouped query, including a date
                // parse failure. In that case the payment fields of G_OutData keep whatever values
                // the caller passed in.
                try
                {
                    // Groups this drawer's VIEW_SALE_AC rows in the window by PAY_TYPE. For
                    // example, two PY100 rows of 10 and 15 give one row with CNT 2 and AMTS 25,
                    // and Cash then displays 25.
                    if (clsDBProcess.DBSelect(
                        " SELECT PAY_TYPE, " + Environment.NewLine +
                        " COUNT(PAY_TYPE) AS CNT " + Environment.NewLine +
                        " , SUM(TAPPAMT) AS AMTS  " + Environment.NewLine +
                        " FROM VIEW_SALE_AC " + Environment.NewLine +
                        " WHERE POS_ID = '" + posid + "' AND CASHBOX = '" + cashBox + "' " + Environment.NewLine +
                        " AND REG_DATE >= '" + Convert.ToDateTime(cashier_in_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' AND REG_DATE <= '" + Convert.ToDateTime(cashier_out_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " + Environment.NewLine +
                        " GROUP BY PAY_TYPE " + Environment.NewLine +
                        " ORDER BY PAY_TYPE ", dt_1, true, true) != 0)
                    {
                        // Returning here leaves the database untouched, because no write has been
                        // appended yet.
                        return -1;
                    }

                    // With no rows, every payment field of G_OutData keeps its incoming value.
                    // These values are later written to CASHIER_BANK as they are.
                    if (dt_1.Rows.Count != 0)
                    {
                        foreach (DataRow item in dt_1.Rows)
                        {
                            // Each row has its own try, so a value that FN_Qty_Display cannot
                            // handle skips only that pay type.
                            try
                            {
                                // Only PY100 through PY105 are mapped. Any other PAY_TYPE returned
                                // by the view is ignored.
                                switch (item["PAY_TYPE"].ToString())
                                {
                                    case "PY100":
                                        // Values are stored as display strings. The write step
                                        // turns them back into numbers with clsUtil.str2float, so
                                        // the display format has to stay parseable.
                                        G_OutData.Cash = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Cash_count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;

                                    case "PY101":
                                        G_OutData.Card = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Card_Count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;

                                    case "PY102":
                                        // PY102 fills the Check fields, and these are written
                                        // later to the BANK and BANK_COUNT columns.
                                        G_OutData.Check = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Check_Count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;

                                    case "PY103":
                                        G_OutData.Coupon = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Coupon_Count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;

                                    case "PY104":
                                        G_OutData.Misu = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Misu_Count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;

                                    case "PY105":
                                        G_OutData.Point = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Point_Count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch
                {
                }

                //현금금액 = IN + (+/-Cash) + (Refund)
                G_PCash = clsDBProcess.DBSelect(" SELECT SUM(CASE WHEN CASH_TYPE = '2' THEN AMT *-1  ELSE AMT   END) " +
                    " FROM   CASH " +
                    " WHERE REG_DATE >= '" + Convert.ToDateTime(cashier_in_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' AND REG_DATE <= '" + Convert.ToDateTime(cashier_out_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " +
                    " AND POS_ID = '" + posid + "' " +
                    " AND CASHBOX = '" + cashBox + "' ");

                // ISNULL makes the sum 0 when no DEL_SHORT_H row matches, so double.Parse receives
                // a number. The value is parsed in the current culture.
                double deliveryShort = double.Parse(clsDBProcess.DBSelect(string.Format("select isnull(sum(AMOUNT), 0) FROM DEL_SHORT_H where HDATE='{0}' AND HNO='{1}' and CASHBOX='{2}' ", hdate, hno, cashBox)));
                // Negated so that it lowers the POS cash figure. For example, shorts totalling
                // 12.50 become -12.50, and a G_PCash of 200 gives a PosCash of 187.5.
                deliveryShort *= -1;

                try
                {
                    #region 출퇴근 정보
                    // An empty result from the CASH sum is treated as "0". G_PCash is updated in
                    // the same statement, so the later Diffamt uses the net CASH sum without the
                    // delivery short.
                    G_OutData.PosCash = G_PCash = G_PCash == "" ? "0" : G_PCash;
                    // PosCash is written with plain double.ToString, not FN_Qty_Display, so it
                    // carries no display formatting.
                    G_OutData.PosCash = (G_OutData.PosCash.str2float() + deliveryShort).ToString();
                    // If this line or the next throws, the catch swallows it. PosCash stays set,
                    // but TotalAmt or CashBoxName may stay at their incoming values.
                    G_OutData.TotalAmt = cmm.FN_Qty_Display(totalAmt, BASQTY.AMT, false);
                    // Substring(2) drops the first two characters of cashBox before the name
                    // lookup. A cashBox shorter than two characters throws
                    // ArgumentOutOfRangeException, which this try swallows.
                    G_OutData.CashBoxName = CashDrawerRepository.GetCashDrawerName(cashBox.Substring(2));
                    #endregion
                }
                catch
                {
                }

                string sql = null;

                // For a blind edit, the opening amount comes from this exact session's closed row
                // (CLOSE_TYPE '1', BLIND_FLAG '1'). Otherwise it comes from an open row
                // (CLOSE_TYPE '0') for this POS and cash box, with no HDATE or HNO filter.
                if (editBlind)
                {
                    //Bline
                    sql = " SELECT CASHERINAMT  FROM CASHIER_BANK " +
                        " WHERE HDATE = '" + hdate + "' " +
                        " AND HNO = '" + hno + "' " +
                        " AND CASHBOX = '" + cashBox + "' " +
                        " AND POS_ID = '" + posid + "' " +
                        " AND CLOSE_TYPE = '1' AND BLIND_FLAG = '1' ";
                }
                else
                {
                    // The open row is matched only by POS, cash box and CLOSE_TYPE '0'. This works
                    // because the normal close below switches CLOSE_TYPE to '1' in the same batch.
                    sql = " SELECT CASHERINAMT  FROM CASHIER_BANK " +
                        " WHERE POS_ID = '" + posid + "' " +
                        " AND CASHBOX = '" + cashBox + "' " +
                        " AND CLOSE_TYPE = '0' ";
                }

                //Cash In Amt : Cashier > CashOut 에서 음식 판매 한 부분을 제외한 금액 (1)
                G_OutData.CashInAmt = cmm.FN_Qty_Display(clsDBProcess.DBSelect(sql), BASQTY.AMT, false);

                #region Sales_Total
                //sales Total : 선택기간별 Sale List 중 Void/Refund 건을 제외한 Total
                sql = " SELECT SUM(PERSON) AS PSN " +
                    " , COUNT(HDATE) AS CNT " +
                    " , COUNT(DISTINCT(TAB_CODE)) TABCNT" +
                    " , SUM(DC_AMT) AS DC_AMT " +
                    " , SUM(TIP_AMT) AS TIP_AMT " +
                    " , SUM(TAMT)  TOT_AMT " +
                    " FROM SALE_H " +
                    " WHERE REG_DATE >= '" + Convert.ToDateTime(cashier_in_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " +
                    " AND REG_DATE <= '" + Convert.ToDateTime(cashier_out_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " +
                    " AND POS_ID = '" + posid + "' " +
                    " AND CASHBOX = '" + cashBox + "' ";
                // An aggregate SELECT without GROUP BY returns one row even when nothing matches,
                // so Rows[0] exists on success. Its SUM columns are NULL in that case and reach
                // FN_Qty_Display as empty strings.
                if (clsDBProcess.DBSelect(sql, dt_Print, true, true) == 0)
                {
                    // These fields are read back through str2float when CASHIER_BANK is updated,
                    // so they go from query to display string to number.
                    G_OutData.Samt = cmm.FN_Qty_Display(dt_Print.Rows[0]["TOT_AMT"].ToString(), BASQTY.AMT, false);
                    G_OutData.Person = cmm.FN_Qty_Display(dt_Print.Rows[0]["PSN"].ToString(), BASQTY.CNT, false);
                    G_OutData.TableCnt = cmm.FN_Qty_Display(dt_Print.Rows[0]["TABCNT"].ToString(), BASQTY.CNT, false);

                    G_OutData.DC_Amt = cmm.FN_Qty_Display(dt_Print.Rows[0]["DC_AMT"].ToString(), BASQTY.AMT, false);
                    G_OutData.Tip_Amt = cmm.FN_Qty_Display(dt_Print.Rows[0]["TIP_AMT"].ToString(), BASQTY.AMT, false);

                    G_OutData.Scount = cmm.FN_Qty_Display(dt_Print.Rows[0]["CNT"].ToString(), BASQTY.CNT, false);

                    // Trate is the sale count divided by the distinct table count, after stripping
                    // commas from the display strings. For example, 12 sales over 4 tables gives
                    // 3. Only 0/0 produces NaN and falls back to "0"; a nonzero count over zero
                    // tables gives positive infinity and is formatted as it is.
                    if (!Double.IsNaN(clsUtil.str2float(G_OutData.Scount.Replace(",", "")) / clsUtil.str2float(G_OutData.TableCnt.Replace(",", ""))))
                        G_OutData.Trate = cmm.FN_Qty_Display(clsUtil.str2float(G_OutData.Scount.Replace(",", "")) / clsUtil.str2float(G_OutData.TableCnt.Replace(",", "")), BASQTY.CNT, false);
                    else
                        G_OutData.Trate = "0";
                }
                #endregion

                #region CashIN OUT
                //CashIN OUT
                sql = "  SELECT SUM(CASE CASH_TYPE " + Environment.NewLine +
                    " WHEN '1' THEN AMT END) PAYIN  " + Environment.NewLine +
                    " ,SUM(CASE CASH_TYPE  " + Environment.NewLine +
                    " WHEN '2' THEN AMT END) PAYOUT  " + Environment.NewLine +
                    " FROM   CASH  " + Environment.NewLine +
                    " WHERE REG_DATE >= '" + Convert.ToDateTime(cashier_in_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " + Environment.NewLine +
                    " AND REG_DATE <= '" + Convert.ToDateTime(cashier_out_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " + Environment.NewLine +
                    " AND POS_ID = '" + posid + "' " + Environment.NewLine +
                    " AND CASHBOX = '" + cashBox + "' ";
                // dt_Print is filled a second time, and Rows[0] is read for PAYIN and PAYOUT. If
                // this query fails, control reaches the final return -1 and no write is executed.
                if (clsDBProcess.DBSelect(sql, dt_Print, true, true) == 0)
                {
                    G_OutData.PayIn = cmm.FN_Qty_Display(dt_Print.Rows[0]["PAYIN"].ToString(), BASQTY.AMT, false);
                    G_OutData.PayOut = cmm.FN_Qty_Display(dt_Print.Rows[0]["PAYOUT"].ToString(), BASQTY.AMT, false);

                    // The difference is the counted total minus the net CASH movement, without the
                    // delivery short. For example, totalAmt 500 against G_PCash 480 gives 20.
                    G_OutData.Diffamt = cmm.FN_Qty_Display(totalAmt - clsUtil.str2float(G_PCash), BASQTY.AMT, false);

                    // A fresh builder, so the batch holds only the statements appended from here
                    // on. The catch logs whatever this builder contains.
                    sb = new StringBuilder();

                    // A blind edit rewrites an already closed session: it records the editor, the
                    // recount and the new difference, and updates the existing CASHIER_CASHUNIT
                    // row in place. The sales totals and CLOSE_TYPE are left as they are.
                    if (editBlind)
                    {
                        sb.AppendLine("UPDATE CASHIER_BANK ");
                        sb.AppendLine("SET BLIND_FLAG = '2'");
                        sb.AppendLine(", BLIND_EDITEMP = '" + employeeCode + "'");
                        sb.AppendLine(", BLIND_EDITDATE = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'");
                        // totalAmt goes through ToString and str2float, and the result is
                        // concatenated back in the current culture.
                        sb.AppendLine(", CASHEROUTAMT = '" + clsUtil.str2float(totalAmt.ToString()) + "'");
                        sb.AppendLine(", DIFFAMT = '" + clsUtil.str2float(G_OutData.Diffamt) + "'");
                        sb.AppendLine(", DIFFMEMO = '' ");
                        // End of day is stored as '1' or SQL NULL, never '0'.
                        sb.AppendLine(", IsEndOfDay = " + (endOfDay ? "'1'" : "null") + " ");
                        sb.AppendLine("WHERE HDATE = '" + hdate + "' ");
                        sb.AppendLine("AND HNO = '" + hno + "' ");
                        sb.AppendLine("AND CASHBOX = '" + cashBox + "' ");
                        sb.AppendLine("AND POS_ID = '" + posid + "' ");
                        sb.AppendLine("");
                        sb.AppendLine("UPDATE CASHIER_CASHUNIT ");
                        // cuList must hold at least 16 entries (indices 0 to 15); fewer throws
                        // ArgumentOutOfRangeException, which is logged and rethrown. Entries are
                        // written unquoted, so each must be a valid SQL numeric literal.
                        sb.AppendLine("SET CU100 = " + cuList[0].ToString());
                        sb.AppendLine(", CU101 = " + cuList[1].ToString());
                        sb.AppendLine(", CU102 = " + cuList[2].ToString());
                        sb.AppendLine(", CU103 = " + cuList[3].ToString());
                        sb.AppendLine(", CU104 = " + cuList[4].ToString());
                        sb.AppendLine(", CU105 = " + cuList[5].ToString());
                        sb.AppendLine(", CU106 = " + cuList[6].ToString());
                        sb.AppendLine(", CU107 = " + cuList[7].ToString());
                        sb.AppendLine(", CU108 = " + cuList[8].ToString());
                        sb.AppendLine(", CU109 = " + cuList[9].ToString());
                        sb.AppendLine(", CU110 = " + cuList[10].ToString());
                        sb.AppendLine(", CU111 = " + cuList[11].ToString());
                        sb.AppendLine(", CU112 = " + cuList[12].ToString());
                        sb.AppendLine(", CU113 = " + cuList[13].ToString());
                        sb.AppendLine(", CU114 = " + cuList[14].ToString());
                        sb.AppendLine(", CU115 = " + cuList[15].ToString());
                        // customAmt is concatenated through double.ToString in the current
                        // culture, unquoted.
                        sb.AppendLine(", AMT = " + customAmt);
                        sb.AppendLine("WHERE HDATE = '" + hdate + "' ");
                        sb.AppendLine("AND HNO = '" + hno + "' ");
                        sb.AppendLine("AND CASHBOX = '" + cashBox + "' ");
                        sb.AppendLine("AND CASHIER_TYPE = 'C' ");
                        // Matches the CASHIER_CASHUNIT row that the normal close inserted with the
                        // same G_Type of 1.
                        sb.AppendLine("AND CLOSE_TYPE = '" + G_Type + "' ");
                        sb.AppendLine("");
                    }
                    else
                    {
                        // The normal close flips CLOSE_TYPE to '1' and stores every aggregate
                        // gathered above against this HDATE, HNO, cash box and POS.
                        sb.AppendLine("UPDATE CASHIER_BANK ");
                        sb.AppendLine("SET CLOSE_TYPE = '1'");
                        sb.AppendLine(", CLOSE_EMPCODE = '" + employeeCode + "'");
                        // The stored close time is the same instant that bounded every window
                        // query, so a later report over CASHIERIN to CASHIEROUT sees the same
                        // rows.
                        sb.AppendLine(", CASHIEROUT = '" + Convert.ToDateTime(cashier_out_dt).ToString("yyyy-MM-dd HH:mm:ss") + "'");
                        sb.AppendLine(", CASHEROUTAMT = '" + clsUtil.str2float(totalAmt.ToString()) + "'");
                        sb.AppendLine(", SAMT = '" + clsUtil.str2float(G_OutData.Samt) + "' ");
                        sb.AppendLine(", SCOUNT= '" + clsUtil.str2float(G_OutData.Scount) + "' ");
                        // SERVICE_AMT and SD are always written as '0' by this path.
                        sb.AppendLine(", SERVICE_AMT = '0'");
                        sb.AppendLine(", DC_AMT = '" + clsUtil.str2float(G_OutData.DC_Amt) + "' ");
                        sb.AppendLine(", TIP_AMT = '" + clsUtil.str2float(G_OutData.Tip_Amt) + "' ");
                        // Sales Amount
                        sb.AppendLine(", CASH = '" + clsUtil.str2float(G_OutData.Cash) + "'");
                        sb.AppendLine(", CASH_COUNT = '" + clsUtil.str2float(G_OutData.Cash_count) + "'");
                        sb.AppendLine(", CARD = '" + clsUtil.str2float(G_OutData.Card) + "'");
                        sb.AppendLine(", CARD_COUNT = '" + clsUtil.str2float(G_OutData.Card_Count) + "'");
                        sb.AppendLine(", MISU = '" + clsUtil.str2float(G_OutData.Misu) + "'");
                        sb.AppendLine(", MISU_COUNT = '" + clsUtil.str2float(G_OutData.Misu_Count) + "'");
                        sb.AppendLine(", POINT = '" + clsUtil.str2float(G_OutData.Point) + "'");
                        sb.AppendLine(", POINT_COUNT = '" + clsUtil.str2float(G_OutData.Point_Count) + "'");
                        sb.AppendLine(", COUPON = '" + clsUtil.str2float(G_OutData.Coupon) + "'");
                        sb.AppendLine(", COUPON_COUNT = '" + clsUtil.str2float(G_OutData.Coupon_Count) + "'");
                        // The Check figures from pay type PY102 are stored in the BANK columns.
                        sb.AppendLine(", BANK = '" + clsUtil.str2float(G_OutData.Check) + "'");
                        sb.AppendLine(", BANK_COUNT = '" + clsUtil.str2float(G_OutData.Check_Count) + "'");
                        sb.AppendLine(", PERSON = '" + clsUtil.str2float(G_OutData.Person) + "' ");
                        sb.AppendLine(", TRATE = '" + clsUtil.str2float(G_OutData.Trate) + "' ");
                        // PosCash includes the negated delivery short, while DIFFAMT was computed
                        // without it. For example, a CASH sum of 300 with a short of 20 stores
                        // POSCASH 280, and a count of 290 stores DIFFAMT -10.
                        sb.AppendLine(", POSCASH = '" + clsUtil.str2float(G_OutData.PosCash) + "'");
                        sb.AppendLine(", DIFFAMT = '" + clsUtil.str2float(G_OutData.Diffamt) + "'");
                        sb.AppendLine(", DIFFMEMO = ''");
                        sb.AppendLine(", CASH_IN = '" + clsUtil.str2float(G_OutData.PayIn) + "'");
                        sb.AppendLine(", CASH_OUT = '" + clsUtil.str2float(G_OutData.PayOut) + "'");
                        sb.AppendLine(", SD = '0' ");
                        sb.AppendLine(", IsEndOfDay = " + (endOfDay ? "'1'" : "null") + " ");
                        sb.AppendLine("WHERE HDATE = '" + hdate + "' ");
                        sb.AppendLine("AND HNO = '" + hno + "' ");
                        sb.AppendLine("AND CASHBOX = '" + cashBox + "' ");
                        sb.AppendLine("AND POS_ID = '" + posid + "' ");
                        sb.AppendLine("");
                        // Inserts the closing denomination counts as a new 'C' row with CLOSE_TYPE
                        // 1. The opening row written by CashierIn used CLOSE_TYPE 0, so the two
                        // rows do not collide.
                        sb.AppendLine("INSERT INTO CASHIER_CASHUNIT (HDATE, HNO, CASHBOX, CASHIER_TYPE, CLOSE_TYPE, CU100, CU101, CU102, CU103, CU104, CU105, ");
                        sb.AppendLine("CU106, CU107, CU108, CU109, CU110, CU111, CU112, CU113, CU114, CU115, AMT) ");
                        sb.AppendLine("VALUES ('" + hdate + "', ");
                        sb.AppendLine("'" + hno + "', ");
                        sb.AppendLine("'" + cashBox + "', ");
                        sb.AppendLine("'C', ");
                        sb.AppendLine("'" + G_Type + "', ");
                        // FN_ArraytoString joins the first 16 entries of cuList with " , ", in the
                        // same order as CU100 to CU115.
                        sb.AppendLine(cmm.FN_ArraytoString(cuList, " , ", 16));
                        sb.AppendLine(", " + customAmt + ")");
                        sb.AppendLine("");

                        // With a null foreignCash, no foreign rows are written. Otherwise each
                        // currency gets one row carrying its Cash amount, then one row per cash
                        // unit carrying Unit and Qty.
                        if (foreignCash != null)
                        {
                            // Declared once, outside both loops, because a second DECLARE of the
                            // same variable in one batch is a SQL error.
                            sb.AppendLine("DECLARE @SNO INT;");
                            foreach (var item in foreignCash)
                            {
                                // SNO is recomputed before every insert as the maximum for the
                                // whole HDATE and HNO plus one, across all cash boxes. An empty
                                // set gives 0. For example, existing SNOs 0 to 3 make the next one
                                // 4.
                                sb.AppendLine(String.Format("SELECT @SNO = ISNULL(MAX(SNO)+1,0) FROM CASHIER_FOREIGNCASHUNIT WHERE HDATE='{0}' AND HNO='{1}'", hdate, hno));
                                sb.AppendLine();
                                sb.AppendLine("INSERT INTO CASHIER_FOREIGNCASHUNIT(HDATE,HNO,SNO,CASHBOX,CASHIER_TYPE,CLOSE_TYPE,Currency,Cash)");
                                // The currency row carries Cash but no Unit or Qty. The unit rows
                                // below carry Unit and Qty but no Cash.
                                sb.AppendLine(String.Format("VALUES('{0}','{1}',@SNO,'{2}','C','{3}','{4}','{5}')", hdate, hno, cashBox, G_Type, item.currency.Code, item.Cash));
                                sb.AppendLine();

                                // Each unit insert re-reads the maximum first, so rows for the
                                // same currency get increasing SNOs within the batch.
                                foreach (var cashUnit in item.cashUnits)
                                {
                                    sb.AppendLine(String.Format("SELECT @SNO = ISNULL(MAX(SNO)+1,0) FROM CASHIER_FOREIGNCASHUNIT WHERE HDATE='{0}' AND HNO='{1}'", hdate, hno));
                                    sb.AppendLine();
                                    sb.AppendLine("INSERT INTO CASHIER_FOREIGNCASHUNIT(HDATE,HNO,SNO,CASHBOX,CASHIER_TYPE,CLOSE_TYPE,Currency,Unit,Qty)");
                                    sb.AppendLine(String.Format("VALUES('{0}','{1}',@SNO,'{2}','C','{3}','{4}','{5}','{6}')", hdate, hno, cashBox, G_Type, item.currency.Code, cashUnit.UnitCode, cashUnit.Qty));
                                    sb.AppendLine();
                                }
                            }
                        }
                    }

                    // The end-of-day flag is applied to every SALE_H row with ENDCLOSE '0', not
                    // only to this POS or cash box.
                    if (endOfDay)
                    {
                        sb.AppendLine("UPDATE SALE_H SET ENDCLOSE = '1' ");
                        sb.AppendLine("WHERE ENDCLOSE = '0' ");
                        sb.AppendLine("");
                        // The log line is written when the statement is appended, before the batch
                        // runs, so it appears even if DBExec fails.
                        clsUtil.writeinfolog("End-of-Day by POSID = " + posid);
                    }

                    bool failedSettle = false;

                    // Settlement talks to the card processor before the database batch runs. A
                    // processor batch can therefore close even though the later write returns -1.
                    if (settle)
                    {
                        // SettleTransactions returns 0, -1, or its starting value -100 when the
                        // configured code matches no case. -100 takes neither branch: no SALE_AC
                        // update is appended and failedSettle stays false.
                        int settleResult = SettleTransactions(cashierFormCallBack);

                        if (settleResult != -1)
                        {
                            if (settleResult == 0)
                            {
                                // Reads the same CF143 field 1 that SettleTransactions switches
                                // on. For VN103, FIELD1 is cleared along with the settle flag.
                                if (clsConfig.codevals("CF143", 1) == "VN103")
                                {
                                    // Marks every SALE_AC row not yet settled, across all POS
                                    // terminals, because the query has no POS filter.
                                    sb.AppendLine("UPDATE SALE_AC SET FIELD1 = '', SETTLE_END = '1' ");
                                    sb.AppendLine("WHERE SETTLE_END = '0' or SETTLE_END is null");
                                    sb.AppendLine("");
                                }
                                else
                                {
                                    sb.AppendLine("UPDATE SALE_AC SET SETTLE_END = '1' ");
                                    sb.AppendLine("WHERE SETTLE_END = '0' or SETTLE_END is null");
                                    sb.AppendLine("");
                                }
                                clsUtil.writeinfolog("SETTLEMENT by POSID = " + posid);
                            }
                        }
                        else
                        {
                            failedSettle = true;
                        }
                    }

                    // The blind-edit UPDATE earlier in the batch set BLIND_FLAG to '2'. This
                    // statement runs later in the same batch, so the stored value ends up as '1'.
                    if (editBlind)
                    {
                        sb.AppendLine("UPDATE CASHIER_BANK SET BLIND_FLAG = '1' ");
                        sb.AppendLine("WHERE HDATE = '" + hdate + "' ");
                        sb.AppendLine("AND HNO = '" + hno + "' ");
                        sb.AppendLine("AND CASHBOX = '" + cashBox + "' ");
                        sb.AppendLine("AND POS_ID = '" + posid + "' ");
                        sb.AppendLine("");
                    }

                    // All statements go to the database in one DBExec call. Any nonzero result
                    // returns -1, and the settlement outcome is then not reported.
                    if (clsDBProcess.DBExec(sb.ToString()) != 0)
                        return -1;

                    // -2 tells the caller that the drawer was closed but settlement failed and was
                    // not overridden.
                    return failedSettle ? -2 : 0;
                }
                // Reached only when the pay-in/pay-out query fails. Nothing has been executed
                // against the database at this point.
                return -1;
                #endregion
            }
            catch (Exception ex)
            {
                // The logged query is the batch built so far, or the empty builder if the failure
                // came earlier. The exception is rethrown after logging.
                clsUtil.writeerrlog("[Cashier-out Error]\nQuery: " + sb.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Closes a staff bank using the same window queries as CashierOut. It has no blind edit,
        /// end-of-day or settlement step, and it returns only 0 or -1. Its rows carry cashier type
        /// 'S', and IsEndOfDay is not written.
        /// </summary>
        public static int StaffBankOut(ref Cash_Out_Data G_OutData, ref DataTable dt_Print, POPsAPI.Common.CLS_COMMON cmm, string hdate, string hno, string posid, string cashBox,
            ArrayList cuList, double customAmt, double totalAmt, string employeeCode, Action<string> cashierFormCallBack, IEnumerable<ForeignCashUnit> foreignCash = null)
        {
            StringBuilder sb = new StringBuilder();
            // Close type 1 for the inserted CASHIER_CASHUNIT and foreign unit rows, as in
            // CashierOut.
            int G_Type = 1;
            // The opening time is read by HDATE and HNO only. The value must parse as a date for
            // the window queries that run outside the inner try.
            string cashier_in_dt = clsDBProcess.DBSelect(string.Format("SELECT CASHIERIN FROM CASHIER_BANK WHERE HDATE = '{0}' AND HNO = '{1}'", hdate, hno));
            // One client-clock instant bounds every query and is stored as CASHIEROUT.
            string cashier_out_dt = DateTime.Now.ToString();

            try
            {
                DataTable dt_1 = new DataTable();
                string G_PCash = "";

                try
                {
                    // A nonzero DBSelect result returns -1 before anything is written. Exceptions
                    // are swallowed by the surrounding try.
                    if (clsDBProcess.DBSelect(
                        " SELECT PAY_TYPE, " + Environment.NewLine +
                        " COUNT(PAY_TYPE) AS CNT " + Environment.NewLine +
                        " , SUM(TAPPAMT) AS AMTS  " + Environment.NewLine +
                        " FROM VIEW_SALE_AC " + Environment.NewLine +
                        " WHERE POS_ID = '" + posid + "' AND CASHBOX = '" + cashBox + "' " + Environment.NewLine +
                        " AND REG_DATE >= '" + Convert.ToDateTime(cashier_in_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' AND REG_DATE <= '" + Convert.ToDateTime(cashier_out_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " + Environment.NewLine +
                        " GROUP BY PAY_TYPE " + Environment.NewLine +
                        " ORDER BY PAY_TYPE ", dt_1, true, true) != 0)
                    {
                        return -1;
                    }

                    if (dt_1.Rows.Count != 0)
                    {
                        // Each row is mapped separately, and a failure skips only that pay type.
                        // Unlisted PAY_TYPE values are ignored.
                        foreach (DataRow item in dt_1.Rows)
                        {
                            try
                            {
                                switch (item["PAY_TYPE"].ToString())
                                {
                                    case "PY100":
                                        G_OutData.Cash = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Cash_count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;

                                    case "PY101":
                                        G_OutData.Card = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Card_Count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;

                                    case "PY102":
                                        G_OutData.Check = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Check_Count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;

                                    case "PY103":
                                        G_OutData.Coupon = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Coupon_Count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;

                                    case "PY104":
                                        G_OutData.Misu = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Misu_Count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;

                                    case "PY105":
                                        G_OutData.Point = cmm.FN_Qty_Display(item["AMTS"].ToString(), BASQTY.AMT, false);
                                        G_OutData.Point_Count = cmm.FN_Qty_Display(item["CNT"].ToString(), BASQTY.CNT, false);
                                        break;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch
                {
                }

                //현금금액 = IN + (+/-Cash) + (Refund)
                G_PCash = clsDBProcess.DBSelect(" SELECT SUM(CASE WHEN CASH_TYPE = '2' THEN AMT *-1  ELSE AMT   END) " +
                    " FROM   CASH " +
                    " WHERE REG_DATE >= '" + Convert.ToDateTime(cashier_in_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' AND REG_DATE <= '" + Convert.ToDateTime(cashier_out_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " +
                    " AND POS_ID = '" + posid + "' " +
                    " AND CASHBOX = '" + cashBox + "' ");

                // The delivery short for this HDATE, HNO and cash box, defaulting to 0 through
                // ISNULL, and negated on the next line.
                double deliveryShort = double.Parse(clsDBProcess.DBSelect(string.Format("select isnull(sum(AMOUNT), 0) FROM DEL_SHORT_H where HDATE='{0}' AND HNO='{1}' and CASHBOX='{2}' ", hdate, hno, cashBox)));
                deliveryShort *= -1;

                try
                {
                    #region 출퇴근 정보
                    // An empty CASH sum becomes "0" in both G_PCash and PosCash. PosCash then also
                    // gets the negated delivery short added.
                    G_OutData.PosCash = G_PCash = G_PCash == "" ? "0" : G_PCash;
                    G_OutData.PosCash = (G_OutData.PosCash.str2float() + deliveryShort).ToString();
                    G_OutData.TotalAmt = cmm.FN_Qty_Display(totalAmt, BASQTY.AMT, false);
                    G_OutData.CashBoxName = CashDrawerRepository.GetCashDrawerName(cashBox.Substring(2));
                    #endregion
                }
                catch
                {
                }

                string sql = null;

                // Always reads the open row (CLOSE_TYPE '0') for this POS and cash box. The UPDATE
                // below flips it to '1' in the same batch.
                sql = " SELECT CASHERINAMT  FROM CASHIER_BANK " +
                        " WHERE POS_ID = '" + posid + "' " +
                        " AND CASHBOX = '" + cashBox + "' " +
                        " AND CLOSE_TYPE = '0' ";

                //Cash In Amt : Cashier > CashOut 에서 음식 판매 한 부분을 제외한 금액 (1)
                G_OutData.CashInAmt = cmm.FN_Qty_Display(clsDBProcess.DBSelect(sql), BASQTY.AMT, false);

                #region Sales_Total
                //sales Total : 선택기간별 Sale List 중 Void/Refund 건을 제외한 Total
                sql = " SELECT SUM(PERSON) AS PSN " +
                    " , COUNT(HDATE) AS CNT " +
                    " , COUNT(DISTINCT(TAB_CODE)) TABCNT" +
                    " , SUM(DC_AMT) AS DC_AMT " +
                    " , SUM(TIP_AMT) AS TIP_AMT " +
                    " , SUM(TAMT)  TOT_AMT " +
                    " FROM SALE_H " +
                    " WHERE REG_DATE >= '" + Convert.ToDateTime(cashier_in_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " +
                    " AND REG_DATE <= '" + Convert.ToDateTime(cashier_out_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " +
                    " AND POS_ID = '" + posid + "' " +
                    " AND CASHBOX = '" + cashBox + "' ";
                // Rows[0] always exists for this aggregate query on success. Its NULL sums reach
                // FN_Qty_Display as empty strings.
                if (clsDBProcess.DBSelect(sql, dt_Print, true, true) == 0)
                {
                    G_OutData.Samt = cmm.FN_Qty_Display(dt_Print.Rows[0]["TOT_AMT"].ToString(), BASQTY.AMT, false);
                    G_OutData.Person = cmm.FN_Qty_Display(dt_Print.Rows[0]["PSN"].ToString(), BASQTY.CNT, false);
                    G_OutData.TableCnt = cmm.FN_Qty_Display(dt_Print.Rows[0]["TABCNT"].ToString(), BASQTY.CNT, false);

                    G_OutData.DC_Amt = cmm.FN_Qty_Display(dt_Print.Rows[0]["DC_AMT"].ToString(), BASQTY.AMT, false);
                    G_OutData.Tip_Amt = cmm.FN_Qty_Display(dt_Print.Rows[0]["TIP_AMT"].ToString(), BASQTY.AMT, false);

                    G_OutData.Scount = cmm.FN_Qty_Display(dt_Print.Rows[0]["CNT"].ToString(), BASQTY.CNT, false);

                    // 0/0 gives NaN and falls back to "0". For example, 10 sales over 5 tables
                    // gives 2.
                    if (!Double.IsNaN(clsUtil.str2float(G_OutData.Scount.Replace(",", "")) / clsUtil.str2float(G_OutData.TableCnt.Replace(",", ""))))
                        G_OutData.Trate = cmm.FN_Qty_Display(clsUtil.str2float(G_OutData.Scount.Replace(",", "")) / clsUtil.str2float(G_OutData.TableCnt.Replace(",", "")), BASQTY.CNT, false);
                    else
                        G_OutData.Trate = "0";
                }
                #endregion

                #region CashIN OUT
                //CashIN OUT
                sql = "  SELECT SUM(CASE CASH_TYPE " + Environment.NewLine +
                    " WHEN '1' THEN AMT END) PAYIN  " + Environment.NewLine +
                    " ,SUM(CASE CASH_TYPE  " + Environment.NewLine +
                    " WHEN '2' THEN AMT END) PAYOUT  " + Environment.NewLine +
                    " FROM   CASH  " + Environment.NewLine +
                    " WHERE REG_DATE >= '" + Convert.ToDateTime(cashier_in_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " + Environment.NewLine +
                    " AND REG_DATE <= '" + Convert.ToDateTime(cashier_out_dt).ToString("yyyy-MM-dd HH:mm:ss") + "' " + Environment.NewLine +
                    " AND POS_ID = '" + posid + "' " + Environment.NewLine +
                    " AND CASHBOX = '" + cashBox + "' ";
                // A failure here returns -1 with nothing written.
                if (clsDBProcess.DBSelect(sql, dt_Print, true, true) == 0)
                {
                    G_OutData.PayIn = cmm.FN_Qty_Display(dt_Print.Rows[0]["PAYIN"].ToString(), BASQTY.AMT, false);
                    G_OutData.PayOut = cmm.FN_Qty_Display(dt_Print.Rows[0]["PAYOUT"].ToString(), BASQTY.AMT, false);

                    // Uses the str2float extension on G_PCash. Like CashierOut, it leaves the
                    // delivery short out of the difference.
                    G_OutData.Diffamt = cmm.FN_Qty_Display(totalAmt - G_PCash.str2float(), BASQTY.AMT, false);

                    sb = new StringBuilder();

                    // Flips the staff bank session to closed and stores every aggregate in one
                    // UPDATE, keyed by HDATE, HNO, cash box and POS.
                    sb.AppendLine("UPDATE CASHIER_BANK ");
                    sb.AppendLine("SET CLOSE_TYPE = '1'");
                    sb.AppendLine(", CLOSE_EMPCODE = '" + employeeCode + "'");
                    sb.AppendLine(", CASHIEROUT = '" + Convert.ToDateTime(cashier_out_dt).ToString("yyyy-MM-dd HH:mm:ss") + "'");
                    sb.AppendLine(", CASHEROUTAMT = '" + clsUtil.str2float(totalAmt.ToString()) + "'");
                    sb.AppendLine(", SAMT = '" + clsUtil.str2float(G_OutData.Samt) + "' ");
                    sb.AppendLine(", SCOUNT= '" + clsUtil.str2float(G_OutData.Scount) + "' ");
                    sb.AppendLine(", SERVICE_AMT = '0'");
                    sb.AppendLine(", DC_AMT = '" + clsUtil.str2float(G_OutData.DC_Amt) + "' ");
                    sb.AppendLine(", TIP_AMT = '" + clsUtil.str2float(G_OutData.Tip_Amt) + "' ");
                    // Sales Amount
                    sb.AppendLine(", CASH = '" + clsUtil.str2float(G_OutData.Cash) + "'");
                    sb.AppendLine(", CASH_COUNT = '" + clsUtil.str2float(G_OutData.Cash_count) + "'");
                    sb.AppendLine(", CARD = '" + clsUtil.str2float(G_OutData.Card) + "'");
                    sb.AppendLine(", CARD_COUNT = '" + clsUtil.str2float(G_OutData.Card_Count) + "'");
                    sb.AppendLine(", MISU = '" + clsUtil.str2float(G_OutData.Misu) + "'");
                    sb.AppendLine(", MISU_COUNT = '" + clsUtil.str2float(G_OutData.Misu_Count) + "'");
                    sb.AppendLine(", POINT = '" + clsUtil.str2float(G_OutData.Point) + "'");
                    sb.AppendLine(", POINT_COUNT = '" + clsUtil.str2float(G_OutData.Point_Count) + "'");
                    sb.AppendLine(", COUPON = '" + clsUtil.str2float(G_OutData.Coupon) + "'");
                    sb.AppendLine(", COUPON_COUNT = '" + clsUtil.str2float(G_OutData.Coupon_Count) + "'");
                    sb.AppendLine(", BANK = '" + clsUtil.str2float(G_OutData.Check) + "'");
                    sb.AppendLine(", BANK_COUNT = '" + clsUtil.str2float(G_OutData.Check_Count) + "'");
                    sb.AppendLine(", PERSON = '" + clsUtil.str2float(G_OutData.Person) + "' ");
                    sb.AppendLine(", TRATE = '" + clsUtil.str2float(G_OutData.Trate) + "' ");
                    sb.AppendLine(", POSCASH = '" + clsUtil.str2float(G_OutData.PosCash) + "'");
                    sb.AppendLine(", DIFFAMT = '" + clsUtil.str2float(G_OutData.Diffamt) + "'");
                    sb.AppendLine(", DIFFMEMO = ''");
                    sb.AppendLine(", CASH_IN = '" + clsUtil.str2float(G_OutData.PayIn) + "'");
                    sb.AppendLine(", CASH_OUT = '" + clsUtil.str2float(G_OutData.PayOut) + "'");
                    // Unlike CashierOut, this UPDATE does not set IsEndOfDay.
                    sb.AppendLine(", SD = '0' ");
                    sb.AppendLine("WHERE HDATE = '" + hdate + "' ");
                    sb.AppendLine("AND HNO = '" + hno + "' ");
                    sb.AppendLine("AND CASHBOX = '" + cashBox + "' ");
                    sb.AppendLine("AND POS_ID = '" + posid + "' ");
                    sb.AppendLine("");
                    // Closing denominations go in as a new row with close type 1. The opening row
                    // from StaffBankIn has close type 0.
                    sb.AppendLine("INSERT INTO CASHIER_CASHUNIT (HDATE, HNO, CASHBOX, CASHIER_TYPE, CLOSE_TYPE, CU100, CU101, CU102, CU103, CU104, CU105, ");
                    sb.AppendLine("CU106, CU107, CU108, CU109, CU110, CU111, CU112, CU113, CU114, CU115, AMT) ");
                    sb.AppendLine("VALUES ('" + hdate + "', ");
                    sb.AppendLine("'" + hno + "', ");
                    sb.AppendLine("'" + cashBox + "', ");
                    // Cashier type 'S' keeps these rows apart from drawer rows with type 'C' under
                    // the same HDATE and HNO.
                    sb.AppendLine("'S', ");
                    sb.AppendLine("'" + G_Type + "', ");
                    sb.AppendLine(cmm.FN_ArraytoString(cuList, " , ", 16));
                    sb.AppendLine(", " + customAmt + ")");
                    sb.AppendLine("");
                    // Writes only one row per cash unit and no per-currency Cash row, unlike
                    // CashierOut.
                    if (foreignCash != null)
                    {
                        // Declared once for the whole batch, since redeclaring it would fail.
                        sb.AppendLine("DECLARE @SNO INT;");
                        foreach (var item in foreignCash)
                        {
                            foreach (var cashUnit in item.cashUnits)
                            {
                                // SNO is recomputed before each insert from the maximum across the
                                // whole HDATE and HNO, starting at 0.
                                sb.AppendLine(String.Format("SELECT @SNO = ISNULL(MAX(SNO)+1,0) FROM CASHIER_FOREIGNCASHUNIT WHERE HDATE='{0}' AND HNO='{1}'", hdate, hno));
                                sb.AppendLine();
                                sb.AppendLine("INSERT INTO CASHIER_FOREIGNCASHUNIT(HDATE,HNO,SNO,CASHBOX,CASHIER_TYPE,CLOSE_TYPE,Currency,Unit,Qty)");
                                sb.AppendLine(String.Format("VALUES('{0}','{1}',@SNO,'{2}','S','{3}','{4}','{5}','{6}')", hdate, hno, cashBox, G_Type, item.currency.Code, cashUnit.UnitCode, cashUnit.Qty));
                                sb.AppendLine();
                            }
                        }
                    }

                    // One DBExec for the whole close. A nonzero result returns -1.
                    if (clsDBProcess.DBExec(sb.ToString()) != 0)
                        return -1;

                    // 0 means the staff bank is closed and its cash units are stored.
                    return 0;
                }
                // Reached only when the pay-in/pay-out query fails, with no write done.
                return -1;
                #endregion
            }
            catch (Exception ex)
            {
                // Logs the SQL built so far, then rethrows.
                clsUtil.writeerrlog("[Cashier-out Error]\nQuery: " + sb.ToString());
                throw ex;
            }
        }
        #endregion

        #region 출퇴근 로직
        /// <summary>
        /// CashierIn
        /// </summary>
        /// <param name="al">CashUnit 정보</param>
        /// <param name="customAmt">CustomAmt 값</param>
        /// <param name="cashBox">CashBox</param>
        /// <param name="totalCash">Drawer 금액</param>
        /// <param name="PosID">POSID</param>
        /// <param name="EmpCode">Employee Code</param>
        /// <returns>Hdate, Hno</returns>
        public static Tuple<string, string> CashierIn(CLS_COMMON clsCommon, ArrayList al, string customAmt, string cashBox, double totalCash, string PosID, string EmpCode)
        {
            // Opens a cashier drawer with a single batch. Each insert into CASH, CASHIER_BANK and
            // CASHIER_CASHUNIT is preceded by a DELETE on the same key, so re-running for the same
            // key replaces the rows instead of duplicating them. It returns the local date and the
            // HNO obtained for CASHIER_BANK, and throws DataProcessException when DBExec returns
            // nonzero.
            StringBuilder sb = new StringBuilder();
            // G_Type 0 marks the open state. It is written as CLOSE_TYPE, and GetHno uses it in
            // its fallback lookup.
            int G_Type = 0;
            // HDATE is always the local calendar date. GetHno discards the first eight characters
            // of the database function's result and keeps only the remainder as HNO.
            string Hdt = DateTime.Now.ToString("yyyyMMdd");
            string Hno = "";

            #region Cash insert
            //Cash
            Hno = GetHno(G_Type, Hdt, "CASH");
            // The DELETE makes the insert idempotent for this HDATE, HNO and cash box.
            sb.AppendLine(String.Format("DELETE FROM CASH WHERE HDATE='{0}' AND HNO='{1}' AND CASHBOX='{2}'", Hdt, Hno, cashBox));
            // The opening float is stored with CASH_TYPE '0'. The closing net-cash query negates
            // only CASH_TYPE '2', so this row counts as positive if it falls in the window.
            sb.AppendLine("INSERT INTO CASH (HDATE, HNO, CASHBOX, POS_ID, CASH_TYPE, ACCOUNT_CODE, AMT, REG_EMPCODE) ");
            sb.Append("VALUES ( '" + Hdt + "'");
            sb.Append(", '" + Hno + "'");
            sb.Append(", '" + cashBox + "'");
            sb.Append(", '" + PosID + "'");
            sb.Append(", '0', '7001', " + totalCash ?? "");
            sb.Append(", '" + EmpCode + "')");
            sb.AppendLine("");

            //CASHIER_BANK
            Hno = GetHno(G_Type, Hdt, "CASHIER_BANK");
            // HNO is fetched again for CASHIER_BANK, and may differ from the one used for the CASH
            // row. The returned tuple and the CASHIER_CASHUNIT row both use this second value.
            sb.AppendLine(String.Format("DELETE FROM CASHIER_BANK WHERE HDATE='{0}' AND HNO='{1}' AND CASHBOX='{2}'", Hdt, Hno, cashBox));
            sb.AppendLine("INSERT INTO CASHIER_BANK (HDATE, HNO, CASHBOX, POS_ID, CLOSE_TYPE, EMPLOYEE_CODE, CASHIER_TYPE, CASHIERIN, CASHERINAMT, IsStartOfDay)");
            sb.Append("VALUES ('" + Hdt + "'");
            sb.Append(", '" + Hno + "'");
            sb.Append(", '" + cashBox + "'");
            sb.Append(", '" + PosID + "'");
            // G_Type 0 stored as CLOSE_TYPE is what CashierOut's non-blind lookup and IsStartOfDay
            // search for.
            sb.Append(", '" + G_Type + "'");
            sb.Append(", '" + EmpCode + "'");
            // CASHIERIN takes the database server's GETDATE(), while the close uses the client
            // clock. Any skew between the two shifts the edges of the close-out window.
            sb.Append(", 'C', GETDATE()"); //CashierIn Type
            // IsStartOfDay runs while the string is being built, before this batch inserts its
            // row. It therefore sees only the open rows that existed before this call.
            sb.Append(", " + totalCash + ", " + IsStartOfDay() + ")");
            sb.AppendLine("");

            // CASHIER_CASHUNIT (Cashier CashUnit)
            sb.AppendLine(String.Format("DELETE FROM CASHIER_CASHUNIT WHERE HDATE='{0}' AND HNO='{1}' AND CASHBOX='{2}' AND CASHIER_TYPE='C' AND CLOSE_TYPE='{3}'", Hdt, Hno, cashBox, G_Type));
            // The opening denomination row uses cashier type 'C' and close type 0.
            sb.AppendLine("INSERT INTO CASHIER_CASHUNIT (HDATE, HNO, CASHBOX, CASHIER_TYPE, CLOSE_TYPE, CU100, CU101, CU102, CU103, CU104, CU105");
            sb.Append(", CU106, CU107, CU108, CU109, CU110, CU111, CU112, CU113, CU114, CU115, AMT)");
            sb.Append("VALUES ('" + Hdt + "'");
            sb.Append(", '" + Hno + "'");
            sb.Append(", '" + cashBox + "'");
            sb.Append(", 'C'"); //Cashier
            sb.Append(", '" + G_Type + "'");
            // Joins 16 entries of al for CU100 to CU115. al must supply at least that many values.
            sb.Append(", " + clsCommon.FN_ArraytoString(al, " ,", 16)); //cu insert
            // Commas are stripped and an empty string becomes 0. For example, "1,250.00" becomes
            // 1250.00.
            sb.Append(", " + (customAmt.Replace(",", "") == "" ? "0" : customAmt.Replace(",", "")) + ")");
            sb.AppendLine("");
            #endregion

            // Any nonzero result throws, so callers never receive a key for a drawer that was not
            // written.
            if (clsDBProcess.DBExec(sb.ToString()) != 0)
                throw new DataProcessException("Cashier In Failed");
            // The HNO returned is the one used for CASHIER_BANK and CASHIER_CASHUNIT. CashierOut
            // and the reports look the session up by this value.
            return new Tuple<string, string>(Hdt, Hno);
        }

        public static Tuple<string, string> StaffBankIn(CLS_COMMON clsCommon, ArrayList al, string customAmt, string cashBox, double totalCash, string PosID, string EmpCode)
        {
            // Builds the same three inserts as CashierIn, but with cashier type 'S' and no DELETE
            // before each insert.
            StringBuilder sb = new StringBuilder();
            // Close type 0 marks the staff bank as open and feeds GetHno's fallback lookup.
            int G_Type = 0;
            string Hdt = DateTime.Now.ToString("yyyyMMdd");
            string Hno = "";

            #region Cash insert
            //Cash
            Hno = GetHno(G_Type, Hdt, "CASH");
            // The CASH opening row uses CASH_TYPE '0'. The staff bank close adds it to its
            // net-cash sum.
            sb.AppendLine("INSERT INTO CASH (HDATE, HNO, CASHBOX, POS_ID, CASH_TYPE, ACCOUNT_CODE, AMT, REG_EMPCODE) ");
            sb.Append("VALUES ( '" + Hdt + "'");
            sb.Append(", '" + Hno + "'");
            sb.Append(", '" + cashBox + "'");
            sb.Append(", '" + PosID + "'");
            sb.Append(", '0', '7001', " + totalCash ?? "");
            sb.Append(", '" + EmpCode + "')");
            sb.AppendLine("");

            //CASHIER_BANK
            Hno = GetHno(G_Type, Hdt, "CASHIER_BANK");
            // CASHIER_BANK row of cashier type 'S'. StaffBankOut later finds it by POS, cash box
            // and CLOSE_TYPE '0'.
            sb.AppendLine("INSERT INTO CASHIER_BANK (HDATE, HNO, CASHBOX, POS_ID, CLOSE_TYPE, EMPLOYEE_CODE, CASHIER_TYPE, CASHIERIN, CASHERINAMT, IsStartOfDay)");
            sb.Append("VALUES ('" + Hdt + "'");
            sb.Append(", '" + Hno + "'");
            sb.Append(", '" + cashBox + "'");
            sb.Append(", '" + PosID + "'");
            sb.Append(", '" + G_Type + "'");
            sb.Append(", '" + EmpCode + "'");
            // CASHIERIN comes from the server clock, as in CashierIn.
            sb.Append(", 'S', GETDATE()"); //CashierIn Type
            sb.Append(", " + totalCash + ", " + IsStartOfDay() + ")");
            sb.AppendLine("");
            #endregion

            #region CashUnit insert
            // CASHIER_CASHUNIT (Cashier CashUnit)
            sb.AppendLine("INSERT INTO CASHIER_CASHUNIT (HDATE, HNO, CASHBOX, CASHIER_TYPE, CLOSE_TYPE, CU100, CU101, CU102, CU103, CU104, CU105");
            sb.Append(", CU106, CU107, CU108, CU109, CU110, CU111, CU112, CU113, CU114, CU115, AMT)");
            sb.Append("VALUES ('" + Hdt + "'");
            sb.Append(", '" + Hno + "'");
            sb.Append(", '" + cashBox + "'");
            // 'S' keeps staff bank denomination rows apart from drawer rows that share an HDATE
            // and HNO.
            sb.Append(", 'S'"); //Cashier
            sb.Append(", '" + G_Type + "'");
            sb.Append(", " + clsCommon.FN_ArraytoString(al, " ,", 16)); //cu insert
            sb.Append(", " + (customAmt.Replace(",", "") == "" ? "0" : customAmt.Replace(",", "")) + ")");
            sb.AppendLine("");
            #endregion

            // The batch is executed and the method returns without inspecting the result code.
            clsDBProcess.DBExec(sb.ToString());
            // Returns the local date and the HNO obtained for CASHIER_BANK.
            return new Tuple<string, string>(Hdt, Hno);
        }

        /// <summary>
        /// Derives HNO for the table named in CashType. It passes that name and a close time in
        /// HH:mm form to dbo.F_HDATEHNO and keeps everything after the eighth character of a result
        /// of at least 12 characters. A shorter result falls back to the largest HNO for Hdt and
        /// G_Type. An empty function result returns null, and an empty fallback returns an empty
        /// string.
        /// </summary>
        private static string GetHno(int G_Type, string Hdt, string CashType)
        {
            // The configured close time is expected as at least four characters. Fewer makes the
            // Substring calls below throw.
            string closeTime = clsConfig.codevals("CF110", 2);
            // Inserts a colon after the first two characters. For example, "0530" becomes "05:30".
            closeTime = closeTime.Substring(0, 2) + ":" + closeTime.Substring(2, 2);
            // CashType is the table name, which is both passed to the function and used as a table
            // name in the fallback query.
            string result = clsDBProcess.DBSelect(" SELECT dbo.F_HDATEHNO('" + CashType + "' , '" + closeTime + "') ");
            string Hno = "";
            // A null or empty result skips both paths and returns null. Callers that concatenate
            // it into SQL then get an empty string.
            if (result != "" && result != null)
            {
                // For example, a 12-character result yields a four-character HNO taken from index
                // 8 onward.
                if (result.Length >= 12)
                {
                    // Substring(8) drops the first eight characters and keeps the rest as the
                    // number.
                    Hno = result.Substring(8);
                }
                else
                {
                    // The fallback queries the same table named by CashType, so that table must
                    // have HDATE, HNO and CLOSE_TYPE columns.
                    result = clsDBProcess.DBSelect(" SELECT MAX(HNO)  FROM " + CashType + " WHERE HDATE = '" + Hdt + "'  AND CLOSE_TYPE = '" + G_Type + "'");
                    if (result != "" && result != null)
                        Hno = result;
                }

                // May be an empty string when the fallback query returns nothing.
                return Hno;
            }
            // Reached only when the function result is null or empty.
            return null;
        }
        #endregion

        #region 기타
        /// <summary>
        /// IsStartOfDay -> Cashier_Bank에 IsStartOfDay Check용.
        /// 출퇴근 테이블 중 Close Type 0(출근) 건이 0건이면 시작으로 간주.
        /// </summary>
        /// <returns>IsStartOfDay</returns>
        private static int IsStartOfDay()
        {
            // Returns 1 when no CASHIER_BANK row anywhere has CLOSE_TYPE '0', otherwise 0. The
            // query is not limited to one POS or date.
            int IsStartOfDay = 0;
            StringBuilder sb = new StringBuilder();
            // SELECT * is used only to count rows, and every matching row is loaded to decide the
            // flag.
            sb.AppendLine("SELECT * FROM CASHIER_BANK");
            sb.AppendLine("WHERE CLOSE_TYPE = '0'");
            sb.AppendLine("");

            DataTable dt = new DataTable();
            // The DBSelect result is not checked. On failure dt stays empty and the method reports
            // 1.
            clsDBProcess.DBSelect(sb.ToString(), dt, true, true);

            // One open row on any terminal is enough for the new session not to be counted as the
            // start of day.
            if (dt.Rows.Count < 1)
                IsStartOfDay = 1;

            return IsStartOfDay;
        }
        #endregion

        #region 출퇴근 밴 출력
        /// <summary>
        /// Uses message code "5390" as the title for a cashier opening receipt. It returns the
        /// Bitmap only when getReceiptImage is true, and returns null after printing.
        /// </summary>
        public static Bitmap PrintCashierIn(string G_CashBox_Name, string G_EMPLOYEE, string[] lbMoney, string[] meQty, string[] lbTotal
                , string lbCashTotal, string meCash, string lbCash, bool getReceiptImage = false)
        {
            return DirectPrintCashIn("5390", G_CashBox_Name, G_EMPLOYEE, lbMoney, meQty, lbTotal
                , lbCashTotal, meCash, lbCash, getReceiptImage);
        }

        /// <summary>
        /// Uses message code "6771". DirectPrintCashIn checks for this same code to switch its
        /// drawer label from message 5391 to 6778.
        /// </summary>
        public static Bitmap PrintStaffBankIn(string G_CashBox_Name, string G_EMPLOYEE, string[] lbMoney, string[] meQty, string[] lbTotal
            , string lbCashTotal, string meCash, string lbCash, bool getReceiptImage = false)
        {
            // Passes the same arguments on, and the Bitmap or null result goes back to the caller.
            return DirectPrintCashIn("6771", G_CashBox_Name, G_EMPLOYEE, lbMoney, meQty, lbTotal
                , lbCashTotal, meCash, lbCash, getReceiptImage);
        }

        /// <summary>
        /// Prints a denomination receipt with foreign currency sections under title code "5393". It
        /// always prints rather than rendering an image.
        /// </summary>
        public static void PrintCashUnit(string G_CashBox_Name, string G_EMPLOYEE, string[] lbMoney, string[] meQty, string[] lbTotal, string lbCashTotal, string meCash, string lbCash
            , IEnumerable<ForeignCashUnit> foreignCash)
        {
            // getReceiptImage is fixed to false, so the null result is simply dropped.
            DirectPrintCashIn("5393", G_CashBox_Name, G_EMPLOYEE, lbMoney, meQty, lbTotal, lbCashTotal, meCash, lbCash, false, foreignCash);
        }

        /// <summary>
        /// Prints a closing summary through DirectPrintCashOut. The caller computes and supplies
        /// all totals; this method adds no arithmetic of its own.
        /// </summary>
        public static void PrintCashOutUnit(string G_CashBox_Name, string G_EMPLOYEE, string[] lbMoney, string[] meQty, string[] lbTotal, string lbCashTotal, string meCash, string lbCash,
            double CashierIn, double TotalCashInRegister, double CashierOut, double CashierOverShort, double Change, IEnumerable<ForeignCashUnit> foreignCash,
            IEnumerable<ForeignCashOut> foreignCashDetails, string title = null)
        {
            // A null or empty title falls back to "5393", the same code PrintCashUnit uses.
            if (string.IsNullOrEmpty(title))
            {
                title = "5393";
            }
            // Always prints, since getReceiptImage is passed as false.
            DirectPrintCashOut(title, G_CashBox_Name, G_EMPLOYEE, lbMoney, meQty, lbTotal, lbCashTotal, meCash, lbCash,
                CashierIn, TotalCashInRegister, CashierOut, CashierOverShort, Change, false, foreignCash, foreignCashDetails);
        }

        /// <summary>
        /// Builds a denomination receipt as a list of printer command rows: FORMAT rows set
        /// alignment, FONT rows set the font, and STR rows carry text or a rule. Domestic units
        /// come first, then one section per foreign currency, then a grand total that converts
        /// foreign amounts by their ConvRate. The list is either printed or rendered to a Bitmap.
        /// </summary>
        private static Bitmap DirectPrintCashIn(string _title, string G_CashBox_Name, string G_EMPLOYEE, string[] lbMoney, string[] meQty, string[] lbTotal
                , string lbCashTotal, string meCash, string lbCash, bool getReceiptImage, IEnumerable<ForeignCashUnit> foreignCash = null)
        {
            string[,] m_Array;
            string title = _title;

            List<string[]> m_Content = new List<string[]>();
            // ReceiptBuilder writes into the same m_Content list, so its header rows come before
            // the rows added directly below.
            var sb = new ReceiptBuilder<DocumentPrinter>(m_Content);

            // Sized from lbMoney, so meQty and lbTotal must be at least as long or the loop throws
            // IndexOutOfRangeException.
            m_Array = new string[lbMoney.Length, 3];

            // The header has to be added first, because rows are printed in list order.
            sb.AddHeader();
            sb.AddEmptyLine(1);

            //타이틀
            m_Content.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            // BOLD4 applies only to the title row. FONT1 is restored right after it.
            m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD4", ""));
            // The title is a message code resolved through clsConfig.getprintmsg, so callers pass
            // codes rather than text.
            m_Content.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg(title)));
            m_Content.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
            m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));

            // Uses getmsg rather than getprintmsg for this label. The code is switched only when
            // the title equals "6771".
            var staffBankOutPrintItemValue = clsConfig.getmsg("5391");
            if (title == "6771")
                staffBankOutPrintItemValue = clsConfig.getmsg("6778");

            // In Arabic (CFLang "ARA"), each multi-column row is mirrored so the label sits at the
            // right. Every two- and three-column row below repeats this swap.
            if (clsConfig.CFLang == "ARA")
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                                                             Util.Str2Content(G_CashBox_Name + "/" + G_EMPLOYEE, staffBankOutPrintItemValue + "/" + clsConfig.getprintmsg("5375"))));
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                                                         Util.Str2Content(DateTime.Now.ToString(), clsConfig.getprintmsg("1775"))));
            }
            else
            {
                // The non-Arabic order puts the labels on the left and the employee and drawer
                // name on the right.
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                                                             Util.Str2Content(clsConfig.getprintmsg("5375") + "/" + staffBankOutPrintItemValue, G_EMPLOYEE + "/" + G_CashBox_Name)));
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                                                         Util.Str2Content(clsConfig.getprintmsg("1775"), DateTime.Now.ToString())));
            }
            m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));

            // Column header for the denomination table, mirrored in Arabic like the data rows.
            if (clsConfig.CFLang == "ARA")
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                              Util.Str3Content(clsConfig.getprintmsg("1523"), clsConfig.getprintmsg("1911") + "          ", clsConfig.getprintmsg("5019"))));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                       Util.Str3Content(clsConfig.getprintmsg("5019"), "          " + clsConfig.getprintmsg("1911"), clsConfig.getprintmsg("1523"))));
            }
            m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
            // One row per domestic unit. m_Array only stages the three values and is not read
            // after the loop.
            for (int i = 0; i < lbMoney.Length; i++)
            {
                m_Array[i, 0] = lbMoney[i];
                m_Array[i, 1] = meQty[i];
                m_Array[i, 2] = lbTotal[i];


                // The padding moves to the other side of the quantity when the row is mirrored, so
                // the middle column keeps its offset.
                if (clsConfig.CFLang == "ARA")
                {
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                                    Util.Str3Content(m_Array[i, 2], m_Array[i, 1] + "               ", m_Array[i, 0])));
                }
                else
                {
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                                    Util.Str3Content(m_Array[i, 0], "               " + m_Array[i, 1], m_Array[i, 2])));
                }
            }

            if (clsConfig.CFLang == "ARA")
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(meCash, lbCash)));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(lbCash, meCash)));
            }
            // With null foreignCash, no currency sections are printed and the total below stays
            // domestic.
            if (foreignCash != null)
            {
                foreach (var item in foreignCash)
                {
                    m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                    //타이틀
                    m_Content.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD4", ""));
                    // Each currency section is titled with the currency name, in bold, centred.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "", item.currency.Name));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                    if (clsConfig.CFLang == "ARA")
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                                      Util.Str3Content(clsConfig.getprintmsg("1523"), clsConfig.getprintmsg("1911") + "          ", clsConfig.getprintmsg("5019"))));
                    }
                    else
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                               Util.Str3Content(clsConfig.getprintmsg("5019"), "          " + clsConfig.getprintmsg("1911"), clsConfig.getprintmsg("1523"))));
                    }
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    // Indexes cashUnits by position, so it must support Count and an indexer.
                    for (var i = 0; i < item.cashUnits.Count; i++)
                    {
                        var UnitCode = item.cashUnits[i].UnitName;
                        var qty = item.cashUnits[i].Qty.ToString();
                        // Uses a format chosen per currency code, whereas the grand total uses the
                        // domestic price format.
                        var Total = item.cashUnits[i].Total.ToString(item.currency.Code.GetCurrencyFormat());

                        if (clsConfig.CFLang == "ARA")
                        {
                            m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                                            Util.Str3Content(Total, qty + "               ", UnitCode)));
                        }
                        else
                        {
                            m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                                            Util.Str3Content(UnitCode, "               " + qty, Total)));
                        }
                    }

                    // Prints the currency's loose Cash amount under the same lbCash label used for
                    // domestic cash.
                    if (clsConfig.CFLang == "ARA")
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(item.Cash.ToString(item.currency.Code.GetCurrencyFormat()), lbCash)));
                    }
                    else
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(lbCash, item.Cash.ToString(item.currency.Code.GetCurrencyFormat()))));
                    }
                }
            }

            m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
            m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));

            // The domestic total is the display string lbCashTotal parsed back to a number.
            var cashTotalValue = lbCashTotal.str2float();
            if (foreignCash != null)
            {
                // Each foreign unit total and loose Cash is divided by its currency's ConvRate and
                // added. For example, with 100 domestic, units of 50 and Cash of 10 at rate 2, the
                // total is 100 + 25 + 5 = 130.
                cashTotalValue += foreignCash.Sum(m => (m.cashUnits.Sum(x => x.Total / m.currency.ConvRate) + (m.Cash / m.currency.ConvRate)));
            }

            if (clsConfig.CFLang == "ARA")
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(cashTotalValue.ToString(Util.GetPriceFormat()), clsConfig.getprintmsg("5392"))));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5392"), cashTotalValue.ToString(Util.GetPriceFormat()))));
            }
            // The blank STR rows after FONT1 feed paper past the printed content.
            m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));

            // The printer port comes from clsConfig.GetPORT("R00"), and the printer is disposed on
            // both paths.
            using (var printer = new DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00"))))
            {
                // Either sends to the device and returns null, or renders the same content to a
                // Bitmap without printing.
                if (!getReceiptImage)
                {
                    printer.PrintData(m_Content);
                    return null;
                }
                else
                    return printer.GetBitmap(m_Content);
            }
        }

        /// <summary>
        /// Builds a closing receipt. Domestic units and the supplied opening, register, change,
        /// closing and over/short figures come first, then a section per foreign currency with its
        /// own figures taken from foreignCashDetails. A grand total converts every foreign amount
        /// with ConvRate. The list is then printed or rendered.
        /// </summary>
        private static Bitmap DirectPrintCashOut(string _title, string G_CashBox_Name, string G_EMPLOYEE, string[] lbMoney, string[] meQty, string[] lbTotal, string lbCashTotal,
            string meCash, string lbCash, double CashInAmt, double TotalCashInRegister, double CashierOut, double CashierOverShort, double Change, bool getReceiptImage,
            IEnumerable<ForeignCashUnit> foreignCash = null, IEnumerable<ForeignCashOut> foreignCashDetails = null)
        {
            string[,] m_Array;
            string title = _title;

            List<string[]> m_Content = new List<string[]>();
            // ReceiptBuilder shares m_Content, so its header precedes the rows added manually.
            var sb = new ReceiptBuilder<DocumentPrinter>(m_Content);

            // lbMoney sets the row count, and meQty and lbTotal must be at least as long.
            m_Array = new string[lbMoney.Length, 3];

            sb.AddHeader();
            sb.AddEmptyLine(1);

            //타이틀
            m_Content.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD4", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg(title)));
            m_Content.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
            m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));

            // The label code switches to 6778 only when the title is "6771".
            var staffBankOutPrintItemValue = clsConfig.getmsg("5391");

            // This matches PrintStaffBankIn's code, but PrintCashOutUnit defaults to "5393" unless
            // the caller passes another title.
            if (title == "6771")
                staffBankOutPrintItemValue = clsConfig.getmsg("6778");

            if (clsConfig.CFLang == "ARA")
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                                                             Util.Str2Content(G_CashBox_Name + "/" + G_EMPLOYEE,
                                                                                staffBankOutPrintItemValue + "/" + clsConfig.getprintmsg("5375"))));
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                                                        Util.Str2Content(DateTime.Now.ToString(), clsConfig.getprintmsg("1775"))));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                                                             Util.Str2Content(clsConfig.getprintmsg("5375") + "/" + staffBankOutPrintItemValue,
                                                                                G_EMPLOYEE + "/" + G_CashBox_Name)));
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                                                        Util.Str2Content(clsConfig.getprintmsg("1775"), DateTime.Now.ToString())));
            }
            m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
            // A blank row, then a centred heading from message code 6865, separate the header from
            // the denomination table.
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));

            m_Content.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD4", ""));
            // Uses getmsg instead of getprintmsg. The same code is appended to the grand total
            // label.
            m_Content.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getmsg("6865")));
            m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
            m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

            if (clsConfig.CFLang == "ARA")
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                              Util.Str3Content(clsConfig.getprintmsg("1523"), clsConfig.getprintmsg("1911") + "          ", clsConfig.getprintmsg("5019"))));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                       Util.Str3Content(clsConfig.getprintmsg("5019"), "          " + clsConfig.getprintmsg("1911"), clsConfig.getprintmsg("1523"))));
            }
            m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
            m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

            // The domestic total is parsed from lbCashTotal before the foreign amounts are added.
            var cashTotalValue = lbCashTotal.str2float();

            // The row loop matches DirectPrintCashIn, including the Arabic mirroring of the three
            // columns.
            for (int i = 0; i < lbMoney.Length; i++)
            {
                m_Array[i, 0] = lbMoney[i];
                m_Array[i, 1] = meQty[i];
                m_Array[i, 2] = lbTotal[i];

                if (clsConfig.CFLang == "ARA")
                {
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                                    Util.Str3Content(m_Array[i, 2], m_Array[i, 1] + "               ", m_Array[i, 0])));
                }
                else
                {
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                                    Util.Str3Content(m_Array[i, 0], "               " + m_Array[i, 1], m_Array[i, 2])));
                }
            }

            if (clsConfig.CFLang == "ARA")
            {
                // meCash is parsed and reformatted with the price format here, whereas the opening
                // receipt prints it as given.
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(meCash.str2float().ToString(Util.GetPriceFormat()), lbCash)));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(lbCash, meCash.str2float().ToString(Util.GetPriceFormat()))));
            }
            m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

            // The opening amount, register total, change, closing amount and over/short are all
            // caller-supplied and printed without any check between them.
            if (clsConfig.CFLang == "ARA")
            {
                // CashInAmt is printed in the domestic price format. The value comes from the
                // caller.
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(CashInAmt.ToString(Util.GetPriceFormat()), clsConfig.getprintmsg("5399"))));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5399"), CashInAmt.ToString(Util.GetPriceFormat()))));
            }
            // TotalCashInRegister is the expected cash figure supplied by the caller.
            if (clsConfig.CFLang == "ARA")
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(TotalCashInRegister.ToString(Util.GetPriceFormat()), clsConfig.getprintmsg("5392"))));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5392"), TotalCashInRegister.ToString(Util.GetPriceFormat()))));
            }
            // Change is printed between the register total and the closing amount.
            if (clsConfig.CFLang == "ARA")
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(Change.ToString(Util.GetPriceFormat()), clsConfig.getprintmsg("6868"))));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("6868"), Change.ToString(Util.GetPriceFormat()))));
            }
            // CashierOut here is a parameter value, not the cashier-out method.
            if (clsConfig.CFLang == "ARA")
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(CashierOut.ToString(Util.GetPriceFormat()), clsConfig.getprintmsg("6062"))));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("6062"), CashierOut.ToString(Util.GetPriceFormat()))));
            }
            // The over/short value is printed as given, with no recomputation from the other
            // figures.
            if (clsConfig.CFLang == "ARA")
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(CashierOverShort.ToString(Util.GetPriceFormat()), clsConfig.getprintmsg("6008"))));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("6008"), CashierOverShort.ToString(Util.GetPriceFormat()))));
            }

            // Each foreign currency gets a denomination table, a loose-cash row and its own four
            // summary rows.
            if (foreignCash != null)
            {
                foreach (var item in foreignCash)
                {
                    m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                    //타이틀
                    m_Content.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD4", ""));
                    // The currency name is the section title, centred and bold.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "", item.currency.Name));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                    if (clsConfig.CFLang == "ARA")
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                                      Util.Str3Content(clsConfig.getprintmsg("1523"), clsConfig.getprintmsg("1911") + "          ", clsConfig.getprintmsg("5019"))));
                    }
                    else
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                               Util.Str3Content(clsConfig.getprintmsg("5019"), "          " + clsConfig.getprintmsg("1911"), clsConfig.getprintmsg("1523"))));
                    }
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    for (var i = 0; i < item.cashUnits.Count; i++)
                    {
                        var UnitCode = item.cashUnits[i].UnitName;
                        var qty = item.cashUnits[i].Qty.ToString();
                        // Unit totals use the currency's own format, while the summary rows below
                        // use the domestic price format.
                        var Total = item.cashUnits[i].Total.ToString(item.currency.Code.GetCurrencyFormat());

                        if (clsConfig.CFLang == "ARA")
                        {
                            m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                                            Util.Str3Content(Total, qty + "               ", UnitCode)));
                        }
                        else
                        {
                            m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE",
                                                                            Util.Str3Content(UnitCode, "               " + qty, Total)));
                        }
                    }

                    // The loose foreign Cash amount is printed under the domestic cash label.
                    if (clsConfig.CFLang == "ARA")
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(item.Cash.ToString(item.currency.Code.GetCurrencyFormat()), lbCash)));
                    }
                    else
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(lbCash, item.Cash.ToString(item.currency.Code.GetCurrencyFormat()))));
                    }

                    // foreignCashDetails must contain an entry for every currency in foreignCash.
                    // A null collection throws from Where, and a missing code leaves
                    // foreignCashDetail null, which throws on the next line.
                    var foreignCashDetail = foreignCashDetails
                                            .Where(m => m.currency.Code == item.currency.Code).FirstOrDefault();

                    // The counted closing amount is the detail's CashOut plus the loose Cash. For
                    // example, 40 plus 10 gives 50.
                    var CashOut = foreignCashDetail.CashOut + item.Cash;
                    // With a register total of 55, that example gives a difference of -5.
                    var difference = CashOut - foreignCashDetail.TotalCashInRegister;

                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    if (clsConfig.CFLang == "ARA")
                    {
                        // The opening amount is printed as a literal 0 for every foreign currency.
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(0.ToString(Util.GetPriceFormat()), clsConfig.getprintmsg("5399"))));
                    }
                    else
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5399"), 0.ToString(Util.GetPriceFormat()))));
                    }
                    if (clsConfig.CFLang == "ARA")
                    {
                        // The register total comes from the detail entry, not from the units
                        // counted here.
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(foreignCashDetail.TotalCashInRegister.ToString(Util.GetPriceFormat()), clsConfig.getprintmsg("5392"))));
                    }
                    else
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5392"), foreignCashDetail.TotalCashInRegister.ToString(Util.GetPriceFormat()))));
                    }
                    if (clsConfig.CFLang == "ARA")
                    {
                        // The combined CashOut computed above is printed under the closing label.
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(CashOut.ToString(Util.GetPriceFormat()), clsConfig.getprintmsg("6062"))));
                    }
                    else
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("6062"), CashOut.ToString(Util.GetPriceFormat()))));
                    }
                    if (clsConfig.CFLang == "ARA")
                    {
                        // The per-currency over/short is CashOut minus the register total.
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(difference.ToString(Util.GetPriceFormat()), clsConfig.getprintmsg("6008"))));
                    }
                    else
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("6008"), difference.ToString(Util.GetPriceFormat()))));
                    }
                }
            }

            m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
            m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
            // The foreign conversion is added only after the per-currency sections, and only when
            // foreignCash is non-null.
            if (foreignCash != null)
            {
                // Same conversion as the opening receipt: unit totals and loose Cash are each
                // divided by ConvRate and summed.
                cashTotalValue += foreignCash.Sum(m => (m.cashUnits.Sum(x => x.Total / m.currency.ConvRate) + (m.Cash / m.currency.ConvRate)));
            }

            if (clsConfig.CFLang == "ARA")
            {
                // The grand total label joins message codes 5392 and 6865 with a space.
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(cashTotalValue.ToString(Util.GetPriceFormat()), clsConfig.getprintmsg("5392") + " " + clsConfig.getprintmsg("6865"))));
            }
            else
            {
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5392") + " " + clsConfig.getprintmsg("6865"), cashTotalValue.ToString(Util.GetPriceFormat()))));
            }
            m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
            m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));

            // The same print-or-render choice as the opening receipt, through the R00 port.
            using (var printer = new DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00"))))
            {
                if (!getReceiptImage)
                {
                    printer.PrintData(m_Content);
                    return null;
                }
                else
                    return printer.GetBitmap(m_Content);
            }
        }
        #endregion

        #region Print CashierOut
        /// <summary>
        /// Prints the cashier close-out report. It loads figures through MakeReportsData and then
        /// adds up to eight sections, each switched by its own flag. The letter printed on a
        /// section comes from a counter that starts at 'A' and is bumped by every enabled section
        /// after the first, including two that print no letter.
        /// </summary>
        public static Bitmap PrintCashierOut(string titleCode, int posId, string hdate_from, string hno, string cashbox, bool chkACashInOut = true
            , bool chkBSalesTotal = true, bool chkCTenderedfromSale = true, bool chkDServiceProviderSales = true, bool chkDPartialPaid = true
            , bool chkEOtherActivity = true, bool chkFGiftCardSummary = true, bool chkGHouseAccountSummary = true, bool chkHItemList = true, bool getReceiptImage = false)
        {
            DataSet ds;
            // Called outside the try, so failures while loading data reach the caller without the
            // Log4Net entry below.
            CashierOutReport_N report = MakeReportsData(hdate_from, hno, posId, cashbox, out ds);

            // With every section enabled, the printed letters are A, B, C, D, E, G, H. Other
            // Activity takes F without printing it, and the item list takes I.
            int reportTypeCount = (int)'A';
            // A fresh CLS_COMMON is used only for FN_Qty_Display formatting.
            CLS_COMMON cmm = new CLS_COMMON();

            // Every row below goes into this list in print order. ReceiptBuilder appends to it as
            // well.
            List<string[]> m_Content = new List<string[]>();
            var sb = new ReceiptBuilder<DocumentPrinter>(m_Content);

            // Failures while building or printing are logged to the DailyCashoutReport log and
            // rethrown.
            try
            {
                sb.AddHeader();
                sb.AddEmptyLine(1);
                m_Content.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD4", ""));
                // The title is a message code resolved by getprintmsg, supplied by the caller.
                m_Content.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg(titleCode)));

                m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                // Arabic switches the body to FAR alignment; other languages use NEAR.
                if (clsConfig.CFLang == "ARA")
                {
                    m_Content.Add(DocumentPrinter.GetContent("FORMAT", "FAR", ""));
                }
                else
                {
                    m_Content.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                }
                m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));

                // A posId of zero or less leaves out the employee and drawer lines, but the in and
                // out times are still printed.
                if (posId > 0)
                {
                    // The employee and tray names are looked up by HDATE, HNO and cash box.
                    string employeeName = ReportsRepository.F_EMPLOYEENAME(hdate_from, hno, cashbox);
                    string cashTrayName = ReportsRepository.F_CASHTRAYNAME(cashbox);
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5375") + ": ", employeeName)));
                    // Joins the POS id and tray name with a slash under a combined label.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("1620") + "/" + clsConfig.getprintmsg("5391") + ": ", posId + "/" + cashTrayName)));
                }

                // CashierIn and CashierOut are strings read from CASHIER_BANK by MakeReportsData.
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5400") + ": ", report.CashierIn)));
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5401") + ": ", report.CashierOut)));

                // Section A is the only one that uses the starting letter without bumping the
                // counter first.
                if (chkACashInOut)
                {
                    // AddDobuleLine is the builder's method name as declared, and it frames the
                    // section heading.
                    sb.AddDobuleLine();
                    sb.AddRichString(string.Format("{0}. ", ((Char)reportTypeCount)) + clsConfig.getprintmsg("5125"));
                    sb.AddDobuleLine();

                    // Opening amount from F_BEGINNING_BALANCE, stored in lowercase cashinamt. The
                    // separate CashInAmt field is not printed here.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5399"), cmm.FN_Qty_Display(report.cashinamt, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5406"), cmm.FN_Qty_Display(report.CashTotal, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5413"), cmm.FN_Qty_Display(report.CashPayIn, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5414"), cmm.FN_Qty_Display(report.CashPayOut, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("6211"), cmm.FN_Qty_Display(report.CharityAmt, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("6283"), cmm.FN_Qty_Display(report.CashCollections, BASQTY.AMT, false))));

                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    // CashRegister is derived in MakeReportsData from the opening amount, cash
                    // sales, pay-ins, pay-outs, charity, collections and delivery short.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5392"), cmm.FN_Qty_Display(report.CashRegister, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    // A dashed separator row printed as the left column of a two-column row.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" ---------------------------------", "")));
                    // CashOutAmt includes the converted foreign cash total that MakeReportsData
                    // adds.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1348"), cmm.FN_Qty_Display(report.CashOutAmt, BASQTY.AMT, false))));
                    // CashDifAmt is CashOutAmt minus CashRegister, so a negative value means less
                    // cash than expected.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("6008"), cmm.FN_Qty_Display(report.CashDifAmt, BASQTY.AMT, false))));
                    // This label is literal text and is not localized through getprintmsg.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - Delivery Cash Short", cmm.FN_Qty_Display(report.CashDelShort, BASQTY.AMT, false))));
                }

                // Each section after A increments the counter before printing its letter.
                if (chkBSalesTotal)
                {
                    // If section A is off, this section still prints 'B', because the counter
                    // starts at 'A'.
                    ++reportTypeCount;
                    sb.AddDobuleLine();
                    // SalesTotal is item total plus three taxes, minus discount, plus surcharge
                    // and delivery charge, as computed in MakeReportsData.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(((Char)reportTypeCount) + ". " + clsConfig.getprintmsg("5271"), cmm.FN_Qty_Display(report.SalesTotal, BASQTY.AMT, false))));
                    sb.AddDobuleLine();

                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5461"), cmm.FN_Qty_Display(report.itemTotal, BASQTY.AMT, false))));
                    // The item-level discount is printed in parentheses under the item total.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content("   (" + clsConfig.getprintmsg("5443") + ")", "(" + cmm.FN_Qty_Display(report.itemDC, BASQTY.AMT, false) + ")")));
                    //2016-01-21 세후/세전/세율 추가
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1701"), cmm.FN_Qty_Display(report.tax1, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1702"), cmm.FN_Qty_Display(report.tax2, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1703"), cmm.FN_Qty_Display(report.tax3, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1612"), cmm.FN_Qty_Display(report.discount, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1376"), cmm.FN_Qty_Display(report.surcharge, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1517"), cmm.FN_Qty_Display(report.delcharge, BASQTY.AMT, false))));
                }

                // Tender breakdown. The section total is saletotal, the sum of all seven tender
                // amounts.
                if (chkCTenderedfromSale)
                {
                    ++reportTypeCount;
                    sb.AddDobuleLine();

                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    // The letter is the counter value cast to a char.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(((Char)reportTypeCount) + ". " + clsConfig.getprintmsg("5402"), cmm.FN_Qty_Display(report.saletotal, BASQTY.AMT, false))));
                    // abctotal is the sum of salecash, salecard and salecheck computed in
                    // MakeReportsData.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content("   abc" + clsConfig.getprintmsg("1585") + "(a+b+c+Gratuity)", cmm.FN_Qty_Display(report.abctotal, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    // {0,10} and {0,18} right-align the count and amount headers in 10 and 18
                    // characters.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("1778"), string.Format("{0,10}", clsConfig.getprintmsg("1911")) + string.Format("{0,18}", clsConfig.getprintmsg("1523")))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    // Twenty-five spaces before the count keep the middle column away from the
                    // label.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("a. " + clsConfig.getprintmsg("1584"), "                         " + cmm.FN_Qty_Display(report.salecashcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salecash, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("b. " + clsConfig.getprintmsg("5198"), "                         " + cmm.FN_Qty_Display(report.salecardcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salecard, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("c. " + clsConfig.getprintmsg("1586"), "                         " + cmm.FN_Qty_Display(report.salecheckcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salecheck, BASQTY.AMT, false))));
                    // A blank row separates tenders a to c from d to g.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("d. " + clsConfig.getprintmsg("1886"), "                         " + cmm.FN_Qty_Display(report.salegiftcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salegift, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("e. " + clsConfig.getprintmsg("1644"), "                         " + cmm.FN_Qty_Display(report.salehousecnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salehouse, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("f.  " + clsConfig.getprintmsg("5308"), "                         " + cmm.FN_Qty_Display(report.salepointcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salepoint, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("g.  " + clsConfig.getprintmsg("6896"), "                         " + cmm.FN_Qty_Display(report.saleothercnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.saleother, BASQTY.AMT, false))));
                }

                // Service provider sales: three totals, then a block per provider with its order
                // count and amount and its paid, credit and debit split.
                if (chkDServiceProviderSales)
                {
                    ++reportTypeCount;
                    sb.AddDobuleLine();

                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    // ServiceTotal comes from ServiceProviderTotal without a status or card
                    // filter.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(((Char)reportTypeCount) + ". " + clsConfig.getprintmsg("6701"), cmm.FN_Qty_Display(report.ServiceTotal, BASQTY.AMT, false))));

                    // AddLine draws a rule between the header row and the three sub-totals.
                    sb.AddLine();

                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("6776"), cmm.FN_Qty_Display(report.SproviderPaidOnDeliveryTotal, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("6777"), cmm.FN_Qty_Display(report.SproviderPaidCreditTotal, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("6851"), cmm.FN_Qty_Display(report.SproviderPaidDebitTotal, BASQTY.AMT, false))));

                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("6099"), string.Format("{0,10}", clsConfig.getprintmsg("1911")) + string.Format("{0,18}", clsConfig.getprintmsg("1523")))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

                    // Provider letters restart at 'a' on each call. A 27th provider would print
                    // '{', since the code simply increments the char.
                    int providerCount = (int)'a';

                    // The order of providerSales decides the lettering.
                    foreach (var provider in report.providerSales)
                    {
                        var ID = provider.ID;
                        var ProviderName = provider.ProviderName;
                        var OrdersCnt = provider.OrdersCnt;
                        var OrdersAmt = provider.OrdersAmt;

                        // Each provider's first row shows its letter and name, order count and
                        // order amount.
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content(((Char)providerCount) + ". " + ProviderName, "                         " + cmm.FN_Qty_Display(OrdersCnt, BASQTY.CNT, false), cmm.FN_Qty_Display(OrdersAmt, BASQTY.AMT, false))));
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content(" - " + clsConfig.getprintmsg("6672"), cmm.FN_Qty_Display(provider.PaidCnt, BASQTY.CNT, false), "                         " + cmm.FN_Qty_Display(provider.PaidDelivery, BASQTY.AMT, false))));
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content(" - " + clsConfig.getprintmsg("6854"), cmm.FN_Qty_Display(provider.CreditCnt, BASQTY.CNT, false), "                         " + cmm.FN_Qty_Display(provider.PaidCredit, BASQTY.AMT, false))));
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content(" - " + clsConfig.getprintmsg("6855"), cmm.FN_Qty_Display(provider.DebitCnt, BASQTY.CNT, false), "                         " + cmm.FN_Qty_Display(provider.PaidDebit, BASQTY.AMT, false))));

                        // A rule after each provider block, then the next letter.
                        sb.AddLine();
                        ++providerCount;
                    }
                }

                // Partial payments use the same seven tender rows as section C but with the pre_
                // figures.
                if (chkDPartialPaid)
                {
                    // The counter is bumped even though this block adds no double line before its
                    // heading.
                    ++reportTypeCount;

                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    // pre_saletotal is the sum of six pre_ tenders, without pre_salehouse.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(((Char)reportTypeCount) + ". " + clsConfig.getprintmsg("6003"), cmm.FN_Qty_Display(report.pre_saletotal, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("1778"), string.Format("{0,10}", clsConfig.getprintmsg("1911")) + string.Format("{0,18}", clsConfig.getprintmsg("1523")))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("a. " + clsConfig.getprintmsg("1584"), "                         " + cmm.FN_Qty_Display(report.pre_salecashcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.pre_salecash, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("b. " + clsConfig.getprintmsg("5198"), "                         " + cmm.FN_Qty_Display(report.pre_salecardcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.pre_salecard, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("c. " + clsConfig.getprintmsg("1586"), "                         " + cmm.FN_Qty_Display(report.pre_salecheckcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.pre_salecheck, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("d. " + clsConfig.getprintmsg("1886"), "                         " + cmm.FN_Qty_Display(report.pre_salegiftcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.pre_salegift, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("e. " + clsConfig.getprintmsg("1644"), "                         " + cmm.FN_Qty_Display(report.pre_salehousecnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.pre_salehouse, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("f.  " + clsConfig.getprintmsg("5308"), "                         " + cmm.FN_Qty_Display(report.pre_salepointcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.pre_salepoint, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("g.  " + clsConfig.getprintmsg("6896"), "                         " + cmm.FN_Qty_Display(report.pre_saleothercnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.pre_saleother, BASQTY.AMT, false))));
                }

                // Other Activity takes a letter slot by incrementing the counter, but its heading
                // prints no letter.
                if (chkEOtherActivity)
                {
                    // Because of this increment, the next enabled section's letter skips one.
                    ++reportTypeCount;

                    sb.AddDobuleLine();
                    // The heading is a plain rich string between double lines.
                    sb.AddRichString(clsConfig.getprintmsg("5405"));
                    sb.AddDobuleLine();
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5257"), cmm.FN_Qty_Display(report.tip, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content("   (" + clsConfig.getprintmsg("1052") + ")", "(" + cmm.FN_Qty_Display(report.tip_adj, BASQTY.AMT, false) + ")")));
                    // The totals below are parsed from SUMMARY_OTHER_ACTIVITY rows by their
                    // PAY_TYPE text in MakeReportsData.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content("- " + clsConfig.getprintmsg("5997"), cmm.FN_Qty_Display(report.tpaidtotal.ToString(), BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content("- " + clsConfig.getprintmsg("5998"), cmm.FN_Qty_Display(report.trefundtotal.ToString(), BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content("- " + clsConfig.getprintmsg("5999"), cmm.FN_Qty_Display(report.tvoidtotal.ToString(), BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content("- " + clsConfig.getprintmsg("6000"), cmm.FN_Qty_Display(report.thousetotal.ToString(), BASQTY.AMT, false))));
                    // The complimentary row prints only when field 17 of CF124 equals "1". The
                    // count is formatted with the amount format.
                    if (clsConfig.codevals("CF124", 17) == "1")//Complimentary Flag
                    {
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content("- " + clsConfig.getprintmsg("6750"), cmm.FN_Qty_Display(report.ComplimentaryCount.ToString(), BASQTY.AMT, false))));
                    }
                }

                // Gift card summary lists activations, recharges and gift tender.
                if (chkFGiftCardSummary)
                {
                    // With every section on, this prints 'G' because Other Activity used 'F'.
                    ++reportTypeCount;
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    // The heading row has an empty right column.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(((Char)reportTypeCount) + ". " + clsConfig.getprintmsg("6004"), "")));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    // Both header columns here use width 18, unlike the 10/18 pair in the other
                    // sections.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("1525"), string.Format("{0,18}", clsConfig.getprintmsg("1911")) + string.Format("{0,18}", clsConfig.getprintmsg("1523")))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("- " + clsConfig.getprintmsg("6005"), "                         " + cmm.FN_Qty_Display(report.giftActcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.giftAct, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("- " + clsConfig.getprintmsg("6006"), "                         " + cmm.FN_Qty_Display(report.giftAddcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.giftAdd, BASQTY.AMT, false))));
                    // The third gift row reuses salegift and salegiftcnt, the same values printed
                    // as tender d in section C.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("- " + clsConfig.getprintmsg("6007"), "                         " + cmm.FN_Qty_Display(report.salegiftcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salegift, BASQTY.AMT, false))));
                }

                // House account summary lists cash, card and check payments taken from
                // HouseAccountDetails.
                if (chkGHouseAccountSummary)
                {
                    ++reportTypeCount;
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    // Letter, then the heading from message code 6002.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(((Char)reportTypeCount) + ". " + clsConfig.getprintmsg("6002"), "")));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("1778"), string.Format("{0,10}", clsConfig.getprintmsg("1911")) + string.Format("{0,18}", clsConfig.getprintmsg("1523")))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("a. " + clsConfig.getprintmsg("1584"), "                         " + cmm.FN_Qty_Display(report.housecashcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.housecash, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("b. " + clsConfig.getprintmsg("5198"), "                         " + cmm.FN_Qty_Display(report.housecardcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.housecard, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("c. " + clsConfig.getprintmsg("1586"), "                         " + cmm.FN_Qty_Display(report.housecheckcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.housecheck, BASQTY.AMT, false))));
                }

                // The item list prints no letter but still bumps the counter.
                if (chkHItemList)
                {
                    // The increment has no visible effect, since nothing after this section prints
                    // a letter.
                    ++reportTypeCount;

                    sb.AddDobuleLine();
                    // A rich-string heading between double lines, like Other Activity.
                    sb.AddRichString(clsConfig.getprintmsg("1153"));
                    sb.AddDobuleLine();

                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5209"), clsConfig.getprintmsg("1344") + "/" + clsConfig.getprintmsg("1523"))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    // Tables[5] is the REP_CASHOUTITEMLIST result, the sixth table MakeReportsData
                    // adds. Changing the add order there breaks this index.
                    foreach (DataRow item in ds.Tables[5].Rows)
                    {
                        // Rows with ITEM_CODE "999999" show CNT in the amount format, and all
                        // other rows in the count format.
                        if (item["ITEM_CODE"].ToString() == "999999")
                            sb.AddDoubleAlignmentRichString(item["NAME"].ToString(), cmm.FN_Qty_Display(Convert.ToDouble(item["CNT"].ToString()), BASQTY.AMT, false));
                        else
                            sb.AddDoubleAlignmentRichString(item["NAME"].ToString(), cmm.FN_Qty_Display(Convert.ToDouble(item["CNT"].ToString()), BASQTY.CNT, false));
                    }
                }

                // Closing rule, then the print time.
                m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                // The timestamp is taken when the content is built, in the current culture's
                // default format.
                m_Content.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5299") + " : " + DateTime.Now.ToString()));

                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));

                // Port R00, and the printer is disposed on both the print and render paths.
                using (var printer = new DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00"))))
                {
                    if (!getReceiptImage)
                    {
                        printer.PrintData(m_Content);
                        return null;
                    }
                    else
                        return printer.GetBitmap(m_Content);
                }
            }
            catch (Exception ex)
            {
                // Logs under the DailyCashoutReport name, then rethrows.
                clsUtil.L4NLogger.AppendLog("DailyCashoutReport", Log4NetLogger.LogType.Error, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Prints the staff bank close-out report from the same MakeReportsData figures. It has
        /// five sections, A to E, lettered by a counter that starts at 'A', so with every flag on
        /// the letters run without gaps. It adds a delivery person line and uses the staff bank
        /// label 6778.
        /// </summary>
        public static Bitmap PrintStaffBankOut(string titleCode, int posId, string hdate_from, string hno, string cashbox, bool chkACashInOut = true
            , bool chkBSalesTotal = true, bool chkCTenderedfromSale = true, bool chkDServiceProviderSales = true, bool chkEHouseAccountSummary = true, bool getReceiptImage = false)
        {
            DataSet ds;
            // Data is loaded outside the try, so load failures are not logged here.
            CashierOutReport_N report = MakeReportsData(hdate_from, hno, posId, cashbox, out ds);

            // Only the first section prints the starting letter; each later enabled section
            // increments first.
            int reportTypeCount = (int)'A';
            CLS_COMMON cmm = new CLS_COMMON();

            List<string[]> m_Content = new List<string[]>();
            var sb = new ReceiptBuilder<DocumentPrinter>(m_Content);

            try
            {
                sb.AddHeader();
                sb.AddEmptyLine(1);
                m_Content.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD4", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg(titleCode)));

                m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                if (clsConfig.CFLang == "ARA")
                {
                    m_Content.Add(DocumentPrinter.GetContent("FORMAT", "FAR", ""));
                }
                else
                {
                    m_Content.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                }
                m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));

                // A posId of zero or less leaves out the employee, delivery person and bank lines.
                if (posId > 0)
                {
                    string employeeName = ReportsRepository.F_EMPLOYEENAME(hdate_from, hno, cashbox);
                    // The delivery person is looked up by HDATE, HNO and cash box.
                    string deliveryPerson = ReportsRepository.GetDeliveryPersonByStaffBank(hdate_from, hno, cashbox);
                    string staffBankName = ReportsRepository.F_CASHTRAYNAME(cashbox);
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5375") + ": ", employeeName)));
                    // The label uses message code 6748 and the value is the name returned above.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("6748") + ": ", deliveryPerson)));
                    // Same layout as the cashier header, but with label 6778 and the staff bank
                    // tray name.
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("1620") + "/" + clsConfig.getprintmsg("6778") + ": ", posId + "/" + staffBankName)));
                }

                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5400") + ": ", report.CashierIn)));
                m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("5401") + ": ", report.CashierOut)));

                // Cash in/out lines match the cashier report, including the literal delivery short
                // label.
                if (chkACashInOut)
                {
                    sb.AddDobuleLine();
                    sb.AddRichString(string.Format("{0}. ", ((Char)reportTypeCount)) + clsConfig.getprintmsg("5125"));
                    sb.AddDobuleLine();

                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5399"), cmm.FN_Qty_Display(report.cashinamt, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5406"), cmm.FN_Qty_Display(report.CashTotal, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5413"), cmm.FN_Qty_Display(report.CashPayIn, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5414"), cmm.FN_Qty_Display(report.CashPayOut, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("6211"), cmm.FN_Qty_Display(report.CharityAmt, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("6283"), cmm.FN_Qty_Display(report.CashCollections, BASQTY.AMT, false))));

                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5392"), cmm.FN_Qty_Display(report.CashRegister, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" ---------------------------------", "")));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1348"), cmm.FN_Qty_Display(report.CashOutAmt, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("6008"), cmm.FN_Qty_Display(report.CashDifAmt, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - Delivery Cash Short", cmm.FN_Qty_Display(report.CashDelShort, BASQTY.AMT, false))));
                }

                // Sales total. If section A is off, this still prints 'B'.
                if (chkBSalesTotal)
                {
                    ++reportTypeCount;
                    sb.AddDobuleLine();

                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(((Char)reportTypeCount) + ". " + clsConfig.getprintmsg("5271"), cmm.FN_Qty_Display(report.SalesTotal, BASQTY.AMT, false))));
                    sb.AddDobuleLine();

                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("5461"), cmm.FN_Qty_Display(report.itemTotal, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content("   (" + clsConfig.getprintmsg("5443") + ")", "(" + cmm.FN_Qty_Display(report.itemDC, BASQTY.AMT, false) + ")")));
                    //2016-01-21 세후/세전/세율 추가
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1701"), cmm.FN_Qty_Display(report.tax1, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1702"), cmm.FN_Qty_Display(report.tax2, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1703"), cmm.FN_Qty_Display(report.tax3, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1612"), cmm.FN_Qty_Display(report.discount, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1376"), cmm.FN_Qty_Display(report.surcharge, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(" - " + clsConfig.getprintmsg("1517"), cmm.FN_Qty_Display(report.delcharge, BASQTY.AMT, false))));
                }

                // Tender breakdown with the same rows and spacing as the cashier report.
                if (chkCTenderedfromSale)
                {
                    // No double line is drawn before this heading, unlike the cashier version.
                    ++reportTypeCount;

                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(((Char)reportTypeCount) + ". " + clsConfig.getprintmsg("5402"), cmm.FN_Qty_Display(report.saletotal, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content("   abc" + clsConfig.getprintmsg("1585") + "(a+b+c+Gratuity)", cmm.FN_Qty_Display(report.abctotal, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("1778"), string.Format("{0,10}", clsConfig.getprintmsg("1911")) + string.Format("{0,18}", clsConfig.getprintmsg("1523")))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("a. " + clsConfig.getprintmsg("1584"), "                         " + cmm.FN_Qty_Display(report.salecashcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salecash, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("b. " + clsConfig.getprintmsg("5198"), "                         " + cmm.FN_Qty_Display(report.salecardcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salecard, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("c. " + clsConfig.getprintmsg("1586"), "                         " + cmm.FN_Qty_Display(report.salecheckcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salecheck, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("d. " + clsConfig.getprintmsg("1886"), "                         " + cmm.FN_Qty_Display(report.salegiftcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salegift, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("e. " + clsConfig.getprintmsg("1644"), "                         " + cmm.FN_Qty_Display(report.salehousecnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salehouse, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("f.  " + clsConfig.getprintmsg("5308"), "                         " + cmm.FN_Qty_Display(report.salepointcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.salepoint, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("g.  " + clsConfig.getprintmsg("6896"), "                         " + cmm.FN_Qty_Display(report.saleothercnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.saleother, BASQTY.AMT, false))));
                }

                // Service provider sales without the three status sub-totals that the cashier
                // report prints.
                if (chkDServiceProviderSales)
                {
                    ++reportTypeCount;

                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(((Char)reportTypeCount) + ". " + clsConfig.getprintmsg("6701"), cmm.FN_Qty_Display(report.ServiceTotal, BASQTY.AMT, false))));

                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("6099"), string.Format("{0,10}", clsConfig.getprintmsg("1911")) + string.Format("{0,18}", clsConfig.getprintmsg("1523")))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    // Provider letters restart at 'a' and advance per provider.
                    int providerCount = (int)'a';

                    foreach (var provider in report.providerSales)
                    {
                        var ID = provider.ID;
                        var ProviderName = provider.ProviderName;
                        var OrdersCnt = provider.OrdersCnt;
                        var OrdersAmt = provider.OrdersAmt;

                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content(((Char)providerCount) + ". " + ProviderName, "                         " + cmm.FN_Qty_Display(OrdersCnt, BASQTY.CNT, false), cmm.FN_Qty_Display(OrdersAmt, BASQTY.AMT, false))));
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content(" - " + clsConfig.getprintmsg("6672"), cmm.FN_Qty_Display(provider.PaidCnt, BASQTY.CNT, false), "                         " + cmm.FN_Qty_Display(provider.PaidDelivery, BASQTY.AMT, false))));
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content(" - " + clsConfig.getprintmsg("6854"), cmm.FN_Qty_Display(provider.CreditCnt, BASQTY.CNT, false), "                         " + cmm.FN_Qty_Display(provider.PaidCredit, BASQTY.AMT, false))));
                        m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content(" - " + clsConfig.getprintmsg("6855"), cmm.FN_Qty_Display(provider.DebitCnt, BASQTY.CNT, false), "                         " + cmm.FN_Qty_Display(provider.PaidDebit, BASQTY.AMT, false))));

                        sb.AddLine();
                        ++providerCount;
                    }
                }

                // Labelled as section E here, whereas the cashier report labels the same content
                // H.
                if (chkEHouseAccountSummary)
                {
                    // With every flag on, this is the fifth increment from 'A', so it prints 'E'.
                    ++reportTypeCount;

                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(((Char)reportTypeCount) + ". " + clsConfig.getprintmsg("6002"), "")));
                    m_Content.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Util.Str2Content(clsConfig.getprintmsg("1778"), string.Format("{0,10}", clsConfig.getprintmsg("1911")) + string.Format("{0,18}", clsConfig.getprintmsg("1523")))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("a. " + clsConfig.getprintmsg("1584"), "                         " + cmm.FN_Qty_Display(report.housecashcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.housecash, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("b. " + clsConfig.getprintmsg("5198"), "                         " + cmm.FN_Qty_Display(report.housecardcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.housecard, BASQTY.AMT, false))));
                    m_Content.Add(DocumentPrinter.GetContent("STR", "ALIGNTRIPLE", Util.Str3Content("c. " + clsConfig.getprintmsg("1586"), "                         " + cmm.FN_Qty_Display(report.housecheckcnt, BASQTY.CNT, false), cmm.FN_Qty_Display(report.housecheck, BASQTY.AMT, false))));
                }

                m_Content.Add(DocumentPrinter.GetContent("STR", "LINE2", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                // The print time, taken when the content is built.
                m_Content.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5299") + " : " + DateTime.Now.ToString()));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));
                m_Content.Add(DocumentPrinter.GetContent("STR", "", ""));

                // Prints through R00 or renders a Bitmap, as the other reports do.
                using (var printer = new DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00"))))
                {
                    if (!getReceiptImage)
                    {
                        printer.PrintData(m_Content);
                        return null;
                    }
                    else
                        return printer.GetBitmap(m_Content);
                }
            }
            catch (Exception ex)
            {
                // Logs under the same DailyCashoutReport name as the cashier report, then
                // rethrows.
                clsUtil.L4NLogger.AppendLog("DailyCashoutReport", Log4NetLogger.LogType.Error, ex);
                throw ex;
            }
        }
        #endregion

        #region Settlement
        #region Settle Transactions in POS
        /// <summary>
        /// SettleTransactions
        /// </summary>
        /// <returns>Data return</returns>
        private static int SettleTransactions(Action<string> formCallBack)
        {
            // Runs card batch settlement for the processor picked by field 1 of CF143. It returns
            // 0 on success or after an operator override, and -1 on failure. -100 is returned when
            // the code matches no case, including an empty code. Each processor branch sets the
            // result and, when a callback is present, offers a yes/no prompt that turns a failure
            // into 0.
            int ReturnValue = -100;
            // One CardInfo carries the settings for whichever branch runs.
            CardInfo cardData = new CardInfo();
            // The tender type is set the same way for every branch.
            cardData.m_tenderType = "" + Tender_Type.Credit_Debit;

            // int.Parse("1") is simply field index 1 of CF143.
            string vanCode = clsConfig.codevals("CF143", int.Parse("1"));

            try
            {
                // The wait indicator is shown only under the same condition the finally block
                // checks, so every SHOW_WAIT is paired with a HIDE_WAIT.
                if (vanCode.Trim() != "" && formCallBack != null)
                {
                    formCallBack.Invoke("SHOW_WAIT");
                }

                // VN105 and VN106 succeed at once. Any unlisted code leaves the result at -100.
                switch (vanCode)
                {
                    // This branch fills the card data from CF143 fields 2 to 6 and sends a
                    // "settle" request.
                    case "VN100":
                        ResponseResult result1 = new ResponseResult();
                        // Field 5 is the merchant number, field 3 the user id, field 4 the PIN and
                        // field 2 the address, as assigned below.
                        cardData.MerchantNumber = clsConfig.codevals("CF143", 5);
                        cardData.UserID = clsConfig.codevals("CF143", 3);
                        cardData.PIN = clsConfig.codevals("CF143", 4);
                        cardData.IP = clsConfig.codevals("CF143", 2);
                        cardData.OperationMode = clsConfig.codevals("CF143", 6);
                        cardData.m_tranType = "settle";
                        // The processor call is synchronous, so the wait indicator stays up until
                        // it returns.
                        result1 = new PayPlus.ProcessElavon().ProcessTransaction(cardData);

                        // A non-null ResultTxt means the processor answered. Otherwise the error
                        // fields, or the unknown-error path, decide the outcome.
                        if (result1.ResultTxt != null)
                        {
                            // Success is decided only by this exact text, compared
                            // case-insensitively.
                            if (result1.ResultTxt.ToUpper() == "SCHEDULED FOR SETTLEMENT")
                            {
                                clsUtil.writecreditlog(Environment.NewLine + "[SETTLEMENT SUCCESS : " + cardData.m_tranType + "] - Vancode : " + vanCode + Environment.NewLine +
                                                                    "Result : " + result1.ResultCode + Environment.NewLine +
                                                                    "Result Message : " + result1.ResultTxt + Environment.NewLine +
                                                                    "Transaction ID : " + result1.TransactionID + Environment.NewLine +
                                                                    "Batch Main Count : " + result1.BatchMainCount + Environment.NewLine +
                                                                    "Batch Main Amount : " + result1.BatchMainAmount + Environment.NewLine +
                                                                    "Batch Gift Count : " + result1.GiftCount + Environment.NewLine +
                                                                    "Batch Gift Amount : " + result1.GiftAmount + Environment.NewLine);
                                // Success is logged with the batch counts and amounts before the
                                // result is set.
                                ReturnValue = 0;
                            }
                            else
                            {
                                // With both fields present, the code and text are logged and
                                // shown. Otherwise a generic message is used.
                                if (result1.ResultCode != null && result1.ResultTxt != null)
                                {
                                    clsUtil.writecreditlog(Environment.NewLine + "[BATCH CLOSE ERROR] - Vancode : " + vanCode + Environment.NewLine +
                                        "Result Code : " + result1.ResultCode.ToString() + Environment.NewLine +
                                        "Result Message : " + result1.ResultTxt.ToString());

                                    // Message dialogs appear only when a callback was given, which
                                    // acts as the signal for interactive use.
                                    if (formCallBack != null)
                                    {
                                        Util.ShowMessageDialog("Transaction was not approved. \nResult Code : " + result1.ResultCode.ToString() +
                                            "\nResult Message : " + result1.ResultTxt.ToString());
                                    }
                                }
                                else
                                {
                                    clsUtil.writecreditlog(Environment.NewLine + "Transaction was not approved.");

                                    if (formCallBack != null)
                                    {
                                        Util.ShowMessageDialog("Transaction was not approved.");
                                    }
                                }
                                // Every non-matching ResultTxt counts as failure.
                                ReturnValue = -1;
                            }
                        }
                        else if (result1.ErrorCode != null)
                        {
                            // If ErrorName or ErrorMessage is null, ToString throws, the outer
                            // catch sets -1, and the override prompt is skipped.
                            clsUtil.writecreditlog(Environment.NewLine + "[SETTLEMENT ERROR] - Vancode : " + vanCode + Environment.NewLine +
                                                "Error Code : " + result1.ErrorCode.ToString() + Environment.NewLine +
                                                "Error Name : " + result1.ErrorName.ToString() + Environment.NewLine +
                                                "Error Message : " + result1.ErrorMessage.ToString());

                            if (formCallBack != null)
                            {
                                Util.ShowMessageDialog("Failed to process the transaction. \nError Code : " + result1.ErrorCode.ToString() +
                                                    "\nError Name : " + result1.ErrorName.ToString() +
                                                    "\nError Message : " + result1.ErrorMessage.ToString());
                            }
                            // Processor-reported errors are failures that the operator can
                            // override below.
                            ReturnValue = -1;
                        }
                        else
                        {
                            // Neither ResultTxt nor ErrorCode was set, so this path is treated as
                            // an unknown error.
                            clsUtil.writecreditlog(Environment.NewLine + "[SETTLEMENT ERROR] - Vancode : " + vanCode + Environment.NewLine + "An unknown error occurred on the settlement.");

                            if (formCallBack != null)
                            {
                                Util.ShowMessageDialog("An unknown error occurred on the settlement.");
                            }
                            ReturnValue = -1;
                        }

                        // The override is offered only interactively. Without a callback, failures
                        // stay -1.
                        if (ReturnValue != 0 && formCallBack != null)
                        {
                            // F_BAS_MESSAGE is disposed after the choice is read.
                            using (var box = new F_BAS_MESSAGE("Information", "Settlement failed.\nDo you want to close transactions anyway?\nIf yes, you need to batch out manually.", MsgBtn.GBYesNo))
                            {
                                // OK counts as yes and forces 0. CashierOut then marks SALE_AC as
                                // settled, and the processor batch has to be closed by hand.
                                if (box.ShowDialog() == DialogResult.OK)
                                {
                                    ReturnValue = 0;
                                }
                                else
                                {
                                    ReturnValue = -1;
                                }
                            }
                        }
                        break;
                    // This branch uses CF143 fields 2 to 6 as address, port, signature capture
                    // flag, hardware address and operation mode, and sends a BATCHCLOSE.
                    case "VN101":
                        cardData.IP = clsConfig.codevals("CF143", 2);
                        cardData.Port = clsConfig.codevals("CF143", 3);
                        cardData.CaptureSignature = clsConfig.codevals("CF143", 4);
                        cardData.MacAddress = clsConfig.codevals("CF143", 5);
                        cardData.OperationMode = clsConfig.codevals("CF143", 6);
                        // The transaction type string chooses the batch close operation in the
                        // processor class.
                        cardData.m_tranType = "BATCHCLOSE";
                        // The response object is read synchronously after the call.
                        PayPlus.ResponseResult resultPRCD = new ProcessPrecidia().ProcessTransaction(cardData);

                        // Success requires ResultCode to read "APPROVED", ignoring case. A null
                        // ResultCode throws and reaches the outer catch.
                        if (resultPRCD.ResultCode.ToString().ToUpper() == "APPROVED")
                        {
                            clsUtil.writecreditlog(Environment.NewLine + "[SETTLEMENT SUCCESS : " + cardData.m_tranType + "] - Vancode : " + vanCode + Environment.NewLine +
                                "Result : " + resultPRCD.ResultCode + Environment.NewLine +
                                "Result Message : " + resultPRCD.ResultTxt + Environment.NewLine +
                                "Total Item Count : " + resultPRCD.TotalItemCount + Environment.NewLine +
                                "Total Amount : " + resultPRCD.TotalAmount + Environment.NewLine +
                                "Credit Card Sale Count : " + resultPRCD.CCSaleCount + Environment.NewLine +
                                "Credit Card Sale Amount : " + resultPRCD.CCSaleAmount + Environment.NewLine +
                                "Credit Card Refund Count : " + resultPRCD.CCRefundCount + Environment.NewLine +
                                "Credit Card Refund Amount : " + resultPRCD.CCRefundAmount + Environment.NewLine +
                                "Debit Card Sale Count : " + resultPRCD.DCSaleCount + Environment.NewLine +
                                "Debit Card Sale Amount : " + resultPRCD.DCSaleAmount + Environment.NewLine +
                                "Debit Card Refund Count : " + resultPRCD.DCRefundCount + Environment.NewLine +
                                "Debit Card Refund Amount : " + resultPRCD.DCRefundAmount + Environment.NewLine +
                                "Merchant ID : " + resultPRCD.MerchantID + Environment.NewLine +
                                "Terminal ID : " + resultPRCD.TerminalID + Environment.NewLine);
                            ReturnValue = 0;
                        }
                        else
                        {
                            // The code and text are logged together on failure, and shown only
                            // when a callback is present.
                            clsUtil.writecreditlog(Environment.NewLine + "[SETTLEMENT ERROR] - Vancode : " + vanCode + Environment.NewLine + resultPRCD.ResultCode + " : " + resultPRCD.ResultTxt);

                            if (formCallBack != null)
                            {
                                Util.ShowMessageDialog(resultPRCD.ResultCode + " : \n" + resultPRCD.ResultTxt);
                            }
                            ReturnValue = -1;
                        }

                        // Same override prompt as the other branches.
                        if (ReturnValue != 0 && formCallBack != null)
                        {
                            using (var box = new F_BAS_MESSAGE("Information", "Settlement failed.\nWould you like to close transactions anyway?\nIf yes, you need to batch out manually.", MsgBtn.GBYesNo))
                            {
                                if (box.ShowDialog() == DialogResult.OK)
                                {
                                    ReturnValue = 0;
                                }
                                else
                                {
                                    ReturnValue = -1;
                                }
                            }
                        }
                        break;
                    // The whole VN102 exchange has its own try. An exception here is only logged,
                    // and the override prompt still runs.
                    case "VN102":
                        // An exception before any result is set leaves the starting value -100,
                        // which is returned unless the operator overrides it.
                        try
                        {
                            // Reads address, port, hardware address, signature flag, timeout and
                            // operator id from CF143 fields 2, 6, 3, 4, 7 and 8.
                            string ip = clsConfig.codevals("CF143", 2);
                            string port = clsConfig.codevals("CF143", 6);
                            string macAddr = clsConfig.codevals("CF143", 3);
                            string isEodCapSig = clsConfig.codevals("CF143", 4);
                            string timeoutVal = clsConfig.codevals("CF143", 7);
                            string operatorID = clsConfig.codevals("CF143", 8);

                            // A timeout of "-1" is passed on unchanged. Any other value is treated
                            // as seconds and converted to milliseconds.
                            if (timeoutVal != "-1")
                            {
                                // For example, "30" becomes "30000". A non-numeric value throws
                                // FormatException, caught by the inner catch.
                                timeoutVal = (Convert.ToInt64(timeoutVal) * 1000).ToString();
                            }

                            // Batch mode plus the timestamp and operator reference make up the
                            // request.
                            cardData.m_batchTranType = BatchTranType.Batch;
                            DateTime today = DateTime.Now;
                            string tranDate = today.ToString("yyyyMMddhhmmss");
                            cardData.TranDate = tranDate;
                            cardData.ECRRefNum = operatorID;

                            // Communication settings are set through a static method before the
                            // instance is created and used.
                            ProcessPOSLink.SetCommunication(ip, timeoutVal, port, macAddr, isEodCapSig);
                            ProcessPOSLink posLink = new ProcessPOSLink();

                            // ProcessBatch has to run before SettleCredit, which returns the
                            // outcome of the exchange.
                            posLink.ProcessBatch(cardData);
                            // ProcessTransCode tells whether the exchange itself completed; the
                            // batch result is read separately.
                            ResponseResult result = posLink.SettleCredit();

                            // Only an "OK" exchange goes on to read the batch response. "TimeOut"
                            // and anything else are failures.
                            if (result.ProcessTransCode.ToString() == "OK")
                            {
                                // The batch response carries the host's own result, separate from
                                // the exchange status.
                                ResponseResult resBatch = posLink.GetBatchResponse();
                                if (resBatch != null && resBatch.ResultCode != null)
                                {
                                    // The host result must read "OK". Any other text is shown with
                                    // a fixed note appended.
                                    if (resBatch.ResultTxt.ToString() != "OK")
                                    {
                                        string errMsg = "Result Code : " + resBatch.ResultCode.ToString() + "\r\n" +
                                                        resBatch.ResultTxt.ToString() + "\r\n" +
                                                        "Found No Open Batch File";

                                        if (formCallBack != null)
                                        {
                                            Util.ShowMessageDialog(errMsg);
                                        }

                                        // A host-level failure is reported but not written to the
                                        // credit log on this path.
                                        ReturnValue = -1;
                                    }
                                    else
                                    {
                                        clsUtil.writecreditlog(Environment.NewLine + "[SETTLEMENT SUCCESS] - Vancode : " + vanCode + Environment.NewLine +
                                                                    "ResultCode = " + resBatch.ResultCode + Environment.NewLine +
                                                                    "ResultTxt = " + resBatch.ResultTxt + Environment.NewLine +
                                                                    "CreditCount = " + resBatch.CreditCount + Environment.NewLine +
                                                                    "CreditAmount = " + resBatch.CreditAmount + Environment.NewLine +
                                                                    "DebitCount = " + resBatch.DebitCount + Environment.NewLine +
                                                                    "DebitAmount = " + resBatch.DebitAmount + Environment.NewLine +
                                                                    "EBTCount = " + resBatch.EBTCount + Environment.NewLine +
                                                                    "EBTAmount = " + resBatch.EBTAmount + Environment.NewLine +
                                                                    "GiftCount = " + resBatch.GiftCount + Environment.NewLine +
                                                                    "GiftAmount = " + resBatch.GiftAmount + Environment.NewLine +
                                                                    "LoyaltyCount = " + resBatch.LoyaltyCount + Environment.NewLine +
                                                                    "LoyaltyAmount = " + resBatch.LoyaltyAmount + Environment.NewLine +
                                                                    "CashCount = " + resBatch.CashCount + Environment.NewLine +
                                                                    "CashAmount = " + resBatch.CashAmount + Environment.NewLine +
                                                                    "CHECKCount = " + resBatch.CHECKCount + Environment.NewLine +
                                                                    "CHECKAmount = " + resBatch.CHECKAmount + Environment.NewLine +
                                                                    "Timestamp = " + resBatch.Timestamp + Environment.NewLine +
                                                                    "Terminal ID = " + resBatch.TerminalID + Environment.NewLine +
                                                                    "Merchant ID = " + resBatch.MerchantID + Environment.NewLine +
                                                                    "HostTraceNum = " + resBatch.HostTraceNum + Environment.NewLine +
                                                                    "BatchNum = " + resBatch.BatchNum + Environment.NewLine +
                                                                    "AuthCode = " + resBatch.AuthCode + Environment.NewLine +
                                                                    "HostCode = " + resBatch.HostCode + Environment.NewLine +
                                                                    "HostResponse = " + resBatch.HostResponse + Environment.NewLine +
                                                                    "Message = " + resBatch.HostMessage + Environment.NewLine +
                                                                    "ExtData = " + resBatch.ExtData);
                                        // Success is logged with every batch count and amount
                                        // before the result is set.
                                        ReturnValue = 0;
                                    }
                                }
                                else
                                {
                                    // The response was null or had no ResultCode, so the outcome
                                    // is treated as unknown.
                                    clsUtil.writecreditlog(Environment.NewLine + "[SETTLEMENT ERROR] - Vancode : " + vanCode + Environment.NewLine + "Unknown error: bg.BatchResponse is null.");
                                    if (formCallBack != null)
                                    {
                                        Util.ShowMessageDialog("Unknown error: bg.BatchResponse is null.");
                                    }
                                    ReturnValue = -1;
                                }
                            }
                            else if (result.ProcessTransCode.ToString() == "TimeOut")
                            {
                                // A timeout shows message code 1763 rather than literal text.
                                clsUtil.writecreditlog(Environment.NewLine + "[SETTLEMENT ERROR] - Vancode : " + vanCode + Environment.NewLine + "Timeout");
                                if (formCallBack != null)
                                {
                                    Util.ShowMessageDialog(clsConfig.getmsg("1763"));
                                }
                                ReturnValue = -1;
                            }
                            else
                            {
                                // Any other exchange status is logged and shown with its message.
                                clsUtil.writecreditlog(Environment.NewLine + "[SETTLEMENT ERROR] - Vancode : " + vanCode + Environment.NewLine + "Process Trans Message : " + result.ProcessTransMsg.ToString());
                                if (formCallBack != null)
                                {
                                    Util.ShowMessageDialog("Process Trans Message: " + result.ProcessTransMsg.ToString());
                                }
                                ReturnValue = -1;
                            }

                            // FOCUS is sent after the outcome is handled, so the calling form can
                            // take focus back.
                            if (formCallBack != null)
                            {
                                // FOCUS is sent only on the non-exception path, since an exception
                                // jumps straight to the inner catch.
                                formCallBack.Invoke("FOCUS");
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is only logged, and the result keeps its earlier
                            // value, usually -100.
                            clsUtil.writecreditlog(Environment.NewLine + "[SETTLEMENT]Receive - Vancode : " + vanCode + Environment.NewLine + ex.Message);
                        }

                        // The override prompt runs after the inner try, so it also covers the
                        // exception path.
                        if (ReturnValue != 0 && formCallBack != null)
                        {
                            using (var box = new F_BAS_MESSAGE("Information", "Settlement failed.\nWould you like to close transactions anyway?\nIf yes, you need to batch out manually.", MsgBtn.GBYesNo))
                            {
                                if (box.ShowDialog() == DialogResult.OK)
                                {
                                    ReturnValue = 0;
                                }
                                else
                                {
                                    ReturnValue = -1;
                                }
                            }
                        }
                        break;
                    // This branch first asks for a batch summary, copies its fields into the card
                    // data, and closes the batch only when BatchItemCount is non-empty. Either XML
                    // response is parsed for CmdStatus and TextResponse.
                    case "VN103":
                        // strIps collects up to two host addresses separated by ';'.
                        string strIps = "";
                        string strIp = "";
                        string ip1 = clsConfig.codevals("CF143", 2);
                        string ip2 = clsConfig.codevals("CF143", 3);

                        // Empty address fields are skipped. For example, A and B give "A;B", and
                        // an empty first field with B gives "B".
                        if (!string.IsNullOrEmpty(ip1))
                        {
                            strIps = ip1;
                        }

                        // The separator is added only when both addresses are present.
                        if (!string.IsNullOrEmpty(ip2))
                        {
                            if (!string.IsNullOrEmpty(ip1))
                            {
                                strIps += ";";
                            }
                            strIps += ip2;
                        }
                        // Host list, merchant number, device id, port, terminal name and terminal
                        // id come from CF143 fields 2, 3, 5, 10, 6, 9 and 8.
                        cardData.HostName = strIps;
                        cardData.MerchantNumber = clsConfig.codevals("CF143", 5);
                        cardData.SecureDeviceID = clsConfig.codevals("CF143", 10);
                        cardData.ComPort = clsConfig.codevals("CF143", 6);
                        cardData.TerminalName = clsConfig.codevals("CF143", 9);
                        cardData.TerminalID = clsConfig.codevals("CF143", 8);

                        // The POS id is sent as the reference number and may be replaced later by
                        // the OperatorID from the summary.
                        cardData.ECRRefNum = clsUtil.getposid();
                        // The first request is the summary, not the close.
                        cardData.m_tranType = "BatchSummary";
                        ProcessDatacap proc = new ProcessDatacap();

                        // The response is raw XML text, parsed below.
                        string resultstr = proc.GetBatchSummary(cardData);

                        // The same XmlDocument is reused for the close response.
                        var doc = new XmlDocument();
                        // A null XmlResolver stops the parser from fetching external DTDs or
                        // entities.
                        doc.XmlResolver = null;
                        // Text that is not valid XML throws XmlException, which the outer catch
                        // turns into -1 without the override prompt.
                        doc.LoadXml(resultstr);

                        string ssTxnResult = "";
                        string ssTxnError = "";
                        // When several CmdResponse nodes are present, the last one's status and
                        // text win.
                        foreach (XmlNode item in doc.SelectNodes("/RStream/CmdResponse"))
                        {
                            if (item["CmdStatus"] != null)
                            {
                                ssTxnResult = item["CmdStatus"].InnerText.Trim();
                            }
                            if (item["TextResponse"] != null)
                            {
                                ssTxnError = item["TextResponse"].InnerText.Trim();
                            }
                        }


                        // Only "Success", compared case-sensitively, goes on to the close.
                        if (ssTxnResult == "Success")
                        {
                            clsUtil.writecreditlog(Environment.NewLine +
                                                    "[BATCH SUMMARY] - Vancode : " + vanCode + Environment.NewLine + resultstr);

                            // Each summary field is copied into cardData only when its element
                            // exists. CloseBatch receives these values.
                            foreach (XmlNode item in doc.SelectNodes("/RStream/BatchSummary"))
                            {
                                if (item["OperatorID"] != null)
                                {
                                    //Operator Name
                                    cardData.ECRRefNum = item["OperatorID"].InnerText.Trim();
                                }

                                if (item["BatchNo"] != null)
                                {
                                    cardData.BatchNo = item["BatchNo"].InnerText.Trim();
                                }

                                if (item["BatchItemCount"] != null)
                                {
                                    cardData.BatchItemCount = item["BatchItemCount"].InnerText.Trim();
                                }

                                if (item["NetBatchTotal"] != null)
                                {
                                    cardData.NetBatchTotal = item["NetBatchTotal"].InnerText.Trim();
                                }

                                if (item["CreditPurchaseCount"] != null)
                                {
                                    cardData.CreditPurchaseCount = item["CreditPurchaseCount"].InnerText.Trim();
                                }

                                if (item["CreditPurchaseAmount"] != null)
                                {
                                    cardData.CreditPurchaseAmount = item["CreditPurchaseAmount"].InnerText.Trim();
                                }

                                if (item["CreditReturnCount"] != null)
                                {
                                    cardData.CreditReturnCount = item["CreditReturnCount"].InnerText.Trim();
                                }

                                if (item["CreditReturnAmount"] != null)
                                {
                                    cardData.CreditReturnAmount = item["CreditReturnAmount"].InnerText.Trim();
                                }

                                if (item["DebitPurchaseCount"] != null)
                                {
                                    cardData.DebitPurchaseCount = item["DebitPurchaseCount"].InnerText.Trim();
                                }

                                if (item["DebitPurchaseAmount"] != null)
                                {
                                    cardData.DebitPurchaseAmount = item["DebitPurchaseAmount"].InnerText.Trim();
                                }

                                if (item["DebitReturnCount"] != null)
                                {
                                    cardData.DebitReturnCount = item["DebitReturnCount"].InnerText.Trim();
                                }

                                if (item["DebitReturnAmount"] != null)
                                {
                                    cardData.DebitReturnAmount = item["DebitReturnAmount"].InnerText.Trim();
                                }
                            }
                            // Switches the request type before the close call.
                            cardData.m_tranType = "BatchClose";

                            // An empty BatchItemCount means no summary field for it arrived, and
                            // is treated as "no transactions".
                            if (!string.IsNullOrEmpty(cardData.BatchItemCount))
                            {
                                // The close is sent with the summary fields filled above.
                                string resultstr2 = proc.CloseBatch(cardData);
                                doc.LoadXml(resultstr2);

                                // The status variables are overwritten by the close response, with
                                // the last node winning.
                                foreach (XmlNode item in doc.SelectNodes("/RStream/CmdResponse"))
                                {
                                    if (item["CmdStatus"] != null)
                                    {
                                        ssTxnResult = item["CmdStatus"].InnerText.Trim();
                                    }
                                    if (item["TextResponse"] != null)
                                    {
                                        ssTxnError = item["TextResponse"].InnerText.Trim();
                                    }
                                }


                                // "Success" on the close means settlement succeeded.
                                if (ssTxnResult == "Success")
                                {
                                    clsUtil.writecreditlog(Environment.NewLine +
                                        "[CLOSED BATCH] - Vancode : " + vanCode + Environment.NewLine + resultstr2);
                                    ReturnValue = 0;
                                }
                                else
                                {
                                    clsUtil.writecreditlog(Environment.NewLine +
                                    "[SETTLEMENT ERROR] - Vancode : " + vanCode + Environment.NewLine + resultstr2);
                                    // This message box appears even without a callback, unlike the
                                    // other dialogs.
                                    using (F_BAS_MESSAGE box = new F_BAS_MESSAGE(clsConfig.getmsg("1309"), "The settlement wasn't succeeded. Please try again."))
                                    {
                                        box.ShowDialog();
                                    }
                                    ReturnValue = -1;
                                }
                            }
                            else
                            {
                                // No items to close counts as failure, so the override prompt
                                // decides whether to go on.
                                clsUtil.writecreditlog(Environment.NewLine +
                                "[SETTLEMENT ERROR] - Vancode : " + vanCode + Environment.NewLine + "There are no transactions for the settlement.");
                                using (F_BAS_MESSAGE box = new F_BAS_MESSAGE(clsConfig.getmsg("1309"), "There are no transactions for the settlement."))
                                {
                                    box.ShowDialog();
                                }
                                ReturnValue = -1;
                            }
                        }
                        else
                        {
                            // A summary that did not report "Success" is logged without a dialog,
                            // apart from the override prompt below.
                            clsUtil.writecreditlog(Environment.NewLine +
                                "[SETTLEMENT ERROR] - Vancode : " + vanCode + Environment.NewLine + "Status Code : " + ssTxnResult + Environment.NewLine + "Error Message : " + ssTxnError);
                            ReturnValue = -1;
                        }

                        // The override applies to every VN103 failure path.
                        if (ReturnValue != 0 && formCallBack != null)
                        {
                            using (var box = new F_BAS_MESSAGE("Information", "Settlement failed.\nWould you like to close transactions anyway?\nIf yes, you need to batch out manually.", MsgBtn.GBYesNo))
                            {
                                if (box.ShowDialog() == DialogResult.OK)
                                {
                                    ReturnValue = 0;
                                }
                                else
                                {
                                    ReturnValue = -1;
                                }
                            }
                        }
                        break;
                    // This branch sends a SETTLEMENT request with merchant name, site id and
                    // number from CF143 fields 2, 5 and 4.
                    case "VN104":
                        cardData.m_tranType = "SETTLEMENT";
                        cardData.MerchantName = clsConfig.codevals("CF143", 2);
                        cardData.MerchantSiteID = clsConfig.codevals("CF143", 5);
                        cardData.MerchantNumber = clsConfig.codevals("CF143", 4);

                        // The call is synchronous, and the response is read right after.
                        var cardResponseResult = new ProcessMerchantWarehouse().ProcessTransaction(cardData);

                        // Success requires ResultCode to read "SUCCESS", ignoring case. A null
                        // code throws and reaches the outer catch.
                        if (cardResponseResult.ResultCode.ToUpper() == "SUCCESS")
                        {
                            clsUtil.writecreditlog(Environment.NewLine +
                                "[SETTLEMENT SUCCESS] - Vancode : " + vanCode + Environment.NewLine +
                                "Authorization Code = " + cardResponseResult.AuthCode + Environment.NewLine +
                                "Batch Amount = " + cardResponseResult.ApprovedAmount + Environment.NewLine +
                                "Batch Status = " + cardResponseResult.ResultCode + Environment.NewLine +
                                "Error Message = " + cardResponseResult.ErrorMessage + Environment.NewLine +
                                "Extra Data = " + cardResponseResult.ExtraData + Environment.NewLine +
                                "Token = " + cardResponseResult.RefNum + Environment.NewLine +
                                "Transaction Count = " + cardResponseResult.BatchNum + Environment.NewLine +
                                "Transaction Date = " + cardResponseResult.Timestamp + Environment.NewLine);
                            ReturnValue = 0;
                        }
                        else
                        {
                            clsUtil.writecreditlog(Environment.NewLine +
                                "[SETTLEMENT ERROR] - Vancode : " + vanCode + Environment.NewLine + "Result Code : " + cardResponseResult.ResultCode.ToString() + Environment.NewLine + "Error Message : " + cardResponseResult.ErrorMessage.ToString());

                            // The message is built from the code and the error text. A null
                            // ErrorMessage throws and reaches the outer catch.
                            var Msg = "Result Code : " + cardResponseResult.ResultCode.ToString() + "\r\n" +
                                        cardResponseResult.ErrorMessage.ToString();

                            // This failure dialog is shown even without a callback.
                            using (F_BAS_MESSAGE box = new F_BAS_MESSAGE(clsConfig.getmsg("1309"), Msg))
                            {
                                box.ShowDialog();
                            }

                            ReturnValue = -1;
                        }
                        // Same override prompt as the other branches.
                        if (ReturnValue != 0 && formCallBack != null)
                        {
                            using (var box = new F_BAS_MESSAGE("Information", "Settlement failed.\nWould you like to close transactions anyway?\nIf yes, you need to batch out manually.", MsgBtn.GBYesNo))
                            {
                                if (box.ShowDialog() == DialogResult.OK)
                                {
                                    ReturnValue = 0;
                                }
                                else
                                {
                                    ReturnValue = -1;
                                }
                            }
                        }
                        break;
                    // VN105 reports success without contacting any processor.
                    case "VN105":
                        ReturnValue = 0;
                        break;

                    // VN106 likewise returns 0 at once.
                    case "VN106":
                        ReturnValue = 0;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes a branch ends here as -1. The branch's override
                // prompt is skipped.
                clsUtil.writecreditlog(Environment.NewLine + "[SETTLEMENT ERROR] - Vancode : " + vanCode + Environment.NewLine + ex.Message);
                ReturnValue = -1;
            }
            finally
            {
                // Hides the wait indicator on every exit path, under the same condition used to
                // show it.
                if (vanCode.Trim() != "" && formCallBack != null)
                {
                    formCallBack.Invoke("HIDE_WAIT");
                }
            }
            // Callers read 0 as settled, -1 as failed, and -100 as no matching processor code.
            return ReturnValue;
        }
        #endregion
        #endregion

        /// <summary>
        /// Collects every close-out figure for one session into a CashierOutReport_N. It adds
        /// eleven tables to ds in a fixed order: amount type detail, sales category, other
        /// activity, partial pay, estimated balance, item list, cash payment, in/out amounts, gift
        /// card, collections, house account. Later code, including PrintCashierOut's Tables[5],
        /// reads them by position, so the add order must not change.
        /// </summary>
        public static CashierOutReport_N MakeReportsData(string hdate_from, string hno, int pos_id, string cashbox, out DataSet ds)
        {
            // ds is created here and handed out, and the item list printer reads it.
            ds = new DataSet();
            CashierOutReport_N report = new CashierOutReport_N();

            // Table 0 holds the per-tender amounts and counts, including the pre_ and charity
            // columns.
            ds.Tables.Add(ReportsRepository.REP_SALES_AMOUNT_TYPE_DETAIL(hdate_from, hno, pos_id, cashbox));
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Each row overwrites the fields, so with several rows the last one wins; they are
                // not summed.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    report.salecash = clsUtil.str2float(row["CASHAMT"].ToString());
                    report.salecashcnt = clsUtil.str2float(row["CASHCNT"].ToString());
                    report.salecard = clsUtil.str2float(row["CARDAMT"].ToString());
                    report.salecardcnt = clsUtil.str2float(row["CARDCNT"].ToString());
                    report.salecheck = clsUtil.str2float(row["CHECKAMT"].ToString());
                    report.salecheckcnt = clsUtil.str2float(row["CHECKCNT"].ToString());
                    // For example, cash 100, card 200 and check 50 give an abctotal of 350.
                    report.abctotal = report.salecash + report.salecard + report.salecheck;
                    report.salegift = clsUtil.str2float(row["GIFTAMT"].ToString());
                    report.salegiftcnt = clsUtil.str2float(row["GIFTCNT"].ToString());
                    report.salehouse = clsUtil.str2float(row["HOUSEACCOUNTAMT"].ToString());
                    report.salehousecnt = clsUtil.str2float(row["HOUSEACCOUNTCNT"].ToString());
                    report.salepoint = clsUtil.str2float(row["POINTAMT"].ToString());
                    report.salepointcnt = clsUtil.str2float(row["POINTCNT"].ToString());
                    report.saleother = clsUtil.str2float(row["OTHERAMT"].ToString());
                    report.saleothercnt = clsUtil.str2float(row["OTHERCNT"].ToString());

                    report.pre_salecash = clsUtil.str2float(row["PRE_CASHAMT"].ToString());
                    report.pre_salecashcnt = clsUtil.str2float(row["PRE_CASHCNT"].ToString());
                    report.pre_salecard = clsUtil.str2float(row["PRE_CARDAMT"].ToString());
                    report.pre_salecardcnt = clsUtil.str2float(row["PRE_CARDCNT"].ToString());
                    report.pre_salecheck = clsUtil.str2float(row["PRE_CHECKAMT"].ToString());
                    report.pre_salecheckcnt = clsUtil.str2float(row["PRE_CHECKCNT"].ToString());
                    report.pre_abctotal = report.salecash + report.salecard + report.salecheck;
                    report.pre_salegift = clsUtil.str2float(row["PRE_GIFTAMT"].ToString());
                    report.pre_salegiftcnt = clsUtil.str2float(row["PRE_GIFTCNT"].ToString());
                    report.pre_salehouse = clsUtil.str2float(row["PRE_HOUSEACCOUNTAMT"].ToString());
                    report.pre_salehousecnt = clsUtil.str2float(row["PRE_HOUSEACCOUNTCNT"].ToString());
                    report.pre_salepoint = clsUtil.str2float(row["PRE_POINTAMT"].ToString());
                    report.pre_salepointcnt = clsUtil.str2float(row["PRE_POINTCNT"].ToString());
                    report.pre_saleother = clsUtil.str2float(row["PRE_OTHERAMT"].ToString());
                    report.pre_saleothercnt = clsUtil.str2float(row["PRE_OTHERCNT"].ToString());

                    // The charity amounts come from the same row as the tender figures.
                    report.CharityAmt = clsUtil.str2float(row["CharityAmt"].ToString());
                    report.Pre_CharityAmt = clsUtil.str2float(row["PreCharityAmt"].ToString());
                }
            }

            // Table 1 holds item totals, taxes, discounts, charges and tips. The last row wins.
            ds.Tables.Add(ReportsRepository.REP_SALESTOTAL_CATEGORY(hdate_from, hno, pos_id, cashbox));
            if (ds.Tables[1].Rows.Count > 0)
            {
                foreach (DataRow row in ds.Tables[1].Rows)
                {
                    // itemTotal and the tax and charge fields feed SalesTotal further down.
                    report.itemTotal = clsUtil.str2float(row["TOTAMT"].ToString());
                    report.tax1 = clsUtil.str2float(row["TAX1"].ToString());
                    report.tax2 = clsUtil.str2float(row["TAX2"].ToString());
                    report.tax3 = clsUtil.str2float(row["TAX3"].ToString());
                    report.discount = clsUtil.str2float(row["DC_AMT"].ToString());
                    report.itemDC = clsUtil.str2float(row["SALEDC_AMT"].ToString());
                    report.surcharge = clsUtil.str2float(row["SURCHARGE"].ToString());
                    report.delcharge = clsUtil.str2float(row["DEL_CHARGE"].ToString());
                    report.tip = clsUtil.str2float(row["TIP_AMT"].ToString());
                    report.tip_adj = clsUtil.str2float(row["TIP_ADJ"].ToString());
                }
            }

            // Table 2 holds other-activity totals, keyed by the PAY_TYPE text.
            ds.Tables.Add(ReportsRepository.REP_SUMMARY_OTHER_ACTIVITY(hdate_from, hno, pos_id, cashbox));
            if (ds.Tables[2].Rows.Count > 0)
            {
                foreach (DataRow row in ds.Tables[2].Rows)
                {
                    // Only the four listed texts are read. Any other PAY_TYPE is ignored, and a
                    // repeated one overwrites the earlier value.
                    switch (row["PAY_TYPE"].ToString())
                    {
                        case "PAY-IN-N-OUT":
                            report.tpaidtotal = clsUtil.str2float(row["TAMT"].ToString());
                            break;
                        case "Refund":
                            report.trefundtotal = clsUtil.str2float(row["TAMT"].ToString());
                            break;
                        case "Void":
                            report.tvoidtotal = clsUtil.str2float(row["TAMT"].ToString());
                            break;
                        case "House Account":
                            report.thousetotal = clsUtil.str2float(row["TAMT"].ToString());
                            break;
                    }
                }
            }

            // Table 3 holds pending partial-pay figures. The last row wins.
            ds.Tables.Add(ReportsRepository.SPC_PARTIALPAY(hdate_from, hno, pos_id, cashbox));
            if (ds.Tables[3].Rows.Count > 0)
            {
                foreach (DataRow row in ds.Tables[3].Rows)
                {
                    report.pending = clsUtil.str2float(row["PENDINGAMT"].ToString());
                    report.pendingcnt = clsUtil.str2float(row["PENDINGCNT"].ToString());
                }
            }

            // Tables 4 and 5 are added without being read here. Table 5 must stay at that position
            // for the item list.
            ds.Tables.Add(ReportsRepository.REP_ESTIMATED_BALANCE_DETAIL(hdate_from, hno, pos_id, cashbox));
            // The item list table becomes Tables[5].
            ds.Tables.Add(ReportsRepository.REP_CASHOUTITEMLIST(hdate_from, hno, pos_id, cashbox));

            // Stored in lowercase cashinamt, which the reports print and CashRegister uses.
            report.cashinamt = Convert.ToDouble(ReportsRepository.F_BEGINNING_BALANCE(hdate_from, hno, cashbox));
            report.CashTotal = Convert.ToDouble(ReportsRepository.F_CASH_TOTAL(hdate_from, hno, pos_id, cashbox));

            // Table 6 holds cash movements, split by cash_type.
            ds.Tables.Add(ReportsRepository.SPC_CASH_PAYMENT(hdate_from, hno, pos_id, cashbox));
            if (ds.Tables[6].Rows.Count > 0)
            {
                foreach (DataRow row in ds.Tables[6].Rows)
                {
                    // cash_type "1" fills CashPayIn, and every other value fills CashPayOut.
                    if (row["cash_type"].ToString() == "1")
                        report.CashPayIn = clsUtil.str2float(row["TAMT"].ToString());
                    else
                        report.CashPayOut = clsUtil.str2float(row["TAMT"].ToString());
                }
            }

            // Table 7 holds the stored opening and closing amounts.
            ds.Tables.Add(ReportsRepository.SPC_CASHIER_INOUT_AMOUNT(hdate_from, hno, pos_id, cashbox));
            if (ds.Tables[7].Rows.Count > 0)
            {
                foreach (DataRow row in ds.Tables[7].Rows)
                {
                    // CashInAmt differs from cashinamt only by letter case. This one comes from
                    // CASHERINAMT and is not used by CashRegister.
                    report.CashInAmt = clsUtil.str2float(row["CASHERINAMT"].ToString());
                    report.CashOutAmt = clsUtil.str2float(row["CASHEROUTAMT"].ToString());
                }
            }

            // Table 8 holds gift card activation and recharge counts and amounts. The last row
            // wins.
            ds.Tables.Add(ReportsRepository.SPC_GIFTCARD(hdate_from, hno, pos_id, cashbox));
            if (ds.Tables[8].Rows.Count > 0)
            {
                foreach (DataRow row in ds.Tables[8].Rows)
                {
                    report.giftActcnt = clsUtil.str2float(row["ACT_CNT"].ToString());
                    report.giftAct = clsUtil.str2float(row["ACT_AMT"].ToString());
                    report.giftAddcnt = clsUtil.str2float(row["RECH_CNT"].ToString());
                    report.giftAdd = clsUtil.str2float(row["RECH_AMT"].ToString());
                }
            }

            // Table 9 is read from its first row only.
            ds.Tables.Add(ReportsRepository.TotalCashCollectionsRep(hdate_from, hno, pos_id, cashbox));
            if (ds.Tables[9].Rows.Count > 0)
            {
                // The collection total adds into CashRegister below.
                report.CashCollections = clsUtil.str2float(ds.Tables[9].Rows[0]["TotalCash"].ToString());
            }

            // Table 10 holds house account payments, one row per PayCode.
            ds.Tables.Add(ReportsRepository.HouseAccountDetails(hdate_from, hno, pos_id, cashbox));
            if (ds.Tables[10].Rows.Count > 0)
            {
                // The rows are queried by PayCode rather than by position.
                var houseRows = ds.Tables[10].Rows.Cast<DataRow>();
                // SingleOrDefault throws InvalidOperationException if a PayCode appears twice, and
                // passes null to str2float when it is absent.
                report.housecashcnt = clsUtil.str2float(houseRows.Where(m => m["PayCode"].ToString() == "PY100").Select(m => m["PayCount"].ToString()).SingleOrDefault());
                report.housecash = clsUtil.str2float(houseRows.Where(m => m["PayCode"].ToString() == "PY100").Select(m => m["Total"].ToString()).SingleOrDefault());
                report.housecardcnt = clsUtil.str2float(houseRows.Where(m => m["PayCode"].ToString() == "PY101").Select(m => m["PayCount"].ToString()).SingleOrDefault());
                report.housecard = clsUtil.str2float(houseRows.Where(m => m["PayCode"].ToString() == "PY101").Select(m => m["Total"].ToString()).SingleOrDefault());
                report.housecheckcnt = clsUtil.str2float(houseRows.Where(m => m["PayCode"].ToString() == "PY102").Select(m => m["PayCount"].ToString()).SingleOrDefault());
                report.housecheck = clsUtil.str2float(houseRows.Where(m => m["PayCode"].ToString() == "PY102").Select(m => m["Total"].ToString()).SingleOrDefault());
            }

            // Four calls to the same total: unfiltered, on-delivery, paid by credit card, and paid
            // by debit card.
            report.ServiceTotal = ReportsRepository.ServiceProviderTotal(hdate_from, hno, pos_id, cashbox);
            // The on-delivery total passes a null card type.
            report.SproviderPaidOnDeliveryTotal = ReportsRepository.ServiceProviderTotal(hdate_from, hno, pos_id, cashbox, PayStatusEnum.OnDelivery, null);
            report.SproviderPaidCreditTotal = ReportsRepository.ServiceProviderTotal(hdate_from, hno, pos_id, cashbox, PayStatusEnum.Paid, PayCardType.Credit);
            report.SproviderPaidDebitTotal = ReportsRepository.ServiceProviderTotal(hdate_from, hno, pos_id, cashbox, PayStatusEnum.Paid, PayCardType.Debit);
            report.providerSales = ReportsRepository.ServiceProviderSalesDetail(hdate_from, hno, pos_id, cashbox);

            // For example, item 100, taxes 8, 0 and 0, discount 5, surcharge 2 and delivery charge
            // 3 give 108.
            report.SalesTotal = report.itemTotal + report.tax1 + report.tax2 + report.tax3 - report.discount + report.surcharge + report.delcharge;
            // The in and out times are strings from CASHIER_BANK, printed as they are.
            report.CashierIn = ReportsRepository.F_CASHIERBANK_CASHIERIN(hdate_from, hno, cashbox);
            report.CashierOut = ReportsRepository.F_CASHIERBANK_CASHIEROUT(hdate_from, hno, cashbox);
            report.ComplimentaryCount = ReportsRepository.ComplimentaryCount(hdate_from, hno, pos_id, cashbox);

            // saletotal adds all seven tender amounts, house account included.
            report.saletotal = report.salecash + report.salecard + report.salecheck + report.salegift + report.salepoint + report.saleother + report.salehouse;
            // pre_saletotal adds six pre_ tenders, without pre_salehouse.
            report.pre_saletotal = report.pre_salecash + report.pre_salecard + report.pre_salecheck + report.pre_salegift + report.pre_saleother + report.pre_salepoint;
            // etotal is cash plus card plus check.
            report.etotal = report.salecash + report.salecard + report.salecheck;

            // An empty cash box sums delivery shorts for the whole HDATE and HNO, across all
            // boxes.
            if (string.IsNullOrEmpty(cashbox))
                report.CashDelShort = double.Parse(clsDBProcess.DBSelect(string.Format("select isnull(sum(AMOUNT), 0) FROM DEL_SHORT_H where HDATE='{0}' AND HNO='{1}' ", hdate_from, hno)));
            else
                report.CashDelShort = double.Parse(clsDBProcess.DBSelect(string.Format("select isnull(sum(AMOUNT), 0) FROM DEL_SHORT_H where HDATE='{0}' AND HNO='{1}' and CASHBOX='{2}' ", hdate_from, hno, cashbox)));

            // Foreign details must be loaded before the conversion below, which reads them.
            report.ForeignCashDetails = ReportsRepository.CashierOutForeignCurrencies(hdate_from, hno, cashbox);
            // Negated once after loading, as in CashierOut. For example, shorts of 20 become -20.
            report.CashDelShort = report.CashDelShort * -1;

            // Sums Cash divided by the rate stored in BAS_D.FILED1, matching the currency by
            // BASH_CODE and BASD_CODE concatenated. SUM skips NULL Cash values, and ISNULL turns
            // an empty result into 0.
            double foreignCashUnitTotal = clsUtil.str2float(clsDBProcess.DBSelect(string.Format("SELECT ISNULL(SUM(FC.Cash/CONVERT(float,B.FILED1)),0) FROM CASHIER_FOREIGNCASHUNIT FC LEFT JOIN BAS_D B ON B.BASH_CODE+CONVERT(VARCHAR,B.BASD_CODE)=FC.Currency WHERE HDATE='{0}' AND HNO='{1}' AND CASHBOX='{2}'", hdate_from, hno, cashbox)));
            // Each detail's CashOut is converted by its ConvRate, and the unit-table total is
            // added.
            double foreignCashTotal = report.ForeignCashDetails.Sum(m => m.CashOut / m.currency.ConvRate) + foreignCashUnitTotal;
            // Adds to the CashOutAmt read from Table 7, so the closing amount now includes
            // converted foreign cash.
            report.CashOutAmt += foreignCashTotal;

            // For example, opening 200, cash sales 500, pay-in 50, pay-out 30, charity 10,
            // collections 0 and short -20 give 710.
            report.CashRegister = report.cashinamt + report.CashTotal + report.CashPayIn - report.CashPayOut + report.CharityAmt + report.CashCollections + report.CashDelShort;
            // With a closing amount of 700, that example gives a difference of -10.
            report.CashDifAmt = report.CashOutAmt - report.CashRegister;

            // The report and the out parameter ds are both filled when this returns.
            return report;
        }
    }
}
