/*
 * Checks the receipt and slip printing of OrdCommon against the shared test database. The
 * constructor points the print spool at a new temporary folder and seeds the lookup rows that the
 * receipts read: messages, an employee, a table, two items and two pay types. Each test then
 * inserts its own sale or order for the fixed day under its own number, calls one printing method,
 * and searches the printed text for expected strings. Some methods write straight to the spool and
 * some fill a job list that OrderBillTests.PrintedOn turns into text. Dispose deletes the rows by
 * day and by the fixed codes, and it removes the spool folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Models;
using Models.Enum;
using POPsAPI.Common;
using Xunit;

namespace POPsAPI.Tests
{
    /// <summary>
    /// xUnit does not run classes of the same collection in parallel, so these tests never overlap
    /// with others that use the same database rows.
    /// </summary>
    [Collection("db")]
    public class ReceiptTests : IDisposable
    {
        /// <summary>
        /// Every sale, order and reason row in these tests uses this date, which lets Dispose clear
        /// them by day. Each test picks a different receipt number ("0001" to "0012") so its rows
        /// stand apart.
        /// </summary>
        private const string Day = "20260715";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own spool folder. The
        /// "N" format gives 32 hex digits without dashes, which keeps the folder name plain.
        /// </summary>
        public ReceiptTests()
        {
            PrintXP.Spool.Folder = Path.Combine(Path.GetTempPath(), "popsapi-receipt-" + Guid.NewGuid().ToString("N"));
            OrderBillTests.Shop();
            // Each Set call gives a filter on a table together with the rows to insert into it for
            // these tests.
            OrderBillTests.Set("BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('120', '124')",
                "BAS_D (BASH_CODE, BASD_CODE, FILED2, FILED3, FILED6) VALUES ('CF', '120', 'F1100', '1', NULL), ('CF', '124', NULL, NULL, '1')");
            // MSG and PRINTMSG hold the same text, so the assertions below hold whichever of the
            // two columns the printing reads.
            OrderBillTests.Set("BAS_MESSAGE WHERE MSG_ID IN ('1443', '1595', '5309', '6049', '2194', '5070', '1534', '6251', '6252')",
                "BAS_MESSAGE (MSG_ID, MSG, PRINTMSG) VALUES ('1443', 'Receipt', 'Receipt'), ('1595', 'Sub Total', 'Sub Total'), ('5309', 'Reprint', 'Reprint'), ('6049', 'Cash paid', 'Cash paid'), " +
                "('2194', 'Change', 'Change'), ('5070', 'Gift balance', 'Gift balance'), ('1534', 'Card no', 'Card no'), ('6251', 'Customer copy', 'Customer copy'), ('6252', 'Merchant copy', 'Merchant copy')");
            OrderBillTests.Set("BAS_MESSAGE WHERE MSG_ID IN ('6253', '6254', '6239', '6241', '6243', '6258', '5198', '6235', '5249', '6048')",
                "BAS_MESSAGE (MSG_ID, MSG, PRINTMSG) VALUES ('6253', 'VOID', 'VOID'), ('6254', 'Cancel manually', 'Cancel manually'), ('6239', 'Card', 'Card'), " +
                "('6241', 'Card type', 'Card type'), ('6243', 'Auth', 'Auth'), ('6258', 'DECLINED', 'DECLINED'), ('5198', 'Card', 'Card'), ('6235', 'Entry', 'Entry'), ('5249', 'Online', 'Online'), ('6048', 'Void bill', 'Void bill')");
            // The receipts below expect "Mia Cho", built from this first and last name, and "T7"
            // from the table row.
            OrderBillTests.Set("EMPLOYEE WHERE EMPLOYEE_CODE = '7101'", "EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME) VALUES ('7101', 'Mia', 'Cho')");
            OrderBillTests.Set("TAB WHERE TAB_CODE = '0711'", "TAB (TAB_CODE, NAME) VALUES ('0711', 'T7')");
            OrderBillTests.Set("ITEM WHERE ITEM_CODE IN ('071001', '071002')", "ITEM (ITEM_CODE, NAME1) VALUES ('071001', 'Pasta'), ('071002', 'Salad')");
            // The receipts print CASH and CARD for the PY100 and PY101 tenders that the sale rows
            // use.
            OrderBillTests.Set("BAS_D WHERE BASH_CODE = 'PY' AND BASD_CODE IN ('100', '101')",
                "BAS_D (BASH_CODE, BASD_CODE, NAME, FILED20) VALUES ('PY', '100', 'CASH', '6049'), ('PY', '101', 'CARD', '1534')");
        }

        /// <summary>
        /// Dispose also removes rows that only some tests insert, such as PAY_MST, the PY103 gift
        /// type, CREDIT and CUSTOMER. The deletes ignore rows that are missing, so running them
        /// after any test is harmless.
        /// </summary>
        public void Dispose()
        {
            // The sale tables are keyed by HDATE, so one delete per table clears every receipt
            // number used on Day.
            foreach (string table in new[] { "SALE_H", "SALE_D", "SALE_DC", "SALE_AC" })
                Database.Exec($"DELETE FROM {table} WHERE HDATE = '{Day}'");
            // The order tables use SALEDATE instead of HDATE.
            Database.Exec($"DELETE FROM ORDER_H WHERE SALEDATE = '{Day}'");
            Database.Exec($"DELETE FROM ORDER_D WHERE SALEDATE = '{Day}'");
            Database.Exec($"DELETE FROM ORDER_AC WHERE SALEDATE = '{Day}'");
            Database.Exec("DELETE FROM CUSTOMER WHERE CUSTOMER_CODE = '07100001'");
            // HDATE_LINK is the day followed by the receipt number, for example "202607150007", so
            // a prefix match clears every reason of the day.
            Database.Exec($"DELETE FROM REASON_H WHERE HDATE_LINK LIKE '{Day}%'");
            Database.Exec("DELETE FROM CREDIT WHERE CREDIT_NO = 'G-7100'");
            Database.Exec("DELETE FROM PAY_MST WHERE PayCode IN ('PY100', 'PY101')");
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'PY' AND BASD_CODE = '103'");
            Database.Exec("DELETE FROM ITEM WHERE ITEM_CODE IN ('071001', '071002')");
            Database.Exec("DELETE FROM TAB WHERE TAB_CODE = '0711'");
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('120', '124')");
            // TextSaleBillPrintsTheShopsTaxIds sets FILED9 on this row. It is reset to NULL rather
            // than deleted because the row is not one this class inserts.
            Database.Exec("UPDATE BAS_D SET FILED9 = NULL WHERE BASH_CODE = 'CF' AND BASD_CODE = '109'");
            // The folder is deleted with its contents, which covers every spool file the test
            // wrote.
            if (Directory.Exists(PrintXP.Spool.Folder))
                Directory.Delete(PrintXP.Spool.Folder, true);
        }

        /// <summary>Check 71-00n at table T7 served by Mia Cho: 2 pasta at 9.00 and a salad at 6.00, GST 1.20,
        /// total 25.20, paid 20.00 cash (30.00 handed over) and 5.20 by card.</summary>
        private static void Sale(string hno)
        {
            // CHECK_LINK is Day, then '7', then the receipt number. For "0002" that gives
            // "2026071570002", the key that the CHECK_LINK overloads take, and the receipts print
            // it as "20260715-70002". AMT 24 is 2 × 9 + 6, and TAMT 25.2 adds TAX1 1.2.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CHECK_LINK, TAB_CODE, BUSI_TYPE, REG_EMPCODE, SERVER_EMPCODE, AMT, DC_AMT, TAX1, TAMT, POS_ID) " +
                          $"VALUES ('{Day}', '{hno}', '{Day}7{hno}', '0711', 'D', '7101', '7101', 24, 0, 1.2, 25.2, '01')");
            // Pasta has quantity 2 at 9, so its line prints 18.00. Salad has one at 6.
            Database.Exec("INSERT INTO SALE_D (HDATE, HNO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE, SPRICE) " +
                          $"VALUES ('{Day}', '{hno}', 1, 0, '071001', '071001', 2, 9, 9), ('{Day}', '{hno}', 2, 0, '071002', '071002', 1, 6, 6)");
            // This is the cash tender: 20 applied, 30 handed over, and the 10 change is 30 − 20.
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT, APPTYPE, CASH_PAID, CASH_CHANGE, POS_ID) " +
                          $"VALUES ('{Day}', '{hno}', 1, 'PY100', 20, '0', 30, 10, '01')");
            // This is the card tender of 5.2, which brings the total to 20 + 5.2 = 25.2. IDSTR
            // '1111' is printed masked as "************1111", and APPNO and VISA show on the card
            // parts.
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT, APPTYPE, IDSTR, APPNO, CARDCOMPANY_NAME, CARDSWIP, POS_ID) " +
                          $"VALUES ('{Day}', '{hno}', 2, 'PY101', 5.2, '0', '1111', '123456', 'VISA', 'S', '01')");
        }

        /// <summary>The tickets of a spool file (a cut ends each).</summary>
        private static string[] Tickets(string spooled) => spooled.Split(new[] { "[CUT]" }, StringSplitOptions.None).Where(t => t.Trim() != "").ToArray();

        /// <summary>
        /// Prints the final receipt for day and receipt number and checks the header, the lines,
        /// the totals and both tenders. The expected 18.00 is the pasta line, 24.00 the subtotal
        /// and 10.00 the change.
        /// </summary>
        [Fact]
        public void FinalReceiptListsItemsTotalsAndTenders()
        {
            Sale("0001");

            // This overload takes no job list to inspect; its output is read back from the RECEIPT
            // spool.
            new OrdCommon("", 0).MakeFinalCheck(Day, "0001", new ArrayList(), new PAYINFO(), false, PrintTypeEnum.Receipt, false);

            // Spooled returns what was written to the RECEIPT spool as one string, and the
            // assertions search that string.
            string receipt = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "Corner Cafe", "T7", "Mia Cho", "Pasta", "18.00", "Salad", "6.00", "Sub Total", "24.00", "Total", "25.20", "Cash paid", "30.00", "Change", "10.00", "CARD", "5.20", "************1111", "VISA", "Merchant copy" })
                Assert.Contains(expected, receipt);
        }

        /// <summary>
        /// This overload fills the job list it is given, so the test checks the list instead of the
        /// spool.
        /// </summary>
        [Fact]
        public void FinalReceiptJobListHoldsTheSameReceipt()
        {
            Sale("0003");
            var job = new ArrayList();

            new OrdCommon("", 0).MakeFinalCheck(Day, "0003", job, "", new PAYINFO(), false, PrintTypeEnum.Receipt, false, false, 0d, "");

            // Joining the entries with newlines lets one Contains search cover every line of the
            // job.
            string lines = string.Join("\n", job.Cast<object>());
            // The job list starts with "CHECK".
            Assert.Equal("CHECK", job[0]);
            foreach (string expected in new[] { "Pasta", "18.00", "Salad", "25.20", "CASH", "20.00", "CARD", "5.20" })
                Assert.Contains(expected, lines);
        }

        /// <summary>
        /// Passes the CHECK_LINK key instead of day and number, and asks for an image.
        /// </summary>
        [Fact]
        public void FinalReceiptImageIsFoundByCheckLink()
        {
            Sale("0002");

            // The returned image is disposable and is released by the using block. A height over
            // 300 shows that the receipt has content.
            using (var image = new OrdCommon("", 0).MakeFinalCheck(Day + "70002", new ArrayList(), "", new PAYINFO(), PrintTypeEnum.Receipt, 0, "", true))
                Assert.True(image.Height > 300);
            // Building the image writes nothing to the spool, so the spooled text is empty.
            Assert.Equal("", OrderBillTests.Spooled("RECEIPT"));
        }

        /// <summary>
        /// Reprints a sale with two tenders and expects one slip per tender. It then reprints only
        /// the slip for tender "1", and finally the merchant slip for a card refund while the
        /// combined-receipt setting is on.
        /// </summary>
        [Fact]
        public void ReprintGivesOneSlipPerPaymentOrForTheOneAsked()
        {
            Sale("0003");

            // Reprinting with no payment chosen gives one slip for each SALE_AC row.
            new OrdCommon("", 0).RePrintChecks(Day, "0003", PrintTypeEnum.Receipt, 0, "");

            string slips = OrderBillTests.Spooled("RECEIPT");
            // Tickets splits the spool text at each cut, so two slips give two parts.
            string[] parts = Tickets(slips);
            Assert.Equal(2, parts.Length);
            foreach (string expected in new[] { "REPRINT", "20260715-70003", "Pasta", "Total :", "25.20", "Cash paid :", "30.00", "Change :", "10.00", "Customer Copy" })
                Assert.Contains(expected, parts[0]);
            // The cash slip carries none of the card digits, so the card details appear only on
            // the card slip.
            Assert.DoesNotContain("1111", parts[0]);
            foreach (string expected in new[] { "REPRINT", "Card :", "5.20", "************1111", "VISA", "123456", "Customer Copy" })
                Assert.Contains(expected, parts[1]);

            // Deleting the spool file makes the next Spooled call read only the output of the next
            // reprint.
            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            // Asking for payment "1" as a customer copy prints one slip, the cash one.
            new OrdCommon("", 0).RePrintChecks(Day, "0003", "1", false, PrintTypeEnum.Copy, OrdCommon.PrintTarget.CUSTOMER);
            slips = OrderBillTests.Spooled("RECEIPT");
            Assert.Single(Tickets(slips));
            Assert.Contains("Cash paid", slips);

            // One combined receipt (CF120 6): a card refund (APPTYPE 2) still gets its own slip.
            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            // FILED6 '1' on CF 120 is the setting the comment above refers to; Dispose deletes
            // this row with the CF rows.
            Database.Exec("UPDATE BAS_D SET FILED6 = '1' WHERE BASH_CODE = 'CF' AND BASD_CODE = '120'");
            // APPTYPE '2' turns the card tender into a refund for this last reprint.
            Database.Exec($"UPDATE SALE_AC SET APPTYPE = '2' WHERE HDATE = '{Day}' AND HNO = '0003' AND SNO = 2");
            new OrdCommon("", 0).RePrintChecks(Day, "0003", "2", false, PrintTypeEnum.Copy, OrdCommon.PrintTarget.MERCHANT);
            // Even with the setting on, the refund's card number still reaches the spool.
            Assert.Contains("************1111", OrderBillTests.Spooled("RECEIPT"));
        }

        /// <summary>
        /// Needs no sale rows: the slip is built only from the day, the number and the PAYINFO
        /// card.
        /// </summary>
        [Fact]
        public void CardVoidErrorSlipAsksForManualCancel()
        {
            // dorgbal 12.5 is expected to print as "12.50", and card number 4242 as
            // "************4242".
            var card = new PAYINFO { strcardno = "4242", dorgbal = 12.5 };
            // The Direct_ variant writes to the spool. The variant below fills a job list, and
            // PrintedOn prints that list.
            new OrdCommon("", 0).Direct_MakeCardVoidBill(Day, "0004", card);

            string slip = OrderBillTests.Spooled("RECEIPT");
            // The slip also shows the receipt key as the day followed by "0004".
            foreach (string expected in new[] { "VOID", "Cancel manually", "RECNO :", Day + "0004", "************4242", "12.50" })
                Assert.Contains(expected, slip);

            var job = new ArrayList();
            new OrdCommon("", 0).MakeCardVoidBill(Day, "0004", job, card);
            // Removing the spool file here leaves only what PrintedOn produces from the job list.
            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            slip = OrderBillTests.PrintedOn("RECEIPT", job);
            // The job-list version spells its labels differently ("VOID ERROR", "Cancel Manually")
            // from the spooled one.
            foreach (string expected in new[] { "VOID ERROR", "Cancel Manually", Day + "0004", "************4242", "12.50" })
                Assert.Contains(expected, slip);
        }

        [Fact]
        public void DeclinedSlipShowsTheCardAndTheDecline()
        {
            // No database rows are used. TenderType "Credit " ends with a space, and the slip is
            // expected to read "Credit Card :" next to the card number and company taken from
            // PAYINFO.
            new OrdCommon("", 0).DeclinedPrint(new PAYINFO { TranType = "Sale", TenderType = "Credit ", ApprovedAmount = "0.00", strcardno = "************4242", strcpname = "VISA" }, "R");

            string slip = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "Corner Cafe", "Sale", "Credit Card :", "0.00", "************4242", "VISA", "DECLINED" })
                Assert.Contains(expected, slip);
        }

        /// <summary>
        /// Cancels the card payment of an open order that has no sale rows yet, and expects two
        /// copies of a void slip with the amount negated.
        /// </summary>
        [Fact]
        public void FirstSaleCancelSlipShowsTheVoidedPayment()
        {
            // The order total 18 is 2 × 9 for the single pasta line below.
            Database.Exec($"INSERT INTO ORDER_H (SALEDATE, CHECK_NO, TAB_CODE, BUSI_TYPE, REG_EMPCODE, AMT) VALUES ('{Day}', '71005', '0711', 'D', '7101', 18)");
            Database.Exec($"INSERT INTO ORDER_D (SALEDATE, CHECK_NO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE) VALUES ('{Day}', '71005', 1, 0, '071001', '071001', 2, 9)");
            // APPTYPE '1' with 18.9 is the card payment that gets voided and prints as -18.90.
            Database.Exec($"INSERT INTO ORDER_AC (SALEDATE, CHECK_NO, SNO, PAY_TYPE, APPTYPE, APPAMT, IDSTR, APPNO, CARDCOMPANY_NAME) VALUES ('{Day}', '71005', 1, 'PY101', '1', 18.9, '4242', '654321', 'VISA')");

            // "1" is the payment number; SNO 1 is the only ORDER_AC row of this order.
            new OrdCommon("", 0).Direct_MakeFirstSaleCancelBill(Day, "71005", "1");
            string slip = OrderBillTests.Spooled("RECEIPT");
            string[] copies = Tickets(slip);
            // The spool holds two copies, and the first is the merchant copy checked below.
            Assert.Equal(2, copies.Length);
            // The check number prints as the day, a dash and CHECK_NO: "20260715-71005".
            foreach (string expected in new[] { "Void bill", "20260715-71005", "T7", "Mia Cho", "************4242", "VISA", "654321", "-18.90", "Merchant copy" })
                Assert.Contains(expected, copies[0]);

            var job = new ArrayList();
            new OrdCommon("", 0).MakeFirstSaleCancelBill(Day, "71005", "1", job);
            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            // The job-list version also gives two copies, with "Voided" as its heading.
            copies = Tickets(OrderBillTests.PrintedOn("RECEIPT", job));
            Assert.Equal(2, copies.Length);
            foreach (string expected in new[] { "Voided", "20260715-71005", "T7", "Mia Cho", "************4242", "VISA", "-18.90" })
                Assert.Contains(expected, copies[0]);
        }

        /// <summary>
        /// Prints the slip for one tender of a closed sale and expects the whole sale with the
        /// chosen card tender.
        /// </summary>
        [Fact]
        public void PaymentSlipListsTheSaleAndThePaymentChosen()
        {
            Sale("0006");

            // The key is day, receipt number and then "2". The slip shows the 5.20 card tender,
            // which is payment SNO 2.
            new OrdCommon("", 0).Direct_MakeSaleBill(Day + "0006" + "2", false, PrintTypeEnum.Receipt, new PAYINFO());
            string slip = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "20260715-70006", "T7", "Mia Cho", "Pasta", "-18.00", "Sub Total :", "24.00", "Total :", "25.20", "CARD :", "5.20", "************1111", "VISA", "123456" })
                Assert.Contains(expected, slip);

            var job = new ArrayList();
            new OrdCommon("", 0).MakeSaleBill(Day + "0006" + "2", job, false, PrintTypeEnum.Receipt);
            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            slip = OrderBillTests.PrintedOn("RECEIPT", job);
            // The job-list version uses other labels: AMOUNT DUE, Account NO and TroutD No for the
            // approval number 123456.
            foreach (string expected in new[] { "20260715-70006", "Pasta", "-18.00", "AMOUNT DUE :", "25.20", "Account NO :", "************1111", "TroutD No :", "123456" })
                Assert.Contains(expected, slip);
        }

        /// <summary>
        /// Voids tender 2 of a sale and expects the card amount and the items negated, the reason
        /// note, and no trace of the cash tender.
        /// </summary>
        [Fact]
        public void VoidReceiptOfOnePaymentShowsItTakenBack()
        {
            Sale("0007");
            OrderBillTests.Set("BAS_MESSAGE WHERE MSG_ID = '6731'", "BAS_MESSAGE (MSG_ID, MSG, PRINTMSG) VALUES ('6731', 'Reason', 'Reason')");
            // The reason row is found through HDATE_LINK, the day plus the receipt number. HTYPE
            // 'V' marks it with the type the void slip is expected to use.
            Database.Exec($"INSERT INTO REASON_H (HDATE_LINK, HTYPE, NOTE) VALUES ('{Day}0007', 'V', 'Wrong table')");

            // The trailing false asks for spooled text. The same call with true below returns an
            // image instead.
            new OrdCommon("", 0).Direct_MakeSaleBill(Day, "0007", "2", PrintTypeEnum.Void, 0, "", default(POPs.TABLEINFO), new PAYINFO(), false);

            string slip = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "20260715-70007", "-2 Pasta", "-18.00", "Card :", "-5.20", "************1111", "VISA", "Reason: Wrong table", "Customer copy" })
                Assert.Contains(expected, slip);
            // The 20.00 cash tender is absent, so only the voided card payment is listed.
            Assert.DoesNotContain("20.00", slip);
            using (var image = new OrdCommon("", 0).Direct_MakeSaleBill(Day, "0007", "2", PrintTypeEnum.Void, 0, "", default(POPs.TABLEINFO), new PAYINFO(), true))
                Assert.True(image.Height > 300);

            // The job-list version needs PAY_MST rows for both tenders; Dispose deletes them.
            Database.Exec("INSERT INTO PAY_MST (PayCode, NAME, Field20) VALUES ('PY100', 'CASH', ''), ('PY101', 'CARD', '')");
            var job = new ArrayList();
            new OrdCommon("", 0).MakeSaleBill(Day, "0007", "2", job, PrintTypeEnum.Void, 0, "");
            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            slip = OrderBillTests.PrintedOn("RECEIPT", job);
            // The job-list version adds "VOID AMOUNT :" with the positive 5.20.
            foreach (string expected in new[] { "Voided", "20260715-70007", "-1   Salad", "-6.00", "CARD :", "-5.20", "************1111", "VISA", "VOID AMOUNT :", "5.20" })
                Assert.Contains(expected, slip);
        }

        /// <summary>
        /// Uses a closed sale that has a line discount and expects the voided line and the subtotal
        /// to show the same -16.00.
        /// </summary>
        [Fact]
        public void VoidSlipOfASaleWithALineDiscountAddsUpToItsSubTotal()
        {
            // SalesTests is created and disposed around the test, so the sale it builds is set up
            // and cleared by that class.
            using (new SalesTests())
            {
                SaleID sale = SalesTests.ClosedWithLineDiscount("61013");

                new OrdCommon("", 0).Direct_MakeSaleBill(sale.Hdate, sale.Hno, "1", PrintTypeEnum.Void, 0, "", default(POPs.TABLEINFO), new PAYINFO(), false);

                string slip = OrderBillTests.Spooled("RECEIPT");
                // The regular expression allows any spacing between the item and its amount, so
                // the check does not depend on column layout.
                Assert.Matches(@"-2 Noodles\s*-16\.00", slip);
                Assert.Matches(@"Sub Total :\s*-16\.00", slip);
            }
        }

        /// <summary>
        /// Checks that the shop's tax id, stored in FILED9 of CF 109, reaches a line of the text
        /// sale bill.
        /// </summary>
        [Fact]
        public void TextSaleBillPrintsTheShopsTaxIds()
        {
            Sale("0010");
            // Dispose sets FILED9 back to NULL.
            Database.Exec("UPDATE BAS_D SET FILED9 = 'GST-7710' WHERE BASH_CODE = 'CF' AND BASD_CODE = '109'");
            Database.Exec("INSERT INTO PAY_MST (PayCode, NAME, Field20) VALUES ('PY100', 'CASH', ''), ('PY101', 'CARD', '')");

            var job = new ArrayList();
            new OrdCommon("", 0).MakeSaleBill(Day, "0010", "1", job, PrintTypeEnum.Receipt, 0, "");

            // Only one job line has to contain the id; each entry is turned into a string to
            // search it.
            Assert.Contains(job.Cast<object>(), line => line.ToString().Contains("GST-7710"));
        }

        /// <summary>
        /// Prints the receipt of a cash tender taken from PAYINFO rather than from the SALE_AC
        /// rows.
        /// </summary>
        [Fact]
        public void PaymentReceiptShowsTheTenderTaken()
        {
            Sale("0008");
            // dpayed 20 is expected to print as "CASH : 20.00".
            var cash = new PAYINFO { dpayed = 20, dchange = 10, dorgbal = 25.2 };

            new OrdCommon("", 0).Direct_MakeSaleBill(Day + "0008", "CASH", cash, 0);
            string slip = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "Receipt", "20260715-70008", "T7", "Mia Cho", "CASH :", "20.00", "Customer copy" })
                Assert.Contains(expected, slip);

            var job = new ArrayList();
            new OrdCommon("", 0).MakeSaleBill(Day + "0008", "CASH", job, cash, 0);
            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            slip = OrderBillTests.PrintedOn("RECEIPT", job);
            // In the job-list version the lines show the quantity and the unit price, "2    Pasta"
            // at 9.00, instead of the line total.
            foreach (string expected in new[] { "20260715-70008", "2    Pasta", "9.00", "1    Salad", "6.00", "CASH :", "20.00" })
                Assert.Contains(expected, slip);
        }

        /// <summary>
        /// Prints a refund from a table of returned lines and expects the amounts negated.
        /// </summary>
        [Fact]
        public void RefundReceiptListsTheReturnedLinesNegated()
        {
            Sale("0009");
            // Every column is added without a type, so each row value is stored as the string
            // given.
            var lines = new System.Data.DataTable();
            foreach (string column in new[] { "SNO", "HDATE", "HNO", "PRICE", "NAME", "QTY" })
                lines.Columns.Add(column);
            // One pasta is returned at 9, with quantity -1.
            lines.Rows.Add("1", Day, "0009", "9", "Pasta", "-1");
            // The 9.45 paid back is the 9 for the pasta plus 0.45 tax.
            var cash = new PAYINFO { dpayed = 9.45 };

            // Each call gets its own copy of the table, so the second call does not see any change
            // the first makes to it. The values 9 and 0.45 match the expected "Sub Total : 9.00"
            // and "-0.45".
            new OrdCommon("", 0).Direct_MakeSaleBill(Day + "0009", "CASH", lines.Copy(), cash, 0, 9, 0.45, OrdCommon.PrintTarget.CUSTOMER, default(POPs.TABLEINFO), new OrderCharges { Tax = 0.45 });
            string slip = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "20260715-70009", "1      Pasta", "-9.00", "Sub Total :", "9.00", "-0.45", "-9.45" })
                Assert.Contains(expected, slip);

            var job = new ArrayList();
            new OrdCommon("", 0).MakeSaleBill(Day + "0009", "CASH", lines.Copy(), job, cash, 0, 9, 0.45, OrdCommon.PrintTarget.CUSTOMER);
            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            slip = OrderBillTests.PrintedOn("RECEIPT", job);
            // The job-list version heads the slip "Refund" and shows the tax as a positive "TAX :
            // 0.45".
            foreach (string expected in new[] { "Refund", "1    Pasta", "-9.00", "TAX :", "0.45", "CASH :", "-9.45" })
                Assert.Contains(expected, slip);
        }

        /// <summary>
        /// Prints a bill for an order that is still open, with only ORDER_H and ORDER_D rows, and
        /// the tender passed in.
        /// </summary>
        [Fact]
        public void CheckBillOfAnOpenCheckShowsItsPayment()
        {
            Database.Exec($"INSERT INTO ORDER_H (SALEDATE, CHECK_NO, TAB_CODE, BUSI_TYPE, REG_EMPCODE, AMT) VALUES ('{Day}', '71010', '0711', 'D', '7101', 18)");
            Database.Exec($"INSERT INTO ORDER_D (SALEDATE, CHECK_NO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE) VALUES ('{Day}', '71010', 1, 0, '071001', '071001', 2, 9)");

            // The change of 2 is 20 paid less the order's 18.
            new OrdCommon("", 0).MakeCheckBill(Day, "71010", new ArrayList(), "CASH", new PAYINFO { dpayed = 20, dchange = 2 }, PrintTypeEnum.Receipt, "");

            string slip = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "20260715-71010", "T7", "Mia Cho", "2  Pasta", "18.00", "Total :", "20.00", "Change :", "2.00" })
                Assert.Contains(expected, slip);
        }

        /// <summary>
        /// Links the sale to a member and expects the member's card, name, phone, points earned on
        /// the sale, and point balance.
        /// </summary>
        [Fact]
        public void MembersReceiptShowsTheirCardAndPoints()
        {
            Sale("0011");
            OrderBillTests.Set("BAS_MESSAGE WHERE MSG_ID IN ('6090', '6091', '1649', '6053', '2100', '5332')",
                "BAS_MESSAGE (MSG_ID, MSG, PRINTMSG) VALUES ('6090', 'Member', 'Member'), ('6091', 'Member card', 'Member card'), ('1649', 'Name', 'Name'), " +
                "('6053', 'Phone', 'Phone'), ('2100', 'Points earned', 'Points earned'), ('5332', 'Points', 'Points')");
            // ADDPOINT 120 less USEPOINT 20 matches the "100.00" points figure expected below.
            Database.Exec("INSERT INTO CUSTOMER (CUSTOMER_CODE, FIRSTNAME, LASTNAME, PHONE, CUSTOMER_CARD, ADDPOINT, USEPOINT) VALUES ('07100001', 'Ann', 'Lee', '5550711', 'M-7788', 120, 20)");
            // ADDPOINT 2.5 on the sale header is expected to print as "Points earned" 2.50.
            Database.Exec($"UPDATE SALE_H SET CUSTOMER_CODE = '07100001', ADDPOINT = 2.5 WHERE HDATE = '{Day}' AND HNO = '0011'");

            new OrdCommon("", 0).MakeFinalCheck(Day, "0011", new ArrayList(), new PAYINFO(), false, PrintTypeEnum.Receipt, false);

            string receipt = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "Member", "Member card :", "M-7788", "Name :", "Ann Lee", "5550711", "Points earned", "2.50", "Points", "100.00" })
                Assert.Contains(expected, receipt);
        }

        /// <summary>
        /// Turns the card tender into a gift-card tender. The first print shows the balance passed
        /// by the caller (15). With "VN200" the balance comes from the CREDIT row instead.
        /// </summary>
        [Fact]
        public void GiftCardBalanceComesFromTheCallerOrForVN200FromTheCardFile()
        {
            Sale("0012");
            OrderBillTests.Set("BAS_MESSAGE WHERE MSG_ID = '1886'", "BAS_MESSAGE (MSG_ID, MSG, PRINTMSG) VALUES ('1886', 'Gift card', 'Gift card')");
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME) VALUES ('PY', '103', 'GIFT')");
            // IS_AMT 50 less US_AMT 12 gives the 38.00 expected in the "VN200" case.
            Database.Exec("INSERT INTO CREDIT (CREDIT_NO, IS_AMT, US_AMT) VALUES ('G-7100', 50, 12)");
            // Only SNO 2, the 5.20 tender, changes; clearing CARDSWIP leaves it without a card
            // entry mode.
            Database.Exec($"UPDATE SALE_AC SET PAY_TYPE = 'PY103', IDSTR = 'G-7100', CARDSWIP = NULL WHERE HDATE = '{Day}' AND HNO = '0012' AND SNO = 2");

            // The 15 passed here is the balance that prints as "Gift balance : 15.00".
            new OrdCommon("", 0).MakeFinalCheck(Day + "70012", new ArrayList(), "", new PAYINFO(), PrintTypeEnum.Receipt, 15, "", false);
            string receipt = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "Gift card", "5.20", "Card no :", "G-7100", "Gift balance :", "15.00" })
                Assert.Contains(expected, receipt);

            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            new OrdCommon("", 0).MakeFinalCheck(Day + "70012", new ArrayList(), "", new PAYINFO(), PrintTypeEnum.Receipt, 15, "VN200", false);
            receipt = OrderBillTests.Spooled("RECEIPT");
            Assert.Contains("38.00", receipt);
            // With "VN200" the caller's 15 is not printed.
            Assert.DoesNotContain("15.00", receipt);
        }
    }
}
