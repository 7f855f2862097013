/*
 * Builds and runs the SQL behind several reports. The reports cover cancelled, voided and refunded
 * order lines, applied discounts, cashier-session payment totals, and opening and closing
 * cash-unit counts. Every method builds a query or a stored-procedure call, fills a DataTable or a
 * scalar through clsDBProcess.DBSelect, and returns it without further state. The date-range
 * reports pass their inputs through ReportDateTime, and add a minute-level time filter only when
 * both strings are longer than 10 characters. The cashier-session methods share the key
 * hdate_from, hno and cashbox, and some of them also take pos_id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using ZENMETOR.Util;
using Models.Enum;
using Models;

namespace POPsAPI.Repositories
{
    public partial class ReportsRepository
    {
		/// <summary>
		/// Returns one table that can combine two sources: ORDER_CANCEL lines (GUBUN '0') and
		/// negative-quantity SALE_D lines (GUBUN '1', '2' for SALETYPE 'V', '3' for 'R'). Because
		/// ShowAll defaults to true, a caller must pass ShowAll false for the other flags to narrow
		/// anything.
		/// </summary>
		public static DataTable REP_CancelledOrderHistory(string from, string to, string InvNo = null, bool ShowAll = true, bool ShowCancelled = false, bool ShowVoid = false, bool ShowRefund = false)
		{
			StringBuilder sb = new StringBuilder();
			// The ORDER_CANCEL half is emitted only for ShowAll or ShowCancelled and ends in UNION
			// ALL, so the SALE_H query appended below becomes its second half. Both SELECTs must
			// keep the same column count and order.
			if (ShowAll || ShowCancelled)
			{
				sb.AppendLine(@"SELECT OC.CANCEL_DATE ");
				sb.AppendLine(@", OC.SALEDATE + '-' + OC.CHECK_NO AS CHECK_NUMBER ");
				// When TAB_CODE is '1000', BUSI_TYPE 'R' or 'C' gets a configured message instead
				// of a table name. Any other BUSI_TYPE with '1000' yields NULL, because the CASE
				// has no ELSE.
				sb.AppendLine(@", PS.NAME AS POS_NAME, CASE WHEN OC.TAB_CODE!='1000' THEN dbo.F_GETTABLENAME(OC.TAB_CODE) WHEN OC.TAB_CODE='1000' AND (OC.BUSI_TYPE='T' OR OC.BUSI_TYPE='E') THEN dbo.F_GETTABLENAME(OC.TAB_CODE)");
				sb.AppendLine(string.Format("WHEN OC.TAB_CODE='1000' AND OC.BUSI_TYPE='R' THEN N'{0}' WHEN OC.TAB_CODE='1000' AND OC.BUSI_TYPE='C' THEN N'{1}' END AS TABLENAME, I.NAME1, OC.QTY ", clsConfig.getmsg("1137"), clsConfig.getmsg("1136")));
				// SPRICE is multiplied by QTY to give a line total. GUBUN '0' tags rows coming
				// from ORDER_CANCEL.
				sb.AppendLine(@", OC.PRICE, OC.QTY * OC.SPRICE AS SPRICE, '0' AS GUBUN  ");
				sb.AppendLine(@", dbo.F_GETEMPNAME(OC.CANCEL_EMP) AS EMPNAME, R.NOTE, OC.CANCEL_DATE ");
				sb.AppendLine(@"FROM ORDER_CANCEL OC  ");
				sb.AppendLine(@"INNER JOIN ITEM I ");
				sb.AppendLine(@"ON OC.ITEM_CODE = I.ITEM_CODE ");
				// This is an INNER JOIN on the concatenated TAB_CODE+SALEDATE+CHECK_NO, so a
				// cancel row with no REASON_H record is dropped. The SALE_H half uses LEFT JOIN
				// and keeps such rows.
				sb.AppendLine(@"INNER JOIN REASON_H R ON OC.TAB_CODE+OC.SALEDATE+OC.CHECK_NO = R.HDATE_LINK ");
				sb.AppendLine(@"INNER JOIN POS PS ON OC.POS_ID = PS.POS_ID");
				// CONVERT style 112 renders CANCEL_DATE as yyyyMMdd, the same text form bound to
				// @datefrom and @dateto below.
				sb.AppendLine(@"WHERE CONVERT(char(8), OC.CANCEL_DATE, 112) BETWEEN @datefrom ");
				sb.AppendLine(@"AND @dateto ");
				// The time-of-day range is added only if both strings exceed 10 characters. If
				// only one does, the day range alone applies.
				if (from.Length > 10 && to.Length > 10)
				{
					sb.AppendLine("AND OC.CANCEL_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(from).ToString("yyyy-MM-dd HH:mm") +
						"') AND CONVERT(DATETIME,'" + ReportDateTime(to).ToString("yyyy-MM-dd HH:mm") + "')");
				}
				if (!string.IsNullOrEmpty(InvNo))
				{
					// Matches CHECK_NO by prefix, so "12" also matches "123".
					sb.AppendLine(@"AND OC.CHECK_NO LIKE @invno + '%'");
				}
				sb.AppendLine(@"UNION ALL ");
			}

			sb.AppendLine(@"SELECT SD.REG_DATE");
			// Splits CHECK_LINK into its first 8 and next 5 characters joined by '-', giving the
			// same shape as the first half's CHECK_NUMBER.
			sb.AppendLine(@", SUBSTRING(CHECK_LINK, 1, 8) + '-' + SUBSTRING(CHECK_LINK, 9, 5) AS CHECK_NUMBER");
			sb.AppendLine(@",P.NAME AS POS_NAME, CASE WHEN SH.TAB_CODE!='1000' THEN dbo.F_GETTABLENAME(SH.TAB_CODE) WHEN SH.TAB_CODE='1000' AND (SH.BUSI_TYPE='T' OR SH.BUSI_TYPE='E') THEN dbo.F_GETTABLENAME(SH.TAB_CODE)");
			// Only rows with SD.QTY < 0 are selected, so negating shows positive figures. For
			// example, QTY -2 and SPRICE 3.5 become QTY 2 and SPRICE 7.
			sb.AppendLine(string.Format("WHEN SH.TAB_CODE='1000' AND SH.BUSI_TYPE='R' THEN N'{0}' WHEN SH.TAB_CODE='1000' AND SH.BUSI_TYPE='C' THEN N'{1}' END AS TABLENAME, I.NAME1, SD.QTY * (-1) AS QTY ", clsConfig.getmsg("1137"), clsConfig.getmsg("1136")));
			sb.AppendLine(@", SD.PRICE, SD.QTY * SD.SPRICE * (-1) AS SPRICE ");
			sb.AppendLine(@", CASE WHEN SH.SALETYPE = 'V' THEN '2' WHEN SH.SALETYPE = 'R' THEN '3' ELSE '1' END AS GUBUN ");
			sb.AppendLine(@", dbo.F_GETEMPNAME(SD.REG_EMPCODE) AS EMPNAME, RH.NOTE, OCC.CANCEL_DATE ");
			sb.AppendLine(@"FROM SALE_H SH  ");
			sb.AppendLine(@"INNER JOIN SALE_D SD  ");
			sb.AppendLine(@"ON SH.HDATE = SD.HDATE AND SH.HNO = SD.HNO ");
			sb.AppendLine(@"LEFT JOIN ITEM I ");
			sb.AppendLine(@"ON SD.ITEM_CODE = I.ITEM_CODE ");
			sb.AppendLine(@"LEFT JOIN REASON_H RH ON SH.HDATE+SH.HNO = RH.HDATE_LINK ");
			sb.AppendLine(@"LEFT JOIN POS P ON SD.POS_ID = P.POS_ID");
			// OCC keeps only the latest CANCEL_DATE per link, so each sale line joins at most one
			// cancel row and the row count is not multiplied.
			sb.AppendLine(@"LEFT JOIN (SELECT TAB_CODE+SALEDATE+CHECK_NO AS CANCEL_LINK, MAX(CANCEL_DATE) AS CANCEL_DATE FROM ORDER_CANCEL GROUP BY TAB_CODE+SALEDATE+CHECK_NO) OCC ON OCC.CANCEL_LINK = SH.CHECK_LINK");
			// SH.HDATE is compared directly with the yyyyMMdd strings, without the CONVERT used in
			// the first half.
			sb.AppendLine(@"WHERE SH.HDATE BETWEEN @datefrom");
			sb.AppendLine(@"AND @dateto");
			sb.AppendLine(@"AND SD.QTY < 0 ");
			if (!string.IsNullOrEmpty(InvNo))
			{
				// Applies the invoice prefix match to the 5-character part of CHECK_LINK.
				sb.AppendLine(@"AND SUBSTRING(CHECK_LINK, 9, 5) LIKE @invno + '%'");
			}
			if (from.Length > 10 && to.Length > 10)
			{
				sb.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(from).ToString("yyyy-MM-dd HH:mm") +
					"') AND CONVERT(DATETIME,'" + ReportDateTime(to).ToString("yyyy-MM-dd HH:mm") + "')");
			}
			// Only the first true flag applies. ShowAll keeps PERSON > 0 or sale types V and R,
			// ShowCancelled keeps PERSON > 0, and ShowVoid or ShowRefund require PERSON < 0 with
			// that sale type. With every flag false, only QTY < 0 filters. ORDER BY is added only
			// in the two branches that also include the ORDER_CANCEL half.
			if (ShowAll)
			{
				sb.AppendLine(@"AND (SH.PERSON > 0 OR SH.SALETYPE = 'V' OR SH.SALETYPE = 'R') ");
				sb.AppendLine(@"ORDER BY OC.CANCEL_DATE ");
			}
			else if (ShowCancelled)
			{
				sb.AppendLine(@"AND SH.PERSON > 0 ");
				sb.AppendLine(@"ORDER BY OC.CANCEL_DATE ");
			}
			else if (ShowVoid)
			{
				sb.AppendLine(@"AND SH.PERSON < 0 AND SH.SALETYPE = 'V' ");
			}
			else if (ShowRefund)
			{
				sb.AppendLine(@"AND SH.PERSON < 0 AND SH.SALETYPE = 'R' ");
			}

			SqlCommand sqlCommand = new SqlCommand();
			// AddWithValue first receives the SqlDbType as its value, and the assignment to .Value
			// then replaces it with the yyyyMMdd string.
			sqlCommand.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(from).ToString("yyyyMMdd");
			sqlCommand.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(to).ToString("yyyyMMdd");
			if (!string.IsNullOrEmpty(InvNo))
			{
				// Bound under the same IsNullOrEmpty test that appended the @invno clauses, so the
				// parameter exists exactly when the query refers to it.
				sqlCommand.Parameters.AddWithValue("@invno", InvNo);
			}
			sqlCommand.CommandText = sb.ToString();
			DataTable tbl = new DataTable();
            clsDBProcess.DBSelect(sqlCommand, tbl, true);

			return tbl;
		}

		/// <summary>
		/// Builds a display table of fixed columns. The last column, "userdata", holds the source
		/// SALE_DC row, so a consumer can reach every original field.
		/// </summary>
		public static DataTable REP_DiscountReport(string frm, string toData)
		{
			DataTable results = new DataTable();
			results.Columns.AddRange(new DataColumn[] {
				new DataColumn("Date"),
				new DataColumn("Check Number"),
				new DataColumn("POS"),
				new DataColumn("Employee"),
				new DataColumn("Discount Type"),
				new DataColumn("Price"),
				new DataColumn("userdata", typeof(DataRow)),
			});

            DataTable dt = new DataTable();
            StringBuilder sql = new StringBuilder();

			sql.AppendLine("SELECT DC.*,H.SERVER_EMPCODE FROM SALE_DC DC");
			sql.AppendLine("INNER JOIN SALE_H H ON H.HDATE=DC.HDATE AND H.HNO=DC.HNO");
			// The date bounds are written into the text as yyyyMMdd literals rather than bound as
			// parameters.
			sql.AppendLine($"WHERE DC.HDATE between '{ReportDateTime(frm).ToString("yyyyMMdd")}' and '{ReportDateTime(toData).ToString("yyyyMMdd")}' ");

			if (frm.Length > 10 && toData.Length > 10)
			{
				sql.AppendLine("AND H.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(frm).ToString("yyyy-MM-dd HH:mm") +
					"') AND CONVERT(DATETIME,'" + ReportDateTime(toData).ToString("yyyy-MM-dd HH:mm") + "')");
			}
			clsDBProcess.DBSelect(sql.ToString(), dt, true, true);

			// Each discount row triggers three further queries. The POS name is looked up from
			// clsUtil.getposid() rather than from the row, so every row gets the same POS name.
			foreach (DataRow dr in dt.Rows)
			{
				string checkLink = clsDBProcess.DBSelect($"select CHECK_LINK from SALE_H where HDATE='{dr["HDATE"]}' and HNO='{dr["HNO"]}'", true);
				string pos = clsDBProcess.DBSelect($"select NAME from POS where POS_ID='{clsUtil.getposid()}'", true);
				string sserver = clsDBProcess.DBSelect($"select E.LASTNAME from EMPLOYEE E WHERE E.EMPLOYEE_CODE = '{dr["SERVER_EMPCODE"]}'", true);
				string dcamt = "";
				string dcdesc = "";
				// A row is added only when the server-name lookup result is not null.
				if (sserver != null)
				{
					// DC999 rows whose SALE_DID is "0" are skipped entirely. The other DC999 rows,
					// and DC000 rows, show DC_AMT.
					if (dr["BAS_DC"].ToString() == "DC999")
					{
						if (dr["SALE_DID"].ToString() == "0")
							continue;
						dcdesc = "Manual Item Discount";
						// The amount is read from the current row.
						dcamt = dr["DC_AMT"].ToString();
					}
					else if (dr["BAS_DC"].ToString() == "DC000")
					{
						dcdesc = "Manual Discount";
						dcamt = dr["DC_AMT"].ToString();
					}
					else
					{
						// For any other code, SALE_DID "0" labels the row as an amount discount
						// and anything else as an item discount.
						if (dr["SALE_DID"].ToString() == "0")
						{
							dcdesc = "Amount Discount";
						}
						else
						{
							dcdesc = "Item Discount";
						}
						
						// The shown value is BAS_D NAME for header DC and code Substring(2, 3);
						// for example "DC012" looks up "012". A BAS_DC shorter than five
						// characters makes Substring throw.
						dcamt = clsDBProcess.DBSelect($"select NAME from BAS_D where BASH_CODE='DC' and BASD_CODE='{dr["BAS_DC"].ToString().Substring(2, 3)}'", true);
					}

					// Values that parse as a double are reformatted to the current precision. Text
					// that does not parse, such as a non-numeric NAME, is shown unchanged.
					double dcresult = 0;
					if (double.TryParse(dcamt, out dcresult))
					{
						dcamt = POPsAPI.Helper.Util.GetNumberByCurrentPrecision(dcresult);
					}
					// The argument order must match the column order defined at the top; dr fills
					// "userdata".
					results.Rows.Add(dr["HDATE"].ToString(), checkLink, pos, sserver, dcdesc, dcamt, dr);
				}
			}
			return results;
		}

		/// <summary>
		/// Thin wrapper that passes its four arguments positionally to dbo.TotalCashCollections and
		/// returns whatever result set comes back.
		/// </summary>
		public static DataTable TotalCashCollectionsRep(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable dt = new DataTable();

            SqlCommand cm = new SqlCommand();
            cm.CommandText = "exec dbo.TotalCashCollections @hdate, @hno, @posid, @cashbox ";
            cm.Parameters.AddWithValue("@hdate", hdate_from);
            cm.Parameters.AddWithValue("@hno", hno);
            cm.Parameters.AddWithValue("@posid", pos_id);
            cm.Parameters.AddWithValue("@cashbox", cashbox);

            clsDBProcess.DBSelect(cm, dt, true);

            return dt;
        }

        /// <summary>
        /// Same pattern as TotalCashCollectionsRep, but calls dbo.HouseAccountDetails.
        /// </summary>
        public static DataTable HouseAccountDetails(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable dt = new DataTable();

            SqlCommand cm = new SqlCommand();
            cm.CommandText = "exec dbo.HouseAccountDetails @hdate, @hno, @posid, @cashbox ";
            cm.Parameters.AddWithValue("@hdate", hdate_from);
            cm.Parameters.AddWithValue("@hno", hno);
            cm.Parameters.AddWithValue("@posid", pos_id);
            cm.Parameters.AddWithValue("@cashbox", cashbox);

            clsDBProcess.DBSelect(cm, dt, true);

            return dt;
        }

        public static double ServiceProviderTotal(string hdate_from, string hno, int pos_id, string cashbox)
        {
            StringBuilder sql = new StringBuilder();

            sql.AppendLine("DECLARE @indate DATETIME");
            sql.AppendLine("DECLARE @outdate DATETIME");

            sql.AppendLine("SELECT @indate = dbo.F_CASHIERBANK_CASHIERIN(@HDATE, @HNO, @CASHBOX)");
            sql.AppendLine("SELECT @outdate = dbo.F_CASHIERBANK_CASHIEROUT(@HDATE, @HNO, @CASHBOX)");

            sql.AppendLine();
            sql.AppendLine(ExcludeCancelledPayment("@indate", "@outdate", null));
            sql.AppendLine();

            // Divides each amount by its conversion rate, treating a NULL rate as 1, before
            // F_GET_AC_AMOUNT. For example, APPAMT 20 at rate 4 contributes 5.
            sql.AppendLine("SELECT SUM(dbo.F_GET_AC_AMOUNT(AC.APPTYPE,AC.APPAMT/ISNULL(CurrencyConvRate,1)))");
            sql.AppendLine("FROM SALE_AC AC");
            sql.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE=AC.HDATE AND SH.HNO=AC.HNO");
            sql.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            // A @posid of 0 or a @cashbox of '' turns that filter off. Payments with a non-'0'
            // CANCEL_SNO, or whose HDATE+HNO+SNO key is in #ExList, are excluded.
            sql.AppendLine("WHERE AC.REG_DATE BETWEEN @indate AND @outdate AND (AC.POS_ID = @posid OR @posid = 0)");
            sql.AppendLine("AND (AC.CASHBOX = @cashbox OR @cashbox = '') AND AC.AMT>0");
            sql.AppendLine("AND ISNULL(AC.CANCEL_SNO, '0') = '0' ");
            sql.AppendLine("AND AC.HDATE + AC.HNO + CONVERT(VARCHAR,AC.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            SqlCommand cm = new SqlCommand();
            cm.CommandText = sql.ToString();
            cm.Parameters.AddWithValue("@hdate", hdate_from);
            cm.Parameters.AddWithValue("@hno", hno);
            cm.Parameters.AddWithValue("@posid", pos_id);
            cm.Parameters.AddWithValue("@cashbox", cashbox);

            // SUM over no matching rows gives NULL; the returned double is whatever
            // clsUtil.str2float makes of that result.
            return clsUtil.str2float(clsDBProcess.DBSelect(cm));
        }

        /// <summary>
        /// Same total, but also requires SH.PAID to equal the enum's integer value. Paid
        /// additionally requires PAY_TYPE to equal the provider's AccountCode. payCard Credit or
        /// Debit adds a PAYCARD filter; a null payCard or any other value adds nothing.
        /// </summary>
        public static double ServiceProviderTotal(string hdate_from, string hno, int pos_id, string cashbox, PayStatusEnum payStatus, PayCardType? payCard)
        {
            StringBuilder sql = new StringBuilder();

            sql.AppendLine("DECLARE @indate DATETIME");
            sql.AppendLine("DECLARE @outdate DATETIME");

            sql.AppendLine("SELECT @indate = dbo.F_CASHIERBANK_CASHIERIN(@HDATE, @HNO, @CASHBOX)");
            sql.AppendLine("SELECT @outdate = dbo.F_CASHIERBANK_CASHIEROUT(@HDATE, @HNO, @CASHBOX)");

            sql.AppendLine();
            sql.AppendLine(ExcludeCancelledPayment("@indate", "@outdate", null));

            sql.AppendLine("SELECT SUM(dbo.F_GET_AC_AMOUNT(AC.APPTYPE,AC.APPAMT/ISNULL(CurrencyConvRate,1)))");
            sql.AppendLine("FROM SALE_AC AC");
            sql.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE=AC.HDATE AND SH.HNO=AC.HNO");
            sql.AppendLine("INNER JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=SH.SPROVIDER_CODE");
            sql.AppendLine("WHERE AC.REG_DATE BETWEEN @indate AND @outdate AND (AC.POS_ID = @posid OR @posid = 0)");
            sql.AppendLine("AND (AC.CASHBOX = @cashbox OR @cashbox = '') AND SH.PAID=" + (int)payStatus + " AND AC.AMT>0");
            sql.AppendLine("AND ISNULL(AC.CANCEL_SNO, '0') = '0' ");
            sql.AppendLine("AND AC.HDATE + AC.HNO + CONVERT(VARCHAR,AC.SNO)  NOT IN (SELECT Reciept FROM #ExList)");

            if (payStatus == PayStatusEnum.Paid)
                sql.AppendLine("AND AC.PAY_TYPE=SP.AccountCode");

            if (payCard != null)
                switch (payCard)
                {
                    case PayCardType.Credit:
                    case PayCardType.Debit:
                        sql.AppendLine($"AND SH.PAYCARD='{(int)payCard}'");
                        break;
                }

            SqlCommand cm = new SqlCommand();
            cm.CommandText = sql.ToString();
            cm.Parameters.AddWithValue("@hdate", hdate_from);
            cm.Parameters.AddWithValue("@hno", hno);
            cm.Parameters.AddWithValue("@posid", pos_id);
            cm.Parameters.AddWithValue("@cashbox", cashbox);

            return clsUtil.str2float(clsDBProcess.DBSelect(cm));
        }

        /// <summary>
        /// Maps each row of dbo.ServiceProviderSalesDetails to a ServiceProviderSales by column
        /// name. A missing column throws in the indexer, and a DBNull cell becomes an empty string
        /// before conversion.
        /// </summary>
        public static IEnumerable<ServiceProviderSales> ServiceProviderSalesDetail(string hdate_from, string hno, int pos_id, string cashbox)
        {
            List<ServiceProviderSales> serviceProviders = new List<ServiceProviderSales>();

            SqlCommand cm = new SqlCommand();
            cm.CommandText = "EXEC dbo.ServiceProviderSalesDetails @hdate, @hno, @posid, @cashbox";
            cm.Parameters.AddWithValue("@hdate", hdate_from);
            cm.Parameters.AddWithValue("@hno", hno);
            cm.Parameters.AddWithValue("@posid", pos_id);
            cm.Parameters.AddWithValue("@cashbox", cashbox);

            DataTable dt = new DataTable();

            clsDBProcess.DBSelect(cm, dt, true);

            foreach (DataRow dr in dt.Rows)
            {
                var model = new ServiceProviderSales();
                model.ID = dr["ID"]?.ToString();
                model.ProviderCode = dr["SPROVIDER_CODE"]?.ToString();
                model.ProviderName = dr["NAME"]?.ToString();
                model.PaidDelivery = clsUtil.str2float(dr["PaidDelivery"]?.ToString());
                // The DeliveryCnt column feeds PaidCnt; the count names do not match one to one.
                model.PaidCnt = clsUtil.str2int32(dr["DeliveryCnt"]?.ToString());
                model.PaidCredit = clsUtil.str2float(dr["CreditPaid"]?.ToString());
                model.CreditCnt = clsUtil.str2int32(dr["CreditCnt"]?.ToString());
                model.PaidDebit = clsUtil.str2float(dr["DebitPaid"]?.ToString());
                model.DebitCnt = clsUtil.str2int32(dr["DebitCnt"]?.ToString());
                model.OrdersAmt = clsUtil.str2float(dr["Amount"]?.ToString());
                model.OrdersCnt = clsUtil.str2int32(dr["OrdersCount"]?.ToString());
                serviceProviders.Add(model);
            }
            return serviceProviders;
        }


        public static DataTable TotalCashUnitInRep(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable dt = new DataTable();
            StringBuilder sb = new StringBuilder();

            // Opening counts are CLOSE_TYPE 0; TotalCashUnitOutRep reads the closing counts,
            // CLOSE_TYPE 1. Rows are matched by HDATE, HNO and CASHBOX.
            sb.AppendLine("SELECT * FROM CASHIER_CASHUNIT");
            sb.AppendLine("WHERE CASHIER_TYPE = 'S'");
            sb.AppendLine(" AND HNO = @hno");
            sb.AppendLine(" AND HDATE = @hdate");
            sb.AppendLine(" AND CASHBOX = @cashbox");
            sb.AppendLine(" AND CLOSE_TYPE = 0");

            SqlCommand cm = new SqlCommand();
            // @round is bound but the query text does not use it.
            cm.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            cm.Parameters.AddWithValue("@hdate", hdate_from);
            cm.Parameters.AddWithValue("@hno", hno);
            cm.Parameters.AddWithValue("@cashbox", cashbox);
            cm.CommandText = sb.ToString();

            clsDBProcess.DBSelect(cm, dt, true);

            return dt;
        }

        /// <summary>
        /// Returns NAME and FILED1 for every BAS_D entry under header CU, ordered by BASD_CODE so
        /// the units come back in a stable order.
        /// </summary>
        public static DataTable GetCashUnits()
        {
            DataTable dt = new DataTable();
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT NAME, FILED1 FROM BAS_D");
            sb.AppendLine("WHERE BASH_CODE = 'CU'");
            sb.AppendLine("ORDER BY BASD_CODE");

            SqlCommand cm = new SqlCommand();
            cm.CommandText = sb.ToString();

            clsDBProcess.DBSelect(cm, dt, true);

            return dt;
        }

        /// <summary>
        /// Parameters are bound by name, so the order of the Add calls does not need to follow the
        /// query text.
        /// </summary>
        public static DataTable TotalCashUnitOutRep(string hdate_from, string hno, int pos_id, string cashbox)
        {
            DataTable dt = new DataTable();
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT * FROM CASHIER_CASHUNIT");
            sb.AppendLine("WHERE CASHIER_TYPE = 'S'");
            sb.AppendLine(" AND HNO = @hno");
            sb.AppendLine(" AND HDATE = @hdate");
            sb.AppendLine(" AND CASHBOX = @cashbox");
            sb.AppendLine(" AND CLOSE_TYPE = 1");

            SqlCommand cm = new SqlCommand();
            cm.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            cm.Parameters.AddWithValue("@hdate", hdate_from);
            cm.Parameters.AddWithValue("@hno", hno);
            cm.Parameters.AddWithValue("@cashbox", cashbox);
            cm.CommandText = sb.ToString();

            clsDBProcess.DBSelect(cm, dt, true);

            return dt;
        }

        /// <summary>
        /// CLOSE_TYPE &lt;&gt; 0 takes every non-opening record, not only type 1. Grouping by Unit
        /// and Qty sums duplicate pairs, so two rows of Unit 10 and Qty 3 give one row with Amount
        /// 60.
        /// </summary>
        public static DataTable TotalForeignCurrencyUnitRep(string hdate_from, string hno, string cashbox, string currencyCode)
        {
            DataTable dt = new DataTable();
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT Unit, Qty, SUM(Unit*Qty) AS Amount FROM CASHIER_FOREIGNCASHUNIT");
            sb.AppendLine("WHERE CASHIER_TYPE = 'S'");
            sb.AppendLine(" AND HNO = @hno");
            sb.AppendLine(" AND HDATE = @hdate");
            sb.AppendLine(" AND CASHBOX = @cashbox");
            sb.AppendLine(" AND CLOSE_TYPE <> 0");
            sb.AppendLine(" AND Currency = @currencyCode");
            sb.AppendLine(" GROUP BY Unit, Qty");

            SqlCommand cm = new SqlCommand();
            cm.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            cm.Parameters.AddWithValue("@hdate", hdate_from);
            cm.Parameters.AddWithValue("@hno", hno);
            cm.Parameters.AddWithValue("@cashbox", cashbox);
            cm.Parameters.AddWithValue("@currencyCode", currencyCode);
            cm.CommandText = sb.ToString();

            clsDBProcess.DBSelect(cm, dt, true);

            return dt;
        }
    }
}
