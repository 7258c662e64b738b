/*
 * Builds and edits a day board for spa bookings whose columns are workers and whose rows are time
 * slots ActvInterval minutes apart. The Board getter lays out one cell per worker and slot from
 * the roster, then places each DailyTimings entry into its worker's column. AddMulti and AddSingle
 * fill further cells, picking an activity through WorkerActivity, which asks FreeActivities what
 * capacity is left. The Conflicts overloads check a proposed Activity against qualifications,
 * capacity and the board or a given list. Attendants, Activities and the board are built lazily
 * and cached, and column order follows the enumeration order of Attendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldeTro;

namespace GarbeZa.Forms
{
    public class DailySpaBoardWorkers : DailySpaBoard
    {
        public DailySpaBoardWorkers(EZdb.CMdb Local, EZMisc.CInfoToken Token, short ItemId, int OrderId, DateTime StartDay,
            short Qty, int AddsLineId, int AddsRowId, short ExtraId,
            short ExtraSubDept, short ExtraDept, string ExtraDesc, short ExtraDuration, DateTime LimitStart, DateTime LimitEnd,
            short ResMode, Activity Guess)
          : base(Local, Token, ItemId, OrderId, StartDay, Qty,
                  AddsLineId, AddsRowId, ExtraId,
                  ExtraDept, ExtraSubDept, ExtraDesc, ExtraDuration, LimitStart, LimitEnd, ResMode, Guess)
        {
        }

        protected override SpaCell[,] Board
        {
            get
            {
                // Built once and cached in _Board. The loops below read the Board property again,
                // but since _Board is already assigned they get the partly built array instead of
                // recursing.
                if (_Board == null)
                {
                    _Board = new SpaCell[Rows, Cols];
                    short Row = 0;
                    {
                        // Rows run from TimeStart in ActvInterval steps while the slot start is
                        // before TimeEnd. With TimeStart 09:00, TimeEnd 12:00 and a 30-minute
                        // interval, there are six rows, 09:00 to 11:30.
                        DateTime Time = TimeStart;
                        while (Time < TimeEnd)
                        {
                            DateTime End = Time.AddMinutes(ActvInterval);
                            for (short Col = 0; Col < Attendants.Count; Col++)
                            {
                                Worker T = Attendants.ElementAt(Col).Value;
                                // Keeps the shifts of this worker on TimeStart's day that cover
                                // the whole slot from Time to End. The roster is queried again for
                                // every cell.
                                List<Roster> Shifts = RosterTodate(TimeStart).Where(R => R.Worker == T.WorkerId && R.Start <= Time && R.End >= End).ToList();
                                // Row 0 passes 1 where every other row passes -1. With the
                                // scheduler on, the cell end is the first covering shift's end, or
                                // DateTime.MinValue when no shift covers the slot. Without the
                                // scheduler every cell ends at TimeEnd and is marked working.
                                _Board[Row, Col] = NewCell(
                                    Row, Col, Time,
                                    T.WorkerId, T.Name, (short)(Row > 0 ? -1 : 1), 0,
                                    UseWorkersScheduler ? Shifts == null || Shifts.Count == 0 ? DateTime.MinValue : Shifts[0].End : TimeEnd,
                                    0,
                                    !UseWorkersScheduler || (Shifts != null && Shifts.Count > 0 && Shifts[0].Start <= Time && Shifts[0].End >= End));
                            }
                            Time = Time.AddMinutes(ActvInterval);
                            Row++;
                        }
                    }

                    //看看空位置、數量和服務的匹配，如果匹配就安排
                    //因爲Activities裏面有一些不需要添加的活動，預約、維修之類
                    foreach (var Time in DailyTimings)
                    {
                        // Each saved timing goes into the first column of its therapist whose span
                        // is empty. The row is the whole number of intervals from TimeStart, so
                        // with TimeStart 09:00, a 30-minute interval and a 10:40 start, 100/30
                        // truncates to row 3.
                        for (short Col = 0; Col < Board.GetUpperBound(1) + 1; Col++)
                        {
                            if (Board[0, Col].BoardId == Time.Therapist.WorkerId && CellEmpty(Col, Time.Start, Time.End))
                            {
                                Row = (short)((Time.Start - TimeStart).TotalMinutes / ActvInterval);
                                SpaCell C = Board[Row, Col];
                                // A slot outside the worker's shift is not filled, and the scan
                                // goes on to the next column.
                                if (C.Working)
                                {
                                    C.End = Time.End;
                                    C.Filled = true;
                                    // Only timings that belong to this form's own adds line stay
                                    // clickable. Other bookings show on the board but are locked.
                                    C.Clickable = Time.AddsLineId == _AddsId;
                                    short ActivityId = Time.ActivityId;
                                    // A timing saved without an activity gets one picked by
                                    // WorkerActivity for the span of this cell.
                                    if (ActivityId == 0)
                                    {
                                        ActivityId = WorkerActivity(Time.Therapist.WorkerId, C.Time, C.End);
                                    }
                                    // With OpenArgs set, a missing treatment or a zero TreatId is
                                    // replaced by the worker's default from WorkerTreat.
                                    if (Time.OpenArgs)
                                    {
                                        if (Time.Treat == null)
                                            Time.Treat = new Treatment { TreatId = (int)WorkerTreat(Time.Therapist.WorkerId) };
                                        else if (Time.Treat.TreatId == 0)
                                            Time.Treat = new Treatment { TreatId = (int)WorkerTreat(Time.Therapist.WorkerId) };
                                    }
                                    var Tick = 0L;
                                    // Only cells whose Type is 7 carry the current Ticks value as
                                    // the activity's link. Every other cell passes 0.
                                    if (C.Type == 7) Tick = Ticks;
                                    C.Activity = NewActivity(ActivityId, Time.Guest, Time.Treat == null ? 0 : Time.Treat.TreatId, Time.Therapist.WorkerId, Time.AddsLineId, Time.Remark, ActivityName(ActivityId), Tick, Time.Mine);
                                    SetWindow(Row, Col, C.Time);
                                    break;
                                }
                            }
                        }
                    }
                    MyBoardTimings = null;
                }
                return _Board;
            }
        }

        /// <summary>
        /// One column per entry in Attendants, so the scheduler setting also decides the column
        /// count.
        /// </summary>
        protected override short Cols
        {
            get { return (short)Attendants.Count; }
        }

        /// <summary>
        /// Books up to Bulk consecutive slots down one worker's column, starting at Row. A Duration
        /// of 0 means manual mode: ExtraDuration is used, and rows whose Durations do not list that
        /// exact length are skipped. A Bulk of 0 takes the last value from Quantities. All bookings
        /// in one call share one Ticks link. Returns whether at least one booking was added.
        /// </summary>
        public override bool AddMulti(short Row, short Col, int Bulk, int Treatment, double Duration, short Therapist, string Guest, string Remark, short ActivityId)
        {
            bool Manual = false;
            if (Duration == 0)
            {
                Manual = true;
                Duration = ExtraDuration;
            }
            SpaCell Cell = Board[Row, Col];
            if (Bulk == 0)
            {
                List<short> Qs = Quantities(Row, Col, Cell.Time.AddMinutes(Duration));
                Bulk = Qs.Count == 0 ? 0 : Qs[Qs.Count - 1];
            }
            // The worker always comes from the column's BoardId.
            short Worker = Cell.BoardId;
            bool Done = false;
            var Tick = Ticks;
            for (short R = Row; R < Board.GetUpperBound(0) + 1 && Bulk > 0; R++)
            {
                if (Manual)
                {
                    var Durs = Durations(R, Col).Where(D => D.Value == Duration).ToList();
                    if (Durs.Count == 0) continue;
                }
                Cell = Board[R, Col];
                if (CellEmpty(Col, Cell.Time, Board[R, Col].Time.AddMinutes(Duration)))
                {
                    var Act = ActivityId;
                    if (Act == 0)
                    {
                        Act = WorkerActivity(Worker, Cell.Time, Cell.Time.AddMinutes(Duration));
                    }
                    // When no activity type has capacity left for this span, the loop stops and
                    // keeps the bookings already made.
                    if (Act == 0)
                    {
                        return Done; //在關閉預約的狀態下，如果沒有活動產生的話，就退出
                    }
                    AddSingle(R, Col, Act, Treatment, Duration, Worker, Guest, Remark, ActivityName(Act), Tick);
                    Bulk--;
                    Done = true;
                }
            }
            return Done;
        }

        /// <summary>
        /// Prefers the activity of this worker's booking with the latest Start, as long as
        /// FreeActivities still offers it for the span. Otherwise it takes the first free type,
        /// which is the first by Desc, and it returns 0 when none is free. The -1 start value
        /// stands for a worker with no bookings.
        /// </summary>
        private short WorkerActivity(short Worker, DateTime Start, DateTime End)
        {
            List<short> F = Activities.Where(A => A.Therapist.WorkerId == Worker).OrderByDescending(A => A.Start).Select(A => A.ActivityId).ToList();
            var Last = (short)-1;
            if (F.Count > 0)
            {
                Last = F[0];
            }
            List<ActivityType> Actvs = FreeActivities(Start, End);
            F = Actvs.Where(A => A.ActivityId == Last).Select(A => A.ActivityId).ToList();
            if (F.Count > 0) return F[0];
            if (Actvs.Count > 0) return Actvs[0].ActivityId;
            return 0;
        }

        /// <summary>
        /// Forwards with the line's own iWorkerId as the worker.
        /// </summary>
        public override void AddSingle(BCActivityLine Timing, bool Check, string Desc, long Link)
        {
            AddSingle(Timing, Timing.iWorkerId, Check, Desc, Link);
        }

        public override string TreatmentName(int Treatment)
        {
            // Any failure, such as a Treatment id that is not in Treatments, gives an empty
            // string.
            try
            {
                return Treatments[Treatment].Desc;
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Returns the activity types of Type 7 or 17 that still have capacity for Start to End.
        /// The types are copied first, so the Qty decrements below change only the copies and not
        /// ActivityTypes. Every filled board cell and every unassigned activity that overlaps the
        /// span uses up one unit of its type. A type whose Qty reaches 0 is dropped, and the method
        /// returns early once the list is empty.
        /// </summary>
        public override List<ActivityType> FreeActivities(DateTime Start, DateTime End)
        {
            List<ActivityType> List = ActivityTypes.Values.Where(AT => AT.Type == 7 || AT.Type == 17).OrderBy(AT => AT.Desc).Select(AT => new ActivityType
            {
                ActivityId = AT.ActivityId,
                Qty = AT.Qty,
                DeptId = AT.DeptId,
                Desc = AT.Desc,
                ItemId = AT.ItemId,
                Type = AT.Type
            }).ToList(); //Clone a list of activities that available for adding

            for (int Row = 0; Row < Board.GetUpperBound(0) + 1; Row++)
            {
                for (int Col = 0; Col < Board.GetUpperBound(1) + 1; Col++)
                {
                    if (List.Count == 0) return List;
                    SpaCell Cell = Board[Row, Col];
                    if (Cell.Filled && Cell.Activity != null && Cell.Activity.ActivityId != 0)
                    {
                        Boolean InOverlap = false;
                        // A cell overlaps if the span's start is inside it, the span's end is
                        // inside it, the span encloses it, or the cell starts within the span. For
                        // a 10:00–11:00 span, a 10:30–11:30 cell matches the second test. For
                        // example, a type with Qty 2 and two such cells is removed.
                        if (Start >= Cell.Time && Start < Cell.End)
                        {
                            InOverlap = true;
                        }
                        if (End > Cell.Time && End < Cell.End)
                        {
                            InOverlap = true;
                        }
                        if (Start < Cell.Time && End > Cell.End)
                        {
                            InOverlap = true;
                        }
                        if (Start <= Cell.Time && Cell.Time < End)
                        {
                            InOverlap = true;
                        }
                        if (InOverlap)
                        {
                            var Test = List.Where(AT => AT.ActivityId == Cell.Activity.ActivityId).ToList();
                            if (Test.Count != 0)
                            {
                                Test[0].Qty--;
                                if (Test[0].Qty == 0)
                                {
                                    List = List.Where(AT => AT.ActivityId != Cell.Activity.ActivityId).ToList();
                                }
                            }
                        }
                    }
                }
            }
            // Bookings with no therapist have no column on the board. They are read from
            // AllActivities so that they still use up capacity.
            foreach (var Unatt in AllActivities.Where(A => A.Therapist == null || A.Therapist.WorkerId == 0).ToList())
            {
                if (List.Count == 0) return List;
                if (Unatt.ActivityId != 0)
                {
                    Boolean InOverlap = false;
                    if (Start >= Unatt.Start && Start < Unatt.End)
                    {
                        InOverlap = true;
                    }
                    if (End > Unatt.Start && End < Unatt.End)
                    {
                        InOverlap = true;
                    }
                    if (Start < Unatt.Start && End >= Unatt.End)
                    {
                        InOverlap = true;
                    }
                    if (InOverlap)
                    {
                        var Test = List.Where(AT => AT.ActivityId == Unatt.ActivityId).ToList();
                        if (Test.Count != 0)
                        {
                            Test[0].Qty--;
                            if (Test[0].Qty == 0)
                            {
                                List = List.Where(AT => AT.ActivityId != Unatt.ActivityId).ToList();
                            }
                        }
                    }
                }
            }
            return List;
        }

        /// <summary>
        /// Tells whether one more ActivityId booking fits between Start and End. The count starts
        /// from that type's Qty and drops by one for each overlapping filled cell and unassigned
        /// booking of the same type. It returns false as soon as the count is at or below zero,
        /// together with the overlap codes collected so far. ActivityId must be a key of
        /// ActivityTypes. For example, with Qty 1 and one overlapping cell, the count falls to 0
        /// and the result is false.
        /// </summary>
        protected Tuple<bool, List<byte>> Activity(short ActivityId, DateTime Start, DateTime End)
        { //檢查是否可以添加活動，已添加的活動和遞交的活動比較
            List<byte> ByWhat = new List<byte>();
            var Qty = ActivityTypes[ActivityId].Qty;
            for (int Row = 0; Row < Board.GetUpperBound(0) + 1; Row++)
            {
                for (int Col = 0; Col < Board.GetUpperBound(1) + 1; Col++)
                {
                    // The check comes before each cell is read, so after the last cell a zero
                    // count is caught by the check at the top of the unassigned loop.
                    if (Qty <= 0) return new Tuple<bool, List<byte>>(false, ByWhat);
                    SpaCell Cell = Board[Row, Col];
                    if (Cell.Filled && Cell.Activity != null && Cell.Activity.ActivityId == ActivityId)
                    {
                        Boolean InOverlap = false;
                        if (Start >= Cell.Time && Start < Cell.End)
                        {
                            if (!ByWhat.Contains(2)) ByWhat.Add(2);  //新的結束時間在舊的開始和結束中間
                            if (!ByWhat.Contains(6)) ByWhat.Add(6);  //已有同樣的數量
                            InOverlap = true;
                        }
                        if (End > Cell.Time && End < Cell.End)
                        {
                            if (!ByWhat.Contains(3)) ByWhat.Add(3);   //新的開始時間在舊的開始和結束中間
                            if (!ByWhat.Contains(6)) ByWhat.Add(6);  //已有同樣的數量
                            InOverlap = true;
                        }
                        if (Start < Cell.Time && End >= Cell.End)
                        {
                            if (!ByWhat.Contains(2)) ByWhat.Add(2);  //新的結束時間在舊的開始和結束中間，新的開始時間不發生在舊的開始之後的結束之前（無間斷除外）
                            if (!ByWhat.Contains(3)) ByWhat.Add(3);  //新的開始時間在舊的開始和結束中間，舊的結束時間不發生在新的開始之前的結束之後（無間斷除外）
                            if (!ByWhat.Contains(6)) ByWhat.Add(6);  //已有同樣的數量
                            InOverlap = true;
                        }
                        if (InOverlap) Qty--;
                    }
                }
            }
            // Like FreeActivities, this loop reads AllActivities, since Activities holds only
            // worker-assigned entries.
            foreach (var Unatt in AllActivities.Where(A => A.Therapist == null || A.Therapist.WorkerId == 0).ToList())
            {
                if (Qty <= 0) return new Tuple<bool, List<byte>>(false, ByWhat);
                if (Unatt.ActivityId == ActivityId)
                {
                    Boolean InOverlap = false;
                    if (Start >= Unatt.Start && Start < Unatt.End)
                    {
                        if (!ByWhat.Contains(2)) ByWhat.Add(2);
                        if (!ByWhat.Contains(6)) ByWhat.Add(6);
                        InOverlap = true;
                    }
                    if (End > Unatt.Start && End < Unatt.End)
                    {
                        if (!ByWhat.Contains(3)) ByWhat.Add(3);
                        if (!ByWhat.Contains(6)) ByWhat.Add(6);
                        InOverlap = true;
                    }
                    if (Start < Unatt.Start && End >= Unatt.End)
                    {
                        if (!ByWhat.Contains(2)) ByWhat.Add(2);
                        if (!ByWhat.Contains(3)) ByWhat.Add(3);
                        if (!ByWhat.Contains(6)) ByWhat.Add(6);
                        InOverlap = true;
                    }
                    if (InOverlap) Qty--;
                }
            }
            // The result is true only when capacity is left after every overlap has been counted.
            return new Tuple<bool, List<byte>>(Qty > 0, ByWhat);
        }

        public override Dictionary<short, ActivityType> ActivityTypes
        {
            get
            {
                return base.ActivityTypes;
            }
        }

        /// <summary>
        /// The title is the cell's Desc and its HH:mm time on separate lines, with the activity
        /// type's Desc added on a third line when the cell holds an activity.
        /// </summary>
        public override string CellTitle(short Row, short Col)
        {
            SpaCell Cell = Board[Row, Col];
            if (Cell.Activity == null) return string.Format("{0}\n{1}", Cell.Desc, Cell.Time.ToString("HH:mm"));
            return string.Format("{0}\n{1}\n{2}", Cell.Desc, Cell.Time.ToString("HH:mm"), ActivityTypes[Cell.Activity.ActivityId].Desc);
        }

        public override Dictionary<short, Worker> Attendants
        {
            get
            {
                // Cached after the first read. Without the scheduler it is the base list. With the
                // scheduler it holds each worker rostered on TimeStart's day, and a worker on
                // several roster rows appears only once because the key repeats.
                if (_Attendants == null)
                {
                    if (!UseWorkersScheduler)
                    {
                        _Attendants = base.Attendants;
                    }
                    else
                    {
                        _Attendants = new Dictionary<short, Worker>();
                        foreach (Roster R in RosterTodate(TimeStart))
                        {
                            // Roster workers that are not found in Workers are skipped by the
                            // empty catch.
                            try
                            {
                                _Attendants[(short)R.Worker] = Workers[(short)R.Worker];
                            }
                            catch { }
                        }
                    }
                }
                return _Attendants;
            }
        }

        /// <summary>
        /// The checks run in this order: therapist qualification (code 5), the ExtraTreats
        /// restriction when that list is non-empty (code 4), capacity through Activity (its codes),
        /// and finally whether the therapist has an empty, working cell at the start row.
        /// Timing.Treat must not be null, and the therapist must be in Attendants. The loop bound
        /// reads _Board directly, so the board must already be built.
        /// </summary>
        protected override Tuple<bool, List<byte>> Conflicts(Activity Timing)
        {
            if (Timing.Treat.TreatId > 0 && !Attendants[Timing.Therapist.WorkerId].Qualify(Timing.Treat.TreatId))
                return new Tuple<bool, List<byte>>(true, new List<byte> { 5 });

            if (Timing.Treat.TreatId > 0 && ExtraTreats != null && ExtraTreats.Count > 0 && !ExtraTreats.Contains(Timing.Treat.TreatId))
                return new Tuple<bool, List<byte>>(true, new List<byte> { 4 });

            if (Timing.ActivityId > 0)
            {
                var Acc = Activity(Timing.ActivityId, Timing.Start, Timing.End);
                if (!Acc.Item1)
                    return new Tuple<bool, List<byte>>(true, Acc.Item2);
            }

            var Row = (short)((Timing.Start - TimeStart).TotalMinutes / ActvInterval);
            for (short Col = 0; Col < _Board.GetUpperBound(1) + 1; Col++)
            {
                if (Board[0, Col].BoardId == Timing.Therapist.WorkerId && CellEmpty(Col, Timing.Start, Timing.End) && _Board[Row, Col].Working)
                {
                    // No conflict is signalled by false with a null code list.
                    return Tuple.Create(false, (List<byte>)null);
                }
            }
            return Tuple.Create(true, new List<byte>() { 5, 2, 3 });
        }

        /// <summary>
        /// Checks Timing against the Timings list instead of the board: qualification, roster
        /// cover, capacity of its activity type, and any overlap for the same therapist.
        /// </summary>
        protected override Tuple<bool, List<byte>> Conflicts(Activity Timing, List<Activity> Timings)
        {
            if (!Attendants[Timing.Therapist.WorkerId].Qualify(Timing.Treat.TreatId))
                return new Tuple<bool, List<byte>>(true, new List<byte> { 5 });
            // The copy is marked enabled and available, so ApplyRoster's result alone decides
            // whether the worker is on shift for the span.
            var Copy = new Worker
            {
                Desc = Attendants[Timing.Therapist.WorkerId].Desc,
                Enabled = true,
                Name = Attendants[Timing.Therapist.WorkerId].Name,
                Treats = Attendants[Timing.Therapist.WorkerId].Treats,
                Type = Attendants[Timing.Therapist.WorkerId].Type,
                Unavailable = false,
                WorkerId = Timing.Therapist.WorkerId
            };
            var Rosters = ApplyRoster(new List<Worker> { Copy }, Timing.Start, Timing.End);
            if (Rosters.Count == 0 || !Rosters[0].Enabled) return new Tuple<bool, List<byte>>(true, new List<byte> { 5 });
            var List = Overlaps(Timings, Timing.Start, Timing.End);
            // Counts the overlapping entries of the same activity plus this one. With Qty 2 and
            // two overlaps, 3 > 2 gives code 6.
            if (List.Where(O => O.ActivityId == Timing.ActivityId).ToList().Count + 1 > ActivityTypes[Timing.ActivityId].Qty)
                return new Tuple<bool, List<byte>>(true, new List<byte> { 6 });
            List = List.Where(T => T.Therapist.WorkerId == Timing.Therapist.WorkerId).ToList();
            if (List.Count > 0) return new Tuple<bool, List<byte>>(true, new List<byte> { 5 });
            return new Tuple<bool, List<byte>>(false, null);
        }

        /// <summary>
        /// A timing on the board's own date is written into the therapist's cell at the row its
        /// start falls in. This is tried Qty times, and only a cell that is not yet filled is
        /// taken. With Check false the CellEmpty test is skipped. A timing on any other date is
        /// stamped with this form's adds line and kept in _Timings instead.
        /// </summary>
        public override void AddSingle(Activity Timing, bool Check, long Link)
        {
            if (Timing.Start.Date == TimeStart.Date)
            {
                for (short Cycle = 0; Cycle < Timing.Qty; Cycle++)
                {
                    for (short Col = 0; Col < Board.GetUpperBound(1) + 1; Col++)
                    {
                        if (Board[0, Col].BoardId == Timing.Therapist.WorkerId)
                        {
                            if ((!Check) || CellEmpty(Col, Timing.Start, Timing.End))
                            {
                                // Uses the same truncating row formula as the board build, so a
                                // start between two slot boundaries lands in the earlier row.
                                short Row = (short)((Timing.Start - TimeStart).TotalMinutes / ActvInterval);
                                SpaCell C = Board[Row, Col];
                                if (!C.Filled)
                                {
                                    C.End = Timing.End;                              //set the end of the blocks that the row covers
                                    C.Filled = true;
                                    C.Clickable = true;
                                    C.Activity = NewActivity(Timing.ActivityId, Timing.Guest, Timing.Treat == null ? 0 : Timing.Treat.TreatId, Timing.Therapist.WorkerId, _AddsId, Timing.Remark, Timing.Desc, Link, true);
                                    SetWindow(Row, Col, C.Time);
                                    break;
                                }
                            }
                        }
                    }
                }
                return;
            }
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
        /// Books across the columns of one row whose BoardId matches the clicked cell's worker, up
        /// to Bulk of them. A Bulk of 0 is derived from Quantities and then capped by the Qty of
        /// the activity type WorkerActivity picks for the therapist. For example, Quantities ending
        /// in 4 with a type Qty of 2 gives a Bulk of 2.
        /// </summary>
        public override bool AddMulti(short Row, short Col, int Bulk, int Treatment, double Duration, short Therapist, string Guest, string Remark, long Link)
        {
            bool Manual = false;
            if (Duration == 0)
            {
                Manual = true;
                Duration = ExtraDuration;
            }
            SpaCell Cell = Board[Row, Col];
            if (Bulk == 0)
            {
                List<short> Qs = Quantities(Row, Col, Cell.Time.AddMinutes(Duration));
                Bulk = Qs.Count == 0 ? 0 : Qs[Qs.Count - 1];
                // Capped by the Qty of the activity type the therapist's booking takes in this slot;
                // Cell.BoardId is a worker id, not a type.
                short ActivityTypeQty = ActivityTypes[WorkerActivity(Therapist, Cell.Time, Cell.Time.AddMinutes(Duration))].Qty;
                if (ActivityTypeQty < Bulk)
                {
                    Bulk = ActivityTypeQty;
                }
            }
            short Worker = Cell.BoardId;
            bool Done = false;
            // A group of more than one booking with no link supplied gets a shared Ticks link. A
            // single booking keeps the Link that was passed in.
            if (Bulk > 1 && Link == 0) Link = Ticks;
            for (short C = 0; C < Board.GetUpperBound(1) + 1 && Bulk > 0; C++)
            {
                Cell = Board[Row, C];
                if (Cell.BoardId == Worker)
                {
                    if (Manual)
                    {
                        var Durs = Durations(Row, C).Where(D => D.Value == Duration).ToList();
                        if (Durs.Count == 0) continue;
                    }
                    if (CellEmpty(C, Cell.Time, Cell.Time.AddMinutes(Duration)))
                    {
                        var Act = WorkerActivity(Therapist, Cell.Time, Cell.Time.AddMinutes(Duration));
                        AddSingle(Row, C, Act, Treatment, Duration, Therapist, Guest, Remark, ActivityTypes[Act].Desc, Link);
                        Bulk--;
                        Done = true;
                    }
                }
            }
            return Done;
        }

        /// <summary>
        /// Cached list of only those bookings that have a therapist with a WorkerId above 0.
        /// Unassigned bookings are read from AllActivities where they are needed.
        /// </summary>
        protected override List<Activity> Activities
        {
            get
            {
                if (_Activities == null)
                {
                    _Activities = AllActivities.Where(A => A.Therapist != null && A.Therapist.WorkerId > 0).ToList();
                }
                return _Activities;
            }
        }
    }

    /// <summary>
    /// These named collection types add no members. A TimeRows maps a short key to an ActivityCols,
    /// which maps a short key to a QuantityRows list of Activity.
    /// </summary>
    public class TimeRows : Dictionary<short, ActivityCols>
    {

    }

    public class ActivityCols : Dictionary<short, QuantityRows>
    {

    }

    public class QuantityRows : List<Activity>
    {

    }
}
