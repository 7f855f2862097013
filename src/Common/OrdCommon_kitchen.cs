/*
 * Builds and prints kitchen memo tickets as lists of printer command rows (font, format, string
 * and image entries from DocumentPrinter.GetContent). Label_Kitchen takes the order rows stored
 * under one key, groups them, and turns each group into a separate ticket of menu, memo and
 * quantity lines. It ends each ticket through InsertTail and then prints it on that key's kitchen
 * port. InsertHeader adds a header block whose parts depend on CF122 configuration positions and
 * on ORDER_H lookups for the sale date plus check number. AddChangePrintMsg adds a reversed change
 * notice for an order item marked as edited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Net.Http;
using System.Text;
using ZENMETOR.Util;
using PrintXP.POSPrinter;
using POPs;
using POPsAPI.Helper;
using Models.KitchenMemo;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// 주방MEMO 출력
        /// </summary>
        /// <param name="_retsl">전체 주문 내역</param>
        /// <param name="_tablename">테이블명</param>
        /// <param name="_saledate">saledate</param>
        /// <param name="_check_no">checkno</param>
        /// <param name="_custinfo">고객정보</param>
        public void Label_Kitchen(SortedList _retsl,
                                  int _makeoption,
                                  string _tablename,
                                  string _saledate,
                                  string _check_no,
                                  string _custinfo,
                                  bool _Rush,
                                  OrderList _ordList,
                                  string _sqtyformat,
                                  string _unit,
                                  bool _kitchenDualLang,
                                  string _cukey,
                                  TABLEINFO _m_tinfo,
                                  bool isReprint,
                                  bool isUpdate)
        {
            // Collects one finished command list per group; nothing is printed until every group
            // has been built.
            var arrList = new ArrayList();

            // 배열 변수 초기화
            var arr = new List<string[]>();
            arr.Clear();

            // Groups rows by a string key; being a SortedList, the groups are enumerated, and so
            // printed, in key order rather than arrival order.
            var slpartition = new SortedList();
            #region print process: 인화부분 로직
            // The rows come from the ArrayList stored under _cukey in _retsl, so that entry must
            // exist. Each row is a string array read by fixed index below.
            foreach (string[] reslist in ((ArrayList)_retsl[_cukey]))
            {
                // 신규주문건일때
                if (_saledate == String.Empty)
                {
                    // With an empty sale date, treated as a new order, the key joins fields 10, 11
                    // and 3, so rows split by all three. For example, "A" + "B" + "001" gives
                    // "AB001".
                    if (!slpartition.ContainsKey(reslist[10] + reslist[11] + reslist[3]))
                    {
                        var alTemp = new ArrayList();
                        alTemp.Add(reslist);
                        slpartition.Add(reslist[10] + reslist[11] + reslist[3], alTemp);
                    }
                    else
                    {
                        ((ArrayList)slpartition[reslist[10] + reslist[11] + reslist[3]]).Add(reslist);
                    }
                    // Skips the field-3-only grouping that is used when a sale date is given.
                    continue;
                }

                // With a sale date, rows are grouped by field 3 alone.
                if (!slpartition.ContainsKey(reslist[3]))
                {
                    ArrayList alTemp = new ArrayList();
                    alTemp.Add(reslist);
                    slpartition.Add(reslist[3], alTemp);
                }
                else
                {
                    ((ArrayList)slpartition[reslist[3]]).Add(reslist);
                }
            }

            // Each group becomes its own ticket with a fresh command list.
            foreach (string key in slpartition.Keys)
            {
                arr = new List<string[]>();
                var arrTemp = (ArrayList)slpartition[key];

                // Starts every ticket with an empty line.
                arr.Add(DocumentPrinter.GetContent("STR", "", ""));

                // Looks up the customer name for the sale date plus check number. The query does
                // not depend on the group, so every ticket of the call gets the same result.
                var sql = new System.Text.StringBuilder();
                sql.AppendLine("SELECT dbo.F_GETCUSTOMERNAME(CUSTOMER_CODE) AS NAME");
                sql.AppendLine("FROM ORDER_H");
                sql.AppendLine("WHERE SALEDATE + CHECK_NO = '" + (_saledate + _check_no).Replace("'", "''") + "'");
                var customerName = clsDBProcess.DBSelect(sql.ToString(), true);
                // An empty lookup result skips the customer line entirely.
                if (customerName != string.Empty)
                {
                    // Prints the name in FONT3 after the label from message 6030, followed by a
                    // blank line.
                    arr.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                    arr.Add(DocumentPrinter.GetContent("STR", "MEMO", clsConfig.getprintmsg("6030") + ": " + customerName));
                    arr.Add(DocumentPrinter.GetContent("STR", "", ""));
                }

                //START OF THE CONTENT------------------------------------------------------------------------------
                arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                // Each row yields a quantity string and an optional rush marker, then one of
                // several line layouts chosen by fields 2 and 4.
                foreach (var resList in arrTemp)
                {
                    double qty = 0;
                    string sqty = "";
                    string rush = "";

                    // 주문시간 표시
                    if (((string[])resList).Length > 8 && !string.IsNullOrEmpty(((string[])resList)[8]))
                    {
                        rush = " *";
                    }

                    // Qty
                    if (!string.IsNullOrEmpty(((string[])resList)[1]))
                    {
                        // A parsed quantity of zero leaves sqty empty; any other value uses
                        // default number formatting.
                        qty = clsUtil.str2float(((string[])resList)[1]);
                        if (qty != 0)
                        {
                            sqty = qty.ToString();
                        }
                    }

                    // 메뉴
                    if (((string[])resList).Length == 10 || ((string[])resList).Length == 13)
                    {
                        // 수량소숫점처리 변경
                        if (!string.IsNullOrEmpty(((string[])resList)[((string[])resList).Length - 3]) && ((string[])resList)[((string[])resList).Length - 3] == "1")
                        {
                            // Reached only for rows of 10 or 13 elements whose flag at Length-3
                            // (index 7 or 10) is "1". A non-zero quantity is reformatted with
                            // _sqtyformat, and a non-empty _unit is appended. For example, qty 1.5
                            // with format "0.00" and unit "kg" gives "1.50 kg".
                            if (qty != 0)
                            {
                                sqty = qty.ToString(_sqtyformat);
                            }
                            if (!string.IsNullOrEmpty(_unit) && _unit != "")
                            {
                                sqty = sqty + " " + _unit;
                            }
                        }

                    }

                    // An empty or null menu name (field 2) marks a memo line. Field 5 is printed
                    // indented by four spaces in FONT2, and the font is then restored to FONT1.
                    if (string.IsNullOrEmpty(((string[])resList)[2]))
                    {
                        arr.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                        arr.Add(DocumentPrinter.GetContent("STR", "MEMO", "    " + ((string[])resList)[5]));
                        arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    }
                    // 신규메뉴
                    else if (((string[])resList)[4] == "0")
                    {
                        // Field 4 "0" is a new menu item. An empty quantity becomes four spaces so
                        // the names stay in one column.
                        if (string.IsNullOrEmpty(sqty))
                            sqty = "    "; // for align
                        arr.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));

                        // A name containing "[[" carries a number after it. The text before the
                        // marker, minus one more character, is the name, and the text from three
                        // characters after the marker's start is the number printed with message
                        // 2451. For "Pizza [[ 12", that gives "Pizza" and "12". The marker must
                        // not start the name, or the Substring length becomes negative.
                        if (((string[])resList)[2].IndexOf("[[") >= 0)
                        {
                            string korChar = ((string[])resList)[2].Substring(0, ((string[])resList)[2].IndexOf("[[") - 1);
                            string rvLNO = ((string[])resList)[2].Substring(((string[])resList)[2].IndexOf("[[") + 3);

                            arr.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                            arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("2451") + "#: " + rvLNO));
                            arr.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                            arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm(sqty, korChar, true)));
                            // Field 9 holds the second-language name. It is printed under the main
                            // line only when _kitchenDualLang is set.
                            if (!string.IsNullOrEmpty(((string[])resList)[9]) && _kitchenDualLang)
                            {
                                arr.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm("  ", ((string[])resList)[9], true)));
                            }
                        }
                        else
                        {
                            arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm(sqty, ((string[])resList)[2], true)));
                            if (!string.IsNullOrEmpty(((string[])resList)[9]) && _kitchenDualLang)
                            {
                                arr.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm("  ", ((string[])resList)[9], true)));
                            }
                        }
                        // Returns to FONT1 so the next row starts in the body font.
                        arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    }
                    // 변경
                    else
                    {

                        // Any other field 4 value is a changed item. A non-empty name gets the
                        // indented layouts below.
                        if (((string[])resList)[2] != null && ((string[])resList)[2] != "")
                        {
                            string nbsp = "    ";

                            string restovaldt = ((string[])resList)[2];

                            // Field 4 "1" prints the name between angle brackets in BOLD1. With a
                            // "[[" marker, field 9 and the number are printed first, and the name
                            // is cut at the marker the same way as above.
                            if (((string[])resList)[4] == "1")
                            {
                                if (((string[])resList)[2].IndexOf("[[") >= 0)
                                {
                                    string rvLNO = ((string[])resList)[2].Substring(((string[])resList)[2].IndexOf("[[") + 3);
                                    arr.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                    arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm("  ", ((string[])resList)[9], true)));
                                    arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("2451") + "#: " + rvLNO));      //Voice#
                                    restovaldt = ((string[])resList)[2].Substring(0, ((string[])resList)[2].IndexOf("[[") - 1);
                                }
                                arr.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                arr.Add(DocumentPrinter.GetContent("STR", "", "< " + restovaldt + " >"));
                                if (!string.IsNullOrEmpty(((string[])resList)[9]) && _kitchenDualLang)
                                {
                                    arr.Add(DocumentPrinter.GetContent("STR", "", "< " + ((string[])resList)[9] + " >"));
                                }
                            }
                            else
                            {
                                // Other change values print four spaces, the quantity, the name
                                // and the rush marker in BOLD2. A "[[" suffix is dropped from the
                                // name.
                                if (((string[])resList)[2].IndexOf("[[") >= 0)//가상POS
                                {
                                    arr.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                    string koreanChar = ((string[])resList)[2].Substring(0, ((string[])resList)[2].IndexOf("[[") - 1);
                                    arr.Add(DocumentPrinter.GetContent("STR", "", nbsp + sqty + " " + koreanChar + rush));
                                    if (!string.IsNullOrEmpty(((string[])resList)[9]) && _kitchenDualLang)
                                    {
                                        arr.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                        arr.Add(DocumentPrinter.GetContent("STR", "", nbsp + "  " + ((string[])resList)[9]));
                                    }
                                }
                                else
                                {
                                    arr.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));

                                    // Field 6 must parse as an integer. Values above 1 widen the
                                    // gap between quantity and name to three spaces; for example
                                    // "3" gives "    2   Cola *" instead of "    2 Cola *".
                                    if ((System.Convert.ToInt32(((string[])resList)[6])) > 1)
                                    {
                                        arr.Add(DocumentPrinter.GetContent("STR", "", nbsp + sqty + "   " + ((string[])resList)[2] + rush));
                                    }
                                    else
                                    {
                                        arr.Add(DocumentPrinter.GetContent("STR", "", nbsp + sqty + " " + ((string[])resList)[2] + rush));
                                    }

                                    if (!string.IsNullOrEmpty(((string[])resList)[9]) && _kitchenDualLang)
                                    {
                                        arr.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                        arr.Add(DocumentPrinter.GetContent("STR", "", nbsp + "  " + ((string[])resList)[9]));
                                    }
                                }

                            }

                        }
                        else
                        {
                            arr.Add(DocumentPrinter.GetContent("STR", "", sqty + " " + ((string[])resList)[2]));
                            if (!string.IsNullOrEmpty(((string[])resList)[9]) && _kitchenDualLang)
                            {
                                arr.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                arr.Add(DocumentPrinter.GetContent("STR", "", "  " + ((string[])resList)[9]));
                            }
                        }
                        // Changed-item rows leave BOLD1 active, while new-item rows reset to
                        // FONT1.
                        arr.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    }
                }

                // Appends the closing block with the table, customer and check details before the
                // list is stored.
                InsertTail(arr, _custinfo, _tablename, _saledate, _check_no, _m_tinfo, null);

                arrList.Add(arr);
            }
            #endregion

            // Each ticket gets its own DocumentPrinter on the kitchen port for _cukey, which is
            // disposed after that ticket is printed.
            foreach (List<string[]> arr1 in arrList)
            {
                var printer = new DocumentPrinter(string.Format("{0}", DocumentPrinter.GetKitchenPrintPort(_cukey)), default(CALDEFEN.clsPOSPrint.PRINTTYPE), "K00");
                printer.PrintData(arr1, 1);
                printer.Dispose();
            }
        }

        //the message of changed to be inserted.
        private void AddChangePrintMsg(List<string[]> _arr, string[] res, OrderList ordList, string FontColorVoid)
        {
            // Without an order list there is nothing to match, so no notice is added.
            if (ordList == null) return;

            try
            {
                // Looks for the first order whose menu item matches the row's SNO (field 3) and
                // LNO (field 4) and is not a SubMenuItem. The search stops at that match whether
                // or not the item was edited.
                foreach (OrderList.Order order in ordList.Orders)
                {
                    BaseKitchenMemoObject obj = order.GetMenuItem;
                    if (obj.SNO.Equals(res[3]) && obj.LNO.Equals(res[4]) && !(obj is SubMenuItem))
                    {
                        // Only an edited item gets the reversed message 2194 in FONT2, with the
                        // font then restored to FONT1.
                        if (obj.IsEdit)
                        {
                            _arr.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                            _arr.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("2194")));
                            _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the method name and not rethrown, so the caller carries
                // on with whatever was already added.
                clsUtil.writeerrlog("Kitchen Memo print Change Insert Error : " + ex.ToString() + Environment.NewLine + " AddChangePrintMsg ");
            }
        }

        private void InsertHeader(List<string[]> _arr, string _name, string _tablename, string _checkno, bool Rush, bool isReprint, bool isUpdate, Models.Enum.SourceTypeEnum placeType)
        {
            // Wraps the same command list that the direct _arr.Add calls below write to.
            var builder = new ReceiptBuilder<DocumentPrinter>(_arr);
            DataTable dt = null;
            // _checkno is compared against SALEDATE + CHECK_NO in every query here. Single quotes
            // are doubled, and null is treated as empty.
            string checkNoSql = (_checkno ?? string.Empty).Replace("'", "''");

            // CF122 position 11 loads the customer row for this check. The inner query turns a
            // blank customer code into NULL, which matches no row.
            if (clsConfig.codevals("CF122", 11) == "1")
            {
                StringBuilder sbQuery;
                sbQuery = new StringBuilder();
                sbQuery.AppendLine("SELECT CUSTOMER_CODE");
                sbQuery.AppendLine("     , dbo.F_GETCUSTOMERNAME(CUSTOMER_CODE) AS NAME");
                sbQuery.AppendLine("     , ISNULL(PHONE, '') AS PHONE");
                sbQuery.AppendLine("     , ISNULL(MOBILE, '') AS MOBILE");
                sbQuery.AppendLine("     , ISNULL(CUSTOMER_CARD, '') AS CUSTOMER_CARD");
                sbQuery.AppendLine("FROM CUSTOMER");
                sbQuery.AppendLine("WHERE CUSTOMER_CODE = (");
                sbQuery.AppendLine("						SELECT CASE WHEN RTRIM(CUSTOMER_CODE) = '' THEN NULL ELSE CUSTOMER_CODE END AS CUSTOMER_CODE");
                sbQuery.AppendLine("						FROM ORDER_H");
                sbQuery.AppendLine("						WHERE SALEDATE + CHECK_NO = '" + checkNoSql + "'");
                sbQuery.AppendLine("						)");

                dt = new DataTable();
                // A non-zero return from DBSelect, or zero rows, leaves dt null, and the customer
                // block near the end is then skipped.
                if (clsDBProcess.DBSelect(sbQuery.ToString(),
                    dt,
                    true, true) != 0)
                {
                    dt = null;
                }
                else
                {
                    if (dt.Rows.Count == 0)
                    {
                        dt = null;
                    }
                }
            }

            DataTable dt2 = null;
            // CF122 position 12 loads PERSON and BUSI_TYPE, with the same rule for failure and
            // empty results.
            if (clsConfig.codevals("CF122", 12) == "1")
            {
                dt2 = new DataTable();
                if (clsDBProcess.DBSelect(string.Format(@"SELECT PERSON, BUSI_TYPE FROM ORDER_H WHERE SALEDATE + CHECK_NO = '{0}'", checkNoSql), dt2, true, true) != 0)
                {
                    dt2 = null;
                }
                else
                {
                    if (dt2.Rows.Count == 0)
                    {
                        dt2 = null;
                    }
                }
            }
            // CF122 position 1 puts an image at the top.
            if (clsConfig.codevals("CF122", 1) == "1")
            {
                _arr.Add(DocumentPrinter.GetContent("IMAGE", "", ""));
            }

            // Centers _name in FONT3 after a blank line, then restores left alignment and FONT1.
            _arr.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            _arr.Add(DocumentPrinter.GetContent("STR", "", ""));
            _arr.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
            _arr.Add(DocumentPrinter.GetContent("STR", "", _name));
            _arr.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            // Reprint and update each add their own reversed banner (messages 5309 and 6274), so
            // both can appear together.
            if (isReprint)
            {
                _arr.Add(DocumentPrinter.GetContent("STR", "", ""));
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                _arr.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("5309")));
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                _arr.Add(DocumentPrinter.GetContent("STR", "", ""));
            }
            if (isUpdate)
            {
                _arr.Add(DocumentPrinter.GetContent("STR", "", ""));
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                _arr.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("6274")));
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                _arr.Add(DocumentPrinter.GetContent("STR", "", ""));
            }            
            // Prints PERSON right-aligned in FONT2 below a separator, then restores FONT1 and left
            // alignment.
            if (dt2 != null && clsConfig.codevals("CF122", 12) == "1")
            {
                _arr.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));   //예약자
                _arr.Add(DocumentPrinter.GetContent("FORMAT", "FAR", ""));
                _arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5698") + " : " +
                    dt2.Rows[0]["PERSON"].ToString()));
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                _arr.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            }

            // A rush order gets a reversed banner in FONT2.
            if (Rush)
            {
                _arr.Add(DocumentPrinter.GetContent("STR", "", ""));
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                _arr.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("5482")));//[5482]"서둘러 주세요"
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                _arr.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            }

            // Car Number
            string car_number = clsDBProcess.DBSelect(string.Format(@"SELECT CAR_NUMBER FROM ORDER_H WHERE SALEDATE + CHECK_NO = '{0}'",
                checkNoSql), true);
            // A non-empty car number is printed in BOLD4 in place of the separator. Without one,
            // the separator is printed only when position 14 is "0".
            if (!String.IsNullOrEmpty(car_number))
            {
                _arr.Add(DocumentPrinter.GetContent("FONT", "BOLD4", ""));
                _arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6585") + " : " + car_number));
            }
            else if(clsConfig.codevals("CF122", 14) == "0")
            {
                _arr.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
            }

            // Position 14 "0" prints the table block. That is a second-language table name when
            // one can be printed, then the primary-language name and part of the check number on
            // one ALIGNDOUBLE line.
            if (clsConfig.codevals("CF122", 14) == "0")
            {
                // Table Name / Check. NO : Print in 2 Language if available
                _arr.Add(DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                if (PrintTranslation.CanPrintInSecondLanguage)
                {
                    _arr.Add(DocumentPrinter.GetContent("STR", "", PrintTranslation.GetWordBySecondaryLanguage(_tablename)));
                }
                //tabe name 2번쨰줄
                _arr.Add(DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                // Substring(8, 5) takes the five characters after the first eight, so _checkno
                // must be at least 13 characters long.
                _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                    Str2Content(PrintTranslation.GetWordByPrimaryLanguage(_tablename),
                    _checkno.Substring(8, 5))));
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            }

            // BUSI_TYPE "A" adds a line with a label and the FIRST_DATE value. The label is
            // message 5050 when ORDER_DEL has rows for this check and message 6662 when the count
            // is "0".
            if (clsDBProcess.DBSelect(
                string.Format(@"SELECT BUSI_TYPE FROM ORDER_H WHERE SALEDATE + CHECK_NO='{0}'", checkNoSql),
                true) == "A")
            {
                builder.AddLine(1);
                string strFirstdate = string.Empty;
                string rowCnt = clsDBProcess.DBSelect(
                    string.Format(@"SELECT COUNT(*) FROM ORDER_DEL WHERE SALEDATE + CHECK_NO='{0}'", checkNoSql), true);
                if (rowCnt != "0")
                {
                    strFirstdate = clsConfig.getprintmsg("5050");
                }
                else
                {
                    strFirstdate = clsConfig.getprintmsg("6662");
                }

                string firstdate = clsDBProcess.DBSelect(
                   string.Format(@"SELECT FIRST_DATE FROM ORDER_H WHERE SALEDATE + CHECK_NO='{0}'", checkNoSql),
                   true);
                // 주문시간
                PrintLineInTwoLanguages(_arr, strFirstdate + ": " + clsUtil.str2datetime(firstdate), null, null, Alignment.Left);

            }
            // Prints the customer block only when the customer row was loaded and its name is not
            // empty.
            if (dt != null)
            {
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                DataRow dr = dt.Rows[0];
                _arr.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                if (dr["NAME"].ToString() != "")
                {
                    var customerName = dr["NAME"].ToString().Trim();
                    _arr.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    string sourceType;
                    // Maps the order source to a suffix. Sources not listed, along with the two
                    // listed last, get an empty suffix.
                    switch (placeType)
                    {
                        case Models.Enum.SourceTypeEnum.도착전주문:
                            sourceType = "(Call Center)";
                            break;
                        case Models.Enum.SourceTypeEnum.Kiosk:
                            sourceType = "(POPs Cloud)";
                            break;
                        case Models.Enum.SourceTypeEnum.사장님전용앱:
                        case Models.Enum.SourceTypeEnum.배달앱:
                            sourceType = "(POPsW+ Order)";
                            break;
                        case Models.Enum.SourceTypeEnum.MyPOPs:
                            sourceType = "(MyPOPs Order)";
                            break;
                        case Models.Enum.SourceTypeEnum.점원POS:
                        case Models.Enum.SourceTypeEnum.포스기:
                        default:
                            sourceType = "";
                            break;
                    }

                    // Passes 1 as the last argument only when a suffix exists, otherwise null. A
                    // second-language copy of the name line follows when available.
                    builder.AddDoubleAlignmentRichString(clsConfig.getprintmsg("6087") + " : " + customerName, sourceType, null, sourceType != "" ? (int?)1 : null);
                    if (PrintTranslation.CanPrintInSecondLanguage)
                    {
                        PrintLineInSecondaryLanguage(_arr, clsConfig.getprintmsg("6087") + " : " + customerName, null, null, Alignment.Left);
                    }
                }
            }
            // Ends in FONT1 with a separator, so whatever follows the header starts in the body
            // font.
            _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            _arr.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
        }

    }
}
