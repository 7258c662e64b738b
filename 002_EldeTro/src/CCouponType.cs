using RalteRia.Data.Types;
using System;

namespace EldeTro
{
    public class CCouponType
    {
        public CCouponType()
        {
        }

        public short iItemId = 0;
        public int iCouponId = 0;
        public short iCouponType = 0;
        public int iCouponCompanyId = 0;
        public string sDesc = ""; // Code
        public bool bActive = false;
        public decimal cCouponValue = 0.0M;
        public bool bMyCoupons = false;
        /// <summary>
        /// Bit set read and written through the boolean properties below.
        /// </summary>
        public int iFlag = 0;
        /// <summary>
        /// dtStart and dtEnd both start on the same fixed date and are reset to it by Clear.
        /// </summary>
        public DateTime dtStart = Convert.ToDateTime("2000-01-01");
        public DateTime dtEnd = Convert.ToDateTime("2000-01-01");
        public string sCouponCode = "";
        public string sBenefitId = "";
        public RalteRia.Data.Types.eFormCouponTypes_t eFrmType = eFormCouponTypes_t.eGlobal;
        /// <summary>
        /// Typed view over iCouponType; the enum value is cast to short when stored, so it must fit
        /// in a short.
        /// </summary>
        public RalteRia.Data.Types.eCouponType_t eCouponType
        {
            get
            {
                return (RalteRia.Data.Types.eCouponType_t)this.iCouponType;
            }
            set
            {
                this.iCouponType = (short)value;
            }
        }

        /// <summary>
        /// Joins item and coupon ids with a tilde, e.g. item 5 and coupon 12 give "5~12".
        /// </summary>
        public string sKey { get { return string.Format("{0}~{1}", this.iItemId, this.iCouponId); } }
        public bool bMultiplyQty
        {
            get
            {
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMultiplyQty)) > 0);
            }
            set
            {
                if (value)
                {
                    // Flags are changed by adding or subtracting and not by OR or AND-NOT, so each
                    // test first checks the bit to avoid adding it twice or subtracting a missing
                    // bit. This holds only while each eCouponType_Flag_t value is a single bit.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMultiplyQty)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMultiplyQty);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMultiplyQty)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMultiplyQty);
                }
            }
        }

        public bool bQuantitative
        {
            get
            {
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eQuantitativeVoucher)) > 0);
            }
            set
            {
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eQuantitativeVoucher)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eQuantitativeVoucher);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eQuantitativeVoucher)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eQuantitativeVoucher);
                }
            }
        }


        public bool bDiscountCoupon
        {
            get { return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eDiscountCoupon)) > 0); }
            set
            {
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eDiscountCoupon)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eDiscountCoupon);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eDiscountCoupon)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eDiscountCoupon);
                }
            }
        }

        /// <summary>
        /// Weekend - Thur to Sun
        /// </summary>
        public bool bWeekend
        {
            // Both the weekend and midweek bits together mean all week, so this reads false when
            // both are set and only a lone weekend bit counts.
            get { return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eWeekend)) > 0) && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMidWeek)) == 0); }
            set
            {
                if (value)
                {
                    // When the weekend bit is already present nothing changes, so setting true on
                    // an all-week coupon leaves it all week and this getter still reads false.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eWeekend)) == 0)
                    {
                        // Adding the weekend bit drops the midweek bit, so setting this on a
                        // coupon with only midweek switches it to weekend rather than all week.
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eWeekend);
                        if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMidWeek)) > 0)
                            this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMidWeek);
                    }
                }
                else
                {
                    // Clearing weekend leaves any midweek bit in place, so an all-week coupon
                    // becomes midweek only.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eWeekend)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eWeekend);
                }
            }
        }

        public bool bMidWeek
        {
            // Mirrors bWeekend: true only for a lone midweek bit, false when all week.
            get { return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMidWeek)) > 0) && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eWeekend)) == 0); }
            set
            {
                if (value)
                {
                    // If midweek is already set, nothing changes, so an all-week coupon stays all
                    // week.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMidWeek)) == 0)
                    {
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMidWeek);
                        if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eWeekend)) > 0)
                            this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eWeekend);
                    }
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMidWeek)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMidWeek);
                }
            }
        }

        public bool bLina
        {
            get
            {
                // Lina and extra follow the same pattern as weekend and midweek: both bits
                // together mean bLina_And_Extra, and this reads true only for a lone lina bit.
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eLina)) > 0 && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eExtra)) == 0));
            }
            set
            {
                if (value)
                {
                    // Adding lina drops extra, but only when lina was not already set, so a coupon
                    // with both stays unchanged.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eLina)) == 0)
                    {
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eLina);
                        if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eExtra)) > 0)
                            this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eExtra);
                    }
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eLina)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eLina);
                }
            }
        }

        public bool bExtra
        {
            get
            {
                // True only for a lone extra bit, false when lina is also set.
                return ((
                    this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eExtra)) > 0 && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eLina)) == 0));
            }
            set
            {
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eExtra)) == 0)
                    {
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eExtra);
                        if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eLina)) > 0)
                            this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eLina);
                    }
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eExtra)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eExtra);
                }
            }
        }

        public bool bAllWeek
        {
            get
            {
                // True only when both day bits are set, which also makes bWeekend and bMidWeek
                // read false.
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eWeekend)) > 0 && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMidWeek)) > 0));
            }
            set
            {
                // Setting false does nothing; clear one of the day flags through bWeekend or
                // bMidWeek instead.
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eWeekend)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eWeekend);
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMidWeek)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eMidWeek);
                }
            }
        }

        public bool bLina_And_Extra
        {
            get
            {
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eLina)) > 0 && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eExtra)) > 0));
            }
            set
            {
                // Setting false does nothing; use bLina or bExtra to clear a bit.
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eLina)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eLina);
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eExtra)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eExtra);
                }
            }
        }

        public bool bOrderConfirmationHideValue
        {
            get
            {
                // Independent bit with no pairing rule, unlike the day and lina/extra flags.
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eOrderConfirmationHideValue)) > 0);
            }
            set
            {
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eOrderConfirmationHideValue)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eOrderConfirmationHideValue);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eOrderConfirmationHideValue)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.eOrderConfirmationHideValue);
                }
            }
        }

        /// <summary>
        /// Resets to a blank coupon, but sets bActive to true while a new instance starts with
        /// false. sBenefitId and eFrmType keep their current values.
        /// </summary>
        public void Clear()
        {
            this.iItemId = 0;
            this.iCouponId = 0;
            this.iCouponCompanyId = 0;
            this.iCouponType = 0;
            this.sDesc = ""; // Code
            this.cCouponValue = 0.0M;
            this.bActive = true;
            this.bMyCoupons = false;
            this.iFlag = 0;
            this.dtStart = Convert.ToDateTime("2000-01-01");
            this.dtEnd = Convert.ToDateTime("2000-01-01");
            this.sCouponCode = "";
        }
    }
}
