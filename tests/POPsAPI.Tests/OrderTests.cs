/*
 * Drives OrderRepository.InsertOrder end to end against the shared database and checks the rows it
 * writes and the tickets it spools. The constructor points spooling at a fresh temporary folder,
 * loads OrderBillTests.Shop and then this class's Shop rows, and runs Initializer.Init with the
 * test database's credentials and a new OrdCommon. Place records every returned OrderID. Dispose
 * uses those IDs to delete each check's header, received, cancel, log and reason rows before
 * removing the seeded master rows and resetting the CF/101 fields that tests change. Spooled polls
 * because printing can still be under way after InsertOrder returns.
 */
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
        /// <summary>
        /// New for every test instance, so each spooled file read here comes only from the running
        /// test.
        /// </summary>
        readonly string spool = Path.Combine(Path.GetTempPath(), "orders-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Dispose cleans only checks listed here. Tests that call InsertOrder directly do so on a
        /// check already placed through Place.
        /// </summary>
        readonly List<OrderID> placed = new List<OrderID>();

        public OrderTests()
        {
            // Set before anything can print, so every ticket lands in this test's folder.
            PrintXP.Spool.Folder = spool;
            // Shop deletes its own keys before inserting, so its rows win over any that the first
            // call left under the same keys.
            OrderBillTests.Shop();
            Shop();
            Initializer.Init(new Initializer.ApiConfig("127.0.0.1", Database.User, Database.Password, Database.Name), true, new OrdCommon());
        }

        /// <summary>The shop's day start, kitchen printer and messages, the table, server and two items.</summary>
        static void Shop()
        {
            // Only the burger (060001) is routed to PT601, so cola never reaches a kitchen ticket.
            // The table starts at STATE 0, so tests can see it move to 1 and back. Item 060003 is
            // deleted here and inserted only by the test that needs it.
            Database.Exec(@"DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('110', '118', '111', '122', '153');
                INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED2, FILED3, FILED6) VALUES ('CF', '110', '0000', NULL, NULL), ('CF', '122', NULL, '1', '0');
                DELETE FROM POSUNIT WHERE POS_ID = '01' AND UNITTYPE = 'K06';
                INSERT INTO POSUNIT (POS_ID, UNITTYPE, BAS_PT, PORT, NAME, POSMODEL) VALUES ('01', 'K06', 'PT601', 'GRILL6', 'Grill', 'MD200');
                DELETE FROM BAS_MESSAGE WHERE MSG_ID IN ('5337', '6274');
                INSERT INTO BAS_MESSAGE (MSG_ID, PRINTMSG) VALUES ('5337', 'ALL CANCEL'), ('6274', 'ORDER CHANGED');
                DELETE FROM TAB WHERE TAB_CODE = '1601'; INSERT INTO TAB (TAB_CODE, NAME, STATE) VALUES ('1601', 'T16', 0);
                DELETE FROM EMPLOYEE WHERE EMPLOYEE_CODE = '6001'; INSERT INTO EMPLOYEE (EMPLOYEE_CODE, FIRSTNAME, LASTNAME) VALUES ('6001', 'Mia', 'Choi');
                DELETE FROM ITEM_PRINT WHERE ITEM_CODE IN ('060001', '060002', '060003'); DELETE FROM ITEM WHERE ITEM_CODE IN ('060001', '060002', '060003');
                INSERT INTO ITEM (ITEM_CODE, NAME1, PRICE) VALUES ('060001', 'Burger', 8), ('060002', 'Cola', 2);
                INSERT INTO ITEM_PRINT (ITEM_CODE, BAS_PT) VALUES ('060001', 'PT601')");
        }

        public void Dispose()
        {
            // REASON_H is keyed by table code 1601 followed by date and check, the same HDATE_LINK
            // the cancel test reads.
            foreach (OrderID id in placed)
                Database.Exec($@"DELETE FROM ORDER_H WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}';
                    DELETE FROM ORDER_RECEIVED WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}';
                    DELETE FROM ORDER_CANCEL WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}';
                    DELETE FROM ORDER_D_LOG WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}';
                    DELETE FROM ORDER_H_LOG WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}';
                    DELETE FROM REASON_H WHERE HDATE_LINK = '1601{id.SaleDate}{id.CheckNo}'");
            // Removes the seeded master rows, customers whose phone has the test prefix together
            // with their address and CRM rows, all SM rows and the CF keys the tests insert. It
            // also nulls the CF/101 FILED5 and FILED6 that two tests set.
            Database.Exec(@"DELETE FROM ITEM_PRINT WHERE ITEM_CODE IN ('060001', '060002', '060003'); DELETE FROM ITEM WHERE ITEM_CODE IN ('060001', '060002', '060003');
                DELETE FROM TAB WHERE TAB_CODE IN ('1601', '0601'); DELETE FROM POSUNIT WHERE POS_ID = '01' AND UNITTYPE = 'K06';
                DELETE FROM CUSTOMER_ADDRESS WHERE CUSTOMER_CODE IN (SELECT CUSTOMER_CODE FROM CUSTOMER WHERE PHONE LIKE '555060%');
                DELETE FROM CUSTOMER_CRM WHERE CUSTOMER_CODE IN (SELECT CUSTOMER_CODE FROM CUSTOMER WHERE PHONE LIKE '555060%');
                DELETE FROM CUSTOMER WHERE PHONE LIKE '555060%'; DELETE FROM BAS_D WHERE BASH_CODE = 'SM';
                DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('110', '111', '118', '122', '153');
                UPDATE BAS_D SET FILED5 = NULL, FILED6 = NULL WHERE BASH_CODE = 'CF' AND BASD_CODE = '101'");
            Database.Init();
            PrintXP.Spool.Folder = null;
            if (Directory.Exists(spool)) Directory.Delete(spool, true);
        }

        /// <summary>
        /// Price is 8 per unit, so Burger(3) gives Qty 3 and OverridePrice 24. Each burger carries
        /// one modifier and one kitchen memo.
        /// </summary>
        static OrderItem Burger(int qty = 2) => new OrderItem
        {
            ItemCode = "060001", Qty = qty, OverridePrice = 8 * qty,
            Modifiers = { new OrderItemModifier { ModifierHCode = "9999", ModifierECode = "999999", Name = "No onion" } },
            KitchenMemos = { new KitchenMemos("", "", "", "Well done", true) },
        };

        /// <summary>
        /// Dine-in at table 1601 with server 6001 and OverrideAmt 20, whatever the items add up to.
        /// </summary>
        static Order DineIn(params OrderItem[] items) => new Order
        {
            OrderType = Order.OrderTypeEnum.Dinein, TableCode = "1601", ServerEmpCode = "6001", OrderingEmployee = "6001",
            OverrideAmt = 20, OrderItems = new List<OrderItem>(items),
        };

        OrderID Place(Order order, SourceTypeEnum source = SourceTypeEnum.POS_API, string saledate = null, string checkNo = null, InsertOrderBundle bundle = null)
        {
            // A null bundle becomes a default InsertOrderBundle. Null saledate and checkNo place a
            // new check, while a placed check's pair changes that check, as the change tests show.
            OrderID id = OrderRepository.InsertOrder(order, bundle ?? new InsertOrderBundle(), source, "", saledate, checkNo);
            placed.Add(id);
            return id;
        }

        /// <summary>Kitchen tickets only: the bill, which the test does not read, would still be printing after it.</summary>
        static InsertOrderBundle KitchenOnly => new InsertOrderBundle { PrintOrder = false };

        /// <summary>
        /// Reads one value as text. The queries join columns with '|' so one assertion covers
        /// several fields.
        /// </summary>
        static string Value(string sql) => clsDBProcess.DBSelect(sql, true);

        string Spooled(string port, string expected)
        {
            string file = Path.Combine(spool, port + ".txt");
            // Tries 100 times at 100 ms, about ten seconds, until the file exists and holds the
            // expected text. It then returns whatever is there, or empty, so a timeout shows up as
            // a missing-text failure.
            for (int i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).Contains(expected)); i++)
                Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        [Fact]
        public void PlacedOrderIsStoredAndPrintedOnTheBillAndKitchenPrinters()
        {
            // Cola is given by Name only, with no ItemCode, yet it is expected as 060002 on SNO 2.
            OrderID id = Place(DineIn(Burger(), new OrderItem { Name = "Cola", Qty = 1, OverridePrice = 2 }));

            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), id.SaleDate);
            // Five digits with no leading zero.
            Assert.Matches("^[1-9][0-9]{4}$", id.CheckNo);
            string check = $"SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'";
            // AMT is the OverrideAmt 20, not the item sum of 16 + 2 = 18. BUSI_TYPE is D and HIDE
            // is 0 for a POS_API order.
            Assert.Equal("1601|20.0000|1.5000|D|6001|0", Value($"SELECT TAB_CODE + '|' + CAST(AMT AS varchar) + '|' + CAST(TAX AS varchar) + '|' + BUSI_TYPE + '|' + SERVER_EMPCODE + '|' + CAST(HIDE AS varchar) FROM ORDER_H WHERE {check}"));
            Assert.Equal("060002", Value($"SELECT ITEM_CODE FROM ORDER_D WHERE {check} AND SNO = 2"));
            Assert.Equal("No onion", Value($"SELECT MODIFIER_ENTITY_UNAME FROM ORDER_M WHERE {check} AND SNO = 1"));
            Assert.Equal("Well done", Value($"SELECT USEMEMO FROM ORDER_K WHERE {check} AND SNO = 1"));
            // Placing the order moves the table from STATE 0 to 1.
            Assert.Equal("1", Value("SELECT STATE FROM TAB WHERE TAB_CODE = '1601'"));
            // Waits for the memo text, so the name and modifier checks that follow run on the
            // finished ticket.
            string kitchen = Spooled("PT601", "Well done");
            Assert.Contains("Burger", kitchen);
            Assert.Contains("No onion", kitchen);
            Assert.DoesNotContain("Cola", kitchen);
            // The bill goes to the BILL file and must carry the server's full name.
            string bill = Spooled("BILL", "Cola");
            Assert.Contains("Burger", bill);
            Assert.Contains("Mia Choi", bill);
        }

        [Fact]
        public void ChangedOrderKeepsItsCheckAndLogsTheLinesItChanged()
        {
            OrderID id = Place(DineIn(Burger()), bundle: KitchenOnly);
            string check = $"SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'";
            // Kept to prove below that changing the order leaves FIRST_DATE as it was.
            string first = Value($"SELECT FIRST_DATE FROM ORDER_H WHERE {check}");
            // Waits for the first ticket before changing the order, so the ORDER CHANGED text read
            // later is printed after it.
            Spooled("PT601", "Burger");

            // Resending on the same date and check changes that check: the burger goes from 2 to 3
            // and cola is added.
            OrderID changed = OrderRepository.InsertOrder(DineIn(Burger(3), new OrderItem { ItemCode = "060002", Qty = 1, OverridePrice = 2 }),
                KitchenOnly, SourceTypeEnum.POS_API, "", id.SaleDate, id.CheckNo);

            Assert.Equal(id.CheckNo, changed.CheckNo);
            Assert.Equal("2", Value($"SELECT COUNT(*) FROM ORDER_D WHERE {check}"));
            Assert.Equal("3.0000", Value($"SELECT QTY FROM ORDER_D WHERE {check} AND SNO = 1"));
            Assert.Equal(first, Value($"SELECT FIRST_DATE FROM ORDER_H WHERE {check}"));
            // One header log row, and one line log row with ChangeID 1 holding the burger's old
            // quantity 2. TMP_ORDER_D must be left empty for this check.
            Assert.Equal("1", Value($"SELECT COUNT(*) FROM ORDER_H_LOG WHERE {check}"));
            Assert.Equal("1|2.0000", Value($"SELECT CAST(ChangeID AS varchar) + '|' + CAST(QTY AS varchar) FROM ORDER_D_LOG WHERE {check}"));
            Assert.Equal("0", Value($"SELECT COUNT(*) FROM TMP_ORDER_D WHERE {check}"));
            Assert.Contains("ORDER CHANGED", Spooled("PT601", "ORDER CHANGED"));
        }

        [Fact]
        public void UnchangedLinesKeepTheirTimeAndAreNotSentToTheKitchenAgain()
        {
            // Adds fries, routed to the same PT601 printer as the burger.
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1) VALUES ('060003', 'Fries'); INSERT INTO ITEM_PRINT (ITEM_CODE, BAS_PT) VALUES ('060003', 'PT601')");
            var fries = new OrderItem { ItemCode = "060003", Qty = 1, OverridePrice = 3 };
            OrderID id = Place(DineIn(Burger(), fries), bundle: KitchenOnly);
            string check = $"SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'";
            Spooled("PT601", "Fries");
            // Back-dates REG_DATE with the UpdateLog_ORDER_D trigger disabled, so the trigger does
            // not fire for this update, then enables it again.
            Database.Exec($@"ALTER TABLE ORDER_D DISABLE TRIGGER UpdateLog_ORDER_D;
                UPDATE ORDER_D SET REG_DATE = DATEADD(minute, -10, GETDATE()) WHERE {check};
                ALTER TABLE ORDER_D ENABLE TRIGGER UpdateLog_ORDER_D;");
            // Removing the ticket file means anything read afterwards was printed by the change
            // alone.
            File.Delete(Path.Combine(spool, "PT601.txt"));

            // Only the burger quantity changes, from 2 to 3; the fries line is sent identical.
            OrderRepository.InsertOrder(DineIn(Burger(3), fries), KitchenOnly, SourceTypeEnum.POS_API, "", id.SaleDate, id.CheckNo);

            string kitchen = Spooled("PT601", "Burger");
            Assert.Contains("ORDER CHANGED", kitchen);
            Assert.DoesNotContain("Fries", kitchen);
            // Fries on SNO 2 keeps its back-dated REG_DATE, more than five minutes old, so that
            // line was not rewritten.
            Assert.Equal("1", Value($"SELECT COUNT(*) FROM ORDER_D WHERE {check} AND SNO = 2 AND REG_DATE < DATEADD(minute, -5, GETDATE())"));
        }

        [Fact]
        public void OrderKeepsTheLeadingZeroOfItsTableCode()
        {
            // Table code 0601 has a leading zero, which the header must keep as text.
            Database.Exec("DELETE FROM TAB WHERE TAB_CODE = '0601'; INSERT INTO TAB (TAB_CODE, NAME, STATE) VALUES ('0601', 'T6', 0)");
            Order order = DineIn(Burger());
            order.TableCode = "0601";

            OrderID id = Place(order, bundle: new InsertOrderBundle { PrintKitchen = false, PrintOrder = false });

            Assert.Equal("0601", Value($"SELECT TAB_CODE FROM ORDER_H WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'"));
        }

        [Fact]
        public void CheckNumberWithAQuoteThatNoOrderHoldsOpensANewCheck()
        {
            // Passes a sale date and a check number with a quote in it that match no stored order.
            // The test then expects one stored line under whatever id comes back.
            OrderID id = Place(DineIn(Burger()), saledate: "20261217", checkNo: "0'001", bundle: new InsertOrderBundle { PrintKitchen = false, PrintOrder = false });

            Assert.Equal("1", Value($"SELECT COUNT(*) FROM ORDER_D WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'"));
        }

        [Fact]
        public void ReOrderOpensANewCheck()
        {
            OrderID id = Place(DineIn(Burger()), bundle: new InsertOrderBundle { PrintKitchen = false, PrintOrder = false });

            // ReOrder with the existing pair opens the next number. For example, 12345 gives
            // 12346, and the first check keeps its single line.
            OrderID again = Place(DineIn(Burger()), saledate: id.SaleDate, checkNo: id.CheckNo, bundle: new InsertOrderBundle { ReOrder = true, PrintKitchen = false, PrintOrder = false });

            Assert.Equal(int.Parse(id.CheckNo) + 1, int.Parse(again.CheckNo));
            Assert.Equal("1", Value($"SELECT COUNT(*) FROM ORDER_D WHERE SALEDATE = '{again.SaleDate}' AND CHECK_NO = '{again.CheckNo}'"));
            Assert.Equal("1", Value($"SELECT COUNT(*) FROM ORDER_D WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'"));
        }

        [Fact]
        public void CancellingEveryItemCancelsTheOrderAndFreesTheTable()
        {
            OrderID id = Place(DineIn(Burger()), bundle: KitchenOnly);
            string check = $"SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'";
            Spooled("PT601", "Burger");
            var cancelled = Burger();
            cancelled.Cancelled = true;

            // The only line is sent with Cancelled set and the reason text as the last argument.
            // The default bundle prints, so ALL CANCEL reaches PT601. The header and lines go, an
            // ORDER_CANCEL row and a type C reason row are written, and the table returns to STATE
            // 0.
            OrderRepository.InsertOrder(DineIn(cancelled), new InsertOrderBundle(), SourceTypeEnum.POS_API, "", id.SaleDate, id.CheckNo, "Guest left");

            Assert.Equal("0", Value($"SELECT COUNT(*) FROM ORDER_H WHERE {check}"));
            Assert.Equal("0", Value($"SELECT COUNT(*) FROM ORDER_D WHERE {check}"));
            Assert.Equal("060001|1001", Value($"SELECT ITEM_CODE + '|' + CANCEL_EMP FROM ORDER_CANCEL WHERE {check}"));
            Assert.Equal("Guest left", Value($"SELECT NOTE FROM REASON_H WHERE HDATE_LINK = '1601{id.SaleDate}{id.CheckNo}' AND HTYPE = 'C'"));
            Assert.Equal("0", Value("SELECT STATE FROM TAB WHERE TAB_CODE = '1601'"));
            Assert.Contains("ALL CANCEL", Spooled("PT601", "ALL CANCEL"));
        }

        [Fact]
        public void OutsideOrderIsHiddenUntilItsSourceIsAccepted()
        {
            // A kiosk order with no CF/153 row is PENDING and has HIDE 1.
            OrderID kiosk = Place(DineIn(Burger()), SourceTypeEnum.Kiosk);

            Assert.Equal(OrderStatusEnum.PENDING, OrderRepository.GetReceivedOrderStatus(kiosk.SaleDate, kiosk.CheckNo));
            Assert.Equal("1", Value($"SELECT HIDE FROM ORDER_H WHERE SALEDATE = '{kiosk.SaleDate}' AND CHECK_NO = '{kiosk.CheckNo}'"));

            // With CF/153 FILED2 set to '2,3', the next kiosk order is accepted at once and not
            // hidden.
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED2) VALUES ('CF', '153', '2,3')");
            OrderID accepted = Place(DineIn(Burger()), SourceTypeEnum.Kiosk, bundle: KitchenOnly);

            Assert.Equal(OrderStatusEnum.ACCEPTED, OrderRepository.GetReceivedOrderStatus(accepted.SaleDate, accepted.CheckNo));
            Assert.Equal("0", Value($"SELECT HIDE FROM ORDER_H WHERE SALEDATE = '{accepted.SaleDate}' AND CHECK_NO = '{accepted.CheckNo}'"));
            string kitchen = Spooled("PT601", "Burger");
            // Two pieces from splitting on Burger means the word appears once: the pending order
            // printed nothing to PT601 and the accepted one printed once.
            Assert.Equal(2, kitchen.Split(new[] { "Burger" }, StringSplitOptions.None).Length);
            // A check number no test places is expected to report COMPLETED.
            Assert.Equal(OrderStatusEnum.COMPLETED, OrderRepository.GetReceivedOrderStatus(accepted.SaleDate, "99999"));
        }

        [Fact]
        public void OutsideOrderGetsTheSurchargeOfItsTypeWithItsTax()
        {
            // These three settings are on before the kiosk order. It then gets SURCHARGE 2 with
            // SURCHARGE_TAX 0.1 and a TAXTYPE '1' ORDER_TAX row, while TAX stays at 1.5.
            Database.Exec(@"INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED4) VALUES ('CF', '118', '1');
                INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED14) VALUES ('CF', '111', '2.00');
                UPDATE BAS_D SET FILED5 = '1' WHERE BASH_CODE = 'CF' AND BASD_CODE = '101'");
            Order order = DineIn(Burger());
            order.SubTotal = 20;

            OrderID id = Place(order, SourceTypeEnum.Kiosk);

            string check = $"SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'";
            Assert.Equal("2.0000|0.1000|1.5000", Value($"SELECT CAST(SURCHARGE AS varchar) + '|' + CAST(SURCHARGE_TAX AS varchar) + '|' + CAST(TAX AS varchar) FROM ORDER_H WHERE {check}"));
            Assert.Equal("2.0000|0.1000|0.0000", Value($"SELECT CAST(CHARGEAMT AS varchar) + '|' + CAST(TAX1 AS varchar) + '|' + CAST(TAX2 AS varchar) FROM ORDER_TAX WHERE {check} AND TAXTYPE = '1'"));
        }

        [Fact]
        public void DeliveryChargeIsAddedWithItsTaxOnlyForDeliveries()
        {
            // CF/101 FILED6 is set to '1' before the charge is computed from a TABLEINFO carrying
            // dDelCharge 4.
            Database.Exec("UPDATE BAS_D SET FILED6 = '1' WHERE BASH_CODE = 'CF' AND BASD_CODE = '101'");
            var ord = new OrdCommon();
            ord.settinfo(new POPs.TABLEINFO { dDelCharge = 4 });
            double total = 20, tax = 1.5;

            // For DELIVERY, total 20 + 4 = 24 and tax 1.5 + 0.2 = 1.7. The 0.2 is 5 percent of 4,
            // the same rate as 0.1 on the 2.00 surcharge, and is kept in dDelChargeTax.
            ord.StartCalcDelivery(ref total, ref tax, "DELIVERY");

            Assert.Equal(24, total, 6);
            Assert.Equal(1.7, tax, 6);
            Assert.Equal(0.2, ord.gettinfo().dDelChargeTax, 6);
            // TAKEOUT adds nothing, so the total stays 24.
            ord.StartCalcDelivery(ref total, ref tax, "TAKEOUT");
            Assert.Equal(24, total, 6);
        }

        [Fact]
        public void DeliveryOrderStoresTheCustomerAddressAndCharge()
        {
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED4) VALUES ('CF', '118', '1')");
            var order = new Order
            {
                OrderType = Order.OrderTypeEnum.Delivery, IsDelivery = true, TableCode = "1601", ServerEmpCode = "6001", OrderingEmployee = "6001", OverrideAmt = 16,
                Customer = new CustomerInfo { FirstName = "Bo", LastName = "Kang", Phone = "5550602" },
                DeliveryInfo = new DeliveryInfo { DeliveryCharge = 3.5, DeliveryMemo = "Ring twice", Address = "12 Oak Ave", City = "Springfield", State = "IL", Zip = "62704" },
                OrderItems = { Burger() },
            };

            OrderID id = Place(order, bundle: new InsertOrderBundle { PrintKitchen = false, PrintOrder = false });
            // Places the same order again on the same check. The count of one TAXTYPE '1' row
            // below holds after this second pass.
            Place(order, saledate: id.SaleDate, checkNo: id.CheckNo, bundle: new InsertOrderBundle { PrintKitchen = false, PrintOrder = false });

            string check = $"SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'";
            string customer = Value("SELECT CUSTOMER_CODE FROM CUSTOMER WHERE PHONE = '5550602'");
            // Delivery orders store BUSI_TYPE R, the customer found by phone, and the charge 3.5.
            Assert.Equal(customer + "|R|3.5000", Value($"SELECT CUSTOMER_CODE + '|' + BUSI_TYPE + '|' + CAST(DEL_CHARGE AS varchar) FROM ORDER_H WHERE {check}"));
            // The Replace prefixes both filter columns with D., so the date and check filter
            // applies to ORDER_DEL in the join.
            Assert.Equal("12 Oak Ave|Ring twice|3.5000", Value($"SELECT A.Address + '|' + D.DEL_MEMO + '|' + CAST(D.DEL_CHARGE AS varchar) FROM ORDER_DEL D JOIN CUSTOMER_ADDRESS A ON A.ADDRESS_CODE = D.ADDRESS_CODE WHERE D.{check.Replace("AND ", "AND D.")}"));
            Assert.Equal("3.5000", Value($"SELECT CHARGEAMT FROM ORDER_TAX WHERE {check} AND TAXTYPE = '2'"));
            Assert.Equal("1", Value($"SELECT COUNT(*) FROM ORDER_TAX WHERE {check} AND TAXTYPE = '1'"));
        }

        [Fact]
        public void TakeoutForACustomerTextsTheOrderStatus()
        {
            // Port 0 asks for any free loopback port. The SM/100 URL template below is built to
            // point at it.
            var gateway = new TcpListener(IPAddress.Loopback, 0);
            gateway.Start();
            int port = ((IPEndPoint)gateway.LocalEndpoint).Port;
            // The doubled braces leave {0} and {1} in the stored URL. The request checked below
            // shows them filled from FILED2 and FILED3.
            Database.Exec($@"INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED1) VALUES ('CF', '153', '1');
                INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED1, FILED2, FILED3) VALUES ('SM', '100', 'http://127.0.0.1:{port}/send?user={{0}}&pass={{1}}', 'shop', 'secret')");
            Order order = DineIn(Burger());
            order.OrderType = Order.OrderTypeEnum.Takeout;
            order.Customer = new CustomerInfo { FirstName = "Ann", LastName = "Lee", Phone = "5550601" };

            OrderID id = Place(order, bundle: new InsertOrderBundle { PrintKitchen = false, PrintOrder = false });

            // CUSTOMERNAME holds the last name only, and a CUSTOMER row is created for the phone.
            Assert.Equal("Lee|5550601", Value($"SELECT CUSTOMERNAME + '|' + CUSTOMERPHONE FROM ORDER_H WHERE SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'"));
            Assert.NotEqual("", Value("SELECT CUSTOMER_CODE FROM CUSTOMER WHERE PHONE = '5550601' AND LASTNAME = 'Lee'"));
            var accepted = gateway.AcceptTcpClientAsync();
            // The status message is sent over HTTP to the listener; this allows it up to ten
            // seconds to connect.
            Assert.True(accepted.Wait(10000));
            using (TcpClient client = accepted.Result)
            using (var reader = new StreamReader(client.GetStream()))
            {
                // Reads only the request line and unescapes it, so the message text can be matched
                // as plain words.
                string request = Uri.UnescapeDataString(reader.ReadLine());
                // Answers with an empty 200 response, so the sender gets a complete reply.
                new StreamWriter(client.GetStream()) { AutoFlush = true }.Write("HTTP/1.0 200 OK\r\nContent-Length: 0\r\n\r\n");
                // The request must carry the configured user and pass, the shop name as sid, the
                // check number, an In Process status and the customer's phone as msisdn.
                Assert.Contains("/send?user=shop&pass=secret&sid=Corner Cafe", request);
                Assert.Contains("Your Order number is: " + id.CheckNo, request);
                Assert.Contains("(In Process)", request);
                Assert.Contains("msisdn=5550601", request);
            }
            gateway.Stop();
        }

        [Fact]
        public void UnknownItemNameIsRefused()
        {
            int before = int.Parse(Value("SELECT COUNT(*) FROM ORDER_H"));

            // The item is named but has no ItemCode, and no ITEM row has that name.
            Assert.Throws<ItemDoesNotExistsException>(() => OrderRepository.InsertOrder(DineIn(new OrderItem { Name = "Pizza", Qty = 1 }),
                new InsertOrderBundle(), SourceTypeEnum.POS_API, ""));

            // An unchanged ORDER_H count shows the refused order left no header behind.
            Assert.Equal(before, int.Parse(Value("SELECT COUNT(*) FROM ORDER_H")));
        }

        [Fact]
        public void TenderQueryRecordsThePaymentAndTheCustomerOnTheCheck()
        {
            OrderID id = Place(DineIn(Burger()), bundle: new InsertOrderBundle { PrintKitchen = false, PrintOrder = false });
            var check = new SCHKINFO { saledate = id.SaleDate, check_num = id.CheckNo, tab_code = "1601", regempcode = "6001" };

            // The returned command is run through DBExec, which is expected to return 0.
            var cmd = OrderRepository.GetOrderACInsertQuery(check, new PAYINFO { dpayed = 21.5, strcustomercode = "10000001" }, "PY150", "order-77", "paid online");
            Assert.Equal(0, clsDBProcess.DBExec(cmd));

            string where = $"SALEDATE = '{id.SaleDate}' AND CHECK_NO = '{id.CheckNo}'";
            // One ORDER_AC row with SNO 1, the pay type, amount 21.5, APPTYPE 3 and the two text
            // fields.
            Assert.Equal("1|PY150|21.5000|3|order-77|paid online", Value($"SELECT CAST(SNO AS varchar) + '|' + PAY_TYPE + '|' + CAST(APPAMT AS varchar) + '|' + APPTYPE + '|' + FIELD1 + '|' + FIELD2 FROM ORDER_AC WHERE {where}"));
            // The same command also writes the customer code and the registering employee onto the
            // header.
            Assert.Equal("10000001|6001", Value($"SELECT CUSTOMER_CODE + '|' + REG_EMPCODE FROM ORDER_H WHERE {where}"));
        }

        [Fact]
        public void EvaluationAnswersAreStoredWithNewIds()
        {
            // The next ID is one above the current maximum, or 100 on an empty table through
            // ISNULL(..., 99) + 1.
            int next = int.Parse(Value("SELECT ISNULL(MAX(ID), 99) + 1 FROM CUSTOMER_EVALUATION"));

            // The answers get IDs next and next + 1 in array order, and the apostrophe in the
            // second is stored intact.
            Assert.True(OrderRepository.AddQueryEvaluation(new[] { 1, 2 }, new[] { "Great", "Tom's fries" }, new[] { 16000001, 16000001 }));

            Assert.Equal($"{next}|1|Great", Value("SELECT CAST(ID AS varchar) + '|' + CAST(QuesID AS varchar) + '|' + Answer FROM CUSTOMER_EVALUATION WHERE Customer_Code = '16000001' AND QuesID = 1"));
            Assert.Equal($"{next + 1}|Tom's fries", Value("SELECT CAST(ID AS varchar) + '|' + Answer FROM CUSTOMER_EVALUATION WHERE Customer_Code = '16000001' AND QuesID = 2"));
            // Removes the answers here, since Dispose does not clear this table.
            Database.Exec("DELETE FROM CUSTOMER_EVALUATION WHERE Customer_Code = '16000001'");
        }
    }
}
