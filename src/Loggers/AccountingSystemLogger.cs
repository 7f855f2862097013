using Models.IntegrationAccSystem.Enum;
using POPsAPI.Pipe.AccountingSystem.Controllers;
using ZENMETOR.Util;

namespace POPsAPI.Loggers
{
    /// <summary>Writes an accounting system's messages, named by the system, to the error log (Error) or the info log.</summary>
    public class AccountingSystemLogger : ILogger
    {
        readonly BaseController controller;

        public AccountingSystemLogger(BaseController controller)
        {
            this.controller = controller;
        }

        public void WriteLog(string message, AccountSystemLogTypeEnum logType)
        {
            string line = $"[{controller.SystemType}] {logType}: {message}";
            if (logType == AccountSystemLogTypeEnum.Error)
                clsUtil.writeerrlog(line);
            else
                clsUtil.writeinfolog(line);
        }
    }
}
