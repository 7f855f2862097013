/*
 * Builds receipt-style slips for a POS and sends them straight to a printer: a card void slip, a
 * cancellation slip for one payment of a check, a split-amount slip and a table-move ticket. It
 * also holds text helpers that pad quantities and prices and that add header and bilingual lines.
 * Every slip printed by the Direct_ methods is a list of string arrays made by
 * DocumentPrinter.GetContent, where each entry is either a command (FORMAT, FONT, IMAGE) or a STR
 * line. The list is printed front to back, so a FORMAT or FONT entry affects the STR entries after
 * it until the next one. Settings come from clsConfig.codevals by code and slot, and labels from
 * clsConfig.getprintmsg by message number. Each Direct_ method opens a DocumentPrinter, calls
 * PrintData with the finished list and disposes it, while the helpers only add entries or return
 * strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using ZENMETOR;
using ZENMETOR.Util;
using POPsAPI.Helper;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// Prints a short centered void header, then the receipt number, the masked card number and
        /// the original amount, on the receipt port R00. The receipt number is _strhdate and _hno
        /// joined with no separator, so "A1" and "007" print as "A1007".
        /// </summary>
        public void Direct_MakeCardVoidBill(string _strhdate, string _hno, Models.PAYINFO _payinfo)
        {
            string strformat = string.Empty;
            // strformat is passed by ref and filled by getformat under code "110"; it formats the
            // amount on this slip.
            ZENMETOR.Util.clsConfig.getformat("110", ref strformat);

            List<string[]> arrRecp = new List<string[]>();
            arrRecp.Clear();

            // Slot 1 of CF120 turns the logo on; any value other than "1" skips the IMAGE entry.
            if (clsConfig.codevals("CF120", 1) == "1")
            {
                //로고 출력
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("IMAGE", "", ""));//Setup center의 logo image출력
            }
            // CENTER and BOLD2 stay in effect for the two header lines until FORMAT NEAR below
            // switches to left alignment.
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "BOLD2", ""));

            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6253")));//VOID
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6254")));

            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            // ALIGNDOUBLE lines take the "left|right" text built by Str2Content, label on the left
            // and value on the right.
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("RECNO :", _strhdate + _hno)));
            // Only the last four digits returned by creditlast4digit are printed, after a fixed
            // run of asterisks.
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6239") + " : ", " ************" + POPsAPI.Common.CreditInfo.creditlast4digit(_payinfo.strcardno))));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1523") + " :", _payinfo.dorgbal.ToString(strformat))));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));

            // The port comes from the R00 entry; the printer object is disposed right after the
            // single PrintData call.
            PrintXP.POSPrinter.DocumentPrinter docPrinter = new PrintXP.POSPrinter.DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00")), CALDEFEN.clsPOSPrint.PRINTTYPE.KITCHEN, "R00");
            docPrinter.PrintData(arrRecp);//영수증 출력순서는 앞에서부터
            docPrinter.Dispose();
        }

        /// <summary>
        /// Prints a void bill for one payment of a check: reads the check header, its order lines
        /// with LNO '0' and one payment row, then prints iprinttimes copies. _saledate and _checkno
        /// pick the check, and sno picks the row in ORDER_AC.
        /// </summary>
        public void Direct_MakeFirstSaleCancelBill(string _saledate, string _checkno, string sno)
        {
            List<string[]> arrRecp = new List<string[]>();
            arrRecp.Clear();
            string apptype, pay_type, appamt, idstr, appno, in_name, expdate, cardcompany_name;
            string strformat = string.Empty;
            string paytypedesc = string.Empty;
            double giftvalue = -1;
            ArrayList arrsql = new ArrayList();

            clsConfig.getformat("110", ref strformat);

            // Null becomes empty and each single quote is doubled before the values are spliced
            // into the SQL literals, so "O'K" becomes "O''K".
            string sqlSaleDate = (_saledate ?? string.Empty).Replace("'", "''");
            string sqlCheckNo = (_checkno ?? string.Empty).Replace("'", "''");
            string sqlSno = (sno ?? string.Empty).Replace("'", "''");

            DataSet dsrec = new DataSet();
            // Chooses which ORDER_H employee column feeds F_GETEMPNAME: SERVER_EMPCODE when slot 7
            // of CF124 is "1", REG_EMPCODE otherwise.
            string serveKey = string.Empty;
            //직원명 표시에 따른 key지정
            if (clsConfig.codevals("CF124", 7) == "1")
            {
                serveKey = "SERVER_EMPCODE";
            }
            else
            {
                serveKey = "REG_EMPCODE";
            }

            // The three queries go into one ArrayList and DBSelect fills dsrec, so Tables[0], [1]
            // and [2] below follow the order they are added: header, order lines, payment.
            arrsql.Add(" SELECT dbo.F_GETTABLENAME(tab_code) as TNAME, BUSI_TYPE, " + Environment.NewLine +
                    "dbo.F_GETEMPNAME(" + serveKey + ") as EMPNAME " + Environment.NewLine +
                        "from ORDER_H " + Environment.NewLine +
                    "WHERE SALEDATE = '" + sqlSaleDate + "' AND CHECK_NO = '" + sqlCheckNo + "' ");

            // Only lines with LNO '0' are read; REG_DATE of the first such row is printed as the
            // time when slot 18 of CF120 is "1".
            arrsql.Add(" SELECT OD.QTY, ITEM.NAME1 AS NAME, OD.PRICE, ITEM.WEIGHTCHK, OD.REG_DATE " + Environment.NewLine +
                    "FROM ORDER_D OD JOIN ITEM ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE " + Environment.NewLine +
                        "WHERE SALEDATE = '" + sqlSaleDate + "' AND CHECK_NO = '" + sqlCheckNo + "' AND LNO = '0'");

            arrsql.Add(" SELECT PAY_TYPE, APPTYPE, APPAMT, IDSTR, APPNO, CARDCOMPANY_NAME, IN_NAME, EXPDATE, COMPANYNO FROM ORDER_AC " + Environment.NewLine +
                "WHERE SALEDATE = '" + sqlSaleDate + "' AND CHECK_NO = '" + sqlCheckNo + "' AND SNO = '" + sqlSno + "' ");

            // Rows[0] is read below with no row count check, so an empty payment result throws
            // IndexOutOfRangeException here. The same holds for Tables[0] inside the loop, and for
            // Tables[1] when its row is needed.
            clsDBProcess.DBSelect(arrsql, dsrec);

            pay_type = dsrec.Tables[2].Rows[0]["pay_type"].ToString();
            apptype = dsrec.Tables[2].Rows[0]["apptype"].ToString();
            appamt = dsrec.Tables[2].Rows[0]["appamt"].ToString();
            idstr = dsrec.Tables[2].Rows[0]["idstr"].ToString();
            appno = dsrec.Tables[2].Rows[0]["appno"].ToString();
            expdate = dsrec.Tables[2].Rows[0]["expdate"].ToString();
            in_name = dsrec.Tables[2].Rows[0]["in_name"].ToString();
            string companyno = dsrec.Tables[2].Rows[0]["companyno"].ToString();
            cardcompany_name = dsrec.Tables[2].Rows[0]["cardcompany_name"].ToString();

            // Maps the payment code to a label; ToUpper makes the match case-insensitive. Any code
            // outside PY100 to PY106 leaves the label empty, which sends the slip down the
            // non-card branch with a bare " : amount" line.
            paytypedesc = "";
            switch (pay_type.ToUpper())
            {
                case "PY100":
                    paytypedesc = "CASH";
                    break;
                case "PY101":
                    paytypedesc = "CARD";
                    break;
                case "PY102":
                    paytypedesc = "CHECK";
                    break;
                case "PY103":
                    paytypedesc = "GIFT";
                    break;
                case "PY104":
                    paytypedesc = "INHOUSE";
                    break;
                case "PY105":
                    paytypedesc = "POINT";
                    break;
                case "PY106":
                    paytypedesc = "COUPON";
                    break;

            }

            // Copies default to 1 when slot 3 of CF120 is empty; a non-numeric value makes
            // Convert.ToInt32 throw FormatException before anything prints.
            int iprinttimes = string.IsNullOrEmpty(clsConfig.codevals("CF120", 3)) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3));


            //giftcard 사인추가
            if (paytypedesc.ToUpper() == "CARD" && !string.IsNullOrEmpty(idstr))
            {
                // A card payment with a stored card number (idstr) takes its copy count from slot
                // 5 instead, defaulting to 2 when that slot is empty. A value of 0 prints nothing,
                // since the loop below never runs.
                if (string.IsNullOrEmpty(clsConfig.codevals("CF120", 5)))
                {
                    iprinttimes = 2;
                }
                else
                {
                    iprinttimes = Convert.ToInt32(clsConfig.codevals("CF120", 5));
                }
            }

            for (int i = 0; i < iprinttimes; i++)
            {
                // A fresh list for each copy keeps the previous copy's entries from being printed
                // again.
                arrRecp = new List<string[]>();
                if (clsConfig.codevals("CF120", 1) == "1")
                {
                    //로고 출력
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("IMAGE", "", ""));//Setup center의 logo image출력
                }
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                // Store name from slot 1 of CF100, sent with the STORENAME option in BOLD5.
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "STORENAME", clsConfig.codevals("CF100", 1)));

                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));
                // Optional store lines are printed only when their setting is non-empty. Slots 11,
                // 12 and 5 share one line joined by spaces, so a missing part leaves an extra
                // space.
                if (clsConfig.codevals("CF100", 4).Length > 0)
                {
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 4)));
                }

                if (clsConfig.codevals("CF100", 11).Length > 0 || clsConfig.codevals("CF100", 12).Length > 0 || clsConfig.codevals("CF100", 5).Length > 0)
                {
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 11) + " " + clsConfig.codevals("CF100", 12) + " " + clsConfig.codevals("CF100", 5)));
                }

                // Slot 1 of SR102 adds one more free-text line when set.
                if (clsConfig.codevals("SR102", 1).Length > 0)
                {
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.codevals("SR102", 1)));
                }

                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));

                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                // Header for the slip, printed in BOLD3 and still centered from the format set
                // above.
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6048")));//Void Bill
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT2", ""));
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
                // Slot 19 of CF120 equal to "1" hides the centered saledate-checkno line; any
                // other value, empty included, prints it, e.g. "X1-0042" for saledate "X1" and
                // check "0042".
                if (clsConfig.codevals("CF120", 19) != "1")
                {
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", _saledate + "-" + _checkno));
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT2", ""));
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
                }
                // The left side is empty, so the 6256 label and the value from getposid print
                // together on the right.
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("", clsConfig.getprintmsg("6256") + " : " + clsUtil.getposid())));
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                // BUSI_TYPE picks the left side of the employee line: E shows label 5451, T the
                // table name, R label 1137, and any other value the table name. For E and T, slot
                // 11 of CF124 equal to "1" swaps the left side for six spaces.
                if (dsrec.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "E")
                {
                    if (clsConfig.codevals("CF124", 11) != "1")
                    {
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5451"), dsrec.Tables[0].Rows[0]["EMPNAME"].ToString())));
                    }
                    else
                    {
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", dsrec.Tables[0].Rows[0]["EMPNAME"].ToString())));
                    }
                }
                else if (dsrec.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "T")
                {
                    if (clsConfig.codevals("CF124", 11) != "1")
                    {
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(dsrec.Tables[0].Rows[0]["TNAME"].ToString(), dsrec.Tables[0].Rows[0]["EMPNAME"].ToString())));
                    }
                    else
                    {
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", dsrec.Tables[0].Rows[0]["EMPNAME"].ToString())));
                    }
                }
                else if (dsrec.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "R")
                {
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1137"), dsrec.Tables[0].Rows[0]["EMPNAME"].ToString())));
                }
                else
                {
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(dsrec.Tables[0].Rows[0]["TNAME"].ToString(), dsrec.Tables[0].Rows[0]["EMPNAME"].ToString())));
                }


                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));

                // Non-card payments print only the label and the amount, parsed by str2float and
                // then formatted.
                if (paytypedesc != "CARD")
                {
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT3", ""));
                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(paytypedesc + " : ", clsUtil.str2float(appamt).ToString(strformat))));
                }
                else
                {
                    // bagreement true means the signature block is replaced by the exemption memo.
                    bool bagreement = false;

                    //카드결제동의 사인기능 추가 (결제금액 주어진값이상일때 사인)
                    double iagreeamt = string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7));
                    // The threshold comes from slot 7 of CF120, and an empty value or 0 turns the
                    // exemption off. With a threshold of 25, an amount of 18.50 is exempt, while
                    // 25 or more still gets a signature line.
                    if (iagreeamt > 0)
                    {
                        if (clsUtil.str2float(appamt) < iagreeamt)
                        {
                            bagreement = true;
                        }
                    }

                    arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));

                    // The card number is printed masked, with only its last four digits.
                    if (!string.IsNullOrEmpty(idstr))
                    {
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6239") + " : ", "************" + POPsAPI.Common.CreditInfo.creditlast4digit(idstr))));
                    }
                    if (!string.IsNullOrEmpty(expdate))
                    {
                        // The expiry itself is never printed: any stored value shows as the fixed
                        // text XX/XX.
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5537") + " : ", "XX/XX")));
                    }
                    // The holder name needs both a stored name and slot 17 of CF120 set to "1";
                    // the same test gates the name under the signature line.
                    if (!string.IsNullOrEmpty(in_name) && clsConfig.codevals("CF120", 17) == "1")
                    {
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6240") + " : ", in_name)));
                    }
                    // The card company name is left out when slot 1 of CF143 is VN106, whatever
                    // the stored name.
                    string companyCode = clsConfig.codevals("CF143", 1);
                    if (!string.IsNullOrEmpty(cardcompany_name) && companyCode != "VN106")
                    {
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6241") + " : ", cardcompany_name)));
                    }
                    // Approval numbers longer than 12 characters keep only their last 12, so a
                    // 15-character value loses its first 3.
                    if (!string.IsNullOrEmpty(appno))
                    {
                        string sappno = appno;
                        if (sappno.Length > 12)
                        {
                            sappno = appno.Substring(sappno.Length - 12, 12);
                        }
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6244") + " : ", sappno)));
                    }
                    // With a card number present, the amount is multiplied by giftvalue (-1), so
                    // an appamt of "42.00" prints as -42 in the money format under label 6245.
                    if (!string.IsNullOrEmpty(idstr))
                    {
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT3", ""));
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6245") + " : ", (clsUtil.str2float(appamt) * giftvalue).ToString(strformat))));
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "CENTER", ""));

                        // When not exempt, prints the agreement memo, a blank line, an underscored
                        // signature line and then, under the same name rule as above, the holder
                        // name centered beneath it.
                        if (!bagreement)
                        {
                            //사인 추가
                            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "MEMO", strAgreementMsg));
                            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
                            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6246") + " :", "_________________________")));
                            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
                            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                            if (!string.IsNullOrEmpty(in_name) && clsConfig.codevals("CF120", 17) == "1")
                            {
                                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", in_name));
                            }
                        }
                        else
                        {
                            // Exempt amounts get the sign-exempt memo instead of a signature line.
                            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "MEMO", strSignExempt));
                        }

                        // Returns to left alignment and FONT1, so the closing lines after this
                        // block start from the same state in both branches.
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    }
                    else
                    {
                        // Without a card number there is no signature section, only a bold amount
                        // under label 5198 with its sign unchanged.
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5198") + " : ", clsUtil.str2float(appamt).ToString(strformat))));
                    }
                }

                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));

                // Slot 18 of CF120 chooses the time line: empty or "0" prints the current time,
                // "1" prints REG_DATE of the first order line, and any other value prints no time.
                switch (clsConfig.codevals("CF120", 18))
                {
                    case "":
                    case "0":
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", System.DateTime.Now.ToString()));
                        break;
                    case "1":
                        arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", dsrec.Tables[1].Rows[0]["REG_DATE"].ToString()));
                        break;
                }
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
                // Closing message 6252, centered, followed by two blank lines.
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6252")));
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));


                // Each copy opens, prints and disposes its own printer object.
                PrintXP.POSPrinter.DocumentPrinter docPrinter = new PrintXP.POSPrinter.DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00")), CALDEFEN.clsPOSPrint.PRINTTYPE.KITCHEN, "R00");
                docPrinter.PrintData(arrRecp);//영수증 출력순서는 앞에서부터
                docPrinter.Dispose();

            }
            // The DataSet is released only after the loop ends, because every copy reads from it.
            dsrec.Dispose();
        }

        /// <summary>
        /// Prints the check number, masked by MaskCheckNo, and then each entry of alSplit on its
        /// own centered line between two separator lines. ToString is called on each entry, so a
        /// null entry throws NullReferenceException.
        /// </summary>
        public void Direct_Print_SplitAmt(string check_num, ArrayList alSplit)
        {
            List<string[]> arrRecp = new List<string[]>();
            arrRecp.Clear();

            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT3", ""));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT3", ""));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1586") + "# " + MaskCheckNo(check_num)));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            foreach (object str in alSplit)
            {
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", str.ToString()));

            }
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));

            PrintXP.POSPrinter.DocumentPrinter docPrinter = new PrintXP.POSPrinter.DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00")), CALDEFEN.clsPOSPrint.PRINTTYPE.KITCHEN, "R00");
            docPrinter.PrintData(arrRecp);//영수증 출력순서는 앞에서부터
            docPrinter.Dispose();
        }

        /// <summary>
        /// Sends a table-move ticket to the kitchen printer chosen from the BAS_PT value of _curow,
        /// listing the source and target table names and the value from clsUtil.getempno. bmove
        /// picks the header: 6265 for a whole-table move or 6266 for an item move. _curow must have
        /// a BAS_PT column, or its indexer throws ArgumentException.
        /// </summary>
        public void Direct_MakeMoveTabBill(string _srctabname, string _tgttabname, bool bmove, DataRow _curow)
        {
            List<string[]> arrRecp = new List<string[]>();
            arrRecp.Clear();
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "CENTER", ""));

            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "BOLD5", ""));

            //REPR90 20170721 Table Move 별도 ticket 발행 / Bill Split 되는 것 별도 ticket 발행
            if (bmove)
            {
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6265")));//전체 TABLE MOVE
            }
            else
            {
                arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6266")));//ITEM TABLE MOVE
            }
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));//사용하지 않는 경우 2줄 일때는 ""줄 출력
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));
            // Uses the current clock time at the moment the ticket is built.
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", "DATE:" + DateTime.Now.ToString()));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "BOLD3", ""));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6267") + " : " + _srctabname));//테이블 이동 정보 [MOVING FROM : ## 테이블]
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6268") + " : " + _tgttabname));//테이블 이동 정보 [MOVING TO : ## 테이블]
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("FONT", "FONT1", ""));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "LINE1", ""));
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6269") + " : " + clsUtil.getempno())); //이동직원 : 1001 홍길동
            arrRecp.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "", ""));

            // Unlike the receipt slips, this ticket goes to the port from GetKitchenPrintPort
            // under the K00 name.
            PrintXP.POSPrinter.DocumentPrinter docPrinter = new PrintXP.POSPrinter.DocumentPrinter(string.Format("{0}", PrintXP.POSPrinter.DocumentPrinter.GetKitchenPrintPort(_curow["BAS_PT"].ToString())), CALDEFEN.clsPOSPrint.PRINTTYPE.KITCHEN, "K00");
            docPrinter.PrintData(arrRecp);
            docPrinter.Dispose();
        }

        /// <summary>
        /// Builds an item's price line: five spaces, the quantity, then "@ price / unit" with the
        /// price padded to 11 display bytes. For qty 2 and price "3.50" (4 bytes) with no unit
        /// code, 7 spaces are added, giving "     2       @ 3.50 / pc".
        /// </summary>
        public string RecpForm_2Line(double _qty, string _sprice, bool Weight, string UnitCode)
        {
            int iformlen = 11;
            // The unit name is read from the code formed by prefixing "UN", so UnitCode "01" reads
            // "UN01".
            string sUnit = clsConfig.codevals("UN" + UnitCode, "NAME");

            string pQty = _qty.ToString();
            // The quantity is reformatted with the unit's format when a unit code is given or the
            // item is weighed; otherwise the plain ToString of _qty is kept.
            if (!String.IsNullOrWhiteSpace(UnitCode) | Weight)
            {
                pQty = clsUtil.str2float(pQty).ToString(Helper.Util.GetUnitFormat(UnitCode));
            }

            // A price longer than 11 characters is returned as it stands, without the "@" prefix
            // or unit suffix; the padding counts bytes through GetByteLen.
            if (_sprice.Length <= iformlen)
            {
                string sval = "";
                for (int i = clsUtil.GetByteLen(_sprice); i < iformlen; i++)
                {
                    sval += " ";
                }

                // Weighed items show the unit name, other items "/ pc".
                if (Weight)
                    _sprice = sval + "@ " + _sprice + " / " + sUnit;
                else
                    _sprice = sval + "@ " + _sprice + " / pc";
            }
            return "     " + pQty + _sprice;
        }

        /// <summary>
        /// Pads a quantity so the menu name starts at a set column. The width starts at 7, or 4
        /// when _left, loses 2 when the name starts with "*" and gains 3 when qty is one space. For
        /// a qty longer than 1 character, the loop subtracts 0+1+...+(length-1). For "12" and
        /// "Soup" the width is 7-1=6, giving "12    Soup"; for "123" it is 7-3=4, giving "123
        /// Soup".
        /// </summary>
        string RecpForm(string _qty, string _menuname, bool _left)
        {
            int iformlen = 7;
            if (_left)
            {
                iformlen = 4;
            }
            if (_menuname.StartsWith("*"))
            {
                iformlen = iformlen - 2;
            }
            if (_qty.Equals(" "))
            {
                iformlen = iformlen + 3;
            }

            if (_qty.Length > 1)
            {
                for (int i = 0; i < _qty.Length; i++)
                {
                    iformlen = iformlen - (i);
                }
            }

            // When qty is already wider than the width, it is joined to the name with no space
            // between them.
            if (_qty.Length <= iformlen)
            {
                string sval = "";
                for (int i = _qty.Length; i < iformlen; i++)
                {
                    sval += " ";
                }

                _qty = _qty + sval;
            }
            return _qty + _menuname;
        }

        /// <summary>
        /// Trims str, pads it to padding characters and appends "|"; a positive padding
        /// right-aligns and a negative one left-aligns. With padding 6, " 12 " becomes "    12|".
        /// </summary>
        string RecpForm2(string str, int padding)
        {
            return string.Format("{0, " + padding.ToString() + "}", str.Trim()) + "|";
        }

        /// <summary>
        /// Joins the two parts with "|", the left|right form given to the ALIGNDOUBLE lines in this
        /// class; "A" and "B" become "A|B".
        /// </summary>
        string Str2Content(string _str1, string _str2)
        {
            return string.Format("{0}|{1}", _str1, _str2);
        }

        /// <summary>
        /// Returns the entries of array whose third element equals ordername, in their original
        /// order and with duplicates kept. The foreach casts every element to string[], so an
        /// element of any other type throws InvalidCastException.
        /// </summary>
        private List<string[]> OrderDistinctByName(ArrayList array, string ordername, string indexInMenu)
        {
            List<string[]> selectOrders = new List<string[]>();
            foreach (string[] element in array)
            {
                if (element[2] == ordername)
                {
                    selectOrders.Add(element);
                }
            }

            return selectOrders;
        }

        /// <summary>
        /// Adds a column header through a ReceiptBuilder made over arr: the item and 6030 labels on
        /// the left, priceColName on the right, then a separator line from AddLine. When a second
        /// language is available, a blank line and the header in that language come first, then the
        /// primary-language header.
        /// </summary>
        private void PrintOrderHeader(List<string[]> arr, string priceColName = "Amount")
        {
            ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter> docPrinter = new ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(arr);

            string printEndRoomLabel = clsConfig.getprintmsg("6030");
            string itemLabel = clsConfig.getprintmsg("1344");
            string priceLabel = priceColName;

            if (PrintTranslation.CanPrintInSecondLanguage)
            {
                // Using second language
                docPrinter.AddEmptyLine();
                // For ARA the 6030 label comes first, padded to 14 characters; otherwise the item
                // label comes first, padded to 10. "{0, -14}" left-aligns and pads, so a
                // 5-character label gets 9 trailing spaces.
                if (PrintTranslation.Current2ndPOSLanguage == "ARA")
                {
                    docPrinter.AddDoubleAlignmentRichString(string.Format("{0, -14}{1}", PrintTranslation.GetWordBySecondaryLanguage(printEndRoomLabel), PrintTranslation.GetWordBySecondaryLanguage(itemLabel)), PrintTranslation.GetWordBySecondaryLanguage(priceLabel), fontType: 1, boldSize: 1);
                }
                else
                {
                    docPrinter.AddDoubleAlignmentRichString(string.Format("{0, -10}{1}", PrintTranslation.GetWordBySecondaryLanguage(itemLabel), PrintTranslation.GetWordBySecondaryLanguage(printEndRoomLabel)), PrintTranslation.GetWordBySecondaryLanguage(priceLabel), fontType: 1, boldSize: 1);
                }
            }

            // Using primary language
            if (PrintTranslation.CurrentPOSLanguage == "ARA")
            {
                docPrinter.AddDoubleAlignmentRichString(string.Format("{0, -14}{1}", PrintTranslation.GetWordByPrimaryLanguage(printEndRoomLabel), PrintTranslation.GetWordByPrimaryLanguage(itemLabel)), PrintTranslation.GetWordByPrimaryLanguage(priceLabel), fontType: 1, boldSize: 1);
            }
            else
            {
                docPrinter.AddDoubleAlignmentRichString(string.Format("{0, -10}{1}", PrintTranslation.GetWordByPrimaryLanguage(itemLabel), PrintTranslation.GetWordByPrimaryLanguage(printEndRoomLabel)), PrintTranslation.GetWordByPrimaryLanguage(priceLabel), fontType: 1, boldSize: 1);
            }
            docPrinter.AddLine();
        }

        /// <summary>
        /// Returns an empty string when qty is null or empty; otherwise returns the price that
        /// GetItemPrice finds for saleDate, check_no, sno and lno.
        /// </summary>
        string GetPrintPrice(string qty, string _tablename, string menuItem, string saleDate, string check_no, string sno, string lno)
        {
            string resultPrice = string.Empty;
            if (!string.IsNullOrEmpty(qty))
            {
                resultPrice = Helper.Util.GetItemPrice(saleDate, check_no, sno, lno);
            }
            return resultPrice;
        }

        /// <summary>
        /// Adds word in the secondary language first when one is available, then always in the
        /// primary language, with the same font, bold and alignment on both lines.
        /// </summary>
        public void PrintLineInTwoLanguages(List<string[]> arr, string word,
            int? font = null, int? bold = null, Alignment ailgnmet = Alignment.Left)
        {
            ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter> docPrinter = new ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(arr);
            if (Helper.PrintTranslation.CanPrintInSecondLanguage)
            {
                docPrinter.AddRichString(Helper.PrintTranslation.GetWordBySecondaryLanguage(word), fontType: font, boldSize: bold, alignment: ailgnmet);
            }

            docPrinter.AddRichString(Helper.PrintTranslation.GetWordByPrimaryLanguage(word), fontType: font, boldSize: bold, alignment: ailgnmet);
        }

        /// <summary>
        /// Numeric values print only on the primary line: "12.50" leaves the secondary line as just
        /// the translated word, while a non-numeric value such as "T5" is appended on both lines.
        /// </summary>
        public void PrintLineInTwoLanguages(List<string[]> arr, string word, string value,
            int? font = null, int? bold = null, Alignment ailgnmet = Alignment.Left)
        {
            ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter> docPrinter = new ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(arr);
            if (Helper.PrintTranslation.CanPrintInSecondLanguage)
            {
                string valueTrans = value;
                double valueTransNum = 0;
                if (double.TryParse(value, out valueTransNum))
                {
                    valueTrans = "";
                }
                docPrinter.AddRichString(Helper.PrintTranslation.GetWordBySecondaryLanguage(word) + valueTrans, fontType: font, boldSize: bold, alignment: ailgnmet);
            }

            docPrinter.AddRichString(Helper.PrintTranslation.GetWordByPrimaryLanguage(word) + value, fontType: font, boldSize: bold, alignment: ailgnmet);
        }
    }
}
