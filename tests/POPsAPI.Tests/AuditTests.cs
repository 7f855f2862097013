/*
 * Tests the order audit report that AuditRepository.REP_ORDER_DETAILS builds for a day range and a
 * pay status, reading its CurrentHeader, PrevHeader, CurrentDetails and PrevDetails tables. The
 * constructor writes the table, employee, item and message rows the report joins to. Each test
 * then writes order, log or sale rows for Day, and Dispose deletes that day's rows along with the
 * test items and tables. The last two tests create a SalesTests inside a using block, so its
 * constructor and Dispose run around the check they close through it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Models;
using Models.Enum;
using POPsAPI.Repositories;
using Xunit;

namespace POPsAPI.Tests
{
    /// <summary>
    /// Puts these tests in the same xUnit collection as the other database tests, so xUnit runs
    /// them one at a time against the shared database.
    /// </summary>
    [Collection("db")]
    public class AuditTests : IDisposable
    {
        /// <summary>
        /// The sale date of every order, log and sale row these tests write. Dispose deletes rows
        /// by this date.
        /// </summary>
        private const string Day = "20251110";

        /// <summary>Tables A1/A2, server Mia Cho (8001), soup and tea, and the change labels.</summary>
        public AuditTests()
        {
            OrderBillTests.Set("TAB WHERE TAB_CODE IN ('0801', '0802')", "TAB (TAB_CODE, NAME) VALUES ('0801', 'A1'), ('0802', 'A2')");
            OrderBillTests.Set("EMPLOYEE WHERE EMPLOYEE_CODE = '8001'", "EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME) VALUES ('8001', 'Mia', 'Cho')");
            OrderBillTests.Set("ITEM WHERE ITEM_CODE IN ('080001', '080002')", "ITEM (ITEM_CODE, NAME1) VALUES ('080001', 'Soup'), ('080002', 'Tea')");
            // The expected statuses are built from these texts. For example, 'Moved from' plus a
            // table name gives "Moved from A1", and 'Paid:' plus 'yes' gives "Paid: yes".
            OrderBillTests.Set("BAS_MESSAGE WHERE MSG_ID IN ('6615', '6622', '6627', '6623', '6618', '1736', '6887', '1972', '1973')",
                "BAS_MESSAGE (MSG_ID, MSG) VALUES ('6615', 'Moved from'), ('6622', 'to'), ('6627', 'Discount changed'), ('6623', 'Qty changed'), " +
                "('6618', 'Added'), ('1736', 'Void'), ('6887', 'Paid:'), ('1972', 'yes'), ('1973', 'no')");
        }

        public void Dispose()
        {
            // The order and order-log tables are keyed by SALEDATE, while the sale tables use
            // HDATE.
            foreach (string table in new[] { "ORDER_H", "ORDER_H_LOG", "ORDER_D", "ORDER_D_LOG" })
                Database.Exec($"DELETE FROM {table} WHERE SALEDATE = '{Day}'");
            Database.Exec($"DELETE FROM SALE_H WHERE HDATE = '{Day}'");
            Database.Exec($"DELETE FROM SALE_D WHERE HDATE = '{Day}'");
            // Item and table codes are numbered MAX + 1 elsewhere.
            Database.Exec("DELETE FROM ITEM WHERE ITEM_CODE IN ('080001', '080002')");
            Database.Exec("DELETE FROM TAB WHERE TAB_CODE IN ('0801', '0802')");
        }

        /// <summary>Open check 80001 moved from A1 to A2, then discounted (two logged versions); soup
        /// raised from 1 to 2, tea added and voided.</summary>
        [Fact]
        public void OpenCheckShowsItsLatestChangeItsEarlierVersionsAndTheLineChanges()
        {
            // The test writes no ORDER_H_LOG rows itself. After the two updates below, each of
            // which changes the check once, it expects the earlier versions to show up in
            // PrevHeader.
            Database.Exec("INSERT INTO ORDER_H (SALEDATE, CHECK_NO, TAB_CODE, BUSI_TYPE, AMT, PERSON, REG_EMPCODE, SERVER_EMPCODE, PAID) " +
                          $"VALUES ('{Day}', '80001', '0801', 'D', 20, 2, '8001', '8001', 0)");
            // TAB_OLD keeps the table the check left. The newest logged version reports it as
            // "Moved from A1".
            Database.Exec($"UPDATE ORDER_H SET TAB_CODE = '0802', TAB_OLD = '0801' WHERE SALEDATE = '{Day}' AND CHECK_NO = '80001'");
            Database.Exec($"UPDATE ORDER_H SET DC_AMT = 2 WHERE SALEDATE = '{Day}' AND CHECK_NO = '80001'");
            // SNO 1 now has quantity 2 against a logged 1, so it is expected as "Qty changed". SNO
            // 2 has no log, so it is "Added". SNO 3 is a -1 line whose CANCEL_SNO points at SNO 2,
            // so it is "Void".
            Database.Exec("INSERT INTO ORDER_D (TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE, CANCEL_SNO, REG_DATE) VALUES " +
                          $"('0802', '{Day}', '80001', 1, 0, '080001', '080001', 2, 8, NULL, '2025-11-10 12:00'), " +
                          $"('0802', '{Day}', '80001', 2, 0, '080002', '080002', 1, 4, NULL, '2025-11-10 12:10'), " +
                          $"('0802', '{Day}', '80001', 3, 0, '080002', '080002', -1, 4, 2, '2025-11-10 12:20')");
            // This is the only logged detail, and it becomes the single PrevDetails row.
            Database.Exec("INSERT INTO ORDER_D_LOG (ChangeID, TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE, REG_DATE) " +
                          $"VALUES (2, '0802', '{Day}', '80001', 1, 0, '080001', '080001', 1, 8, '2025-11-10 12:00')");

            // With Unpaid, the report reads open checks from ORDER_H.
            DataSet report = AuditRepository.REP_ORDER_DETAILS(Day, Day, PayStatusEnum.Unpaid);

            DataRow header = report.Tables["CurrentHeader"].Rows.Cast<DataRow>().Single();
            // The receipt number is the sale date, a hyphen, then the check number.
            Assert.Equal("20251110-80001", header["RECEIPT_NUMBER"]);
            Assert.Equal("A2", header["TableName"]);
            Assert.Equal("Mia Cho", header["LastEdit"]);
            Assert.Equal("Discount changed", header["Status"]);

            DataRow[] versions = report.Tables["PrevHeader"].Rows.Cast<DataRow>().ToArray();
            // Versions come newest first. The oldest has a null status because nothing comes
            // before it.
            Assert.Equal(new[] { "A2", "A1" }, versions.Select(v => v["TableName"].ToString()));
            Assert.Equal("Moved from A1", versions[0]["Status"]);
            Assert.Equal(DBNull.Value, versions[1]["Status"]);

            // The rows are sorted by SNO because the test does not rely on the report's row order.
            var lines = report.Tables["CurrentDetails"].Rows.Cast<DataRow>().OrderBy(r => (int)r["SNO"]).ToArray();
            Assert.Equal(new[] { "Qty changed", "Added", "Void" }, lines.Select(l => l["Status"].ToString()));
            Assert.Equal(new[] { "Soup", "Tea", "Tea" }, lines.Select(l => l["ItemName"].ToString()));

            DataRow earlier = report.Tables["PrevDetails"].Rows.Cast<DataRow>().Single();
            Assert.Equal("Soup", earlier["ItemName"]);
            // QTY comes back as a decimal, so the expected value is 1m.
            Assert.Equal(1m, earlier["QTY"]);
            Assert.Equal("Added", earlier["Status"]);
        }

        /// <summary>Soup on check 80004 logged at 1, 2 and 3: each version is compared with the one before it.</summary>
        [Fact]
        public void EachLoggedVersionOfALineIsComparedWithTheVersionBeforeIt()
        {
            // Check 80004 has no ORDER_H row, only three logged versions of line SNO 1, with
            // ChangeIDs 2 to 4 and quantities 1, 2 and 3.
            Database.Exec("INSERT INTO ORDER_D_LOG (ChangeID, TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE) VALUES " +
                          $"(2, '0801', '{Day}', '80004', 1, 0, '080001', '080001', 1, 8), (3, '0801', '{Day}', '80004', 1, 0, '080001', '080001', 2, 8), " +
                          $"(4, '0801', '{Day}', '80004', 1, 0, '080001', '080001', 3, 8)");

            var versions = AuditRepository.REP_ORDER_DETAILS(Day, Day, PayStatusEnum.Unpaid).Tables["PrevDetails"].Rows.Cast<DataRow>()
                .Where(r => r["CHECK_NO"].ToString() == "80004").OrderBy(r => (int)r["ChangeID"]);

            // The first version has nothing to compare with, so it is "Added". Then 1 to 2 and 2
            // to 3 each give "Qty changed".
            Assert.Equal(new[] { "Added", "Qty changed", "Qty changed" }, versions.Select(v => v["Status"].ToString()));
        }

        /// <summary>Sale 0001 was check 80002, whose open version (unpaid) is logged; sale 0002 was never changed.</summary>
        [Fact]
        public void PaidSaleIsMatchedToItsOpenCheckLogThroughTheCheckLinkAndUnchangedSalesAreLeftOut()
        {
            // Check 80002 is opened unpaid, then marked paid, then removed from ORDER_H, leaving
            // only its logged versions.
            Database.Exec($"INSERT INTO ORDER_H (SALEDATE, CHECK_NO, TAB_CODE, BUSI_TYPE, AMT, PAID) VALUES ('{Day}', '80002', '0801', 'D', 12, 0)");
            Database.Exec($"UPDATE ORDER_H SET PAID = 1 WHERE SALEDATE = '{Day}' AND CHECK_NO = '80002'");
            Database.Exec($"DELETE FROM ORDER_H WHERE SALEDATE = '{Day}' AND CHECK_NO = '80002'");
            // CHECK_LINK is Day followed by the check number, which ties sale 0001 to check 80002.
            // Sale 0002 links to 80003, which has no log, so Single expects it to be left out.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CHECK_LINK, TAB_CODE, BUSI_TYPE, AMT, PAID, REG_EMPCODE) VALUES " +
                          $"('{Day}', '0001', '{Day}80002', '0801', 'D', 12, 1, '8001'), ('{Day}', '0002', '{Day}80003', '0801', 'D', 5, 1, '8001')");

            DataSet report = AuditRepository.REP_ORDER_DETAILS(Day, Day, PayStatusEnum.Paid);

            DataRow header = report.Tables["CurrentHeader"].Rows.Cast<DataRow>().Single();
            Assert.Equal("20251110-80002", header["RECEIPT_NUMBER"]);
            // In a paid header, CHECK_NO holds the sale number HNO.
            Assert.Equal("0001", header["CHECK_NO"]);
            Assert.Equal("Paid: yes", header["Status"]);
            Assert.Equal(12m, header["AMT"]);
        }

        /// <summary>The rows of one table of a day's paid-check audit that belong to a check of <see cref="SalesTests"/>.</summary>
        static IEnumerable<DataRow> PaidAudit(string day, string table, string checkNo) =>
            AuditRepository.REP_ORDER_DETAILS(day, day, PayStatusEnum.Paid).Tables[table].Rows.Cast<DataRow>()
                .Where(r => r["RECEIPT_NUMBER"].ToString() == SalesTests.Day + "-" + checkNo);

        [Fact]
        public void PaidCheckWithALineDiscountShowsTheOrdersAmountAndNoChange()
        {
            using (new SalesTests())
            {
                SaleID sale = SalesTests.ClosedWithLineDiscount("61012");

                // The report is asked for the sale's HDATE, while PaidAudit matches the receipt
                // number on SalesTests.Day.
                DataRow header = PaidAudit(sale.Hdate, "CurrentHeader", "61012").Single();
                Assert.Equal(DBNull.Value, header["Status"]);
                Assert.Equal(16m, header["AMT"]);
            }
        }

        /// <summary>Check 61013 given 1.00 off, then 10 % off instead (1.80 of 18.00), then a guest added; paid.</summary>
        [Fact]
        public void PaidCheckWithARateDiscountShowsNoChangeSinceItsLastVersion()
        {
            using (new SalesTests())
            {
                SCHKINFO check = SalesTests.Open("61013", 17.35);
                // There are three separate updates, so each one is a separate change of the open
                // check.
                foreach (string change in new[] { "DC_AMT = 1, DC_ALL = 1", "DC_AMT = 0, DC_RATE_BAS = '10', DC_ALL = 1.8", "PERSON = 2" })
                    Database.Exec($"UPDATE ORDER_H SET {change} WHERE SALEDATE = '{SalesTests.Day}' AND CHECK_NO = '61013'");
                // Close returns a tuple, and Item1 must be true for the check to count as closed.
                Assert.True(SalesTests.Close(false, false, check).Item1);
                SaleID sale = SalesTests.SaleOf("61013");

                DataRow header = PaidAudit(sale.Hdate, "CurrentHeader", "61013").Single();
                Assert.Equal(DBNull.Value, header["Status"]);
                var versions = PaidAudit(SalesTests.Day, "PrevHeader", "61013");
                // ToString turns a null status into an empty string, so the last entry is the
                // version with no status.
                Assert.Equal(new[] { "Discount changed", "Discount changed", "" }, versions.Select(v => v["Status"].ToString()));
            }
        }
    }
}
