/*
 * Describes a coupon whose options are packed as bits in iFlag, and serializes it through
 * CStringFactory and CStringReader. The bool properties set and clear single bits without
 * disturbing the others. Weekend/MidWeek and Lina/Extra form two pairs in which each single
 * property reads true only when its partner bit is clear. The bAllWeek and bLina_And_Extra
 * properties read true when both bits of their pair are set. ToString writes the raw iFlag and
 * then every derived bool. FromString reads iFlag and then replays the bools through their
 * setters, so the order of those pushes decides the final bits.
 */
using System;

namespace RalteRia.Data.Types
{
    public class CCouponType
    {
        //Data:
        public Int16 iItemId;
        public Int32 iCouponId;
        /// <summary>
        /// Backing store for eCouponType, kept as an Int16, so the enum value must fit in 16 bits.
        /// </summary>
        public Int16 iCouponType;
        public Int32 iCouponCompanyId;
        public string sDesc;
        public bool bActive;
        public decimal cCouponValue;
        /// <summary>
        /// Bit set read and written only through the bool properties below, and each of them tests
        /// its bit with a bitwise AND.
        /// </summary>
        public int iFlag;//eCouponType_Flag_t
        public DateTime dtStart;
        public DateTime dtEnd;
        public string sCouponCode;
        //-------------

        //Helpers:
        public eCouponType_t eCouponType
        {
            get
            {
                return (eCouponType_t)iCouponType;
            }
            set
            {
                iCouponType = (Int16)value;
            }
        }

        public string sKey
        {
            get
            {
                // Joins item and coupon ids with a tilde. For example, iItemId 3 and iCouponId 17
                // give "3~17".
                return string.Format("{0}~{1}", this.iItemId, this.iCouponId);
            }
        }

        public bool bMultiplyQty
        {
            get
            {
                // Setting the flag adds its bit only when it is absent, and clearing subtracts it
                // only when it is present. This makes += and -= act as bitwise set and clear. If
                // the bit were 4, an iFlag of 5 would stay 5 when set true and become 1 when set
                // false.
                return (this.iFlag & Convert.ToInt32(eCouponType_Flag_t.MultiplyQty)) > 0;
            }
            set
            {
                if (value == true)
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.MultiplyQty)) == 0)
                        this.iFlag += Convert.ToInt32(eCouponType_Flag_t.MultiplyQty);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.MultiplyQty)) > 0)
                        this.iFlag -= Convert.ToInt32(eCouponType_Flag_t.MultiplyQty);
                }
            }
        }

        public bool bDiscountCoupon
        {
            get
            {
                return (this.iFlag & Convert.ToInt32(eCouponType_Flag_t.DiscountCoupon)) > 0;
            }
            set
            {
                if (value == true)
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.DiscountCoupon)) == 0)
                        this.iFlag += Convert.ToInt32(eCouponType_Flag_t.DiscountCoupon);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.DiscountCoupon)) > 0)
                        this.iFlag -= Convert.ToInt32(eCouponType_Flag_t.DiscountCoupon);
                }
            }
        }

        public bool bWeekend
        {
            get
            {
                // Reads true only when Weekend is set and MidWeek is clear. With both bits set
                // this reads false, and bAllWeek reads true instead.
                return ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Weekend)) > 0) && ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.MidWeek)) == 0);
            }
            set
            {
                if (value == true)
                {
                    // Setting true also clears MidWeek, which keeps the pair exclusive. Setting
                    // false clears only Weekend and leaves MidWeek as it was.
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Weekend)) == 0)
                    {
                        this.iFlag += Convert.ToInt32(eCouponType_Flag_t.Weekend);
                    }
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.MidWeek)) > 0)
                        this.iFlag -= Convert.ToInt32(eCouponType_Flag_t.MidWeek);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Weekend)) > 0)
                        this.iFlag -= Convert.ToInt32(eCouponType_Flag_t.Weekend);
                }
            }
        }

        public bool bMidWeek
        {
            get
            {
                // Mirror of bWeekend. Setting true also clears Weekend.
                return ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.MidWeek)) > 0) && ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Weekend)) == 0);
            }
            set
            {
                if (value == true)
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.MidWeek)) == 0)
                    {
                        this.iFlag += Convert.ToInt32(eCouponType_Flag_t.MidWeek);
                    }
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Weekend)) > 0)
                        this.iFlag -= Convert.ToInt32(eCouponType_Flag_t.Weekend);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.MidWeek)) > 0)
                        this.iFlag -= Convert.ToInt32(eCouponType_Flag_t.MidWeek);
                }
            }
        }

        public bool bLina
        {
            get
            {
                // Lina and Extra work as an exclusive pair in the same way as Weekend and MidWeek.
                // Setting one of them true clears the other.
                return ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Lina)) > 0) && ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Extra)) == 0);
            }
            set
            {
                if (value == true)
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Lina)) == 0)
                    {
                        this.iFlag += Convert.ToInt32(eCouponType_Flag_t.Lina);
                    }
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Extra)) > 0)
                        this.iFlag -= Convert.ToInt32(eCouponType_Flag_t.Extra);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Lina)) > 0)
                        this.iFlag -= Convert.ToInt32(eCouponType_Flag_t.Lina);
                }
            }
        }

        public bool bExtra
        {
            get
            {
                return ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Extra)) > 0) && ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Lina)) == 0);
            }
            set
            {
                if (value == true)
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Extra)) == 0)
                    {
                        this.iFlag += Convert.ToInt32(eCouponType_Flag_t.Extra);
                    }
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Lina)) > 0)
                        this.iFlag -= Convert.ToInt32(eCouponType_Flag_t.Lina);
                }
                else
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Extra)) > 0)
                        this.iFlag -= Convert.ToInt32(eCouponType_Flag_t.Extra);
                }
            }
        }

        public bool bAllWeek
        {
            get
            {
                return ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Weekend)) > 0) && ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.MidWeek)) > 0);
            }
            set
            {
                // Only true has an effect: it sets both Weekend and MidWeek. Assigning false
                // changes nothing, so bWeekend or bMidWeek must be used to clear a bit.
                if (value == true)
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Weekend)) == 0)
                        this.iFlag += Convert.ToInt32(eCouponType_Flag_t.Weekend);

                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.MidWeek)) == 0)
                        this.iFlag += Convert.ToInt32(eCouponType_Flag_t.MidWeek);
                }
            }
        }

        public bool bLina_And_Extra
        {
            get
            {
                return ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Lina)) > 0) && ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Extra)) > 0);
            }
            set
            {
                // Like bAllWeek, only true does anything here. It sets both the Lina and the Extra
                // bits.
                if (value == true)
                {
                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Lina)) == 0) //  Lina
                        this.iFlag += Convert.ToInt32(eCouponType_Flag_t.Lina);

                    if ((this.iFlag & Convert.ToInt32(eCouponType_Flag_t.Extra)) == 0) // extra
                        this.iFlag += Convert.ToInt32(eCouponType_Flag_t.Extra);
                }
            }
        }
        //-------------

        public override string ToString()
        {
            // Writes 18 values. The first ten are the stored fields, and the last eight are
            // derived from iFlag and add no data of their own.
            CStringFactory c = new CStringFactory();
            c.Push(this.iItemId);
            c.Push(this.iCouponId);
            c.Push(this.iCouponType);
            c.Push(this.sDesc);
            c.Push(this.bActive);
            c.Push(this.cCouponValue);
            c.Push(this.iFlag);
            c.Push(this.dtStart);
            c.Push(this.dtEnd);
            c.Push(this.sCouponCode);

            // The combined flags are pushed after the exclusive ones, so on reading they are
            // applied last and can restore bits that the exclusive setters cleared.
            c.Push(this.bMultiplyQty);
            c.Push(this.bDiscountCoupon);
            c.Push(this.bWeekend);
            c.Push(this.bMidWeek);
            c.Push(this.bLina);
            c.Push(this.bExtra);
            c.Push(this.bAllWeek);
            c.Push(this.bLina_And_Extra);

            return c.ToString();
        }

        public bool FromString(string sInput)
        {
            // Any exception, from a short string or a bad number or date, makes this return false.
            // Fields assigned before the failure keep their new values.
            try
            {
                CStringReader r = new CStringReader(sInput);
                this.iItemId = r.Pop_Short();
                this.iCouponId = r.Pop_Int();
                this.iCouponType = r.Pop_Short();
                this.sDesc = r.Pop_Str();
                this.bActive = r.Pop_Bool();
                this.cCouponValue = r.Pop_Decimal();
                this.iFlag = r.Pop_Int();
                this.dtStart = r.Pop_dt();
                this.dtEnd = r.Pop_dt();
                this.sCouponCode = r.Pop_Str();

               // Each setter runs on the iFlag just read. For example, with both Weekend and
               // MidWeek set, bWeekend=false clears Weekend and bMidWeek=false clears MidWeek, and
               // then bAllWeek=true sets both bits again. The final iFlag therefore matches what
               // was written.
               this.bMultiplyQty=r.Pop_Bool();
                this.bDiscountCoupon = r.Pop_Bool(); 
                this.bWeekend=r.Pop_Bool();
                this.bMidWeek=r.Pop_Bool();
                this.bLina= r.Pop_Bool();
                this.bExtra = r.Pop_Bool();
                this.bAllWeek = r.Pop_Bool();
                this.bLina_And_Extra = r.Pop_Bool();
            }

            catch
            {
                return false;
            }

            return true;
        }
    }
}
