/*
 * Builds a room-by-day occupancy grid for an item and its child items over an inclusive date
 * range, plus one header per day. Get calls _GetRoomsBoard before _GetHeaders, and that order
 * matters. _GetRoomsBoard rebuilds _RoomsStruct (rows keyed by sub-item id, then room id, each
 * with one empty cell per day). It then fills cells from active reservation lines. Lines with no
 * room go to the first free room of their sub-item for each day, and days where none is free are
 * stored in _lstOverBookingDates, which _GetHeaders reads to flag headers. Cells of one line on
 * consecutive days are merged through iColSpan, and the item's check-in and check-out parameters
 * are cached in fields after first use.
 */
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Cache;
using RalteRia.Data.Response;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using eOrderLineType_t = EldeTro.eOrderLineType_t;

namespace GalvaRix
{
    /// <summary>
    /// Generaes the rooms board
    /// </summary>
    public class CRoomsBoard
    {
        private BCDBInterface _DBInterface;
         /// <summary>
         /// Lookup of board rows by sub-item id and then room id. It is cleared at the start of
         /// each build and flattened into the returned list at the end.
         /// </summary>
         private Dictionary<int, Dictionary<short, RoomsBoard_Room>> _RoomsStruct;
        public CRoomsBoard(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
            _RoomsStruct = new Dictionary<int, Dictionary<short, RoomsBoard_Room>>();
        }
        /// <summary>
        /// Copy of the requested range, kept so GetFirstFreeRoom can turn a date into a cell index.
        /// </summary>
        private DateTime _dtStart, _dtEnd;
        /// <summary>
        /// Days on which a room-less reservation line found no free room in its sub-item. It is
        /// created on the first such day and read by _GetHeaders.
        /// </summary>
        private Dictionary<DateTime, bool> _lstOverBookingDates;

        /// <summary>
        /// The rooms are built first because the headers take their overbooking flags from that
        /// build. Ok is false when the board build failed and returned null.
        /// </summary>
        public EzRoomsBoards Get(short iLang, short iItemId, short iItemBranchId, DateTime a_dtStart, DateTime a_dtEnd)
        {
            List<RoomsBoard_Room> lstResults = _GetRoomsBoard(iLang, iItemId, iItemBranchId, a_dtStart, a_dtEnd);

            List<RoomsBoard_Header> lstHeader = _GetHeaders(iItemId, a_dtStart, a_dtEnd, iLang);

            bool bOk = lstResults != null && lstHeader != null;

            EzRoomsBoards result = new EzRoomsBoards()
            {
                Ok = bOk,
                Header = lstHeader,
                Message = "",
                Results = lstResults,
                Error = "",
            };

            return result;
        }

        private List<RoomsBoard_Room> _GetRoomsBoard(short iLang, short iItemId, short iItemBranchId, DateTime a_dtStart, DateTime a_dtEnd)
        {
            _dtStart = a_dtStart;
            _dtEnd = a_dtEnd;

            try
            {
                // Inclusive number of days and so of cells per room. For example, a range from the
                // 5th to the 7th gives a difference of 2 days, plus 1, so 3 cells.
                int iiDelta = (_dtEnd - _dtStart).Days + 1;

                int iCellIndex;

                Dictionary<short, List<bxtblSIRoomsNames>> dSubItemRooms = new Dictionary<short, List<bxtblSIRoomsNames>>();
                Dictionary<short, Dictionary<int, bxSubItems>> dSubItems = new Dictionary<short, Dictionary<int, bxSubItems>>();
                Dictionary<short, bxItemx> dItem = new Dictionary<short, bxItemx>();

                bxItemx oItem = _DBInterface.Item(iItemId);
                // Clearing drops rows left over from an earlier call on the same instance.
                if (_RoomsStruct != null)
                    _RoomsStruct.Clear();

                // רשימת החדרים
                dItem.Add(iItemId, oItem);
                // The top item's rooms keep the order in which they are returned, while child item
                // rooms are sorted below.
                dSubItemRooms.Add(iItemId, _DBInterface.tblSIRoomsNames(iItemId, 0).Values.ToList());
                dSubItems.Add(iItemId, _DBInterface.SubItems(iItemId));

                // Each child item adds its own rooms and sub-items under its own id. An id already
                // present makes Add throw, and the outer catch then returns null for the whole
                // board.
                if (oItem.Sons != null && oItem.Sons.Count > 0)
                {
                    foreach (bxItemx dr in oItem.Sons.Values)
                    {
                        dItem.Add(dr.iItemId, dr);
                        List<bxtblSIRoomsNames> lstRooms = _DBInterface.Rooms(dr.iItemId).Values.ToList();
                        lstRooms = lstRooms.OrderBy(t => t.iItemId).ThenBy(t => t.iSort).ThenBy(t => t.iSubItemId).ThenBy(t => t.iRoomId).ToList<bxtblSIRoomsNames>();
                        dSubItemRooms.Add(dr.iItemId, lstRooms);
                        dSubItems.Add(dr.iItemId, _DBInterface.SubItems(dr.iItemId));

                    }
                }

                foreach (short iItem in dSubItemRooms.Keys)
                {
                    List<bxtblSIRoomsNames> Rooms = dSubItemRooms[iItem];
                    Dictionary<int, bxSubItems> SubItems = dSubItems[iItem];
                    RoomsBoard_Room row;

                    foreach (bxtblSIRoomsNames dr in Rooms)
                    {
                        row = new RoomsBoard_Room();
                        row.iItemId = dr.iItemId;
                        row.iSubItemId = dr.iSubItemId;
                        // A branch id of 0 takes every room. Otherwise a room is kept only when
                        // its sub-item belongs to that branch. A room whose sub-item id is missing
                        // from SubItems throws, which ends in a null board.
                        if (iItemBranchId == 0 || (iItemBranchId > 0 && SubItems[dr.iSubItemId].iItemBranchId == iItemBranchId))
                        {
                            row.sSubItemName = SubItems[dr.iSubItemId].sName;
                            row.iRoomId = dr.iRoomId;
                            row.sRoomName = dr.sRoomName;

                            // Cell i holds the date i days after the range start, so a day's index
                            // is its distance from _dtStart.
                            row.DayCells = new List<RoomdBoard_Cell>();
                            for (int i = 0; i < iiDelta; i++)
                            {
                                RoomdBoard_Cell oCell = new RoomdBoard_Cell();
                                row.DayCells.Add(oCell);
                                oCell.dtDate = _dtStart.AddDays(i);
                            }

                            if (!_RoomsStruct.ContainsKey(row.iSubItemId))
                            { _RoomsStruct.Add(row.iSubItemId, new Dictionary<short, RoomsBoard_Room>()); }
                            // A second room with the same id in one sub-item makes Add throw, and
                            // the outer catch then returns null for the board.
                            _RoomsStruct[row.iSubItemId].Add(row.iRoomId, row);
                        }
                    }
                }

                {
                    RoomsBoard_Room row;

                    // Reservations are read once for the top item, after the rooms of all items
                    // are built, so each confirmed line is placed once. Ordering
                    // by room id descending places lines with a fixed room before lines with no
                    // room. This way, automatic placement never takes a room that is booked
                    // explicitly.
                    List<bxResHeaderLines> lstResLines = _DBInterface.ResHeaderLines(iItemId, _dtStart, _dtEnd).Where(t => t.Header.iStatus == (int)eDbRowStatus_t.Active && t.Line.iLineStatus == (int)eDbRowStatus_t.Active && t.Header.iLineType == (int)eOrderLineType_t.Reservation).ToList<bxResHeaderLines>().OrderByDescending(t => t.Line.iRoomId).ToList<bxResHeaderLines>();

                    foreach (bxResHeaderLines dr in lstResLines)
                    {
                        // A fixed room is looked up once for the whole line. If the room is not on
                        // the board, row stays null and every day of the line is marked as
                        // overbooking.
                        if (dr.Line.iRoomId > 0)
                            row = GetRoom(dr.Line.iSubItemId, dr.Line.iRoomId);

                        else
                            row = null;

                        // The line is clipped to the range, and its end day is filled too.
                        // Example: a line from the 3rd to the 6th on a board from the 5th to the
                        // 10th fills the 5th and the 6th.
                        DateTime iiDate = dr.Line.dtStart < _dtStart ? _dtStart.Date : dr.Line.dtStart.Date;
                        DateTime iiDate_end = dr.Line.dtEnd > _dtEnd ? _dtEnd : dr.Line.dtEnd;
                        for (; iiDate <= iiDate_end; iiDate = iiDate.AddDays(1))
                        {
                            // A room-less line is placed day by day, so it can land in different
                            // rooms on different days.
                            if (dr.Line.iRoomId <= 0)
                                row = GetFirstFreeRoom(dr.Line.iSubItemId, iiDate);

                            if (row != null)
                            {
                                // Example: on a board starting the 5th, the 7th maps to cell 2.
                                iCellIndex = (iiDate - a_dtStart).Days;
                                RoomdBoard_Cell cell = row.DayCells[iCellIndex];
                                cell.iItemId = dr.Header.iItemId;
                                cell.iLineId = dr.Line.iLineId;
                                cell.iOrderId = dr.Header.iOrderId;
                                cell.iRoomId = dr.Line.iRoomId;

                                try
                                {
                                    cell.dtStart = dr.Line.dtStart.ToString("yyyy-MM-dd");
                                    // When the line ends before it starts, the start date is shown
                                    // as the end.
                                    cell.dtEnd = (dr.Line.dtEnd < dr.Line.dtStart) ? dr.Line.dtStart.ToString("yyyy-MM-dd") : dr.Line.dtEnd.ToString("yyyy-MM-dd");
                                }
                                catch (Exception) { }
                                // This merges consecutive days of one line. For a line on cells 0
                                // to 2, day 1 adds one to cell 0's span, and day 2 walks back past
                                // cell 1 to cell 0 and adds one again. The first cell's span grows
                                // while later cells get a span of 0.
                                RoomdBoard_Cell prevDayCell = GetPrevDayCell(row, iCellIndex);
                                if (prevDayCell != null)
                                {
                                    prevDayCell.iColSpan++;
                                    cell.iColSpan = 0;
                                }

                                // A client set on the line takes precedence over the order
                                // header's client.
                                int iCustomerId = dr.Line.iClientId == 0 ? dr.Header.iClientId : dr.Line.iClientId;
                                bxClientLight custCliRoom = null;
                                if (iCustomerId > 0)
                                    custCliRoom = _DBInterface.ClientLight(dItem[dr.Line.iItemId].iParentItemId, iCustomerId);

                                cell.iClientId = iCustomerId;
                                cell.sClientName = custCliRoom == null ? "" : custCliRoom.sFullName;
                                cell.sTel1 = custCliRoom == null ? "" : custCliRoom.sTel1; ;
                                // With no client found, the name and phone are empty and the
                                // language is 1.
                                cell.iClientLang = custCliRoom == null ? Convert.ToInt16(1) : Convert.ToInt16(custCliRoom.eLang);

                                // Undefined status values come back as their digits, and null
                                // comes back only if parsing throws.
                                cell.RoomStatus = ToEnumString(dr.Line.iRoomStatus, typeof(eRoomStatus_t));
                                cell.iRoomStatus = dr.Line.iRoomStatus;
                                cell.OrderFlags = new List<string>();

                                // OrderFlags decodes the header's iFlag, and each set flag adds
                                // its enum name to the cell.
                                OrderFlags oFlags = new OrderFlags();
                                oFlags.Flag = dr.Header.iFlag;
                                if (oFlags.NeedSendConfirmLink)
                                    cell.OrderFlags.Add(eOrderFlag.NeedSendConfirmLink.ToString());
                                if (oFlags.ClientConfirmed)
                                    cell.OrderFlags.Add(eOrderFlag.ClientConfirmed.ToString());
                                if (oFlags.ClientConfirmed_Arrival)
                                    cell.OrderFlags.Add(eOrderFlag.ClientConfirmed_Arrival.ToString());

                                // A positive board base on the line overrides the header's value.
                                cell.iBoardBase = dr.Line.iBoardBase > 0 ? dr.Line.iBoardBase : dr.Header.iBoardBase;
                                cell.BoardBase = ToEnumString(cell.iBoardBase, typeof(eBoardBase_t));
                                cell.iAgentId = dr.Header.iAgentId;
                                cell.bCoupon = dr.Line.bCoupon;
                                cell.bBaby = dr.Line.iInfants > 0;
                                cell.cPrice = dr.Line.cPrice;
                                cell.cInvoices = 0;
                                cell.cReceipts = 0;
                                cell.bPaid = dr.Line.bPaid;
                                cell.bBlock = dr.Line.bBlock;

                                DateTime dtOrderCreated = dr.Header.dtCreated;
                                // A cell is marked as an internet order only when the header was
                                // updated after the fixed cutoff date and within 60 seconds of its
                                // creation. The order must also be a non-manual agent order with
                                // an agent order id, or come from agent 254.
                                if (dr.Header.dtUpdate > Convert.ToDateTime("2001-01-01"))
                                {
                                    if (cell.iAgentId > 0 && !dr.Header.bIsManualOrder && dr.Header.sAgentOrderId.Length > 0)
                                    {
                                        if ((dr.Header.dtUpdate - dr.Header.dtCreated).TotalSeconds < 60)
                                            cell.bInternet = true;
                                    }
                                    if (cell.iAgentId == 254)
                                    {
                                        if ((dr.Header.dtUpdate - dr.Header.dtCreated).TotalSeconds < 60)
                                            cell.bInternet = true;
                                    }

                                }
                                // The defaults are 15:00 for check-in and 11:00 for check-out
                                // today. Line times in "HH:mm" replace them, and an unparsable
                                // time keeps the default.
                                var now = DateTime.Now;
                                DateTime TimeCheckInHours = new DateTime(now.Year, now.Month, now.Day, 15, 0, 0);
                                DateTime TimeCheckOutHours = new DateTime(now.Year, now.Month, now.Day, 11, 0, 0);

                                string CheckInTime = dr.Line.sCheckInTime;//order time
                                if (string.IsNullOrEmpty(CheckInTime))
                                {
                                    CheckInTime = dr.Line.sCheckInTime;
                                }
                                if (!string.IsNullOrEmpty(CheckInTime))
                                {
                                    try
                                    {
                                        DateTime checkInTimeRowIs = DateTime.ParseExact(CheckInTime, "HH:mm", CultureInfo.InvariantCulture);
                                        TimeCheckInHours = new DateTime(now.Year, now.Month, now.Day, checkInTimeRowIs.Hour, checkInTimeRowIs.Minute, 0);

                                    }
                                    catch (Exception) { }
                                }

                                string CheckOutTime = dr.Line.sCheckOutTime;//order time
                                if (!string.IsNullOrEmpty(CheckOutTime))
                                {
                                    try
                                    {
                                        DateTime CheckOutTimeRowIs = DateTime.ParseExact(CheckOutTime, "HH:mm", CultureInfo.InvariantCulture);
                                        TimeCheckOutHours = new DateTime(now.Year, now.Month, now.Day, CheckOutTimeRowIs.Hour, CheckOutTimeRowIs.Minute, 0);
                                    }
                                    catch (Exception) { }
                                }

                                // compare with the item's check-in/check-out params
                                if (TimeCheckInHours < ItemCheckInTime(iItemId))
                                {
                                    // The line is early when its check-in time comes before the
                                    // item's check-in time. Only when it is not early is check-out
                                    // compared, and it is late when it comes after the item's
                                    // check-out time. Example: with an item check-in of 15:00 and
                                    // a line check-in of 13:30, the cell is flagged.
                                    cell.bEarlyOrLate = true;
                                }
                                else
                                {
                                    if (TimeCheckOutHours > ItemCheckOutTime(iItemId))
                                    {
                                        cell.bEarlyOrLate = true;
                                    }
                                }
                            }
                            else
                            {
                                // There is no room for this day, so the date is recorded once as
                                // an overbooking day no matter how many lines hit it.
                                if (_lstOverBookingDates == null)
                                    _lstOverBookingDates = new Dictionary<DateTime, bool>();
                                if (!_lstOverBookingDates.ContainsKey(iiDate))
                                    _lstOverBookingDates.Add(iiDate, true);
                            }
                        }
                    }

                }

                //--------------------------------------
                List<RoomsBoard_Room> lstRet = new List<RoomsBoard_Room>();

                // The rows are returned grouped by sub-item and then by room, in the lookup's
                // enumeration order.
                foreach (Dictionary<short, RoomsBoard_Room> dr in _RoomsStruct.Values)
                {
                    foreach (RoomsBoard_Room row in dr.Values)
                    {
                        lstRet.Add(row);
                    }
                }

                return lstRet;

            }
            catch (Exception ex)
            {
                // Any failure discards the partly built board, and Get then reports Ok as false.
                return null;
            }
        }

        /// <summary>
        /// Walks back from iIndex while earlier cells belong to the same line, and returns the
        /// farthest matching cell. It returns null when the previous day differs, when iIndex is 0,
        /// or when an index is out of range.
        /// </summary>
        private RoomdBoard_Cell GetPrevDayCell(RoomsBoard_Room Room, int iIndex)
        {
            RoomdBoard_Cell oRet = null;
            try
            {
                RoomdBoard_Cell cell_Prev = null;
                RoomdBoard_Cell cell = Room.DayCells[iIndex];
                bool bStop = false;
                for (int iPrevIndex = iIndex - 1; (!bStop && iPrevIndex >= 0); iPrevIndex--)
                {
                    cell_Prev = Room.DayCells[iPrevIndex];
                    if (IsSameResLine(cell_Prev, cell))
                        oRet = cell_Prev;
                    else
                        bStop = true;
                }
            }
            catch (Exception) { }
            return oRet;
        }

        /// <summary>
        /// Two cells count as the same reservation line when both the item id and the line id
        /// match.
        /// </summary>
        private bool IsSameResLine(RoomdBoard_Cell Cell_1, RoomdBoard_Cell Cell_2)
        {
            return ((Cell_1.iItemId == Cell_2.iItemId) && (Cell_1.iLineId == Cell_2.iLineId));
        }

        private DateTime? _ItemCheckInTime = null;
        /// <summary>
        /// Cached on first use and reused for later calls on this instance. The default is 15:00
        /// today, replaced by the item's "HH:mm" parameter when it parses.
        /// </summary>
        DateTime ItemCheckInTime(short ItemId)
        {
            if (_ItemCheckInTime.HasValue == false)
            {
                string CheckInTime = _DBInterface.GetParam(ItemId, "CheckInTime");//order time
                var now = DateTime.Now;
                _ItemCheckInTime = new DateTime(now.Year, now.Month, now.Day, 15, 0, 0);
                if (!string.IsNullOrEmpty(CheckInTime))
                {
                    try
                    {
                        DateTime CheckInTimeLocal = DateTime.ParseExact(CheckInTime, "HH:mm", CultureInfo.InvariantCulture);
                        _ItemCheckInTime = new DateTime(now.Year, now.Month, now.Day, CheckInTimeLocal.Hour, CheckInTimeLocal.Minute, 0);
                    }
                    catch (Exception) { }
                }
            }

            return _ItemCheckInTime.Value;
        }

        private DateTime? _ItemCheckOutTime = null;
        /// <summary>
        /// Works like ItemCheckInTime, with 11:00 today as the default and the CheckOutTime
        /// parameter as the override.
        /// </summary>
        DateTime ItemCheckOutTime(short ItemId)
        {
            if (_ItemCheckOutTime.HasValue == false)
            {
                string CheckOutTime = _DBInterface.GetParam(ItemId, "CheckOutTime");//order time
                var now = DateTime.Now;
                _ItemCheckOutTime = new DateTime(now.Year, now.Month, now.Day, 11, 0, 0);
                if (!string.IsNullOrEmpty(CheckOutTime))
                {
                    try
                    {
                        DateTime CheckOutTimeLocal = DateTime.ParseExact(CheckOutTime, "HH:mm", CultureInfo.InvariantCulture);
                        _ItemCheckOutTime = new DateTime(now.Year, now.Month, now.Day, CheckOutTimeLocal.Hour, CheckOutTimeLocal.Minute, 0);
                    }
                    catch (Exception) { }
                }
            }

            return _ItemCheckOutTime.Value;
        }


        /// <summary>
        /// Gives the enum name for Value, or null if Enum.Parse throws.
        /// </summary>
        private string ToEnumString(int Value, Type Type)
        {
            try
            {
                return Enum.Parse(Type, Value.ToString()).ToString();
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Returns null when the room id is not positive or when the sub-item or room is not on the
        /// board.
        /// </summary>
        private RoomsBoard_Room GetRoom(int iSubItemId, short iRoomId)
        {
            RoomsBoard_Room Room = null;
            if (iRoomId > 0 && _RoomsStruct.ContainsKey(iSubItemId) && _RoomsStruct[iSubItemId].ContainsKey(iRoomId))
            {
                Room = _RoomsStruct[iSubItemId][iRoomId];
            }
            return Room;
        }

        /// <summary>
        /// Returns the first room of the sub-item whose cell for that date has no order yet.
        /// Because fixed-room lines come first in the sorted list, their cells are already filled
        /// when this runs. It returns null when no room is free or the sub-item is not on the
        /// board.
        /// </summary>
        private RoomsBoard_Room GetFirstFreeRoom(int iSubItemId, DateTime dtDate)
        {
            if (_RoomsStruct.ContainsKey(iSubItemId))
            {
                int iIndex = (dtDate - _dtStart).Days;
                foreach (RoomsBoard_Room Room in _RoomsStruct[iSubItemId].Values)
                {
                    if (Room.DayCells[iIndex].iOrderId == 0)
                        return Room;
                }
            }
            return null;
        }

        /// <summary>
        /// Create day headers
        /// </summary>
        /// <param name="iItemId"></param>
        /// <param name="dtStart"></param>
        /// <param name="dtEnd"></param>
        /// <param name="iLang"></param>
        /// <returns></returns>
        private List<RoomsBoard_Header> _GetHeaders(short iItemId, DateTime dtStart, DateTime dtEnd, short iLang)
        {
            bxItemx oItem = _DBInterface.Item(iItemId);
            // Holidays are read for the parent item, and each is expanded into its days. On
            // overlap the first description is kept. A header matches a key only when both the
            // date and the time of day are equal.
            List<bxHolidays> oHoloday = _DBInterface.Holidays(oItem.iParentItemId, dtStart, dtEnd);
            Dictionary<DateTime, string> dHolidays = new Dictionary<DateTime, string>();
            foreach (EldeTro.Cache.bxHolidays dr in oHoloday)
            {
                for (DateTime dtDate = dr.dtStart; dtDate <= dr.dtEnd; dtDate = dtDate.AddDays(1))
                {
                    if (!dHolidays.ContainsKey(dtDate))
                        dHolidays.Add(dtDate, dr.sDesc);
                }
            }

            List<RoomsBoard_Header> lstHeader = new List<RoomsBoard_Header>();
            // One header per day, inclusive, matching the cells of each room row.
            for (DateTime i = dtStart; i <= dtEnd; i = i.AddDays(1))
            {
                RoomsBoard_Header oHeader = new RoomsBoard_Header();
                oHeader.sDesc = "";
                oHeader.dtDate = i;
                oHeader.sDate = i.ToString("dd.MM");

                // Reads the overbooking days recorded by the preceding board build.
                oHeader.bOverBooking = _lstOverBookingDates != null && _lstOverBookingDates.ContainsKey(i);

                // A language of 0 gives Hebrew weekday names, and any other value gives English
                // ones.
                switch (i.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        {
                            oHeader.wd = iLang == 0 ? "ראשון" : "Sunday";
                        }
                        break;
                    case DayOfWeek.Monday:
                        {
                            oHeader.wd = iLang == 0 ? "שני" : "Monday";
                        }
                        break;
                    case DayOfWeek.Tuesday:
                        {
                            oHeader.wd = iLang == 0 ? "שלישי" : "Tuesday";
                        }
                        break;
                    case DayOfWeek.Wednesday:
                        {
                            oHeader.wd = iLang == 0 ? "רביעי" : "Wednesday";
                        }
                        break;
                    case DayOfWeek.Thursday:
                        {
                            oHeader.wd = iLang == 0 ? "חמישי" : "Thursday";
                        }
                        break;
                    case DayOfWeek.Friday:
                        {
                            oHeader.wd = iLang == 0 ? "שישי" : "Friday";
                        }
                        break;
                    case DayOfWeek.Saturday:
                        {
                            oHeader.wd = iLang == 0 ? "שבת" : "Saturday";
                        }
                        break;
                }
                if (dHolidays.ContainsKey(i))
                {
                    oHeader.bHoliday = true;
                    oHeader.sDesc = dHolidays[i];
                }
                lstHeader.Add(oHeader);
            }

            return lstHeader;
        }
    }
}
