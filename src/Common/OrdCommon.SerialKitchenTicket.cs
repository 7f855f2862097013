/*
 * Turns the order rows held for one kitchen printer into a list of print commands and text lines,
 * and files that list in copysl under the printer key. Rows arrive as string arrays in _retsl.
 * They are bucketed in a SortedList by a key built from selected fields, and each bucket, or the
 * whole row list, is walked to emit a header through InsertHeader, per-row lines, and a closing
 * block through InsertTail. Each row's quantity, name, cancellation state and field [4] choose one
 * of several layouts, each wrapped in PRTF on/off commands for font, bold and highlight. Printers
 * of model MD210 instead get four label commands per row, with no header or tail, and any
 * exception is logged while copysl stays unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Models;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// Builds the print lines for the printer keyed by cukey and stores them in copysl under
        /// that key. makeoption 0 prints one ticket per group. makeoption 1 prints one ticket for
        /// the whole check when _saledate is set, else one per [10]+[11] group. Model MD210 gets
        /// label commands instead of text lines.
        /// </summary>
        private void Serial_KitchenPrintContent(SortedList _basname, SortedList _basmodel, SortedList _retsl, int makeoption, string _tablename, string _saledate, string _check_no, bool AllCanceled, string custinfo, bool Rush, Models.KitchenMemo.OrderList ordList, SortedList copysl, string sqtyformat, string unit, bool kitchenDualLang, string cukey, bool isReprint, bool isUpdate)
        {
            try
            {
                // basname and basmodel start empty so the lookups below can leave them unset.
                // highlight starts as "REVR" and is the command name used in every
                // PRTF(highlight,1) and PRTF(highlight,0) pair around cancel notices and cancelled
                // rows, and it is also handed to AddChangePrintMsg.
                string basname = ""; string basmodel = ""; string highlight = "REVR";
                // FontSizeCommand is never reassigned, so every FontSizeCommand != "" test below
                // passes.
                string FontSizeCommand = "COLOR";
                // When the CF122 code value at position 7 is "1", highlighting uses the "COLOR"
                // command instead of "REVR". Any other value, or no value, keeps "REVR".
                if(!String.IsNullOrEmpty(ZENMETOR.Util.clsConfig.codevals("CF122", 7)) && ZENMETOR.Util.clsConfig.codevals("CF122", 7) == "1")
                {
                    highlight = "COLOR";
                }
                // _basname and _basmodel may lack cukey. The name then comes from configuration,
                // and the model stays empty, which selects the text layout.
                if (_basname.IndexOfKey(cukey) > -1)
                {
                    // If cukey is present but maps to null, ToString throws
                    // NullReferenceException, and the catch turns that into no output for this
                    // printer.
                    basname = _basname[cukey].ToString();
                }
                if (_basmodel.IndexOfKey(cukey) > -1)
                {
                    // Only the exact text "MD210" selects the label layout below. The comparison
                    // there is ordinal and case-sensitive, so a model stored as "md210" gets text
                    // tickets.
                    basmodel = _basmodel[cukey].ToString();
                }
                // A printer with no name in _basname, or an empty one, falls back to the
                // configured code value for cukey.
                if (string.IsNullOrEmpty(basname))
                {
                    // The name found here reaches only InsertHeader. The MD210 label branch never
                    // reads basname.
                    basname = ZENMETOR.Util.clsConfig.codeval(cukey);
                }

                // A missing cukey gives null here. The foreach over it then throws into the catch,
                // so an unknown printer key yields no output rather than an empty ticket.
                ArrayList retalist = (ArrayList)_retsl[cukey];
                // prnalist gathers every command and text line for this printer across all groups,
                // in output order. It is handed to copysl only after the last group has been
                // written.
                ArrayList prnalist = new ArrayList();
                // Model MD210 gets label printer commands; every other model gets the PRTF
                // font-command text layout. makeoption has no effect for MD210.
                if (basmodel != "MD210")
                {
                    // For models other than MD210, a makeoption other than 0 or 1 takes neither
                    // branch. prnalist then stays empty, retalist is never read, and copysl
                    // receives an empty list for cukey.
                    if (makeoption == 0)
                    {
                        // sltmp maps each group key to an ArrayList of rows. Rows keep their input
                        // order inside a group, while the groups themselves come out in key order.
                        SortedList sltmp = new SortedList();

                        // Grouping rules: with a sale date, rows group by [3] alone and every
                        // ticket shares the same table and check header. Without one, rows group
                        // by [10]+[11]+[3], so rows need at least 12 fields, and 13 when the
                        // header reads [12].
                        foreach (string[] retstr in retalist)
                        {
                            // The test compares with "" only, so a null _saledate also counts as
                            // set. The header's check text then becomes just _check_no, because
                            // concatenating null adds nothing.
                            if (_saledate != "")
                            {
                                // SortedList rejects a null key, so a row whose [3] is null throws
                                // ArgumentNullException here and the printer gets nothing.
                                if (!sltmp.ContainsKey(retstr[3]))
                                {
                                    ArrayList altmp = new ArrayList();
                                    altmp.Add(retstr);
                                    // The first row seen for a key creates its list. Later rows
                                    // with the same key take the else branch and are appended in
                                    // input order.
                                    sltmp.Add(retstr[3], altmp);
                                }
                                else
                                {
                                    ((ArrayList)sltmp[retstr[3]]).Add(retstr);
                                }
                            }
                            else
                            {
                                // The three fields are joined with no separator, so only the
                                // combined text counts. Example: [10] "12" with [11] "3", and [10]
                                // "1" with [11] "23", land in the same group when [3] matches.
                                if (!sltmp.ContainsKey(retstr[10] + retstr[11] + retstr[3]))
                                {
                                    ArrayList altmp = new ArrayList();
                                    altmp.Add(retstr);
                                    sltmp.Add(retstr[10] + retstr[11] + retstr[3], altmp);
                                }
                                else
                                {
                                    ((ArrayList)sltmp[retstr[10] + retstr[11] + retstr[3]]).Add(retstr);
                                }
                            }
                        }


                        // SortedList enumerates keys in sorted order, so tickets print in key
                        // order rather than input order. Each group gets its own header and tail
                        // and so prints as a separate ticket.
                        foreach (string key in sltmp.Keys)
                        {
                            // altmp holds this group's rows in the order they appeared in
                            // retalist.
                            ArrayList altmp = (ArrayList)sltmp[key];
                            if (_saledate != "")
                            {
                                // With a sale date, every group gets the same header text:
                                // _tablename, and _saledate joined with _check_no. Only the rows
                                // differ between these tickets. Rush, isReprint and isUpdate pass
                                // through unchanged to InsertHeader.
                                InsertHeader(basname, _tablename, _saledate + _check_no, prnalist, Rush,isReprint,isUpdate);
                            }
                            else
                            {
                                // The check number is the first 13 characters of the [10]+[11]+[3]
                                // key, so that key must be at least 13 characters long. A shorter
                                // key throws ArgumentOutOfRangeException, and the whole printer
                                // output is lost. The table name comes from the group's first row,
                                // field [12].
                                InsertHeader(basname, ((string[])altmp[0])[12], key.Substring(0, 13), prnalist, Rush,isReprint,isUpdate);
                            }
                            // When the whole order is cancelled, message 5337 heads every ticket,
                            // highlighted and in the large font.
                            if (AllCanceled)
                            {
                                // The banner is bracketed: highlight on, large font on, the
                                // message, then both switched off in reverse order, so the lines
                                // after it print in normal style.
                                prnalist.Add("PRTF(" + highlight + ",1)");
                                prnalist.Add("PRTF(FONT,1)");
                                prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("5337"));
                                prnalist.Add("PRTF(FONT,0)");
                                prnalist.Add("PRTF(" + highlight + ",0)");
                            }
                            // Fields read per row: [1] quantity text, [2] name, [4] compared with
                            // "0" and "1" and sometimes parsed as a number, [5] text printed when
                            // the name is empty, [6] a number that changes spacing and notices,
                            // [8] the marker flag, and [9] the second-language name.
                            foreach (string[] orders in altmp)
                            {
                                // qty, qtystr and tostr are reset for every row, so a quantity or
                                // marker from one row never carries into the next.
                                double qty = 0;
                                string qtystr = "";
                                string tostr = "";
                                // Any value in [8] appends " *" after the name. The marker appears
                                // only in the four-space indented layouts, never in the
                                // aligndoubleleft lines.
                                if (orders.Length > 8 && !string.IsNullOrEmpty(orders[8]))
                                {
                                    tostr = " *";
                                }

                                // An empty or null [1] leaves qty at 0 and qtystr empty. Such a
                                // row is then laid out as a non-cancelled row with zero quantity.
                                if (!string.IsNullOrEmpty(orders[1]))
                                {
                                    // A zero quantity leaves qtystr empty, so layouts that print
                                    // qtystr directly show no number. qty.ToString uses the
                                    // current culture, so 1.5 may print as "1,5".
                                    qty = ZENMETOR.Util.clsUtil.str2float(orders[1]);
                                    if (qty != 0)
                                    {
                                        // Example: [1] "2" gives qtystr "2". [1] "-1" gives qty -1
                                        // and qtystr "-1", and the negative qty later selects the
                                        // cancelled layout.
                                        qtystr = qty.ToString();
                                    }
                                }
                                // Only 10- or 13-field rows carry this flag, at the third field
                                // from the end: index 7 or index 10. In 13-field rows, index 10 is
                                // also part of the group key. Example: qty 1.5, sqtyformat "0.00",
                                // unit "kg" gives "1.50 kg". A zero qty gives " kg", because the
                                // format step is skipped but the unit is still appended.
                                if (orders.Length == 10 || orders.Length == 13)
                                {
                                    if (!string.IsNullOrEmpty(orders[orders.Length - 3]) && orders[orders.Length - 3] == "1")
                                    {//use_not_sq_yn값이 1일 경우에는 即賣가 아닌 商品조회해서 넘겨받은 값을 불러옴.
                                        if (qty != 0)
                                        {
                                            // sqtyformat is a .NET numeric format string. A null
                                            // or empty one behaves like the general format, and an
                                            // invalid one throws FormatException into the catch.
                                            qtystr = qty.ToString(sqtyformat);
                                        }
                                        if (!string.IsNullOrEmpty(unit) && unit != "")
                                        {
                                            // The unit follows the formatted or plain quantity
                                            // after one space, and only on rows that carry the
                                            // flag.
                                            qtystr = qtystr + " " + unit;
                                        }
                                    }
                                }
                                // A negative quantity or AllCanceled sends the row to the
                                // cancelled layout below. With AllCanceled set, every row of the
                                // ticket takes that layout.
                                if (qty >= 0 && !AllCanceled)
                                {
                                    // A row with no name in [2] prints [5] alone in the large
                                    // font, with no quantity. In this branch that line gets four
                                    // leading spaces.
                                    if (string.IsNullOrEmpty(orders[2]))
                                    {
                                        if (FontSizeCommand != "")
                                        {
                                            prnalist.Add("PRTF(" + FontSizeCommand + ",1)");
                                        }
                                        prnalist.Add("PRTF(FONT,1)");
                                        // The four-space prefix lines [5] up with the indented
                                        // item lines. The name-less cancelled layout prints [5]
                                        // without it.
                                        prnalist.Add("    " + orders[5]);
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + FontSizeCommand + ",0)");
                                    }
                                    else if (orders[4] == "0" && !AllCanceled)
                                    {
                                        // A blank quantity becomes four spaces, so aligndoubleleft
                                        // always gets a non-empty quantity column for these rows.
                                        if (string.IsNullOrEmpty(qtystr)) { qtystr = "    "; }
                                        // In makeoption 0, AddChangePrintMsg runs for [4] "0" rows
                                        // whose [6] is empty or below 1. The makeoption 1 branch
                                        // uses below 2. The IsNullOrEmpty test short-circuits, so
                                        // Convert.ToInt32 never sees an empty [6] here.
                                        if (string.IsNullOrEmpty(orders[6]) || Convert.ToInt32(orders[6]) < 1)
                                        {
                                            // AddChangePrintMsg writes into prnalist before any
                                            // item line is added, so whatever it produces appears
                                            // above the item. It receives the row, ordList and the
                                            // highlight command name.
                                            AddChangePrintMsg(prnalist, orders, ordList, highlight); 
                                        }
                                        //수량 0 일때 보정
                                        if (qty == 0 && FontSizeCommand != "")
                                        {
                                            prnalist.Add("PRTF(" + FontSizeCommand + ",1)");
                                        }
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add("PRTF(BOLD1,1)");
                                        
                                        // The "[[" test chooses between the split layout, with a
                                        // separate check id line, and the single aligndoubleleft
                                        // line in the else.
                                        if (orders[2].IndexOf("[[") >= 0)
                                        {
                                            // The "[[" marker splits the name from a check id. The
                                            // name is the text before "[[" minus the one character
                                            // just ahead of it. The id starts three characters
                                            // after the start of "[[". Example: "Bulgogi [[ 12"
                                            // has "[[" at 8, giving name "Bulgogi" and id "12".
                                            // "[[" at index 0, or nothing after "[[ ", throws
                                            // ArgumentOutOfRangeException.
                                            string korord = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                            // chkid is everything from three characters after the
                                            // start of "[[", so one character after the marker is
                                            // dropped. "x [[ 7" gives "7", while "x [[7" gives an
                                            // empty id.
                                            string chkid = orders[2].Substring(orders[2].IndexOf("[[") + 3);
                                            // The check id line prints in the small, non-bold
                                            // style between the two bold runs. Bold large print is
                                            // switched back on before the name line.
                                            prnalist.Add("PRTF(BOLD1,0)");
                                            prnalist.Add("PRTF(FONT,0)");
                                            prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                            prnalist.Add("PRTF(FONT,1)");
                                            prnalist.Add("PRTF(BOLD1,1)");
                                            // Only the bare name korord, without the marker or id,
                                            // goes to aligndoubleleft, together with qtystr and
                                            // PRTMAXWITH. The returned text is added as a single
                                            // line.
                                            prnalist.Add(aligndoubleleft(qtystr, korord, PRTMAXWITH));
                                            // The single & evaluates both sides, so orders[9] is
                                            // read even when kitchenDualLang is false. Any row
                                            // reaching these lines must have at least 10 fields,
                                            // or IndexOutOfRangeException drops the whole ticket
                                            // set.
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,0)");
                                                // A single space stands in for the quantity, so the
                                                // second-language line carries no number. It prints
                                                // in the small, non-bold style.
                                                prnalist.Add(aligndoubleleft(" ", orders[9], PRTMAXWITH));
                                            }

                                        }
                                        else
                                        {
                                            // Rows without "[[" pass the whole [2] text as the
                                            // name.
                                            prnalist.Add(aligndoubleleft(qtystr, orders[2], PRTMAXWITH));
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add(aligndoubleleft(" ", orders[9], PRTMAXWITH));
                                            }
                                        }
                                        prnalist.Add("PRTF(BOLD1,0)");
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + FontSizeCommand + ",0)");
                                    }
                                    else
                                    {
                                        // Here every [4] "1" row gets AddChangePrintMsg, with no
                                        // [6] test. Any other [4] value that is not "0" gets no
                                        // message.
                                        if (orders[4].Equals("1"))
                                        {
                                            AddChangePrintMsg(prnalist, orders, ordList, highlight);
                                        }
                                        if (qty == 0 && FontSizeCommand != "")
                                        {
                                            prnalist.Add("PRTF(" + FontSizeCommand + ",1)");
                                        }
                                        if (orders[2] != null && orders[2] != "")
                                        {

                                            // loopstr is the four-space indent for item lines in
                                            // this layout. Second-language lines add two more
                                            // spaces after it.
                                            string loopstr = "    ";
                                            string kitchtxt = orders[2];
                                            // [4] "1" rows print their name as "< name >" with no
                                            // quantity. Any "[[" check id goes on a small-font
                                            // line just before it.
                                            if (orders[4] == "1")
                                            {
                                                // The id line goes out first in the small style.
                                                // kitchtxt is then cut back to the text before the
                                                // marker, so the bracketed line shows only the name.
                                                if (orders[2].IndexOf("[[") >= 0)
                                                {
                                                    string chkid = orders[2].Substring(orders[2].IndexOf("[[") + 3);
                                                    prnalist.Add("PRTF(BOLD1,0)");
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                                    kitchtxt = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                }
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,1)");
                                                // These rows show the name in large, non-bold print
                                                // between "< " and " >", with no quantity and no "
                                                // *" marker, even when [8] is set.
                                                prnalist.Add("< " + kitchtxt + " >");
                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    // The second-language line keeps the same brackets
                                                    // and stays in large, non-bold print.
                                                    prnalist.Add("< " + orders[9] + " >");
                                                }
                                            }
                                            else if (orders[2].IndexOf("[[") >= 0)
                                            {
                                                prnalist.Add("PRTF(BOLD1,1)");
                                                prnalist.Add("PRTF(FONT,1)");
                                                string korord = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                // Unlike the "[[" rows with [4] "0" or "1", this
                                                // layout drops the check id entirely. Example:
                                                // qtystr "2", name "Rice [[ 5" and [8] set give "
                                                // 2 Rice *".
                                                prnalist.Add(loopstr + qtystr + " " + korord + tostr);
                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    prnalist.Add("PRTF(BOLD1,0)");
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    // The second-language line is indented six spaces in
                                                    // all and carries neither quantity nor marker.
                                                    prnalist.Add(loopstr + "  " + orders[9]);
                                                }
                                            }
                                            else
                                            {
                                                // The [6] test below uses Convert.ToInt32, which
                                                // throws FormatException for empty or non-numeric
                                                // text. Rows reaching it therefore need a numeric
                                                // [6]. A null [6] converts to 0 and takes the
                                                // single-space form.
                                                prnalist.Add("PRTF(BOLD1,1)");
                                                prnalist.Add("PRTF(FONT,1)");
                                                // [6] above 1 widens the gap between quantity and
                                                // name. Example: qty "2" and name "Rice" give "    2
                                                // Rice" instead of "    2 Rice".
                                                if (Convert.ToInt32(orders[6]) > 1)
                                                {
                                                    prnalist.Add(loopstr + qtystr + "   " + orders[2] + tostr);
                                                }
                                                else
                                                {
                                                    prnalist.Add(loopstr + qtystr + " " + orders[2] + tostr);
                                                }
                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    prnalist.Add("PRTF(BOLD1,0)");
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    prnalist.Add(loopstr + "  " + orders[9]);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            prnalist.Add(qtystr + " " + orders[2]);
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add("  " + orders[9]);
                                            }
                                        }
                                        // These three off commands close the row whichever layout
                                        // above ran, so the next row starts from normal print.
                                        prnalist.Add("PRTF(BOLD1,0)");
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + FontSizeCommand + ",0)");
                                    }
                                }
                                else
                                {
                                    // Cancelled rows with [6] above 1 print without a quantity.
                                    // [6] must be empty or numeric here; the Convert.ToInt32 calls
                                    // on the next line also need [4] to parse.
                                    if (orders[6] != "" && Convert.ToInt32(orders[6]) > 1)
                                    {
                                        // Example: [6] "3" on a cancelled row clears a quantity
                                        // such as "-1", so the line shows only the name. [6] "1"
                                        // keeps "-1".
                                        qtystr = "";
                                    }
                                    // Message 5373 goes above each cancelled row with [4] and [6]
                                    // both below 2. It is skipped when the whole order is
                                    // cancelled, since 5337 already heads the ticket.
                                    if (!AllCanceled && Convert.ToInt32(orders[4]) < 2 && (string.IsNullOrEmpty(orders[6]) || Convert.ToInt32(orders[6]) < 2))
                                    {
                                        prnalist.Add("PRTF(" + highlight + ",1)");
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("5373"));
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + highlight + ",0)");
                                    }
                                    // A cancelled row with no name prints [5] highlighted in the
                                    // large font, without the four-space indent of the
                                    // non-cancelled layout.
                                    if (string.IsNullOrEmpty(orders[2]))
                                    {
                                        // FontSizeCommand is never empty, so this test always
                                        // passes, and the highlight-on command is always added.
                                        if (FontSizeCommand != "")
                                        {
                                            prnalist.Add("PRTF(" + highlight + ",1)");
                                        }
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add(orders[5]);
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + highlight + ",0)");
                                    }
                                    else if (orders[4] == "0")
                                    {
                                        // Cancelled layouts mirror the non-cancelled ones but also
                                        // wrap each row in the highlight command. It is switched
                                        // on after the large font and switched off last at the
                                        // row's end.
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add("PRTF(" + highlight + ",1)");
                                        prnalist.Add("PRTF(BOLD1,1)");

                                        if (orders[2].IndexOf("[[") >= 0)
                                        {
                                            string korord = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                            string chkid = orders[2].Substring(orders[2].IndexOf("[[") + 3);
                                            prnalist.Add("PRTF(BOLD1,0)");
                                            prnalist.Add("PRTF(FONT,0)");
                                            prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                            prnalist.Add("PRTF(FONT,1)");
                                            prnalist.Add("PRTF(BOLD1,1)");
                                            // qtystr here is either the negative quantity text,
                                            // such as "-2", or empty when [6] is above 1. The
                                            // four-space fill used for non-cancelled [4] "0" rows
                                            // is not applied.
                                            prnalist.Add(aligndoubleleft(qtystr, korord, PRTMAXWITH));
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add(aligndoubleleft(" ", orders[9], PRTMAXWITH));
                                            }

                                        }
                                        else
                                        {
                                            prnalist.Add(aligndoubleleft(qtystr, orders[2], PRTMAXWITH));
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add(aligndoubleleft(" ", orders[9], PRTMAXWITH));
                                            }
                                        }
                                        prnalist.Add("PRTF(BOLD1,0)");
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + highlight + ",0)");
                                    }
                                    else
                                    {
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add("PRTF(" + highlight + ",1)");
                                        prnalist.Add("PRTF(BOLD1,1)");
                                        if (orders[2] != null && orders[2] != "")
                                        {
                                            string loopstr = "    ";
                                            string kitchtxt = orders[2];
                                            // Cancelled [4] "1" rows print the bracketed name,
                                            // but, unlike the non-cancelled layout, no bracketed
                                            // second-language line.
                                            if (orders[4] == "1")
                                            {
                                                if (orders[2].IndexOf("[[") >= 0)
                                                {
                                                    string chkid = orders[2].Substring(orders[2].IndexOf("[[") + 3);
                                                    prnalist.Add("PRTF(BOLD1,0)");
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                                    kitchtxt = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                }
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,1)");
                                                prnalist.Add("< " + kitchtxt + " >");
                                            }
                                            else if (orders[2].IndexOf("[[") >= 0)
                                            {
                                                prnalist.Add("PRTF(BOLD1,1)");
                                                prnalist.Add("PRTF(FONT,1)");
                                                string korord = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                // As in the non-cancelled layout, the check id after
                                                // "[[" is dropped and only the name before it is
                                                // printed.
                                                prnalist.Add(loopstr + qtystr + " " + korord + tostr);
                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    prnalist.Add("PRTF(BOLD1,0)");
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    prnalist.Add(loopstr + "  " + orders[9]);
                                                }
                                            }
                                            else
                                            {
                                                prnalist.Add("PRTF(BOLD1,1)");
                                                prnalist.Add("PRTF(FONT,1)");
                                                if (Convert.ToInt32(orders[6]) > 1)
                                                {
                                                    // When [6] is above 1, qtystr was already cleared
                                                    // above, so the name follows seven spaces. Example:
                                                    // [6] "2" and name "Rice" give "       Rice".
                                                    prnalist.Add(loopstr + qtystr + "   " + orders[2] + tostr);
                                                }
                                                else
                                                {
                                                    prnalist.Add(loopstr + qtystr + " " + orders[2] + tostr);
                                                }
                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    prnalist.Add("PRTF(BOLD1,0)");
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    prnalist.Add(loopstr + "  " + orders[9]);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            prnalist.Add(qtystr + " " + orders[2]);
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add("  " + orders[9]);
                                            }
                                        }
                                        prnalist.Add("PRTF(BOLD1,0)");
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + highlight + ",0)");
                                    }
                                }

                            }
                            // Each group closes with its own tail, so a printer with several
                            // groups produces several complete tickets in one list.
                            InsertTail(prnalist, custinfo, _tablename, _saledate, _check_no);
                        }
                    }
                    else if (makeoption == 1)
                    {
                        // With a sale date, makeoption 1 prints one ticket for all rows in input
                        // order, under one header and one tail.
                        if (_saledate != "")
                        {
                            // One header covers the whole printer, built from _tablename and the
                            // sale date joined with _check_no, the same as the makeoption 0
                            // sale-date header.
                            InsertHeader(basname, _tablename, _saledate + _check_no, prnalist, Rush,isReprint,isUpdate);
                            if (AllCanceled)
                            {
                                prnalist.Add("PRTF(" + highlight + ",1)");
                                prnalist.Add("PRTF(FONT,1)");
                                prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("5337"));
                                prnalist.Add("PRTF(FONT,0)");
                                prnalist.Add("PRTF(" + highlight + ",0)");
                            }
                            // retalist[0] is read before the loop, so an empty list throws
                            // ArgumentOutOfRangeException here and the printer gets nothing.
                            string prtER = ((string[])retalist[0])[3];//출력시 대분류로 테이블을 나누자!
                            // rn counts the rows already started. Inside the loop it is the
                            // 1-based position of the current row, and also the 0-based index of
                            // the next one.
                            int rn = 0;
                            foreach (string[] orders in retalist)
                            {
                                rn = rn + 1;

                                // Quantity, unit and marker are worked out exactly as in the
                                // makeoption 0 loop, including the culture-dependent ToString and
                                // the flag at the third field from the end.
                                double qty = 0;
                                string qtystr = "";
                                string tostr = "";
                                if (orders.Length > 8 && !string.IsNullOrEmpty(orders[8]))
                                {
                                    tostr = " *";
                                }


                                if (!string.IsNullOrEmpty(orders[1]))
                                {
                                    qty = ZENMETOR.Util.clsUtil.str2float(orders[1]);
                                    if (qty != 0)
                                    {
                                        qtystr = qty.ToString();
                                    }
                                }
                                if (orders.Length == 10 || orders.Length == 13)
                                {
                                    if (!string.IsNullOrEmpty(orders[orders.Length - 3]) && orders[orders.Length - 3] == "1")
                                    {//use_not_sq_yn값이 1일 경우에는 即賣가 아닌 商品조회해서 넘겨받은 값을 불러옴.
                                        if (qty != 0)
                                        {
                                            qtystr = qty.ToString(sqtyformat);
                                        }
                                        if (!string.IsNullOrEmpty(unit) && unit != "")
                                        {
                                            qtystr = qtystr + " " + unit;
                                        }
                                    }
                                }
                                // As in makeoption 0, a negative quantity or AllCanceled sends the
                                // row to the cancelled layout further down.
                                if (qty >= 0 && !AllCanceled)
                                {
                                    if (string.IsNullOrEmpty(orders[2]))
                                    {
                                        if (FontSizeCommand != "")
                                        {
                                            prnalist.Add("PRTF(" + FontSizeCommand + ",1)");
                                        }
                                        prnalist.Add("PRTF(FONT,1)");
                                        // iaddstr gives the name-less line the same four-space
                                        // indent used in makeoption 0.
                                        string iaddstr = "    ";
                                        prnalist.Add(iaddstr + orders[5]);
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + FontSizeCommand + ",0)");
                                    }
                                    else if (orders[4] == "0")
                                    {
                                        // The threshold here is [6] below 2, unlike the makeoption
                                        // 0 branch. An empty [6] passes this check and gets no
                                        // indent at the next test.
                                        if (string.IsNullOrEmpty(orders[6]) || Convert.ToInt32(orders[6]) < 2)
                                        {
                                            AddChangePrintMsg(prnalist, orders, ordList, highlight);
                                        }

                                        string addstr = "";
                                        // [6] above 1 indents the name, the second-language line
                                        // and the check id line by two spaces. [6] must be empty
                                        // or an integer here; empty text gives no indent.
                                        if (!string.IsNullOrEmpty(orders[6]) && Convert.ToInt32(orders[6]) > 1)
                                        {
                                            // Example: [6] "2", qtystr "1" and name "Rice" pass
                                            // "1" and "  Rice" to aligndoubleleft. The check id
                                            // line and the second-language line, when printed,
                                            // also start with the two spaces.
                                            addstr = "  ";
                                        }
                                        //수량 0 일때 보정
                                        if (qty == 0 && FontSizeCommand != "")
                                        {
                                            prnalist.Add("PRTF(" + FontSizeCommand + ",1)");
                                        }
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add("PRTF(BOLD1,1)");


                                        if (orders[2].IndexOf("[[") >= 0)
                                        {
                                            string korord = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                            string chkid = orders[2].Substring(orders[2].IndexOf("[[") + 3);

                                            prnalist.Add("PRTF(BOLD1,0)");
                                            prnalist.Add("PRTF(FONT,0)");
                                            // The indent goes in front of the message text, so the
                                            // id line lines up with the indented name below it.
                                            prnalist.Add(addstr + ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                            prnalist.Add("PRTF(FONT,1)");
                                            prnalist.Add("PRTF(BOLD1,1)");
                                            prnalist.Add(aligndoubleleft(qtystr, addstr + korord, PRTMAXWITH));
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                // In this branch FONT is switched off before BOLD1,
                                                // the reverse of the makeoption 0 order. Both end up
                                                // off before the second-language line.
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add(aligndoubleleft(" ", addstr + orders[9], PRTMAXWITH));
                                            }
                                        }
                                        else
                                        {
                                            // addstr is prepended to the name passed to
                                            // aligndoubleleft, not to the whole line, so the
                                            // quantity column is unaffected.
                                            prnalist.Add(aligndoubleleft(qtystr, addstr + orders[2], PRTMAXWITH));
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add(aligndoubleleft(" ", addstr + orders[9], PRTMAXWITH));
                                            }
                                        }
                                        prnalist.Add("PRTF(BOLD1,0)");
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + FontSizeCommand + ",0)");
                                    }
                                    else
                                    {
                                        // As in makeoption 0, only [4] "1" gets AddChangePrintMsg
                                        // in this branch, with no [6] test.
                                        if (orders[4].Equals("1"))
                                        {
                                            AddChangePrintMsg(prnalist, orders, ordList, highlight);
                                        }

                                        string addstr = "";
                                        if (qty == 0 && FontSizeCommand != "")
                                        {
                                            prnalist.Add("PRTF(" + FontSizeCommand + ",1)");
                                        }
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add("PRTF(BOLD1,1)");
                                        // [4] must parse as an integer. Rows with a non-positive
                                        // [4] other than "0", or with an empty name, fall to the
                                        // plain "qty name" line at the else.
                                        if (orders[2] != null && orders[2] != "" && Convert.ToInt32(orders[4]) > 0)
                                        {
                                            string loopstr = "    ";
                                            if (orders[4] == "1")
                                            {
                                                string kitchtxt = orders[2];
                                                // For [4] "1" the small style is set before the
                                                // marker test, so the id line, when present, prints
                                                // small. The bracketed name then prints in large,
                                                // non-bold type.
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,0)");
                                                if (orders[2].IndexOf("[[") >= 0)
                                                {
                                                    string chkid = orders[2].Substring(orders[2].IndexOf("[[") + 3);
                                                    prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                                    kitchtxt = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                }
                                                prnalist.Add("PRTF(FONT,1)");
                                                prnalist.Add("< " + kitchtxt + " >");
                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    prnalist.Add("< " + orders[9] + " >");
                                                }
                                            }
                                            else if (orders[2].IndexOf("[[") >= 0)
                                            {
                                                // The check id after "[[" is dropped here, as in the
                                                // makeoption 0 layout for rows whose [4] is not "0"
                                                // or "1".
                                                string korord = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                prnalist.Add("PRTF(BOLD1,1)");
                                                prnalist.Add("PRTF(FONT,1)");
                                                prnalist.Add(loopstr + qtystr + " " + addstr + korord + tostr);
                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    prnalist.Add("PRTF(BOLD1,0)");
                                                    prnalist.Add(loopstr + "  " + addstr + orders[9]);
                                                }
                                            }
                                            else
                                            {
                                                prnalist.Add("PRTF(BOLD1,1)");
                                                prnalist.Add("PRTF(FONT,1)");
                                                // This is the only numeric read of [6] on this
                                                // non-cancelled path, so an empty or non-numeric [6]
                                                // throws into the catch only for rows that reach
                                                // this line.
                                                if (Convert.ToInt32(orders[6]) > 1)
                                                {
                                                    prnalist.Add(loopstr + qtystr + "   " + addstr + orders[2] + tostr);
                                                }
                                                else
                                                {
                                                    prnalist.Add(loopstr + qtystr + " " + addstr + orders[2] + tostr);
                                                }
                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    prnalist.Add("PRTF(BOLD1,0)");
                                                    prnalist.Add(loopstr + "  " + addstr + orders[9]);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Rows here have a name and a [4] that parses to zero
                                            // or below but is not the text "0", such as "-1" or
                                            // "00". They print quantity and name with no indent.
                                            prnalist.Add(qtystr + " " + addstr + orders[2]);
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("  " + addstr + orders[9]);
                                            }
                                        }

                                        prnalist.Add("PRTF(BOLD1,0)");
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + FontSizeCommand + ",0)");
                                    }

                                    // rn is the 1-based count of rows already handled, so
                                    // retalist[rn] is the next row. A blank line goes in only when
                                    // that next row's [3] differs from prtER. This check and the
                                    // prtER update run only for non-cancelled rows.
                                    if (rn < retalist.Count)
                                    {
                                        // Example: rows whose [3] is "A", "A", "B". After row 1
                                        // the next [3] is "A", so nothing is added. After row 2 it
                                        // is "B", so a blank line separates the two sets.
                                        if (prtER != ((string[])retalist[rn])[3])
                                        {
                                            prnalist.Add("");
                                        }
                                        // prtER always takes the next row's [3], so each
                                        // comparison is between neighbouring rows rather than
                                        // against the first row.
                                        prtER = ((string[])retalist[rn])[3];
                                    }
                                }
                                else
                                {

                                    // Same rule as makeoption 0: a cancelled row with [6] above 1
                                    // loses its quantity text. An empty [6] skips the Convert
                                    // call.
                                    if (orders[6] != "" && Convert.ToInt32(orders[6]) > 1)
                                    {
                                        qtystr = "";
                                    }
                                    // Example: [4] "1" with an empty [6] prints the notice. [4]
                                    // "2", or [6] "2", does not. [4] must parse as an integer
                                    // whenever AllCanceled is false.
                                    if (!AllCanceled && Convert.ToInt32(orders[4]) < 2 && (string.IsNullOrEmpty(orders[6]) || Convert.ToInt32(orders[6]) < 2))
                                    {
                                        prnalist.Add("PRTF(" + highlight + ",1)");
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("5373"));
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + highlight + ",0)");
                                    }

                                    if (string.IsNullOrEmpty(orders[2]))
                                    {
                                        // This name-less cancelled line uses FontSizeCommand
                                        // rather than highlight, unlike the makeoption 0 layout,
                                        // and prints [5] without indent.
                                        if (FontSizeCommand != "")
                                        {
                                            prnalist.Add("PRTF(" + FontSizeCommand + ",1)");
                                        }
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add(orders[5]);
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + FontSizeCommand + ",0)");
                                    }
                                    else if (orders[4] == "0")
                                    {
                                        prnalist.Add("PRTF(" + highlight + ",1)");
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add("PRTF(BOLD1,1)");
                                        // Same two-space indent for [6] above 1 as in the
                                        // non-cancelled branch; an empty [6] gives no indent.
                                        string addstr = "";
                                        if (!string.IsNullOrEmpty(orders[6]) && Convert.ToInt32(orders[6]) > 1)
                                        {
                                            addstr = "  ";
                                        }
                                        //수량 0 일때 보정
                                        if (qty == 0 && FontSizeCommand != "")
                                        {
                                            prnalist.Add("PRTF(" + FontSizeCommand + ",1)");
                                        }
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add("PRTF(BOLD1,1)");


                                        if (orders[2].IndexOf("[[") >= 0)
                                        {
                                            string korord = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                            string chkid = orders[2].Substring(orders[2].IndexOf("[[") + 3);

                                            prnalist.Add("PRTF(BOLD1,0)");
                                            prnalist.Add("PRTF(FONT,0)");
                                            prnalist.Add(addstr + ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                            prnalist.Add("PRTF(FONT,1)");
                                            prnalist.Add("PRTF(BOLD1,1)");
                                            // qtystr may be empty here, because the cancelled
                                            // branch cleared it for [6] above 1. In that case
                                            // addstr is two spaces and goes in front of the name.
                                            prnalist.Add(aligndoubleleft(qtystr, addstr + korord, PRTMAXWITH));
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add(aligndoubleleft(" ", addstr + orders[9], PRTMAXWITH));
                                            }

                                        }
                                        else
                                        {
                                            prnalist.Add(aligndoubleleft(qtystr, addstr + orders[2], PRTMAXWITH));
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add(aligndoubleleft(" ", addstr + orders[9], PRTMAXWITH));
                                            }
                                        }
                                        prnalist.Add("PRTF(BOLD1,0)");
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + highlight + ",0)");
                                    }
                                    else
                                    {
                                        prnalist.Add("PRTF(" + highlight + ",1)");
                                        prnalist.Add("PRTF(FONT,1)");
                                        prnalist.Add("PRTF(BOLD1,1)");
                                        // Same [4] test as the non-cancelled layout: only a name
                                        // with a [4] above zero gets the indented forms. Other
                                        // rows print quantity and name flush left.
                                        if (orders[2] != null && orders[2] != "" && Convert.ToInt32(orders[4]) > 0)
                                        {
                                            string loopstr = "    ";
                                            // wlastchar holds the text shown between the brackets.
                                            // It starts as the whole [2] and is shortened when a
                                            // "[[" id is split off.
                                            string wlastchar = orders[2];
                                            if (orders[4] == "1")
                                            {
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,0)");
                                                if (orders[2].IndexOf("[[") >= 0)
                                                {
                                                    string chkid = orders[2].Substring(orders[2].IndexOf("[[") + 3);
                                                    prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                                    wlastchar = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                }
                                                prnalist.Add("PRTF(FONT,1)");
                                                prnalist.Add("< " + wlastchar + " >");

                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    // Unlike makeoption 0, cancelled [4] "1" rows here
                                                    // do print the bracketed second-language line.
                                                    prnalist.Add("< " + orders[9] + " >");
                                                }

                                            }
                                            else if (orders[2].IndexOf("[[") >= 0)
                                            {
                                                string korord = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                prnalist.Add("PRTF(BOLD1,1)");
                                                prnalist.Add("PRTF(FONT,1)");
                                                prnalist.Add(loopstr + qtystr + " " + korord + tostr);
                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    prnalist.Add("PRTF(BOLD1,0)");

                                                    prnalist.Add(loopstr + "  " + orders[9]);
                                                }
                                            }
                                            else
                                            {
                                                prnalist.Add("PRTF(BOLD1,1)");
                                                prnalist.Add("PRTF(FONT,1)");
                                                // Here [6] does not change the gap on the name line;
                                                // it moves the second-language line instead. That
                                                // line gets five spaces after loopstr when [6] is
                                                // above 1, and two otherwise. Example: [6] "2" and
                                                // [9] "X" give nine spaces, then "X". [6] is parsed
                                                // only when that line is printed.
                                                prnalist.Add(loopstr + qtystr + " " + orders[2] + tostr);
                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    prnalist.Add("PRTF(BOLD1,0)");
                                                    if (Convert.ToInt32(orders[6]) > 1)
                                                    {
                                                        prnalist.Add(loopstr + "     " + orders[9]);
                                                    }
                                                    else
                                                    {
                                                        prnalist.Add(loopstr + "  " + orders[9]);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Rows here have a name and a [4] that parses to zero
                                            // or below. They print quantity and name flush left,
                                            // still highlighted.
                                            prnalist.Add(qtystr + " " + orders[2]);
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add("PRTF(BOLD1,0)");

                                                prnalist.Add("  " + orders[9]);
                                            }
                                        }
                                        prnalist.Add("PRTF(BOLD1,0)");
                                        prnalist.Add("PRTF(FONT,0)");
                                        prnalist.Add("PRTF(" + highlight + ",0)");
                                    }
                                }
                            }
                            // The tail gets _tablename, _saledate and _check_no, the same values
                            // the single header used, and it is added once after every row.
                            InsertTail(prnalist, custinfo, _tablename, _saledate, _check_no);
                        }
                        else
                        {
                            // Without a sale date, rows group by [10]+[11] only, so rows that
                            // differ only in [3] share one ticket.
                            SortedList sltmp = new SortedList();

                            foreach (string[] retstr in retalist)
                            {
                                // Contains on a SortedList checks keys, the same as ContainsKey.
                                // Example: rows with [10] "A1", [11] "07" and [3] "X" or "Y" both
                                // go under "A107" and print on one ticket.
                                if (!sltmp.Contains(retstr[10] + retstr[11]))
                                {
                                    ArrayList altmp = new ArrayList();
                                    altmp.Add(retstr);
                                    sltmp.Add(retstr[10] + retstr[11], altmp);
                                }
                                else
                                {
                                    ((ArrayList)sltmp[retstr[10] + retstr[11]]).Add(retstr);
                                }
                            }

                            foreach (string key in sltmp.Keys)
                            {
                                // altmp keeps the group's rows in input order. The groups print in
                                // sorted key order.
                                ArrayList altmp = (ArrayList)sltmp[key];

                                // Here the whole [10]+[11] key is passed as the check number, not
                                // a 13-character prefix. The table name comes from the group's
                                // first row, field [12].
                                InsertHeader(basname, ((string[])altmp[0])[12], key, prnalist, Rush, isReprint, isUpdate);


                                // The cancel banner is added under every group's header, as in
                                // makeoption 0.
                                if (AllCanceled)
                                {
                                    prnalist.Add("PRTF(" + highlight + ",1)");
                                    prnalist.Add("PRTF(FONT,1)");
                                    prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("5337"));
                                    prnalist.Add("PRTF(FONT,0)");
                                    prnalist.Add("PRTF(" + highlight + ",0)");
                                }
                                foreach (string[] orders in altmp)
                                {
                                    // Per-row setup differs from the other loops in one way: a
                                    // zero quantity written in [1] becomes four spaces instead of
                                    // staying empty.
                                    double qty = 0;
                                    string qtystr = "";
                                    string tostr = "";
                                    if (orders.Length > 8 && !string.IsNullOrEmpty(orders[8]))
                                    {
                                        tostr = " *";
                                    }

                                    if (!string.IsNullOrEmpty(orders[1]))
                                    {
                                        qty = ZENMETOR.Util.clsUtil.str2float(orders[1]);
                                        if (qty != 0)
                                        {
                                            qtystr = qty.ToString();
                                        }
                                        else
                                        {
                                            // A zero quantity becomes four spaces only when [1]
                                            // has text. An empty [1] leaves qtystr empty.
                                            qtystr = "    ";
                                        }
                                    }
                                    if (orders.Length == 10 || orders.Length == 13)
                                    {
                                        if (!string.IsNullOrEmpty(orders[orders.Length - 3]) && orders[orders.Length - 3] == "1")
                                        {//use_not_sq_yn값이 1일 경우에는 即賣가 아닌 商品조회해서 넘겨받은 값을 불러옴.
                                            if (qty != 0)
                                            {
                                                // The four-space fill keeps qty at 0, so the format
                                                // step is skipped and the unit follows the spaces.
                                                // Example: [1] "0", flag "1" and unit "kg" give "
                                                // kg".
                                                qtystr = qty.ToString(sqtyformat);
                                            }
                                            if (!string.IsNullOrEmpty(unit) && unit != "")
                                            {
                                                qtystr = qtystr + " " + unit;
                                            }
                                        }
                                    }
                                    // Unlike the other branches, AllCanceled does not send
                                    // non-negative rows to the cancelled layout here. It only
                                    // suppresses the highlight command.
                                    if (qty >= 0)
                                    {
                                        if (string.IsNullOrEmpty(orders[2]))
                                        {
                                            if (FontSizeCommand != "")
                                            {
                                                prnalist.Add("PRTF(" + FontSizeCommand + ",1)");
                                            }
                                            prnalist.Add("PRTF(FONT,1)");

                                            // The name-less line prints [5] with no indent here,
                                            // unlike the sale-date makeoption 1 path.
                                            prnalist.Add(orders[5]);
                                            prnalist.Add("PRTF(FONT,0)");
                                            prnalist.Add("PRTF(" + FontSizeCommand + ",0)");
                                        }
                                        else if (orders[4] == "0")
                                        {
                                            // With AllCanceled set, the highlight-on command is
                                            // skipped, but the highlight-off command after the row
                                            // is still added.
                                            if (!AllCanceled)
                                            {
                                                prnalist.Add("PRTF(" + highlight + ",1)");
                                            }
                                            // In this loop non-cancelled [4] "0" rows are
                                            // highlighted too, unless AllCanceled is set.
                                            // AddChangePrintMsg is never called.
                                            prnalist.Add("PRTF(FONT,1)");
                                            prnalist.Add("PRTF(BOLD1,1)");
                                            if (orders[2].IndexOf("[[") >= 0)
                                            {

                                                string korord = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                string chkid = orders[2].Substring(orders[2].IndexOf("[[") + 3);
                                                // Here the item line comes first, and the check id
                                                // line follows it in small print with a four-space
                                                // indent. That is the reverse of the order used in
                                                // the other branches.
                                                prnalist.Add(aligndoubleleft(qtystr, korord, PRTMAXWITH));
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add("    " + ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                            }
                                            else
                                            {
                                                prnalist.Add(aligndoubleleft(qtystr, orders[2], PRTMAXWITH));
                                            }
                                            // The second-language line is plain text with a
                                            // three-space indent rather than an aligndoubleleft
                                            // line. When a check id exists, it comes after the id
                                            // line.
                                            if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                            {
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add("PRTF(BOLD1,0)");

                                                prnalist.Add("   " + orders[9]);
                                            }
                                            // The three off commands close the row. Both branches
                                            // above may already have switched bold and font off,
                                            // so these repeat the off state.
                                            prnalist.Add("PRTF(BOLD1,0)");
                                            prnalist.Add("PRTF(FONT,0)");
                                            prnalist.Add("PRTF(" + highlight + ",0)");
                                        }
                                        else
                                        {
                                            if (!AllCanceled)
                                            {
                                                prnalist.Add("PRTF(" + highlight + ",1)");
                                            }
                                            prnalist.Add("PRTF(FONT,1)");
                                            prnalist.Add("PRTF(BOLD1,1)");
                                            // Only rows whose [4] is not "0" reach this test, and
                                            // every one with a name has its [4] parsed, so a
                                            // non-numeric [4] throws here.
                                            if (orders[2] != null && orders[2] != "" && Convert.ToInt32(orders[4]) > 0)
                                            {
                                                string loopstr = "    ";
                                                if (orders[4] == "1")
                                                {
                                                    // As in the other [4] "1" layouts, the small style
                                                    // is set before the marker test, and the bracketed
                                                    // name follows in large, non-bold print.
                                                    string wlastchar = orders[2];
                                                    prnalist.Add("PRTF(BOLD1,0)");
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    if (orders[2].IndexOf("[[") >= 0)
                                                    {
                                                        string chkid = orders[2].Substring(orders[2].IndexOf("[[") + 3);
                                                        prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                                        wlastchar = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                    }
                                                    prnalist.Add("PRTF(FONT,1)");
                                                    prnalist.Add("< " + wlastchar + " >");

                                                    if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                    {
                                                        prnalist.Add("< " + orders[9] + " >");
                                                    }
                                                }
                                                else if (orders[2].IndexOf("[[") >= 0)
                                                {
                                                    string korord = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                    prnalist.Add("PRTF(BOLD1,1)");
                                                    prnalist.Add("PRTF(FONT,1)");
                                                    // The check id after "[[" is dropped here as well,
                                                    // leaving only the name before the marker with the
                                                    // quantity and marker.
                                                    prnalist.Add(loopstr + qtystr + " " + korord + tostr);
                                                    if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                    {
                                                        prnalist.Add("PRTF(FONT,0)");
                                                        prnalist.Add("PRTF(BOLD1,0)");

                                                        prnalist.Add(loopstr + "  " + orders[9]);
                                                    }
                                                }
                                                else
                                                {
                                                    prnalist.Add("PRTF(BOLD1,1)");
                                                    prnalist.Add("PRTF(FONT,1)");
                                                    // [6] must parse as an integer here. Above 1 it
                                                    // widens the gap to three spaces, the same rule as
                                                    // in makeoption 0.
                                                    if (Convert.ToInt32(orders[6]) > 1)
                                                    {
                                                        prnalist.Add(loopstr + qtystr + "   " + orders[2] + tostr);
                                                    }
                                                    else
                                                    {
                                                        prnalist.Add(loopstr + qtystr + " " + orders[2] + tostr);
                                                    }
                                                    if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                    {
                                                        prnalist.Add("PRTF(FONT,0)");
                                                        prnalist.Add("PRTF(BOLD1,0)");

                                                        prnalist.Add(loopstr + "  " + orders[9]);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Rows with a [4] that parses to zero or below print
                                                // quantity and name flush left, with no marker.
                                                prnalist.Add(qtystr + " " + orders[2]);
                                                if (!string.IsNullOrEmpty(orders[9]) & kitchenDualLang)
                                                {
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    prnalist.Add("PRTF(BOLD1,0)");

                                                    prnalist.Add("  " + orders[9]);
                                                }
                                            }
                                            prnalist.Add("PRTF(BOLD1,0)");
                                            prnalist.Add("PRTF(FONT,0)");
                                            prnalist.Add("PRTF(" + highlight + ",0)");
                                        }
                                    }
                                    else
                                    {
                                        // In this branch the rule is reversed: message 5373 is
                                        // printed per cancelled row only when AllCanceled is set.
                                        if (AllCanceled)
                                        {
                                            prnalist.Add("PRTF(" + highlight + ",1)");
                                            prnalist.Add("PRTF(FONT,1)");
                                            prnalist.Add(ZENMETOR.Util.clsConfig.getmsg("5373"));
                                            prnalist.Add("PRTF(FONT,0)");
                                            prnalist.Add("PRTF(" + highlight + ",0)");
                                        }
                                        // A cancelled row with no name prints [5] in the large
                                        // font with the FontSizeCommand pair and no indent.
                                        if (string.IsNullOrEmpty(orders[2]))
                                        {
                                            if (FontSizeCommand != "")
                                            {
                                                prnalist.Add("PRTF(" + FontSizeCommand + ",1)");
                                            }
                                            prnalist.Add("PRTF(FONT,1)");
                                            prnalist.Add(orders[5]);
                                            prnalist.Add("PRTF(FONT,0)");
                                            prnalist.Add("PRTF(" + FontSizeCommand + ",0)");
                                        }
                                        else if (orders[4] == "0")
                                        {
                                            // No second-language line is printed for cancelled [4]
                                            // "0" rows in this loop. The highlight-on command is
                                            // skipped when AllCanceled is set, but the
                                            // highlight-off at the end is always added.
                                            prnalist.Add("PRTF(FONT,1)");
                                            if (!AllCanceled)
                                            {
                                                prnalist.Add("PRTF(" + highlight + ",1)");
                                            }
                                            prnalist.Add("PRTF(BOLD1,1)");
                                            // As in the non-cancelled branch of this loop, the
                                            // item line comes before the check id line.
                                            if (orders[2].IndexOf("[[") >= 0)
                                            {

                                                string korord = orders[2].Substring(0, orders[2].IndexOf("[[") - 1);
                                                string chkid = orders[2].Substring(orders[2].IndexOf("[[") + 3);
                                                prnalist.Add(aligndoubleleft(qtystr, korord, PRTMAXWITH));
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,0)");
                                                prnalist.Add("    " + ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                            }
                                            else
                                            {
                                                prnalist.Add(aligndoubleleft(qtystr, orders[2], PRTMAXWITH));
                                            }
                                            prnalist.Add("PRTF(BOLD1,0)");
                                            prnalist.Add("PRTF(FONT,0)");
                                            prnalist.Add("PRTF(" + highlight + ",0)");
                                        }
                                        else
                                        {
                                            prnalist.Add("PRTF(FONT,1)");
                                            if (!AllCanceled)
                                            {
                                                prnalist.Add("PRTF(" + highlight + ",1)");
                                            }
                                            prnalist.Add("PRTF(BOLD1,1)");
                                            // For cancelled rows whose [4] is not "0", only names
                                            // containing "((" get the split layout. [4] and [6]
                                            // are not examined, and no second-language line is
                                            // printed.
                                            if (orders[2] != null && orders[2] != "" && orders[2].IndexOf("((") >= 0)
                                            {
                                                string loopstr = "    ";
                                                // "((" splits the text the same way, and the part
                                                // before it may still carry a "[[" check id.
                                                // Example: "Soup (( Spicy" has "((" at 4, so "Soup"
                                                // prints with the quantity and "< Spicy >" prints on
                                                // its own line. "((" at index 0 throws.
                                                string korord = orders[2].Substring(0, orders[2].IndexOf("((") - 1);
                                                // lastord starts three characters after the start of
                                                // "((", so the one character right after the marker,
                                                // usually a space, is dropped.
                                                string lastord = orders[2].Substring(orders[2].IndexOf("((") + 3);
                                                if (korord.IndexOf("[[") >= 0)
                                                {
                                                    string korord1 = korord.Substring(0, korord.IndexOf("[[") - 1);
                                                    string chkid = korord.Substring(korord.IndexOf("[[") + 3);
                                                    // The quantity and the name before "[[" share one
                                                    // large bold line with no indent. The id line
                                                    // follows in small print with the four-space indent.
                                                    prnalist.Add(qtystr + " " + korord1);
                                                    prnalist.Add("PRTF(BOLD1,0)");
                                                    prnalist.Add("PRTF(FONT,0)");
                                                    prnalist.Add(loopstr + ZENMETOR.Util.clsConfig.getmsg("2451") + "#: " + chkid);
                                                }
                                                else
                                                {
                                                    // Without "[[", the text before "((" prints after
                                                    // the quantity with one space between them.
                                                    prnalist.Add(qtystr + " " + korord);
                                                }
                                                prnalist.Add("PRTF(BOLD1,0)");
                                                prnalist.Add("PRTF(FONT,1)");
                                                // The part after "((" goes on its own large,
                                                // non-bold line, indented four spaces and wrapped in
                                                // "< " and " >".
                                                prnalist.Add(loopstr + "< " + lastord + " >");
                                            }
                                            else
                                            {
                                                // Without "((", the whole [2] text prints after the
                                                // quantity, so any "[[" marker in it stays visible
                                                // as typed.
                                                prnalist.Add(qtystr + " " + orders[2]);
                                            }
                                            prnalist.Add("PRTF(BOLD1,0)");
                                            prnalist.Add("PRTF(FONT,0)");
                                            prnalist.Add("PRTF(" + highlight + ",0)");
                                        }
                                    }

                                }
                                // The tail is added once per [10]+[11] group, after all of that
                                // group's rows.
                                InsertTail(prnalist, custinfo, _tablename, _saledate, _check_no);
                            }
                        }
                    }
                }
                else
                {
                    // In the label branch, groups only decide the order of labels and, without a
                    // sale date, the barcode text. Nothing is printed between groups.
                    SortedList sltmp = new SortedList();
                    // Label rows group by [6]+[7]+[3] without a sale date, and by [3] with one,
                    // which is not the field layout the text branches use.
                    foreach (string[] retstr in retalist)
                    {
                        // The same "" test as the text branches, so a null _saledate also takes
                        // the sale-date path.
                        if (_saledate != "")
                        {

                            if (!sltmp.ContainsKey(retstr[3]))
                            {
                                ArrayList altmp = new ArrayList();
                                altmp.Add(retstr);
                                sltmp.Add(retstr[3], altmp);
                            }
                            else
                            {
                                ((ArrayList)sltmp[retstr[3]]).Add(retstr);
                            }

                        }
                        else
                        {

                            // Example: [6] "ABC", [7] "1234567890" and [3] "X" make the key
                            // "ABC1234567890X". Its first 13 characters, "ABC1234567890", become
                            // the barcode text of every label in that group.
                            if (!sltmp.ContainsKey(retstr[6] + retstr[7] + retstr[3]))
                            {
                                ArrayList altmp = new ArrayList();
                                altmp.Add(retstr);
                                sltmp.Add(retstr[6] + retstr[7] + retstr[3], altmp);
                            }
                            else
                            {
                                ((ArrayList)sltmp[retstr[6] + retstr[7] + retstr[3]]).Add(retstr);
                            }
                        }
                    }

                    // Labels get no header or tail, and AllCanceled is ignored. Every row becomes
                    // one self-contained label of four commands.
                    foreach (string key in sltmp.Keys)
                    {
                        // Rows of a group print in input order, and groups print in sorted key
                        // order.
                        ArrayList altmp = (ArrayList)sltmp[key];
                        foreach (string[] orders in altmp)
                        {
                            // qty stays 0 for an empty [1], and the label then shows "  0" before
                            // the name.
                            double qty = 0;
                            if (!string.IsNullOrEmpty(orders[1]))
                            {
                                qty = ZENMETOR.Util.clsUtil.str2float(orders[1]);
                            }
                            // With a sale date, every label carries the same barcode text: sale
                            // date followed by check number.
                            if (_saledate != "")
                            {
                                // Each label is the same four-command sequence: "N", a barcode
                                // line, a text line, and "P1". Only the barcode text and the
                                // quantity-and-name text change between labels.
                                prnalist.Add("N");
                                prnalist.Add("B100,10,0,3,1,5,50,B,\"" + _saledate + _check_no + "\"");
                                // The quantity is padded on the left to three characters. Example:
                                // 2 becomes "  2" and 1.5 stays "1.5". It is neither formatted
                                // with sqtyformat nor given a unit.
                                prnalist.Add("A100,100,0,4,1,1,N,\"" + qty.ToString().PadLeft(3, ' ') + " " + orders[2] + "\"");
                                // "P1" closes each label, so every row's four commands form a
                                // complete unit in prnalist.
                                prnalist.Add("P1");
                            }
                            else
                            {
                                prnalist.Add("N");
                                // Same 13-character rule as the text tickets, but the key here is
                                // [6]+[7]+[3]. A shorter key throws and no labels are produced for
                                // any row.
                                prnalist.Add("B100,10,0,3,1,5,50,B,\"" + key.Substring(0, 13) + "\"");
                                // The text line is built the same way as in the sale-date case.
                                // Only the barcode text differs.
                                prnalist.Add("A100,100,0,4,1,1,N,\"" + qty.ToString().PadLeft(3, ' ') + " " + orders[2] + "\"");
                                // As in the sale-date case, each row ends its label with "P1", and
                                // nothing follows the last label before copysl receives the list.
                                prnalist.Add("P1");
                            }
                        }
                    }
                }
                // This runs only after the whole list is built, so a failure partway never leaves
                // a partial ticket in copysl. SortedList.Add throws on a duplicate key, so copysl
                // must not already hold cukey. If it does, the throw is swallowed by the catch and
                // the earlier list stays.
                copysl.Add(cukey, prnalist);
            }
            catch(Exception ex)
            {
                // Any exception in the body ends up here. copysl then gets nothing for cukey, so
                // this printer prints nothing, and the error log tells why.
                ZENMETOR.Util.clsUtil.writeerrlog("Kitchen ticket error : " + ex.ToString() + Environment.NewLine + " Serial_KitchenPrintContent ");
            }
        }
    }
}
