using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Models;
using Models.Enum;
using Models.KitchenMemo;
using POPsAPI.Common;
using POPsAPI.Exceptions;
using POPsAPI.Repositories;
using POPsAPI.Repositories.Bundle;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    /// <summary>
    /// Orders placed at table 1601 of POS 01 (server 6001): burgers print in the kitchen on print
    /// point PT601, the bill on BILL. Check numbers come from dbo.F_CHECKNO for today's business day.
    /// </summary>
    [Collection("db")]
    public class OrderTests : IDisposable
    {
        readonly string spool = Path.Combine(Path.GetTempPath(), "orders-" + Guid.NewGuid().ToString("N"));
        readonly List<OrderID> placed = new List<OrderID>();

        public OrderTests()
        {
            PrintXP.Spool.Folder = spool;
            OrderBillTests.Shop();
            Shop();
            Initializer.Init(new Initializer.ApiConfig("127.0.0.1", Database.User, Database.Password, Database.Name), true, new OrdCommon());
        }

        /// <summary>The shop's day start, kitchen printer and messages, the table, server and two items.</summary>
        internal static void Shop()
        {
            Database.Exec(@"DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('110', '118', '111', '122', '153');
                INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED2, FILED3, FILED6) VALUES ('CF', '110', '0000', NULL, NULL), ('CF', '122', NULL, '1', '0');
                DELETE FROM POSUNIT WHERE POS_ID = '01' AND UNITTYPE = 'K06';
                INSERT INTO POSUNIT (POS_ID, UNITTYPE, BAS_PT, PORT, NAME, POSMODEL) VALUES ('01', 'K06', 'PT601', 'GRILL6', 'Grill', 'MD200');
                DELETE FROM BAS_MESSAGE WHERE MSG_ID IN ('5337', '6274');
                INSERT INTO BAS_MESSAGE (MSG_ID, PRINTMSG) VALUES ('5337', 'ALL CANCEL'), ('6274', 'ORDER CHANGED');
                DELETE FROM TAB WHERE TAB_CODE = '1601'; INSERT INTO TAB (TAB_CODE, NAME, STATE) VALUES ('1601', 'T16', 0);
                DELETE FROM EMPLOYEE WHERE EMPLOYEE_CODE = '6001'; INSERT INTO EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME) VALUES ('6001', 'Mia', 'Choi');
                DELETE FROM ITEM_PRINT WHERE ITEM_CODE IN ('060001', '060002'); DELETE FROM ITEM WHERE ITEM_CODE IN ('060001', '060002');
                INSERT INTO ITEM (ITEM_CODE, NAME1, PRICE) VALUES ('060001', 'Burger', 8), ('060002', 'Cola', 2);
                INSERT INTO ITEM_PRINT (ITEM_CODE, BAS_PT) VALUES ('060001', 'PT601')");
        }

        public void Dispose()
        {
            foreach (OrderID id in placed)
                Database.Exec($@"DELETE FROM ORDER_H WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}';
                    DELETE FROM ORDER_RECEIVED WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}';
                    DELETE FROM ORDER_CANCEL WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}';
                    DELETE FROM ORDER_D_LOG WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}';
                    DELETE FROM ORDER_H_LOG WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'");
            Database.Exec(@"DELETE FROM ITEM_PRINT WHERE ITEM_CODE IN ('060001', '060002'); DELETE FROM ITEM WHERE ITEM_CODE IN ('060001', '060002');
                DELETE FROM TAB WHERE TAB_CODE = '1601'; DELETE FROM POSUNIT WHERE POS_ID = '01' AND UNITTYPE = 'K06';
                DELETE FROM CUSTOMER_ADDRESS WHERE CUSTOMER_CODE IN (SELECT CUSTOMER_CODE FROM CUSTOMER WHERE PHONE LIKE '555060%');
                DELETE FROM CUSTOMER_CRM WHERE CUSTOMER_CODE IN (SELECT CUSTOMER_CODE FROM CUSTOMER WHERE PHONE LIKE '555060%');
                DELETE FROM CUSTOMER WHERE PHONE LIKE '555060%'; DELETE FROM BAS_D WHERE BASH_CODE = 'SM'");
            Database.Init();
            PrintXP.Spool.Folder = null;
            if (Directory.Exists(spool)) Directory.Delete(spool, true);
        }

        static OrderItem Burger(int qty = 2) => new OrderItem
        {
            ItemCode = "060001", Qty = qty, OverridePrice = 8 * qty,
            Modifiers = { new OrderItemModifier { ModifierHCode = "9999", ModifierECode = "999999", Name = "No onion" } },
            KitchenMemos = { new KitchenMemos("", "", "", "Well done", true) },
        };

        static Order DineIn(params OrderItem[] items) => new Order
        {
            OrderType = Order.OrderTypeEnum.Dinein, TableCode = "1601", ServerEmpCode = "6001", OrderingEmployee = "6001",
            OverrideAmt = 20, OrderItems = new List<OrderItem>(items),
        };

        OrderID Place(Order order, SourceTypeEnum source = SourceTypeEnum.POS_API, string saledate = null, string checkNo = null, InsertOrderBundle bundle = null)
        {
            OrderID id = OrderRepository.InsertOrder(order, bundle ?? new InsertOrderBundle(), source, "", saledate, checkNo);
            placed.Add(id);
            return id;
        }

        static string Value(string sql) => clsDBProcess.DBSelect(sql, true);

        string Spooled(string port, string expected)
        {
            string file = Path.Combine(spool, port + ".txt");
            for (int i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).Contains(expected)); i++)
                Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void PlacedOrderIsStoredAndPrintedOnTheBillAndKitchenPrinters()
        {
            OrderID id = Place(DineIn(Burger(), new OrderItem { Name = "Cola", Qty = 1, OverridePrice = 2 }));

            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), id.SaleDate);
            Assert.Matches("^[1-9][0-9]{4}$", id.CheckNo);
            string check = $"SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'";
            Assert.Equal("1601|20.0000|1.5000|D|6001|0", Value($"SELECT TAB_CODE + '|' + CAST(AMT AS varchar) + '|' + CAST(TAX AS varchar) + '|' + BUSI_TYPE + '|' + SERVER_EMPCODE + '|' + CAST(HIDE AS varchar) FROM ORDER_H WHERE {check}"));
            Assert.Equal("060002", Value($"SELECT ITEM_CODE FROM ORDER_D WHERE {check} AND SNO = 2"));
            Assert.Equal("No onion", Value($"SELECT MODIFIER_ENTITY_UNAME FROM ORDER_M WHERE {check} AND SNO = 1"));
            Assert.Equal("Well done", Value($"SELECT USEMEMO FROM ORDER_K WHERE {check} AND SNO = 1"));
            Assert.Equal("1", Value("SELECT STATE FROM TAB WHERE TAB_CODE = '1601'"));
            string kitchen = Spooled("PT601", "Well done");
            Assert.Contains("Burger", kitchen);
            Assert.Contains("No onion", kitchen);
            Assert.DoesNotContain("Cola", kitchen);
            string bill = Spooled("BILL", "Cola");
            Assert.Contains("Burger", bill);
            Assert.Contains("Mia Choi", bill);
        }
    }
}
