/*
 * Builds the item section of a receipt as text lines appended in order to an ArrayList, with each
 * amount formatted by the format string that getformat("110") returns. There are three kinds of
 * method. Item_Print and Item_2Line_Print walk the sales lines in da.Tables[1] and add their
 * linked rows from Tables[2] (by sno) and Tables[3] (by sno and lno). The two "Print2" variants
 * instead walk a single table that Item_Print2_GetDataSet supplies, and they hold each discount
 * line back until its sno group ends. The Order variants take a plain DataTable. The "2Line"
 * layouts print the name and total on one line and may add a quantity/price line from
 * RecpForm_2Line below it.
 */
using System;
using System.Data;
using System.Collections;
using ZENMETOR.Util;
using Models.Enum;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// Appends a centred QTY/NAME/AMOUNT header and a separator. It then adds one block per row
        /// of da.Tables[1]: an optional seat header, the qty/name/amount line, an optional
        /// second-name line, the linked Tables[2] and Tables[3] lines, and a discount line.
        /// _enmPrintType is passed in but never read.
        /// </summary>
        private void Item_Print(DataSet da, ArrayList _al, PrintTypeEnum _enmPrintType, string printer)
        {
            // The two flags are read once per call and are used with the printer code to decide
            // whether name2 lines are printed. A name2 line appears only when bNoEnglish is set
            // and printer is "O", or when bDefaultEnglish is set and printer is "R".
            bool bDefaultEnglish = ZENMETOR.Util.clsConfig.codevals("CF120", 15) == "1";
            bool bNoEnglish = ZENMETOR.Util.clsConfig.codevals("CF121", 15) == "1";

            // getformat fills format through ref. Every amount below is written with
            // double.ToString(format), so if format stays empty the default numeric formatting is
            // used.
            string format = string.Empty;
            // 42 is the line width handed to RecpForm for every row in this method.
            int cols = 42;
            ZENMETOR.Util.clsConfig.getformat("110", ref format);
            // Holds the seat of the last row that had one. A "Seat #:" header is printed only when
            // the seat differs from it, so adjacent rows for the same seat share a single header.
            string seatNo = "";

            _al.Add("PRTF(ALIGN,C)"); // Align Center.
            _al.Add(RecpForm("QTY", "NAME", "AMOUNT", cols));
            _al.Add(line);
            _al.Add("PRTF(ALIGN,L)"); // Restore Align Left.

            // Rows are handled in table order, and each row's lines are appended before the next
            // row starts.
            for (int ll = 0; ll <= da.Tables[1].Rows.Count - 1; ll++)
            {
                // At first d holds the quantity, used only to build the QTY column text c. It is
                // then overwritten with the line amount.
                double d = clsUtil.str2float(da.Tables[1].Rows[ll]["QTY"].ToString());
                string c = d.ToString();
                string disp1 = da.Tables[1].Rows[ll]["name1"].ToString();
                string disp2 = da.Tables[1].Rows[ll]["name2"].ToString();
                string card3 = String.Empty;

                if (da.Tables[1].Rows[ll]["weightchk"].ToString() == "1")
                {
                    // For a weighted row, MPRICE is added once and only the part above it is
                    // scaled by QTY. Example: PRICE 12, MPRICE 2, QTY 0.5 gives (12 - 2) * 0.5 + 2
                    // = 7.
                    d = (clsUtil.str2float(da.Tables[1].Rows[ll]["PRICE"].ToString()) - clsUtil.str2float(da.Tables[1].Rows[ll]["MPRICE"].ToString())) * clsUtil.str2float(da.Tables[1].Rows[ll]["QTY"]) + clsUtil.str2float(da.Tables[1].Rows[ll]["MPRICE"].ToString());
                    card3 = d.ToString(format);
                }
                else
                {
                    // For an ordinary row the amount is PRICE times QTY. Example: PRICE 3.5 and
                    // QTY 2 give 7.
                    d = clsUtil.str2float(da.Tables[1].Rows[ll]["PRICE"].ToString()) * clsUtil.str2float(da.Tables[1].Rows[ll]["QTY"]);
                    card3 = d.ToString(format);
                }
                // The column check comes first, so a table without seat_no skips the seat logic.
                // The Trim test also treats a value made only of whitespace as no seat.
                if (da.Tables[1].Columns.Contains("seat_no") && da.Tables[1].Rows[ll]["seat_no"] != null &&
                    !string.IsNullOrEmpty(da.Tables[1].Rows[ll]["seat_no"].ToString()) && da.Tables[1].Rows[ll]["seat_no"].ToString().Trim().Length > 0)
                {
                    if (seatNo != da.Tables[1].Rows[ll]["seat_no"].ToString())
                    {
                        _al.Add("Seat #: " + da.Tables[1].Rows[ll]["seat_no"].ToString());
                    }
                    // Under a seat header the quantity is indented by two spaces, so those items
                    // appear nested beneath it.
                    c = "  " + c.TrimStart();
                    seatNo = da.Tables[1].Rows[ll]["seat_no"].ToString();
                }
                _al.Add(RecpForm(c, disp1, card3, cols));

                // A row's name2 line is added only when name2 is non-empty and the language flags
                // match the printer code.
                if (disp2 != "")
                {
                    if ((bNoEnglish && printer == "O") || (bDefaultEnglish && printer == "R"))
                    {
                        _al.Add("     " + disp2);
                    }
                }

                // Any exception while listing the linked rows is swallowed. The item then goes
                // straight on to its Tables[3] and discount steps, and the loop over the other
                // items continues.
                try
                {
                    // The filter is built by joining the SNO value into the expression text, so
                    // the value must read as a valid DataTable filter operand.
                    foreach (DataRow dr in da.Tables[2].Select("sno = " + da.Tables[1].Rows[ll]["SNO"].ToString()))
                    {
                        // Linked rows are tab-indented under the item, and each is followed by its
                        // own name2 under the same flag-and-printer rule.
                        _al.Add("\t" + dr["NAME1"].ToString());
                        if (dr["NAME2"] != null && dr["NAME2"].ToString() != "")
                        {
                            if ((bNoEnglish && printer == "O") || (bDefaultEnglish && printer == "R"))
                            {
                                _al.Add("\t" + dr["NAME2"].ToString());
                            }
                        }
                        try
                        {
                            // Nested Tables[3] lines for a linked row are listed only while config
                            // CF121 position 11 equals "0". The setting is read again for every
                            // linked row.
                            if (ZENMETOR.Util.clsConfig.codevals("CF121", 11) == "0")
                            {
                                foreach (DataRow dr1 in da.Tables[3].Select("lno = "
                                    + dr["lno"].ToString() + "and sno = " + dr["sno"].ToString()))
                                {
                                    _al.Add("\t" + dr1["NAME"].ToString());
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
                // After the linked rows, Tables[3] rows that match the item's own SNO and LNO are
                // listed under the same CF121 condition. Any exception here is also swallowed.
                try
                {
                    if (ZENMETOR.Util.clsConfig.codevals("CF121", 11) == "0")
                    {
                        foreach (DataRow dr2 in da.Tables[3].Select(" sno = " + da.Tables[1].Rows[ll]["SNO"].ToString() + "and lno = " + da.Tables[1].Rows[ll]["LNO"].ToString()))
                        {
                            _al.Add("\t" + dr2["NAME"].ToString());
                        }
                    }
                }
                catch
                {
                }

                // An empty DC_AMT is treated as "0". Only a non-zero value adds a discount line,
                // which has a blank QTY column and a negative amount.
                if (clsUtil.str2float(string.IsNullOrEmpty(da.Tables[1].Rows[ll]["DC_AMT"].ToString()) ? "0" : da.Tables[1].Rows[ll]["DC_AMT"].ToString()) != 0)
                {
                    // currencysign is empty, so the discount name ends in two trailing spaces.
                    string currencysign = "";
                    if (da.Tables[1].Rows[ll]["WEIGHTCHK"].ToString() == "1")
                    {
                        // For a weighted row the discount is printed as stored. Otherwise it is
                        // multiplied by QTY: DC_AMT 0.5 with QTY 3 prints "-" followed by 1.5 in
                        // the configured format.
                        _al.Add(RecpForm("",
                        "    " + da.Tables[1].Rows[ll]["NAME"].ToString() + "  " + currencysign,
                        "-" + clsUtil.str2float(da.Tables[1].Rows[ll]["DC_AMT"]).ToString(format), cols));
                    }
                    else
                    {
                        _al.Add(RecpForm("",
                        "    " + da.Tables[1].Rows[ll]["NAME"].ToString() + "  " + currencysign,
                        "-" + (clsUtil.str2float(da.Tables[1].Rows[ll]["DC_AMT"]) * clsUtil.str2float(da.Tables[1].Rows[ll]["QTY"])).ToString(format), cols));
                    }
                }
            }
        }
        /// <summary>
        /// Does the same job as Item_Print, but works on the single table from
        /// Item_Print2_GetDataSet, which also supplies the two language flags. If that helper
        /// returns false, nothing is appended, not even the header. Main lines, linked lines and
        /// discount lines all come from the same rows here.
        /// </summary>
        private void Item_Print2(DataSet da, ArrayList _al, PrintTypeEnum _enmPrintType, string printer)
        {
            bool bDefaultEnglish, bNoEnglish;
            DataSet dt;
            if (!Item_Print2_GetDataSet(da, out bDefaultEnglish, out bNoEnglish, out dt))
            {
                return;
            }

            string format = string.Empty;
            int cols = 42;
            ZENMETOR.Util.clsConfig.getformat("110", ref format);

            _al.Add("PRTF(ALIGN,C)"); // Align Center.
            _al.Add(RecpForm("QTY", "NAME", "AMOUNT", cols));
            _al.Add(line);
            _al.Add("PRTF(ALIGN,L)"); // Restore Align Left.
            // The variable sno is non-empty only while a discount line is pending. discName1 and
            // discAmount hold that line until a row with another sno arrives.
            string sno = "";
            string discName1 = "";
            string discAmount = "";
            string seatNo = "";
            foreach (DataRow item in dt.Tables[0].Rows)
            {
                // When the sno changes, the pending discount is flushed, so it prints after every
                // row of its own sno group and before the next group starts.
                if (sno != "" && item["sno"].ToString() != sno)
                {
                    _al.Add(RecpForm("", discName1, discAmount, cols));
                    sno = "";
                    discName1 = "";
                    discAmount = "";
                }

                // The QTY column text is the parsed quantity converted back to a string.
                string c = clsUtil.str2float(item["QTY"].ToString()).ToString();
                // The row kind is set by lno and name1. lno "0" with a name1 is a main item; any
                // other lno with a name1 is a linked line; anything else falls back to the NAME
                // column.
                if (item["lno"].ToString() == "0" && item["name1"] != null && item["name1"].ToString() != "") // Sales article.
                {
                    // The names are trimmed here, while Item_Print uses them untrimmed.
                    string disp1 = item["name1"].ToString().Trim();
                    string disp2 = item["name2"].ToString().Trim();
                    string card3 = string.Empty;

                    // Uses the same amount rules as Item_Print. Weighted: (PRICE - MPRICE) * QTY +
                    // MPRICE. Otherwise: PRICE * QTY.
                    if (item["WEIGHTCHK"].ToString() == "1")
                    {
                        card3 = ((clsUtil.str2float(item["PRICE"].ToString()) - clsUtil.str2float(item["MPRICE"].ToString())) * clsUtil.str2float(item["QTY"]) + clsUtil.str2float(item["MPRICE"].ToString())).ToString(format);
                    }
                    else
                    {
                        card3 = (clsUtil.str2float(item["PRICE"].ToString()) * clsUtil.str2float(item["QTY"])).ToString(format);
                    }
                    // Seat handling matches Item_Print: a header is added on a seat change, and
                    // the quantity is indented by two spaces.
                    if (item.Table.Columns.Contains("seat_no") && item["seat_no"] != null && item["seat_no"].ToString().Trim().Length > 0)
                    {
                        if (seatNo != item["seat_no"].ToString())
                        {
                            _al.Add("Seat #: " + item["seat_no"].ToString());
                        }
                        c = "  " + c.TrimStart();
                        seatNo = item["seat_no"].ToString();
                    }

                    _al.Add(RecpForm(c, disp1, card3, cols));

                    if (disp2 != "")
                    {
                        if ((bNoEnglish && printer == "O") || (bDefaultEnglish && printer == "R"))
                        {
                            _al.Add("     " + disp2);
                        }
                    }
                }
                else if (item["lno"].ToString() != "0" && item["name1"] != null && item["name1"].ToString() != "")
                {
                    // A linked line with an empty qty gets four more spaces after the tab, which
                    // sets it one level deeper than lines that carry a qty.
                    if (string.IsNullOrEmpty(item["qty"].ToString()))
                    {
                        _al.Add("\t    " + item["NAME1"].ToString());
                    }
                    else
                    {
                        _al.Add("\t" + item["NAME1"].ToString());
                    }
                    // A linked line's name2 follows the same flag-and-printer rule as the main
                    // item.
                    if (item["name2"] != null && item["name2"].ToString() != "")
                    {
                        if ((bNoEnglish && printer == "O") || (bDefaultEnglish && printer == "R"))
                        {
                            _al.Add("\t" + item["NAME2"].ToString());
                        }
                    }
                }
                else
                {
                    // This covers rows that have no usable name1, and they print the NAME column
                    // instead.
                    if (string.IsNullOrEmpty(item["qty"].ToString()))
                    {
                        _al.Add("\t    " + item["NAME"].ToString());
                    }
                    else
                    {
                        _al.Add("\t" + item["NAME"].ToString());
                    }
                }

                // Only the discount text is stored here, not printed. A later row with the same
                // sno and a non-zero DC_AMT overwrites it, so at most one discount line prints per
                // group.
                if (clsUtil.str2float(string.IsNullOrEmpty(item["DC_AMT"].ToString()) ? "0" : item["DC_AMT"].ToString()) != 0)
                {
                    string currencysign = "";
                    if (item["WEIGHTCHK"].ToString() == "1")
                    {
                        discName1 = "\t" + item["NAME"].ToString() + "  " + currencysign;
                        discAmount = "-" + clsUtil.str2float(item["DC_AMT"]).ToString(format);
                    }
                    else
                    {
                        discName1 = "\t" + item["NAME"].ToString() + "  " + currencysign;
                        discAmount = "-" + (clsUtil.str2float(item["DC_AMT"]) * clsUtil.str2float(item["QTY"])).ToString(format);
                    }
                    // Recording the sno marks the discount as pending for the flush check at the
                    // top of the loop.
                    sno = item["sno"].ToString();
                }

            }

            // Flushes a discount still pending from the last group, since no later row exists to
            // trigger it.
            if (sno != "")
            {
                _al.Add(RecpForm("", discName1, discAmount, cols));
            }

            // The DataSet from Item_Print2_GetDataSet is disposed once its rows have been read.
            // The early return above happens before this point.
            dt.Dispose();
        }

        /// <summary>
        /// Appends the header and then one line per order row. Here the amount column is PRICE
        /// formatted alone, not multiplied by QTY. Rows whose LNO is "0" get the full
        /// qty/name/price line. All other rows get only the name, indented by four spaces, with
        /// blank QTY and AMOUNT columns.
        /// </summary>
        private void Item_Order_Print(DataTable da, ArrayList _al)
        {
            string format = string.Empty;
            int cols = 42;
            ZENMETOR.Util.clsConfig.getformat("110", ref format);

            _al.Add("PRTF(ALIGN,C)"); // Align Center.
            _al.Add(RecpForm("QTY", "NAME", "AMOUNT", cols));
            _al.Add(line);
            _al.Add("PRTF(ALIGN,L)"); // Restore Align Left.

            for (int ll = 0; ll <= da.Rows.Count - 1; ll++)
            {
                string c = clsUtil.str2float(da.Rows[ll]["QTY"].ToString()).ToString();
                string disp1 = da.Rows[ll]["name1"].ToString();
                string card3 = clsUtil.str2float(da.Rows[ll]["PRICE"].ToString()).ToString(format);

                if (da.Rows[ll]["LNO"].ToString() == "0")
                {
                    _al.Add(RecpForm(c, disp1, card3, cols));
                }
                else
                {
                    _al.Add(RecpForm("", "    " + disp1, "", cols));
                }
            }
        }
        /// <summary>
        /// Two-line layout for da.Tables[1], with no header lines and no name2 lines. The name and
        /// total go on one line through aligndouble. RecpForm_2Line adds a second line from the
        /// quantity and the unit price, and its boolean argument is true only for weighted rows.
        /// </summary>
        private void Item_2Line_Print(DataSet da, ArrayList _al, PrintTypeEnum _enmPrintType)
        {
            string format = string.Empty;
            int cols = 42;
            ZENMETOR.Util.clsConfig.getformat("110", ref format);
            string seatNo = "";

            for (int ll = 0; ll <= da.Tables[1].Rows.Count - 1; ll++)
            {
                double d = clsUtil.str2float(da.Tables[1].Rows[ll]["QTY"].ToString());
                string disp1 = da.Tables[1].Rows[ll]["name1"].ToString();
                string card3;
                // The total is PRICE * QTY for every row, weighted ones included; the MPRICE term
                // used in Item_Print is not applied here.
                double total = clsUtil.str2float(da.Tables[1].Rows[ll]["PRICE"].ToString()) * clsUtil.str2float(da.Tables[1].Rows[ll]["QTY"]);
                card3 = total.ToString(format);

                if (da.Tables[1].Columns.Contains("seat_no") && da.Tables[1].Rows[ll]["seat_no"] != null &&
                    !string.IsNullOrEmpty(da.Tables[1].Rows[ll]["seat_no"].ToString()) && da.Tables[1].Rows[ll]["seat_no"].ToString().Trim().Length > 0)
                {
                    if (seatNo != da.Tables[1].Rows[ll]["seat_no"].ToString())
                    {
                        _al.Add("Seat #: " + da.Tables[1].Rows[ll]["seat_no"].ToString());
                    }
                    // In this layout the seat indent goes on the name rather than the quantity,
                    // because the name starts the line.
                    disp1 = "  " + disp1.TrimStart();
                    seatNo = da.Tables[1].Rows[ll]["seat_no"].ToString();
                }

                if (da.Tables[1].Rows[ll]["WEIGHTCHK"].ToString() == "1")
                {
                    _al.Add(aligndouble(disp1, string.Empty, card3, cols));
                    // UnitCode is read with ?. and passed as text to RecpForm_2Line with the
                    // weighted flag set.
                    _al.Add(RecpForm_2Line(d, clsUtil.str2float(da.Tables[1].Rows[ll]["PRICE"]).ToString(format), true, da.Tables[1].Rows[ll]["UnitCode"]?.ToString()));
                }
                else
                {
                    // A quantity of 1 or -1 gives a single line. Any other quantity, such as 2,
                    // adds the quantity/price line under the total line.
                    if (clsUtil.str2float(da.Tables[1].Rows[ll]["QTY"].ToString()) != 1 && clsUtil.str2float(da.Tables[1].Rows[ll]["QTY"].ToString()) != -1)
                    {
                        _al.Add(aligndouble(disp1, string.Empty, card3, cols));
                        _al.Add(RecpForm_2Line(d, clsUtil.str2float(da.Tables[1].Rows[ll]["PRICE"]).ToString(format), false, da.Tables[1].Rows[ll]["UnitCode"]?.ToString()));
                    }
                    else
                    {
                        _al.Add(aligndouble(disp1, string.Empty, card3, cols));
                    }
                }

                // Lists the linked Tables[2] rows and their nested Tables[3] rows as Item_Print
                // does, but without name2. Exceptions are swallowed in the same way.
                try
                {
                    foreach (DataRow dr in da.Tables[2].Select("sno = " + da.Tables[1].Rows[ll]["SNO"].ToString()))
                    {
                        _al.Add("\t" + dr["NAME1"].ToString());
                        try
                        {
                            if (ZENMETOR.Util.clsConfig.codevals("CF121", 11) == "0")
                            {
                                foreach (DataRow dr1 in da.Tables[3].Select("lno = "
                                    + dr["lno"].ToString() + "and sno = " + dr["sno"].ToString()))
                                {
                                    _al.Add("\t" + dr1["NAME"].ToString());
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

                // Adds Tables[3] rows that match the item's own SNO and LNO while CF121 position
                // 11 equals "0".
                try
                {
                    if (ZENMETOR.Util.clsConfig.codevals("CF121", 11) == "0")
                    {
                        foreach (DataRow dr2 in da.Tables[3].Select(" sno = " + da.Tables[1].Rows[ll]["SNO"].ToString()
                            + "and lno = " + da.Tables[1].Rows[ll]["LNO"].ToString()))
                        {
                            _al.Add("\t" + dr2["NAME"].ToString());
                        }
                    }
                }
                catch
                {
                }

                // Discount line rules are the same as in Item_Print, except that the name is
                // indented with a tab instead of four spaces.
                if (clsUtil.str2float(string.IsNullOrEmpty(da.Tables[1].Rows[ll]["DC_AMT"].ToString()) ? "0" : da.Tables[1].Rows[ll]["DC_AMT"].ToString()) != 0)
                {
                    string currencysign = "";
                    if (da.Tables[1].Rows[ll]["WEIGHTCHK"].ToString() == "1")
                    {
                        _al.Add(RecpForm("",
                        "\t" + da.Tables[1].Rows[ll]["NAME"].ToString() + "  " + currencysign,
                        "-" + clsUtil.str2float(da.Tables[1].Rows[ll]["DC_AMT"]).ToString(format), cols));
                    }
                    else
                    {
                        _al.Add(RecpForm("",
                        "\t" + da.Tables[1].Rows[ll]["NAME"].ToString() + "  " + currencysign,
                        "-" + (clsUtil.str2float(da.Tables[1].Rows[ll]["DC_AMT"]) * clsUtil.str2float(da.Tables[1].Rows[ll]["QTY"])).ToString(format), cols));
                    }
                }

            }
        }

        /// <summary>
        /// Two-line layout over the single table from Item_Print2_GetDataSet. It has no header, and
        /// it holds each discount back until its sno group ends, as Item_Print2 does. The language
        /// flags it gets back are never used, so no name2 line is printed.
        /// </summary>
        private void Item_2Line_Print2(DataSet da, ArrayList _al, PrintTypeEnum _enmPrintType)
        {
            bool bDefaultEnglish, bNoEnglish;
            DataSet dt;
            if (!Item_Print2_GetDataSet(da, out bDefaultEnglish, out bNoEnglish, out dt))
            {
                return;
            }

            string format = string.Empty;
            int cols = 42;
            ZENMETOR.Util.clsConfig.getformat("110", ref format);

            string sno = "";
            string discName1 = "";
            string discAmount = "";
            string seatNo = "";

            // Each row is checked first for a pending discount from the previous sno group, then
            // printed as a main, linked or fallback line.
            foreach (DataRow item in dt.Tables[0].Rows)
            {
                if (sno != "" && item["sno"].ToString() != sno)
                {
                    _al.Add(RecpForm("", discName1, discAmount, cols));
                    sno = "";
                    discName1 = "";
                    discAmount = "";
                }

                if (item["lno"].ToString() == "0" && item["name1"] != null && item["name1"].ToString() != "") // Sales article.
                {
                    double d = clsUtil.str2float(item["QTY"].ToString());
                    string disp1 = item["name1"].ToString();
                    string card3 = string.Empty;
                    // As in Item_2Line_Print, the total is PRICE * QTY whether or not the row is
                    // weighted.
                    card3 = (clsUtil.str2float(item["PRICE"].ToString()) * clsUtil.str2float(item["QTY"])).ToString(format);

                    // A seat change adds a header line, and the name is indented by two spaces
                    // under it.
                    if (item.Table.Columns.Contains("seat_no") && item["seat_no"] != null && item["seat_no"].ToString().Trim().Length > 0)
                    {
                        if (seatNo != item["seat_no"].ToString())
                        {
                            _al.Add("Seat #: " + item["seat_no"].ToString());
                        }
                        disp1 = "  " + disp1.TrimStart();
                        seatNo = item["seat_no"].ToString();
                    }

                    if (item["WEIGHTCHK"].ToString() == "1")
                    {
                        _al.Add(aligndouble(disp1, string.Empty, card3, cols));
                        _al.Add(RecpForm_2Line(d, clsUtil.str2float(item["PRICE"]).ToString(format), true, item["UnitCode"]?.ToString()));
                    }
                    else
                    {
                        // A quantity other than 1 or -1 adds the quantity/price line. Weighted
                        // rows always get it.
                        if (clsUtil.str2float(item["QTY"].ToString()) != 1 && clsUtil.str2float(item["QTY"].ToString()) != -1)
                        {
                            _al.Add(aligndouble(disp1, string.Empty, card3, cols));
                            _al.Add(RecpForm_2Line(d, clsUtil.str2float(item["PRICE"]).ToString(format), false, item["UnitCode"]?.ToString()));
                        }
                        else
                        {
                            _al.Add(aligndouble(disp1, string.Empty, card3, cols));
                        }
                    }
                }
                else if (item["lno"].ToString() != "0" && item["name1"] != null && item["name1"].ToString() != "")
                {
                    // Linked lines here are always a single tab plus name1, with no extra indent
                    // when qty is empty.
                    _al.Add("\t" + item["NAME1"].ToString());
                }
                else
                {
                    _al.Add("\t" + item["NAME"].ToString());
                }

                // Stores the discount text and its sno to print later, using the same weighted and
                // per-quantity amount rules.
                if (clsUtil.str2float(string.IsNullOrEmpty(item["DC_AMT"].ToString()) ? "0" : item["DC_AMT"].ToString()) != 0)
                {
                    string currencysign = "";
                    if (item["WEIGHTCHK"].ToString() == "1")
                    {
                        discName1 = "\t" + item["NAME"].ToString() + "  " + currencysign;
                        discAmount = "-" + clsUtil.str2float(item["DC_AMT"]).ToString(format);
                    }
                    else
                    {
                        discName1 = "\t" + item["NAME"].ToString() + "  " + currencysign;
                        discAmount = "-" + (clsUtil.str2float(item["DC_AMT"]) * clsUtil.str2float(item["QTY"])).ToString(format);
                    }
                    sno = item["sno"].ToString();
                }
            }

            // Prints the discount still pending from the final sno group.
            if (sno != "")
            {
                _al.Add(RecpForm("", discName1, discAmount, cols));
            }

            // Disposes the DataSet this method got from Item_Print2_GetDataSet.
            dt.Dispose();
        }

        /// <summary>
        /// Two-line layout for an order DataTable, with no header and no seat handling. Rows whose
        /// LNO is "0" print the name and PRICE * QTY, and may add a quantity/price line. All other
        /// rows print a tab-indented name with blank columns.
        /// </summary>
        private void Item_Order_2Line_Print(DataTable da, ArrayList _al)
        {
            string format = string.Empty;
            int cols = 42;
            ZENMETOR.Util.clsConfig.getformat("110", ref format);

            foreach (DataRow item in da.Rows)
            {
                double d = clsUtil.str2float(item["QTY"].ToString());
                string disp1 = item["name1"].ToString();
                string card3 = string.Empty;
                card3 = (clsUtil.str2float(item["PRICE"].ToString()) * clsUtil.str2float(item["QTY"])).ToString(format);

                if (item["LNO"].ToString() == "0")
                {
                    if (item["WEIGHTCHK"].ToString() == "1")
                    {
                        _al.Add(aligndouble(disp1, string.Empty, card3, cols));
                        _al.Add(RecpForm_2Line(d, clsUtil.str2float(item["PRICE"]).ToString(format), true, item["UnitCode"]?.ToString()));
                    }
                    else
                    {
                        // Only a quantity above 1 adds the second line here. Quantities such as -2
                        // or 0.5 stay on one line, which differs from the ±1 test in the other
                        // two-line methods.
                        if (clsUtil.str2float(item["QTY"].ToString()) > 1)
                        {
                            _al.Add(aligndouble(disp1, string.Empty, card3, cols));
                            _al.Add(RecpForm_2Line(d, clsUtil.str2float(item["PRICE"]).ToString(format), false, item["UnitCode"]?.ToString()));
                        }
                        else
                        {
                            _al.Add(aligndouble(disp1, string.Empty, card3, cols));
                        }
                    }
                }
                else
                {
                    _al.Add(RecpForm("", "\t" + disp1, "", cols));
                }
            }
        }
    }
}
