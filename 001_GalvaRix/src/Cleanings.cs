/*
 * Builds a housekeeping report for one item and date range. The report is a keyed set of rooms and
 * activities, each holding one RoomDate per day, and cleaning types, times, cleaners and clean
 * flags are written onto those day slots. For a daily period, Report first marks arrivals, stays
 * and departures from reservation lines. It then applies automatic cleaning lines, then activity
 * cleanings, and last the manually scheduled lines, so later passes overwrite earlier ones. Other
 * periods place dataset rows into the day slot given by each row's date offset from _Start. Clean
 * times, clean types, cleaners, room names and activities are loaded once per instance through the
 * data link and reused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Cache;

namespace GalvaRix
{
    /// <summary>
    /// Every read of Report rebuilds the report through the data link. The lazily cached lists stay
    /// on the instance, though, so activity Room objects and RoomName entries are shared between
    /// reads and keep values written by an earlier read.
    /// </summary>
    public class Cleanings
    {
        #region Props
        private readonly short _ItemId;
        /// <summary>
        /// Zero selects rooms of every branch; any other value keeps only sub items whose
        /// iItemBranchId equals it.
        /// </summary>
        private readonly short _ItemBranchId;
        private readonly DateTime _Start;
        private readonly DateTime _End;
        /// <summary>
        /// Daily switches Report to the reservation-driven logic, which works on the first day
        /// slot; any other value uses the per-date dataset paths.
        /// </summary>
        private readonly ePeriod_t _Period;
        private readonly BCDBInterface _Datalink;
        /// <summary>
        /// When true, the daily Report skips the activity auto-cleaning pass.
        /// </summary>
        private Boolean _bShortVersion = false;
        /// <summary>
        /// This field and the nullable and list fields after it start as null, meaning not loaded
        /// yet; their properties fill them on first use and return the same instance afterwards.
        /// </summary>
        private List<CleanTime> _CleanTimes;
        private Boolean? _MarkCleanRooms;
        private List<Tuple<Int16, String>> _TypesOfCleanings;
        private List<Tuple<Int16, String>> _ListOfCleaners;
        private List<RoomName> _RoomNames;
        private List<Room> _Activities;
        /// <summary>
        /// Null means not read yet. An empty string means the parameter is missing, which turns off
        /// the early check-in or late checkout comparison.
        /// </summary>
        private String _HotelCheckinTime;
        private String _HotelCheckoutTime;
        #endregion

        #region Constr
        /// <summary>
        /// Only stores the arguments; nothing is read until Report or a lookup is used. _End must
        /// not be before _Start, because each room's day list runs from _Start to _End and later
        /// code indexes its first entry.
        /// </summary>
        public Cleanings(BCDBInterface Datalink, Int16 ItemId, Int16 ItemBranchId, DateTime Start, DateTime End, ePeriod_t Period)
        {
            _Datalink = Datalink;
            _ItemId = ItemId;
            _ItemBranchId = ItemBranchId;
            _Start = Start;
            _End = End;
            _Period = Period;
        }
        #endregion

        #region Public
        public Boolean bShortVersion
        {
            get { return _bShortVersion; }
            set { _bShortVersion = value; }
        }

        /// <summary>
        /// The passes below look rooms up in Report.Rooms, so the room list must be assigned first.
        /// Rooms are built fresh on each read, except activities, which come from the cached
        /// Activities list.
        /// </summary>
        public CleningReport Report
        {
            get
            {
                CleningReport Report = new CleningReport();

                // The icon shows only when the parameter is on, the period is daily and _Start is
                // the current date from EldeTro.dt.Now(). Both are compared as short date strings,
                // so the time of day plays no part.
                Report.ShowRoomCleanIcon = MarkCleanRooms && _Period == ePeriod_t.Daily && _Start.ToShortDateString() == EldeTro.dt.Now().ToShortDateString();
                Report.CleanTypes = TypesOfCleanings;
                Report.Cleaners = ListOfCleaners;
                Report.Days = ListOfDays;
                // ListOfRooms_2 supplies the rooms, and their first day slot already holds the
                // clean flag derived from reception info.
                Report.Rooms = ListOfRooms_2;

                #region Reservaciones activas
                if (_Period == ePeriod_t.Daily)
                {
                    // Reservation lines covering _Start with status 1, line status 1 and line type
                    // 0 are taken as occupying a room that day.
                    foreach (var ReLn in (from t in _Datalink.ResLines(_ItemId, _Start, _Start) where t.iStatus == 1 && t.iLineStatus == 1 && t.iLineType == 0 select t).ToList())
                    {
                        Int16 SubItemId = ReLn.iItemId;
                        Int32 ResLineId = ReLn.iLineId;
                        Int32 SISubItemId = ReLn.iSubItemId;
                        Int32 RoomId = ReLn.iRoomId;
                        Int16 Adults = ReLn.iAdults;
                        Int16 Childs = ReLn.iChilds;
                        Int16 Infants = ReLn.iInfants;
                        // dtStart's date is compared with _Start as given, so a _Start that
                        // carries a time part never counts as a check-in day.
                        Boolean IfCheckIn = ReLn.dtStart.Date == _Start;
                        String Remark = null;
                        String CheckinTime = String.Empty;
                        Boolean fEarlyCheckIn = false;
                        if (IfCheckIn)
                        {
                            Remark = ReLn.sRemark;
                            var OperationRemark = "";
                            // Any exception while reading the operation remark is swallowed, and
                            // the empty string stays in place.
                            try
                            {
                                OperationRemark = ReLn.sOperationRemark;
                                if (OperationRemark == null)
                                    OperationRemark = "";
                            }
                            catch
                            {

                            }

                            // Remark is read straight from the reservation line here and is not
                            // defaulted, so a null sRemark counts as holding no text; the operation
                            // remark beside it is always forced to a string first. The two are
                            // joined with a line break only when both hold text.
                            if (!String.IsNullOrWhiteSpace(Remark) && OperationRemark.Trim() != "")
                                Remark = String.Format("{0}  <br />", Remark);

                            // For example, remark "Late arrival" with operation remark "Crib"
                            // gives "Late arrival  <br />Crib". A null remark with "Crib" gives
                            // just "Crib", because Format writes null as empty.
                            Remark = string.Format("{0}{1}", Remark, OperationRemark);
                            CheckinTime = ReLn.sCheckInTime;

                            if (!string.IsNullOrEmpty(CheckinTime))
                            {
                                // A check-in time equal to the hotel's standard time is blanked,
                                // so only times that differ are shown and compared.
                                CheckinTime = CheckinTime == this.HotelCheckinTime ? "" : CheckinTime;

                                if (CheckinTime.Length > 0 && !string.IsNullOrEmpty(this.HotelCheckinTime))
                                {
                                    // Both times get the same fixed day prefix, so only the time
                                    // of day is compared; 12:00 against a hotel time of 15:00 sets
                                    // fEarlyCheckIn. A time Convert.ToDateTime cannot parse throws
                                    // FormatException and ends the whole Report read.
                                    var xnewCheckInTime = Convert.ToDateTime("2000-01-01 " + CheckinTime.ToString());
                                    var xCheckInTime = Convert.ToDateTime("2000-01-01 " + this.HotelCheckinTime.ToString());
                                    fEarlyCheckIn = xnewCheckInTime < xCheckInTime;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // For a stay, only the operation remark is kept. If reading it
                                // throws, Remark stays null.
                                Remark = ReLn.sOperationRemark;
                                if (Remark == null)
                                    Remark = "";
                            }
                            catch
                            {

                            }
                        }

                        TimeSpan ReservationLength = ReLn.dtEnd - ReLn.dtStart;
                        Int16 ResLength = Convert.ToInt16(ReservationLength.Days + 1);

                        ReservationLength =_Start - ReLn.dtStart;
                        Int16 ResPos = Convert.ToInt16(ReservationLength.Days + 1);
                         
                        // A reservation without an assigned room claims the first room of its sub
                        // item that has no arrival, stay or reservation line yet, by writing its
                        // line id there. That way two unassigned reservations of one sub item take
                        // different rooms. When none is free, RoomId stays 0 for the lookup below.
                        if (RoomId == 0)
                        {
                            // Buscar habitaciones en la lista de activas que coincidan el subitem id y los campos alimentados esten vacios.
                            var Rooms = (from R2 in Report.Rooms.ListOfRooms.Values
                                         where R2.SubItemId == SISubItemId &&
                                         R2.Arrive == null && R2.Stay == null && R2.ReservationLineId == 0
                                         select R2).ToList();

                            if (Rooms.Count > 0)
                            {
                                RoomId = Rooms[0].RoomId;
                                Rooms[0].ReservationLineId = ResLineId;
                            }
                        }

                        // The result is checked for null before use, so a key missing from this
                        // report's room list leaves the reservation without effect.
                        Room R = Report.Rooms[new RoomKey( SISubItemId, RoomId)];
                        if (IfCheckIn)
                        {
                            if (R != null)
                                R.Arrive = true;
                        }
                        else
                        {
                            if (R != null)
                                R.Stay = true;
                        }

                        // Guest counts, remark and check-in details overwrite whatever an earlier
                        // reservation line on the same room wrote.
                        if (R != null)
                        {
                            R.Adults = Adults;
                            R.Children = Childs;
                            R.Infants = Infants;
                            R.Remark = Remark;
                            R.CheckinTime = CheckinTime;
                            R.EarlyCheckin = fEarlyCheckIn;
                        }
                    }//Fin reservaciones activas

                    //Inicio llegas y te vas
                    foreach (var ReLn in (from t in _Datalink.ResLines(_ItemId, _Start.AddDays(-1), _Start.AddDays(-1)) where t.iStatus == 1 && t.iLineStatus == 1 && t.iLineType == 0 select t).ToList())
                    {
                        Int16 SubItemId = ReLn.iItemId;
                        Int32 ResLineId = ReLn.iLineId;
                        Int32 SISubItemId = ReLn.iSubItemId;
                        Int32 RoomId = ReLn.iRoomId;

                        List<Room> Rooms = null;
                        // Lines read for the day before _Start whose end date is that day count as
                        // departures; their room gets Leave and this reservation line id.
                        if (ReLn.dtEnd.Date == _Start.AddDays(-1))
                        {
                            // Without a room id, the first room of the sub item is taken whether
                            // or not it is occupied, and no checkout time is evaluated.
                            if (RoomId == 0)
                                Rooms = (from R2 in Report.Rooms.ListOfRooms.Values
                                         where R2.SubItemId == SISubItemId
                                         select R2).ToList();

                            if (RoomId > 0)
                            {
                                Rooms = new List<Room>();

                                String CheckoutTime = ReLn.sCheckOutTime;

                                Boolean LateCheckout = false;
                                if (!string.IsNullOrEmpty(CheckoutTime))
                                {
                                    // Same rule as check-in: the standard checkout time is
                                    // blanked, and a later time, such as 13:00 against 11:00, sets
                                    // LateCheckout.
                                    CheckoutTime = CheckoutTime == this.HotelCheckoutTime ? string.Empty : CheckoutTime;

                                    if (CheckoutTime.Length > 0 && !string.IsNullOrEmpty(this.HotelCheckoutTime))
                                    {
                                        var xnewCheckOutTime = Convert.ToDateTime("2000-01-01 " + CheckoutTime.ToString());
                                        var xCheckOutTime = Convert.ToDateTime("2000-01-01 " + this.HotelCheckoutTime.ToString());
                                        LateCheckout = xnewCheckOutTime > xCheckOutTime;
                                    }
                                }

                                Room R = Report.Rooms[new RoomKey( SISubItemId, RoomId)];
                                if (R != null)
                                {
                                    R.CheckoutTime = CheckoutTime;
                                    R.LateCheckout = LateCheckout;

                                    Rooms.Add(R);
                                }
                            }

                            // Only the first matching room is marked, and its ReservationLineId is
                            // overwritten even if the arrival pass above had set one.
                            if (Rooms.Count > 0)
                            {
                                Rooms[0].ReservationLineId = ResLineId;
                                Rooms[0].Leave = true;
                            }
                        }
                    }
                }

                #endregion

                #region Auto-Lines // Auto: Reservaciones live, nada en manual
                if (_Period == ePeriod_t.Daily)
                {
                    // With a cache, automatic lines come from CleaningsLines and are checked
                    // against their live reservation line. Without one, dsRoomsAutoCleanings
                    // supplies rows read by column name.
                    if (_Datalink.Cache != null)
                    {
                        foreach (var CleanAuto in (from t in _Datalink.CleaningsLines(_ItemId, _Start) where !t.bManualSched && t.iLineStatus >= 1 && t.iRefType == 0 /* reservacion */ && t.iRefLineId > 0 select t).ToList())
                        {
                            //El filtro es lógico, solo reservaciones activas.
                            var ReLn = _Datalink.ResLine(CleanAuto.iItemId, CleanAuto.iRefLineId);
                            // Only cleaning lines whose reservation still has status 1 and line
                            // status 1 are applied.
                            if (ReLn.iStatus == 1 && ReLn.iLineStatus == 1)
                            {
                                Int16 SubItemId = CleanAuto.iItemId;
                                Int32 RoomId = ReLn.iRoomId;
                                Int16 CleanId = CleanAuto.iCleanId;
                                Int32 ResLineId = ReLn.iLineId;
                                Int32 CleanLineId = CleanAuto.iLineId;
                                Int32 SISubItemId = ReLn.iSubItemId;
                                Int16 Cleaner = Convert.ToInt16(CleanAuto.iServiceWorker);
                                // Line status 2 is read as clean; status 1 passes the filter but
                                // counts as not clean.
                                Boolean Clean = CleanAuto.iLineStatus == 2;
                                String Remark = "";

                                List<Room> Rooms = null;
                                // Room choice runs in three steps. An unassigned reservation uses
                                // the regular room it claimed earlier in this method. Otherwise
                                // the exact room key is used. If neither finds a room, the first
                                // regular room of the sub item is taken.
                                if (RoomId == 0)
                                    Rooms = (from R2 in Report.Rooms.ListOfRooms.Values where R2.ReservationLineId == ResLineId && R2.Type == eCleanRoomType_t.Reg select R2).ToList();
                                else
                                {
                                    Rooms = new List<Room>();
                                    Room R = Report.Rooms[new RoomKey(SISubItemId, RoomId)];
                                    if (R != null)
                                        Rooms.Add(R);
                                }

                                if (Rooms == null || Rooms.Count == 0)
                                    Rooms = (from R2 in Report.Rooms.ListOfRooms.Values where R2.SubItemId == SISubItemId && R2.Type == eCleanRoomType_t.Reg select R2).ToList();

                                Room R1 = null;
                                if (Rooms.Count > 0)
                                    R1 = Rooms[0];

                                if (R1 != null)
                                {
                                    // On a daily report only Dates[0] is touched. When several
                                    // lines hit one room, the longer clean type wins: an existing
                                    // type worth 20 is replaced by a line worth 45 but kept
                                    // against one worth 15. The existing type's time is looked up
                                    // as a regular room (ref type 0).
                                    Int16 TempCleanId = R1.Dates[0].CleanId;
                                    Double CleanTime = 0;
                                    Double TempCleanTime = 0;

                                    if (TempCleanId > 0)
                                        TempCleanTime = GetCleanTime(0, Convert.ToInt16(R1.RoomId), TempCleanId);

                                    CleanTime = GetCleanTime(Convert.ToInt16(R1.Type == eCleanRoomType_t.Reg ? 0 : 1), Convert.ToInt16(R1.RoomId), CleanId);

                                    if (TempCleanId == 0 || (TempCleanId > 0 && CleanTime > TempCleanTime))
                                    {
                                        R1.Dates[0].CleanId = CleanId;
                                        R1.Dates[0].CleaningsLinesLineId = CleanLineId;
                                        // A clean type with no stored time keeps the slot's
                                        // previous time instead of writing 0.
                                        if (CleanTime > 0)
                                            R1.Dates[0].CleanTime = CleanTime;

                                        R1.Cleaner = Cleaner;
                                        // A slot stays clean only if it was clean and also marked
                                        // clean; otherwise the line's own status decides. For
                                        // example, Clean true, IsMarkedClean false and a status 1
                                        // line give false.
                                        R1.Dates[0].Clean = R1.Dates[0].Clean == true && R1.Dates[0].IsMarkedClean == true || Clean;

                                        Int32 iSubItemId = R1.SubItemId;
                                    }

                                    if (Remark.Length > 0)
                                        R1.Remark = Remark;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Convert throws on a DBNull in any numeric or boolean column, which
                        // aborts the whole report.
                        DataSet ds = _Datalink.dsRoomsAutoCleanings(_ItemId, _Start, _End);
                        foreach (DataRow Row in ds.Tables[0].Rows)
                        {
                            Int16 SubItemId =Convert.ToInt16( Row["iItemId"]);
                            Int16 RoomId =Convert.ToInt16( Row["iRoomId"]);
                            Int16 CleanId =Convert.ToInt16( Row["iCleanId"]);
                            Int32 ResLineId =Convert.ToInt32( Row["iReservationsLineId"]);
                            Int32 CleanLineId =Convert.ToInt32( Row["iCleaningsLines_LineId"]);
                            Int32 SISubItemId =Convert.ToInt32( Row["iSubItemId"]);
                            Int16 Cleaner =Convert.ToInt16( Row["iServiceWorker"]);
                            Boolean Clean =Convert.ToBoolean( Row["bIsClean"]);
                            // A non-empty cleaning remark from the row replaces the remark the
                            // reservation passes wrote.
                            String Remark = Row["sCleaningRemark"].ToString();

                            List<Room> Rooms = null;
                            if (RoomId == 0)
                                Rooms = (from R in Report.Rooms.ListOfRooms.Values where R.ReservationLineId == ResLineId && R.Type == eCleanRoomType_t.Reg select R).ToList();
                            else
                            {
                                Rooms = new List<Room>();
                                Room R = Report.Rooms[new RoomKey(SISubItemId, RoomId)];
                                if (R != null)
                                    Rooms.Add(R);
                            }

                            if (Rooms == null || Rooms.Count == 0)
                                Rooms = (from R in Report.Rooms.ListOfRooms.Values where R.SubItemId == SISubItemId && R.Type == eCleanRoomType_t.Reg select R).ToList();

                            Room R1 = null;
                            if (Rooms.Count > 0)
                                R1 = Rooms[0];

                            if (R1 != null)
                            {
                                Int16 TempCleanId = R1.Dates[0].CleanId;
                                Double CleanTime = 0;
                                Double TempCleanTime = 0;

                                if (TempCleanId > 0)
                                    TempCleanTime = GetCleanTime(0, Convert.ToInt16(R1.RoomId), TempCleanId);

                                CleanTime = GetCleanTime(Convert.ToInt16(R1.Type == eCleanRoomType_t.Reg ? 0 : 1), Convert.ToInt16(R1.RoomId), CleanId);

                                if (TempCleanId == 0 || (TempCleanId > 0 && CleanTime > TempCleanTime))
                                {
                                    R1.Dates[0].CleanId = CleanId;
                                    R1.Dates[0].CleaningsLinesLineId = CleanLineId;
                                    if (CleanTime > 0)
                                        R1.Dates[0].CleanTime = CleanTime;

                                    R1.Cleaner = Cleaner;
                                    R1.Dates[0].Clean = R1.Dates[0].Clean == true && R1.Dates[0].IsMarkedClean == true || Clean;

                                    Int32 iSubItemId = R1.SubItemId;
                                }

                                if (Remark.Length > 0)
                                    R1.Remark = Remark;
                            }
                        }
                    }

                    // Activity auto cleanings set the clean type with no longer-time comparison.
                    // Line id and cleaner are set to 0.
                    if (!bShortVersion)
                    {
                        DataSet dsAct = _Datalink.dsActvAutoCleanings(_ItemId, _Start, _End);

                        foreach (DataRow Row in dsAct.Tables[0].Rows)
                        {
                            Int16 SubItemId =Convert.ToInt16( Row["iItemId"]);
                            Int16 RoomId =Convert.ToInt16( Row["iActivityId"]);
                            Int16 CleanId =Convert.ToInt16( Row["iCleanId"]);
                            Int32 CleanLineId = 0;
                            Int16 Cleaner = 0;
                            Boolean Clean = false;
                            List<Room> Rooms = null;

                            // Activities are matched by RoomId and the Actv type only, so the sub
                            // item plays no part; an iActivityId of 0 or less matches nothing.
                            if (RoomId > 0) Rooms = (from R in Report.Rooms.ListOfRooms.Values where R.RoomId == RoomId && R.Type == eCleanRoomType_t.Actv select R).ToList();

                            Room R1 = null;
                            if (Rooms != null && Rooms.Count > 0) R1 = Rooms[0];

                            if (R1 != null)
                            {
                                R1.Dates[0].CleanId = CleanId;
                                R1.Dates[0].CleaningsLinesLineId = CleanLineId;

                                Double CleanTime = GetCleanTime(Convert.ToInt16(R1.Type == eCleanRoomType_t.Reg ? 0 : 1), Convert.ToInt16(R1.RoomId), CleanId);
                                if (CleanTime > 0) R1.Dates[0].CleanTime = CleanTime;

                                R1.Cleaner = Cleaner;
                                R1.Dates[0].CleaningsLinesLineId = CleanLineId;
                                R1.Dates[0].Clean = R1.Dates[0].Clean == true && R1.Dates[0].IsMarkedClean == true || Clean;
                            }
                        }
                    }

                    //Solo si fue marcado en un tiempo limpio por el usuario directamente ejemplo el jefe de lavanderia....
                    foreach (var CleanAuto in (from t in _Datalink.CleaningsLines(_ItemId, _Start) where t.bManualSched && t.iLineStatus >= 1 && t.iCleanId > 0 select t).ToList())
                    {
                        // Manually scheduled lines run last. They overwrite clean type, line id,
                        // cleaner and clean flag without comparing times, so they win over
                        // automatic lines. iRefType 0 targets a regular room and any other value
                        // targets an activity.
                        eCleanRoomType_t Type = CleanAuto.iRefType == 0 ? eCleanRoomType_t.Reg : eCleanRoomType_t.Actv;

                        Int16 SubItemId = CleanAuto.iItemId;
                        Int16 RoomId = CleanAuto.iRoomId;
                        Int16 CleanId = CleanAuto.iCleanId;
                        Int32 CleanLineId = CleanAuto.iLineId;
                        Int16 Cleaner = Convert.ToInt16(CleanAuto.iServiceWorker);
                        Boolean Clean = CleanAuto.iLineStatus == 2;
                        String Remark = "";

                        List<Room> Rooms = null;
                        // Matching ignores the sub item: the first room of the given type with the
                        // same RoomId is used.
                        if (RoomId > 0) Rooms = (from R in Report.Rooms.ListOfRooms.Values where R.RoomId == RoomId && R.Type == Type select R).ToList();

                        Room R1 = null;
                        if (Rooms != null && Rooms.Count > 0) R1 = Rooms[0];

                        if (R1 != null)
                        {
                            R1.Dates[0].CleanId = CleanId;
                            R1.Dates[0].CleaningsLinesLineId = CleanLineId;

                            Double CleanTime = GetCleanTime(Convert.ToInt16(Type == eCleanRoomType_t.Reg ? 0 : 1), Convert.ToInt16(R1.RoomId), CleanId);
                            if (CleanTime > 0) R1.Dates[0].CleanTime = CleanTime;

                            R1.Cleaner = Cleaner;
                            
                            R1.Dates[0].Clean = R1.Dates[0].Clean == true && R1.Dates[0].IsMarkedClean == true || Clean;
                            if (Remark.Length > 0)
                                R1.Remark = Remark;
                        }
                    }
                }
                #endregion
                #region Manual-Lines
                else
                {
                    // For longer periods each row goes into the slot at its date's offset from
                    // _Start; with _Start on day 1, a row dated day 3 lands in Dates[2]. A date
                    // outside _Start.._End gives an index the list lacks and throws
                    // ArgumentOutOfRangeException.
                    DataSet ds = _Datalink.dsRoomsAutoCleanings(_ItemId, _Start, _End);
                    foreach (DataRow Row in ds.Tables[0].Rows)
                    {
                        Int16 RoomId =Convert.ToInt16( Row["iRoomId"]);
                        Int16 SubItemId =Convert.ToInt16( Row["iItemId"]);
                        Int16 CleanId =Convert.ToInt16( Row["iCleanId"]);
                        Int32 ResLineId =Convert.ToInt32( Row["iReservationsLineId"]);
                        Int32 CleanLineId =Convert.ToInt32( Row["iCleaningsLines_LineId"]);
                        Int32 SISubItemId =Convert.ToInt32( Row["iSubItemId"]);
                        Int16 Cleaner =Convert.ToInt16( Row["iServiceWorker"]);
                        Boolean Clean =Convert.ToBoolean( Row["bIsClean"]);
                        DateTime Date =Convert.ToDateTime( Row["dtDate"]);
                        Room R1 = null;

                        // Only rows without a room id are placed here, matched through the
                        // ReservationLineId of a regular room.
                        if (RoomId == 0)
                        {
                            List<Room> Rooms = (from R in Report.Rooms.ListOfRooms.Values where R.ReservationLineId == ResLineId && R.Type == eCleanRoomType_t.Reg select R).ToList();

                            if (Rooms.Count > 0)
                                R1 = Rooms[0];
                        }

                        if (R1 != null)
                        {
                            int Pos = (Date - _Start).Days;

                            Int16 TempCleanId = R1.Dates[Pos].CleanId;
                            Double CleanTime = 0;
                            Double TempCleanTime = 0;

                            if (TempCleanId > 0)
                                TempCleanTime = GetCleanTime(0, Convert.ToInt16(R1.RoomId), TempCleanId);

                            // Unlike the daily pass, both the existing and the new time are looked
                            // up as a regular room.
                            CleanTime = GetCleanTime(0, Convert.ToInt16(R1.RoomId), CleanId);

                            if (TempCleanId == 0 || (TempCleanId > 0 && CleanTime > TempCleanTime))
                            {
                                R1.Dates[Pos].CleanId = CleanId;
                                R1.Dates[Pos].CleaningsLinesLineId = CleanLineId;
                                R1.Dates[Pos].Clean = R1.Dates[Pos].Clean == true && R1.Dates[Pos].IsMarkedClean == true || Clean;

                                if (CleanTime > 0)
                                    R1.Dates[Pos].CleanTime = CleanTime;
                            }
                        }
                    }

                    // The same activity rows are fetched again for every day of the range and
                    // written into each day's slot, so every day carries the activity's clean
                    // type; the clean flag is left as built.
                    for (DateTime Fecha = _Start; Fecha <= _End; Fecha = Fecha.AddDays(1))
                    { 
                        DataSet dsAct = _Datalink.dsActvAutoCleanings(_ItemId, _Start, _End);

                        foreach (DataRow Row in dsAct.Tables[0].Rows)
                        {
                            Int16 SubItemId = Convert.ToInt16(Row["iItemId"]);
                            Int16 RoomId = Convert.ToInt16(Row["iActivityId"]);
                            Int16 CleanId = Convert.ToInt16(Row["iCleanId"]);
                            Int32 CleanLineId = 0;

                            if (RoomId > 0)
                            {
                                List<Room> Rooms = (from R in Report.Rooms.ListOfRooms.Values where R.RoomId == RoomId && R.Type == eCleanRoomType_t.Actv select R).ToList();

                                if (Rooms.Count > 0)
                                {
                                    int Pos = (Fecha - _Start).Days;

                                    Rooms[0].Dates[Pos].CleanId = CleanId;
                                    Rooms[0].Dates[Pos].CleaningsLinesLineId = CleanLineId;

                                    Double CleanTime = GetCleanTime(1, Convert.ToInt16(Rooms[0].RoomId), CleanId);
                                    if (CleanTime > 0) Rooms[0].Dates[Pos].CleanTime = CleanTime;
                                }
                            }
                        }
                    }

                    // Manual rows run last for the period and overwrite the slot for their date
                    // without the clean-time comparison; rows without a room id are skipped.
                    foreach (DataRow Row in _Datalink.dsRoomsManualCleanings(_ItemId, _Start, _End).Tables[0].Rows)
                    {
                        eCleanRoomType_t Type = Convert.ToInt16(Row["iRefType"]) == 0 ? eCleanRoomType_t.Reg : eCleanRoomType_t.Actv;
                        Int16 RoomId = Convert.ToInt16(Row["iRoomId"]);
                        Int16 SubItemId = Convert.ToInt16(Row["iItemId"]);
                        Int16 CleanId = Convert.ToInt16(Row["iCleanId"]);
                        Int32 CleanLineId = Convert.ToInt32(Row["iCleaningsLines_LineId"]);
                        Int16 Cleaner = Convert.ToInt16(Row["iServiceWorker"]);
                        Boolean Clean = Convert.ToBoolean(Row["bIsClean"]);
                        DateTime Date = Convert.ToDateTime(Row["dtDate"]);

                        if (RoomId > 0)
                        {
                            List<Room> Rooms = (from R in Report.Rooms.ListOfRooms.Values where R.RoomId == RoomId && R.Type == Type select R).ToList();

                            if (Rooms.Count > 0)
                            {
                                int Pos = (Date - _Start).Days;

                                Rooms[0].Dates[Pos].CleanId = CleanId;
                                Rooms[0].Dates[Pos].CleaningsLinesLineId = CleanLineId;
                                Rooms[0].Dates[Pos].Clean = Rooms[0].Dates[Pos].Clean == true && Rooms[0].Dates[Pos].IsMarkedClean == true || Clean;

                                Double CleanTime = GetCleanTime(Convert.ToInt16(Type == eCleanRoomType_t.Reg ? 0 : 1), RoomId, CleanId);
                                if (CleanTime > 0)
                                    Rooms[0].Dates[Pos].CleanTime = CleanTime;
                            }
                        }
                    }
                }
                #endregion
                return Report;
            }
        }

        #endregion
        #region Privates
        /// <summary>
        /// Returns the time of the first CleanTimes entry that matches ref type (callers pass 0 for
        /// rooms and 1 for activities), room id and clean type. With no match it returns 0, which
        /// callers treat as no stored time.
        /// </summary>
        private Double GetCleanTime(Int16 RefType, Int16 RoomId, Int16 CleanId)
        {
            var List = (from CT in CleanTimes where CT.RefType == RefType && CT.RoomId == RoomId && CT.CleanId == CleanId select CT).ToList();
            if (List.Count == 0)
                return 0;

            return List[0].Time;
        }

        /// <summary>
        /// Loaded once per instance from RoomsCleanTime, so later changes in the data link are not
        /// seen by this object.
        /// </summary>
        private List<CleanTime> CleanTimes
        {
            get
            {
                if (_CleanTimes == null)
                {
                    _CleanTimes = new List<CleanTime>();
                    foreach (var CT in _Datalink.RoomsCleanTime(_ItemId))
                    {
                        CleanTime Time = new CleanTime();
                        Time.CleanId = CT.iCleanId;
                        // Convert.ToByte throws OverflowException for a ref type outside 0 to 255.
                        Time.RefType = Convert.ToByte(CT.iRefType);
                        Time.RoomId = CT.iRoomId;
                        Time.Time = CT.dTime;

                        _CleanTimes.Add(Time);
                    }
                }

                return _CleanTimes;
            }
        }

        private Boolean MarkCleanRooms
        {
            get
            {
                if (_MarkCleanRooms == null)
                    _MarkCleanRooms = _Datalink.GetParam(_ItemId, "bMarkCleanRooms") == true.ToString();

                return _MarkCleanRooms.Value;
            }
        }

        private List<Tuple<Int16, String>> TypesOfCleanings
        {
            get
            {
                if (_TypesOfCleanings == null)
                {
                    DataSet ds = _Datalink.dsCleanTypes(_ItemId);

                    // Field<Int16> throws InvalidCastException if iCleanId is not stored as a
                    // 16-bit integer, so the column type must match.
                    _TypesOfCleanings = (from CT in ds.Tables[0].AsEnumerable() select new Tuple<Int16, String>(CT.Field<Int16>("iCleanId"), CT.Field<String>("sDesc"))).ToList();
                }

                return _TypesOfCleanings;
            }
        }

        private List<Tuple<Int16, String>> ListOfCleaners
        {
            get
            {
                if (_ListOfCleaners == null)
                {
                    DataSet ds = _Datalink.dsServiceWorkers(_ItemId);

                    // Pairs each worker id with its name. ToCleaner returns the first pair found
                    // for an id.
                    _ListOfCleaners = (from C in ds.Tables[0].AsEnumerable()
                                       select new Tuple<Int16, String>(C.Field<Int16>("iWorkerId"), C.Field<String>("sName"))).ToList();
                }

                return _ListOfCleaners;
            }
        }

        private List<CleningDay> ListOfDays
        {
            get
            {
                // Built fresh on each read, with one entry per day step from _Start while not past
                // _End. With _Start at day 1 10:00 and _End at day 3 08:00, only days 1 and 2 are
                // listed. With _End before _Start the list is empty.
                List<CleningDay> Report = new List<CleningDay>();
                for (DateTime DT = _Start; DT <= _End; DT = DT.AddDays(1))
                    Report.Add(new CleningDay { Date = DT.Date });

                return Report;
            }
        }

        private Rooms ListOfRooms
        {
            get
            {
                // Joins sub items with cleaned rooms and left-joins reception info by room id. A
                // room without reception info gets a fixed placeholder date for each timestamp and
                // last action 0.
                var Items3 = (from SI in SubItems
                              join CR in CleanedRooms on SI.SubItemId equals CR.SubItemId
                              join RRI in RoomsReceptionInfo on CR.RoomId equals RRI.RoomId into GJRRI from LJRRI in GJRRI.DefaultIfEmpty()
                              select new CleaningRoom
                              {
                                  SubItemId = SI.SubItemId,
                                  RoomId = CR.RoomId,
                                  SubItemName = SI.SubItemName,
                                  Dorm = SI.Dorm,
                                  RoomName = CR.Name,
                                  Sort = CR.Sort,
                                  CleanDate = CR.CleanDate,
                                  MarkClean = LJRRI == null ? new DateTime(2001, 1, 1) : LJRRI.MarkClean,
                                  CheckIn = LJRRI == null ? new DateTime(2001, 1, 1) : LJRRI.CheckIn,
                                  CheckOut = LJRRI == null ? new DateTime(2001, 1, 1) : LJRRI.CheckOut,
                                  Clean = CR.Clean,
                                  LastAction = LJRRI == null ? (byte)0 : LJRRI.LastAction
                              }).ToList();

                // On a daily report, rooms that match an active reservation line for _Start with a
                // negative OrderId are dropped. The grouping then collapses identical rows the
                // joins can produce.
                if (_Period == ePeriod_t.Daily)
                {
                    var Items4 = (from Room in Items3
                                  join R in TodayReservations
                                  on new { SubItemId = Room.SubItemId, RoomId = Room.RoomId, Status = (byte)1, LineStatus = (byte)1, Check = true }
                        equals new { SubItemId = (int)R.SubItemId, RoomId = (int)R.RoomId, Status = R.Status, LineStatus = R.LineStatus, Check = (R.OrderId < 0) } into GJR
                                  from LJR in GJR.DefaultIfEmpty()
                                  where LJR == null
                                  select Room).ToList();
                    Items3 = Items4;

                    List<CleaningRoom> Items2 = (from R in Items3
                                                 group R by new
                                                 {
                                                     R.SubItemId,
                                                     R.RoomId,
                                                     R.SubItemName,
                                                     R.Dorm,
                                                     R.RoomName,
                                                     R.Sort,
                                                     R.CleanDate,
                                                     R.MarkClean,
                                                     R.CheckIn,
                                                     R.CheckOut,
                                                     R.Clean,
                                                     R.LastAction
                                                 } into G
                                                 select new CleaningRoom
                                                 {
                                                     SubItemId = G.Key.SubItemId,
                                                     RoomId = G.Key.RoomId,
                                                     SubItemName = G.Key.SubItemName,
                                                     Dorm = G.Key.Dorm,
                                                     RoomName = G.Key.RoomName,
                                                     Sort = G.Key.Sort,
                                                     CleanDate = G.Key.CleanDate,
                                                     MarkClean = G.Key.MarkClean,
                                                     CheckIn = G.Key.CheckIn,
                                                     CheckOut = G.Key.CheckOut,
                                                     Clean = G.Key.Clean,
                                                     LastAction = G.Key.LastAction
                                                 }).ToList();

                    Items3 = Items2;
                }

                List<CleaningRoom> CleaningRooms = (from R in Items3
                                            select
                                            new CleaningRoom
                                            {
                                                SubItemId = R.SubItemId,
                                                RoomId = R.RoomId,
                                                RoomName = R.RoomName,
                                                Dorm = R.Dorm,
                                                SubItemName = R.SubItemName,
                                                Sort = R.Sort,
                                                Clean = !R.Dorm && IsClean(R.LastAction, R.MarkClean, R.CleanDate, R.CheckIn, R.CheckOut, R.Clean, String.Format("{0}-{1}", R.SubItemName, R.RoomName)),
                                                MarkedClean = MarkedClean(R.MarkClean, R.CheckIn, R.CheckOut),
                                                ReservationLineId = 0,
                                                Arrive = false,
                                                Stay = false,
                                                Depart = false,
                                                Night = 0,
                                                OfNights = 0,
                                                Adults = 0,
                                                Children = 0,
                                                Infants = 0,
                                                CleanId = 0
                                            }).ToList();

                List<Room> Items = (from R in CleaningRooms
                                    select
                                        new Room
                                        {
                                            RoomId = R.RoomId,
                                            RoomName = R.RoomName,
                                            SubItemName = R.SubItemName,
                                            Type = eCleanRoomType_t.Reg,
                                            Dates = ListOfRoomDays(R.Clean, 0, R.MarkedClean),
                                            SubItemId = R.SubItemId,
                                            ReservationLineId = 0,
                                            Adults = 0,
                                            Children = 0,
                                            Infants = 0,
                                            Cleaner = 0,
                                            Sort = R.Sort
                                        }).ToList();

                // Activities are merged in and everything is ordered by Sort. ToDictionary throws
                // ArgumentException if two entries share a RoomKey.
                var Result = new Rooms
                {
                    ListOfRooms = (from R in (from R in Items select R).Union(from A in Activities select A) /*Actividades*/ orderby R.Sort select R).ToDictionary(R => new RoomKey(R.SubItemId, R.RoomId))
                };

                return Result;
            }
        }

        private Rooms ListOfRooms_2
        {
            get
            {
                Dictionary<RoomKey, Room> ListOfRooms = new Dictionary<RoomKey, Room>();
                // Rooms come from the room-name table keyed by room id, ordered by sort, sub item
                // and room id, so they are added in display order.
                Dictionary<Int16, bxtblSIRoomsNames> RoomsNames = _Datalink.tblSIRoomsNames(_ItemId, 0);
                var Items = (from t in RoomsNames.Values
                            orderby t.iSort, t.iSubItemId, t.iRoomId select t).ToList();
                
                Dictionary<int, RalteRia.Data.Cache.bxSubItems> dicSubItems = _Datalink.SubItems(_ItemId);

                foreach (var Item in Items)
                {
                    Boolean ifAdd = false;
                    if (_ItemBranchId == 0)
                        ifAdd = true;
                    else
                        ifAdd = dicSubItems[Item.iSubItemId].iItemBranchId == _ItemBranchId;

                    if (ifAdd)
                    {
                        Room Room = new Room();
                        Room.RoomId = Item.iRoomId;
                        Room.SubItemId = Item.iSubItemId;
                        Room.RoomName = Item.sRoomName;

                        Room.Dates = ListOfRoomDays(Item.bClean, 0, true);

                        // Only the first slot takes the table's clean type; later days keep clean
                        // type 0.
                        Room.Dates[0].Clean = Item.bClean;
                        Room.Dates[0].CleanId = Item.iCleanId;

                        ListOfRooms.Add(new RoomKey(Room.SubItemId, Room.RoomId), Room);
                    }
                }

                //Reservaciones, { checkin -> checkout } (dias de ocupacion), check-in, out
                Dictionary<Int16, bxtblSIRoomsNames> Dictionary = _Datalink.tblSIRoomsNames(_ItemId, 0);

                // Reception info refines the first slot's clean flag, and only for rooms already
                // in the list.
                foreach (RoomReceptionInfo CheckInOut in RoomsReceptionInfo)
                    if (Dictionary.ContainsKey(CheckInOut.RoomId) && ListOfRooms.ContainsKey(new RoomKey( Dictionary[CheckInOut.RoomId].iSubItemId, CheckInOut.RoomId)))
                    {
                        Room Room = ListOfRooms[new RoomKey(Dictionary[CheckInOut.RoomId].iSubItemId, CheckInOut.RoomId)];
                        bxtblSIRoomsNames RoomName = RoomsNames[CheckInOut.RoomId];

                        // Rules in order: action 90 with a mark-clean time after the clean date,
                        // check-in and check-out means clean. Action 9 with a checkout in the last
                        // seven days after the clean date means dirty. Action 91 marked after the
                        // clean date means dirty. Anything else keeps the table's flag. Action 9,
                        // checkout two days ago, clean date three days ago: dirty.
                        if (CheckInOut.LastAction == 90 && CheckInOut.MarkClean > RoomName.dtCleanDate && CheckInOut.MarkClean > CheckInOut.CheckIn && CheckInOut.MarkClean > CheckInOut.CheckOut)
                            Room.Dates[0].Clean = true;
                        else
                            if (CheckInOut.LastAction == 9 && CheckInOut.CheckOut > DateTime.Today.AddDays(-7) && CheckInOut.CheckOut > RoomName.dtCleanDate)
                            Room.Dates[0].Clean = false;
                        else
                            if (CheckInOut.LastAction == 91 && CheckInOut.MarkClean > RoomName.dtCleanDate)
                            Room.Dates[0].Clean = false;
                        else
                            Room.Dates[0].Clean = RoomName.bClean;

                        Boolean bMarkedClean = false;
                        // Marked clean means the mark-clean time is later than both the last
                        // check-in and the last check-out.
                        bMarkedClean = CheckInOut.MarkClean > CheckInOut.CheckIn && CheckInOut.MarkClean > CheckInOut.CheckOut;

                        Room.Dates[0].IsMarkedClean = bMarkedClean;
                    }

                // Activities share the key space with rooms; Add throws ArgumentException if an
                // activity's key equals a room's key or another activity's key.
                foreach (Room A in Activities)
                    ListOfRooms.Add(new RoomKey(A.SubItemId, A.RoomId), A);

                return new Rooms { ListOfRooms = ListOfRooms };
            }
        }

        /// <summary>
        /// Creates one RoomDate per entry of ListOfDays with the given flags, clean type 0 and time
        /// 0; the date is stored as a short date string in the current culture.
        /// </summary>
        private List<RoomDate> ListOfRoomDays(Boolean? Clean, Double CleanTime, Boolean? IsMarkedClean)
        {
            List<RoomDate> Days = new List<RoomDate>();

            foreach (CleningDay Day in ListOfDays)
                Days.Add(new RoomDate { Date = Day.Date.ToShortDateString(), Clean = Clean, CleanId = 0, CleaningsLinesLineId = 0, CleanTime = 0, IsMarkedClean=IsMarkedClean });

            return Days;
        }

        private Boolean IsClean(Byte LastAction, DateTime MarkClean, DateTime CleanDate, DateTime CheckIn, DateTime CheckOut, Boolean? Clean, String Debug)
        {
            // Order matters: a room marked clean after its clean date, last check-in and last
            // check-out counts as clean even when Clean is null; only after that check does null
            // mean not clean.
            if (LastAction == 90 && MarkClean > CleanDate && MarkClean > CheckIn && MarkClean > CheckOut)
                return true;

            if (Clean == null) return false;
                

            // A checkout after the last cleaning (action 9) or a mark after it (action 91) makes
            // the room dirty; otherwise the stored flag is returned.
            if (LastAction == 9 && CheckOut > CleanDate) return false;
            if (LastAction == 91 && MarkClean > CleanDate) return false;

            return (Boolean)Clean;
        }

        private Boolean MarkedClean(DateTime MarkClean, DateTime CheckIn, DateTime CheckOut)
        {
            // Both comparisons are strict, so equal times do not count as marked clean.
            if (MarkClean > CheckIn && MarkClean > CheckOut)
                return true;

            return false;
        }

        private List<RoomName> CleanedRooms
        {
            get
            {
                // With marking on, the last week's cleaning lines are applied to the cached
                // RoomNames in list order. A line dated on or after the room's CleanDate replaces
                // flag, date and type, so the newest line wins and an older one seen later is
                // ignored. The changes stay in the cache across calls.
                if (MarkCleanRooms)
                    foreach (CleanLine CleanLine in CleanLines)
                        foreach (RoomName RoomName in RoomNames)
                            if (RoomName.RoomId == CleanLine.RoomId && RoomName.CleanDate <= CleanLine.Date)
                            {
                                // Line status 2 sets clean; status 1 sets not clean.
                                RoomName.Clean = CleanLine.LineStatus == 2;
                                RoomName.CleanDate = CleanLine.Date;
                                RoomName.CleanId = Convert.ToInt16(CleanLine.CleanId);
                            }

                return RoomNames;
            }
        }

        private List<RoomName> RoomNames
        {
            get
            {
                if (_RoomNames == null)
                {
                    _RoomNames = new List<RoomName>();
                    // Uses the same branch rule as ListOfRooms_2: branch 0 keeps every room, and
                    // any other value compares the sub item's iItemBranchId.
                    var Items = (from t in _Datalink.tblSIRoomsNames(_ItemId, 0).Values select t).ToList();
                    Dictionary<int, RalteRia.Data.Cache.bxSubItems> dicSubItems = _Datalink.SubItems(_ItemId);

                    foreach (var Item in Items)
                    {
                        Boolean ifAdd = false;
                        if (_ItemBranchId == 0)
                            ifAdd = true;
                        else
                            ifAdd = dicSubItems[Item.iSubItemId].iItemBranchId == _ItemBranchId;

                        if (ifAdd)
                        {
                            RoomName Rm = new RoomName();
                            Rm.SubItemId = Item.iSubItemId;
                            Rm.RoomId = Item.iRoomId;
                            Rm.Clean = Item.bClean;
                            Rm.Name = Item.sRoomName;
                            // Convert.ToByte throws OverflowException for a sort value above 255.
                            Rm.Sort = Convert.ToByte(Item.iSort);
                            _RoomNames.Add(Rm);
                        }
                    }
                }

                return _RoomNames;
            }
        }

        private List<CleanLine> CleanLines
        {
            get
            {
                // Reads a fresh list on every access: lines dated from seven days before today
                // through today that name a room, have status 1 or more and carry a clean type.
                var Items = (from t in _Datalink.CleaningsLines(_ItemId, DateTime.Today.AddDays(-7), DateTime.Today) where t.iRoomId > 0 && t.iLineStatus >= 1 && t.iCleanId > 0 select t).ToList();
                List<CleanLine> Lines = new List<CleanLine>();

                foreach (var Item in Items)
                {
                    CleanLine Line = new CleanLine();
                    Line.RoomId = Item.iRoomId;
                    Line.CleanId = Item.iCleanId;
                    Line.LineStatus = (byte)Item.iLineStatus;
                    Line.Date = Item.dtDate;

                    Lines.Add(Line);
                }

                return Lines;
            }
        }

        private List<SubItem> SubItems
        {
            get
            {
                Dictionary<int, RalteRia.Data.Cache.bxSubItems> dicSubItems = _Datalink.SubItems(_ItemId);

                List<RalteRia.Data.Cache.bxSubItems> subItems = (from t in dicSubItems.Values select t).ToList();

                // A branch id above 0 keeps only that branch's sub items; otherwise all sub items
                // of the item are returned.
                if (_ItemBranchId > 0)
                    subItems = (from t in subItems where t.iItemBranchId == _ItemBranchId select t).ToList();

                List<SubItem> SubItems = new List<SubItem>();

                foreach (var Item in subItems)
                {
                    SubItem set = new SubItem();
                    set.SubItemId = Item.iSubItemId;
                    set.SubItemName = Item.sName;
                    set.Dorm = Item.bDorm;
                    SubItems.Add(set);
                }

                return SubItems;
            }
        }
 
        private List<RoomReceptionInfo> RoomsReceptionInfo
        {
            get
            {
                // Not cached, so each access calls the data link again. Convert.ToByte on the last
                // action throws OverflowException above 255.
                var Items = _Datalink.RoomReceptionInfo(_ItemId);
                RoomReceptionInfo set;
                List<RoomReceptionInfo> Infos = new List<RoomReceptionInfo>();

                foreach (var t in Items)
                {
                    set = new RoomReceptionInfo();
                    set.CheckIn = t.dtCheckIn;
                    set.CheckOut = t.dtCheckOut;
                    set.LastAction = Convert.ToByte(t.iLastAction);
                    set.MarkClean = t.dtMarkClean;
                    set.RoomId = t.iRoomId;

                    Infos.Add(set);
                }
                return Infos;
            }
        }

        private List<Reservation> TodayReservations
        {
            get
            {
                // Empty for any non-daily period. SubItemId goes through Convert.ToByte, so a sub
                // item id above 255 throws OverflowException.
                if (_Period == ePeriod_t.Daily)
                {
                    var Items = (from t in _Datalink.ResLines(_ItemId, _Start, _Start) where t.iStatus == 1 && t.iLineStatus == 1 && t.iLineType == 0 select t).ToList();

                    List<Reservation> Reservations = new List<Reservation>();
                    foreach (var Item in Items)
                    {
                        Reservation res = new Reservation();
                        res.ItemId = Item.iItemId;
                        res.LineStatus = Convert.ToByte(Item.iLineStatus);
                        res.OrderId = Item.iOrderId;
                        res.RoomId = Item.iRoomId;
                        res.Status = Convert.ToByte(Item.iStatus);
                        res.SubItemId = Convert.ToByte(Item.iSubItemId);
                        Reservations.Add(res);
                    }

                    return Reservations;
                }

                return new List<Reservation>();
            }
        }

        private List<Room> Activities
        {
            get
            {
                if (_Activities == null)
                {
                    // Only activity types with a default clean type become entries, typed Actv
                    // with every day clean and marked clean. The list is cached, so each Report
                    // read reuses the same Room objects.
                    var Items = (from t in _Datalink.ActivitiesTypes(_ItemId).Values where t.iDefaultCleanId > 0 select t).ToList();
                    List<Room> Rooms = new List<Room>();
                    foreach (var Item in Items)
                    {
                        Room A = new Room();
                        A.Type = eCleanRoomType_t.Actv;
                        A.RoomId = Item.iActivityId;
                        A.SubItemName = Item.sDesc;
                        A.Dates = ListOfRoomDays(true, 0, true);

                        Rooms.Add(A);
                    }
                    _Activities = Rooms;
                }

                return _Activities;
            }
        }

        /// <summary>
        /// Returns the description of the first clean type with that id, or null when there is
        /// none.
        /// </summary>
        public String ToCleanDesc(Int16 Id)
        {
            var Items = (from T in TypesOfCleanings where T.Item1 == Id select T).ToList();
            if (Items == null || Items.Count == 0)
            {
                return null;
            }
            return Items[0].Item2;
        }

        /// <summary>
        /// Returns the name of the first worker with that id, or null when there is none.
        /// </summary>
        public String ToCleaner(Int16 Id)
        {
            var Items = (from C in ListOfCleaners where C.Item1 == Id select C).ToList();
            if (Items == null || Items.Count == 0)
            {
                return null;
            }
            return Items[0].Item2;
        }

        private string HotelCheckinTime
        {
            get
            {
                if (_HotelCheckinTime == null)
                {
                    // Read once. A missing parameter or value becomes an empty string, which skips
                    // the early check-in comparison but still lets a guest's time be shown.
                    var myParam = _Datalink.Params(_ItemId, "CheckInTime");

                    _HotelCheckinTime = myParam != null && myParam.sValue != null ? myParam.sValue : string.Empty;
                }

                return _HotelCheckinTime;
            }
        }

        private string HotelCheckoutTime
        {
            get
            {
                if (_HotelCheckoutTime == null)
                {
                    // Read once and defaulted the same way as HotelCheckinTime; an empty value
                    // skips the late checkout comparison.
                    var myParam = _Datalink.Params(_ItemId, "CheckOutTime");

                    _HotelCheckoutTime = myParam != null && myParam.sValue != null ? myParam.sValue : string.Empty;
                }

                return _HotelCheckoutTime;
            }
        }
        #endregion
    }
}
