using System;
using System.Collections;
using System.Data;
using System.IO;
using Models;
using POPsAPI.Common;
using POPsAPI.Repositories;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class CashierTests : IDisposable
    {
        private const string Pos = "71", Box = "CB71";

        public CashierTests()
        {
            PrintXP.Spool.Folder = Path.Combine(Path.GetTempPath(), "popsapi-cashier-" + Guid.NewGuid().ToString("N"));
            OrderBillTests.Shop();
            OrderBillTests.Set("BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '110'", "BAS_D (BASH_CODE, BASD_CODE, FILED2) VALUES ('CF', '110', '0000')");
            OrderBillTests.Set("BAS_D WHERE BASH_CODE = 'CB' AND BASD_CODE = '71'", "BAS_D (BASH_CODE, BASD_CODE, NAME) VALUES ('CB', '71', 'Front till')");
        }

        public void Dispose()
        {
            foreach (string table in new[] { "CASH", "CASHIER_BANK", "CASHIER_CASHUNIT", "CASHIER_FOREIGNCASHUNIT", "DEL_SHORT_H" })
                Database.Exec($"DELETE FROM {table} WHERE CASHBOX = '{Box}'");
            Database.Exec($"DELETE FROM SALE_H WHERE CASHBOX = '{Box}'");
            Database.Exec($"DELETE FROM SALE_AC WHERE CASHBOX = '{Box}'");
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE IN ('CB', 'CF') AND BASD_CODE IN ('71', '110', '143')");
            if (Directory.Exists(PrintXP.Spool.Folder))
                Directory.Delete(PrintXP.Spool.Folder, true);
        }

        /// <summary>The shift opened an hour ago; since then a cash sale of 30.00 for 2 at table 0101, a card sale
        /// of 12.50 for 1 at 0102 and a 10.00 pay-out.</summary>
        private static void Sales()
        {
            Database.Exec($"UPDATE CASHIER_BANK SET CASHIERIN = DATEADD(hour, -1, CASHIERIN) WHERE CASHBOX = '{Box}' AND CLOSE_TYPE = '0'");
            Database.Exec($"UPDATE CASH SET REG_DATE = DATEADD(hour, -1, REG_DATE) WHERE CASHBOX = '{Box}'");
            Database.Exec($"INSERT INTO SALE_H (HDATE, HNO, POS_ID, CASHBOX, TAB_CODE, PERSON, TAMT, REG_DATE) VALUES ('20260710', '0001', '{Pos}', '{Box}', '0101', 2, 30, DATEADD(minute, -20, GETDATE())), " +
                          $"('20260710', '0002', '{Pos}', '{Box}', '0102', 1, 12.5, DATEADD(minute, -10, GETDATE()))");
            Database.Exec($"INSERT INTO SALE_AC (HDATE, HNO, SNO, POS_ID, CASHBOX, PAY_TYPE, APPAMT, REG_DATE) VALUES ('20260710', '0001', 1, '{Pos}', '{Box}', 'PY100', 30, DATEADD(minute, -20, GETDATE())), " +
                          $"('20260710', '0002', 1, '{Pos}', '{Box}', 'PY101', 12.5, DATEADD(minute, -10, GETDATE()))");
            Database.Exec($"INSERT INTO CASH (HDATE, HNO, CASHBOX, POS_ID, CASH_TYPE, AMT, REG_DATE) VALUES ('20260710', '0001', '{Box}', '{Pos}', '2', 10, DATEADD(minute, -5, GETDATE()))");
        }

        private static ArrayList Units(params int[] counts) => new ArrayList(counts);

        [Fact]
        public void ShiftOpensWithTheFloatAndClosesWithTheTakings()
        {
            Tuple<string, string> shift = CashierRepository.CashierIn(new CLS_COMMON(), Units(2, 1), "", Box, 100, Pos, "1001");
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), shift.Item1);
            Assert.Equal("100", clsDBProcess.DBSelect($"SELECT AMT::int FROM CASH WHERE HDATE = '{shift.Item1}' AND HNO = '{shift.Item2}' AND CASHBOX = '{Box}' AND CASH_TYPE = '0'"));

            Sales();

            var data = new Cash_Out_Data();
            var print = new DataTable();
            int result = CashierRepository.CashierOut(ref data, ref print, new CLS_COMMON(), shift.Item1, shift.Item2, Pos, Box, Units(1, 0), 0, 95, false, false, false, "1001", null);

            Assert.Equal(0, result);
            Assert.Equal("30.00", data.Cash);
            Assert.Equal("12.50", data.Card);
            Assert.Equal("42.50", data.Samt);
            Assert.Equal("90", data.PosCash);
            Assert.Equal("5.00", data.Diffamt);
            Assert.Equal("Front till", data.CashBoxName);
            Assert.Equal("1|1001|2|3", clsDBProcess.DBSelect($"SELECT CLOSE_TYPE || '|' || CLOSE_EMPCODE || '|' || SCOUNT::int || '|' || PERSON::int FROM CASHIER_BANK WHERE HDATE = '{shift.Item1}' AND HNO = '{shift.Item2}' AND CASHBOX = '{Box}'"));
        }
    }
}
