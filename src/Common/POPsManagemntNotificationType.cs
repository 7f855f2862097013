namespace POPsAPI.Common
{
    /// <summary>What a notification to POPs Management reports; sent as "notify_" + the name.</summary>
    public enum POPsManagemntNotificationType
    {
        Tender
    }
}
