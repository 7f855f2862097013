/*
 * Saves restaurant orders by building large T-SQL batches as strings and running them through
 * clsDBProcess. InsertOrder either allocates a new SALEDATE/CHECK_NO pair or, for an existing
 * order, deletes its detail, modifier and memo rows and rewrites header, detail, tax, delivery and
 * received rows in one batch; AppenedOrderItem emits the per-line inserts and recurses once into
 * sub-items. After an update, snapshots of ORDER_D taken before and after the batch are matched to
 * restore REG_DATE and REG_EMPCODE on unchanged lines and flag the rest for the kitchen display.
 * Printing then runs on background tasks tracked in the static PrintTasks list under
 * printTaskLock. Other static methods build a payment insert command, cancel an order, store
 * evaluation answers and read the received status.
 */
using ZENMETOR.Util;
using POPsAPI.Common;
using POPsAPI.Exceptions;
using POPsAPI.Helper;
using POPsAPI.Repositories.Bundle;
using Models.Enum;
using POPs;
using Models.KitchenMemo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Order = Models.Order;
using OrderID = Models.OrderID;
using OrderItem = Models.OrderItem;
using System.Threading.Tasks;
using System.Collections;

namespace POPsAPI.Repositories
{
    /// <summary>
    /// Holds no instance state: every member is static, so the ignore list and the print task list
    /// are shared by every caller in the process.
    /// </summary>
    public class OrderRepository : BaseRepository
    {
        #region Parameters
        /// <summary>
        /// Column names left out when an ORDER_D row is turned into comparable content text, so a
        /// change only in these columns does not count as a changed line. InitIgnoreColsForCompare
        /// clears and refills it before each update comparison.
        /// </summary>
        public static List<string> ignoreColsWhenCompareOldAndNewOrder = new List<string>();
        /// <summary>
        /// Print tasks still in flight. Entries are added inside printTaskLock when printing
        /// starts, and a continuation removes them when the outer task completes successfully.
        /// </summary>
        public static List<Task> PrintTasks = new List<Task>();
        /// <summary>
        /// Guards PrintTasks, because List&lt;T&gt; is not safe for concurrent Add and Remove from
        /// the thread-pool continuations.
        /// </summary>
        private static object printTaskLock = new object();

        #endregion

        #region Methods

        #region InsertOrder
        /// <summary>
        /// DownGrade to DB 2008 from Dev db2014 0.4.3 -- 21/04/2022
        /// </summary>
        public static OrderID InsertOrder(Order order, InsertOrderBundle bundle, SourceTypeEnum sourceType, string sourceID, string saledate = null, string checkno = null, string cancelReason = "")
        {
            // 在 MS SQL Server 中 多層級指令最大 32 ， 其中第 0 層已經被系統使用 ，因此實際使用量為 31 ，在使用必須 注意 不要超過 31 層 否則會有 SQL 例外發生
            StringBuilder sbQuery = new StringBuilder();
            // Keyed by position in the post-save content list. The first dictionary maps a new row
            // to the old row with identical content; the second collects positions with no such
            // match, whose values stay null.
            var oldOrderItemContent = new Dictionary<int, Helper.OrderItemContent>();
            var newOrderItemContent = new Dictionary<int, Helper.OrderItemContent>();
            List<OrderItemContent> oldItemsContentIgnoredRegDateToo = null;
            List<OrderItemContent> newItemsContent = null;
            List<OrderItemContent> oldOrderItemCompareContents = null;
            List<OrderItemContent> newItemsContentIgnoredRegDateToo = null;
            List<CancelledOrderItemDate> cancelledItemsDates = null;
            try
            {
                POPs.TABLEINFO m_tinfo;
                // A POS id supplied in the bundle wins; otherwise the local one is used for every
                // ORDER_D row written below.
                string posID = bundle.PosID ?? clsUtil.getposid();
                String firstdate = null;
                string customercode = order.Customer == null ? "" : OrderHelper.GetOrInsertCustomer(order.Customer);
                string custname = order.Customer == null ? "" : order.Customer.LastName;
                string customerphone = order.Customer == null ? "" : order.Customer.Phone;
                string sprovider_code = order.ServiceProvider;
                double inAmt = order.OverrideAmt;
                // An explicit tax override is used as-is; otherwise tax is derived from the
                // override amount. The surcharge and delivery calculations below can still change
                // sumtax through ref.
                double sumtax = order.OverrideSumTax.HasValue ? order.OverrideSumTax.Value : OrderHelper.CalculateSumTax(inAmt);
                string empcode = !string.IsNullOrWhiteSpace(order.ServerEmpCode) ? order.ServerEmpCode : clsUtil.getempno();
                bool mustHide = false;
                bool isUpdate = false;
                // Both keys are needed to name an existing order. When every item is cancelled,
                // the whole order is cancelled and the same id is returned without saving
                // anything. An empty item list also satisfies All, so it takes this path too.
                if (!string.IsNullOrWhiteSpace(saledate) && !string.IsNullOrWhiteSpace(checkno))
                {
                    if (order.OrderItems.All(o => o.Cancelled))
                    {
                        CancelOrder(order.TableCode, saledate, checkno, cancelReason);
                        return new OrderID(saledate, checkno);
                    }
                }
                // Passed into dbo.F_CHECKNO when a new check number is allocated below.
                string openingTime = Util.GetOpenningTime();
                // Sets shared process state on clsOrdCommon that StartCalcSurcharge reads below,
                // so it must run before the surcharge block.
                Initializer.clsOrdCommon.m_takeProcess = Initializer.clsOrdCommon.convprocess(OrderHelper.FromProcType(order.OrderType).ToString());
                // A caller-supplied table info is used whole. Otherwise one is built with zero
                // discount rate and price, so dcall is computed from those zeros and inAmt.
                if (order.TableInfo != null)
                {
                    m_tinfo = order.TableInfo.Value;
                }
                else
                {
                    m_tinfo = new POPs.TABLEINFO();
                    m_tinfo.dDelCharge = order.DeliveryInfo != null ? order.DeliveryInfo.DeliveryCharge : 0;
                    m_tinfo.tablecode = order.TableCode;
                    m_tinfo.dcrate = 0;
                    m_tinfo.dcprice = 0;
                    m_tinfo.strSurcharge_Rate_Bas = "";
                    m_tinfo.dc_ratebas = "";
                    m_tinfo.numguest = "0";
                    m_tinfo.PagerNo = null;
                    m_tinfo.Copoun = null;
                    m_tinfo.DiscountBy = null;
                    m_tinfo.dcall = OrderHelper.CalculateDCALL(inAmt, m_tinfo.dcrate, m_tinfo.dcprice);
                    m_tinfo.CarNumber = order.CarNumber;
                }

                // The existence check runs only for a non-ReOrder call with both keys. A ReOrder
                // call, or one that names an order that is not stored, falls into the new-order
                // branch and gets a fresh check number.
                bool isOldOrderExist = false;
                if (!bundle.ReOrder && !string.IsNullOrWhiteSpace(saledate) && !string.IsNullOrWhiteSpace(checkno))
                {
                    SqlCommand existCmd = new SqlCommand("SELECT count(*) FROM ORDER_H WHERE SALEDATE = @saledate AND CHECK_NO = @checkno");
                    existCmd.Parameters.AddWithValue("@saledate", saledate);
                    existCmd.Parameters.AddWithValue("@checkno", checkno);
                    // DBSelect returns the count as text, so any result other than "0" means the
                    // order exists and the call becomes an update.
                    isOldOrderExist = clsDBProcess.DBSelect(existCmd, true) != "0";
                }
                if (!isOldOrderExist)
                {
                    // One batch allocates the number: F_CHECKNO returns a combined key, the left 8
                    // characters become the sale date, the right 5 the check number, the pair is
                    // recorded in check_num and then selected back.
                    StringBuilder strResult = new StringBuilder();
                    strResult.AppendLine("declare @cucheckno char(5),@ckey char(13) ");
                    strResult.AppendLine("declare @cudate char(8) ");
                    strResult.AppendLine("select @ckey = dbo.F_CHECKNO('" + openingTime + "') ");
                    strResult.AppendLine("select @cudate = left(@ckey,8) ");
                    strResult.AppendLine("select @cucheckno = right(@ckey,5) ");
                    strResult.AppendLine("insert into check_num select @cudate,@cucheckno ");
                    strResult.AppendLine("select @cudate as SALEDATE ,@cucheckno as CHECK_NO ");

                    DataTable pResult = new DataTable();
                    clsDBProcess.DBSelect(strResult.ToString(), pResult, true, true);
                    // The loop keeps the values from the last returned row; with no rows, saledate
                    // and check_num keep whatever the table info already held.
                    foreach (DataRow prr in pResult.Rows)
                    {
                        m_tinfo.saledate = prr[0].ToString();
                        m_tinfo.check_num = prr[1].ToString();
                    }
                    pResult.Dispose();
                }
                else // Update Order
                {
                    // Update path: the caller's keys are reused. The ignore list is rebuilt here
                    // so that the before and after snapshots taken below use the same column set.
                    isUpdate = true;
                    InitIgnoreColsForCompare();
                    m_tinfo.saledate = saledate;
                    m_tinfo.check_num = checkno;

                    cancelledItemsDates = new List<CancelledOrderItemDate>();

                    ArrayList cancelledItemsDatesResult = new ArrayList();
                    // Reads the timestamps of existing cancel lines (LNO 0 rows with CANCEL_SNO
                    // set). AppenedOrderItem looks these up by cancel sno so that re-inserted
                    // cancel lines keep their original REG_DATE instead of getdate(). Int32.Parse
                    // throws on a non-numeric CANCEL_SNO.
                    clsDBProcess.DBSelect(string.Format("SELECT CANCEL_SNO, REG_DATE FROM ORDER_D WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}' AND CANCEL_SNO IS NOT NULL AND LNO = 0", saledate, checkno), cancelledItemsDatesResult, true);
                    foreach (string[] r in cancelledItemsDatesResult)
                    {
                        cancelledItemsDates.Add(new CancelledOrderItemDate(Int32.Parse(r[0]), r[1]));
                    }
                }

                //Add Surcharge
                if (sourceType != SourceTypeEnum.POS_API)
                {
                    // Surcharge and delivery are skipped for POS_API orders. clsOrdCommon works on
                    // the table info given by settinfo, so the order settinfo, calculations,
                    // gettinfo matters: reading back before the calculations would lose the
                    // surcharge fields.
                    double patm = order.SubTotal;
                    Initializer.clsOrdCommon.settinfo(m_tinfo);
                    Initializer.clsOrdCommon.StartCalcSurcharge(ref patm, ref sumtax, Initializer.clsOrdCommon.m_takeProcess); // 叫用物件計算服務費
                    Initializer.clsOrdCommon.StartCalcDelivery(ref patm, ref sumtax, "");
                    m_tinfo = Initializer.clsOrdCommon.gettinfo();
                }

                if (isUpdate)
                {
                    // Both snapshots must be taken before the batch runs, because the batch
                    // deletes and reinserts every ORDER_D row. The second snapshot ignores only
                    // REG_DATE, SizeChanged and REG_EMPCODE and is used to restore employee codes.
                    oldOrderItemCompareContents = OrderHelper.GetContentStringOfOrderD(saledate, checkno, ignoreColsWhenCompareOldAndNewOrder.ToArray());
                    oldItemsContentIgnoredRegDateToo = OrderHelper.GetContentStringOfOrderD(saledate, checkno, "REG_DATE", "SizeChanged", "REG_EMPCODE");

                    // The stored first date is read so that the rewritten header and
                    // ORDER_RECEIVED keep the original placement time.
                    firstdate = clsDBProcess.DBSelect(string.Format("SELECT FIRST_DATE FROM ORDER_H WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", saledate, checkno), true);

                    // Deleting the detail, memo and modifier rows in the same batch ahead of the
                    // inserts lets the full item list be rewritten with fresh SNO/LNO numbering.
                    sbQuery.AppendLine(string.Format("DELETE FROM ORDER_D WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", saledate, checkno));
                    sbQuery.AppendLine(string.Format("DELETE FROM ORDER_K WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", saledate, checkno));
                    sbQuery.AppendLine(string.Format("DELETE FROM ORDER_M WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", saledate, checkno));
                }

                // Declared once for the whole batch because every item and every modifier or memo
                // block reuses them; declaring them again in the same batch would be a T-SQL
                // error.
                sbQuery.AppendLine("DECLARE @tmCode varchar(max)");
                sbQuery.AppendLine("declare @tno int");
                // Every branch declares @CUSTOMERCODE, because the ORDER_H statement always refers
                // to it. Only delivery-flagged Delivery or Collection orders without a code
                // compute the next one: with an empty CUSTOMER table, the seed '10000000' plus one
                // gives 10000001.
                if (order.OrderType == Order.OrderTypeEnum.Delivery || order.OrderType == Order.OrderTypeEnum.Collection)
                    if (order.IsDelivery)
                    {
                        sbQuery.AppendLine("/* CUSTOMER_CODE °¡Á®¿À±â */");
                        sbQuery.AppendLine("DECLARE @CUSTOMERCODE CHAR(8)");
                        sbQuery.AppendLine("IF '" + customercode + "' = ''");
                        sbQuery.AppendLine("	BEGIN");
                        sbQuery.AppendLine("		SELECT @CUSTOMERCODE = ISNULL(MAX(CUSTOMER_CODE) , '10000000') + 1 FROM CUSTOMER");
                        sbQuery.AppendLine("	END");
                        sbQuery.AppendLine("ELSE");
                        sbQuery.AppendLine("		SET @CUSTOMERCODE = '" + customercode + "'");
                        sbQuery.AppendLine("");
                    }
                    else
                    {
                        sbQuery.AppendLine("DECLARE @CUSTOMERCODE CHAR(8)");
                        sbQuery.AppendLine("SET @CUSTOMERCODE = '" + customercode + "'");
                        sbQuery.AppendLine("");
                    }
                else // 非外帶不進行遞增
                {
                    sbQuery.AppendLine("DECLARE @CUSTOMERCODE CHAR(8)");
                    sbQuery.AppendLine("SET @CUSTOMERCODE = '" + customercode + "'");
                    sbQuery.AppendLine("");
                }

                // Tip mode comes from a config position. "1" applies the percentage only when the
                // guest count reaches the configured number, "2" always applies it, and "3"
                // applies it only when the amount reaches the configured value. For example, an
                // inAmt of 200 at 10 percent gives 200 * 10 * 0.01 = 20. Any other mode leaves
                // TipAmt as it was.
                if (!String.IsNullOrEmpty(clsConfig.codevals("CF118", 15)) && clsConfig.codevals("CF118", 15) != "0")
                {
                    string cNo;
                    string cPerson;
                    switch (clsConfig.codevals("CF118", 15))
                    {
                        case "1":
                            cNo = clsConfig.codevals("CF118", 9);
                            cPerson = clsConfig.codevals("CF118", 10);
                            if (clsUtil.str2int32(m_tinfo.numguest) >= clsUtil.str2int32(cNo))
                                m_tinfo.TipAmt = inAmt * clsUtil.str2float(cPerson) * 0.01;
                            break;

                        case "2":
                            cPerson = clsConfig.codevals("CF118", 10);
                            m_tinfo.TipAmt = inAmt * clsUtil.str2float(cPerson) * 0.01;
                            break;

                        case "3":
                            cNo = clsConfig.codevals("CF118", 9);
                            cPerson = clsConfig.codevals("CF118", 10);
                            if (inAmt >= clsUtil.str2float(cNo))
                                m_tinfo.TipAmt = inAmt * clsUtil.str2float(cPerson) * 0.01;
                            break;
                    }
                }
                // Zeroed before the header values are built, so the no-tax case subtracts nothing
                // from TAX and writes zero into the surcharge and delivery tax columns.
                if (order.NoTax)
                {
                    m_tinfo.dDelChargeTax = m_tinfo.dSurcharge_Tax = 0;
                }

                // Values are stored as ready-made SQL literal text, with quotes included where
                // needed. ConvertOrderHToQuery pastes them in verbatim, drops null entries on
                // insert and writes NULL for them on update.
                var orderH = new Dictionary<string, object>();
                string tempPayCard = order.PayCard.HasValue ? ((int)order.PayCard.Value).ToString() : "NULL";
                orderH.Add("TAB_CODE", "'" + m_tinfo.tablecode + "'");
                orderH.Add("SALEDATE", "'" + m_tinfo.saledate + "'");
                orderH.Add("CHECK_NO", "'" + m_tinfo.check_num + "'");
                orderH.Add("PERSON", string.IsNullOrWhiteSpace(m_tinfo.numguest) ? "0" : m_tinfo.numguest);
                orderH.Add("AMT", inAmt);
                // The header TAX excludes the surcharge and delivery taxes, which have their own
                // columns. For example, sumtax 12 with surcharge tax 2 and delivery tax 1 stores
                // 9.
                orderH.Add("TAX", sumtax - m_tinfo.dSurcharge_Tax - m_tinfo.dDelChargeTax);
                orderH.Add("DC_RATE", m_tinfo.dcrate);
                orderH.Add("DC_AMT", m_tinfo.dcprice);
                orderH.Add("DC_ALL", m_tinfo.dcall);
                orderH.Add("FIRST_EMPCODE", Util.GetValueOrNULL(empcode));
                orderH.Add("DEL_CHARGE", m_tinfo.dDelCharge);
                orderH.Add("DC_Auth", Util.GetValueOrNULL(m_tinfo.DiscountBy, true));
                if (order.OrderType != Order.OrderTypeEnum.Delivery || order.OrderType != Order.OrderTypeEnum.Collection)
                {
                    orderH.Add("CUSTOMERNAME", Util.GetValueOrNULL(custname == "" ? null : custname, true));
                    orderH.Add("CUSTOMERPHONE", Util.GetValueOrNULL(customerphone == "" ? null : customerphone, true));
                }

                orderH.Add("SURCHARGE_RATE", m_tinfo.dSurcharge_Rate);
                orderH.Add("SURCHARGE", m_tinfo.dSurcharge);
                orderH.Add("SURCHARGE_TAX", m_tinfo.dSurcharge_Tax);
                orderH.Add("SURCHARGE_RATE_BAS", Util.GetValueOrNULL(m_tinfo.strSurcharge_Rate_Bas));
                orderH.Add("DEL_CHARGE_TAX", m_tinfo.dDelChargeTax);
                orderH.Add("NOTAX", order.NoTax ? "1" : "0");
                orderH.Add("TIP_AMT", clsConfig.clacformatapply_price("110", m_tinfo.TipAmt));
                orderH.Add("SERVER_EMPCODE", Util.GetValueOrNULL(empcode));

                // An update keeps the stored first date. A new Collection order uses the collect
                // date from the table info, and any other new order uses the server time.
                if (order.OrderType != Order.OrderTypeEnum.Collection)
                    orderH.Add("FIRST_DATE", isUpdate ? string.Format("'{0}'", clsUtil.ToSQLDatetime(firstdate)) : "GETDATE()");
                else if (order.OrderType == Order.OrderTypeEnum.Collection)
                {
                    orderH.Add("FIRST_DATE", isUpdate ? string.Format("'{0}'", clsUtil.ToSQLDatetime(firstdate)) : string.Format("'{0}'", clsUtil.ToSQLDatetime(m_tinfo.CollectDate)));
                }

                orderH.Add("LAST_DATE", "GETDATE()");

                orderH.Add("DC_RATE_BAS", Util.GetValueOrNULL(m_tinfo.dc_ratebas));

                orderH.Add("BUSI_TYPE", "'" + OrderHelper.FromProcType(order.OrderType) + "'");
                orderH.Add("SOURCE_TYPE", (int)sourceType);
                // Only MT_API orders carry a branch code; every other source writes NULL.
                orderH.Add("BRANCH_CODE", sourceType == SourceTypeEnum.MT_API ? m_tinfo.branch : "NULL");
                orderH.Add("SOURCE_ID", Util.GetValueOrNULL(sourceID, true));
                orderH.Add("NOTE", Util.GetValueOrNULL(order.Note, true));
                // Left unquoted so that SQL Server resolves it to the variable declared earlier in
                // the same batch.
                orderH.Add("CUSTOMER_CODE", "@CUSTOMERCODE");

                // STATE is added only for held orders. Otherwise the key is absent, so an insert
                // takes the column default and an update leaves STATE unchanged.
                if (order.HoldOrder)
                    orderH.Add("STATE", "'R'");

                orderH.Add("SPROVIDER_CODE", Util.GetValueOrNULL(sprovider_code));
                // Paid status and pay card are stored only when a service provider code is
                // present; otherwise 0 and NULL.
                orderH.Add("PAID", !string.IsNullOrWhiteSpace(sprovider_code) ? (int)order.PayStatus : 0);
                orderH.Add("PAYCARD", !string.IsNullOrWhiteSpace(sprovider_code) ? tempPayCard : "NULL");

                orderH.Add("PAGER_NO", Util.GetValueOrNULL(m_tinfo.PagerNo, true));
                orderH.Add("Coupon", Util.GetValueOrNULL(m_tinfo.Copoun, true));
                orderH.Add("CAR_NUMBER", Util.GetValueOrNULL(m_tinfo.CarNumber, true));
                // The header is written hidden at first. The UPDATE near the end of the batch sets
                // the final HIDE value, so the order stays hidden until the whole batch has run.
                orderH.Add("HIDE", '1');
                orderH.Add("REG_EMPCODE", m_tinfo.EmpCode);
                orderH.Add("DISABLE_TABLE_CHARGE", order.IsDisableTableCharge ? 1 : 0);
                // Produces an INSERT for a new order or an UPDATE keyed on the sale date and check
                // number for an existing one.
                sbQuery.Append(ConvertOrderHToQuery(m_tinfo, isUpdate, orderH));
                sbQuery.AppendLine();

                // Clean ORDER_TAX every save
                if (clsConfig.codevals("CF118", 4) != "" && clsConfig.codevals("CF118", 4) != "0" || !string.IsNullOrEmpty(m_tinfo.strSurcharge_Rate_Bas))
                {
                    // Because && binds tighter than ||, this block runs when the config value is
                    // neither empty nor "0", or when a surcharge basis is set. The three surcharge
                    // taxes are read from the calculated tax list, or default to 0 when no list
                    // exists.
                    var t1 = m_tinfo.slstSurchargeTaxs != null ? clsUtil.str2float(m_tinfo.slstSurchargeTaxs["TAX1"].ToString()) : 0;
                    var t2 = m_tinfo.slstSurchargeTaxs != null ? clsUtil.str2float(m_tinfo.slstSurchargeTaxs["TAX2"].ToString()) : 0;
                    var t3 = m_tinfo.slstSurchargeTaxs != null ? clsUtil.str2float(m_tinfo.slstSurchargeTaxs["TAX3"].ToString()) : 0;
                    if (order.NoTax)
                    {
                        t1 = t2 = t3 = 0;
                    }
                    // Clears every ORDER_TAX row of the order, type 2 included, before the type 1
                    // surcharge row is inserted. The delivery block below rewrites its own type 2
                    // row.
                    sbQuery.AppendLine(string.Format("DELETE FROM ORDER_TAX WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", saledate, checkno));

                    sbQuery.AppendLine("INSERT INTO ORDER_TAX (TAB_CODE, SALEDATE");
                    sbQuery.AppendLine("					 , CHECK_NO, TAXTYPE");
                    sbQuery.AppendLine("					 , CHARGEAMT");
                    sbQuery.AppendLine("					 , TAX1, TAX2, TAX3)");
                    sbQuery.AppendLine("VALUES('" + m_tinfo.tablecode + "','" + m_tinfo.saledate + "'");
                    sbQuery.AppendLine("	    , '" + m_tinfo.check_num + "', '1'");
                    sbQuery.AppendLine("	    , " + m_tinfo.dSurcharge);

                    sbQuery.AppendLine("	    , " + t1 + ", " + t2 + ", " + t3 + ")");
                    sbQuery.AppendLine("");
                }

                // 外賣加上外送費
                if (order.OrderType == Order.OrderTypeEnum.Delivery || order.OrderType == Order.OrderTypeEnum.Collection)
                    if (order.IsDelivery)
                    {
                        // Delivery-flagged Delivery or Collection orders get a type 2 tax row that
                        // holds the delivery charge with zero taxes.
                        sbQuery.AppendLine(string.Format("DELETE FROM ORDER_TAX WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}' AND TAXTYPE = '2'", saledate, checkno));

                        sbQuery.AppendLine("INSERT INTO ORDER_TAX (TAB_CODE, SALEDATE");
                        sbQuery.AppendLine("					 , CHECK_NO, TAXTYPE");
                        sbQuery.AppendLine("					 , CHARGEAMT");
                        sbQuery.AppendLine("					 , TAX1, TAX2, TAX3)");
                        sbQuery.AppendLine("VALUES('" + m_tinfo.tablecode + "','" + m_tinfo.saledate + "'");
                        sbQuery.AppendLine("	    , '" + m_tinfo.check_num + "', '2'");
                        sbQuery.AppendLine("	    , " + m_tinfo.dDelCharge);
                        sbQuery.AppendLine("	    , 0, 0, 0)");
                        sbQuery.AppendLine("");
                    }

                // SNO follows list order starting at 1, so AppenedOrderItem can turn an item's
                // list index into its SNO when it sets CANCEL_SNO.
                int sno = 0;
                foreach (var item in order.OrderItems)
                {
                    // Items without an item code get one resolved before their rows are built.
                    if (item.ItemCode == null)
                        OrderHelper.SetDBItemCode(item);

                    sno++;
                    AppenedOrderItem(sbQuery, order, item.ItemCode, item.ItemCode, sno, 0, posID, m_tinfo, item, isUpdate, ref cancelledItemsDates);
                }

                // Each cancelled item is written a second time as a reversal line after all normal
                // lines. For items [X, Y cancelled, Z], X, Y and Z get SNO 1 to 3, and Y's
                // reversal gets SNO 4 with CANCEL_SNO 2 and a negated quantity.
                foreach (var item in order.OrderItems.Where(i => i.Cancelled))
                {
                    sno++;
                    AppenedOrderItem(sbQuery, order, item.ItemCode, item.ItemCode, sno, 0, posID, m_tinfo, item, isUpdate, ref cancelledItemsDates, true);
                }

                if (order.OrderType == Order.OrderTypeEnum.Delivery || order.OrderType == Order.OrderTypeEnum.Collection)
                    if (order.IsDelivery && order.DeliveryInfo != null)
                    {
                        // Rewrites the delivery row for delivery-flagged orders that carry
                        // delivery info. Single quotes in the memo are doubled so the literal
                        // stays valid, and the address code is resolved or inserted through the
                        // helper.
                        sbQuery.AppendLine(string.Format("DELETE FROM ORDER_DEL WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", saledate, checkno));

                        sbQuery.AppendLine("INSERT INTO ORDER_DEL( TAB_CODE, SALEDATE");
                        sbQuery.AppendLine("					 , CHECK_NO, DEL_EMPCODE");
                        sbQuery.AppendLine("					 , STATE, DEP_DATE");
                        sbQuery.AppendLine("					 , ARR_DATE, DEL_CHARGE");
                        sbQuery.AppendLine("					 , DEL_COMP, DEL_MEMO ");
                        sbQuery.AppendLine("					 , ADDRESS_CODE)");
                        sbQuery.AppendLine("VALUES ( '" + m_tinfo.tablecode + "', '" + m_tinfo.saledate + "'");
                        sbQuery.AppendLine("		 , '" + m_tinfo.check_num + "', null");
                        sbQuery.AppendLine("		 , 0, null");
                        sbQuery.AppendLine("		 , null, " + m_tinfo.dDelCharge);
                        sbQuery.AppendLine("		 , " + order.DeliveryInfo.DeliveryComp);
                        sbQuery.AppendLine("		 , '" + order.DeliveryInfo.DeliveryMemo?.Replace("'", "''") + "'");
                        sbQuery.AppendLine("		 , '" + OrderHelper.GetOrInsertCustomerAddressCode(order.DeliveryInfo, customercode) + "')");
                        sbQuery.AppendLine("");
                    }
                // Marks the table as state '1' and stamps it, whether the order is new or updated.
                sbQuery.AppendLine("UPDATE TAB ");
                sbQuery.AppendLine("SET STATE = '1'");
                sbQuery.AppendLine(", REG_DATE = GETDATE() ");
                sbQuery.AppendLine("WHERE TAB_CODE = '" + m_tinfo.tablecode + "'");

                sbQuery.AppendLine("");

                // POS_API and MT_API orders write no ORDER_RECEIVED row, and mustHide stays false
                // for them.
                if (sourceType != SourceTypeEnum.POS_API
                    && sourceType != SourceTypeEnum.MT_API)
                { // (M-328) Push Order to Kitchen Screen immediately as soon as received.
                    // The config value is a comma list of source type numbers; int.Parse throws on
                    // an entry that is not a number. A source in the list is shown at once; any
                    // other source is hidden.
                    var isOrderHIDE = (clsConfig.codevals("CF153", 2)?.Split(',').Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => int.Parse(p.ToString())).Cast<SourceTypeEnum>()).Contains(sourceType);

                    if (isOrderHIDE == true)
                        mustHide = false;
                    else
                        mustHide = true;

                    // The row is deleted and reinserted, so an update replaces its status. STATUS
                    // is 0 when hidden and 1 when shown, and TIME_PLACED keeps the stored first
                    // date on update.
                    sbQuery.AppendLine(string.Format("DELETE FROM ORDER_RECEIVED WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", m_tinfo.saledate, m_tinfo.check_num));
                    sbQuery.AppendLine("INSERT INTO ORDER_RECEIVED ");
                    sbQuery.AppendLine(" (");
                    sbQuery.AppendLine("      TAB_CODE");
                    sbQuery.AppendLine("    , SALEDATE");
                    sbQuery.AppendLine("    , CHECK_NO");
                    sbQuery.AppendLine("    , TIME_PLACED");
                    sbQuery.AppendLine("    , CUSTOMER_CODE");
                    sbQuery.AppendLine("    , STATUS");
                    sbQuery.AppendLine("    , SOURCE_TYPE");
                    sbQuery.AppendLine(" )");
                    sbQuery.AppendLine("VALUES");
                    sbQuery.AppendLine(" (");
                    sbQuery.AppendLine(string.Format("      '{0}'", m_tinfo.tablecode));
                    sbQuery.AppendLine(string.Format("    , '{0}'", m_tinfo.saledate));
                    sbQuery.AppendLine(string.Format("    , '{0}'", m_tinfo.check_num));
                    sbQuery.AppendLine(string.Format("    , {0}", isUpdate ? Util.GetValueOrNULL(clsUtil.ToSQLDatetime(firstdate), false) : "GETDATE()"));
                    sbQuery.AppendLine(string.Format("    , {0}", Util.GetValueOrNULL(customercode)));
                    sbQuery.AppendLine(string.Format("    , '{0}'", mustHide ? 0 : 1));
                    sbQuery.AppendLine(string.Format("    , '{0}'", (int)sourceType));
                    sbQuery.AppendLine(" )");
                }

                sbQuery.AppendLine();
                // The log trigger is turned off only around the final HIDE update, so this closing
                // change writes no ORDER_H log entry; the header insert or update earlier in the
                // batch still fires it.
                sbQuery.AppendLine("ALTER TABLE ORDER_H DISABLE TRIGGER UpdateLog_ORDER_H;");
                sbQuery.AppendLine("UPDATE ORDER_H ");
                sbQuery.AppendLine(string.Format("SET HIDE = '{0}'", mustHide ? "1" : "0"));

                // Only Takeout and Bar orders have the customer name and phone written here, with
                // single quotes doubled.
                if (order.OrderType == Order.OrderTypeEnum.Takeout || order.OrderType == Order.OrderTypeEnum.Bar)
                {
                    sbQuery.AppendLine(", CUSTOMERNAME = '" + custname?.Replace("'", "''") + "'");
                    sbQuery.AppendLine(", CUSTOMERPHONE = '" + customerphone?.Replace("'", "''") + "' ");
                }
                sbQuery.AppendLine("WHERE SALEDATE = '" + m_tinfo.saledate + "'");
                sbQuery.AppendLine("    AND CHECK_NO = '" + m_tinfo.check_num + "'");
                sbQuery.AppendLine("ALTER TABLE ORDER_H ENABLE TRIGGER UpdateLog_ORDER_H;");
                // The whole batch runs as one DBExec call, and any non-zero result is reported as
                // a processing error.
                if (clsDBProcess.DBExec(sbQuery.ToString()) != 0)
                {
                    throw new DataProcessException("Order Process Error");
                }
                else
                {
                    if (isUpdate)
                    {
                        // The after snapshots use the same ignore columns as the before snapshots,
                        // so content strings for unchanged lines compare equal.
                        newItemsContent = OrderHelper.GetContentStringOfOrderD(saledate, checkno, ignoreColsWhenCompareOldAndNewOrder.ToArray());
                        newItemsContentIgnoredRegDateToo = OrderHelper.GetContentStringOfOrderD(saledate, checkno, "REG_DATE", "SizeChanged", "REG_EMPCODE");

                        // Each old line is matched to the first new line with equal content, and a
                        // new position is claimed only once. For old [A,B,C] and new [A,C,D], A
                        // maps to 0 and C to 1; B has no match, and a second identical old line
                        // would also be skipped.
                        foreach (OrderItemContent itemContent in oldOrderItemCompareContents)
                        {
                            int itemIndex = newItemsContent.FindIndex(x => x.Content == itemContent.Content);
                            bool isContentExist = newItemsContent.Any(m => m.Content == itemContent.Content);
                            if (itemIndex > -1 && !oldOrderItemContent.ContainsKey(itemIndex) && isContentExist)
                            {
                                oldOrderItemContent.Add(itemIndex, itemContent);
                            }
                        }
                        // Same matching on content that ignores timestamps and employee codes, so
                        // that the old employee code can be written back onto rows that otherwise
                        // did not change.
                        var empCodeChangedNewOrderItmes = new Dictionary<int, Helper.OrderItemContent>();
                        foreach (var item in oldItemsContentIgnoredRegDateToo)
                        {
                            var originIndex = newItemsContentIgnoredRegDateToo.FindIndex(x => x.Content == item.Content);
                            if (originIndex > -1 && originIndex <= oldItemsContentIgnoredRegDateToo.Count && !empCodeChangedNewOrderItmes.ContainsKey(originIndex))
                            {
                                empCodeChangedNewOrderItmes.Add(originIndex, item);
                            }
                        }

                        // Positions below the old line count that no old line claimed are treated
                        // as changed lines. In the [A,B,C] to [A,C,D] example, position 2 (line D)
                        // is added here and later flagged for the kitchen display.
                        for (int i = 0; i < oldOrderItemCompareContents.Count; i++)
                        {
                            if (!oldOrderItemContent.ContainsKey(i))
                            {
                                newOrderItemContent.Add(i, null);
                            }
                        }

                        var orders = new StringBuilder();
                        if (!bundle.ReOrder)
                        {
                            // The ORDER_D log trigger is off while timestamps and employee codes
                            // are restored, so the restore is not recorded as a change.
                            orders.AppendLine("ALTER TABLE ORDER_D DISABLE TRIGGER UpdateLog_ORDER_D;");
                            orders.AppendLine();
                            orders.AppendLine("DECLARE @tabCode varchar(max);");
                            orders.AppendLine("DECLARE @saledate varchar(max);");
                            orders.AppendLine("DECLARE @checkNo varchar(max);");
                            orders.AppendLine("DECLARE @sno int;");
                            orders.AppendLine("");
                            // A SCROLL cursor is needed for FETCH ABSOLUTE. Its filter, live
                            // top-level lines only, defines the row positions that the
                            // content-list indexes are taken to match.
                            orders.AppendLine("DECLARE contact_cursor SCROLL CURSOR FOR  ");
                            orders.AppendLine(string.Format("SELECT TAB_CODE, SALEDATE, CHECK_NO, SNO FROM ORDER_D WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}' AND cancel_sno is null and lno = 0", saledate, checkno));
                            orders.AppendLine("");
                            orders.AppendLine("OPEN contact_cursor;  ");
                            orders.AppendLine("");
                            foreach (KeyValuePair<int, OrderItemContent> itemKey in oldOrderItemContent)
                            {
                                // FETCH ABSOLUTE is 1-based, hence key + 1. The matched line gets
                                // the REG_DATE of its old counterpart back, so unchanged lines
                                // keep their original order time.
                                orders.AppendLine(string.Format("FETCH ABSOLUTE {0} FROM contact_cursor INTO @tabCode, @saledate, @checkNo, @sno", itemKey.Key + 1));
                                orders.AppendLine(string.Format("UPDATE ORDER_D SET REG_DATE = '{0}' WHERE TAB_CODE = @tabCode AND SALEDATE = @saledate AND CHECK_NO = @checkNo AND SNO = @sno", clsUtil.ToSQLDatetime(itemKey.Value.RegDate)));
                            }

                            foreach (KeyValuePair<int, OrderItemContent> itemKey in newOrderItemContent)
                            {
                                // Lines without an old match have their kitchen display detail
                                // reset to status 1.
                                orders.AppendLine(string.Format("FETCH ABSOLUTE {0} FROM contact_cursor INTO @tabCode, @saledate, @checkNo, @sno", itemKey.Key + 1));
                                orders.AppendLine("UPDATE ORDER_KDS_D SET KDS_STATUS = 1 WHERE TAB_CODE = @tabCode AND SALEDATE = @saledate AND CHECK_NO = @checkNo AND SNO = @sno");
                            }
                            orders.AppendLine("");
                            orders.AppendLine("");
                            orders.AppendLine("CLOSE contact_cursor;  ");
                            orders.AppendLine("DEALLOCATE contact_cursor;  ");
                            orders.AppendLine();

                            // The cursor is deallocated above, so the same name can be declared
                            // again for the employee-code pass.
                            orders.AppendLine("DECLARE contact_cursor SCROLL CURSOR FOR  ");
                            orders.AppendLine(string.Format("SELECT TAB_CODE, SALEDATE, CHECK_NO, SNO FROM ORDER_D WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}' AND cancel_sno is null and lno = 0", saledate, checkno));
                            orders.AppendLine("");

                            orders.AppendLine("OPEN contact_cursor;  ");
                            orders.AppendLine("");
                            foreach (var itemKey in empCodeChangedNewOrderItmes)
                            {
                                // Writes the previous REG_EMPCODE back onto the row at the matched
                                // position.
                                orders.AppendLine(string.Format("FETCH ABSOLUTE {0} FROM contact_cursor INTO @tabCode, @saledate, @checkNo, @sno", itemKey.Key + 1));
                                orders.AppendLine(string.Format("UPDATE ORDER_D SET REG_EMPCODE='{0}' WHERE TAB_CODE = @tabCode AND SALEDATE = @saledate AND CHECK_NO = @checkNo AND SNO = @sno", itemKey.Value.EmpCode));
                            }

                            orders.AppendLine("");
                            orders.AppendLine("");
                            orders.AppendLine("CLOSE contact_cursor;  ");
                            orders.AppendLine("DEALLOCATE contact_cursor;  ");
                            orders.AppendLine();

                            // Forced reprint: every live line with no reversal row pointing at it
                            // gets REG_DATE set to the header LAST_DATE, which the main batch set
                            // to GETDATE(), so all of them read as just ordered.
                            if (bundle?.ForceRePrintWholeOrderInKitchen == true)
                            {
                                orders.AppendLine("UPDATE D SET D.REG_DATE = H.LAST_DATE FROM ORDER_D D");
                                orders.AppendLine("INNER JOIN ORDER_H H ON H.SALEDATE = D.SALEDATE AND H.CHECK_NO = D.CHECK_NO");
                                orders.AppendLine("WHERE D.CANCEL_SNO IS NULL");
                                orders.AppendLine("AND (SELECT COUNT(*) FROM ORDER_D WHERE SALEDATE = H.SALEDATE AND CHECK_NO = H.CHECK_NO AND CANCEL_SNO = D.SNO) = 0");
                                orders.AppendLine($"AND H.SALEDATE = '{m_tinfo.saledate}' AND H.CHECK_NO = '{m_tinfo.check_num}'");
                            }

                            // The kitchen display header is reset to status 1 and stamped on every
                            // restore pass.
                            orders.AppendLine($"UPDATE ORDER_KDS_H SET LAST_DATE = GETDATE(),  KDS_STATUS = 1  WHERE SALEDATE = '{m_tinfo.saledate}' AND CHECK_NO = '{m_tinfo.check_num}'");
                            orders.AppendLine();
                            // Re-enables the trigger at the end of the same script that disabled
                            // it.
                            orders.AppendLine("ALTER TABLE ORDER_D ENABLE TRIGGER UpdateLog_ORDER_D; ");

                            // 2019/4/11  處理Update訂單後KDS資料和RegDate對不上的問題
                            clsDBProcess.DBExceWithoutTran(orders.ToString());
                        }
                    }
                    //Make Order_D_Log
                    sbQuery.Clear();
                    // Writes the rows from TMP_ORDER_D that have no identical row in ORDER_D into
                    // ORDER_D_LOG, then clears TMP_ORDER_D for this order. This runs after both
                    // the main batch and any restore pass.
                    AppendOrderDLog(sbQuery, m_tinfo.saledate, m_tinfo.check_num);
                    sbQuery.AppendLine(String.Format("DELETE FROM TMP_ORDER_D WHERE SALEDATE='{0}' AND CHECK_NO='{1}'", m_tinfo.saledate, m_tinfo.check_num));
                    clsDBProcess.DBExec(sbQuery.ToString());
                    // Hidden orders are neither printed nor messaged.
                    if (!mustHide)
                    {
                        // With no bundle, both kitchen and order printing default to on.
                        bool printKitchen = bundle?.PrintKitchen ?? true;
                        bool printOrder = true;
                        // A forced reprint where no line changed and the line count is the same
                        // suppresses the order print and leaves only the kitchen print.
                        if (isUpdate && bundle?.ForceRePrintWholeOrderInKitchen == true && newOrderItemContent.Count == 0 && newItemsContent.Count == oldOrderItemCompareContents.Count)
                        {
                            printOrder = false;
                        }
                        else
                        {
                            printOrder = bundle?.PrintOrder ?? true;
                        }

                        // The outer task starts the print work as an attached child, so it
                        // completes only after printing finishes. It returns the child so that the
                        // success continuation can remove exactly that entry from PrintTasks.
                        Task<Task> printOrderTask = Task.Factory.StartNew(() =>
                        {
                            Task printTask = Task.Factory.StartNew(() => OrderHelper.PrintOrderAndKitchen(m_tinfo.saledate, m_tinfo.check_num, isUpdate, printOrder, printKitchen, posID), TaskCreationOptions.AttachedToParent);
                            lock (printTaskLock)
                                PrintTasks.Add(printTask);
                            return printTask;
                        });
                        printOrderTask.ContinueWith(o =>
                        {
                            lock (printTaskLock) // lock for C# Multithreading, dynamically, if not, catch exception "System.InvalidOperationException" may occur.
                                PrintTasks.Remove(o.Result); // remove self.
                        }, TaskContinuationOptions.OnlyOnRanToCompletion);

                        // A faulted outer task, including one whose attached print child threw, is
                        // logged rather than rethrown.
                        printOrderTask.ContinueWith(o =>
                        {
                            clsUtil.writeerrlog($"[Place Order Print Error]: {o.Exception.ToString()}");
                        }, TaskContinuationOptions.OnlyOnFaulted);

                        // The status SMS is sent fire-and-forget only when the config flag is "1"
                        // and a phone number is present.
                        if (clsConfig.codevals("CF153", 1) == "1" && !string.IsNullOrWhiteSpace(customerphone))
                        {
                            Task.Run(() => { OrderHelper.SendStatusSMS(customerphone, m_tinfo.check_num, "In Process"); });
                        }
                    }

                    // Returns the keys actually used: freshly allocated ones for a new order, the
                    // caller's for an update.
                    return new OrderID(m_tinfo.saledate, m_tinfo.check_num);
                }
            }
            catch (Exception ex)
            {
                // Logs the batch text built so far before rethrowing.
                clsUtil.writeerrlog("[Place Order Error]\nQuery: " + sbQuery.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Column names skipped when comparing old and new detail content. Prices are added to the
        /// list only when the config value is exactly "0", so otherwise a price change makes a line
        /// count as changed.
        /// </summary>
        private static void InitIgnoreColsForCompare()
        {
            ignoreColsWhenCompareOldAndNewOrder.Clear();
            ignoreColsWhenCompareOldAndNewOrder.Add("TAB_CODE");
            ignoreColsWhenCompareOldAndNewOrder.Add("POS_ID");
            ignoreColsWhenCompareOldAndNewOrder.Add("KDS_STATUS");
            ignoreColsWhenCompareOldAndNewOrder.Add("SERVER_EMPCODE");
            ignoreColsWhenCompareOldAndNewOrder.Add("REG_EMPCODE");
            ignoreColsWhenCompareOldAndNewOrder.Add("SPROVIDER_CODE");
            ignoreColsWhenCompareOldAndNewOrder.Add("FIRST_EMPCODE");
            ignoreColsWhenCompareOldAndNewOrder.Add("BRANCH_CODE");
            ignoreColsWhenCompareOldAndNewOrder.Add("SEAT_NO");
            ignoreColsWhenCompareOldAndNewOrder.Add("IsEntertainer");
            ignoreColsWhenCompareOldAndNewOrder.Add("SALEMAN");
            ignoreColsWhenCompareOldAndNewOrder.Add("KM_TYPE");
            ignoreColsWhenCompareOldAndNewOrder.Add("MODIFIER_TNO");
            ignoreColsWhenCompareOldAndNewOrder.Add("BAS_KM");
            ignoreColsWhenCompareOldAndNewOrder.Add("USEMEMO");
            ignoreColsWhenCompareOldAndNewOrder.Add("TNO");
            ignoreColsWhenCompareOldAndNewOrder.Add("DC_AMT");
            ignoreColsWhenCompareOldAndNewOrder.Add("DC_BAS");
            ignoreColsWhenCompareOldAndNewOrder.Add("DC_Auth");
            ignoreColsWhenCompareOldAndNewOrder.Add("OLD_LINK");
            ignoreColsWhenCompareOldAndNewOrder.Add("PAYCARD");
            ignoreColsWhenCompareOldAndNewOrder.Add("StaffMeal");
            ignoreColsWhenCompareOldAndNewOrder.Add("StaffMealBy");
            ignoreColsWhenCompareOldAndNewOrder.Add("TAX1");
            ignoreColsWhenCompareOldAndNewOrder.Add("TAX2");
            ignoreColsWhenCompareOldAndNewOrder.Add("TAX3");

            if (clsConfig.codevals("CF122", 16) == "0")
            {
                ignoreColsWhenCompareOldAndNewOrder.Add("PRICE");
                ignoreColsWhenCompareOldAndNewOrder.Add("SPRICE");
                ignoreColsWhenCompareOldAndNewOrder.Add("MPRICE");
            }
        }

        /// <summary>
        /// SELECT INTO creates the temporary #Result with the TMP_ORDER_D rows that EXCEPT finds no
        /// identical ORDER_D row for. REG_DATE is left out of the comparison and joined back from
        /// TMP_ORDER_D by SNO and LNO. Rows are logged under the highest ChangeID in ORDER_H_LOG
        /// for the order, or 1 when there is none.
        /// </summary>
        private static void AppendOrderDLog(StringBuilder sbQuery, String SaleDate, String CheckNo)
        {
            sbQuery.AppendLine("SELECT TAB_CODE,SALEDATE,CHECK_NO,SNO,LNO,[STATE],POS_ID,ORDER_TYPE,ITEM_CODE,ITEM_SUBMENU,QTY,PRICE");
            sbQuery.AppendLine(",SPRICE,MPRICE,DC_AMT,DC_BAS,DC_Auth,OLD_LINK,BUSI_TYPE,CANCEL_SNO,HOLDTIME");
            sbQuery.AppendLine(",REG_EMPCODE,TM_CODE,SEAT_NO,ItemSize,SizePrice,IsEntertainer,SALEMAN ");
            sbQuery.AppendLine($"INTO #Result FROM TMP_ORDER_D WHERE SALEDATE='{SaleDate}' AND CHECK_NO='{CheckNo}'");
            sbQuery.AppendLine("EXCEPT");
            sbQuery.AppendLine("SELECT TAB_CODE,SALEDATE,CHECK_NO,SNO,LNO,[STATE],POS_ID,ORDER_TYPE,ITEM_CODE,ITEM_SUBMENU,QTY,PRICE");
            sbQuery.AppendLine(",SPRICE,MPRICE,DC_AMT,DC_BAS,DC_Auth,OLD_LINK,BUSI_TYPE,CANCEL_SNO,HOLDTIME");
            sbQuery.AppendLine(",REG_EMPCODE,TM_CODE,SEAT_NO,ItemSize,SizePrice,IsEntertainer,SALEMAN");
            sbQuery.AppendLine($"FROM ORDER_D WHERE SALEDATE='{SaleDate}' AND CHECK_NO='{CheckNo}'");
            sbQuery.AppendLine();
            sbQuery.AppendLine("DECLARE @ChangeID INT;");
            sbQuery.AppendLine($"SELECT @ChangeID = ISNULL(MAX(ChangeID),1) FROM ORDER_H_LOG WHERE SALEDATE='{SaleDate}' AND CHECK_NO='{CheckNo}'");
            sbQuery.AppendLine("INSERT INTO ORDER_D_LOG(ChangeID,TAB_CODE,SALEDATE,CHECK_NO,SNO,LNO,[STATE],POS_ID,ORDER_TYPE,ITEM_CODE,ITEM_SUBMENU,QTY,PRICE");
            sbQuery.AppendLine(",SPRICE,MPRICE,DC_AMT,DC_BAS,DC_Auth,OLD_LINK,BUSI_TYPE,CANCEL_SNO,HOLDTIME");
            sbQuery.AppendLine(",REG_EMPCODE,REG_DATE,TM_CODE,SEAT_NO,ItemSize,SizePrice,IsEntertainer,SALEMAN)");
            sbQuery.AppendLine("SELECT @ChangeID,D.TAB_CODE,D.SALEDATE,D.CHECK_NO,D.SNO,D.LNO,D.[STATE],D.POS_ID,D.ORDER_TYPE,D.ITEM_CODE,D.ITEM_SUBMENU,D.QTY,D.PRICE");
            sbQuery.AppendLine(",D.SPRICE,D.MPRICE,D.DC_AMT,D.DC_BAS,D.DC_Auth,D.OLD_LINK,D.BUSI_TYPE,D.CANCEL_SNO,D.HOLDTIME");
            sbQuery.AppendLine(",D.REG_EMPCODE,O.REG_DATE,D.TM_CODE,D.SEAT_NO,D.ItemSize,D.SizePrice,D.IsEntertainer,D.SALEMAN");
            sbQuery.AppendLine("FROM #Result D");
            sbQuery.AppendLine("LEFT JOIN TMP_ORDER_D O ON O.SALEDATE=D.SALEDATE AND O.CHECK_NO=D.CHECK_NO AND D.SNO=O.SNO AND D.LNO=O.LNO");
        }

        /// <summary>
        /// On insert, Keys and Values of the same unmodified dictionary enumerate in matching
        /// order, so filtering nulls from both keeps columns and values aligned. On update, every
        /// key is written and a null value becomes NULL.
        /// </summary>
        private static string ConvertOrderHToQuery(TABLEINFO tableInfo, bool isUpdate, Dictionary<string, Object> obj)
        {
            var query = new StringBuilder();
            if (!isUpdate)
            {
                query.AppendLine("INSERT INTO ORDER_H");
                query.AppendLine("(");
                query.AppendLine(string.Join(", ", obj.Keys.Where(o => obj[o] != null).ToArray()));
                query.AppendLine(")");
                query.AppendLine("VALUES");
                query.AppendLine("(");
                query.AppendLine(string.Join(", ", obj.Values.Where(o => o != null).ToArray()));
                query.AppendLine(")");
            }
            else
            {
                // Counts the emitted assignments only so that the first one gets no leading comma.
                var tempSeparater = 0;
                query.AppendLine("UPDATE ORDER_H SET ");
                foreach (KeyValuePair<string, Object> item in obj)
                {
                    query.Append(tempSeparater == 0 ? "" : ", ");
                    query.Append(item.Key + " = " + (item.Value ?? "NULL") + " ");
                    query.AppendLine();
                    tempSeparater++;
                }
                query.AppendLine(string.Format("WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}' ", tableInfo.saledate, tableInfo.check_num));
            }

            return query.ToString();
        }

        #endregion

        #region AddQueryKitchenMemo

        /// <summary>
        /// TNO is computed in SQL as the highest TNO for this SNO/LNO plus one, so successive memos
        /// on a line get 1, 2, 3. A user-typed memo goes into usememo as text; otherwise the memo
        /// code goes into bas_km.
        /// </summary>
        private static void AddQueryKitchenMemo(ref StringBuilder sb, int counter, TABLEINFO tinfo, string sno, string lno, Models.KitchenMemo.KitchenMemos memo)
        {
            sb.AppendLine("select @tno = isnull(max(tno),0)+1 ");
            sb.AppendLine("from order_k ");
            sb.AppendLine("where tab_code = '" + tinfo.tablecode + "' ");
            sb.AppendLine("and saledate = '" + tinfo.saledate + "' ");
            sb.AppendLine("and check_no = '" + tinfo.check_num + "' ");
            sb.AppendLine("and sno= " + sno + " ");
            sb.AppendLine("and lno= " + lno);
            sb.AppendLine("");
            sb.AppendLine(string.Format("insert into order_k (tab_code, saledate, check_no, sno, lno, tno, {0}) ", memo.IsUserInput ? "usememo": "bas_km"));
            sb.AppendLine("values ('" + tinfo.tablecode + "'");
            sb.AppendLine(", '" + tinfo.saledate + "'");
            sb.AppendLine(", '" + tinfo.check_num + "'");
            sb.AppendLine(", '" + sno + "'");
            sb.AppendLine(", '" + lno + "'");
            sb.AppendLine(", @tno");
            sb.AppendLine(", " + (memo.IsUserInput ? Util.GetValueOrNULL(memo.GetKitchenMemo, true) : Util.GetValueOrNULL(memo.GetKitchenMemoCode, true)) + ")");
            sb.AppendLine("");
        }

        #endregion

        #region GetOrderACInsertQuery

        /// <summary>
        /// Including Customer to Order
        /// DownGrade to DB 2008 from Dev db2014 0.4.3 -- 21/04/2022
        /// </summary>
        public static SqlCommand GetOrderACInsertQuery(Models.SCHKINFO m_chkinfo, Models.PAYINFO res, string pyCode, params string[] fileds)
        {
            // Builds a parameterized command and does not run it. The side effect on
            // m_chkinfo.customercode happens whether or not the command is executed.
            var query = new StringBuilder();

            m_chkinfo.customercode = res.strcustomercode;

            // 取倒班員工，現金箱號
            // 如果當前倒班有當前員工，則取該員工的現金箱編號
            string empBankCode = CashDrawerRepository.GetStaffBankCodeByEmpCode(m_chkinfo.DelEmpCode, true);

            // The cash box of the delivery employee's staff bank is used when one is found;
            // otherwise the configured cash box.
            string cashbox = string.IsNullOrEmpty(empBankCode) ? clsConfig.getcashboxcode() : empBankCode;

            // The next payment SNO is computed inside the batch as the highest SNO for the order
            // plus one, starting at 1.
            query.AppendLine("DECLARE @nextsno INT");
            query.AppendLine("SELECT @nextsno = ISNULL(MAX(SNO),0)+1 ");
            query.AppendLine(" FROM ORDER_AC WHERE TAB_CODE = @tab_code");
            query.AppendLine(" AND SALEDATE = @saledate");
            query.AppendLine(" AND CHECK_NO = @check_no");
            query.AppendLine("");
            query.AppendLine(" INSERT INTO ORDER_AC (TAB_CODE, SALEDATE, CHECK_NO, SNO");
            query.AppendLine(", POS_ID, CASHBOX, PAY_GUBUN, PAY_TYPE");
            query.AppendLine(", APPAMT, AMT, VAT, TIP_AMT, REG_EMPCODE, REG_DATE");
            query.AppendLine(", APPTYPE, CASH_PAID, CASH_CHANGE");
            query.AppendLine(", FIELD1, FIELD2, FIELD3, FIELD4, FIELD5, FIELD6, FIELD7, FIELD8, FIELD9");
            query.AppendLine(", FIELD10, FIELD11, FIELD12, FIELD13, FIELD14, FIELD15, FIELD16, FIELD17, FIELD18");
            query.AppendLine(", FIELD19, FIELD20");
            query.AppendLine(") ");
            query.AppendLine(" VALUES ( ");
            query.AppendLine(" @tab_code, @saledate, @check_no, @nextsno");
            query.AppendLine(", @pos_id, @cashbox, '0', @pay_type");
            query.AppendLine(", @appamt, @amt, '0', '0', @reg_empcode, GETDATE()");
            query.AppendLine(", '3', '0', '0'");
            query.AppendLine(", @FIELD1, @FIELD2, @FIELD3, @FIELD4, @FIELD5, @FIELD6, @FIELD7, @FIELD8, @FIELD9");
            query.AppendLine(", @FIELD10, @FIELD11, @FIELD12, @FIELD13, @FIELD14, @FIELD15, @FIELD16, @FIELD17, @FIELD18");
            query.AppendLine(", @FIELD19, @FIELD20");
            query.AppendLine(" )");
            query.AppendLine("");

            // The same batch stamps the header with the registering employee and the customer from
            // the payment info.
            query.AppendLine("UPDATE ORDER_H ");
            query.AppendLine(" SET REG_EMPCODE = @reg_empcode ");
            query.AppendLine("   , CUSTOMER_CODE = @customer_code ");
            query.AppendLine("WHERE TAB_CODE = @tab_code ");
            query.AppendLine(" AND SALEDATE = @saledate ");
            query.AppendLine(" AND CHECK_NO = @check_no ");
            query.AppendLine("");

            SqlCommand cmd = new SqlCommand();
            // The second argument to AddWithValue becomes the parameter's initial value, and the
            // chained .Value assignment replaces it, using DBNull when the input is null.
            cmd.Parameters.AddWithValue("@tab_code", SqlDbType.Char).Value = m_chkinfo.tab_code != null
                ? m_chkinfo.tab_code
                : (object)DBNull.Value;
            cmd.Parameters.AddWithValue("@saledate", SqlDbType.Char).Value = m_chkinfo.saledate != null
                ? m_chkinfo.saledate
                : (object)DBNull.Value;
            cmd.Parameters.AddWithValue("@check_no", SqlDbType.Char).Value = m_chkinfo.check_num != null
                ? m_chkinfo.check_num
                : (object)DBNull.Value;
            cmd.Parameters.AddWithValue("@pos_id", SqlDbType.Char).Value = clsUtil.getposid() != null
                ? clsUtil.getposid()
                : (object)DBNull.Value;
            cmd.Parameters.AddWithValue("@cashbox", SqlDbType.Char).Value = cashbox != null
                ? cashbox
                : (object)DBNull.Value;
            // A null pay code is sent as an empty string, not NULL.
            cmd.Parameters.AddWithValue("@pay_type", pyCode ?? "");

            cmd.Parameters.AddWithValue("@appamt", SqlDbType.Money).Value = res.dpayed;
            cmd.Parameters.AddWithValue("@amt", SqlDbType.Money).Value = res.dpayed;
            cmd.Parameters.AddWithValue("@reg_empcode", SqlDbType.Char).Value = m_chkinfo.regempcode != null
                ? m_chkinfo.regempcode
                : (object)DBNull.Value;
            cmd.Parameters.AddWithValue("@customer_code", SqlDbType.Char).Value = res.strcustomercode != null
                ? res.strcustomercode
                : (object)DBNull.Value;

            // Exactly twenty FIELD parameters are always added. Missing or null entries become
            // DBNull, and entries beyond the twentieth are ignored.
            for (int i = 0; i < 20; i++)
            {
                object myObj = null;
                if (i < fileds.Length && fileds[i] != null)
                    myObj = fileds[i];
                else
                    myObj = DBNull.Value;
                cmd.Parameters.AddWithValue("FIELD" + (i + 1), SqlDbType.NVarChar).Value = myObj;
            }

            cmd.CommandText = query.ToString();

            return cmd;
        }

        #endregion

        #region CancelOrder

        /// <summary>
        /// When print is set, the order's void handling on clsOrdCommon runs first and Printout
        /// runs after a successful batch. The batch copies the ORDER_D lines into order_cancel with
        /// the cancelling employee, deletes the ORDER_H row, and frees the table when
        /// F_CHECKNO_COUNT reports no checks left.
        /// </summary>
        public static void CancelOrder(string tabCode, string saledate, string checkno, string cancelReason, bool print = true, String empCode = null)
        {
            SortedList m_printout_list = null;
            if (print)
            {
                Initializer.clsOrdCommon.MakeAllVOID(saledate, checkno);
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("insert into order_cancel ");
            sb.AppendLine("(TAB_CODE, SALEDATE, CHECK_NO, SNO,LNO");
            sb.AppendLine(", STATE, POS_ID, ORDER_TYPE, ITEM_CODE");
            sb.AppendLine(", ITEM_SUBMENU, QTY, PRICE,SPRICE");
            sb.AppendLine(", MPRICE, DC_AMT, DC_BAS, OLD_LINK");
            sb.AppendLine(", BUSI_TYPE, REG_EMPCODE, REG_DATE, CANCEL_EMP)");
            sb.AppendLine("(select TAB_CODE, SALEDATE, CHECK_NO, SNO, LNO");
            sb.AppendLine(", STATE, POS_ID, ORDER_TYPE, ITEM_CODE");
            sb.AppendLine(", ITEM_SUBMENU, QTY, PRICE, SPRICE");
            sb.AppendLine(", MPRICE, DC_AMT, DC_BAS, OLD_LINK");
            sb.AppendLine(", BUSI_TYPE, REG_EMPCODE, REG_DATE, '" + (empCode ?? clsUtil.getempno()) + "' ");
            sb.AppendLine("from ORDER_D");
            sb.AppendLine("where SALEDATE = '" + saledate + "'");
            sb.AppendLine("and CHECK_NO = '" + checkno + "')");
            sb.AppendLine("");

            sb.AppendLine(string.Format("DELETE FROM ORDER_H WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", saledate, checkno));
            sb.AppendLine("");

            sb.AppendLine("if dbo.F_CHECKNO_COUNT('" + tabCode + "')=0");
            sb.AppendLine("update tab set state='0' ");
            sb.AppendLine("where tab_code = '" + tabCode + "'");
            sb.AppendLine("");

            // The reason row is keyed by table code, sale date and check number joined without
            // separators.
            sb.AppendLine("insert into reason_h");
            sb.AppendLine("(hdate_link, htype, note)");
            sb.AppendLine("values ('" + tabCode + saledate + checkno + "'");
            sb.AppendLine(", 'C', " + Util.GetValueOrNULL(cancelReason) + " )");

            // A non-zero DBExec result throws; nothing is printed in that case.
            if (clsDBProcess.DBExec(sb.ToString()) != 0)
            {
                throw new Exception("Data Process Error");
            }
            else
            {
                if (print)
                {
                    Initializer.clsOrdCommon.Printout(m_printout_list);
                }

                return;
            }
        }

        #endregion

        #region AddQueryEvaluation

        /// <summary>
        /// One insert per question index, so Answer and Customer_Code must be at least as long as
        /// QuesID. IDs start at 100 on an empty table; each statement sees the rows inserted before
        /// it in the batch, giving 100, 101 and so on. Returns true only when DBExec returns 0.
        /// </summary>
        public static bool AddQueryEvaluation(int[] QuesID, string[] Answer, int[] Customer_Code)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < QuesID.Length; i++)
            {
                sb.AppendLine("insert into CUSTOMER_EVALUATION (ID,QuesID,Answer,Customer_Code,Reg_Date) ");
                sb.AppendLine("SELECT ISNULL(MAX(ID),99)+1");
                sb.AppendLine(", '" + QuesID[i] + "'");
                sb.AppendLine(", N'" + Answer[i]?.Replace("'", "''") + "'");
                sb.AppendLine(", '" + Customer_Code[i] + "'");
                sb.AppendLine(", GETDATE() FROM CUSTOMER_EVALUATION");
                sb.AppendLine("");
            }

            return clsDBProcess.DBExec(sb.ToString()) != 0 ? false : true;
        }

        #endregion

        #region GetReceivedOrderStatus

        /// <summary>
        /// A missing or blank status and any exception are both reported as COMPLETED; otherwise
        /// the stored number is cast to the enum.
        /// </summary>
        public static OrderStatusEnum GetReceivedOrderStatus(string saledate, string checkNo)
        {
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine(string.Format("SELECT STATUS FROM ORDER_RECEIVED WHERE SALEDATE = '{0}' AND CHECK_NO = '{1}'", saledate, checkNo));
                var result = clsDBProcess.DBSelect(sb.ToString());
                if (!string.IsNullOrWhiteSpace(result))
                    return (OrderStatusEnum)(int.Parse(result));
                else
                    return OrderStatusEnum.COMPLETED;
            }
            catch
            {
                return OrderStatusEnum.COMPLETED;
            }
        }

        #endregion

        /// <summary>
        /// Writes one ORDER_D row plus its modifier and memo rows, then recurses for sub-items with
        /// LNO 1, 2 and so on under the same SNO. For an item at SNO 3 with two sub-items, the rows
        /// are (3,0), (3,1) and (3,2). Sub-items are only expanded at LNO 0, so deeper nesting is
        /// not written.
        /// </summary>
        private static void AppenedOrderItem(StringBuilder sbQuery, Models.Order order, string primaryItemCode, string dbItemCode, int sno, int lno,
            string posID, POPs.TABLEINFO m_tinfo, OrderItem item, bool isUpdate, ref List<CancelledOrderItemDate> cancelledItemsDates, bool doCancel = false)
        {
            // Only reversal rows get a cancel SNO: the cancelled item's list position plus one,
            // which equals the SNO given to it in the first item loop.
            int? cancelSno = null;
            string regDate = null;
            if (doCancel)
            {
                cancelSno = order.OrderItems.IndexOf(item) + 1;
                // An existing cancel line with the same cancel SNO supplies its stored REG_DATE,
                // so rewriting the order does not re-time earlier cancellations.
                if (cancelledItemsDates != null && cancelledItemsDates.Any(o => o.CancelSno == cancelSno))
                {
                    regDate = cancelledItemsDates.SingleOrDefault(o => o.CancelSno == cancelSno).RegDate;
                }
            }

            // TM_CODE is looked up per item into the batch variable, which falls back to an empty
            // string when the ITEM row has a NULL TM_CODE.
            sbQuery.AppendLine(string.Format("SELECT @tmCode = ISNULL(TM_CODE, '') FROM ITEM WHERE ITEM_CODE = '{0}'", dbItemCode));
            sbQuery.AppendLine("insert into order_d");
            sbQuery.AppendLine("(");
            sbQuery.AppendLine("  TAB_CODE, SALEDATE, CHECK_NO");
            sbQuery.AppendLine(", SNO, LNO, STATE");
            sbQuery.AppendLine(", POS_ID, ORDER_TYPE, ITEM_CODE");
            sbQuery.AppendLine(", ITEM_SUBMENU, QTY");
            sbQuery.AppendLine(", PRICE, SPRICE");
            sbQuery.AppendLine(", MPRICE, BUSI_TYPE");
            sbQuery.AppendLine(", CANCEL_SNO");
            sbQuery.AppendLine(", REG_EMPCODE, REG_DATE");
            sbQuery.AppendLine(", DC_AMT, DC_BAS");
            sbQuery.AppendLine(", HOLDTIME");
            sbQuery.AppendLine(", TM_CODE");
            sbQuery.AppendLine(", SEAT_NO");
            sbQuery.AppendLine(", DC_Auth ");
            sbQuery.AppendLine(", ItemSize");
            sbQuery.AppendLine(", SizePrice");
            sbQuery.AppendLine(", IsEntertainer");
            sbQuery.AppendLine(", SALEMAN, StaffMeal, StaffMealBy, TAX1, TAX2, TAX3");
            sbQuery.AppendLine(")");
            sbQuery.AppendLine("values ");
            sbQuery.AppendLine("(");
            sbQuery.AppendLine("'" + m_tinfo.tablecode + "', '" + m_tinfo.saledate + "', '" + m_tinfo.check_num + "'");
            sbQuery.AppendLine(", '" + sno + "', '" + lno + "', '1'");
            sbQuery.AppendLine(",'" + posID + "', '1', '" + primaryItemCode + "'");
            // Reversal rows store the negated quantity, so a cancelled quantity of 2 is written as
            // -2 and offsets the original line.
            sbQuery.AppendLine(",'" + dbItemCode + "', " + (doCancel ? -item.Qty : item.Qty));
            // Free items store a price of 0, and the same IsFree flag fills IsEntertainer below.
            sbQuery.AppendLine(", " + (item.IsFree ? 0 : item.OverridePrice) + ", " + OrderHelper.CalculateSprice(item));
            sbQuery.AppendLine(", " + OrderHelper.CalculateMprice(item) + ", '" + OrderHelper.FromProcType(order.OrderType) + "'");
            // CANCEL_SNO is set only on the top-level reversal row; reversal sub-item rows keep
            // NULL and are tied to it through SNO.
            sbQuery.AppendLine(", " + ((doCancel && lno == 0) ? cancelSno.ToString() : "NULL"));
            sbQuery.AppendLine(", '" + order.OrderingEmployee + "', " + (regDate != null ? ("'" + clsUtil.ToSQLDatetime(regDate) + "'") : "getDate()"));
            sbQuery.AppendLine(", " + item.DCAmt + ", '" + item.DCBas + "'");
            // A hold time becomes the server time plus that many minutes; no hold time writes
            // NULL.
            sbQuery.AppendLine(", " + (!item.HoldTimeInMinute.HasValue ? "null" : "dateadd(minute," + item.HoldTimeInMinute.ToString() + ", getdate())"));
            sbQuery.AppendLine(", @tmCode");
            sbQuery.AppendLine(", " + (!item.SeatNo.HasValue ? "''" : ("'" + item.SeatNo + "'")));
            sbQuery.AppendLine(", " + (item.DiscountAuth == null ? "null" : "'" + item.DiscountAuth + "'"));
            sbQuery.AppendLine(", " + (item.Size == null ? "null" : "'" + item.Size.SizeCode + "'"));
            sbQuery.AppendLine(", " + (item.Size == null ? "null" : ("'" + item.Size.Price + "'")));
            sbQuery.AppendLine(", '" + (item.IsFree ? 1 : 0) + "'");
            sbQuery.AppendLine(string.Format(",{0},{1},{2},'{3}','{4}','{5}'", Util.GetValueOrNULL(item.Saleman?.Trim()), Util.GetValueOrNULL(item.staffMeal?.EmpCode), Util.GetValueOrNULL(item.staffMeal?.AuthorizedBy), item.Tax1, item.Tax2, item.Tax3));
            sbQuery.AppendLine(")");

            // Modifiers
            foreach (var mod in item.Modifiers)
            {
                // Modifier TNO is numbered per SNO/LNO inside the batch, like the memo TNO. Text
                // values have single quotes doubled.
                sbQuery.AppendLine("select @tno=isnull(max(tno),0)+1 ");
                sbQuery.AppendLine("from order_m ");
                sbQuery.AppendLine("where tab_code = '" + m_tinfo.tablecode + "' and saledate = '" + m_tinfo.saledate + "'");
                sbQuery.AppendLine("    and check_no = '" + m_tinfo.check_num + "' and sno = " + sno);
                sbQuery.AppendLine("    and lno = " + lno);
                sbQuery.AppendLine("");
                sbQuery.AppendLine("insert into order_m");
                sbQuery.AppendLine("(TAB_CODE, SALEDATE, CHECK_NO");
                sbQuery.AppendLine(", SNO, LNO, TNO");
                sbQuery.AppendLine(", ITEM_CODE, MODIFIER_HCODE");
                sbQuery.AppendLine(", MODIFIER_ECODE, ADDITIONAL_CODE");
                sbQuery.AppendLine(", MPRICE");
                sbQuery.AppendLine(", MODIFIER_ENTITY_UNAME)");
                sbQuery.AppendLine("values(");
                sbQuery.AppendLine("'" + m_tinfo.tablecode + "', '" + m_tinfo.saledate + "', '" + m_tinfo.check_num + "'");
                sbQuery.AppendLine(", '" + sno + "', '" + lno + "', @tno");
                sbQuery.AppendLine(", '" + dbItemCode?.Replace("'", "''") + "', '" + mod.ModifierHCode?.Replace("'", "''") + "'");
                sbQuery.AppendLine(", '" + mod.ModifierECode?.Replace("'", "''") + "', '" + mod.AdditionalCode?.Replace("'", "''") + "'");
                sbQuery.AppendLine(", " + mod.OverridePrice);
                // The entity name is stored only when both modifier codes equal the literal values
                // in this CASE; for every other modifier it is NULL.
                sbQuery.AppendLine(", CASE WHEN '" + mod.ModifierHCode?.Replace("'", "''") + "' = '9999'");
                sbQuery.AppendLine("        AND '" + mod.ModifierECode?.Replace("'", "''") + "' = '999999'");
                sbQuery.AppendLine("        THEN '" + mod.Name?.Replace("'", "''") + "'");
                sbQuery.AppendLine("        ELSE NULL END )");
                sbQuery.AppendLine("");
            }
            // The counter is passed to AddQueryKitchenMemo and incremented once per memo.
            int counter = 0;

            // KitchenMemo
            foreach (var memo in item.KitchenMemos)
                AddQueryKitchenMemo(ref sbQuery, counter++, m_tinfo, sno.ToString(), lno.ToString(), memo);

            // SubItems
            if (lno == 0)
                foreach (var subItem in item.SubItems)
                {
                    // Sub-items without a code are resolved the same way as top-level items, and
                    // each recursive call reuses the top-level item code as primaryItemCode.
                    if (subItem.ItemCode == null)
                        OrderHelper.SetDBItemCode(subItem);
                    lno++;

                    AppenedOrderItem(sbQuery, order, primaryItemCode, subItem.ItemCode, sno, lno, posID, m_tinfo, subItem, isUpdate, ref cancelledItemsDates, doCancel);
                }
        }
        #endregion
    }
}
