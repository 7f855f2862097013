/*
 * Integration tests for ServiceProviderRepository that run against the shared test database. The
 * Provider helper inserts a provider through the repository and returns it with its code filled
 * in. Each test then writes sale headers, payment lines, delivery rows and settlements straight
 * into the tables with SQL. It checks either the provider and pay-type rows or the single summary
 * row that ServiceProviderPayBal returns. Each test uses its own provider and its own dates, so
 * its sales don't fall into another test's range.
 */
using System;
using System.Data;
using System.Linq;
using Models.Enum;
using Models.OPERTATING.Settings;
using POPsAPI.Repositories;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    /// <summary>
    /// xUnit runs test classes in the same collection one after another, so these tests never run
    /// alongside StaffReportTests, which also writes to the shared database.
    /// </summary>
    [Collection("db")]
    public class ServiceProviderTests
    {
        /// <summary>A provider inserted through the repository, on top of the shop's cash pay type PY100.</summary>
        static ServiceProvider Provider(string name, ChargeCollector collector = ChargeCollector.Our, decimal delCharge = 0)
        {
            // The IF NOT EXISTS guard lets every call run this insert while the cash row is
            // created only once.
            Database.Exec("IF NOT EXISTS (SELECT 1 FROM BAS_D WHERE BASH_CODE = 'PY' AND BASD_CODE = '100') INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME) VALUES ('PY', '100', 'Cash')");
            var provider = new ServiceProvider { Name = name, chargeCollector = collector, DelCharge = delCharge };
            // The tests read AccountCode afterwards without ever setting it, so they expect the
            // insert to fill it in on the passed object as well as return the new code.
            provider.SPCode = ServiceProviderRepository.InsertServiceProvider(provider);
            return provider;
        }

        [Fact]
        public void ProviderIsInsertedUpdatedToggledAndFoundByName()
        {
            ServiceProvider first = Provider("Talabat");
            ServiceProvider second = Provider("Jahez", ChargeCollector.Their);

            // Provider codes count on from 1000, their pay accounts from PY150.
            int firstAccount = int.Parse(first.AccountCode.Substring(2));
            Assert.True(int.Parse(first.SPCode) >= 1000 && firstAccount >= 150);
            // The next provider is expected to take the next code and the next account number,
            // e.g. codes 1000 and 1001 with accounts PY150 and PY151.
            Assert.Equal(int.Parse(first.SPCode) + 1, int.Parse(second.SPCode));
            Assert.Equal("PY" + (firstAccount + 1), second.AccountCode);
            string account = (firstAccount + 1).ToString();
            // Each provider also gets its own 'PY' row in BAS_D, named after the provider.
            Assert.Equal("Jahez", clsDBProcess.DBSelect($"SELECT NAME FROM BAS_D WHERE BASH_CODE = 'PY' AND BASD_CODE = '{account}'"));
            Assert.Equal(second.SPCode, ServiceProviderRepository.GetServiceProviderCodeByName("Jahez"));

            second.Name = "Jahez Go";
            second.Percent = 10;
            // The update is expected to write Percentage to SERVICE_PROVIDER and the new name to
            // NAME2 of the pay-type row, so the name lookup finds "Jahez Go".
            ServiceProviderRepository.UpdateServiceProvider(second);
            Assert.Equal(second.SPCode, ServiceProviderRepository.GetServiceProviderCodeByName("Jahez Go"));
            Assert.Equal("10", clsDBProcess.DBSelect($"SELECT Percentage FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE = '{second.SPCode}'"));
            Assert.Equal("Jahez Go", clsDBProcess.DBSelect($"SELECT NAME2 FROM BAS_D WHERE BASH_CODE = 'PY' AND BASD_CODE = '{account}'"));

            // Hiding with true sets HIDE to 1 both on the provider and on its pay-type row.
            ServiceProviderRepository.ToggleServiceProvider(second.SPCode, second.AccountCode, true);
            Assert.Equal("1", clsDBProcess.DBSelect($"SELECT HIDE FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE = '{second.SPCode}'"));
            Assert.Equal("1", clsDBProcess.DBSelect($"SELECT HIDE FROM BAS_D WHERE BASH_CODE = 'PY' AND BASD_CODE = '{account}'"));
            Assert.Null(ServiceProviderRepository.GetServiceProviderCodeByName("Nobody"));
        }

        [Fact]
        public void PayBalanceSplitsLocalCreditAndDebitPaymentsAndAddsSettlements()
        {
            // The shop collects the charges (Our), so each counted order adds the fixed DelCharge
            // of 2.
            ServiceProvider sp = Provider("Careem", delCharge: 2);
            string code = sp.SPCode, own = sp.AccountCode;
            // The assertions treat PAID 0 as paid at the shop, PAID 1 with PAYCARD 1 as credit and
            // PAYCARD 2 as debit; the 20260610 sale lies outside the May range.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, SPROVIDER_CODE, PAID, PAYCARD) VALUES " +
                          $"('20260510', '0001', '{code}', 0, NULL), ('20260510', '0002', '{code}', 1, 1), ('20260511', '0001', '{code}', 1, 2), ('20260512', '0001', '{code}', 1, 1), ('20260610', '0001', '{code}', 1, 1)");
            // On 20260512 the 8 and its -8 reversal (CANCEL_SNO 1) net to zero.
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT, CANCEL_SNO) VALUES " +
                          $"('20260510', '0001', 1, 'PY100', 10, 0), ('20260510', '0002', 1, '{own}', 20, 0), ('20260511', '0001', 1, '{own}', 5, 0), " +
                          $"('20260512', '0001', 1, '{own}', 8, 0), ('20260512', '0001', 2, '{own}', -8, 1), ('20260610', '0001', 1, '{own}', 40, 0)");
            // Only the first settlement's range reaches into May, so only its 15 counts; the 99
            // one covers June.
            Database.Exec("INSERT INTO SPROVIDER_AC (HDATE, HNO, SPROVIDER_CODE, APPAMT, RangeFrom, RangeTo) VALUES " +
                          $"('20260601', '0001', '{code}', 15, '20260425', '20260505'), ('20260601', '0002', '{code}', 99, '20260601', '20260630')");

            DataTable bal = ServiceProviderRepository.ServiceProviderPayBal("20260501", "20260531", code);

            DataRow row = Assert.Single(bal.Rows.Cast<DataRow>());
            // 10 + 20 + 5 + (8 - 8) = 35; June's 40 is left out.
            Assert.Equal(35m, Convert.ToDecimal(row["TotalAmount"]));
            Assert.Equal(10m, Convert.ToDecimal(row["LocalPayment"]));
            Assert.Equal(20m, Convert.ToDecimal(row["CreditPayment"]));
            Assert.Equal(5m, Convert.ToDecimal(row["DebitPayment"]));
            // The cancelled 20260512 order is not counted, so the delivery charge is 3 × 2 = 6.
            Assert.Equal(3, Convert.ToInt32(row["OrdersCount"]));
            Assert.Equal(6m, Convert.ToDecimal(row["DelCharge"]));
            Assert.Equal(15m, Convert.ToDecimal(row["Settlement"]));
            // A range with no sales yields no row at all, not a row of zeros.
            Assert.Empty(ServiceProviderRepository.ServiceProviderPayBal("20260701", "20260731", code).Rows);
        }

        [Fact]
        public void PayBalanceTakesDeliveryChargesFromSalesWhenTheProviderCollectsThem()
        {
            // When the provider collects (Their), the fixed DelCharge of 2 is ignored and the
            // charge comes from SALE_DEL.
            string code = Provider("Deliveroo", ChargeCollector.Their, 2).SPCode;
            Database.Exec($"INSERT INTO SALE_H (HDATE, HNO, SPROVIDER_CODE, PAID, PAYCARD) VALUES ('20260520', '0001', '{code}', 0, NULL), ('20260520', '0002', '{code}', 0, NULL)");
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT) VALUES ('20260520', '0001', 1, 'PY100', 30), ('20260520', '0002', 1, 'PY100', 12)");
            Database.Exec("INSERT INTO SALE_DEL (HDATE, HNO, DEL_CHARGE) VALUES ('20260520', '0001', 4)");

            DataRow row = ServiceProviderRepository.ServiceProviderPayBal("20260520", "20260520", code).Rows[0];

            // Only order 0001 has a SALE_DEL row, so the charge is 4; local payment is 30 + 12.
            Assert.Equal(4m, Convert.ToDecimal(row["DelCharge"]));
            Assert.Equal(42m, Convert.ToDecimal(row["LocalPayment"]));
            // With no credit sales the column is DBNull rather than 0, while Settlement without
            // settlements still comes back as 0.
            Assert.Equal(DBNull.Value, row["CreditPayment"]);
            Assert.Equal(0m, Convert.ToDecimal(row["Settlement"]));
        }

        [Fact]
        public void PayBalanceCountsAnOrderPaidInTwoPartsOnce()
        {
            string code = Provider("Noon", ChargeCollector.Their, 2).SPCode;
            Database.Exec($"INSERT INTO SALE_H (HDATE, HNO, SPROVIDER_CODE, PAID, PAYCARD) VALUES ('20260521', '0001', '{code}', 0, NULL)");
            // One order paid in two lines (20 and 10) must not be counted twice or have its charge
            // of 4 added twice.
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT) VALUES ('20260521', '0001', 1, 'PY100', 20), ('20260521', '0001', 2, 'PY100', 10)");
            Database.Exec("INSERT INTO SALE_DEL (HDATE, HNO, DEL_CHARGE) VALUES ('20260521', '0001', 4)");

            DataRow row = ServiceProviderRepository.ServiceProviderPayBal("20260521", "20260521", code).Rows[0];

            Assert.Equal(1, Convert.ToInt32(row["OrdersCount"]));
            Assert.Equal(4m, Convert.ToDecimal(row["DelCharge"]));
        }
            [Fact]
        public void PayBalanceWithTimesKeepsToSalesRegisteredInThoseMinutes()
        {
            string code = Provider("HungerStation").SPCode;
            Database.Exec($"INSERT INTO SALE_H (HDATE, HNO, SPROVIDER_CODE, PAID, REG_DATE) VALUES ('20260525', '0001', '{code}', 0, '2026-05-25 11:00'), ('20260525', '0002', '{code}', 0, '2026-05-25 18:30')");
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT) VALUES ('20260525', '0001', 1, 'PY100', 7), ('20260525', '0002', 1, 'PY100', 11)");

            // Bounds may carry a time of day; only the 11:00 sale falls between 10:00 and 12:00,
            // while the 18:30 one is excluded although it has the same HDATE.
            DataRow row = ServiceProviderRepository.ServiceProviderPayBal("20260525 10:00", "20260525 12:00", code).Rows[0];

            Assert.Equal(7m, Convert.ToDecimal(row["TotalAmount"]));
            Assert.Equal(7m, Convert.ToDecimal(row["LocalPayment"]));
            Assert.Equal(1, Convert.ToInt32(row["OrdersCount"]));
        }
    }
}
