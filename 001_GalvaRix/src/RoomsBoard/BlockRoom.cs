/*
 * Moves, splits or removes the room assigned to one reservation line, and builds the room list
 * offered for that choice. Click checks permission, loads the line, works out check-in and
 * check-out times, and limits the period to today when the stay has already begun. It then hands
 * this instance to User.SelectRoom and runs offline or online Data calls to split, move, merge or
 * unblock the line. Rooms is built and cached on first read from Date and CheckOut, so Click sets
 * both before SelectRoom is called.
 */
using RalteRia.Data.Cache;
using RalteRia.Data.Entity;
using RalteRia.Data.Types;

using GalvaRix.VacancyEngine;

using EldeTro;
using EldeTro.Cache;

using System;
using System.Collections.Generic;
using System.Linq;

using SubItemRoom = EldeTro.Cache.bxtblSIRoomsNames;
using eUserPermission_t = EldeTro.eUserPermission_t;

namespace GalvaRix.RoomsBoard
{
    /// <summary>
    /// Holds the inputs and results of one room assignment. Callers set Permission, User, Data,
    /// ItemId, OrderId and ReservationsLineId before Click. Click fills Date, CheckOut,
    /// PrevSubItemId, PrevRoomId, NewRoomId and ResLineId, and after an online split also
    /// SplitRoom_ReservationsLineId.
    /// </summary>
    public class BlockRoom
    {
        /// <summary>
        /// Null until Rooms is first read, then reused. Nothing in this class clears it, so later
        /// changes to Date or CheckOut do not rebuild the list.
        /// </summary>
        private List<RoomType> _Rooms;

        /// <summary>
        /// Only ReadOnly is tested, and it stops Click before any data is read.
        /// </summary>
        public eUserPermission_t Permission { get; set; }

        /// <summary>
        /// Supplies the messages (Inform, YesNo, Alert, Translate), the room choice, the app mode,
        /// license bits, the current user id and Replicate.
        /// </summary>
        public IBlockRoom User { get; set; }

        /// <summary>
        /// Source of reservation lines, rooms, parameters and the offline and online move, split,
        /// merge and cleaning calls.
        /// </summary>
        public BCDBInterface Data { get; set; }

        /// <summary>
        /// Set only after an online split, to the line id that SplitRoom_OnLine returned.
        /// </summary>
        public int SplitRoom_ReservationsLineId { get; set; }
        public short ItemId { get; set; }

        /// <summary>
        /// Click keeps only the non-canceled line whose iLineId equals this value.
        /// </summary>
        public int ReservationsLineId { get; set; }

        public int OrderId { get; set; }

        /// <summary>
        /// Start of the period used for the vacancy check. It is the stay start with check-in time,
        /// or today at midnight when the stay began earlier. MarkCleanRooms also compares it with
        /// today.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Day after the line's last day, combined with the check-out time. It is the end of the
        /// vacancy period and is passed to the online move by line id.
        /// </summary>
        public DateTime CheckOut { get; set; }

        /// <summary>
        /// Taken from the matched line before any change, and compared with the user's choice.
        /// </summary>
        public int PrevSubItemId { get; set; }

        /// <summary>
        /// Zero means the line had no room. That enables the free-room check before a split and
        /// lets Rooms skip marking it.
        /// </summary>
        public int PrevRoomId { get; set; }

        public int NewRoomId { get; set; }

        /// <summary>
        /// Passed into the split and move calls, then replaced by the iResLineId of the resulting
        /// line.
        /// </summary>
        public int ResLineId { get; set; }

        /// <summary>
        /// Returns true only when a move, split or unblock produces a positive line id. Read-only
        /// access, a cancelled selection, an unchanged choice or a declined removal return false.
        /// For example, picking the same sub item and room makes no Data call.
        /// </summary>
        public bool Click()
        {
            if (this.Permission == eUserPermission_t.ReadOnly)
            {
                this.User.Inform(this.User.Translate("Access denied"));
                return false;
            }

            int iNewLineId = 0;
            // Provisional value, replaced below before SelectRoom receives this instance.
            this.Date = dt.Now();

            DateTime dtStart, dtEnd, dtStart2;

            bool bDayUse = false;

            this.NewRoomId = 0;

            short iPrevCurrentNumber = 0;
            short iCurrentNumber = 0;
            // Loads every line of the order and keeps the requested non-canceled line. Only L[0]
            // is read afterwards, so at least one line must match or indexing throws.
            List<bxReservations> L = this.Data.ResLines(ItemId, this.OrderId, (short)0);
            L = L.Where(x => x.iLineId == this.ReservationsLineId && x.iLineStatus == (short)RalteRia.Data.eResLineStatus.Line_Not_Canceled).ToList();
            this.PrevSubItemId = 0;
            this.PrevRoomId = 0;

            this.CheckOut = Convert.ToDateTime("2001-01-01");

            this.PrevSubItemId = L[0].iSubItemId;
            this.PrevRoomId = L[0].iRoomId;

            dtStart = dtStart2 = dtEnd = L[0].dtStart;
            dtEnd = L[0].dtEnd;

            // Inclusive day count. Start on day 10 and end on day 12 give (12-10)+1 = 3.
            // iPrevCurrentNumber keeps this full count for the online whole-line move.
            iPrevCurrentNumber = iCurrentNumber = (short)((dtEnd - dtStart).Days + 1);

            // An end before the start sends the line to the day-use move calls below instead of
            // the normal move.
            bDayUse = dtEnd < dtStart;

            string sCheckInTime = string.Empty;

            // An empty text or a failed read, such as a null string on Length, falls back to the
            // item's default check-in time.
            try
            {
                sCheckInTime = L[ 0 ].sCheckInTime;
                if (sCheckInTime.Length == 0)
                {
                    sCheckInTime = this.Data.sCheckInTime_Default(this.ItemId);
                }
            }
            catch
            {
                sCheckInTime = this.Data.sCheckInTime_Default(this.ItemId);
            }

            string sCheckOutTime = string.Empty;

            // Same fallback for check-out time as for check-in.
            try
            {
                sCheckOutTime = L[0].sCheckOutTime;
                if (sCheckOutTime.Length == 0)
                {
                    sCheckOutTime = this.Data.sCheckOutTime_Default(this.ItemId);
                }
            }
            catch
            {
                sCheckOutTime = this.Data.sCheckOutTime_Default(this.ItemId);
            }

            try
            {
                // Date part and time text are joined and parsed with the current culture. If
                // parsing fails, the line's own start is kept.
                dtStart = dtStart2 = Convert.ToDateTime(dtStart.ToShortDateString() + " " + sCheckInTime);
            }
            catch
            {
                dtStart = dtStart2 = L[0].dtStart;
            }

            try
            {
                // The day after dtEnd is used because dtEnd is the last night. An end on day 12
                // with time 11:00 gives day 13 at 11:00. The fallback parse with the default time
                // has no guard.
                this.CheckOut = Convert.ToDateTime(dtEnd.AddDays(1).ToShortDateString() + " " + sCheckOutTime);
            }
            catch
            {
                this.CheckOut = Convert.ToDateTime(dtEnd.AddDays(1).ToShortDateString() + " " + this.Data.sCheckOutTime_Default(this.ItemId));
            }

            DateTime dtSystemToday;

            dtSystemToday = dt.Now();
            // Formatting to yyyy-MM-dd and parsing again keeps today's date at midnight.
            DateTime dtSystemTodayOnly = Convert.ToDateTime(dtSystemToday.ToString("yyyy-MM-dd"));

            // The stay has already begun, so the period starts today and only the remaining days
            // are counted. Start day 10, end day 12 and today day 11 give (12-11)+1 = 2.
            if (dtStart < dtSystemTodayOnly)
            {
                this.Date = dtSystemTodayOnly;
                iCurrentNumber = Convert.ToInt16((dtEnd - dtSystemTodayOnly).Days + 1);
            }
            else
            {
                this.Date = dtStart;
            }

            Tuple<bool, int, short> BlockRoomResult;
            int iNewSubItemId;

            // This instance is passed in, so the picker can read Date, CheckOut, PrevRoomId and
            // Rooms. Item1 false means no choice, and Click returns false. Item2 is the sub item
            // and Item3 the room, where 0 means no room.
            BlockRoomResult = this.User.SelectRoom(this);
            if (BlockRoomResult.Item1)
            {
                iNewSubItemId = BlockRoomResult.Item2;
                short iNewRoomId = BlockRoomResult.Item3;

                this.NewRoomId = iNewRoomId;

                bool bRoomChanged = true;

                // If neither sub item nor room changed, nothing is written.
                if (iNewSubItemId != PrevSubItemId || iNewRoomId != PrevRoomId)
                {
                    // Change inlay
                    if (iNewSubItemId != PrevSubItemId)
                    {
                        bRoomChanged = false;
                        bRoomChanged = true;
                    }
                    // Change room
                    else if (iNewRoomId != PrevRoomId && PrevRoomId > 0)
                    {
                        bRoomChanged = false;

                        // Move to empty room
                        if (iNewRoomId > 0)
                        {
                            bRoomChanged = true;
                        }
                        // Delete room
                        else if (this.User.YesNo(string.Format("{0} {1}?", this.User.Translate("Remove"), this.User.Translate("Inlay"))))
                        {
                            bRoomChanged = true;
                        }
                    }

                    if (bRoomChanged)
                    {
                        int iNewLineId2 = 0;
                        // Split path: the stay started before today, still runs today and a real
                        // room was chosen. The part from today onward moves and the earlier days
                        // stay where they were.
                        if (dtStart < dtSystemTodayOnly && dtSystemTodayOnly <= dtEnd && iNewRoomId > 0)
                        {
                            TimeSpan X = dtEnd - dtSystemTodayOnly;
                            iCurrentNumber = Convert.ToInt16(X.Days + 1);

                            if (this.User.AppMode == AppMode.OffLine)
                            {
                                // Offline, the line being moved is also the first half of any
                                // split.
                                iNewLineId2 = ReservationsLineId;

                                bool bStartIsSysToday = false;
                                // Only for a line with no room. Each day from the start up to
                                // yesterday is checked for a non-canceled STAY line in the chosen
                                // room. The loop stops at the first occupied day. Start day 10 and
                                // today day 12 check days 10 and 11. A line that had a room always
                                // splits.
                                if (this.PrevRoomId == 0)
                                {
                                    bStartIsSysToday = true;

                                    for (DateTime i = dtStart; bStartIsSysToday && i < dtSystemTodayOnly; i = i.AddDays(1))
                                    {
                                        List<bxReservations> R = this.Data.ResLines(this.ItemId, i, i);
                                        R = R.Where(x => x.iRoomId == iNewRoomId && x.iLineType == (short)eDayLineType.STAY && x.iLineStatus == (short)RalteRia.Data.eResLineStatus.Line_Not_Canceled).ToList();

                                        bStartIsSysToday = R.Count == 0;
                                    }
                                }

                                if (bStartIsSysToday)
                                {
                                    // The selected room is empty occupancy so replaces it instead of splitting
                                    bxReservations LL = this.Data.ResLine(this.ItemId, iNewLineId2);

                                    this.ResLineId = LL.iResLineId;
                                    // Moves the line from today with the remaining day count. The
                                    // last argument tests the IS_ERP_LITE bit in User.License.
                                    // Execution then continues to the block below, which calls
                                    // MoveRoom_OffLine again on the returned line.
                                    iNewLineId = this.Data.MoveRoom_OffLine(this.ItemId, iNewLineId2, OrderId, PrevSubItemId, ResLineId, dtSystemTodayOnly, iNewSubItemId, Convert.ToInt16(iNewRoomId), dtSystemTodayOnly, iCurrentNumber, (this.User.License & Convert.ToInt32(eLicenseType_t.IS_ERP_LITE)) > 0);
                                    this.Data.SchedAutoRoomCleanings_OffLine(this.ItemId, iNewLineId);
                                }
                                else
                                {
                                    // Splits at today. Cleanings are rescheduled for both the
                                    // original line and the new one.
                                    iNewLineId = this.Data.SplitRoom_OffLine(this.ItemId, OrderId, PrevSubItemId, ResLineId, dtStart, iCurrentNumber, (short)ResLineId, dtSystemTodayOnly);

                                    this.Data.SchedAutoRoomCleanings_OffLine(this.ItemId, iNewLineId2);
                                    this.Data.SchedAutoRoomCleanings_OffLine(this.ItemId, iNewLineId);
                                }
                            }
                            else
                            {
                                bool bStartIsSysToday = false;
                                if (this.PrevRoomId == 0)
                                {
                                    bStartIsSysToday = true;
                                    for (DateTime i = dtStart; bStartIsSysToday && i < dtSystemTodayOnly; i = i.AddDays(1))
                                    {
                                        List<bxReservations> R = this.Data.ResLines(this.ItemId, i, i);
                                        R = R.Where(x => x.iRoomId == iNewRoomId && x.iLineType == (short)eDayLineType.STAY && x.iLineStatus == (short)RalteRia.Data.eResLineStatus.Line_Not_Canceled).ToList();

                                        bStartIsSysToday = R.Count == 0;
                                    }
                                }

                                if (bStartIsSysToday)
                                {
                                    // No split needed online: the whole line moves from its
                                    // original start with its full day count. Returning here skips
                                    // replication, the status update and the day-use handling
                                    // below.
                                    iCurrentNumber = iPrevCurrentNumber;

                                    iNewLineId = this.Data.MoveRoom_OnLine(this.ItemId, this.User.CurrentUserId, ReservationsLineId, iNewSubItemId, iNewRoomId, dtStart, iPrevCurrentNumber, (this.User.License & Convert.ToInt32(eLicenseType_t.IS_ERP_LITE)) > 0);

                                    return iNewLineId > 0;
                                }
                                else
                                {
                                    // split room
                                    iNewLineId = this.Data.SplitRoom_OnLine(this.ItemId, ReservationsLineId, this.User.CurrentUserId, (short)eOrderLineType_t.Reservation, OrderId, PrevSubItemId, (short)ResLineId, dtStart, iNewRoomId, iCurrentNumber, dtSystemTodayOnly);
                                    this.SplitRoom_ReservationsLineId = iNewLineId;
                                }
                            }

                            // Second stage: the line covering today onward is moved into the
                            // chosen room.
                            if (iNewLineId > 0)
                            {
                                if (this.User.AppMode == AppMode.OffLine)
                                {
                                    // ResLineId is refreshed from the split line first, because
                                    // MoveRoom_OffLine takes it as input.
                                    this.ResLineId = this.Data.ResLine(this.ItemId, iNewLineId).iResLineId;

                                    iNewLineId = this.Data.MoveRoom_OffLine(this.ItemId, iNewLineId, OrderId, PrevSubItemId, ResLineId, dtSystemTodayOnly, iNewSubItemId, Convert.ToInt16(iNewRoomId), dtSystemTodayOnly, iCurrentNumber, (this.User.License & Convert.ToInt32(eLicenseType_t.IS_ERP_LITE)) > 0);
                                    if (iNewLineId > 0) // 04/03/2015 added to avoid fatal error when pressing two on the same checkout
                                    {
                                        // Cleanings are scheduled for the first half and for the
                                        // moved line.
                                        this.Data.SchedAutoRoomCleanings_OffLine(this.ItemId, iNewLineId2);
                                        this.Data.SchedAutoRoomCleanings_OffLine(this.ItemId, iNewLineId);
                                    }
                                }
                                else
                                {
                                    // Moves the split part from today with the remaining day
                                    // count. Replicate runs only when the move returned a positive
                                    // id.
                                    iNewLineId = this.Data.MoveRoom_OnLine(this.ItemId, this.User.CurrentUserId, iNewLineId, iNewSubItemId, Convert.ToInt16(iNewRoomId), dtSystemTodayOnly, iCurrentNumber, (this.User.License & Convert.ToInt32(eLicenseType_t.IS_ERP_LITE)) > 0);

                                    if (iNewLineId > 0)
                                    {
                                        this.User.Replicate();
                                    }

                                    this.ResLineId = this.Data.ResLine(this.ItemId, iNewLineId).iResLineId;
                                }

                                if (iNewLineId > 0)
                                {
                                    // The moved line's reception status is applied again through
                                    // RoomStatus and then passed to DynamicCheckInOutDayUse, which
                                    // shares this Data and User.
                                    short iRoomStatus = this.Data.ResLine(this.ItemId, iNewLineId).iRoomStatus;

                                    GalvaRix.RoomStatus oRoomStatus = new GalvaRix.RoomStatus(this.Data);
                                    oRoomStatus.SetRoomReceptionStatus(this.ItemId, iNewLineId, (eRoomReceptionStatus_t)iRoomStatus);

                                    var dayUse = new DynamicCheckInOutDayUse();
                                    dayUse.Data = this.Data;
                                    dayUse.User = this.User;
                                    dayUse.Handle(this.ItemId, iNewLineId, (eRoomReceptionStatus_t)iRoomStatus);
                                }
                            }
                        }
                        // Day Use
                        else
                        {
                            // Despite the heading, this branch takes every change not split above:
                            // stays starting today or later, stays that have ended, removals with
                            // room 0, and day-use lines.
                            if (this.User.AppMode == AppMode.OffLine)
                            {
                                if (bDayUse)
                                {
                                    // A day-use line is moved by its line id alone, with no dates
                                    // or day count.
                                    iNewLineId = L[0].iLineId;
                                    iNewLineId = this.Data.MoveDayUseRoom_OffLine(this.ItemId, iNewLineId, iNewSubItemId, Convert.ToInt16(iNewRoomId));
                                }
                                else
                                {
                                    // The whole line moves from dtStart. iCurrentNumber is the
                                    // remaining count when the stay began before today.
                                    iNewLineId = this.Data.MoveRoom_OffLine(this.ItemId, ReservationsLineId, OrderId, PrevSubItemId, this.ResLineId, dtStart, iNewSubItemId, Convert.ToInt16(iNewRoomId), dtStart, iCurrentNumber, (this.User.LicenseType & Convert.ToInt32(eLicenseType_t.IS_ERP_LITE)) > 0);
                                }

                                int iNewId = 0;
                                if (iNewLineId > 0)
                                {
                                    this.Data.SchedAutoRoomCleanings_OffLine(this.ItemId, iNewLineId);

                                    if (!bDayUse)
                                    {
                                        // After a normal move, a merge with a neighbouring line is
                                        // tried. A positive result replaces the line id, so
                                        // ResLineId then points at the merged line.
                                        iNewId = this.Data.TryMergeRoom_OffLine(this.ItemId, iNewLineId);
                                    }
                                }

                                if (iNewId > 0)
                                {
                                    iNewLineId = iNewId;
                                }

                                this.ResLineId = this.Data.ResLine(this.ItemId, iNewLineId).iResLineId;
                            }
                            else
                            {
                                if (bDayUse)
                                {
                                    iNewLineId = L[0].iLineId;
                                    iNewLineId = this.Data.MoveDayUseRoom_RoomOnly_OnLine(this.ItemId, iNewLineId, iNewSubItemId, Convert.ToInt16(iNewRoomId), (this.User.LicenseType & Convert.ToInt32(eLicenseType_t.IS_ERP_LITE)) > 0, this.User.CurrentUserId);
                                }
                                else
                                {
                                    // verificar se no horario de checkout/checkin nao tera conflito, limitando o join, porem ai vai lancar um erro de new room requested ao inves de manual
                                    // mas acho ok assim

                                    if (iNewSubItemId == PrevSubItemId)
                                    {
                                        // Same sub item with room 0 removes the room block, which
                                        // the user has already confirmed.
                                        if (iNewRoomId == 0)
                                        {
                                            iNewLineId = this.Data.RemRoomBlock_OnLine(this.ItemId, this.User.CurrentUserId, this.ReservationsLineId, (this.User.LicenseType & Convert.ToInt32(eLicenseType_t.IS_ERP_LITE)) > 0);
                                        }
                                        else
                                        {
                                            // Moves by line id over the timed period from dtStart2
                                            // (start plus check-in time) to CheckOut.
                                            iNewLineId = this.Data.MoveRoom_ByLineId2_OnLine(this.ItemId, this.User.CurrentUserId, ReservationsLineId, iNewSubItemId, iNewRoomId, dtStart2, this.CheckOut, (this.User.LicenseType & Convert.ToInt32(eLicenseType_t.IS_ERP_LITE)) > 0);
                                        }

                                        if (iNewLineId > 0)
                                        {
                                            this.User.Replicate();

                                            // On success the cached entry for the moved line is
                                            // flagged through MarkDirty after replication.
                                            this.Data.Cache.ResLines.MarkDirty(this.ItemId, ReservationsLineId, (short)RalteRia.Data.eResLineStatus.Line_Not_Canceled, Convert.ToDateTime("2001-01-01"), Convert.ToDateTime("2001-01-01"));
                                        }
                                        else
                                        {
                                            this.User.Alert(this.User.Translate(45) + "\n" + this.User.Translate(396));
                                        }
                                    }
                                    else
                                    {
                                        // A different sub item uses the same timed move, then
                                        // tries a merge and replicates. ResLineId follows the
                                        // merged line when one is returned.
                                        iNewLineId = this.Data.MoveRoom_ByLineId2_OnLine(this.ItemId, this.User.CurrentUserId, ReservationsLineId, iNewSubItemId, iNewRoomId, dtStart2, this.CheckOut, (this.User.LicenseType & Convert.ToInt32(eLicenseType_t.IS_ERP_LITE)) > 0);

                                        int iNewId = 0;
                                        if (iNewLineId > 0)
                                        {
                                            iNewId = this.Data.UpdReservation_TryMergeRoom_OnLine(this.ItemId, this.User.CurrentUserId, (short)eOrderLineType_t.Reservation, iNewLineId);

                                            this.User.Replicate();
                                        }
                                        else
                                        {
                                            this.User.Alert(this.User.Translate(45));
                                        }

                                        if (iNewId > 0)
                                        {
                                            iNewLineId = iNewId;
                                        }

                                        this.ResLineId = this.Data.ResLine(this.ItemId, iNewLineId).iResLineId;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Nonzero only when one of the write paths above produced a line id.
            return iNewLineId > 0;
        }

        /// <summary>
        /// Does no work and always returns false.
        /// </summary>
        public bool Set()
        {
            return false;
        }

        /// <summary>
        /// Built once per instance and should be read only after Date and CheckOut are set. Visible
        /// non-dorm sub items are ordered by iSort then id, with their rooms in the same order.
        /// Each room gets a Clean flag. Then the vacancy engine marks rooms taken in the period,
        /// and each type gets Vacancy and Free.
        /// </summary>
        public List<RoomType> Rooms
        {
            get
            {
                if (this._Rooms == null)
                {
                    List<SubItemRoom> subItemRooms = this.Data.Rooms(this.ItemId).Values.ToList();
                    // Cleaning data is applied to the room list before the Clean flags are worked
                    // out from it.
                    subItemRooms = MiscCleanings.SetCleanings(this.Data, subItemRooms);

                    this._Rooms = new List<RoomType>();
                    foreach (var SubItem in this.Data.SubItemAsList(this.ItemId).OrderBy(S => S.iSort).ThenBy(S => S.iSubItemId).ToList())
                    {
                        // Dorm and hidden sub items are skipped, so their rooms never appear in
                        // the list.
                        if (!SubItem.bDorm && !SubItem.bHide)
                        {
                            RoomType roomType = new RoomType
                            {
                                Sort = (byte)SubItem.iSort,
                                SubItemId = SubItem.iSubItemId,
                                Name = SubItem.sName,
                                Rooms = new List<RalteRia.Data.Entity.Room>()
                            };
                            this._Rooms.Add(roomType);

                            foreach (var R in subItemRooms.Where(x => x.iSubItemId == SubItem.iSubItemId).OrderBy(x => x.iSort).ThenBy(x => x.iRoomId).ToList())
                            {
                                // A failed lookup gives null; it counts as a room with no reception record.
                                var c = this.Data.RoomReceptionInfo(this.ItemId, R.iRoomId) ?? new xRoomReceptionInfo();

                                // Clean holds when the last action was MarkClean after the clean
                                // date, check-in and check-out. It also holds when the room's
                                // bClean flag is set and no later check-out or unmark-clean since
                                // the clean date overrides it. With reception marking on, both
                                // cases also need the reception mark to be later than check-in,
                                // check-out and mark-clean. Example: bClean true, but a check-out
                                // after the clean date as last action makes the room not clean.
                                RalteRia.Data.Entity.Room oRoom = new RalteRia.Data.Entity.Room()
                                {
                                    RoomId = R.iRoomId,
                                    Name = R.sRoomName,
                                    Clean = MarkCleanRoomsReception ?
                                                (
                                                    (c != null &&
                                                    c.iLastAction == (int)eRoomReceptionStatus_t.MarkClean &&
                                                    c.dtMarkClean > R.dtCleanDate &&
                                                    c.dtMarkClean > c.dtCheckIn &&
                                                    c.dtMarkClean > c.dtCheckOut &&
                                                    c.dtMarkReception > c.dtCheckIn &&
                                                    c.dtMarkReception > c.dtCheckOut &&
                                                    c.dtMarkReception > c.dtMarkClean) 
                                                    ||
                                                    (R.bClean && !(c.iLastAction == (int)eRoomReceptionStatus_t.CheckOut && c.dtCheckOut > R.dtCleanDate) && !(c.iLastAction == (int)eRoomReceptionStatus_t.UnMarkClean && c.dtMarkClean > R.dtCleanDate) && R.bClean && c.dtMarkReception > c.dtCheckIn && c.dtMarkReception > c.dtCheckOut && c.dtMarkReception > c.dtMarkClean) 
                                                 )
                                                :
                                                ((c != null &&
                                                c.iLastAction == (int)eRoomReceptionStatus_t.MarkClean &&
                                                c.dtMarkClean > R.dtCleanDate &&
                                                c.dtMarkClean > c.dtCheckIn &&
                                                c.dtMarkClean > c.dtCheckOut)
                                                ||
                                                (R.bClean && !(c.iLastAction == (int)eRoomReceptionStatus_t.CheckOut && c.dtCheckOut > R.dtCleanDate) && !(c.iLastAction == (int)eRoomReceptionStatus_t.UnMarkClean && c.dtMarkClean > R.dtCleanDate) 
                                                && R.bClean)),

                                    Sort = (byte)R.iSort
                                };

                                roomType.Rooms.Add(oRoom);
                            }
                        }
                    }

                    CRoomsVacancyEngine CRoomsVacancyEngine = new CRoomsVacancyEngine(this.Data);
                    // Vacancy is looked up for the selection period from Date to CheckOut.
                    List<CSubItemVacancy> Vacancies = CRoomsVacancyEngine.Get(this.ItemId, this.Date, this.CheckOut);
                    foreach (CSubItemVacancy S in Vacancies)
                    {
                        foreach (KeyVacancyPair R in S.Rooms)
                        {
                            var iRoomId = R.iPK;
                            // Rooms with positive vacancy stay free. The line's own previous room
                            // is never marked occupied, so it stays selectable.
                            if (R.iVacancy > 0 || PrevRoomId == iRoomId)
                            {
                                continue;
                            }

                            foreach (var rt in this._Rooms)
                            {
                                foreach (var rm in rt.Rooms)
                                {
                                    // Marks the first matching room in each type. The break leaves
                                    // only the inner loop.
                                    if (iRoomId == rm.RoomId)
                                    {
                                        rm.Occupied = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    for (int i = 0; i < this._Rooms.Count; i++)
                    {
                        List<CSubItemVacancy> LL = Vacancies.Where(S => S.iSubItemId == this._Rooms[i].SubItemId).ToList();

                        // Vacancy takes the engine's count for the sub item, or 0 when the engine
                        // returned nothing. The local copy changes afterwards, but the property
                        // does not.
                        var Vacancy = this._Rooms[i].Vacancy = (short)(LL.Count == 0 ? 0 : LL[0].iVacancy);

                        // When the engine reports 0 for a sub item, Free counts the rooms that
                        // still have positive vacancy. Room vacancies [1,0,2] give Free 2 while
                        // Vacancy stays 0.
                        if (LL.Count > 0 && LL[0].iVacancy == 0)
                        {
                            Vacancy = 0;
                            for (int j = 0; j < LL[0].Rooms.Count; j++)
                            {
                                if (LL[0].Rooms[j].iVacancy > 0)
                                    Vacancy++;
                            }
                        }

                        this._Rooms[i].Free = Vacancy;
                    }

                }

                return this._Rooms;
            }
        }

        private bool? _MarkCleanRooms;
        public bool MarkCleanRooms
        {
            get
            {
                if (!_MarkCleanRooms.HasValue)
                {
                    // Cached on first read. True only when the parameter text equals bool's "True"
                    // and Date falls on today, so it depends on Date at that first read.
                    _MarkCleanRooms = this.Data.GetParam(this.ItemId, "bMarkCleanRooms") == true.ToString() && Date.Date == DateTime.Today;
                }

                return _MarkCleanRooms.Value;
            }
        }

        private bool? _MarkCleanRoomsReception;
        private bool MarkCleanRoomsReception
        {
            get
            {
                if (!_MarkCleanRoomsReception.HasValue)
                {
                    // Same parameter test without the date check. The Clean calculation in Rooms
                    // reads it.
                    _MarkCleanRoomsReception = this.Data.GetParam(this.ItemId, "bMarkCleanRooms_Reception") == true.ToString();
                }

                return _MarkCleanRoomsReception.Value;
            }
        }
    }

    /// <summary>
    /// Wraps a list of room types in its List property.
    /// </summary>
    public class Rooms
    {
        public List<RoomType> List { get; set; }
    }
}
