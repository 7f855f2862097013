/*
 * Tests the printing of order bills, delivery slips, waiting tickets and split slips. Each
 * instance sends the print spool to its own temp folder and reloads the shop settings with Shop.
 * Order writes one dine-in check with its header, lines, modifier and payment, and each test calls
 * an OrdCommon method and reads the spool text for a port with Spooled. Methods that take a job
 * list only fill that list; PrintedOn sends it through the print timer. Shop, Set and Spooled are
 * internal static so that DeliveryPrintTests can reuse them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using POPsAPI.Common;
using Xunit;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class OrderBillTests : IDisposable
    {
        private const string Day = "20260405";

        public OrderBillTests()
        {
            PrintXP.Spool.Folder = Path.Combine(Path.GetTempPath(), "popsapi-bill-" + Guid.NewGuid().ToString("N"));
            Shop();
        }

        /// <summary>Codes of new customers, addresses, items and tables are MAX + 1 and lists show
        /// every row, so the test's own rows go again.</summary>
        public void Dispose()
        {
            Database.Exec("DELETE FROM ITEM WHERE ITEM_CODE IN ('040001', '040002')");
            Database.Exec("DELETE FROM TAB WHERE TAB_CODE = '0401'");
            Database.Exec("DELETE FROM CUSTOMER WHERE CUSTOMER_CODE IN ('04000001', '04000002')");
            Database.Exec("DELETE FROM CUSTOMER_ADDRESS WHERE ADDRESS_CODE = '040000001'");
            if (Directory.Exists(PrintXP.Spool.Folder))
                Directory.Delete(PrintXP.Spool.Folder, true);
        }

        /// <summary>The shop's bill settings, printers, taxes (5 % and 2.5 %) and print labels.</summary>
        internal static void Shop()
        {
            // BILL and RECEIPT are the port names whose spool files Spooled reads.
            Set("POSUNIT WHERE POS_ID = '01' AND UNITTYPE IN ('B00', 'R00')",
                "POSUNIT (POS_ID, UNITTYPE, PORT) VALUES ('01', 'B00', 'BILL'), ('01', 'R00', 'RECEIPT')");
            // CF/101 and CF/102 hold the 5 % GST and 2.5 % PST that the bill totals use.
            Set("BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('100', '101', '102', '103', '109', '121')",
                "BAS_D (BASH_CODE, BASD_CODE, FILED1, FILED2, FILED3, FILED11) VALUES ('CF', '100', 'Corner Cafe', NULL, NULL, NULL), " +
                "('CF', '101', 'GST', '5', NULL, NULL), ('CF', '102', 'PST', '2.5', NULL, NULL), ('CF', '103', 'XT', '', NULL, NULL), " +
                "('CF', '109', NULL, NULL, NULL, NULL), ('CF', '121', NULL, 'F2100', '1', '0')");
            Set("POS WHERE POS_ID = '01'", "POS (POS_ID, NAME, LANGUAGE) VALUES ('01', 'Front', 'ENG')");
            Set("BAS_D WHERE BASH_CODE = 'FM' AND BASD_CODE = '110'", "BAS_D (BASH_CODE, BASD_CODE, FILED1) VALUES ('FM', '110', '0.00')");
            Set("BAS_MESSAGE WHERE MSG_ID IN ('1586', '1594', '1595', '1645', '6046', '5275', '6273', '1446')",
                "BAS_MESSAGE (MSG_ID, MSG, PRINTMSG) VALUES ('1586', 'Check', 'Check'), ('1594', 'Total', 'Total'), ('1595', 'Sub Total', 'Sub Total'), " +
                "('1645', 'Net', 'Net'), ('6046', 'Discount', 'Discount'), ('5275', 'Balance', 'Balance'), ('6273', 'New', 'New'), ('1446', 'Your number', 'Your number')");
        }

        internal static void Set(string deleteFrom, string insertInto)
        {
            // deleteFrom holds the table and its WHERE clause, so running Set again replaces the
            // rows instead of duplicating them; either statement failing fails the test through
            // Exec.
            Database.Exec("DELETE FROM " + deleteFrom);
            Database.Exec("INSERT INTO " + insertInto);
        }

        /// <summary>
        /// A port with no spool file reads as "", which tests use to assert that nothing was
        /// printed.
        /// </summary>
        internal static string Spooled(string port) => File.Exists(PrintXP.Spool.FileOf(port)) ? File.ReadAllText(PrintXP.Spool.FileOf(port)) : "";

        /// <summary>A dine-in check at table T5 served by Kim Park: 2 burgers with extra cheese
        /// (8.00 + 1.00, 1.00 off each) and fries at 4.00, 5.00 paid in cash ahead.</summary>
        private static void Order(string check)
        {
            Set("EMPLOYEE WHERE EMPLOYEE_CODE = '4001'", "EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME) VALUES ('4001', 'Kim', 'Park')");
            Set("TAB WHERE TAB_CODE = '0401'", "TAB (TAB_CODE, NAME) VALUES ('0401', 'T5')");
            Set("ITEM WHERE ITEM_CODE IN ('040001', '040002')", "ITEM (ITEM_CODE, NAME1) VALUES ('040001', 'Burger'), ('040002', 'Fries')");
            Set("MODIFIER_ENTITY WHERE MODIFIER_ECODE = '040001'", "MODIFIER_ENTITY (MODIFIER_ECODE, NAME) VALUES ('040001', 'Cheese')");
            Set("BAS_D WHERE BASH_CODE IN ('AD', 'DC', 'PY') AND BASD_CODE IN ('400', '100')",
                "BAS_D (BASH_CODE, BASD_CODE, NAME) VALUES ('AD', '400', 'Extra'), ('DC', '400', 'Happy hour'), ('PY', '100', 'CASH')");
            Database.Exec("INSERT INTO ORDER_H (SALEDATE, CHECK_NO, TAB_CODE, SERVER_EMPCODE, BUSI_TYPE, AMT, TAX) " +
                          $"VALUES ('{Day}', '{check}', '0401', '4001', 'D', 20, 1.5)");
            Database.Exec("INSERT INTO ORDER_D (SALEDATE, CHECK_NO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE, MPRICE, DC_AMT, DC_BAS) " +
                          $"VALUES ('{Day}', '{check}', 1, 0, '040001', '040001', 2, 8, 1, 1, 'DC400'), ('{Day}', '{check}', 2, 0, '040002', '040002', 1, 4, 0, 0, NULL)");
            Database.Exec("INSERT INTO ORDER_M (SALEDATE, CHECK_NO, SNO, LNO, TNO, MODIFIER_HCODE, MODIFIER_ECODE, ADDITIONAL_CODE) " +
                          $"VALUES ('{Day}', '{check}', 1, 0, 1, '4000', '040001', 'AD400')");
            Database.Exec($"INSERT INTO ORDER_AC (SALEDATE, CHECK_NO, SNO, PAY_TYPE, APPAMT, APPTYPE) VALUES ('{Day}', '{check}', 1, 'PY100', 5, '0')");
        }

        /// <summary>Queues the job list on the print timer, as the POS does, and waits until the port's spool file has it.</summary>
        internal static string PrintedOn(string port, ArrayList job)
        {
            var printer = new OrdCommon();
            // init comes before Printout, and the timer is switched off afterwards so that it does
            // not keep printing after the test.
            printer.init();
            printer.Printout(job);
            // Polls for up to 100 × 100 ms, about 10 seconds; if nothing arrives, the result is
            // "".
            for (int i = 0; i < 100 && Spooled(port) == ""; i++)
                Thread.Sleep(100);
            printer.setPrintTimer(false);
            return Spooled(port);
        }

        [Fact]
        public void OrderBillSpoolsItemsModifiersDiscountsTaxesAndTotals()
        {
            Order("40001");

            new OrdCommon().MakeOrderBill(Day, "40001", new ArrayList());

            string bill = Spooled("BILL");
            // Burgers 2 × (8 + 1) = 18.00 less 2 × 1 = 2.00, plus fries 4.00, give 22.00 sub total
            // and 20.00 net. GST 5 % gives 1.00 and PST 2.5 % gives 0.50, so the total is 21.50,
            // and 21.50 − 5.00 cash leaves 16.50. The check number 40001 prints as "40-001".
            foreach (string expected in new[] { "Corner Cafe", "Check# 40-001", "T5", "Kim Park", "2  Burger", "18.00", "Extra - Cheese", "Happy hour", "-2.00", "1  Fries", "4.00",
                                                 "Sub Total :", "22.00", "Net :", "20.00", "GST :", "1.00", "PST :", "0.50", "Total :", "21.50", "CASH", "5.00", "Balance :", "16.50" })
                Assert.Contains(expected, bill);
            // No line is starred because every line was entered in the same round, and exactly one
            // non-blank part between cuts means one bill.
            Assert.DoesNotContain("* ", bill);
            Assert.Single(bill.Split(new[] { "[CUT]" }, StringSplitOptions.RemoveEmptyEntries), part => part.Trim() != "");
        }

        [Fact]
        public void LinesAddedSinceTheLastRoundAreStarred()
        {
            Order("40002");
            Database.Exec($"UPDATE ORDER_D SET REG_DATE = DATEADD(minute, -5, REG_DATE) WHERE SALEDATE = '{Day}' AND CHECK_NO = '40002' AND SNO = 1");

            new OrdCommon().MakeOrderBill(Day, "40002", new ArrayList());

            string bill = Spooled("BILL");
            Assert.Contains("* : New", bill);
            Assert.Contains("1  * Fries", bill);
            Assert.Contains("2    Burger", bill);
        }

        [Fact]
        public void SecondLayoutPrintsTheItemDiscountOnceAfterTheItem()
        {
            Order("40005");
            // Setting FILED10 to '1' on CF/121 switches to the second layout, where the discount
            // line appears only once.
            Database.Exec("UPDATE BAS_D SET FILED10 = '1' WHERE BASH_CODE = 'CF' AND BASD_CODE = '121'");

            new OrdCommon().MakeOrderBill(Day, "40005", new ArrayList());

            string bill = Spooled("BILL");
            Assert.Single(bill.Split('\n'), line => line.Contains("Happy hour") && line.Contains("-2.00"));
        }

        [Fact]
        public void BillImageIsReturnedInsteadOfPrinted()
        {
            Order("40003");

            // Asking for the image returns a 576-pixel-wide Bitmap and spools nothing.
            using (Bitmap image = new OrdCommon().MakeOrderBill(Day, "40003", new ArrayList(), true))
            {
                Assert.Equal(576, image.Width);
                Assert.True(image.Height > 300);
            }
            Assert.Equal("", Spooled("BILL"));
        }

        [Fact]
        public void UnknownCheckGivesNoBill()
        {
            // An unknown check gives a null image and no spooled bill.
            Assert.Null(new OrdCommon().MakeOrderBill(Day, "49999", new ArrayList(), true));
            new OrdCommon().MakeOrderBill(Day, "49999", new ArrayList());
            Assert.Equal("", Spooled("BILL"));
        }

        [Fact]
        public void BillPrinterEmailSendsTheBillAsPdfToTheCustomer()
        {
            Order("40004");
            Set("CUSTOMER WHERE CUSTOMER_CODE = '04000001'", "CUSTOMER (CUSTOMER_CODE, FIRSTNAME, LASTNAME, PHONE, Mail) VALUES ('04000001', 'Ann', 'Lee', '5550401', 'ann@example.com')");
            Database.Exec($"UPDATE ORDER_H SET CUSTOMER_CODE = '04000001' WHERE SALEDATE = '{Day}' AND CHECK_NO = '40004'");
            // With the bill port set to 'email', the bill goes as a PDF to the check customer's
            // Mail address, and nothing is spooled under that port name.
            Database.Exec("UPDATE POSUNIT SET PORT = 'email' WHERE POS_ID = '01' AND UNITTYPE = 'B00'");
            using (var smtp = new SmtpListener())
            {
                smtp.Configure();

                new OrdCommon().MakeOrderBill(Day, "40004", new ArrayList());

                string mail = smtp.Message();
                Assert.NotNull(mail);
                Assert.Contains("Subject: Order Bill", mail);
                Assert.Contains("ann@example.com", mail);
                Assert.Contains(Day + "40004.pdf", mail);
                Assert.Contains("application/pdf", mail);
                // The first six base64 characters depend only on the leading bytes, so they appear
                // at the start of any base64-encoded PDF attachment.
                Assert.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("%PDF-")).Substring(0, 6), mail);
            }
            Assert.Equal("", Spooled("email"));
        }

        [Fact]
        public void DeliveryAddressSlipSpoolsOnTheBillAndKitchenPrinters()
        {
            Set("CUSTOMER WHERE CUSTOMER_CODE = '04000002'", "CUSTOMER (CUSTOMER_CODE, FIRSTNAME, LASTNAME, PHONE) VALUES ('04000002', 'Bo', 'Kang', '5550402')");
            Set("CUSTOMER_ADDRESS WHERE ADDRESS_CODE = '040000001'",
                "CUSTOMER_ADDRESS (ADDRESS_CODE, CUSTOMER_CODE, Address, City, State, Zip) VALUES ('040000001', '04000002', '12 Oak Ave', 'Springfield', 'IL', '62704')");
            // The slip is built from ORDER_DEL and the customer's address and phone.
            Database.Exec($"INSERT INTO ORDER_DEL (SALEDATE, CHECK_NO, ADDRESS_CODE, DEL_MEMO) VALUES ('{Day}', '40005', '040000001', 'Ring twice')");
            var job = new ArrayList();

            new OrdCommon().MakeDeliveryAddress(Day, "40005", job);

            // MakeDeliveryAddress only adds to the job list; PrintedOn sends that list to the BILL
            // port.
            string slip = PrintedOn("BILL", job);
            foreach (string expected in new[] { "CHECK NO", "40-005", "Address : 12 Oak Ave", "Springfield,IL 62704", "Phone   : 5550402", "Customer: Bo Kang", "Memo    : Ring twice", "[CUT]" })
                Assert.Contains(expected, slip);

            Set("POSUNIT WHERE POS_ID = '01' AND UNITTYPE = 'K04'", "POSUNIT (POS_ID, UNITTYPE, PORT) VALUES ('01', 'K04', 'KITCHEN4')");
            // With kitchen unit K04 and CF/120 FILED3 set to '2', the direct print is expected to
            // spool two cut-separated copies on KITCHEN4.
            Set("BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '120'", "BAS_D (BASH_CODE, BASD_CODE, FILED3) VALUES ('CF', '120', '2')");
            new OrdCommon().DirectPrint_DeliveryAddress(Day, "40005");

            string kitchen = Spooled("KITCHEN4");
            foreach (string expected in new[] { "40005", "12 Oak Ave", "Springfield", "IL", "62704", "5550402", "Bo Kang", "MEMO", "Ring twice" })
                Assert.Contains(expected, kitchen);
            // Splitting on "[CUT]" gives one more part than there are marks, so Length − 1 counts
            // the cuts.
            Assert.Equal(2, kitchen.Split(new[] { "[CUT]" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void CheckWithoutDeliveryLeavesTheJobListAlone()
        {
            var job = new ArrayList { "ORDER", "kept" };

            // Check 40006 has no delivery row, so the job list keeps exactly its two entries.
            new OrdCommon().MakeDeliveryAddress(Day, "40006", job);

            Assert.Equal(new ArrayList { "ORDER", "kept" }, job);
        }

        [Fact]
        public void WaitingNumberTicketShowsTheNumberAndWhoIsAhead()
        {
            // Entries 17 and 18 are waiting (STATE 0) and 19 is not. For 0002, number 18, only 17
            // is ahead, which gives "Current waiting : 1".
            Database.Exec($"INSERT INTO RESERVATION (HDATE, HNO, RESERVATION_TYPE, WAITNO, STATE) VALUES ('{Day}', '0001', 1, '17', 0), ('{Day}', '0002', 1, '18', 0), ('{Day}', '0003', 1, '19', 1)");
            // The number and time printed come from this table, not from RESERVATION.
            var waiting = new System.Data.DataTable();
            waiting.Columns.Add("WAITNO");
            waiting.Columns.Add("REG_DATE");
            waiting.Rows.Add("18", "2026-04-05 18:30");
            var job = new ArrayList();

            new OrdCommon().Print_WaitNo(Day, "0002", waiting, job);

            string ticket = PrintedOn("RECEIPT", job);
            foreach (string expected in new[] { "Your number", "18", "2026-04-05 18:30", "Current waiting : 1", "[CUT]" })
                Assert.Contains(expected, ticket);
        }

        [Fact]
        public void SplitAmountSlipListsEachShare()
        {
            var job = new ArrayList();

            // Each share line is printed as given, under the check number formatted as "40-007".
            new OrdCommon().Print_SplitAmt("40007", new ArrayList { "1/2 : 10.75", "2/2 : 10.75" }, job);

            string slip = PrintedOn("RECEIPT", job);
            foreach (string expected in new[] { "Check# 40-007", "1/2 : 10.75", "2/2 : 10.75", "[CUT]" })
                Assert.Contains(expected, slip);

            // The receipt spool is deleted so that the direct print's output is checked on its
            // own.
            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            new OrdCommon().Direct_Print_SplitAmt("40007", new ArrayList { "1/3 : 7.17" });
            Assert.Contains("Check# 40-007", Spooled("RECEIPT"));
            Assert.Contains("1/3 : 7.17", Spooled("RECEIPT"));
        }
    }
}
