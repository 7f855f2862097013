using System;
using System.Collections.Generic;
using Models.CSharp;
using Models.Enum;
using static Models.Enum.Enums;

namespace Models.OPERTATING.Operations
{
    /// <summary>
    /// A menu or inventory item (ITEM row) as edited in the settings. DBColumn names the ITEM
    /// column a property is written to by StringBuilder.UpdateDB.
    /// </summary>
    public class ItemMenu
    {
        public string ItemCode { get; set; }
        [DBColumn("CATEGORY_CODE")] public string CategoryCode { get; set; }
        /// <summary>ITEM_CATEGORY.CATEGORY_NAME, to find or create the category.</summary>
        public string CategoryName { get; set; }
        [DBColumn("NAME1")] public string ItemName { get; set; }
        [DBColumn("NAME2")] public string ItemName2 { get; set; }
        [DBColumn("ITEM_ALIAS")] public string Alias { get; set; }
        [DBColumn("ITEMTYPE")] public ItemTypeEnum itemType { get; set; }
        [DBColumn("BARCODE")] public string BarCode { get; set; }
        [DBColumn("PRICE")] public double Price { get; set; }
        [DBColumn("DINEINPRICE")] public double? DineInPrice { get; set; }
        [DBColumn("QSERVEPRICE")] public double? TakeoutPrice { get; set; }
        [DBColumn("DELIVERYPRICE")] public double? DeliveryPrice { get; set; }
        [DBColumn("DRIVETHRUPRICE")] public double? DriveThruPrice { get; set; }
        [DBColumn("COST")] public double Cost { get; set; }
        [DBColumn("TAX1CHK")] public ItemTaxEnum Tax1 { get; set; }
        [DBColumn("TAX2CHK")] public ItemTaxEnum Tax2 { get; set; }
        [DBColumn("TAX3CHK")] public ItemTaxEnum Tax3 { get; set; }
        [DBColumn("USECHK")] public ItemAvailabilityEnum availability { get; set; }
        [DBColumn("DISCOUNTCHK")] public bool DiscountApplied { get; set; }
        [DBColumn("POINTCHK")] public bool PointApplied { get; set; }
        [DBColumn("WEIGHTCHK")] public bool WeightedItem { get; set; }
        [DBColumn("TIMEPRICECHK")] public bool OpenPrice { get; set; }
        [DBColumn("SUBPROCESS")] public SubProcessType subProcess { get; set; }
        [DBColumn("UNIT")] public string Unit { get; set; }
        [DBColumn("ACCOUNT_CODE")] public string AccountCode { get; set; }
        [DBColumn("PICTURE")] public string Picture { get; set; }
        [DBColumn("UNITIN")] public string UnitIn { get; set; }
        [DBColumn("IVCONVERT")] public double ConvertRate { get; set; }
        [DBColumn("VENDOR")] public string Vendor { get; set; }
        [DBColumn("SAFEIV")] public double SafeIV { get; set; }
        [DBColumn("HIDE")] public bool Hide { get; set; }
        /// <summary>TM_CODE: kitchen template of the item.</summary>
        [DBColumn("TM_CODE")] public string Template { get; set; }
        [DBColumn("MANAGE_IV")] public string ManageIV { get; set; }
        /// <summary>Not an ITEM column: UpdateDB leaves it out.</summary>
        public bool Disposable { get; set; }
        [DBColumn("MIN_LEVEL")] public double MinLevel { get; set; }
        [DBColumn("AUTO_ORDQTY")] public double AutoOrderQty { get; set; }
    }

    /// <summary>A measurement unit (BAS_D 'UN'): name, display format and decimals.</summary>
    public class MeasurementUnit
    {
        public string UnitCode { get; set; }
        public string Unit { get; set; }
        public string Format { get; set; }
        public int DecimalPlaces { get; set; }
        public bool Hide { get; set; }
    }

    /// <summary>A buy-N-get-M promotion (ItemPromotionH) over item codes (ItemPromotionD).</summary>
    public class Promotions
    {
        public string PromotionID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int BuyCount { get; set; }
        public int FreeCount { get; set; }
        public List<string> Items { get; set; } = new List<string>();
    }

    /// <summary>A combo item and its sub-menu items (ITEM_SUBMENU).</summary>
    public class ComboMenuItem
    {
        public string ItemCode { get; set; }
        public List<ComboSubMenuItem> ItemsList { get; set; } = new List<ComboSubMenuItem>();
    }

    /// <summary>One ITEM_SUBMENU row: a sub item at a level, with its prices per order type.</summary>
    public class ComboSubMenuItem
    {
        public string ItemCode { get; set; }
        public int SubMenuLevel { get; set; }
        public string SubMenuLevelName { get; set; }
        public double Price { get; set; }
        public double DineInPrice { get; set; }
        public double TakeoutPrice { get; set; }
        public double DeliveryPrice { get; set; }
        public double DriveThruPrice { get; set; }
    }
}
