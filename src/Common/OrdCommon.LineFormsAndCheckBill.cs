using ZENMETOR.Util;
using Models;
using Models.Enum;
using PrintXP.POSPrinter;
using CALDEFEN;
using System;
using System.Collections;
using System.Data;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// Fills the gap so the two strings span _maxlength bytes; equal length gets no padding.
        /// For example, "Total" and "12.00" at 20 give 10 spaces. When they don't fit, they are
        /// joined and cut to _maxlength characters.
        /// </summary>
        public string aligndouble(string _leftstr, string _rightstr, int _maxlength)
        {
            string a = "";
            if (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_rightstr) < _maxlength + 1)
            {
                int num = _maxlength - clsUtil.GetByteLen(_leftstr) - clsUtil.GetByteLen(_rightstr);
                string text = "";
                for (int i = 0; i < num; i++)
                {
                    text += " ";
                }
                a = _leftstr + text + _rightstr;
            }
            else
            {
                a = _leftstr + _rightstr;
                if (a.Length > _maxlength)
                {
                    a = a.Substring(0, _maxlength);
                }
            }
            return a;
        }

        private string aligndouble(string _leftstr, string _strLeftSepar, string _rightstr, int _maxlength)
        {
            string text = "";
            // Arabic layout puts the right string first and the left string last. The separator's
            // characters are reversed so it reads correctly next to the left string.
            if (clsConfig.CFLang == "ARA")
            {
                char[] array = _strLeftSepar.ToCharArray();
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < array.Length; i++)
                {
                    stringBuilder.Insert(0, array[i]);
                }
                string str = stringBuilder.ToString();
                if (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_rightstr) + clsUtil.GetByteLen(_strLeftSepar) < _maxlength + 1)
                {
                    int num = _maxlength - (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_strLeftSepar)) - clsUtil.GetByteLen(_rightstr);
                    string text2 = "";
                    for (int j = 0; j < num; j++)
                    {
                        text2 += " ";
                    }
                    text = _rightstr + text2 + str + _leftstr;
                }
                else
                {
                    // When they don't fit, no padding is added, and the result is cut by
                    // characters, not bytes.
                    text = _rightstr + str + _leftstr;
                    if (text.Length > _maxlength)
                    {
                        text = text.Substring(0, _maxlength);
                    }
                }
            }
            else if (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_strLeftSepar) + clsUtil.GetByteLen(_rightstr) < _maxlength + 1)
            {
                int num2 = _maxlength - (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_strLeftSepar)) - clsUtil.GetByteLen(_rightstr);
                string text3 = "";
                for (int k = 0; k < num2; k++)
                {
                    text3 += " ";
                }
                text = _leftstr + _strLeftSepar + text3 + _rightstr;
            }
            else
            {
                text = _leftstr + _strLeftSepar + _rightstr;
                if (text.Length > _maxlength)
                {
                    text = text.Substring(0, _maxlength);
                }
            }
            return text;
        }

        /// <summary>
        /// Non-Arabic text gets a single space and no padding to width. Arabic text gets two spaces
        /// and is then left-padded to _maxlength characters, so it ends at the right edge.
        /// </summary>
        private string aligndoubleleft(string _leftstr, string _rightstr, int _maxlength)
        {
            string empty = string.Empty;
            if (clsConfig.CFLang == "ARA")
            {
                if (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_rightstr) < _maxlength + 1)
                {
                    empty = _leftstr + "  " + _rightstr;
                    string text = string.Empty;
                    for (int i = 0; i < _maxlength - empty.Length; i++)
                    {
                        text += " ";
                    }
                    empty = text + empty;
                }
                else
                {
                    empty = _rightstr + _leftstr;
                    if (empty.Length > _maxlength)
                    {
                        empty = empty.Substring(0, _maxlength);
                    }
                    else
                    {
                        string text2 = string.Empty;
                        for (int j = 0; j < _maxlength - empty.Length; j++)
                        {
                            text2 += " ";
                        }
                        empty = text2 + empty;
                    }
                }
            }
            else if (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_rightstr) < _maxlength + 1)
            {
                empty = _leftstr + " " + _rightstr;
            }
            else
            {
                empty = _leftstr + _rightstr;
                if (empty.Length > _maxlength)
                {
                    empty = empty.Substring(0, _maxlength);
                }
            }
            return empty;
        }

        /// <summary>
        /// Widths by type: blank or "S" use qty 5 and two price columns of 10, "M" uses qty 0, and
        /// "R" uses 11 for every column. At 42 columns the name gets 17, 22 or 9 bytes
        /// respectively. Any other type leaves all widths at 0.
        /// </summary>
        public string RecpForm(string _strMenuName, string _strSPrice, string _strQty, string _strPrice, int _intMaxLength, string _strType)
        {
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            if (string.IsNullOrEmpty(_strType))
            {
                num = 5;
                num2 = 10;
                num3 = _intMaxLength - num - num2 * 2;
            }
            else if (_strType == "S")
            {
                num = 5;
                num2 = 10;
                num3 = _intMaxLength - num - num2 * 2;
            }
            else if (_strType == "M")
            {
                num = 0;
                num2 = 10;
                num3 = _intMaxLength - num - num2 * 2;
            }
            else if (_strType == "R")
            {
                num = 11;
                num2 = 11;
                num3 = _intMaxLength - num - num2 * 2;
            }
            // The length check counts characters, but the padding loop counts bytes. A multibyte
            // value therefore gets fewer spaces.
            if (_strQty.Length <= num)
            {
                string text = "";
                for (int k = clsUtil.GetByteLen(_strQty); k < num; k++)
                {
                    text += " ";
                }
                _strQty = text + _strQty;
            }
            if (_strPrice.Length <= num2)
            {
                string text2 = "";
                for (int k = clsUtil.GetByteLen(_strPrice); k < num2; k++)
                {
                    text2 += " ";
                }
                if (_strType == "M")
                {
                    // For a modifier line, a zero price is printed as blanks only.
                    _strPrice = text2 + ((clsUtil.str2float(_strPrice) == 0.0) ? "" : _strPrice);
                }
                else
                {
                    _strPrice = text2 + _strPrice;
                }
            }
            if (_strSPrice.Length <= num2)
            {
                string text3 = "";
                for (int k = clsUtil.GetByteLen(_strSPrice); k < num2; k++)
                {
                    text3 += " ";
                }
                _strSPrice = text3 + _strSPrice;
            }
            int byteLen = clsUtil.GetByteLen(_strMenuName);
            if (byteLen <= num3)
            {
                string text4 = "";
                for (int i = byteLen; i < num3; i++)
                {
                    text4 += " ";
                }
                _strMenuName += text4;
            }
            else
            {
                // The name is cut by bytes in Encoding.Default, not by characters. A multibyte
                // character split at the cut decodes as '?', so trailing '?' marks are trimmed
                // below. That also drops any '?' that really ended the name.
                byte[] bytes = Encoding.Default.GetBytes(_strMenuName);
                byte[] array = new byte[num3];
                for (int j = 0; j < array.Length; j++)
                {
                    array[j] = bytes[j];
                }
                string text5 = Encoding.Default.GetString(array);
                if (text5.Length > 0 && text5.Substring(text5.Length - 1, 1) == "?")
                {
                    text5 = (text5.TrimEnd(new char[]
                    {
                        '?'
                    }) ?? "");
                }
                _strMenuName = text5;
            }
            // Output order is name, size price, qty, price. A field already wider than its column
            // is kept at full length.
            return _strMenuName + _strSPrice + _strQty + _strPrice;
        }

        public string RecpForm(string _qty, string _menuname, string _price, int _maxlength)
        {
            // Arabic layout mirrors the line as price, name, qty, with each field right-aligned.
            // For example, at 42 columns qty takes 5, price 10 and the name 27.
            if (clsConfig.CFLang == "ARA")
            {
                int num = 5;
                int num2 = 10;
                int num3 = _maxlength - num - num2;
                if (_qty.Length <= num)
                {
                    string text = "";
                    for (int k = _qty.Length; k < num; k++)
                    {
                        text = " " + text;
                    }
                    _qty = text + _qty;
                }
                if (_price.Length <= num2)
                {
                    string text2 = "";
                    for (int k = clsUtil.GetByteLen(_price); k < num2; k++)
                    {
                        text2 = " " + text2;
                    }
                    _price += text2;
                }
                if (clsUtil.GetByteLen(_menuname) <= num3)
                {
                    string text3 = "";
                    for (int k = clsUtil.GetByteLen(_menuname); k < num3; k++)
                    {
                        text3 = " " + text3;
                    }
                    _menuname = text3 + _menuname;
                }
                else
                {
                    try
                    {
                        // Any exception from truncation is swallowed, so an over-long name is
                        // printed as it is.
                        _menuname = clsUtil.GetByteLen(_menuname, num3);
                    }
                    catch
                    {
                    }
                }
                return _price + _menuname + _qty;
            }
            else
            {
                int num4 = 5;
                int num5 = 10;
                int num6 = _maxlength - num4 - num5;
                if (_qty.Length <= num4)
                {
                    string text4 = "";
                    for (int k = _qty.Length; k < num4; k++)
                    {
                        text4 += " ";
                    }
                    _qty += text4;
                }
                if (clsUtil.GetByteLen(_menuname) <= num6)
                {
                    string text5 = "";
                    // The name must be non-empty here, because Substring(0, 1) sits outside the
                    // try block. A leading tab gets two fewer pad spaces.
                    if (_menuname.Substring(0, 1) == "\t")
                    {
                        num6 -= 2;
                    }
                    for (int k = clsUtil.GetByteLen(_menuname); k < num6; k++)
                    {
                        text5 += " ";
                    }
                    _menuname += text5;
                }
                else
                {
                    try
                    {
                        _menuname = clsUtil.GetByteLen(_menuname, num6);
                        // The last kept character becomes a space, so the name never runs straight
                        // into the price. If GetByteLen throws, the empty catch leaves the name
                        // uncut.
                        _menuname = _menuname.Substring(0, _menuname.Length - 1) + " ";
                    }
                    catch
                    {
                    }
                }
                if (_price.Length <= num5)
                {
                    string text6 = "";
                    for (int k = clsUtil.GetByteLen(_price); k < num5; k++)
                    {
                        text6 += " ";
                    }
                    _price = text6 + _price;
                }
                return _qty + _menuname + _price;
            }
        }

        /// <summary>
        /// Name left-aligned; qty right-aligned in 8 and amount right-aligned in 12. At 42 the name
        /// gets 22 bytes.
        /// </summary>
        public string EtcForm(string _name, string _qty, string _amt, int _maxlength)
        {
            string format = "{0,8}";
            string format2 = "{0,12}";
            int num = 8;
            int num2 = 12;
            int num3 = _maxlength - num - num2;
            if (clsUtil.GetByteLen(_name) <= num3)
            {
                string text = "";
                for (int i = clsUtil.GetByteLen(_name); i < num3; i++)
                {
                    text += " ";
                }
                _name += text;
            }
            else
            {
                // Truncation counts characters, while the fit test above counts bytes.
                _name = _name.Substring(0, Math.Min(num3, _name.Length));
            }
            _qty = string.Format(format, _qty);
            _amt = string.Format(format2, _amt);
            return _name + _qty + _amt;
        }

        /// <summary>
        /// Fixed 42-column line: name 12, type 9, hours 10, and memo gets the remaining 11. Type,
        /// hours and memo are right-aligned.
        /// </summary>
        private string EmpForm(string _name, string _gubun, string _hour, string _memo)
        {
            int num = 42;
            int num2 = 9;
            int num3 = 10;
            int num4 = 12;
            int num5 = num - num4 - num2 - num3;
            if (clsUtil.GetByteLen(_gubun) <= num2)
            {
                string text = "";
                for (int i = clsUtil.GetByteLen(_gubun); i < num2; i++)
                {
                    text += " ";
                }
                _gubun = text + _gubun;
            }
            if (clsUtil.GetByteLen(_hour) <= num3)
            {
                string text2 = "";
                for (int j = clsUtil.GetByteLen(_hour); j < num3; j++)
                {
                    text2 += " ";
                }
                _hour = text2 + _hour;
            }
            if (clsUtil.GetByteLen(_name) <= num4)
            {
                string text3 = "";
                for (int k = clsUtil.GetByteLen(_name); k < num4; k++)
                {
                    text3 += " ";
                }
                _name += text3;
            }
            else
            {
                _name = _name.Substring(0, Math.Min(num4, _name.Length));
            }
            if (clsUtil.GetByteLen(_memo) <= num5)
            {
                string text4 = "";
                for (int l = clsUtil.GetByteLen(_memo); l < num5; l++)
                {
                    text4 += " ";
                }
                _memo = text4 + _memo;
            }
            else
            {
                _memo = _memo.Substring(0, Math.Min(num5, _memo.Length));
            }
            return _name + _gubun + _hour + _memo;
        }

        private int PrintoutInternal(ArrayList _al, string _strLanguage)
        {
            if (_al.Count == 0)
            {
                return -3;
            }
            // A list of exactly three entries has its third entry blanked. This happens before the
            // optional IGNORECOPYNUMBER entry and the job-type entry are removed.
            if (_al.Count == 3)
            {
                _al[2] = string.Empty;
            }
            PrintXP.POSPrinter.POSPrinter iPOSPrinter = null;
            string text = "";
            string strPortProp = "";
            int baud = 9600;
            Parity parity = Parity.None;
            int databits = 8;
            Handshake handshake = Handshake.None;
            int num = 0;
            bool flag = false;
            // The caller's ArrayList is changed in place. The leading control entries are removed
            // and the "PRTF(@)" marker is inserted later.
            if (_al[0].ToString().ToUpper() == "IGNORECOPYNUMBER")
            {
                _al.RemoveAt(0);
                flag = true;
            }
            string a = _al[0].ToString();
            _al.RemoveAt(0);
            switch (a)
            {
                case "ORDER":
                    text = clsConfig.GetPORT("B00");
                    strPortProp = clsConfig.GetPORTPROP("B00");
                    num = Convert.ToInt32(clsConfig.codevals("CF121", 3));
                    // prtTF "T" works once. It turns a configured zero copies into a single copy
                    // and is then cleared.
                    if (prtTF == "T" && num == 0)
                    {
                        prtTF = "";
                        num = 1;
                    }
                    break;
                case "CHECK":
                    text = clsConfig.GetPORT("R00");
                    strPortProp = clsConfig.GetPORTPROP("R00");
                    num = 1;
                    break;
                case "CASH":
                    text = "LPT1";
                    num = 1;
                    break;
                default:
                    return -2;
            }
            if (strPortProp != "")
            {
                // The port property string is split on commas as baud, parity, data bits,
                // (unused), handshake. A name not listed keeps the default set above. Fewer than
                // five fields throws before the try block.
                string[] array = strPortProp.Split(new char[]
                {
                    ','
                });
                baud = Convert.ToInt32(array[0]);
                switch (array[1])
                {
                    case "None":
                        parity = Parity.None;
                        break;
                    case "Space":
                        parity = Parity.Space;
                        break;
                    case "Odd":
                        parity = Parity.Odd;
                        break;
                    case "Mark":
                        parity = Parity.Mark;
                        break;
                    case "Even":
                        parity = Parity.Even;
                        break;
                }
                databits = Convert.ToInt32(array[2]);
                switch (array[4])
                {
                    case "None":
                        handshake = Handshake.None;
                        break;
                    case "XOnXOff":
                        handshake = Handshake.XOnXOff;
                        break;
                    case "RequestToSend":
                        handshake = Handshake.RequestToSend;
                        break;
                    case "RequestToSendXOnXOff":
                        handshake = Handshake.RequestToSendXOnXOff;
                        break;
                }
            }
            // The printer class is chosen by port prefix: "LPT" parallel, "COM" serial, a leading
            // backslash a shared path. Anything else is treated as a Windows printer name.
            if (text.StartsWith("LPT"))
            {
                iPOSPrinter = new LPTPOSPrinter(text.Trim(), default(clsPOSPrint.PRINTTYPE), _strLanguage);
            }
            else if (text.StartsWith("COM"))
            {
                iPOSPrinter = new SerialPOSPrinter(text.Trim(), baud, databits, parity, handshake, default(clsPOSPrint.PRINTTYPE), _strLanguage);
            }
            else if (text.StartsWith("\\"))
            {
                iPOSPrinter = new clsPOSPrint(text.Trim(), default(clsPOSPrint.PRINTTYPE), _strLanguage);
            }
            else
            {
                iPOSPrinter = new WinRawPrinter(text.Trim(), default(clsPOSPrint.PRINTTYPE), _strLanguage);
            }
            try
            {
                if (flag)
                {
                    num = 1;
                }
                // The "PRTF(@)" marker is added only when it is not already first. An empty list
                // after header removal is sent without it.
                if (_al.Count > 0 && _al[0].ToString() != "PRTF(@)")
                {
                    _al.Insert(0, "PRTF(@)");
                }
                return iPOSPrinter.PrintData(_al, num);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Print Data : " + ex.Message);
            }
            finally
            {
                // Only the serial printer is disposed here, which releases the COM port even when
                // PrintData throws.
                if (iPOSPrinter != null && iPOSPrinter is SerialPOSPrinter)
                {
                    ((SerialPOSPrinter)iPOSPrinter).Dispose();
                }
            }
            // Return codes: -3 empty list, -2 unknown job type, -4 print threw. Any other value
            // comes from PrintData.
            return -4;
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal. A null value
            // stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        public void MakeCheckBill(string _strsaledate, string _check_no, ArrayList _al, string _type, PAYINFO _payinfo, PrintTypeEnum _enmPrintType, string pagerNo)
        {
            try
            {
                int num = 1;
                // Card payments always print one copy. Other types use the third value of CF120,
                // or 1 when it is blank.
                if (_type.ToUpper() == "CARD" | _type.ToUpper() == "CARD1")
                {
                    num = 1;
                }
                else
                {
                    num = ((string.IsNullOrEmpty(clsConfig.codevals("CF120", 3))) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3)));
                }
                DataSet dataSet = new DataSet();
                string aSource;
                // The seventh value of CF124 decides whether the server's or the register's
                // employee is named on the bill.
                if (clsConfig.codevals("CF124", 7) == "1")
                {
                    aSource = "SERVER_EMPCODE";
                }
                else
                {
                    aSource = "REG_EMPCODE";
                }
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("SELECT DBO.F_GETEMPNAME(" + aSource + ") AS EMPNAME");
                stringBuilder.AppendLine("     , CHECK_NO");
                stringBuilder.AppendLine("     , DBO.F_GETTABLENAME(TAB_CODE) AS TABLENAME");
                stringBuilder.AppendLine("     , CUSTOMERPHONE");
                stringBuilder.AppendLine("     , CUSTOMERNAME ");
                // SUBTOTAL is AMT - DC_ALL. TOTALDUE adds tax, tip, delivery charge, surcharge,
                // their taxes and table charge to that.
                stringBuilder.AppendLine("     , (AMT - DC_ALL) AS SUBTOTAL");
                stringBuilder.AppendLine("     , ISNULL(OH.DC_ALL, 0) AS DC_ALL");
                stringBuilder.AppendLine("     , TAX,(AMT + TAX + TIP_AMT + DEL_CHARGE + SURCHARGE + DEL_CHARGE_TAX + SURCHARGE_TAX - DC_ALL + TABLE_CHARGE) AS TOTALDUE");
                stringBuilder.AppendLine("     , OH.DC_RATE_BAS");
                stringBuilder.AppendLine("     , OH.DC_AMT");
                stringBuilder.AppendLine("     , OH.BUSI_TYPE");
                stringBuilder.AppendLine("     , GIFTCARDNO ");
                stringBuilder.AppendLine("     , DEL_CHARGE");
                stringBuilder.AppendLine("     , SURCHARGE");
                stringBuilder.AppendLine("     , DEL_CHARGE_TAX");
                stringBuilder.AppendLine("     , SURCHARGE_TAX");
                stringBuilder.AppendLine("     , TIP_AMT,Coupon,CAR_NUMBER,TABLE_CHARGE ");
                stringBuilder.AppendLine("  FROM ORDER_H OH ");
                stringBuilder.AppendLine(string.Format(" WHERE SALEDATE = '{0}' ", EscapeSql(_strsaledate)));
                stringBuilder.AppendLine(string.Format("   AND CHECK_NO = '{0}'", EscapeSql(_check_no)));
                stringBuilder.AppendLine("");
                // Five result sets come back in dataSet.Tables in this order: 0 header, 1 main
                // lines (LNO = 0), 2 sizes, 3 sub-lines (LNO <> 0), 4 modifiers. The bill is
                // printed from this dataSet.
                stringBuilder.AppendLine("SELECT CASE WHEN ITEM.WEIGHTCHK = 0 AND OD.QTY = 0.5 THEN 1 ELSE OD.QTY END AS QTY ");
                stringBuilder.AppendLine("     , CASE WHEN ITEM.WEIGHTCHK = 0 AND OD.QTY = 0.5 THEN ITEM.NAME1 + ' (Half)' ELSE ITEM.NAME1 END AS NAME1 ");
                stringBuilder.AppendLine("     , CASE WHEN ITEM.WEIGHTCHK = 0 AND OD.QTY = 0.5 AND ITEM.NAME2 <> '' AND ITEM.NAME2 IS NOT NULL THEN ITEM.NAME2 + ' (Half)' ELSE ITEM.NAME2 END AS NAME2 ");
                // A non-weighed item with quantity 0.5 prints as quantity 1, with "(Half)" added
                // to its names and half the combined price. For example, PRICE 8 + SPRICE 1 +
                // MPRICE 1 at 0.5 gives 5.
                stringBuilder.AppendLine("     , CASE WHEN ITEM.WEIGHTCHK = 0 AND OD.QTY = 0.5 THEN (OD.PRICE + OD.SPRICE + OD.MPRICE) * 0.5 ELSE (OD.PRICE + OD.SPRICE + OD.MPRICE) END AS PRICE ");
                stringBuilder.AppendLine("     , LNO, OD.DC_AMT, BD.NAME, BD.FILED1, BD.FILED2, OD.SNO, ITEM.WEIGHTCHK, OD.PRICE AS UNITPRICE, OD.MPRICE, OD.IsEntertainer,SUBSTRING(ITEM.UNIT,3,3) UnitCode, OD.TAX1, OD.TAX2, OD.TAX3");
                stringBuilder.AppendLine("  FROM ORDER_D OD");
                stringBuilder.AppendLine("  JOIN ITEM ");
                stringBuilder.AppendLine("    ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE");
                stringBuilder.AppendLine("  LEFT OUTER JOIN BAS_D BD ");
                stringBuilder.AppendLine("    ON BD.BASH_CODE = LEFT(OD.DC_BAS, 2)");
                stringBuilder.AppendLine("   AND BD.BASD_CODE = RIGHT(OD.DC_BAS, 3)");
                stringBuilder.AppendLine(string.Format(" WHERE SALEDATE = '{0}' ", EscapeSql(_strsaledate)));
                stringBuilder.AppendLine(string.Format("   AND CHECK_NO = '{0}'", EscapeSql(_check_no)));
                stringBuilder.AppendLine("   AND LNO = 0");
                stringBuilder.AppendLine("");
                stringBuilder.AppendLine("SELECT OD.SALEDATE, OD.CHECK_NO, OD.SNO, OD.LNO, BD.NAME AS NAME  ");
                stringBuilder.AppendLine("FROM ORDER_D OD");
                stringBuilder.AppendLine("JOIN ITEM_SIZE MS ON OD.ITEM_CODE = MS.ItemCode AND MS.SizeCode=OD.ItemSize");
                stringBuilder.AppendLine("JOIN BAS_D BD ON OD.ItemSize = BD.BASH_CODE + CONVERT(VARCHAR, BD.BASD_CODE)");
                stringBuilder.AppendLine(string.Format("WHERE OD.SALEDATE='{0}' AND OD.CHECK_NO='{1}'", EscapeSql(_strsaledate), EscapeSql(_check_no)));
                stringBuilder.AppendLine("ORDER BY OD.LNO");
                stringBuilder.AppendLine("SELECT OD.QTY, NAME1, ITEM.NAME2, (OD.PRICE + OD.SPRICE + OD.MPRICE)AS PRICE");
                stringBuilder.AppendLine(", LNO, OD.SNO");
                stringBuilder.AppendLine("  FROM ORDER_D OD");
                stringBuilder.AppendLine("  JOIN ITEM ");
                stringBuilder.AppendLine("    ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE");
                stringBuilder.AppendLine(string.Format(" WHERE SALEDATE = '{0}' ", EscapeSql(_strsaledate)));
                stringBuilder.AppendLine(string.Format("   AND CHECK_NO = '{0}'", EscapeSql(_check_no)));
                stringBuilder.AppendLine("   AND NOT(LNO = 0) ");
                stringBuilder.AppendLine("");
                stringBuilder.AppendLine("SELECT OM.SALEDATE");
                stringBuilder.AppendLine("     , OM.CHECK_NO");
                stringBuilder.AppendLine("     , OM.SNO");
                stringBuilder.AppendLine("     , OM.LNO");
                stringBuilder.AppendLine("     , BD.NAME + ' - ' + MODE.NAME AS NAME");
                stringBuilder.AppendLine("  FROM ORDER_M OM");
                stringBuilder.AppendLine("  JOIN MODIFIER_ENTITY MODE ");
                stringBuilder.AppendLine("    ON OM.MODIFIER_ECODE = MODE.MODIFIER_ECODE ");
                stringBuilder.AppendLine("  JOIN ITEM ");
                stringBuilder.AppendLine("    ON MODE.ITEM_CODE = ITEM.ITEM_CODE ");
                stringBuilder.AppendLine("  JOIN BAS_D BD ");
                stringBuilder.AppendLine("    ON OM.ADDITIONAL_CODE = BD.BASH_CODE + CONVERT(VARCHAR(4), BD.BASD_CODE)");
                stringBuilder.AppendLine(string.Format(" WHERE SALEDATE = '{0}' ", EscapeSql(_strsaledate)));
                stringBuilder.AppendLine(string.Format("   AND CHECK_NO = '{0}'", EscapeSql(_check_no)));
                stringBuilder.AppendLine(" ORDER BY OM.TNO");
                // A non-zero DBSelect result is logged, and nothing is printed.
                if (clsDBProcess.DBSelect(stringBuilder.ToString(), dataSet, true) != 0)
                {
                    clsUtil.writeerrlog("Error");
                }
                else
                {
                    try
                    {
                        POPs.TABLEINFO tABLEINFO = TableInfo_Init();
                        try
                        {
                            // Every read here uses Rows[0] of the ORDER_H result. A check with no
                            // header row throws on this line and lands in the retry path below.
                            tABLEINFO.dcall = clsUtil.str2float(dataSet.Tables[0].Rows[0]["DC_ALL"].ToString());
                            tABLEINFO.dcprice = clsUtil.str2float(dataSet.Tables[0].Rows[0]["DC_AMT"].ToString());
                            tABLEINFO.dc_ratebas = dataSet.Tables[0].Rows[0]["DC_RATE_BAS"].ToString();
                            // The printed tax is the sum of the item, delivery-charge and
                            // surcharge taxes.
                            tABLEINFO.Tax = clsUtil.str2float(dataSet.Tables[0].Rows[0]["TAX"].ToString()) + clsUtil.str2float(dataSet.Tables[0].Rows[0]["DEL_CHARGE_TAX"].ToString()) + clsUtil.str2float(dataSet.Tables[0].Rows[0]["SURCHARGE_TAX"].ToString());
                            tABLEINFO.TotalAmount = clsUtil.str2float(dataSet.Tables[0].Rows[0]["TOTALDUE"].ToString());
                            tABLEINFO.SubTotal = clsUtil.str2float(dataSet.Tables[0].Rows[0]["SUBTOTAL"].ToString());
                            tABLEINFO.EmpName = dataSet.Tables[0].Rows[0]["EMPNAME"].ToString();
                            tABLEINFO.GiftCardNo = dataSet.Tables[0].Rows[0]["GIFTCARDNO"].ToString();
                            tABLEINFO.saledate = _strsaledate;
                            tABLEINFO.check_num = _check_no;
                            tABLEINFO.tablename = dataSet.Tables[0].Rows[0]["TABLENAME"].ToString();
                            tABLEINFO.CustomerName = dataSet.Tables[0].Rows[0]["CUSTOMERNAME"].ToString();
                            tABLEINFO.CustomerPhone = dataSet.Tables[0].Rows[0]["CUSTOMERPHONE"].ToString();
                            tABLEINFO.PagerNo = pagerNo;
                            tABLEINFO.strprocess = dataSet.Tables[0].Rows[0]["BUSI_TYPE"].ToString();
                            tABLEINFO.dSurcharge = clsUtil.str2float(dataSet.Tables[0].Rows[0]["SURCHARGE"].ToString());
                            tABLEINFO.dDelCharge = clsUtil.str2float(dataSet.Tables[0].Rows[0]["DEL_CHARGE"].ToString());
                            tABLEINFO.TipAmt = clsUtil.str2float(dataSet.Tables[0].Rows[0]["TIP_AMT"].ToString());
                            StringBuilder stringBuilder2 = new StringBuilder();
                            stringBuilder2.AppendLine("SELECT H.GIFTCARDNO, O.PAY_AMT + O.DC_AMT AS AMT");
                            stringBuilder2.AppendLine(", C.IS_AMT + O.PAY_AMT + O.DC_AMT - C.US_AMT AS RAMT, O.SALE_TYPE ");
                            stringBuilder2.AppendLine("FROM ORDER_H H ");
                            stringBuilder2.AppendLine("LEFT JOIN ORDER_CREDIT O ON H.SALEDATE = O.SALEDATE ");
                            stringBuilder2.AppendLine("AND H.CHECK_NO = O.CHECK_NO ");
                            stringBuilder2.AppendLine("LEFT OUTER JOIN CREDIT C ON C.CREDIT_NO = H.GIFTCARDNO ");
                            stringBuilder2.AppendLine("WHERE H.GIFTCARDNO = '" + EscapeSql(tABLEINFO.GiftCardNo) + "' ");
                            stringBuilder2.AppendLine("AND H.SALEDATE = '" + EscapeSql(_strsaledate) + "' AND H.CHECK_NO = '" + EscapeSql(_check_no) + "' ");
                            DataTable dataTable = new DataTable();
                            if (clsDBProcess.DBSelect(stringBuilder2.ToString(), dataTable, true, true) == 0 && dataTable.Rows.Count > 0)
                            {
                                // Only the first row is read. SALE_TYPE "1" shows the amount just
                                // added and a balance of issued + this payment + discount - used.
                                // Any other sale type shows the paid amount as the balance.
                                if (dataTable.Rows[0]["SALE_TYPE"].ToString() == "1")
                                {
                                    tABLEINFO.GiftReAMT = clsUtil.str2float(dataTable.Rows[0]["AMT"].ToString());
                                    tABLEINFO.GiftBalance = clsUtil.str2float(dataTable.Rows[0]["RAMT"].ToString());
                                    tABLEINFO.GiftSaletype = true;
                                }
                                else
                                {
                                    tABLEINFO.GiftReAMT = 0.0;
                                    tABLEINFO.GiftBalance = clsUtil.str2float(dataTable.Rows[0]["AMT"].ToString());
                                    tABLEINFO.GiftSaletype = false;
                                }
                            }
                            if (_type == "POINT")
                            {
                                // Remaining points are addpoint - usepoint. PointCustCode receives
                                // the customer name from F_GETCUSTOMERNAME, and both are set only
                                // when a point value came back.
                                string text2 = clsDBProcess.DBSelect("select (addpoint - usepoint) from customer where customer_code = '" + EscapeSql(_payinfo.strcustomercode) + "'", true);
                                string text3 = clsDBProcess.DBSelect("SELECT dbo.F_GETCUSTOMERNAME('" + EscapeSql(_payinfo.strcustomercode) + "')", true);
                                if (!string.IsNullOrEmpty(text2))
                                {
                                    tABLEINFO.RemainPoint = clsUtil.str2float(text2);
                                    tABLEINFO.PointCustCode = text3;
                                }
                            }
                            dataTable.Dispose();
                        }
                        catch (Exception ex)
                        {
                            clsUtil.writeerrlog(string.Concat(new object[]
                            {
                                "[Each Check Error] : ",
                                ex.ToString(),
                                Environment.NewLine,
                                dataSet.Tables[0].Rows[0].ItemArray
                            }));
                            // Reloaded at 0 allows exactly one recursive retry of the whole bill.
                            // At 1, the failure is only logged and the flag is cleared. After the
                            // retry returns, this call ends without printing. At 1, it continues
                            // into the print loop below, using whatever fields were filled before
                            // the throw.
                            if (this.Reloaded == 0)
                            {
                                this.Reloaded = 1;
                                this.MakeCheckBill(_strsaledate, _check_no, _al, _type, _payinfo, _enmPrintType, pagerNo);
                                dataSet.Dispose();
                                return;
                            }
                            else
                            {
                                this.Reloaded = 0;
                            }
                        }
                        for (int i = 0; i < num; i++)
                        {
                            // The driver check runs for every copy. A copy is skipped, not
                            // retried, when the check fails.
                            if (DocumentPrinter.CheckPrintDriver(clsConfig.GetPORT("R00")))
                            {
                                this.Direct_MakeEachCheck(tABLEINFO, dataSet, _payinfo, _type, "", false, _enmPrintType, OrdCommon.PrintTarget.EMPTY);
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        string text4 = "";
                        if (_al.Count > 0)
                        {
                            foreach (string text5 in _al)
                            {
                                text4 = text4 + text5 + Environment.NewLine;
                            }
                        }
                        clsUtil.writeerrlog("[Each Check Error] : " + ex2.ToString() + Environment.NewLine + text4);
                    }
                    // The dataSet is disposed only on the successful-select path.
                    dataSet.Dispose();
                }
            }
            catch (Exception ex3)
            {
                string text6 = "";
                if (_al.Count > 0)
                {
                    foreach (string text7 in _al)
                    {
                        text6 = text6 + text7 + Environment.NewLine;
                    }
                }
                clsUtil.writeerrlog("[Each Check Error] : " + ex3.ToString() + Environment.NewLine + text6);
            }
        }

        private string maskcardno(string _instr)
        {
            // Only values longer than 14 characters are masked. They print as twelve asterisks
            // followed by what CreditInfo.creditlast4digit returns. Shorter values print as an
            // empty string.
            if (_instr.Length > 14)
            {
                return "************" + CreditInfo.creditlast4digit(_instr);
            }
            return "";
        }
    }
}
