using System.Collections.Generic;
using Models.Enum;

namespace Models
{
    /// <summary>
    /// An order placed through the API (POS, call centre, apps): its type, table or customer,
    /// items and charges. OrderRepository.InsertOrder writes it to ORDER_H / ORDER_D / ORDER_M /
    /// ORDER_K / ORDER_DEL.
    /// </summary>
    public class Order
    {
        /// <summary>ORDER_H.BUSI_TYPE of the order (OrderHelper.ToProcType / FromProcType).</summary>
        public enum OrderTypeEnum
        {
            Dinein,        // 'D'
            Takeout,       // 'T'
            EatInSelected, // 'E'
            Delivery,      // 'R'
            Drivethru,     // 'C' counter / drive-thru
            Catering,      // 'A' provider / scheduled collection
            // Other names for the same types, with the same values:
            Bar = Drivethru,
            Pickup = Catering,
            Collection = Catering,
        }

        /// <summary>Which price of an item dbo.F_GET_PRICE returns.</summary>
        public enum ITEM_PRICE
        {
            NORMAL,
            DRINKHOUR,
            TAKEOUT,
            RECEIVE,
            COURSE,
        }

        public OrderTypeEnum OrderType { get; set; }
        public string TableCode { get; set; }
        /// <summary>The check's table state when the POS places the order; null to start from the table code.</summary>
        public POPs.TABLEINFO? TableInfo { get; set; }
        public CustomerInfo Customer { get; set; }
        public DeliveryInfo DeliveryInfo { get; set; }
        public bool IsDelivery { get; set; }
        /// <summary>SERVICE_PROVIDER name or code of a provider order.</summary>
        public string ServiceProvider { get; set; }
        public PayStatusEnum PayStatus { get; set; }
        public PayCardType? PayCard { get; set; }
        public string ServerEmpCode { get; set; }
        public string OrderingEmployee { get; set; }
        public string CarNumber { get; set; }
        public string Note { get; set; }
        public List<OrderItem> OrderItems { get; set; } = new List<OrderItem>();
        public double SubTotal { get; set; }
        /// <summary>ORDER_H.AMT written as given.</summary>
        public double OverrideAmt { get; set; }
        /// <summary>Tax written as given; null to work it out from the configured rates.</summary>
        public double? OverrideSumTax { get; set; }
        public bool NoTax { get; set; }
        public bool HoldOrder { get; set; }
        public bool IsDisableTableCharge { get; set; }
    }

    /// <summary>One ordered item (ORDER_D row), its modifiers, kitchen memos and sub-items (LNO &gt; 0).</summary>
    public class OrderItem
    {
        /// <summary>ITEM.NAME1, used to find ItemCode when that is null.</summary>
        public string Name { get; set; }
        public string ItemCode { get; set; }
        public double Qty { get; set; }
        public double OverridePrice { get; set; }
        public bool IsFree { get; set; }
        public bool Cancelled { get; set; }
        public double DCAmt { get; set; }
        public string DCBas { get; set; }
        public string DiscountAuth { get; set; }
        public int? HoldTimeInMinute { get; set; }
        public int? SeatNo { get; set; }
        public string Saleman { get; set; }
        public ItemSize Size { get; set; }
        public StaffMeal staffMeal { get; set; }
        public double Tax1 { get; set; }
        public double Tax2 { get; set; }
        public double Tax3 { get; set; }
        public List<OrderItemModifier> Modifiers { get; set; } = new List<OrderItemModifier>();
        public List<KitchenMemo.KitchenMemos> KitchenMemos { get; set; } = new List<KitchenMemo.KitchenMemos>();
        public List<OrderItem> SubItems { get; set; } = new List<OrderItem>();
    }

    /// <summary>ORDER_M row of an item (9999/999999 codes: a free-text modifier named Name).</summary>
    public class OrderItemModifier
    {
        public string ModifierHCode { get; set; }
        public string ModifierECode { get; set; }
        public string AdditionalCode { get; set; }
        public double OverridePrice { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Chosen size of an item (ORDER_D.ItemSize / SizePrice).</summary>
    public class ItemSize
    {
        public string SizeCode { get; set; }
        public double Price { get; set; }
    }

    /// <summary>An item given as staff meal: to whom and who authorised it.</summary>
    public class StaffMeal
    {
        public string EmpCode { get; set; }
        public string AuthorizedBy { get; set; }
    }

    /// <summary>Delivery of an order: charge, company, memo and the address (stored as a CUSTOMER address).</summary>
    public class DeliveryInfo
    {
        public double DeliveryCharge { get; set; }
        public double DeliveryComp { get; set; }
        public string DeliveryMemo { get; set; }
        public string Address { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
    }

    /// <summary>An order's key: SALEDATE + CHECK_NO.</summary>
    public class OrderID
    {
        public string SaleDate { get; set; }
        public string CheckNo { get; set; }

        public OrderID(string saleDate, string checkNo)
        {
            SaleDate = saleDate;
            CheckNo = checkNo;
        }
    }

    /// <summary>An order sent to a branch, by its key there, whose status the call centre asks for.</summary>
    public class StatusOrder
    {
        public string BranchCode { get; set; }
        public string RemoteSaleDate { get; set; }
        public string RemoteCheckNo { get; set; }
    }
}
