/*
 * Builds a payment slip for one payment of a sale as a list of receipt lines and inline PRTF(...)
 * printer directives, appended to the caller's ArrayList. MakeSaleBill splits the key into a sale
 * record number and a payment sequence number. It then reads the sale header, item lines, that
 * payment's rows, header totals and per-pay-type sums in one batch, and writes one or more
 * identical copies. Each copy runs through header, title, order info, item lines (passed to the
 * Item_Print family), totals, payment breakdown, card details with signature or exemption text,
 * and a footer ending in a cut. Settings read through clsConfig.codevals switch most optional
 * sections on or off, and the print type and bcancel decide the signs.
 */
#region Using Directives

using ZENMETOR.Util;
using PrintXP.POSPrinter;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;

#endregion

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// 주문서 출력
        /// </summary>
        /// <param name="_recno_sno"></param>
        /// <param name="_al"></param>
        /// <param name="bcancel"></param>
        /// <param name="_enmPrintType"></param>
        public void MakeSaleBill(string _recno_sno, ArrayList _al, bool bcancel, Models.Enum.PrintTypeEnum _enmPrintType)
        {
            // The caller's list is emptied first, so anything it held is lost; "CHECK" is always
            // the first entry, ahead of every copy.
            _al.Clear();
            _al.Add("CHECK");
            // The key must have at least 12 characters or Substring throws. The first 12 match
            // HDATE + HNO in every query below and the rest is the payment SNO, so a 14-character
            // key gives a 12-character record number and a 2-character sequence number.
            string _no = _recno_sno.Substring(0, 12);
            string _sno = _recno_sno.Substring(12, _recno_sno.Length - 12);
            string _apptype, _appamt, _idstr, _appno, _expdate, _in_name, _company_no, _cardcompany_name, _appdate;
            string format = "";
            // factor flips the sign of the single payment amount only; e.g. APPAMT 25 with bcancel
            // true prints -25 (formatted) on the payment line. The totals get their signs
            // separately, from the Void check further down.
            double factor = bcancel ? -1 : 1;
            // format is filled from setting "110" and is used for every amount printed below.
            clsConfig.getformat("110", ref format);
            // bill_length is the character width passed to aligndouble; the order-info row uses
            // half of it, 21.
            int bill_length = 42;
            DataSet ds = new DataSet();
            string column = string.Empty;

            // Only one of two fixed column names is placed into the SQL text, choosing whose
            // employee code is printed as EMPNAME in result sets 0 and 3.
            if (clsConfig.codevals("CF124", 7) == "1")
            {
                column = "SERVER_EMPCODE";
            }
            else
            {
                column = "REG_EMPCODE";
            }

            // One batch returns five result sets, read by index below: 0 is the header with table,
            // business type, employee and CHECK_LINK; 1 the item lines; 2 the SALE_AC rows for
            // this SNO; 3 the header totals; 4 the per-pay-type sums. Reordering the SELECTs
            // breaks every ds.Tables[n] read.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT dbo.F_GETTABLENAME(TAB_CODE) AS TNAME, BUSI_TYPE ");
            strSql.AppendLine($", dbo.F_GETEMPNAME({column}) AS EMPNAME, CHECK_LINK, REG_DATE ");
            strSql.AppendLine("FROM SALE_H ");
            strSql.AppendLine("WHERE HDATE + HNO = @recno");
            strSql.AppendLine("");
            // Only top-level lines (LNO '0') are fetched, each joined with its SALE_DC row and
            // with the BAS_D entry named by the first two and last three characters of BAS_DC.
            strSql.AppendLine("SELECT SD.SNO, SD.LNO, SD.QTY*-1 AS QTY,IT.NAME1, SD.SPRICE as PRICE, SD.DC_AMT, IT.NAME2, IT.WEIGHTCHK ");
            strSql.AppendLine(",SDC.DC_AMT,BD.NAME,BD.FILED1,BD.FILED2, SD.SPRICE - SD.PRICE as MPRICE ");
            strSql.AppendLine("FROM SALE_D SD ");
            strSql.AppendLine("JOIN ITEM IT ON SD.ITEM_SUBMENU = IT.ITEM_CODE ");
            strSql.AppendLine("LEFT OUTER JOIN SALE_DC SDC ON SD.HDATE = SDC.HDATE AND SD.HNO = SDC.HNO AND SDC.SALE_DID = SD.SNO ");
            strSql.AppendLine("LEFT OUTER JOIN BAS_D BD ON BD.BASH_CODE = LEFT(SDC.BAS_DC,2) AND BD.BASD_CODE = RIGHT(SDC.BAS_DC,3) ");
            strSql.AppendLine("WHERE SD.HDATE + SD.HNO = @recno AND SD.LNO = '0' ");

            strSql.AppendLine("");
            strSql.AppendLine("SELECT PAY_TYPE, APPTYPE, APPAMT, IDSTR, APPNO, EXPDATE, IN_NAME, COMPANYNO, CARDCOMPANY_NAME, FIELD12, FIELD4, APPDATE ");
            strSql.AppendLine("FROM SALE_AC ");
            strSql.AppendLine("WHERE HDATE + HNO = @recno AND SNO = @sno ");
            strSql.AppendLine("");
            strSql.AppendLine($"SELECT dbo.F_GETEMPNAME({column}) as EMPNAME, HDATE, HNO ");
            strSql.AppendLine(", dbo.F_GETTABLENAME(TAB_CODE) AS TABLENAME ");
            strSql.AppendLine(", SH.BUSI_TYPE, DEL_CHARGE, SURCHARGE, TIP_AMT ");
            strSql.AppendLine(",(AMT-DC_AMT) AS SUBTOTAL, DC_AMT ");
            strSql.AppendLine(",(TAX1 + TAX2 + TAX3 + DEL_CHARGE_TAX + SURCHARGE_TAX) AS TAX ");
            strSql.AppendLine(", TAMT AS TOTALDUE, CHECK_LINK, REG_DATE  ");
            strSql.AppendLine("FROM SALE_H SH ");
            strSql.AppendLine("WHERE HDATE + HNO = @recno ");

            strSql.AppendLine("");

            // Grouping by PAY_TYPE yields one row per pay type, and in each row only that type's
            // column is non-zero; e.g. one cash payment of 10 and card payments of 20 and 5 give
            // rows (10,0,...) and (0,25,...). Rows with RECALL_END set and non-positive amounts
            // are left out.
            strSql.AppendLine("SELECT ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY100' THEN SAC.APPAMT END),0) AS CASH ");
            strSql.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY101' THEN SAC.APPAMT END),0) AS CARD ");
            strSql.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY102' THEN SAC.APPAMT END),0) AS CHK ");
            strSql.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY103' THEN SAC.APPAMT END),0) AS GIFT ");
            strSql.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY104' THEN SAC.APPAMT END),0) AS INHOUSE ");
            strSql.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY105' THEN SAC.APPAMT END),0) AS POINT ");
            strSql.AppendLine("FROM SALE_H SH ");
            strSql.AppendLine("JOIN SALE_AC SAC ON SH.HDATE = SAC.HDATE AND SH.HNO = SAC.HNO ");
            strSql.AppendLine("WHERE SH.HDATE + SH.HNO = @recno and SAC.RECALL_END IS NULL AND SAC.APPAMT > 0 ");
            strSql.AppendLine("GROUP BY SAC.PAY_TYPE ");
            

            SqlCommand oSqlCmd = new SqlCommand();
            // Both key parts are bound as parameters rather than placed in the SQL text.
            oSqlCmd.Parameters.AddWithValue("@recno", System.Data.SqlDbType.Char).Value = _no;
            oSqlCmd.Parameters.AddWithValue("@sno", System.Data.SqlDbType.Char).Value = _sno;
            oSqlCmd.CommandText = strSql.ToString();
            clsDBProcess.DBSelect(oSqlCmd, ds, true);

            // Each total is parsed and reformatted with format before any sign handling; result
            // set 3 must have a row or Rows[0] throws.
            string _dc_amt = clsUtil.str2float(ds.Tables[3].Rows[0]["DC_AMT"].ToString()).ToString(format);
            string _tax = clsUtil.str2float(ds.Tables[3].Rows[0]["TAX"].ToString()).ToString(format);
            string _totaldue = clsUtil.str2float(ds.Tables[3].Rows[0]["TOTALDUE"].ToString()).ToString(format);
            string _subtotal = clsUtil.str2float(ds.Tables[3].Rows[0]["SUBTOTAL"].ToString()).ToString(format);
            string _surcharge = clsUtil.str2float(ds.Tables[3].Rows[0]["SURCHARGE"].ToString()).ToString(format);
            string _delcharge = clsUtil.str2float(ds.Tables[3].Rows[0]["DEL_CHARGE"].ToString()).ToString(format);
            string _tip = clsUtil.str2float(ds.Tables[3].Rows[0]["TIP_AMT"].ToString()).ToString(format);

            // For a void, every total is made to show a minus sign by prefixing the formatted
            // text, so "12.50" becomes "-12.50" while "-3.00" stays as it is and is never doubled.
            if (_enmPrintType == Models.Enum.PrintTypeEnum.Void)
            {

                if (!_dc_amt.StartsWith("-"))
                {
                    _dc_amt = "-" + _dc_amt;
                }

                if (!_tax.StartsWith("-"))
                {
                    _tax = "-" + _tax;
                }

                if (!_totaldue.StartsWith("-"))
                {
                    _totaldue = "-" + _totaldue;
                }

                if (!_subtotal.StartsWith("-"))
                {
                    _subtotal = "-" + _subtotal;
                }

                if (!_tip.StartsWith("-"))
                {
                    _tip = "-" + _tip;
                }

                if (!_delcharge.StartsWith("-"))
                {
                    _delcharge = "-" + _delcharge;
                }

                if (!_surcharge.StartsWith("-"))
                {
                    _surcharge = "-" + _surcharge;
                }
            }

            // Only the first row of result set 2 is used, so further SALE_AC rows for the same SNO
            // are ignored; with no rows, Rows[0] throws.
            string _pay_type = ds.Tables[2].Rows[0]["PAY_TYPE"].ToString();
            string _apptype1 = ds.Tables[2].Rows[0]["APPTYPE"].ToString();
            _appamt = ds.Tables[2].Rows[0]["APPAMT"].ToString();
            _idstr = ds.Tables[2].Rows[0]["IDSTR"].ToString();
            _appno = ds.Tables[2].Rows[0]["APPNO"].ToString();
            // DataRow lookup by column name falls back to a case-insensitive match, so these
            // lowercase names find the uppercase columns selected above.
            _expdate = ds.Tables[2].Rows[0]["expdate"].ToString();
            _in_name = ds.Tables[2].Rows[0]["in_name"].ToString();
            _company_no = ds.Tables[2].Rows[0]["companyno"].ToString();
            _cardcompany_name = ds.Tables[2].Rows[0]["cardcompany_name"].ToString();
            _appdate = ds.Tables[2].Rows[0]["appdate"].ToString();


            // _apptype stays empty for a PAY_TYPE outside PY100 to PY105, and the payment line
            // then prints with an empty label.
            _apptype = "";

            string CustomerNumber = ds.Tables[2].Rows[0]["field12"].ToString();
            string BrandName = ds.Tables[2].Rows[0]["field4"].ToString();

            switch (_pay_type.ToUpper())
            {
                case "PY100":
                    _apptype = "CASH";
                    break;
                case "PY101":
                    _apptype = "CARD";
                    break;
                case "PY102":
                    _apptype = "CHECK";
                    break;
                case "PY103":
                    _apptype = "GIFT";
                    break;
                case "PY104":
                    _apptype = "INHOUSE";
                    break;
                case "PY105":
                    _apptype = "POINT";
                    break;
                default:
                    break;
            }


            // The copy count comes from CF120 field 3 (default 1); a card payment with a stored
            // IDSTR uses CF120 field 5 instead (default 2). A non-numeric setting makes
            // Convert.ToInt32 throw.
            int _prtCount = string.IsNullOrEmpty(clsConfig.codevals("CF120", 3)) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3));
            if (_apptype.ToUpper() == "CARD" && !string.IsNullOrEmpty(_idstr))
            {
                if (string.IsNullOrEmpty(clsConfig.codevals("CF120", 5)))
                {
                    _prtCount = 2;
                }
                else
                {
                    _prtCount = Convert.ToInt32(clsConfig.codevals("CF120", 5));
                }
            }

            // Every pass writes a complete slip from PRTF(@) to the cut, so the copies differ only
            // in the printed time.
            for (int i = 0; i < _prtCount; i++)
            {
                _al.Add("PRTF(@)");


                // Store header block: CF100 field 1 in large font, then field 4, fields 11, 12 and
                // 5 joined by spaces, and field 6, each only when not empty.
                if (clsConfig.codevals("CF120", 1) == "1")
                {
                    _al.Add("PRTF(ALIGN,C)");
                    _al.Add("PRTF(IMAGE, 0)");
                }

                _al.Add("PRTF(ALIGN,C)");
                _al.Add("PRTF(BOLD1,1)");
                _al.Add("PRTF(FONT,1)");
                _al.Add(clsConfig.codevals("CF100", 1));
                _al.Add("PRTF(FONT,0)");
                if (clsConfig.codevals("CF100", 4).Length > 0)
                    _al.Add(clsConfig.codevals("CF100", 4));
                if (clsConfig.codevals("CF100", 11).Length > 0 || clsConfig.codevals("CF100", 12).Length > 0 || clsConfig.codevals("CF100", 5).Length > 0)
                    _al.Add(clsConfig.codevals("CF100", 11) + " " + clsConfig.codevals("CF100", 12) + " " + clsConfig.codevals("CF100", 5));
                if (clsConfig.codevals("CF100", 6).Length > 0)
                    _al.Add(clsConfig.codevals("CF100", 6));
                _al.Add("");


                string dt_Termial = clsConfig.codevals("CF143", 1);


                // For terminal setting "VN106" with an approval date, APPDATE is read by position
                // as yyyyMMddHHmmss and reprinted as MM/dd/yyyy HH:mm:ss; a shorter value makes
                // Substring throw. MID and TID come from CF143 fields 5 and 3.
                if (dt_Termial == "VN106" && string.IsNullOrEmpty(_appdate) == false)
                {
                    string date = _appdate;
                    string year = date.Substring(0, 4);
                    string month = date.Substring(4, 2);
                    string day = date.Substring(6, 2);
                    string hour = date.Substring(8, 2);
                    string min = date.Substring(10, 2);
                    string sec = date.Substring(12, 2);

                    if (_enmPrintType == Models.Enum.PrintTypeEnum.Refund)
                    {
                        _al.Add($"Original Sale: {month}/{day}/{year} {hour}:{min}:{sec}");
                    }
                    else
                    {
                        _al.Add($"{month}/{day}/{year} {hour}:{min}:{sec}");
                    }

                    _al.Add("");
                    _al.Add(aligndouble($"MID : {clsConfig.codevals("CF143", 5)}", $"TID : {clsConfig.codevals("CF143", 3)}", bill_length));
                }
                else
                {
                    _al.Add("");
                }

                // With a Wholesale activation key, a demo banner is printed between PRTF(REVR,1)
                // and PRTF(REVR,0) on every copy.
                if (POPsMiddleEast_Certify.Helper.ActiviationHelper.GetInfo().Type == POPsMiddleEast_Certify.Helper.KeyStatus.Wholesale)
                {
                    string font = "REVR";
                    _al.Add($"PRTF({font},1)");
                    _al.Add("PRTF(FONT,5)");
                    _al.Add("PRTF(BOLD1,1)");
                    _al.Add("This is demo version.");
                    _al.Add("");
                    _al.Add($"PRTF({font},0)");
                }


                _al.Add("PRTF(BOLD1,2)");
                _al.Add("PRTF(FONT,2)");

                // Print types other than these four get no title line.
                switch (_enmPrintType)
                {
                    case Models.Enum.PrintTypeEnum.MainReceipt:
                        _al.Add("Receipt");
                        break;
                    case Models.Enum.PrintTypeEnum.TipAdjust:
                        _al.Add("Tip Adjust");
                        break;
                    case Models.Enum.PrintTypeEnum.Void:
                        _al.Add("Voided");
                        break;
                    case Models.Enum.PrintTypeEnum.Refund:
                        _al.Add("Refund");
                        break;
                    default:
                        break;
                }


                _al.Add("PRTF(FONT,0)");
                _al.Add("PRTF(BOLD1,0)");
                _al.Add("");
                _al.Add("PRTF(ALIGN,L)");

                // Unless CF120 field 19 is "1", the sale's CHECK_LINK is printed large and centred
                // through MaskCheckNo.
                if (clsConfig.codevals("CF120", 19) != "1")
                {
                    _al.Add("PRTF(BOLD1,2)");
                    _al.Add("PRTF(FONT,2)");
                    _al.Add("PRTF(ALIGN,C)");
                    _al.Add(MaskCheckNo(ds.Tables[0].Rows[0]["CHECK_LINK"].ToString()));
                    _al.Add("PRTF(FONT,0)");
                    _al.Add("PRTF(BOLD1,0)");
                    _al.Add("PRTF(ALIGN,L)");
                    _al.Add("");
                }

                _al.Add(aligndouble("", "POS ID : " + clsUtil.getposid(), bill_length));
                _al.Add("PRTF(FONT,2)");
                _al.Add("PRTF(BOLD1,1)");
                // BUSI_TYPE "E" and "R" print fixed labels and any other type prints the table
                // name, next to the employee name; the row is built at half width under FONT,2.
                if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "E")
                {
                    _al.Add(aligndouble("EAT IN", ds.Tables[0].Rows[0]["EMPNAME"].ToString(), bill_length / 2));
                }
                else if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "R")
                {
                    _al.Add(aligndouble("DELIVERY", ds.Tables[0].Rows[0]["EMPNAME"].ToString(), bill_length / 2));
                }
                else
                {
                    _al.Add(aligndouble(ds.Tables[0].Rows[0]["TNAME"].ToString(), ds.Tables[0].Rows[0]["EMPNAME"].ToString(), bill_length / 2));
                }

                _al.Add("PRTF(FONT,0)");
                _al.Add("PRTF(BOLD1,0)");
                _al.Add(line);
                _al.Add("PRTF(ALIGN,C)");

                // CF120 field 2 picks the item layout and field 10 picks its variant; any other
                // field 2 value prints no item lines. The chosen method gets ds and appends to the
                // same list.
                switch (clsConfig.codevals("CF120", 2))
                {
                    case "F1100":
                        if (clsConfig.codevals("CF120", 10) == "1")
                        {
                            Item_Print2(ds, _al, _enmPrintType, "R");
                        }
                        else
                        {
                            Item_Print(ds, _al, _enmPrintType, "R");
                        }
                        break;
                    case "F1101":
                        if (clsConfig.codevals("CF120", 10) == "1")
                        {
                            Item_2Line_Print2(ds, _al, _enmPrintType);
                        }
                        else
                        {
                            Item_2Line_Print(ds, _al, _enmPrintType);
                        }
                        break;
                    default:
                        break;
                }


                _al.Add(line);
                _al.Add("PRTF(BOLD1,1)");

                // Discount, surcharge, delivery charge and gratuity print only when non-zero; sub
                // total and tax always print.
                if (clsUtil.str2float(_dc_amt) != 0)
                    _al.Add(aligndouble("Discount", " : ", _dc_amt, bill_length));

                _al.Add(aligndouble("Sub Total", " : ", clsUtil.str2float(_subtotal).ToString(format), bill_length));

                if (clsUtil.str2float(_surcharge) != 0)
                    _al.Add(aligndouble("Surcharge", " : ", _surcharge, bill_length));
                if (clsUtil.str2float(_delcharge) != 0)
                    _al.Add(aligndouble("Delivery Charge", " : ", _delcharge, bill_length));
                if (clsUtil.str2float(_tip) != 0)
                    _al.Add(aligndouble("Gratuity", " : ", _tip, bill_length));

                _al.Add(aligndouble("TAX", " : ", _tax, bill_length));
                _al.Add(line);

                // Amount due is left off void and refund slips; the pay-type breakdown below is
                // left off void slips only.
                if (_enmPrintType != Models.Enum.PrintTypeEnum.Void && _enmPrintType != Models.Enum.PrintTypeEnum.Refund)
                {
                    _al.Add("PRTF(FONT,1)");
                    _al.Add(aligndouble("AMOUNT DUE", " : ", clsUtil.str2float(_totaldue).ToString(format), bill_length));
                    _al.Add("PRTF(FONT,0)");
                }

                if (_enmPrintType != Models.Enum.PrintTypeEnum.Void)
                {
                    // Result set 4 has one row per pay type, so each non-zero column prints once
                    // across the loop.
                    foreach (DataRow dr3 in ds.Tables[4].Rows)
                    {
                        if (clsUtil.str2float(dr3["CASH"].ToString()) != 0)
                        {
                            _al.Add(aligndouble("CASH", ":", clsUtil.str2float(dr3["CASH"].ToString()).ToString(format), bill_length));
                            _al.Add(line);
                        }

                        if (clsUtil.str2float(dr3["CARD"].ToString()) != 0)
                        {
                            _al.Add(aligndouble("CARD", ":", clsUtil.str2float(dr3["CARD"].ToString()).ToString(format), bill_length));
                        }

                        if (clsUtil.str2float(dr3["CHK"].ToString()) != 0)
                        {
                            _al.Add(aligndouble("CHECK", ":", clsUtil.str2float(dr3["CHK"].ToString()).ToString(format), bill_length));
                            _al.Add(line);
                        }

                        if (clsUtil.str2float(dr3["GIFT"].ToString()) != 0)
                        {
                            _al.Add(aligndouble("GIFT", ":", clsUtil.str2float(dr3["GIFT"].ToString()).ToString(format), bill_length));
                            _al.Add(line);
                        }

                        if (clsUtil.str2float(dr3["INHOUSE"].ToString()) != 0)
                        {
                            _al.Add(aligndouble("INHOUSE", ":", clsUtil.str2float(dr3["INHOUSE"].ToString()).ToString(format), bill_length));
                            _al.Add(line);
                        }

                        if (clsUtil.str2float(dr3["POINT"].ToString()) != 0)
                        {
                            _al.Add(aligndouble("ADDED POINT", ":", clsUtil.str2float(dr3["POINT"].ToString()).ToString(format), bill_length));
                            _al.Add(line);
                        }
                    }

                }

                _al.Add("PRTF(BOLD1,1)");

                // A non-card payment prints one line with the signed amount; a card payment goes
                // on to brand, account, approval and signature details.
                if (_apptype != "CARD")
                {
                    _al.Add(aligndouble(_apptype, " : ", (clsUtil.str2float(_appamt) * factor).ToString(format), bill_length));
                    //결제방법 출력
                }
                else
                {

                    // For VN106 the brand from FIELD4 goes in front of the CARD label.
                    if (dt_Termial == "VN106")
                    {
                        _al.Add(aligndouble(BrandName + " " + _apptype, " : ", (clsUtil.str2float(_appamt) * factor).ToString(format), bill_length));
                    }
                    else
                    {
                        _al.Add(aligndouble(_apptype, " : ", (clsUtil.str2float(_appamt) * factor).ToString(format), bill_length));
                    }
                    bool bFlag = false;
                    // bFlag is set when CF120 field 7 holds a positive threshold and the unsigned
                    // APPAMT is below it; e.g. threshold 25 and APPAMT 18.40 set it, so the
                    // exemption text prints instead of the signature block. An empty or zero
                    // threshold leaves bFlag false.
                    if ((string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7))) > 0)
                        if ((clsUtil.str2float(_appamt)) < (string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7))))
                            bFlag = true;
                        else
                            bFlag = false;

                    _al.Add("PRTF(FONT,0)");

                    // Only the last four digits from CreditInfo.creditlast4digit are shown, after
                    // eight asterisks for VN106 and twelve otherwise; the expiry is always printed
                    // as XX/XX.
                    if (!string.IsNullOrEmpty(_idstr))
                    {

                        if (dt_Termial == "VN106")
                        {
                            _al.Add(aligndouble(CustomerNumber + " " + _cardcompany_name, " : ", $"********{CreditInfo.creditlast4digit(_idstr)}", bill_length));
                        }
                        else
                        {
                            _al.Add(aligndouble("Account NO", " : ", $"************{CreditInfo.creditlast4digit(_idstr)}", bill_length));
                        }
                    }
                    if (!string.IsNullOrEmpty(_expdate))
                    {
                        _al.Add(aligndouble("Expiration Date", " : ", "XX/XX", bill_length));
                    }
                    // The holder name prints only when CF120 field 17 is "1"; the same setting
                    // controls the name under the signature line.
                    if (!string.IsNullOrEmpty(_in_name) && clsConfig.codevals("CF120", 17) == "1")
                        _al.Add(aligndouble("Card Holder", " : ", _in_name, bill_length));

                    if (string.IsNullOrEmpty(_cardcompany_name) == false && dt_Termial != "VN106")
                        _al.Add(aligndouble("Card Brand", " : ", _cardcompany_name, bill_length));
                    if (!string.IsNullOrEmpty(_appno))
                    {
                        //총 12자리
                        string _userappno = _appno;
                        //결제 승인번호가 12자리를 초과할 경우 뒤에 12자리만큼 절삭하여 표현
                        if (_userappno.Length > 12)
                            _userappno = _appno.Substring(_appno.Length - 12, 12);

                        // VN106 labels the number APPROVAL, other terminals TroutD No.
                        if (dt_Termial == "VN106")
                        {
                            _al.Add(aligndouble("APPROVAL", " : ", _userappno, bill_length));
                        }
                        else
                        {
                            _al.Add(aligndouble("TroutD No", " : ", _userappno, bill_length));
                        }
                    }
                    if (!string.IsNullOrEmpty(_idstr))
                    {
                        // Void and refund amounts are made negative whatever factor is, e.g.
                        // APPAMT 30 prints -30 either way; the default case keeps factor's sign,
                        // so a sale with bcancel false prints 30.
                        switch (_enmPrintType)
                        {
                            case Models.Enum.PrintTypeEnum.Void:
                                _al.Add("PRTF(FONT,0)");
                                _al.Add(line);
                                _al.Add(aligndouble("VOID AMOUNT", " : ", (Math.Abs(clsUtil.str2float(_appamt) * factor) * -1d).ToString(format), bill_length));
                                break;
                            case Models.Enum.PrintTypeEnum.Refund:
                                _al.Add("PRTF(FONT,0)");
                                _al.Add(line);
                                _al.Add(aligndouble("CREDIT AMOUNT", " : ", (Math.Abs(clsUtil.str2float(_appamt) * factor) * -1d).ToString(format), bill_length));
                                break;
                            default:
                                _al.Add("PRTF(FONT,0)");
                                _al.Add(line);
                                _al.Add(aligndouble("SALE AMOUNT", " : ", (clsUtil.str2float(_appamt) * factor).ToString(format), bill_length));
                                break;
                        }

                        _al.Add(line);
                        _al.Add("");


                        //서명면제 여부 체크 st
                        if (_enmPrintType != Models.Enum.PrintTypeEnum.Void && !bFlag)
                        {
                            // Reached only for non-void slips where bFlag is false: agreement
                            // text, blank space, the SIGN line and the optional holder name. Void
                            // slips and payments below the threshold take the else branch with
                            // strSignExempt.
                            _al.Add("PRTF(LINE,0)");
                            _al.Add("PRTF(FONT,0)");
                            _al.Add("PRTF(ALIGN,C)");

                            //이게 서명면제 여부에 따라서 다르게 표시

                            _al.Add(strAgreementMsg);

                            _al.Add("PRTF(ALIGN,L)");
                            _al.Add("");
                            _al.Add("");
                            _al.Add("PRTF(FONT,2)");
                            _al.Add(("PRTF(LINE,2)"));
                            _al.Add("SIGN :" + new string(' ', 14));
                            _al.Add("PRTF(LINE,0)");
                            _al.Add("PRTF(FONT,0)");
                            _al.Add("PRTF(ALIGN,C)");
                            if (!string.IsNullOrEmpty(_in_name) && clsConfig.codevals("CF120", 17) == "1")
                                _al.Add(_in_name);
                            _al.Add("PRTF(ALIGN,L)");
                            _al.Add("PRTF(FONT,2)");
                        }
                        else
                        {
                            _al.Add("PRTF(LINE,0)");
                            _al.Add("PRTF(FONT,0)");
                            _al.Add("PRTF(ALIGN,C)");
                            _al.Add(strSignExempt);
                            _al.Add("PRTF(ALIGN,L)");
                            _al.Add("PRTF(FONT,2)");
                        }
                        //서명면제 여부 체크 en
                    }
                    else if (_enmPrintType != Models.Enum.PrintTypeEnum.Void)
                    {
                        // A card payment without a stored IDSTR adds a second CARD amount line
                        // instead of card details, except on void slips.
                        _al.Add(aligndouble("CARD", ":", (clsUtil.str2float(_appamt) * factor).ToString(format), bill_length));
                    }
                }

                _al.Add("PRTF(FONT,0)");
                _al.Add(line);
                _al.Add("PRTF(BOLD1,0)");
                // The printed time is DateTime.Now when the list is built, not the sale's
                // REG_DATE.
                _al.Add(System.DateTime.Now.ToString());
                _al.Add("");

                //VN106 단말기 카드 결제 경우 리펀드 정책 추가
                if (dt_Termial == "VN106" && _apptype.StartsWith("CARD"))
                {
                    // The refund policy text follows only on VN106 card slips.
                    _al.Add("PRTF(ALIGN,C)");
                    _al.Add(strRefundPolicytMsg);

                    _al.Add("PRTF(ALIGN,L)");
                }

                // When CF120 field 13 is "1", a CODE39 barcode of CHECK_LINK from its third
                // character is printed, then CHECK_LINK split after 8 characters with a hyphen;
                // CHECK_LINK must have at least 8 characters or Substring throws.
                if (clsConfig.codevals("CF120", 13).ToString() == "1")
                {
                    _al.Add("PRTF(ALIGN,C)");
                    _al.Add(Encoding.Default.GetString(new byte[] { 0x1d, 0x68, 80 })); //height
                    _al.Add(Encoding.Default.GetString(new byte[] { 0x1d, 0x77, 2 })); //width 
                    _al.Add(EpsonESCCommand.PrintBarcode1(EpsonESCCommand.BarcodeType1.CODE39, ds.Tables[0].Rows[0]["CHECK_LINK"].ToString().Substring(2)));
                    _al.Add(ds.Tables[0].Rows[0]["CHECK_LINK"].ToString().Substring(0, 8) + "-" + ds.Tables[0].Rows[0]["CHECK_LINK"].ToString().Substring(8));
                    _al.Add("");

                }
                // The same "Merchant Copy" label closes every copy, then a line feed and a full
                // cut separate it from the next.
                _al.Add("Merchant Copy");

                _al.Add("PRTF(LINEFEED,6)");
                _al.Add("PRTF(CUT,F)");
            }
            // The DataSet is released only after the last copy, since every copy reads from it.
            ds.Dispose();
        }
    }
}
