/*
 * Wraps one row of the reservations table that the order form shows in its WebBrowser control.
 * Most properties hold no value of their own: they find a DOM element by an id built from a
 * prefix, plus "_QuickComplex;" and the bulk in QuickComplex mode, plus ";" and the row id, then
 * read or write one of its attributes. For example, row 3 gives "ddlSubItems;3", or
 * "ddlSubItems_QuickComplex;2;3" for bulk 2. Setting bCoupon or iPackageId also resets price
 * fields, toggles the coupon area and calls ShowHideDisabled, which locks the price inputs. dtEnd
 * and dtCheckOut are derived from dtStart and iNights.
 */
using System;
using System.Windows.Forms;
using GarbeZa.MyClasses;
using EldeTro;

namespace GarbeZa.MyClasses
{
    /// <summary>
    /// XTable row of Room/Hall/Copy.
    /// </summary>
    public class CGui_Room
    {
        ///******************************************************
        #region Attributes
        ///******************************************************


        protected frmOrder _Papa;
        /// <summary>
        /// Taken from the owning form, so _Papa has to be assigned before this field is read.
        /// </summary>
        protected WebBrowser _webBrowser;
        /// <summary>
        /// Starts at -1 and is assigned only by a subclass; it is used only as the middle part of
        /// QuickComplex element ids.
        /// </summary>
        protected int iBulk = -1;      // Bulk is 1 based! if bulk is 0 it's don't exist...
        /// <summary>
        /// Row id that ends every element id built for this row.
        /// </summary>
        protected int iResLineId;      // on GUI table of Res.
        public CGui_Extras Extras;

        /// <summary>
        /// constructor without param for inheritence.
        /// </summary>
        protected CGui_Room()
        {
        }
        /// <summary>
        /// _Papa is set first because _webBrowser and Extras both depend on it.
        /// </summary>
        public CGui_Room(frmOrder a_Papa, int a_iResLineId)
        {
            _Papa = a_Papa;
            _webBrowser = _Papa._webBrowser;
            iResLineId = a_iResLineId;
            Extras = new CGui_Extras(eGuiExtraType_t.RoomExtra, _Papa, this, iResLineId);
        }
        public int iRoomIndex
        {
            get
            {
                // Exposes the row id unchanged.
                return iResLineId;
            }
        }

        /// <summary>
        /// Takes from GUI(table Reservations) SubItems;Index property of ddlSubItems_QuickComplex.
        /// </summary>
        public int iLineId
        {
            get
            {

                string sElement = "ddlSubItems";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                // Only the parse is inside the try. An empty attribute is treated as "0", and
                // non-numeric text also gives 0 through the catch.
                string sValue = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString()).GetAttribute("iLineId");
                try
                {
                    if (sValue == "")
                    {
                        sValue = "0";
                    }
                    return Convert.ToInt32(sValue);
                }
                catch
                {
                    sValue = "0";
                    return Convert.ToInt32(sValue);
                }
            }
            set
            {
                string sElement = "ddlSubItems";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString()).SetAttribute("iLineId", value.ToString());
            }
        }

        /// <summary>
        /// Takes from GUI(table Reservations) SubItems;iSubItemId property of ddlSubItems_QuickComplex.Value.
        /// </summary>
        public int iSubItemId
        {
            get
            {
                // Stays -1 when the select is absent, which differs from 0 (no sub item) in
                // ShowHideDisabled and After_SI_Changed.
                int iRetVal = -1;
                string sElement = "ddlSubItems";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                if (element != null)
                {
                    // The attribute is parsed unguarded, so non-numeric text throws to the caller.
                    iRetVal = Convert.ToInt32(element.GetAttribute("value"));
                }

                return iRetVal;
            }
            set
            {
                string sElement = "ddlSubItems";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString()).SetAttribute("value", value.ToString());
            }
        }

        /// <summary>
        /// Takes from GUI(table Reservations) SubItems;chkCoupon_QuickComplex checked property.
        /// </summary>
        public bool bCoupon
        {
            get
            {
                string sElement = "chkCoupon";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                bool bChecked;
                try
                {
                    // The attribute text is compared with true.ToString(), that is "True". Any
                    // other text, or a missing element (the null access is caught), gives false.
                    string sChecked = element.GetAttribute("checked");
                    bChecked = true;
                    bChecked = (sChecked == bChecked.ToString() ? true : false);
                }
                catch
                {
                    bChecked = false;
                }

                return bChecked;
            }
            set
            {
                string sElement = "chkCoupon";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                try
                {
                    // Checked is written as "checked" or as an empty string.
                    element.SetAttribute("checked", value ? "checked" : "");
                    if (value)
                    {
                        // Checking the coupon zeroes the money fields. cDiscount turns 0 into an
                        // empty string, while cPrice writes 0 in N2 format.
                        cDiscount = 0;
                        cPrice = 0;
                    }
                    //hide\show iCouponId combobox
                    _Papa.ShowCouponArea(iResLineId, value && iPackageId == 0 ? true : false);

                }
                catch
                {
                }

                // Runs even if the try above failed, so the lock state of the price inputs follows
                // the new coupon state.
                ShowHideDisabled();
            }
        }

        /// <summary>
        /// Takes from GUI(table Reservations) SubItems;iValue property of ddliCouponId_QuickComplex.Value.
        /// </summary>
        public int iCouponId
        {
            get
            {
                string sElement = "ddliCouponId";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                // This id carries an extra ";0" suffix beyond the usual row id.
                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString() + ";0");
                try
                {
                    string sValue = element.GetAttribute("value");
                    string[] s = sValue.Split(Convert.ToChar("~"));
                    // The value has the form "a~b" and the id is the part after '~'; for example
                    // "5~12" gives 12. A missing element, a missing part or text that does not
                    // parse gives 0.
                    return Convert.ToInt32(s[1]);
                }
                catch
                {
                    return 0;
                }
            }
        }

        public DateTime dtStart
        {
            get
            {
                DateTime dt;
                string sElement = "tbsdtStart";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                if (element != null)
                {
                    dt = Convert.ToDateTime(element.GetAttribute("value"));
                }
                else
                {
                    // If the row has no start-date box, the order's own date is used.
                    dt = _Papa._Params.cdtOrder.dtDate;
                }
                return dt;
            }
        }
        public short iNights
        {
            get
            {
                short i = 1;
                string sElement = "tbsdtStart";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
                if (_webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString()) != null)
                {
                    // The existence test uses the mode-aware start-date id, but nights are read
                    // from "ddlNights;" plus the row id, with no QuickComplex part.
                    i = Convert.ToInt16(_webBrowser.Document.GetElementById("ddlNights;" + iResLineId.ToString()).GetAttribute("value"));
                }
                else
                {
                    // Without a start-date box, the night count comes from the form parameters.
                    i = _Papa._Params.iNights;
                }
                return i;
            }
        }
        public DateTime dtEnd
        {
            get
            {
                // Last night of the stay: start day D with 3 nights gives D+2.
                return dtStart.AddDays(iNights - 1);
            }
        }
        public DateTime dtCheckOut
        {
            get
            {
                // Day after the last night: start day D with 3 nights gives D+3.
                return dtStart.AddDays(iNights);
            }
        }
        public decimal cUnitPrice
        {
            get
            {
                string sElement = "cUnitPrice";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                try
                {
                    return Convert.ToDecimal(element.GetAttribute("value"));
                }
                catch
                {
                    // A missing element or unparsable text reads as 0.
                    return 0;
                }
            }
            set
            {
                string sElement = "cUnitPrice";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                // Written in the current culture's N2 format, with two decimals and group
                // separators.
                _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString()).SetAttribute("value", value.ToString("N2"));
            }
        }

        public decimal cDiscount
        {
            //GUI==>Server
            get
            {
                int iDiscountType;
                try
                {
                    // An unconvertible discount type falls back to Amount.
                    iDiscountType = Convert.ToInt32(_Papa._Params.eLineDiscountType);
                }
                catch
                {
                    iDiscountType = (int)eLineDiscountType_t.Amount;
                }

                string sElement = "cDiscount";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                if (element != null)
                {
                    try
                    {
                        decimal c = new decimal();
                        // Any discount type other than Amount or Percent leaves c at 0.
                        switch (iDiscountType)
                        {
                            case (int)eLineDiscountType_t.Amount:
                                c = Convert.ToDecimal(element.GetAttribute("value"));
                                break;
                            case (int)eLineDiscountType_t.Percent:
                                // The coupon box is looked up without the QuickComplex part of the
                                // id.
                                HtmlElement elementCoupon = _webBrowser.Document.GetElementById("chkCoupon;" + iResLineId.ToString());
                                if (elementCoupon != null && Convert.ToBoolean(elementCoupon.GetAttribute("checked")))
                                {
                                    // With the coupon checked, the field already holds an amount
                                    // and is returned as is.
                                    c = Convert.ToDecimal(element.GetAttribute("value"));
                                }
                                else//(!bCoupon)
                                {
                                    decimal p = Convert.ToDecimal(element.GetAttribute("value"));
                                    // Otherwise the field holds a percent and is turned into an
                                    // amount. For example, a unit price of 200 and a field of 15
                                    // gives 30.
                                    c = cUnitPrice * p / 100;
                                }
                                break;
                        }
                        return c;
                    }
                    catch
                    {
                        return 0;
                    }
                }
                return 0;
            }
            //GUI<==SERVER
            set
            {
                int iDiscountType;
                try
                {
                    iDiscountType = Convert.ToInt32(_Papa._Params.eLineDiscountType);
                }
                catch
                {
                    iDiscountType = (int)eLineDiscountType_t.Amount;
                }

                string sElement = "cDiscount";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                // Whole values lose their decimals and others keep two: 30 becomes "30" and 12.5
                // becomes "12.50". Convert.ToInt32 rounds, so the equality holds only for whole
                // values.
                string sValue = Convert.ToDecimal(Convert.ToInt32(value)) == value ? value.ToString("N2").Replace(".00", "") : value.ToString("N2");
                if (element != null)
                {
                    // A zero discount is shown as an empty field.
                    if (sValue == "0")
                    {
                        sValue = "";
                    }
                    else if (iDiscountType != (int)eLineDiscountType_t.Amount && iDiscountType == (int)eLineDiscountType_t.Percent)
                    {
                        decimal dAdjustmentPrice = 0;
                        try
                        {
                            HtmlElement elementCoupon = _webBrowser.Document.GetElementById("chkCoupon;" + iResLineId.ToString());
                            if (elementCoupon == null || !Convert.ToBoolean(elementCoupon.GetAttribute("checked")))
                            {
                                // Reverses the getter: with a unit price of 200, an amount of 30
                                // becomes a percent of 15. Any exception here, such as a zero unit
                                // price, is swallowed and the amount text is written.
                                dAdjustmentPrice = Convert.ToDecimal(sValue) * 100 / cUnitPrice;
                                sValue = Convert.ToDecimal(Convert.ToInt32(dAdjustmentPrice)) == dAdjustmentPrice ? dAdjustmentPrice.ToString("N2").Replace(".00", "") : dAdjustmentPrice.ToString("N2").Replace(".00", "");
                            }
                        }
                        catch
                        { }
                    }
                    // Nothing is written when the discount element is absent.
                    element.SetAttribute("value", sValue);
                }
            }
        }
        public decimal cOrigDiscount
        {
            get
            {
                string sElement = "cDiscount";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                try
                {
                    // Kept as a separate OrigValue attribute on the same discount element, with no
                    // percent conversion. A missing element or value reads as 0.
                    return Convert.ToDecimal(element.GetAttribute("OrigValue"));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                string sElement = "cDiscount";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString()).SetAttribute("OrigValue", value.ToString("N2"));
            }
        }
        /// <summary>
        /// Takes from GUI(table Reservations) cPrice column value.
        /// </summary>
        public decimal cPrice
        {
            get
            {
                string sElement = "cPrice";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                try
                {
                    // A missing element or unparsable text reads as 0.
                    return Convert.ToDecimal(element.GetAttribute("value"));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                string sElement = "cPrice";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString()).SetAttribute("value", value.ToString("N2"));

            }
        }

        public short iAdults
        {
            get
            {
                // Adults, children and infants each read as -1 when their select is absent.
                short i = -1;
                string sElement = "ddlAdults";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                if (element != null)
                {
                    i = Convert.ToInt16(element.GetAttribute("value"));
                }
                return i;
            }
        }

        public short iChilds
        {
            get
            {
                short i = -1;
                string sElement = "ddlChilds";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                if (element != null)
                {
                    i = Convert.ToInt16(element.GetAttribute("value"));
                }
                return i;
            }
        }

        public short iInfants
        {
            get
            {
                short i = -1;
                string sElement = "ddlInfants";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                if (element != null)
                {
                    i = Convert.ToInt16(element.GetAttribute("value"));
                }
                return i;
            }
        }
        public short iRooms
        {
            get
            {
                // Reads as 1 when the quantity select is absent.
                short i = 1;
                string sElement = "ddlSubItemQty";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                if (element != null)
                {
                    i = Convert.ToInt16(element.GetAttribute("value"));
                }
                return i;
            }
            set
            {
                string sElement = "ddlSubItemQty";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
                // The setter does nothing for a missing element and swallows write errors.
                if (element != null)
                {
                    try
                    {
                        element.SetAttribute("value", value.ToString());
                    }
                    catch
                    {
                    }
                }
            }
        }

        public Int16 iPackageId
        {
            get
            {
                // The package id is stored as an attribute on the coupon checkbox, not on its own
                // element.
                string sElement = "chkCoupon";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());

                Int16 iPackageIdRetVal = 0;
                try
                {
                    if (element != null)
                    {
                        // A missing checkbox or unparsable attribute gives 0.
                        iPackageIdRetVal = Convert.ToInt16(element.GetAttribute("iPackageId"));
                    }
                }
                catch
                {
                }
                return iPackageIdRetVal;
            }
            set
            {
                string sElement = "chkCoupon";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());

                // iPackageId here still reads the old value, because the new one is written only
                // at the end of the setter. Going from a package to none re-enables the coupon
                // box.
                if (iPackageId > 0 && value == 0)
                {
                    //there is new SubItem but it is not included in the package but there was package
                    sElement = "chkCoupon";
                    sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
                    element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());

                    if (element != null)
                    {
                        element.SetAttribute("disabled", "");
                    }
                }
                else if (value > 0)
                {
                    // A new package unchecks the coupon first, which hides the coupon area, and
                    // then locks the checkbox.
                    bCoupon = false;

                    sElement = "chkCoupon";
                    sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
                    element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());

                    if (element != null)
                    {
                        element.SetAttribute("disabled", "disabled");
                    }
                }

                sElement = "chkCoupon";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());

                if (element != null)
                {
                    // Written before ShowHideDisabled so that the lock check sees the new package
                    // id.
                    element.SetAttribute("iPackageId", value.ToString());
                }

                ShowHideDisabled();
            }
        }

        public short iBoardBase
        {
            get
            {
                string sElement = "ddliBoardBase";
                sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";

                HtmlElement element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());

                short iBoardBaseRetVal = 0;
                try
                {
                    if (element != null)
                    {
                        // A missing element or unparsable value gives 0.
                        iBoardBaseRetVal = Convert.ToInt16(element.GetAttribute("value"));
                    }
                }
                catch
                {
                }
                return iBoardBaseRetVal;
            }
        }

        #endregion //Attributes
        ///******************************************************
        #region Methods
        ///******************************************************

        private void ShowHideDisabled()
        {
            string sElement;
            HtmlElement element;

            sElement = "cUnitPrice";
            sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
            element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
            if (element != null)
            {
                bool bEnabled = true;
                if (iPackageId > 0 || bCoupon || iSubItemId == 0)
                {
                    bEnabled = false;
                }
                if (bEnabled)
                {
                    // Even when otherwise allowed, the unit price stays locked if clerks may not
                    // change the sell price.
                    bEnabled = !_Papa._Params.bClerkNotChngSellPrice;
                }
                element.SetAttribute("disabled", bEnabled ? "" : "disabled");
            }

            sElement = "cDiscount";
            sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
            element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
            if (element != null)
            {
                bool bEnabled = true;
                if (iPackageId > 0 || bCoupon || iSubItemId == 0)
                {
                    bEnabled = false;
                }
                element.SetAttribute("disabled", bEnabled ? "" : "disabled");
            }

            sElement = "btNightsPrice";
            sElement += _Papa._Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex;" + iBulk.ToString() : "";
            element = _webBrowser.Document.GetElementById(sElement + ";" + iResLineId.ToString());
            if (element != null)
            {
                bool bEnabled = true;
                if (iPackageId > 0 || bCoupon || iSubItemId == 0)
                {
                    bEnabled = false;
                }
                element.SetAttribute("disabled", bEnabled ? "" : "disabled");
            }
        }

        /// <summary>
        /// Enables or resets a row's inputs after its sub item changes. These ids carry no
        /// QuickComplex part, so they match the plain row layout.
        /// </summary>
        public void After_SI_Changed(bool bOverBookingEnabled, bool bClerkNotChngSellPrice, bool bPermission_EditDiscount)
        {
            HtmlElement element;
            // A chosen sub item enables the row's inputs. Otherwise, including when the select is
            // absent (-1), the row is reset and locked.
            if (iSubItemId > 0)
            {
                element = _webBrowser.Document.GetElementById("ddlAdults;" + iResLineId.ToString());
                element.SetAttribute("disabled", "");

                element = _webBrowser.Document.GetElementById("ddlChilds;" + iResLineId.ToString());
                element.SetAttribute("disabled", "");
                _webBrowser.Document.GetElementById("ddlInfants;" + iResLineId.ToString()).SetAttribute("disabled", "");
                // The room-name select is disabled when overbooking is enabled and enabled
                // otherwise.
                _webBrowser.Document.GetElementById("ddlRoomName;" + iResLineId.ToString()).SetAttribute("disabled", bOverBookingEnabled ? "disabled" : "");
                element = _webBrowser.Document.GetElementById("chkCoupon;" + iResLineId.ToString());
                if (element != null)
                {
                    element.SetAttribute("disabled", "");
                }
                element = _webBrowser.Document.GetElementById("cUnitPrice;" + iResLineId.ToString());
                element.SetAttribute("disabled", bClerkNotChngSellPrice ? "disabled" : "");
                element = _webBrowser.Document.GetElementById("cDiscount;" + iResLineId.ToString());
                element.SetAttribute("disabled", "");
                // The final discount state follows the edit permission.
                element.SetAttribute("disabled", bPermission_EditDiscount ? "" : "disabled");
                element = _webBrowser.Document.GetElementById("tbsSubItemRemark;" + iResLineId.ToString());
                if (element != null)
                {
                    element.SetAttribute("disabled", "");
                }
            }
            else
            {
                // The reset puts adults back to 2 and clears the price, coupon, unit price,
                // discount and remark fields.
                _webBrowser.Document.GetElementById("ddlAdults;" + iResLineId.ToString()).SetAttribute("value", "2");
                _webBrowser.Document.GetElementById("ddlAdults;" + iResLineId.ToString()).SetAttribute("disabled", "disabled");
                _webBrowser.Document.GetElementById("ddlChilds;" + iResLineId.ToString()).SetAttribute("disabled", "disabled");
                _webBrowser.Document.GetElementById("ddlInfants;" + iResLineId.ToString()).SetAttribute("disabled", "disabled");
                _webBrowser.Document.GetElementById("cPrice;" + iResLineId.ToString()).SetAttribute("value", "");

                element = _webBrowser.Document.GetElementById("chkCoupon;" + iResLineId.ToString());
                if (element != null)
                {
                    element.SetAttribute("value", "");
                }
                try
                {
                    // Inside a try so that a missing room-name select does not stop the rest of
                    // the reset.
                    _webBrowser.Document.GetElementById("ddlRoomName;" + iResLineId.ToString()).SetAttribute("value", "0");
                }
                catch
                { }

                _webBrowser.Document.GetElementById("cUnitPrice;" + iResLineId.ToString()).SetAttribute("value", "");
                _webBrowser.Document.GetElementById("cDiscount;" + iResLineId.ToString()).SetAttribute("value", "");
                element = _webBrowser.Document.GetElementById("tbsSubItemRemark;" + iResLineId.ToString());
                if (element != null)
                {
                    element.SetAttribute("value", "");
                }
            }
        }
        #endregion //Methods
    }
}
