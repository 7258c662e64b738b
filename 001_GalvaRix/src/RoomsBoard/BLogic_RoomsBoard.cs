/*
 * Changes a room's reception status from the rooms board and carries the change through to the
 * database, caches and related systems. RoomStatus.Cange checks permission and reads the selected
 * room from its User interface. When the status really differs, it updates either the selected
 * reservation line or every open line of the order, and asks the user first when several lines
 * qualify. Each update goes through RoomStatusSet.SetRoomStatus, which stores the status and marks
 * cached data dirty. On check-in or check-out it then runs the reception-status update, the
 * day-use handler, the alarm update and, on check-out, locker release. DynamicCheckInOutDayUse
 * rewrites a day-use rooming-list line with actual times and prices, and the alarm class turns the
 * status into a text sent through its own User interface.
 */
using System;
using System.Linq;
using EldeTro;

namespace GalvaRix.RoomsBoard
{
    /// <summary>
    /// Starting point for one status change. User supplies the selection and all dialogs, DayUse is
    /// passed on to RoomStatusSet for follow-up actions, and Data gives database and cache access.
    /// All three must be set before Cange is called.
    /// </summary>
    public class RoomStatus
    {
        public IChangeRoomStatus User { get; set; }
        public IDynamicCheckInOutDayUse DayUse { get; set; }
        public BCDBInterface Data { get; set; }
        /// <summary>
        /// Applies User.NewStatus to the selected room. It returns early for read-only users, when
        /// the status is unchanged, or when several open lines exist and User.UpdateAllRooms
        /// answers 0. An answer of 2 updates every qualifying line of the order; any other nonzero
        /// answer updates only the selected line.
        /// </summary>
        public void Cange()
        {
            if (User.UserPermission == RalteRia.Data.Types.eUserPermission_t.ReadOnly)
            {
                User.Inform(User.Translate("Access denied"));
                return;
            }
            // Trace logging is written only for this one item id. The same check recurs throughout
            // the file and does not change the outcome.
            if (User.ItemId == 11448)
            {
                CLogger.LogErr(string.Format("HideDivResButtons"));
            }


            Int16 iNewStatus = User.NewStatus;
            // The buttons are hidden before the inputs are read, so this happens even when nothing
            // ends up changing.
            User.HideDivResButtons();
            Int32 iResLineMangementId = 0;
            dt.Now();
            bool bRefresh = false;

            #region //..Get Inputs
            Int16 iItemId = User.RoomItemId;
            Int32 iSubItemId = User.RoomSubItemId;
            Int32 iOrderId = User.RoomOrderId;
            DateTime dtDate = User.RoomDate;
            Int16 iroomId = User.RoomId;
            Int32 iResLineId = User.RoomResLineId;
            bool bPaid = User.RoomPaid;
            Int16 iRoomStatus = User.RoomStatus;
            iResLineMangementId = User.RoomReservationsLineId;
            #endregion

            // When the statuses are equal, everything below is skipped, so picking the current
            // status again only hides the buttons.
            if (iRoomStatus != iNewStatus)
            {
                if (User.ItemId == 11448)
                {
                    CLogger.LogErr(string.Format("ResLines"));
                }
                iRoomStatus = iNewStatus;
                bool bMultiRooms = false;

                
                // The order's reservation lines are fetched here only to count how many would
                // actually change.
                var lstRes = Data.ResLines(iItemId, iOrderId, 0);

                if (User.ItemId == 11448)
                {
                    CLogger.LogErr(string.Format("ResLines 1"));
                }
                if (lstRes != null)
                {
                    // Keeps lines whose iStatus and iLineStatus are both 1 and whose room status
                    // differs from the target. For example, an order with three active rooms, one
                    // already at the new status, leaves two lines and triggers the prompt below.
                    lstRes = lstRes.Where(L => L.iStatus == 1 && L.iLineStatus == 1 && L.iRoomStatus != iRoomStatus).ToList();
                }
                // One qualifying line, or none, never prompts, and bMultiRooms stays false.
                if (lstRes != null && lstRes.Count > 1)
                {
                    var iUpdateAllRooms = User.UpdateAllRooms;

                    if (iUpdateAllRooms == 0)
                    {
                        return;
                    }
                    bMultiRooms = iUpdateAllRooms == 2;

                }

                if (!bMultiRooms)
                {
                    if (User.ItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("SetRoomStatus"));
                    }
                    // Single-line path: only the selected reservation line and its management id
                    // are updated, with the order line type passed as the enum default.
                    var rs = new RoomStatusSet { Data = Data, User = DayUse };
                    var rs1 = rs.SetRoomStatus(iItemId, default(eOrderLineType_t), iOrderId, iResLineId, iResLineMangementId, iRoomStatus);
                    // bRefresh follows the result, so a failed update shows its error code and
                    // skips both the in-memory refresh and the final refresh.
                    bRefresh = rs1.bStatus;
                    if (User.ItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("ShowError"));
                    }
                    if (!rs1.bStatus)
                    {
                        User.ShowError(rs1.iErr);
                    }
                    if (bRefresh)
                    {
                        if (User.ItemId == 11448)
                        {
                            CLogger.LogErr(string.Format("UpdateMemoryStatus"));
                        }
                        User.UpdateMemoryStatus(iItemId, iResLineMangementId, iRoomStatus);
                    }
                }
                else
                {
                    if (User.ItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("ResLines"));
                    }
                    // The lines are fetched and filtered again with the same rule, this time to
                    // iterate over them.
                    var lstBroHotelOrdersLines_LineStatus = Data.ResLines(iItemId, iOrderId, 0);
                    if (User.ItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("ResLines 1"));
                    }
                    lstBroHotelOrdersLines_LineStatus = lstBroHotelOrdersLines_LineStatus.Where(L => L.iStatus == 1 && L.iLineStatus == 1 && L.iRoomStatus != iRoomStatus).ToList();
                    // Each line's result overwrites bRefresh, so after the loop it reflects only
                    // the last line. With an empty list it stays true.
                    bRefresh = true;
                    foreach (var lst in lstBroHotelOrdersLines_LineStatus)
                    {
                        var rs = new RoomStatusSet { User = DayUse, Data = Data };
                        bRefresh = rs.SetRoomStatus(iItemId, default(eOrderLineType_t), iOrderId, lst.iResLineId, lst.iLineId, iRoomStatus).bStatus;
                        if (bRefresh)
                        {
                            Int32 iResLineMangementId_Ser = lst.iLineId;
                            // The in-memory status is updated per line with that line's own
                            // iLineId rather than the selected line's id.
                            User.UpdateMemoryStatus(iItemId, iResLineMangementId_Ser, iRoomStatus);
                        }
                    }
                    if (User.ItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("SetRoomStatus {0}", lstBroHotelOrdersLines_LineStatus.Count));
                    }
                    // In the multi-room case -1 goes to FinalRoomStatusChange as the reservation
                    // line id, while iResLineMangementId still holds the originally selected line.
                    iResLineId = -1;
                }

                if (bRefresh)
                {
                    if (User.ItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("FinalRoomStatusChange"));
                    }
                    User.FinalRoomStatusChange(iItemId, iOrderId, iResLineId, iRoomStatus, iResLineMangementId);
                }
            }
        }
    }

    /// <summary>
    /// Performs one status update and its side effects. User supplies the license, the current
    /// user, access-coding settings and dialogs; Data gives database and cache access.
    /// </summary>
    public class RoomStatusSet
    {
        public IDynamicCheckInOutDayUse User { get; set; }
        public BCDBInterface Data { get; set; }

        /// <summary>
        /// Stores the status through GalvaRix.RoomStatus and returns its GeneralResponse, which may
        /// later be rewritten with error 45. Every later step runs only when that first call
        /// succeeds. An iReservationLineId above 0 targets one reservation line; 0 or less targets
        /// the whole order.
        /// </summary>
        public GeneralResponse SetRoomStatus(Int16 iItemId, eOrderLineType_t eOrderType, Int32 iOrderId, Int32 iResLineId, Int32 iReservationLineId, Int16 iRoomStatus)
        {
            dt.Now();
            Int16 iMyRoomId = 0;
            Convert.ToDateTime("2001-01-01");
            Convert.ToDateTime("2001-01-01");
            // The short status is cast straight to the enum, so its numeric values must match
            // eRoomReceptionStatus_t.
            eRoomReceptionStatus_t eRoomReceptionStatus = (eRoomReceptionStatus_t)iRoomStatus;

            GeneralResponse rs = new GeneralResponse();
            GalvaRix.RoomStatus rm = new GalvaRix.RoomStatus(Data);
            if (iItemId == 11448)
            {
                CLogger.LogErr(string.Format("RoomStatus.SetRoomStatus"));
            }
            // Bit 0 of LicenseType is passed as a flag: for example, 5 gives true and 4 gives
            // false. The current user id must fit in Int16 or Convert throws.
            rs = rm.SetRoomStatus(iItemId, eOrderType, iOrderId, iResLineId, iReservationLineId, iRoomStatus, (User.LicenseType & 1) > 0, Convert.ToInt16(User.CurrentUserId));

            if (rs.bStatus)
            {
                if (iReservationLineId > 0)
                {
                    // The line is read only to learn its room and dates for cache invalidation.
                    // Any exception is swallowed, so the change still counts as successful, and
                    // iMyRoomId then stays 0, which later skips the alarm update.
                    try
                    {
                        if (iItemId == 11448)
                        {
                            CLogger.LogErr(string.Format("ResLine"));
                        }
                        var res = Data.ResLine(iItemId, iReservationLineId);
                        if (res.iRoomId > 0)
                        {
                            iMyRoomId = res.iRoomId;
                            if (iItemId == 11448)
                            {
                                CLogger.LogErr(string.Format("MarkDirty"));
                            }
                            Data.Cache.ResLines.MarkDirty(res.iItemId, res.iLineId, res.iLineStatus, res.dtStart, res.dtEnd);
                        }
                    }
                    catch { }
                }

                if (iReservationLineId > 0)
                {
                    if (iItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("MarkDirty_ResLines"));
                    }
                    // Either the line cache or the order cache is marked dirty, depending on
                    // whether a single reservation line was targeted.
                    Data.Cache.AddsMnged.MarkDirty_ResLines(iItemId, iReservationLineId, iOrderId, (short)eOrderType, Convert.ToDateTime("2000-01-01"), 1, -1, iRoomStatus);
                }
                else
                {
                    if (iItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("MarkDirty_Orders"));
                    }
                    Data.Cache.AddsMnged.MarkDirty_Orders(iItemId, iOrderId, (short)eOrderType, Convert.ToDateTime("2000-01-01"), 1, -1, false, iRoomStatus, -1, -1);
                }
            }
            // Reception-status work needs a concrete reservation line, so whole-order updates
            // never reach it.
            if (rs.bStatus && iReservationLineId > 0)
            {
                if ((eRoomReceptionStatus == eRoomReceptionStatus_t.CheckIn || eRoomReceptionStatus == eRoomReceptionStatus_t.CheckOut))
                {
                    if (iItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("RoomStatus.SetRoomReceptionStatus"));
                    }
                    bool bSts = rm.SetRoomReceptionStatus(iItemId, iReservationLineId, eRoomReceptionStatus);
                    if (iItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("RoomReceptionInfo.MarkDirty"));
                    }
                    // The reception-info cache is marked dirty even when the reception update
                    // failed. If the room was not found, it is marked for room 0.
                    Data.Cache.RoomReceptionInfo.MarkDirty(iItemId, iMyRoomId);

                    // A failed reception update sets error 45 but leaves bStatus as it was, so the
                    // alarm and locker steps below still run.
                    if (!bSts)
                    {
                        rs.iErr = 45;
                        rs.sErrMsg = "Action failed!";
                    }

                    if (iItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("Handle"));
                    }
                    if (bSts)
                    {
                        
                        // The day-use handler shares this instance's User and Data; its boolean
                        // result is not used here.
                        var dynCheckIn = new DynamicCheckInOutDayUse { Data = Data, User = User };

                        dynCheckIn.Handle(iItemId, iReservationLineId, eRoomReceptionStatus);
                    }
                }
            }


            // The alarm update needs a known room id, so it is skipped when the line lookup above
            // failed or was not done.
            if (rs.bStatus && iMyRoomId > 0)
            {
                if (rs.bStatus)
                {
                    if (iRoomStatus == (Int16)eRoomReceptionStatus_t.CheckIn || iRoomStatus == (Int16)eRoomReceptionStatus_t.CheckOut)
                    {
                        // The item parameter is compared with the text of true, "True", so the
                        // stored value must match that exact casing.
                        if (Data.GetParam(iItemId, "bUpdBezeqAlarm") == true.ToString())
                        {

                            string sRoomName = "";

                            sRoomName = Data.RoomName(iItemId, iMyRoomId).sRoomName;
                            if (iItemId == 11448)
                            {
                                CLogger.LogErr(string.Format("BezeqAlarmSystem.Update"));
                            }
                            // A false result from the alarm update only shows an error; the
                            // returned response is left as it is.
                            if (!new BezeqAlarmSystem { ItemId = iItemId, RoomName = sRoomName, NewRoomStatus = iRoomStatus, User = User }.Update())
                            {
                                User.ShowBezeqError();
                            }
                        }
                    }
                }
            }

            // Locker and key release runs only on a successful check-out. Any exception inside
            // this block is swallowed, which ends the release without affecting the result.
            if (rs.bStatus && iRoomStatus == (int)eRoomReceptionStatus_t.CheckOut)
            {
                try
                {
                    bool bAccessSendFile = true;

                    if (iItemId == 11448)
                    {
                        CLogger.LogErr(string.Format("AccessCodingSystem"));
                    }
                    var sAccessCodingSystem = User.AccessCodingSystem();

                    // No configured access-coding system means no release and no replication.
                    if (string.IsNullOrEmpty(sAccessCodingSystem))
                    {
                        bAccessSendFile = false;
                    }

                    // One specific access-coding system value is also excluded from release and
                    // replication.
                    if (bAccessSendFile && sAccessCodingSystem == "ONITECK")
                    {
                        bAccessSendFile = false;
                    }
                    if (bAccessSendFile)
                    {
                        // Order-level check-out releases every active locker join whose text
                        // contains "O,<orderId>,". For example, order 512 matches "O,512,".
                        if (iReservationLineId == 0)
                        {
                            var text = string.Format("O,{0},", iOrderId);
                            if (iItemId == 11448)
                            {
                                CLogger.LogErr(string.Format("TblJoins eJoinType_t.AccessLookerNumber"));
                            }
                            var lst = Data.TblJoins(User.ItemId, eJoinType_t.AccessLookerNumber);
                            if (iItemId == 11448)
                            {
                                CLogger.LogErr(string.Format("TblJoins eJoinType_t.AccessLookerNumber 1"));
                            }

                            foreach (var v in lst.Where(T => T.bActive == true && T.sText.Contains(text)).ToList())
                            {
                                var obj = new CtblLockerLine(Data);
                                {
                                    obj.iItemId = User.ItemId;
                                    obj.eJoinType = eJoinType_t.AccessLookerNumber;
                                    obj.iLeftId = v.iLeftId;
                                    obj.iRightId = v.iRightId;
                                    obj.bActive = false;
                                    obj.Locker_Release();
                                }
                            }
                            if (iItemId == 11448)
                            {
                                CLogger.LogErr(string.Format("Locker_Release"));
                            }

                        }
                        else
                        {
                            // Line-level check-out first finds the key join for "R,<lineId>," with
                            // iRightId 1; that row's iLeftId is the card number.
                            var text = string.Format("R,{0},", iReservationLineId);
                            var CardNo = 0;
                            if (iItemId == 11448)
                            {
                                CLogger.LogErr(string.Format("TblJoins eJoinType_t.AccessKeyNumber"));
                            }
                            var lst = Data.TblJoins(User.ItemId, eJoinType_t.AccessKeyNumber);
                            if (iItemId == 11448)
                            {
                                CLogger.LogErr(string.Format("TblJoins eJoinType_t.AccessKeyNumber 1"));
                            }
                            lst = lst.Where(J => J.iRightId == 1 && J.bActive == true && J.sText.Contains(text)).ToList();
                            // Only the first matching row is used. An empty match throws here, and
                            // the surrounding catch absorbs it, so nothing is released.
                            CardNo = lst[0].iLeftId;
                            if (iItemId == 11448)
                            {
                                CLogger.LogErr(string.Format("TblJoins eJoinType_t.AccessKeyNumber"));
                            }
                            lst = Data.TblJoins(User.ItemId, eJoinType_t.AccessKeyNumber);
                            // The second lookup takes rows whose right id is the card. For
                            // example, card 37 selects rows with iRightId 37, and each row's
                            // iLeftId is released together with that card.
                            lst = lst.Where(J => J.bActive == true && J.iRightId == CardNo).ToList();
                            if (iItemId == 11448)
                            {
                                CLogger.LogErr(string.Format("TblJoins CardNo"));
                            }
                            foreach (var v in lst)
                            {
                                var oLocker = new CtblLockerLine(Data);

                                {
                                    oLocker.iItemId = User.ItemId;
                                    // The release is issued with the locker join type, although
                                    // the rows were found under the key join type.
                                    oLocker.eJoinType = eJoinType_t.AccessLookerNumber;
                                    oLocker.iLeftId = v.iLeftId;
                                    oLocker.iRightId = CardNo;
                                    oLocker.bActive = false;
                                    oLocker.Locker_Release();
                                }
                            }
                            if (iItemId == 11448)
                            {
                                CLogger.LogErr(string.Format("Locker_Release"));
                            }
                        }
                        if (iItemId == 11448)
                        {
                            CLogger.LogErr(string.Format("ReplOneTbl_OnDiferentThread"));
                        }
                        // Replication is requested only after one of the release branches has run.
                        User.ReplOneTbl_OnDiferentThread();
                    }
                }
                catch { }
            }

            return rs;
        }
    }

    /// <summary>
    /// Adjusts a day-use stay at check-in or check-out when the bDayUse_DynamicCheckOut parameter
    /// is on. It implements IRoomingListLine by forwarding to User, so a rooming-list line can call
    /// back through it during InsUpd.
    /// </summary>
    public class DynamicCheckInOutDayUse : IRoomingListLine
    {
        public IDynamicCheckInOutDayUse User { get; set; }
        public BCDBInterface Data { get; set; }

        /// <summary>
        /// Returns true unless the check-out time parsing or a rooming-list save fails. When the
        /// parameter is off, the status is neither check-in nor check-out, or the stay is not day
        /// use, it does nothing and returns true.
        /// </summary>
        public bool Handle(Int16 iItemId, int iReservationsLineId, eRoomReceptionStatus_t eRoomReceptionStatus)
        {
            bool b = true;
            if (Data.GetParam(iItemId, "bDayUse_DynamicCheckOut") == true.ToString())
            {
                var res = Data.ResLine(iItemId, iReservationsLineId);

                DateTime dtStart, dtEnd;
                int iSubItemId = 0;
                int iOrderId = 0;
                DateTime dtNow = dt.Now();
                // If reading the line fails, both dates fall back to today and the order id stays
                // 0.
                try
                {
                    dtStart = res.dtStart;
                    dtEnd = res.dtEnd;
                    iOrderId = res.iOrderId;
                }
                catch
                {
                    dtStart = dtEnd = DateTime.Today;
                }
                bool config_debug = false;

                // The AddDays(1) calls below show that a line stores dtEnd one day before the day
                // the stay ends. A start after that end therefore marks a stay within one day, for
                // example start on the 10th with stored end on the 9th.
                bool isOneDayUse = dtStart > dtEnd;
                eTariffType_t tariffType = eTariffType_t.Reg;
                // The header's tariff type is always read. A DayUse tariff also counts as day use
                // even when the dates span several days.
                tariffType = (eTariffType_t)Data.ResHeader(iItemId, iOrderId, res.iLineType).iTariffType;
                if (!isOneDayUse)
                {
                    isOneDayUse = tariffType == eTariffType_t.DayUse;
                }


                string sStartTime = "";
                string sEndTime = "";
                short iOrdersLineId = 0;
                if (eRoomReceptionStatus == eRoomReceptionStatus_t.CheckOut && isOneDayUse)
                {
                    if (config_debug)
                    {
                        CLogger.LogErr("eRoomReceptionStatus == eRoomReceptionStatus_t.CheckOut");
                    }

                    // Only the DayUse tariff is repriced. A same-day stay under another tariff
                    // goes straight to the check-out at the end of this branch.
                    if (tariffType == eTariffType_t.DayUse)
                    {
                        iSubItemId = res.iSubItemId;
                        iOrderId = res.iOrderId;
                        iOrdersLineId = res.iLineType;
                        sStartTime = res.sCheckInTime;
                        sEndTime = res.sCheckOutTime;
                        decimal dCurPrice = res.cPrice;


                        // The date parts are joined with the line's time strings, and the end uses
                        // the stored end plus one day. For example, start on the 10th at 10:00
                        // with stored end on the 9th and check-out at 16:00 gives the 10th 10:00
                        // to the 10th 16:00.
                        dtStart = Convert.ToDateTime(dtStart.ToString("yyyy-MM-dd") + " " + sStartTime);
                        dtEnd = Convert.ToDateTime(dtEnd.AddDays(1).ToString("yyyy-MM-dd") + " " + sEndTime);

                        // If the end still falls before the start, it is moved one more day
                        // forward.
                        if (dtEnd < dtStart)
                        {
                            dtEnd = dtEnd.AddDays(1);
                        }

                        DateTime dtEnd_new = dtNow;
                        DateTime dtStart_new = dtStart;
                        // The new end is now with the seconds cut, so 14:37:52 becomes 14:37:00,
                        // while the start stays the booked check-in time.
                        dtEnd_new = dtEnd_new.AddSeconds(-1 * dtEnd_new.Second);
                        Int16 nPeopleAboveNQuantity = 0;
                        var objHotelInfo = new CRoomRateFactory(Data);
                        // Prices the actual stay so far, with no extra people above the base
                        // quantity.
                        decimal cNewPrice = objHotelInfo.GetPrice_DayUse(User.Item(iItemId), iSubItemId, nPeopleAboveNQuantity, dtStart_new, dtEnd_new);



                        // The dialog returns a confirm flag, a price, a start and an end; on
                        // confirm, these replace the booked values.
                        var rs = User.ShowDayUseCheckOutDialog(iItemId, iSubItemId, dtStart_new, dtEnd_new, cNewPrice);

                        if (rs.Item1)
                        {
                            CRoomingListLine rl_Line = null;
                            RoomingList rl = new RoomingList();
                            rl.LoadFromDB(Data, iItemId, iOrderId, ((eOrderLineType_t)iOrdersLineId));
                            // The search stops at the first rooming-list line with this
                            // reservation line id. If none is found, nothing is saved and no
                            // check-out is requested.
                            for (int iBulk = 0; rl_Line == null && iBulk < rl.lstBulks.Count; iBulk++)
                            {
                                CRoomingList_BulkLine bulk = rl.lstBulks[iBulk];
                                for (int iLine = 0; rl_Line == null && iLine < bulk.lstLines.Count; iLine++)
                                {
                                    if (bulk.lstLines[iLine].iReservationsLineId == iReservationsLineId)
                                    {
                                        rl_Line = bulk.lstLines[iLine];
                                    }
                                }
                            }

                            if (rl_Line != null)
                            {
                                // Price and unit price both take the dialog price, and the
                                // discount is cleared.
                                rl_Line.cPrice = rl_Line.cUnitPrice = rs.Item2;
                                rl_Line.cDiscount = 0;

                                dtStart = rs.Item3;
                                rl_Line.sCheckInTime = dtStart.ToString("HH:mm");

                                dtEnd = rs.Item4;

                                // The end is kept at least 30 minutes after the start. Equal times
                                // get 30 minutes added, then a shorter end is moved forward a
                                // minute at a time, so 10:00 to 10:10 becomes 10:00 to 10:30.
                                if (dtStart == dtEnd)
                                {
                                    dtEnd = dtEnd.AddMinutes(30);
                                }

                                while (dtStart.AddMinutes(30) > dtEnd)
                                {
                                    dtEnd = dtEnd.AddMinutes(1);
                                }

                                rl_Line.sCheckOutTime = dtEnd.ToString("HH:mm");
                                rl_Line.bResNeedUpdate = true;
                                try
                                {
                                    // If check-in on the start date is later than check-out on the
                                    // stored end plus one, the stay crosses midnight and the
                                    // stored end moves a day. Otherwise, unless the list's end
                                    // plus one is today, the stored end becomes the day before the
                                    // new end date.
                                    if (Convert.ToDateTime(rl_Line.dtStart.ToShortDateString() + " " + rl_Line.sCheckInTime) > Convert.ToDateTime(rl_Line.dtEnd.AddDays(1).ToShortDateString() + " " + rl_Line.sCheckOutTime))
                                    {
                                        rl_Line.dtEnd = rl_Line.dtEnd.AddDays(1);
                                    }
                                    else
                                    {
                                        if (rl.dtEnd.AddDays(1).ToShortDateString() != dtNow.ToShortDateString())
                                        {
                                            rl_Line.dtEnd = Convert.ToDateTime(dtEnd.ToShortDateString()).AddDays(-1);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CLogger.LogErr("SetRoomReceptionStatus.CheckOutTime", ex);
                                    b = false;
                                }
                                if (b)
                                {
                                    DateTime dtEnd_1 = Convert.ToDateTime(rl_Line.dtStart.ToShortDateString() + " " + rl_Line.sCheckInTime);
                                    DateTime dtEnd_2 = Convert.ToDateTime(rl_Line.dtEnd.AddDays(1).ToShortDateString() + " " + rl_Line.sCheckOutTime);
                                    while (dtEnd_2 <= dtEnd_1)
                                    {
                                        dtEnd_2 = dtEnd_1.AddHours(1);
                                        CLogger.LogErr("SetRoomReceptionStatus.Aotucheckout. וודא שתאריך ושעת סיום גדולים מהתחלה");
                                    }
                                    if (b)
                                    {
                                        

                                        rl_Line.bResNeedUpdate = true;
                                        // Saves the line with this instance as callback, so
                                        // history logging and fatal errors go through User. The
                                        // order total update and the check-out still follow when
                                        // the save fails.
                                        b = rl_Line.InsUpd(Data, iOrderId, (eOrderLineType_t)iOrdersLineId, User.LicenseType, User.CurrentUserId, this);
                                        if (b == false)
                                        {
                                            CLogger.LogErr("Upd Real CheckOut Time.Failed");
                                        }
                                        User.UpdateOrderTotal(rl.iItemId, rl.iOrderId, rl.eLineType);
                                        Int32 iResLineIdOnCheckout = 0;
                                        bool bStatus = false;
                                        bool bDeleteSalesTransaction = false;
                                        // Check-out is requested for the order and its line type
                                        // with reservation line id 0 and both flags false.
                                        User.Checkout(rl.iItemId, rl.iOrderId, iOrdersLineId, iResLineIdOnCheckout, bStatus, bDeleteSalesTransaction);
                                    }
                                }

                            }
                        }
                        else
                        {
                            // When the dialog is declined, the booked times stay and the order is
                            // checked out as it is. The list is loaded only for its item and order
                            // ids.
                            RoomingList rl = new RoomingList();
                            rl.LoadFromDB(Data, iItemId, iOrderId, ((eOrderLineType_t)iOrdersLineId));
                            Int32 iResLineIdOnCheckout = 0;
                            bool bStatus = false;
                            bool bDeleteSalesTransaction = false;
                            User.Checkout(rl.iItemId, rl.iOrderId, iOrdersLineId, iResLineIdOnCheckout, bStatus, bDeleteSalesTransaction);
                        }
                    }
                    else
                    {
                        // Non-DayUse tariffs skip repricing and check out with the ids read
                        // earlier; iOrdersLineId is still 0 at this point.
                        Int32 iResLineIdOnCheckout = 0;
                        bool bStatus = false;
                        bool bDeleteSalesTransaction = false;
                        User.Checkout(iItemId, iOrderId, iOrdersLineId, iResLineIdOnCheckout, bStatus, bDeleteSalesTransaction);
                    }

                }

                else if (eRoomReceptionStatus == eRoomReceptionStatus_t.CheckIn && isOneDayUse)
                {
                    // eRoomReceptionStatus בעת שינוי סטטוס לנכנס          

                    if (config_debug)
                    {
                        CLogger.LogErr("eRoomReceptionStatus == eRoomReceptionStatus_t.CheckIn");
                    }



                    // Reads the line again for its sub-item, order, line type and booked times.
                    res = Data.ResLine(iItemId, iReservationsLineId);
                    iSubItemId = res.iSubItemId;
                    iOrderId = res.iOrderId;
                    iOrdersLineId = res.iLineType;
                    sStartTime = res.sCheckInTime;
                    sEndTime = res.sCheckOutTime;

                    decimal dCurPrice = res.cPrice;
                    dtStart = Convert.ToDateTime(dtStart.ToString("yyyy-MM-dd") + " " + sStartTime);
                    dtEnd = Convert.ToDateTime(dtEnd.AddDays(1).ToString("yyyy-MM-dd") + " " + sEndTime);
                    if (config_debug)
                    {
                        CLogger.LogErr("//.. מעדכן שעת כניסה אמיתית");
                    }
                    CRoomingListLine rl_Line = null;
                    RoomingList rl = new RoomingList();
                    rl.LoadFromDB(Data, iItemId, iOrderId, ((eOrderLineType_t)iOrdersLineId));
                    for (int iBulk = 0; rl_Line == null && iBulk < rl.lstBulks.Count; iBulk++)
                    {
                        CRoomingList_BulkLine bulk = rl.lstBulks[iBulk];
                        for (int iLine = 0; rl_Line == null && iLine < bulk.lstLines.Count; iLine++)
                        {
                            if (bulk.lstLines[iLine].iReservationsLineId == iReservationsLineId)
                            {
                                rl_Line = bulk.lstLines[iLine];
                            }
                        }
                    }

                    if (rl_Line != null)
                    {
                        // A check-in on a day other than the booked start moves the stay to today.
                        // When the start is before or equal to the stored end, it becomes a
                        // same-day stay with the stored end set to the start minus one day. A
                        // start after the stored end keeps its dates.
                        if (rl_Line.dtStart.ToShortDateString() != dtNow.ToShortDateString())
                        {
                            if (rl_Line.dtStart < rl_Line.dtEnd)
                            {
                                rl_Line.dtStart = Convert.ToDateTime(dtNow.ToShortDateString());
                                rl_Line.dtEnd = rl_Line.dtStart.AddDays(-1);
                            }
                            else if (rl_Line.dtStart == rl_Line.dtEnd)
                            {
                                rl_Line.dtStart = Convert.ToDateTime(dtNow.ToShortDateString());
                                rl_Line.dtEnd = rl_Line.dtStart.AddDays(-1);
                            }
                        }

                        // The actual check-in time becomes now as HH:mm, and the booked check-out
                        // time is kept.
                        rl_Line.sCheckInTime = dtNow.ToString("HH:mm");
                        rl_Line.sCheckOutTime = sEndTime;

                        // If check-in is not before check-out, check-out becomes one hour after
                        // check-in and the stored end follows from it. For example, check-in at
                        // 23:30 on the 10th with check-out 12:00 gives check-out 00:30 and stored
                        // end on the 10th, so the stay ends on the 11th.
                        if (Convert.ToDateTime(rl_Line.dtStart.ToShortDateString() + " " + rl_Line.sCheckInTime) >= Convert.ToDateTime(rl_Line.dtEnd.AddDays(1).ToShortDateString() + " " + rl_Line.sCheckOutTime))
                        {

                            while (Convert.ToDateTime(rl_Line.dtStart.ToShortDateString() + " " + rl_Line.sCheckInTime) >= Convert.ToDateTime(rl_Line.dtEnd.AddDays(1).ToShortDateString() + " " + rl_Line.sCheckOutTime))
                            {
                                DateTime d1 = Convert.ToDateTime(rl_Line.dtStart.ToShortDateString() + " " + rl_Line.sCheckInTime);
                                DateTime d2 = Convert.ToDateTime(d1.AddHours(1));
                                rl_Line.sCheckOutTime = d2.ToString("HH:mm");
                                rl_Line.dtEnd = Convert.ToDateTime(d2.AddDays(-1).ToShortDateString());

                            }
                        }

                        rl_Line.bResNeedUpdate = true;
                        b = rl_Line.InsUpd(Data, iOrderId, (eOrderLineType_t)iOrdersLineId, User.LicenseType, User.CurrentUserId, this);
                        // Replication is requested after the save whatever its result.
                        User.ReplOnDiferentThread();
                    }
                }

            }
            return b;
        }

        /// <summary>
        /// This member and the three below satisfy IRoomingListLine by forwarding straight to User.
        /// </summary>
        public void ShowFatalError()
        {
            User.ShowFatalError();
        }

        public bool ResLinesHistory_InsertBaseLine(Int16 iItemId, Int32 iLineId)
        {
            return User.ResLinesHistory_InsertBaseLine(iItemId, iLineId);
        }

        public bool ResLinesHistory_Log(Int16 iItemId, Int32 iLineId, Int32 iColsChanged, string sHistoryValue)
        {
            return User.ResLinesHistory_Log(iItemId, iLineId, iColsChanged, sHistoryValue);
        }

        public int LicenseType
        {
            get
            {
                return User.LicenseType;
            }
        }
    }


    /// <summary>
    /// Maps a check-in or check-out status to the text sent to the alarm system through User.
    /// </summary>
    public class BezeqAlarmSystem
    {
        public Int16 ItemId { get; set; }
        public string RoomName { get; set; }
        public int NewRoomStatus { get; set; }
        public IBezeqAlarmSystem User { get; set; }
        /// <summary>
        /// Returns true for any other status without calling User. For check-in or check-out it
        /// returns User's result, or false if the call throws, after logging the exception text.
        /// </summary>
        public bool Update()
        {
            bool b = false;
            string sStatus = "";
            bool err = false;
            string sParameter = "";
            switch (NewRoomStatus)
            {
                case (int)eRoomReceptionStatus_t.CheckIn: sStatus = "checkin"; break;
                case (int)eRoomReceptionStatus_t.CheckOut: sStatus = "checkout"; break;
                default:
                    err = true;
                    b = true;
                    break;
            }
            if (err == false)
            {
                try
                {
                    // Logging failures are ignored, so they cannot block the update.
                    CLogger.LogErr("BEZEK: , ROOM: " + RoomName + ": " + sStatus);
                }
                catch { }
                try
                {
                    b = User.UpdateBezeqAlarmSystem(ItemId, RoomName, sStatus);
                }
                catch (Exception ex)
                {
                    sParameter = String.Format("call to bezeq failed with exception: {0}. ", ex.ToString());
                    CLogger.LogErr("GarbeZa.UpdBezeq.3 Failed, " + sParameter);
                    b = false;
                }
            }
            return b;
        }
    }
}
