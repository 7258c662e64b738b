/*
 * Builds and edits a spa booking grid with one column per attendant, ordered by name, and one row
 * per ActvInterval-minute slot from TimeStart to TimeEnd. The Board getter builds the grid lazily.
 * It marks which cells are working from the roster when UseWorkersScheduler is set, then places
 * the day's bookings. Same-day bookings are written straight into cells through AddMulti and
 * AddSingle, while bookings for other days are appended to _Timings. FreeActivities, Activity and
 * the Conflicts overloads count overlapping bookings against each activity type's Qty and return a
 * conflict flag with byte reason codes. AllActivities reloads bookings from the data layer on
 * every read.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvaRix.Timing
{
    /// <summary>
    /// Board variant whose columns are individual workers rather than activity types; WorkersView
    /// reports true for it.
    /// </summary>
    public class DailySpaBoardWorkers : DailySpaBoard
    {
        /// <summary>
        /// Hands every argument to the base constructor and does nothing else.
        /// </summary>
        public DailySpaBoardWorkers(BCDBInterface Data, short Lang, short ItemId, int OrderId, DateTime StartDay, short Qty,
            int AddsLineId, int AddsRowId, short ExtraId, short ExtraSubDept, short ExtraDept, string ExtraDesc, short ExtraDuration, DateTime LimitStart, DateTime LimitEnd, int SubItemId, Activity Guess, eActvBoardDisplay_t Display)
            : base(Data, Lang, ItemId, OrderId, StartDay, Qty, AddsLineId, AddsRowId, ExtraId, ExtraDept, ExtraSubDept, ExtraDesc, ExtraDuration, LimitStart, LimitEnd, SubItemId, Guess, Display)
        {
        }

        /// <summary>
        /// The grid is built on first read and kept in _Board; assigning null through the setter
        /// makes the next read rebuild it from the current attendants and DailyTimings.
        /// </summary>
        public override SpaCell[,] Board
        {
            get
            {
                if (_Board == null)
                {
                    // Cols is Attendants.Count, which is the same count as w below, so every
                    // column index used in the build loop is in range.
                    _Board = new SpaCell[Rows, Cols];
                    {
                        short RowIdx = 0;
                        List<Worker> w = Attendants.Values.ToList();
                        // Sorting by Name fixes the column order, so column 0 holds the
                        // alphabetically first attendant and every later lookup matches a worker
                        // through the BoardId of row 0.
                        w = w.OrderBy(W => W.Name).ToList();

                        // Each pass fills one row. For example, TimeStart 09:00, TimeEnd 10:00 and
                        // ActvInterval 15 give rows at 09:00, 09:15, 09:30 and 09:45.
                        for (DateTime Time = TimeStart; Time < TimeEnd; Time = Time.AddMinutes(ActvInterval))
                        {
                            DateTime End = Time.AddMinutes(ActvInterval);

                            for (Int16 ColIdx = 0; ColIdx < w.Count; ColIdx++)
                            {
                                Worker Worker = w[ColIdx];
                                // Keeps only this worker's roster entries that cover the whole
                                // slot, from Time to End.
                                List<Roster> r = RosterTodate(TimeStart).Where(R => R.Worker == Worker.WorkerId && R.Start <= Time && R.End >= End).ToList();

                                // Row 0 passes 1 and every later row passes -1. With the scheduler
                                // on, a cell ends at the first covering roster entry's End
                                // (default when there is none) and is working only if that entry
                                // covers the slot. With the scheduler off, every cell ends at
                                // TimeEnd and is working.
                                _Board[RowIdx, ColIdx] = NewCell(RowIdx, ColIdx, Time, Worker.WorkerId, Worker.Name,
                                    (short)(RowIdx > 0 ? -1 : 1), 0, (UseWorkersScheduler ? (r != null && r.Count > 0 ? r[0].End : default(DateTime)) : TimeEnd), 0,
                                    !UseWorkersScheduler || (r != null && r.Count > 0 && r[0].Start <= Time && r[0].End >= End)
                                    );
                            }
                            RowIdx++;
                        }

                        // Places each of the day's bookings into the first column whose worker id
                        // matches the therapist and whose span is free according to CellEmpty.
                        foreach (Activity T in DailyTimings)
                        {
                            for (Int16 ColIdx = 0; ColIdx < _Board.GetUpperBound(1) + 1; ColIdx++)
                            {
                                if (_Board[0, ColIdx].BoardId == T.Therapist.WorkerId
                                    && CellEmpty(ColIdx, T.Start, T.End)
                                    )
                                {
                                    // The row is the booking's offset from TimeStart in whole
                                    // intervals. For example, TimeStart 09:00, interval 15 and a
                                    // start of 10:30 give 90 / 15 = row 6.
                                    RowIdx = (Int16)((T.Start - TimeStart).TotalMinutes / ActvInterval);
                                    SpaCell C = _Board[RowIdx, ColIdx];
                                    // A booking that falls on a non-working cell is not placed,
                                    // and the search moves on to the remaining columns.
                                    if (C.Working)
                                    {
                                        C.End = T.End;
                                        C.Filled = true;

                                        // Only bookings that belong to the current adds line
                                        // (_AddsId) can be clicked on the board.
                                        C.Clickable = T.AddsLineId == _AddsId;

                                        short ActivityId = T.ActivityId;
                                        // An activity id of 0 means none was stored, so one is
                                        // picked for this worker and span by WorkerActivity.
                                        if (ActivityId == 0)
                                        {
                                            ActivityId = WorkerActivity(T.Therapist.WorkerId, C.Time, C.End);
                                        }
                                        if (T.OpenArgs)
                                        {
                                            // For OpenArgs bookings without a treatment, the
                                            // worker's own treatment from WorkerTreat is filled in
                                            // before T.Treat.TreatId is read below.
                                            if (T.Treat == null || T.Treat.TreatId == 0)
                                            {
                                                T.Treat = new Treatment() { TreatId = WorkerTreat(T.Therapist.WorkerId) };
                                            }
                                        }

                                        long Link = 0;
                                        // Cells of Type 7 get a link value taken from Ticks; every
                                        // other cell gets a link of 0.
                                        if(C.Type == 7)
                                        {
                                            Link = Ticks;
                                        }

                                        C.Activity = NewActivity(
                                            ActivityId, T.Guest,
                                            T.Treat.TreatId,
                                            T.Therapist.WorkerId, T.AddsLineId, T.Remark, T.GenderId, T.Gender, 
                                            ActivityName(ActivityId),
                                            Link, T.Mine);
                                        C.Activity.AltRow = T.AltRow;
                                        C.Activity.AltCol = T.AltCol;

                                        // The break stops the column search, so each booking fills
                                        // at most one cell.
                                        SetWindow(RowIdx, ColIdx, C.Time);
                                        break;
                                    }
                                }
                            }
                        }
                        // Cleared each time the grid is rebuilt, as AddSingle also does when it
                        // appends a booking for another day.
                        MyBoardTimings = null;
                    }

                }
                return _Board;
            }
            set
            {
                _Board = value;
            }
        }


        /// <summary>
        /// Matches the column count to the attendant dictionary, so it changes with
        /// UseWorkersScheduler and the roster.
        /// </summary>
        protected override short Cols
        {
            get { return (short)Attendants.Count; }
        }

        /// <summary>
        /// Fills cells down one column, starting at Row, with up to Bulk bookings for the clicked
        /// worker. A Duration of 0 means ExtraDuration is used and only rows that offer that
        /// duration are tried. A Bulk of 0 takes the last value from Quantities. Every booking
        /// added by one call shares the same Ticks link. The return value is true if at least one
        /// booking was added.
        /// </summary>
        public override bool AddMulti(short Row, short Col, int Bulk, long Treatment, double Duration, short Therapist, string Guest, string Remark, byte GenderId, string Gender, short ActivityId)
        {
            bool ShortestDuration = false;
            if (Duration == 0)
            {
                ShortestDuration = true;
                Duration = ExtraDuration;
            }

            SpaCell Cell = Board[Row, Col];

            if (Bulk == 0)
            {
                List<short> Qtys = Quantities(Row, Col, Cell.Time.AddMinutes(Duration));
                // When Quantities is empty, Bulk becomes 0 and the loop below adds nothing.
                Bulk = Qtys.Count > 0 ? Qtys[Qtys.Count - 1] : 0;
            }

            Int16 Worker = Cell.BoardId;
            bool ret = false;
            long Ticks = this.Ticks;
            // The loop stops at the last row or once Bulk bookings are placed; rows whose span is
            // taken are skipped and do not use up Bulk.
            for (Int16 i = Row; i < Board.GetUpperBound(0) + 1 && Bulk > 0; i++)
            {
                if (ShortestDuration)
                {
                    if (Durations(i, Col).Where(D => D.Value == Duration).ToList().Count == 0)
                        continue;
                }

                Cell = Board[i, Col];

                if (CellEmpty(Col, Cell.Time, Board[i, Col].Time.AddMinutes(Duration)))
                {
                    Int16 AcivityId = ActivityId;
                    if (AcivityId == 0)
                    {
                        AcivityId = WorkerActivity(Worker, Cell.Time, Cell.Time.AddMinutes(Duration));
                    }

                    // With no free activity type left for this span, the method stops at once.
                    // Bookings already added stay, and ret reports them.
                    if (AcivityId == 0)
                    {
                        return ret;
                    }

                    AddSingle(i, Col, AcivityId, Treatment, Duration, Worker, Guest, Remark, GenderId, Gender, ActivityName(AcivityId), Ticks);
                    Bulk--;
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Prefers the activity type of the worker's latest-starting booking, if that type still
        /// has room in the window. Otherwise it takes the first free type, in the order
        /// FreeActivities returns them (by Desc), and returns 0 when none is free. For example, if
        /// the worker's last booking used type 12 and type 12 is still free, 12 is returned; if
        /// not, the first type in the free list is used.
        /// </summary>
        private Int16 WorkerActivity(Int16 Worker, DateTime Start, DateTime End)
        {
            List<Int16> Last = Activities.Where(A => A.Therapist.WorkerId == Worker).OrderByDescending(A => A.Start).Select(A => A.ActivityId).ToList();
            // -1 is the starting value when the worker has no bookings, so the match below finds
            // nothing and the first free type is used.
            Int16 CurrActvId = -1;
            if (Last.Count > 0)
            {
                CurrActvId = Last[0];
            }

            List<ActivityType> Free = FreeActivities(Start, End);
            Last = Free.Where(F => F.ActivityId == CurrActvId).Select(F => F.ActivityId).ToList();
            if (Last.Count > 0)
            {
                return Last[0];
            }

            if (Free.Count > 0)
            {
                return Free[0].ActivityId;
            }

            return 0;
        }

        /// <summary>
        /// Uses the line's own iWorkerId as the therapist.
        /// </summary>
        public override void AddSingle(BCActivityLine Timing, bool Check, string Desc, long Link)
        {            
            AddSingle(Timing, Timing.iWorkerId, Check, Desc, Link);
        }

        /// <summary>
        /// Any exception from the lookup, such as an unknown id, produces an empty string instead
        /// of an error.
        /// </summary>
        public override string TreatmentName(long Treatment)
        {
            try
            {
                return Treatments[Treatment].Desc;
            }
            catch
            {

            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the activity types of Type 7 or 17 that still have capacity in [Start, End),
        /// sorted by Desc. Each copy's Qty starts at the type's capacity and drops by one for every
        /// overlapping booking of that type; a copy that reaches 0 is removed. For example, a type
        /// with Qty 2 and two overlapping cells is dropped from the list.
        /// </summary>
        public override List<ActivityType> FreeActivities(DateTime Start, DateTime End)
        {
            // The list holds new ActivityType objects, so lowering Qty below does not change the
            // shared ActivityTypes entries.
            List<ActivityType> ret = ActivityTypes.Values.Where(AT => AT.Type == 7 || AT.Type == 17).OrderBy(AT => AT.Desc).Select(AT => new ActivityType()
            {
                ActivityId = AT.ActivityId,
                Qty = AT.Qty,
                DeptId = AT.DeptId,
                Desc = AT.Desc,
                ItemId = AT.ItemId,
                Type = AT.Type
            }).ToList();

            for (int i = 0; i < Board.GetUpperBound(0) + 1; i++)
            {
                for (int j = 0; j < Board.GetUpperBound(1) + 1; j++)
                {
                    // Once no type is left, nothing more can be removed, so the scan returns
                    // early.
                    if (ret.Count == 0)
                        return ret;

                    SpaCell Cell = Board[i, j];

                    if (Cell.Filled && Cell.Activity != null && Cell.Activity.ActivityId != 0)
                    {
                        bool Cond = false;
                        // A cell counts as overlapping if the window starts inside it, ends
                        // strictly inside it, encloses it, or contains its start time.
                        if (Start >= Cell.Time && Start < Cell.End) { Cond = true; }
                        if (End > Cell.Time && End < Cell.End) { Cond = true; }
                        if (Start < Cell.Time && End > Cell.End) { Cond = true; }
                        if (Start <= Cell.Time && Cell.Time < End) { Cond = true; }

                        if (Cond)
                        {
                            List<ActivityType> ListAT = ret.Where(AT => AT.ActivityId == Cell.Activity.ActivityId).ToList();
                            if (ListAT.Count > 0)
                            {
                                ListAT[0].Qty--;
                                if (ListAT[0].Qty == 0)
                                {
                                    ret = ret.Where(AT => AT.ActivityId != Cell.Activity.ActivityId).ToList();
                                }
                            }
                        }
                    }
                }
            }

            // Bookings with no therapist, or therapist id 0, have no worker column on the board,
            // so they are counted here from AllActivities, which reloads from the data layer.
            foreach (Activity Unatt in AllActivities.Where(A => A.Therapist == null || A.Therapist.WorkerId == 0).ToList())
            {
                if (ret.Count == 0)
                    return ret;

                if (Unatt.ActivityId != 0)
                {
                    bool Cond = false;
                    if (Start >= Unatt.Start && Start < Unatt.End) { Cond = true; }
                    if (End > Unatt.Start && End < Unatt.End) { Cond = true; }
                    // The same overlap tests are used here, except that enclosure allows the
                    // window to end exactly at the booking's End.
                    if (Start < Unatt.Start && End >= Unatt.End) { Cond = true; }

                    if (Cond)
                    {
                        List<ActivityType> ListAT = ret.Where(AT => AT.ActivityId == Unatt.ActivityId).ToList();
                        if (ListAT.Count > 0)
                        {
                            ListAT[0].Qty--;
                            if (ListAT[0].Qty == 0)
                            {
                                ret = ret.Where(AT => AT.ActivityId != Unatt.ActivityId).ToList();
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Checks whether one activity type still has room in [Start, End). Bulk starts at the
        /// type's Qty and drops by one for each overlapping board cell or unattended booking of
        /// that type. The result is false as soon as Bulk reaches 0, and at the end it is Bulk &gt;
        /// 0. Reasons collects codes 2, 3 and 6 without duplicates, according to how each overlap
        /// occurs, so it can be non-empty even when the result is true.
        /// </summary>
        protected Tuple<bool, List<byte>> Activity(short ActivityId, DateTime Start, DateTime End)
        {
            List<byte> Reasons = new List<byte>();
            var Bulk = ActivityTypes.Types[ActivityId].Qty;
            for (int i = 0; i < Board.GetUpperBound(0) + 1; i++)
            {
                for (int j = 0; j < Board.GetUpperBound(1) + 1; j++)
                {
                    // The check comes before each cell is read, so the last decrement is noticed
                    // on the next iteration, or by the same check in the unattended loop, or by
                    // the final Bulk > 0.
                    if (Bulk <= 0)
                        return new Tuple<bool, List<byte>>(false, Reasons);

                    SpaCell Cell = Board[i,j];
                    if (Cell.Filled && Cell.Activity!= null && Cell.Activity.ActivityId == ActivityId)
                    {
                        bool Cond = false;
                        if (Start >= Cell.Time && Start < Cell.End) { if (!Reasons.Contains((byte)2)) Reasons.Add((byte)2); if (!Reasons.Contains((byte)6)) Reasons.Add((byte)6); Cond = true; }
                        if (End > Cell.Time && End < Cell.End) { if (!Reasons.Contains((byte)3)) Reasons.Add((byte)3); if (!Reasons.Contains((byte)6)) Reasons.Add((byte)6); Cond = true; }
                        // For example, with Qty 1 and one cell of this type whose span contains
                        // Start, the first test adds 2 and 6, Bulk drops to 0 and the result is
                        // false with [2, 6].
                        if (Start < Cell.Time && End >= Cell.End) { if (!Reasons.Contains((byte)2)) Reasons.Add((byte)2); if (!Reasons.Contains((byte)3)) Reasons.Add((byte)3); if (!Reasons.Contains((byte)6)) Reasons.Add((byte)6); Cond = true; }

                        if (Cond)
                        {
                            Bulk--;
                        }
                    }
                }
            }

            foreach (Activity Unatt in AllActivities.Where(A => A.Therapist == null || A.Therapist.WorkerId == 0).ToList())
            {
                if (Bulk <= 0)
                    return new Tuple<bool, List<byte>>(false, Reasons);

                if (Unatt.ActivityId == ActivityId)
                {
                    bool Cond = false;
                    if (Start >= Unatt.Start && Start < Unatt.End) { if (!Reasons.Contains((byte)2)) Reasons.Add((byte)2); if (!Reasons.Contains((byte)6)) Reasons.Add((byte)6); Cond = true; }
                    if (End > Unatt.Start && End < Unatt.End) { if (!Reasons.Contains((byte)3)) Reasons.Add((byte)3); if (!Reasons.Contains((byte)6)) Reasons.Add((byte)6); Cond = true; }
                    if (Start < Unatt.Start && End >= Unatt.End) { if (!Reasons.Contains((byte)2)) Reasons.Add((byte)2); if (!Reasons.Contains((byte)3)) Reasons.Add((byte)3); if (!Reasons.Contains((byte)6)) Reasons.Add((byte)6); Cond = true; }

                    if (Cond)
                    {
                        Bulk--;
                    }
                }
            }

            return new Tuple<bool, List<byte>>(Bulk > 0, Reasons);
        }

        public override ActivityTypes ActivityTypes { get { return base.ActivityTypes; } }

        /// <summary>
        /// The title is the cell's Desc and its slot time as HH:mm, with the activity type's Desc
        /// on a third line when the cell holds a booking.
        /// </summary>
        public override string CellTitle(short Row, short Col)
        {
            SpaCell Cell = Board[Row, Col];
            if (Cell.Activity == null)
            {
                return string.Format("{0}\n{1}", Cell.Desc, Cell.Time.ToString("HH:mm"));
            }
            else
            {
                // Looks the type up by the cell activity's id, so that id must be a key in
                // ActivityTypes.Types.
                return string.Format("{0}\n{1}\n{2}", Cell.Desc, Cell.Time.ToString("HH:mm"),
                    ActivityTypes.Types[Cell.Activity.ActivityId].Desc);

            }
        }

        /// <summary>
        /// Cached in _Attendants after the first read. With the scheduler off, the base set is
        /// used. With it on, only workers who have a roster entry on TimeStart's day are included.
        /// </summary>
        public override Dictionary<short, Worker> Attendants
        {
            get
            {
                if (_Attendants == null)
                {
                    if (!UseWorkersScheduler)
                    {
                        _Attendants = base.Attendants;
                        return _Attendants;
                    }

                    _Attendants = new Dictionary<short, Worker>();
                    foreach(Roster R in RosterTodate(TimeStart))
                    {
                        try
                        {
                            // A roster worker missing from Workers is skipped through the empty
                            // catch. A worker with several roster entries takes one key, because
                            // assignment by key overwrites.
                            _Attendants[(short)R.Worker] = Workers[(short)R.Worker];
                        }
                        catch
                        {

                        }
                    }
                }
                return _Attendants;
            }
        }

        /// <summary>
        /// Conflict check for a same-day booking; Item1 true means a conflict. The checks run in
        /// order: therapist not qualified gives [5], treatment outside a non-empty ExtraTreats
        /// gives [4], and an activity type with no room gives the reasons from Activity(). Last, a
        /// column of this therapist with a free span and a working start cell gives no conflict;
        /// otherwise the result is [5, 2, 3].
        /// </summary>
        protected override Tuple<bool, List<byte>> Conflicts(Activity Timing)
        {
            if (Timing.Treat.TreatId > 0 &&
                    !Attendants[Timing.Therapist.WorkerId].Qualify(Timing.Treat.TreatId))
            {
                return new Tuple<bool, List<byte>>(true, new List<byte>() { 5 });
            }

            if (Timing.Treat.TreatId > 0 && ExtraTreats != null && ExtraTreats.Count > 0 && !ExtraTreats.Contains(Timing.Treat.TreatId))
            {
                return new Tuple<bool, List<byte>>(true, new List<byte>() { 4 });
            }

            if (Timing.ActivityId > 0)
            {
                // Activity() reads Board, which builds _Board before the column scan below uses
                // it.
                Tuple<bool, List<byte>> Ret = Activity(Timing.ActivityId, Timing.Start, Timing.End);
                if (!Ret.Item1)
                    return new Tuple<bool, List<byte>>(true, Ret.Item2);
            }

            // Row of the booking's start, from the same offset arithmetic the Board getter uses.
            var r = (Int16)((Timing.Start - TimeStart).TotalMinutes / ActvInterval);
            for (Int16 i = 0; i < _Board.GetUpperBound(1) + 1; i++)
            {
                if (Board[0, i].BoardId == Timing.Therapist.WorkerId
                    && CellEmpty(i, Timing.Start, Timing.End))
                {
                    if (_Board[r, i].Working)
                        return new Tuple<bool, List<byte>>(false, null);
                }
            }

            return new Tuple<bool, List<byte>>(true, new List<byte>() { 5, 2, 3 });
        }


        /// <summary>
        /// Conflict check for bookings on another day, made against the given Timings rather than
        /// board cells. It checks qualification, then the roster, then the activity type's
        /// capacity, then whether the therapist is already busy. Each failure returns a single
        /// reason code.
        /// </summary>
        protected override Tuple<bool, List<byte>> Conflicts(Activity Timing, List<Activity> Timings)
        {
            if (!Attendants[Timing.Therapist.WorkerId].Qualify(Timing.Treat.TreatId))
            {
                return new Tuple<bool, List<byte>>(true, new List<byte>() { 5 });
            }


            // A fresh Worker with Enabled true and Unavailable false is passed to ApplyRoster, so
            // only the roster for this window decides whether the therapist is free.
            Worker w = new Worker()
            {
                Desc = Attendants[Timing.Therapist.WorkerId].Desc,
                Enabled = true,
                Name = Attendants[Timing.Therapist.WorkerId].Name,
                Treats = Attendants[Timing.Therapist.WorkerId].Treats,
                Type = Attendants[Timing.Therapist.WorkerId].Type,
                Unavailable = false,
                WorkerId = Timing.Therapist.WorkerId,
                Gender = (byte)(Timing.Therapist.WorkerId == 0 ? 0 : Attendants[Timing.Therapist.WorkerId].Gender)
            };
            List<Worker> l = ApplyRoster(new List<Worker>() { w }, Timing.Start, Timing.End);
            if (l.Count == 0 || !l[0].Enabled)
            {
                return new Tuple<bool, List<byte>>(true, new List<byte>() { 5 });
            }

            List<Activity> t = Overlaps(Timings, Timing.Start, Timing.End);

            // Counts overlapping bookings of the same type plus this one. For example, with Qty 2
            // and two same-type overlaps, 3 > 2 returns [6].
            if (t.Where(O => O.ActivityId == Timing.ActivityId).ToList().Count + 1 > ActivityTypes.Types[Timing.ActivityId].Qty)
            {
                return new Tuple<bool, List<byte>>(true, new List<byte>() { 6 });
            }

            // Any remaining overlap that has the same therapist means that worker is
            // double-booked.
            t = t.Where(T => T.Therapist.WorkerId == Timing.Therapist.WorkerId).ToList();
            if (t.Count > 0)
            {
                return new Tuple<bool, List<byte>>(true, new List<byte>() { 5 });
            }

            return new Tuple<bool, List<byte>>(false, null);
        }

        /// <summary>
        /// A same-day booking is written straight into the board, one cell for each unit of Qty.
        /// Each unit goes into the first column of the therapist's worker id whose span passes
        /// CellEmpty (or without that test when Check is false) and whose start cell is not yet
        /// filled. A unit that finds no such column is not placed. A booking on another day is
        /// tagged with the current adds line and queued in _Timings instead.
        /// </summary>
        public override void AddSingle(Activity Timing, bool Check, long Link)
        {
            if (Timing.Start.Date == TimeStart.Date)
            {
                for (Int16 Qty = 0; Qty < Timing.Qty; Qty++)
                {
                    for (Int16 ColIdx = 0; ColIdx < Board.GetUpperBound(1) + 1; ColIdx++)
                    {
                        if (Board[0, ColIdx].BoardId == Timing.Therapist.WorkerId)
                        {
                            if (!Check || CellEmpty(ColIdx, Timing.Start, Timing.End))
                            {
                                var RowIdx = (int)((Timing.Start - TimeStart).TotalMinutes / ActvInterval);
                                SpaCell cell = Board[RowIdx, ColIdx];
                                // The Filled test keeps this step from writing over a booking
                                // already in the start cell, even when Check is false.
                                if (!cell.Filled)
                                {
                                    cell.End = Timing.End;
                                    cell.Filled = true;
                                    // The new activity is created with Mine true and the current
                                    // _AddsId, so it counts as the current line's own booking.
                                    cell.Clickable = true;
                                    cell.Activity = NewActivity(
                                        Timing.ActivityId, 
                                        Timing.Guest,
                                        Timing.Treat == null ? 0 : Timing.Treat.TreatId,
                                        Timing.Therapist.WorkerId, _AddsId, Timing.Remark, 
                                        Timing.GenderId, Timing.Gender, 
                                        Timing.Desc, 
                                        Link, true);

                                    SetWindow(RowIdx, ColIdx, cell.Time);
                                    break;
                                }
                            }
                        }
                    }
                }
                return;
            }

            // Tagging with _AddsId, then clearing MyBoardTimings, makes the queued booking part of
            // the current adds line for later reads.
            Timing.AddsLineId = _AddsId;

            _Timings.Add(Timing);
            MyBoardTimings = null;
        }

        public override bool WorkersView
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Spreads up to Bulk bookings across the clicked Row, trying every column whose BoardId
        /// equals the clicked cell's, from left to right. The activity type is chosen for the
        /// Therapist argument, not for the column's worker. A Duration of 0 uses ExtraDuration and
        /// keeps only columns that offer it.
        /// </summary>
        public override bool AddMulti(short Row, short Col, int Bulk, long Treatment, double Duration, short Therapist, string Guest, string Remark, byte GenderId, string Gender, long Link)
        {
            bool ShortestDuration = false;
            if (Duration == 0)
            {
                ShortestDuration = true;
                Duration = ExtraDuration;
            }
            SpaCell Cell = Board[Row, Col];

            if (Bulk == 0)
            {
                List<short> Qtys = Quantities(Row, Col, Cell.Time.AddMinutes(Duration));
                Bulk = Qtys.Count > 0 ? Qtys[Qtys.Count - 1] : 0;
                // Caps Bulk by the Qty of the activity type the therapist's booking takes in this
                // slot; the cell's BoardId is a worker id here, not a type.
                var qtyAt = ActivityTypes.Types[WorkerActivity(Therapist, Cell.Time, Cell.Time.AddMinutes(Duration))].Qty;

                if (qtyAt < Bulk)
                {
                    Bulk = qtyAt;
                }
            }

            Int16 BoardId = Cell.BoardId;
            bool ret = false;
            // When several bookings will be made and no link was given, they all share one Ticks
            // value as their link.
            if (Bulk > 1 && Link == 0)
            {
                Link = Ticks;
            }

            // Columns whose span is taken are skipped without using up Bulk; the loop ends at the
            // last column or when Bulk reaches 0.
            for (Int16 i = 0; i < Board.GetUpperBound(1) + 1 && Bulk > 0; i++)
            {
                Cell = Board[Row, i];

                if (Cell.BoardId == BoardId)
                {
                    if (ShortestDuration)
                    {
                        if (Durations(Row,i).Where(D => D.Value == Duration).ToList().Count == 0)
                            continue;
                    }

                    if (CellEmpty(i, Cell.Time, Cell.Time.AddMinutes(Duration)))
                    {
                        // The chosen id is used as a key of ActivityTypes.Types on the next line.
                        Int16 ActivityId = WorkerActivity(Therapist, Cell.Time, Cell.Time.AddMinutes(Duration));
                        AddSingle(Row, i, ActivityId, Treatment, Duration, Therapist, 
                            Guest, Remark, GenderId, Gender, ActivityTypes.Types[ActivityId].Desc, Link);

                        Bulk--;
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Filled once from AllActivities with only bookings that have a therapist id above 0, and
        /// kept until _Activities is cleared.
        /// </summary>
        protected override List<Activity> Activities
        {
            get
            {
                if (_Activities == null)
                {
                    _Activities = AllActivities.Where(A => A.Therapist != null &&
                        A.Therapist.WorkerId > 0).ToList();
                }
                return _Activities;
            }
        }

        /// <summary>
        /// Lists the attendants for a treatment and window, with the available ones first and the
        /// rest after, each group sorted by name. Every entry is a new Worker. It is disabled if
        /// the worker already has an overlapping booking, or if ApplyRoster disables it. Same-day
        /// checks read board cells, and other days read TimingsTodate.
        /// </summary>
        public override List<Worker> Therapists(long Treatment, DateTime Start, DateTime End, short Row, short Col, byte Gender = 0)
        {
            List<Worker> ret = new List<Worker>();
            if (Start.Date == TimeStart.Date)
            {

                foreach (Worker W in Attendants.Values)
                {
                    // On the same day, a Treatment of 0 or below lets every attendant through; the
                    // other-day branch always calls Qualify.
                    if (Treatment <= 0 || W.Qualify(Treatment))
                    {
                        Worker o = new Worker() { Enabled = true, Name = W.Name, WorkerId = W.WorkerId, Gender = (byte)(W.WorkerId == 0 ? 0 : Workers[W.WorkerId].Gender) };
                        ret.Add(o);
                        try
                        {
                            // The worker already booked on the clicked cell stays enabled, so a
                            // booking does not block its own therapist. The catch covers cells
                            // that have no activity.
                            if (Board[Row, Col].Activity.Therapist.WorkerId == o.WorkerId)
                                continue;
                        }
                        catch
                        {

                        }

                        for (int i = 0; i < Board.GetUpperBound(0) + 1; i++)
                        {
                            for (int j = 0; j < Board.GetUpperBound(1) + 1; j++)
                            {
                                SpaCell C = Board[i, j];
                                if (C.Filled && C.Activity.Therapist.WorkerId == W.WorkerId)
                                {
                                    // Each break leaves only the inner column loop; the row loop
                                    // goes on, but Enabled is already false.
                                    if (Start >= C.Time && Start < C.End) { o.Enabled = false; break; }
                                    if (End > C.Time && End < C.End) { o.Enabled = false; break; }
                                    if (Start < C.Time && End >= C.End) { o.Enabled = false; break; }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                List<Activity> Timings = TimingsTodate(Start.Date);
                List<Activity> Conf = Overlaps(Timings, Start, End);

                foreach (Worker W in Attendants.Values)
                {
                    if (W.Qualify(Treatment))
                    {
                        Worker Wo = new Worker { Enabled = true, Name = W.Name, WorkerId = W.WorkerId, Gender = (byte)(W.WorkerId == 0 ? 0 : Workers[W.WorkerId].Gender) };
                        ret.Add(Wo);

                        foreach(Activity O in Conf)
                        {
                            if (O.Therapist != null && O.Therapist.WorkerId == W.WorkerId)
                                Wo.Enabled = false;
                        }
                    }
                }
            }

            ret = ApplyRoster(ret, Start, End);
            List<Worker> ret1 = ret.Where(T => T.Enabled).OrderBy(T => T.Name).ToList();

            foreach (Worker T in ret.Where(T => !T.Enabled).OrderBy(T => T.Name).ToList())
                ret1.Add(T);

            return ret1;
        }

        /// <summary>
        /// Gender choices are not offered on this board; null is returned for any window.
        /// </summary>
        public override List<Gender> Genders(DateTime Start, DateTime End)
        {
            return null;
        }

        /// <summary>
        /// Rebuilt from the data layer on every read, not cached. It keeps bookings for the item on
        /// StartDay's date, leaving out those of the current adds line, and marks each one as Mine
        /// when its adds line is in the same order and line type as _AddsId.
        /// </summary>
        protected override List<Activity> AllActivities
        {
            get
            {
                _AllActivities = new List<Activity>();

                DateTime StartDate = new DateTime(StartDay.Year, StartDay.Month, StartDay.Day, 0, 0, 0);

                // OrderId stays 0 on the first read, when _Timings is created here, or when
                // _OrderId is 0. Only then are the current line's own bookings loaded at the end.
                int OrderId = 0;
                if (_Timings != null)
                {
                    OrderId = _OrderId;
                }
                else
                {
                    _Timings = new List<Activity>();
                }

                List<bxActivities> All = _Data.Activities(ItemId, StartDate.Date);

                bxAdds Add = _Data.Adds(ItemId, _AddsId);

                List<bxAdds> MyAdds = _Data.Adds(ItemId, Add.iOrderId, Add.iLineType);

                // Used only as a set of line ids for the Mine flag; the values are unused.
                Dictionary<int, int> AddsLines = new Dictionary<int, int>();
                foreach (bxAdds A in MyAdds)
                {
                    AddsLines.Add(A.iLineId, 0);
                }

                string Male = _Data.Translate("male", _Lang);
                string Female = _Data.Translate("female", _Lang);

                foreach (bxActivities A in All)
                {
                    // On the local database, a booking counts as active only if its adds line is
                    // active with line type 0 and, when it has a reservation line, that line is
                    // active too. The result is written back into A.iStatus.
                    if (A.iStatus == 1 && _Data.eWhichDB() == eWhichDB_t.LocalDB)
                    {
                        bxAdds BA = _Data.Adds(ItemId, A.iAddsLineId);
                        bool Ok = BA.iStatus == 1 && BA.iLineStatus == 1 && BA.iLineType == 0;
                        if (Ok && BA.iReservationLineId > 0)
                        {
                            bxReservations BR = _Data.ResLine(ItemId, BA.iReservationLineId);
                            if (BR.iStatus != 1 || BR.iLineStatus != 1)
                            {
                                Ok = false;
                            }
                        }
                        A.iStatus = (short)(Ok ? 1 : 0);
                    }

                    if (A.iStatus == 1 && A.iAddsLineId != _AddsId)
                    {

                        // Bookings with activity id -1 are kept only when the adds line's order is
                        // the current _OrderId.
                        if (A.iActivityId != -1 || (A.iActivityId == -1 && Add.iOrderId == _OrderId))
                        {
                            short WorkerId = A.iWorkerId;
                            byte Gender = (byte)A.iGender;
                            if (WorkerId > 0)
                            {
                                // A worker id missing from Workers makes the booking unattended,
                                // with gender 0.
                                try
                                {
                                    Gender = Workers[WorkerId].Gender;
                                }
                                catch
                                {
                                    WorkerId = 0;
                                    Gender = (byte)0;
                                }
                            }

                            // Attended bookings carry the worker's gender on Therapist, with
                            // GenderId 0 and an empty label. Unattended ones carry the raw gender
                            // as GenderId, with label Male for 1, empty for 0 and Female for any
                            // other value.
                            _AllActivities.Add(new Activity()
                            {
                                Guest = A.sGuestName,
                                Treat = new Treatment() { TreatId = A.iTreatId },
                                Therapist = new Worker { WorkerId = WorkerId, Gender = (byte)(WorkerId != 0 ? Gender : 0) },
                                AddsLineId = A.iAddsLineId,
                                Remark = A.sRemark,
                                ActivityId = A.iActivityId,
                                Qty = A.iQty,
                                Start = A.dtStart,
                                End = A.dtEnd,
                                Mine = AddsLines.ContainsKey(A.iAddsLineId),
                                GenderId = (byte)(WorkerId != 0 ? 0 : Gender),
                                Gender = (WorkerId <= 0 ? (Gender == 1 ? Male : (Gender == 0 ? string.Empty : Female)) : string.Empty)
                            });
                        }
                    }
                }

                // Adds the current adds line's own bookings, with the same status rules but
                // without the order filter for id -1.
                if (OrderId == 0 && _AddsId > 0)
                {
                    foreach (bxActivities A in _Data.Activities(ItemId, _AddsId))
                    {
                        if (A.iStatus == 1 && _Data.eWhichDB() == eWhichDB_t.LocalDB)
                        {
                            bxAdds BA = _Data.Adds(ItemId, A.iAddsLineId);
                            bool Ok = BA.iStatus == 1 && BA.iLineStatus == 1 && BA.iLineType == 0;
                            if (Ok && BA.iReservationLineId > 0)
                            {
                                bxReservations BR = _Data.ResLine(ItemId, BA.iReservationLineId);
                                if (BR.iStatus != 1 || BR.iLineStatus != 1)
                                {
                                    Ok = false;
                                }
                            }
                            A.iStatus = (short)(Ok ? 1 : 0);
                        }

                        if (A.iStatus == 1)
                        {
                            short WorkerId = A.iWorkerId;
                            byte Gender = (byte)A.iGender;
                            if (WorkerId > 0)
                            {
                                try
                                {
                                    Gender = Workers[WorkerId].Gender;
                                }
                                catch
                                {
                                    WorkerId = 0;
                                    Gender = (byte)0;
                                }
                            }

                            _AllActivities.Add(new Activity()
                            {
                                Guest = A.sGuestName,
                                Treat = new Treatment() { TreatId = A.iTreatId },
                                Therapist = new Worker { WorkerId = WorkerId, Gender = (byte)(WorkerId != 0 ? Gender : 0) },
                                AddsLineId = A.iAddsLineId,
                                Remark = A.sRemark,
                                ActivityId = A.iActivityId,
                                Qty = A.iQty,
                                Start = A.dtStart,
                                End = A.dtEnd,
                                Mine = AddsLines.ContainsKey(A.iAddsLineId),
                                GenderId = (byte)(WorkerId != 0 ? 0 : Gender),
                                Gender = (WorkerId <= 0 ? (Gender == 1 ? Male : (Gender == 0 ? string.Empty : Female)) : string.Empty)
                            });
                        }
                    }
                }

                return _AllActivities;
            }
        }

    }

}
