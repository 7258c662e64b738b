/*
 * Holds the data for a spa scheduling board and its XML form. SpaCell is one in-memory slot of the
 * grid, and it may carry the Activity booked there. XmlCol copies a cell into a flat form that
 * serializes: the booking details are taken from the cell's Activity only when the cell is filled.
 * XmlCol objects sit in XmlRow lists under XmlBoard, and SpaBoardXml is the serialized root, which
 * adds date parts and a language code.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Root object for XmlSerializer. The XmlElement attributes rename each property's element, and
    /// XmlBoard keeps its property name as its element name.
    /// </summary>
    public class SpaBoardXml
    {
        /// <summary>
        /// The date and its day, month and year parts are kept as strings, so XML serialization
        /// writes them as given, with no parsing or formatting.
        /// </summary>
        [XmlElement(ElementName = "dtDate")]
        public string Date { get; set; }

        [XmlElement(ElementName = "iDay")]
        public string Day { get; set; }

        [XmlElement(ElementName = "iMonth")]
        public string Month { get; set; }

        [XmlElement(ElementName = "iYear")]
        public string Year { get; set; }

        [XmlElement(ElementName = "iLang")]
        public short Lang { get; set; }

        public XmlBoard XmlBoard { get; set; }
    }

    public class SpaTimings
    {
        public List<Activity> Timings { get; set; }
    }

    public class Treatment
    {
        public int TreatId { get; set; }
        public string Desc { get; set; }
        public short DeptId { get; set; }
    }

    public class Worker
    {
        public short WorkerId { get; set; }
        public string Name { get; set; }
        public int Treats { get; set; }
        /// <summary>
        /// Treats is a bit mask. The result is true when any bit of Treatment is also set in Treats
        /// and the AND is positive. For example, Treats 6 with Treatment 2 gives 2, which is true.
        /// Treats 6 with Treatment 1 gives 0, which is false. An overlap only in the sign bit gives
        /// a negative value, which is false.
        /// </summary>
        public bool Qualify(int Treatment)
        {
            return (Treats & Treatment) > 0;
        }
        public bool Enabled { get; set; }
        public string Desc { get; set; }
        public short Type { get; set; }
        public bool Unavailable { get; set; }
    }

    public class Roster
    {
        public int Worker { get; set; }
        public System.DateTime Start { get; set; }
        public System.DateTime End { get; set; }
    }

    public class Duration
    {
        public int Value { get; set; }
        public string HhMm { get; set; }
        public string Desc { get; set; }
    }

    public class Client
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class Order
    {
        public int Id { get; set; }
        public string Desc { get; set; }
    }

    public class SpaCell
    {
        private readonly bool _Working;
        readonly short _Row;
        readonly short _Col;
        readonly System.DateTime _Time;
        System.DateTime _End;
        readonly short _BoardId;
        readonly string _Desc;
        readonly short _ColSpan;
        readonly short _Type;
        bool _Filled;
        Activity _Activity;
        System.DateTime _Window;
        readonly short _Dept;
        bool _Clickable;

        /// <summary>
        /// Filled and Clickable always start false. End and Span are not set here, so they stay at
        /// their default values until a caller assigns them.
        /// </summary>
        public SpaCell(short Row, short Col, System.DateTime Time, short BoardId, string Desc, short ColSpan, short Type, System.DateTime Window, short Dept, bool Working)
        {
            _Row      = Row;
            _Col      = Col;
            _Time     = Time;
            _BoardId  = BoardId;
            _Desc     = Desc;
            _ColSpan  = ColSpan;
            _Filled   = false;
            _Type     = Type;
            _Window   = Window;
            _Dept     = Dept;
            _Working  = Working;
            _Clickable = false;
        }

        public string Desc
        {
            get { return _Desc; }
        }

        public System.DateTime Time
        {
            get { return _Time; }
        }

        public short ColSpan
        {
            get { return _ColSpan; }
        }

        public short Row
        {
            get { return _Row; }
        }

        public short Col
        {
            get { return _Col; }
        }

        public System.DateTime End
        {
            get { return _End; }
            set { _End = value; }    
        }

        public bool Filled
        {
            get { return _Filled; }
            set { _Filled = value;  }
        }

        public short BoardId
        {
            get { return _BoardId; }
        }

        public short Span { get; set; }

        public Activity Activity
        {
            get { return _Activity; }
            set { _Activity = value; }
        }

        public short Type
        {
            get { return _Type; }
        }

        public System.DateTime Window
        {
            get { return _Window; }
            set { _Window = value; }
        }

        public short Dept
        {
            get { return _Dept; }
        }

        public bool Working
        {
            get { return _Working; }
        }

        public bool Clickable
        {
            get { return _Clickable; }
            set { _Clickable = value;  }
        }
    }

    public class Activity
    {
        private string _DateAsString;
        private string _ShortDateString;
        private string _StartTimeAsString;
        private string _EndTimeAsString;
        private string _DurationAsString;
        public Treatment Treat { get; set; }
        public Worker Therapist { get; set; }
        public string Guest { get; set; }
        public int AddsLineId{ get; set; }
        public short ActivityId { get; set; }
        public int Interval { get; set; }
        public System.DateTime Start { get; set; }
        public System.DateTime End { get; set; }
        public string Remark { get; set; }
        public short Qty { get; set; }
        /// <summary>
        /// The getter always formats Start as day, month and four-digit year with no separators. A
        /// value assigned through the setter is stored in a private field, and the getter does not
        /// read it. The other string properties below follow the same pattern.
        /// </summary>
        public string DateAsString { get { return Start.ToString("ddMMyyyy"); } set { _DateAsString = value; } }

        public string ShortDateString
        {
            // ToShortDateString uses the current culture's pattern, so the text changes with the
            // culture.
            get { return Start.ToShortDateString(); }
            set { _ShortDateString = value; }
        }

        public string StartTimeAsString { get { return Start.ToString("HH:mm"); } set { _StartTimeAsString = value; } }
        /// <summary>
        /// Joins the end time and the total minutes with a pipe. For Start 10:00 and End 10:45 the
        /// result is "10:45|45". A span with seconds gives a fractional minute count.
        /// </summary>
        public string EndTimeAsString { get { return string.Format("{0}|{1}", End.ToString("HH:mm"), (End-Start).TotalMinutes); } set { _EndTimeAsString = value; } }
        /// <summary>
        /// Passes End and the length of the booking to DailySpaBoard.Duration and returns the Desc
        /// of the result.
        /// </summary>
        public string DurationAsString { get { return DailySpaBoard.Duration(End, End - Start).Desc; } set { _DurationAsString = value; } }
        public string Desc { get; set; }
        public short Row { get; set; }
        public int AltRow { get; set; }
        public short Col { get; set; }
        public int AltCol { get; set; }
        public long Link { get; set; }
        public bool Mine { get; set; }
        public bool OpenArgs { get; set; }
        public bool Today { get; set; }
    }

    public class XmlBoard
    {
        public List<XmlRow> Rows { get; set; }
    }

    public class XmlRow
    {
        public string Header { get; set; }
        public List<XmlCol> Cols { get; set; }
        public short Count { get; set; }
    }

    public class XmlCol
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances when it
        /// deserializes.
        /// </summary>
        public XmlCol() { }

        /// <summary>
        /// Copies the grid position, type and working flag from the cell. If End was never set on
        /// the cell, End here becomes "00:00". Header, ColSpan, RowSpan, StyleType, OnTheHour, Lang
        /// and Horizental are not set, so the caller must fill them in.
        /// </summary>
        public XmlCol(SpaCell Cell)
        {
            Row  = Cell.Row;
            Col  = Cell.Col;
            Filled = Cell.Filled;
            Clickable = false;
            End = Cell.End.ToString("HH:mm");
            Type = Cell.Type;
            // A filled cell must have an Activity whose Treat and Therapist are not null, because
            // all three are dereferenced here. An empty cell leaves the booking fields at their
            // defaults.
            if (Cell.Filled)
            {
                Guest = Cell.Activity.Guest;
                TreatId = Cell.Activity.Treat.TreatId;
                TreatDesc = Cell.Activity.Treat.Desc;
                WorkerId = Cell.Activity.Therapist.WorkerId;
                WorkerName = Cell.Activity.Therapist.Name;
                Desc = Cell.Activity.Desc;
                // Clickable is copied only for filled cells, so an empty cell is always written as
                // not clickable.
                Clickable = Cell.Clickable;
            }
            Working = Cell.Working;
        }

        public string Header { get; set; }
        public short ColSpan { get; set; }
        public short RowSpan { get; set; }
        public short Row { get; set; }
        public short Col { get; set; }
        public bool Filled { get; set; }
        public string End { get; set; }
        public string Guest { get; set; }
        public int TreatId { get; set; }
        public string TreatDesc { get; set; }
        public string Desc { get; set; }
        public int WorkerId { get; set; }
        public string WorkerName { get; set; }
        public short Type { get; set; }
        public bool Working { get; set; }
        public bool Clickable { get; set; }
        public byte StyleType { get; set; }
        public bool OnTheHour { get; set; }
        public short Lang { get; set; }
        public bool Horizental { get; set; }
    }

    public class ActivityType
    {
        public short ItemId { get; set; }
        public short ActivityId { get; set; }
        public string Desc { get; set; }
        public short Qty { get; set; }
        public short DeptId { get; set; }
        public byte Type { get; set; }
    }
}
