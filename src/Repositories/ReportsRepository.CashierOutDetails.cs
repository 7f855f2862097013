/*
 * Builds a cashier-out report for one business date and number, optionally limited to one cashbox,
 * and also runs two tax comparison queries. MakeCashierOutReportData calls a series of query
 * methods and adds each result table to one DataSet. It then reads those tables back by position,
 * so the order of the calls is fixed. It combines their figures into totals, foreign cash and an
 * over/short amount. REP_CASHIEROUT_DETIALS turns that report into label-key and formatted-value
 * pairs. The tax methods build SQL text that sets SAH rows of type 23 against SALE_H rows over a
 * date range.
 */
namespace POPsAPI.Repositories
{
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using ZENMETOR.Util;
    using POPsAPI.Helper;
    using System.Text;

    public partial class ReportsRepository
    {
        #region Cashier Out
        /// <summary>
        /// Produces label-key and formatted-value rows in list order, with values taken from
        /// MakeCashierOutReportData. The label strings are passed through unchanged as keys. Some
        /// fields appear under two labels: salegift and salegiftcnt feed both the C tender rows and
        /// the F gift card rows.
        /// </summary>
        public static string[][] REP_CASHIEROUT_DETIALS(string hdatehno, string cashbox, int posid)
        {
            CashierOutReport_N report = MakeCashierOutReportData(hdatehno, cashbox, posid);
            List<string[]> rows = new List<string[]>
            {
                CashierOutRow("lbABeginningBalance", report.cashinamt),
                CashierOutRow("lbACashTotal", report.CashTotal),
                CashierOutRow("lbACashPaymentIn", report.CashPayIn),
                CashierOutRow("lbACashPaymentOut", report.CashPayOut),
                CashierOutRow("lbATotalCashinRegister", report.CashRegister),
                CashierOutRow("lbACashierOut", report.CashOutAmt),
                CashierOutRow("lbACashOverShort", report.CashDifAmt),
                CashierOutRow("lblDelCashOver", report.CashDelShort),
                CashierOutRow("lbBSalesTotal", report.SalesTotal),
                CashierOutRow("lbBItemSaleTotalAmount", report.itemTotal),
                CashierOutRow("lbBItemDiscount", report.itemDC),
                CashierOutRow("lbBTax1", report.tax1),
                CashierOutRow("lbBTax2", report.tax2),
                CashierOutRow("lbBTax3", report.tax3),
                CashierOutRow("lbBDiscount", report.discount),
                CashierOutRow("lbBSurcharge", report.surcharge),
                CashierOutRow("lbBDeliveryCharge", report.delcharge),
                CashierOutRow("lbBGratuity", report.tip),
                CashierOutRow("lbBTipAdjustment", report.tip_adj),
                CashierOutRow("lbCTenderedfromSales", report.saletotal),
                CashierOutRow("lbCabcTotal", report.abctotal),
                CashierOutRow("lbCaCash", report.salecash),
                CashierOutRow("lbCbCard", report.salecard),
                CashierOutRow("lbCcCheck", report.salecheck),
                CashierOutRow("lbCdGiftCard", report.salegift),
                CashierOutRow("lbCeHouseAccount", report.salehouse),
                CashierOutRow("lbCaCashCount", report.salecashcnt),
                CashierOutRow("lbCbCardCount", report.salecardcnt),
                CashierOutRow("lbCcCheckCount", report.salecheckcnt),
                CashierOutRow("lbCdGiftCardCount", report.salegiftcnt),
                CashierOutRow("lbCeHouseAccountCount", report.salehousecnt),
                CashierOutRow("lbCfPointCount", report.salepointcnt),
                CashierOutRow("lbCfOtherCount", report.saleothercnt),
                CashierOutRow("lbDPartialPaid", report.pre_saletotal),
                CashierOutRow("lbDaCash", report.pre_salecash),
                CashierOutRow("lbDbCard", report.pre_salecard),
                CashierOutRow("lbDcCheck", report.pre_salecheck),
                CashierOutRow("lbDdGiftCard", report.pre_salegift),
                CashierOutRow("lbDeHouseAccount", report.pre_salehouse),
                CashierOutRow("lbDfPoint", report.pre_salepoint),
                CashierOutRow("lbDfOther", report.pre_saleother),
                CashierOutRow("lbDaCashCount", report.pre_salecashcnt),
                CashierOutRow("lbDbCardCount", report.pre_salecardcnt),
                CashierOutRow("lbDcCheckCount", report.pre_salecheckcnt),
                CashierOutRow("lbDdGiftCardCount", report.pre_salegiftcnt),
                CashierOutRow("lbDeHouseAccountCount", report.pre_salehousecnt),
                CashierOutRow("lbDfPointCount", report.pre_salepointcnt),
                CashierOutRow("lbDfOtherCount", report.pre_saleothercnt),
                CashierOutRow("lbEPaidTotal", report.tpaidtotal),
                CashierOutRow("lbERefundTotal", report.trefundtotal),
                CashierOutRow("lbEVoidTotal", report.tvoidtotal),
                CashierOutRow("lbEHouseAccountTotal", report.thousetotal),
                CashierOutRow("lbFGiftCardActivation", report.giftAct),
                CashierOutRow("lbFGiftCardRecharge", report.giftAdd),
                CashierOutRow("lbFGiftCardSales", report.salegift),
                CashierOutRow("lbFGiftCardActivationCount", report.giftActcnt),
                CashierOutRow("lbFGiftCardRechargeCount", report.giftAddcnt),
                CashierOutRow("lbFGiftCardSalesCount", report.salegiftcnt),
                CashierOutRow("lblHouseCashCount", report.housecashcnt),
                CashierOutRow("lblHouseCashAmount", report.housecash),
                CashierOutRow("lblHouseCardCount", report.housecardcnt),
                CashierOutRow("lblHouseCardAmount", report.housecard),
                CashierOutRow("lblHouseCheckCount", report.housecheckcnt),
                CashierOutRow("lblHouseCheckAmount", report.housecheck)
            };
            return rows.ToArray();
        }

        /// <summary>
        /// Keeps the label as the first element and formats the value with the current precision
        /// setting, so every row is a two-element string array.
        /// </summary>
        private static string[] CashierOutRow(string label, double value)
        {
            return new string[] { label, Helper.Util.GetNumberByCurrentPrecision(value) };
        }

        /// <summary>
        /// hdatehno carries the date in its first eight characters and the number in the rest; a
        /// 12-character input gives an 8-character date and a 4-character number. An input shorter
        /// than eight characters makes Substring throw, and an input of exactly eight gives an
        /// empty number.
        /// </summary>
        public static CashierOutReport_N MakeCashierOutReportData(string hdatehno, string cashbox, int pos_id)
        {
            // Result tables are read by index 0 to 10 in the order they are added below. Adding,
            // removing or moving a call shifts every later index and misreads the columns.
            DataSet ds = new DataSet();
            CashierOutReport_N report = new CashierOutReport_N();
            string hdate = hdatehno.Substring(0, 8);
            string hno = hdatehno.Substring(8);

            ds.Tables.Add(REP_SALES_AMOUNT_TYPE_DETAIL(hdate, hno, pos_id, cashbox));
            // Each loop assigns fields rather than adding to them, so with several rows the last
            // row wins. With no rows, the fields keep the values the new report started with.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                report.salecash = clsUtil.str2float(row["CASHAMT"].ToString());
                report.salecashcnt = clsUtil.str2float(row["CASHCNT"].ToString());
                report.salecard = clsUtil.str2float(row["CARDAMT"].ToString());
                report.salecardcnt = clsUtil.str2float(row["CARDCNT"].ToString());
                report.salecheck = clsUtil.str2float(row["CHECKAMT"].ToString());
                report.salecheckcnt = clsUtil.str2float(row["CHECKCNT"].ToString());
                // abctotal covers cash, card and check only; cash 100, card 50 and check 20 give
                // 170.
                report.abctotal = report.salecash + report.salecard + report.salecheck;
                report.salegift = clsUtil.str2float(row["GIFTAMT"].ToString());
                report.salegiftcnt = clsUtil.str2float(row["GIFTCNT"].ToString());
                report.salehouse = clsUtil.str2float(row["HOUSEACCOUNTAMT"].ToString());
                report.salehousecnt = clsUtil.str2float(row["HOUSEACCOUNTCNT"].ToString());
                report.salepoint = clsUtil.str2float(row["POINTAMT"].ToString());
                report.salepointcnt = clsUtil.str2float(row["POINTCNT"].ToString());
                report.saleother = clsUtil.str2float(row["OTHERAMT"].ToString());
                report.saleothercnt = clsUtil.str2float(row["OTHERCNT"].ToString());
                report.pre_salecash = clsUtil.str2float(row["PRE_CASHAMT"].ToString());
                report.pre_salecashcnt = clsUtil.str2float(row["PRE_CASHCNT"].ToString());
                report.pre_salecard = clsUtil.str2float(row["PRE_CARDAMT"].ToString());
                report.pre_salecardcnt = clsUtil.str2float(row["PRE_CARDCNT"].ToString());
                report.pre_salecheck = clsUtil.str2float(row["PRE_CHECKAMT"].ToString());
                report.pre_salecheckcnt = clsUtil.str2float(row["PRE_CHECKCNT"].ToString());
                report.pre_abctotal = report.pre_salecash + report.pre_salecard + report.pre_salecheck;
                report.pre_salegift = clsUtil.str2float(row["PRE_GIFTAMT"].ToString());
                report.pre_salegiftcnt = clsUtil.str2float(row["PRE_GIFTCNT"].ToString());
                report.pre_salehouse = clsUtil.str2float(row["PRE_HOUSEACCOUNTAMT"].ToString());
                report.pre_salehousecnt = clsUtil.str2float(row["PRE_HOUSEACCOUNTCNT"].ToString());
                report.pre_salepoint = clsUtil.str2float(row["PRE_POINTAMT"].ToString());
                report.pre_salepointcnt = clsUtil.str2float(row["PRE_POINTCNT"].ToString());
                report.pre_saleother = clsUtil.str2float(row["PRE_OTHERAMT"].ToString());
                report.pre_saleothercnt = clsUtil.str2float(row["PRE_OTHERCNT"].ToString());
                // The source column for the earlier charity amount is PreCharityAmt, without the
                // underscore used by the other earlier-sale columns.
                report.CharityAmt = clsUtil.str2float(row["CharityAmt"].ToString());
                report.Pre_CharityAmt = clsUtil.str2float(row["PreCharityAmt"].ToString());
            }

            ds.Tables.Add(REP_SALESTOTAL_CATEGORY(hdate, hno, pos_id, cashbox));
            foreach (DataRow row in ds.Tables[1].Rows)
            {
                // Also last-row-wins: only the final category row's totals, taxes and charges are
                // kept.
                report.itemTotal = clsUtil.str2float(row["TOTAMT"].ToString());
                report.tax1 = clsUtil.str2float(row["TAX1"].ToString());
                report.tax2 = clsUtil.str2float(row["TAX2"].ToString());
                report.tax3 = clsUtil.str2float(row["TAX3"].ToString());
                report.discount = clsUtil.str2float(row["DC_AMT"].ToString());
                report.itemDC = clsUtil.str2float(row["SALEDC_AMT"].ToString());
                report.surcharge = clsUtil.str2float(row["SURCHARGE"].ToString());
                report.delcharge = clsUtil.str2float(row["DEL_CHARGE"].ToString());
                report.tip = clsUtil.str2float(row["TIP_AMT"].ToString());
                report.tip_adj = clsUtil.str2float(row["TIP_ADJ"].ToString());
            }

            ds.Tables.Add(REP_SUMMARY_OTHER_ACTIVITY(hdate, hno, pos_id, cashbox));
            foreach (DataRow row in ds.Tables[2].Rows)
            {
                double amount = clsUtil.str2float(row["TAMT"].ToString());
                // PAY_TYPE is compared exactly, case included. Values other than these four are
                // ignored, and a repeated type overwrites the earlier amount.
                switch (row["PAY_TYPE"].ToString())
                {
                    case "PAY-IN-N-OUT":
                        report.tpaidtotal = amount;
                        break;
                    case "Refund":
                        report.trefundtotal = amount;
                        break;
                    case "Void":
                        report.tvoidtotal = amount;
                        break;
                    case "House Account":
                        report.thousetotal = amount;
                        break;
                }
            }

            ds.Tables.Add(SPC_PARTIALPAY(hdate, hno, pos_id, cashbox));
            foreach (DataRow row in ds.Tables[3].Rows)
            {
                report.pending = clsUtil.str2float(row["PENDINGAMT"].ToString());
                report.pendingcnt = clsUtil.str2float(row["PENDINGCNT"].ToString());
            }

            // Tables 4 and 5 are not read in this method, but they hold indexes 4 and 5. That is
            // why the cash payment table is read at index 6.
            ds.Tables.Add(REP_ESTIMATED_BALANCE_DETAIL(hdate, hno, pos_id, cashbox));
            ds.Tables.Add(REP_CASHOUTITEMLIST(hdate, hno, pos_id, cashbox));
            report.cashinamt = Convert.ToDouble(F_BEGINNING_BALANCE(hdate, hno, cashbox));
            report.CashTotal = Convert.ToDouble(F_CASH_TOTAL(hdate, hno, pos_id, cashbox));

            ds.Tables.Add(SPC_CASH_PAYMENT(hdate, hno, pos_id, cashbox));
            foreach (DataRow row in ds.Tables[6].Rows)
            {
                // A cash_type of "1" is treated as pay-in; any other value, including empty, is
                // treated as pay-out. The last row of each kind wins.
                if (row["cash_type"].ToString() == "1")
                {
                    report.CashPayIn = clsUtil.str2float(row["TAMT"].ToString());
                }
                else
                {
                    report.CashPayOut = clsUtil.str2float(row["TAMT"].ToString());
                }
            }

            ds.Tables.Add(SPC_CASHIER_INOUT_AMOUNT(hdate, hno, pos_id, cashbox));
            foreach (DataRow row in ds.Tables[7].Rows)
            {
                // CashOutAmt starts as the local-currency amount only; foreign cash is added to it
                // near the end of the method.
                report.CashInAmt = clsUtil.str2float(row["CASHERINAMT"].ToString());
                report.CashOutAmt = clsUtil.str2float(row["CASHEROUTAMT"].ToString());
            }

            ds.Tables.Add(SPC_GIFTCARD(hdate, hno, pos_id, cashbox));
            foreach (DataRow row in ds.Tables[8].Rows)
            {
                report.giftActcnt = clsUtil.str2float(row["ACT_CNT"].ToString());
                report.giftAct = clsUtil.str2float(row["ACT_AMT"].ToString());
                report.giftAddcnt = clsUtil.str2float(row["RECH_CNT"].ToString());
                report.giftAdd = clsUtil.str2float(row["RECH_AMT"].ToString());
            }

            ds.Tables.Add(TotalCashCollectionsRep(hdate, hno, pos_id, cashbox));
            // Only the first row's TotalCash is used, and the count check keeps Rows[0] from
            // throwing on an empty table.
            if (ds.Tables[9].Rows.Count > 0)
            {
                report.CashCollections = clsUtil.str2float(ds.Tables[9].Rows[0]["TotalCash"].ToString());
            }

            ds.Tables.Add(HouseAccountDetails(hdate, hno, pos_id, cashbox));
            if (ds.Tables[10].Rows.Count > 0)
            {
                DataTable houseTable = ds.Tables[10];
                // Finds the row whose PayCode matches and reads one column from it.
                // SingleOrDefault throws if two rows share a PayCode, and it passes null to
                // str2float when no row matches.
                Func<string, string, double> houseValue = (payCode, column) => clsUtil.str2float(
                    houseTable.Rows.Cast<DataRow>()
                        .Where(m => m["PayCode"].ToString() == payCode)
                        .Select(m => m[column].ToString())
                        .SingleOrDefault());

                // Each pay code feeds one count and amount pair. A missing code only affects its
                // own pair.
                report.housecashcnt = houseValue("PY100", "PayCount");
                report.housecash = houseValue("PY100", "Total");
                report.housecardcnt = houseValue("PY101", "PayCount");
                report.housecard = houseValue("PY101", "Total");
                report.housecheckcnt = houseValue("PY102", "PayCount");
                report.housecheck = houseValue("PY102", "Total");
            }

            // itemDC, tip and tip_adj are not part of SalesTotal. For example, item 100, tax1 8,
            // tax2 0, tax3 0, discount 10, surcharge 2 and delivery 5 give 105.
            report.SalesTotal = report.itemTotal + report.tax1 + report.tax2 + report.tax3 - report.discount + report.surcharge + report.delcharge;
            report.CashierIn = F_CASHIERBANK_CASHIERIN(hdate, hno, cashbox);
            report.CashierOut = F_CASHIERBANK_CASHIEROUT(hdate, hno, cashbox);
            // saletotal includes house account. pre_saletotal on the next line sums the same
            // earlier-sale tenders except house account.
            report.saletotal = report.salecash + report.salecard + report.salecheck + report.salegift + report.salepoint + report.saleother + report.salehouse;
            report.pre_saletotal = report.pre_salecash + report.pre_salecard + report.pre_salecheck + report.pre_salegift + report.pre_saleother + report.pre_salepoint;
            // etotal repeats the cash, card and check sum that abctotal holds from the last tender
            // row.
            report.etotal = report.salecash + report.salecard + report.salecheck;

            // Single quotes are doubled so the values can sit inside SQL string literals below. A
            // null cashbox is treated as empty.
            string sqlDate = hdate.Replace("'", "''");
            string sqlNo = hno.Replace("'", "''");
            string sqlCashbox = (cashbox ?? string.Empty).Replace("'", "''");
            // A null or empty cashbox sums delivery shortages over all cashboxes. isnull(…, 0)
            // makes the query return 0 when no rows match, so double.Parse always gets a number
            // string.
            if (string.IsNullOrEmpty(cashbox))
            {
                report.CashDelShort = double.Parse(clsDBProcess.DBSelect(string.Format("select isnull(sum(AMOUNT), 0) FROM DEL_SHORT_H where HDATE='{0}' AND HNO='{1}' ", sqlDate, sqlNo), true));
            }
            else
            {
                report.CashDelShort = double.Parse(clsDBProcess.DBSelect(string.Format("select isnull(sum(AMOUNT), 0) FROM DEL_SHORT_H where HDATE='{0}' AND HNO='{1}' and CASHBOX='{2}' ", sqlDate, sqlNo, sqlCashbox), true));
            }

            // Foreign-currency details are taken per currency here, and separately summed from
            // unit counts on the next line.
            report.ForeignCashDetails = CashierOutForeignCurrencies(hdate, hno, cashbox);
            // Each unit row's Cash is divided by FILED1 from BAS_D, matched where BASH_CODE joined
            // with BASD_CODE equals Currency; Cash 500 with FILED1 10 adds 50. A currency with no
            // match gives a null quotient that SUM skips, and ISNULL returns 0 when nothing
            // remains.
            double foreignUnitCash = clsUtil.str2float(clsDBProcess.DBSelect(string.Format("SELECT ISNULL(SUM(FC.Cash/CONVERT(float,B.FILED1)),0) FROM CASHIER_FOREIGNCASHUNIT FC LEFT JOIN BAS_D B ON B.BASH_CODE+CONVERT(VARCHAR,B.BASD_CODE)=FC.Currency WHERE HDATE='{0}' AND HNO='{1}'{2}", sqlDate, sqlNo, string.IsNullOrEmpty(cashbox) ? string.Empty : " AND CASHBOX='" + sqlCashbox + "'"), true));
            // Each currency's CashOut is divided by its ConvRate to get local value; CashOut 200
            // at rate 4 adds 50. A rate of zero would give infinity or NaN in double arithmetic.
            double foreignCashOut = report.ForeignCashDetails.Sum(m => m.CashOut / m.currency.ConvRate) + foreignUnitCash;
            // This must come before CashDifAmt is computed so that foreign cash counts toward the
            // cashier's counted amount.
            report.CashOutAmt += foreignCashOut;
            // Expected drawer cash: beginning 100, cash total 300, pay-in 20, pay-out 50, charity
            // 5 and collections 25 give 400.
            report.CashRegister = report.cashinamt + report.CashTotal + report.CashPayIn - report.CashPayOut + report.CharityAmt + report.CashCollections;
            // A positive result means more cash was counted than expected; counted 410 against 400
            // with no delivery shortage gives 10. Delivery shortages are added on top.
            report.CashDifAmt = report.CashOutAmt - report.CashRegister + report.CashDelShort;
            return report;
        }
        #endregion

        #region Tax 
        /// <summary>
        /// Returns two summary rows, one from SAH type 23 and one from SALE_H. Their labels are
        /// message texts looked up by id. HDATE is compared as yyyyMMdd strings, so the range
        /// includes both end days.
        /// </summary>
        public static DataTable REP_TAXCompareTotal(string From, string To)
        {
            StringBuilder sbSql = new StringBuilder();
            // The SAH total is read from the MISU column. The SALE_H total on the other half is
            // computed as TAX1+AMT.
            sbSql.AppendLine(string.Format("SELECT N'{0}' TranType,SUM(AMT) NetAmount,SUM(VAT) VAT,SUM(MISU) AS TotalAmount ", clsConfig.getmsg("5164")));
            sbSql.AppendLine("FROM SAH ");
            sbSql.AppendLine("WHERE HTYPE='23' AND HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "'");
            // Only when both inputs are longer than ten characters, so they carry a time, is the
            // range also bounded by REG_DATE to the minute.
            if (From.Length > 10 && To.Length > 10)
            {
                sbSql.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sbSql.AppendLine("UNION");
            // UNION merges the two result sets and drops rows that are exactly identical.
            sbSql.AppendLine(string.Format("SELECT N'{0}',SUM(AMT) NetAmount,SUM(TAX1) Vat,SUM(TAX1+AMT) TotalAmount FROM SALE_H ", clsConfig.getmsg("1917")));
            sbSql.AppendLine("WHERE HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "'");
            if (From.Length > 10 && To.Length > 10)
            {
                sbSql.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }

            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(sbSql.ToString(), dt, true, true);
            return dt;
        }

        /// <summary>
        /// Returns Debit rows from SAH/SAD and Credit rows from SALE_H for the same date range. An
        /// optional InvNo narrows both halves to invoice numbers that start with it; quotes in it
        /// are doubled first.
        /// </summary>
        public static DataTable REP_TaxCompare(string From, string To, string InvNo = null)
        {
            string sqlInvNo = string.IsNullOrEmpty(InvNo) ? InvNo : InvNo.Replace("'", "''");
            StringBuilder sbSql = new StringBuilder();
            // SD.TAXRATE is scaled by 100, so 0.05 shows as 5. Account comes from FILED1 of BAS_D
            // entry CF/101.
            sbSql.AppendLine("SELECT SH.HDATE,SD.TAXRATE*100 TAXRATE,(SELECT FILED1 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '101') Account,InvNo,SH.VAT AS TotalAmt,'Debit' AS TranType,TaxNo ");
            sbSql.AppendLine("FROM SAH SH");
            sbSql.AppendLine("INNER JOIN SAD SD ON SD.HDATE=SH.HDATE AND SD.HNO=SH.HNO AND SD.HTYPE=SH.HTYPE");
            // The inner join to CUSTOMER leaves out SAH rows whose customer code has no match.
            sbSql.AppendLine("INNER JOIN CUSTOMER C ON C.CUSTOMER_CODE=SH.CUSTOMER_CODE");
            sbSql.AppendLine("WHERE SH.HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "' AND SH.HTYPE='23'");
            if (!string.IsNullOrEmpty(InvNo)) { sbSql.AppendLine("AND InvNo LIKE '" + sqlInvNo + "%'"); }
            // Because SH.VAT is grouped rather than summed, an invoice gets one row per distinct
            // line tax rate, each showing the header VAT.
            sbSql.AppendLine("GROUP BY SH.HDATE,SD.TAXRATE,InvNo,SH.VAT,TaxNo");
            sbSql.AppendLine("UNION");
            // The credit side takes TaxRate from FILED2 as stored, without the scaling applied on
            // the debit side.
            sbSql.AppendLine("SELECT HDATE,(SELECT FILED2 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '101') TaxRate,(SELECT FILED1 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '101') Account,");
            // TaxNo is read once from configuration and written as the same literal into every
            // credit row.
            sbSql.AppendLine("CHECK_LINK,TAX1,'Credit' AS TranType,'" + clsConfig.codevals("CF109", 9) + "' TaxNo FROM SALE_H");
            sbSql.AppendLine("WHERE HDATE BETWEEN '" + ReportDateTime(From).ToString("yyyyMMdd") + "' AND '" + ReportDateTime(To).ToString("yyyyMMdd") + "'");
            if (!string.IsNullOrEmpty(InvNo)) { sbSql.AppendLine("AND CHECK_LINK LIKE '" + sqlInvNo + "%'"); }
            // Grouping with no aggregates collapses identical SALE_H rows, and the UNION then
            // removes any duplicates across both halves.
            sbSql.AppendLine("GROUP BY HDATE,CHECK_LINK,TAX1");

            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(sbSql.ToString(), dt, true, true);
            return dt;
        }
        #endregion 
    }
}
