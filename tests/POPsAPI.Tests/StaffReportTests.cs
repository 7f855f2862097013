/*
 * Integration tests for the ReportsRepository reports on servers, drivers, deliveries, service
 * providers and dining sections. Each test gets a fresh instance, whose constructor first clears
 * and then seeds the caption messages, two employees and a settings row. A test inserts sales for
 * one day in November 2026, calls a report, and checks its result tables by picking out rows by a
 * key column. Dispose removes all November 2026 sale rows and the rows with the 085… codes, so
 * each test starts from the same state. ProviderSales and Sections build shared fixtures, and more
 * than one test reads each of them.
 */
using System;
using System.Data;
using System.Linq;
using POPsAPI.Repositories;
using Xunit;

namespace POPsAPI.Tests
{
    /// <summary>Reports of staff, delivery, service providers and dining sections (November 2026;
    /// employees 8501/8502, provider, tables, floors, items and customers with codes 085…).</summary>
    [Collection("db")]
    public class StaffReportTests : IDisposable
    {
        public StaffReportTests()
        {
            // Clearing first removes rows left by a run that stopped before Dispose, so the
            // inserts below don't hit existing keys.
            Dispose();
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED3) VALUES ('FM', '101', '2')");
            // The reports take their text labels from these messages; the tests match against
            // them, e.g. "Cash", "Card", "Unpaid", "Credit", "Debit" and "Per minute".
            Database.Exec("INSERT INTO BAS_MESSAGE (MSG_ID, MSG) VALUES ('1584', 'Cash'), ('5198', 'Card'), ('6661', 'Provider delivery'), ('6672', 'Unpaid'), " +
                          "('6673', 'Credit'), ('6852', 'Debit'), ('6634', 'Per minute'), ('6635', 'Fixed'), ('6636', 'None')");
            Database.Exec("INSERT INTO EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME, Commission) VALUES ('8501', 'Min', 'Kim', 10), ('8502', 'Ara', 'Park', 0)");
        }

        /// <summary>
        /// xUnit calls this after each test, and the constructor calls it before seeding, so it
        /// must succeed when nothing is there to delete.
        /// </summary>
        public void Dispose()
        {
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'FM' AND BASD_CODE = '101'");
            Database.Exec("DELETE FROM BAS_MESSAGE WHERE MSG_ID IN ('1584', '5198', '6661', '6672', '6673', '6852', '6634', '6635', '6636')");
            Database.Exec("DELETE FROM EMPLOYEE WHERE EMPLOYEE_CODE IN ('8501', '8502')");
            // Every sale table is cleared by month prefix, so fixtures must keep their HDATE in
            // 202611 to be removed.
            foreach (string table in new[] { "SALE_H", "SALE_AC", "SALE_D", "SALE_DC", "SALE_DEL", "SPROVIDER_AC" })
                Database.Exec($"DELETE FROM {table} WHERE HDATE LIKE '202611%'");
            Database.Exec("DELETE FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE = '0851'; DELETE FROM ITEM WHERE ITEM_CODE = '085001'");
            Database.Exec("DELETE FROM TAB WHERE TAB_CODE IN ('0851', '0852'); DELETE FROM TAB_INFORMATION WHERE TAB_CODE IN ('0851', '0852'); DELETE FROM TAB_GROUP WHERE TABG_CODE IN ('0851', '0852')");
        }

        /// <summary>
        /// Single throws when no row or more than one row matches, so a duplicated or missing row
        /// fails the test; the cell is trimmed and compared as a string.
        /// </summary>
        static DataRow Row(DataTable table, string column, object value) =>
            table.Rows.Cast<DataRow>().Single(r => Convert.ToString(r[column]).Trim() == Convert.ToString(value));

        static decimal Dec(DataRow row, string column) => Convert.ToDecimal(row[column]);

        [Fact]
        public void SalesByEmployeeSplitsPaymentsByTypeAndTotalsNetSalesPerServer()
        {
            // Kim's check: 50 paid as 30 cash (2 off) and 20 card, with 5 tip and 4 tax; Park's: 10 cash with 1 tax; a delivery is left out.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, SERVER_EMPCODE, BUSI_TYPE, TAMT, TIP_AMT, TAX1, DC_AMT, REG_DATE) VALUES " +
                          "('20261102', '0001', '8501', 'D', 50, 5, 4, 2, '2026-11-02 12:00'), ('20261102', '0002', '8501', 'R', 9, 0, 0, 0, '2026-11-02 13:00'), " +
                          "('20261102', '0003', '8502', 'E', 10, 0, 1, 0, '2026-11-02 14:00')");
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT) VALUES ('20261102', '0001', 1, 'PY100', 30), ('20261102', '0001', 2, 'PY101', 20), " +
                          "('20261102', '0002', 1, 'PY100', 9), ('20261102', '0003', 1, 'PY100', 10)");
            Database.Exec("INSERT INTO SALE_DC (HDATE, HNO, SNO, BAS_DC, DC_AMT) VALUES ('20261102', '0001', 1, 'DC001', 2)");

            DataSet report = ReportsRepository.REP_SalesByEmployee("20261102", "20261102");

            DataTable byType = report.Tables[0], totals = report.Tables[1];
            // Three rows: Kim cash, Kim card and Park cash; delivery 0002 adds none.
            Assert.Equal(3, byType.Rows.Count);
            // Kim's discount of 2 and tip of 5 are expected on her cash row only; her card row
            // shows a tip of 0.
            DataRow kimCash = byType.Rows.Cast<DataRow>().Single(r => (string)r["EMPCODE"] == "8501" && (string)r["PAY_TYPE"] == "Cash");
            Assert.Equal(30m, Dec(kimCash, "AMT"));
            Assert.Equal(2m, Dec(kimCash, "DC_AMT"));
            Assert.Equal(5m, Dec(kimCash, "TIP_AMT"));
            Assert.Equal("Min Kim", kimCash["EMPNAME"]);
            DataRow kimCard = byType.Rows.Cast<DataRow>().Single(r => (string)r["EMPCODE"] == "8501" && (string)r["PAY_TYPE"] == "Card");
            Assert.Equal(20m, Dec(kimCard, "AMT"));
            Assert.Equal(0m, Dec(kimCard, "TIP_AMT"));

            // The second table has one TOTAL row per server.
            Assert.Equal(2, totals.Rows.Count);
            DataRow kim = Row(totals, "EMPCODE", "8501");
            Assert.Equal("TOTAL", kim["PAY_TYPE"]);
            Assert.Equal(43m, Dec(kim, "AMT"));
            Assert.Equal(50m, Dec(kim, "TOTAL_AMOUNT"));
            Assert.Equal(4m, Dec(kim, "TAX"));
            Assert.Equal(2, Convert.ToInt32(kim["CNT"]));
            Assert.Equal(9m, Dec(Row(totals, "EMPCODE", "8502"), "AMT"));
            // Passing an employee code narrows the totals to that server alone.
            Assert.Equal(1, ReportsRepository.REP_SalesByEmployee("20261102", "20261102", "8502").Tables[1].Rows.Count);
        }

        [Fact]
        public void DriverCommissionIsTheDriversRateOfTheCashKeptPerDelivery()
        {
            // Kim (10 %) delivered 0001 (30 paid, 5 change) and 0002 (paid 20 in a currency at rate 2); Park (0 %) delivered 0003.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, BUSI_TYPE, TAMT) VALUES ('20261103', '0001', 'R', 25), ('20261103', '0002', 'R', 10), ('20261103', '0003', 'R', 7)");
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT, CASH_PAID, CASH_CHANGE, CurrencyConvRate) VALUES " +
                          "('20261103', '0001', 1, 'PY100', 25, 30, 5, NULL), ('20261103', '0002', 1, 'PY100', 10, 20, 0, 2), ('20261103', '0003', 1, 'PY100', 7, 7, 0, NULL)");
            Database.Exec("INSERT INTO SALE_DEL (HDATE, HNO, DEL_EMPCODE) VALUES ('20261103', '0001', '8501'), ('20261103', '0002', '8501'), ('20261103', '0003', '8502')");

            DataSet report = ReportsRepository.REP_DriverCommission("20261103", "20261103");

            Assert.Equal(3, report.Tables[0].Rows.Count);
            // Receipt 0001: 30 paid minus 5 change keeps 25, and 10 % of 25 is 2.5.
            Assert.Equal(2.5m, Dec(Row(report.Tables[0], "ReceiptNumber", "202611030001"), "Commission"));
            DataRow kim = Row(report.Tables[1], "EmployeeCode", "8501");
            Assert.Equal("Kim", kim["LASTNAME"]);
            // Receipt 0002: 20 paid at rate 2 counts as 10, so Kim's takings are 25 + 10 = 35 and
            // her commission is 2.5 + 1 = 3.5 over 2 deliveries.
            Assert.Equal(35m, Dec(kim, "TOTAL_TAMT"));
            Assert.Equal(3.5m, Dec(kim, "TotalCommission"));
            Assert.Equal(2, Convert.ToInt32(kim["TOTAL"]));
            // Park's rate of 0 still gives a row, with commission 0.
            Assert.Equal(0m, Dec(Row(report.Tables[1], "EmployeeCode", "8502"), "TotalCommission"));
            Assert.Single(ReportsRepository.REP_DriverCommission("20261103", "20261103", "8502").Tables[1].Rows.Cast<DataRow>());
        }

        [Fact]
        public void DeliveryReportListsDeliveryOrdersWithTheirDriversAndCharges()
        {
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1) VALUES ('085001', 'Kabsa')");
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CHECK_LINK, BUSI_TYPE, AMT, TAX1, TAMT) VALUES " +
                          "('20261104', '0001', '2026110400001', 'R', 20, 2, 25), ('20261104', '0002', '2026110400002', 'R', 8, 0, 8), ('20261104', '0003', '2026110400003', 'E', 5, 0, 5)");
            Database.Exec("INSERT INTO SALE_DEL (HDATE, HNO, DEL_EMPCODE, DEL_CHARGE) VALUES ('20261104', '0001', '8501', 3), ('20261104', '0002', NULL, 0)");
            Database.Exec("INSERT INTO SALE_D (HDATE, HNO, SNO, LNO, ITEM_CODE, QTY, SPRICE) VALUES ('20261104', '0001', 1, 0, '085001', 2, 10)");

            DataSet report = ReportsRepository.REP_DeliveryReportDataSet("20261104", "20261104");

            DataTable orders = report.Tables[0];
            // Only the two 'R' orders are listed; the 'E' order 0003 is left out.
            Assert.Equal(2, orders.Rows.Count);
            DataRow first = Row(orders, "RECEIPT_NO", "20261104-00001");
            Assert.Equal("Min Kim", first["NAME"]);
            Assert.Equal(3m, Dec(first, "DEL_CHARGE"));
            Assert.Equal(25m, Dec(first, "TAMT"));
            // An order with no driver still appears, with a null NAME.
            Assert.Equal(DBNull.Value, Row(orders, "RECEIPT_NO", "20261104-00002")["NAME"]);
            DataRow line = Assert.Single(report.Tables[1].Rows.Cast<DataRow>());
            Assert.Equal("Kabsa", line["NAME1"]);
            // The single item line totals QTY 2 × SPRICE 10 = 20.
            Assert.Equal(20m, Dec(line, "TOTAL"));
            // Filtering by driver 8501 leaves only order 0001.
            Assert.Single(ReportsRepository.REP_DeliveryReportDataSet("20261104", "20261104", EmployeeCode: "8501").Tables[0].Rows.Cast<DataRow>());
        }

        /// <summary>Provider 0851 (account PY185, 10 % commission, 1 % on cash, 2 on credit, 3 on debit, 1.5 delivery charge):
        /// 30 paid to the shop, 20 by credit and 15 by debit through the provider, and an 8 payment that was cancelled.</summary>
        static void ProviderSales()
        {
            // The rates are stored as fractions, so 0.1 stands for the 10 % in the summary.
            Database.Exec("INSERT INTO SERVICE_PROVIDER (SPROVIDER_CODE, NAME, AccountCode, Percentage, CashPercent, CreditPercent, DebitPercent, DelCharge) " +
                          "VALUES ('0851', 'Talabat85', 'PY185', 0.1, 0.01, 0.02, 0.03, 1.5)");
            // Order 0004 has TAMT 0 and a payment of 8 reversed by -8, and is the cancelled one.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CHECK_LINK, SPROVIDER_CODE, BUSI_TYPE, PAID, PAYCARD, TAMT) VALUES " +
                          "('20261105', '0001', '2026110500001', '0851', 'A', 0, NULL, 30), ('20261105', '0002', '2026110500002', '0851', 'A', 1, 1, 20), " +
                          "('20261105', '0003', '2026110500003', '0851', 'A', 1, 2, 15), ('20261105', '0004', '2026110500004', '0851', 'A', 0, NULL, 0)");
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT, CANCEL_SNO) VALUES ('20261105', '0001', 1, 'PY100', 30, 0), " +
                          "('20261105', '0002', 1, 'PY185', 20, 0), ('20261105', '0003', 1, 'PY185', 15, 0), ('20261105', '0004', 1, 'PY100', 8, 0), ('20261105', '0004', 2, 'PY100', -8, 1)");
            // Only order 0001 has a driver, Park.
            Database.Exec("INSERT INTO SALE_DEL (HDATE, HNO, DEL_EMPCODE) VALUES ('20261105', '0001', '8502')");
        }

        [Fact]
        public void ProviderSalesAreSplitIntoPaidToUsCreditAndDebitWithTheOrderList()
        {
            ProviderSales();

            DataSet report = ReportsRepository.REP_SProviderSalesDetails("20261105", "20261105", "0851");

            DataRow header = Assert.Single(report.Tables["Header"].Rows.Cast<DataRow>());
            Assert.Equal("Talabat85", header["NAME"]);
            Assert.Equal(30m, Dec(header, "LocallyPayment"));
            Assert.Equal(20m, Dec(header, "CreditPayment"));
            Assert.Equal(15m, Dec(header, "DebitPayment"));
            // This report counts all four orders, the cancelled 0004 included, unlike the balance
            // report below.
            Assert.Equal(4, Convert.ToInt32(header["OrdersCount"]));
            DataTable details = report.Tables["Details"];
            Assert.Equal(4, details.Rows.Count);
            DataRow delivered = Row(details, "CheckNo", "20261105-00001");
            // Order 0001 is unpaid (PAID 0) and has a driver, and it is expected as a provider
            // delivery handled by Ara Park.
            Assert.Equal("Provider delivery", delivered["OrderType"]);
            Assert.Equal("Ara Park", delivered["DeliveryPerson"]);
            Assert.Equal("Unpaid", delivered["PaymentStatus"]);
            Assert.Equal("Credit", Row(details, "CheckNo", "20261105-00002")["PaymentStatus"]);
            Assert.Equal("Debit", Row(details, "CheckNo", "20261105-00003")["PaymentStatus"]);
        }

        [Fact]
        public void ProviderOrdersAreCountedInTheRequestedDaysOnly()
        {
            ProviderSales();

            DataSet report = ReportsRepository.REP_SProviderSalesDetails("20261106", "20261106", "0851");

            // A day without orders still yields one header row, with a count of 0.
            Assert.Equal(0, Convert.ToInt32(Assert.Single(report.Tables["Header"].Rows.Cast<DataRow>())["OrdersCount"]));
        }

        [Fact]
        public void ProviderPaidOnlyThroughItsAccountHasItsRowWhenAskedForByCode()
        {
            ProviderSales();
            // After this only the PY185 account lines remain, so the provider has no payments at
            // the shop.
            Database.Exec("DELETE FROM SALE_AC WHERE HDATE = '20261105' AND PAY_TYPE = 'PY100'");

            DataRow row = Assert.Single(ReportsRepository.REP_SProviderSalesSum("20261105", "20261105", "0851").Rows.Cast<DataRow>());
            // Asking by provider code still returns its row, carrying the 20 credit payment.
            Assert.Equal(20m, Dec(row, "CreditPayment"));
        }

        [Fact]
        public void ProviderBalanceChargesTheRatesOnTheTakingsAndListsSettlements()
        {
            ProviderSales();
            // Only the first settlement's range 1101–1105 covers the requested day; the 99 one
            // covers 1106–1109.
            Database.Exec("INSERT INTO SPROVIDER_AC (HDATE, HNO, SPROVIDER_CODE, PAY_TYPE, APPAMT, RangeFrom, RangeTo, ReceivedBy) VALUES " +
                          "('20261110', '0001', '0851', 'PY100', 12, '20261101', '20261105', 'Ali'), ('20261110', '0002', '0851', 'PY100', 99, '20261106', '20261109', 'Ali')");

            DataSet report = ReportsRepository.REP_SPROVIDERBalDetails("20261105", "20261105", "0851");

            DataRow header = Assert.Single(report.Tables["Header"].Rows.Cast<DataRow>());
            // 30 + 20 + 15 = 65; the cancelled order nets to 0 and is not among the 3 orders
            // counted.
            Assert.Equal(65m, Dec(header, "TotalAmount"));
            Assert.Equal(3, Convert.ToInt32(header["OrdersCount"]));
            // 3 orders × 1.5 = 4.5.
            Assert.Equal(4.5m, Dec(header, "DelCharge"));
            Assert.Equal(12m, Dec(header, "Settlement"));
            // Commission 65 × 0.1 = 6.5; cash 30 × 0.01 = 0.3, credit 20 × 0.02 = 0.4, debit 15 ×
            // 0.03 = 0.45.
            Assert.Equal(6.5m, Dec(header, "ProviderCharge"));
            Assert.Equal(0.3m, Dec(header, "CashPayCharge"));
            Assert.Equal(0.4m, Dec(header, "CreditCharge"));
            Assert.Equal(0.45m, Dec(header, "DebitCharge"));
            // The details list only the settlement inside the range, with its PY100 pay type shown
            // as "Cash".
            DataRow settlement = Assert.Single(report.Tables["Details"].Rows.Cast<DataRow>());
            Assert.Equal(12m, Dec(settlement, "APPAMT"));
            Assert.Equal("Cash", settlement["PayType"]);
        }

        /// <summary>Floors Terrace (0851, table 0851, charged per minute) and Hall (0852, table 0852, no charge).</summary>
        static void Sections()
        {
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1) VALUES ('085001', 'Kabsa')");
            Database.Exec("INSERT INTO TAB_GROUP (TABG_CODE, NAME) VALUES ('0851', 'Terrace'), ('0852', 'Hall')");
            Database.Exec("INSERT INTO TAB (TAB_CODE, NAME) VALUES ('0851', 'T1'), ('0852', 'H1')");
            // CHARGETYPE 1 marks the per-minute Terrace table and 0 the Hall table without a
            // charge.
            Database.Exec("INSERT INTO TAB_INFORMATION (TAB_CODE, TABG_CODE, CHARGETYPE) VALUES ('0851', '0851', 1), ('0852', '0852', 0)");
            // Check 0004 is an 'E' order on table 1000, which has no section rows, so the section
            // reports are expected to ignore it.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CHECK_LINK, TAB_CODE, BUSI_TYPE, TAMT, TABLE_CHARGE, FIRST_DATE, REG_DATE) VALUES " +
                          "('20261108', '0001', '2026110800001', '0851', 'D', 40, 5, '2026-11-08 12:00', '2026-11-08 12:45'), " +
                          "('20261108', '0002', '2026110800002', '0851', 'D', 20, 0, '2026-11-08 13:00', '2026-11-08 13:30'), " +
                          "('20261108', '0003', '2026110800003', '0852', 'D', 30, 0, '2026-11-08 14:00', '2026-11-08 14:30'), " +
                          "('20261108', '0004', '2026110800004', '1000', 'E', 9, 0, '2026-11-08 15:00', '2026-11-08 15:05')");
            // Each check is paid its TAMT plus its table charge in one cash line, e.g. 40 + 5 = 45
            // for 0001.
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT) SELECT HDATE, HNO, 1, 'PY100', TAMT + TABLE_CHARGE FROM SALE_H WHERE HDATE = '20261108'");
            // Each check gets one Kabsa line priced at its TAMT, which gives the MENU column.
            Database.Exec("INSERT INTO SALE_D (HDATE, HNO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, SPRICE) SELECT HDATE, HNO, 1, 0, '085001', '085001', 1, TAMT FROM SALE_H WHERE HDATE = '20261108'");
        }

        [Fact]
        public void DineInSectionsTotalTheirChecksWithTableCharges()
        {
            Sections();

            DataSet report = ReportsRepository.REP_SalesByDineInSections("20261108", "20261108");

            DataTable checks = report.Tables[0];
            // Three dine-in checks; the 'E' check 0004 is left out.
            Assert.Equal(3, checks.Rows.Count);
            DataRow first = Row(checks, "RECEIPT_NUMBER", "20261108-00001");
            Assert.Equal("T1", first["NAME"]);
            Assert.Equal("Kabsa", first["MENU"]);
            // The check total includes the table charge: 40 + 5 = 45.
            Assert.Equal(45m, Dec(first, "TAMT"));
            DataTable sections = report.Tables[1];
            // Terrace totals 45 + 20 = 65 over 2 checks; Hall has check 0003 at 30.
            Assert.Equal(65m, Dec(Row(sections, "NAME", "Terrace"), "TAMT"));
            Assert.Equal(2, Convert.ToInt32(Row(sections, "NAME", "Terrace")["TOTAL"]));
            Assert.Equal(30m, Dec(Row(sections, "NAME", "Hall"), "TAMT"));

            // Passing floor code 0852 narrows both tables to Hall.
            DataSet hall = ReportsRepository.REP_SalesByDineInSections("20261108", "20261108", "0852");
            Assert.Equal("20261108-00003", Assert.Single(hall.Tables[0].Rows.Cast<DataRow>())["RECEIPT_NUMBER"]);
            Assert.Equal("Hall", Assert.Single(hall.Tables[1].Rows.Cast<DataRow>())["NAME"]);
        }

        [Fact]
        public void TableChargesListOnlyChargedChecksWithTheirTypeAndMinutes()
        {
            Sections();

            DataSet report = ReportsRepository.REP_TableChargesBySections("20261108", "20261108");

            // Only check 0001 has a non-zero table charge, so it is the only one listed.
            DataRow charged = Assert.Single(report.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal("20261108-00001", charged["RECEIPT_NUMBER"]);
            Assert.Equal("Per minute", charged["CHARGE_TYPE"]);
            Assert.Equal(5m, Dec(charged, "TABLE_CHARGE"));
            // The duration is the minutes from FIRST_DATE 12:00 to REG_DATE 12:45, which is 45.
            Assert.Equal(45, Convert.ToInt32(charged["Duration"]));
            DataRow terrace = Assert.Single(report.Tables[1].Rows.Cast<DataRow>());
            Assert.Equal("Terrace", terrace["NAME"]);
            // The section total adds up the charges of the listed checks, here just 5 for Terrace.
            Assert.Equal(5m, Dec(terrace, "TABLE_CHARGE"));
        }
    }
}
