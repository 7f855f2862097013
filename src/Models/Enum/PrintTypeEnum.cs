namespace Models.Enum
{
    /// <summary>
    /// What a bill print is for: its title line, copies and which tenders appear. Each name is its
    /// own kind (several appear side by side in one switch); the Korean names are the bill kinds of
    /// the Korean receipt layout (bill, preliminary bill, refund, payment done).
    /// </summary>
    public enum PrintTypeEnum
    {
        Receipt,
        MainReceipt,
        Sales,
        Check,
        Order,
        Copy,
        Merchant,
        Temporary,
        Adjust,
        TipAdjust,
        Void,
        Refund,
        Cancel,
        Reprint,
        UnPay,
        Voucher,
        TransReceipt,
        CancelReceipt,
        PRINT,
        RECEIPT,
        ReCeipt,
        계산서출력,
        예비계산서출력,
        환불출력,
        결제완료출력,
    }
}
