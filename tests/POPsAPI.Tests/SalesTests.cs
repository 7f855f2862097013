using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Models;
using Models.Enum;
using POPsAPI.Common;
using POPsAPI.Repositories;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    /// <summary>
    /// Open checks of 2026-06-10 at table 1602 (server 6101) are paid and closed into sales of
    /// today's business day; receipts print on the receipt printer (RECEIPT).
    /// </summary>
    [Collection("db")]
    public class SalesTests : IDisposable
    {
        const string Day = "20260610";
        readonly string spool = Path.Combine(Path.GetTempPath(), "sales-" + Guid.NewGuid().ToString("N"));

        public SalesTests()
        {
            PrintXP.Spool.Folder = spool;
            OrderBillTests.Shop();
            Database.Exec(@"DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('110', '120', '124', '130');
                INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED2, FILED3, FILED6, FILED8, FILED16) VALUES ('CF', '110', '0000', NULL, NULL, NULL, NULL),
                    ('CF', '120', 'F1100', '1', '1', NULL, NULL), ('CF', '124', NULL, NULL, '1', NULL, '0'), ('CF', '130', NULL, NULL, NULL, 'PT100', NULL);
                DELETE FROM BAS_D WHERE BASH_CODE IN ('PT', 'CB') AND BASD_CODE = '100';
                INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED1) VALUES ('PT', '100', '10'), ('CB', '100', '01');
                DELETE FROM TAB WHERE TAB_CODE = '1602'; INSERT INTO TAB (TAB_CODE, NAME, STATE) VALUES ('1602', 'T17', 1);
                DELETE FROM EMPLOYEE WHERE EMPLOYEE_CODE = '6101'; INSERT INTO EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME) VALUES ('6101', 'Lea', 'Han');
                DELETE FROM ITEM WHERE ITEM_CODE = '061001'; INSERT INTO ITEM (ITEM_CODE, NAME1, PRICE) VALUES ('061001', 'Noodles', 9)");
            Initializer.Init(new Initializer.ApiConfig("127.0.0.1", Database.User, Database.Password, Database.Name), true, new OrdCommon());
        }

        public void Dispose()
        {
            Database.Exec($@"DELETE FROM ORDER_H WHERE SALEDATE = '{Day}';
                DELETE FROM DEL_SHORT_D WHERE SALE_HDATE + SALE_HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%');
                DELETE FROM SALE_D WHERE HDATE + HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%');
                DELETE FROM SALE_M WHERE HDATE + HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%');
                DELETE FROM SALE_AC WHERE HDATE + HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%');
                DELETE FROM SALE_DEL WHERE HDATE + HNO IN (SELECT HDATE + HNO FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%');
                DELETE FROM SALE_H WHERE CHECK_LINK LIKE '{Day}%';
                DELETE FROM CUSTOMER WHERE CUSTOMER_CODE = '16100001'; DELETE FROM CASHIER_BANK WHERE HDATE = '{Day}';
                DELETE FROM SERVICE_PROVIDER WHERE SPROVIDER_CODE = 'SP61'; DELETE FROM ITEM WHERE ITEM_CODE = '061001';
                DELETE FROM TAB WHERE TAB_CODE = '1602'");
            Database.Init();
            PrintXP.Spool.Folder = null;
            if (Directory.Exists(spool)) Directory.Delete(spool, true);
        }

        /// <summary>An open check: 2 noodles (18.00) with 1.35 tax, optionally paid ahead in cash.</summary>
        static SCHKINFO Open(string checkNo, double paid = 0, string busiType = "D")
        {
            Database.Exec($@"INSERT INTO ORDER_H (TAB_CODE, SALEDATE, CHECK_NO, BUSI_TYPE, SERVER_EMPCODE, AMT, TAX, FIRST_DATE)
                    VALUES ('1602', '{Day}', '{checkNo}', '{busiType}', '6101', 18, 1.35, GETDATE());
                INSERT INTO ORDER_D (TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO, ITEM_CODE, ITEM_SUBMENU, QTY, PRICE)
                    VALUES ('1602', '{Day}', '{checkNo}', 1, 0, '061001', '061001', 2, 9)");
            if (paid > 0)
                Database.Exec($"INSERT INTO ORDER_AC (TAB_CODE, SALEDATE, CHECK_NO, SNO, PAY_TYPE, APPAMT, AMT, APPTYPE) VALUES ('1602', '{Day}', '{checkNo}', 1, 'PY100', {paid}, {paid}, '0')");
            return new SCHKINFO { saledate = Day, check_num = checkNo, tab_code = "1602", regempcode = "6101" };
        }

        static string Value(string sql) => clsDBProcess.DBSelect(sql, true);

        static SaleID SaleOf(string checkNo)
        {
            string[] id = Value($"SELECT HDATE + '|' + HNO FROM SALE_H WHERE CHECK_LINK = '{Day}{checkNo}'").Split('|');
            return id.Length == 2 ? new SaleID(id[0], id[1]) : null;
        }

        static Tuple<bool, List<Bitmap>> Close(string process, bool image, params SCHKINFO[] checks) =>
            SalesRepository.InsertFinalPay(checks.ToList(), "", SettleType.NORMAL, process, false, true, true, new PAYINFO { dpayed = 19.35 }, 0, "", 19.35, image);

        string Receipt(string expected)
        {
            string file = Path.Combine(spool, "RECEIPT.txt");
            for (int i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).Contains(expected)); i++)
                Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void CashPaymentIsRecordedOnTheOpenCheck()
        {
            SCHKINFO check = Open("61001");

            Assert.True(SalesRepository.InsertCashPayment(new PAYINFO { dpayed = 20, dchange = 0.65, dorgbal = 19.35 }, "0", check));
            Assert.True(SalesRepository.InsertCashPayment(new PAYINFO { dpayed = 5, dchange = 1, dorgbal = 4 }, "0", check, true, "02", "CB200"));

            string where = $"SALEDATE = '{Day}' AND CHECK_NO = '61001'";
            Assert.Equal("PY100|19.3500|20.0000|0.6500|FC100|01|CB100", Value($"SELECT PAY_TYPE + '|' + CAST(APPAMT AS varchar) + '|' + CAST(CASH_PAID AS varchar) + '|' + CAST(CASH_CHANGE AS varchar) + '|' + CurrencyCode + '|' + POS_ID + '|' + CASHBOX FROM ORDER_AC WHERE {where} AND SNO = 1"));
            Assert.Equal("5.0000|02|CB200", Value($"SELECT CAST(APPAMT AS varchar) + '|' + POS_ID + '|' + CASHBOX FROM ORDER_AC WHERE {where} AND SNO = 2"));
            Assert.Equal("6101", Value($"SELECT REG_EMPCODE FROM ORDER_H WHERE {where}"));
        }

        [Fact]
        public void FinalPayClosesTheCheckIntoASaleAndPrintsTheReceipt()
        {
            SCHKINFO check = Open("61002", 19.35);

            Assert.True(Close("DINEIN", false, check).Item1);

            SaleID sale = SaleOf("61002");
            Assert.NotNull(sale);
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), sale.Hdate);
            Assert.Equal("19.3500|1602|6101|10000000", Value($"SELECT CAST(TAMT AS varchar) + '|' + TAB_CODE + '|' + REG_EMPCODE + '|' + CUSTOMER_CODE FROM SALE_H WHERE HDATE = '{sale.Hdate}' AND HNO = '{sale.Hno}'"));
            Assert.Equal("061001|2.0000", Value($"SELECT ITEM_CODE + '|' + CAST(QTY AS varchar) FROM SALE_D WHERE HDATE = '{sale.Hdate}' AND HNO = '{sale.Hno}'"));
            Assert.Equal("PY100|19.3500|0", Value($"SELECT PAY_TYPE + '|' + CAST(APPAMT AS varchar) + '|' + CAST(CANCEL_SNO AS varchar) FROM SALE_AC WHERE HDATE = '{sale.Hdate}' AND HNO = '{sale.Hno}'"));
            Assert.Equal("0", Value($"SELECT COUNT(*) FROM ORDER_D WHERE SALEDATE = '{Day}' AND CHECK_NO = '61002'"));
            Assert.Equal("0", Value("SELECT STATE FROM TAB WHERE TAB_CODE = '1602'"));
            string receipt = Receipt("Noodles");
            Assert.Matches(@"2  Noodles +18\.00", receipt);
            Assert.Matches(@"Total : +19\.35", receipt);
        }

        [Fact]
        public void ReceiptImageIsReturnedInsteadOfPrinted()
        {
            var result = Close("DINEIN", true, Open("61003", 19.35));

            Assert.True(result.Item1);
            using (Bitmap receipt = Assert.Single(result.Item2))
                Assert.True(receipt.Height > 200);
            Assert.False(File.Exists(Path.Combine(spool, "RECEIPT.txt")));
        }
    }
}
