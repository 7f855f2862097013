namespace Models.IntegrationAccSystem.DataModels.Base
{
    /// <summary>Something that can be created in the accounting system under a name.</summary>
    public abstract class AddableItemBase
    {
        public string Name { get; set; }
    }
}
