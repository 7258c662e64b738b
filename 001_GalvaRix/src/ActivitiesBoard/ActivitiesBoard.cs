/*
 * Builds an activities board: a grid with one row group per active activity type and per booked
 * room, and columns that are time slots in the daily view or days otherwise, then fills its cells
 * from booked activities. Get stores the query in _Params and runs _Fill. _Fill calls
 * FillEmptyBoard to create headers, lines and blank cells, then FillBoard to place each valid
 * activity, then sets how many rows each header shows. Both steps read one cached activity list
 * through _lstActivities, and the range of that list widens the grid via _dtMin_Start and
 * _dtMax_End. Clashes and unplaceable activities go to Warnings, and a failure latches bStatus to
 * false and leaves a step trace in sErrMsg.
 */
using RalteRia.Data.Cache;
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Request;
using RalteRia.Data.Response;
using System;
using System.Collections.Generic;
using System.Linq;


namespace GalvaRix.ActivitiesBoard
{
    /// <summary>
    /// Holds one board per instance. Each Get rebuilds it in place, so the dictionary handed back
    /// is the same object every time, and the next Get clears and refills it.
    /// </summary>
    public   class ActivitiesBoard
    {

        /// <summary>
        /// Source of every lookup made here: activity types, activities, add-on lines,
        /// reservations, orders, clients, workers and translated texts.
        /// </summary>
        BCDBInterface _DBInterface;
        /// <summary>
        /// Query state. Get sets the item, date, period and department, and the constructor sets
        /// the language. dtStart, dtEnd, iActvInterval and bHeadOffice are only read in this class.
        /// </summary>
        ActivitiesBoard_Params _Params;

        /// <summary>
        /// Board rows keyed by ActvKey. Typed activities use (activity item, activity id) and room
        /// rows use (room id, sub-item id).
        /// </summary>
        Dictionary<ActvKey, CActvBoardLineHeader> _lstBoardActivities;
        List<bxActivitiesTypes> _ActivitiesTypes;
        /// <summary>
        /// Holds messages for double bookings and for activities with no row. It is cleared at the
        /// start of each fill.
        /// </summary>
        List<string> _Warnings;
        /// <summary>
        /// Cached activity list behind _lstActivities. It stays valid for the start date, end and
        /// item saved in the fields below.
        /// </summary>
        List<bxActivities> __lstActivities;

        /// <summary>
        /// Starts true and is only ever set to false, so after one failed fill it stays false for
        /// this instance.
        /// </summary>
        bool _bStatus = true;
        /// <summary>
        /// Exception texts are appended to this with a leading separator. _Fill overwrites it with
        /// its step trace whenever a fill fails.
        /// </summary>
        string _sErrMsg = "";
        /// <summary>
        /// Cache key for __lstActivities: the start date (date part only), the full end time and
        /// the item id.
        /// </summary>
        DateTime __dtLast_lstActivities;
        DateTime __dtLastEnd_lstActivities;
        short __iLastItemId_lstActivities;


        /// <summary>
        /// The language is kept in _Params and is used for every Translate and Msg call.
        /// </summary>
        public ActivitiesBoard(BCDBInterface DBInterface, eLang_t eLang)
        {
            _DBInterface = DBInterface;
            _Params = new ActivitiesBoard_Params(_DBInterface);
            _Params.eLang = eLang;
        }

        /// <summary>
        /// Copies the query into _Params before filling, because every later step reads it from
        /// there. Returns null when the fill fails. On success it returns _lstBoardActivities
        /// itself, not a copy.
        /// </summary>
        public Dictionary<ActvKey, CActvBoardLineHeader> Get(short iItemId, DateTime dtDate, ePeriod_t ePeriod, short iDeptId)
        {
            _Params.iItemId = iItemId;
            _Params.dtDate = dtDate;
            _Params.ePeriod = ePeriod;
            _Params.iDeptId = iDeptId;

            bool bStatus = _Fill();

            if (!bStatus) { _bStatus = bStatus; }

            return !bStatus ? null : _lstBoardActivities;
        }

        /// <summary>
        /// Builds column headers, one per hour, each listing the minute labels of the slots in that
        /// hour. Only iItemId is written to _Params here. The slots therefore span whatever
        /// dtStart, dtEnd and iActvInterval _Params currently reports, without the widening by
        /// _dtMin_Start and _dtMax_End that the grid rows get.
        /// </summary>
        public List<BCActvBoard_Header> GetHeader(short iItemId, DateTime dtDate, ePeriod_t ePeriod)
        {

            List<BCActvBoard_Header> lstHeader = new List<BCActvBoard_Header>();
            int iHour = -1;
            BCActvBoard_Header Header = null;

            _Params.iItemId = iItemId;
            // Example: dtStart 08:00, dtEnd 10:00 and interval 30 give slots 08:00, 08:30, 09:00
            // and 09:30. The end itself is excluded.
            for (DateTime dtSlot = _Params.dtStart; dtSlot < _Params.dtEnd; dtSlot = dtSlot.AddMinutes(_Params.iActvInterval))
            {
                // A new header starts whenever the hour changes. The slots above yield two
                // headers, 08:00 and 09:00, each with minutes "00" and "30".
                if (iHour != dtSlot.Hour)
                {
                    Header = new BCActvBoard_Header();
                    Header.sdtDate = dtSlot.ToString("yyyy-MM-dd HH:mm");
                    Header.sDate = dtSlot.ToString("dd/MM/yyyy");
                    Header.sHour = dtSlot.ToString("HH:00");
                    Header.wd = "";
                    iHour = dtSlot.Hour;
                    Header.iIntervalsInHour = 1;

                    // Intervals other than 10, 15 and 30 keep iIntervalsInHour at 1.
                    switch (_Params.iActvInterval)
                    {
                        case 10:
                            Header.iIntervalsInHour = 6;
                            break;
                        case 15:
                            Header.iIntervalsInHour = 4;
                            break;
                        case 30:
                            Header.iIntervalsInHour = 2;
                            break;
                    }

                    lstHeader.Add(Header);
                }

                if (Header.Minutes == null)
                {
                    Header.Minutes = new List<string>();
                }

                Header.Minutes.Add(dtSlot.ToString("mm"));

            }
            return lstHeader;



        }

        /// <summary>
        /// Never returns null. Before the first fill it returns a fresh empty list; afterwards it
        /// returns the live list, which the next fill clears.
        /// </summary>
        public List<string> Warnings
        {
            get
            {
                return _Warnings != null ? _Warnings : new List<string>();
            }
        }

        public bool bStatus
        {
            get
            {
                return _bStatus;
            }
        }

        public string sErrMsg
        {
            get
            {
                return _sErrMsg;
            }
        }

        /// <summary>
        /// Runs the two fill steps in order, because FillBoard writes into cells that
        /// FillEmptyBoard created, and then sets iRowDisplay on each row header. Returns false if
        /// either step or the row count throws or fails.
        /// </summary>
        bool _Fill()
        {
            bool bStatus = true;

            string sLog = "";

            try
            {
                // Warnings are reset per fill so they describe only the current board.
                if (_Warnings == null)
                {
                    _Warnings = new List<string>();
                }
                else
                {
                    _Warnings.Clear();
                }
                bStatus = FillEmptyBoard();
                // sLog records each step's result, for example " * FillEmptyBoard: True *
                // FillBoard: False". On failure this trace becomes sErrMsg.
                sLog = sLog + " * FillEmptyBoard: " + bStatus.ToString();
                if (bStatus)
                {
                    bStatus = FillBoard();
                    sLog = sLog + " * FillBoard: " + bStatus.ToString();
                }

                if (bStatus)
                {
                    foreach (var lstItem in _lstBoardActivities.Values)
                    {
                        // A header with up to three lines, or with no line list, shows iQty rows.
                        if (lstItem.lstLines == null || lstItem.iQty <= 3)
                        {
                            ((BCActvBoardLineHeader)lstItem).iRowDisplay = lstItem.iQty;
                        }
                        else
                        {
                            bool bEmpty = false;
                            int i = 2;
                            while ((i < lstItem.lstLines.Count) && !bEmpty)
                            {
                                bEmpty = lstItem.lstLines[i++].bEmpty;
                            }

                            ((BCActvBoardLineHeader)lstItem).iRowDisplay = i ;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                bStatus = false;
                _sErrMsg += " , Exception._Fill: " + ex.Message;
            }

            // The step trace replaces any exception text that the steps appended, so sErrMsg shows
            // which step returned false.
            if (!bStatus)
            {
                _bStatus = false;
                _sErrMsg = sLog;
            }

            return bStatus;

        }

        /// <summary>
        /// Rebuilds the empty grid. It makes one header per active activity type, filtered by
        /// department unless iDeptId is -1, and one per booked room, each with iQty lines and one
        /// blank cell per column on each line. The column layout must match FillBoard's index
        /// arithmetic: daily columns start at _dtMin_Start in iActvInterval steps, and other
        /// periods have one column per day.
        /// </summary>
        bool FillEmptyBoard()
        {
            bool bStatus = true;

            try
            {
                // Reading these properties loads or refreshes the cached activity list. It also
                // widens the grid to cover activities that start before dtStart on its day or end
                // after dtEnd on the board date.
                DateTime dtMin_Start = _dtMin_Start;
                DateTime dtMax_End = _dtMax_End;

                if (_lstBoardActivities == null)
                {
                    _lstBoardActivities = new Dictionary<ActvKey, CActvBoardLineHeader>();
                }
                else
                {
                    // The dictionary is cleared rather than replaced, so one that a caller got
                    // from an earlier Get is emptied here.
                    _lstBoardActivities.Clear();

                }

                _ActivitiesTypes = _DBInterface.ActivitiesTypes(_Params.iItemId).Values.ToList();

                if (_Params.iDeptId == -1)
                {
                    _ActivitiesTypes = _ActivitiesTypes.Where(t => t.bActive).ToList();

                }
                else
                {
                    _ActivitiesTypes = _ActivitiesTypes.Where(t => t.bActive && t.iDeptId  == _Params.iDeptId ).ToList();

                }

                _ActivitiesTypes = _ActivitiesTypes.OrderBy(t => t.iSort).ThenBy(t => t.sDesc).ToList();

                // i is shared with the room rows below, so the even/odd striping continues across
                // both groups. The first row is even.
                int i = 0;

                foreach (var lstItem in _ActivitiesTypes)
                {
                    bool bIsEven;

                    Math.DivRem(i++, 2, out int iRem);
                    bIsEven = iRem == 0;

                    CActvBoardLineHeader actvHeader = new CActvBoardLineHeader()
                    {
                        lstLines = new List<CActvBoardLine>(),
                        iItemId = lstItem.iItemId,
                        iActivityItemId = lstItem.iItemId,
                        iActivityId = lstItem.iActivityId,
                        sDesc = lstItem.sDesc,
                        iQty = lstItem.iQty,
                        iSubItemId = 0,
                        iRoomId = 0,
                        bIsEven = bIsEven
                    };

                    // Types with a positive id are keyed by item and id. Any other type gets the
                    // key (0, 0), since iRoomId and iSubItemId are set to 0 above, so a second
                    // such type makes Dictionary.Add throw and the step return false.
                    if (actvHeader.iActivityId > 0)
                    {
                        _lstBoardActivities.Add(new ActvKey(actvHeader.iActivityItemId, (int)actvHeader.iActivityId), actvHeader);

                    }
                    else
                    {
                        _lstBoardActivities.Add(new ActvKey(actvHeader.iRoomId, actvHeader.iSubItemId), actvHeader);

                    }

                    // A type with iQty of 0 or less gets a header with no lines.
                    for (int j = 0; j < lstItem.iQty; j++)
                    {
                        CActvBoardLine actvLine = new CActvBoardLine()
                        {
                            lstActvBoardCells = new List<BCActvBoardCell>(),
                            iQtyLine = Convert.ToInt16(j),
                        };

                        actvHeader.lstLines.Add(actvLine);

                        if (_Params.ePeriod == ePeriod_t.Daily)
                        {
                            // Daily view: one cell per interval, with the end excluded. Example:
                            // 07:30 to 10:00 at 30 minutes gives 5 cells, 07:30 through 09:30.
                            for (DateTime dt = dtMin_Start; dt < dtMax_End; dt = dt.AddMinutes(_Params.iActvInterval))
                            {
                                CActvBoardCell actvCell = new CActvBoardCell();

                                actvLine.lstActvBoardCells.Add(actvCell);
                                actvCell.iHour = dt.Hour;
                                actvCell.iMinutes = dt.Minute;

                            }
                        }
                        else
                        {
                            // Other periods: one cell per day with both ends included, so the 1st
                            // to the 7th gives 7 cells.
                            for (DateTime dt = dtMin_Start; dt <= dtMax_End; dt = dt.AddDays(1))
                            {
                                CActvBoardCell actvCell = new CActvBoardCell();
                                actvLine.lstActvBoardCells.Add(actvCell);
                                actvCell.iHour = dt.Hour;
                                actvCell.iMinutes = dt.Minute;

                            }

                        }
                    }
                }

                // Room rows come from activities with id -1 and status 1, fetched for dtDate
                // directly rather than from the cached range list.
                List<bxActivities> _lstActivities = _DBInterface.Activities(_Params.iItemId, _Params.dtDate).Where(item => (item.iStatus == 1) && (item.iActivityId == -1)).ToList();
                 

                foreach (var item in _lstActivities)
                {
                    if (item.iActivityId == -1)
                    {
                        bxAdds Add = _DBInterface.Adds(_Params.iItemId, item.iAddsLineId);

                        bxReservations Reservation = null;
                        // A room row is added only when the add-on line and its reservation line
                        // both exist and both have status and line status 1.
                        bool bContinue = Add != null && Add.iLineStatus == 1 && Add.iStatus == 1;

                        if (bContinue)
                        {
                            Reservation = _DBInterface.ResLine(_Params.iItemId, Add.iReservationLineId);

                            bContinue = Reservation != null && Reservation.iLineStatus == 1 && Reservation.iStatus == 1;
                        }

                        if (bContinue)
                        {
                            // The sub-item comes from the reservation and gives the row its name.
                            bxSubItems SubItem = _DBInterface.SubItems(_Params.iItemId, Reservation.iSubItemId);

                            bxtblSIRoomsNames RoomName = null;

                            // The room name is looked up only for a positive room id. Without one,
                            // the description is the sub-item name alone.
                            if (Reservation.iRoomId > 0)
                            {
                                RoomName = _DBInterface.tblSIRoomsNames(_Params.iItemId, Reservation.iRoomId)[Reservation.iRoomId];

                            }

                            bool bIsEven;

                            Math.DivRem(i++, 2, out int iRem);
                            bIsEven = iRem == 0;

                            // A quantity of 0 is raised to 1, so each room row has at least one
                            // line.
                            CActvBoardLineHeader actvHeader1 = new CActvBoardLineHeader()
                            {
                                lstLines = new List<CActvBoardLine>(),
                                iItemId = Add.iItemId,
                                iActivityItemId = Add.iItemId,
                                iActivityId = item.iActivityId,
                                sDesc = SubItem.sName + (Reservation.iRoomId > 0 ? " - " + RoomName.sRoomName : ""),
                                iQty = (item.iQty == 0 ? Convert.ToInt16(1) : item.iQty),

                                iSubItemId = Reservation.iSubItemId,
                                iRoomId = Reservation.iRoomId,
                                bIsEven = bIsEven
                            };

                            if (actvHeader1.iActivityId > 0)
                            {
                                _lstBoardActivities.Add(new ActvKey(actvHeader1.iActivityItemId, (int)actvHeader1.iActivityId), actvHeader1);

                            }
                            else
                            {
                                // When the room already has a row, the earlier header is replaced
                                // by this new one, which has one line more than this activity's
                                // quantity, and the earlier header's lines are dropped. Example:
                                // two activities of quantity 1 on the same room leave one header
                                // of quantity 2.
                                if (_lstBoardActivities.ContainsKey(new ActvKey(actvHeader1.iRoomId, actvHeader1.iSubItemId)))
                                {
                                    actvHeader1.iQty += 1;
                                    _lstBoardActivities[new ActvKey(actvHeader1.iRoomId, actvHeader1.iSubItemId)] = actvHeader1;
                                }
                                else
                                {

                                    _lstBoardActivities.Add(new ActvKey(actvHeader1.iRoomId, actvHeader1.iSubItemId), actvHeader1);
                                }

                            }

                            // Lines and cells are built after the dictionary update, so they
                            // belong to the header that is now stored.
                            for (int j = 0; j < actvHeader1.iQty; j++)
                            {
                                CActvBoardLine actvLine = new CActvBoardLine()
                                {
                                    lstActvBoardCells = new List<BCActvBoardCell>(),
                                    iQtyLine = Convert.ToInt16(j),
                                };

                                actvHeader1.lstLines.Add(actvLine);

                                if (_Params.ePeriod == ePeriod_t.Daily)
                                {
                                    for (DateTime dt = dtMin_Start; dt < dtMax_End; dt = dt.AddMinutes(_Params.iActvInterval))
                                    {
                                        CActvBoardCell actvCell = new CActvBoardCell();

                                        actvLine.lstActvBoardCells.Add(actvCell);
                                        actvCell.iHour = dt.Hour;
                                        actvCell.iMinutes = dt.Minute;

                                    }
                                }
                                else
                                {
                                    for (DateTime dt = dtMin_Start; dt <= dtMax_End; dt = dt.AddDays(1))
                                    {
                                        CActvBoardCell actvCell1 = new CActvBoardCell();
                                        actvLine.lstActvBoardCells.Add(actvCell1);
                                        actvCell1.iHour = dt.Hour;
                                        actvCell1.iMinutes = dt.Minute;

                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bStatus = false;
                _sErrMsg += " , Exception.FillEmptyBoard: " + ex.Message;
            }

            return bStatus;

        }

        List<bxActivities> _lstActivities
        {
            get
            {
                // The activity list is cached by item, start date and end, and refetched when any
                // of them changes. For a head office, the lists of all its child items are appended
                // together.
                if (__lstActivities == null || __dtLast_lstActivities != _Params.dtStart.Date || __iLastItemId_lstActivities != _Params.iItemId || __dtLastEnd_lstActivities != _Params.dtEnd)
                {
                    // In the head office case only the sons' activities are fetched, not those of
                    // the head office item itself.
                    if (_Params.bHeadOffice)
                    {
                        __lstActivities = new List<bxActivities>();
                        foreach (var Items in _DBInterface.Item(_Params.iItemId).Sons.Values)
                        {
                            if (__lstActivities == null)
                            {
                                __lstActivities = _DBInterface.Activities(Items.iItemId, _Params.dtStart, _Params.dtEnd);
                            }
                            else
                            {
                                foreach (var Hotel in _DBInterface.Activities(Items.iItemId, _Params.dtStart, _Params.dtEnd))
                                {
                                    __lstActivities.Add(Hotel);
                                }

                            }
                        }
                    }
                    else
                    {
                        __lstActivities = _DBInterface.Activities(_Params.iItemId, _Params.dtStart, _Params.dtEnd);
                    }
                    // The key is saved only after a fetch succeeds, so a fetch that throws leaves
                    // the old key and the next read tries again.
                    __dtLast_lstActivities = _Params.dtStart.Date;
                    __dtLastEnd_lstActivities = _Params.dtEnd;
                    __iLastItemId_lstActivities = _Params.iItemId;
                }

                // The filtered list is written back into the cache, so every reader, including
                // repeated reads, sees only status 1 entries.
                __lstActivities = __lstActivities.Where(item => (item.iStatus == 1)).ToList();
                return __lstActivities;
            }
        }

        /// <summary>
        /// Returns the earliest start among cached activities that begin on dtStart's calendar day
        /// before dtStart; starts on other days are ignored. Example: dtStart 08:00 and an activity
        /// from 07:40 the same day give 07:40, unrounded, so the daily columns are then aligned to
        /// 07:40. The value is recomputed on every read.
        /// </summary>
        DateTime _dtMin_Start
        {
            get
            {
                DateTime dtMin_Start = _Params.dtStart;

                foreach (var lstItem in _lstActivities)
                {
                    if (lstItem.dtStart.Date == dtMin_Start.Date && lstItem.dtStart < dtMin_Start)
                    {
                        dtMin_Start = lstItem.dtStart;

                    }
                }

                return dtMin_Start;
            }
        }

        /// <summary>
        /// Returns the latest end among cached activities that end after dtEnd, rounded up to the
        /// next whole hour by stepping one minute at a time. Example: dtEnd 20:00 and an activity
        /// ending at 21:20 give 22:00, while an end of 21:00 stays 21:00.
        /// </summary>
        DateTime _dtMax_End
        {
            get
            {
                DateTime dtMax_End = _Params.dtEnd;

                foreach (var lstItem in _lstActivities)
                {
                    if (lstItem.dtEnd.Date == _Params.dtDate.Date && lstItem.dtEnd > dtMax_End) // No sense to calculate dtMax_End if dtDate is not screen dtDate
                    {
                        dtMax_End = lstItem.dtEnd;
                        while (dtMax_End.Minute != 0)
                        {
                            dtMax_End = dtMax_End.AddMinutes(1); ;

                        }
                    }
                }

                return dtMax_End;
            }
        }
        /// <summary>
        /// Places each valid activity into the grid. It first asks the DB interface for the
        /// reservation headers and add-on lines of the range. It then walks activities longest
        /// first, checks the add-on, reservation and order behind each one, gathers display data
        /// and writes cells. In the daily view it uses one cell per slot on the first free line; in
        /// other views it keeps a per-day tally on the row's first line.
        /// </summary>
        bool FillBoard()
        {
            bool bStatus = true;
            Dictionary<int, bxActivitiesTypes> dicActivitiesTypes = null;

            try
            {
                // Head office: the preload calls run for each son only when dtStart equals dtEnd,
                // and their return values are not used here.
                if (_Params.bHeadOffice)
                {
                    foreach (var Items in _DBInterface.Item(_Params.iItemId).Sons.Values)
                    {
                        if (_Params.dtStart == _Params.dtEnd)
                        {
                            _DBInterface.ResHeader(Items.iItemId, _Params.dtDate);
                            _DBInterface.Adds(Items.iItemId, _Params.dtDate);
                        }

                    }
                    dicActivitiesTypes = _DBInterface.ActivitiesTypes(_Params.iItemId);

                }
                else
                {
                    // Single-day check: the same date, or an end at exactly midnight on the next
                    // day. Example: Mon 00:00 to Tue 00:00 takes this branch, while Mon to Sun
                    // takes the loop and calls Adds once per day with both ends included.
                    if (_Params.dtStart.Date == _Params.dtEnd.Date || (_Params.dtStart.Date.AddDays(1) == _Params.dtEnd.Date && _Params.dtEnd.Hour == 0 && _Params.dtEnd.Minute == 0))
                    {
                        _DBInterface.ResHeader(_Params.iItemId, _Params.dtDate);
                        _DBInterface.Adds(_Params.iItemId, _Params.dtDate);

                    }
                    else
                    {
                        for (DateTime dtSlot = _Params.dtStart; dtSlot <= _Params.dtEnd; dtSlot = dtSlot.AddDays(1))
                        {
                            _DBInterface.Adds(_Params.iItemId, dtSlot);
                        }
                    }
                    dicActivitiesTypes = _DBInterface.ActivitiesTypes(_Params.iItemId);


                }
                // Sorted longest first, so long activities claim lines before short ones. The
                // duration counts only the hours and minutes parts of the TimeSpan, so a 25-hour
                // activity sorts as 1 hour.
                var actvsList = _lstActivities.Where(item => (item.iStatus == 1)).ToList().OrderByDescending(item => (item.dtEnd - item.dtStart).Hours*60 + (item.dtEnd - item.dtStart).Minutes).ToList();
                // Here bContinue means skip this activity. In the daily placement below it is
                // reused to mean stop the slot loop.
                bool bContinue = false;

                bxAdds Add = null;
                bxOrders Order = null;
                bxReservations Reservation = null;
                foreach (var lstItem in actvsList)
                {
                    // WhoAmI supplies the item whose client list is used for the client lookup
                    // below.
                    CWhoAmI WhoAmI = _DBInterface.WhoAmI(lstItem.iItemId);
                    
                    Reservation = null;
                    Add = _DBInterface.Adds(lstItem.iItemId, lstItem.iAddsLineId);
                    // Skip when the add-on line is missing or has status or line status 0.
                    bContinue = Add == null || Add.iStatus == 0 || Add.iLineStatus == 0;

                    if (!bContinue)
                    {
                        // The reservation is checked only when the add-on points to one. A lookup
                        // that throws counts as a skip, not a failure.
                        if (Add.iReservationLineId > 0)
                        {
                            try
                            {
                                Reservation = _DBInterface.ResLine(lstItem.iItemId, Add.iReservationLineId);

                                if (Reservation == null || Reservation.iStatus == 0 || Reservation.iLineStatus == 0)
                                {
                                    bContinue = true;

                                }
                            }
                            catch (Exception)
                            {

                                Reservation = null;
                                bContinue = true;
                            }
                        }

                        if (!bContinue)
                        {
                            try
                            {
                                // The order is looked up by order id and line type. Reaching the
                                // placement code means it is non-null with a nonzero status.
                                Order = _DBInterface.ResHeader(lstItem.iItemId, Add.iOrderId, Add.iLineType);

                                if (Order == null || Order.iStatus == 0)
                                {
                                    bContinue = true;

                                }
                            }
                            catch (Exception)
                            {

                                Order = null;
                                bContinue = true;
                            }


                        }
                    }


                    if (!bContinue)
                    {

                        DateTime dtStart;
                        DateTime dtEnd;

                        if (_Params.ePeriod == ePeriod_t.Daily)
                        {
                            dtStart = lstItem.dtStart;
                            dtEnd = lstItem.dtEnd;
                            // For 10- and 15-minute slots, a start off a slot boundary moves 5
                            // minutes later and an end off a boundary moves 5 minutes earlier. If
                            // they then meet, the end is pushed on by one interval. Example at 10
                            // minutes: 09:05 to 09:15 becomes 09:10 to 09:10, then 09:10 to 09:20.
                            if (_Params.iActvInterval == 10 || _Params.iActvInterval == 15)
                            {
                                Math.DivRem(dtStart.Minute, _Params.iActvInterval, out int intRemainder);
                                if (intRemainder > 0)
                                {
                                    dtStart = dtStart.AddMinutes(5);

                                }
                                Math.DivRem(dtEnd.Minute, _Params.iActvInterval, out intRemainder);
                                if (intRemainder > 0)
                                {
                                    dtEnd = dtEnd.AddMinutes(-5);
                                }

                                if (dtStart == dtEnd)
                                {
                                    dtEnd = dtEnd.AddMinutes(_Params.iActvInterval);
                                }
                            }
                        }
                        else
                        {
                            // Non-daily views compare dates only.
                            dtStart = lstItem.dtStart.Date;
                            dtEnd = lstItem.dtEnd.Date;
                        }


                        int iClientId = Order.iClientId;
                        DateTime dtOrderStart;
                        DateTime dtOrderEnd;

                        // Without a reservation line, the stay runs from the order start to its
                        // last night: a start on the 1st with 3 nights gives the 3rd. With a
                        // reservation line, the reservation's dates are used, and its client
                        // replaces the order's when that client id is positive.
                        if (Add.iReservationLineId == 0)
                        {
                            dtOrderStart = Order.dtStart;
                            dtOrderEnd = Order.dtStart.AddDays(Order.iNights - 1);
                        }
                        else
                        {
                            dtOrderStart = Reservation.dtStart;
                            dtOrderEnd = Reservation.dtEnd;

                            if (Reservation.iClientId > 0)
                            {
                                iClientId = Reservation.iClientId;
                            }
                        }


                        int iOrderFlag = Order.iFlag;
                        string sClientName = "";
                        bool bVIP = false;

                        // The client name and VIP flag are read only for the daily view. A client
                        // id of 0 or less shows the translated walk-in text instead.
                        if (_Params.ePeriod == ePeriod_t.Daily)
                        {
                            if (iClientId > 0)
                            {
                                bxClientLight Client = _DBInterface.ClientLight(WhoAmI.iClientsItemId, iClientId);

                                sClientName = Client.sFullName;
                                bVIP = Client.bVIP;

                            }
                            else
                            {
                                sClientName = _DBInterface.Translate("WalkInCustomer", _Params.eLang);
                                bVIP = false;

                            }
                        }

                        string sExtraDesc = "";
                        // Activities with id -1 get type 7, and others take iType from the item's
                        // activity types. A missing type key throws and ends the whole FillBoard
                        // step.
                        short iActivityType = (lstItem.iActivityId == -1 ? Convert.ToInt16(7) : dicActivitiesTypes[(int)lstItem.iActivityId].iType);

                        short iRoomStatus = lstItem.iRoomStatus;
                        string sRemark = lstItem.sRemark;
                        string sAddsRemark = "";
                        string sTreatDesc = "";
                        string sWorkerName = "";
                        string sWorkerColor = "";

                        int iSubItemId = 0;
                        short iRoomId = 0;
                        bool bPaid = false;
                        bool bCoupon = false;
                        bool bCouponRecieved = false;

                        try
                        {
                            sAddsRemark = Add.sRemark;
                        }
                        catch (Exception) { }


                        if (_Params.ePeriod == ePeriod_t.Daily)
                        {
                            // The extra description, sub-item and room are filled only for the
                            // daily view. The room and sub-item choose the room row below.
                            sExtraDesc = _DBInterface.ItemExtrasPriceList(Add.iItemId, (int)Add.iExtraId).sDesc;

                            iSubItemId = (Reservation == null ? 0 : Reservation.iSubItemId);
                            iRoomId = (Reservation == null ? Convert.ToInt16(0) : Reservation.iRoomId);

                            /*-----Paid & Coupon HeadOffices-----*/
                            bxAdds Package = Add;

                            // Coupon state comes from the package header line when this add-on
                            // belongs to a package, and otherwise from the add-on itself.
                            if (Add.iPackageId > 0 && !Add.bIsPackageHeader)
                            {
                                Package = _DBInterface.Adds(Add.iItemId, Add.iPackageParentLineId);
                            }

                            // Bit value 16 in the order flag marks the cell as paid outright.
                            // Otherwise it is paid when the order is paid or priced at 0, and the
                            // package either has no coupon or its coupon was received.
                            if ((Order.iFlag & (Convert.ToInt32(Math.Pow(2, 4)))) > 0)
                            {
                                bPaid = true;
                            }
                            else
                            {
                                bPaid = (Order.bPaid || Order.cPrice == 0m) && ((Package.bCoupon == true && Package.bCouponRecieved == true) || (Package.bCoupon == false));
                            }

                            bCoupon = Package.bCoupon;
                            bCouponRecieved = Package.bCouponRecieved;

                            // Coupon bookings show a '#' before the client name.
                            if (bCoupon) sClientName = "#" + sClientName;
                            string sWColor = "";
                            string sWKuppatNam = "";
                            string sTreatName = "";
                            try
                            {
                                if (lstItem.iTreatId > 0)
                                {
                                    bxActvTreatTypes Treat = _DBInterface.ActvTreatTypes(lstItem.iItemId, lstItem.iTreatId);
                                    sTreatName = Treat.sDesc;
                                }
                            }
                            catch (Exception)
                            {
                                sTreatName = "";
                            }

                            try
                            {
                                if (lstItem.iWorkerId > 0)
                                {
                                    bxServiceWorkers Worker = _DBInterface.ServiceWorkers(lstItem.iItemId, lstItem.iWorkerId);
                                    sWKuppatNam = Worker.sName;

                                }
                            }
                            catch (Exception)
                            {
                                sWKuppatNam = "";
                            }
                            // The worker colour falls back to pink when a worker is set but has no
                            // colour, to red when there is no worker, and to empty when the lookup
                            // throws.
                            try
                            {
                                if (lstItem.iWorkerId > 0)
                                {
                                    bxServiceWorkers Worker = _DBInterface.ServiceWorkers(lstItem.iItemId, lstItem.iWorkerId);
                                    sWColor = Worker.sColor;

                                }

                                if (String.IsNullOrEmpty(sWColor ))
                                {
                                    sWColor = (lstItem.iWorkerId > 0) ? "pink" : "red";

                                }
                            }
                            catch (Exception)
                            {
                                sWColor = "";
                            }
                            sTreatDesc = sTreatName;
                            sWorkerName = sWKuppatNam;
                            sWorkerColor = sWColor;
                        }


                        if (_Params.ePeriod == ePeriod_t.Daily)
                        {
                            // iIndex is the line being tried. It is kept across slots and quantity
                            // units, so an activity only moves down the lines, and a second unit
                            // starts where the first one sits and then moves past it.
                            int iIndex = 0;
                            CActvBoardLineHeader lstActvListBox;
                            try
                            {
                                // The key choice mirrors FillEmptyBoard. A missing row leaves
                                // lstActvListBox null, and the activity is then dropped without a
                                // warning.
                                if (lstItem.iActivityId > 0)
                                {
                                    lstActvListBox = _lstBoardActivities[new ActvKey(lstItem.iActivityItemId, (int)lstItem.iActivityId)];
                                }
                                else
                                {
                                    lstActvListBox = _lstBoardActivities[new ActvKey(iRoomId, iSubItemId)];
                                }

                            }
                            catch
                            {
                                lstActvListBox = null;

                            }

                            if (lstActvListBox != null)
                            {
                                CActvBoardLine Line;
                                CActvBoardCell GDCell;

                                for (int j = 0; j < lstItem.iQty; j++)
                                {
                                    // Only type 7 places more than one unit. Other types place a
                                    // single unit whatever iQty is.
                                    if (iActivityType != 7 && j > 0)
                                    {
                                        break;
                                    }

                                    bContinue = false;

                                    // Walks slots from the activity start when dtDate is earlier
                                    // than it, and otherwise from _dtMin_Start, up to the earlier
                                    // of the activity end and _dtMax_End, with the end excluded.
                                    // Both properties are re-read on each pass.
                                    for (DateTime dt = (_Params.dtDate < dtStart ? dtStart : _dtMin_Start); !bContinue && dt < (dtEnd < _dtMax_End ? dtEnd : _dtMax_End); dt = dt.AddMinutes(_Params.iActvInterval))
                                    {


                                        TimeSpan ts = dt - _dtMin_Start;
                                        // The column index is the minutes from _dtMin_Start
                                        // divided by the interval. With _dtMin_Start 08:00 and 15
                                        // minutes, 09:30 gives 90 / 15 = 6. Only hours and minutes
                                        // count, so this holds only for slots within a day of
                                        // _dtMin_Start.
                                        int iDtMinStartIndex = ((ts.Hours * 60 + ts.Minutes) / _Params.iActvInterval);
                                        // A slot before the grid, or no line left to try, stops
                                        // this unit and leads to the warning below.
                                        bContinue = iDtMinStartIndex < 0 || iIndex >= lstActvListBox.lstLines.Count;

                                        if (!bContinue)
                                        {
                                            Line = lstActvListBox.lstLines[iIndex];
                                            GDCell = (CActvBoardCell)Line.lstActvBoardCells[iDtMinStartIndex];

                                            // Moves down until a line is free at this column.
                                            // Running past the last line throws, and that is taken
                                            // as a double booking.
                                            while (GDCell.iActivityId != 0 && !bContinue)
                                            {
                                                iIndex++;
                                                try
                                                {
                                                    Line = lstActvListBox.lstLines[iIndex];
                                                    GDCell = (CActvBoardCell)Line.lstActvBoardCells[iDtMinStartIndex];

                                                }
                                                catch (Exception)
                                                {
                                                    bContinue = true;

                                                }
                                            }

                                            if (!bContinue)
                                            {
                                                // Marking the line as used feeds the iRowDisplay
                                                // count in _Fill.
                                                Line.bEmpty = false;
                                                GDCell.iItemId = lstItem.iItemId;
                                                GDCell.iOrderId = Add.iOrderId;
                                                GDCell.iAgentId = (Order == null ? Convert.ToInt16(0) : Order.iAgentId);
                                                GDCell.iAddsLineId = Add.iLineId;
                                                GDCell.iReservationLineId = Add.iReservationLineId;

                                                GDCell.iIndex = lstItem.iIndex;
                                                GDCell.iActivityItemId = lstItem.iActivityItemId;
                                                GDCell.iActivityId = lstItem.iActivityId;
                                                GDCell.iExtraId = Add.iExtraId;
                                                GDCell.iQty = lstItem.iQty;
                                                GDCell.iAddsQty = Add.iQty;

                                                GDCell.dtStart = dtStart;
                                                GDCell.dtEnd = dtEnd;
                                                GDCell.dtOrderStart = dtOrderStart;
                                                GDCell.dtOrderEnd = dtOrderEnd;
                                                GDCell.dtBoard = dt.Date;

                                                GDCell.iClientId = iClientId;
                                                GDCell.sClientName = sClientName;
                                                GDCell.iOrderFlag = iOrderFlag;
                                                GDCell.bVIP = bVIP;
                                                GDCell.sExtraDesc = sExtraDesc;
                                                GDCell.sTreatDesc = sTreatDesc;
                                                GDCell.sWorkerName = sWorkerName;
                                                GDCell.sWorkerColor = sWorkerColor;
                                                GDCell.iActivityType = iActivityType;
                                                GDCell.iTreatId = lstItem.iTreatId;
                                                GDCell.iWorkerId = lstItem.iWorkerId;
                                                GDCell.bCoupon = bCoupon;
                                                GDCell.bCouponRecieved = bCouponRecieved;
                                                GDCell.bPaid = bPaid;
                                                GDCell.iRoomStatus = iRoomStatus;
                                                GDCell.sRemark = sRemark;
                                                GDCell.sAddsRemark = sAddsRemark;

                                                //Calculate GDCell.iColspan
                                                CActvBoardCell actvCell = null;

                                                // Looks left for the nearest cell that is still
                                                // shown; skipped cells were merged into an earlier
                                                // one.
                                                for (int i = iDtMinStartIndex; i > 0 && actvCell == null; i--)
                                                {
                                                    if (!((CActvBoardCell)Line.lstActvBoardCells[i - 1]).bSkipThisCellOnXmlCreate)
                                                    {
                                                        actvCell = (CActvBoardCell)Line.lstActvBoardCells[i - 1];
                                                    }
                                                }

                                                // If that shown cell holds the same booking, this
                                                // slot merges into it. Example: one booking over
                                                // columns 4 to 7 raises column 4's colspan once for
                                                // each later column and marks 5, 6 and 7 as skipped.
                                                if (actvCell != null && IsSameActivityCell(GDCell, actvCell))
                                                {
                                                    actvCell.iColspan += 1;
                                                    GDCell.bSkipThisCellOnXmlCreate = true;

                                                }
                                            }
                                            else
                                            {
                                                // Double booking: every line from iIndex down was
                                                // taken at this column. GDCell is the last occupied
                                                // cell examined, so its order and worker describe
                                                // the colliding booking.
                                                string sWorkerName_tmp = "";
                                                string sWorkerName2_tmp = "";
                                                string sActvTypeDesc_tmp = "";
                                                try
                                                {
                                                    // The name lookups are best effort. A failure leaves
                                                    // the names empty, and the warning is still added.
                                                    sActvTypeDesc_tmp = _DBInterface.ActivitiesType(lstItem.iActivityItemId, lstItem.iActivityId).sDesc;

                                                    if (lstItem.iWorkerId > 0)
                                                    {
                                                        sWorkerName_tmp = _DBInterface.ServiceWorkers(lstItem.iItemId, lstItem.iWorkerId).sName;
                                                    }
                                                    if (GDCell.iWorkerId > 0)
                                                    {
                                                        sWorkerName2_tmp = _DBInterface.ServiceWorkers(GDCell.iItemId, (short)GDCell.iWorkerId).sName;
                                                    }

                                                }
                                                catch (Exception) { }

                                                string sTitle = _DBInterface.Translate("ReservationNo", _Params.eLang);
                                                string sActv = _DBInterface.Translate("attendant", _Params.eLang);
                                                string sStrWarning = _DBInterface.Translate("colliding", _Params.eLang);

                                                string sMsg = "Double Booking!!!";
                                                sMsg += String.Format("\n{0}, {1}", sActvTypeDesc_tmp, lstItem.dtStart.ToString("HH:mm"));
                                                sMsg += String.Format("\n{0}: {1}", sTitle, Add.iOrderId);
                                                if (lstItem.iWorkerId > 0)
                                                {
                                                    sMsg += String.Format(", {0}: {1}", sActv, sWorkerName_tmp);
                                                }

                                                try
                                                {
                                                    sMsg += "\n" + sStrWarning;
                                                    sMsg += String.Format("\n {0}: {1}", sTitle, GDCell.iOrderId);
                                                    if (GDCell.iWorkerId > 0)
                                                    {
                                                        sMsg += String.Format(", {0}: {1}", sActv, sWorkerName2_tmp);
                                                    }
                                                }
                                                catch (Exception) { }

                                                _Warnings.Add(sMsg);

                                            }
                                        }
                                        else
                                        {
                                            // Message 2098 from the DB interface is extended with
                                            // the order number and start time.
                                            string sMsgNo = _DBInterface.Msg(2098, _Params.eLang);
                                            string sOrder = _DBInterface.Translate("ReservationNo", _Params.eLang);
                                            string sMsg = sMsgNo + String.Format(", {0}:{1}, Start: {2}", sOrder, Add.iOrderId, lstItem.dtStart.ToString("HH:mm"));
                                            _Warnings.Add(sMsg);
                                        }

                                    }
                                }
                            }

                        }
                        else
                        {
                            // Non-daily view: iIndex stays 0, so every unit and every order is
                            // tallied on the row's first line.
                            int iIndex = 0;
                            CActvBoardLineHeader actvLH;
                            try
                            {
                                if (lstItem.iActivityId > 0)
                                {
                                    actvLH = _lstBoardActivities[new ActvKey(lstItem.iActivityItemId, (int)lstItem.iActivityId)];
                                }
                                else
                                {
                                    actvLH = _lstBoardActivities[new ActvKey(iRoomId, iSubItemId)];
                                }

                            }
                            catch
                            {
                                actvLH = null;

                            }
                            if (actvLH != null)
                            {
                                CActvBoardCell GDCell;
                                for (int j = 0; j < lstItem.iQty; j++)
                                {
                                    // Days run from the later of the activity start and dtStart to
                                    // the earlier of the activity end and dtEnd, both included.
                                    // The column is the day count from dtStart, and each unit adds
                                    // to every day it covers.
                                    for (DateTime dt = (_Params.dtStart < dtStart ? dtStart : _Params.dtStart); dt <= (dtEnd <= _Params.dtEnd ? dtEnd : _Params.dtEnd); dt = dt.AddDays(1))
                                    {
                                        TimeSpan ts = dt - _Params.dtStart;
                                        int iDtMinStartIndex = ts.Days;
                                        GDCell = (CActvBoardCell)actvLH.lstLines[iIndex].lstActvBoardCells[iDtMinStartIndex];

                                        bool bHeadOfficeOrder = false;
                                        try
                                        {
                                            // An order line type of 1 records the order id on the
                                            // cell instead of adding to its count.
                                            bHeadOfficeOrder = Order.iLineType == 1;
                                        }
                                        catch (Exception)
                                        { }

                                        if (!bHeadOfficeOrder)
                                        {
                                            GDCell.iItemId = Add.iItemId;
                                            GDCell.iActivityItemId = lstItem.iActivityItemId;
                                            GDCell.iActivityId = lstItem.iActivityId;
                                            // The count grows by one per unit per day, and the
                                            // cell keeps the lowest room status. Example: statuses
                                            // 3 then 1 on one day leave iQty 2 and status 1.
                                            GDCell.iQty = Convert.ToInt16(GDCell.iQty + 1);
                                            if (GDCell.iQty == 1)
                                            {
                                                GDCell.iRoomStatus = iRoomStatus;
                                            }
                                            else
                                            {
                                                GDCell.iRoomStatus = (iRoomStatus < GDCell.iRoomStatus ? iRoomStatus : GDCell.iRoomStatus);
                                            }
                                        }
                                        else
                                        {
                                            GDCell.bHasQuptation = true;
                                            // Order ids are joined with ';', so orders 12 then 15
                                            // give "12;15".
                                            if (GDCell.sQuotationOrderIds.Length > 0)
                                            {
                                                GDCell.sQuotationOrderIds += ";";
                                            }
                                            GDCell.sQuotationOrderIds += Add.iOrderId.ToString();

                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No row for this activity: the warning is message 361 with
                                // @iOrderId replaced, or "err2" if that lookup throws.
                                string sMsg = "err2";
                                try
                                {
                                    sMsg = _DBInterface.Msg(361, _Params.eLang);
                                    sMsg = sMsg.Replace("@iOrderId", Add.iOrderId.ToString());
                                }
                                catch (Exception) { }
                                _Warnings.Add(sMsg);
                            }

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any uncaught error ends the whole step, and cells already written stay as they
                // are.
                bStatus = false;
                _sErrMsg += " , Exception.FillBoard: " + ex.Message;
            }

            return bStatus;

        }

        /// <summary>
        /// Two cells belong to one booking when the item, add-on line and activity index all match.
        /// FillBoard merges such neighbouring cells into one span.
        /// </summary>
        bool IsSameActivityCell(CActvBoardCell Cell1, CActvBoardCell Cell2)
        {
            return Cell1.iItemId == Cell2.iItemId && Cell1.iAddsLineId == Cell2.iAddsLineId && Cell1.iIndex == Cell2.iIndex;

        }
    }
}
