/*
 * Builds and prints customer-facing order documents: a standalone delivery-address slip, an
 * address block appended to a caller's receipt list, and the full order bill, plus a count of
 * payment rows for a sale. Each path reads data with a SQL select built as a string, with quotes
 * doubled and null taken as empty, and uses the first row. It fills a List<string[]> of printer
 * commands through DocumentPrinter.GetContent, ReceiptBuilder and the PrintDoubleLine helpers.
 * That list is then printed on a port taken from clsConfig, rendered to a Bitmap, emailed, or
 * re-sent by PrintByOrderType to a printer chosen by order type. Store settings read through
 * clsConfig.codevals decide which lines appear and how many copies print.
 */
#region 20220811 - Thermal Printing Support Code Init
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Windows.Forms;
using ZENMETOR.Util;
#endregion
using POPsAPI.Helper;
using System.Text;
using System.Drawing;
using CALDEFEN;
using PrintXP.POSPrinter;
using Models;
using System.Security.Cryptography;
using iTextSharp.text.pdf;
using iTextSharp.text;
using Models.Enum;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        #region 결제영수증 인쇄(주문)
        /// <summary>
        /// Reads the sale's payment rows from ORDER_AC that are not recalled, have APPTYPE 1 or 3
        /// and a positive AMT, ordered by SNO. DBSelect returning 0 is treated as success here and
        /// in the other methods of this class. On success the method returns one less than the row
        /// count, so 3 rows give 2 and no rows give -1. On a failed select it disposes the table
        /// and returns 0.
        /// </summary>
        private int PrePay_prt(List<string[]> _al, string _strSaleDate, string _strCheck_Num, ref double _dSumPrePay)
        {
            string FC = "";
            clsConfig.getformat("110", ref FC);
            DataTable _dt = new DataTable();
            System.Text.StringBuilder _sql = new System.Text.StringBuilder();
            _sql.AppendLine("SELECT TAB_CODE, SALEDATE, CHECK_NO, SNO, POS_ID ");
            _sql.AppendLine("      , CASHBOX, PAY_GUBUN, PAY_TYPE, APPAMT, AMT");
            _sql.AppendLine("      , VAT, TIP_AMT, REG_EMPCODE, REG_DATE, APPTYPE");
            _sql.AppendLine("      , SETTLE_END, CARDCOMPANY_CODE, CARDCOMPANY_NAME");
            _sql.AppendLine("      , IDSTR, APPNO, APPDATE, EXPDATE");
            _sql.AppendLine("FROM ORDER_AC ");
            // The sale date and check number go into the SQL text as literals. Each single quote
            // is doubled so it stays inside the literal, and a null argument becomes an
            // empty-string literal.
            _sql.AppendLine("WHERE SALEDATE = '" + (_strSaleDate ?? "").Replace("'", "''") + "' ");
            _sql.AppendLine("AND CHECK_NO = '" + (_strCheck_Num ?? "").Replace("'", "''") + "' ");
            _sql.AppendLine(" AND RECALL_END IS NULL ");
            _sql.AppendLine("AND (APPTYPE = '1' OR APPTYPE = '3') ");
            _sql.AppendLine("AND AMT > 0 ");
            _sql.AppendLine("ORDER BY SNO ");
            if (clsDBProcess.DBSelect(_sql.ToString(), _dt, true, true) == 0)
            {
                for (int i = 0; i < _dt.Rows.Count - 1; i++)
                {
                    if (i > 8)
                        break;
                    try
                    {
                        string sTemp = string.Empty;
                        switch (_dt.Rows[i]["pay_type"].ToString().ToUpper())
                        {
                            case "PY100":
                            case "PY101":
                            case "PY102":
                            case "PY103":
                            case "PY104":
                            case "PY105":
                                break;
                        }
                    }
                    catch { }
                }
                return _dt.Rows.Count - 1;
            }
            else
            {
                _dt.Dispose();
                return 0;
            }
        }
        #region  20241020 - Add Delivery Address
        /// <summary>
        /// Prints a standalone delivery slip for one check on the K04 printer: the check number,
        /// address parts, customer phone and name, the delivery memo and the current time. Only the
        /// first row of the select is used. A failed select is logged and returns without printing,
        /// and so does a select with no rows.
        /// </summary>
        public void DirectPrint_DeliveryAddress(string strSaleDate, string strCheckNum)
        {
            #region <Init/>
            List<string[]> arrAddress = new List<string[]>();


            string FC = "";
            DataTable dataSetDeliveryAddress = new DataTable();
            #endregion

            clsConfig.getformat("110", ref FC);
            #region <SQL>
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.AppendLine("SELECT OD.CHECK_NO");
            sqlBuilder.AppendLine("    , CA.Address,CA.City, CA.State, CA.Zip, CA.Street");
            // The phone falls back to CU.MOBILE when CU.PHONE is NULL. Because both joins are
            // inner, an order whose address or customer row is absent returns no rows, so no slip
            // prints.
            sqlBuilder.AppendLine("	, ISNULL(CU.PHONE, CU.MOBILE) AS CUSTOMERPHONE");
            sqlBuilder.AppendLine("	, dbo.F_GETCUSTOMERNAME(CU.CUSTOMER_CODE) AS NAME");
            sqlBuilder.AppendLine("	, OD.DEL_MEMO");
            sqlBuilder.AppendLine("FROM ORDER_DEL OD");
            sqlBuilder.AppendLine("INNER JOIN CUSTOMER_ADDRESS CA");
            sqlBuilder.AppendLine("ON OD.ADDRESS_CODE = CA.ADDRESS_CODE");
            sqlBuilder.AppendLine("INNER JOIN CUSTOMER CU ");
            sqlBuilder.AppendLine("ON CU.CUSTOMER_CODE = CA.CUSTOMER_CODE");
            sqlBuilder.AppendLine("WHERE OD.SALEDATE = '" + (strSaleDate ?? "").Replace("'", "''") + "'");
            sqlBuilder.AppendLine("AND OD.CHECK_NO = '" + (strCheckNum ?? "").Replace("'", "''") + "'");
            #endregion

            if (clsDBProcess.DBSelect(sqlBuilder.ToString(), dataSetDeliveryAddress, true, true) != 0)
            {
                clsUtil.writeerrlog("Error");
                return;
            }
            if (dataSetDeliveryAddress.Rows.Count == 0)
                return;

            #region <Variables>
            string sAddress = dataSetDeliveryAddress.Rows[0]["Address"].ToString();
            string sZip = dataSetDeliveryAddress.Rows[0]["Zip"].ToString();
            string sCity = dataSetDeliveryAddress.Rows[0]["City"].ToString();
            string sState = dataSetDeliveryAddress.Rows[0]["State"].ToString();
            string sCustomerPhone = dataSetDeliveryAddress.Rows[0]["CUSTOMERPHONE"].ToString();
            string sCustomerName = dataSetDeliveryAddress.Rows[0]["NAME"].ToString();
            string sDelMemo = dataSetDeliveryAddress.Rows[0]["DEL_MEMO"].ToString();
            string sStreet = dataSetDeliveryAddress.Rows[0]["Street"].ToString();
            #endregion


            #region SET DATA TO RECEIPT
            // infoBuilder is given arrAddress, which is the same list passed to the
            // PrintDoubleLineInPrimaryLanguage calls and later to PrintData. The calls below are
            // all made against that one list in the order written.
            ReceiptBuilder<DocumentPrinter> infoBuilder = new ReceiptBuilder<DocumentPrinter>(arrAddress);
            PrintDoubleLineInPrimaryLanguage(arrAddress, clsConfig.getprintmsg("1550"), strCheckNum, 4, 4);
            infoBuilder.AddLine();
            infoBuilder.AddEmptyLine();

            PrintDoubleLineInPrimaryLanguage(arrAddress, clsConfig.getprintmsg("1263"), " : " + sAddress);
            // Each address part is passed as an indented print-message label and its value to a
            // double-aligned line. The line is added even when the value is empty.
            infoBuilder.AddDoubleAlignmentRichString("   - " + clsConfig.getprintmsg("5442"), sStreet);
            infoBuilder.AddDoubleAlignmentRichString("   - " + clsConfig.getprintmsg("1264"), sCity);
            infoBuilder.AddDoubleAlignmentRichString("   - " + clsConfig.getprintmsg("1265"), sState);
            infoBuilder.AddDoubleAlignmentRichString("   - " + clsConfig.getprintmsg("5441"), sZip);

            PrintDoubleLineInPrimaryLanguage(arrAddress, clsConfig.getprintmsg("6053"), " : " + sCustomerPhone);
            PrintDoubleLineInPrimaryLanguage(arrAddress, clsConfig.getprintmsg("5163"), " : " + sCustomerName);

            infoBuilder.AddEmptyLine();
            PrintDoubleLineInPrimaryLanguage(arrAddress, "MEMO", " : " + sDelMemo);
            infoBuilder.AddEmptyLine();

            infoBuilder.AddLine();
            // The slip ends with the print time, then empty lines, then a dash line.
            infoBuilder.AddRichString(DateTime.Now.ToString());
            infoBuilder.AddEmptyLine(3);
            infoBuilder.AddRichString("-");





            try
            {
                // Both the port name and the printer code come from K04. Any exception from
                // creating the printer, reading the copy count or printing is caught below and
                // logged, so the caller never sees a failure.
                DocumentPrinter _receipt = new DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("K04")), clsPOSPrint.PRINTTYPE.LPT, "K04");
                // The copy count comes from CF120 field 3, one when blank; Convert.ToInt32 throws on
                // a non-numeric value, which lands in the catch below and nothing is printed.
                int nPrintCnt = string.IsNullOrEmpty(clsConfig.codevals("CF120", 3)) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3));
                _receipt.PrintData(arrAddress, nPrintCnt);
                _receipt.Dispose();
            }
            catch (Exception ex)
            {
                clsUtil.writeerrlog("[DELIVERY ADDres PRINT ERROR] : " + ex.ToString());
            }

            #endregion

        }

        #endregion
        /// <summary>
        /// Appends a delivery-address block for one check to the caller's list arr rather than
        /// printing it: a rule, an empty line, the non-empty address parts, then phone and name.
        /// Unlike DirectPrint_DeliveryAddress, the phone here is CUSTOMER_CRM.DELPHONE and the
        /// customer is reached through ORDER_H. Because every join is inner, an order without a
        /// CUSTOMER_CRM row yields no rows, and nothing is appended.
        /// </summary>
        private void InsertAddress(List<string[]> arr, string strSaleDate, string strCheckNum)
        {
            // arrAddress refers to the same list object as arr, so every line added below is
            // visible to the caller.
            List<string[]> arrAddress = arr;


            string FC = "";
            DataTable da = new DataTable();
            clsConfig.getformat("110", ref FC);
            #region SQL
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT OH.CHECK_NO");
            sb.AppendLine("    , CA.Address,CA.City, CA.State, CA.Zip, CA.Street");
            sb.AppendLine("    , CC.DELPHONE AS CUSTOMERPHONE");
            sb.AppendLine("    , dbo.F_GETCUSTOMERNAME(CT.CUSTOMER_CODE) AS NAME");
            sb.AppendLine("    , OD.DEL_MEMO, CC.DELAREA");
            sb.AppendLine("FROM ORDER_H OH");
            sb.AppendLine("INNER JOIN ORDER_DEL OD");
            sb.AppendLine("ON OH.CHECK_NO = OD.CHECK_NO AND OH.SALEDATE = OD.SALEDATE");
            sb.AppendLine("INNER JOIN CUSTOMER CT");
            sb.AppendLine("ON OH.CUSTOMER_CODE = CT.CUSTOMER_CODE");
            sb.AppendLine("INNER JOIN CUSTOMER_ADDRESS CA");
            sb.AppendLine("ON OD.ADDRESS_CODE = CA.ADDRESS_CODE");
            sb.AppendLine("INNER JOIN CUSTOMER_CRM CC");
            sb.AppendLine("ON OH.CUSTOMER_CODE = CC.CUSTOMER_CODE");
            sb.AppendLine("WHERE OH.SALEDATE = '" + (strSaleDate ?? "").Replace("'", "''") + "'");
            sb.AppendLine("AND OH.CHECK_NO = '" + (strCheckNum ?? "").Replace("'", "''") + "'");
            #endregion
            // A failed select is logged and leaves arr unchanged. An empty result returns
            // silently.
            if (clsDBProcess.DBSelect(sb.ToString(), da, true, true) != 0)
            {
                clsUtil.writeerrlog("Error");
                return;
            }
            if (da.Rows.Count == 0)
                return;


            #region <Variables>
            string sAddress = da.Rows[0]["Address"].ToString();
            string sZip = da.Rows[0]["Zip"].ToString();
            string sCity = da.Rows[0]["City"].ToString();
            string sState = da.Rows[0]["State"].ToString();
            string sCustomerPhone = da.Rows[0]["CUSTOMERPHONE"].ToString();
            string sCustomerName = da.Rows[0]["NAME"].ToString();
            string sDelMemo = da.Rows[0]["DEL_MEMO"].ToString();
            string sStreet = da.Rows[0]["Street"].ToString();
            #endregion


            #region SET DATA TO RECEIPT
            ReceiptBuilder<DocumentPrinter> infoBuilder = new ReceiptBuilder<DocumentPrinter>(arrAddress);

            infoBuilder.AddLine();
            infoBuilder.AddEmptyLine();
            // The address, city, street, state and zip lines are each skipped when blank, so a
            // partial address prints only its filled parts. The phone and name lines below are
            // added even when empty, leaving a label followed by " : " and nothing else.
            if (!string.IsNullOrEmpty(sAddress))
            {
                PrintDoubleLineInPrimaryLanguage(arrAddress, "Address", " : " + sAddress);
            }
            if (!string.IsNullOrEmpty(sCity))
                infoBuilder.AddDoubleAlignmentRichString("   - " + clsConfig.getprintmsg("1264"), sCity);
            if (!string.IsNullOrEmpty(sStreet))
                infoBuilder.AddDoubleAlignmentRichString("   - " + clsConfig.getprintmsg("5442"), sStreet);
            if (!string.IsNullOrEmpty(sState))
                infoBuilder.AddDoubleAlignmentRichString("   - " + clsConfig.getprintmsg("1265"), sState);
            if (!string.IsNullOrEmpty(sZip))
                infoBuilder.AddDoubleAlignmentRichString("   - " + clsConfig.getprintmsg("5441"), sZip);

            PrintDoubleLineInPrimaryLanguage(arrAddress, clsConfig.getprintmsg("6053"), " : " + sCustomerPhone);
            PrintDoubleLineInPrimaryLanguage(arrAddress, clsConfig.getprintmsg("5163"), " : " + sCustomerName);
            #endregion

        }

        /// <summary>
        /// Builds the full order bill for a table into a command list, then returns it as a Bitmap
        /// or prints it. The list holds a header from settings, then the check number, an
        /// order-type header, item lines, footnote, tax IDs and totals. With getBillImage true the
        /// bitmap is returned and nothing is printed. Otherwise cnt copies go to _portname or the
        /// bill is emailed, the list also goes to PrintByOrderType, and null is returned. Any
        /// exception is logged and null is returned.
        /// </summary>
        public Bitmap DirectPrint_OrderBill(POPs.TABLEINFO _table, DataSet da, string _portname, int cnt, bool getBillImage)
        {
            string FC = "";
            clsConfig.getformat("110", ref FC);
            string strType = string.Empty;
            try
            {

                // Tax settings are read once and shared by WriteTaxIDs and PrintCalcInfo below.
                TaxInfo taxInfo = POPsAPI.Helper.Util.GetTaxesInfo();

                DocumentPrinter _receipt = new DocumentPrinter(string.Format("{0}", _portname), clsPOSPrint.PRINTTYPE.LPT, "B00");

                double _dgratuit = _table.dcall;
                double _dcprice = _table.dcprice;
                string _dc_ratebas = _table.dc_ratebas;

                string TotalAmount = _table.TotalAmount.ToString(FC);
                string SubAmount = _table.SubTotal.ToString(FC);
                string SurAmount = _table.dSurcharge.ToString(FC);
                string delCharge = _table.dDelCharge.ToString(FC);
                string EmpName = _table.EmpName;

                List<String[]> arr = new List<string[]>();
                arr.Clear();

                ReceiptBuilder<DocumentPrinter> infoBuilder = new ReceiptBuilder<DocumentPrinter>(arr);

                // The logo entry is added only when CF121 field 1 is "1". The store name prints
                // centered in BOLD5, and CF100 field 15 adds an optional second line.
                if (clsConfig.codevals("CF121", 1) == "1")
                    arr.Add(DocumentPrinter.GetContent("IMAGE", "", ""));
                arr.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                arr.Add(DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                arr.Add(DocumentPrinter.GetContent("STR", "STORENAME", clsConfig.codevals("CF100", 1)));
                if (!string.IsNullOrEmpty(clsConfig.codevals("CF100", 15)))
                {
                    arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 15)));
                }
                arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                arr.Add(DocumentPrinter.GetContent("STR", "", ""));


                //ADDRESS
                if (clsConfig.codevals("CF100", 4).Length > 0)
                    arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 4)));

                // The second address line joins CF100 fields 11, 12 and 5 with single spaces. It
                // prints when any of the three is non-empty, so blank fields leave doubled spaces;
                // for example "A", "" and "B" give "A  B".
                if (clsConfig.codevals("CF100", 11).Length > 0 || clsConfig.codevals("CF100", 12).Length > 0 || clsConfig.codevals("CF100", 5).Length > 0)
                    arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 11) + " " + clsConfig.codevals("CF100", 12) + " " + clsConfig.codevals("CF100", 5)));
                if (clsConfig.codevals("SR102", 1).Length > 0)
                    arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("SR102", 1)));
                //ADDRESS END
                arr.Add(DocumentPrinter.GetContent("STR", "", ""));
                // Alignment switches from CENTER to NEAR for the rest of the bill.
                arr.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                {
                    // The car number line is added only when CarNumber has non-whitespace text.
                    if (!string.IsNullOrWhiteSpace(_table.CarNumber))
                    {
                        arr.Add(DocumentPrinter.GetContent("FONT", "BOLD2", ""));
                        arr.Add(DocumentPrinter.GetContent("STR", "STR", $"{clsConfig.getprintmsg("6585")} : {_table.CarNumber}"));
                    }
                    arr.Add(DocumentPrinter.GetContent("FONT", "BOLD3", ""));
                    // The check number passes through MaskCheckNo before it is printed.
                    arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1586") + "# " + MaskCheckNo(_table.check_num)));


                    arr.Add(DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                    // strprocess chooses the order-type header: E, T, DELIVERY, R, C and A each
                    // get their own label, and any other value, including D, prints the table
                    // name. For E and T, CF124 field 11 set to "1" replaces the labelled lines
                    // with one ALIGNDOUBLE entry. That entry joins six spaces and EmpName with a
                    // pipe.
                    if (_table.strprocess == "E")
                    {
                        if (clsConfig.codevals("CF124", 11) != "1")
                        {
                            PrintDoubleLineInPrimaryLanguage(arr, clsConfig.getprintmsg("5451"), EmpName, null, 3);
                            PrintDoubleLineInSecoundLanguage(arr, clsConfig.getprintmsg("5451"), "", null, 3);
                        }
                        else
                        {
                            arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", string.Format("{0}|{1}", "      ", EmpName)));
                        }
                    }
                    else if (_table.strprocess == "T")
                    {
                        if (clsConfig.codevals("CF124", 11) != "1")
                        {
                            string takeout = clsConfig.getprintmsg("5452");
                            // The label defaults to message 5452 and changes to 5451 only when the
                            // table name is "eatin" in any letter case. A null tablename throws
                            // here, and the outer catch then returns null with no bill.
                            switch (_table.tablename.ToLower())
                            {
                                case "takeout":
                                    takeout = clsConfig.getprintmsg("5452");
                                    break;
                                case "eatin":
                                    takeout = clsConfig.getprintmsg("5451");
                                    break;
                            }

                            PrintDoubleLineInTwoLanguages(arr, takeout, EmpName, null, 2);
                        }
                        else
                        {
                            arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", string.Format("{0}|{1}", "      ", EmpName)));
                        }
                    }
                    else if (_table.strprocess == "DELIVERY")
                    {
                        PrintDoubleLineInTwoLanguages(arr, clsConfig.getprintmsg("1137"), EmpName, null, 2);
                    }
                    else if (_table.strprocess == "R")//reserve
                    {
                        PrintDoubleLineInTwoLanguages(arr, clsConfig.getprintmsg("1137"), EmpName, null, 2);
                    }
                    else if (_table.strprocess == "C")//curb
                    {
                        PrintDoubleLineInTwoLanguages(arr, clsConfig.getprintmsg("1136"), EmpName, null, 2);
                    }
                    else if (_table.strprocess == "A")//pickup
                    {
                        // For pickup orders IsDelivery picks both the header label and strType.
                        // strType labels the collect time printed after the rule.
                        if (_table.IsDelivery)
                        {
                            PrintDoubleLineInTwoLanguages(arr, clsConfig.getprintmsg("6661"), EmpName, null, 2);
                            strType = clsConfig.getprintmsg("5050");
                        }
                        else
                        {
                            PrintDoubleLineInTwoLanguages(arr, clsConfig.getprintmsg("6660"), EmpName, null, 2);
                            strType = clsConfig.getprintmsg("6662");
                        }
                    }
                    else
                    {
                        PrintDoubleLineInTwoLanguages(arr, _table.tablename, EmpName, null, 2);
                    }

                }

                arr.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

                if (_table.strprocess == "A")
                {
                    // CollectDate is read from the first row of da.Tables[0]. If that table has no
                    // rows, the exception is caught below and the method returns null without
                    // printing.
                    PrintLineInTwoLanguages(arr, $"{strType}: {clsUtil.str2datetime(da.Tables[0].Rows[0]["CollectDate"]?.ToString())}", null, null, Alignment.Left);
                    infoBuilder.AddLine();
                }


                //1st Qty Price
                #region Order Item2

                if (da.Tables[1].Rows.Count > 0)
                {
                    arr.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    foreach (DataRow row in da.Tables[1].Rows)
                    {
                        // At most one footnote line is added, because the loop stops at the first
                        // item whose name1 starts with "* ".
                        if (row["name1"].ToString().StartsWith("* "))
                        {
                            arr.Add(DocumentPrinter.GetContent("STR", "", $"* : {clsConfig.getprintmsg("6273")}"));
                            break;
                        }
                    }        
                }
                // A rule follows the tax IDs only when WriteTaxIDs returns true.
                if (WriteTaxIDs(arr, taxInfo))
                {
                    infoBuilder.AddLine();
                }

                // CF121 field 2 picks the single-line or two-line item layout, and field 10 set to
                // "1" picks the alternate method within each. Any other field-2 value adds no item
                // lines, though the rules around them still print.
                switch (clsConfig.codevals("CF121", 2))
                {
                    case "F2100"://ENG
                        if (clsConfig.codevals("CF121", 10) == "1")
                            Item_Print2(da, arr, Models.Enum.PrintTypeEnum.Order, "O");
                        else
                            Item_Print(da, arr, Models.Enum.PrintTypeEnum.Order, "O");
                        break;
                    case "F2101"://EN+ES
                        if (clsConfig.codevals("CF121", 10) == "1")
                            Item_2Line_Print2(da, arr, Models.Enum.PrintTypeEnum.Order);
                        else
                            Item_2Line_Print(da, arr, Models.Enum.PrintTypeEnum.Order);
                        break;
                }
                arr.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                #endregion
                // _table and _dgratuit are passed by ref, so the totals step can change them
                // before the bill is output.
                PrintCalcInfo(ref _table, da, arr, FC, ref _dgratuit, _dcprice, _dc_ratebas, TotalAmount, SubAmount, SurAmount, delCharge, taxInfo);

                // print start
                Bitmap bmp = null;

                // When only an image is requested, the finally disposes the printer after
                // GetBitmap whether or not it throws. The return skips printing, email and
                // PrintByOrderType.
                if (getBillImage)
                {
                    try
                    {
                        bmp = _receipt.GetBitmap(arr);
                        return bmp;
                    }
                    finally
                    {
                        _receipt.Dispose();
                    }
                }

                // Printing to _portname happens only when CheckPrintDriver accepts it. Otherwise,
                // if the B00 port setting is "email" in any letter case, the bill goes to the
                // customer's email address. If neither holds, this port gets nothing.
                if (DocumentPrinter.CheckPrintDriver(_portname))
                {
                    _receipt.PrintData(arr, cnt);
                    _receipt.Dispose();
                }
                else if (clsConfig.GetPORT("B00").ToLower() == "email")
                {
                    BillToEmail(arr, _table.saledate, _table.check_num, _table.CustomerEmail, "Order Bill");
                }

                // The same list then goes to the printer for the order type. This happens even
                // after an email, or when the first port was not used.
                PrintByOrderType(arr, _table.strprocess);

                // bmp is still null on this path, so the return value alone does not tell a
                // printed bill apart from a caught error.
                return bmp;
            }
            catch (Exception ex1)
            {
                clsUtil.writeerrlog("[ORDER PRINT ERROR] : " + ex1.ToString());
                return null;
            }
        }
        /// <summary>
        /// Sends a finished bill to the printer tied to an order type. For D, T, E, R and C, CF157
        /// fields 1 to 5 give the copy count, and the ports DIN, TAK, EAT, DEL and THR give the
        /// destination. Any other type, such as A or DELIVERY, leaves the port empty and the count
        /// at 0, and those values still reach CheckPrintDriver.
        /// </summary>
        private void PrintByOrderType(List<string[]> arr, string ProcessType)
        {
            int numberOfPrint = 0;
            string post = string.Empty;
            switch (ProcessType)
            {
                case "D":
                    numberOfPrint = clsUtil.str2int32(clsConfig.codevals("CF157", 1));
                    post = clsConfig.GetPORT("DIN");
                    break;
                case "T":
                    numberOfPrint = clsUtil.str2int32(clsConfig.codevals("CF157", 2));
                    post = clsConfig.GetPORT("TAK");
                    break;
                case "E":
                    numberOfPrint = clsUtil.str2int32(clsConfig.codevals("CF157", 3));
                    post = clsConfig.GetPORT("EAT");
                    break;
                case "R":
                    numberOfPrint = clsUtil.str2int32(clsConfig.codevals("CF157", 4));
                    post = clsConfig.GetPORT("DEL");
                    break;
                case "C":
                    numberOfPrint = clsUtil.str2int32(clsConfig.codevals("CF157", 5));
                    post = clsConfig.GetPORT("THR");
                    break;
            }
            // The printer object is created before the driver check. It prints numberOfPrint
            // copies only when CheckPrintDriver accepts the port.
            DocumentPrinter _receipt = new DocumentPrinter(string.Format("{0}", post), clsPOSPrint.PRINTTYPE.LPT, "B00");
            if (DocumentPrinter.CheckPrintDriver(post))
            {
                _receipt.PrintData(arr, numberOfPrint);
                _receipt.Dispose();
            }
        }
        #endregion
    }
}
