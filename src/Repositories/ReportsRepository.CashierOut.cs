/*
 * Reads cashier-closing and sales report data from SQL Server for the POS API. Most methods build
 * a SqlCommand that runs a stored procedure or selects a scalar database function, bind the
 * business date, the hno value, the POS id and the cash box as parameters, and hand the command to
 * clsDBProcess.DBSelect. That call either fills a new DataTable or returns one value, which is
 * then converted to decimal, int or string here. The methods share no state, since each call
 * builds its own command and table, so callers may use them in any order. A few methods join the
 * SQL text from quote-doubled strings, and the last ones reshape or aggregate sales rows into
 * report tables.
 */
using ZENMETOR.Util;
using Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace POPsAPI.Repositories
{
    public partial class ReportsRepository
    {

        /// <summary>
        /// Returns whatever rows dbo.SPC_SALES_AMOUNT_TYPE produces for the begin and end date
        /// strings. The dates are passed through as strings, so their format must be one the
        /// procedure accepts.
        /// </summary>
        public static DataTable REP_SALES_AMOUNT_TYPE(string hdate_from, string hdate_to)
        {
            DataTable hall_dt = new DataTable();

            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_SALES_AMOUNT_TYPE @begdate, @enddate " };
            cmd.Parameters.AddWithValue("@begdate", hdate_from);
            cmd.Parameters.AddWithValue("@enddate", hdate_to);
            clsDBProcess.DBSelect(cmd, hall_dt, true);
            return hall_dt;
        }
        /// <summary>
        /// Detail rows for one cashier session, identified by date, hno, POS id and cash box.
        /// REP_SALES_AMOUNT_TYPE_DETAIL_LOCAL takes the same four arguments and differs only in the
        /// procedure it calls.
        /// </summary>
        public static DataTable REP_SALES_AMOUNT_TYPE_DETAIL(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_SALES_AMOUNT_TYPE_DETAIL @hdate, @hno, @posid, @cashbox " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            clsDBProcess.DBSelect(cmd, dt, true);

            return dt;
        }
        /// <summary>
        /// Same parameter binding as REP_SALES_AMOUNT_TYPE_DETAIL, but it executes
        /// dbo.SPC_SALES_AMOUNT_TYPE_DETAIL_LOCAL instead.
        /// </summary>
        public static DataTable REP_SALES_AMOUNT_TYPE_DETAIL_LOCAL(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_SALES_AMOUNT_TYPE_DETAIL_LOCAL @hdate, @hno, @posid, @cashbox " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            clsDBProcess.DBSelect(cmd, dt, true);

            return dt;
        }
        /// <summary>
        /// Fills a table from dbo.SPC_SUMMARY_OTHER_ACTIVITY for one session. It uses the same
        /// four-argument key as the detail reports above.
        /// </summary>
        public static DataTable REP_SUMMARY_OTHER_ACTIVITY(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_SUMMARY_OTHER_ACTIVITY @hdate, @Hno, @posid, @cashbox " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            clsDBProcess.DBSelect(cmd, dt, true);
            return dt;
        }
        /// <summary>
        /// Takes no POS id, unlike most session methods here, so the function is keyed only by
        /// date, hno and cash box.
        /// </summary>
        public static decimal F_BEGINNING_BALANCE(string hdate_from, string hno, string cashbox)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "SELECT dbo.F_BEGINNING_BALANCE(@hdate, @hno, @cashbox) " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            // Convert.ToDecimal parses the scalar text with the current culture. A value it cannot
            // parse throws FormatException rather than returning zero.
            return Convert.ToDecimal(clsDBProcess.DBSelect(cmd));
        }

        /// <summary>
        /// Returns the rows of dbo.SPC_CASHOUTITEMLIST for one session, filled the same way as the
        /// other detail tables.
        /// </summary>
        public static DataTable REP_CASHOUTITEMLIST(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_CASHOUTITEMLIST @hdate, @hno, @posid, @cashbox " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            clsDBProcess.DBSelect(cmd, dt, true);
            return dt;
        }
        /// <summary>
        /// Passes hdate_from, HNo, pos_id and cashbox positionally to
        /// dbo.SPC_ESTIMATED_BALANCE_DETAIL and returns the filled table.
        /// </summary>
        public static DataTable REP_ESTIMATED_BALANCE_DETAIL(string hdate_from, string HNo,
         int pos_id, string cashbox)
        {

            DataTable results;
            results = new DataTable();
            /// <summary>
            /// Shows the Closing payments and cash out payments using Estimated Cash !
            /// </summary>
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_ESTIMATED_BALANCE_DETAIL @HDATE,@Hno, @POSID, @cashbox " };
            cmd.Parameters.AddWithValue("@HDATE", hdate_from);
            cmd.Parameters.AddWithValue("@Hno", HNo);
            cmd.Parameters.AddWithValue("@POSID", pos_id);
            cmd.Parameters.AddWithValue("@CASHBOX", cashbox);
            clsDBProcess.DBSelect(cmd, results, true);

            return results;
        }

		#region [ Sale уувсан тооцоо ]
        /// <summary>
        /// Reads the single value of dbo.F_CASH_TOTAL for a session and converts it to decimal.
        /// F_CASH_TOTAL_LOCAL has the identical shape against the _LOCAL function.
        /// </summary>
        public static decimal F_CASH_TOTAL(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "SELECT dbo.F_CASH_TOTAL(@hdate, @hno, @posid, @cashbox) " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            return Convert.ToDecimal(clsDBProcess.DBSelect(cmd));
        }
        /// <summary>
        /// Twin of F_CASH_TOTAL that selects dbo.F_CASH_TOTAL_LOCAL with the same four parameters.
        /// </summary>
        public static decimal F_CASH_TOTAL_LOCAL(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "SELECT dbo.F_CASH_TOTAL_LOCAL(@hdate, @hno, @posid, @cashbox) " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            return Convert.ToDecimal(clsDBProcess.DBSelect(cmd));
        }
        /// <summary>
        /// Named after the procedure it runs, dbo.SPC_CASH_PAYMENT. It returns that procedure's
        /// rows for one session.
        /// </summary>
        public static DataTable SPC_CASH_PAYMENT(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable hall_dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_CASH_PAYMENT @hdate, @hno, @posid, @cashbox " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            clsDBProcess.DBSelect(cmd, hall_dt, true);
            return hall_dt;
        }
        /// <summary>
        /// Returns the rows of dbo.SPC_CASHIER_INOUT_AMOUNT for one session. It has the same
        /// parameter set as SPC_CASH_PAYMENT.
        /// </summary>
        public static DataTable SPC_CASHIER_INOUT_AMOUNT(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable hall_dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_CASHIER_INOUT_AMOUNT @hdate, @hno, @posid, @cashbox " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            clsDBProcess.DBSelect(cmd, hall_dt, true);
            return hall_dt;
        }
        /// <summary>
        /// Turns each row of dbo.ForeignCashierOutDetails into a ForeignCashOut with a nested
        /// Currencies value, keeping the row order. An empty result gives an empty list, and the
        /// returned object is a List typed as IEnumerable.
        /// </summary>
        public static IEnumerable<ForeignCashOut> CashierOutForeignCurrencies(string hdate_from, string hno, string cashbox)
        {
            List<Models.ForeignCashOut> cashOutList = new List<Models.ForeignCashOut>();
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.ForeignCashierOutDetails @hdate, @hno, @cashbox " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            DataTable hall_dt = new DataTable();
            // The table must contain the columns CashierOut, Currency, NAME, ConvRate and
            // CashInRegister. The DataRow indexer throws ArgumentException for any missing column
            // name.
            clsDBProcess.DBSelect(cmd, hall_dt, true);
            foreach (DataRow row in hall_dt.Rows)
            {
                ForeignCashOut cashOut = new ForeignCashOut();
                // A DBNull cell becomes an empty string through ToString before clsUtil.str2float
                // parses it. What str2float returns for such input decides the amount stored.
                cashOut.CashOut = clsUtil.str2float(row["CashierOut"]?.ToString());
                cashOut.currency = new Currencies
                {
                    Code = row["Currency"]?.ToString(),
                    Name = row["NAME"]?.ToString(),
                    ConvRate = clsUtil.str2float(row["ConvRate"]?.ToString()),
                };
                cashOut.TotalCashInRegister = clsUtil.str2float(row["CashInRegister"]?.ToString());
                cashOutList.Add(cashOut);
            }
            return cashOutList;
        }
		#endregion

		#region [ дүүруулалт, төлөлт тооцоо ]
        /// <summary>
        /// Selects dbo.F_HOUSE_CASHIN for the session and converts the scalar to decimal.
        /// F_HOUSEPAY below follows the same steps with a different function.
        /// </summary>
        public static decimal F_HOUSE_CASHIN(string hdate_from, string hno, int pos_id, string cashbox)
        {
            SqlCommand cmd = new SqlCommand() { CommandText = "Select dbo.F_HOUSE_CASHIN(@hdate, @hno, @posid, @cashbox)" };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            return Convert.ToDecimal(clsDBProcess.DBSelect(cmd));
        }

        /// <summary>
        /// Same scalar-to-decimal path as F_HOUSE_CASHIN, applied to dbo.F_HOUSEPAY.
        /// </summary>
        public static decimal F_HOUSEPAY(string hdate_from, string hno, int pos_id, string cashbox)
        {
            SqlCommand cmd = new SqlCommand() { CommandText = "Select dbo.F_HOUSEPAY(@hdate, @hno, @posid, @cashbox)" };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            return Convert.ToDecimal(clsDBProcess.DBSelect(cmd));
        }
		#endregion

		#region [ Бэлэгний карт тооцоо ]
        /// <summary>
        /// Returns the rows of dbo.SPC_GIFTCARD for one session, keyed by date, hno, POS id and
        /// cash box.
        /// </summary>
        public static DataTable SPC_GIFTCARD(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable hall_dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_GIFTCARD @hdate, @hno, @posid, @cashbox " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            clsDBProcess.DBSelect(cmd, hall_dt, true);
            return hall_dt;
        }
		#endregion

        #region [ Ашиглагддаагүй ]
        /// <summary>
        /// Returns the function result exactly as DBSelect hands it back, as a string with no
        /// numeric conversion, unlike F_HOUSE_CASHIN.
        /// </summary>
        public static string F_CASHIERBANK_CASHIERIN(string hdate_from, string hno, string cashbox)
        {
            SqlCommand cmd = new SqlCommand() { CommandText = "Select dbo.F_CASHIERBANK_CASHIERIN(@hdate, @hno, @cashbox)" };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            return (clsDBProcess.DBSelect(cmd));
        }

        /// <summary>
        /// Mirror of F_CASHIERBANK_CASHIERIN that selects dbo.F_CASHIERBANK_CASHIEROUT instead.
        /// </summary>
        public static string F_CASHIERBANK_CASHIEROUT(string hdate_from, string hno, string cashbox)
        {
            SqlCommand cmd = new SqlCommand() { CommandText = "Select dbo.F_CASHIERBANK_CASHIEROUT(@hdate, @hno, @cashbox)" };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            return (clsDBProcess.DBSelect(cmd));
        }
        /// <summary>
        /// The count comes back as text from DBSelect and is turned into an int by
        /// clsUtil.str2int32, not by Convert, so its handling of empty or non-numeric text applies.
        /// </summary>
        public static int ComplimentaryCount(string hdate_from, string hno, int posid, string cashbox)
        {
            SqlCommand cmd = new SqlCommand() { CommandText = "Select dbo.F_GetComplimentaryCount(@hdate, @hno, @POSID, @cashbox)" };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@POSID", posid);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            return clsUtil.str2int32(clsDBProcess.DBSelect(cmd));
        }
        #endregion

        /// <summary>
        /// Passes false as the last DBSelect argument, where every other table-filling call in this
        /// class passes true.
        /// </summary>
        public static DataTable SPC_CASHIER_BANK_INFO(string begdate, string enddate)
        {
            DataTable hall_dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_CASHIER_BANK_INFO @begdate, @enddate " };
            cmd.Parameters.AddWithValue("@begdate", begdate);
            cmd.Parameters.AddWithValue("@enddate", enddate);
            clsDBProcess.DBSelect(cmd, hall_dt, false);
            return hall_dt;
        }
        /// <summary>
        /// Returns the rows of dbo.SPC_PARTIALPAY for one session, with the same four bound
        /// parameters as the other session reports.
        /// </summary>
        public static DataTable SPC_PARTIALPAY(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable hall_dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_PARTIALPAY @hdate, @hno, @posid, @cashbox " };
            cmd.Parameters.AddWithValue("@hdate", hdate_from);
            cmd.Parameters.AddWithValue("@hno", hno);
            cmd.Parameters.AddWithValue("@posid", pos_id);
            cmd.Parameters.AddWithValue("@cashbox", cashbox);
            clsDBProcess.DBSelect(cmd, hall_dt, true);
            return hall_dt;
        }

        #region [ Cash Register Closing ]
        /// <summary>
        /// HDATE+HNO is compared with one argument, so the caller must pass the date and number
        /// already joined with no separator. Both inputs have each single quote doubled before they
        /// are placed inside the quoted literals, and a null input becomes an empty literal because
        /// concatenating null adds nothing.
        /// </summary>
        public static DataTable F_CASHIER_INOUT_DATETIME(string hdatehno, string cashbox)
        {
            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(" SELECT CASHIERIN, CASHIEROUT FROM CASHIER_BANK WHERE HDATE+HNO = '" + hdatehno?.Replace("'", "''") + "' AND CASHBOX = '" + cashbox?.Replace("'", "''") + "'", dt, true, true);
            return dt;
        }
        /// <summary>
        /// Reads the employee name for the CASHIER_BANK row that matches date, hno and cash box,
        /// using the database function dbo.F_GETEMPNAME on EMPLOYEE_CODE.
        /// </summary>
        public static string F_EMPLOYEENAME(string hdate, string hno, string cashbox)
        {
            string sql = " SELECT dbo.F_GETEMPNAME(EMPLOYEE_CODE) FROM CASHIER_BANK ";
            sql += "WHERE HDATE = '" + hdate?.Replace("'", "''") + "' AND HNO = '" + hno?.Replace("'", "''") + "' AND CASHBOX = '" + cashbox?.Replace("'", "''") + "'";
            return (clsDBProcess.DBSelect(sql, true));
        }
        /// <summary>
        /// Joins BAS_D to CASHIER_BANK where BASH_CODE followed by BASD_CODE as text equals
        /// CASHBOX. It keeps only rows with CASHIER_TYPE 'S' and returns the name that
        /// dbo.F_GETEMPNAME gives for FILED2.
        /// </summary>
        public static string GetDeliveryPersonByStaffBank(string hdate, string hno, string cashbox)
        {
            StringBuilder str_Build = new StringBuilder();
            str_Build.AppendLine("SELECT dbo.F_GETEMPNAME(B.FILED2) FROM CASHIER_BANK C");
            str_Build.AppendLine("INNER JOIN BAS_D B ON B.BASH_CODE+CONVERT(varchar,B.BASD_CODE)=C.CASHBOX");
            str_Build.AppendLine("WHERE HDATE = '" + hdate?.Replace("'", "''") + "' AND HNO = '" + hno?.Replace("'", "''") + "' AND CASHBOX = '" + cashbox?.Replace("'", "''") + "' AND CASHIER_TYPE='S'");
            return (clsDBProcess.DBSelect(str_Build.ToString(), true));
        }
        /// <summary>
        /// Uses the same key rule for cash boxes as the join above. For example, BASH_CODE 'X' with
        /// BASD_CODE 5 matches cashbox 'X5'.
        /// </summary>
        public static string F_CASHTRAYNAME(string cashbox)
        {
            return (clsDBProcess.DBSelect(" select Name from BAS_D where bash_code+CAST(BASD_CODE AS VARCHAR) = '" + cashbox?.Replace("'", "''") + "'", true));
        }
        /// <summary>
        /// pos_id is a string here, while the session methods take an int, so AddWithValue binds it
        /// as text.
        /// </summary>
        public static DataTable SPC_CURRENT_CASHIEROUT(string pos_id)
        {
            DataTable hall_dt = new DataTable();
            SqlCommand cmd = new SqlCommand() { CommandText = "exec dbo.SPC_CURRENT_CASHIEROUT @pos_id" };
            cmd.Parameters.AddWithValue("@pos_id", pos_id);
            clsDBProcess.DBSelect(cmd, hall_dt, true);
            return hall_dt;
        }
        #endregion
        /// <summary>
        /// Reshapes the first row returned by Rep_Sales_Total into a two-column table of label and
        /// formatted text, one row per figure. An empty result throws at dt.Rows[0], and valFormat
        /// is the format string that clsConfig.getformat fills for key "101".
        /// </summary>
        public static DataTable REP_TotalSales(string from, string to)
        {
            string valFormat = "";
            clsConfig.getformat("101", ref valFormat);
            DataTable dt0 = new DataTable();
            DataTable dt = Rep_Sales_Total(from, to);
            dt0.Columns.AddRange(new DataColumn[] { new DataColumn("Category Name"), new DataColumn("Amount") });

            // Each column is read as text and parsed with clsUtil.str2float. The tax figure is
            // TAX1+TAX2+TAX3, so for example 1.5, 0.25 and 0 give 1.75.
            double totamt = clsUtil.str2float(dt.Rows[0]["TOTAMT"].ToString()),
                saledc_amt = clsUtil.str2float(dt.Rows[0]["saledc_amt"].ToString()),
                subtot = clsUtil.str2float(dt.Rows[0]["SUBTOT"].ToString()),
                dc_amt = clsUtil.str2float(dt.Rows[0]["DC_AMT"].ToString()),
                nCount = clsUtil.str2float(dt.Rows[0]["CNT"].ToString()),
                nSurCharge = clsUtil.str2float(dt.Rows[0]["SURCHARGE"].ToString()),
                nDeliveryCharge = clsUtil.str2float(dt.Rows[0]["DEL_CHARGE"].ToString()),
                nTax = clsUtil.str2float(dt.Rows[0]["TAX1"].ToString()) + clsUtil.str2float(dt.Rows[0]["TAX2"].ToString()) +
                clsUtil.str2float(dt.Rows[0]["TAX3"].ToString());
            // The count passes through double.ToString and int.Parse. A whole value such as 12
            // prints "12", while a fractional value would make int.Parse throw FormatException.
            dt0.Rows.Add(new object[] { "Number of Sales", int.Parse(nCount.ToString()).ToString() });
            // The "Sub Total" row shows the TOTAMT column, and the "Total Amount" row further down
            // shows SUBTOT.
            dt0.Rows.Add(new object[] { "Sub Total", totamt.ToString(valFormat) });
            dt0.Rows.Add(new object[] { "Item Discount", saledc_amt.ToString(valFormat) });
            dt0.Rows.Add(new object[] { "Tax", nTax.ToString(valFormat) });
            dt0.Rows.Add(new object[] { "Surcharge", nSurCharge.ToString(valFormat) });
            dt0.Rows.Add(new object[] { "Delivery Charge", nDeliveryCharge.ToString(valFormat) });
            // A zero discount is shown as the fixed text "0.00" regardless of valFormat. Any other
            // value gets a leading minus, so 5 with a format of "N2" would print "-5.00".
            dt0.Rows.Add(new object[] { "Discount", dc_amt == 0 ? "0.00" : "-" + dc_amt.ToString(valFormat) });
            dt0.Rows.Add(new object[] { "Total Amount", subtot.ToString(valFormat) });
            return dt0;
        }
        public static DataTable REP_SALESPERDAY(string from, string to)
        {
            DataTable dt = new DataTable();
            StringBuilder sqlSb = new StringBuilder();
            sqlSb.AppendLine(" SELECT CONVERT(DATETIME, A.HDATE) HDATE, SUM(PERSON) PERSON");
            sqlSb.AppendLine("        , SUM(AMT) AMT, SUM(DC_AMT) DC_AMT	");
            sqlSb.AppendLine("        , SUM(SUB) SUB, SUM(TAX) TAX, SUM(TIP_AMT) TIP_AMT, SUM(SURCHARGE) SURCHARGE");
            sqlSb.AppendLine(" 	    , SUM(DEL_CHARGE) DEL_CHARGE, SUM(TAMT) TAMT, SUM(CASHAMT) CASHAMT");
            sqlSb.AppendLine(" 	    , SUM(CARDAMT) CARDAMT, SUM(CHECKAMT) CHECKAMT, SUM(GIFTAMT) GIFTAMT");
            sqlSb.AppendLine(" 	    , SUM(HOUSEACCOUNTAMT) HOUSEACCOUNTAMT, SUM(POINTAMT) POINTAMT, '' ETC");
            // Rounding happens per sale before the SUM. With @round 2, two discounts of 0.005 each
            // round to 0.01 each and sum to 0.02, whereas rounding their sum would give 0.01. AMT,
            // TIP_AMT, DEL_CHARGE and PERSON are summed without rounding.
            sqlSb.AppendLine(" FROM  (SELECT HDATE, HNO, PERSON, AMT, ROUND(DC_AMT, @round) AS DC_AMT, ROUND(AMT-DC_AMT, @round) AS SUB,  ");
            sqlSb.AppendLine(" 	          ROUND(TAX1+TAX2+TAX3+DEL_CHARGE_TAX+SURCHARGE_TAX, @round) AS TAX,				");
            sqlSb.AppendLine("               TIP_AMT, ROUND(SURCHARGE, @round) AS SURCHARGE, DEL_CHARGE, ROUND(TAMT, @round) AS TAMT      ");
            sqlSb.AppendLine("          FROM SALE_H																	");
            sqlSb.AppendLine("         WHERE HDATE BETWEEN @datefrom AND @dateto) A,							");
            // The payment columns CASHAMT, CARDAMT, CHECKAMT, GIFTAMT, HOUSEACCOUNTAMT and
            // POINTAMT are not selected in A, so they come from this view. A sale with no matching
            // view row is dropped by the inner join.
            sqlSb.AppendLine("       (SELECT * FROM VIEW_SALE_ACSUM) B								");
            sqlSb.AppendLine(" WHERE A.HDATE = B.HDATE													");
            sqlSb.AppendLine(" AND A.HNO = B.HNO															");
            sqlSb.AppendLine(" GROUP BY A.HDATE															");

            SqlCommand cmd = new SqlCommand();
            // The value given to AddWithValue is replaced at once by the assignment to Value, so
            // the parameters end up carrying the from and to strings.
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = from;
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = to;
            // The number of decimal places comes from clsConfig.codevals("FM101", 3), converted
            // with Convert.ToInt32, and is used by every ROUND in the query.
            cmd.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            cmd.CommandText = sqlSb.ToString();
            clsDBProcess.DBSelect(cmd, dt, true);
            return dt;
        }
        /// <summary>
        /// Runs the same query text and parameters as REP_SALESPERDAY, so both return identical
        /// per-date tables for the same range.
        /// </summary>
        public static DataTable REP_SalesReportfortheday(string from, string to)
        {
            DataTable dt = new DataTable();
            StringBuilder sqlSb = new StringBuilder();
            sqlSb.AppendLine(" SELECT CONVERT(DATETIME, A.HDATE) HDATE, SUM(PERSON) PERSON");
            sqlSb.AppendLine("        , SUM(AMT) AMT, SUM(DC_AMT) DC_AMT	");
            sqlSb.AppendLine("        , SUM(SUB) SUB, SUM(TAX) TAX, SUM(TIP_AMT) TIP_AMT, SUM(SURCHARGE) SURCHARGE");
            sqlSb.AppendLine(" 	    , SUM(DEL_CHARGE) DEL_CHARGE, SUM(TAMT) TAMT, SUM(CASHAMT) CASHAMT");
            sqlSb.AppendLine(" 	    , SUM(CARDAMT) CARDAMT, SUM(CHECKAMT) CHECKAMT, SUM(GIFTAMT) GIFTAMT");
            sqlSb.AppendLine(" 	    , SUM(HOUSEACCOUNTAMT) HOUSEACCOUNTAMT, SUM(POINTAMT) POINTAMT, '' ETC");
            sqlSb.AppendLine(" FROM  (SELECT HDATE, HNO, PERSON, AMT, ROUND(DC_AMT, @round) AS DC_AMT, ROUND(AMT-DC_AMT, @round) AS SUB,  ");
            sqlSb.AppendLine(" 	          ROUND(TAX1+TAX2+TAX3+DEL_CHARGE_TAX+SURCHARGE_TAX, @round) AS TAX,				");
            sqlSb.AppendLine("               TIP_AMT, ROUND(SURCHARGE, @round) AS SURCHARGE, DEL_CHARGE, ROUND(TAMT, @round) AS TAMT      ");
            sqlSb.AppendLine("          FROM SALE_H																	");
            sqlSb.AppendLine("         WHERE HDATE BETWEEN @datefrom AND @dateto) A,							");
            sqlSb.AppendLine("       (SELECT * FROM VIEW_SALE_ACSUM) B								");
            sqlSb.AppendLine(" WHERE A.HDATE = B.HDATE													");
            sqlSb.AppendLine(" AND A.HNO = B.HNO															");
            sqlSb.AppendLine(" GROUP BY A.HDATE															");

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = from;
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = to;
            // Binds @round from the same config lookup as REP_SALESPERDAY, so both reports round
            // alike.
            cmd.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            cmd.CommandText = sqlSb.ToString();
            clsDBProcess.DBSelect(cmd, dt, true);
            return dt;
        }
        /// <summary>
        /// Lists VIEW_SALE_AC rows with PAY_TYPE 'PY101' in the date range. Each row gives the sale
        /// date as DATETIME, the card company, approval number, IDSTR, amount, registration date
        /// and a blank NOTE column.
        /// </summary>
        public static DataTable REP_SalesReportByCardType(string from, string to)
        { 
            DataTable dt = new DataTable();
            string appTypes = string.Empty;

            StringBuilder sqlSb = new StringBuilder();
            sqlSb.AppendLine("SELECT CONVERT(DATETIME, HDATE) AS HDATE, CARDCOMPANY_NAME ");
            sqlSb.AppendLine("        , APPNO, IDSTR ");
            sqlSb.AppendLine("		, TAPPAMT AS AMT");
            sqlSb.AppendLine("		 ,REG_DATE AS APPDATE");
            sqlSb.AppendLine("		, '' NOTE ");
            sqlSb.AppendLine("FROM VIEW_SALE_AC");
            sqlSb.AppendLine("WHERE PAY_TYPE = 'PY101' ");
            sqlSb.AppendLine(" AND HDATE BETWEEN @datefrom AND @dateto ");
            // The APPTYPE filter is added only when appTypes holds text. That text is inserted as
            // written between the parentheses of IN.
            if (!string.IsNullOrEmpty(appTypes))
            {
                sqlSb.AppendLine(string.Format(" AND APPTYPE IN ({0}) ", appTypes));
            }
            // SQL Server accepts the APPDATE alias here because ORDER BY is evaluated after the
            // select list. Rows are grouped by card company and then ordered by time within each
            // company.
            sqlSb.AppendLine("ORDER BY CARDCOMPANY_NAME ASC, APPDATE ASC, APPNO, IDSTR ASC");

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = from;
            cmd.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = to;
            cmd.CommandText = sqlSb.ToString();
            clsDBProcess.DBSelect(cmd, dt, true);
            return dt;
        }
    }
}
