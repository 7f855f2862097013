// Stands in for the QuickBooks Desktop SDK (QBFC13Lib), the COM library through which a program
// talks to the QuickBooks host program. There is no QuickBooks here, so QBSessionManager plays the
// host: BeginSession(path) opens the company file at that path (plain JSON; a missing or empty
// file starts a new company with QuickBooks' starting lists: sales tax codes "Tax"/"Non", a few
// payment methods and accounts). Each DoRequests reads the file, runs the appended requests in
// order (one response each; with roeStop the first error ends the run) and writes the file back
// when something changed. Adds give generated ListIDs/TxnIDs and edit sequences; a mod must carry
// the current EditSequence. Status codes: 0 ok, 1 a query found nothing (Detail null), 3100 the
// name is in use, 3120 the object is not found, 3140 a reference names nothing, 3200 the edit
// sequence is out of date, 3000 a value is missing or wrong. Only the members
// LocalQuickbookController uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace QBFC13Lib
{
    public enum ENOpenMode { omSingleUser, omMultiUser, omDontCare }
    /// <summary>
    /// The SDK's ENRqOnError also has roeRollback, which undoes a set's earlier requests after an
    /// error. This stub has only roeStop and roeContinue. With roeStop, the changes made by
    /// requests before the failing one are still saved to the company file.
    /// </summary>
    public enum ENRqOnError { roeStop, roeContinue }
    /// <summary>
    /// The SDK's ENTxnDelType covers many transaction types, such as bills, checks and estimates.
    /// Here only invoices and received payments can be deleted.
    /// </summary>
    public enum ENTxnDelType { tdtInvoice, tdtReceivePayment }
    public enum ENMatchCriterion { mcStartsWith, mcContains, mcEndsWith }

    /// <summary>A typed field of a request or answer; unset until SetValue.</summary>
    public class QBValue<T>
    {
        T value;
        public QBValue() { }
        internal QBValue(T v) { SetValue(v); }
        public void SetValue(T v) { value = v; IsSet = true; }
        public T GetValue() => value;
        public bool IsSet { get; private set; }
        internal T Or(T other) => IsSet ? value : other;
    }

    public class QBBaseRef
    {
        public QBValue<string> ListID { get; } = new QBValue<string>();
        public QBValue<string> FullName { get; } = new QBValue<string>();
        internal static QBBaseRef Of(ListEntry e)
        {
            var r = new QBBaseRef();
            if (e != null) { r.ListID.SetValue(e.ListID); r.FullName.SetValue(e.Name); }
            return r;
        }
        internal ListEntry Find(List<ListEntry> list) =>
            ListID.IsSet ? list.FirstOrDefault(o => o.ListID == ListID.GetValue())
            : FullName.IsSet ? list.FirstOrDefault(o => Same(o.Name, FullName.GetValue())) : null;
        internal bool IsSet => ListID.IsSet || FullName.IsSet;
        internal string Text => ListID.IsSet ? ListID.GetValue() : FullName.GetValue();
        internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>An appendable list of request parts.</summary>
    public class QBList<T> where T : new()
    {
        internal readonly List<T> Items = new List<T>();
        public T Append() { var t = new T(); Items.Add(t); return t; }
        public int Count => Items.Count;
        public T GetAt(int index) => Items[index];
    }

    public interface IRetList<out T> { int Count { get; } T GetAt(int index); }
    public class RetList<T> : IRetList<T>
    {
        readonly List<T> items;
        internal RetList(IEnumerable<T> items) { this.items = items.ToList(); }
        public int Count => items.Count;
        public T GetAt(int index) => items[index];
    }

    #region Session, request set, responses
    public class QBSessionManager
    {
        static readonly object Gate = new object();
        bool connected;
        string path;

        /// <summary>
        /// In the SDK this connects to a running QuickBooks and fails when none can be reached.
        /// Here it only sets a flag and ignores appID and appName.
        /// </summary>
        public void OpenConnection(string appID, string appName) { connected = true; }
        public void BeginSession(string qbFile, ENOpenMode openMode)
        {
            if (!connected) { throw new InvalidOperationException("Call OpenConnection before BeginSession."); }
            // In the SDK an empty qbFile means the company file already open in QuickBooks, and a
            // path to a file that does not exist fails. Here an empty path throws, a missing file
            // starts a new company, and openMode is ignored.
            if (string.IsNullOrWhiteSpace(qbFile)) { throw new InvalidOperationException("No company file is open in QuickBooks: give the company file's path."); }
            path = Path.GetFullPath(qbFile);
            lock (Gate) { if (!File.Exists(path) || new FileInfo(path).Length == 0) { Company.New().Save(path); } else { Company.Load(path); } }
        }
        public void EndSession() { path = null; }
        public void CloseConnection() { path = null; connected = false; }
        /// <summary>
        /// The country and qbXML version are ignored, so every request set behaves the same
        /// whatever version is asked for. The SDK builds the set for that edition and version.
        /// </summary>
        public IMsgSetRequest CreateMsgSetRequest(string country, short qbXMLMajorVersion, short qbXMLMinorVersion) => new MsgSetRequest();

        public IMsgSetResponse DoRequests(IMsgSetRequest request)
        {
            if (path == null) { throw new InvalidOperationException("There is no open session: call BeginSession first."); }
            var set = (MsgSetRequest)request;
            var responses = new List<IResponse>();
            lock (Gate)
            {
                var company = Company.Load(path);
                bool changed = false;
                foreach (var rq in set.Requests)
                {
                    var response = rq.Run(company);
                    responses.Add(response);
                    changed |= response.StatusCode == 0 && rq.Changes;
                    if (response.StatusCode > 1 && set.Attributes.OnError == ENRqOnError.roeStop) { break; }
                }
                if (changed) { company.Save(path); }
            }
            return new MsgSetResponse { ResponseList = responses.Count == 0 ? null : new ResponseList(responses) };
        }
    }

    public class RqAttributes { public ENRqOnError OnError { get; set; } = ENRqOnError.roeStop; }

    public interface IMsgSetRequest
    {
        RqAttributes Attributes { get; }
        void ClearRequests();
        void AppendHostQueryRq();
        void AppendItemOtherChargeQueryRq();
        void AppendPaymentMethodQueryRq();
        void AppendAccountQueryRq();
        void AppendItemServiceQueryRq();
        void AppendItemInventoryQueryRq();
        void AppendItemNonInventoryQueryRq();
        void AppendSalesTaxCodeQueryRq();
        ITxnDel AppendTxnDelRq();
        IInvoiceAdd AppendInvoiceAddRq();
        IInvoiceQuery AppendInvoiceQueryRq();
        IInvoiceMod AppendInvoiceModRq();
        IReceivePaymentAdd AppendReceivePaymentAddRq();
        IReceivePaymentQuery AppendReceivePaymentQueryRq();
        ICustomerAdd AppendCustomerAddRq();
        ICustomerQuery AppendCustomerQueryRq();
        IItemServiceAdd AppendItemServiceAddRq();
        IItemInventoryAdd AppendItemInventoryAddRq();
        IItemNonInventoryAdd AppendItemNonInventoryAddRq();
    }

    public class MsgSetRequest : IMsgSetRequest
    {
        internal readonly List<Request> Requests = new List<Request>();
        public RqAttributes Attributes { get; } = new RqAttributes();
        public void ClearRequests() => Requests.Clear();
        T Add<T>(T rq) where T : Request { Requests.Add(rq); return rq; }
        public void AppendHostQueryRq() => Add(new HostQuery());
        static IEnumerable<INamedRet> Named(IEnumerable<ListEntry> l) => l.Select(o => new NamedRet(o));
        void Items(ItemKind kind, Func<IEnumerable<INamedRet>, object> detail) => Add(new ListQuery(c => c.Items.Where(o => o.Kind == kind), l => detail(Named(l))));
        public void AppendItemOtherChargeQueryRq() => Items(ItemKind.OtherCharge, l => new RetList<INamedRet>(l));
        public void AppendPaymentMethodQueryRq() => Add(new ListQuery(c => c.PaymentMethods, l => new RetList<INamedRet>(Named(l))));
        public void AppendAccountQueryRq() => Add(new ListQuery(c => c.Accounts, l => new RetList<INamedRet>(Named(l))));
        public void AppendItemServiceQueryRq() => Items(ItemKind.Service, l => new ItemServiceRetList(l));
        public void AppendItemInventoryQueryRq() => Items(ItemKind.Inventory, l => new ItemInventoryRetList(l));
        public void AppendItemNonInventoryQueryRq() => Items(ItemKind.NonInventory, l => new ItemNonInventoryRetList(l));
        public void AppendSalesTaxCodeQueryRq() => Add(new ListQuery(c => c.SalesTaxCodes, l => new SalesTaxCodeRetList(l.Select(o => new SalesTaxCodeRet(o)))));
        public ITxnDel AppendTxnDelRq() => Add(new TxnDel());
        public IInvoiceAdd AppendInvoiceAddRq() => Add(new InvoiceAdd());
        public IInvoiceQuery AppendInvoiceQueryRq() => Add(new InvoiceQuery());
        public IInvoiceMod AppendInvoiceModRq() => Add(new InvoiceMod());
        public IReceivePaymentAdd AppendReceivePaymentAddRq() => Add(new ReceivePaymentAdd());
        public IReceivePaymentQuery AppendReceivePaymentQueryRq() => Add(new ReceivePaymentQuery());
        public ICustomerAdd AppendCustomerAddRq() => Add(new CustomerAdd());
        public ICustomerQuery AppendCustomerQueryRq() => Add(new CustomerQuery());
        public IItemServiceAdd AppendItemServiceAddRq() => Add(new ItemSalesAdd(ItemKind.Service));
        public IItemInventoryAdd AppendItemInventoryAddRq() => Add(new ItemInventoryAdd());
        public IItemNonInventoryAdd AppendItemNonInventoryAddRq() => Add(new ItemSalesAdd(ItemKind.NonInventory));
    }

    public interface IMsgSetResponse { IResponseList ResponseList { get; } }
    public interface IResponseList : IRetList<IResponse> { }
    public interface IResponse { int StatusCode { get; } string StatusMessage { get; } object Detail { get; } }

    public class MsgSetResponse : IMsgSetResponse { public IResponseList ResponseList { get; internal set; } }
    public class ResponseList : RetList<IResponse>, IResponseList { internal ResponseList(IEnumerable<IResponse> l) : base(l) { } }
    public class Response : IResponse
    {
        public int StatusCode { get; internal set; }
        public string StatusMessage { get; internal set; }
        public object Detail { get; internal set; }
        internal static Response Ok(object detail) => new Response { StatusMessage = "Status OK", Detail = detail };
        internal static Response Error(int code, string message) => new Response { StatusCode = code, StatusMessage = message };
        internal static Response Found<T>(IList<T> list, Func<IList<T>, object> detail) =>
            list.Count == 0 ? Error(1, "A query request did not find a matching object in QuickBooks") : Ok(detail(list));
        internal static Response NotFound(string what, string id) => Error(3120, $"Object \"{id}\" specified in the request ({what}) cannot be found.");
        internal static Response BadRef(string what, string name) => Error(3140, $"There is an invalid reference to QuickBooks {what} \"{name}\".");
    }

    public abstract class Request
    {
        internal virtual bool Changes => true;
        internal abstract Response Run(Company c);
    }
    #endregion

    #region Host and list queries
    public interface IBSTRList : IRetList<string> { }
    public class BSTRList : RetList<string>, IBSTRList { internal BSTRList(IEnumerable<string> l) : base(l) { } }
    public interface IHostRet { IBSTRList SupportedQBXMLVersionList { get; } }
    public class HostRet : IHostRet
    {
        /// <summary>
        /// This is a fixed list. The SDK reports the versions supported by the QuickBooks it is
        /// attached to.
        /// </summary>
        public IBSTRList SupportedQBXMLVersionList { get; } = new BSTRList(new[] { "1.0", "1.1", "2.0", "3.0", "4.0", "5.0", "6.0", "7.0", "8.0", "9.0", "10.0", "11.0", "12.0", "13.0" });
    }
    class HostQuery : Request
    {
        internal override bool Changes => false;
        internal override Response Run(Company c) => Response.Ok(new HostRet());
    }

    public interface INamedRet { QBValue<string> ListID { get; } QBValue<string> Name { get; } QBValue<string> FullName { get; } }
    public class NamedRet : INamedRet
    {
        public QBValue<string> ListID { get; }
        public QBValue<string> Name { get; }
        public QBValue<string> FullName { get; }
        internal NamedRet(ListEntry e) { ListID = new QBValue<string>(e.ListID); Name = new QBValue<string>(e.Name); FullName = new QBValue<string>(e.Name); }
    }
    public interface IItemServiceRetList : IRetList<INamedRet> { }
    public interface IItemInventoryRetList : IRetList<INamedRet> { }
    public interface IItemNonInventoryRetList : IRetList<INamedRet> { }
    public class ItemServiceRetList : RetList<INamedRet>, IItemServiceRetList { internal ItemServiceRetList(IEnumerable<INamedRet> l) : base(l) { } }
    public class ItemInventoryRetList : RetList<INamedRet>, IItemInventoryRetList { internal ItemInventoryRetList(IEnumerable<INamedRet> l) : base(l) { } }
    public class ItemNonInventoryRetList : RetList<INamedRet>, IItemNonInventoryRetList { internal ItemNonInventoryRetList(IEnumerable<INamedRet> l) : base(l) { } }

    public interface ISalesTaxCodeRet : INamedRet { QBValue<bool> IsTaxable { get; } }
    public interface ISalesTaxCodeRetList : IRetList<ISalesTaxCodeRet> { }
    public class SalesTaxCodeRet : NamedRet, ISalesTaxCodeRet
    {
        public QBValue<bool> IsTaxable { get; }
        internal SalesTaxCodeRet(ListEntry e) : base(e) { IsTaxable = new QBValue<bool>(e.IsTaxable == true); }
    }
    public class SalesTaxCodeRetList : RetList<ISalesTaxCodeRet>, ISalesTaxCodeRetList { internal SalesTaxCodeRetList(IEnumerable<ISalesTaxCodeRet> l) : base(l) { } }

    class ListQuery : Request
    {
        readonly Func<Company, IEnumerable<ListEntry>> select;
        readonly Func<IEnumerable<ListEntry>, object> detail;
        internal ListQuery(Func<Company, IEnumerable<ListEntry>> select, Func<IEnumerable<ListEntry>, object> detail) { this.select = select; this.detail = detail; }
        internal override bool Changes => false;
        internal override Response Run(Company c) => Response.Found(select(c).ToList(), l => detail(l));
    }
    #endregion

    #region Customers and items
    public interface ICustomerAdd { QBValue<string> Name { get; } QBValue<string> LastName { get; } QBValue<string> Phone { get; } QBValue<string> Mobile { get; } }
    public class CustomerAdd : Request, ICustomerAdd
    {
        public QBValue<string> Name { get; } = new QBValue<string>();
        public QBValue<string> LastName { get; } = new QBValue<string>();
        public QBValue<string> Phone { get; } = new QBValue<string>();
        public QBValue<string> Mobile { get; } = new QBValue<string>();
        internal override Response Run(Company c)
        {
            if (string.IsNullOrWhiteSpace(Name.GetValue())) { return Response.Error(3000, "The customer's Name is missing."); }
            // Only customers are checked for a clashing name, and no length limit applies.
            // QuickBooks keeps one name list shared by customers, vendors, employees and other
            // names, and limits a customer's Name to 41 characters.
            if (c.Customers.Any(o => QBBaseRef.Same(o.Name, Name.GetValue()))) { return Response.Error(3100, $"The name \"{Name.GetValue()}\" of the list element is already in use."); }
            var e = new ListEntry { ListID = c.NewId(), EditSequence = c.NewSeq(), Name = Name.GetValue(), LastName = LastName.Or(null), Phone = Phone.Or(null), Mobile = Mobile.Or(null) };
            c.Customers.Add(e);
            return Response.Ok(new CustomerRet(c, e));
        }
    }

    public interface ICustomerRet : INamedRet { QBValue<double> TotalBalance { get; } }
    public interface ICustomerRetList : IRetList<ICustomerRet> { }
    public class CustomerRet : NamedRet, ICustomerRet
    {
        public QBValue<double> TotalBalance { get; }
        internal CustomerRet(Company c, ListEntry e) : base(e) { TotalBalance = new QBValue<double>(c.CustomerBalance(e.ListID)); }
    }
    public class CustomerRetList : RetList<ICustomerRet>, ICustomerRetList { internal CustomerRetList(IEnumerable<ICustomerRet> l) : base(l) { } }

    public class NameFilter
    {
        public QBValue<string> Name { get; } = new QBValue<string>();
        public QBValue<ENMatchCriterion> MatchCriterion { get; } = new QBValue<ENMatchCriterion>();
        internal bool Matches(string value) => Company.Match(value, Name, MatchCriterion);
    }
    public class ORNameFilter { public NameFilter NameFilter { get; } = new NameFilter(); }
    public interface ICustomerListFilter { ORNameFilter ORNameFilter { get; } }
    public class CustomerListFilter : ICustomerListFilter { public ORNameFilter ORNameFilter { get; } = new ORNameFilter(); }
    public class ORCustomerListQuery { public ICustomerListFilter CustomerListFilter { get; } = new CustomerListFilter(); }
    public interface ICustomerQuery { ORCustomerListQuery ORCustomerListQuery { get; } }
    public class CustomerQuery : Request, ICustomerQuery
    {
        public ORCustomerListQuery ORCustomerListQuery { get; } = new ORCustomerListQuery();
        internal override bool Changes => false;
        internal override Response Run(Company c)
        {
            var filter = ORCustomerListQuery.CustomerListFilter.ORNameFilter.NameFilter;
            var found = c.Customers.Where(o => filter.Matches(o.Name)).Select(o => (ICustomerRet)new CustomerRet(c, o)).ToList();
            return Response.Found(found, l => new CustomerRetList(l));
        }
    }

    public class ORPrice { public QBValue<double> Price { get; } = new QBValue<double>(); }
    public class SalesOrPurchase
    {
        public QBBaseRef AccountRef { get; } = new QBBaseRef();
        public ORPrice ORPrice { get; } = new ORPrice();
    }
    public class ORSalesPurchase { public SalesOrPurchase SalesOrPurchase { get; } = new SalesOrPurchase(); }
    public interface IItemServiceAdd { QBValue<string> Name { get; } ORSalesPurchase ORSalesPurchase { get; } }
    public interface IItemNonInventoryAdd { QBValue<string> Name { get; } ORSalesPurchase ORSalesPurchase { get; } }
    public interface IItemInventoryAdd
    {
        QBValue<string> Name { get; } QBValue<double> SalesPrice { get; } QBBaseRef IncomeAccountRef { get; } QBBaseRef AssetAccountRef { get; }
        QBBaseRef COGSAccountRef { get; }
    }

    public abstract class ItemAdd : Request
    {
        public QBValue<string> Name { get; } = new QBValue<string>();
        internal Response Add(Company c, ItemKind kind, double? price, params QBBaseRef[] accounts)
        {
            if (string.IsNullOrWhiteSpace(Name.GetValue())) { return Response.Error(3000, "The item's Name is missing."); }
            if (c.Items.Any(o => QBBaseRef.Same(o.Name, Name.GetValue()))) { return Response.Error(3100, $"The name \"{Name.GetValue()}\" of the list element is already in use."); }
            var names = new List<string>();
            foreach (var a in accounts)
            {
                var account = a.Find(c.Accounts);
                if (account == null) { return a.IsSet ? Response.BadRef("account", a.Text) : Response.Error(3000, "An account of the item is missing."); }
                names.Add(account.Name);
            }
            var e = new ListEntry { ListID = c.NewId(), EditSequence = c.NewSeq(), Name = Name.GetValue(), Kind = kind, Price = price, Accounts = names.ToArray() };
            c.Items.Add(e);
            return Response.Ok(new NamedRet(e));
        }
    }
    public class ItemSalesAdd : ItemAdd, IItemServiceAdd, IItemNonInventoryAdd
    {
        readonly ItemKind kind;
        internal ItemSalesAdd(ItemKind kind) { this.kind = kind; }
        public ORSalesPurchase ORSalesPurchase { get; } = new ORSalesPurchase();
        internal override Response Run(Company c)
        {
            var sp = ORSalesPurchase.SalesOrPurchase;
            return Add(c, kind, sp.ORPrice.Price.IsSet ? sp.ORPrice.Price.GetValue() : (double?)null, sp.AccountRef);
        }
    }
    public class ItemInventoryAdd : ItemAdd, IItemInventoryAdd
    {
        public QBValue<double> SalesPrice { get; } = new QBValue<double>();
        public QBBaseRef IncomeAccountRef { get; } = new QBBaseRef();
        public QBBaseRef AssetAccountRef { get; } = new QBBaseRef();
        public QBBaseRef COGSAccountRef { get; } = new QBBaseRef();
        internal override Response Run(Company c) =>
            Add(c, ItemKind.Inventory, SalesPrice.IsSet ? SalesPrice.GetValue() : (double?)null, IncomeAccountRef, AssetAccountRef, COGSAccountRef);
    }
    #endregion

    #region Transactions: filters, delete
    public class TxnDateFilter
    {
        public QBValue<DateTime> FromTxnDate { get; } = new QBValue<DateTime>();
        public QBValue<DateTime> ToTxnDate { get; } = new QBValue<DateTime>();
    }
    public class ORTxnDateRangeFilter { public TxnDateFilter TxnDateFilter { get; } = new TxnDateFilter(); }
    public class TxnDateRangeFilter { public ORTxnDateRangeFilter ORTxnDateRangeFilter { get; } = new ORTxnDateRangeFilter(); }
    public class ORDateRangeFilter { public TxnDateRangeFilter TxnDateRangeFilter { get; } = new TxnDateRangeFilter(); }
    public class RefNumberFilter
    {
        public QBValue<string> RefNumber { get; } = new QBValue<string>();
        public QBValue<ENMatchCriterion> MatchCriterion { get; } = new QBValue<ENMatchCriterion>();
    }
    public class ORRefNumberFilter { public RefNumberFilter RefNumberFilter { get; } = new RefNumberFilter(); }
    /// <summary>A transaction filter: by date (both ends inclusive) and by reference number.</summary>
    public class TxnFilter
    {
        public ORDateRangeFilter ORDateRangeFilter { get; } = new ORDateRangeFilter();
        public ORRefNumberFilter ORRefNumberFilter { get; } = new ORRefNumberFilter();
        internal bool Matches(Txn t)
        {
            var d = ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter;
            var r = ORRefNumberFilter.RefNumberFilter;
            return t.TxnDate.Date >= d.FromTxnDate.Or(DateTime.MinValue).Date && t.TxnDate.Date <= d.ToTxnDate.Or(DateTime.MaxValue).Date
                && Company.Match(t.RefNumber, r.RefNumber, r.MatchCriterion);
        }
    }

    public interface ITxnDel { QBValue<ENTxnDelType> TxnDelType { get; } QBValue<string> TxnID { get; } }
    public class TxnDel : Request, ITxnDel
    {
        public QBValue<ENTxnDelType> TxnDelType { get; } = new QBValue<ENTxnDelType>();
        public QBValue<string> TxnID { get; } = new QBValue<string>();
        internal override Response Run(Company c)
        {
            var list = TxnDelType.GetValue() == ENTxnDelType.tdtInvoice ? c.Invoices : c.Payments;
            var t = list.FirstOrDefault(o => o.TxnID == TxnID.GetValue());
            if (!TxnDelType.IsSet || t == null) { return Response.NotFound(TxnDelType.GetValue().ToString(), TxnID.GetValue()); }
            list.Remove(t);
            foreach (var p in c.Payments) { p.Applied.RemoveAll(a => a.TxnID == t.TxnID); }
            return Response.Ok(null);
        }
    }
    #endregion

    #region Invoices
    /// <summary>An invoice line, as added (InvoiceLineAdd) or changed (InvoiceLineMod; TxnLineID "-1" adds it).</summary>
    public interface IInvoiceLineAdd
    {
        QBBaseRef ItemRef { get; } QBValue<string> Desc { get; } ORRatePriceLevel ORRatePriceLevel { get; } QBValue<double> Quantity { get; }
        QBValue<double> Amount { get; } QBValue<string> Other1 { get; } QBBaseRef SalesTaxCodeRef { get; }
    }
    public interface IInvoiceLineMod : IInvoiceLineAdd { QBValue<string> TxnLineID { get; } }
    public class ORRatePriceLevel { public QBValue<double> Rate { get; } = new QBValue<double>(); }
    public class InvoiceLineRq : IInvoiceLineMod
    {
        public QBValue<string> TxnLineID { get; } = new QBValue<string>();
        public QBBaseRef ItemRef { get; } = new QBBaseRef();
        public QBValue<string> Desc { get; } = new QBValue<string>();
        public ORRatePriceLevel ORRatePriceLevel { get; } = new ORRatePriceLevel();
        public QBValue<double> Quantity { get; } = new QBValue<double>();
        public QBValue<double> Amount { get; } = new QBValue<double>();
        public QBValue<string> Other1 { get; } = new QBValue<string>();
        public QBBaseRef SalesTaxCodeRef { get; } = new QBBaseRef();

        /// <summary>Writes the set fields onto l; the amount is Amount, else Rate × Quantity.</summary>
        internal Response ApplyTo(Company c, Line l)
        {
            if (ItemRef.IsSet)
            {
                var item = ItemRef.Find(c.Items);
                if (item == null) { return Response.BadRef("item", ItemRef.Text); }
                l.Item = item.Name;
            }
            if (l.Item == null) { return Response.Error(3000, "An invoice line has no ItemRef."); }
            if (SalesTaxCodeRef.IsSet)
            {
                var code = SalesTaxCodeRef.Find(c.SalesTaxCodes);
                if (code == null) { return Response.BadRef("sales tax code", SalesTaxCodeRef.Text); }
                l.SalesTaxCode = code.ListID;
            }
            l.Desc = Desc.Or(l.Desc);
            l.Other1 = Other1.Or(l.Other1);
            var rate = ORRatePriceLevel.Rate;
            if (rate.IsSet) { l.Rate = rate.GetValue(); }
            if (Quantity.IsSet) { l.Quantity = Quantity.GetValue(); }
            if (Amount.IsSet) { l.Amount = Math.Round(Amount.GetValue(), 2); }
            else if (rate.IsSet || Quantity.IsSet) { l.Amount = Math.Round((l.Rate ?? 0) * (l.Quantity ?? 1), 2); }
            return null;
        }
    }
    public class ORInvoiceLineAdd { public IInvoiceLineAdd InvoiceLineAdd { get; } = new InvoiceLineRq(); }
    public class ORInvoiceLineMod { public IInvoiceLineMod InvoiceLineMod { get; } = new InvoiceLineRq(); }

    public interface IInvoiceAdd
    {
        QBBaseRef CustomerRef { get; } QBValue<DateTime> TxnDate { get; } QBValue<string> RefNumber { get; } QBValue<string> Memo { get; }
        QBList<ORInvoiceLineAdd> ORInvoiceLineAddList { get; }
    }
    public class InvoiceAdd : Request, IInvoiceAdd
    {
        public QBBaseRef CustomerRef { get; } = new QBBaseRef();
        public QBValue<DateTime> TxnDate { get; } = new QBValue<DateTime>();
        public QBValue<string> RefNumber { get; } = new QBValue<string>();
        public QBValue<string> Memo { get; } = new QBValue<string>();
        public QBList<ORInvoiceLineAdd> ORInvoiceLineAddList { get; } = new QBList<ORInvoiceLineAdd>();
        internal override Response Run(Company c)
        {
            var customer = CustomerRef.Find(c.Customers);
            if (customer == null) { return Response.BadRef("customer", CustomerRef.Text); }
            // When RefNumber is not given it stays null, whereas QuickBooks numbers the invoice
            // from its own sequence. No sales tax is added here either, so an invoice's total and
            // BalanceRemaining come from its line amounts alone, even for lines with a taxable
            // code.
            var t = new Txn { TxnDate = TxnDate.Or(DateTime.Today).Date, RefNumber = RefNumber.Or(null), Memo = Memo.Or(null), CustomerID = customer.ListID };
            foreach (var o in ORInvoiceLineAddList.Items)
            {
                var l = new Line { TxnLineID = c.NewId() };
                var error = ((InvoiceLineRq)o.InvoiceLineAdd).ApplyTo(c, l);
                if (error != null) { return error; }
                t.Lines.Add(l);
            }
            t.TxnID = c.NewId();
            t.EditSequence = c.NewSeq();
            c.Invoices.Add(t);
            return Response.Ok(new InvoiceRet(c, t));
        }
    }

    public interface IInvoiceMod
    {
        QBValue<string> TxnID { get; } QBValue<string> EditSequence { get; } QBValue<string> Memo { get; } QBValue<string> Other { get; }
        QBList<ORInvoiceLineMod> ORInvoiceLineModList { get; }
    }
    /// <summary>Changes an invoice. When lines are given they become the invoice's lines: a line
    /// named by its TxnLineID is changed, "-1" adds one, and a line not named is removed.</summary>
    public class InvoiceMod : Request, IInvoiceMod
    {
        public QBValue<string> TxnID { get; } = new QBValue<string>();
        public QBValue<string> EditSequence { get; } = new QBValue<string>();
        public QBValue<string> Memo { get; } = new QBValue<string>();
        public QBValue<string> Other { get; } = new QBValue<string>();
        public QBList<ORInvoiceLineMod> ORInvoiceLineModList { get; } = new QBList<ORInvoiceLineMod>();
        internal override Response Run(Company c)
        {
            var t = c.Invoices.FirstOrDefault(o => o.TxnID == TxnID.GetValue());
            if (t == null) { return Response.NotFound("invoice", TxnID.GetValue()); }
            if (!EditSequence.IsSet || EditSequence.GetValue() != t.EditSequence)
            {
                return Response.Error(3200, $"The provided edit sequence \"{EditSequence.GetValue()}\" is out-of-date.");
            }
            var lines = new List<Line>();
            foreach (var o in ORInvoiceLineModList.Items)
            {
                var mod = (InvoiceLineRq)o.InvoiceLineMod;
                var id = mod.TxnLineID.GetValue();
                var old = t.Lines.FirstOrDefault(l => l.TxnLineID == id);
                if (id != "-1" && old == null) { return Response.NotFound("invoice line", id); }
                var line = old == null ? new Line { TxnLineID = c.NewId() } : old.Copy();
                var error = mod.ApplyTo(c, line);
                if (error != null) { return error; }
                lines.Add(line);
            }
            if (ORInvoiceLineModList.Count > 0) { t.Lines = lines; }
            t.Memo = Memo.Or(t.Memo);
            t.Other = Other.Or(t.Other);
            t.EditSequence = c.NewSeq();
            return Response.Ok(new InvoiceRet(c, t));
        }
    }

    public interface IInvoiceRet
    {
        QBValue<string> TxnID { get; } QBValue<string> EditSequence { get; } QBValue<DateTime> TxnDate { get; } QBValue<string> RefNumber { get; }
        QBValue<string> Other { get; } QBBaseRef CustomerRef { get; } QBValue<double> BalanceRemaining { get; }
    }
    public interface IInvoiceRetList : IRetList<IInvoiceRet> { }
    /// <summary>An invoice as answered; fields never set are null.</summary>
    public class InvoiceRet : IInvoiceRet
    {
        public QBValue<string> TxnID { get; }
        public QBValue<string> EditSequence { get; }
        public QBValue<DateTime> TxnDate { get; }
        public QBValue<string> RefNumber { get; }
        public QBValue<string> Other { get; }
        public QBBaseRef CustomerRef { get; }
        public QBValue<double> BalanceRemaining { get; }
        internal InvoiceRet(Company c, Txn t)
        {
            TxnID = new QBValue<string>(t.TxnID);
            EditSequence = new QBValue<string>(t.EditSequence);
            TxnDate = new QBValue<DateTime>(t.TxnDate);
            RefNumber = Company.Opt(t.RefNumber);
            Other = Company.Opt(t.Other);
            CustomerRef = QBBaseRef.Of(c.Customers.FirstOrDefault(o => o.ListID == t.CustomerID));
            BalanceRemaining = new QBValue<double>(c.InvoiceBalance(t));
        }
    }
    public class InvoiceRetList : RetList<IInvoiceRet>, IInvoiceRetList { internal InvoiceRetList(IEnumerable<IInvoiceRet> l) : base(l) { } }

    public class ORInvoiceQuery { public TxnFilter InvoiceFilter { get; } = new TxnFilter(); }
    public interface IInvoiceQuery { ORInvoiceQuery ORInvoiceQuery { get; } QBValue<bool> IncludeLineItems { get; } }
    public class InvoiceQuery : Request, IInvoiceQuery
    {
        public ORInvoiceQuery ORInvoiceQuery { get; } = new ORInvoiceQuery();
        /// <summary>
        /// IncludeLineItems is accepted but ignored, so invoices are answered without their lines.
        /// The SDK returns each invoice's line list when it is true.
        /// </summary>
        public QBValue<bool> IncludeLineItems { get; } = new QBValue<bool>();
        internal override bool Changes => false;
        internal override Response Run(Company c)
        {
            var found = c.Invoices.Where(ORInvoiceQuery.InvoiceFilter.Matches).OrderBy(o => o.TxnDate).Select(o => (IInvoiceRet)new InvoiceRet(c, o)).ToList();
            return Response.Found(found, l => new InvoiceRetList(l));
        }
    }
    #endregion

    #region Received payments
    public class AppliedToTxnAdd
    {
        public QBValue<string> TxnID { get; } = new QBValue<string>();
        public QBValue<double> PaymentAmount { get; } = new QBValue<double>();
    }
    public class ORApplyPayment
    {
        public QBValue<bool> IsAutoApply { get; } = new QBValue<bool>();
        public QBList<AppliedToTxnAdd> AppliedToTxnAddList { get; } = new QBList<AppliedToTxnAdd>();
    }
    public interface IReceivePaymentAdd
    {
        QBBaseRef CustomerRef { get; } QBValue<DateTime> TxnDate { get; } QBValue<string> RefNumber { get; } QBValue<double> TotalAmount { get; }
        QBBaseRef PaymentMethodRef { get; } QBValue<string> Memo { get; } ORApplyPayment ORApplyPayment { get; }
    }
    /// <summary>Receives a payment, applied to the listed invoices of the customer, or with
    /// IsAutoApply to the customer's open invoices, oldest first; what is left stays a credit.</summary>
    public class ReceivePaymentAdd : Request, IReceivePaymentAdd
    {
        public QBBaseRef CustomerRef { get; } = new QBBaseRef();
        public QBValue<DateTime> TxnDate { get; } = new QBValue<DateTime>();
        public QBValue<string> RefNumber { get; } = new QBValue<string>();
        public QBValue<double> TotalAmount { get; } = new QBValue<double>();
        public QBBaseRef PaymentMethodRef { get; } = new QBBaseRef();
        public QBValue<string> Memo { get; } = new QBValue<string>();
        public ORApplyPayment ORApplyPayment { get; } = new ORApplyPayment();
        internal override Response Run(Company c)
        {
            var customer = CustomerRef.Find(c.Customers);
            if (customer == null) { return Response.BadRef("customer", CustomerRef.Text); }
            var method = PaymentMethodRef.Find(c.PaymentMethods);
            if (PaymentMethodRef.IsSet && method == null) { return Response.BadRef("payment method", PaymentMethodRef.Text); }
            var total = Math.Round(TotalAmount.GetValue(), 2);
            var p = new Txn { TxnDate = TxnDate.Or(DateTime.Today).Date, RefNumber = RefNumber.Or(null), Memo = Memo.Or(null), CustomerID = customer.ListID, PaymentMethod = method?.Name, TotalAmount = total };
            var open = c.Invoices.Where(o => o.CustomerID == customer.ListID).ToList();
            foreach (var a in ORApplyPayment.AppliedToTxnAddList.Items)
            {
                if (!open.Any(o => o.TxnID == a.TxnID.GetValue())) { return Response.NotFound("invoice of the customer", a.TxnID.GetValue()); }
                p.Applied.Add(new Applied { TxnID = a.TxnID.GetValue(), Amount = Math.Round(a.PaymentAmount.GetValue(), 2) });
            }
            if (ORApplyPayment.IsAutoApply.Or(false))
            {
                var left = total;
                foreach (var t in open.OrderBy(o => o.TxnDate))
                {
                    var amount = Math.Min(left, c.InvoiceBalance(t));
                    if (amount <= 0) { continue; }
                    p.Applied.Add(new Applied { TxnID = t.TxnID, Amount = amount });
                    left = Math.Round(left - amount, 2);
                }
            }
            if (p.Applied.Sum(o => o.Amount) > total + 0.005) { return Response.Error(3000, "The amounts applied are more than the payment's total amount."); }
            p.TxnID = c.NewId();
            p.EditSequence = c.NewSeq();
            c.Payments.Add(p);
            return Response.Ok(new ReceivePaymentRet(c, p, true));
        }
    }

    public class AppliedToTxnRet
    {
        public QBValue<string> TxnID { get; }
        internal AppliedToTxnRet(Applied a) { TxnID = new QBValue<string>(a.TxnID); }
    }
    public interface IReceivePaymentRet
    {
        QBValue<string> TxnID { get; } QBValue<DateTime> TxnDate { get; } QBValue<string> Memo { get; } QBBaseRef CustomerRef { get; }
        QBValue<double> TotalAmount { get; } RetList<AppliedToTxnRet> AppliedToTxnRetList { get; }
    }
    public interface IReceivePaymentRetList : IRetList<IReceivePaymentRet> { }
    /// <summary>A payment as answered; AppliedToTxnRetList is there when line items were asked for
    /// and the payment is applied, else null.</summary>
    public class ReceivePaymentRet : IReceivePaymentRet
    {
        public QBValue<string> TxnID { get; }
        public QBValue<DateTime> TxnDate { get; }
        public QBValue<string> Memo { get; }
        public QBBaseRef CustomerRef { get; }
        public QBValue<double> TotalAmount { get; }
        public RetList<AppliedToTxnRet> AppliedToTxnRetList { get; }
        internal ReceivePaymentRet(Company c, Txn p, bool lines)
        {
            TxnID = new QBValue<string>(p.TxnID);
            TxnDate = new QBValue<DateTime>(p.TxnDate);
            Memo = Company.Opt(p.Memo);
            CustomerRef = QBBaseRef.Of(c.Customers.FirstOrDefault(o => o.ListID == p.CustomerID));
            TotalAmount = new QBValue<double>(p.TotalAmount);
            AppliedToTxnRetList = lines && p.Applied.Count > 0 ? new RetList<AppliedToTxnRet>(p.Applied.Select(o => new AppliedToTxnRet(o))) : null;
        }
    }
    public class ReceivePaymentRetList : RetList<IReceivePaymentRet>, IReceivePaymentRetList { internal ReceivePaymentRetList(IEnumerable<IReceivePaymentRet> l) : base(l) { } }

    public class ORTxnQuery { public TxnFilter TxnFilter { get; } = new TxnFilter(); }
    public interface IReceivePaymentQuery { ORTxnQuery ORTxnQuery { get; } QBValue<bool> IncludeLineItems { get; } }
    public class ReceivePaymentQuery : Request, IReceivePaymentQuery
    {
        public ORTxnQuery ORTxnQuery { get; } = new ORTxnQuery();
        public QBValue<bool> IncludeLineItems { get; } = new QBValue<bool>();
        internal override bool Changes => false;
        internal override Response Run(Company c)
        {
            var found = c.Payments.Where(ORTxnQuery.TxnFilter.Matches).OrderBy(o => o.TxnDate)
                .Select(o => (IReceivePaymentRet)new ReceivePaymentRet(c, o, IncludeLineItems.Or(false))).ToList();
            return Response.Found(found, l => new ReceivePaymentRetList(l));
        }
    }
    #endregion

    #region The company file
    enum ItemKind { Service, Inventory, NonInventory, OtherCharge }
    class ListEntry
    {
        public string ListID, EditSequence, Name, LastName, Phone, Mobile;
        public ItemKind? Kind;
        public double? Price;
        public string[] Accounts;
        public bool? IsTaxable;
    }
    class Line
    {
        public string TxnLineID, Item, Desc, Other1, SalesTaxCode;
        public double? Rate, Quantity;
        public double Amount;
        internal Line Copy() => (Line)MemberwiseClone();
    }
    class Applied { public string TxnID; public double Amount; }
    /// <summary>An invoice (Lines) or a received payment (TotalAmount, PaymentMethod, Applied).</summary>
    class Txn
    {
        public string TxnID, EditSequence, RefNumber, Memo, Other, CustomerID, PaymentMethod;
        public DateTime TxnDate;
        public double TotalAmount;
        public List<Line> Lines = new List<Line>();
        public List<Applied> Applied = new List<Applied>();
        [JsonIgnore] public double Total => Math.Round(Lines.Sum(o => o.Amount), 2);
    }

    /// <summary>The company file's content.</summary>
    class Company
    {
        public long NextId = 1;
        public List<ListEntry> Customers = new List<ListEntry>(), Items = new List<ListEntry>(), PaymentMethods = new List<ListEntry>(),
            Accounts = new List<ListEntry>(), SalesTaxCodes = new List<ListEntry>();
        public List<Txn> Invoices = new List<Txn>(), Payments = new List<Txn>();

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented, Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() } };

        internal string NewId() => $"{NextId++:X}-{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
        internal string NewSeq() => (NextId++).ToString();

        internal static Company New()
        {
            var c = new Company();
            ListEntry Entry(string name) => new ListEntry { ListID = c.NewId(), EditSequence = c.NewSeq(), Name = name };
            foreach (var n in new[] { "Cash", "Check", "American Express", "Discover", "MasterCard", "Visa" }) { c.PaymentMethods.Add(Entry(n)); }
            foreach (var n in new[] { "Accounts Receivable", "Undeposited Funds", "Inventory Asset", "Sales", "Cost of Goods Sold" }) { c.Accounts.Add(Entry(n)); }
            foreach (var n in new[] { "Tax", "Non" }) { var e = Entry(n); e.IsTaxable = n == "Tax"; c.SalesTaxCodes.Add(e); }
            return c;
        }
        internal static Company Load(string path) =>
            JsonConvert.DeserializeObject<Company>(File.ReadAllText(path), Settings) ?? throw new InvalidDataException($"The company file {path} is empty.");
        internal void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(this, Settings));
            if (File.Exists(path)) { File.Delete(path); }
            File.Move(path + ".tmp", path);
        }

        internal double InvoiceBalance(Txn t) => Math.Round(t.Total - Payments.SelectMany(p => p.Applied).Where(a => a.TxnID == t.TxnID).Sum(a => a.Amount), 2);
        internal double CustomerBalance(string listID) =>
            Math.Round(Invoices.Where(o => o.CustomerID == listID).Sum(o => o.Total) - Payments.Where(o => o.CustomerID == listID).Sum(o => o.TotalAmount), 2);

        internal static QBValue<string> Opt(string s) => s == null ? null : new QBValue<string>(s);
        /// <summary>Name / RefNumber matching, case-insensitive; an unset pattern matches all.</summary>
        internal static bool Match(string value, QBValue<string> pattern, QBValue<ENMatchCriterion> how)
        {
            if (!pattern.IsSet) { return true; }
            if (value == null) { return false; }
            var p = pattern.GetValue() ?? "";
            var cmp = StringComparison.OrdinalIgnoreCase;
            switch (how.Or(ENMatchCriterion.mcStartsWith))
            {
                case ENMatchCriterion.mcContains: return value.IndexOf(p, cmp) >= 0;
                case ENMatchCriterion.mcEndsWith: return value.EndsWith(p, cmp);
                default: return value.StartsWith(p, cmp);
            }
        }
    }
    #endregion
}
