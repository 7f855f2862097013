using Models.IntegrationAccSystem.Enum;

namespace POPsAPI.Loggers
{
    /// <summary>Where the accounting integration writes what it does.</summary>
    public interface ILogger
    {
        void WriteLog(string message, AccountSystemLogTypeEnum logType);
    }
}
