/*
 * Carries one message from accounting-system work, with its log type and the accounting system it
 * concerns, as the payload of an execution event.
 */
using System;
using Models.Enum;
using Models.IntegrationAccSystem.Enum;

namespace POPsAPI.Pipe.AccountingSystem.Controllers.Handler
{
    public class ExecutionArgs : EventArgs
    {
        public AccountSystemLogTypeEnum LogType { get; set; }
        public String Message { get; set; }
        public AccountingSystemEnum AccountingSystem { get; set; }
        public ExecutionArgs(AccountSystemLogTypeEnum eventType, String message, AccountingSystemEnum accountingSystem)
        {
            LogType = eventType;
            Message = message;
            AccountingSystem = accountingSystem;
        }
    }
}
