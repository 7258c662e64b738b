using System;
using System.Windows.Forms;
using EZdb;
using GalvaRix;
using EldeTro;

namespace GarbeZa.MyClasses
{
    /// <summary>
    /// One extra line of the order form: of a room (its ids end with ";" + room line + ";" + index)
    /// or of the whole reservation (";" + index). Values are read from and written to the page.
    /// </summary>
    public class CGui_Extra : BCGui_Extra
    {
        protected internal CGui_Room _ParentRoom;

        /// <summary>constructor without param for inheritence.</summary>
        protected CGui_Extra()
        {
        }

        public CGui_Extra(eGuiExtraType_t a_eGuiExtraType, frmOrder a_frmOrder, CGui_Room a_ParentRoom, int a_iResLineId, int a_iIndex)
        {
            _eGuiExtraType = a_eGuiExtraType;
            _frmOrder = a_frmOrder;
            _webBrowser = _frmOrder._webBrowser;
            _ParentRoom = a_ParentRoom;
            _iResLineId = a_iResLineId;
            _iAdds = a_iIndex;
            PackageLines = new CGui_PackageLines(_frmOrder, this, _webBrowser);
        }

        public override string sElementIdExt
        {
            get
            {
                return ";" + (_iResLineId >= 0 ? _iResLineId.ToString() + ";" : "") + _iAdds.ToString();
            }
        }

        /// <summary>The line's date; with none entered, the room's start, else the order's date.</summary>
        public override DateTime dtValue
        {
            get
            {
                DateTime dtVal = Convert.ToDateTime("2001-01-01");
                HtmlElement htmlel = _webBrowser.Document.GetElementById("dtAdds" + sElementIdExt);
                try
                {
                    dtVal = Convert.ToDateTime(htmlel.GetAttribute("value"));
                }
                catch
                { }
                if (dtVal == Convert.ToDateTime("2001-01-01"))
                {
                    dtVal = (_ParentRoom != null) ? _ParentRoom.dtStart : _frmOrder._Params.cdtOrder.dtDate;
                }
                return dtVal;
            }
            set
            {
                _webBrowser.Document.GetElementById("dtAdds" + sElementIdExt).SetAttribute("value", value.ToShortDateString());
            }
        }

        public bool bCoupon
        {
            get
            {
                HtmlElement elmCoupon = _webBrowser.Document.GetElementById("bAddsCoupon" + sElementIdExt);
                try
                {
                    return elmCoupon != null && Convert.ToBoolean(elmCoupon.GetAttribute("checked"));
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>The coupon kind of the selected extra's coupon line (the page keeps it on the coupon box).</summary>
        public RalteRia.Data.Types.eCouponType_t eCouponType
        {
            get
            {
                HtmlElement elmCoupon = _webBrowser.Document.GetElementById("bAddsCoupon" + sElementIdExt);
                try
                {
                    return (RalteRia.Data.Types.eCouponType_t)Convert.ToInt32(elmCoupon.GetAttribute("eCouponType"));
                }
                catch
                {
                    return RalteRia.Data.Types.eCouponType_t.None;
                }
            }
        }

        /// <summary>Line price: adults' and children's units less the discount.</summary>
        public override void ReCalcLine(CMdb _mdb)
        {
            cPrice = cUnitPrice * iQty + cUnitPrice_Child * iQty_Child - cPriceDiscount;
        }

        /// <summary>
        /// A full rebuild takes date, quantity and prices from the chosen extra (with the client's
        /// and the item's VAT rules); other refreshes recompute the price from the values shown.
        /// </summary>
        public override void After_Extra_Changed(CMdb _mdb, eRefresh_t eRefresh)
        {
            if (eRefresh == eRefresh_t.ALL)
            {
                if (iExtraId > 0 && Extra != null)
                {
                    if (iQty == 0)
                        iQty = 1;
                    if (!bManualPrice)
                    {
                        decimal _cUnitPrice_Original = Extra.GetPrice(0, 0, dtValue, _frmOrder._Token.Item.iWeekendDays_Extras);
                        cUnitPrice_Original = _cUnitPrice_Original;
                        COrderProcs COP = new COrderProcs(_webBrowser, _frmOrder._Params);
                        cUnitPrice = COP.ManipulateVatPrice(_frmOrder._Params.ResItem.iItemId, _frmOrder._bClient_VatFree, _cUnitPrice_Original, Extra.bTuristNoVat, Extra.bVatFree, _frmOrder._Params.cVat, _frmOrder._Params.eExtrasPriceListIncVat);
                    }
                }
                else
                {
                    iQty = 0;
                    cUnitPrice = 0.00M;
                    cUnitPrice_Original = 0.00M;
                }
            }
            ReCalcLine(_mdb);
            if ((eRefresh == eRefresh_t.ALL) || (eRefresh == eRefresh_t.NOTHING))
            {
                ShowHideFields(_mdb, eRefresh);
            }
        }

        /// <summary>Price fields are locked when the clerk may not change the sell price.</summary>
        protected override void ShowHideFields(CMdb _mdb, eRefresh_t eRefresh)
        {
            if (_frmOrder._Params.bClerkNotChngSellPrice || bClerkNotChngSellPrice)
            {
                DisableField("tbcAddsUnitPrice");
                DisableField("tbcAdds");
            }
            else
            {
                EnableField("tbcAddsUnitPrice");
                EnableField("tbcAdds");
            }
        }
    }
}
