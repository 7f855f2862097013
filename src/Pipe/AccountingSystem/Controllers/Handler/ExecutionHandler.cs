/*
 * Reports each step of accounting-system work (invoice insert, payment method change, refund,
 * void, item insert, house account payment) to an ILogger, to an optional event listener and,
 * where a log ID is given, to the log tables behind AccountingSystemLogRepository. Every public
 * and internal method builds a message and passes it through OnExecutionChanged. Methods that take
 * a log ID also add a detail row, and a Done or Failed status also updates the log entry itself. A
 * run starts with one of the Started or Begin methods, which open an InProgress entry and return
 * its ID; that ID is then passed to the later step, done and error calls. Most error methods
 * return an exception for the caller to throw, but a few throw it themselves.
 */
using System;
using POPsAPI.Helper;
using POPsAPI.Loggers;
using Models.Enum;
using Models.IntegrationAccSystem.ControllerInterfaces;
using Models.IntegrationAccSystem.DataModels;
using Models.IntegrationAccSystem.Enum;
using Models.IntegrationAccSystem.Exceptions;
using Models;
using POPsAPI.Repositories;

namespace POPsAPI.Pipe.AccountingSystem.Controllers.Handler
{
    public class ExecutionHandler
    {
        /// <summary>
        /// Optional subscriber, told of each message after it has been logged; when null, only the
        /// logger and the repository see the messages.
        /// </summary>
        private readonly EventHandler<ExecutionArgs> _executionChanged;
        /// <summary>
        /// Supplies the SystemType that tags every repository write and every event, and serves as
        /// the event sender.
        /// </summary>
        private readonly BaseController _controller;
        private readonly ILogger _logger;

        public ExecutionHandler(BaseController controller, ILogger logger, EventHandler<ExecutionArgs> executionHandler)
        {
            _controller = controller;
            _logger = logger;
            _executionChanged = executionHandler;
        }

        /// <summary>
        /// Writes to the logger before raising the event, so the message is logged even if a
        /// listener throws. The null-conditional invoke makes the listener optional.
        /// </summary>
        private void OnExecutionChanged(String msg, AccountSystemLogTypeEnum logType)
        {
            _logger.WriteLog(msg, logType);
            _executionChanged?.Invoke(_controller, new ExecutionArgs(logType, msg, _controller.SystemType));
        }

        /// <summary>
        /// Always appends a detail row for logID, but updates the invoice log entry only when
        /// saleID is present and the status is final (Done or Failed). For example, an InProgress
        /// call writes only the detail row. A Done call also stores the local check link, the
        /// invoice reference, the sale's TAMT and amtInAccount. A Failed call stores the same
        /// fields, but null in place of the invoice reference.
        /// </summary>
        private void WriteToInvoiceLog(int logID, String msg, AccountSystemLogTypeEnum logType, AccountSystemLogStatusEnum logStatus, SaleIDAccounting saleID, double? amtInAccount = null)
        {
            if(null != saleID && (logStatus == AccountSystemLogStatusEnum.Done || logStatus == AccountSystemLogStatusEnum.Failed))
            {
                AccountingSystemLogRepository.WriteToInvoiceLog(_controller.SystemType, logID, logStatus, saleID.ToLocalCheckLink(), logStatus == AccountSystemLogStatusEnum.Done ? saleID.InvoiceRef : null, saleID.SaleID.TAMT, amtInAccount);
            }
            AccountingSystemLogRepository.WriteNewDetailsLog(_controller.SystemType, logID, msg, logType);
        }

        /// <summary>
        /// Same pattern as WriteToInvoiceLog, for house account payments. The entry is updated only
        /// for a non-null paymentID with Done or Failed status, and the accounting reference is
        /// stored only on Done. The detail row is written in every case.
        /// </summary>
        private void WriteToHousePaymentLog(int logID, String msg, AccountSystemLogTypeEnum logType, AccountSystemLogStatusEnum logStatus, HAPaymentID paymentID)
        {
            if(null != paymentID)
            {
                if (logStatus == AccountSystemLogStatusEnum.Done || logStatus == AccountSystemLogStatusEnum.Failed)
                {
                    AccountingSystemLogRepository.WriteToHouseAccountLog(_controller.SystemType, logID, logStatus, paymentID.ToLocalRef(), logStatus == AccountSystemLogStatusEnum.Done ? paymentID.ToAccountingRef() : null);
                }
            }
            AccountingSystemLogRepository.WriteNewDetailsLog(_controller.SystemType, logID, msg, logType);
        }

        /// <summary>
        /// Opens a house account log entry in InProgress state and records the opening message as
        /// its first detail. The returned ID must be kept and passed to the later calls for the
        /// same payment.
        /// </summary>
        private int CreateNewPaymentLog(String msg, AccountSystemLogTypeEnum logType, AccountSystemLogOperationEnum operation, HAPaymentID paymentID)
        {
            int logID = AccountingSystemLogRepository.CreateHouseAccountLogEntry(_controller.SystemType, operation, AccountSystemLogStatusEnum.InProgress, paymentID);
            AccountingSystemLogRepository.WriteNewDetailsLog(_controller.SystemType, logID, msg, logType);
            return logID;
        }

        /// <summary>
        /// Invoice counterpart of CreateNewPaymentLog; the operation passed in (Insert, Update,
        /// Refund or Void) records which workflow opened the entry.
        /// </summary>
        private int CreateNewInvoiceLog(String msg, AccountSystemLogTypeEnum logType, AccountSystemLogOperationEnum operation, SaleIDAccounting saleID)
        {
            int logID = AccountingSystemLogRepository.CreateInvoiceLogEntry(_controller.SystemType, operation, AccountSystemLogStatusEnum.InProgress, saleID);
            AccountingSystemLogRepository.WriteNewDetailsLog(_controller.SystemType, logID, msg, logType);
            return logID;
        }

        /// <summary>
        /// Returns the exception instead of throwing it, leaving the caller to decide whether to
        /// throw. No log ID is involved, so the repository is not written.
        /// </summary>
        public Exception ItemDoesNotExistsInAcccountingSystem(string itemType)
        {
            String message = $"Failed: There's some {itemType} item(s) are not exists in the target accounting system";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
            return new Exception(message);
        }

        /// <summary>
        /// The message embeds the sale through its ToString, plus the remote status code and text.
        /// Only the logger and the listener receive it; the invoice log entry keeps its current
        /// status.
        /// </summary>
        public Exception InvoiceInsertFailedInAccountingSystem(int logID, String statusCode, String statusMsg, SaleIDAccounting saleIDAccounting)
        {
            String message = $"Error while inserting invoice: #{saleIDAccounting}\n{statusCode} ({statusMsg})";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            return new Exception(message);
        }

        /// <summary>
        /// Overload for a failure with no status detail; like the status-code overload, it writes
        /// nothing to the repository.
        /// </summary>
        public Exception InvoiceInsertFailedInAccountingSystem(int logID, SaleIDAccounting saleIDAccounting)
        {
            String message = $"Unknown while inserting invoice: #{saleIDAccounting.ToLocalCheckLink()}";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            return new Exception(message);
        }

        /// <summary>
        /// Marks the invoice log entry Failed, then returns the caught exception itself rather than
        /// a new one, so a caller that throws it keeps the original type.
        /// </summary>
        public Exception InvoiceInsertFailedInAccountingSystem(int logID, SaleIDAccounting saleIDAccounting, Exception ex)
        {
            String message = $"Error while inserting invoice: #{saleIDAccounting.ToLocalCheckLink()}\n{ex.Message}";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.Failed, saleIDAccounting);
            return ex;
        }

        /// <summary>
        /// Reports the exception's message and then throws that same exception, so control goes
        /// back to the caller only through the throw.
        /// </summary>
        internal Exception GeneralFailed(Exception ex)
        {
            OnExecutionChanged(ex.Message, AccountSystemLogTypeEnum.Error);
            throw ex;
        }

        /// <summary>
        /// Only the item name goes into the message; no status code or log ID is involved.
        /// </summary>
        internal Exception ItemServiceDoesntExists(string name1)
        {
            String message = "Error while processing item: " + name1;
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
            return new Exception(message);
        }

        /// <summary>
        /// Builds the message from the validation kind: NameExistsOrNameIsInvalid gives a fixed
        /// text, and any other kind leaves the message empty. The result is an
        /// ItemNotValidException, which callers can catch apart from the plain Exception used
        /// elsewhere.
        /// </summary>
        internal Exception InsertingItemServiceError(ItemNotValidException.NotValidType error)
        {
            String message = "";
            if (error == ItemNotValidException.NotValidType.NameExistsOrNameIsInvalid)
            {
                message += "Name already exists or Name is invalid";
            }
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Done);
            return new ItemNotValidException(message);
        }

        /// <summary>
        /// Closes an insert run. The Done status makes WriteToInvoiceLog store the invoice
        /// reference and amtInAccount on the log entry.
        /// </summary>
        public void InvoiceInsertedInAcccountingSystem(int logID, SaleIDAccounting saleIDAccounting, double amtInAccount)
        {
            string message = $"Invoice #{saleIDAccounting.ToLocalCheckLink()} has been inserted";
            var logType = AccountSystemLogTypeEnum.Done;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.Done, saleIDAccounting, amtInAccount);
        }

        /// <summary>
        /// The batch summary methods take no log ID, so they reach only the logger and the
        /// listener, not the repository.
        /// </summary>
        public void InvoiceAllInsertedInAcccountingSystem()
        {
            String message = "Insert all succeded";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Done);
        }

        public void InvoiceAllInsertedButHasFailInAcccountingSystem()
        {
            String message = "Invoices have been inserted, but some can not be inserted";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Done);
        }

        internal void InvoiceAllFailedInAcccountingSystem()
        {
            String message = "Failed to insert all invoices";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Done);
        }

        internal void ItemServiceInsertedInAccountingSystem(String name)
        {
            String message = "Item inserted: " + name;
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Done);
        }

        /// <summary>
        /// Single fetches are reported as InProgress, and the completed set, through
        /// InvoiceAllFetched, as Done.
        /// </summary>
        internal void InvoiceFetched(string refNum)
        {
            String message = "Invoice Fetched: " + refNum;
            OnExecutionChanged(message, AccountSystemLogTypeEnum.InProgress);
        }

        internal void InvoiceAllFetched(string items)
        {
            String message = "Invoice All Fetched: " + items;
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Done);
        }

        /// <summary>
        /// Start of an invoice insert: opens an InProgress log entry with operation Insert. The
        /// returned ID is what InvoiceProcessed, PaymentInserted,
        /// InvoiceInsertedInAcccountingSystem and the exception overload of the insert failure
        /// expect.
        /// </summary>
        internal int InvoiceInsertStarted(SaleIDAccounting saleIDAccounting)
        {
            string message = "Insert Invoice Strated";
            var logType = AccountSystemLogTypeEnum.Begin;
            OnExecutionChanged(message, logType);
            return CreateNewInvoiceLog(message, logType, AccountSystemLogOperationEnum.Insert, saleIDAccounting);

        }

        /// <summary>
        /// Intermediate step: with InProgress status only a detail row is added, and the log entry
        /// itself is not updated.
        /// </summary>
        internal void InvoiceProcessed(int logID, SaleIDAccounting saleID)
        {
            String message = $"Invoice processed: #{saleID.ToLocalCheckLink()}";
            var logType = AccountSystemLogTypeEnum.InProgress;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.InProgress, saleID);
        }

        /// <summary>
        /// The message shows the payment method code as converted by Util.PayTypeToStringType, not
        /// the raw code.
        /// </summary>
        internal Exception PaymentMethodInNotMapped(string paymentMethodCode)
        {
            string message = "Payment method is not mapped: " + Util.PayTypeToStringType(paymentMethodCode);
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
            return new Exception(message);
        }

        /// <summary>
        /// Overload without a log ID, so nothing is written to the repository; the house account
        /// overloads further down record their failure.
        /// </summary>
        internal Exception CannotInsertPayment(string paymentMethod, int statusCode, string statusMessage)
        {
            string message = $"Error while inserting payment: {paymentMethod}\n{statusCode} ({statusMessage})";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
            return new Exception(message);
        }

        /// <summary>
        /// Throws instead of returning. The PaymentException carries the caught exception as its
        /// inner exception, and the invoice log entry for logID is not updated here.
        /// </summary>
        internal Exception InvoicePaymentError(int logID, SaleIDAccounting sale, Exception ex)
        {
            String message = $"Payment error in invoice#: {sale.ToLocalCheckLink()}\n{ex.Message}";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            throw new PaymentException(message, ex);
        }

        internal void PaymentsIdsAllFetched(string ids)
        {
            String message = "Getting payments Ids ... " + ids + "Succeded";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Done);
        }

        /// <summary>
        /// Throws directly, so the caller gets control back only through the exception.
        /// </summary>
        internal Exception InvoiceNotFound(SaleIDAccounting sale)
        {
            string message = $"Invoice #{sale.ToLocalCheckLink()} not found in accounting system";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
            throw new Exception(message);
        }

        internal Exception ChangePaymentMethodError(SaleIDAccounting saleIdd)
        {
            string message = "Error while change payment method for invoice";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
            return new Exception(message);
        }

        /// <summary>
        /// Throws when the invoice has nothing to refund; no log entry is written.
        /// </summary>
        internal Exception NoItemsToRefund( SaleIDAccounting saleId)
        {
            string message = $"Invoice #{saleId.ToLocalCheckLink()} is empty and cannot be refund";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
            throw new Exception(message);
        }

        internal void PaymentsAllFetched(SaleIDAccounting saleAccounting)
        {
            string message = $"Invoice #{saleAccounting.ToLocalCheckLink()} payments fetched";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
        }

        /// <summary>
        /// Carries the remote status code and message. It takes no log ID, so the repository is not
        /// written.
        /// </summary>
        internal Exception CannotDeletePayment(SaleIDAccounting saleIDAccounting, int statusCode, string statusMessage)
        {
            string message = $"Error while deleting payment: {saleIDAccounting.ToLocalCheckLink()}\n{statusCode} ({statusMessage})";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
            return new Exception(message);
        }

        internal Exception CannotInsertItemService(string itemName, int statusCode, string statusMsg)
        {
            string message = $"Error while inseting item/service: {itemName}\n{statusCode} ({statusMsg})";
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
            return new Exception(message);
        }

        /// <summary>
        /// Recorded as InProgress, so the entry stays open until a Done or failure call for the
        /// same logID.
        /// </summary>
        internal void PaymentInserted(int logID, SaleIDAccounting saleIDAccounting)
        {
            string message = $"Payment for invoice #{saleIDAccounting.ToLocalCheckLink()} has been inserted";
            var logType = AccountSystemLogTypeEnum.InProgress;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.InProgress, saleIDAccounting);
        }

        /// <summary>
        /// Used when no non-taxable code can be found; the message asks the user to create one.
        /// </summary>
        internal Exception NonTaxableDosentExists()
        {
            string message = "Cannot determine the Non-Taxable Code, Please create one.";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            return new Exception(message);
        }

        /// <summary>
        /// Start of a payment method change: opens an invoice log entry with operation Update. The
        /// returned ID goes to the ChangePaymentMethod step methods and to CannotChangePayment.
        /// </summary>
        internal int ChangePaymentMethodBegin(SaleIDAccounting saleId)
        {
            string message = $"Changing payment method for invoice#: {saleId.ToLocalCheckLink()}";
            var logType = AccountSystemLogTypeEnum.Begin;
            OnExecutionChanged(message, logType);
            return CreateNewInvoiceLog(message, logType, AccountSystemLogOperationEnum.Update, saleId);
        }

        /// <summary>
        /// The delete and insert steps only add detail rows; they leave the entry status unchanged.
        /// </summary>
        internal void ChangePaymentMethodDeletePayments(int logID, SaleIDAccounting saleId)
        {
            string message = $"Delete Payments on invoice #{saleId.ToLocalCheckLink()}";
            var logType = AccountSystemLogTypeEnum.InProgress;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.InProgress, saleId);
        }

        internal void ChangePaymentMethodInsertPayments(int logID, SaleIDAccounting saleId)
        {
            string message = $"Insert Payments on invoice #{saleId.ToLocalCheckLink()}";
            var logType = AccountSystemLogTypeEnum.InProgress;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.InProgress, saleId);
        }

        /// <summary>
        /// Done status stores the invoice reference on the entry. The Failed status used by the
        /// next method stores null in its place.
        /// </summary>
        internal void ChangePaymentMethodDone(int logID, SaleIDAccounting saleId)
        {
            string message = $"Payments on invoice #{saleId.ToLocalCheckLink()} has been changed";
            var logType = AccountSystemLogTypeEnum.Done;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.Done, saleId);
        }

        internal void ChangePaymentMethodFailed(int logID, SaleIDAccounting saleId)
        {
            string message = $"Payments on invoice #{saleId.ToLocalCheckLink()} has been Failed";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.Failed, saleId);
        }

        /// <summary>
        /// Like ChangePaymentMethodFailed, but includes the remote status and returns an exception
        /// for the caller to throw.
        /// </summary>
        internal Exception CannotChangePayment(int logID, SaleIDAccounting saleId, int statusCode, string statusMessage)
        {
            string message = $"Error while changing invoice #{saleId}\n{statusCode} ({statusMessage})";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.Failed, saleId);
            return new Exception(message);
        }

        /// <summary>
        /// Opens a log entry with operation Refund; the returned ID links the delete, insert, done
        /// and error calls that follow.
        /// </summary>
        internal int RefundInvoiceStarted(SaleIDAccounting saleId)
        {
            string message = $"Refunding invoice#: {saleId.ToLocalCheckLink()}";
            var logType = AccountSystemLogTypeEnum.Begin;
            OnExecutionChanged(message, logType);
            return CreateNewInvoiceLog(message, logType, AccountSystemLogOperationEnum.Refund, saleId);
        }

        /// <summary>
        /// Overload without a status code; its message uses the sale's ToString instead of its
        /// local check link.
        /// </summary>
        internal Exception RefundInvoiceError( int logID,   SaleIDAccounting saleId)
        {
            string message = $"Error while refunding invoice #{saleId})";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.Failed, saleId);
            return new Exception(message);
        }

        internal void RefundInvoiceDeletePayments(int logID, SaleIDAccounting saleId)
        {
            string message = $"Delete Payments on invoice #{saleId.ToLocalCheckLink()}";
            var logType = AccountSystemLogTypeEnum.InProgress;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.InProgress, saleId);
        }

        internal void RefundInvoiceInsertPayments(int logID, SaleIDAccounting saleId)
        {
            string message = $"Insert Payments on invoice #{saleId.ToLocalCheckLink()}";
            var logType = AccountSystemLogTypeEnum.InProgress;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.InProgress, saleId);
        }

        /// <summary>
        /// Marks the refund entry Failed and records the remote status code and message.
        /// </summary>
        internal Exception RefundInvoiceError(int logID, SaleIDAccounting saleId, int statusCode, string statusMessage)
        {
            string message = $"Error while refund invoice ({saleId.ToLocalCheckLink()})\n{statusCode} ({statusMessage})";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.Failed, saleId);
            return new Exception(message);
        }

        /// <summary>
        /// Done status stores the invoice reference, closing the refund entry.
        /// </summary>
        internal void RefundInvoiceDone(int logID, SaleIDAccounting saleId)
        {
            string message = $"Refunding invoice #{saleId.ToLocalCheckLink()} has been done";
            var logType = AccountSystemLogTypeEnum.Done;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.Done, saleId);
        }

        /// <summary>
        /// Differs from the refund start in the operation it records, Void. The void run has a
        /// delete-payments step but no insert-payments step.
        /// </summary>
        internal int VoidInvoiceStarted(SaleIDAccounting saleId)
        {
            string message = $"Refunding invoice#: {saleId.ToLocalCheckLink()}";
            var logType = AccountSystemLogTypeEnum.Begin;
            OnExecutionChanged(message, logType);
            return CreateNewInvoiceLog(message, logType, AccountSystemLogOperationEnum.Void, saleId);
        }

        internal void VoidInvoiceDeletePayments(int logID, SaleIDAccounting saleId)
        {
            string message = $"Delete Payments on invoice #{saleId.ToLocalCheckLink()}";
            var logType = AccountSystemLogTypeEnum.InProgress;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.InProgress, saleId);
        }

        internal void VoidInvoiceDone(int logID, SaleIDAccounting saleId)
        {
            string message = $"Refunding invoice #{saleId.ToLocalCheckLink()} has been done";
            var logType = AccountSystemLogTypeEnum.Done;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.Done, saleId);
        }

        /// <summary>
        /// Both void error overloads mark the entry Failed. This one carries the remote status; the
        /// next carries the exception's full ToString text, stack trace included.
        /// </summary>
        internal Exception VoidInvoiceError(int logID, SaleIDAccounting saleId, int statusCode, string statusMessage)
        {
            string message = $"Error while voiding invoice/payment: {saleId.ToLocalCheckLink()}\n{statusCode} ({statusMessage})";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.Failed, saleId);
            return new Exception(message);
        }

        internal Exception VoidInvoiceError(int logID, SaleIDAccounting saleId, Exception ex)
        {
            String message = $"Error while voiding invoice/payment: {saleId}\n{ex.ToString()}";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message,logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.Failed, saleId);
            return new Exception(message);
        }

        /// <summary>
        /// Keeps the invoice entry InProgress, so no invoice reference is written and the entry is
        /// not closed here.
        /// </summary>
        internal void WaitForHouseAccountPayment(int logID, SaleIDAccounting saleId)
        {
            string message = $"House account payment has been inserted, The invoice: #{saleId} will remains open until the customer pays";
            var logType = AccountSystemLogTypeEnum.InProgress;
            OnExecutionChanged(message, logType);
            WriteToInvoiceLog(logID, message, logType, AccountSystemLogStatusEnum.InProgress, saleId);
        }

        /// <summary>
        /// Opens a house account log entry with operation HouseAccount and returns its ID for the
        /// inserted, error and balance calls below.
        /// </summary>
        internal int HouseAccountPaymentStarted(HAPaymentID paymentID)
        {
            string message = "Insert House Account Payment Started...";
            var logType = AccountSystemLogTypeEnum.Begin;
            OnExecutionChanged(message, logType);
            return CreateNewPaymentLog(message, logType, AccountSystemLogOperationEnum.HouseAccount, paymentID);
        }

        /// <summary>
        /// Done status stores the payment's accounting reference on the house account entry.
        /// </summary>
        internal void HouseAccountPaymentInserted(int logID, String payType, HAPaymentID paymentID, double amount)
        {
            String message = $"Payment ({payType}) has been inserted";
            var logType = AccountSystemLogTypeEnum.Done;
            OnExecutionChanged(message, logType);
            WriteToHousePaymentLog(logID, message, logType, AccountSystemLogStatusEnum.Done, paymentID);
        }

        /// <summary>
        /// House account overloads of CannotInsertPayment: both mark the entry Failed, and they
        /// differ only in whether the remote status is included.
        /// </summary>
        internal Exception CannotInsertPayment(int logID, string paymentMethod,  HAPaymentID paymentID)
        {
            string message = $"Error while inserting payment: {paymentMethod}";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            WriteToHousePaymentLog(logID, message, logType, AccountSystemLogStatusEnum.Failed, paymentID);
            return new Exception(message);
        }

        internal Exception CannotInsertPayment(int logID, string paymentMethod, HAPaymentID paymentID, int statusCode, string statusMessage)
        {
            string message = $"Error while inserting payment: {paymentMethod}\n{statusCode} ({statusMessage})";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
            WriteToHousePaymentLog(logID, message, logType, AccountSystemLogStatusEnum.Failed, paymentID);
            return new Exception(message);
        }

        /// <summary>
        /// Used when the customer has no remaining amount to pay against. The entry is marked
        /// Failed and the exception is returned for the caller to throw.
        /// </summary>
        internal Exception NoBalanceRemaningForCustomer(int logID, HAPaymentID paymentID)
        {
            string message = $"Cannot insert house account payment: The customer has no remaining amount";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, AccountSystemLogTypeEnum.Error);
            WriteToHousePaymentLog(logID, message, logType, AccountSystemLogStatusEnum.Failed, paymentID);
            return new Exception(message);
        }

        /// <summary>
        /// Marks the entry Failed, then throws a new exception whose message names the customer;
        /// the caught exception is not attached to it.
        /// </summary>
        internal Exception HouseAccountPaymentError(int logID, HAPaymentID paymentID, Exception ex)
        {
            String message = $"House Account payment to customer ({paymentID.CustomerName}) has been failed";
            var logType = AccountSystemLogTypeEnum.Error;
            OnExecutionChanged(message, logType);
            WriteToHousePaymentLog(logID, message, logType, AccountSystemLogStatusEnum.Failed, paymentID);
            throw new Exception(message);
        }
    }
}
