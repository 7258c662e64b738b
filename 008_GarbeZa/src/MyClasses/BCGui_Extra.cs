/*
 * Presents one extras line of an order form as typed properties, keeping nearly all of its state
 * in attributes of HTML elements inside a hosted WebBrowser document instead of in fields. Each
 * property builds an element id from a fixed prefix plus the derived class's sElementIdExt, then
 * reads or writes one attribute. Most getters catch any lookup or conversion failure and return 0,
 * an empty string or a fixed date. Several setters also keep a "PrevValue" attribute so callers
 * can compare old and new values. The debit type combines the price list held by _frmOrder, the
 * package line controls and a database query, so _frmOrder and _webBrowser must be set before any
 * property is used.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using EldeTro;
using GalvaRix;
using EZdb;

namespace GarbeZa.MyClasses
{
    /// <summary>
    /// Derived classes decide which row of the page an instance maps to through sElementIdExt, and
    /// supply the recalculation and show/hide hooks that act on these properties.
    /// </summary>
    public abstract class BCGui_Extra
    {
        // Changing/Calculations
        public abstract DateTime dtValue { get; set; }
        public abstract void ReCalcLine(CMdb _mdb);
        public abstract void After_Extra_Changed(CMdb _mdb, eRefresh_t eRefresh);
        protected abstract void ShowHideFields(CMdb _mdb, eRefresh_t eRefresh);

        // Specific Properties
        public abstract string sElementIdExt { get; }
        /// <summary>
        /// The extra id is the selected value of the "ddlsAdds" dropdown; an empty, non-numeric or
        /// missing dropdown reads as 0.
        /// </summary>
        public virtual Int16 iExtraId
        {
            get
            {
                HtmlElement elmDDL = this._webBrowser.Document.GetElementById("ddlsAdds" + sElementIdExt);
                try
                {
                    return Convert.ToInt16(elmDDL.GetAttribute("value"));
                }
                catch
                {
                    return 0;
                }
            }
            // Sets the dropdown selection, first recording the old selection in PrevValue. When
            // nothing was selected yet ("" or "0"), PrevValue receives the new id itself, so the
            // first assignment leaves previous and current equal.
            set
            {
                HtmlElement elmDDL = this._webBrowser.Document.GetElementById("ddlsAdds" + sElementIdExt);
                // Before Changing
                if (elmDDL.GetAttribute("value") == "" ||
                    elmDDL.GetAttribute("value") == "0")
                {
                    elmDDL.SetAttribute("PrevValue", value.ToString());
                }
                else
                {
                    elmDDL.SetAttribute("PrevValue", elmDDL.GetAttribute("value"));
                }
                // Do the Change
                elmDDL.SetAttribute("value", value.ToString());
                // The extra is looked up before the option check because it is needed both to add
                // a missing option and to fill the name attribute below.
                CExtra extra = _frmOrder._Params.AddsPriceList.GetExtraBy_iExtraId(value);
                // A dropdown that has no option with the new id reads back empty, so the page
                // script adds the option, the value is set again, and NeedFill marks the list as
                // holding only that option.
                if (elmDDL.GetAttribute("value") == "")
                {
                    _webBrowser.Document.InvokeScript("AddOption", new string[] { elmDDL.Id, extra.sDesc, extra.iExtraId.ToString() });
                    elmDDL.SetAttribute("value", extra.iExtraId.ToString());
                    elmDDL.SetAttribute("NeedFill", "NeedFill");
                }
                // The dropdown's name attribute carries the extra's debit type as its numeric enum
                // value in text.
                elmDDL.SetAttribute("name", Convert.ToInt16(extra.eDebitType).ToString());
            }
        }
        /// <summary>
        /// Read-only view of _iAdds, which only derived classes can set.
        /// </summary>
        public int iAdds
        {
            get
            {
                return this._iAdds;
            }
        }
        /// <summary>
        /// Read-only view of _iResLineId, which stays -1 until a derived class sets it.
        /// </summary>
        public int iResLineId
        {
            get
            {
                return this._iResLineId;
            }
        }
        /// <summary>
        /// PrevValue is written by the iExtraId setter; a missing or non-numeric attribute reads as
        /// 0.
        /// </summary>
        public Int16 iPrevExtraId
        {
            get
            {
                HtmlElement elmDDL = this._webBrowser.Document.GetElementById("ddlsAdds" + sElementIdExt);
                try
                {
                    return Convert.ToInt16(elmDDL.GetAttribute("PrevValue"));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                this._webBrowser.Document.GetElementById("ddlsAdds" + sElementIdExt).SetAttribute("PrevValue", value.ToString());
            }
        }
        /// <summary>
        /// The line id lives on the price textbox. The setter writes it to both "name" and
        /// "iLineId", but the getter reads only "name".
        /// </summary>
        public Int32 iLineId
        {
            get
            {
                HtmlElement elmTB = this._webBrowser.Document.GetElementById("tbcAdds" + sElementIdExt);
                try
                {
                    return Convert.ToInt32(elmTB.GetAttribute("name"));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                HtmlElement elmTB = this._webBrowser.Document.GetElementById("tbcAdds" + sElementIdExt);
                elmTB.SetAttribute("name", value.ToString());
                elmTB.SetAttribute("iLineId", value.ToString());
            }
        }
        /// <summary>
        /// Looks up the extra for the current dropdown selection; any failure in the lookup yields
        /// null instead of an exception.
        /// </summary>
        public CExtra Extra
        {
            get
            {
                try
                {
                    return this._frmOrder._Params.AddsPriceList.GetExtraBy_iExtraId(this.iExtraId);
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// For an extra that is not a virtual package, this is the extra's own debit type. For a
        /// virtual package it is the lowest debit type among the package's components, starting
        /// from 5, and it becomes 0 if any component type falls outside 0..5. Example: components
        /// of types 3 and 1 give 1, types 3 and 7 give 0, and no components give 5.
        /// </summary>
        public eDebitType_t eDebitType
        {
            get
            {
                if (this.Extra != null)
                {
                    if (this.Extra.bIsPackage == true &&
                        this.Extra.bPackageVirtual == true)
                    {
                        int iTemp = 5;
                        // The on-screen package lines are used as soon as any one of them has an
                        // extra chosen, and then every line in the collection is scanned.
                        bool bUsePackageLines = false;
                        foreach (CGui_PackageLine pl in this.PackageLines.lst.Values)
                        {
                            if (pl.iExtraId > 0)
                            {
                                bUsePackageLines = true;
                            }
                        }
                        if (bUsePackageLines == true)
                        {
                            foreach (CGui_PackageLine pl in this.PackageLines.lst.Values)
                            {
                                // Casting to uint turns negative values into large ones, so one
                                // comparison sends both negatives and values above 5 to the branch
                                // that forces 0.
                                if ((uint)(int)pl.eDebitType <= 5u)
                                {
                                    if ((int)pl.eDebitType < iTemp)
                                    {
                                        iTemp = (int)pl.eDebitType;
                                    }
                                }
                                else
                                {
                                    // Once iTemp is 0 no later component can raise it, because
                                    // only smaller values replace it.
                                    iTemp = 0;
                                }
                            }
                        }
                        else
                        {
                            // Without on-screen selections, the package definition is read from
                            // the PackageLines table for the current reservation item and package,
                            // keeping only active rows that name an extra. Only the iExtraId
                            // column feeds the calculation.
                            String sSql =
                                "select iExtraId, iQty, cPrice from PackageLines where " +
                                "iItemId = " + this._frmOrder._Params.ResItem.iItemId.ToString() + " and " +
                                "iPackageId = " + this.Extra.iPackageId.ToString() + " and " +
                                "bActive = 1 and " +
                                "iExtraId > 0";
                            DataSet dsPL = this._frmOrder._mdb.ds(sSql);
                            for (int i = 0; i < dsPL.Tables[0].Rows.Count; i++)
                            {
                                CExtra extra = this._frmOrder._Params.AddsPriceList.GetExtraBy_iExtraId(Convert.ToInt16(dsPL.Tables[0].Rows[i]["iExtraId"]));
                                if ((uint)(int)extra.eDebitType <= 5u)
                                {
                                    if ((int)extra.eDebitType < iTemp)
                                    {
                                        iTemp = (int)extra.eDebitType;
                                    }
                                }
                                else
                                {
                                    iTemp = 0;
                                }
                            }
                        }
                        return (eDebitType_t)iTemp;
                    }
                    else
                    {
                        return this.Extra.eDebitType;
                    }
                }
                else
                {
                    // No resolvable extra gives the enum's default, whose numeric value is 0.
                    return default(eDebitType_t);
                }
            }
        }
        /// <summary>
        /// The line total is the value of the "tbcAdds" textbox; empty or non-numeric text reads as
        /// 0.
        /// </summary>
        public decimal cPrice
        {
            get
            {
                HtmlElement elmTB = this._webBrowser.Document.GetElementById("tbcAdds" + sElementIdExt);
                try
                {
                    return Convert.ToDecimal(elmTB.GetAttribute("value"));
                }
                catch
                {
                    return 0;
                }
            }
            // The displayed amount is saved to PrevValue before it is overwritten. The new value
            // is formatted with two decimals, and whole numbers lose ".00": 120 becomes "120"
            // while 12.5 stays "12.50".
            set
            {
                HtmlElement elmTB = this._webBrowser.Document.GetElementById("tbcAdds" + sElementIdExt);
                elmTB.SetAttribute("PrevValue", this.cPrice.ToString());
                String sTemp = value.ToString("N2");
                // Convert.ToInt32 rounds to the nearest integer, so the comparison holds only for
                // whole amounts, and it throws for amounts outside the Int32 range.
                if (Convert.ToDecimal(Convert.ToInt32(value)) == value)
                {
                    sTemp = sTemp.Replace(".00", "");
                }
                elmTB.SetAttribute("value", sTemp);
            }
        }
        /// <summary>
        /// The price category is kept as a custom attribute on the extra dropdown and reads as 0
        /// when absent.
        /// </summary>
        public Int16 iPriceCategory
        {
            get
            {
                HtmlElement elmDDL = this._webBrowser.Document.GetElementById("ddlsAdds" + sElementIdExt);
                try
                {
                    return Convert.ToInt16(elmDDL.GetAttribute("iPriceCategory"));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                this._webBrowser.Document.GetElementById("ddlsAdds" + sElementIdExt).SetAttribute("iPriceCategory", value.ToString());
            }
        }
        /// <summary>
        /// The original discount is kept in the discount box's OrigValue attribute as two-decimal
        /// text, apart from the visible value.
        /// </summary>
        public decimal cOrigDiscount
        {
            get
            {
                HtmlElement elmDiscount = this._webBrowser.Document.GetElementById("tbcAddsDiscount" + sElementIdExt);
                try
                {
                    return Convert.ToDecimal(elmDiscount.GetAttribute("OrigValue"));
                }
                catch
                {
                    return 0.0M;
                }
            }
            set
            {
                this._webBrowser.Document.GetElementById("tbcAddsDiscount" + sElementIdExt).SetAttribute("OrigValue", value.ToString("N2"));
            }
        }
        /// <summary>
        /// Returns the discount as an amount, whatever the box shows. With line discount type 0 the
        /// box holds an amount. With type 1 it holds an amount when the coupon box is checked and a
        /// percent otherwise. Any other type, a missing box or a failed conversion gives 0.
        /// </summary>
        public decimal cPriceDiscount
        {
            get
            {
                HtmlElement elmDiscount = this._webBrowser.Document.GetElementById("tbcAddsDiscount" + sElementIdExt);
                Int32 iLineDiscountType;
                try
                {
                    iLineDiscountType = Convert.ToInt32(this._frmOrder._Params.eLineDiscountType);
                }
                catch
                {
                    iLineDiscountType = 0;
                }
                if (elmDiscount != null)
                {
                    try
                    {
                        decimal cTemp = 0;
                        switch (iLineDiscountType)
                        {
                            case 0:
                                cTemp = Convert.ToDecimal(elmDiscount.GetAttribute("value"));
                                break;
                            case 1:
                                HtmlElement elmCoupon = this._webBrowser.Document.GetElementById("bAddsCoupon" + sElementIdExt);
                                // A missing coupon checkbox counts as unchecked, so the box text
                                // is treated as a percent.
                                if (elmCoupon != null ? Convert.ToBoolean(elmCoupon.GetAttribute("checked")) : false)
                                {
                                    cTemp = Convert.ToDecimal(elmDiscount.GetAttribute("value"));
                                }
                                else
                                {
                                    cTemp = Convert.ToDecimal(elmDiscount.GetAttribute("value"));
                                    Decimal cPercent = cTemp;
                                    // Percent mode applies to the adult plus child total. Example:
                                    // unit price 100 × 2 plus child price 50 × 1 gives 250, and 10
                                    // percent gives 25.
                                    cTemp = ((cUnitPrice * iQty + cUnitPrice_Child * iQty_Child) * cPercent / 100);
                                }
                                break;
                        }
                        return cTemp;
                    }
                    catch
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
            // Writes an amount into the discount box in the form the getter expects to read back.
            // Zero clears the box. For type 1 without a checked coupon, the amount is turned back
            // into a percent of the same adult plus child total.
            set
            {
                HtmlElement elmDiscount = this._webBrowser.Document.GetElementById("tbcAddsDiscount" + sElementIdExt);
                Int32 iLineDiscountType;
                try
                {
                    iLineDiscountType = Convert.ToInt32(this._frmOrder._Params.eLineDiscountType);
                }
                catch
                {
                    iLineDiscountType = 0;
                }
                if (elmDiscount != null)
                {
                    String sTemp = value.ToString("N2");
                    if (Convert.ToDecimal(Convert.ToInt32(value)) == value)
                    {
                        sTemp = sTemp.Replace(".00", "");
                    }
                    // Blanking is checked before the percent conversion, so a zero discount shows
                    // an empty box in every mode.
                    if (sTemp == "0")
                    {
                        sTemp = "";
                    }
                    else if (iLineDiscountType != 0)
                    {
                        if (iLineDiscountType == 1)
                        {
                            Decimal cTemp = 0;
                            HtmlElement elmCoupon = this._webBrowser.Document.GetElementById("bAddsCoupon" + sElementIdExt);
                            if ((elmCoupon != null ? Convert.ToBoolean(elmCoupon.GetAttribute("checked")) : false) == false)
                            {
                                Decimal cTotal = this.cUnitPrice * this.iQty + this.cUnitPrice_Child * this.iQty_Child;
                                try
                                {
                                    // Example: an amount of 25 over a total of 250 gives 10, shown
                                    // as "10". With a zero total the division throws, and the
                                    // amount text formatted above is kept.
                                    cTemp = value * 100 / cTotal;
                                    sTemp = cTemp.ToString("N2");
                                    if (Convert.ToDecimal(Convert.ToInt32(cTemp)) == cTemp)
                                    {
                                        sTemp = sTemp.Replace(".00",
                                            "");
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    elmDiscount.SetAttribute("value", sTemp);
                }
            }
        }
        /// <summary>
        /// The unit price box may carry either of two ids, so the getter tries "tbcAddsUnitPrice"
        /// and then "tbcUnitPriceAdds". It returns 0 when neither id exists or the text is not
        /// numeric.
        /// </summary>
        public decimal cUnitPrice
        {
            get
            {
                HtmlElement elmTB = this._webBrowser.Document.GetElementById("tbcAddsUnitPrice" + sElementIdExt);
                if (elmTB == null)
                {
                    elmTB = this._webBrowser.Document.GetElementById("tbcUnitPriceAdds" + sElementIdExt);
                }
                try
                {
                    return Convert.ToDecimal(elmTB.GetAttribute("value"));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                HtmlElement elmTB = this._webBrowser.Document.GetElementById("tbcAddsUnitPrice" + sElementIdExt);
                if (elmTB == null)
                {
                    elmTB = this._webBrowser.Document.GetElementById("tbcUnitPriceAdds" + sElementIdExt);
                }
                // Same two-decimal formatting with whole-number trimming as the cPrice setter.
                String sTemp = value.ToString("N2");
                if (Convert.ToDecimal(Convert.ToInt32(value)) == value)
                {
                    sTemp = sTemp.Replace(".00", "");
                }
                elmTB.SetAttribute("value", sTemp);
            }
        }
        /// <summary>
        /// The original unit price is a cOriginal attribute on the same unit price box, found
        /// through the same two-id fallback. It is stored with the decimal's plain ToString, not
        /// the two-decimal format.
        /// </summary>
        public decimal cUnitPrice_Original
        {
            get
            {
                HtmlElement elmTB = this._webBrowser.Document.GetElementById("tbcAddsUnitPrice" + sElementIdExt);
                if (elmTB == null)
                {
                    elmTB = this._webBrowser.Document.GetElementById("tbcUnitPriceAdds" + sElementIdExt);
                }
                try
                {
                    return Convert.ToDecimal(elmTB.GetAttribute("cOriginal"));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                HtmlElement elmTB = this._webBrowser.Document.GetElementById("tbcAddsUnitPrice" + sElementIdExt);
                if (elmTB == null)
                {
                    elmTB = this._webBrowser.Document.GetElementById("tbcUnitPriceAdds" + sElementIdExt);
                }
                elmTB.SetAttribute("cOriginal", value.ToString());
            }
        }
        /// <summary>
        /// Child price box; the getter returns 0 when the box is absent.
        /// </summary>
        public decimal cUnitPrice_Child
        {
            get
            {
                HtmlElement elmTB = this._webBrowser.Document.GetElementById("tbcAddsUnitPrice_Child" + sElementIdExt);
                try
                {
                    return Convert.ToDecimal(elmTB.GetAttribute("value"));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                HtmlElement elmTB = this._webBrowser.Document.GetElementById("tbcAddsUnitPrice_Child" + sElementIdExt);
                // A page without a child price box ignores the write. The value is always written
                // with two decimals, without trimming.
                if (elmTB != null)
                {
                    elmTB.SetAttribute("value", value.ToString("N2"));
                }
            }
        }
        /// <summary>
        /// Adult quantity from the "tbiAddsQty" box, 0 when missing or not numeric.
        /// </summary>
        public Int16 iQty
        {
            get
            {
                HtmlElement elmQty = this._webBrowser.Document.GetElementById("tbiAddsQty" + sElementIdExt);
                try
                {
                    return Convert.ToInt16(elmQty.GetAttribute("value"));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                HtmlElement elmQty = this._webBrowser.Document.GetElementById("tbiAddsQty" + sElementIdExt);
                elmQty.SetAttribute("value", value.ToString());
                Int16 iPrev = 0;
                try
                {
                    iPrev = Convert.ToInt16(elmQty.GetAttribute("PrevValue"));
                }
                catch
                {
                }
                // PrevValue is set only while it reads 0 or cannot be parsed, so it keeps the
                // first nonzero quantity. Example: setting 2 and then 5 leaves PrevValue at 2
                // until something else resets it.
                if (iPrev == 0)
                {
                    elmQty.SetAttribute("PrevValue", value.ToString());
                }
            }
        }
        /// <summary>
        /// An empty or unreadable PrevValue falls back to the current quantity, which makes the
        /// previous and current quantities compare equal.
        /// </summary>
        public Int16 iPreviQty
        {
            get
            {
                HtmlElement elmQty = this._webBrowser.Document.GetElementById("tbiAddsQty" + sElementIdExt);
                try
                {
                    return Convert.ToInt16(elmQty.GetAttribute("PrevValue"));
                }
                catch
                {
                    return this.iQty;
                }
            }
        }
        /// <summary>
        /// A page without a child quantity box reports 0 children instead of failing.
        /// </summary>
        public Int16 iQty_Child
        {
            get
            {
                HtmlElement elmQty = this._webBrowser.Document.GetElementById("tbiAddsQty_Child" + sElementIdExt);
                try
                {
                    if (elmQty == null)
                    {
                        return Convert.ToInt16(0);
                    }
                    else
                    {
                        return Convert.ToInt16(elmQty.GetAttribute("value"));
                    }
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                HtmlElement elmQty = this._webBrowser.Document.GetElementById("tbiAddsQty_Child" + sElementIdExt);
                if (elmQty != null)
                {
                    // Zero children is shown as an empty box, which the getter reads back as 0
                    // through the catch.
                    elmQty.SetAttribute("value", value == 0 ? "" : value.ToString());
                }
            }
        }
        /// <summary>
        /// Currency is the selected value of the "ddliAddsCurrency" dropdown, 0 when missing or not
        /// numeric.
        /// </summary>
        public Int16 iCurrency
        {
            get
            {
                HtmlElement elmDDL = this._webBrowser.Document.GetElementById("ddliAddsCurrency" + sElementIdExt);
                try
                {
                    return Convert.ToInt16(elmDDL.GetAttribute("value"));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                HtmlElement elmDDL = this._webBrowser.Document.GetElementById("ddliAddsCurrency" + sElementIdExt);
                elmDDL.SetAttribute("value", value.ToString());
                // A dropdown without the requested currency does not take the value, so the
                // read-back differs and the first option is selected instead.
                if (elmDDL.GetAttribute("value") != value.ToString())
                {
                    // Special case of not having all currencies...
                    try
                    {
                        elmDDL.SetAttribute("selectedIndex", "0");
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// The package id is a custom attribute on the extra dropdown and reads as 0 when absent.
        /// </summary>
        public Int16 iPackageId
        {
            get
            {
                HtmlElement elmDDL = this._webBrowser.Document.GetElementById("ddlsAdds" + sElementIdExt);
                try
                {
                    return Convert.ToInt16(elmDDL.GetAttribute("iPackageId"));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                this._webBrowser.Document.GetElementById("ddlsAdds" + sElementIdExt).SetAttribute("iPackageId", value.ToString());
            }
        }
        /// <summary>
        /// The remark is stored on the "btEdtRemark" button and reads as "" when the button is
        /// missing.
        /// </summary>
        public String sRemark
        {
            get
            {
                HtmlElement elmRem = this._webBrowser.Document.GetElementById("btEdtRemark" + sElementIdExt);
                try
                {
                    return elmRem.GetAttribute("sRemark");
                }
                catch
                {
                    return "";
                }
            }
            set
            {
                HtmlElement elmRem = this._webBrowser.Document.GetElementById("btEdtRemark" + sElementIdExt);
                // The remark is also copied to the title attribute so it shows as the button's
                // tooltip.
                elmRem.SetAttribute("sRemark", value.ToString());
                elmRem.SetAttribute("title", value.ToString());
                try
                {
                    // The button image switches to the orange variant for a non-empty remark and
                    // back to the plain one for an empty remark. The swap is a text replace on
                    // src, so an image with neither name stays unchanged, and errors are ignored.
                    if (value.Length > 0)
                    {
                        elmRem.SetAttribute("src", elmRem.GetAttribute("src").Replace("btMore.png", "btMoreOrange.png"));
                    }
                    else
                    {
                        elmRem.SetAttribute("src", elmRem.GetAttribute("src").Replace("btMoreOrange.png", "btMore.png"));
                    }
                }
                catch
                {
                }
            }
        }
        public DateTime dtAddsEnd
        {
            get
            {
                // 2001-01-01 is the value returned when the end date box is missing or holds no
                // parsable date.
                DateTime ret = Convert.ToDateTime("2001-01-01");
                HtmlElement elmDT = this._webBrowser.Document.GetElementById("dtAddsEnd" + sElementIdExt);
                try
                {
                    ret = Convert.ToDateTime(elmDT.GetAttribute("value"));
                }
                catch
                {
                }
                return ret;
            }
            set
            {
                // The date is written in the current culture's short date format, which the
                // getter's Convert.ToDateTime parses back.
                this._webBrowser.Document.GetElementById("dtAddsEnd" + sElementIdExt).SetAttribute("value", value.ToShortDateString());
            }
        }
        /// <summary>
        /// Meal timing falls back to the button's "name" attribute when its own attribute is empty.
        /// </summary>
        public String sMealsTiming
        {
            get
            {
                String sRet = "";
                HtmlElement elmTiming = this._webBrowser.Document.GetElementById("btEdtAdd" + sElementIdExt);
                sRet = elmTiming.GetAttribute("sMealsTiming");
                if (String.IsNullOrEmpty(sRet))
                {
                    sRet = elmTiming.GetAttribute("name");
                }
                return sRet;
            }
            set
            {
                this._webBrowser.Document.GetElementById("btEdtAdd" + sElementIdExt).SetAttribute("sMealsTiming", value);
            }
        }
        /// <summary>
        /// Activity timing uses the same fallback to "name". Because the setter also writes "name",
        /// a later meal timing read with an empty sMealsTiming returns the activity timing.
        /// </summary>
        public String sActivityTiming
        {
            get
            {
                String sRet = "";
                HtmlElement elmTiming = this._webBrowser.Document.GetElementById("btEdtAdd" + sElementIdExt);
                sRet = elmTiming.GetAttribute("sActivityTiming");
                if (String.IsNullOrEmpty(sRet))
                {
                    sRet = elmTiming.GetAttribute("name");
                }
                return sRet;
            }
            set
            {
                HtmlElement elmTiming = this._webBrowser.Document.GetElementById("btEdtAdd" + sElementIdExt);
                elmTiming.SetAttribute("sActivityTiming", value);
                elmTiming.SetAttribute("name", value);
            }
        }
        /// <summary>
        /// Field ids are the given prefix plus sElementIdExt. A field absent from the page is
        /// ignored.
        /// </summary>
        public void DisableField(String sField)
        {
            HtmlElement elm = this._webBrowser.Document.GetElementById(sField + this.sElementIdExt);
            if (elm != null)
            {
                elm.SetAttribute("disabled", "disabled");
            }
        }
        /// <summary>
        /// Re-enables a field by setting the disabled attribute to an empty string; a missing field
        /// is ignored.
        /// </summary>
        public void EnableField(String sField)
        {
            HtmlElement elm = this._webBrowser.Document.GetElementById(sField + this.sElementIdExt);
            if (elm != null)
            {
                elm.SetAttribute("disabled", "");
            }
        }

        // Internal
        protected eGuiExtraType_t _eGuiExtraType;
        /// <summary>
        /// The owning order form supplies _Params, which holds the extras price list, the
        /// reservation item and the line discount type, and _mdb, which runs the package query.
        /// </summary>
        protected frmOrder _frmOrder;
        /// <summary>
        /// Hosts the HTML document that every property reads and writes.
        /// </summary>
        protected WebBrowser _webBrowser;
        protected Int32 _iResLineId = -1;
        protected Int32 _iAdds;
        public Boolean bManualPrice;
        public Boolean bManualPriceIncVat = true;
        /// <summary>
        /// eDebitType reads this collection for virtual packages when any of its lines has an extra
        /// selected.
        /// </summary>
        public CGui_PackageLines PackageLines;
        public Boolean bClerkNotChngSellPrice;
    }
}
