/*
 * Carries one scheduled activity with its treatment, therapist, guest, times and grid position,
 * and derives its display strings from Start and End on every read.
 */
using System;


namespace GalvaRix.Timing
{
    public class Activity
    {
        public Treatment Treat { get; set; }

        public Worker Therapist { get; set; }

        public string Guest { get; set; }

        public int AddsLineId { get; set; }

        public short ActivityId { get; set; }

        public int Interval { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string Remark { get; set; }

        public short Qty { get; set; }

        public string DateAsString
        {
            // Rebuilt from Start on every read as two-digit day, two-digit month and four-digit
            // year, with no separators.
            get
            {
                return Start.ToString("ddMMyyyy");

            }
            set { _DateAsString = value; }
        }

        public string ShortDateString
        {
            get
            {
                // Uses the current culture's short date pattern, so the text depends on the
                // thread's culture.
                return Start.ToShortDateString();
            }

            set { _ShortDateString = value; }
        }

        public string StartTimeAsString
        {
            get
            {
                // 24-hour clock taken from Start, such as 14:05.
                return Start.ToString("HH:mm");
            }

            set { _StartTimeAsString = value; }
        }

        public string EndTimeAsString
        {
            get
            {
                // Joins the end time and the length in minutes with a bar, so Start 09:00 and End
                // 10:30 give 10:30|90. TotalMinutes is a double, so a span that includes seconds
                // prints a fraction.
                return $"{End.ToString("HH:mm")}|{(End - Start).TotalMinutes}";
            }

            set { _EndTimeAsString = value; }
        }

        public string DurationAsString
        {
            get
            {
                // Passes End and the span End minus Start to DailySpaBoard.Duration and returns
                // the Desc of its result.
                return DailySpaBoard.Duration(End, (End - Start)).Desc;
            }

            set { _DurationAsString = value; }
        }

        public string Desc { get; set; }

        public short Row { get; set; }
        public int AltRow { get; set; }
        public short Col { get; set; }
        public int AltCol { get; set; }

        public long Link { get; set; }

        public bool Mine { get; set; }

        public bool OpenArgs { get; set; }

        public bool Today { get; set; }
        public byte GenderId { get; set; }
        public string Gender { get; set; }
        public short ActivityItemId { get; set; }

        private string _DateAsString;
        private string _ShortDateString;
        private string _StartTimeAsString;
        private string _EndTimeAsString;
        private string _DurationAsString;
    }
}
