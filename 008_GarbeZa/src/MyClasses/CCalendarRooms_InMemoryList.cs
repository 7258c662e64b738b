/*
 * Keeps the calendar boards' reservation lines in memory so their views can be built without a
 * query each time. Fill runs one joined query over reservations, orders, items, sub items and
 * clients, converts each row into a line, and then replaces the whole list and its start date
 * together. The query methods filter that list by item (with head office, also by parent item),
 * line type, dates and the board filter, and return a month array of free rooms or DataViews with
 * the boards' column names. Until the first Fill the list is empty, so aCalendar reports every
 * room as free and the views have no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa.MyClasses
{
    /// <summary>
    /// The reservation lines of the calendar boards kept in memory from dtStartAt on, so that the
    /// boards and the item calendar filter them instead of querying the database for every view.
    /// Fill reloads them; GetLine lets a board patch one line after a change.
    /// </summary>
    public class CCalendarRooms_InMemoryList
    {
        private CInfoToken _Token;
        /// <summary>
        /// Used by Fill to load the lines and by aCalendar to read room counts.
        /// </summary>
        private CMdb _mdb;
        /// <summary>
        /// Only Fill changes this field, and it assigns a new list rather than editing the old one.
        /// </summary>
        private List<CCalendarRooms_InMemoryList_Line> _lst = new List<CCalendarRooms_InMemoryList_Line>();
        /// <summary>
        /// Set to the first of the current month when the object is built, which is where a plain
        /// Fill starts too.
        /// </summary>
        private DateTime _dtStartAt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

        /// <summary>The room counts come from the database (CMdb.RoomQty), as for the item calendar's database path.</summary>
        public CCalendarRooms_InMemoryList(CInfoToken Token, CMdb mdb, CSubItemList lstSubItems)
        {
            _Token = Token;
            _mdb = mdb;
        }

        /// <summary>The first date the list holds (Fill() loads from it; the boards ask for earlier dates from the database).</summary>
        public DateTime dtStartAt
        {
            get { return _dtStartAt; }
        }

        /// <summary>
        /// Same as Fill(false): loads from the first day of the current month.
        /// </summary>
        public void Fill()
        {
            Fill(false);
        }

        /// <summary>
        /// Loads every active line (all line types) that ends on or after the first day of the
        /// current month, or of today with bFromToday.
        /// </summary>
        public void Fill(bool bFromToday)
        {
            // On the 17th of a month, dtFrom is the 1st of that month at midnight, or the 17th at
            // midnight with bFromToday.
            DateTime dtFrom = bFromToday ? DateTime.Today : new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // The ifnull defaults turn nullable columns into 0 or an empty string. A line's own
            // client, check-in and check-out times and board base win over the order's. bPaid is 1
            // if either the order or the line is paid. Clients are looked up under the order's
            // parent item when it has one, because nullif turns a 0 parent into null. A day use's
            // end is before its start, so its start date is compared with dtFrom instead.
            string sSql = "SELECT R.iItemId, ifnull(I.iParentItemId, 0) as iParentItemId, R.iLineId, R.iLineType, R.iStatus, R.iLineStatus, R.iSubItemId, ifnull(S.iItemBranchId, 0) as iItemBranchId, "
                + "ifnull(R.iRoomId, 0) as iRoomId, ifnull(R.bBlock, 0) as bBlock, ifnull(R.bOnLine, 0) as bOnLine, ifnull(O.iAgentId, 0) as iAgentId, R.dtStart, R.dtEnd, R.iOrderId, "
                + "ifnull(O.iResMode, 0) as iResMode, ifnull(R.iResLineId, 0) as iResLineId, ifnull(R.iRoomStatus, 0) as iRoomStatus, ifnull(R.iAdults, 0) as iAdults, ifnull(R.iChilds, 0) as iChilds, "
                + "ifnull(R.iInfants, 0) as iInfants, case when ifnull(O.bPaid, 0) = 1 or ifnull(R.bPaid, 0) = 1 then 1 else 0 end as bPaid, ifnull(R.bCoupon, 0) as bCoupon, ifnull(R.iPackageId, 0) as iPackageId, "
                + "ifnull(O.iOTH_HU, 0) as iOTH_HU, case when ifnull(R.iClientId, 0) > 0 then R.iClientId else O.iClientId end as iClientId, ifnull(C.sFullName, '') as sClientName, "
                + "ifnull(R.sRemark, '') as R_sRemark, ifnull(O.sRemark, '') as O_sRemark, ifnull(C.sRemark, '') as C_sRemark, ifnull(R.sOperationRemark, '') as sOperationRemark, "
                + "case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime, "
                + "case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime, ifnull(O.iFlag, 0) as iFlag, "
                + "case when ifnull(R.iBoardBase, 0) = 0 then ifnull(O.iBoardBase, 0) else R.iBoardBase end as iBoardBase "
                + "FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType "
                + "left join Items I on I.iItemId = R.iItemId "
                + "left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId "
                + "left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when ifnull(R.iClientId, 0) > 0 then R.iClientId else O.iClientId end "
                + "WHERE ifnull(O.iStatus, 1) > 0 and ifnull(R.iLineStatus, 1) = 1 and O.iOrderId > 0 and date(case when R.dtEnd < R.dtStart then R.dtStart else R.dtEnd end) >= date(@dtFrom) "
                + "ORDER BY R.iSubItemId, R.iRoomId, R.dtStart";
            // A null data set or one with no tables skips the loop, so the list becomes empty and
            // does not keep the old lines.
            DataSet ds = _mdb.Fill(sSql, new EzSqlParam[] { new EzSqlParam(SqlDbType.DateTime, dtFrom, "@dtFrom") });
            List<CCalendarRooms_InMemoryList_Line> lst = new List<CCalendarRooms_InMemoryList_Line>();
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    CCalendarRooms_InMemoryList_Line L = new CCalendarRooms_InMemoryList_Line();
                    // Item, room, agent and similar ids are read with ToInt16, so a value above
                    // 32767 throws an OverflowException. Fill then stops before the assignments at
                    // its end, and the previous list stays.
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iParentItemId = Convert.ToInt16(dr["iParentItemId"]);
                    L.iReservationsLineId = Convert.ToInt32(dr["iLineId"]);
                    L.eLineType = (eOrderLineType_t)Convert.ToInt32(dr["iLineType"]);
                    // The query does not wrap iStatus and iLineStatus in ifnull, so a DBNull here
                    // is read as 1.
                    L.iStatus = Convert.ToInt16(dr["iStatus"] is DBNull ? 1 : dr["iStatus"]);
                    L.iLineStatus = Convert.ToInt16(dr["iLineStatus"] is DBNull ? 1 : dr["iLineStatus"]);
                    L.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    L.iItemBranchId = Convert.ToInt16(dr["iItemBranchId"]);
                    L.i_RoomId = Convert.ToInt16(dr["iRoomId"]);
                    L.bRoomBlock = Convert.ToBoolean(dr["bBlock"]);
                    L.bInternetRes = Convert.ToBoolean(dr["bOnLine"]);
                    L.iAgentId = Convert.ToInt16(dr["iAgentId"]);
                    L.dt_Start = Convert.ToDateTime(dr["dtStart"]);
                    L.dt_End = Convert.ToDateTime(dr["dtEnd"]);
                    // A line that ends before it starts is a day use.
                    L.bDayUse = L.dt_End < L.dt_Start;
                    L.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    L.iResMode = Convert.ToInt16(dr["iResMode"]);
                    L.iResLineId = Convert.ToInt16(dr["iResLineId"]);
                    L.iRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);
                    L.iAdults = Convert.ToInt16(dr["iAdults"]);
                    L.iChilds = Convert.ToInt16(dr["iChilds"]);
                    L.iInfants = Convert.ToInt16(dr["iInfants"]);
                    L.bPaid = Convert.ToBoolean(dr["bPaid"]);
                    L.bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                    // bRoomCoupon starts with the same value as bCoupon.
                    L.bRoomCoupon = L.bCoupon;
                    L.iPackageId = Convert.ToInt16(dr["iPackageId"]);
                    L.iOTH_HU = Convert.ToInt16(dr["iOTH_HU"]);
                    // The query's case expression can still give null when neither the line nor
                    // the order has a client, so this falls back to 0.
                    L.iClientId = Convert.ToInt32(dr["iClientId"] is DBNull ? 0 : dr["iClientId"]);
                    L.sClientName = dr["sClientName"].ToString();
                    L.R_sRemark = dr["R_sRemark"].ToString();
                    L.O_sRemark = dr["O_sRemark"].ToString();
                    L.C_sRemark = dr["C_sRemark"].ToString();
                    // sRemark shows the order's remark and sLineRemark shows the line's. The
                    // client's remark is kept only in C_sRemark.
                    L.sRemark = L.O_sRemark;
                    L.sLineRemark = L.R_sRemark;
                    L.sOperationRemark = dr["sOperationRemark"].ToString();
                    L.sCheckInTime = dr["sCheckInTime"].ToString();
                    L.sCheckOutTime = dr["sCheckOutTime"].ToString();
                    L.iFlag = Convert.ToInt32(dr["iFlag"]);
                    L.iBoardBase = Convert.ToInt16(dr["iBoardBase"]);
                    lst.Add(L);
                }
            }
            // The list and its start date are replaced only after every row has converted, so the
            // two always describe the same load.
            _lst = lst;
            _dtStartAt = dtFrom;
        }

        public CCalendarRooms_InMemoryList_Line GetLine(short iItemId, int iReservationsLineId)
        {
            // Returns the first line, in list order, that matches both the item id and the line
            // id. When none matches, Find gives the type's default.
            return _lst.Find(L => L.iItemId == iItemId && L.iReservationsLineId == iReservationsLineId);
        }

        /// <summary>The item's lines, or with bHeadOffice also those of its child items.</summary>
        private bool bOfItem(CCalendarRooms_InMemoryList_Line L, bool bHeadOffice, short iItemId)
        {
            // A line also belongs to a head office when its item's parent is iItemId, so with
            // bHeadOffice the child items' lines are included.
            return L.iItemId == iItemId || (bHeadOffice && L.iParentItemId == iItemId);
        }

        /// <summary>Whether the line holds a night (or, for a day use, its day) between dtStart and dtEnd, both included.</summary>
        private static bool bInRange(CCalendarRooms_InMemoryList_Line L, DateTime dtStart, DateTime dtEnd)
        {
            // The end date counts as held. For example, a line from the 3rd to the 5th falls
            // within a range of only the 5th. A day use ends before it starts, so its start date
            // is used as its last day.
            DateTime dtLast = L.bDayUse ? L.dt_Start.Date : L.dt_End.Date;
            return L.dt_Start.Date <= dtEnd.Date && dtLast >= dtStart.Date;
        }

        /// <summary>
        /// The free rooms of each day of dtDate's month (index 0 = the 1st): the rooms of the item
        /// (or of the filtered room type) less the reservation lines that hold that night.
        /// </summary>
        public Array aCalendar(bool bHeadOffice, short iItemId, DateTime dtDate, CRoomsBoardFilter Filter)
        {
            DateTime dtFirst = new DateTime(dtDate.Year, dtDate.Month, 1);
            int iDays = DateTime.DaysInMonth(dtDate.Year, dtDate.Month);
            // A room-type filter takes that type's count. Otherwise the count covers the item, or
            // item id 0 for a head office, limited by the branch filter. Filter is read without a
            // null check, so it must not be null here, unlike in dv.
            int iRoomQty = Filter.iSubItemId > 0 ? _mdb.RoomQty(Filter.iSubItemId) : _mdb.RoomQty(bHeadOffice ? (short)0 : iItemId, Filter.iItemBranchId);
            // One slot per day of the month, 28 to 31 in all.
            Array aMonthOcc = Array.CreateInstance(typeof(int), iDays);
            for (int i = 0; i < iDays; i++)
            {
                DateTime d = dtFirst.AddDays(i);
                // Counts only Reservation lines that are not day uses and whose start and end
                // dates both include d, so the checkout day counts as taken. For example, with 5
                // rooms and two lines holding the 10th, slot 9 gets 3.
                int iTaken = _lst.FindAll(L => L.eLineType == eOrderLineType_t.Reservation && !L.bDayUse && bOfItem(L, bHeadOffice, iItemId)
                    && (Filter.iSubItemId == 0 || L.iSubItemId == Filter.iSubItemId) && (Filter.iItemBranchId == 0 || L.iItemBranchId == Filter.iItemBranchId)
                    && L.dt_Start.Date <= d && L.dt_End.Date >= d).Count;
                // Clamped at 0 when the lines outnumber the rooms.
                aMonthOcc.SetValue(Math.Max(0, iRoomQty - iTaken), i);
            }
            return aMonthOcc;
        }

        /// <summary>
        /// The reservation lines of the rooms board between dtStart and dtEnd, in the columns of the
        /// board's query: with bNoRoom the lines not yet put in a room, else those in a room.
        /// iNight is the night of dtDate in the line.
        /// </summary>
        public DataView dv(bool bHeadOffice, short iItemId, DateTime dtStart, DateTime dtEnd, DateTime dtDate, CRoomsBoardFilter Filter, bool bNoRoom)
        {
            // The columns are added as ints, then dates, bools and strings, and Rows.Add below
            // must supply values in exactly that order.
            DataTable t = new DataTable("Table");
            foreach (string s in new string[] { "iItemId", "iOrderId", "iLineType", "iReservationsLineId", "iResLineId", "iSubItemId", "i_RoomId", "iAdults", "iChilds", "iInfants",
                "iBoardBase", "iRoomStatus", "iFlag", "iOTH_HU", "iResMode", "iAgentId", "iPackageId", "iNights", "iNight" })
                t.Columns.Add(s, typeof(int));
            foreach (string s in new string[] { "dt_Start", "dt_End" })
                t.Columns.Add(s, typeof(DateTime));
            foreach (string s in new string[] { "bPaid", "bRoomBlock", "bInternetRes", "bCoupon", "bCouponRecieved" })
                t.Columns.Add(s, typeof(bool));
            foreach (string s in new string[] { "asDailyBoardBase", "sClientName", "sRemark", "sLineRemark", "sOperationRemark", "sMainenanceDesc", "sCheckInTime", "sCheckOutTime" })
                t.Columns.Add(s, typeof(string));

            foreach (CCalendarRooms_InMemoryList_Line L in _lst)
            {
                // Keeps only Reservation lines of the item that hold a night between dtStart and
                // dtEnd.
                if (L.eLineType != eOrderLineType_t.Reservation || !bOfItem(L, bHeadOffice, iItemId) || !bInRange(L, dtStart, dtEnd)) continue;
                // A null Filter, or a zero in one of its fields, means no filter on that field.
                if (Filter != null && ((Filter.iSubItemId > 0 && L.iSubItemId != Filter.iSubItemId) || (Filter.iItemBranchId > 0 && L.iItemBranchId != Filter.iItemBranchId))) continue;
                // With bNoRoom, keeps the lines whose room is 0; without it, keeps the lines that
                // have a room.
                if (bNoRoom != (L.i_RoomId == 0)) continue;
                // asDailyBoardBase is always an empty string here. iNight is worked out against
                // dtDate on each call.
                t.Rows.Add(L.iItemId, L.iOrderId, (int)L.eLineType, L.iReservationsLineId, L.iResLineId, L.iSubItemId, L.i_RoomId, L.iAdults, L.iChilds, L.iInfants,
                    L.iBoardBase, L.iRoomStatus, L.iFlag, L.iOTH_HU, L.iResMode, L.iAgentId, L.iPackageId, L.iNights, L.iNight(dtDate),
                    L.dt_Start, L.dt_End, L.bPaid, L.bRoomBlock, L.bInternetRes, L.bCoupon, L.bCouponRecieved,
                    "", L.sClientName, L.sRemark, L.sLineRemark, L.sOperationRemark, L.sMainenanceDesc, L.sCheckInTime, L.sCheckOutTime);
            }
            // Gives the same order as Fill's query: sub item, room, then start.
            t.DefaultView.Sort = "iSubItemId, i_RoomId, dt_Start";
            return t.DefaultView;
        }

        /// <summary>The day uses (lines that end before they start) of the item starting between dtStart and dtEnd.</summary>
        public DataView dvDayUse(bool bHeadOffice, short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // The iRoomId column is filled from the line's i_RoomId.
            DataTable t = new DataTable("Table");
            t.Columns.Add("iItemId", typeof(int));
            t.Columns.Add("iRoomId", typeof(int));
            t.Columns.Add("dtStart", typeof(DateTime));
            t.Columns.Add("iRoomStatus", typeof(int));
            foreach (CCalendarRooms_InMemoryList_Line L in _lst)
            {
                // Day uses are chosen by their start date alone, with both ends of the range
                // included.
                if (L.eLineType == eOrderLineType_t.Reservation && L.bDayUse && bOfItem(L, bHeadOffice, iItemId) && dtStart.Date <= L.dt_Start.Date && L.dt_Start.Date <= dtEnd.Date)
                    t.Rows.Add(L.iItemId, L.i_RoomId, L.dt_Start, L.iRoomStatus);
            }
            return t.DefaultView;
        }

        /// <summary>The waiting-list and quotation lines of the item between dtStart and dtEnd.</summary>
        public DataView dvWaitingListOrQuotation(bool bHeadOffice, short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            DataTable t = new DataTable("Table");
            t.Columns.Add("iItemId", typeof(int));
            t.Columns.Add("iRoomId", typeof(int));
            t.Columns.Add("iSubItemId", typeof(int));
            t.Columns.Add("dtStart", typeof(DateTime));
            t.Columns.Add("dtEnd", typeof(DateTime));
            t.Columns.Add("iLineType", typeof(int));
            foreach (CCalendarRooms_InMemoryList_Line L in _lst)
            {
                // Waiting-list and quotation lines use the same night range as the board. The
                // board's room-type and branch filter is not applied to them.
                if ((L.eLineType == eOrderLineType_t.WaitingList || L.eLineType == eOrderLineType_t.Quotation) && bOfItem(L, bHeadOffice, iItemId) && bInRange(L, dtStart, dtEnd))
                    t.Rows.Add(L.iItemId, L.i_RoomId, L.iSubItemId, L.dt_Start, L.dt_End, (int)L.eLineType);
            }
            return t.DefaultView;
        }
    }
}
