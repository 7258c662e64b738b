using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using EldeTro;
using EZMisc;
using EZdb;
using GalvaRix.Invoice;

namespace GarbeZa
{
    /// <summary>Kind of bon a department's dishes print on (ExtrasDepartments.iBonType).</summary>
    public enum eDeptBonType_t { None = 0, Simple = 1, FlightsTickets = 2 }

    /// <summary>When a department's dishes are fired to the kitchen (ExtrasDepartments.iFireType).</summary>
    public enum eKitFire_Start_t { None = 0, From_List_Of_Dishes = 1 }

    /// <summary>
    /// What an invoice line of the cash register stands for (InvoiceLines.iRefType): a plain
    /// extra is 0 and a coupon 10, as eRefType_t.None and eRefType_t.Coupon.
    /// </summary>
    public enum eInvoiceRefType_t { InvoiceExtras = 0, Coupon = 10, SimpleExtra = 101, QSExtra = 102, SimpleInventory = 103 }

    /// <summary>
    /// One line of the cash register's sale: the extra, its quantity and price (cPrice is the
    /// unit price times the quantity less the discount percent), and what it came from: a coupon,
    /// a dish of a fixed menu, a credited or prepaid dish of a restaurant table, an extra
    /// imported from a reservation (mimush).
    /// </summary>
    public class CCashRegItem
    {
        public int iIndex;
        public bool bActive = true;
        public short iExtraId;
        public string sDesc = "";
        public short iQty;
        public decimal cUnitPrice;
        public decimal cDiscountPercent;
        public short iPriceLevel;
        public short iBonType;
        public string sRemark = "";

        public eRefType_t eRefType = eRefType_t.None;
        public int iRefId;

        public short iCouponItemId;
        public short iCouponId;
        public string sCouponNo = "";
        public bool bCouponRecieved;
        public int Company;
        public string FullBarcode;
        public string UseBarcode;
        public string CouponQty;
        public string Search;

        public bool bFixedMenu;
        public bool bFixMenuSon;
        public string sFixedMenuSon_sDish = "";
        public CFixedMenuDish CreditDishes;
        public CFixedMenuDish PrePaidMeals;
        public bool bMimushExtra;
        public int iAddsLineId;

        public int iClientId;
        public short iChildIndex;
        public string sClientName = "";
        public List<GalvaRix.Timing.Activity> lstActvTiming;

        public eRestCanceledDishReasonId_t eCanceledReason;
        public string sCancelledReaseon = "";

        public bool bCoupon { get { return iCouponId > 0; } }
        public bool bCreditDishes { get { return CreditDishes != null; } }
        public bool bPrePaidMeals { get { return PrePaidMeals != null; } }
        public decimal cDiscount { get { return cUnitPrice * iQty * cDiscountPercent / 100; } }
        public decimal cPrice { get { return cUnitPrice * iQty - cDiscount; } }

        /// <summary>Copies every field of Item into this line.</summary>
        public void FillBy(CCashRegItem Item)
        {
            iIndex = Item.iIndex; bActive = Item.bActive; iExtraId = Item.iExtraId; sDesc = Item.sDesc; iQty = Item.iQty;
            cUnitPrice = Item.cUnitPrice; cDiscountPercent = Item.cDiscountPercent; iPriceLevel = Item.iPriceLevel; iBonType = Item.iBonType;
            sRemark = Item.sRemark; eRefType = Item.eRefType; iRefId = Item.iRefId; iCouponItemId = Item.iCouponItemId; iCouponId = Item.iCouponId;
            sCouponNo = Item.sCouponNo; bCouponRecieved = Item.bCouponRecieved; Company = Item.Company; FullBarcode = Item.FullBarcode;
            UseBarcode = Item.UseBarcode; CouponQty = Item.CouponQty; Search = Item.Search; bFixedMenu = Item.bFixedMenu; bFixMenuSon = Item.bFixMenuSon;
            sFixedMenuSon_sDish = Item.sFixedMenuSon_sDish; CreditDishes = Item.CreditDishes; PrePaidMeals = Item.PrePaidMeals;
            bMimushExtra = Item.bMimushExtra; iAddsLineId = Item.iAddsLineId; iClientId = Item.iClientId; iChildIndex = Item.iChildIndex;
            sClientName = Item.sClientName; lstActvTiming = Item.lstActvTiming; eCanceledReason = Item.eCanceledReason; sCancelledReaseon = Item.sCancelledReaseon;
        }
    }

    /// <summary>
    /// The lines of a cash register sale, the line in focus (iFocusItemIndex, -1 for none), the
    /// totals of the active lines and the tenders already paid on it.
    /// </summary>
    public class CCashReg_Items
    {
        public List<CCashRegItem> lst = new List<CCashRegItem>();
        public int iFocusItemIndex = -1;
        /// <summary>CInvoiceTenderLine of the payments made so far.</summary>
        public ArrayList lstPaid_TenderLines;

        public CCashRegItem GetSelecterItem
        {
            get { return iFocusItemIndex >= 0 && iFocusItemIndex < lst.Count ? lst[iFocusItemIndex] : null; }
        }

        public decimal cTotal
        {
            get
            {
                decimal c = 0;
                foreach (CCashRegItem Item in lst)
                    if (Item.bActive) c += Item.cPrice;
                return c;
            }
        }

        public int iTotal
        {
            get
            {
                int i = 0;
                foreach (CCashRegItem Item in lst)
                    if (Item.bActive) i += Item.iQty;
                return i;
            }
        }

        /// <summary>The active lines.</summary>
        public int iCount
        {
            get { return lst.FindAll(Item => Item.bActive).Count; }
        }

        public bool bHasCoupons
        {
            get
            {
                foreach (CCashRegItem Item in lst)
                    if (Item.bActive && Item.bCoupon) return true;
                return false;
            }
        }

        public decimal cAlreadyPaid
        {
            get
            {
                decimal c = 0;
                for (int i = 0; lstPaid_TenderLines != null && i < lstPaid_TenderLines.Count; i++)
                    c += ((CInvoiceTenderLine)lstPaid_TenderLines[i]).cAmount;
                return c;
            }
        }

        /// <summary>Adds the line at the end and puts it in focus.</summary>
        public void InsertItem(CCashRegItem Item)
        {
            Item.iIndex = lst.Count;
            lst.Add(Item);
            iFocusItemIndex = Item.iIndex;
        }

        /// <summary>Adds a copy of Item with quantity 1.</summary>
        public void DupLine(CCashRegItem Item)
        {
            CCashRegItem Dup = new CCashRegItem();
            Dup.FillBy(Item);
            Dup.iQty = 1;
            InsertItem(Dup);
        }

        /// <summary>Takes the line in focus off the sale; the focus moves to the active line before it, -1 when none.</summary>
        public void DeleteSelectedItem()
        {
            CCashRegItem Item = GetSelecterItem;
            if (Item == null) return;
            Item.bActive = false;
            int i = iFocusItemIndex - 1;
            while (i >= 0 && !lst[i].bActive) i--;
            if (i < 0)
            {
                i = lst.Count - 1;
                while (i >= 0 && !lst[i].bActive) i--;
            }
            iFocusItemIndex = i;
        }

        public void SetItem_IncrementiQty()
        {
            if (GetSelecterItem != null) GetSelecterItem.iQty++;
        }

        /// <summary>A line brought to quantity 0 is taken off the sale.</summary>
        public void SetItem_DecrementiQty()
        {
            CCashRegItem Item = GetSelecterItem;
            if (Item == null) return;
            Item.iQty--;
            if (Item.iQty == 0) DeleteSelectedItem();
        }

        /// <summary>One dish of the line in focus taken back, for the reason given (a restaurant bill's cancelled dish).</summary>
        public void SetItem_DecrementiQty(eRestCanceledDishReasonId_t eReason, string sReason)
        {
            CCashRegItem Item = GetSelecterItem;
            if (Item == null) return;
            Item.eCanceledReason = eReason;
            Item.sCancelledReaseon = sReason ?? "";
            SetItem_DecrementiQty();
        }

        /// <summary>A credit line: the line in focus with a negative quantity.</summary>
        public void SetItem_AsCredit()
        {
            CCashRegItem Item = GetSelecterItem;
            if (Item != null && Item.iQty > 0) Item.iQty = (short)-Item.iQty;
        }

        public void SetItem_cUnitPrice(decimal cUnitPrice)
        {
            if (GetSelecterItem != null) GetSelecterItem.cUnitPrice = cUnitPrice;
        }

        public void SetItem_cDiscountPercent(decimal cDiscountPercent)
        {
            if (GetSelecterItem != null) GetSelecterItem.cDiscountPercent = cDiscountPercent;
        }

        public void Clear()
        {
            lst.Clear();
            iFocusItemIndex = -1;
            lstPaid_TenderLines = null;
        }

        /// <summary>
        /// The active lines as XML for CashRegister_ItemsList.xsl: root/Item with the line's
        /// index in the sale, description, quantity, unit price, discount and price; "&lt;root /&gt;" when none.
        /// </summary>
        public string sSML(CInfoToken Token)
        {
            XmlDocument oXml = new XmlDocument();
            XmlElement Root = oXml.CreateElement("root");
            oXml.AppendChild(Root);
            for (int i = 0; i < lst.Count; i++)
            {
                CCashRegItem Item = lst[i];
                if (!Item.bActive) continue;
                XmlElement Line = oXml.CreateElement("Item");
                Add(oXml, Line, "Index", i.ToString());
                Add(oXml, Line, "sDesc", Item.sDesc + (Item.sClientName.Length > 0 ? " (" + Item.sClientName + ")" : "") + (Item.bCoupon ? " - " + Item.sCouponNo : ""));
                Add(oXml, Line, "iQty", Item.iQty.ToString());
                Add(oXml, Line, "cUnitPrice", Item.cUnitPrice.ToString("N2"));
                Add(oXml, Line, "cDiscountPercent", Item.cDiscountPercent.ToString("N2"));
                Add(oXml, Line, "cPrice", Item.cPrice.ToString("N2"));
                Root.AppendChild(Line);
            }
            StringWriter sw = new StringWriter();
            using (XmlTextWriter w = new XmlTextWriter(sw))
                oXml.WriteTo(w);
            return sw.ToString();
        }

        private static void Add(XmlDocument oXml, XmlElement Parent, string sName, string sValue)
        {
            XmlElement e = oXml.CreateElement(sName);
            e.InnerText = sValue;
            Parent.AppendChild(e);
        }
    }
}
