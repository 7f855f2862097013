/*
 * Builds the print job for a customer receipt of one sale as an ordered list of text lines and
 * PRTF(...) directives in the caller's ArrayList. The receipt can be a plain receipt, a tip
 * adjust, a void or a refund. MakeSaleBill first runs one batched query that returns four result
 * sets for the sale: header totals, item lines, per-type payment sums and payment detail rows. It
 * then writes the header, title, check number, item lines through the Item_Print family, totals,
 * one block per payment row, an optional pager, the time, a footer and a barcode, and ends with a
 * cut. SelectBillScalar runs the small single-value lookups for customer and point data and
 * returns an empty string when nothing comes back.
 */
using Models;
using Models.Enum;
using POPs;
using POPsAPI.Helper;
using PrintXP.POSPrinter;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using ZENMETOR.Util;
using static ZENMETOR.Util.clsConfig;
using static ZENMETOR.Util.clsDBProcess;
using static ZENMETOR.Util.clsUtil;

namespace POPsAPI.Common {
    public partial class OrdCommon {

        /// <summary>
        /// Generate Receipt or Tip adjust or void
        /// </summary>
        /// <param name="_hdate">sale hdate</param>
        /// <param name="_hno">sale hno</param>
        /// <param name="_al">Array List</param>
        /// <param name="_enmPrintType">Models.PrintTypeEnum</param>
        /// <param name="_sno">sno of __D</param>
        public void MakeSaleBill(string _hdate, string _hno, string _sno, ArrayList _al, PrintTypeEnum _enmPrintType, double remBalance,string vncode) {
            // format is filled by getformat for key "110" and is used for every money amount
            // below, so changing it changes the number style of the whole receipt, including the
            // text that the void sign logic later inspects.
            string format;
            // maxdigit is the printable width passed to aligndouble; the table and employee line
            // uses half of it (21) because that line is printed in the larger font 2.
            int maxdigit = 42;

            format = "";
            clsConfig.getformat("110", ref format);

            DataSet rds = new DataSet();

            string loginStaff = string.Empty;
            // The employee whose name is selected in the header query depends on server mode: a
            // local client uses ServerEmpCode, and every other mode uses RegEmpCode.
            if (clsUtil.ServerMode() == Models.Enum.ServerModeEnum.LocalClient)
                loginStaff = ServerEmpCode;
            else
                loginStaff = RegEmpCode;

            StringBuilder sb = new StringBuilder();
            SqlCommand cmd = new SqlCommand();


            // The command text is one batch of four SELECT statements, read back as rds.Tables[0]
            // to rds.Tables[3] in this order, so adding or reordering a statement shifts every
            // table index used below. Table 0 is the SALE_H header row with names, charges, taxes
            // and totals.
            sb.AppendLine("SELECT dbo.F_GETEMPNAME(" + loginStaff + ") AS EMPNAME, HDATE, HNO ");
            sb.AppendLine(", dbo.F_GETTABLENAME(TAB_CODE) AS TABLENAME, SH.BUSI_TYPE, DEL_CHARGE ");
            sb.AppendLine(", SURCHARGE, TIP_AMT,(AMT-DC_AMT) AS SUBTOTAL, DC_AMT ");
            sb.AppendLine(",TAX1");
            sb.AppendLine(",TAX2");
            sb.AppendLine(",TAX3");
            sb.AppendLine(",DEL_CHARGE_TAX");
            sb.AppendLine(",SURCHARGE_TAX");
            sb.AppendLine(",(TAMT) AS TOTALDUE, CHECK_LINK, REG_DATE ");
            sb.AppendLine("FROM SALE_H SH ");
            sb.AppendLine("WHERE HDATE = @hdate AND HNO = @hno ");
            sb.AppendLine("");

            // With a sale detail number the item set holds only that line, with its quantity
            // negated (QTY * -1). Without one, every top-level line (LNO = 0) of the sale is
            // returned. The LEFT JOIN to SALE_DC keeps items that have no discount row.
            if(_sno != null && _sno != "") {
                sb.AppendLine("SELECT OD.QTY * -1 qty, NAME1, NAME2, OD.SPRICE AS PRICE, LNO ");
                sb.AppendLine(", SDC.DC_AMT, (SELECT DCNAME FROM DC_MST ");
                sb.AppendLine("WHERE DC_MST.DCCODE = SDC.BAS_DC) AS NAME, OD.SNO, WEIGHTCHK, OD.SPRICE - OD.PRICE AS MPRICE, IsEntertainer ");
                sb.AppendLine("FROM SALE_D OD ");
                sb.AppendLine("LEFT OUTER JOIN SALE_DC SDC ON OD.HDATE = SDC.HDATE AND OD.HNO = SDC.HNO AND SDC.SALE_DID = OD.SNO ");
                sb.AppendLine("JOIN ITEM IT ON OD.ITEM_SUBMENU = IT.ITEM_CODE ");
                sb.AppendLine("WHERE OD.HDATE = @hdate AND OD.HNO = @hno AND LNO = 0 AND OD.SNO = @sno ");
                sb.AppendLine("");
            }
            else {
                sb.AppendLine("SELECT OD.QTY, NAME1, NAME2, OD.SPRICE AS PRICE, LNO ");
                sb.AppendLine(", SDC.DC_AMT, (SELECT DCNAME FROM DC_MST ");
                sb.AppendLine("WHERE DC_MST.DCCODE = SDC.BAS_DC) AS NAME, OD.SNO, WEIGHTCHK, OD.SPRICE - OD.PRICE AS MPRICE, IsEntertainer ");
                sb.AppendLine("FROM SALE_D OD ");
                sb.AppendLine("LEFT OUTER JOIN SALE_DC SDC ON OD.HDATE = SDC.HDATE AND OD.HNO = SDC.HNO AND SDC.SALE_DID = OD.SNO ");
                sb.AppendLine("JOIN ITEM IT ON OD.ITEM_SUBMENU = IT.ITEM_CODE ");
                sb.AppendLine("WHERE OD.HDATE = @hdate AND OD.HNO = @hno AND LNO = 0 ");
                sb.AppendLine("");
            }
            
            // Table 2 sums approved amounts per payment type and skips rows with recall_end set or
            // a non-positive amount. Because it groups by PAY_TYPE, it yields one row per type
            // present, with that type's sum in its own column and 0 in the other five. It travels
            // with rds to the item printing helpers.
            sb.AppendLine("SELECT ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY100' THEN SAC.APPAMT END),0) AS CASH ");
            sb.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY101' THEN SAC.APPAMT END),0) AS CARD ");
            sb.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY102' THEN SAC.APPAMT END),0) AS CHK ");
            sb.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY103' THEN SAC.APPAMT END),0) AS GIFT ");
            sb.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY104' THEN SAC.APPAMT END),0) AS INHOUSE ");
            sb.AppendLine(", ISNULL(SUM(CASE WHEN SAC.PAY_TYPE = 'PY105' THEN SAC.APPAMT END),0) AS POINT ");
            sb.AppendLine("FROM SALE_H SH JOIN ");
            sb.AppendLine("SALE_AC SAC ON SH.HDATE = SAC.HDATE AND SH.HNO = SAC.HNO ");
            sb.AppendLine("WHERE SH.HDATE = @hdate AND SH.HNO = @hno AND SAC.recall_end IS NULL AND SAC.APPAMT > 0 ");
            sb.AppendLine("GROUP by SAC.PAY_TYPE ");
            sb.AppendLine("");

            // Table 3 has one row per SALE_AC payment record and drives the payment blocks near
            // the end. The CREDIT join matches only rows named GIFT, so RE_AMT is filled only for
            // gift payments. When a detail number is given, only that number's payment records are
            // returned, and @sno is added only in this branch because only then does the SQL
            // reference it.
            if(_sno != null && _sno != "") {
                sb.AppendLine("SELECT OA.SNO, NAME,PAY_MST.FIELD20 AS CategoryCode,APPAMT,APPTYPE,IDSTR,APPNO,CARDCOMPANY_NAME ");
                sb.AppendLine(", (CR.IS_AMT - CR.US_AMT) AS RE_AMT, COMPANYNO, IN_NAME, EXPDATE, CARDSWIP, CARDCOMPANY_CODE, FIELD4, FIELD12, APPDATE, PAY_TYPE ");
                sb.AppendLine("FROM SALE_AC OA ");
                sb.AppendLine("LEFT JOIN PAY_MST ON OA.PAY_TYPE = PayCode ");
                sb.AppendLine("LEFT OUTER JOIN CREDIT CR ON CR.CREDIT_NO = OA.IDSTR AND NAME = 'GIFT' ");
                sb.AppendLine("WHERE OA.HDATE = @hdate AND OA.HNO = @hno  AND OA.SNO = @sno  ");

                cmd.Parameters.AddWithValue("@sno", SqlDbType.Char).Value = _sno == null ? string.Empty : _sno;
            }
            else {
                sb.AppendLine("SELECT OA.SNO, NAME,PAY_MST.FIELD20 AS CategoryCode,APPAMT,APPTYPE,IDSTR,APPNO,CARDCOMPANY_NAME");
                sb.AppendLine(", (CR.IS_AMT - CR.US_AMT) AS RE_AMT, COMPANYNO, IN_NAME, EXPDATE, CARDSWIP, CARDCOMPANY_CODE,field4, FIELD4, FIELD12, APPDATE, PAY_TYPE ");
                sb.AppendLine("FROM SALE_AC OA ");
                sb.AppendLine("LEFT JOIN PAY_MST ON OA.PAY_TYPE = PayCode ");
                sb.AppendLine("LEFT OUTER JOIN CREDIT CR ON CR.CREDIT_NO = OA.IDSTR AND NAME = 'GIFT' ");
                sb.AppendLine("WHERE OA.HDATE = @hdate AND OA.HNO = @hno ");
            }

            // @hdate and @hno are shared by all four statements in the batch.
            cmd.Parameters.AddWithValue("@hdate", SqlDbType.Char).Value = _hdate;
            cmd.Parameters.AddWithValue("@hno", SqlDbType.Char).Value = _hno;
            cmd.CommandText = sb.ToString();

            // A non-zero DBSelect result counts as failure. The error is logged and the method
            // returns before _al.Clear, so the caller's list keeps whatever it held before.
            if(DBSelect(cmd, rds) != 0) {
                clsUtil.writeerrlog("Error");
                return;
            }

            // Each header amount is parsed and re-formatted as text with format. The header row is
            // expected to exist, since Rows[0] is read without checking the row count.
            string discount = clsUtil.str2float(rds.Tables[0].Rows[0]["DC_AMT"].ToString()).ToString(format);
            string tax1 = clsUtil.str2float(rds.Tables[0].Rows[0]["TAX1"].ToString()).ToString(format);
            string tax2 = clsUtil.str2float(rds.Tables[0].Rows[0]["TAX2"].ToString()).ToString(format);
            string tax3 = clsUtil.str2float(rds.Tables[0].Rows[0]["TAX3"].ToString()).ToString(format);
            string delChargeTax = clsUtil.str2float(rds.Tables[0].Rows[0]["DEL_CHARGE_TAX"].ToString()).ToString(format);
            string surchargeTax = clsUtil.str2float(rds.Tables[0].Rows[0]["SURCHARGE_TAX"].ToString()).ToString(format);
            string totalDue = clsUtil.str2float(rds.Tables[0].Rows[0]["TOTALDUE"].ToString()).ToString(format);
            string subTotal = clsUtil.str2float(rds.Tables[0].Rows[0]["SUBTOTAL"].ToString()).ToString(format);
            string gratuity = clsUtil.str2float(rds.Tables[0].Rows[0]["TIP_AMT"].ToString()).ToString(format);
            string delCharge = clsUtil.str2float(rds.Tables[0].Rows[0]["DEL_CHARGE"].ToString()).ToString(format);
            string surcharge = clsUtil.str2float(rds.Tables[0].Rows[0]["SURCHARGE"].ToString()).ToString(format);
            // tinfo carries the tax set-up that WriteTaxIDs prints after the totals.
            TaxInfo tinfo = Util.GetTaxesInfo();

            

            // For a void, each formatted header amount is shown negative by prefixing "-" when the
            // text is not already negative. "12.50" becomes "-12.50" and "-3.00" stays as it is,
            // so a stored negative never gets a double sign. A zero such as "0.00" becomes
            // "-0.00", which still parses to 0, so the zero-only lines below are still skipped.
            if(_enmPrintType == PrintTypeEnum.Void) {
                if(!discount.StartsWith("-"))
                    discount = "-" + discount;
                if(!tax1.StartsWith("-"))
                    tax1 = "-" + tax1;
                if(!tax2.StartsWith("-"))
                    tax2 = "-" + tax2;
                if(!tax3.StartsWith("-"))
                    tax3 = "-" + tax3;
                if(!delChargeTax.StartsWith("-"))
                    delChargeTax = "-" + delChargeTax;
                if(!surchargeTax.StartsWith("-"))
                    surchargeTax = "-" + surchargeTax;
                if(!totalDue.StartsWith("-"))
                    totalDue = "-" + totalDue;
                if(!subTotal.StartsWith("-"))
                    subTotal = "-" + subTotal;
                if(!gratuity.StartsWith("-"))
                    gratuity = "-" + gratuity;
                if(!delCharge.StartsWith("-"))
                    delCharge = "-" + delCharge;
                if(!surcharge.StartsWith("-"))
                    surcharge = "-" + surcharge;
            }

            // From here the list is rebuilt from scratch, and entries print in the order they are
            // added, so the sequence of Add calls is the layout of the receipt.
            _al.Clear();
            //===================================================================
            // HEADER
            //===================================================================
            _al.Add("CHECK");

            _al.Add("PRTF(@)");

            // A centered logo image is printed first only when CF120 field 1 is "1".
            if(clsConfig.codevals("CF120", 1) == "1") {
                _al.Add("PRTF(ALIGN,C)");
                _al.Add("PRTF(IMAGE, 0)");
            }

            _al.Add("PRTF(ALIGN,C)");
            _al.Add("PRTF(BOLD1,1)");

            _al.Add("PRTF(FONT,1)");
            _al.Add(codevals("CF100", 1));  // company name            
            _al.Add("PRTF(FONT,0)");

            if(codevals("CF100", 4).Length > 0)
                _al.Add(codevals("CF100", 4));  // address 1

            // City, state and zip share one line, printed when any of the three is non-empty. They
            // are joined by single spaces, so a missing part leaves an extra space on the line.
            if(codevals("CF100", 11).Length > 0 || codevals("CF100", 12).Length > 0 || codevals("CF100", 5).Length > 0)
                _al.Add(codevals("CF100", 11) + " " + codevals("CF100", 12) + " " + codevals("CF100", 5));  // city , state, zip

            if(codevals("CF100", 6).Length > 0)
                _al.Add(codevals("CF100", 6));  // telphone

            _al.Add("PRTF(BOLD1,0)");
            _al.Add("");

            // vncode is reassigned here from CF143 field 1, so every vncode check below follows
            // configuration rather than the argument passed in. Under "VN106" the header also
            // lists each payment's approval time and the MID and TID values.
            vncode = codevals("CF143", 1);
            if(vncode == "VN106") {

                foreach(DataRow drow in rds.Tables[3].Rows) {
                    if(drow["APPDATE"].ToString() != string.Empty) {
                        // APPDATE is read as a fixed-position digit string: characters 0–3 are the
                        // year, 4–5 the month, 6–7 the day and 8–13 the hours, minutes and
                        // seconds. It is printed as month/day/year hh:mm:ss. A non-empty value
                        // shorter than 14 characters makes Substring throw. Refunds prefix the
                        // line with "Original Sale: ".
                        string dd = drow["APPDATE"].ToString();
                        string yyyy = dd.Substring(0, 4);
                        string month = dd.Substring(4, 2);
                        string dateday = dd.Substring(6, 2);
                        string time1 = dd.Substring(8, 2);
                        string time2 = dd.Substring(10, 2);
                        string time3 = dd.Substring(12, 2);

                        if(_enmPrintType == PrintTypeEnum.Refund) {
                            _al.Add("Original Sale: " + month + "/" + dateday + "/" + yyyy + " " + time1 + ":" + time2 + ":" + time3);
                        }
                        else {
                            _al.Add(month + "/" + dateday + "/" + yyyy + " " + time1 + ":" + time2 + ":" + time3);
                        }
                    }
                }

                _al.Add("");
                // MID and TID come from CF143 fields 5 and 3 and share one line of maxdigit width.
                _al.Add(aligndouble("MID : " + codevals("CF143", 5), "TID : " + codevals("CF143", 3), maxdigit));
            }
            //===================================================================
            // DEMO TEST
            //===================================================================
            if(POPsMiddleEast_Certify.Helper.ActiviationHelper.GetInfo().Type == POPsMiddleEast_Certify.Helper.KeyStatus.UncertifiedDemo) {
                // A reverse-print banner is added when activation reports an uncertified demo.
                // REVR is switched on and back off around the text. The FONT 5 and BOLD1 settings
                // are left as they are, because the title block right below sets both again.
                string DC_REVFONT = "REVR";

                _al.Add("PRTF(" + DC_REVFONT + ",1)");
                _al.Add("PRTF(FONT,5)");
                _al.Add("PRTF(BOLD1,1)");
                _al.Add("This is demo version.");
                _al.Add("");
                _al.Add("PRTF(" + DC_REVFONT + ",0)");
            }
            //===================================================================

            _al.Add("PRTF(BOLD1,2)");
            _al.Add("PRTF(FONT,2)");

            // The title comes from the print type. Any other PrintTypeEnum value adds no title
            // line but keeps the surrounding font and bold commands.
            switch(_enmPrintType) {
                case PrintTypeEnum.Receipt:
                    _al.Add("Receipt");
                    break;
                case PrintTypeEnum.TipAdjust:
                    _al.Add("Tip Adjust");
                    break;
                case PrintTypeEnum.Void:
                    _al.Add("Voided");
                    break;
                case PrintTypeEnum.Refund:
                    _al.Add("Refund");
                    break;
            }
            _al.Add("PRTF(FONT,0)");
            _al.Add("PRTF(BOLD1,0)");
            _al.Add("");

            _al.Add("PRTF(ALIGN,L)");

            // The check number from CHECK_LINK goes through MaskCheckNo and is printed large and
            // centered, unless CF120 field 19 is "1".
            if(codevals("CF120", 19) != "1") {
                _al.Add("PRTF(BOLD1,2)");
                _al.Add("PRTF(FONT,2)");
                _al.Add("PRTF(ALIGN,C)");
                _al.Add(MaskCheckNo(rds.Tables[0].Rows[0]["CHECK_LINK"].ToString()));
                _al.Add("PRTF(FONT,0)");
                _al.Add("PRTF(BOLD1,0)");
                _al.Add("PRTF(ALIGN,L)");
                _al.Add("");
            }

            // The POS ID goes on the right side of a full-width line whose left part is empty.
            _al.Add(aligndouble("", "POS ID : " + clsUtil.getposid(), maxdigit));
            _al.Add("PRTF(FONT,2)");
            _al.Add("PRTF(BOLD1,1)");

            // BUSI_TYPE "E" and "R" print fixed labels. Any other value prints the table name
            // resolved by F_GETTABLENAME. The employee name goes on the right of the same line.
            if(rds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "E") {
                _al.Add(aligndouble("EAT IN", rds.Tables[0].Rows[0]["EMPNAME"].ToString(), maxdigit / 2));
            }
            else if(rds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "R") {
                _al.Add(aligndouble("DELIVERY", rds.Tables[0].Rows[0]["EMPNAME"].ToString(), maxdigit / 2));
            }
            else {
                _al.Add(aligndouble(rds.Tables[0].Rows[0]["TABLENAME"].ToString(), rds.Tables[0].Rows[0]["EMPNAME"].ToString(), maxdigit / 2));
            }

            _al.Add("PRTF(FONT,0)");
            _al.Add("PRTF(BOLD1,0)");

            _al.Add(line);

            _al.Add("PRTF(ALIGN,C)");

            // Item lines are delegated by CF120 field 2: "F1100" uses the single-line printers and
            // "F1101" the two-line ones, and field 10 = "1" picks the second variant of each. Any
            // other value prints no item lines, leaving the two separators back to back.
            switch(clsConfig.codevals("CF120", 2)) {
                case "F1100": {
                        if(clsConfig.codevals("CF120", 10) == "1")
                            Item_Print2(rds, _al, _enmPrintType, "R");
                        else
                            Item_Print(rds, _al, _enmPrintType, "R");
                        break;
                    }
                case "F1101": {
                        if(clsConfig.codevals("CF120", 10) == "1")
                            Item_2Line_Print2(rds, _al, _enmPrintType);
                        else
                            Item_2Line_Print(rds, _al, _enmPrintType);
                        break;
                    }
            }

            _al.Add(line);

            _al.Add("PRTF(BOLD1,1)");

            // Discount, surcharge, delivery charge and gratuity print only when they parse to
            // non-zero, while Sub Total is always printed. The subtotal string is parsed and
            // formatted again, so for a void the "-" added above survives as a negative number.
            if(clsUtil.str2float(discount) != 0)
                _al.Add(aligndouble("Discount", " : ", discount, maxdigit));

            _al.Add(aligndouble("Sub Total", " : ", clsUtil.str2float(subTotal).ToString(format), maxdigit));

            if(clsUtil.str2float(surcharge) != 0)
                _al.Add(aligndouble("Surcharge", " : ", surcharge, maxdigit));

            if(clsUtil.str2float(delCharge) != 0)
                _al.Add(aligndouble("Delivery Charge", " : ", delCharge, maxdigit));

            if(clsUtil.str2float(gratuity) != 0)
                _al.Add(aligndouble("Gratuity", " : ", gratuity, maxdigit));

            // WriteTaxIDs adds the tax lines, and its boolean result decides whether a separator
            // follows them.
            if(WriteTaxIDs(_al, tinfo))
                _al.Add(line);

            string customerCode;

            // The customer code is returned only when it differs from the value bound to
            // @anonymousCode. For an anonymous sale, or when no row comes back, SelectBillScalar
            // yields an empty string, and the POINT case uses that as its lookup key.
            SqlCommand customerCmd = new SqlCommand($"select customer_code from sale_h {Environment.NewLine}" +
                                                $"where hdate = @hdate and hno = @hno  {Environment.NewLine}" +
                                                "and not (customer_code = @anonymousCode)");
            customerCmd.Parameters.AddWithValue("@hdate", _hdate ?? string.Empty);
            customerCmd.Parameters.AddWithValue("@hno", _hno ?? string.Empty);
            customerCmd.Parameters.AddWithValue("@anonymousCode", "10000000");
            customerCode = SelectBillScalar(customerCmd);

            // Each payment detail row gets its own block, chosen by the upper-cased PAY_MST name,
            // so "Card" and "CARD" take the same branch. Names other than CARD, GIFT, POINT and
            // CASH fall to the default case, which looks the payment type up again.
            foreach(DataRow drow in rds.Tables[3].Rows) {
                switch(drow["name"].ToString().ToUpper()) {
                    case "CARD":
                        // A CARD row without a card company name prints no amount. It adds only an
                        // optional "Card Brand" line with the payment name when CF120 field 17 is
                        // "1", and then the case ends.
                        if(string.IsNullOrEmpty(drow["CARDCOMPANY_NAME"].ToString())) {
                            if(codevals("CF120", 17) == "1")
                                _al.Add(aligndouble("  Card Brand", " : ", drow["NAME"].ToString(), maxdigit));

                            break;
                        }

                        _al.Add("PRTF(FONT,1)");
                        if(vncode == "VN106") {
                            // Card amounts are shown as negative absolute values, so 25.00 and
                            // -25.00 both print as -25.00. Under VN106 the label starts with
                            // FIELD4.
                            _al.Add(aligndouble(drow["FIELD4"].ToString() + " CARD", " : ", (Math.Abs(clsUtil.str2float(drow["APPAMT"].ToString())) * -1).ToString(format), maxdigit));
                        }
                        else {
                            _al.Add(aligndouble("CARD", " : ", (Math.Abs(clsUtil.str2float(drow["APPAMT"].ToString())) * -1).ToString(format), maxdigit));
                        }
                        _al.Add("PRTF(FONT,0)");
                        // Only the last four digits from creditlast4digit are printed, behind a
                        // run of asterisks. VN106 uses FIELD12 and the card company name as the
                        // label, which is why the separate Card Brand line below is left out for
                        // VN106.
                        if(!string.IsNullOrEmpty(drow["IDSTR"].ToString())) {
                            if(vncode == "VN106") {
                                _al.Add(aligndouble("  " + drow["FIELD12"].ToString() + " " + drow["CARDCOMPANY_NAME"].ToString(), " : ", "********" + CreditInfo.creditlast4digit(drow["IDSTR"].ToString()), maxdigit));
                            }
                            else {
                                _al.Add(aligndouble("  Account No", " : ", "************" + CreditInfo.creditlast4digit(drow["IDSTR"].ToString()), maxdigit));
                            }
                        }

                        if(!string.IsNullOrEmpty(drow["EXPDATE"].ToString())) {
                            // Any non-empty EXPDATE prints as the fixed text XX/XX, so the real
                            // expiry value is never printed.
                            _al.Add(aligndouble("  Expiration Date", " : ", "XX/XX", maxdigit));
                        }

                        // The card holder name is printed only when CF120 field 17 is "1", the
                        // same switch that gates the Card Brand line for rows without a company
                        // name.
                        if(!string.IsNullOrEmpty(drow["IN_NAME"].ToString()) &&
                            clsConfig.codevals("CF120", 17) == "1") {
                            _al.Add(aligndouble("  Card Holder", " : ", drow["IN_NAME"].ToString(), maxdigit));
                        }

                        if(!string.IsNullOrEmpty(drow["CARDCOMPANY_NAME"].ToString()) && vncode != "VN106") {
                            _al.Add(aligndouble("  Card Brand", " : ", drow["CARDCOMPANY_NAME"].ToString(), maxdigit));
                        }

                        if(!string.IsNullOrEmpty(drow["APPNO"].ToString())) {
                            string appno = drow["APPNO"].ToString();

                            // Approval numbers longer than 12 characters keep only their last 12
                            // characters; a 15-character value becomes Substring(3, 12).
                            if(appno.Length > 12)
                                appno = appno.Substring(appno.Length - 12, 12);

                            if(vncode == "VN106") {
                                _al.Add(aligndouble("  APPROVAL", " : ", appno, maxdigit));
                            }else
                            {
                                _al.Add(aligndouble("  TroutD No", " : ", appno, maxdigit));
                            }
                        }

                        _al.Add("PRTF(FONT,0)");
                        string dashline = "  ---------------------------------------";

                        // APPTYPE "2" forces the total line negative with Math.Abs * -1, while
                        // other types print APPAMT with its stored sign. In both branches the
                        // label follows the print type: VOID AMOUNT, CREDIT AMOUNT, or AUTHORIZED
                        // AMOUNT for every other type.
                        if(drow["APPTYPE"].ToString() == "2") {
                            switch(_enmPrintType) {
                                case PrintTypeEnum.Void:
                                    _al.Add("PRTF(FONT,0)");
                                    _al.Add(dashline);
                                    _al.Add("PRTF(BOLD1,1)");
                                    _al.Add(aligndouble("  VOID AMOUNT", " : ", (Math.Abs(clsUtil.str2float(drow["APPAMT"].ToString())) * -1).ToString(format), maxdigit));
                                    break;
                                case PrintTypeEnum.Refund:
                                    _al.Add("PRTF(FONT,0)");
                                    _al.Add(dashline);
                                    _al.Add("PRTF(BOLD1,1)");
                                    _al.Add(aligndouble("  CREDIT AMOUNT", " : ", (Math.Abs(clsUtil.str2float(drow["APPAMT"].ToString())) * -1).ToString(format), maxdigit));
                                    break;
                                default:
                                    _al.Add("PRTF(FONT,0)");
                                    _al.Add(dashline);
                                    _al.Add("PRTF(BOLD1,1)");
                                    _al.Add(aligndouble("  AUTHORIZED AMOUNT", " : ", (Math.Abs(clsUtil.str2float(drow["APPAMT"].ToString())) * -1).ToString(format), maxdigit));
                                    break;
                            }
                        }
                        else {
                            switch(_enmPrintType) {
                                case PrintTypeEnum.Void:
                                    _al.Add("PRTF(FONT,0)");
                                    _al.Add(dashline);
                                    _al.Add("PRTF(BOLD1,1)");
                                    _al.Add(aligndouble("  VOID AMOUNT", " : ", (clsUtil.str2float(drow["APPAMT"].ToString())).ToString(format), maxdigit));
                                    break;
                                case PrintTypeEnum.Refund:
                                    _al.Add("PRTF(FONT,0)");
                                    _al.Add(dashline);
                                    _al.Add("PRTF(BOLD1,1)");
                                    _al.Add(aligndouble("  CREDIT AMOUNT", " : ", (clsUtil.str2float(drow["APPAMT"].ToString())).ToString(format), maxdigit));
                                    break;
                                default:
                                    _al.Add("PRTF(FONT,0)");
                                    _al.Add(dashline);
                                    _al.Add("PRTF(BOLD1,1)");
                                    _al.Add(aligndouble("  AUTHORIZED AMOUNT", " : ", (clsUtil.str2float(drow["APPAMT"].ToString())).ToString(format), maxdigit));
                                    break;
                            }
                        }


                        _al.Add("PRTF(BOLD1,0)");
                        _al.Add("PRTF(FONT,0)");
                        _al.Add(line);
                        break;
                    case "GIFT":
                        _al.Add("PRTF(FONT,1)");
                        // The gift amount is printed with its stored sign, unlike the card amounts
                        // above.
                        _al.Add(aligndouble("GIFT", string.Empty, clsUtil.str2float(drow["APPAMT"].ToString()).ToString(format), maxdigit));
                        _al.Add("PRTF(FONT,0)");
                        _al.Add(aligndouble("  GIFT CARD NO", " : ", drow["IDSTR"].ToString(), maxdigit));
                        // For VN200 the remaining balance is the card's IS_AMT minus US_AMT from
                        // the CREDIT join. Otherwise the remBalance argument is printed, so every
                        // gift row in one job shows that same caller-supplied value.
                        if(vncode.ToUpper() == "VN200")
                            _al.Add(aligndouble("  REMAINING BALANCE", string.Empty, clsUtil.str2float(drow["RE_AMT"].ToString()).ToString(format), maxdigit));
                        else
                            _al.Add(aligndouble("  REMAINING BALANCE : ", string.Empty, clsUtil.str2float(remBalance).ToString(format), maxdigit));

                        _al.Add(line);
                        break;
                    case "POINT":
                        // 보유 포인트
                        SqlCommand pointCmd = new SqlCommand("select (addpoint - usepoint) from customer where customer_code = @customerCode");
                        // The paid point amount is printed only when the balance query returns a
                        // non-empty value for the customer code found earlier. The balance itself
                        // is used only as that condition and is not printed. The separator is
                        // added either way.
                        pointCmd.Parameters.AddWithValue("@customerCode", customerCode ?? string.Empty);
                        string pointData = SelectBillScalar(pointCmd);

                        if(!string.IsNullOrEmpty(pointData)) {
                            _al.Add("PRTF(FONT,1)");
                            _al.Add(aligndouble("POINT", string.Empty, clsUtil.str2float(drow["APPAMT"].ToString()).ToString(format), maxdigit));
                            _al.Add("PRTF(FONT,0)");
                        }

                        _al.Add(line);
                        break;
                    case "CASH":
                        _al.Add("PRTF(FONT,1)");
                        // Cash prints the payment name and the amount with its stored sign.
                        _al.Add(aligndouble(drow["name"].ToString(), string.Empty, clsUtil.str2float(drow["APPAMT"].ToString()).ToString(format), maxdigit));
                        _al.Add("PRTF(FONT,0)");
                        _al.Add(line);

                        break;
                    default:
                        // Other payment types are looked up in POPs..PAY_MST by their code, and
                        // the first row is read directly, so the code is expected to exist there.
                        // When Field20 matches what AmexCardCategoryCode returns for "AMEX", the
                        // row uses the card layout of the CARD case, except that the Card Brand
                        // line with the payment name comes first and depends only on CF120 field
                        // 17. Otherwise a plain name and amount line is printed.
                        string paccode = drow["PAY_TYPE"].ToString();

                        string sql = "SELECT Field11 ,PayType, Field20, Field3 FROM POPs..PAY_MST ";
                        sql += "WHERE PayCode = @paycode ";

                        SqlCommand payCmd = new SqlCommand(sql);
                        payCmd.Parameters.AddWithValue("@paycode", paccode);

                        DataSet dsPay = new DataSet();

                        DBSelect(payCmd, dsPay);

                        if(dsPay.Tables[0].Rows[0]["Field20"].ToString() == AmexCardCategoryCode("AMEX")) {
                            if(clsConfig.codevals("CF120", 17) == "1")
                                _al.Add(aligndouble("  Card Brand", " : ", drow["NAME"].ToString(), maxdigit));

                            _al.Add("PRTF(FONT,1)");
                            if(vncode == "VN106") {
                                _al.Add(aligndouble(drow["FIELD4"].ToString() + " CARD", " : ", (Math.Abs(clsUtil.str2float(drow["APPAMT"].ToString())) * -1).ToString(format), maxdigit));
                            }
                            else {
                                _al.Add(aligndouble("CARD", " : ", (Math.Abs(clsUtil.str2float(drow["APPAMT"].ToString())) * -1).ToString(format), maxdigit));
                            }
                            _al.Add("PRTF(FONT,0)");
                            if(!string.IsNullOrEmpty(drow["IDSTR"].ToString())) {
                                if(vncode == "VN106") {
                                    _al.Add(aligndouble("  " + drow["FIELD12"].ToString() + " " + drow["CARDCOMPANY_NAME"].ToString(), " : ", "********" + CreditInfo.creditlast4digit(drow["IDSTR"].ToString()), maxdigit));
                                }
                                else {
                                    _al.Add(aligndouble("  Account No", " : ", "************" + CreditInfo.creditlast4digit(drow["IDSTR"].ToString()), maxdigit));
                                }
                            }

                            if(!string.IsNullOrEmpty(drow["EXPDATE"].ToString())) {
                                _al.Add(aligndouble("  Expiration Date", " : ", "XX/XX", maxdigit));
                            }

                            if(!string.IsNullOrEmpty(drow["IN_NAME"].ToString()) &&
                                clsConfig.codevals("CF120", 17) == "1") {
                                _al.Add(aligndouble("  Card Holder", " : ", drow["IN_NAME"].ToString(), maxdigit));
                            }

                            if(!string.IsNullOrEmpty(drow["CARDCOMPANY_NAME"].ToString()) && vncode != "VN106") {
                                _al.Add(aligndouble("  Card Brand", " : ", drow["CARDCOMPANY_NAME"].ToString(), maxdigit));
                            }

                            if(!string.IsNullOrEmpty(drow["APPNO"].ToString())) {
                                string appno = drow["APPNO"].ToString();

                                if(appno.Length > 12)
                                    appno = appno.Substring(appno.Length - 12, 12);

                                if(vncode == "VN106") {
                                    _al.Add(aligndouble("  APPROVAL", " : ", appno, maxdigit));
                                }
                                else {
                                    _al.Add(aligndouble("  TroutD No", " : ", appno, maxdigit));
                                }
                            }

                            _al.Add("PRTF(FONT,0)");
                            string amexDashline = "  ---------------------------------------";

                            if(drow["APPTYPE"].ToString() == "2") {
                                switch(_enmPrintType) {
                                    case PrintTypeEnum.Void:
                                        _al.Add("PRTF(FONT,0)");
                                        _al.Add(amexDashline);
                                        _al.Add("PRTF(BOLD1,1)");
                                        _al.Add(aligndouble("  VOID AMOUNT", " : ", (Math.Abs(clsUtil.str2float(drow["APPAMT"].ToString())) * -1).ToString(format), maxdigit));
                                        break;
                                    case PrintTypeEnum.Refund:
                                        _al.Add("PRTF(FONT,0)");
                                        _al.Add(amexDashline);
                                        _al.Add("PRTF(BOLD1,1)");
                                        _al.Add(aligndouble("  CREDIT AMOUNT", " : ", (Math.Abs(clsUtil.str2float(drow["APPAMT"].ToString())) * -1).ToString(format), maxdigit));
                                        break;
                                    default:
                                        _al.Add("PRTF(FONT,0)");
                                        _al.Add(amexDashline);
                                        _al.Add("PRTF(BOLD1,1)");
                                        _al.Add(aligndouble("  AUTHORIZED AMOUNT", " : ", (Math.Abs(clsUtil.str2float(drow["APPAMT"].ToString())) * -1).ToString(format), maxdigit));
                                        break;
                                }
                            }
                            else {
                                switch(_enmPrintType) {
                                    case PrintTypeEnum.Void:
                                        _al.Add("PRTF(FONT,0)");
                                        _al.Add(amexDashline);
                                        _al.Add("PRTF(BOLD1,1)");
                                        _al.Add(aligndouble("  VOID AMOUNT", " : ", (clsUtil.str2float(drow["APPAMT"].ToString())).ToString(format), maxdigit));
                                        break;
                                    case PrintTypeEnum.Refund:
                                        _al.Add("PRTF(FONT,0)");
                                        _al.Add(amexDashline);
                                        _al.Add("PRTF(BOLD1,1)");
                                        _al.Add(aligndouble("  CREDIT AMOUNT", " : ", (clsUtil.str2float(drow["APPAMT"].ToString())).ToString(format), maxdigit));
                                        break;
                                    default:
                                        _al.Add("PRTF(FONT,0)");
                                        _al.Add(amexDashline);
                                        _al.Add("PRTF(BOLD1,1)");
                                        _al.Add(aligndouble("  AUTHORIZED AMOUNT", " : ", (clsUtil.str2float(drow["APPAMT"].ToString())).ToString(format), maxdigit));
                                        break;
                                }
                            }


                            _al.Add("PRTF(BOLD1,0)");
                            _al.Add("PRTF(FONT,0)");
                            _al.Add(line);
                        }
                        else
                        {
                            // A non-card payment prints its name and stored amount in the larger
                            // font, then a separator.
                            _al.Add("PRTF(FONT,1)");
                            _al.Add(aligndouble(drow["name"].ToString(), string.Empty, clsUtil.str2float(drow["APPAMT"].ToString()).ToString(format), maxdigit));
                            _al.Add("PRTF(FONT,0)");
                            _al.Add(line);
                        }



                        break;
                }
            }



            // When m_tinfo carries a table pager number, its label and number are printed centered
            // in font 1.
            if(m_tinfo.TablePagerNo != null) {
                _al.Add("");
                _al.Add("PRTF(ALIGN,C)");
                _al.Add("PRTF(FONT,1)");
                _al.Add("PRTF(BOLD1,0)");
                _al.Add(m_tinfo.TablePagerLabel + " : " + m_tinfo.TablePagerNo);
                _al.Add("PRTF(FONT,0)");
                _al.Add("");
            }

            _al.Add("PRTF(FONT,0)");
            _al.Add("PRTF(BOLD1,0)");

            // CF120 field 18 picks the time line: empty or "0" prints the current local time, "1"
            // prints the sale's REG_DATE, and any other value prints no time.
            switch(clsConfig.codevals("CF120", 18)) {
                case "":
                case "0":
                    _al.Add(DateTime.Now.ToString());
                    break;
                case "1":
                    _al.Add(rds.Tables[0].Rows[0]["REG_DATE"].ToString());
                    break;
            }
            _al.Add("");
            _al.Add("PRTF(ALIGN,C)");
            // CF120 field 20 is printed as a centered closing message.
            _al.Add(codevals("CF120", 20));

            _al.Add("PRTF(ALIGN,L)");

            // VN106 receipts also carry strRefundPolicytMsg, centered between blank lines.
            if(vncode == "VN106") {
                _al.Add("PRTF(ALIGN,C)");
                _al.Add("");
                _al.Add(strRefundPolicytMsg);
                _al.Add("");
            }

            //Display Barcode...

            if(clsConfig.codevals("CF120", 13).ToString() == "1") {
                // When CF120 field 13 is "1", these two raw control sequences are added as text
                // lines ahead of the barcode.
                _al.Add(System.Text.Encoding.Default.GetString(new byte[] { 0x1D, 0x68, 0x50 }));
                _al.Add(System.Text.Encoding.Default.GetString(new byte[] { 0x1D, 0x77, 0x02 }));

                // The barcode encodes check_link without its first two characters, and the
                // readable line under it splits the full value after eight characters. For
                // "AB1234567890" the barcode holds "1234567890" and the text reads
                // "AB123456-7890". check_link needs at least 8 characters or Substring throws.
                _al.Add(EpsonESCCommand.PrintBarcode1(EpsonESCCommand.BarcodeType1.CODE128, rds.Tables[0].Rows[0]["check_link"].ToString().Substring(2)));
                _al.Add(rds.Tables[0].Rows[0]["check_link"].ToString().Substring(0, 8) + "-" + rds.Tables[0].Rows[0]["check_link"].ToString().Substring(8));
                _al.Add("");
            }

            // The job always ends with the Customer Copy label, six line feeds and the cut
            // directive.
            _al.Add("Customer Copy");
            _al.Add("PRTF(LINEFEED,6)");
            _al.Add("PRTF(CUT,F)");


            // The DataSet is disposed after every value needed has been copied into _al as text.
            rds.Dispose();
        }

        /// <summary>
        /// Runs cmd and returns the first column of the first row as text. It returns an empty
        /// string when DBSelect reports failure or the result has no table or no row. A database
        /// NULL also comes back empty, because DBNull.ToString returns an empty string, so callers
        /// cannot tell a missing row from an empty value.
        /// </summary>
        private static string SelectBillScalar(SqlCommand cmd) {
            DataSet ds = new DataSet();

            if(DBSelect(cmd, ds) != 0 || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return string.Empty;

            return ds.Tables[0].Rows[0][0].ToString();
        }


    }
}
