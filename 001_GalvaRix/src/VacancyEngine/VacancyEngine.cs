/*
 * Computes how many units of each room type (sub-item), and which named rooms of an item, are free
 * over a check-in to check-out span. Stored reservation lines and rooms already picked on a form
 * are laid onto per-key linked lists of time-ordered nodes. Each node holds the count occupied
 * from its time until the next node's time. The base classes edit these lists, and the concrete
 * engine loads and reads them. Each Get rebuilds the lists through Fill, which reuses the last
 * FillDataSets load when item and range match, applies per-day overbooking status, and reads the
 * peak occupancy over the span.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Cache;
using RalteRia.Data.Response;

namespace GalvaRix.VacancyEngine
{
    #region CVacancyNode

    //This is the core class of the vacancy engine, it is a linked list of nodes.
    //Each node identifies a date, the number of rooms consumed, and an overbooking status
    public class CVacancyNode
    {
        /// <summary>
        /// Occupied count from dt until the next node's dt.
        /// </summary>
        public int iRooms;
        public DateTime dt;
        /// <summary>
        /// Per-node status; Open and Close override the count when _GetOcc honours overbooking.
        /// </summary>
        public eOverBooking_t eOverBooking;
        /// <summary>
        /// Next node, later in time; every list edit assumes ascending dt order.
        /// </summary>
        public CVacancyNode Next;

        public CVacancyNode()
        {
        }
        public CVacancyNode(DateTime a_dt)
        {
            iRooms = 0;
            dt = a_dt;
            Next = null;
        }
        /// <summary>
        /// Renders dt and count, then each later node after an arrow, recursing to the tail.
        /// </summary>
        public override string ToString()
        {
            string str = "| " + dt.ToString("yyyy-MM-dd HH:mm") + ", " + iRooms.ToString() + " |";
            if (Next != null)
            {
                str += " --> " + Next.ToString();
            }
            return str;
        }

    }
    #endregion CVacancyNode
    /// <summary>
    /// Result for one sub-item: overall free units, plus one Rooms pair per named room, with iPK
    /// the room id and iVacancy 1 if free or 0 if taken.
    /// </summary>
    public class CSubItemVacancy
    {
        public int iSubItemId;
        public int iVacancy;

        public List<KeyVacancyPair> Rooms;

        public CSubItemVacancy()
        {
        }
    }

    public class CVacancyEngine_Room
    {
        public int iSubItemId;
        public DateTime dtCheckIn;
        public DateTime dtCheckOut;
        public int iRooms;
        public CVacancyEngine_Room()
        {
        }
    }
    /// <summary>
    /// A room picked on a form but not stored yet; Fill adds its iQty to the sub-item list, and
    /// adds it to the room list when iRoomId is above 0.
    /// </summary>
    public class CVacancyEngine_SelectedRoom
    {
        public int iSubItemId;
        public int iRoomId;
        public DateTime dtCheckIn;
        public DateTime dtCheckOut;
        public int iQty;
        public CVacancyEngine_SelectedRoom()
        {
        }
    }
    /// <summary>
    /// Pairs a key with a free count; used for per-room results and for the activity vacancies read
    /// by Get_BY_Extra callers.
    /// </summary>
    public class KeyVacancyPair
    {
        public int iPK;
        public int iVacancy;
        public KeyVacancyPair()
        {
        }
        public KeyVacancyPair(int a_iPK, int a_iVacancy)
        {
            iPK = a_iPK;
            iVacancy = a_iVacancy;
        }
    }
    public class DateVacancyPair
    {
        public DateTime dtPk;
        public int iVacancy;
        public DateVacancyPair()
        {
        }
        public DateVacancyPair(DateTime a_dtPK, int a_iVacancy)
        {
            dtPk = a_dtPK;
            iVacancy = a_iVacancy;
        }
    }
    public class KeyDates
    {
        public int iPK;
        public DateTime dtCheckIn;
        public DateTime dtCheckOut;
        public int iQty;
        public KeyDates()
        {
        }
    }

    /// <summary>
    /// Holds one occupancy list head per int key, plus the edits that keep each list ascending.
    /// </summary>
    public abstract class BBCVacancyEngine
    {
        /// <summary>
        /// Keyed by sub-item id in the room engine; a head node object must never be swapped out,
        /// because this dictionary keeps the reference.
        /// </summary>
        protected Dictionary<int, CVacancyNode> _Matrix;
        #region Matrix Insertion

        /// <summary>
        /// Adds iQty over [dtStart, dtCheckOut) under iPK, starting a list at dtStart for a new
        /// key. Both bounds get nodes first, so the range edit starts and stops on exact node
        /// times; any exception gives false.
        /// </summary>
        protected bool InsToMatrix(int iPK, int iQty, DateTime dtStart, DateTime dtCheckOut)
        {
            bool bRoomAdded = true;
            try
            {
                if (!_Matrix.ContainsKey(iPK))
                {
                    _Matrix.Add(iPK, null);
                }
                CVacancyNode Root = _Matrix[iPK];
                if (Root == null)
                {
                    Root = new CVacancyNode(dtStart);
                    _Matrix[iPK] = Root;
                }

                bRoomAdded = MakeSureDateTimeExists(Root, dtStart);
                if (bRoomAdded == true)
                {
                    bRoomAdded = MakeSureDateTimeExists(Root, dtCheckOut);
                }

                if (bRoomAdded == true)
                {
                    bRoomAdded = RaiseVacancyByOne_Range(_Matrix[iPK], iQty, dtStart, dtCheckOut);
                }
                return bRoomAdded;
            }
            catch
            {
                bRoomAdded = false;
            }
            return bRoomAdded;
        }

        /// <summary>
        /// Inserting before the head cannot swap the head object, so its content moves into a new
        /// second node, and the head is rewritten with the new dt, count 0 and
        /// Default_Open_CloseForOverBooking. Example: (10:00,2) given 08:00 becomes
        /// (08:00,0)-&gt;(10:00,2).
        /// </summary>
        protected bool MakeSureDateTimeExists(CVacancyNode Curr, DateTime dt)
        {
            //This function make sure that a node with the dt date is exists, if it doens't than it creates one and rearange the linked list.
            //This function REQURIES an ASC sorted linked list.
            bool bRoomAdded = true;
            CVacancyNode Prev = null;
            try
            {
                if (Curr == null)
                {
                    return false;
                }
                if (dt == Curr.dt)
                {
                    return true;
                }
                if (dt < Curr.dt)
                {
                    CVacancyNode tmp = new CVacancyNode(Curr.dt);
                    tmp.iRooms = Curr.iRooms;
                    tmp.Next = Curr.Next;
                    tmp.eOverBooking = Curr.eOverBooking;
                    Curr.eOverBooking = eOverBooking_t.Default_Open_CloseForOverBooking;
                    Curr.dt = dt;
                    Curr.Next = tmp;
                    Curr.iRooms = 0;
                    return true;
                }

                while (Curr != null) //Go throught the LIST, untill reaching the END of the rooms matrix linked list, or untill reaching a date that is bigger than w are looking for
                {
                    Prev = Curr;
                    Curr = Curr.Next;

                    // Past the tail, the new last node gets count 0.
                    if (Curr == null)
                    {
                        CVacancyNode tmp = new CVacancyNode(dt);
                        Prev.Next = tmp;
                        return true;
                    }
                    if (dt == Curr.dt)
                    {
                        return true;
                    }
                    // A node inserted mid-list copies Prev's count because it splits Prev's
                    // interval: (08:00,2)->(12:00,0) given 10:00 becomes
                    // (08:00,2)->(10:00,2)->(12:00,0).
                    if (dt < Curr.dt)
                    {
                        CVacancyNode tmp = new CVacancyNode(dt);
                        tmp.iRooms = Prev.iRooms;
                        tmp.Next = Prev.Next;
                        Prev.Next = tmp;
                        break;
                    }


                }
                return bRoomAdded;
            }
            catch
            {
                bRoomAdded = false;
            }
            return bRoomAdded;
        }
        /// <summary>
        /// Adds iQty to each node from the one exactly at dtStart up to, but not including,
        /// dtCheckOut, so the span is half-open. If no node equals dtStart, the walk runs off the
        /// list and the caught exception gives false.
        /// </summary>
        protected bool RaiseVacancyByOne_Range(CVacancyNode Curr, int iQty, DateTime dtStart, DateTime dtCheckOut)
        {
            bool bRoomAdded = true;
            try
            {
                while (Curr.dt != dtStart)
                {
                    Curr = Curr.Next;
                }
                while (Curr.dt < dtCheckOut)
                {
                    Curr.iRooms = Curr.iRooms + iQty;
                    Curr = Curr.Next;
                }
            }
            catch
            {
                bRoomAdded = false;
            }
            return bRoomAdded;
        }

        #endregion Matrix Insertion
        /// <summary>
        /// Compares calendar dates only, so a node at any time on that day counts.
        /// </summary>
        protected bool IsDateExists(CVacancyNode Curr, DateTime dt)
        {
            while (Curr != null)
            {
                if (Curr.dt.Date == dt.Date)
                    return true;
                Curr = Curr.Next;
            }
            return false;
        }

        protected void Clear()
        {
            _Matrix.Clear();
        }
    }
    //This class is all about filling this linked list with the occupations. It is based on DB info.
    public abstract class BCRoomsVacancyEngine : BBCVacancyEngine
    {
        /// <summary>
        /// Overbooking rows keyed by date, for the nights of the last loaded range.
        /// </summary>
        protected Dictionary<DateTime, bxItemOverBooking> _ItemOverBooking;

        public abstract List<CSubItemVacancy>
            Get(short iItemId, DateTime dtStart, DateTime dtCheckOut, int iOrderId_ToIgnore, int iReservationLineId_ToIgnore, List<CVacancyEngine_SelectedRoom> SelectedRoomOnFrm);
        public abstract CSubItemVacancy Get(short iItemId, int iSubItemId, DateTime dtStart, DateTime dtCheckOut, int iOrderId_ToIgnore);
        public abstract CSubItemVacancy Get(short iItemId, int iSubItemId, DateTime dtStart, DateTime dtCheckOut, int iOrderId_ToIgnore, int iReservationLineId_ToIgnore);

        /// <summary>
        /// These overloads pass 0 and null, so no order or line is ignored and no form rooms are
        /// added.
        /// </summary>
        public List<CSubItemVacancy> Get(short iItemId, DateTime dtStart, DateTime dtCheckOut)
        {
            return Get(iItemId, dtStart, dtCheckOut, 0);
        }
        public List<CSubItemVacancy> Get(short iItemId, DateTime dtStart, DateTime dtCheckOut, int iOrderId_ToIgnore)
        {
            List<CVacancyEngine_SelectedRoom> SelectedRoomOnFrm = null;
            int iReservationLineId_ToIgnore = 0;
            return Get(iItemId, dtStart, dtCheckOut, iOrderId_ToIgnore, iReservationLineId_ToIgnore, SelectedRoomOnFrm);
        }
        public List<CSubItemVacancy> Get(short iItemId, DateTime dtStart, DateTime dtCheckOut, int iOrderId_ToIgnore, int iReservationLineId_ToIgnore)
        {
            List<CVacancyEngine_SelectedRoom> SelectedRoomOnFrm = null;
            return Get(iItemId, dtStart, dtCheckOut, iOrderId_ToIgnore, iReservationLineId_ToIgnore, SelectedRoomOnFrm);
        }

        public CSubItemVacancy Get(short iItemId, int iSubItemId, DateTime dtStart, DateTime dtCheckOut)
        {
            return Get(iItemId, iSubItemId, dtStart, dtCheckOut, 0);
        }
        /// <summary>
        /// Sets the status on every node dated on dt's day, relying on ascending order to stop once
        /// a node lies more than a day past dt.
        /// </summary>
        protected void Set_eOverBooking(CVacancyNode Curr, DateTime dt, eOverBooking_t eOverBooking)
        {
            while (Curr != null)
            {
                if (Curr.dt.Date == dt.Date)
                {
                    Curr.eOverBooking = eOverBooking;
                }
                else
                {
                    if (Curr.dt > dt.AddDays(1))

                        break;
                }
                Curr = Curr.Next;
            }
        }
    }
    public class CRoomsVacancyEngine : BCRoomsVacancyEngine
    {
        BCDBInterface _DBInterface;

        /// <summary>
        /// Sub-items and named rooms of the item, loaded on the first fill only.
        /// </summary>
        Dictionary<int, bxSubItems> _SubItems;
        Dictionary<short, bxtblSIRoomsNames> _Rooms;

        /// <summary>
        /// Reservation lines of the last load, reused while FillDataSets sees the same item and
        /// range.
        /// </summary>
        DataSet _dsResLines;
        /// <summary>
        /// Form selections for the running list Get, read by the per-sub-item Get; null outside
        /// that call.
        /// </summary>
        List<CVacancyEngine_SelectedRoom> _SelectedRoomOnFrm;

        /// <summary>
        /// Per-room lists keyed by room id, rebuilt with _Matrix on each Fill; each room booking
        /// adds 1.
        /// </summary>
        Dictionary<int, CVacancyNode> _RoomsMatrix = new Dictionary<int, CVacancyNode>();
        /// <summary>
        /// Keys of the last FillDataSets load, compared to skip a reload.
        /// </summary>
        short _iLastFill_ItemId;
        int _iLast_iSubItemId;
        DateTime _dtLastFill_Start;
        DateTime _dtLastFill_End;

        public CRoomsVacancyEngine(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            _Matrix = new Dictionary<int, CVacancyNode>();
        }

        #region PUBLIC METHODS
        /// <summary>
        /// Gets Vacancies for Date Range.
        /// </summary>
        /// <param name="iItemId"></param>
        /// <param name="dtStart"></param>
        /// <param name="dtCheckOut">dtCheckOut is CheckOut</param>
        /// <param name="iOrderId_ToIgnore"></param>
        /// <param name="SelectedRoomOnFrm"></param>
        /// <returns></returns>
        public override List<CSubItemVacancy> Get(short iItemId, DateTime dtStart, DateTime dtCheckOut, int iOrderId_ToIgnore, int iReservationLineId_ToIgnore, List<CVacancyEngine_SelectedRoom> SelectedRoomOnFrm)
        {
            // A start before the fixed floor sets both bounds to that floor; the span is then
            // empty, so _GetOcc reports 0 and every sub-item and room reads as free.
            if (dtStart < Convert.ToDateTime("2001-01-01"))
            {
                dtStart = dtCheckOut = Convert.ToDateTime("2001-01-01");
            }

            List<CSubItemVacancy> results = new List<CSubItemVacancy>();
            // Filling with sub-item 0 makes FillDataSets record a whole-item load that the
            // per-sub-item fills below reuse.
            Fill(iItemId, dtStart, dtCheckOut, iOrderId_ToIgnore, iReservationLineId_ToIgnore, SelectedRoomOnFrm);

            // Set only after the first fill and cleared in finally, so only the nested
            // per-sub-item calls pick up the form selections.
            _SelectedRoomOnFrm = SelectedRoomOnFrm;
            try
            {
                foreach (bxSubItems _subItem in _SubItems.Values)
                {
                    // Sub-items with iQty 0 or less are left out of the result.
                    if (_subItem.iQty > 0)
                    {
                        // This overload refills the matrix itself with the same order, line and
                        // form selections, and that refill sees only what FillDataSets cached for
                        // this range.
                        CSubItemVacancy rslt = Get(iItemId, _subItem.iSubItemId, dtStart, dtCheckOut, iOrderId_ToIgnore, iReservationLineId_ToIgnore);
                        results.Add(rslt);
                    }
                }
            }
            finally
            {
                _SelectedRoomOnFrm = null;
            }
            return results;
        }

        public override CSubItemVacancy Get(short iItemId, int iSubItemId, DateTime dtStart, DateTime dtCheckOut, int iOrderId_ToIgnore)
        {
            int iReservationLineId_ToIgnore = 0;
            return Get(iItemId, iSubItemId, dtStart, dtCheckOut, iOrderId_ToIgnore, iReservationLineId_ToIgnore);
        }

        /// <summary>
        /// Gets the Vacancies of each individual SUBITEM, for a specific date range.
        /// </summary>
        /// <param name="iItemId"></param>
        /// <param name="iSubItemId"></param>
        /// <param name="dtStart"></param>
        /// <param name="dtCheckOut"></param>
        /// <param name="iOrderId_ToIgnore"></param>
        /// <returns></returns>
        public override CSubItemVacancy Get(short iItemId, int iSubItemId, DateTime dtStart, DateTime dtCheckOut, int iOrderId_ToIgnore, int iReservationLineId_ToIgnore)
        {
            CSubItemVacancy Result = new CSubItemVacancy();
            List<CVacancyEngine_SelectedRoom> SelectedRoomOnFrm = _SelectedRoomOnFrm;
            // Fill clears and rebuilds both matrices, so the lists read below reflect only this
            // call's ignore and form arguments.
            Fill(iItemId, iSubItemId, dtStart, dtCheckOut, iOrderId_ToIgnore, iReservationLineId_ToIgnore, SelectedRoomOnFrm);

            // An unknown sub-item returns a result with iSubItemId 0 and null Rooms.
            if (_SubItems.ContainsKey(iSubItemId))
            {
                int iOcc = 0;
                int iQty = _SubItems[iSubItemId].iQty;
                if (_Matrix.ContainsKey(iSubItemId))
                {
                    iOcc = _GetOcc(_Matrix[iSubItemId], dtStart, dtCheckOut, false);
                }
                else
                {
                    // A sub-item with no bookings has no list, so Fill gave it no statuses; only a
                    // Close day is checked here, which marks it full.
                    for (DateTime dt = dtStart.Date; dt < dtCheckOut.Date; dt = dt.AddDays(1))
                    {
                        if (_ItemOverBooking.ContainsKey(dt))
                        {
                            if (_ItemOverBooking[dt].iStatus == (int)eOverBooking_t.Close)
                            {
                                iOcc = 10000;
                            }
                        }
                    }
                }
                Result.iSubItemId = iSubItemId;
                // Example: iQty 5 with peak occupancy 3 gives 2, while a Close status gives 10000
                // occupied and so 0.
                Result.iVacancy = iQty > iOcc ? iQty - iOcc : 0;

                Result.Rooms = new List<KeyVacancyPair>();

                foreach (bxtblSIRoomsNames Room in _Rooms.Values)
                {
                    if (Room.iSubItemId == iSubItemId)
                    {
                        KeyVacancyPair _NewRoomVacancy = new KeyVacancyPair();
                        _NewRoomVacancy.iPK = Room.iRoomId;

                        iOcc = 0;
                        if (_RoomsMatrix.ContainsKey(Room.iRoomId))
                        {
                            // Rooms ignore overbooking; any occupancy in the span marks the room
                            // taken (0), otherwise it is free (1).
                            iOcc = _GetOcc(_RoomsMatrix[Room.iRoomId], dtStart, dtCheckOut, true);
                        }
                        _NewRoomVacancy.iVacancy = iOcc > 0 ? 0 : 1;
                        Result.Rooms.Add(_NewRoomVacancy);
                    }
                }

            }
            return Result;
        }
        #endregion PUBLIC METHODS
        #region PRIVATE METHODS
        /// <summary>
        /// Returns the largest per-node count over [dtStart, dtCheckOut). Both bounds are inserted
        /// first so the walk starts and stops on exact nodes; this adds nodes without changing the
        /// occupancy they describe. Example: nodes with counts 1, 3 and 2 in the span give 3.
        /// </summary>
        private int _GetOcc(CVacancyNode Curr, DateTime dtStart, DateTime dtCheckOut, bool bIgnoreOverBookingStatus)
        {
            //This function calculates the number of occupations with the specified date range for the specified linked list matrix.
            //for example, is a room is occupied twice in that date range, and has a capacity of 1, then we will get 2 occupations (of a total of 1).
            if (dtStart >= dtCheckOut) //Sanity check, we do not allow search range to span zero or under zero days
            {
                return 0;
            }

            MakeSureDateTimeExists(Curr, dtStart);
            MakeSureDateTimeExists(Curr, dtCheckOut);
            int iMax;
            iMax = 0;

            //Make sure that the LinkedList pointer is on the dtStart
            while (Curr.dt != dtStart)
            {
                Curr = Curr.Next;
            }
            while (dtCheckOut > Curr.dt)
            {

                int iOcc = Curr.iRooms;
                // With overbooking honoured, Open counts as 0 occupied and Close as 10000; any
                // other status keeps the raw count.
                if (bIgnoreOverBookingStatus == false)
                {
                    switch (Curr.eOverBooking)
                    {
                        //Currently allowing it
                        case eOverBooking_t.Open:
                            iOcc = 0;
                            break;
                        case eOverBooking_t.Close:
                            iOcc = 10000;
                            break;
                        default:
                            break;
                    }
                }
                iMax = Math.Max(iMax, iOcc);

                Curr = Curr.Next;
            }

            return iMax;
        }

        #endregion PRIVATE METHODS

        //Another function to fill DATA into the LinkedList Matrix
        private bool Fill(short iItemId, DateTime dtStart, DateTime dtCheckOut, int iOrderId_ToIgnore, int iReservationLineId_ToIgnore, List<CVacancyEngine_SelectedRoom> SelectedRoomOnFrm)
        {
            int iSubItemId = 0;
            return Fill(iItemId, iSubItemId, dtStart, dtCheckOut, iOrderId_ToIgnore, iReservationLineId_ToIgnore, SelectedRoomOnFrm);
        }

        //This function refills the matrix with new data.
        private bool Fill(short iItemId, int iSubItemId, DateTime a_dtStart, DateTime a_dtCheckOut,
            int iOrderId_ToIgnore, int iReservationLineId_ToIgnore, List<CVacancyEngine_SelectedRoom> SelectedRoomOnFrm)
        {
            bool bRoomAdded = true;
            try
            {
                // Only the loaded dataset is cached, never the lists, so both matrices start empty
                // on every fill.
                _Matrix.Clear();
                _RoomsMatrix.Clear();
                bRoomAdded = FillDataSets(iItemId, iSubItemId, a_dtStart, a_dtCheckOut);
                int iCountRecords = _dsResLines.Tables[0].Rows.Count;
                eOverBooking_t BaseStatus = eOverBooking_t.Default_Open_CloseForOverBooking;
                foreach (DataRow dr in _dsResLines.Tables[0].Rows)
                {
                    iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    bool bInsert = true;
                    // Without a line id, every line of iOrderId_ToIgnore is skipped, so with both
                    // ids 0, lines whose iOrderId is 0 are skipped. With a line id, only that line
                    // is skipped and the order id is not checked.
                    if (iReservationLineId_ToIgnore == 0 && iOrderId_ToIgnore == Convert.ToInt32(dr["iOrderId"]))
                    {
                        bInsert = false;
                    }
                    else
                    {
                        if (iReservationLineId_ToIgnore != 0 && iReservationLineId_ToIgnore == Convert.ToInt32(dr["iLineId"]))
                        {
                            bInsert = false;
                        }
                    }
                    if (bInsert)
                    {
                        // Only active, uncancelled reservation lines occupy rooms.
                        if (Convert.ToInt16(dr["iLineType"]) == (short)EldeTro.eOrderLineType_t.Reservation)
                        {
                            if (Convert.ToInt16(dr["iStatus"]) == (short)eDbRowStatus_t.Active)
                            {
                                if (Convert.ToInt16(dr["iLineStatus"]) == (short)RalteRia.Data.eResLineStatus.Line_Not_Canceled)
                                {
                                    DateTime dtStart = Convert.ToDateTime(dr["dtStart"]).Date;
                                    DateTime dtEnd = Convert.ToDateTime(dr["dtEnd"]).Date;
                                    DateTime dtCheckOut;
                                    // dtEnd is the last night, so checkout falls on the next day:
                                    // start day D and end day D+2 occupy D 15:00 to D+3 11:00 with
                                    // the default times. An end before the start puts checkout on
                                    // the start day, before check-in, so nothing is raised.
                                    if (dtEnd < dtStart)
                                    {
                                        dtCheckOut = dtStart;
                                    }
                                    else
                                    {
                                        dtCheckOut = dtEnd.AddDays(1);
                                    }
                                    string sCheckInTime = dr.IsNull("sCheckInTime") ? "" : dr["sCheckInTime"].ToString();
                                    string sCheckOutTime = dr.IsNull("sCheckOutTime") ? "" : dr["sCheckOutTime"].ToString();
                                    if (string.IsNullOrEmpty(sCheckInTime))
                                    {
                                        sCheckInTime = "15:00";
                                    }
                                    if (string.IsNullOrEmpty(sCheckOutTime))
                                    {
                                        sCheckOutTime = "11:00";
                                    }
                                    try
                                    {
                                        // Date and time are joined as text and parsed back, so
                                        // both steps follow the current culture's date format; the
                                        // span is clipped to the query range, but a parse failure
                                        // falls back to the default time and skips that clip.
                                        dtStart = Convert.ToDateTime(dtStart.ToShortDateString() + " " + sCheckInTime);
                                        if (dtStart < a_dtStart)
                                            dtStart = a_dtStart;
                                    }
                                    catch
                                    {
                                        sCheckInTime = "15:00";
                                        dtStart = Convert.ToDateTime(dtStart.ToShortDateString() + " " + sCheckInTime);
                                    }
                                    try
                                    {
                                        dtCheckOut = Convert.ToDateTime(dtCheckOut.ToShortDateString() + " " + sCheckOutTime);
                                        if (dtCheckOut > a_dtCheckOut)
                                            dtCheckOut = a_dtCheckOut;
                                    }
                                    catch
                                    {
                                        sCheckOutTime = "11:00";
                                        dtCheckOut = Convert.ToDateTime(dtCheckOut.ToShortDateString() + " " + sCheckOutTime);
                                    }


                                    // Each line takes one unit, except in a dorm sub-item, where
                                    // it takes adults plus children.
                                    short iAdults = 0;
                                    short iChilds = 1;
                                    short iQty = 1;
                                    if (_SubItems[iSubItemId].bDorm)
                                    {
                                        iAdults = Convert.ToInt16(dr["iAdults"]);
                                        iChilds = Convert.ToInt16(dr["iChilds"]);
                                        iQty = (short)(iAdults + iChilds);
                                    }

                                    // The room list is updated only when the sub-item insert
                                    // succeeded and the line names a room.
                                    bRoomAdded = InsToMatrix(Convert.ToInt32(dr["iSubItemId"]), iQty, dtStart, dtCheckOut);
                                    if (bRoomAdded)
                                    {
                                        if (Convert.ToInt32(dr["iRoomId"]) > 0)
                                        {
                                            bRoomAdded = InsToRoomMatrix(Convert.ToInt32(dr["iRoomId"]), dtStart, dtCheckOut);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                if (SelectedRoomOnFrm != null)
                {
                    // Form selections are clipped to the query range and added with their own
                    // iQty.
                    foreach (CVacancyEngine_SelectedRoom _SelectedRoomOnFrm in SelectedRoomOnFrm)
                    {
                        DateTime dtStart = (_SelectedRoomOnFrm.dtCheckIn < a_dtStart ? a_dtStart : _SelectedRoomOnFrm.dtCheckIn);
                        DateTime dtCheckOut = (_SelectedRoomOnFrm.dtCheckOut > a_dtCheckOut ? a_dtCheckOut : _SelectedRoomOnFrm.dtCheckOut);
                        int iQty = _SelectedRoomOnFrm.iQty;

                        bRoomAdded = InsToMatrix(_SelectedRoomOnFrm.iSubItemId, iQty, dtStart, dtCheckOut);
                        if (bRoomAdded)
                        {
                            if (_SelectedRoomOnFrm.iRoomId > 0)
                            {
                                bRoomAdded = InsToRoomMatrix(_SelectedRoomOnFrm.iRoomId, dtStart, dtCheckOut);
                            }
                        }
                    }
                }
                BaseStatus = eOverBooking_t.Default_Open_CloseForOverBooking;
                // Walks each calendar day from the start date through the checkout date inclusive;
                // a day with no overbooking row keeps the default status.
                for (DateTime dt = a_dtStart.Date; dt < a_dtCheckOut.Date.AddDays(1); dt = dt.AddDays(1))
                {
                    eOverBooking_t OverBookingStatus = BaseStatus;
                    if (_ItemOverBooking.ContainsKey(dt))
                    {
                        OverBookingStatus = (eOverBooking_t)_ItemOverBooking[dt].iStatus;
                    }
                    foreach (KeyValuePair<int, CVacancyNode> kvp in _Matrix)
                    {
                        // Close applies to every sub-item that has a list, and Open only to those
                        // with bAllowOverBooking. A midnight node is added when the list has none
                        // on that date, so the status has a node to sit on.
                        if (OverBookingStatus == eOverBooking_t.Close ||
                            (OverBookingStatus == eOverBooking_t.Open && _SubItems[kvp.Key].bAllowOverBooking == true))
                        {
                            if (!IsDateExists(kvp.Value, dt))
                            {
                                MakeSureDateTimeExists(kvp.Value, dt);
                            }
                            Set_eOverBooking(kvp.Value, dt, OverBookingStatus);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failed fill is thrown on, so no vacancy is reported from a partly filled
                // matrix.
                throw;
            }
            return bRoomAdded;
        }
        /// <summary>
        /// Reloads when item, start or checkout differ, or when the last load was for a different
        /// sub-item other than 0. Overbooking rows are requested from the start date to the day
        /// before checkout, and any exception gives false.
        /// </summary>
        private bool FillDataSets(short iItemId, int iSubItemId, DateTime a_dtStart, DateTime a_dtCheckOut)
        {
            bool bRoomAdded = true;
            try
            {
                if (iItemId == _iLastFill_ItemId && a_dtStart == _dtLastFill_Start && a_dtCheckOut == _dtLastFill_End)
                {
                    if (_iLast_iSubItemId == 0 || iSubItemId == _iLast_iSubItemId)
                    {
                        return bRoomAdded;
                    }
                }
                _iLastFill_ItemId = iItemId;
                _iLast_iSubItemId = iSubItemId;
                _dtLastFill_Start = a_dtStart;
                _dtLastFill_End = a_dtCheckOut;
                _ItemOverBooking = _DBInterface.ItemOverBooking(iItemId, a_dtStart.Date, a_dtCheckOut.AddDays(-1).Date);
                // Sub-items and rooms are fetched once per engine instance.
                if (_SubItems == null)
                {
                    _SubItems = _DBInterface.SubItems(iItemId);
                }
                if (_Rooms == null)
                {
                    _Rooms = _DBInterface.tblSIRoomsNames(iItemId, 0);
                }
                _dsResLines = _DBInterface.dsResLines(iItemId, iSubItemId, a_dtStart, a_dtCheckOut);
            }
            catch
            {
                bRoomAdded = false;
            }
            return bRoomAdded;
        }
        /// <summary>
        /// Same as InsToMatrix but for _RoomsMatrix, always adding 1 per booking.
        /// </summary>
        private bool InsToRoomMatrix(int iRoomId, DateTime dtStart, DateTime dtCheckOut)
        {
            bool bRoomAdded = true;
            try
            {
                if (!_RoomsMatrix.ContainsKey(iRoomId))
                {
                    _RoomsMatrix.Add(iRoomId, null);
                }
                CVacancyNode Root = _RoomsMatrix[iRoomId];
                if (Root == null)
                {
                    Root = new CVacancyNode(dtStart);
                    _RoomsMatrix[iRoomId] = Root;
                }

                bRoomAdded = MakeSureDateTimeExists(Root, dtStart);
                if (bRoomAdded == true)
                {
                    bRoomAdded = MakeSureDateTimeExists(Root, dtCheckOut);
                }

                if (bRoomAdded == true)
                {
                    bRoomAdded = RaiseVacancyByOne_Range(_RoomsMatrix[iRoomId], 1, dtStart, dtCheckOut);
                }
                return bRoomAdded;
            }
            catch
            {
                bRoomAdded = false;
            }
            return bRoomAdded;
        }
    }
}
