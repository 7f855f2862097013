using Models.IntegrationAccSystem.DataModels.Base;

namespace Models.IntegrationAccSystem.DataModels
{
    /// <summary>A POS menu item (ITEM row) to be created as an accounting-system item.</summary>
    public class MenuItem : AddableItemBase
    {
        public string BarCode { get; set; }
        public double Price { get; set; }
        public bool Taxable { get; set; }
    }
}
