namespace Models.Enum
{
    /// <summary>Role of this terminal towards the shop server.</summary>
    public enum ServerModeEnum
    {
        Server,
        LocalClient,
    }

    /// <summary>POS.POSTYPE of a licensed device.</summary>
    public enum PosTypeEnum
    {
    }

    /// <summary>ACT_SYS_INTEGRATION.SYSTEM_CODE of an accounting system.</summary>
    public enum AccountingSystemEnum
    {
        Quickbook = 1,
    }

    /// <summary>EWALLET.WalletCode.</summary>
    public enum EWalletEnum
    {
        BenefitPay = 1,
    }

    /// <summary>Paper layout a remote print uses (size code of DocumentPrinter).</summary>
    public enum PrintSizeEnum
    {
        Default,
        Kitchen_3,
        Bill_3,
        Kitchen_2,
    }

    /// <summary>Kinds of menu lookup and join used by the settings screens.</summary>
    public enum CategoryType
    {
        Menu,
        Inventory,
    }

    public enum JoinType
    {
        LEFT,
        INNER,
        RIGHT,
        CROSS,
    }

    public enum TableJoin
    {
        ItemPromotion,
    }

    /// <summary>Holder of small nested enums (imported with using static).</summary>
    public static class Enums
    {
        /// <summary>ORDER_D sub-process code: "X" none, "S" submenu, "M" modifier.</summary>
        public enum SubProcessType
        {
            None,
            Submenu,
            Modifier,
        }
    }
}
