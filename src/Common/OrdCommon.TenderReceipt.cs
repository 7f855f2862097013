using System;
using System.Collections;
using System.Data;

using System.Windows.Forms;
using ZENMETOR.Util;
using PrintXP;


using Models;
using PrintXP.POSPrinter;
using System.Text;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        public void MakeSaleBill(string orgrecno, string _type, ArrayList _al, PAYINFO _payinfo, double _balance)
        {
            
            // The list is cleared first, so it ends up holding only this receipt: a CHECK marker
            // followed by text lines and PRTF(...) printer directives.
            _al.Clear();

            _al.Add("CHECK");

            string sformat = "";
            int _MaxChar = 42;
            DataTable dt_head = new DataTable();
            DataTable dt = new DataTable();
            string empCode = string.Empty;
            // CF124 item 7 set to "1" selects the server employee column for the header query. Any
            // other value uses the register column.
            if (clsConfig.codevals("CF124", 7) == "1")
            { //Server 방식
                empCode = "SERVER_EMPCODE";
            }
            else
            {//Desktop
                empCode = "REG_EMPCODE";
            }

            // Single quotes are doubled because the receipt number is placed inside a quoted SQL
            // literal, and null is treated as empty. The value is matched against hdate+hno, so it
            // must be the two concatenated.
            string safeRecNo = (orgrecno ?? string.Empty).Replace("'", "''");

            string head = "select dbo.F_GETTABLENAME(tab_code),dbo.F_GETEMPNAME(" + empCode + ") " + Environment.NewLine
            + ", SH.BUSI_TYPE, SH.REG_DATE, SH.CHECK_LINK from sale_h SH " + Environment.NewLine
            + "where SH.hdate+SH.hno = '" + safeRecNo + "'";

            string body = "select SD.qty,ITEM.name1 as name,SD.sprice as price , item.weightchk " + Environment.NewLine
            + "from sale_d SD join item on SD.item_submenu = item.item_code" + Environment.NewLine
            + "where hdate+hno = '" + safeRecNo + "' and lno = '0'";

            // Format "110" is applied to every amount printed below.
            clsConfig.getformat("110", ref sformat);

            clsDBProcess.DBSelect(head, dt_head, true, true);
            clsDBProcess.DBSelect(body, dt, true, true);

            // The base copy count comes from CF120 item 3 and defaults to 1 when blank.
            int iCopy = (String.IsNullOrEmpty(clsConfig.codevals("CF120", 3)) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3)));

            // Card sales that carry a card number replace the copy count with CF120 item 5, or 2
            // when that item is blank. Both this value and item 3 go through Convert.ToInt32,
            // which throws on non-numeric text.
            if(_type.ToUpper() == "CARD" || _type.ToUpper() == "CARD1")
            {
                if(!String.IsNullOrEmpty(_payinfo.strcardno))
                {
                    if (String.IsNullOrEmpty(clsConfig.codevals("CF120", 5)))
                    {
                        iCopy = 2;
                    }
                    else
                    {
                        iCopy = Convert.ToInt32(clsConfig.codevals("CF120", 5));
                    }
                    
                }
            }
            
            // Each pass writes a complete bill, from the new-bill marker to the cut, so every copy
            // prints as a separate receipt.
            for (int icopy = 0; icopy < iCopy; icopy++)
            {
                _al.Add("PRTF(@)"); //New Bill

                if (clsConfig.codevals("CF120",1) == "1")
                {
                    _al.Add("PRTF(ALIGN,C)");
                    _al.Add("PRTF(IMAGE, 0)");
                }
                
                //HEADING PART
                _al.Add("PRTF(ALIGN,C)");
                _al.Add("PRTF(BOLD1,1)");
                _al.Add("PRTF(FONT,1)");
                _al.Add(clsConfig.codevals("CF100",1));
                _al.Add("PRTF(FONT,0)");
                if (clsConfig.codevals("CF100",4).Length > 0)
                {
                    _al.Add(clsConfig.codevals("CF100", 4) );
                }

             
                if (clsConfig.codevals("CF100", 11).Length > 0 || clsConfig.codevals("CF100", 12).Length > 0 || clsConfig.codevals("CF100", 5).Length > 0)
                    _al.Add(clsConfig.codevals("CF100", 11)  + " " + clsConfig.codevals("CF100", 12) + " "  +  clsConfig.codevals("CF100",5));
                if (clsConfig.codevals("CF100", 6).Length > 0)
                {
                    _al.Add(clsConfig.codevals("CF100", 6));
                }

                _al.Add("PRTF(BOLD1,0)");
                _al.Add("");

                _al.Add("PRTF(BOLD1,2)");
                _al.Add("PRTF(FONT,2)");

                _al.Add("Receipt");
                _al.Add("PRTF(BOLD1,0)");
                _al.Add("PRTF(FONT,0)");
                _al.Add("PRTF(ALIGN,L)");
                _al.Add("");

                // CF120 item 19 set to "1" suppresses the large masked check number.
                if(clsConfig.codevals("CF120",19) != "1")
                {
                    _al.Add("PRTF(BOLD1,2)");
                    _al.Add("PRTF(FONT,2)");
                    _al.Add("PRTF(ALIGN,C)");

                    // This assumes the header query returned at least one row. With no matching
                    // sale_h row, Rows[0] throws here, and again at the date and barcode lines.
                    _al.Add(MaskCheckNo(dt_head.Rows[0]["CHECK_LINK"].ToString()));

                    _al.Add("PRTF(FONT,0)");
                    _al.Add("PRTF(BOLD1,0)");
                    _al.Add("PRTF(ALIGN,L)");
                    _al.Add("");
                }

                
                _al.Add(aligndouble("", "POS ID : " + clsUtil.getposid(), _MaxChar));

                foreach (DataRow r in dt_head.Rows)
                {
                    // Column 2 is BUSI_TYPE. "E" prints EAT IN, and every other type prints the
                    // table name from column 0, both beside the employee name from column 1.
                    if(r[2].ToString().Trim() =="E")
                    {
                        _al.Add("PRTF(BOLD1,1)");
                        _al.Add("PRTF(FONT,2)");

                        // These lines use font 2, so the 42-column width is halved to 21 for
                        // alignment.
                        _al.Add(aligndouble("EAT IN", r[1].ToString(), _MaxChar  / 2));

                        _al.Add("PRTF(BOLD1,0)");
                        _al.Add("PRTF(FONT,0)");
                        

                    }
                    else
                    {
                        _al.Add("PRTF(BOLD1,1)");
                        _al.Add("PRTF(FONT,2)");
                        _al.Add(aligndouble(r[0].ToString(), r[1].ToString(), _MaxChar  / 2));
                        _al.Add("PRTF(BOLD1,0)");
                        _al.Add("PRTF(FONT,0)");
                    }
                    
                }

                _al.Add(line);
                _al.Add("PRTF(ALIGN,C)");
                _al.Add(RecpForm("QTY", "NAME", "AMOUNT" , _MaxChar));
                _al.Add(line);
                _al.Add("PRTF(ALIGN,L)");

                foreach (DataRow r in dt.Rows)
                {
                    string tmpqty = clsUtil.str2float(r["QTY"].ToString()).ToString();
                    string tmpname = r["NAME"].ToString();
                    string tmpamount = clsUtil.str2float(r["PRICE"].ToString()).ToString(sformat);
               
                    _al.Add(RecpForm(tmpqty, tmpname, tmpamount, _MaxChar));
                }
                _al.Add(line);

                _al.Add("PRTF(BOLD1,1)");
                if (_type == "CARD" || _type == "CARD1")
                {
                    bool isSignExempt = false;
                    // A card sale is signature-exempt only when CF120 item 7 is a positive
                    // threshold and the amount paid is below it. For example, with a threshold of
                    // 25, 24.99 is exempt and 25.00 still gets the signature line. A blank or zero
                    // threshold always requires a signature.
                    if (!String.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) && clsUtil.str2float(clsConfig.codevals("CF120", 7)) > 0)
                    {
                        if (_payinfo.dpayed < clsUtil.str2float(clsConfig.codevals("CF120", 7))) {
                            isSignExempt = true;
                        }
                        else
                        {
                            isSignExempt = false;
                        }
                    }
                    else
                    {
                        isSignExempt = false;
                    }
                    _al.Add("PRTF(FONT,1)");
                    _al.Add(aligndouble(_payinfo.TenderType + " CARD", ":", _payinfo.dpayed.ToString(sformat), _MaxChar));
                    _al.Add("PRTF(FONT,0)");

                    if (_payinfo.Swiped)
                    {
                        _al.Add(aligndouble("  Entry Method", " : ","Swiped",_MaxChar));
                    }
                    else if(_type == "CARD1")
                    {
                        _al.Add(aligndouble("  Entry Method", " : ", "Terminal", _MaxChar));
                    }
                    else
                    {
                        _al.Add(aligndouble("  Entry Method", " : ", "Manual", _MaxChar));
                    }

                    if (!string.IsNullOrEmpty(_payinfo.strcardno))
                    {
                        // Only the last four digits are shown, behind 12 asterisks. The expiry
                        // below is always printed as XX/XX and never as the real date.
                        _al.Add(aligndouble("  Account No", ":", "************"+CreditInfo.creditlast4digit(_payinfo.strcardno), _MaxChar));
                    }
                    if (!string.IsNullOrEmpty(_payinfo.strcardexpdate))
                    {
                        _al.Add(aligndouble("  Expiration Date", " : ","XX/XX",_MaxChar));
                    }
                    if (!String.IsNullOrEmpty(_payinfo.CustomerName) && clsConfig.codevals("CF120", 17) == "1")
                    {
                        _al.Add(aligndouble("  Card Holder", " : ", _payinfo.CustomerName, _MaxChar));
                    }
                    if (!String.IsNullOrEmpty(_payinfo.strcpname) && _payinfo.vncode != "VN106")
                    {
                        _al.Add(aligndouble("  Card Brand", " : ", _payinfo.strcpname, _MaxChar));
                    }

                    if ((!string.IsNullOrEmpty(_payinfo.strTroutID)))
                    {
                        string cpApproveNo = _payinfo.strTroutID;
                        // Only the last 12 characters of the reference are printed. For example, a
                        // 16-character ID keeps characters 5 through 16.
                        if (cpApproveNo.Length > 12)
                        {
                            cpApproveNo = _payinfo.strTroutID.Substring(cpApproveNo.Length - 12, 12);
                        }

                        // VN106 relabels the reference as APPROVAL, and the condition above drops
                        // the card brand line for it.
                        if(_payinfo.vncode == "VN106")
                        {
                            _al.Add(aligndouble("  APPROVAL", " : ", cpApproveNo, _MaxChar));

                        }
                        else
                        {
                            _al.Add(aligndouble("  TroutD No", " : ", cpApproveNo, _MaxChar));
                        }
                    }

                    
                    
                    _al.Add("  ----------------------------------------");

                    _al.Add("PRTF(BOLD1,1)");
                    _al.Add("PRTF(FONT,0)");
                    _al.Add(aligndouble("AUTHORIZED AMOUNT", " : ", _payinfo.dpayed.ToString(sformat), _MaxChar));



                    if (_payinfo.dCashback > 0)
                    {
                        _al.Add(aligndouble("CASH BACK", " : ", (_payinfo.dCashback).ToString(sformat), _MaxChar));
                    }
                    

                    _al.Add("PRTF(BOLD1,0)");
                    _al.Add("PRTF(LINE,0)");


                    if (!string.IsNullOrEmpty(_payinfo.strcardno) )
                    {

                        _al.Add("PRTF(FONT,2)");
                        _al.Add("PRTF(LINE,2)");

                        // CF120 item 8 set to "1" leaves out the handwritten TIP and TOTAL lines.
                        // The signature block is still printed.
                        if (clsConfig.codevals("CF120", 8) != "1")
                        {
                            
                            _al.Add("PRTF(ALIGN,R)");
                            _al.Add("");
                            _al.Add("TIP  " + new String(' ', 8)); //tip
                            _al.Add("PRTF(LINE,0)");
                            _al.Add("");

                            _al.Add("PRTF(LINE,2)");
                            _al.Add("TOTAL  " + new String(' ', 8)); //total
                            _al.Add("PRTF(ALIGN,L)");
                            _al.Add("");

                            _al.Add("PRTF(FONT,0)");
                            _al.Add("PRTF(ALIGN,C)");
                        }
                        
                        if (isSignExempt == false)
                        {
                            _al.Add(strAgreementMsg);

                            _al.Add("PRTF(ALIGN,L)");
                            _al.Add("");

                            _al.Add("PRTF(FONT,2)");
                            _al.Add("PRTF(LINE,2)");
                            _al.Add("SIGN :" + new String(' ', 14));

                            _al.Add("PRTF(LINE,0)");
                            _al.Add("PRTF(FONT,0)");

                            _al.Add("PRTF(ALIGN,C)");

                            if (!String.IsNullOrEmpty(_payinfo.CustomerName))
                            {
                                _al.Add(_payinfo.CustomerName);
                            }
                        }
                        else
                        {
                            _al.Add(strSignExempt);
                        }
                        
                        _al.Add("PRTF(ALIGN,L)");
                        _al.Add("PRTF(FONT,2)");
                        _al.Add("");
                    }


                }
                else if (_type == "GIFT")
                {
                    _al.Add("PRTF(FONT,1)");
                    _al.Add(_type);
                    _al.Add("PRTF(FONT,0)");
                    _al.Add(aligndouble("  " + _type + " CARD NO", " : ", _payinfo.strcardno, _MaxChar));
                    _al.Add(aligndouble("  " + _type, " : ", _payinfo.dpayed.ToString(sformat), _MaxChar));
                    _al.Add(aligndouble("  " + _type + "BALANCE" , " : ", _balance.ToString(sformat), _MaxChar));
                }
                else
                {
                    _al.Add(aligndouble(_type, " : ", _payinfo.dpayed.ToString(sformat), _MaxChar));
                }
                _al.Add("PRTF(FONT,0)");

                _al.Add(line);
                _al.Add("PRTF(BOLD1,0)");

                // CF120 item 18 picks the printed time. Blank or "0" prints the current clock, "1"
                // prints the sale's REG_DATE, and any other value prints no date line.
                switch (clsConfig.codevals("CF120", 18))
                {
                    case "":
                    case "0":
                        _al.Add(DateTime.Now.ToString()); 
                        break;
                    case "1":
                        _al.Add(dt_head.Rows[0]["REG_DATE"].ToString()); 
                        break;

                }
                
                
                _al.Add("");

                _al.Add("PRTF(ALIGN,L)");
                _al.Add(clsConfig.codevals("CF120",20));
                _al.Add("PRTF(ALIGN,C)");

                if (clsConfig.codevals("CF120", 13).ToString() == "1")
                {
                    // These raw printer bytes go out just before the barcode so they take effect
                    // for it.
                    _al.Add(Encoding.Default.GetString(new[] { (byte)(29), (byte)(104), (byte)(80) }));
                    _al.Add(Encoding.Default.GetString(new[] { (byte)(29), (byte)(119), (byte)(2) }));
                    _al.Add(PrintXP.POSPrinter.EpsonESCCommand.PrintBarcode1(PrintXP.POSPrinter.EpsonESCCommand.BarcodeType1.CODE128,
                                                   dt_head.Rows[0]["CHECK_LINK"].ToString().Substring(2)));
                    _al.Add(dt_head.Rows[0]["CHECK_LINK"].ToString().Substring(0, 8) + "-" + dt_head.Rows[0]["CHECK_LINK"].ToString().Substring(8));
                    _al.Add("");
                }
                _al.Add("Customer Copy");

                _al.Add("PRTF(LINEFEED,6)");
                _al.Add("PRTF(CUT,F)");
            }
            
            // The tables are disposed only after the loop, because every copy reads them.
            dt.Dispose();
            dt_head.Dispose();
        }
    }
}
