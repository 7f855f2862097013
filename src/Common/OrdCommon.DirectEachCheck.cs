/*
 * Builds a receipt for one payment on a check as a list of printer command rows, then prints it on
 * the port configured for R00. Direct_MakeEachCheck reads amounts from the TABLEINFO, header and
 * item rows from the DataSet, and tender details from PAYINFO, and checks many clsConfig code
 * values to choose which blocks appear. Every block appends rows through
 * DocumentPrinter.GetContent. Font and alignment rows act as state changes that later rows
 * inherit, so the order of the Add calls is the layout. Helpers of the same partial class (the
 * Item_Print variants, PrePay_prt, WriteTaxIDs, WriteTaxValues, Str2Content) receive the same
 * list. Nothing reaches the printer until the whole list is built, so an exception anywhere on the
 * way is logged and no receipt prints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Windows.Forms;
using ZENMETOR.Util;
using Models;
using Models.Enum;
using PayPlus;
using POPs;
using POPsAPI.Helper;
using POPsMiddleEast_Certify.Helper;
using Newtonsoft.Json;
using CALDEFEN;
using PrintXP.POSPrinter;
using POPsAPI;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// _type selects the body layout: CASH, INHOUSE, CHECK, POINT and GIFT share one section,
        /// and CARD and CARD1 share another. Any other value gets only the header and the footer.
        /// _reprint, when not empty, is printed upper-cased under the title. _tipadj switches card
        /// receipts to the tip-adjusted lines. _enmPrintType picks the title and hides the grand
        /// total on CancelReceipt and Voucher. _enmPrintTarget picks the copy label at the bottom
        /// and some card-only lines.
        /// </summary>
        public void Direct_MakeEachCheck(TABLEINFO _table, DataSet da, PAYINFO _payinfo, string _type, string _reprint, bool _tipadj, PrintTypeEnum _enmPrintType, PrintTarget _enmPrintTarget)
        {
            // value receives the numeric format string for format code 110. Every amount on the
            // receipt goes through ToString(value), so changing that format changes all printed
            // figures at once.
            string value = string.Empty;
            clsConfig.getformat("110", ref value);
            try
            {
                // price starts as the table-level discount and later has each item's discount
                // added to it. dcprice is a separate discount amount printed on its own line. Both
                // stay doubles, while the totals below are taken as already formatted strings.
                double price = _table.dcall;
                double dcprice = _table.dcprice;
                string ratebas = _table.dc_ratebas;
                double tax1 = _table.Tax1;
                double tax2 = _table.Tax2;
                double tax3 = _table.Tax3;
                double surchargeTax = _table.dSurcharge_Tax;
                double delTax = _table.dDelChargeTax;
                // The totals are formatted once here and later parsed back with str2float for
                // tests such as surcharge != 0. Those tests therefore see the rounded figures:
                // with a two-decimal format, a surcharge of 0.004 becomes "0.00" and its line is
                // left out.
                string strTotalamt = _table.TotalAmount.ToString(value);
                string strSubtotalamt = _table.SubTotal.ToString(value);
                string strSurcharge = _table.dSurcharge.ToString(value);
                string strDelcharge = _table.dDelCharge.ToString(value);
                // CAR_NUMBER is read from the first row of table 0, so the DataSet must hold at
                // least one header row. With none, the indexer throws, the catch logs it and
                // nothing prints. Table 1 is read later as the item rows, with DC_AMT, QTY and
                // WEIGHTCHK.
                string _custom_field = da.Tables[0].Rows[0]["CAR_NUMBER"].ToString();
                clsDBProcess.DBSelect("SELECT FILED9 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '109'", true);
                clsDBProcess.DBSelect("SELECT FILED1 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '101'", true);
                // taxesInfo is passed unchanged both to WriteTaxIDs in the header and to
                // WriteTaxValues in each totals section.
                var taxesInfo = Helper.Util.GetTaxesInfo();
                string takenby = string.Empty;
                // When CF124 position 7 is "1", the name shown is the server employee's name
                // looked up through clsUtil. Otherwise it is the table's EmpName with surrounding
                // spaces trimmed. The name is printed as the second part of the order-type line
                // further down.
                if (clsConfig.codevals("CF124", 7) == "1")
                {
                    takenby = clsUtil.getempname(clsUtil.getServerEmpno());
                }
                else
                {
                    takenby = _table.EmpName.Trim();
                }
                // The tip is formatted like the totals. Both the tip line and the tip-adjust logic
                // in the card section parse this string back, so they see the rounded figure.
                string strTipamt = _table.TipAmt.ToString(value);
                // processType holds the same value as _table.strprocess. The order-type line tests
                // the field directly, while the delivery and table-charge lines test this copy.
                string processType = _table.strprocess;
                string strMemName = "";
                string strMemPoint = "";
                string strUsePoint = "";
                string strSvPoint = "";
                // sqlText doubles every single quote, so a value such as ab'c is sent as ab''c and
                // stays inside its SQL string literal. Null passes through as null.
                Func<string, string> sqlText = s => s == null ? null : s.Replace("'", "''");
                // intPoint is the text of a count of order_ac rows for this sale date and check
                // that have no recall_end, apptype 1 or 3, and a positive amount. A non-empty,
                // non-zero count is one of the conditions for the membership lookup here and for
                // the membership block in each payment section.
                string intPoint = clsDBProcess.DBSelect("select count(*) from order_ac where saledate = '" + sqlText(_table.saledate) + "' AND check_no = '" + sqlText(_table.check_num) + "' AND recall_end is null AND (apptype = '1' OR apptype = '3') and amt > 0 ", true);
                // Membership data is loaded only when dafterbal is exactly zero and at least one
                // qualifying order_ac row exists. Otherwise the four membership strings stay
                // empty.
                if (_payinfo.dafterbal == 0 && intPoint != "" && intPoint != "0")
                {
                    var objmem = new ArrayList();
                    bool getmem = false;
                    // customerCode, a member of the class, takes precedence over the customer code
                    // on the payment. When both are empty no lookup runs and getmem stays false.
                    // strUsePoint then stays empty, and that alone keeps the printed membership
                    // blocks out.
                    if (customerCode != "")
                    {
                        // The ArrayList overload of DBSelect fills objmem with one string[] per
                        // row, and the code treats a return of 0 as success. The columns are the
                        // name from F_GETCUSTOMERNAME, customer_card, and addpoint minus usepoint.
                        getmem = clsDBProcess.DBSelect("select dbo.F_GETCUSTOMERNAME('" + sqlText(customerCode) + "'), customer_card, (addpoint - usepoint) as POINT from customer where customer_code = '" + sqlText(customerCode) + "'", objmem, true) == 0;
                    }
                    else if (_payinfo.strcustomercode != "")
                    {
                        getmem = clsDBProcess.DBSelect("select dbo.F_GETCUSTOMERNAME('" + sqlText(_payinfo.strcustomercode) + "'), customer_card, (addpoint - usepoint) as POINT from customer where customer_code = '" + sqlText(_payinfo.strcustomercode) + "'", objmem, true) == 0;
                    }

                    if (getmem && objmem.Count > 0)
                    {
                        // Only the first returned row is used. strMemPoint receives the
                        // customer_card column and strUsePoint the point balance. strMemPoint is
                        // later printed beside message 6091 and strMemName beside 1649.
                        strMemName = ((string[])objmem[0])[0].ToString();
                        strMemPoint = ((string[])objmem[0])[1].ToString();
                        strUsePoint = ((string[])objmem[0])[2].ToString();
                        // F_CALCPOINT is given the sale date, the check number and CF130 position
                        // 8, and its result is added to the balance. For a balance of 200 and a
                        // result of 15, strUsePoint becomes "215", printed beside message 5332,
                        // and 15 is printed beside 2100 because it is above zero.
                        strSvPoint = clsDBProcess.DBSelect("select dbo.F_CALCPOINT('" + sqlText(_table.saledate) + "','" + sqlText(_table.check_num) + "', '" + clsConfig.codevals("CF130", 8) + "')", true);
                        strUsePoint = (clsUtil.str2float(strUsePoint) + clsUtil.str2float(strSvPoint)).ToString();
                    }
                }

                // This dcall is a local balance used only for INHOUSE receipts. It is separate
                // from _table.dcall, which was copied into price. For every other type it stays 0
                // and is not printed.
                double dcall = 0.0;
                if (_type == "INHOUSE")
                {
                    var objbal = new ArrayList();
                    StringBuilder sbBalance = new StringBuilder();
                    // The query sums, per date, the APPAMT of this customer's sale rows paid with
                    // PY104. It unions per-date settlements from CUSTOMER_AC, with the other
                    // column set to 0, and subtracts the settlement total from the charged total
                    // over all dates, returning one BALANCE value.
                    sbBalance.AppendLine("SELECT SUM(HOUSEACCOUNT)-SUM(SETTLEMENT) as BALANCE ");
                    sbBalance.AppendLine("FROM");
                    sbBalance.AppendLine("(");
                    sbBalance.AppendLine("	SELECT SA.HDATE, SUM(SA.APPAMT) AS HOUSEACCOUNT, 0 AS SETTLEMENT");
                    sbBalance.AppendLine("	FROM SALE_H SH");
                    sbBalance.AppendLine("	INNER JOIN SALE_AC SA");
                    sbBalance.AppendLine("	ON SH.HDATE = SA.HDATE");
                    sbBalance.AppendLine("	AND SH.HNO = SA.HNO");
                    sbBalance.AppendLine("	WHERE SH.CUSTOMER_CODE = '" + sqlText(_payinfo.strcustomercode) + "'");
                    sbBalance.AppendLine("	AND SA.PAY_TYPE = 'PY104'");
                    sbBalance.AppendLine("	GROUP BY SA.HDATE");
                    sbBalance.AppendLine("	UNION ALL");
                    sbBalance.AppendLine("	SELECT HDATE, 0, SUM(APPAMT) AS SETTLEMENT");
                    sbBalance.AppendLine("	FROM CUSTOMER_AC");
                    sbBalance.AppendLine("	WHERE CUSTOMER_CODE = '" + sqlText(_payinfo.strcustomercode) + "'");
                    sbBalance.AppendLine("	GROUP BY HDATE");
                    sbBalance.AppendLine(") A");
                    // dcall becomes the payment just made plus that balance: a balance of 120 and
                    // a dpayed of 30 give 150, printed beside message 5275 in the INHOUSE payment
                    // lines. If the query does not return 0 or returns no row, dcall stays 0.
                    if (clsDBProcess.DBSelect(sbBalance.ToString(), objbal, true) == 0)
                    {
                        if (objbal.Count > 0)
                        {
                            dcall = _payinfo.dpayed + clsUtil.str2float(((string[])objbal[0])[0].ToString());
                        }
                    }
                }

                // rsp is the one command list for the whole receipt, and every block below appends
                // to it. Each entry is the string[] GetContent returns for a command kind (IMAGE,
                // FORMAT, FONT, STR, BARCODE), an option and a text. docPrt is built over the same
                // list and is used only once, after the tax IDs.
                var rsp = new List<string[]>();
                ReceiptBuilder<DocumentPrinter> docPrt = new ReceiptBuilder<DocumentPrinter>(rsp);
                // The Clear runs after docPrt is constructed over rsp, so the receipt content
                // starts from an empty list.
                rsp.Clear();

                // Print Logo if convigured
                if (clsConfig.codevals("CF120", 1) == "1")
                {
                    rsp.Add(DocumentPrinter.GetContent("IMAGE", "", ""));
                }

                // Print Store Name
                rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));       // Start CENTER
                // The store name from CF100 position 1 is printed in FONT2 with the STORENAME
                // option, and FONT1 follows for the address lines. The CENTER set before it stays
                // in force through the demo banner and the title, until the NEAR after the reprint
                // text.
                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));          // BASIC FONT

                rsp.Add(DocumentPrinter.GetContent("STR", "STORENAME", clsConfig.codevals("CF100", 1)));

                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));           // Return FONT

                // The address lines come from CF100 positions 4, then 11, 12 and 5 joined, then 6.
                // Each line is added only when its text is non-empty.
                if (clsConfig.codevals("CF100", 4).Length > 0)
                {
                    //address
                    rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 4)));
                }

                // The three parts are joined with single spaces, and the line prints if any one of
                // them is non-empty. An empty part therefore leaves a double space: parts "A", ""
                // and "B" print as "A  B".
                if (clsConfig.codevals("CF100", 11).Length > 0 || clsConfig.codevals("CF100", 12).Length > 0 || clsConfig.codevals("CF100", 5).Length > 0)
                {
                    // state, city, zip
                    rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 11) + " " + clsConfig.codevals("CF100", 12) + " " + clsConfig.codevals("CF100", 5)));
                }

                if (clsConfig.codevals("CF100", 6).Length > 0)
                {
                    //tel
                    rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 6)));
                }

                //Merchant ID/Terminal ID순서로 출력함 - #C-031170
                if (_payinfo.vncode == "VN106" && !String.IsNullOrEmpty(_payinfo.strappdate))
                {
                    // strappdate is read as digits in yyyyMMddHHmmss order: characters 0–3 are the
                    // year, 4–5 the month, 6–7 the day, then hour, minute and second at two
                    // characters each. A value shorter than 14 characters makes Substring throw,
                    // which the catch logs, and no receipt prints.
                    string S_date = _payinfo.strappdate;
                    string Date_y = S_date.Substring(0, 4);
                    string Date_m = S_date.Substring(4, 2);
                    string Date_d = S_date.Substring(6, 2);
                    string Date_h = S_date.Substring(8, 2);
                    string Date_mm = S_date.Substring(10, 2);
                    string Date_ss = S_date.Substring(12, 2);
                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                    //승인날짜시간
                    if (_enmPrintType == PrintTypeEnum.CancelReceipt)
                    {
                        // Cancel receipts prefix the approval time with message 6259 and put a
                        // space before the first slash. Other print types show the bare
                        // month/day/year hour:minute:second text built from the same pieces.
                        rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6259") + " : " + Date_m + " /" + Date_d + "/" + Date_y + " " + Date_h + ":" + Date_mm + ":" + Date_ss));
                    }
                    else
                    {
                        rsp.Add(DocumentPrinter.GetContent("STR", "", Date_m + "/" + Date_d + "/" + Date_y + " " + Date_h + ":" + Date_mm + ":" + Date_ss));
                    }
                    //Merchant ID, Terminal ID
                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6255") + " : " + _payinfo.MerchantID, clsConfig.getprintmsg("6260") + " : " + _payinfo.TerminalID)));
                }

                // A demo activation key adds a BOLD5 banner with the REVR option after a blank
                // line. The FONT2 row that follows replaces BOLD5 before the title.
                if (ActiviationHelper.GetInfo().Type == KeyStatus.Demo)
                {
                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                    rsp.Add(DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                    rsp.Add(DocumentPrinter.GetContent("STR", "REVR", "This is demo version.   "));
                }

                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));           // FONT 2

                // The title depends on the print type. A Voucher uses message 5373 for VN103 and
                // 6048 for any other processor. A print type not listed gets no title.
                switch (_enmPrintType)
                {
                    case PrintTypeEnum.Receipt:
                        //영수증
                        rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1443")));
                        break;
                    case PrintTypeEnum.TransReceipt:
                        //구매영수증
                        rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6047")));

                        break;
                    case PrintTypeEnum.Voucher:
                        //Merchant Copy
                        if (_payinfo.vncode == "VN103")
                        {
                            rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5373")));
                        }
                        else
                        {
                            rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6048")));
                        }

                        break;
                    case PrintTypeEnum.CancelReceipt:
                        //CancelReceipt(취소영수증)
                        rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1766")));
                        break;
                }

                //Reprint
                if (!string.IsNullOrEmpty(_reprint))
                {
                    //Reprint Start
                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                    // The reprint text is printed upper-cased in BOLD1. The FONT2 and NEAR rows
                    // after this block end both the bold and the centering that began with the
                    // store name.
                    rsp.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    //(재인쇄)
                    rsp.Add(DocumentPrinter.GetContent("STR", "", _reprint.ToUpper()));
                }

                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));           // Return FONT
                rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));

                // The masked check number (sale date followed by check number, passed through
                // MaskCheckNo) is centered on its own line. It is skipped for VN105 and VN103,
                // whose approval lines show the check number when an approval date is present. It
                // is also skipped when CF120 position 19 is "1".
                if (_payinfo.vncode != "VN105" && _payinfo.vncode != "VN103" && clsConfig.codevals("CF120", 19) != "1")
                {
                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                    rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));       // Start CENTER
                    rsp.Add(DocumentPrinter.GetContent("STR", "", (MaskCheckNo(_table.saledate + _table.check_num))));
                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));           // Return FONT
                    rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                }

                // WriteTaxIDs receives the list and the tax info, and its boolean result decides
                // whether docPrt adds one line after it.
                if (WriteTaxIDs(rsp, taxesInfo))
                {
                    docPrt.AddLine(1);
                }

                // VN105 and VN103 payments with an approval date get the merchant ID, then the
                // current local time beside the POS id, then a second pair. That pair is the batch
                // number and check number for VN105, and the transaction ID and check number for
                // VN103.
                if ((_payinfo.vncode == "VN105" && !String.IsNullOrEmpty(_payinfo.strappdate)) || (_payinfo.vncode == "VN103" && !String.IsNullOrEmpty(_payinfo.strappdate)))
                {
                    //승인정보를 별도로 출력하지 않는다. - #C-031170

                    //Merchant ID 먼저 출력 - #C-031170
                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                    rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6255") + " : " + _payinfo.MerchantID));
                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    // DateTime.Now.ToString() uses the machine's current culture, so the layout of
                    // this timestamp follows the Windows regional settings rather than the format
                    // code used for amounts.
                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(DateTime.Now.ToString(), "POS ID: " + clsUtil.getposid())));

                    //Terminal ID
                    if (_payinfo.vncode == "VN105")
                    {
                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6261") + " : " + _payinfo.BatchNum, clsConfig.getprintmsg("6257") + " #: " + _table.check_num)));
                    }
                    //Transaction ID, Check No. 순서로 출력 - #C-031170
                    if (_payinfo.vncode == "VN103")
                    {
                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6225") + " #: " + _payinfo.strTroutID, clsConfig.getprintmsg("6257") + " #: " + _table.check_num)));
                    }
                }
                else
                {
                    // Every other case prints only the POS id, labelled with message 6256, as the
                    // second part of the pair with an empty first part.
                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("", clsConfig.getprintmsg("6256") + " : " + clsUtil.getposid())));
                }

                //차량번호추가
                if (!String.IsNullOrWhiteSpace(_custom_field))
                {
                    // The CAR_NUMBER value is printed in BOLD2 with message 6585 when it has any
                    // non-space character. The FONT1 row after the block restores the normal font.
                    rsp.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                    rsp.Add(DocumentPrinter.GetContent("STR", "STR", clsConfig.getprintmsg("6585") + " : " + _custom_field));
                }

                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                // The first part of this line depends on strprocess: E prints message 5451, T the
                // table name, R message 1137, and any other value the table name. For E and T,
                // CF124 position 11 set to "1" replaces the label with six spaces, so only takenby
                // shows.
                if (_table.strprocess == "E")
                {
                    if (clsConfig.codevals("CF124", 11) != "1")
                    {
                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5451"), takenby)));
                    }
                    else
                    {
                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", takenby)));
                    }
                }
                else if (_table.strprocess == "T")
                {
                    if (clsConfig.codevals("CF124", 11) != "1")
                    {
                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_table.tablename, takenby)));
                    }
                    else
                    {
                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", takenby)));
                    }
                }
                else if (_table.strprocess == "R")
                {
                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1137"), takenby)));
                }
                else
                {
                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_table.tablename, takenby)));
                }

                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                // This separator closes the header. Everything after it up to the shared footer
                // depends on _type.
                rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

                // A _type other than the seven listed skips the whole body, so such a receipt has
                // the header and the shared footer only.
                switch (_type)
                {
                    case "CASH":
                    case "INHOUSE":
                    case "CHECK":
                    case "POINT":
                    case "GIFT":
                        //Item
                        if (clsConfig.codevals("CF124", 6) == "1")
                        {
                            switch (clsConfig.codevals("CF121", 2))
                            {
                                case "F2100"://Normal
                                    if (clsConfig.codevals("CF120", 10) == "1")
                                    {
                                        Item_Print2(da, rsp, _enmPrintType, "R");
                                    }
                                    else
                                    {
                                        Item_Print(da, rsp, _enmPrintType, "R");
                                    }
                                    break;
                                case "F2101"://2Line
                                    if (clsConfig.codevals("CF120", 10) == "1")
                                    {
                                        Item_2Line_Print2(da, rsp, _enmPrintType);
                                    }
                                    else
                                    {
                                        Item_2Line_Print(da, rsp, _enmPrintType);
                                    }
                                    break;
                            }
                            rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                        }
                        else
                        {
                            //최신순
                            rsp.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                            rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5386")));
                            rsp.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }

                        if (_type != "CARD")
                        {
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                            // The discount lines print only when the table-level discount is
                            // non-zero. The ratebas line needs a rate or an amount at positions 1
                            // or 2 of that code, and shows the text clsConfig.codeval gives for
                            // ratebas beside minus (price − dcprice). With price 10 and dcprice 4
                            // it prints -6, and the dcprice line prints -4.
                            if (price != 0)
                            {
                                //checkDCprice
                                if (ratebas != "")
                                {
                                    string s1 = clsConfig.codevals(ratebas, 1);  //rate
                                    string s2 = clsConfig.codevals(ratebas, 2);  //amt

                                    string s3 = "";
                                    if (s1 != "")
                                    {
                                        s3 = "(" + clsUtil.str2float(s1) + "%)";
                                    }
                                    if (s2 != "")
                                    {
                                        s3 = "(" + clsUtil.str2float(s2).ToString(value) + ")";
                                    }
                                    if (s3 != "")
                                    {
                                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.codeval(ratebas), "-" + (price - dcprice).ToString(value))));
                                    }
                                }

                                if (dcprice != 0)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5254") + " :", " -" + dcprice.ToString(value))));
                                }
                            }

                            // Each item row with a non-zero DC_AMT adds to price. An empty DC_AMT
                            // is read as "0" for the test. Weighed items (WEIGHTCHK "1") add
                            // DC_AMT once, and others add DC_AMT times QTY. A table discount of 2,
                            // an item with DC_AMT 0.5 and QTY 3, and a weighed item with DC_AMT
                            // 1.2 bring price to 2 + 1.5 + 1.2 = 4.7.
                            foreach (DataRow dr in da.Tables[1].Rows)
                            {
                                if (clsUtil.str2float(string.IsNullOrEmpty(dr["DC_AMT"].ToString()) ? ("0") : dr["DC_AMT"].ToString()) != 0)
                                {
                                    if (dr["WEIGHTCHK"].ToString() == "1")
                                    {
                                        price += clsUtil.str2float(dr["DC_AMT"].ToString());
                                    }
                                    else
                                    {
                                        price += clsUtil.str2float(dr["DC_AMT"]) * clsUtil.str2float(dr["QTY"]);
                                    }
                                }

                            }

                            // Message 1595 shows the subtotal with all discounts added back: a
                            // subtotal of 20 and a price of 4.7 print 24.7. When price is
                            // non-zero, the discount total and the plain subtotal follow under
                            // messages 6046 and 1645.
                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1595") + " : ", (clsUtil.str2float(strSubtotalamt) + clsUtil.str2float(price)).ToString(value))));

                            if (price != 0)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6046") + " :", " -" + price.ToString(value))));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1645") + " : ", strSubtotalamt)));
                            }

                            // The surcharge and tip lines appear only when their formatted value
                            // parses to non-zero. The delivery charge prints for processType R
                            // even when it is zero.
                            if (clsUtil.str2float(strSurcharge) != 0)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1376") + " : ", strSurcharge)));
                            }

                            //딜리버리
                            if (processType == "R")
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1517") + " : ", strDelcharge)));
                            }

                            if (clsUtil.str2float(strTipamt) != 0)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5257") + " : ", strTipamt)));
                            }

                            // Step 4. 각 세금값 출력
                            WriteTaxValues(rsp, taxesInfo, tax1, tax2, tax3, delTax, surchargeTax);

                            // Step 6. 주문 총 출력
                            rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

                            //Coupon Valiadtion
                            if (!string.IsNullOrEmpty(da.Tables[0].Rows[0]["Coupon"]?.ToString()))
                            {
                                // The coupon text from the header row is printed beside message
                                // 5625. The null-conditional access lets a null column count as
                                // empty in the test above.
                                PrintDoubleLineInTwoLanguages(rsp, clsConfig.getprintmsg("5625"), da.Tables[0].Rows[0]["Coupon"]?.ToString(), 1);
                            }

                            if(processType == "D")
                            {
                                // The table charge is read from the header row only for
                                // processType D, and printed beside message 6631 only when it
                                // parses above zero.
                                double tableCharge = clsUtil.str2float(da.Tables[0].Rows[0]["TABLE_CHARGE"]?.ToString());
                                if(tableCharge > 0)
                                {
                                    PrintDoubleLineInTwoLanguages(rsp, clsConfig.getprintmsg("6631"), " : " + tableCharge.ToString(value));
                                }
                            }

                            // Cancel receipts and vouchers leave out the grand total. Other print
                            // types show message 1594 with the formatted total after a separator.
                            if (_enmPrintType != PrintTypeEnum.CancelReceipt && _enmPrintType != PrintTypeEnum.Voucher)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                PrintDoubleLineInTwoLanguages(rsp, clsConfig.getprintmsg("1594"), " : " + strTotalamt, 2, 1);
                            }

                            // This block repeats the conditions of the lookup and also needs a
                            // non-empty strUsePoint, which is set only after a successful lookup.
                            // POINT payments are excluded because they print their own point lines
                            // below.
                            if (_payinfo.dafterbal == 0 && intPoint != "" && intPoint != "0" && strUsePoint != "" && _type != "POINT")
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                                //멤버십정보
                                rsp.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6090")));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6091") + " : ", strMemPoint)));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1649") + " : ", strMemName)));
                                if (clsUtil.str2float(strSvPoint) > 0)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("2100") + " : ", clsUtil.str2float(strSvPoint).ToString(value))));
                                }

                                //마지막 포인트
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5332") + " : ", clsUtil.str2float(strUsePoint).ToString(value))));
                            }
                        }

                        rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

                        // Step 8-1.
                        double pp_P_Amount = 0;
                        // PrePay_prt is given rsp, the sale date, the check number and a ref
                        // amount. Its returned count is compared with zero further down to decide
                        // whether the prepayment banner prints.
                        int pp_count = this.PrePay_prt(rsp, _table.saledate, _table.check_num, ref pp_P_Amount);

                        switch (_type)
                        {
                            case "CASH":
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                // CASH shows dCashPaid under message 6049 when it is positive.
                                // Otherwise it shows dpayed under 1584, with the currency name
                                // appended in parentheses unless the name is blank or the currency
                                // code is FC100: a currency named X gives a label ending in "(X) :
                                // ".
                                if (_payinfo.dCashPaid > 0)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6049") + " : ", _payinfo.dCashPaid.ToString(value))));
                                }
                                else
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1584") + ((string.IsNullOrWhiteSpace(_payinfo.Currency?.Name) || _payinfo.Currency?.Code == "FC100") ? "" : ("(" + _payinfo.Currency?.Name + ")")) + " : ", _payinfo.dpayed.ToString(value))));
                                }

                                // Change is printed under message 2194 whenever it is non-zero, so
                                // a negative change value also appears.
                                if (_payinfo.dchange != 0)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("2194") + " : ", _payinfo.dchange.ToString(value))));
                                }
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                break;

                            case "INHOUSE":
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                // INHOUSE shows the payment under 1644 and then, under 5275, the
                                // dcall balance computed from the house account query near the
                                // top.
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1644") + " : ", _payinfo.dpayed.ToString(value))));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5275") + " : ", dcall.ToString(value))));
                                break;

                            case "CHECK":
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                // CHECK prints only the paid amount, under message 1586.
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1586") + " : ", _payinfo.dpayed.ToString(value))));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                break;

                            case "POINT":
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                // POINT shows the payment, the point customer code, the points
                                // before payment and the points left. RemainPoint 500 with dpayed
                                // 120 prints 380 under message 5332.
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5308") + " : ", _payinfo.dpayed.ToString(value))));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1649") + " : ", _table.PointCustCode)));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("2052") + " : ", _table.RemainPoint.ToString(value))));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6262") + " : ", _payinfo.dpayed.ToString(value))));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5332") + " : ", (_table.RemainPoint - _payinfo.dpayed).ToString(value))));
                                break;

                            case "GIFT":
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1886") + " : ", _payinfo.dpayed.ToString(value))));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                // GIFT prints the card number only when it is present, then
                                // dchange under message 5070.
                                if (!string.IsNullOrEmpty(_payinfo.strcardno))
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1534") + " : ", _payinfo.strcardno)));
                                }
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5070") + " : ", _payinfo.dchange.ToString(value))));
                                break;
                        }
                        // A non-zero dafterbal is printed under message 5070 for every cash-style
                        // type. The prepayment banner needs dafterbal to be zero and PrePay_prt to
                        // have returned a positive count.
                        if (_payinfo.dafterbal != 0)
                        {
                            rsp.Add(DocumentPrinter.GetContent("FONT", "LINE1", ""));
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5070") + " : ", _payinfo.dafterbal.ToString(value))));
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                        if (_payinfo.dafterbal == 0 && pp_count > 0)
                        {
                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                            rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                            // The banner is message 6263 framed by eight block characters on each
                            // side, centered, and NEAR is restored right after it.
                            rsp.Add(DocumentPrinter.GetContent("STR", "", "■■■■■■■■" + clsConfig.getprintmsg("6263") + "■■■■■■■■"));
                            rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                        }
                        break;

                    case "CARD":
                    case "CARD1":
                        if (_type == "CARD" || _type == "CARD1" || _enmPrintTarget == PrintTarget.CUSTOMER)
                        {
                            //Item
                            if (clsConfig.codevals("CF124", 6) == "1")
                            {
                                switch (clsConfig.codevals("CF121", 2))
                                {
                                    case "F2100":   //Normal
                                        if (clsConfig.codevals("CF120", 10) == "1")
                                        {
                                            Item_Print2(da, rsp, _enmPrintType, "R");
                                        }
                                        else
                                        {
                                            Item_Print(da, rsp, _enmPrintType, "R");
                                        }
                                        break;

                                    case "F2101":   //2Line
                                        if (clsConfig.codevals("CF120", 10) == "1")
                                        {
                                            Item_2Line_Print2(da, rsp, _enmPrintType);
                                        }
                                        else
                                        {
                                            Item_2Line_Print(da, rsp, _enmPrintType);
                                        }
                                        break;
                                }
                                rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                            }
                            else
                            {
                                //최신순
                                rsp.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5386")));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            }
                        }

                        // The card totals differ from the cash-style ones in three ways: ratebas
                        // is trimmed before the empty test, the discount total comes before the
                        // subtotal, and the 1595 line shows the subtotal alone rather than with
                        // discounts added back.
                        if (_type == "CARD" || _type == "CARD1" || _enmPrintTarget == PrintTarget.CUSTOMER)
                        {
                            // Item Detail Section
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            if (price != 0)
                            {
                                //checkDCprice
                                if (ratebas.Trim() != "")
                                {
                                    string s1 = clsConfig.codevals(ratebas, 1);  //rate
                                    string s2 = clsConfig.codevals(ratebas, 2);  //amt

                                    string s3 = "";
                                    if (s1 != "")
                                    {
                                        s3 = "(" + clsUtil.str2float(s1) + "%)";
                                    }
                                    if (s2 != "")
                                    {
                                        s3 = "(" + clsUtil.str2float(s2).ToString(value) + ")";
                                    }
                                    if (s3 != "")
                                    {
                                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.codeval(ratebas), "-" + (price - dcprice).ToString(value))));
                                    }
                                }

                                if (dcprice != 0)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5254") + " :", " -" + dcprice.ToString(value))));
                                }
                            }

                            foreach (DataRow dr in da.Tables[1].Rows)
                            {
                                if (clsUtil.str2float(string.IsNullOrEmpty(dr["DC_AMT"].ToString()) ? ("0") : dr["DC_AMT"].ToString()) != 0)
                                {
                                    if (dr["WEIGHTCHK"].ToString() == "1")
                                    {
                                        price += clsUtil.str2float(dr["DC_AMT"].ToString());
                                    }
                                    else
                                    {
                                        price += clsUtil.str2float(dr["DC_AMT"]) * clsUtil.str2float(dr["QTY"]);
                                    }
                                }

                            }

                            // Message 6046 here carries the same accumulated price as in the
                            // cash-style section: the table discount plus each item discount.
                            if (price != 0)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6046") + " :", " -" + price.ToString(value))));
                            }
                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1595") + " : ", strSubtotalamt)));

                            if (clsUtil.str2float(strSurcharge) != 0)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1376") + " : ", strSurcharge)));
                            }

                            //딜리버리
                            if (processType == "R")
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1517") + " : ", strDelcharge)));
                            }

                            if (clsUtil.str2float(strTipamt) != 0)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5257") + " : ", strTipamt)));
                            }

                            // Step 4. 각 세금값 출력
                            WriteTaxValues(rsp, taxesInfo, tax1, tax2, tax3, delTax, surchargeTax);

                            // Step 6. 주문 총 출력
                            if (_enmPrintType != PrintTypeEnum.CancelReceipt && _enmPrintType != PrintTypeEnum.Voucher)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                                // As in the cash-style section, cancel receipts and vouchers leave
                                // out the grand total.
                                PrintDoubleLineInTwoLanguages(rsp, clsConfig.getprintmsg("1594"), " : " + strTotalamt, 2, 1);
                            }

                            // POS(옵션)
                            if (_payinfo.vncode == "VN103" && _payinfo.strcpname == "DEBIT" && _payinfo.Cashback != "")
                            {
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6234") + " : ", _payinfo.Cashback)));
                            }
                        }

                        //멤버십정보
                        if (_payinfo.dafterbal == 0 && intPoint != "" && intPoint != "0" && strUsePoint != "" && _type != "CARD")
                        {
                            rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                            rsp.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", clsConfig.getprintmsg("6090")));
                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6091") + " : ", strMemPoint)));
                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1649") + " : ", strMemName)));
                            if (clsUtil.str2float(strSvPoint) > 0)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("2100") + " : ", clsUtil.str2float(strSvPoint).ToString(value))));
                            }

                            //마지막 포인트
                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5332") + " : ", clsUtil.str2float(strUsePoint).ToString(value))));
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }

                        // Step 8-2.
                        rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

                        // The detailed card block needs a card number. Without one, the else
                        // branch further down prints a shorter block with the tender amount, entry
                        // method, names, transaction ID and balance.
                        if (!string.IsNullOrEmpty(_payinfo.strcardno))
                        {
                            double pp_P_Amount2 = 0;
                            // PrePay_prt is given rsp here, so whatever it writes lands before the
                            // approved amount.
                            int pp_count2 = PrePay_prt(rsp, _table.saledate, _table.check_num, ref pp_P_Amount2);

                            // APPROVAL AMOUNT SEND
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            // ApprovedAmount is printed as given when it is not null; otherwise
                            // dpayed is formatted. The tender type is joined to message 5198
                            // without a space, unlike the no-card branch below.
                            if (_payinfo.ApprovedAmount != null)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_payinfo.TenderType + clsConfig.getprintmsg("5198") + " : ", _payinfo.ApprovedAmount)));
                            }
                            else
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_payinfo.TenderType + clsConfig.getprintmsg("5198") + " : ", _payinfo.dpayed.ToString(value))));
                            }
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                            // The entry method prints on receipts, transaction receipts and cancel
                            // receipts, except transaction receipts of VN103 and VN105. VN102
                            // shows its EntryMethod text. Other processors show 6236 for swiped,
                            // 6237 for chip, 6238 when neither is set and the boolTerminal member
                            // is true, and 5249 otherwise.
                            if (_enmPrintType == PrintTypeEnum.Receipt || _enmPrintType == PrintTypeEnum.TransReceipt || _enmPrintType == PrintTypeEnum.CancelReceipt)
                            {
                                if (!(_payinfo.vncode == "VN103" && _enmPrintType == PrintTypeEnum.TransReceipt) && !(_payinfo.vncode == "VN105" && _enmPrintType == PrintTypeEnum.TransReceipt))
                                {
                                    if (_payinfo.vncode == "VN102")
                                    {
                                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _payinfo.EntryMethod)));
                                    }
                                    else
                                    {
                                        if (_payinfo.Swiped)
                                        {
                                            // A VN103 swipe whose EntryMethod is "CHIP
                                            // FALLBACK/SWIPED" shows that text instead of message
                                            // 6236.
                                            if (_payinfo.vncode == "VN103" && _payinfo.EntryMethod == "CHIP FALLBACK/SWIPED")
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _payinfo.EntryMethod)));
                                            }
                                            else
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6236"))));
                                            }
                                        }
                                        else if (_payinfo.Chip)
                                        {
                                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6237"))));
                                        }
                                        else if (!_payinfo.Swiped && !_payinfo.Chip && boolTerminal)
                                        {
                                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6238"))));
                                        }
                                        else
                                        {
                                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("5249"))));
                                        }
                                    }
                                }
                            }
                            else if (_payinfo.vncode == "VN102")
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _payinfo.EntryMethod)));
                            }

                            // VN105 adds the CVV2 and AVS results as one pair.
                            if (_payinfo.vncode == "VN105")
                            {
                                //CVV2, AVS 정보 표시
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("CVV2 : " + _payinfo.CVV2, "AVS : " + _payinfo.AVS)));
                            }

                            // The card number is shown as twelve asterisks plus the text
                            // creditlast4digit returns. VN106 labels it with TranType and
                            // strcpname, others with message 6239. The expiry date, when present,
                            // is shown only as XX/XX.
                            if (!string.IsNullOrEmpty(_payinfo.strcardno))
                            {
                                if (_payinfo.vncode == "VN106")
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("    " + _payinfo.TranType + " " + _payinfo.strcpname + " : ", "************" + CreditInfo.creditlast4digit(_payinfo.strcardno))));
                                }
                                else
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6239") + " : ", "************" + CreditInfo.creditlast4digit(_payinfo.strcardno))));
                                }
                            }
                            if (!string.IsNullOrEmpty(_payinfo.strcardexpdate))
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5537") + " : ", "XX/XX")));
                            }

                            //Customer Name
                            if (!string.IsNullOrEmpty(_payinfo.CustomerName) && clsConfig.codevals("CF120", 17) == "1")
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6240") + " : ", _payinfo.CustomerName)));
                            }

                            // strcpname is printed under 6241 except for VN106, where it is
                            // already part of the card-number label.
                            if (!string.IsNullOrEmpty(_payinfo.strcpname) && _payinfo.vncode != "VN106")
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6241") + " : ", _payinfo.strcpname)));
                            }

                            // A non-empty strcompanyno adds another entry-method line: EntryMethod
                            // for VN102 and message 5249 for any other processor.
                            if (!string.IsNullOrEmpty(_payinfo.strcompanyno))
                            {
                                if (_payinfo.vncode == "VN102")
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _payinfo.EntryMethod)));
                                }
                                else
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("5249"))));
                                }
                            }

                            // 출력시 중간의 Faillure TroutID도 출력되는 현상
                            if (!string.IsNullOrEmpty(_payinfo.strTroutID))
                            {
                                // The transaction ID is cut to its last 12 characters: a
                                // 20-character ID keeps characters 8 through 19, and an ID of 12
                                // or fewer prints whole.
                                string TroutID = _payinfo.strTroutID;

                                if (TroutID.Length > 12)
                                {
                                    TroutID = _payinfo.strTroutID.Substring(TroutID.Length - 12, 12);
                                }

                                // 2018.10.29 Mexico POS SPEC(external doc)
                                // Mexico TroutID => UUID
                                if (_payinfo.vncode == "VN106")
                                {
                                    //ARG(AR100), Mexico(MW100) doesn't use TroutId.
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5896") + " : ", TroutID)));
                                }
                                else if (_payinfo.vncode == "VN105")
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6242") + " : ", TroutID)));
                                }
                                else if (_payinfo.vncode == "VN103")
                                {
                                    if (!(_payinfo.vncode == "VN103" && _payinfo.strcpname == "DEBIT"))
                                    {
                                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6243") + " : ", _payinfo.AuthCode)));
                                    }
                                }
                                else
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6244") + " : ", TroutID)));
                                }
                            }

                            // Step 8-3.
                            rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                            rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));  //폰트처리 기본으로..


                            // The line under 6245 shows dpayed in most cases. Only a VN103
                            // PIN-verified payment, without tip adjustment and with a non-empty
                            // Gratuity, shows ApprovedAmount.
                            if (_tipadj)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6245") + " : ", Convert.ToDouble(_payinfo.dpayed).ToString(value))));
                            }
                            else
                            {
                                if (_payinfo.vncode == "VN103" && _payinfo.CVM == "PIN VERIFIED")
                                {
                                    if (_payinfo.Gratuity != "" && _payinfo.Gratuity != null)
                                    {
                                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6245") + " : ", _payinfo.ApprovedAmount)));
                                    }
                                    else
                                    {
                                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6245") + " : ", _payinfo.dpayed.ToString(value))));
                                    }
                                }
                                else
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6245") + " : ", _payinfo.dpayed.ToString(value))));
                                }
                            }

                            // Step 8-4.
                            rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

                            //DCC Cashback 
                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                            // Cashback prints only when dCashback is above zero; the blank line
                            // before it prints either way.
                            if (_payinfo.dCashback > 0)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6234") + " : ", _payinfo.dCashback.ToString(value))));
                            }
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                            // PAYware Connect
                            if (_payinfo.vncode == "VN105" || _payinfo.vncode == "VN103")
                            {
                                rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6248")));
                            }

                            if (_type == "CARD")
                            {
                                bool isRefund_td = false;
                                // isRefund_td is true only when CF120 position 7 parses above zero
                                // and dpayed is below it: with 25 configured and 18 paid it is
                                // true. When true, and there is no tip adjustment, the signature
                                // and EMV lines below are replaced by the memo alone.
                                if ((string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7))) > 0)
                                {
                                    if (_payinfo.dpayed < (string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7))))
                                    {
                                        isRefund_td = true;
                                    }
                                    else
                                    {
                                        isRefund_td = false;
                                    }
                                }
                                else
                                {
                                    isRefund_td = false;
                                }

                                // CF120 position 8 set to "1" removes the whole tip and signature
                                // area. The agreement text after it still follows the _tipadj and
                                // isRefund_td rules.
                                if (clsConfig.codevals("CF120", 8) != "1")
                                {
                                    if (_tipadj)
                                    {
                                        //화면 Size Issue가 있어서 이 이력을 Advice 처럼 출력하지 않기로 함. - #C-031170
                                        if (!(_payinfo.vncode == "VN103" && _payinfo.CVM == "PIN VERIFIED") && !(_payinfo.vncode == "VN103" && _enmPrintType == PrintTypeEnum.TransReceipt && _enmPrintTarget == PrintTarget.CUSTOMER))
                                        {
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1836") + "   ", "" + new string('_', 16) + _payinfo.dpayedsvr.ToString(value))));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1585") + " ", new string('_', 13) + "" + _payinfo.dpayed.ToString(value))));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                        }
                                        if (!(_payinfo.vncode == "VN103" && _payinfo.CVM == "PIN VERIFIED"))
                                        {
                                            //Detail Tip Rate를 표기하는 옵션
                                            if (clsConfig.codevals("CF120", 4) == "1")
                                            {
                                                string percent1 = clsConfig.codevals("CF150", 1);
                                                string percent2 = clsConfig.codevals("CF150", 2);
                                                string percent3 = clsConfig.codevals("CF150", 3);

                                                double p1 = 0;
                                                double p2 = 0;
                                                double p3 = 0;
                                                string strTip = string.Empty;

                                                //When the Vat is including, Don't include the rate.- #R-000013
                                                if (clsConfig.codevals("CF101", 9) == "1")
                                                {
                                                    if (clsUtil.str2int32(percent1) > 0)
                                                    {
                                                        p1 = clsUtil.str2float(strTotalamt) * (clsUtil.str2float(percent1) / 100);
                                                        strTip = percent1 + "% = " + p1.ToString(value);
                                                    }

                                                    // When percentage 1 is unset but a later one is set,
                                                    // strTip starts with the four-space separator,
                                                    // because each later entry is appended after "    ".
                                                    if (clsUtil.str2int32(percent2) > 0)
                                                    {
                                                        p2 = clsUtil.str2float(strTotalamt) * (clsUtil.str2float(percent2) / 100);
                                                        strTip = strTip + "    " + percent2 + "% = " + p2.ToString(value);
                                                    }

                                                    if (clsUtil.str2int32(percent3) > 0)
                                                    {
                                                        p3 = clsUtil.str2float(strTotalamt) * (clsUtil.str2float(percent3) / 100);
                                                        strTip = strTip + "    " + percent3 + "% = " + p3.ToString(value);
                                                    }
                                                }
                                                else
                                                {
                                                    if (clsUtil.str2int32(percent1) > 0)
                                                    {
                                                        p1 = clsUtil.str2float(strSubtotalamt) * (clsUtil.str2float(percent1) / 100);
                                                        strTip = percent1 + "% = " + p1.ToString(value);
                                                    }

                                                    if (clsUtil.str2int32(percent2) > 0)
                                                    {
                                                        p2 = clsUtil.str2float(strSubtotalamt) * (clsUtil.str2float(percent2) / 100);
                                                        strTip = strTip + "    " + percent2 + "% = " + p2.ToString(value);
                                                    }

                                                    if (clsUtil.str2int32(percent3) > 0)
                                                    {
                                                        p3 = clsUtil.str2float(strSubtotalamt) * (clsUtil.str2float(percent3) / 100);
                                                        strTip = strTip + "    " + percent3 + "% = " + p3.ToString(value);
                                                    }
                                                }

                                                if (clsUtil.str2int32(percent1) > 0 || clsUtil.str2int32(percent2) > 0 || clsUtil.str2int32(percent3) > 0)
                                                {
                                                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                                    rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5948") + " : "));
                                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("", strTip)));
                                                    // FONT0 after the suggestions differs from the FONT1
                                                    // used elsewhere; it stays in force until the next
                                                    // FONT row.
                                                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT0", ""));
                                                }
                                            }
                                        }

                                        // Copies for a target other than CUSTOMER add the refund
                                        // or agreement memo, a signature line under 6246, and,
                                        // when enabled, the customer name. The memo and name are
                                        // centered. VN103 uses its own memo texts, chosen by
                                        // cancel or not.
                                        if (_enmPrintTarget != PrintTarget.CUSTOMER)
                                        {
                                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                            rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                                            //MX vn-008786
                                            //NET EPAY 영수증에 Agreement Text 출력안함
                                            //반환의 경우 텍스트 변경.
                                            if(_payinfo.vncode == "VN103")
                                            {
                                                if( _enmPrintType == PrintTypeEnum.CancelReceipt)
                                                {
                                                    rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg_NETePay));
                                                }
                                                else
                                                {
                                                    rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strAgreementMsg_NETePay));
                                                }
                                            }
                                            else if (_enmPrintType == PrintTypeEnum.CancelReceipt)
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg));
                                            }
                                            else
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strAgreementMsg));
                                            }
                                            rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6246") + " :", "_________________________")));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                            rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                                            //Customer Name
                                            if (!string.IsNullOrEmpty(_payinfo.CustomerName) && clsConfig.codevals("CF120", 17) == "1")
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("STR", "", _payinfo.CustomerName));
                                            }
                                            rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                        }
                                    }
                                    else if (_enmPrintType != PrintTypeEnum.CancelReceipt && _enmPrintType != PrintTypeEnum.Voucher)
                                    {
                                        if (clsUtil.str2float(strTipamt) > 0)
                                        {
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("TIP   ", "" + new string('_', 16) + (clsUtil.str2float(strTipamt).ToString(value)))));

                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));

                                            if (_payinfo.vncode == "VN103" && _payinfo.CVM == "PIN VERIFIED")
                                            {
                                                if (!string.IsNullOrEmpty(_reprint))
                                                {
                                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1585") + " ", new string('_', 17) + "" + _payinfo.dpayed.ToString(value))));
                                                }
                                                else
                                                {
                                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1585") + " ", new string('_', 17) + "" + _payinfo.ApprovedAmount)));
                                                }
                                            }
                                            else
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1585") + " ", new string('_', 17) + "" + _payinfo.dpayed.ToString(value))));
                                            }

                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                        }
                                        else if (clsConfig.codevals("CF120", 8) != "1")
                                        {
                                            // With no tip, blank ruled lines under 1836 and 1585
                                            // are left for handwriting, except for VN103
                                            // PIN-verified payments. The suggested tips follow
                                            // with the same rules as in the tip-adjusted layout.
                                            if (!(_payinfo.vncode == "VN103" && _payinfo.CVM == "PIN VERIFIED"))
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                                rsp.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1836") + "  ", "" + new string('_', 23))));
                                                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1585") + "  ", "" + new string('_', 20))));
                                                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            }
                                            if (!(_payinfo.vncode == "VN103" && _payinfo.CVM == "PIN VERIFIED"))
                                            {
                                                if (clsConfig.codevals("CF120", 4) == "1")
                                                {
                                                    string percent1 = clsConfig.codevals("CF150", 1);
                                                    string percent2 = clsConfig.codevals("CF150", 2);
                                                    string percent3 = clsConfig.codevals("CF150", 3);

                                                    double p1 = 0;
                                                    double p2 = 0;
                                                    double p3 = 0;
                                                    string strTip = string.Empty;

                                                    //When the Vat is including, Don't include the rate. - #R-000013
                                                    if (clsConfig.codevals("CF101", 9) == "1")
                                                    {
                                                        if (clsUtil.str2int32(percent1) > 0)
                                                        {
                                                            p1 = clsUtil.str2float(strTotalamt) * (clsUtil.str2float(percent1) / 100);
                                                            strTip = percent1 + "% = " + p1.ToString(value);
                                                        }

                                                        if (clsUtil.str2int32(percent2) > 0)
                                                        {
                                                            p2 = clsUtil.str2float(strTotalamt) * (clsUtil.str2float(percent2) / 100);
                                                            strTip = strTip + "    " + percent2 + "% = " + p2.ToString(value);
                                                        }

                                                        if (clsUtil.str2int32(percent3) > 0)
                                                        {
                                                            p3 = clsUtil.str2float(strTotalamt) * (clsUtil.str2float(percent3) / 100);
                                                            strTip = strTip + "    " + percent3 + "% = " + p3.ToString(value);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (clsUtil.str2int32(percent1) > 0)
                                                        {
                                                            p1 = clsUtil.str2float(strSubtotalamt) * (clsUtil.str2float(percent1) / 100);
                                                            strTip = percent1 + "% = " + p1.ToString(value);
                                                        }

                                                        if (clsUtil.str2int32(percent2) > 0)
                                                        {
                                                            p2 = clsUtil.str2float(strSubtotalamt) * (clsUtil.str2float(percent2) / 100);
                                                            strTip = strTip + "    " + percent2 + "% = " + p2.ToString(value);
                                                        }

                                                        if (clsUtil.str2int32(percent3) > 0)
                                                        {
                                                            p3 = clsUtil.str2float(strSubtotalamt) * (clsUtil.str2float(percent3) / 100);
                                                            strTip = strTip + "    " + percent3 + "% = " + p3.ToString(value);
                                                        }
                                                    }

                                                    if (clsUtil.str2int32(percent1) > 0 || clsUtil.str2int32(percent2) > 0 || clsUtil.str2int32(percent3) > 0)
                                                    {
                                                        rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                                        rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5948") + " :"));
                                                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("", strTip)));
                                                        rsp.Add(DocumentPrinter.GetContent("FONT", "FONT0", ""));
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // FONT1 closes the tip area whichever layout ran, so the memo
                                    // section starts from the normal font.
                                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                }

                                // Without tip adjustment and with isRefund_td false, the memo
                                // depends on processor and type. VN103 PIN-verified payments get
                                // the PIN texts, with none on vouchers. Other VN103 payments get
                                // the NETePay texts, with the agreement text on vouchers too.
                                // Every other processor gets the refund or agreement text, with
                                // none on vouchers.
                                if (!_tipadj && !isRefund_td)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                    rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                    //MX 
                                    if (_payinfo.vncode == "VN103")
                                    {
                                        if (_payinfo.CVM == "PIN VERIFIED")
                                        {
                                            if (_enmPrintType == PrintTypeEnum.CancelReceipt)
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg_NETePay_PIN));
                                            }
                                            else if(_enmPrintType != PrintTypeEnum.Voucher)
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strAgreementMsg_NETePay_PIN));
                                            }
                                        }
                                        else
                                        {
                                            if (_enmPrintType == PrintTypeEnum.CancelReceipt)
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg_NETePay));
                                            }
                                            else
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strAgreementMsg_NETePay));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (_enmPrintType == PrintTypeEnum.CancelReceipt)
                                        {
                                            rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg));
                                        }
                                        //Voucher 는 제외한다. 
                                        else if (_enmPrintType != PrintTypeEnum.Voucher)
                                        {
                                            rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strAgreementMsg));
                                        }
                                    }


                                    //MX
                                    if (!(_payinfo.vncode == "VN103" && _payinfo.CVM == "PIN VERIFIED"))
                                    {
                                        //MX vn-008786
                                        if (!(_payinfo.vncode == "VN103" && _enmPrintType == PrintTypeEnum.Voucher))
                                        {
                                            rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));

                                            rsp.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6246") + " :", "_________________________")));
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                        }
                                    }

                                    // EMV 정보 (VN103) 2019.09.18
                                    if (_payinfo.vncode == "VN103" && _payinfo.Chip)
                                    {
                                        rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                                        rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                        rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6250") + " :" + _payinfo.ApplicationLabel));
                                        rsp.Add(DocumentPrinter.GetContent("STR", "", "AID :" + _payinfo.AID));
                                        rsp.Add(DocumentPrinter.GetContent("STR", "", "TVR :" + _payinfo.TVR));
                                        rsp.Add(DocumentPrinter.GetContent("STR", "", "IAD :" + _payinfo.IAD));
                                        rsp.Add(DocumentPrinter.GetContent("STR", "", "TSI :" + _payinfo.TSI));
                                        rsp.Add(DocumentPrinter.GetContent("STR", "", "ARC :" + _payinfo.ARC));
                                        rsp.Add(DocumentPrinter.GetContent("STR", "", "CVM :" + _payinfo.CVM));
                                    }
                                    else
                                    {
                                        rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                                        //Customer Name
                                        if (!string.IsNullOrEmpty(_payinfo.CustomerName) && clsConfig.codevals("CF120", 17) == "1")
                                        {
                                            rsp.Add(DocumentPrinter.GetContent("STR", "", _payinfo.CustomerName));
                                        }
                                    }

                                    rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                }
                                else if (!_tipadj)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                                    if (_enmPrintType == PrintTypeEnum.CancelReceipt)
                                    {
                                        rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg));
                                    }
                                    //Voucher 는 제외한다. 
                                    else if (_enmPrintType != PrintTypeEnum.Voucher)
                                    {
                                        rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strAgreementMsg));
                                    }
                                    rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                }
                            }
                            else if (_type == "CARD1")
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));

                                // This PrePay_prt call writes into a list that is never printed,
                                // so only its returned count is used, to decide the prepayment
                                // banner at the end of this branch.
                                List<string[]> rspPrePay = new List<string[]>();
                                double pp_P_Amount3 = 0;
                                int pp_count3 = this.PrePay_prt(rspPrePay, _table.saledate, _table.check_num, ref pp_P_Amount3);

                                //Pay Amount(실제 결제된 금액)
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6264") + " : ", _payinfo.dpayed.ToString(value))));
                                pp_P_Amount3 += _payinfo.dpayed;

                                if (_payinfo.dafterbal != 0)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5070") + " : ", _payinfo.dafterbal.ToString(value))));
                                }

                                // The blank tip and signature lines and the suggested tips appear
                                // for CARD1 unless CF120 position 8 is "1" or the receipt is a
                                // cancel receipt or voucher. In this branch the suggested tips
                                // also need a MERCHANT target.
                                if (clsConfig.codevals("CF120", 8) != "1" && _enmPrintType != PrintTypeEnum.CancelReceipt && _enmPrintType != PrintTypeEnum.Voucher)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                    rsp.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1836") + "   ", "" + new string('_', 20))));
                                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1585") + " ", "" + new string('_', 17))));
                                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));

                                    if (clsConfig.codevals("CF120", 4) == "1")
                                    {
                                        if (_enmPrintTarget == PrintTarget.MERCHANT || _type == "CARD")
                                        {
                                            string percent1 = clsConfig.codevals("CF150", 1);
                                            string percent2 = clsConfig.codevals("CF150", 2);
                                            string percent3 = clsConfig.codevals("CF150", 3);

                                            double p1 = 0;
                                            double p2 = 0;
                                            double p3 = 0;
                                            string strTip = string.Empty;

                                            //When the Vat is including, Don't include the rate. - #R-000013
                                            if (clsConfig.codevals("CF101", 9) == "1")
                                            {
                                                if (clsUtil.str2int32(percent1) > 0)
                                                {
                                                    p1 = clsUtil.str2float(strTotalamt) * (clsUtil.str2float(percent1) / 100);
                                                    strTip = percent1 + "% = " + p1.ToString(value);
                                                }

                                                if (clsUtil.str2int32(percent2) > 0)
                                                {
                                                    p2 = clsUtil.str2float(strTotalamt) * (clsUtil.str2float(percent2) / 100);
                                                    strTip = strTip + "    " + percent2 + "% = " + p2.ToString(value);
                                                }

                                                if (clsUtil.str2int32(percent3) > 0)
                                                {
                                                    p3 = clsUtil.str2float(strTotalamt) * (clsUtil.str2float(percent3) / 100);
                                                    strTip = strTip + "    " + percent3 + "% = " + p3.ToString(value);
                                                }
                                            }
                                            else
                                            {
                                                if (clsUtil.str2int32(percent1) > 0)
                                                {
                                                    p1 = clsUtil.str2float(strSubtotalamt) * (clsUtil.str2float(percent1) / 100);
                                                    strTip = percent1 + "% = " + p1.ToString(value);
                                                }

                                                if (clsUtil.str2int32(percent2) > 0)
                                                {
                                                    p2 = clsUtil.str2float(strSubtotalamt) * (clsUtil.str2float(percent2) / 100);
                                                    strTip = strTip + "    " + percent2 + "% = " + p2.ToString(value);
                                                }

                                                if (clsUtil.str2int32(percent3) > 0)
                                                {
                                                    p3 = clsUtil.str2float(strSubtotalamt) * (clsUtil.str2float(percent3) / 100);
                                                    strTip = strTip + "    " + percent3 + "% = " + p3.ToString(value);
                                                }
                                            }

                                            if (clsUtil.str2int32(percent1) > 0 || clsUtil.str2int32(percent2) > 0 || clsUtil.str2int32(percent3) > 0)
                                            {
                                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                                rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5948") + " :"));
                                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("", strTip)));
                                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT0", ""));
                                            }
                                        }
                                    }
                                }

                                // As in the cash-style section, the prepayment banner needs
                                // dafterbal to be zero and a positive count from PrePay_prt.
                                if (_payinfo.dafterbal == 0 && pp_count3 > 0)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                    rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                                    rsp.Add(DocumentPrinter.GetContent("STR", "", "■■■■■■■■" + clsConfig.getprintmsg("6263") + "■■■■■■■■"));
                                    rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                                }
                            }
                        }
                        else
                        {
                            // This first PrePay_prt call is given rsp, so its output precedes the
                            // BOLD2 tender amount.
                            double pp_P_Amount2 = 0;
                            int pp_count2 = this.PrePay_prt(rsp, _table.saledate, _table.check_num, ref pp_P_Amount2);

                            //Pay Amount(실제 결제된 금액)
                            rsp.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                            // The tender amount here joins TenderType and message 5198 with a
                            // space and prints in BOLD2, then FONT1 follows.
                            rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_payinfo.TenderType + " " + clsConfig.getprintmsg("5198") + " : ", _payinfo.dpayed.ToString(value))));
                            rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                            if (_payinfo.vncode == "VN102")
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _payinfo.EntryMethod)));
                            }
                            else
                            {
                                // This entry-method choice has no chip case. A non-swiped payment
                                // reads 6238 when the boolTerminal member is true and 5249
                                // otherwise; VN102 still shows its own EntryMethod.
                                if (_payinfo.Swiped)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6236"))));
                                }
                                else if (!_payinfo.Swiped && boolTerminal)
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6238"))));
                                }
                                else
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("5249"))));
                                }
                            }

                            if (!string.IsNullOrEmpty(_payinfo.strcardno))
                            {
                                if (_payinfo.vncode == "VN106")
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("    " + _payinfo.TranType + " " + _payinfo.strcpname + " : ", "************" + CreditInfo.creditlast4digit(_payinfo.strcardno))));
                                }
                                else
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6239") + " : ", "************" + CreditInfo.creditlast4digit(_payinfo.strcardno))));
                                }
                            }
                            if (!string.IsNullOrEmpty(_payinfo.strcardexpdate))
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5537") + " : ", "XX/XX")));
                            }

                            //Customer Name
                            if (!string.IsNullOrEmpty(_payinfo.CustomerName) && clsConfig.codevals("CF120", 17) == "1")
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6240") + " : ", _payinfo.CustomerName)));
                            }

                            if (!string.IsNullOrEmpty(_payinfo.strcpname) && _payinfo.vncode != "VN106")
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6241") + " : ", _payinfo.strcpname)));
                            }

                            if (!string.IsNullOrEmpty(_payinfo.strTroutID))
                            {
                                string TroutID = _payinfo.strTroutID;

                                // The transaction ID gets the same 12-character cut as in the
                                // card-number branch. Only VN106 uses a distinct label; every
                                // other processor uses message 6244.
                                if (TroutID.Length > 12)
                                {
                                    TroutID = _payinfo.strTroutID.Substring(TroutID.Length - 12, 12);
                                }

                                // 2018.10.29 Mexico POS SPEC(external doc)
                                // Mexico TroutID => UUID
                                if (_payinfo.vncode == "VN106")
                                {
                                    //ARG(AR100), Mexico(MW100) doesn't use TroutId.
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5896") + " : ", TroutID)));
                                }
                                else
                                {
                                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6244") + " : ", TroutID)));
                                }
                            }
                            // PrePay_prt runs a second time into a list that is not printed, so
                            // its count decides the banner without repeating its output.
                            List<string[]> rspPrePay = new List<string[]>();
                            double pp_P_Amount3 = 0;
                            int pp_count3 = this.PrePay_prt(rspPrePay, _table.saledate, _table.check_num, ref pp_P_Amount3);
                            pp_P_Amount3 += _payinfo.dpayed;

                            if (_payinfo.dafterbal != 0)
                            {
                                // The balance here uses FONT3 after a separator and leaves FONT3
                                // in force until the FONT1 row of the shared footer.
                                rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5070") + " : ", _payinfo.dafterbal.ToString(value))));
                            }
                            if (_payinfo.dafterbal == 0 && pp_count3 > 0)
                            {
                                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                                rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                                rsp.Add(DocumentPrinter.GetContent("STR", "", "■■■■■■■■" + clsConfig.getprintmsg("6263") + "■■■■■■■■"));
                                rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                            }
                        }
                        break;
                }

                // From here the footer is shared by every _type, including values that skipped the
                // body.
                rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));


                //gift card
                if (!string.IsNullOrEmpty(_table.GiftCardNo))
                {
                    rsp.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1534") + " : ", _table.GiftCardNo)));
                    if (_table.GiftSaletype)
                    {
                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6247") + " : ", _table.GiftReAMT.ToString(value))));
                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5070") + " : ", _table.GiftBalance.ToString(value))));
                    }
                    else
                    {
                        rsp.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5070") + " : ", _table.GiftBalance.ToString(value))));
                    }
                }

                // TablePagerNo prints with its label in FONT3 whenever it is not null, even when
                // empty. The pager number further down instead needs a non-empty value other than
                // "0".
                if (_table.TablePagerNo != null)
                {
                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                    rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                    // The MEMO row carries the label and number with a trailing newline, and FONT1
                    // is restored after it.
                    rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", _table.TablePagerLabel + " : " + _table.TablePagerNo + "\n"));
                    rsp.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                }

                rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));

                // 부채표출력 request - #R-000002
                if (_payinfo.vncode != "VN105" && _payinfo.vncode != "VN103") // check time always in Venezuela  //대만 - #C-031170
                {
                    switch (clsConfig.codevals("CF120", 18))
                    {
                        case "":
                        case "0":
                            rsp.Add(DocumentPrinter.GetContent("STR", "", DateTime.Now.ToString()));
                            break;
                        case "1":
                            rsp.Add(DocumentPrinter.GetContent("STR", "", da.Tables[0].Rows[0]["REG_DATE"].ToString()));
                            break;
                    }
                }

                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));

                //Pager No.
                if (!string.IsNullOrEmpty(_table.PagerNo) && _table.PagerNo != "0")
                {
                    rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6249") + " : " + _table.PagerNo));
                }

                rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));       // Start CENTER
                // The CF120 position 20 memo is printed centered on every receipt; an empty value
                // still adds the row.
                rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", clsConfig.codevals("CF120", 20)));

                rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));

                //멕시코는 Return Policy 만 출력
                if (_payinfo.vncode == "VN106" && _type.Substring(0, 4) == "CARD")
                {
                    rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    rsp.Add(DocumentPrinter.GetContent("STR", "", ""));
                    rsp.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundPolicytMsg));
                    rsp.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                }

                //Print BarcodeDrawObject for saledate+checknum
                if (clsConfig.codevals("CF120", 13) == "1")
                {
                    // The CODE39 barcode encodes the sale date followed by the check number, the
                    // same text given to MaskCheckNo in the header.
                    rsp.Add(DocumentPrinter.GetContent("BARCODE", "CODE39", _table.saledate + _table.check_num));
                }
                rsp.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));

                //Merchant Copy
                if (_enmPrintTarget == PrintTarget.MERCHANT)
                {
                    rsp.Add(DocumentPrinter.GetContent("STR", "", "Merchant Copy"));
                }
                //Customer Copy
                else if (_enmPrintTarget == PrintTarget.CUSTOMER)
                {
                    rsp.Add(DocumentPrinter.GetContent("STR", "", "Customer Copy"));
                }
                else if (_type == "CARD")
                {
                    //Card Holder Copy
                    rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6252")));
                }
                else
                {
                    //Merchant Copy
                    rsp.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6251")));
                }

                rsp.Add(DocumentPrinter.GetContent("STR", "", ""));

                // The printer is opened on the port configured for R00 as a USB printer. It is
                // given the whole list and the copy count, then disposed.
                DocumentPrinter prt = new DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00")), CALDEFEN.clsPOSPrint.PRINTTYPE.USB, "R00");
                // CF120 position 3 sets the number of copies; blank means one. A non-numeric value
                // makes Convert throw, the error is logged and nothing is printed.
                int prtcnt = string.IsNullOrEmpty(clsConfig.codevals("CF120", 3)) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3));
                prt.PrintData(rsp, prtcnt);
                prt.Dispose();
            }
            catch (Exception e)
            {
                // The full exception text is written to the error log with a fixed prefix. Because
                // printing happens only at the end, a failure at any step means no copy is
                // printed.
                clsUtil.writeerrlog("[Each Tenderllllll PRINT ERROR] : " + e.ToString() + System.Environment.NewLine);
            }
        }
    }
}
