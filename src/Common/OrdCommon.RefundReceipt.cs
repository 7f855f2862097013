/*
 * Builds refund receipts and a void-error slip as ordered lists of printer entries, where each
 * entry is either a text line or a "PRTF(...)" directive that switches alignment, bold, font,
 * reverse print, logo image, line feed or paper cut for the lines that follow it. Both methods
 * clear the caller's list, add "CHECK" and "PRTF(@)" first and end with a feed and a full cut, so
 * the list holds one complete job. MakeSaleBill reads the sale header from SALE_H, takes store
 * details and options from configuration, and prints the item lines from the caller's table,
 * optionally regrouped through a temporary SQL table. It then prints totals, a section for the
 * tender type, and the footer.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using ZENMETOR.Util;
using PrintXP.POSPrinter;
using Models;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// Builds a refund receipt for the sale whose hdate and hno, joined, equal orgrecno. _al
        /// receives the output, _dt holds the item rows, and _payinfo supplies tender and card
        /// data. The amounts _dcall, _nettotal and _taxtotal are printed as given, and
        /// _enmPrintTarget picks the merchant or customer variant.
        /// </summary>
        public void MakeSaleBill(string orgrecno, string _type, DataTable _dt, ArrayList _al, PAYINFO _payinfo,
            double _dcall, double _nettotal, double _taxtotal, PrintTarget _enmPrintTarget)
        {
            // Filled from configuration code "110" and used as the numeric format string for every
            // printed amount.
            string format = "";
            // Character width of one receipt line. It is halved for the double-column header
            // lines, which print after FONT,2 is selected.
            int MAXWIDTH = 42;
            ArrayList msSQL = new ArrayList();
            DataSet o_ds_main = new DataSet();
            String custCodeDbField = String.Empty;

            // Configuration decides which employee column of SALE_H supplies the name shown next
            // to the table or order type.
            if (clsConfig.codevals("CF124", 7) == "1")
            {
                custCodeDbField = "SERVER_EMPCODE";
            }
            else
            {
                custCodeDbField = "REG_EMPCODE";
            }

            // Single quotes in orgrecno are doubled so the key stays inside its string literal.
            // Later code reads Rows[0] of this result for CHECK_LINK and REG_DATE, so it assumes
            // the receipt number matches at least one SALE_H row.
            msSQL.Add("select dbo.F_GETTABLENAME(tab_code),dbo.F_GETEMPNAME(" + custCodeDbField + ") " + Environment.NewLine +
                ", SH.BUSI_TYPE, check_link, TAMT as TOTALDUE, SH.REG_DATE from SALE_H SH " + Environment.NewLine +
                "where SH.hdate+SH.hno = '" + (orgrecno ?? string.Empty).Replace("'", "''") + "'");
            clsConfig.getformat("110", ref format);
            clsDBProcess.DBSelect(msSQL, o_ds_main);
            // Clearing first means anything the caller left in the list is discarded; the list
            // holds only this receipt.
            _al.Clear();
            _al.Add("CHECK");
            _al.Add("PRTF(@)");

            // The logo image is centered because ALIGN,C is sent before the IMAGE directive.
            if (clsConfig.codevals("CF120", 1) == "1")   // print logo option
            {
                _al.Add("PRTF(ALIGN,C)");
                _al.Add("PRTF(IMAGE, 0)");
            }

            _al.Add("PRTF(ALIGN,C)");
            _al.Add("PRTF(BOLD1,1)");
            _al.Add("PRTF(FONT,1)");
            _al.Add(clsConfig.codevals("CF100", 1));  // Store Name
            _al.Add("PRTF(FONT,0)");

            // Each address line is added only when its configuration value is non-empty. The
            // middle line joins three values with spaces and is printed if any one of them is set.
            if (clsConfig.codevals("CF100", 4).Length > 0)
            {
                _al.Add(clsConfig.codevals("CF100", 4));  // Store Address 1
            }
            if (clsConfig.codevals("CF100", 11).Length > 0
                || clsConfig.codevals("CF100", 12).Length > 0
                || clsConfig.codevals("CF100", 5).Length > 0)
            {
                _al.Add(clsConfig.codevals("CF100", 11) + " " +
                    clsConfig.codevals("CF100", 12) + " " +
                    clsConfig.codevals("CF100", 5));       // Store Address 2
            }
            if (clsConfig.codevals("CF100", 6).Length > 0)
            {
                _al.Add(clsConfig.codevals("CF100", 6));           // Store Address 3
            }
            _al.Add("PRTF(FONT,0)");
            _al.Add("PRTF(BOLD1,0)");
            _al.Add("");

            // For vendor code VN106 the approval time string is read as fixed positions: yyyy at
            // 0–3, MM at 4–5, dd at 6–7, HH at 8–9, mm at 10–11 and ss at 12–13. It must therefore
            // be at least 14 characters long, or Substring throws. The string is reprinted as
            // MM/dd/yyyy HH:mm:ss, followed by the merchant and terminal IDs.
            if (_payinfo.vncode == "VN106" && !string.IsNullOrEmpty(_payinfo.strappdate))
            {
                var apprdate = _payinfo.strappdate;
                var yyyy = apprdate.Substring(0, 4);
                var MM = apprdate.Substring(4, 2);
                var dd = apprdate.Substring(6, 2);
                var HH = apprdate.Substring(8, 2);
                var mi = apprdate.Substring(10, 2);
                var ss = apprdate.Substring(12, 2);

                _al.Add("Original Sale: " + MM + "/" + dd + "/" + yyyy + " " + HH + ":" + mi + ":" + ss);
                _al.Add("");
                _al.Add(aligndouble("MID : " + _payinfo.MerchantID, "TID : " + _payinfo.TerminalID, MAXWIDTH));
            }
            else
            {
                _al.Add("");
            }

            // A demo activation adds a reverse-printed banner. REVR is switched back to 0
            // afterwards, but FONT,5 and BOLD1,1 stay in force until the Refund title resets them.
            if (POPsMiddleEast_Certify.Helper.ActiviationHelper.GetInfo().Type == POPsMiddleEast_Certify.Helper.KeyStatus.Demo)
            {
                var strDemoPrintColor = "REVR";
                _al.Add($"PRTF({strDemoPrintColor},1)");
                _al.Add("PRTF(FONT,5)");
                _al.Add("PRTF(BOLD1,1)");
                _al.Add("This is demo version.");
                _al.Add("");
                _al.Add($"PRTF({strDemoPrintColor},0)");
            }

            _al.Add("PRTF(BOLD1,2)");
            _al.Add("PRTF(FONT,2)");
            _al.Add("Refund");
            _al.Add("PRTF(FONT,0)");
            _al.Add("PRTF(BOLD1,0)");
            _al.Add("PRTF(ALIGN,L)");
            _al.Add("");

            // The masked check number is printed unless configuration code CF120 position 19 is
            // "1". It reads CHECK_LINK from the first header row.
            if (clsConfig.codevals("CF120", 19) != "1")
            {
                _al.Add("PRTF(BOLD1,2)");
                _al.Add("PRTF(FONT,2)");
                _al.Add("PRTF(ALIGN,C)");
                _al.Add(MaskCheckNo(o_ds_main.Tables[0].Rows[0]["CHECK_LINK"].ToString()));
                _al.Add("PRTF(FONT,0)");
                _al.Add("PRTF(BOLD1,0)");
                _al.Add("PRTF(ALIGN,L)");
                _al.Add("");
            }
            _al.Add(aligndouble("", "POS ID : " + clsUtil.getposid(), MAXWIDTH));
            _al.Add("PRTF(BOLD1,1)");
            _al.Add("PRTF(FONT,2)");

            // Column 2 is BUSI_TYPE. "E" prints EAT IN and "R" prints DELIVERY, each beside the
            // employee name in column 1. Any other value prints the table name from column 0
            // instead, at half width (42 / 2 = 21).
            foreach (DataRow dr in o_ds_main.Tables[0].Rows)
            {
                if (dr[2].ToString().Trim() == "E")
                {
                    // dining
                    _al.Add(aligndouble("EAT IN", dr[1].ToString(), (int)MAXWIDTH / 2));
                }
                else if (dr[2].ToString().Trim() == "R")
                {
                    _al.Add(aligndouble("DELIVERY", dr[1].ToString(), (int)MAXWIDTH / 2));
                }
                else
                {
                    _al.Add(aligndouble(dr[0].ToString(), dr[1].ToString(), (int)MAXWIDTH / 2));
                }
            }
            _al.Add("PRTF(BOLD1,0)");
            _al.Add("PRTF(FONT,0)");
            _al.Add(line);
            _al.Add("PRTF(ALIGN,C)");

            string weightedQty = string.Empty;
            string weightedItemName = string.Empty;
            string weightedPrice = string.Empty;

            _al.Add(RecpForm("QTY", "NAME", "AMOUNT", MAXWIDTH));
            _al.Add(line);
            _al.Add("PRTF(ALIGN,L)");

            // With grouping on, the rows go through a temporary table so that repeated items
            // collapse into one line. Otherwise each row of _dt prints as it is.
            if (clsConfig.codevals("CF120", 10) == "1") // 중복품목 grouping
            {
                DataSet o_ds_temp = new DataSet();
                StringBuilder sbSQL = new StringBuilder();

                // TMP_RINFO is dropped if it already exists and then recreated, so each run starts
                // empty. The batch drops it again at the end.
                sbSQL.AppendLine("IF EXISTS (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='TMP_RINFO')");
                sbSQL.AppendLine("BEGIN");
                sbSQL.AppendLine("DROP TABLE TMP_RINFO");
                sbSQL.AppendLine("END");
                sbSQL.AppendLine("CREATE TABLE dbo.TMP_RINFO( ");
                sbSQL.AppendLine("SNO  int, HDATE char(8), HNO  char(4), ");
                sbSQL.AppendLine("PRICE numeric(11,3), NAME nvarchar(256), QTY numeric(11,3)) ");

                // Empty SNO, HNO, PRICE and QTY values are set to 0 in the caller's rows so the
                // INSERT always gets a literal. For example, a blank QTY becomes 0 rather than an
                // empty gap in the VALUES list. HNO goes in quoted, so a blank one is stored as
                // '0'.
                foreach (DataRow ds in _dt.Rows)
                {
                    if (ds["SNO"] == null || ds["SNO"].ToString() == "")
                    {
                        ds["SNO"] = 0;
                    }
                    if (ds["HNO"] == null || ds["HNO"].ToString() == "")
                    {
                        ds["HNO"] = 0;
                    }
                    if (ds["PRICE"] == null || ds["PRICE"].ToString() == "")
                    {
                        ds["PRICE"] = 0;
                    }
                    if (ds["QTY"] == null || ds["QTY"].ToString() == "")
                    {
                        ds["QTY"] = 0;
                    }

                    sbSQL.AppendLine("INSERT INTO TMP_RINFO(SNO, HDATE, HNO, PRICE, NAME, QTY) ");
                    // SNO, PRICE and QTY are written as unquoted numbers. HDATE, HNO and NAME are
                    // quoted with single quotes doubled, and NAME uses an N'' literal so it keeps
                    // Unicode text.
                    sbSQL.AppendLine("VALUES (" + ds["SNO"] + ",'" + ds["HDATE"].ToString().Replace("'", "''") + "','" + ds["HNO"].ToString().Replace("'", "''") + "'," + ds["PRICE"] +
                                            ",N'" + ds["NAME"].ToString().Replace("'", "''") + "'," + ds["QTY"] + ")");
                }

                // The first part keeps weighted items line by line. A row survives only if SALE_D
                // has a matching HDATE, HNO and SNO with LNO = 0, and its item has WEIGHTCHK '1'.
                sbSQL.AppendLine("SELECT SNO, HDATE, HNO, PRICE, NAME, QTY\n");
                sbSQL.AppendLine("FROM TMP_RINFO A \n");
                sbSQL.AppendLine("WHERE EXISTS (SELECT SNO \n");
                sbSQL.AppendLine("FROM SALE_D B \n");
                sbSQL.AppendLine("WHERE A.HDATE = B.HDATE \n");
                sbSQL.AppendLine("AND A.HNO = B.HNO \n");
                sbSQL.AppendLine("AND A.SNO =B.SNO \n");
                sbSQL.AppendLine("AND B.LNO = 0 \n");
                sbSQL.AppendLine("AND B.ITEM_CODE IN (SELECT ITEM_CODE FROM ITEM WHERE WEIGHTCHK = '1')) \n");
                // Non-weighted items (WEIGHTCHK missing or not '1') are summed by NAME and PRICE.
                // Quantities of zero or more and negative quantities are grouped separately, so
                // they never cancel each other. For example, two lines of the same item at 2.50
                // with QTY 1 and 2 become one line with QTY 3, while a QTY -1 line at 2.50 stays
                // separate.
                sbSQL.AppendLine("UNION ALL /* not weighted item and qty >= 0 */ \n");
                sbSQL.AppendLine("SELECT MAX(SNO), MAX(HDATE), MAX(HNO), PRICE, NAME, SUM(QTY) \n");
                sbSQL.AppendLine("FROM TMP_RINFO A \n");
                sbSQL.AppendLine("WHERE EXISTS (SELECT SNO \n");
                sbSQL.AppendLine("FROM SALE_D B \n");
                sbSQL.AppendLine("WHERE A.HDATE = B.HDATE \n");
                sbSQL.AppendLine("AND A.HNO = B.HNO \n");
                sbSQL.AppendLine("AND A.SNO =B.SNO \n");
                sbSQL.AppendLine("AND B.LNO = 0 \n");
                sbSQL.AppendLine("AND B.ITEM_CODE IN (SELECT ITEM_CODE FROM ITEM WHERE ISNULL(WEIGHTCHK, '0') <> '1')) \n");
                sbSQL.AppendLine("AND QTY >= 0\n");
                sbSQL.AppendLine("GROUP BY NAME, PRICE\n");
                sbSQL.AppendLine("UNION ALL /* not weighted item and qty < 0 */ \n");
                // Grouped rows take MAX of SNO, HDATE and HNO, so the final ORDER BY places each
                // group at the position of its last original line.
                sbSQL.AppendLine("SELECT MAX(SNO), MAX(HDATE), MAX(HNO), PRICE, NAME, SUM(QTY) \n");
                sbSQL.AppendLine("FROM TMP_RINFO A\n");
                sbSQL.AppendLine("WHERE EXISTS (SELECT SNO \n");
                sbSQL.AppendLine("FROM SALE_D B \n");
                sbSQL.AppendLine("WHERE A.HDATE = B.HDATE \n");
                sbSQL.AppendLine("AND A.HNO = B.HNO \n");
                sbSQL.AppendLine("AND A.SNO =B.SNO \n");
                sbSQL.AppendLine("AND B.LNO = 0 \n");
                sbSQL.AppendLine("AND B.ITEM_CODE IN (SELECT ITEM_CODE FROM ITEM WHERE ISNULL(WEIGHTCHK, '0') <> '1')) \n");
                sbSQL.AppendLine("AND QTY < 0\n");
                sbSQL.AppendLine("GROUP BY NAME, PRICE \n");
                sbSQL.AppendLine("ORDER BY HDATE, HNO, SNO \n");
                sbSQL.AppendLine("\n");
                sbSQL.AppendLine("DROP TABLE dbo.TMP_RINFO \n");

                // The regrouped rows replace _dt only when DBSelect returns nonzero; otherwise the
                // original rows print. The caller's table is emptied by Clear, and the new rows
                // are held only in the local _dt.
                if (clsDBProcess.DBSelect(sbSQL.ToString(), o_ds_temp, true) != 0)
                {
                    _dt.Clear();
                    _dt = o_ds_temp.Tables[0];
                }

                foreach (DataRow dr in _dt.Rows)
                {
                    // The quantity and price are printed with the stored sign flipped, so a stored
                    // QTY of -2 prints as 2 and a PRICE of -3.5 prints as 3.5 in the configured
                    // format. The non-grouping branch below prints the same way.
                    weightedQty = (clsUtil.str2float(dr["QTY"].ToString()) * -1).ToString();
                    weightedItemName = dr["NAME"].ToString();
                    weightedPrice = (clsUtil.str2float(dr["PRICE"].ToString()) * -1).ToString(format);

                    _al.Add(RecpForm(weightedQty, weightedItemName, weightedPrice, MAXWIDTH));
                }
            }
            else
            {
                foreach (DataRow dr in _dt.Rows)
                {
                    weightedQty = (clsUtil.str2float(dr["QTY"].ToString()) * -1).ToString();
                    weightedItemName = dr["NAME"].ToString();
                    weightedPrice = (clsUtil.str2float(dr["PRICE"].ToString()) * -1).ToString(format);

                    _al.Add(RecpForm(weightedQty, weightedItemName, weightedPrice, MAXWIDTH));
                }
            }

            _al.Add(line);
            _al.Add("PRTF(BOLD1,1)");
            _al.Add(aligndouble("Sub Total", " : ", _nettotal.ToString(format), MAXWIDTH));
            _al.Add(aligndouble("TAX", " : ", _taxtotal.ToString(format), MAXWIDTH));

            // The discount line appears only for a positive _dcall; zero or negative discounts are
            // omitted.
            if (_dcall > 0)
            {
                _al.Add(aligndouble("Discount", " : ", _dcall.ToString(format), MAXWIDTH));
            }

            _al.Add("PRTF(BOLD1,0)");
            _al.Add(line);
            _al.Add("PRTF(FONT,1)");

            // CARD is printed as Swiped entry and CARD1 as Terminal entry. Both share the rest of
            // the card section.
            if (_type == "CARD" || _type == "CARD1")
            {
                // An empty CF120 position 7 counts as 0. srcIsVisibleAmt is true only when this
                // threshold is positive and the paid amount is below it. For example, with
                // threshold 25, a payment of 10 gives true and 30 gives false. A threshold of 0
                // always gives false.
                var srcNotPrintableAmt = string.IsNullOrEmpty(ZENMETOR.Util.clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(ZENMETOR.Util.clsConfig.codevals("CF120", 7));

                bool srcIsVisibleAmt = srcNotPrintableAmt > 0 && _payinfo.dpayed < srcNotPrintableAmt;

                _al.Add(aligndouble(_payinfo.TenderType + " CARD", " : ", (_payinfo.dpayed * -1).ToString(format), MAXWIDTH));
                _al.Add("PRTF(FONT,0)");
                if (_type == "CARD")
                {
                    _al.Add(aligndouble("  Entry Method", " : ", "Swiped", MAXWIDTH));
                }
                else
                {
                    _al.Add(aligndouble("  Entry Method", " : ", "Terminal", MAXWIDTH));
                }
                // Only the last four digits of the card number are shown, behind asterisks. VN106
                // labels the line with the transaction type and card brand, and other vendors
                // label it Account No.
                if (!string.IsNullOrEmpty(_payinfo.strcardno))
                {
                    if (_payinfo.vncode == "VN106")
                    {
                        _al.Add(aligndouble("  " + _payinfo.TranType
                            + " " + _payinfo.strcpname, " : ",
                            "********" + CreditInfo.creditlast4digit(_payinfo.strcardno), MAXWIDTH));
                    }
                    else
                    {
                        _al.Add(aligndouble("  Account No", " : ",
                        "************" + CreditInfo.creditlast4digit(_payinfo.strcardno), MAXWIDTH));
                    }
                }
                // The expiration date is never printed; when one exists the line shows XX/XX.
                if (!string.IsNullOrEmpty(_payinfo.strcardexpdate))
                    _al.Add(aligndouble("  Expiration Date", " : ", "XX/XX", MAXWIDTH));
                if (!string.IsNullOrEmpty(_payinfo.CustomerName) && ZENMETOR.Util.clsConfig.codevals("CF120", 17) == "1")
                    _al.Add(aligndouble("  Card Holder", " : ", _payinfo.CustomerName, MAXWIDTH));
                if (!string.IsNullOrEmpty(_payinfo.strcpname) && _payinfo.vncode != "VN106")
                    _al.Add(aligndouble("  Card Brand", " : ",
                        _payinfo.strcpname, MAXWIDTH));
                // Only the last 12 characters of the transaction ID are printed. A 16-character ID
                // keeps characters 4 to 15, and an ID of 12 or fewer prints whole.
                if (!string.IsNullOrEmpty(_payinfo.strTroutID))
                {
                    var TroutID = _payinfo.strTroutID;
                    if (TroutID.Length > 12)
                    {
                        TroutID = _payinfo.strTroutID.Substring(TroutID.Length - 12, 12);
                    }
                    if (_payinfo.vncode == "VN106")
                    {
                        _al.Add(aligndouble("  APPROVAL", " : ", TroutID, MAXWIDTH));
                    }
                    else
                    {
                        _al.Add(aligndouble("  TroutD No", " : ", TroutID, MAXWIDTH));
                    }
                }

                _al.Add("  ----------------------------------------");
                _al.Add("PRTF(BOLD1,1)");

                // A card number means the credit block with the refund message is printed. Without
                // one, only a REFUND AMOUNT line is printed.
                if (!string.IsNullOrEmpty(_payinfo.strcardno))    // credit sale
                {
                    _al.Add(aligndouble("  CREDIT AMOUNT", " : ", (_payinfo.dpayed * -1).ToString(format), MAXWIDTH));
                    _al.Add(line);
                    _al.Add("");
                    _al.Add("PRTF(FONT,0)");
                    _al.Add("PRTF(ALIGN,C)");
                    _al.Add(strRefundMsg);
                    _al.Add("PRTF(ALIGN,L)");
                    _al.Add("");
                    _al.Add("");

                    // Only the merchant copy gets a signature area. When srcIsVisibleAmt is false
                    // it prints an underlined SIGN line (optionally followed by the card holder
                    // name); when it is true it prints strSignExempt instead. The customer copy
                    // gets neither.
                    if (_enmPrintTarget == PrintTarget.MERCHANT && !srcIsVisibleAmt)
                    {
                        _al.Add("PRTF(FONT,2)");
                        _al.Add("PRTF(LINE,2)");
                        _al.Add($"SIGN : {new string(' ', 14)}");  // 한줄 약 14칸
                        _al.Add("PRTF(LINE,0)");
                        _al.Add("PRTF(FONT,0)");
                        _al.Add("PRTF(ALIGN,C)");
                        if (!string.IsNullOrEmpty(_payinfo.CustomerName) && ZENMETOR.Util.clsConfig.codevals("CF120", 17) == "1")
                            _al.Add(_payinfo.CustomerName);
                        _al.Add("PRTF(ALIGN,L)");
                        _al.Add("PRTF(FONT,2)");
                    }
                    else if (_enmPrintTarget == PrintTarget.MERCHANT)
                    {
                        _al.Add("");
                        _al.Add("PRTF(FONT,0)");
                        _al.Add("PRTF(ALIGN,C)");
                        _al.Add(strSignExempt);
                        _al.Add("PRTF(ALIGN,L)");
                        _al.Add("");
                        _al.Add("");
                        _al.Add("PRTF(ALIGN,L)");
                        _al.Add("PRTF(FONT,2)");
                    }
                }
                else // refund
                {
                    _al.Add(aligndouble("  REFUND AMOUNT", ":", (_payinfo.dpayed * -1).ToString(format), MAXWIDTH));
                }
                _al.Add("PRTF(BOLD1,0)");
            }
            else if (_type == "CASH")
            {
                _al.Add(aligndouble("CASH", " : ", (_payinfo.dpayed * -1).ToString(format), MAXWIDTH));
            }
            else if (_type == "POINT")
            {
                // The customer code has its quotes doubled before it goes into both lookups. The
                // POINT amount line is printed only when the point-balance query returns a
                // non-empty value.
                String customerPoint = clsDBProcess.DBSelect("select (addpoint - usepoint) from customer where customer_code = '"
                    + (_payinfo.strcustomercode ?? string.Empty).Replace("'", "''") + "'");
                string customerName = clsDBProcess.DBSelect("SELECT dbo.F_GETCUSTOMERNAME('" + (_payinfo.strcustomercode ?? string.Empty).Replace("'", "''") + "')");

                if (!string.IsNullOrEmpty(customerPoint))
                {
                    Double dcustomerpoint = clsUtil.str2float(customerPoint);
                    _al.Add(aligndouble("POINT", string.Empty, (_payinfo.dpayed * -1).ToString(format), MAXWIDTH));
                    _al.Add("PRTF(FONT,0)");
                }
            }
            else if (_type == "GIFT")
            {
                _al.Add(aligndouble("GIFT", string.Empty, (_payinfo.dpayed * -1).ToString(format), MAXWIDTH));
                _al.Add("PRTF(FONT,0)");
                _al.Add(aligndouble("  GIFT CARD NO : ", _payinfo.strcardno, MAXWIDTH));
                // The remaining gift card balance is taken from dchange, and it is the one amount
                // here printed without a sign flip.
                _al.Add(aligndouble("  REMAINING BALANCE : ", string.Empty, _payinfo.dchange.ToString(format), MAXWIDTH));
            }

            // The pager line is printed only when a pager number is set on the current table info,
            // labelled with its configured label.
            if (m_tinfo.TablePagerNo != null)
            {
                _al.Add("");
                _al.Add("PRTF(ALIGN,C)");
                _al.Add("PRTF(FONT,1)");
                _al.Add("PRTF(BOLD1,0)");
                _al.Add("" + m_tinfo.TablePagerLabel + " : " + m_tinfo.TablePagerNo + "");
                _al.Add("PRTF(FONT,0)");
                _al.Add("");
            }

            _al.Add("PRTF(FONT,0)");
            _al.Add(line);
            _al.Add("PRTF(BOLD1,0)");

            // A CF120 position 18 value of "" or "0" prints the current time, and "1" prints the
            // sale's REG_DATE. Any other value prints no time line.
            switch (clsConfig.codevals("CF120", 18))
            {
                case "":
                case "0":
                    _al.Add(DateTime.Now.ToString());
                    break;
                case "1":            // Reprint time based on sales time
                    _al.Add(o_ds_main.Tables[0].Rows[0]["REG_DATE"].ToString());
                    break;
            }
            _al.Add("");

            _al.Add("PRTF(ALIGN,L)");
            // A configurable footer text is printed left-aligned. The alignment then returns to
            // center for the lines that follow.
            _al.Add(clsConfig.codevals("CF120", 20));
            _al.Add("PRTF(ALIGN,C)");

            if (_payinfo.vncode == "VN106")
            {
                _al.Add("");
                _al.Add(strRefundPolicytMsg);
            }

            // A refund reason, when present, is printed left-aligned under its own heading.
            // Centering is restored afterwards.
            if (!string.IsNullOrEmpty(_payinfo.RefundReason) && _payinfo.RefundReason != "")
            {
                _al.Add("PRTF(ALIGN,L)");
                _al.Add("");
                _al.Add("REFUND REASON: ");
                _al.Add(_payinfo.RefundReason);
                _al.Add("PRTF(ALIGN,C)");
            }
            // Raw control bytes are sent before the ITF barcode. The barcode encodes check_link
            // from its third character on. The readable text splits check_link after 8 characters,
            // so check_link must be at least 8 long or Substring throws.
            if (clsConfig.codevals("CF120", 13).ToString() == "1")  // check link    
            {
                _al.Add(Encoding.Default.GetString(new byte[] { 0x1D, 0x68, 80 }));
                _al.Add(Encoding.Default.GetString(new byte[] { 0x1D, 0x77, 0x02 }));
                _al.Add(EpsonESCCommand.PrintBarcode1(EpsonESCCommand.BarcodeType1.ITF, o_ds_main.Tables[0].Rows[0]["check_link"].ToString().Substring(2)));
                _al.Add(o_ds_main.Tables[0].Rows[0]["check_link"].ToString().Substring(0, 8) + "-" + o_ds_main.Tables[0].Rows[0]["check_link"].ToString().Substring(8));
                _al.Add("");

            }

            // The copy label is printed only for MERCHANT or CUSTOMER; any other target prints
            // none.
            switch (_enmPrintTarget)
            {
                case PrintTarget.MERCHANT:
                    _al.Add("Merchant Copy");
                    break;
                case PrintTarget.CUSTOMER:
                    _al.Add("Customer Copy");
                    break;
            }

            _al.Add("PRTF(LINEFEED,6)");
            _al.Add("PRTF(CUT,F)");
            o_ds_main.Dispose();

        }

        /// <summary>
        /// Builds a slip telling staff that a card void failed and must be cancelled by hand. It
        /// shows the receipt number (hdate plus hno), the last four card digits and the original
        /// amount from dorgbal. It uses the class width PRTMAXWITH rather than the local 42 of
        /// MakeSaleBill, and it reads no database.
        /// </summary>
        public void MakeCardVoidBill(string _strhdate, string _hno, ArrayList _al, PAYINFO _payinfo)
        {
            string format = "";

            // The same numeric format as the refund receipt is loaded so the amount prints
            // consistently.
            clsConfig.getformat("110", ref format);
            _al.Clear();
            _al.Add("CHECK");
            _al.Add("PRTF(@)");
            if (clsConfig.codevals("CF120", 1) == "1")   // print logo option
            {
                _al.Add("PRTF(ALIGN,C)");
                _al.Add("PRTF(IMAGE, 0)");
            }
            _al.Add("PRTF(ALIGN,C)");
            _al.Add("PRTF(BOLD1,1)");
            // Bold is switched on for the whole slip and switched off only just before the feed
            // and cut.
            _al.Add("VOID ERROR");
            _al.Add("Cancel Manually");
            _al.Add(aligndouble("RECNO", ": ", _strhdate + _hno, PRTMAXWITH));
            _al.Add(aligndouble("Account No", ":", "************" + CreditInfo.creditlast4digit(_payinfo.strcardno), PRTMAXWITH));
            _al.Add(aligndouble("Amount", " : ", _payinfo.dorgbal.ToString(format), PRTMAXWITH));
            _al.Add("PRTF(BOLD1,0)");
            _al.Add("PRTF(LINEFEED,6)");
            _al.Add("PRTF(CUT,F)");

        }

    }
}
