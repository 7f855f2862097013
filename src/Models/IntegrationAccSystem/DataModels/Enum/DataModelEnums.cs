namespace Models.IntegrationAccSystem.DataModels.Enum
{
    /// <summary>What an invoice line stands for.</summary>
    public enum InvoiceLineType
    {
        MenuItem,
        Tax,
        Charge,
        Gratuity,
        DeliveryCharge,
        TableCharge,
        AmountDiscount,
        ItemDiscount,
    }

    /// <summary>QuickBooks item classes a menu item can be created as.</summary>
    public enum QuickbooksItemClasses
    {
        Service,
        Inventory,
        NonInventory,
    }
}
