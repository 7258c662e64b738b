/*
 * Computes how many diners occupy each timed seating of a meal (breakfast, lunch or dinner) for an
 * item, either per day or as the busiest case over a date range. It also stores the per-meal
 * seating settings as JSON under a "Seat_" plus extra-type parameter through BCDBInterface;
 * GetSeatSettings reads them and Upsert writes them. GetSeatsVacancy_ByDate builds empty seatings
 * from the settings, then adds guests from meal-timing rows and from reservations whose board
 * basis includes the meal. Finally it spreads guests with no valid seat over seatings with spare
 * room. GetSeatsVacancy reduces those per-day lists to the highest occupancy of each seating.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalteRia.Data.Entity;
using RalteRia.Data.Types;
using EldeTro;
using eBoardBase_t = EldeTro.eBoardBase_t;

namespace GalvaRix.Reaturante_Seats
{
    /// <summary>
    /// Holds only the database interface passed in; settings and occupancy are read from it again
    /// on every call.
    /// </summary>
    public class CResturante_Seats
    {
        BCDBInterface _DBInterface;

        public CResturante_Seats(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Returns one list in which each seating's iOcc is the highest value it has on any day in
        /// the range. The first day's list is reused and raised in place. Seatings are matched by
        /// position, which works because every day is built from the same setting. Example: seating
        /// 1 with 4 guests on day one and 6 on day two shows 6. If there are no per-day results, as
        /// when seatings are not configured, the result is an empty list.
        /// </summary>
        public List<CResturante_Seat> GetSeatsVacancy(short iItemId, eExtraType_t eExtraType, DateTime dtStart, DateTime dtEnd, int iIgnoreAddsLineId, int iIgnoreOrderId, int iIgnoreiReservationsLineId)
        {
            List<CResturante_Seat> res = null;

            Dictionary<DateTime, List<CResturante_Seat>> ResultByDate =  GetSeatsVacancy_ByDate(iItemId, eExtraType, dtStart, dtEnd, iIgnoreAddsLineId, iIgnoreOrderId, iIgnoreiReservationsLineId);
            foreach (List<CResturante_Seat> dayResult in ResultByDate.Values)
            {
                if (res == null)
                {
                    res = dayResult;
                }
                else
                {
                    for (int iSeat = 0; iSeat < dayResult.Count; iSeat++)
                    {
                        if (res[iSeat].iOcc < dayResult[iSeat].iOcc)
                        {
                            res[iSeat].iOcc = dayResult[iSeat].iOcc;
                        }
                    }
                }
            }
            if (res != null)
            {
                return res;
            }
            else
            {
                return new List<CResturante_Seat>();
            }
            

        }

        /// <summary>
        /// Returns a list of seatings for each day from a_dtStart to a_dtEnd inclusive. The
        /// dictionary stays empty unless the settings have more than one seating and a positive
        /// duration.
        /// </summary>
        public Dictionary<DateTime, List<CResturante_Seat>> GetSeatsVacancy_ByDate(short iItemId, eExtraType_t eExtraType, DateTime a_dtStart, DateTime a_dtEnd, int iIgnoreAddsLineId, int iIgnoreOrderId, int iIgnoreiReservationsLineId)
        {
            Dictionary<DateTime, List<CResturante_Seat>> Res = new Dictionary<DateTime, List<CResturante_Seat>>();
            CResturante_Seat_Settings Setting =  GetSeatSettings(iItemId, eExtraType);
            if (Setting.iSeats > 1 && Setting.iDuration > 0)
            {
                for (DateTime dtDate = a_dtStart; dtDate <= a_dtEnd; dtDate = dtDate.AddDays(1))
                {
                    Res.Add(dtDate, new List<CResturante_Seat>());

                    for (int iSeat = 0; iSeat < Setting.iSeats; iSeat++)
                    {
                        CResturante_Seat Resturante_Seat = new CResturante_Seat();
                        Resturante_Seat.iIndex = iSeat + 1;
                        // The fixed date only serves to parse the time of day; seating n starts
                        // n-1 durations after the start time. Example: start 07:00 with duration
                        // 30 and three seatings gives 07:00, 07:30 and 08:00.
                        Resturante_Seat.sStartTime =  Convert.ToDateTime("2001-01-01 " + Setting.sStartTime).AddMinutes(iSeat * Setting.iDuration).ToString("HH:mm");
                        Resturante_Seat.iMaxQty = Setting.iMaxQty;
                        Resturante_Seat.iOcc = 0;
                        Res[dtDate].Add(Resturante_Seat);
                    }
                }




                // Breakfast rows are read from one day earlier, because a breakfast booked with a
                // reservation night is counted on the following morning by the shift below.
                DataSet dsOccRooms = _DBInterface.dsAddsMealsTiming_PlusExtraType(iItemId, a_dtStart.AddDays(eExtraType == eExtraType_t.Breakfast ? -1 : 0), a_dtEnd);
                // Guests with seat 0, or a seat number past the last seating, go into this per-day
                // pool instead of a seating; the pool is spread over the seatings at the end.
                Dictionary<DateTime, int> GeneralOcc = new Dictionary<DateTime, int>();
                for (DateTime dtDate = a_dtStart; dtDate <= a_dtEnd; dtDate = dtDate.AddDays(1))
                {
                    GeneralOcc.Add(dtDate, 0);
                }

                foreach (DataRow rowOccRooms in dsOccRooms.Tables[0].Rows)
                {
                    // Only rows of the requested meal type count. Rows whose date, after any
                    // shift, falls outside the range are dropped by the ContainsKey test, and the
                    // row matching iIgnoreAddsLineId is skipped.
                    if (Convert.ToInt32(rowOccRooms["iExtraType"]) == (int)eExtraType)
                    {
                        DateTime dtDate = Convert.ToDateTime(rowOccRooms["dtDate"]);
                        int iAddsLineId = Convert.ToInt32(rowOccRooms["iAddsLineId"]);
                        if (Convert.ToInt32(rowOccRooms["iReservationsLineId"]) > 0 && eExtraType == eExtraType_t.Breakfast)
                        {
                            dtDate = dtDate.AddDays(1);
                        }
                        int iAdults = Convert.ToInt32(rowOccRooms["iAdults"]);
                        int iChilds = Convert.ToInt32(rowOccRooms["iChilds"]);
                        int iSeat = Convert.ToInt32(rowOccRooms["iSeat"]);


                        if (Res.ContainsKey(dtDate))
                        {
                            if(iIgnoreAddsLineId != iAddsLineId)
                            {
                                // iSeat is 1-based, so seat 2 adds to index 1; seat 0 or a seat
                                // past the last seating goes to the general pool.
                                if (iSeat > 0)
                                {
                                    if (iSeat - 1 < Res[dtDate].Count)
                                    {
                                        Res[dtDate][iSeat - 1].iOcc += iAdults + iChilds;
                                    }
                                    else
                                    {
                                        GeneralOcc[dtDate] += iAdults + iChilds;
                                    }
                                }
                                else
                                {
                                    GeneralOcc[dtDate] += iAdults + iChilds;
                                }
                            }

                            
                        }
                    }
                }



                // For breakfast, both ends of the reservation query move back one day, to match
                // the next-morning shift applied to breakfast dates.
                DataSet dsRes = _DBInterface.dsReservations_3(false, iItemId, a_dtStart.AddDays(eExtraType == eExtraType_t.Breakfast ? -1 : 0), a_dtEnd.AddDays(eExtraType == eExtraType_t.Breakfast ? -1 : 0));


                DataView dvResNightPrice = null;
                foreach (DataRow rowRes in dsRes.Tables[0].Rows)
                {
                    int iResOrderId = Convert.ToInt32(rowRes["iOrderId"]);
                    int iResLineId = Convert.ToInt32(rowRes["iLineId"]);

                    // A reservation is skipped when its line is iIgnoreiReservationsLineId. It is
                    // also skipped when it belongs to iIgnoreOrderId, but only when no ignored
                    // line is given.
                    bool bRun = true;
                    if (iIgnoreiReservationsLineId > 0 && iIgnoreiReservationsLineId == iResLineId)
                    {
                        bRun = false;
                    }
                    if (iIgnoreOrderId > 0 && iIgnoreiReservationsLineId == 0 && iResOrderId == iIgnoreOrderId)
                    {
                        bRun = false;
                    }




                    if (bRun)
                    {
                        // Reservations with per-night prices are counted night by night, and each
                        // night row supplies its own board basis, seats and head count. All other
                        // reservations use the reservation row for the whole stay.
                        if (Convert.ToInt32(rowRes["iResNightPrice"]) > 0)
                        {
                            dvResNightPrice = _DBInterface.dvResNightPrice(iItemId, iResLineId);
                            for (int i = 0; i < dvResNightPrice.Count; i++)
                            {
                                DataRowView boardRow = dvResNightPrice[i];

                                // A night's board basis comes from the night row. If that is 0 or
                                // cannot be converted, the reservation's board basis is used, and
                                // a null value there counts as 0.
                                int iBoardBase = 0;
                                try
                                {
                                    iBoardBase = Convert.ToInt32(boardRow["iBoardBase"]);
                                }
                                catch 
                                {
                                    iBoardBase = 0;
                                }
                                if (iBoardBase == 0)
                                {
                                    iBoardBase = Convert.ToInt32(rowRes.IsNull("iBoardBase") ? "0" : rowRes["iBoardBase"]);
                                }



                                if (iBoardBase > 0)
                                {
                                    eBoardBase_t eBoardBase = (eBoardBase_t)iBoardBase;


                                    // The board basis decides whether the meal is included: bed
                                    // and breakfast covers breakfast, half board covers breakfast
                                    // and dinner, and full board covers all three. Any other basis
                                    // includes none.
                                    bRun = false;
                                    switch (eBoardBase)
                                    {
                                        case eBoardBase_t.b_and_b:
                                            bRun = eExtraType == eExtraType_t.Breakfast;
                                            break;
                                        case eBoardBase_t.HalfBoard:
                                            bRun = eExtraType == eExtraType_t.Breakfast || eExtraType == eExtraType_t.Dinner;
                                            break;
                                        case eBoardBase_t.FullBoard:
                                            bRun = eExtraType == eExtraType_t.Breakfast || eExtraType == eExtraType_t.Lunch || eExtraType == eExtraType_t.Dinner;
                                            break;
                                    }
                                    if (bRun)
                                    {
                                        DateTime dtStart = Convert.ToDateTime(rowRes["dtStart"]);

                                        // Night i of the stay is dtStart plus i days; a breakfast
                                        // for that night falls on the next day.
                                        DateTime dtResDateFrom = dtStart.AddDays(i), dtResDateTo, dtResOut;
                                        dtResDateTo = dtResDateFrom;
                                        dtResOut = dtResDateFrom;


                                        if (eExtraType == eExtraType_t.Breakfast)
                                        {
                                            dtResDateFrom = dtResDateFrom.AddDays(1);
                                            dtResDateTo = dtResDateTo.AddDays(1);
                                        }


                                        // From and To start as the same day, so clamping drops a
                                        // night that lies outside the range. A day before
                                        // a_dtStart makes From equal a_dtStart, which is later
                                        // than To, so the loop below does not run; a day after
                                        // a_dtEnd is dropped the same way. This keeps every Res
                                        // and GeneralOcc lookup inside the range.
                                        if (dtResDateFrom < a_dtStart)
                                        {
                                            dtResDateFrom = a_dtStart;
                                        }
                                        if (dtResDateTo > a_dtEnd)
                                        {
                                            dtResDateTo = a_dtEnd;
                                        }

                                        // An empty seat string on the night row falls back to the
                                        // reservation's seats.
                                        String sSeats = boardRow["sSeats"].ToString();
                                        if (String.IsNullOrEmpty(sSeats))
                                        {
                                            sSeats = rowRes["sSeats"].ToString();
                                        }
                                        int iAdults = Convert.ToInt32(boardRow["iAdults"]);
                                        int iChilds = Convert.ToInt32(boardRow["iChilds"]);


                                        int iSeat = GetSeat(sSeats, eExtraType);


                                        for (DateTime dtDate = dtResDateFrom; dtDate <= dtResDateTo; dtDate = dtDate.AddDays(1))
                                        {
                                            if (eExtraType == eExtraType_t.Lunch && eBoardBase == eBoardBase_t.FullBoard)
                                            {
                                                bRun = dtDate != dtResOut;
                                            }


                                            if (iSeat > 0)
                                            {
                                                if (iSeat - 1 < Res[dtDate].Count)
                                                {
                                                    Res[dtDate][iSeat - 1].iOcc += iAdults + iChilds;
                                                }
                                                else
                                                {
                                                    GeneralOcc[dtDate] += iAdults + iChilds;
                                                }
                                            }
                                            else
                                            {
                                                GeneralOcc[dtDate] += iAdults + iChilds;
                                            }
                                        }
                                    }
                                }
                            }


                        }
                        else
                        {
                            // Without per-night prices, the reservation's own board basis, seats
                            // and head count apply to every day from dtStart to dtEnd inclusive.
                            int iBoardBase = Convert.ToInt32(rowRes.IsNull("iBoardBase") ? "0" : rowRes["iBoardBase"]);
                            if (iBoardBase > 0)
                            {
                                eBoardBase_t eBoardBase = (eBoardBase_t)iBoardBase;


                                bRun = false;
                                switch (eBoardBase)
                                {
                                    case eBoardBase_t.b_and_b:
                                        bRun = eExtraType == eExtraType_t.Breakfast;
                                        break;
                                    case eBoardBase_t.HalfBoard:
                                        bRun = eExtraType == eExtraType_t.Breakfast || eExtraType == eExtraType_t.Dinner;
                                        break;
                                    case eBoardBase_t.FullBoard:
                                        bRun = eExtraType == eExtraType_t.Breakfast || eExtraType == eExtraType_t.Lunch || eExtraType == eExtraType_t.Dinner;
                                        break;
                                }
                                if (bRun)
                                {
                                    DateTime dtResDateFrom = Convert.ToDateTime(rowRes["dtStart"]);
                                    // dtResOut keeps the unshifted start date; for a full-board
                                    // lunch, that day is not counted in the loop below.
                                    DateTime dtResDateTo = Convert.ToDateTime(rowRes["dtEnd"]), dtResOut = dtResDateFrom;

                                    if (eExtraType == eExtraType_t.Breakfast)
                                    {
                                        dtResDateFrom = dtResDateFrom.AddDays(1);
                                        dtResDateTo = dtResDateTo.AddDays(1);
                                    }


                                    // Clamping limits the day loop to the requested range, so the
                                    // lookups into Res and GeneralOcc only touch days that exist
                                    // there.
                                    if (dtResDateFrom < a_dtStart)
                                    {
                                        dtResDateFrom = a_dtStart;
                                    }
                                    if (dtResDateTo > a_dtEnd)
                                    {
                                        dtResDateTo = a_dtEnd;
                                    }

                                    String sSeats = rowRes["sSeats"].ToString();
                                    int iAdults = Convert.ToInt32(rowRes["iAdults"]);
                                    int iChilds = Convert.ToInt32(rowRes["iChilds"]);


                                    int iSeat = GetSeat(sSeats, eExtraType);


                                    for (DateTime dtDate = dtResDateFrom; dtDate <= dtResDateTo; dtDate = dtDate.AddDays(1))
                                    {
                                        if (eExtraType == eExtraType_t.Lunch && eBoardBase == eBoardBase_t.FullBoard)
                                        {
                                            bRun = dtDate != dtResOut;
                                        }
                                        if (bRun)
                                        {
                                            if (iSeat > 0)
                                            {
                                                if (iSeat - 1 < Res[dtDate].Count)
                                                {
                                                    Res[dtDate][iSeat - 1].iOcc += iAdults + iChilds;
                                                }
                                                else
                                                {
                                                    GeneralOcc[dtDate] += iAdults + iChilds;
                                                }
                                            }
                                            else
                                            {
                                                GeneralOcc[dtDate] += iAdults + iChilds;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Pool guests are poured into the seatings in order, each up to its iMaxQty, until
                // the day's pool is empty; any who do not fit are left out of the result. Example:
                // pool 10 and iMaxQty 8, with seating 1 at 5 and seating 2 at 0, gives seating 1
                // eight guests (it takes 3) and seating 2 seven.
                for (DateTime dtDate = a_dtStart; dtDate <= a_dtEnd; dtDate = dtDate.AddDays(1))
                {
                    for (int iSeat = 0; GeneralOcc[dtDate] > 0 && iSeat < Setting.iSeats; iSeat++)
                    {
                        CResturante_Seat cResturante_Seat = Res[dtDate][iSeat];

                        if (cResturante_Seat.iOcc < cResturante_Seat.iMaxQty)
                        {
                            int iOccMearge = Math.Min(GeneralOcc[dtDate], cResturante_Seat.iMaxQty - cResturante_Seat.iOcc);

                            cResturante_Seat.iOcc += iOccMearge;
                            GeneralOcc[dtDate] -= iOccMearge;
                        }
                    }
                }

                
            }
            return Res;
        }

        /// <summary>
        /// Stores the settings as JSON for the settings' item, under "Seat_" plus the numeric extra
        /// type, which is the same key GetSeatSettings reads. Any exception is swallowed and
        /// reported as false.
        /// </summary>
        public bool Upsert(CResturante_Seat_Settings SeatSettings)
        {
            bool bRes = true;
            try
            {
                EzSerializer<CResturante_Seat_Settings> SeatSettingsJson = new EzSerializer<CResturante_Seat_Settings>();
                String sJson = SeatSettingsJson.Serialize(SeatSettings);

                _DBInterface.SetParamLong(SeatSettings.iItemId, String.Format("Seat_{0}", (int)SeatSettings.eExtraType), sJson);
                
            }
            catch
            {
                bRes = false;
            }
            return bRes;
        }
        /// <summary>
        /// Reads the JSON stored by Upsert; when nothing is stored, returns default settings built
        /// for the given extra type.
        /// </summary>
        public CResturante_Seat_Settings GetSeatSettings(short iItemId, eExtraType_t eExtraType)
        {
            String sSeatSettings = _DBInterface.GetParamLong(iItemId, String.Format("Seat_{0}", (int)eExtraType));
            if (String.IsNullOrEmpty(sSeatSettings))
            {
                return new CResturante_Seat_Settings(eExtraType);
            }
            else
            {
                EzSerializer<CResturante_Seat_Settings> SeatSettingsJson = new EzSerializer<CResturante_Seat_Settings>();
                return (CResturante_Seat_Settings)SeatSettingsJson.Deserialize(sSeatSettings);
            }
        }

        /// <summary>
        /// Collects the settings for breakfast, lunch and dinner, keyed by the extra type as a
        /// short; each one is a separate database read.
        /// </summary>
        public Dictionary<short, CResturante_Seat_Settings> Get_Seat_Settings(short iItemId)
        {
            Dictionary<short, CResturante_Seat_Settings> Result = new Dictionary<short, CResturante_Seat_Settings>();
            CResturante_Seat_Settings SeatSettings =  GetSeatSettings(iItemId, eExtraType_t.Breakfast);
            Result.Add((short)eExtraType_t.Breakfast, SeatSettings);
            SeatSettings = GetSeatSettings(iItemId, eExtraType_t.Lunch);
            Result.Add((short)eExtraType_t.Lunch, SeatSettings);
            SeatSettings = GetSeatSettings(iItemId, eExtraType_t.Dinner);
            Result.Add((short)eExtraType_t.Dinner, SeatSettings);
            return Result;
        }

        /// <summary>
        /// sSeats holds semicolon-separated seat numbers in the order breakfast, lunch, dinner.
        /// Example: "3;0;5" gives 3 for breakfast, 0 for lunch and 5 for dinner. Other meal types,
        /// an empty string, a missing position or a non-numeric entry all give 0, which callers
        /// treat as no seat.
        /// </summary>
        public static Int16 GetSeat(String sSeats, eExtraType_t eExtraType)
        {
            int iRes = 0;

            if (!String.IsNullOrEmpty(sSeats))
            {
                String[] asSeats = sSeats.Split(Convert.ToChar(";"));
                try
                {
                    int iExtraType = -1;

                    switch (eExtraType)
                    {
                        case eExtraType_t.Breakfast:
                            iExtraType = 0;
                            break;
                        case eExtraType_t.Lunch:
                            iExtraType = 1;
                            break;
                        case eExtraType_t.Dinner:
                            iExtraType = 2;
                            break;
                    }

                    if (iExtraType > -1)
                    {
                        iRes = Convert.ToInt32(asSeats[iExtraType]);
                    }
                }
                catch
                {

                }
            }
            return (Int16)iRes;
        }
    }
    /// <summary>
    /// One timed seating of a meal: iIndex is its 1-based number, iOcc the guests counted in it,
    /// iMaxQty its capacity and sStartTime its HH:mm start time.
    /// </summary>
    public class CResturante_Seat
    {
        public int iMaxQty;
        public int iOcc;
        public int iIndex;
        public String sStartTime = "12:00";
    }
}
