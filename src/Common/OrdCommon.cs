/*
 * Builds receipt-printer command lists for order bills, waiting-number slips and delivery-address
 * slips, and drains a queue of print jobs on a timer. A command list is an ArrayList that mixes
 * plain text lines with "PRTF(...)" directives, starting with a header word such as "CHECK" or
 * "ORDER". The timer handler prints one queued job per tick and, every 30th tick, calls Printout
 * on the result of MakeHoldKitchenBill. MakeOrderBill loads a check's header, lines, modifiers,
 * payments, delivery and tax data in one batch, fills a TABLEINFO and passes both to
 * DirectPrint_OrderBill, which prints the bill or returns it as an image. BillToEmail renders a
 * receipt list to a bitmap on a background worker, wraps it in a temporary PDF, emails it and then
 * deletes the file.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;

using ZENMETOR.Util;
using CALDEFEN;
using System.Collections.Generic;
using PrintXP.POSPrinter;
using System.ComponentModel;
using Printer = PrintXP.POSPrinter.POSPrinter;
using POPsAPI.Senders;

namespace POPsAPI.Common {
    public partial class OrdCommon {
        public POSForm MyForm;

        private const string SURCHARGE_MANUAL_PRICE = "T1000";

        public OrderFormState orderformstate = OrderFormState.CLOSED;
        /// <summary>
        /// Separator printed between receipt sections in every slip built here.
        /// </summary>
        private string line = "------------------------------------------";
        /// <summary>
        /// Column width handed to aligndouble, so the label and the check number land at opposite
        /// ends of one receipt line.
        /// </summary>
        private int PRTMAXWITH = 42;

        /// <summary>
        /// Fires every 1600 ms once init enables it. Each tick handles at most one queued job, so a
        /// backlog of n jobs takes at least n × 1.6 s to clear.
        /// </summary>
        System.Timers.Timer prttimer = new System.Timers.Timer(1600);
        /// <summary>
        /// FIFO queue of pending print jobs. Only SortedList and ArrayList entries are printed, but
        /// the head entry is removed whatever its type, so an entry of any other type is dropped
        /// silently.
        /// </summary>
        private ArrayList m_prtal = new ArrayList();

        // prtTF : 프린터, 디스플레이 동시출력시 상단타이틀을 다르게 하기위한 플래그
        public string prtTF = "";
        /// <summary>
        /// Holds the table info set through settinfo. MakeOrderBill copies only its pager number
        /// and pager label onto the bill, so those stay at their default values until settinfo is
        /// called.
        /// </summary>
        POPs.TABLEINFO m_tinfo;

        //order list print count
        int icnt = 0;

        private int Reloaded;
        private Printer wcdpout;

        /// <summary>
        /// Read by convprocess to decide whether "TAKEOUT" converts back to "E" or to "T".
        /// </summary>
        public string m_takeProcess;
        public string customerCode = "";
        public string customerName = "";
        public string customerPoint = "";

        // 결제금액에 대한 세금을 따로 구하기위해
        public double sTax;

        //카트 결제 여부
        public bool boolTerminal;

        /// <summary>
        /// Leaves m_takeProcess null, so convprocess turns "TAKEOUT" into "T" for instances built
        /// this way.
        /// </summary>
        public OrdCommon() {
        }

        /// <summary>
        /// Every argument after the first two is optional. The customer fields default to empty
        /// strings, and the terminal flag defaults to false.
        /// </summary>
        public OrdCommon(string takeProcess, double sumTax, bool paidByTerminal = false, string customerCode="", string customerName = "", string customerPoint = "") {
            this.customerPoint = customerPoint;
            m_takeProcess = takeProcess;
            this.sTax = sumTax;
            this.boolTerminal = paidByTerminal;
            this.customerCode = customerCode;
            this.customerName = customerName;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null is returned as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value) {
            return value == null ? null : value.Replace("'", "''");
        }

        public void settinfo(POPs.TABLEINFO _tinfo) {
            m_tinfo = _tinfo;
        }

        public POPs.TABLEINFO gettinfo() {
            return m_tinfo;
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription, however many times
        /// init runs. Without the removal, each call would add another handler, and every tick
        /// would print the same head job more than once.
        /// </summary>
        public void init() {
            prttimer.Elapsed -= new System.Timers.ElapsedEventHandler(prttimer_Elapsed);
            prttimer.Elapsed += new System.Timers.ElapsedEventHandler(prttimer_Elapsed);

            //PRINT TIME ELAPSED...
            prttimer.Enabled = true;
        }

        /// <summary>
        /// The timer is disabled first so a slow print cannot overlap the next tick. It is
        /// re-enabled both at the end and in the catch block so one failure does not stop the loop.
        /// If printing throws before RemoveAt, the job stays at the head of the queue and is tried
        /// again on the next tick.
        /// </summary>
        private void prttimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            try {
                prttimer.Enabled = false;
                icnt++;
                // Every 30th tick the counter resets and a hold kitchen bill is printed before the
                // queued job is handled.
                if (icnt == 30) {
                    icnt = 0;
                    Printout(MakeHoldKitchenBill());
                }

                if (m_prtal.Count > 0) {
                    // The exact runtime type is compared, so subclasses of SortedList or ArrayList
                    // fall through unprinted. Both branches print with the configured language.
                    if (m_prtal[0].GetType() == typeof(SortedList)) {
                        PrintoutInternal((SortedList)m_prtal[0], ZENMETOR.Util.clsConfig.CFLang);
                    }
                    else if (m_prtal[0].GetType() == typeof(ArrayList)) {
                        PrintoutInternal((ArrayList)m_prtal[0], ZENMETOR.Util.clsConfig.CFLang);
                    }

                    // Runs after either branch or neither, so the head entry leaves the queue once
                    // handling completes without an exception.
                    m_prtal.RemoveAt(0);
                }

                prttimer.Enabled = true;
            }
            catch (Exception _ex) {
                ZENMETOR.Util.clsUtil.L4NLogger.AppendLog("Hold Print Timer Error", Log4NetLogger.LogType.Error, _ex);
                prttimer.Enabled = true;
            }
        }

        /// <summary>
        /// Start and Stop set the same Enabled flag that the tick handler toggles.
        /// </summary>
        public void setPrintTimer(bool _use) {
            if (_use)
                prttimer.Start();
            else
                prttimer.Stop();
        }

        //waitting number print
        public void Print_WaitNo(string hdate, string hno, DataTable dt, ArrayList _al) {
            // Counts pending waiting entries of type 1 for the given date. One is subtracted
            // before printing, so 5 matching rows print "Current waiting : 4". The result is
            // parsed with Convert.ToInt32, so a non-numeric result throws to the caller.
            string stroutput = string.Format("SELECT COUNT(*) FROM RESERVATION WHERE RESERVATION_TYPE = 1 AND HDATE = '{0}' AND STATE = 0", EscapeSqlLiteral(hdate));
            string strCnt = Convert.ToString(Convert.ToInt32(clsDBProcess.DBSelect(new System.Text.StringBuilder(stroutput).ToString(), true)) - 1);

            // Appends to the caller's list without clearing it, unlike MakeDeliveryAddress, so any
            // earlier content is printed ahead of this slip.
            _al.Add("CHECK");
            _al.Add("PRTF(@)");
            // The logo image line is added only when this configuration value is "1".
            if (clsConfig.codevals("CF123", 1) == "1") {
                _al.Add("PRTF(ALIGN,C)");
                _al.Add("PRTF(IMAGE, 0)");
            }
            _al.Add("PRTF(BOLD1,1)");
            _al.Add("PRTF(ALIGN,C)");
            _al.Add("PRTF(FONT,5)");
            _al.Add(ZENMETOR.Util.clsConfig.getmsg("1446"));
            _al.Add("");
            // Only row 0 of dt is read. An empty table throws here, and the exception is not
            // caught in this method.
            _al.Add(dt.Rows[0]["WAITNO"].ToString());
            _al.Add("PRTF(FONT,1)");
            _al.Add("");
            _al.Add(dt.Rows[0]["REG_DATE"].ToString());
            _al.Add("");
            _al.Add("PRTF(ALIGN,C)");
            _al.Add("PRTF(BOLD1,1)");
            _al.Add("PRTF(FONT,2)");
            _al.Add("Current waiting : " + strCnt);
            _al.Add("PRTF(BOLD1,0)");
            _al.Add("PRTF(FONT,0)");
            _al.Add("PRTF(ALIGN,L)");
            _al.Add(line);
            _al.Add("PRTF(ALIGN,L)");
            // The footer text comes from configuration and is printed below the separator, just
            // before the paper is fed and cut.
            _al.Add(ZENMETOR.Util.clsConfig.codevals("CF123", 20));
            _al.Add("PRTF(LINEFEED,5)");
            _al.Add("PRTF(CUT,F)");
        }

        /// <summary>
        /// Builds a delivery slip for one check from the ORDER_DEL, CUSTOMER_ADDRESS and CUSTOMER
        /// tables. If the query fails or finds no row, alres is left exactly as passed in.
        /// Exceptions are logged, not thrown.
        /// </summary>
        public void MakeDeliveryAddress(string strSaleDate, string strCheckNum, ArrayList alres) {
            string stroutput = ""; string sresult = "";
            stroutput = "110";
            clsConfig.getformat(stroutput, ref sresult);

            try {
                StringBuilder strbQuery = new StringBuilder();
                strbQuery.AppendLine("SELECT OD.CHECK_NO");
                strbQuery.AppendLine("    , CA.Address,CA.City, CA.State, CA.Zip, CA.Street");
                strbQuery.AppendLine("	, ISNULL(CU.PHONE, CU.MOBILE) AS CUSTOMERPHONE");
                strbQuery.AppendLine("	, dbo.F_GETCUSTOMERNAME(CU.CUSTOMER_CODE) AS NAME");
                strbQuery.AppendLine("	, OD.DEL_MEMO");
                strbQuery.AppendLine("FROM ORDER_DEL OD");
                strbQuery.AppendLine("INNER JOIN CUSTOMER_ADDRESS CA");
                strbQuery.AppendLine("ON OD.ADDRESS_CODE = CA.ADDRESS_CODE");
                strbQuery.AppendLine("INNER JOIN CUSTOMER CU ");
                strbQuery.AppendLine("ON CU.CUSTOMER_CODE = CA.CUSTOMER_CODE");
                // The sale date and check number go into the query as quoted literals after their
                // quotes are doubled.
                strbQuery.AppendLine("WHERE OD.SALEDATE = '" + EscapeSqlLiteral(strSaleDate) + "'");
                strbQuery.AppendLine("AND OD.CHECK_NO = '" + EscapeSqlLiteral(strCheckNum) + "'");

                DataTable dtAddr = new DataTable();

                // DBSelect signals success with 0 and fills dtAddr. Any other value is logged as
                // an error and nothing is added to the list.
                if (clsDBProcess.DBSelect(strbQuery.ToString(), dtAddr, true, true) != 0) {
                    // Inner joins mean a check with no address row or no customer row returns
                    // nothing here, and the method exits before building the slip.
                    clsUtil.writeerrlog("Error"); } else { if (dtAddr.Rows.Count == 0) { return; }
                    string address = dtAddr.Rows[0]["Address"].ToString();
                    string zip = dtAddr.Rows[0]["Zip"].ToString();
                    string city = dtAddr.Rows[0]["City"].ToString();
                    string state = dtAddr.Rows[0]["State"].ToString();
                    string phone = dtAddr.Rows[0]["CUSTOMERPHONE"].ToString();
                    string name = dtAddr.Rows[0]["NAME"].ToString();
                    string memo = dtAddr.Rows[0]["DEL_MEMO"].ToString();

                    // The list is cleared only once a row is found, so the slip replaces whatever
                    // the caller passed in.
                    alres.Clear(); alres.Add("ORDER");

                    alres.Add("PRTF(FONT,0)"); alres.Add("PRTF(BOLD1,0)");
                    // Prints the masked check number, aligned to the opposite edge of the line
                    // from the label.
                    alres.Add(aligndouble("CHECK NO ", MaskCheckNo(strCheckNum), PRTMAXWITH));

                    alres.Add("PRTF(BOLD1,0)"); alres.Add(line);

                    alres.Add("PRTF(FONT,1)");
                    alres.Add("PRTF(BOLD1,1)");
                    alres.Add("Address : " + address);
                    // Ten spaces line the city line up under the value after "Address : ", which
                    // is also ten characters long.
                    alres.Add("          " + city + "," + state + " " + zip);
                    alres.Add("Phone   : " + phone);
                    alres.Add("Customer: " + name);
                    alres.Add("PRTF(BOLD1,0)");
                    alres.Add("PRTF(FONT,0)");
                    alres.Add(line);
                    alres.Add("PRTF(FONT,1)");
                    alres.Add("PRTF(BOLD1,0)");
                    alres.Add("Memo    : " + memo);
                    alres.Add("PRTF(BOLD1,0)");
                    alres.Add("PRTF(FONT,0)");
                    alres.Add(line);
                    // The timestamp is the local time when the slip is built, not the time the
                    // order was placed.
                    alres.Add("PRTF(ALIGN,L)"); alres.Add(DateTime.Now.ToString());
                    alres.Add("PRTF(LINEFEED,5)");
                    alres.Add("PRTF(CUT,F)");
                }

                dtAddr.Dispose();
            }
            catch (Exception e) { clsUtil.writeerrlog(e.ToString()); }
        }

        //order bill print
        public void MakeOrderBill(string _strsaledate, string _check_no, ArrayList _al) {
            // A copy count of 0 makes the main overload read the copy count from configuration.
            MakeOrderBill(_strsaledate, _check_no, _al, 0);
        }

        /// <summary>
        /// Calls the main overload with a copy count of 0 and a request for the image, and returns
        /// that image.
        /// </summary>
        public Bitmap MakeOrderBill(string _strsaledate, string _check_no, ArrayList _al, bool getBillImage) {
            return MakeOrderBill(_strsaledate, _check_no, _al, 0, true);
        }

        //ORDER BILL PRINT
        public Bitmap MakeOrderBill(string _strsaledate, string _check_no, ArrayList _al, int cnt, bool getBillImage = false) {
            try {
                string stroutput = ""; string sresult = "";
                // After the batch runs, the tables are: 0 header, 1 main lines, 2 item sizes, 3
                // sub-lines, 4 modifiers, 5 prepayments, 6 delivery address and customer, 7 tax
                // detail, 8 delivery row count.
                DataSet ds = new DataSet();
                POPs.TABLEINFO sinfo = default(POPs.TABLEINFO);

                stroutput = "110"; clsConfig.getformat(stroutput, ref sresult);

                #region billQurey

                // A non-weighed line with quantity 0.5 is shown as quantity 1, with "(Half)" on
                // its names and half its unit price. For example, PRICE 10 + SPRICE 2 + MPRICE 0
                // at 0.5 prints as 1 × 6. Lines whose SNO appears as another row's CANCEL_SNO are
                // excluded. TOTALDUE adds tax, surcharge, delivery charge, their taxes, the tip
                // and the table charge to the discounted amount.
                const string billQuery = @"SELECT dbo.F_GETEMPNAME(SERVER_EMPCODE) as EMPNAME,CHECK_NO 
, dbo.F_GETTABLENAME(TAB_CODE) as TABLENAME, CUSTOMERPHONE 
, dbo.F_GETCUSTOMERNAME(CUSTOMER_CODE) AS CUSTOMERNAME 
, (AMT-DC_ALL) as SUBTOTAL, OH.DC_ALL as DC_ALL, TAX 
, (AMT-DC_ALL+TAX+SURCHARGE+DEL_CHARGE+DEL_CHARGE_TAX+SURCHARGE_TAX + TIP_AMT + TABLE_CHARGE) AS TOTALDUE 
, OH.DC_RATE_BAS,OH.DC_AMT, OH.BUSI_TYPE, DEL_CHARGE, SURCHARGE, DEL_CHARGE_TAX, SURCHARGE_TAX 
, TIP_AMT, PAGER_NO,(SELECT Mail FROM CUSTOMER C WHERE C.CUSTOMER_CODE=OH.CUSTOMER_CODE) AS CustomerEmail,Coupon, OH.CAR_NUMBER 
, OH.FIRST_DATE CollectDate, OH.SPROVIDER_CODE, OH.PAID,OH.PAYCARD,OH.TABLE_CHARGE
FROM ORDER_H OH
WHERE SALEDATE = @saledate and CHECK_NO = @check_no

/* LNO = 0 */
SELECT CASE WHEN IT.WEIGHTCHK = 0 AND OD.QTY = 0.5 THEN 1 ELSE OD.QTY END AS QTY 
, CASE WHEN IT.WEIGHTCHK = 0 AND OD.QTY = 0.5 THEN NAME1 + ' (Half)' ELSE NAME1 END AS NAME1 
, CASE WHEN IT.WEIGHTCHK = 0 AND OD.QTY = 0.5 AND IT.NAME2 <> '' AND IT.name2 IS NOT NULL THEN IT.NAME2 + ' (Half)' ELSE IT.NAME2 END AS NAME2 
, CASE WHEN IT.WEIGHTCHK = 0 AND OD.QTY = 0.5 THEN (OD.PRICE + OD.SPRICE + OD.MPRICE) * 0.5 ELSE (OD.PRICE + OD.SPRICE + OD.MPRICE) END AS PRICE 
, LNO, OD.DC_AMT, BD.NAME, BD.FILED1, BD.FILED2, OD.SNO, IT.WEIGHTCHK 
, CASE WHEN OD.SEAT_NO = '' THEN NULL ELSE CAST(OD.SEAT_NO AS INT) END  AS SEAT_NO, OD.REG_DATE AS REG_DATE 
, CASE WHEN IT.WEIGHTCHK = 0 AND OD.QTY = 0.5 THEN 1 ELSE 0 END AS HALF, OD.MPRICE,OD.IsEntertainer,SUBSTRING(IT.UNIT,3,3) UnitCode, OD.TAX1, OD.TAX2, OD.TAX3 
FROM ORDER_D OD 
JOIN ITEM IT ON OD.ITEM_SUBMENU = IT.ITEM_CODE 
LEFT OUTER JOIN BAS_D BD on BD.BASH_CODE = LEFT(OD.DC_BAS, 2) AND BD.BASD_CODE = RIGHT(OD.DC_BAS, 3) 
WHERE SALEDATE = @saledate AND CHECK_NO = @check_no AND LNO = 0 AND OD.QTY > 0 
    AND SNO NOT IN (SELECT CANCEL_SNO FROM ORDER_D 
    				WHERE SALEDATE = @saledate AND CHECK_NO = @check_no AND CANCEL_SNO IS NOT NULL) 
ORDER BY SEAT_NO, OD.REG_DATE 

SELECT LNO,SNO,B.NAME FROM ORDER_D OD
JOIN ITEM_SIZE MS ON MS.ItemCode = OD.ITEM_CODE AND OD.ItemSize = MS.SizeCode
JOIN BAS_D B ON B.BASH_CODE + CONVERT(varchar,B.BASD_CODE) = MS.SizeCode
WHERE OD.SALEDATE = @saledate
AND OD.CHECK_NO = @check_no

SELECT OD.QTY, NAME1, IT.NAME2, (OD.PRICE + OD.SPRICE + OD.MPRICE) AS PRICE, LNO, OD.SNO, OD.DC_AMT,SUBSTRING(IT.UNIT,3,3) UnitCode 
FROM ORDER_D OD 
JOIN ITEM IT ON OD.ITEM_SUBMENU = IT.ITEM_CODE 
WHERE SALEDATE = @saledate AND CHECK_NO = @check_no AND NOT(LNO = 0) AND OD.QTY > 0 
    AND OD.SNO NOT IN (SELECT CANCEL_SNO FROM ORDER_D 
         				WHERE SALEDATE = @saledate AND CHECK_NO = @check_no AND CANCEL_SNO IS NOT NULL) 

SELECT OM.SALEDATE, OM.CHECK_NO, OM.SNO, OM.LNO 
, CASE WHEN OM.MODIFIER_HCODE = '9999' AND OM.MODIFIER_ECODE = '999999' THEN OM.MODIFIER_ENTITY_UNAME ELSE BD.NAME + ' - ' +  MODE.NAME END  AS NAME 
FROM ORDER_M OM 
JOIN MODIFIER_ENTITY MODE ON OM.MODIFIER_ECODE = MODE.MODIFIER_ECODE 
JOIN BAS_D BD ON OM.ADDITIONAL_CODE = BD.BASH_CODE + CONVERT(VARCHAR(4), BD.BASD_CODE) 
WHERE OM.SALEDATE = @saledate AND OM.CHECK_NO = @check_no AND SNO NOT IN (SELECT CANCEL_SNO FROM ORDER_D 
WHERE SALEDATE = @saledate AND CHECK_NO = @check_no AND CANCEL_SNO IS NOT NULL) AND SNO NOT IN (SELECT SNO FROM ORDER_D
WHERE SALEDATE = @saledate AND CHECK_NO = @check_no AND CANCEL_SNO IS NOT NULL)
ORDER BY OM.TNO 

/* 선결제가 존재할 경우, 선결제에 대한 내용이 추가적으로 나와야 한다. */
SELECT BD.NAME, APPAMT, APPTYPE, IDSTR, APPNO, COMPANYNO, CARDCOMPANY_NAME 
FROM ORDER_AC OA 
JOIN BAS_D BD ON OA.PAY_TYPE = BASH_CODE + CONVERT(VARCHAR(4), BASD_CODE) 
WHERE OA.SALEDATE = @saledate AND OA.CHECK_NO = @check_no 

SELECT OH.CHECK_NO
    , CA.Address, CA.City, CA.State, CA.Zip, CA.Street
	, ISNULL(CU.PHONE, CU.MOBILE) AS CUSTOMERPHONE
	, dbo.F_GETCUSTOMERNAME(CU.CUSTOMER_CODE) AS NAME
	, OD.DEL_MEMO
	FROM ORDER_H OH 
INNER JOIN CUSTOMER CU 
ON CU.CUSTOMER_CODE = OH.CUSTOMER_CODE
LEFT JOIN ORDER_DEL OD
ON OD.CHECK_NO = OH.CHECK_NO AND OD.SALEDATE = OH.SALEDATE
LEFT JOIN CUSTOMER_ADDRESS CA
ON OD.ADDRESS_CODE = CA.ADDRESS_CODE
WHERE OH.SALEDATE = @saledate
AND OH.CHECK_NO = @check_no

select * from dbo.F_CALCTAXDTL2(@saledate,@check_no)

SELECT COUNT(*) FROM ORDER_DEL WHERE SALEDATE=@saledate AND CHECK_NO=@check_no

";

                #endregion

                SqlCommand idbcomm = new SqlCommand();
                // The date and check number are bound as parameters, so the batch itself needs no
                // quote escaping.
                idbcomm.Parameters.AddWithValue("@saledate", SqlDbType.Char).Value = _strsaledate;
                idbcomm.Parameters.AddWithValue("@check_no", SqlDbType.Char).Value = _check_no;

                idbcomm.CommandText = billQuery;

                // A missing header row means no such check exists, so nothing is printed and null
                // is returned.
                if (clsDBProcess.DBSelect(idbcomm, ds, true) != 0) { clsUtil.writeerrlog("Error"); return null; } else { if (ds.Tables[0].Rows.Count == 0) { clsUtil.writeerrlog("Error"); return null; }

                    #region "이전 메뉴와 같은 메뉴 표시"

                    // Marks the items from the most recent order round. The latest and earliest
                    // registration times of the active lines are each moved back 3 s. When they
                    // differ, lines at or after the shifted latest time get "* " and all other
                    // lines get two spaces, keeping the names aligned. For example, lines at
                    // 12:00:00 and 12:10:05 give a cutoff of 12:10:02, so only the second line is
                    // starred. Failures here are logged, and the bill prints unmarked.
                    try {
                        string reg_date_max = clsDBProcess.DBSelect(
                                string.Format(@" select Dateadd(""ss"", -3, {0}) as reg_date  from order_d 
 where saledate = '" + EscapeSqlLiteral(_strsaledate) + @"' and check_no = '" + EscapeSqlLiteral(_check_no) + @"' 
 and qty > 0 
 and sno not in (select cancel_sno from order_d 
 where saledate = '" + EscapeSqlLiteral(_strsaledate) + @"' and check_no = '" + EscapeSqlLiteral(_check_no) + @"' and cancel_sno is not null) "
                                        , "max(reg_date)"), true);
                        string reg_date_min = clsDBProcess.DBSelect(
                                string.Format(@" select Dateadd(""ss"", -3, {0}) as reg_date  from order_d 
 where saledate = '" + EscapeSqlLiteral(_strsaledate) + @"' and check_no = '" + EscapeSqlLiteral(_check_no) + @"' 
 and qty > 0 
 and sno not in (select cancel_sno from order_d 
 where saledate = '" + EscapeSqlLiteral(_strsaledate) + @"' and check_no = '" + EscapeSqlLiteral(_check_no) + @"' and cancel_sno is not null) "
                                        , "min(reg_date)"), true);

                        // Both values carry the same 3 s shift, so they are equal only when every
                        // active line shares one registration time, and in that case no marks are
                        // added.
                        if (reg_date_min != reg_date_max) {
                            DateTime regDate = new DateTime();
                            regDate = Convert.ToDateTime(reg_date_max);
                            foreach (DataRow drout in ds.Tables[1].Rows) {
                                if (Convert.ToDateTime(drout["reg_date"].ToString()) >= regDate) {
                                    drout["name1"] = "* " + drout["name1"].ToString();
                                }
                                else {
                                    drout["name1"] = "  " + drout["name1"].ToString();
                                }
                            }
                        }
                    }
                    catch (Exception e) {
                        clsUtil.L4NLogger.AppendLog("MakeOrderBill", Log4NetLogger.LogType.Error, e);
                    }

                    #endregion

                    // DELIVERY CHARGE 표시 하기 위해 주문서 정보 확인
                    string isDelivery = clsDBProcess.DBSelect(string.Format("SELECT COUNT(*) FROM ORDER_DEL WHERE SALEDATE='{0}' AND CHECK_NO='{1}'", EscapeSqlLiteral(_strsaledate), EscapeSqlLiteral(_check_no)), true);

                    sinfo.dcall = 0.00; sinfo.dcprice = 0.00; sinfo.dc_ratebas = ""; sinfo.Tax = 0.00;
                    sinfo.TotalAmount = 0.00; sinfo.SubTotal = 0.00;

                    sinfo.dSurcharge = 0; sinfo.dDelCharge = 0; sinfo.EmpName = "";

                    sinfo.IsDelivery = isDelivery == "0" ? false : true;

                    try
                    {
                        // DataRow returns DBNull rather than null for an empty column, so a
                        // missing provider code becomes an empty string.
                        sinfo.serviceProvider = ds.Tables[0].Rows[0]["SPROVIDER_CODE"]?.ToString();

                        sinfo.dcall = clsUtil.str2float(ds.Tables[0].Rows[0]["DC_ALL"].ToString());
                        sinfo.dcprice = clsUtil.str2float(ds.Tables[0].Rows[0]["DC_AMT"].ToString());
                        sinfo.dc_ratebas = ds.Tables[0].Rows[0]["DC_RATE_BAS"].ToString();
                        // Tax is the sum of item tax, delivery-charge tax and surcharge tax, e.g.
                        // 1.00 + 0.50 + 0.20 = 1.70. The two extra parts are also kept separately
                        // below.
                        sinfo.Tax = clsUtil.str2float(ds.Tables[0].Rows[0]["TAX"].ToString()) + clsUtil.str2float(ds.Tables[0].Rows[0]["DEL_CHARGE_TAX"].ToString()) + clsUtil.str2float(ds.Tables[0].Rows[0]["SURCHARGE_TAX"].ToString());
                        // Only the first row of the tax-detail table is read. If that table is
                        // empty, this throws, the catch below logs it, and no bill is printed.
                        sinfo.Tax1 = clsUtil.str2float(ds.Tables[7].Rows[0]["TAX1"].ToString());
                        sinfo.Tax2 = clsUtil.str2float(ds.Tables[7].Rows[0]["TAX2"].ToString());
                        sinfo.Tax3 = clsUtil.str2float(ds.Tables[7].Rows[0]["TAX3"].ToString());
                        sinfo.dDelChargeTax = clsUtil.str2float(ds.Tables[0].Rows[0]["DEL_CHARGE_TAX"].ToString());
                        sinfo.dSurcharge_Tax = clsUtil.str2float(ds.Tables[0].Rows[0]["SURCHARGE_TAX"].ToString());
                        sinfo.TotalAmount = clsUtil.str2float(ds.Tables[0].Rows[0]["TOTALDUE"].ToString());
                        sinfo.SubTotal = clsUtil.str2float(ds.Tables[0].Rows[0]["SUBTOTAL"].ToString());
                        sinfo.dSurcharge = clsUtil.str2float(ds.Tables[0].Rows[0]["SURCHARGE"].ToString());
                        sinfo.dDelCharge = clsUtil.str2float(ds.Tables[0].Rows[0]["DEL_CHARGE"].ToString());
                        sinfo.EmpName = ds.Tables[0].Rows[0]["EMPNAME"].ToString();
                        sinfo.check_num = _check_no;
                        sinfo.saledate = _strsaledate;
                        sinfo.PagerNo = ds.Tables[0].Rows[0]["PAGER_NO"].ToString();

                        sinfo.tablename = ds.Tables[0].Rows[0]["TABLENAME"].ToString();
                        sinfo.CustomerName = ds.Tables[0].Rows[0]["CUSTOMERNAME"].ToString();
                        sinfo.CustomerPhone = ds.Tables[0].Rows[0]["CUSTOMERPHONE"].ToString();
                        sinfo.TipAmt = clsUtil.str2float(ds.Tables[0].Rows[0]["TIP_AMT"].ToString());
                        sinfo.strprocess = ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString();
                        // The pager values come from settinfo, not from the database.
                        sinfo.TablePagerNo = m_tinfo.TablePagerNo;
                        sinfo.TablePagerLabel = m_tinfo.TablePagerLabel;
                        sinfo.CustomerEmail = ds.Tables[0].Rows[0]["CustomerEmail"].ToString();
                        sinfo.CarNumber = ds.Tables[0].Rows[0]["CAR_NUMBER"].ToString();

                        // The image path skips the driver check and passes the copy count through
                        // unchanged.
                        if (getBillImage) {
                            return DirectPrint_OrderBill(sinfo, ds, clsConfig.GetPORT("B00"), cnt, true);
                        }
                        else {
                            // A copy count of 0 is replaced by the configured default before
                            // printing.
                            if (cnt == 0) {
                                cnt = Convert.ToInt32(clsConfig.codevals("CF121", 3));
                            }
                            // Printing happens only when a driver exists for the bill port or the
                            // port is named "email" in any letter case. Otherwise the method
                            // finishes without printing and without logging anything.
                            if (PrintXP.POSPrinter.DocumentPrinter.CheckPrintDriver(clsConfig.GetPORT("B00"))) {
                                DirectPrint_OrderBill(sinfo, ds, clsConfig.GetPORT("B00"), cnt, false);
                            }
                            else if (clsConfig.GetPORT("B00").ToLower() == "email") {
                                DirectPrint_OrderBill(sinfo, ds, clsConfig.GetPORT("B00"), cnt, false);
                            }
                        }

                    }
                    catch (Exception e1) {
                        clsUtil.writeerrlog("[ORDER BILL ERROR] : " + e1.ToString());
                    }

                    ds.Dispose();
                }
            }//end try
            catch(Exception e) {
                clsUtil.writeerrlog(e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Converts in both directions: a one-letter code becomes a full name, and any longer
        /// string is treated as a full name and becomes a code. Unknown values of either kind give
        /// "", and null throws at the Length check.
        /// </summary>
        public string convprocess(string _strprocess) {
            string stroutput = "";
            if (_strprocess.Length == 1)  // 한 글자 일 경우 FullName..
            {
                switch (_strprocess) {
                    case "D":
                        stroutput = "DINEIN";
                        break;
                    case "T":
                        stroutput = "TAKEOUT";
                        break;
                    case "C":
                        stroutput = "DRIVETHRU";
                        break;
                    case "R":
                        stroutput = "DELIVERY";
                        break;
                    case "E":
                        // "E" and "T" both map to "TAKEOUT", so only m_takeProcess lets the
                        // reverse conversion give back "E".
                        stroutput = "TAKEOUT";
                        break;
                    case "A":
                        stroutput = "CATERING";
                        break;
                    default:
                        stroutput = "";
                        break;
                }
            }
            else {
                switch (_strprocess) {
                    case "DINEIN":
                        stroutput = "D";
                        break;
                    case "TAKEOUT":
                        if (m_takeProcess == "E") {
                            stroutput = "E";
                        }
                        else {
                            stroutput = "T";
                        }
                        break;
                    case "DELIVERY":
                        stroutput = "R";
                        break;
                    case "DRIVETHRU":
                        stroutput = "C";
                        break;
                    case "CATERING":
                        stroutput = "A";
                        break;
                }
            }
            return stroutput;

        }

        /// <summary>
        /// Hands the arguments to a new worker and starts it. The method returns before the PDF is
        /// built or sent.
        /// </summary>
        public void BillToEmail(List<string[]> arr,string saledate, string check_num, string CustomerEmail, string Title)
        {
            // Each call gets its own worker, which is disposed in the completed handler.
            var bWorker = new BackgroundWorker();

            bWorker.DoWork += BWorker_DoWork;
            bWorker.RunWorkerCompleted += BWorker_RunWorkerCompleted;

            // The array order must match the positional unpacking in BWorker_DoWork.
            bWorker.RunWorkerAsync(new object[] { arr, saledate, check_num, CustomerEmail, Title });

        }


        /// <summary>
        /// Disposes the worker that raised the event, ending its lifetime after each email job.
        /// </summary>
        private void BWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            ((BackgroundWorker)sender).Dispose();
        }

        /// <summary>
        /// Shared by all workers started from this instance, so their dialogs, PDF writes and sends
        /// run one at a time.
        /// </summary>
        private readonly object WorkerLock = new object();

        /// <summary>
        /// The lock wraps the whole job, so a second email waits until the first one's dialog, PDF
        /// and send have all finished.
        /// </summary>
        private void BWorker_DoWork(object sender, DoWorkEventArgs e) {
            object[] args = (object[])e.Argument;
            List<string[]> arrayList = (List<string[]>)args[0];
            string SaleDate = (string)args[1], CheckNumber = (string)args[2], CustEmail = (string)args[3], EmailTitle = (string)args[4];
            lock (WorkerLock) {

                #region "Custom"

                // When no address was supplied, the user is asked for one, unless the sender
                // reports it cannot send. In that case a message is shown and the job ends without
                // building a PDF.
                if (string.IsNullOrEmpty(CustEmail)) {

                    if (!EmailSender.CanSendEmail) {
                        using (F_BAS_MESSAGE kso_E = new F_BAS_MESSAGE(clsConfig.getmsg("6077"), clsConfig.getmsg("6077"))) {
                            kso_E.ShowDialog();
                            kso_E.TopMost = true;
                        }

                        return;
                    }

                    using (ZENMETOR.Util.F_BAS_EMAIL fref = new ZENMETOR.Util.F_BAS_EMAIL()) {
                        fref.TopMost = true; fref.TopLevel = true;
                        fref.ShowDialog();

                        // Any result other than OK, such as closing the dialog, ends the job
                        // without building a PDF.
                        if (fref.DialogResult == System.Windows.Forms.DialogResult.OK) {
                            CustEmail = fref.InputText;
                        }
                        else {
                            return;
                        }
                    }
                }
                #endregion

                // The receipt command list is rendered to a bitmap through the configured receipt
                // port in English, rather than being printed.
                Bitmap bi = new DocumentPrinter(clsConfig.GetPORT("R00"), CALDEFEN.clsPOSPrint.PRINTTYPE.RECEIPT, "ENG").PrintRec(arrayList);

                var image = iTextSharp.text.Image.GetInstance(bi, iTextSharp.text.BaseColor.WHITE);

                // The page is 100 units larger than the image in each dimension, which leaves a
                // margin around the image.
                var document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(image.Width + 100, image.Height + 100));

                // The file name is the sale date followed by the check number. FileMode.Create
                // overwrites an earlier PDF for the same check, and the lock keeps two workers
                // from writing that file at the same moment.
                string strPdfFile = System.IO.Path.GetTempPath() + "\\" + SaleDate + CheckNumber + ".pdf";
                using (iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, new System.IO.FileStream(strPdfFile, System.IO.FileMode.Create))) {
                    document.Open();
                    document.Add(image);
                    document.Close();
                    document.Dispose();

                    
                }

                // An address left empty after the dialog means nothing is sent, but the PDF is
                // still deleted in the finally block.
                try {
                    if (!string.IsNullOrEmpty(CustEmail)) {

                        EmailSender.Send(EmailTitle, CustEmail, new string[] { strPdfFile }, "This is an automatic email. please do not reply to this email.");
                    }
                }
                catch (Exception ex) {

                    // The missing-server case is recognised by its exact message text and gets the
                    // configured message. Any other error shows its own message.
                    if (ex.Message == "Email Server does not Configured") {
                        using (F_BAS_MESSAGE kso_E = new F_BAS_MESSAGE(clsConfig.getmsg("6077"), clsConfig.getmsg("6077"))) {
                            kso_E.ShowDialog();
                            kso_E.TopMost = true;
                        }
                    }
                    else {
                        using (F_BAS_MESSAGE kso_E = new F_BAS_MESSAGE(ex.Message, ex.Message)) {
                            kso_E.ShowDialog();
                        }
                    }

                }
                finally {
                    // Runs whether the send succeeded or failed, so the temporary PDF does not
                    // stay on disk. A failed delete is only logged.
                    try {
                        if (System.IO.File.Exists(strPdfFile)) {
                            System.IO.File.Delete(strPdfFile);
                        }
                    }
                    catch (Exception ex) {
                        clsUtil.L4NLogger.AppendLog("Receipt Email Error", Log4NetLogger.LogType.Error, ex);
                    }
                }

            }
        }
    }
}
