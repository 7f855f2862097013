/*
 * Appends the closing section of a printed receipt to a list of printer command rows. It uses both
 * DocumentPrinter.GetContent rows and a ReceiptBuilder built over the same list. InsertTail reads
 * the order header fields it needs from ORDER_H by sale date and check number. It then emits the
 * pager number, the service provider and card sale type, the print time and server name, the
 * customer name, an optional table line and the order note. When CF122 flags allow, it ends with a
 * list of other items, where rows with a negative count print in reverse style under a heading
 * message. Labels come from getprintmsg message codes, and layout switches come from CF122
 * positions.
 */
using ZENMETOR.Util;
using PrintXP.POSPrinter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using static ZENMETOR.Util.clsConfig;
using static ZENMETOR.Util.clsDBProcess;
using static ZENMETOR.Util.clsUtil;
using static POPsAPI.Helper.Util;
using Alignment = POPsAPI.Helper.Alignment;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {

        #region Print Etc
        /// <summary>
        /// Rows are appended in print order, so the order of the blocks below is their order on
        /// paper. listOthers is an ArrayList of ArrayLists of string[] rows, and a null or empty
        /// listOthers skips the item section.
        /// </summary>
        private void InsertTail(List<string[]> _arr, string custinfo, string _tablename, string _saledate, string _checkno, POPs.TABLEINFO m_tinfo, ArrayList listOthers = null)
        {
            // The builder is created over _arr, and its calls are interleaved with direct _arr.Add
            // calls throughout the method.
            var _receiptBuilder = new Helper.ReceiptBuilder<DocumentPrinter>(_arr);

            // Both keys are escaped once here and reused in every ORDER_H query below. The raw
            // _saledate and _checkno still go to GetPagerNumber and to the table line.
            string saledateSql = EscapeSqlLiteral(_saledate);
            string checknoSql = EscapeSqlLiteral(_checkno);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"SELECT SERVER_EMPCODE FROM ORDER_H ");
            sb.AppendLine(string.Format(@"WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", saledateSql, checknoSql));
            // The server employee code is read now but is turned into a name with getempname only
            // on the time line further down.
            string EMPCODE = clsDBProcess.DBSelect(sb.ToString(), true);
            // A null or empty pager value skips this block. Otherwise a line is added and the
            // pager label and value are added as a centred rich string.
            var bell = Helper.Util.GetPagerNumber(_saledate, _checkno);

            if (!string.IsNullOrEmpty(bell))
            {
                _receiptBuilder.AddLine(1);
                _receiptBuilder.AddRichString(clsConfig.getprintmsg("6249") + " : " + bell, null, 2, Alignment.Middle);
            }

            // The payment block prints only for orders with a non-blank service provider code. A
            // blank code also skips the PAID and PAYCARD reads.
            string spCode = clsDBProcess.DBSelect($"SELECT SPROVIDER_CODE FROM ORDER_H WHERE SALEDATE='{saledateSql}' AND CHECK_NO='{checknoSql}'", true);
            if (!string.IsNullOrWhiteSpace(spCode))
            {
                string CardSaleType = string.Empty;
                string paid = clsDBProcess.DBSelect($"SELECT PAID FROM ORDER_H WHERE SALEDATE='{saledateSql}' AND CHECK_NO='{checknoSql}'", true);
                string paycard = clsDBProcess.DBSelect($"SELECT PAYCARD FROM ORDER_H WHERE SALEDATE='{saledateSql}' AND CHECK_NO='{checknoSql}'", true);
                // PAID "1" with PAYCARD 1 gives message 6854, and PAID "1" with PAYCARD 2 gives
                // 6855. PAID "1" with any other PAYCARD leaves the label empty, and any PAID other
                // than "1" gives 1973. For example, PAID "1" with PAYCARD "2" prints the 6855
                // text.
                if (paid == "1")
                {
                    if (ZENMETOR.Util.clsUtil.str2int32(paycard) == 1)
                    {
                        CardSaleType = ZENMETOR.Util.clsConfig.getprintmsg("6854");
                    }
                    else if (ZENMETOR.Util.clsUtil.str2int32(paycard) == 2)
                    {
                        CardSaleType = ZENMETOR.Util.clsConfig.getprintmsg("6855");
                    }
                }
                else
                {
                    CardSaleType = ZENMETOR.Util.clsConfig.getprintmsg("1973");
                }

                // The provider name is looked up by the escaped provider code. The name and the
                // card sale type print centred in FONT3, framed by empty STR rows.
                string spName = clsDBProcess.DBSelect($@"SELECT [NAME] FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE='{EscapeSqlLiteral(spCode)}'", true);
                _arr.Add(DocumentPrinter.GetContent("STR"));
                _arr.Add(DocumentPrinter.GetContent("FORMAT", "CENTER"));
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT3"));
                _arr.Add(DocumentPrinter.GetContent("STR", "MEMO", clsConfig.getprintmsg("6099") + " : " + spName + "\n"));
                _arr.Add(DocumentPrinter.GetContent("STR", "MEMO", CardSaleType + "\n"));
                _arr.Add(DocumentPrinter.GetContent("STR"));
            }

            _arr.Add(DocumentPrinter.GetContent("STR", "LINE1"));
            // The time on the left is the moment of printing, not a time stored on the order. The
            // server name goes on the right through Str2Content and ALIGNDOUBLE.
            _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(System.DateTime.Now.ToString(), clsUtil.getempname(EMPCODE))));
            // customerName is not a parameter of this method. The font switches to FONT2 for this
            // line and back to FONT0 after it.
            if (!string.IsNullOrEmpty(customerName))
            {
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT2"));
                _arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5519") + " : " + customerName));
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT0"));
            }
            // CF122 position 14 set to "1" adds a separator and a FONT3 line with the table name
            // and a short check reference.
            if (codevals("CF122", 14) == "1")
            {
                _arr.Add(DocumentPrinter.GetContent("STR", "LINE1"));
                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT3"));
                // The right side takes five characters from index 8 of the joined sale date and
                // check number. With an eight-character sale date and check number "00123", this
                // yields "00123". A joined length under 13 makes Substring throw
                // ArgumentOutOfRangeException.
                _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_tablename, (_saledate + _checkno).Substring(8, 5))));
            }
            // The order note is read in its own query and prints bold and centred only when it has
            // non-whitespace text.
            string order_note = clsDBProcess.DBSelect($@"SELECT NOTE FROM ORDER_H WHERE SALEDATE = '{saledateSql}' AND CHECK_NO = '{checknoSql}'", true);
            if(!string.IsNullOrWhiteSpace(order_note))
            {
                _arr.Add(DocumentPrinter.GetContent("STR"));
                _arr.Add(DocumentPrinter.GetContent("FORMAT", "CENTER"));
                _arr.Add(DocumentPrinter.GetContent("FONT", "BOLD2"));
                _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", clsConfig.getprintmsg("6029") +" : " + order_note));
                _arr.Add(DocumentPrinter.GetContent("STR"));
            }

            // The item section needs CF122 position 18 set to "1" and at least one group in
            // listOthers.
            if (codevals("CF122", 18) == "1" && listOthers != null && listOthers.Count > 0)
            {
                // PRECISION2 (CF122 position 15) decides whether the secondary text in field 9
                // prints under an item line. Only the positive-count garnish line in the field-4
                // "0" branch prints that text without this check.
                bool PRECISION2 = codevals("CF122", 15) == "1";
                _receiptBuilder.AddDobuleLine();
                _receiptBuilder.AddEmptyLine();
                _receiptBuilder.AddRichString(clsConfig.getprintmsg("6336") + ":", null, 1, Alignment.Left);
                PrintOrderHeader(_arr, "Amount");
                string UNITFORMAT = @"#,##0";
                // The monetary unit name is the code value named by CF118 position 5. It is
                // appended to the quantities of monetary rows further down.
                string monetaryUnitNames = codeval(codevals("CF118", 5));
                for (int k = 0; k < listOthers.Count; k++)
                {
                    // Fields read per row: 1 is the count, 2 the name (which may carry a "[["
                    // suffix), 4 the row kind, 5 the fallback text, 6 an integer that widens
                    // spacing above 1, 7 the unit flag, 9 the secondary text, and 10 or 12 the
                    // unit code depending on length.
                    foreach (string[] _datas in (ArrayList)listOthers[k])
                    {
                        string item_precision2 = "";
                        // The right-hand amount needs a row longer than 10 fields, a non-empty
                        // field 10 and CF122 position 16 set to "1". double.Parse throws on a
                        // non-numeric field 10.
                        if (_datas.Length > 10)
                        {
                            if (!string.IsNullOrEmpty(_datas[10]?.ToString()) && codevals("CF122", 16) == "1")
                            {
                                item_precision2 = POPsAPI.Helper.Util.GetNumberByCurrentPrecision(double.Parse(_datas[10]));
                            }
                        }
                        double cnt = 0;
                        string qty = "";
                        cnt = str2float(_datas[1]);
                        string unitCode = string.Empty;
                        // Rows longer than 11 fields take the unit code from field 12, and shorter
                        // rows take it from field 10. In an 11-field row, field 10 therefore
                        // serves as both the amount above and the unit code here.
                        if (_datas.Length > 11)
                        {
                            unitCode = _datas[12]?.ToString();
                        }
                        else
                        {
                            unitCode = _datas[10]?.ToString();
                        }
                        // A non-blank unit code, or field 7 equal to "1", formats the count with
                        // GetUnitFormat for that unit. A zero count leaves qty empty in both
                        // branches.
                        if (!string.IsNullOrWhiteSpace(unitCode) || _datas[7] == "1")
                        {
                            if (!string.IsNullOrEmpty(_datas[1]))
                            {
                                if (cnt != 0)
                                {
                                    qty = cnt.ToString(GetUnitFormat(unitCode));
                                }
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(_datas[1]))
                            {
                                if (cnt != 0)
                                    qty = cnt.ToString();
                            }
                            // Rows of exactly 11 or 13 fields count as monetary when the field
                            // three from the end (index 8 or 10) is "1". The count is then
                            // reformatted with #,##0 and the unit name appended, so 1500 becomes
                            // "1,500", a space and the name. The name is appended even for a zero
                            // count, which leaves a leading space.
                            if (_datas.Length == 11 || _datas.Length == 13)
                            {
                                if (!string.IsNullOrEmpty(_datas[_datas.Length - 3]) && _datas[_datas.Length - 3] == "1")
                                {
                                    if (cnt != 0)
                                        qty = cnt.ToString(UNITFORMAT);

                                    if (!string.IsNullOrEmpty(monetaryUnitNames) && monetaryUnitNames != "")
                                        qty = qty + " " + monetaryUnitNames;
                                }
                            }
                        }

                        // Zero and positive counts print normally. Negative counts take the else
                        // branch, which prints every line in reverse style.
                        if (cnt >= 0)
                        {
                            // A row without a name prints its field 5 text indented by four
                            // spaces.
                            if (string.IsNullOrEmpty(_datas[2]))
                            {
                                _receiptBuilder.AddRichString("    " + _datas[5], boldSize: 1, alignment: Alignment.Left);
                            }
                            else
                            {
                                if (_datas[4] == "0")
                                {
                                    // An empty quantity becomes four spaces before RecpForm2 pads
                                    // it, so the name still follows a quantity-width prefix.
                                    if (string.IsNullOrEmpty(qty))
                                    {
                                        qty = "    ";
                                    }

                                    // A name with a "[[" suffix is cut before it, and the
                                    // character just before "[[" is dropped as well, so "Fries
                                    // [[x" prints as "Fries". A "[[" at index 0 gives a negative
                                    // length, and Substring throws.
                                    if (_datas[2].IndexOf("[[") >= 0)
                                    {
                                        //Garnish
                                        string OrdName = _datas[2].Substring(0, (_datas[2].IndexOf("[[") - 1));
                                        _receiptBuilder.AddDoubleAlignmentRichString(RecpForm2(qty, -3) + OrdName, item_precision2, 2, 1);
                                        // PrintSecondNameOfItem gets the full field 2, including
                                        // any "[[" suffix.
                                        PrintSecondNameOfItem(_arr, _datas[2]);
                                        if (!string.IsNullOrEmpty(_datas[9]))
                                        {
                                            _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm("  ", _datas[9], true)));
                                        }

                                    }
                                    else
                                    {
                                        _receiptBuilder.AddDoubleAlignmentRichString(RecpForm2(qty,-3) + _datas[2], item_precision2, 2, 1);
                                        PrintSecondNameOfItem(_arr, _datas[2]);
                                        if (!string.IsNullOrEmpty(_datas[9]) && PRECISION2)
                                        {
                                            _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm("  ", _datas[9], true)));
                                        }
                                    }
                                    // FONT1 is emitted after each kind "0" item line in the
                                    // positive branch.
                                    _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1"));
                                }
                                else
                                {
                                    if ((_datas[2] != null) && (_datas[2] != ""))
                                    {

                                        string preFix = "    ";
                                        string printText = _datas[2];
                                        // Kind "1" rows print only the name in angle brackets,
                                        // without a quantity, such as "< Sauce >".
                                        if (_datas[4] == "1")
                                        {
                                            if (_datas[2].IndexOf("[[") >= 0)
                                            {
                                                string optionCode = _datas[2].Substring(_datas[2].IndexOf("[[") + 3);
                                                printText = _datas[2].Substring(0, (_datas[2].IndexOf("[[") - 1));
                                            }

                                            _arr.Add(DocumentPrinter.GetContent("STR", "", "< " + printText + " >"));
                                            if (!string.IsNullOrEmpty(_datas[9]) && PRECISION2)
                                            {
                                                _arr.Add(DocumentPrinter.GetContent("STR", "", "< " + _datas[9] + " >"));
                                            }
                                        }
                                        else
                                        {
                                            if (_datas[2].IndexOf("[[") >= 0)
                                            {
                                                //Garnish
                                                string OrdName = _datas[2].Substring(0, _datas[2].IndexOf("[[") - 1);
                                                _receiptBuilder.AddRichString(preFix + qty + " " + OrdName, 1, 1);
                                                if (!string.IsNullOrEmpty(_datas[9]) && PRECISION2)
                                                {
                                                    _receiptBuilder.AddRichString(preFix + "  " + _datas[9], 1, 1);
                                                }
                                            }
                                            else
                                            {
                                                // When field 6 is above 1, the quantity and the name
                                                // are separated by three spaces instead of one.
                                                // Convert.ToInt32 throws here on an empty or
                                                // non-numeric field 6.
                                                if (Convert.ToInt32(_datas[6]) > 1)
                                                    _receiptBuilder.AddRichString(preFix + qty + "   " + _datas[2], 1, 1);
                                                else
                                                    _receiptBuilder.AddRichString(preFix + qty + " " + _datas[2], 1, 1);
                                                if (!string.IsNullOrEmpty(_datas[9]) && PRECISION2)
                                                    _receiptBuilder.AddRichString(preFix + "  " + _datas[9], 1, 1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        _arr.Add(DocumentPrinter.GetContent("STR", "", qty + " " + _datas[2]));
                                        if (!string.IsNullOrEmpty(_datas[9]) && PRECISION2)
                                        {
                                            _receiptBuilder.AddRichString("  " + _datas[9], 1, 1);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Field 6 is tested for empty here and in the heading check below.
                            // Convert.ToInt32 reads field 4 without that guard, so an empty or
                            // non-numeric value there throws FormatException.
                            if (((_datas[6]) != "") && (Convert.ToInt32(_datas[6]) > 1))
                            {
                                // For a negative row with field 6 above 1, the quantity is blanked
                                // so that only the name prints.
                                qty = "";
                            }

                            // The heading message 5373 prints before each negative row whose field
                            // 4 is below 2 and whose field 6 is empty or below 2. Consecutive rows
                            // of this kind therefore each get their own heading.
                            if (Convert.ToInt32(_datas[4]) < 2 && ((_datas[6]) == "" || Convert.ToInt32(_datas[6]) < 2))
                            {
                                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1"));
                                _arr.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("5373")));
                                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1"));
                            }

                            // A negative row without a name prints its field 5 text as a FONT2
                            // memo and then returns to FONT1.
                            if (string.IsNullOrEmpty(_datas[2]))
                            {
                                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT2"));
                                _arr.Add(DocumentPrinter.GetContent("STR", "MEMO", _datas[5]));
                                _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1"));
                            }
                            else
                            {
                                if (_datas[4] == "0")
                                {
                                    // Unlike the positive branch, the garnish secondary text here
                                    // prints only when PRECISION2 is set. Both lines are laid out
                                    // by RecpForm, with the quantity or a single space on the
                                    // left.
                                    if (_datas[2].IndexOf("[[") >= 0)
                                    {
                                        //Garnish
                                        string OrdName = _datas[2].Substring(0, _datas[2].IndexOf("[[") - 1);
                                        _arr.Add(DocumentPrinter.GetContent("STR", "REVR", RecpForm(qty, OrdName, true)));
                                        if (!string.IsNullOrEmpty(_datas[9]) && PRECISION2)
                                        {
                                            _arr.Add(DocumentPrinter.GetContent("STR", "REVR", RecpForm(" ", _datas[9], true)));
                                        }
                                    }
                                    else
                                    {
                                        _arr.Add(DocumentPrinter.GetContent("STR", "REVR", RecpForm(qty, _datas[2], true)));
                                        if (!string.IsNullOrEmpty(_datas[9]) && PRECISION2)
                                        {
                                            _arr.Add(DocumentPrinter.GetContent("STR", "REVR", RecpForm(" ", _datas[9], true)));
                                        }
                                    }

                                }
                                else
                                {
                                    if ((_datas[2] != null) && (_datas[2] != ""))
                                    {
                                        string preFix = "    ";
                                        string printText = _datas[2];
                                        // Kind "1" negative rows print "< name >" in reverse
                                        // style, and this branch adds no secondary text line.
                                        if (_datas[4] == "1")
                                        {
                                            if (_datas[2].IndexOf("[[") >= 0)
                                            {
                                                printText = _datas[2].Substring(0, (_datas[2].IndexOf("[[") - 1));
                                            }

                                            _arr.Add(DocumentPrinter.GetContent("STR", "REVR", "< " + printText + " >"));
                                        }
                                        else
                                        {
                                            if (_datas[2].IndexOf("[[") >= 0)
                                            {
                                                //Garnish
                                                string OrdName = _datas[2].Substring(0, _datas[2].IndexOf("[[") - 1);
                                                _arr.Add(DocumentPrinter.GetContent("STR", "REVR", preFix + qty + " " + OrdName));
                                                if (!string.IsNullOrEmpty(_datas[9]) && PRECISION2)
                                                {
                                                    _arr.Add(DocumentPrinter.GetContent("STR", "REVR", preFix + "  " + _datas[9]));
                                                }
                                            }
                                            else
                                            {
                                                // The spacing rule matches the positive branch:
                                                // three spaces after the quantity when field 6 is
                                                // above 1, and one space otherwise.
                                                if (Convert.ToInt32(_datas[6]) > 1)
                                                    _arr.Add(DocumentPrinter.GetContent("STR", "REVR", preFix + qty + "   " + _datas[2]));
                                                else
                                                    _arr.Add(DocumentPrinter.GetContent("STR", "REVR", preFix + qty + " " + _datas[2]));
                                                if (!string.IsNullOrEmpty(_datas[9]) && PRECISION2)
                                                    _arr.Add(DocumentPrinter.GetContent("STR", "REVR", preFix + "  " + _datas[9]));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        _arr.Add(DocumentPrinter.GetContent("STR", "REVR", qty + " " + _datas[2]));
                                        if (!string.IsNullOrEmpty(_datas[9]) && PRECISION2)
                                        {
                                            _arr.Add(DocumentPrinter.GetContent("STR", "REVR", "  " + _datas[9]));
                                        }
                                    }

                                    // FONT1 is restored here only after negative rows of a kind
                                    // other than "0". Kind "0" negative rows do not emit it.
                                    _arr.Add(DocumentPrinter.GetContent("FONT", "FONT1"));
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
