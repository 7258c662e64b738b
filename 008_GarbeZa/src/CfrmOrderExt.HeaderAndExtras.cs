using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using EldeTro;
using GarbeZa.MyClasses;

namespace GarbeZa
{
    public partial class CfrmOrderExt
    {
        /// <summary>The room type is managed by bed (each guest takes one place), as its sub item says.</summary>
        private bool IsMngByBed(int iSubItemId)
        {
            CSubItem SI = _Params.SIs_Rooms == null ? null : _Params.SIs_Rooms.GetSubItem(iSubItemId);
            return SI != null && SI.bMngByBed;
        }

        /// <summary>The room type is a dorm or managed by bed: it is sold per bed, not per room.</summary>
        public bool IsDorm_Or_MngByBed(int iSubItemId)
        {
            CSubItem SI = _Params.SIs_Rooms == null ? null : _Params.SIs_Rooms.GetSubItem(iSubItemId);
            return SI != null && (SI.bDorm || SI.bMngByBed);
        }

        /// <summary>The full price of a room type for the order's item (CCalcSIFullPrice), for iRooms rooms.</summary>
        public decimal CalcSIFullPrice(bool bPriceWithNoVat, bool bClientNoVat, int iSubItemId, short iPriceLevel, short iCurrency, eBoardBase_t eBoardBase, DateTime dtStart, short iNights, short iAdults, short iChilds, short iInfants, short iRooms, int iActiveWeekDays, ref string sRestrictionRemark)
        {
            return CCalcSIFullPrice.CalcSIFullPrice(_Token, _Service, _mdb, _Params.ResItem, bPriceWithNoVat, bClientNoVat, _Params.eTariffType, _Params.eOTH_HU, iSubItemId, iPriceLevel, iCurrency, eBoardBase, dtStart, iNights, iAdults, iChilds, iInfants, iRooms, iActiveWeekDays, ref sRestrictionRemark);
        }

        /// <summary>The full price of one room of a room type.</summary>
        public decimal CalcSIFullPrice(bool bPriceWithNoVat, bool bClientNoVat, int iSubItemId, short iPriceLevel, short iCurrency, eBoardBase_t eBoardBase, DateTime dtStart, short iNights, short iAdults, short iChilds, short iInfants, int iActiveWeekDays, ref string sRestrictionRemark)
        {
            return CalcSIFullPrice(bPriceWithNoVat, bClientNoVat, iSubItemId, iPriceLevel, iCurrency, eBoardBase, dtStart, iNights, iAdults, iChilds, iInfants, 1, iActiveWeekDays, ref sRestrictionRemark);
        }

        string PageValue(string sId)
        {
            HtmlElement el = webBrowser1.Document.GetElementById(sId);
            return el == null ? "" : (el.GetAttribute("value") ?? "");
        }

        /// <summary>
        /// Reads the order's header from the page into NewRes (date, nights, rooms, tariff, price
        /// level, currency, agent, clerk, remark, discount, client) and starts its line lists. A
        /// change of date or nights against PrevRes is level 2, any other header change level 1.
        /// </summary>
        private bool FillByForm_ResHeader()
        {
            CReservation R = _Params.NewRes;
            CReservation P = _Params.PrevRes;
            short i16;
            decimal c;
            R.iItemId = _Params.ResItem.iItemId;
            R.iOrderId = _Params.iOrderId;
            CDateTime cdt = new CDateTime();
            cdt.SetDate(PageValue("tbsDate"));
            R.sDate = cdt.sDate;
            R.iNights = _Params.iNights;
            R.iRooms = _Params.iRooms;
            R.iActiveDays = _Params.iActiveDays;
            R.eTariffType = _Params.eTariffType;
            R.eOTH_HU = _Params.eOTH_HU;
            R.iBoardBase = (short)_Params.eBoardBase;
            R.bPriceWithNoVat = _Params.bPriceWithNoVat;
            R.cVat = _Params.cVat;
            R.iPriceLevel = short.TryParse(PageValue("ddlPriceLevel"), out i16) ? i16 : _Params.iPriceLevel;
            R.iCurrency = short.TryParse(PageValue("ddliCurrency"), out i16) ? i16 : _Params.iCurrency;
            R.cExchangeRate = decimal.TryParse(PageValue("tbcExchangeRate"), out c) && c > 0 ? c : 1;
            R.iAgentId = short.TryParse(PageValue("ddlAgents"), out i16) ? i16 : (short)0;
            R.iClerkId = short.TryParse(PageValue("ddlClerks"), out i16) ? i16 : (short)_Token.iCurrUserId;
            R.cDiscount = decimal.TryParse(PageValue("tbcDiscountPrice"), out c) ? c : 0;
            R.sRemark = PageValue("tbsRemark");
            R.sCheckinTime = PageValue("tbsCheckInTime");
            R.iClientId = _Params.Client == null ? 0 : _Params.Client.iClientId;
            R.eResMode = _Params.frmResMode;
            R.lstSubItems = new List<CSubItem>();
            R.lstAdds = new List<CAdd>();
            // The order's price is the page's total, before the taxes when the item has taxes.
            R.cPrice = decimal.TryParse(PageValue(_lstTaxs.Count > 0 ? "cPriceBeforeTax" : "tbcTotal"), out c) ? c : 0;

            if (P != null && P.iOrderId > 0)
            {
                R.bDatesChanged = R.sDate != P.sDate || R.iNights != P.iNights;
                if (R.bDatesChanged)
                    R.iChangeLevel = 2;
                else if (R.iRooms != P.iRooms || R.eTariffType != P.eTariffType || R.iPriceLevel != P.iPriceLevel || R.iCurrency != P.iCurrency
                    || R.iAgentId != P.iAgentId || R.cDiscount != P.cDiscount || R.sRemark != P.sRemark || R.iClientId != P.iClientId || R.iBoardBase != P.iBoardBase)
                    R.iChangeLevel = 1;
            }
            return true;
        }

        /// <summary>An extra line of the page as a reservation extra.</summary>
        private CAdd AddByGui(CGui_Extra E, short iResLineId)
        {
            CAdd A = new CAdd();
            A.iItemId = _Params.ResItem.iItemId;
            A.iExtraId = E.iExtraId;
            A.sDesc = E.Extra == null ? "" : E.Extra.sDesc;
            A.iLineId = E.iLineId;
            A.iResLineId = iResLineId;
            A.iQty = E.iQty;
            A.iQty_Adult = E.iQty;
            A.iQty_Child = E.iQty_Child;
            A.cUnitPrice = E.cUnitPrice;
            A.cUnitPrice_Adult = E.cUnitPrice;
            A.cUnitPrice_Child = E.cUnitPrice_Child;
            A.cDiscount = E.cPriceDiscount;
            A.cPrice = E.cPrice;
            A.iCurrency = E.iCurrency > 0 ? E.iCurrency : _Params.NewRes.iCurrency;
            A.dtValue = E.dtValue;
            A.sRemark = E.sRemark;
            A.eDebitType = E.eDebitType;
            A.iPackageId = E.iPackageId;
            A.bCoupon = E.bCoupon;
            return A;
        }

        /// <summary>
        /// Sets the extra's change level against the same line of the previous version (a new line
        /// is level 1) and raises the order's level with it.
        /// </summary>
        private void SetAddChangeLevel(CAdd A, List<CAdd> lstPrev)
        {
            CAdd APrev = null;
            if (lstPrev != null && A.iLineId > 0)
                APrev = lstPrev.Find(x => x.iLineId == A.iLineId);
            if (APrev == null)
                A.iChangeLevel = 1;
            else
                Get_A_iChangeLevel(A, APrev);
            if (A.iChangeLevel > _Params.NewRes.iChangeLevel)
                _Params.NewRes.iChangeLevel = A.iChangeLevel;
        }

        /// <summary>The extras of each room line: those with an extra chosen are added to the line and to the order's price.</summary>
        private bool FillByForm_ByRoomAdds()
        {
            CGui_FrmOrder Gui = ((frmOrder)_FrmParent).FrmGui;
            for (int i = 0; i < _Params.NewRes.lstSubItems.Count; i++)
            {
                CSubItem SI = _Params.NewRes.lstSubItems[i];
                if (SI.lstAdds == null) SI.lstAdds = new List<CAdd>();
                CGui_Room Room = Gui.Rooms[i];
                if (Room == null) continue;
                CSubItem SIPrev = (_Params.PrevRes != null && i < _Params.PrevRes.lstSubItems.Count) ? _Params.PrevRes.lstSubItems[i] : null;
                for (int j = 0; Room.Extras[j] != null; j++)
                {
                    CGui_Extra E = Room.Extras[j];
                    if (E.iExtraId <= 0) continue;
                    CAdd A = AddByGui(E, SI.iResLineId);
                    A.iSubItemId = SI.iSubItemId;
                    A.iRoomId = SI.iRoomId;
                    SetAddChangeLevel(A, SIPrev == null ? null : SIPrev.lstAdds);
                    SI.lstAdds.Add(A);
                }
            }
            return true;
        }

        /// <summary>The extras of the whole order; an extra with no quantity is refused with a message.</summary>
        private bool FillByForm_ResAdds(ref string sErrMsg)
        {
            CGui_FrmOrder Gui = ((frmOrder)_FrmParent).FrmGui;
            for (int k = 0; Gui.Extras[k] != null; k++)
            {
                CGui_Extra E = Gui.Extras[k];
                if (E.iExtraId <= 0) continue;
                if (E.iQty <= 0 && E.iQty_Child <= 0)
                {
                    sErrMsg = _mdb.Translate("Quantity", _Token.eLang) + ": " + (E.Extra == null ? E.iExtraId.ToString() : E.Extra.sDesc);
                    return false;
                }
                CAdd A = AddByGui(E, -1);
                SetAddChangeLevel(A, _Params.PrevRes == null ? null : _Params.PrevRes.lstAdds);
                _Params.NewRes.lstAdds.Add(A);
            }
            return true;
        }

        /// <summary>The item's taxes (CTax), loaded by frmOrder.LoadTaxs in the order of their fields on the page.</summary>
        public ArrayList _lstTaxs = new ArrayList();

        /// <summary>
        /// The package of room line iRoomIndex when the line is part of a room package, else -1: the
        /// package then carries the line's price.
        /// </summary>
        public int bIsRoomPackage(int iRoomIndex)
        {
            CGui_Room Room = ((frmOrder)_FrmParent).FrmGui.Rooms[iRoomIndex];
            if (Room != null && Room.iPackageId > 0)
                return Room.iPackageId;
            return -1;
        }

        /// <summary>
        /// An offsetting coupon on an extra: the coupon's value (an amount, or a percent of the
        /// line for a percentage coupon) becomes the line's discount and the line is recalculated.
        /// </summary>
        public void ReCalc_ExtraCoupon(CGui_Extra guiExtra, decimal cCouponValue)
        {
            if (guiExtra.eCouponType == RalteRia.Data.Types.eCouponType_t.OffsettingPercentage)
                guiExtra.cPriceDiscount = decimal.Round((guiExtra.cUnitPrice * guiExtra.iQty + guiExtra.cUnitPrice_Child * guiExtra.iQty_Child) * cCouponValue / 100, 2);
            else
                guiExtra.cPriceDiscount = cCouponValue;
            guiExtra.ReCalcLine(_mdb);
        }
    }
}
