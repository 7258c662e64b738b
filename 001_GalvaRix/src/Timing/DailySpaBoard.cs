/*
 * Builds and edits a one-day booking grid for one item and one adds line, then answers
 * availability questions about it. Rows are time slots from the working-hour start to end,
 * ActvInterval minutes apart, and columns are one per unit of each activity type's quantity. The
 * grid is built lazily from the day's stored activities plus an optional guess activity. Callers
 * then change it with the AddSingle, AddMulti, UpdSingle and Remove methods and read it back as
 * vertical or horizontal XML, as SpaTimings lists or as activity lines to save. Therapist, roster,
 * gender-capacity and quantity checks scan this grid, or for other days the activities loaded from
 * the data layer. Nearly every value is computed on first read and cached in a field. The data
 * visible to an instance is therefore fixed when each cache is first touched, and only a few
 * setters and public cache fields allow a reset.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvaRix.Timing
{
    /// <summary>
    /// Apart from the constructor, state here is mostly lazy caches. Reading TimeStart,
    /// ActvInterval or Board pulls in AllActivities, which creates _Timings if it is still null.
    /// Assigning Timings must therefore happen before those first reads if a caller-supplied list
    /// is wanted.
    /// </summary>
    public class DailySpaBoard
    {
        #region Params
        /// <summary>
        /// Total units this adds line may book. Quantities subtracts TimingsNo from it to get what
        /// is still allowed.
        /// </summary>
        private readonly short _Qty;
        /// <summary>
        /// Language code passed to translations and copied onto every XML cell.
        /// </summary>
        protected readonly short _Lang;
        private readonly DateTime _StartDay;
        private readonly short _ExtraDept;
        private readonly short _ExtraSubDept;
        private readonly string _ExtraDesc;
        private readonly short _ExtraId;
        /// <summary>
        /// Written as iAddsLineId on every line that TimingsAsActivities produces, even when
        /// _AddsId came from the row id.
        /// </summary>
        protected readonly int _AddsLineId;
        /// <summary>
        /// Written as iAddRowId on saved lines, with negative values replaced by 0.
        /// </summary>
        protected readonly int _AddsRowId;
        protected readonly short _ItemId;
        /// <summary>
        /// Default booking length in minutes. AddMulti uses it when given a duration of 0,
        /// ActvInterval shrinks to it when it is smaller, and AutoSchedule falls back to
        /// ActvInterval when it is 0.
        /// </summary>
        private readonly short _ExtraDuration;
        /// <summary>
        /// LimitStart and LimitEnd are read only by Inbetween.
        /// </summary>
        private readonly DateTime _LimitStart;
        private readonly DateTime _LimitEnd;
        /// <summary>
        /// Shared working list of activities. AllActivities creates it when null, DailyTimings
        /// appends every loaded activity into it, and AddSingle(Activity) appends bookings that
        /// fall on other days. Remove(Date, Row, Col) deletes from it, and TimingsTodate and
        /// AddSpaTimings read it.
        /// </summary>
        protected List<Activity> _Timings;
        /// <summary>
        /// Key that separates this line's activities from everyone else's. It is set once in the
        /// constructor from AddsLineId or AddsRowId.
        /// </summary>
        protected readonly int _AddsId;
        /// <summary>
        /// Compared with the current adds' order id to decide whether rows with activity id -1 are
        /// skipped.
        /// </summary>
        protected readonly int _OrderId;
        protected readonly int _SubItemId;
        /// <summary>
        /// Extra activity appended to DailyTimings, so it is placed on the grid and also takes part
        /// in the ActvInterval minimum.
        /// </summary>
        protected readonly Activity _Guess;
        readonly Dictionary<DateTime, List<Activity>> _DateTimings;
        /// <summary>
        /// Data layer behind all reads: parameters, activities, adds and reservation lines, worker
        /// schedules, joins and translations.
        /// </summary>
        protected readonly EldeTro.BCDBInterface _Data;
        /// <summary>
        /// Chooses the Vertical or the Horizontal layout in BoardXml.
        /// </summary>
        private readonly EldeTro.eActvBoardDisplay_t _Display;
        #endregion

        #region Constructors

        public DailySpaBoard(EldeTro.BCDBInterface Data, short Lang, short ItemId, int OrdeId, DateTime StartDay, short Qty, int AddsLineId, int AddsRowId, short ExtraId, short ExtraDept, short ExtraSubDept, string ExtraDesc, short ExtraDuration, DateTime LimitStart, DateTime LimitEnd, int SubItemId, Activity Guess, EldeTro.eActvBoardDisplay_t Display)
        {
            #region Set
            _Data = Data;
            _Lang = Lang;
            _ItemId = ItemId;
            _OrderId = OrdeId;
            _Qty = Qty;
            _AddsLineId = AddsLineId;
            _AddsRowId = AddsRowId;
            _ExtraId = ExtraId;
            _StartDay = StartDay;
            _ExtraDept = ExtraDept;
            _ExtraSubDept = ExtraSubDept;
            _ExtraDesc = ExtraDesc;
            _ExtraDuration = ExtraDuration;
            _LimitStart = LimitStart;
            _LimitEnd = LimitEnd;
            // A positive AddsLineId wins, otherwise the row id is used. For example (AddsLineId 0,
            // AddsRowId 17) gives 17, and (5, 17) gives 5.
            _AddsId = AddsLineId > 0 ? AddsLineId : AddsRowId;
            _SubItemId = SubItemId;
            _Guess = Guess;
            // Created empty here.
            _DateTimings = new Dictionary<DateTime, List<Activity>>();
            _Display = Display;
            #endregion
        }

        #endregion

        #region Properties

        public short Qty
        {
            get { return _Qty; }
        }

        /// <summary>
        /// Cached count, with -1 meaning "not computed yet".
        /// </summary>
        int _TimingsNo = -1;
        /// <summary>
        /// Number of units this adds line already holds. It counts every filled grid cell whose
        /// activity belongs to _AddsId, plus the entries in _Timings for this line that start on
        /// another date. Example: a 3-unit booking spread over three columns plus one booking on
        /// the next day gives 4.
        /// </summary>
        public int TimingsNo
        {
            get
            {
                if (_TimingsNo == -1)
                {
                    #region Calc
                    _TimingsNo = 0;

                    // Counts cell by cell, so a booking placed in several columns counts once per
                    // column, which matches how quantities are consumed.
                    for (int Row = 0; Row < Board.GetUpperBound(0) + 1; Row++)
                    {
                        for (int Col = 0; Col < Board.GetUpperBound(1) + 1; Col++)
                        {
                            if (Board[Row, Col].Filled && Board[Row, Col].Activity.AddsLineId == _AddsId)
                                _TimingsNo++;
                        }
                    }

                    // Entries dated on the board day are left out because the grid scan above
                    // already covers those placed on this day.
                    foreach (Activity T in _Timings)
                        if (T.Start.Date != TimeStart.Date && T.AddsLineId == _AddsId)
                            _TimingsNo++;

                    #endregion
                }

                return _TimingsNo;
            }

            // The assigned value is ignored. Any assignment only clears the cache, so the next
            // read recounts from the current grid, which is needed after bookings are added or
            // removed.
            set { _TimingsNo = -1; }
        }

        /// <summary>
        /// Public cache for TimeStart. Setting it to null forces a recompute on the next read.
        /// </summary>
        public DateTime? _TimeStart;
        /// <summary>
        /// Start of the first grid row. It normally sits at StartHour on StartDay, but moves
        /// earlier to the whole hour of the earliest activity starting that day. Example: StartHour
        /// 8 with an activity at 07:30 gives 07:00.
        /// </summary>
        public DateTime TimeStart
        {
            get
            {
                if (!_TimeStart.HasValue)
                {
                    _TimeStart = new DateTime(StartDay.Year, StartDay.Month, StartDay.Day, StartHour, 0, 0);

                    // Only activities starting on the board date are considered. DefaultIfEmpty
                    // keeps the preset start when none qualify, so Min never runs on an empty set.
                    DateTime First = Activities.Count == 0 ? _TimeStart.Value : Activities.Where(A => A.Start.Date == _TimeStart.Value.Date).Select(T => T.Start).DefaultIfEmpty(_TimeStart.Value).Min();

                    // Only ever moves the start earlier. The minutes of the earliest activity are
                    // dropped, so TimeStart always lands on a whole hour.
                    if (_TimeStart > First)
                        _TimeStart = new DateTime(StartDay.Year, StartDay.Month, StartDay.Day, First.Hour, 0, 0);
                }

                return _TimeStart.Value;
            }
        }

        /// <summary>
        /// Public cache for TimeEnd. Setting it to null forces a recompute.
        /// </summary>
        public DateTime? _TimeEnd;
        /// <summary>
        /// End of the grid. It is the working-day length added to TimeStart, extended to cover the
        /// latest activity end, but never past midnight after StartDay. Example: 8 to 20 with
        /// TimeStart 08:00 gives 20:00, and a booking ending at 21:30 stretches it to 21:30.
        /// </summary>
        public DateTime TimeEnd
        {
            get
            {
                if (!_TimeEnd.HasValue)
                {
                    // Uses the configured span rather than EndHour directly. If TimeStart was
                    // pulled back to 07:00 with hours 8 to 20, the preset end is 19:00 before any
                    // extension.
                    _TimeEnd = TimeStart.AddHours(EndHour - StartHour);

                    DateTime NextDay = StartDay.AddDays(1);
                    // Midnight at the end of StartDay. Later ends are clipped to this value.
                    DateTime EndOfDay = new DateTime(NextDay.Year, NextDay.Month, NextDay.Day, 0, 0, 0);

                    // Takes activities starting on or after the board date, clips each end to
                    // midnight and keeps the latest. A booking running into the next day therefore
                    // counts as ending at midnight.
                    DateTime Last = Activities.Count == 0 ? _TimeEnd.Value : Activities.Where(A => A.Start.Date >= StartDay.Date && (A.End > EndOfDay ? EndOfDay : A.End) <= EndOfDay).ToList().Max(T => T.End > EndOfDay ? EndOfDay : T.End);

                    // Extends only. Ends at or past midnight snap to midnight, and other ends keep
                    // their hour and minute but drop seconds.
                    if (Last > _TimeEnd.Value)
                        _TimeEnd = Last >= EndOfDay ? EndOfDay : new DateTime(StartDay.Year, StartDay.Month, StartDay.Day, Last.Hour, Last.Minute, 0);
                }

                return _TimeEnd.Value;
            }
        }

        /// <summary>
        /// Cached hour, with -1 meaning "not loaded yet".
        /// </summary>
        int _StartHour = -1;
        /// <summary>
        /// Working-day start hour from the "iWorkingHoursStart" parameter. A failed conversion or a
        /// value of 0 falls back to 8.
        /// </summary>
        int StartHour
        {
            get
            {
                if (_StartHour == -1)
                {
                    try
                    {
                        _StartHour = Convert.ToInt32(_Data.Params(ItemId, "iWorkingHoursStart").sValue);
                    }
                    catch { _StartHour = 8; }
                    if (_StartHour == 0)
                        _StartHour = 8;
                }
                return _StartHour;
            }
        }

        int _EndHour = -1;
        /// <summary>
        /// Working-day end hour from "iWorkingHoursEnd". A failed conversion or 0 falls back to 20.
        /// TimeEnd uses it only as the difference EndHour minus StartHour.
        /// </summary>
        int EndHour
        {
            get
            {
                if (_EndHour == -1)
                {
                    try
                    {
                        _EndHour = Convert.ToInt32(_Data.Params(ItemId, "iWorkingHoursEnd").sValue);
                    }
                    catch { _EndHour = 20; }

                    if (_EndHour == 0)
                        _EndHour = 20;
                }

                return _EndHour;
            }
        }

        int _ActvInterval = -1;
        /// <summary>
        /// Slot length in minutes, which sets row count, spans and time arithmetic across the grid.
        /// It starts from "iActvInterval" (default 60 on failure or 0) and is lowered to
        /// ExtraDuration and to the shortest positive daily activity, with a floor of 10. Example:
        /// parameter 60, ExtraDuration 45 and a 30-minute booking give 30, while a 5-minute booking
        /// would give 10.
        /// </summary>
        public int ActvInterval
        {
            get
            {
                if (_ActvInterval == -1)
                {
                    #region Calc
                    try
                    {
                        _ActvInterval = Convert.ToInt32(_Data.Params(ItemId, "iActvInterval").sValue);
                    }
                    catch { _ActvInterval = 60; }

                    if (_ActvInterval == 0)
                        _ActvInterval = 60;

                    if (ExtraDuration > 0 && ExtraDuration < _ActvInterval)
                        _ActvInterval = ExtraDuration;

                    // Reading DailyTimings needs TimeStart and TimeEnd but not ActvInterval, so
                    // there is no cycle. This read also forces AllActivities into _Timings. The
                    // guess activity is included here, so its length can shrink the interval too.
                    foreach (Activity I in DailyTimings)
                    {
                        // The length is rounded to whole minutes. Zero-length or reversed
                        // activities are ignored by the check below.
                        int Val = Convert.ToInt32((I.End - I.Start).TotalMinutes);
                        if (Val > 0 && Val < _ActvInterval)
                            _ActvInterval = Val;
                    }

                    if (_ActvInterval < 10)
                        _ActvInterval = 10;
                    #endregion
                }

                return _ActvInterval;
            }
        }

        /// <summary>
        /// Rebuilds the XML layout from the current grid on every read, using the date parts of
        /// TimeStart and the orientation chosen by _Display.
        /// </summary>
        public SpaBoardXml BoardXml
        {
            get
            {
                return new SpaBoardXml()
                {
                    Date = Date,
                    Day = Day,
                    Month = Month,
                    Year = Year,
                    Lang = _Lang,
                    XmlBoard = _Display == EldeTro.eActvBoardDisplay_t.Vertical ? Vertical : Horizontal
                };
            }
        }

        /// <summary>
        /// Wraps the cached MyBoardTimings together with a flag that is 1 when any activity type
        /// column is a therapist column.
        /// </summary>
        public SpaTimings MyTimingsFromBoard
        {
            get
            {
                return new SpaTimings { Timings = MyBoardTimings, ShowTherapist = (byte)(NeedTherapist ? 1 : 0) };
            }
        }

        /// <summary>
        /// This line's view across days. It combines the grid bookings marked Mine with copies of
        /// this adds line's entries in _Timings that belong to other days, sorted by start.
        /// </summary>
        public SpaTimings AddSpaTimings
        {
            get
            {
                // Copies the list so that concatenation cannot grow the cached MyBoardTimings
                // list. The Activity objects themselves stay shared.
                List<Activity> Mine = MyTimingsFromBoard.Timings.Select(T => T).ToList();

                List<Activity> Others = new List<Activity>();
                foreach (Activity T in _Timings)
                {
                    // Entries starting on the board day are skipped because they come from the
                    // grid.
                    if (T.Start.Date != StartDay.Date)
                    {
                        // An entry that started on an earlier day and ends on or after the board
                        // day is skipped. Entries on later days, or ending before the board day,
                        // are kept.
                        if (T.End.Date >= StartDay.Date)
                        {
                            if (T.Start.Date <= StartDay.Date)
                                continue;
                        }

                        if (T.AddsLineId == _AddsId)
                            Others.Add(new Activity
                            {
                                ActivityId = T.ActivityId,
                                Start = T.Start,
                                End = T.End,
                                Remark = T.Remark,
                                GenderId = T.GenderId,
                                Gender = T.Gender,
                                Qty = T.Qty,
                                Therapist = new Worker
                                {
                                    WorkerId = T.Therapist != null ? T.Therapist.WorkerId : (short)0,
                                    Name = (T.Therapist == null ? null : WorkerName(T.Therapist.WorkerId)),
                                    Gender = T.Therapist != null ? T.Therapist.Gender : (byte)0
                                },
                                Treat = new Treatment { TreatId = T.Treat == null ? 0 : T.Treat.TreatId, Desc = (T.Treat == null ? null : TreatmentName(T.Treat.TreatId)) },
                                AddsLineId = T.AddsLineId,
                                Guest = T.Guest,
                                Desc = ActivityName(T.ActivityId),
                                Row = -1,
                                AltRow = T.Row,
                                Col = -1,
                                AltCol = T.Col,
                                Mine = true,
                                Link = T.Link,
                                Today = false
                            });
                    }
                }

                return new SpaTimings
                {
                    Timings = Mine.Concat(Others).OrderBy(T => T.Start).ToList(),
                    ShowTherapist = (byte)(NeedTherapist ? 1 : 0)
                };
            }
        }

        /// <summary>
        /// Same as AddSpaTimings but keeps only this adds line. Board bookings of other lines in
        /// the same order group, which are also marked Mine, are dropped.
        /// </summary>
        public SpaTimings ListAddSpaTimings
        {
            get
            {
                SpaTimings S = AddSpaTimings;
                S.Timings = S.Timings.Where(T => T.AddsLineId == _AddsId).ToList();
                return S;
            }
        }

        /// <summary>
        /// Layout with time slots as rows and grid columns as columns. A filled cell spans down by
        /// its duration in slots, and the cells it covers get spans of 0. A header row of column
        /// descriptions is added on top, and each row is prefixed with an hour cell and a minute
        /// cell. Any exception yields an empty XmlBoard whose Rows is not set.
        /// </summary>
        XmlBoard Vertical
        {
            get
            {
                XmlBoard Board = new XmlBoard();

                try
                {
                    Board.Rows = new List<XmlRow>();

                    short Rows = (short)(this.Board.GetUpperBound(0) + 1);
                    short Cols = (short)(this.Board.GetUpperBound(1) + 1);

                    for (short Row = 0; Row < Rows; Row++)
                    {
                        XmlRow R = new XmlRow();
                        R.Cols = new List<XmlCol>();

                        for (short Col = 0; Col < Cols; Col++)
                        {
                            SpaCell Cell = this.Board[Row, Col];

                            XmlCol C = new XmlCol(Cell) { StyleType = 3 };
                            C.RowSpan = C.ColSpan = 1;

                            short Span = 1;
                            if (Cell.Filled)
                            {
                                // Span is the duration divided by the slot length, truncated, and
                                // capped at the rows left. Example: with 30-minute slots, a
                                // 90-minute booking spans 3 rows, and a 45-minute booking spans 1.
                                Span = (short)((Cell.End - Cell.Time).TotalMinutes / ActvInterval);
                                if (Span > (Rows - Row))
                                    Span = (short)(Rows - Row);
                            }

                            if (Span > 1)
                            {
                                // A vertical span is marked by ColSpan -1 with the length in
                                // RowSpan. Horizontal uses the opposite pairing.
                                C.ColSpan = -1;
                                C.RowSpan = Span;
                            }

                            // TimeStart always falls on a whole hour, so this is true for the :00
                            // slots.
                            C.OnTheHour = (Cell.Time - TimeStart).TotalMinutes % 60 == 0;
                            C.Lang = _Lang;
                            R.Cols.Add(C);
                        }

                        Board.Rows.Add(R);
                    }

                    // This second pass runs before the header row and label columns are inserted,
                    // so row and column indexes still match the grid. Each cell covered by a span
                    // above it is zeroed.
                    for (short Row = 0; Row < Board.Rows.Count; Row++)
                    {
                        for (short Col = 0; Col < Board.Rows[Row].Cols.Count; Col++)
                        {
                            if (Board.Rows[Row].Cols[Col].RowSpan > 1)
                            {
                                for (short i = 1; i < Board.Rows[Row].Cols[Col].RowSpan; i++)
                                {
                                    Board.Rows[Row + i].Cols[Col].RowSpan = Board.Rows[Row + i].Cols[Col].ColSpan = 0;
                                }
                            }
                        }
                    }

                    // The header row goes to index 0. Its first two blank style-1 cells sit over
                    // the hour and minute label columns added below.
                    XmlRow RForTherapist = new XmlRow();

                    Board.Rows.Insert(0, RForTherapist);
                    RForTherapist.Cols = new List<XmlCol>();

                    RForTherapist.Cols.Insert(0, new XmlCol() { StyleType = 1 });
                    RForTherapist.Cols.Insert(0, new XmlCol() { StyleType = 1 });

                    for (short Col = 0; Col < Cols; Col++)
                    {
                        SpaCell Cell = this.Board[0, Col];
                        // Header spans come from row-0 cells, which hold the type's Qty for its
                        // first unit and 0 for the rest. A type with Qty 3 therefore shows one
                        // header spanning three columns.
                        RForTherapist.Cols.Add(new XmlCol() { StyleType = 4, Header = Cell.Desc, ColSpan = Cell.ColSpan });
                    }

                    for (short Row = 0; Row < Rows; Row++)
                    {
                        SpaCell Cell = this.Board[Row, 0];
                        // The minute label is inserted at index 0 first and the hour label after
                        // it, so the hour ends up leftmost. Row + 1 steps past the header row.
                        Board.Rows[Row + 1].Cols.Insert(0, new XmlCol() { StyleType = 5, Header = Cell.Time.ToString("mm"), ColSpan = 1 });
                        // An hour label spans 60/ActvInterval slots on whole-hour rows and 0
                        // elsewhere. Example: with 15-minute slots it is 4 at 08:00 and 0 at
                        // 08:15, 08:30 and 08:45.
                        Board.Rows[Row + 1].Cols.Insert(0, new XmlCol() { StyleType = 5, Header = Cell.Time.ToString("HH"), ColSpan = (short)((Cell.Time - this.TimeStart).TotalMinutes % 60 > 0 ? 0 : (60/ this.ActvInterval))});
                    }
                }
                catch { Board = new XmlBoard(); }

                return Board;
            }
        }

        /// <summary>
        /// Transposed layout: each grid column becomes a row and each time slot becomes a column.
        /// Bookings span right by duration and covered cells are zeroed. Two header rows are added
        /// on top, hours then minutes, and each body row starts with the column's description cell.
        /// </summary>
        XmlBoard Horizontal
        {
            get
            {
                XmlBoard Board = new XmlBoard();

                try
                {
                    Board.Rows = new List<XmlRow>();

                    // Rows and Cols are swapped relative to the grid, and cells are read as
                    // Board[Col, Row].
                    short Rows = (short)(this.Board.GetUpperBound(1) + 1);
                    short Cols = (short)(this.Board.GetUpperBound(0) + 1);

                    for (short Row = 0; Row < Rows; Row++)
                    {
                        XmlRow R = new XmlRow();
                        R.Cols = new List<XmlCol>();

                        for (short Col = 0; Col < Cols; Col++)
                        {
                            SpaCell Cell = this.Board[Col, Row];

                            XmlCol C = new XmlCol(Cell) { StyleType = 3 };
                            C.RowSpan = C.ColSpan = 1;

                            short Span = 1;
                            if (Cell.Filled)
                            {
                                Span = (short)((Cell.End - Cell.Time).TotalMinutes / ActvInterval);
                                // The span is capped at the remaining time slots in this row.
                                if (Span > (Cols - Col))
                                    Span = (short)(Cols - Col);
                            }
                            if (Span > 1)
                            {
                                C.ColSpan = Span;
                                C.RowSpan = -1;
                            }

                            C.OnTheHour = (Cell.Time - TimeStart).TotalMinutes % 60 == 0;
                            C.Lang = _Lang;
                            C.Horizental = true;
                            R.Cols.Add(C);
                        }

                        Board.Rows.Add(R);
                    }

                    for (short Row = 0; Row < Board.Rows.Count; Row++)
                    {
                        for (short Col = 0; Col < Board.Rows[Row].Cols.Count; Col++)
                        {
                            if (Board.Rows[Row].Cols[Col].ColSpan > 1)
                            {
                                for (short i = 1; i < Board.Rows[Row].Cols[Col].ColSpan; i++)
                                {
                                    // Zeroes the cells to the right that a horizontal span covers.
                                    Board.Rows[Row].Cols[Col + i].RowSpan = Board.Rows[Row].Cols[Col + i].ColSpan = 0;
                                }
                            }
                        }
                    }

                    XmlRow RForTherapist = new XmlRow();

                    // Inserted first, then pushed down by the hour row inserted after it. It ends
                    // up at index 1 and holds the minute labels.
                    Board.Rows.Insert(0, RForTherapist);
                    RForTherapist.Cols = new List<XmlCol>();

                    RForTherapist.Cols.Insert(0, new XmlCol() { StyleType = 2 });

                    XmlRow RForHour = new XmlRow();

                    Board.Rows.Insert(0, RForHour);
                    RForHour.Cols = new List<XmlCol>();
                    RForHour.Cols.Insert(0, new XmlCol() { StyleType = 2 });

                    // Body rows start after the hour row and the minute row.
                    short DynRow = 2;
                    for (short Col = 0; Col < Cols; Col++)
                    {
                        SpaCell Cell = this.Board[Col, 0];
                        RForTherapist.Cols.Add(new XmlCol() { StyleType = 4, Header = Cell.Time.ToString("mm"), ColSpan = 1 });
                        // Hour headers span 60/ActvInterval slots on whole hours, the same rule as
                        // the Vertical row labels.
                        RForHour.Cols.Add(new XmlCol() { StyleType = 4, Header = Cell.Time.ToString("HH"), ColSpan = (short)((Cell.Time - TimeStart).TotalMinutes % 60 > 0 ? 0 : (60 / this.ActvInterval)) });
                    }

                    for (short Row = 0; Row < Rows; Row++)
                    {
                        SpaCell Cell = this.Board[0, Row];
                        // The label for each grid column comes from its row-0 cell. Its ColSpan
                        // (Qty for the first unit of a type, 0 for the others) groups the units of
                        // one type.
                        Board.Rows[Row + DynRow].Cols.Insert(0, new XmlCol() { StyleType = 5, Header = Cell.Desc, ColSpan = Cell.ColSpan });
                    }
                }
                catch { Board = new XmlBoard(); }

                return Board;
            }
        }

        /// <summary>
        /// Lazily built grid. Every cell gets its slot time, type and description. Each
        /// DailyTimings entry is then placed unit by unit into the first column of its type that
        /// CellEmpty accepts and whose start-row cell is free. Setting it replaces the grid
        /// outright, and later reads use the new array.
        /// </summary>
        public virtual SpaCell[,] Board
        {
            get
            {
                if (_Board == null)
                {
                    #region Build Board
                    // Rows truncates, so a partial last slot is dropped. Example: 08:00 to 20:30
                    // with 60-minute slots gives 12 rows, the last at 19:00.
                    _Board = new SpaCell[Rows, Cols];

                    short Row = 0;
                    DateTime Time = TimeStart;
                    while (Time < TimeEnd && Row < Rows)
                    {
                        short Col = 0;
                        // Columns follow the order of ActivityTypes.Values, each type taking Qty
                        // adjacent columns. Row 0 of each column identifies its type for all later
                        // lookups.
                        foreach (ActivityType T in ActivityTypes.Values)
                        {
                            short Qty = T.Qty;
                            short ActivityId = T.ActivityId;

                            for (short z = 0; z < Qty; z++)
                            {
                                // Row 0 carries the header span (Qty on the first unit of a type,
                                // 0 on the rest) and later rows carry -1. The cell's Window starts
                                // at TimeEnd.
                                _Board[Row, Col] = NewCell(Row, Col, Time, ActivityId, T.Desc, Row > 0 ? (short)-1 : (z == 0 ? Qty : (short)0), (short)T.Type, TimeEnd, T.DeptId);
                                Col++;
                            }
                        }

                        Time = Time.AddMinutes(ActvInterval);
                        Row++;
                    }

                    foreach (Activity T in DailyTimings)
                    {
                        // Units of one multi-quantity activity share a fresh Link from Ticks, so
                        // UpdGroup and Remove(Link) can treat them together. A single unit keeps
                        // Link 0.
                        long Link = 0;

                        if (T.Qty > 1)
                            Link = Ticks;

                        for (short Bulk = 0; Bulk < T.Qty; Bulk++)
                        {
                            for (short Col = 0; Col < _Board.GetUpperBound(1) + 1; Col++)
                            {
                                if (_Board[0, Col].BoardId == T.ActivityId)
                                {
                                    DateTime Start = T.Start;
                                    DateTime End = T.End;

                                    // A column is taken only if no filled cell in it overlaps the
                                    // activity. Otherwise the search moves to the next column of
                                    // the same type, and if none fits the unit is not placed.
                                    if (CellEmpty(Col, Start, End))
                                    {
                                        // The row is the minutes from TimeStart divided by the
                                        // slot length, truncated. Starts before TimeStart clamp to
                                        // row 0. Example: TimeStart 08:00, 30-minute slots, start
                                        // 09:45 gives row 3 (09:30).
                                        Row = (short)(((Start < TimeStart ? TimeStart : Start) - TimeStart).TotalMinutes / ActvInterval);
                                        SpaCell C = _Board[Row, Col];

                                        if (!C.Filled)
                                        {
                                            C.End = T.End;
                                            C.Filled = true;
                                            // Only this adds line's bookings are clickable.
                                            C.Clickable = T.AddsLineId == _AddsId;
                                            if (C.Type == (int)EldeTro.eBoardColType.Therapist)
                                                Link = Ticks;
                                            C.Activity = NewActivity(C.BoardId, T.Guest, T.Treat.TreatId, T.Therapist != null ? T.Therapist.WorkerId : (short)0, T.AddsLineId, T.Remark, T.GenderId, T.Gender, C.Desc, Link, T.Mine);
                                            C.Activity.Start = Start;
                                            C.Activity.End = End;
                                            C.Activity.AltCol = T.AltCol;
                                            C.Activity.AltRow = T.AltRow;
                                            // Caps the Window of the rows above in this column at
                                            // this booking's slot time.
                                            SetWindow(Row, Col, C.Time);
                                            // Stops at the first column used, so each unit of Qty
                                            // takes one column.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }

                return _Board;
            }

            // Replaces the grid outright, bypassing the build above.
            set { _Board = value; }
        }

        bool? _NeedTherapist = null;
        /// <summary>
        /// True when at least one activity type is a therapist column. The result is cached.
        /// </summary>
        public bool NeedTherapist
        {
            get
            {
                if (_NeedTherapist == null)
                {
                    #region Calc
                    _NeedTherapist = (ActivityTypes.Values.Where(AT => AT.Type == (int)EldeTro.eBoardColType.Therapist).ToList().Count > 0);
                    #endregion
                }

                return _NeedTherapist.Value;
            }
        }

        List<Activity> _DailyTimings = null;
        /// <summary>
        /// Activities that overlap the board window, plus _Guess. The first read also copies every
        /// loaded activity into _Timings. Because the result is cached, that copy happens once per
        /// instance.
        /// </summary>
        protected List<Activity> DailyTimings
        {
            get
            {
                if (_DailyTimings == null)
                {
                    foreach (Activity A in Activities)
                        _Timings.Add(A);

                    // The four tests together keep any activity touching [TimeStart, TimeEnd],
                    // including ones that only meet an edge. Example: a booking from 06:00 to
                    // 08:00 is kept when TimeStart is 08:00.
                    _DailyTimings = _Timings.Where(T => (T.Start <= TimeStart && T.End >= TimeEnd) ||
                                                        (T.Start <= TimeStart && T.End >= TimeStart && T.End <= TimeEnd) ||
                                                        (T.Start >= TimeStart && T.Start <= TimeEnd && T.End >= TimeEnd) ||
                                                        (T.Start >= TimeStart && T.End <= TimeEnd)).ToList();

                    if (_Guess != null)
                        _DailyTimings.Add(_Guess);
                }

                return _DailyTimings;
            }
        }

        List<Activity> _TodayTimings = null;
        /// <summary>
        /// Stored activities for the board date used by therapist availability. It holds active
        /// bookings of other adds lines, then every active booking of this adds line. Each is
        /// flagged Mine when its adds line belongs to the same order group.
        /// </summary>
        protected List<Activity> TodayTimings
        {
            get
            {
                if (_TodayTimings == null)
                {
                    _TodayTimings = new List<Activity>();

                    DateTime Date = new DateTime(StartDay.Year, StartDay.Month, StartDay.Day, 0, 0, 0);

                    List<EldeTro.Cache.bxActivities> Res = _Data.Activities(ItemId, Date.Date);

                    EldeTro.Cache.bxAdds CurrentAdd = _Data.Adds(ItemId, _AddsId);
                    // Adds lines with the same order and line type as the current one. Their line
                    // ids decide the Mine flag.
                    List<EldeTro.Cache.bxAdds> GroupAdds = _Data.Adds(ItemId, CurrentAdd.iOrderId, CurrentAdd.iLineType);
                    Dictionary<int, int> GroupIndex = new Dictionary<int, int>();
                    foreach (EldeTro.Cache.bxAdds I in GroupAdds)
                    {
                        GroupIndex.Add(I.iLineId, 0);
                    }

                    foreach (EldeTro.Cache.bxActivities T in Res)
                    {
                        // Under MSSQL the stored status is re-derived. A row stays Active only if
                        // its adds row and adds line are active with line type 0, and its
                        // reservation line, if any, is active too. Otherwise it is marked Deleted
                        // on the cached row object itself.
                        if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active && _Data.eWhichDB() == EldeTro.eWhichDB_t.MSSQL)
                        {
                            EldeTro.Cache.bxAdds A = _Data.Adds(ItemId, T.iAddsLineId);
                            bool Active = A.iStatus == (int)EldeTro.eDbRowStatus_t.Active && A.iLineStatus == (int)EldeTro.eDbRowStatus_t.Active &&
                                A.iLineType == 0;

                            if (Active && A.iReservationLineId > 0)
                            {
                                EldeTro.Cache.bxReservations L = _Data.ResLine(ItemId, A.iReservationLineId);
                                if (L.iStatus != (int)EldeTro.eDbRowStatus_t.Active || L.iLineStatus != (int)EldeTro.eDbRowStatus_t.Active)
                                    Active = false;
                            }

                            T.iStatus = Convert.ToInt16(Active ? EldeTro.eDbRowStatus_t.Active : EldeTro.eDbRowStatus_t.Deleted);
                        }

                        if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active && T.iAddsLineId != _AddsId)
                        {
                            // Rows with activity id -1 are dropped when the current adds' order
                            // differs from the order passed to the constructor.
                            if (T.iActivityId == -1 && CurrentAdd.iOrderId != _OrderId)
                                continue;

                            short Worker = T.iWorkerId;

                            byte Gender = 0;
                            // If the worker lookup throws, the row is kept with worker 0 and
                            // gender 0.
                            try
                            {
                                Gender = Workers[Worker].Gender;
                            }
                            catch
                            {
                                Worker = 0;
                            }

                            _TodayTimings.Add(new Activity { Guest = T.sGuestName, Treat = new Treatment { TreatId = T.iTreatId }, Therapist = new Worker { WorkerId = Worker, Gender = Worker != 0 ? Gender : (byte)0 }, AddsLineId = T.iAddsLineId, Remark = T.sRemark, ActivityId = T.iActivityId, Qty = T.iQty, Start = T.dtStart, End = T.dtEnd, Mine = GroupIndex.ContainsKey(T.iAddsLineId) });
                        }
                    }

                    // Without a positive adds id there are no own stored bookings to add.
                    if (_AddsId > 0)
                    {
                        foreach (EldeTro.Cache.bxActivities T in _Data.Activities(ItemId, _AddsId))
                        {
                            if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active && _Data.eWhichDB() == EldeTro.eWhichDB_t.MSSQL)
                            {
                                EldeTro.Cache.bxAdds A = _Data.Adds(ItemId, T.iAddsLineId);
                                bool Active = A.iStatus == (int)EldeTro.eDbRowStatus_t.Active && A.iLineStatus == (int)EldeTro.eDbRowStatus_t.Active &&
                                    A.iLineType == 0;

                                if (Active && A.iReservationLineId > 0)
                                {
                                    EldeTro.Cache.bxReservations L = _Data.ResLine(ItemId, A.iReservationLineId);
                                    if (L.iStatus != (int)EldeTro.eDbRowStatus_t.Active || L.iLineStatus != (int)EldeTro.eDbRowStatus_t.Active)
                                        Active = false;
                                }

                                T.iStatus = Convert.ToInt16(Active ? EldeTro.eDbRowStatus_t.Active : EldeTro.eDbRowStatus_t.Deleted);
                            }

                            if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active)
                            {
                                short Worker = T.iWorkerId;

                                byte Gender = 0;
                                try
                                {
                                    Gender = Workers[Worker].Gender;
                                }
                                catch
                                {
                                    Worker = 0;
                                }

                                _TodayTimings.Add(new Activity { Guest = T.sGuestName, Treat = new Treatment { TreatId = T.iTreatId }, Therapist = new Worker { WorkerId = Worker, Gender = Worker != 0 ? Gender : (byte)0 }, AddsLineId = T.iAddsLineId, Remark = T.sRemark, ActivityId = T.iActivityId, Qty = T.iQty, Start = T.dtStart, End = T.dtEnd, Mine = GroupIndex.ContainsKey(T.iAddsLineId) });
                            }
                        }
                    }
                }

                return _TodayTimings;
            }
        }

        /// <summary>
        /// Convenience overload that builds a working cell.
        /// </summary>
        public SpaCell NewCell(short Row, short Col, DateTime Time, short Activity, string Desc, short ColSpan, short Type, DateTime Window, short Dept)
        {
            return new SpaCell(Row, Col, Time, Activity, Desc, ColSpan, Type, Window, Dept, true);
        }

        public SpaCell NewCell(short Row, short Col, DateTime Time, short Activity, string Desc, short ColSpan, short Type, DateTime Window, short Dept, bool Working)
        {
            return new SpaCell(Row, Col, Time, Activity, Desc, ColSpan, Type, Window, Dept, Working);
        }

        /// <summary>
        /// Reports whether a booking from Start to End fits in column Col. It walks rows top-down
        /// until a slot begins after End, and fails on any filled cell that contains Start,
        /// contains End, or lies inside the range. Example: against 09:00 to 10:00, the request
        /// 09:30 to 10:30 fails, while 10:00 to 11:00 fits because touching ends are allowed.
        /// </summary>
        protected bool CellEmpty(short Col, DateTime Start, DateTime End)
        {
            bool Empty = true;

            for (short Row = 0; Row < Board.GetUpperBound(0) + 1; Row++)
            {
                SpaCell C = Board[Row, Col];

                // Cells starting after End cannot overlap, so scanning stops there.
                if (C.Time > End)
                    break;

                if (C.Filled)
                {
                    if (Start >= C.Time && Start < C.End)
                    {
                        Empty = false;
                        break;
                    }
                    if (End > C.Time && End < C.End)
                    {
                        Empty = false;
                        break;
                    }
                    if (Start <= C.Time && End >= C.End)
                    {
                        Empty = false;
                        break;
                    }
                }
            }

            return Empty;
        }

        /// <summary>
        /// Wraps booking data in an Activity with treatment and worker names resolved. Treat and
        /// Therapist are always non-null on the result. A non-zero worker id is looked up without a
        /// guard, so a failing lookup propagates to the caller.
        /// </summary>
        public Activity NewActivity(short ActivityId, string Guest, long Treat, short Worker, int AddsLineId, string Remark, byte GenderId, string Gender, string Desc, long Link, bool Mine)
        {
            return new Activity
            {
                Guest = Guest,
                Treat = new Treatment { TreatId = Treat, Desc = TreatmentName(Treat) },
                Therapist = new Worker { WorkerId = Worker, Name = WorkerName(Worker), Gender = Worker != 0 ? Workers[Worker].Gender : (byte)0 },
                AddsLineId = AddsLineId,
                Remark = Remark,
                GenderId = GenderId,
                Gender = Gender,
                Desc = Desc,
                ActivityId = ActivityId,
                Link = Link,
                Mine = Mine
            };
        }

        /// <summary>
        /// Whole slots between TimeStart and TimeEnd, truncated. Example: 08:00 to 20:00 with
        /// 30-minute slots gives 24.
        /// </summary>
        protected short Rows
        {
            get
            {
                return (short)((TimeEnd - TimeStart).TotalMinutes / ActvInterval);
            }
        }

        /// <summary>
        /// Sum of every activity type's Qty, one column per unit.
        /// </summary>
        protected virtual short Cols
        {
            get
            {
                short Count = 0;
                foreach (ActivityType T in ActivityTypes.Values)
                    Count += T.Qty;

                return Count;
            }
        }

        /// <summary>
        /// Sets Window of rows 0 to Row-1 in the column to the given time. Quantities and
        /// Durations(Row, Col) read that value as the latest end allowed for a booking starting in
        /// those rows.
        /// </summary>
        protected void SetWindow(int Row, int Col, DateTime Window)
        {
            for (int R = 0; R < Row; R++)
                Board[R, Col].Window = Window;
        }

        public short ItemId
        {
            get { return _ItemId; }
        }

        short _ParentItemId = -1;
        /// <summary>
        /// Loaded once from the item record, with -1 meaning "not loaded yet".
        /// </summary>
        protected short ParentItemId
        {
            get
            {
                if (_ParentItemId == -1)
                {
                    _ParentItemId = _Data.Item(ItemId).iParentItemId;
                }

                return _ParentItemId;
            }
        }

        #endregion

        #region Treatments

        Dictionary<long, Treatment> _Treatments = null;
        /// <summary>
        /// Active treatment types by id, with description and department. Later duplicates of an id
        /// overwrite earlier ones.
        /// </summary>
        protected Dictionary<long, Treatment> Treatments
        {
            get
            {
                if (_Treatments == null)
                {
                    _Treatments = new Dictionary<long, Treatment>();

                    foreach (EldeTro.Cache.bxActvTreatTypes I in _Data.ActvTreatTypes(ItemId))
                    {
                        if (!I.bActive)
                            continue;

                        Treatment T = new Treatment
                        {
                            TreatId = I.iTreatId,
                            Desc = I.sDesc,
                            DeptId = I.iDeptId
                        };
                        _Treatments[T.TreatId] = T;
                    }
                }

                return _Treatments;
            }
        }

        /// <summary>
        /// Returns the treatment's description. An unknown id falls back to a fixed literal instead
        /// of throwing.
        /// </summary>
        public virtual string TreatmentName(long Treatment)
        {
            try
            {
                return Treatments[Treatment].Desc;
            }
            catch { }

            return "פעילות";
        }

        List<Treatment> _ExtraTreatments;
        /// <summary>
        /// Treatments allowed for this extra, read from active joins of type
        /// BoardAllowedTreatsForExtra. A non-empty sText is parsed as the id and overrides
        /// iRightId. A value that does not parse throws.
        /// </summary>
        public List<Treatment> ExtraTreatments
        {
            get
            {
                if (_ExtraTreatments == null)
                {
                    List<EldeTro.Cache.bxtblJoins> Joins = _Data.TblJoins(ItemId, EldeTro.eJoinType_t.BoardAllowedTreatsForExtra, ExtraId);
                    _ExtraTreatments = new List<Treatment>();
                    foreach (EldeTro.Cache.bxtblJoins I in Joins)
                    {
                        if (!I.bActive)
                            continue;

                        long Id = I.iRightId;
                        if (!string.IsNullOrEmpty(I.sText))
                            Id = Convert.ToInt64(I.sText);

                        _ExtraTreatments.Add(new Treatment { TreatId = Id });
                    }
                }

                return _ExtraTreatments;
            }
        }

        /// <summary>
        /// Treatments offered for a department. When the extra has allowed treatments, those are
        /// returned in join order and ids missing from Treatments are skipped. Otherwise the
        /// department's treatments are returned sorted by description.
        /// </summary>
        public List<Treatment> DeptTreatments(short Dept)
        {
            List<Treatment> Ls = null;

            if (ExtraTreatments.Count > 0)
            {
                Ls = new List<Treatment>();

                foreach (Treatment T in ExtraTreatments)
                {
                    try
                    {
                        Ls.Add(Treatments[T.TreatId]);
                    }
                    catch { }
                }

                return Ls;
            }

            Ls = Treatments.Values.Where(T => T.DeptId == Dept).OrderBy(T => T.Desc).ToList();
            return Ls;
        }

        /// <summary>
        /// Treatments the given worker may perform here. It starts from the extra's department or
        /// sub-department, falling back to the default department when those have none. It then
        /// keeps those the worker qualifies for and that ExtraTreats allows, where an empty list
        /// means no restriction.
        /// </summary>
        public List<Treatment> WorkerTreatments(short WorkerId)
        {
            Worker W = Workers[WorkerId];

            List<Treatment> Treats = new List<Treatment>();

            List<Treatment> Tops = this.Treatments.Values.Where(T => T.DeptId == _ExtraDept || T.DeptId == _ExtraSubDept).OrderBy(T => T.Desc).ToList();
            if (Tops.Count == 0)
                Tops = this.Treatments.Values.Where(T => T.DeptId == (int)EldeTro.eTreatDepartment.DefaultDeptId).OrderBy(T => T.Desc).ToList();

            foreach (Treatment Column in Tops)
            {
                if (W.Qualify(Column.TreatId))
                    if (ExtraTreats == null || ExtraTreats.Count == 0 || ExtraTreats.Contains(Column.TreatId))
                    {
                        Treats.Add(Column);
                    }
            }

            return Treats;
        }

        List<long> _ExtraTreats;
        /// <summary>
        /// Ids of treatments allowed for this extra, parsed the same way as ExtraTreatments.
        /// Inactive joins are included here. An empty list means no restriction to callers.
        /// </summary>
        protected List<long> ExtraTreats
        {
            get
            {
                if (_ExtraTreats == null)
                {
                    List<EldeTro.Cache.bxtblJoins> Joins = _Data.TblJoins(ItemId, EldeTro.eJoinType_t.BoardAllowedTreatsForExtra, _ExtraId);
                    _ExtraTreats = Joins.Select(T => T.sText != null && T.sText != string.Empty ? Convert.ToInt64(T.sText) : T.iRightId).ToList();
                }

                return _ExtraTreats;
            }
        }

        #endregion

        #region Workers
        /// <summary>
        /// Name of the worker, or an empty string if the lookup fails.
        /// </summary>
        public string WorkerName(short Worker)
        {
            try
            {
                return Workers[Worker].Name;
            }
            catch { }

            return string.Empty;
        }

        protected ActivityTypes _ActivityTypes = null;
        /// <summary>
        /// Activity type catalogue for this item and extra. Its Values order fixes the grid column
        /// order, and Types maps activity id to type. Created once per instance.
        /// </summary>
        public virtual ActivityTypes ActivityTypes
        {
            get
            {
                if (_ActivityTypes == null)
                {
                    _ActivityTypes = new ActivityTypes
                    {
                        ItemId = this.ItemId,
                        Data = _Data,
                        ExtraDept = _ExtraDept,
                        ExtraId = _ExtraId,
                        SubItemId = _SubItemId,
                        GuestRoom = _Data.Translate("Guest Room", _Lang),
                        Qty = _Qty
                    };
                }

                return _ActivityTypes;
            }
        }

        /// <summary>
        /// Description of the activity type, or an empty string for an unknown id.
        /// </summary>
        protected string ActivityName(short Activity)
        {
            try
            {
                return ActivityTypes.Types[Activity].Desc;
            }
            catch { }

            return string.Empty;
        }

        /// <summary>
        /// Checks one worker for a booking on the board day. It returns (true, null) when free,
        /// otherwise false with conflict codes. The checks run in order: qualification for a
        /// positive treatment, roster coverage, then overlap with this worker's grid bookings.
        /// Guides already booked on the same activity are not treated as overlapping.
        /// </summary>
        protected Tuple<bool, List<byte>> Therapist(long Treatment, short Worker, DateTime Start, DateTime End, short Activity)
        {
            if (Treatment > 0 && !Attendants[Worker].Qualify(Treatment))
                return new Tuple<bool, List<byte>>(false, new List<byte>() { (byte)EldeTro.eConflictType_t.Treat });

            Worker Ws = new Worker
            {
                Desc = Workers[Worker].Desc,
                Enabled = true,
                Name = Workers[Worker].Name,
                Treats = Workers[Worker].Treats,
                Type = Workers[Worker].Type,
                Unavailable = false,
                WorkerId = Worker,
                Gender = Worker != 0 ? Workers[Worker].Gender : (byte)0
            };
            Worker W = Ws;
            // ApplyRoster returns the list unchanged when the scheduler is off, so the worker
            // stays enabled.
            List<Worker> Ls = ApplyRoster(new List<Worker> { W }, Start, End);

            // Only enabled entries survive. A worker whose shifts don't cover the range leaves an
            // empty list.
            Ls = Ls.Where(T => T.Enabled).ToList();

            if (Ls.Count == 0 || !Ls[0].Enabled) //out of roster limit or taken by other branch
                return new Tuple<bool, List<byte>>(false, new List<byte>() { (byte)EldeTro.eConflictType_t.NotInRoster });

            for (int Row = 0; Row < this.Board.GetUpperBound(0) + 1; Row++)
            {
                for (int Col = 0; Col < this.Board.GetUpperBound(1) + 1; Col++)
                {
                    SpaCell C = this.Board[Row, Col];
                    if (C.Filled && C.Activity.Therapist.WorkerId == Worker)
                    {
                        if (!(C.Activity.ActivityId == Activity && W.Type == (int)EldeTro.eWorkerType_t.Guide))
                        {
                            // Start inside an existing booking gives Taken, End inside gives
                            // TakenAfter, and wrapping it gives both. Example against 10:00 to
                            // 11:00: 10:30 to 11:30 is Taken, 09:30 to 10:30 is TakenAfter, and
                            // 09:00 to 12:00 is both.
                            if (Start >= C.Time && Start < C.End)
                                return new Tuple<bool, List<byte>>(false, new List<byte>() { (byte)EldeTro.eConflictType_t.Taken });

                            if (End > C.Time && End < C.End)
                                return new Tuple<bool, List<byte>>(false, new List<byte>() { (byte)EldeTro.eConflictType_t.TakenAfter });

                            if (Start < C.Time && End >= C.End)
                                return new Tuple<bool, List<byte>>(false, new List<byte>() { (byte)EldeTro.eConflictType_t.Taken, (byte)EldeTro.eConflictType_t.TakenAfter });
                        }
                    }
                }
            }

            return new Tuple<bool, List<byte>>(true, null);
        }

        /// <summary>
        /// True when the gender capacity is already used during Start to End. The given cell is not
        /// counted. A configured count of 0 for that gender means no cap, and the method returns
        /// false. Capacity is the larger of the configured count and the rostered workers of that
        /// gender whose shift covers the range.
        /// </summary>
        protected bool TherapistGenderConflics(short Row, short Col, byte Gender, DateTime Start, DateTime End)
        {
            if (Gender == (byte)EldeTro.eGender_t.Male && NumOfManWorkers == 0)
                return false;
            if (Gender == (byte)EldeTro.eGender_t.Female && NumOfWomanWorkers == 0)
                return false;

            // Roster entries for the board day whose shift spans the whole range, narrowed below
            // to the requested gender.
            List <Roster> Ls = RosterTodate(TimeStart).Where(R => R.Start <= Start && R.End >= End).ToList();

            byte MaxGenWorkers = 0;

            if (Gender == (byte)EldeTro.eGender_t.Male)
            {
                MaxGenWorkers = NumOfManWorkers;
                Ls = Ls.Where(R => Workers[(short)R.Worker].Gender == (byte)EldeTro.eGender_t.Male).ToList();
            }
            if (Gender == (byte)EldeTro.eGender_t.Female)
            {
                MaxGenWorkers = NumOfWomanWorkers;
                Ls = Ls.Where(R => Workers[(short)R.Worker].Gender == (byte)EldeTro.eGender_t.Female).ToList();
            }

            byte a = (byte)Ls.Count;
            if (MaxGenWorkers < a)
                MaxGenWorkers = a;

            // Reached only when a cap is configured but the capacity works out to 0, so the gender
            // counts as full.
            if (MaxGenWorkers == 0)
                return true;

            byte GenWorkers = 0;
            for (int R = 0; R < this.Board.GetUpperBound(0) + 1; R++)
            {
                for (int C = 0; C < this.Board.GetUpperBound(1) + 1; C++)
                {
                    // Skips the cell being edited, so an existing booking does not count against
                    // itself. Row and Col of -1 skip nothing.
                    if (R == Row && C == Col)
                        continue;

                    // Returns as soon as the count reaches capacity, without scanning the rest of
                    // the grid.
                    if(GenWorkers >= MaxGenWorkers)
                        return true;

                    SpaCell Cell = this.Board[R, C];

                    if (Cell.Filled && Cell.Type == (int)EldeTro.eBoardColType.Therapist)
                    {
                        // A therapist-column booking counts only when its requested GenderId
                        // equals Gender, and it has no assigned worker of another gender and no
                        // assigned guide.
                        if (!(Cell.Activity.Therapist != null && Cell.Activity.Therapist.WorkerId > 0 && Cell.Activity.Therapist.Gender != Gender ||
                            Cell.Activity.Therapist != null && Cell.Activity.Therapist.WorkerId > 0 && Workers[Cell.Activity.Therapist.WorkerId].Type == (byte)EldeTro.eWorkerType_t.Guide ||
                            Cell.Activity.GenderId != Gender))
                        {
                            // Each overlap test adds separately, so a booking that contains both
                            // Start and End adds 2.
                            if (Start >= Cell.Time && Start < Cell.End)
                                GenWorkers += 1;

                            if (End > Cell.Time && End < Cell.End)
                                GenWorkers += 1;

                            if (Start < Cell.Time && End > Cell.End)
                                GenWorkers += 1;
                        }
                    }
                }
            }

            return GenWorkers >= MaxGenWorkers;
        }

        /// <summary>
        /// Checks both genders at once and returns [male full, female full]. Each capacity is
        /// computed as in TherapistGenderConflics. A therapist-column booking counts for a gender
        /// when either its requested gender or its assigned worker's gender matches. Guides are
        /// excluded, and a gender with configured count 0 is always reported as not full.
        /// </summary>
        protected List<bool> TherapistGendersConflic(DateTime Start, DateTime End)
        {
            List<Roster> Ls = RosterTodate(TimeStart).Where(R => R.Start <= Start && R.End >= End).ToList();

            byte MaxManWorkers = NumOfManWorkers;
            byte b = (byte)Ls.Where(R => Workers[(short)R.Worker].Gender == (byte)EldeTro.eGender_t.Male).ToList().Count;
            if (MaxManWorkers < b)
                MaxManWorkers = b;

            byte MaxWomanWorkers = NumOfWomanWorkers;
            b = (byte)Ls.Where(R => Workers[(short)R.Worker].Gender == (byte)EldeTro.eGender_t.Female).ToList().Count;
            if (MaxWomanWorkers < b)
                MaxWomanWorkers = b;

            byte GenManWorkers = 0;
            byte GenWomanWorkers = 0;
            for (int R = 0; R < this.Board.GetUpperBound(0) + 1; R++)
            {
                for (int C = 0; C < this.Board.GetUpperBound(1) + 1; C++)
                {
                    // Stops early once both genders reach capacity. Each flag is then true only if
                    // that gender has a configured count.
                    if (GenManWorkers >= MaxManWorkers && GenWomanWorkers >= MaxWomanWorkers)
                        return new List<bool> { NumOfManWorkers != 0, NumOfWomanWorkers != 0 } ;

                    SpaCell Cell = this.Board[R, C];

                    if (Cell.Filled && Cell.Type == (int)EldeTro.eBoardColType.Therapist)
                    {
                        if (!(Cell.Activity.Therapist != null && Cell.Activity.Therapist.WorkerId > 0 && Workers[Cell.Activity.Therapist.WorkerId].Type == (byte)EldeTro.eWorkerType_t.Guide))
                        {
                            if (Start >= Cell.Time && Start < Cell.End)
                            {
                                if (Cell.Activity.GenderId == (byte)EldeTro.eGender_t.Male || Cell.Activity.Therapist.Gender == (byte)EldeTro.eGender_t.Male)
                                    GenManWorkers += 1;
                                if (Cell.Activity.GenderId == (byte)EldeTro.eGender_t.Female || Cell.Activity.Therapist.Gender == (byte)EldeTro.eGender_t.Female)
                                    GenWomanWorkers += 1;
                            }
                            if (End > Cell.Time && End < Cell.End)
                            {
                                if (Cell.Activity.GenderId == (byte)EldeTro.eGender_t.Male || Cell.Activity.Therapist.Gender == (byte)EldeTro.eGender_t.Male)
                                    GenManWorkers += 1;
                                if (Cell.Activity.GenderId == (byte)EldeTro.eGender_t.Female || Cell.Activity.Therapist.Gender == (byte)EldeTro.eGender_t.Female)
                                    GenWomanWorkers += 1;
                            }
                            if (Start < Cell.Time && End > Cell.End)
                            {
                                if (Cell.Activity.GenderId == (byte)EldeTro.eGender_t.Male || Cell.Activity.Therapist.Gender == (byte)EldeTro.eGender_t.Male)
                                    GenManWorkers += 1;
                                if (Cell.Activity.GenderId == (byte)EldeTro.eGender_t.Female || Cell.Activity.Therapist.Gender == (byte)EldeTro.eGender_t.Female)
                                    GenWomanWorkers += 1;
                            }
                        }
                    }
                }
            }

            return new List<bool> { NumOfManWorkers != 0 && GenManWorkers >= MaxManWorkers, NumOfWomanWorkers != 0 && GenWomanWorkers >= MaxWomanWorkers };
        }

        /// <returns>first item validation result, second item is the rule number for exceptions</returns>
        protected Tuple<bool, List<byte>> Therapist(long Treatment, short Worker, DateTime Start, DateTime End, List<Activity> Timings)
        {
            if (!Attendants[Worker].Qualify(Treatment))
                return new Tuple<bool, List<byte>>(false, new List<byte>() { (byte)EldeTro.eConflictType_t.Treat });

            Worker Ws = new Worker
            {
                Desc = Attendants[Worker].Desc,
                Enabled = true,
                Name = Attendants[Worker].Name,
                Treats = Attendants[Worker].Treats,
                Type = Attendants[Worker].Type,
                Unavailable = false,
                WorkerId = Worker,
                Gender = Worker != 0 ? Attendants[Worker].Gender : (byte)0
            };
            Worker W = Ws;
            List<Worker> Ls = ApplyRoster(new List<Worker> { W }, Start, End);
            if (Ls.Count == 0 || !Ls[0].Enabled) //out of roster limit or taken by other branch
                return new Tuple<bool, List<byte>>(false, new List<byte>() { (byte)EldeTro.eConflictType_t.NotInRoster });

            return new Tuple<bool, List<byte>>(Timings.Where(T => T.Therapist != null && T.Therapist.WorkerId == Worker).ToList().Count == 0, new List<byte>() { (byte)EldeTro.eConflictType_t.NotInRoster });
        }

        /// <summary>
        /// Availability for any qualified attendant with no cell being edited. Row and Col are -1,
        /// and gender is unrestricted.
        /// </summary>
        public List<Worker> Therapists(long Treatment, DateTime Start, DateTime End)
        {
            return Therapists(Treatment, Start, End, -1, -1);
        }

        /// <summary>
        /// Get Available attendants
        /// </summary>
        public virtual List<Worker> Therapists(long Treatment, DateTime Start, DateTime End, short Row, short Col, byte Gender = 0)
        {
            List<Worker> Ls = new List<Worker>();

            //Check for today scheduling board, if Date is not today - pull worker's timings from completed timings (history)
            if (Start.Date == TimeStart.Date)
            {
                foreach (Worker W in Attendants.Values)
                {
                    if (Treatment > 0)
                    {
                        if (!W.Qualify(Treatment))
                            continue;
                    }

                    if (Gender != 0 && W.Gender != Gender)
                        continue;

                    // Works on a copy so the cached Attendants entries are never flagged.
                    Worker Wz = new Worker
                    {
                        Enabled = true,
                        Name = W.Name,
                        WorkerId = W.WorkerId,
                        Gender = W.Gender
                    };
                    Ls.Add(Wz);

                    // A worker already assigned to the cell being edited skips every further check
                    // and stays available. With Row or Col out of range or an empty cell, the
                    // exception is swallowed and the checks run normally.
                    try
                    {
                        if (this.Board[Row, Col].Activity.Therapist.WorkerId == Wz.WorkerId) continue;
                    }
                    catch { }

                    for (int R = 0; R < this.Board.GetUpperBound(0) + 1; R++)
                    {
                        // The inner break leaves only the column loop. This test then ends the row
                        // loop once the worker is disabled.
                        if (!Wz.Enabled) break;

                        for (int C = 0; C < this.Board.GetUpperBound(1) + 1; C++)
                        {
                            SpaCell Cell = this.Board[R, C];

                            if (Cell.Filled && Cell.Activity.Therapist.WorkerId == W.WorkerId)
                            {
                                if (Start >= Cell.Time && Start < Cell.End)
                                {
                                    Wz.Enabled = false;
                                    break;
                                }
                                if (End > Cell.Time && End < Cell.End)
                                {
                                    Wz.Enabled = false;
                                    break;
                                }
                                if (Start < Cell.Time && End >= Cell.End)
                                {
                                    Wz.Enabled = false;
                                    break;
                                }
                            }
                        }
                    }

                    foreach (var V in Overlaps(TodayTimings, Start, End))
                    {
                        if (!Wz.Enabled) break;

                        if (V.Therapist != null && V.Therapist.WorkerId != 0)
                        {
                            // The stored record of the very booking being edited (same times,
                            // activity, worker and marked Mine) is not allowed to block its own
                            // worker.
                            if (V.Start == Start && V.End == End && Row >= 0 && Col >= 0 && Board[Row, Col].Activity != null &&
                                V.ActivityId == Board[Row, Col].Activity.ActivityId && V.Therapist.WorkerId == Wz.WorkerId && V.Mine)
                            {
                                continue;
                            }

                            if (V.Therapist.WorkerId == W.WorkerId)
                                Wz.Enabled = false;
                        }
                    }

                    // A gender-capacity clash marks OutOfStock but leaves the worker enabled.
                    if (Wz.Enabled && W.Gender > 0)
                        Wz.OutOfStock = TherapistGenderConflics(Row, Col, W.Gender, Start, End);
                }
            }
            else //Not today
            {
                // For other days, availability comes from TimingsTodate, which covers pending
                // _Timings entries within that day plus stored activities.
                List<Activity> TodateTimings = TimingsTodate(Start.Date);
                List<Activity> Overlapping = Overlaps(TodateTimings, Start, End);

                foreach (Worker W in Attendants.Values)
                {
                    if (!W.Qualify(Treatment))
                        continue;

                    if (Gender != 0 && W.Gender != Gender)
                        continue;

                    Worker Wz = new Worker
                    {
                        Enabled = true,
                        Name = W.Name,
                        WorkerId = W.WorkerId,
                        Gender = W.Gender
                    };
                    Ls.Add(Wz);

                    foreach (Activity V in Overlapping)
                    {
                        if (V.Therapist != null && V.Therapist.WorkerId == W.WorkerId)
                        {
                            Wz.Enabled = false;
                            break;
                        }
                    }

                    if (Wz.Enabled && W.Gender > 0)
                        Wz.OutOfStock = TherapistGenderConflics(Row, Col, W.Gender, Start, End);
                }

            }

            #region Apply Roster
            // Roster entries can split or disable workers, so sorting happens after this step.
            Ls = ApplyRoster(Ls, Start, End);
            #endregion

            #region Sort Case Is Not Available

            List<Worker> OkWorkers = Ls.Where(T => T.Enabled).OrderBy(T => T.Name).ToList();
            foreach (var T in Ls.Where(T => !T.Enabled).OrderBy(T => T.Name).ToList())
                OkWorkers.Add(T);

            return OkWorkers;

            #endregion
        }

        /// <summary>
        /// Same as the main overload but for every attendant, with no treatment, gender, cell,
        /// TodayTimings or gender-capacity checks.
        /// </summary>
        public List<Worker> Therapists(DateTime Start, DateTime End)
        {
            List<Worker> Ls = new List<Worker>();

            //Check for today scheduling board, if Date is not today - pull worker's timings from completed timings (history)
            if (Start.Date == TimeStart.Date)
            {
                foreach (Worker W in Attendants.Values)
                {
                    Worker Wz = new Worker
                    {
                        Enabled = true,
                        Name = W.Name,
                        WorkerId = W.WorkerId,
                        Gender = W.Gender
                    };
                    Ls.Add(Wz);

                    for (int R = 0; R < this.Board.GetUpperBound(0) + 1; R++)
                    {
                        for (int C = 0; C < this.Board.GetUpperBound(1) + 1; C++)
                        {
                            SpaCell Cell = this.Board[R, C];

                            if (Cell.Filled && Cell.Activity.Therapist.WorkerId == W.WorkerId)
                            {
                                if (Start >= Cell.Time && Start < Cell.End)
                                {
                                    Wz.Enabled = false;
                                    break;
                                }
                                if (End > Cell.Time && End < Cell.End)
                                {
                                    Wz.Enabled = false;
                                    break;
                                }
                                if (Start < Cell.Time && End >= Cell.End)
                                {
                                    Wz.Enabled = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else //Not today
            {
                List<Activity> TodateTimings = TimingsTodate(Start.Date);
                List<Activity> Overlapping = Overlaps(TodateTimings, Start, End);

                foreach (Worker W in Attendants.Values)
                {
                    Worker Wz = new Worker
                    {
                        Enabled = true,
                        Name = W.Name,
                        WorkerId = W.WorkerId,
                        Gender = W.Gender
                    };
                    Ls.Add(Wz);

                    foreach (Activity V in Overlapping)
                    {
                        if (V.Therapist != null && V.Therapist.WorkerId == W.WorkerId)
                        {
                            Wz.Enabled = false;
                            break;
                        }
                    }
                }
            }

            #region Apply Roster
            Ls = ApplyRoster(Ls, Start, End);
            #endregion

            #region Sort Case Is Not Available

            List<Worker> OkWorkers = Ls.Where(T => T.Enabled).OrderBy(T => T.Name).ToList();
            foreach (var T in Ls.Where(T => !T.Enabled).OrderBy(T => T.Name).ToList())
                OkWorkers.Add(T);

            return OkWorkers;

            #endregion
        }

        /// <summary>
        /// When the worker scheduler is on, each worker is left-joined to its roster entries for
        /// Start's date. A worker stays enabled only if one shift covers all of Start to End. A
        /// worker without a shift comes back disabled and Unavailable. With the scheduler off the
        /// list is returned unchanged.
        /// </summary>
        public List<Worker> ApplyRoster(List<Worker> Therapists, DateTime Start, DateTime End)
        {
            if (UseWorkersScheduler)
            {
                List<Roster> Rosters = RosterTodate(Start);

                // Grouping on the listed fields merges identical worker entries. The join then
                // emits one worker per roster entry, so a worker with two shifts appears twice.
                // Fields outside the key, such as Type, are not carried over.
                Therapists = Therapists.GroupBy(
                    T => new { T.WorkerId, T.Name, T.Enabled, T.Treats, T.Gender, T.OutOfStock }).
                             GroupJoin(Rosters, G => G.Key.WorkerId, R => R.Worker, (G, GJR) => new { G, GJR }).
                             SelectMany(a => a.GJR.DefaultIfEmpty(), (a, LJR) => new Worker
                             {
                                 WorkerId = a.G.Key.WorkerId,
                                 Name = a.G.Key.Name,
                                 Enabled = a.G.Key.Enabled && (LJR != null && (LJR.Start <= Start && LJR.End >= End)),
                                 Unavailable = LJR == null || LJR.Start > Start,
                                 Desc = (LJR != null ? (LJR.Start <= Start && LJR.End >= End ? string.Empty : string.Format("{0}-{1}", LJR.Start.ToString("HH"), LJR.End.ToString("HH"))) : string.Empty),
                                 Treats = a.G.Key.Treats,
                                 Gender = a.G.Key.Gender,
                                 OutOfStock = a.G.Key.OutOfStock
                             }).ToList();
            }

            return Therapists;
        }

        Dictionary<DateTime, List<Roster>> _Roster = null;
        /// <summary>
        /// Active roster entries for a day, sorted by worker then start. They are cached by the
        /// exact DateTime passed, so calls with different times on the same day each load their own
        /// copy.
        /// </summary>
        public List<Roster> RosterTodate(DateTime Day)
        {
            if (_Roster == null)
                _Roster = new Dictionary<DateTime, List<Roster>>();

            try
            {
                // A missing key throws, and the catch below treats that as a cache miss.
                return _Roster[Day];
            }
            catch
            {
                List<EldeTro.Cache.bxWorkersScheduler> WorkersScheduler = _Data.WorkersScheduler(ItemId, Day.Date).OrderBy(R => R.iWorkerId).ThenBy(R => R.dtStart).ToList();

                List<Roster> Ls = new List<Roster>();
                foreach (EldeTro.Cache.bxWorkersScheduler T in WorkersScheduler)
                {
                    if (T.bActive)
                    {
                        Roster Ro = new Roster
                        {
                            End = T.dtEnd,
                            Start = T.dtStart,
                            Worker = T.iWorkerId
                        };
                        Ls.Add(Ro);
                    }
                }

                _Roster[Day] = Ls;
            }

            return _Roster[Day];
        }

        /// <summary>
        /// Active workers of Attendant type keyed by id, built once. Therapist checks index into
        /// this table.
        /// </summary>
        public virtual Dictionary<short, Worker> Attendants
        {
            get
            {
                if (_Attendants == null)
                {
                    _Attendants = new Dictionary<short, Worker>();
                    foreach (Worker W in Workers.Actives)
                    {
                        if (W.Type == (int)EldeTro.eWorkerType_t.Attendant)
                            _Attendants[W.WorkerId] = W;
                    }
                }

                return _Attendants;
            }
        }
        protected Dictionary<short, Worker> _Attendants = null;

        List<Worker> _Instructors = null;
        /// <summary>
        /// Active guides, copied into new Worker objects. When the extra restricts treatments, only
        /// guides qualified for at least one of them are kept.
        /// </summary>
        public List<Worker> Instructors
        {
            get
            {
                if (_Instructors == null)
                {
                    _Instructors = new List<Worker>();
                    foreach (Worker W in Workers.Actives)
                    {
                        if (W.Type == (int)EldeTro.eWorkerType_t.Guide)
                        {
                            bool Add = ExtraTreatments.Count == 0;

                            foreach (Treatment E in ExtraTreatments)
                            {
                                if (W.Qualify(E.TreatId))
                                {
                                    Add = true;
                                    break;
                                }
                            }

                            if (Add)
                                _Instructors.Add(new Worker { Enabled = true, Name = W.Name, Treats = W.Treats, WorkerId = W.WorkerId, Gender = W.Gender });
                        }
                    }
                }

                return _Instructors;
            }
        }

        ItemWorkers _Workers = null;
        /// <summary>
        /// Worker table for this item, created on first use.
        /// </summary>
        public ItemWorkers Workers
        {
            get
            {
                if (_Workers == null)
                {
                    _Workers = new ItemWorkers()
                    {
                        ItemId = ItemId,
                        Data = _Data
                    };
                }

                return _Workers;
            }
        }

        bool? _UseWorkersScheduler = null;
        /// <summary>
        /// True only when the parameter text equals "True" exactly, since the comparison uses
        /// bool.ToString and is case-sensitive.
        /// </summary>
        protected bool UseWorkersScheduler
        {
            get
            {
                if (_UseWorkersScheduler == null)
                    _UseWorkersScheduler = _Data.Params(ItemId, "bUseWorkersScheduler").sValue == true.ToString();
                return _UseWorkersScheduler.Value;
            }
        }

        #endregion

        #region Timings
        /// <summary>
        /// Loads the activities for StartDay once. It keeps active bookings of other adds lines
        /// and, when no timings were supplied, also this line's own stored bookings for this extra.
        /// Each becomes an Activity with worker, requested gender and a translated gender label.
        /// </summary>
        protected virtual List<Activity> AllActivities
        {
            get
            {
                if (_AllActivities == null)
                {
                    _AllActivities = new List<Activity>();

                    #region Current Data
                    DateTime Date = new DateTime(StartDay.Year, StartDay.Month, StartDay.Day, 0, 0, 0);

                    int OrderId = 0;

                    // A caller-supplied _Timings switches OrderId to the constructor's order id.
                    // That blocks the own-line pass below unless that id is 0. Otherwise an empty
                    // list is created here.
                    if (_Timings != null)
                        OrderId = _OrderId;
                    else
                        _Timings = new List<Activity>();

                    List<EldeTro.Cache.bxActivities> Res = null;

                    Res = _Data.Activities(ItemId, Date.Date);

                    // Sorted longest first so longer bookings are placed on the grid before
                    // shorter ones. The key uses only the Hours and Minutes components, so a
                    // 25-hour span sorts like 60 minutes.
                    Res = Res.OrderByDescending(item => (60 * (item.dtEnd - item.dtStart).Hours) + ((item.dtEnd - item.dtStart).Minutes)).ToList();

                    EldeTro.Cache.bxAdds CurrentAdd = _Data.Adds(ItemId, _AddsId);
                    List<EldeTro.Cache.bxAdds> GroupAdds = _Data.Adds(ItemId, CurrentAdd.iOrderId, CurrentAdd.iLineType);
                    Dictionary<int, int> GroupIndex = new Dictionary<int, int>();
                    foreach (EldeTro.Cache.bxAdds I in GroupAdds)
                    {
                        GroupIndex.Add(I.iLineId, 0);
                    }

                    // Activity ids joined to this extra. They let rows with activity id -1 pass
                    // and filter the own-line bookings below.
                    List<EldeTro.Cache.bxActivitiesJoinExtras> ExtraActivities = _Data.ActivitiesJoinExtras(ItemId, ExtraId);
                    Dictionary<short, EldeTro.Cache.bxActivitiesJoinExtras> IdxActivities = new Dictionary<short, EldeTro.Cache.bxActivitiesJoinExtras>();
                    foreach (EldeTro.Cache.bxActivitiesJoinExtras I in ExtraActivities)
                    {
                        IdxActivities[I.iActivityId] = I;
                    }

                    string Male = _Data.Translate("male", _Lang);
                    string Female = _Data.Translate("female", _Lang);

                    foreach (EldeTro.Cache.bxActivities T in Res)
                    {
                        if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active)
                        {
                            if (_Data.eWhichDB() == EldeTro.eWhichDB_t.MSSQL)
                            {
                                EldeTro.Cache.bxAdds A = _Data.Adds(ItemId, T.iAddsLineId);
                                bool Active = A.iStatus == (int)EldeTro.eDbRowStatus_t.Active && A.iLineStatus == (int)EldeTro.eDbRowStatus_t.Active &&
                                    A.iLineType == 0;

                                if (Active && A.iReservationLineId > 0)
                                {
                                    EldeTro.Cache.bxReservations L = _Data.ResLine(ItemId, A.iReservationLineId);
                                    if (L.iStatus != (int)EldeTro.eDbRowStatus_t.Active || L.iLineStatus != (int)EldeTro.eDbRowStatus_t.Active)
                                        Active = false;
                                }

                                T.iStatus = Convert.ToInt16(Active ? EldeTro.eDbRowStatus_t.Active : EldeTro.eDbRowStatus_t.Deleted);
                            }
                        }

                        if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active && T.iAddsLineId != _AddsId)
                        {
                            // Rows with activity id -1 from another order are dropped, unless -1
                            // is itself joined to the extra.
                            if (T.iActivityId == -1 && CurrentAdd.iOrderId != _OrderId && !IdxActivities.ContainsKey(T.iActivityId))
                                continue;

                            short Worker = T.iWorkerId;

                            // Starts from the row's requested gender. An assigned worker replaces
                            // it with the worker's gender, and a failed lookup clears both worker
                            // and gender to 0.
                            byte Gender = (byte)T.iGender;
                            if (Worker > 0)
                            {
                                try
                                {
                                    Gender = Workers[Worker].Gender;
                                }
                                catch
                                {
                                    Gender = (byte)(Worker = (short)0);
                                }
                            }

                            // Bookings with an assigned worker store GenderId 0 and an empty
                            // label. Unassigned ones keep the requested gender and show the
                            // translated male label, an empty label for Unknown, and the female
                            // label for any other value.
                            _AllActivities.Add(new Activity { Guest = T.sGuestName, Treat = new Treatment { TreatId = T.iTreatId }, Therapist = new Worker { WorkerId = Worker, Gender = Worker != 0 ? Gender : (byte)0 }, AddsLineId = T.iAddsLineId, Remark = T.sRemark, ActivityId = T.iActivityId, Qty = T.iQty, Start = T.dtStart, End = T.dtEnd, Mine = GroupIndex.ContainsKey(T.iAddsLineId), GenderId = Worker != 0 ? (byte)0 : Gender, Gender = Worker > 0 ? string.Empty : (Gender == (byte)EldeTro.eGender_t.Male ? Male : (Gender == (byte)EldeTro.eGender_t.Unknown ? string.Empty : Female)) });
                        }

                    }

                    if (OrderId == 0 && _AddsId > 0)
                    {
                        Res = _Data.Activities(ItemId, _AddsId);

                        foreach (EldeTro.Cache.bxActivities T in Res)
                        {
                            if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active)
                            {
                                if (_Data.eWhichDB() == EldeTro.eWhichDB_t.MSSQL)
                                {
                                    EldeTro.Cache.bxAdds A = _Data.Adds(ItemId, T.iAddsLineId);
                                    bool Active = A.iStatus == (int)EldeTro.eDbRowStatus_t.Active && A.iLineStatus == (int)EldeTro.eDbRowStatus_t.Active &&
                                        A.iLineType == 0;

                                    if (Active && A.iReservationLineId > 0)
                                    {
                                        EldeTro.Cache.bxReservations L = _Data.ResLine(ItemId, A.iReservationLineId);
                                        if (L.iStatus != (int)EldeTro.eDbRowStatus_t.Active || L.iLineStatus != (int)EldeTro.eDbRowStatus_t.Active)
                                            Active = false;
                                    }

                                    T.iStatus = Convert.ToInt16(Active ? EldeTro.eDbRowStatus_t.Active : EldeTro.eDbRowStatus_t.Deleted);
                                }
                            }

                            if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active)
                            {
                                // Own bookings are kept only for activity id -1 or an activity
                                // joined to this extra.
                                if (T.iActivityId == -1 || IdxActivities.ContainsKey(T.iActivityId))
                                {
                                    short Worker = T.iWorkerId;

                                    byte Gender = (byte)T.iGender;
                                    if (Worker > 0)
                                    {
                                        try
                                        {
                                            Gender = Workers[Worker].Gender;
                                        }
                                        catch
                                        {
                                            Gender = (byte)(Worker = (short)0);
                                        }
                                    }

                                    _AllActivities.Add(new Activity { Guest = T.sGuestName, Treat = new Treatment { TreatId = T.iTreatId }, Therapist = new Worker { WorkerId = Worker, Gender = Worker != 0 ? Gender : (byte)0 }, AddsLineId = T.iAddsLineId, Remark = T.sRemark, ActivityId = T.iActivityId, Qty = T.iQty, Start = T.dtStart, End = T.dtEnd, Mine = GroupIndex.ContainsKey(T.iAddsLineId), GenderId = Worker != 0 ? (byte)0 : Gender, Gender = Worker > 0 ? string.Empty : (Gender == (byte)EldeTro.eGender_t.Male ? Male : (Gender == (byte)EldeTro.eGender_t.Unknown ? string.Empty : Female)) });
                                }
                            }
                        }
                    }
                    #endregion
                }

                return _AllActivities;
            }
        }

        protected List<Activity> _AllActivities = null;
        protected List<Activity> _Activities = null;
        /// <summary>
        /// Override point. Here it returns AllActivities.
        /// </summary>
        protected virtual List<Activity> Activities
        {
            get
            {
                return AllActivities;
            }
        }

        /// <summary>
        /// Loads another day's activities without caching or gender labels. It follows the same
        /// status and order rules as TodayTimings. The own-line pass runs only when _Timings is
        /// still null or the order id is 0. TimingsTodate caches the result per day.
        /// </summary>
        List<Activity> DailyActivities(DateTime Day)
        {
            List<Activity> Ts = new List<Activity>();

            DateTime Date = new DateTime(Day.Year, Day.Month, Day.Day, 0, 0, 0);

            int OrderId = 0;

            if (_Timings != null)
                OrderId = _OrderId;

            List<EldeTro.Cache.bxActivities> Res = null;

            Res = _Data.Activities(ItemId, Date.Date);

            EldeTro.Cache.bxAdds CurrentAdd = _Data.Adds(ItemId, _AddsId);
            List<EldeTro.Cache.bxAdds> GroupAdds = _Data.Adds(ItemId, CurrentAdd.iOrderId, CurrentAdd.iLineType);
            Dictionary<int, int> GroupIndex = new Dictionary<int, int>();
            foreach (EldeTro.Cache.bxAdds I in GroupAdds)
            {
                GroupIndex.Add(I.iLineId, 0);
            }

            foreach (EldeTro.Cache.bxActivities T in Res)
            {
                if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active)
                {
                    if (_Data.eWhichDB() == EldeTro.eWhichDB_t.MSSQL)
                    {
                        EldeTro.Cache.bxAdds A = _Data.Adds(ItemId, T.iAddsLineId);
                        bool Active = A.iStatus == (int)EldeTro.eDbRowStatus_t.Active && A.iLineStatus == (int)EldeTro.eDbRowStatus_t.Active &&
                            A.iLineType == 0;

                        if (Active && A.iReservationLineId > 0)
                        {
                            EldeTro.Cache.bxReservations L = _Data.ResLine(ItemId, A.iReservationLineId);
                            if (L.iStatus != (int)EldeTro.eDbRowStatus_t.Active || L.iLineStatus != (int)EldeTro.eDbRowStatus_t.Active)
                                Active = false;
                        }

                        T.iStatus = Convert.ToInt16(Active ? EldeTro.eDbRowStatus_t.Active : EldeTro.eDbRowStatus_t.Deleted);
                    }
                }

                if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active && T.iAddsLineId != _AddsId)
                {
                    if (T.iActivityId == -1 && CurrentAdd.iOrderId != _OrderId)
                        continue;

                    short Worker = T.iWorkerId;

                    byte Gender = 0;
                    try
                    {
                        Gender = Workers[Worker].Gender;
                    }
                    catch
                    {
                        Worker = 0;
                    }

                    Ts.Add(new Activity { Guest = T.sGuestName, Treat = new Treatment { TreatId = T.iTreatId }, Therapist = new Worker { WorkerId = Worker, Gender = Worker != 0 ? Gender : (byte)0 }, AddsLineId = T.iAddsLineId, Remark = T.sRemark, ActivityId = T.iActivityId, Qty = T.iQty, Start = T.dtStart, End = T.dtEnd, Mine = GroupIndex.ContainsKey(T.iAddsLineId) });
                }
            }

            if (OrderId == 0 && _AddsId > 0)
            {
                Res = _Data.Activities(ItemId, _AddsId);

                foreach (EldeTro.Cache.bxActivities T in Res)
                {
                    if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active)
                    {
                        if (_Data.eWhichDB() == EldeTro.eWhichDB_t.MSSQL)
                        {
                            EldeTro.Cache.bxAdds A = _Data.Adds(ItemId, T.iAddsLineId);
                            bool Active = A.iStatus == (int)EldeTro.eDbRowStatus_t.Active && A.iLineStatus == (int)EldeTro.eDbRowStatus_t.Active &&
                                A.iLineType == 0;

                            if (Active && A.iReservationLineId > 0)
                            {
                                EldeTro.Cache.bxReservations L = _Data.ResLine(ItemId, A.iReservationLineId);
                                if (L.iStatus != (int)EldeTro.eDbRowStatus_t.Active || L.iLineStatus != (int)EldeTro.eDbRowStatus_t.Active)
                                    Active = false;
                            }

                            T.iStatus = Convert.ToInt16(Active ? EldeTro.eDbRowStatus_t.Active : EldeTro.eDbRowStatus_t.Deleted);
                        }
                    }

                    if (T.iStatus == (int)EldeTro.eDbRowStatus_t.Active)
                    {
                        short Worker = T.iWorkerId;

                        byte Gender = 0;
                        try
                        {
                            Gender = Workers[Worker].Gender;
                        }
                        catch
                        {
                            Worker = 0;
                        }

                        Ts.Add(new Activity { Guest = T.sGuestName, Treat = new Treatment { TreatId = T.iTreatId }, Therapist = new Worker { WorkerId = Worker, Gender = Worker != 0 ? Gender : (byte)0 }, AddsLineId = T.iAddsLineId, Remark = T.sRemark, ActivityId = T.iActivityId, Qty = T.iQty, Start = T.dtStart, End = T.dtEnd, Mine = GroupIndex.ContainsKey(T.iAddsLineId) });
                    }
                }
            }

            return Ts;
        }
        #endregion

        #region Make Output
        /// <summary>
        /// TimeStart as day, month and year digits, used in BoardXml.
        /// </summary>
        string Date
        {
            get
            {
                return this.TimeStart.ToString("ddMMyyyy");
            }
        }

        string Day
        {
            get
            {
                return this.TimeStart.Day.ToString();
            }
        }

        string Month
        {
            get
            {
                return this.TimeStart.Month.ToString();
            }
        }

        string Year
        {
            get
            {
                return this.TimeStart.Year.ToString();
            }
        }

        public string ExtraDesc
        {
            get { return _ExtraDesc; }
        }

        public List<Duration> _Sessions = null;
        /// <summary>
        /// Selectable start offsets for the day. Each slot from TimeStart to TimeEnd inclusive is
        /// listed with its clock time and its minutes since TimeStart. Example: 08:00 to 10:00 at
        /// 60 minutes gives 08:00/0, 09:00/60 and 10:00/120. The public field can be set to null to
        /// rebuild.
        /// </summary>
        public List<Duration> Sessions
        {
            get
            {
                if (_Sessions == null)
                {
                    _Sessions = new List<Duration>();

                    TimeSpan Val = new TimeSpan(0, 0, 0);
                    for (DateTime Row = TimeStart; Row <= TimeEnd; Row = Row.AddMinutes(ActvInterval))
                    {
                        _Sessions.Add(new Duration()
                        {
                            Desc = Row.ToString("HH:mm"),
                            Value = Convert.ToInt32(Val.TotalMinutes),
                        });

                        Val = Val.Add(new TimeSpan(0, ActvInterval, 0));
                    }
                }

                return _Sessions;
            }
        }

        /// <summary>
        /// End-time options for a booking starting at Start. They run from one slot later up to
        /// End, each valued at MinuteSpan plus its minutes after Start. Example: Start 10:00, span
        /// 0, End 11:30 with 30-minute slots gives 30, 60 and 90. When the extra's price list has
        /// the ToNextDay bit, a "NextDay" option with HhMm "99:99" is appended.
        /// </summary>
        public List<Duration> Durations(DateTime Start, int MinuteSpan, DateTime End)
        {
            TimeSpan Val = TimeSpan.FromMinutes(MinuteSpan);
            List<Duration> Ls = new List<Duration>();

            Val += new TimeSpan(0, ActvInterval, 0);
            for (DateTime Row = Start.AddMinutes(ActvInterval); Row <= End; Row = Row.AddMinutes(ActvInterval))
            {
                Ls.Add(Duration(Row, Val));

                Val = Val.Add(new TimeSpan(0, ActvInterval, 0));
            }

            // Tests bit number ToNextDay of iFlag by masking with 2 to that power.
            if ((_Data.ItemExtrasPriceList(ItemId, _ExtraId).iFlag & Convert.ToInt32(Math.Pow(2, (int)EldeTro.ePriceListFlag.ToNextDay))) > 0)
            {
                DateTime End2 = Start.AddDays(1);
                End2 = new DateTime(End2.Year, End2.Month, End2.Day, TimeStart.Hour, TimeStart.Minute, 0);
                // Minutes to the next day's TimeStart, plus MinuteSpan, minus one slot. Example:
                // Start 18:00, TimeStart 08:00, 30-minute slots and span 0 give 840 - 30 = 810.
                int Diff = (int)(End2 - Start).TotalMinutes + MinuteSpan - ActvInterval;
                Ls.Add(new Duration { Desc = _Data.Translate("NextDay", _Lang), HhMm = "99:99", Value = Diff });
            }

            return Ls;
        }

        /// <summary>
        /// Builds an option labelled "end (length)". Lengths under a day print as hours:minutes and
        /// longer ones as days:hours. Example: 11:30 with 90 minutes gives "11:30 (01:30)" with
        /// Value 90, and a 26-hour span prints "(1:02)".
        /// </summary>
        public static Duration Duration(DateTime Time, TimeSpan Span)
        {
            string Ds;
            if (Span.Days == 0)
            {
                Ds = string.Format("{0:hh}:{0:mm}", Span);
            }
            else
            {
                Ds = string.Format("{0:%d}:{0:hh}", Span);
            }

            return new Duration { Desc = string.Format("{0} ({1})", Time.ToString("HH:mm"), Ds), HhMm = Time.ToString("HH:mm"), Value = Convert.ToInt32(Span.TotalMinutes) };
        }

        /// <summary>
        /// Option for a booking of ExtraDuration minutes from Time. The label shows the end time
        /// and the length.
        /// </summary>
        public Duration Duration(DateTime Time)
        {
            DateTime Dt = Time.AddMinutes(ExtraDuration);
            return Duration(Dt, Dt - Time);
        }

        /// <summary>
        /// End-time options for a booking starting at this cell. The furthest end is the latest
        /// Window among cells in the same row with the same activity type. The cell itself always
        /// matches, so End is always set.
        /// </summary>
        public List<Duration> Durations(int Row, int Col)
        {
            short ActivityId = Board[Row, Col].BoardId;

            DateTime? End = null;
            // R walks columns of the given row, because the bound checked is that of dimension 1.
            for (short R = 0; R < Board.GetUpperBound(1) + 1; R++)
            {
                if (Board[Row, R].BoardId == ActivityId)
                {
                    if (End == null)
                        End = Board[Row, R].Window;

                    if (Board[Row, R].Window > End)
                        End = Board[Row, R].Window;
                }
            }

            return Durations(Board[Row, Col].Time, 0, End.Value);
        }

        /// <summary>
        /// Forwards with Link 0, so the other overload creates a new Link when more than one unit
        /// is placed.
        /// </summary>
        public virtual bool AddMulti(short Row, short Col, int Bulk, long Treatment, double Duration, short Therapist, string Guest, string Remark, byte GenderId, string Gender, short ActivityId)
        {
            return AddMulti(Row, Col, Bulk, Treatment, Duration, Therapist, Guest, Remark, GenderId, Gender, 0L);
        }

        /// <summary>
        /// Books up to Bulk units of the clicked cell's activity type in this row and reports
        /// whether any were placed. A Duration of 0 means ExtraDuration, and such units are only
        /// placed where an end option that long exists. A Bulk of 0 means as many as Quantities
        /// allows, capped by the type's Qty.
        /// </summary>
        public virtual bool AddMulti(short Row, short Col, int Bulk, long Treatment, double Duration, short Therapist, string Guest, string Remark, byte GenderId, string Gender, long Link)
        {
            bool DurationByExtra = false;

            if (Duration == 0)
            {
                DurationByExtra = true;
                Duration = ExtraDuration;
            }

            SpaCell Cell = Board[Row, Col];

            if (Bulk == 0)
            {
                List<short> Qtys = Quantities(Row, Col, Cell.Time.AddMinutes(Duration));
                // Quantities lists 1..n, so its last element is the largest count still allowed.
                // An empty list leaves Bulk 0 and nothing is placed.
                Bulk = Qtys.Count > 0 ? Qtys[Qtys.Count - 1] : 0;

                short Qty = ActivityTypes.Types[Cell.BoardId].Qty;
                if (Qty < Bulk)
                    Bulk = Qty;
            }

            short ActivityId = Cell.BoardId;
            bool Added = false;

            // Units booked together share one Link so they can later be updated or removed as a
            // group.
            if (Bulk > 1 && Link == 0)
                Link = Ticks;

            // Scans the row from column 0, not from the clicked column, and fills matching free
            // columns left to right until Bulk runs out. Example: Bulk 2 with three columns of the
            // type, the first busy, fills the second and third.
            for (short z = 0; z < Board.GetUpperBound(1) + 1 && Bulk > 0; z++)
            {
                Cell = Board[Row, z];
                if (Cell.BoardId == ActivityId)
                {
                    if (DurationByExtra)
                    {
                        if (Durations(Row, z).Where(D => D.Value >= Duration).ToList().Count == 0)
                            continue;
                    }

                    if (CellEmpty(z, Cell.Time, Cell.Time.AddMinutes(Duration)))
                    {
                        AddSingle(Row, z, ActivityId, Treatment, Duration, Therapist, Guest, Remark, GenderId, Gender, Cell.Desc, Link);

                        Bulk--;
                        Added = true;
                    }
                }
            }

            return Added;
        }

        /// <summary>
        /// Places a saved activity line under its own activity id.
        /// </summary>
        public virtual void AddSingle(EldeTro.BCActivityLine Timing, bool Check, string Desc, long Link)
        {
            AddSingle(Timing, Timing.iActivityId, Check, Desc, Link);
        }

        /// <summary>
        /// Places Timing.iQty units of the line into columns whose type is Id, at the row of
        /// dtStart. With Check, only columns where CellEmpty passes are used. A unit whose start
        /// cell is already filled is tried in the next column, and each placed unit is linked to
        /// this adds line.
        /// </summary>
        public void AddSingle(EldeTro.BCActivityLine Timing, short Id, bool Check, string Desc, long Link)
        {
            for (short z = 0; z < Timing.iQty; z++)
            {
                for (short R = 0; R < Board.GetUpperBound(1) + 1; R++)
                {
                    if (Board[0, R].BoardId == Id)
                    {
                        if (Check)
                        {
                            if (!CellEmpty(R, Timing.dtStart, Timing.dtEnd))
                                continue;
                        }

                        // Unlike the board build, the start is not clamped to TimeStart here.
                        int Row = (short)((Timing.dtStart - TimeStart).TotalMinutes / ActvInterval);
                        SpaCell C = Board[Row, R];

                        if (!C.Filled)
                        {
                            C.End = Timing.dtEnd;
                            C.Filled = true;
                            C.Clickable = true;
                            // Activity start and end are left unset. GetMyBoardTimings later fills
                            // them from the cell's time and end.
                            C.Activity = NewActivity(Timing.iActivityId, Timing.sGuestName, Timing.iTreatId, Timing.iWorkerId, _AddsId, Timing.sRemark, 0, null, string.IsNullOrEmpty(Desc) ? C.Desc : Desc, Link, true);
                            SetWindow(Row, R, C.Time);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A booking that starts or ends on the board day goes onto the grid, with its start
        /// clamped to TimeStart. Any other booking is stored in _Timings under this adds line and
        /// clears the MyBoardTimings cache.
        /// </summary>
        public virtual void AddSingle(Activity Timing, bool Check, long Link)
        {
            if (Timing.Start.Date == TimeStart.Date || Timing.End.Date == TimeStart.Date)
            {
                for (short z = 0; z < Timing.Qty; z++)
                {
                    for (short R = 0; R < Board.GetUpperBound(1) + 1; R++)
                    {
                        if (Board[0, R].BoardId == Timing.ActivityId)
                        {
                            if (Check)
                            {
                                if (!CellEmpty(R, Timing.Start, Timing.End))
                                    continue;
                            }

                            int Row = (short)(((Timing.Start < TimeStart ? TimeStart : Timing.Start) - TimeStart).TotalMinutes / ActvInterval);
                            SpaCell C = Board[Row, R];

                            if (!C.Filled)
                            {
                                C.End = Timing.End;
                                C.Filled = true;
                                C.Clickable = true;
                                C.Activity = NewActivity(Timing.ActivityId, Timing.Guest, Timing.Treat == null ? 0 : Timing.Treat.TreatId, Timing.Therapist != null ? Timing.Therapist.WorkerId : (short)0, _AddsId, Timing.Remark, Timing.GenderId, Timing.Gender, C.Desc, Link, true);
                                C.Activity.Start = Timing.Start;
                                C.Activity.End = Timing.End;
                                SetWindow(Row, R, C.Time);
                                break;
                            }
                        }
                    }
                }
                return;
            }
            Timing.AddsLineId = _AddsId;
            _Timings.Add(Timing);

            _MyBoardTimings = null;
        }

        /// <summary>
        /// Re-applies the given activity's data to every grid cell sharing its non-zero Link.
        /// </summary>
        public void UpdGroup(Activity Activity)
        {
            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
            {
                for (short C = 0; C < Board.GetUpperBound(1) + 1; C++)
                {
                    if (Board[R, C].Filled && Board[R, C].Activity.Link != 0 && Board[R, C].Activity.Link == Activity.Link)
                    {
                        UpdSingle(R, C, Activity);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces one cell's booking. The cell is cleared first, so the re-add with overlap
        /// checking does not collide with the booking itself. Because placement searches columns
        /// again, the booking can land in a different column of the same type.
        /// </summary>
        public void UpdSingle(short Row, short Col, Activity Activity)
        {
            Remove(Row, Col);
            CActivityLine T = new CActivityLine(null)
            {
                dtStart = Activity.Start,
                dtEnd = Activity.End,
                iActivityId = Activity.ActivityId,
                iActvInterval = ActvInterval,
                iAddsLineId = Activity.AddsLineId,
                iDuration = Convert.ToInt32((Activity.End - Activity.Start).TotalMinutes),
                iItemId = ItemId,
                iQty = Activity.Qty,
                iTreatId = Activity.Treat == null ? 0 : Activity.Treat.TreatId,
                iWorkerId = Activity.Therapist != null ? Activity.Therapist.WorkerId : (short)0,
                sGuestName = Activity.Guest,
                sRemark = Activity.Remark
            };
            T.iQty = Activity.Qty;
            AddSingle(T, true, Activity.Desc, Activity.Link);
        }

        /// <summary>
        /// Writes a booking straight into the given cell with no overlap check. The end is the cell
        /// time plus Duration minutes, and the cell's row and column are recorded on the activity.
        /// </summary>
        public void AddSingle(short Row, short Col, short ActivityId, long Treat, double Duration, short Therapist, string Guest, string Remark, byte GenderId, string Gender, string Desc, long Link)
        {
            SpaCell C = Board[Row, Col];
            C.Activity = NewActivity(ActivityId, Guest, Treat, Therapist, _AddsId, Remark, GenderId, Gender, Desc, Link, true);
            C.Filled = true;
            C.Clickable = true;
            C.End = C.Time.AddMinutes(Duration);
            C.Activity.Start = C.Time;
            C.Activity.End = C.End;
            C.Activity.Row = Row;
            C.Activity.Col = Col;

            SetWindow(Row, Col, Board[Row, Col].Time);
        }

        /// <summary>
        /// Clears one cell. Rows above it in this column get the Window this cell had, so their
        /// limit becomes the next booking's start below or the initial TimeEnd.
        /// </summary>
        public void Remove(short Row, short Col)
        {
            Board[Row, Col].Activity = null;
            Board[Row, Col].End = new DateTime();
            Board[Row, Col].Filled = false;
            Board[Row, Col].Clickable = false;
            SetWindow(Row, Col, Board[Row, Col].Window);
        }

        /// <summary>
        /// Deletes the first pending _Timings entry starting on Date (compared with the start's
        /// date, so Date should be midnight) whose current or alternate row and column match.
        /// Returns whether one was removed.
        /// </summary>
        public bool Remove(DateTime Date, int Row, int Col)
        {
            for (int z = 0; z < _Timings.Count; z++)
            {
                Activity A = _Timings[z];
                if (A.Start.Date != Date)
                    continue;

                if (A.Row != Row && A.AltRow != Row)
                    continue;

                if (A.Col != Col && A.AltCol != Col)
                    continue;

                _Timings.RemoveAt(z);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears at most Qty linked cells in row-major order. A Qty of 0 or less still removes the
        /// first match, because the count is checked only after a removal.
        /// </summary>
        public void Remove(long Link, short Qty)
        {
            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
            {
                for (short C = 0; C < Board.GetUpperBound(1) + 1; C++)
                {
                    if (Board[R, C].Filled && Board[R, C].Activity.Link != 0 && Board[R, C].Activity.Link == Link)
                    {
                        Remove(R, C);
                        Qty--;

                        if (Qty <= 0)
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Clears every cell with this non-zero Link and returns how many were cleared.
        /// </summary>
        public short Remove(long Link)
        {
            short Qty = 0;

            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
            {
                for (short C = 0; C < Board.GetUpperBound(1) + 1; C++)
                {
                    if (Board[R, C].Filled && Board[R, C].Activity.Link != 0 && Board[R, C].Activity.Link == Link)
                    {
                        Remove(R, C);
                        Qty++;
                    }
                }
            }

            return Qty;
        }

        List<Activity> _MyBoardTimings = null;
        /// <summary>
        /// Cached list of this order group's grid bookings. Assigning any value clears it so the
        /// next read regroups the grid.
        /// </summary>
        public List<Activity> MyBoardTimings
        {
            get
            {
                if (_MyBoardTimings == null)
                    _MyBoardTimings = GetMyBoardTimings();

                return _MyBoardTimings;
            }

            set { _MyBoardTimings = null; }
        }

        /// <summary>
        /// Collects filled grid cells whose activity is marked Mine. Missing start and end are
        /// filled from the cell, and interval, row and column are written back onto the cell's own
        /// Activity. Identical bookings that share a Link are merged into one entry whose Qty is
        /// the number of cells.
        /// </summary>
        List<Activity> GetMyBoardTimings()
        {
            List<Activity> Activities = new List<Activity>();

            for (short Row = 0; Row < Board.GetUpperBound(0) + 1; Row++)
            {
                for (short Col = 0; Col < Board.GetUpperBound(1) + 1; Col++)
                {
                    if (Board[Row, Col].Filled && Board[Row, Col].Activity != null && Board[Row, Col].Activity.Mine)
                    {
                        Board[Row, Col].Activity.Interval = this.ActvInterval;
                        Board[Row, Col].Activity.Start = Board[Row, Col].Activity.Start == DateTime.MinValue ? Board[Row, Col].Time : Board[Row, Col].Activity.Start;
                        Board[Row, Col].Activity.End = Board[Row, Col].Activity.End == DateTime.MinValue ? Board[Row, Col].End : Board[Row, Col].Activity.End;
                        Board[Row, Col].Activity.Row = Row;
                        Board[Row, Col].Activity.Col = Col;
                        Activities.Add(Board[Row, Col].Activity);
                    }
                }
            }

            #region Arrange More than one session on the same operative
            // NewActivity always gives board activities Treat and Therapist objects, so the key
            // can read their ids. Example: one booking in columns 4, 5 and 6 of the same row
            // becomes one entry with Qty 3 and Col 6, since Row and Col take the maximum.
            Activities = Activities.GroupBy(T => new { T.AddsLineId, T.ActivityId, T.Start, T.End, T.Treat.TreatId, T.Therapist.WorkerId, T.Remark, T.GenderId, T.Gender, T.Guest, T.Link })
                                    .Select(G => new Activity
                                    {
                                        ActivityId = G.Key.ActivityId,
                                        Start = G.Key.Start,
                                        End = G.Key.End,
                                        Remark = G.Key.Remark,
                                        GenderId = G.Key.GenderId,
                                        Gender = G.Key.Gender,
                                        Qty = (short)G.Count(),
                                        Therapist = new Worker { WorkerId = G.Key.WorkerId, Name = WorkerName(G.Key.WorkerId), Gender = G.Key.WorkerId != 0 ? Workers[G.Key.WorkerId].Gender : (byte)0 },
                                        Treat = new Treatment { TreatId = G.Key.TreatId, Desc = TreatmentName(G.Key.TreatId) },
                                        AddsLineId = G.Key.AddsLineId,
                                        Guest = G.Key.Guest,
                                        Desc = G.Max(T => T.Desc),
                                        Row = G.Max(T => T.Row),
                                        AltRow = G.Max(T => T.AltRow),
                                        Col = G.Max(T => T.Col),
                                        AltCol = G.Max(T => T.AltCol),
                                        Link = G.Key.Link,
                                        Mine = true,
                                        Today = true
                                    })
                                    .ToList();

            #endregion

            return Activities;
        }

        public short ExtraId
        {
            get { return _ExtraId; }
        }

        /// <summary>
        /// Text form of the lines TimingsAsActivities produces.
        /// </summary>
        public string TimingsAsString
        {
            get
            {
                return TimingsAsActivities.ToString();
            }
        }

        /// <summary>
        /// Turns this adds line's bookings into activity lines to save. Grid bookings come first,
        /// then pending entries from other days in _Timings, with the whole list sorted by start.
        /// The first line gets index -1 and the others their position.
        /// </summary>
        public ClstActivities TimingsAsActivities
        {
            get
            {
                ClstActivities Timings = new ClstActivities(null);
                Timings.iItemId = this.ItemId;
                Timings.iExtraId = this.ExtraId;
                Timings.iAddsLineId = _AddsLineId;

                foreach (Activity T in MyTimingsFromBoard.Timings)
                {
                    if (T.AddsLineId == _AddsId)
                    {
                        CActivityLine Act = new CActivityLine(null);
                        Act.dtStart = T.Start;
                        Act.dtEnd = T.End;
                        Act.iAddsLineId = _AddsLineId;
                        Act.iItemId = ItemId;
                        Act.iExtraId = _ExtraId;
                        Act.iActvInterval = T.Interval;
                        Act.iActivityItemId = ActivityTypes.Types[T.ActivityId].ItemId;
                        Act.iActivityId = T.ActivityId;
                        Act.sGuestName = T.Guest;
                        Act.iWorkerId = T.Therapist.WorkerId;
                        Act.iQty = T.Qty;
                        Act.sRemark = T.Remark;
                        Act.iGender = T.GenderId;
                        Act.iTreatId = T.Treat.TreatId;
                        Act.iAddRowId = _AddsRowId >= 0 ? _AddsRowId : 0;
                        Timings.lst.Add(Act);
                    }
                }

                foreach (Activity T in _Timings)
                {
                    if (T.Start.Date != StartDay.Date)
                    {
                        if (T.AddsLineId == _AddsId)
                        {
                            CActivityLine Act = new CActivityLine(null);

                            Act.dtStart = T.Start;
                            Act.dtEnd = T.End;
                            Act.iAddsLineId = _AddsLineId;
                            Act.iItemId = ItemId;
                            Act.iExtraId = _ExtraId;
                            Act.iActvInterval = T.Interval;
                            Act.iActivityItemId = ActivityTypes.Types[T.ActivityId].ItemId;
                            Act.iActivityId = T.ActivityId;
                            Act.sGuestName = T.Guest;
                            Act.iWorkerId = T.Therapist.WorkerId;
                            Act.iQty = T.Qty;
                            Act.sRemark = T.Remark;
                            Act.iTreatId = T.Treat.TreatId;
                            Act.iAddRowId = _AddsRowId >= 0 ? _AddsRowId : 0;

                            Timings.lst.Add(Act);
                        }
                    }
                }

                Timings.lst = Timings.lst.OrderBy(A => A.dtStart).ToList();

                for (short z = 0; z < Timings.lst.Count; z++)
                {
                    // A line already at index -1 here has its adds line id cleared before indexes
                    // are reassigned.
                    if (Timings.lst[z].iIndex == -1)
                        Timings.lst[z].iAddsLineId = 0;

                    if (z == 0)
                        Timings.lst[z].iIndex = -1;
                    else
                        Timings.lst[z].iIndex = z;
                }

                return Timings;
            }
        }

        /// <summary>
        /// Booking counts offered for this cell, as the list 1..n. A therapist column always offers
        /// just 1. Otherwise n is the smaller of the units left to this line (Qty - TimingsNo) and
        /// the free cells from this column rightwards, of any type, whose Window reaches End.
        /// Example: Qty 4, TimingsNo 1 and two such free cells give [1, 2]. No units left gives an
        /// empty list.
        /// </summary>
        public List<short> Quantities(short Row, short Col, DateTime End)
        {
            if (Board[Row, Col].Type == (int)EldeTro.eBoardColType.Therapist)
                return new List<short> { 1 };

            short AloowedQty = (short)(Qty - TimingsNo);
            short IndenpendentQty = 0;

            for (int Z = Col; Z < Board.GetUpperBound(1) + 1; Z++)
            {
                SpaCell C = Board[Row, Z];
                if (!C.Filled && C.Window >= End)
                {
                    IndenpendentQty += 1;
                    if (IndenpendentQty >= AloowedQty)
                        break;
                }
            }

            short Count = AloowedQty < IndenpendentQty ? AloowedQty : IndenpendentQty;
            List<short> Quantities = new List<short>();
            for (short z = 0; z < Count; z++)
            {
                Quantities.Add((short)(z + 1));
            }

            return Quantities;
        }
        protected SpaCell[,] _Board = null;

        /// <summary>
        /// Read-only access to a grid cell, building the grid on first use.
        /// </summary>
        public SpaCell this[int Row, int Col]
        {
            get
            {
                return this.Board[Row, Col];
            }
        }

        public int AddsLineId
        {
            get { return _AddsLineId; }
        }

        public int AddsId
        {
            get { return _AddsId; }
        }

        public int AddsRowId
        {
            get { return _AddsRowId; }
        }

        public DateTime StartDay
        {
            get { return _StartDay; }
        }

        public short ExtraDept
        {
            get { return _ExtraDept; }
        }

        public short ExtraSubDept
        {
            get { return _ExtraSubDept; }
        }

        public short ExtraDuration
        {
            get { return _ExtraDuration; }
        }

        public DateTime LimitStart
        {
            get { return _LimitStart; }
        }

        public DateTime LimitEnd
        {
            get { return _LimitEnd; }
        }

        public int SubItemId
        {
            get { return _SubItemId; }
        }

        /// <summary>
        /// True when the board date lies within LimitStart and LimitEnd. The comparison is against
        /// midnight, so a LimitStart with a time later on the same day makes it false.
        /// </summary>
        public bool Inbetween
        {
            get
            {
                if (LimitStart > TimeStart.Date)
                    return false;

                if (LimitEnd < TimeStart.Date)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Raw pending list. Assigning it before AllActivities first runs changes which stored
        /// activities are loaded.
        /// </summary>
        public List<Activity> Timings
        {
            get { return _Timings; }
            set { _Timings = value; }
        }

        /// <summary>
        /// Combined cross-day list from AddSpaTimings.
        /// </summary>
        public List<Activity> SpaTimings
        {
            get { return AddSpaTimings.Timings; }
        }

        /// <summary>
        /// Builds matrix parameters from this board's day, slot length, working hours and duration.
        /// It adds the activity types, with the selected ids flagged for auto-scheduling, other
        /// lines' activities as fixed timings, roster shifts of the requested workers when the
        /// scheduler is on, and this line's current bookings. It then returns the lines that
        /// CMatrix.AutoBlock proposes.
        /// </summary>
        public List<EldeTro.BCActivityLine> AutoSchedule(short Break, short TreatId, DateTime Start, List<short> Activities, List<int> Workers, bool CurrentState, short Qty)
        {
            GalvaRix.ActivitiesBoard.CMatrix_Params Params = new GalvaRix.ActivitiesBoard.CMatrix_Params();
            Params.dtDate = TimeStart.Date;
            Params.iActivityInterval = this.ActvInterval;
            Params.iWorkingHoursStart = this.StartHour;
            Params.iWorkingHoursEnd = this.EndHour;
            // A zero ExtraDuration falls back to one slot.
            Params.iDuration = this.ExtraDuration == 0 ? this.ActvInterval : this.ExtraDuration;
            Params.iX_Break_After_X_Treats = Break;
            Params.iTreatId = TreatId;
            Params.dtTimeStart = Start;

            // This local shadows the ActivityTypes property, so the property is reached below as
            // this.ActivityTypes.
            EldeTro.CActivityTypesList ActivityTypes = new EldeTro.CActivityTypesList();
            foreach (ActivityType AType in this.ActivityTypes.Values)
            {
                EldeTro.CActivityTypeBase T = new EldeTro.CActivityTypeBase
                {
                    iActivityItemId = AType.ItemId,
                    iActivityId = AType.ActivityId,
                    sDesc = AType.Desc,
                    iQty = AType.Qty,
                    iDeptId = AType.DeptId,
                    iActivityType = AType.Type,
                    bAutoSched_OnBlockGame = Activities.Contains(AType.ActivityId)
                };
                ActivityTypes.Add(new EldeTro.COrderKey(T.iActivityItemId, T.iActivityId), T);
            }

            List<EldeTro.BCActivityLine> Timings = new List<EldeTro.BCActivityLine>();
            // The Activities parameter shadows the property, so this.Activities is needed here to
            // reach the loaded bookings.
            foreach (Activity T in this.Activities)
            {
                int AddsLineId = T.AddsLineId;

                if (AddsLineId!= _AddsId)
                {

                    EldeTro.BCActivityLine Act = new CActivityLine(null);
                    Act.iQty = T.Qty;
                    Act.iActivityItemId = this.ActivityTypes.Types[T.ActivityId].ItemId;
                    Act.iActivityId = T.ActivityId;
                    Act.iAddsLineId = AddsLineId;
                    Act.dtStart = T.Start;
                    Act.dtEnd = T.End;
                    Act.iWorkerId = T.Therapist.WorkerId;
                    Timings.Add(Act);
                }
            }

            List<GalvaRix.ActivitiesBoard.WorkerScheduleNode> Ls = null;
            if (UseWorkersScheduler)
            {
                Ls = new List<GalvaRix.ActivitiesBoard.WorkerScheduleNode>();
                foreach (Roster T in RosterTodate(TimeStart))
                {
                    // Workers here is the parameter, a list of worker ids, not the Workers
                    // property.
                    if (Workers.Contains(T.Worker))
                    {
                        GalvaRix.ActivitiesBoard.WorkerScheduleNode Node = new GalvaRix.ActivitiesBoard.WorkerScheduleNode();
                        Node.iWorkerId = T.Worker;
                        Node.dtStart = T.Start;
                        Node.dtEnd = T.End;
                        Ls.Add(Node);
                    }
                }
            }

            List<EldeTro.BCActivityLine> Activity = new List<EldeTro.BCActivityLine>();
            foreach (Activity T in this.SpaTimings)
            {
                CActivityLine C = new CActivityLine(null)
                {
                    dtEnd = T.End,
                    dtStart = T.Start,
                    iActivityId = T.ActivityId,
                    iActvInterval = T.Interval,
                    iAddRowId = _AddsRowId,
                    iAddsLineId = _AddsLineId,
                    iDuration = Convert.ToInt32((T.End - T.Start).TotalMinutes),
                    iQty = T.Qty,
                    iTreatId = T.Treat.TreatId,
                    iWorkerId = T.Therapist.WorkerId,
                    sGuestName = T.Guest,
                    sRemark = T.Remark
                };
                Activity.Add(C);

                // Without CurrentState, the line's bookings go in with activity and worker cleared
                // to 0.
                if (!CurrentState)
                {
                    C.iActivityId = 0;
                    C.iWorkerId = 0;
                }
            }

            GalvaRix.ActivitiesBoard.CMatrix CMatrix = new GalvaRix.ActivitiesBoard.CMatrix(Params, ActivityTypes, _Data);
            return CMatrix.AutoBlock(Timings, Activity, Qty, Workers, Ls);
        }

        public virtual List<ActivityType> FreeActivities(DateTime Start, DateTime End)
        {
            return null;
        }

        /// <summary>
        /// Number of grid cells booked under Link. Link 0 means an ungrouped booking and counts as
        /// 1.
        /// </summary>
        public short GroupQty(long Link)
        {
            if (Link == 0)
                return 1;

            short Qty = 0;
            for (int Row = 0; Row < Board.GetUpperBound(0) + 1; Row++)
            {
                for (int Col = 0; Col < Board.GetUpperBound(1) + 1; Col++)
                {
                    if (Board[Row, Col].Filled)
                        if (Board[Row, Col].Activity.Link == Link)
                            Qty++;
                }
            }

            return Qty;
        }

        public int OrdeId
        {
            get { return _OrderId; }
        }

        long _Ticks = 0;
        /// <summary>
        /// Each read increments and returns the counter, starting at 1 per instance. Links made
        /// this way are therefore unique within one board only. The setter rebases the counter.
        /// </summary>
        public long Ticks
        {
            get
            {
                _Ticks++;
                return _Ticks;
            }
            set { _Ticks = value; }
        }

        /// <summary>
        /// Default treatment for a worker. It prefers the treatment of the worker's first booking
        /// here if the extra allows it, then the first treatment in dictionary order that the
        /// worker qualifies for and the extra allows, otherwise 0.
        /// </summary>
        public long WorkerTreat(short Worker)
        {
            List<Activity> Ls = MyBoardTimings.Where(T => T.Therapist != null && T.Therapist.WorkerId == Worker && T.Treat != null && T.Treat.TreatId > 0).ToList();
            if (Ls.Count > 0)
            {
                if (ExtraTreats == null || ExtraTreats.Count == 0 || ExtraTreats.Contains(Ls[0].Treat.TreatId))
                {
                    return Ls[0].Treat.TreatId;
                }
            }

            foreach (Treatment T in Treatments.Values)
            {
                if (Workers[Worker].Qualify(T.TreatId))
                    if (ExtraTreats == null || ExtraTreats.Count == 0 || ExtraTreats.Contains(T.TreatId))
                    {
                        return T.TreatId;
                    }
            }

            return 0;
        }

        public virtual string CellTitle(short Row, short Col)
        {
            // Builds the cell's description, then the therapist name if any, then the slot time,
            // on separate lines.
            SpaCell Cell = Board[Row, Col];
            string Out = Cell.Desc;
            if (Cell.Activity != null && Cell.Activity.Therapist != null && !string.IsNullOrEmpty(Cell.Activity.Therapist.Name))
                Out = string.Format("{0}\n{1}", Out, Cell.Activity.Therapist.Name);

            return string.Format("{0}\n{1}", Out, Cell.Time.ToString("HH:mm"));
        }

        /// <summary>
        /// Returns (true, codes) when the booking clashes. On the board day an end at or before the
        /// start gives FaultDate, and grid-based Conflicts runs next. Each following day up to the
        /// end's date is then checked against that day's activities. No clash returns (false,
        /// null).
        /// </summary>
        public Tuple<bool, List<byte>> CellConflicts(Activity Timing)
        {
            if (Timing.Start.Date == TimeStart.Date)
            {
                if (Timing.End <= Timing.Start)
                    return new Tuple<bool, List<byte>>(true, new List<byte>() { (byte)EldeTro.eConflictType_t.FaultDate });
            }
            //Check for today scheduling
            if (Timing.Start.Date == TimeStart.Date)
            {
                Tuple<bool, List<byte>> R = Conflicts(Timing);
                if (R.Item1)
                    return R;
            }

            for (DateTime Day = Timing.Start.Date.AddDays(1); Day <= Timing.End.Date; Day = Day.AddDays(1))
            {
                List<Activity> TodateTimings = TimingsTodate(Day.Date);

                Tuple<bool, List<byte>> R = Conflicts(Timing, TodateTimings);
                if (R.Item1)
                    return R;
            }

            return new Tuple<bool, List<byte>>(false, null);
        }

        Dictionary<DateTime, List<Activity>> _TimingsTodate = null;
        /// <summary>
        /// A day's pending _Timings entries that lie fully within it, plus its stored activities.
        /// The stored part is cached per day, but the returned list is new on every call. Day is
        /// expected at midnight.
        /// </summary>
        protected List<Activity> TimingsTodate(DateTime Day)
        {
            if (_TimingsTodate == null)
                _TimingsTodate = new Dictionary<DateTime, List<Activity>>();

            List<Activity> AllDayTiming = null;
            try
            {
                AllDayTiming = _TimingsTodate[Day];
            }
            catch
            {
                AllDayTiming = DailyActivities(Day);
                _TimingsTodate[Day] = AllDayTiming;
            }

            DateTime End = new DateTime(Day.Year, Day.Month, Day.Day, 23, 59, 59);
            List<Activity> Ts = _Timings.Where(T => T.Start >= Day && T.End <= End).ToList();

            foreach (Activity V in AllDayTiming)
                Ts.Add(V);

            return Ts;
        }

        /// <summary>
        /// Board-day clash check. A booking with an assigned worker goes through the therapist
        /// check. An unassigned booking with a requested gender goes through gender capacity. Then
        /// it looks for Timing.Qty distinct free columns of the type. Finding them all returns no
        /// conflict, and falling short returns Taken and TakenAfter.
        /// </summary>
        protected virtual Tuple<bool, List<byte>> Conflicts(Activity Timing)
        {
            if (Timing.Therapist != null && Timing.Therapist.WorkerId > 0)
            {
                Tuple<bool, List<byte>> R = Therapist(Timing.Treat.TreatId, Timing.Therapist.WorkerId, Timing.Start, Timing.End, Timing.ActivityId);
                if (!R.Item1)
                    return new Tuple<bool, List<byte>>(true, R.Item2);
            }
            else if (Timing.GenderId > 0 && TherapistGenderConflics(Timing.Row, Timing.Col, Timing.GenderId, Timing.Start, Timing.End))
            {
                return new Tuple<bool, List<byte>>(true, new List<byte>() { (byte)EldeTro.eConflictType_t.WorkerGenderOutOfStock });
            }

            #region Out of stock
            // Start row: minutes from TimeStart divided by the slot length, truncated.
            short R1 = (short)((Timing.Start - TimeStart).TotalMinutes / ActvInterval);

            short IndependentQty = 0;
            Dictionary<short, short> AllowedCol = new Dictionary<short, short>();

            for (short C = 0; C < Timing.Qty; C++)
                for (short Z = 0; Z < Board.GetUpperBound(1) + 1; Z++)
                {
                    if (Board[0, Z].BoardId == Timing.ActivityId)
                    {
                        try
                        {
                            // AllowedCol holds the columns already counted. A missing key throws
                            // and is ignored, so the column is considered.
                            if (AllowedCol[Z] == Z)
                                continue;
                        }
                        catch { }

                        if (CellEmpty(Z, Timing.Start, Timing.End))
                        {
                            if (!Board[R1, Z].Filled)
                            {
                                IndependentQty++;

                                // Enough columns were found, so there is no conflict, though the
                                // returned code list still holds OutOfStock.
                                if (IndependentQty >= Timing.Qty)
                                    return new Tuple<bool, List<byte>>(false, new List<byte>() { (byte)EldeTro.eConflictType_t.OutOfStock });

                                AllowedCol[Z] = Z;
                                break;
                            }
                        }
                    }
                }
            #endregion

            // Reached only when fewer than Timing.Qty columns were found, so this is always true
            // here. Example: Qty 2 with one free column gives a conflict.
            bool Conflict = IndependentQty <= Timing.Qty;
            return new Tuple<bool, List<byte>>(Conflict, Conflict ? new List<byte>() { (byte)EldeTro.eConflictType_t.Taken, (byte)EldeTro.eConflictType_t.TakenAfter } : null);
        }

        /// <summary>
        /// Clash check for another day. It runs the therapist check against overlapping activities,
        /// then counts same-type overlaps. Example: a type with Qty 2 and two overlapping bookings
        /// gives 3 &gt; 2, reported as Qty and OutOfStock.
        /// </summary>
        protected virtual Tuple<bool, List<byte>> Conflicts(Activity Timing, List<Activity> Timings)
        {
            List<Activity> Ls = Overlaps(Timings, Timing.Start, Timing.End);

            if (Timing.Therapist != null && Timing.Therapist.WorkerId > 0)
            {
                Tuple<bool, List<byte>> R = Therapist(Timing.Treat.TreatId, Timing.Therapist.WorkerId, Timing.Start, Timing.End, Ls);
                if (!R.Item1)
                    return new Tuple<bool, List<byte>>(true, R.Item2);
            }

            Ls = Ls.Where(T => T.ActivityId == Timing.ActivityId).ToList();
            if (Ls.Count + 1 > ActivityTypes.Types[Timing.ActivityId].Qty)
                return new Tuple<bool, List<byte>>(true, new List<byte>() { (byte)EldeTro.eConflictType_t.Qty, (byte)EldeTro.eConflictType_t.OutOfStock });

            return new Tuple<bool, List<byte>>(false, null);
        }

        /// <summary>
        /// Activities sharing time with Start to End. Touching ends do not count. Example: against
        /// 10:00 to 11:00, a booking 09:00 to 10:00 is excluded and 09:00 to 10:30 is included.
        /// </summary>
        protected List<Activity> Overlaps(List<Activity> Timings, DateTime Start, DateTime End)
        {
            return Timings.Where(T => (T.Start >= Start && T.Start < End) || (T.End > Start && T.End <= End) || (T.Start <= Start && T.End >= End)).ToList();
        }

        /// <summary>
        /// Clock time of every grid row, read from column 0.
        /// </summary>
        public List<string> Hours()
        {
            List<string> Ls = new List<string>();

            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
            {
                SpaCell C = Board[R, 0];
                Ls.Add(C.Time.ToString("HH:mm"));
            }

            return Ls;
        }

        public List<string> Hours(DateTime Start)
        {
            List<string> Ls = new List<string>();

            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
            {
                SpaCell C = Board[R, 0];
                Ls.Add(C.Time.ToString("HH:mm"));
            }

            return Ls;
        }

        /// <summary>
        /// Override point. Here it is false.
        /// </summary>
        public virtual bool WorkersView
        {
            get { return false; }
        }

        byte? _NumOfManWorkers = null;
        /// <summary>
        /// Male cap from "iNumOfManWorkers". A missing or non-numeric value gives 0, which the
        /// gender checks treat as no cap.
        /// </summary>
        byte NumOfManWorkers
        {
            get
            {
                if (_NumOfManWorkers == null)
                {
                    try
                    {
                        _NumOfManWorkers = Convert.ToByte(_Data.Params(ItemId, "iNumOfManWorkers").sValue);
                    }
                    catch
                    {
                        _NumOfManWorkers = 0;
                    }
                }

                return (byte)_NumOfManWorkers;
            }
        }

        byte? _NumOfWomanWorkers = null;
        /// <summary>
        /// Female cap from "iNumOfWomanWorkers", with the same 0 fallback and meaning.
        /// </summary>
        byte NumOfWomanWorkers
        {
            get
            {
                if (_NumOfWomanWorkers == null)
                {
                    try
                    {
                        _NumOfWomanWorkers = Convert.ToByte(_Data.Params(ItemId, "iNumOfWomanWorkers").sValue);
                    }
                    catch
                    {
                        _NumOfWomanWorkers = 0;
                    }
                }

                return (byte)_NumOfWomanWorkers;
            }
        }

        /// <summary>
        /// Male and female options for a booking from Start to End. Each is enabled unless
        /// TherapistGendersConflic reports that gender at capacity.
        /// </summary>
        public virtual List<Gender> Genders(DateTime Start, DateTime End)
        {
            List<bool> Valdiations = TherapistGendersConflic(Start, End);

            return new List<Gender>() { new Gender { Type = (int)EldeTro.eGender_t.Male, Enable = !Valdiations[0] }, new Gender { Type = (int)EldeTro.eGender_t.Female, Enable = !Valdiations[1] } };
        }
        #endregion
    }
}
