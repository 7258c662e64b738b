/*
 * Builds the day-use board in three steps on each drawing: FillLines makes one fresh row per room
 * of the item with empty slots, FillStays places the date's stays into those slots, and GetXml
 * writes the rows for the XSL. The three share _lstLines, so FillLines must run first, and every
 * redraw rebuilds the whole board from the database. The slot times come from item parameters read
 * once in the constructor. A slot already taken by an earlier stay is flagged as overbooked and is
 * not overwritten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using EldeTro;
using EZdb;

namespace MidaLia
{
    /// <summary>
    /// The day-use board: one row per room (CDayUseLineHeader) cut into time slots of the working
    /// day (CDayUseCell), each day-use stay of the date (a line ending before it starts) filling
    /// the slots from its check-in to its check-out time; a stay with no room takes the first row
    /// of its room type free at those hours. Shown through DayUseBoard.xsl; "Cell;iItemId;iOrderId"
    /// opens the reservation, "NewDayUse;iSubItemId;iRoomId" makes one on the date.
    /// </summary>
    public class DayUseBoard : frmBoardBase
    {
        /// <summary>
        /// Defaults used when the item parameters are missing or too small: a day from 08:00
        /// lasting 12 hours in 60-minute slots, which gives 12 slots from 08:00 to 19:00, the last
        /// ending at 20:00.
        /// </summary>
        private int _iWorkingHoursStart = 8;
        private int _iDayDuration = 12;
        private int _iInterval = 60;
        private List<CDayUseLineHeader> _lstLines;

        public DayUseBoard(CSettings a_Settings, CMdb a_mdb) : base(a_Settings, a_Settings.Token, a_mdb, "DayUseBoard.xsl")
        {
            Name = "DayUseBoard";
            // The minimums passed to ParamInt keep the start at 0 or later and the duration and
            // slot length at 1 or more, so the slot loop in FillLines always advances and ends.
            _iWorkingHoursStart = ParamInt("iStartWorkingHours", _iWorkingHoursStart, 0);
            _iDayDuration = ParamInt("iDayDuration", _iDayDuration, 1);
            _iInterval = ParamInt("iActvInterval", _iInterval, 1);
        }

        protected override string BuildXml()
        {
            FillLines();
            FillStays();
            return GetXml();
        }

        private void FillLines()
        {
            _lstLines = new List<CDayUseLineHeader>();
            // The query's order (iSort, then sub item, then room) is both the display order and
            // the order in which a stay without a room looks for a free row.
            DataSet ds = _mdb.Fill("select T.iItemId, T.iSubItemId, T.iRoomId, T.sRoomName, ifnull(T.bClean, 0) as bClean from TblSIRoomsNames T where T.iItemId = @iItemId order by T.iSort, T.iSubItemId, T.iRoomId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _Token.iItemId, "@iItemId") });
            bool bIsEven = false;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                CDayUseLineHeader line = new CDayUseLineHeader();
                line.iItemId = Convert.ToInt16(dr["iItemId"]);
                line.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                line.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                line.sDesc = dr["sRoomName"].ToString();
                line.bClean = Convert.ToBoolean(dr["bClean"]);
                // Alternates the stripe flag: the first row gets true, the second false, and so
                // on.
                line.bIsEven = bIsEven = !bIsEven;
                line.lstLineCells = new ArrayList();
                // A slot starts every _iInterval minutes while its start is before the day's end;
                // when the length does not divide the day the last slot runs past it, e.g.
                // duration 1 and interval 40 give slots at 8:00 and 8:40, the second ending at
                // 9:20.
                for (DateTime dt = _dtDate.AddHours(_iWorkingHoursStart); dt < _dtDate.AddHours(_iWorkingHoursStart + _iDayDuration); dt = dt.AddMinutes(_iInterval))
                {
                    CDayUseCell cell = new CDayUseCell();
                    cell.iHour = dt.Hour;
                    cell.iMinutes = dt.Minute;
                    cell.dtStart = dt;
                    cell.dtEnd = dt.AddMinutes(_iInterval);
                    line.lstLineCells.Add(cell);
                }
                _lstLines.Add(line);
            }
        }

        private void FillStays()
        {
            // Check-in and check-out times come from the reservation line when it has them,
            // otherwise from the order. Sorting by room descending puts stays with a room before
            // those with room 0, so roomless stays look for free rows only after the fixed ones
            // are placed.
            string sSQL = "select R.iItemId, R.iOrderId, R.iLineId, R.iResLineId, R.iSubItemId, ifnull(R.iRoomId, 0) as iRoomId, ifnull(R.iRoomStatus, 0) as iRoomStatus, R.dtStart,"
                + " case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,"
                + " case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime,"
                + " O.iClientId, ifnull(C.sFullName, '') as sClientName, ifnull(R.bCoupon, 0) as bCoupon, case when ifnull(O.bPaid, 0) = 1 or ifnull(R.bPaid, 0) = 1 then 1 else 0 end as bPaid"
                + " from Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType"
                + " left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = O.iClientId"
                + " where R.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and R.dtEnd < R.dtStart and date(R.dtStart) = @dtDate"
                + " order by R.iRoomId desc, R.dtStart";
            // The date is passed as yyyy-MM-dd text, the form it is compared with in
            // date(R.dtStart).
            DataSet ds = _mdb.Fill(sSQL, new EzSqlParam[] {
                new EzSqlParam(SqlDbType.SmallInt, _Token.iItemId, "@iItemId"),
                new EzSqlParam(SqlDbType.NVarChar, _dtDate.ToString("yyyy-MM-dd"), "@dtDate") });

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Without a readable check-in or check-out time, the stay covers the working day
                // up to that side's edge.
                DateTime dtRealStart = _dtDate.AddHours(_iWorkingHoursStart);
                DateTime dtRealEnd = _dtDate.AddHours(_iWorkingHoursStart + _iDayDuration);
                TimeSpan ts;
                // The times are offsets from the shown date, e.g. "10:30" becomes the date plus 10
                // h 30 min.
                if (TimeSpan.TryParse(dr["sCheckInTime"].ToString(), out ts))
                    dtRealStart = _dtDate + ts;
                if (TimeSpan.TryParse(dr["sCheckOutTime"].ToString(), out ts))
                    dtRealEnd = _dtDate + ts;

                int iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                short iRoomId = Convert.ToInt16(dr["iRoomId"]);
                CDayUseLineHeader line = null;
                foreach (CDayUseLineHeader l in _lstLines)
                {
                    if (l.iSubItemId != iSubItemId)
                        continue;
                    // A stay with a room takes only that room's row; one without a room takes the
                    // first row of its sub item with no booked slot over its hours. When no row
                    // matches, the stay is left off the board.
                    if (iRoomId > 0 ? l.iRoomId == iRoomId : IsFree(l, dtRealStart, dtRealEnd))
                    {
                        line = l;
                        break;
                    }
                }
                if (line == null)
                    continue;

                CDayUseCell first = null;
                foreach (CDayUseCell cell in line.lstLineCells)
                {
                    // A slot belongs to the stay when the ranges overlap: with 60-minute slots,
                    // 10:30 to 13:00 takes the 10:00, 11:00 and 12:00 slots but not 13:00. A
                    // check-out earlier than the check-in overlaps no slot, so nothing is placed.
                    if (cell.dtEnd <= dtRealStart || cell.dtStart >= dtRealEnd)
                        continue;
                    if (!cell.bIsEmpty)
                    {
                        // A slot already filled by an earlier stay of the row keeps that stay and
                        // is only marked as overbooked.
                        cell.bOverBooking = true;
                        continue;
                    }
                    cell.iItemId = Convert.ToInt16(dr["iItemId"]);
                    cell.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    cell.iReservationLineId = Convert.ToInt32(dr["iLineId"]);
                    cell.iResLineId = Convert.ToInt16(dr["iResLineId"]);
                    cell.iRealRoomId = iRoomId;
                    cell.iRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);
                    cell.dtRealStart = dtRealStart;
                    cell.dtRealEnd = dtRealEnd;
                    cell.iClientId = Convert.ToInt32(dr["iClientId"]);
                    cell.sClientName = dr["sClientName"].ToString();
                    cell.bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                    cell.bPaid = Convert.ToInt32(dr["bPaid"]) == 1;
                    cell.bDayUse = true;
                    // One stay is one cell on the page: the first slot spans the others.
                    if (first == null)
                        first = cell;
                    else
                    {
                        // In the 10:30 to 13:00 example the 10:00 slot ends with iColspan 3 and
                        // the other two are left out of the XML.
                        first.iColspan++;
                        cell.bSkipThisCellOnXmlCreate = true;
                    }
                }
            }
        }

        /// <summary>
        /// True when no booked slot of the row overlaps dtStart to dtEnd, by the same test as
        /// FillStays, so a stay ending exactly at a slot's start does not block that slot.
        /// </summary>
        private static bool IsFree(CDayUseLineHeader line, DateTime dtStart, DateTime dtEnd)
        {
            foreach (CDayUseCell cell in line.lstLineCells)
            {
                if (cell.dtEnd > dtStart && cell.dtStart < dtEnd && !cell.bIsEmpty)
                    return false;
            }
            return true;
        }

        private string GetXml()
        {
            // The root carries the date, first hour and slot length the XSL uses to draw the time
            // header.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("NewDataSet");
            doc.AppendChild(root);
            AddEl(doc, root, "dtDate", _dtDate.ToString("yyyy-MM-dd"));
            AddEl(doc, root, "iStartHour", _iWorkingHoursStart.ToString());
            AddEl(doc, root, "iInterval", _iInterval.ToString());
            foreach (CDayUseLineHeader line in _lstLines)
            {
                XmlElement el = doc.CreateElement("Line");
                root.AppendChild(el);
                AddEl(doc, el, "sKey", line.sKey);
                AddEl(doc, el, "iItemId", line.iItemId.ToString());
                AddEl(doc, el, "iSubItemId", line.iSubItemId.ToString());
                AddEl(doc, el, "iRoomId", line.iRoomId.ToString());
                AddEl(doc, el, "sDesc", line.sDesc);
                AddEl(doc, el, "bIsEven", line.bIsEven ? "1" : "0");
                AddEl(doc, el, "bClean", line.bClean ? "1" : "0");
                foreach (CDayUseCell cell in line.lstLineCells)
                {
                    // Slots covered by a spanning slot are skipped, so a row can have fewer Cell
                    // elements than slots, and iColspan carries the width of the one written.
                    if (cell.bSkipThisCellOnXmlCreate)
                        continue;
                    XmlElement c = doc.CreateElement("Cell");
                    el.AppendChild(c);
                    AddEl(doc, c, "iHour", cell.iHour.ToString());
                    AddEl(doc, c, "iMinutes", cell.iMinutes.ToString());
                    AddEl(doc, c, "iColspan", cell.iColspan.ToString());
                    AddEl(doc, c, "bIsEmpty", cell.bIsEmpty ? "1" : "0");
                    AddEl(doc, c, "bOverBooking", cell.bOverBooking ? "1" : "0");
                    // Booking details are written only for filled slots; a free slot carries just
                    // its time, span and flags.
                    if (!cell.bIsEmpty)
                    {
                        AddEl(doc, c, "iItemId", cell.iItemId.ToString());
                        AddEl(doc, c, "iOrderId", cell.iOrderId.ToString());
                        AddEl(doc, c, "iReservationLineId", cell.iReservationLineId.ToString());
                        AddEl(doc, c, "iRoomStatus", cell.iRoomStatus.ToString());
                        AddEl(doc, c, "sStart", cell.dtRealStart.ToString("HH:mm"));
                        AddEl(doc, c, "sEnd", cell.dtRealEnd.ToString("HH:mm"));
                        AddEl(doc, c, "iClientId", cell.iClientId.ToString());
                        AddEl(doc, c, "sClientName", cell.sClientName);
                        AddEl(doc, c, "bCoupon", cell.bCoupon ? "1" : "0");
                        AddEl(doc, c, "bPaid", cell.bPaid ? "1" : "0");
                    }
                }
            }
            return doc.OuterXml;
        }

        protected override void Command(string[] ss)
        {
            switch (ss[0])
            {
                case "Cell":
                    OpenOrder(Convert.ToInt16(ss[1]), Convert.ToInt32(ss[2]), eOrderLineType_t.Reservation);
                    break;
                case "NewDayUse":
                    // ss[1] is the sub item and ss[2] the room of the clicked free slot; the new
                    // reservation opens on the shown date, and the board is redrawn once the
                    // dialog closes.
                    GarbeZa.frmOrder frm = new GarbeZa.frmOrder(_Token.iItemId, Convert.ToInt32(ss[1]), Convert.ToInt16(ss[2]), _dtDate, _Token, _mdb);
                    frm.ShowDialog(this);
                    RefreshDisplay();
                    break;
            }
        }
    }
}
