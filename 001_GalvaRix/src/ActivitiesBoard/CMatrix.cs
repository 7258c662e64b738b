/*
 * Places repeated bookings of one treatment into a grid of room lines split into time cells, then
 * assigns attendants to the placed bookings. Init builds one CMatrixLine of empty cells for each
 * unit of each activity type, keyed by item, activity and index. AutoBlock is the entry point. It
 * first marks earlier bookings as foreign and the current ones as own, then flags breaks. Next it
 * fills the remaining quantity by always advancing the room whose scan pointer dtAlgorithm is
 * earliest. Finally, when a treatment id is set, it assigns attendants through CAttendentsMatrix.
 * Cell state written by one step (bOcc, iStartEndMark, ActivityLine, iWorkerId, bBreak) is read by
 * the later steps, so this order matters.
 */
using EldeTro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvaRix.ActivitiesBoard
{
    public class CMatrix
    {
        public DateTime dt;

        private CMatrix_Params _Params;
        /// <summary>
        /// Scratch cell reference reused by BlockMatrixCells and Handle_Coffee_Break.
        /// </summary>
        private CMatrixCell Cell;
        private CActivityTypesList _ActivityTypes;
        private List<BCActivityLine> _lstActivities;
        private CAttendentsMatrix _AttendentsMatrix;
        private BCDBInterface _DBInterface;

        /// <summary>
        /// Holds one line per room unit, keyed by CTripleKey(item, activity, index).sKey. Indexes
        /// start at 0 for each activity, and BlockMatrixCells and GetNextBrother_Room rely on this
        /// when they step to index + 1.
        /// </summary>
        public Dictionary<string, CMatrixLine> Rooms = new Dictionary<string, CMatrixLine>();

        public CMatrix(CMatrix_Params a_Params, CActivityTypesList a_ActivityTypes, BCDBInterface a_DBInterface)
        {
            _Params = a_Params;
            _ActivityTypes = a_ActivityTypes;
            _AttendentsMatrix = new CAttendentsMatrix(_Params);
            _DBInterface = a_DBInterface;

            Init();
        }

        public List<BCActivityLine> AutoBlock(List<BCActivityLine> a_lstPrevActivities, List<BCActivityLine> a_lstActivities, Int16 iTotalQty, List<int> a_lstAttendents, List<WorkerScheduleNode> a_lstWorkerScheduleNodes)
        {
            bool bResult = true;

            // Works on new CActivityLine objects rebuilt from each input line's string form, so
            // the returned list holds these objects rather than the caller's.
            _lstActivities = new List<BCActivityLine>();
            foreach (BCActivityLine l in a_lstActivities)
            {
                BCActivityLine line = new CActivityLine(_DBInterface);
                line.FromString(l.ToString());
                _lstActivities.Add(line);
            }

            try
            {
                // Earlier bookings go in as foreign cells. They take up room and attendant time
                // but carry no ActivityLine, and the attendant passes skip them.
                BlockMatrixCells(a_lstPrevActivities, true);
                BlockMatrixCells(_lstActivities, false);
                Handle_Coffee_Break();

                // Units already booked in the current list are subtracted; for example, a total of
                // 5 with lines of qty 2 and 1 leaves 2 to place. Lines with iActivityId 0 count as
                // empty slots.
                int iMaxQty = 0;
                foreach (BCActivityLine l in _lstActivities)
                {
                    if (l.iActivityId > 0)
                    {
                        iMaxQty += l.iQty;
                    }
                }
                // Attendant availability is loaded only when a treatment is set; without one,
                // AutoBlockAttendents is skipped as well.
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

                bResult = AutoBlockRooms(iTotalQty - iMaxQty);

                // Placeholder lines that AutoBlockRooms did not fill are dropped here. Iterating
                // backwards keeps the remaining indexes valid while removing.
                for (int i = _lstActivities.Count - 1; i >= 0; i--)
                {
                    if (_lstActivities[i].iActivityId == 0)
                    {
                        _lstActivities.RemoveAt(i);
                    }
                }

                if (_Params.iTreatId > 0)
                {
                    AutoBlockAttendents();
                }
            }
            catch (Exception)
            {
                bResult = false;
            }

            // Any failure, including a false result from AutoBlockRooms, returns null instead of a
            // partial list.
            if (bResult == false)
            {
                return null;
            }

            return _lstActivities;
        }

        private bool AutoBlockRooms(int iQty)
        {
            int j = 0;
            CMatrixLine Room = GetMin_Room();

            CMatrixCell Cell;
            // With a quantity of zero or less, nothing is placed and the result is true.
            bool bStop = j >= iQty;
            bool bResult = true;

            try
            {
                while (bStop == false)
                {
                    // Each round advances the on-game room whose pointer is earliest, so units are
                    // spread across rooms in time order.
                    Room = GetMin_Room();
                    bStop = Room == null;

                    if (bStop == false)
                    {
                        // Stops once the earliest pointer leaves the working-hours window [start,
                        // end), because every other pointer is then at least as late.
                        bStop = !(Room.dtAlgorithm >= _Params.dtWorkingHoursStart && Room.dtAlgorithm < _Params.dtWorkingHoursEnd);
                    }

                    if (bStop == false)
                    {
                        Cell = Room[Room.dtAlgorithm];
                        if (Cell.bFree)
                        {
                            // The whole duration must be free from the pointer onward. Otherwise
                            // the pointer moves one interval and the room is tried again in a
                            // later round.
                            if (Room.Free(Room.dtAlgorithm, _Params.iDuration))
                            {
                                BCActivityLine Line = null;
                                // Reuses the first line whose iActivityId is not positive as a
                                // slot. If there is none, a new line is appended with iIndex equal
                                // to its position.
                                int i = 0;
                                if (i < _lstActivities.Count)
                                {
                                    Line = _lstActivities[i];
                                }
                                while (Line != null && _lstActivities[i].iActivityId > 0)
                                {
                                    i++;
                                    Line = null;
                                    if (i < _lstActivities.Count)
                                    {
                                        Line = _lstActivities[i];
                                    }
                                }
                                if (Line == null)
                                {
                                    Line = new CActivityLine(null);
                                    Line.iIndex = (short)_lstActivities.Count;
                                    _lstActivities.Add(Line);
                                }
                            
                                Line.dtStart = Room.dtAlgorithm;
                                Line.dtEnd = Room.dtAlgorithm.AddMinutes(_Params.iDuration);

                                Line.iActivityItemId = Room.iActivityItemId;
                                Line.iActivityId = Room.iActivityId;
                                Line.iAddsLineId = _Params.iAddsLineId;
                                Line.iActvInterval = _Params.iActivityInterval;
                                Line.iDuration = _Params.iDuration;
                                Line.iQty = 1;
                                Line.iTreatId = _Params.iTreatId;

                                DateTime dtCell = Room.dtAlgorithm;
                                // Cells are stepped by iActivityInterval. The first cell gets +1
                                // and the cell at end minus one interval gets +2. For example,
                                // duration 45 with interval 15 marks 0, 15 and 30 minutes, where
                                // 30 gets +2; a one-cell booking gets 3.
                                while (dtCell < Room.dtAlgorithm.AddMinutes(_Params.iDuration))
                                {
                                    Cell = Room[dtCell];
                                    Cell.bOcc = true;
                                    Cell.ActivityLine = Line;

                                    if (dtCell == Room.dtAlgorithm)
                                    {
                                        Cell.iStartEndMark++;
                                    }
                                    if (dtCell == Room.dtAlgorithm.AddMinutes(_Params.iDuration).AddMinutes(-1 * _Params.iActivityInterval))
                                    {
                                        Cell.iStartEndMark+=2;
                                    }
                                    dtCell = dtCell.AddMinutes(_Params.iActivityInterval);
                                }
                                // The pointer jumps past the booking, so the next unit in this
                                // room can start right after it.
                                Room.dtAlgorithm = Room.dtAlgorithm.AddMinutes(_Params.iDuration);

                                Handle_Coffee_Break(Room);

                                j++;
                                bStop = j >= iQty;

                                // When bit 4 of the activity type is clear, sibling rooms at index
                                // + 1, + 2 and onward whose pointer equals this start join the
                                // same line. They raise iQty instead of creating new lines.
                                if ((_ActivityTypes[Room.iActivityItemId, (int)Room.iActivityId].iActivityType & 4) == 0)
                                {
                                    Room = GetNextBrother_Room(Room);
                                    while (Room != null && bStop == false)
                                    {
                                        if (Room.dtAlgorithm == Line.dtStart && Room.Free(Room.dtAlgorithm, _Params.iDuration))
                                        {
                                            Line.iQty++;

                                            DateTime dtBrotherCell = Room.dtAlgorithm;
                                            while (dtBrotherCell < Room.dtAlgorithm.AddMinutes(_Params.iDuration))
                                            {
                                                Cell = Room[dtBrotherCell];
                                                Cell.bOcc = true;
                                                Cell.ActivityLine = Line;

                                                if (dtBrotherCell == Room.dtAlgorithm)
                                                {
                                                    Cell.iStartEndMark++;
                                                }
                                                if (dtBrotherCell == Room.dtAlgorithm.AddMinutes(_Params.iDuration).AddMinutes(-1 * _Params.iActivityInterval))
                                                {
                                                    Cell.iStartEndMark += 2;
                                                }
                                                dtBrotherCell = dtBrotherCell.AddMinutes(_Params.iActivityInterval);
                                            }
                                            Room.dtAlgorithm = Room.dtAlgorithm.AddMinutes(_Params.iDuration);

                                            Handle_Coffee_Break(Room);

                                            j++;
                                            bStop = j >= iQty;
                                        }
                                        // Siblings that are not aligned or not free are passed
                                        // over without moving their pointers, and later rounds
                                        // handle them.
                                        Room = GetNextBrother_Room(Room);
                                    }
                                }
                            }
                            else
                            {
                                // Moves on one interval when the slot is not free for the full
                                // duration, so every round advances some pointer or places a unit.
                                Room.dtAlgorithm = Room.dtAlgorithm.AddMinutes(_Params.iActivityInterval);
                            }
                        }
                        else
                        {
                            Room.dtAlgorithm = Room.dtAlgorithm.AddMinutes(_Params.iActivityInterval);
                        }
                    }
                }
            }
            catch (Exception)
            {
                bResult = false;
            }


            return bResult;
        }

        private bool AutoBlockAttendents()
        {
            Int16 iAttendentId;
            bool bBreakStart = false;
            bool bResult = true;

            try
            {
                // First pass: within each room, the latest worker seen on an occupied cell is
                // carried forward, so an own booking that follows a staffed cell takes that worker
                // when free.
                foreach (CMatrixLine Room in Rooms.Values)
                {
                    iAttendentId = 0;
                    foreach (CMatrixCell Cell in Room.Cells)
                    {
                        if (Cell.bOcc && Cell.iWorkerId > 0)
                        {
                            iAttendentId = Cell.iWorkerId;
                        }
                        if (Cell.bOcc && Cell.IsStart && !Cell.bForign)
                        {
                            // If no worker has been seen yet, the first staffed occupied cell
                            // anywhere in the room is used, including cells later in the day.
                            if (iAttendentId == 0)
                            {
                                foreach (CMatrixCell OtherCell in Room.Cells)
                                {
                                    if (iAttendentId == 0 && OtherCell.bOcc && OtherCell.iWorkerId > 0)
                                    {
                                        iAttendentId = OtherCell.iWorkerId;
                                    }
                                }
                            }
                            // A worker is assigned only when IsFree reports the line's span as
                            // free. SetOcc then records that span so later checks see it.
                            if (iAttendentId > 0 && _AttendentsMatrix.IsFree(iAttendentId, Cell.ActivityLine.dtStart, Cell.ActivityLine.dtEnd))
                            {
                                Cell.ActivityLine.iTreatId = _Params.iTreatId;
                                Cell.iWorkerId = iAttendentId;
                                Cell.ActivityLine.iWorkerId = iAttendentId;

                                _AttendentsMatrix.SetOcc(iAttendentId, Cell.ActivityLine.dtStart, Cell.ActivityLine.dtEnd);
                            }
                        }
                    }
                }

                // Second pass: own bookings still without a worker are staffed at their end cell.
                // The attendant last assigned in this pass within the same room is preferred;
                // otherwise GetFreeAttendent is asked.
                foreach (CMatrixLine Room in Rooms.Values)
                {
                    iAttendentId = 0;
                    foreach (CMatrixCell Cell in Room.Cells)
                    {
                        // A one-cell booking is both start and end, so it is opened and handled in
                        // the same iteration.
                        if (Cell.bOcc && !Cell.bForign && Cell.iWorkerId == 0 && Cell.IsStart)
                        {
                            bBreakStart = true;
                        }
                        if (bBreakStart && Cell.IsEnd)
                        {
                            if (iAttendentId > 0)
                            {
                                if (_AttendentsMatrix.IsFree(iAttendentId, Cell.ActivityLine.dtStart, Cell.ActivityLine.dtEnd))
                                {
                                    Cell.ActivityLine.iTreatId = _Params.iTreatId;
                                    Cell.iWorkerId = Cell.ActivityLine.iWorkerId = iAttendentId;

                                    _AttendentsMatrix.SetOcc(iAttendentId, Cell.ActivityLine.dtStart, Cell.ActivityLine.dtEnd);
                                }
                                else
                                {
                                    // Dropping the busy attendant lets the next check ask
                                    // GetFreeAttendent for any free one.
                                    iAttendentId = 0;
                                }
                            }
                            if (iAttendentId == 0)
                            {
                                // A result of 0 or less leaves the booking without a worker.
                                iAttendentId = (Int16)_AttendentsMatrix.GetFreeAttendent(Cell.ActivityLine.dtStart, Cell.ActivityLine.dtEnd);
                                if (iAttendentId > 0)
                                {
                                    Cell.ActivityLine.iTreatId = _Params.iTreatId;
                                    Cell.iWorkerId = Cell.ActivityLine.iWorkerId = iAttendentId;

                                    _AttendentsMatrix.SetOcc(iAttendentId, Cell.ActivityLine.dtStart, Cell.ActivityLine.dtEnd);
                                }
                            }

                            bBreakStart = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Sets the matrix with block from previously occupied matrix cells
        /// </summary>
        private void BlockMatrixCells(List<BCActivityLine> lstSchedActivities, bool a_bForign)
        {
            // A null list is handled as empty.
            if (lstSchedActivities == null)
            {
                lstSchedActivities = new List<BCActivityLine>();
            }

            int iIndex;

            foreach (BCActivityLine Line in lstSchedActivities)
            {
                // A failure on one line is swallowed, so the remaining lines are still marked.
                try
                {
                    if (Line.iActivityId > 0)
                    {
                        // Each unit of iQty takes its own room, and indexes are tried from 0
                        // upward until one is free for the whole booking.
                        for (int i = 0; i < Line.iQty; i++)
                        {
                            iIndex = 0;
                            CTripleKey key = new CTripleKey((int)Line.iActivityItemId, (int)Line.iActivityId, iIndex);
                            CMatrixLine Room = null;

                            // If index 0 does not exist for this item and activity, the unit is
                            // not marked.
                            if (Rooms.ContainsKey(key.sKey))
                            {
                                Room = Rooms[key.sKey];
                                while (Room != null && Room.Free(Line.dtStart, Line.dtEnd) == false)
                                {
                                    iIndex++;
                                    key = new CTripleKey((int)Line.iActivityItemId, (int)Line.iActivityId, iIndex);
                                    // Running past the last index throws on the dictionary lookup.
                                    // The catch turns that into null, and the unit is skipped.
                                    try
                                    {
                                        Room = Rooms[key.sKey];
                                    }
                                    catch
                                    {
                                        Room = null;
                                    }
                                }

                                if (Room != null)
                                {
                                    DateTime dt = Line.dtStart;
                                    while (dt < Line.dtEnd)
                                    {
                                        Cell = Room[dt];
                                        Cell.bOcc = true;
                                        Cell.iWorkerId = Line.iWorkerId;
                                        Cell.bForign = a_bForign;
                                        // Foreign cells keep no ActivityLine, which is why the
                                        // attendant passes check bForign before using it.
                                        if (!a_bForign)
                                        {
                                            Cell.ActivityLine = Line;
                                        }

                                        if (dt == Line.dtStart)
                                        {
                                            Cell.iStartEndMark++;
                                        }
                                        if (dt == Line.dtEnd.AddMinutes(-1 * _Params.iActivityInterval))
                                        {
                                            Cell.iStartEndMark += 2;
                                        }
                                        // Worker time is recorded cell by cell here, whereas
                                        // AutoBlockAttendents records whole spans.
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
                catch (Exception)
                {
                }
            }
        }

        private void Handle_Coffee_Break()
        {
            Handle_Coffee_Break(null);
        }

        public void Handle_Coffee_Break(CMatrixLine a_Room)
        {
            // The allowed continuous work time is one duration less than X treatments; for
            // example, X = 3 with duration 45 allows 90 minutes. With X of zero or less, nothing
            // is marked.
            int iAllowedBreakTimeInMinutes = _Params.iX_Break_After_X_Treats * _Params.iDuration;
            iAllowedBreakTimeInMinutes -= _Params.iDuration;
            DateTime dtBreakStrat;
            bool bSetBreak = false;

            if (_Params.iX_Break_After_X_Treats > 0)
            {
                foreach (CMatrixLine Room in Rooms.Values)
                {
                    if (Room.bIsOnGame)
                    {
                        // A null room means every on-game room is checked; otherwise only the room
                        // with the same item, activity and index is checked.
                        if (a_Room == null || Room.iActivityItemId == a_Room.iActivityItemId && Room.iActivityId == a_Room.iActivityId && Room.iIndex == a_Room.iIndex)
                        {
                            dtBreakStrat = new DateTime(2001, 1, 1);

                            for (int i = 0; i < Room.Cells.Count; i++)
                            {
                                Cell = Room.Cells[i];
                                if (i == 0)
                                {
                                    // Before the first cell, the break start is set one interval
                                    // before cell 0, as if a free cell came just before the grid.
                                    dtBreakStrat = _Params.CellDate(i).AddMinutes(-1 * _Params.iActivityInterval);
                                }

                                if (Cell.bOcc == false)
                                {
                                    if (bSetBreak == true)
                                    {
                                        // dtBreakStrat is the last free cell before the busy run,
                                        // so this span equals the run's length. For example, free
                                        // at 9:00, busy 9:15 to 9:45 and free at 10:00 gives 45
                                        // minutes.
                                        TimeSpan timeSpan = _Params.CellDate(i - 1) - dtBreakStrat;
                                        // When the run is longer than allowed, the free cells on
                                        // both sides of it are flagged bBreak.
                                        if ((timeSpan.Hours * 60 + timeSpan.Minutes) > iAllowedBreakTimeInMinutes)
                                        {
                                            try
                                            {
                                                // If the run starts at cell 0, the break start lies
                                                // before the grid, and the empty catch skips that
                                                // mark when the lookup throws.
                                                Room.Cells[_Params.CellIndex(dtBreakStrat)].bBreak = true;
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
                                    // A busy run that reaches the last cell is never measured,
                                    // because measuring happens only on a following free cell.
                                    dtBreakStrat = _Params.CellDate(i);
                                    bSetBreak = false;
                                }
                                else if (bSetBreak == false)
                                {
                                    bSetBreak = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void Init()
        {
            // Each room gets cells from index 0 up to, but not including, the index of
            // dtWorkingHoursEnd.
            int iCellsQty = _Params.CellIndex(_Params.dtWorkingHoursEnd);

            foreach (CActivityTypeBase Item in _ActivityTypes.lst.Values)
            {
                for (int i = 0; i < Item.iQty; i++)
                {
                    CMatrixLine Room = new CMatrixLine(_Params);
                    Room.iActivityItemId = Item.iActivityItemId;
                    Room.iActivityId = Item.iActivityId;
                    Room.iIndex = (Int16)i;
                    Room.bIsOnGame = Item.bAutoSched_OnBlockGame;

                    // Each room's scan pointer starts at dtTimeStart, and AutoBlockRooms moves it
                    // forward.
                    Room.dtAlgorithm = _Params.dtTimeStart;

                    Room.Cells = new List<CMatrixCell>();
                    for (int j = 0; j < iCellsQty; j++)
                    {
                        CMatrixCell Cell = new CMatrixCell();
                        Room.Cells.Add(Cell);
                    }

                    // Dictionary.Add throws on a repeated key, so two activity types with the same
                    // item and activity ids would make the constructor fail.
                    Rooms.Add(new CTripleKey((int)Room.iActivityItemId, (int)Room.iActivityId, (int)Room.iIndex).sKey, Room);
                }
            }
        }

        public CMatrixLine this[Int16 iActivityItemId, int iActivityId, int iIndex]
        {
            get
            {
                // Throws KeyNotFoundException when no room has this key.
                return Rooms[new CTripleKey((int)iActivityItemId, iActivityId, iIndex).sKey];
            }
        }

        public CMatrixLine GetMin_Room()
        {
            DateTime dtMin = new DateTime(2101, 1, 1);
            CMatrixLine minRoom = null;

            // Ties keep the first room in dictionary order. Rooms with bIsOnGame false are never
            // returned, and null means there is no on-game room.
            foreach (CMatrixLine Room in Rooms.Values)
            {
                if (Room.bIsOnGame)
                {
                    if (Room.dtAlgorithm < dtMin)
                    {
                        dtMin = Room.dtAlgorithm;
                        minRoom = Room;
                    }
                }
            }

            return minRoom;
        }

        public CMatrixLine GetNextBrother_Room(CMatrixLine Room)
        {
            CMatrixLine NextRoom = null;

            // Returns null when index + 1 does not exist, which ends the sibling loop in
            // AutoBlockRooms.
            CTripleKey key = new CTripleKey((int)Room.iActivityItemId, (int)Room.iActivityId, Room.iIndex + 1);

            try
            {
                if (Rooms.ContainsKey(key.sKey))
                {
                    NextRoom = Rooms[key.sKey];
                }
            }
            catch
            {
            }

            return NextRoom;
        }
    }
}
