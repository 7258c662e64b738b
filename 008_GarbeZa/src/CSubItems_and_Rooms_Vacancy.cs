/*
 * Builds an in-memory map of sub items and their named rooms, then counts how busy each sub item
 * is during a check-in/check-out window. The constructor loads the sub items and rooms once, for
 * this item alone or, at head office on its own item, for every item in the token's list. Fill
 * rounds the window to half-hour marks and resets vacancy. It then builds one occupancy entry per
 * calendar day, works out overbooking per night, and runs a stored query whose rows add their
 * quantity to whole-day or half-hour counters. The last Fill arguments are kept in fields so a
 * repeated call is skipped.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using EZMisc;
using EZdb;
using EldeTro;

namespace GarbeZa
{
  public class CSubItems_and_Rooms_Vacancy
  {
    private short _iItemId;
    private CInfoToken _Token;
    private CMdb _mdb;
    private DateTime _dtCheckIn;
    private DateTime _dtCheckOut;
    string sTmp, sSQL;
    string[] sSQLs;

    public DateTime dtCheckIn { get { return _dtCheckIn; } }
    public DateTime dtCheckOut { get { return _dtCheckOut; } }
    /// <summary>
    /// Builds a new list from the dictionary on each read, so the order follows the dictionary's
    /// values.
    /// </summary>
    public List<CSubItem> lstSubItems { get { return dicSubItems.Values.ToList(); } }
    /// <summary>
    /// Keyed by iSubItemId, so a sub item id that appears twice, even under different items, makes
    /// Add throw in the constructor.
    /// </summary>
    public Dictionary<int, CSubItem> dicSubItems = new Dictionary<int, CSubItem>();
    /// <summary>
    /// These fields hold the arguments of the last completed Fill so that an identical call can
    /// skip the database work.
    /// </summary>
    private eOrderLineType_t eLineType_Prev;
    private int iOrderId_Prev;
    private int iOrderId2_Prev;
    private int _iSubItemId_Prev;
    private DateTime dtCheckIn_Prev;
    private DateTime dtCheckOut_Prev;
    DataSet ds;
    DataRow dr;
    public bool bCloseForBooking = false;

    /// <summary>
    /// Applies one overbooking status to every loaded sub item; Fill uses it to mark the whole
    /// window at once.
    /// </summary>
    public eOverBooking_t eOverBooking
    {
      set
      {
        for (int i = 0; i < lstSubItems.Count; i++)
        {
          lstSubItems[i].eOverBooking = value;
        }
      }
    }

    /// <summary>
    /// Create object structure
    /// </summary>
    public CSubItems_and_Rooms_Vacancy(CInfoToken a_Token, CMdb a_mdb, short a_iItemId)
    {
      _Token = a_Token;
      _mdb = a_mdb;
      _iItemId = a_iItemId;
      DataSet dsRooms;

      // One item is loaded unless the token is head office and this is the token's own item; in
      // that case every item in the token's list goes into the same dictionary.
      if (!_Token.bHeadOffice || _Token.iItemId != _iItemId)
      {
        // A null iBlockSort is returned as 0 so that Convert.ToInt16 below never receives DBNull.
        sSQL = "SELECT iRoomId, iSubItemId, " +
                      "sRoomName, case when iBlockSort is null then 0 else iBlockSort end as iBlockSort " +
                        "FROM tblSIRoomsNames WHERE iItemId = " + _iItemId.ToString() +
                      " ORDER BY iBlockSort, iSort, sRoomName";

        dsRooms = _mdb.ds(sSQL);

        ds = _mdb.dsSubItemList(false, _iItemId);
        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
        {
          CSubItem o = new CSubItem();
          o.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
          o.iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
          o.sName = ds.Tables[0].Rows[i]["sName"].ToString();
          o.iRooms = Convert.ToInt16(ds.Tables[0].Rows[i]["iQty"]);
          o.bDorm = Convert.ToBoolean(ds.Tables[0].Rows[i]["bDorm"]);
          o.bMngByBed = Convert.ToBoolean(ds.Tables[0].Rows[i]["bMngByBed"]);
          o.bAllowOverBooking = Convert.ToBoolean(ds.Tables[0].Rows[i]["bAllowOverBooking"]);
          o.iMaxPersons = Convert.ToInt16(ds.Tables[0].Rows[i]["iMaxPersons"]);
          o.iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iMaxAdults"]);
          o.iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iMaxChilds"]);
          o.iInfants = Convert.ToInt16(ds.Tables[0].Rows[i]["iMaxInfants"]);
          o.dicRooms = new Dictionary<short, CRoom>();
          dicSubItems.Add(o.iSubItemId, o);
        }

        // Rooms whose sub item was not loaded are skipped, and a repeated room id within one sub
        // item makes Add throw.
        for (int i = 0; dsRooms != null && dsRooms.Tables.Count > 0 && i < dsRooms.Tables[0].Rows.Count; i++)
        {
          int iSubItemId = Convert.ToInt32(dsRooms.Tables[0].Rows[i]["iSubItemId"]);
          if (dicSubItems.ContainsKey(iSubItemId))
          {
            CSubItem oSI = dicSubItems[iSubItemId];
            CRoom oRoom = new CRoom();
            oRoom.iRoomId = Convert.ToInt16(dsRooms.Tables[0].Rows[i]["iRoomId"]);
            oRoom.sRoomName = dsRooms.Tables[0].Rows[i]["sRoomName"].ToString();
            oRoom.iBlockSort = Convert.ToInt16(dsRooms.Tables[0].Rows[i]["iBlockSort"]);
            oSI.dicRooms.Add(oRoom.iRoomId, oRoom);
          }
        }
      }
      else
      {
        // תמונה בסיסית של הנתונים - ע"פ החנויות המשאיעות. 
        //  ואז מעדכנים את המערך בהתאם לחנות שבה עובדים
        foreach (CItem oI in _Token.lstItems)
        {
          ds = _mdb.dsSubItemList(false, oI.iItemId);

          sSQL = "SELECT iRoomId, iSubItemId, " +
                      "sRoomName, case when iBlockSort is null then 0 else iBlockSort end as iBlockSort FROM tblSIRoomsNames WHERE iItemId = " + oI.iItemId.ToString() +
                      " ORDER BY iBlockSort, iSort, sRoomName";

          dsRooms = _mdb.ds(sSQL);

          for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
          {
            CSubItem o = new CSubItem();
            o.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
            o.iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
            o.sName = ds.Tables[0].Rows[i]["sName"].ToString();
            o.iRooms = Convert.ToInt16(ds.Tables[0].Rows[i]["iQty"]);
            o.bDorm = Convert.ToBoolean(ds.Tables[0].Rows[i]["bDorm"]);
            o.bMngByBed = Convert.ToBoolean(ds.Tables[0].Rows[i]["bMngByBed"]);
            o.bAllowOverBooking = Convert.ToBoolean(ds.Tables[0].Rows[i]["bAllowOverBooking"]);
            o.iMaxPersons = Convert.ToInt16(ds.Tables[0].Rows[i]["iMaxPersons"]);
            o.iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iMaxAdults"]);
            o.iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iMaxChilds"]);
            o.iInfants = Convert.ToInt16(ds.Tables[0].Rows[i]["iMaxInfants"]);
            o.dicRooms = new Dictionary<short, CRoom>();
            dicSubItems.Add(o.iSubItemId, o);
          }

          // The dictionary already holds the sub items of earlier items in the loop, so a room row
          // is matched to any sub item loaded so far.
          for (int i = 0; dsRooms != null && dsRooms.Tables.Count > 0 && i < dsRooms.Tables[0].Rows.Count; i++)
          {
            int iSubItemId = Convert.ToInt32(dsRooms.Tables[0].Rows[i]["iSubItemId"]);
            if (dicSubItems.ContainsKey(iSubItemId))
            {
              CSubItem oSI = dicSubItems[iSubItemId];
              CRoom oRoom = new CRoom();
              oRoom.iRoomId = Convert.ToInt16(dsRooms.Tables[0].Rows[i]["iRoomId"]);
              oRoom.sRoomName = dsRooms.Tables[0].Rows[i]["sRoomName"].ToString();
              oRoom.iBlockSort = Convert.ToInt16(dsRooms.Tables[0].Rows[i]["iBlockSort"]);

              oSI.dicRooms.Add(oRoom.iRoomId, oRoom);
            }
          }
        }
      }
    }

    /// <summary>
    /// Fill sub items occupancy within intervals.
    /// Availability is normalized to 30 minutes border. 
    ///   i.e. 10:05 to 12:10 considered as 10:30 to 12:00
    /// </summary>
    public void Fill(eOrderLineType_t eLineType, int a_iOrderId, DateTime a_dtCheckIn, DateTime a_dtCheckOut, int iActiveDays)
    {
      // Passes sub item 0, which the query receives as its @iSubItemId value.
      Fill(eLineType, a_iOrderId, a_dtCheckIn, a_dtCheckOut, iActiveDays, 0);
    }

    public void Fill(eOrderLineType_t eLineType, int a_iOrderId, DateTime a_dtCheckIn, DateTime a_dtCheckOut, int iActiveDays, int a_iSubItemId)
    {
      // Order 2 and reservation line default to 0.
      Fill(eLineType, a_iOrderId, a_dtCheckIn, a_dtCheckOut, iActiveDays, a_iSubItemId, 0, 0);
    }

    public void Fill(eOrderLineType_t eLineType, int a_iOrderId, DateTime a_dtCheckIn, DateTime a_dtCheckOut, int iActiveDays, int a_iSubItemId, int a_iOrderId2)
    {
      Fill(eLineType, a_iOrderId, a_dtCheckIn, a_dtCheckOut, iActiveDays, a_iSubItemId, a_iOrderId2, 0);
    }

    /// <summary>
    /// Exceptions are logged here and not thrown to the caller, so a failed fill leaves the
    /// previous cache values in place.
    /// </summary>
    public bool Fill(eOrderLineType_t eLineType, int a_iOrderId, DateTime a_dtCheckIn, DateTime a_dtCheckOut, int iActiveDays, int a_iSubItemId, int a_iOrderId2, int a_iReservationLineId)
    {
      bool bRetVal = false;
      DateTime dtCheckIn = a_dtCheckIn;

      int iSubItemId;
      short iRoomId, iQty;
      DateTime dtStart, dtEnd, dtCheckOut, dtIn, dtTmp, dtTmpB, dtTmpDay;
      string sCheckInTime, sCheckOutTime;
      CSubItem oSubItem;

      // A window that starts more than 7 days ago and lasts over a day is shortened: check-in 30
      // days ago at 14:00 becomes 7 days ago at 14:00. If that falls after checkout, check-in
      // becomes checkout minus one day.
      if (dtCheckIn < DateTime.Now.AddDays(-7) &&
          !(a_dtCheckIn >= a_dtCheckOut.AddDays(-1)))
      {
        DateTime dt = System.Convert.ToDateTime( DateTime.Now.AddDays(-7).ToShortDateString() + " " +  a_dtCheckIn.ToShortTimeString());
        if (dt > a_dtCheckOut)
        {
          dt = a_dtCheckOut.AddDays(-1);
        }
        a_dtCheckIn = dt;
      }

      try
      {
        // The cache compares raw arguments with the stored rounded times. A call whose times are
        // not already on a half-hour mark never matches and always refills.
        if (eLineType != eLineType_Prev ||
          a_iOrderId != iOrderId_Prev ||
          a_iOrderId2 != iOrderId2_Prev ||
          a_dtCheckIn != dtCheckIn_Prev ||
          a_dtCheckOut != dtCheckOut_Prev ||
          a_iSubItemId != _iSubItemId_Prev)
        {
          // This check is false in only one case: the other arguments are unchanged, the last fill
          // was for all sub items (0), and a single sub item is now requested. The existing counts
          // already cover that sub item, so the work and the cache update are skipped.
          if (eLineType != eLineType_Prev ||
            a_iOrderId != iOrderId_Prev ||
            a_iOrderId2 != iOrderId2_Prev ||
            a_dtCheckIn != dtCheckIn_Prev ||
            a_dtCheckOut != dtCheckOut_Prev ||
            _iSubItemId_Prev != 0 || a_iSubItemId <= 0)
          {
            _dtCheckIn = a_dtCheckIn;
            _dtCheckOut = a_dtCheckOut;

            // Rounds check-in up and checkout down to :00 or :30. For example, 10:45 becomes 11:00
            // and 12:29 becomes 12:00.
            for (; _dtCheckIn.Minute != 0 && _dtCheckIn.Minute != 30; _dtCheckIn = _dtCheckIn.AddMinutes(1)) ;
            for (; _dtCheckOut.Minute != 0 && _dtCheckOut.Minute != 30; _dtCheckOut = _dtCheckOut.AddMinutes(-1)) ;
            // An empty or reversed window becomes 30 minutes long. For example, 10:05–10:20 rounds
            // to 10:30–10:00 and then becomes 10:30–11:00.
            if (_dtCheckOut == _dtCheckIn || _dtCheckOut < _dtCheckIn) { _dtCheckOut = _dtCheckIn.AddMinutes(30); }

             a_dtCheckIn = _dtCheckIn;
            a_dtCheckOut = _dtCheckOut;

            // Date-only forms of check-in and checkout; dtTmp is day index 0 for every occupancy
            // array.
            dtTmp = Convert.ToDateTime(_dtCheckIn.ToShortDateString());
            dtTmpB = Convert.ToDateTime(_dtCheckOut.ToShortDateString());

            // Resets every room to vacant and every sub item to CloseAvailability before any
            // counting.
            ClearVacancy();
            bool bAllowOverBooking = false;
            foreach (CSubItem o in dicSubItems.Values)
            {
              oSubItem = o;
              // Creates one entry per calendar day, checkout day included: Monday 14:00 to
              // Wednesday 10:00 gives 3 entries.
              oSubItem.aAllRoomsOcc = Array.CreateInstance(typeof(CDayHourOcc), (dtTmpB - dtTmp).Days + 1);

              for (int j = 0; j < oSubItem.aAllRoomsOcc.Length; j++)
              {
                oSubItem.aAllRoomsOcc.SetValue(new CDayHourOcc(), j);
              }

              // Auto-approved overbooking is honoured below only if at least one loaded sub item
              // allows it.
              if (oSubItem.bAllowOverBooking)
              {
                bAllowOverBooking = true;
              }
            }

            // Only this line type runs the overbooking and occupancy query. Other types still get
            // the reset, the fresh day entries and the cached arguments.
            if (eLineType == eOrderLineType_t.All)
            {
              //  Over booking handling
              Dictionary<DateTime, eOverBooking_t> dictOB = new Dictionary<DateTime, eOverBooking_t>();
              // One key for each night from the check-in date up to, but not including, the
              // checkout date, all defaulting to CloseAvailability.
              for (int i = 0; i < (dtTmpB - dtTmp).Days; i++)
              {
                dictOB.Add(dtTmp.AddDays(i), eOverBooking_t.CloseAvailability);
              }

              Dictionary<DateTime, int> dictOBase = new Dictionary<DateTime, int>();
              // Add throws if the table returns the same date twice; the outer catch then ends the
              // fill.
              ds = _mdb.ds(string.Format("select dtDate, iStatus from ItemOverBooking where iItemId = {0} and dtDate >= '{1}' and dtDate < '{2}'",
                                          _iItemId, a_dtCheckIn.ToString("yyyy-MM-dd"), a_dtCheckOut.ToString("yyyy-MM-dd")));
              foreach (DataRow r in ds.Tables[0].Rows)
              {
                DateTime dt = System.Convert.ToDateTime(r["dtDate"]);
                int iStatus = System.Convert.ToInt32(r["iStatus"]);
                dictOBase.Add(dt, iStatus);
              }

              // Stored statuses override the default only for the three listed values.
              // AutoApproveOverbooking falls back to CloseAvailability when no sub item allows
              // overbooking.
              for (DateTime dt = dtTmp; dt <= dtTmpB; dt = dt.AddDays(1))
              {
                if (dictOBase.ContainsKey(dt))
                {
                  eOverBooking_t eSt = (eOverBooking_t)(dictOBase[dt]);
                  switch (eSt)
                  {
                    case eOverBooking_t.CloseAvailability:
                    case eOverBooking_t.Unavailable:
                      dictOB[dt] = eSt;
                      break;
                    case eOverBooking_t.AutoApproveOverbooking:
                      dictOB[dt] = bAllowOverBooking ? eOverBooking_t.AutoApproveOverbooking : eOverBooking_t.CloseAvailability;
                      break;
                  }
                }
              }

              // Any Unavailable night marks every sub item Unavailable, and auto-approval on every
              // night marks them all AutoApproveOverbooking. Only a partial mix sets
              // bIsOverBooking, which permits the per-row check further down.
              int iOverBookingCount = 0;
              for (int i = 0; i < dictOB.Count; i++)
              {
                if (dictOB.Values.ToList()[i] == eOverBooking_t.Unavailable)
                {
                  eOverBooking = eOverBooking_t.Unavailable;
                }
                else if (dictOB.Values.ToList()[i] == eOverBooking_t.AutoApproveOverbooking)
                {
                  iOverBookingCount++;
                }
              }
              if (dictOB.Count > 0 && iOverBookingCount == dictOB.Count)
              {
                eOverBooking = eOverBooking_t.AutoApproveOverbooking;
              }
              bool bIsOverBooking = iOverBookingCount > 0 && iOverBookingCount < dictOB.Count;

              // The stored query text is fetched once per object and split on '~'; only its first
              // part is used.
              if (sSQLs == null)
              {
                sSQL = _mdb.SQLQuery("CSIVacancy");
                sSQLs = sSQL.Split(System.Convert.ToChar("~"));
              }

              sTmp = sSQLs[0];
              // Placeholders are replaced as plain text, and @iOrderId2 goes before @iOrderId so
              // that the shorter name does not overwrite the start of the longer one. @dtEnd is
              // the last night, one day before @dtCheckOut.
              sTmp = sTmp.Replace("@bHeadOffice", _Token.bHeadOffice && _iItemId == _Token.iParentItemId ? "1" : "0");
              sTmp = sTmp.Replace("@iItemId", _iItemId.ToString());
              sTmp = sTmp.Replace("@iOrderId2", a_iOrderId2.ToString());
              sTmp = sTmp.Replace("@iOrderId", a_iOrderId.ToString());
              sTmp = sTmp.Replace("@iSubItemId", a_iSubItemId.ToString());
              sTmp = sTmp.Replace("@dtStart", dtTmp.ToString("yyyy-MM-dd"));
              sTmp = sTmp.Replace("@dtEnd", dtTmpB.AddDays(-1).ToString("yyyy-MM-dd"));
              sTmp = sTmp.Replace("@dtCheckOut", dtTmpB.ToString("yyyy-MM-dd"));
              sTmp = sTmp.Replace("@iReservationLineId", a_iReservationLineId.ToString());

              ds = _mdb.ds(sTmp);
              for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
              {
                dr = ds.Tables[0].Rows[i];

                iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                iRoomId = Convert.ToInt16(dr["iRoomId"]);
                int iOrderId = Convert.ToInt32(dr["iOrderId"]);
                dtStart = Convert.ToDateTime(dr["dtStart"]);
                dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                dtCheckOut = Convert.ToDateTime(dr["dtCheckOut"]);
                sCheckInTime = dr["sCheckInTime"].ToString();
                // An empty check-in or checkout time falls back to the item default.
                if (sCheckInTime == "") sCheckInTime = _mdb.sCheckInTime_Default(_iItemId);
                sCheckOutTime = dr["sCheckOutTime"].ToString();
                if (sCheckOutTime == "") sCheckOutTime = _mdb.sCheckOutTime_Default(_iItemId);

                // A missing or unconvertible quantity counts as 1.
                try { iQty = Convert.ToInt16(dr["iQty"]); } catch { iQty = 1; }

                // If the combined text does not parse, the first two characters of the default
                // time are used as hours: "14:00" adds 14 hours to the start date.
                try { dtIn = Convert.ToDateTime(dtStart.ToShortDateString() + " " + sCheckInTime); }
                catch { dtIn = dtStart.AddHours(Convert.ToInt32( _mdb.sCheckInTime_Default(_iItemId).Substring(0, 2))); }
                try { dtCheckOut = Convert.ToDateTime(dtCheckOut.ToShortDateString() + " " + sCheckOutTime); }
                catch { dtCheckOut = dtCheckOut.AddHours(Convert.ToInt32( _mdb.sCheckOutTime_Default(_iItemId).Substring(0, 2))); }

                // Rounds the row's times the same way as the window; only an equal pair is
                // stretched to 30 minutes here.
                for (; dtIn.Minute != 0 && dtIn.Minute != 30; dtIn = dtIn.AddMinutes(1)) ;
                for (; dtCheckOut.Minute != 0 && dtCheckOut.Minute != 30; dtCheckOut = dtCheckOut.AddMinutes(-1)) ;
                if (dtCheckOut == dtIn) { dtCheckOut = dtIn.AddMinutes(30); }

                // Rows that do not overlap the rounded window add nothing.
                if (EZMisc.CMisc.IsOverlapRanges_DateAndTime(_dtCheckIn, _dtCheckOut, dtIn, dtCheckOut))
                {
                  // An unknown sub item id throws here, so the whole fill ends through the outer
                  // catch.
                  oSubItem = GetSubItem(iSubItemId);

                  // bPrevent true means the row occupies space. With partial overbooking on a sub
                  // item that allows it, the row is ignored only if every listed night from its
                  // check-in date to its dtEnd date is auto-approved.
                  bool bPrevent = true;
                  if (bIsOverBooking && oSubItem.bAllowOverBooking)
                  {
                    bool bOverBooking = true;
                    DateTime dtFrom = System.Convert.ToDateTime(dtIn.ToString("yyyy-MM-dd"));
                    DateTime dtTo = System.Convert.ToDateTime(dtEnd.ToString("yyyy-MM-dd"));
                    bOverBooking = dtTo >= dtFrom;
                    for (DateTime dt = dtFrom; dt <= dtTo; dt = dt.AddDays(1))
                    {
                      if (dictOB.ContainsKey(dt))
                      {
                        if (dictOB[dt] != eOverBooking_t.AutoApproveOverbooking)
                        {
                          bOverBooking = false;
                        }
                      }
                    }
                    bPrevent = !bOverBooking;
                  }

                  // With an active-days mask, the row counts only if at least one day in range has
                  // its bit set, where the bit is 2 to the power of (1 + DayOfWeek). For example,
                  // Sunday is 2, Monday 4 and Saturday 128.
                  if (iActiveDays > 0 & bPrevent)
                  {
                    bool bOk = false;
                    for (dtTmpDay = (dtIn < dtTmp ? dtIn : dtTmp); !bOk && dtTmpDay < (dtEnd < dtTmpB ? dtEnd : dtTmpB); dtTmpDay = dtTmpDay.AddDays(1))
                    {
                      if ((iActiveDays & Convert.ToInt32(Math.Pow(2, 1 + System.Convert.ToInt32(dtTmpDay.DayOfWeek)))) > 0)
                      {
                        bOk = true;
                      }
                    }
                    bPrevent = bOk;
                  }

                  if (bPrevent)
                  {
                    CRoom oRoom = null;

                    // A row with a named room marks that room occupied; an id missing from the sub
                    // item's rooms throws from GetRoom.
                    if (iRoomId > 0)
                    {
                      //  שיבוץ חדר הנתון למלון כלוא
                      oRoom = GetRoom(oSubItem, iRoomId);
                      if (oRoom != null)
                      {
                        oRoom.bVacancy = false;
                      }
                    }

                    // טיולים - חלוקת הזמנה לפי הימים במלואם
                    DateTime dtCI = dtIn < a_dtCheckIn ? a_dtCheckIn : dtIn;
                    // Clips the row to the window. When the window end cuts the row, the slot that
                    // starts exactly at the window end is still counted.
                    DateTime dtCO = a_dtCheckOut < dtCheckOut ? a_dtCheckOut : dtCheckOut;
                    int index;
                    for (DateTime dt = dtCI;
                                    (dtCO != dtCheckOut && dt <= dtCO) || (dtCO == dtCheckOut && dt < dtCO);
                                        )
                    {
                      // At midnight with a full day still ahead, the loop adds the quantity to the
                      // day counter and jumps one day; otherwise it fills one half-hour slot and
                      // moves on 30 minutes. Monday 14:00 to Wednesday 10:00 gives Monday slots
                      // 28–47, a full day for Tuesday and Wednesday slots 0–19.
                      DateTime dtD = Convert.ToDateTime(dt.ToShortDateString());
                      // Days outside the active-days mask add nothing, but the loop still moves
                      // past them.
                      if (iActiveDays == 0 || (iActiveDays & Convert.ToInt32(Math.Pow(2, 1 + System.Convert.ToInt32(dt.DayOfWeek)))) > 0)
                      {
                        // Never negative, because the clipped start is never before the window's
                        // check-in.
                        index = (dtD - dtTmp).Days;
                        CDayHourOcc DHO = (CDayHourOcc)oSubItem.aAllRoomsOcc.GetValue(index);
                        if (dt.Hour == 0 && dt.Minute == 0 && dt.AddDays(1) <= dtCO)
                        {
                          DHO.iFullDayCount += iQty;
                        }
                        else
                        {
                          // Slot index is twice the hour, plus one for :30, giving 0–47; for
                          // example, 13:30 is slot 27.
                          int iIndex = (dt.Hour * 2) + (dt.Minute == 0 ? 0 : 1);
                          DHO.aHours.SetValue(Convert.ToInt32(DHO.aHours.GetValue(iIndex)) + iQty, iIndex);

                          // iMaxOnHours keeps the highest single slot of the day, which is
                          // separate from iFullDayCount.
                          if (Convert.ToInt32(DHO.aHours.GetValue(iIndex)) > DHO.iMaxOnHours)
                          {
                            DHO.iMaxOnHours = Convert.ToInt32(DHO.aHours.GetValue(iIndex));
                          }
                        }
                      }

                      if (dt.Hour == 0 && dt.Minute == 0 && dt.AddDays(1) <= dtCO)
                      {
                        dt = dt.AddDays(1);
                      }
                      else
                      {
                        dt = dt.AddMinutes(30);
                      }
                    }
                  }
                }
              }
            }

            // Reached only after a complete fill. The rounded times are stored here, so the next
            // cache check compares them with raw arguments.
            eLineType_Prev = eLineType;
            iOrderId_Prev = a_iOrderId;
            iOrderId2_Prev = a_iOrderId2;
            _iSubItemId_Prev = a_iSubItemId;
            dtCheckIn_Prev = _dtCheckIn;
            dtCheckOut_Prev = _dtCheckOut;
          }
        }
      }
      catch (Exception ex)
      {
        bRetVal = false;
        CLogger.LogErr("CSubItem_andRoom_Vacancy.Fill", ex);
      }

      return bRetVal;
    }

    /// <summary>
    /// Fill also calls this before counting, so vacancy always reflects the latest fill only.
    /// </summary>
    public void ClearVacancy()
    {
      foreach (CSubItem o in dicSubItems.Values)
      {
        o.eOverBooking = eOverBooking_t.CloseAvailability;
        for (int i = 0; i < o.lstRooms.Count; i++)
        {
          o.lstRooms[i].bVacancy = true;
        }
      }
    }

    /// <summary>
    /// Throws KeyNotFoundException for an id that was not loaded.
    /// </summary>
    public CSubItem GetSubItem(int iSubItemId)
    {
      return dicSubItems[iSubItemId];
    }

    public CRoom GetRoom(int iSubItemId, short iRoomId)
    {
      CSubItem oSI = GetSubItem(iSubItemId);
      return GetRoom(oSI, iRoomId);
    }

    /// <summary>
    /// Throws KeyNotFoundException when the room id is not among the sub item's rooms.
    /// </summary>
    public CRoom GetRoom(CSubItem SI, short iRoomId)
    {
      return SI.dicRooms[iRoomId];
    }

  }
}
