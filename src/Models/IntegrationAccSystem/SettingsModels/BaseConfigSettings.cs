using System.Collections.Generic;
using Models.Interface;

namespace Models.IntegrationAccSystem.SettingsModels
{
    /// <summary>
    /// Configuration of one accounting integration, stored as XML in ACT_SYS_INTEGRATION.ConfigSettings:
    /// when to sync, and which accounting-system names the POS pay codes and charges map to.
    /// </summary>
    public class BaseConfigSettings : IXmlDataModel
    {
        public SyncConfiguration SyncConfig { get; set; } = new SyncConfiguration();
        public MappingConfiguration MappingConfig { get; set; } = new MappingConfiguration();

        public class SyncConfiguration
        {
            /// <summary>Immediately: send at once; FullSync / PartialSync: left for a later sync.</summary>
            public enum SyncTypeEnum
            {
                Immediately,
                FullSync,
                PartialSync,
            }

            public SyncTypeEnum SyncType { get; set; }
        }

        public class MappingConfiguration
        {
            /// <summary>POS pay code (e.g. PY100) → accounting payment-method name.</summary>
            public List<MappingItem> PaymentsMethod { get; set; } = new List<MappingItem>();
            /// <summary>Charge name (e.g. "TAX 1", "Discount") → accounting item name.</summary>
            public List<MappingItem> ChargesMap { get; set; } = new List<MappingItem>();
        }

        public class MappingItem
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }
    }
}
