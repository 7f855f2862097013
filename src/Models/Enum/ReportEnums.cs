namespace Models.Enum
{
    /// <summary>Period a report groups by: year (yyyy), month (yyyyMM) or day (yyyyMMdd).</summary>
    public enum SelectedPeriodTabEnum
    {
        ANUAL,
        MONTH,
        DAY,
    }

    /// <summary>What the sales-by-hour report totals.</summary>
    public enum SalesByHourType
    {
        ReportTotalSale,
        ReportNumberOfCustomer,
    }
}
