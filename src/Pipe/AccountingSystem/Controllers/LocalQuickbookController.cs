/*
 * Connects to a local QuickBooks Desktop company file through the QBFC 13 COM library and turns
 * sales, payments, customers and items into qbXML requests. Every public operation runs its work
 * as a lambda inside WrapRequest. WrapRequest opens a session when none is open, builds a fresh
 * message set at the highest qbXML version the host reports (capped at 6.0), and sets that set to
 * stop on the first error. It then runs the lambda and closes the session again. Operations that
 * call each other, such as InsertInvoice calling GetInvoice and InsertPayments, share one session
 * while the flag is set, but each gets its own message set. Results and failures go through
 * Handler, progress goes through ProgressHandler, and the data to send comes from DataBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZENMETOR.Util;
using Models;
using Models.Enum;
using Models.IntegrationAccSystem.DataModels;
using Models.IntegrationAccSystem.DataModels.Base;
using Models.IntegrationAccSystem.DataModels.Enum;
using Models.IntegrationAccSystem.DataModels.Other;
using Models.IntegrationAccSystem.Exceptions;
using Models.IntegrationAccSystem.ParametersEnum;
using Models.IntegrationAccSystem.SettingsModels;
using POPsAPI.Pipe.AccountingSystem.Controllers.Handler;
using QBFC13Lib;
namespace POPsAPI.Pipe.AccountingSystem.Controllers
{
    internal class LocalQuickbookController : BaseController<LocalConnectionSettings>
    {
        /// <summary>
        /// True between a successful Connect and the next Disconnect. WrapRequest reads it to tell
        /// an outermost call, which must open and close the session itself, from a nested call that
        /// reuses the session already open.
        /// </summary>
        bool sessionBegin = false;
        /// <summary>
        /// Reported to the base as an empty array, so this controller lists no characters as
        /// invalid.
        /// </summary>
        public override char[] NotValidChars => "".ToCharArray();
        public override short MaxValidCharCount => 25;
        public override byte DecimalFraction => 2;
        /// <summary>
        /// Points the base at QuickbooksItemClasses, the enum that InsertItem switches on and that
        /// GetSetupData returns as its last entry.
        /// </summary>
        public override Type ItemClassesEnum => typeof(QuickbooksItemClasses);

        /// <summary>
        /// Created anew by each Connect and left assigned after Disconnect, so a later automatic
        /// call always replaces it rather than reusing it.
        /// </summary>
        QBSessionManager sessionManager;
        /// <summary>
        /// Replaced on every WrapRequest call. Lambdas work on the instance passed as their
        /// parameter, so when a nested call replaces this field, the set the outer lambda is
        /// filling does not change.
        /// </summary>
        IMsgSetRequest requestSet;

        #region Initialization

        internal LocalQuickbookController(AccountingSystemEnum accountingSystem, BaseConfigSettings config, LocalConnectionSettings connectionSettings, string runOnPosID)
            : base(accountingSystem, config, connectionSettings, runOnPosID)
        {
            // Overrides the base's default timeout with 30 seconds.
            this.DefaultTimeoutPeriod = TimeSpan.FromSeconds(30);
        }

        /// <summary>
        /// Runs one unit of work against QuickBooks and returns its result. In automatic mode with
        /// no open session it connects, runs the lambda and disconnects. Otherwise, in manual mode
        /// or when nested inside another call, it reuses the open session. In both paths the lambda
        /// gets a new message set built for the host's supported version.
        /// </summary>
        T WrapRequest<T>(Func<QBSessionManager, IMsgSetRequest, T> request)
        {
            try
            {
                // Only an outermost call in automatic mode owns the session; nested calls take the
                // else branch because Connect has already set sessionBegin.
                if (!sessionBegin && !UseManualOpenCloseConnection)
                {
                    Connect();
                    // The version query is a round trip of its own and happens before every
                    // operation, nested ones included.
                    requestSet = getLatestMsgSetRequest(sessionManager, QBFCLatestVersion(sessionManager));
                    // With roeStop, QuickBooks stops processing the set at the first failing
                    // request, so later requests in the same set are not run when an earlier one
                    // fails.
                    requestSet.Attributes.OnError = ENRqOnError.roeStop;
                    var r = request(sessionManager, requestSet);
                    // Disconnect is reached only when the lambda returns normally; on an exception
                    // the catch below closes the session instead.
                    this.Disconnect();
                    return r;
                }
                else
                {
                    // In manual mode Connect must already have been called so that sessionManager
                    // exists; the session is left open for the caller.
                    requestSet = getLatestMsgSetRequest(sessionManager, QBFCLatestVersion(sessionManager));
                    requestSet.Attributes.OnError = ENRqOnError.roeStop;
                    return request(sessionManager, requestSet);
                }
            }
            catch (Exception ex)
            {
                // Closes the session only in automatic mode and only while one is open, so a
                // manual caller keeps control of its own session.
                if(sessionManager != null && !UseManualOpenCloseConnection && sessionBegin)
                {
                    this.Disconnect();
                }
                // Matched on the message text. The exception is then replaced by one pointing to
                // the QBFC 13 SDK download, with the same address placed in its HelpLink.
                if (ex.Message.Contains("0x80040154"))
                {
                    ex = new Exception("Quickbooks SDK (QBFC 13) is not installed, You can download it from the offical website\n\nhttps://developer.intuit.com/app/developer/qbdesktop/docs/get-started/download-and-install-the-sdk");
                    ex.HelpLink = "https://developer.intuit.com/app/developer/qbdesktop/docs/get-started/download-and-install-the-sdk";
                }
                // Every failure leaves this method wrapped by Handler.GeneralFailed, including the
                // Handler-built exceptions that lambdas throw.
                throw Handler.GeneralFailed(ex);
            }
        }

        /// <summary>
        /// Maps the host's highest qbXML version to the US request version, rounding down to a
        /// whole major version and never going above 6.0. For example, 13.0 gives 6.0, 5.5 gives
        /// 5.0 and 1.1 gives 1.1. Anything below 1.1 throws NotSupportedException, including the 0
        /// returned when the host lists no versions.
        /// </summary>
        private IMsgSetRequest getLatestMsgSetRequest(QBSessionManager sessionManager, double supportedVersion)
        {
            var majorVersion = (short)0;
            var minorVersion = (short)0;
            if (supportedVersion >= 6.0)
            {
                majorVersion = 6;
                minorVersion = 0;
            }
            else if (supportedVersion >= 5.0)
            {
                majorVersion = 5;
                minorVersion = 0;
            }
            else if (supportedVersion >= 4.0)
            {
                majorVersion = 4;
                minorVersion = 0;
            }
            else if (supportedVersion >= 3.0)
            {
                majorVersion = 3;
                minorVersion = 0;
            }
            else if (supportedVersion >= 2.0)
            {
                majorVersion = 2;
                minorVersion = 0;
            }
            // qbXML 1.1 is currently the base version
            else if (supportedVersion >= 1.1)
            {
                majorVersion = 1;
                minorVersion = 1;
            }
            else
            {
                majorVersion = 1;
                minorVersion = 0;
                throw new NotSupportedException("It seems that you are running QuickBooks 2002 Release 1. " +
                    "We strongly recommend that you use QuickBooks' online update feature to obtain the latest " +
                    "fixes and enhancements");
            }

            // The country code is fixed to US whatever the company file.
            return sessionManager.CreateMsgSetRequest("US", majorVersion, minorVersion);
        }

        /// <summary>
        /// Asks the host which qbXML versions it supports and returns the largest as a number. It
        /// builds a 1.0 set, the lowest version, so the host query can be sent before the real
        /// version is known.
        /// </summary>
        private double QBFCLatestVersion(QBSessionManager SessionManager)
        {
            IMsgSetRequest requestSet = SessionManager.CreateMsgSetRequest("US", 1, 0);
            //With CreateMsgSetRequest() you create the object that is use to contain any requests you are sending to QuickBooks.This is the “carrier” for the QBXML requests being sent to QuickBooks.
            ////You can call the CreateMsgSetRequest() method several ways, but in most situations, you should create an object with the same country and version number as the QuickBooks with which you are communicating.To determine the major and minor version numbers of the QBXML that QuickBooks supports, call the AppendHostQueryRq() method(found in the Host Aggregate) with every new session you create.
            requestSet.AppendHostQueryRq();
            // Sent on its own, so it never mixes with the operation's requests.
            IMsgSetResponse responseSet = SessionManager.DoRequests(requestSet);
            requestSet.ClearRequests();

            // Assumes the first response detail is an IHostRet; the explicit cast throws if it is
            // of another type.
            IBSTRList qbXMLSupportedVersions = ((IHostRet)responseSet.ResponseList.GetAt(0).Detail).SupportedQBXMLVersionList;
            //Get the currently highest supported version by QuickBooks
            double highestSupportedVersion = 0;

            int i;
            double versionNum;

            // A linear scan for the maximum; for example, a list of 1.0, 2.0 and 13.0 yields 13.0,
            // and an empty list leaves 0.
            for (i = 0; i <= qbXMLSupportedVersions.Count - 1; i++)
            {
                versionNum = Convert.ToDouble(qbXMLSupportedVersions.GetAt(i));
                if (versionNum > highestSupportedVersion)
                {
                    highestSupportedVersion = versionNum;
                }
            }

            return highestSupportedVersion;
        }

        /// <summary>
        /// Reads the Name of every entry in the ret list at position index of a response set. The
        /// detail is typed dynamic, so one method reads the payment method, other charge and
        /// account lists alike. A null detail yields an empty array.
        /// </summary>
        private string[] GetStringArrayOfIRetList(IMsgSetResponse responseSet, int index)
        {
            List<string> list = new List<string>();
            dynamic response = responseSet.ResponseList.GetAt(index).Detail;
            if (response != null)
            {
                for (int i = 0; i < response.Count; i++)
                {
                    list.Add(response.GetAt(i).Name.GetValue());
                }
            }
            return list.ToArray();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Succeeds when WrapRequest can connect, query the host version and build a message set
        /// within the timeout. The lambda itself sends nothing and just returns true.
        /// </summary>
        public override void TestConnection()
        {
            RunIntoTimeoutHandler(() => WrapRequest((sessionManager, requestMsgSet) =>
                true));
        }

        public override void Connect()
        {
            // A new manager on each call; any earlier instance is dropped here without being
            // closed.
            sessionManager = new QBSessionManager();
            // Opens with an empty application ID and a fixed application name.
            sessionManager.OpenConnection("", "POPs Restaurant");
            // A null DataPath is passed as an empty string, and omDontCare accepts whichever open
            // mode QuickBooks offers.
            sessionManager.BeginSession(ConnectionSettings.DataPath ?? "", ENOpenMode.omDontCare);
            // Set only after both calls succeed, so if BeginSession fails the flag stays false and
            // WrapRequest's catch does not call Disconnect.
            sessionBegin = true;
        }

        public override void Disconnect()
        {
            // Errors from EndSession or CloseConnection are swallowed, and the finally clears the
            // flag either way, so the next automatic WrapRequest call reconnects.
            try
            {
                sessionManager?.EndSession();
                sessionManager?.CloseConnection();
            }
            catch { }
            finally
            {
                sessionBegin = false;
            }
        }

        /// <summary>
        /// Collects the lists a setup step needs in one session. The returned list holds, in this
        /// order, payment method names, other charge item names, account names, item names and the
        /// item class enum type, so readers of the list depend on these positions.
        /// </summary>
        public override List<object> GetSetupData()
        {
            return WrapRequest((sessionManager, requestMsgSet) =>
            {
                List<object> result = new List<object>();
                string[] payMethodsName;
                string[] otherChargesName;
                string[] accountsName, items;
                Type itemClassesType;
                //Get Payment methods
                requestMsgSet.AppendItemOtherChargeQueryRq();
                requestMsgSet.AppendPaymentMethodQueryRq();
                requestMsgSet.AppendAccountQueryRq();
                // GetItems runs as a nested WrapRequest on the open session with its own message
                // set, and it does so before this set is sent.
                items = GetItems();
                itemClassesType = ItemClassesEnum;
                IMsgSetResponse responseSet = sessionManager.DoRequests(requestMsgSet);
                payMethodsName = GetStringArrayOfIRetList(responseSet, 1);
                otherChargesName = GetStringArrayOfIRetList(responseSet, 0);
                accountsName = GetStringArrayOfIRetList(responseSet, 2);
                result.AddRange(new object[] { payMethodsName, otherChargesName, accountsName, items, itemClassesType });
                return result;
            });
        }

        /// <summary>
        /// Writes one sale as an invoice and returns its remaining balance as a boxed double. An
        /// invoice already present for the same date and reference is deleted in the same message
        /// set before the new one is added, so sending a sale again replaces its invoice rather
        /// than duplicating it. When insertPayment is true, payments are added afterwards.
        /// </summary>
        public override object InsertInvoice(SaleIDAccounting saleAccounting, bool insertPayment)
        {
            return WrapRequest((sessionManager, requestMsgSet) =>
            {
                // logId ties all Handler reports of this attempt together.
                int logId = this.Handler.InvoiceInsertStarted(saleAccounting);
                try
                {
                    ProgressHandler.Report(new InvoiceProgressData(0, saleAccounting));
                    // A nested GetInvoice call in the same session; null means no invoice matched
                    // the sale's date and reference.
                    var v = GetInvoice(saleAccounting) as IInvoiceRet;
                    if (v != null)
                    {
                        // Appended before the add, so under roeStop a failed delete keeps the add
                        // from running.
                        var invoiceDel = requestMsgSet.AppendTxnDelRq();
                        invoiceDel.TxnID.SetValue(v.TxnID.GetValue());
                        invoiceDel.TxnDelType.SetValue(ENTxnDelType.tdtInvoice);
                    }
                    var invoiceAdd = requestMsgSet.AppendInvoiceAddRq();
                    var dataInvoice = DataBuilder.MakeInvoice(saleAccounting);
                    invoiceAdd.TxnDate.SetValue(dataInvoice.Date);
                    invoiceAdd.RefNumber.SetValue(dataInvoice.InvoiceNumber);
                    invoiceAdd.Memo.SetValue(dataInvoice.Memo);
                    // The customer is referenced by the ListID that GetCachedCustomer returns for
                    // the invoice's customer code.
                    invoiceAdd.CustomerRef.ListID.SetValue(GetCachedCustomer(dataInvoice.CustomerCode));
                    foreach (var dataLine in dataInvoice.Lines)
                    {
                        var invoiceLine = invoiceAdd.ORInvoiceLineAddList.Append().InvoiceLineAdd;
                        // InsertInvoiceLine throws when a line has no item reference or no
                        // non-taxable code is cached, which aborts the whole invoice before
                        // anything is sent.
                        InsertInvoiceLine(invoiceLine, dataLine);
                    }

                    ProgressHandler.Report(new InvoiceProgressData(50, saleAccounting));
                    var responseSet = sessionManager.DoRequests(requestMsgSet);
                    if (responseSet.ResponseList != null)
                    {
                        // The last response belongs to the InvoiceAdd when both requests ran. If
                        // the delete failed under roeStop, the last response is the delete's, and
                        // its non-zero status leads to the failure branch.
                        var response = responseSet.ResponseList.GetAt(responseSet.ResponseList.Count - 1);
                        if (response.StatusCode == 0)
                        {
                            this.Handler.InvoiceProcessed(logId, saleAccounting);
                            IInvoiceRet result = response.Detail as IInvoiceRet;
                            // Payments are inserted only after the invoice is confirmed, through
                            // InsertPayments, which looks the invoice up again and applies each
                            // payment to its TxnID.
                            if (insertPayment)
                            {
                                try
                                {
                                    InsertPayments(logId, saleAccounting);
                                    this.Handler.PaymentInserted(logId, saleAccounting);
                                }
                                catch (Exception ex)
                                {
                                    throw Handler.InvoicePaymentError(logId, saleAccounting, ex);
                                }
                            }
                            // The balance logged and returned comes from the add response, so it
                            // is the amount open before the payments inserted just above.
                            this.Handler.InvoiceInsertedInAcccountingSystem(logId, saleAccounting, result.BalanceRemaining.GetValue());
                            return result.BalanceRemaining.GetValue();
                        }
                        else
                        {
                            throw Handler.InvoiceInsertFailedInAccountingSystem(logId, response.StatusCode.ToString(), response.StatusMessage, saleAccounting);
                        }
                    }
                    else
                    {
                        throw Handler.InvoiceInsertFailedInAccountingSystem(logId, saleAccounting);
                    }
                }
                catch (Exception ex)
                {
                    throw Handler.InvoiceInsertFailedInAccountingSystem(logId, saleAccounting, ex);
                }
                finally
                {
                    // Runs on success and failure alike, so progress for this sale always ends at
                    // 100.
                    ProgressHandler.Report(new InvoiceProgressData(100, saleAccounting));
                }
            });
        }

        /// <summary>
        /// Fills one invoice line from dataLine. The line is handled as dynamic so the same code
        /// fills an InvoiceLineAdd from InsertInvoice and an InvoiceLineMod from VoidInvoice and
        /// RefundInvoice. Rate, quantity, amount and identity are written only when present, and
        /// fields left unset stay out of the request.
        /// </summary>
        public override void InsertInvoiceLine(object invoiceLine, InvoiceLine dataLine)
        {
            // A blank item reference is reported by the line's type, because there is no item name
            // to report.
            if (string.IsNullOrWhiteSpace(dataLine.ItemRef))
            {
                throw Handler.ItemDoesNotExistsInAcccountingSystem(dataLine.Type.ToString());
            }

            (invoiceLine as dynamic).ItemRef.FullName.SetValue(dataLine.ItemRef);
            (invoiceLine as dynamic).Desc.SetValue(dataLine.Discription);
            if (dataLine.Rate != null)
            {
                (invoiceLine as dynamic).ORRatePriceLevel.Rate.SetValue(dataLine.Rate.Value);
            }
            if (dataLine.Qty != null)
            {
                (invoiceLine as dynamic).Quantity.SetValue(dataLine.Qty.Value);
            }
            if (dataLine.Amount != null)
            {
                (invoiceLine as dynamic).Amount.SetValue(dataLine.Amount.Value);
            }
            // Other1 carries the line's identity value when it has one.
            if (dataLine.Idenetity != null)
            {
                (invoiceLine as dynamic).Other1.SetValue(dataLine.Idenetity);
            }
            // Every line is marked with the non-taxable sales tax code. When none is cached, an
            // exception is thrown after the other fields of the line were already set.
            var nonTaxed = GetCachedNonTaxableCode();
            if (nonTaxed == null)
            {
                throw this.Handler.NonTaxableDosentExists();
            }

            (invoiceLine as dynamic).SalesTaxCodeRef.ListID.SetValue(nonTaxed);
        }

        /// <summary>
        /// Finds the invoice for a sale by limiting the query to transactions dated exactly on the
        /// sale's date (From and To are the same day) and to its reference number. It returns the
        /// first match as a boxed IInvoiceRet, or null when the list is missing or empty. Heavy
        /// adds line items to the result; Light, the default, leaves them out.
        /// </summary>
        public override object GetInvoice(SaleIDAccounting saleAccounting, InvoiceFetchParameters parameters = InvoiceFetchParameters.Light)
        {
            return WrapRequest((sessionManager, requestMsgSet) =>
            {
                IInvoiceQuery invoiceQuery = requestMsgSet.AppendInvoiceQueryRq();
                invoiceQuery.ORInvoiceQuery.InvoiceFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.FromTxnDate.SetValue(saleAccounting.Date);
                invoiceQuery.ORInvoiceQuery.InvoiceFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.ToTxnDate.SetValue(saleAccounting.Date);
                invoiceQuery.ORInvoiceQuery.InvoiceFilter.ORRefNumberFilter.RefNumberFilter.RefNumber.SetValue(saleAccounting.InvoiceRef);
                invoiceQuery.ORInvoiceQuery.InvoiceFilter.ORRefNumberFilter.RefNumberFilter.MatchCriterion.SetValue(ENMatchCriterion.mcStartsWith);
                invoiceQuery.ORInvoiceQuery.InvoiceFilter.ORRefNumberFilter.RefNumberFilter.MatchCriterion.SetValue(ENMatchCriterion.mcEndsWith);
                if(parameters == InvoiceFetchParameters.Heavy)
                {
                    invoiceQuery.IncludeLineItems.SetValue(true);
                }
                IMsgSetResponse responseSet = sessionManager.DoRequests(requestMsgSet);
                // Only the first response is read, because the set holds just this query.
                IInvoiceRetList invoiceRetList = responseSet.ResponseList.GetAt(0).Detail as IInvoiceRetList;
                if (invoiceRetList != null && invoiceRetList.Count > 0)
                {
                    return invoiceRetList.GetAt(0);
                }
                else
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Adds a sale's payments to its invoice in one message set. Payments are first grouped by
        /// PayCode with their Received amounts summed; for example, two cash payments of 10 and 5
        /// become one cash entry of 15. DataBuilder then decides for each group how much applies,
        /// given the balance still open and the refund flag. balanceRemaning is lowered after each
        /// appended payment so later groups see what is left.
        /// </summary>
        public override void InsertPayments(int logID, SaleIDAccounting sale, bool refund = false)
        {
            WrapRequest((sessionManager, requestMsgSet) =>
            {
                // A nested call; the invoice's customer, date, reference and TxnID are copied into
                // every payment added below.
                IInvoiceRet invoice = (IInvoiceRet)GetInvoice(sale);
                var payments = DataBuilder.MakePaymentsMethod(sale);
                // Each element is a pair of pay code and summed amount, read back by position in
                // the loop.
                var paymentsIE = payments.GroupBy(o => o.PayCode).Select(o => new object[] { o.Key, o.DefaultIfEmpty().Sum(a => a.Received) });
                double balanceRemaning = invoice.BalanceRemaining.GetValue();
                foreach (var payment in paymentsIE)
                {
                    string paymentPayCode = payment[0].ToString();
                    // The summed amount is passed through DataBuilder.ToControllerFraction before
                    // the amount due is computed.
                    double paymentReceived = DataBuilder.ToControllerFraction((double)payment[1]);
                    double paymentValue = DataBuilder.MakePaymentAmountDue(payments, paymentReceived, balanceRemaning, refund);
                    // A group whose computed amount is zero or negative produces no request.
                    if (paymentValue > 0)
                    {
                        //PaymentsMethod
                        var paymentMethodName = ConfigurationSettings.MappingConfig.PaymentsMethod.SingleOrDefault(o => o.Key == paymentPayCode)?.Value;
                        if (!string.IsNullOrWhiteSpace(paymentMethodName))
                        {
                            var recvPayment = requestMsgSet.AppendReceivePaymentAddRq();
                            recvPayment.CustomerRef.ListID.SetValue(invoice.CustomerRef.ListID.GetValue());
                            recvPayment.TxnDate.SetValue(invoice.TxnDate.GetValue());
                            recvPayment.RefNumber.SetValue(invoice.RefNumber.GetValue());
                            recvPayment.PaymentMethodRef.FullName.SetValue(paymentMethodName);
                            recvPayment.TotalAmount.SetValue(Math.Abs(paymentValue));
                            // Applies the amount explicitly to this invoice's transaction rather
                            // than to the customer's open invoices in general.
                            var appliedToTxn = recvPayment.ORApplyPayment.AppliedToTxnAddList.Append();
                            appliedToTxn.TxnID.SetValue(invoice.TxnID.GetValue());
                            appliedToTxn.PaymentAmount.SetValue(Math.Abs(paymentValue));
                            // Lowers the open balance by what was just applied, so the next
                            // group's amount due is computed against the remainder.
                            balanceRemaning -= paymentValue;
                        }
                        else if (paymentPayCode == "PY104")
                        {
                            this.Handler.WaitForHouseAccountPayment(logID, sale);
                        }
                        else
                        {
                            throw Handler.PaymentMethodInNotMapped(paymentPayCode);
                        }
                    }
                }
                // All appended payments go in one round trip, and with roeStop processing halts at
                // the first rejected one.
                IMsgSetResponse responseSet = sessionManager.DoRequests(requestMsgSet);
                if (responseSet.ResponseList != null)
                {
                    for (int i = 0; i < responseSet.ResponseList.Count; i++)
                    {
                        var response = responseSet.ResponseList.GetAt(i);

                        // A rejected payment throws through Handler.CannotInsertPayment with its
                        // status and message. Payments earlier in the set that QuickBooks accepted
                        // are not undone here.
                        if (response.StatusCode != 0)
                        {
                            throw Handler.CannotInsertPayment(payments[i].ToString(), response.StatusCode, response.StatusMessage);
                        }
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Posts a house account customer's payments against that customer's open balance rather
        /// than against one invoice. Each payment is handled on its own, without grouping by pay
        /// code, and QuickBooks is told to auto-apply it to open transactions. The customer's
        /// TotalBalance bounds the amounts. A balance of zero or less ends the operation before
        /// anything is sent.
        /// </summary>
        public override void InsertHouseAccountsPayments(HAPaymentID paymentID)
        {
            WrapRequest((sessionManager, requestMsgSet) =>
            {
                // Declared before the try so the catch can pass it to Handler; it is still 0 when
                // HouseAccountPaymentStarted itself throws.
                var logId = 0;
                try
                {
                    logId = this.Handler.HouseAccountPaymentStarted(paymentID);
                    var payments = DataBuilder.MakePaymentsMethodHouseAccount(paymentID);
                    ProgressHandler.Report(new PaymentProgressData(10, paymentID));
                    // A nested GetCustomer call; the balance comes from the first customer whose
                    // name matches the code.
                    double balanceRemaning = ((ICustomerRet)GetCustomer(paymentID.CustomerCode)).TotalBalance.GetValue();
                    if (balanceRemaning <= 0)
                    {
                        // Thrown inside the try, so it reaches the caller wrapped by
                        // HouseAccountPaymentError.
                        throw Handler.NoBalanceRemaningForCustomer(logId, paymentID);
                    }
                    ProgressHandler.Report(new PaymentProgressData(20, paymentID));
                    foreach (var payment in payments)
                    {
                        // The full payment list is passed with this payment's amount, and
                        // balanceRemaning shrinks after each appended payment.
                        double paymentValue = DataBuilder.MakePaymentAmountDue(payments, payment.Received, balanceRemaning, false);
                        if (paymentValue > 0)
                        {
                            //PaymentsMethod
                            var paymentMethodName = ConfigurationSettings.MappingConfig.PaymentsMethod.SingleOrDefault(o => o.Key == payment.PayCode)?.Value;
                            if (!string.IsNullOrWhiteSpace(paymentMethodName))
                            {
                                var recvPayment = requestMsgSet.AppendReceivePaymentAddRq();
                                // The customer is referenced through the cached ListID, while the
                                // balance above came from a fresh query.
                                recvPayment.CustomerRef.ListID.SetValue(GetCachedCustomer(paymentID.CustomerCode));
                                recvPayment.TxnDate.SetValue(payment.PaymentDateTime);
                                // The reference comes from the payment ID, and the memo holds the
                                // single payment's ID, which GetPaymentIDs later returns as Memo.
                                recvPayment.RefNumber.SetValue(paymentID.ToAccountingRef());
                                recvPayment.PaymentMethodRef.FullName.SetValue(paymentMethodName);
                                recvPayment.TotalAmount.SetValue(Math.Abs(paymentValue));
                                recvPayment.Memo.SetValue(payment.ToID());
                                // IsAutoApply lets QuickBooks spread the amount over the
                                // customer's open invoices.
                                recvPayment.ORApplyPayment.IsAutoApply.SetValue(true);
                                balanceRemaning -= paymentValue;
                            }
                            else
                            {
                                throw Handler.PaymentMethodInNotMapped(payment.PayCode);
                            }
                        }
                    }
                    ProgressHandler.Report(new PaymentProgressData(50, paymentID));
                    IMsgSetResponse responseSet = sessionManager.DoRequests(requestMsgSet);
                    if (responseSet.ResponseList != null)
                    {
                        for (int i = 0; i < responseSet.ResponseList.Count; i++)
                        {
                            var response = responseSet.ResponseList.GetAt(i);

                            // A success is logged with the total QuickBooks recorded. A success
                            // whose detail is not an IReceivePaymentRet throws, and so does any
                            // non-zero status.
                            if (response.StatusCode == 0)
                            {
                                var result = response.Detail as IReceivePaymentRet;
                                if (result != null)
                                {
                                    this.Handler.HouseAccountPaymentInserted(logId, payments[i].ToString(), paymentID, result.TotalAmount.GetValue());
                                }
                                else
                                {
                                    throw Handler.CannotInsertPayment(logId, payments[i].ToString(), paymentID);
                                }
                            }
                            else
                            {
                                throw Handler.CannotInsertPayment(logId, payments[i].ToString(), paymentID, response.StatusCode, response.StatusMessage);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every exception in the try reaches the caller wrapped by
                    // HouseAccountPaymentError, including the Handler-built ones above.
                    throw Handler.HouseAccountPaymentError(logId, paymentID, ex);
                }
                finally
                {
                    ProgressHandler.Report(new PaymentProgressData(100, paymentID));
                }
                return true;
            });
        }

        /// <summary>
        /// Adds a customer whose QuickBooks name is the customer code and returns the new ListID.
        /// Last name, phone and mobile are set only when not blank. A non-zero status becomes an
        /// InvalidOperationException carrying QuickBooks' message, which WrapRequest then wraps
        /// through Handler.GeneralFailed.
        /// </summary>
        public override string InsertCustomer(Customer customer)
        {
            return WrapRequest((sessionManager, requestMsgSet) =>
            {
                ICustomerAdd customerAdd = requestMsgSet.AppendCustomerAddRq();
                customerAdd.Name.SetValue(customer.CustomerCode);
                if (!string.IsNullOrWhiteSpace(customer.LastName))
                {
                    customerAdd.LastName.SetValue(customer.LastName);
                }
                if (!string.IsNullOrWhiteSpace(customer.Phone))
                {
                    customerAdd.Phone.SetValue(customer.Phone);
                }
                if (!string.IsNullOrWhiteSpace(customer.Mobile))
                {
                    customerAdd.Mobile.SetValue(customer.Mobile);
                }
                var response = sessionManager.DoRequests(requestMsgSet).ResponseList.GetAt(0);
                if (response.StatusCode == 0)
                {
                    // Null when the detail is not an ICustomerRet or carries no ListID.
                    return (response.Detail as ICustomerRet)?.ListID?.GetValue();
                }
                else
                {
                    throw new InvalidOperationException("Error while adding customer. Error Msg: " + response.StatusMessage);
                }
            });
        }

        /// <summary>
        /// Looks the customer up with its code as the name and returns the ListID of the first
        /// match. When the query returns no list, it adds the customer through a nested
        /// InsertCustomer in the same session.
        /// </summary>
        public override string GetOrInsertCustomer(Customer customer)
        {
            return WrapRequest((sessionManager, requestMsgSet) =>
            {
                ICustomerQuery customerQuery = requestMsgSet.AppendCustomerQueryRq();
                ICustomerListFilter customerFilter = customerQuery.ORCustomerListQuery.CustomerListFilter;
                customerFilter.ORNameFilter.NameFilter.Name.SetValue(customer.CustomerCode);
                customerFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcContains);
                customerFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcEndsWith);
                customerFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcStartsWith);
                var custRetList = sessionManager.DoRequests(requestMsgSet).ResponseList.GetAt(0).Detail as ICustomerRetList;
                if (custRetList != null)
                {
                    // Only the first entry of the list is used when several customers match the
                    // name filter.
                    return custRetList.GetAt(0).ListID.GetValue();
                }
                else
                {
                    return InsertCustomer(customer);
                }
            });
        }

        /// <summary>
        /// Returns the full names of all service, inventory and non-inventory items, in that order,
        /// from three queries sent in one round trip. A list whose detail is null adds nothing, so
        /// a file without items yields an empty array.
        /// </summary>
        public override string[] GetItems()
        {
            return WrapRequest((sessionManager, requestMsgSet) =>
            {
                List<string> result = new List<string>();
                requestMsgSet.AppendItemServiceQueryRq();
                requestMsgSet.AppendItemInventoryQueryRq();
                requestMsgSet.AppendItemNonInventoryQueryRq();
                IMsgSetResponse responseSet = sessionManager.DoRequests(requestMsgSet);

                //Ready Services
                dynamic items = responseSet.ResponseList.GetAt(0).Detail as IItemServiceRetList;
                if (items != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        result.Add(items.GetAt(i).FullName.GetValue());
                    }
                }
                //Ready Inventory Items (Product)
                items = responseSet.ResponseList.GetAt(1).Detail as IItemInventoryRetList;
                if (items != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        result.Add(items.GetAt(i).FullName.GetValue());
                    }
                }
                //Ready NonInventory Items (Product)
                items = responseSet.ResponseList.GetAt(2).Detail as IItemNonInventoryRetList;
                if (items != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        result.Add(items.GetAt(i).FullName.GetValue());
                    }
                }

                return result.ToArray();
            });
        }

        /// <summary>
        /// Creates a QuickBooks item for the menu item named itemName as a service, inventory or
        /// non-inventory item, depending on itemClass. accountsName is read by position. Service
        /// and non-inventory items use entry 0 as their sales account. Inventory items need three
        /// entries: income at 0, asset at 1 and cost of goods sold at 2.
        /// </summary>
        public override void InsertItem(string itemName, string[] accountsName, Enum itemClass)
        {
            WrapRequest((sessionManager, requestMsgSet) =>
            {
                MenuItem item = DataBuilder.MakeMenuItem(itemName);
                // An unknown menu item throws before anything is appended.
                if (item == null)
                {
                    throw Handler.ItemServiceDoesntExists(itemName);
                }

                // Unboxes the Enum parameter through object as QuickbooksItemClasses; a value with
                // no matching case appends no request.
                switch ((QuickbooksItemClasses)(object)itemClass) //Intenationaly
                {
                    case QuickbooksItemClasses.Service:
                        var itemServiceAdd = requestMsgSet.AppendItemServiceAddRq();
                        itemServiceAdd.Name.SetValue(item.Name);
                        itemServiceAdd.ORSalesPurchase.SalesOrPurchase.AccountRef.FullName.SetValue(accountsName[0]);
                        itemServiceAdd.ORSalesPurchase.SalesOrPurchase.ORPrice.Price.SetValue(item.Price);
                        break;
                    case QuickbooksItemClasses.Inventory:
                        var itemInventoryAdd = requestMsgSet.AppendItemInventoryAddRq();
                        itemInventoryAdd.Name.SetValue(item.Name);
                        itemInventoryAdd.SalesPrice.SetValue(item.Price);
                        itemInventoryAdd.IncomeAccountRef.FullName.SetValue(accountsName[0]);
                        itemInventoryAdd.AssetAccountRef.FullName.SetValue(accountsName[1]);
                        itemInventoryAdd.COGSAccountRef.FullName.SetValue(accountsName[2]);
                        break;
                    case QuickbooksItemClasses.NonInventory:
                        var itemNonInventoryAdd = requestMsgSet.AppendItemNonInventoryAddRq();
                        itemNonInventoryAdd.Name.SetValue(item.Name);
                        itemNonInventoryAdd.ORSalesPurchase.SalesOrPurchase.AccountRef.FullName.SetValue(accountsName[0]);
                        itemNonInventoryAdd.ORSalesPurchase.SalesOrPurchase.ORPrice.Price.SetValue(item.Price);
                        break;
                }

                // Only the first response is checked, as at most one add was appended.
                var responseList = sessionManager.DoRequests(requestMsgSet).ResponseList;
                if (responseList != null && responseList.Count > 0)
                {
                    int statusCode = responseList.GetAt(0).StatusCode;
                    string statusMessege = responseList.GetAt(0).StatusMessage;
                    // Status 3100 is reported as a NotValid item error; any other non-zero status
                    // goes to CannotInsertItemService with its code and message.
                    if (statusCode == 3100)
                    {
                        throw Handler.InsertingItemServiceError(ItemNotValidException.NotValidType.NotValid);
                    }
                    else if (statusCode != 0)
                    {
                        throw this.Handler.CannotInsertItemService(itemName, statusCode, statusMessege);
                    }
                    else
                    {
                        this.Handler.ItemServiceInsertedInAccountingSystem(item.Name);
                    }
                }
                else
                {
                    throw Handler.InsertingItemServiceError(ItemNotValidException.NotValidType.CannotInsert);
                }
                return true;
            });
        }

        /// <summary>
        /// Lists the sales behind all invoices dated between from and to. Each invoice's reference
        /// goes through InvoiceRefToCheckNumber, and invoices whose reference gives null are
        /// skipped. The Other field, which VoidInvoice, RefundInvoice and
        /// ChangeInvoicePaymentMethod fill with a SQL datetime text, becomes LastUpdate.
        /// </summary>
        public override SaleIDAccounting[] GetAllInvoicesRef(DateTime from, DateTime to)
        {
            return WrapRequest((sessionManager, requestMsgSet) =>
            {
                List<SaleIDAccounting> result = new List<SaleIDAccounting>();
                IInvoiceQuery invoiceQuery = requestMsgSet.AppendInvoiceQueryRq();
                invoiceQuery.ORInvoiceQuery.InvoiceFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.FromTxnDate.SetValue(from);
                invoiceQuery.ORInvoiceQuery.InvoiceFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.ToTxnDate.SetValue(to);
                var responseList = sessionManager.DoRequests(requestMsgSet).ResponseList;
                var invoiceRetList = responseList.GetAt(0).Detail as IInvoiceRetList;
                if (invoiceRetList != null)
                {
                    for (int i = 0; i < invoiceRetList.Count; i++)
                    {
                        var item = invoiceRetList.GetAt(i);
                        var invoceRef = InvoiceRefToCheckNumber(item.RefNumber?.GetValue());
                        var txnDate = item.TxnDate.GetValue();
                        // A missing Other value gives a null LastUpdate; text that DateTime.Parse
                        // cannot read throws and fails the whole listing through WrapRequest.
                        var lastUpdate = item.Other?.GetValue() == null ? null : (DateTime?)DateTime.Parse(item.Other.GetValue());
                        if (invoceRef != null)
                        {
                            SaleIDAccounting idAccounting = new SaleIDAccounting(txnDate, invoceRef)
                            {
                                LastUpdate = lastUpdate
                            };
                            result.Add(idAccounting);
                            this.Handler.InvoiceFetched(idAccounting.InvoiceRef);
                        }
                    }
                    // Skipped when the response carried no invoice list.
                    this.Handler.InvoiceAllFetched(string.Join(",", result.Select(o => o.InvoiceRef).ToArray()));
                }
                return result.ToArray();
            });
        }

        /// <summary>
        /// Returns the received payments that are applied to a transaction. When saleAccounting is
        /// given, they are filtered to the sale's date and reference; otherwise they are
        /// unfiltered. IncludeLineItems is needed so AppliedToTxnRetList is filled. Each result
        /// keeps the payment's date, its TxnID and the TxnID of the first transaction it was
        /// applied to. Payments applied to nothing are deleted as a side effect and left out of the
        /// result.
        /// </summary>
        public override PaymentID[] GetPaymentIDs(SaleIDAccounting saleAccounting = null)
        {
            return WrapRequest((sessionManager, requestMsgSet) =>
            {
                List<PaymentID> result = new List<PaymentID>();
                var paymentReceiveQuery = requestMsgSet.AppendReceivePaymentQueryRq();
                paymentReceiveQuery.IncludeLineItems.SetValue(true);
                if (saleAccounting != null)
                {
                    paymentReceiveQuery.ORTxnQuery.TxnFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.FromTxnDate.SetValue(saleAccounting.Date);
                    paymentReceiveQuery.ORTxnQuery.TxnFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.ToTxnDate.SetValue(saleAccounting.Date);
                    paymentReceiveQuery.ORTxnQuery.TxnFilter.ORRefNumberFilter.RefNumberFilter.RefNumber.SetValue(saleAccounting.InvoiceRef);
                    paymentReceiveQuery.ORTxnQuery.TxnFilter.ORRefNumberFilter.RefNumberFilter.MatchCriterion.SetValue(ENMatchCriterion.mcStartsWith);
                    paymentReceiveQuery.ORTxnQuery.TxnFilter.ORRefNumberFilter.RefNumberFilter.MatchCriterion.SetValue(ENMatchCriterion.mcEndsWith);
                }
                var responseList = sessionManager.DoRequests(requestMsgSet).ResponseList;
                var paymentReceiveRetList = responseList.GetAt(0).Detail as IReceivePaymentRetList;
                if (paymentReceiveRetList != null)
                {
                    for (int i = 0; i < paymentReceiveRetList.Count; i++)
                    {
                        var item = paymentReceiveRetList.GetAt(i);
                        // A payment with no applied transaction takes the else branch and is
                        // deleted.
                        if (item.AppliedToTxnRetList != null && item.AppliedToTxnRetList.Count > 0)
                        {
                            result.Add(new PaymentID(item.TxnDate.GetValue(), item.TxnID.GetValue(), item.AppliedToTxnRetList.GetAt(0).TxnID.GetValue())
                            {
                                Memo = item.Memo?.GetValue(),
                            });
                        }
                        else
                        {
                            // Clears the query already sent so only this delete goes in the round
                            // trip; the delete's response is not checked.
                            requestMsgSet.ClearRequests();
                            var txnDel = requestMsgSet.AppendTxnDelRq();
                            txnDel.TxnID.SetValue(item.TxnID.GetValue());
                            txnDel.TxnDelType.SetValue(ENTxnDelType.tdtReceivePayment);
                            sessionManager.DoRequests(requestMsgSet);
                        }
                    }
                }
                // Logs every returned payment as its date and payment ID.
                Handler.PaymentsIdsAllFetched(string.Join(",", result.Select(o => o.Date.ToHdateFormat() + ", " + o.PaymentId).ToArray()));
                return result.ToArray();
            });
        }

        /// <summary>
        /// Works like the sale overload but over a date range, and it also fills CustomerCode from
        /// the customer's full name.
        /// </summary>
        public override PaymentID[] GetPaymentIDs(DateTime from, DateTime to)
        {
            return WrapRequest((sessionManager, requestMsgSet) =>
            {
                List<PaymentID> result = new List<PaymentID>();
                var paymentReceiveQuery = requestMsgSet.AppendReceivePaymentQueryRq();
                paymentReceiveQuery.IncludeLineItems.SetValue(true);
                paymentReceiveQuery.ORTxnQuery.TxnFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.FromTxnDate.SetValue(from);
                paymentReceiveQuery.ORTxnQuery.TxnFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.ToTxnDate.SetValue(to);
                var responseList = sessionManager.DoRequests(requestMsgSet).ResponseList;
                var paymentReceiveRetList = responseList.GetAt(0).Detail as IReceivePaymentRetList;
                if (paymentReceiveRetList != null)
                {
                    for (int i = 0; i < paymentReceiveRetList.Count; i++)
                    {
                        var item = paymentReceiveRetList.GetAt(i);
                        if (item.AppliedToTxnRetList != null && item.AppliedToTxnRetList.Count > 0)
                        {
                            result.Add(new PaymentID(item.TxnDate.GetValue(), item.TxnID.GetValue(), item.AppliedToTxnRetList.GetAt(0).TxnID.GetValue())
                            {
                                Memo = item.Memo?.GetValue(),
                                CustomerCode = item.CustomerRef.FullName.GetValue(),
                            });
                        }
                        else
                        {
                            requestMsgSet.ClearRequests();
                            var txnDel = requestMsgSet.AppendTxnDelRq();
                            txnDel.TxnID.SetValue(item.TxnID.GetValue());
                            txnDel.TxnDelType.SetValue(ENTxnDelType.tdtReceivePayment);
                            sessionManager.DoRequests(requestMsgSet);
                        }
                    }
                }
                Handler.PaymentsIdsAllFetched(string.Join(",", result.Select(o => o.Date.ToHdateFormat() + ", " + o.PaymentId).ToArray()));
                return result.ToArray();
            });
        }

        /// <summary>
        /// Voids a sale by modifying its invoice rather than deleting it. New lines built by
        /// DataBuilder are appended, the memo and Other field are updated, and then all of the
        /// sale's payments are deleted. EditSequence and TxnID come from a fresh GetInvoice so the
        /// modification matches the invoice as QuickBooks currently holds it.
        /// </summary>
        public override void VoidInvoice(SaleIDAccounting saleId)
        {
            WrapRequest((sessionManager, requestMsgSet) =>
            {
                int logId = this.Handler.VoidInvoiceStarted(saleId);
                ProgressHandler.Report(new InvoiceProgressData(0, saleId));
                try
                {
                    IInvoiceRet invoice = (IInvoiceRet)GetInvoice(saleId);
                    VoidInvoice voidInvoice = DataBuilder.MakeVoidInvoiceLines(saleId);
                    var invoiceMod = requestMsgSet.AppendInvoiceModRq();
                    // InvoiceMod needs the current EditSequence together with the TxnID to
                    // identify the version being changed.
                    invoiceMod.EditSequence.SetValue(invoice.EditSequence.GetValue());
                    invoiceMod.TxnID.SetValue(invoice.TxnID.GetValue());
                    invoiceMod.Memo.SetValue(voidInvoice.Memo);
                    // Other receives the last update time as SQL datetime text, which
                    // GetAllInvoicesRef parses back into LastUpdate.
                    invoiceMod.Other.SetValue(voidInvoice.LastUpdate.ToSQLDatetime());

                    ProgressHandler.Report(new InvoiceProgressData(20, saleId));
                    foreach (var voidItem in voidInvoice.Lines)
                    {
                        var invoiceLine = invoiceMod.ORInvoiceLineModList.Append().InvoiceLineMod;
                        invoiceLine.TxnLineID.SetValue("-1"); //-1 is for create new line instead of update
                        InsertInvoiceLine(invoiceLine, voidItem);
                        if (voidItem.Type == InvoiceLineType.MenuItem)
                        {
                            // Set after InsertInvoiceLine, so it replaces the description that
                            // call wrote for menu item lines.
                            invoiceLine.Desc.SetValue("Void Item");
                        }
                    }
                    // The set holds only the InvoiceMod, so its response is at index 0.
                    var responseMsg = sessionManager.DoRequests(requestMsgSet).ResponseList.GetAt(0);
                    if (responseMsg.StatusCode == 0)
                    {
                        ProgressHandler.Report(new InvoiceProgressData(50, saleId));
                        // Payments are removed only after the invoice change is accepted; if
                        // removal fails, the invoice stays modified and the error surfaces as a
                        // void error.
                        DeletePayments(saleId);
                        ProgressHandler.Report(new InvoiceProgressData(70, saleId));
                        this.Handler.VoidInvoiceDeletePayments(logId, saleId);
                        this.Handler.VoidInvoiceDone(logId, saleId);
                    }
                    else
                    {
                        throw this.Handler.VoidInvoiceError(logId, saleId, responseMsg.StatusCode, responseMsg.StatusMessage);
                    }
                }
                catch (Exception ex)
                {
                    throw this.Handler.VoidInvoiceError(logId, saleId, ex);
                }
                finally
                {
                    ProgressHandler.Report(new InvoiceProgressData(100, saleId));
                }
                return true;
            });
        }

        /// <summary>
        /// Refunds a sale the same way VoidInvoice voids one: refund lines are appended to the
        /// invoice, the memo and Other field are updated, and the sale's payments are deleted.
        /// Payments are then inserted again with the refund flag when the amounts of the refund
        /// lines add up to more than zero. For example, lines of 10 and -4 plus one without an
        /// amount sum to 6, which triggers the reinsert.
        /// </summary>
        public override void RefundInvoice(SaleIDAccounting saleId)
        {
            WrapRequest((sessionManager, requestMsgSet) =>
            {
                int logId = this.Handler.RefundInvoiceStarted(saleId);
                ProgressHandler.Report(new InvoiceProgressData(0, saleId));
                try
                {
                    IInvoiceRet invoice = (IInvoiceRet)GetInvoice(saleId);
                    RefundInvoice refundInvoice = DataBuilder.MakeRefundInvoiceLines(saleId);
                    var invoiceMod = requestMsgSet.AppendInvoiceModRq();
                    invoiceMod.EditSequence.SetValue(invoice.EditSequence.GetValue());
                    invoiceMod.TxnID.SetValue(invoice.TxnID.GetValue());
                    invoiceMod.Other.SetValue(refundInvoice.LastUpdate.ToSQLDatetime());
                    invoiceMod.Memo.SetValue(refundInvoice.Memo);
                    ProgressHandler.Report(new InvoiceProgressData(20, saleId));
                    foreach (var refundItem in refundInvoice.Lines)
                    {
                        var invoiceLine = invoiceMod.ORInvoiceLineModList.Append().InvoiceLineMod;
                        invoiceLine.TxnLineID.SetValue("-1"); //-1 is for create new line instead of update
                        InsertInvoiceLine(invoiceLine, refundItem);
                        if (refundItem.RefundedMenuItem)
                        {
                            // Marks refunded menu item lines, replacing the description
                            // InsertInvoiceLine wrote.
                            invoiceLine.Desc.SetValue("Refund: Item");
                        }
                    }
                    var responseMsg = sessionManager.DoRequests(requestMsgSet).ResponseList.GetAt(0);
                    if (responseMsg.StatusCode == 0)
                    {
                        ProgressHandler.Report(new InvoiceProgressData(50, saleId));
                        DeletePayments(saleId);
                        this.Handler.RefundInvoiceDeletePayments(logId, saleId);
                        ProgressHandler.Report(new InvoiceProgressData(70, saleId));
                        // Lines without an amount are left out of the sum.
                        if (refundInvoice.Lines.Where(o => o.Amount.HasValue).DefaultIfEmpty().Sum(o => o.Amount.Value) > 0)
                        {
                            InsertPayments(logId, saleId, true);
                            this.Handler.RefundInvoiceInsertPayments(logId, saleId);
                        }
                        this.Handler.RefundInvoiceDone(logId, saleId);
                    }
                    else
                    {
                        throw this.Handler.RefundInvoiceError(logId, saleId, responseMsg.StatusCode, responseMsg.StatusMessage);
                    }
                }
                catch
                {
                    throw this.Handler.RefundInvoiceError(logId, saleId);
                }
                finally
                {
                    ProgressHandler.Report(new InvoiceProgressData(100, saleId));
                }
                return true;
            });
        }

        /// <summary>
        /// Replaces a sale's payments. Every existing payment is deleted, the current ones are
        /// inserted again, and the invoice's Other field is then set to the sale's last update
        /// time. The invoice is fetched only after the payments are replaced, so the EditSequence
        /// sent is the one current at that point.
        /// </summary>
        public override void ChangeInvoicePaymentMethod(SaleIDAccounting saleId)
        {
            WrapRequest((sessionManager, requestMsgSet) =>
            {
                int logId = this.Handler.ChangePaymentMethodBegin(saleId);
                ProgressHandler.Report(new InvoiceProgressData(0, saleId));
                try
                {
                    // Deletes in a nested call, so if InsertPayments fails next, the sale is left
                    // with no payments.
                    DeletePayments(saleId);
                    this.Handler.ChangePaymentMethodDeletePayments(logId, saleId);
                    ProgressHandler.Report(new InvoiceProgressData(50, saleId));
                    InsertPayments(logId, saleId);
                    this.Handler.ChangePaymentMethodInsertPayments(logId, saleId);
                    ProgressHandler.Report(new InvoiceProgressData(80, saleId));
                    IInvoiceRet invoice = (IInvoiceRet)GetInvoice(saleId);
                    var invoiceMod = requestMsgSet.AppendInvoiceModRq();
                    invoiceMod.EditSequence.SetValue(invoice.EditSequence.GetValue());
                    invoiceMod.TxnID.SetValue(invoice.TxnID.GetValue());
                    // Only the TxnID, EditSequence and Other field are sent, so lines and memo
                    // stay as they are.
                    invoiceMod.Other.SetValue(DataBuilder.GetLastUpdate(saleId).ToSQLDatetime());
                    var responseMsg = sessionManager.DoRequests(requestMsgSet).ResponseList.GetAt(0);
                    if (responseMsg.StatusCode == 0)
                    {
                        this.Handler.ChangePaymentMethodDone(logId, saleId);
                    }
                    else
                    {
                        throw this.Handler.CannotChangePayment(logId, saleId, responseMsg.StatusCode, responseMsg.StatusMessage);
                    }
                }
                catch
                {
                    // Logs the failure and rethrows the original exception unchanged, so
                    // WrapRequest sees its real cause.
                    this.Handler.ChangePaymentMethodFailed(logId, saleId);
                    throw;
                }
                finally
                {
                    ProgressHandler.Report(new InvoiceProgressData(100, saleId));
                }
                return true;
            });
        }

        /// <summary>
        /// Deletes each payment that GetPaymentIDs returns for the sale, one round trip per
        /// payment. The first rejected delete throws, leaving the earlier ones deleted. A sale with
        /// no payments sends no delete.
        /// </summary>
        public override void DeletePayments(SaleIDAccounting saleIDAccounting)
        {
            WrapRequest((sessionManager, requestMsgSet) =>
            {
                var payments = GetPaymentIDs(saleIDAccounting);
                foreach (var payment in payments)
                {
                    // Clearing first keeps only this delete in the set, which is reused for every
                    // payment.
                    requestMsgSet.ClearRequests();
                    var txnDel = requestMsgSet.AppendTxnDelRq();
                    txnDel.TxnID.SetValue(payment.PaymentId);
                    txnDel.TxnDelType.SetValue(ENTxnDelType.tdtReceivePayment);
                    var response = sessionManager.DoRequests(requestMsgSet).ResponseList.GetAt(0);
                    if (response.StatusCode != 0)
                    {
                        throw Handler.CannotDeletePayment(saleIDAccounting, response.StatusCode, response.StatusMessage);
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// Queries customers with the given code as the name and returns the first ICustomerRet, or
        /// null when no list came back.
        /// </summary>
        public override object GetCustomer(string customerCode)
        {
            return WrapRequest((sessionManager, requestMsgSet) =>
            {
                ICustomerQuery customerQuery = requestMsgSet.AppendCustomerQueryRq();

                ICustomerListFilter customerFilter = customerQuery.ORCustomerListQuery.CustomerListFilter;
                customerFilter.ORNameFilter.NameFilter.Name.SetValue(customerCode);
                customerFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcContains);
                customerFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcEndsWith);
                customerFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcStartsWith);
                var custRetList = sessionManager.DoRequests(requestMsgSet).ResponseList.GetAt(0).Detail as ICustomerRetList;
                if (custRetList != null)
                {
                    return custRetList.GetAt(0);
                }
                else
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Queries all sales tax codes and returns the ListID of the first one not marked taxable,
        /// or null when there is none.
        /// </summary>
        public override string GetNonTaxCode()
        {
            return WrapRequest((sessionManager, requestMsgSet) =>
            {
                requestMsgSet.AppendSalesTaxCodeQueryRq();
                var data = sessionManager.DoRequests(requestMsgSet).ResponseList.GetAt(0).Detail as ISalesTaxCodeRetList;
                if (data != null)
                {
                    for (int i = 0; i < data.Count; i++)
                    {
                        if (!data.GetAt(i).IsTaxable.GetValue())
                        {
                            return data.GetAt(i).ListID.GetValue();
                        }
                    }
                }
                return null;
            });
        }
        #endregion
    }
}
