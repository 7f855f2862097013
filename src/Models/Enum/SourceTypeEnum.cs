namespace Models.Enum
{
    /// <summary>
    /// Where an order came from; stored as int in ORDER_H.SOURCE_TYPE and ORDER_RECEIVED.SOURCE_TYPE
    /// and listed in CF153 field 2. A missing value reads as 0, the POS itself.
    /// </summary>
    public enum SourceTypeEnum
    {
        포스기 = 0,
        점원POS = 1,
        도착전주문 = 2,
        Kiosk = 3,
        사장님전용앱 = 4,
        배달앱 = 5,
        MyPOPs = 6,
        QuickOut = 7,
        WarehouseCallCenter = 8,
        POS_API = 9,
        MT_API = 10,
    }
}
