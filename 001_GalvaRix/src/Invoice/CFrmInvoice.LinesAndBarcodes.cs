using System;
using System.Collections.Generic;
using EldeTro;
using RalteRia.Data.Entity;
using RalteRia.Data.Types;

namespace GalvaRix.Invoice
{
    /// <summary>
    /// The invoice lines of the rooms, extras and coupons of a load, and the list of barcodes the
    /// form offers for lines added by hand.
    /// </summary>
    public partial class CFrmInvoice
    {
        /// <summary>
        /// The open part of one room: a line for what is left of its price, or with monthly
        /// payments a line for each month not yet paid in full.
        /// </summary>
        List<CInvoiceLines_Plus> RLine(CSubItem SubItem, CClientLight Client)
        {
            var lst = new List<CInvoiceLines_Plus>();
            // A coupon that pays the value itself leaves nothing to charge for the room.
            if (SubItem.bCoupon && SubItem.eCouponType == eCouponType_t.Paying)
                return lst;

            if (this._Res.bMonthly && SubItem.lstMonthlyPayments != null && SubItem.lstMonthlyPayments.Count > 0)
            {
                // iRefId2 is the index in lstMonthlyPayments, which is how earlier invoices are
                // booked back onto the month.
                for (int i = 0; i < SubItem.lstMonthlyPayments.Count; i++)
                {
                    var oMonth = SubItem.lstMonthlyPayments[i];
                    if (oMonth.cAmount - oMonth.cPaid_ByClient > 0)
                    {
                        var InvLine = NewResLine(SubItem.sName + " " + oMonth.dtDate.ToString("MM/yyyy"), oMonth.cAmount - oMonth.cPaid_ByClient,
                            1, eRefType_t.Reservations_MonthlyPaiment, SubItem.iLineId, SubItem.iRoomId, SubItem.iSubItemId, this._Res.iCurrency, Client);
                        InvLine.iRefId2 = i;
                        InvLine.bMonthlyPayment = true;
                        InvLine.iPaymentIndex = (Int16)oMonth.iPaymentIndex;
                        lst.Add(InvLine);
                    }
                }
            }
            else if (SubItem.cPrice - SubItem.cPaid != 0)
            {
                lst.Add(NewResLine(SubItem.sName, SubItem.cPrice - SubItem.cPaid, 1, eRefType_t.ReservationLine,
                    SubItem.iLineId, SubItem.iRoomId, SubItem.iSubItemId, this._Res.iCurrency, Client));
            }
            return lst;
        }

        /// <summary>
        /// The open part of one extra, in the extra's own currency, on the room iRoomId (999 for an
        /// extra of the whole order). Monthly extras give a line for each month not yet paid.
        /// </summary>
        List<CInvoiceLines_Plus> ALine(CAdd Extra, CClientLight Client, short iRoomId)
        {
            var lst = new List<CInvoiceLines_Plus>();
            if (Extra.lstMonthlyPayments != null && Extra.lstMonthlyPayments.Count > 0)
            {
                for (int i = 0; i < Extra.lstMonthlyPayments.Count; i++)
                {
                    var oMonth = Extra.lstMonthlyPayments[i];
                    if (oMonth.cAmount - oMonth.cPaid_ByClient > 0)
                    {
                        var InvLine = NewResLine(Extra.sDesc + " " + oMonth.dtDate.ToString("MM/yyyy"), oMonth.cAmount - oMonth.cPaid_ByClient,
                            1, eRefType_t.Extra_MonthlyPayment, Extra.iLineId, iRoomId, Extra.iExtraId, Extra.iCurrency, Client);
                        InvLine.iRefId2 = i;
                        InvLine.bMonthlyPayment = true;
                        InvLine.iPaymentIndex = (Int16)oMonth.iPaymentIndex;
                        lst.Add(InvLine);
                    }
                }
            }
            else if (Extra.cPrice - Extra.cPaid != 0)
            {
                lst.Add(NewResLine(Extra.sDesc, Extra.cPrice - Extra.cPaid, Extra.iQty > 0 ? Extra.iQty : (short)1, eRefType_t.AddsLine,
                    Extra.iLineId, iRoomId, Extra.iExtraId, Extra.iCurrency, Client));
            }
            return lst;
        }

        /// <summary>
        /// A line of the order: the amount is what is left to pay, and the unit price is worked
        /// back from it.
        /// </summary>
        CInvoiceLines_Plus NewResLine(string sDesc, decimal cAmount, short iQty, eRefType_t eRefType, int iRefId,
            short iRoomId, int iItemInternalKey, short iCurrency, CClientLight Client)
        {
            bool bRoom = eRefType == eRefType_t.ReservationLine || eRefType == eRefType_t.Reservations_MonthlyPaiment;
            CInvoiceLines_Plus InvLine = new CInvoiceLines_Plus();
            InvLine.iResItemId = this._Res.iItemId;
            InvLine.sDesc = sDesc;
            InvLine.bIsReservationLine = bRoom;
            InvLine.bLineNoVat = Client.bClientNoVat;
            InvLine.cAmount = cAmount;
            InvLine.iQty = iQty;
            InvLine.cUnitPrice = this.cCalaculatedUnitPrice_2(InvLine);
            InvLine.iCurrency = iCurrency;
            InvLine.cExchangeRate = iCurrency == this._ItemParams.iCountryCurrency ? 1 : this._Res.cExchangeRate;
            InvLine.cVat = this._cVat;
            InvLine.iBaseDocType = (Int16)eTaxBaseDocType_t.Reservation;
            InvLine.iBaseDocId = this._Res.iOrderId;
            InvLine.iTaxDealType = (Int16)bInvoiceItemTaxDealType_t.normal;
            InvLine.iRefType = (short)eRefType;
            InvLine.iRefId = iRefId;
            InvLine.iRefRoomId = iRoomId;
            InvLine.iItemInternalKey = iItemInternalKey;
            InvLine.iBarcodeEntityType = (Int16)(bRoom ? eBarcodeEntityType_t.Room : eBarcodeEntityType_t.Extra);
            InvLine.sItemInternalKey = new CBarcode(InvLine.iResItemId, bRoom ? eInternalItemType_t.SubItem : eInternalItemType_t.Extra,
                iItemInternalKey, iRoomId).ToString();
            return InvLine;
        }

        /// <summary>
        /// One line for each coupon of LinesToLoad_Coupon, charged to the coupon company. The coupon
        /// line (iTblLineId, iTblIndex) is kept in iRefId and iRefId2, so the invoice can be
        /// written back onto it.
        /// </summary>
        public CFrmInvoiceResponse _Get_CouponList(ref CFrmInvoiceResponse Response)
        {
            if (Response == null)
                Response = new CFrmInvoiceResponse();

            Response.iClientId = this._Request.iClientId;
            if (Response.Lines == null)
                Response.Lines = new List<CInvoiceLines_Plus>();
            if (this._Request.LinesToLoad_Coupon == null)
                return Response;

            foreach (var oCoupon in this._Request.LinesToLoad_Coupon)
            {
                CInvoiceLines_Plus InvLine = new CInvoiceLines_Plus();
                InvLine.iResItemId = oCoupon.iItemId;
                InvLine.sDesc = oCoupon.sCouponNumber.Length > 0 ? oCoupon.sDesc + " " + oCoupon.sCouponNumber : oCoupon.sDesc;
                InvLine.iQty = (Int16)(oCoupon.iQty > 0 ? oCoupon.iQty : 1);
                InvLine.cUnitPrice = oCoupon.cValue;
                InvLine.cAmount = oCoupon.cValue * InvLine.iQty;
                InvLine.iCurrency = this._ItemParams.iCountryCurrency;
                InvLine.cExchangeRate = 1;
                InvLine.cVat = this._cVat;
                InvLine.bLineNoVat = this._cVat > 0 ? false : true;
                InvLine.iBaseDocType = oCoupon.iBaseDocType;
                InvLine.iBaseDocId = oCoupon.iBaseDocId;
                InvLine.iTaxDealType = (Int16)bInvoiceItemTaxDealType_t.normal;
                InvLine.iRefType = (short)eRefType_t.Coupon;
                InvLine.iRefId = oCoupon.iTblLineId;
                InvLine.iRefId2 = oCoupon.iTblIndex;
                InvLine.iRefRoomId = oCoupon.iRoomId;
                InvLine.iItemInternalKey = oCoupon.iCouponId;
                InvLine.iBarcodeEntityType = (Int16)eBarcodeEntityType_t.Coupon;
                InvLine.sItemInternalKey = new CBarcode(oCoupon.iCouponItemId, eInternalItemType_t.PreSaleCoupon, oCoupon.iCouponId).ToString();
                InvLine.bInclude = true;
                Response.Lines.Add(InvLine);
            }
            return Response;
        }

        /// <summary>
        /// The barcodes a line added by hand can take: every room type and every extra of the
        /// reservation item, then the barcode of any loaded line not among them.
        /// </summary>
        List<MyKeyValue> _ddlBarcodes(CFrmInvoiceResponse Response)
        {
            var lst = new List<MyKeyValue>();
            var keys = new HashSet<string>();
            short iItemId = this._Item.iItemId;
            try
            {
                foreach (var SubItem in this._DBInterface.SubItems(iItemId).Values)
                {
                    string sKey = GetsBarcodeKey(iItemId, eBarcodeEntityType_t.Room, SubItem.iSubItemId, 0);
                    if (keys.Add(sKey))
                        lst.Add(new MyKeyValue { Key = sKey, Value = SubItem.sName });
                }
                var Extras = new CExtrasList(this._DBInterface, iItemId, this._Item.iParentItemId, (eLang_t)(int)this._Request.iLang);
                foreach (var Extra in Extras.lstExtras)
                {
                    string sKey = GetsBarcodeKey(iItemId, eBarcodeEntityType_t.Extra, Extra.iExtraId, 0);
                    if (Extra.bActive && keys.Add(sKey))
                        lst.Add(new MyKeyValue { Key = sKey, Value = Extra.sDesc });
                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CFrmInvoice._ddlBarcodes", ex);
            }

            if (Response.Lines != null)
            {
                foreach (var Line in Response.Lines)
                {
                    if (!string.IsNullOrEmpty(Line.sItemInternalKey) && keys.Add(Line.sItemInternalKey))
                        lst.Add(new MyKeyValue { Key = Line.sItemInternalKey, Value = Line.sDesc });
                }
            }
            return lst;
        }
    }
}
