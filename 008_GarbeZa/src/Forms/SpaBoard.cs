/*
 * Builds and edits an in-memory spa booking board: a grid whose rows are time slots from the
 * working-hours start to end in steps of the activity interval, and whose columns are one per unit
 * of each activity type's quantity. Almost everything loads lazily on first property read and is
 * cached in the underscore fields: hour parameters, activity types, treatments, workers, roster,
 * and the day's activities dataset, whose rows feed _Timings and then the board cells. Callers
 * then add, update and remove bookings on cells, read back this order's bookings through
 * MyBoardTimings, serialize them with TimingsAsString, render the grid through BoardXml, or pass
 * the state to CMatrix for auto-scheduling. Only TimingsNo and MyBoardTimings expose setters that
 * clear their caches, so after editing the board those two need resetting before counts and
 * read-backs reflect the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using GarbeZa.MyClasses;

namespace GarbeZa.Forms
{
    public class SpaBoard
    {

        #region 1. Variables

        /// <summary>
        /// Booking capacity for this line; Quantities subtracts TimingsNo from it to get how many
        /// units can still be offered.
        /// </summary>
        private readonly int _Qty;
        
        /// <summary>
        /// Database access used for per-item and global parameters, stored SQL text (SQLQuery) and
        /// datasets (ds); every lazy loader below goes through it.
        /// </summary>
        protected readonly EZdb.CMdb _Local;
        /// <summary>
        /// Supplies the language for BoardXml, the head-office flag for the activity-type query and
        /// the item record used to find ParentItemId.
        /// </summary>
        private readonly EZMisc.CInfoToken _Token;

        /// <summary>
        /// Only the date part matters: TimeStart rebuilds the day from its year, month and day plus
        /// StartHour.
        /// </summary>
        private readonly DateTime _StartDay;
        
        /// <summary>
        /// Department filter substituted into the activity-type and activity queries; in the
        /// activity-type query -1 means every department.
        /// </summary>
        private readonly short _ExtraDept;
        private readonly string _ExtraDesc;
        private readonly short _ExtraId;

        /// <summary>
        /// Together with _AddsRowId this yields _AddsId in the constructor; TimingsAsString writes
        /// both into every serialized line.
        /// </summary>
        protected readonly int _AddsLineId;
        protected readonly int _AddsRowId;
        protected readonly short _ItemId;

        /// <summary>
        /// Minutes used by AddMulti when it is called with Duration 0, and by AutoSchedule as the
        /// default treatment length when nonzero.
        /// </summary>
        private readonly short _ExtraDuration;

        /// <summary>
        /// Date range checked by Inbetween against the board day.
        /// </summary>
        private readonly DateTime _LimitStart;
        private readonly DateTime _LimitEnd;

        /// <summary>
        /// All known timings of the order: whatever the Timings setter supplied plus the rows
        /// DailyTimings appends from the activities dataset. Entries dated off the board day never
        /// become cells; they are carried separately into TimingsNo, AddSpaTimings and
        /// TimingsAsString.
        /// </summary>
        private List<Activity> _Timings;

        /// <summary>
        /// Identifier marking this line's bookings on the board: the line id when positive,
        /// otherwise the row id.
        /// </summary>
        protected readonly int _AddsId;
        protected readonly int _OrdeId;

        /// <summary>
        /// Public nullable caches for the board's first and last moment; if a caller presets them
        /// before the first read, the working-hour computation is skipped.
        /// </summary>
        public DateTime? _TimeStart;
        public DateTime? _TimeEnd;

        /// <summary>
        /// -1 means not computed yet; the same sentinel is used by _StartHour, _EndHour,
        /// _ActvInterval and _ParentItemId.
        /// </summary>
        private int _TimingsNo = -1;

        private int _StartHour = -1;
        private int _EndHour = -1;
        private int _ActvInterval = -1;

        /// <summary>
        /// Grid indexed [time slot, activity unit], created once by the Board getter.
        /// </summary>
        protected SpaCell[,] _Board;
        /// <summary>
        /// The subset of _Timings that falls inside the board day; these are the timings placed on
        /// cells.
        /// </summary>
        private List<Activity> _DailyTimings;

        private Dictionary<int, Treatment> _Treatments;
        private Dictionary<int, string> _Clients;

        /// <summary>
        /// SQL text for activity types after placeholder substitution; can be replaced through the
        /// AtQuery setter.
        /// </summary>
        protected string _AtQuery;
        protected Dictionary<Int16, ActivityType> _ActivityTypes;

        /// <summary>
        /// One roster shift per worker id; when the query returns several rows for a worker, the
        /// last one read wins.
        /// </summary>
        private Dictionary<Int16, Roster> _Roster;

        private List<Worker> _Attendants;
        private List<Worker> _Instructors;
        private Dictionary<Int16, Worker> _Workers;

        private short _ParentItemId = -1;

        /// <summary>
        /// Null until UseWorkersScheduler is first read.
        /// </summary>
        private bool? _UseWorkersScheduler;

        /// <summary>
        /// Raw activities dataset; Tables[0] is read both by DailyTimings and by AutoSchedule.
        /// </summary>
        private DataSet _Activities;
        
        public List<Duration> _Sessions;

        #endregion

        #region 1. Constructor

        /// <summary>
        /// Only stores the arguments; no database access happens until a property is read.
        /// </summary>
        public SpaBoard(EZdb.CMdb Local, EZMisc.CInfoToken Token, short ItemId, int OrdeId, DateTime StartDay, int Qty, int AddsLineId, int AddsRowId, short ExtraId, short ExtraDept, string ExtraDesc, short ExtraDuration, DateTime LimitStart, DateTime LimitEnd)
        {

            _Local = Local;
            _Token = Token;

            _ItemId = ItemId;
            _OrdeId = OrdeId;
            _Qty = Qty;

            _AddsLineId = AddsLineId;
            _AddsRowId = AddsRowId;

            _ExtraId = ExtraId;
            _StartDay = StartDay;
            _ExtraDept = ExtraDept;
            _ExtraDesc = ExtraDesc;
            _ExtraDuration = ExtraDuration;

            _LimitStart = LimitStart;
            _LimitEnd = LimitEnd;

            // Example: AddsLineId 0 and AddsRowId 17 give _AddsId 17, while AddsLineId 5 gives 5
            // whatever the row id.
            _AddsId = AddsLineId > 0 ? AddsLineId : AddsRowId;

        }

        #endregion

        #region 2. Properties

        #region 1. _Qty ( Show Only ) * One Table *

        public int Qty { get { return _Qty; } }

        #endregion

        #region 2. _TimingsNo

        /// <summary>
        /// Counts this line's bookings: board cells carrying _AddsId plus _Timings entries on other
        /// dates. The result is cached; assigning any value only resets it to -1, so the next read
        /// recounts. Example: two filled cells plus one timing on the next day give 3.
        /// </summary>
        public int TimingsNo
        {

            get
            {

                if (_TimingsNo == -1)
                {

                    // Init
                    _TimingsNo = 0;

                    // From Board Table
                    for (int iRow = 0; iRow < Board.GetUpperBound(0) + 1; iRow++)
                    {

                        // Reading Board here may build the whole board, which also loads _Timings
                        // before the loop below uses it.
                        for (int iCol = 0; iCol < Board.GetUpperBound(1) + 1; iCol++)
                        {

                            // Each filled cell counts once, so a grouped booking of three units
                            // spread over three columns adds 3.
                            if ((Board[iRow, iCol].Filled) && (Board[iRow, iCol].Activity.AddsLineId == _AddsId))
                            {

                                _TimingsNo++;

                            }

                        }

                    }

                    // From Timings
                    foreach (Activity Timing in _Timings)
                    {

                        // Timings dated on the board day are left to the cell count above, so only
                        // off-day entries of this line are added here.
                        if ((Timing.Start.Date != this.TimeStart.Date) && (Timing.AddsLineId == _AddsId))
                        {

                            _TimingsNo++;

                        }

                    }

                }

                return _TimingsNo;

            }

            set { _TimingsNo = -1; }
        }

        #endregion

        #region 3. TimeStart

        /// <summary>
        /// Midnight of StartDay plus StartHour hours. Example: StartDay any time on a date with
        /// StartHour 8 gives 08:00 on that date.
        /// </summary>
        public DateTime TimeStart
        {
            get
            {

                if (!_TimeStart.HasValue)
                {

                    _TimeStart = new DateTime(this.StartDay.Year, this.StartDay.Month, this.StartDay.Day, this.StartHour, 0, 0);

                }

                return _TimeStart.Value;

            }
        }

        #endregion

        #region 4. TimeEnd

        public DateTime TimeEnd
        {
            get
            {

                if (!_TimeEnd.HasValue)
                {

                    // Example: StartHour 8 and EndHour 20 give 08:00 + 12 hours = 20:00; EndHour
                    // 24 gives midnight at the start of the next day.
                    _TimeEnd = (this.TimeStart).AddHours((double)(this.EndHour - this.StartHour));


                }

                return _TimeEnd.Value;

            }
        }

        #endregion

        #region 5. StartHour

        /// <summary>
        /// Per-item working-hours start. Any exception while reading or converting the parameter
        /// falls back to 8.
        /// </summary>
        private int StartHour
        {
            get
            {

                if (_StartHour == -1)
                {

                    try
                    {

                        _StartHour = Convert.ToInt32(_Local.GetParam(ItemId, "iWorkingHoursStart"));

                    }
                    catch
                    {

                        _StartHour = 8;

                    }

                    // A stored 0 is treated as unset and also becomes 8.
                    if (_StartHour == 0) { _StartHour = 8; }

                }

                return _StartHour;

            }
        }

        #endregion

        #region 6. EndHour

        /// <summary>
        /// Per-item working-hours end, defaulting to 20 when the parameter cannot be read or
        /// converted.
        /// </summary>
        private int EndHour
        {
            get
            {

                if (_EndHour == -1)
                {

                    try
                    {

                        _EndHour = Convert.ToInt32(_Local.GetParam(ItemId, "iWorkingHoursEnd"));

                    }
                    catch
                    {

                        _EndHour = 20;

                    }

                    // Unlike the failure default, a stored 0 means work runs until midnight, so it
                    // maps to 24.
                    if (_EndHour == 0) { _EndHour = 24; }

                }

                return _EndHour;

            }
        }

        #endregion

        #region 7. ActvInterval

        /// <summary>
        /// Slot length in minutes. It drives Rows, the row index of every booking, XML spans,
        /// Sessions and Durations; failure or 0 gives 60.
        /// </summary>
        public int ActvInterval
        {
            get
            {

                if (_ActvInterval == -1)
                {

                    try
                    {

                        _ActvInterval = Convert.ToInt32(_Local.GetParam(ItemId, "iActvInterval"));

                    }
                    catch
                    {

                        _ActvInterval = 60;

                    }

                    if (_ActvInterval == 0) { _ActvInterval = 60; }

                }

                return _ActvInterval;

            }

        }

        #endregion

        #region 8. BoardXml

        /// <summary>
        /// Every read rebuilds the XML grid from the current board, laid out vertically or
        /// horizontally according to Display, with date parts and the token language attached.
        /// </summary>
        public SpaBoardXml BoardXml
        {
            get { return new SpaBoardXml() { Date = Date, Day = Day, Month = Month, Year = Year, Lang = (Int16)_Token.eLang, XmlBoard = (Display == EldeTro.eActvBoardDisplay_t.Vertical ? Vertical : Horizontal) }; }
        }

        /// <summary>
        /// Reads a global parameter, not a per-item one, and casts its byte value to the display
        /// enum; unlike the hour parameters, a conversion failure is not caught here.
        /// </summary>
        private EldeTro.eActvBoardDisplay_t Display
        {
            get
            {

                return (EldeTro.eActvBoardDisplay_t)Convert.ToByte(_Local.GetParam("Last_ActvBoardDisplay_Spa"));
                
             }
        }

        #endregion

        #region 9. MyTimingsFromBoard

        public SpaTimings MyTimingsFromBoard
        {

            // Wraps the cached MyBoardTimings list, so edits made after its first read do not show
            // until MyBoardTimings is reset.
            get { return new SpaTimings() { Timings = MyBoardTimings }; }

        }

        #endregion

        #region 10. AddSpaTimings

        /// <summary>
        /// Merges this order's board bookings with this line's _Timings entries dated off StartDay,
        /// sorted by start. The off-day copies get names resolved through the lookups, Row and Col
        /// -1 because they have no cell, and Mine true. Backs the Timings getter.
        /// </summary>
        public SpaTimings AddSpaTimings
        {

            get
            {

                List<Activity> BoardTimings = (from T in MyTimingsFromBoard.Timings select T).ToList();

                List<Activity> MyTimings = new List<Activity>();

                foreach (Activity MyTiming in _Timings)
                {

                    if ((MyTiming.Start.Date != this.StartDay.Date) && (MyTiming.AddsLineId == _AddsId))
                    {

                        // A new Activity is built rather than reusing the entry, so the Row, Col,
                        // Desc and name changes do not touch _Timings.
                        MyTimings.Add(new Activity()
                        {

                            ActivityId = MyTiming.ActivityId,
                            Start = MyTiming.Start,
                            End = MyTiming.End,
                            Remark = MyTiming.Remark,
                            Qty = MyTiming.Qty,
                            Therapist = new Worker() { WorkerId = MyTiming.Therapist.WorkerId, Name = WorkerName(MyTiming.Therapist.WorkerId) },
                            Treat = new Treatment() { TreatId = MyTiming.Treat.TreatId, Desc = TreatmentName(MyTiming.Treat.TreatId) },
                            AddsLineId = MyTiming.AddsLineId,
                            Guest = MyTiming.Guest,
                            Desc = ActivityName(MyTiming.ActivityId),
                            Row = -1,
                            Col = -1,
                            Mine = true,
                            Link = MyTiming.Link

                        });

                    }

                }

                // Board bookings and off-day entries are interleaved by Start, e.g. a 10:00
                // booking today lands before one at 09:00 tomorrow.
                return new SpaTimings() { Timings = (from T in BoardTimings.Concat(MyTimings) orderby T.Start select T).ToList() };

            }

        }

        #endregion

        #region 11-12. Vertical / Horizontal

        /// <summary>
        /// Time slots become rows and activity units become columns. The first pass builds cells
        /// with spans, the second marks cells covered by a span, and the last prepends a header row
        /// and a time column.
        /// </summary>
        private XmlBoard Vertical
        {
            get
            {

                XmlBoard XmlBrd = new XmlBoard();
                XmlBrd.Rows = new List<XmlRow>();

                Int16 Rows = (Int16)(Board.GetUpperBound(0) + 1), Cols = (Int16)(Board.GetUpperBound(1) + 1);

                for (Int16 iRow = 0; iRow < Rows; iRow++)
                {

                    XmlRow R = new XmlRow();
                    R.Cols = new List<XmlCol>();

                    for (Int16 iCol = 0; iCol < Cols; iCol++)
                    {

                        SpaCell C = Board[iRow, iCol];

                        XmlCol XmlC = new XmlCol(C);
                        XmlC.ColSpan = XmlC.RowSpan = 1;

                        Int16 Filler = 1;

                        if (C.Filled)
                        {

                            // Booking length in slots, truncated by the cast. Example: 09:00-10:30
                            // with a 30-minute interval gives 90 / 30 = 3, so the cell spans three
                            // rows.
                            Filler = (short)((C.End - C.Time).TotalMinutes / this.ActvInterval);

                        }

                        if (Filler > 1)
                        {

                            // ColSpan -1 flags a vertical span; single-slot and empty cells keep
                            // both spans at 1.
                            XmlC.ColSpan = -1;
                            XmlC.RowSpan = Filler;

                        }

                        R.Cols.Add(XmlC);

                    }

                    XmlBrd.Rows.Add(R);

                }



                // Every cell below a spanning cell gets ColSpan and RowSpan 0 so the renderer
                // skips it. Example: RowSpan 3 at row 4 zeroes rows 5 and 6 of that column.
                for (short iRow = 0; iRow < XmlBrd.Rows.Count; iRow++)
                {
                    for (short iCol = 0; iCol < XmlBrd.Rows[iRow].Cols.Count; iCol++)
                    {

                        if (XmlBrd.Rows[iRow].Cols[iCol].RowSpan > 1)
                        {

                            for (short iFiller = 1; iFiller < XmlBrd.Rows[iRow].Cols[iCol].RowSpan; iFiller++)
                            {

                                XmlBrd.Rows[iRow + iFiller].Cols[iCol].ColSpan = (short)(XmlBrd.Rows[iRow + iFiller].Cols[iCol].RowSpan = 0);

                            }

                        }

                    }

                }



                // The header row goes in only after the span pass, so that pass could index XML
                // rows with the same numbers as Board rows; its first cell is the empty corner.
                XmlRow Header = new XmlRow();
                XmlBrd.Rows.Insert(0, Header);
                Header.Cols = new List<XmlCol>();
                Header.Cols.Insert(0, new XmlCol());

                // Headers come from row 0, where NewCell stored the type's Qty as ColSpan on its
                // first unit and 0 on the rest. Example: a type with Qty 3 gives header spans 3,
                // 0, 0.
                for (short iCol = 0; iCol < Cols; iCol++)
                {

                    SpaCell C = Board[0, iCol];

                    XmlCol XC = new XmlCol();
                    XC.Header = C.Desc;
                    XC.ColSpan = C.ColSpan;

                    Header.Cols.Add(XC);

                }



                for (short iRow = 0; iRow < Rows; iRow++)
                {

                    SpaCell C = Board[iRow, 0];

                    XmlCol XC = new XmlCol();
                    XC.Header = C.Time.ToString("HH:mm");
                    XC.ColSpan = 1;
                    
                    // The offset of 1 skips the header row inserted above.
                    XmlBrd.Rows[iRow + 1].Cols.Insert(0, XC);

                }

                return XmlBrd;

            }

        }

        /// <summary>
        /// Transposed layout: each activity unit becomes a row and each time slot a column, so a
        /// booking spans columns (ColSpan = slots) and RowSpan -1 flags it.
        /// </summary>
        private XmlBoard Horizontal
        {
            get
            {

                XmlBoard XmlBrd = new XmlBoard();
                XmlBrd.Rows = new List<XmlRow>();

                Int16 Cols = (Int16)(Board.GetUpperBound(1) + 1), Rows = (Int16)(Board.GetUpperBound(0) + 1);

                for (Int16 iCol = 0; iCol < Cols; iCol++)
                {

                    XmlRow R = new XmlRow();
                    R.Cols = new List<XmlCol>();

                    for (Int16 iRow = 0; iRow < Rows; iRow++)
                    {

                        SpaCell C = Board[iRow, iCol];

                        XmlCol XmlC = new XmlCol(C);
                        XmlC.ColSpan = XmlC.RowSpan = 1;
                        
                        Int16 Filler = 1;

                        if (C.Filled)
                        {

                            Filler = (short)((C.End - C.Time).TotalMinutes / this.ActvInterval);

                        }

                        if (Filler > 1)
                        {

                            XmlC.ColSpan = Filler;
                            XmlC.RowSpan = -1;

                        }

                        R.Cols.Add(XmlC);
                        
                    }

                    XmlBrd.Rows.Add(R);
               
                }

                for (short iRow = 0; iRow < XmlBrd.Rows.Count; iRow++)
                {
                    for (short iCol = 0; iCol < XmlBrd.Rows[iRow].Cols.Count; iCol++)
                    {

                        if (XmlBrd.Rows[iRow].Cols[iCol].ColSpan > 1)
                        {

                            for (short iFiller = 1; iFiller < XmlBrd.Rows[iRow].Cols[iCol].ColSpan; iFiller++)
                            {

                                // Cells to the right of a spanning cell, inside its span, get both
                                // spans set to 0.
                                XmlBrd.Rows[iRow].Cols[iCol + iFiller].RowSpan = (short)(XmlBrd.Rows[iRow].Cols[iCol + iFiller].ColSpan = 0);

                            }

                        }

                    }

                }

                // Here the header row lists slot times and the type descriptions become the
                // leading cell of each unit row.
                XmlRow Header = new XmlRow();
                XmlBrd.Rows.Insert(0, Header);
                Header.Cols = new List<XmlCol>();
                Header.Cols.Insert(0, new XmlCol());

                for (short iRow = 0; iRow < Rows; iRow++)
                {

                    SpaCell C = Board[iRow, 0];

                    XmlCol XC = new XmlCol();
                    XC.Header = C.Time.ToString("HH:mm");
                    XC.ColSpan = 1;

                    Header.Cols.Add(XC);

                }

                for (short iCol = 0; iCol < Cols; iCol++)
                {

                    SpaCell C = Board[0, iCol];

                    XmlCol XC = new XmlCol();
                    XC.Header = C.Desc;
                    XC.ColSpan = C.ColSpan;

                    // Row iCol + 1 belongs to unit column iCol because the header occupies row 0.
                    XmlBrd.Rows[iCol + 1].Cols.Insert(0, XC);

                }

                return XmlBrd;

            }

        }

        #endregion

        #region 13. Board

        /// <summary>
        /// Builds the grid once: first an empty cell for every slot and unit, then each
        /// DailyTimings entry placed into a free column of its activity. Reading it triggers
        /// DailyTimings and so the activities query. Virtual, so a derived board can build cells
        /// differently.
        /// </summary>
        protected virtual SpaCell[,] Board
        {

            get
            {

                if (_Board == null)
                {

                    // Rows and Cols use the same interval and Qty values as the loops below, so
                    // the loops fill the array exactly. Example: 08:00-20:00 with a 60-minute
                    // interval and types of Qty 2 and 3 give 12 x 5.
                    _Board = new SpaCell[Rows, Cols];

                    short Row = 0;
                    DateTime Time = this.TimeStart;

                    while (Time < this.TimeEnd)
                    {

                        short Col = 0;

                        // Column order follows the enumeration of ActivityTypes, and each type
                        // takes a contiguous block of Qty columns.
                        foreach (ActivityType Activity in this.ActivityTypes.Values)
                        {

                            short bCol = Activity.Qty;
                            short ActivityId = Activity.ActivityId;

                            for (short jCol = 0; jCol < bCol; jCol++)
                            {

                                // The ColSpan argument is -1 on every row after the first; on row
                                // 0 it is the type's Qty on its first unit and 0 on the others.
                                // Window starts at TimeEnd and is pulled earlier by SetWindow as
                                // bookings are placed.
                                this._Board[Row, Col] = NewCell(Row, Col, Time, ActivityId, Activity.Desc, Row > 0 ? (Int16)(-1) : (jCol == 0 ? bCol : (Int16)0), (short)Activity.Type, this.TimeEnd, Activity.DeptId);

                                Col++;

                            }

                        }

                        Time = Time.AddMinutes(this.ActvInterval);
                        Row++;
                    }

                    // Time Ticks - Binding Activities IN THE SAME ORDER
                    long LastTicks = 0;
                    foreach (Activity Timing in this.DailyTimings)
                    {

                        long TimeTicks = 0;

                        if (Timing.Qty > 1)
                        {

                            // Multi-unit timings get a shared link that is at least one above the
                            // previous one, so two groups read within the same clock tick stay
                            // apart. Example: Ticks returning 1000 twice gives links 1000 and
                            // 1001. Single units keep link 0.
                            TimeTicks = Math.Max(Ticks, LastTicks + 1);
                            LastTicks = TimeTicks;
                        
                        }

                        // Each unit looks for its own column; the break after placing one moves to
                        // the next unit, and a unit with no free column is left off the board.
                        for (short iTiming = 0; iTiming < Timing.Qty; iTiming++)
                        {

                            for (short iCol = 0; iCol < _Board.GetUpperBound(1) + 1; iCol++)
                            {

                                if (_Board[0, iCol].BoardId == Timing.ActivityId)
                                {

                                    DateTime TimingStart = Timing.Start, TimingEnd = Timing.End;

                                    // CellEmpty checks the whole column for overlap with the
                                    // timing's range; if it fails, the next column of the same
                                    // activity is tried.
                                    if (CellEmpty(iCol, TimingStart, TimingEnd))
                                    {

                                        // Converts the start time into a row index. Example: with
                                        // TimeStart 08:00 and a 30-minute interval, a 09:30 start
                                        // maps to row 3. A start before TimeStart maps to row 0.
                                        if (Timing.End <= this.TimeStart) { break; }
                                        // Row reuses the slot counter from the build loop; it is
                                        // reassigned here before each use.
                                        Row = (Int16)Math.Max(0, (Timing.Start - this.TimeStart).TotalMinutes / ActvInterval);

                                        SpaCell Cell = _Board[Row, iCol];

                                        // Even when the range passed CellEmpty, a filled cell at
                                        // the start row sends the unit on to the next column.
                                        if (!Cell.Filled)
                                        {

                                            Cell.End = Timing.End;
                                            Cell.Filled = true;
                                            // Only bookings of this line can be clicked; other
                                            // lines' bookings only block the slots.
                                            Cell.Clickable = Timing.AddsLineId == _AddsId;
                                            Cell.Activity = NewActivity(Cell.BoardId, Timing.Guest, Timing.Treat.TreatId, Timing.Therapist.WorkerId, Timing.AddsLineId, Timing.Remark, Cell.Desc, TimeTicks, Timing.Mine);

                                            // Cells above the booking in this column get its start
                                            // time as their Window, the latest end the Durations
                                            // menu offers from them.
                                            SetWindow(Row, iCol, Cell.Time);

                                            break;

                                        }

                                    }

                                }

                            }

                        }

                    }

                }

                return _Board;

            }
        }
        
        #endregion

        #region 13. Rows / Cols

        protected short Rows
        {
            // Number of slots in the working day. Example: 08:00 to 20:00 with 60 minutes gives
            // 720 / 60 = 12.
            get { return (short)((this.TimeEnd - this.TimeStart).TotalMinutes / this.ActvInterval); }
        }

        /// <summary>
        /// Total unit columns: the sum of Qty over the loaded activity types, e.g. Qty 2 and 3 give
        /// 5.
        /// </summary>
        private short Cols
        {
            get
            {

                short Count = 0;

                foreach (ActivityType Activity in this.ActivityTypes.Values)
                {

                    Count += Activity.Qty;

                }

                return Count;

            }
        }

        #endregion

        #region 14. DailyTimings

        /// <summary>
        /// On first read, turns each row of the activities dataset into an Activity appended to
        /// _Timings, then filters. Mine is true when the row's order id equals _OrdeId. Reading
        /// Activities first also guarantees _Timings exists before Add runs.
        /// </summary>
        protected List<Activity> DailyTimings
        {
            get
            {

                if (_DailyTimings == null)
                {
                    
                    foreach (DataRow Timing in this.Activities.Tables[0].Rows)
                    {
                        _Timings.Add(new Activity()
                        {
                            Guest = Timing["sGuestName"].ToString(),
                            Treat = new Treatment() { TreatId = Convert.ToInt32(Timing["iTreatId"]) },
                            Therapist = new Worker() { WorkerId = Convert.ToInt16(Timing["iWorkerId"]) },
                            AddsLineId = Convert.ToInt32(Timing["iLineId"]),
                            Remark = Timing["sRemark"].ToString(),
                            ActivityId = Convert.ToInt16(Timing["iActivityId"]),
                            Qty = Convert.ToInt16(Timing["iQty"]),
                            Start = Convert.ToDateTime(Timing["dtStart"]),
                            End = Convert.ToDateTime(Timing["dtEnd"]),
                            Mine = Convert.ToInt32(Timing["iOrderId"]) == this._OrdeId
                        });
                    }

                    // Keeps only timings that start on or after midnight of the board day and end
                    // no later than TimeEnd.
                    _DailyTimings = (from T in _Timings where T.Start >= TimeStart.Date && T.End <= TimeEnd select T).ToList();
                
                }

                return _DailyTimings;

           }
       }

        #endregion

        #region 18. Treatments

        /// <summary>
        /// Active treatment types of this item keyed by id; a repeated id keeps the last row read.
        /// </summary>
        protected Dictionary<int, Treatment> Treatments
        {

            get
            {

                if (_Treatments == null)
                {

                    _Treatments = new Dictionary<int, Treatment>();
                    
                    string Sql = string.Format("select iItemId, iTreatId, sDesc, iDeptId from ActvTreatTypes where iItemId = {0} and bActive = 1", this.ItemId);

                    foreach (DataRow Treat in _Local.ds(Sql).Tables[0].Rows)
                    {

                        Treatment T = new Treatment() { TreatId = Convert.ToInt32(Treat["iTreatId"]), Desc = Treat["sDesc"].ToString(), DeptId = Convert.ToInt16(Treat["iDeptId"]) };

                        _Treatments[T.TreatId] = T;

                    }

                }

                return _Treatments;

            }
        }

        /// <summary>
        /// Unknown ids, such as 0, raise a lookup exception that is swallowed, and a fixed Hebrew
        /// fallback label is returned instead.
        /// </summary>
        public virtual string TreatmentName(int Treatment)
        {
            try
            {

                return Treatments[Treatment].Desc;

            }
            catch { }

            return "פעילות";

        }

        public List<Treatment> DeptTreatments(short Dept)
        {

            // Only loaded treatments whose department matches exactly.
            return (from T in Treatments.Values where T.DeptId == Dept select T).ToList();

        }

        /// <summary>
        /// The worker lookup is not guarded, so an id missing from Workers throws; each treatment
        /// is kept when Worker.Qualify accepts its id.
        /// </summary>
        public List<Treatment> WorkerTreatments(Int16 WorkerId)
        {

            Worker Worker = Workers[WorkerId];

            List<Treatment> Treats = new List<Treatment>();

            foreach (Treatment Treatment in Treatments.Values)
            {

                if (Worker.Qualify(Treatment.TreatId))
                {

                    Treats.Add(Treatment);

                }

            }

            return Treats;

        }

        #endregion

        #region 19. Clients

        /// <summary>
        /// Client id to full name for this item, loaded once; a repeated id keeps the last row
        /// read.
        /// </summary>
        private Dictionary<int, string> Clients
        {

            get
            {

                if (_Clients == null)
                {

                    _Clients = new Dictionary<int, string>();

                    string Sql = string.Format("select iClientId, sFullName from Clients where iItemId = {0}", this.ItemId);

                    foreach (DataRow Client in _Local.ds(Sql).Tables[0].Rows)
                    {

                        _Clients[Convert.ToInt32(Client["iClientId"])] = Client["sFullName"].ToString();

                    }

                }

                return _Clients;

            }
        }

        /// <summary>
        /// Unknown ids give an empty string.
        /// </summary>
        private string ClientName(int Client)
        {

            try
            {

                return Clients[Client];

            }
            catch { }

            return string.Empty;

        }

        #endregion

        #region 20. Workers


        /// <summary>
        /// Empty string for unknown ids, e.g. worker 0 on a booking without a therapist.
        /// </summary>
        public string WorkerName(Int16 Worker)
        {

            try
            {

                return Workers[Worker].Name;

            }
            catch { }

            return string.Empty;
        }

        #endregion

        #region 21. ActivityTypes

        /// <summary>
        /// Builds the activity-type SQL by plain text replacement. Only active types with iQty
        /// above 0 are selected; department -1 removes the department filter, and a head-office
        /// station removes the item filter, otherwise types of this item or its parent item are
        /// allowed.
        /// </summary>
        protected virtual string AtQuery
        {
            get
            {

                if (_AtQuery == null)
                {

                    _AtQuery = @"select
                            iItemId, iActivityId, sDesc, iQty, iDeptId, iType
                        from
                            ActivitiesTypes
                        where
                            iQty > 0
                            and
                            (
                                (
                                    @iDeptId = -1
                                )
                                or
                                (
                                    @iDeptId > -1
                                    and iDeptId = @iDeptId
                                )
                            )
                            and
                            (
                                @bHeadOffice = 1
                                or
                                (
                                    @bHeadOffice = 0
                                    and
                                    (
                                        iItemId = @iItemId
                                        or iItemId = @iParentItemId
                                    )
                                )
                            )
                        and bActive = 1";

                    // The flag and ids are inserted as literal numbers, so the query text depends
                    // only on the token, ItemId, ExtraDept and ParentItemId.
                    _AtQuery = _AtQuery.Replace("@bHeadOffice", this._Token.bHeadOfficeStation ? "1" : "0");
                    _AtQuery = _AtQuery.Replace("@iItemId", this.ItemId.ToString());
                    _AtQuery = _AtQuery.Replace("@iDeptId", this.ExtraDept.ToString());
                    _AtQuery = _AtQuery.Replace("@iParentItemId", this.ParentItemId.ToString());

                }

                return _AtQuery;
            }

            // A value set here is used as is, because the getter builds the text only while it is
            // null; it has an effect only before ActivityTypes first loads.
            set { _AtQuery = value; }
        }

        /// <summary>
        /// Activity types keyed by id and loaded once; the dictionary's enumeration order decides
        /// the column order of the board.
        /// </summary>
        public virtual Dictionary<Int16, ActivityType> ActivityTypes
        {

            get
            {

                if (_ActivityTypes == null)
                {

                    _ActivityTypes = new Dictionary<Int16, ActivityType>();

                    foreach (DataRow ActivityType in _Local.ds(AtQuery).Tables[0].Rows)
                    {
                        ActivityType IActivityType = new ActivityType()
                        {

                            ActivityId = Convert.ToInt16(ActivityType["iActivityId"]),
                            DeptId = Convert.ToInt16(ActivityType["iDeptId"]),
                            Desc = ActivityType["sDesc"].ToString(),
                            ItemId = Convert.ToInt16(ActivityType["iItemId"]),
                            Qty = Convert.ToInt16(ActivityType["iQty"]),
                            Type = Convert.ToByte(ActivityType["iType"])

                        };
                        _ActivityTypes[IActivityType.ActivityId] = IActivityType;
                    }
                }
                return _ActivityTypes;
            }
        }

        /// <summary>
        /// Empty string when the id is not among the loaded types.
        /// </summary>
        protected string ActivityName(Int16 Activity)
        {

            try
            {

                return ActivityTypes[Activity].Desc;

            }
            catch { }

            return string.Empty;
        }

        #endregion

        #region 22. Therapists = Attendants + Instructors + Roster

        /// <summary>
        /// Returns a new Worker for each type-1 attendant qualified for the treatment, disabled
        /// when any of their board bookings collides with Start-End, then passes the list through
        /// ApplyRoster. The copies keep the cached Attendants untouched.
        /// </summary>
        public List<Worker> Therapists(int Treatment, DateTime Start, DateTime End)
        {

            List<Worker> Therapists = new List<Worker>();

            foreach (Worker Attendant in Attendants)
            {

                if (Attendant.Qualify(Treatment))
                {

                    Worker Therapist = new Worker() { Enabled = true, Name = Attendant.Name, WorkerId = Attendant.WorkerId };

                    Therapists.Add(Therapist);

                    // The whole board is scanned. Example: against a booking 10:00-11:00, a
                    // request 09:30-10:30 is caught by the end test, while 11:00-12:00 passes all
                    // three tests and stays enabled.
                    for (int i = 0; i < Board.GetUpperBound(0) + 1; i++)
                    {

                        for (int j = 0; j < Board.GetUpperBound(1) + 1; j++)
                        {

                            if (Board[i, j].Filled && Board[i, j].Activity.Therapist.WorkerId == Attendant.WorkerId)
                            {

                                if (Start >= Board[i, j].Time && Start < Board[i, j].End)
                                {

                                    // The break leaves only the column loop; later rows keep
                                    // scanning, but Enabled is never set back to true.
                                    Therapist.Enabled = false; break;

                                }

                                // A <= on the end time here means an end that matches a booked
                                // end exactly is also caught by this check. The containment
                                // check that follows uses strict comparisons.
                                if (End > Board[i, j].Time && End <= Board[i, j].End)
                                {

                                    Therapist.Enabled = false; break;

                                }

                                // Catches a request that fully encloses a booking, e.g.
                                // 09:00-12:00 around 10:00-11:00.
                                if (Start < Board[i, j].Time && End > Board[i, j].End)
                                {

                                    Therapist.Enabled = false; break;

                                }

                            }

                        }

                    }

                }

            }

            Therapists = ApplyRoster(Therapists, Start, End);

            return Therapists;

        }

        /// <summary>
        /// With the scheduler off the list is returned untouched. With it on, workers are grouped
        /// by id, name, enabled flag and treatments, left-joined to Roster, and enabled only if
        /// already enabled and their shift covers all of Start-End. Desc is a fixed Hebrew label
        /// without a shift, empty when covered, otherwise the shift hours. Example: shift
        /// 09:00-17:00 and request 16:00-18:00 give Enabled false and Desc "09-17".
        /// </summary>
        public List<Worker> ApplyRoster(List<Worker> Therapists, DateTime Start, DateTime End)
        {

            if (UseWorkersScheduler)
            {

                return

                (from G in Therapists.GroupBy(T => new { T.WorkerId, T.Name, T.Enabled, T.Treats })

                 join RJR in Roster.Values on G.Key.WorkerId equals RJR.Worker into GJR 
                 
                 from LJR in GJR.DefaultIfEmpty()

                 select new Worker()
                 {
                     WorkerId = G.Key.WorkerId,
                     Name = G.Key.Name,
                     Enabled = (G.Key.Enabled && (LJR != null && LJR.Start <= Start && LJR.End >= End)),
                     Desc = LJR == null ? "לא משובץ" : (LJR.Start <= Start && LJR.End >= End ? string.Empty : string.Format("{0}-{1}", LJR.Start.ToString("HH"), LJR.End.ToString("HH"))),
                     Treats = G.Key.Treats
                 }
                 ).ToList();

            }

            return Therapists;

        }

        public Dictionary<Int16, Roster> Roster
        {
            get
            {

                if (_Roster == null)
                {

                    _Roster = new Dictionary<Int16, Roster>();

                    // The 6 is to stay
                    string Sql = _Local.SQLQuery("WorkerSchedulerBoard");
                    // The stored query text holds several statements separated by '~'; index 5
                    // picks the sixth.
                    Sql = Sql.Split(Convert.ToChar("~"))[5];

                    // The roster is read for the parent item and for the whole board day, 00:00:00
                    // to 23:59:59, whatever the working hours are.
                    Sql = Sql.Replace("@iItemId", ParentItemId.ToString());
                    Sql = Sql.Replace("@dtStart", TimeStart.ToString("yyyy-MM-dd 00:00:00"));
                    Sql = Sql.Replace("@dtEnd", TimeStart.ToString("yyyy-MM-dd 23:59:59"));

                    foreach (DataRow Row in _Local.ds(Sql).Tables[0].Rows)
                    {

                        // Each row becomes one shift; a second row for the same worker replaces
                        // the first in the dictionary.
                        Roster R = new Roster() { End = Convert.ToDateTime(Row["dtEnd"]), Start = Convert.ToDateTime(Row["dtStart"]), Worker = Convert.ToInt32(Row["iWorkerId"]) };
                        _Roster[(Int16)R.Worker] = R;

                    }

                }

                return _Roster;

            }
        }

        public List<Worker> Attendants
        {
            get
            {

                if (_Attendants == null)
                {

                    // Type-1 workers, holding the same objects as Workers rather than copies.
                    _Attendants = (from W in Workers.Values where W.Type == 1 select W).ToList();

                }

                return _Attendants;

            }
        }

        public List<Worker> Instructors
        {
            get
            {

                if (_Instructors == null)
                {

                    // Type-4 workers, copied into new objects that start enabled.
                    _Instructors = (from W in Workers.Values where W.Type == 4 select new Worker() { Enabled = true, Name = W.Name, Treats = W.Treats, WorkerId = W.WorkerId }).ToList();

                }

                return _Instructors;

            }
        }

        /// <summary>
        /// Active service workers of this item ordered by name and keyed by id; a repeated id keeps
        /// the last row read.
        /// </summary>
        public Dictionary<Int16, Worker> Workers
        {

            get
            {

                if (_Workers == null)
                {

                    _Workers = new Dictionary<Int16, Worker>();

                    string Sql = String.Format("select iItemId, iWorkerId, sName, iTreats, iWorkerType from ServiceWorkers where iItemId = {0} and bActive = 1 ORDER BY sName", this.ItemId);
                    
                    foreach (DataRow Worker in _Local.ds(Sql).Tables[0].Rows)
                    {

                        Worker W = new Worker()
                        {

                            WorkerId = Convert.ToInt16(Worker["iWorkerId"]),
                            Name = Worker["sName"].ToString(),
                            Treats = Convert.ToInt32(Worker["iTreats"]),
                            Type = Convert.ToInt16(Worker["iWorkerType"])

                        };

                        _Workers[W.WorkerId] = W;

                    }

                }

                return _Workers;

            }
        }

        #endregion

        #region 23. Activities

        /// <summary>
        /// Loads the day's activities from the 28th '~'-separated statement of the stored query
        /// text. The order id is sent only when _Timings was already set through the Timings
        /// setter; otherwise 0 is sent and an empty _Timings is created for DailyTimings to fill.
        /// </summary>
        protected DataSet Activities
        {
            get
            {

                if (_Activities == null)
                {

                    string Sql = _Local.SQLQuery("ActivityMgr"); Sql = Sql.Split(Convert.ToChar("~"))[27];

                    DateTime Start = this.TimeStart, End = this.TimeEnd;

                    int Id = 0;

                    if (this._Timings != null)
                    {

                        Id = this._OrdeId;

                    }
                    else
                    {

                        this._Timings = new List<Activity>();

                    }

                    // The range runs from midnight of the board day up to TimeEnd to the minute,
                    // so timings before the working-hours start are still returned.
                    Sql = Sql.Replace("@dtStart", this.TimeStart.ToString("yyyy-MM-dd 00:00:00"));
                    Sql = Sql.Replace("@dtEnd", this.TimeEnd.ToString("yyyy-MM-dd HH:mm"));
                    Sql = Sql.Replace("@iDeptId", this.ExtraDept.ToString());
                    Sql = Sql.Replace("@iAddsLineId", this._AddsId.ToString());
                    Sql = Sql.Replace("@iOrderId", Id.ToString());
                    Sql = Sql.Replace("@iItemId", this.ItemId.ToString());

                    _Activities = _Local.ds(Sql);
                
                }

                return _Activities;

            }
        }

        #endregion

        #region 24. Date / Day / Month / Year

        private string Date
        {
            // In a custom format "/" is the current culture's date separator, so the text can
            // differ between cultures.
            get { return TimeStart.ToString("dd/MM/yyyy"); }
        }

        private string Day
        {
            get { return TimeStart.Day.ToString(); }
        }

        private string Month
        {
            get { return TimeStart.Month.ToString(); }
        }

        private string Year
        {
            get { return TimeStart.Year.ToString(); }
        }

        #endregion

        #region 25. ExtraDesc

        public string ExtraDesc
        {
            get { return _ExtraDesc; }
        }

        #endregion

        #region 26. Sessions

        /// <summary>
        /// One entry per slot boundary from TimeStart to TimeEnd inclusive, holding the clock time
        /// and the minutes elapsed since the start. Example: 08:00-10:00 with 60 minutes gives
        /// 08:00/0, 09:00/60, 10:00/120.
        /// </summary>
        public List<Duration> Sessions
        {
            get
            {

                if (_Sessions == null)
                {

                    _Sessions = new List<Duration>();

                    TimeSpan Span = new TimeSpan(0, 0, 0);

                    for (DateTime Time = this.TimeStart; Time <= this.TimeEnd; Time = Time.AddMinutes(this.ActvInterval))
                    {

                        _Sessions.Add(new Duration() { Desc = Time.ToString("HH:mm"), Value = (Int32)Span.TotalMinutes });

                        Span = Span.Add(new TimeSpan(0, this.ActvInterval, 0));

                    }

                }

                return _Sessions;

            }
        }

        #endregion

        #region 27. Durations

        /// <summary>
        /// Lists the possible end times after Start in interval steps, up to and including End,
        /// each with its length. Example: Start 09:00, End 10:30 and a 30-minute interval give
        /// 09:30 (30), 10:00 (60), 10:30 (90). End before Start plus one interval gives an empty
        /// list.
        /// </summary>
        public List<Duration> Durations(DateTime Start, DateTime End)
        {

            List<Duration> Durations = new List<Duration>();

            TimeSpan Span = new TimeSpan(0, ActvInterval, 0);

            for (DateTime Time = Start.AddMinutes(ActvInterval); Time <= End; Time = Time.AddMinutes(ActvInterval))
            {

                Durations.Add(Duration(Time, Span));

                Span = Span.Add(new TimeSpan(0, ActvInterval, 0));

            }

            return Durations;

        }

        #endregion

        #region 28. Duration

        /// <summary>
        /// Labels a length: under an hour as total minutes with a unit word, exactly one hour or
        /// whole hours with a word, and anything else as hh:mm. Example: 90 minutes at 10:30 gives
        /// Desc "10:30 (01:30)" and Value 90.
        /// </summary>
        public Duration Duration(DateTime Time, TimeSpan Span)
        {

            string Desc = null;

            if (Span.Hours < 1) { Desc = string.Format("{0} {1}", Span.TotalMinutes, "דקות"); }
            else if (Span.Hours == 1)
            {

                if (Span.Minutes == 0)
                {

                    Desc = string.Format("{0}", "שעה");

                }
                else
                {

                    Desc = Span.ToString(@"hh\:mm");
                }
            }
            else
            {

                if (Span.Minutes == 0)
                {

                    Desc = string.Format("{0} {1}", Span.Hours, "שעות");

                }
                else
                {

                    Desc = Span.ToString(@"hh\:mm");
                }

            }

            return new Duration() { Desc = string.Format("{0} ({1})", Time.ToString("HH:mm"), Desc), Value = (Int32)Span.TotalMinutes };
            
        }

        #endregion

        #region 29. Durations

        /// <summary>
        /// Offers durations from the clicked cell up to the latest Window among cells of the same
        /// activity on that row, so the choice reaches as far as any unit of that activity stays
        /// free. Example: windows 11:00 and 12:00 allow ends up to 12:00.
        /// </summary>
        public List<Duration> Durations(int Row, int Col)
        {

            short ActivityId = Board[Row, Col].BoardId;

            DateTime? Window = null;

            for (short iAdd = 0; iAdd < Board.GetUpperBound(1) + 1; iAdd++)
            {

                if (Board[Row, iAdd].BoardId == ActivityId)
                {

                    // The clicked cell matches its own activity, so Window is set at least once
                    // and Window.Value below does not fail.
                    if (Window == null) { Window = Board[Row, iAdd].Window; }
                    if (Board[Row, iAdd].Window > Window) { Window = Board[Row, iAdd].Window; }
                }

            }

            return Durations(Board[Row, Col].Time, Window.Value);

        }
        #endregion

        #endregion

        #region 3. Methods

        #region AddMulti

        /// <summary>
        /// Books up to Bulk units of the clicked activity at Row, one per free column, sharing a
        /// link when more than one unit is requested. Bulk 0 derives the count from Quantities;
        /// Duration 0 switches to extras mode with ExtraDuration. Returns true when at least one
        /// unit was booked.
        /// </summary>
        public virtual bool AddMulti(short Row, short Col, int Bulk, int Treatment, double Duration, Int16 Therapist, string Guest, string Remark)
        {

            if (Bulk == 0)
            {
          
                // An empty list from Quantities leaves Bulk at 0, so nothing is booked.
                List<short> Quants = this.Quantities(Row, Col);

                // Fix : If no Bulk * Available * Then Assignet * Max !
                Bulk = Quants.Count > 0 ? Quants[Quants.Count - 1] : (short)0;

                // The derived count is capped at the number of unit columns the activity has, e.g.
                // a quantity list ending at 5 with Qty 3 books at most 3.
                short MaxAssign = this.ActivityTypes[Board[Row, Col].BoardId].Qty;

                if (MaxAssign < Bulk) { Bulk = MaxAssign; }

            }

            // This To Stadardize Extras
            bool Extras = false;

            // Extras mode only allows columns where ExtraDuration is one of the lengths Durations
            // offers, checked further down.
            if (Duration == 0) {

                Extras = true;

                Duration = this.ExtraDuration;

            }

            // Findback
            short Activity = this.Board[Row, Col].BoardId;
            bool Found = false;

            long Link = 0;

            // Singles keep link 0, which GroupQty and the group removals treat as ungrouped.
            if (Bulk > 1)
            {

                Link = this.Ticks;
            
            }

            // Stops when Bulk reaches 0 or the columns run out; booking fewer units than asked is
            // reported only through Found.
            for (short iCol = 0; iCol < this.Board.GetUpperBound(1) + 1 && Bulk > 0; iCol++)
            {

                if (this.Board[Row, iCol].BoardId == Activity)
                {

                    if (Extras)
                    {

                        // Example: ExtraDuration 90 and a 30-minute interval, with a window of
                        // 10:00 from a 09:00 cell, offer only 30 and 60, so that column is
                        // skipped.
                        List<Duration> Durations = (from D in this.Durations(Row, iCol) where D.Value == Duration select D).ToList();

                        if (Durations.Count == 0) { continue; }
                    
                    }

                    DateTime Start = this.Board[Row, iCol].Time, End = this.Board[Row, iCol].Time.AddMinutes(Duration);

                    if (this.CellEmpty(iCol, Start, End))
                    {

                        // The target range passed CellEmpty just above, since the row-and-column
                        // AddSingle does no overlap check of its own.
                        AddSingle(Row, iCol, Activity, Treatment, Duration, Therapist, Guest, Remark, this.Board[Row, iCol].Desc, Link);

                        Bulk--;

                        Found = true;

                    }

                }

            }

            return Found;
        }

        #endregion

        #region AddSingle ( BCActivityLine , List<SpaTiming> )

        /// <summary>
        /// Uses the line's own activity id to choose the columns.
        /// </summary>
        public virtual void AddSingle(EldeTro.BCActivityLine Timing, bool Check, string Desc, long Link)
        {

            AddSingle(Timing, Timing.iActivityId, Check, Desc, Link);

        }

        /// <summary>
        /// For each of iQty units, takes the first column of activity Id that passes the overlap
        /// check (when Check is set) and whose start-row cell is free. The booking is stored under
        /// _AddsId with Mine true, whatever line the input carries.
        /// </summary>
        public void AddSingle(EldeTro.BCActivityLine Timing, Int16 Id, bool Check, string Desc, long Link)
        {

            for (short Qty = 0; Qty < Timing.iQty; Qty++)
            {

                for (short Col = 0; Col < this.Board.GetUpperBound(1) + 1; Col++)
                {

                    if (this.Board[0, Col].BoardId == Id)
                    {

                        // With Check false only the start cell's Filled flag guards against double
                        // booking.
                        if (!Check || this.CellEmpty(Col, Timing.dtStart, Timing.dtEnd))
                        {

                            // Example: a 10:00 start with TimeStart 08:00 and a 30-minute interval
                            // gives row 4; a 10:15 start truncates to the same row.
                            int Row = (Int16)((Timing.dtStart - TimeStart).TotalMinutes / ActvInterval);

                            SpaCell Cell = this.Board[Row, Col];

                            if (!Cell.Filled)
                            {

                                Cell.End = Timing.dtEnd;
                                Cell.Filled = true;
                                Cell.Clickable = true;
                                Cell.Activity = NewActivity(Timing.iActivityId, Timing.sGuestName, Timing.iTreatId, Timing.iWorkerId, _AddsId, Timing.sRemark, Desc, Link, true);

                                SetWindow(Row, Col, Cell.Time);

                                break;

                            }

                        }

                    }

                }

            }
        }

        #endregion

        #region AddSingle ( Row , Col , ActivityId , Treat , Duration , Therapist , Guest , Remark , Desc , int Link )

        #region UpdGroup

        /// <summary>
        /// Finds the first cell whose nonzero link equals the activity's, removes the whole group,
        /// then re-adds it once through UpdSingle; a link of 0 matches nothing and nothing changes.
        /// </summary>
        public void UpdGroup(Activity Activity)
        {

            for (short Row = 0; Row < this.Board.GetUpperBound(0) + 1; Row++)
            {

                for (short Col = 0; Col < this.Board.GetUpperBound(1) + 1; Col++)
                {

                    if (Board[Row, Col].Filled && Board[Row, Col].Activity.Link != 0 && Board[Row, Col].Activity.Link == Activity.Link)
                    {

                        // The group is cleared before re-adding, so its old cells do not block the
                        // new range.
                        this.Remove(Activity.Link);
                        UpdSingle(Row, Col, Activity);
                        return;

                    }

                }

            }

        }

        #endregion

        #region UpdSingle

        /// <summary>
        /// Clears the cell, rebuilds an activity line from the Activity and re-adds it with overlap
        /// checking, placing Activity.Qty units at the row of Activity.Start. Removal happens
        /// first, so the freed cell does not block the new range; if that range still overlaps
        /// another booking, the unit is left unplaced.
        /// </summary>
        public void UpdSingle(Int16 Row, Int16 Col, Activity Activity)
        {

            this.Remove((int)Row, (int)Col);

            GalvaRix.CActivityLine RTiming = new GalvaRix.CActivityLine(null) { dtStart = Activity.Start, dtEnd = Activity.End, iActivityId = Activity.ActivityId };

            RTiming.iActvInterval = this.ActvInterval;
            RTiming.iAddsLineId = Activity.AddsLineId;
            // Length in whole minutes, e.g. 10:00-11:30 gives 90.
            RTiming.iDuration = (Int32)(Activity.End - Activity.Start).TotalMinutes;
            RTiming.iItemId = this.ItemId;
            RTiming.iQty = Activity.Qty;
            RTiming.iTreatId = Activity.Treat == null ? 0 : Activity.Treat.TreatId;
            RTiming.iWorkerId = Activity.Therapist == null ? (Int16)0 : Activity.Therapist.WorkerId;
            RTiming.sGuestName = Activity.Guest;
            RTiming.sRemark = Activity.Remark;

            GalvaRix.CActivityLine Timing = RTiming;
            Timing.iQty = Activity.Qty;
            
            this.AddSingle(Timing, true, Activity.Desc, Activity.Link);

        }

        #endregion

        // Called on Relative Board
        public void AddSingle(int Row, int Col, Int16 ActivityId, int Treat, double Duration, Int16 Therapist, string Guest, string Remark, string Desc, long Link)
        {

            // Fills one cell without any overlap check; the booking ends Duration minutes after
            // the cell's slot time and carries this line's id.
            this.Board[Row, Col].Activity = NewActivity(ActivityId, Guest, Treat, Therapist, _AddsId, Remark, Desc, Link, true);
            this.Board[Row, Col].Filled = true;
            this.Board[Row, Col].Clickable = true;
            this.Board[Row, Col].End = this.Board[Row, Col].Time.AddMinutes(Duration);

            // Cells above this one in the column get its start time as their latest reachable end.
            this.SetWindow(Row, Col, this.Board[Row, Col].Time);

        }

        #endregion

        #region Remove ( int Row , int Col , same link )

        /// <summary>
        /// Clears a booking: End returns to the default DateTime, and cells above inherit this
        /// cell's own Window, i.e. whatever limit applied here.
        /// </summary>
        public void Remove(int Row, int Col)
        {

            this.Board[Row, Col].Activity = null;
            this.Board[Row, Col].End = new DateTime();
            this.Board[Row, Col].Filled = false;
            this.Board[Row, Col].Clickable = false;

            this.SetWindow(Row, Col, this.Board[Row, Col].Window);

        }

        /// <summary>
        /// Removes cells of the group in row-major order until Qty units are gone. The check runs
        /// after each removal, so a Qty of 0 or less still removes one cell.
        /// </summary>
        public void Remove(long Link, Int16 Qty)
        {

            for (int iRow = 0; iRow < this.Board.GetUpperBound(0) + 1; iRow++)
            {

                for (int iCol = 0; iCol < this.Board.GetUpperBound(1) + 1; iCol++)
                {

                    if (Board[iRow, iCol].Filled && Board[iRow, iCol].Activity.Link != 0 && Board[iRow, iCol].Activity.Link == Link)
                    {

                        Remove(iRow, iCol);

                        Qty--;

                        if (Qty <= 0) { return; }
                    }

                }

            }

        }

        /// <summary>
        /// Removes every cell of the group and returns how many there were; link 0 matches nothing
        /// and returns 0.
        /// </summary>
        public Int16 Remove(long Link)
        {

            Int16 Removed = 0;

            for (int iRow = 0; iRow < this.Board.GetUpperBound(0) + 1; iRow++)
            {

                for (int iCol = 0; iCol < this.Board.GetUpperBound(1) + 1; iCol++)
                {

                    if (Board[iRow, iCol].Filled && Board[iRow, iCol].Activity.Link != 0 && Board[iRow, iCol].Activity.Link == Link)
                    {

                        Remove(iRow, iCol);

                        Removed++;

                    }

                }

            }

            return Removed;

        }

        #endregion

        #region MyBoardTimings ( Converter from Board )

        private List<Activity> _MyBoardTimings;

        /// <summary>
        /// Cached list of this order's bookings; assigning any value clears the cache so the next
        /// read rebuilds it from the board.
        /// </summary>
        public List<Activity> MyBoardTimings
        {

            get
            {

                if (_MyBoardTimings == null)
                {

                    _MyBoardTimings = GetMyBoardTimings();

                }

                return _MyBoardTimings;

            }

            set { _MyBoardTimings = null; }

        }

        /// <summary>
        /// Collects the cells marked Mine, writes their slot time, end, interval and position back
        /// into each cell's Activity object, then merges identical bookings into one entry whose
        /// Qty is the number of cells. Example: a linked group of three units at 10:00-11:00 comes
        /// back as one entry with Qty 3.
        /// </summary>
        private List<Activity> GetMyBoardTimings()
        {

            List<Activity> MyBoardTimings = new List<Activity>();

            for (int iRow = 0; iRow < this.Board.GetUpperBound(0) + 1; iRow++)
            {

                for (int iCol = 0; iCol < this.Board.GetUpperBound(1) + 1; iCol++)
                {

                    // Cells of other orders are left out even when they belong to the same
                    // activity.
                    if (Board[iRow, iCol].Filled && Board[iRow, iCol].Activity != null && Board[iRow, iCol].Activity.Mine)
                    {

                        Board[iRow, iCol].Activity.Interval = this.ActvInterval;
                        Board[iRow, iCol].Activity.Start = Board[iRow, iCol].Time;
                        Board[iRow, iCol].Activity.End = Board[iRow, iCol].End;
                        Board[iRow, iCol].Activity.Row = iRow;
                        Board[iRow, iCol].Activity.Col = iCol;

                        MyBoardTimings.Add(Board[iRow, iCol].Activity);

                    }

                }

            }


            // The grouping dereferences Treat and Therapist, which NewActivity sets on every board
            // activity.
            MyBoardTimings = (

                        from T in MyBoardTimings
                        group T by new { T.AddsLineId, T.ActivityId, T.Start, T.End, T.Treat.TreatId, T.Therapist.WorkerId, T.Remark, T.Guest, T.Link }
                            into G
                        select new Activity()
                        {
                            // Remark is part of the group key, so the Max below only picks that
                            // shared value; Row and Col come from the highest row and column in
                            // the group.
                            ActivityId = G.Key.ActivityId,
                            Start = G.Key.Start,
                            End = G.Key.End,
                            Remark = G.Max(T => T.Remark),
                            Qty = (short)G.Count(),
                            Therapist = new Worker() { WorkerId = G.Key.WorkerId, Name = this.WorkerName(G.Key.WorkerId) },
                            Treat = new Treatment() { TreatId = G.Key.TreatId, Desc = TreatmentName(G.Key.TreatId) },
                            AddsLineId = G.Key.AddsLineId,
                            Guest = G.Key.Guest,
                            Desc = G.Max(T => T.Desc),
                            Row = G.Max(T => T.Row),
                            Col = G.Max(T => T.Col),
                            Link = G.Key.Link,
                            Mine = true
                        }

                      ).ToList();


            return MyBoardTimings;

        }

        #endregion

        #region TimingsAsString =*= BClstActivities

        public Int16 ExtraId
        {
            get { return _ExtraId; }
        }

        /// <summary>
        /// Builds an activity list for this item, extra and line: this line's board bookings plus
        /// every _Timings entry dated off StartDay, sorted by start and renumbered, then returns
        /// the list's own string form.
        /// </summary>
        public string TimingsAsString
        {

            get
            {

                GalvaRix.ClstActivities List = new GalvaRix.ClstActivities(null);
                List.iItemId = this.ItemId;
                List.iExtraId = this.ExtraId;
                List.iAddsLineId = this._AddsLineId;

                foreach (Activity Timing in this.MyTimingsFromBoard.Timings)
                {

                    if (Timing.AddsLineId == this._AddsId)
                    {

                        GalvaRix.CActivityLine Line = new GalvaRix.CActivityLine(null);

                        Line.dtStart = Timing.Start;
                        Line.dtEnd = Timing.End;

                        Line.iAddsLineId = _AddsLineId;
                        Line.iItemId = this.ItemId;
                        Line.iExtraId = 0;
                        Line.iActvInterval = Timing.Interval;
                        // The activity-type lookup throws for an activity id that is not among the
                        // loaded types.
                        Line.iActivityItemId = this.ActivityTypes[Timing.ActivityId].ItemId;
                        Line.iActivityId = Timing.ActivityId;
                        Line.sGuestName = Timing.Guest;
                        Line.iWorkerId = Timing.Therapist.WorkerId;
                        Line.iQty = Timing.Qty;
                        Line.sRemark = Timing.Remark;
                        Line.iTreatId = Timing.Treat.TreatId;
                        Line.iAddRowId = this._AddsRowId;

                        List.lst.Add(Line);

                    }

                }

                foreach (Activity MyTiming in this._Timings)
                {

                    // Unlike the board pass, this pass does not filter by line id.
                    if (MyTiming.Start.Date != this.StartDay.Date)
                    {

                        GalvaRix.CActivityLine Line = new GalvaRix.CActivityLine(null);

                        Line.dtStart = MyTiming.Start;
                        Line.dtEnd = MyTiming.End;

                        Line.iAddsLineId = _AddsLineId;
                        Line.iItemId = this.ItemId;
                        Line.iExtraId = 0;
                        Line.iActvInterval = MyTiming.Interval;
                        Line.iActivityItemId = this.ActivityTypes[MyTiming.ActivityId].ItemId;
                        Line.iActivityId = MyTiming.ActivityId;
                        Line.sGuestName = MyTiming.Guest;
                        Line.iWorkerId = MyTiming.Therapist.WorkerId;
                        Line.iQty = MyTiming.Qty;
                        Line.sRemark = MyTiming.Remark;
                        Line.iTreatId = MyTiming.Treat.TreatId;
                        Line.iAddRowId = this._AddsRowId;

                        List.lst.Add(Line);

                    }

                }

                // Renumbering happens after sorting, so indexes follow start time.
                List.lst = (from A in List.lst orderby A.dtStart select A).ToList();

                for (Int16 Idx = 0; Idx < List.lst.Count; Idx++)
                {

                    // A line whose iIndex is -1 before renumbering gets line id 0; then the first
                    // line gets -1 and the rest their position, e.g. three lines give -1, 1, 2.
                    if (List.lst[Idx].iIndex == -1) { List.lst[Idx].iAddsLineId = 0; }

                    if (Idx == 0) { List.lst[Idx].iIndex = -1; } else { List.lst[Idx].iIndex = Idx; } 

                }

                return List.ToString();
            
            }

        }

        #endregion

        #region Quantity

        /// <summary>
        /// Offers booking counts 1..Max from the clicked cell. Type-7 cells and a remaining
        /// capacity of exactly 1 offer only 1; otherwise Max is the smaller of remaining capacity
        /// and the free cells counted down the column from Row. Example: Qty 5 with TimingsNo 2
        /// leaves 3, and with 2 free cells the result is 1, 2.
        /// </summary>
        public virtual List<Int16> Quantities(Int16 Row, Int16 Col)
        {

            // Roster and props
            if (this.Board[Row, Col].Type == 7) { return new List<short>() { 1 }; }

            // A capacity of 0 or below makes Max 0, so an empty list comes back and AddMulti then
            // books nothing.
            short Available = (short)(this.Qty - this.TimingsNo); if (Available == 1) { return new List<short>() { 1 }; }

            short Empty = 0;

            for (short iRow = Row; iRow < this.Board.GetUpperBound(0) + 1; iRow++)
            {

                // Free cells anywhere below Row count, not only consecutive ones.
                if (!Board[iRow, Col].Filled) { Empty++; }

                if (Empty >= Available) { break; }

            }

            short Max = (Available < Empty ? Available : Empty);

            List<Int16> Quantity = new List<short>();

            for (Int16 iQuantity = 0; iQuantity < Max; iQuantity++)
            {

                Quantity.Add((short)(iQuantity + 1));

            }

            return Quantity;
        }

        #endregion

        #region Board

        /// <summary>
        /// Read-only cell access; the first read builds the board.
        /// </summary>
        public SpaCell this[int Row, int Col]
        {
            get { return Board[Row, Col]; }
        }

        #endregion

        #region CellEmpty

        /// <summary>
        /// True when no filled cell in the column overlaps Start-End. Rows are checked from the top
        /// until their slot time passes End.
        /// </summary>
        protected bool CellEmpty(Int16 Col, DateTime Start, DateTime End)
        {

            bool Empty = true;

            for (short iRow = 0; iRow < Board.GetUpperBound(0) + 1; iRow++)
            {

                // A cell starting after End cannot overlap; one starting exactly at End fails
                // every test below.
                if (Board[iRow, Col].Time > End) { break; }

                if (this.Board[iRow, Col].Filled)
                {

                    // Start falls inside an existing booking. Example: a request starting 10:30
                    // against 10:00-11:00.
                    if (Start >= Board[iRow, Col].Time && Start < Board[iRow, Col].End)
                    {

                        Empty = false;
                        break;

                    }

                    // End is compared with > here, so a range ending exactly where a booked cell
                    // starts does not count as overlapping. Example: a request for 11:00-12:00
                    // against a booking at 12:00-13:00 is accepted.
                    if (End > Board[iRow, Col].Time && End < Board[iRow, Col].End)
                    {

                        Empty = false;
                        break;

                    }

                    // Eg. 12 - 13 , 12 - 13:30 , full booked
                    if (Start <= Board[iRow, Col].Time && End >= Board[iRow, Col].End)
                    {

                        Empty = false;
                        break;

                    }

                }

            }

            return Empty;

        }

        #endregion

        #region NewCell / NewActivity

        /// <summary>
        /// Cells created through this overload are marked working.
        /// </summary>
        public SpaCell NewCell(short Row, short Col, DateTime Time, short Activity, string Desc, short ColSpan, short Type, DateTime Window, short Dept)
        {

            return new SpaCell(Row, Col, Time, Activity, Desc, ColSpan, Type, Window, Dept, true);

        }

        public SpaCell NewCell(short Row, short Col, DateTime Time, short Activity, string Desc, short ColSpan, short Type, DateTime Window, short Dept, bool Working)
        {

            return new SpaCell(Row, Col, Time, Activity, Desc, ColSpan, Type, Window, Dept, Working);

        }

        #region NewActivity

        /// <summary>
        /// Names come from the lookups, so an unknown treatment gets the fallback label and an
        /// unknown worker an empty name.
        /// </summary>
        public Activity NewActivity(Int16 ActivityId, string Guest, int Treat, Int16 Worker, int AddsLineId, string Remark, string Desc, long Link, bool Mine)
        {

            return new Activity()
            {

                Guest = Guest,
                Treat = new Treatment() { TreatId = Treat, Desc = this.TreatmentName(Treat) },
                Therapist = new Worker() { WorkerId = Worker, Name = this.WorkerName(Worker) },
                AddsLineId = AddsLineId,
                Remark = Remark,
                Desc = Desc,
               
                ActivityId = ActivityId,
                Link = Link,

                Mine = Mine

            };

        }

        #endregion

        #endregion

        #region SetWindow

        /// <summary>
        /// Writes Window into every cell of the column above Row, rows 0 to Row-1. Example: a
        /// booking at row 3 starting 11:00 sets rows 0-2 to 11:00.
        /// </summary>
        protected void SetWindow(int Row, int Col, DateTime Window)
        {

            for (int iCol = 0; iCol < Row; iCol++)
            {

                this.Board[iCol, Col].Window = Window;

            }
        }

        #endregion

        #region ToTimings

        /// <summary>
        /// Gathers board settings, the activity types with the chosen ones flagged, other lines'
        /// bookings, roster shifts of the chosen workers and this line's timings, then returns what
        /// CMatrix.AutoBlock produces from them.
        /// </summary>
        public List<EldeTro.BCActivityLine> AutoSchedule(Int16 Break, Int16 TreatId, DateTime Start, List<short> Activities, List<int> Workers, bool CurrentState, short Qty)
        {

            GarbeZa.MyClasses.CMatrix_Params Params = new GarbeZa.MyClasses.CMatrix_Params();

            Params.dtDate = this.TimeStart.Date;
            Params.iActivityInterval = this.ActvInterval;
            Params.iWorkingHoursStart = this.StartHour;
            Params.iWorkingHoursEnd = this.EndHour;
            // A zero ExtraDuration falls back to one interval, e.g. 60 minutes.
            Params.iDuration = (this.ExtraDuration  == 0 ? this.ActvInterval : this.ExtraDuration);
            
            Params.iX_Break_After_X_Treats = Break;
            Params.iTreatId = TreatId;

            Params.dtTimeStart = Start;

            // Is Just for activity types enables + forced
            EZdb.CActivityTypesList ActivityTypes = new EZdb.CActivityTypesList();

            // Every loaded type is passed along; bAutoSched_OnBlockGame marks only those in the
            // Activities argument.
            foreach (ActivityType Activity in this.ActivityTypes.Values)
            {

                EZdb.CActivityType ActivityType = new EZdb.CActivityType()
                {

                    iActivityItemId = Activity.ItemId,
                    iActivityId = Activity.ActivityId,
                    sDesc = Activity.Desc,
                    iQty = Activity.Qty,
                    iDeptId = Activity.DeptId,
                    iActivityType = Activity.Type,
                    bAutoSched_OnBlockGame = Activities.Contains(Activity.ActivityId)

                };

                ActivityTypes.Add(new EldeTro.COrderKey(ActivityType.iActivityItemId, ActivityType.iActivityId), ActivityType);

            }

            List<EldeTro.BCActivityLine> wAI = new List<EldeTro.BCActivityLine>();

            foreach (DataRow Row in this.Activities.Tables[0].Rows)
            {

                // This line's own rows are left out here because its timings go in through oAI
                // below.
                if (Convert.ToInt32(Row["iLineId"]) != this._AddsId)
                {

                    EldeTro.BCActivityLine Timing = new GalvaRix.CActivityLine(null);
                    Timing.iQty = Convert.ToInt16(Row["iQty"]);
                    Timing.iActivityItemId = Convert.ToInt16(Row["iActivityItemId"]);
                    Timing.iActivityId = Convert.ToInt16(Row["iActivityId"]);
                    Timing.iAddsLineId = Convert.ToInt32(Row["iLineId"]);
                    Timing.dtStart = Convert.ToDateTime(Row["dtStart"]);
                    Timing.dtEnd = Convert.ToDateTime(Row["dtEnd"]);
                    Timing.iWorkerId = Convert.ToInt16(Row["iWorkerId"]);

                    wAI.Add(Timing);

                }

            }

            List<GarbeZa.MyClasses.WorkerScheduleNode> Scheduler = null;

            if (this.UseWorkersScheduler)
            {

                Scheduler = new List<WorkerScheduleNode>();

                foreach (Roster Roster in this.Roster.Values)
                {

                    // Only shifts of the workers passed in are sent; with the scheduler off,
                    // Scheduler stays null.
                    if (Workers.Contains(Roster.Worker))
                    {

                        GarbeZa.MyClasses.WorkerScheduleNode Schd = new GarbeZa.MyClasses.WorkerScheduleNode();
                        Schd.iWorkerId = Roster.Worker;
                        Schd.dtStart = Roster.Start;
                        Schd.dtEnd = Roster.End;

                        Scheduler.Add(Schd);

                    }

                }

            }


            List<EldeTro.BCActivityLine> oAI = new List<EldeTro.BCActivityLine>();

            // Timings rebuilds the merged board and off-day list, so reading it may build the
            // board.
            foreach (Activity Timing in this.Timings)
            {

                GalvaRix.CActivityLine Line = new GalvaRix.CActivityLine(null) { dtEnd = Timing.End, dtStart = Timing.Start, iActivityId = Timing.ActivityId };

                Line.iActvInterval = Timing.Interval;
                Line.iAddRowId = this._AddsRowId;
                Line.iAddsLineId = this._AddsLineId;
                Line.iDuration = (int)(Timing.End - Timing.Start).TotalMinutes;
                Line.iQty = Timing.Qty;
                Line.iTreatId = Timing.Treat.TreatId;
                Line.iWorkerId = Timing.Therapist.WorkerId;
                Line.sGuestName = Timing.Guest;
                Line.sRemark = Timing.Remark;

                GalvaRix.CActivityLine Ln = Line;

                oAI.Add(Ln);

                // The line is already in oAI, so clearing the activity and worker on the same
                // object still reaches the list; only times and the other fields stay.
                if (!CurrentState) 
                { 
                
                    Ln.iActivityId = 0; 
                    Ln.iWorkerId = 0; 
                
                }

            }

            GarbeZa.MyClasses.CMatrix Matrix = new CMatrix(Params, ActivityTypes);

            return Matrix.AutoBlock(wAI, oAI, Qty, Workers, Scheduler);

        }

        #endregion

        #region ToActivities

        public virtual List<ActivityType> ToActivities(DateTime Start, DateTime End)
        {

            return null;

        }

        #endregion

        #region GroupQty

        /// <summary>
        /// Link 0 means a single unit and gives 1; otherwise it counts filled cells carrying the
        /// link, e.g. 3 for a three-unit group.
        /// </summary>
        public Int16 GroupQty(long Link)
        {

            if (Link == 0) { return 1; }

            Int16 Assigned = 0;

            for (int iRow = 0; iRow < Board.GetUpperBound(0) + 1; iRow++)
            {

                for (int iCol = 0; iCol < Board.GetUpperBound(1) + 1; iCol++)
                {

                    if (Board[iRow, iCol].Filled && Board[iRow, iCol].Activity.Link == Link)
                    {

                       Assigned++;

                    }

                }

            }

            return Assigned;

        }

        #endregion

        #region OrdeId

        public int OrdeId
        {

            get { return this._OrdeId; }

        }

        #endregion

        #region Ticks

        public long Ticks
        {

            // Local clock ticks, used as group links; two reads in the same tick are equal, which
            // the Board builder guards against with LastTicks.
            get { return DateTime.Now.Ticks; }

        }

        #endregion

        #region WorkerTreat

        /// <summary>
        /// Picks a default treatment for a worker: the first treatment on that worker's bookings of
        /// this order, else the first loaded treatment the worker qualifies for, else 0.
        /// </summary>
        public int WorkerTreat(Int16 Worker)
        {

            // From Editing
            List<Activity> Activities = ((from T in MyBoardTimings where T.Therapist != null && T.Therapist.WorkerId == Worker && T.Treat != null && T.Treat.TreatId > 0 select T).ToList());

            // From Attendance
            if (Activities.Count > 0) { return Activities[0].Treat.TreatId; }

            foreach (Treatment Treatment in Treatments.Values)
            {

                // The worker lookup is not guarded, so an id missing from Workers throws once this
                // loop runs.
                if (Workers[Worker].Qualify(Treatment.TreatId)) { return Treatment.TreatId; }

            }

            return 0;

        }

        #endregion

        #region ExtraDept

        public Int16 ExtraDept
        {
            get { return _ExtraDept; }
        }

        #endregion

        #region ExtraDuration

        public Int16 ExtraDuration
        {
            get { return _ExtraDuration; }
        }

        #endregion

        #region AddsLineId

        public int AddsLineId
        {
            get { return _AddsLineId; }
        }

        #endregion

        #region AddsRowId

        public int AddsRowId
        {
            get { return _AddsRowId; }
        }

        #endregion

        #region LimitStart

        public DateTime LimitStart
        {
            get { return _LimitStart; }
        }

        #endregion

        #region LimitEnd

        public DateTime LimitEnd
        {
            get { return _LimitEnd; }
        }

        #endregion

        #region Inbetween

        public bool Inbetween
        {
            // Compares the board date at midnight with both limits inclusively. Example:
            // LimitStart at 10:00 on the board day makes it false, since midnight is earlier.
            get { return (this.LimitStart <= this.TimeStart.Date) && (this.LimitEnd >= this.TimeStart.Date); }
        }

        #endregion

        #region Timings

        public List<Activity> Timings
        {
            // Each read builds a new merged list, so changes to it do not reach _Timings.
            get { return this.AddSpaTimings.Timings; }
            // Setting before the first Board or Activities read makes the activities query use the
            // order id and makes DailyTimings append to this list.
            set { this._Timings = value; }
        }

        #endregion

        #region StartDay

        public DateTime StartDay
        {
            get { return _StartDay; }
        }

        #endregion

        #region ItemId

        public short ItemId
        {

            get { return _ItemId; }

        }

        #endregion

        #region ParentItemId

        protected short ParentItemId
        {

            get
            {

                if (_ParentItemId == -1)
                {

                    // Cached after the first lookup unless the parent id itself is -1, which
                    // repeats the lookup on every read.
                    _ParentItemId = _Token.GetItem(this.ItemId).iParentItemId;

                }

                return _ParentItemId;

            }

        }
        #endregion

        #region UseWorkersScheduler

        protected bool UseWorkersScheduler
        {

            get
            {

                if (!_UseWorkersScheduler.HasValue)
                {

                    // True only when the parameter text equals "True" exactly, which is what
                    // true.ToString() returns; "true" or "1" read as false.
                    _UseWorkersScheduler = _Local.GetParam(this.ItemId, "bUseWorkersScheduler") == true.ToString();
                
                }

                return _UseWorkersScheduler.Value;

            }
        }

        #endregion

        #endregion
    }
}
