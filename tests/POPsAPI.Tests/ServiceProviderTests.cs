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
    [Collection("db")]
    public class ServiceProviderTests
    {
        [Fact]
        public void ProviderIsInsertedUpdatedToggledAndFoundByName()
        {
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME) VALUES ('PY', '100', 'Cash'), ('PY', '101', 'Visa')");
            var first = new ServiceProvider { Name = "Talabat", Percent = 12.5, DelCharge = 1.5m };
            var second = new ServiceProvider { Name = "Jahez", CashPercent = 3, chargeCollector = ChargeCollector.Their };

            Assert.Equal("1000", ServiceProviderRepository.InsertServiceProvider(first));
            Assert.Equal("PY150", first.AccountCode);
            second.SPCode = ServiceProviderRepository.InsertServiceProvider(second);
            Assert.Equal("1001", second.SPCode);
            Assert.Equal("PY151", second.AccountCode);
            Assert.Equal("Jahez", clsDBProcess.DBSelect("SELECT NAME FROM BAS_D WHERE BASH_CODE = 'PY' AND BASD_CODE = '151'"));
            Assert.Equal("1001", ServiceProviderRepository.GetServiceProviderCodeByName("Jahez"));

            second.Name = "Jahez Go";
            second.Percent = 10;
            ServiceProviderRepository.UpdateServiceProvider(second);
            Assert.Equal("1001", ServiceProviderRepository.GetServiceProviderCodeByName("Jahez Go"));
            Assert.Equal("10", clsDBProcess.DBSelect("SELECT Percentage FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE = '1001'"));
            Assert.Equal("Jahez Go", clsDBProcess.DBSelect("SELECT NAME2 FROM BAS_D WHERE BASH_CODE = 'PY' AND BASD_CODE = '151'"));

            ServiceProviderRepository.ToggleServiceProvider("1001", "PY151", true);
            Assert.Equal("1", clsDBProcess.DBSelect("SELECT HIDE FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE = '1001'"));
            Assert.Equal("1", clsDBProcess.DBSelect("SELECT HIDE FROM BAS_D WHERE BASH_CODE = 'PY' AND BASD_CODE = '151'"));
            Assert.Null(ServiceProviderRepository.GetServiceProviderCodeByName("Nobody"));
        }
            [Fact]
        public void PayBalanceSplitsLocalCreditAndDebitPaymentsAndAddsSettlements()
        {
            Database.Exec("INSERT INTO SERVICE_PROVIDER (SPROVIDER_CODE, NAME, AccountCode, ChargeCollector, DelCharge) VALUES ('1500', 'Careem', 'PY160', 0, 2)");
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, SPROVIDER_CODE, PAID, PAYCARD) VALUES " +
                          "('20260510', '0001', '1500', 0, NULL), ('20260510', '0002', '1500', 1, 1), ('20260511', '0001', '1500', 1, 2), ('20260512', '0001', '1500', 1, 1), ('20260610', '0001', '1500', 1, 1)");
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT, CANCEL_SNO) VALUES " +
                          "('20260510', '0001', 1, 'PY100', 10, 0), ('20260510', '0002', 1, 'PY160', 20, 0), ('20260511', '0001', 1, 'PY160', 5, 0), " +
                          "('20260512', '0001', 1, 'PY160', 8, 0), ('20260512', '0001', 2, 'PY160', -8, 1), ('20260610', '0001', 1, 'PY160', 40, 0)");
            Database.Exec("INSERT INTO SPROVIDER_AC (HDATE, HNO, SPROVIDER_CODE, APPAMT, RangeFrom, RangeTo) VALUES " +
                          "('20260601', '0001', '1500', 15, '20260425', '20260505'), ('20260601', '0002', '1500', 99, '20260601', '20260630')");

            DataTable bal = ServiceProviderRepository.ServiceProviderPayBal("20260501", "20260531", "1500");

            DataRow row = Assert.Single(bal.Rows.Cast<DataRow>());
            Assert.Equal(35m, Convert.ToDecimal(row["TotalAmount"]));
            Assert.Equal(10m, Convert.ToDecimal(row["LocalPayment"]));
            Assert.Equal(20m, Convert.ToDecimal(row["CreditPayment"]));
            Assert.Equal(5m, Convert.ToDecimal(row["DebitPayment"]));
            Assert.Equal(3, Convert.ToInt32(row["OrdersCount"]));
            Assert.Equal(6m, Convert.ToDecimal(row["DelCharge"]));
            Assert.Equal(15m, Convert.ToDecimal(row["Settlement"]));
            Assert.Empty(ServiceProviderRepository.ServiceProviderPayBal("20260701", "20260731", "1500").Rows);
        }

        [Fact]
        public void PayBalanceTakesDeliveryChargesFromSalesWhenTheProviderCollectsThem()
        {
            Database.Exec("INSERT INTO SERVICE_PROVIDER (SPROVIDER_CODE, NAME, AccountCode, ChargeCollector, DelCharge) VALUES ('1600', 'Deliveroo', 'PY161', 1, 2)");
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, SPROVIDER_CODE, PAID, PAYCARD) VALUES ('20260520', '0001', '1600', 0, NULL), ('20260520', '0002', '1600', 0, NULL)");
            Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT) VALUES ('20260520', '0001', 1, 'PY100', 30), ('20260520', '0002', 1, 'PY100', 12)");
            Database.Exec("INSERT INTO SALE_DEL (HDATE, HNO, DEL_CHARGE) VALUES ('20260520', '0001', 4)");

            DataRow row = ServiceProviderRepository.ServiceProviderPayBal("20260520", "20260520", "1600").Rows[0];

            Assert.Equal(4m, Convert.ToDecimal(row["DelCharge"]));
            Assert.Equal(42m, Convert.ToDecimal(row["LocalPayment"]));
            Assert.Equal(DBNull.Value, row["CreditPayment"]);
            Assert.Equal(0m, Convert.ToDecimal(row["Settlement"]));
        }
    }
}
