/*
 * Checks the floor plan repository: saving floors (table groups) and tables, loading them back,
 * and how each table's charge settings are stored. It also checks how Util.UpdateTableCharge turns
 * those settings into a charge on an open check. NewFloor and NewTable create fixtures through the
 * repository itself and find a new table's code by its name. For that reason, every test uses
 * table names that no other test uses. Loaded picks a single table row out of LoadTables, and
 * Charge inserts an order header and a line and then reads back the computed TABLE_CHARGE. Charge
 * rules that depend on BAS_D settings insert those rows and delete them afterwards.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using Models.Enum;
using Models.OPERTATING.Settings;
using POPsAPI.Helper;
using POPsAPI.Repositories;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class TableTests
    {
        /// <summary>
        /// The image path ends with a space, and the first test expects it to be stored trimmed.
        /// Position "3" is expected to come back as LOCX 3.
        /// </summary>
        static Floors NewFloor(string name)
        {
            var floor = new Floors { Name = name, Position = "3", ImagePath = name + ".png " };
            TableRepository.SaveTableGroup(floor, true);
            return floor;
        }

        /// <summary>
        /// Places the table at (x, 20) with an 80 by 60 size. Its code is then read back by NAME,
        /// so a second TAB row with the same name would make the lookup ambiguous.
        /// </summary>
        static string NewTable(string floor, string name, TableInfo info, int x = 0)
        {
            TableRepository.SaveTableInfo(floor, info, new PTable { TableName = name, Location = new Point(x, 20), Width = 80, Height = 60 }, true);
            return clsDBProcess.DBSelect($"SELECT TAB_CODE FROM TAB WHERE NAME = '{name}'");
        }

        static DataRow Loaded(string tabCode)
        {
            // Loaded tables are the second result table of LoadTables. SingleOrDefault returns
            // null when the table is not shown and throws if the code appears twice.
            return TableRepository.LoadTables().Tables[1].Rows.Cast<DataRow>().SingleOrDefault(r => r["TAB_CODE"].ToString() == tabCode);
        }

        [Fact]
        public void FloorWithItsTablesIsSavedAndLoaded()
        {
            Floors floor = NewFloor("Patio");
            string table = NewTable(floor.Code, "P1", new TableInfo { MaxGuest = "4", Smoking = true, Booth = true, ChargeType = TableChargeType.FIXED, Charge = 5, AllowedPeriod = 15 }, 10);
            // TC supplies the table colour and TD the fore colour, which LoadTables is expected to
            // return as its third and fourth result tables.
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED1, FILED5) VALUES ('TC', '100', 'Blue', NULL), ('TD', '100', NULL, 'White')");

            DataSet plan = TableRepository.LoadTables();

            // The four result tables are groups, tables, table colour and fore colour, in that
            // order.
            Assert.Equal(4, plan.Tables.Count);
            DataRow patio = plan.Tables[0].Rows.Cast<DataRow>().Single(r => r["TABG_CODE"].ToString() == floor.Code);
            Assert.Equal("Patio", patio["NAME"]);
            Assert.Equal("Patio.png", patio["PICTURE_BACK"]);
            Assert.Equal(3, Convert.ToInt32(patio["LOCX"]));
            // The group with code "1000" is expected to be left out of the loaded plan.
            Assert.DoesNotContain(plan.Tables[0].Rows.Cast<DataRow>(), r => r["TABG_CODE"].ToString() == "1000");
            DataRow p1 = plan.Tables[1].Rows.Cast<DataRow>().Single(r => r["TAB_CODE"].ToString() == table);
            Assert.Equal(floor.Code, p1["TABG_CODE"]);
            Assert.Equal("P1", p1["NAME"]);
            // Each value is formatted with "0.##", so numeric and text columns compare as strings.
            // Smoking and booth are stored as "1", window as "0", FIXED charge type as "2", then
            // charge 5 and period 15.
            Assert.Equal(new object[] { "10", "20", "80", "60", "4", "1", "0", "1", "2", "5", "15" },
                new[] { "LOCX", "LOCY", "WIDTH", "HEIGHT", "MAXGUEST", "SMOKING", "WINDOW", "BOOTH", "CHARGETYPE", "CHARGE", "ALLOWED_PERIOD" }.Select(c => Convert.ToDecimal(p1[c]).ToString("0.##")));
            Assert.Equal("Blue", plan.Tables[2].Rows[0]["TABLECOLOR"]);
            Assert.Equal("White", plan.Tables[3].Rows[0]["FORECOLOR"]);
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE IN ('TC', 'TD')");
        }

        [Fact]
        public void FloorIsRenamedAndItsChargeGoesToItsTables()
        {
            Floors floor = NewFloor("Hall");
            string first = NewTable(floor.Code, "H1", new TableInfo { ChargeType = TableChargeType.FIXED, Charge = 5 });
            string second = NewTable(floor.Code, "H2", new TableInfo());

            floor.Name = "Main Hall";
            floor.ChargeType = TableChargeType.PROPORTIONAL;
            floor.Charge = 2.5;
            floor.AllowedPeriod = 10;
            // With UpdateTableCharge set, the floor's charge settings are copied to all of its
            // tables. This overrides H1's own FIXED charge of 5.
            TableRepository.SaveTableGroup(floor, false, UpdateTableCharge: true);

            Assert.Equal("Main Hall", TableRepository.LoadTables().Tables[0].Rows.Cast<DataRow>().Single(r => r["TABG_CODE"].ToString() == floor.Code)["NAME"]);
            foreach (string table in new[] { first, second })
            {
                DataRow row = Loaded(table);
                // The test expects PROPORTIONAL to be stored as 1. The FIXED type checked earlier
                // is stored as 2.
                Assert.Equal(1, Convert.ToInt32(row["CHARGETYPE"]));
                Assert.Equal(2.5m, Convert.ToDecimal(row["CHARGE"]));
                Assert.Equal(10, Convert.ToInt32(row["ALLOWED_PERIOD"]));
            }

            floor.ChargeType = TableChargeType.None;
            // Setting the floor's type to None and pushing it again is expected to clear each
            // table's CHARGE to NULL.
            TableRepository.SaveTableGroup(floor, false, UpdateTableCharge: true);
            Assert.Equal(DBNull.Value, Loaded(first)["CHARGE"]);
        }

        [Fact]
        public void TableIsUpdatedInPlaceAndRemovedOrHiddenWhenNotShown()
        {
            Floors floor = NewFloor("Terrace");
            string kept = NewTable(floor.Code, "T1", new TableInfo { MaxGuest = "2" });
            string used = NewTable(floor.Code, "T2", new TableInfo());

            var info = new TableInfo { MaxGuest = "6", Windows = true };
            // The existing code makes this an update. The floor code "9999" is ignored, because
            // the row keeps its original TABG_CODE.
            TableRepository.SaveTableInfo("9999", info, new PTable { Code = kept, TableName = "T1 big", Location = new Point(5, 6), Width = 120, Height = 90 }, true);
            DataRow row = Loaded(kept);
            Assert.Equal("T1 big", row["NAME"]);
            Assert.Equal(floor.Code, row["TABG_CODE"]);
            Assert.Equal("6", row["MAXGUEST"]);
            Assert.Equal(120, Convert.ToInt32(row["WIDTH"]));
            // WINDOW comes back as the text "1" here, where Windows is true.
            Assert.Equal("1", row["WINDOW"]);

            // An order on T2 marks it as used. Removing a used table is expected to hide it and
            // keep its TAB row, while the unused T1 is expected to be deleted outright.
            Database.Exec($"INSERT INTO ORDER_H (SALEDATE, CHECK_NO, TAB_CODE) VALUES ('20260601', '00001', '{used}')");
            TableRepository.SaveTableInfo(floor.Code, info, new PTable { Code = used }, false);
            TableRepository.SaveTableInfo(floor.Code, info, new PTable { Code = kept }, false);

            Assert.Null(Loaded(used));
            Assert.Equal("1", clsDBProcess.DBSelect($"SELECT COUNT(*) FROM TAB WHERE TAB_CODE = '{used}'"));
            Assert.Equal("0", clsDBProcess.DBSelect($"SELECT COUNT(*) FROM TAB WHERE TAB_CODE = '{kept}'"));
        }

        [Fact]
        public void RemovedTableIsNoLongerLoaded()
        {
            Floors floor = NewFloor("Garden");
            string table = NewTable(floor.Code, "G1", new TableInfo());

            // Passing false for an existing table removes it from the plan.
            TableRepository.SaveTableInfo(floor.Code, new TableInfo(), new PTable { Code = table }, false);

            Assert.Null(Loaded(table));
        }

        /// <summary>
        /// Writes one check for the table whose single line was registered minutesOpen minutes ago.
        /// It then asks Util to recompute the charge and returns the stored TABLE_CHARGE. disabled
        /// sets DISABLE_TABLE_CHARGE on the header.
        /// </summary>
        static double Charge(string table, string check, double amount, int minutesOpen = 0, int disabled = 0)
        {
            Database.Exec($"INSERT INTO ORDER_H (SALEDATE, CHECK_NO, TAB_CODE, AMT, DISABLE_TABLE_CHARGE) VALUES ('20260602', '{check}', '{table}', {amount}, {disabled});" +
                          $"INSERT INTO ORDER_D (TAB_CODE, SALEDATE, CHECK_NO, SNO, QTY, PRICE, REG_DATE) VALUES ('{table}', '20260602', '{check}', 1, 1, {amount}, DATEADD(MINUTE, -{minutesOpen}, GETDATE()))");
            Util.UpdateTableCharge(new Util.CheckSelect { TABCODE = table, SALEDATE = "20260602", CHECKNO = check });
            return double.Parse(clsDBProcess.DBSelect($"SELECT TABLE_CHARGE FROM ORDER_H WHERE SALEDATE = '20260602' AND CHECK_NO = '{check}'"));
        }

        [Fact]
        public void TableChargeIsFixedProportionalOrMinimum()
        {
            Floors floor = NewFloor("Lounge");
            string fixedTable = NewTable(floor.Code, "L1", new TableInfo { ChargeType = TableChargeType.FIXED, Charge = 5 });
            string hourly = NewTable(floor.Code, "L2", new TableInfo { ChargeType = TableChargeType.PROPORTIONAL, Charge = 4, AllowedPeriod = 15 });
            string minimum = NewTable(floor.Code, "L3", new TableInfo { ChargeType = TableChargeType.MINIMUM, Charge = 30 });
            string globalPeriod = NewTable(floor.Code, "L4", new TableInfo { ChargeType = TableChargeType.PROPORTIONAL, Charge = 1 });
            // CF 156 is expected to switch table charges on (FILED1 '1'). Its FILED2 of 30 gives a
            // period for tables that have none of their own.
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED1, FILED2) VALUES ('CF', '156', '1', '30')");
            try
            {
                Assert.Equal(5, Charge(fixedTable, "00101", 40));
                Assert.Equal(0, Charge(fixedTable, "00102", 40, disabled: 1));
                // The expected counts match whole hours plus one more when the leftover minutes
                // exceed the allowed period. For example, 20 minutes gives 0 + 1 hour, or 4; 130
                // minutes gives 2 hours with 10 minutes left (within 15), or 8; and 140 minutes
                // gives 2 hours with 20 minutes left, which adds one, for 3 × 4 = 12.
                Assert.Equal(4, Charge(hourly, "00103", 10, minutesOpen: 20));
                Assert.Equal(8, Charge(hourly, "00104", 10, minutesOpen: 130));
                Assert.Equal(12, Charge(hourly, "00105", 10, minutesOpen: 140));
                // L4 has no period of its own, so the 30 minutes from CF 156 apply. For 140
                // minutes, 20 spare minutes fit within 30, so 2 hours × 1 gives 2.
                Assert.Equal(2, Charge(globalPeriod, "00106", 10, minutesOpen: 140));
                // A minimum charge makes up the shortfall: 30 − 22 = 8. At 35 the check already
                // passes the minimum, so the charge is 0.
                Assert.Equal(8, Charge(minimum, "00107", 22));
                Assert.Equal(0, Charge(minimum, "00108", 35));
            }
            finally
            {
                Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '156'");
            }
            // With the CF 156 row deleted, recomputing the first check is expected to reset its
            // charge of 5 to 0 and to write no ORDER_H_LOG row for that sale date.
            Util.UpdateTableCharge(new Util.CheckSelect { TABCODE = fixedTable, SALEDATE = "20260602", CHECKNO = "00101" });
            Assert.Equal("0", Convert.ToDecimal(clsDBProcess.DBSelect("SELECT TABLE_CHARGE FROM ORDER_H WHERE SALEDATE = '20260602' AND CHECK_NO = '00101'")).ToString("0.##"));
            Assert.Equal("0", clsDBProcess.DBSelect("SELECT COUNT(*) FROM ORDER_H_LOG WHERE SALEDATE = '20260602'"));
        }
    }
}
