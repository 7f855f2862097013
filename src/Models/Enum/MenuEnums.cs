namespace Models.Enum
{
    /// <summary>ITEM.ITEMTYPE.</summary>
    public enum ItemTypeEnum
    {
        Menu = 0,
        Inventory = 1,
        InventoryPackage = 2,
    }

    /// <summary>ITEM.TAXnCHK: the tax is not charged, added to the price, or included in it.</summary>
    public enum ItemTaxEnum
    {
        NoTax = 0,
        Added = 1,
        Included = 2,
    }

    /// <summary>ITEM.USECHK.</summary>
    public enum ItemAvailabilityEnum
    {
        NotAvailable = 0,
        Available = 1,
    }

    /// <summary>Kinds of menu lookup and join used by the settings screens.</summary>
    public enum CategoryType
    {
        Menu,
        Inventory,
    }

    public enum JoinType
    {
        LEFT,
        INNER,
        RIGHT,
        CROSS,
    }

    public enum TableJoin
    {
        ItemPromotion,
    }

    /// <summary>Holder of small nested enums (imported with using static).</summary>
    public static class Enums
    {
        /// <summary>ITEM / ORDER_D SUBPROCESS code; the value is the code's character.</summary>
        public enum SubProcessType
        {
            None = 'X',
            Submenu = 'S',
            Modifier = 'M',
        }
    }
}
