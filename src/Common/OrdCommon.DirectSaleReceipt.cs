/*
 * Builds the customer receipt for one sale, identified by its date and number, and either sends it
 * to the receipt printer or renders it to a bitmap. Direct_MakeSaleBill runs one batched query for
 * the sale header, items, item sizes, payment sums and payment rows. It then appends printer
 * commands to a single list in receipt order: store header, card-terminal block, title, check
 * number, items, totals and taxes, payments, pager, void reason and footer. Store settings read
 * through clsConfig decide most layout choices, while the payment rows decide the terminal code
 * vncode that many later sections branch on. Item, tax-ID and tax-value rendering is handed to
 * helper methods that write into the same list, and void receipts have their money values forced
 * negative before any line is built.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using POPs;
using PrintXP.POSPrinter;
using Models;
using System.Data;
using ZENMETOR.Util;

namespace POPsAPI.Common
{
    public partial class OrdCommon    
    {
        /// <summary>
        /// Builds and outputs one sale receipt. A non-empty _sno negates item quantities and limits
        /// the payment rows to that SNO. remBalance is printed as the gift balance unless vncode is
        /// VN200. The vncode argument is only a starting value, because the payment loop can
        /// replace or clear it. Returns the rendered bitmap when getBillImage is true. Returns null
        /// after printing, and also when the query fails.
        /// </summary>
        public Bitmap Direct_MakeSaleBill(string _hdate, string _hno, string _sno, Models.Enum.PrintTypeEnum _enmPrintType, double remBalance, string vncode, POPs.TABLEINFO m_tinfo, PAYINFO _payinfo, bool getBillImage)
        {
            // Number format string used for every money value on the receipt; getformat fills it
            // by reference from setting "110".
            string format_online = string.Empty;

            System.Data.DataSet dsprt = new DataSet();

            clsConfig.getformat("110", ref format_online);
            string empcodeCol = "";
            // Picks which employee column feeds F_GETEMPNAME: SERVER_EMPCODE when field 7 of CF124
            // is "1", otherwise REG_EMPCODE. Only one of these two fixed names is ever
            // concatenated into the SQL.
            if (clsConfig.codevals("CF124", 7) == "1")
                empcodeCol = "SERVER_EMPCODE";
            else
                empcodeCol = "REG_EMPCODE";

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // One command carries five SELECT statements. Their results arrive as dsprt.Tables[0]
            // to [4] in the order they are appended here, and the rest of the method reads them by
            // position, so adding, removing or reordering a SELECT shifts every later table index.
            System.Data.SqlClient.SqlCommand sCmd = new System.Data.SqlClient.SqlCommand();

            // Result set 0, the sale header. SUBTOTAL is AMT minus DC_AMT, so it is already net of
            // discount. TOTALDUE is TAMT as stored.
            sb.AppendLine("SELECT dbo.F_GETEMPNAME("+ empcodeCol +") AS EMPNAME, HDATE, HNO ");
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
            // Result set 1, the item lines. With an SNO the quantity is multiplied by -1, so a
            // stored 2 prints as -2. Otherwise the two queries are the same, and both keep only
            // rows with LNO = 0.
            if (_sno != null && _sno != "")
            {
                sb.AppendLine("SELECT OD.QTY * -1 qty, NAME1, IT.NAME2, OD.SPRICE AS PRICE, LNO ");
                sb.AppendLine(", SDC.DC_AMT, BD.NAME, BD.FILED1, BD.FILED2, OD.SNO, IT.WEIGHTCHK, OD.SPRICE - OD.PRICE AS MPRICE, IsEntertainer ");
                sb.AppendLine(", SUBSTRING(IT.UNIT,3,3) UnitCode, OD.TAX1, OD.TAX2, OD.TAX3 ");
                sb.AppendLine("FROM SALE_D OD ");
                sb.AppendLine("JOIN ITEM IT ON OD.ITEM_SUBMENU = IT.ITEM_CODE ");
                // The LEFT joins keep items that have no discount row; for such items DC_AMT and
                // the BAS_D name fields come back as DBNull.
                sb.AppendLine("LEFT OUTER JOIN SALE_DC SDC ON OD.HDATE = SDC.HDATE AND OD.HNO = SDC.HNO AND SDC.SALE_DID = OD.SNO ");
                sb.AppendLine("LEFT OUTER JOIN BAS_D BD ON BD.BASH_CODE = LEFT(SDC.BAS_DC, 2) AND BD.BASD_CODE = RIGHT(SDC.BAS_DC, 3) ");
                sb.AppendLine("WHERE OD.HDATE = @hdate AND OD.HNO = @hno AND LNO = 0 ");
                sb.AppendLine("");
            }
            else
            {
                sb.AppendLine("SELECT OD.QTY, NAME1, IT.NAME2, OD.SPRICE AS PRICE, LNO ");
                sb.AppendLine(", SDC.DC_AMT, BD.NAME, BD.FILED1, BD.FILED2, OD.SNO, IT.WEIGHTCHK, OD.SPRICE - OD.PRICE AS MPRICE, IsEntertainer ");
                sb.AppendLine(", SUBSTRING(IT.UNIT,3,3) UnitCode, OD.TAX1, OD.TAX2, OD.TAX3 ");
                sb.AppendLine("FROM SALE_D OD ");
                sb.AppendLine("JOIN ITEM IT ON OD.ITEM_SUBMENU = IT.ITEM_CODE ");
                sb.AppendLine("LEFT OUTER JOIN SALE_DC SDC ON OD.HDATE = SDC.HDATE AND OD.HNO = SDC.HNO AND SDC.SALE_DID = OD.SNO ");
                sb.AppendLine("LEFT OUTER JOIN BAS_D BD ON BD.BASH_CODE = LEFT(SDC.BAS_DC, 2) AND BD.BASD_CODE = RIGHT(SDC.BAS_DC, 3) ");
                sb.AppendLine("WHERE OD.HDATE = @hdate AND OD.HNO = @hno AND LNO = 0 ");

                sb.AppendLine("");
            }
            // Result set 2, the item sizes. The inner joins drop any line whose size has no
            // ITEM_SIZE or BAS_D match, and the rows are ordered by LNO.
            sb.AppendLine("SELECT OD.HDATE, OD.HNO, OD.SNO, OD.LNO, BD.NAME AS NAME ");
            sb.AppendLine("FROM SALE_D OD");
            sb.AppendLine("JOIN ITEM_SIZE MS ON OD.ITEM_CODE = MS.ItemCode AND MS.SizeCode=OD.ItemSize");
            sb.AppendLine("JOIN BAS_D BD ON OD.ItemSize = BD.BASH_CODE + CONVERT(VARCHAR, BD.BASD_CODE)");
            sb.AppendLine("WHERE OD.HDATE = @hdate AND OD.HNO = @hno");
            sb.AppendLine("ORDER BY OD.LNO");
            sb.AppendLine("");
            // Result set 3, the payment sums. Because of GROUP BY PAY_TYPE, each row holds one pay
            // type's sum in its own column and zero in the others. Example: cash 10 and card 25
            // give two rows, (10,0,0,0,0,0) and (0,25,0,0,0,0). Only rows with recall_end NULL and
            // APPAMT above zero are counted.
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
            // Result set 4, the payment rows that drive the vncode choice and the payment section.
            // The CREDIT join matches only when the pay type's BAS_D name is GIFT, so RE_AMT
            // (issued minus used) is DBNull for every other pay type.
            if (_sno != null && _sno != "")
            {
                sb.AppendLine("SELECT OA.SNO, BD.NAME, APPAMT, APPTYPE, IDSTR, APPNO, CARDCOMPANY_NAME ");
                sb.AppendLine(", (CR.IS_AMT - CR.US_AMT) AS RE_AMT, COMPANYNO, IN_NAME, EXPDATE, CARDSWIP, CARDCOMPANY_CODE, FIELD4, FIELD12, APPDATE, PAY_TYPE ");
                sb.AppendLine("FROM SALE_AC OA ");
                sb.AppendLine("JOIN BAS_D BD ON OA.pay_TYPE = BASH_CODE + CONVERT(VARCHAR(4),BASD_CODE) ");
                sb.AppendLine("LEFT OUTER JOIN CREDIT CR ON CR.CREDIT_NO = OA.IDSTR AND BD.NAME = 'GIFT' ");
                sb.AppendLine("WHERE OA.HDATE = @hdate AND OA.HNO = @hno AND OA.SNO = @sno ");
                // The Value assignment replaces the object passed to AddWithValue, so @sno carries
                // the string. The null check can fall back to empty, although this branch is only
                // entered with a non-empty _sno.
                sCmd.Parameters.AddWithValue("@sno", System.Data.SqlDbType.Char).Value = (_sno == null ? string.Empty : _sno);
            }
            else
            {
                // Without an SNO, every payment row of the sale is returned.
                sb.AppendLine("SELECT OA.SNO, BD.NAME,BD.FILED20,APPAMT,APPTYPE,IDSTR,APPNO,CARDCOMPANY_NAME");
                sb.AppendLine(", (CR.IS_AMT - CR.US_AMT) AS RE_AMT, COMPANYNO, IN_NAME, EXPDATE, CARDSWIP, CARDCOMPANY_CODE,field4, FIELD4, FIELD12, APPDATE, PAY_TYPE ");
                sb.AppendLine("FROM SALE_AC OA");
                sb.AppendLine("JOIN BAS_D BD ON OA.pay_TYPE = BASH_CODE + CONVERT(VARCHAR(4),BASD_CODE)");
                sb.AppendLine("LEFT OUTER JOIN CREDIT CR ON CR.CREDIT_NO = OA.IDSTR AND BD.NAME = 'GIFT' ");
                sb.AppendLine("WHERE OA.HDATE = @hdate AND OA.HNO = @hno ");
            }

            // Both keys are bound as parameters and shared by all five SELECTs in the batch.
            sCmd.Parameters.AddWithValue("@hdate", System.Data.SqlDbType.Char).Value = _hdate;
            sCmd.Parameters.AddWithValue("@hno", System.Data.SqlDbType.Char).Value = _hno;
            sCmd.CommandText = sb.ToString();

            // Any non-zero result from DBSelect counts as failure. The method logs it and returns
            // null before any receipt content is built.
            if (clsDBProcess.DBSelect(sCmd, dsprt, true) != 0)
            {
                clsUtil.writeerrlog("Error");
                return null;
            }

            // Every Rows[0] read below requires the header row to exist; an empty table 0 makes
            // the indexer throw.
            double dpAmt = clsUtil.str2float(dsprt.Tables[0].Rows[0]["DC_AMT"].ToString());

            // Money values are kept as formatted strings. Later totals are parsed back from these
            // strings, so they carry the rounding of format_online.
            string strDpAmt = dpAmt.ToString(format_online);
            double tax1 = clsUtil.str2float(dsprt.Tables[0].Rows[0]["TAX1"].ToString());
            double tax2 = clsUtil.str2float(dsprt.Tables[0].Rows[0]["TAX2"].ToString());
            double tax3 = clsUtil.str2float(dsprt.Tables[0].Rows[0]["TAX3"].ToString());
            double tax4 = clsUtil.str2float(dsprt.Tables[0].Rows[0]["DEL_CHARGE_TAX"].ToString());
            double tax5 = clsUtil.str2float(dsprt.Tables[0].Rows[0]["SURCHARGE_TAX"].ToString());

            dpAmt = clsUtil.str2float(dsprt.Tables[0].Rows[0]["TOTALDUE"].ToString());
            string strTotalDue = dpAmt.ToString(format_online);

            dpAmt = clsUtil.str2float(dsprt.Tables[0].Rows[0]["SUBTOTAL"].ToString());
            string strSubTotal = dpAmt.ToString(format_online);

            dpAmt = clsUtil.str2float(dsprt.Tables[0].Rows[0]["TIP_AMT"].ToString());
            string strTipAmt = dpAmt.ToString(format_online);

            dpAmt = clsUtil.str2float(dsprt.Tables[0].Rows[0]["DEL_CHARGE"].ToString());
            string strDelCh = dpAmt.ToString(format_online);

            dpAmt = clsUtil.str2float(dsprt.Tables[0].Rows[0]["SURCHARGE"].ToString());
            string strSurchg = dpAmt.ToString(format_online);

            // Tax metadata passed to both WriteTaxIDs and WriteTaxValues, so the tax-ID lines and
            // the tax amounts use the same source.
            var taxinfo = Helper.Util.GetTaxesInfo();


            // For voids, every printed amount is made negative. A string gets a leading "-" only
            // if it lacks one, so "12.50" becomes "-12.50" and "-3.00" is left alone. The numeric
            // taxes are negated only when they are positive.
            if (_enmPrintType == Models.Enum.PrintTypeEnum.Void)
            {
                if (strDpAmt.StartsWith("-") == false) strDpAmt = "-" + strDpAmt;
                if (tax1 > 0) tax1 = tax1 * -1;
                if (tax2 > 0) tax2 = tax2 * -1;
                if (tax3 > 0) tax3 = tax3 * -1;
                if (tax4 > 0) tax4 = tax4 * -1;               
                if (tax5 > 0) tax5 = tax5 * -1;

                if (strTotalDue.StartsWith("-") == false) strTotalDue = "-" + strTotalDue;
                if (strSubTotal.StartsWith("-") == false) strSubTotal = "-" + strSubTotal;
                if (strTipAmt.StartsWith("-") == false) strTipAmt = "-" + strTipAmt;
                if (strDelCh.StartsWith("-") == false) strDelCh = "-" + strDelCh;
                if (strSurchg.StartsWith("-") == false) strSurchg = "-" + strSurchg;
            }           

            // The receipt is this list. Each entry from GetContent holds a command kind (FORMAT,
            // FONT, STR, IMAGE, BARCODE), an option and a text, and the order of Add calls is the
            // order on paper.
            List<String[]> line = new List<string[]>();
            line.Clear();

            // The builder is constructed over the same list, so builder calls such as AddLine and
            // AddRichString take their place among the direct Add calls in sequence.
            var builder = new Helper.ReceiptBuilder<DocumentPrinter>(line);

            // The logo image command is added first, and only when field 0 of CF121 is "1".
            if (clsConfig.codevals("CF121", 0) == "1")
            {
                line.Add(DocumentPrinter.GetContent("IMAGE", "", ""));
            }
            line.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));

            line.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
            // Store name in FONT2 from CF100 field 1, then FONT1 for the address-style lines. Each
            // following line is printed only when its setting is non-empty.
            line.Add(DocumentPrinter.GetContent("STR", "STORENAME", clsConfig.codevals("CF100", 1)));
            line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            if (clsConfig.codevals("CF100", 4).Length > 0)
                line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 4)));
            // Three CF100 fields are joined with single spaces and printed when any one of them is
            // non-empty, so empty fields leave extra spaces in the line.
            if (clsConfig.codevals("CF100", 11).Length > 0 || clsConfig.codevals("CF100", 12).Length > 0 || clsConfig.codevals("CF100", 5).Length > 0)
                line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 11) + " " + clsConfig.codevals("CF100", 12) + " " + clsConfig.codevals("CF100", 5)));
            if (clsConfig.codevals("SR102", 1).Length > 0)
                line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("SR102", 1)));


            // This loop settles vncode for the rest of the receipt. Each card row (PY101) sets it
            // from CF143 field 1, each cash row (PY100) clears it, and other pay types leave it
            // alone. The last card or cash row wins: card then cash gives empty, and cash then
            // card gives the configured code. With neither type present, the caller's value stays.
            foreach (DataRow dr in dsprt.Tables[4].Rows)
            {
                if (dr["PAY_TYPE"].ToString() == "PY101")
                {							
                	vncode = clsConfig.codevals("CF143", 1);
                    switch (vncode)
                    {
                        case "VN106":

                            // APPDATE is cut by fixed positions: year 0-3, month 4-5, day 6-7,
                            // hour 8-9, minute 10-11, second 12-13. It is printed as
                            // month/day/year hh:mm:ss. A non-empty value shorter than 14
                            // characters makes Substring throw ArgumentOutOfRangeException.
                            if (dr["APPDATE"].ToString() != string.Empty)
                            {
                                string s = dr["APPDATE"].ToString();
                                string year = s.Substring(0, 4);
                                string month = s.Substring(4, 2);
                                string day = s.Substring(6, 2);
                                string hr = s.Substring(8, 2);
                                string min = s.Substring(10, 2);
                                string sec = s.Substring(12, 2);
                                line.Add(DocumentPrinter.GetContent("STR", "", ""));
                                // On a void the approval time is prefixed with message 6259 and a
                                // colon. This line is written once per card row that has an
                                // APPDATE.
                                if (_enmPrintType == Models.Enum.PrintTypeEnum.Void)
                                {
                                    line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6259") + " : " + month + " /" + day + "/" + year + " " + hr + ":" + min + ":" + sec));
                                }
                                else
                                {
                                    line.Add(DocumentPrinter.GetContent("STR", "", month + "/" + day + "/" + year + " " + hr + ":" + min + ":" + sec));
                                }
                            }
                            break;
                    }
                }
                if (dr["PAY_TYPE"].ToString() == "PY100")
                {
                    vncode = string.Empty;
                }
            }
            // After the loop, a VN106 receipt gets one two-column line with the CF143 field 5
            // value under label 6255 and the field 3 value under label 6260.
            switch (vncode)
            {
                case "VN106":
                    line.Add(DocumentPrinter.GetContent("STR", "", ""));
                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6255") + " : " + clsConfig.codevals("CF143", 5), clsConfig.getprintmsg("6260") + " : " + clsConfig.codevals("CF143", 3))));
                    break;
            }

            line.Add(DocumentPrinter.GetContent("STR", "", ""));

            // Demo activations get a reversed bold banner, after which the font is reset to FONT1.
            if (POPsMiddleEast_Certify.Helper.ActiviationHelper.GetInfo().Type == POPsMiddleEast_Certify.Helper.KeyStatus.Demo)
            {
                line.Add(DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                line.Add(DocumentPrinter.GetContent("STR", "REVR", "This is demo version." + "    "));
                line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                line.Add(DocumentPrinter.GetContent("STR", "", ""));
            }

            line.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
            // Title line chosen by print type: Cancel 1443, Reprint 6047, Void 5373, Refund 1766.
            // Any other print type adds no title. Both vncode branches currently produce the same
            // titles.
            switch (vncode)
            {
                case "VN105":
                case "VN103":
                    switch(_enmPrintType)
                    {
                        case Models.Enum.PrintTypeEnum.Cancel:
                            line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1443"))); 
                            break;
                        case Models.Enum.PrintTypeEnum.Reprint:
                            line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6047"))); 
                            break;
                        case Models.Enum.PrintTypeEnum.Void:
                            line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5373"))); 
                            break;
                        case Models.Enum.PrintTypeEnum.Refund:
                            line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1766")));
                            break;
                    }
                    break;
                default:
                    switch(_enmPrintType)
                    {
                        case Models.Enum.PrintTypeEnum.Cancel:
                            line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1443"))); 
                            break;
                        case Models.Enum.PrintTypeEnum.Reprint:
                            line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6047"))); 
                            break;
                        case Models.Enum.PrintTypeEnum.Void:
                            line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("5373"))); 
                            break;
                        case Models.Enum.PrintTypeEnum.Refund:
                            line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1766")));
                            break;
                    }
                    break;
            }

            line.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
            line.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            line.Add(DocumentPrinter.GetContent("STR", "", ""));
            
            // The masked check number is centred in FONT2 unless vncode is VN105 or VN103, or
            // field 19 of CF120 is "1". The format is reset to NEAR afterwards so the following
            // lines are left-aligned again.
            switch (vncode)
            {
                case "VN105":
                case "VN103":
                    break;
                default:
                    if (clsConfig.codevals("CF120", 19) != "1")
                    {
                        line.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                        line.Add(DocumentPrinter.GetContent("STR", "", MaskCheckNo(dsprt.Tables[0].Rows[0]["check_link"].ToString())));
                        line.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                        line.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                        line.Add(DocumentPrinter.GetContent("STR", "", ""));
                    }
                    break;
            }
            // VN105 and VN103 print a terminal block. The merchant ID comes from CF143 field 4 for
            // VN105 and from _payinfo.MerchantID for VN103. Next come the current time and the POS
            // id, then the invoice number (with the approval number for VN103). Every other code
            // prints only the POS id, right-aligned with an empty left column.
            switch (vncode)
            {
                case "VN105":
                case "VN103":
                    line.Add(DocumentPrinter.GetContent("STR", "", ""));
                    line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    switch(vncode)
                    {
                        case "VN105":
                            line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6255") + " : " + clsConfig.codevals("CF143", 4)));
                            break;
                        case "VN103":
                            line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6255") + " : " + _payinfo.MerchantID));
                            break;
                    }
                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(DateTime.Now.ToString(), clsConfig.getprintmsg("6256") + " : " + clsUtil.getposid())));
                    switch(vncode)
                    {
                        case "VN105":
                            line.Add(DocumentPrinter.GetContent("STR", "", "Inv # : " + _payinfo.InvoiceNum));
                            break;
                        case "VN103":
                            line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6225") + " #: " + _payinfo.strappno, clsConfig.getprintmsg("6257") + " #: " + _payinfo.InvoiceNum)));
                            break;
                    }
                    break;
                default:
                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("", clsConfig.getprintmsg("6256") + " : " + clsUtil.getposid())));
                    break;
            }

            // Second header line keyed on BUSI_TYPE, with the employee name always on the right. E
            // shows label 5451, T shows the table name, R shows 1137, C shows 1136, and any other
            // value shows the table name. Field 11 of CF124 set to "1" blanks the left side, but
            // only for E and T.
            if (dsprt.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "E")
            {
                if (clsConfig.codevals("CF124", 11) != "1")
                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5451"), dsprt.Tables[0].Rows[0]["EMPNAME"].ToString())));
                else
                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", dsprt.Tables[0].Rows[0]["EMPNAME"].ToString())));
            }
            else if (dsprt.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "T")
            {
                if (clsConfig.codevals("CF124", 11) != "1")
                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(dsprt.Tables[0].Rows[0]["TABLENAME"].ToString(), dsprt.Tables[0].Rows[0]["EMPNAME"].ToString())));
                else
                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", dsprt.Tables[0].Rows[0]["EMPNAME"].ToString())));
            }
            else if (dsprt.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "R")
            {
                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1137"), dsprt.Tables[0].Rows[0]["EMPNAME"].ToString())));
            }
			else if (dsprt.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "C")
            {
                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1136"), dsprt.Tables[0].Rows[0]["EMPNAME"].ToString())));
            }
            else
            {
                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(dsprt.Tables[0].Rows[0]["TABLENAME"].ToString(), dsprt.Tables[0].Rows[0]["EMPNAME"].ToString())));
            }

            line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            line.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
            
            // When WriteTaxIDs reports that it wrote something, one blank line is added before the
            // items.
            if (WriteTaxIDs(line, taxinfo))
                builder.AddLine(1);
            
            // Item layout from CF120 field 2. F1101 selects the two-line printers; F1100 and any
            // other value select the single-line ones. Field 10 set to "1" switches either choice
            // to its "2" variant. Each variant reads dsprt and the print type.
            switch (clsConfig.codevals("CF120", 2))	
            {
                case "F1100":
                    if (clsConfig.codevals("CF120", 10) == "1")	Item_Print2(dsprt, line, _enmPrintType, "R");
                    else Item_Print(dsprt, line, _enmPrintType, "R");
                    break;
                case "F1101":
                    if (clsConfig.codevals("CF120", 10) == "1")	Item_2Line_Print2(dsprt, line, _enmPrintType);
                    else Item_2Line_Print(dsprt, line, _enmPrintType);
                    break;
                default:
                    if (clsConfig.codevals("CF120", 10) == "1")	Item_Print2(dsprt, line, _enmPrintType, "R");
                    else Item_Print(dsprt, line, _enmPrintType, "R");
                    break;
            }

            line.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
            line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            // The first total rebuilds the pre-discount amount as SUBTOTAL plus DC_AMT, which
            // equals AMT. Example: AMT 50.00 and DC_AMT 5.00 give SUBTOTAL 45.00, and 50.00 is
            // printed. On a void, -45.00 plus -5.00 prints -50.00.
            line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1595") + " : ", (clsUtil.str2float(strSubTotal) + clsUtil.str2float(strDpAmt)).ToString(format_online))));
            // The discount and the net subtotal are shown only when the discount parses to a
            // non-zero value; otherwise the first total already equals the net amount.
            if (clsUtil.str2float(strDpAmt) != 0)
            {
                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1612") + " : ", strDpAmt)));
                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1645") + " : ", strSubTotal)));
            }
            // Surcharge, delivery charge and tip each get a line only when non-zero, and the void
            // sign is already applied to each.
            if (clsUtil.str2float(strSurchg) != 0)
                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1376") + " : ", strSurchg)));
            if (clsUtil.str2float(strDelCh) != 0)
                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1517") + " : ", strDelCh)));
            if (clsUtil.str2float(strTipAmt) != 0)
                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5257") + " : ", strTipAmt)));						
                                
            // Tax lines use the possibly negated tax1 to tax5, where tax4 and tax5 are the
            // delivery and surcharge taxes.
            WriteTaxValues(line, taxinfo, tax1, tax2, tax3, tax4, tax5);

            line.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

            // Looks up the sale's customer code, excluding the code '10000000'. The date and
            // number pass through EscapeSqlLiteral before being placed inside the quoted literals.
            // The result is used only by the POINT payment section.
            string customerCode = clsDBProcess.DBSelect("select customer_code from sale_h " + System.Environment.NewLine +
                "where hdate = '" + EscapeSqlLiteral(_hdate) + "' and hno = '" + EscapeSqlLiteral(_hno) + "'  " + System.Environment.NewLine + 
                "and not (customer_code = '10000000')", true);

            // Payment section, one block per row of table 4, chosen by the uppercased BAS_D name:
            // CARD, GIFT, POINT or CASH. Any other name prints the name and the amount.
            foreach (DataRow dr in dsprt.Tables[4].Rows)
            {
                switch (dr["NAME"].ToString().ToUpper())
                {
                    case "CARD":
                        line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                        // The card amount is printed as minus its absolute value, so both 25.00
                        // and -25.00 show as -25.00. VN106 prefixes the row's FIELD4 to the label.
                        switch (vncode)
                        {
                            case "VN106":
                                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                                Str2Content(dr["FIELD4"].ToString() + " " + clsConfig.getprintmsg("5198") + " : ",
                                (Math.Abs((clsUtil.str2float(dr["APPAMT"].ToString()))) * -1).ToString(format_online))));
                                break;
                            default:
                                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5198") + " : ", (Math.Abs((clsUtil.str2float(dr["APPAMT"].ToString()))) * -1).ToString(format_online))));
                                break;
                        }
                                
                        line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                        // The card number is printed as twelve asterisks followed by what
                        // CreditInfo.creditlast4digit returns for IDSTR. VN106 labels it with
                        // FIELD12 and the card company name instead of message 6239.
                        if (!string.IsNullOrEmpty(dr["IDSTR"].ToString()))
                        {
                            switch (vncode)
                            {
                                case "VN106":
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                                    Str2Content("    " + dr["FIELD12"].ToString() + " " + dr["CARDCOMPANY_NAME"].ToString() + " : ", "************" + CreditInfo.creditlast4digit(dr["IDSTR"].ToString()))));
                                    break;
                                default:
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6239") + " : ", "************" + CreditInfo.creditlast4digit(dr["IDSTR"].ToString()))));
                                    break;
                            }
                        }
                                    
                        // When an expiry is stored, only the fixed mask XX/XX is printed, never
                        // the value.
                        if (!string.IsNullOrEmpty(dr["EXPDATE"].ToString()))
                        {
                            line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5537") + " : ", "XX/XX")));
                        }

                        // The cardholder name is printed only when one is stored and field 17 of
                        // CF120 is "1".
                        if (!string.IsNullOrEmpty(dr["IN_NAME"].ToString()) && clsConfig.codevals("CF120",17) == "1")
                        {
                            line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6240") + " : ", dr["IN_NAME"].ToString())));
                        }

                        // The card company gets its own line except for VN106, which already shows
                        // the name in the card-number label.
                        if (!string.IsNullOrEmpty(dr["CARDCOMPANY_NAME"].ToString()) && vncode != "VN106")
                        {
                            line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6241") + " : ", dr["CARDCOMPANY_NAME"].ToString())));
                        }

                        if (!string.IsNullOrEmpty(dr["APPNO"].ToString()))
                        {
                            // Approval numbers longer than 12 characters keep their last 12, so a
                            // 15-character value drops its first three. VN103 prints
                            // _payinfo.AuthCode instead of the stored number, but still only when
                            // APPNO is non-empty.
                            string strApNo = dr["APPNO"].ToString();
                            if (strApNo.Length > 12) strApNo = strApNo.Substring(strApNo.Length - 12, 12);
                            switch (vncode)
                            {
                                case "VN106":
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5896") + " : ", strApNo)));
                                    break;
                                case "VN105":
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6242") + " : ", strApNo))); 
                                    break;
                                case "VN103":
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6243") + " : ", _payinfo.AuthCode)));
                                    break;
                                default:
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6244") + " : ", strApNo))); 
                                    break;
                            }
                        }
                                    
                        line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                    
                        // When APPTYPE is "2" the total is printed as minus its absolute value;
                        // otherwise APPAMT prints as stored. In both cases the label follows the
                        // print type: 6270 for Void, 6227 for Refund, 6245 otherwise.
                        if (dr["APPTYPE"].ToString() == "2")
                        {
                            line.Add(DocumentPrinter.GetContent("FORMAT", "FAR", ""));
                            line.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                            line.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                            line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                            switch(_enmPrintType)
                            {
                                case Models.Enum.PrintTypeEnum.Void:
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6270") + " : ", (Math.Abs((clsUtil.str2float(dr["APPAMT"].ToString()))) * -1).ToString(format_online))));
                                    break;
                                case Models.Enum.PrintTypeEnum.Refund:
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6227") + " : ", (Math.Abs((clsUtil.str2float(dr["APPAMT"].ToString()))) * -1).ToString(format_online))));
                                    break;
                                default:
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6245") + " : ", (Math.Abs((clsUtil.str2float(dr["APPAMT"].ToString()))) * -1).ToString(format_online))));
                                    break;
                            }
                        }
                        else
                        {
                            line.Add(DocumentPrinter.GetContent("FORMAT", "FAR", ""));
                            line.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                            line.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                            line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                            switch(_enmPrintType)
                            {
                                case Models.Enum.PrintTypeEnum.Void:
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6270") + " : ", clsUtil.str2float(dr["APPAMT"].ToString()).ToString(format_online))));
                                    break;
                                case Models.Enum.PrintTypeEnum.Refund:
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6227") + " : ", clsUtil.str2float(dr["APPAMT"].ToString()).ToString(format_online))));
                                    break;
                                default:
                                    line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6245") + " : ", clsUtil.str2float(dr["APPAMT"].ToString()).ToString(format_online))));
                                    break;
                            }
                        }
                        line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        line.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                        break;
                    // Gift block: amount in FONT3, then the card id. The remaining balance comes
                    // from RE_AMT of the joined CREDIT row when vncode is VN200, and from the
                    // caller's remBalance for any other code.
                    case "GIFT":
                        switch (vncode)
                        {
                            default:
                                line.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1886"), clsUtil.str2float(dr["APPAMT"].ToString()).ToString(format_online))));
                                line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1534") + " : ", dr["IDSTR"].ToString())));
                                switch(vncode.ToUpper())
                                {
                                    case "VN200":
                                        line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5070") + " : ", clsUtil.str2float(dr["RE_AMT"].ToString()).ToString(format_online))));
                                        break;
                                    default:
                                        line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5070") + " : ", clsUtil.str2float(remBalance).ToString(format_online))));
                                        break;
                                }
                                line.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                                break;
                        }
                        break;
                    case "POINT":
                        #region PointPrintOut
                        // Reads the customer's point balance (addpoint minus usepoint) with the
                        // escaped customer code. The amount line, which shows this row's APPAMT
                        // rather than the balance, is printed only when the lookup returns a
                        // non-empty result; the separator line is always printed.
                        string strMemberPoint = clsDBProcess.DBSelect("select (addpoint - usepoint) from customer where customer_code = '" + EscapeSqlLiteral(customerCode) + "'", true);
                        if (!string.IsNullOrEmpty(strMemberPoint))
                        {
                            line.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                            line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5308"), clsUtil.str2float(dr["APPAMT"].ToString()).ToString(format_online))));
                            line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                        line.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                        #endregion
                        break;
                    case "CASH":
                        #region Cash
                            // Cash prints the pay type's own BAS_D name and the amount in FONT3,
                            // then resets to FONT1.
                            line.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                            line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(dr["NAME"].ToString(), clsUtil.str2float(dr["APPAMT"].ToString()).ToString(format_online))));
                            line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        line.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                        #endregion
                        break;
                    // Any other pay type prints its name and amount in FONT3 and does not reset
                    // the font here; the next block or the FONT1 command after the loop does that.
                    default:
                        line.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                        line.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(dr["NAME"].ToString(), clsUtil.str2float(dr["APPAMT"].ToString()).ToString(format_online))));
                        line.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                        break;
                }
            }

            // A table pager number, when set, is centred in FONT3 with its label, and the font and
            // alignment are then restored.
            if (m_tinfo.TablePagerNo != null)
            {
                line.Add(DocumentPrinter.GetContent("STR", "", ""));
                line.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                line.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                line.Add(DocumentPrinter.GetContent("STR", "MEMO", m_tinfo.TablePagerLabel + " : " + m_tinfo.TablePagerNo + "\n"));
                line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                line.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                line.Add(DocumentPrinter.GetContent("STR", "", ""));
            }

            line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            // Void reason lookup in REASON_H with HTYPE 'V', keyed by the sale date and number
            // joined with no separator. The reason is added left-aligned through the builder,
            // after label 6731.
            if (_enmPrintType == Models.Enum.PrintTypeEnum.Void)
            {
                var reason = clsDBProcess.DBSelect(string.Format("SELECT NOTE FROM REASON_H WHERE HTYPE='V' AND HDATE_LINK='{0}'", EscapeSqlLiteral(_hdate + _hno)), true);
                builder.AddRichString(clsConfig.getprintmsg("6731") + ": " + reason, 1, 1, Helper.Alignment.Left, "");
                builder.AddLine(1);
            }

            // Except for VN105 and VN103, a timestamp is printed. When field 18 of CF120 is empty
            // or "0" it is the current time; when it is "1" it is the header's REG_DATE. Any other
            // value prints no timestamp.
            switch (vncode)
            {
                case "VN105":
                case "VN103":
                    break;
                default:
                    switch (clsConfig.codevals("CF120", 18))
                    {
                        case "":
                        case "0":
                            line.Add(DocumentPrinter.GetContent("STR", "", DateTime.Now.ToString()));
                            break;
                        case "1":
                            line.Add(DocumentPrinter.GetContent("STR", "", dsprt.Tables[0].Rows[0]["REG_DATE"].ToString()));
                            break;
                    }
                    break;
            }

            // VN105 and VN103 close with centred message 6248 in FONT2. Every other code prints
            // the centred memo text from CF120 field 20.
            switch (vncode)
            {
                case "VN105":
                case "VN103":
                    line.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    line.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                    line.Add(DocumentPrinter.GetContent("STR", "", ""));
                    line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6248")));
                    line.Add(DocumentPrinter.GetContent("STR", "", ""));
                    break;
                default:
                    line.Add(DocumentPrinter.GetContent("STR", "", ""));
                    line.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    line.Add(DocumentPrinter.GetContent("STR", "MEMO", clsConfig.codevals("CF120", 20)));
                    line.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                    break;
            }


            // VN106 adds the member text strRefundPolicytMsg as a centred memo.
            switch (vncode)
            {
                case "VN106":
                    line.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    line.Add(DocumentPrinter.GetContent("STR", "", ""));
                    line.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundPolicytMsg));
                    line.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                    break;
            }

            // VN103 adds the member text strRefundMsg_NETePay as a centred memo.
            switch (vncode)
            {
                case "VN103":
                    line.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    line.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg_NETePay));
                    line.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                    break;
            }

            // When field 13 of CF120 is "1", a CODE39 barcode of the check link is printed.
            if (clsConfig.codevals("CF120", 13) == "1")
            {
                line.Add(DocumentPrinter.GetContent("BARCODE", "CODE39", dsprt.Tables[0].Rows[0]["check_link"].ToString()));
            }

            // VN105 and VN103 add centred message 6271 between blank lines.
            switch(vncode)
            {
                case "VN105":
                case "VN103":
                    line.Add(DocumentPrinter.GetContent("STR", "", ""));
                    line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    line.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6271")));
                    line.Add(DocumentPrinter.GetContent("STR", "", ""));
                    break;
            }

            // Every receipt ends with centred message 6251 and a blank line.
            line.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            line.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            line.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6251")));
            line.Add(DocumentPrinter.GetContent("STR", "", ""));

            // The printer object is built for the port configured under "R00", in LINE print mode.
            DocumentPrinter prnr = new DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00")), CALDEFEN.clsPOSPrint.PRINTTYPE.LINE, "R00");
            Bitmap bm = null;
            
            // Image path: the list is rendered to a bitmap and returned. The finally block
            // disposes the printer even when GetBitmap throws.
            if (getBillImage)
            {
                try
                {
                    bm = prnr.GetBitmap(line);
                }
                finally 
                {
                    prnr.Dispose();
                }
            }
            else
            {
                // Print path: one copy is sent, the printer and the dataset are disposed, and bm
                // stays null, so the method returns null.
                prnr.PrintData(line, 1);
                prnr.Dispose();
                dsprt.Dispose();
            }
            return bm;           
        }
    }
     
}
