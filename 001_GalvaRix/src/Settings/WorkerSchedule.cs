/*
 * Builds a day-by-slot grid of one worker's scheduled entries for an item over a date range, and
 * packages it as a WorkerScheduleBoard. Working hours and slot length are read lazily from item
 * parameters, with defaults, and then widen to cover the scheduler rows fetched for the range.
 * Rows builds a header row of slot times and one row per day, then marks the cells that each
 * active schedule entry of WorkerId covers. Every derived value is computed on first read and
 * cached, so Data, ItemId, WorkerId, Start and End must be set before Board, Rows or the
 * working-hour properties are read, and later changes to them are not picked up.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Entity;

namespace GalvaRix.Settings
{
    public class WorkerSchedule
    {
        /// <summary>
        /// These stay null until SetWorkingHours runs; any of the three getters triggers it, and it
        /// fills all three at once.
        /// </summary>
        private int? _WorkingHoursStart;
        private int? _WorkingHoursEnd;
        private int? _ActvInterval;
        private WorkerScheduleBoard _Board;
        private List<bxServiceWorkers> _Workers;
        private List<ScheduleRow> _Rows;
        private List<bxWorkersScheduler> _Schedule;

        public BCDBInterface Data { get; set; }
        public short ItemId { get; set; }
        public short WorkerId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public ePeriod_t Period { get; set; }
        public Int16 Lang { get; set; }
        public DateTime FutureStart { get; set; }
        public DateTime FutureEnd { get; set; }

        public int WorkingHoursStart
        {
            get 
            {
                if (!this._WorkingHoursStart.HasValue)
                    this.SetWorkingHours();

                return this._WorkingHoursStart.Value;
            }
        }

        public int WorkingHoursEnd
        {
            get
            {
                if (!this._WorkingHoursEnd.HasValue)
                    this.SetWorkingHours();

                return this._WorkingHoursEnd.Value;
            }
        }

        public int ActvInterval
        {
            get
            {
                if (!this._ActvInterval.HasValue)
                    this.SetWorkingHours();

                return this._ActvInterval.Value;
            }
        }

        private void SetWorkingHours()
        {
            // A missing or non-numeric parameter lands in the catch and falls back to 8 for the
            // start hour and 20 for the end hour.
            try
            {
                this._WorkingHoursStart = int.Parse(this.Data.GetParam(this.ItemId, "iWorkingHoursStart"));
            }
            catch
            {
                this._WorkingHoursStart = 8;
            }

            try
            {
                this._WorkingHoursEnd = int.Parse(this.Data.GetParam(this.ItemId, "iWorkingHoursEnd"));
            }
            catch
            {
                this._WorkingHoursEnd = 20;
            }

            // Both hours set to zero counts as unset and is replaced by the 8 to 20 default; a
            // single zero is kept.
            if (this._WorkingHoursStart == 0 && this._WorkingHoursEnd == 0)
            {
                this._WorkingHoursStart = 8;
                this._WorkingHoursEnd = 20;
            }

            try
            {
                this._ActvInterval = int.Parse(this.Data.GetParam(this.ItemId, "iWorkersSchedulerActvInterval"));
            }
            catch
            {
                this._ActvInterval = 60;
            }

            if (this._ActvInterval == 0)
                this._ActvInterval = 60;

            // Only 30- and 60-minute slots survive; any other value, such as 15 or 45, becomes 60.
            if (this._ActvInterval != 30 && this._ActvInterval != 60)
                this._ActvInterval = 60;

            try
            {
                // Widens the hours to fit every scheduler row returned for the range, without the
                // active and worker filtering that Schedule applies; End plus one day brings the
                // whole last day into the query.
                List<bxWorkersScheduler> S = this.Data.WorkersScheduler(this.ItemId, this.WorkerId, this.Start, this.End.AddDays(1));
                // An empty result makes Min throw, which the empty catch absorbs, so the hours
                // stay unchanged.
                DateTime Min = S.Min(s => s.dtStart), Max = S.Max(s => s.dtEnd);
                byte H;

                H = (byte)Min.Hour;

                if (H < this._WorkingHoursStart)
                    this._WorkingHoursStart = H;

                // The end hour rounds up when the latest end has minutes or seconds: an entry
                // ending at 20:15 gives 21, and one ending at 20:00 gives 20; it only replaces the
                // end if it is later.
                H = (byte)(Max.Minute > 0 || Max.Second > 0 ? Max.Hour + 1 : Max.Hour);

                if (H > this._WorkingHoursEnd)
                    this._WorkingHoursEnd = H;
            }
            catch { }
        }

        public WorkerScheduleBoard Board
        {
            get
            {
                if (this._Board == null)
                    this._Board = new WorkerScheduleBoard { Start = this.Start.ToString("dd/MM/yyyy"), End = this.End.ToString("dd/MM/yyyy"), Interval = this.ActvInterval, Rows = this.Rows }; ;

                return this._Board;
            }
        }

        public List<bxServiceWorkers> Workers
        {
            get
            {
                if (this._Workers == null)
                {
                    this._Workers = this.Data.ServiceWorkers(this.ItemId).Values.ToList<bxServiceWorkers>();
                    // Keeps active workers whose iWorkerType is 1 or 4, ordered by name; the list
                    // is cached after the first read.
                    this._Workers = this._Workers.Where(W => (W.iWorkerType == 1 || W.iWorkerType == 4) && W.bActive).OrderBy(W => W.sName).ToList();
                }

                return this._Workers;
            }
        }

        private List<ScheduleRow> Rows
        {
            get
            {
                if (this._Rows == null)
                {
                    this._Rows = new List<ScheduleRow>();
                    // Row 0 is a header: an empty leading cell, then one cell per slot time
                    // between the working hours, taken on Start's date.
                    ScheduleRow WorkerSettings = new ScheduleRow();
                    this._Rows.Add(WorkerSettings);
                    WorkerSettings.Cols = new List<ScheduleCol>();
                    WorkerSettings.Cols.Add(new ScheduleCol());
                    DateTime DayEnd = this.Start.AddHours(this.WorkingHoursEnd), Day;

                    // With the default 8 to 20 and 60-minute slots this adds 12 cells, 8:00
                    // through 19:00; with 30-minute slots it adds 24.
                    for (Day = this.Start.AddHours(this.WorkingHoursStart); Day < DayEnd; Day = this.ActvInterval >= 30 ? Day.AddMinutes(this.ActvInterval) : Day.AddHours(1))
                        WorkerSettings.Cols.Add(new ScheduleCol { Hour = Day.Hour, Minute = Day.Minute });

                    Day = this.Start;

                    for (Int16 I = 0; Day <= this.End; Day = Day.AddDays(1))
                    {
                        int Line;
                        Math.DivRem(I, 2, out Line);
                        bool Even = (Line == 0);

                        ScheduleRow WorkerScheduleRow = new ScheduleRow { ItemId = this.ItemId, WorkerId = this.WorkerId, Date = Day.ToString("dd/MM/yyyy"), Even = Even };
                        this._Rows.Add(WorkerScheduleRow);

                        WorkerScheduleRow.Cols = new List<ScheduleCol>();
                        // Cell 0 of each day row carries only the date, so slot n sits at cell n +
                        // 1, matching the header layout.
                        WorkerScheduleRow.Cols.Add(new ScheduleCol { Date = Day.ToString("dd/MM/yyyy") });                        

                        for (DateTime Hour = Day.AddHours(this.WorkingHoursEnd), Slot = Day.AddHours(this.WorkingHoursStart); Slot < Hour;  Slot = Slot.AddMinutes(this.ActvInterval))
                            WorkerScheduleRow.Cols.Add(new ScheduleCol { Date = Day.ToString("dd/MM/yyyy"), Hour = Slot.Hour, Minute = Slot.Minute });

                        I++;
                    }

                    // Marks the cells each schedule entry covers; the entry's row is its day
                    // offset from Start plus one, which steps over the header.
                    for (int S = 0; S < this.Schedule.Count; S++)
                    {
                        DateTime StartOfDay = this.Schedule[S].dtStart.AddHours(-1 * this.Schedule[S].dtStart.Hour).AddMinutes(-1 * this.Schedule[S].dtStart.Minute);
                        int DayBuildRowIndex = (this.Schedule[S].dtStart - this.Start).Days;
                        ScheduleRow WorkerScheduleDayRow = this._Rows[DayBuildRowIndex + 1];

                        for (DateTime Slot = this.Schedule[S].dtStart; Slot < this.Schedule[S].dtEnd; Slot = Slot.AddMinutes(this.ActvInterval))
                        {
                            // The cell index is the minutes since working-hours start divided by
                            // the slot length: with start 8 and 30-minute slots, an entry from
                            // 9:30 to 10:30 hits slots 3 and 4, that is, cells 4 and 5.
                            TimeSpan BuildDifference = Slot - StartOfDay.AddHours(this.WorkingHoursStart);
                            int BuildMinites = BuildDifference.Hours * 60 + BuildDifference.Minutes;
                            int buildSlot = BuildMinites / this.ActvInterval;
                            ScheduleCol Selection = null;

                            // Slots that fall past the day's last cell are skipped, and no cell is
                            // added for them.
                            if ((buildSlot + 1 < WorkerScheduleDayRow.Cols.Count))
                                Selection = WorkerScheduleDayRow.Cols[buildSlot + 1];

                            if (Selection != null)
                            {
                                Selection.ItemId = this.Schedule[S].iItemId;
                                Selection.LineId = this.Schedule[S].iLineId;
                                // Start and End on a marked cell hold only the entry's dates, not
                                // its times.
                                Selection.Start = this.Schedule[S].dtStart.ToString("dd/MM/yyyy");
                                Selection.End = this.Schedule[S].dtEnd.ToString("dd/MM/yyyy");
                            }
                        }
                    }
                }

                return this._Rows;
            }
        }

        private List<bxWorkersScheduler> Schedule
        {
            get
            {
                // A WorkerId of zero or less yields an empty list, so no cells get marked.
                if (this._Schedule == null)
                    if (this.WorkerId > 0)
                    {
                        this._Schedule = this.Data.WorkersScheduler(this.ItemId, this.WorkerId, this.Start, this.End.AddDays(1));
                        // Keeps only active rows for WorkerId, in order of dtStart.
                        this._Schedule = this._Schedule.Where(S => S.bActive && S.iWorkerId == this.WorkerId).OrderBy(S => S.iWorkerId).ThenBy(S => S.dtStart).ToList<bxWorkersScheduler>();
                    }
                    else
                        this._Schedule = new List<bxWorkersScheduler>();

                return this._Schedule;
            }
        }

        public DateTime ToDateTime(string Date)
        {
            // Throws FormatException unless the text matches dd/MM/yyyy exactly, with day first
            // and then month.
            return DateTime.ParseExact(Date, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }    
    }

    public class WorkerScheduleException : Exception
    {
        public WorkerScheduleException(string Message) : base(Message) { }
    }
}
