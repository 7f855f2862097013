/*
 * Tests how open checks are paid and closed into sales by SalesRepository and DeliveryRepository,
 * and how closed sales are read back. The constructor seeds config, table, server and item rows
 * and initialises the API against the test database with a new OrdCommon, so receipts land in a
 * temp spool folder. Open writes a check for Day worth 18.00 plus 1.35 tax, optionally with a cash
 * prepayment. Close runs InsertFinalPay with 19.35 paid, and SaleOf finds the resulting sale
 * through CHECK_LINK, which is Day followed by the check number. Dispose removes every row tied to
 * Day and its sales.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Models;
using Models.Enum;
using POPsAPI.Common;
using POPsAPI.Repositories;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    /// <summary>
    /// Open checks of 2026-06-10 at table 1602 (server 6101) are paid and closed into sales of
    /// today's business day; receipts print on the receipt printer (RECEIPT).
    /// </summary>
    [Collection("db")]
    public class SalesTests : IDisposable
    {
        /// <summary>
        /// Open checks are dated Day, but their sales are booked on today's date; Day survives only
        /// inside CHECK_LINK.
        /// </summary>
        internal const string Day = "20260610";
        /// <summary>
        /// Each instance gets its own spool folder, so receipts from another test never satisfy
        /// Receipt.
        /// </summary>
        readonly string spool = Path.Combine(Path.GetTempPath(), "sales-" + Guid.NewGuid().ToString("N"));

        public SalesTests()
        {
            PrintXP.Spool.Folder = spool;
            OrderBillTests.Shop();
            // Each seeded row is deleted before it is inserted so reruns do not collide. Table
            // 1602 starts with STATE 1, and closing its check must set it back to 0.
            Database.Exec(@"DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('110', '120', '124', '130');
                INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED2, FILED3, FILED6, FILED8, FILED16) VALUES ('CF', '110', '0000', NULL, NULL, NULL, NULL),
                    ('CF', '120', 'F1100', '1', '1', NULL, NULL), ('CF', '124', NULL, NULL, '1', NULL, '0'), ('CF', '130', NULL, NULL, NULL, 'PT100', NULL);
                DELETE FROM BAS_D WHERE BASH_CODE IN ('PT', 'CB') AND BASD_CODE = '100';
                INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED1) VALUES ('PT', '100', '10'), ('CB', '100', '01');
                DELETE FROM TAB WHERE TAB_CODE = '1602'; INSERT INTO TAB (TAB_CODE, NAME, STATE) VALUES ('1602', 'T17', 1);
                DELETE FROM EMPLOYEE WHERE EMPLOYEE_CODE = '6101'; INSERT INTO EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME) VALUES ('6101', 'Lea', 'Han');
                DELETE FROM ITEM WHERE ITEM_CODE = '061001'; INSERT INTO ITEM (ITEM_CODE, NAME1, PRICE) VALUES ('061001', 'Noodles', 9)");
            Initializer.Init(new Initializer.ApiConfig("127.0.0.1", Database.User, Database.Password, Database.Name), true, new OrdCommon());
        }

        public void Dispose()
        {
            // The child sale tables are cleared before SALE_H because their subqueries find rows
            // through SALE_H's CHECK_LINK. Deleting SALE_H first would leave those rows behind.
            // HDATE + HNO joins the two key columns into one value for the IN test.
            Database.Exec($@"DELETE FROM ORDER_H WHERE SALEDATE = '{Day}'; DELETE FROM ORDER_H_LOG WHERE SALEDATE = '{Day}';
                DELETE FROM DEL_SHORT_D WHERE SALE_HDATE + SALE_HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%');
                DELETE FROM SALE_D WHERE HDATE + HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%');
                DELETE FROM SALE_M WHERE HDATE + HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%');
                DELETE FROM SALE_AC WHERE HDATE + HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%');
                DELETE FROM SALE_DEL WHERE HDATE + HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%');
                DELETE FROM SALE_DC WHERE HDATE + HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%');
                DELETE FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%';
                DELETE FROM CUSTOMER WHERE CUSTOMER_CODE = '16100001'; DELETE FROM CASHIER_BANK WHERE HDATE = '{Day}';
                DELETE FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE = 'SP61'; DELETE FROM ITEM WHERE ITEM_CODE = '061001';
                DELETE FROM TAB WHERE TAB_CODE = '1602'; DELETE FROM BAS_D WHERE BASH_CODE IN ('PT', 'CB') AND BASD_CODE = '100';
                DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('110', '120', '124', '130')");
            Database.Init();
            PrintXP.Spool.Folder = null;
            if (Directory.Exists(spool)) Directory.Delete(spool, true);
        }

        /// <summary>An open check: 2 noodles (18.00) with 1.35 tax, optionally paid ahead in cash.</summary>
        internal static SCHKINFO Open(string checkNo, double paid = 0, string busiType = "D")
        {
            // AMT 18 is 2 × 9, and with 1.35 tax the check totals 19.35, the amount Close pays.
            Database.Exec($@"INSERT INTO ORDER_H (TAB_CODE, SALEDATE, CHECK_NO, BUSI_TYPE, SERVER_EMPCODE, AMT, TAX, FIRST_DATE)
                    VALUES ('1602', '{Day}', '{checkNo}', '{busiType}', '6101', 18, 1.35, GETDATE());
                INSERT INTO ORDER_D (TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE)
                    VALUES ('1602', '{Day}', '{checkNo}', 1, 0, '061001', '061001', 2, 9)");
            // The prepayment is stored under pay type PY100, which the tests read back as the cash
            // payment.
            if (paid > 0)
                Database.Exec($"INSERT INTO ORDER_AC (TAB_CODE, SALEDATE, CHECK_NO, SNO, PAY_TYPE, APPAMT, AMT, APPTYPE) VALUES ('1602', '{Day}', '{checkNo}', 1, 'PY100', {paid}, {paid}, '0')");
            // Only the key fields and server are set; the amounts live in the rows inserted above.
            return new SCHKINFO { saledate = Day, check_num = checkNo, tab_code = "1602", regempcode = "6101" };
        }

        /// <summary>The check of <see cref="Open"/> with 1.00 off each noodle (16.00 after the discount), prepaid and closed.</summary>
        internal static SaleID ClosedWithLineDiscount(string checkNo)
        {
            // 16.00 after the discount plus 1.35 tax gives a prepayment of 17.35.
            SCHKINFO check = Open(checkNo, 17.35);
            // The header AMT is lowered by hand so that it matches the discounted line.
            Database.Exec($"UPDATE ORDER_D SET DC_AMT = 1 WHERE SALEDATE = '{Day}' AND CHECK_NO = '{checkNo}'; UPDATE ORDER_H SET AMT = 16 WHERE SALEDATE = '{Day}' AND CHECK_NO = '{checkNo}'");
            Assert.True(Close(false, false, check).Item1);
            return SaleOf(checkNo);
        }

        static string Value(string sql) => clsDBProcess.DBSelect(sql, true);

        internal static SaleID SaleOf(string checkNo)
        {
            // HDATE and HNO are joined with '|' and split again. When no sale has this CHECK_LINK,
            // the split gives fewer than two parts, and the tests rely on null coming back.
            string[] id = Value($"SELECT HDATE + '|' + HNO FROM SALE_H WHERE CHECK_LINK = '{Day}{checkNo}'").Split('|');
            return id.Length == 2 ? new SaleID(id[0], id[1]) : null;
        }

        /// <summary>Closes the checks paid in full; receipts print only when asked (they print in the background).</summary>
        internal static Tuple<bool, List<Bitmap>> Close(bool print, bool image, params SCHKINFO[] checks) =>
            SalesRepository.InsertFinalPay(checks.ToList(), "", SettleType.NORMAL, "DINEIN", false, true, print, new PAYINFO { dpayed = 19.35 }, 0, "", 19.35, image);

        string Receipt(string expected)
        {
            // Polls up to 100 × 100 ms, about ten seconds, until the file holds the expected text.
            // It returns whatever is there then, or "" if there is no file.
            string file = Path.Combine(spool, "RECEIPT.txt");
            for (int i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).Contains(expected)); i++)
                Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void CashPaymentIsRecordedOnTheOpenCheck()
        {
            SCHKINFO check = Open("61001");

            // The recorded APPAMT is the 19.35 balance, while CASH_PAID and CASH_CHANGE keep 20
            // and 0.65. POS 01 and cashbox CB100 come from the seeded config.
            Assert.True(SalesRepository.InsertCashPayment(new PAYINFO { dpayed = 20, dchange = 0.65, dorgbal = 19.35 }, "0", check));
            // The second payment on the same check becomes SNO 2 and carries the POS and cashbox
            // passed here.
            Assert.True(SalesRepository.InsertCashPayment(new PAYINFO { dpayed = 5, dchange = 1, dorgbal = 4 }, "0", check, true, "02", "CB200"));

            string where = $"SALEDATE = '{Day}' AND CHECK_NO = '61001'";
            Assert.Equal("PY100|19.3500|20.0000|0.6500|FC100|01|CB100", Value($"SELECT PAY_TYPE + '|' + CAST(APPAMT AS varchar) + '|' + CAST(CASH_PAID AS varchar) + '|' + CAST(CASH_CHANGE AS varchar) + '|' + CurrencyCode + '|' + POS_ID + '|' + CASHBOX FROM ORDER_AC WHERE {where} AND SNO = 1"));
            Assert.Equal("5.0000|02|CB200", Value($"SELECT CAST(APPAMT AS varchar) + '|' + POS_ID + '|' + CASHBOX FROM ORDER_AC WHERE {where} AND SNO = 2"));
            // REG_EMPCODE comes from the check's regempcode, 6101.
            Assert.Equal("6101", Value($"SELECT REG_EMPCODE FROM ORDER_H WHERE {where}"));
        }

        [Fact]
        public void FinalPayClosesTheCheckIntoASaleAndPrintsTheReceipt()
        {
            SCHKINFO check = Open("61002", 19.35);

            Assert.True(Close(true, false, check).Item1);

            SaleID sale = SaleOf("61002");
            Assert.NotNull(sale);
            // The sale is dated by the business day, today, not by Day.
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), sale.Hdate);
            // TAMT is 18 + 1.35. A check without a customer is booked to 10000000.
            Assert.Equal("19.3500|1602|6101|10000000", Value($"SELECT CAST(TAMT AS varchar) + '|' + TAB_CODE + '|' + REG_EMPCODE + '|' + CUSTOMER_CODE FROM SALE_H WHERE HDATE = '{sale.Hdate}' AND HNO = '{sale.Hno}'"));
            Assert.Equal("061001|2.0000", Value($"SELECT ITEM_CODE + '|' + CAST(QTY AS varchar) FROM SALE_D WHERE HDATE = '{sale.Hdate}' AND HNO = '{sale.Hno}'"));
            Assert.Equal("PY100|19.3500|0", Value($"SELECT PAY_TYPE + '|' + CAST(APPAMT AS varchar) + '|' + CAST(CANCEL_SNO AS varchar) FROM SALE_AC WHERE HDATE = '{sale.Hdate}' AND HNO = '{sale.Hno}'"));
            // Closing removes the order lines and frees the table: STATE goes from 1 to 0.
            Assert.Equal("0", Value($"SELECT COUNT(*) FROM ORDER_D WHERE SALEDATE = '{Day}' AND CHECK_NO = '61002'"));
            Assert.Equal("0", Value("SELECT STATE FROM TAB WHERE TAB_CODE = '1602'"));
            string receipt = Receipt("Noodles");
            // " +" lets the column padding vary.
            Assert.Matches(@"2  Noodles +18\.00", receipt);
            Assert.Matches(@"Total : +19\.35", receipt);
        }

        [Fact]
        public void ReceiptImageIsReturnedInsteadOfPrinted()
        {
            var result = Close(false, true, Open("61003", 19.35));

            Assert.True(result.Item1);
            using (Bitmap receipt = Assert.Single(result.Item2))
                Assert.True(receipt.Height > 200);
            // With image set and print off, the receipt comes back as one bitmap and nothing is
            // spooled.
            Assert.False(File.Exists(Path.Combine(spool, "RECEIPT.txt")));
        }

        [Fact]
        public void PartialPaymentLeavesTheCheckOpen()
        {
            SCHKINFO check = Open("61004", 10);

            // Only 10 of 19.35 is paid, with 9.35 passed as the remaining amount. The call still
            // succeeds, but no sale is made and the ORDER_H row stays.
            var result = SalesRepository.InsertFinalPay(new List<SCHKINFO> { check }, "", SettleType.NORMAL, "DINEIN", true, true, true, new PAYINFO { dpayed = 10 }, 9.35, "", 19.35, false);

            Assert.True(result.Item1);
            Assert.Null(SaleOf("61004"));
            Assert.Equal("1", Value($"SELECT COUNT(*) FROM ORDER_H WHERE SALEDATE = '{Day}' AND CHECK_NO = '61004'"));
        }

        [Fact]
        public void CheckThatIsNotOpenIsNotClosed()
        {
            // Check 61999 has no ORDER_H row, so the close fails and no sale appears.
            Assert.False(Close(false, false, new SCHKINFO { saledate = Day, check_num = "61999", tab_code = "1602" }).Item1);
            Assert.Null(SaleOf("61999"));
        }

        [Fact]
        public void NoTaxCheckClosesWithoutTax()
        {
            SCHKINFO check = Open("61010", 18);
            // With NOTAX set, 18 is prepaid instead of 19.35.
            Database.Exec($"UPDATE ORDER_H SET NOTAX = 1 WHERE SALEDATE = '{Day}' AND CHECK_NO = '61010'");

            Assert.True(Close(false, false, check).Item1);

            SaleID sale = SaleOf("61010");
            // Both TAX and TAX1 are zero, and TAMT equals the 18.00 of goods.
            Assert.Equal("0.0000|0.0000|18.0000", Value($"SELECT CAST(TAX AS varchar) + '|' + CAST(TAX1 AS varchar) + '|' + CAST(TAMT AS varchar) FROM SALE_H WHERE HDATE = '{sale.Hdate}' AND HNO = '{sale.Hno}'"));
        }

        [Fact]
        public void CustomerEarnsPointsAndIsAddedWhenUnknown()
        {
            SCHKINFO check = Open("61005", 19.35);
            // No CUSTOMER row exists yet for this code.
            check.customercode = "16100001";

            Assert.True(Close(false, false, check).Item1);

            SaleID sale = SaleOf("61005");
            // 1.80 equals 10% of the 18.00 before tax.
            Assert.Equal("16100001|1.80", Value($"SELECT CUSTOMER_CODE + '|' + CAST(ADDPOINT AS varchar) FROM SALE_H WHERE HDATE = '{sale.Hdate}' AND HNO = '{sale.Hno}'"));
            // The unknown customer is created on close and holds the points just earned.
            Assert.Equal("1.80", Value("SELECT ADDPOINT FROM CUSTOMER WHERE CUSTOMER_CODE = '16100001'"));
        }

        [Fact]
        public void SettledDeliveriesArePaidInFullAndSummedForTheDriver()
        {
            // The BAS_MESSAGE texts supply the report's labels, which the asserts below match.
            Database.Exec(@"INSERT INTO SERVICE_PROVIDER (SPROVIDER_CODE, NAME, AccountCode) VALUES ('SP61', 'FoodNow', 'PY161');
                DELETE FROM BAS_MESSAGE WHERE MSG_ID IN ('6054', '6056', '6058', '1868');
                INSERT INTO BAS_MESSAGE (MSG_ID, PRINTMSG) VALUES ('6054', 'Driver report'), ('6056', 'Check'), ('6058', 'Orders'), ('1868', 'Total')");
            // Both checks are delivery ("R") checks with no prepayment; 61007 goes through
            // provider SP61.
            SCHKINFO own = Open("61006", 0, "R"), provider = Open("61007", 0, "R");
            // Only the provider check is marked paid and carries a 3.00 delivery charge. Both
            // checks have driver 6101.
            Database.Exec($@"UPDATE ORDER_H SET SPROVIDER_CODE = 'SP61', PAID = 1, DEL_CHARGE = 3 WHERE SALEDATE = '{Day}' AND CHECK_NO = '61007';
                INSERT INTO ORDER_DEL (TAB_CODE, SALEDATE, CHECK_NO, DEL_EMPCODE) VALUES ('1602', '{Day}', '61006', '6101'), ('1602', '{Day}', '61007', '6101')");

            DeliveryRepository.SettleOrders(new[] { own, provider });

            SaleID first = SaleOf("61006"), second = SaleOf("61007");
            // The driver's own check is settled in cash: 19.35 under PY100.
            Assert.Equal("PY100|19.3500", Value($"SELECT PAY_TYPE + '|' + CAST(APPAMT AS varchar) FROM SALE_AC WHERE HDATE = '{first.Hdate}' AND HNO = '{first.Hno}'"));
            // The provider check is settled to the provider's AccountCode PY161, for 19.35 + 3 =
            // 22.35.
            Assert.Equal("PY161|22.3500", Value($"SELECT PAY_TYPE + '|' + CAST(APPAMT AS varchar) FROM SALE_AC WHERE HDATE = '{second.Hdate}' AND HNO = '{second.Hno}'"));
            Assert.Equal("22.3500", Value($"SELECT TAMT FROM SALE_H WHERE HDATE = '{second.Hdate}' AND HNO = '{second.Hno}'"));
            // The report total is 19.35 + 22.35 = 41.70. Waiting for that text means the report
            // has finished.
            string report = Receipt("41.70");
            Assert.Contains("Driver report", report);
            Assert.Contains("Han", report);
            Assert.Contains(first.Hdate + first.Hno, report);
            Assert.Matches(@"Orders : +2", report);
            Assert.Matches(@"Total : +41\.70", report);
            // The driver report lists checks and totals, not items.
            Assert.DoesNotContain("Noodles", report);
        }

        [Fact]
        public void DeliveryShortageIsBookedToTheOpenCashierBank()
        {
            // Bank 0001/CB100 has CLOSE_TYPE 0 and 0002/CB101 has 1. The shortage must go to the
            // first.
            Database.Exec($"INSERT INTO CASHIER_BANK (HDATE, HNO, CASHBOX, POS_ID, CLOSE_TYPE) VALUES ('{Day}', '0001', 'CB100', '01', '0'), ('{Day}', '0002', 'CB101', '01', '1')");

            // 15 paid plus 4.35 short covers the 19.35 total.
            Assert.True(SalesRepository.InsertFinalPay(new List<SCHKINFO> { Open("61008", 15, "R") }, "", SettleType.Delivery, "DELIVERY", false, true, false,
                new PAYINFO { dpayed = 15, shortage = 4.35 }, 0, "", 19.35));

            SaleID sale = SaleOf("61008");
            Assert.Equal($"{Day}|0001|CB100|01", Value($"SELECT HDATE + '|' + HNO + '|' + CASHBOX + '|' + POS_ID FROM DEL_SHORT_D WHERE SALE_HDATE = '{sale.Hdate}' AND SALE_HNO = '{sale.Hno}'"));
            // Exactly one shortage row is written, not one for each bank.
            Assert.Equal("1", Value($"SELECT COUNT(*) FROM DEL_SHORT_D WHERE SALE_HDATE = '{sale.Hdate}' AND SALE_HNO = '{sale.Hno}'"));
        }

        [Fact]
        public void ClosedSaleIsFoundByItsIdAndDates()
        {
            SCHKINFO check = Open("61009", 19.35);
            check.customercode = "16100001";
            // The customer row is added after Open and before Close, so the sale can show the name
            // Yoon.
            Database.Exec("INSERT INTO CUSTOMER (CUSTOMER_CODE, LASTNAME) VALUES ('16100001', 'Yoon')");
            Close(false, false, check);
            SaleID sale = SaleOf("61009");

            Assert.Equal(Day + "61009", SalesRepository.GetSale(sale)["CHECK_LINK"].ToString());
            Assert.Equal("061001", Assert.Single(SalesRepository.GetSaleDetails(sale).Rows.Cast<System.Data.DataRow>())["ITEM_CODE"].ToString());
            Assert.Equal(19.35, SalesRepository.GetTAMT(sale), 4);
            Assert.True(SalesRepository.GetSaleMinDate() <= DateTime.Now);
            // Other sales may exist today, so the list is filtered to this CHECK_LINK.
            SaleID listed = Assert.Single(SalesRepository.GetCheckLinkBetween(DateTime.Today, DateTime.Today, SaleStatusEnum.Normal), s => s.CheckLink == Day + "61009");
            Assert.Equal(sale.Hno, listed.Hno);
            Assert.Equal("Yoon", listed.CusotmerName);
            Assert.Equal(19.35, listed.TAMT, 4);
            Assert.NotNull(listed.SaleAcLastUpdate);
            // An HNO with no sale behind it yields null, not an empty row.
            Assert.Null(SalesRepository.GetSale(new SaleID(sale.Hdate, "9999")));
        }
    }
}
