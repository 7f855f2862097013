/*
 * Tests the print paths of OrdCommon and the document printers by spooling every port to a text
 * file and reading it back. The constructor points the spool at a fresh temp folder and seeds POS
 * 01's units. Each test queues or prints jobs, then compares what reached each port's file.
 * Printout only queues a job, and the timer started by init drains the queue in the background, so
 * tests poll with WaitFor. Dispose stops that timer before deleting the rows and the folder it
 * writes into.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using POPsAPI.Common;
using POPsAPI.Helper;
using PrintXP.POSPrinter;
using Xunit;

namespace POPsAPI.Tests
{
    /// <summary>
    /// This POS (01) has a receipt printer on RECEIPT, a bill printer on BILL, a grill printer (print
    /// point PT101) on GRILL, a bar printer (PT102) on serial port COM3 and a 20-column customer
    /// display (MD300) on COM9. Each port is a spool file.
    /// </summary>
    [Collection("db")]
    public class PrintQueueTests : IDisposable
    {
        /// <summary>
        /// The Guid in N format (no hyphens) gives each test instance its own folder, so spool
        /// files from earlier runs never show up in Port.
        /// </summary>
        readonly string spool = Path.Combine(Path.GetTempPath(), "printq-" + Guid.NewGuid().ToString("N"));
        readonly OrdCommon ord = new OrdCommon("", 0);

        public PrintQueueTests()
        {
            PrintXP.Spool.Folder = spool;
            // Rows are deleted before the inserts so that a run that died half way does not leave
            // duplicates. CF 110 is removed so that drawer opening for other tenders starts
            // switched off.
            Database.Exec(@"DELETE FROM POSUNIT WHERE POS_ID = '01';
                DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('110', '122');
                INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED3) VALUES ('CF', '122', '1');
                INSERT INTO POSUNIT (POS_ID, UNITTYPE, BAS_PT, PORT, PORTPROP, NAME, POSMODEL, VALUE1, VALUE2) VALUES
                    ('01', 'R00', NULL, 'RECEIPT', NULL, 'Receipt', 'MD200', NULL, NULL),
                    ('01', 'B00', NULL, 'BILL', NULL, 'Bill', 'MD200', NULL, NULL),
                    ('01', 'K01', 'PT101', 'GRILL', NULL, 'Grill', 'MD200', NULL, NULL),
                    ('01', 'K02', 'PT102', 'COM3', '19200,Even,7,1,XOnXOff', 'Bar', 'MD210', NULL, NULL),
                    ('01', 'C00', NULL, 'COM9', '9600,None,8,1,None', 'Display', 'MD300', 'WELCOME', 'POPS')");
        }

        public void Dispose()
        {
            // The timer is stopped first; otherwise it could go on writing into the folder that is
            // deleted below.
            ord.setPrintTimer(false);
            Database.Exec("DELETE FROM POSUNIT WHERE POS_ID = '01'; DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('110', '122')");
            PrintXP.Spool.Folder = null;
            if (Directory.Exists(spool)) Directory.Delete(spool, true);
        }

        string Port(string port)
        {
            // A port name maps straight to a file name, so COM3 is read from COM3.txt. A port
            // never written reads as "", which the tests treat as nothing printed.
            string file = Path.Combine(spool, port + ".txt");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        static void WaitFor(Func<bool> done, int seconds)
        {
            // The loop makes up to seconds × 10 checks at 100 ms each, so 10 means about ten
            // seconds. On timeout it returns quietly and the assertion that follows fails.
            for (int i = 0; i < seconds * 10 && !done(); i++)
                Thread.Sleep(100);
        }

        [Fact]
        public void QueuedJobsPrintOnTheTimerInTurn()
        {
            // The first entry names the kind of job. ReceiptBuilder appends its lines to this same
            // list.
            var receipt = new ArrayList { "CHECK" };
            var rb = new ReceiptBuilder<WinRawPrinter>(receipt);
            rb.AddRichString("Thank you", 1, 1, Alignment.Middle);
            rb.AddLine();
            rb.CutPrint();
            // Printout only queues the job. The empty RECEIPT after two seconds shows that nothing
            // prints before init.
            ord.Printout(receipt);
            // The key PT101 is the print point of unit K01, so the job goes to the GRILL port.
            // PRTF(@) leaves no text, and PRTF(CUT,F) becomes "[CUT]".
            ord.Printout(new SortedList { { "PT101", new ArrayList { "PRTF(@)", "2 Burger", "PRTF(CUT,F)" } } });
            Thread.Sleep(2000);
            Assert.Equal("", Port("RECEIPT"));

            ord.init();
            // Waiting for the second job is enough, because queued jobs print in turn.
            WaitFor(() => Port("GRILL") != "", 10);

            // Centring "Thank you" (9 characters) on 42 columns gives (42 − 9) / 2 = 16 spaces,
            // hence PadLeft(25). The last "" is what follows the final newline.
            Assert.Equal(new[] { "Thank you".PadLeft(25), new string('-', 42), "[CUT]", "" }, Port("RECEIPT").Split('\n'));
            Assert.Equal("2 Burger\n[CUT]\n", Port("GRILL"));
        }

        [Fact]
        public void BillJobsPrintTheirCopiesAndUnknownJobsAreDropped()
        {
            // CF 121 FILED3 = 2 holds only for this test. The expected BILL text has the ORDER job
            // twice.
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '121'; INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED3) VALUES ('CF', '121', '2')");
            ord.Printout(new ArrayList { "MEMO", "lost" });
            ord.Printout(new ArrayList { "ORDER", "PRTF(@)", "Bill 00012", "Total 9.00", "PRTF(CUT,F)" });

            ord.init();
            WaitFor(() => Port("BILL") != "", 10);
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '121'");

            Assert.Equal("Bill 00012\nTotal 9.00\n[CUT]\nBill 00012\nTotal 9.00\n[CUT]\n", Port("BILL"));
            // Only BILL.txt exists, so the MEMO job printed nowhere.
            Assert.Single(Directory.GetFiles(spool));
        }

        [Fact]
        public void KitchenPrintoutPrintsEachPrinterAtOnce()
        {
            // The asserts follow at once, without init or waiting: kitchenPrintout writes before
            // it returns. PT102 reaches COM3 even though that port has serial settings.
            ord.kitchenPrintout(new SortedList
            {
                { "PT101", new ArrayList { "PRTF(@)", "1 Steak" } },
                { "PT102", new ArrayList { "PRTF(@)", "1 Beer" } },
            });

            Assert.Equal("1 Steak\n", Port("GRILL"));
            Assert.Equal("1 Beer\n", Port("COM3"));
        }

        [Fact]
        public void CashDrawerOpensForCashAndForTendersSwitchedOn()
        {
            ord.init();
            // With CF 110 absent, CARD opens no drawer and only Cash does. The extra two-second
            // sleep gives a wrongly queued second kick time to appear.
            ord.CASHOPEN("CARD");
            ord.CASHOPEN("Cash");
            WaitFor(() => Port("RECEIPT") != "", 10);
            Thread.Sleep(2000);
            Assert.Equal("[DRAWER OPEN]\n\n", Port("RECEIPT"));

            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED12) VALUES ('CF', '110', '1')");
            ord.CASHOPEN("GIFTCARD", "CARD");
            // One kick is "[DRAWER OPEN]\n\n", 15 characters, so a length above 15 means the
            // second kick has arrived.
            WaitFor(() => Port("RECEIPT").Length > 15, 10);
            Assert.Equal("[DRAWER OPEN]\n\n[DRAWER OPEN]\n\n", Port("RECEIPT"));
        }

        [Fact]
        public void PortCheckPassesTheConfiguredComPrinters()
        {
            ord.CheckPorts();
            // No spool folder is created at all, so the check writes nothing to COM3 or COM9.
            Assert.False(Directory.Exists(spool));
        }

        [Fact]
        public void CustomerDisplayShowsTwoLinesAndTheWelcome()
        {
            ord.WriteCDP("Burger", "12.50");
            ord.WriteCDPWelcome();
            // Each display line is 20 columns, with the label on the left and the value padded
            // right: 5 + 15 and 6 + 14.
            ord.WriteCDP("Total", "25.00", "Change", "5.00");
            // Three newline-terminated lines split into four parts.
            WaitFor(() => Port("COM9").Split('\n').Length > 3, 5);

            Assert.Equal(new[] { "Burger".PadRight(20) + "12.50", "WELCOME".PadRight(20) + "POPS",
                "Total" + "25.00".PadLeft(15) + "Change" + "5.00".PadLeft(14), "" }, Port("COM9").Split('\n'));
        }

        [Fact]
        public void CustomerDisplayReturnsToTheWelcomeAfterTenSeconds()
        {
            // Nothing shows at eight seconds, but the welcome appears within the next five.
            ord.ClearCDPWait();
            Thread.Sleep(8000);
            Assert.Equal("", Port("COM9"));
            WaitFor(() => Port("COM9") != "", 5);
            Assert.Equal("WELCOME".PadRight(20) + "POPS\n", Port("COM9"));
        }

        [Fact]
        public void CustomerDisplayWithoutAPortWritesNothing()
        {
            Database.Exec("UPDATE POSUNIT SET PORT = NULL WHERE POS_ID = '01' AND UNITTYPE = 'C00'");
            ord.WriteCDP("Burger", "12.50");
            // The folder may be missing or empty; either way nothing was written.
            Assert.False(Directory.Exists(spool) && Directory.GetFiles(spool).Length > 0);
        }

        [Fact]
        public void DocumentsPrintOnTheReceiptAndNamedPrinters()
        {
            var doc = new List<string[]>();
            var rb = new ReceiptBuilder<DocumentPrinter>(doc);
            rb.AddRichString("Daily special", 1, 1, Alignment.Middle);
            rb.AddDoubleAlignmentRichString("Soup", "4.00");
            rb.AddDobuleLine();

            Util.PrintInReceiptPrinter(doc, 1);
            // Unit B00 is on port BILL and gets two copies. OFFICE has no POSUNIT row, yet it
            // still spools to OFFICE.txt.
            RemotePrinter.PrintByPortName("B00", doc, 2, Models.Enum.PrintSizeEnum.Bill_3);
            RemotePrinter.Print("OFFICE", doc, 1, Models.Enum.PrintSizeEnum.Default);

            // "Daily special" (13 characters) centred on 42 columns gives 14 spaces (14.5 rounded
            // down), hence PadLeft(27). The amount line is 4 + 38 = 42 columns.
            string one = string.Join("\n", "Daily special".PadLeft(27), "Soup" + "4.00".PadLeft(38), new string('=', 42), "[CUT]", "");
            Assert.Equal(one, Port("RECEIPT"));
            Assert.Equal(one + one, Port("BILL"));
            Assert.Equal(one, Port("OFFICE"));
        }
    }
}
