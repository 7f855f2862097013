/*
 * Builds and prints two delivery reports on the receipt printer configured as "R00": a per-order
 * detail slip for a given set of sales, and a per-employee summary for one date. Both methods fill
 * a list of string rows through a ReceiptBuilder. They write an employee section only when
 * LoadDeliveryData returns rows for that employee, then append the totals and send the whole list
 * to a DocumentPrinter in one call. LoadDeliveryData is the shared query step: it maps employee
 * code "-1" to orders with no delivery employee, and names its result table "details" or
 * "summary", which are the names the callers read back. When a second print language is enabled,
 * each heading and total is preceded by a label-only line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// Each pair in sales_infos is (HDATE, HNO) and identifies one sale. ordersAmt, paid,
        /// shortage and cashover are printed exactly as passed in; the only figure this method
        /// computes is the count of printed orders.
        /// </summary>
        public void PrintDeliveryDetails(List<KeyValuePair<string, string>> sales_infos, double ordersAmt, double paid, double shortage, double cashover)
        {
            // tmpFormat receives the numeric format for configuration code "110" and is used for
            // every amount on the slip.
            string tmpFormat = ""; ZENMETOR.Util.clsConfig.getformat("110", ref tmpFormat);
            Models.TaxInfo tax = POPsAPI.Helper.Util.GetTaxesInfo();
            int linesCount = 0;
            List<string[]> builder = new List<string[]>();
            POPsAPI.Helper.ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter> receipt = new POPsAPI.Helper.ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(builder);
            PrintLineInTwoLanguages(builder, ZENMETOR.Util.clsConfig.getprintmsg("6054"), 5, 5, POPsAPI.Helper.Alignment.Middle);
            receipt.AddEmptyLine(1);
            receipt.AddLine(1);
            if (POPsAPI.Helper.PrintTranslation.CanPrintInSecondLanguage)
            {
                receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6057"), "");
            }
            // The "hh" field is the 12-hour clock, so 14:05:09 prints as 02:05:09.
            receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6057"), " : " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));
            receipt.AddLine(1);
            // The separator line is added only when WriteTaxIDs reports that it wrote tax rows.
            if (WriteTaxIDs(builder, tax))
            { receipt.AddLine(1); }
            
            // Maps each delivery employee code to its last name, so that each employee found among
            // the requested sales gets one section.
            Dictionary<string, string> eH = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in sales_infos)
            {
                // Single quotes in both values are doubled before they are formatted into the SQL
                // text.
                string strSql = String.Format(" select SD.DEL_EMPCODE,E.LASTNAME  from SALE_DEL SD\r\n                                              INNER JOIN EMPLOYEE E ON SD.DEL_EMPCODE=E.EMPLOYEE_CODE \r\n                                                 where SD.hdate='{0}' and SD.hno='{1}'", (pair.Key ?? "").Replace("'", "''"), (pair.Value ?? "").Replace("'", "''"));
                DataTable dtEmp = new DataTable();
                ZENMETOR.Util.clsDBProcess.DBSelect(strSql, dtEmp, true, true);
                // A sale must match exactly one delivery row to contribute an employee, so a sale
                // with no delivery row or with several adds nobody. A code that is already present
                // is skipped.
                if (dtEmp.Rows.Count == 1 && !eH.ContainsKey(dtEmp.Rows[0][0].ToString()) )
                {
                    eH.Add(dtEmp.Rows[0][0].ToString(),dtEmp.Rows[0][1].ToString());
                }
                // "-1" is added on the first pass, so any non-empty sales_infos also gets an "[No
                // Name]" group for unassigned orders. An empty sales_infos leaves eH empty, and
                // the slip then shows only the header and totals, with a count of 0.
                if (!eH.ContainsKey("-1"))
                { eH.Add("-1", "[No Name]"); }
            }
            foreach (KeyValuePair<string, string> emp in eH)
            {
                DataSet ds = null;
                // Details mode loads every delivery order of this employee across all dates. The
                // filter to the requested sales happens below.
                ds = LoadDeliveryData(emp.Key, false, null);

                if (ds.Tables["details"].Rows.Count > 0)
                {
                    receipt.AddEmptyLine(2);
                    receipt.AddRichString(emp.Value, 3, 3, POPsAPI.Helper.Alignment.Left);
                    receipt.AddEmptyLine(1);
                    // Keeps a row only when its HDATE and HNO string forms exactly equal one of
                    // the requested pairs.
                    DataRow[] rws = (from r in ds.Tables["details"].Rows.Cast<DataRow>()
                                    where sales_infos.Contains(new KeyValuePair<string,string>( r["HDATE"].ToString(),r["HNO"].ToString()))
                                    select r).ToArray();
                    if (rws.Length == 0)
                    {
                        // Removes the four builder rows that the two empty-line calls and the name
                        // call above add for the heading, so an employee with no matching orders
                        // leaves no heading. If those heading calls change, this count must change
                        // with them.
                        builder.RemoveAt(builder.Count-1);
                        builder.RemoveAt(builder.Count-1);
                        builder.RemoveAt(builder.Count-1);
                        builder.RemoveAt(builder.Count - 1);
                    }

                    foreach (DataRow row in rws )
                    {
                        // An order whose TAMT text is exactly "0" is neither printed nor counted.
                        // A value such as "0.00" would still print.
                        if (row[2].ToString() =="0" ) continue;
                        // The order reference is HDATE and HNO joined with no separator.
                        receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6056")+ " : ", row[0].ToString()+row[1].ToString() );
                        receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("1523")+ " : ", ZENMETOR.Util.clsUtil.str2float(row[2].ToString()).ToString(tmpFormat));
                        // This count is the only derived total. It prints under message 6058
                        // below.
                        linesCount++;
                        receipt.AddEmptyLine(1);
                    }
                }

            }

            receipt.AddEmptyLine(2);
            receipt.AddLine(1);
            receipt.AddEmptyLine(2);

            string colorFirefliesRef;
            // The cash-over label is chosen by the printer language instead of coming from the
            // message table.
            if (ZENMETOR.Util.clsConfig.GetPRTLang() == "ARA")
            {
                colorFirefliesRef = "المبالغ الزائدة";
            }
            else
            {
                colorFirefliesRef = "Total Cash Over";
            }
            if (POPsAPI.Helper.PrintTranslation.CanPrintInSecondLanguage)
            {
                receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6058"), "");
            }
            receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6058") + " : ", linesCount.ToString());

           
            if (POPsAPI.Helper.PrintTranslation.CanPrintInSecondLanguage)
            {
                receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("1868"), "");
            }
            receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("1868") + " : ", ordersAmt.ToString(tmpFormat));

            if (POPsAPI.Helper.PrintTranslation.CanPrintInSecondLanguage)
            {
                receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("5536"), "");
            }
            receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("5536") + " : ", paid.ToString(tmpFormat));

            if (POPsAPI.Helper.PrintTranslation.CanPrintInSecondLanguage)
            {
                receipt.AddDoubleAlignmentRichString(colorFirefliesRef, "");
            }
            receipt.AddDoubleAlignmentRichString(colorFirefliesRef + " : ", cashover.ToString(tmpFormat));


            if (POPsAPI.Helper.PrintTranslation.CanPrintInSecondLanguage)
            {
                receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6114"), "");
            }
            receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6114") + " : ", shortage.ToString(tmpFormat));

            

            receipt.AddEmptyLine(2);
            //last line>
            receipt.AddRichString("-", 1, 1, POPsAPI.Helper.Alignment.Left);

            // The printer port comes from the "R00" configuration. All rows are sent in one
            // PrintData call, and the printer is then disposed.
            PrintXP.POSPrinter.DocumentPrinter printer = new PrintXP.POSPrinter.DocumentPrinter($"{ZENMETOR.Util.clsConfig.GetPORT("R00")}", CALDEFEN.clsPOSPrint.PRINTTYPE.PRINTER,"R00");
            printer.PrintData(builder, 1);
            printer.Dispose();
        }

        /// <summary>
        /// Prints, for each employee code, the number and total amount of its delivery orders on
        /// the given date, then the overall count and amount. The date goes to the query as a
        /// parameter compared with hdate.
        /// </summary>
        public void PrintDeliverySummery(string[] employees , string date)
        {
       
           
            string tmpFormat = ""; ZENMETOR.Util.clsConfig.getformat("110", ref tmpFormat);
            int linesCount = 0;
            double ordersAmt = 0;
            double paid = 0;

            List<string[]> builder = new List<string[]>();
            POPsAPI.Helper.ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter> receipt = new POPsAPI.Helper.ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(builder);
            PrintLineInTwoLanguages(builder, ZENMETOR.Util.clsConfig.getprintmsg("6055"), 5, 5, POPsAPI.Helper.Alignment.Middle);
            receipt.AddEmptyLine(1);
            receipt.AddLine(1);
            if (POPsAPI.Helper.PrintTranslation.CanPrintInSecondLanguage)
            {
                receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6057"), "", 1, 1);
            }
            receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6057"), " : " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"), 1, 1);
            receipt.AddLine(1);

            foreach (string empcode in employees)
            {
                // Looks up the last name with quotes doubled. An empty result prints as "[No
                // Name]" in the heading below.
                string emp_name = ZENMETOR.Util.clsDBProcess.DBSelect(string.Concat("select LASTNAME from EMPLOYEE where EMPLOYEE_CODE='", (empcode ?? "").Replace("'", "''"),"'"),true);
                DataSet ds = null;
                ds = LoadDeliveryData(empcode,true,date);

                // An employee with no delivery rows on the date gets no section and adds nothing
                // to the totals.
                if (ds.Tables["summary"].Rows.Count > 0)
                {
                    receipt.AddEmptyLine(2);
                    receipt.AddRichString(emp_name == "" ? "[No Name]" : emp_name, 3, 3, POPsAPI.Helper.Alignment.Left, "");
                    receipt.AddEmptyLine(1);

                    var c =  ds.Tables[0].Rows.Count.ToString();
                    // Sums the TAMT column (index 2) with double.Parse, so an empty or non-numeric
                    // amount throws. For example, orders of 10, 20 and 5.5 give c = "3" and v =
                    // 35.5 rendered with tmpFormat.
                    var v = ds.Tables[0].Rows.Cast<DataRow>().Sum(i=> double.Parse(i[2].ToString())).ToString(tmpFormat) ?? "0";
                    // v is parsed back and formatted again, so the grand total below adds each
                    // employee's value already rounded to tmpFormat.
                    v = ZENMETOR.Util.clsUtil.str2float(v).ToString(tmpFormat);

                    var p = ds.Tables[0].Rows.Cast<DataRow>().Sum(i => double.Parse(i[1].ToString())).ToString(tmpFormat) ?? "0";
                    receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6276")+ " : ", c);
                    receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("5536")+ " : ", v);

                    // The per-employee count and amount are added to the totals printed under
                    // messages 6058 and 1868.
                    linesCount += int.Parse(c);
                    ordersAmt += ZENMETOR.Util.clsUtil.str2float(v);
                    paid += ZENMETOR.Util.clsUtil.str2float(p);

                    receipt.AddEmptyLine(1);
                }

            }


            receipt.AddEmptyLine(2);
            receipt.AddLine(1);
            receipt.AddEmptyLine(2);

            if (POPsAPI.Helper.PrintTranslation.CanPrintInSecondLanguage)
            {
                receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6058"), "");
            }
            receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("6058") + " : ", linesCount.ToString());

            if (POPsAPI.Helper.PrintTranslation.CanPrintInSecondLanguage)
            {
                receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("1868"), "");
            }
            receipt.AddDoubleAlignmentRichString(ZENMETOR.Util.clsConfig.getprintmsg("1868") + " : ", ordersAmt.ToString(tmpFormat));

            

            receipt.AddEmptyLine(2);
            //last line
            receipt.AddRichString("-", 1, 1, POPsAPI.Helper.Alignment.Left);

            PrintXP.POSPrinter.DocumentPrinter printer = new PrintXP.POSPrinter.DocumentPrinter($"{ZENMETOR.Util.clsConfig.GetPORT("R00")}", CALDEFEN.clsPOSPrint.PRINTTYPE.PRINTER, "R00");
            printer.PrintData(builder, 1);
            printer.Dispose();
        }

        /// <summary>
        /// Returns a DataSet whose last table holds HDATE, HNO and TAMT for the employee's delivery
        /// orders. In summary mode the rows are limited to one date and the table is named
        /// "summary"; otherwise the table is named "details".
        /// </summary>
        private DataSet LoadDeliveryData(string pEmployee, bool summery,string date)
        {
            DataSet ds = new DataSet();
            SqlCommand sqlCmd = new SqlCommand();
            sqlCmd.CommandType = CommandType.Text;
            if (summery)
            {
                // Code "-1" selects orders whose DEL_EMPCODE is null or empty instead of one
                // employee.
                if (pEmployee == "-1")
                {
                    sqlCmd.CommandText = @"    select DC.HDATE, DC.HNO, H.TAMT from SALE_DEL DC 
                                                    INNER JOIN SALE_H H ON DC.HDATE = H.HDATE and DC.HNO = H.HNO
                                                    where (DEL_EMPCODE is null or DEL_EMPCODE = '') and DC.hdate = @date";
                }
                else
                {
                    sqlCmd.CommandText = @"    select DC.HDATE, DC.HNO, H.TAMT from SALE_DEL DC 
                                                    INNER JOIN SALE_H H ON DC.HDATE = H.HDATE and DC.HNO = H.HNO
                                                    where DC.DEL_EMPCODE = @employee and DC.hdate = @date";
                    // A null employee code is sent as an empty string.
                    sqlCmd.Parameters.AddWithValue("@employee", pEmployee ?? string.Empty);
                }
                sqlCmd.Parameters.AddWithValue("@date", date ?? string.Empty);

                ZENMETOR.Util.clsDBProcess.DBSelect(sqlCmd, ds, true);
                // Last() throws if DBSelect added no table. The rename lets callers index the
                // table by name.
                ds.Tables.Cast<DataTable>().Last().TableName = "summary";
            }
            else
            {
                // Details mode has no date filter, so the caller must narrow the rows itself.
                if (pEmployee == "-1")
                {
                    sqlCmd.CommandText = String.Format(@"    select DC.HDATE, DC.HNO, H.TAMT from SALE_DEL DC 
                                                    INNER JOIN SALE_H H ON DC.HDATE = H.HDATE and DC.HNO = H.HNO
                                                    where (DEL_EMPCODE is null or DEL_EMPCODE = '')");
                }
                else
                {
                    sqlCmd.CommandText = @"    select DC.HDATE, DC.HNO, H.TAMT from SALE_DEL DC 
                                                    INNER JOIN SALE_H H ON DC.HDATE = H.HDATE and DC.HNO = H.HNO
                                                    where DC.DEL_EMPCODE = @employee ";
                    sqlCmd.Parameters.AddWithValue("@employee", pEmployee ?? string.Empty);
                }

                ZENMETOR.Util.clsDBProcess.DBSelect(sqlCmd, ds, true);
                ds.Tables.Cast<DataTable>().Last().TableName = "details";
            }
            return ds;
        }


    }
}
