/*
 * Builds the totals, payment, customer and footer part of a receipt, and the per-item lines, by
 * appending printer command arrays from PrintXP.POSPrinter.DocumentPrinter.GetContent to a
 * caller-supplied list. Both methods read fixed DataSet table indexes: table 0 holds the header
 * row, table 1 the item rows, tables 2 to 4 modifier rows matched by SNO and LNO, table 5 payment
 * rows and table 6 customer and delivery details. Item_Print writes the item body and
 * PrintCalcInfo writes the totals block. PrintCalcInfo also adds every item-level discount into
 * the caller's ref total, using the same weighed-versus-per-unit rule that Item_Print uses to
 * print each item's discount line. Settings come from clsConfig code slots and printed labels from
 * clsConfig.getprintmsg message ids.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using ZENMETOR.Util;
using Models;
using Models.Enum;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// Requires tables 0, 1 and 5, a row 0 in table 0 with a Coupon column, and a row 0 in
        /// table 6 when the customer has a name but no phone. ddc_all comes in holding the header
        /// discount and leaves with every item discount added. For example, 5 in plus an item with
        /// DC_AMT 2 and QTY 3 gives 11. Amounts from the string parameters go through
        /// clsUtil.str2float, but subtotal, surcharge, delivery charge and amount due are printed
        /// as given.
        /// </summary>
        private void PrintCalcInfo(ref POPs.TABLEINFO _table, DataSet da, List<string[]> _arr, string strformat, ref double ddc_all, double ddc_amt,
            string dccode, string amountdue, string subtotal, string ssurchage, string sdelcharge, TaxInfo taxesInfo)
        {
            // The table's three tax values and its delivery-charge and surcharge taxes are read up
            // front and only passed on to WriteTaxValues.
            double dTAX1 = _table.Tax1;
            double dTAX2 = _table.Tax2;
            double dTAX3 = _table.Tax3;
            double dDelChargeTax = _table.dDelChargeTax;
            double dSurcharge_Tax = _table.dSurcharge_Tax;

            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "BOLD1", ""));
            //==============================================================================================
            // 할인 정보
            if (ddc_all != 0)
            {
                // The discount line is printed only when the discount code has a percentage in
                // slot 1 or an amount in slot 2 configured. Its label is the code's own name. Its
                // value is the part of ddc_all not covered by ddc_amt: with ddc_all 10 and ddc_amt
                // 3 it prints -7 in strformat.
                if (dccode != "")
                {
                    var dcper = clsConfig.codevals(dccode, 1);
                    var dcamt = clsConfig.codevals(dccode, 2);
                    var strdc = "";

                    if (dcper != "")
                        strdc = "(" + clsUtil.str2float(dcper) + "%)";
                    if (dcamt != "")
                        strdc = "(" + clsUtil.str2float(dcamt).ToString(strformat) + ")";
                    if (strdc != "")
                        _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                            Str2Content(clsConfig.codeval(dccode), "-" + (ddc_all - ddc_amt).ToString(strformat))));
                }

                // ddc_amt gets its own negative line, so the two header lines together add up to
                // ddc_all.
                if (ddc_amt != 0)
                {
                    PrintDoubleLineInTwoLanguages(_arr, clsConfig.getprintmsg("5254"), " : -" + ddc_amt.ToString(strformat));
                }
            }
            // This runs after the header discount lines are printed, so the item discounts only
            // show in the totals below. An empty DC_AMT counts as 0. For a weighed item DC_AMT is
            // the whole discount; otherwise it is per unit and multiplied by QTY, so DC_AMT 1.5
            // with QTY 4 adds 6.
            foreach (DataRow row in da.Tables[1].Rows)
            {
                if (clsUtil.str2float(string.IsNullOrEmpty(row["DC_AMT"].ToString()) ? "0" : row["DC_AMT"].ToString()) != 0)
                {
                    if (row["WEIGHTCHK"].ToString() == "1")
                        ddc_all += clsUtil.str2float(row["DC_AMT"].ToString());
                    else
                        ddc_all += clsUtil.str2float(row["DC_AMT"]) * clsUtil.str2float(row["QTY"]);
                }
            }

            // Adding ddc_all back gives the amount before discounts. With subtotal "40" and
            // ddc_all 6 this prints 46, followed by a -6 discount line and the net "40".
            PrintDoubleLineInTwoLanguages(_arr, clsConfig.getprintmsg("1595"), " : " + (clsUtil.str2float(subtotal) + clsUtil.str2float(ddc_all)).ToString(strformat));
            if (ddc_all != 0)
            {
                PrintDoubleLineInTwoLanguages(_arr, clsConfig.getprintmsg("6046"), " : -" + ddc_all.ToString(strformat));
                PrintDoubleLineInTwoLanguages(_arr, clsConfig.getprintmsg("1645"), " : " + subtotal);
            }

            // 할증 정보
            if (!string.IsNullOrEmpty(ssurchage) && clsUtil.str2float(ssurchage) > 0)
            {
                // Printed only when the surcharge parses to a positive number, so an empty, zero
                // or negative surcharge leaves no line.
                PrintDoubleLineInTwoLanguages(_arr, clsConfig.getprintmsg("1376"), " : " + ssurchage);
            }

            // 배달료
            if (_table.strprocess == "R")
            {
                // For process "R" the delivery charge line is printed even when the charge is zero
                // or empty.
                PrintDoubleLineInTwoLanguages(_arr, clsConfig.getprintmsg("1517"), " : " + sdelcharge);
            }

            WriteTaxValues(_arr, taxesInfo, dTAX1, dTAX2, dTAX3, dDelChargeTax, dSurcharge_Tax);

            // The column check lets header rows without TABLE_CHARGE pass. The charge is printed
            // only for process "D" and only when it is positive.
            if (da.Tables[0].Columns.IndexOf("TABLE_CHARGE") > -1)
            {
                var tableCharge = clsUtil.str2float(da.Tables[0].Rows[0]["TABLE_CHARGE"]?.ToString());
                if (_table.strprocess == "D" && tableCharge > 0)
                    PrintDoubleLineInTwoLanguages(_arr, clsConfig.getprintmsg("6631"), " : " + tableCharge.ToString(strformat));
            }
            // Uses the overload with a trailing 1, and the coupon text is printed without the " :
            // " prefix used on the other lines.
            if (!string.IsNullOrEmpty(da.Tables[0].Rows[0]["Coupon"]?.ToString()))
            {
                PrintDoubleLineInTwoLanguages(_arr, clsConfig.getprintmsg("5625"), da.Tables[0].Rows[0]["Coupon"]?.ToString(), 1);
            }
            // A recorded tip is printed here. A nonzero tip also turns off the suggested-tip block
            // further down.
            if (_table.TipAmt != 0)
            {
                PrintDoubleLineInTwoLanguages(_arr, clsConfig.getprintmsg("5257"), " : " + _table.TipAmt.ToString(strformat));
            }

            //==============================================================================================
            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));

            // The amount due sits between two LINE1 separators in FONT1 and uses the overload with
            // the extra 2 and 1 arguments.
            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));
            PrintDoubleLineInTwoLanguages(_arr, clsConfig.getprintmsg("1594"), " : " + amountdue, 2, 1);
            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));

            // customerPoint is a class field rather than a parameter, so its value comes from
            // whatever set it before this call.
            if (customerPoint != null && customerPoint.Length > 0)
            {
                PrintDoubleLineInTwoLanguages(_arr, clsConfig.getprintmsg("6088"), " : " + customerPoint);
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
            }
            // Sums APPAMT of every payment row, card or not, and is used for the balance line
            // below.
            double dCardAmt = 0;
            if (da.Tables[5].Rows.Count != 0)
            {
                foreach (DataRow drp in da.Tables[5].Rows)
                {
                    var name0 = drp["NAME"].ToString().ToUpper();
                    // The name test is case-insensitive because of ToUpper. Card rows add the card
                    // company in parentheses when one is present.
                    if (name0 == "CARD")
                    {
                        string cname = string.IsNullOrEmpty(drp["CARDCOMPANY_NAME"].ToString()) ? "" : "(" + drp["CARDCOMPANY_NAME"].ToString() + ")";

                        _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                            Str2Content(drp["NAME"].ToString() + " : " + cname, clsUtil.str2float(drp["APPAMT"].ToString()).ToString(strformat))));
                        // For APPTYPE "1" two indented lines are added: IDSTR, and the approval
                        // number cut to its last 12 characters. A 16-character number keeps only
                        // characters 5 to 16.
                        if (drp["APPTYPE"].ToString() == "1")
                        {
                            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", "     " + clsConfig.getprintmsg("5438") + " : " + drp["IDSTR"].ToString()));
                            string appno = drp["APPNO"].ToString();
                            if (appno.Length > 12)
                            {
                                appno = appno.Substring(appno.Length - 12, 12);
                            }
                            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", "     " + clsConfig.getprintmsg("6244") + " : " + appno));
                        }
                    }
                    else
                    {
                        _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(drp["NAME"].ToString(), clsUtil.str2float(drp["APPAMT"].ToString()).ToString(strformat))));
                    }
                    dCardAmt += clsUtil.str2float(drp["APPAMT"].ToString());
                }
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
            }
            // Remaining balance is amount due minus all payments: "50" due with 30 paid prints 20,
            // and an overpayment prints a negative value. Without payment rows no balance line is
            // printed.
            if (da.Tables[5].Rows.Count > 0)
            {
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5275") + " : ",
                    (clsUtil.str2float(amountdue) - dCardAmt).ToString(strformat))));
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
            }

            // Suggested tips appear only when no tip was recorded and CF121 slot 6 is "1". CF150
            // slots 1 to 3 hold up to three percentages.
            if (_table.TipAmt == 0 && clsConfig.codevals("CF121", 6) == "1")
            {
                string atip1 = clsConfig.codevals("CF150", 1);
                string atip2 = clsConfig.codevals("CF150", 2);
                string atip3 = clsConfig.codevals("CF150", 3);
                double dTipAmt1 = 0;
                double dTipAmt2 = 0;
                double dTipAmt3 = 0;
                string sUseTip = string.Empty;

                // CF101 slot 9 "1" bases the tips on the amount due, and any other value bases
                // them on the subtotal. With amount due 50 and a first percentage of 15, the text
                // reads "15% = 7.50" in a two-decimal format. Entries are joined with four spaces,
                // so a zero first percentage leaves the text starting with those spaces.
                if (clsConfig.codevals("CF101", 9) == "1")
                {
                    if (clsUtil.str2int32(atip1) > 0)
                    {
                        dTipAmt1 = clsUtil.str2float(amountdue) * (clsUtil.str2float(atip1) / 100);
                        sUseTip = atip1 + "% = " + dTipAmt1.ToString(strformat);
                    }
                    if (clsUtil.str2int32(atip2) > 0)
                    {
                        dTipAmt2 = clsUtil.str2float(amountdue) * (clsUtil.str2float(atip2) / 100);
                        sUseTip = sUseTip + "    " + atip2 + "% = " + dTipAmt2.ToString(strformat);
                    }
                    if (clsUtil.str2int32(atip3) > 0)
                    {
                        dTipAmt3 = clsUtil.str2float(amountdue) * (clsUtil.str2float(atip3) / 100);
                        sUseTip = sUseTip + "    " + atip3 + "% = " + dTipAmt3.ToString(strformat);
                    }
                }
                else
                {

                    if (clsUtil.str2int32(atip1) > 0)
                    {
                        dTipAmt1 = clsUtil.str2float(subtotal) * (clsUtil.str2float(atip1) / 100);
                        sUseTip = atip1 + "% = " + dTipAmt1.ToString(strformat);
                    }
                    if (clsUtil.str2int32(atip2) > 0)
                    {
                        dTipAmt2 = clsUtil.str2float(subtotal) * (clsUtil.str2float(atip2) / 100);
                        sUseTip = sUseTip + "    " + atip2 + "% = " + dTipAmt2.ToString(strformat);
                    }
                    if (clsUtil.str2int32(atip3) > 0)
                    {
                        dTipAmt3 = clsUtil.str2float(subtotal) * (clsUtil.str2float(atip3) / 100);
                        sUseTip = sUseTip + "    " + atip3 + "% = " + dTipAmt3.ToString(strformat);
                    }
                }

                // The tip heading and line are added only if at least one percentage is positive.
                // The block then switches back to FONT0.
                if (clsUtil.str2int32(atip1) > 0 || clsUtil.str2int32(atip2) > 0 || clsUtil.str2int32(atip3) > 0)
                {
                    _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5948") + " :"));
                    _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("", sUseTip)));
                    _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT0", ""));
                    _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
                }
            }

            // The customer block needs a name. When the table info has no phone, the phone is
            // taken from table 6 row 0, which must then exist.
            if (!string.IsNullOrEmpty(_table.CustomerName))
            {
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT0", ""));
                var memberPhone = string.Empty;
                if (string.IsNullOrEmpty(_table.CustomerPhone))
                {
                    memberPhone = da.Tables[6].Rows[0]["CUSTOMERPHONE"].ToString();
                }
                else
                {
                    memberPhone = _table.CustomerPhone;
                }
                // The name line is written in the primary language and again in the second
                // language when that is enabled. The phone line uses the two-language helper.
                PrintLineInPrimaryLanguage(_arr, clsConfig.getprintmsg("6087") + " : " + _table.CustomerName.Trim(), null, null, Helper.Alignment.Left);
                if (Helper.PrintTranslation.CanPrintInSecondLanguage)
                {
                    PrintLineInSecondaryLanguage(_arr, clsConfig.getprintmsg("6087") + " :  " + _table.CustomerName.Trim(), null, null, Helper.Alignment.Left);
                }
                PrintLineInTwoLanguages(_arr, clsConfig.getprintmsg("6053"), " :  " + memberPhone, null, null, Helper.Alignment.Left);
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
            }

            // This small pager line is skipped for "0". The large centered pager line further down
            // only checks for a non-empty value.
            if (!string.IsNullOrEmpty(_table.PagerNo) && _table.PagerNo != "0")
            {
                PrintLineInTwoLanguages(_arr, clsConfig.getprintmsg("6249"), " : " + _table.PagerNo, null, null, Helper.Alignment.Left);
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
            }

            ////////////////////////////////////배달 내역
            var receiptBuilder = new Helper.ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(_arr);

            // Delivery details print for the DELIVERY or CATERING take process, or for process "R"
            // or "A", and only when IsDelivery is true.
            if (m_takeProcess == "DELIVERY" || _table.strprocess == "R" || m_takeProcess == "CATERING" || _table.strprocess == "A")
            {
                if (_table.IsDelivery == true)
                {
                    if (da.Tables[6].Rows.Count > 0)
                    {
                        // All fields come from row 0 of table 6. Address, city, zip, street and
                        // state print only when non-empty. Phone and name always print, even when
                        // empty.
                        string strAddress = da.Tables[6].Rows[0]["Address"].ToString();
                        string strZipCode = da.Tables[6].Rows[0]["Zip"].ToString();
                        string strCity = da.Tables[6].Rows[0]["City"].ToString();
                        string strState = da.Tables[6].Rows[0]["State"].ToString();
                        string strPhoneNumber = da.Tables[6].Rows[0]["CUSTOMERPHONE"].ToString();
                        string strCustomerName = da.Tables[6].Rows[0]["NAME"].ToString();
                        string strMemo = da.Tables[6].Rows[0]["DEL_MEMO"].ToString();
                        string strStreet = da.Tables[6].Rows[0]["Street"].ToString();

                        PrintLineInTwoLanguages(_arr, clsConfig.getprintmsg("6275"), null, 2, Helper.Alignment.Middle);
                        receiptBuilder.AddEmptyLine(1);
                        if (!string.IsNullOrEmpty(strAddress))
                        {
                            PrintLineInTwoLanguages(_arr, clsConfig.getprintmsg("1263"), "  : " + strAddress, null, null, Helper.Alignment.Left);
                        }
                        if (!string.IsNullOrEmpty(strCity))
                        {
                            PrintLineInTwoLanguages(_arr, clsConfig.getprintmsg("1264"), "  : " + strCity, null, null, Helper.Alignment.Left);
                        }
                        if (!string.IsNullOrEmpty(strZipCode))
                        {
                            PrintLineInTwoLanguages(_arr, clsConfig.getprintmsg("5441"), "  : " + strZipCode, null, null, Helper.Alignment.Left);
                        }
                        if (!string.IsNullOrEmpty(strStreet))
                        {
                            PrintLineInTwoLanguages(_arr, clsConfig.getprintmsg("5442"), "  : " + strStreet, null, null, Helper.Alignment.Left);
                        }
                        if (!string.IsNullOrEmpty(strState))
                        {
                            PrintLineInTwoLanguages(_arr, clsConfig.getprintmsg("1265"), "  : " + strState, null, null, Helper.Alignment.Left);
                        }
                        PrintLineInTwoLanguages(_arr, clsConfig.getprintmsg("6053"), "  : " + strPhoneNumber, null, null, Helper.Alignment.Left);
                        PrintLineInTwoLanguages(_arr, clsConfig.getprintmsg("5163"), "  : " + strCustomerName, null, null, Helper.Alignment.Left);

                        // With a second language enabled, the same memo line is added twice,
                        // because both adds use the same message and memo text.
                        if (!string.IsNullOrEmpty(strMemo))
                        {
                            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
                            if (Helper.PrintTranslation.CanPrintInSecondLanguage)
                            {
                                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "MEMO", clsConfig.getprintmsg("5037") + " : " + strMemo));
                            }
                            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "MEMO", clsConfig.getprintmsg("5037") + " : " + strMemo));
                        }
                    }
                    // The closing separator is added even when table 6 has no rows, so only the
                    // heading-less separator appears then.
                    _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
                }
            }

            // Printed at size 2 and centered through the receipt builder whenever PagerNo is
            // non-empty, including "0".
            if (!string.IsNullOrEmpty(_table.PagerNo))
            {
                receiptBuilder.AddRichString(clsConfig.getprintmsg("6249") + " : " + _table.PagerNo, null, 2, Helper.Alignment.Middle);
                receiptBuilder.AddLine(1);
            }
            // Any non-null TablePagerNo gets a centered FONT3 memo line with its label, between
            // blank lines.
            if (_table.TablePagerNo != null)
            {
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT3", ""));
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "MEMO", _table.TablePagerLabel + " : " + _table.TablePagerNo + "\n"));
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
            }

            // For a service provider, the status message depends on the header's PAID and PAYCARD.
            // PAID "1" with PAYCARD 1 or 2 picks one of two messages. PAID "1" with any other
            // PAYCARD leaves the status empty. Any other PAID value picks the unpaid message.
            if (!string.IsNullOrWhiteSpace(_table.serviceProvider))
            {
                string status = string.Empty;
                string paymentStatus = da.Tables[0].Rows[0]["PAID"]?.ToString();
                string paidBy = da.Tables[0].Rows[0]["PAYCARD"]?.ToString();
                if (paymentStatus == "1")
                {
                    if (clsUtil.str2int32(paidBy) == 1)
                    {
                        status = clsConfig.getprintmsg("6854");
                    }
                    else if (clsUtil.str2int32(paidBy) == 2)
                    {
                        status = clsConfig.getprintmsg("6855");
                    }
                }
                else
                {
                    status = clsConfig.getprintmsg("1973");
                }
                // Single quotes in the provider code are doubled so the code stays inside the
                // quoted SQL literal of the lookup.
                var driver = clsDBProcess.DBSelect($"SELECT [NAME] FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE='{_table.serviceProvider.Replace("'", "''")}'", true);
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT3", ""));
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "MEMO", $"{clsConfig.getprintmsg("6099")} : {driver}\n"));
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "MEMO", $"{status}\n"));
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
            }

            // The footer follows: left alignment and FONT1 for the current local time in the
            // default culture format, then the centered CF121 slot 20 text, then left alignment
            // again.
            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));
            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", DateTime.Now.ToString()));
            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "MEMO", clsConfig.codevals("CF121", 20)));
            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "NEAR", ""));

            // With CF121 slot 13 set to "1", a CODE39 barcode of sale date followed by check
            // number ends the receipt.
            if (clsConfig.codevals("CF121", 13) == "1")
            {
                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("BARCODE", "CODE39", _table.saledate + _table.check_num));
            }
        }


        /// <summary>
        /// Requires tables 1 to 4, with items in table 1. printer "O" gates second-language lines
        /// by CF121 slot 15, and printer "R" gates them by CF120 slot 15. Each item prints its
        /// quantity and name with the line amount, then its modifiers, its discount and its tax.
        /// </summary>
        public void Item_Print(DataSet da, List<string[]> _arr, PrintTypeEnum _enmPrintType, string printer)
        {
            var receiptBuilder = new Helper.ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(_arr);

            bool bRecpIngPrint = clsConfig.codevals("CF120", 15) == "1" ? true : false;
            bool bOrderIngPrint = clsConfig.codevals("CF121", 15) == "1" ? true : false;

            string AmountFormat = "";
            // AmountFormat is filled by reference from format setting "110" and used for every
            // amount on the item lines.
            clsConfig.getformat("110", ref AmountFormat);

            // Holds the last printed seat, so a seat heading is added only when the seat changes.
            // Rows on seats 1, 1, 2 get headings before the first and third rows.
            string seat_no = "";

            PrintOrderHeader(_arr, "Amount");

            foreach (DataRow row in da.Tables[1].Rows)
            {
                // The quantity prints in the default number format. Unit-coded or weighed items
                // get the format Helper.Util.GetUnitFormat gives for their UnitCode.
                double d_qty = clsUtil.str2float(row["QTY"].ToString());
                string sqty = d_qty.ToString();

                if (!string.IsNullOrWhiteSpace(row["UnitCode"]?.ToString()) || row["weightchk"]?.ToString() == "1")
                {
                    d_qty = clsUtil.str2float(row["QTY"].ToString());
                    sqty = d_qty.ToString(Helper.Util.GetUnitFormat(row["UnitCode"]?.ToString()));
                }

                string sname = row["name1"].ToString();
                string sname2 = row["name2"].ToString();
                string amtprice = string.Empty;
                // d_qty is reused as the line amount. For a weighed item it is (PRICE - MPRICE) *
                // QTY + MPRICE, so PRICE 12, MPRICE 2 and QTY 0.5 give 7. Otherwise it is PRICE *
                // QTY.
                if (row["weightchk"].ToString() == "1")
                {
                    d_qty = (clsUtil.str2float(row["PRICE"].ToString()) - clsUtil.str2float(row["MPRICE"].ToString())) * clsUtil.str2float(row["QTY"]) + clsUtil.str2float(row["MPRICE"].ToString());
                    amtprice = d_qty.ToString(AmountFormat);
                }
                else
                {
                    d_qty = clsUtil.str2float(row["PRICE"].ToString()) * clsUtil.str2float(row["QTY"]);
                    amtprice = d_qty.ToString(AmountFormat);
                }

                // Seat handling runs only when the item table has a seat_no column and the row's
                // seat is not blank. Seated quantities are indented by two spaces.
                if (row.Table.Columns.Contains("seat_no") && !string.IsNullOrEmpty(row["seat_no"].ToString()) && row["seat_no"].ToString().Trim().Length > 0)
                {
                    if (seat_no != row["seat_no"].ToString())
                        _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("2451") + " #: " + row["seat_no"].ToString()));
                    sqty = "  " + sqty.TrimStart();
                    seat_no = row["seat_no"].ToString();
                }

                ///////////////////////수량과 가격*수량 사이의 간격
                //********1******//수량
                receiptBuilder.AddDoubleAlignmentRichString(
                    RecpForm2(sqty, -3) + sname, //메뉴 아이템명
                    amtprice, //가격
                    fontType: 1,
                    boldSize: 1);

                // The second name is printed only when it is non-empty and the flag for this
                // printer type is on.
                if (sname2 != "")
                {
                    if (bOrderIngPrint && printer == "O" || bRecpIngPrint && printer == "R")
                        _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", RecpForm(""  //수량없는 2nd
                            , sname2, false)));
                }

                // Table 2 rows matching the item's SNO and LNO print as indented names. Any
                // exception, such as a missing table or a filter that doesn't parse, is swallowed
                // so the rest of the item still prints.
                try //*********2******************
                {
                    foreach (DataRow row1 in da.Tables[2].Select(" sno = " + row["SNO"].ToString() + "and lno = " + row["LNO"].ToString()))
                    {
                        _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", RecpForm("" //이하 한줄짜리 메뉴 이후 빈칸
                            , "  " + row1["NAME"].ToString(), false)));
                    }
                }
                catch { }

                // Table 3 rows are matched by SNO only. Each prints NAME1, then NAME2 under the
                // same printer-type flag as the item's second name.
                try  //**********3*********
                {
                    foreach (DataRow row1 in da.Tables[3].Select("sno = " + row["SNO"].ToString()))
                    {
                        _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", RecpForm(""
                            , "  " + row1["NAME1"].ToString(), false)));

                        if (row1["NAME2"] != null && row1["NAME2"].ToString() != "")
                        {
                            if (bOrderIngPrint && printer == "O" || bRecpIngPrint && printer == "R")
                                _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", RecpForm(""
                                    , "  " + row1["NAME2"].ToString(), false)));
                        }

                        try
                        { //*******3-1 중분류********************있는경우만 표시
                            // With CF121 slot 11 set to "0", the table 4 rows that match this
                            // table 3 row's own lno and sno are nested under it.
                            if (clsConfig.codevals("CF121", 11) == "0")
                            {
                                foreach (DataRow row2 in da.Tables[4].Select("lno = " + row1["lno"].ToString() + "and sno = " + row1["sno"].ToString()))
                                {
                                    _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", RecpForm(""
                                       , "  " + row2["NAME"].ToString(), false)));
                                }
                            }
                        }
                        catch { }
                        //*******3-1 중분류********************Ended
                    }
                }
                catch { }

                try  //*********4**********
                {
                    // The same CF121 slot 11 gate prints the table 4 rows that match the item's
                    // own SNO and LNO.
                    if (clsConfig.codevals("CF121", 11) == "0")
                    {
                        foreach (DataRow row1 in da.Tables[4].Select(" sno = " + row["SNO"].ToString() + "and lno = " + row["LNO"].ToString()))
                        {
                            _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", RecpForm(""
                                , "  " + row1["NAME"].ToString(), false)));
                        }
                    }
                }
                catch { }
                //*********4**********Ended

                if (clsUtil.str2float(string.IsNullOrEmpty(row["DC_AMT"].ToString()) ? "0" : row["DC_AMT"].ToString()) != 0)
                {
                    string unicode = "";
                    // The discount amount follows the rule PrintCalcInfo uses for ddc_all. A
                    // weighed item shows DC_AMT as is; otherwise DC_AMT times QTY is shown, so
                    // DC_AMT 1 with QTY 3 prints -3. The label comes from the NAME column, not
                    // name1.
                    if (row["WEIGHTCHK"].ToString() == "1")
                    {
                        _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                            Str2Content("                " + row["NAME"].ToString() + "  " + unicode, "-" + clsUtil.str2float(row["DC_AMT"]).ToString(AmountFormat))));
                    }
                    else
                    {
                        _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                            Str2Content("                " + row["NAME"].ToString() + "  " + unicode, "-" + (clsUtil.str2float(row["DC_AMT"]) * clsUtil.str2float(row["QTY"])).ToString(AmountFormat))));
                    }
                }

                // The item's tax lines come last, after its discount line.
                PrintItemTax(row, _arr);
            }
        }
    }
}
