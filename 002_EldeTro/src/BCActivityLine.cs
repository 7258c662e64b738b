/*
 * Abstract base for one scheduled activity or treatment line tied to an item, an adds line and a
 * reservation line. Subclasses supply the database work (vacancy checks, insert or update,
 * loading, changing the worker) through the abstract members, using the BCDBInterface handed in
 * through DBInterface or the four-argument LoadFromDB. The line also round-trips through a
 * "~"-separated string via ToString and FromString. eVacancy caches a vacancy state that the
 * dtStart, dtEnd, iActivityId and iWorkerId setters reset to NotSet, which marks the cached result
 * stale whenever the time, activity or worker changes.
 */
using System;

namespace EldeTro
{
    public abstract class BCActivityLine
    {
        /// <summary>
        /// Held for the subclasses' database work; set through the DBInterface property or the
        /// four-argument LoadFromDB overload.
        /// </summary>
        protected BCDBInterface _DBInterface;
        //fields for DB
        public short iItemId;
        public int iAddsLineId;
        public int iReservationsLineId;
        public short iIndex;
        public short iActivityItemId;
        protected short _iActivityId;
        public short iExtraId;

        // treat
        public long iTreatId;
        public int iAddRowId;

        public short _iWorkerId;
        public byte iGender;//treat

        public short iChangeLevel;

        protected DateTime _dtStart;
        protected DateTime _dtEnd;

        //local properties (don't save to DB)
        public short iRoomStatus;
        public eVacancy_t eVacancy;

        public abstract bool bVacancy(out int iResult);
        public abstract bool bVacancy(out int iResult, int iIgnore_AddsLineId);
        public abstract bool bVacancy(out int iResult, int iIgnore_AddsLineId, short iIgnore_Index);

        public abstract int InsUpdActivity();
        public abstract int InsUpdActivity(int iIgnore_AddsLineId);
        public abstract int InsUpdActivity(int iIgnore_AddsLineId, short iIgnore_Index);
        public abstract bool UpdActivity_RoomStatus();

        public abstract bool LoadFromDB(short a_iItemId, int a_iAddsLineId, short a_iIndex);
        public abstract int ChangeWorkerId(short iNewWorkerId);
        /// <summary>
        /// Write-only, with no getter, so derived classes read _DBInterface directly.
        /// </summary>
        public BCDBInterface DBInterface
        {
            set { _DBInterface = value; }
        }

        public DateTime dtStart
        {
            set
            {
                this._dtStart = value;
                eVacancy = eVacancy_t.NotSet;
            }
            get { return _dtStart; }
        }
        public DateTime dtEnd
        {
            set
            {
                this._dtEnd = value;
                eVacancy = eVacancy_t.NotSet;
            }
            get { return _dtEnd; }
        }
        public Int16 iActivityId
        {
            set
            {
                this._iActivityId = value;
                eVacancy = eVacancy_t.NotSet;
            }
            get { return _iActivityId; }
        }
        public Int16 iWorkerId
        {
            set
            {
                this._iWorkerId = value;
                eVacancy = eVacancy_t.NotSet;
            }
            get { return _iWorkerId; }
        }
        
        /// <summary>
        /// Minutes between start and end.
        /// </summary>
        public int iDuration
        {
            set
            {
                // Goes through the dtEnd setter, so eVacancy is reset as well; set dtStart first,
                // because the end is measured from the start held at that moment.
                dtEnd = dtStart.AddMinutes(value);

            }
            get
            {
                TimeSpan ts = dtEnd - dtStart;
                // Only the Hours and Minutes parts of the span are used: 09:00 to 10:30 gives 1*60
                // + 30 = 90.
                return ts.Hours * 60 + ts.Minutes;

            }
        }

        public override string ToString()
        {
            // Sixteen fields joined by "~" in the order FromString reads them; both dates are
            // written as the culture's short date and short time, so seconds are dropped.
            return iItemId.ToString() + "~" +
                         iAddsLineId.ToString() + "~" +
                         iReservationsLineId.ToString() + "~" +
                         iIndex.ToString() + "~" +
                         iActivityItemId.ToString() + "~" +
                         iActivityId.ToString() + "~" +
                         iTreatId.ToString() + "~" +
                         iWorkerId.ToString() + "~" +
                         iExtraId.ToString() + "~" +
                         this.dtStart.ToShortDateString() + " " + this.dtStart.ToShortTimeString() + "~" +
                         this.dtEnd.ToShortDateString() + " " + this.dtEnd.ToShortTimeString() + "~" +
                         this.iQty.ToString() + "~" +
                         this.iRoomStatus.ToString() + "~" +
                         this.sRemark + "~" +
                         this.sGuestName + "~" +//spa 
                         this.iGender.ToString();//spa

        }
        public void FromString(string sValue)
        {
            // Fields are read by position, in the order ToString writes them.
            string[] sPar = sValue.Split(Convert.ToChar("~"));
            try
            {
                int i = 0;
                this.iItemId = Convert.ToInt16(sPar[i++]);
                this.iAddsLineId = Convert.ToInt32(sPar[i++]);
                this.iReservationsLineId = Convert.ToInt32(sPar[i++]);
                this.iIndex = Convert.ToInt16(sPar[i++]);
                this.iActivityItemId = Convert.ToInt16(sPar[i++]);
                // Assigning through the properties rather than the fields also resets eVacancy.
                this.iActivityId = Convert.ToInt16(sPar[i++]);
                this.iTreatId = Convert.ToInt64(sPar[i++]);
                this.iWorkerId = Convert.ToInt16(sPar[i++]);
                this.iExtraId = Convert.ToInt16(sPar[i++]);
                this.dtStart = Convert.ToDateTime(sPar[i++]);
                this.dtEnd = Convert.ToDateTime(sPar[i++]);
                this.iQty = Convert.ToInt16(sPar[i++]);
                this.iRoomStatus = Convert.ToInt16(sPar[i++]);
                this.sRemark = sPar[i++];
                // A missing guest-name or gender field throws an index error that is swallowed
                // here, so a 14-field string still loads and those fields keep their current
                // values.
                try
                {
                    this.sGuestName = sPar[i++];
                }
                catch { }
                //spa
                try
                {
                    this.iGender = Convert.ToByte(sPar[i++]);
                }
                catch { }
            }
            catch
            {
                // A failed parse stops reading at that field: fields already read keep their new
                // values, later ones keep their old values, and iQty is forced to 1.
                this.iQty = 1;
            }
        }

        public bool LoadFromDB(BCDBInterface a_DBInterface, short a_iItemId, int a_iAddsLineId, short a_iIndex)
        {
            // Stored first so the abstract three-argument overload can use it.
            _DBInterface = a_DBInterface;
            return LoadFromDB(a_iItemId, a_iAddsLineId, a_iIndex);
        }

        /// <summary>
        /// Defaults to 1, which is also the value FromString falls back to on a failed parse.
        /// </summary>
        public short iQty = 1;
        public string sRemark = "";
        public string sGuestName = "";

        public int iActvInterval = 15;
    }
}
