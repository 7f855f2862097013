/*
 * Builds and prints a receipt for an earlier sale whose header row is found by matching orgrecno
 * against SALE_H hdate+hno. Direct_MakeSaleBill reads that header, then appends printer entries to
 * one list of string arrays in print order: store header, processor details chosen by
 * _payinfo.vncode, item lines from _dt, totals and charges, a tender block chosen by _type, and
 * footer memos. Item quantities and prices, charges, the discount and paid amounts are printed
 * with their sign flipped. The two private helpers turn values into text for the SQL strings built
 * here. The finished list goes to the printer on the R00 port in one PrintData call.
 */
using ZENMETOR.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Globalization;
using POPsAPI.Helper;
using Models;
using POPsMiddleEast_Certify.Helper;
using PrintXP.POSPrinter;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// Converts the value with Convert.ToString and doubles every single quote so the text can
        /// sit between quotes in a SQL string literal; for example O'Neil becomes O''Neil. A null
        /// or DBNull value yields empty text, which gives an empty literal.
        /// </summary>
        private static string SqlQuote(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Converts to decimal and prints it with the invariant culture, so the SQL text always
        /// uses a dot as the decimal separator whatever the machine culture; 4.5 stays 4.5 rather
        /// than 4,5. DBNull or non-numeric text makes Convert.ToDecimal throw, so callers put 0
        /// into blank cells first.
        /// </summary>
        private static string SqlNumber(object value)
        {
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// _dt must have SNO, HDATE, HNO, PRICE, NAME and QTY columns. _nettotal, _dcall and
        /// charges feed the totals block, _type picks the tender block, and _enmPrintTarget picks
        /// the merchant or customer wording at the end. If no SALE_H row matches orgrecno, the
        /// reads of Rows[0] below throw before anything is printed.
        /// </summary>
        public void Direct_MakeSaleBill(string orgrecno, string _type, DataTable _dt, Models.PAYINFO _payinfo, double _dcall, double _nettotal, double _taxtotal, OrdCommon.PrintTarget _enmPrintTarget, POPs.TABLEINFO _tinfo, OrderCharges charges)
		{
			string amountFormat = string.Empty;
			string empty = string.Empty;
			// DBSelect takes a list of query strings together with the DataSet. Only one query is
			// added, so its result is Tables[0].
			System.Collections.ArrayList queries = new System.Collections.ArrayList();
			DataSet saleHeader = new DataSet();
			// Passed to WriteTaxIDs further down. The charge-tax label reads its tax names from a
			// second GetTaxesInfo call.
			TaxInfo taxesInfo = POPsAPI.Helper.Util.GetTaxesInfo();
			string employeeColumn = string.Empty;
			// Decides which employee code column goes into F_GETEMPNAME, which produces the name
			// in result column 1. CF124 position 7 set to "1" picks SERVER_EMPCODE; any other
			// value picks REG_EMPCODE.
			if (ZENMETOR.Util.clsConfig.codevals("CF124", 7) == "1")
			{
				employeeColumn = "SERVER_EMPCODE";
			}
			else
			{
				employeeColumn = "REG_EMPCODE";
			}
			// The first three result columns have no alias and are read by position in the header
			// loop: 0 is the table name, 1 the employee name, 2 BUSI_TYPE. Because the WHERE
			// clause compares hdate+hno with orgrecno, orgrecno must be the header's HDATE text
			// followed directly by its HNO text.
			queries.Add(string.Concat(new string[]
			{
				"select dbo.F_GETTABLENAME(tab_code),dbo.F_GETEMPNAME(",
				employeeColumn,
				"), SH.BUSI_TYPE, check_link, TAMT as TOTALDUE, SH.REG_DATE, TAX1, TAX2, TAX3, DEL_CHARGE_TAX, SURCHARGE_TAX from SALE_H SH ",
				System.Environment.NewLine,
				"where SH.hdate+SH.hno = '",
				SqlQuote(orgrecno),
				"'"
			}));
			// Loads the amount format string into amountFormat; every money value below is rendered with
			// it.
			ZENMETOR.Util.clsConfig.getformat("110", ref amountFormat);
			ZENMETOR.Util.clsDBProcess.DBSelect(queries, saleHeader);
			string tax1 = saleHeader.Tables[0].Rows[0]["TAX1"].ToString();
			string tax2 = saleHeader.Tables[0].Rows[0]["TAX2"].ToString();
			string tax3 = saleHeader.Tables[0].Rows[0]["TAX3"].ToString();
			string delChargeTax = saleHeader.Tables[0].Rows[0]["DEL_CHARGE_TAX"].ToString();
			string surchargeTax = saleHeader.Tables[0].Rows[0]["SURCHARGE_TAX"].ToString();
            // Each element is one printer entry from DocumentPrinter.GetContent. Entries print in
            // the order they are added, so moving an Add moves that line on the receipt.
            List<string[]> list = new System.Collections.Generic.List<string[]>();
            list.Clear();

            // Receives the same list that is printed at the end. Its two calls below sit between
            // direct additions to the list.
            POPsAPI.Helper.ReceiptBuilder<DocumentPrinter> rcptBuilder = new POPsAPI.Helper.ReceiptBuilder<DocumentPrinter>(list);


            // An IMAGE entry is added only when CF120 position 1 is "1".
            if(ZENMETOR.Util.clsConfig.codevals("CF120",1)=="1")
            {
                list.Add(DocumentPrinter.GetContent("IMAGE", "", ""));
            }
            // The header is centred, the store name from CF100 position 1 is set in FONT2, and
            // FONT1 is selected again for the lines after it.
            list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            list.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
            list.Add(DocumentPrinter.GetContent("STR", "STORENAME", clsConfig.codevals("CF100", 1)));
            list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            // Each optional header line is added only when its configured text is non-empty.
            if (clsConfig.codevals("CF100", 4).Length > 0)
            {
                list.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 4)));
            }
            // Prints when any one of the three values is non-empty. They are joined with single
            // spaces, so empty values still leave their spaces in the line.
            if (clsConfig.codevals("CF100", 11).Length > 0 || clsConfig.codevals("CF100", 12).Length > 0 || clsConfig.codevals("CF100", 5).Length > 0)
            {
                list.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 11) + " " + clsConfig.codevals("CF100", 12) + " " + clsConfig.codevals("CF100", 5)));
            }
            if (clsConfig.codevals("SR102", 1).Length > 0)
            {
                list.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("SR102", 1)));
            }
            // strappdate is cut by position: characters 0-3 year, 4-5 month, 6-7 day, 8-9 hour,
            // 10-11 minute, 12-13 second. It is printed as month/day/year hour:minute:second. Text
            // shorter than 14 characters makes Substring throw.
            if (_payinfo.vncode == "VN106" && !string.IsNullOrEmpty(_payinfo.strappdate))
            {
                string strappdate = _payinfo.strappdate;
                string year = strappdate.Substring(0, 4);
                string month = strappdate.Substring(4, 2);
                string day = strappdate.Substring(6, 2);
                string hour = strappdate.Substring(8, 2);
                string minute = strappdate.Substring(10, 2);
                string second = strappdate.Substring(12, 2);
                list.Add(DocumentPrinter.GetContent("STR", "", ""));
                list.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6259") + " : " + month + "/" + day + "/" + year + " " + hour + ":" + minute + ":" + second));
                list.Add(DocumentPrinter.GetContent("STR", "", ""));
                // Merchant ID on the left and terminal ID on the right, on one two-column line.
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", this.Str2Content(clsConfig.getprintmsg("6255") + " : " + _payinfo.MerchantID, clsConfig.getprintmsg("6260") + " : " + _payinfo.TerminalID)));
            }
            else
            {
                // Other processors get only the blank line, which keeps the spacing before the
                // next block.
                list.Add(DocumentPrinter.GetContent("STR", "", ""));
            }

            // When the activation key is of Demo type, a reversed banner in BOLD5 is inserted and
            // FONT1 is restored after it.
            if (ActiviationHelper.GetInfo().Type == KeyStatus.Demo)
            {
                list.Add(DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                list.Add(DocumentPrinter.GetContent("STR", "REVR", "This is demo version.    "));
                list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                list.Add(DocumentPrinter.GetContent("STR", "", ""));
            }
            list.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
            list.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("1766")));
            list.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
            list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            list.Add(DocumentPrinter.GetContent("STR", "", ""));
            // The masked check number is centred for every processor except VN105 and VN103,
            // unless CF120 position 19 is "1". VN105 prints it later inside its own processor
            // line, and VN103 prints InvoiceNum there instead.
            if (_payinfo.vncode != "VN105" && _payinfo.vncode != "VN103" && clsConfig.codevals("CF120", 19) != "1")
            {
                list.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                list.Add(DocumentPrinter.GetContent("STR", "", this.MaskCheckNo(saleHeader.Tables[0].Rows[0]["check_link"].ToString())));
                list.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                list.Add(DocumentPrinter.GetContent("STR", "", ""));
            }

            // When WriteTaxIDs returns true, rcptBuilder.AddLine(1) follows what it wrote.
            if (this.WriteTaxIDs(list, taxesInfo))
            {
                rcptBuilder.AddLine(1);
            }

            // Only VN105 and VN103 with an approval date take this branch, and the same
            // 14-character layout of strappdate is required. The left column of the second line is
            // the current local time as DateTime.Now.ToString gives it, and the right column is
            // the POS id.
            if ((_payinfo.vncode == "VN105" && !string.IsNullOrEmpty(_payinfo.strappdate)) || (_payinfo.vncode == "VN103" && !string.IsNullOrEmpty(_payinfo.strappdate)))
            {
                string strappdate2 = _payinfo.strappdate;
                string year = strappdate2.Substring(0, 4);
                string month = strappdate2.Substring(4, 2);
                string day = strappdate2.Substring(6, 2);
                string hour = strappdate2.Substring(8, 2);
                string minute = strappdate2.Substring(10, 2);
                string second = strappdate2.Substring(12, 2);
                list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                list.Add(DocumentPrinter.GetContent("STR", "", ""));
                list.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6255") + " : " + _payinfo.MerchantID));
                list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", this.Str2Content(System.DateTime.Now.ToString(), clsConfig.getprintmsg("6256") + " : " + clsUtil.getposid())));
                // The third line differs by processor. VN105 shows BatchNum with the masked check
                // number, and VN103 shows strTroutID with InvoiceNum.
                if (_payinfo.vncode == "VN105")
                {
                    list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6261") + " : " + _payinfo.BatchNum, clsConfig.getprintmsg("6257") + " # : " + this.MaskCheckNo(saleHeader.Tables[0].Rows[0]["check_link"].ToString()))));
                }
                if (_payinfo.vncode == "VN103")
                {
                    list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6225") + " #: " + _payinfo.strTroutID, clsConfig.getprintmsg("6257") + " # : " + _payinfo.InvoiceNum)));
                }
            }
            else
            {
                // Every other case prints only the POS id, right-aligned.
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("", clsConfig.getprintmsg("6256") + " : " + clsUtil.getposid())));
            }
            // Normally one header row. BUSI_TYPE in column 2 picks the left text: E gives message
            // 5451, T gives the table name, R gives message 1137, and any other value gives the
            // table name. When CF124 position 11 is "1", E and T print six spaces instead. The
            // right column is always the employee name.
            foreach (DataRow headerRow in saleHeader.Tables[0].Rows)
            {
                if (headerRow[2].ToString().Trim() == "E")
                {
                    if (clsConfig.codevals("CF124", 11) != "1")
                    {
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5451"), headerRow[1].ToString())));
                    }
                    else
                    {
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", headerRow[1].ToString())));
                    }
                }
                else if (headerRow[2].ToString().Trim() == "T")
                {
                    if (clsConfig.codevals("CF124", 11) != "1")
                    {
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(headerRow[0].ToString(), headerRow[1].ToString())));
                    }
                    else
                    {
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("      ", headerRow[1].ToString())));
                    }
                }
                else if (headerRow[2].ToString().Trim() == "R")
                {
                    list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1137"), headerRow[1].ToString())));
                }
                else
                {
                    list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(headerRow[0].ToString(), headerRow[1].ToString())));
                }

                
            }
            
           


			list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
			list.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
			// Column heading between two LINE1 rules. RecpForm joins messages 1344 and 6030 for
			// the left side, and message 1523 is on the right.
			list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(this.RecpForm(clsConfig.getprintmsg("1344"), clsConfig.getprintmsg("6030"), false), clsConfig.getprintmsg("1523"))));
			list.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
			// When CF120 position 10 is "1", the items are first merged through a temporary table
			// in one SQL batch. Otherwise the rows of _dt print exactly as given.
			if (clsConfig.codevals("CF120", 10) == "1")
			{
				DataSet merged = new DataSet();
				System.Text.StringBuilder sql = new System.Text.StringBuilder();
				// Drops any existing TMP_RINFO before CREATE TABLE, which would fail if a table of
				// that name were still present.
				sql.AppendLine("IF EXISTS (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='TMP_RINFO')");
				sql.AppendLine("BEGIN");
				sql.AppendLine("DROP TABLE TMP_RINFO");
				sql.AppendLine("END");
				sql.AppendLine("CREATE TABLE dbo.TMP_RINFO( ");
				sql.AppendLine("SNO  int, HDATE char(8), HNO  char(4), ");
				sql.AppendLine("PRICE numeric(11,3), NAME nvarchar(256), QTY numeric(11,3)) ");
				// A DBNull cell prints as empty text, so the second test in each check catches it.
				// The cell is then set to 0, which SqlNumber can convert. These writes change the
				// caller's _dt. HDATE and NAME are not defaulted, and SqlQuote renders an empty
				// value as ''.
				foreach (DataRow itemRow in _dt.Rows)
				{
					if (itemRow["SNO"] == null || itemRow["SNO"].ToString() == "")
					{
						itemRow["SNO"] = 0;
					}
					if (itemRow["HNO"] == null || itemRow["HNO"].ToString() == "")
					{
						itemRow["HNO"] = 0;
					}
					if (itemRow["PRICE"] == null || itemRow["PRICE"].ToString() == "")
					{
						itemRow["PRICE"] = 0;
					}
					if (itemRow["QTY"] == null || itemRow["QTY"].ToString() == "")
					{
						itemRow["QTY"] = 0;
					}
					sql.AppendLine("INSERT INTO TMP_RINFO(SNO, HDATE, HNO, PRICE, NAME, QTY) ");
					// For example, SNO 2, HNO 0005, PRICE 4.5, NAME Tea and QTY 2 produce VALUES
					// (2,'…','0005',4.5,N'Tea',2). HNO is quoted because the column is char(4).
					// The N prefix makes the name a Unicode literal for the nvarchar column.
					sql.AppendLine(string.Concat(new object[]
					{
						"VALUES (",
						SqlNumber(itemRow["SNO"]),
						",'",
						SqlQuote(itemRow["HDATE"]),
						"','",
						SqlQuote(itemRow["HNO"]),
						"',",
						SqlNumber(itemRow["PRICE"]),
						",N'",
						SqlQuote(itemRow["NAME"]),
						"',",
						SqlNumber(itemRow["QTY"]),
						")"
					}));
				}
				// Part one returns rows whose matching SALE_D line (LNO 0) is a weighted item
				// (WEIGHTCHK '1') one by one and unmerged. A row with no matching LNO 0 line in
				// SALE_D is in none of the three parts and disappears from the receipt.
				sql.AppendLine("		SELECT SNO, HDATE, HNO, PRICE, NAME, QTY");
				sql.AppendLine("		FROM TMP_RINFO A ");
				sql.AppendLine("		WHERE EXISTS (SELECT SNO ");
				sql.AppendLine("						FROM SALE_D B ");
				sql.AppendLine("						WHERE A.HDATE = B.HDATE ");
				sql.AppendLine("						  AND A.HNO = B.HNO ");
				sql.AppendLine("						  AND A.SNO =B.SNO ");
				sql.AppendLine("						  AND B.LNO = 0 ");
				sql.AppendLine("						  AND B.ITEM_CODE IN (SELECT ITEM_CODE FROM ITEM WHERE WEIGHTCHK = '1')) ");
				sql.AppendLine("");
				// Non-weighted rows with QTY >= 0 are grouped by NAME and PRICE, with quantities
				// summed and the largest SNO, HDATE and HNO kept. For example, Tea at 4.5 with SNO
				// 2 qty 1 and SNO 5 qty 2 becomes one row: SNO 5, qty 3.
				sql.AppendLine("		UNION ALL /* not weighted item and qty >= 0 */ ");
				sql.AppendLine("		SELECT MAX(SNO), MAX(HDATE), MAX(HNO), PRICE, NAME, SUM(QTY) ");
				sql.AppendLine("		FROM TMP_RINFO A ");
				sql.AppendLine("		WHERE EXISTS (SELECT SNO ");
				sql.AppendLine("						FROM SALE_D B ");
				sql.AppendLine("						WHERE A.HDATE = B.HDATE ");
				sql.AppendLine("						  AND A.HNO = B.HNO ");
				sql.AppendLine("						  AND A.SNO =B.SNO ");
				sql.AppendLine("						  AND B.LNO = 0 ");
				sql.AppendLine("						  AND B.ITEM_CODE IN (SELECT ITEM_CODE FROM ITEM WHERE ISNULL(WEIGHTCHK, '') <> '1')) ");
				sql.AppendLine("		AND QTY >= 0");
				sql.AppendLine("		GROUP BY NAME, PRICE");
				sql.AppendLine("");
				// Negative quantities are grouped apart, so a same-priced return does not cancel a
				// sale. Qty 2 and qty -1 stay as two lines instead of becoming one line of 1.
				sql.AppendLine("		UNION ALL /* not weighted item and qty < 0 */ ");
				sql.AppendLine("		SELECT MAX(SNO), MAX(HDATE), MAX(HNO), PRICE, NAME, SUM(QTY) ");
				sql.AppendLine("		FROM TMP_RINFO A");
				sql.AppendLine("		WHERE EXISTS (SELECT SNO ");
				sql.AppendLine("						FROM SALE_D B ");
				sql.AppendLine("						WHERE A.HDATE = B.HDATE ");
				sql.AppendLine("						  AND A.HNO = B.HNO ");
				sql.AppendLine("						  AND A.SNO =B.SNO ");
				sql.AppendLine("						  AND B.LNO = 0 ");
				sql.AppendLine("						  AND B.ITEM_CODE IN (SELECT ITEM_CODE FROM ITEM WHERE ISNULL(WEIGHTCHK, '') <> '1')) ");
				sql.AppendLine("		AND QTY < 0");
				sql.AppendLine("		GROUP BY NAME, PRICE ");
				// The ORDER BY sorts the whole UNION ALL result, not just the last part.
				sql.AppendLine("ORDER BY HDATE, HNO, SNO ");
				sql.AppendLine("");
				sql.AppendLine("DROP TABLE dbo.TMP_RINFO ");
				// _dt is replaced by the merged table only when DBSelect returns 0. _dt.Clear
				// first empties the caller's table, and the local reference then points at the
				// merged result. Any other return code keeps the original rows.
				if (clsDBProcess.DBSelect(sql.ToString(), merged, true) == 0)
				{
					_dt.Clear();
					_dt = merged.Tables[0];
				}
				foreach (DataRow itemRow in _dt.Rows)
				{
					// Quantity and price are both negated. Quantity uses the default ToString and
					// price uses amountFormat, so qty 2 at price 4.5 prints "-2" with -4.5 in the
					// amount format. PRICE is printed as stored and is not multiplied by the
					// quantity.
					string qty = (clsUtil.str2float(itemRow["QTY"].ToString()) * -1.0).ToString();
					string name = itemRow["NAME"].ToString();
					string price = (clsUtil.str2float(itemRow["PRICE"].ToString()) * -1.0).ToString(amountFormat);
					list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(this.RecpForm(qty, name, false), price)));
					// The size is looked up by orgrecno and the row's SNO. After merging, SNO is
					// the largest of the group, so that row's size is the one shown. A non-empty
					// size code is matched against BASH_CODE joined with BASD_CODE in BAS_D, and
					// the name prints indented by five spaces.
					string itemSize = clsDBProcess.DBSelect(string.Format("SELECT ItemSize FROM SALE_D WHERE HDATE+HNO='{0}' AND SNO='{1}'", SqlQuote(orgrecno), SqlQuote(itemRow["SNO"]?.ToString())), true);
					if (!string.IsNullOrEmpty(itemSize))
					{
						string sizeName = clsDBProcess.DBSelect(string.Format("SELECT [NAME] FROM BAS_D WHERE BASH_CODE+CONVERT(varchar,BASD_CODE)='{0}'", SqlQuote(itemSize)), true);
						list.Add(DocumentPrinter.GetContent("STR", "", "     " + sizeName));
					}
				}
			}
			else
			{
				// Same item rendering as the merged branch, applied to _dt as passed.
				foreach (DataRow itemRow in _dt.Rows)
				{
                    string qty = (clsUtil.str2float(itemRow["QTY"].ToString()) * -1.0).ToString();
					string name = itemRow["NAME"].ToString();
					string price = (clsUtil.str2float(itemRow["PRICE"].ToString()) * -1.0).ToString(amountFormat);
					list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(this.RecpForm(qty, name, false), price)));
					string itemSize = clsDBProcess.DBSelect(string.Format("SELECT ItemSize FROM SALE_D WHERE HDATE+HNO='{0}' AND SNO='{1}'", SqlQuote(orgrecno), SqlQuote(itemRow["SNO"]?.ToString())), true);
					if (!string.IsNullOrEmpty(itemSize))
					{
						string sizeName = clsDBProcess.DBSelect(string.Format("SELECT [NAME] FROM BAS_D WHERE BASH_CODE+CONVERT(varchar,BASD_CODE)='{0}'", SqlQuote(itemSize)), true);
						list.Add(DocumentPrinter.GetContent("STR", "", "     " + sizeName));
					}
				}
			}

			list.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
			list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            // The subtotal prints _nettotal as passed, before the charge adjustments below and
            // without a sign change.
            list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1595") + " : ", clsUtil.str2float((object)_nettotal).ToString(amountFormat))));
            // Each positive charge prints negated and is also subtracted from _nettotal. For
            // example, _nettotal 20 with Tax 1.5 and Tip 2 becomes 16.5. Zero or negative charges
            // print nothing and leave the total alone. The adjusted value is only used for the
            // final line under the discount.
            if (charges.Tax > 0)
            {
                _nettotal += charges.Tax * -1;
                string taxstr = string.Empty;
                // The label lists the names of taxes with a positive rate. With Tax1 and Tax2
                // active it reads "(Tax1Name + Tax2Name)".
                TaxInfo chargeTaxesInfo = POPsAPI.Helper.Util.GetTaxesInfo();
                if (chargeTaxesInfo.Tax1Rate > 0)
                {
                    taxstr = "(" + chargeTaxesInfo.Tax1Name;
                }
                if (chargeTaxesInfo.Tax2Rate > 0)
                {
                    taxstr = taxstr + " + " + chargeTaxesInfo.Tax2Name;
                }
                if (chargeTaxesInfo.Tax3Rate > 0)
                {
                    taxstr = taxstr + " + " + chargeTaxesInfo.Tax3Name;
                }
                taxstr = taxstr + ")";
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(taxstr + " : ", (charges.Tax * -1).ToString(amountFormat))));
            }
            if (charges.Surcharge > 0)
            {
                _nettotal += charges.Surcharge * -1;
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1376") + " : ", (charges.Surcharge * -1).ToString(amountFormat))));
            }
            if (charges.Tip > 0)
            {
                _nettotal += charges.Tip * -1;
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5257") + " : ", (charges.Tip * -1).ToString(amountFormat))));
            }
            if (charges.DelCharge > 0)
            {
                _nettotal += charges.DelCharge * -1;
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1517") + " : ", (charges.DelCharge * -1).ToString(amountFormat))));
            }
            if (charges.TableCharge > 0)
            {
                _nettotal += charges.TableCharge * -1;
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6631") + " : ", (charges.TableCharge * -1).ToString(amountFormat))));
            }

            // Runs only for a non-zero _dcall. The discount prints negated, and the next line
            // prints the adjusted _nettotal minus _dcall without negation. For example, 16.5 and 2
            // print -2 and 14.5.
            if (Math.Abs(_dcall) > 0)
            {
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1612") + " : ", (_dcall * -1).ToString(amountFormat))));
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1645") + " : ", (clsUtil.str2float((object)_nettotal) - clsUtil.str2float((object)_dcall)).ToString(amountFormat))));
			}
			list.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
            list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
			// CARD and CARD1 share this block. Neither matches the CASH/POINT/GIFT/SPROVIDER chain
			// that follows, so card receipts add nothing there.
			if (_type == "CARD" || _type == "CARD1")
			{
                bool signExempt = false;
                // signExempt is set when CF120 position 7 holds a positive limit and the paid amount is
                // below it. A set signExempt means the merchant copy prints the exemption memo instead
                // of a signature line; a blank setting counts as 0, which means no exemption.
                if ((string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7))) > 0 && _payinfo.dpayed < (string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7))))
				{
					signExempt = true;
				}
				else
				{
					signExempt = false;
				}
				list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_payinfo.TenderType + " " + clsConfig.getprintmsg("5198") + " : ", (_payinfo.dpayed * -1).ToString(amountFormat))));
                
                list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
				// VN102 prints EntryMethod as given. Otherwise the flags decide: Swiped (VN103
				// keeps the literal chip-fallback text), then Chip, then neither flag with
				// boolTerminal true, and finally message 5249.
				if (_payinfo.vncode == "VN102")
				{
					list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _payinfo.EntryMethod)));
				}
				else
                {
                    if (_payinfo.Swiped)
                    {
                        if (_payinfo.vncode == "VN103" && _payinfo.EntryMethod == "CHIP FALLBACK/SWIPED")
                        {
                            list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _payinfo.EntryMethod)));
                        }
                        else
                        {
                            list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6236"))));
                        }
                    }
                    else if (_payinfo.Chip)
                    {
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6237"))));
                    }
                    else if (!_payinfo.Swiped && !_payinfo.Chip && this.boolTerminal == true)
                    {
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6238"))));
                    }
                    else
                    {
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("5249"))));
                    }
                }
                // Only the last four digits from creditlast4digit are shown, after twelve
                // asterisks. VN106 labels the line with TranType and strcpname; other processors
                // use message 6239.
                if (!string.IsNullOrEmpty(_payinfo.strcardno))
				{
					if (_payinfo.vncode == "VN106")
					{
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("    " + _payinfo.TranType + " " + _payinfo.strcpname + " : ", "************" + CreditInfo.creditlast4digit(_payinfo.strcardno))));
					}
					else
					{
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6239") + " : ", "************" + CreditInfo.creditlast4digit(_payinfo.strcardno))));
					}
				}
				// Any expiry date present prints as the fixed text XX/XX, never the real value.
				if (!string.IsNullOrEmpty(_payinfo.strcardexpdate))
				{
                    list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5537") + " : ", "XX/XX")));
				}
				// The customer name prints only when CF120 position 17 is "1". The signature block
				// below uses the same test.
				if (!string.IsNullOrEmpty(_payinfo.CustomerName) && clsConfig.codevals("CF120",17) =="1")
				{
                    list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6240") + " : ", _payinfo.CustomerName)));
				}
				if (!string.IsNullOrEmpty(_payinfo.strcpname) && _payinfo.vncode != "VN106")
				{
					list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6241") + " : ", _payinfo.strcpname)));
				}
				// IDs longer than 12 characters keep their last 12, so a 16-character ID drops its
				// first four. For VN103 the line shows AuthCode instead, but still only when
				// strTroutID is non-empty.
				if (!string.IsNullOrEmpty(_payinfo.strTroutID))
				{
					string tranId = _payinfo.strTroutID;
					if (tranId.Length > 12)
					{
						tranId = _payinfo.strTroutID.Substring(tranId.Length - 12, 12);
					}
					if (_payinfo.vncode == "VN106")
					{
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5896") + " : ", tranId)));
					}
					else if (_payinfo.vncode == "VN105")
					{
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6242") + " : ", tranId)));
					}
					else if (_payinfo.vncode == "VN103")
					{
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6243") + " : ", _payinfo.AuthCode)));
					}
					else
					{
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6244") + " : ", tranId)));
					}
				}

                list.Add(DocumentPrinter.GetContent("FORMAT", "FAR", ""));
                list.Add(DocumentPrinter.GetContent("FONT", "LINE3", ""));
                list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                // With a card number, the paid total, processor memos and the signature area
                // follow. Without one, only message 6272 with the negated amount prints.
                if (!string.IsNullOrEmpty(_payinfo.strcardno))
				{
                    list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6227") + " : ", (_payinfo.dpayed * -1).ToString(amountFormat))));
                    list.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

                    // These two tests are exact opposites. VN105 and VN103 get message 6248, and
                    // every other processor gets the strRefundMsg memo.
                    if (_payinfo.vncode == "VN105" || _payinfo.vncode == "VN103")
                    {
                        list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                        list.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
                        list.Add(DocumentPrinter.GetContent("STR", "", ""));
                        list.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6248")));
                        list.Add(DocumentPrinter.GetContent("STR", "", ""));
                    }

                    if (_payinfo.vncode != "VN105" && _payinfo.vncode != "VN103")
					{
                        list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                        list.Add(DocumentPrinter.GetContent("STR", "", ""));
                        list.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg));
                        list.Add(DocumentPrinter.GetContent("STR", "", ""));
                    }
                    // For VN103 the memo depends on CVM. The exact text "PIN VERIFIED" selects the
                    // PIN variant; anything else selects the standard one.
                    if (_payinfo.vncode == "VN103")
                    {
                        if (_payinfo.CVM == "PIN VERIFIED")
                        {
                            list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                            list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            list.Add(DocumentPrinter.GetContent("STR", "", ""));
                            list.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg_NETePay_PIN));
                            list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                        }
                        else
                        {
                            list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                            list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                            list.Add(DocumentPrinter.GetContent("STR", "", ""));
                            list.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundMsg_NETePay));
                            list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                        }
                    }

                    // A merchant copy without signExempt gets a signature line, with the customer
                    // name under it when enabled. A merchant copy with signExempt gets the
                    // strSignExempt memo. A customer copy gets neither.
                    if (_enmPrintTarget == OrdCommon.PrintTarget.MERCHANT && !signExempt)
					{
                        list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                        list.Add(DocumentPrinter.GetContent("FONT", "UNDERLINE3", ""));
                        list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6246") + " :", "_________________________")));
                        list.Add(DocumentPrinter.GetContent("STR", "", ""));
                        list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                        if (!string.IsNullOrEmpty(_payinfo.CustomerName) && clsConfig.codevals("CF120", 17) == "1")
                        {
                            list.Add(DocumentPrinter.GetContent("STR", "", _payinfo.CustomerName));
                        }
                        list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                        list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                        
					}
					else if (_enmPrintTarget == OrdCommon.PrintTarget.MERCHANT)
					{
                        list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                        list.Add(DocumentPrinter.GetContent("STR", "MEMO", strSignExempt));
                        list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                        list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                    }
				}
				else
				{
                    list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6272") + " : ", (_payinfo.dpayed * -1).ToString(amountFormat))));
                }

                list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

            }
            // POINT, GIFT and SPROVIDER each print the negated paid amount under their own label.
            if (_type == "CASH")
            {
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1584") + " : ", (_payinfo.dpayed * -1).ToString(amountFormat))));
            }
			else if (_type == "POINT")
			{
				// balance holds the remaining point balance but is not printed; only the paid
				// amount appears, and only when the customer query returns something.
				string balanceText = clsDBProcess.DBSelect("select (addpoint - usepoint) from customer where customer_code = '" + SqlQuote(_payinfo.strcustomercode) + "'", true);
				// memberName is read here, and neither it nor balance is added to the list.
				string memberName = clsDBProcess.DBSelect("SELECT dbo.F_GETCUSTOMERNAME('" + SqlQuote(_payinfo.strcustomercode) + "')", true);
				if (!string.IsNullOrEmpty(balanceText))
				{
					string balance = clsUtil.str2float(balanceText).ToString();
                    list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5308") + " : ", (_payinfo.dpayed * -1).ToString(amountFormat))));
                    list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
				}
			}
			else if (_type == "GIFT")
			{
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1886") + " : ", (_payinfo.dpayed * -1).ToString(amountFormat))));
                list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));

                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("1534") + " : ", _payinfo.strcardno)));
                // The gift card number is printed unmasked, followed by dchange with the amount
                // format and no sign change.
                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("5070") + " : ", _payinfo.dchange.ToString(amountFormat))));
            }
            else if (_type == "SPROVIDER")
			{
                // HDATE and HNO come from the first row of _dt. An empty _dt gives null, which
                // SqlQuote renders as empty text, so both lookups then match on ''. The provider
                // name labels the negated paid amount.
                string HDATE = _dt.Rows.OfType<System.Data.DataRow>().Select(m=>m["HDATE"]?.ToString()).Distinct().FirstOrDefault();
                string HNO = _dt.Rows.OfType<System.Data.DataRow>().Select(m => m["HNO"]?.ToString()).Distinct().FirstOrDefault();
                string sProvdCode = clsDBProcess.DBSelect(string.Format("SELECT SPROVIDER_CODE FROM SALE_H WHERE HDATE='{0}' AND HNO='{1}'", SqlQuote(HDATE), SqlQuote(HNO)),true);
                string provdName = clsDBProcess.DBSelect(string.Format("SELECT [NAME] FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE='{0}'", SqlQuote(sProvdCode)), true);
                rcptBuilder.AddDoubleAlignmentRichString(provdName + " : ", (_payinfo.dpayed * -1).ToString(amountFormat), 1, 1);
            }

            // The pager block prints whenever TablePagerNo is non-null, in FONT3, centred.
            if (_tinfo.TablePagerNo != null)
            {
                list.Add(DocumentPrinter.GetContent("STR", "", ""));
                list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                list.Add(DocumentPrinter.GetContent("FONT", "FONT3", ""));
                list.Add(DocumentPrinter.GetContent("STR", "MEMO", _tinfo.TablePagerLabel + " : " + _tinfo.TablePagerNo + "\n"));
                list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                list.Add(DocumentPrinter.GetContent("STR", "", ""));
            }

            // Only processors other than VN105 and VN103 get a date line here. CF120 position 18
            // empty or "0" prints the current time, and "1" prints REG_DATE from the header. Any
            // other value prints only the rule.
            if (_payinfo.vncode != "VN105" && _payinfo.vncode != "VN103")
            {
                list.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
                list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                switch (clsConfig.codevals("CF120", 18))
                {
                    case "":
                    case "0":
                        list.Add(DocumentPrinter.GetContent("STR", "", System.DateTime.Now.ToString()));
                        break;
                    case "1":
                        list.Add(DocumentPrinter.GetContent("STR", "", saleHeader.Tables[0].Rows[0]["REG_DATE"].ToString()));
                        break;
                }
            }
            // EMV fields are printed only for VN103 chip transactions, one field per line, each
            // value as received.
            if (_payinfo.vncode == "VN103" && _payinfo.Chip)
            {
                list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                list.Add(DocumentPrinter.GetContent("STR", "", ""));
                list.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                list.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6250") + " :" + _payinfo.ApplicationLabel));
                list.Add(DocumentPrinter.GetContent("STR", "", "AID :" + _payinfo.AID));
                list.Add(DocumentPrinter.GetContent("STR", "", "TVR :" + _payinfo.TVR));
                list.Add(DocumentPrinter.GetContent("STR", "", "IAD :" + _payinfo.IAD));
                list.Add(DocumentPrinter.GetContent("STR", "", "TSI :" + _payinfo.TSI));
                list.Add(DocumentPrinter.GetContent("STR", "", "ARC :" + _payinfo.ARC));
                list.Add(DocumentPrinter.GetContent("STR", "", "CVM :" + _payinfo.CVM));
                list.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

            }
            list.Add(DocumentPrinter.GetContent("STR", "", ""));
            list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            // The CF120 position 20 text is always added as a centred memo, even when empty.
            list.Add(DocumentPrinter.GetContent("STR", "MEMO", clsConfig.codevals("CF120", 20)));
            list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
           
            if (_payinfo.vncode == "VN106")
            {
                list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
                list.Add(DocumentPrinter.GetContent("STR", "", ""));
                list.Add(DocumentPrinter.GetContent("STR", "MEMO", strRefundPolicytMsg));
                list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            }
            // The reason prints under its label whenever RefundReason is non-empty.
            if (!string.IsNullOrEmpty(_payinfo.RefundReason) && _payinfo.RefundReason != string.Empty)
            {
                list.Add(DocumentPrinter.GetContent("STR", "", ""));
                list.Add(DocumentPrinter.GetContent("STR", "MEMO", clsConfig.getprintmsg("1777") + " : "));
                list.Add(DocumentPrinter.GetContent("STR", "MEMO", _payinfo.RefundReason));
            }

            list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            // When CF120 position 13 is "1", a CODE39 barcode holds the full, unmasked check_link.
            if (clsConfig.codevals("CF120", 13) == "1")
            {
                list.Add(DocumentPrinter.GetContent("BARCODE", "CODE39", (saleHeader.Tables[0].Rows[0]["check_link"].ToString())));
               
            }

            // The copy label is chosen by the print target. Any target other than MERCHANT or
            // CUSTOMER adds no label.
            switch (_enmPrintTarget)
            {
                case OrdCommon.PrintTarget.MERCHANT:
                    list.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6252")));
                    break;
                case OrdCommon.PrintTarget.CUSTOMER:
                    list.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6251")));
                    break;
            }
            list.Add(DocumentPrinter.GetContent("STR", "", ""));

            // The port comes from GetPORT("R00") and the connection type is COM. The whole list is
            // sent in one PrintData call with 1 as its second argument, and then the printer and
            // the header DataSet are disposed.
            PrintXP.POSPrinter.DocumentPrinter printer = new DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00")), CALDEFEN.clsPOSPrint.PRINTTYPE.COM, "R00");
            printer.PrintData(list, 1);
            printer.Dispose();
            saleHeader.Dispose();
		}
	}
}
