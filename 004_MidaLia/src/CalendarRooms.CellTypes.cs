/*
 * Lays out a right-to-left form with two stacked web browsers and defines the types that draw a
 * room calendar grid as HTML inside them. EzCell holds one room-and-date cell: its booking data,
 * check-in and check-out times, and the HTML pieces built for it. The title tooltip is fetched
 * from the form only on the first mouse hover. ViewCal keeps a two-dimensional grid of these cells
 * and detaches every old cell's hover handler before a new grid replaces it. The EzHtml wrappers
 * ask the form for a new img, label or span element only when switched on, and their setters do
 * nothing until that element exists. EzBlink briefly recolours an element and puts its style back
 * one second later without blocking the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Windows.Forms;

using static EZdb.CDBInterface;

namespace MidaLia
{
    public partial class CalendarRooms : Form, GalvaRix.RoomsBoard.IDragCell, GalvaRix.RoomsBoard.IChangeRoomStatus, GalvaRix.RoomsBoard.IBrainUser, GalvaRix.RoomsBoard.IBlockRoom, GalvaRix.RoomsBoard.IDynamicCheckInOutDayUse, EldeTro.IRoomingListLine, GalvaRix.RoomsBoard.IBezeqAlarmSystem
    {
        /// <summary>
        /// Docks webBrowser1 as a 90-pixel strip at the top and lets webBrowser2 fill the rest. It
        /// also hooks the form's Activated, FormClosing, Load, ResizeEnd and Resize handlers. The
        /// Fill browser is added before the Top browser because WinForms docks controls in reverse
        /// order of addition, so the top strip is placed first and the Fill browser takes what is
        /// left. SuspendLayout and ResumeLayout(false) group all of these changes into a single
        /// layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalendarRooms));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.webBrowser2 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Top;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(292, 90);
            this.webBrowser1.TabIndex = 0;
            // 
            // webBrowser2
            // 
            this.webBrowser2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser2.Location = new System.Drawing.Point(0, 90);
            this.webBrowser2.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.webBrowser2.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser2.Name = "webBrowser2";
            this.webBrowser2.Size = new System.Drawing.Size(292, 211);
            this.webBrowser2.TabIndex = 1;
            // 
            // CalendarRooms
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(292, 301);
            this.Controls.Add(this.webBrowser2);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CalendarRooms";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "CalendarRooms";
            this.Activated += new System.EventHandler(this.CalendarRooms_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CalendarRooms_FormClosing);
            this.Load += new System.EventHandler(this.CalendarRooms_Load);
            this.ResizeEnd += new System.EventHandler(this.CalendarRooms_ResizeEnd);
            this.Resize += new System.EventHandler(this.CalendarRooms_Resize);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Names the display kinds a calendar cell can take; None is the default value, 0, so an
        /// unset field of this type reads as None.
        /// </summary>
        public enum eCellStyle_t
        {
            None,
            Reservation,
            WaitingList,
            SelectedFilterVacancyDates,
            bHasDayUse,
            bHasDayUse_CheckedOut,
            Quotation,
        }
    }

    /// <summary>
    /// One cell of the room calendar: a room on a single date, together with the booking data and
    /// times it shows and the HTML element and child wrappers used to draw it.
    /// </summary>
    public class EzCell
    {
        readonly private CRoom_DayInfo _RoomDay;
        readonly private DateTime _dtCheckInTime;
        readonly private DateTime _dtCheckOutTime;
        readonly private DateTime _dtDate;
        readonly private short _iItemId;
        /// <summary>
        /// Null means the title has not been built yet; the Title getter fills it on demand.
        /// </summary>
        private String _sTitle = null;
        private String _sStyle = null;
        private String _sClass = null;
        private List<HtmlElement> _FirstDiv = null;
        private String _FirstDivStyle = null;
        private List<HtmlElement> _SecondDiv = null;
        private String _SecondDivStyle = null;
        private String _sOccTitle = null;
        private String _Click = null;
        readonly private short _iRoomId;
        readonly private int _iSubItemId;
        readonly bool _bToday;
        readonly CalendarRooms _View;
        /// <summary>
        /// The cell's element in the browser document, assigned through the Html property so that
        /// the hover handler is attached.
        /// </summary>
        HtmlElement _Cell;
        readonly EzHtmlImg _AgentImg;
        readonly EzHtmlImg _CheckinImg;
        readonly EzHtmlImg _NotSelectedImg;
        readonly EzHtmlImg _LongStayImg;
        readonly EzHtmlImg _ShortStayImg;
        readonly EzHtmlImg _SelectedImg;
        readonly EzHtmlImg _NetImg;
        readonly EzHtmlImg _NotConfirmedImg;
        readonly EzHtmlImg _ConfirmedImg;
        readonly EzHtmlLbl _StatLbl;
        readonly EzHtmlLbl _HashLbl;
        readonly EzHtmlImg _BoardImg;
        readonly EzHtmlSpan _PeopleSpn;
        readonly EzHtmlLbl _OthLbl;
        readonly EzHtmlLbl _ClientNameLbl;
        readonly EzHtmlImg _RoomBlockImg;
        readonly EzHtmlImg _SurveyImg;
        private bool _Paint;
        public EzCell(CalendarRooms View, CRoom_DayInfo RoomDay, DateTime dtCheckInTime, DateTime dtCheckOutTime, DateTime dtDate, short iItemId, short iRoomId, int iSubItemId)
        {
            _RoomDay = RoomDay;
            _dtCheckInTime = dtCheckInTime;
            _dtCheckOutTime = dtCheckOutTime;
            _dtDate = dtDate;
            _iItemId = iItemId;
            _iRoomId = iRoomId;
            _iSubItemId = iSubItemId;
            // This only matches when _dtDate has no time part; for example, 10:00 today compares
            // unequal to today's midnight and gives false. The value is worked out once, at
            // construction.
            _bToday = _dtDate == DateTime.Now.Date;
            _View = View;
            _Paint = true;
            _AgentImg = new EzHtmlImg(View);
            _CheckinImg = new EzHtmlImg(View);
            _NotSelectedImg = new EzHtmlImg(View);
            _LongStayImg = new EzHtmlImg(View);
            _ShortStayImg = new EzHtmlImg(View);
            _SelectedImg = new EzHtmlImg(View);
            _NetImg = new EzHtmlImg(View);
            _NotConfirmedImg = new EzHtmlImg(View);
            _ConfirmedImg = new EzHtmlImg(View);
            _StatLbl = new EzHtmlLbl(View);
            _HashLbl = new EzHtmlLbl(View);
            _BoardImg = new EzHtmlImg(View);
            _PeopleSpn = new EzHtmlSpan(View);
            _OthLbl = new EzHtmlLbl(View);
            _ClientNameLbl = new EzHtmlLbl(View);
            _RoomBlockImg = new EzHtmlImg(View);
            _SurveyImg = new EzHtmlImg(View);
        }

        public CRoom_DayInfo RoomDay
        {
            get { return _RoomDay; }
        }

        public DateTime CheckInTime
        {
            get { return _dtCheckInTime; }
        }

        public DateTime CheckOutTime
        {
            get { return _dtCheckOutTime; }
        }

        public DateTime Date
        {
            get { return _dtDate; }
        }

        /// <summary>
        /// The title is built lazily by the form on the first read and then cached. Setting it to
        /// null makes the next read build it again.
        /// </summary>
        public String Title
        {
            get
            {
                if (_sTitle == null)
                    _sTitle = _View.CellTitle(this);
                return _sTitle;
            }
            set { _sTitle = value; }
        }

        public Int16 ItemId
        {
            get { return _iItemId; }
        }

        public String Style
        {
            get { return _sStyle; }
            set { _sStyle = value; }
        }

        public String Class
        {
            get { return _sClass; }
            set { _sClass = value; }
        }

        /// <summary>
        /// The list is created on first read, so callers can add elements without a null check.
        /// Assigning null brings back a fresh empty list on the next read.
        /// </summary>
        public List<HtmlElement> FirstDiv
        {
            get
            {
                if (_FirstDiv == null)
                    _FirstDiv = new List<HtmlElement>();
                return _FirstDiv;
            }
            set { _FirstDiv = value; }
        }

        /// <summary>
        /// Adds the time of day from MoreData.sCheckOutTime and from CheckOutTime to MoreData.dtEnd
        /// and compares the two results. It is true only when the stored time is earlier and this
        /// cell's Date equals RoomDay.dtEnd as a short date string. Example: stored "10:00" against
        /// a cell time of 12:00 gives true on the end date and false on every other date. An empty
        /// or unparsable string gives false.
        /// </summary>
        public bool EarlyCheckOut
        {
            get
            {
                if (!String.IsNullOrEmpty(RoomDay.MoreData.sCheckOutTime))
                {
                    try
                    {
                        DateTime dtRoomdayCheckOut = RoomDay.MoreData.dtEnd + Convert.ToDateTime(RoomDay.MoreData.sCheckOutTime).TimeOfDay;
                        DateTime dtCheckOut = RoomDay.MoreData.dtEnd + Convert.ToDateTime(CheckOutTime).TimeOfDay;
                        if (dtRoomdayCheckOut < dtCheckOut)
                            if (RoomDay.dtEnd.ToShortDateString() == Date.ToShortDateString())
                                return true;
                    }
                    catch { }
                }
                return false;
            }
        }

        /// <summary>
        /// This is the mirror of EarlyCheckOut: stored "14:00" against a cell time of 12:00 gives
        /// true on the end date. Equal times make both flags false.
        /// </summary>
        public bool LateCheckOut
        {
            get
            {
                if (!String.IsNullOrEmpty(RoomDay.MoreData.sCheckOutTime))
                {
                    try
                    {
                        DateTime dtRoomdayCheckOut = RoomDay.MoreData.dtEnd + Convert.ToDateTime(RoomDay.MoreData.sCheckOutTime).TimeOfDay;
                        DateTime dtCheckOut = RoomDay.MoreData.dtEnd + Convert.ToDateTime(CheckOutTime).TimeOfDay;
                        if (dtRoomdayCheckOut > dtCheckOut)
                            if (RoomDay.dtEnd.ToShortDateString() == Date.ToShortDateString())
                                return true;
                    }
                    catch { }
                }
                return false;
            }
        }

        /// <summary>
        /// This uses the start date and the check-in times. Stored "13:00" against a cell time of
        /// 15:00 gives true, but only on the cell dated RoomDay.dtStart. Parse errors give false.
        /// </summary>
        public bool EarlyCheckIn
        {
            get
            {
                if (!String.IsNullOrEmpty(RoomDay.MoreData.sCheckInTime))
                {
                    try
                    {
                        DateTime dtRoomdayCheckOut = RoomDay.MoreData.dtStart + Convert.ToDateTime(RoomDay.MoreData.sCheckInTime).TimeOfDay;
                        DateTime dtCheckOut = RoomDay.MoreData.dtStart + Convert.ToDateTime(CheckInTime).TimeOfDay;
                        if (dtRoomdayCheckOut < dtCheckOut)
                            if (RoomDay.dtStart.ToShortDateString() == Date.ToShortDateString())
                                return true;
                    }
                    catch { }
                }
                return false;
            }
        }

        /// <summary>
        /// This is the mirror of EarlyCheckIn: stored "16:00" against a cell time of 15:00 gives
        /// true on the start date.
        /// </summary>
        public bool LateCheckIn
        {
            get
            {
                if (!String.IsNullOrEmpty(RoomDay.MoreData.sCheckInTime))
                {
                    try
                    {
                        DateTime dtRoomdayCheckOut = RoomDay.MoreData.dtStart + Convert.ToDateTime(RoomDay.MoreData.sCheckInTime).TimeOfDay;
                        DateTime dtCheckOut = RoomDay.MoreData.dtStart + Convert.ToDateTime(CheckInTime).TimeOfDay;
                        if (dtRoomdayCheckOut > dtCheckOut)
                            if (RoomDay.dtStart.ToShortDateString() == Date.ToShortDateString())
                                return true;
                    }
                    catch { }
                }
                return false;
            }
        }

        public List<HtmlElement> SecondDiv
        {
            get
            {
                if (_SecondDiv == null)
                    _SecondDiv = new List<HtmlElement>();
                return _SecondDiv;
            }
            set { _SecondDiv = value; }
        }

        public String OccTitle
        {
            get { return _sOccTitle; }
            set { _sOccTitle = value; }
        }

        public String Click
        {
            get { return _Click; }
            set { _Click = value; }
        }

        public short RoomId
        {
            get { return _iRoomId; }
        }

        public int SubItemId
        {
            get { return _iSubItemId; }
        }

        /// <summary>
        /// Two cells count as equal when their times, room-day, item and all four early or late
        /// flags match. The flags are re-parsed on every call. The argument is cast directly, so it
        /// must be an EzCell.
        /// </summary>
        public override bool Equals(Object Obj)
        {
            EzCell Cell = (EzCell)Obj;
            if (CheckInTime != Cell.CheckInTime)
                return false;
            if (CheckOutTime != Cell.CheckOutTime)
                return false;
            if (!RoomDay.Equals(Cell.RoomDay))
                return false;
            if (EarlyCheckIn != Cell.EarlyCheckIn)
                return false;
            if (EarlyCheckOut != Cell.EarlyCheckOut)
                return false;
            if (ItemId != Cell.ItemId)
                return false;
            if (LateCheckIn != Cell.LateCheckIn)
                return false;
            if (LateCheckOut != Cell.LateCheckOut)
                return false;
            // Cells with different dates still count as equal unless either one falls on its
            // room-day's start date. For example, the second and third nights of one stay are
            // equal, but the first night and the second night are not.
            if (Date != Cell.Date)
                if ((Cell.Date == Cell.RoomDay.dtStart) || (Date == RoomDay.dtStart))
                    return false;
            return true;
        }

        public bool Today
        {
            get { return _bToday; }
        }

        public String  FirstDivStyle
        {
            get { return _FirstDivStyle; }
            set { _FirstDivStyle = value;  }
        }

        public String SecondDivStyle
        {
            get { return _SecondDivStyle; }
            set { _SecondDivStyle = value; }
        }

        /// <summary>
        /// The value must not be null. The handler is removed before it is added, so assigning the
        /// same element twice still leaves only one subscription.
        /// </summary>
        public HtmlElement Html
        { 
            get { return _Cell;  }
            set { _Cell = value;  _Cell.MouseEnter -= OnMouseEnter; _Cell.MouseEnter += OnMouseEnter; }       
        }

        internal EzHtmlImg AgentImg 
        {
            get { return _AgentImg; } 
        }

        internal EzHtmlImg CheckinImg 
        {
            get { return _CheckinImg; } 
        }

        internal EzHtmlImg NotSelectedImg 
        {
            get { return _NotSelectedImg; } 
        }

        internal EzHtmlImg LongStayImg 
        {
            get { return _LongStayImg; } 
        }

        internal EzHtmlImg ShortStayImg 
        {
            get { return _ShortStayImg; } 
        }


        internal EzHtmlImg SelectedImg 
        {
            get { return _SelectedImg; } 
        }

        internal EzHtmlImg NetImg 
        {
            get { return _NetImg; } 
        }

        internal EzHtmlImg NotConfirmedImg 
        {
            get { return _NotConfirmedImg; } 
        }
 
        internal EzHtmlImg SurveyImg 
        {
            get { return _SurveyImg; }
        }
 
        internal EzHtmlImg ConfirmedImg 
        {
            get { return _ConfirmedImg; } 
        }

        internal EzHtmlLbl StatLbl 
        {
            get { return _StatLbl; } 
        }

        internal EzHtmlLbl HashLbl 
        {
            get { return _HashLbl; } 
        }

        internal EzHtmlImg BoardImg 
        {
            get { return _BoardImg; } 
        }

        internal EzHtmlSpan PeopleSpn 
        {
            get { return _PeopleSpn; } 
        }

        internal EzHtmlLbl OthLbl 
        {
            get { return _OthLbl; } 
        }  

        internal EzHtmlLbl ClientNameLbl 
        {
            get { return _ClientNameLbl; } 
        }

        public bool Paint 
        {
            get { return _Paint; }
            set { _Paint = value; }
        }

        internal EzHtmlImg RoomBlockImg 
        {
            get { return _RoomBlockImg; } 
        }

        /// <summary>
        /// The handler unsubscribes before doing anything else, so the title is built and written
        /// to the element only on the first hover; exceptions from this are ignored.
        /// </summary>
        public void OnMouseEnter(Object Sender, HtmlElementEventArgs e)
        {
            try {
                Html.MouseEnter -= OnMouseEnter;
                Html.SetAttribute("title", Title);
            } catch { }
        }

        /// <summary>
        /// This does nothing when no element was ever assigned. ViewCal calls it on every cell
        /// before dropping the grid.
        /// </summary>
        public void Collect()
        {
            if (Html == null)
                return;
            Html.MouseEnter -= OnMouseEnter;
        }
    }

    /// <summary>
    /// Holds the calendar grid of cells together with the display settings used to build it.
    /// </summary>
    class ViewCal
    {
#region Attributes
        private EzCell[,] _Cal;
        private EldeTro.ePeriod_t? _Period;
        private GarbeZa.MyClasses.CRoomsBoardFilter _Filter;
        private Boolean? _iCategories;
        private Int32?     _iRows;
        private int _iRoomNameColWidth;
#endregion
#region Properties
        public EldeTro.ePeriod_t? Period
        {
            get { return _Period; }
            set { _Period = value; }
        }

        public GarbeZa.MyClasses.CRoomsBoardFilter Filter
        {
            get { return _Filter; }
            set { _Filter = value; }
        }

        public Boolean? Categories
        {
            get { return _iCategories; }
            set { _iCategories = value; }
        }
#endregion
#region Methods
        /// <summary>
        /// Old cells are collected first so that their elements stop calling back into them. The
        /// new grid starts with every entry null.
        /// </summary>
        public void Reset(int iRows, int iCols)
        {
            Collect();
            _Cal = new EzCell[iRows, iCols];
        }

        /// <summary>
        /// Walks every index in both dimensions and skips empty slots; it does nothing before the
        /// first Reset.
        /// </summary>
        public void Collect()
        {
            if (_Cal != null)
                for (int iRow = 0; iRow <= _Cal.GetUpperBound(0); iRow++)
                    for (int iCol = 0; iCol <= _Cal.GetUpperBound(1); iCol++)
                        if (_Cal[iRow, iCol] != null)
                            _Cal[iRow, iCol].Collect();
        }

        /// <summary>
        /// Out-of-range indices, or a grid not yet created, are caught and reported as false, the
        /// same as an empty slot. In every failing case the out value is null.
        /// </summary>
        public bool TryGetValue(int iRow, int iCol, out EzCell Cell)
        {
            Cell = null;
            try
            {
                Cell = _Cal[iRow, iCol];
                return Cell != null;
            }
            catch
            {
                return false;
            }
        }

        public EzCell this[int iRow, int iCol]
        {
            get { return _Cal[iRow, iCol]; }
            set { _Cal[iRow, iCol] = value; }
        }

        /// <summary>
        /// Returns the length of the second dimension: after Reset(5, 31) it returns 31, and before
        /// any Reset it returns 0.
        /// </summary>
        public int Cols
        {
            get
            {
                if (_Cal == null) return 0;
                return (_Cal.GetUpperBound(1) - _Cal.GetLowerBound(1)) + 1;
            }
        }

        /// <summary>
        /// Stored separately from the grid; it is not derived from the grid's first dimension and
        /// may be null.
        /// </summary>
        public Int32? Rows
        {
            get { return _iRows; }
            set { _iRows = value; }
        }

        public int RoomNameColWidth
        {
            get { return _iRoomNameColWidth; }
            set { _iRoomNameColWidth = value; }
        }
#endregion
    }

    /// <summary>
    /// The generic Tuple.
    /// </summary>
    /// <typeparam name="A">First type parameter.</typeparam>
    /// <typeparam name="B">Second type parameter.</typeparam>
    class Tuple<A, B> 
    {
        /// <summary>
        /// The first element in the tuple.
        /// </summary>
        public A a;
 
        /// <summary>
        /// The second element in the tuple.
        /// </summary>
        public B b;
 
        /// <summary>
        /// Constructor for generic Tuple.
        /// </summary>
        public Tuple(A a, B b)
        {
            this.a = a;
            this.b = b;
        }
    }

    /// <summary>
    /// Each class in this chain adds one public field and passes the earlier values to its base
    /// constructor, so a Triplet can be used wherever a Tuple of its first two types is expected.
    /// </summary>
    class Triplet<A, B, C> : Tuple<A, B>
    {
        /// <summary>
        /// The third element in the tuple.
        /// </summary>
        public C c;

        public Triplet(A a, B b, C c) : base(a, b) { this.c = c; }
    }
   
    class Quadret<A, B, C, D> : Triplet<A, B, C>
    {
        public D d;

        public Quadret(A a, B b, C c, D d) : base(a, b, c) { this.d = d; }
    }

    class Quintuple<A, B, C, D, E> : Quadret<A, B, C, D>
    {
        public E e;

        public Quintuple(A a, B b, C c, D d, E e) : base (a, b, c, d) { this.e = e; }
    }

    class Sextuple<A, B, C, D, E, F> : Quintuple<A, B, C, D, E>
    {
        public F f;

        public Sextuple(A a, B b, C c, D d, E e, F f) : base(a, b, c, d, e) { this.f = f; }
    }

    class Septuple<A, B, C, D, E, F, G> : Sextuple<A, B, C, D, E, F>
    {
        public G g;

        public Septuple(A a, B b, C c, D d, E e, F f, G g) : base(a, b, c, d, e, f) { this.g = g; }
    }

    /// <summary>
    /// Carries a cell's id string to event handlers.
    /// </summary>
    class EzHtmlElementEventArgs : System.EventArgs
    {
        private readonly string _sCellId;

        public EzHtmlElementEventArgs(string sCellId)
        {
            _sCellId = sCellId;
        }

        public string CellId 
        {
            get { return _sCellId; }
        }
    }

    class EzBlink
    {
        /// <summary>
        /// The field initializer runs on the constructing thread. On a WinForms UI thread this
        /// captures that thread's context, so the style can later be restored there; if no context
        /// exists, the value is null.
        /// </summary>
        private readonly System.Threading.SynchronizationContext _UiContext = System.Threading.SynchronizationContext.Current;

        public EzBlink(HtmlElement Cell)
        {
            String sStyle = Cell.Style;
            // Saves the element's style, then shows the highlight colour. The saved style is put
            // back about one second later after waiting on a pool thread, so the caller is not blocked.
            Cell.Style = "BACKGROUND-COLOR: #e6007d";
            // Async Blink
            AsyncBlinkMethodCaller methCaller = new AsyncBlinkMethodCaller(AsyncBlink);
            // BeginInvoke on the delegate runs AsyncBlink on a thread-pool thread. The callback
            // then ends the call.
            methCaller.BeginInvoke(Cell, sStyle, new AsyncCallback(BlinkAsyncCallbackHandler), null);
        }

        // Delegate declaration.
        private delegate void AsyncBlinkMethodCaller(HtmlElement Cell, string sStyle);

        // This is our original method that will be run asynchronously.
        private void AsyncBlink(HtmlElement Cell, string sStyle)
        {
            try
            {
                // The one-second wait happens on the pool thread, so the UI stays responsive while
                // the highlight shows.
                System.Threading.Thread.Sleep(1000);
                if (_UiContext != null)
                    _UiContext.Post(delegate { try { Cell.Style = sStyle; } catch { } }, null);
                else
                    Cell.Style = sStyle;
            }
            catch { }
        }

        // This callback method gets called when the BeginInvoke operation completes.
        private void BlinkAsyncCallbackHandler(IAsyncResult ar)
        {
            try
            {
                // Retrieve the delegate.
                AsyncBlinkMethodCaller caller = (AsyncBlinkMethodCaller)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate;

                // EndInvoke finishes the asynchronous call and would rethrow any exception from
                // AsyncBlink; the catch discards it.
                caller.EndInvoke(ar);
            }
            catch { }
        }
    }

    /// <summary>
    /// Keeps the form that creates the HTML elements for each wrapper.
    /// </summary>
    class EzHtmlBase
    {
        readonly CalendarRooms _View;

        public EzHtmlBase(CalendarRooms View)
        {
            _View = View;
        }

        /// <summary>
        /// Every call creates a new element of the given tag through the form, writes it into the
        /// caller's field and returns true. The flag parameter is not read.
        /// </summary>
        protected bool OnOff(bool OnOff, ref HtmlElement Html, string Element)
        {
            Html = _View.CreateElement(Element);
            return true;
        }

    }

    class EzHtmlImg : EzHtmlBase
    {
        private HtmlElement _Img;

        public EzHtmlImg(CalendarRooms View) : base(View) {}

        public HtmlElement Img
        {
            get { return _Img; }
            set { _Img = value; }
        }

        /// <summary>
        /// On true, a new img element replaces any earlier one. On false, the current element is
        /// left as it is. Both cases return true.
        /// </summary>
        public bool OnOff(bool OnOff)
        {
            if (OnOff)
                return base.OnOff(OnOff, ref _Img, "Img");
            return true;
        }

        /// <summary>
        /// Setting this before OnOff(true) has created an element does nothing.
        /// </summary>
        public String Src
        {
            set 
            {
                if (Img == null)
                    return;
                Img.SetAttribute("src", value); 
            }
        }

        public String Title
        {
            set
            {
                if (Img == null)
                    return;
                Img.SetAttribute("title", value); 
            }
        }
    }

    class EzHtmlLbl : EzHtmlBase
    {
        private HtmlElement _Lbl;

        public EzHtmlLbl(CalendarRooms View) : base(View) { }

        public bool OnOff(bool OnOff)
        {
            if (OnOff)
                return base.OnOff(OnOff, ref _Lbl, "Label");
            return true;
        }

        /// <summary>
        /// Setting InnerText inserts the value as plain text, so markup in it is not parsed.
        /// </summary>
        public String Txt
        {
            set
            {
                if (Lbl == null)
                    return;
                Lbl.InnerText = value;                
            } 
        }

        public HtmlElement Lbl
        {
            get { return _Lbl; }
            set { _Lbl = value; }
        }
    }

    class EzHtmlSpan : EzHtmlBase
    {
        private HtmlElement _Spn;

        public EzHtmlSpan(CalendarRooms View) : base(View) { }

        public HtmlElement Spn
        {
            get { return _Spn; }
            set { _Spn = value; }
        }

        public bool OnOff(bool OnOff)
        {
            if (OnOff)
                return base.OnOff(OnOff, ref _Spn, "Span");
            return true;
        }

        /// <summary>
        /// The getter, unlike the setter, needs an element to exist already; with no element it
        /// throws.
        /// </summary>
        public String Txt
        {
            get { return Spn.InnerText; } 
            set 
            {
                if (Spn == null)
                    return;
                Spn.InnerText = value; 
            }
        }
    }

    /// <summary>
    /// A plain record of per-client values with public fields and no behaviour.
    /// </summary>
    public class CClientStatisticsLine 
    {
        public Int16 iItemId;
        public Int32 iClientId;
        public string sFullName;
        public decimal cLina;
        public decimal cAdds;
        public Int16 iNights;
    }
}
