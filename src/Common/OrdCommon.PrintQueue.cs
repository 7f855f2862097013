/*
 * Builds print jobs as lists of text lines mixed with "PRTF(...)" formatting directives, and sends
 * them to kitchen printers and a customer display. PrintKitchenNow, PrintKitchenNow_Reprint and
 * MakeHoldKitchenBill each load this terminal's kitchen units from posunit into maps keyed by
 * bas_pt. They then query the order lines and pass both to MakeKitchenContent, which returns a
 * SortedList of key to line list. kitchenPrintout hands such a list to PrintoutInternal, which
 * resolves each key's port and serial settings and opens a parallel, serial or Windows raw printer
 * for it; Printout only queues clones in m_prtal. The WriteCDP overloads fit two lines to the
 * display width and write them through the shared wcdpout, which is created on first use and kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Models;
using CALDEFEN;
using PrintXP.POSPrinter;
using POPs;
using POPsAPI.Exceptions;
using ZENMETOR.Util;
using Models.KitchenMemo;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// Appends the edit notice (message 2194) to cubill when the main menu item matching the
        /// row in res has been edited. res[3] is compared with SNO and res[4] with LNO. Only the
        /// first main item that matches is examined, and sub-menu items never match. Any exception,
        /// including a res array shorter than five entries, is written to the error log instead of
        /// being thrown, so the bill is built without the notice.
        /// </summary>
        private void AddChangePrintMsg(ArrayList cubill, string[] res, OrderList ordList, string FontColorVoid)
        {
            if (ordList == null)
            {
                return;
            }

            try
            {
                OrderList.Order ord;
                BaseKitchenMemoObject menuObject;
                int no = 0;
                for (no = 0; no < ordList.Orders.Length; no++)
                {
                    ord = ordList.Orders[no];
                    menuObject = ord.GetMenuItem;
                    // For example, with res[3] "2" and res[4] "0", the loop stops at the first
                    // non-sub item whose SNO is "2" and LNO is "0", whether or not it is edited.
                    if (menuObject.SNO.Equals(res[3]) && menuObject.LNO.Equals(res[4]) && !(menuObject is SubMenuItem))
                    {
                        if (menuObject.IsEdit)
                        {
                            // FontColorVoid is used as the directive name, so the ",1" line
                            // switches that style on and the matching ",0" line below switches it
                            // off around the notice.
                            cubill.Add("PRTF(" + FontColorVoid + ",1)");
                            cubill.Add("PRTF(FONT,1)");
                            cubill.Add(clsConfig.getmsg("2194"));
                            cubill.Add("PRTF(FONT,0)");
                            cubill.Add("PRTF(" + FontColorVoid + ",0)");
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                clsUtil.writeerrlog("Kitchen Memo print Change Insert Error : " + ex.ToString() + Environment.NewLine + " AddChangePrintMsg ");
            }   
        }

        /// <summary>
        /// Sends every job in _sl to its printer, one key at a time. Each key is a bas_pt and each
        /// value must be an ArrayList of lines. Returns -1 as soon as creating or writing to a
        /// printer throws, leaving the remaining keys unprinted. Otherwise it returns 0, even when
        /// PrintData reported a negative result for some key. _strLanguage is not read; the
        /// printers get clsConfig.CFLang.
        /// </summary>
        private int PrintoutInternal(SortedList _sl, string _strLanguage)
        {
            // Position 3 of CF122 becomes the second PrintData argument for every printer in this
            // call.
            int csport = Convert.ToInt32(clsConfig.codevals("CF122", 3));
            // When prtTF is "T" and csport is 0, csport is forced to 1 for this call only, because
            // prtTF is cleared before any printing.
            if (prtTF == "T" && csport == 0)
            {
                prtTF = "";
                csport = 1;
            }

            var _slport = new SortedList();
            var _slposrname = new SortedList();

            // Both maps are keyed by bas_pt. A duplicate bas_pt among the rows makes
            // SortedList.Add throw here, outside the try, so the exception reaches the caller.
            System.Data.DataRow[] dr = clsConfig.getPorts();

            foreach (System.Data.DataRow row in dr)
            {
                _slport.Add(row["bas_pt"].ToString(), row["port"].ToString());
                _slposrname.Add(row["bas_pt"].ToString(), row["posmodel"].ToString());

            }

            string port, posModel;
            string posprtconfig;
            int iBaudRate;
            System.IO.Ports.Parity parity;
            int iDataBits;
            System.IO.Ports.Handshake Handshake;
            foreach (String a in _sl.Keys)
            {
                // A key with no port row gets an empty port. That port falls through to the
                // WinRawPrinter branch below and is also logged as blank.
                port = _slport[a] == null ? "" : _slport[a].ToString();
                posModel = _slposrname[a] == null ? "" : _slposrname[a].ToString();
                posprtconfig = clsConfig.GetPOSPRTCONFIG(a);

                // The defaults are reset for every key so that a printer without its own settings
                // does not inherit the previous printer's values.
                iBaudRate = 9600;
                parity = Parity.None;
                iDataBits = 8;
                Handshake = Handshake.None;

                if (posprtconfig != "")
                {
                    // The settings are comma-separated: 0 baud rate, 1 parity, 2 data bits, 4
                    // handshake; field 3 is not read. For example, "19200,Even,7,One,XOnXOff"
                    // gives 19200, Even, 7 and XOnXOff. Fewer than five fields, or a non-numeric
                    // rate, throws outside the try.
                    string[] com1 = posprtconfig.Split(',');
                    iBaudRate = Convert.ToInt32(com1[0]);

                    #region COM1_Parity
                    // An unrecognised parity text leaves the default Parity.None.
                    switch (com1[1])
                    {
                        case "None":
                            parity = Parity.None;
                            break;
                        case "Even":
                            parity = Parity.Even;
                            break;
                        case "Mark":
                            parity = Parity.Mark;
                            break;
                        case "Odd":
                            parity = Parity.Odd;
                            break;
                        case "Space":
                            parity = Parity.Space;
                            break;
                    }
                    #endregion

                    iDataBits = Convert.ToInt32(com1[2]);

                    #region COM1_Handshake
                    // An unrecognised handshake text leaves Handshake.None.
                    switch (com1[4])
                    {
                        case "None":
                            Handshake = Handshake.None;
                            break;
                        case "RequestToSend":
                            Handshake = Handshake.RequestToSend;
                            break;
                        case "RequestToSendXOnXOff":
                            Handshake = Handshake.RequestToSendXOnXOff;
                            break;
                        case "XOnXOff":
                            Handshake = Handshake.XOnXOff;
                            break;
                    }
                    #endregion
                }

                ArrayList al = (ArrayList) _sl[a];
                Console.WriteLine(a);

                POSPrinter po = null;

                clsPOSPrint.PRINTTYPE prttype;
                // Only the exact model text "MD210" selects MD210; any other model, including an
                // empty one, prints as MD200.
                if (posModel != null && posModel == "MD210")
                {
                    prttype = clsPOSPrint.PRINTTYPE.MD210;
                }
                else
                {
                    prttype = clsPOSPrint.PRINTTYPE.MD200;
                }


                try
                {
                    // The port text selects the transport: an "LPT" prefix opens a parallel
                    // printer and a "COM" prefix opens a serial one with the settings above.
                    // Anything else, including an empty port, is treated as a Windows printer
                    // name.
                    if (port.StartsWith("LPT"))
                    {
                        po = new LPTPOSPrinter(port.Trim(), prttype, clsConfig.CFLang);
                    }
                    else if (port.StartsWith("COM"))
                    {
                        po = new SerialPOSPrinter(port.Trim(), iBaudRate, iDataBits, parity, Handshake, prttype, clsConfig.CFLang);
                    }
                    else
                    {
                        po = new WinRawPrinter(port.Trim(), prttype, clsConfig.CFLang);
                    }

                    // A negative result is logged as a print error, and -4 additionally as a
                    // timeout. Printing then continues with the next key.
                    var dwwrite = po.PrintData(al, csport);

                    if (dwwrite < 0)
                    {
                        clsUtil.writeerrlog(port + " Print Error");
                        if (dwwrite == -4)
                            clsUtil.writeerrlog(port + " Target Device Timed Out.. ");
                    }

                    if (String.IsNullOrEmpty(port))
                    {
                        clsUtil.writeerrlog(a + "\tPORT is Blank");
                    }
                }
                catch (Exception ex)
                {
                    // The exception returns at once, but the finally block still runs, so a serial
                    // printer already opened is disposed.
                    Console.WriteLine(ex.Message);
                    return -1;
                }
                finally
                {
                    if (po != null)
                    {
                        // Only serial printers are disposed here; LPT and raw printer objects are
                        // left to the garbage collector.
                        if (po is SerialPOSPrinter)
                            ((SerialPOSPrinter) po).Dispose();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Appends the memo header to _orgbill: store name, optional reprint and "Order Changed"
        /// banners, guest, rush banner, table and check number, and customer name. _checkno must be
        /// the sale date and check number joined together, because both queries compare it with
        /// SALEDATE + CHECK_NO. When the header line is printed, it must also be at least 13
        /// characters long, since characters 8 to 12 are cut out.
        /// </summary>
        private void InsertHeader(string _name, string _tablename, string _checkno, ArrayList _orgbill, bool Rush, bool isReprint, bool isUpdate)
        {
            DataTable _ds = null;
            // 고객정보
            if (clsConfig.codevals("CF122", 11) == "1")
            {
                StringBuilder sbCustomer = new StringBuilder();
                sbCustomer.AppendLine("SELECT CUSTOMER_CODE");
                sbCustomer.AppendLine("     , ISNULL(LASTNAME, '') AS LASTNAME");
                sbCustomer.AppendLine("     , ISNULL(MIDDLEINITIAL, '') AS MIDDLEINITIAL");
                sbCustomer.AppendLine("     , ISNULL(FIRSTNAME, '') AS FIRSTNAME");
                sbCustomer.AppendLine("     , ISNULL(PHONE, '') AS PHONE");
                sbCustomer.AppendLine("     , ISNULL(MOBILE, '') AS MOBILE");
                sbCustomer.AppendLine("     , ISNULL(CUSTOMER_CARD, '') AS CUSTOMER_CARD");
                sbCustomer.AppendLine("FROM CUSTOMER");
                sbCustomer.AppendLine("WHERE CUSTOMER_CODE = (");
                // A blank customer code is turned into NULL so that it matches no CUSTOMER row and
                // the name block is skipped.
                sbCustomer.AppendLine("\t\t\t\t\t\tSELECT CASE WHEN RTRIM(CUSTOMER_CODE) = '' THEN NULL ELSE CUSTOMER_CODE END AS CUSTOMER_CODE");
                sbCustomer.AppendLine("\t\t\t\t\t\tFROM ORDER_H");
                sbCustomer.AppendLine("\t\t\t\t\t\tWHERE SALEDATE + CHECK_NO = '" + EscapeSql(_checkno) + "'");
                sbCustomer.AppendLine("\t\t\t\t\t\t)");
                _ds = new DataTable();
                // A failed query and an empty result both leave _ds null, which suppresses the
                // customer block further down.
                if (clsDBProcess.DBSelect(sbCustomer.ToString(), _ds, true, true)  != 0)
                {
                    _ds = null;
                }
                else if(_ds.Rows.Count == 0)
                {
                    _ds = null;
                }
            }

            // 테이블 주문자
            DataTable _serverInfo = null;
            // The guest line needs flag 12 of CF122 and a matching ORDER_H row. The PERSON column
            // is printed as "Guest :".
            if (clsConfig.codevals("CF122", 12) == "1")
            {
                _serverInfo = new DataTable();
                if (clsDBProcess.DBSelect(string.Format("SELECT PERSON, BUSI_TYPE FROM ORDER_H WHERE SALEDATE + CHECK_NO = '{0}'", EscapeSql(_checkno)), _serverInfo, true, true) != 0)
                {
                    _serverInfo = null;
                }
                else if (_serverInfo.Rows.Count == 0)
                {
                    _serverInfo = null;
                }
            }

            // The heavy style used for the banners is REVR unless flag 7 of CF122 is "1", in which
            // case it is COLOR.
            string POPFontHeavy = "REVR";
            if (!string.IsNullOrEmpty(clsConfig.codevals("CF122", 7)) && clsConfig.codevals("CF122", 7) == "1")
            {
                POPFontHeavy = "COLOR";
            }
            string POPFontHeavy2 = "COLOR";

            // Every job built in this file starts with "PRTF(@)".
            _orgbill.Add("PRTF(@)");
            // When flag 1 of CF122 is "1", image 0 is printed centred above the header.
            if (clsConfig.codevals("CF122", 1) == "1")
            {
                _orgbill.Add("PRTF(ALIGN,C)");
                _orgbill.Add("PRTF(IMAGE, 0)");
            }

            _orgbill.Add("");
            _orgbill.Add("");
            _orgbill.Add("PRTF(ALIGN,C)");
            _orgbill.Add("");
            _orgbill.Add("PRTF(FONT,2)");
            _orgbill.Add(_name);
            if (isReprint)
            {
                // Each banner switches only its heavy style off. Font 1 stays in effect until the
                // FONT,0 line after both banners.
                _orgbill.Add("PRTF(" + POPFontHeavy + ",1)");
                _orgbill.Add("PRTF(FONT,1)");
                string strrePrint = clsConfig.getmsg("5309");
                _orgbill.Add(strrePrint);
                _orgbill.Add("PRTF(" + POPFontHeavy + ",0)");
            }
            if (isUpdate)
            {
                _orgbill.Add("PRTF(" + POPFontHeavy + ",1)");
                _orgbill.Add("PRTF(FONT,1)");
                _orgbill.Add("Order Changed");
                _orgbill.Add("PRTF(" + POPFontHeavy + ",0)");
            }
            _orgbill.Add("PRTF(ALIGN,L)");
            _orgbill.Add("PRTF(FONT,0)");

            // 주문자사인 삽입
            if (_serverInfo != null && clsConfig.codevals("CF122", 12) == "1")
            {
                _orgbill.Add(line);
                _orgbill.Add("PRTF(FONT,2)");
                _orgbill.Add("PRTF(ALIGN,R)");
                _orgbill.Add("Guest : " + _serverInfo.Rows[0]["PERSON"].ToString());
                _orgbill.Add("PRTF(FONT,0)");
                _orgbill.Add("PRTF(ALIGN,L)");
            }

            if (Rush)
            {
                _orgbill.Add("");
                _orgbill.Add("PRTF(ALIGN,C)");
                _orgbill.Add("PRTF(FONT,1)");
                _orgbill.Add("PRTF(" + POPFontHeavy + ",1)");
                _orgbill.Add("RUSH  ORDER");
                _orgbill.Add("PRTF(FONT,0)");
                _orgbill.Add("PRTF(" + POPFontHeavy + ",0)");
                _orgbill.Add("PRTF(ALIGN,L)");
            }

            // The table and check line goes in the header when flag 14 of CF122 is "0". InsertTail
            // prints it when the flag is "1", and any other value prints it in neither place.
            if (clsConfig.codevals("CF122", 14) == "0")
            {
                _orgbill.Add(line);
                _orgbill.Add("PRTF(FONT,2)");

                _orgbill.Add("PRTF(" + POPFontHeavy2 + ",1)");
                _orgbill.Add("PRTF(FONT,5)");

                // Substring(8, 5) takes the five characters after the first eight. For example,
                // "AAAAAAAA00012" yields "00012", which is aligned against the table name across a
                // width of 21.
                _orgbill.Add(aligndouble(_tablename, _checkno.Substring(8, 5), 21));
                _orgbill.Add("PRTF(BOLD1,0)");
                _orgbill.Add("PRTF(FONT,1)");
            }

            if (_ds != null)
            {
                DataRow _drcust = _ds.Rows[0];

                _orgbill.Add("PRTF(FONT,0)");
                _orgbill.Add(line);

                _orgbill.Add("PRTF(BOLD1,1)");

                // The name line is printed only when at least one of the three parts is non-blank.
                // Blank middle or last parts add no extra space, so first "F", middle "" and last
                // "L" print as "F L".
                if ((_drcust["FIRSTNAME"].ToString() + _drcust["MIDDLEINITIAL"].ToString() + _drcust["LASTNAME"].ToString()).Trim() != "")
                {
                    string _custinfo = string.Empty;

                    _custinfo += _drcust["FIRSTNAME"].ToString().Trim();
                    _custinfo += _drcust["MIDDLEINITIAL"].ToString().Trim() == "" ? string.Empty : " " + _drcust["MIDDLEINITIAL"].ToString().Trim();
                    _custinfo += _drcust["LASTNAME"].ToString().Trim() == "" ? string.Empty : " " + _drcust["LASTNAME"].ToString().Trim();

                    _orgbill.Add(aligndouble("CUST. NAME : ", _custinfo, PRTMAXWITH));
                }
            }

			// These directives run whichever header blocks were printed, so the job always leaves
			// the header in font 0 with COLOR off.
			_orgbill.Add("PRTF(FONT,0)");
			_orgbill.Add("PRTF(" + POPFontHeavy2 + ",0)");
			_orgbill.Add(line);

        }
        /// <summary>
        /// Appends the memo footer: time and server name, the optional table and check line, the
        /// pager number, then a feed and a full cut that end the job. Unlike InsertHeader, the sale
        /// date and check number arrive separately here.
        /// </summary>
        private void InsertTail(ArrayList _orgbill, string custinfo, string _tablename, string _saledate, string _checkno)
        {
            StringBuilder sbquery = new StringBuilder();
            sbquery.AppendLine("SELECT SERVER_EMPCODE FROM ORDER_H ");
            sbquery.AppendLine(string.Format("WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", EscapeSql(_saledate), EscapeSql(_checkno)));
            // The server's employee code is read from ORDER_H, and clsUtil.getempname turns it
            // into the name printed beside the current time.
            string STREMPCODE = clsDBProcess.DBSelect(sbquery.ToString(), true);

            _orgbill.Add(line);
            _orgbill.Add(aligndouble(DateTime.Now.ToString(), clsUtil.getempname(STREMPCODE), PRTMAXWITH));

            if (clsConfig.codevals("CF122", 14) == "1")
            {
                _orgbill.Add(line);
                _orgbill.Add("PRTF(FONT,2)");
                _orgbill.Add("PRTF(COLOR,1)");
                // The sale date and check number are joined before Substring(8, 5), so the check
                // number must supply at least the five characters after an eight-character date;
                // the width here is 20.
                _orgbill.Add(aligndouble(_tablename, (_saledate + _checkno).Substring(8, 5), 20));
            }

            // The pager line appears only when the table info in m_tinfo carries a pager number.
            if (m_tinfo.TablePagerNo != null)
            {
                _orgbill.Add("");
                _orgbill.Add("PRTF(ALIGN,C)");
                _orgbill.Add("PRTF(FONT,1)");
                _orgbill.Add("PRTF(BOLD1,0)");
                _orgbill.Add(m_tinfo.TablePagerLabel + " : " + m_tinfo.TablePagerNo);
                _orgbill.Add("PRTF(FONT,0)");
                _orgbill.Add("");
            }

            _orgbill.Add("PRTF(LINEFEED,6)");
            _orgbill.Add("PRTF(CUT,F)");
        }

        /// <summary>
        /// Shows two lines on the customer display of unit C00. Each line is padded with spaces or
        /// cut to the display width, and both are sent as a single entry. If no port is configured
        /// for C00, nothing happens. A null line throws at the length check.
        /// </summary>
        public void WriteCDP(string _line1, string _line2)
        {
            ArrayList al1 = new ArrayList();

            // Width comes from the display model: MD300 and MD306 give 20 and MD305 gives 16. Any
            // other model keeps width 0, which cuts both lines to empty strings.
            string posmodel = clsDBProcess.DBSelect("select POSMODEL from posunit where unittype='C00' and pos_id = '" + clsUtil.getposid() + "'", true);
            int maxwith = 0;
            clsPOSPrint.PRINTTYPE prttype = clsPOSPrint.PRINTTYPE.MD300;
            if (posmodel == "MD300")
            {
                maxwith = 20;
            }
            else if (posmodel == "MD305")
            {
                maxwith = 16;
            }
            else if (posmodel == "MD306")
            {
                maxwith = 20;
                prttype = clsPOSPrint.PRINTTYPE.MD306;
            }


            string strport = clsConfig.GetPORTPROP("C00");
            string portattr = clsConfig.GetPORT("C00");
            if (string.IsNullOrEmpty(portattr))
            {
                return;
            }
            int iBaudRate = 9600;
            System.IO.Ports.Parity parity = Parity.None;
            int iDataBits = 8;
            System.IO.Ports.Handshake Handshake = Handshake.None;

            // The C00 port properties use the same comma-separated layout as the printer settings
            // in PrintoutInternal.
            if (strport != "")
            {
                string[] com1 = strport.Split(',');
                iBaudRate = Convert.ToInt32(com1[0]);

                #region COM1_Parity
                switch (com1[1])
                {
                    case "None":
                        parity = Parity.None;
                        break;
                    case "Even":
                        parity = Parity.Even;
                        break;
                    case "Mark":
                        parity = Parity.Mark;
                        break;
                    case "Odd":
                        parity = Parity.Odd;
                        break;
                    case "Space":
                        parity = Parity.Space;
                        break;
                }
                #endregion

                iDataBits = Convert.ToInt32(com1[2]);

                #region COM1_Handshake
                switch (com1[4])
                {
                    case "None":
                        Handshake = Handshake.None;
                        break;
                    case "RequestToSend":
                        Handshake = Handshake.RequestToSend;
                        break;
                    case "RequestToSendXOnXOff":
                        Handshake = Handshake.RequestToSendXOnXOff;
                        break;
                    case "XOnXOff":
                        Handshake = Handshake.XOnXOff;
                        break;
                }
                #endregion
            }

            // wcdpout is created on the first call and reused by later calls. If creation throws,
            // the error is logged, wcdpout stays null, this call writes nothing and the next call
            // tries again.
            if (wcdpout == null)
            {
                try
                {
                    //타 출력 방식과 달리 열고 끈다는 로직이 없이 기본 객체를gka 만들어 두고
                    //바로 출력한다Ots dispose 가 없음

                    wcdpout = new PrintXP.POSPrinter.SerialPOSPrinter(portattr, iBaudRate, iDataBits, parity, Handshake, prttype, clsConfig.CFLang);
                }
                catch (Exception ex)
                {
                    clsUtil.L4NLogger.AppendLog("CDP Error", Log4NetLogger.LogType.Error, ex);
                }
            }

            al1.Add("PRTF(@)");
            // For example, with width 20, "HELLO" gets 15 trailing spaces, and a 25-character line
            // is cut to its first 20 characters.
            if (_line1.Length < maxwith)
            {
                string spc2 = "";
                for (int i = maxwith; i > _line1.Length; i--)
                {
                    spc2 += " ";
                }
                _line1 += spc2;
            }
            else
            {
                _line1 = _line1.Substring(0, maxwith);
            }

            if (_line2.Length < maxwith)
            {
                string spc2 = "";
                for (int i = maxwith; i > _line2.Length; i--)
                {
                    spc2 += " ";
                }
                _line2 += spc2;
            }
            else
            {
                _line2 = _line2.Substring(0, maxwith);
            }

            // The two lines are joined into one entry, so the display receives exactly twice the
            // width, for example 40 characters on an MD300.
            al1.Add(_line1 + _line2);

            if (wcdpout != null)
            {
                wcdpout.PrintData(al1, 1);
            }
        }

        /// <summary>
        /// Writes the two welcome lines configured for unit C00 to the customer display.
        /// </summary>
        public void WriteCDPWelcome()
        {
            string _line1 = clsConfig.GetValue("C00", 1);
            string _line2 = clsConfig.GetValue("C00", 2);

            WriteCDP(_line1, _line2);
        }

        /// <summary>
        /// Restores the welcome text 10 seconds after the call. Each call starts a new timer, so
        /// several calls in a row each rewrite the welcome text once.
        /// </summary>
        public void ClearCDPWait()
        {

            System.Timers.Timer t = new System.Timers.Timer(10000); // 10초
            t.Elapsed += new System.Timers.ElapsedEventHandler(tmr_Elapsed);
            t.Enabled = true;

        }

        /// <summary>
        /// Runs on a thread-pool thread. The timer is disabled after the first tick, so the welcome
        /// text is written only once per timer.
        /// </summary>
        void tmr_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            System.Timers.Timer t = (System.Timers.Timer)sender;

            WriteCDPWelcome();

            t.Enabled = false;
        }

        /// <summary>
        /// Lists this terminal's kitchen (K__), B00 and R00 units on COM ports and shows message
        /// 5218/5217 for each one whose CheckPort result is non-zero. B00 and R00 are labelled with
        /// messages 1444 and 1443; other units use their name column. The message text has "{0}"
        /// replaced by that label.
        /// </summary>
        public void CheckPorts()
        {
            DataTable _dt = new DataTable();
            clsDBProcess.DBSelect("select unittype,port,name from posunit " + Environment.NewLine
                + "where pos_id = '" + clsUtil.getposid() + "' and (unittype like 'K__' or unittype in ('B00','R00'))" + Environment.NewLine
                    + "and port like 'COM%'", _dt, true, true);
            if (_dt.Rows.Count > 0)
            {
                foreach (DataRow dr in _dt.Rows)
                {
                    if (CheckPort(dr[1].ToString()) != 0)
                    {
                        string _name = "";
                        string _msg = "";
                        if (dr[0].ToString() == "B00")
                        {
                            _name = clsConfig.getmsg("1444");
                        }
                        else if (dr[0].ToString() == "R00")
                        {
                            _name = clsConfig.getmsg("1443");
                        }
                        else
                        {
                            _name = dr[2].ToString();
                        }
                        _msg = clsConfig.getmsg("5217");
                        _msg = _msg.Replace("{0}", _name);
                        using (F_BAS_MESSAGE _fmsg = new F_BAS_MESSAGE(clsConfig.getmsg("5218"), _msg))
                        {
                            _fmsg.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                            _fmsg.ShowDialog();
                        }
                    }
                }
            }
            _dt.Dispose();
        }

        private int CheckPort(string _port)
        {
            new System.IO.Ports.SerialPort(_port);
            return 0;
        }

        /// <summary>
        /// Queues a shallow copy of the job in m_prtal instead of printing; a null job is ignored.
        /// </summary>
        public void Printout(ArrayList _al)
        {


            if (_al != null)
            {
                m_prtal.Add(_al.Clone());
            }
        }

        /// <summary>
        /// SortedList.Clone copies only the map. The line lists inside are shared, so later changes
        /// to them also show in the queued job.
        /// </summary>
        public void Printout(SortedList _sl)
        {
            if (_sl != null)
            {
                m_prtal.Add(_sl.Clone());
            }
        }

        /// <summary>무조건 출력</summary>
        private void ImmediatePrintout(ArrayList _al)
        {
            if (_al != null)
            { PrintoutInternal(_al, clsConfig.CFLang); }

        }

        /// <summary>
        /// Prints the kitchen jobs at once and bypasses m_prtal. The result code from
        /// PrintoutInternal is discarded, so failures appear only in the logs.
        /// </summary>
        public void kitchenPrintout(SortedList _sl)
        {
            if (_sl != null)
            { PrintoutInternal(_sl, clsConfig.CFLang); }

        }

        /// <summary>
        /// Writes each visible line of a kitchen job to the info log, skipping PRTF directives.
        /// Nothing is logged for an empty job or an empty port. Every entry must be a string, or
        /// the foreach cast throws.
        /// </summary>
        private void KitchenLog(ArrayList _al, string _strport)
        {
            if (_al.Count > 0 && !string.IsNullOrEmpty(_strport))
            {
                clsUtil.writeinfolog("[KITCHEN]\t-----PORT : " + _strport);
                foreach (string _str in _al)
                {
                    if (!_str.StartsWith("PRTF("))
                    {
                        clsUtil.writeinfolog("[KITCHEN]\t" + _str);
                    }
                }
                clsUtil.writeinfolog("[KITCHEN]\t----------------");
            }
        }


        /// <summary>
        /// Shows two title and value pairs on the customer display without blocking the caller. A
        /// background thread looks up the width again, aligns each pair across it with aligndouble,
        /// then calls the two-line WriteCDP, which pads or cuts the result once more. Being a
        /// background thread, it does not keep the process alive.
        /// </summary>
        public void WriteCDP(string title1, string value1, string title2, string value2)
        {

            new Thread(() =>
                {
                    string posmodel = clsDBProcess.DBSelect("select POSMODEL from posunit where unittype='C00' and pos_id = '" + clsUtil.getposid() + "'", true);
                    int maxwidth = 0;
                    if (posmodel == "MD300")
                    {
                        maxwidth = 20;
                    }
                    else if (posmodel == "MD305")
                    {
                        maxwidth = 16;
                    }
                    else if (posmodel == "MD306")
                    {
                        maxwidth = 20;
                    }

                    string _line1 = aligndouble(title1, value1, maxwidth);

                    string _line2 = aligndouble(title2, value2, maxwidth);

                    WriteCDP(_line1,_line2);
                   

                }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Builds a TABLE MOVE slip (bmove true) or TABLE JOIN slip naming both tables, the time
        /// and the processing employee. The slip is stored in sltab under the bas_pt of _curow.
        /// SortedList.Add throws if sltab already holds a slip for that key.
        /// </summary>
        public void MakeMoveTabBill(string _srctabname, string _tgttabname, bool bmove, ref SortedList sltab, DataRow _curow)
        {

            // 송출테이블과 수령테이블을 SORTEDLIST 로 받아서 insert
            ArrayList al = new ArrayList();

            al.Add("PRTF(@)");
            al.Add("PRTF(ALIGN,C)");
            al.Add("PRTF(BOLD1,1)");
            al.Add("PRTF(FONT,2)");
            if (bmove)
            {
                al.Add("TABLE MOVE");
            }
            else
            {
                al.Add("TABLE JOIN");
            }
            al.Add("PRTF(BOLD1,0)");
            al.Add("PRTF(ALIGN,L)");
            al.Add("PRTF(FONT,0)");
            al.Add("DATE:" + DateTime.Now.ToString());
            al.Add(line);
            al.Add("PRTF(BOLD1,1)");
            al.Add("PRTF(FONT,2)");
            al.Add("SOURCE TABLE : " + _srctabname);
            al.Add("TARGET TABLE : " + _tgttabname);

            al.Add("PRTF(FONT,0)");
            al.Add("PRTF(BOLD1,0)");
            al.Add(line);
            al.Add("Process By : " + clsUtil.getempno());
            al.Add("PRTF(LINEFEED,5)");
            al.Add("PRTF(CUT,F)");

            sltab.Add(_curow["bas_pt"].ToString(), al);

        }


        /// <summary>
        /// Builds kitchen jobs for this terminal's held lines whose hold time has passed, then
        /// releases those holds. Returns an empty list when either query fails.
        /// </summary>
        private SortedList MakeHoldKitchenBill()
        {
            SortedList sltab = new SortedList();

            SortedList _slport = new SortedList();
            SortedList _slcwidth = new SortedList();
            SortedList _slposrname = new SortedList();


            ArrayList _al = new ArrayList();


            // Kitchen jobs read their PrintData mode from position 6 of CF122, while
            // PrintoutInternal reads position 3.
            int csport = Convert.ToInt32(clsConfig.codevals("CF122", 6));
            if (clsDBProcess.DBSelect("select bas_pt,port,name,posmodel from posunit " + Environment.NewLine
                                                + "where pos_id = '" + clsUtil.getposid() + "'" + Environment.NewLine
                                                + "and (unittype like 'K__') ", _al, true) == 0)
            {
                foreach (string[] row in _al)
                {
                    // The second map receives the name column and the third receives posmodel;
                    // MakeKitchenContent receives them in that order.
                    _slport.Add(row[0], row[1]);
                    _slposrname.Add(row[0], row[2]);
                    _slcwidth.Add(row[0], row[3]);
                }
                 
                _al.Clear();

                StringBuilder sbKitchen = new StringBuilder();
                // A quantity of 0.5 on an item not sold by weight prints as 1, with the text of
                // message 1224 in brackets added to the name and any sub name. For example, 0.5 of
                // "X" prints as qty 1, "X (…)".
                sbKitchen.AppendLine("SELECT PORT, CASE WHEN QTY = 0.5 AND WEIGHTCHK <> '1' THEN 1 ELSE QTY END AS QTY ");
                sbKitchen.AppendLine(", CASE WHEN QTY = 0.5 AND WEIGHTCHK <> '1' THEN NAME + @half ELSE NAME END AS NAME ");
                sbKitchen.AppendLine(", SNO, LNO, MEMO, TNO, WEIGHTCHK, SUB_PORT ");
                sbKitchen.AppendLine(", CASE WHEN QTY = 0.5 AND WEIGHTCHK <> '1' AND SUB_NAME IS NOT NULL AND SUB_NAME <> '' THEN SUB_NAME + @half ELSE SUB_NAME END AS SUB_NAME ");
                sbKitchen.AppendLine(", SALEDATE, CHECK_NO, TABNAME ");
                sbKitchen.AppendLine("FROM dbo.F_HOLDKITCHEN(@posid) ");
                sbKitchen.AppendLine("ORDER BY PORT,SNO,LNO, MEMO,TNO ");
                sbKitchen.AppendLine("");
                // The SELECT comes first in the batch, so it reads the held lines before the
                // UPDATE statements clear their HOLDTIME.
                sbKitchen.AppendLine("UPDATE ORDER_D SET HOLDTIME=NULL ");
                sbKitchen.AppendLine("WHERE SALEDATE + CHECK_NO + CONVERT(VARCHAR(5),SNO) IN(SELECT ");
                sbKitchen.AppendLine("                                                        OD.SALEDATE+OD.CHECK_NO+CONVERT(VARCHAR(5),OD.SNO) FROM ORDER_D OD ");
                sbKitchen.AppendLine("                                                        JOIN ITEM_PRINT IP ON OD.ITEM_SUBMENU = IP.ITEM_CODE");
                sbKitchen.AppendLine("                                                        JOIN ITEM ON ITEM.ITEM_CODE = IP.ITEM_CODE");
                sbKitchen.AppendLine("                                                        WHERE LNO='0' AND OD.POS_ID = @posid AND OD.HOLDTIME IS NOT NULL");
                sbKitchen.AppendLine("                                                        AND OD.HOLDTIME < GETDATE())");
                sbKitchen.AppendLine("");
                // This statement clears every expired HOLDTIME of this terminal's lines in
                // ORDER_D.
                sbKitchen.AppendLine("UPDATE ORDER_D SET HOLDTIME = NULL WHERE ORDER_D.HOLDTIME < GETDATE() AND ORDER_D.POS_ID = @posid");
                
                SqlCommand cmd = new SqlCommand();
                cmd.Parameters.AddWithValue("@posid", SqlDbType.Char).Value = clsUtil.getposid();
                cmd.Parameters.AddWithValue("@half", SqlDbType.NVarChar).Value = " (" + clsConfig.getmsg("1224") + ")";
                cmd.CommandText = sbKitchen.ToString();

                // On success the rows, unit maps and mode are formatted by MakeKitchenContent,
                // whose result replaces sltab.
                if (clsDBProcess.DBSelect(cmd, _al) == 0)
                {
                    return MakeKitchenContent(_al, _slport, _slposrname, _slcwidth, sltab, csport, false);
                }
            }
            return sltab;
        }

        /// <summary>
        /// Rebuilds kitchen jobs for one check, limited to the line numbers in al_sno. Unlike the
        /// other builders, it throws DataProcessException when the order query fails.
        /// </summary>
        public SortedList PrintKitchenNow_Reprint(string strsaledate, string strcheck_no, ArrayList al_sno, bool ishold, bool Rush)
        {
            SortedList sltab = new SortedList();

            SortedList _slport = new SortedList();
            SortedList _slcwidth = new SortedList();
            SortedList _slposrname = new SortedList();


            ArrayList _al = new ArrayList();

            int csport = Convert.ToInt32(clsConfig.codevals("CF122", 6));

            //KITCHEN의 타이틀 바꾸기만 하면댐
            string skitchentitle = clsDBProcess.DBSelect("select (case when BUSI_TYPE = 'E' then 'EAT IN'" + Environment.NewLine
                          + "\t\twhen BUSI_TYPE = 'R' then 'DELIVERY'" + Environment.NewLine
                          + "\t\telse dbo.F_GETTABLENAME(tab_code) end)" + Environment.NewLine
                          + ", CUSTOMERPHONE from order_h " + Environment.NewLine
                          + "where saledate = '" + EscapeSql(strsaledate) + "' and check_no = '" + EscapeSql(strcheck_no) + "'", true);
            string _classtitle = clsDBProcess.DBSelect("select CUSTOMERPHONE from order_h " + Environment.NewLine
                         + "where saledate = '" + EscapeSql(strsaledate) + "' and check_no = '" + EscapeSql(strcheck_no) + "'", true);

            clsDBProcess.DBSelect("select bas_pt,port,name,posmodel from posunit " + Environment.NewLine
                                   + "where pos_id = '" + clsUtil.getposid() + "'" + Environment.NewLine
                                   + "and (unittype like 'K__') ", _al, true);


            foreach (string[] row in _al)
            {
                _slport.Add(row[0], row[1]);
                _slposrname.Add(row[0], row[2]);
                _slcwidth.Add(row[0], row[3]);
            }

            SqlCommand cmd = new SqlCommand();
            // The POS_ID stored on the order lines is passed to GetKitchenQuery, so the query uses
            // the terminal that took the order.
            string strposid = clsDBProcess.DBSelect(string.Format("SELECT POS_ID FROM ORDER_D WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", EscapeSql(strsaledate), EscapeSql(strcheck_no)), true);

            GetKitchenQuery(cmd, strsaledate, strcheck_no, false, strposid);

            if (clsDBProcess.DBSelect(cmd, _al) == 0)
            {
                ArrayList newal = new ArrayList();
                foreach (string[] row in _al)
                {
                    // Column 3 holds the line number. ArrayList.Contains compares by Equals, so
                    // al_sno must hold strings for any row to match; blank line numbers are always
                    // dropped.
                    if (!string.IsNullOrWhiteSpace(row[3]) && al_sno.Contains(row[3]))
                    {
                        newal.Add(row);
                    }
                }
                return MakeKitchenContent(newal, _slport, _slposrname, _slcwidth, sltab, csport, skitchentitle, strsaledate, strcheck_no, false, _classtitle, false, null, false);
            }
            else
                throw new DataProcessException("re-print");

        }

        /// <summary>
        /// Builds kitchen jobs for one line number of one check from F_KITCHENNOW, then clears that
        /// line's hold time. ishold is passed to the function as 1 or 0. Returns an empty list if
        /// the query fails.
        /// </summary>
        public SortedList PrintKitchenNow(string strsaledate, string strcheck_no, string sno, bool ishold)
        {
            SortedList sltab = new SortedList();

            SortedList _slport = new SortedList();
            SortedList _slcwidth = new SortedList();
            SortedList _slposrname = new SortedList();


            ArrayList _al = new ArrayList();


            int csport = Convert.ToInt32(clsConfig.codevals("CF122", 6));

            clsDBProcess.DBSelect("select bas_pt,port,name,posmodel from posunit " + Environment.NewLine
                                    + "where pos_id = '" + clsUtil.getposid() + "'" + Environment.NewLine
                                    + "and (unittype like 'K__') ", _al, true);

            foreach (string[] row in _al)
            {
                _slport.Add(row[0], row[1]);
                _slposrname.Add(row[0], row[2]);
                _slcwidth.Add(row[0], row[3]);
            }

            _al.Clear();


            // The columns are listed in the same order as the held-line query, so
            // MakeKitchenContent reads port, qty, name, sno and the rest at the same positions.
            if (clsDBProcess.DBSelect(
                string.Format("select port,qty,name,sno,lno,memo,tno,weightchk,sub_port,sub_name,saledate,check_no,tabname " +
                              "from dbo.F_KITCHENNOW('" + EscapeSql(strsaledate) + "','" + EscapeSql(strcheck_no) + "','" + EscapeSql(sno) + "'," + (ishold ? "1" : "0") + ") " +
                              "order by port,sno,lno,memo, tno" + Environment.NewLine
                              + "update order_d set holdtime=null " + Environment.NewLine
                              + "where saledate = '" + EscapeSql(strsaledate) + "' and check_no = '" + EscapeSql(strcheck_no) + "' and sno = '" + EscapeSql(sno) + "' and holdtime is not null "),
                _al, true) == 0)
            {
                return MakeKitchenContent(_al, _slport, _slposrname, _slcwidth, sltab, csport, false);
            }

            return sltab;
        }

    }
}
