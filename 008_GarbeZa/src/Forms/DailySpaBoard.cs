/*
 * Builds one day's spa booking board for an order line and keeps it in memory while the caller
 * edits it. Board is a grid of SpaCell. Its rows are ActvInterval-minute slots from TimeStart to
 * TimeEnd, and its columns are the units of each activity type. The day's bookings from
 * DailyTimings are placed into it on first access. Settings, activity types, workers, treatments,
 * rosters and bookings are read from _Local on first use and cached in fields. Callers then add,
 * move or remove bookings, check therapists and conflicts, and read the XML views or timing lists;
 * bookings on other days live only in _Timings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GarbeZa.MyClasses;
using Lorraro.Pos.Model;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Most cached members use -1 or null to mean not loaded and are filled once. Only TimingsNo,
    /// MyBoardTimings and AtQuery have setters that clear or replace a cache, and none of them
    /// rebuilds Board.
    /// </summary>
    public class DailySpaBoard
    {
        /// <summary>
        /// Number of units the order line asks for. Quantities offers at most Qty minus TimingsNo
        /// more units, and the guest-room type added in ActivityTypes gets this many columns.
        /// </summary>
        private readonly short _Qty;
        protected readonly EZdb.CMdb _Local;
        private readonly EZMisc.CInfoToken _Token;
        private readonly DateTime _StartDay;
        /// <summary>
        /// Department of the extra. A value of 5, together with a ResMode other than 7, adds the
        /// guest-room type in ActivityTypes, and WorkerTreatments keeps treatments of this
        /// department or of _ExtraSubDept.
        /// </summary>
        private readonly short _ExtraDept;
        private readonly short _ExtraSubDept;
        private readonly string _ExtraDesc;
        private readonly short _ExtraId;
        protected readonly int _AddsLineId;
        protected readonly int _AddsRowId;
        protected readonly short _ItemId;
        /// <summary>
        /// Default booking length in minutes. When it is 0, ActvInterval keeps its setting,
        /// AddMulti with Duration 0 finds no matching length, and AutoSchedule uses one slot.
        /// </summary>
        private readonly short _ExtraDuration;
        private readonly DateTime _LimitStart;
        private readonly DateTime _LimitEnd;
        /// <summary>
        /// Bookings of the order line, including those on other days. ActQuery creates it empty
        /// when nobody has set it, and DailyTimings appends every loaded activity to it.
        /// AddSingle(Activity) and Remove(Date, Row, Col) add and drop other-day timings here
        /// instead of on the board.
        /// </summary>
        protected List<Activity> _Timings;
        /// <summary>
        /// Key that marks a booking as belonging to this line; compared with Activity.AddsLineId
        /// throughout.
        /// </summary>
        protected readonly int _AddsId;
        /// <summary>
        /// -1 means not counted yet; the TimingsNo setter puts it back to -1 whatever value is
        /// assigned.
        /// </summary>
        private int _TimingsNo = -1;
        protected readonly int _OrdeId;
        protected readonly short _ResMode;
        /// <summary>
        /// Optional activity appended to DailyTimings after filtering, so it is placed on the board
        /// like a stored booking although it was not loaded from the database.
        /// </summary>
        protected readonly Activity _Guess;
        private readonly Dictionary<DateTime, List<Activity>> _DateTimings;
        /// <summary>
        /// Null until TimeStart or TimeEnd first computes them. Being public, they can be preset by
        /// a caller, and a preset value is returned unchanged.
        /// </summary>
        public DateTime? _TimeStart;
        public DateTime? _TimeEnd;
        /// <summary>
        /// -1 means not read yet; StartHour, EndHour and ActvInterval fill these on first access.
        /// </summary>
        private int _StartHour = -1;
        private int _EndHour = -1;
        private int _ActvInterval = -1;
        /// <summary>
        /// DailyTimings grouped by slot row and then by key; filled by TimeRows and read by
        /// HorizonView.
        /// </summary>
        protected TimeRows _TimeRows;
        /// <summary>
        /// The grid, indexed [row, column]. It is null until Board builds it, and every edit method
        /// changes these cells in place.
        /// </summary>
        protected SpaCell[,] _Board;
        private List<Activity> _DailyTimings;
        private Dictionary<int, Treatment> _Treatments;
        private List<Treatment> _ExtraTreatments;
        private List<int> _ExtraTreats;
        private Dictionary<int, string> _Clients;
        protected string _AtQuery;
        protected Dictionary<short, ActivityType> _ActivityTypes;
        private Dictionary<DateTime, List<Roster>> _Roster;
        protected Dictionary<short, Worker> _Attendants;
        private List<Worker> _Instructors;
        private Dictionary<short, Worker> _Workers;
        private short _ParentItemId = -1;
        private bool? _UseWorkersScheduler;
        /// <summary>
        /// Bookings loaded through ActQuery. _Activities refers to the same list unless a subclass
        /// supplies another.
        /// </summary>
        private List<Activity> _AllActivities;
        protected List<Activity> _Activities;
        public List<Duration> _Sessions;
        /// <summary>
        /// Grouped board timings of this order, cleared through the MyBoardTimings setter.
        /// </summary>
        private List<Activity> _MyBoardTimings;
        /// <summary>
        /// Last value handed out by Ticks. Ticks increments before returning, so the first link id
        /// is 1 and 0 stays free to mean an ungrouped booking.
        /// </summary>
        private long _Ticks = 0;
        /// <summary>
        /// Per-day cache of bookings read by DailyActivities for days other than the board day,
        /// keyed by the Day value passed to TimingsTodate.
        /// </summary>
        private Dictionary<DateTime, List<Activity>> _TimingsTodate;

        /// <summary>
        /// Only stores its arguments and derives _AddsId. Nothing is read from the database here;
        /// all queries run on first use of the members that need them.
        /// </summary>
        public DailySpaBoard(EZdb.CMdb Local, EZMisc.CInfoToken Token, short ItemId, int OrdeId, DateTime StartDay, short Qty, int AddsLineId, int AddsRowId, short ExtraId, short ExtraDept, short ExtraSubDept, string ExtraDesc, short ExtraDuration, DateTime LimitStart, DateTime LimitEnd, short ResMode, Activity Guess)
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
            _ExtraSubDept = ExtraSubDept;
            _ExtraDesc = ExtraDesc;
            _ExtraDuration = ExtraDuration;
            _LimitStart = LimitStart;
            _LimitEnd = LimitEnd;
            // AddsLineId when positive, else AddsRowId. AddsLineId 0 with AddsRowId 12 gives 12;
            // AddsLineId 7 gives 7 whatever AddsRowId is.
            _AddsId = AddsLineId > 0 ? AddsLineId : AddsRowId;
            _ResMode = ResMode;
            _Guess = Guess;
            _DateTimings = new Dictionary<DateTime, List<Activity>>();
        }

        public short Qty
        {
            get
            {
                return _Qty;
            }
        }
        /// <summary>
        /// Counts the units already booked for this line: filled board cells whose activity carries
        /// _AddsId, plus this line's timings on other days in _Timings. Two filled cells today and
        /// one timing on another day give 3. Reading it builds Board if needed, and Quantities
        /// subtracts it from Qty.
        /// </summary>
        public int TimingsNo
        {
            get
            {
                if (_TimingsNo == -1)
                {
                    _TimingsNo = 0;
                    for (int r = 0; r < Board.GetUpperBound(0) + 1; r++)
                        for (int c = 0; c < Board.GetUpperBound(1) + 1; c++)
                            if (Board[r, c].Filled && Board[r, c].Activity.AddsLineId == _AddsId)
                                _TimingsNo++;
                    // Board cells stand for TimeStart's date, so only timings on other dates are
                    // added from _Timings.
                    foreach (var At in _Timings)
                        if (At.Start.Date != TimeStart.Date && At.AddsLineId == _AddsId)
                            _TimingsNo++;
                }
                return _TimingsNo;
            }
            set
            {
                _TimingsNo = -1;
            }
        }
        /// <summary>
        /// Starts at StartHour on StartDay and moves back to the whole hour of the earliest loaded
        /// activity when that is earlier. With StartHour 8, an activity at 07:30 gives 07:00, while
        /// an earliest activity at 09:15 leaves 08:00. Reading it loads Activities.
        /// </summary>
        public DateTime TimeStart
        {
            get
            {
                if (!_TimeStart.HasValue)
                {
                    _TimeStart = new DateTime(StartDay.Year, StartDay.Month, StartDay.Day, StartHour, 0, 0);
                    _TimeStart.Value.AddHours(EndHour - StartHour);
                    // Min throws on an empty sequence, hence the fallback to the value just set.
                    var min = Activities.Count == 0 ? _TimeStart.Value : Activities.Min(m => m.Start);
                    if (_TimeStart > min)
                        _TimeStart = new DateTime(StartDay.Year, StartDay.Month, StartDay.Day, min.Hour, 0, 0);
                }
                return _TimeStart.Value;
            }
        }
        /// <summary>
        /// Keeps the working span of EndHour minus StartHour hours from TimeStart, then stretches
        /// to the latest activity end, keeping its minutes. With hours 8 to 20 and TimeStart moved
        /// back to 07:00 it is 19:00; a booking ending at 19:30 makes it 19:30.
        /// </summary>
        public DateTime TimeEnd
        {
            get
            {
                if (!_TimeEnd.HasValue)
                {
                    _TimeEnd = TimeStart.AddHours(EndHour - StartHour);
                    var max = Activities.Count == 0 ? _TimeEnd.Value : Activities.Max(m => m.End);
                    if (max > _TimeEnd.Value)
                        _TimeEnd = new DateTime(StartDay.Year, StartDay.Month, StartDay.Day, max.Hour, max.Minute, 0);
                }
                return _TimeEnd.Value;
            }
        }
        /// <summary>
        /// Reads iWorkingHoursStart for the item; a value that cannot be converted, or 0, gives 8.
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
                    if (_StartHour == 0)
                        _StartHour = 8;
                }
                return _StartHour;
            }
        }
        /// <summary>
        /// Same as StartHour, using iWorkingHoursEnd and a default of 20.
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
                    if (_EndHour == 0)
                        _EndHour = 20;
                }
                return _EndHour;
            }
        }
        /// <summary>
        /// Slot length in minutes. It starts from iActvInterval (60 when unreadable or 0), is
        /// lowered to ExtraDuration when that is positive and shorter, then to the shortest
        /// positive daily timing, and is finally raised to at least 10. A setting of 60,
        /// ExtraDuration 45 and a 30-minute booking give 30; a 5-minute booking gives 5 and then
        /// 10. DailyTimings needs only TimeStart and TimeEnd, which do not read this value, so
        /// there is no recursion.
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
                    if (_ActvInterval == 0)
                        _ActvInterval = 60;
                    if (ExtraDuration > 0 && ExtraDuration < _ActvInterval)
                        _ActvInterval = ExtraDuration;
                    foreach (var DT in DailyTimings)
                    {
                        // Convert.ToInt32 rounds the minutes to the nearest whole number;
                        // zero-length or reversed timings fail the check below and are ignored.
                        var min = Convert.ToInt32((DT.End - DT.Start).TotalMinutes);
                        if (min> 0&& min < _ActvInterval)
                            _ActvInterval = min;
                    }
                    if (_ActvInterval < 10)
                        _ActvInterval = 10;
                }
                return _ActvInterval;
            }
        }
        /// <summary>
        /// Packages the date parts, the token's language and the grid. The grid is laid out by
        /// Vertical when Display is the vertical setting and by Horizontal for any other value.
        /// </summary>
        public SpaBoardXml BoardXml
        {
            get
            {
                return new SpaBoardXml
                {
                    Date = Date,
                    Day = Day,
                    Month = Month,
                    Year = Year,
                    Lang = (short)_Token.eLang,
                    XmlBoard = (Display == EldeTro.eActvBoardDisplay_t.Vertical ? Vertical : Horizontal)
                };
            }
        }
        /// <summary>
        /// Read anew on every access, from a parameter not tied to ItemId.
        /// </summary>
        private EldeTro.eActvBoardDisplay_t Display
        {
            get
            {
                return (EldeTro.eActvBoardDisplay_t)Convert.ToByte(_Local.GetParam("Last_ActvBoardDisplay_Spa"));
            }
        }
        public SpaTimings MyTimingsFromBoard
        {
            get
            {
                return new SpaTimings
                {
                    Timings = MyBoardTimings
                };
            }
        }
        /// <summary>
        /// Merges today's grouped board timings with copies of this line's timings on other days,
        /// sorted by start. The copies get names looked up again, Row and Col -1 with the stored
        /// position kept in AltRow and AltCol, and Today false. Board timings include every cell
        /// marked Mine, which can belong to other lines of the same order.
        /// </summary>
        public SpaTimings AddSpaTimings
        {
            get
            {
                var myBoardTimings = MyTimingsFromBoard.Timings.Select(T => T).ToList();
                var myDayTimings = new List<Activity>();
                foreach (var At in _Timings)
                    if (At.Start.Date != StartDay.Date && At.AddsLineId == _AddsId)
                        myDayTimings.Add(new Activity
                        {
                            ActivityId = At.ActivityId,
                            Start = At.Start,
                            End = At.End,
                            Remark = At.Remark,
                            Qty = At.Qty,
                            Therapist = new Worker
                            {
                                WorkerId = At.Therapist == null ? (short)0 : At.Therapist.WorkerId,
                                Name = At.Therapist == null ? null : WorkerName(At.Therapist.WorkerId)
                            },
                            Treat = new Treatment
                            {
                                TreatId = At.Treat == null ? 0 : At.Treat.TreatId,
                                Desc = At.Treat == null ? null : TreatmentName(At.Treat.TreatId)
                            },
                            AddsLineId = At.AddsLineId,
                            Guest = At.Guest,
                            Desc = ActivityName(At.ActivityId),
                            Row = -1,
                            AltRow = At.Row,
                            Col = -1,
                            AltCol = At.Col,
                            Mine = true,
                            Link = At.Link,
                            Today = false
                        });
                return new SpaTimings
                {
                    Timings = myBoardTimings.Concat(myDayTimings).OrderBy(T => T.Start).ToList()
                };
            }
        }
        /// <summary>
        /// AddSpaTimings narrowed to _AddsId, dropping board timings of other lines of the same
        /// order.
        /// </summary>
        public SpaTimings ListAddSpaTimings
        {
            get
            {
                var T = AddSpaTimings;
                T.Timings = T.Timings.Where(A => A.AddsLineId == _AddsId).ToList();
                return T;
            }
        }
        /// <summary>
        /// One XML row per time slot and one XML column per board column. A filled cell spans (End
        /// - Time) / ActvInterval rows, truncated: with 30-minute slots a 09:00-10:30 booking spans
        /// 3 rows and a 45-minute one spans 1. Any exception while building returns an empty
        /// XmlBoard without rows.
        /// </summary>
        private XmlBoard Vertical
        {
            get
            {
                var B = new XmlBoard();
                try
                {
                    B.Rows = new List<XmlRow>();
                    var nR = (short)(Board.GetUpperBound(0) + 1);
                    var nC = (short)(Board.GetUpperBound(1) + 1);
                    for (short R = 0; R < nR; R++)
                    {
                        var r = new XmlRow();
                        r.Cols = new List<XmlCol>();
                        for (short C = 0; C < nC; C++)
                        {
                            var c = Board[R, C];
                            var x = new XmlCol(c)
                            {
                                StyleType = (byte)eStyleTypes.TimingsBoard,
                                RowSpan = 1,
                                ColSpan = 1
                            }; 
                            short i = 1;
                            if (c.Filled)
                                i = (short)((c.End - c.Time).TotalMinutes / ActvInterval);
                            if (i > 1)
                            {
                                // ColSpan -1 marks a vertical span; the cells it covers below get
                                // RowSpan and ColSpan 0 in the next pass.
                                x.ColSpan = -1;
                                x.RowSpan = i;
                            }
                            // True for slots a whole number of hours after TimeStart; with
                            // TimeStart 08:00 that is 09:00 but not 09:15.
                            x.OnTheHour = (c.Time - TimeStart).TotalMinutes % 60 == 0;
                            x.Lang = (short)_Token.eLang;
                            r.Cols.Add(x);
                        }
                        B.Rows.Add(r);
                    }
                    // Runs after all rows exist, because a span reaches into rows built later. A
                    // span longer than the remaining rows indexes past the end and lands in the
                    // catch.
                    for (short R = 0; R < B.Rows.Count; R++)
                        for (short C = 0; C < B.Rows[R].Cols.Count; C++)
                            if (B.Rows[R].Cols[C].RowSpan > 1)
                                for (short K = 1; K < B.Rows[R].Cols[C].RowSpan; K++)
                                {
                                    B.Rows[R + K].Cols[C].ColSpan = 0;
                                    B.Rows[R + K].Cols[C].RowSpan = 0;
                                }
                    // The header row goes in at index 0, so board row R is now XML row R + 1. It
                    // starts with two empty cells above the hour and minute columns prepended to
                    // each row below.
                    var cR = new XmlRow();
                    B.Rows.Insert(0, cR);
                    cR.Cols = new List<XmlCol>();
                    cR.Cols.Insert(0, new XmlCol { StyleType = (byte)eStyleTypes.Empty });
                    cR.Cols.Insert(0, new XmlCol { StyleType = (byte)eStyleTypes.Empty });
                    for (short C = 0; C < nC; C++)
                    {
                        var c = Board[0, C];
                        // ColSpan comes from board row 0, where the first unit of each type
                        // carries the type's Qty and its other units carry 0, so one header covers
                        // all units of a type.
                        cR.Cols.Add(new XmlCol { StyleType = (byte)eStyleTypes.TimingsBoardHeader, Header = c.Desc, ColSpan = c.ColSpan });
                    }
                    for (short R = 0; R < nR; R++)
                    {
                        var r = Board[R, 0];
                        B.Rows[R + 1].Cols.Insert(0, new XmlCol { StyleType = (byte)eStyleTypes.TimeBoardMin, Header = r.Time.ToString("mm"), ColSpan = 1 });
                        // Inserted at index 0 after the minute cell, so it ends up first. The hour
                        // cell spans 60 / ActvInterval rows on whole hours and 0 elsewhere: with
                        // 15-minute slots 09:00 spans 4, and 09:15, 09:30 and 09:45 get 0.
                        B.Rows[R + 1].Cols.Insert(0, new XmlCol { StyleType = (byte)eStyleTypes.TimeBoardHour, Header = r.Time.ToString("HH"), ColSpan = (short)((r.Time - TimeStart).TotalMinutes % 60 > 0 ? 0 : 60 / ActvInterval) });
                    }
                }
                catch
                {
                    B = new XmlBoard();
                }
                return B;
            }
        }
        /// <summary>
        /// Same content as Vertical transposed: one XML row per board column and one XML column per
        /// time slot, with spans running along the row and Horizental set on each cell.
        /// </summary>
        private XmlBoard Horizontal
        {
            get
            {
                var B = new XmlBoard();
                try
                {
                    B.Rows = new List<XmlRow>();
                    var nR = (short)(Board.GetUpperBound(1) + 1);
                    var nC = (short)(Board.GetUpperBound(0) + 1);
                    for (short R = 0; R < nR; R++)
                    {
                        var r = new XmlRow();
                        r.Cols = new List<XmlCol>();
                        for (short C = 0; C < nC; C++)
                        {
                            var c = Board[C, R];
                            var x = new XmlCol(c)
                            {
                                StyleType = (byte)eStyleTypes.TimingsBoard,
                                RowSpan = 1,
                                ColSpan = 1
                            };
                            short i = 1;
                            if (c.Filled)
                                i = (short)((c.End - c.Time).TotalMinutes / ActvInterval);
                            if (i > 1)
                            {
                                x.ColSpan = i;
                                x.RowSpan = -1;
                            }
                            x.OnTheHour = (c.Time - TimeStart).TotalMinutes % 60 == 0;
                            x.Lang = (short)_Token.eLang;
                            x.Horizental = true;
                            r.Cols.Add(x);
                        }
                        B.Rows.Add(r);
                    }
                    for (short R = 0; R < B.Rows.Count; R++)
                        for (short C = 0; C < B.Rows[R].Cols.Count; C++)
                            if (B.Rows[R].Cols[C].ColSpan > 1)
                                for (short K = 1; K < B.Rows[R].Cols[C].ColSpan; K++)
                                {
                                    B.Rows[R].Cols[C + K].RowSpan = 0;
                                    B.Rows[R].Cols[C + K].ColSpan = 0;
                                }
                    // Two header rows go in at index 0, minutes first and then hours above them,
                    // so board column R becomes XML row R + H. Each starts with an empty cell
                    // above the activity headers prepended below.
                    var cR = new XmlRow();
                    B.Rows.Insert(0, cR);
                    cR.Cols = new List<XmlCol>();
                    cR.Cols.Insert(0, new XmlCol { StyleType = (byte)eStyleTypes.Empty });
                    var hR = new XmlRow();
                    B.Rows.Insert(0, hR);
                    hR.Cols = new List<XmlCol>();
                    hR.Cols.Insert(0, new XmlCol { StyleType = (byte)eStyleTypes.Empty });
                    byte H = 2;
                    for (short C = 0; C < nC; C++)
                    {
                        var c = Board[C, 0];
                        cR.Cols.Add(new XmlCol { StyleType = (byte)eStyleTypes.TimeBoardMin, Header = c.Time.ToString("mm"), ColSpan = 1 });
                        // The hour header uses the same whole-hour span rule as Vertical; with
                        // 30-minute slots, whole hours span 2.
                        hR.Cols.Add(new XmlCol { StyleType = (byte)eStyleTypes.TimeBoardMin, Header = c.Time.ToString("HH"), ColSpan = (short)((c.Time - TimeStart).TotalMinutes % 60 > 0 ? 0 : 60 / ActvInterval) });
                    }
                    for (short R = 0; R < nR; R++)
                    {
                        var r = Board[0, R];
                        // Row header with the activity type name and the Qty-or-0 span from board
                        // row 0, so the units of one type are grouped.
                        B.Rows[R + H].Cols.Insert(0, new XmlCol { StyleType = (byte)eStyleTypes.TimingsBoardHeader, Header = r.Desc, ColSpan = r.ColSpan });
                    }
                }
                catch
                {
                    B = new XmlBoard();
                }
                return B;
            }
        }
        /// <summary>
        /// Builds a horizontal layout from TimeRows instead of from Board cells, with one XML row
        /// per unit of each activity type and one column per slot. In the row for unit H, a slot is
        /// filled when TimeRows[R][nt] exists and holds more than H activities, taking the H-th
        /// one. Spans then run along the row as in Horizontal.
        /// </summary>
        private XmlBoard HorizonView
        {
            get
            {
                var B = new XmlBoard();
                B.Rows = new List<XmlRow>();
                var nT = (short)ActivityTypes.Values.Count;
                for (short nt = 0; nt < nT; nt++)
                {
                    var T = ActivityTypes.Values.ElementAt(nt).ActivityId;
                    var D = ActivityTypes.Values.ElementAt(nt).Desc;
                    var Q = ActivityTypes.Values.ElementAt(nt).Qty;
                    var E = ActivityTypes.Values.ElementAt(nt).Type;
                    var G = ActivityTypes.Values.ElementAt(nt).DeptId;
                    for (short H = 0; H < Q; H++)
                    {
                        var r = new XmlRow();
                        r.Cols = new List<XmlCol>();
                        var C = TimeStart;
                        for (short R = 0; R < Rows; R++)
                        {
                            // The type's index nt is passed as the cell column. In slot 0 the
                            // first unit row carries the type's Qty as span and later unit rows
                            // carry 0; later slots get -1.
                            var c = NewCell(R, nt, C, T, D, R > 0 ? (short)-1 : H == 0 ? Q : (short)0, (short)E, TimeEnd, G);
                            c.Filled = false;
                            c.Clickable = false;
                            QuantityRows P = null;
                            // A missing slot or key throws from the indexer and leaves P null,
                            // which leaves the cell unfilled.
                            try { P = TimeRows[R][nt]; } catch { }
                            if (P != null && H <= P.Count - 1)
                            {
                                c.Filled = true;
                                c.Activity = P[H];
                                c.Clickable = c.Activity.AddsLineId == _AddsId;
                                c.End = c.Activity.End;
                            }
                            var x = new XmlCol(c)
                            {
                                StyleType = (byte)eStyleTypes.TimingsBoard,
                                RowSpan = 1,
                                ColSpan = 1
                            };
                            short i = 1;
                            if (c.Filled)
                                i = (short)((c.End - c.Time).TotalMinutes / ActvInterval);
                            if (i > 1)
                            {
                                x.ColSpan = i;
                                x.RowSpan = -1;
                            }
                            r.Cols.Add(x);
                            C = C.AddMinutes(ActvInterval);
                        }
                        B.Rows.Add(r);
                    }
                }
                for (short R = 0; R < B.Rows.Count; R++)
                    for (short C = 0; C < B.Rows[R].Cols.Count; C++)
                        if (B.Rows[R].Cols[C].ColSpan > 1)
                            for (short K = 1; K < B.Rows[R].Cols[C].ColSpan; K++)
                            {
                                B.Rows[R].Cols[C + K].RowSpan = 0;
                                B.Rows[R].Cols[C + K].ColSpan = 0;
                            }
                var cR = new XmlRow();
                B.Rows.Insert(0, cR);
                cR.Cols = new List<XmlCol>();
                cR.Cols.Insert(0, new XmlCol { StyleType = (byte)eStyleTypes.Empty });
                var hR = new XmlRow();
                B.Rows.Insert(0, hR);
                hR.Cols = new List<XmlCol>();
                hR.Cols.Insert(0, new XmlCol { StyleType = (byte)eStyleTypes.Empty });
                byte H1 = 2;
                for (short R = 0; R < Rows; R++)
                {
                    var c = Board[R, 0];
                    cR.Cols.Add(new XmlCol { StyleType = (byte)eStyleTypes.TimeBoardMin, Header = c.Time.ToString("mm"), ColSpan = 1 });
                    hR.Cols.Add(new XmlCol { StyleType = (byte)eStyleTypes.TimeBoardMin, Header = c.Time.ToString("HH"), ColSpan = (short)((c.Time - TimeStart).TotalMinutes % 60 > 0 ? 0 : 60 / ActvInterval) });
                }
                for (short C = 0; C < nT; C++)
                {
                    var c = Board[0, C];
                    B.Rows[C+H1].Cols.Insert(0, new XmlCol { StyleType = (byte)eStyleTypes.TimingsBoardHeader, Header = c.Desc, ColSpan = c.ColSpan });
                }
                return B;
            }
        }
        /// <summary>
        /// Groups DailyTimings with a positive ActivityId by slot row, (Start - TimeStart) /
        /// ActvInterval truncated, and then by ActivityId. With TimeStart 08:00 and 30-minute
        /// slots, a 10:40 start goes to row 5. Ids of 0 or below, such as the guest-room type -1,
        /// are left out.
        /// </summary>
        protected TimeRows TimeRows
        {
            get
            {
                if (_TimeRows == null)
                {
                    _TimeRows = new TimeRows();
                    foreach (var A in DailyTimings)
                    {
                        var T = A.ActivityId;
                        if (T > 0)
                        {
                            var R = (short)((A.Start - TimeStart).TotalMinutes / ActvInterval);
                            ActivityCols ACR = null;
                            // The catch handles a slot not seen yet: it creates and stores an
                            // empty group, so later timings in the same slot find it.
                            try { ACR = _TimeRows[R]; }
                            catch
                            {
                                ACR = new ActivityCols();
                                _TimeRows[R] = ACR;
                            }
                            QuantityRows QAcR = null;
                            try { QAcR = ACR[T]; }
                            catch
                            {
                                QAcR = new QuantityRows();
                                ACR[T] = QAcR;
                            }
                            QAcR.Add(A);
                        }
                    }
                }
                return _TimeRows;
            }
        }
        /// <summary>
        /// Builds the grid on first access. Row R starts at TimeStart + R * ActvInterval. Columns
        /// run through ActivityTypes in enumeration order, one per unit of Qty, so a type with Qty
        /// 3 takes three adjacent columns with its id. Every cell's Window starts at TimeEnd. Each
        /// daily timing is then placed unit by unit into the first column of its type whose span is
        /// free.
        /// </summary>
        protected virtual SpaCell[,] Board
        {
            get
            {
                if (_Board == null)
                {
                    _Board = new SpaCell[Rows, Cols];
                    short R = 0;
                    // Rows is truncated, so a span of 11.5 slots gives 11 rows and the last
                    // partial slot has no row.
                    for (var D = TimeStart; D < TimeEnd && R < Rows; D = D.AddMinutes(ActvInterval), R++)
                    {
                        short C = 0;
                        foreach (var A in ActivityTypes.Values)
                        {                            
                            var Q = A.Qty;
                            var T = A.ActivityId;
                            for (short q = 0; q < Q; q++)
                            {
                                // ColSpan argument: in row 0 the first unit of a type gets Q and
                                // the others 0, so headers can group the type; later rows get -1.
                                _Board[R, C] = NewCell(R, C, D, T, A.Desc, R > 0 ? (short)-1 : q == 0 ? Q : (short)0, (short)A.Type, TimeEnd, A.DeptId);
                                C++;
                            }
                        }
                    }
                    foreach (var Timing in DailyTimings)
                    {                        
                        // A booking of several units shares one fresh Ticks value as its link,
                        // which UpdGroup, GroupQty and Remove(Link) use to treat the units
                        // together. Single-unit bookings keep 0 unless placed in a guest-room
                        // (atBoardAir) cell, which takes a new link per cell.
                        var link = 0L;
                        if (Timing.Qty > 1)                        
                            link = Ticks;
                        // For each unit the type's columns are scanned left to right. The break
                        // after a placement ends that scan, and the next unit starts again at
                        // column 0, where the column just filled now fails CellEmpty.
                        for (short q = 0; q < Timing.Qty; q++)
                            for (short C = 0; C < (_Board.GetUpperBound(1) + 1); C++)
                                if (_Board[0, C].BoardId == Timing.ActivityId)
                                {
                                    var activityStart = Timing.Start;
                                    var activityEnd = Timing.End;
                                    if (CellEmpty(C, activityStart, activityEnd))
                                    {
                                        // Row of the start slot, truncated: a 10:40 start with
                                        // TimeStart 08:00 and 30-minute slots lands in row 5
                                        // (10:30).
                                        R = (short)((Timing.Start - TimeStart).TotalMinutes / ActvInterval);
                                        var cell = _Board[R, C];
                                        if (!cell.Filled)
                                        {
                                            cell.End = Timing.End;
                                            cell.Filled = true;
                                            cell.Clickable = Timing.AddsLineId == _AddsId;
                                            if (cell.Type == (byte)eActivityTypes.atBoardAir)
                                                link = Ticks;

                                            // NewActivity leaves Start and End unset;
                                            // GetMyBoardTimings copies them from the cell's Time
                                            // and End.
                                            cell.Activity = NewActivity(cell.BoardId, Timing.Guest, Timing.Treat.TreatId, Timing.Therapist.WorkerId, Timing.AddsLineId, Timing.Remark, cell.Desc, link, Timing.Mine);
                                            // Cells above in this column now take this start as
                                            // their Window.
                                            SetWindow(R, C, cell.Time);
                                            break;
                                        }
                                    }
                                }
                    }
                }
                return _Board;
            }
        }
        /// <summary>
        /// Built once. Every loaded activity is appended to _Timings; then the timings starting on
        /// or after midnight of TimeStart's date and ending by TimeEnd are kept, and _Guess is
        /// added last. Timings already in _Timings before this call, such as those given through
        /// the Timings setter, pass the same filter.
        /// </summary>
        protected List<Activity> DailyTimings
        {
            get
            {
                if (_DailyTimings == null)
                {
                    foreach (var A in Activities)
                        _Timings.Add(A);
                    _DailyTimings = _Timings.Where(T => T.Start >= TimeStart.Date && T.End <= TimeEnd).ToList();
                    if (_Guess != null)
                        _DailyTimings.Add(_Guess);
                }
                return _DailyTimings;
            }
        }
        /// <summary>
        /// Creates a cell marked as working; the other overload lets the caller choose the working
        /// flag.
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
        /// Checks one column for a filled cell overlapping [Start, End): the start falls inside it,
        /// the end falls strictly inside it, or the range covers it. Scanning stops at the first
        /// cell starting after End. Touching ends pass: against a 10:00-11:00 booking, 09:00-10:00
        /// and 11:00-12:00 are empty, while 10:30-11:30 is not. Only the cell where a booking
        /// starts is filled, so a booking's span is read from that cell's Time and End.
        /// </summary>
        protected bool CellEmpty(short Col, DateTime Start, DateTime End)
        {
            var empty = true;
            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
            {
                var cell = Board[R, Col];
                if (cell.Time > End)
                    break;
                if (cell.Filled)
                {
                    if (Start >= cell.Time && Start < cell.End)
                    {
                        empty = false;
                        break;
                    }
                    else if (End > cell.Time && End < cell.End)
                    {
                        empty = false;
                        break;
                    }
                    else if (Start <= cell.Time && End >= cell.End)
                    {
                        empty = false;
                        break;
                    }
                }
            }
            return empty;
        }
        /// <summary>
        /// Wraps the ids in new Treatment and Worker objects named through TreatmentName and
        /// WorkerName, so unknown ids get the default label or an empty name. Start, End, Row and
        /// Col are left for the caller.
        /// </summary>
        public Activity NewActivity(short ActivityId, string Guest, int Treat, short Worker, int AddsLineId, string Remark, string Desc, long Link, bool Mine)
        {
            return new Activity
            {
                Guest = Guest,
                Treat = new Treatment
                {
                    TreatId = Treat,
                    Desc = TreatmentName(Treat)
                },
                Therapist = new Worker
                {
                    WorkerId = Worker,
                    Name = WorkerName(Worker)
                },
                AddsLineId = AddsLineId,
                Remark = Remark,
                Desc = Desc,
                ActivityId = ActivityId,
                Link = Link,
                Mine = Mine
            };
        }

        /// <summary>
        /// Whole slots between TimeStart and TimeEnd, truncated: 08:00 to 20:00 gives 720 / 45 = 16
        /// with 45-minute slots, and 14.4 becomes 14 with 50-minute slots.
        /// </summary>
        protected short Rows
        {
            get
            {
                return (short)((TimeEnd - TimeStart).TotalMinutes / ActvInterval);
            }
        }
        /// <summary>
        /// One column per unit of every activity type; a type with Qty 0 gets no column.
        /// </summary>
        protected virtual short Cols
        {
            get
            {
                short cols = 0;
                foreach (var A in ActivityTypes.Values)
                    cols += A.Qty;
                return cols;
            }
        }
        /// <summary>
        /// Sets Window on rows 0 to Row - 1 of the column, replacing earlier values. Window serves
        /// as the latest end for a booking starting in that cell: Quantities requires Window &gt;=
        /// End, and Durations offers ends up to it. A booking placed in row 4 at 10:00 gives rows 0
        /// to 3 the Window 10:00.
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

        /// <summary>
        /// Parent of the item, taken from the token's item record and fetched once; RosterTodate
        /// queries the roster of this parent.
        /// </summary>
        protected short ParentItemId
        {
            get
            {
                if (_ParentItemId == -1)
                    _ParentItemId = _Token.GetItem(ItemId).iParentItemId;
                return _ParentItemId;
            }
        }

        /// <summary>
        /// Active treatments of the item keyed by TreatId; a repeated id keeps the last row.
        /// </summary>
        protected Dictionary<int, Treatment> Treatments
        {
            get
            {
                if (_Treatments == null)
                {
                    _Treatments = new Dictionary<int, Treatment>();
                    var q = string.Format("select iItemId, iTreatId, sDesc, iDeptId from ActvTreatTypes where iItemId = {0} and bActive = 1", ItemId);
                    foreach (DataRow r in _Local.ds(q).Tables[0].Rows)
                    {
                        var T = new Treatment
                        {
                            TreatId = Convert.ToInt32(r["iTreatId"]),
                            Desc = r["sDesc"].ToString(),
                            DeptId = Convert.ToInt16(r["iDeptId"])
                        };
                        _Treatments[T.TreatId] = T;
                    }
                }
                return _Treatments;
            }
        }
        /// <summary>
        /// An unknown id, including 0 for no treatment, makes the dictionary lookup throw and falls
        /// through to a fixed Hebrew default label.
        /// </summary>
        public virtual string TreatmentName(int Treatment)
        {
            try
            {
                return Treatments[Treatment].Desc;
            }
            catch
            {
            }
            return "פעילות";
        }
        /// <summary>
        /// Treatment ids joined to ExtraId with join type eJMultRightTreats. Only TreatId is
        /// filled, so the full record comes from Treatments.
        /// </summary>
        public List<Treatment> ExtraTreatments
        {
            get
            {
                if (_ExtraTreatments == null)
                {
                    _ExtraTreatments = new List<Treatment>();
                    var q = string.Format("SELECT iRightId from tblJoins where iItemId = {0} and iJoinType = {1} and iLeftId = {2} and bActive = 1",
                        ItemId, (byte)EldeTro.eJoinType_t.eJMultRightTreats, ExtraId);
                    foreach (DataRow r in _Local.ds(q).Tables[0].Rows)
                        _ExtraTreatments.Add(new Treatment
                        {
                            TreatId = Convert.ToInt32(r["iRightId"])
                        });
                }
                return _ExtraTreatments;
            }
        }
        /// <summary>
        /// When the extra has joined treatments, returns those found in Treatments in join order,
        /// skipping ids without a record, and ignores Dept. Otherwise returns the item's treatments
        /// in Dept sorted by Desc, or an empty list when none match.
        /// </summary>
        public List<Treatment> DeptTreatments(short Dept)
        {
            var T = (List<Treatment>)null;
            if (ExtraTreatments.Count > 0)
            {
                T = new List<Treatment>();
                foreach (var ET in ExtraTreatments)
                    try
                    {
                        T.Add(Treatments[ET.TreatId]);
                    }
                    catch { }
                return T;
            }
            T = Treatments.Values.Where(t => t.DeptId == Dept).OrderBy(t => t.Desc).ToList();
            return T;
        }

        /// <summary>
        /// Treatments of the extra's department or sub-department, sorted by Desc, that the worker
        /// qualifies for and, when ExtraTreats is non-empty, that appear in it. An id missing from
        /// Workers makes the indexer throw KeyNotFoundException.
        /// </summary>
        public List<Treatment> WorkerTreatments(short WorkerId)
        {
            var W = Workers[WorkerId];
            var treatments = new List<Treatment>();
            foreach (var T in Treatments.Values.Where(T => T.DeptId == _ExtraDept || T.DeptId == _ExtraSubDept).OrderBy(T => T.Desc).ToList())
            {
                if (W.Qualify(T.TreatId))
                {
                    if (ExtraTreats == null || ExtraTreats.Count == 0 || ExtraTreats.Contains(T.TreatId))
                    {
                        treatments.Add(T);
                    }
                }

            }
            return treatments;
        }
        /// <summary>
        /// Same join as ExtraTreatments, read through dvTblJoin_ByLeftId as plain ids. An empty
        /// list means no restriction in WorkerTreatments and WorkerTreat.
        /// </summary>
        protected List<int> ExtraTreats
        {
            get
            {
                if (_ExtraTreats == null)
                {
                    var v = _Local.dvTblJoin_ByLeftId(ItemId, EldeTro.eJoinType_t.eJMultRightTreats, _ExtraId, Convert.ToDateTime("2000-01-01"));
                    _ExtraTreats = v.Table.AsEnumerable().Select(T => T.Field<int>("iRightId")).ToList();
                }
                return _ExtraTreats;
            }
        }
        /// <summary>
        /// Client names of the item keyed by client id, loaded once.
        /// </summary>
        private Dictionary<int, string> Clients
        {
            get
            {
                if (_Clients == null)
                {
                    _Clients = new Dictionary<int, string>();
                    var q = string.Format("select iClientId, sFullName from Clients where iItemId = {0}", ItemId);
                    foreach (DataRow Row in _Local.ds(q).Tables[0].Rows)
                    {
                        _Clients[Convert.ToInt32(Row["iClientId"])] = Row["sFullName"].ToString();
                    }
                }
                return _Clients;
            }
        }

        /// <summary>
        /// Empty string for an id not found in Clients.
        /// </summary>
        private string ClientName(int Client)
        {
            try
            {
                return Clients[Client];
            }
            catch
            {
            }
            return string.Empty;
        }
        /// <summary>
        /// Empty string for an unknown id, including 0 when no therapist is set.
        /// </summary>
        public string WorkerName(short Worker)
        {
            try
            {
                return Workers[Worker].Name;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// SQL for the item's active activity types: those with no join row, or joined to this
        /// extra with bStatus 1, ordered by iSort and then sDesc. ActivityTypes inserts the rows in
        /// that order. The setter replaces the text before ActivityTypes is first read; setting
        /// null rebuilds this default on the next read.
        /// </summary>
        protected string AtQuery
        {
            get
            {
                if (_AtQuery == null)
                {
                    _AtQuery = @"select
                            AT.iItemId, AT.iActivityId, AT.sDesc, AT.iQty, AT.iDeptId, AT.iType
                        from
                            ActivitiesTypes AT
                            left join ActivitiesJoinExtras as JE on AT.iItemId = JE.iActivityItemId and AT.iActivityId = JE.iActivityId and JE.iExtraItemId = AT.iItemId
                        where
                            AT.iItemId = @iItemId
                            and (JE.iExtraId = @iExtraId OR JE.iExtraId is null)
                            and AT.bActive = 1
                            and ((JE.bStatus = 1 and JE.iExtraId = @iExtraId) OR JE.iExtraId is null)
                        order by
                            AT.iSort, AT.sDesc"
                          .Replace("@iItemId", ItemId.ToString())
                          .Replace("@iExtraId", ExtraId.ToString());
                }
                return _AtQuery;
            }
            set
            {
                _AtQuery = value;
            }
        }
        /// <summary>
        /// Activity types keyed by id from AtQuery, loaded once; a repeated id keeps the last row.
        /// When ExtraDept is 5 and ResMode is not 7, a type with id -1 is added, with Qty equal to
        /// the order Qty and type atBoardAir, so the board gets one guest-room column per requested
        /// unit.
        /// </summary>
        public virtual Dictionary<short, ActivityType> ActivityTypes
        {
            get
            {
                if (_ActivityTypes == null)
                {
                    _ActivityTypes = new Dictionary<short, ActivityType>();
                    var D = _Local.ds(AtQuery);
                    foreach (DataRow r in D.Tables[0].Rows)
                    {
                        var deptId = Convert.ToInt16(r["iDeptId"]);
                        var activityId = Convert.ToInt16(r["iActivityId"]);
                        var A = new ActivityType
                        {
                            ActivityId = activityId,
                            DeptId = deptId,
                            Desc = r["sDesc"].ToString(),
                            ItemId = Convert.ToInt16(r["iItemId"]),
                            Qty = Convert.ToInt16(r["iQty"]),
                            Type = Convert.ToByte(r["iType"])
                        };
                        _ActivityTypes[A.ActivityId] = A;
                    }
                    if (ExtraDept == 5 && _ResMode != 7)
                        {
                        var A = new ActivityType
                        {
                            ActivityId = -1,
                            DeptId = 5,
                            Desc = _Local.Translate("Guest Room", _Token.eLang),
                            ItemId = 0,
                            Qty = _Qty,
                            Type = (byte)eActivityTypes.atBoardAir
                        };
                        _ActivityTypes[A.ActivityId] = A;
                    }
                }
                return _ActivityTypes;
            }
        }
        /// <summary>
        /// Empty string for an id not in ActivityTypes.
        /// </summary>
        protected string ActivityName(short Activity)
        {
            try
            {
                return ActivityTypes[Activity].Desc;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks one worker against the board day. Item1 true means free; otherwise Item2 holds
        /// the code. Code 4: the attendant does not qualify for a positive Treatment. Code 5: the
        /// roster leaves the worker disabled. Code 2: Start falls inside one of the worker's
        /// bookings. Code 3: End falls strictly inside one. Codes 2 and 3: the range covers one. A
        /// worker missing from Attendants throws when Treatment is positive, and one missing from
        /// Workers throws in every case.
        /// </summary>
        protected Tuple<bool, List<byte>> Therapist(int Treatment, short Worker, DateTime Start, DateTime End)
        {
            if (Treatment > 0 && !Attendants[Worker].Qualify(Treatment))
            {
                return new Tuple<bool, List<byte>>(false, new List<byte> { 4 });
            }
            // A fresh enabled copy is passed to ApplyRoster, so the cached Workers entry is left
            // untouched.
            var A = new Worker { Desc = Workers[Worker].Desc, Enabled = true, Name = Workers[Worker].Name, Treats = Workers[Worker].Treats, Type = Workers[Worker].Type, Unavailable = false, WorkerId = Worker };
            var W = ApplyRoster(new List<Worker> { A }, Start, End);
            W = W.Where(T => T.Enabled == true).ToList();
            if (W.Count == 0 || !W[0].Enabled)
            {
                return new Tuple<bool, List<byte>>(false, new List<byte> { 5 });
            }
            for (var R = 0; R < Board.GetUpperBound(0) + 1; R++)
                for (var C = 0; C < Board.GetUpperBound(1) + 1; C++)
                {
                    var cell = Board[R, C];
                    // A booking with the same start and end is caught by the first test:
                    // 10:00-11:00 against a 10:00-11:00 booking gives code 2.
                    if (cell.Filled && cell.Activity.Therapist.WorkerId == Worker)
                    {
                        if (Start >= cell.Time && Start < cell.End)
                        {
                            return new Tuple<bool, List<byte>>(false,new List<byte> { 2 });
                        }
                        else if (End > cell.Time && End < cell.End)
                        {
                            return new Tuple<bool, List<byte>>(false, new List<byte> { 3 });                            
                        }
                        else if (Start < cell.Time && End >= cell.End)
                        {
                            return new Tuple<bool, List<byte>>(false,new List<byte> { 2, 3 });
                        }
                    }
                }
            return new Tuple<bool, List<byte>>(true, null);
        }
        /// <summary>
        /// Variant for other days, given the timings already known to overlap the range. Codes 4
        /// and 5 work as above; otherwise Item1 is true only when none of those timings uses this
        /// worker.
        /// </summary>
        protected Tuple<bool, List<byte>> Therapist(int Treatment, short Worker, DateTime Start, DateTime End, List<Activity> Timings)
        {
            if (!Attendants[Worker].Qualify(Treatment))
                return new Tuple<bool, List<byte>>(false, new List<byte> { 4 });
            var A = new Worker { Desc = Attendants[Worker].Desc, Enabled = true, Name = Attendants[Worker].Name, Treats = Attendants[Worker].Treats, Type = Attendants[Worker].Type, Unavailable = false, WorkerId = Worker };
            var W = ApplyRoster(new List<Worker> { A }, Start, End);
            if (W.Count == 0 || !W[0].Enabled)
                return new Tuple<bool, List<byte>>(false, new List<byte> { 5 });
            return new Tuple<bool, List<byte>>(Timings.Where(T => T.Therapist != null && T.Therapist.WorkerId == Worker).ToList().Count == 0, new List<byte> { 5 });
        }
        /// <summary>
        /// Row and Col -1 mean no current cell; the out-of-range lookup in the other overload
        /// throws and is caught.
        /// </summary>
        public List<Worker> Therapists(int Treatment, DateTime Start, DateTime End)
        {
            return Therapists(Treatment, Start, End, -1, -1);
        }
        /// <summary>
        /// Lists attendants for a range: enabled ones first, then disabled ones, each group sorted
        /// by name. On the board day a worker is disabled when one of their board bookings overlaps
        /// the range, except the worker already on the cell at Row, Col, whose own booking is not
        /// checked. On other days the overlaps come from TimingsTodate. ApplyRoster then disables
        /// workers whose shift does not cover the range.
        /// </summary>
        public List<Worker> Therapists(int Treatment, DateTime Start, DateTime End, short Row, short Col)
        {
            var W = new List<Worker>();
            if (Start.Date == TimeStart.Date)
            {
                foreach (var A in Attendants.Values)
                {
                    // Treatment 0 or below admits any attendant here; on other days the
                    // qualification check runs for every Treatment value.
                    if (Treatment > 0 && !A.Qualify(Treatment))
                        continue;
                    var T = new Worker { Enabled = true, Name = A.Name, WorkerId = A.WorkerId };
                    W.Add(T);
                    try
                    {
                        if (Board[Row, Col].Activity.Therapist.WorkerId == T.WorkerId)
                            continue;
                    }
                    catch { }
                    for (var R = 0; R < Board.GetUpperBound(0) + 1; R++)
                        for (var C = 0; C < Board.GetUpperBound(1) + 1; C++)
                        {
                            var cell = Board[R, C];
                            if (cell.Filled && cell.Activity.Therapist.WorkerId == A.WorkerId)
                            {
                                if (Start >= cell.Time && Start < cell.End)
                                {
                                    T.Enabled = false;
                                    // break leaves only the column loop. Later rows are still
                                    // scanned, but nothing sets Enabled back to true.
                                    break;
                                }
                                else if (End > cell.Time && End < cell.End)
                                {
                                    T.Enabled = false;
                                    break;
                                }
                                else if (Start < cell.Time && End >= cell.End)
                                {
                                    T.Enabled = false;
                                    break;
                                }
                            }
                        }
                }
            }
            else
            {
                // Other days are not on the board, so busy workers come from that day's bookings
                // that overlap the range.
                var Timings = TimingsTodate(Start.Date);
                var OLTimings = Overlaps(Timings, Start, End);
                foreach (var A in Attendants.Values)
                {
                    if (!A.Qualify(Treatment))
                        continue;
                    var T = new Worker { Enabled = true, Name = A.Name, WorkerId = A.WorkerId };
                    W.Add(T);
                    foreach (var OLT in OLTimings)
                    {
                        if (OLT.Therapist != null && OLT.Therapist.WorkerId == A.WorkerId)
                        {
                            T.Enabled = false;
                        }
                    }
                }
            }
            W = ApplyRoster(W, Start, End);

            var T1 = W.Where(T => T.Enabled == true).OrderBy(T => T.Name).ToList();

            var T2 = W.Where(T => T.Enabled == false).OrderBy(T => T.Name).ToList();

            T1.AddRange(T2);

            return T1;
        }

        /// <summary>
        /// Same as the treatment overload, without the qualification filter and without the
        /// exception for a current cell.
        /// </summary>
        public List<Worker> Therapists(DateTime Start, DateTime End)
        {
            var W = new List<Worker>();
            if (Start.Date == TimeStart.Date)
            {
                foreach (var A in Attendants.Values)
                {
                    var T = new Worker { Enabled = true, Name = A.Name, WorkerId = A.WorkerId };
                    W.Add(T);
                    for (var R = 0; R < Board.GetUpperBound(0) + 1; R++)
                        for (var C = 0; C < Board.GetUpperBound(1) + 1; C++)
                        {
                            var cell = Board[R, C];
                            if (cell.Filled && cell.Activity.Therapist.WorkerId == A.WorkerId)
                            {
                                if (Start >= cell.Time && Start < cell.End)
                                {
                                    T.Enabled = false;
                                    break;
                                }
                                else if (End > cell.Time && End < cell.End)
                                {
                                    T.Enabled = false;
                                    break;
                                }
                                else if (Start < cell.Time && End >= cell.End)
                                {
                                    T.Enabled = false;
                                    break;
                                }
                            }
                        }
                }
            }
            else
            {
                var Timings = TimingsTodate(Start.Date);
                var OLTimings = Overlaps(Timings, Start, End);
                foreach (var A in Attendants.Values)
                {
                    var T = new Worker { Enabled = true, Name = A.Name, WorkerId = A.WorkerId };
                    W.Add(T);
                    foreach (var OLT in OLTimings)
                    {
                        if (OLT.Therapist != null && OLT.Therapist.WorkerId == A.WorkerId)
                        {
                            T.Enabled = false;
                        }
                    }
                }
            }
            W = ApplyRoster(W, Start, End);

            var T1 = W.Where(T => T.Enabled == true).OrderBy(T => T.Name).ToList();

            var T2 = W.Where(T => T.Enabled == false).OrderBy(T => T.Name).ToList();

            T1.AddRange(T2);

            return T1;
        }
        /// <summary>
        /// With the scheduler on, left-joins the workers to the roster of Start's day. A worker
        /// stays enabled only if already enabled and a shift covers the whole range. With no shift
        /// the worker gets Unavailable true and is disabled; with a shift that does not cover the
        /// range, Desc shows its hours, so a 08:00-14:00 shift and a 13:30-14:30 request give Desc
        /// 08-14. A worker with two shifts yields two entries. With the scheduler off the list
        /// comes back unchanged.
        /// </summary>
        public List<Worker> ApplyRoster(List<Worker> Therapists, DateTime Start, DateTime End)
        {
            if (UseWorkersScheduler)
            {
                var R = RosterTodate(Start);
                // Grouping by id, name, enabled flag and Treats collapses exact duplicates before
                // the join. The new entries carry only WorkerId, Name, Enabled, Unavailable, Desc
                // and Treats.
                Therapists = Therapists.GroupBy(T => new { T.WorkerId, T.Name, Enabled = T.Enabled, Treats = T.Treats }).GroupJoin(R, G => G.Key.WorkerId, r => r.Worker, (G, GJR) => new { G, GJR })
                    .SelectMany(A => A.GJR.DefaultIfEmpty(), (A, LJR) => new Worker
                    {
                        WorkerId = A.G.Key.WorkerId,
                        Name = A.G.Key.Name,
                        Enabled = A.G.Key.Enabled && (LJR != null && (LJR.Start <= Start && LJR.End >= End)),
                        Unavailable = LJR == null ? true : false,
                        Desc = LJR == null ? string.Empty : LJR.Start <= Start && LJR.End >= End ? string.Empty : string.Format("{0}-{1}", LJR.Start.ToString("HH"), LJR.End.ToString("HH")),
                        Treats = A.G.Key.Treats
                    }).ToList();
            }
            return Therapists;
        }
        /// <summary>
        /// Roster shifts for Day, cached per Day value. The query covers the whole date, but a Day
        /// with a time part gets its own cache entry. The SQL is the sixth '~'-separated section of
        /// the stored WorkerSchedulerBoard query, filled with the parent item and the day's bounds.
        /// </summary>
        public List<Roster> RosterTodate(DateTime Day)
        {
            if (_Roster == null)
                _Roster = new Dictionary<DateTime, List<Roster>>();
            try
            {
                // A missing key throws; the catch loads and stores the day, and the return below
                // reads it back.
                return _Roster[Day];
            }
            catch
            {
                var Q = _Local.SQLQuery("WorkerSchedulerBoard");
                Q = Q.Split('~')[5];
                Q = Q.Replace("@iItemId", ParentItemId.ToString());
                Q = Q.Replace("@dtStart", Day.ToString("yyyy-MM-dd 00:00:00"));
                Q = Q.Replace("@dtEnd", Day.ToString("yyyy-MM-dd 23:59:59"));
                var D = _Local.ds(Q);
                var R = new List<Roster>();
                foreach (DataRow r in D.Tables[0].Rows)
                {
                    var T = new Roster
                    {
                        End = Convert.ToDateTime(r["dtEnd"]),
                        Start = Convert.ToDateTime(r["dtStart"]),
                        Worker = Convert.ToInt32(r["iWorkerId"])
                    };
                    R.Add(T);
                }
                _Roster[Day] = R;
            }
            return _Roster[Day];
        }

        /// <summary>
        /// Workers of type 1, the set Therapist and Therapists check; subclasses may override it.
        /// </summary>
        public virtual Dictionary<short, Worker> Attendants
        {
            get
            {
                if (_Attendants == null)
                {
                    _Attendants = new Dictionary<short, Worker>();
                    foreach (var W in Workers.Values)
                        if (W.Type == 1)
                            _Attendants[W.WorkerId] = W;
                }
                return _Attendants;
            }
        }

        /// <summary>
        /// Enabled copies of type-4 workers, carrying name, id and Treats but not their Type.
        /// </summary>
        public List<Worker> Instructors
        {
            get
            {
                if (_Instructors == null)
                    _Instructors = Workers.Values.Where(W => W.Type == 4).Select(W => new Worker { Enabled = true, Name = W.Name, Treats = W.Treats, WorkerId = W.WorkerId }).ToList();
                return _Instructors;
            }
        }
        /// <summary>
        /// Active workers of the item keyed by id and inserted in name order.
        /// </summary>
        public Dictionary<short, Worker> Workers
        {
            get
            {
                if (_Workers == null)
                {
                    _Workers = new Dictionary<short, Worker>();
                    var q = string.Format("select iItemId, iWorkerId, sName, iTreats, iWorkerType from ServiceWorkers where iItemId = {0} and bActive = 1 ORDER BY sName", ItemId);
                    foreach (DataRow r in _Local.ds(q).Tables[0].Rows)
                    {
                        var W = new Worker
                        {
                            WorkerId = Convert.ToInt16(r["iWorkerId"]),
                            Name = r["sName"].ToString(),
                            Treats = Convert.ToInt32(r["iTreats"]),
                            Type = Convert.ToInt16(r["iWorkerType"])
                        };
                        _Workers[W.WorkerId] = W;
                    }
                }
                return _Workers;
            }
        }
        protected bool UseWorkersScheduler
        {
            get
            {
                if (!_UseWorkersScheduler.HasValue)
                    _UseWorkersScheduler = _Local.GetParam(ItemId, "bUseWorkersScheduler") == bool.TrueString;
                return _UseWorkersScheduler.Value;
            }
        }
        private string ActQuery
        {
            get
            {
                var Q = _Local.SQLQuery("ActivityMgr").Split('~')[27];
                var min = new DateTime(StartDay.Year, StartDay.Month, StartDay.Day, 0, 0, 0);
                var max = min.AddDays(1);
                var OrdeId = 0;
                if (_Timings != null)
                {
                    OrdeId = _OrdeId;
                    if (_Timings.Where(T => T.Start.Date == StartDay.Date && T.AddsLineId != _AddsId).ToList().Count > 0)
                    {
                        min = new DateTime(1970, 1, 1);
                        max = new DateTime(1970, 1, 1);
                    }
                }
                else
                {
                    _Timings = new List<Activity>();
                }
                return Q.Replace("@dtStart", min.ToString("yyyy-MM-dd 00:00:00"))
                    .Replace("@dtEnd", max.ToString("yyyy-MM-dd 00:00:00"))
                    .Replace("@iAddsLineId", _AddsId.ToString())
                    .Replace("@iOrderId", OrdeId.ToString())
                    .Replace("@OrderId", _OrdeId.ToString())
                    .Replace("@iItemId", ItemId.ToString())
                    .Replace("@iExtraId",ExtraId.ToString());
            }
        }
        /// <summary>
        /// Bookings returned by ActQuery, loaded once. Treat and Therapist carry only ids, and Mine
        /// marks rows whose order id equals this board's order.
        /// </summary>
        protected List<Activity> AllActivities
        {
            get
            {
                if (_AllActivities == null)
                {
                    _AllActivities = new List<Activity>();
                    foreach (DataRow r in _Local.ds(ActQuery).Tables[0].Rows)
                        _AllActivities.Add(new Activity
                        {
                            Guest = r["sGuestName"].ToString(),
                            Treat = new Treatment
                            {
                                TreatId = Convert.ToInt32(r["iTreatId"])
                            },
                            Therapist = new Worker
                            {
                                WorkerId = Convert.ToInt16(r["iWorkerId"])
                            },
                            AddsLineId = Convert.ToInt32(r["iLineId"]),
                            Remark = r["sRemark"].ToString(),
                            ActivityId = Convert.ToInt16(r["iActivityId"]),
                            Qty = Convert.ToInt16(r["iQty"]),
                            Start = Convert.ToDateTime(r["dtStart"]),
                            End = Convert.ToDateTime(r["dtEnd"]),
                            Mine = Convert.ToInt32(r["iOrderId"]) == _OrdeId
                        });
                }
                return _AllActivities;
            }
        }
        /// <summary>
        /// Defaults to the AllActivities list itself, so changes made through either reference are
        /// seen through both.
        /// </summary>
        protected virtual List<Activity> Activities
        {
            get
            {
                if (_Activities == null)
                    _Activities = AllActivities;
                return _Activities;
            }
        }
        private List<Activity> DailyActivities(DateTime Day)
        {
            var Timings = new List<Activity>();
            var Q = _Local.SQLQuery("ActivityMgr");
            Q = Q.Split('~')[27];
            var min = new DateTime(Day.Year, Day.Month, Day.Day, 0, 0, 0);
            var max = new DateTime(Day.Year, Day.Month, Day.Day, 23, 59, 59);
            var OrdeId = 0;
            if (_Timings != null)
            {
                OrdeId = _OrdeId;
            }
            Q = Q.Replace("@dtStart", min.ToString("yyyy-MM-dd 00:00:00"));
            Q = Q.Replace("@dtEnd", max.ToString("yyyy-MM-dd 23:59:59"));
            Q = Q.Replace("@iAddsLineId", _AddsId.ToString());
            Q = Q.Replace("@iOrderId", OrdeId.ToString());
            Q = Q.Replace("@OrderId", _OrdeId.ToString());
            Q = Q.Replace("@iItemId", ItemId.ToString());
            Q = Q.Replace("@iExtraId", ExtraId.ToString());

            foreach (DataRow r in _Local.ds(Q).Tables[0].Rows)
                Timings.Add(new Activity
                {
                    Guest = r["sGuestName"].ToString(),
                    Treat = new Treatment
                    {
                        TreatId = Convert.ToInt32(r["iTreatId"])
                    },
                    Therapist = new Worker
                    {
                        WorkerId = Convert.ToInt16(r["iWorkerId"])
                    },
                    AddsLineId = Convert.ToInt32(r["iLineId"]),
                    Remark = r["sRemark"].ToString(),
                    ActivityId = Convert.ToInt16(r["iActivityId"]),
                    Qty = Convert.ToInt16(r["iQty"]),
                    Start = Convert.ToDateTime(r["dtStart"]),
                    End = Convert.ToDateTime(r["dtEnd"]),
                    Mine = Convert.ToInt32(r["iOrderId"]) == _OrdeId
                });
            return Timings;
        }
        /// <summary>
        /// Board date in ddMMyyyy form, taken from TimeStart.
        /// </summary>
        private string Date
        {
            get
            {
                return TimeStart.ToString("ddMMyyyy");
            }
        }
        private string Day
        {
            get
            {
                return TimeStart.Day.ToString();
            }
        }
        private string Month
        {
            get
            {
                return TimeStart.Month.ToString();
            }
        }
        private string Year
        {
            get
            {
                return TimeStart.Year.ToString();
            }
        }
        public string ExtraDesc
        {
            get { return _ExtraDesc; }
        }
        /// <summary>
        /// Slot start labels from TimeStart to TimeEnd inclusive, each with its offset in minutes.
        /// 08:00 to 10:00 with 60-minute slots gives 08:00/0, 09:00/60 and 10:00/120. Cached once;
        /// later changes to TimeStart or TimeEnd do not rebuild it.
        /// </summary>
        public List<Duration> Sessions
        {
            get
            {
                if (_Sessions == null)
                {
                    _Sessions = new List<Duration>();
                    var span = new TimeSpan();
                    for (var Time = TimeStart; Time <= TimeEnd; Time = Time.AddMinutes(ActvInterval))
                    {
                        _Sessions.Add(new Duration
                        {
                            Desc = Time.ToString("HH:mm"),
                            Value = (int)span.TotalMinutes
                        });
                        span = span.Add(new TimeSpan(0, ActvInterval, 0));
                    }
                }
                return _Sessions;
            }
        }
        /// <summary>
        /// End-time choices from one slot after Start up to End inclusive, each with its span:
        /// 10:00 to 11:30 with 30-minute slots gives 10:30 (30), 11:00 (60) and 11:30 (90). An End
        /// less than one slot after Start gives an empty list.
        /// </summary>
        public List<Duration> Durations(DateTime Start, DateTime End)
        {
            var D = new List<GarbeZa.MyClasses.Duration>();
            var span = new TimeSpan(0, ActvInterval, 0);
            for (var Time = Start.AddMinutes(ActvInterval); Time <= End; Time = Time.AddMinutes(ActvInterval))
            {
                D.Add(Duration(Time, span));
                span = span.Add(new TimeSpan(0, ActvInterval, 0));
            }
            return D;
        }
        /// <summary>
        /// Labels an end time with its span. Under an hour it shows the minute count and a fixed
        /// Hebrew word. Exactly one hour shows a fixed Hebrew word alone, and whole hours above
        /// that show the count and a word. Other lengths show hh:mm. So 30 minutes shows 30 and a
        /// word, 90 shows 01:30, and 120 shows 2 and a word. Desc is the end time as HH:mm followed
        /// by the label in brackets, and Value is the span in minutes.
        /// </summary>
        public static Duration Duration(DateTime Time, TimeSpan Span)
        {
            string s = null;
            if (Span.Hours < 1)
                s = string.Format("{0} {1}", Span.TotalMinutes, "דקות");
            else if (Span.Hours == 1)
            {
                if (Span.Minutes == 0)
                    s = string.Format("{0}", "שעה");
                else
                    s = Span.ToString("hh\\:mm");
            }
            else
            {
                if (Span.Minutes == 0)
                    s = string.Format("{0} {1}", Span.Hours, "שעות");
                else
                    s = Span.ToString("hh\\:mm");
            }
            return new Duration
            {
                Desc = string.Format("{0} ({1})", Time.ToString("HH:mm"), s),
                HhMm = Time.ToString("HH:mm"),
                Value = (int)(Span.TotalMinutes)
            };
        }
        /// <summary>
        /// Label for a booking of ExtraDuration minutes starting at Time, shown by its end: 10:00
        /// with 45 minutes gives 10:45 and 45 minutes.
        /// </summary>
        public Duration Duration(DateTime Time)
        {
            var End = Time.AddMinutes(ExtraDuration);
            return Duration(End, End - Time);
        }
        /// <summary>
        /// End choices for a booking at this cell. The limit is the latest Window among the row's
        /// cells of the same activity, and Min is never null because the cell at Col itself
        /// matches. With windows 11:00 and 12:00 and 30-minute slots from 10:00, the ends run from
        /// 10:30 to 12:00.
        /// </summary>
        public List<Duration> Durations(int Row, int Col)
        {
            var Id = Board[Row, Col].BoardId;
            DateTime? Min = null;
            for (short C = 0; C < Board.GetUpperBound(1) + 1; C++)
            {
                if (Board[Row, C].BoardId == Id)
                {
                    if (Min == null)
                        Min = Board[Row, C].Window;
                    if (Board[Row, C].Window > Min.Value)
                        Min = Board[Row, C].Window;
                }
            }
            return Durations(Board[Row, Col].Time, Min.Value);
        }
        /// <summary>
        /// Ignores ActivityId, since the cell's own activity is used, and starts without a link.
        /// </summary>
        public virtual bool AddMulti(short Row, short Col, int Bulk, int Treatment, double Duration, short Therapist, string Guest, string Remark, short ActivityId)
        {
            return AddMulti(Row, Col, Bulk, Treatment, Duration, Therapist, Guest, Remark, 0L);
        }
        /// <summary>
        /// Places up to Bulk units of the cell's activity in this row, scanning the type's columns
        /// left to right and using each column whose span [Time, Time + Duration) is free. Duration
        /// 0 means ExtraDuration and, through EvenOnly, admits only columns whose Durations list
        /// offers exactly that length. Returns true when at least one unit was placed; fewer than
        /// Bulk may be placed.
        /// </summary>
        public virtual bool AddMulti(short Row, short Col, int Bulk, int Treatment, double Duration, short Therapist, string Guest, string Remark, long Link)
        {
            var EvenOnly = false;
            if (Duration == 0)
            {
                Duration = ExtraDuration;
                EvenOnly = true;
            }
            var Cell = Board[Row, Col];
            // A Bulk of zero means "as many as fit". The largest value Quantities offers is used,
            // capped by the activity type's Qty. When Quantities offers no value, nothing is
            // added.
            if (Bulk == 0)
            {
                var L = Quantities(Row, Col, Cell.Time.AddMinutes(Duration));
                Bulk = L.Count == 0 ? 0 : L[L.Count - 1];
                var Q = ActivityTypes[Cell.BoardId].Qty;
                if (Q < Bulk)
                    Bulk = Q;
            }
            var ActivityId = Cell.BoardId;
            var Added = false;
            // Units placed by one call share a fresh link, so UpdGroup, GroupQty and Remove(Link)
            // treat them as one booking; a link passed in is kept.
            if (Bulk > 1 && Link == 0)
                Link = Ticks;
            for (short C = 0; C < Board.GetUpperBound(1) + 1 && Bulk > 0; C++)
            {
                Cell = Board[Row, C];
                if (Cell.BoardId == ActivityId)
                {
                    if (EvenOnly)
                    {
                        var D = Durations(Row, C).Where(Du => Du.Value == Duration).ToList();
                        if (D.Count == 0)
                            continue;
                    }
                    if (CellEmpty(C, Cell.Time, Cell.Time.AddMinutes(Duration)))
                    {
                        AddSingle(Row, C, ActivityId, Treatment, Duration, Therapist, Guest, Remark, Cell.Desc, Link);
                        Bulk--;
                        Added = true;
                    }
                }
            }
            return Added;
        }
         
        /// <summary>
        /// Chooses columns by the timing's own activity id.
        /// </summary>
        public virtual void AddSingle(EldeTro.BCActivityLine Timing, bool Check, string Desc, long Link)
        {
            AddSingle(Timing, Timing.iActivityId, Check, Desc, Link);
        }
        
        /// <summary>
        /// Places each of iQty units in the first column of activity Id that is free over the span
        /// (with Check false, the span is not tested) and whose start cell is not yet filled. The
        /// row comes from dtStart, truncated to a slot. Each placed activity is Clickable and Mine
        /// and tagged with _AddsId, whatever iAddsLineId the timing had.
        /// </summary>
        public void AddSingle(EldeTro.BCActivityLine Timing, short Id, bool Check, string Desc, long Link)
        {
            for (short q = 0; q < Timing.iQty; q++)
                for (short C = 0; C < Board.GetUpperBound(1) + 1; C++)
                    if (Board[0, C].BoardId == Id)
                    {
                        if (!Check || CellEmpty(C, Timing.dtStart, Timing.dtEnd))
                        {
                            var R = (short)((Timing.dtStart - TimeStart).TotalMinutes / ActvInterval);
                            var cell = Board[R, C];
                            if (!cell.Filled)
                            {
                                cell.End = Timing.dtEnd;
                                cell.Filled = true;
                                cell.Clickable = true;
                                cell.Activity = NewActivity(Timing.iActivityId, Timing.sGuestName, Timing.iTreatId, Timing.iWorkerId, _AddsId, Timing.sRemark, string.IsNullOrEmpty(Desc) ? Desc : cell.Desc, Link, true);
                                SetWindow(R, C, cell.Time);
                                // Ends the column scan. The next unit searches from column 0 again
                                // and passes this column because its start cell is now filled.
                                break;
                            }
                        }
                    }
        }
        /// <summary>
        /// For the board day, places the activity as the overload above does, reading a null Treat
        /// or Therapist as 0. For other days it tags the timing with _AddsId, appends that same
        /// object to _Timings and clears the MyBoardTimings cache.
        /// </summary>
        public virtual void AddSingle(Activity Timing, bool Check, long Link)
        {
            if (Timing.Start.Date == TimeStart.Date)
            {
                for (short q = 0; q < Timing.Qty; q++)
                    for (short C = 0; C < Board.GetUpperBound(1) + 1; C++)
                        if (Board[0, C].BoardId == Timing.ActivityId)
                        {
                            if (!Check || CellEmpty(C, Timing.Start, Timing.End))
                            {
                                var R = (short)((Timing.Start - TimeStart).TotalMinutes / ActvInterval);
                                var cell = Board[R, C];
                                if (!cell.Filled)
                                {
                                    cell.End = Timing.End;
                                    cell.Filled = true;
                                    cell.Clickable = true;
                                    cell.Activity = NewActivity(Timing.ActivityId, Timing.Guest, Timing.Treat == null ? 0 : Timing.Treat.TreatId, Timing.Therapist == null ? (short)0 : Timing.Therapist.WorkerId, _AddsId, Timing.Remark, cell.Desc, Link, true);
                                    SetWindow(R, C, cell.Time);
                                    break;
                                }
                            }
                        }
                return;
            }
            Timing.AddsLineId = _AddsId;
            _Timings.Add(Timing);
            MyBoardTimings = null;
        }
        /// <summary>
        /// Rewrites every filled cell sharing the activity's non-zero Link through UpdSingle; a
        /// Link of 0 matches no cell.
        /// </summary>
        public void UpdGroup(Activity Activity)
        {
            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
                for (short C = 0; C < Board.GetUpperBound(1) + 1; C++)
                    if (Board[R, C].Filled && Board[R, C].Activity.Link != 0 && Board[R, C].Activity.Link == Activity.Link)
                        UpdSingle(R, C, Activity);
        }
        /// <summary>
        /// Clears the cell, then re-adds the activity from its own Start, End and Qty with overlap
        /// checks, keeping its Desc and Link. The row follows Activity.Start, so the booking can
        /// move; when no column has room it ends up only removed.
        /// </summary>
        public void UpdSingle(short Row, short Col, Activity Activity)
        {
            Remove(Row, Col);
            var A = new GalvaRix.CActivityLine((EldeTro.BCDBInterface)null)
            {
                dtStart = Activity.Start,
                dtEnd = Activity.End,
                iActivityId = Activity.ActivityId,
                iActvInterval = ActvInterval,
                iAddsLineId = Activity.AddsLineId,
                iDuration = (int)((Activity.End - Activity.Start).TotalMinutes),
                iItemId = ItemId,
                iQty = Activity.Qty,
                iTreatId = Activity.Treat == null ? 0 : Activity.Treat.TreatId,
                iWorkerId = Activity.Therapist == null ? (short)0 : Activity.Therapist.WorkerId,
                sGuestName = Activity.Guest,
                sRemark = Activity.Remark,
            };
            A.iQty = Activity.Qty;
            AddSingle(A, true, Activity.Desc, Activity.Link);
        }
        /// <summary>
        /// Fills the given cell without any overlap check, ending Duration minutes after the slot
        /// start, and writes Start, End, Row and Col onto the activity. AddMulti runs CellEmpty
        /// before calling it.
        /// </summary>
        public void AddSingle(short Row, short Col, short ActivityId, int Treat, double Duration, short Therapist, string Guest, string Remark, string Desc, long Link)
        {
            var cell = Board[Row, Col];
            cell.Activity = NewActivity(ActivityId, Guest, Treat, Therapist, _AddsId, Remark, Desc, Link, true);
            cell.Filled = true;
            cell.Clickable = true;
            cell.End = cell.Time.AddMinutes(Duration);
            cell.Activity.Start = cell.Time;
            cell.Activity.End = cell.End;
            cell.Activity.Row = Row;
            cell.Activity.Col = Col;
            SetWindow(Row, Col, Board[Row, Col].Time);
        }
        /// <summary>
        /// Clears one cell. Cells above take this cell's Window, the limit this cell had before, so
        /// the freed span opens to bookings starting above.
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
        /// Clears cells with this non-zero link in row-major order until Qty have gone. The count
        /// is checked after each removal, so a Qty of 0 or less still removes one.
        /// </summary>
        public void Remove(long Link, short Qty)
        {
            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
                for (short C = 0; C < Board.GetUpperBound(1) + 1; C++)
                    if (Board[R, C].Filled && Board[R, C].Activity.Link != 0 && Board[R, C].Activity.Link == Link)
                    {
                        Remove(R, C);
                        Qty--;
                        if (Qty <= 0)
                            return;
                    }
        }
        /// <summary>
        /// Clears every cell with this link and returns how many there were; a link of 0 matches
        /// nothing.
        /// </summary>
        public short Remove(long Link)
        {
            short Q = 0;
            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
                for (short C = 0; C < Board.GetUpperBound(1) + 1; C++)
                    if (Board[R, C].Filled && Board[R, C].Activity.Link != 0 && Board[R, C].Activity.Link == Link)
                    {
                        Remove(R, C);
                        Q++;
                    }
            return Q;
        }
        /// <summary>
        /// Drops the first timing in _Timings whose start date equals Date and whose Row and Col
        /// match. Date must be a midnight value to equal Start.Date.
        /// </summary>
        public bool Remove(DateTime Date, int Row, int Col)
        {
            for (var R = 0; R < _Timings.Count; R++)
            {
                var Timing = _Timings[R];
                if (Timing.Start.Date == Date && Timing.Row == Row && Timing.Col == Col)
                {
                    _Timings.RemoveAt(R);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Cached result of GetMyBoardTimings. Assigning any value only clears the cache, so the
        /// next read rebuilds it from the board.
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
        /// Collects filled cells marked Mine and writes the slot length, Start, End, Row and Col
        /// onto each cell's own Activity object. It then merges equal bookings into one entry whose
        /// Qty is the number of cells. A two-unit booking sharing a link in columns 3 and 4 becomes
        /// one entry with Qty 2 and Col 4, because Row and Col take the largest value in the group.
        /// </summary>
        private List<Activity> GetMyBoardTimings()
        {
            var MT = new List<Activity>();
            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
                for (short C = 0; C < Board.GetUpperBound(1) + 1; C++)
                    if (Board[R, C].Filled && Board[R, C].Activity != null && Board[R, C].Activity.Mine)
                    {
                        Board[R, C].Activity.Interval = ActvInterval;
                        Board[R, C].Activity.Start = Board[R, C].Time;
                        Board[R, C].Activity.End = Board[R, C].End;
                        Board[R, C].Activity.Row = R;
                        Board[R, C].Activity.Col = C;
                        MT.Add(Board[R, C].Activity);
                    }
            // Bookings at the same time stay separate when their link, guest, treatment, therapist
            // or remark differ.
            MT = MT.GroupBy(T => new { T.AddsLineId, T.ActivityId, T.Start, T.End, T.Treat.TreatId, T.Therapist.WorkerId, T.Remark, T.Guest, T.Link })
                .Select(G => new Activity
                {
                    ActivityId = G.Key.ActivityId,
                    Start = G.Key.Start,
                    End = G.Key.End,
                    Remark = G.Max(T => T.Remark),
                    Qty = (short)G.Count(),
                    Therapist = new Worker
                    {
                        WorkerId = G.Key.WorkerId,
                        Name = WorkerName(G.Key.WorkerId)
                    },
                    Treat = new Treatment
                    {
                        TreatId = G.Key.TreatId,
                        Desc = TreatmentName(G.Key.TreatId)
                    },
                    AddsLineId = G.Key.AddsLineId,
                    Guest = G.Key.Guest,
                    Desc = G.Max(T => T.Desc),
                    Row = G.Max(T => T.Row),
                    Col = G.Max(T => T.Col),
                    Link = G.Key.Link,
                    Mine = true,
                    Today = true
                }).ToList();
            return MT;
        }
        public short ExtraId
        {
            get { return _ExtraId; }
        }
        /// <summary>
        /// Serialises this line's bookings through ClstActivities: board timings carrying _AddsId,
        /// then this line's timings on other days, sorted by start. Each entry gets _AddsLineId as
        /// line id and AddsRowId as row id, with a negative row id sent as 0. The first entry gets
        /// iIndex -1 and the others their position. An activity id unknown to ActivityTypes throws.
        /// </summary>
        public string TimingsAsString
        {
            get
            {
                var L = new GalvaRix.ClstActivities((EldeTro.BCDBInterface)null);
                L.iItemId = ItemId;
                L.iExtraId = ExtraId;
                L.iAddsLineId = _AddsLineId;
                foreach (var Activity in MyTimingsFromBoard.Timings)
                {
                    if (Activity.AddsLineId == _AddsId)
                    {
                        var A = new GalvaRix.CActivityLine((EldeTro.BCDBInterface)null);
                        A.dtStart = Activity.Start;
                        A.dtEnd = Activity.End;
                        A.iAddsLineId = _AddsLineId;
                        A.iItemId = ItemId;
                        A.iExtraId = _ExtraId;
                        A.iActvInterval = Activity.Interval;
                        A.iActivityItemId = ActivityTypes[Activity.ActivityId].ItemId;
                        A.iActivityId = Activity.ActivityId;
                        A.sGuestName = Activity.Guest;
                        A.iWorkerId = Activity.Therapist.WorkerId;
                        A.iQty = Activity.Qty;
                        A.sRemark = Activity.Remark;
                        A.iTreatId = Activity.Treat.TreatId;
                        A.iAddRowId = _AddsRowId >= 0 ? _AddsRowId : 0;                        
                        L.lst.Add(A);
                    }
                }
                foreach (var Activity in _Timings)
                {
                    if (Activity.Start.Date != StartDay.Date && Activity.AddsLineId == _AddsId)
                    {
                        var A = new GalvaRix.CActivityLine((EldeTro.BCDBInterface)null);
                        A.dtStart = Activity.Start;
                        A.dtEnd = Activity.End;
                        A.iAddsLineId = _AddsLineId;
                        A.iItemId = ItemId;
                        A.iExtraId = _ExtraId;
                        A.iActvInterval = Activity.Interval;
                        A.iActivityItemId = ActivityTypes[Activity.ActivityId].ItemId;
                        A.iActivityId = Activity.ActivityId;
                        A.sGuestName = Activity.Guest;
                        A.iWorkerId = Activity.Therapist.WorkerId;
                        A.iQty = Activity.Qty;
                        A.sRemark = Activity.Remark;
                        A.iTreatId = Activity.Treat.TreatId;
                        A.iAddRowId = _AddsRowId >= 0 ? _AddsRowId : 0;                        
                        L.lst.Add(A);
                    }
                }
                L.lst = L.lst.OrderBy(A => A.dtStart).ToList();
                for (short I = 0; I < L.lst.Count; I++)
                {
                    if (L.lst[I].iIndex == -1)
                        L.lst[I].iAddsLineId = 0;
                    if (I == 0)
                        L.lst[I].iIndex = -1;
                    else
                        L.lst[I].iIndex = I;

                }
                return L.ToString();
            }
        }

        /// <summary>
        /// Offers 1 to n units for a booking ending at End from this cell. A guest-room cell offers
        /// only 1. Otherwise n is the smaller of the units still open, Qty - TimingsNo, and the
        /// number of unfilled cells from Col rightwards in the row whose Window reaches End. Qty 4
        /// with one booked leaves 3, and two fitting cells then give [1, 2]. With no units left or
        /// no cell fitting, the list is empty.
        /// </summary>
        public List<short> Quantities(short Row, short Col, DateTime End)
        {
            if (Board[Row, Col].Type == (byte)eActivityTypes.atBoardAir)
                return new List<short> { 1 };
            var X = (short)(Qty - TimingsNo);
            var i = (short)0;
            for (var idy = Col; idy < Board.GetUpperBound(1) + 1; idy++)
            {
                var cell = Board[Row, idy];
                if (!cell.Filled && cell.Window >= End)
                {
                    i++;
                    // Stops counting once there are enough cells for the open units.
                    if (i >= X)
                        break;
                }
            }
            var f = X < i ? X : i;
            var r = new List<short>();
            for (short R = 0; R < f; R++)
                r.Add((short)(R + 1));
            return r;
        }
        public SpaCell this[int Row, int Col]
        {
            get
            {
                return Board[Row, Col];
            }
        }
        public int AddsLineId
        {
            get
            {
                return _AddsLineId;
            }
        }
        public int AddsRowId
        {
            get
            {
                return _AddsRowId;
            }
        }
        public DateTime StartDay
        {
            get
            {
                return _StartDay;
            }
        }
        public short ExtraDept
        {
            get
            {
                return _ExtraDept;
            }
        }
        public short ExtraSubDept
        {
            get
            {
                return _ExtraSubDept;
            }
        }
        public short ExtraDuration
        {
            get
            {
                return _ExtraDuration;
            }
        }
        public DateTime LimitStart
        {
            get
            {
                return _LimitStart;
            }
        }
        public DateTime LimitEnd
        {
            get
            {
                return _LimitEnd;
            }
        }
        public short ResMode
        {
            get
            {
                return _ResMode;
            }
        }
        /// <summary>
        /// True when the board date lies within LimitStart to LimitEnd inclusive. The board date is
        /// taken at midnight, so a LimitStart with a later time on the same day gives false, while
        /// a LimitEnd with any time on that day gives true.
        /// </summary>
        public bool Inbetween
        {
            get
            {
                return LimitStart <= TimeStart.Date && LimitEnd >= TimeStart.Date;
            }
        }
        /// <summary>
        /// Reading returns AddSpaTimings, the board day plus other days; assigning replaces
        /// _Timings directly. An assignment made after the board or DailyTimings has been built
        /// does not change the board.
        /// </summary>
        public List<Activity> Timings
        {
            get
            {
                return AddSpaTimings.Timings;
            }
            set
            {
                _Timings = value;
            }
        }
        /// <summary>
        /// Gathers the board settings, activity types, other lines' bookings, the roster and this
        /// line's current timings, and hands them to CMatrix.AutoBlock, returning its result. The
        /// parameters Activities and Workers hide the properties of the same names, hence
        /// this.Activities for the loaded bookings and Workers.Contains on the id list.
        /// </summary>
        public List<EldeTro.BCActivityLine> AutoSchedule(short Break, short TreatId, DateTime Start, List<short> Activities, List<int> Workers, bool CurrentState, short Qty)
        {
            var P = new GarbeZa.MyClasses.CMatrix_Params();
            P.dtDate = TimeStart.Date;
            P.iActivityInterval = ActvInterval;
            P.iWorkingHoursStart = StartHour;
            P.iWorkingHoursEnd = EndHour;
            // An ExtraDuration of 0 means one slot.
            P.iDuration = ExtraDuration == 0 ? ActvInterval : ExtraDuration;
            P.iX_Break_After_X_Treats = Break;
            P.iTreatId = TreatId;
            P.dtTimeStart = Start;
            var A = new EZdb.CActivityTypesList();
            foreach (var AT in ActivityTypes.Values)
            {
                var ATT = new EZdb.CActivityType
                {
                    iActivityItemId = AT.ItemId,
                    iActivityId = AT.ActivityId,
                    sDesc = AT.Desc,
                    iQty = AT.Qty,
                    iDeptId = AT.DeptId,
                    iActivityType = AT.Type,
                    bAutoSched_OnBlockGame = Activities.Contains(AT.ActivityId)
                };
                A.Add(new EldeTro.COrderKey(ATT.iActivityItemId, ATT.iActivityId), ATT);
            }
            var LT = new List<EldeTro.BCActivityLine>();
            foreach (var T in this.Activities)
            {
                var AddsLineId = T.AddsLineId;
                // Bookings of other lines are passed as already taken; this line's own come from
                // Timings below.
                if (AddsLineId != _AddsId)
                {
                    var AL = new GalvaRix.CActivityLine((EldeTro.BCDBInterface)null)
                    {
                        iQty = T.Qty,
                        iActivityItemId = ActivityTypes[T.ActivityId].ItemId,
                        iActivityId = T.ActivityId,
                        iAddsLineId = AddsLineId,
                        dtStart = T.Start,
                        dtEnd = T.End,
                        iWorkerId = T.Therapist.WorkerId
                    };
                    LT.Add(AL);
                }
            }
            List<WorkerScheduleNode> WS = null;
            // Roster shifts are passed only when the scheduler setting is on, and only for workers
            // in the Workers list; otherwise WS stays null.
            if (UseWorkersScheduler)
            {
                WS = new List<WorkerScheduleNode>();
                foreach (var R in RosterTodate(TimeStart))
                {
                    if (Workers.Contains(R.Worker))
                    {
                        WorkerScheduleNode W = default(WorkerScheduleNode);
                        W.iWorkerId = R.Worker;
                        W.dtStart = R.Start;
                        W.dtEnd = R.End;
                        WS.Add(W);
                    }
                }
            }
            var ATM = new List<EldeTro.BCActivityLine>();
            foreach (var T in Timings)
            {
                var AL = new GalvaRix.CActivityLine((EldeTro.BCDBInterface)null)
                {
                    dtEnd = T.End,
                    dtStart = T.Start,
                    iActivityId = T.ActivityId,
                    iActvInterval = T.Interval,
                    iAddRowId = _AddsRowId,
                    iAddsLineId = _AddsLineId,
                    iDuration = (int)((T.End - T.Start).TotalMinutes),
                    iQty = T.Qty,
                    iTreatId = T.Treat.TreatId,
                    iWorkerId = T.Therapist.WorkerId,
                    sGuestName = T.Guest,
                    sRemark = T.Remark
                };
                ATM.Add(AL);
                // With CurrentState false, the existing timings are passed without activity or
                // worker.
                if (!CurrentState)
                {
                    AL.iActivityId = (short)0;
                    AL.iWorkerId = (short)0;
                }
            }
            var M = new CMatrix(P, A);
            return M.AutoBlock(LT, ATM, Qty, Workers, WS);
        }
        /// <summary>
        /// The base board offers none and returns null; subclasses may override.
        /// </summary>
        public virtual List<ActivityType> FreeActivities(DateTime Start, DateTime End)
        {
            return null;
        }
        /// <summary>
        /// Number of board cells in the link's group; Link 0 means a single ungrouped booking and
        /// gives 1.
        /// </summary>
        public short GroupQty(long Link)
        {
            if (Link == 0)
                return 1;
            short Qty = 0;
            for (var R = 0; R < Board.GetUpperBound(0) + 1; R++)
                for (var C = 0; C < Board.GetUpperBound(1) + 1; C++)
                    if (Board[R, C].Filled && Board[R, C].Activity.Link == Link)
                        Qty++;
            return Qty;
        }
        public int OrdeId
        {
            get
            {
                return _OrdeId;
            }
        }
        /// <summary>
        /// Each read returns a new, larger value, so even reading it to look uses up a link id.
        /// </summary>
        public long Ticks
        {
            get
            {
                _Ticks++;
                return _Ticks;
            }
        }
        /// <summary>
        /// Default treatment for a worker. First choice is the treatment on this order's first
        /// board booking with that worker, if ExtraTreats allows it. Next is the first treatment in
        /// Treatments that the worker qualifies for and ExtraTreats allows. Otherwise 0. Reaching
        /// the second step with an id missing from Workers throws.
        /// </summary>
        public int WorkerTreat(short Worker)
        {
            var MyTimings = MyBoardTimings.Where(T => T.Therapist != null && T.Therapist.WorkerId == Worker && T.Treat != null && T.Treat.TreatId > 0).ToList();
            if (MyTimings.Count > 0)
                if (ExtraTreats == null || ExtraTreats.Count == 0 || ExtraTreats.Contains(MyTimings[0].Treat.TreatId))
                {
                    return MyTimings[0].Treat.TreatId;
                }
            foreach (var T in Treatments.Values)
                if (Workers[Worker].Qualify(T.TreatId))
                {
                    if (ExtraTreats == null || ExtraTreats.Count == 0 || ExtraTreats.Contains(T.TreatId))
                    {
                        return T.TreatId;
                    }
                }
            return 0;
        }
        /// <summary>
        /// Activity name, the therapist's name when known, and the slot time, separated by line
        /// breaks.
        /// </summary>
        public virtual string CellTitle(short Row, short Col)
        {
            var cell = Board[Row, Col];
            var Title = cell.Desc;
            if (cell.Activity != null && cell.Activity.Therapist != null && !string.IsNullOrEmpty(cell.Activity.Therapist.Name))
            {
                Title = string.Format("{0}\n{1}", Title, cell.Activity.Therapist.Name);
            }
            return string.Format("{0}\n{1}", Title, cell.Time.ToString("HH:mm"));
        }

        /// <summary>
        /// Checks a proposed timing; here Item1 true means a conflict, the reverse of Therapist. On
        /// the board day an end at or before the start gives code 1, and anything else goes to
        /// Conflicts(Timing). Other days are checked against TimingsTodate.
        /// </summary>
        public Tuple<bool, List<byte>> CellConflicts(Activity Timing)
        {
            if (Timing.Start.Date == TimeStart.Date)
            {
                if (Timing.End <= Timing.Start)
                {
                    return new Tuple<bool, List<byte>>(true, new List<byte> { 1 });
                }
                return Conflicts(Timing);
            }
            else
            {
                var Timings = TimingsTodate(Timing.Start.Date);
                return Conflicts(Timing, Timings);
            }
        }
        /// <summary>
        /// Bookings of one day: those in _Timings inside the day, plus the database rows for it,
        /// read once per Day value through DailyActivities. Day should be a midnight value, since
        /// the lower bound is Day itself. Each call returns a new list.
        /// </summary>
        private List<Activity> TimingsTodate(DateTime Day)
        {
            if (_TimingsTodate == null)
                _TimingsTodate = new Dictionary<DateTime, List<Activity>>();
            List<Activity> Timings = null;
            try
            {
                Timings = _TimingsTodate[Day];
            }
            catch
            {
                Timings = DailyActivities(Day);
                _TimingsTodate[Day] = Timings;
            }
            var End = new DateTime(Day.Year, Day.Month, Day.Day, 23, 59, 59);
            var T = _Timings.Where(A => A.Start >= Day && A.End <= End).ToList();
            foreach (var A in Timings)
                T.Add(A);
            return T;
        }
        /// <summary>
        /// Board-day check. A named therapist is checked first, and any code from Therapist is
        /// returned as a conflict. Then each unit looks for a different column of the type that is
        /// free over the range and unfilled at the start row; finding Qty of them returns (false,
        /// [7]), no conflict. For a type with 3 columns, Qty 2 and column 0 busy, columns 1 and 2
        /// are found and the check passes.
        /// </summary>
        protected virtual Tuple<bool, List<byte>> Conflicts(Activity Timing)
        {
            if (Timing.Therapist != null && Timing.Therapist.WorkerId > 0)
            {
                var T = Therapist(Timing.Treat.TreatId, Timing.Therapist.WorkerId, Timing.Start, Timing.End);
                if (!T.Item1)
                {
                    return new Tuple<bool, List<byte>>(true, T.Item2);
                }
            }
            var R = (short)((Timing.Start - TimeStart).TotalMinutes / ActvInterval);
            short added = 0;
            // Columns already counted; a lookup that throws means the column has not been counted
            // yet.
            var P = new Dictionary<short, short>();
            for (short q = 0; q < Timing.Qty; q++)
                for (short C = 0; C < Board.GetUpperBound(1) + 1; C++)
                    if (Board[0, C].BoardId == Timing.ActivityId)
                    {
                        try
                        {
                            var v = P[C];
                            continue;
                        }
                        catch
                        {
                        }
                        if (CellEmpty(C, Timing.Start, Timing.End) && !Board[R, C].Filled)
                        {
                            added++;
                            if (added >= Timing.Qty)
                            {
                                return new Tuple<bool, List<byte>>(false, new List<byte> { 7 });
                            }
                            P[C] = C;
                            break;
                        }
                    }
            // Reached only when fewer than Qty columns were found; for a positive Qty this gives
            // (true, [2, 3]).
            return new Tuple<bool, List<byte>>(added <= Timing.Qty, added <= Timing.Qty ? new List<byte> { (byte)2, (byte)3 } : null);
        }
        /// <summary>
        /// Other-day check against a list of bookings. A named therapist busy in an overlapping
        /// booking is a conflict. So is reaching the type's Qty: with Qty 3, two overlapping
        /// bookings of the type still leave room, while three give codes 6 and 7. An id unknown to
        /// ActivityTypes throws.
        /// </summary>
        protected virtual Tuple<bool, List<byte>> Conflicts(Activity Timing, List<Activity> Timings)
        {
            var OverlapedTimings = Overlaps(Timings, Timing.Start, Timing.End);
            if (Timing.Therapist != null && Timing.Therapist.WorkerId > 0)
            {
                var T = Therapist(Timing.Treat.TreatId, Timing.Therapist.WorkerId, Timing.Start, Timing.End, OverlapedTimings);
                if (!T.Item1)
                {
                    return new Tuple<bool, List<byte>>(true, T.Item2);
                }
            }
            OverlapedTimings = OverlapedTimings.Where(T => T.ActivityId == Timing.ActivityId).ToList();
            if (OverlapedTimings.Count + 1 > ActivityTypes[Timing.ActivityId].Qty)
            {
                return new Tuple<bool, List<byte>>(true, new List<byte> { 6, 7 });
            }
            return new Tuple<bool, List<byte>>(false, null);
        }
        /// <summary>
        /// Bookings sharing time with [Start, End): starting inside, ending inside with End
        /// included, or covering it. Touching ends do not count, so 09:00-10:00 does not overlap
        /// 10:00-11:00.
        /// </summary>
        protected List<Activity> Overlaps(List<Activity> Timings, DateTime Start, DateTime End)
        {
            return Timings.Where(T =>
                (T.Start >= Start && T.Start < End) ||
                 (T.End > Start && T.End <= End) ||
                  (T.Start <= Start && T.End >= End)
            ).ToList();
        }
        /// <summary>
        /// Start time of every board row as HH:mm, building Board if needed.
        /// </summary>
        public List<string> Hours()
        {
            var H = new List<string>();
            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
            {
                var cell = Board[R, 0];
                H.Add(cell.Time.ToString("HH:mm"));
            }
            return H;
        }
        public List<string> Hours(DateTime Start)
        {
            var H = new List<string>();
            for (short R = 0; R < Board.GetUpperBound(0) + 1; R++)
            {
                var cell = Board[R, 0];
                H.Add(cell.Time.ToString("HH:mm"));
            }
            return H;
        }
        /// <summary>
        /// False on this board; subclasses may override it.
        /// </summary>
        public virtual bool WorkersView
        {
            get
            {
                return false;
            }
        }
    }
}
