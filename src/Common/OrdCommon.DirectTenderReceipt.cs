/*
 * Prints a sale receipt for one payment directly to the R00 printer over USB. It reads the sale
 * header for the receipt number from the database, works out how many copies to print from
 * configuration and the tender, and then builds each copy as a fresh ordered list of printer
 * commands from DocumentPrinter.GetContent. Each copy holds a store header, the receipt number,
 * the POS id, a table or employee line, a tender section chosen by _type, a date, memos and an
 * optional barcode. Most layout choices are read from clsConfig.codevals, and the method returns
 * nothing: its only output is the printed copies.
 */
using ZENMETOR;
using ZENMETOR.Util;
using Models;
using PrintXP.POSPrinter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// The _type value picks the tender section: CARD and CARD1 print card details and a
        /// signature block, GIFT prints a balance block, and any other value prints one amount line
        /// labelled with _type itself.
        /// </summary>
        public void Direct_MakeSaleBill(string orgrecno, string _type, PAYINFO _payinfo, double _balance)
        {
            // This is filled by clsConfig.getformat("110") and then used as the numeric format
            // string for every amount printed through ToString(ps_fmt).
            string ps_fmt = string.Empty;

            ArrayList retarr = new ArrayList();
            DataTable dt_h = new DataTable();
            DataTable dt_d = new DataTable();


            // This holds a column name, not a value, and it is pasted into the header SQL
            // unquoted. CF124 item 7 set to "1" selects SERVER_EMPCODE and any other value selects
            // REG_EMPCODE as the employee whose name F_GETEMPNAME returns.
            string LSEMPCOD = string.Empty;

            if (clsConfig.codevals("CF124", 7) == "1")
            {
                LSEMPCOD = "SERVER_EMPCODE";
            }
            else
            {
                LSEMPCOD = "REG_EMPCODE";
            }

            // A null receipt number becomes an empty string, and each single quote is doubled so
            // the value stays inside the quoted SQL literal below.
            string safeRecNo = (orgrecno ?? string.Empty).Replace("'", "''");

            // The header is matched on the concatenation hdate+hno. The receipt code below reads
            // column 0 as the table name, column 1 as the employee name and column 2 as BUSI_TYPE,
            // so the column order here must not change.
            string h_sql = "select dbo.F_GETTABLENAME(tab_code),dbo.F_GETEMPNAME(" + LSEMPCOD + ")" + Environment.NewLine +
                ", SH.BUSI_TYPE, SH.REG_DATE, SH.CHECK_LINK from sale_h SH " + Environment.NewLine +
                            "where SH.hdate+SH.hno = '" + safeRecNo + "'";

            string d_sql = "select SD.qty,ITEM.name1 as name,SD.sprice as price , item.weightchk " + Environment.NewLine +
                "from sale_d SD join item on SD.item_submenu = item.item_code" + Environment.NewLine +
                "where hdate+hno = '" + safeRecNo + "' and lno = '0'";


            clsConfig.getformat("110", ref ps_fmt);



            // The header section, the receipt number and the REG_DATE and barcode options index
            // dt_h.Rows[0]. If no sale_h row matches the receipt number, that indexing throws
            // IndexOutOfRangeException.
            clsDBProcess.DBSelect(h_sql, dt_h, true, true);
            clsDBProcess.DBSelect(d_sql, dt_d, true, true);

            // The copy count defaults to CF120 item 3, or 1 when that is empty. Convert.ToInt32
            // throws on a non-numeric value, and a value of 0 makes the loop below print nothing.
            int iPrintCnt = 1;

            if (string.IsNullOrEmpty(clsConfig.codevals("CF120", 3)))
                iPrintCnt = 1;
            else
                iPrintCnt = Convert.ToInt32(clsConfig.codevals("CF120", 3));

            // This check ignores case, and it only changes the count when a card number is
            // present. A CARD payment with a card number prints CF120 item 5 copies, or 2 when
            // item 5 is empty. For example, CF120 item 3 = "1" and item 5 empty give 1 copy for
            // cash and 2 for a card.
            if (_type.ToUpper() == "CARD" || _type.ToUpper() == "CARD1")
            {
                if (!string.IsNullOrEmpty(_payinfo.strcardno))
                {
                    if (string.IsNullOrEmpty(clsConfig.codevals("CF120", 5)))
                        iPrintCnt = 2;
                    else
                        iPrintCnt = Convert.ToInt32(clsConfig.codevals("CF120", 5));

                }
            }


            // Each pass rebuilds the whole command list and opens its own printer object. The
            // copies are identical except for DateTime.Now, which is read again on every pass.
            for (int i = 0; i < iPrintCnt; i++)
            {
                List<string[]> docs = new List<string[]>();


                // 입력 전문 구성 시작

                docs.Clear();

                // The entries form an ordered stream, so each FONT or FORMAT entry comes before
                // the lines it styles. The code switches back to FONT1 and NEAR after every
                // emphasized block so later lines are not left bold or centered.
                if (clsConfig.codevals("CF120", 1) == "1") docs.Add(DocumentPrinter.GetContent("IMAGE", "", ""));
                docs.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                docs.Add(DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                docs.Add(DocumentPrinter.GetContent("STR", "STORENAME", clsConfig.codevals("CF100", 1))); //상호명
                docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));   // 원래하던 크기로 다시 초기화
                if (clsConfig.codevals("CF100", 4).Length > 0) docs.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 4)));  //대표자명
                // The three address parts are joined with single spaces whenever any one of them
                // is non-empty, so blank parts leave extra spaces rather than dropping the line.
                if (clsConfig.codevals("CF100", 11).Length > 0 || clsConfig.codevals("CF100", 12).Length > 0 || clsConfig.codevals("CF100", 5).Length > 0) //지역2   지역3  주소
                    docs.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 11) + " " + clsConfig.codevals("CF100", 12) + " " + clsConfig.codevals("CF100", 5)));
                if (clsConfig.codevals("SR102", 1).Length > 0) docs.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("SR102", 1)));   //사업자 번호

                docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                docs.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                docs.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1443")));  //영수증
                docs.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                docs.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                // The receipt number is printed through MaskCheckNo unless CF120 item 19 is "1",
                // which hides this centered block entirely.
                if (clsConfig.codevals("CF120", 19) != "1")
                {
                    docs.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                    docs.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    docs.Add(DocumentPrinter.GetContent("STR", "", MaskCheckNo(dt_h.Rows[0]["CHECK_LINK"].ToString())));    // 영수증번호
                    docs.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                    docs.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                    docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                }
                docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("", clsConfig.getprintmsg("6256") + " : " + clsUtil.getposid())));

                // The line printed per header row depends on BUSI_TYPE. "E" labels the employee
                // with message 5451, "T" labels them with the table name, and any other type
                // always uses the table name. When CF124 item 11 is "1", the label for E and T
                // becomes six spaces, so only the employee name shows.
                foreach (DataRow drow in dt_h.Rows)
                {
                    if (drow[2].ToString().Trim() == "E")
                    {
                        if (clsConfig.codevals("CF124", 11) != "1")
                        {
                            docs.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                            docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5451"), drow[1].ToString())));
                            docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                        else
                        {
                            docs.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                            docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", drow[1].ToString())));
                            docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                    }
                    else if (drow[2].ToString().Trim() == "T")
                    {
                        if (clsConfig.codevals("CF124", 11) != "1")
                        {
                            docs.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                            docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(drow[0].ToString(), drow[1].ToString())));
                            docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                        else
                        {
                            docs.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                            docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", drow[1].ToString())));
                            docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                    }
                    else
                    {
                        docs.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                        docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(drow[0].ToString(), drow[1].ToString())));
                        docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    }
                }
                docs.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                docs.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                // Unlike the copy-count check, this comparison is case-sensitive, so a lowercase
                // "card" gets the card copy count but prints only the generic amount line below.
                if (_type == "CARD" || _type == "CARD1")
                {
                    bool IsCheckSignExempt = false;
                    // A signature is waived only when CF120 item 7 parses to a positive limit and
                    // the paid amount is strictly below it. For example, a limit of 25 with 20
                    // paid is exempt, while 25 or 30 paid is not. An empty or zero limit never
                    // exempts.
                    if ((string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7))) > 0
                        && _payinfo.dpayed < (string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7))))
                    {
                        IsCheckSignExempt = true;
                    }
                    else
                    {
                        IsCheckSignExempt = false;
                    }

                    docs.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                    docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_payinfo.TenderType + " " + clsConfig.getprintmsg("5198") + " :", _payinfo.dpayed.ToString(ps_fmt))));
                    docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    // Under vendor code VN102 the entry method comes straight from the payment
                    // info. Otherwise it is chosen in order: swiped gives 6236, CARD1 gives 6238,
                    // and anything else gives 5249.
                    if (_payinfo.vncode == "VN102")
                    {
                        docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _payinfo.EntryMethod)));   // 거래형태
                    }
                    else
                    {
                        if (_payinfo.Swiped == true)
                            docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6236"))));   // 거래방식
                        else if (_type == "CARD1")
                            docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6238"))));   // 거래방식
                        else
                        {
                            docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("5249"))));   // 거래방식
                        }
                    }
                    // Only the last four digits from CreditInfo.creditlast4digit are printed,
                    // after twelve fixed asterisks, so the full number never reaches the paper.
                    if (!string.IsNullOrEmpty(_payinfo.strcardno))  // 카드번호
                    {
                        //신용카드는 일부 문자로
                        docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6239") + " : ", "************" + CreditInfo.creditlast4digit(_payinfo.strcardno))));
                    }


                    // The expiry line shows the literal XX/XX whenever an expiry date exists; the
                    // actual date is never printed.
                    if (!string.IsNullOrEmpty(_payinfo.strcardexpdate))  // 유효기간
                        docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5537") + " : ", "XX/XX")));

                    if (!string.IsNullOrEmpty(_payinfo.CustomerName) && clsConfig.codevals("CF120", 17) == "1")  // 카드소지자명   
                        docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6240") + " : ", _payinfo.CustomerName)));

                    // Vendor code VN106 suppresses the card company line even when a name is
                    // present.
                    if (!string.IsNullOrEmpty(_payinfo.strcardname) && _payinfo.vncode != "VN106")
                        docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6241") + " : ", _payinfo.strcardname)));  // 카드회사

                    // Only the last 12 characters of the reference are kept. For example, a
                    // 16-character value gives Substring(4, 12), and values of 12 characters or
                    // fewer print whole. VN106 labels the value with message 5896 and other
                    // vendors use 6244.
                    if (!string.IsNullOrEmpty(_payinfo.strTroutID))    //OKAY PAY 카드사 승인번호
                    {
                        string strOKayPayReciptNmb = _payinfo.strTroutID;
                        if (strOKayPayReciptNmb.Length > 12)
                            strOKayPayReciptNmb = _payinfo.strTroutID.Substring(strOKayPayReciptNmb.Length - 12, 12);

                        if (_payinfo.vncode == "VN106")
                        {
                            docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5896") + " : ", strOKayPayReciptNmb)));  // 거래번호
                        }
                        else
                        {
                            docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6244") + " :", strOKayPayReciptNmb)));  // 승인번호
                        }
                    }


                    docs.Add(DocumentPrinter.GetContent("FORMAT", "FAR", ""));
                    docs.Add(DocumentPrinter.GetContent("STR", "LINE3", ""));
                    docs.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6245") + " :", _payinfo.dpayed.ToString(ps_fmt))));   // 결제금액
                    // A cashback line appears only for a positive amount; zero or negative
                    // cashback prints nothing.
                    if (_payinfo.dCashback > 0)
                        docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6234") + " :", _payinfo.dCashback.ToString(ps_fmt))));    // 캐시백

                    docs.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                    docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    // The signature area is printed only when a card number exists, so a card
                    // payment without one ends after the amount lines.
                    if (!string.IsNullOrEmpty(_payinfo.strcardno))
                    {
                        docs.Add(DocumentPrinter.GetContent("FORMAT", "FAR", ""));
                        docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                        docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                        docs.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                        docs.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1836") + "  " + new string('_', 17)));
                        docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                        docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                        docs.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1585") + "  " + new string('_', 17)));
                        docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                        docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                        docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        // A signature that is not exempt gets the agreement memo, a signature rule
                        // and the cardholder name under it. An exempt one gets only the exemption
                        // memo.
                        if (IsCheckSignExempt == false)
                        {
                            docs.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                            docs.Add(DocumentPrinter.GetContent("STR", "MEMO", strAgreementMsg));   // 안내
                            docs.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                            docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                            docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                            docs.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                            docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6246") + " :", "_________________________")));
                            docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                            docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            docs.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                            if (!string.IsNullOrEmpty(_payinfo.CustomerName))
                                docs.Add(DocumentPrinter.GetContent("STR", "", _payinfo.CustomerName));
                            docs.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                            docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                        }
                        else
                        {
                            docs.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                            docs.Add(DocumentPrinter.GetContent("STR", "MEMO", strSignExempt));   // 안내
                            docs.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                            docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                    }
                }
                else if (_type == "GIFT")
                {
                    docs.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                    docs.Add(DocumentPrinter.GetContent("STR", "", _type));
                    docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("    " + _type + " " + clsConfig.getprintmsg("5438") + " :", _payinfo.strcardno)));  //gift카드명    _type    //gift카드번호 
                    docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("    " + _type + " :", _payinfo.dpayed.ToString(ps_fmt))));   // 결제금액 
                    docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("    " + _type + clsConfig.getprintmsg("5275") + " :", _payinfo.dchange.ToString(ps_fmt))));  // 잔액 
                }
                else
                {
                    // Any tender other than card or gift prints just this one line with the raw
                    // _type text as its label.
                    docs.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_type + " :", _payinfo.dpayed.ToString(ps_fmt))));
                }

                docs.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                docs.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                // An empty value or "0" prints the current time and "1" prints the sale's
                // REG_DATE. Any other value in CF120 item 18 prints no date line at all.
                switch (clsConfig.codevals("CF120", 18))
                {
                    case "":
                    case "0":
                        docs.Add(DocumentPrinter.GetContent("STR", "", DateTime.Now.ToString()));
                        break;
                    case "1":
                        docs.Add(DocumentPrinter.GetContent("STR", "", dt_h.Rows[0]["REG_DATE"].ToString()));
                        break;
                }
                docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                docs.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                // The footer memo text is taken directly from CF120 item 20 and is printed
                // centered.
                docs.Add(DocumentPrinter.GetContent("STR", "MEMO", clsConfig.codevals("CF120", 20)));
                docs.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));

                // The refund policy memo is added only for vendor code VN106, after the general
                // footer memo.
                if (_payinfo.vncode == "VN106")
                {
                    docs.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    docs.Add(DocumentPrinter.GetContent("STR", "", ""));
                    docs.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundPolicytMsg));   // 안내
                    docs.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                }

                // When CF120 item 13 is "1", the unmasked CHECK_LINK value is printed as a CODE39
                // barcode, even when the text line above was masked or hidden.
                if (clsConfig.codevals("CF120", 13) == "1")
                {
                    docs.Add(DocumentPrinter.GetContent("BARCODE", "CODE39", dt_h.Rows[0]["CHECK_LINK"].ToString()));
                }

                docs.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                docs.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6251")));
                docs.Add(DocumentPrinter.GetContent("STR", "", ""));

                // The port is looked up from configuration for printer R00 and the connection type
                // is fixed to USB. The object is disposed after each copy, so a new one is needed
                // on every pass.
                DocumentPrinter Temp = new DocumentPrinter($"{clsConfig.GetPORT("R00")}", PRINTHILL.clsPOSPrint.PRINTTYPE.USB, "R00");
                Temp.PrintData(docs, 1);
                Temp.Dispose();
            }


            // Both tables are released only after every copy has printed, because each pass reads
            // the header rows again.
            dt_h.Dispose();
            dt_d.Dispose();
            return;
        }
    }
}
