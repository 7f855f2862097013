/*
 * Static helpers that sit between incoming orders and the POS database and printers. They look up
 * or create customers, addresses and item codes through the repositories, and convert order-type
 * names and letters in both directions. They also total item prices and tax from configured rates.
 * PrintOrderAndKitchen reads an order's BUSI_TYPE from ORDER_H, turns it into a type name, and
 * passes the sale date and check number to the shared order-common object for bill and kitchen
 * printing. CreateOrderListByPrint is called once per printed row and holds pending submenu rows
 * in a caller-owned list until their parent row arrives.
 */
using POPsAPI.Exceptions;
using POPsAPI.Repositories;
using POPsAPI.Senders;
using ZENMETOR.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Models.Enum;
using Models.KitchenMemo;
using System.Drawing;
using Models;
using static Models.Enum.Enums;
using static Models.KitchenMemo.OrderList;

namespace POPsAPI.Helper
{
    public static class OrderHelper
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, and leaves
        /// null as null. Every caller value embedded in a query in this class passes through here
        /// first.
        /// </summary>
        private static string EscapeSql(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Builds the message text on the calling thread, then sends it on a thread-pool task. The
        /// method returns before the send finishes, and any exception from SMSSender is caught
        /// inside the task, so it never reaches the caller.
        /// </summary>
        public static void SendStatusSMS(string customerPhone, string orderNo, string status)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Thank you for ordering from {clsConfig.codevals("CF100", 1)}");
            sb.AppendLine($"Your Order number is: {orderNo}");
            sb.AppendLine($"Your Order status is: ({status})");
            sb.AppendLine();
            sb.AppendLine($"Thank you");

            Task.Run(() =>
            {
                try
                {
                    SMSSender.SendSMS(clsConfig.codevals("SR102", 2), customerPhone, clsConfig.codevals("CF100", 1), sb.ToString());
                }
                catch { }
            });
        }

        /// <summary>
        /// Adds dcrate percent of amt to dcprice. For example, amt 50, dcrate 10 and dcprice 2 give
        /// 50 * 0.10 + 2 = 7.
        /// </summary>
        internal static double CalculateDCALL(double amt, double dcrate, double dcprice)
        {
            return (amt * (dcrate / 100)) + dcprice;
        }

        /// <summary>
        /// Prints the customer bill, the kitchen tickets, or both for one order identified by
        /// saleDate and checkNo, as the two flags choose. update is passed through to the kitchen
        /// builder, and posID falls back to the current POS id when null.
        /// </summary>
        public static void PrintOrderAndKitchen(string saleDate, string checkNo, bool update, bool printOrder = true, bool printKitchen = true, string posID = null)
        {
            // char.Parse below throws unless this select returns a string of exactly one
            // character.
            var busiType = clsDBProcess.DBSelect($"SELECT BUSI_TYPE FROM ORDER_H WHERE SALEDATE = '{EscapeSql(saleDate)}' AND CHECK_NO = '{EscapeSql(checkNo)}'", true);
            string processType = string.Empty;
            // ToProcType(char) returns only the six values handled here, so processType always
            // gets one of these names, and an unknown letter prints as TAKEOUT.
            switch (OrderHelper.ToProcType(char.Parse(busiType)))
            {
                case Models.Order.OrderTypeEnum.Dinein:
                    processType = "DINEIN";
                    break;

                case Models.Order.OrderTypeEnum.Takeout:
                    processType = "TAKEOUT";
                    break;

                case Models.Order.OrderTypeEnum.EatInSelected:
                    processType = "EAT IN";
                    break;

                case Models.Order.OrderTypeEnum.Delivery:
                    processType = "DELIVERY";
                    break;

                case Models.Order.OrderTypeEnum.Drivethru:
                    processType = "DRIVETHRU";
                    break;

                case Models.Order.OrderTypeEnum.Catering:
                    processType = "CATERING";
                    break;
            }

            if (printOrder)
            {
                var orderList = new ArrayList();
                // MakeOrderBill fills the fresh orderList, which Printout then sends.
                Initializer.clsOrdCommon.MakeOrderBill(saleDate, checkNo, orderList);
                Initializer.clsOrdCommon.Printout(orderList);
            }

            if (printKitchen)
            {
                SortedList paList = new SortedList();
                // A config value that is not an integer makes Convert.ToInt32 throw before
                // anything reaches the kitchen.
                int main = Convert.ToInt32(clsConfig.codevals("CF122", 6));
                // The sixth argument is the first letter of the type name, so "CATERING" passes
                // "C" and "EAT IN" passes "E".
                paList = Initializer.clsOrdCommon.MakeKitchenBill(saleDate, checkNo, update, main, processType, processType.Substring(0, 1), false, null, posID ?? clsUtil.getposid());
                // The kitchen printout is called only when at least one entry was built.
                if (paList.Count != 0)
                {
                    Initializer.clsOrdCommon.kitchenPrintout(paList);
                }
            }
        }

        /// <summary>
        /// Reuses the same MakeOrderBill that printing uses, passing true as the fourth argument
        /// and returning the Bitmap it produces. The scratch list is discarded.
        /// </summary>
        internal static Bitmap GetOrderBill(OrderID orderID)
        {
            ArrayList orderList = new ArrayList();
            return Initializer.clsOrdCommon.MakeOrderBill(orderID.SaleDate, orderID.CheckNo, orderList, true);
        }

        /// <summary>
        /// Finds an existing order by SOURCE_ID. When several rows match, only the first returned
        /// row is used. orderID is null whenever the result is false.
        /// </summary>
        internal static bool IsOrderExists(string sourceID, out OrderID orderID)
        {
            ArrayList result = new ArrayList();

            clsDBProcess.DBSelect($"SELECT SALEDATE, CHECK_NO FROM ORDER_H WHERE SOURCE_ID = '{EscapeSql(sourceID)}'", result, true);

            if (result.Count > 0)
            {
                // Each result row is a string array in select order, so [0] is SALEDATE and [1] is
                // CHECK_NO.
                string[] row = (string[])result[0];
                orderID = new OrderID(row[0], row[1]);
                return true;
            }
            else
            {
                orderID = null;
                return false;
            }
        }

        /// <summary>
        /// Called once per order row, in print order. A row with sNo and pItemCode set that is not
        /// the parent row (lNo "0" with itemCode equal to pItemCode) is queued in menuItemList.
        /// When the parent row arrives, a MenuItem is built and gets every queued item. One Order
        /// is then appended to orderList and the queue is cleared. Submenu rows must therefore come
        /// before their parent, and rows queued after the last parent stay in menuItemList.
        /// </summary>
        public static void CreateOrderListByPrint(ref List<OrderList.Order> orderList, ref List<BaseKitchenMemoObject> menuItemList, string pItemCode, string itemName, string itemCode, string subProcess,
            string sNo, string lNo, List<string> kitchenMemos)
        {
            try
            {
                // cancelSno is fixed at "0". A row with a parent code that is not the parent row
                // itself is collected as a submenu item.
                string cancelSno = "0";
                bool isEdit = false;
                if (!string.IsNullOrEmpty(sNo) && !string.IsNullOrEmpty(pItemCode) && !(lNo.Equals("0") && itemCode.Equals(pItemCode)))
                {
                    var subMenu = new SubMenuItem(sNo, cancelSno, lNo, pItemCode, itemCode, itemName);
                    subMenu.IsEdit = isEdit;
                    if (kitchenMemos.Count > 0)
                    {
                        foreach (var memo in kitchenMemos)
                        {
                            // Each memo string becomes a user-input kitchen memo with empty
                            // leading fields. An empty list adds none.
                            subMenu.AddKitchenMemo(new KitchenMemos("", "", "", memo, true) { IsUserInput = true });
                        }
                    }

                    menuItemList.Add(subMenu);
                }
                else if (string.IsNullOrEmpty(cancelSno) || cancelSno.Equals("0"))
                {
                    if (lNo.Equals("0") && itemCode.Equals(pItemCode))
                    {
                        var menu = new MenuItem(sNo, cancelSno, lNo, itemCode, itemName, GetSubProcess(subProcess));
                        menu.IsEdit = isEdit;
                        if (kitchenMemos.Count > 0)
                        {
                            foreach (var memo in kitchenMemos)
                            {
                                menu.AddKitchenMemo(new KitchenMemos("", "", "", memo, true) { IsUserInput = true });
                            }
                        }
                        // Queued items are attached in sorted order, not in arrival order.
                        menuItemList.Sort();

                        // Each entry is cast to SubMenuItem. This method adds only SubMenuItem
                        // objects to the list.
                        foreach (SubMenuItem subMenuItem in menuItemList)
                        {
                            if (subMenuItem != null)
                            {
                                menu.AddSubMenuItem(subMenuItem);
                                // The menu becomes edited if any attached submenu item is edited,
                                // and once true it stays true.
                                if (!menu.IsEdit)
                                {
                                    menu.IsEdit = subMenuItem.IsEdit;
                                }
                            }
                        }

                        var order = new OrderList.Order(menu);
                        orderList.Add(order);
                        menuItemList.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends work on this row. Both lists keep whatever was added before
                // it.
                string message = e.Message;
            }
        }

        /// <summary>
        /// Returns the code of the customer with this phone number, inserting the customer first
        /// when the lookup gives null.
        /// </summary>
        internal static string GetOrInsertCustomer(CustomerInfo customer)
        {
            var customerCode = CustomerRepository.GetCustomerCodeByPhone(customer.Phone);

            if (customerCode == null) //Create a new customer
            {
                customerCode = CustomerRepository.InsertCustomer(customer);
            }

            return customerCode;
        }

        /// <summary>
        /// Only looks up the provider code by name and returns the repository result as is.
        /// </summary>
        internal static string GetOrInsertProvider(string provider)
        {
            string providerCode = ServiceProviderRepository.GetServiceProviderCodeByName(provider);

            return providerCode;
        }

        /// <summary>
        /// Adds every sub item's override price to the override prices of each sub item's
        /// modifiers. The item's own modifiers are left to CalculateMprice. For example, sub items
        /// at 2.00 and 1.50, the first with a 0.25 modifier, give 3.75.
        /// </summary>
        internal static double CalculateSprice(OrderItem item)
        {
            return item.SubItems.Sum(p => p.OverridePrice) +
                item.SubItems.Sum(m => m.Modifiers.Sum(x => x.OverridePrice));
        }

        /// <summary>
        /// Sum of the item's own modifier override prices, which is 0 when there are none.
        /// </summary>
        internal static double CalculateMprice(OrderItem item)
        {
            return item.Modifiers.Sum(p => p.OverridePrice);
        }

        /// <summary>
        /// The rate is a percent, so amt 20 at a combined rate of 8.25 gives 20 * 0.0825 = 1.65.
        /// </summary>
        internal static double CalculateSumTax(double amt)
        {
            var taxRate = GetTaxRate();
            var taxSum = amt * (taxRate / 100);

            return taxSum;
        }

        /// <summary>
        /// The three configured rates add up to one percentage, for example 6 + 2 + 0.25 = 8.25.
        /// </summary>
        internal static Double GetTaxRate()
        {
            var taxRate1 = clsConfig.codevals("CF101", 2);
            var taxRate2 = clsConfig.codevals("CF102", 2);
            var taxRate3 = clsConfig.codevals("CF103", 2);

            return clsUtil.str2float(taxRate1) + clsUtil.str2float(taxRate2) + clsUtil.str2float(taxRate3);
        }

        /// <summary>
        /// Maps a one-letter order code to the order type, and FromProcType reverses it. Any letter
        /// not listed, including lowercase, becomes Takeout.
        /// </summary>
        public static Models.Order.OrderTypeEnum ToProcType(Char proc)
        {
            switch (proc)
            {
                case 'A':
                    return Models.Order.OrderTypeEnum.Catering;
                case 'D':
                    return Models.Order.OrderTypeEnum.Dinein;
                case 'T':
                    return Models.Order.OrderTypeEnum.Takeout;
                case 'E':
                    return Models.Order.OrderTypeEnum.EatInSelected;
                case 'R':
                    return Models.Order.OrderTypeEnum.Delivery;
                case 'C':
                    return Models.Order.OrderTypeEnum.Drivethru;
                default:
                    return Models.Order.OrderTypeEnum.Takeout;
            }
        }

        /// <summary>
        /// For TAKEOUT, a one-letter TakeType is used as the code directly. A longer value that is
        /// not recognised is a takeout. An unrecognised proc throws unless it is one character
        /// long.
        /// </summary>
        public static Models.Order.OrderTypeEnum ToProcType(string proc, string TakeType = null)
        {
            switch (proc)
            {
                case "DINEIN":
                    proc = "D";
                    break;
                case "TAKEOUT":
                    if (string.IsNullOrWhiteSpace(TakeType))
                        proc = "T";
                    else if (TakeType.Length > 1)
                    {
                        switch (TakeType)
                        {
                            case "EAT IN":
                                proc = "E";
                                break;
                            case "TAKEOUT":
                                proc = "T";
                                break;
                            default:
                                proc = "T";
                                break;
                        }
                    }
                    else
                        proc = TakeType;
                    break;
                case "EAT IN":
                    proc = "E";
                    break;
                case "DELIVERY":
                    proc = "R";
                    break;
                case "DRIVETHRU":
                    proc = "C";
                    break;
                case "CATERING":
                    proc = "A";
                    break;
            }
            // For example, ("TAKEOUT", "EAT IN") becomes "E" and then EatInSelected. ("TAKEOUT",
            // "X") passes "X" on, which the char overload turns into Takeout.
            return ToProcType(Char.Parse(proc));
        }

        /// <summary>
        /// Gives the same letters ToProcType(char) reads, and any unlisted enum value yields 'T'.
        /// </summary>
        public static char FromProcType(Models.Order.OrderTypeEnum proc)
        {
            switch (proc)
            {
                case Models.Order.OrderTypeEnum.Catering:
                    return 'A';
                case Models.Order.OrderTypeEnum.Dinein:
                    return 'D';
                case Models.Order.OrderTypeEnum.Takeout:
                    return 'T';
                case Models.Order.OrderTypeEnum.EatInSelected:
                    return 'E';
                case Models.Order.OrderTypeEnum.Delivery:
                    return 'R';
                case Models.Order.OrderTypeEnum.Drivethru:
                    return 'C';
                default:
                    return 'T';
            }
        }

        /// <summary>
        /// Reads the letters GetSubType writes: "S" gives Submenu and "M" gives Modifier. "X", null
        /// and any other value give None.
        /// </summary>
        public static SubProcessType GetSubProcess(string subType)
        {
            SubProcessType subProcess = SubProcessType.None;
            switch (subType)
            {
                case "X":
                    subProcess = SubProcessType.None;
                    break;

                case "S":
                    subProcess = SubProcessType.Submenu;
                    break;

                case "M":
                    subProcess = SubProcessType.Modifier;
                    break;
            }

            return subProcess;
        }

        /// <summary>
        /// Sub items take precedence, so an item with both sub items and modifiers is "S".
        /// </summary>
        public static string GetSubType(OrderItem item)
        {
            if (item.SubItems.Count > 0)
            {
                return "S";
            }
            else if (item.Modifiers.Count > 0)
            {
                return "M";
            }
            else
            {
                return "X";
            }
        }

        /// <summary>
        /// Replaces the item's code with the one found by its name. An empty or whitespace result
        /// throws ItemDoesNotExistsException and leaves the item unchanged.
        /// </summary>
        public static void SetDBItemCode(OrderItem item)
        {
            var itemCode = ItemRepository.GetItemCodeByName(item.Name);
            if (!string.IsNullOrWhiteSpace(itemCode))
            {
                item.ItemCode = itemCode;
            }
            else
            {
                throw new ItemDoesNotExistsException(string.Format("Order Item: \"{0}\" does not exists", item.Name));
            }
        }

        /// <summary>
        /// Matching compares only the Address field, exactly. On a miss, the new address is
        /// appended to the existing list and the whole list goes to InsertCustomerAddresss. The
        /// list is then read again to get the address's Address_Code, and First throws if that read
        /// has no match.
        /// </summary>
        internal static string GetOrInsertCustomerAddressCode(DeliveryInfo customerDelInfo, string customerCode)
        {
            List<CustomerAddress> addresses = CustomerRepository.GetAddressesByCustomerCode(customerCode);

            if (!addresses.Any(o => o.Address == customerDelInfo.Address))
            {
                addresses.Add(new CustomerAddress() { Address = customerDelInfo.Address, City = customerDelInfo.City, State = customerDelInfo.State, Street = customerDelInfo.Street, Zip = customerDelInfo.Zip });
                CustomerRepository.InsertCustomerAddresss(addresses, customerCode);
                return CustomerRepository.GetAddressesByCustomerCode(customerCode).First(o => o.Address == customerDelInfo.Address).Address_Code;
            }
            else
            {
                return addresses.First(o => o.Address == customerDelInfo.Address).Address_Code;
            }
        }

        /// <summary>
        /// Builds one text block per order line (SNO) from ORDER_D joined with ORDER_K and ORDER_M.
        /// Cancelled lines are left out, as are columns of date or time types and any names in
        /// ignoreColumnsNames.
        /// </summary>
        internal static List<OrderItemContent> GetContentStringOfOrderD(string saledate, string checkNo, params string[] ignoreColumnsNames)
        {
            List<OrderItemContent> result = new List<OrderItemContent>();

            string[] ignoreColumnsType = new string[] { "date", "datetimeoffset", "datetime2", "smalldatetime", "datetime", "time" };

            DataSet ds = new DataSet();
            Dictionary<string, string> columns = new Dictionary<string, string>();
            StringBuilder sb = new StringBuilder();

            // One batch runs two statements. Table 0 holds the joined rows and table 1 the column
            // names and types of the three tables.
            sb.AppendLine("SELECT * from order_d D ");
            sb.AppendLine(" LEFT JOIN ORDER_K K ON D.SALEDATE = K.SALEDATE AND D.CHECK_NO = K.CHECK_NO AND D.SNO = K.SNO AND D.LNO = K.LNO");
            sb.AppendLine("LEFT JOIN ORDER_M M ON D.SALEDATE = M.SALEDATE AND D.CHECK_NO = M.CHECK_NO AND D.SNO = M.SNO AND D.LNO = M.LNO");
            sb.AppendLine($"where D.saledate = '{EscapeSql(saledate)}' and D.check_no = '{EscapeSql(checkNo)}' and D.cancel_sno is null");
            sb.AppendLine("Select COLUMN_NAME, DATA_TYPE from INFORMATION_SCHEMA.COLUMNS IC where TABLE_NAME = 'ORDER_D'");
            sb.AppendLine("union");
            sb.AppendLine("Select COLUMN_NAME, DATA_TYPE from INFORMATION_SCHEMA.COLUMNS IC where TABLE_NAME = 'ORDER_M'");
            sb.AppendLine("union");
            sb.AppendLine("Select COLUMN_NAME, DATA_TYPE from INFORMATION_SCHEMA.COLUMNS IC where TABLE_NAME = 'ORDER_K'");

            clsDBProcess.DBSelect(sb.ToString(), ds, true);

            // union drops repeated name and type pairs, so a column shared with the same type
            // appears once. ToDictionary throws if one name came back with two different types.
            columns = ds.Tables[1].Rows.OfType<DataRow>().Where(r => !ignoreColumnsType.Contains(r["DATA_TYPE"].ToString())).ToDictionary(o => o["COLUMN_NAME"].ToString(), p => p["DATA_TYPE"].ToString());

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                sb = new StringBuilder();

                // A column is written only when its name is in the schema list and not in
                // ignoreColumnsNames, as one trimmed "NAME=value" line.
                for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                {
                    string column_name = ds.Tables[0].Columns[i].ColumnName;
                    if (!ignoreColumnsNames.Contains(column_name) && columns.ContainsKey(column_name))
                    {
                        sb.AppendLine(column_name + "=" + row[i]?.ToString().Trim() ?? "");
                    }
                }

                // When an SNO was already seen, because several K or M rows joined to one line,
                // the text is appended to that entry. The first row's REG_DATE and REG_EMPCODE are
                // kept.
                if (result.Any(o => o.Sno == row["SNO"].ToString()))
                {
                    result.Find(o => o.Sno == row["SNO"].ToString()).Content += sb.ToString();
                }
                else
                {
                    result.Add(new OrderItemContent(row["SNO"].ToString(), sb.ToString(), row["REG_DATE"].ToString(), row["REG_EMPCODE"]?.ToString()));
                }
            }

            return result;
        }
    }

    /// <summary>
    /// One entry per order line from GetContentStringOfOrderD. It holds the line's SNO, its
    /// accumulated column=value text, and the registration date and employee code of the first row
    /// read for it.
    /// </summary>
    class OrderItemContent
    {
        internal string Sno { get; set; }
        internal string Content { get; set; }
        internal string RegDate { get; set; }
        internal string EmpCode { get; set; }

        public OrderItemContent(string sno, string content, string regDate, string empCode)
        {
            this.Sno = sno;
            this.Content = content;
            this.RegDate = regDate;
            this.EmpCode = empCode;
        }
    }

    /// <summary>
    /// Holds a cancel sequence number with a registration date string and has no logic of its own.
    /// </summary>
    class CancelledOrderItemDate
    {
        internal int CancelSno { get; set; }
        internal string RegDate { get; set; }

        public CancelledOrderItemDate(int cancelSno, string regDate)
        {
            this.CancelSno = cancelSno;
            this.RegDate = regDate;
        }
    }
}
