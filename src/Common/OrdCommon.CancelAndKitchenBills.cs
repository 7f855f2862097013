/*
 * Builds printable text for two kinds of slips: a voided card or cash sale receipt, and the
 * kitchen tickets for an order. MakeFirstSaleCancelBill reads the order header, its first item
 * line and one payment row in a single DataSet. It then fills the caller's ArrayList with plain
 * text lines mixed with PRTF(...) printer commands, repeated once per copy. MakeKitchenBill
 * resolves a heading for the order type and loads the kitchen printer units for this POS. It then
 * fills a SqlCommand through GetKitchenQuery and hands the sorted rows to the MakeKitchenContent
 * overloads, which all forward to one fuller overload.
 */
using System;
using System.Collections;
using System.Text;
using ZENMETOR.Util;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Drawing.Printing;
using System.Net;
using POPsAPI.Helper;
using PrintXP;
using System.Reflection.Emit;
using Models;
using PayPlus;
using System.Windows.Forms;
using System.Dynamic;
using static Models.Order;

namespace POPsAPI.Common
{
	public partial class OrdCommon
	{
        /// <summary>
        /// Fills _al with the voided-sale slip for one payment (sale date, check number, payment
        /// sequence sno). The list is cleared first and begins with a "CHECK" marker, so anything
        /// the caller placed in it beforehand is lost.
        /// </summary>
        public void MakeFirstSaleCancelBill(string _saledate, string _checkno, string sno, System.Collections.ArrayList _al)
        {
            _al.Clear();
            _al.Add("CHECK");
            string nAPPTYPE;
            string nAPPAMT;
            string nPAY_TYPE;
            string nIDSTR;
            string nAPPNO;
            string nCARDCOMPANY_ID;
            string nEXPDATE;
            string nCARDHOLDER;
            string nCardCompanyName;
            string r = "";
            // Sign multiplier used only for the AUTHORIZED AMOUNT line, so a stored 12.50 prints
            // as -12.50 on the void slip.
            double s = -1;
            System.Collections.ArrayList x = new System.Collections.ArrayList();
            // Loads numeric format string "110" into r, which is later passed to ToString for
            // every printed amount.
            clsConfig.getformat ("110", ref r);
            // Full line width for aligndouble; lines printed under PRTF(FONT,2) pass ySpace / 2,
            // which is 21.
            int ySpace = 42;
            DataSet z = new DataSet();
            string al = string.Empty;
            // Config CF124 position 7 decides which employee column of ORDER_H is shown as the
            // employee name; any value other than "1" uses REG_EMPCODE.
            if(clsConfig.codevals("CF124", 7) == "1")
            {
                al = "SERVER_EMPCODE";
            }
            else
            {
                al = "REG_EMPCODE";
            }
            // The three queries are added in this order, so after DBSelect table 0 is the header,
            // table 1 the LNO '0' item lines and table 2 the payment rows; the indexes used below
            // depend on this order.
            x.Add(
                " SELECT dbo.F_GETTABLENAME(tab_code) as TNAME, BUSI_TYPE, " + Environment.NewLine +
                "dbo.F_GETEMPNAME(" + al + ") as EMPNAME " + Environment.NewLine +
                "from ORDER_H " + Environment.NewLine +
                "WHERE SALEDATE = '" + SqlText(_saledate) + "' AND CHECK_NO = '" + SqlText(_checkno) + "' "
                );
            // Only REG_DATE of the first row of this result is used, and only when CF120 position
            // 18 is "1".
            x.Add(
                " SELECT OD.QTY, ITEM.NAME1 AS NAME, OD.PRICE, ITEM.WEIGHTCHK, OD.REG_DATE " + Environment.NewLine + 
                "FROM ORDER_D OD JOIN ITEM ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE " + Environment.NewLine +
                "WHERE SALEDATE = '" + SqlText(_saledate) + "' AND CHECK_NO = '" + SqlText(_checkno) + "' AND LNO = '0'"
                );
            // Unlike the first two queries, this one is also filtered by sno, so it targets one
            // payment of the check.
            x.Add(
                " SELECT PAY_TYPE, APPTYPE, APPAMT, IDSTR, APPNO, CARDCOMPANY_NAME, IN_NAME, EXPDATE, COMPANYNO FROM ORDER_AC " + Environment.NewLine +
                "WHERE SALEDATE = '" + SqlText(_saledate) + "' AND CHECK_NO = '" + SqlText(_checkno) + "' AND SNO = '" + SqlText(sno) + "' "
                );
            clsDBProcess.DBSelect(x, z);

            // Reads only the first payment row; if the query returns no row, Rows[0] throws before
            // anything is printed.
            nPAY_TYPE = z.Tables[2].Rows[0]["PAY_TYPE"].ToString();
            nAPPTYPE = z.Tables[2].Rows[0]["APPTYPE"].ToString();
            nAPPAMT = z.Tables[2].Rows[0]["APPAMT"].ToString();
            nIDSTR = z.Tables[2].Rows[0]["IDSTR"].ToString();
            nAPPNO = z.Tables[2].Rows[0]["APPNO"].ToString();
            nEXPDATE = z.Tables[2].Rows[0]["EXPDATE"].ToString();
            nCARDHOLDER = z.Tables[2].Rows[0]["IN_NAME"].ToString();
            nCARDCOMPANY_ID = z.Tables[2].Rows[0]["COMPANYNO"].ToString();
            nCardCompanyName = z.Tables[2].Rows[0]["CARDCOMPANY_NAME"].ToString();
            string wPayName = nPAY_TYPE;             //지불수단명
            wPayName = "";
            // Maps the pay type code case-insensitively to the label printed on the slip; a code
            // not listed leaves wPayName empty, which is then handled like any non-card payment.
            switch (nPAY_TYPE.ToUpper())
            {
                case "PY100":  // Cash
                    wPayName = "CASH";
                    break;
                case "PY101":  // Card
                    wPayName = "CARD";
                    break;
                case "PY102":  // Check
                    wPayName = "CHECK";
                    break;
                case "PY103":  // Gift
                    wPayName = "GIFT";
                    break;
                case "PY104":  // Credit
                    wPayName = "INHOUSE";
                    break;
                case "PY105":  // Point
                    wPayName = "POINT";
                    break;
                case "PY106":  // Coupon
                    wPayName = "COUPON";
                    break;
            }
            // Check Print
            int wCNT = string.IsNullOrEmpty(clsConfig.codevals("CF120", 3)) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3));
            if (wPayName.ToUpper() == "CARD" && !string.IsNullOrEmpty(nIDSTR))
            {
                if (string.IsNullOrEmpty(clsConfig.codevals("CF120", 5))) wCNT = 2;
                else
                {
                    wCNT = Convert.ToInt32(clsConfig.codevals("CF120", 5));
                }
            }

            // Each pass emits one complete slip, starting with PRTF(@) and ending with a cut, so
            // wCNT copies print back to back.
            for (int i = 0; i < wCNT; i++)
            {
                _al.Add("PRTF(@)");
                // print LOGO Lines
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
                // Three CF100 fields share one line, joined with single spaces. The line is
                // printed if any one of them is non-empty, so empty neighbours leave extra spaces.
                if (clsConfig.codevals("CF100", 11).Length > 0 ||
                    clsConfig.codevals("CF100", 12).Length > 0 ||
                    clsConfig.codevals("CF100", 5).Length > 0)
                    _al.Add(clsConfig.codevals("CF100", 11) + " " +
                            clsConfig.codevals("CF100", 12) + " " +
                            clsConfig.codevals("CF100", 5));
                if (clsConfig.codevals("CF100", 6).Length > 0)
                    _al.Add(clsConfig.codevals("CF100", 6));
                _al.Add("");
                _al.Add("PRTF(BOLD1,2)");
                _al.Add("PRTF(FONT,2)");
                _al.Add("Voided");
                _al.Add("PRTF(FONT,0)");
                _al.Add("PRTF(BOLD1,0)");
                _al.Add("");
                _al.Add("PRTF(ALIGN,L)");
                // When CF120 position 19 is not "1", a large centered banner of sale date and
                // check number joined by "-" is printed.
                if (clsConfig.codevals("CF120", 19) != "1")
                {
                    _al.Add("PRTF(BOLD1,2)");
                    _al.Add("PRTF(FONT,2)");
                    _al.Add("PRTF(ALIGN,C)");
                    _al.Add(_saledate + "-" + _checkno);
                    _al.Add("PRTF(FONT,0)");
                    _al.Add("PRTF(BOLD1,0)");
                    _al.Add("PRTF(ALIGN,L)");
                    _al.Add("");
                }
                _al.Add(aligndouble("", "POS ID : " + clsUtil.getposid() , ySpace));
                _al.Add("PRTF(FONT,2)");
                _al.Add("PRTF(BOLD1,1)");
                // BUSI_TYPE "E" and "R" print a fixed label with the POS id. Any other type prints
                // the table name with the employee name.
                if (z.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "E")
                {
                    _al.Add(aligndouble("EAT IN", clsUtil.getposid(), ySpace / 2));
                }
                else if (z.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "R")
                {
                    _al.Add(aligndouble("DELIVERY", clsUtil.getposid(), ySpace / 2));
                }
                else
                {
                    _al.Add(aligndouble(z.Tables[0].Rows[0]["TNAME"].ToString(), z.Tables[0].Rows[0]["EMPNAME"].ToString(), ySpace / 2));
                }
                _al.Add("PRTF(FONT,0)");
                _al.Add("PRTF(BOLD1,0)");
                _al.Add(line);
                // Non-card payments get a single large line with the positive amount. Only card
                // payments reach the detailed block below.
                if (wPayName != "CARD")
                {
                    _al.Add("PRTF(FONT,2)");
                    _al.Add(aligndouble(wPayName, " : ", clsUtil.str2float(nAPPAMT).ToString(r), ySpace / 2));
                    _al.Add("PRTF(FONT,0)");
                }
                else
                {
                    bool isBreadChaseAmt = false;
                    // CF120 position 7 is an amount threshold; when it is positive and the payment
                    // is below it, the signature area is replaced by strSignExempt. Example:
                    // threshold 25 and amount 18.50 gives isBreadChaseAmt true, while amount 30
                    // gives false.
                    if ((string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) == true ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7))) > 0)
                    {
                        if (clsUtil.str2float(nAPPAMT) < (string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) == true ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7))))
                            isBreadChaseAmt = true;
                    }
                    _al.Add("PRTF(FONT,0)");
                    if (!string.IsNullOrEmpty(nIDSTR))
                    {
                        // Only the last four digits from CreditInfo.creditlast4digit are shown,
                        // behind twelve asterisks.
                        _al.Add(aligndouble("Account NO", " : ", "************" + CreditInfo.creditlast4digit(nIDSTR), ySpace));
                    }
                    if (!string.IsNullOrEmpty(nEXPDATE))
                    {
                        // The expiry date itself is never printed; a stored value only causes the
                        // fixed mask to appear.
                        _al.Add(aligndouble("Expiration Date", " : ", "XX/XX", ySpace));
                    }
                    // The card holder name is printed only when CF120 position 17 is "1", and the
                    // same flag controls the name under the signature line.
                    if (!string.IsNullOrEmpty(nCARDHOLDER) && clsConfig.codevals("CF120", 17) == "1")
                    {
                        _al.Add(aligndouble("Card Holder", " : ", nCARDHOLDER, ySpace));
                    }
                    // The card brand line is left out whenever the CF143 position 1 code equals
                    // "VN106", even if a brand name is stored.
                    string cfSeriesCode = ZENMETOR.Util.clsConfig.codevals("CF143", 1);
                    if (!string.IsNullOrEmpty(nCardCompanyName)
                        && cfSeriesCode != "VN106")
                    {
                        _al.Add(aligndouble("Card Brand", " : ", nCardCompanyName, ySpace));
                    }
                    if (!string.IsNullOrEmpty(nAPPNO))
                    {
                        // Keeps only the last 12 characters of a long approval number, so a
                        // 15-character value drops its first 3.
                        string strTroutD = nAPPNO;
                        if (strTroutD.Length > 12)
                            strTroutD = nAPPNO.Substring(nAPPNO.Length - 12, 12);
                        _al.Add(aligndouble("TroutD No", " : ", strTroutD, ySpace));
                    }
                    _al.Add("PRTF(FONT,2)");
                    // With a stored account string the slip shows the negated authorized amount
                    // and either a signature area or the sign-exempt text. Without one it falls to
                    // the plain CARD amount line.
                    if (!string.IsNullOrEmpty(nIDSTR))
                    {
                        // The amount is multiplied by s (-1) here, so a card void prints as a
                        // negative authorization.
                        _al.Add(aligndouble("AUTHORIZED AMOUNT", " : ", (clsUtil.str2float(nAPPAMT) * s).ToString(r), ySpace));
                        // Extra line feed to pass the tail blade to set authorization slip aside
                        _al.Add("");
                        _al.Add("PRTF(LINE,0)");
                        _al.Add("PRTF(FONT,0)");
                        _al.Add("PRTF(ALIGN,C)");
                        if (!isBreadChaseAmt)
                        {
                            _al.Add(strAgreementMsg);
                            _al.Add("PRTF(ALIGN,L)");
                            _al.Add("");
                            _al.Add("");
                            _al.Add("PRTF(FONT,2)");
                            _al.Add("PRTF(LINE,2)");
                            // Signature line printed under FONT,2 with LINE,2 set around it,
                            // followed by 14 spaces left for the signature.
                            _al.Add("SIGN :" + new string(' ', 14));
                            _al.Add("PRTF(LINE,0)");
                            _al.Add("PRTF(FONT,0)");
                            _al.Add("PRTF(ALIGN,C)");
                            if (!string.IsNullOrEmpty(nCARDHOLDER) && clsConfig.codevals("CF120", 17) == "1")
                            {
                                _al.Add(nCARDHOLDER);
                            }
                        }
                        else
                        {
                            _al.Add(strSignExempt);
                        }
                        _al.Add("PRTF(ALIGN,L)");
                        _al.Add("PRTF(FONT,2)");
                    }
                    else
                    {  // Authorization
                        // Card payment without an account string: prints a separator and the
                        // positive amount, with no masked card details or signature area.
                        _al.Add("PRTF(FONT,0)");
                        _al.Add(line);
                        _al.Add("PRTF(FONT,2)");
                        _al.Add(aligndouble("CARD", ":", clsUtil.str2float(nAPPAMT).ToString(r), ySpace / 2));
                    }
                }
                _al.Add("PRTF(FONT,0)");
                _al.Add(line);
                _al.Add("PRTF(BOLD1,0)");

                //order Time
                switch (clsConfig.codevals("CF120", 18))
                {
                    case "":
                    case "0":  //Print Date
                        _al.Add(DateTime.Now.ToString());
                        break;
                    case "1":    //sale Date
                        // Needs at least one ORDER_D row with LNO '0'; otherwise Rows[0] throws
                        // here.
                        _al.Add(z.Tables[1].Rows[0]["REG_DATE"].ToString());
                        break;
                }

                _al.Add("PRTF(ALIGN,C)");
                _al.Add("Merchant Copy");
                _al.Add("PRTF(LINEFEED,6)");
                _al.Add("PRTF(CUT,F)");
            }
            // Releases the DataSet only after all copies are built, since every pass reads from
            // tables 0 and 1.
            z.Dispose();
        }

        /// <summary>
        /// Builds kitchen ticket content for one check and returns it as a SortedList. When the
        /// kitchen query's DBSelect does not return 0, the returned list is empty.
        /// </summary>
        public SortedList MakeKitchenBill(string _saledate, string check_no, bool update, int makeoption, string _ProcessType, string _TakeOutType, bool _rush, Models.KitchenMemo.OrderList ordList, string posID)
        {
            SortedList retsl = new SortedList();
            SortedList basport = new SortedList();
            SortedList basname = new SortedList();
            SortedList basmodel = new SortedList();
            ArrayList al = new ArrayList();
            // The table name from ORDER_H is kept only when no branch below replaces it: for a
            // proc type not tested here, or a Drivethru order whose takeout type is neither "T"
            // nor "E".
            string stTblname = clsDBProcess.DBSelect("select dbo.F_GETTABLENAME(tab_code), CUSTOMERPHONE from order_h " + Environment.NewLine +
                "where saledate = '" + SqlText(_saledate) + "' and check_no = '" + SqlText(check_no) + "'", true);

            // The order counts as a delivery when ORDER_DEL holds any row for the check; this only
            // affects the heading chosen for Pickup orders.
            bool isDelivery = clsDBProcess.DBSelect(
                        string.Format(
                            "SELECT COUNT(*) FROM ORDER_DEL WHERE SALEDATE='{0}' AND CHECK_NO='{1}'",
                            SqlText(_saledate), SqlText(check_no)),
                        true) == "0" ? false : true;

            // The process type and takeout type together decide which message id becomes the
            // ticket heading. Takeout uses getmsg while the other branches use getprintmsg.
            OrderTypeEnum procType = OrderHelper.ToProcType(_ProcessType, _TakeOutType);
            if (procType == OrderTypeEnum.Dinein)
            {
                stTblname = clsConfig.getprintmsg("1137");
            }
            else if (procType == OrderTypeEnum.Takeout)
            {
                stTblname = clsConfig.getmsg("1136");
            }
            else if (procType == OrderTypeEnum.Drivethru)
            {
                if (_TakeOutType == "T")
                {
                    stTblname = clsConfig.getprintmsg("5452");
                }
                else if (_TakeOutType == "E")
                {
                    stTblname = clsConfig.getprintmsg("5451");
                }
            }
            else if (procType == OrderTypeEnum.Delivery)
            {
                stTblname = clsConfig.getprintmsg("5451");
            }
            else if (procType == OrderTypeEnum.Pickup)
            {
                if (isDelivery)
                {
                    stTblname = clsConfig.getprintmsg("6661");
                }
                else
                {
                    stTblname = clsConfig.getprintmsg("6660");
                }
            }
            string custinfo = "";
            // The customer phone is read again on its own and passed on as custinfo.
            custinfo = clsDBProcess.DBSelect("select CUSTOMERPHONE from order_h " + Environment.NewLine +
                "where saledate = '" + SqlText(_saledate) + "' and check_no = '" + SqlText(check_no) + "'", true);

            // Loads this POS's printer units whose unittype is "K" followed by exactly two
            // characters, each row being bas_pt, port, name and posmodel.
            clsDBProcess.DBSelect("select bas_pt,port,name,posmodel from posunit " + Environment.NewLine +
                "where pos_id = '" + clsUtil.getIniPosID() + "'" + Environment.NewLine + "and (unittype like 'K__') ", al, true);

            // The three lists are keyed by bas_pt; SortedList.Add throws if two units share the
            // same bas_pt.
            foreach (string[] row in al)
            {
                basport.Add(row[0].ToString(), row[1].ToString());
                basname.Add(row[0].ToString(), row[2].ToString());
                basmodel.Add(row[0].ToString(), row[3].ToString());
            }
            // The same list is reused to receive the kitchen rows, so it must be emptied of the
            // unit rows first.
            al.Clear();
            SqlCommand command = new SqlCommand();
            // GetKitchenQuery only fills command's text and parameters; the query runs in the
            // DBSelect call below.
            GetKitchenQuery(command, _saledate, check_no, update, posID);
            if (clsDBProcess.DBSelect(command, al) == 0)
            {
                // Passes false as AllCanceled and forwards the rush flag, memo order list and
                // update flag into the fuller MakeKitchenContent overload.
                return MakeKitchenContent(al, basport, basname, basmodel, retsl, makeoption, stTblname, _saledate, check_no, false, custinfo, _rush, ordList, update);
            }
            return retsl;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Fills an empty command with the kitchen query and its five parameters. A command that
        /// already holds these parameter names would get them added twice.
        /// </summary>
        private void GetKitchenQuery(SqlCommand command, string _saledate, string check_no, bool update, string posid)
        {
            // CF122 position 10 = "1" selects the grouped query; any other value uses the plain
            // query in the else branch.
            if (clsConfig.codevals("CF122", 10) == "1")
            {
                StringBuilder query = new StringBuilder();
                query.AppendLine(" SELECT *  ");
                // The first branch keeps rows of items that carry modifiers or combo parts: a
                // PORT/SNO group of more than one row, or any row with LNO or TNO above 0. They
                // are listed one by one with TNO shifted by 1.
                query.AppendLine(" FROM (	/* Modifier exists */");
                // A non-weighted half quantity prints as 1 with the @half suffix added to the
                // name. Example: QTY 0.5 shows as "1 Name (half text)".
                query.AppendLine("         SELECT PORT, CASE WHEN A.QTY = 0.5 AND WEIGHTCHK <> '1' THEN 1 ELSE A.QTY END AS QTY ");
                query.AppendLine(" 		, CASE WHEN A.QTY = 0.5 AND WEIGHTCHK <> '1' THEN NAME + @half ELSE NAME END AS NAME ");
                query.AppendLine(" 		, A.SNO, A.LNO, MEMO, TNO+1 AS TNO, WEIGHTCHK, SUB_PORT ");
                query.AppendLine(" 		, CASE WHEN A.QTY = 0.5 AND WEIGHTCHK <> '1' AND SUB_NAME IS NOT NULL AND SUB_NAME <> '' THEN SUB_NAME + @half ELSE SUB_NAME END AS SUB_NAME ");
                query.AppendLine("        , CASE WHEN A.QTY IS NULL THEN NULL ELSE (OD.PRICE) END AS PRICE, IsEntertainer, UnitCode");
                query.AppendLine(" 		FROM dbo.F_KITCHEN(@saledate, @check_no, @update, @posid) A ");
                // F_KITCHEN lines with LNO above 0 join the ORDER_D line one lower, so A.LNO 2
                // takes price from OD.LNO 1, while LNO 0 joins LNO 0.
                query.AppendLine(" 				INNER JOIN ORDER_D OD ON OD.SALEDATE = @saledate and OD.CHECK_NO = @check_no and OD.SNO = A.SNO AND OD.LNO = CASE WHEN A.LNO > 0 THEN A.LNO - 1 ELSE A.LNO END");
                query.AppendLine(" 		WHERE EXISTS (SELECT PORT, SNO ");
                query.AppendLine(" 					  FROM dbo.F_KITCHEN(@saledate, @check_no, @update, @posid) B ");
                query.AppendLine(" 					  WHERE (A.PORT = B.PORT AND A.SNO = B.SNO AND A.LNO = B.LNO) OR A.LNO > 0 OR A.TNO > 0 ");
                query.AppendLine(" 					  GROUP BY PORT, SNO ");
                query.AppendLine(" 					  HAVING COUNT(*) > 1) ");
                query.AppendLine(" ");
                // The second branch passes single-row weighted items through unchanged, so weights
                // are neither summed nor half-marked.
                query.AppendLine(" 		UNION ALL /* No Modi or Combomenu (weighted) */ ");
                query.AppendLine("         SELECT PORT, A.QTY, NAME, A.SNO, A.LNO, MEMO, TNO, WEIGHTCHK, SUB_PORT, SUB_NAME ");
                query.AppendLine("        , CASE WHEN A.QTY IS NULL THEN NULL ELSE (OD.PRICE) END AS PRICE, IsEntertainer, UnitCode");
                query.AppendLine(" 		FROM dbo.F_KITCHEN(@saledate, @check_no, @update, @posid) A ");
                query.AppendLine(" 				INNER JOIN ORDER_D OD ON OD.SALEDATE = @saledate and OD.CHECK_NO = @check_no and OD.SNO = A.SNO AND OD.LNO = CASE WHEN A.LNO > 0 THEN A.LNO - 1 ELSE A.LNO END");
                query.AppendLine(" 		WHERE EXISTS (SELECT PORT, SNO ");
                query.AppendLine(" 					  FROM dbo.F_KITCHEN(@saledate, @check_no, @update, @posid) B ");
                query.AppendLine(" 					  WHERE A.PORT = B.PORT AND A.SNO = B.SNO AND A.LNO = B.LNO AND A.LNO < 1 ");
                query.AppendLine(" 					  GROUP BY PORT, SNO ");
                query.AppendLine(" 					  HAVING COUNT(*) = 1)	");
                query.AppendLine(" 		AND WEIGHTCHK = '1'  ");
                query.AppendLine(" ");
                query.AppendLine(" 		");
                query.AppendLine(" ");
                // The third branch merges identical single-row non-weighted items per port, name,
                // memo, sub item, quantity, price, entertainer flag and unit. Their quantities are
                // summed.
                query.AppendLine(" 		UNION ALL /* No Modi or Combomenu (not weighted) */ ");
                // Half portions are summed and then doubled, with the name marked by @half.
                // Example: two 0.5 rows give SUM 1.0, printed as 2 halves.
                query.AppendLine("         SELECT PORT, CASE WHEN A.QTY = 0.5 THEN SUM(A.QTY) * 2 ELSE SUM(A.QTY) END AS QTY");
                query.AppendLine(" 		, CASE WHEN A.QTY = 0.5 THEN NAME + @half ELSE NAME END AS NAME ");
                query.AppendLine(" 		, MAX(A.SNO), MAX(A.LNO), MEMO, MAX(TNO), MAX(WEIGHTCHK), SUB_PORT ");
                query.AppendLine(" 		, CASE WHEN A.QTY = 0.5 AND SUB_NAME IS NOT NULL AND SUB_NAME <> '' THEN SUB_NAME + @half ELSE SUB_NAME END AS SUB_NAME ");
                query.AppendLine("        , CASE WHEN A.QTY IS NULL THEN NULL ELSE (OD.PRICE) END AS PRICE, IsEntertainer, UnitCode");
                query.AppendLine(" 		FROM dbo.F_KITCHEN(@saledate, @check_no, @update, @posid) A ");
                query.AppendLine(" 		INNER JOIN ORDER_D OD ON OD.SALEDATE = @saledate and OD.CHECK_NO = @check_no and OD.SNO = A.SNO AND OD.LNO = CASE WHEN A.LNO > 0 THEN A.LNO - 1 ELSE A.LNO END");
                query.AppendLine(" 		WHERE EXISTS (SELECT PORT, SNO ");
                query.AppendLine(" 					  FROM dbo.F_KITCHEN(@saledate, @check_no, @update, @posid) B ");
                query.AppendLine(" 					  WHERE A.PORT = B.PORT AND A.SNO = B.SNO AND A.LNO = B.LNO AND A.LNO < 1 ");
                query.AppendLine(" 					  GROUP BY PORT, SNO ");
                query.AppendLine(" 					  HAVING COUNT(*) = 1)	");
                query.AppendLine(" 		AND WEIGHTCHK <> '1'  ");
                query.AppendLine(" 		GROUP BY PORT, NAME, MEMO, SUB_PORT, SUB_NAME, A.QTY, PRICE, IsEntertainer, UnitCode");
                query.AppendLine("         ) a ");
                // Rows come back sorted by port first, so every ticket line for one kitchen port
                // is contiguous.
                query.AppendLine(" ORDER BY PORT, SNO, LNO, MEMO, TNO; ");

                command.Parameters.AddWithValue("@saledate", System.Data.SqlDbType.Char).Value = _saledate;
                command.Parameters.AddWithValue("@check_no", System.Data.SqlDbType.Char).Value = check_no;
                command.Parameters.AddWithValue("@update", System.Data.SqlDbType.Char).Value = update ? "1" : "0";
                command.Parameters.AddWithValue("@posid", System.Data.SqlDbType.Char).Value = posid;
                // The half-portion suffix is message 1224 wrapped in " (" and ")", sent as
                // NVarChar so it can hold non-ASCII text.
                command.Parameters.AddWithValue("@half", System.Data.SqlDbType.NVarChar).Value = " (" + clsConfig.getmsg("1224") + ")";
                command.CommandText = query.ToString();
            }
            else
            {
                // Plain query: every F_KITCHEN row listed separately with the same half-quantity
                // and price rules as the first grouped branch, and nothing merged.
                StringBuilder query = new StringBuilder();
                query.AppendLine("SELECT PORT, CASE WHEN A.QTY = 0.5 AND WEIGHTCHK <> '1' THEN 1 ELSE A.QTY END AS QTY ");
                query.AppendLine(", CASE WHEN A.QTY = 0.5 AND WEIGHTCHK <> '1' THEN NAME + @half ELSE NAME END AS NAME ");
                query.AppendLine(", A.SNO, A.LNO, MEMO, TNO+1 AS TNO, WEIGHTCHK, SUB_PORT ");
                query.AppendLine(", CASE WHEN A.QTY = 0.5 AND WEIGHTCHK <> '1' AND SUB_NAME IS NOT NULL AND SUB_NAME <> '' THEN SUB_NAME + @half ELSE SUB_NAME END AS SUB_NAME ");
                query.AppendLine(", CASE WHEN A.QTY IS NULL THEN NULL ELSE (OD.PRICE) END AS PRICE, IsEntertainer, UnitCode");
                query.AppendLine("FROM dbo.F_KITCHEN(@saledate, @check_no, @update, @posid) A");
                query.AppendLine("INNER JOIN ORDER_D OD ON OD.SALEDATE = @saledate and OD.CHECK_NO = @check_no and OD.SNO = A.SNO AND OD.LNO = CASE WHEN A.LNO > 0 THEN A.LNO - 1 ELSE A.LNO END");
                query.AppendLine("ORDER BY PORT, A.SNO, A.LNO, MEMO, TNO; ");

                command.Parameters.AddWithValue("@saledate", System.Data.SqlDbType.Char).Value = _saledate;
                command.Parameters.AddWithValue("@check_no", System.Data.SqlDbType.Char).Value = check_no;
                command.Parameters.AddWithValue("@update", System.Data.SqlDbType.Char).Value = update ? "1" : "0";
                command.Parameters.AddWithValue("@posid", System.Data.SqlDbType.Char).Value = posid;
                command.Parameters.AddWithValue("@half", System.Data.SqlDbType.NVarChar).Value = " (" + clsConfig.getmsg("1224") + ")";
                command.CommandText = query.ToString();
            }
        }

        /// <summary>
        /// Shortest form: no table name, sale date, check number or customer info, and rush off.
        /// </summary>
        SortedList MakeKitchenContent(ArrayList _al, SortedList _basport, SortedList _basname, SortedList _basmodel, SortedList _retsl, int makeoption, bool AllCanceled)
        {
            // Forwards to the overload ending in Rush, which in turn passes a null order list and
            // update false.
            return MakeKitchenContent(_al, _basport, _basname, _basmodel, _retsl, makeoption, "", "", "", AllCanceled, "", false);
        }

        /// <summary>
        /// Same as the Rush overload but passes isReprint through as the update argument, with no
        /// order list.
        /// </summary>
        SortedList MakeKitchenContent(ArrayList _al, SortedList _basport, SortedList _basname, SortedList _basmodel, SortedList _retsl, int makeoption, string _tablename, string _saledate, string _check_no, bool AllCanceled, string custinfo, bool Rush, bool isReprint)
        {
            return MakeKitchenContent(_al, _basport, _basname, _basmodel, _retsl, makeoption, _tablename, _saledate, _check_no, AllCanceled, custinfo, Rush, null, isReprint);
        }

        SortedList MakeKitchenContent(ArrayList _al, SortedList _basport, SortedList _basname, SortedList _basmodel, SortedList _retsl, int makeoption, string _tablename, string _saledate, string _check_no, bool AllCanceled, string custinfo, bool Rush)
        {
            return MakeKitchenContent(_al, _basport, _basname, _basmodel, _retsl, makeoption, _tablename, _saledate, _check_no, AllCanceled, custinfo, Rush, null, false);
        }

        /// <summary>
        /// Last link of the chain: adds false and the fixed "0.000" before calling the full
        /// overload, with update passed after the false.
        /// </summary>
        SortedList MakeKitchenContent(ArrayList _al, SortedList _basport, SortedList _basname, SortedList _basmodel, SortedList _retsl, int makeoption, string _tablename, string _saledate, string _check_no, bool AllCanceled, string custinfo, bool Rush, Models.KitchenMemo.OrderList ordList, bool update)
        {
            return MakeKitchenContent(_al, _basport, _basname, _basmodel, _retsl, makeoption, _tablename, _saledate, _check_no, AllCanceled, custinfo, Rush, ordList, false, update, "0.000");
        }
	}
}
