/*
 * Checks the report queries of ReportsRepository against one seeded staff-bank shift. The
 * constructor first clears leftovers through Dispose. It then seeds the lookups and a shift of
 * sales, payments, discounts and cash pay-ins and pay-outs on two days, described in the summary
 * above the constructor. Each test may add its own rows, calls one report and checks totals that
 * follow from those rows. Dispose deletes every row by the two days or by the fixed codes.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using POPsAPI.Repositories;
using Xunit;

namespace POPsAPI.Tests
{
    /// <summary>
    /// Classes in the "db" collection run one at a time, because they share database rows.
    /// </summary>
    [Collection("db")]
    public class SalesReportTests : IDisposable
    {
        /// <summary>
        /// Most rows fall on Day. Sale 0806 falls on NextDay, which lets the tests check that
        /// reports leave out other days.
        /// </summary>
        private const string Day = "20251201", NextDay = "20251202";

        /// <summary>
        /// Staff bank CB801 of Ana Roy (8101) at POS 01, 1 Dec 08:00-16:00, 100 in, 140 counted out.
        /// In it: 0801 dine-in (soup 2 x 15, tea 2 x 5, a cake added and voided; 0.50 off each soup,
        /// check discount 3, tax 3.60, surcharge 2, tip 1: 42.60 paid 20 cash + 22.60 Visa), 0802
        /// take-out tea 2 x 5 + tax 1 = 11 cash (a card payment of 11 taken and cancelled), 0803 the
        /// refund of 0802 (-11 cash), pay-in 30, pay-out 12. After the shift: 0804 tea 5 paid by
        /// e-wallet. 2 Dec: 0806 take-out 20 paid 10 dollars.
        /// </summary>
        public SalesReportTests()
        {
            // Calling Dispose first clears rows left by a run that stopped before cleanup, so the
            // sums below are not doubled.
            Dispose();
            OrderBillTests.Set("BAS_D WHERE BASH_CODE = 'FM' AND BASD_CODE = '101'", "BAS_D (BASH_CODE, BASD_CODE, FILED1, FILED3) VALUES ('FM', '101', '0.00', '2')");
            // FC100 has rate 1 and FC101 ("Dollar") rate 0.5. With these, 22 dollars counted
            // become 22 / 0.5 = 44 in local money.
            OrderBillTests.Set("BAS_D WHERE (BASH_CODE IN ('CB', 'DC', 'AD') AND BASD_CODE = '801') OR (BASH_CODE = 'FC' AND BASD_CODE IN ('100', '101'))",
                "BAS_D (BASH_CODE, BASD_CODE, NAME, FILED1) VALUES ('CB', '801', 'Drawer 8', NULL), ('FC', '100', 'Local', '1'), ('FC', '101', 'Dollar', '0.5'), " +
                "('DC', '801', '10% off', NULL), ('AD', '801', 'Extra', NULL)");
            // These names label the business types. Sale 0801 (BUSI_TYPE 'D') is reported under
            // "Dine In", and the 'E' sales under "Take Out".
            OrderBillTests.Set("BAS_MESSAGE WHERE MSG_ID IN ('1134', '5451', '5452', '1137', '1136')",
                "BAS_MESSAGE (MSG_ID, MSG) VALUES ('1134', 'Dine In'), ('5451', 'Take Out'), ('5452', 'To Go'), ('1137', 'Delivery'), ('1136', 'Drive Thru')");
            OrderBillTests.Set("EMPLOYEE WHERE EMPLOYEE_CODE = '8101'", "EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME) VALUES ('8101', 'Ana', 'Roy')");
            OrderBillTests.Set("TAB WHERE TAB_CODE = '0811'", "TAB (TAB_CODE, NAME) VALUES ('0811', 'B1')");
            OrderBillTests.Set("ITEM WHERE ITEM_CODE IN ('080101', '080102', '080103')", "ITEM (ITEM_CODE, NAME1) VALUES ('080101', 'Soup'), ('080102', 'Tea'), ('080103', 'Cake')");
            // The wallet is tied to pay type PY180, which pays sale 0804.
            OrderBillTests.Set("EWALLET WHERE WalletCode = 801", "EWALLET (WalletCode, NAME, BAS_PY) VALUES (801, 'PayMe', 'PY180')");
            // Opening 100 and closing count 140 for the shift from 08:00 to 16:00, so sale 0804 at
            // 17:30 falls after it.
            Database.Exec("INSERT INTO CASHIER_BANK (HDATE, HNO, CASHBOX, POS_ID, EMPLOYEE_CODE, CLOSE_TYPE, CASHIER_TYPE, CASHIERIN, CASHIEROUT, CASHERINAMT, CASHEROUTAMT) " +
                          $"VALUES ('{Day}', '0801', 'CB801', '01', '8101', '1', 'S', '2025-12-01 08:00', '2025-12-01 16:00', 100, 140)");
            // 0801 TAMT 42.6 is 39 − 3 discount + 3.6 tax + 2 surcharge + 1 tip. Sale 0803
            // (SALETYPE 'R') repeats 0802's CHECK_LINK with every amount negated.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CHECK_LINK, TAB_CODE, BUSI_TYPE, SALETYPE, PERSON, AMT, DC_AMT, TAX1, SURCHARGE, TIP_AMT, TAMT, POS_ID, CASHBOX, REG_DATE, FIRST_DATE, SERVER_EMPCODE) VALUES " +
                          $"('{Day}', '0801', '{Day}80101', '0811', 'D', NULL, 2, 39, 3, 3.6, 2, 1, 42.6, '01', 'CB801', '2025-12-01 09:30', '2025-12-01 09:00', '8101'), " +
                          $"('{Day}', '0802', '{Day}80102', '1000', 'E', NULL, 1, 10, 0, 1, 0, 0, 11, '01', 'CB801', '2025-12-01 12:30', '2025-12-01 12:20', NULL), " +
                          $"('{Day}', '0803', '{Day}80102', '1000', 'E', 'R', -1, -10, 0, -1, 0, 0, -11, '01', 'CB801', '2025-12-01 13:00', '2025-12-01 12:20', NULL), " +
                          $"('{Day}', '0804', '{Day}80104', '1000', 'E', NULL, 1, 5, 0, 0, 0, 0, 5, '01', 'CB801', '2025-12-01 17:30', '2025-12-01 17:25', NULL), " +
                          $"('{NextDay}', '0806', '{NextDay}80106', '1000', 'E', NULL, 1, 20, 0, 0, 0, 0, 20, '01', 'CB801', '2025-12-02 10:00', '2025-12-02 10:00', NULL)");
            // Row SNO 1 (SALE_DID '1') is the 0.50 off each soup, 1 in all. Row SNO 2 (SALE_DID
            // '0', DC000) is the check discount of 3.
            Database.Exec("INSERT INTO SALE_DC (HDATE, HNO, SNO, SALE_DID, BAS_DC, DC_AMT) VALUES " +
                          $"('{Day}', '0801', 1, '1', 'DC801', 0.5), ('{Day}', '0801', 2, '0', 'DC000', 3)");
            // 0801's AMT 39 is 2 × 15 + 2 × 5 less the 1 soup discount; the cake lines +1 and −1
            // cancel each other.
            Database.Exec("INSERT INTO SALE_D (HDATE, HNO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE, SPRICE) VALUES " +
                          $"('{Day}', '0801', 1, 0, '080101', '080101', 2, 15, 15), ('{Day}', '0801', 2, 0, '080102', '080102', 2, 5, 5), " +
                          $"('{Day}', '0801', 3, 0, '080103', '080103', 1, 4, 4), ('{Day}', '0801', 4, 0, '080103', '080103', -1, 4, 4), " +
                          $"('{Day}', '0802', 1, 0, '080102', '080102', 2, 5, 5), ('{Day}', '0803', 1, 0, '080102', '080102', -2, 5, 5), " +
                          $"('{Day}', '0804', 1, 0, '080102', '080102', 1, 5, 5), ('{NextDay}', '0806', 1, 0, '080101', '080101', 1, 20, 20)");
            // In 0802 the card row SNO 2 (APPTYPE '2', -11, CANCEL_SNO 1) cancels SNO 1, and cash
            // SNO 3 then pays the 11. The 0806 dollars carry rate 0.5.
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPTYPE, APPAMT, AMT, CANCEL_SNO, CurrencyCode, CurrencyConvRate, CARDCOMPANY_NAME, APPNO, POS_ID, CASHBOX, REG_DATE) VALUES " +
                          $"('{Day}', '0801', 1, 'PY100', '0', 20, 20, 0, 'FC100', NULL, NULL, NULL, '01', 'CB801', '2025-12-01 09:30'), " +
                          $"('{Day}', '0801', 2, 'PY101', '1', 22.6, 22.6, 0, 'FC100', NULL, 'VISA', 'A801', '01', 'CB801', '2025-12-01 09:31'), " +
                          $"('{Day}', '0802', 1, 'PY101', '1', 11, 11, 0, 'FC100', NULL, 'AMEX', 'A802', '01', 'CB801', '2025-12-01 12:25'), " +
                          $"('{Day}', '0802', 2, 'PY101', '2', -11, -11, 1, 'FC100', NULL, 'AMEX', 'A802', '01', 'CB801', '2025-12-01 12:28'), " +
                          $"('{Day}', '0802', 3, 'PY100', '0', 11, 11, 0, 'FC100', NULL, NULL, NULL, '01', 'CB801', '2025-12-01 12:30'), " +
                          $"('{Day}', '0803', 1, 'PY100', '0', -11, -11, 0, 'FC100', NULL, NULL, NULL, '01', 'CB801', '2025-12-01 13:00'), " +
                          $"('{Day}', '0804', 1, 'PY180', '0', 5, 5, 0, 'FC100', NULL, NULL, NULL, '01', 'CB801', '2025-12-01 17:30'), " +
                          $"('{NextDay}', '0806', 1, 'PY100', '0', 10, 10, 0, 'FC101', 0.5, NULL, NULL, '01', 'CB801', '2025-12-02 10:00')");
            // CASH_TYPE '1' is the pay-in of 30 and '2' the pay-out of 12.
            Database.Exec("INSERT INTO CASH (HDATE, HNO, CASHBOX, POS_ID, CASH_TYPE, AMT, REG_DATE) VALUES " +
                          $"('{Day}', '0801', 'CB801', '01', '1', 30, '2025-12-01 10:00'), ('{Day}', '0802', 'CB801', '01', '2', 12, '2025-12-01 11:00')");
        }

        /// <summary>
        /// Clears both days' rows in every table the tests write, including tables only some tests
        /// fill, such as SALE_M, the cash units, branches and providers.
        /// </summary>
        public void Dispose()
        {
            foreach (string table in new[] { "SALE_H", "SALE_D", "SALE_AC", "SALE_DC", "SALE_M", "CASH", "CASHIER_BANK", "CASHIER_CASHUNIT", "CASHIER_FOREIGNCASHUNIT" })
                Database.Exec($"DELETE FROM {table} WHERE HDATE IN ('{Day}', '{NextDay}')");
            Database.Exec($"DELETE FROM ORDER_CANCEL WHERE SALEDATE = '{Day}'");
            Database.Exec($"DELETE FROM ORDER_H WHERE SALEDATE = '{Day}'");
            Database.Exec($"DELETE FROM ORDER_MAPPING WHERE LOCAL_SALEDATE = '{Day}'");
            Database.Exec("DELETE FROM BRANCHES WHERE BRANCH_CODE IN ('B801', 'B802')");
            // The reason link is table code, day and check number, as inserted by the
            // cancelled-order test.
            Database.Exec($"DELETE FROM REASON_H WHERE HDATE_LINK = '0811{Day}80105'");
            // Codes numbered MAX + 1 elsewhere (items, tables, drawers, wallets) go again.
            Database.Exec("DELETE FROM ITEM WHERE ITEM_CODE IN ('080101', '080102', '080103')");
            Database.Exec("DELETE FROM TAB WHERE TAB_CODE = '0811'");
            Database.Exec("DELETE FROM BAS_D WHERE (BASH_CODE IN ('CB', 'DC', 'AD') AND BASD_CODE = '801') OR (BASH_CODE = 'FC' AND BASD_CODE IN ('100', '101'))");
            Database.Exec("DELETE FROM MODIFIER_ENTITY WHERE MODIFIER_ECODE = '080101'");
            Database.Exec("DELETE FROM EWALLET WHERE WalletCode = 801");
            Database.Exec("DELETE FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE = '8801'");
        }

        /// <summary>
        /// Reads a value through its text, so integer, decimal and string cells compare alike as
        /// double.
        /// </summary>
        static double Num(object value) => double.Parse(value.ToString(), CultureInfo.InvariantCulture);

        [Fact]
        public void CashierOutReportAddsUpTheShiftsDrawerSalesAndTenders()
        {
            // Each report row is a label and its value; the dictionary keys them by label.
            var rows = ReportsRepository.REP_CASHIEROUT_DETIALS(Day + "0801", "CB801", 1).ToDictionary(r => r[0], r => Num(r[1]));

            Assert.Equal(64, rows.Count);
            Assert.Equal(100, rows["lbABeginningBalance"]);
            Assert.Equal(20, rows["lbACashTotal"]);                // 20 + 11 - 11 refunded
            Assert.Equal(30, rows["lbACashPaymentIn"]);
            Assert.Equal(12, rows["lbACashPaymentOut"]);
            // 138 is 100 opening + 20 cash + 30 pay-in − 12 pay-out.
            Assert.Equal(138, rows["lbATotalCashinRegister"]);
            Assert.Equal(140, rows["lbACashierOut"]);
            // The over/short of 2 is 140 counted less the 138 expected.
            Assert.Equal(2, rows["lbACashOverShort"]);
            Assert.Equal(50, rows["lbBItemSaleTotalAmount"]);      // 39 + 10 and the line discount
            Assert.Equal(1, rows["lbBItemDiscount"]);
            // The discount of 4 matches the 3 check discount plus the 1 of item discount.
            Assert.Equal(4, rows["lbBDiscount"]);
            Assert.Equal(4.6, rows["lbBTax1"], 2);
            // 52.6 is 50 − 1 − 4 + 4.6 tax + 2 surcharge + 1 gratuity.
            Assert.Equal(52.6, rows["lbBSalesTotal"], 2);
            Assert.Equal(1, rows["lbBGratuity"]);
            // Cash tendered, 31, is 20 from 0801 and 11 from 0802 across two payments, with the
            // refund's −11 not counted here.
            Assert.Equal(31, rows["lbCaCash"]);
            Assert.Equal(2, rows["lbCaCashCount"]);
            Assert.Equal(22.6, rows["lbCbCard"], 2);               // the cancelled 11 counts for nothing
            Assert.Equal(1, rows["lbCbCardCount"]);
            // 53.6 is 31 cash plus 22.6 card.
            Assert.Equal(53.6, rows["lbCTenderedfromSales"], 2);
            Assert.Equal(18, rows["lbEPaidTotal"]);
            Assert.Equal(-11, rows["lbERefundTotal"]);
            Assert.Equal(0, rows["lbEVoidTotal"]);
        }

        [Fact]
        public void CashierOutAddsTheForeignCashCountedInLocalMoney()
        {
            // SNO 0 holds a plain amount of 2 dollars and SNO 1 one note of 20, giving the CashOut
            // of 20 checked below.
            Database.Exec("INSERT INTO CASHIER_FOREIGNCASHUNIT (HDATE, HNO, SNO, CASHBOX, CASHIER_TYPE, CLOSE_TYPE, Currency, Cash, Unit, Qty) VALUES " +
                          $"('{Day}', '0801', 0, 'CB801', 'S', '1', 'FC101', 2, NULL, NULL), ('{Day}', '0801', 1, 'CB801', 'S', '1', 'FC101', NULL, '20', 1)");

            var report = ReportsRepository.MakeCashierOutReportData(Day + "0801", "CB801", 1);

            var dollars = report.ForeignCashDetails.Single();
            Assert.Equal("Dollar", dollars.currency.Name);
            Assert.Equal(20, dollars.CashOut);
            Assert.Equal(184, report.CashOutAmt);                  // 140 + (20 + 2) / 0.5
            // 46 is the 184 counted out less the 138 expected in the drawer.
            Assert.Equal(46, report.CashDifAmt);
        }

        /// <summary>In the shift: provider order 0807 paid 15 cash on delivery, 0808 paid 25 to the provider's account by credit card.</summary>
        [Fact]
        public void ProviderOrdersOfTheShiftAreTotalledByHowTheyWerePaid()
        {
            // The provider's account pay type PY181 is what 0808 is paid with.
            OrderBillTests.Set("SERVICE_PROVIDER WHERE SPROVIDER_CODE = '8801'", "SERVICE_PROVIDER (SPROVIDER_CODE, NAME, AccountCode) VALUES ('8801', 'Zoom', 'PY181')");
            // PAID 2 marks 0807 as paid on delivery. PAID 1 with PAYCARD 1 marks 0808 as paid by
            // credit card, matching the filters in the asserts below.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CHECK_LINK, TAB_CODE, BUSI_TYPE, AMT, TAMT, SPROVIDER_CODE, PAID, PAYCARD, POS_ID, CASHBOX, REG_DATE) VALUES " +
                          $"('{Day}', '0807', '{Day}80107', '1000', 'R', 15, 15, '8801', 2, NULL, '01', 'CB801', '2025-12-01 14:00'), " +
                          $"('{Day}', '0808', '{Day}80108', '1000', 'R', 25, 25, '8801', 1, 1, '01', 'CB801', '2025-12-01 14:30')");
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPTYPE, APPAMT, AMT, POS_ID, CASHBOX, REG_DATE) VALUES " +
                          $"('{Day}', '0807', 1, 'PY100', '0', 15, 15, '01', 'CB801', '2025-12-01 14:00'), ('{Day}', '0808', 1, 'PY181', '1', 25, 25, '01', 'CB801', '2025-12-01 14:30')");

            // With no filter, both orders count: 15 + 25 = 40.
            Assert.Equal(40, ReportsRepository.ServiceProviderTotal(Day, "0801", 1, "CB801"));
            Assert.Equal(15, ReportsRepository.ServiceProviderTotal(Day, "0801", 1, "CB801", Models.Enum.PayStatusEnum.OnDelivery, null));
            Assert.Equal(25, ReportsRepository.ServiceProviderTotal(Day, "0801", 1, "CB801", Models.Enum.PayStatusEnum.Paid, Models.Enum.PayCardType.Credit));
            // No debit order exists, so the debit filter gives 0.
            Assert.Equal(0, ReportsRepository.ServiceProviderTotal(Day, "0801", 1, "CB801", Models.Enum.PayStatusEnum.Paid, Models.Enum.PayCardType.Debit));
            var zoom = ReportsRepository.ServiceProviderSalesDetail(Day, "0801", 1, "CB801").Single();
            Assert.Equal("Zoom", zoom.ProviderName);
            Assert.Equal(40, zoom.OrdersAmt);
            Assert.Equal(2, zoom.OrdersCnt);
            Assert.Equal(15, zoom.PaidDelivery);
            Assert.Equal(25, zoom.PaidCredit);
            Assert.Equal(1, zoom.CreditCnt);
        }

        [Fact]
        public void CashUnitReportsGiveTheClosingCountAndTheForeignUnitsByDenomination()
        {
            // CLOSE_TYPE '0' is the opening count (100) and '1' the closing count (140).
            Database.Exec("INSERT INTO CASHIER_CASHUNIT (HDATE, HNO, CASHBOX, CASHIER_TYPE, CLOSE_TYPE, CU100, AMT) VALUES " +
                          $"('{Day}', '0801', 'CB801', 'S', '0', 4, 100), ('{Day}', '0801', 'CB801', 'S', '1', 7, 140)");
            // The opening dollar row is CLOSE_TYPE '0'. The closing rows hold two counts of 3 × 20
            // and one of 2 × 5.
            Database.Exec("INSERT INTO CASHIER_FOREIGNCASHUNIT (HDATE, HNO, SNO, CASHBOX, CASHIER_TYPE, CLOSE_TYPE, Currency, Unit, Qty) VALUES " +
                          $"('{Day}', '0801', 0, 'CB801', 'S', '0', 'FC101', '20', 1), ('{Day}', '0801', 1, 'CB801', 'S', '1', 'FC101', '20', 3), " +
                          $"('{Day}', '0801', 2, 'CB801', 'S', '1', 'FC101', '20', 3), ('{Day}', '0801', 3, 'CB801', 'S', '1', 'FC101', '5', 2)");

            DataRow closing = ReportsRepository.TotalCashUnitOutRep(Day, "0801", 1, "CB801").Rows.Cast<DataRow>().Single();
            Assert.Equal(140, Num(closing["AMT"]));
            Assert.Equal(100, Num(ReportsRepository.TotalCashUnitInRep(Day, "0801", 1, "CB801").Rows[0]["AMT"]));

            var dollars = ReportsRepository.TotalForeignCurrencyUnitRep(Day, "0801", "CB801", "FC101").Rows.Cast<DataRow>()
                .ToDictionary(r => r["Unit"].ToString(), r => Num(r["Amount"]));
            Assert.Equal(2, dollars.Count);                         // the opening count is left out
            Assert.Equal(120, dollars["20"]);                       // two counts of 3 x 20 in one row
            Assert.Equal(10, dollars["5"]);
        }

        /// <summary>
        /// Adds a bank that is still open (CLOSE_TYPE '0') and one of cashier type 'C'. The report
        /// is expected to return only the closed staff bank 0801.
        /// </summary>
        [Fact]
        public void StaffBankReportListsTheClosedStaffBanksOfThePeriod()
        {
            Database.Exec("INSERT INTO CASHIER_BANK (HDATE, HNO, CASHBOX, POS_ID, EMPLOYEE_CODE, CLOSE_TYPE, CASHIER_TYPE, CASHIERIN) VALUES " +
                          $"('{Day}', '0802', 'CB801', '01', '8101', '0', 'S', '2025-12-01 16:30'), ('{Day}', '0803', 'CB801', '01', '8101', '1', 'C', '2025-12-01 17:00')");

            DataRow bank = ReportsRepository.REP_STAFF_BANK(Day, NextDay, true, true).Rows.Cast<DataRow>().Single();

            Assert.Equal(Day + "0801", bank["HDATEHNO"]);
            Assert.Equal("Drawer 8", bank["CASHBOXNAME"]);
            Assert.Equal("Ana Roy", bank["EMPNAME"]);
            Assert.Equal(140, Num(bank["CASHEROUTAMT"]));
            // The bank opened on Day, so a period of only NextDay has none.
            Assert.Empty(ReportsRepository.REP_STAFF_BANK(NextDay, NextDay, true, true).Rows);
        }

        [Fact]
        public void TotalSalesOfADayLeaveOutRefundsAndOtherDays()
        {
            // Each row is a label and its formatted text value, so the asserts compare strings
            // with two decimals.
            var rows = ReportsRepository.REP_TotalSales(Day, Day).Rows.Cast<DataRow>().ToDictionary(r => r[0].ToString(), r => r[1].ToString());

            // Three sales: 0801, 0802 and 0804. The refund 0803 and the NextDay sale 0806 are left
            // out.
            Assert.Equal("3", rows["Number of Sales"]);
            // 55 is 40 + 10 + 5, before the 1 of item discount.
            Assert.Equal("55.00", rows["Sub Total"]);
            Assert.Equal("1.00", rows["Item Discount"]);
            Assert.Equal("4.60", rows["Tax"]);
            Assert.Equal("2.00", rows["Surcharge"]);
            Assert.Equal("0.00", rows["Delivery Charge"]);
            Assert.Equal("-4.00", rows["Discount"]);
            // 58.60 is the sum of the three totals 42.6 + 11 + 5.
            Assert.Equal("58.60", rows["Total Amount"]);
        }

        [Fact]
        public void DailySalesAreNetOfRefundsAndSplitByTenderAndService()
        {
            DataSet daily = ReportsRepository.REP_DailySalesDataSet(Day, NextDay);

            DataRow first = daily.Tables[0].Rows.Cast<DataRow>().Single(r => r["HDATE"].ToString() == Day);
            // 47.6 is 42.6 + 11 − 11 + 5: the refund is subtracted, not left out.
            Assert.Equal(47.6, Num(first["TAMT"]), 2);
            Assert.Equal(20, Num(first["CASHAMT"]));               // 20 + 11 - 11 refunded
            Assert.Equal(22.6, Num(first["CARDAMT"]), 2);
            // The 5 is the e-wallet payment of 0804.
            Assert.Equal(5, Num(first["OTHERTAMT"]));
            // One row for each of the two days that have sales.
            Assert.Equal(2, daily.Tables[0].Rows.Count);
            var services = daily.Tables[1].Rows.Cast<DataRow>().Where(r => r["HDATE"].ToString() == Day).ToDictionary(r => r["BUSI_TYPE"].ToString(), r => Num(r["TAMT"]));
            Assert.Equal(42.6, services["Dine In"], 2);
            // Take Out nets 11 − 11 + 5 = 5.
            Assert.Equal(5, services["Take Out"]);
        }

        [Fact]
        public void PeriodWithTimesKeepsTheSalesRegisteredInsideIt()
        {
            // Bounds with times cut by registration time, so only one day row comes back.
            DataRow day = ReportsRepository.REP_DailySalesDataSet("2025-12-01 09:00", "2025-12-01 12:45").Tables[0].Rows.Cast<DataRow>().Single();

            Assert.Equal(53.6, Num(day["TAMT"]), 2);               // 0801 and 0802; the 13:00 refund and the 17:30 sale fall outside
            // 3 guests: 2 from 0801 and 1 from 0802.
            Assert.Equal(3, Num(day["PERSON"]));
        }

        [Fact]
        public void SalesByHourGroupTheDaysSalesByTheHourTheyWereOpened()
        {
            // Sales are grouped by the hour of FIRST_DATE: 09:00, 12:20 (0802 and its refund) and
            // 17:25.
            var hours = ReportsRepository.REP_SALES_BY_HOUR(Day, Day, Models.Enum.SalesByHourType.ReportTotalSale).Rows.Cast<DataRow>().ToArray();

            Assert.Equal(new[] { 9, 12, 17 }, hours.Select(h => (int)Num(h["HOUR"])));
            // Hour 12 nets 11 − 11 = 0 from its two sales.
            Assert.Equal(new[] { 42.6, 0, 5 }, hours.Select(h => Math.Round(Num(h["TOTAL REVENUE"]), 2)));
            Assert.Equal(2, Num(hours[1]["SALE COUNT"]));
            // Hour 9's share is 42.6 of the day's 47.6, about 89.5 percent.
            Assert.Equal(42.6 / 47.6 * 100, Num(hours[0]["%"]), 2);
        }

        /// <summary>Open orders of the day sent in by branch North (2) and South (1), one typed in here.</summary>
        [Fact]
        public void BranchOrdersAreCountedByBranchWithTheirShareAndMapping()
        {
            OrderBillTests.Set("BRANCHES WHERE BRANCH_CODE IN ('B801', 'B802')", "BRANCHES (BRANCH_CODE, NAME) VALUES ('B801', 'North'), ('B802', 'South')");
            // Three orders with SOURCE_TYPE 1 come from branches B801 (two) and B802 (one). The
            // fourth, SOURCE_TYPE 0 with no branch, is the one typed in here and counts under no
            // branch.
            Database.Exec("INSERT INTO ORDER_H (SALEDATE, CHECK_NO, TAB_CODE, BUSI_TYPE, SOURCE_TYPE, BRANCH_CODE, SERVER_EMPCODE) VALUES " +
                          $"('{Day}', '80111', '1000', 'R', 1, 'B801', '8101'), ('{Day}', '80112', '1000', 'R', 1, 'B801', '8101'), " +
                          $"('{Day}', '80113', '1000', 'R', 1, 'B802', '8101'), ('{Day}', '80114', '1000', 'E', 0, NULL, '8101')");
            // Only 80113 has a mapping, to remote check 00042.
            Database.Exec($"INSERT INTO ORDER_MAPPING (LOCAL_SALEDATE, LOCAL_CHECKNO, REMOTE_SALEDATE, REMOTE_CHECKNO, STATUS) VALUES ('{Day}', '80113', '{Day}', '00042', 1)");

            DataSet branches = ReportsRepository.REB_ORDERBYBRANCH(Day, Day);

            Assert.Equal(new[] { "North", "South" }, branches.Tables[0].Rows.Cast<DataRow>().Select(r => r["NAME"].ToString()));
            Assert.Equal(new[] { 2.0, 1.0 }, branches.Tables[0].Rows.Cast<DataRow>().Select(r => Num(r["CNT"])));
            // North's share is 2 of 3 branch orders, 66.67 percent.
            Assert.Equal(200.0 / 3, Num(branches.Tables[0].Rows[0]["%"]), 2);
            DataRow mapped = branches.Tables[2].Rows.Cast<DataRow>().Single();
            // The remote check prints as its date, a dash and its number.
            Assert.Equal("20251201-00042", mapped["REMOTECHECK"]);
            Assert.Equal("Roy", mapped["EMPNAME"]);
        }

        [Fact]
        public void SourceTypeReportCountsSalesWithNoSourceUnderZero()
        {
            // No sale has a source, so every sale falls under source 0 in one row.
            DataRow own = Assert.Single(ReportsRepository.REP_SOURCETYPE(Day, Day, false).Tables[0].Rows.Cast<DataRow>());

            Assert.Equal(0, Num(own["SOURCE"]));
            // Four sales on Day: 0801 to 0804.
            Assert.Equal(4, Num(own["CNT"]));
            Assert.Equal(100, Num(own["%"]));
        }

        [Fact]
        public void SalesDetailListsEachReceiptLineWithoutLinesVoidedToNothing()
        {
            var lines = ReportsRepository.REP_SalesDetail(Day, Day).Rows.Cast<DataRow>().ToArray();

            // Receipt numbers come from CHECK_LINK with a dash after the date. 0802 and its refund
            // 0803 share "20251201-80102", and 0801's cake lines, netting to nothing, add no row.
            Assert.Equal(new[] { "20251201-80101", "20251201-80101", "20251201-80102", "20251201-80102", "20251201-80104" },
                         lines.Select(l => l["RECEIPT_NUMBER"].ToString()));
            DataRow soup = lines.Single(l => l["MENU"].ToString() == "Soup");
            // MAMT 30 is 2 soups at 15, and TAMT repeats the receipt total 42.6.
            Assert.Equal(30, Num(soup["MAMT"]));
            Assert.Equal("B1", soup["NAME"]);
            Assert.Equal(42.6, Num(soup["TAMT"]), 2);
            // A take-out sale shows the business type name where a dine-in sale shows its table.
            Assert.Equal("Take Out", lines[2]["NAME"]);
            Assert.DoesNotContain(lines, l => l["MENU"].ToString() == "Cake");
            // The last argument keeps only the lines of check "80102".
            Assert.Equal(new[] { "20251201-80102" }, ReportsRepository.REP_SalesDetail(Day, Day, false, "80102").Rows.Cast<DataRow>()
                .Select(l => l["RECEIPT_NUMBER"].ToString()).Distinct());
        }

        [Fact]
        public void DiscountReportNamesEachDiscountOfTheDay()
        {
            var discounts = ReportsRepository.REP_DiscountReport(Day, Day).Rows.Cast<DataRow>().OrderBy(r => r["Discount Type"].ToString()).ToArray();

            // The 0.50 line discount is listed as "Item Discount" and the check discount of 3 as
            // "Manual Discount".
            Assert.Equal(new[] { "Item Discount", "Manual Discount" }, discounts.Select(d => d["Discount Type"].ToString()));
            // An item discount shows its discount name in the Price column rather than an amount.
            Assert.Equal("10% off", discounts[0]["Price"]);
            Assert.Equal(3, Num(discounts[1]["Price"]));
            // The check number here is CHECK_LINK without a dash.
            Assert.Equal("2025120180101", discounts[1]["Check Number"]);
            Assert.Equal("Roy", discounts[1]["Employee"]);
        }

        /// <summary>Order 80105 at B1 lost a soup before it was paid (reason given); 0801 voided a cake, 0803 refunded 2 teas.</summary>
        [Fact]
        public void CancelledOrderHistoryListsCancelledOrderLinesWithVoidedAndRefundedSaleLines()
        {
            OrderBillTests.Set("POS WHERE POS_ID = '01'", "POS (POS_ID, NAME, LANGUAGE) VALUES ('01', 'Front', 'ENG')");
            // An order line cancelled before payment, which never reaches the sale tables.
            Database.Exec("INSERT INTO ORDER_CANCEL (TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO, BUSI_TYPE, POS_ID, ITEM_CODE, QTY, PRICE, SPRICE, CANCEL_EMP, CANCEL_DATE) " +
                          $"VALUES ('0811', '{Day}', '80105', 1, 0, 'D', '01', '080101', 1, 15, 15, '8101', '2025-12-01 11:00')");
            // The reason is linked by table code, day and check number.
            Database.Exec($"INSERT INTO REASON_H (HDATE_LINK, HTYPE, NOTE) VALUES ('0811{Day}80105', 'C', 'Customer left')");

            var rows = ReportsRepository.REP_CancelledOrderHistory(Day, Day).Rows.Cast<DataRow>().ToArray();

            // GUBUN 0 is the cancelled order line, 1 the voided cake and 3 the refunded teas.
            Assert.Equal(new[] { "0", "1", "3" }, rows.Select(r => r["GUBUN"].ToString()).OrderBy(g => g));
            // rows[0] is the cancelled line, so the report is expected to list it before the sale
            // lines.
            DataRow cancelled = rows[0];
            Assert.Equal("20251201-80105", cancelled["CHECK_NUMBER"]);
            Assert.Equal("B1", cancelled["TABLENAME"]);
            Assert.Equal("Customer left", cancelled["NOTE"]);
            Assert.Equal("Ana Roy", cancelled["EMPNAME"]);
            // This flag set returns only the refund; the set on the last line returns no rows.
            DataRow refund = ReportsRepository.REP_CancelledOrderHistory(Day, Day, null, false, false, false, true).Rows.Cast<DataRow>().Single();
            Assert.Equal("20251201-80102", refund["CHECK_NUMBER"]);
            Assert.Equal(2, Num(refund["QTY"]));                    // refunded lines read as positive
            // SPRICE 10 is the two refunded teas at 5.
            Assert.Equal(10, Num(refund["SPRICE"]));
            Assert.Empty(ReportsRepository.REP_CancelledOrderHistory(Day, Day, null, false, false, true, false).Rows);
        }

        [Fact]
        public void ModifierUsageCountsTheModifiersOfTheSoldLines()
        {
            Database.Exec("INSERT INTO MODIFIER_ENTITY (MODIFIER_ECODE, NAME) VALUES ('080101', 'Cheese')");
            // The modifier sits on soup line SNO 1 of 0801, which sold 2, and its ADDITIONAL_CODE
            // AD801 is named "Extra".
            Database.Exec($"INSERT INTO SALE_M (HDATE, HNO, SNO, LNO, TNO, MODIFIER_ECODE, ADDITIONAL_CODE, MPRICE) VALUES ('{Day}', '0801', 1, 0, 1, '080101', 'AD801', 1.5)");

            DataSet usage = ReportsRepository.REP_MODIFIERUSAGE(Day, Day);

            DataRow cheese = usage.Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal("Cheese", cheese["NAME"]);
            // The modifier's quantity follows the line's quantity of 2.
            Assert.Equal(2, Num(cheese["QTY"]));
            Assert.Equal(1.5, Num(cheese["MPRICE"]));
            Assert.Equal("Extra", usage.Tables[1].Rows.Cast<DataRow>().Single()["NAME"]);
        }

        [Fact]
        public void TopSalesItemsRankTheSoldQuantitiesNetOfRefunds()
        {
            // With "1" only the top item, tea, comes back.
            DataSet top = ReportsRepository.REP_TOP_SALES_ITEM(Day, Day, true, "1");

            DataRow tea = top.Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal("Tea", tea["NAME"]);
            Assert.Equal(3, Num(tea["QTY"]));                       // 2 + 2 - 2 refunded + 1
            // 15 is 3 teas at 5.
            Assert.Equal(15, Num(tea["TOTAL"]));
            Assert.Equal(60, Num(tea["%"]), 2);                     // of 5 sold items, the voided cake not among them
        }

        [Fact]
        public void CardEWalletAndForeignCurrencyTendersAreReportedByDay()
        {
            var cards = ReportsRepository.REP_SalesByCardTypes(Day, Day, true).Rows.Cast<DataRow>().ToArray();
            // Each card row is listed, including the cancelled AMEX pair, and their sum is 11 − 11
            // + 22.6 = 22.6.
            Assert.Equal(new[] { "AMEX", "AMEX", "VISA" }, cards.Select(c => c["CARDCOMPANY_NAME"].ToString()));
            Assert.Equal(22.6, Num(cards.Sum(c => Num(c["AMT"]))), 2);
            // Passing "'1'", quotes included, leaves the rows with APPNO A801 and A802, which
            // match the two SALE_AC rows with APPTYPE '1'.
            Assert.Equal(new[] { "A801", "A802" }, ReportsRepository.REP_SalesByCardTypes(Day, Day, false, "'1'").Rows.Cast<DataRow>()
                .Select(c => c["APPNO"].ToString()).OrderBy(n => n));

            // Only 0804 was paid by e-wallet, so there is one wallet row with one sale of 5.
            DataRow wallet = ReportsRepository.REP_SalesByEWallet_Header(Day, NextDay).Rows.Cast<DataRow>().Single();
            Assert.Equal("PayMe", wallet["WalletName"]);
            Assert.Equal(5, Num(wallet["PayTAMT"]));
            Assert.Equal(1, Num(wallet["SaleCount"]));
            // The wallet is picked by its code "801" and the day.
            DataRow walletSale = ReportsRepository.REP_SalesByEWallet_Details("801", Day).Rows.Cast<DataRow>().Single();
            Assert.Equal("20251201-80104", walletSale["ReceptNumber"]);
            Assert.Equal(5, Num(walletSale["PayTAMT"]));
            var allWalletSales = ReportsRepository.REP_SalesByEWallet_Details().Rows.Cast<DataRow>().Select(r => r["ReceptNumber"].ToString()).ToArray();
            Assert.Contains("20251201-80104", allWalletSales);             // no wallet or day given: every e-wallet payment
            Assert.DoesNotContain("20251201-80101", allWalletSales);

            // The 10 is the amount in dollars as tendered, not the 20 it is worth locally at rate
            // 0.5.
            DataRow dollars = ReportsRepository.REP_FOREIGN_CURRENCY_SALES_BY_DAY(NextDay, NextDay).Rows.Cast<DataRow>().Single();
            Assert.Equal("Dollar", dollars["CurrencyName"]);
            Assert.Equal(10, Num(dollars["TotalAmount"]));
        }
    }
}
