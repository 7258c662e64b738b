/*
 * Holds one coupon's data: its item and coupon ids, value, validity dates, codes and a packed bit
 * field, iFlag. Each boolean property reads or writes bits of iFlag through masks taken from
 * eCouponType_Flag_t, so the flags live only in iFlag and are never stored twice. Weekend/MidWeek
 * and Lina/Extra are read as pairs: a single-side getter is true only when its partner bit is
 * clear, and bAllWeek and bLina_And_Extra report both bits together. Clear resets most fields so
 * an instance can be reused.
 */
using RalteRia.Data.Types;
using System;

namespace EldeTro
{
    public class CCouponType
    {
        public CCouponType()
        {
        }

        /// <summary>
        /// Together with iCouponId this forms sKey, so the pair rather than either id alone
        /// identifies an entry.
        /// </summary>
        public short iItemId = 0;
        public int iCouponId = 0;
        /// <summary>
        /// Backing storage for eCouponType; the enum property casts to and from this short, so both
        /// always show the same value.
        /// </summary>
        public short iCouponType = 0;
        public int iCouponCompanyId = 0;
        public string sDesc = ""; // Code
        public bool bActive = false;
        public decimal cCouponValue = 0.0M;
        public bool bMyCoupons = false;
        /// <summary>
        /// Bit field read and written by every boolean property below; writing it directly changes
        /// all of them at once, and Clear sets it to 0, which makes every flag property read false.
        /// </summary>
        public int iFlag = 0;
        /// <summary>
        /// Start and end both default to the same fixed date, parsed from text by
        /// Convert.ToDateTime each time an instance is built.
        /// </summary>
        public DateTime dtStart = Convert.ToDateTime("2000-01-01");
        public DateTime dtEnd = Convert.ToDateTime("2000-01-01");
        public string sCouponCode = "";
        public string sBenefitId = "";
        public RalteRia.Data.Types.eFormCouponTypes_t eFrmType = eFormCouponTypes_t.Coupons;
        /// <summary>
        /// Any short stored in iCouponType casts to the enum without a check, so a number with no
        /// named member still comes back as an eCouponType_t value.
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
        /// Composite key joining the two ids with a tilde, e.g. iItemId 5 and iCouponId 12 give
        /// "5~12"; an unset coupon gives "0~0".
        /// </summary>
        public string sKey { get { return string.Format("{0}~{1}", this.iItemId, this.iCouponId); } }
        public bool bMultiplyQty
        {
            get
            {
                // True when the MultiplyQty bits overlap iFlag; the test is > 0 rather than ==
                // mask.
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MultiplyQty)) > 0);
            }
            set
            {
                // Each setter adds or subtracts the mask only after testing it, so setting true
                // twice does not add the value twice and setting false on a clear bit does not
                // subtract.
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MultiplyQty)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MultiplyQty);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MultiplyQty)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MultiplyQty);
                }
            }
        }

        public bool bQuantitative
        {
            get
            {
                // Same mask pattern as bMultiplyQty, using the Quantitative flag.
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Quantitative)) > 0);
            }
            set
            {
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Quantitative)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Quantitative);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Quantitative)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Quantitative);
                }
            }
        }


        public bool bDiscountCoupon
        {
            // Reads and writes the DiscountCoupon flag only, independent of the day and Lina/Extra
            // pairs.
            get { return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.DiscountCoupon)) > 0); }
            set
            {
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.DiscountCoupon)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.DiscountCoupon);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.DiscountCoupon)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.DiscountCoupon);
                }
            }
        }

        /// <summary>
        /// Weekend - Thur to Sun
        /// </summary>
        public bool bWeekend
        {
            // False when both Weekend and MidWeek are set, so an all-week coupon reports false
            // here and true from bAllWeek.
            get { return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Weekend)) > 0) && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MidWeek)) == 0); }
            set
            {
                if (value)
                {
                    // The midweek bit is dropped even when the weekend bit is already present, so
                    // setting true on an all-week coupon makes it weekend only.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Weekend)) == 0)
                    {
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Weekend);
                    }
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MidWeek)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MidWeek);
                }
                else
                {
                    // Setting false clears only the weekend bit and leaves MidWeek as it was, so
                    // an all-week coupon set false here becomes midweek only.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Weekend)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Weekend);
                }
            }
        }

        public bool bMidWeek
        {
            // Mirror of bWeekend: with both day bits set this reads false even though the MidWeek
            // bit is present.
            get { return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MidWeek)) > 0) && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Weekend)) == 0); }
            set
            {
                if (value)
                {
                    // The weekend bit is dropped even when midweek is already set, so an all-week
                    // coupon becomes midweek only.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MidWeek)) == 0)
                    {
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MidWeek);
                    }
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Weekend)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Weekend);
                }
                else
                {
                    // Clears MidWeek alone; Weekend keeps its state.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MidWeek)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MidWeek);
                }
            }
        }

        public bool bLina
        {
            get
            {
                // Same exclusive read as the day pair: with both Lina and Extra set, bLina and
                // bExtra both read false and only bLina_And_Extra reads true.
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Lina)) > 0 && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Extra)) == 0));
            }
            set
            {
                if (value)
                {
                    // Lina drops extra even when lina was already set, so a coupon with both
                    // becomes lina only.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Lina)) == 0)
                    {
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Lina);
                    }
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Extra)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Extra);
                }
                else
                {
                    // Clears Lina only; an Extra bit that was set stays set, so bExtra then reads
                    // true.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Lina)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Lina);
                }
            }
        }

        public bool bExtra
        {
            get
            {
                // True only when the Extra bit is present and the Lina bit is clear.
                return ((
                    this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Extra)) > 0 && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Lina)) == 0));
            }
            set
            {
                // Setting true forces Extra on and Lina off, leaving the coupon extra only.
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Extra)) == 0)
                    {
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Extra);
                    }
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Lina)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Lina);
                }
                else
                {
                    // Removes Extra alone, so a coupon that held both bits becomes lina only.
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Extra)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Extra);
                }
            }
        }

        public bool bAllWeek
        {
            get
            {
                // True only when both day bits are set; it reads false, as bWeekend and bMidWeek
                // both do, when neither bit is set.
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Weekend)) > 0 && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MidWeek)) > 0));
            }
            set
            {
                // Only true is acted on; assigning false leaves iFlag unchanged, and the day bits
                // are removed through the bWeekend or bMidWeek setters instead.
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Weekend)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Weekend);
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MidWeek)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.MidWeek);
                }
            }
        }

        public bool bLina_And_Extra
        {
            get
            {
                // Both Lina and Extra must be set; this is the one state in which bLina and bExtra
                // both read false while bits are present.
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Lina)) > 0 && ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Extra)) > 0));
            }
            set
            {
                // As with bAllWeek, only true changes iFlag, adding whichever of the two bits is
                // missing; assigning false does nothing.
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Lina)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Lina);
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Extra)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.Extra);
                }
            }
        }

        public bool bOrderConfirmationHideValue
        {
            get
            {
                // Reads and writes the OrderConfirmationHideValue bits with the same guarded add
                // and subtract pattern.
                return ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.OrderConfirmationHideValue)) > 0);
            }
            set
            {
                if (value)
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.OrderConfirmationHideValue)) == 0)
                        this.iFlag = this.iFlag + Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.OrderConfirmationHideValue);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.OrderConfirmationHideValue)) > 0)
                        this.iFlag = this.iFlag - Convert.ToInt32(RalteRia.Data.Types.eCouponType_Flag_t.OrderConfirmationHideValue);
                }
            }
        }

        /// <summary>
        /// Resets ids, value, dates, codes and flags in place; callers reusing an instance rely on
        /// this instead of building a new object.
        /// </summary>
        public void Clear()
        {
            this.iItemId = 0;
            this.iCouponId = 0;
            this.iCouponCompanyId = 0;
            // Zeroing iCouponType also resets eCouponType, which is the enum member numbered 0 if
            // one exists.
            this.iCouponType = 0;
            this.sDesc = ""; // Code
            this.cCouponValue = 0.0M;
            // Clear sets bActive true, whereas a newly built instance starts with it false.
            this.bActive = true;
            this.bMyCoupons = false;
            // Zeroing iFlag turns off every flag property at once, including the combined bAllWeek
            // and bLina_And_Extra.
            this.iFlag = 0;
            this.dtStart = Convert.ToDateTime("2000-01-01");
            this.dtEnd = Convert.ToDateTime("2000-01-01");
            // sBenefitId and eFrmType are not reset here and keep whatever values they held before
            // Clear.
            this.sCouponCode = "";
        }
    }
}
