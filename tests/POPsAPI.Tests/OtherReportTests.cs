/*
 * Checks the report queries of ReportsRepository against small seeded rows: tax totals and
 * comparisons, cash movements, drawer openings, expenses, inventory usage, profit and loss,
 * automatic purchase orders, customer sales and evaluations, and the accounting integration log.
 * Each test inserts only what its report reads, calls the report and asserts totals worked out
 * from those inserts. The constructor clears and reseeds shared lookup rows (labels, an employee,
 * three customers), and Dispose deletes every row the tests can write, matched by code prefixes,
 * the month's HDATE prefix and log ids from 8501 up. The class shares the "db" collection, so
 * xUnit does not run it in parallel with other classes in that collection.
 */
using System;
using System.Data;
using System.Linq;
using Models.Enum;
using POPsAPI.Repositories;
using Xunit;

namespace POPsAPI.Tests
{
    /// <summary>Reports of tax, cash, inventory, customers and the accounting log (February 2026;
    /// customers, items, category, account and POS with codes 085…, log ids 8501…).</summary>
    [Collection("db")]
    public class OtherReportTests : IDisposable
    {
        /// <summary>
        /// Message ids whose labels the reports read; Dispose deletes exactly this list, so a new
        /// label seeded in the constructor must also be added here or it will survive between
        /// tests.
        /// </summary>
        const string Messages = "'5164', '1917', '5399', '2095', '2096', '1983', '1981', '1984', '1947', '1948'";

        public OtherReportTests()
        {
            // Runs the cleanup first so rows left by an aborted earlier run cannot break the
            // inserts that follow or add to the totals.
            Dispose();
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED3) VALUES ('FM', '101', '2')");
            Database.Exec("INSERT INTO BAS_MESSAGE (MSG_ID, MSG) VALUES ('5164', 'Purchases'), ('1917', 'Sales'), ('5399', 'Start'), ('2095', 'Pay in'), ('2096', 'Pay out'), " +
                          "('1983', 'Refund'), ('1981', 'Sale'), ('1984', 'No sale'), ('1947', 'Female'), ('1948', 'Male')");
            // The one employee that cash, drawer, expense and log rows point at through
            // REG_EMPCODE or EmpCode; reports show them joined as first and last name.
            Database.Exec("INSERT INTO EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME) VALUES ('8501', 'Min', 'Kim')");
            // Customer 08500001 is type 0 with SEX 'W' and 10 points added, 3 used; 08500002 is
            // type 1, the purchase vendor with a tax number; 08500003 is type 0 with no SEX
            // recorded.
            Database.Exec("INSERT INTO CUSTOMER (CUSTOMER_CODE, CUSTOMERTYPE, FIRSTNAME, LASTNAME, TaxNo, SEX, ADDPOINT, USEPOINT) VALUES " +
                          "('08500001', 0, 'Jo', 'Lee', NULL, 'W', 10, 3), ('08500002', 1, NULL, 'Almarai', '300123', NULL, 0, 0), ('08500003', 0, 'Su', 'Han', NULL, NULL, 0, 0)");
        }

        public void Dispose()
        {
            // AND binds tighter than OR in SQL, so this removes the FM/101 row or any of the CF
            // rows 101, 102, 103 and 109 that single tests add.
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'FM' AND BASD_CODE = '101' OR BASH_CODE = 'CF' AND BASD_CODE IN ('101', '102', '103', '109')");
            Database.Exec($"DELETE FROM BAS_MESSAGE WHERE MSG_ID IN ({Messages})");
            Database.Exec("DELETE FROM EMPLOYEE WHERE EMPLOYEE_CODE = '8501'; DELETE FROM CUSTOMER WHERE CUSTOMER_CODE LIKE '085000%'");
            // Transaction tables are cleared by HDATE prefix, which removes every row of the test
            // month, including rows other code may have written for that month.
            foreach (string table in new[] { "SALE_H", "SALE_D", "SAH", "SAD", "CASH", "CASHDRAW_LOG", "EXPENSE" })
                Database.Exec($"DELETE FROM {table} WHERE HDATE LIKE '202602%'");
            Database.Exec("DELETE FROM ITEM WHERE ITEM_CODE LIKE '0850%'; DELETE FROM ITEM_CATEGORY WHERE CATEGORY_CODE = '0851'; DELETE FROM ITEM_RECIPE WHERE RECIPE_CODE LIKE '0850%'; DELETE FROM ITEM_SIZE WHERE ItemCode LIKE '0850%'");
            Database.Exec("DELETE FROM IV WHERE ITEM_CODE LIKE '0850%'; DELETE FROM IV_SALE WHERE SH_LINK LIKE '202602%'; DELETE FROM POS WHERE POS_ID = '85'; DELETE FROM ACCOUNT WHERE ACCOUNT_CODE = '0851'");
            Database.Exec("DELETE FROM CUSTOMER_EVALUATION WHERE QuesID IN (8501, 8502); DELETE FROM QuestionsTbl WHERE ID IN (8501, 8502)");
            // Every accounting log table is cleared from log id 8501 up, the range the log test
            // uses.
            foreach (string table in new[] { "LOG_H", "LOG_INVOICE", "LOG_HA", "LOGMSG" })
                Database.Exec($"DELETE FROM ACT_SYS_INTEGRATION_{table} WHERE LogID >= 8501");
        }

        /// <summary>
        /// Finds the single row whose column text, trimmed, equals the value's text; Single throws
        /// if none or several rows match, so each lookup also asserts uniqueness.
        /// </summary>
        static DataRow Row(DataTable table, string column, object value) =>
            table.Rows.Cast<DataRow>().Single(r => Convert.ToString(r[column]).Trim() == Convert.ToString(value));

        /// <summary>
        /// Convert.ToDecimal throws on DBNull, so this only suits columns the report fills.
        /// </summary>
        static decimal Dec(DataRow row, string column) => Convert.ToDecimal(row[column]);

        /// <summary>Sales of 100 (tax 15, surcharge tax 1) and 50 (tax 7.5); a purchase from Almarai of 2 packs of 12 for 40 plus 6 VAT.</summary>
        static void TaxedSalesAndPurchases()
        {
            // Tax on the two sales is 15 + 7.5 = 22.5, plus surcharge tax 1 on the first; nets are
            // 100 + 50 = 150.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CHECK_LINK, AMT, TAX1, SURCHARGE_TAX) VALUES ('20260201', '0001', '2026020100001', 100, 15, 1), ('20260201', '0002', '2026020100002', 50, 7.5, 0)");
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1) VALUES ('085002', 'Milk')");
            // Only the type '23' document is a VAT purchase; the type '80' row, amount 3 with no
            // customer, is there to show it is left out of purchase totals and the vendor list.
            Database.Exec("INSERT INTO SAH (HTYPE, HDATE, HNO, CUSTOMER_CODE, InvNo, AMT, VAT, MISU) VALUES ('23', '20260202', '0001', '08500002', 'INV-77', 40, 6, 46), " +
                          "('80', '20260202', '0002', NULL, NULL, 3, 0, 0)");
            // One line of 2 packs of 12 at 24 a pack, so 24 units at 2 each, amount 40 and VAT 6.
            Database.Exec("INSERT INTO SAD (HTYPE, HDATE, HNO, SNO, ITEM_CODE, QTY, PACKSIZE, PRICE, TAXRATE, VAT, AMT) VALUES ('23', '20260202', '0001', 1, '085002', 2, 12, 24, 0.15, 6, 40)");
        }

        [Fact]
        public void TaxReportsTotalSalesTaxAndPurchaseVatByVendor()
        {
            TaxedSalesAndPurchases();

            // The sales total takes both sales and counts surcharge tax: VAT 15 + 7.5 + 1 = 23.5
            // and total 150 + 23.5 = 173.5.
            DataRow sales = Assert.Single(ReportsRepository.REP_SalesTaxTotal("20260201", "20260202").Rows.Cast<DataRow>());
            Assert.Equal(150m, Dec(sales, "NetAmount"));
            Assert.Equal(23.5m, Dec(sales, "Vat"));
            Assert.Equal(173.5m, Dec(sales, "TotalAmount"));
            // Only the type '23' purchase counts: 40 net, 6 VAT, 46 total; the type '80' row's 3
            // is not added.
            DataRow purchases = Assert.Single(ReportsRepository.REP_PurchaseTaxTotal("20260201", "20260202").Rows.Cast<DataRow>());
            Assert.Equal(40m, Dec(purchases, "NetAmount"));
            Assert.Equal(6m, Dec(purchases, "VAT"));
            Assert.Equal(46m, Dec(purchases, "TotalAmount"));

            // The vendor report returns two tables: vendors in the first, their purchase lines in
            // the second.
            DataSet vendors = ReportsRepository.REP_PurchaseTaxVendor("20260201", "20260202");
            DataRow vendor = Assert.Single(vendors.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal("Almarai", vendor["LASTNAME"]);
            Assert.Equal("300123", vendor["TaxNo"]);
            DataRow line = Assert.Single(vendors.Tables[1].Rows.Cast<DataRow>());
            // The line is reported in units, not packs: quantity 2 × 12 = 24 and price 24 / 12 =
            // 2.
            Assert.Equal(24m, Dec(line, "QTY"));
            Assert.Equal(2m, Dec(line, "PRICE"));
            Assert.Equal("Milk", line["NAME1"]);
            // Filtering by an invoice number that no purchase carries leaves the lines table
            // empty.
            Assert.Empty(ReportsRepository.REP_PurchaseTaxVendor("20260201", "20260202", InvNo: "INV-8").Tables[1].Rows);
        }

        [Fact]
        public void SalesTaxNetAmountIsTheOrdersAmountAfterItsLineDiscounts()
        {
            // Uses today's date because the orders SalesTests creates are dated now, not in the
            // seeded month.
            string day = DateTime.Now.ToString("yyyyMMdd");
            // An empty day gives a non-decimal NetAmount, read as 0 so the difference below still
            // works.
            decimal NetAmount() => ReportsRepository.REP_SalesTaxTotal(day, day).Rows[0]["NetAmount"] is decimal net ? net : 0;
            // The using block runs the SalesTests setup and its Dispose cleanup around the order
            // this test closes.
            using (new SalesTests())
            {
                // Takes the before value so any sales already on today's date do not affect the
                // asserted difference.
                decimal before = NetAmount();

                SalesTests.ClosedWithLineDiscount("61014");

                // The closed order must add exactly 16 to the day's net amount, the amount after
                // its line discounts.
                Assert.Equal(16m, NetAmount() - before);
            }
        }

        [Fact]
        public void TaxComparisonSetsPurchaseVatAgainstTheFirstSalesTaxOnly()
        {
            TaxedSalesAndPurchases();
            // CF/101 gives the sales tax rate 15 and account 2200; CF/109 gives the tax number
            // shown on sales lines.
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED1, FILED2, FILED9) VALUES ('CF', '101', '2200', '15', NULL), ('CF', '109', NULL, NULL, 'VAT-9')");

            // One summary row per transaction type, labelled through messages 5164 and 1917.
            DataTable compare = ReportsRepository.REP_TAXCompareTotal("20260201", "20260202");

            Assert.Equal(2, compare.Rows.Count);
            Assert.Equal(6m, Dec(Row(compare, "TranType", "Purchases"), "VAT"));
            DataRow sales = Row(compare, "TranType", "Sales");
            // Surcharge tax is left out here, unlike the sales tax total: VAT 15 + 7.5 = 22.5 and
            // total 150 + 22.5 = 172.5.
            Assert.Equal(22.5m, Dec(sales, "VAT"));
            Assert.Equal(172.5m, Dec(sales, "TotalAmount"));

            // Three lines: the one VAT purchase and the two sales, with the type '80' row again
            // left out.
            DataTable lines = ReportsRepository.REP_TaxCompare("20260201", "20260202");
            Assert.Equal(3, lines.Rows.Count);
            // The purchase line is typed Debit and carries the vendor's tax number from its
            // customer row.
            DataRow purchase = Row(lines, "TranType", "Debit");
            Assert.Equal(15m, Dec(purchase, "TAXRATE"));
            Assert.Equal(6m, Dec(purchase, "TotalAmt"));
            Assert.Equal("300123", purchase["TaxNo"]);
            // Sale lines are keyed by CHECK_LINK as invoice number and take rate, account and tax
            // number from the CF rows.
            DataRow sale = Row(lines, "InvNo", "2026020100002");
            Assert.Equal(15m, Dec(sale, "TAXRATE"));
            Assert.Equal(7.5m, Dec(sale, "TotalAmt"));
            Assert.Equal("VAT-9", sale["TaxNo"]);
            Assert.Equal("2200", sale["Account"]);
        }

        [Fact]
        public void CashInOutListsLabelledMovementsPerTillAndDropsThoseThatCancelOut()
        {
            Database.Exec("INSERT INTO POS (POS_ID, NAME) VALUES ('85', 'Front')");
            Database.Exec("INSERT INTO ACCOUNT (ACCOUNT_CODE, NAME, CUSTTYPE) VALUES ('0851', 'Supplies', 'E')");
            // Seven rows: a pay in of 20, two identical pay outs of 7.5, a pay out of 5 and its
            // reversal of -5, a type '4' of 3 and a type '3' of 2 with no till.
            Database.Exec("INSERT INTO CASH (HDATE, HNO, CASHBOX, REG_DATE, CASH_TYPE, AMT, ACCOUNT_CODE, REG_EMPCODE, REMA, POS_ID) VALUES " +
                          "('20260203', '0001', 'CB100', '2026-02-03 09:00', '1', 20, '0851', '8501', 'float', '85'), ('20260203', '0001', 'CB100', '2026-02-03 10:00', '2', 7.5, '0851', '8501', 'soap', '85'), " +
                          "('20260203', '0001', 'CB100', '2026-02-03 10:00', '2', 7.5, '0851', '8501', 'soap', '85'), ('20260203', '0001', 'CB100', '2026-02-03 11:00', '2', 5, '0851', '8501', 'oops', '85'), " +
                          "('20260203', '0001', 'CB100', '2026-02-03 11:00', '2', -5, '0851', '8501', 'oops', '85'), ('20260203', '0001', 'CB100', '2026-02-03 12:00', '4', 3, NULL, '8501', NULL, '85'), " +
                          "('20260203', '0001', 'CB100', '2026-02-03 13:00', '3', 2, NULL, '8501', NULL, NULL)");

            // Identical movements are summed into one row and rows whose sum is 0 are dropped, so
            // seven inserts give four rows.
            DataTable cash = ReportsRepository.REP_CashInOut("20260203", "20260203");

            Assert.Equal(4, cash.Rows.Count);
            // The two 7.5 soap rows become one of 15, labelled from message 2096 and joined to
            // account, till and employee names.
            DataRow payOut = Row(cash, "REMA", "soap");
            Assert.Equal("Pay out", payOut["CTYPE"]);
            Assert.Equal(15m, Dec(payOut, "AMT"));
            Assert.Equal("Supplies", payOut["ACCOUNT_NAME"]);
            Assert.Equal("Front", payOut["COUNTER"]);
            Assert.Equal("Min Kim", payOut["EMP"]);
            // HDATE comes back as a date value, not the stored text.
            Assert.Equal(new DateTime(2026, 2, 3), payOut["HDATE"]);
            Assert.Equal("Pay in", Row(cash, "REMA", "float")["CTYPE"]);
            // Type '4' is labelled from message 1983, while type '3' has no seeded label and comes
            // back as DBNull.
            Assert.Equal("Refund", cash.Rows.Cast<DataRow>().Single(r => Dec(r, "AMT") == 3m)["CTYPE"]);
            Assert.Equal(DBNull.Value, cash.Rows.Cast<DataRow>().Single(r => Dec(r, "AMT") == 2m)["CTYPE"]);
            // Filtering by till name drops the movement with no POS_ID, so 4 becomes 3; "ALL"
            // applies no till filter.
            Assert.Equal(3, ReportsRepository.REP_CashInOut("20260203", "20260203", "Front").Rows.Count);
            Assert.Equal(4, ReportsRepository.REP_CashInOut("20260203", "20260203", "ALL").Rows.Count);
        }

        [Fact]
        public void DrawerOpeningsAndExpensesAreListedAndSummedByPeriod()
        {
            Database.Exec("INSERT INTO POS (POS_ID, NAME) VALUES ('85', 'Front')");
            // OPEN_TYPE 0 and 1 are labelled from messages 1981 and 1984; the second opening
            // carries a note.
            Database.Exec("INSERT INTO CASHDRAW_LOG (HDATE, REG_DATE, POSID, OPEN_TYPE, REG_EMPCODE, NOTE) VALUES " +
                          "('20260204', '2026-02-04 09:00', '85', 0, '8501', NULL), ('20260204', '2026-02-04 10:00', '85', 1, '8501', 'change')");
            Database.Exec("INSERT INTO ACCOUNT (ACCOUNT_CODE, NAME, CUSTTYPE) VALUES ('0851', 'Supplies', 'E')");
            Database.Exec("INSERT INTO EXPENSE (HDATE, AMT, TAX, ACCOUNT_CODE, REG_EMPCODE, InvNo) VALUES " +
                          "('20260204', 10, 1.5, '0851', '8501', 'E-1'), ('20260205', 20, 3, '0851', '8501', 'E-2')");

            DataTable opens = ReportsRepository.REP_DrawerOpen("20260204", "20260204");
            // The rows must come back in this order, the opening at 9:00 before the one at 10:00.
            Assert.Equal(new[] { "Sale", "No sale" }, opens.Rows.Cast<DataRow>().Select(r => (string)r["TYPE"]));
            Assert.Equal("Front", opens.Rows[1]["NAME"]);
            Assert.Equal("change", opens.Rows[1]["NOTE"]);

            // With no period arguments expenses are listed one row per entry, TOTAL being AMT plus
            // TAX: 10 + 1.5 = 11.5.
            DataTable expenses = ReportsRepository.REP_Expense("20260204", "20260205", null, null);
            Assert.Equal(2, expenses.Rows.Count);
            Assert.Equal(11.5m, Dec(Row(expenses, "InvNo", "E-1"), "TOTAL"));
            Assert.Equal("Supplies", Row(expenses, "InvNo", "E-2")["AccountName"]);
            // Grouped by month the two entries fold into one row: 11.5 + (20 + 3) = 34.5.
            DataRow month = Assert.Single(ReportsRepository.REP_Expense("20260201", "20260228", 2, SelectedPeriodTabEnum.MONTH).Rows.Cast<DataRow>());
            Assert.Equal("202602", month["Period"]);
            Assert.Equal(34.5m, Dec(month, "TOTAL"));
        }

        [Fact]
        public void InventoryUsageCostsRecipesAtTheLatestPackPriceAndItemsAtTheirCost()
        {
            // Bread (3 sold) takes 0.5 flour each; flour was bought last at 12 for a pack of 4. A cola can (2 sold) costs 0.5 and was never bought.
            Database.Exec("INSERT INTO ITEM_CATEGORY (CATEGORY_CODE, CATEGORY_NAME, CATEGORY_TYPE) VALUES ('0851', 'Dry', 'I')");
            // Flour's own COST of 1 is not what the report uses for it, while the cola can's 0.5
            // is.
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1, CATEGORY_CODE, COST) VALUES ('085002', 'Flour', '0851', 1), ('085003', 'Bread', '0851', 0), ('085004', 'Cola can', '0851', 0.5)");
            // Bread uses 0.5 flour per unit, with an empty size code.
            Database.Exec("INSERT INTO ITEM_RECIPE (RECIPE_CODE, ItemSize, ITEM_CODE, IVCONVERT) VALUES ('085003', '', '085002', 0.5)");
            // Two flour purchases of a pack of 4, at 8 and then 12; only the later one sets the
            // unit cost, 12 / 4 = 3.
            Database.Exec("INSERT INTO SAD (HTYPE, HDATE, HNO, SNO, ITEM_CODE, QTY, PACKSIZE, PRICE) VALUES ('23', '20260201', '0001', 1, '085002', 1, 4, 8), ('23', '20260202', '0001', 1, '085002', 1, 4, 12)");
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CHECK_LINK) VALUES ('20260204', '0001', '2026020400001')");
            Database.Exec("INSERT INTO SALE_D (HDATE, HNO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, SPRICE) VALUES " +
                          "('20260204', '0001', 1, 0, '085003', '085003', 3, 2), ('20260204', '0001', 2, 0, '085004', '085004', 2, 1.5)");
            // Stock movements are stored negative: 3 breads × 0.5 = -1.5 flour as recipe usage,
            // and -2 cola cans used directly.
            Database.Exec("INSERT INTO IV_SALE (SH_LINK, SNO, LNO, TNO, ITEM_CODE, QTY, IVTYPE) VALUES ('202602040001', 1, 0, 0, '085002', -1.5, 'R'), ('202602040001', 2, 0, 0, '085004', -2, 'I')");

            DataSet usage = ReportsRepository.REP_InvUsage("20260204", "20260204");

            // Only the one category with usage is listed in the first table.
            Assert.Equal("Dry", Assert.Single(usage.Tables[0].Rows.Cast<DataRow>())["InvCategoryName"]);
            DataTable lines = usage.Tables[1];
            Assert.Equal(2, lines.Rows.Count);
            DataRow flour = Row(lines, "InvItem", "Flour");
            Assert.Equal("Bread", flour["ItemName"]);
            // The receipt number joins the sale date and the number padded to five digits.
            Assert.Equal("20260204-00001", flour["RECEIPT_NUMBER"]);
            Assert.Equal(3m, Dec(flour, "ItemQty"));
            // Usage is reported positive: 1.5 flour for 3 breads, costing 1.5 × 3 = 4.5, not 1.5 ×
            // 1 from the item cost or 1.5 × 2 from the earlier price.
            Assert.Equal(1.5m, Dec(flour, "InvQty"));
            Assert.Equal(4.5m, Dec(flour, "Cost"));
            DataRow cola = Row(lines, "InvItem", "Cola can");
            // The can was never bought, so its cost falls back to the item cost: 2 × 0.5 = 1.
            Assert.Equal(2m, Dec(cola, "InvQty"));
            Assert.Equal(1m, Dec(cola, "Cost"));
        }

        [Fact]
        public void ProfitAndLossTakesIncludedTaxOutOfThePriceAndCostsSizesAtTheirSizeCost()
        {
            // Tea: 2 at 5, cost 1 each; juice (size SZ1, cost 3): 2 at 11.50 with the 15 % tax included.
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED2) VALUES ('CF', '101', '15'), ('CF', '102', '0'), ('CF', '103', '0')");
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1) VALUES ('085006', 'Tea'), ('085007', 'Juice'); INSERT INTO ITEM_SIZE (ItemCode, SizeCode, Cost) VALUES ('085007', 'SZ1', 3)");
            // Tea is type '0' with COST 1; juice is type '2' with COST 0 and size SZ1.
            Database.Exec("INSERT INTO SALE_D (HDATE, HNO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, SPRICE, COST, TAXTYPE1, ItemSize) VALUES " +
                          "('20260209', '0001', 1, 0, '085006', '085006', 2, 5, 1, '0', NULL), ('20260209', '0001', 2, 0, '085007', '085007', 2, 11.5, 0, '2', 'SZ1')");

            DataTable lines = ReportsRepository.REP_PROFIT_LOSS_REPORT("20260209", "20260209");

            DataRow tea = Row(lines, "NAME1", "Tea"), juice = Row(lines, "NAME1", "Juice");
            // Tea: total 2 × 5 = 10, profit 10 − 2 = 8, margin 8 / 10 = 80 %.
            Assert.Equal(10m, Dec(tea, "TOTAL"));
            Assert.Equal(8m, Dec(tea, "PROFIT"));
            Assert.Equal(80m, Dec(tea, "MARGIN"));
            // Juice: 11.5 / 1.15 = 10 a unit, so total 20; cost comes from ITEM_SIZE, 2 × 3 = 6,
            // not from SALE_D's 0; margin (20 − 6) / 20 = 70 %.
            Assert.Equal(10m, Math.Round(Dec(juice, "PRICE"), 2));
            Assert.Equal(20m, Math.Round(Dec(juice, "TOTAL"), 2));
            Assert.Equal(6m, Dec(juice, "COST"));
            Assert.Equal(70m, Math.Round(Dec(juice, "MARGIN"), 2));
            // Grouped by month: total 10 + 20 = 30 and profit 8 + 14 = 22.
            DataRow month = Assert.Single(ReportsRepository.REP_PROFIT_LOSS_REPORT("20260201", "20260228", 2, SelectedPeriodTabEnum.MONTH).Rows.Cast<DataRow>());
            Assert.Equal("202602", month["Period"]);
            Assert.Equal(30m, Dec(month, "TOTAL"));
            Assert.Equal(22m, Dec(month, "PROFIT"));
        }

        [Fact]
        public void ProfitAndLossReadsABlankTaxRateAsZero()
        {
            // Blank FILED2 values for CF/102 and CF/103 must not break the report.
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED2) VALUES ('CF', '101', '15'), ('CF', '102', ''), ('CF', '103', '')");
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1) VALUES ('085007', 'Juice')");
            Database.Exec("INSERT INTO SALE_D (HDATE, HNO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, SPRICE, COST, TAXTYPE1) VALUES ('20260210', '0001', 1, 0, '085007', '085007', 1, 11.5, 3, '2')");

            DataRow juice = Assert.Single(ReportsRepository.REP_PROFIT_LOSS_REPORT("20260210", "20260210").Rows.Cast<DataRow>());
            // The price still has 15 % taken out, 11.5 / 1.15 = 10.
            Assert.Equal(10m, Math.Round(Dec(juice, "PRICE"), 2));
        }

        [Fact]
        public void AutoPurchaseOrderListsStockAtOrBelowItsMinimum()
        {
            Database.Exec("INSERT INTO ITEM_CATEGORY (CATEGORY_CODE, CATEGORY_NAME, CATEGORY_TYPE) VALUES ('0851', 'Dry', 'I')");
            // Flour has minimum 5 and order quantity 10, the can minimum 5, salt no minimum.
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1, CATEGORY_CODE, MIN_LEVEL, AUTO_ORDQTY) VALUES ('085002', 'Flour', '0851', 5, 10), ('085004', 'Cola can', '0851', 5, 24), ('085005', 'Salt', '0851', NULL, 1)");
            // Flour stock of 5 equals its minimum, the cans' 20 is above theirs, and salt stands
            // at -1.
            Database.Exec("INSERT INTO IV (ITEM_CODE, QTY) VALUES ('085002', 5), ('085004', 20), ('085005', -1)");

            DataTable order = ReportsRepository.REP_AUTOPURCHASEORDER("0851");

            // Stock equal to the minimum is listed, as is salt with a NULL minimum and negative
            // stock; the cans are not.
            Assert.Equal(new[] { "085002", "085005" }, order.Rows.Cast<DataRow>().Select(r => (string)r["ITEM_CODE"]).OrderBy(c => c));
            Assert.Equal(10m, Dec(Row(order, "ITEM_CODE", "085002"), "AUTO_ORDQTY"));
        }

        [Fact]
        public void SalesByCustomerTotalsRegisteredCustomersWithSalesAndTheirPoints()
        {
            // Customer 1 buys 30 + 12.5 on one day, the type 1 customer buys 9 the same day, and
            // customer 3 buys 4 the next day.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CUSTOMER_CODE, TAMT) VALUES ('20260205', '0001', '08500001', 30), ('20260205', '0002', '08500001', 12.5), " +
                          "('20260205', '0003', '08500002', 9), ('20260206', '0001', '08500003', 4)");

            DataTable customers = ReportsRepository.REP_SalesByCustomer("20260205", "20260205");

            // Only customer 1 is listed: the type 1 customer is left out despite a sale, and
            // customer 3 has none in range.
            DataRow lee = Assert.Single(customers.Rows.Cast<DataRow>());
            Assert.Equal("Jo Lee", lee["FULLNAME"]);
            // SEX 'W' is labelled with message 1947.
            Assert.Equal("Female", lee["SEX"]);
            // Sales are summed, 30 + 12.5 = 42.5, and points remaining are 10 − 3 = 7.
            Assert.Equal(42.5m, Dec(lee, "TOTALSALE"));
            Assert.Equal(7m, Dec(lee, "REMPOINT"));
            // Widening the range brings in customer 3, whose NULL SEX is shown with message 1948.
            Assert.Equal("Male", Row(ReportsRepository.REP_SalesByCustomer("20260205", "20260206"), "CUSTOMER_CODE", "08500003")["SEX"]);
        }

        [Fact]
        public void CustomerEvaluationListsAnswersOfTheDaysFilteredByQuestion()
        {
            Database.Exec("INSERT INTO QuestionsTbl (ID, NAME, NAME2) VALUES (8501, 'Food quality', 'Q1'), (8502, 'Service speed', 'Q2')");
            // Two answers on one day and one on the next; the answer to question 8502 has no
            // customer.
            Database.Exec("INSERT INTO CUSTOMER_EVALUATION (ID, QuesID, CUSTOMER_CODE, Answer, REG_DATE) VALUES (8501, 8501, '08500001', 'Good', '2026-02-07 12:00'), " +
                          "(8502, 8502, NULL, 'Slow', '2026-02-07 13:00'), (8503, 8501, '08500003', 'Bad', '2026-02-08 12:00')");

            // With no filter all answers in the range are listed, joined to the customer's last
            // name.
            DataTable answers = ReportsRepository.F_REP_OTHER_CUSTEVALUATION("20260207", "20260207");
            Assert.Equal(2, answers.Rows.Count);
            Assert.Equal("Lee", Row(answers, "Answer", "Good")["LASTNAME"]);

            // The third argument is matched against the question column named in the fourth;
            // "Food" matches the NAME "Food quality".
            DataTable food = ReportsRepository.F_REP_OTHER_CUSTEVALUATION("20260207", "20260208", "Food", "NAME");
            Assert.Equal(new[] { "Bad", "Good" }, food.Rows.Cast<DataRow>().Select(r => (string)r["Answer"]).OrderBy(a => a));
            // An answer without a customer still appears, with a DBNull last name.
            DataRow speed = Assert.Single(ReportsRepository.F_REP_OTHER_CUSTEVALUATION("20260207", "20260208", "Q2", "NAME2").Rows.Cast<DataRow>());
            Assert.Equal("Slow", speed["Answer"]);
            Assert.Equal(DBNull.Value, speed["LASTNAME"]);
        }

        [Fact]
        public void AccountingLogListsVisibleInvoiceAndPaymentEntriesAndTheirMessages()
        {
            // Log 8501 is an operation 0 entry, 8502 an operation 4 entry, and 8503 is operation 0
            // but has hide set.
            Database.Exec("INSERT INTO ACT_SYS_INTEGRATION_LOG_H (SYSTEM_CODE, LogID, Operation, RegDate, Status, EmpCode, hide) VALUES " +
                          "(1, 8501, 0, '2026-02-06 10:00', '1', '8501', 0), (1, 8502, 4, '2026-02-06 11:00', '2', '8501', 0), (1, 8503, 0, '2026-02-06 12:00', '1', '8501', 1)");
            Database.Exec("INSERT INTO ACT_SYS_INTEGRATION_LOG_INVOICE (SYSTEM_CODE, LogID, SaleLink, CheckNumber, TotalAmountPOPs) VALUES (1, 8501, '202602060001', '2026020600001', 25), " +
                          "(1, 8503, '202602060002', '2026020600002', 9)");
            Database.Exec("INSERT INTO ACT_SYS_INTEGRATION_LOG_HA (SYSTEM_CODE, LogID, LocalPaymentID, CUSTOMER_CODE, TotalAmount) VALUES (1, 8502, '2026020600011', '08500001', 40)");
            // Log 8501 has two messages and 8502 one.
            Database.Exec("INSERT INTO ACT_SYS_INTEGRATION_LOGMSG (SYSTEM_CODE, LogID, DLogID, LogType, LogMsg) VALUES (1, 8501, 0, '0', 'begin'), (1, 8501, 1, '2', 'done'), (1, 8502, 0, '3', 'failed')");

            // The log report returns two tables: invoice entries first, payment entries second.
            DataSet log = ReportsRepository.REP_Audit_Accounting_Log("20260206", "20260206");

            // Hidden log 8503 is left out, so only 8501's invoice is listed, with the employee's
            // full name.
            DataRow invoice = Assert.Single(log.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal("2026020600001", invoice["CheckNumber"]);
            Assert.Equal("Min Kim", invoice["EMPNAME"]);
            // The payment entry is joined to its customer's last name and carries its TotalAmount.
            DataRow payment = Assert.Single(log.Tables[1].Rows.Cast<DataRow>());
            Assert.Equal("Lee", payment["LASTNAME"]);
            Assert.Equal(40m, Dec(payment, "TotalAmount"));
            // A day without log entries gives an empty invoice table.
            Assert.Empty(ReportsRepository.REP_Audit_Accounting_Log("20260207", "20260207").Tables[0].Rows);

            // The rows are written with SYSTEM_CODE 1 and read back through
            // AccountingSystemEnum.Quickbook; naming a log id returns only that log's messages.
            DataTable messages = ReportsRepository.REP_Audit_Accounting_Log_Msg(AccountingSystemEnum.Quickbook, "8501");
            Assert.Equal(new[] { "begin", "done" }, messages.Rows.Cast<DataRow>().Select(r => (string)r["LogMsg"]).OrderBy(m => m));
            // Without a log id all messages are returned, so only those with ids from 8501 up are
            // counted, leaving any other log rows out of the count.
            Assert.Equal(3, ReportsRepository.REP_Audit_Accounting_Log_Msg(AccountingSystemEnum.Quickbook).Rows.Cast<DataRow>().Count(r => Convert.ToInt32(r["LogID"]) >= 8501));
        }
    }
}
