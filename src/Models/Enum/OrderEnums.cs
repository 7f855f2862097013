namespace Models.Enum
{
    /// <summary>ORDER_RECEIVED.STATUS of an order received from outside; no row means COMPLETED.</summary>
    public enum OrderStatusEnum
    {
        PENDING = 0,
        ACCEPTED = 1,
        REJECTED = 2,
        DEPARTED = 3,
        COMPLETED = 4,
    }

    /// <summary>ORDER_H/SALE_H.PAID.</summary>
    public enum PayStatusEnum
    {
        NoPaid = 0,
        Unpaid = NoPaid, // same state; spelling used by AuditRepository
        Paid = 1,
        OnDelivery = 2,
    }

    /// <summary>ORDER_H/SALE_H.PAYCARD of a service-provider order ('1' credit, '2' debit).</summary>
    public enum PayCardType
    {
        Credit = 1,
        Debit = 2,
    }

    /// <summary>SERVICE_PROVIDER.ChargeCollector: who collects the delivery charge (1: per order from SALE_DEL).</summary>
    public enum ChargeCollector
    {
        Our = 0,
        Their = 1,
    }

    /// <summary>How InsertFinalPay settles the checks.</summary>
    public enum SettleType
    {
        NORMAL,
        Delivery,
    }

    /// <summary>Which sales SalesRepository.GetCheckLinkBetween lists.</summary>
    public enum SaleStatusEnum
    {
        Normal,
        Void,
        Refund,
        VoidItem,
        Total,
    }

    /// <summary>TAB_INFORMATION.CHARGETYPE: how a table charge is worked out.</summary>
    public enum TableChargeType
    {
        NONE = 0,
        None = NONE, // same value; spelling used by TableRepository
        PROPORTIONAL = 1,
        FIXED = 2,
        MINIMUM = 3,
    }
}
