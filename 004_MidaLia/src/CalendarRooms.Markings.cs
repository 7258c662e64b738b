/*
 * Holds the calendar form's cell-marking and helper routines. The Mark methods take reservation
 * rows from the in-memory list or from SQL queries on Orders and Reservations. They write flags or
 * room statuses into the CRoom_DayInfo slots of _RoomCal.Rooms, indexed by whole days since the
 * displayed start date. SetCellStyle and MarkSelectedFilterDates restyle HTML cells in webBrowser2
 * directly, storing the applied marking in an eStyle attribute that GetCellStyle reads back.
 * LoadDayRemarks fills per-day remark cells in both browser controls, while the remaining public
 * members expose cell data and message boxes to the interfaces the form implements.
 */
using GalvaRix;
using GalvaRix.RoomsBoard;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using GarbeZa.MyClasses;
using RalteRia.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;
using System.Windows.Forms;

namespace MidaLia
{
    public partial class CalendarRooms : Form, IDragCell, IChangeRoomStatus, IBrainUser, IBlockRoom, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        /// <summary>
        /// Runs four cleanup steps in order, each in its own try block so that a failure in one is
        /// logged and the rest still run. It offers to save pending changes through the update
        /// button handler when _bNeedUpdate is set, persists the window state, removes the form
        /// from the token's Forms list and calls _View.Collect. Closing is never cancelled here.
        /// </summary>
        private void CalendarRooms_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_bNeedUpdate && CMsg.Show(_Settings.Token, _mdb.Msg(129, _Settings.Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
            {
                try
                {
                    // Reuses the update button's click logic by passing its name, so saving on
                    // close follows the same path as a manual update.
                    bt_Click("btUpdate");
                }
                catch (Exception err)
                {

                    CLogger.LogErr($"CalendarRooms_FormClosing btUpdate failed: {err.Message}");
                }
            }
            try
            {
                // Writes the parameter only when the stored value differs, which avoids a database
                // write when the state is unchanged; the key is the form Name plus a suffix, so
                // each form keeps its own setting.
                if (_mdb.GetParam(this.Name + "_WindowState") != this.WindowState.ToString())
                {
                    _mdb.SetParam(this.Name + "_WindowState", this.WindowState.ToString());
                }

            }
            catch (Exception error)
            {
                CLogger.LogErr($"CalendarRooms_FormClosing SetParam failed: {error.Message}");
            }
            try
            {
                // An exception while removing this instance from _Settings.Token.Forms is only
                // logged, so the final Collect call below still runs.
                _Settings.Token.Forms.Remove(this);
            }
            catch (Exception ex)
            {
                CLogger.LogErr($"CalendarRooms_FormClosing Remove failed: {ex.Message}");
            }

            try
            {
                _View.Collect();
            }
            catch (Exception ex)
            {
                CLogger.LogErr($"CalendarRooms_FormClosing Collect failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Reports whether any of the four corners of the element lies inside the form's client
        /// rectangle. Page coordinates are summed up the offset-parent chain, and the scroll offset
        /// is subtracted to get on-screen positions. Example: an element at page top 500 with
        /// ScrollTopOffset 450 is tested at y 50. One corner inside is enough, so a partly visible
        /// cell counts as visible, while an element larger than the form with all four corners
        /// outside counts as not visible.
        /// </summary>
        bool CellVisible(HtmlElement Html,int ScrollTopOffset)
        {
            int x = getXoffset(Html);
            int y = getYoffset(Html)- ScrollTopOffset;
            Rectangle rect = this.ClientRectangle;

            if (rect.Contains(x, y))
            {
                return true;
            }
            rect = this.ClientRectangle;
            // Top-right corner, using the element's client width.
            if (rect.Contains(x + Html.ClientRectangle.Width, y))
            {
                return true;
            }
            rect = this.ClientRectangle;
            // Bottom-left corner, using the element's client height.
            if (rect.Contains(x, y + Html.ClientRectangle.Height))
            {
                return true;
            }
            rect = this.ClientRectangle;
            // Bottom-right corner; if this test also fails, none of the corners is inside and the
            // method returns false.
            if (rect.Contains(x + Html.ClientRectangle.Width, y + Html.ClientRectangle.Height))
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Computes the element's horizontal page position by adding its own left offset to each
        /// offset parent's left offset until the chain ends at null. Example: left 10 inside a
        /// parent at 100 inside a body at 0 gives 110.
        /// </summary>
        private int getXoffset(HtmlElement el)
        {
            int x = el.OffsetRectangle.Left;
            HtmlElement parent;
            for (parent = el.OffsetParent; parent != null; parent = parent.OffsetParent)
            {
                x += parent.OffsetRectangle.Left;
            }
            return x;
        }

        /// <summary>
        /// Same walk as getXoffset but summing top offsets; CellVisible subtracts the scroll
        /// position from this page coordinate.
        /// </summary>
        private int getYoffset(HtmlElement el) 
        {
            int y = el.OffsetRectangle.Top;
            HtmlElement parent;
            for (parent = el.OffsetParent; parent != null; parent = parent.OffsetParent)
            {
                y += parent.OffsetRectangle.Top;
            }
            return y;
        }       

        private void CalendarRooms_Resize(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Scans the MDI children of _Settings.Frm and returns the first whose Name equals the
        /// given string, using an exact, case-sensitive comparison, or null when none matches.
        /// </summary>
        private Form IsFormOpen(string a_sFormName)
        {
            foreach (Form f in _Settings.Frm.MdiChildren)
            {
                if (f.Name == a_sFormName)
                {
                    return f;
                }
            }

            return null;
        }

        /// <summary>
        /// Totals the cleaning time shown in each room's label for the current item and writes the
        /// sum into lblSumCleanTime with two decimals. Rooms come from tblSIRoomsNames through the
        /// SubItems of _Settings.Token.iItemId, and each value is read from the element
        /// lbldCleanTime_ plus the room id. Example: labels reading 1.5, empty and 2 give 3.50.
        /// </summary>
        private void Calc_Sum_dCleanType()
        {
            HtmlElement Html;
            string sql;
            double CleanTimeAmount = 0;
            short sRoomId;

            sql = @"select iRoomId from tblSIRoomsNames where iSubItemId in (select iSubItemId from SubItems where iItemId = @iItemId)";
            sql = sql.Replace("@iItemId", _Settings.Token.iItemId.ToString());
            DataSet tblRooms = _mdb.ds(sql);
            for (int i = 0; i < tblRooms.Tables[0].Rows.Count; i++)
            {
                // Convert.ToInt16 throws OverflowException for ids above the short range, and this
                // conversion sits outside the inner try, so such a row would end the method.
                sRoomId = System.Convert.ToInt16(tblRooms.Tables[0].Rows[i]["iRoomId"]);
                Html = webBrowser2.Document.GetElementById(@"lbldCleanTime_" + sRoomId.ToString());
                try
                {
                    // Empty labels count as zero; a missing element or non-numeric text throws
                    // into the empty catch and leaves the running total unchanged.
                    CleanTimeAmount += Html.InnerHtml == "" ? 0 : System.Convert.ToDouble(Html.InnerHtml);
                }
                catch { }

            }

            Html = webBrowser2.Document.GetElementById("lblSumCleanTime");
            // N2 formats the total with the current culture's group and decimal separators.
            Html.InnerHtml = CleanTimeAmount.ToString("N2");

        }
        /// <summary>
        /// Looks up the stored cleaning time for one room and cleaning type of the current item in
        /// RoomsCleanTime. It returns 0 without querying when either id is zero or negative, and
        /// also returns 0 when the query or the conversion fails, because the exception is
        /// swallowed. Example: room 12, type 3 with a stored dTime of 0.75 returns 0.75, while type
        /// 0 returns 0.
        /// </summary>
        private double GetCleanTime(short iRoomId, short iCleanType)
        {
            double CleanTimeAmount = 0;

            if (iCleanType > 0)
            {
                if (iRoomId > 0)
                {
                    string sql = @"select dTime from RoomsCleanTime where iItemId = @iItemId and iRoomId = @iRoomId and iCleanId = @iCleanId";
                    sql = sql.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                    sql = sql.Replace("@iRoomId", iRoomId.ToString());
                    sql = sql.Replace("@iCleanId", iCleanType.ToString());
                    try
                    {
                        CleanTimeAmount = System.Convert.ToDouble(_mdb.ExecuteScaler(sql));
                    }
                    catch { }

                }
            }
            return CleanTimeAmount;
        }
        /// <summary>
        /// Highlights the cell of every room for every day from dtStart through dtEnd inclusive.
        /// Cells are found by ids of the form item_room_shortdate, and the date text comes from the
        /// current culture's short date format. That id must match the one given to the cell when
        /// the page was rendered; ids not present in the page are skipped.
        /// </summary>
        public void MarkSelectedFilterDates(DateTime dtStart, DateTime dtEnd)
        {
            // When @bHeadOffice is 1 the first disjunct is true and every room qualifies; when it
            // is 0 only rooms of the current item pass. AND binds tighter than OR, so no extra
            // parentheses are needed.
            string sql = @"select iItemId, iRoomId from tblSIRoomsNames where (@bHeadOffice = 1 or @bHeadOffice = 0 and iItemId = @iItemId)";
            sql = sql.Replace("@iItemId", _Settings.Token.iItemId.ToString());
            sql = sql.Replace("@bHeadOffice", (_Settings.Token.bHeadOffice ? "1" : "0"));
            HtmlElement el;
            short ItemId, RoomId;
            DataSet tblRooms = _mdb.ds(sql);
            for (int i = 0; i < tblRooms.Tables[0].Rows.Count; i++)
            {
                ItemId = System.Convert.ToInt16(tblRooms.Tables[0].Rows[i]["iItemId"]);
                RoomId = System.Convert.ToInt16(tblRooms.Tables[0].Rows[i]["iRoomId"]);
                // The end is inclusive: a range from a start day to two days later visits three
                // days, with one lookup per room per day.
                for (DateTime dtDate = dtStart; dtDate <= dtEnd; dtDate = dtDate.AddDays(1))
                {
                    el = webBrowser2.Document.GetElementById(ItemId.ToString() + "_" + RoomId.ToString() + "_" + dtDate.ToShortDateString());
                    if (el != null)
                    {
                        this.SetCellStyle(el, eCellStyle_t.SelectedFilterVacancyDates);
                    }
                }
            }

        }
        /// <summary>
        /// Writes the room status of day-use rows into the in-memory calendar model. Rows come from
        /// _InMemoryList when it exists. Otherwise a query selects reservation lines whose end is
        /// before their start and whose start lies in the range, restricted by the status and
        /// line-type filters. Each row is mapped to its room in _RoomCal.Rooms and to a day slot by
        /// its distance in days from dtStart.
        /// </summary>
        private void MarkDayUse(DateTime dtStart, DateTime dtEnd)
        {
            try
            {
                // The finally block resets this flag on every exit path, including the return
                // after the loop and a logged exception.
                _mdb.bKeepConnOpen = true;
                String sql;
                DataView dv;
                short iItemId, iRoomId, iRoomStatus;
                DateTime dtDayUse;

                if (_InMemoryList != null)
                {
                    dtDayUse = dtStart;
                    dv = _InMemoryList.dvDayUse(_Settings.Token.bHeadOffice, _Settings.Token.iItemId, dtDayUse, dtEnd);
                }
                else
                {


                    sql = @"select O.iItemId, R.iRoomId, R.dtStart, R.iRoomStatus from Orders as O inner join Reservations as R on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType";
                    sql += @" where (@bHeadOffice = 1 or @bHeadOffice = 0 and O.iItemId = @iItemId) and O.iStatus = 1 and O.iLineType = 0 and R.dtEnd < R.dtStart";
                    sql += @" and '@dtStart' <= R.dtStart and R.dtStart <= '@dtEnd'";
                    sql += @" and R.iLineStatus = 1 and R.iRoomId > 0";
                    // Grouping collapses duplicate room, day and status rows. Sorting status
                    // descending means that, among several statuses for one room and day, the
                    // lowest is processed last and is the value left in the slot. Example:
                    // statuses 3 and 1 on the same day leave 1.
                    sql += @" GROUP BY O.iItemId, R.iRoomId, R.dtStart, R.iRoomStatus";
                    sql += @" ORDER BY O.iItemId, R.iRoomId, R.dtStart, R.iRoomStatus desc";
                    sql = sql.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                    sql = sql.Replace("@bHeadOffice", (_Settings.Token.bHeadOffice ? "1" : "0"));
                    // Dates are inserted as yyyy-MM-dd inside quoted literals, so the query text
                    // does not depend on the client's culture settings.
                    sql = sql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                    sql = sql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                    dv = _mdb.ds(sql).Tables[0].DefaultView;
                }

                for (int i = 0; i < dv.Count; i++)
                {
                    iItemId = System.Convert.ToInt16(dv[i]["iItemId"]);
                    iRoomId = System.Convert.ToInt16(dv[i]["iRoomId"]);
                    dtDayUse = System.Convert.ToDateTime(dv[i]["dtStart"]);
                    iRoomStatus = System.Convert.ToInt16(dv[i]["iRoomStatus"]);

                    try
                    {
                        // Any failure while resolving the room or the day slot, such as an unknown
                        // key or an index outside aDayInfo, goes to the empty catch, so only that
                        // row is skipped.
                        RoomKey k = new RoomKey(iItemId, iRoomId);
                        CRoom room = _RoomCal.Rooms[k];
                        // The slot index is the whole-day difference from dtStart: with dtStart on
                        // the 10th and a day use on the 12th the index is 2. Days truncates
                        // partial days.
                        int iDateIndex = (dtDayUse - dtStart).Days;
                        CRoom_DayInfo roomDayInfo = (CRoom_DayInfo)room.aDayInfo.GetValue(iDateIndex);
                        roomDayInfo.RoomStatus = iRoomStatus;

                    }
                    catch
                    {
                    }
                }
                return;
            }
            catch (Exception err)
            {
                CLogger.LogErr("MarkDayUse", err);
            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }
        }
        /// <summary>
        /// Flags each room day in the range that is covered by a waiting-list or quotation line by
        /// setting WaitList or Quotation on its CRoom_DayInfo. Lines that carry a room id flag that
        /// room directly. Lines with room id 0 name only a room type and are placed on one room of
        /// their sub-item, found through tblSIRoomsNames. The in-memory list is used when it exists
        /// and starts no later than dtStart; otherwise the database is queried day by day. In both
        /// paths the end date is exclusive.
        /// </summary>
        private void MarkWaitingList(DateTime dtStart, DateTime dtEnd)
        {
            String sql;
            short iItemId, iRoomId;
            DateTime dtDate;
            DataView dv;
            DataRowView drv;
            Int32 iSubItemId;

            // Loaded lazily in the memory path, only when a room-type line is first met, then
            // reused for every later day.
            DataSet tblRooms = null;

            #region Based On Memory
            // If the in-memory list starts after dtStart it cannot cover the range, so execution
            // falls through to the per-day queries below.
            if ((_InMemoryList != null) && (dtStart >= _InMemoryList.dtStartAt))
            {

                DataView dvMem = _InMemoryList.dvWaitingListOrQuotation(_Settings.Token.bHeadOffice, _Settings.Token.iItemId, dtStart, dtEnd);
                // The outer loop runs once per day and the inner loops scan every in-memory row,
                // so the work grows with days times rows.
                for (DateTime dtDateOut = dtStart; dtDateOut < dtEnd; dtDateOut = dtDateOut.AddDays(1))
                {
                    for (int i = 0; i < dvMem.Count; i++)
                    {
                        drv = dvMem[i];
                        if (System.Convert.ToInt16(drv["iRoomId"]) > 0)
                        {
                            // A line covers a day when its start is on or before the day and the
                            // day is before its end plus one day, so the end date itself counts.
                            // Example: a line from the 5th to the 7th covers the 5th, 6th and 7th.
                            if (System.Convert.ToDateTime(drv["dtStart"]) <= dtDateOut)
                            {
                                if (dtDateOut < System.Convert.ToDateTime(drv["dtEnd"]).AddDays(1))
                                {
                                    iItemId = System.Convert.ToInt16(drv["iItemId"]);
                                    iRoomId = System.Convert.ToInt16(drv["iRoomId"]);
                                    dtDate = dtDateOut;
                                    RoomKey k = new RoomKey(iItemId, iRoomId);
                                    CRoom room = null;
                                    try
                                    {
                                        room = _RoomCal.Rooms[k];

                                    }
                                    catch
                                    {
                                    }
                                    if (room != null)
                                    {
                                        int iDateIndex = (dtDateOut - dtStart).Days;
                                        CRoom_DayInfo roomDayInfo = (CRoom_DayInfo)(room.aDayInfo.GetValue(iDateIndex));
                                        short iLineType = System.Convert.ToInt16(drv["iLineType"]);
                                        // A quotation is skipped on a day already flagged as
                                        // waiting list. A waiting list processed after a quotation
                                        // still sets its flag, which leaves both flags set.
                                        if (iLineType == (short)eOrderLineType_t.WaitingList)
                                        {
                                            roomDayInfo.WaitList = true;
                                        }
                                        else if ((iLineType == (short)eOrderLineType_t.Quotation) && !roomDayInfo.WaitList)
                                        {
                                            roomDayInfo.Quotation = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //Room Types
                    dvMem.Sort = "iLineType DESC";

                    // Room-type rows are scanned after the Sort above orders by iLineType
                    // descending, so the higher line type picks a room first for the day. The sort
                    // stays on dvMem for the following days as well.
                    for (int i = 0; i < dvMem.Count; i++)
                    {
                        drv = dvMem[i];
                        if (System.Convert.ToInt16(drv["iRoomId"]) == 0)
                        {
                            if (System.Convert.ToDateTime(drv["dtStart"]) <= dtDateOut)
                            {
                                if (dtDateOut < System.Convert.ToDateTime(drv["dtEnd"]).AddDays(1))
                                {
                                    if (tblRooms == null)
                                    {
                                        sql = @"select iSubItemId, iRoomId from tblSIRoomsNames where (@bHeadOffice = 1 or @bHeadOffice = 0 and iItemId = @iItemId)";
                                        sql = sql.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                                        sql = sql.Replace("@bHeadOffice", (_Settings.Token.bHeadOffice ? "1" : "0"));
                                        tblRooms = _mdb.ds(sql);
                                    }

                                    iItemId = System.Convert.ToInt16(drv["iItemId"]);
                                    iSubItemId = System.Convert.ToInt16(drv["iSubItemId"]);
                                    dtDate = dtDateOut;
                                    dv = tblRooms.Tables[0].DefaultView;
                                    // The shared DefaultView is refiltered to the rooms of this
                                    // line's sub-item; each new filter replaces the previous one.
                                    dv.RowFilter = @"iSubItemId = " + iSubItemId.ToString();
                                    // bWL and bQO stop both search passes as soon as one room is
                                    // flagged, so a room-type line marks at most one room per day.
                                    bool bWL = false, bQO = false;

                                    // First pass: accepts only a room that has neither flag and no
                                    // order on that day (iOrderId 0), so the line goes to a free
                                    // room when one exists.
                                    for (int i2 = 0; (!bWL && !bQO) && (i2 < dv.Count); i2++)
                                    {
                                        iRoomId = System.Convert.ToInt16(dv[i2]["iRoomId"]);
                                        RoomKey k = new RoomKey(iItemId, iRoomId);
                                        CRoom room = null;
                                        try
                                        {
                                            room = _RoomCal.Rooms[k];

                                        }
                                        catch
                                        {
                                        }
                                        if (room != null)
                                        {
                                            int iDateIndex = (dtDateOut - dtStart).Days;
                                            CRoom_DayInfo roomDayInfo = (CRoom_DayInfo)(room.aDayInfo.GetValue(iDateIndex));
                                            short iLineType = System.Convert.ToInt16(drv["iLineType"]);
                                            if (iLineType == (short)eOrderLineType_t.WaitingList)
                                            {
                                                if (!roomDayInfo.WaitList && !roomDayInfo.Quotation)
                                                {
                                                    if (roomDayInfo.iOrderId == 0)
                                                    {
                                                        roomDayInfo.WaitList = true;
                                                        bWL = true;
                                                    }
                                                }
                                            }
                                            else if (iLineType == (short)eOrderLineType_t.Quotation)
                                            {
                                                if (!roomDayInfo.WaitList && !roomDayInfo.Quotation)
                                                {
                                                    if (roomDayInfo.iOrderId == 0)
                                                    {
                                                        roomDayInfo.Quotation = true;
                                                        bQO = true;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Second pass, reached only when no free room was found: drops
                                    // the iOrderId check and takes the first room without either
                                    // flag. If every room is already flagged, the line marks
                                    // nothing.
                                    if (!bWL && !bQO)
                                    {
                                        for (int i2 = 0; (!bWL && !bQO) && (i2 < dv.Count); i2++)
                                        {
                                            iRoomId = System.Convert.ToInt16(dv[i2]["iRoomId"]);
                                            RoomKey k = new RoomKey(iItemId, iRoomId);
                                            CRoom room = null;
                                            try
                                            {
                                                room = _RoomCal.Rooms[k];

                                            }
                                            catch
                                            {
                                            }
                                            if (room != null)
                                            {
                                                int iDateIndex = (dtDate - dtStart).Days;
                                                CRoom_DayInfo roomDayInfo = (CRoom_DayInfo)(room.aDayInfo.GetValue(iDateIndex));
                                                short iLineType = System.Convert.ToInt16(drv["iLineType"]);
                                                if (iLineType == (short)eOrderLineType_t.WaitingList)
                                                {
                                                    if (!roomDayInfo.WaitList && !roomDayInfo.Quotation)
                                                    {
                                                        roomDayInfo.WaitList = true;
                                                        bWL = true;
                                                    }
                                                }
                                                else if (iLineType == (short)eOrderLineType_t.Quotation)
                                                {
                                                    if (!roomDayInfo.WaitList && !roomDayInfo.Quotation)
                                                    {
                                                        roomDayInfo.Quotation = true;
                                                        bQO = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The memory path has handled the whole range, so the database path below is
                // skipped.
                return;
            }
            #endregion
            // Database path: two queries per day, one for lines already assigned a room and one
            // for room-type lines. The day's work sits in a try, so a failing day is logged and
            // the next day is still processed.
            for (DateTime dtDateOut = dtStart; dtDateOut < dtEnd; dtDateOut = dtDateOut.AddDays(1))
            {
                try
                {
                    sql = @"select O.iItemId, R.iRoomId, O.iLineType from Orders as O inner join Reservations as R on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType";
                    // Coverage is start on or before the day and the day on or before the end, so
                    // the end date counts as it does in the memory path.
                    sql += @" where (@bHeadOffice = 1 or @bHeadOffice = 0 and O.iItemId = @iItemId) and O.iStatus = 1 and (O.iLineType = 2 or O.iLineType = 1) and R.dtStart <= '@dtDate' and '@dtDate' <= R.dtEnd and R.iLineStatus = 1 and R.iRoomId > 0";
                    sql = sql.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                    sql = sql.Replace("@bHeadOffice", (_Settings.Token.bHeadOffice ? "1" : "0"));
                    sql = sql.Replace("@dtDate", dtDateOut.ToString("yyyy-MM-dd"));


                    DataSet tblOrders = _mdb.ds(sql);
                    for (int i = 0; i < tblOrders.Tables[0].Rows.Count; i++)
                    {
                        iItemId = System.Convert.ToInt16(tblOrders.Tables[0].Rows[i]["iItemId"]);
                        iRoomId = System.Convert.ToInt16(tblOrders.Tables[0].Rows[i]["iRoomId"]);
                        dtDate = dtDateOut;
                        RoomKey k = new RoomKey(iItemId, iRoomId);
                        CRoom room = null;
                        try
                        {
                            room = _RoomCal.Rooms[k];

                        }
                        catch
                        {
                        }
                        if (room != null)
                        {
                            int iDateIndex = (dtDateOut - dtStart).Days;
                            CRoom_DayInfo roomDayInfo = (CRoom_DayInfo)(room.aDayInfo.GetValue(iDateIndex));
                            short iLineType = System.Convert.ToInt16(tblOrders.Tables[0].Rows[i]["iLineType"]);
                            // In this path both flags are set independently, without the
                            // waiting-list check the memory path applies before setting a
                            // quotation.
                            if (iLineType == (short)eOrderLineType_t.WaitingList)
                            {
                                roomDayInfo.WaitList = true;

                            }
                            else if (iLineType == (short)eOrderLineType_t.Quotation)
                            {
                                roomDayInfo.Quotation = true;
                            }
                        }
                    }



                    sql = @"select O.iItemId, R.iSubItemId, R.iRoomId, O.iLineType from Orders as O inner join Reservations as R on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType";
                    // Ordered by line type descending, like the Sort in the memory path, so the
                    // higher line type claims a room first.
                    sql += @" where (@bHeadOffice = 1 or @bHeadOffice = 0 and O.iItemId = @iItemId) and O.iStatus = 1 and (O.iLineType = 2 or O.iLineType = 1) and R.dtStart <= '@dtDate' and '@dtDate' <= R.dtEnd and R.iLineStatus = 1 and R.iRoomId = 0 Order by O.iLineType DESC";
                    sql = sql.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                    sql = sql.Replace("@bHeadOffice", (_Settings.Token.bHeadOffice ? "1" : "0"));
                    sql = sql.Replace("@dtDate", dtDateOut.ToString("yyyy-MM-dd"));
                    tblOrders = _mdb.ds(sql);

                    // Room names are queried only on days that have room-type lines; otherwise the
                    // loop below does not run, so tblRooms is never read while still null.
                    if (tblOrders.Tables[0].Rows.Count > 0)
                    {
                        sql = @"select iSubItemId, iRoomId from tblSIRoomsNames where (@bHeadOffice = 1 or @bHeadOffice = 0 and iItemId = @iItemId)";
                        sql = sql.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                        sql = sql.Replace("@bHeadOffice", (_Settings.Token.bHeadOffice ? "1" : "0"));
                        tblRooms = _mdb.ds(sql);
                    }

                    for (int i = 0; i < tblOrders.Tables[0].Rows.Count; i++)
                    {
                        iItemId = System.Convert.ToInt16(tblOrders.Tables[0].Rows[i]["iItemId"]);
                        iSubItemId = System.Convert.ToInt32(tblOrders.Tables[0].Rows[i]["iSubItemId"]);
                        short iLineType = System.Convert.ToInt16(tblOrders.Tables[0].Rows[i]["iLineType"]);
                        dtDate = dtDateOut;
                        dv = tblRooms.Tables[0].DefaultView;
                        dv.RowFilter = @"iSubItemId = " + iSubItemId.ToString();
                        bool bWL = false, bQO = false;

                        // First pass: a waiting-list line needs an unflagged room with no order on
                        // that day, while a quotation line takes the first unflagged room
                        // regardless of iOrderId.
                        for (int i2 = 0; (!bWL && !bQO) && (i2 < dv.Count); i2++)
                        {
                            iRoomId = System.Convert.ToInt16(dv[i2]["iRoomId"]);
                            RoomKey k = new RoomKey(iItemId, iRoomId);
                            CRoom room = null;
                            try
                            {
                                room = _RoomCal.Rooms[k];

                            }
                            catch
                            {
                            }
                            if (room != null)
                            {
                                int iDateIndex = (dtDateOut - dtStart).Days;
                                CRoom_DayInfo roomDayInfo = (CRoom_DayInfo)(room.aDayInfo.GetValue(iDateIndex));
                                if (iLineType == (short)eOrderLineType_t.WaitingList)
                                {
                                    if (!roomDayInfo.WaitList && !roomDayInfo.Quotation)
                                    {
                                        if (roomDayInfo.iOrderId == 0)
                                        {
                                            roomDayInfo.WaitList = true;
                                            bWL = true;
                                        }
                                    }
                                }
                                else if (iLineType == (short)eOrderLineType_t.Quotation)
                                {
                                    if (!roomDayInfo.WaitList && !roomDayInfo.Quotation)
                                    {
                                        roomDayInfo.Quotation = true;
                                        bQO = true;
                                    }
                                }
                            }
                        }
                        // Fallback pass, as in the memory path: the first room with neither flag,
                        // whether or not it has an order.
                        if (!bWL && !bQO)
                        {
                            for (int i2 = 0; (!bWL && !bQO) && (i2 < dv.Count); i2++)
                            {
                                iRoomId = System.Convert.ToInt16(dv[i2]["iRoomId"]);
                                RoomKey k = new RoomKey(iItemId, iRoomId);
                                CRoom room = null;
                                try
                                {
                                    room = _RoomCal.Rooms[k];

                                }
                                catch
                                {
                                }
                                if (room != null)
                                {
                                    int iDateIndex = (dtDate - dtStart).Days;
                                    CRoom_DayInfo roomDayInfo = (CRoom_DayInfo)(room.aDayInfo.GetValue(iDateIndex));
                                    if (iLineType == (short)eOrderLineType_t.WaitingList)
                                    {
                                        if (!roomDayInfo.WaitList && !roomDayInfo.Quotation)
                                        {
                                            roomDayInfo.WaitList = true;
                                            bWL = true;
                                        }
                                    }
                                    else if (iLineType == (short)eOrderLineType_t.Quotation)
                                    {
                                        if (!roomDayInfo.WaitList && !roomDayInfo.Quotation)
                                        {
                                            roomDayInfo.Quotation = true;
                                            bQO = true;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception err)
                {
                    CLogger.LogErr("MarkWaitingList", err);
                }
            }
        }

        /// <summary>
        /// Changes the inline CSS of a calendar cell to show one of five markings and records the
        /// marking's numeric value in the eStyle attribute for GetCellStyle. Border markings are
        /// applied by text replacement: the default thin black border is swapped for the marking's
        /// border when present, and otherwise a border declaration is appended after a semicolon. A
        /// null element or an unhandled value returns without changes.
        /// </summary>
        private void SetCellStyle(HtmlElement el, eCellStyle_t eCellStyle)
        {
            if (el == null)
            {
                return;
            }
            string style = el.Style;

            switch (eCellStyle)
            {
                case eCellStyle_t.WaitingList:
                    {
                        if (style != null)
                        {
                            // Waiting list replaces a quotation border already on the cell, so the
                            // waiting-list border is shown whichever marking is applied first.
                            if (style.IndexOf(@"black 1px solid") > -1)
                            {
                                style = style.Replace(@"black 1px solid", @"orange 2px solid");
                            }
                            else if (style.IndexOf(@"rgb(102,136,49) 2px solid") > -1)
                            {
                                style = style.Replace(@"rgb(102,136,49) 2px solid", @"orange 2px solid");
                            }
                            else
                            {
                                style += @";border:orange 2px solid";
                            }
                        }
                        else
                        {
                            // Appending to a null string yields just the declaration with its
                            // leading semicolon.
                            style += @";border:orange 2px solid";
                        }

                        el.Style = style;

                        el.SetAttribute("eStyle", ((int)eCellStyle).ToString());
                    }
                    break;
                case eCellStyle_t.Quotation:
                    {
                        if (style != null)
                        {
                            if (style.IndexOf(@"black 1px solid") > -1)
                            {
                                style = style.Replace(@"black 1px solid", @"rgb(102,136,49) 2px solid");
                            }
                            else if (style.IndexOf(@"orange 2px solid") == -1)
                            {
                                style += @";border:rgb(102,136,49) 2px solid";
                            }
                        }
                        else
                        {
                            style += @";border:rgb(102,136,49) 2px solid";
                        }

                        el.Style = style;
                        el.SetAttribute("eStyle", ((int)eCellStyle).ToString());
                    }
                    break;
                case eCellStyle_t.SelectedFilterVacancyDates:
                    {
                        // Replace swaps every occurrence of transparent in the style for the
                        // highlight value, not only the one in the background declaration.
                        if (style != null && style.IndexOf(@"BACKGROUND-COLOR: transparent") > -1)
                        {
                            style = style.Replace(@"transparent", @"#FFFF00");
                        }
                        else
                        {
                            style += @";background-color:#FFFF00";
                        }
                        el.Style = style;
                        el.SetAttribute("eStyle", ((int)eCellStyle).ToString());
                    }
                    break;
                case eCellStyle_t.bHasDayUse:
                    {
                        if (style != null)

                        {
                            if (style.IndexOf(@"black 1px solid") > -1)
                            {
                                // Day-use cells get a thicker solid border; the checked-out
                                // variant below differs only in using a dashed border.
                                style = style.Replace(@"black 1px solid", @"#7D32FF 3px solid");
                            }
                            else
                            {
                                style += @";border:#7D32FF 3px solid";
                            }
                        }
                        else
                        {
                            style += @";border:#7D32FF 3px solid";
                        }

                        el.Style = style;
                        el.SetAttribute("eStyle", ((int)eCellStyle).ToString());
                    }
                    break;
                case eCellStyle_t.bHasDayUse_CheckedOut:
                    {
                        if (style != null)

                        {
                            if (style.IndexOf(@"black 1px solid") > -1)
                            {
                                style = style.Replace(@"black 1px solid", @"#7D32FF 3px dashed");
                            }
                            else
                            {
                                style += @";border:#7D32FF 3px dashed";
                            }
                        }
                        else
                        {
                            style += @";border:#7D32FF 3px dashed";
                        }

                        el.Style = style;
                        el.SetAttribute("eStyle", ((int)eCellStyle).ToString());
                    }
                    break;

                // Other enum values leave the cell's style untouched and do not set eStyle.
                default: return;
            }
           

        }
        /// <summary>
        /// Reads back the marking stored by SetCellStyle. A missing or non-numeric eStyle attribute
        /// makes the conversion fail and maps to the enum's value 0, and numbers outside the enum
        /// are cast through unchanged.
        /// </summary>
        private eCellStyle_t GetCellStyle(HtmlElement el)
        {
            int iStyle;
            try
            {
                iStyle = System.Convert.ToInt32(el.GetAttribute("eStyle"));
            }
            catch
            {
                iStyle = 0;
            }

            return (eCellStyle_t)iStyle;
        }

        /// <summary>
        /// Clears the remark cells for the displayed days, then loads day remarks for the range
        /// from tblRemarks and fills them in. iRefId is the day count from a fixed reference date.
        /// Cells in webBrowser2 have ids RemarkKey;n with n the column index. Daily mode shows an
        /// asterisk with the remark as tooltip; other modes show the encoded text and also reveal a
        /// marker in webBrowser1.
        /// </summary>
        private void LoadDayRemarks(DateTime dtStart, DateTime dtEnd)
        {
            HtmlElement el;
            string sql;
            DataSet tblRemarks;
            int iRefId, iStartRefId, iEndRefId;
            string sRemark = "";
            #region Load DayRemarks
            try
            {
                int Indx;
                DateTime dtLoc;
                Indx = 0;
                // In Day_Across_Rooms mode the range starts one day later and indices start at 1,
                // so column 0 is neither cleared nor filled.
                if (_ePeriodMode == EldeTro.ePeriod_t.Day_Across_Rooms)
                {
                    dtStart = dtStart.AddDays(1);
                    Indx++;
                }
                for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                {
                    string key = "RemarkKey;" + Indx.ToString();
                    el = webBrowser2.Document.GetElementById(key);
                    // A missing RemarkKey cell makes el null and throws here, and the outer catch
                    // logs it, which ends the whole load.
                    el.SetAttribute("Title", string.Empty);
                    el.InnerHtml = string.Empty;
                    Indx += 1;
                }

                // Example: with dtStart three days after the reference date, iStartRefId is 3, and
                // the query selects ids from 3 through iEndRefId inclusive.
                iStartRefId = (dtStart - System.Convert.ToDateTime("2000-01-01")).Days;
                iEndRefId = (dtEnd - System.Convert.ToDateTime("2000-01-01")).Days;
                sql = @"select iRefId, sRemark from tblRemarks where iItemId = @iItemId and iRefType = @iRefType and iRefId >= @iDtStart and iRefId <= @iDtEnd";
                // Head-office stations read remarks stored under the parent item; other users read
                // remarks stored under their own item.
                sql = sql.Replace("@iItemId", _Settings.Token.bHeadOfficeStation ? _Settings.Token.iParentItemId.ToString() : _Settings.Token.iItemId.ToString());
                sql = sql.Replace("@iRefType", "5");
                sql = sql.Replace("@iDtStart", iStartRefId.ToString());
                sql = sql.Replace("@iDtEnd", iEndRefId.ToString());
                tblRemarks = _mdb.ds(sql);
                for (int i = 0; i < tblRemarks.Tables[0].Rows.Count; i++)
                {
                    iRefId = System.Convert.ToInt32(tblRemarks.Tables[0].Rows[i]["iRefId"]);
                    try
                    {
                        // A DBNull remark becomes an empty string, and the length check below then
                        // skips it.
                        sRemark = tblRemarks.Tables[0].Rows[i]["sRemark"].ToString();
                    }
                    catch
                    {
                        sRemark = "";
                    }

                    dtLoc = System.Convert.ToDateTime("2000-01-01").AddDays(iRefId);
                    // Turns the id back into a date and then into an offset from dtStart. In
                    // Day_Across_Rooms mode dtStart was already moved one day later, and adding 1
                    // restores the numbering used while clearing.
                    Indx = (dtLoc - dtStart).Days;
                    string key = "RemarkKey;" + (_ePeriodMode == EldeTro.ePeriod_t.Day_Across_Rooms ? (Indx + 1) : Indx).ToString();
                    el = webBrowser2.Document.GetElementById(key);
                    if ((el != null) && (sRemark != null) && (sRemark.Length > 0))
                    {

                        if (_ePeriodMode == EldeTro.ePeriod_t.Daily)
                        {
                            el.SetAttribute("Title", tblRemarks.Tables[0].Rows[i]["sRemark"].ToString());
                            if (tblRemarks.Tables[0].Rows[i]["sRemark"].ToString().Length > 0)
                            {
                                el.InnerHtml = "*";
                            }
                        }
                        else
                        {
                            // HtmlEncode escapes markup first and newlines become break tags
                            // afterwards, so only the inserted breaks act as HTML.
                            el.InnerHtml = System.Net.WebUtility.HtmlEncode(tblRemarks.Tables[0].Rows[i]["sRemark"].ToString()).Replace("\n", "<br />");
                        }
                    }

                    // The webBrowser1 element id is built with CRoomCalendar.DDateFormat, so it
                    // must match the id given to that element when the page was built.
                    key = "DayRemark;" + CRoomCalendar.DDateFormat(dtLoc);
                    el = webBrowser1.Document.GetElementById(key);
                    if ((el != null) && (sRemark != null) && (sRemark.Length > 0) && (_ePeriodMode != EldeTro.ePeriod_t.Daily))
                    {
                        // Invokes the page's Show script with the element id; the title receives
                        // the raw remark with newlines replaced, without HTML encoding.
                        webBrowser1.Document.InvokeScript("Show", new string[] { el.Id });
                        el.SetAttribute(@"title", tblRemarks.Tables[0].Rows[i]["sRemark"].ToString().Replace("\n", "<br />"));

                    }
                }
            }
            catch (Exception err)
            {
                CLogger.LogErr("CalendarRooms.LoadDayRemarks", err);
            }
            #endregion
        }

        /// <summary>
        /// Refreshes when the MDI child is activated, but only after both browser controls report
        /// loaded, so activation before the pages finish loading does nothing.
        /// </summary>
        private void CalendarRooms_Activated(object sender, EventArgs e)
        {
            if (IsMdiChild)
            {
                if (bWebBrowser1Loaded && bWebBrowser2Loaded)
                {
                    this.RefreshDisplay(e);
                }
            }

        }

        /// <summary>
        /// Creates elements in webBrowser2's document, the one whose cells the marking methods
        /// above look up.
        /// </summary>
        public HtmlElement CreateElement(string Element) =>
            webBrowser2.Document.CreateElement(Element);

        /// <summary>
        /// Inform, Confirm and Note wrap CMsg.Show with fixed buttons and icons. Confirm returns
        /// true only when the result is OK, so Cancel or closing the box counts as false.
        /// </summary>
        public void Inform(string Information) =>
            CMsg.Show(_Settings.Token, Information, MessageBoxButtons.OK, MessageBoxIcon.Information);

        public bool Confirm(string Confirmation) =>
            CMsg.Show(_Settings.Token, Confirmation, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK;

        public void Note(string Notation) =>
            CMsg.Show(_Settings.Token, Notation, MessageBoxButtons.OK, MessageBoxIcon.Warning);

        /// <summary>
        /// True only when Parking occurs after the first character: an id that starts with Parking
        /// gives index 0 and returns false.
        /// </summary>
        public bool IsCellParking(string Id) =>
            Id.IndexOf("Parking") > 0;

        /// <summary>
        /// Resolves the id through CellFromId and returns item, room, date, sub-item and the room
        /// day's order id in that order.
        /// </summary>
        public Tuple<short, short, DateTime, int, int> CellProps(string Id)
        {
            var c = CellFromId(Id);
            short iItemId = c.ItemId;
            short iRoomId = c.RoomId;
            DateTime dtDate = c.Date;
            int iSubItemId = c.SubItemId;
            int iOrderId = c.RoomDay.MoreData.iOrderId;
            return new Tuple<short, short, DateTime, int, int>(iItemId, iRoomId, dtDate, iSubItemId, iOrderId);
        }

        /// <summary>
        /// Checks edit rights through GalvaRix.Misc.HasEdtPermission, passing the item's parent id
        /// taken from the token. On refusal it shows a message before returning false, so callers
        /// need not report it themselves.
        /// </summary>
        public bool HasEdtPermission(short ItemId, int OrderId) {
            var b = GalvaRix.Misc.HasEdtPermission("CalendarRooms.OnDragDrop", _Token.eUserPermission, new CDBInterface(_mdb, null, _Token.Cache), ItemId, _Token.GetItem(ItemId).iParentItemId, OrderId, 0);
            if (!b) CMsg.Show(_Token, _mdb.Msg(1984, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return b;
        }

        /// <summary>
        /// Reads the source element's identity from its custom HTML attributes rather than from the
        /// room model. An id not found in the page makes el null, and an empty or non-numeric
        /// attribute makes its conversion throw, so every attribute must be set on the element.
        /// </summary>
        public Tuple<short, int, int, DateTime, short, short, int> SourceProps(string Id)
        {

            HtmlElement el;
            short iFromItemId;
            int iFromSubItemId, iFromOrderId;
            DateTime dtFromDt;
            short iFromRoomId, iFromResLineId;
            int iFromReservationsLineId;

            el = webBrowser2.Document.GetElementById(Id);
            iFromItemId = System.Convert.ToInt16(el.GetAttribute("iItemId"));
            iFromSubItemId = System.Convert.ToInt32(el.GetAttribute("iSubItemId"));
            iFromOrderId = System.Convert.ToInt32(el.GetAttribute("iOrderId"));
            dtFromDt = System.Convert.ToDateTime(el.GetAttribute("dtDate"));
            iFromRoomId = System.Convert.ToInt16(el.GetAttribute("iRoomId"));
            iFromResLineId = System.Convert.ToInt16(el.GetAttribute("iResLineId"));
            iFromReservationsLineId = System.Convert.ToInt32(el.GetAttribute("iReservationsLineId"));

            return new Tuple<short, int, int, DateTime, short, short, int>(iFromItemId, iFromSubItemId, iFromOrderId, dtFromDt, iFromRoomId, iFromResLineId, iFromReservationsLineId);
        }

        /// <summary>
        /// Fetches the day info for a room slot through _RoomCal.GetCellInfo and packs it into a
        /// tuple. The second and fourth items both come from MoreData.iReservationsLineId, so they
        /// are always equal.
        /// </summary>
        public Tuple<short, int, short, int, bool> CellInfo(int SubItemId, short RoomId, DateTime Start)
        {
            CRoom_DayInfo roomDayInfo = _RoomCal.GetCellInfo(SubItemId, RoomId, Start);
            short iResLineId = roomDayInfo.iResLineId;
            int iDataSrcLine = roomDayInfo.MoreData.iReservationsLineId;
            short iRoomStatus = roomDayInfo.MoreData.iRoomStatus;
            int iReservationsLineId = roomDayInfo.MoreData.iReservationsLineId;
            bool bRoomBlock = roomDayInfo.MoreData.bRoomBlock;

            return new Tuple<short, int, short, int, bool>(iResLineId, iDataSrcLine, iRoomStatus, iReservationsLineId, bRoomBlock);
        }
    }
}
