/*
 * Three enums name a detail line's log type, an operation's status and the operation itself; with
 * no explicit values, members number from 0 in declaration order.
 */
namespace Models.IntegrationAccSystem.Enum
{
    /// <summary>ACT_SYS_INTEGRATION_LOGMSG.LogType of one detail line.</summary>
    public enum AccountSystemLogTypeEnum
    {
        /// <summary>
        /// Values are implicit, so inserting or reordering members shifts every later number.
        /// </summary>
        Begin,
        InProgress,
        Done,
        Error,
        Login,
        Logout,
        Opening_an_Account,
        Cancelling_an_Account,
        Changing_Owner,
    }

    /// <summary>ACT_SYS_INTEGRATION_LOG_H.Status of one operation.</summary>
    public enum AccountSystemLogStatusEnum
    {
        InProgress,
        Done,
        Failed,
        Normal,
        AbortUmport,
        DisconnectionToS,
        NumberOfDisconnectionsTimes,
    }

    /// <summary>ACT_SYS_INTEGRATION_LOG_H.Operation.</summary>
    public enum AccountSystemLogOperationEnum
    {
        Insert,
        Update,
        Refund,
        Void,
        HouseAccount,
        CS_Connection,
        Integration_refresh_value,
        PreCheck,
        S2T_Database_Transfer,
        S2F_Transfer_Status,
    }
}
