using System.Drawing;
using Models.Enum;

namespace Models.OPERTATING.Settings
{
    /// <summary>A delivery / ordering service provider (SERVICE_PROVIDER) and its commission rates.</summary>
    public class ServiceProvider
    {
        public string SPCode { get; set; }
        public string Name { get; set; }
        public double Percent { get; set; }
        public double CreditPercent { get; set; }
        public double DebitPercent { get; set; }
        public double CashPercent { get; set; }
        public ChargeCollector chargeCollector { get; set; }
        public decimal DelCharge { get; set; }
        /// <summary>Who processes refunds (RefundProcessor).</summary>
        public ChargeCollector Refunder { get; set; }
        /// <summary>The provider's pay code (BAS_D 'PY').</summary>
        public string AccountCode { get; set; }
        public bool Hide { get; set; }
    }

    /// <summary>A floor (TAB_GROUP) and the table charge its tables get.</summary>
    public class Floors
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Position { get; set; }
        public string ImagePath { get; set; }
        public TableChargeType ChargeType { get; set; }
        public double Charge { get; set; }
        public int? AllowedPeriod { get; set; }
    }

    /// <summary>Details of a table (TAB_INFORMATION).</summary>
    public class TableInfo
    {
        public string MaxGuest { get; set; }
        public string UseTime { get; set; }
        public string Employee { get; set; }
        public bool Smoking { get; set; }
        public bool Windows { get; set; }
        public bool Booth { get; set; }
        public bool Privacy { get; set; }
        public bool IsSmallTable { get; set; }
        public TableChargeType ChargeType { get; set; }
        public double Charge { get; set; }
        public int? AllowedPeriod { get; set; }

        /// <summary>The '1' / '0' form a flag is stored in.</summary>
        public string ConvertBooleanToString(bool value)
        {
            return value ? "1" : "0";
        }
    }

    /// <summary>A table as placed on a floor (TAB / TAB_INFORMATION position and size).</summary>
    public class PTable
    {
        public string Code { get; set; }
        public string TableName { get; set; }
        public string TableImagePath { get; set; }
        public Point Location { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
