/*
 * Holds one booked room-type line of a reservation: guest counts, price and payment fields,
 * coupons, adds, rooms, per-night prices and a meal plan. Its date properties keep dtStart, dtEnd
 * and iNights in step, with dtEnd as the last night rather than the departure day. dtCheckIn and
 * dtCheckOut add the stored or default arrival and departure times. iVacancy turns the per-day
 * occupancy in aAllRoomsOcc and the overbooking settings into a count of free rooms, and Duplicate
 * copies the core booking fields into a new instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EldeTro
{
    public class CSubItem
    {
        public short iItemId;
        public int iSubItemId;
        public int iSIPriceMirror;
        public bool bDorm;
        public bool bMngByBed; // for bed WEB only
        public string sName;
        public string sAltName;
        public short iRooms;
        public short iMaxPersons;
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public decimal cPrice;
        public decimal cMidaliaCommission;
        public bool bCoupon;
        public ArrayList lstCoupons;//CCoupon
        public bool bPaid;
        public decimal cPaid;

        public int iLineId;
        public short iChangeLevel;
        public int iChangeType;
        public short iLineStatus;
        public short iResLineId;
        public short iRoomId;
        public int iClientId;
        public eNoVat_t eNoVat;
        public string sRemark;
        public string sOperationRemark;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public List<CAdd> lstAdds;
        public ArrayList lstRoomNames;
        public ArrayList lstCleanings;
        public ArrayList lstBills;
        public List<CResMonthlyPaymentLine> lstMonthlyPayments;
        public RalteRia.Data.Types.eCouponType_t eCouponType
        {
            get
            {
                // A coupon with a positive discount counts as Offsetting; otherwise it counts as
                // Paying.
                if (bCoupon)
                {
                    if (cDiscount > 0)
                    {
                        return RalteRia.Data.Types.eCouponType_t.Offsetting;
                    }
                    return RalteRia.Data.Types.eCouponType_t.Paying;
                }
                return RalteRia.Data.Types.eCouponType_t.None;
            }
        }

        private DateTime _dtStart;
        private DateTime _dtEnd;
        private short _iNights;
        //---------------------if is a  selected item-----------
        public short iRoomStatus;
        public List<int> lstClientIds = new List<int>();
        private string _sCheckInTime = "";
        private string _sCheckOutTime = "";

        //read only variables don't Save in DB
        public bool bAllowOverBooking;
        public eOverBooking_t eOverBooking;
        /// <summary>
        /// Each element must be a CDayHourOcc, because iVacancy casts it; when null, no occupancy
        /// is counted.
        /// </summary>
        public Array aAllRoomsOcc;
        public short iPackageId;
        /// <summary>
        /// Any nonzero package id, negative ones included, marks a package line.
        /// </summary>
        public bool bIsPackageLine { get { return iPackageId != 0; } }

        //------member_Config---
        public bool bBlock;
        public bool bStaff;
        public eBoardBase_t eBoardBase;
        public CResNightPriceList ResNightPriceList;
        public CMealsPlan MealsPlan;
        public Dictionary<short, CRoom> dicRooms;

        public bool bSmoking;

        /// <summary>
        /// Lists start empty, while dicRooms, ResNightPriceList, MealsPlan and aAllRoomsOcc stay
        /// null. _iNights starts at 0, so the first dtStart assignment applies the 2-night default.
        /// </summary>
        public CSubItem()
        {
            iSIPriceMirror = 0;
            this.cPrice = new decimal();
            this.cMidaliaCommission = new decimal();
            this.bCoupon = false;
            this.bPaid = false;
            this.iLineId = 0;
            this.iChangeLevel = 0;
            this.iLineStatus = 1;
            this.iResLineId = 0;
            this.iClientId = 0;
            this.sRemark = "";
            this.sOperationRemark = "";
            this.cUnitPrice = new decimal();
            this.cDiscount = new decimal();
            this.lstAdds = new List<CAdd>();
            this.lstRoomNames = new ArrayList();
            this.lstCleanings = new ArrayList();
            this.lstBills = new ArrayList();
            this.lstMonthlyPayments = new List<CResMonthlyPaymentLine>();
            this.lstCoupons = new ArrayList();
            this.bAllowOverBooking = false;
        }
        public DateTime dtStart
        {
            set
            {
                _dtStart = value;
                // With no night count set yet, the stay defaults to 2 nights: a start on day 10
                // gives an end on day 11.
                if (this._iNights == 0)
                {
                    _iNights = 2;//default
                }
                // dtEnd is the last night, calculated as start plus nights minus 1.
                this._dtEnd = _dtStart.AddDays(_iNights - 1);
            }
            get { return _dtStart; }
        }
        public short iNights
        {
            set
            {
                this._iNights = value;
                // The end is recomputed from the current start, so set dtStart before iNights. 0
                // nights puts the end one day before the start, which bDayUse reports.
                this._dtEnd = _dtStart.AddDays(_iNights - 1);
            }
            get { return _iNights; }
        }
        public DateTime dtEnd
        {
            set
            {

                this._dtEnd = value;
                TimeSpan ts = _dtEnd - _dtStart;
                // Nights are the whole days from start to end plus 1: start day 10 and end day 12
                // give 3, and an end one day before the start gives 0.
                this._iNights = Convert.ToInt16(ts.Days + 1);

            }
            get { return _dtEnd; }
        }
        public string sCheckInTime
        {
            set
            {
                DateTime dtCheckIn;
                try
                {
                    // Prefixing a fixed date lets Convert.ToDateTime parse a bare time; text it
                    // cannot parse falls back to midnight.
                    dtCheckIn = Convert.ToDateTime("2001-01-01 " + value);
                }
                catch
                {
                    dtCheckIn = Convert.ToDateTime("2001-01-01");
                }
                // value must not be null. Empty text clears the time; any other text is stored
                // reformatted as the culture's short time string.
                if (value.Length == 0)
                {
                    _sCheckInTime = "";
                }
                else
                {
                    this._sCheckInTime = dtCheckIn.ToShortTimeString();
                }
            }
            get { return _sCheckInTime; }
        }
        public string sCheckOutTime
        {
            set
            {
                DateTime dtCheckOut;
                try
                {
                    // Parsed by the same rules as sCheckInTime.
                    dtCheckOut = Convert.ToDateTime("2001-01-01 " + value);
                }
                catch
                {
                    dtCheckOut = Convert.ToDateTime("2001-01-01");
                }
                if (value.Length == 0)
                {
                    _sCheckOutTime = "";
                }
                else
                {
                    this._sCheckOutTime = dtCheckOut.ToShortTimeString();
                }
            }
            get { return _sCheckOutTime; }
        }
        public DateTime dtCheckIn
        {
            set
            {
                // Writes the backing fields directly, so the value's date becomes the start
                // without dtEnd or iNights being recomputed.
                this._dtStart = Convert.ToDateTime(value.ToShortDateString());
                this._sCheckInTime = value.ToShortTimeString();
            }
            // With no stored time, arrival defaults to 15:00.
            get { return Convert.ToDateTime(_dtStart.ToShortDateString() + " " + (_sCheckInTime.Length == 0 ? "15:00" : _sCheckInTime)); }
        }
        public DateTime dtCheckOut
        {
            set
            {
                // Departure is the day after the last night, so the stored end is one day earlier;
                // iNights is not recomputed.
                this._dtEnd = Convert.ToDateTime(value.AddDays(-1).ToShortDateString());
                this._sCheckOutTime = value.ToShortTimeString();
            }
            // A start on day 10 with 3 nights has dtEnd on day 12 and checks out on day 13, at
            // 11:00 unless a time is stored.
            get { return Convert.ToDateTime(_dtEnd.AddDays(1).ToShortDateString() + " " + (_sCheckOutTime.Length == 0 ? "11:00" : _sCheckOutTime)); }
        }
        public bool bDayUse
        {
            // True when the end lies before the start, as it does with 0 nights.
            get { return dtStart > dtEnd; }
        }

        public short iVacancy
        {
            get
            {
                // Closed overbooking always reports no vacancy. Open overbooking reports every
                // room free, but only when bAllowOverBooking is also set.
                if (this.eOverBooking == eOverBooking_t.Close)
                {
                    return 0;
                }
                else if (this.eOverBooking == eOverBooking_t.Open && bAllowOverBooking)
                {
                    return iRooms;
                }
                short iMaxInDate = 0;
                // A null array skips the loop, so the result is iRooms.
                for (int i = 0; aAllRoomsOcc != null && i < aAllRoomsOcc.Length; i++)
                {
                    CDayHourOcc dayOcc = (CDayHourOcc)aAllRoomsOcc.GetValue(i);
                    // A day's occupancy is its full-day count plus its peak hourly count. Any day
                    // reaching iRooms makes the result 0; otherwise the busiest day decides, so 5
                    // rooms with days at 2, 4 and 3 give 5 - 4 = 1.
                    short iHourOcc = Convert.ToInt16(dayOcc.iFullDayCount + dayOcc.iMaxOnHours);
                    if (iHourOcc >= iRooms)
                    {
                        return 0;
                    }
                    else
                    {
                        if (iMaxInDate < iHourOcc)
                        {
                            iMaxInDate = iHourOcc;
                        }
                    }
                }
                return Convert.ToInt16(iRooms - iMaxInDate);
            }
        }
        public bool bVacancy => iVacancy > 0;

        public List<CRoom> lstRooms
        {
            get
            {
                // dicRooms must be set first; each call returns a new list of the dictionary's
                // current values.
                return dicRooms.Values.ToList();
            }
        }


        public CSubItem Duplicate()
        {
            // The initializer order matters here: dtStart on the new instance applies the 2-night
            // default, then dtEnd recomputes iNights from the copied dates. The times pass through
            // their setters and are parsed again. Collections come new and empty from the
            // constructor, so adds, coupons, rooms and the other lists are not copied.
            CSubItem oSubItem = new CSubItem()
            {
                iSubItemId = this.iSubItemId,
                iSIPriceMirror = this.iSIPriceMirror,
                dtStart = this.dtStart,
                dtEnd = this.dtEnd,
                iChangeType = this.iChangeType,
                iResLineId = this.iResLineId,
                iAdults = this.iAdults,
                iChilds = this.iChilds,
                iInfants = this.iInfants,
                cDiscount = this.cDiscount,
                cUnitPrice = this.cUnitPrice,
                cPrice = this.cPrice,
                iChangeLevel = this.iChangeLevel,
                sCheckInTime = this._sCheckInTime,
                sCheckOutTime = this._sCheckOutTime

            };

            return oSubItem;
        }
        public string sSeats = "";
    }
}
