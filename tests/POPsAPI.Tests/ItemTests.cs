/*
 * Tests item settings through SettingsRepository and ItemRepository: combo items with sub menus
 * and printers, item edits and hiding, category listings, recipe costs behind a switch, promotions
 * and measurement units. NewCategory and NewItem insert through the repositories and then find the
 * new code by name. For that reason each test uses names that no other test uses. Results are
 * checked through the repositories and through direct SELECTs on the tables.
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
using static Models.Enum.Enums;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class ItemTests
    {
        /// <summary>
        /// Every helper item costs 1, has no sub process and does not manage inventory, so recipe
        /// and combo checks start from known values.
        /// </summary>
        static string NewItem(string name, string category, double price = 5, ItemTypeEnum type = ItemTypeEnum.Menu)
        {
            SettingsRepository.InsertItem(new ItemMenu { CategoryCode = category, ItemName = name, ItemName2 = name, itemType = type, Price = price, Cost = 1, subProcess = SubProcessType.None, ManageIV = "0" });
            return ItemRepository.GetItemCodeByName(name);
        }

        static string NewCategory(string name, string type = "S")
        {
            ItemRepository.InsertItemCategory(name, type);
            // The name is put into the SQL text as is; the category names in this file contain no
            // quotes.
            return clsDBProcess.DBSelect($"SELECT CATEGORY_CODE FROM ITEM_CATEGORY WHERE CATEGORY_NAME = '{name}'");
        }

        [Fact]
        public void ComboItemIsInsertedWithSubMenuItemsAndPrinters()
        {
            string category = NewCategory("Burgers");
            // The combo is inserted directly so that Tax1 and Tax3 can be set, which the helper
            // does not do.
            SettingsRepository.InsertItem(new ItemMenu { CategoryCode = category, ItemName = "Burger Meal", Price = 12, Tax1 = ItemTaxEnum.Added, Tax3 = ItemTaxEnum.Included, subProcess = SubProcessType.None, ManageIV = "0" });
            string combo = ItemRepository.GetItemCodeByName("Burger Meal");
            string fries = NewItem("Fries", category, 3);
            // "Cola's" carries an apostrophe so that names with quotes are shown to store and read
            // back.
            string cola = NewItem("Cola's", category, 2);
            // Fries print on 101, cola on 102, and the combo already prints on 101.
            Database.Exec($"INSERT INTO ITEM_PRINT (ITEM_CODE, BAS_PT) VALUES ('{fries}', '101'), ('{cola}', '102'), ('{combo}', '101')");

            SettingsRepository.InsertSubMenuItem(new ComboMenuItem
            {
                ItemCode = combo,
                ItemsList =
                {
                    new ComboSubMenuItem { ItemCode = fries, SubMenuLevel = 1, SubMenuLevelName = "Side", Price = 0, DineInPrice = 0.5 },
                    new ComboSubMenuItem { ItemCode = cola, SubMenuLevel = 2, SubMenuLevelName = "Drink", Price = 1 },
                },
            });

            Assert.Equal("Cola's", ItemRepository.GetNameByItemCode(cola));
            DataTable sub = ItemRepository.GetSubItemByCode(combo);
            // Sub items come back in sub menu level order: Fries at level 1, then Cola's at level
            // 2.
            Assert.Equal(new[] { "Fries", "Cola's" }, sub.Rows.Cast<DataRow>().Select(r => r["NAME1"].ToString()));
            Assert.Equal("Drink", sub.Rows[1]["LEVEL_NAME"]);
            Assert.Equal(0.5m, Convert.ToDecimal(sub.Rows[0]["DINEIN"]));
            // After sub items are added, SUBPROCESS becomes S. The tax flags read 1 for Added, 0
            // for the unset Tax2 and 2 for Included.
            Assert.Equal("S 1 0 2", clsDBProcess.DBSelect($"SELECT CONCAT(SUBPROCESS, ' ', TAX1CHK, ' ', TAX2CHK, ' ', TAX3CHK) FROM ITEM WHERE ITEM_CODE = '{combo}'"));
            var printers = new DataTable();
            clsDBProcess.DBSelect($"SELECT BAS_PT FROM ITEM_PRINT WHERE ITEM_CODE = '{combo}' ORDER BY BAS_PT", printers);
            // The combo's printers become the union of its own and its sub items' printers: 101
            // once and 102 from the cola.
            Assert.Equal(new[] { "101", "102" }, printers.Rows.Cast<DataRow>().Select(r => r["BAS_PT"].ToString()));
        }

        [Fact]
        public void EmptyComboBecomesPlainOrModifierItem()
        {
            string category = NewCategory("Pizza");
            string pizza = NewItem("Pizza", category);
            // A leftover sub menu row is planted to show that saving an empty combo clears it.
            Database.Exec($"INSERT INTO ITEM_SUBMENU (ITEM_CODE, SUBMENU_CODE, SUBMENU_LEVEL, LEVEL_NAME) VALUES ('{pizza}', '{pizza}', 1, 'x')");

            // An empty combo with no modifiers becomes a plain item with SUBPROCESS X.
            SettingsRepository.InsertSubMenuItem(new ComboMenuItem { ItemCode = pizza });
            Assert.Equal(0, ItemRepository.GetSubItemByCode(pizza).Rows.Count);
            Assert.Equal("X", clsDBProcess.DBSelect($"SELECT SUBPROCESS FROM ITEM WHERE ITEM_CODE = '{pizza}'"));

            Database.Exec($"INSERT INTO item_modifier (ITEM_CODE, MODIFIER_HCODE) VALUES ('{pizza}', '100')");
            // Once the item has a modifier row, saving the empty combo sets SUBPROCESS to M
            // instead.
            SettingsRepository.InsertSubMenuItem(new ComboMenuItem { ItemCode = pizza });
            Assert.Equal("M", clsDBProcess.DBSelect($"SELECT SUBPROCESS FROM ITEM WHERE ITEM_CODE = '{pizza}'"));
        }

        [Fact]
        public void ItemIsUpdatedHiddenAndShownAgain()
        {
            string category = NewCategory("Salads");
            string salad = NewItem("Salad", category, 6);
            string soup = NewItem("Soup", category, 4);

            SettingsRepository.UpdateItem(new ItemMenu { ItemCode = salad, CategoryCode = category, ItemName = "Green Salad", Price = 6.5, DineInPrice = 7, Tax1 = ItemTaxEnum.Added, subProcess = SubProcessType.None, ManageIV = "0" });
            Assert.Equal(salad, ItemRepository.GetItemCodeByName("Green Salad"));
            // The old name is no longer found, and a missing name gives "" rather than null.
            Assert.Equal("", ItemRepository.GetItemCodeByName("Salad"));
            Assert.Contains("Green Salad", ItemRepository.GetItemsNames());
            // Excluding soup leaves only the salad, which now carries its dine-in price of 7.
            DataTable others = ItemRepository.GetItemsByCategoryExclude(category, soup);
            Assert.Equal(salad, others.Rows.Cast<DataRow>().Single()["ITEM_CODE"]);
            Assert.Equal(7m, Convert.ToDecimal(others.Rows[0]["DINEINPRICE"]));

            SettingsRepository.ToggleItem(new ItemMenu { ItemCode = salad, Hide = true });
            // A hidden item drops out of its category list; a null exclusion removes nothing else.
            Assert.Equal(new[] { soup }, ItemRepository.GetItemsByCategoryExclude(category, null).Rows.Cast<DataRow>().Select(r => r["ITEM_CODE"]));
            SettingsRepository.ToggleItem(new ItemMenu { ItemCode = salad, Hide = false });
            Assert.Equal(2, ItemRepository.GetItemsByCategoryExclude(category, null).Rows.Count);
        }

        [Fact]
        public void CategoriesListMenuAndInventoryCategoriesWithItems()
        {
            string menu = NewCategory("Desserts");
            string stock = NewCategory("Dairy", "I");
            NewCategory("Empty");
            NewItem("Cake", menu);
            NewItem("Cream", stock, 0, ItemTypeEnum.InventoryPackage);

            // Table 0 holds menu categories with item counts and table 1 holds inventory
            // categories; a menu category with no items is left out of table 0.
            DataSet categories = ItemRepository.GetCategories();

            Assert.Equal(2, categories.Tables.Count);
            DataRow dessert = categories.Tables[0].Rows.Cast<DataRow>().Single(r => r["CATEGORY_CODE"].ToString() == menu);
            Assert.Equal(1, Convert.ToInt32(dessert["COUNT"]));
            Assert.DoesNotContain(categories.Tables[0].Rows.Cast<DataRow>(), r => r["CATEGORY_NAME"].ToString() == "Empty");
            Assert.Contains(categories.Tables[1].Rows.Cast<DataRow>(), r => r["CATEGORY_CODE"].ToString() == stock);
            Assert.Equal(menu, SettingsRepository.GetMenuSet(null).Tables[0].Rows.Cast<DataRow>().Single(r => r["CATEGORY_NAME"].ToString() == "Desserts")["CATEGORY_CODE"]);
        }

        [Fact]
        public void RecipeCostIsWrittenOnlyWhenSwitchedOn()
        {
            string category = NewCategory("Coffee");
            string latte = NewItem("Latte", category, 4);
            string milk = NewItem("Milk", category, 0, ItemTypeEnum.Inventory);
            string beans = NewItem("Beans", category, 0, ItemTypeEnum.Inventory);
            // Milk costs 2 and beans cost 20. The default size uses 0.25 milk and 0.02 beans, and
            // size SZ101 uses 0.4 milk.
            Database.Exec($"UPDATE ITEM SET COST = 2 WHERE ITEM_CODE = '{milk}'; UPDATE ITEM SET COST = 20 WHERE ITEM_CODE = '{beans}';" +
                          $"INSERT INTO ITEM_RECIPE (RECIPE_CODE, ItemSize, ITEM_CODE, IVCONVERT) VALUES ('{latte}', '', '{milk}', 0.25), ('{latte}', '', '{beans}', 0.02), ('{latte}', 'SZ101', '{milk}', 0.4);" +
                          $"INSERT INTO ITEM_SIZE (ItemCode, SizeCode, Cost) VALUES ('{latte}', 'SZ101', 0)");

            DataTable recipe = ItemRepository.GetItemRecipe(latte);
            Assert.Equal(new[] { "Milk", "Beans" }.OrderBy(n => n), recipe.Rows.Cast<DataRow>().Select(r => r["NAME1"].ToString()).OrderBy(n => n));
            double cost = recipe.Rows.Cast<DataRow>().Sum(r => Convert.ToDouble(r["PRICE"]));
            // The recipe cost is 0.25 × 2 + 0.02 × 20 = 0.5 + 0.4 = 0.9, and SZ101 costs 0.4 × 2 =
            // 0.8.
            Assert.Equal(0.9, cost, 5);
            Assert.Equal(0.8m, Convert.ToDecimal(ItemRepository.GetItemRecipe(latte, "SZ101").Rows[0]["PRICE"]));

            // Without the switch row the item cost stays at the 1 that NewItem set.
            ItemRepository.UpdateItemCost(latte, cost);
            Assert.Equal(1m, Convert.ToDecimal(clsDBProcess.DBSelect($"SELECT COST FROM ITEM WHERE ITEM_CODE = '{latte}'")));

            // The BAS_D row CF/155 with FILED8 '1' is the switch under test; the finally block
            // removes it even if an update throws, so other tests run with the switch off.
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED8) VALUES ('CF', '155', '1')");
            try
            {
                ItemRepository.UpdateItemCost(latte, cost);
                ItemRepository.UpdateItemSizeCost(latte, "SZ101", 0.8);
            }
            finally
            {
                Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '155'");
            }
            Assert.Equal(0.9m, Convert.ToDecimal(clsDBProcess.DBSelect($"SELECT COST FROM ITEM WHERE ITEM_CODE = '{latte}'")));
            Assert.Equal(0.8m, Convert.ToDecimal(clsDBProcess.DBSelect($"SELECT Cost FROM ITEM_SIZE WHERE ItemCode = '{latte}'")));

            // With this SAD row, the milk line costs 0.75, which is 0.25 × 3, and 3 matches the
            // row's PRICE 12 over PACKSIZE 4, in place of the item cost 2.
            Database.Exec($"INSERT INTO SAD (HTYPE, HDATE, HNO, SNO, ITEM_CODE, PACKSIZE, QTY, PRICE) VALUES ('23', '20251231', '9001', 1, '{milk}', 4, 2, 12)");
            Assert.Equal(0.75m, Convert.ToDecimal(ItemRepository.GetItemRecipe(latte).Rows.Cast<DataRow>().Single(r => r["NAME1"].ToString() == "Milk")["PRICE"]));
        }

        [Fact]
        public void PromotionIsSavedListedAndEdited()
        {
            string category = NewCategory("Bakery");
            string bagel = NewItem("Bagel", category);
            string muffin = NewItem("Muffin", category);
            var promotion = new Promotions { StartTime = new DateTime(2026, 5, 1, 11, 0, 0), EndTime = new DateTime(2026, 5, 31, 22, 0, 0), BuyCount = 2, FreeCount = 1, Items = { bagel, muffin } };
            // With no PromotionID set, the call creates the promotion, and its new id is read back
            // from the detail row of one of its items.
            Assert.True(SettingsRepository.InsertPromotion(promotion));
            string id = clsDBProcess.DBSelect($"SELECT PromID FROM ItemPromotionD WHERE ITEM_CODE = '{bagel}'");

            DataTable header = SettingsRepository.GetPromotionHeader(id);
            Assert.Equal(new DateTime(2026, 5, 1, 11, 0, 0), Convert.ToDateTime(header.Rows[0]["StartDate"]));
            Assert.Equal(2, Convert.ToInt32(header.Rows[0]["BuyCount"]));
            // With ShowHidden true, this visible promotion is not returned.
            Assert.Empty(SettingsRepository.GetPromotionHeader(id, ShowHidden: true).Rows);

            promotion.PromotionID = id;
            promotion.BuyCount = 3;
            promotion.Items = new List<string> { muffin };
            // With PromotionID set, the same call edits the header and replaces the item list, so
            // the bagel drops out.
            SettingsRepository.InsertPromotion(promotion);
            Assert.Equal(3, Convert.ToInt32(SettingsRepository.GetPromotionHeader(id).Rows[0]["BuyCount"]));

            // The join adds ItemPromotionD as A0, inner-joined on ITEM_CODE and limited to this
            // promotion, so the item table of the menu set holds only its items and their PromID.
            var join = new MenuJoin { SelectColumns = new[] { "A0.PromID" }, tableJoin = "ItemPromotionD", joinType = JoinType.INNER, JoinColumns = new[] { "ITEM_CODE", "I.ITEM_CODE" }, Criteria = $"PromID = '{id}'" };
            DataTable items = SettingsRepository.GetMenuSet(new List<MenuJoin> { join }).Tables[1];
            Assert.Equal(muffin, items.Rows.Cast<DataRow>().Single()["ITEM_CODE"]);
            Assert.Equal(id, items.Rows[0]["PromID"]);
        }

        [Fact]
        public void UnitsAreInsertedRenamedHiddenAndFormatted()
        {
            SettingsRepository.InsertMeasurementUnit(new MeasurementUnit { Unit = "Kilogram" });
            DataRow unit = SettingsRepository.GetUnits().Rows.Cast<DataRow>().Single(r => r["NAME"].ToString() == "Kilogram");
            string id = unit["ID"].ToString();
            // A unit's ID is "UN" followed by its BASD_CODE, and a new unit gets FILED1 "I".
            Assert.Equal("UN" + unit["BASD_CODE"], id);
            Assert.Equal("I", unit["FILED1"]);

            // Renaming a unit sets both NAME and NAME2.
            SettingsRepository.UpdateMeasurementUnit(new MeasurementUnit { UnitCode = id, Unit = "Kilo" });
            SettingsRepository.ToggleMeasurementUnit(new MeasurementUnit { UnitCode = id, Hide = true });
            SettingsRepository.UpdateMeasurementUnitFormat(new MeasurementUnit { UnitCode = id, Format = "0.000", DecimalPlaces = 3 });

            unit = SettingsRepository.GetUnits().Rows.Cast<DataRow>().Single(r => r["ID"].ToString() == id);
            Assert.Equal("Kilo", unit["NAME"]);
            Assert.Equal("Kilo", unit["NAME2"]);
            Assert.Equal("1", unit["HIDE"].ToString());
            Assert.Equal("0.000", unit["FILED2"]);
            Assert.Equal("2", unit["FILED3"]);
            // The format goes to FILED2 and the decimal places to FILED4 of the unit's BAS_D row.
            Assert.Equal("3", clsDBProcess.DBSelect("SELECT FILED4 FROM BAS_D WHERE BASH_CODE = 'UN' AND BASD_CODE = '" + unit["BASD_CODE"] + "'"));
            Assert.DoesNotContain(SettingsRepository.GetUnits(ShowPacks: false).Rows.Cast<DataRow>(), r => r["ID"].ToString() == id);
        }
    }
}
