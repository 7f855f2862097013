/*
 * Exercises the QuickBooks accounting link end to end against the shop database and a company file
 * in a temporary folder. Before each test the constructor seeds POS items, customers, an employee
 * and BAS_D rows. After each test, Dispose deletes those rows, the test sales and every
 * integration log row, so assertions that take a single log row hold. QuickBooks() configures the
 * repository and builds one controller per process, and all tests share it; a test that changes
 * its mappings, sync type, POS id, connection mode or event handlers puts them back. Sale() writes
 * a sale's header, lines, discount and payments and returns the sale as the accounting link lists
 * it. Each test then drives one controller operation and checks the company, the payments and the
 * logs.
 */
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
using Newtonsoft.Json.Linq;
using POPsAPI.CSharp;
using POPsAPI.Pipe.AccountingSystem;
using POPsAPI.Pipe.AccountingSystem.Controllers;
using POPsAPI.Pipe.AccountingSystem.Controllers.Handler;
using POPsAPI.Repositories;
using POPsAPI.Senders;
using QBFC13Lib;
using Xunit;
using ZENMETOR.Util;
using static Models.IntegrationAccSystem.SettingsModels.BaseConfigSettings;

namespace POPsAPI.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one at a time. These tests need that because they
    /// share database rows, the log tables, the company file and the static controller.
    /// </summary>
    [Collection("db")]
    public class AccountingTests : IDisposable
    {
        const AccountingSystemEnum QB = AccountingSystemEnum.Quickbook;
        /// <summary>The QuickBooks company file of this run; the controller is made once per process (IntegrationFactory keeps it).</summary>
        static readonly string CompanyFile = Path.Combine(Path.GetTempPath(), "popsapi-qb-" + Guid.NewGuid().ToString("N"), "shop.qbw");
        /// <summary>
        /// This stays null until QuickBooks() first runs. Being static, it survives xUnit making a
        /// new class instance for each test, so the company items are added once per process; a
        /// second insert of an existing name would throw ItemNotValidException.
        /// </summary>
        static BaseController quickBooks;

        /// <summary>
        /// xUnit runs this before each test. Each Set call gets a filter on the rows a test owns
        /// and the insert that recreates them, and Dispose deletes by the same filters. Items
        /// 090001 to 090005 are the POS items behind the company items of the same names, and
        /// InsertItem rejects a name that has no POS item.
        /// </summary>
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
            // The sales written by Sale() and the house-account row share this HDATE prefix, so
            // one pattern clears their headers, lines, payments, discounts and customer payments.
            foreach (string table in new[] { "SALE_H", "SALE_D", "SALE_AC", "SALE_DC", "CUSTOMER_AC" })
                Database.Exec($"DELETE FROM {table} WHERE HDATE LIKE '202702%'");
            Database.Exec("DELETE FROM ITEM WHERE ITEM_CODE LIKE '0900%'");
            Database.Exec("DELETE FROM CUSTOMER WHERE CUSTOMER_CODE LIKE '000009%'");
            Database.Exec("DELETE FROM EMPLOYEE WHERE EMPLOYEE_CODE = '9001'");
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('101', '102', '103', '109')");
            // The log tables are emptied without a filter because tests read them whole. One test
            // takes the single joined invoice log, another expects exactly two failed headers, and
            // another counts the failed headers.
            foreach (string log in new[] { "LOG_H", "LOG_INVOICE", "LOG_HA", "LOGMSG" })
                Database.Exec($"DELETE FROM ACT_SYS_INTEGRATION_{log}");
        }

        /// <summary>QuickBooks set up as the shop does once: company file, mapping of pay codes and charges, this POS;
        /// then the POS items the invoices use are added to the company.</summary>
        static BaseController QuickBooks()
        {
            // Later calls return the cached controller, so the settings below are applied only
            // once per process.
            if (quickBooks != null)
                return quickBooks;
            // A new folder name per process keeps separate runs from sharing one company file.
            AccountingSystemRepository.SetConnectionSettings(QB, new LocalConnectionSettings { DataPath = CompanyFile });
            var config = new BaseConfigSettings();
            // Only PY100 and PY101 are mapped. The test paying with PY105 expects a
            // PaymentException. The test paying with PY104 expects the invoice to stay open until
            // the customer's payment arrives.
            config.MappingConfig.PaymentsMethod.AddRange(new[] { Map("PY100", "Cash"), Map("PY101", "Visa") });
            // Every charge name is booked to the one QB Charges item. The unmapped-charge test
            // shows that a missing key fails an invoice even when the sale has no such charge, so
            // this list must stay complete.
            foreach (string charge in new[] { "TAX 1", "TAX 2", "TAX 3", "Discount", "Surcharge", "Gratuity", "Delivery Charge", "Table Charge", "Surcharge Tax", "Delivery Charge Tax" })
                config.MappingConfig.ChargesMap.Add(Map(charge, "QB Charges"));
            // These settings are stored before the controller is fetched, because the sender test
            // expects the controller to carry POS id 01 and this company file.
            AccountingSystemRepository.SetConfigSettings(QB, config);
            AccountingSystemRepository.AssignToPosID(QB, "01");

            quickBooks = IntegrationFactory.GetIntegrationController(QB);
            // Invoices use items 090001 and 090002, and every charge maps to QB Charges, so these
            // three are enough here. The setup-data test adds QB Water and QB Crate.
            foreach (string item in new[] { "QB Burger", "QB Fries", "QB Charges" })
                quickBooks.InsertItem(item, new[] { "Sales" }, QuickbooksItemClasses.Service);
            return quickBooks;
        }

        static MappingItem Map(string key, string value) => new MappingItem { Key = key, Value = value };

        /// <summary>A closed sale of the given day and number (check number = HNO) with its lines (item code, qty, price, VAT added), charges
        /// and payments (pay code, amount), as the list of normal sales hands it to the accounting link (a refund sale is not in it).</summary>
        static SaleIDAccounting Sale(string hdate, string hno, string customer, (string item, int qty, double price, double vat)[] lines,
                                     (string payType, double amount)[] payments, double surcharge = 0, double discount = 0,
                                     string saleType = null, string refundOf = null)
        {
            // TAMT is derived from the lines rather than passed in. For two items at 6.5, one at
            // 3.0 with 0.3 VAT, a surcharge of 1 and a discount of 1, it is 13 + 3.3 + 1 − 1 =
            // 16.3, the amount the first test pays and expects back.
            double total = lines.Sum(l => l.qty * l.price + l.vat) + surcharge - discount;
            if (discount != 0)
                Database.Exec($"INSERT INTO SALE_DC (HDATE, HNO, SNO, SALE_DID, BAS_DC, DC_AMT) VALUES ('{hdate}', '{hno}', 1, '0', 'DC000', {discount})");
            // CHECK_LINK is the day, a '0' and the HNO, so HNO 0012 gives a link ending in 00012,
            // the InvoiceRef the first test expects. A refund gets SALETYPE R, and its REFUND_LINK
            // is the original's day followed by its HNO.
            Database.Exec("INSERT INTO SALE_H (HDATE, HNO, CHECK_LINK, CUSTOMER_CODE, SERVER_EMPCODE, REG_EMPCODE, TAMT, SURCHARGE, SALETYPE, REFUND_LINK, CAN_INSERT_INTEGRATION, REG_DATE) " +
                          $"VALUES ('{hdate}', '{hno}', '{hdate}0{hno}', '{customer}', '9001', '9001', {total}, {surcharge}, {(saleType == null ? "NULL" : $"'{saleType}'")}, " +
                          $"{(refundOf == null ? "NULL" : $"'{refundOf}'")}, 1, '{hdate} 12:00')");
            // Lines are numbered from SNO 1 in the order given, and TAXTYPE1 is '1' only when a
            // line has VAT. On a refund, every line's REFUND_SNO is 2, which is the fries line of
            // the original in both refund tests. The partial-refund test rewrites the one line
            // that must point elsewhere.
            for (int i = 0; i < lines.Length; i++)
                Database.Exec("INSERT INTO SALE_D (HDATE, HNO, SNO, ITEM_CODE, ITEM_SUBMENU, QTY, SPRICE, TAXTYPE1, TAX1, REFUND_LINK, REFUND_SNO) " +
                              $"VALUES ('{hdate}', '{hno}', {i + 1}, '{lines[i].item}', '{lines[i].item}', {lines[i].qty}, {lines[i].price}, '{(lines[i].vat == 0 ? 0 : 1)}', {lines[i].vat}, " +
                              $"{(refundOf == null ? "NULL, NULL" : $"'{refundOf}', 2")})");
            // Payments get SNO from 1 and REG_DATE minutes counting up from 12:30, so the last
            // payment has the latest time, the value Invoice.LastUpdate is described as taking.
            for (int i = 0; i < payments.Length; i++)
                Database.Exec("INSERT INTO SALE_AC (HDATE, HNO, SNO, PAY_TYPE, APPAMT, REG_DATE) " +
                              $"VALUES ('{hdate}', '{hno}', {i + 1}, '{payments[i].payType}', {payments[i].amount}, '{hdate} 12:{30 + i}')");
            DateTime day = hdate.FromHdateOrCheckLinkToDate();
            // The sale is looked up among the day's normal sales by HNO. A refund sale is not in
            // that list, so the method returns null for it, and the refund tests discard that
            // value.
            SaleID listed = SalesRepository.GetCheckLinkBetween(day, day, SaleStatusEnum.Normal).SingleOrDefault(s => s.Hno == hno);
            // Calling QuickBooks() here also builds the controller if no test has done so yet.
            return listed?.ToAccountingSaleID(QuickBooks());
        }

        /// <summary>
        /// Reads a whole query result into a DataTable so that tests can walk the log rows.
        /// </summary>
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
                                         new[] { ("PY100", 16.3) }, surcharge: 1, discount: 1);

            // Passing true also sends the payments, so 16.3 paid against 16.3 leaves no balance.
            // The resend test passes false and finds no payment and the full 6.5 still open.
            Assert.Equal(16.3, qb.InsertInvoice(sale, true));

            var invoice = (IInvoiceRet)qb.GetInvoice(sale, InvoiceFetchParameters.Heavy);
            Assert.Equal(0.0, invoice.BalanceRemaining.GetValue());
            Assert.Equal("021000012", invoice.RefNumber.GetValue());
            Assert.Equal("00000901", invoice.CustomerRef.FullName.GetValue());
            // No other test uses this sale day, so Single holds even though the company file lasts
            // for the whole process.
            SaleIDAccounting listed = qb.GetAllInvoicesRef(new DateTime(2027, 2, 10), new DateTime(2027, 2, 10)).Single();
            Assert.Equal("00012", listed.InvoiceRef);
            Assert.Equal("2027021000012", listed.ToLocalCheckLink());
            Assert.Single(qb.GetPaymentIDs(sale));
            Assert.Equal("00000901", qb.GetPaymentIDs(new DateTime(2027, 2, 1), new DateTime(2027, 2, 28)).Single().CustomerCode);

            // Single works because Dispose empties the log tables after every test.
            DataRow log = Rows("SELECT * FROM ACT_SYS_INTEGRATION_LOG_INVOICE I JOIN ACT_SYS_INTEGRATION_LOG_H H ON H.LogID = I.LogID").Rows.Cast<DataRow>().Single();
            Assert.Equal("202702100012", log["SaleLink"].ToString());
            Assert.Equal("021000012", log["AccountingCheckNumber"].ToString());
            Assert.Equal(16.3, Convert.ToDouble(log["TotalAmountPOPs"]));
            Assert.Equal(16.3, Convert.ToDouble(log["TotalAmountAccounting"]));
            Assert.Equal((int)AccountSystemLogStatusEnum.Done, Convert.ToInt32(log["Status"]));
            Assert.Equal("202702100012", AccountingSystemLogRepository.GetSaleLinkOfDoneInvoices(DateTime.Today, DateTime.Today).Rows[0]["SaleLink"].ToString());
            Assert.Equal("1001", AccountingSystemLogRepository.GetAuditEmployees().Rows[0]["EmpCode"].ToString());
            Assert.Contains(Rows("SELECT LogMsg FROM ACT_SYS_INTEGRATION_LOGMSG").Rows.Cast<DataRow>(), r => r[0].ToString() == "Invoice #2027021000012 has been inserted");
            // The company file is read as JSON text, so line descriptions are checked by searching
            // for their serialized form.
            string company = File.ReadAllText(CompanyFile);
            Assert.Contains("\"Desc\": \"Item VAT\"", company);
            Assert.Contains("\"Desc\": \"POPs Discount\"", company);
        }

        [Fact]
        public void WalkInSaleClosedAtThePosIsSentWithItsLineTax()
        {
            using (new SalesTests())
            {
                // SalesTests opens a check for 19.35, and a tax of 1.35 is then written on its
                // order line. The invoice total is compared with the check total to two decimals.
                SCHKINFO check = SalesTests.Open("61011", 19.35);
                Database.Exec($"UPDATE ORDER_D SET TAX1 = 1.35 WHERE SALEDATE = '{SalesTests.Day}' AND CHECK_NO = '61011'");
                Assert.True(SalesTests.Close(false, false, check).Item1);
                // The closed check is found among today's normal sales by its check link, which is
                // the SalesTests day followed by the check number.
                SaleID sale = Assert.Single(SalesRepository.GetCheckLinkBetween(DateTime.Today, DateTime.Today, SaleStatusEnum.Normal), s => s.CheckLink == SalesTests.Day + "61011");

                BaseController qb = QuickBooks();
                qb.InsertItem("Noodles", new[] { "Sales" }, QuickbooksItemClasses.Service);
                Assert.Equal(19.35, (double)qb.InsertInvoice(sale.ToAccountingSaleID(qb), true), 2);
            }
        }

        [Fact]
        public void ExecutionChangedTellsSubscribersOfAnInsertedInvoice()
        {
            BaseController qb = QuickBooks();
            SaleIDAccounting sale = Sale("20270216", "0071", "00000901", new[] { ("090001", 1, 6.5, 0.0) }, new[] { ("PY100", 6.5) });
            var heard = new List<string>();
            EventHandler<ExecutionArgs> listener = (sender, e) => heard.Add(e.Message);
            // The listener is removed in finally because the controller outlives this test, and a
            // leftover handler would keep collecting messages from later tests.
            qb.ExecutionChanged += listener;
            try
            {
                qb.InsertInvoice(sale, true);
            }
            finally
            {
                qb.ExecutionChanged -= listener;
            }

            // The message names the invoice by the sale's check link.
            Assert.Contains("Invoice #2027021600071 has been inserted", heard);
        }

        [Fact]
        public void RepositoryKeepsSettingsPosAndSyncTimeOfASystem()
        {
            // The overload without a system leaves QuickBooks unconfigured, with no path, no
            // payment mappings and no sync time.
            AccountingSystemRepository.ResetDefault();
            Assert.False(AccountingSystemRepository.IsConfigured(QB));
            Assert.Null(AccountingSystemRepository.GetConnectionSettings<LocalConnectionSettings>(QB).DataPath);
            Assert.Empty(AccountingSystemRepository.GetConfigSettings(QB).MappingConfig.PaymentsMethod);
            Assert.Null(AccountingSystemRepository.GetLastSync(QB));

            AccountingSystemRepository.SetConnectionSettings(QB, new LocalConnectionSettings { DataPath = @"C:\QB\Corner Cafe.qbw" });
            var config = new BaseConfigSettings();
            config.SyncConfig.SyncType = SyncConfiguration.SyncTypeEnum.PartialSync;
            config.MappingConfig.PaymentsMethod.Add(Map("PY101", "Visa"));
            AccountingSystemRepository.SetConfigSettings(QB, config);
            AccountingSystemRepository.AssignToPosID(QB, "02");
            // SetLastSync takes no time argument, so the check below allows a minute on either
            // side of now.
            AccountingSystemRepository.SetLastSync(QB);

            Assert.True(AccountingSystemRepository.IsConfigured(QB));
            Assert.Equal(@"C:\QB\Corner Cafe.qbw", AccountingSystemRepository.GetConnectionSettings<LocalConnectionSettings>(QB).DataPath);
            BaseConfigSettings read = AccountingSystemRepository.GetConfigSettings(QB);
            Assert.Equal(SyncConfiguration.SyncTypeEnum.PartialSync, read.SyncConfig.SyncType);
            Assert.Equal("Visa", read.MappingConfig.PaymentsMethod.Single(m => m.Key == "PY101").Value);
            Assert.Equal("02", AccountingSystemRepository.GetPosID(QB));
            Assert.InRange(AccountingSystemRepository.GetLastSync(QB).Value, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // The systems table lists QuickBooks Desktop under SYSTEM_CODE 1.
            Assert.Equal("QuickBooks Desktop", AccountingSystemRepository.GetSystemsName().Select("SYSTEM_CODE = 1").Single()["NAME"]);
            Assert.Contains(AccountingSystemRepository.LoadAccountingSysIntegration().Rows.Cast<DataRow>(), r => r["SYSTEM_CODE"].ToString() == "1");

            // The resets are tiered. ResetConfiguration clears the POS id and configuration but
            // keeps the path and the sync time. ResetConnection then clears the path, and only
            // ResetDefault for the system clears the last sync.
            AccountingSystemRepository.ResetConfiguration(QB);
            Assert.False(AccountingSystemRepository.IsConfigured(QB));
            Assert.Equal("", AccountingSystemRepository.GetPosID(QB));
            Assert.NotNull(AccountingSystemRepository.GetConnectionSettings<LocalConnectionSettings>(QB).DataPath);
            AccountingSystemRepository.ResetConnection(QB);
            Assert.Null(AccountingSystemRepository.GetConnectionSettings<LocalConnectionSettings>(QB).DataPath);
            Assert.NotNull(AccountingSystemRepository.GetLastSync(QB));
            AccountingSystemRepository.ResetDefault(QB);
            Assert.Null(AccountingSystemRepository.GetLastSync(QB));
        }

        [Fact]
        public void SenderRunsWorkOnTheSystemsOfThisPosWhenTheyAreSetToSyncAtOnce()
        {
            BaseController qb = QuickBooks();
            Assert.Same(qb, IntegrationFactory.GetIntegrationController(QB));
            Assert.Equal("01", qb.RunOnPOSID);
            Assert.Equal(CompanyFile, ((BaseController<LocalConnectionSettings>)qb).ConnectionSettings.DataPath);
            // The sender's loaded controllers are the same single instance the factory hands out.
            Assert.Equal(new[] { qb }, AccountingIntegrationSender.Instance.LoadedControllers);

            var ran = new List<BaseController>();
            // The controller runs while its sync type is Immediately, the value the test restores
            // later.
            AccountingIntegrationSender.Instance.TryPerformInAllAccountingSystems(c => ran.Add(c));
            Assert.Equal(new[] { qb }, ran);

            // Under FullSync the default call skips the controller, while passing false runs it
            // anyway, taking the count from 1 to 2.
            qb.ConfigurationSettings.SyncConfig.SyncType = SyncConfiguration.SyncTypeEnum.FullSync;
            AccountingIntegrationSender.Instance.TryPerformInAllAccountingSystems(c => ran.Add(c));
            Assert.Single(ran);
            AccountingIntegrationSender.Instance.TryPerformInAllAccountingSystems(c => ran.Add(c), false);
            Assert.Equal(2, ran.Count);
            qb.ConfigurationSettings.SyncConfig.SyncType = SyncConfiguration.SyncTypeEnum.Immediately;

            // A controller set to another POS is skipped even when false is passed, so the count
            // stays at 2. The POS id is put back because the controller is shared.
            qb.RunOnPOSID = "02";
            AccountingIntegrationSender.Instance.TryPerformInAllAccountingSystems(c => ran.Add(c), false);
            qb.RunOnPOSID = "01";
            Assert.Equal(2, ran.Count);
        }

        [Fact]
        public void SetupDataListsTheCompanyAndPosItemsAreAddedToIt()
        {
            BaseController qb = QuickBooks();
            qb.TestConnection();

            // Setup data comes back by position: payment methods, a list that is empty here,
            // accounts, items and the item-class enum type.
            List<object> setup = qb.GetSetupData();
            Assert.Contains("Visa", (string[])setup[0]);
            Assert.Empty((string[])setup[1]);
            Assert.Contains("Sales", (string[])setup[2]);
            Assert.Contains("QB Burger", (string[])setup[3]);
            Assert.Equal(typeof(QuickbooksItemClasses), setup[4]);

            qb.InsertItem("QB Water", new[] { "Sales" }, QuickbooksItemClasses.NonInventory);
            // The inventory item is given three accounts, while the service and non-inventory
            // items get only Sales.
            qb.InsertItem("QB Crate", new[] { "Sales", "Inventory Asset", "Cost of Goods Sold" }, QuickbooksItemClasses.Inventory);
            Assert.Contains("QB Water", qb.GetItems());
            Assert.Contains("QB Crate", qb.GetItems());
            Assert.NotNull(qb.GetNonTaxCode());
        }

        [Fact]
        public void ItemsNeedAPosItemAndANewNameAndCallsAnOpenSession()
        {
            BaseController qb = QuickBooks();
            // A name already in the company throws ItemNotValidException. A name with no POS item
            // throws a plain Exception that names it.
            Assert.Throws<ItemNotValidException>(() => qb.InsertItem("QB Burger", new[] { "Sales" }, QuickbooksItemClasses.Service));
            Assert.Equal("Error while processing item: No Such Dish",
                         Assert.Throws<Exception>(() => qb.InsertItem("No Such Dish", new[] { "Sales" }, QuickbooksItemClasses.Service)).Message);

            // With manual connection, calls use the session opened by Connect, and after
            // Disconnect they throw InvalidOperationException. The flag is reset because the
            // controller is shared.
            qb.UseManualOpenCloseConnection = true;
            qb.Connect();
            Assert.Contains("QB Fries", qb.GetItems());
            qb.Disconnect();
            Assert.Throws<InvalidOperationException>(() => qb.GetItems());
            qb.UseManualOpenCloseConnection = false;
        }

        [Fact]
        public void CustomersAreAddedOnceByTheirCode()
        {
            BaseController qb = QuickBooks();
            var customer = new Customer { CustomerCode = "00000903", LastName = "Sato", Phone = "555-0903" };

            // The customer is matched by code. GetOrInsertCustomer returns the existing ListID, a
            // second InsertCustomer throws, an unknown code reads as null, and a new code gets a
            // new id. Dispose does not touch the company file, so these codes can be inserted only
            // once per process.
            string id = qb.InsertCustomer(customer);

            Assert.Equal(id, qb.GetOrInsertCustomer(customer));
            Assert.Equal(id, ((ICustomerRet)qb.GetCustomer("00000903")).ListID.GetValue());
            Assert.StartsWith("Error while adding customer", Assert.Throws<InvalidOperationException>(() => qb.InsertCustomer(customer)).Message);
            Assert.Null(qb.GetCustomer("09999999"));
            Assert.NotEqual(id, qb.GetOrInsertCustomer(new Customer { CustomerCode = "00000904" }));
        }

        [Fact]
        public void AnInvoiceSentAgainReplacesTheFirst()
        {
            BaseController qb = QuickBooks();
            SaleIDAccounting sale = Sale("20270211", "0021", "00000901", new[] { ("090001", 1, 6.5, 0.0) }, new[] { ("PY100", 6.5) });
            // The invoice is sent once without payments. The second send replaces it rather than
            // adding another, leaving one invoice for the day with 6.5 still open.
            qb.InsertInvoice(sale, false);

            Assert.Equal(6.5, qb.InsertInvoice(sale, false));

            Assert.Single(qb.GetAllInvoicesRef(new DateTime(2027, 2, 11), new DateTime(2027, 2, 11)));
            Assert.Empty(qb.GetPaymentIDs(sale));
            Assert.Equal(6.5, ((IInvoiceRet)qb.GetInvoice(sale, InvoiceFetchParameters.Light)).BalanceRemaining.GetValue());
        }

        [Fact]
        public void AnUnmappedChargeOrPaymentFailsTheInvoice()
        {
            BaseController qb = QuickBooks();
            // PY105 is not among the mapped pay codes.
            SaleIDAccounting sale = Sale("20270211", "0022", "00000901", new[] { ("090002", 1, 3.0, 0.0) }, new[] { ("PY105", 3.0) });
            List<MappingItem> charges = qb.ConfigurationSettings.MappingConfig.ChargesMap;
            // Gratuity is removed from the shared mapping list and put back in finally, so later
            // tests keep a full charge map even if the assertion fails.
            MappingItem gratuity = charges.Single(m => m.Key == "Gratuity");
            charges.Remove(gratuity);
            try
            {
                Assert.Equal("[Gratuity] is not configure", Assert.Throws<Exception>(() => qb.InsertInvoice(sale, true)).Message);
            }
            finally
            {
                charges.Add(gratuity);
            }
            // The charge check fails before anything is written, so no invoice exists. The payment
            // failure comes after the invoice is written, so the second attempt leaves an invoice
            // behind.
            Assert.Null(qb.GetInvoice(sale, InvoiceFetchParameters.Light));

            Assert.Contains("Payment method is not mapped", Assert.Throws<PaymentException>(() => qb.InsertInvoice(sale, true)).Message);
            Assert.NotNull(qb.GetInvoice(sale, InvoiceFetchParameters.Light));
            // Both attempts are logged as failed headers, and because Dispose empties the logs
            // these are the only two.
            Assert.Equal(new[] { (int)AccountSystemLogStatusEnum.Failed, (int)AccountSystemLogStatusEnum.Failed },
                         Rows("SELECT Status FROM ACT_SYS_INTEGRATION_LOG_H").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
        }

        [Fact]
        public void HouseAccountPaymentPaysTheCustomersOpenInvoice()
        {
            BaseController qb = QuickBooks();
            SaleIDAccounting sale = Sale("20270215", "0031", "00000902", new[] { ("090001", 2, 5.0, 0.0) }, new[] { ("PY104", 10.0) });
            // The PY104 payment is not mapped, yet the invoice is written and its 10.0 stays fully
            // open.
            Assert.Equal(10.0, qb.InsertInvoice(sale, true));
            Assert.Equal(10.0, ((IInvoiceRet)qb.GetInvoice(sale, InvoiceFetchParameters.Light)).BalanceRemaining.GetValue());
            // The customer later pays 10 by Visa on account, and the payment range for that day
            // lists this row.
            Database.Exec("INSERT INTO CUSTOMER_AC (HDATE, HNO, SNO, CUSTOMER_CODE, PAY_TYPE, APPAMT, REG_DATE) VALUES ('20270220', '0001', 1, '00000902', 'PY101', 10, '2027-02-20 09:00')");
            HAPaymentID payment = HouseAccountRepository.GetPaymentRange(new DateTime(2027, 2, 20), new DateTime(2027, 2, 20)).Single();

            // The payment clears both the customer's balance and the open invoice. The logged
            // local payment id joins the row's HDATE, HNO and SNO.
            qb.InsertHouseAccountsPayments(payment);

            Assert.Equal(0.0, ((ICustomerRet)qb.GetCustomer("00000902")).TotalBalance.GetValue());
            Assert.Equal(0.0, ((IInvoiceRet)qb.GetInvoice(sale, InvoiceFetchParameters.Light)).BalanceRemaining.GetValue());
            DataRow log = AccountingSystemLogRepository.GetPaymentIDOfDonePayments(new DateTime(2027, 2, 20), new DateTime(2027, 2, 20)).Rows.Cast<DataRow>().Single();
            Assert.Equal("2027022000011", log["LocalPaymentID"].ToString());
            Assert.Equal("022000011", clsDBProcess.DBSelect("SELECT RefNumber FROM ACT_SYS_INTEGRATION_LOG_HA"));

            // Sending the same payment again fails, and exactly one failed header is logged.
            Assert.Equal("House Account payment to customer (Levi) has been failed", Assert.Throws<Exception>(() => qb.InsertHouseAccountsPayments(payment)).Message);
            Assert.Equal("1", clsDBProcess.DBSelect($"SELECT COUNT(*) FROM ACT_SYS_INTEGRATION_LOG_H WHERE Status = {(int)AccountSystemLogStatusEnum.Failed}"));
        }

        [Fact]
        public void VoidedSaleZeroesTheInvoiceAndDropsItsPayments()
        {
            BaseController qb = QuickBooks();
            // The sale totals 9.5 and is split into 5.0 cash and 4.5 by Visa.
            SaleIDAccounting sale = Sale("20270212", "0041", "00000901", new[] { ("090001", 1, 6.5, 0.0), ("090002", 1, 3.0, 0.0) }, new[] { ("PY100", 5.0), ("PY101", 4.5) });
            qb.InsertInvoice(sale, true);

            // Voiding writes Void Item lines, removes both payments and leaves no balance.
            qb.VoidInvoice(sale);

            Assert.Contains("\"Desc\": \"Void Item\"", File.ReadAllText(CompanyFile));
            Assert.Empty(qb.GetPaymentIDs(sale));
            Assert.Equal(0.0, ((IInvoiceRet)qb.GetInvoice(sale, InvoiceFetchParameters.Light)).BalanceRemaining.GetValue());
            // DBSelect returns a single value here, so the check expects exactly one log header
            // that is not an insert: the void, marked done.
            Assert.Equal($"{(int)AccountSystemLogOperationEnum.Void}|{(int)AccountSystemLogStatusEnum.Done}",
                         clsDBProcess.DBSelect($"SELECT CAST(Operation AS varchar) + '|' + CAST(Status AS varchar) FROM ACT_SYS_INTEGRATION_LOG_H WHERE Operation <> {(int)AccountSystemLogOperationEnum.Insert}"));
        }

        [Fact]
        public void RefundKeepsTheRefundedItemOnTheInvoice()
        {
            BaseController qb = QuickBooks();
            SaleIDAccounting sale = Sale("20270213", "0051", "00000901", new[] { ("090001", 2, 6.5, 0.0), ("090002", 1, 3.0, 0.0) }, new[] { ("PY100", 16.0) });
            qb.InsertInvoice(sale, true);
            // The refund sale gives back the 3.0 fries line with a payment of −3.0. Its line
            // points at SNO 2, the fries line of the original.
            Sale("20270213", "0052", "00000901", new[] { ("090002", 1, -3.0, 0.0) }, new[] { ("PY100", -3.0) }, saleType: "R", refundOf: "202702130051");

            // RefundInvoice is given the original sale, since Sale() returns nothing for the
            // refund sale.
            qb.RefundInvoice(sale);

            Assert.Contains("\"Desc\": \"Refund: Item\"", File.ReadAllText(CompanyFile));
            Assert.Equal($"{(int)AccountSystemLogOperationEnum.Refund}|{(int)AccountSystemLogStatusEnum.Done}",
                         clsDBProcess.DBSelect($"SELECT CAST(Operation AS varchar) + '|' + CAST(Status AS varchar) FROM ACT_SYS_INTEGRATION_LOG_H WHERE Operation <> {(int)AccountSystemLogOperationEnum.Insert}"));
            // The original payment stays in place, and the invoice ends with no balance.
            Assert.Single(qb.GetPaymentIDs(sale));
            Assert.Equal(0.0, ((IInvoiceRet)qb.GetInvoice(sale, InvoiceFetchParameters.Light)).BalanceRemaining.GetValue());
        }

        [Fact]
        public void PartialRefundOfTwoTaxedItemsTakesOffTheirOwnTax()
        {
            BaseController qb = QuickBooks();
            // The original lines come to 2×6.5+1.3 = 14.3, 3.0+0.3 = 3.3 and 6.5+0.65 = 7.15, paid
            // as 24.75 in total.
            SaleIDAccounting sale = Sale("20270213", "0053", "00000901", new[] { ("090001", 2, 6.5, 1.3), ("090002", 1, 3.0, 0.3), ("090001", 1, 6.5, 0.65) }, new[] { ("PY100", 24.75) });
            qb.InsertInvoice(sale, true);
            // The refund gives back the fries line and the single burger line, 3.3 + 7.15 = 10.45.
            Sale("20270213", "0054", "00000901", new[] { ("090002", 1, -3.0, -0.3), ("090001", 1, -6.5, -0.65) }, new[] { ("PY100", -7.45) }, saleType: "R", refundOf: "202702130053");
            // Sale() points every refund line at SNO 2. The burger refund must point at the
            // original's third line, because otherwise its REFUND_SNO would name the fries line.
            Database.Exec("UPDATE SALE_D SET REFUND_SNO = 3 WHERE HDATE = '20270213' AND HNO = '0054' AND SNO = 2");

            qb.RefundInvoice(sale);

            JToken invoice = JObject.Parse(File.ReadAllText(CompanyFile))["Invoices"].Single(o => (string)o["RefNumber"] == sale.InvoiceRef);
            // The lines left on the invoice sum to 24.75 − 10.45 = 14.3, which is the first burger
            // line with its own 1.3 tax.
            Assert.Equal(14.3, Math.Round(invoice["Lines"].Sum(o => (double)o["Amount"]), 2));
        }

        [Fact]
        public void ChangedPaymentMethodIsSentAgain()
        {
            BaseController qb = QuickBooks();
            SaleIDAccounting sale = Sale("20270214", "0061", "00000901", new[] { ("090001", 1, 6.5, 0.0) }, new[] { ("PY100", 6.5) });
            qb.InsertInvoice(sale, true);
            string first = qb.GetPaymentIDs(sale).Single().PaymentId;
            // The day's payment is switched to PY101, which maps to Visa.
            Database.Exec("UPDATE SALE_AC SET PAY_TYPE = 'PY101' WHERE HDATE = '20270214'");

            // The payment is replaced, so its id changes and the company shows Visa. The balance
            // stays at zero, and one update header is logged as done.
            qb.ChangeInvoicePaymentMethod(sale);

            Assert.NotEqual(first, qb.GetPaymentIDs(sale).Single().PaymentId);
            Assert.Contains("\"PaymentMethod\": \"Visa\"", File.ReadAllText(CompanyFile));
            Assert.Equal(0.0, ((IInvoiceRet)qb.GetInvoice(sale, InvoiceFetchParameters.Light)).BalanceRemaining.GetValue());
            Assert.Equal($"{(int)AccountSystemLogOperationEnum.Update}|{(int)AccountSystemLogStatusEnum.Done}",
                         clsDBProcess.DBSelect($"SELECT CAST(Operation AS varchar) + '|' + CAST(Status AS varchar) FROM ACT_SYS_INTEGRATION_LOG_H WHERE Operation <> {(int)AccountSystemLogOperationEnum.Insert}"));
        }
    }
}
