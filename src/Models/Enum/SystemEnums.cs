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
}
