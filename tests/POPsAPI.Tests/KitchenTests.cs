/*
 * Exercises the kitchen-ticket paths of OrdCommon against the shared database. Each test seeds an
 * open check through Order, calls one OrdCommon entry point, then reads back the text spooled for
 * each print point through Ticket. The constructor points PrintXP.Spool at a fresh temporary
 * folder. It reloads fixed rows for POS 01's two units, three items and their routing, table 1005
 * and two print messages, and wipes order rows of the test day, so every test starts from the same
 * data. Dispose switches the print timer off, deletes the seeded master rows and the folder, and
 * clears the spool setting.
 */
using System;
using System.Collections;
using System.IO;
using POPsAPI.Common;
using Xunit;

namespace POPsAPI.Tests
{
    /// <summary>
    /// Two kitchen printers on this POS (01): print point PT101 (grill) and PT102 (bar). Burger goes
    /// to the grill, beer to the bar, fries to both. Tickets land in the spool file of the print point.
    /// </summary>
    [Collection("db")]
    public class KitchenTests : IDisposable
    {
        /// <summary>
        /// Business date on every seeded order row; the constructor deletes ORDER_H/D/M/K rows of
        /// this date, so tests that reuse a check number start with it empty.
        /// </summary>
        const string Day = "20261213";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and reads
        /// only the tickets it produced.
        /// </summary>
        readonly string spool = Path.Combine(Path.GetTempPath(), "kitchen-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Dispose calls setPrintTimer(false) on this same instance, which is the one whose init
        /// the hold-timer test calls.
        /// </summary>
        readonly OrdCommon ord = new OrdCommon("", 0);

        public KitchenTests()
        {
            // Must be set before anything prints: tickets become files named by print point or
            // port plus .txt in this folder, which Ticket reads back.
            PrintXP.Spool.Folder = spool;
            // Deletes come before inserts so rows left by an earlier run cannot double the units
            // or the routing. Fries are routed to both PT101 and PT102, the burger only to PT101,
            // and beer only to PT102.
            Database.Exec($@"DELETE FROM POSUNIT WHERE POS_ID = '01';
                DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '122';
                DELETE FROM ITEM_PRINT WHERE ITEM_CODE IN ('300001', '300002', '300003');
                DELETE FROM ITEM WHERE ITEM_CODE IN ('300001', '300002', '300003'); DELETE FROM TAB WHERE TAB_CODE = '1005';
                DELETE FROM ORDER_H WHERE SALEDATE = '{Day}'; DELETE FROM ORDER_D WHERE SALEDATE = '{Day}';
                DELETE FROM ORDER_M WHERE SALEDATE = '{Day}'; DELETE FROM ORDER_K WHERE SALEDATE = '{Day}';
                INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED3, FILED6) VALUES ('CF', '122', '1', '0');
                INSERT INTO POSUNIT (POS_ID, UNITTYPE, BAS_PT, PORT, NAME, POSMODEL) VALUES
                    ('01', 'K01', 'PT101', 'GRILL', 'Grill', 'MD200'), ('01', 'K02', 'PT102', 'BAR', 'Bar', 'MD200');
                INSERT INTO ITEM (ITEM_CODE, NAME1) VALUES ('300001', 'Burger'), ('300002', 'Beer'), ('300003', 'Fries');
                INSERT INTO ITEM_PRINT (ITEM_CODE, BAS_PT) VALUES ('300001', 'PT101'), ('300002', 'PT102'), ('300003', 'PT101'), ('300003', 'PT102');
                INSERT INTO TAB (TAB_CODE, NAME) VALUES ('1005', 'T5');
                DELETE FROM BAS_MESSAGE WHERE MSG_ID IN ('5337', '6274');
                INSERT INTO BAS_MESSAGE (MSG_ID, PRINTMSG) VALUES ('5337', 'ALL CANCEL'), ('6274', 'ORDER CHANGED');");
        }

        public void Dispose()
        {
            // Stopped first so the timer does not keep printing after the spool folder below is
            // removed.
            ord.setPrintTimer(false);
            Database.Exec("DELETE FROM POSUNIT WHERE POS_ID = '01'; DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '122';" +
                "DELETE FROM ITEM_PRINT WHERE ITEM_CODE IN ('300001', '300002', '300003'); DELETE FROM ITEM WHERE ITEM_CODE IN ('300001', '300002', '300003')");
            // Resets the shared static setting, so the next test class has to set its own folder.
            PrintXP.Spool.Folder = null;
            if (Directory.Exists(spool)) Directory.Delete(spool, true);
        }

        /// <summary>An open dine-in check at table T5 with one line per item code (SNO 1, 2, ...).</summary>
        static void Order(string checkNo, params string[] items)
        {
            // The header is dine-in at table 1005. Each line gets SNO index+1, LNO 0, qty 1 and
            // price 5, so Order("x", "300001", "300003") gives SNO 1 burger and SNO 2 fries.
            Database.Exec($"INSERT INTO ORDER_H (SALEDATE, CHECK_NO, TAB_CODE, BUSI_TYPE) VALUES ('{Day}', '{checkNo}', '1005', 'D')");
            for (int i = 0; i < items.Length; i++)
                Database.Exec($@"INSERT INTO ORDER_D (TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO, POS_ID, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE)
                    VALUES ('1005', '{Day}', '{checkNo}', {i + 1}, 0, '01', '{items[i]}', '{items[i]}', 1, 5)");
        }

        string Ticket(string printPoint)
        {
            // Returns empty text when a print point got nothing, so DoesNotContain passes and
            // Contains fails with a plain message instead of a file exception.
            string file = Path.Combine(spool, printPoint + ".txt");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void KitchenBillSendsEachPrinterItsLines()
        {
            // Burger is SNO 1, beer SNO 2 and fries SNO 3. The modifier and memo rows below hang
            // on SNO 1, so they must show only on the grill ticket.
            Order("00001", "300001", "300002", "300003");
            Database.Exec($"INSERT INTO ORDER_M (TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO, TNO, MODIFIER_HCODE, MODIFIER_ECODE, MODIFIER_ENTITY_UNAME) VALUES ('1005', '{Day}', '00001', 1, 0, 1, '9999', '999999', 'No onion')");
            Database.Exec($"INSERT INTO ORDER_K (TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO, TNO, USEMEMO) VALUES ('1005', '{Day}', '00001', 1, 0, 1, 'Well done')");

            // The test expects the returned SortedList to be empty once every line has printed.
            SortedList left = ord.MakeKitchenBill(Day, "00001", false, 0, "DINEIN", "D", false, null, "01");

            Assert.Empty(left);
            string grill = Ticket("PT101"), bar = Ticket("PT102");
            Assert.Contains("Burger", grill);
            Assert.Contains("< No onion >", grill);
            Assert.Contains("Well done", grill);
            Assert.Contains("Fries", grill);
            Assert.DoesNotContain("Beer", grill);
            Assert.Contains("Beer", bar);
            Assert.Contains("Fries", bar);
            Assert.DoesNotContain("Burger", bar);
        }

        [Fact]
        public void TakeoutWithATakeTypeOfAnotherNameIsPrintedAsATakeout()
        {
            Order("00010", "300001");

            // Passes TAKEOUT with the type string PICKUP; the burger must still reach the grill.
            ord.MakeKitchenBill(Day, "00010", false, 0, "TAKEOUT", "PICKUP", false, null, "01");

            Assert.Contains("Burger", Ticket("PT101"));
        }

        [Fact]
        public void LikeLinesMergeOnOneTicketPerPrinter()
        {
            // Turns on FILED6 and FILED10 of the CF/122 row before ordering. Fries lines SNO 1 and
            // 3 are then expected as one line of quantity 2. This call also passes 1 as the fourth
            // argument, where the other calls pass 0.
            Database.Exec("UPDATE BAS_D SET FILED6 = '1', FILED10 = '1' WHERE BASH_CODE = 'CF' AND BASD_CODE = '122'");
            Order("00007", "300003", "300001", "300003");

            ord.MakeKitchenBill(Day, "00007", false, 1, "DINEIN", "D", false, null, "01");

            string grill = Ticket("PT101");
            // Splitting on the [CUT] marker and expecting exactly one non-blank piece means the
            // grill got a single ticket, not one ticket per line.
            Assert.Single(grill.Split(new[] { "[CUT]" }, StringSplitOptions.RemoveEmptyEntries), t => t.Trim() != "");
            Assert.Contains("Burger", grill);
            // The pattern allows any run of spaces between the merged quantity 2 and the name.
            Assert.Matches(@"2 +Fries", grill);
            Assert.Matches(@"2 +Fries", Ticket("PT102"));
        }

        [Fact]
        public void LabelPrinterGetsALabelPerLine()
        {
            // Adds a third unit on POS 01 and routes the burger to it as well as to PT101.
            Database.Exec(@"INSERT INTO POSUNIT (POS_ID, UNITTYPE, BAS_PT, PORT, NAME, POSMODEL) VALUES ('01', 'K03', 'PT103', 'LABEL', 'Label', 'MD200');
                INSERT INTO ITEM_PRINT (ITEM_CODE, BAS_PT) VALUES ('300001', 'PT103')");
            Order("00008", "300001", "300001");

            ord.MakeKitchenBill(Day, "00008", false, 0, "DINEIN", "D", false, null, "01");

            string[] labels = Ticket("PT103").Split(new[] { "[CUT]" }, StringSplitOptions.RemoveEmptyEntries);
            // Two burger lines must give two cut-separated pieces naming Burger on PT103, not one
            // merged piece.
            Assert.Equal(2, Array.FindAll(labels, l => l.Contains("Burger")).Length);
            // The unit NAME must be absent from the first PT103 piece but present on the grill
            // ticket.
            Assert.DoesNotContain("Label", labels[0]);
            Assert.Contains("Grill", Ticket("PT101"));
        }

        [Fact]
        public void ReprintSendsTheChosenLinesAgain()
        {
            Order("00009", "300001", "300003");

            // The ArrayList holds SNO values as strings. Only "2" (fries) is chosen, so the burger
            // on SNO 1 must stay off the reprint.
            ord.PrintKitchenNow_Reprint(Day, "00009", new ArrayList { "2" }, false, false);

            Assert.Contains("Fries", Ticket("PT101"));
            Assert.DoesNotContain("Burger", Ticket("PT101"));
        }

        [Fact]
        public void UpdatePrintsOnlyTheLastChange()
        {
            Order("00002", "300001", "300002");
            // Back-dates both existing lines by ten minutes, so the fries line inserted next is
            // the only recent one.
            Database.Exec($"UPDATE ORDER_D SET REG_DATE = DATEADD(minute, -10, GETDATE()) WHERE CHECK_NO = '00002'");
            Database.Exec($"INSERT INTO ORDER_D (TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO, POS_ID, ITEM_CODE, ITEM_SUBMENU, QTY) VALUES ('1005', '{Day}', '00002', 3, 0, '01', '300003', '300003', 2)");

            // Passes true as the third argument, unlike the other calls. The grill must then show
            // ORDER CHANGED and only the fries, and the bar gets no beer.
            ord.MakeKitchenBill(Day, "00002", true, 0, "DINEIN", "D", false, null, "01");

            string grill = Ticket("PT101");
            Assert.Contains("ORDER CHANGED", grill);
            Assert.Contains("Fries", grill);
            Assert.DoesNotContain("Burger", grill);
            Assert.DoesNotContain("Beer", Ticket("PT102"));
        }

        [Fact]
        public void HeldLineWaitsUntilPrintedNow()
        {
            Order("00003", "300001", "300003");
            // Holds the burger ten minutes into the future, so the first bill prints only the
            // fries.
            Database.Exec($"UPDATE ORDER_D SET HOLDTIME = DATEADD(minute, 10, GETDATE()) WHERE CHECK_NO = '00003' AND SNO = 1");

            ord.MakeKitchenBill(Day, "00003", false, 0, "DINEIN", "D", false, null, "01");
            Assert.Contains("Fries", Ticket("PT101"));
            Assert.DoesNotContain("Burger", Ticket("PT101"));

            // Printing SNO "1" now must put the held burger on the grill and clear its HOLDTIME,
            // which reads back as an empty string.
            ord.PrintKitchenNow(Day, "00003", "1", true);
            Assert.Contains("Burger", Ticket("PT101"));
            Assert.Equal("", ZENMETOR.Util.clsDBProcess.DBSelect($"SELECT HOLDTIME FROM ORDER_D WHERE CHECK_NO = '00003' AND SNO = 1", true));
        }

        [Fact]
        public void HoldTimerPrintsLinesWhoseHoldRanOut()
        {
            Order("00004", "300002");
            // A hold that ended a minute ago is already due when init starts the timer.
            Database.Exec($"UPDATE ORDER_D SET HOLDTIME = DATEADD(minute, -1, GETDATE()) WHERE CHECK_NO = '00004'");

            ord.init();
            // The timer prints in the background, so this polls once a second for up to 70 seconds
            // and stops as soon as the beer appears.
            for (int i = 0; i < 70 && !Ticket("PT102").Contains("Beer"); i++)
                System.Threading.Thread.Sleep(1000);

            Assert.Contains("Beer", Ticket("PT102"));
            Assert.Equal("", ZENMETOR.Util.clsDBProcess.DBSelect($"SELECT HOLDTIME FROM ORDER_D WHERE CHECK_NO = '00004'", true));
        }

        [Fact]
        public void VoidingAnOpenCheckSendsEachPrinterItsCancelledLines()
        {
            Order("00005", "300001", "300002");

            // The ALL CANCEL message and the burger must reach the grill, and the beer must reach
            // only the bar.
            ord.MakeAllVOID(Day, "00005");

            Assert.Contains("ALL CANCEL", Ticket("PT101"));
            Assert.Contains("Burger", Ticket("PT101"));
            Assert.Contains("Beer", Ticket("PT102"));
            Assert.DoesNotContain("Beer", Ticket("PT101"));
        }

        [Fact]
        public void VoidingAClosedSaleSendsItsItemsToTheKitchen()
        {
            // Seeds closed sale 0901, linked to check 00006 of the day, with one fries line, after
            // clearing any earlier copy. Fries is routed to both printers, so both tickets must
            // show it.
            Database.Exec($@"DELETE FROM SALE_H WHERE HDATE = '{Day}' AND HNO = '0901'; DELETE FROM SALE_D WHERE HDATE = '{Day}' AND HNO = '0901';
                INSERT INTO SALE_H (HDATE, HNO, TAB_CODE, CHECK_LINK) VALUES ('{Day}', '0901', '1005', '{Day}00006');
                INSERT INTO SALE_D (HDATE, HNO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY) VALUES ('{Day}', '0901', 1, 0, '300003', '300003', 1)");

            ord.MakeAllVOID_SALE(Day, "0901");

            Assert.Contains("ALL CANCEL", Ticket("PT101"));
            Assert.Contains("Fries", Ticket("PT101"));
            Assert.Contains("Fries", Ticket("PT102"));
        }

        [Fact]
        public void TableMoveSlipPrintsOnTheRowsPrinter()
        {
            var units = new System.Data.DataTable();
            // Loads the K02 unit row (PT102, port BAR) to pass as the printer for the slips.
            ZENMETOR.Util.clsDBProcess.DBSelect("SELECT * FROM POSUNIT WHERE POS_ID = '01' AND UNITTYPE = 'K02'", units, true, true);
            var slips = new SortedList();

            // MakeMoveTabBill fills slips through ref, and kitchenPrintout then writes them. This
            // slip is expected in BAR.txt, named by the unit's port.
            ord.MakeMoveTabBill("T5", "T6", true, ref slips, units.Rows[0]);
            ord.kitchenPrintout(slips);

            string bar = Ticket("BAR");
            Assert.Contains("TABLE MOVE", bar);
            Assert.Contains("SOURCE TABLE : T5", bar);
            Assert.Contains("TARGET TABLE : T6", bar);

            // Message rows 6266 to 6268 supply the ITEM MOVE, FROM and TO texts the second slip is
            // expected to print.
            Database.Exec("DELETE FROM BAS_MESSAGE WHERE MSG_ID IN ('6266', '6267', '6268'); INSERT INTO BAS_MESSAGE (MSG_ID, PRINTMSG) VALUES ('6266', 'ITEM MOVE'), ('6267', 'FROM'), ('6268', 'TO')");
            // Prints without a slips list and passes false where the first call passed true. The
            // result is expected in PT102.txt, named by print point, with the item-move wording.
            ord.Direct_MakeMoveTabBill("T5", "T7", false, units.Rows[0]);
            string slip = Ticket("PT102");
            Assert.Contains("ITEM MOVE", slip);
            Assert.Contains("FROM : T5", slip);
            Assert.Contains("TO : T7", slip);
        }
    }
}
