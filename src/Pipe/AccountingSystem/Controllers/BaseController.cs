/*
 * Base for accounting-system controllers: subclasses supply the connection, customer, item,
 * invoice and payment operations through the abstract members. This class builds the shared
 * logger, data builder, execution handler and progress reporter in its constructor. Blocking work
 * can go through RunIntoTimeoutHandler, which races it against a delay set by DefaultTimeoutPeriod
 * or SetTimeout. Customer references and the non-taxable code are resolved once and then served
 * from an in-memory cache. A generic subclass adds typed connection settings.
 */
using Newtonsoft.Json;
using Models;
using Models.CSharp;
using Models.Enum;
using Models.IntegrationAccSystem.ControllerInterfaces;
using Models.IntegrationAccSystem.DataModels;
using Models.IntegrationAccSystem.DataModels.Other;
using Models.IntegrationAccSystem.ParametersEnum;
using Models.IntegrationAccSystem.SettingsModels;
using POPsAPI.Loggers;
using POPsAPI.Pipe.AccountingSystem.Controllers.Handler;
using POPsAPI.Pipe.AccountingSystem.DataBuilders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace POPsAPI.Pipe.AccountingSystem.Controllers
{
    public abstract class BaseController
    {
        private TimeSpan _defaultTimeoutPeriod;
        public abstract byte DecimalFraction { get; }
        public abstract char[] NotValidChars { get; }
        public abstract Int16 MaxValidCharCount { get; }
        public abstract Type ItemClassesEnum { get; }
        public abstract void TestConnection();
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract object GetCustomer(string customerCode);
        public abstract void InsertPayments(int logID, SaleIDAccounting saleAccounting, bool refund = false);
        public abstract void InsertHouseAccountsPayments(HAPaymentID paymentID);
        public abstract void DeletePayments(SaleIDAccounting saleIDAccounting);
        public abstract List<object> GetSetupData();
        public abstract object InsertInvoice(SaleIDAccounting salesId, bool insertPayment);
        public abstract void InsertInvoiceLine(object invoiceLine, Models.IntegrationAccSystem.DataModels.InvoiceLine dataLine);
        public abstract string InsertCustomer(Models.IntegrationAccSystem.DataModels.Customer customer);
        public abstract string GetOrInsertCustomer(Models.IntegrationAccSystem.DataModels.Customer customer);
        public abstract string[] GetItems();
        public abstract void InsertItem(string itemName, string[] accountsName, System.Enum itemClass);
        public abstract object GetInvoice(SaleIDAccounting saleAccounting, InvoiceFetchParameters parameters);
        public abstract SaleIDAccounting[] GetAllInvoicesRef(DateTime from, DateTime to);
        public abstract PaymentID[] GetPaymentIDs(SaleIDAccounting saleAccounting = null);
        public abstract PaymentID[] GetPaymentIDs(DateTime from, DateTime to);
        public abstract void VoidInvoice(SaleIDAccounting saleId);
        public abstract void RefundInvoice(SaleIDAccounting saleId);
        public abstract void ChangeInvoicePaymentMethod(SaleIDAccounting saleId);
        public abstract string GetNonTaxCode();
        public Models.Enum.AccountingSystemEnum SystemType { get; set; }
        public BaseConfigSettings ConfigurationSettings { get; protected set; }
        public TimeSpan DefaultTimeoutPeriod
        {
            get { return _defaultTimeoutPeriod; }
            // Setting the default also resets the active period, so the new default applies to the
            // next timed call.
            protected set
            {
                _defaultTimeoutPeriod = value;
                _timeoutPeriod = value;
            }
        }
        public string RunOnPOSID { get; set; }
        private ILogger Logger { get; set; }
        protected ExecutionHandler Handler { get; private set; }
        protected IDataBuilder DataBuilder { get; private set; }
        /// <summary>
        /// The outer key names a bucket and the inner key is the lookup key; only the "Customers"
        /// and "TaxCodes" buckets exist, so indexing any other name throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<string, Dictionary<string, object>> Cache { get; } =
            new Dictionary<string, Dictionary<string, object>>();
        public event System.Action<ProgressBase> ProgressChanged;
        public event EventHandler<ExecutionArgs> ExecutionChanged;
        /// <summary>
        /// This is the active timeout: SetTimeout changes it without touching the default.
        /// </summary>
        private TimeSpan _timeoutPeriod { get; set; }
        /// <summary>
        /// Read once per RunIntoTimeoutHandler call; when false, the caller waits for the work with
        /// no time limit.
        /// </summary>
        private bool _canRunTimeout = true;
        public string HelpDoc { get; } =
            "http://docs.example/downloads/docs/accintegration/QuickBooks_Local.pdf";
        public bool UseManualOpenCloseConnection { get; set; }
        protected IProgress<ProgressBase> ProgressHandler { get; private set; }
        /// <summary>
        /// Logger is created before Handler, which receives it.
        /// </summary>
        protected BaseController(AccountingSystemEnum accountingSystem, BaseConfigSettings config, string runOnPosid)
        {
            SystemType = accountingSystem;
            ConfigurationSettings = config;
            RunOnPOSID = runOnPosid;
            Logger = new AccountingSystemLogger(this);
            DataBuilder = new MainDataBuilder(this);
            // The handler gets a call that raises ExecutionChanged as it is when a step is reported,
            // so subscribers added after construction hear of it too.
            Handler = new ExecutionHandler(this, Logger, (sender, args) => ExecutionChanged?.Invoke(sender, args));

            // Progress<T> posts each report to the synchronization context current at
            // construction, or to the thread pool if there is none, so ProgressChanged can fire on
            // a different thread than the reporter.
            ProgressHandler =
                new Progress<ProgressBase>(
                    (progress) =>
                    {
                        ProgressChanged?.Invoke(progress);
                    });

            InitCache();
        }

        private void InitCache()
        {
            Cache.Add("Customers", new Dictionary<string, object>());
            Cache.Add("TaxCodes", new Dictionary<string, object>());
        }
        /// <summary>
        /// Runs func on a thread-pool task and blocks on one completion source; whichever of the
        /// work and the timeout delay sets it first decides the outcome, because later TrySet calls
        /// do nothing. Example: with a 30-second period and work taking 40 seconds, the caller gets
        /// TimeoutException after about 30 seconds.
        /// </summary>
        protected OUT RunIntoTimeoutHandler<OUT>(Func<OUT> func)
        {
            var _timeoutCompletionSource = new TaskCompletionSource<OUT>();
            try
            {
                if (_canRunTimeout)
                    TryStartTimeout(_timeoutCompletionSource);

                Task.Run(() =>
                {
                    try
                    {
                        _timeoutCompletionSource.TrySetResult(func());
                    }
                    catch (Exception ex)
                    {
                        _timeoutCompletionSource.TrySetException(ex);
                    }
                });
                // Wait wraps a fault in AggregateException; the catch unwraps it so callers see
                // the TimeoutException or the exception func threw.
                _timeoutCompletionSource.Task.Wait();

                return _timeoutCompletionSource.Task.Result;
            }
            catch (Exception ex)
            {
                if (ex is AggregateException)
                    throw ex.InnerException;

                throw;
            }
        }
        private void TryStartTimeout<T>(TaskCompletionSource<T> _timeoutCompletionSource)
        {
            Task.Run(async () =>
            {
                // The period is read when the delay starts, so a later SetTimeout does not change
                // a call already waiting.
                await Task.Delay(_timeoutPeriod);
                _timeoutCompletionSource?.TrySetException(new TimeoutException("Operation Timeout"));
            });
        }

        public void EnableTimeout()
        {
            _canRunTimeout = true;
        }
        public void DisableTimeout()
        {
            _canRunTimeout = false;
        }
        public void SetTimeout(TimeSpan timeout)
        {
            _timeoutPeriod = timeout;
        }
        public void RevertTimeout()
        {
            _timeoutPeriod = DefaultTimeoutPeriod;
        }

        /// <summary>
        /// On a hit, returns the stored reference; on a miss, builds a customer from the code, lets
        /// the subclass find or create it, and stores the result. If that call throws, nothing is
        /// stored and the next request tries again. A null code makes the dictionary lookup throw
        /// ArgumentNullException.
        /// </summary>
        protected string GetCachedCustomer(string customerCode)
        {
            string finalResult = null;

            if (Cache["Customers"].ContainsKey(customerCode))
                finalResult = Cache["Customers"]
                    .FirstOrDefault(o => o.Key == customerCode).Value.ToString();
            else
            {
                finalResult = GetOrInsertCustomer(DataBuilder.MakeCustomer(customerCode));
                Cache["Customers"].Add(customerCode, finalResult);
            }

            return finalResult;
        }

        protected string GetCachedNonTaxableCode()
        {
            string finalResult = null;

            // Uses the single fixed key "Non", so GetNonTaxCode is called only until one call
            // succeeds.
            if (Cache["TaxCodes"].ContainsKey("Non"))
                finalResult = Cache["TaxCodes"]["Non"].ToString();
            else
            {
                finalResult = GetNonTaxCode();
                Cache["TaxCodes"].Add("Non", finalResult);
            }

            return finalResult;
        }

        #region Public methods
        public string InvoiceRefToCheckNumber(string accountingInvoiceRef)
        {
            // Only a reference of exactly nine characters is accepted. Example: a 9-character
            // reference yields its Right(5), while 8 or 10 characters, or null, yield null.
            if (accountingInvoiceRef?.Length == 9)
                return accountingInvoiceRef.Right(5);

            return null;
        }
        public string FromCheckLinkToInvoiceRef(string checkLink)
        {
            // Nine or more characters return Right(9), the same length the method above requires;
            // shorter or null input returns null.
            if (checkLink?.Length >= 9)
                return checkLink.Right(9);

            return null;
        }
        #endregion
    }

    /// <summary>
    /// Each subclass chooses the connection settings type, set once by the constructor.
    /// </summary>
    public abstract class BaseController<LocalConnectionSettings>
        : BaseController
    {
        public LocalConnectionSettings ConnectionSettings { get; private set; }

        protected BaseController(AccountingSystemEnum accountingSystem, BaseConfigSettings config, LocalConnectionSettings connectionSettings, string runOnPosID) : base(accountingSystem, config, runOnPosID)
        {
            ConnectionSettings = connectionSettings;
        }
    }
}
