/*
 * Formats an order's item rows into printer content lines appended to a shared list of string
 * arrays. Item_Print2 and Item_2Line_Print2 first call Item_Print2_GetDataSet. That method loads
 * every item, attached row and sub-item into one SQL Server temp table, merges identical
 * single-row items, and returns them ordered by seat, SNO and LNO. Those two printers then walk
 * that one table, print a seat heading whenever the seat changes, and hold each item's discount
 * line until the SNO changes. Item_2Line_Print instead reads the caller's tables 1 to 4 directly
 * and finds attached rows per item with DataTable.Select. Every path ends each row with
 * PrintItemTax.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using ZENMETOR.Util;
using System.Linq;
using Models.Enum;
using POPsAPI.Helper;
using PrintXP.POSPrinter;
namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// Prints one line per item with quantity, name and amount, then indented attached rows, a
        /// held discount line per SNO, and the item's tax lines. _printer "R" or "O" selects which
        /// dual-language flag decides whether second names are printed.
        /// </summary>
        public void Item_Print2(DataSet _da, List<string[]> _arr, PrintTypeEnum _enmPrintType, string _printer)
        {
            // The builder is constructed over _arr. Only the main item line is written through it;
            // every other line goes straight to _arr.
            ReceiptBuilder<DocumentPrinter> _printingBuilder = new ReceiptBuilder<DocumentPrinter>(_arr);
            bool receiptDualLang;
            bool orderDualLang;
            DataSet ds;
            // When the grouping query fails, the method returns before anything is printed,
            // including the header.
            if (!Item_Print2_GetDataSet(_da, out receiptDualLang, out orderDualLang, out ds))
                return;
            string _format = "";

            // Amounts in this method use the numeric format string looked up under key "110".
            clsConfig.getformat("110", ref _format);

            PrintOrderHeader(_arr, "Amount");
            // stiptmpsno holds the SNO whose discount line waits in optipstr/optipamt, and empty
            // means none is waiting. stiptempshowseatno remembers the last seat heading printed.
            string stiptmpsno = string.Empty;
            string optipstr = string.Empty;
            string optipamt = string.Empty;
            string stiptempshowseatno = string.Empty;
            foreach (DataRow _dr in ds.Tables[0].Rows)
            {
                var sno = _dr["sno"].ToString();
                // A new SNO means the previous item and its attached rows are finished. Its held
                // discount is printed now, after those rows, and the waiting state is cleared.
                if (stiptmpsno != "" && sno != stiptmpsno)
                {
                    _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(optipstr, optipamt)));
                    stiptmpsno = string.Empty;
                    optipstr = string.Empty;
                    optipamt = string.Empty;
                }

                string _qty;
                {
                    // The quantity is passed through a number and rendered with default double
                    // formatting, so its text no longer depends on how the column value was
                    // stored.
                    double _qtynvl = clsUtil.str2float(_dr["QTY"].ToString());
                    _qty = _qtynvl.ToString();
                }
                // A row counts as weighed when it has a UnitCode or WEIGHTCHK is "1". Its quantity
                // is then formatted with the unit-specific format from Util.GetUnitFormat.
                bool isWeightItem = !string.IsNullOrWhiteSpace(_dr["UnitCode"]?.ToString());
                if (isWeightItem || _dr["WEIGHTCHK"]?.ToString() == "1")
                {
                    double _qtynvl = clsUtil.str2float(_dr["QTY"].ToString());
                    _qty = _qtynvl.ToString(Util.GetUnitFormat(_dr["UnitCode"]?.ToString()));
                }
                // Rows with LNO "0" and a non-empty NAME1 are printed as main item lines with an
                // amount.
                if (_dr["lno"].ToString() == "0" && _dr["name1"] != null && _dr["name1"].ToString() != "")
                {
                    string stocketpstr = string.Empty;

                    if (_dr["qty"] == null)
                    {
                        stocketpstr = "  " + _dr["name1"].ToString().Trim();
                    }
                    else
                    {
                        stocketpstr = _dr["name1"].ToString().Trim();
                    }
                    string filed2 = _dr["name2"].ToString().Trim();

                    string optipdcamt = string.Empty;

                    double _amountnvl;
                    // Weighed items charge MPRICE once plus (PRICE - MPRICE) per unit of quantity.
                    // For example, PRICE 5, MPRICE 1 and QTY 2 give (5 - 1) * 2 + 1 = 9. Other
                    // items are PRICE * QTY, e.g. 3 * 4 = 12.
                    if (_dr["WEIGHTCHK"].ToString() == "1")
                    {
                        _amountnvl = ((clsUtil.str2float(_dr["PRICE"].ToString()) - clsUtil.str2float(_dr["MPRICE"].ToString())) * clsUtil.str2float(_dr["QTY"]) + clsUtil.str2float(_dr["MPRICE"].ToString()));
                        optipdcamt = _amountnvl.ToString(_format);
                    }
                    else
                    {
                        _amountnvl = (clsUtil.str2float(_dr["PRICE"].ToString()) * clsUtil.str2float(_dr["QTY"]));
                        optipdcamt = _amountnvl.ToString(_format);
                    }

                    // if this at line item, has seat_no - bbq seat seat
                    if (_dr.Table.Columns.Contains("seat_no") && _dr["seat_no"] != null && _dr["seat_no"].ToString().Trim().Length > 0)
                    {
                        // The seat heading is printed only when the seat differs from the last one
                        // printed. This relies on the query's ORDER BY SEAT_NO keeping a seat's
                        // rows together. Under a heading, the quantity is indented by two spaces.
                        if (stiptempshowseatno != _dr["seat_no"].ToString())
                            _arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("2451") + " #: " + _dr["seat_no"].ToString()));
                        _qty = "  " + _qty.TrimStart();
                        stiptempshowseatno = _dr["seat_no"].ToString();
                    }

                    // The quantity, formatted through RecpForm2 with -3, goes before the name on
                    // the left, and the amount goes on the right.
                    _printingBuilder.AddDoubleAlignmentRichString(RecpForm2(_qty, -3) + stocketpstr, optipdcamt, 1, 1);
                    // The second-language name is added only when it is present and the flag for
                    // the target printer is on. That flag is CF120 position 15 for "R" and CF121
                    // position 15 for "O". Because && binds before ||, each flag pairs only with
                    // its own printer code.
                    if (filed2 != "" && (receiptDualLang && _printer == "R" || orderDualLang && _printer == "O"))
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR",
                                                            "",
                                                            RecpForm(" ", filed2,
                                                                     false)));
                    }
                }
                else if (_dr["lno"].ToString() != "0" && _dr["name1"] != null && _dr["name1"].ToString() != "")
                {
                    if (string.IsNullOrEmpty(_dr["qty"].ToString()))
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm(" ", "      " + _dr["NAME1"].ToString(), false)));
                    }
                    else
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm(" ", "  " + _dr["NAME1"].ToString(), false)));
                    }

                    // The second name follows the same per-printer dual-language rule as for main
                    // items.
                    if (_dr["name2"] != null && _dr["name2"].ToString() != ""
                        && (receiptDualLang && _printer == "R" || orderDualLang && _printer == "O"))
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm(" ", "  " + _dr["NAME2"].ToString(), false)));
                    }
                }
                else if (string.IsNullOrEmpty(_dr["qty"].ToString()))
                {
                    if (string.IsNullOrEmpty(_dr["PRICE"].ToString()))
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm(" ", "      " + _dr["NAME"].ToString(), false)));
                    }
                    else
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(RecpForm(" ", ("      " + _dr["NAME"].ToString()).ToString(), false), _dr["PRICE"].ToString())));
                    }
                }
                else if (string.IsNullOrEmpty(_dr["PRICE"].ToString()))
                {
                    _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm(" ", "      " + _dr["NAME"].ToString(), false)));
                }
                else
                {
                    _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(RecpForm(" ", "      " + _dr["NAME"].ToString(), false), _dr["PRICE"].ToString())));
                }

                // A nonzero DC_AMT replaces the held discount for this SNO, so if several rows of
                // one SNO carry discounts, only the last one read is printed. Weighed items take
                // DC_AMT as the total; others multiply it by QTY, e.g. 0.5 * 3 prints as -1.5 in
                // the configured format. For merged rows, QTY is the summed quantity, so the
                // discount scales with the merged line.
                if (clsUtil.str2float((string.IsNullOrEmpty(_dr["DC_AMT"].ToString()) ? "0" : _dr["DC_AMT"].ToString())) != 0)
                {
                    string optstr = "";

                    if (_dr["WEIGHTCHK"].ToString() == "1")
                    {
                        optipstr = "\t" + _dr["NAME"].ToString() + "  " + optstr;
                        optipamt = "-" + clsUtil.str2float(_dr["DC_AMT"]).ToString(_format);
                    }
                    else
                    {
                        optipstr = "\t" + _dr["NAME"].ToString() + "  " + optstr;
                        optipamt = "-" + (clsUtil.str2float(_dr["DC_AMT"]) * clsUtil.str2float(_dr["QTY"])).ToString(_format);
                    }

                    stiptmpsno = sno;
                }
                // Tax lines follow each row, so an item's tax lines come before its held discount
                // line.
                PrintItemTax(_dr, _arr);
            }
            // Flushes the discount of the last SNO, since no following row can trigger it.
            if (stiptmpsno != "")
            {
                _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(optipstr, optipamt)));
            }
            // The grouped result set was created for this call by GetDataSet and is released here.
            ds.Dispose();
        }

        /// <summary>
        /// Two-line layout read straight from the caller's tables, without grouping. Table 1 holds
        /// the items, tables 2 and 4 hold name rows matched by SNO and LNO, and table 3 holds
        /// sub-items matched by SNO. Weighed items, and quantities other than 1 or -1, get a second
        /// line of quantity and unit price.
        /// </summary>
        public void Item_2Line_Print(DataSet da, List<string[]> _arr, PrintTypeEnum _enmPrintType)
        {
            // Starts with a "LINE1" content entry instead of the column header that Item_Print2
            // prints.
            _arr.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));

            string _format = "";
            clsConfig.getformat("110", ref _format);
            string prevseat = "";
            // Rows print in table 1's order, so the seat heading repeats whenever seats alternate
            // between consecutive items.
            foreach (DataRow _dr in da.Tables[1].Rows)
            {
                double _qty = clsUtil.str2float(_dr["QTY"].ToString());
                string _name = _dr["name1"].ToString();
                string _amount;


                // The amount is always PRICE * QTY here, for weighed items too, unlike
                // Item_Print2's MPRICE rule.
                double _amountnvl = (clsUtil.str2float(_dr["PRICE"].ToString()) * clsUtil.str2float(_dr["QTY"]));
                _amount = _amountnvl.ToString(_format);

                // if this at line item, has seat_no - bbq seat seat
                if (_dr.Table.Columns.Contains("seat_no") && !string.IsNullOrEmpty(_dr["seat_no"].ToString()) && _dr["seat_no"].ToString().Trim().Length > 0)
                {
                    if (prevseat != _dr["seat_no"].ToString())
                        _arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("2451") + " #: " + _dr["seat_no"].ToString()));
                    _name = "  " + _name.TrimStart();
                    prevseat = _dr["seat_no"].ToString();
                }

                // Weighed rows always get the quantity-times-price second line, flagged true and
                // given the UnitCode. Quantities of exactly 1 or -1 print a single line. For
                // example, QTY 2 at 3.00 prints the name with 6.00, then a RecpForm_2Line line
                // built from 2 and 3.00.
                if (_dr["WEIGHTCHK"].ToString() == "1")
                {
                    _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_name, _amount)));

                    _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm_2Line(_qty, clsUtil.str2float(_dr["PRICE"]).ToString(_format), true, _dr["UnitCode"]?.ToString())));
                }
                else if (clsUtil.str2float(_dr["QTY"].ToString()) != 1 && clsUtil.str2float(_dr["QTY"].ToString()) != -1)
                {
                    _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_name, _amount)));

                    _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm_2Line(_qty, clsUtil.str2float(_dr["PRICE"]).ToString(_format), false, _dr["UnitCode"]?.ToString())));
                }
                else
                {
                    _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_name, _amount)));
                }

                // Each lookup below has its own empty catch. A failing Select or a missing table
                // skips only that group of lines, and printing carries on with the next group.
                try
                {
                    // The filter expression is built by concatenating this item's SNO and LNO
                    // text.
                    foreach (DataRow _dr2 in da.Tables[2].Select(" sno = " + _dr["SNO"].ToString() + "and lno = " + _dr["LNO"].ToString()))
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "", "     " + _dr2["NAME"].ToString()));
                    }
                }
                catch
                {
                }

                try
                {
                    // Table 3 rows are matched on SNO alone, so every sub-item of the item prints,
                    // each followed by its own table-4 rows.
                    foreach (
                        DataRow _dr3 in
                            da.Tables[3].Select("sno = " + _dr["SNO"].ToString() + ""))
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "", "     " + _dr3["NAME1"].ToString()));
                        try
                        {
                            // Table 4 rows are printed under each table-3 row only when codevals
                            // for CF121 and 11 returns "0". The same switch gates the item-level
                            // table-4 lookup below.
                            if (clsConfig.codevals("CF121", 11) == "0")
                            {
                                foreach (DataRow _dr4 in da.Tables[4].Select("lno = " + _dr3["lno"].ToString() + "and sno = " + _dr3["sno"].ToString()))
                                {
                                    _arr.Add(DocumentPrinter.GetContent("STR", "", "     " + _dr4["NAME"].ToString()));
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    if (clsConfig.codevals("CF121", 11) == "0")
                    {
                        // Here table-4 rows are matched to the item's own SNO and LNO rather than
                        // to a sub-item's.
                        foreach (DataRow _dr5 in da.Tables[4].Select(" sno = " + _dr["SNO"].ToString() + "and lno = " + _dr["LNO"].ToString()))
                        {
                            _arr.Add(DocumentPrinter.GetContent("STR", "", "     " + _dr5["NAME"].ToString()));
                        }
                    }
                }
                catch
                {
                }

                // Unlike the grouped printers, this layout prints the discount at once, below the
                // item's attached rows, with a 16-space indent. Weighed items use DC_AMT as is;
                // others use DC_AMT * QTY.
                if (clsUtil.str2float((string.IsNullOrEmpty(_dr["DC_AMT"].ToString()) ? "0" : _dr["DC_AMT"].ToString())) != 0)
                {
                    string optstr = "";

                    if (_dr["WEIGHTCHK"].ToString() == "1")
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm("                " + _dr["NAME"].ToString() + "  " + optstr, "-" + clsUtil.str2float(_dr["DC_AMT"]).ToString(_format), false)));
                    }
                    else
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm("                " + _dr["NAME"].ToString() + "  " + optstr, "-" + (clsUtil.str2float(_dr["DC_AMT"]) * clsUtil.str2float(_dr["QTY"])).ToString(_format), false)));
                    }
                }
                PrintItemTax(_dr, _arr);
            }
        }

        /// <summary>
        /// Two-line layout over the grouped result of Item_Print2_GetDataSet. Item names and
        /// attached rows are indented three spaces, and weighed items and quantities other than ±1
        /// get a quantity-and-price line. Discounts are held per SNO as in Item_Print2. No
        /// second-language names are printed here.
        /// </summary>
        public void Item_2Line_Print2(DataSet da, List<string[]> _arr, PrintTypeEnum _enmPrintType)
        {
            _arr.Add(DocumentPrinter.GetContent("STR", "LINE1", ""));
            bool receiptDualLang;
            bool orderDualLang;
            DataSet ds;
            // When the grouping query fails, only the "LINE1" entry has been added.
            if (!Item_Print2_GetDataSet(da, out receiptDualLang, out orderDualLang, out ds))
                return;
            string _format = "";
            clsConfig.getformat("110", ref _format);

            string stiptmpsno = string.Empty;
            string optipstr = string.Empty;
            string optipamt = string.Empty;
            string stiptempshowseatno = string.Empty;

            foreach (DataRow _dr in ds.Tables[0].Rows)
            {
                // Prints the held discount of the previous SNO, indented to match the three-space
                // item names.
                if (stiptmpsno != "" && _dr["sno"].ToString() != stiptmpsno)
                {
                    _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("   " + optipstr, optipamt)));
                    stiptmpsno = "";
                    optipstr = "";
                    optipamt = "";
                }

                if (_dr["lno"].ToString() == "0" && _dr["name1"] != null && _dr["name1"].ToString() != "")
                {
                    double _qty = clsUtil.str2float(_dr["QTY"].ToString());
                    string _name = _dr["name1"].ToString();
                    // The amount is PRICE * QTY for every item here, including weighed ones. For
                    // merged rows, QTY is the summed quantity.
                    string _amount = (clsUtil.str2float(_dr["PRICE"].ToString()) * clsUtil.str2float(_dr["QTY"])).ToString(_format);

                    // if this at line item, has seat_no - bbq seat seat
                    if (_dr.Table.Columns.Contains("seat_no") && _dr["seat_no"] != null && _dr["seat_no"].ToString().Trim().Length > 0)
                    {
                        // Same seat-heading rule as Item_Print2: a heading is printed only when
                        // the seat changes from the last one printed.
                        if (stiptempshowseatno != _dr["seat_no"].ToString())
                            _arr.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("2451") + " #: " + _dr["seat_no"].ToString()));
                        _name = "  " + _name.TrimStart();
                        stiptempshowseatno = _dr["seat_no"].ToString();
                    }

                    // Weighed items and quantities other than 1 or -1 get the extra
                    // quantity-and-price line; a quantity of exactly 1 or -1 prints one line.
                    if (_dr["WEIGHTCHK"].ToString() == "1")
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("   " + _name, _amount)));

                        _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm_2Line(_qty, clsUtil.str2float(_dr["PRICE"]).ToString(_format), true, _dr["UnitCode"]?.ToString())));
                    }
                    else if (clsUtil.str2float(_dr["QTY"].ToString()) != 1 && clsUtil.str2float(_dr["QTY"].ToString()) != -1)
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("   " + _name, _amount)));

                        _arr.Add(DocumentPrinter.GetContent("STR", "", RecpForm_2Line(_qty, clsUtil.str2float(_dr["PRICE"]).ToString(_format), false, _dr["UnitCode"]?.ToString())));
                    }
                    else
                    {
                        _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE",
                                                            Str2Content("   " + _name, _amount)));
                    }
                }
                else if (_dr["lno"].ToString() != "0" && _dr["name1"] != null && _dr["name1"].ToString() != "")
                {
                    _arr.Add(DocumentPrinter.GetContent("STR",
                                                        "",
                                                        "   " + _dr["NAME1"].ToString()));
                }
                else
                {
                    _arr.Add(DocumentPrinter.GetContent("STR",
                                                        "",
                                                        "   " + _dr["NAME"].ToString()));
                }

                // Same held-discount rule as Item_Print2: the last nonzero DC_AMT of an SNO wins
                // and is printed when the SNO changes or after the loop.
                if (clsUtil.str2float((string.IsNullOrEmpty(_dr["DC_AMT"].ToString()) ? "0" : _dr["DC_AMT"].ToString())) != 0)
                {
                    string optstr = "";

                    if (_dr["WEIGHTCHK"].ToString() == "1")
                    {
                        optipstr = "\t" + _dr["NAME"].ToString() + "  " + optstr;
                        optipamt = "-" + clsUtil.str2float(_dr["DC_AMT"]).ToString(_format);
                    }
                    else
                    {
                        optipstr = "\t" + _dr["NAME"].ToString() + "  " + optstr;
                        optipamt = "-" + (clsUtil.str2float(_dr["DC_AMT"]) * clsUtil.str2float(_dr["QTY"])).ToString(_format);
                    }
                    stiptmpsno = _dr["sno"].ToString();
                }
                PrintItemTax(_dr, _arr);
            }
            // Flushes the discount of the final SNO.
            if (stiptmpsno != "")
            {
                _arr.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("   " + optipstr, optipamt)));
            }
            ds.Dispose();
        }

        /// <summary>
        /// Copies tables 1 to 4 of _da into a SQL Server temp table in one batch and reads them
        /// back as one grouped, ordered table in ds.Tables[0]. The dual-language flags are set from
        /// config before any work, so they hold values even when the method returns false.
        /// </summary>
        private bool Item_Print2_GetDataSet(DataSet _da, out bool receiptDualLang, out bool orderDualLang, out DataSet ds)
        {
            receiptDualLang = clsConfig.codevals("CF120", 15) == "1";
            orderDualLang = clsConfig.codevals("CF121", 15) == "1";
            ds = new DataSet();

            var tmpsql = new StringBuilder();

            // The temp table lives only within this batch. CREATE, every INSERT, the SELECT and
            // the DROP go into one command text, so they all run in the same session.
            tmpsql.AppendLine("CREATE TABLE dbo.#TMP_RINFO");
            tmpsql.AppendLine("(");
            tmpsql.AppendLine("    QTY numeric(11,3), NAME1 nvarchar(256), NAME2 nvarchar(256), PRICE numeric(11,3),");
            tmpsql.AppendLine("    LNO  int, DC_AMT numeric(11,3), NAME nvarchar(256),");
            tmpsql.AppendLine("    FILED1 nvarchar(256), FILED2 nvarchar(256),");
            tmpsql.AppendLine("    SNO  int, WEIGHTCHK varchar(1), SEAT_NO char(2), MPRICE numeric(11,3), IsEntertainer bit,UnitCode varchar(10), Tax1 decimal(18, 5), Tax2 decimal(18, 5), Tax3 decimal(18, 5)");
            tmpsql.AppendLine(")");


            var sCmd = new SqlCommand();

            int seqNbr = 0;

            try
            {
                // Blank numeric fields are set to 0 in the caller's own rows, so _da is changed.
                // This matters because these values are written directly into the INSERT text, and
                // an empty value would leave a gap in the VALUES list.
                foreach (DataRow _dr in _da.Tables[1].Rows)
                {
                    if (_dr["QTY"] == null || _dr["QTY"].ToString() == "")
                    {
                        _dr["QTY"] = 0;
                    }
                    if (_dr["PRICE"] == null || _dr["PRICE"].ToString() == "")
                    {
                        _dr["PRICE"] = 0;
                    }
                    if (_dr["LNO"] == null || _dr["LNO"].ToString() == "")
                    {
                        _dr["LNO"] = 0;
                    }
                    if (_dr["DC_AMT"] == null || _dr["DC_AMT"].ToString() == "")
                    {
                        _dr["DC_AMT"] = 0;
                    }
                    if (_dr["MPRICE"] == null || _dr["MPRICE"].ToString() == "")
                    {
                        _dr["MPRICE"] = 0;
                    }
                    if (_dr["SNO"] == null || _dr["SNO"].ToString() == "")
                    {
                        _dr["SNO"] = 0;
                    }


                    string seatNo = "";
                    // A seat is taken only when the input table has a SEAT_NO column with text;
                    // otherwise an empty string is bound.
                    if (_dr.Table.Columns.Contains("SEAT_NO") && _dr["SEAT_NO"] != null && _dr["SEAT_NO"].ToString().Length > 0)
                    {
                        seatNo = _dr["SEAT_NO"].ToString();
                    }

                    // Each text value gets a parameter named by prefix plus row counter, e.g.
                    // @1name0, @1name1. Each input table uses its own prefixes, so resetting
                    // seqNbr per table still gives unique names in the shared command.
                    string seqName1 = "@1name" + seqNbr;
                    string seqName2 = "@2name" + seqNbr;
                    string seqName3 = "@3name" + seqNbr;
                    string seqFiled1 = "@1filed" + seqNbr;
                    string seqFiled2 = "@2filed" + seqNbr;
                    string seqWeight = "@1weight" + seqNbr;
                    string seqSeat = "@1seat" + seqNbr;
                    string seqEntertainer = "@1ent" + seqNbr;
                    string seqUnit = "@1unit" + seqNbr;
                    tmpsql.AppendLine("INSERT INTO #tmp_rinfo(QTY, NAME1, NAME2, PRICE, LNO, DC_AMT, NAME, FILED1, FILED2, SNO, WEIGHTCHK, SEAT_NO, MPRICE, IsEntertainer,UnitCode, Tax1, Tax2, Tax3)");
                    // QTY, PRICE, LNO, DC_AMT, SNO and MPRICE are written as their text. The tax
                    // values pass through str2float and are quoted, leaving SQL Server to convert
                    // them to decimal.
                    tmpsql.AppendLine("VALUES (" + _dr["QTY"] + ", " + seqName1 + ", " + seqName2 + ", " + _dr["PRICE"] + ", " + _dr["LNO"] + ", " + _dr["DC_AMT"] + ", ");
                    tmpsql.AppendLine(seqName3 + ", " + seqFiled1 + ", " + seqFiled2 + ", " + _dr["SNO"] + ", " + seqWeight + ", " + seqSeat
                                      + ", " + _dr["MPRICE"] + "," + seqEntertainer + "," + seqUnit + ", '" + clsUtil.str2float(_dr["TAX1"]?.ToString()) + "',"
                                      + " '" + clsUtil.str2float(_dr["TAX2"]?.ToString()) + "', '" + clsUtil.str2float(_dr["TAX3"]?.ToString()) + "')");

                    // NAME1, NAME2 and NAME are trimmed before binding; FILED1, FILED2, WEIGHTCHK
                    // and IsEntertainer are bound untrimmed.
                    sCmd.Parameters.AddWithValue(seqName1, System.Data.SqlDbType.NVarChar).Value = _dr["NAME1"].ToString().Trim();
                    sCmd.Parameters.AddWithValue(seqName2, System.Data.SqlDbType.NVarChar).Value = _dr["NAME2"].ToString().Trim();
                    sCmd.Parameters.AddWithValue(seqName3, System.Data.SqlDbType.NVarChar).Value = _dr["NAME"].ToString().Trim();
                    sCmd.Parameters.AddWithValue(seqFiled1, System.Data.SqlDbType.NVarChar).Value = _dr["FILED1"].ToString();
                    sCmd.Parameters.AddWithValue(seqFiled2, System.Data.SqlDbType.NVarChar).Value = _dr["FILED2"].ToString();
                    sCmd.Parameters.AddWithValue(seqWeight, System.Data.SqlDbType.NVarChar).Value = _dr["WEIGHTCHK"].ToString();
                    sCmd.Parameters.AddWithValue(seqSeat, System.Data.SqlDbType.NVarChar).Value = seatNo;
                    sCmd.Parameters.AddWithValue(seqEntertainer, System.Data.SqlDbType.NVarChar).Value = _dr["IsEntertainer"].ToString();
                    sCmd.Parameters.AddWithValue(seqUnit, System.Data.SqlDbType.NVarChar).Value = _dr["UnitCode"]?.ToString() ?? "";

                    seqNbr++;
                }
            }
            catch (Exception exc)
            {
                // An exception stops this table's loop and is only logged. INSERTs already
                // appended stay in the batch, and the later tables are still processed.
                clsUtil.L4NLogger.AppendLog("Item Print", Log4NetLogger.LogType.Error, exc);
            }


            try
            {
                seqNbr = 0;
                // Table 2 rows are stored with QTY NULL and only NAME, so the printers treat them
                // as name lines. Their seat comes from the parent item, so the seat sort keeps
                // them beside it.
                foreach (DataRow _dr in _da.Tables[2].Rows)
                {
                    if (_dr["LNO"] == null || _dr["LNO"].ToString() == "")
                    {
                        _dr["LNO"] = 0;
                    }
                    if (_dr["SNO"] == null || _dr["SNO"].ToString() == "")
                    {
                        _dr["SNO"] = 0;
                    }
                    string seqName = "@Sizename" + seqNbr;
                    string seqSeat = "@2seat" + seqNbr;

                    tmpsql.AppendLine("insert into #tmp_rinfo(QTY, SEAT_NO, NAME, LNO, SNO)");
                    tmpsql.AppendLine("values (null, " + seqSeat + ", " + seqName + ", " + _dr["LNO"] + ", " + _dr["SNO"] + ")");

                    sCmd.Parameters.AddWithValue(seqName, System.Data.SqlDbType.NVarChar).Value = _dr["NAME"].ToString().Trim();
                    sCmd.Parameters.AddWithValue(seqSeat, System.Data.SqlDbType.NVarChar).Value = Item_Print2_GetParentSeatNo(_da, _dr["SNO"]);


                    seqNbr++;
                }
            }
            catch (Exception exc)
            {
                clsUtil.L4NLogger.AppendLog("Item Print", Log4NetLogger.LogType.Error, exc);
            }


            try
            {
                seqNbr = 0;
                // Table 3 rows keep their own quantity, price, NAME1 and NAME2, so they print as
                // named lines. Their seat is taken from the parent item in table 1.
                foreach (DataRow _dr in _da.Tables[3].Rows)
                {
                    string seatNo = Item_Print2_GetParentSeatNo(_da, _dr["SNO"]);


                    if (_dr["QTY"] == null || _dr["QTY"].ToString() == "")
                    {
                        _dr["QTY"] = 0;
                    }
                    if (_dr["PRICE"] == null || _dr["PRICE"].ToString() == "")
                    {
                        _dr["PRICE"] = 0;
                    }
                    if (_dr["LNO"] == null || _dr["LNO"].ToString() == "")
                    {
                        _dr["LNO"] = 0;
                    }
                    if (_dr["SNO"] == null || _dr["SNO"].ToString() == "")
                    {
                        _dr["SNO"] = 0;
                    }


                    string seqName1 = "@4name" + seqNbr;
                    string seqName2 = "@5name" + seqNbr;
                    string seqSeat = "@4seat" + seqNbr;


                    tmpsql.AppendLine("insert into #tmp_rinfo(QTY, NAME1, NAME2, PRICE, LNO, SNO, SEAT_NO)");
                    tmpsql.AppendLine("values (" + _dr["QTY"] + ", " + seqName1 + ", " + seqName2 + ", " + _dr["PRICE"] + ", " + _dr["LNO"] + ", " + _dr["SNO"] + ", " + seqSeat + ")");

                    sCmd.Parameters.AddWithValue(seqName1, System.Data.SqlDbType.NVarChar).Value = _dr["NAME1"].ToString().Trim();
                    sCmd.Parameters.AddWithValue(seqName2, System.Data.SqlDbType.NVarChar).Value = _dr["NAME2"].ToString().Trim();
                    sCmd.Parameters.AddWithValue(seqSeat, System.Data.SqlDbType.NVarChar).Value = seatNo;

                    seqNbr++;
                }
            }
            catch (Exception exc)
            {
                clsUtil.L4NLogger.AppendLog("Item Print", Log4NetLogger.LogType.Error, exc);
            }

            try
            {
                seqNbr = 0;
                // Table 4 rows are stored like table 2 rows: NULL QTY, a NAME, and the parent
                // item's seat.
                foreach (DataRow _dr in _da.Tables[4].Rows)
                {
                    if (_dr["LNO"] == null || _dr["LNO"].ToString() == "")
                    {
                        _dr["LNO"] = 0;
                    }
                    if (_dr["SNO"] == null || _dr["SNO"].ToString() == "")
                    {
                        _dr["SNO"] = 0;
                    }

                    string seqName = "@6name" + seqNbr;
                    string seqSeat = "@6seat" + seqNbr;


                    tmpsql.AppendLine("insert into #tmp_rinfo(QTY, SEAT_NO, NAME, LNO, SNO)");
                    tmpsql.AppendLine("values (null, " + seqSeat + ", " + seqName + ", " + _dr["LNO"] + ", " + _dr["SNO"] + ")");

                    sCmd.Parameters.AddWithValue(seqName, System.Data.SqlDbType.NVarChar).Value = _dr["NAME"].ToString().Trim();
                    sCmd.Parameters.AddWithValue(seqSeat, System.Data.SqlDbType.NVarChar).Value = Item_Print2_GetParentSeatNo(_da, _dr["SNO"]);


                    seqNbr++;
                }
            }
            catch (Exception exc)
            {
                clsUtil.L4NLogger.AppendLog("Item Print", Log4NetLogger.LogType.Error, exc);
            }

            // The SELECT splits rows by how many rows share their SNO. SNOs with more than one
            // row, and single weighed rows, pass through unchanged. Single non-weighed rows with
            // equal seat, names, price, discount, MPRICE, unit and taxes are merged into one row
            // with summed QTY, the smallest SNO and the largest LNO.
            tmpsql.AppendLine("SELECT * ");
            tmpsql.AppendLine(" FROM (	/* Modifier or Combomenu 가진거 */ ");
            tmpsql.AppendLine(" 	    SELECT SEAT_NO, SNO, LNO, NAME1, NAME2, NAME, PRICE, DC_AMT, WEIGHTCHK, QTY, FILED1, FILED2, MPRICE, IsEntertainer,UnitCode,TAX1,TAX2,TAX3 ");
            tmpsql.AppendLine(" 		FROM #TMP_RINFO A ");
            tmpsql.AppendLine(" 		WHERE EXISTS (SELECT SNO ");
            tmpsql.AppendLine(" 					  FROM #TMP_RINFO B ");
            tmpsql.AppendLine(" 					  WHERE A.SNO = B.SNO ");
            tmpsql.AppendLine(" 					  GROUP BY SNO ");
            tmpsql.AppendLine(" 					  HAVING COUNT(*) > 1) ");
            tmpsql.AppendLine("");
            tmpsql.AppendLine(" 		UNION ALL /* 아무것도 없는거1 (weight item)  */ ");
            tmpsql.AppendLine(" 	    SELECT SEAT_NO, SNO, LNO, NAME1, NAME2, NAME, PRICE, DC_AMT, WEIGHTCHK, QTY, FILED1, FILED2, MPRICE, IsEntertainer,UnitCode,TAX1,TAX2,TAX3 ");
            tmpsql.AppendLine(" 		FROM #TMP_RINFO A ");
            tmpsql.AppendLine(" 		WHERE EXISTS (SELECT SNO ");
            tmpsql.AppendLine(" 					  FROM #TMP_RINFO B ");
            tmpsql.AppendLine(" 					  WHERE A.SNO = B.SNO ");
            tmpsql.AppendLine(" 					  GROUP BY SNO ");
            tmpsql.AppendLine(" 					  HAVING COUNT(*) = 1) ");
            tmpsql.AppendLine(" 		AND WEIGHTCHK = '1' ");
            tmpsql.AppendLine("");
            tmpsql.AppendLine(" 		UNION ALL /* 아무것도 없는거2 (not weight item and qty > 0) */ ");
            // For example, two single-row SNOs 4 and 7, each 1 of the same item at the same seat
            // and price, come back as one row with SNO 4 and QTY 2.
            tmpsql.AppendLine(" 	    SELECT SEAT_NO, MIN(SNO), MAX(LNO), NAME1, NAME2, NAME, PRICE, DC_AMT, WEIGHTCHK, SUM(QTY), FILED1, FILED2, MPRICE, IsEntertainer,UnitCode,TAX1,TAX2,TAX3 ");
            tmpsql.AppendLine(" 		FROM #TMP_RINFO A ");
            tmpsql.AppendLine(" 		WHERE EXISTS (SELECT SNO ");
            tmpsql.AppendLine(" 					  FROM #TMP_RINFO B ");
            tmpsql.AppendLine(" 					  WHERE A.SNO = B.SNO ");
            tmpsql.AppendLine(" 					  GROUP BY SNO ");
            tmpsql.AppendLine(" 					  HAVING COUNT(*) = 1) ");
            tmpsql.AppendLine(" 		AND WEIGHTCHK <> '1' ");
            // Zero and positive quantities are grouped apart from negative ones, so a negative
            // line is not netted against a sale. For example, qty 2 and qty -1 of the same item
            // stay as two lines rather than one line of 1.
            tmpsql.AppendLine(" 		AND qty >= 0 ");
            tmpsql.AppendLine(" 		GROUP BY SEAT_NO, NAME1, NAME2, NAME, PRICE, DC_AMT, WEIGHTCHK, FILED1, FILED2, MPRICE, IsEntertainer,UnitCode,TAX1,TAX2,TAX3 ");
            tmpsql.AppendLine("");
            tmpsql.AppendLine(" 		UNION ALL /* 아무것도 없는거3 (not weight item and qty < 0) */ ");
            tmpsql.AppendLine(" 	    SELECT SEAT_NO, MIN(SNO), MAX(LNO), NAME1, NAME2, NAME, PRICE, DC_AMT, WEIGHTCHK, SUM(QTY), FILED1, FILED2, MPRICE, IsEntertainer,UnitCode,TAX1,TAX2,TAX3 ");
            tmpsql.AppendLine(" 		FROM #TMP_RINFO A ");
            tmpsql.AppendLine(" 		WHERE EXISTS (SELECT SNO ");
            tmpsql.AppendLine(" 					  FROM #TMP_RINFO B ");
            tmpsql.AppendLine(" 					  WHERE A.SNO = B.SNO ");
            tmpsql.AppendLine(" 					  GROUP BY SNO ");
            tmpsql.AppendLine(" 					  HAVING COUNT(*) = 1) ");
            tmpsql.AppendLine(" 		AND WEIGHTCHK <> '1' ");
            tmpsql.AppendLine(" 		AND qty < 0 ");
            tmpsql.AppendLine(" 		GROUP BY SEAT_NO, NAME1, NAME2, NAME, PRICE, DC_AMT, WEIGHTCHK, FILED1, FILED2, MPRICE, IsEntertainer,UnitCode,TAX1,TAX2,TAX3 ");
            tmpsql.AppendLine(" ) A ");
            // SEAT_NO sorts first to group each seat's lines under one heading. SNO and LNO then
            // keep an item's rows together in line order, and NAME1 DESC breaks the remaining
            // ties.
            tmpsql.AppendLine(" ORDER BY SEAT_NO, SNO, LNO, NAME1 DESC ");
            tmpsql.AppendLine("");
            tmpsql.AppendLine("DROP TABLE dbo.#tmp_rinfo ");

            sCmd.CommandText = tmpsql.ToString();

            // Any nonzero result from DBSelect counts as failure, and both grouped printers then
            // print no items.
            if (clsDBProcess.DBSelect(sCmd, ds, true) != 0)
            {
                return false;   // fail
            }
            return true;
        }

        /// <summary>
        /// A modifier, size or sub-item row takes the seat of its parent item (rows in table 1 with
        /// the same SNO). This makes the ORDER BY on SEAT_NO keep it beside that item. If several
        /// parent rows have seats, the last one read wins.
        /// </summary>
        private static string Item_Print2_GetParentSeatNo(DataSet _da, object sno)
        {
            string seatNo = "";
            // sno is embedded as quoted text, e.g. "sno = '12'", and DataTable.Select compares it
            // with the SNO column.
            foreach (DataRow _dr1 in _da.Tables[1].Select("sno = '" + sno + "'"))
            {
                if (_dr1.Table.Columns.Contains("SEAT_NO") && _dr1["SEAT_NO"] != null && _dr1["SEAT_NO"].ToString().Length > 0)
                {
                    seatNo = _dr1["SEAT_NO"].ToString();
                }
            }
            // Empty when no table-1 row matches or none of the matches has a seat.
            return seatNo;
        }
    }
}
