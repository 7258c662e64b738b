/*
 * Defines calendar request and response shapes, and a booking cart model in which rooms, extras,
 * package lines and coupon details each flatten to a string and rebuild from it. Writing uses
 * CStringFactory pushes and reading uses matching CStringReader pops. CCart.ApplyCoupon walks
 * rooms, then each room's extras, then cart-level extras. For each item it asks
 * chkValidDiscountCoupon_Room or chkValidDiscountCoupon_Extra whether the coupon fits, and if so
 * stamps a fresh CCart_CouponInfo on it. Those checks share bIsWeekend's day bitmask and the
 * cart's check-in date and night count, and bCoupon and CouponDiscountValue read the stamped
 * coupon info back. The push order is the format itself, so any field added to a ToString must be
 * popped at the same position in the matching FromString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using RalteRia.Data.Request;
using RalteRia.Data.Response;

namespace RalteRia.Data.Types {

    /// <summary>
    /// Query for one month of calendar days for a hotel and room type; sToken starts as an empty
    /// string rather than null.
    /// </summary>
    public class wsCalendar_Request {

        // params
        public string sToken = "";
        public int iHotelId;
        public int iRoomTypeCode;
        public int iMonth;
        public int iYear;
        public bool bWithLastDayOfPrevMonth;

    }

    /// <summary>
    /// Adds a list of room type codes and a short branch id alongside the inherited single
    /// iRoomTypeCode.
    /// </summary>
    public class wsCalendar_Request_2 : wsCalendar_Request
    {
        public List<int>  aRoomTypeCodes;
        public short iItemBranchId;
    }
    /// <summary>
    /// Calendar reply pairing a result object with one wsCalendarDay per returned day.
    /// </summary>
    public class wsCalendar_Response {
        // result
        public wsBookResult Error;
        public wsCalendarDay[] aCalDays;
    }


    /// <summary>
    /// One calendar day: vacancy count, minimum stay, and the bCloseToCheckIn and bCloseToCheckOut
    /// flags for that date.
    /// </summary>
    public class wsCalendarDay {

        public wsDate dtDate;
        public int iVacancy;
        public int iMinStay;
        public bool bCloseToCheckIn;
        public bool bCloseToCheckOut;
    }

    /// <summary>
    /// Reply carrying a result object and an array of XML strings.
    /// </summary>
    public class wsGeneral_Response
    {
        // result
        public wsBookResult Error;
        public string[] aXMLs;
    }

    /// <summary>
    /// Cart state shared by concrete carts. sdtStart holds the check-in date as text, and iCurrency
    /// holds the eCurrency_t value as a plain int.
    /// </summary>
    public abstract class bxCart
    {
        public int iItemId;
        public string sdtStart;
        public int iNights;
        public int iCurrency;
        public int iLang;
        public bool bNonRefundable;
        public bxCart_Room[] aRooms;
        public bxCart_Extra[] aExtras;

        /// <summary>
        /// Implementations keep ToString and FromString in lockstep: FromString pops fields in
        /// exactly the order ToString pushed them.
        /// </summary>
        public abstract override string ToString();
        public abstract void FromString(string sValue);
    }

    public class CCart : bxCart
    {
        private wsDate _dtStart = new wsDate();
        private string _sEncryptionKey = "YOUR_ENCRYPTION_KEY";
        /// <summary>
        /// Casts the stored int both ways; an int with no matching eCurrency_t member still casts
        /// without error.
        /// </summary>
        public eCurrency_t eCurrency { get { return (eCurrency_t)iCurrency;} set{ iCurrency = (int)value;} }
        public int Lang { get { return iLang; } set { iLang = value; } }
        /// <summary>
        /// The setter keeps only the date as yyyy-MM-dd, so any time of day is dropped. The getter
        /// parses it back with Convert.ToDateTime, which returns DateTime.MinValue for a null
        /// sdtStart and throws FormatException on unparsable text.
        /// </summary>
        public DateTime dtStart { get { return Convert.ToDateTime(sdtStart); } set { sdtStart = value.ToString("yyyy-MM-dd"); } }

        /// <summary>
        /// True as soon as any room, room extra or cart-level extra has CouponInfo.bCoupon set.
        /// Null arrays are skipped, but each item's CouponInfo must be non-null, and elements must
        /// be the concrete CCart_Room or CCart_Extra types the foreach casts to.
        /// </summary>
        public bool bCoupon {
            get {
                if (aRooms != null)
                {
                    foreach (CCart_Room room in aRooms)
                    {
                        if (room.CouponInfo.bCoupon) { return true; }
                        if (room.aRoomExtras != null) {
                            foreach (CCart_Extra ex in room.aRoomExtras) { if (ex.CouponInfo.bCoupon) { return true; } }
                        }
                    }
                }
                if (aExtras != null) { foreach (CCart_Extra ex in aExtras) { if (ex.CouponInfo.bCoupon) { return true; } } }
                return false;
            }
        }

        /// <summary>
        /// Sums the discount over the whole cart. Rooms add CouponInfo.cCouponValue as stored,
        /// while extras add cCouponTotalDiscount, which turns percentages into amounts and may
        /// multiply by quantity. Example: a room with a fixed 10 plus an extra priced 50 with a 20
        /// percent coupon gives 10 + 10 = 20.
        /// </summary>
        public decimal CouponDiscountValue {
            get {
                decimal cDiscount = 0.0M;
                if (aRooms != null) {
                    foreach (CCart_Room room in aRooms)
                    {
                        cDiscount += room.CouponInfo.cCouponValue;
                        if(room.aRoomExtras !=null){
                            foreach (CCart_Extra ex in room.aRoomExtras) { cDiscount += ex.cCouponTotalDiscount; }
                        }
                    }
                }
                if (aExtras != null) { foreach (CCart_Extra ex in aExtras) { cDiscount += ex.cCouponTotalDiscount; } }
                return cDiscount;
            }
        }

        /// <summary>
        /// Stamps the coupon on eligible items in this order: rooms, each room's extras, then
        /// cart-level extras. With bMultiplyQty false, the first eligible item gets the coupon and
        /// the method returns true at once. Otherwise every eligible item is stamped, and the
        /// result is whether CouponDiscountValue ends above zero. Ineligible items keep whatever
        /// CouponInfo they already had.
        /// </summary>
        public bool ApplyCoupon(CCouponType Coupon, int iWeekendDays, List<int> lstCouponExtras, Dictionary<int, Tuple<DateTime, DateTime>> lstDatesRange)
        {
            if (aRooms != null)
            {
                foreach (CCart_Room Room in aRooms)
                {
                    if (chkValidDiscountCoupon_Room(Room, Coupon, iWeekendDays, lstDatesRange))
                    {
                        // Replaces the room's coupon info with a new instance instead of editing
                        // the old one, so no fields from an earlier coupon survive.
                        Room.CouponInfo = new CCart_CouponInfo();
                        Room.CouponInfo.bCoupon = true;
                        Room.CouponInfo.cCouponValue = Coupon.cCouponValue;
                        Room.CouponInfo.iCouponId = Coupon.iCouponId;
                        Room.CouponInfo.iCouponItemId = Coupon.iItemId;
                        Room.CouponInfo.bDiscountCoupon = true;
                        Room.CouponInfo.sCouponNo = Coupon.sCouponCode;
                        Room.CouponInfo.bMultiplyQty = Coupon.bMultiplyQty;
                        ((CCart_CouponInfo)Room.CouponInfo).eCouponType = Coupon.eCouponType;
                        if (!Coupon.bMultiplyQty)
                            return true;
                    }
                    // Room extras are checked even when the room itself did not qualify. They pass
                    // bRoomExtra true, so an untimed extra is dated by the stay.
                    if (Room.aRoomExtras != null)
                    {
                        foreach (CCart_Extra ex in Room.aRoomExtras)
                        {
                            bool bRoomExtra = true;
                            if (chkValidDiscountCoupon_Extra(ex, Coupon, iWeekendDays, lstCouponExtras, lstDatesRange, bRoomExtra))
                            {
                                ex.CouponInfo = new CCart_CouponInfo();
                                ex.CouponInfo.bCoupon = true;
                                ex.CouponInfo.cCouponValue = Coupon.cCouponValue;
                                ex.CouponInfo.iCouponId = Coupon.iCouponId;
                                ex.CouponInfo.iCouponItemId = Coupon.iItemId;
                                ex.CouponInfo.bDiscountCoupon = true;
                                ex.CouponInfo.sCouponNo = Coupon.sCouponCode;
                                ex.CouponInfo.bMultiplyQty = Coupon.bMultiplyQty;
                                ((CCart_CouponInfo)ex.CouponInfo).eCouponType = Coupon.eCouponType;
                                if (!Coupon.bMultiplyQty)
                                    return true;
                            }
                        }
                    }
                }
            }
            if (aExtras != null)
            {
                foreach (CCart_Extra ex in aExtras)
                {
                    // Cart-level extras pass bRoomExtra false, so an untimed one is range-checked
                    // against today's date instead of the stay.
                    bool bRoomExtra = false;
                    if (chkValidDiscountCoupon_Extra(ex, Coupon, iWeekendDays, lstCouponExtras, lstDatesRange, bRoomExtra))
                    {
                        ex.CouponInfo = new CCart_CouponInfo();
                        ex.CouponInfo.bCoupon = true;
                        ex.CouponInfo.cCouponValue = Coupon.cCouponValue;
                        ex.CouponInfo.iCouponId = Coupon.iCouponId;
                        ex.CouponInfo.iCouponItemId = Coupon.iItemId;
                        ex.CouponInfo.bDiscountCoupon = true;
                        ex.CouponInfo.sCouponNo = Coupon.sCouponCode;
                        ex.CouponInfo.bMultiplyQty = Coupon.bMultiplyQty;
                        ((CCart_CouponInfo)ex.CouponInfo).eCouponType = Coupon.eCouponType;
                        if (!Coupon.bMultiplyQty)
                            return true;
                    }
                }
            }
            // Reached only when the coupon multiplies or nothing matched; if no item holds any
            // coupon value, the sum is 0 and the result is false.
            return (CouponDiscountValue > 0.0M);
        }
        /// <summary>
        /// A room qualifies when all of these pass: the coupon is active, today lies within its
        /// start and end dates inclusive, and the coupon targets rooms (bLina or bLina_And_Extra).
        /// The stay must also pass the weekday filter and any date ranges, and the coupon type's
        /// value test must hold.
        /// </summary>
        protected bool chkValidDiscountCoupon_Room(CCart_Room Room, CCouponType Coupon, int iWeekendDays, Dictionary<int, Tuple<DateTime, DateTime>> lstDatesRange)
        {
            bool bValid = false;
            if (!Coupon.bActive)
                return false;
            if (DateTime.Today.Date < Coupon.dtStart.Date || DateTime.Today.Date > Coupon.dtEnd.Date)
                return false;
            bValid = Coupon.bLina || Coupon.bLina_And_Extra;
            if (bValid)
            {
                // Rebuilds check-in at midnight from its year, month and day. dtCheckOut is
                // check-in plus iNights minus 1, the last night slept, so 3 nights from a Monday
                // covers Monday to Wednesday.
                DateTime dtCheckIn = Convert.ToDateTime(dtStart.Year.ToString() + "-" + dtStart.Month.ToString() + "-" + dtStart.Day.ToString());
                DateTime dtCheckOut = dtCheckIn.AddDays(iNights - 1);
                // bAllWeek wins over the weekend and midweek flags. If none of the three is set,
                // the bLina result stands and every day passes.
                if (Coupon.bAllWeek)
                    bValid = true;
                else if (Coupon.bWeekend || Coupon.bMidWeek)
                {
                    bool bYes = false;
                    // Stops at the first matching night. bWeekend is tested before bMidWeek, so a
                    // coupon with both set acts as a weekend coupon. One weekend night is enough
                    // for a weekend coupon, and one non-weekend night for a midweek one.
                    for (DateTime TmpDay = dtCheckIn; !bYes && TmpDay <= dtCheckOut; TmpDay = TmpDay.AddDays(1))
                    {
                        if (Coupon.bWeekend)
                        {
                            bYes = bIsWeekend(TmpDay.DayOfWeek, iWeekendDays);
                        }
                        else if (Coupon.bMidWeek)
                        {
                            bYes = !bIsWeekend(TmpDay.DayOfWeek, iWeekendDays);
                        }
                    }
                    bValid = bYes;
                }
                // Any exception inside, such as a null lstDatesRange, is swallowed and leaves
                // bValid as it was before the range check.
                try
                {
                    if (bValid && lstDatesRange.Count > 0)
                    {
                        foreach (KeyValuePair<int, Tuple<DateTime, DateTime>> dates in lstDatesRange)
                        {
                            // The whole stay must fit inside a single range. Each failing range
                            // sets false, and the first fitting range sets true and stops.
                            // Example: ranges on days 1-10 and 5-20 with a stay on days 8-12 fail
                            // the first range and fit the second.
                            if (dtCheckIn.Date >= dates.Value.Item1.Date && dtCheckIn.Date <= dates.Value.Item2.Date && dtCheckOut.Date >= dates.Value.Item1.Date && dtCheckOut.Date <= dates.Value.Item2.Date)
                            {
                                bValid = true;
                                break;
                            }
                            else
                                bValid = false;
                        }
                    }
                }
                catch { }
            }
            if (bValid)
            {
                switch (Coupon.eCouponType)
                {
                    // Fixed-amount coupons need the room price strictly above the coupon value, so
                    // a value of 100 rejects a room priced at exactly 100.
                    case eCouponType_t.Offsetting:
                        bValid = Room.cPrice > Coupon.cCouponValue;
                        break;
                    case eCouponType_t.OffsettingPercentage:
                        // Percentage coupons on rooms pass only below 31, and any other coupon
                        // type fails.
                        bValid = Coupon.cCouponValue < 31M; //< 31M only for perparation of future percentage -20 etc
                        break;
                    default:
                        bValid = false;
                        break;
                }
            }
            return bValid;
        }
        /// <summary>
        /// Same active and date gates as the room check, but the coupon must target extras (bExtra
        /// or bLina_And_Extra). When lstCouponExtras has entries it must list this extra's
        /// iExtraId; a null or empty list admits every extra. Weekday filtering is delegated to
        /// bCheckWeekend_MidWeek.
        /// </summary>
        protected bool chkValidDiscountCoupon_Extra(CCart_Extra Extra, CCouponType Coupon, int iWeekendDays, List<int> lstCouponExtras, Dictionary<int, Tuple<DateTime, DateTime>> lstDatesRange, bool bRoomExtra)
        {
            bool bValid = false;
            if (!Coupon.bActive)
                return false;
            if (DateTime.Today.Date < Coupon.dtStart.Date || DateTime.Today.Date > Coupon.dtEnd.Date)
                return false;
            if (lstCouponExtras == null || lstCouponExtras.Count == 0 || lstCouponExtras.Contains(Extra.iExtraId))
            {
                bValid = Coupon.bExtra || Coupon.bLina_And_Extra;
                if (bValid)
                {
                    if (Coupon.bAllWeek)
                        bValid = true;
                    else if (Coupon.bWeekend || Coupon.bMidWeek)
                        bValid = bCheckWeekend_MidWeek(Extra, Coupon, iWeekendDays);
                }
                try
                {
                    if (bValid && lstDatesRange.Count > 0)
                    {
                        // These locals shadow the cart's dtStart property, which is why the stay
                        // date below is read through this.dtStart.
                        DateTime dtStart = DateTime.Today.Date;
                        DateTime dtEnd = DateTime.Today.Date;
                        // A timed extra passes when any one timing's start and end both fall
                        // within one range; the outer loop stops at the first timing that fits.
                        if (Extra.aTiming != null && Extra.aTiming.Length > 0)
                        {
                            for (int i = 0; i < Extra.aTiming.Length; i++)
                            {
                                dtStart = Extra.aTiming[i].dtStart;
                                dtEnd = Extra.aTiming[i].dtEnd;
                                foreach (KeyValuePair<int, Tuple<DateTime, DateTime>> dates in lstDatesRange)
                                {
                                    if (dtStart.Date >= dates.Value.Item1.Date && dtStart.Date <= dates.Value.Item2.Date && dtEnd.Date >= dates.Value.Item1.Date && dtEnd.Date <= dates.Value.Item2.Date)
                                    {
                                        bValid = true;
                                        break;
                                    }
                                    else
                                        bValid = false;
                                }
                                if (bValid)
                                    break;
                            }
                        }
                        else
                        {
                            // An untimed room extra uses the stay from check-in to the last night,
                            // the same window as the room check; an untimed cart-level extra uses
                            // today for both ends.
                            if (bRoomExtra)
                            {
                                dtStart = Convert.ToDateTime(this.dtStart.Year.ToString() + "-" + this.dtStart.Month.ToString() + "-" + this.dtStart.Day.ToString());
                                dtEnd = dtStart.AddDays(iNights - 1);
                            }
                            else
                            {
                                dtStart = DateTime.Today.Date;
                                dtEnd = DateTime.Today.Date;
                            }
                            foreach (KeyValuePair<int, Tuple<DateTime, DateTime>> dates in lstDatesRange)
                            {
                                if (dtStart.Date >= dates.Value.Item1.Date && dtStart.Date <= dates.Value.Item2.Date && dtEnd.Date >= dates.Value.Item1.Date && dtEnd.Date <= dates.Value.Item2.Date)
                                {
                                    bValid = true;
                                    break;
                                }
                                else
                                    bValid = false;
                            }
                        }
                    }
                }
                catch { }
                if (bValid)
                {
                    switch (Coupon.eCouponType)
                    {
                        case eCouponType_t.Offsetting:
                            // Fixed coupons compare against the unit price, not the line total
                            // cPrice.
                            bValid = Extra.cUnitPrice > Coupon.cCouponValue;
                            break;
                        case eCouponType_t.OffsettingPercentage:
                            // Extras accept any percentage up to and including 100, a wider bound
                            // than rooms get.
                            bValid = Coupon.cCouponValue <= 100M; //0-100
                            break;
                        default:
                            bValid = false;
                            break;
                    }
                }
            }
            return bValid;
        }
        /// <summary>
        /// Tests one bit of the iWeekendDays mask: Sunday (DayOfWeek 0) is value 2, and each later
        /// day doubles up to Saturday at 128, so bit value 1 is never tested. Example: a mask of
        /// 192 (64 + 128) marks Friday and Saturday, and Friday maps to 2^6 = 64, so it returns
        /// true.
        /// </summary>
        public bool bIsWeekend(DayOfWeek day, int iWeekendDays)
        {
            int dayIndex = Convert.ToInt32(day);
            var iDayBit = Convert.ToInt32(Math.Pow(2, dayIndex+1));
            return (iWeekendDays & iDayBit) > 0;
        }

        /// <summary>
        /// Returns true once any relevant date matches the coupon's weekend or midweek flag,
        /// checking bWeekend first. Package headers check each package line's activity start dates,
        /// falling back to the stay for a line with no activities. Other extras use their timings'
        /// start dates, and untimed ones use the stay.
        /// </summary>
        public bool bCheckWeekend_MidWeek(CCart_Extra EX, CCouponType Coupon, int iWeekendDays)
        {
            bool bYes = false;
            DateTime dtTmp;
            if (EX.bPackageHeader)
            {
                for (int i = 0; !bYes && EX.aPackageLines != null && i < EX.aPackageLines.Length; i++)
                {
                    for (int j = 0; !bYes && EX.aPackageLines[i].aPLActivities != null && j < EX.aPackageLines[i].aPLActivities.Length; j++)
                    {
                        dtTmp = EX.aPackageLines[i].aPLActivities[j].dtStart;
                        if (Coupon.bWeekend)
                            bYes = bIsWeekend(dtTmp.DayOfWeek, iWeekendDays);
                        else if (Coupon.bMidWeek)
                            bYes = !bIsWeekend(dtTmp.DayOfWeek, iWeekendDays);
                    }
                    if (EX.aPackageLines[i].aPLActivities == null)
                    {
                        // This stay window runs from check-in through check-in plus iNights
                        // inclusive, one day longer than the room check's window: 2 nights from
                        // Thursday tests Thursday, Friday and Saturday.
                        DateTime dtCheckIn = Convert.ToDateTime(dtStart.Year.ToString() + "-" + dtStart.Month.ToString() + "-" + dtStart.Day.ToString());
                        DateTime dtCheckOut = dtCheckIn.AddDays(iNights);
                        // With zero or negative nights only the check-in day is tested.
                        if (iNights > 0)
                        {
                            for(dtTmp = dtCheckIn; !bYes && dtTmp <= dtCheckOut; dtTmp = dtTmp.AddDays(1))
                            {
                                if (Coupon.bWeekend)
                                    bYes = bIsWeekend(dtTmp.DayOfWeek, iWeekendDays);
                                else if (Coupon.bMidWeek)
                                    bYes = !bIsWeekend(dtTmp.DayOfWeek, iWeekendDays);
                            }
                        }
                        else
                        {
                            if (Coupon.bWeekend)
                                bYes = bIsWeekend(dtCheckIn.DayOfWeek, iWeekendDays);
                            else if (Coupon.bMidWeek)
                                bYes = !bIsWeekend(dtCheckIn.DayOfWeek, iWeekendDays);
                        }
                    }
                }
            }
            else if (EX.aTiming != null && EX.aTiming.Length > 0)
            {
                // Only each timing's start date is tested; its end date plays no part in the
                // weekday filter.
                for (int i = 0; !bYes && i < EX.aTiming.Length; i++)
                {
                    dtTmp = EX.aTiming[i].dtStart;
                    if (Coupon.bWeekend)
                        bYes = bIsWeekend(dtTmp.DayOfWeek, iWeekendDays);
                    else if (Coupon.bMidWeek)
                        bYes = !bIsWeekend(dtTmp.DayOfWeek, iWeekendDays);
                }
            }
            else
            {
                // Same inclusive stay window as the package-line fallback above.
                DateTime dtCheckIn = Convert.ToDateTime(dtStart.Year.ToString() + "-" + dtStart.Month.ToString() + "-" + dtStart.Day.ToString());
                DateTime dtCheckOut = dtCheckIn.AddDays(iNights);
                if (iNights > 0)
                {
                    for (dtTmp = dtCheckIn; !bYes && dtTmp <= dtCheckOut; dtTmp = dtTmp.AddDays(1))
                    {
                        if (Coupon.bWeekend)
                            bYes = bIsWeekend(dtTmp.DayOfWeek, iWeekendDays);
                        else if (Coupon.bMidWeek)
                            bYes = !bIsWeekend(dtTmp.DayOfWeek, iWeekendDays);
                    }
                }
                else
                {
                    if (Coupon.bWeekend)
                        bYes = bIsWeekend(dtCheckIn.DayOfWeek, iWeekendDays);
                    else if (Coupon.bMidWeek)
                        bYes = !bIsWeekend(dtCheckIn.DayOfWeek, iWeekendDays);
                }
            }
            return bYes;
        }

        /// <summary>
        /// Writes the header fields, then a count followed by each room's own string, then a count
        /// followed by each extra's string; a null array is written as count 0. Each element is
        /// cast to CCart_Room or CCart_Extra, so other subclasses throw.
        /// </summary>
        public override string ToString()
        {
            CStringFactory f = new CStringFactory();

            f.Push(iItemId);
            // dtStart is read through the property, so sdtStart must parse when writing.
            f.Push(dtStart);
            f.Push(iNights);
            f.Push((int)eCurrency);
            f.Push(Lang);
            f.Push(bNonRefundable);
            int i = aRooms == null ? 0 : aRooms.Length;
            f.Push(i);
            for (int j = 0; j < i; j++)
            {
                CCart_Room Room = (CCart_Room)aRooms[j];
                f.Push(Room.ToString());
            }
            i = aExtras == null ? 0 : aExtras.Length;
            f.Push(i);
            for (int j = 0; j < i; j++)
            {
                CCart_Extra Ex = (CCart_Extra)aExtras[j];
                f.Push(Ex.ToString());
            }
            return f.GetString();
        }
        /// <summary>
        /// Pops in exactly ToString's order. Both arrays are always created, so a null array on the
        /// writing side comes back as an empty array rather than null.
        /// </summary>
        public override void FromString(string sValue)
        {

            CStringReader f = new CStringReader(sValue);

            iItemId = f.Pop_Int();
            dtStart = f.Pop_dt();
            iNights = f.Pop_Int();
            eCurrency = (eCurrency_t)f.Pop_Int();
            Lang = f.Pop_Int();
            bNonRefundable = f.Pop_Bool();

            int i = f.Pop_Int();
            // A zero count yields an empty CCart_Room[]; a negative count makes
            // Array.CreateInstance throw.
            Array Rooms = Array.CreateInstance(typeof(CCart_Room), i);
            for (int j = 0; j < i; j++)
            {
                CCart_Room Room = new CCart_Room();
                Room.FromString(f.Pop_Str());
                Rooms.SetValue(Room, j);
            }
            aRooms = (CCart_Room[])Rooms;

            i = f.Pop_Int();

            Array aExs = Array.CreateInstance(typeof(CCart_Extra), i);
            for (int j = 0; j < i; j++)
            {
                CCart_Extra Ex = new CCart_Extra();
                Ex.FromString(f.Pop_Str());
                aExs.SetValue(Ex, j);
            }
            aExtras = (CCart_Extra[])aExs;

        }
    }

    public abstract class bxCart_Room
    {
        public int iSubItemId;
        public int iAdults;
        public int iChilds;
        public int iInfants;
        public int iExtrasCount;
        public decimal cFullPrice;
        public decimal cDiscount;
        public decimal cPrice;
        public bxCart_Extra[] aRoomExtras;
        public bxCart_CouponInfo CouponInfo;
        public int iSaleId;
        public int iBoardBase;

        public abstract override string ToString();
        public abstract void FromString(string sValue);
    }

    /// <summary>
    /// Starts with an empty coupon info so coupon checks and ToString can dereference CouponInfo
    /// without null tests.
    /// </summary>
    public class CCart_Room : bxCart_Room
    {
        public CCart_Room()
        {
            CouponInfo = new CCart_CouponInfo();
        }
        public eBoardBase_t eBoardBase { get { return (eBoardBase_t)iBoardBase; } set { iBoardBase = (int)value; } }
        /// <summary>
        /// Field order must match FromString below; nested extras and coupon info are written as
        /// their own strings after the extras count.
        /// </summary>
        public override string ToString()
        {
            CStringFactory f = new CStringFactory();

            f.Push(iSubItemId);

            f.Push(iAdults);
            f.Push(iChilds);
            f.Push(iInfants);

            f.Push(cFullPrice);
            f.Push(cDiscount);
            f.Push(cPrice);
            eBoardBase_t eBase = eBoardBase_t.NotSet; try { eBase = this.eBoardBase; } catch { };
            f.Push((int)eBase);

            // Writing also refreshes iExtrasCount from the actual array length.
            iExtrasCount = aRoomExtras == null ? 0 : aRoomExtras.Length;
            f.Push(iExtrasCount);
            if (iExtrasCount > 0)
            {
                for (int i = 0; i < aRoomExtras.Length; i++)
                {
                    f.Push(aRoomExtras[i].ToString());
                }
            }
            f.Push(CouponInfo.ToString());
            f.Push(iSaleId);
            return f.GetString();
        }
        /// <summary>
        /// When the extras count is 0, aRoomExtras is left untouched rather than reset, so a fresh
        /// instance keeps it null.
        /// </summary>
        public override void FromString(string sValue)
        {
            CStringReader f = new CStringReader(sValue);

            iSubItemId = f.Pop_Int();

            iAdults = f.Pop_Int();
            iChilds = f.Pop_Int();
            iInfants = f.Pop_Int();

            cFullPrice = f.Pop_Decimal();
            cDiscount = f.Pop_Decimal();
            cPrice = f.Pop_Decimal();
            eBoardBase = (eBoardBase_t)f.Pop_Int();

            int iCount = f.Pop_Int();
            if (iCount > 0)
            {
                Array extras = Array.CreateInstance(typeof(CCart_Extra), iCount);
                for (int i = 0; i < iCount; i++)
                {
                    CCart_Extra extra = new CCart_Extra();
                    extra.FromString(f.Pop_Str());
                    extras.SetValue(extra, i);
                }
                aRoomExtras = (CCart_Extra[])extras;
            }
            CouponInfo = new CCart_CouponInfo();
            CouponInfo.FromString(f.Pop_Str());
            iSaleId = f.Pop_Int();
        }
    }

    /// <summary>
    /// Extra line in a cart: adult and child quantities and unit prices, package lines when
    /// bPackageHeader is set, optional activity timings, and its own coupon info.
    /// </summary>
    public abstract class bxCart_Extra

    {
        public int iExtraId;
        public string sName = "";
        public int iPackageId;
        public int iQty;
        public int iQty_Child;
        public decimal cUnitPrice;
        public decimal cUnitPrice_Child;
        public decimal cDiscount;
        public decimal cPrice;
        public bool bPackageHeader;
        public bxCart_PackageLine[] aPackageLines;
        public bool bTiming;
        public bool bDateTiming;
        public bool bDynamicInventory;
        public bool bIsMeal;
        public bxCart_Extra_Activities[] aTiming;
        public bxCart_CouponInfo CouponInfo;
        public string sSelectedTiming; // Curent room date (Can be any date in the checkIn, checkOut range)
        public string sdtStart;
        /// <summary>
        /// The setter keeps minute precision as yyyy-MM-dd HH:mm, so seconds are dropped.
        /// </summary>
        public DateTime dtStart { get { return Convert.ToDateTime(sdtStart); } set { sdtStart = value.ToString("yyyy-MM-dd HH:mm"); } }
        public int iPriceCategoryId;
        public int iParentDeptId;

        public abstract override string ToString();
        public abstract void FromString(string sValue);
    }

    public class CCart_Extra : bxCart_Extra
    {
        public CCart_Extra() { CouponInfo = new CCart_CouponInfo(); }
        /// <summary>
        /// Delegates to the coupon info with the line price cPrice and the adult quantity iQty;
        /// iQty_Child is not counted.
        /// </summary>
        public decimal cCouponTotalDiscount
        {
            get
            {
                return ((CCart_CouponInfo)CouponInfo).cCouponTotalDiscount(this.cPrice, this.iQty);
            }
        }
        /// <summary>
        /// Adult plus child quantity; coupon math does not use this total.
        /// </summary>
        public int iTotalQty { get { return iQty + iQty_Child; } }
        /// <summary>
        /// Push order here is the format FromString pops. bTiming sits early, while bDateTiming,
        /// bDynamicInventory and bIsMeal come after the coupon info.
        /// </summary>
        public override string ToString()
        {
            CStringFactory f = new CStringFactory();

            f.Push(iExtraId);
            f.Push(iPackageId);
            f.Push(iQty);
            f.Push(iQty_Child);
            f.Push(bTiming);
            f.Push(cUnitPrice);
            f.Push(cUnitPrice_Child);
            f.Push(cDiscount);
            f.Push(cPrice);
            f.Push(bPackageHeader);
            // A package header must have aPackageLines set, since its length is read; a non-header
            // writes 0 and no lines.
            f.Push(bPackageHeader ? aPackageLines.Length : 0);
            if (bPackageHeader)
            {
                for (int i = 0; i < aPackageLines.Length; i++)
                    f.Push(((CCart_PackageLine)aPackageLines.GetValue(i)).ToString());
            }
            f.Push(aTiming != null ? aTiming.Length : 0);
            for (int i = 0; aTiming != null && i < aTiming.Length; i++)
                f.Push(((CCart_Extra_Activities)aTiming.GetValue(i)).ToString());
            f.Push(CouponInfo.ToString());
            f.Push(bDateTiming);
            f.Push(bDynamicInventory);
            f.Push(bIsMeal);
            f.Push(sName);
            f.Push(sSelectedTiming);
            f.Push(iPriceCategoryId);
            f.Push(iParentDeptId);
            // dtStart is read through the property, so sdtStart must parse when writing.
            f.Push(dtStart);
            return f.ToString();
        }
        public override void FromString(string sValue)
        {
            CStringReader f = new CStringReader(sValue);

            iExtraId = f.Pop_Int();
            iPackageId = f.Pop_Int();
            iQty = f.Pop_Int();
            iQty_Child = f.Pop_Int();
            bTiming = f.Pop_Bool();
            cUnitPrice = f.Pop_Decimal();
            cUnitPrice_Child = f.Pop_Decimal();
            cDiscount = f.Pop_Decimal();
            cPrice = f.Pop_Decimal();
            bPackageHeader = f.Pop_Bool();

            // The package-line count is always consumed, even for a non-header, so later pops stay
            // aligned.
            int i = f.Pop_Int();
            if (bPackageHeader)
            {
                Array Pls = Array.CreateInstance(typeof(CCart_PackageLine), i);
                for (int j = 0; j < i; j++)
                {
                    CCart_PackageLine Pl = new CCart_PackageLine();
                    Pl.FromString(f.Pop_Str());
                    Pls.SetValue(Pl, j);
                }
                aPackageLines = (CCart_PackageLine[])Pls;
            }

            int iTm = f.Pop_Int();
            if (iTm > 0)
            {
                Array Tm = Array.CreateInstance(typeof(CCart_Extra_Activities), iTm);
                for (int j = 0; j < iTm; j++)
                {
                    CCart_Extra_Activities Ex = new CCart_Extra_Activities();
                    Ex.FromString(f.Pop_Str());
                    Tm.SetValue(Ex, j);
                }
                aTiming = (CCart_Extra_Activities[])Tm;
            }
            CouponInfo = new CCart_CouponInfo();
            CouponInfo.FromString(f.Pop_Str());
            bDateTiming = f.Pop_Bool();
            bDynamicInventory = f.Pop_Bool();
            bIsMeal = f.Pop_Bool();
            sName = f.Pop_Str();
            sSelectedTiming = f.Pop_Str();
            // Read at the int width they are written with.
            iPriceCategoryId = f.Pop_Int();
            iParentDeptId = f.Pop_Int();
            dtStart = f.Pop_dt();
        }
    }
    /// <summary>
    /// Coupon stamped on a room or extra; iCouponItemId is a short, and iCouponType holds the
    /// eCouponType_t value as an int.
    /// </summary>
    public abstract class bxCart_CouponInfo
    {
        public bool bCoupon;
        public bool bMultiplyQty;
        public int iCouponId;
        public short iCouponItemId;
        public decimal cCouponValue;
        public bool bDiscountCoupon;
        public string sCouponNo;
        public bool bExternalCoupon;
        public Int32 iCouponType;
        public abstract override string ToString();
        public abstract void FromString(string sValue);

    }
    public class CCart_CouponInfo : bxCart_CouponInfo
    {
        /// <summary>
        /// Type None makes bPercentage false, so a fresh instance computes a fixed discount of its
        /// zero cCouponValue.
        /// </summary>
        public CCart_CouponInfo() { eCouponType = eCouponType_t.None; }
        public eCouponType_t eCouponType { get { return (eCouponType_t)iCouponType; } set { iCouponType = (int)value; } }
        public bool bPercentage { get { return eCouponType == eCouponType_t.OffsettingPercentage; } }
        /// <summary>
        /// A percentage coupon yields cPrice * value / 100 and applies once regardless of
        /// bMultiplyQty. A fixed coupon yields its value, multiplied by iQty only when bMultiplyQty
        /// is set. Example: price 200 at 15 percent gives 30, and a fixed 15 with bMultiplyQty and
        /// quantity 3 gives 45.
        /// </summary>
        public decimal cCouponTotalDiscount(decimal cPrice, int iQty)
        {
            decimal cDiscount = bPercentage ? (cPrice * cCouponValue / 100.0M) : cCouponValue;
            if (!bMultiplyQty || bPercentage)
            {
                return cDiscount; //only once
            }
            return cDiscount * (decimal)iQty;
        }
        /// <summary>
        /// Writes nine fields with the type as an int last; FromString reads them back in the same
        /// order.
        /// </summary>
        public override string ToString()
        {
            CStringFactory f = new CStringFactory();
            f.Push(this.bCoupon);
            f.Push(this.bMultiplyQty);
            f.Push(this.iCouponId);
            f.Push(this.iCouponItemId);
            f.Push(this.cCouponValue);
            f.Push(this.bDiscountCoupon);
            f.Push(this.sCouponNo);
            f.Push(this.bExternalCoupon);
            f.Push((int)eCouponType);
            return f.GetString();
        }
        public override void FromString(string sValue)
        {
            CStringReader f = new CStringReader(sValue);
            this.bCoupon = f.Pop_Bool();
            this.bMultiplyQty = f.Pop_Bool();
            this.iCouponId = f.Pop_Int();
            // Read as a short to match the short field ToString pushes.
            this.iCouponItemId = f.Pop_Short();
            this.cCouponValue = f.Pop_Decimal();
            this.bDiscountCoupon = f.Pop_Bool();
            this.sCouponNo = f.Pop_Str();
            this.bExternalCoupon = f.Pop_Bool();
            this.eCouponType = (eCouponType_t)f.Pop_Int();
        }
    }
    public abstract class bxCart_PackageLine
    {
        public int iExtraId;
        public int iPackageId;
        public int iQty;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public decimal cPrice;
        public int iExtraType;
        public bxCart_Extra_Activities[] aPLActivities;

        public abstract override string ToString();
        public abstract void FromString(string sValue);
    }

    /// <summary>
    /// Serializes scalar fields, then an activity count followed by each activity's string. On
    /// read, a zero count leaves aPLActivities unchanged.
    /// </summary>
    public class CCart_PackageLine : bxCart_PackageLine
    {
        public override string ToString()
        {
            CStringFactory f = new CStringFactory();

            f.Push(iExtraId);
            f.Push(iExtraType);
            f.Push(iPackageId);
            f.Push(iQty);
            f.Push(cUnitPrice);
            f.Push(cDiscount);
            f.Push(cPrice);
            f.Push(aPLActivities != null ? aPLActivities.Length : 0);
            for (int i = 0; aPLActivities != null && i < aPLActivities.Length; i++)
                f.Push(((CCart_Extra_Activities)aPLActivities.GetValue(i)).ToString());
            return f.GetString();
        }
        public override void FromString(string sValue)
        {
            CStringReader f = new CStringReader(sValue);

            iExtraId = f.Pop_Int();
            iExtraType = f.Pop_Int();
            iPackageId = f.Pop_Int();
            iQty = f.Pop_Int();
            cUnitPrice = f.Pop_Decimal();
            cDiscount = f.Pop_Decimal();
            cPrice = f.Pop_Decimal();

            int iTm = f.Pop_Int();
            if (iTm > 0)
            {
                Array Tm = Array.CreateInstance(typeof(CCart_Extra_Activities), iTm);
                for (int j = 0; j < iTm; j++)
                {
                    CCart_Extra_Activities Ex = new CCart_Extra_Activities();
                    Ex.FromString(f.Pop_Str());
                    Tm.SetValue(Ex, j);
                }
                aPLActivities = (CCart_Extra_Activities[])Tm;
            }
        }

    }

    /// <summary>
    /// Activity slot for a timed extra or package line. Start and end are kept as yyyy-MM-dd HH:mm
    /// text and parsed again on every read of dtStart or dtEnd.
    /// </summary>
    public abstract class bxCart_Extra_Activities
    {
        public int iExtraId;
        public int iQty;
        public int iActivityId;
        public string sdtStart;
        public string sdtEnd;
        public DateTime dtStart { get { return Convert.ToDateTime(sdtStart); } set { sdtStart = value.ToString("yyyy-MM-dd HH:mm"); } }
        public DateTime dtEnd { get { return Convert.ToDateTime(sdtEnd); } set { sdtEnd = value.ToString("yyyy-MM-dd HH:mm"); } }
        public int iPriceCategoryId;
        public int iMealSeatIndex;
        public List<int> TherapistGenders;
        public List<long> TreatList;

        public abstract override string ToString();
        public abstract void FromString(string sValue);
    }
}
