using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Models;
using Models.CSharp;
using Models.Enum;
using Models.IntegrationAccSystem.DataModels;
using Models.IntegrationAccSystem.DataModels.Enum;
using Models.IntegrationAccSystem.Enum;
using Models.IntegrationAccSystem.Exceptions;
using Models.IntegrationAccSystem.ParametersEnum;
using Models.IntegrationAccSystem.SettingsModels;
using POPsAPI.CSharp;
using POPsAPI.Pipe.AccountingSystem;
using POPsAPI.Pipe.AccountingSystem.Controllers;
using POPsAPI.Repositories;
using POPsAPI.Senders;
using QBFC13Lib;
using Xunit;
using ZENMETOR.Util;
using static Models.IntegrationAccSystem.SettingsModels.BaseConfigSettings;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class AccountingTests : IDisposable
    {
        const AccountingSystemEnum QB = AccountingSystemEnum.Quickbook;
        /// <summary>The QuickBooks company file of this run; the controller is made once per process (IntegrationFactory keeps it).</summary>
        static readonly string CompanyFile = Path.Combine(Path.GetTempPath(), "popsapi-qb-" + Guid.NewGuid().ToString("N"), "shop.qbw");
        static BaseController quickBooks;

        public AccountingTests()
        {
            OrderBillTests.Set("ITEM WHERE ITEM_CODE LIKE '0900%'", "ITEM (ITEM_CODE, NAME1) VALUES ('090001', 'QB Burger'), ('090002', 'QB Fries'), " +
                               "('090003', 'QB Charges'), ('090004', 'QB Water'), ('090005', 'QB Crate')");
            OrderBillTests.Set("CUSTOMER WHERE CUSTOMER_CODE LIKE '000009%'", "CUSTOMER (CUSTOMER_CODE, LASTNAME, FIRSTNAME, PHONE) VALUES " +
                               "('00000901', 'Nasser', 'Omar', '555-0901'), ('00000902', 'Levi', 'Dana', '555-0902')");
            OrderBillTests.Set("EMPLOYEE WHERE EMPLOYEE_CODE = '9001'", "EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME) VALUES ('9001', 'Ana', 'Ruiz')");
            OrderBillTests.Set("BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('101', '102', '103', '109')",
                "BAS_D (BASH_CODE, BASD_CODE, FILED1, FILED2) VALUES ('CF', '101', 'VAT', '10'), ('CF', '102', 'PST', ''), ('CF', '103', 'XT', ''), ('CF', '109', NULL, NULL)");
        }

        /// <summary>Item, customer and sale codes count on from the highest one and logs are listed whole: the test's rows go again.</summary>
        public void Dispose()
        {
            foreach (string table in new[] { "SALE_H", "SALE_D", "SALE_AC", "SALE_DC", "CUSTOMER_AC" })
                Database.Exec($"DELETE FROM {table} WHERE HDATE LIKE '202702%'");
            Database.Exec("DELETE FROM ITEM WHERE ITEM_CODE LIKE '0900%'");
            Database.Exec("DELETE FROM CUSTOMER WHERE CUSTOMER_CODE LIKE '000009%'");
            Database.Exec("DELETE FROM EMPLOYEE WHERE EMPLOYEE_CODE = '9001'");
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('101', '102', '103', '109')");
            foreach (string log in new[] { "LOG_H", "LOG_INVOICE", "LOG_HA", "LOGMSG" })
                Database.Exec($"DELETE FROM ACT_SYS_INTEGRATION_{log}");
        }

        /// <summary>QuickBooks set up as the shop does once: company file, mapping of pay codes and charges, this POS;
        /// then the POS items the invoices use are added to the company.</summary>
        static BaseController QuickBooks()
        {
            if (quickBooks != null)
                return quickBooks;
            AccountingSystemRepository.SetConnectionSettings(QB, new LocalConnectionSettings { DataPath = CompanyFile });
            var config = new BaseConfigSettings();
            config.MappingConfig.PaymentsMethod.AddRange(new[] { Map("PY100", "Cash"), Map("PY101", "Visa") });
            foreach (string charge in new[] { "TAX 1", "TAX 2", "TAX 3", "Discount", "Surcharge", "Gratuity", "Delivery Charge", "Table Charge", "Surcharge Tax", "Delivery Charge Tax" })
                config.MappingConfig.ChargesMap.Add(Map(charge, "QB Charges"));
            AccountingSystemRepository.SetConfigSettings(QB, config);
            AccountingSystemRepository.AssignToPosID(QB, "01");

            quickBooks = IntegrationFactory.GetIntegrationController(QB);
            foreach (string item in new[] { "QB Burger", "QB Fries", "QB Charges" })
                quickBooks.InsertItem(item, new[] { "Sales" }, QuickbooksItemClasses.Service);
            return quickBooks;
        }

        static MappingItem Map(string key, string value) => new MappingItem { Key = key, Value = value };

        /// <summary>A closed sale of the given day and number (check number = HNO) with its lines (item code, qty, price, VAT added)
        /// and payments (pay code, amount), as the sale list hands it to the accounting link.</summary>
        static SaleIDAccounting Sale(string hdate, string hno, string customer, (string item, int qty, double price, double vat)[] lines,
                                     (string payType, double amount)[] payments, double surcharge = 0, string saleType = null, string refundOf = null)
        {
            double total = lines.Sum(l => l.qty * l.price + l.vat) + surcharge;
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CHECK_LINK, CUSTOMER_CODE, SERVER_EMPCODE, REG_EMPCODE, TAMT, SURCHARGE, SALETYPE, REFUND_LINK, CAN_INSERT_INTEGRATION, REG_DATE) " +
                          $"VALUES ('{hdate}', '{hno}', '{hdate}0{hno}', '{customer}', '9001', '9001', {total}, {surcharge}, {(saleType == null ? "NULL" : $"'{saleType}'")}, " +
                          $"{(refundOf == null ? "NULL" : $"'{refundOf}'")}, 1, '{hdate} 12:00')");
            for (int i = 0; i < lines.Length; i++)
                Database.Exec("INSERT INTO SALE_D (HDATE, HNO, SNO, ITEM_CODE, ITEM_SUBMENU, QTY, SPRICE, TAXTYPE1, TAX1, REFUND_LINK, REFUND_SNO) " +
                              $"VALUES ('{hdate}', '{hno}', {i + 1}, '{lines[i].item}', '{lines[i].item}', {lines[i].qty}, {lines[i].price}, '{(lines[i].vat == 0 ? 0 : 1)}', {lines[i].vat}, " +
                              $"{(refundOf == null ? "NULL, NULL" : $"'{refundOf}', 2")})");
            for (int i = 0; i < payments.Length; i++)
                Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT, REG_DATE) " +
                              $"VALUES ('{hdate}', '{hno}', {i + 1}, '{payments[i].payType}', {payments[i].amount}, '{hdate} 12:{30 + i}')");
            DateTime day = hdate.FromHdateOrCheckLinkToDate();
            return SalesRepository.GetCheckLinkBetween(day, day, saleType == null ? SaleStatusEnum.Normal : SaleStatusEnum.Total)
                .Single(s => s.Hno == hno).ToAccountingSaleID(QuickBooks());
        }

        static DataTable Rows(string sql)
        {
            var dt = new DataTable();
            clsDBProcess.DBSelect(sql, dt, true, true);
            return dt;
        }

        [Fact]
        public void SaleBecomesAPaidInvoiceAndIsLogged()
        {
            BaseController qb = QuickBooks();
            SaleIDAccounting sale = Sale("20270210", "0012", "00000901", new[] { ("090001", 2, 6.5, 0.0), ("090002", 1, 3.0, 0.3) },
                                         new[] { ("PY100", 17.3) }, surcharge: 1);

            Assert.Equal(17.3, qb.InsertInvoice(sale, true));

            var invoice = (IInvoiceRet)qb.GetInvoice(sale, InvoiceFetchParameters.Heavy);
            Assert.Equal(0.0, invoice.BalanceRemaining.GetValue());
            Assert.Equal("021000012", invoice.RefNumber.GetValue());
            Assert.Equal("00000901", invoice.CustomerRef.FullName.GetValue());
            SaleIDAccounting listed = qb.GetAllInvoicesRef(new DateTime(2027, 2, 10), new DateTime(2027, 2, 10)).Single();
            Assert.Equal("00012", listed.InvoiceRef);
            Assert.Equal("2027021000012", listed.ToLocalCheckLink());
            Assert.Single(qb.GetPaymentIDs(sale));
            Assert.Equal("00000901", qb.GetPaymentIDs(new DateTime(2027, 2, 1), new DateTime(2027, 2, 28)).Single().CustomerCode);

            DataRow log = Rows("SELECT * FROM ACT_SYS_INTEGRATION_LOG_INVOICE I JOIN ACT_SYS_INTEGRATION_LOG_H H ON H.LogID = I.LogID").Rows.Cast<DataRow>().Single();
            Assert.Equal("202702100012", log["SaleLink"].ToString());
            Assert.Equal("021000012", log["AccountingCheckNumber"].ToString());
            Assert.Equal(17.3, Convert.ToDouble(log["TotalAmountPOPs"]));
            Assert.Equal(17.3, Convert.ToDouble(log["TotalAmountAccounting"]));
            Assert.Equal((int)AccountSystemLogStatusEnum.Done, Convert.ToInt32(log["Status"]));
            Assert.Equal("202702100012", AccountingSystemLogRepository.GetSaleLinkOfDoneInvoices(DateTime.Today, DateTime.Today).Rows[0]["SaleLink"].ToString());
            Assert.Equal("1001", AccountingSystemLogRepository.GetAuditEmployees().Rows[0]["EmpCode"].ToString());
        }
    }
}
