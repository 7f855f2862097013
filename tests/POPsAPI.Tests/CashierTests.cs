/*
 * Drives whole cashier shifts through CashierRepository. A shift is opened with a counted float,
 * the sales from Sales are back-dated into it, and CashierOut or StaffBankOut closes it. The
 * results are read back from Cash_Out_Data, from the report object, or from the CASHIER_BANK,
 * CASHIER_CASHUNIT and SALE_AC rows. Every shift uses drawer CB71 at POS 01, so the constructor
 * seeds the drawer, messages and item it needs, and Dispose clears each table by that drawer.
 * Slips are spooled to a temp folder per instance and read back with OrderBillTests.Spooled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Models;
using Models.Enum;
using POPsAPI.Common;
using POPsAPI.Repositories;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class CashierTests : IDisposable
    {
        /// <summary>
        /// Pos and Box are the POS id and full drawer code shared by every shift here. Dispose
        /// deletes by Box, so rows written under another drawer would survive.
        /// </summary>
        private const string Pos = "01", Box = "CB71";

        public CashierTests()
        {
            // xUnit builds a new instance for each test, so each test spools into its own fresh
            // folder and a slip read back holds only what that test printed.
            PrintXP.Spool.Folder = Path.Combine(Path.GetTempPath(), "popsapi-cashier-" + Guid.NewGuid().ToString("N"));
            OrderBillTests.Shop();
            OrderBillTests.Set("BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '110'", "BAS_D (BASH_CODE, BASD_CODE, FILED2) VALUES ('CF', '110', '0000')");
            // The message rows give the slips plain English labels that the slip tests search for,
            // such as Employee and Drawer, which appear joined as "Employee/Drawer".
            OrderBillTests.Set("BAS_MESSAGE WHERE MSG_ID IN ('5390', '6771', '5393', '5375', '5391', '6778', '1775', '5019', '1911', '1523', '5392', '5399', '6868', '6062', '6008', '6865')",
                "BAS_MESSAGE (MSG_ID, MSG, PRINTMSG) VALUES ('5390', 'Cashier in', 'Cashier in'), ('6771', 'Staff bank in', 'Staff bank in'), ('5393', 'Cash count', 'Cash count'), " +
                "('5375', 'Employee', 'Employee'), ('5391', 'Drawer', 'Drawer'), ('6778', 'Staff bank', 'Staff bank'), ('1775', 'Date', 'Date'), ('5019', 'Unit', 'Unit'), " +
                "('1911', 'Qty', 'Qty'), ('1523', 'Amount', 'Amount'), ('5392', 'Cash total', 'Cash total'), ('5399', 'Opening cash', 'Opening cash'), ('6868', 'Change', 'Change'), " +
                "('6062', 'Cashier out', 'Cashier out'), ('6008', 'Over/short', 'Over/short'), ('6865', 'Counted', 'Counted')");
            OrderBillTests.Set("BAS_D WHERE BASH_CODE = 'CB' AND BASD_CODE = '71'", "BAS_D (BASH_CODE, BASD_CODE, NAME) VALUES ('CB', '71', 'Front till')");
            OrderBillTests.Set("ITEM WHERE ITEM_CODE = '071001'", "ITEM (ITEM_CODE, NAME1) VALUES ('071001', 'Ramen')");
        }

        public void Dispose()
        {
            foreach (string table in new[] { "CASH", "CASHIER_BANK", "CASHIER_CASHUNIT", "CASHIER_FOREIGNCASHUNIT", "DEL_SHORT_H" })
                Database.Exec($"DELETE FROM {table} WHERE CASHBOX = '{Box}'");
            // SALE_D and SALE_DC rows carry no drawer, so they are found through their SALE_H
            // header. They must be deleted before SALE_H, or the subquery would no longer match
            // them.
            foreach (string table in new[] { "SALE_D", "SALE_DC" })
                Database.Exec($"DELETE FROM {table} WHERE HDATE + HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CASHBOX = '{Box}')");
            Database.Exec($"DELETE FROM SALE_H WHERE CASHBOX = '{Box}'");
            Database.Exec("DELETE FROM ITEM WHERE ITEM_CODE = '071001'");
            Database.Exec($"DELETE FROM SALE_AC WHERE CASHBOX = '{Box}'");
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE IN ('CB', 'CF') AND BASD_CODE IN ('71', '110', '143')");
            if (Directory.Exists(PrintXP.Spool.Folder))
                Directory.Delete(PrintXP.Spool.Folder, true);
        }

        /// <summary>The shift opened an hour ago; since then a cash sale of 30.00 for 2 at table 0101 (2 ramen), a card sale
        /// of 12.50 for 1 at 0102 and a 10.00 pay-out.</summary>
        private static void Sales()
        {
            // The open shift and its float are moved back an hour, so the sales 20 and 10 minutes
            // ago and the pay-out 5 minutes ago fall inside the shift.
            Database.Exec($"UPDATE CASHIER_BANK SET CASHIERIN = DATEADD(hour, -1, CASHIERIN) WHERE CASHBOX = '{Box}' AND CLOSE_TYPE = '0'");
            Database.Exec($"UPDATE CASH SET REG_DATE = DATEADD(hour, -1, REG_DATE) WHERE CASHBOX = '{Box}'");
            Database.Exec($"INSERT INTO SALE_H (HDATE, HNO, POS_ID, CASHBOX, TAB_CODE, PERSON, TAMT, REG_DATE) VALUES ('20260710', '0001', '{Pos}', '{Box}', '0101', 2, 30, DATEADD(minute, -20, GETDATE())), " +
                          $"('20260710', '0002', '{Pos}', '{Box}', '0102', 1, 12.5, DATEADD(minute, -10, GETDATE()))");
            Database.Exec("INSERT INTO SALE_D (HDATE, HNO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, SPRICE) VALUES ('20260710', '0001', 1, 0, '071001', '071001', 2, 15)");
            // PY100 carries the cash sale and PY101 the card sale, as the 30.00 cash and 12.50
            // card totals in the tests show.
            Database.Exec($"INSERT INTO SALE_AC (HDATE, HNO, SNO, POS_ID, CASHBOX, PAY_TYPE, APPAMT, REG_DATE) VALUES ('20260710', '0001', 1, '{Pos}', '{Box}', 'PY100', 30, DATEADD(minute, -20, GETDATE())), " +
                          $"('20260710', '0002', 1, '{Pos}', '{Box}', 'PY101', 12.5, DATEADD(minute, -10, GETDATE()))");
            // CASH_TYPE '2' with an amount of 10 is the pay-out, while CashierIn writes the float
            // as CASH_TYPE '0'.
            Database.Exec($"INSERT INTO CASH (HDATE, HNO, CASHBOX, POS_ID, CASH_TYPE, AMT, REG_DATE) VALUES ('20260710', '0001', '{Box}', '{Pos}', '2', 10, DATEADD(minute, -5, GETDATE()))");
        }

        /// <summary>The counts of the 16 cash units CU100..CU115, as the cashier screen hands them over.</summary>
        private static ArrayList Units(params int[] counts)
        {
            // The given counts fill the first slots in order and the rest stay zero, so Units(2,
            // 1) is 2 of CU100, 1 of CU101 and 0 of the other 14 units.
            var units = new ArrayList(counts);
            while (units.Count < 16)
                units.Add(0);
            return units;
        }

        [Fact]
        public void ShiftOpensWithTheFloatAndClosesWithTheTakings()
        {
            // The returned tuple is the shift key, the sale date and then the shift number, and
            // every later call for this shift passes it back.
            Tuple<string, string> shift = CashierRepository.CashierIn(new CLS_COMMON(), Units(2, 1), "", Box, 100, Pos, "1001");
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), shift.Item1);
            Assert.Equal("100", clsDBProcess.DBSelect($"SELECT AMT::int FROM CASH WHERE HDATE = '{shift.Item1}' AND HNO = '{shift.Item2}' AND CASHBOX = '{Box}' AND CASH_TYPE = '0'"));

            Sales();

            var data = new Cash_Out_Data();
            var print = new DataTable();
            // The shift opened with 100 and closes with 95 counted. The expected Samt of 42.50 is
            // 30.00 cash plus 12.50 card, and Diffamt 5.00 is the 95 counted less the PosCash of
            // 90.
            int result = CashierRepository.CashierOut(ref data, ref print, new CLS_COMMON(), shift.Item1, shift.Item2, Pos, Box, Units(1, 0), 0, 95, false, false, false, "1001", null);

            Assert.Equal(0, result);
            Assert.Equal("30.00", data.Cash);
            Assert.Equal("12.50", data.Card);
            Assert.Equal("42.50", data.Samt);
            Assert.Equal("90", data.PosCash);
            Assert.Equal("5.00", data.Diffamt);
            Assert.Equal("Front till", data.CashBoxName);
            // SCOUNT 2 is the two sales, and PERSON 3 is their guests, 2 plus 1.
            Assert.Equal("1|1001|2|3", clsDBProcess.DBSelect($"SELECT CLOSE_TYPE || '|' || CLOSE_EMPCODE || '|' || SCOUNT::int || '|' || PERSON::int FROM CASHIER_BANK WHERE HDATE = '{shift.Item1}' AND HNO = '{shift.Item2}' AND CASHBOX = '{Box}'"));
        }

        [Fact]
        public void StaffBankOpensAndClosesWithForeignCashCounted()
        {
            Tuple<string, string> shift = CashierRepository.StaffBankIn(new CLS_COMMON(), Units(0, 4), "5", Box, 45, Pos, "1001");
            Sales();
            // Foreign cash is given as a currency with its rate, counted unit rows and a loose
            // Cash amount. Its unit row is expected back in CASHIER_FOREIGNCASHUNIT with SNO 0.
            var dollars = new ForeignCashUnit { currency = new Currencies { Code = "FC100", Name = "US Dollar", ConvRate = 0.5 }, Cash = 3 };
            dollars.cashUnits.Add(new CashUnit { UnitCode = "CU100", UnitName = "10", Qty = 2, Total = 20 });

            var data = new Cash_Out_Data();
            var print = new DataTable();
            Assert.Equal(0, CashierRepository.StaffBankOut(ref data, ref print, new CLS_COMMON(), shift.Item1, shift.Item2, Pos, Box, Units(3), 0, 30, "1001", null, new[] { dollars }));

            Assert.Equal("45.00", data.CashInAmt);
            Assert.Equal("-5.00", data.Diffamt);
            // The bank and its closing count are both typed S. The opening count keeps the 4 of
            // CU101 and the closing count the 3 of CU100.
            Assert.Equal("S|1|S|4|3", clsDBProcess.DBSelect($"SELECT b.CASHIER_TYPE || '|' || b.CLOSE_TYPE || '|' || u.CASHIER_TYPE || '|' || i.CU101::int || '|' || u.CU100::int FROM CASHIER_BANK b " +
                $"JOIN CASHIER_CASHUNIT u ON u.HDATE = b.HDATE AND u.HNO = b.HNO AND u.CASHBOX = b.CASHBOX AND u.CLOSE_TYPE = '1' " +
                $"JOIN CASHIER_CASHUNIT i ON i.HDATE = b.HDATE AND i.HNO = b.HNO AND i.CASHBOX = b.CASHBOX AND i.CLOSE_TYPE = '0' WHERE b.CASHBOX = '{Box}'"));
            Assert.Equal("0|FC100|CU100|2", clsDBProcess.DBSelect($"SELECT SNO || '|' || Currency || '|' || Unit || '|' || Qty::int FROM CASHIER_FOREIGNCASHUNIT WHERE CASHBOX = '{Box}'"));
        }

        [Fact]
        public void CashierInfosListTheCashUnitsAndTheShiftsNonCashTenders()
        {
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME, HIDE, FILED1) VALUES ('CU', '171', '5 dollars', '0', '5'), ('CU', '172', '20 dollars', '0', '20')");
            Tuple<string, string> shift = CashierRepository.CashierIn(new CLS_COMMON(), Units(), "", Box, 0, Pos, "1001");
            Sales();
            string from = DateTime.Now.AddHours(-2).ToString(), to = DateTime.Now.ToString();
            try
            {
                // With 1 as the first argument, two tables are expected back for the time window:
                // cash units, then non-cash tenders. With 0, only one table comes back.
                DataSet infos = CashierRepository.LoadCashierInfos(1, Box, from, to);

                // Order is part of the check here: 20 dollars must come before 5 dollars.
                Assert.Equal(new[] { "20 dollars", "5 dollars" }, infos.Tables[0].Rows.Cast<DataRow>().Where(r => r["BASD_CODE"].ToString().StartsWith("17")).Select(r => r["NAME"].ToString()));
                // Only the card tender of 12.50 is listed, not the cash sale under PY100.
                Assert.Equal("PY101|12.5", string.Join(";", infos.Tables[1].Rows.Cast<DataRow>().Select(r => r["PAY_TYPE"] + "|" + Convert.ToDouble(r["AMTS"]))));
                Assert.Single(CashierRepository.LoadCashierInfos(0, Box, from, to).Tables);
            }
            finally
            {
                Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'CU' AND BASD_CODE IN ('171', '172')");
            }
        }

        [Fact]
        public void DeclinedBatchClosesTheShiftButLeavesCardsUnsettled()
        {
            // The CF/143 FILED1 value is what differs from the approved-batch test. With it,
            // CashierOut is expected to return -2 after closing the shift.
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED1) VALUES ('CF', '143', 'VN100')");
            Tuple<string, string> shift = CashierRepository.CashierIn(new CLS_COMMON(), Units(), "", Box, 0, Pos, "1001");
            Sales();
            var data = new Cash_Out_Data();
            var print = new DataTable();

            // Passing the third flag as true runs the card batch. -2 reports the declined batch,
            // yet CLOSE_TYPE still turns to 1 and no SALE_AC row is marked settled.
            Assert.Equal(-2, CashierRepository.CashierOut(ref data, ref print, new CLS_COMMON(), shift.Item1, shift.Item2, Pos, Box, Units(), 0, 0, false, false, true, "1001", null));
            Assert.Equal("1", clsDBProcess.DBSelect($"SELECT CLOSE_TYPE FROM CASHIER_BANK WHERE CASHBOX = '{Box}'"));
            Assert.Equal("0", clsDBProcess.DBSelect($"SELECT COUNT(*) FROM SALE_AC WHERE CASHBOX = '{Box}' AND SETTLE_END = '1'"));
        }

        [Fact]
        public void ApprovedBatchSettlesTheCardPayments()
        {
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED1) VALUES ('CF', '143', 'VN101')");
            Tuple<string, string> shift = CashierRepository.CashierIn(new CLS_COMMON(), Units(), "", Box, 0, Pos, "1001");
            Sales();
            var data = new Cash_Out_Data();
            var print = new DataTable();
            // Approve is static, so the finally block sets it back; otherwise a later test in the
            // collection would see every batch approved.
            PayPlus.Terminal.Approve = true;
            try
            {
                Assert.Equal(0, CashierRepository.CashierOut(ref data, ref print, new CLS_COMMON(), shift.Item1, shift.Item2, Pos, Box, Units(), 0, 0, false, false, true, "1001", null));
            }
            finally
            {
                PayPlus.Terminal.Approve = false;
            }
            // Both SALE_AC rows of the shift, cash and card alike, end with SETTLE_END '1'.
            Assert.Equal("2", clsDBProcess.DBSelect($"SELECT COUNT(*) FROM SALE_AC WHERE CASHBOX = '{Box}' AND SETTLE_END = '1'"));
        }

        [Fact]
        public void BlindCountIsCorrectedOnAClosedShift()
        {
            Tuple<string, string> shift = CashierRepository.CashierIn(new CLS_COMMON(), Units(), "", Box, 100, Pos, "1001");
            Sales();
            var data = new Cash_Out_Data();
            var print = new DataTable();
            // The first close records a count of 80. BLIND_FLAG is then set by hand, making the
            // shift a blind count that the next close may correct.
            CashierRepository.CashierOut(ref data, ref print, new CLS_COMMON(), shift.Item1, shift.Item2, Pos, Box, Units(1), 0, 80, false, false, false, "1001", null);
            Database.Exec($"UPDATE CASHIER_BANK SET BLIND_FLAG = '1' WHERE CASHBOX = '{Box}'");

            // The second close, with the blind flag true and employee 2002, replaces the count.
            // The new 90 against an expected 90 gives DIFFAMT 0, and the CU100 count becomes 2.
            Assert.Equal(0, CashierRepository.CashierOut(ref data, ref print, new CLS_COMMON(), shift.Item1, shift.Item2, Pos, Box, Units(2), 0, 90, true, false, false, "2002", null));

            Assert.Equal("90|0|1|2002", clsDBProcess.DBSelect($"SELECT CASHEROUTAMT::int || '|' || DIFFAMT::int || '|' || BLIND_FLAG || '|' || BLIND_EDITEMP FROM CASHIER_BANK WHERE CASHBOX = '{Box}'"));
            Assert.Equal("2", clsDBProcess.DBSelect($"SELECT CU100::int FROM CASHIER_CASHUNIT WHERE CASHBOX = '{Box}' AND CLOSE_TYPE = '1'"));
        }

        /// <summary>
        /// Two cash units in the form the slip methods take them, as parallel strings: 2 of 20.00
        /// and 3 of 5.00, 55.00 together.
        /// </summary>
        private static readonly string[] Money = { "20.00", "5.00" }, Qty = { "2", "3" }, Total = { "40.00", "15.00" };

        [Fact]
        public void CashierInSlipListsTheCountedFloat()
        {
            // PrintCashierIn prints to the RECEIPT spool and returns null, whereas
            // PrintStaffBankIn with its last argument true returns the image and spools nothing.
            Assert.Null(CashierRepository.PrintCashierIn("Front till", "Kim", Money, Qty, Total, "55.00", "0.00", "Custom"));

            string slip = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "Cashier in", "Employee/Drawer", "Kim/Front till", "Unit", "Qty", "Amount", "20.00", "2", "40.00", "5.00", "3", "15.00", "Custom", "Cash total", "55.00" })
                Assert.Contains(expected, slip);
        }

        [Fact]
        public void StaffBankInSlipIsReturnedAsImage()
        {
            using (var image = CashierRepository.PrintStaffBankIn("Kim bank", "Kim", Money, Qty, Total, "55.00", "0.00", "Custom", true))
                Assert.True(image.Height > 200);
            Assert.Equal("", OrderBillTests.Spooled("RECEIPT"));
        }

        [Fact]
        public void CashCountSlipsAddForeignCashAtItsRate()
        {
            var dollars = new ForeignCashUnit { currency = new Currencies { Code = "FC100", Name = "US Dollar", ConvRate = 0.5 }, Cash = 3 };
            dollars.cashUnits.Add(new CashUnit { UnitCode = "CU100", UnitName = "10", Qty = 2, Total = 20 });

            // The expected 101.00 matches 55.00 plus the 23 foreign units (20 in notes and 3
            // loose) at the rate of 0.5: 55 + 23 / 0.5 = 101.
            CashierRepository.PrintCashUnit("Front till", "Kim", Money, Qty, Total, "55.00", "0.00", "Custom", new[] { dollars });
            string slip = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "Cash count", "US Dollar", "10", "20.00", "3.00", "Cash total", "101.00" })
                Assert.Contains(expected, slip);

            // The receipt file is deleted so the next read sees only the cash-out slip.
            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            var inRegister = new ForeignCashOut { currency = dollars.currency, CashOut = 20, TotalCashInRegister = 25 };
            // On the cash-out slip, the foreign line shows 23.00 counted against 25 in the
            // register, a difference of -2.00.
            CashierRepository.PrintCashOutUnit("Front till", "Kim", Money, Qty, Total, "55.00", "0.00", "Custom", 100, 150, 55, -95, 0, new[] { dollars }, new[] { inRegister }, "6062");
            slip = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "Cashier out", "Counted", "Opening cash", "100.00", "150.00", "-95.00", "US Dollar", "23.00", "-2.00", "Cash total Counted", "101.00" })
                Assert.Contains(expected, slip);
        }

        [Fact]
        public void NextShiftOfTheDayTakesTheNextNumber()
        {
            Tuple<string, string> first = CashierRepository.CashierIn(new CLS_COMMON(), Units(), "", Box, 50, Pos, "1001");
            var data = new Cash_Out_Data();
            var print = new DataTable();
            CashierRepository.CashierOut(ref data, ref print, new CLS_COMMON(), first.Item1, first.Item2, Pos, Box, Units(), 0, 50, false, false, false, "1001", null);

            Tuple<string, string> second = CashierRepository.CashierIn(new CLS_COMMON(), Units(), "", Box, 60, Pos, "1001");

            // A second shift on the same day and drawer takes the next number and opens with
            // CLOSE_TYPE 0 and its own float of 60.
            Assert.Equal(int.Parse(first.Item2) + 1, int.Parse(second.Item2));
            Assert.Equal("0|60", clsDBProcess.DBSelect($"SELECT CLOSE_TYPE || '|' || CASHERINAMT::int FROM CASHIER_BANK WHERE HDATE = '{second.Item1}' AND HNO = '{second.Item2}' AND CASHBOX = '{Box}'"));
        }

        [Fact]
        public void EndOfDayClosesTheDaysSales()
        {
            Tuple<string, string> shift = CashierRepository.CashierIn(new CLS_COMMON(), Units(), "", Box, 0, Pos, "1001");
            Sales();
            var data = new Cash_Out_Data();
            var print = new DataTable();

            // The second flag set to true means end of day: the bank row gets IsEndOfDay 1 and
            // every SALE_H row of the drawer gets ENDCLOSE 1.
            Assert.Equal(0, CashierRepository.CashierOut(ref data, ref print, new CLS_COMMON(), shift.Item1, shift.Item2, Pos, Box, Units(), 0, 0, false, true, false, "1001", null));

            Assert.Equal("1", clsDBProcess.DBSelect($"SELECT IsEndOfDay FROM CASHIER_BANK WHERE CASHBOX = '{Box}'"));
            Assert.Equal("0", clsDBProcess.DBSelect($"SELECT COUNT(*) FROM SALE_H WHERE CASHBOX = '{Box}' AND ENDCLOSE <> '1'"));
        }
        /// <summary>A shift opened with 100.00 and closed with 118.00 counted, after the sales of <see cref="Sales"/>.</summary>
        private static Tuple<string, string> ClosedShift()
        {
            Tuple<string, string> shift = CashierRepository.CashierIn(new CLS_COMMON(), Units(), "", Box, 100, Pos, "1001");
            Sales();
            var data = new Cash_Out_Data();
            var print = new DataTable();
            // With Sales in the shift, the register should hold 100 + 30 - 10 = 120, so the count
            // of 118 leaves -2 over/short.
            CashierRepository.CashierOut(ref data, ref print, new CLS_COMMON(), shift.Item1, shift.Item2, Pos, Box, Units(), 0, 118, false, false, false, "1001", null);
            return shift;
        }

        [Fact]
        public void CashierOutReportSumsTheShift()
        {
            Tuple<string, string> shift = ClosedShift();

            CashierOutReport_N report = CashierRepository.MakeReportsData(shift.Item1, shift.Item2, 1, Box, out DataSet tables);

            // MakeReportsData fills 11 tables alongside the summary object it returns.
            Assert.Equal(11, tables.Tables.Count);
            Assert.Equal(new[] { 30.0, 1, 12.5, 1, 42.5 }, new[] { report.salecash, report.salecashcnt, report.salecard, report.salecardcnt, report.saletotal });
            // CashRegister 120 is the 100 float plus 30 cash less the 10 pay-out, and CashDifAmt
            // -2 is 118 less 120.
            Assert.Equal(new[] { 100.0, 30, 10, 118, 120, -2 }, new[] { report.cashinamt, report.CashTotal, report.CashPayOut, report.CashOutAmt, report.CashRegister, report.CashDifAmt });
        }

        [Fact]
        public void CashierOutSlipPrintsTheReport()
        {
            Tuple<string, string> shift = ClosedShift();

            // PrintCashierOut returns null once it has printed. The slip holds the report figures
            // and the Ramen line of the first sale.
            Assert.Null(CashierRepository.PrintCashierOut("6062", 1, shift.Item1, shift.Item2, Box));

            string slip = OrderBillTests.Spooled("RECEIPT");
            foreach (string expected in new[] { "Cashier out", "1/Front till", "Opening cash", "100.00", "30.00", "10.00", "Cash total", "120.00", "118.00", "Over/short", "-2.00",
                                                 "C.", "42.50", "a.", "b.", "12.50", "Ramen" })
                Assert.Contains(expected, slip);

            File.Delete(PrintXP.Spool.FileOf("RECEIPT"));
            // With getReceiptImage set, the staff-bank slip comes back as an image and the freshly
            // deleted spool file stays empty.
            using (var image = CashierRepository.PrintStaffBankOut("6062", 1, shift.Item1, shift.Item2, Box, getReceiptImage: true))
                Assert.True(image.Height > 500);
            Assert.Equal("", OrderBillTests.Spooled("RECEIPT"));
        }

        [Fact]
        public void LineDiscountCountsOnceInTheShiftAndDayTotals()
        {
            Tuple<string, string> shift = CashierRepository.CashierIn(new CLS_COMMON(), Units(), "", Box, 100, Pos, "1001");
            // 2 x 25.00 and 2 x 9.00 with 1.00 off each: 68.00 in items, the open check 66.00 after its line discount
            Database.Exec("INSERT INTO ORDER_H (TAB_CODE, SALEDATE, CHECK_NO, BUSI_TYPE, AMT) VALUES ('0101', '20260711', '71001', 'D', 66)");
            Database.Exec("INSERT INTO ORDER_D (TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE, DC_AMT) VALUES " +
                          "('0101', '20260711', '71001', 1, 0, '071001', '071001', 2, 25, 0), ('0101', '20260711', '71001', 2, 0, '071001', '071001', 2, 9, 1)");
            var check = new SCHKINFO { saledate = "20260711", check_num = "71001", tab_code = "0101", regempcode = "1001" };
            // InsertFinalPay settles the whole 66.00 check as a normal dine-in payment at Pos and
            // Box, and Item1 reports success.
            Assert.True(SalesRepository.InsertFinalPay(new List<SCHKINFO> { check }, "", SettleType.NORMAL, "DINEIN", false, false, false, new PAYINFO { dpayed = 66 }, 0, "", 66, false, Pos, Box).Item1);

            CashierOutReport_N report = CashierRepository.MakeReportsData(shift.Item1, shift.Item2, 1, Box, out DataSet _);
            // The 2.00 line discount shows up both as itemDC and as discount, yet SalesTotal is 68
            // - 2 = 66, so the discount is taken off once.
            Assert.Equal(new[] { 68.0, 2, 2, 66 }, new[] { report.itemTotal, report.itemDC, report.discount, report.SalesTotal });
            DataTable discounts = ReportsRepository.REP_CASHIEROUT_DCDATA(DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss"), 1, Box);
            Assert.Equal(2.0, Convert.ToDouble(Assert.Single(discounts.Rows.Cast<DataRow>())["DC_AMT"]));
            // SALE_H links back to the open check through CHECK_LINK, which is the sale date
            // followed by the check number.
            string hdate = clsDBProcess.DBSelect("SELECT HDATE FROM SALE_H WHERE CHECK_LINK = '2026071171001'", true);
            var rows = ReportsRepository.REP_TotalSales(hdate, hdate).Rows.Cast<DataRow>().ToDictionary(r => r[0].ToString(), r => r[1].ToString());
            // The day report signs the discount as negative, and its total again comes to 68 - 2 =
            // 66.
            Assert.Equal(new[] { 68.0, 2, -2, 66 }, new[] { "Sub Total", "Item Discount", "Discount", "Total Amount" }.Select(name => double.Parse(rows[name], CultureInfo.InvariantCulture)));
        }
    }
}
