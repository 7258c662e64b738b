/*
 * Holds the settings of an activities board for one item and turns them into a date range. The
 * interval and working-hour values are read from _DBInterface.GetParam on first use and then
 * cached, with defaults used when the read fails. The item record and the scheduler flag are
 * cached the same way. Setting iItemId drops these caches, so the next read loads them for the new
 * item. dtStart and dtEnd combine dtDate, ePeriod and the working hours into the range the board
 * covers.
 */
using EldeTro;
using EldeTro.Cache;
using System;

namespace GalvaRix.ActivitiesBoard
{
    public class ActivitiesBoard_Params
    {
        private BCDBInterface _DBInterface;

        public eLang_t eLang;
        public Int16 iDeptId = -1;

        private DateTime _dtDate;

        public Int16 __iItemId = 0;

        public ePeriod_t ePeriod = ePeriod_t.Daily;

        /// <summary>
        /// The value -1 marks the interval as not yet loaded, so the iActvInterval getter reads it
        /// from the database on first access.
        /// </summary>
        private int _iActvInterval = -1;
        /// <summary>
        /// This public field holds the cached start hour used by iWorkingHoursStart, where -1 means
        /// not loaded. Writing the field directly sets the value without any database read.
        /// </summary>
        public int _iWorkingHoursStart = -1;
        public int _iWorkingHoursEnd = -1;

        public ActivitiesBoard_Params(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }

        public Int16 iItemId
        {
            get
            {
                return __iItemId;
            }
            set
            {
                // Changing the item clears the cached item. Moving to another item also clears
                // the cached interval, hour and scheduler values.
                __Item = null;
                if (value != __iItemId)
                {
                    _iActvInterval = -1;
                    _iWorkingHoursStart = -1;
                    _iWorkingHoursEnd = -1;
                    __bUseWorkersScheduler_Set = false;
                }
                __iItemId = value;
            }
        }

        bxItemx __Item;
        /// <summary>
        /// The item is loaded once through _DBInterface.Item and kept until iItemId is set again.
        /// </summary>
        public bxItemx Item
        {
            get
            {
                if (__Item == null)
                {
                    __Item = _DBInterface.Item(iItemId);
                }
                return __Item;
            }
        }

        /// <summary>
        /// True when the item has at least one entry in Sons; a null Sons list counts as false.
        /// </summary>
        public bool bHeadOffice
        {
            get
            {
                return Item.Sons != null && Item.Sons.Count > 0;
            }
        }

        public int iActvInterval
        {
            get
            {
                if (_iActvInterval == -1)
                {
                    // A missing or non-numeric parameter makes Convert throw, and the catch uses
                    // 15 minutes instead.
                    try
                    {
                        _iActvInterval = Convert.ToInt32(_DBInterface.GetParam(iItemId, "iActvInterval"));
                    }
                    catch
                    {
                        _iActvInterval = 15;
                    }
                }
                // Zero or negative values are also replaced, whether they came from the database
                // or the setter, so the getter always returns a positive step; for example, a
                // stored 0 reads back as 15.
                if (_iActvInterval <= 0)
                {
                    _iActvInterval = 15;
                }

                return _iActvInterval;
            }
            set
            {
                _iActvInterval = value;
            }
        }

        public int iWorkingHoursStart
        {
            get
            {
                // Because -1 is the not-loaded mark, a stored value of -1 is fetched again on
                // every read. A failed read uses 10.
                if (_iWorkingHoursStart == -1)
                {
                    try
                    {
                        _iWorkingHoursStart = Convert.ToInt32(_DBInterface.GetParam(iItemId, "iWorkingHoursStart"));
                    }
                    catch
                    {
                        _iWorkingHoursStart = 10;
                    }
                }
                return _iWorkingHoursStart;
            }
            set
            {
                _iWorkingHoursStart = value;
            }
        }

        public int iWorkingHoursEnd
        {
            get
            {
                // A failed read uses 20; with both defaults, iDayDuration is 20 - 10 = 10 hours.
                if (_iWorkingHoursEnd == -1)
                {
                    try
                    {
                        _iWorkingHoursEnd = Convert.ToInt32(_DBInterface.GetParam(iItemId, "iWorkingHoursEnd"));
                    }
                    catch
                    {
                        _iWorkingHoursEnd = 20;
                    }
                }
                return _iWorkingHoursEnd;
            }
            set
            {
                _iWorkingHoursEnd = value;
            }
        }

        public int iDayDuration
        {
            get
            {
                return iWorkingHoursEnd - iWorkingHoursStart;
            }
        }

        public DateTime dtDate
        {
            get
            {
                return _dtDate;
            }
            set
            {
                // Only the day part is kept, so dtDate always holds midnight and the period
                // calculations build their times from it.
                _dtDate = value.Date;
            }
        }

        public DateTime dtStart
        {
            get
            {
                switch (ePeriod)
                {
                    case ePeriod_t.Daily:
                        // Builds the date text plus the start hour and parses it back with the
                        // current culture; for example, start hour 10 gives "yyyy-MM-dd 10:00".
                        return Convert.ToDateTime(dtDate.ToString("yyyy-MM-dd") + " " + iWorkingHoursStart.ToString() + ":00");
                    case ePeriod_t.Weekly:
                        // The week begins on dtDate itself, not on a fixed weekday.
                        return _dtDate;
                    case ePeriod_t.Monthly:
                        // The month range starts from the value CDateTime returns after
                        // SetFirstDayOfMonth is applied to dtDate.
                        CDateTime dt = new CDateTime();
                        dt.SetDate(_dtDate);
                        dt.SetFirstDayOfMonth();
                        return dt.dtDate;
                    default:
                        break;
                }

                // Any other period value yields today's date.
                return DateTime.Today;
            }
        }

        public DateTime dtEnd
        {
            get
            {
                switch (ePeriod)
                {
                    case ePeriod_t.Daily:
                        DateTime dt = dtDate;
                        // Midnight of dtDate plus the end hour, so an end hour of 20 gives 20:00
                        // on that day.
                        dt = Convert.ToDateTime(dt.ToString("yyyy-MM-dd") + " 00:00");
                        return dt.AddHours(iWorkingHoursEnd);
                    case ePeriod_t.Weekly:
                        // Six days after dtStart, so a week covers seven calendar days counting
                        // both ends.
                        dt = dtStart;
                        return dt.AddDays(6);
                    case ePeriod_t.Monthly:
                        CDateTime dt1 = new CDateTime();
                        dt1.SetDate(_dtDate);
                        dt1.SetFirstDayOfMonth();
                        // One month after dtStart, minus one day, gives the last day of that month
                        // when dtStart is a first day.
                        dt = dtStart;
                        dt = dt.AddMonths(1);
                        return dt.AddDays(-1);
                    default:
                        break;
                }

                return DateTime.Today;
            }
        }

        bool __bUseWorkersScheduler;
        bool __bUseWorkersScheduler_Set;

        public bool bUseWorkersScheduler
        {
            get
            {
                if (__bUseWorkersScheduler_Set == false)
                {
                    try
                    {
                        // The stored text must equal true.ToString(), which is "True". The string
                        // comparison is case-sensitive, so "true" reads as false.
                        __bUseWorkersScheduler = _DBInterface.GetParam(iItemId, "bUseWorkersScheduler") == true.ToString();
                    }
                    catch
                    {
                        __bUseWorkersScheduler = false;
                    }
                    // The flag is marked as set even when the read fails, so a failed read keeps
                    // returning false until iItemId changes to another item.
                    __bUseWorkersScheduler_Set = true;
                }
                return __bUseWorkersScheduler;
            }
        }
    }
}
