/*
 * Builds kitchen-printer tickets for one printer key from order rows and sends each ticket to that
 * printer. DirectPrit_Kitchen looks up the printer name and model for the key and takes that key's
 * rows from _retsl. Unless the model is MD210, it lays the rows out by _makeoption: option 0 makes
 * one ticket per group of rows, and option 1 makes one ticket when a sale date is given and one
 * ticket per group when it is not. Each ticket is a List<string[]> of font and text entries,
 * written directly or through a ReceiptBuilder bound to that list, with InsertHeader at the start
 * and InsertTail at the end. Finished tickets are queued and then printed one DocumentPrinter at a
 * time, using the CF122 multi-row count.
 */
using ZENMETOR.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Models;
using PrintXP.POSPrinter;
using Models.KitchenMemo;
using CALDEFEN;
using POPs;
using POPsAPI.Helper;
using Models.Enum;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {


        #region 키친 프린트
        /// <summary>
        /// _cukey must be a key of _basname, _basmodel and _retsl. For a missing key the SortedList
        /// indexer yields null, and then the ToString calls or the foreach over retro throw. Each
        /// row is a string array read by position: 1 is the quantity, 2 the item text, 3 a grouping
        /// key, 4 and 6 choose the layout, 5 is the text of a memo line, 8 adds a trailing " *",
        /// and 9 is the second-language name. Elements 10 to 12 carry price, grouping and unit
        /// data, depending on the path. A _makeoption other than 0 or 1 builds no ticket, so
        /// nothing is printed.
        /// </summary>
        public void DirectPrit_Kitchen(SortedList _basname, SortedList _basmodel, SortedList _retsl, int _makeoption, string _tablename, string _saledate, string _check_no, bool _AllCanceled, string _custinfo, bool _Rush, OrderList _ordList, string _sqtyformat, string _unit, bool _kitchenDualLang, string _cukey, TABLEINFO _m_tinfo, bool isReprint, bool isUpdate)
        {
            #region <<.. 기본적인 정보 셋팅 ..>>


            string format = string.Empty;
            clsConfig.getformat("110", ref format);
            // Queue of finished ticket documents. The print loop at the end sends them in the
            // order they were added.
            ArrayList arrlistdoc = new ArrayList();

            // Multi-row count from CF122 entry 3, handed to every PrintData call at the end.
            // Convert.ToInt32 throws on a non-numeric setting, so this config value must hold an
            // integer.
            int ln = System.Convert.ToInt32(clsConfig.codevals("CF122", 3));

            //필요 데이터 준비
            List<string[]> doc = new List<string[]>();
            doc.Clear();


            // rb writes into the list it was built with. Whenever doc is replaced by a new list,
            // rb is rebuilt next to it; otherwise its lines would land in the previous ticket.
            ReceiptBuilder<DocumentPrinter> rb = new ReceiptBuilder<DocumentPrinter>(doc);
            string prname = _basname[_cukey].ToString();
            // Model name for this key; the value MD210 turns off every layout below.
            string model = _basmodel[_cukey].ToString();
            // Background style handed to AddChangePrintMsg. It is "REVR" unless CF122 entry 7 is
            // "1", which selects "COLOR".
            string bgcolor = "REVR";

            //칼라 Back Ground설정
            if (!string.IsNullOrEmpty(clsConfig.codevals("CF122", 7)) && clsConfig.codevals("CF122", 7) == "1")
            {
                bgcolor = "COLOR";
            }
            //프린터 이름이 Config 내부에 없으면 
            if (string.IsNullOrEmpty(prname))
            {
                // An empty configured name falls back to the value clsConfig.codeval stores under
                // the printer key itself.
                prname = clsConfig.codeval(_cukey);
            }

            // Rows for this printer only; every layout path below reads from this list.
            ArrayList retro = (ArrayList)_retsl[_cukey];

            // Row lists of every other printer key, passed to InsertTail on each ticket. It stays
            // empty when _retsl holds only this key.
            ArrayList other = new ArrayList();
            if (_retsl.OfType<DictionaryEntry>().Where(m => m.Key.ToString() != _cukey).Select(m => m.Value).Count() > 0)
            {
                // AddRange gets an array of ArrayLists, so each other printer's list becomes one
                // element rather than being flattened into rows.
                other.AddRange(_retsl.OfType<DictionaryEntry>().Where(m => m.Key.ToString() != _cukey)
                                                       .Select(m => m.Value).Cast<ArrayList>().ToArray());
            }

            // Scratch holder for item text cut before a "[[" marker. Several branches below reuse
            // it.
            string memo1;
            #endregion

            #region 옵션 3개인 프린팅 방법 
            // For model MD210 the whole layout is skipped. arrlistdoc stays empty, so nothing is
            // printed.
            if (model != "MD210")
            {
                #region [Make Option =0]
                //체크별로 
                if (_makeoption == 0)
                {
                    // Groups this printer's rows so that each group becomes one ticket. With a
                    // sale date the key is element 3 alone; without one it is elements 10, 11 and
                    // 3 joined. SortedList keeps its keys sorted, so tickets print in key order,
                    // while rows keep their input order within a group.
                    SortedList uc = new SortedList();

                    //배열에 담겨잇는 내용들을 다시 sortedList에 집어넣는 코드
                    //(즉 키가 있으면 추가해주고 아니면 키를 생성해서 ArrayList에 추가해준다)
                    foreach (string[] row in retro)
                    {
                        if (_saledate != "")
                        {
                            // The first row with a key starts a new group list, and later rows
                            // with the same key are appended to it.
                            if (!uc.ContainsKey(row[3]))
                            {
                                ArrayList a1 = new ArrayList();
                                a1.Add(row);
                                uc.Add(row[3], a1);
                            }
                            else
                            {
                                ((ArrayList)(uc[row[3]])).Add(row);
                            }

                        }
                        else
                        {
                            // Without a sale date the key starts with elements 10 and 11. Its
                            // first 13 characters later serve as the check number in the header.
                            if (!uc.ContainsKey(row[10] + row[11] + row[3]))
                            {

                                ArrayList a1 = new ArrayList();
                                a1.Add(row);
                                uc.Add(row[10] + row[11] + row[3], a1);
                            }
                            else
                            {
                                ((ArrayList)(uc[row[10] + row[11] + row[3]])).Add(row);
                            }
                        }


                    }


                    // One ticket per group, in sorted key order.
                    foreach (string key in uc.Keys)
                    {
                        // Fresh document per group. rb is rebound to it on the next line so that
                        // price lines go to this ticket.
                        doc = new List<string[]>();
                        rb = new ReceiptBuilder<DocumentPrinter>(doc);
                        //넘어온 배열을 바탕으로 리스트를 만든다
                        ArrayList row1 = (ArrayList)uc[key];
                        if (_saledate != "")
                        {
                            // With a sale date every group uses the table name and the sale date
                            // plus check number. The place type is derived from the sale date and
                            // check number.
                            InsertHeader(doc, prname, _tablename, _saledate + _check_no, _Rush, isReprint, isUpdate, Helper.Util.GetPlaceType(_saledate, _check_no));
                        }
                        else
                        {
                            // Without a sale date the table name comes from element 12 of the
                            // group's first row, and the check number is the first 13 characters
                            // of the group key; the source is fixed to QuickOut. A key shorter
                            // than 13 characters makes Substring throw
                            // ArgumentOutOfRangeException.
                            InsertHeader(doc, prname, ((string[])row1[0])[12], key.Substring(0, 13), _Rush, isReprint, isUpdate, SourceTypeEnum.QuickOut);
                        }

                        //    여기에 Kitchen Prt에 가격 표시 추가 옵션 추가
                        if (clsConfig.codevals("CF122", 16) == "1")
                        {
                            // A unit-price column header is added when CF122 entry 16 is "1". The
                            // same flag decides below whether each row shows its price.
                            PrintOrderHeader(doc, "Unit Price");
                        }
                        // A fully cancelled order gets a reversed banner in FONT3, and then FONT1
                        // is restored for the rows.
                        if (_AllCanceled)
                        {
                            doc.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("5337")));
                            doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }

                        #region <<.. 칸 헤더 끝 ..>>

                        // Each row takes one of three layouts. Empty item text prints the memo in
                        // element 5, element 4 equal to "0" prints a main item line, and any other
                        // element 4 prints a sub line. Rows with a negative quantity, and every
                        // row of a cancelled order, take the reversed variants in the else branch.
                        foreach (string[] row in row1)
                        {
                            // price method by admin
                            string cukeyData = string.Empty;
                            // The price text for the right-hand column is filled only when the row
                            // has more than 10 elements, element 10 is set and prices are switched
                            // on. double.Parse throws if element 10 is not a number. Without a
                            // sale date, element 10 is also part of the group key.
                            if (row.Length > 10)
                            {
                                if (!string.IsNullOrEmpty(row[10]?.ToString()) && clsConfig.codevals("CF122", 16) == "1")
                                {
                                    cukeyData = Helper.Util.GetNumberByCurrentPrecision(double.Parse(row[10].ToString()));
                                }
                            }

                            double qty = 0;
                            string qtyStr = "";
                            string extraMsg = "";
                            // Any text in element 8 marks the item with a trailing " *".
                            if (row.Length > 8 && !string.IsNullOrEmpty(row[8]))
                                extraMsg = " *";

                            // The numeric quantity decides between the normal and reversed layouts
                            // below. A zero quantity leaves the quantity text empty.
                            qty = clsUtil.str2float(row[1]?.ToString());
                            //[CF122] Config 3[Multi Row Count(1~8)] > 8[Decimal of Unit Qty]
                            //요리별 단위별 포맷
                            if ((!string.IsNullOrWhiteSpace(row.ElementAtOrDefault(12))) || row[7] == "1")
                            {
                                // A unit type in element 12, or element 7 equal to "1", formats
                                // the quantity with whatever format GetUnitFormat returns for that
                                // unit type. ElementAtOrDefault yields null for rows shorter than
                                // 13, so short rows raise no index error.
                                if ((!string.IsNullOrEmpty(row[1])) && qty != 0)
                                    qtyStr = qty.ToString(Helper.Util.GetUnitFormat(row.ElementAtOrDefault(12)));

                            }
                            else
                            {
                                    // Otherwise a non-zero quantity prints with its default
                                    // ToString form.
                                    if ((!string.IsNullOrEmpty(row[1])) && qty != 0)
                                        qtyStr = qty.ToString();
                                // The element three places from the end is element 7 for a
                                // 10-element row and element 10 for a 13-element row. When it is
                                // "1", the quantity uses _sqtyformat and _unit is appended. With a
                                // zero quantity only the unit is appended, giving " kg" for a
                                // _unit of "kg".
                                if (row.Length == 10 || row.Length == 13)
                                    if (!string.IsNullOrEmpty(row[row.Length - 3]) && row[row.Length - 3] == "1")
                                    {
                                        if (qty != 0)
                                            qtyStr = qty.ToString(_sqtyformat);
                                        if (!string.IsNullOrEmpty(_unit) && _unit != "")
                                        {
                                            qtyStr = qtyStr + " " + _unit;
                                        }
                                    }
                            }

                            // Non-negative quantities on an order that is not fully cancelled
                            // print in the normal style. Everything else falls to the reversed
                            // else branch.
                            if (qty >= 0 && !_AllCanceled)
                            {
                                //memo.
                                #region <<.. 소계문이나, 가상 제조 쪽에서 작동 ..>>
                                if (string.IsNullOrEmpty(row[2]))
                                {
                                    // Memo line: element 5 indented four spaces in FONT2. FONT1 is
                                    // restored so the next row starts from the base font.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                                    doc.Add(DocumentPrinter.GetContent("STR", "MEMO", "    " + row[5]));
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                }

                                #endregion
                                #region <<.. 제조 기본 프린트 makeoption : 0 ..>>
                                else if (row[4] == "0" && !_AllCanceled)
                                {
                                    // A main item with no quantity text gets four spaces in place
                                    // of the quantity.
                                    if (string.IsNullOrEmpty(qtyStr))
                                    {
                                        qtyStr = "    ";
                                    }

                                    // The change message is added only when element 6 is empty or
                                    // below 1. A non-empty, non-numeric element 6 makes
                                    // Convert.ToInt32 throw.
                                    if (string.IsNullOrEmpty(row[6]) || Convert.ToInt32(row[6]) < 1)
                                        AddChangePrintMsg(doc, row, _ordList, bgcolor);

                                    doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                    // Item text with a "[[" marker is split in two. The part
                                    // before it loses the one character just ahead of the marker,
                                    // and the part after skips the marker plus one more character:
                                    // "Burger [[ 12" gives "Burger" and "12". The marker must not
                                    // start the text or be among its last three characters, or
                                    // Substring throws.
                                    if (row[2].IndexOf("[[") >= 0)
                                    {
                                        memo1 = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                        string extMenu = row[2].Substring(row[2].IndexOf("[[") + 3);
                                        doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                        // The extra number prints on its own BOLD1 line, labelled
                                        // with message 2451, above the item line.
                                        doc.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("2451") + "#: " + extMenu));

                                        // Item line with the quantity and cut name on the left and
                                        // the price text on the right, written through rb into
                                        // this ticket.
                                        rb.AddDoubleAlignmentRichString(RecpForm(qtyStr, memo1, true), cukeyData, null, 2);
                                        // PrintSecondNameOfItem receives the full item text,
                                        // marker part included.
                                        PrintSecondNameOfItem(doc, row[2]);
                                        // The second-language name in element 9 prints only when
                                        // it is set and dual-language kitchen printing is on. The
                                        // same test guards every element 9 line below.
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "", RecpForm("  ", row[9], true)));
                                        }
                                    }
                                    else
                                    {
                                        // Without a marker, the quantity goes through RecpForm2
                                        // with -3, followed by the full item text, with the price
                                        // text on the right.
                                        rb.AddDoubleAlignmentRichString(RecpForm2(qtyStr, -3) + row[2], cukeyData, 2, 1);
                                        PrintSecondNameOfItem(doc, row[2]);
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "", RecpForm("  ", row[9], true)));
                                        }
                                    }
                                    // Back to FONT1 so the next row starts from the base font.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                }
                                #endregion
                                #region <<.. 제조 + 추가 text full revert ..>>
                                else
                                {
                                    // Sub lines add the change message only when element 4 is
                                    // exactly "1".
                                    if (row[4].Equals("1"))
                                        AddChangePrintMsg(doc, row, _ordList, bgcolor);

                                    // tab is never filled in this branch, so every line built with
                                    // it gets no extra indent.
                                    string tab = "";
                                    if (row[2] != null && row[2] != "")
                                    {
                                        #region <<.. 일반적인 제조 칸 (Prt옵션 4번) ..>>
                                        string first = "    ";
                                        string memo = row[2];
                                        // When element 4 is "1", the item text prints wrapped as
                                        // "< text >". With a marker, the element 9 line and the
                                        // extra-number line come first, and the wrapped text is
                                        // cut before the marker.
                                        if (row[4] == "1")
                                        {
                                            if (row[2].IndexOf("[[") >= 0)
                                            {
                                                string extMenu = row[2].Substring(row[2].IndexOf("[[") + 3);
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                                // Element 9 is printed here, ahead of the
                                                // extra-number line.
                                                doc.Add(DocumentPrinter.GetContent("STR", "", RecpForm("  ", row[9], true)));
                                                doc.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("2451") + "#: " + extMenu));

                                                // memo takes the text before the marker, for the
                                                // wrapped line below.
                                                memo = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                            }
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "", "< " + memo + " >"));
                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                // With dual language, the second-language name
                                                // follows in the same "< >" wrapping.
                                                doc.Add(DocumentPrinter.GetContent("STR", "", "< " + row[9] + " >"));
                                            }
                                        }
                                        else if (row[2].IndexOf("[[") >= 0)
                                        {
                                            // Any other element 4 value with a marker prints a
                                            // four-space indent, the quantity, the cut name and
                                            // the " *" flag.
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                            memo1 = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                            doc.Add(DocumentPrinter.GetContent("STR", "", first + qtyStr + " " + tab + memo1 + extraMsg));
                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "", first + "  " + tab + row[9]));
                                            }
                                        }
                                        else
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                            // Element 6 above 1 widens the gap after the quantity
                                            // from one space to three. Here element 6 must hold a
                                            // number, since Convert.ToInt32 throws on an empty or
                                            // non-numeric string.
                                            if (Convert.ToInt32(row[6]) > 1)
                                                doc.Add(DocumentPrinter.GetContent("STR", "", first + qtyStr + "   " + tab + row[2] + extraMsg));
                                            else
                                                doc.Add(DocumentPrinter.GetContent("STR", "", first + qtyStr + " " + tab + row[2] + extraMsg));
                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "", first + "  " + tab + row[9]));
                                            }
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        doc.Add(DocumentPrinter.GetContent("STR", "", qtyStr + " " + tab + row[2]));
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "", "  " + tab + row[9]));
                                        }
                                    }

                                    // This branch closes with BOLD1, where the main-item branch
                                    // closes with FONT1.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                }

                                #endregion
                            }
                            else
                            {   //가격변경 최소 고객 우선 코딩
                                #region [PRICE CHANGED TO]
                                // In the reversed layout, lines with element 6 above 1 drop their
                                // quantity text. The comparison with "" comes first, so
                                // Convert.ToInt32 is not called on an empty element 6 here.
                                if (row[6] != "" && Convert.ToInt32(row[6]) > 1)
                                    qtyStr = "";
                                // The price changed notice prints only for non-cancelled orders,
                                // and only on top-level lines (row[4] and row[6] both below 2).
                                // An empty row[6] counts as a top-level line here.
                                if (!_AllCanceled && (Convert.ToInt32(row[4]) < 2 && (row[6] == "" || Convert.ToInt32(row[6]) < 2)))
                                {
                                    // With _AllCanceled false, this branch is reached only for a
                                    // negative quantity, so the notice marks negative lines. On a
                                    // cancelled order, only the banner at the top of the ticket is
                                    // printed.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                                    doc.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("5373")));
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                }
                                #endregion 

                                #region <<.. 위랑 별반 차이가 없음(위에꺼 qtyStr = "" 넣으면 됨) ..>>
                                // Reversed memo line: like the normal one, but without the
                                // four-space indent.
                                if (string.IsNullOrEmpty(row[2]))
                                {
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                                    doc.Add(DocumentPrinter.GetContent("STR", "MEMO", row[5]));
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                }
                                else if (row[4] == "0")
                                {
                                    // Reversed main item: the same split on "[[" as above, but
                                    // every line uses the REVR style and no price column is
                                    // written.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                    if (row[2].IndexOf("[[") >= 0)
                                    {
                                        memo1 = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                        string extMenu = row[2].Substring(row[2].IndexOf("[[") + 3);
                                        doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                        doc.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("2451") + "#: " + extMenu));
                                        // RecpForm gets the quantity and the cut name with true,
                                        // as in the normal layout's marker case.
                                        doc.Add(DocumentPrinter.GetContent("STR", "REVR", RecpForm(qtyStr, memo1, true)));
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", RecpForm(" ", row[9], true)));
                                        }
                                    }
                                    else
                                    {
                                        // Without a marker, the quantity and full item text go to
                                        // RecpForm on one reversed line.
                                        doc.Add(DocumentPrinter.GetContent("STR", "REVR", RecpForm(qtyStr, row[2], true)));
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", RecpForm(" ", row[9], true)));
                                        }
                                    }
                                }
                                else
                                {
                                    // Reversed sub lines follow the normal sub-line rules, without
                                    // the change message and without any tab.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                    if (row[2] != null && row[2] != "")
                                    {
                                        string first = "    ";
                                        string memo = row[2];
                                        // When element 4 is "1", the text prints as a reversed "<
                                        // text >". This variant adds no second-language line.
                                        if (row[4] == "1")
                                        {
                                            if (row[2].IndexOf("[[") >= 0)
                                            {
                                                string extMenu = row[2].Substring(row[2].IndexOf("[[") + 3);
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("2451") + "#: " + extMenu));
                                                memo = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                            }
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", "< " + memo + " >"));
                                        }
                                        else if (row[2].IndexOf("[[") >= 0)
                                        {
                                            // With a marker, a sub line prints the indent, the
                                            // quantity, the cut name and the " *" flag in reverse.
                                            memo1 = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", first + qtyStr + " " + memo1 + extraMsg));
                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", first + "  " + row[9]));
                                            }
                                        }
                                        else
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                            // Same gap rule as the normal layout: three spaces
                                            // when element 6 is above 1. Element 6 must be numeric
                                            // here.
                                            if (Convert.ToInt32(row[6]) > 1)
                                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", first + qtyStr + "   " + row[2] + extraMsg));
                                            else
                                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", first + qtyStr + " " + row[2] + extraMsg));
                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", first + "  " + row[9]));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        doc.Add(DocumentPrinter.GetContent("STR", "REVR", qtyStr + " " + row[2]));
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", "  " + row[9]));
                                        }
                                    }
                                    // FONT1 is restored after each reversed sub row.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                }

                                #endregion
                            }
                        }
                        #endregion

                        // InsertTail closes the ticket with customer, table and sale data and the
                        // other printers' rows. The ticket is then queued for printing.
                        InsertTail(doc, _custinfo, _tablename, _saledate, _check_no, _m_tinfo, other);
                        arrlistdoc.Add(doc);


                    }
                }
                #endregion
                #region [Make Option =1]
                else if (_makeoption == 1)
                {
                    //그룹 명을 딴 단일체크
                    if (_saledate != "")
                    {
                        // With a sale date, option 1 puts every row of this printer on one ticket,
                        // in the order the rows arrive in retro. retro must hold at least one row,
                        // since its first row is read just below.
                        InsertHeader(doc, prname, _tablename, _saledate + _check_no, _Rush, isReprint, isUpdate, Helper.Util.GetPlaceType(_saledate,_check_no));

                        // Cancelled-order banner, as in option 0.
                        if (_AllCanceled)
                        {
                            doc.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("5337")));
                            doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                        // 프린트 기준적인 시간을 잡는당 칸에 셋팅한당.
                        string tmpDATETIME = ((string[])retro[0])[3];
                        //    여기에 Kitchen Prt에 가격 표시 추가 옵션 추가
                        if (clsConfig.codevals("CF122", 16) == "1")
                        {
                            // Here the column header text comes from message 1104 rather than the
                            // fixed "Unit Price" used by option 0.
                            PrintOrderHeader(doc, clsConfig.getprintmsg("1104"));
                        }
                        //Row
                        int index = 0;
                        // index counts rows already handled. After its increment at the top of the
                        // loop, it points at the row after the current one.
                        foreach (string[] row in retro)
                        {
                            // price method by admin
                            string cukeyData = string.Empty;
                            // Price text follows the option 0 rule: more than 10 elements, element
                            // 10 set, and CF122 entry 16 equal to "1".
                            if (row.Length > 10)
                            {
                                if (!string.IsNullOrEmpty(row[10]?.ToString()) && clsConfig.codevals("CF122", 16) == "1")
                                {
                                    cukeyData = Helper.Util.GetNumberByCurrentPrecision(double.Parse(row[10].ToString()));
                                }
                            }

                            index++;
                            double qty = 0;
                            string qtyStr = "";
                            string extraMsg = "";
                            if (row.Length > 8 && !string.IsNullOrEmpty(row[8]))
                                extraMsg = " *";

                            qty = clsUtil.str2float(row[1]?.ToString());

                            // [CF122]Config (3: 다중로우 지원 출력 검사(1~8))  > 8로 옵션 수정
                            string utype = string.Empty;
                            // The unit type's position depends on row length: element 12 for 13 or
                            // more elements, element 11 for exactly 12, and element 10 otherwise.
                            // A row with fewer than 11 elements reaches row[10] and throws
                            // IndexOutOfRangeException, so this path needs at least 11.
                            if (row.Length > 12)
                            {
                                utype = row[12]?.ToString();
                            }
                            else if (row.Length == 12)
                            {
                                utype = row[11]?.ToString();
                            }
                            else
                            {
                                utype = row[10]?.ToString();
                            }

                            // A unit type, or element 7 equal to "1", formats the quantity through
                            // GetUnitFormat. A zero or empty quantity leaves the text empty.
                            if ((!string.IsNullOrWhiteSpace(utype)) || row[7] == "1")
                            {
                                if ((!string.IsNullOrEmpty(row[1])) && qty != 0)
                                    qtyStr = qty.ToString(Helper.Util.GetUnitFormat(utype));

                            }
                            else
                            {
                                    if ((!string.IsNullOrEmpty(row[1])) && qty != 0)
                                        qtyStr = qty.ToString();
                                // Here the length test is 11 or 13, so the flag is element 8 for
                                // an 11-element row and element 10 for a 13-element row. A "1"
                                // switches to _sqtyformat and appends _unit.
                                if (row.Length == 11 || row.Length == 13)
                                    if (!string.IsNullOrEmpty(row[row.Length - 3]) && row[row.Length - 3] == "1")
                                    {
                                        if (qty != 0)
                                            qtyStr = qty.ToString(_sqtyformat);
                                        if (!string.IsNullOrEmpty(_unit) && _unit != "")
                                        {
                                            qtyStr = qtyStr + " " + _unit;
                                        }
                                    }

                            }

                            #region <<.. 일반적인 제조 칸 제조는 기본적으로 BOLD2 ..>>

                            // Same split as option 0: normal style for non-negative quantities on
                            // an order that is not fully cancelled.
                            if (qty >= 0 && !_AllCanceled)
                            {
                                //memo.
                                #region <<.. 소계문이나, 가상 제조 쪽에서 작동 ..>>

                                if (string.IsNullOrEmpty(row[2]))
                                {
                                    // The memo line carries a four-space indent taken from first.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                                    string first = "    ";
                                    doc.Add(DocumentPrinter.GetContent("STR", "MEMO", first + row[5]));
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                }

                                #endregion
                                #region <<.. 제조징 이거는 좀 좋았음 옵션 1? 인가 강조옌타 ..>>

                                else if (row[4] == "0")
                                {

                                    // Here the change message appears when element 6 is empty or
                                    // below 2, one step wider than option 0's limit of 1.
                                    if (string.IsNullOrEmpty(row[6]) || Convert.ToInt32(row[6]) < 2)
                                        AddChangePrintMsg(doc, row, _ordList, bgcolor);
                                    string tab = "";
                                    // row[6] above 1 indents the extra number and second-language
                                    // lines by four spaces. An empty value leaves no indent.
                                    if (!string.IsNullOrEmpty(row[6]) && Convert.ToInt32(row[6]) > 1) tab = "    ";
                                    doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                    // With a marker, the extra number gets its own line, indented
                                    // by tab. The rb item line below prints the full item text,
                                    // marker part included.
                                    if (row[2].IndexOf("[[") >= 0)
                                    {
                                        string memo = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                        string extMenu = row[2].Substring(row[2].IndexOf("[[") + 3);
                                        doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                        doc.Add(DocumentPrinter.GetContent("STR", "", tab + clsConfig.getprintmsg("2451") + "#: " + extMenu));

                                        // The quantity goes through RecpForm2 with -3, followed by
                                        // the item text, with the price text on the right.
                                        rb.AddDoubleAlignmentRichString(RecpForm2(qtyStr, -3) + row[2], cukeyData, 2, 1);

                                        PrintSecondNameOfItem(doc, row[2]);
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            // The second-language name gets the same tab indent as
                                            // the extra-number line.
                                            doc.Add(DocumentPrinter.GetContent("STR", "", RecpForm(" ", tab + row[9], true)));
                                        }
                                    }
                                    else
                                    {
                                        rb.AddDoubleAlignmentRichString(RecpForm2(qtyStr, -3) + row[2], cukeyData, 2, 1);
                                        PrintSecondNameOfItem(doc, row[2]);
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "", RecpForm(" ", tab + row[9], true)));
                                        }
                                    }
                                    // FONT1 is restored after each main item.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                }
                                #endregion
                                else
                                {
                                    if (row[4].Equals("1"))
                                        AddChangePrintMsg(doc, row, _ordList, bgcolor);

                                    // tab stays empty in this branch, so lines built with it carry
                                    // no extra indent.
                                    string tab = "";
                                    doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                    // Element 4 must be numeric here or Convert.ToInt32 throws. A
                                    // value not above 0, such as "00" or "-1", falls to the plain
                                    // line in the else.
                                    if (row[2] != null && row[2] != "" && Convert.ToInt32(row[4]) > 0)
                                    {
                                        #region <<.. GetSecondMenu2 ..>>
                                        string first = "    ";
                                        string memo = row[2];
                                        // When element 4 is "1", an optional extra-number line
                                        // prints first. Then the text, cut before any marker,
                                        // prints as "< text >", followed by "< name >" in the
                                        // second language when enabled.
                                        if (row[4] == "1")
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            if (row[2].IndexOf("[[") >= 0)
                                            {
                                                string extMenu = row[2].Substring(row[2].IndexOf("[[") + 3);
                                                doc.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("2451") + "#: " + extMenu));

                                                memo = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                            }

                                            doc.Add(DocumentPrinter.GetContent("STR", "", "< " + memo + " >"));
                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                doc.Add(DocumentPrinter.GetContent("STR", "", "< " + row[9] + " >"));
                                            }
                                        }
                                        else if (row[2].IndexOf("[[") >= 0)
                                        {
                                            // Other positive element 4 values with a marker print
                                            // the indent, the quantity, the cut name and " *" in
                                            // BOLD2.
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                            memo1 = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                            doc.Add(DocumentPrinter.GetContent("STR", "", first + qtyStr + " " + memo1 + extraMsg));

                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "", first + "  " + tab + row[9]));
                                            }
                                        }
                                        else
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                            // Three-space gap when element 6 is above 1. Element 6
                                            // must be numeric here.
                                            if (Convert.ToInt32(row[6]) > 1)
                                                doc.Add(DocumentPrinter.GetContent("STR", "", first + qtyStr + "   " + tab + row[2] + extraMsg));
                                            else
                                                doc.Add(DocumentPrinter.GetContent("STR", "", first + qtyStr + " " + tab + row[2] + extraMsg));
                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "", first + "  " + tab + row[9]));
                                            }
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        // Fallback for an element 4 value not above 0: the
                                        // quantity, a space and the item text, unindented.
                                        doc.Add(DocumentPrinter.GetContent("STR", "", qtyStr + " " + tab + row[2]));
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "", "  " + tab + row[9]));
                                        }
                                    }

                                    // Sub lines end in BOLD1.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                }


                                // index was already incremented, so retro[index] is the next row,
                                // and the index < Count guard skips this look-ahead on the last
                                // row. tmpDATETIME takes the next row's element 3 whenever it
                                // differs. This runs only in the normal-style branch.
                                if (index < retro.Count && tmpDATETIME != ((string[])(retro[index]))[3])
                                {
                                    tmpDATETIME = ((string[])((ArrayList)retro)[index])[3];
                                }
                            }
                            #endregion
                            else
                            {   //가격변경 최소 고객 우선 코딩
                                // Reversed rows with element 6 above 1 drop their quantity. An
                                // empty element 6 skips the conversion.
                                if (row[6] != "" && Convert.ToInt32(row[6]) > 1)
                                    qtyStr = "";
                                // Notice for negative top-level lines. It prints in whatever font
                                // is current, without the FONT2 switch that option 0 uses.
                                if (!_AllCanceled && (Convert.ToInt32(row[4]) < 2 && (row[6] == "" || Convert.ToInt32(row[6]) < 2)))
                                {
                                    doc.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("5373")));
                                }
                                #region [Modified to add CUKEY price]
                                // Reversed-branch memo line in FONT1 with a four-space indent,
                                // while option 0's reversed memo has none.
                                if (string.IsNullOrEmpty(row[2]))
                                {
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                    string first = "    ";
                                    doc.Add(DocumentPrinter.GetContent("STR", "MEMO", first + row[5]));
                                }
                                else if (row[4] == "0")
                                {
                                    // Reversed main item. Element 6 above 1 again gives a
                                    // four-space tab for the extra-number and second-language
                                    // lines.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                    string tab = "";
                                    if (!string.IsNullOrEmpty(row[6]) && Convert.ToInt32(row[6]) > 1) tab = "    ";
                                    if (row[2].IndexOf("[[") >= 0)
                                    {
                                        string memo = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                        string extMenu = row[2].Substring(row[2].IndexOf("[[") + 3);
                                        doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                        doc.Add(DocumentPrinter.GetContent("STR", "REVR", tab + clsConfig.getprintmsg("2451") + "#: " + extMenu));
                                        doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                        // The reversed price line is a single ALIGNDOUBLEREVR
                                        // entry with the left text and the price text joined by
                                        // "|". The normal layout writes this line through rb
                                        // instead.
                                        doc.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLEREVR", RecpForm2(qtyStr, -3) + memo + "|" + cukeyData));
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", RecpForm(" ", tab + row[9], true)));
                                        }
                                    }
                                    else
                                    {
                                        // Without a marker, the full item text goes into the same
                                        // "|"-joined ALIGNDOUBLEREVR entry.
                                        doc.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLEREVR", RecpForm2(qtyStr, -3) + row[2] + "|" + cukeyData));
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", RecpForm(" ", tab + row[9], true)));
                                        }
                                    }
                                    // FONT1 is restored after each reversed main item.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                }
                                #endregion
                                #region [full Revert]
                                else
                                {
                                    doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                    // Same numeric rule for element 4 as in the normal layout; a
                                    // value not above 0 takes the plain fallback.
                                    if (row[2] != null && row[2] != "" && Convert.ToInt32(row[4]) > 0)
                                    {
                                        string first = "    ";
                                        string memo = row[2];
                                        // When element 4 is "1", an optional reversed extra-number
                                        // line prints, then "< text >" and, with dual language, "<
                                        // name >".
                                        if (row[4] == "1")
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            if (row[2].IndexOf("[[") >= 0)
                                            {
                                                string extMenu = row[2].Substring(row[2].IndexOf("[[") + 3);
                                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("2451") + "#: " + extMenu));

                                                memo = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                            }
                                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", "< " + memo + " >"));
                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", "< " + row[9] + " >"));
                                            }
                                        }
                                        else if (row[2].IndexOf("[[") >= 0)
                                        {
                                            // With a marker, the indent, quantity, cut name and "
                                            // *" print reversed in BOLD2.
                                            memo1 = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", first + qtyStr + " " + memo1 + extraMsg));
                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", first + "  " + row[9]));
                                            }
                                        }
                                        else
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            // Three-space gap when element 6 is above 1. Element 6
                                            // must be numeric.
                                            if (Convert.ToInt32(row[6]) > 1)
                                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", first + qtyStr + "   " + row[2] + extraMsg));
                                            else
                                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", first + qtyStr + " " + row[2] + extraMsg));
                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", first + "  " + row[9]));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Fallback line in ALIGNDOUBLEREVR style, with no "|" and
                                        // no price part.
                                        doc.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLEREVR", RecpForm2(qtyStr, -3) + row[2]));
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "REVR", "  " + row[9]));
                                        }
                                    }
                                    // Reversed sub lines end in BOLD1.
                                    doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                }
                                #endregion
                            }
                        }

                        // The single ticket is closed with InsertTail and queued.
                        InsertTail(doc, _custinfo, _tablename, _saledate, _check_no, _m_tinfo, other);
                        arrlistdoc.Add(doc);
                    }
                    else
                    {
                        //체크 별로 바뀌는 경우
                        SortedList uc = new SortedList();

                        // Without a sale date, option 1 groups rows by elements 10 and 11 joined
                        // and prints one ticket per group, in sorted key order.
                        foreach (string[] row in retro)
                        {
                            // SortedList.Contains tests keys, so this acts like ContainsKey in
                            // option 0.
                            if (!uc.Contains(row[10] + row[11]))
                            {
                                ArrayList a1 = new ArrayList();
                                a1.Add(row);
                                uc.Add(row[10] + row[11], a1);
                            }
                            else
                            {
                                ((ArrayList)(uc[row[10] + row[11]])).Add(row);
                            }
                        }
                        foreach (string key in uc.Keys)
                        {
                            // Fresh document per group, with rb rebound to it on the next line.
                            doc = new List<string[]>();
                            rb = new ReceiptBuilder<DocumentPrinter>(doc);
                            ArrayList row1 = (ArrayList)uc[key];
                            // The whole group key becomes the check number in the header, and
                            // element 12 of the first row becomes the table name. The place type
                            // still comes from _saledate and _check_no, and _saledate is empty on
                            // this path.
                            InsertHeader(doc, prname, ((string[])row1[0])[12], key, _Rush, isReprint, isUpdate, Helper.Util.GetPlaceType(_saledate, _check_no));
                            // Cancelled-order banner, as in the other paths.
                            if (_AllCanceled)
                            {
                                doc.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                                doc.Add(DocumentPrinter.GetContent("STR", "REVR", clsConfig.getprintmsg("5337")));
                                doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            }

                            #region <<.. 디테일 리스트 ..>>
                            // This path writes no price column and no change messages, and it uses
                            // BOLD1, BOLD3 and FONT3 where the other paths use BOLD2.
                            foreach (string[] row in row1)
                            {
                                double qty = 0;
                                string qtyStr = "";
                                string extraMsg = "";
                                if (row.Length > 8 && !string.IsNullOrEmpty(row[8]))
                                    extraMsg = " *";
                                #region <<.. unit format 관련 코딩 ..>>
                                // Quantity text is set only when element 1 is present: a non-zero
                                // value prints as is, and zero becomes four spaces. An empty
                                // element 1 leaves qty at 0 and qtyStr empty.
                                if (!string.IsNullOrEmpty(row[1]))
                                {
                                    qty = clsUtil.str2float(row[1]);
                                    if (qty != 0)
                                        qtyStr = qty.ToString();
                                    else
                                        qtyStr = "    ";
                                }


                                // The 10- and 13-element unit rule from option 0 applies here,
                                // without the unit-type branch.
                                if (row.Length == 10 || row.Length == 13)
                                    if (!string.IsNullOrEmpty(row[row.Length - 3]) && row[row.Length - 3] == "1")
                                    {
                                        if (qty != 0)
                                            qtyStr = qty.ToString(_sqtyformat);
                                        if (!string.IsNullOrEmpty(_unit) && _unit != "")
                                        {
                                            qtyStr = qtyStr + " " + _unit;
                                        }
                                    }
                                #endregion

                                memo1 = "";

                                // Unlike the other paths, this test ignores _AllCanceled. A
                                // cancelled order still prints its non-negative rows in the normal
                                // style under the top banner.
                                if (qty >= 0)
                                {

                                    //memo.
                                    if (string.IsNullOrEmpty(row[2]))
                                    {
                                        // Memo lines here use FONT3, with no indent.
                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                                        doc.Add(DocumentPrinter.GetContent("STR", "MEMO", row[5]));
                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                    }
                                    //제조 기본 프린트.
                                    else if (row[4] == "0")
                                    {
                                        doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                        // A main item with a marker prints its name line from
                                        // RecpForm first. The extra number follows below it in
                                        // FONT1, indented four spaces, which is the reverse of the
                                        // order used by the other paths.
                                        if (row[2].IndexOf("[[") >= 0)
                                        {
                                            memo1 = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                            string extMenu = row[2].Substring(row[2].IndexOf("[[") + 3);
                                            doc.Add(DocumentPrinter.GetContent("STR", "", RecpForm(qtyStr, memo1, true)));
                                            doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "", "    " + clsConfig.getprintmsg("2451") + "#: " + extMenu));
                                        }
                                        else
                                        {
                                            doc.Add(DocumentPrinter.GetContent("STR", "", RecpForm(qtyStr, row[2], true)));
                                        }
                                        if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                        {
                                            doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                            // The second-language name is indented three spaces.
                                            doc.Add(DocumentPrinter.GetContent("STR", "", "   " + row[9]));
                                        }
                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                    }
                                    else//강제제조시 full revert.
                                    {
                                        doc.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                                        // Element 4 must be numeric here. A value not above 0
                                        // takes the plain line in the else.
                                        if (row[2] != null && row[2] != "" && Convert.ToInt32(row[4]) > 0)
                                        {
                                            string first = "    ";
                                            // When element 4 is "1", an optional extra-number line
                                            // prints in FONT1, then "< text >" with the text cut
                                            // before any marker.
                                            if (row[4] == "1")
                                            {
                                                memo1 = row[2];
                                                doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                                if (row[2].IndexOf("[[") >= 0)
                                                {
                                                    string extMenu = row[2].Substring(row[2].IndexOf("[[") + 3);
                                                    doc.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("2451") + "#: " + extMenu));

                                                    memo1 = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                                }
                                                doc.Add(DocumentPrinter.GetContent("STR", "", "< " + memo1 + " >"));
                                                if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                                {
                                                    doc.Add(DocumentPrinter.GetContent("STR", "", "< " + row[9] + " >"));
                                                }
                                            }
                                            else if (row[2].IndexOf("[[") >= 0)
                                            {
                                                memo1 = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                                // Other sub lines with a marker print in BOLD3 with
                                                // the indent, quantity, cut name and " *".
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "", first + qtyStr + " " + memo1 + extraMsg));
                                                if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                                {
                                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                                    doc.Add(DocumentPrinter.GetContent("STR", "", first + "  " + row[9]));
                                                }
                                            }
                                            else
                                            {
                                                doc.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                                                // Three-space gap when element 6 is above 1. Element
                                                // 6 must be numeric.
                                                if (Convert.ToInt32(row[6]) > 1)
                                                    doc.Add(DocumentPrinter.GetContent("STR", "", first + qtyStr + "   " + row[2] + extraMsg));
                                                else
                                                    doc.Add(DocumentPrinter.GetContent("STR", "", first + qtyStr + " " + row[2] + extraMsg));
                                                if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                                {
                                                    doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                                    doc.Add(DocumentPrinter.GetContent("STR", "", first + "  " + row[9]));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Fallback for an element 4 value not above 0: the
                                            // quantity and item text on one line.
                                            doc.Add(DocumentPrinter.GetContent("STR", "", qtyStr + " " + row[2]));
                                            if (!string.IsNullOrEmpty(row[9]) & _kitchenDualLang)
                                            {
                                                doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "", "  " + row[9]));
                                            }
                                        }

                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                    }
                                }
                                else
                                {
                                    // On this path the notice prints only on a fully cancelled
                                    // order, in the "REV" style. Each negative row of such an
                                    // order gets it, while negative rows of an open order print
                                    // without it.
                                    if (_AllCanceled)
                                    {
                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                                        doc.Add(DocumentPrinter.GetContent("STR", "REV", clsConfig.getprintmsg("5373")));
                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                    }

                                    if (string.IsNullOrEmpty(row[2]))
                                    {
                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                                        doc.Add(DocumentPrinter.GetContent("STR", "MEMO", row[5]));
                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                                    }
                                    else if (row[4] == "0")
                                    {
                                        // FONT3 and then BOLD3 are set before the main item. The
                                        // lines themselves carry no REVR style on this path.
                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                                        doc.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                                        // Same "[[" split as the normal main item: the RecpForm
                                        // name line first, then the indented extra number.
                                        if (row[2].IndexOf("[[") >= 0)
                                        {
                                            memo1 = row[2].Substring(0, row[2].IndexOf("[[") - 1);
                                            string extMenu = row[2].Substring(row[2].IndexOf("[[") + 3);
                                            doc.Add(DocumentPrinter.GetContent("STR", "", RecpForm(qtyStr, memo1, true)));
                                            doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                            doc.Add(DocumentPrinter.GetContent("STR", "", "    " + clsConfig.getprintmsg("2451") + "#: " + extMenu));
                                        }
                                        else
                                        {
                                            doc.Add(DocumentPrinter.GetContent("STR", "", RecpForm(qtyStr, row[2], true)));
                                        }
                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                    }
                                    else //강제제조시 full revert.
                                    {
                                        // FONT3 and then BOLD3 are set before each sub line.
                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                                        doc.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                                        // Sub-line text containing "((" is split like the "[["
                                        // case. The part before loses the character ahead of the
                                        // marker, and the part after skips the marker and one more
                                        // character: "Pasta (( B" gives "Pasta" and "B", printed
                                        // as the item line and an indented "< B >" line. The
                                        // marker must not start the text or be among its last
                                        // three characters.
                                        if (row[2] != null && row[2] != "" && row[2].IndexOf("((") >= 0)
                                        {
                                            string first = "    ";
                                            string memo1_1 = row[2].Substring(0, row[2].IndexOf("((") - 1);//Default Item
                                            string memo2 = row[2].Substring(row[2].IndexOf("((") + 3);//Preson
                                            // The part before "((" may itself hold a "[[" marker,
                                            // which is split the same way into the name and an
                                            // extra-number line.
                                            if (memo1_1.IndexOf("[[") >= 0)
                                            {
                                                string memo = memo1_1.Substring(0, memo1_1.IndexOf("[[") - 1);
                                                string extMenu = memo1_1.Substring(memo1_1.IndexOf("[[") + 3);
                                                doc.Add(DocumentPrinter.GetContent("STR", "", qtyStr + " " + memo));
                                                doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                                doc.Add(DocumentPrinter.GetContent("STR", "", first + clsConfig.getprintmsg("2451") + "#: " + extMenu));
                                            }
                                            else
                                            {
                                                doc.Add(DocumentPrinter.GetContent("STR", "", qtyStr + " " + memo1_1));
                                            }
                                            doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                            // The part after "((" prints in FONT1, indented four
                                            // spaces and wrapped in "< >".
                                            doc.Add(DocumentPrinter.GetContent("STR", "", first + "< " + memo2 + " >"));
                                        }
                                        else
                                        {
                                            // Without "((", the quantity and full item text print
                                            // on one line.
                                            doc.Add(DocumentPrinter.GetContent("STR", "", qtyStr + " " + row[2]));
                                        }
                                        doc.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                    }
                                }
                            }
                            #endregion
                            // Each group ticket is closed with InsertTail and queued.
                            InsertTail(doc, _custinfo, _tablename, _saledate, _check_no, _m_tinfo, other);
                            arrlistdoc.Add(doc);
                        }

                    }

                }
                #endregion
            }
            #endregion


            #region 프린트포트 와 프린터 명을 가지고 실질적인 프린팅
            // rb still points at the document it was last bound to. The blank line and the "-"
            // rule therefore go only to the last ticket created, which is already queued by
            // reference and prints with them. When no ticket was built, they go to the initial
            // document, which is not in the queue and so is not printed.
            rb.AddEmptyLine(1);
            rb.AddRichString("-", 1, 1, POPsAPI.Helper.Alignment.Left);
            // Each queued ticket is printed on its own DocumentPrinter, in queue order.
            foreach (List<string[]> printDoc in arrlistdoc)
            {
                #region 프린트 포트 관련 세팅
                // The port comes from GetKitchenPrintPort for the key, but a three-character key
                // takes its port from clsConfig.GetPORT instead. The port depends only on _cukey,
                // so every ticket goes to the same port.
                string kitPrtStrTmp = (PrintXP.POSPrinter.DocumentPrinter.GetKitchenPrintPort(_cukey));
                if (_cukey.Length == 3)
                {
                    kitPrtStrTmp = clsConfig.GetPORT(_cukey);
                }
                #endregion


                // string.Format turns a null port into an empty string. The printer is created
                // with the default print type and "K00".
                DocumentPrinter m_print = new DocumentPrinter(string.Format("{0}", kitPrtStrTmp), default(clsPOSPrint.PRINTTYPE), "K00");
                //옆으로 늘린다.
                m_print.PrintData(printDoc, ln);
                // The printer is disposed after each ticket, so no printer object is shared
                // between tickets.
                m_print.Dispose();
            }
            #endregion
        }
        #endregion
 
    }
}
