/*
 * Tests the driver report and driver summary printouts. The constructor points the print spool at
 * a folder unique to the test instance, loads the shop's printers and labels through
 * OrderBillTests.Shop, and replaces the message labels, two drivers, and sale and delivery rows
 * for two days. Each test calls one OrdCommon print method and searches the RECEIPT spool text.
 * Dispose deletes the spool folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using POPsAPI.Common;
using Xunit;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class DeliveryPrintTests : IDisposable
    {
        private const string Day = "20260406";

        /// <summary>Driver Lee (4101) delivered 0001 (12.50), 0002 (20.00) and 0004 (9.00) today and
        /// one sale the next day; 0003 (7.25) went out with no driver; Choi (4102) delivered nothing.</summary>
        public DeliveryPrintTests()
        {
            // A fresh folder per instance means a spool file left by another test can never
            // satisfy these assertions.
            PrintXP.Spool.Folder = Path.Combine(Path.GetTempPath(), "popsapi-delivery-" + Guid.NewGuid().ToString("N"));
            OrderBillTests.Shop();
            // Set deletes the matching rows before inserting them, so the constructor can run
            // before every test without duplicate keys.
            OrderBillTests.Set("BAS_MESSAGE WHERE MSG_ID IN ('6054', '6055', '6056', '6058', '6276', '1523', '1868', '5536', '6114')",
                "BAS_MESSAGE (MSG_ID, MSG, PRINTMSG) VALUES ('6054', 'Driver report', 'Driver report'), ('6055', 'Driver summary', 'Driver summary'), " +
                "('6056', 'Check', 'Check'), ('6058', 'Orders', 'Orders'), ('6276', 'Deliveries', 'Deliveries'), ('1523', 'Amount', 'Amount'), " +
                "('1868', 'Total', 'Total'), ('5536', 'Paid', 'Paid'), ('6114', 'Short', 'Short')");
            OrderBillTests.Set("EMPLOYEE WHERE EMPLOYEE_CODE IN ('4101', '4102')", "EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME) VALUES ('4101', 'Jo', 'Lee'), ('4102', 'Su', 'Choi')");
            OrderBillTests.Set("SALE_H WHERE HDATE IN ('20260406', '20260407')",
                "SALE_H (HDATE, HNO, TAMT) VALUES ('20260406', '0001', 12.5), ('20260406', '0002', 20), ('20260406', '0003', 7.25), ('20260406', '0004', 9), ('20260407', '0001', 5)");
            OrderBillTests.Set("SALE_DEL WHERE HDATE IN ('20260406', '20260407')",
                "SALE_DEL (HDATE, HNO, DEL_EMPCODE) VALUES ('20260406', '0001', '4101'), ('20260406', '0002', '4101'), ('20260406', '0003', NULL), ('20260406', '0004', '4101'), ('20260407', '0001', '4101')");
        }

        public void Dispose()
        {
            if (Directory.Exists(PrintXP.Spool.Folder))
                Directory.Delete(PrintXP.Spool.Folder, true);
        }

        [Fact]
        public void DriverReportListsTheChosenOrdersByDriverWithTheTotals()
        {
            var orders = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(Day, "0001"), new KeyValuePair<string, string>(Day, "0002"), new KeyValuePair<string, string>(Day, "0003")
            };

            // The totals passed in are for the three chosen orders: 12.50 + 20.00 + 7.25 = 39.75,
            // with 30 paid and 39.75 − 30 = 9.75 short.
            new OrdCommon().PrintDeliveryDetails(orders, 39.75, 30, 9.75, 0);

            string report = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "Driver report", "Lee", "Check :", "202604060001", "12.50", "202604060002", "20.00", "[No Name]", "202604060003", "7.25",
                                                 "Orders :", "Total :", "39.75", "Paid :", "30.00", "Total Cash Over :", "Short :", "9.75" })
                Assert.Contains(expected, report);
            // Order 0004 was delivered by Lee on the same day but was not chosen, so it must be
            // absent; 202604070001 belongs to the next day.
            Assert.DoesNotContain("202604060004", report);
            Assert.DoesNotContain("202604070001", report);
            // The order count is 3 because it includes 0003, which has no driver.
            Assert.Contains("Orders :                                 3", report);
            // Each driver's name prints before that driver's orders, and the order without a
            // driver is grouped under "[No Name]".
            Assert.True(report.IndexOf("Lee") < report.IndexOf("202604060001") && report.IndexOf("[No Name]") < report.IndexOf("202604060003"));
        }

        [Fact]
        public void DriverSummaryCountsEachDriversDeliveriesOfTheDay()
        {
            // For Lee on this day the summary counts 0001, 0002 and 0004, that is 12.50 + 20.00 +
            // 9.00 = 41.50. The next day's 5.00 sale and the driverless 0003 are left out.
            new OrdCommon().PrintDeliverySummery(new[] { "4101", "4102" }, Day);

            string report = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "Driver summary", "Lee", "Deliveries :                             3", "Paid :                               41.50",
                                                 "Orders :                                 3", "Total :                              41.50" })
                Assert.Contains(expected, report);
            // Choi is passed in but has no delivery that day, so no section is printed for Choi.
            Assert.DoesNotContain("Choi", report);
        }
    }
}
