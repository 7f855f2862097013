/*
 * Exercises CashDrawerRepository against the shared test database. Drawers are inserted, renamed,
 * deleted and looked up by POS id or by employee code, and open CASHIER_BANK rows decide which
 * drawers count as free. The "db" collection keeps these tests from running in parallel with the
 * other database tests, because they read and write the same tables.
 */
using System.Data;
using System.Linq;
using POPsAPI.Repositories;
using Xunit;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class CashDrawerTests
    {
        [Fact]
        public void DrawersInsertRenameDeleteAndLookUpByPos()
        {
            // InsertCashDrawer returns the bare drawer code. The full code that the lookups expect
            // is that code with "CB" in front.
            string code = CashDrawerRepository.InsertCashDrawer("Front", posID: "07");
            Assert.Equal(code, CashDrawerRepository.GetCashDrawerCodeByPosID("07"));
            Assert.Equal("CB" + code, CashDrawerRepository.GetCashDrawerFullCodeByPosID("07"));

            CashDrawerRepository.UpdateCashDrawer(code, "Front desk", posID: "07");
            Assert.Equal("Front desk", CashDrawerRepository.GetCashDrawerName(code));

            CashDrawerRepository.DeleteCashDrawerByPosID("07");
            Assert.Null(CashDrawerRepository.GetCashDrawerCodeByPosID("07"));
        }

        [Fact]
        public void StaffBanksAreFoundByEmployeeWhenSwitchedOn()
        {
            string code = CashDrawerRepository.InsertCashDrawer("Kim Bank", EmpCode: "2001");

            Assert.Equal("CB" + code, CashDrawerRepository.GetStaffBankCodeByEmpCode("2001"));
            Assert.Equal("2001", CashDrawerRepository.GetEmpCodeByStaffBank("CB" + code));
            // With CheckStatus the lookup is expected to find nothing until the CF/155 row with
            // FILED10 '1' exists. The row is removed afterwards so the setting is off again for
            // the other tests.
            Assert.Null(CashDrawerRepository.GetStaffBankCodeByEmpCode("2001", CheckStatus: true));
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED10) VALUES ('CF', '155', '1')");
            Assert.Equal("CB" + code, CashDrawerRepository.GetStaffBankCodeByEmpCode("2001", CheckStatus: true));
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '155'");
        }

        [Fact]
        public void FreeDrawersAndOpenShifts()
        {
            string open = CashDrawerRepository.InsertCashDrawer("Bar", posID: "08");
            string free = CashDrawerRepository.InsertCashDrawer("Patio", posID: "09");
            // An open shift (CLOSE_TYPE '0') on the Bar drawer at POS 08 marks that drawer as in
            // use, so only the Patio drawer should be listed as free.
            Database.Exec($"INSERT INTO CASHIER_BANK (HDATE, HNO, CASHBOX, POS_ID, CLOSE_TYPE) VALUES ('20260101', '0001', 'CB{open}', '08', '0')");

            var available = CashDrawerRepository.GetAvailableCashDrawer().Rows.Cast<DataRow>().Select(r => r["BASD_CODE"].ToString()).ToList();
            Assert.Contains(free, available);
            Assert.DoesNotContain(open, available);
            Assert.Equal(available, MainRepository.GetAvailableCashBox().Rows.Cast<DataRow>().Select(r => r["BASD_CODE"].ToString()).ToList());

            Assert.True(CashDrawerRepository.IsCashierIn("08", out string hdate, out string hno));
            Assert.Equal("20260101", hdate);
            Assert.Equal("0001", hno);
            Assert.False(CashDrawerRepository.IsCashierIn("09"));
        }
    }
}
