using Models.Interface;

namespace Models.IntegrationAccSystem.SettingsModels
{
    /// <summary>Connection settings of an accounting system, stored as XML in ACT_SYS_INTEGRATION.ConnectionSettings.</summary>
    public abstract class BaseConnectionSettings : IXmlDataModel
    {
    }

    /// <summary>A company file on this machine (QuickBooks Desktop); an empty path means the open company.</summary>
    public class LocalConnectionSettings : BaseConnectionSettings
    {
        public string DataPath { get; set; }
    }
}
