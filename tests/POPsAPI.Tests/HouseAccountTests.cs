/*
 * Tests house account payments and e-wallet settings. WalletSettings is a small IXmlDataModel that
 * the tests save to the EWALLET Settings column and read back, either through EWalletRepository or
 * through the generic Util XML column helpers. Rows are written with Database.Exec, and the
 * repository results are checked field by field.
 */
using System;
using System.Data;
using System.Linq;
using Models;
using Models.Enum;
using Models.Interface;
using POPsAPI.Repositories;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    /// <summary>
    /// The Key value used later contains a quote and angle brackets, to check that it survives the
    /// XML and SQL round trip unchanged.
    /// </summary>
    public class WalletSettings : IXmlDataModel
    {
        public string MerchantID { get; set; }
        public string Key { get; set; }
        public int TimeoutSeconds { get; set; }
    }

    [Collection("db")]
    public class HouseAccountTests : IDisposable
    {
        /// <summary>New customer codes count on from the highest one (CustomerRepository.InsertCustomer): the test's customers go again.</summary>
        public void Dispose()
        {
            Database.Exec("DELETE FROM CUSTOMER WHERE CUSTOMER_CODE IN ('00000601', '00000602')");
        }

        [Fact]
        public void PaymentsInARangeComeBackWithTheirCustomers()
        {
            Database.Exec("INSERT INTO CUSTOMER (CUSTOMER_CODE, LASTNAME) VALUES ('00000601', 'Haddad'), ('00000602', 'Khan')");
            Database.Exec("INSERT INTO CUSTOMER_AC (HDATE, HNO, SNO, CUSTOMER_CODE, PAY_TYPE, APPAMT, REG_DATE) VALUES " +
                          "('20260801', '0003', 2, '00000601', 'PY100', 25.5, '2026-08-01 12:30'), ('20260810', '0001', 1, '00000602', 'PY101', 40, '2026-08-10 09:00'), " +
                          "('20260901', '0001', 1, '00000601', 'PY100', 9, '2026-09-01 10:00')");

            // The range 2026-08-01 to 2026-08-31 takes the first two rows and drops the September
            // payment.
            HAPaymentID[] payments = HouseAccountRepository.GetPaymentRange(new DateTime(2026, 8, 1), new DateTime(2026, 8, 31));

            Assert.Equal(2, payments.Length);
            HAPaymentID first = payments.Single(p => p.CustomerCode == "00000601");
            // The local reference joins HDATE, HNO and SNO: "20260801" + "0003" + "2" gives
            // "2026080100032".
            Assert.Equal("2026080100032", first.ToLocalRef());
            Assert.Equal(25.5, first.Amount);
            Assert.Equal("Haddad", first.CustomerName);
            Assert.Equal(new DateTime(2026, 8, 1, 12, 30, 0), first.RegDate);
            Assert.Equal("Khan", payments.Single(p => p.CustomerCode == "00000602").CustomerName);

            DataTable ac = HouseAccountRepository.GetCustomerAc("00000601");
            // Dates are sorted here, so the check does not depend on the order the query returns;
            // customer 00000601 has both the August and the September rows.
            Assert.Equal(new[] { "20260801", "20260901" }, ac.Rows.Cast<DataRow>().Select(r => r["HDATE"].ToString()).OrderBy(d => d));
            // A code containing an apostrophe returns an empty table rather than failing.
            Assert.Empty(HouseAccountRepository.GetCustomerAc("0'Brien").Rows);
        }

        [Fact]
        public void EWalletSettingsRoundTripAsXmlAndSwitchItsAccounts()
        {
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME) VALUES ('PY', '171', 'BenefitPay'), ('BL', '171', 'BenefitPay balance')");
            Database.Exec("INSERT INTO EWALLET (WalletCode, NAME, HIDE, BAS_BL, BAS_PY) VALUES (1, 'BenefitPay', 1, 'BL171', 'PY171')");
            // Before any settings are saved, the settings read back are null.
            Assert.Null(EWalletRepository.GetEwalletSettings<WalletSettings>(EWalletEnum.BenefitPay));

            // Saving with true also shows the wallet: HIDE becomes 0 on the EWALLET row and on
            // both BAS_D rows with code 171 (PY and BL).
            EWalletRepository.UpdateEWallet(EWalletEnum.BenefitPay, new WalletSettings { MerchantID = "M-77", Key = "k'ey<1>", TimeoutSeconds = 30 }, true);

            WalletSettings read = EWalletRepository.GetEwalletSettings<WalletSettings>(EWalletEnum.BenefitPay);
            Assert.Equal("M-77", read.MerchantID);
            Assert.Equal("k'ey<1>", read.Key);
            Assert.Equal(30, read.TimeoutSeconds);
            Assert.Equal("0", clsDBProcess.DBSelect("SELECT HIDE FROM EWALLET WHERE WalletCode = 1"));
            Assert.Equal("0", clsDBProcess.DBSelect("SELECT MAX(HIDE) FROM BAS_D WHERE BASD_CODE = '171'"));

            // Saving with false hides it again; MIN(HIDE) = 1 means both BAS_D rows are hidden.
            EWalletRepository.UpdateEWallet(EWalletEnum.BenefitPay, read, false);
            Assert.Equal("1", clsDBProcess.DBSelect("SELECT MIN(HIDE) FROM BAS_D WHERE BASD_CODE = '171'"));

            // The generic helpers address a row by table, key value, key column and XML column;
            // here they overwrite the same Settings value with MerchantID M-78.
            Assert.True(Helper.Util.SetXMLColumn("EWALLET", 1, "WalletCode", "Settings", new WalletSettings { MerchantID = "M-78" }));
            Assert.Equal("M-78", Helper.Util.GetXMLColumn<WalletSettings>("EWALLET", 1, "WalletCode", "Settings").MerchantID);
        }
    }
}
