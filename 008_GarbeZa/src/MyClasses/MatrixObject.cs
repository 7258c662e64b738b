/*
 * Schedules activities on a time grid. CMatrix_Params defines the grid: working hours on one date,
 * divided into slots of iActivityInterval minutes and numbered by CellIndex. CMatrix keeps one
 * CMatrixLine of slots for each room of each activity type, and CAttendentsMatrix keeps one slot
 * list per attendant. AutoBlock first marks existing lines, then places new ones at each room's
 * earliest free time, adds breaks after long runs, and finally assigns workers. All the grids
 * share one CMatrix_Params, so their slot counts and indexes agree only while its values stay
 * unchanged.
 */
using System;
using System.Collections.Generic;

using EZdb;
using EldeTro;
using GalvaRix;

namespace GarbeZa.MyClasses
{
    /// <summary>
    /// One time slot of a room. It is free only when it is neither occupied nor a break.
    /// iStartEndMark holds bit 1 on the first slot of an activity and bit 2 on its last, so an
    /// activity that is one slot long gets 3.
    /// </summary>
    public class CMatrixCell
    {
        public Boolean bOcc = false;
        public Boolean bFree { get { return (!bOcc && !bBreak); } }
        public Boolean bBreak = false;
        public Int16 iWorkerId = 0;
        /// <summary>
        /// This is set on slots filled from lines blocked as foreign; those slots never get an
        /// ActivityLine.
        /// </summary>
        public Boolean bForign = false;
        public Int32 iStartEndMark = 0;

        public BCActivityLine ActivityLine = null;        
        public override string ToString()
        {
            // Debug text: "---" for a free slot and "***" otherwise, followed by the worker id
            // when one is set.
            return (bFree ? "---" : "***") + (iWorkerId > 0 ? "iWorkerId: " + iWorkerId.ToString() : "");
        }

        public Boolean IsStart
        {
            get
            {
                return ((iStartEndMark & 1) > 0);
            }
        }
        
 	    public Boolean IsEnd
        {
            get
            {
                return ((iStartEndMark & 2) > 0);
            }
        }
    }

    /// <summary>
    /// One room: a row of slots for one activity item, activity and room index. dtAlgorithm is the
    /// scheduling cursor that AutoBlockRooms moves forward. bIsOnGame decides whether automatic
    /// placement and break marking use this room at all.
    /// </summary>
    public class CMatrixLine
    {
        public List<CMatrixCell> Cells = new List<CMatrixCell>();
        public Int16  iActivityItemId = 0;
        public Int16  iActivityId     = 0;
        public Int16  iIndex          = 0;
        public Boolean bIsOnGame      = false;

        public DateTime dtAlgorithm;

        private CMatrix_Params _GParams;

        public CMatrixLine(CMatrix_Params a_GParams)
        {
            _GParams = a_GParams;
        }
        public Boolean Free(DateTime dtStart, Int32 iDuration)
        {
            DateTime dtEnd = dtStart.AddMinutes(iDuration);
            return Free(dtStart, dtEnd);
        }

        /// <summary>
        /// Walks forward from dtStart in steps of one interval while the time is before dtEnd, and
        /// every slot it visits must be free. An index outside the row counts as busy. With a 15
        /// minute interval, 9:00 to 10:00 checks the 9:00, 9:15, 9:30 and 9:45 slots. An empty
        /// range returns true.
        /// </summary>
        public Boolean Free(DateTime dtStart, DateTime dtEnd)
        {
            Boolean bRes = true;

            DateTime dt = dtStart;
            while ((bRes) && (dt < dtEnd))
            {
                try
                {
                    Int32 iCell = _GParams.CellIndex(dt);

                    bRes = Cells[iCell].bFree;
                }
                catch
                {
                    bRes = false;
                }
                dt = dt.AddMinutes(_GParams.iActivityInterval);
            }

            return bRes;
        }

        /// <summary>
        /// Returns null for a time outside the row instead of throwing. Callers that use the result
        /// without checking it turn the null into an exception.
        /// </summary>
        public CMatrixCell this[DateTime dt]
        {
            get
            {
                try
                {
                    return Cells[_GParams.CellIndex(dt)];
                }
                catch
                {

                }
                return null;
            }
        }
        
    }

    /// <summary>
    /// One slot of one attendant. It can be used only when the attendant is present and not already
    /// scheduled.
    /// </summary>
    public class CAttendentsMatrixCell
    {
        public bool bIsSched = false;
        public bool bIsPresent = false;
        public bool bFree {get{return bIsPresent && !bIsSched;}}
    }

    /// <summary>
    /// Availability per attendant, keyed by attendant id, with one cell per grid slot just like a
    /// room row. Cells is scratch storage that the methods below reuse.
    /// </summary>
    public class CAttendentsMatrix
    {
        public Dictionary<Int32, List<CAttendentsMatrixCell>> Attendents = new Dictionary<Int32, List<CAttendentsMatrixCell>>();
        public CMatrix_Params _Params;
        List<CAttendentsMatrixCell> Cells;

        public CAttendentsMatrix(CMatrix_Params a_Params)
        {
            _Params = a_Params;
        }

        /// <summary>
        /// Each id is added only once. A new attendant starts present in every slot, so until
        /// AddWorkersSchedular runs they count as available all day.
        /// </summary>
        public void AddAttendent(Int32 iAttendentId)
        {
            if (!Attendents.ContainsKey(iAttendentId))
            {
                Attendents.Add(iAttendentId, new List<CAttendentsMatrixCell>());

                Cells = Attendents[iAttendentId];

                Int32 iCell = _Params.CellIndex(_Params.dtWorkingHoursEnd);

                for (Int32 i = 0; i < iCell; i++)
                {
                    CAttendentsMatrixCell o = new CAttendentsMatrixCell();
                    o.bIsPresent = true;
                    Cells.Add(o);
                }
            }
        }

        public void AddAttendents(List<Int32> lst)
        {
            foreach (Int32 iAttendentId in lst)
                AddAttendent(iAttendentId);        

        }

        /// <summary>
        /// Clears presence for every known attendant, then restores it only inside each schedule
        /// node's range. An attendant with no node therefore ends up never free. bIsSched is left
        /// untouched, so slots already scheduled stay busy. Nodes for unknown workers, or slots
        /// outside the grid, are dropped by SetIsPresent.
        /// </summary>
        public void AddWorkersSchedular(List<WorkerScheduleNode> lstWorkerScheduleNodes)
        {
            foreach (List<CAttendentsMatrixCell> lst in Attendents.Values)
            {
                foreach (CAttendentsMatrixCell o in lst)
                    o.bIsPresent = false;
            }

            foreach(WorkerScheduleNode o in lstWorkerScheduleNodes)
            {
                SetIsPresent(o.iWorkerId, o.dtStart, o.dtEnd);
            }
        }
        /// <summary>
        /// Ids of zero or below are ignored. An unknown id is first added as fully present, then
        /// the slot is marked scheduled. A time outside the grid throws here.
        /// </summary>
        public void SetOcc(Int32 iAttendentId, DateTime dt)
        {
            if (iAttendentId > 0)
            {
                
                if (!Attendents.ContainsKey(iAttendentId))
                {
                    AddAttendent(iAttendentId);
                }

                Cells = Attendents[iAttendentId];
                Cells[_Params.CellIndex(dt)].bIsSched = true;

            }
        }
        
        public void SetOcc(Int32 iAttendentId, DateTime dtStart, DateTime dtEnd)
        {
            if (iAttendentId > 0)
            {
                DateTime ddt = dtStart;
                while (ddt < dtEnd)
                {
                    SetOcc(iAttendentId, ddt);
                    ddt = ddt.AddMinutes(_Params.iActivityInterval);
                }
            }
        }

        /// <summary>
        /// Unlike SetOcc, an unknown attendant or a time outside the grid is silently ignored here.
        /// </summary>
        public void SetIsPresent(Int32 iAttendentId, DateTime dt)
        {
            if (iAttendentId > 0)
            {
                try
                {
                    Cells = Attendents[iAttendentId];
                    Cells[_Params.CellIndex(dt)].bIsPresent = true;
                }
                catch
                {

                }

            }
        }
        public void SetIsPresent(Int32 iAttendentId, DateTime dtStart, DateTime dtEnd)
        {
            if (iAttendentId > 0)
            {
                DateTime ddt = dtStart;
                while (ddt < dtEnd)
                {
                    SetIsPresent(iAttendentId, ddt);
                    ddt = ddt.AddMinutes(_Params.iActivityInterval);
                }
            }
        }

        /// <summary>
        /// Throws for an unknown attendant or for a time outside the grid.
        /// </summary>
        public Boolean IsFree(Int32 iAttendentId, DateTime dt)
        {
            return Attendents[iAttendentId][_Params.CellIndex(dt)].bFree;
        }
        
        /// <summary>
        /// Checks each slot from dtStart in interval steps until dtEnd and stops at the first busy
        /// one. An empty range counts as free. Errors are not caught.
        /// </summary>
        public Boolean IsFree(Int32 iAttendentId, DateTime dtStart, DateTime dtEnd)
        {
            Boolean bRes = true;
            List<CAttendentsMatrixCell> lst = Attendents[iAttendentId];
            DateTime dt = dtStart;
            
            while ((bRes) && (dt < dtEnd))
            {
                bRes = lst[_Params.CellIndex(dt)].bFree;
                dt = dt.AddMinutes(_Params.iActivityInterval);
            }
            return bRes;
        }


        /// <summary>
        /// Returns the first attendant, in the dictionary's enumeration order, who is free for the
        /// whole range, or 0 when none is. Keys are narrowed to Int16.
        /// </summary>
        public Int16 GetFreeAttendent(DateTime dtStart, DateTime dtEnd)
        {
            Int16 iAttendentId = 0;            
            foreach (Int32 iKey in Attendents.Keys)
            {
                Int16 iId = (Int16)iKey;
                if (IsFree(iId, dtStart, dtEnd))
                {
                    return iId;
                }
            }
            return iAttendentId;
        }

    }

    /// <summary>
    /// Grid settings shared by a CMatrix and its attendant matrix: minutes per slot, minutes per
    /// activity, working hours as whole hours added to dtDate, and the break rule. iAddsLineId and
    /// iTreatId are copied onto each new line. dtTimeStart is where every room's cursor begins.
    /// </summary>
    public class CMatrix_Params
    {        
        public Int32 iActivityInterval = 15;
        public Int32 iDuration = 60;
        public Int32 iWorkingHoursStart = 0;
        public Int32 iWorkingHoursEnd = 0;
        public DateTime dtDate;        
        public Int32 iX_Break_After_X_Treats = 0;
        public Int32 iAddsLineId = 0;
        public Int32 iTreatId = 0;
        public DateTime dtTimeStart;
        
        public DateTime dtWorkingHoursStart
        {
            get
            {
                return dtDate.AddHours(iWorkingHoursStart);
            }
        }

        public DateTime dtWorkingHoursEnd
        {
            get
            {
                return dtDate.AddHours(iWorkingHoursEnd);
            }
        }

        /// <summary>
        /// Computes the slot number of a time: whole minutes since working start, divided by the
        /// interval, with seconds dropped. With start 08:00 and a 15 minute interval, 09:40 gives
        /// 100 / 15 = 6. Division truncates toward zero, so a time less than one interval before
        /// the start still gives 0. Earlier times give -1. A zero interval also gives -1, because
        /// the division error is caught.
        /// </summary>
        public Int32 CellIndex(DateTime dt)
        {            
            TimeSpan ts = dt - dtWorkingHoursStart;
            Int32 iMin = ts.Days * 24 * 60 + ts.Hours * 60 + ts.Minutes;
            Int32 iRes = -1;
            try
            {
                iRes = iMin / iActivityInterval;
            }
            catch
            {

            }
            // The slot count of a row is CellIndex(dtWorkingHoursEnd). For example, 08:00 to 18:00
            // gives 600 / 15 = 40 slots; an end before the start gives -1, which means no slots.
            if (iRes < 0)
            {
                return -1;
            }
            return iRes;
        }

        /// <summary>
        /// Start time of a slot. It inverts CellIndex for times that fall on slot boundaries.
        /// </summary>
        public DateTime CellDate(Int32 iIndex)
        {
            return dtWorkingHoursStart.AddMinutes(iIndex * iActivityInterval);
        }
    }
    /// <summary>
    /// Rooms is keyed by the CTripleKey string of activity item, activity and room index. A room's
    /// siblings are the rows with the same item and activity and consecutive indexes. Cell is
    /// scratch storage shared by the private methods.
    /// </summary>
    public class CMatrix
    {
        public Dictionary<string, CMatrixLine> Rooms = new Dictionary<string, CMatrixLine>();        

        public DateTime dt;

        private CMatrix_Params _Params;
        private CMatrixCell Cell;
        private CActivityTypesList _ActivityTypes;

        private List<BCActivityLine> _lstActivities;

        private CAttendentsMatrix _AttendentsMatrix;
        /// <summary>
        /// Init runs here, so the slot count of every row is fixed from the parameters as they are
        /// at construction.
        /// </summary>
        public CMatrix(CMatrix_Params a_Params, CActivityTypesList a_ActivityTypes)
        {
            _Params = a_Params;
            _ActivityTypes = a_ActivityTypes;
            _AttendentsMatrix = new CAttendentsMatrix(_Params);            
            Init();
        }

        /// <summary>
        /// Runs the whole placement. Incoming lines are rebuilt as new objects from their string
        /// form, so later writes go to those new objects and not to the caller's. Previous lines
        /// are blocked as foreign and current ones as own before breaks are computed. Then the
        /// quantity still missing is placed. Returns the current lines plus the new ones, or null
        /// if room placement fails or anything throws. The result of the attendant step is not
        /// checked.
        /// </summary>
        public List<BCActivityLine> AutoBlock(List<BCActivityLine> a_lstPrevActivities, List<BCActivityLine> a_lstActivities, Int16 iTotalQty, List<Int32> a_lstAttendents, List<WorkerScheduleNode> a_lstWorkerScheduleNodes)
        {
            Boolean bRes = true;

            _lstActivities = new List<BCActivityLine>();

            foreach (BCActivityLine activityItem in a_lstActivities)
            {
                BCActivityLine line = new CActivityLine(new CDBInterface((CMdb)null));
                line.FromString(activityItem.ToString());
                _lstActivities.Add(line);
            }

            try
            {
                BlockMatrixCells(a_lstPrevActivities, true);
                BlockMatrixCells(_lstActivities, false);

                Handle_Coffee_Break();

                // Counts the quantity already on the grid from lines with an activity. With
                // iTotalQty 5 and two existing lines of quantity 1, AutoBlockRooms is asked for 3;
                // a result of zero or less places nothing.
                Int32 iQtyDone = 0;
                foreach (BCActivityLine o in _lstActivities)
                {
                    if (o.iActivityId > 0)
                    {
                        iQtyDone += o.iQty;
                    }
                }

                // Attendants are set up after blocking. BlockMatrixCells has already added and
                // scheduled the workers of existing lines, AddAttendents only adds missing ids,
                // and AddWorkersSchedular resets presence but keeps those scheduled slots.
                if (_Params.iTreatId > 0)
                {
                    if (a_lstAttendents != null)
                    {
                        _AttendentsMatrix.AddAttendents(a_lstAttendents);
                    }

                    if (a_lstWorkerScheduleNodes != null)
                    {

                        _AttendentsMatrix.AddWorkersSchedular(a_lstWorkerScheduleNodes);
                    }
                }

                bRes = AutoBlockRooms(iTotalQty - iQtyDone);

                // Drops lines that were never given an activity. Going backward keeps RemoveAt
                // from shifting lines that have not been checked yet.
                for (Int32 i = _lstActivities.Count - 1; i >= 0; i--)
                {
                    if (_lstActivities[i].iActivityId == 0)
                        _lstActivities.RemoveAt(i);
                }

                if (_Params.iTreatId > 0)
                {
                    AutoBlockAttendents();
                }

            }
            catch (Exception)
            {
                bRes = false;
            }

            if (!bRes)
            {
                return null;
            }

            return _lstActivities;
        }
        /// <summary>
        /// Places iQty single-unit activities greedily. Each round takes the on-game room with the
        /// earliest cursor. If the whole duration from the cursor is free, an activity is written
        /// there and the cursor jumps by the duration; otherwise the cursor moves one interval.
        /// Returns false on any exception, including a null slot from a cursor the row cannot
        /// index.
        /// </summary>
        private Boolean AutoBlockRooms(Int32 iQty)
        {
            Int32 iDone = 0;

            CMatrixLine My_Room = GetMin_Room();

            CMatrixCell Cell;

            // A zero or negative quantity skips the loop and returns true.
            Boolean bIsDone = (iDone >= iQty);
            Boolean bRes = true;

            try
            {
                while (!bIsDone)
                {
                    My_Room = GetMin_Room();

                    bIsDone = (My_Room == null);

                    if (!bIsDone)
                    {
                        // Once the earliest cursor reaches the working end, every on-game cursor
                        // has. A cursor before the working start also ends the loop.
                        bIsDone = ((My_Room.dtAlgorithm < _Params.dtWorkingHoursStart) || (My_Room.dtAlgorithm >= _Params.dtWorkingHoursEnd));
                    }

                    if (!bIsDone)
                    {
                        Cell = My_Room[My_Room.dtAlgorithm];

                        if (Cell.bFree)
                        {
                            if (My_Room.Free(My_Room.dtAlgorithm, _Params.iDuration))
                            {
                                BCActivityLine o = null;
                                Int32 iBcLine = 0;

                                // Reuses the first line whose iActivityId is not positive, so
                                // placeholder lines are filled before new lines are appended with
                                // iIndex set to the list count.
                                if (iBcLine < _lstActivities.Count)
                                    o = _lstActivities[iBcLine];

                                while ((o != null) && (_lstActivities[iBcLine].iActivityId > 0))
                                {
                                    iBcLine++;
                                    o = null;
                                    if (iBcLine < _lstActivities.Count)
                                        o = _lstActivities[iBcLine];
                                }

                                if (o == null)
                                {
                                    o = new CActivityLine(null);
                                    o.iIndex = (Int16)_lstActivities.Count;
                                    _lstActivities.Add(o);
                                }

                                o.dtStart = My_Room.dtAlgorithm;
                                o.dtEnd = o.dtStart.AddMinutes(_Params.iDuration);
                                o.iActivityItemId = My_Room.iActivityItemId;
                                o.iActivityId = My_Room.iActivityId;
                                o.iAddsLineId = _Params.iAddsLineId;
                                o.iActvInterval = _Params.iActivityInterval;
                                o.iDuration = _Params.iDuration;
                                o.iQty = 1;
                                o.iTreatId = _Params.iTreatId;


                                // With a 60 minute duration and a 15 minute interval from 09:00,
                                // the slots from 09:00 to 09:45 are marked. 09:00 gets the start
                                // bit and 09:45 the end bit.
                                DateTime dt = My_Room.dtAlgorithm;

                                while (dt < My_Room.dtAlgorithm.AddMinutes(_Params.iDuration))
                                {
                                    Cell = My_Room[dt];
                                    Cell.bOcc = true;
                                    Cell.ActivityLine = o;

                                    if (dt == My_Room.dtAlgorithm)
                                        Cell.iStartEndMark += 1;

                                    if (dt == My_Room.dtAlgorithm.AddMinutes(_Params.iDuration).AddMinutes(-1 * _Params.iActivityInterval))
                                        Cell.iStartEndMark += 2;

                                    dt = dt.AddMinutes(_Params.iActivityInterval);
                                }

                                My_Room.dtAlgorithm = My_Room.dtAlgorithm.AddMinutes(_Params.iDuration);

                                // Breaks are recomputed only for this room, since its occupied run
                                // has just grown.
                                Handle_Coffee_Break(My_Room);

                                iDone = iDone + 1;
                                bIsDone = (iDone >= iQty);

                                // For activities not marked HostUniqe, the same line is also
                                // placed in the next rooms of that activity at the same start,
                                // adding to its quantity rather than adding new lines.
                                if ((_ActivityTypes[My_Room.iActivityItemId, My_Room.iActivityId].iActivityType & (Int32)EActivityType.HostUniqe) == 0)
                                {
                                    // A sibling that is busy at the line's time is skipped; it
                                    // does not end the walk. A sibling that is used gets its
                                    // cursor pushed to the line's end if the cursor was earlier.
                                    My_Room = GetNextBrother_Room(My_Room);
                                    while ((My_Room != null) && (!bIsDone))
                                    {
                                        if (My_Room.Free(o.dtStart, _Params.iDuration))
                                        {
                                            o.iQty++;

                                            dt = o.dtStart;

                                            while (dt < o.dtEnd)
                                            {
                                                Cell = My_Room[dt];
                                                Cell.bOcc = true;
                                                Cell.ActivityLine = o;                                                
                                                
                                                if (dt == o.dtStart)
                                                    Cell.iStartEndMark += 1;

                                                if (dt == o.dtEnd.AddMinutes(-1 * _Params.iActivityInterval))
                                                    Cell.iStartEndMark += 2;
                                                
                                                dt = dt.AddMinutes(_Params.iActivityInterval);
                                            }

                                            if (My_Room.dtAlgorithm < o.dtEnd)
                                                My_Room.dtAlgorithm = o.dtEnd;

                                            Handle_Coffee_Break(My_Room);

                                            iDone = iDone + 1;
                                            bIsDone = (iDone >= iQty);
                                        }
                                        My_Room = GetNextBrother_Room(My_Room);
                                    }
                                }
                            }
                            else
                            {
                                // There are not enough free slots for the full duration, so try
                                // again one interval later.
                                My_Room.dtAlgorithm = My_Room.dtAlgorithm.AddMinutes(_Params.iActivityInterval);
                            }
                        }
                        else
                        {
                            My_Room.dtAlgorithm = My_Room.dtAlgorithm.AddMinutes(_Params.iActivityInterval);
                        }
                    }
                }
            }
            catch (Exception)
            {
                bRes = false;
            }
            
            return bRes;
        }

        /// <summary>
        /// Assigns workers to own placed lines in two passes. The first pass gives each own
        /// activity start the last worker seen on an occupied slot in that room, or else the first
        /// worker anywhere in the row, if that worker is free for the activity's time. The second
        /// pass handles starts still without a worker. It assigns at the activity's end slot: first
        /// the worker from the previous assignment in that room, otherwise the first free
        /// attendant. Each assignment marks the worker scheduled. Returns false if anything throws.
        /// </summary>
        private Boolean AutoBlockAttendents()
        {
            Int16 iAttendentId;
            Boolean bRes = true;
            try
            {
                foreach (CMatrixLine o in Rooms.Values)
                {
                    iAttendentId = 0;

                    foreach (CMatrixCell cell in o.Cells)
                    {
                        if ((cell.bOcc) && (cell.iWorkerId > 0))
                        {
                            iAttendentId = cell.iWorkerId;
                        }

                        // Foreign slots are skipped because they carry no ActivityLine.
                        if (cell.bOcc && cell.IsStart && (!cell.bForign))
                        {

                            if (iAttendentId == 0)
                            {
                                foreach (CMatrixCell c in o.Cells)
                                {
                                    if (iAttendentId == 0 && c.bOcc && c.iWorkerId > 0)
                                    {
                                        iAttendentId = c.iWorkerId;
                                    }
                                }
                            }

                            if (iAttendentId > 0)
                            {
                                if (_AttendentsMatrix.IsFree(iAttendentId, cell.ActivityLine.dtStart, cell.ActivityLine.dtEnd))
                                {
                                    cell.ActivityLine.iTreatId = _Params.iTreatId;
                                    cell.iWorkerId = iAttendentId;
                                    cell.ActivityLine.iWorkerId = iAttendentId;
                                    _AttendentsMatrix.SetOcc(iAttendentId, cell.ActivityLine.dtStart, cell.ActivityLine.dtEnd);                                    
                                }
                            }
                        }
                    }
                }

                Boolean bIsEnd = false;
                foreach (CMatrixLine o in Rooms.Values)
                {
                    iAttendentId = 0;

                    foreach (CMatrixCell cell in o.Cells)
                    {
                        // Only own starts still without a worker arm the assignment. It then
                        // happens at the next end slot, whose ActivityLine is the same line.
                        if (cell.bOcc && (!cell.bForign) && cell.iWorkerId == 0 && cell.IsStart)
                        {
                            bIsEnd = true;
                        }

                        if (bIsEnd && cell.IsEnd)
                        {
                            if (iAttendentId > 0)
                            {
                                if (_AttendentsMatrix.IsFree(iAttendentId, cell.ActivityLine.dtStart, cell.ActivityLine.dtEnd))
                                {
                                    cell.ActivityLine.iTreatId = _Params.iTreatId;
                                    cell.iWorkerId = cell.ActivityLine.iWorkerId = iAttendentId;
                                    _AttendentsMatrix.SetOcc(iAttendentId, cell.ActivityLine.dtStart, cell.ActivityLine.dtEnd);

                                }
                                else
                                {
                                    // The previous worker is busy, so the code falls through to a
                                    // search over all attendants.
                                    iAttendentId = 0;
                                }
                            }

                            if (iAttendentId == 0)
                            {
                                iAttendentId = _AttendentsMatrix.GetFreeAttendent(cell.ActivityLine.dtStart, cell.ActivityLine.dtEnd);
                                if (iAttendentId > 0)
                                {
                                    cell.ActivityLine.iTreatId = _Params.iTreatId;
                                    cell.iWorkerId = cell.ActivityLine.iWorkerId = iAttendentId;
                                    _AttendentsMatrix.SetOcc(iAttendentId, cell.ActivityLine.dtStart, cell.ActivityLine.dtEnd);

                                }
                            }

                            bIsEnd = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Writes existing lines onto the grid, iQty copies each. Each copy goes to the first room
        /// of its item and activity, by index, that is free for the line's time. If index 0 does
        /// not exist or no room is free, the copy is not placed. A line with quantity 2, with rooms
        /// 0 and 1 free, fills room 0 and then room 1. Any exception silently ends the whole list.
        /// </summary>
        private void BlockMatrixCells(List<BCActivityLine> lstSchedActivities, Boolean a_bForign)
        {
            if (lstSchedActivities == null)
                lstSchedActivities = new List<BCActivityLine>();

            try
            {
                foreach (BCActivityLine o in lstSchedActivities)
                {
                    if (o.iActivityId > 0)
                    {
                        for (Int32 i = 0; i < o.iQty; i++)
                        {
                            Int32 iIndex = 0;
                            CTripleKey key = new CTripleKey(o.iActivityItemId, o.iActivityId, iIndex);

                            CMatrixLine l = null;

                            if (Rooms.ContainsKey(key.sKey))
                            {
                                l = Rooms[key.sKey];

                                while ((l != null) && (!l.Free(o.dtStart, o.dtEnd)))
                                {
                                    iIndex++;
                                    key = new CTripleKey(o.iActivityItemId, o.iActivityId, iIndex);

                                    try
                                    {
                                        l = Rooms[key.sKey];
                                    }
                                    catch
                                    {
                                        l = null;
                                    }
                                }

                                if (l != null)
                                {
                                    DateTime dt = o.dtStart;
                                    while (dt < o.dtEnd)
                                    {
                                        Cell = l[dt];
                                        Cell.bOcc = true;
                                        // The line's worker is written to every slot and scheduled
                                        // in the attendant matrix slot by slot.
                                        Cell.iWorkerId = o.iWorkerId;
                                        Cell.bForign = a_bForign;
                                        if (!a_bForign)
                                            Cell.ActivityLine = o;

                                        if (dt == o.dtStart)
                                            Cell.iStartEndMark += 1;

                                        if (dt == o.dtEnd.AddMinutes(-1 * _Params.iActivityInterval))
                                            Cell.iStartEndMark += 2;
                                        
                                        if (Cell.iWorkerId > 0)
                                        {
                                            _AttendentsMatrix.SetOcc(Cell.iWorkerId, dt);
                                        }

                                        dt = dt.AddMinutes(_Params.iActivityInterval);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void Handle_Coffee_Break()
        {
            Handle_Coffee_Break(null);
        }
        /// <summary>
        /// Marks break slots around long runs of occupied slots. It works on all on-game rooms, or
        /// only on the one matching a_Room's item, activity and index. iBreak is
        /// (iX_Break_After_X_Treats - 1) × iDuration minutes. dt holds the last free slot before
        /// the current run, starting one interval before the first slot. On reaching a free slot
        /// after a run, the span from dt to the run's last slot is compared with iBreak. When the
        /// span is longer, the free slots on both sides become breaks.
        /// </summary>
        public void Handle_Coffee_Break(CMatrixLine a_Room)
        {
            Int32 iBreak = _Params.iX_Break_After_X_Treats * _Params.iDuration;
            iBreak -= _Params.iDuration;
            DateTime dt;
            Boolean bGap = false;

            // A value of zero or less turns breaks off.
            if (_Params.iX_Break_After_X_Treats > 0)
            {
                foreach (CMatrixLine oRoom in Rooms.Values)
                {
                    if (oRoom.bIsOnGame)
                    {
                        if ((a_Room == null) || ((oRoom.iActivityItemId == a_Room.iActivityItemId) && (oRoom.iActivityId == a_Room.iActivityId) && (oRoom.iIndex == a_Room.iIndex)))
                        {
                            dt = new DateTime(2001, 1, 1);


                            for (Int32 i = 0; i < oRoom.Cells.Count; i++)
                            {
                                Cell = oRoom.Cells[i];

                                if (i == 0)
                                {
                                    dt = _Params.CellDate(i).AddMinutes(-1 * _Params.iActivityInterval);
                                }


                                // A run that reaches the last slot is never checked, because the
                                // test runs only on reaching a free slot.
                                if (!Cell.bOcc)
                                {
                                    if (bGap)
                                    {
                                        // With X = 2, a 60 minute duration and a 15 minute
                                        // interval, take a free slot at 08:45, two activities from
                                        // 09:00 to 10:45, and a free slot at 11:00. The span is
                                        // 120, which is more than 60, so 08:45 and 11:00 become
                                        // breaks. A single activity gives a span of 60, so no
                                        // break is marked. Whole days in the span are ignored.
                                        TimeSpan ts = _Params.CellDate(i - 1) - dt;

                                        if (((ts.Hours * 60) + ts.Minutes) > iBreak)
                                        {
                                            try
                                            {
                                                // When the run starts at the first slot, dt lies
                                                // before the grid and CellIndex gives -1. The
                                                // exception is swallowed, so only the slot after the
                                                // run is marked.
                                                oRoom.Cells[_Params.CellIndex(dt)].bBreak = true;
                                            }
                                            catch
                                            {
                                            }

                                            try
                                            {
                                                Cell.bBreak = true;
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }

                                    dt = _Params.CellDate(i);

                                    bGap = false;
                                }
                                else
                                {
                                    if (!bGap)
                                    {
                                        bGap = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Creates iQty rooms for each activity type, indexed from 0. Each room gets one empty slot
        /// per grid slot and its cursor at dtTimeStart. A duplicate key makes Dictionary.Add throw,
        /// and the exception leaves the constructor.
        /// </summary>
        private void Init()
        {
            Int32 iCell = _Params.CellIndex(_Params.dtWorkingHoursEnd);

            foreach (CActivityType type in _ActivityTypes.lst.Values)
            {
                for (Int32 i = 0; i < type.iQty; i++)
                {
                    CMatrixLine oRoom = new CMatrixLine(_Params);
                    oRoom.iActivityItemId = type.iActivityItemId;
                    oRoom.iActivityId = type.iActivityId;
                    oRoom.iIndex = (Int16)i;
                    oRoom.bIsOnGame = type.bAutoSched_OnBlockGame;
                    oRoom.dtAlgorithm = _Params.dtTimeStart;

                    oRoom.Cells = new List<CMatrixCell>();
                    
                    for (Int32 j = 0; j < iCell; j++)
                    {
                        CMatrixCell oCell = new CMatrixCell();
                        oRoom.Cells.Add(oCell);
                    }

                    Rooms.Add(new CTripleKey(oRoom.iActivityItemId, oRoom.iActivityId, oRoom.iIndex).sKey, oRoom);
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when that room does not exist.
        /// </summary>
        public CMatrixLine this[Int16 iActivityItemId, Int32 iActivityId, Int32 iIndex]
        {
            get
            {
                CTripleKey key = new CTripleKey(iActivityItemId, iActivityId, iIndex);

                return Rooms[key.sKey];
            }
        }

        /// <summary>
        /// Returns the room with the earliest cursor among on-game rooms. On a tie, the first in
        /// enumeration order wins because the comparison is strict. Returns null when no room is on
        /// game or every cursor is at or past the fixed upper bound.
        /// </summary>
        public CMatrixLine GetMin_Room()
        {
            DateTime dtMin = new DateTime(2101, 1, 1);
            CMatrixLine MatrixLine = null;
            foreach (CMatrixLine MatrixLine_Room in Rooms.Values)
            {
                if (MatrixLine_Room.bIsOnGame)
                {
                    if (MatrixLine_Room.dtAlgorithm < dtMin)
                    {
                        dtMin = MatrixLine_Room.dtAlgorithm;
                        MatrixLine = MatrixLine_Room;
                    }
                }
            }

            return MatrixLine;
        }

        /// <summary>
        /// Returns the room with the same item and activity and the next index, or null. It is used
        /// to spread one line over consecutive sibling rooms.
        /// </summary>
        public CMatrixLine GetNextBrother_Room(CMatrixLine Room)
        {
            CMatrixLine oRes = null;

            CTripleKey key = new CTripleKey(Room.iActivityItemId, Room.iActivityId, Room.iIndex + 1);

            try
            {
                if (Rooms.ContainsKey(key.sKey))
                {
                    oRes = Rooms[key.sKey];
                }
            }
            catch
            {

            }

            return oRes;
        }
    }
}
