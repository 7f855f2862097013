/*
 * Tests the purchase and stock-change paths of PurchaseRepository and the inventory transfer of
 * SettingsRepository against the shared database. Order and Line build request objects whose
 * totals follow from quantity, price and tax rate, so header and lines agree. Each test writes
 * orders and then reads them back through the Load methods, comparing columns of the returned
 * tables. The note carries an apostrophe, so each REMA read-back also shows it survived the SQL.
 * Dispose removes the rows these tests create.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Models;
using Models.Enum;
using Models.OPERTATING.Operations;
using POPsAPI.Repositories;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection do not run in parallel, which matters because all of
    /// them share one database.
    /// </summary>
    [Collection("db")]
    public class PurchaseTests : IDisposable
    {
        /// <summary>New customer, unit, item and category codes count on from the highest one: the rows made here go again.</summary>
        public void Dispose()
        {
            Database.Exec("DELETE FROM CUSTOMER WHERE CUSTOMER_CODE = '00000501'");
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'UN' AND BASD_CODE IN ('701', '702')");
            // The item made by the transfer test gets a code assigned by the code under test, so
            // it is found by name.
            Database.Exec("DELETE FROM ITEM WHERE NAME1 = 'Olive Oil'");
            Database.Exec("DELETE FROM ITEM_CATEGORY WHERE CATEGORY_NAME = 'Pantry'");
        }

        static PurchaseOrders Order(PurchaseTypeEnum type, string date, params PurchaseOrderItems[] lines)
        {
            // For Flour 10 × 3.5 at 5% plus Sugar 4 × 2, this gives TotalAmount 43, TotalTax 1.75
            // and CashAmt 44.75.
            return new PurchaseOrders
            {
                type = type, PurchaseDate = date, Notes = "O'Brien's delivery",
                TotalAmount = lines.Sum(l => l.Amount), TotalTax = lines.Sum(l => l.Tax), CashAmt = lines.Sum(l => l.Amount + l.Tax),
                items = lines.ToList()
            };
        }

        static PurchaseOrderItems Line(string code, double qty, double price, double taxRate = 0, string name = null)
        {
            // Tax is amount × rate / 100, for example 35 × 5 / 100 = 1.75. PackSize is always "1".
            // ItemCode may be null, in which case only ItemName identifies the line.
            return new PurchaseOrderItems { ItemCode = code, ItemName = name, PackSize = "1", Qty = qty, Price = price, TaxRate = taxRate, Amount = qty * price, Tax = qty * price * taxRate / 100, Note = "" };
        }

        [Fact]
        public void PurchaseOrderIsInsertedUpdatedAndReadBack()
        {
            Database.Exec("INSERT INTO CUSTOMER (CUSTOMER_CODE, LASTNAME) VALUES ('00000501', 'Acme Foods')");
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME) VALUES ('UN', '701', 'Kg')");
            // UNITIN 'UN701' is BASH_CODE plus BASD_CODE of the unit row above, which is why Flour
            // reads back as "Kg".
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1, ITEMTYPE, BARCODE, UNITIN, TAX1CHK, COST, SAFEIV) VALUES " +
                          "('070001', 'Flour', 1, '4001', 'UN701', 1, 3, 10), ('070002', 'Sugar', 1, '4002', NULL, 0, 2, 5)");
            Database.Exec("INSERT INTO PURCHASE_I (ITEM_CODE, CUSTOMER_CODE, PRICE, TAXRATE, NOTE) VALUES ('070001', '00000501', 3.5, 5, 'bulk')");

            PurchaseOrders order = Order(PurchaseTypeEnum.Purchase, "20260505", Line("070001", 10, 3.5, 5), Line("070002", 4, 2));
            order.Vendor = "00000501";
            order.InvNo = "INV-9";
            PurchaseRepository.InsertPurchaseOrder(order);
            // The second order, with no vendor, becomes number 0002 of the same date. Numbers
            // count per date.
            PurchaseRepository.InsertPurchaseOrder(Order(PurchaseTypeEnum.Purchase, "20260505", Line("070002", 1, 2)));

            // "0001" is the first order saved for the date.
            DataSet ds = PurchaseRepository.LoadPurchaseData("20260505", "0001");
            DataRow head = ds.Tables[0].Rows[0];
            Assert.Equal("Acme Foods", head["LASTNAME"]);
            Assert.Equal("INV-9", head["InvNo"]);
            Assert.Equal("O'Brien's delivery", head["REMA"]);
            // AMT is the order's TotalAmount: 35 + 8 = 43.
            Assert.Equal(43m, Convert.ToDecimal(head["AMT"]));
            Assert.Equal(new[] { "070001", "070002" }, ds.Tables[1].Rows.Cast<DataRow>().Select(r => r["ITEM_CODE"].ToString()));
            Assert.Equal("Kg", ds.Tables[1].Rows[0]["UNITIN"]);
            // SUMAMT includes tax: 35 + 1.75 = 36.75.
            Assert.Equal(36.75m, Convert.ToDecimal(ds.Tables[1].Rows[0]["SUMAMT"]));
            // Purchase lines are stored in SAD with HTYPE 23. Order 0002 has one line.
            Assert.Equal("1", clsDBProcess.DBSelect("SELECT COUNT(*) FROM SAD WHERE HTYPE = '23' AND HDATE = '20260505' AND HNO = '0002'"));

            // A set HNO together with Update: true rewrites order 0001. The read-back shows its
            // old lines replaced by the single new one.
            order.HNO = "0001";
            order.items = new List<PurchaseOrderItems> { Line("070002", 6, 2) };
            // TotalAmount is set by hand because Order computed the totals only once, from the old
            // lines.
            order.TotalAmount = 12;
            PurchaseRepository.InsertPurchaseOrder(order, Update: true);
            ds = PurchaseRepository.LoadPurchaseData("20260505", "0001");
            Assert.Equal(12m, Convert.ToDecimal(ds.Tables[0].Rows[0]["AMT"]));
            Assert.Equal(6m, Convert.ToDecimal(Assert.Single(ds.Tables[1].Rows.Cast<DataRow>())["QTY"]));
        }

        [Fact]
        public void ItemInfoTakesTheVendorsPriceOrNone()
        {
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME) VALUES ('UN', '702', 'Litre')");
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1, ITEMTYPE, UNITIN, COST, SAFEIV) VALUES ('070011', 'Milk', 1, 'UN702', 1.2, 12)");
            // No CUSTOMER row is made for vendor 00000511; the price row alone is enough.
            Database.Exec("INSERT INTO PURCHASE_I (ITEM_CODE, CUSTOMER_CODE, PRICE, TAXRATE, NOTE) VALUES ('070011', '00000511', 1.1, 10, 'crate')");

            DataRow info = PurchaseRepository.LoadPurchaseItemInfo("00000511", "070011").Rows[0];
            Assert.Equal(1.1m, Convert.ToDecimal(info["PRICE"]));
            Assert.Equal(10m, Convert.ToDecimal(info["TAXRATE"]));
            Assert.Equal("Litre", info["UNITNAME"]);
            // The expected PackSize of 12 equals the item's SAFEIV.
            Assert.Equal(12m, Convert.ToDecimal(info["PackSize"]));
            Assert.Equal("crate", info["NOTE"]);

            // A vendor with no price row still gets the item row, with PRICE 0 and NOTE null. An
            // unknown item code returns no rows.
            DataRow other = PurchaseRepository.LoadPurchaseItemInfo("00000512", "070011").Rows[0];
            Assert.Equal(0m, Convert.ToDecimal(other["PRICE"]));
            Assert.Equal(DBNull.Value, other["NOTE"]);
            Assert.Empty(PurchaseRepository.LoadPurchaseItemInfo("00000511", "079999").Rows);
        }

        [Fact]
        public void StockChangesAreListedByTypeAndRead()
        {
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1, ITEMTYPE) VALUES ('070021', 'Eggs', 1)");
            PurchaseRepository.InsertPurchaseOrder(Order(PurchaseTypeEnum.InventoryAdjust, "20260601", Line("070021", 30, 0.2)));
            PurchaseRepository.InsertPurchaseOrder(Order(PurchaseTypeEnum.InventoryLoss, "20260602", Line("070021", 6, 0.2)));
            // The purchase falls inside the date range but is not listed: only types 80 and 88
            // appear, in that order.
            PurchaseRepository.InsertPurchaseOrder(Order(PurchaseTypeEnum.Purchase, "20260602", Line("070021", 60, 0.2)));

            DataTable all = PurchaseRepository.LoadInventoryChangeList("20260601", "20260630", "");
            Assert.Equal(new[] { "80", "88" }, all.Rows.Cast<DataRow>().Select(r => r["HTYPE"].ToString()));
            // The first row is the adjustment: 30 × 0.2 = 6.
            Assert.Equal(6m, Convert.ToDecimal(all.Rows[0]["TOTAL"]));
            DataRow loss = Assert.Single(PurchaseRepository.LoadInventoryChangeList("20260601", "20260630", "88").Rows.Cast<DataRow>());

            // The date and number come from the listed row, because the code under test assigns
            // them.
            DataSet data = PurchaseRepository.LoadInvChangeData("88", loss["HDATE"].ToString(), loss["HNO"].ToString());
            Assert.Equal("O'Brien's delivery", data.Tables[0].Rows[0]["REMA"]);
            DataRow line = Assert.Single(data.Tables[1].Rows.Cast<DataRow>());
            Assert.Equal("Eggs", line["NAME1"]);
            Assert.Equal(6m, Convert.ToDecimal(line["QTY"]));
        }

        [Fact]
        public void InventoryTransferAddsMissingCategoriesAndItemsThenTheOrder()
        {
            // Rice is stored with ITEMTYPE 1 and Rice Bowl with ITEMTYPE 0.
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1, ITEMTYPE) VALUES ('070031', 'Rice', 1), ('070032', 'Rice Bowl', 0)");
            // Only Olive Oil is new, along with its new category Pantry. The other entries give
            // just a name.
            var items = new List<ItemMenu>
            {
                new ItemMenu { ItemName = "Olive Oil", CategoryName = "Pantry", itemType = ItemTypeEnum.Inventory, ItemName2 = "", Alias = "", BarCode = "", Picture = "", ManageIV = "1" },
                new ItemMenu { ItemName = "Rice" },
                new ItemMenu { ItemName = "Rice Bowl" },
            };
            // The lines carry no codes, only names, and "olive oil" differs in case from the
            // menu's "Olive Oil".
            PurchaseOrders order = Order(PurchaseTypeEnum.Purchase, "20260701", Line(null, 2, 9, name: "olive oil"), Line(null, 5, 1, name: "Rice"), Line(null, 1, 4, name: "Rice Bowl"));

            List<PurchaseOrderItems> lines = SettingsRepository.ProcessInventoryTransfer(items, order);

            // The Rice Bowl line (ITEMTYPE 0) is dropped. The remaining lines keep their order and
            // the spelling they had in the order.
            Assert.Equal(new[] { "olive oil", "Rice" }, lines.Select(l => l.ItemName));
            DataTable item = new DataTable();
            clsDBProcess.DBSelect("SELECT I.ITEM_CODE, I.ITEMTYPE, C.CATEGORY_TYPE FROM ITEM I JOIN ITEM_CATEGORY C ON C.CATEGORY_CODE = I.CATEGORY_CODE WHERE I.NAME1 = 'Olive Oil'", item, true, true);
            Assert.Equal(lines[0].ItemCode, item.Rows[0]["ITEM_CODE"].ToString());
            // The new category is stored with type "I".
            Assert.Equal("I", item.Rows[0]["CATEGORY_TYPE"].ToString());
            // An existing item keeps its code rather than getting a new one.
            Assert.Equal("070031", lines[1].ItemCode);
            // The transfer also saves the order itself, as 0001 of its date, holding only the
            // returned lines.
            DataTable sad = PurchaseRepository.LoadPurchaseData("20260701", "0001").Tables[1];
            Assert.Equal(new[] { lines[0].ItemCode, "070031" }, sad.Rows.Cast<DataRow>().Select(r => r["ITEM_CODE"].ToString()));
        }
    }
}
