/*
 * Builds fixed-width receipt text, sends lists of lines to a POS printer, and loads one check from
 * the database to print its bill. The align and form helpers pad or cut fields to column widths
 * measured with clsUtil.GetByteLen. When clsConfig.CFLang is "ARA", several of them swap the field
 * order and the padding side. PrintoutInternal reads control words off the front of an ArrayList,
 * picks a printer class from the configured port and returns a status code. MakeCheckBill runs one
 * batch of SELECTs, fills a TABLEINFO, adds gift card and point balances, then calls
 * Direct_MakeEachCheck once per copy, using the Reloaded field to allow a single retry.
 */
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
        /// Puts _leftstr at the start and _rightstr at the end of a line exactly _maxlength wide.
        /// Example: "TOTAL", "12.50" and 20 give 5+5=10 bytes, so ten spaces go between them.
        /// </summary>
        public string aligndouble(string _leftstr, string _rightstr, int _maxlength)
        {
            string result = "";
            // This test means the total byte length is at most _maxlength; an exact fit gives zero
            // padding.
            if (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_rightstr) < _maxlength + 1)
            {
                int padCount = _maxlength - clsUtil.GetByteLen(_leftstr) - clsUtil.GetByteLen(_rightstr);
                string padding = "";
                for (int i = 0; i < padCount; i++)
                {
                    padding += " ";
                }
                result = _leftstr + padding + _rightstr;
            }
            else
            {
                // When the two strings do not fit, they are joined with no gap and cut to
                // _maxlength characters, so the end of _rightstr is lost first.
                result = _leftstr + _rightstr;
                // The cut counts characters, not the byte lengths used in the fit test above.
                if (result.Length > _maxlength)
                {
                    result = result.Substring(0, _maxlength);
                }
            }
            return result;
        }

        /// <summary>
        /// Same layout as the three-argument overload, with _strLeftSepar kept right after _leftstr
        /// and the padding after the separator. Example (non-ARA): "Tax", ": ", "1.20" and 20 give
        /// 3+2+4=9 bytes, so the line is "Tax: " plus 11 spaces plus "1.20".
        /// </summary>
        private string aligndouble(string _leftstr, string _strLeftSepar, string _rightstr, int _maxlength)
        {
            string result = "";
            if (clsConfig.CFLang == "ARA")
            {
                // For Arabic the separator's characters are reversed and the whole line is
                // mirrored: _rightstr comes first, then the padding, the reversed separator and
                // _leftstr last, so ": " becomes " :" next to the left text.
                char[] separatorChars = _strLeftSepar.ToCharArray();
                StringBuilder reversedBuilder = new StringBuilder();
                for (int i = 0; i < separatorChars.Length; i++)
                {
                    reversedBuilder.Insert(0, separatorChars[i]);
                }
                string reversedSeparator = reversedBuilder.ToString();
                if (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_rightstr) + clsUtil.GetByteLen(_strLeftSepar) < _maxlength + 1)
                {
                    // The padding count is the same as in the non-ARA branch; only the order of
                    // the pieces differs.
                    int padCount = _maxlength - (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_strLeftSepar)) - clsUtil.GetByteLen(_rightstr);
                    string padding = "";
                    for (int j = 0; j < padCount; j++)
                    {
                        padding += " ";
                    }
                    result = _rightstr + padding + reversedSeparator + _leftstr;
                }
                else
                {
                    // Overflow keeps the mirrored order without padding and cuts from the end, so
                    // _leftstr is lost first.
                    result = _rightstr + reversedSeparator + _leftstr;
                    if (result.Length > _maxlength)
                    {
                        result = result.Substring(0, _maxlength);
                    }
                }
            }
            else if (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_strLeftSepar) + clsUtil.GetByteLen(_rightstr) < _maxlength + 1)
            {
                int padCount = _maxlength - (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_strLeftSepar)) - clsUtil.GetByteLen(_rightstr);
                string padding = "";
                for (int k = 0; k < padCount; k++)
                {
                    padding += " ";
                }
                result = _leftstr + _strLeftSepar + padding + _rightstr;
            }
            else
            {
                // Overflow joins all three pieces and cuts at _maxlength characters, losing the
                // end of _rightstr first.
                result = _leftstr + _strLeftSepar + _rightstr;
                if (result.Length > _maxlength)
                {
                    result = result.Substring(0, _maxlength);
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike aligndouble, the non-ARA result is not padded to full width. When both strings
        /// fit, they are only joined by one space; for example, "Qty" and "3" give "Qty 3".
        /// </summary>
        private string aligndoubleleft(string _leftstr, string _rightstr, int _maxlength)
        {
            string result = string.Empty;
            if (clsConfig.CFLang == "ARA")
            {
                // The ARA fit case joins the strings with two spaces, then adds spaces in front
                // until the character length reaches _maxlength, which right-aligns the text. For
                // example, "AB", "CD" and 10 give "AB  CD" (6 characters) with 4 leading spaces.
                if (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_rightstr) < _maxlength + 1)
                {
                    result = _leftstr + "  " + _rightstr;
                    string padding = string.Empty;
                    for (int i = 0; i < _maxlength - result.Length; i++)
                    {
                        padding += " ";
                    }
                    result = padding + result;
                }
                else
                {
                    // ARA overflow puts _rightstr first. It then either cuts to _maxlength
                    // characters or, when the character count is still under _maxlength even
                    // though the byte test failed, right-aligns with leading spaces.
                    result = _rightstr + _leftstr;
                    if (result.Length > _maxlength)
                    {
                        result = result.Substring(0, _maxlength);
                    }
                    else
                    {
                        string padding = string.Empty;
                        for (int j = 0; j < _maxlength - result.Length; j++)
                        {
                            padding += " ";
                        }
                        result = padding + result;
                    }
                }
            }
            else if (clsUtil.GetByteLen(_leftstr) + clsUtil.GetByteLen(_rightstr) < _maxlength + 1)
            {
                result = _leftstr + " " + _rightstr;
            }
            else
            {
                result = _leftstr + _rightstr;
                if (result.Length > _maxlength)
                {
                    result = result.Substring(0, _maxlength);
                }
            }
            return result;
        }

        /// <summary>
        /// Lays out one item line as name, size price, quantity and price columns. The name gets
        /// _intMaxLength minus the quantity width and two price widths. For example, 42 with type
        /// "S" or empty gives 42-5-20=17 name bytes, and type "R" gives 42-11-22=9. Any other
        /// _strType leaves every width at zero, so a non-empty name is cut to nothing and non-empty
        /// values are appended unpadded.
        /// </summary>
        public string RecpForm(string _strMenuName, string _strSPrice, string _strQty, string _strPrice, int _intMaxLength, string _strType)
        {
            int qtyWidth = 0;
            int priceWidth = 0;
            int nameWidth = 0;
            if (string.IsNullOrEmpty(_strType))
            {
                qtyWidth = 5;
                priceWidth = 10;
                nameWidth = _intMaxLength - qtyWidth - priceWidth * 2;
            }
            else if (_strType == "S")
            {
                qtyWidth = 5;
                priceWidth = 10;
                nameWidth = _intMaxLength - qtyWidth - priceWidth * 2;
            }
            else if (_strType == "M")
            {
                // With qtyWidth 0, an empty _strQty adds nothing, and a non-empty one is appended
                // without padding.
                qtyWidth = 0;
                priceWidth = 10;
                nameWidth = _intMaxLength - qtyWidth - priceWidth * 2;
            }
            else if (_strType == "R")
            {
                qtyWidth = 11;
                priceWidth = 11;
                nameWidth = _intMaxLength - qtyWidth - priceWidth * 2;
            }
            // Each value column is right-aligned by adding leading spaces from its byte length up
            // to the width. The entry test uses character length, so a value already wider than
            // the column is left uncut and widens the line.
            if (_strQty.Length <= qtyWidth)
            {
                string qtyPadding = "";
                for (int k = clsUtil.GetByteLen(_strQty); k < qtyWidth; k++)
                {
                    qtyPadding += " ";
                }
                _strQty = qtyPadding + _strQty;
            }
            if (_strPrice.Length <= priceWidth)
            {
                string pricePadding = "";
                for (int k = clsUtil.GetByteLen(_strPrice); k < priceWidth; k++)
                {
                    pricePadding += " ";
                }
                if (_strType == "M")
                {
                    // In "M" lines a price that parses to zero is printed as blank spaces of the
                    // column width instead of the number.
                    _strPrice = pricePadding + ((clsUtil.str2float(_strPrice) == 0.0) ? "" : _strPrice);
                }
                else
                {
                    _strPrice = pricePadding + _strPrice;
                }
            }
            if (_strSPrice.Length <= priceWidth)
            {
                string sizePricePadding = "";
                for (int k = clsUtil.GetByteLen(_strSPrice); k < priceWidth; k++)
                {
                    sizePricePadding += " ";
                }
                _strSPrice = sizePricePadding + _strSPrice;
            }
            // Names that fit are padded on the right to nameWidth bytes. Longer names are cut at
            // nameWidth bytes of their Encoding.Default form and then decoded back to a string.
            int byteLen = clsUtil.GetByteLen(_strMenuName);
            if (byteLen <= nameWidth)
            {
                string namePadding = "";
                for (int i = byteLen; i < nameWidth; i++)
                {
                    namePadding += " ";
                }
                _strMenuName += namePadding;
            }
            else
            {
                byte[] bytes = Encoding.Default.GetBytes(_strMenuName);
                byte[] cutBytes = new byte[nameWidth];
                for (int j = 0; j < cutBytes.Length; j++)
                {
                    cutBytes[j] = bytes[j];
                }
                string cutName = Encoding.Default.GetString(cutBytes);
                // All trailing '?' characters are removed, so a character split by the byte cut,
                // which the decoder may replace with '?', does not print. This also drops real
                // question marks at the end of the cut name.
                if (cutName.Length > 0 && cutName.Substring(cutName.Length - 1, 1) == "?")
                {
                    cutName = (cutName.TrimEnd(new char[]
                    {
                        '?'
                    }) ?? "");
                }
                _strMenuName = cutName;
            }
            return _strMenuName + _strSPrice + _strQty + _strPrice;
        }

        /// <summary>
        /// Three-column item line (quantity, name, price) with a quantity width of 5 and a price
        /// width of 10, so a 42-wide line leaves 27 for the name. For "ARA" the columns come out as
        /// price, name, quantity with the name right-aligned; otherwise as quantity, name, price.
        /// </summary>
        public string RecpForm(string _qty, string _menuname, string _price, int _maxlength)
        {
            if (clsConfig.CFLang == "ARA")
            {
                int qtyWidth = 5;
                int priceWidth = 10;
                int nameWidth = _maxlength - qtyWidth - priceWidth;
                if (_qty.Length <= qtyWidth)
                {
                    // In the ARA branch the quantity is right-aligned and the price is
                    // left-aligned (its padding is appended), the reverse of the non-ARA branch.
                    string qtyPadding = "";
                    for (int k = _qty.Length; k < qtyWidth; k++)
                    {
                        qtyPadding = " " + qtyPadding;
                    }
                    _qty = qtyPadding + _qty;
                }
                if (_price.Length <= priceWidth)
                {
                    string pricePadding = "";
                    for (int k = clsUtil.GetByteLen(_price); k < priceWidth; k++)
                    {
                        pricePadding = " " + pricePadding;
                    }
                    _price += pricePadding;
                }
                if (clsUtil.GetByteLen(_menuname) <= nameWidth)
                {
                    string namePadding = "";
                    for (int k = clsUtil.GetByteLen(_menuname); k < nameWidth; k++)
                    {
                        namePadding = " " + namePadding;
                    }
                    _menuname = namePadding + _menuname;
                }
                else
                {
                    try
                    {
                        // The two-argument GetByteLen overload returns the name shortened to
                        // nameWidth. If it throws, the empty catch keeps the full name, which then
                        // widens the line.
                        _menuname = clsUtil.GetByteLen(_menuname, nameWidth);
                    }
                    catch
                    {
                    }
                }
                return _price + _menuname + _qty;
            }
            else
            {
                int qtyWidth = 5;
                int priceWidth = 10;
                int nameWidth = _maxlength - qtyWidth - priceWidth;
                if (_qty.Length <= qtyWidth)
                {
                    string qtyPadding = "";
                    for (int k = _qty.Length; k < qtyWidth; k++)
                    {
                        qtyPadding += " ";
                    }
                    _qty += qtyPadding;
                }
                if (clsUtil.GetByteLen(_menuname) <= nameWidth)
                {
                    string namePadding = "";
                    // A name that begins with a tab gets two fewer padding columns.
                    if (_menuname.Substring(0, 1) == "\t")
                    {
                        nameWidth -= 2;
                    }
                    for (int k = clsUtil.GetByteLen(_menuname); k < nameWidth; k++)
                    {
                        namePadding += " ";
                    }
                    _menuname += namePadding;
                }
                else
                {
                    try
                    {
                        // After the cut to nameWidth, the last character is replaced by a space so
                        // the name never runs straight into the price column.
                        _menuname = clsUtil.GetByteLen(_menuname, nameWidth);
                        _menuname = _menuname.Substring(0, _menuname.Length - 1) + " ";
                    }
                    catch
                    {
                    }
                }
                // The price is right-aligned within 10 bytes, ending the line at the right margin.
                if (_price.Length <= priceWidth)
                {
                    string pricePadding = "";
                    for (int k = clsUtil.GetByteLen(_price); k < priceWidth; k++)
                    {
                        pricePadding += " ";
                    }
                    _price = pricePadding + _price;
                }
                return _qty + _menuname + _price;
            }
        }

        /// <summary>
        /// Summary line of name, quantity and amount. Composite formatting right-aligns the
        /// quantity to 8 characters and the amount to 12, and the name gets the rest: 42-8-12=22.
        /// string.Format pads but never cuts, so a longer quantity or amount widens the line.
        /// </summary>
        public string EtcForm(string _name, string _qty, string _amt, int _maxlength)
        {
            string format = "{0,8}";
            string format2 = "{0,12}";
            int qtyWidth = 8;
            int amtWidth = 12;
            int nameWidth = _maxlength - qtyWidth - amtWidth;
            if (clsUtil.GetByteLen(_name) <= nameWidth)
            {
                string namePadding = "";
                for (int i = clsUtil.GetByteLen(_name); i < nameWidth; i++)
                {
                    namePadding += " ";
                }
                _name += namePadding;
            }
            else
            {
                // Long names are cut by character count, which can differ from the byte count used
                // in the fit test.
                _name = _name.Substring(0, Math.Min(nameWidth, _name.Length));
            }
            _qty = string.Format(format, _qty);
            _amt = string.Format(format2, _amt);
            return _name + _qty + _amt;
        }

        /// <summary>
        /// Employee line fixed at 42 columns: the name is left-aligned in 12, the type
        /// right-aligned in 9, the hours right-aligned in 10, and the memo right-aligned in the
        /// remaining 42-12-9-10=11. Name and memo are cut by character count when too long; type
        /// and hours are not cut.
        /// </summary>
        private string EmpForm(string _name, string _gubun, string _hour, string _memo)
        {
            int lineWidth = 42;
            int typeWidth = 9;
            int hourWidth = 10;
            int nameWidth = 12;
            int memoWidth = lineWidth - nameWidth - typeWidth - hourWidth;
            if (clsUtil.GetByteLen(_gubun) <= typeWidth)
            {
                string typePadding = "";
                for (int i = clsUtil.GetByteLen(_gubun); i < typeWidth; i++)
                {
                    typePadding += " ";
                }
                _gubun = typePadding + _gubun;
            }
            if (clsUtil.GetByteLen(_hour) <= hourWidth)
            {
                string hourPadding = "";
                for (int j = clsUtil.GetByteLen(_hour); j < hourWidth; j++)
                {
                    hourPadding += " ";
                }
                _hour = hourPadding + _hour;
            }
            if (clsUtil.GetByteLen(_name) <= nameWidth)
            {
                string namePadding = "";
                for (int k = clsUtil.GetByteLen(_name); k < nameWidth; k++)
                {
                    namePadding += " ";
                }
                _name += namePadding;
            }
            else
            {
                _name = _name.Substring(0, Math.Min(nameWidth, _name.Length));
            }
            if (clsUtil.GetByteLen(_memo) <= memoWidth)
            {
                string memoPadding = "";
                for (int l = clsUtil.GetByteLen(_memo); l < memoWidth; l++)
                {
                    memoPadding += " ";
                }
                _memo = memoPadding + _memo;
            }
            else
            {
                _memo = _memo.Substring(0, Math.Min(memoWidth, _memo.Length));
            }
            return _name + _gubun + _hour + _memo;
        }

        /// <summary>
        /// Prints an ArrayList of lines and returns the printer's result, or -3 for an empty list,
        /// -2 for an unknown job type and -4 when printing throws. The list is changed in place:
        /// control words are removed from the front and "PRTF(@)" is put first.
        /// </summary>
        private int PrintoutInternal(ArrayList _al, string _strLanguage)
        {
            if (_al.Count == 0)
            {
                return -3;
            }
            // With exactly three items, counted before any control word is removed, the third item
            // is blanked.
            if (_al.Count == 3)
            {
                _al[2] = string.Empty;
            }
            PrintXP.POSPrinter.POSPrinter iPOSPrinter = null;
            string port = "";
            string strPortProp = "";
            int baud = 9600;
            Parity parity = Parity.None;
            int databits = 8;
            Handshake handshake = Handshake.None;
            int copies = 0;
            bool ignoreCopyNumber = false;
            // An optional leading "IGNORECOPYNUMBER" is consumed first. The next item must then be
            // the job type, which is also removed so that only print lines remain.
            if (_al[0].ToString().ToUpper() == "IGNORECOPYNUMBER")
            {
                _al.RemoveAt(0);
                ignoreCopyNumber = true;
            }
            string jobType = _al[0].ToString();
            _al.RemoveAt(0);
            switch (jobType)
            {
                // ORDER uses port B00 and takes its copy count from CF121 field 3. CHECK uses R00
                // and one copy. CASH is fixed to LPT1 with no port properties.
                case "ORDER":
                    port = clsConfig.GetPORT("B00");
                    strPortProp = clsConfig.GetPORTPROP("B00");
                    copies = Convert.ToInt32(clsConfig.codevals("CF121", 3));
                    // A prtTF of "T" forces one copy when the configured count is 0, and prtTF is
                    // cleared so the override applies to this one job only.
                    if (prtTF == "T" && copies == 0)
                    {
                        prtTF = "";
                        copies = 1;
                    }
                    break;
                case "CHECK":
                    port = clsConfig.GetPORT("R00");
                    strPortProp = clsConfig.GetPORTPROP("R00");
                    copies = 1;
                    break;
                case "CASH":
                    port = "LPT1";
                    copies = 1;
                    break;
                default:
                    return -2;
            }
            // Port properties are a comma list read by position: [0] baud, [1] parity name, [2]
            // data bits, [4] handshake name; [3] is not read. An unknown parity or handshake name
            // leaves None. For example, "9600,None,8,1,None" gives 9600 baud, no parity, 8 data
            // bits and no handshake.
            if (strPortProp != "")
            {
                string[] portFields = strPortProp.Split(new char[]
                {
                    ','
                });
                baud = Convert.ToInt32(portFields[0]);
                switch (portFields[1])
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
                databits = Convert.ToInt32(portFields[2]);
                switch (portFields[4])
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
            // The printer class follows the port text: LPT goes to the parallel class and COM to
            // the serial class with the settings above. A path starting with a backslash goes to
            // clsPOSPrint, and anything else is treated as a printer name for WinRawPrinter.
            if (port.StartsWith("LPT"))
            {
                // Every printer is created with the default PRINTTYPE value and the caller's
                // language string.
                iPOSPrinter = new LPTPOSPrinter(port.Trim(), default(clsPOSPrint.PRINTTYPE), _strLanguage);
            }
            else if (port.StartsWith("COM"))
            {
                iPOSPrinter = new SerialPOSPrinter(port.Trim(), baud, databits, parity, handshake, default(clsPOSPrint.PRINTTYPE), _strLanguage);
            }
            else if (port.StartsWith("\\"))
            {
                iPOSPrinter = new clsPOSPrint(port.Trim(), default(clsPOSPrint.PRINTTYPE), _strLanguage);
            }
            else
            {
                iPOSPrinter = new WinRawPrinter(port.Trim(), default(clsPOSPrint.PRINTTYPE), _strLanguage);
            }
            try
            {
                // IGNORECOPYNUMBER forces one copy here, overriding the count chosen for the job
                // type.
                if (ignoreCopyNumber)
                {
                    copies = 1;
                }
                // The "PRTF(@)" marker is added as the first line unless it is already there; an
                // empty list gets no marker.
                if (_al.Count > 0 && _al[0].ToString() != "PRTF(@)")
                {
                    _al.Insert(0, "PRTF(@)");
                }
                return iPOSPrinter.PrintData(_al, copies);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Print Data : " + ex.Message);
            }
            finally
            {
                // Only a serial printer is disposed, and this runs on every return or exception
                // from the try.
                if (iPOSPrinter != null && iPOSPrinter is SerialPOSPrinter)
                {
                    ((SerialPOSPrinter)iPOSPrinter).Dispose();
                }
            }
            // Reached only when PrintData threw; the exception goes to the console, not to the
            // error log.
            return -4;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal in the queries
        /// below. A null is returned as null, which string concatenation then treats as empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Loads one check, identified by sale date and check number, and prints its bill. _al is
        /// used only to add its lines to error-log entries. _type selects the copy count and the
        /// point lookup, and pagerNo is copied into the table info.
        /// </summary>
        public void MakeCheckBill(string _strsaledate, string _check_no, ArrayList _al, string _type, PAYINFO _payinfo, PrintTypeEnum _enmPrintType, string pagerNo)
        {
            try
            {
                int copies = 1;
                // Card payments always print one copy. Other types read CF120 field 3, defaulting
                // to 1 when it is empty. The | operator evaluates both comparisons.
                if (_type.ToUpper() == "CARD" | _type.ToUpper() == "CARD1")
                {
                    copies = 1;
                }
                else
                {
                    copies = ((string.IsNullOrEmpty(clsConfig.codevals("CF120", 3))) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3)));
                }
                DataSet billData = new DataSet();
                string empCodeColumn;
                // CF124 field 7 equal to "1" passes SERVER_EMPCODE instead of REG_EMPCODE to
                // F_GETEMPNAME for the printed employee name.
                if (clsConfig.codevals("CF124", 7) == "1")
                {
                    empCodeColumn = "SERVER_EMPCODE";
                }
                else
                {
                    empCodeColumn = "REG_EMPCODE";
                }
                StringBuilder billQuery = new StringBuilder();
                billQuery.AppendLine("SELECT DBO.F_GETEMPNAME(" + empCodeColumn + ") AS EMPNAME");
                billQuery.AppendLine("     , CHECK_NO");
                billQuery.AppendLine("     , DBO.F_GETTABLENAME(TAB_CODE) AS TABLENAME");
                billQuery.AppendLine("     , CUSTOMERPHONE");
                billQuery.AppendLine("     , CUSTOMERNAME ");
                // SUBTOTAL is AMT less DC_ALL. TOTALDUE adds TAX, TIP_AMT, DEL_CHARGE, SURCHARGE,
                // their two taxes and TABLE_CHARGE, then subtracts DC_ALL. Example: AMT 50, DC_ALL
                // 5, TAX 4 and the rest 0 give SUBTOTAL 45 and TOTALDUE 49.
                billQuery.AppendLine("     , (AMT - DC_ALL) AS SUBTOTAL");
                billQuery.AppendLine("     , ISNULL(OH.DC_ALL, 0) AS DC_ALL");
                billQuery.AppendLine("     , TAX,(AMT + TAX + TIP_AMT + DEL_CHARGE + SURCHARGE + DEL_CHARGE_TAX + SURCHARGE_TAX - DC_ALL + TABLE_CHARGE) AS TOTALDUE");
                billQuery.AppendLine("     , OH.DC_RATE_BAS");
                billQuery.AppendLine("     , OH.DC_AMT");
                billQuery.AppendLine("     , OH.BUSI_TYPE");
                billQuery.AppendLine("     , GIFTCARDNO ");
                billQuery.AppendLine("     , DEL_CHARGE");
                billQuery.AppendLine("     , SURCHARGE");
                billQuery.AppendLine("     , DEL_CHARGE_TAX");
                billQuery.AppendLine("     , SURCHARGE_TAX");
                billQuery.AppendLine("     , TIP_AMT,Coupon,CAR_NUMBER,TABLE_CHARGE ");
                billQuery.AppendLine("  FROM ORDER_H OH ");
                billQuery.AppendLine(string.Format(" WHERE SALEDATE = '{0}' ", EscapeSql(_strsaledate)));
                billQuery.AppendLine(string.Format("   AND CHECK_NO = '{0}'", EscapeSql(_check_no)));
                billQuery.AppendLine("");
                // Five result sets come back in billData.Tables in this order: 0 header, 1 main
                // lines (LNO = 0), 2 sizes, 3 sub-lines (LNO <> 0), 4 modifiers. The bill is
                // printed from billData.
                billQuery.AppendLine("SELECT CASE WHEN ITEM.WEIGHTCHK = 0 AND OD.QTY = 0.5 THEN 1 ELSE OD.QTY END AS QTY ");
                // A non-weighed item (WEIGHTCHK 0) with quantity 0.5 is shown as quantity 1 with "
                // (Half)" added to NAME1 and to a non-empty NAME2, and its PRICE is halved.
                // Example: PRICE 8, SPRICE 2 and MPRICE 0 give a PRICE of 5.
                billQuery.AppendLine("     , CASE WHEN ITEM.WEIGHTCHK = 0 AND OD.QTY = 0.5 THEN ITEM.NAME1 + ' (Half)' ELSE ITEM.NAME1 END AS NAME1 ");
                billQuery.AppendLine("     , CASE WHEN ITEM.WEIGHTCHK = 0 AND OD.QTY = 0.5 AND ITEM.NAME2 <> '' AND ITEM.NAME2 IS NOT NULL THEN ITEM.NAME2 + ' (Half)' ELSE ITEM.NAME2 END AS NAME2 ");
                billQuery.AppendLine("     , CASE WHEN ITEM.WEIGHTCHK = 0 AND OD.QTY = 0.5 THEN (OD.PRICE + OD.SPRICE + OD.MPRICE) * 0.5 ELSE (OD.PRICE + OD.SPRICE + OD.MPRICE) END AS PRICE ");
                // UNITPRICE keeps the unhalved OD.PRICE; UnitCode is characters 3 to 5 of
                // ITEM.UNIT.
                billQuery.AppendLine("     , LNO, OD.DC_AMT, BD.NAME, BD.FILED1, BD.FILED2, OD.SNO, ITEM.WEIGHTCHK, OD.PRICE AS UNITPRICE, OD.MPRICE, OD.IsEntertainer,SUBSTRING(ITEM.UNIT,3,3) UnitCode, OD.TAX1, OD.TAX2, OD.TAX3");
                billQuery.AppendLine("  FROM ORDER_D OD");
                billQuery.AppendLine("  JOIN ITEM ");
                billQuery.AppendLine("    ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE");
                billQuery.AppendLine("  LEFT OUTER JOIN BAS_D BD ");
                // The line discount code DC_BAS is split: its first two characters match BASH_CODE
                // and its last three match BASD_CODE. The outer join keeps lines without a
                // discount, with NAME null.
                billQuery.AppendLine("    ON BD.BASH_CODE = LEFT(OD.DC_BAS, 2)");
                billQuery.AppendLine("   AND BD.BASD_CODE = RIGHT(OD.DC_BAS, 3)");
                billQuery.AppendLine(string.Format(" WHERE SALEDATE = '{0}' ", EscapeSql(_strsaledate)));
                billQuery.AppendLine(string.Format("   AND CHECK_NO = '{0}'", EscapeSql(_check_no)));
                billQuery.AppendLine("   AND LNO = 0");
                billQuery.AppendLine("");
                billQuery.AppendLine("SELECT OD.SALEDATE, OD.CHECK_NO, OD.SNO, OD.LNO, BD.NAME AS NAME  ");
                billQuery.AppendLine("FROM ORDER_D OD");
                billQuery.AppendLine("JOIN ITEM_SIZE MS ON OD.ITEM_CODE = MS.ItemCode AND MS.SizeCode=OD.ItemSize");
                // A size row exists only where OD.ItemSize equals BASH_CODE followed by BASD_CODE
                // and a matching ITEM_SIZE row exists.
                billQuery.AppendLine("JOIN BAS_D BD ON OD.ItemSize = BD.BASH_CODE + CONVERT(VARCHAR, BD.BASD_CODE)");
                billQuery.AppendLine(string.Format("WHERE OD.SALEDATE='{0}' AND OD.CHECK_NO='{1}'", EscapeSql(_strsaledate), EscapeSql(_check_no)));
                billQuery.AppendLine("ORDER BY OD.LNO");
                billQuery.AppendLine("SELECT OD.QTY, NAME1, ITEM.NAME2, (OD.PRICE + OD.SPRICE + OD.MPRICE)AS PRICE");
                billQuery.AppendLine(", LNO, OD.SNO");
                billQuery.AppendLine("  FROM ORDER_D OD");
                billQuery.AppendLine("  JOIN ITEM ");
                billQuery.AppendLine("    ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE");
                billQuery.AppendLine(string.Format(" WHERE SALEDATE = '{0}' ", EscapeSql(_strsaledate)));
                billQuery.AppendLine(string.Format("   AND CHECK_NO = '{0}'", EscapeSql(_check_no)));
                // Sub-lines are all rows whose LNO is not 0; unlike main lines, they get no
                // half-portion handling.
                billQuery.AppendLine("   AND NOT(LNO = 0) ");
                billQuery.AppendLine("");
                billQuery.AppendLine("SELECT OM.SALEDATE");
                billQuery.AppendLine("     , OM.CHECK_NO");
                billQuery.AppendLine("     , OM.SNO");
                billQuery.AppendLine("     , OM.LNO");
                // Each modifier is named as the BAS_D name, " - ", then the MODIFIER_ENTITY name,
                // and modifiers are listed in OM.TNO order. ADDITIONAL_CODE must equal BASH_CODE
                // followed by BASD_CODE.
                billQuery.AppendLine("     , BD.NAME + ' - ' + MODE.NAME AS NAME");
                billQuery.AppendLine("  FROM ORDER_M OM");
                billQuery.AppendLine("  JOIN MODIFIER_ENTITY MODE ");
                billQuery.AppendLine("    ON OM.MODIFIER_ECODE = MODE.MODIFIER_ECODE ");
                billQuery.AppendLine("  JOIN ITEM ");
                billQuery.AppendLine("    ON MODE.ITEM_CODE = ITEM.ITEM_CODE ");
                billQuery.AppendLine("  JOIN BAS_D BD ");
                billQuery.AppendLine("    ON OM.ADDITIONAL_CODE = BD.BASH_CODE + CONVERT(VARCHAR(4), BD.BASD_CODE)");
                billQuery.AppendLine(string.Format(" WHERE SALEDATE = '{0}' ", EscapeSql(_strsaledate)));
                billQuery.AppendLine(string.Format("   AND CHECK_NO = '{0}'", EscapeSql(_check_no)));
                billQuery.AppendLine(" ORDER BY OM.TNO");
                // DBSelect returning 0 means billData was filled with one table per SELECT. Any
                // other result is logged, and no bill is printed.
                if (clsDBProcess.DBSelect(billQuery.ToString(), billData, true) != 0)
                {
                    clsUtil.writeerrlog("Error");
                }
                else
                {
                    try
                    {
                        // TableInfo_Init supplies the starting TABLEINFO; fields not set below
                        // keep its values.
                        POPs.TABLEINFO tableInfo = TableInfo_Init();
                        try
                        {
                            // Only the first row of table 0 is read for the header fields.
                            tableInfo.dcall = clsUtil.str2float(billData.Tables[0].Rows[0]["DC_ALL"].ToString());
                            tableInfo.dcprice = clsUtil.str2float(billData.Tables[0].Rows[0]["DC_AMT"].ToString());
                            tableInfo.dc_ratebas = billData.Tables[0].Rows[0]["DC_RATE_BAS"].ToString();
                            // The bill's tax combines TAX, DEL_CHARGE_TAX and SURCHARGE_TAX; for
                            // example, 4 + 0.5 + 0.25 gives 4.75.
                            tableInfo.Tax = clsUtil.str2float(billData.Tables[0].Rows[0]["TAX"].ToString()) + clsUtil.str2float(billData.Tables[0].Rows[0]["DEL_CHARGE_TAX"].ToString()) + clsUtil.str2float(billData.Tables[0].Rows[0]["SURCHARGE_TAX"].ToString());
                            tableInfo.TotalAmount = clsUtil.str2float(billData.Tables[0].Rows[0]["TOTALDUE"].ToString());
                            tableInfo.SubTotal = clsUtil.str2float(billData.Tables[0].Rows[0]["SUBTOTAL"].ToString());
                            tableInfo.EmpName = billData.Tables[0].Rows[0]["EMPNAME"].ToString();
                            tableInfo.GiftCardNo = billData.Tables[0].Rows[0]["GIFTCARDNO"].ToString();
                            tableInfo.saledate = _strsaledate;
                            tableInfo.check_num = _check_no;
                            tableInfo.tablename = billData.Tables[0].Rows[0]["TABLENAME"].ToString();
                            tableInfo.CustomerName = billData.Tables[0].Rows[0]["CUSTOMERNAME"].ToString();
                            tableInfo.CustomerPhone = billData.Tables[0].Rows[0]["CUSTOMERPHONE"].ToString();
                            tableInfo.PagerNo = pagerNo;
                            tableInfo.strprocess = billData.Tables[0].Rows[0]["BUSI_TYPE"].ToString();
                            tableInfo.dSurcharge = clsUtil.str2float(billData.Tables[0].Rows[0]["SURCHARGE"].ToString());
                            tableInfo.dDelCharge = clsUtil.str2float(billData.Tables[0].Rows[0]["DEL_CHARGE"].ToString());
                            tableInfo.TipAmt = clsUtil.str2float(billData.Tables[0].Rows[0]["TIP_AMT"].ToString());
                            StringBuilder giftQuery = new StringBuilder();
                            // Looks up the gift card recorded on the header. AMT is this check's
                            // payment plus discount, and RAMT is the issued amount minus the used
                            // amount plus AMT. Example: IS_AMT 100, US_AMT 40, PAY_AMT 20 and
                            // DC_AMT 0 give AMT 20 and RAMT 80.
                            giftQuery.AppendLine("SELECT H.GIFTCARDNO, O.PAY_AMT + O.DC_AMT AS AMT");
                            giftQuery.AppendLine(", C.IS_AMT + O.PAY_AMT + O.DC_AMT - C.US_AMT AS RAMT, O.SALE_TYPE ");
                            giftQuery.AppendLine("FROM ORDER_H H ");
                            giftQuery.AppendLine("LEFT JOIN ORDER_CREDIT O ON H.SALEDATE = O.SALEDATE ");
                            giftQuery.AppendLine("AND H.CHECK_NO = O.CHECK_NO ");
                            giftQuery.AppendLine("LEFT OUTER JOIN CREDIT C ON C.CREDIT_NO = H.GIFTCARDNO ");
                            giftQuery.AppendLine("WHERE H.GIFTCARDNO = '" + EscapeSql(tableInfo.GiftCardNo) + "' ");
                            giftQuery.AppendLine("AND H.SALEDATE = '" + EscapeSql(_strsaledate) + "' AND H.CHECK_NO = '" + EscapeSql(_check_no) + "' ");
                            DataTable giftTable = new DataTable();
                            // Only the first row is used, and no gift field is set when the query
                            // fails or finds no row.
                            if (clsDBProcess.DBSelect(giftQuery.ToString(), giftTable, true, true) == 0 && giftTable.Rows.Count > 0)
                            {
                                // A SALE_TYPE of "1" sets GiftReAMT from AMT and the balance from
                                // RAMT. Any other type sets GiftReAMT to 0 and uses AMT as the
                                // balance.
                                if (giftTable.Rows[0]["SALE_TYPE"].ToString() == "1")
                                {
                                    tableInfo.GiftReAMT = clsUtil.str2float(giftTable.Rows[0]["AMT"].ToString());
                                    tableInfo.GiftBalance = clsUtil.str2float(giftTable.Rows[0]["RAMT"].ToString());
                                    tableInfo.GiftSaletype = true;
                                }
                                else
                                {
                                    tableInfo.GiftReAMT = 0.0;
                                    tableInfo.GiftBalance = clsUtil.str2float(giftTable.Rows[0]["AMT"].ToString());
                                    tableInfo.GiftSaletype = false;
                                }
                            }
                            if (_type == "POINT")
                            {
                                // For point payments the remaining points are addpoint minus
                                // usepoint for _payinfo's customer. PointCustCode receives the
                                // name from F_GETCUSTOMERNAME, and both fields are set only when a
                                // point value came back.
                                string remainPoint = clsDBProcess.DBSelect("select (addpoint - usepoint) from customer where customer_code = '" + EscapeSql(_payinfo.strcustomercode) + "'", true);
                                string pointCustomerName = clsDBProcess.DBSelect("SELECT dbo.F_GETCUSTOMERNAME('" + EscapeSql(_payinfo.strcustomercode) + "')", true);
                                if (!string.IsNullOrEmpty(remainPoint))
                                {
                                    tableInfo.RemainPoint = clsUtil.str2float(remainPoint);
                                    tableInfo.PointCustCode = pointCustomerName;
                                }
                            }
                            // giftTable is disposed only when this block finishes without an
                            // exception.
                            giftTable.Dispose();
                        }
                        catch (Exception ex)
                        {
                            clsUtil.writeerrlog(string.Concat(new object[]
                            {
                                "[Each Check Error] : ",
                                ex.ToString(),
                                Environment.NewLine,
                                billData.Tables[0].Rows[0].ItemArray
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
                                billData.Dispose();
                                return;
                            }
                            else
                            {
                                this.Reloaded = 0;
                            }
                        }
                        // Each copy prints only when CheckPrintDriver accepts the R00 port; a
                        // rejected port skips that copy without logging.
                        for (int i = 0; i < copies; i++)
                        {
                            if (DocumentPrinter.CheckPrintDriver(clsConfig.GetPORT("R00")))
                            {
                                // Direct_MakeEachCheck receives the whole billData with its five
                                // tables, plus the table info built above.
                                this.Direct_MakeEachCheck(tableInfo, billData, _payinfo, _type, "", false, _enmPrintType, OrdCommon.PrintTarget.EMPTY);
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        string billLines = "";
                        if (_al.Count > 0)
                        {
                            // The log entry lists every line in _al; the foreach casts each item
                            // to string.
                            foreach (string billLine in _al)
                            {
                                billLines = billLines + billLine + Environment.NewLine;
                            }
                        }
                        clsUtil.writeerrlog("[Each Check Error] : " + ex2.ToString() + Environment.NewLine + billLines);
                    }
                    // billData is disposed only on the successful-select path.
                    billData.Dispose();
                }
            }
            catch (Exception ex3)
            {
                string billLines = "";
                if (_al.Count > 0)
                {
                    foreach (string billLine in _al)
                    {
                        billLines = billLines + billLine + Environment.NewLine;
                    }
                }
                clsUtil.writeerrlog("[Each Check Error] : " + ex3.ToString() + Environment.NewLine + billLines);
            }
        }

        /// <summary>
        /// Masks a card number longer than 14 characters as twelve asterisks followed by
        /// CreditInfo.creditlast4digit of the number. A shorter input yields an empty string, not
        /// the number.
        /// </summary>
        private string maskcardno(string _instr)
        {
            if (_instr.Length > 14)
            {
                return "************" + CreditInfo.creditlast4digit(_instr);
            }
            return "";
        }
    }
}
