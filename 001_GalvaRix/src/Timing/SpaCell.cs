/*
 * Represents one cell of a board grid. The constructor fixes position, time, board, description,
 * column span, type, department and working flag in readonly fields. Every cell starts unfilled
 * and not clickable. End, Filled, Activity, Window, Clickable and Span stay writable, so a cell
 * can be booked after it is built. XmlCol copies these values into its serializable form.
 */
using System;
using GalvaRix.Timing;

namespace GalvaRix.Timing
{
    public class SpaCell
    {
        private readonly bool _Working;
        private readonly short _Row;
        private readonly short _Col;
        private readonly DateTime _Time;
        /// <summary>
        /// The constructor does not set this, so it holds DateTime.MinValue until assigned, and
        /// XmlCol then formats it as 00:00.
        /// </summary>
        private DateTime _End;
        private readonly short _BoardId;
        private readonly string _Desc;
        private readonly short _ColSpan;
        private readonly short _Type;
        private bool _Filled;
        private Activity _Activity;
        private DateTime _Window;
        private readonly short _Dept;
        private bool _Clickable;

        public SpaCell(short Row, short Col, DateTime Time, short BoardId, string Desc,
                       short ColSpan, short Type, DateTime Window, short Dept, bool Working)
        {
            _Row = Row;
            _Col = Col;
            _Time = Time;
            _BoardId = BoardId;
            _Desc = Desc;
            _ColSpan = ColSpan;
            _Filled = false;
            _Type = Type;
            _Window = Window;
            _Dept = Dept;
            _Working = Working;
            _Clickable = false;
        }

        public string Desc
        {
            get { return _Desc; }
        }

        public DateTime Time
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

        public DateTime End
        {
            get
            {
                return _End;
            }
            set
            {
                _End = value;
            }
        }

        /// <summary>
        /// Before setting this to true, assign an Activity that has a Treat and a Therapist,
        /// because XmlCol reads all three whenever Filled is true.
        /// </summary>
        public bool Filled
        {
            get { return _Filled; }
            set { _Filled = value; }
        }

        public short BoardId
        {
            get { return _BoardId; }
        }

        /// <summary>
        /// The constructor does not touch this, so it is zero until a caller assigns it. It is
        /// separate from the readonly ColSpan.
        /// </summary>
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

        public DateTime Window
        {
            get
            {
                return _Window;
            }
            set
            {
                _Window = value;
            }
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
            set { _Clickable = value; }
        }
    }
}
