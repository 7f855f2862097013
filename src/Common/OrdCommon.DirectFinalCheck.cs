/*
 * Builds the final bill or receipt for one sale, identified by _hdate and _hno, as a list of
 * printer commands, then prints it, emails it or renders it to a bitmap. Direct_MakeFinalCheck
 * first gathers customer, staff and point values through SelectSingleValue. It then runs one
 * batched query whose seven result tables (header, items, sizes, sub-lines, modifiers, payments,
 * account balance) are read by index. Header, items, totals, payments, gift card, service provider
 * and footer entries are appended in print order, and store config values and the payment's vncode
 * decide which blocks appear. Along the way it sets Chip, Swiped and strcodeCP on _pay and
 * serviceProvider on m_tinfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ZENMETOR.Util;
using Models;
using Models.Enum;
using POPsMiddleEast_Certify.Helper;
using PrintXP.POSPrinter;
using CALDEFEN;
using POPs;
using POPsAPI.Helper;
using System.Windows.Forms;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// Returns a bitmap only when getRecepitImage is true. Every other path returns null:
        /// sending to a printer, emailing, producing no output, or a failed batched query. Reprint
        /// adds a reprint banner. Customer selects customer-copy wording instead of the merchant
        /// signature lines. chgPay with a non-CARD _type adds paid and balance lines. remBalance is
        /// the gift balance shown unless vncode is VN200, and posID is printed next to the terminal
        /// label.
        /// </summary>
        public Bitmap Direct_MakeFinalCheck(string _hdate, string _hno, string _type, PAYINFO _pay, bool Reprint,
            PrintTypeEnum _enmPrintType, bool chgPay, bool Customer, double remBalance, string vncode, TABLEINFO m_tinfo, string posID = null, bool getRecepitImage = false)
        {
            // Numeric format read from config code 110 by reference. Amounts on the receipt are
            // formatted with it, except the foreign-currency total and the cash tender and paid
            // lines, which use Util.GetCurrencyFormat.
            string m_sStrTail = string.Empty;
            // Becomes true once a card payment row has been printed. Together with vncode VN106 it
            // adds the refund policy memo near the footer.
            bool Issue = false;

            clsConfig.getformat("110", ref m_sStrTail);
            // Customer code of the sale. When the code is '10000000' or the sale has no header
            // row, SelectSingleValue yields an empty string, and the customer, points, CMM and
            // mail lookups below run with that empty value.
            string strCustCode =
                SelectSingleValue(
                    "SELECT CUSTOMER_CODE FROM SALE_H " + Environment.NewLine +
                    "WHERE HDATE = @p0 AND HNO = @p1  " + Environment.NewLine +
                    "AND NOT (CUSTOMER_CODE = '10000000')", _hdate, _hno);

            // Column names cannot be SQL parameters, so this value is concatenated into two query
            // texts. It comes only from these two literals, chosen by CF124 value 7; the same flag
            // later picks the header layout.
            string EmpField = string.Empty;
            if (clsConfig.codevals("CF124", 7) == "1")
                EmpField = "SERVER_EMPCODE";
            else
                EmpField = "REG_EMPCODE";

            // Resolves the chosen employee code of the sale to a name through dbo.F_GETEMPNAME,
            // staging it in a CHAR(6) variable first. The name is printed beside the table label
            // only when CF124 value 7 is "1".
            var serverAndClerk =
                SelectSingleValue(
                    "DECLARE @SERVER CHAR(6) " + Environment.NewLine +
                    "SELECT @SERVER = (select " + EmpField + " FROM SALE_H " + Environment.NewLine +
                    "WHERE HDATE = @p0 AND HNO = @p1)  " + Environment.NewLine +
                    "SELECT dbo.F_GETEMPNAME(@SERVER) ", _hdate, _hno);

            // Customer's current point balance, ADDPOINT minus USEPOINT. It is printed in the
            // customer block only when it parses above zero.
            var strCustPoint =
                SelectSingleValue(
                    "SELECT (ADDPOINT - USEPOINT) AS POINT FROM CUSTOMER WHERE CUSTOMER_CODE = @p0",
                    strCustCode);

            // Points added by this sale, taken from the sale header rather than the customer row.
            // This line is also shown only when the value is above zero.
            string AddPoint =
                SelectSingleValue(
                    "SELECT ADDPOINT FROM SALE_H WHERE HDATE = @p0 AND HNO = @p1",
                    _hdate, _hno);

            // The customer fields default to empty. If the lookup fails or finds no row,
            // strCustomerCard stays empty, and that is what suppresses the whole customer block
            // further down.
            var strCustomerName = string.Empty;
            var strCustomerCard = string.Empty;
            var strCustomerPhone = string.Empty;
            var custSet = new DataSet();
            var custCommand = new SqlCommand("SELECT dbo.F_GETCUSTOMERNAME(CUSTOMER_CODE) AS CUSTOMER_NAME, CUSTOMER_CARD, ISNULL(PHONE, MOBILE) AS PHONE FROM CUSTOMER WHERE CUSTOMER_CODE = @customer_code ");
            // The cast to object lets ?? substitute DBNull.Value for a null code. AddWithValue
            // with a plain null would leave the parameter without a value.
            custCommand.Parameters.AddWithValue("@customer_code", (object)strCustCode ?? DBNull.Value);
            // A DBSelect return of 0 is treated as success throughout this method. The columns are
            // read by position, so the SELECT list order (name, card, phone) must be kept. PHONE
            // falls back to MOBILE through ISNULL.
            if (clsDBProcess.DBSelect(custCommand, custSet) == 0 && custSet.Tables.Count > 0 && custSet.Tables[0].Rows.Count > 0)
            {
                strCustomerName = custSet.Tables[0].Rows[0][0].ToString();
                strCustomerCard = custSet.Tables[0].Rows[0][1].ToString();
                strCustomerPhone = custSet.Tables[0].Rows[0][2].ToString();
            }

            // Copy count from CF120 value 3, defaulting to 1 when empty; "2" gives 2. The same
            // value is read again and passed to PrintData at the end.
            var printValue = string.IsNullOrEmpty(clsConfig.codevals("CF120", 3)) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3));  //출력매수

            // An empty _type lifts a configured 0 to 1, so one pass runs. With any other _type, a
            // 0 or negative count skips the loop and the method returns null.
            if (_type == "" && printValue == 0)
            {
                printValue = 1;
            }

            // The body rebuilds the data set and contents from scratch and ends in a return, so at
            // most one pass runs. The number of copies reaches the printer through PrintData's
            // nRePrint argument instead.
            for (int count = 0; count < printValue; count++)
            {
                var ds = new DataSet();
                var sqlBuilder = new StringBuilder();
                // First result set (Tables[0]) is the sale header: employee name, check number,
                // table name, subtotal net of the header discount, taxes, charges, and the
                // order-level discounts from SALE_DC (SALE_DID '0'). The LEFT JOIN yields one row
                // per such discount, each repeating the header values, or one row with null
                // discount columns when there is none.
                sqlBuilder.AppendLine("SELECT dbo.F_GETEMPNAME(" + EmpField + ") AS EMPNAME ");  //서빙
                sqlBuilder.AppendLine(", CHECK_LINK as CHECK_NO ");
                sqlBuilder.AppendLine(", dbo.F_GETTABLENAME(TAB_CODE) AS TABLENAME ");
                sqlBuilder.AppendLine(", (OH.AMT-OH.DC_AMT) as SUBTOTAL, TAX1, TAX2, TAX3, DEL_CHARGE_TAX, SURCHARGE_TAX , (TAMT) as TOTALDUE,SDC.BAS_DC,SDC.DC_AMT, OH.BUSI_TYPE ");
                sqlBuilder.AppendLine(", OH.SURCHARGE, OH.DEL_CHARGE, OH.TIP_AMT, OH.REG_DATE,OH.Coupon, OH.CAR_NUMBER, OH.TABLE_CHARGE, OH.SPROVIDER_CODE, OH.PAID, OH.PAYCARD ");
                sqlBuilder.AppendLine("FROM SALE_H OH ");
                sqlBuilder.AppendLine("LEFT OUTER JOIN SALE_DC SDC ON SDC.HDATE = OH.HDATE AND SDC.HNO = OH.HNO AND SDC.SALE_DID = '0' ");
                sqlBuilder.AppendLine("WHERE OH.HDATE = @hdate AND OH.HNO = @hno");

                sqlBuilder.AppendLine("");
                // Second result set (Tables[1]) holds the main item lines (LNO 0). A non-weight
                // item with QTY 0.5 is shown as a half: QTY becomes 1, ' (Half)' is appended to
                // NAME1 and to a non-empty NAME2, and PRICE is halved. For example, SPRICE 10 with
                // DC_AMT 2 gives (10 + 2) * 0.5 = 6. MPRICE is SPRICE minus PRICE.
                sqlBuilder.AppendLine("SELECT CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN 1 ELSE OD.QTY END AS QTY ");
                sqlBuilder.AppendLine(", CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN NAME1 + ' (Half)' ELSE NAME1 END AS NAME1 ");
                sqlBuilder.AppendLine(", CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 AND ITEM.NAME2 <> '' AND ITEM.NAME2 IS NOT NULL THEN ITEM.NAME2 + ' (Half)' ELSE ITEM.NAME2 END AS NAME2 ");
                sqlBuilder.AppendLine(", CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN (OD.SPRICE+ISNULL(SDC.DC_AMT,0)) * 0.5 ELSE (OD.SPRICE+ISNULL(SDC.DC_AMT,0)) END AS PRICE ");  //half 처리
                sqlBuilder.AppendLine(", LNO, SDC.DC_AMT, BD.NAME, BD.FILED1, BD.FILED2, OD.SNO, ITEM.WEIGHTCHK, OD.SPRICE - OD.PRICE AS MPRICE ");
                sqlBuilder.AppendLine(", CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN 1 ELSE 0 END AS HALF, OD.IsEntertainer,SUBSTRING(ITEM.UNIT,3,3) UnitCode, OD.TAX1, OD.TAX2, OD.TAX3 ");
                sqlBuilder.AppendLine("FROM SALE_D OD ");
                sqlBuilder.AppendLine("JOIN ITEM ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE");
                sqlBuilder.AppendLine("LEFT OUTER JOIN SALE_DC SDC ON OD.HDATE = SDC.HDATE AND OD.HNO = SDC.HNO AND SDC.SALE_DID = OD.SNO");
                // The discount code is split into a two-character header code and a
                // three-character detail code to find its BAS_D name. For example, 'ABCDE' matches
                // BASH_CODE 'AB' and BASD_CODE 'CDE'.
                sqlBuilder.AppendLine("LEFT OUTER JOIN BAS_D BD ON BD.BASH_CODE = LEFT(SDC.BAS_DC, 2) AND BD.BASD_CODE = RIGHT(SDC.BAS_DC, 3)");
                sqlBuilder.AppendLine("WHERE OD.HDATE = @hdate AND OD.HNO = @hno AND LNO = 0"); //사이즈, DC

                sqlBuilder.AppendLine("");
                // Third result set (Tables[2]) holds size names for lines of the sale. ItemSize is
                // matched against BASH_CODE concatenated with BASD_CODE, and rows are ordered by
                // LNO.
                sqlBuilder.AppendLine("SELECT OD.HDATE, OD.HNO, OD.SNO, OD.LNO, BD.NAME AS NAME ");
                sqlBuilder.AppendLine("FROM SALE_D OD");
                sqlBuilder.AppendLine("JOIN ITEM_SIZE MS ON OD.ITEM_CODE = MS.ItemCode AND MS.SizeCode=OD.ItemSize");
                sqlBuilder.AppendLine("JOIN BAS_D BD ON OD.ItemSize = BD.BASH_CODE + CONVERT(VARCHAR, BD.BASD_CODE)");
                sqlBuilder.AppendLine("WHERE OD.HDATE = @hdate AND OD.HNO = @hno");
                sqlBuilder.AppendLine("ORDER BY OD.LNO");  //modifier

                sqlBuilder.AppendLine("");
                // Fourth result set (Tables[3]) holds the sub-lines (LNO not 0) with their own
                // quantity and price. This method does not read Tables[2] to Tables[4] directly;
                // ds goes whole to the item printer chosen later.
                sqlBuilder.AppendLine("SELECT OD.QTY,NAME1,ITEM.NAME2,OD.PRICE,LNO,OD.SNO  FROM SALE_D OD ");
                sqlBuilder.AppendLine("JOIN ITEM ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE ");
                sqlBuilder.AppendLine("WHERE HDATE = @hdate AND HNO = @hno AND NOT(LNO = 0)");

                sqlBuilder.AppendLine("");
                // Fifth result set (Tables[4]) holds modifiers in TNO order. Each is named as its
                // BAS_D group name, ' - ', and the modifier name. The code pair '9999'/'999999'
                // uses MODIFIER_ENTITY_UNAME instead of the entity's NAME.
                sqlBuilder.AppendLine("SELECT OM.HDATE, OM.HNO, OM.SNO, OM.LNO");
                sqlBuilder.AppendLine("     , BD.NAME + ' - ' +  CASE WHEN OM.MODIFIER_HCODE = '9999' AND OM.MODIFIER_ECODE = '999999' THEN MODIFIER_ENTITY_UNAME ELSE MODE.NAME END  AS NAME ");
                sqlBuilder.AppendLine("FROM SALE_M OM");
                sqlBuilder.AppendLine("JOIN MODIFIER_ENTITY MODE ON OM.MODIFIER_ECODE = MODE.MODIFIER_ECODE");
                sqlBuilder.AppendLine("JOIN ITEM ON MODE.ITEM_CODE = ITEM.ITEM_CODE");
                sqlBuilder.AppendLine("JOIN BAS_D BD ON OM.ADDITIONAL_CODE = BD.BASH_CODE + CONVERT(VARCHAR(4), BD.BASD_CODE)");
                sqlBuilder.AppendLine("WHERE OM.HDATE = @hdate AND OM.HNO = @hno");
                sqlBuilder.AppendLine("ORDER BY OM.TNO");

                sqlBuilder.AppendLine("");
                // Sixth result set (Tables[5]) holds the payment rows, wrapped in a derived table
                // so the optional WHERE below can filter on its columns. RE_AMT (IS_AMT minus
                // US_AMT) is joined only for payments named 'GIFT'. The currency name comes from a
                // second BAS_D join on CurrencyCode.
                sqlBuilder.AppendLine("SELECT * FROM (");
                sqlBuilder.AppendLine("SELECT BD.NAME, BD.FILED20, APPAMT, APPTYPE, IDSTR, APPNO");
                sqlBuilder.AppendLine(", CARDCOMPANY_NAME, (CR.IS_AMT - CR.US_AMT) AS RE_AMT");
                sqlBuilder.AppendLine(", COMPANYNO, IN_NAME, EXPDATE, CARDCOMPANY_CODE, CARDSWIP, FIELD13");
                sqlBuilder.AppendLine(", RECALL_END, SNO, CANCEL_SNO, CASH_PAID, CASH_CHANGE, OA.CurrencyCode, OA.CurrencyConvRate, B.[NAME] Currency "); // 2022-08-18 FOREIGN CURRENCY
                sqlBuilder.AppendLine("FROM SALE_AC OA");
                sqlBuilder.AppendLine("JOIN BAS_D BD ON OA.PAY_TYPE = BASH_CODE+CONVERT(VARCHAR(4),BASD_CODE)");
                sqlBuilder.AppendLine("LEFT OUTER JOIN CREDIT CR ON CR.CREDIT_NO = OA.IDSTR AND BD.NAME = 'GIFT' ");
                sqlBuilder.AppendLine("LEFT JOIN BAS_D B ON B.BASH_CODE+CONVERT(varchar,B.BASD_CODE)=OA.CurrencyCode"); // 2022-08-18 FOREIGN CURRENCY
                sqlBuilder.AppendLine("WHERE OA.HDATE = @hdate AND OA.HNO = @hno ) AS A ");

                // 계산서출력 keeps uncancelled, unrecalled payments (CANCEL_SNO 0), and 환불출력 keeps only
                // unrecalled cancelling ones. Any other print type adds no WHERE, so every payment
                // row of the sale is returned.
                switch (_enmPrintType)
                {
                    case PrintTypeEnum.계산서출력:
                        sqlBuilder.AppendLine("WHERE A.RECALL_END IS NULL AND A.CANCEL_SNO = 0");
                        break;
                    case PrintTypeEnum.환불출력:
                        sqlBuilder.AppendLine("WHERE A.RECALL_END IS NULL AND A.CANCEL_SNO <> 0");
                        break;
                }
                // Payments print in SNO order. The CASH branch depends on this order when it asks
                // whether a row is the last one.
                sqlBuilder.AppendLine("ORDER BY A.SNO");
                sqlBuilder.AppendLine();
                // Seventh result set (Tables[6]) holds the customer's CMM totals, with RECEIVABLE
                // = sum of CMM13 minus sum of CMM15. The table is empty when the customer has no
                // CMM rows, which the house-account line checks.
                sqlBuilder.AppendLine("SELECT SUM(CMM13) AS ACCOUNT, SUM(CMM15) AS ACCOUNTSETTLEMENT, (SUM(CMM13) - SUM(CMM15)) AS RECEIVABLE");
                sqlBuilder.AppendLine("FROM CMM");
                sqlBuilder.AppendLine("WHERE CUSTOMER_CODE = @customer_code");
                sqlBuilder.AppendLine("GROUP BY CUSTOMER_CODE");
                // All seven statements run as one batch and the tables are read by position.
                // Adding, removing or reordering a SELECT shifts every later Tables index used
                // below.
                var sqlParameter = new SqlCommand();
                sqlParameter.Parameters.AddWithValue("@hdate", SqlDbType.Char).Value = _hdate;
                sqlParameter.Parameters.AddWithValue("@hno", SqlDbType.Char).Value = _hno;
                sqlParameter.Parameters.AddWithValue("@customer_code", SqlDbType.Char).Value = strCustCode;
                sqlParameter.CommandText = sqlBuilder.ToString();

                // A non-zero DBSelect result logs an error and aborts the whole receipt with null.
                if (clsDBProcess.DBSelect(sqlParameter, ds) != 0)
                {
                    clsUtil.writeerrlog("Error");
                    return null;
                }

                // Dc takes the DC000 discount, while nBillDc and BasDc take any other order-level
                // discount. Each assignment overwrites, so with two rows of the same kind only the
                // last row's amount is kept.
                double Dc = 0;
                double nBillDc = 0;
                string BasDc = string.Empty;

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    if (row["BAS_DC"].ToString() == "DC000")
                    {
                        Dc = clsUtil.str2float(row["DC_AMT"].ToString());
                    }
                    else
                    {
                        nBillDc = clsUtil.str2float(row["DC_AMT"].ToString());
                        BasDc = row["BAS_DC"].ToString();
                    }
                }

                // Rows[0] here and in the lines that follow assumes the header was found; an empty
                // Tables[0] throws. The provider code stored on m_tinfo is tested again before the
                // service-provider block.
                m_tinfo.serviceProvider = ds.Tables[0].Rows[0]["SPROVIDER_CODE"]?.ToString();

                double Tax1 = clsUtil.str2float(ds.Tables[0].Rows[0]["TAX1"].ToString());
                double Tax2 = clsUtil.str2float(ds.Tables[0].Rows[0]["TAX2"].ToString());
                double Tax3 = clsUtil.str2float(ds.Tables[0].Rows[0]["TAX3"].ToString());
                double DelTax = clsUtil.str2float(ds.Tables[0].Rows[0]["DEL_CHARGE_TAX"].ToString());
                double SurTax = clsUtil.str2float(ds.Tables[0].Rows[0]["SURCHARGE_TAX"].ToString());
                // These amounts are kept as strings already formatted with m_sStrTail. Later lines
                // parse SubTotal, TotalDue, SurchargeAmt and TipAmt back from these strings rather
                // than from the raw column values.
                string TotalDue = (clsUtil.str2float(ds.Tables[0].Rows[0]["TOTALDUE"].ToString())).ToString(m_sStrTail);
                string SubTotal = (clsUtil.str2float(ds.Tables[0].Rows[0]["SUBTOTAL"].ToString())).ToString(m_sStrTail);
                string SurchargeAmt = (clsUtil.str2float(ds.Tables[0].Rows[0]["SURCHARGE"].ToString())).ToString(m_sStrTail);
                string DelChargeAmt = (clsUtil.str2float(ds.Tables[0].Rows[0]["DEL_CHARGE"].ToString())).ToString(m_sStrTail);
                string BusiType = ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString();
                string TipAmt = (clsUtil.str2float(ds.Tables[0].Rows[0]["TIP_AMT"].ToString())).ToString(m_sStrTail);
                string CarNumber = ds.Tables[0].Rows[0]["CAR_NUMBER"].ToString();

                // contents is one flat list of printer commands, each a string array from
                // DocumentPrinter.GetContent. The printer consumes it in order at the end, so the
                // order of Add calls is the print order.
                var taxInfo = Util.GetTaxesInfo();
                var contents = new List<string[]>();
                contents.Clear();

                #region 로고

                // CF120 value 1 of "1" puts an IMAGE command first, ahead of every other entry.
                if (clsConfig.codevals("CF120", 1) == "1")
                {
                    contents.Add(DocumentPrinter.GetContent("IMAGE", "", ""));
                }
                #endregion


                contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                contents.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                // The builder receives this same contents list. Its AddRichString, AddEmptyLine
                // and AddLine calls are interleaved with direct contents.Add calls below.
                var obj_POSPrint = new ReceiptBuilder<DocumentPrinter>(contents);                

                // Store Name | Address | Phone Number | Web Site
                obj_POSPrint.AddRichString(clsConfig.codevals("CF100", 1), 5, 5, Alignment.Middle, "STORENAME");
                obj_POSPrint.AddEmptyLine();

                // The CF100 value 15 line and its spacing are added only when that value is
                // non-empty.
                if (!string.IsNullOrEmpty(clsConfig.codevals("CF100", 15)))
                {
                    obj_POSPrint.AddRichString(clsConfig.codevals("CF100", 15), 5, 5, Alignment.Middle);  // HOMEPAGE
                    obj_POSPrint.AddEmptyLine();
                }

                contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                if (clsConfig.codevals("CF100", 4).Length > 0)
                {
                    contents.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 4))); // address
                }

                // The phone line joins CF100 values 11, 12 and 5 with single spaces. It prints
                // when any one of them is non-empty, so unset parts leave extra spaces.
                if (clsConfig.codevals("CF100", 11).Length > 0 || clsConfig.codevals("CF100", 12).Length > 0 || clsConfig.codevals("CF100", 5).Length > 0)
                {
                    contents.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 11) + " " + clsConfig.codevals("CF100", 12) + " " + clsConfig.codevals("CF100", 5))); //전화번호
                }
                if (clsConfig.codevals("SR102", 1).Length > 0)
                {
                    obj_POSPrint.AddRichString(clsConfig.codevals("SR102", 1), 1, 1, Alignment.Middle);  // VAT number
                }
                obj_POSPrint.AddEmptyLine();

                // For VN106 with an approval date, strappdate is cut into fixed fields of 4, 2, 2,
                // 2, 2 and 2 characters, so it must hold at least 14 characters or Substring
                // throws. For "AAAABBCCDDEEFF" the line reads "BB/CC/AAAA DD:EE:FF". ReCeipt
                // prints put message 6259 in front and a space before the first slash.
                if (_pay.vncode == "VN106" && !string.IsNullOrEmpty(_pay.strappdate))
                {
                        string strTemp = _pay.strappdate;
                        string S1 = strTemp.Substring(0, 4);
                        string S2 = strTemp.Substring(4, 2);
                        string S3 = strTemp.Substring(6, 2);
                        string S4 = strTemp.Substring(8, 2);
                        string S5 = strTemp.Substring(10, 2);
                        string S6 = strTemp.Substring(12, 2);
                        
                        contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                        if (_enmPrintType == PrintTypeEnum.ReCeipt)
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6259") + " : " + S2 + " /" + S3 + "/" + S1 + " " + S4 + ":" + S5 + ":" + S6)); //환불 승인
                        }
                        else
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "", S2 + "/" + S3 + "/" + S1 + " " + S4 + ":" + S5 + ":" + S6));
                        }
                    
                        // The merchant and terminal IDs from _pay share one ALIGNDOUBLE line.
                        contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6255") + " : " + _pay.MerchantID, clsConfig.getprintmsg("6260") + " : " + _pay.TerminalID)));  //가맹점번호, 단말기번호
                }

                // A demo activation key adds a reversed BOLD5 banner line.
                if (ActiviationHelper.GetInfo().Type == KeyStatus.Demo)
                {
                    contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                    contents.Add(DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "REVR", "This is demo version.    "));
                }

                contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                contents.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));

                // Title by print type: 계산서출력 prints message 1443 with size arguments 3, 3,
                // centred. 결제완료출력 prints the same message left-aligned, 예비계산서출력 prints 6047, and
                // 환불출력 prints 5373 for VN103 or 6048 otherwise. Other types get no title.
                switch (_enmPrintType)
                {
                    case PrintTypeEnum.계산서출력:
                        PrintLineInTwoLanguages(contents, clsConfig.getprintmsg("1443"), 3, 3, Alignment.Middle);  //청구서
                        break;
                    case PrintTypeEnum.예비계산서출력:
                        PrintLineInTwoLanguages(contents, clsConfig.getprintmsg("6047"), null, null, Alignment.Left);  //에비청구서
                        break;
                    case PrintTypeEnum.환불출력:
                        if (_pay.vncode == "VN103")
                        {
                            PrintLineInTwoLanguages(contents, clsConfig.getprintmsg("5373"), null, null, Alignment.Left);  //가 계 산 서
                        }
                        else
                        {
                            PrintLineInTwoLanguages(contents, clsConfig.getprintmsg("6048"), null, null, Alignment.Left);  //반품영수증    
                        }
                        break;
                    case PrintTypeEnum.결제완료출력:
                        PrintLineInTwoLanguages(contents, clsConfig.getprintmsg("1443"), null, null, Alignment.Left);  //청구서
                        break;
                }

                // The reprint banner is upper-cased and placed after the title.
                if (Reprint)
                {
                    contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                    contents.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    PrintLineInTwoLanguages(contents, clsConfig.getprintmsg("5309").ToUpper(), null, null, Alignment.Left);  //재출력
                }

                contents.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                contents.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                contents.Add(DocumentPrinter.GetContent("STR", "", ""));

                // The masked check number is printed centred unless the payment is VN105 or VN103
                // or CF120 value 19 is "1". The barcode near the footer uses the unmasked
                // CHECK_NO.
                if (_pay.vncode != "VN105" && _pay.vncode != "VN103" && clsConfig.codevals("CF120", 19) != "1")
                {
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                    contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "", MaskCheckNo(ds.Tables[0].Rows[0]["CHECK_NO"].ToString())));
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                    contents.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                }

                // For VN105 or VN103 with an approval date, strappdate is split by the same fixed
                // widths as in the VN106 block, so it also needs at least 14 characters. The date
                // column printed beside posID is DateTime.Now. VN105 adds batch and invoice
                // numbers, VN103 adds strTroutID and the invoice number. Otherwise, the left
                // column is a single space and only posID with its label prints.
                if (_pay.vncode == "VN105" && !string.IsNullOrEmpty(_pay.strappdate) || _pay.vncode == "VN103" && !string.IsNullOrEmpty(_pay.strappdate)) //2018-07-28 외식업소 출력정보
                {
                    string strTemp = _pay.strappdate;
                    string S1 = strTemp.Substring(0, 4);
                    string S2 = strTemp.Substring(4, 2);
                    string S3 = strTemp.Substring(6, 2);
                    string S4 = strTemp.Substring(8, 2);
                    string S5 = strTemp.Substring(10, 2);
                    string S6 = strTemp.Substring(12, 2);

                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6255") + " : " + _pay.MerchantID));

                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(DateTime.Now.ToString(), clsConfig.getprintmsg("6256") + " : " + posID)));  //승인일자, 단말기번호
                    if (_pay.vncode == "VN105")
                    {
                        contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6261") + " : " + _pay.BatchNum, clsConfig.getprintmsg("6257") + " #: " + _pay.InvoiceNum)));  //배치번호, 영수증 번호
                    }
                    if (_pay.vncode == "VN103")
                    {
                        contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6225") + " : " + _pay.strTroutID, clsConfig.getprintmsg("6257") + " #: " + _pay.InvoiceNum)));  //거래번호, 영수증 번호
                    }
                }
                else
                {
                    contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(" ", clsConfig.getprintmsg("6256") + " : " + posID)));
                }
                // The car number prints here for any business type when present. For BUSI_TYPE "C"
                // it is printed a second time near the footer.
                if (!string.IsNullOrWhiteSpace(CarNumber))
                {
                    contents.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "STR", clsConfig.getprintmsg("6585") + " : " + CarNumber));
                }
                contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                // tableName is both printed and compared later. The CASH branch tests it against
                // the literal "DELIVERY", which for a BUSI_TYPE "R" sale depends on the text of
                // message 1137.
                var tableName = string.Empty;

                // BUSI_TYPE picks the label. "E" and "T" show message 5451 or TABLENAME unless
                // CF124 value 11 is "1", which replaces them with five spaces. "R" and "C" use
                // messages 1137 and 1136, and any other value, including empty, shows TABLENAME.
                if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "E")   //어트렉션
                {
                    if (clsConfig.codevals("CF124", 11) != "1")  //사용자 정의 옵션(5번 라인 숨김)
                    {
                        tableName = clsConfig.getprintmsg("5451");  //어트랙션
                    }
                    else
                    {
                        tableName = "     ";
                    }
                }
                else if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "T")
                {
                    if (clsConfig.codevals("CF124", 11) != "1")  //사용자 정의 옵션(5번 라인 숨김)
                    {
                        tableName = ds.Tables[0].Rows[0]["TABLENAME"].ToString();
                    }
                    else
                    {
                        tableName = "     ";
                    }
                }
                else if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "R")  //배달
                {
                    tableName = clsConfig.getprintmsg("1137");
                }
                else if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "C")  //픽업 PICK UP
                {
                    tableName = clsConfig.getprintmsg("1136");
                }
                else
                {
                    tableName = ds.Tables[0].Rows[0]["TABLENAME"].ToString();
                }

                // With CF124 value 7 set (the flag that chose SERVER_EMPCODE), the label prints in
                // the secondary language when enabled, then in the primary language with
                // serverAndClerk on the right. Otherwise, it prints with the header's EMPNAME,
                // which then comes from REG_EMPCODE.
                if (clsConfig.codevals("CF124", 7) == "1")
                {
                    if (PrintTranslation.CanPrintInSecondLanguage)
                        obj_POSPrint.AddDoubleAlignmentRichString(PrintTranslation.GetWordBySecondaryLanguage(tableName), "", 3, 3);
                    obj_POSPrint.AddDoubleAlignmentRichString(PrintTranslation.GetWordByPrimaryLanguage(tableName), serverAndClerk, 3, 3);
                }
                else
                {
                    PrintDoubleLineInTwoLanguages(contents, tableName, ds.Tables[0].Rows[0]["EMPNAME"].ToString(), null, 2);
                }
                contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

                // WriteTaxIDs returns whether it wrote anything, and the separator line is added
                // only then.
                if (WriteTaxIDs(contents, taxInfo))
                    obj_POSPrint.AddLine(1);

                contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                // Items are listed only when CF124 value 6 is "1". CF120 value 2 picks layout
                // F1100 or F1101, and CF120 value 10 of "1" picks the variant with modifiers on
                // one line. Any other layout value lists nothing but still draws the rule. Without
                // the flag, message 5386 prints where the item list would be.
                if (clsConfig.codevals("CF124", 6) == "1")
                {
                    switch (clsConfig.codevals("CF120", 2))
                    {
                        case "F1100":  // 1 Line Item 가로 Tax 미표시
                            if (clsConfig.codevals("CF120", 10) == "1")  // 1Line Modifier 표시
                            {
                                Item_Print2(ds, contents, _enmPrintType, "R");  //1Line Item Modifier 한줄 표시
                            }
                            else
                            {
                                Item_Print(ds, contents, _enmPrintType, "R");  //1Line Item
                            }
                            break;
                        case "F1101":  // 2 Line Item 가로 Tax 미표시
                            if (clsConfig.codevals("CF120", 10) == "1")  // 2Line Modifier 표시 --> 1 Line Modifier로 변환
                            {
                                Item_2Line_Print2(ds, contents, _enmPrintType);  //2Line Item Modifier 한줄 표시
                            }
                            else
                            {
                                Item_2Line_Print(ds, contents, _enmPrintType);  //2Line Item
                            }
                            break;
                    }
                    contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                }
                else // 개별 출력
                {
                    contents.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                    PrintLineInTwoLanguages(contents, clsConfig.getprintmsg("5386"), null, null, Alignment.Left);
                    contents.Add(DocumentPrinter.GetContent("FONT", "BOLD1", ""));
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                }

                contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                // The order discount line prints before the totals and uses only the header
                // values. Item discounts are added to Dc after this block.
                if (Dc != 0 || nBillDc != 0)
                {
                    // strType only decides whether the line prints. A code with a CF value 1
                    // (shown as percent) or value 2 (shown as amount) prints its code name with
                    // -nBillDc, and a code with neither prints nothing. When both are set, the
                    // amount text overwrites the percent text.
                    if (BasDc != "")
                    {
                        string strPer = clsConfig.codevals(BasDc, 1);
                        string strAmt = clsConfig.codevals(BasDc, 2);
                        string strType = "";
                        if (strPer != "")
                        {
                            strType = "(" + clsUtil.str2float(strPer) + "%)";
                        }
                        if (strAmt != "")
                        {
                            strType = "(" + clsUtil.str2float(strAmt).ToString(m_sStrTail) + ")";
                        }
                        if (strType != "")
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.codeval(BasDc), "-" + nBillDc.ToString(m_sStrTail))));
                        }
                    }

                    // At this point Dc holds only the DC000 amount from the header.
                    if (Dc != 0)
                    {
                        PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("5254"), Dc.ToString(m_sStrTail));
                    }
                }

                // Adds item discounts from Tables[1]. Weight items (WEIGHTCHK "1") add DC_AMT
                // once, and others add DC_AMT times QTY; DC_AMT 1.5 on QTY 3 adds 4.5. QTY is the
                // already-adjusted value, so a half item counts once. An empty DC_AMT is treated
                // as 0 and skipped.
                foreach (DataRow row in ds.Tables[1].Rows)
                {
                    if (clsUtil.str2float(string.IsNullOrEmpty(row["DC_AMT"].ToString()) ? "0" : row["DC_AMT"].ToString()) != 0)
                    {
                        if (row["WEIGHTCHK"].ToString() == "1")  // Weight Item(수량입력 금액)
                        {
                            Dc = Dc + clsUtil.str2float(row["DC_AMT"].ToString());
                        }
                        else  // Item UNIT QTY
                        {
                            Dc = Dc + clsUtil.str2float(row["DC_AMT"]) * clsUtil.str2float(row["QTY"]);
                        }
                    }
                }

                // 상품별 할인 + 오더별 할인
                Dc += nBillDc;

                // Dc now totals the DC000, item and other order-level discounts, and this line
                // adds it back to SubTotal to show the amount before discounts. With SubTotal 90
                // and Dc 10, the lines read 100, then -10, then 90.
                PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("1595"), " : " + (clsUtil.str2float(SubTotal) + Dc).ToString(m_sStrTail));

                // Order DC
                if (Dc != 0 || nBillDc != 0)
                {
                    // Printed only when a discount exists. The line after it restates SubTotal,
                    // which already has the header discount removed in SQL (AMT minus DC_AMT).
                    PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("6046"), " : -" + (Dc).ToString(m_sStrTail));
                    contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1645") + " : ", SubTotal)));
                }

                // Surcharge prints only when positive, and the delivery charge prints for every
                // BUSI_TYPE "R" sale even when zero. The tip prints whenever it is non-zero,
                // negative values included.
                if (clsUtil.str2float(SurchargeAmt) > 0)
                {
                    PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("6233"), " : " + SurchargeAmt);
                }

                if (BusiType == "R")
                {
                    PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("1517"), " : " + DelChargeAmt);
                }

                if (clsUtil.str2float(TipAmt) != 0)
                {
                    PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("5257"), " : " + TipAmt);
                }

                // Taxes follow the charges and tip, passing the header's three taxes plus the
                // delivery and surcharge taxes.
                WriteTaxValues(contents, taxInfo, Tax1, Tax2, Tax3, DelTax, SurTax);

                // The table charge is shown only for BUSI_TYPE "D" sales with a positive charge.
                var tblCharge = clsUtil.str2float(ds.Tables[0].Rows[0]["TABLE_CHARGE"]?.ToString());
                if ((BusiType == "D") && (tblCharge > 0) )
                    PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("6631"), " : " + tblCharge.ToString(m_sStrTail));

                if (!string.IsNullOrEmpty(ds.Tables[0].Rows[0]["Coupon"]?.ToString()))
                {
                    PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("5625"), ds.Tables[0].Rows[0]["Coupon"]?.ToString(), 1);
                }

                // Refund and ReCeipt prints omit the total-due block. For each payment row with a
                // currency code other than FC100, TotalDue is multiplied by that row's rate and
                // formatted for that currency; total 100 at rate 2 prints 200. Two such rows print
                // two converted totals.
                if (_enmPrintType != PrintTypeEnum.환불출력 && _enmPrintType != PrintTypeEnum.ReCeipt)
                {
                    contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                    PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("1594"), " : " + TotalDue, 2, 1);
                    foreach (DataRow row in ds.Tables[5].Rows)
                    {
                        if (!string.IsNullOrEmpty(row["CurrencyCode"]?.ToString()))
                        {
                            if (row["CurrencyCode"]?.ToString() != "FC100")
                            {
                                var strCurrencyName = !string.IsNullOrWhiteSpace(row["Currency"]?.ToString()) && row["CurrencyCode"]?.ToString() != "FC100" ? $" ({row["Currency"]?.ToString()})" : "";
                                double dTotalDue = clsUtil.str2float(TotalDue) * clsUtil.str2float(row["CurrencyConvRate"]?.ToString());

                                PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("1594") 
                                    + $" {strCurrencyName}"
                                    , " : " + dTotalDue.ToString(Util.GetCurrencyFormat(row["CurrencyCode"]?.ToString())));
                            }
                        }
                    }
                }

                // The non-short-circuit & evaluates all three comparisons. The cashback line needs
                // VN103, card company name "DEBIT" and a Cashback value other than "".
                if (_pay.vncode == "VN103" & _pay.strcpname == "DEBIT" & _pay.Cashback != "")
                {
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("6234"), " : " + _pay.Cashback);
                }

                // The customer block prints only when the lookup found a card number. The card and
                // name lines print once per language, then the phone. Points earned on this sale
                // and the remaining balance follow, each only when positive.
                if (!string.IsNullOrEmpty(strCustomerCard)) 
                {
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    PrintLineInTwoLanguages(contents, clsConfig.getprintmsg("6090"), null, null, Alignment.Left);  //KOR/TRANS

                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    PrintLineInSecondaryLanguage(contents, clsConfig.getprintmsg("6091") + " : " + strCustomerCard, null, null, Alignment.Left);  //SAME
                    PrintLineInPrimaryLanguage(contents, clsConfig.getprintmsg("6091") + " : " + strCustomerCard, null, null, Alignment.Left);  //SAME

                    PrintLineInSecondaryLanguage(contents, clsConfig.getprintmsg("1649") + " : " + strCustomerName, null, null, Alignment.Left);  //TRANS
                    PrintLineInPrimaryLanguage(contents, clsConfig.getprintmsg("1649") + " : " + strCustomerName, null, null, Alignment.Left);  //TRANS

                    PrintLineInTwoLanguages(contents, clsConfig.getprintmsg("6053") + " : ", strCustomerPhone, null, null, Alignment.Left);  //SAME

                    if (clsUtil.str2float(AddPoint) > 0)
                        PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("2100"), " : " + clsUtil.str2float(AddPoint).ToString(m_sStrTail));  //KOR/TRANS

                    if (clsUtil.str2float(strCustPoint) > 0)
                        PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("5332"), " : " + clsUtil.str2float(strCustPoint).ToString(m_sStrTail));  //KOR/TRANS
                }

                contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                double appAmt = 0;

                // Walks the payment rows in SNO order. Only rows named CARD (compared upper-cased)
                // break out of the switch into the card-detail section below. GIFT, POINT, CASH
                // and all other names end with continue, so they never set Issue or change _pay.
                foreach (DataRow row in ds.Tables[5].Rows)
                {
                    switch (row["NAME"].ToString().ToUpper())
                    {
                        case "CARD":
                            break;
                        // Gift rows show the amount, the card number in IDSTR, and a balance. The
                        // balance is RE_AMT from the CREDIT join when the vncode argument (not
                        // _pay.vncode) is VN200, otherwise the remBalance passed in.
                        case "GIFT":
                            contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

                            contents.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                            PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("1886"), " : " + 
                                Str2Content(clsConfig.getprintmsg("1886"), (clsUtil.str2float(row["APPAMT"].ToString())).ToString(m_sStrTail)));
                            contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1534") + " : ", row["IDSTR"].ToString())));
                            if (vncode.ToUpper() == "VN200")
                            {
                                PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("5070"), " : " + (clsUtil.str2float(row["RE_AMT"].ToString()).ToString(m_sStrTail)));
                            }
                            else
                            {
                                PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("5070"), " : " + (clsUtil.str2float(remBalance).ToString(m_sStrTail)));
                            }
                            contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));


                            continue;
                        // strSubPoint only decides whether the point line prints; the printed
                        // value is the row's APPAMT. An empty result, such as for a missing
                        // customer, leaves the line out.
                        case "POINT":
                            contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                            string strSubPoint = SelectSingleValue("select (addpoint - usepoint) from customer where customer_code = @p0", strCustCode);
                            if (!(string.IsNullOrEmpty(strSubPoint)))
                            {
                                contents.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                                PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("5308"), " : " + (clsUtil.str2float(row["APPAMT"].ToString()).ToString(m_sStrTail)));
                                contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            }
                            continue;
                        case "CASH":
                            // A cash row is skipped when it is the last payment row, tableName
                            // equals "DELIVERY" and DEL_SHORT_D has rows for this sale. Last()
                            // compares row references, so only the final row of Tables[5]
                            // qualifies.
                            if (ds.Tables[5].Rows.Cast<DataRow>().Last() == row)
                            {
                                string CntChk = SelectSingleValue("select count(*) from DEL_SHORT_D where SALE_HDATE=@p0 and SALE_HNO=@p1", _hdate, _hno);
                                if (tableName == "DELIVERY" && (!string.IsNullOrEmpty(CntChk) && CntChk != "0")) 
                                {
                                    continue;
                                }
                            }
                            contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                            appAmt = appAmt + clsUtil.str2float(row["APPAMT"].ToString());
                            contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            // For a foreign-currency row, xDollarSign is the Currency name in
                            // parentheses, e.g. " (X)". It is empty for FC100 or when Currency is
                            // blank, and the paid line reuses it with the brackets stripped.
                            var xDollarSign = !string.IsNullOrWhiteSpace(row["Currency"]?.ToString())
                                    && row["CurrencyCode"]?.ToString() != "FC100" ? $" ({row["Currency"]?.ToString()})" : "";

                            PrintDoubleLineInTwoLanguages(contents, row["NAME"].ToString() + xDollarSign,
                                " : " + clsUtil.str2float(row["APPAMT"].ToString()).ToString(Util.GetCurrencyFormat(row["CurrencyCode"]?.ToString())));  //CASH lower

                            // Cash paid prints in the row's currency format and change with
                            // m_sStrTail, each only when positive.
                            if (clsUtil.str2float(row["CASH_PAID"].ToString()) > 0)
                            {
                                contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                                PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("6049") + " " + xDollarSign.Replace("(","").Replace(")",""), " : " + clsUtil.str2float(row["CASH_PAID"].ToString()).ToString(Util.GetCurrencyFormat(row["CurrencyCode"]?.ToString())));  //CASH lower
                            }

                            if (clsUtil.str2float(row["CASH_CHANGE"].ToString()) > 0)
                            {
                                PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("2194"), " : " + clsUtil.str2float(row["CASH_CHANGE"].ToString()).ToString(m_sStrTail));
                            }

                            obj_POSPrint.AddLine();

                            continue;
                        // Other tenders use message FILED20 as the label when it is set, otherwise
                        // the payment name. A name equal to "HOUSE ACCOUNT" (case-sensitive here,
                        // unlike the switch) also prints the receivable from Tables[6].
                        default:
                            contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                            contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            if (row["FILED20"] != null && !string.IsNullOrEmpty(row["FILED20"].ToString()))
                            {
                                contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg(row["FILED20"].ToString()), (clsUtil.str2float(row["APPAMT"].ToString())).ToString(m_sStrTail))));
                            }
                            else
                            {
                                contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(row["NAME"].ToString(), (clsUtil.str2float(row["APPAMT"].ToString())).ToString(m_sStrTail))));
                            }
                            if (row["NAME"].ToString() == "HOUSE ACCOUNT")
                            {
                                contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                                // Table 6 has a row only when the customer has CMM records. A
                                // house-account payment without them prints a zero balance.
                                PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("5275"), " : " + (ds.Tables[6].Rows.Count > 0 ? clsUtil.str2float(ds.Tables[6].Rows[0]["RECEIVABLE"]) : 0).ToString(m_sStrTail));  //미수잔액
                            }
                            continue;
                    }

                    // For VN103 rows with APPTYPE "1", FIELD13 sets both Chip and Swiped;
                    // otherwise only Swiped is set, from CARDSWIP "S", and Chip keeps the value
                    // _pay already had. These flags drive the entry-method line, the tip lines and
                    // the VN103 chip block.
                    if (_pay.vncode == "VN103" && row["APPTYPE"].ToString() == "1")
                    {
                        if (row["FIELD13"].ToString() == "CHIP")
                        {
                            _pay.Chip = true;
                            _pay.Swiped = false;
                        }
                        else if (row["FIELD13"].ToString() == "SWIPED")
                        {
                            _pay.Chip = false;
                            _pay.Swiped = true;
                        }
                        else
                        {
                            _pay.Swiped = row["CARDSWIP"].ToString() == "S";
                        }
                    }
                    else
                    {
                        _pay.Swiped = row["CARDSWIP"].ToString() == "S";
                    }

                    // With several card rows, strcodeCP ends up holding the code of the last one
                    // processed.
                    _pay.strcodeCP = row["CARDCOMPANY_CODE"].ToString();

                    // Signature threshold from CF120 value 7, disabled when it is empty or zero.
                    // With a threshold of 25, a card amount of 20 sets isNoVerify, so the merchant
                    // copy gets the sign-exempt memo instead of a signature line.
                    var minVerify = string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7));
                    bool isNoVerify = false;

                    if (minVerify > 0 && clsUtil.str2float(row["APPAMT"].ToString()) < minVerify)
                        isNoVerify = true;

                    contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    // APPTYPE "2" amounts print negated here and on the amount line further down;
                    // a stored 15 shows as -15.
                    if (row["apptype"].ToString() == "2")
                    {
                        PrintDoubleLineInTwoLanguages(contents, (_pay.TenderType + " " + row["NAME"].ToString()), " : " + (clsUtil.str2float(row["APPAMT"].ToString()) * -1).ToString(m_sStrTail));
                    }
                    else
                    {
                        PrintDoubleLineInTwoLanguages(contents, (_pay.TenderType + " " + row["NAME"].ToString()), " : " + (clsUtil.str2float(row["APPAMT"].ToString())).ToString(m_sStrTail));
                    }

                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                    // VN102 prints _pay.EntryMethod as given. Other vncodes print an entry method
                    // except on VN103 refund prints, checking Swiped, then Chip, then boolTerminal
                    // (key-in), with message 5249 as the fallback. A swiped VN103 payment whose
                    // EntryMethod is "CHIP FALLBACK/SWIPED" prints that text instead of message
                    // 6236.
                    if (_pay.vncode == "VN102")  // EntryMethod
                    {
                        contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _pay.EntryMethod)));
                    }
                    else if (_pay.vncode != "VN103" || _enmPrintType != PrintTypeEnum.환불출력)
                    {
                        if (_pay.Swiped)
                        {
                            if (_pay.vncode == "VN103" && _pay.EntryMethod == "CHIP FALLBACK/SWIPED")
                            {
                                contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _pay.EntryMethod)));  //Entry Type
                            }
                            else
                            {
                                contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6236"))));  //Entry Type, Swiped
                            }
                        }
                        else if (_pay.Chip)
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6237"))));  //Entry Type, Chip
                        }
                        else if (!_pay.Swiped && boolTerminal)
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6238"))));  //Entry Type, Key In
                        }
                        else
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("5249"))));  //Entry Type, Online
                        }
                    }

                    // The CVV2 and AVS results from _pay print for VN105 only.
                    if (_pay.vncode == "VN105")
                    {
                        contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("CVV2 : " + _pay.CVV2, "AVS : " + _pay.AVS))); // CVV, AVS
                    }

                    // Only the last four digits of IDSTR are printed, after twelve asterisks.
                    // VN106 labels the line with _pay.TranType and the card company name instead
                    // of message 6239.
                    if (!string.IsNullOrEmpty(row["IDSTR"].ToString()))
                    {
                        if (_pay.vncode == "VN106")
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_pay.TranType + " " + row["CARDCOMPANY_NAME"].ToString() + " : ", "************" + CreditInfo.creditlast4digit(row["IDSTR"].ToString()))));
                        }
                        else
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6239") + " : ", " ************" + CreditInfo.creditlast4digit(row["IDSTR"].ToString()))));  //카드사
                        }
                    }

                    // Any stored expiry date prints as the fixed text "XX/XX", so the real value
                    // never reaches the receipt.
                    if (!string.IsNullOrEmpty(row["EXPDATE"].ToString()))
                        contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5537") + " : ", "XX/XX")));  //유효기간

                    // 2018-08-15 카드홀더 옵션
                    if (!string.IsNullOrEmpty(row["IN_NAME"].ToString()) && clsConfig.codevals("CF120", 17) == "1")
                    {
                        contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6240") + " : ", row["IN_NAME"].ToString())));  //카드소지자
                    }

                    // The company name line is skipped for VN106, because its card number line
                    // already carries the name.
                    if (!string.IsNullOrEmpty(row["CARDCOMPANY_NAME"].ToString()) && _pay.vncode != "VN106")
                        contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6241") + " : ", row["CARDCOMPANY_NAME"].ToString())));  //카드사명

                    string strAppNo = string.Empty;

                    // APPNO is cut to its last 12 characters; a 15-character value keeps
                    // characters 4 to 15. The label depends on vncode. VN103 prints COMPANYNO
                    // instead of the approval number, and nothing when the card company name is
                    // "DEBIT".
                    if (!string.IsNullOrEmpty(row["APPNO"].ToString()))
                    {
                        strAppNo = row["APPNO"].ToString();
                        if (strAppNo.Length > 12)
                        {
                            strAppNo = strAppNo.Substring(strAppNo.Length - 12, 12);
                        }
                        if (_pay.vncode == "VN106")
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5896") + " : ", strAppNo)));  //1. 승인번호 -> 승인번호 : 
                        }
                        else if (_pay.vncode == "VN105") // Retrieval Reference
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6242") + " : ", strAppNo)));  //2. RetrievalRef# -> Retrieval Reference# :
                        }
                        else if (_pay.vncode == "VN103")  //CARDCOMPANY_NO 포함여부 판단 2018-08-10
                        {
                            if (row["CARDCOMPANY_NAME"].ToString() != "DEBIT")
                            {
                                contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6243") + " : ", row["COMPANYNO"].ToString())));  //3. 카드번호 -> 카드번호 : 
                            }
                        }
                        else
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6244") + " : ", strAppNo)));  //승인번호
                        }
                    }
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                    contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

                    // Amount line repeated with the same APPTYPE "2" sign rule.
                    if (row["apptype"].ToString() == "2")
                        contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6245") + " : ", (clsUtil.str2float(row["APPAMT"].ToString()) * -1).ToString(m_sStrTail))));  //카드전표번호
                    else
                        contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6245") + " : ", clsUtil.str2float(row["APPAMT"].ToString()).ToString(m_sStrTail))));  //카드전표번호

                    contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                    // Tip and total write-in lines go on swiped card receipts unless CF120 value 8
                    // is "1" or the print is a refund or ReCeipt. When a tip is already recorded,
                    // it and TotalDue follow 16 and 13 underscores. Otherwise the lines are bare
                    // runs of 20 and 17 underscores.
                    if (clsConfig.codevals("CF120", 8) != "1" && _pay.Swiped && _enmPrintType != PrintTypeEnum.환불출력 && _enmPrintType != PrintTypeEnum.ReCeipt)
                    {
                        if (Convert.ToDouble(TipAmt) > 0)
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1836") + "   ", string.Concat(new string('_', 16), TipAmt))));  //Tip(봉사료)
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1585") + " ", string.Concat(new string('_', 13), TotalDue))));  //Amount(TOTAL)
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                        }
                        else
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1836") + "   ", string.Concat(new string('_', 20)))));  //Tip(봉사료)
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1585") + " ", string.Concat(new string('_', 17)))));  //Amount(TOTAL)
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                    }

                    // The merchant copy (Customer false) gets the agreement memo and signature
                    // line, plus _pay.CustomerName when CF120 value 17 is "1", or the sign-exempt
                    // memo below the threshold. The customer copy adds only the refund memo, for
                    // ReCeipt prints outside VN103 and VN105.
                    if (!Customer)
                    {
                        if (!isNoVerify)
                        {
                            contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "MEMO", strAgreementMsg));
                            contents.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6246") + " :", "_________________________")));  //사인
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));

                            // 2018-08-15 카드홀더 옵션
                            if (!string.IsNullOrEmpty(_pay.CustomerName) && clsConfig.codevals("CF120", 17) == "1")
                            {
                                contents.Add(DocumentPrinter.GetContent("STR", "", _pay.CustomerName));
                            }

                            contents.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                            contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                        else
                        {
                            contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "MEMO", strSignExempt));
                            contents.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                            contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        }
                    }
                    else
                    {
                        if (_enmPrintType == PrintTypeEnum.ReCeipt && _pay.vncode != "VN103" && _pay.vncode != "VN105")
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                            contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                            contents.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg));
                            contents.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                        }
                    }

                    Issue = true;
                }

                // With chgPay and a _type other than "CARD", the paid amount and remaining balance
                // from _pay are added; & evaluates both sides.
                if (chgPay & _type != "CARD")
                {
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5536") + " : ", _pay.dpayed.ToString(m_sStrTail))));  //수납금액(목록)
                    contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5275") + " : ", _pay.dorgbal.ToString(m_sStrTail))));  //미수잔액
                }

                // Gift Card 잔액 조회

                string strCreditSql =
                    " SELECT C.CREDIT_NO, L.AMT AS IS_AMT, C.IS_AMT - C.US_AMT AS RAMT, L.SALE_TYPE " + Environment.NewLine +
                    " FROM CREDIT C " + Environment.NewLine +
                    " LEFT JOIN CREDIT_LOG L ON L.CREDIT_NO = C.CREDIT_NO " + Environment.NewLine +
                    " LEFT JOIN SALE_H H ON H.HDATE + H.HNO = L.SALE_ID " + Environment.NewLine +
                    " WHERE H.HDATE = @hdate AND H.HNO = @hno";
                // Gift cards touched by this sale are found through CREDIT_LOG, whose SALE_ID is
                // matched to HDATE followed by HNO. The WHERE on H drops log rows with no matching
                // sale, and only the first row found is printed even when several match.
                var creditCommand = new SqlCommand(strCreditSql);
                creditCommand.Parameters.AddWithValue("@hdate", (object)_hdate ?? DBNull.Value);
                creditCommand.Parameters.AddWithValue("@hno", (object)_hno ?? DBNull.Value);
                var creditSet = new DataSet();
                // A failed query or a missing result table falls back to an empty DataTable, which
                // skips the gift card block.
                var creditTable = clsDBProcess.DBSelect(creditCommand, creditSet) == 0 && creditSet.Tables.Count > 0 ? creditSet.Tables[0] : new DataTable();
                if (creditTable.Rows.Count > 0)  //SAME
                {
                    contents.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "", "GIFT CARD Info"));
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1534") + " : ", creditTable.Rows[0]["CREDIT_NO"].ToString())));  //GiftCard 번호

                    // SALE_TYPE "1" adds the logged IS_AMT line. The balance RAMT (CREDIT IS_AMT
                    // minus US_AMT) prints in every case.
                    if (creditTable.Rows[0]["SALE_TYPE"].ToString() == "1")  //충전
                    {
                        contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6247") + " : ", clsUtil.str2float(creditTable.Rows[0]["IS_AMT"]).ToString(m_sStrTail))));  // 총액 -> 충전액
                    }

                    contents.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5070") + " : ", clsUtil.str2float(creditTable.Rows[0]["RAMT"]).ToString(m_sStrTail))));  //GiftCard 잔액
                }

                // 차량번호 2019-08-30(Beta Test)

                if (ds.Tables[0].Rows[0]["BUSI_TYPE"]?.ToString() == "C")
                {
                    string strCarNumber = ds.Tables[0].Rows[0]["CAR_NUMBER"]?.ToString();

                    if (!string.IsNullOrEmpty(strCarNumber))
                    {
                        PrintDoubleLineInTwoLanguages(contents, clsConfig.getprintmsg("6428"), " : " + strCarNumber);  // 차량번호

                        obj_POSPrint.AddLine();
                    }
                }

                // Runs when the header had a service provider code. PAID "1" picks message 6854 or
                // 6855 for PAYCARD 1 or 2 and leaves the text empty for any other PAYCARD; any
                // other PAID value uses message 1973. The provider's NAME is looked up by that
                // code.
                if (!string.IsNullOrWhiteSpace(m_tinfo.serviceProvider))
                {
                    string strTipType = string.Empty;
                    var tipType = ds.Tables[0].Rows[0]["PAID"]?.ToString();
                    var paycard = ds.Tables[0].Rows[0]["PAYCARD"]?.ToString();

                    if (tipType == "1")
                    {
                        if (clsUtil.str2int32(paycard) == 1)
                        {
                            strTipType = clsConfig.getprintmsg("6854");
                        }
                        else if (clsUtil.str2int32(paycard) == 2)
                        {
                            strTipType = clsConfig.getprintmsg("6855");
                        }
                    }
                    else
                    {
                        strTipType = clsConfig.getprintmsg("1973");
                    }

                    var serviceName = SelectSingleValue("SELECT [NAME] FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE=@p0", m_tinfo.serviceProvider);

                    contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                    contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "MEMO", clsConfig.getprintmsg("6099") + " : " + serviceName + "\n"));
                    contents.Add(DocumentPrinter.GetContent("STR", "MEMO", strTipType + "\n"));
                    contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                }

                contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                contents.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));

                // VN103 and VN105 printed the time in the header, so this line is skipped for
                // them. CF120 value 18 empty or "0" prints the current time, "1" prints the sale's
                // REG_DATE, and any other value prints no date.
                if (_pay.vncode != "VN103" && _pay.vncode != "VN105")
                {
                    switch (clsConfig.codevals("CF120", 18))
                    {
                        case "":
                        case "0":
                            contents.Add(DocumentPrinter.GetContent("STR", "", DateTime.Now.ToString()));
                            break;
                        case "1":
                            contents.Add(DocumentPrinter.GetContent("STR", "", ds.Tables[0].Rows[0]["REG_DATE"].ToString()));
                            break;
                    }
                }

                // VN103 footer: message 6248, then one of four memo fields, chosen by whether CVM
                // equals "PIN VERIFIED" and whether the print is ReCeipt. Chip payments then list
                // the application label and the AID, TVR, IAD, TSI, ARC and CVM values from _pay.
                if (_pay.vncode == "VN103")
                {
                    contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6248")));  // 서명이 필요 없습니다.
                    contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                    contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                    if (_pay.CVM == "PIN VERIFIED")
                    {
                        if (_enmPrintType == PrintTypeEnum.ReCeipt)
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg_NETePay_PIN));
                        }
                        else
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "MEMO", strAgreementMsg_NETePay_PIN));
                        }
                    }
                    else
                    {
                        if (_enmPrintType == PrintTypeEnum.ReCeipt)
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg_NETePay));
                        }
                        else
                        {
                            contents.Add(DocumentPrinter.GetContent("STR", "MEMO", strAgreementMsg_NETePay));
                        }
                    }

                    if (_pay.Chip)
                    {
                        contents.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                        contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                        contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        contents.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6250") + " :" + _pay.ApplicationLabel)); // AID Name USA : CHASE DEBIT
                        contents.Add(DocumentPrinter.GetContent("STR", "", "AID :" + _pay.AID));
                        contents.Add(DocumentPrinter.GetContent("STR", "", "TVR :" + _pay.TVR));
                        contents.Add(DocumentPrinter.GetContent("STR", "", "IAD :" + _pay.IAD));
                        contents.Add(DocumentPrinter.GetContent("STR", "", "TSI :" + _pay.TSI));
                        contents.Add(DocumentPrinter.GetContent("STR", "", "ARC :" + _pay.ARC));
                        contents.Add(DocumentPrinter.GetContent("STR", "", "CVM :" + _pay.CVM));
                    }
                }

                contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                // CF120 value 20 is added as a centred memo on every receipt, even when empty.
                contents.Add(DocumentPrinter.GetContent("STR", "MEMO", clsConfig.codevals("CF120", 20)));  // 반품 정책
                contents.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));

                // The refund policy memo needs both vncode VN106 and at least one printed card
                // row.
                if ((_pay.vncode == "VN106") & Issue)
                {
                    contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                    contents.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundPolicytMsg));
                    contents.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                }

                // 2018-08-14 영수증 바코드 출력
                if (clsConfig.codevals("CF120", 13) == "1")
                {
                    // The barcode is CODE39 of the unmasked CHECK_NO.
                    contents.Add(DocumentPrinter.GetContent("BARCODE", "CODE39", ds.Tables[0].Rows[0]["CHECK_NO"].ToString()));  // Column 1에 체크번호 출력
                }

                contents.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                contents.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));  // Keep This Receipt//Merchant Copy
                // Copy label: message 6251 for the customer copy, 6252 otherwise.
                if (Customer)
                {
                    contents.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6251")));
                }
                else
                {
                    contents.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6252")));
                }
                contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                contents.Add(DocumentPrinter.GetContent("STR", "", ""));
                obj_POSPrint.AddEmptyLine(5);

                #region Print method selection
                Bitmap bitmapReceipt = null;

                // The printer is opened on the R00 port even in image mode and is disposed by the
                // using block. Image mode renders contents without printing. A port with a driver
                // prints the CF120 value 3 copy count, and a port named "email" in any letter case
                // sends contents to the customer's Mail. Any other port produces no output.
                using (DocumentPrinter printer =
                    new DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00")), clsPOSPrint.PRINTTYPE.ET, "R00"))
                {
                    if (getRecepitImage)
                    {
                        bitmapReceipt = printer.GetBitmap(contents);
                    }
                    else if (DocumentPrinter.CheckPrintDriver(clsConfig.GetPORT("R00")))
                    {
                        // As in the guard at the top of the method, an empty CF120 value 3 means
                        // one copy here.
                        int nRePrint = string.IsNullOrEmpty(clsConfig.codevals("CF120", 3)) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3));
                        printer.PrintData(contents, nRePrint);
                    }
                    else if (clsConfig.GetPORT("R00").ToLower() == "email")
                    {
                        string mail = SelectSingleValue("SELECT Mail FROM CUSTOMER WHERE CUSTOMER_CODE=@p0", strCustCode);
                        BillToEmail(contents, _hdate, _hno, mail, "Final Bill");
                    }
                }
                // The returned bitmap is non-null only in image mode.
                ds.Dispose();
                creditTable.Dispose();
                return bitmapReceipt;
                #endregion
            }
            // Reached only when the loop ran zero times, that is, a non-empty _type with a copy
            // count of 0 or less.
            return null;
        }

        private static string SelectSingleValue(string sql, params object[] values)
        {
            var command = new SqlCommand(sql);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);

            using (var result = new DataSet())
            {
                if (clsDBProcess.DBSelect(command, result) != 0 || result.Tables.Count == 0 || result.Tables[0].Rows.Count == 0)
                    return string.Empty;
                return result.Tables[0].Rows[0][0].ToString();
            }
        }
    }
}
