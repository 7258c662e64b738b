/*
 * Serializable board layout. A board holds rows, and each row holds a header, a count and a list
 * of columns. Each column is a flat copy of one SpaCell, made by the converting constructor.
 */
using System.Collections.Generic;

namespace GalvaRix.Timing
{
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
        /// XML serialization needs this parameterless constructor to create instances when reading.
        /// </summary>
        public XmlCol()
        {
        }

        /// <summary>
        /// Copies position, fill state, end time and type from the cell. Booking details,
        /// clickability and start time are taken only when the cell is filled, so an empty cell
        /// keeps Clickable false and its booking fields and Time at their defaults. For a filled
        /// cell, Activity, Treat and Therapist must not be null, or this throws.
        /// </summary>
        public XmlCol(SpaCell Cell)
        {
            Row = Cell.Row;
            Col = Cell.Col;
            Filled = Cell.Filled;
            Clickable = false;
            End = Cell.End.ToString("HH:mm");
            Type = Cell.Type;

            if (Cell.Filled)
            {
                Guest = Cell.Activity.Guest;
                TreatId = Cell.Activity.Treat.TreatId;
                TreatDesc = Cell.Activity.Treat.Desc;
                WorkerId = Cell.Activity.Therapist.WorkerId;
                WorkerName = Cell.Activity.Therapist.Name;
                Desc = Cell.Activity.Desc;
                Clickable = Cell.Clickable;
                Time = Cell.Time.ToString("HH:mm");
            }

            Working = Cell.Working;
        }

        /// <summary>
        /// The SpaCell constructor leaves Header, ColSpan, RowSpan, StyleType, OnTheHour, Lang and
        /// Horizental at their defaults.
        /// </summary>
        public string Header { get; set; }
        public short ColSpan { get; set; }
        public short RowSpan { get; set; }
        public short Row { get; set; }
        public short Col { get; set; }
        public bool Filled { get; set; }
        public string End { get; set; }
        public string Guest { get; set; }
        public long TreatId { get; set; }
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
        public string Time { get; set; }
    }
}
