namespace POPs
{
    /// <summary>
    /// How receipts print, both pairs chosen by CF120 field 6 ("1" the first of each): a reprint of a sale
    /// gives one receipt for all its payments (WAITOUT_TOTAL) or one per payment (WAITOUT_EACH); settling
    /// prints each check's receipt itself (POS_MANAGEMENT) or leaves it to the caller (INDIV).
    /// </summary>
    public enum BILLPRINTOPT
    {
        WAITOUT_TOTAL,
        WAITOUT_EACH,
        POS_MANAGEMENT,
        INDIV
    }
}
