using System;
using System.Collections.Generic;
using static Models.Enum.Enums;

namespace Models.KitchenMemo
{
    /// <summary>The ordered lines of a check for the kitchen ticket: one Order per main item with its sub-menu items.</summary>
    public class OrderList
    {
        public Order[] Orders { get; set; } = new Order[0];

        /// <summary>A main menu item together with its sub-menu items and memos.</summary>
        public class Order
        {
            public BaseKitchenMemoObject GetMenuItem { get; }

            public Order(MenuItem menuItem)
            {
                GetMenuItem = menuItem;
            }
        }
    }

    /// <summary>
    /// An ORDER_D line on a kitchen ticket (SNO, LNO as text), with its kitchen memos. Sorted by
    /// SNO then LNO, numerically.
    /// </summary>
    public abstract class BaseKitchenMemoObject : IComparable
    {
        public string SNO { get; set; }
        public string CancelSno { get; set; }
        public string LNO { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>The line was changed since the last kitchen print.</summary>
        public bool IsEdit { get; set; }
        public List<KitchenMemos> KitchenMemos { get; } = new List<KitchenMemos>();

        protected BaseKitchenMemoObject(string sNo, string cancelSno, string lNo, string code, string name)
        {
            SNO = sNo;
            CancelSno = cancelSno;
            LNO = lNo;
            Code = code;
            Name = name;
        }

        public void AddKitchenMemo(KitchenMemos memo)
        {
            KitchenMemos.Add(memo);
        }

        public int CompareTo(object obj)
        {
            if (!(obj is BaseKitchenMemoObject other))
                return 1;
            int result = CompareNumber(SNO, other.SNO);
            return result != 0 ? result : CompareNumber(LNO, other.LNO);
        }

        static int CompareNumber(string a, string b)
        {
            if (int.TryParse(a, out int x) && int.TryParse(b, out int y))
                return x.CompareTo(y);
            return string.CompareOrdinal(a, b);
        }
    }

    /// <summary>A main menu item (LNO 0) and the sub-menu items attached to it.</summary>
    public class MenuItem : BaseKitchenMemoObject
    {
        public SubProcessType SubProcess { get; set; }
        public List<SubMenuItem> SubMenuItems { get; } = new List<SubMenuItem>();

        public MenuItem(string sNo, string cancelSno, string lNo, string code, string name, SubProcessType subProcess)
            : base(sNo, cancelSno, lNo, code, name)
        {
            SubProcess = subProcess;
        }

        public void AddSubMenuItem(SubMenuItem item)
        {
            SubMenuItems.Add(item);
        }
    }

    /// <summary>A sub-menu item of the main item whose code is PCode.</summary>
    public class SubMenuItem : BaseKitchenMemoObject
    {
        public string PCode { get; set; }

        public SubMenuItem(string sNo, string cancelSno, string lNo, string pCode, string code, string name)
            : base(sNo, cancelSno, lNo, code, name)
        {
            PCode = pCode;
        }
    }

    /// <summary>
    /// A kitchen memo of an ORDER_D line (ORDER_K): a BAS_KM memo code, or free text typed by the
    /// user (IsUserInput, written to USEMEMO).
    /// </summary>
    public class KitchenMemos
    {
        public string SNO { get; set; }
        public string LNO { get; set; }
        public string GetKitchenMemoCode { get; set; }
        public string GetKitchenMemo { get; set; }
        public bool IsUserInput { get; set; }

        public KitchenMemos(string sNo, string lNo, string memoCode, string memo, bool isUserInput)
        {
            SNO = sNo;
            LNO = lNo;
            GetKitchenMemoCode = memoCode;
            GetKitchenMemo = memo;
            IsUserInput = isUserInput;
        }
    }
}
