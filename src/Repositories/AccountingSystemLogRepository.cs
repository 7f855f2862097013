/*
 * Records each accounting-system integration attempt in database log tables by building SQL text
 * and running it through clsDBProcess. A Create method first inserts a header row in
 * ACT_SYS_INTEGRATION_LOG_H and gets back the LogID it was given. It then inserts a matching
 * invoice or house-account detail row under the same SYSTEM_CODE and LogID. Callers pass the
 * returned ID to the Write methods, which update that detail row and the header status, and to
 * WriteNewDetailsLog for numbered messages. The Get methods read the header joined with its
 * details for reporting.
 */
using ZENMETOR.Util;
using Models;
using Models.Enum;
using Models.IntegrationAccSystem.DataModels;
using Models.IntegrationAccSystem.Enum;
using POPsAPI.Helper;
using System;
using System.Data;
using System.Text;

namespace POPsAPI.Repositories
{
    public class AccountingSystemLogRepository : BaseRepository
    {
        /// <summary>
        /// Returns the new LogID so the caller can later update this entry with WriteToInvoiceLog
        /// and add messages with WriteNewDetailsLog.
        /// </summary>
        public static int CreateInvoiceLogEntry(AccountingSystemEnum system, AccountSystemLogOperationEnum entryType,
            AccountSystemLogStatusEnum initialStatus, SaleIDAccounting saleIDAccounting)
        {
            StringBuilder sb = new StringBuilder();

            // The header is inserted and its LogID obtained before the detail insert is built,
            // because the detail row refers to that LogID; the two inserts run in separate
            // database calls.
            string newLogQuery = CreateLogHeader(system, entryType, initialStatus);

            sb.AppendLine("INSERT INTO ACT_SYS_INTEGRATION_LOG_INVOICE ");
            sb.AppendLine(" (");
            sb.AppendLine("     SYSTEM_CODE");
            sb.AppendLine("     , LogID");
            sb.AppendLine("     , SaleLink");
            sb.AppendLine("     , CheckNumber");
            sb.AppendLine("     , AccountingCheckNumber");
            sb.AppendLine("     , LastSaleAC_REGDATE");
            sb.AppendLine(" )");
            sb.AppendLine(" VALUES");
            sb.AppendLine(" (");
            sb.AppendLine($"     {(int)system}");
            sb.AppendLine($"     , {newLogQuery}");
            sb.AppendLine($"     , {saleIDAccounting.SaleID.Hdate + saleIDAccounting.SaleID.Hno}");
            // These literals come from Util.GetValueOrNULL, so no quotes are added around them
            // here, unlike the quoted datetime below.
            sb.AppendLine($"     , {Util.GetValueOrNULL(saleIDAccounting.SaleID.CheckLink)}");
            sb.AppendLine($"     , {Util.GetValueOrNULL(saleIDAccounting.InvoiceRef)}");
            // The cast to DateTime throws if SaleAcLastUpdate holds no value.
            sb.AppendLine($"     , '{clsUtil.ToSQLDatetime((DateTime)saleIDAccounting.SaleID.SaleAcLastUpdate)}'");
            sb.AppendLine(" )");

            clsDBProcess.DBExec(sb.ToString());

            // The header batch ends by selecting @maxLogID, so the text parsed here is the ID that
            // was just inserted.
            return int.Parse(newLogQuery);
        }

        public static int CreateHouseAccountLogEntry(AccountingSystemEnum system, AccountSystemLogOperationEnum entryType,
            AccountSystemLogStatusEnum initialStatus, HAPaymentID id)
        {
            StringBuilder sb = new StringBuilder();

            // Same header-then-detail order as the invoice entry, so the detail row can reuse the
            // header's LogID.
            string newLogQuery = CreateLogHeader(system, entryType, initialStatus);

            sb.AppendLine("INSERT INTO ACT_SYS_INTEGRATION_LOG_HA ");
            sb.AppendLine(" (");
            sb.AppendLine("     SYSTEM_CODE");
            sb.AppendLine("     , LogID");
            sb.AppendLine("     , LocalPaymentID");
            sb.AppendLine("     , CUSTOMER_CODE");
            sb.AppendLine("     , LastCUSTOMER_AC_REGDATE");
            sb.AppendLine(" )");
            sb.AppendLine(" VALUES");
            sb.AppendLine(" (");
            sb.AppendLine($"     {(int)system}");
            sb.AppendLine($"     , {newLogQuery}");
            // LocalPaymentID stores HDATE, HNO and Sno combined into one quoted value.
            sb.AppendLine($"     , '{id.HDATE + id.HNO + id.Sno}'");
            // Single quotes are doubled so the customer code stays inside its SQL string literal;
            // a null code interpolates as nothing and is stored as an empty string.
            sb.AppendLine($"     , '{id.CustomerCode?.Replace("'", "''")}'");
            sb.AppendLine($"     , '{clsUtil.ToSQLDatetime(id.RegDate)}'");
            sb.AppendLine(" )");

            clsDBProcess.DBExec(sb.ToString());

            return int.Parse(newLogQuery);
        }

        /// <summary>
        /// Builds one SQL batch that computes the next LogID for this system, inserts the header
        /// with it and selects it back, so DBSelect returns the new ID as text. Numbering is per
        /// SYSTEM_CODE and starts at 0. With no rows for the system, ISNULL turns the null MAX into
        /// 0; with LogIDs 0 to 4 present, the next one is 5.
        /// </summary>
        static string CreateLogHeader(AccountingSystemEnum system, AccountSystemLogOperationEnum entryType,
            AccountSystemLogStatusEnum initialStatus)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("DECLARE @maxLogID int");
            sb.AppendLine($"SELECT @maxLogID = ISNULL(MAX(LogID) + 1, 0) FROM ACT_SYS_INTEGRATION_LOG_H WHERE SYSTEM_CODE = {(int)system}");

            sb.AppendLine("INSERT INTO ACT_SYS_INTEGRATION_LOG_H ");
            sb.AppendLine(" (");
            sb.AppendLine("     SYSTEM_CODE");
            sb.AppendLine("     , LogID");
            sb.AppendLine("     , Operation");
            sb.AppendLine("     , RegDate");
            sb.AppendLine("     , Status");
            sb.AppendLine("     , EmpCode");
            sb.AppendLine(" )");
            sb.AppendLine(" VALUES");
            sb.AppendLine(" (");
            sb.AppendLine($"     {(int)system}");
            sb.AppendLine("     , @maxLogID");
            sb.AppendLine($"     , {(int)entryType}");
            // RegDate uses the database server's clock, not the client's.
            sb.AppendLine("      , GETDATE()");
            sb.AppendLine($"     , '{(int)initialStatus}'");
            sb.AppendLine($"     , '{clsUtil.getempno()}'");
            sb.AppendLine(" )");


            sb.AppendLine("SELECT @maxLogID ");

            return clsDBProcess.DBSelect(sb.ToString());
        }

        /// <summary>
        /// Updates the invoice detail row and its header for one SYSTEM_CODE and LogID pair in a
        /// single batch. The detail gets the check numbers and both totals, and the header gets the
        /// new status with RegDate reset to now. A null total is written as SQL NULL; any other
        /// total is written as the quoted text of the double.
        /// </summary>
        public static void WriteToInvoiceLog(AccountingSystemEnum system, int logID, AccountSystemLogStatusEnum status,
            string localCheckNumber, string accountingCheckNumber = null, double? totalAmtPOPs = null, double? totalAmtAccounting = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("UPDATE ACT_SYS_INTEGRATION_LOG_INVOICE SET");
            sb.AppendLine($"   CheckNumber = '{localCheckNumber?.Replace("'", "''")}'");
            sb.AppendLine($"   ,AccountingCheckNumber = {Util.GetValueOrNULL(accountingCheckNumber)}");
            sb.AppendLine($"   ,TotalAmountPOPs = {(totalAmtPOPs == null ? "NULL" : $"'{totalAmtPOPs}'")}");
            sb.AppendLine($"   ,TotalAmountAccounting = {(totalAmtAccounting == null ? "NULL" : $"'{totalAmtAccounting}'")}");
            sb.AppendLine($"WHERE SYSTEM_CODE = '{(int)system}' AND LogID = '{logID}'");

            sb.AppendLine("UPDATE ACT_SYS_INTEGRATION_LOG_H SET ");
            sb.AppendLine($"   Status = '{(int)status}'");
            // RegDate is overwritten on every status write, so it holds the time of the last
            // update rather than of creation; GetSaleLinkOfDoneInvoices filters on this value.
            sb.AppendLine("   ,RegDate = GETDATE()");
            sb.AppendLine($"WHERE SYSTEM_CODE = '{(int)system}' AND LogID = '{logID}'");

            clsDBProcess.DBExec(sb.ToString());
        }

        /// <summary>
        /// Same two-table update as the invoice version, for house-account entries. Every detail
        /// column is rewritten on each call, so calling with only a status also overwrites
        /// LocalPaymentID, RefNumber and TotalAmount from their default arguments.
        /// </summary>
        public static void WriteToHouseAccountLog(AccountingSystemEnum system, int logID, AccountSystemLogStatusEnum status,
            string localPaymentID = null, string refNumber = null, double? totalAmount = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("UPDATE ACT_SYS_INTEGRATION_LOG_HA SET");
            sb.AppendLine($"   LocalPaymentID = {Util.GetValueOrNULL(localPaymentID)}");
            sb.AppendLine($"   ,RefNumber = {Util.GetValueOrNULL(refNumber)}");
            sb.AppendLine($"   ,TotalAmount = {(totalAmount == null ? "NULL" : $"'{totalAmount}'")}");
            sb.AppendLine($"WHERE SYSTEM_CODE = '{(int)system}' AND LogID = '{logID}'");

            sb.AppendLine("UPDATE ACT_SYS_INTEGRATION_LOG_H SET ");
            sb.AppendLine($"   Status = '{(int)status}'");
            sb.AppendLine("   ,RegDate = GETDATE()");
            sb.AppendLine($"WHERE SYSTEM_CODE = '{(int)system}' AND LogID = '{logID}'");

            clsDBProcess.DBExec(sb.ToString());
        }

        /// <summary>
        /// Appends a message to an existing log entry. DLogID numbering restarts at 0 for each
        /// SYSTEM_CODE and LogID pair; for example, a third message under LogID 7 gets DLogID 2.
        /// Single quotes in the text are doubled, and a null message is stored as an empty string.
        /// </summary>
        public static void WriteNewDetailsLog(AccountingSystemEnum system, int logID, string log, AccountSystemLogTypeEnum logType)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("DECLARE @maxDLogID int");
            sb.AppendLine($"SELECT @maxDLogID = ISNULL(MAX(DLogID) + 1, 0) FROM ACT_SYS_INTEGRATION_LOGMSG WHERE SYSTEM_CODE = {(int)system} AND LogID = '{logID}'");

            sb.AppendLine("INSERT INTO ACT_SYS_INTEGRATION_LOGMSG ");
            sb.AppendLine(" (");
            sb.AppendLine("     SYSTEM_CODE");
            sb.AppendLine("     , LogID");
            sb.AppendLine("     , DLogID");
            sb.AppendLine("     , LogType");
            sb.AppendLine("     , LogMsg");
            sb.AppendLine(" )");
            sb.AppendLine(" VALUES");
            sb.AppendLine(" (");
            sb.AppendLine($"     {(int)system}");
            sb.AppendLine($"     , '{logID}'");
            sb.AppendLine("     , @maxDLogID");
            sb.AppendLine($"     , '{(int)logType}'");
            sb.AppendLine($"     , '{log?.Replace("'", "''")}'");
            sb.AppendLine(" )");

            clsDBProcess.DBExec(sb.ToString());
        }

        /// <summary>
        /// Returns a DataTable with columns {EmpCode, EmpName}, with the employees whom has done actions in logs lists
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAuditEmployees()
        {
            DataTable dt = new DataTable();

            clsDBProcess.DBSelect("SELECT distinct EmpCode, dbo.F_GETEMPNAME(EmpCode) AS EmpName FROM ACT_SYS_INTEGRATION_LOG_H", dt, true, true);

            return dt;
        }

        /// <summary>
        /// Returns SaleLink and LastSaleAC_REGDATE for invoice entries whose header status is Done.
        /// RegDate is converted to style-112 text (yyyymmdd) and compared with ToHdateFormat of the
        /// bounds, so its time of day plays no part and BETWEEN includes both ends.
        /// </summary>
        public static DataTable GetSaleLinkOfDoneInvoices(DateTime from, DateTime to)
        {
            StringBuilder sb = new StringBuilder();
            DataTable dt = new DataTable();

            sb.AppendLine("SELECT SaleLink, LastSaleAC_REGDATE FROM ACT_SYS_INTEGRATION_LOG_INVOICE I");
            sb.AppendLine("JOIN ACT_SYS_INTEGRATION_LOG_H H ON H.SYSTEM_CODE = I.SYSTEM_CODE AND H.LOGID = I.LOGID");
            sb.AppendLine($"WHERE convert(varchar, RegDate,112)  BETWEEN '{from.ToHdateFormat()}' AND '{to.ToHdateFormat()}'");
            sb.AppendLine($"AND Status = {(int)AccountSystemLogStatusEnum.Done}");

            clsDBProcess.DBSelect(sb.ToString(), dt, true, true);

            return dt;
        }

        /// <summary>
        /// Unlike the invoice query, this one filters on the detail row's LastCUSTOMER_AC_REGDATE
        /// rather than on the header's RegDate; it still keeps only Done statuses.
        /// </summary>
        public static DataTable GetPaymentIDOfDonePayments(DateTime from, DateTime to)
        {
            StringBuilder sb = new StringBuilder();
            DataTable dt = new DataTable();

            sb.AppendLine("SELECT LocalPaymentID, LastCUSTOMER_AC_REGDATE FROM ACT_SYS_INTEGRATION_LOG_HA I");
            sb.AppendLine("JOIN ACT_SYS_INTEGRATION_LOG_H H ON H.SYSTEM_CODE = I.SYSTEM_CODE AND H.LOGID = I.LOGID");
            sb.AppendLine($"WHERE convert(varchar, LastCUSTOMER_AC_REGDATE,112)  BETWEEN '{from.ToHdateFormat()}' AND '{to.ToHdateFormat()}'");
            sb.AppendLine($"AND Status = {(int)AccountSystemLogStatusEnum.Done}");

            clsDBProcess.DBSelect(sb.ToString(), dt, true, true);

            return dt;
        }
    }
}
