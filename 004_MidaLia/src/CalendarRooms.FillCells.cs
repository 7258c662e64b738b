/*
 * Renders the room calendar into the page hosted by webBrowser2. TryFillCalCells walks every
 * visible room and day, builds an EzCell model for each, compares it with the one cached in
 * ViewCalendar, and repaints only new or changed cells through FillCallCell, while adding up
 * per-day totals. After the grid, it rebuilds the per-day footer cells (NoRmKey, OccKey, PosKey)
 * from those totals and from the counts and activity flags returned by GetNoRooms and
 * HasActivities. Footer buttons are recorded in _Listeners and route clicks through
 * OnOccCellClick, OnNoRmCellClick and OnAddNoRmCellClick. These map an element id back to a day
 * column and call Cell_Click with a prefixed key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Security.Permissions;
using System.Windows.Forms;

using EZdb;
using GalvaRix;
using EldeTro;
using EZMisc;
using GarbeZa.MyClasses;
using RalteRia.Data;

using GalvaRix.RoomsBoard;

namespace MidaLia
{
    public partial class CalendarRooms: System.Windows.Forms.Form, IDragCell, IChangeRoomStatus, IBrainUser, IBlockRoom, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        /// <summary>
        /// From and To are compared with the ordinal of the visible row (Y_o), not with the room
        /// index, so only that slice of rows gets its HTML repainted. Hidden rows do not advance
        /// the ordinal. bHighlightCells makes changed cells blink, and bHighlightCells false
        /// together with bRepl true forces a cache reset. An exception anywhere ends the fill at
        /// that point, because the outer catch swallows it.
        /// </summary>
        private void TryFillCalCells(bool bHighlightCells, bool bRepl, int From, int To, bool EchResGetColor, bool ShowRoomBoard, bool RoomBoard_CellDblHeight, bool ShowPersonsCount, bool ShowImgsOnMonthly)
        {
            try
            {
                // A missing or empty CheckInTime parameter falls back to "15:00", and a missing
                // CheckOutTime falls back to "11:00".
                string sCheckInTime = _mdb.GetParam(_Token.iItemId, "CheckInTime");
                if (String.IsNullOrEmpty(sCheckInTime))
                    sCheckInTime = "15:00";

                string sCheckOutTime = _mdb.GetParam(_Token.iItemId, "CheckOutTime");
                if (String.IsNullOrEmpty(sCheckOutTime))
                    sCheckOutTime = "11:00";

                // Both times are parsed onto the same fixed date, so only the time of day matters.
                // If either string fails to parse, both fall back together: "14:00" with "abc"
                // gives 15:00 and 11:00, so the valid check-in time is lost as well.
                DateTime dtCheckInTime, dtCheckOutTime;
                try
                {
                    dtCheckInTime = Convert.ToDateTime(String.Format("2001-01-01 {0}", sCheckInTime));
                    dtCheckOutTime = Convert.ToDateTime(String.Format("2001-01-01 {0}", sCheckOutTime));
                }
                catch
                {
                    dtCheckInTime = Convert.ToDateTime("2001-01-01 15:00");
                    dtCheckOutTime = Convert.ToDateTime("2001-01-01 11:00");
                }

                // The cache is discarded when the bMarkCleanRooms parameter equals "True"
                // (case-sensitive) or no period is stored yet. It is also discarded when period,
                // filter or category settings differ from the stored ones, on a replace without
                // highlighting, and in Year mode on every call. A change in double height, monthly
                // images, row count or room-name column width also triggers it. The height and
                // image checks apply only once a previous value exists.
                if (
                    (_mdb.GetParam(_Token.iItemId, "bMarkCleanRooms") == true.ToString()) || (!ViewCalendar.Period.HasValue
                    || ViewCalendar.Period.Value != _ePeriodMode
                    || ViewCalendar.Filter == null || !ViewCalendar.Filter.Equals(_Filter)
                    || ViewCalendar.Categories != _bFilterCategories
                    || (!bHighlightCells && bRepl) || _ePeriodMode == ePeriod_t.Year
                    || (LastRoomBoard_CellDblHeight.HasValue && LastRoomBoard_CellDblHeight.Value != RoomBoard_CellDblHeight)
                    || (LastShowImgsOnMonthly.HasValue && LastShowImgsOnMonthly.Value != _RoomCal.ShowImgOnMonthly)
                    || (ViewCalendar.Rows.HasValue && ViewCalendar.Rows.Value != _RoomCal.RoomList.Count) || ViewCalendar.RoomNameColWidth != _RoomCal.iRoomNameColWidth))
                {
                    // After Reset every lookup misses the cache, so every processed cell is
                    // rebuilt and repainted. The old footer button handlers are detached at the
                    // same time.
                    ViewCalendar.Reset(_RoomCal.Rooms.Count, _RoomCal.Days - 1);
                    ReleaseListeners();
                }
                // The current settings are stored so that the next call can compare against them
                // in the reset check above.
                ViewCalendar.Period = _ePeriodMode;
                // A new CRoomsBoardFilter holding only these three fields is stored. It is a
                // separate object from _Filter, so later assignments to _Filter's fields do not
                // reach it.
                ViewCalendar.Filter = new CRoomsBoardFilter()
                {
                    iSubItemId = _Filter.iSubItemId,
                    iRoomsGroup = _Filter.iRoomsGroup,
                    iItemBranchId = _Filter.iItemBranchId
                };
                ViewCalendar.Categories = _bFilterCategories;
                LastRoomBoard_CellDblHeight = RoomBoard_CellDblHeight;
                LastShowImgsOnMonthly = _RoomCal.ShowImgOnMonthly;
                ViewCalendar.Rows = _RoomCal.RoomList.Count;
                ViewCalendar.RoomNameColWidth = _RoomCal.iRoomNameColWidth;

                // Per-day totals. a is occupied rooms and b is out-of-order rooms. c is adults and
                // d is children. e is "any waiting list" and f is "any quotation". g counts as
                // "still counting dorm rows for this day". It starts true and is cleared by the
                // first occupied dorm room.
                Septuple<Int32, Int32, Int32, Int32, Boolean, Boolean, Boolean>[] aDay = new Septuple<Int32, Int32, Int32, Int32, Boolean, Boolean, Boolean>[_RoomCal.Days];

                // bColorChange is false on the first call (no previous value) and true only when
                // the colour flag flips between calls. When it is true, every processed cell is
                // repainted even if its model is unchanged.
                bool bColorChange = (LastEchResGetColor != null) && (LastEchResGetColor.Value != EchResGetColor);
                LastEchResGetColor = EchResGetColor;

                // Y_o starts at -1 so that the first shown row gets ordinal 0. Element ids and
                // ViewCalendar keys still use the raw room index Y. For example, if room 0 is
                // hidden and room 1 is shown, room 1 has Y_o 0 but id Cell[1][X].
                int Y_o = -1;
                for (int Y = 0; Y < _RoomCal.RoomList.Count; Y++)
                {
                    CRoom Room = _RoomCal.RoomList[Y];

                    // A room is hidden by its own bHide flag or by the category filter, which
                    // requires every filter bit to be present in the room's categories. With a
                    // filter of 6, a room with categories 4 gives 6 & 4 = 4, which is not 6, so it
                    // is hidden. A room with categories 7 gives 6, so it is shown.
                    Boolean bHide = false;
                    //Filter categories
                    bHide = Room.bHide || (_RoomCal.iFilterCategories > 0 && (_RoomCal.iFilterCategories != (_RoomCal.iFilterCategories & Room.iCategories)));

                    // A group value of 0 or less means no group filter. Otherwise, only rooms
                    // whose iRoomsGroup equals it stay visible.
                    if (!bHide && _RoomCal._Filter.iRoomsGroup > 0) //On Vacant room group
                        bHide = Room.iRoomsGroup != _RoomCal._Filter.iRoomsGroup;

                    if (!bHide)
                    {
                        Y_o++;
                        for (int X = 0; X < Room.aDayInfo.GetUpperBound(0); X++)
                        {
                            // Outside Assignment mode, Days, Weekly and WeekPerDay process every
                            // column, Year skips column 0, and other period values process none.
                            // In Assignment mode every column except 0 is processed. Skipped
                            // columns get no cell, no totals and no paint.
                            if
                                ((_eRoomCalMode != eRoomCalMode_t.Assignment && (_ePeriodMode == ePeriod_t.Days || _ePeriodMode == ePeriod_t.Weekly || _ePeriodMode == ePeriod_t.WeekPerDay ||
                                (_ePeriodMode == ePeriod_t.Year && X > 0))) || (_eRoomCalMode == eRoomCalMode_t.Assignment && X > 0))
                            {
                                // The id format Cell[Y][X] has to match what CellFromId parses
                                // back.
                                String sSource = String.Format("Cell[{0}][{1}]", Y, X);

                                HtmlElement Html = webBrowser2.Document.GetElementById(sSource);

                                Boolean bPaint = false;

                                EzCell Cell = null;
                                EzCell Tmp;
                                // bDoNotChange stays true when the cell is new to the cache, so a
                                // first appearance never blinks. Only a changed model on a cache
                                // hit sets it false.
                                Boolean bDoNotChange = true;
                                // On a cache hit, the fresh model is compared with the cached one.
                                // The cell is repainted if Today differs or the model is not
                                // Equal, and the cache entry is replaced either way so it holds
                                // the latest data.
                                if (ViewCalendar.TryGetValue(Y, X, out Tmp))
                                {
                                    Cell = new EzCell(this, (CRoom_DayInfo)Room.aDayInfo.GetValue(X),
                                        dtCheckInTime, dtCheckOutTime,
                                        _RoomCal.dtStart.AddDays(X), Room.iItemId, Room.iRoomId, Room.iSubItemId);
                                    bDoNotChange = Tmp.Equals(Cell);
                                    if (Tmp.Today != Cell.Today || !bDoNotChange)
                                        bPaint = true;

                                    ViewCalendar[Y, X] = Cell;
                                }
                                else
                                {
                                    // A cell missing from the cache, for example after Reset, is
                                    // always painted.
                                    Cell = new EzCell(this, (CRoom_DayInfo)Room.aDayInfo.GetValue(X),
                                        dtCheckInTime, dtCheckOutTime,
                                        _RoomCal.dtStart.AddDays(X), Room.iItemId, Room.iRoomId, Room.iSubItemId);
                                    ViewCalendar[Y, X] = Cell;
                                    bPaint = true;
                                }
                                if (!bPaint & bColorChange)
                                    bPaint = true;

                                // The element reference is stored on the cached cell even when no
                                // repaint happens.
                                ViewCalendar[Y, X].Html = Html;
                                // Day totals are created lazily, so only columns with at least one
                                // processed visible cell get an entry. In Year mode, entry 0 stays
                                // null. The footer loop skips null entries.
                                if (aDay[X] == null)
                                    aDay[X] = new Septuple<Int32, Int32, Int32, Int32, Boolean, Boolean, Boolean>(0, 0, 0, 0, false, false, true);
                                // Once a dorm room with an order is met, g turns false. Later
                                // occupied dorm rows on that day then stop adding to the occupied
                                // count; other rooms still add. A negative order id marks the day
                                // as out of order.
                                if (Cell.RoomDay.iOrderId > 0)
                                {
                                    if (aDay[X].g || !Room.bDorm)
                                    {
                                        if (!Room.bExcStat)
                                            aDay[X].a++;
                                        if (Room.bDorm) // bool bDorm -is a dorm room, the room has more than one bed for sale
                                            aDay[X].g = false;
                                    }
                                }
                                else if (Cell.RoomDay.iOrderId < 0)
                                {
                                    // A negative order id counts as out of order, which later
                                    // lowers the room total used for occupancy.
                                    if (!Room.bExcStat)
                                        aDay[X].b++;
                                }
                                // Adults and children are summed for every non-excluded visible
                                // room, whether or not the day has an order.
                                if (!Room.bExcStat)
                                {
                                    aDay[X].c += Cell.RoomDay.MoreData.iAdults;
                                    aDay[X].d += Cell.RoomDay.MoreData.iChilds;
                                }
                                // e and f behave as a running OR: once any room on that day is
                                // true, the day stays true.
                                if (!aDay[X].e)
                                    aDay[X].e = Cell.RoomDay.WaitList;
                                if (!aDay[X].f)
                                    aDay[X].f = Cell.RoomDay.Quotation;

                                // Rows outside From..To still update the cache and day totals, but
                                // their HTML is left untouched.
                                if (bPaint)
                                {
                                    if (Y_o >= From && Y_o <= To)
                                        FillCallCell(Cell, Html, EchResGetColor, ShowRoomBoard, RoomBoard_CellDblHeight, ShowPersonsCount, ShowImgsOnMonthly);

                                    // The blink is limited to cells whose content changed on a
                                    // cache hit, and only when highlighting was requested.
                                    if (bHighlightCells && !bDoNotChange)
                                        new EzBlink(Html);
                                }
                            }
                        }
                    }
                }

                // GetNoRooms fills a per-day count in a, and HasActivities then sets b on days
                // that have activities, creating entries as needed on the same array.
                Tuple<Int16?, Boolean>[] aNoRooms = GetNoRooms();
                aNoRooms = HasActivities(aNoRooms);

                // Year mode starts at 1 to match column 0 being skipped in the grid loop.
                for (int i = (_ePeriodMode == ePeriod_t.Year ? 1 : 0); i < _RoomCal.Days; i++)
                {
                    // A day with no positive count gets an emptied NoRmKey cell holding only an
                    // add button. Buttons float left in right-to-left languages and right
                    // otherwise. In Year mode the cell spans seven columns.
                    if (aNoRooms[i] == null || aNoRooms[i].a == null || aNoRooms[i].a <= 0)
                    {
                        String sNoRmKey = String.Format("NoRmKey[{0}]", i);
                        HtmlElement NoRmKey = webBrowser2.Document.GetElementById(sNoRmKey);
                        try
                        {
                            if (NoRmKey != null)
                            {
                                NoRmKey.InnerHtml = string.Empty;
                                if (_ePeriodMode == ePeriod_t.Year)
                                    NoRmKey.SetAttribute("colspan", "7");

                                NoRmKey.SetAttribute("title", "");
                                HtmlElement Img = webBrowser2.Document.CreateElement("Img");
                                Img.SetAttribute("id", String.Format("btAddNoRoom[{0}]", i));
                                Img.SetAttribute("src", ToImageSrc("Theme/btPlus.png"));
                                Img.SetAttribute("className", "btSmall");
                                Img.Style = "float:" + (_Token.eLangDir == eDir_t.rtl ? "left" : "right");
                                Img.SetAttribute("title", _Token.Dictionary.Translate("add"));
                                Img.Click += OnAddNoRmCellClick;
                                _Listeners.Add(Img);
                                NoRmKey.AppendChild(Img);
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // With a positive count, the cell shows the number as both its label and
                        // tooltip, a Show button handled by OnNoRmCellClick, and an add button.
                        // All three float on the same side.
                        String sNoRmKeyCell = String.Format("NoRmKey[{0}]", i);
                        HtmlElement NoRmKeyCell = webBrowser2.Document.GetElementById(sNoRmKeyCell);
                        NoRmKeyCell.InnerHtml = String.Empty;
                        if (_ePeriodMode == ePeriod_t.Year)
                            NoRmKeyCell.SetAttribute("colspan", "7");
                        HtmlElement cellNoRmKey = webBrowser2.Document.CreateElement("Label");
                        NoRmKeyCell.SetAttribute("title", aNoRooms[i].a.ToString());
                        cellNoRmKey.InnerText = aNoRooms[i].a.ToString();
                        cellNoRmKey.Style = "float:" + (_Token.eLangDir == eDir_t.rtl ? "left" : "right");
                        NoRmKeyCell.AppendChild(cellNoRmKey);

                        HtmlElement NoRmKeyBt = webBrowser2.Document.CreateElement("Img");
                        NoRmKeyBt.SetAttribute("id", String.Format("btNoRoom_[{0}]", i));
                        NoRmKeyBt.SetAttribute("src", ToImageSrc("Theme/btMore.png"));
                        NoRmKeyBt.SetAttribute("className", "btSmall");
                        NoRmKeyBt.Style = "float:" + (_Token.eLangDir == eDir_t.rtl ? "left" : "right");
                        NoRmKeyBt.SetAttribute("title", _Token.Dictionary.Translate("Show"));
                        NoRmKeyBt.Click += OnNoRmCellClick;
                        _Listeners.Add(NoRmKeyBt);
                        NoRmKeyCell.AppendChild(NoRmKeyBt);

                        HtmlElement NoRmKeyAddBt = webBrowser2.Document.CreateElement("Img");
                        NoRmKeyAddBt.SetAttribute("id", String.Format("btAddNoRoom[{0}]", i));
                        NoRmKeyAddBt.SetAttribute("src", ToImageSrc("Theme/btPlus.png"));
                        NoRmKeyAddBt.SetAttribute("className", "btSmall");
                        NoRmKeyAddBt.Style = "float:" + (_Token.eLangDir == eDir_t.rtl ? "left" : "right");
                        NoRmKeyAddBt.SetAttribute("title", _Token.Dictionary.Translate("add"));
                        NoRmKeyAddBt.Click += OnAddNoRmCellClick;
                        _Listeners.Add(NoRmKeyAddBt);
                        NoRmKeyCell.AppendChild(NoRmKeyAddBt);
                    }

                    // The activity marker floats to the side opposite the buttons (right in
                    // right-to-left languages). It gets no click handler and is not recorded in
                    // _Listeners.
                    try
                    {
                        String sNoRm_k = String.Format("NoRmKey[{0}]", i);
                        HtmlElement NoRm_k = webBrowser2.Document.GetElementById(sNoRm_k);
                        if (aNoRooms[i] != null && aNoRooms[i].b)
                        {
                            HtmlElement NoRmSPA = webBrowser2.Document.CreateElement("Img");
                            NoRmSPA.SetAttribute("src", ToImageSrc("Theme/TinyMark_SPA.png"));
                            NoRmSPA.Style = "float:" + (_Token.eLangDir == eDir_t.rtl ? "right" : "left");
                            NoRmSPA.SetAttribute("title", _Token.Dictionary.Translate("Activity"));
                            NoRm_k.AppendChild(NoRmSPA);
                        }
                    }
                    catch
                    {
                    }

                    // The occupancy and persons footers are filled only for days that received
                    // totals in the grid loop.
                    if (aDay[i] != null)
                    {
                        try
                        {
                            String sOcc = String.Format("OccKey[{0}]", i);
                            HtmlElement Occ = webBrowser2.Document.GetElementById(sOcc);
                            Occ.InnerHtml = String.Empty;
                            // RealRooms is the room count minus out-of-order rooms. For example,
                            // 40 rooms with 2 out of order and 19 occupied give 19 / 38 * 100 =
                            // 50, shown as "19/38 - 50%". N0 rounds, so 1 of 3 shows as 33.
                            Int32 Occupied = aDay[i].a;
                            Int32 OutOfOrder = aDay[i].b;
                            Int32 RealRooms = _RoomCal.NumberOfRooms - OutOfOrder;

                            String Title = null;
                            String sValue = null;

                            HtmlElement WaitListElement = null;
                            HtmlElement QuotationElement = null;

                            switch (_ePeriodMode)
                            {
                                // Days mode puts only the percentage in the label and the full
                                // fraction in the tooltip. Weekly modes and Year put the full text
                                // in the label and leave Title null.
                                case ePeriod_t.Days:
                                    // An occupied count of zero or RealRooms of zero or less skips
                                    // the division and reports 0%.
                                    if (Occupied > 0 && RealRooms > 0)
                                    {
                                        sValue = ((Double)Occupied / RealRooms * 100).ToString("N0");
                                        Title = String.Format("{0}/{1} - {2}%", Occupied, RealRooms, sValue);
                                    }
                                    else
                                    {
                                        Title = String.Format("0/{0} - 0%", RealRooms);
                                        sValue = "0";
                                    }
                                    break;
                                case ePeriod_t.Weekly:
                                case ePeriod_t.WeekPerDay:
                                    if (Occupied > 0 && RealRooms > 0)
                                    {
                                        sValue = ((Double)Occupied / RealRooms * 100).ToString("N0");
                                        sValue = String.Format("{0}/{1} - {2}%", Occupied, RealRooms, sValue);
                                    }
                                    else
                                    {
                                        sValue = String.Format("0/{0} - 0%", RealRooms);
                                    }

                                    // Both buttons start hidden with display:none and are revealed
                                    // further down through the page's Show script when the day has
                                    // a waiting list or quotation. Their ids must keep the exact
                                    // prefixes that OnOccCellClick strips.
                                    WaitListElement = webBrowser2.Document.CreateElement("Img");
                                    WaitListElement.SetAttribute("id", String.Format("btWaingList_[{0}]", i));
                                    WaitListElement.SetAttribute("src", ToImageSrc("Theme/btMore.png"));
                                    WaitListElement.SetAttribute("className", "btSmall");
                                    WaitListElement.Style = "float:left;display:none";
                                    WaitListElement.SetAttribute("title", _mdb.Translate("WaitingList", _Settings.Token.eLang));
                                    WaitListElement.Click += OnOccCellClick;
                                    _Listeners.Add(WaitListElement);

                                    QuotationElement = webBrowser2.Document.CreateElement("Img");
                                    QuotationElement.SetAttribute("id", String.Format("bQuotation_[{0}]", i));
                                    QuotationElement.SetAttribute("src", ToImageSrc("Theme/btMore.png"));
                                    QuotationElement.SetAttribute("className", "btSmall");
                                    QuotationElement.Style = "float:left;display:none";
                                    QuotationElement.SetAttribute("title", _mdb.Translate("Quotation", _Settings.Token.eLang));
                                    QuotationElement.Click += OnOccCellClick;
                                    _Listeners.Add(QuotationElement);
                                    break;
                                case ePeriod_t.Year:
                                    if (Occupied > 0 && RealRooms > 0)
                                    {
                                        sValue = ((Double)Occupied / RealRooms * 100).ToString("N0");
                                        sValue = String.Format("{0}/{1} - {2}%", Occupied, RealRooms, sValue);
                                    }
                                    else
                                    {
                                        sValue = String.Format("0/{0} - 0%", RealRooms);
                                    }
                                    break;
                            }
                            // The tooltip and style are cleared first, so nothing from a previous
                            // fill remains on the reused element.
                            Occ.SetAttribute("title", String.Empty);
                            if (!String.IsNullOrEmpty(Title))
                                Occ.SetAttribute("title", Title);
                            if (!String.IsNullOrEmpty(sValue))
                            {
                                HtmlElement ValueLbl = webBrowser2.Document.CreateElement("Label");
                                ValueLbl.InnerText = sValue;
                                Occ.AppendChild(ValueLbl);
                            }

                            if (WaitListElement != null)
                                Occ.AppendChild(WaitListElement);

                            if (QuotationElement != null)
                                Occ.AppendChild(QuotationElement);

                            Occ.Style = string.Empty;
                            // In modes where Title was not set (all but Days), a waiting-list day
                            // gets the translated label as its tooltip and a pointer cursor. A
                            // Days-mode day keeps its occupancy tooltip.
                            if (aDay[i].e)
                            {
                                SetCellStyle(Occ, eCellStyle_t.WaitingList);
                                if (Occ.GetAttribute("title") == "")
                                {
                                    Occ.SetAttribute("title", _mdb.Translate("WaitingList", _Settings.Token.eLang));
                                
                                    if (Occ.Style.IndexOf("cursor") == -1)
                                        Occ.Style += ";cursor:pointer";
                                }

                                // The button exists only in Weekly and WeekPerDay modes, so the
                                // script is called only there.
                                if (WaitListElement != null)
                                    webBrowser2.Document.InvokeScript("Show", new String[] { String.Format("btWaingList_[{0}]", i) });
                            }
                            // The waiting-list style takes priority, so the quotation style and
                            // tooltip apply only when there is no waiting list. The quotation
                            // button is still shown either way.
                            if (aDay[i].f)
                            {
                                if (!aDay[i].e)
                                {
                                    SetCellStyle(Occ, eCellStyle_t.Quotation);
                                    if (Occ.GetAttribute("title") == "")
                                    {
                                        Occ.SetAttribute("title", _mdb.Translate("Quotation", _Settings.Token.eLang));
                                        
                                        if (Occ.Style.IndexOf("cursor") == -1)
                                            Occ.Style += ";cursor:pointer";
                                    }
                                }

                                if (QuotationElement != null)
                                    webBrowser2.Document.InvokeScript("Show", new String[] { String.Format("bQuotation_[{0}]", i) });
                            }
                        }
                        catch
                        {
                        }

                        // Shows "adults + children", leaving out zero parts. Adults 5 and children
                        // 2 give "5 + 2". Adults 0 and children 3 give "3". Both 0 add no label.
                        try
                        {
                            String sPosTxt = String.Format("PosKey[{0}]", i);
                            HtmlElement PosTxt = webBrowser2.Document.GetElementById(sPosTxt);
                            PosTxt.InnerHtml = String.Empty;
                            String sValue = null;
                            switch (_ePeriodMode)
                            {
                                case ePeriod_t.Days:
                                case ePeriod_t.Weekly:
                                case ePeriod_t.WeekPerDay:
                                case ePeriod_t.Year:
                                    if (aDay[i].c > 0)
                                        sValue = aDay[i].c.ToString();

                                    if (aDay[i].d > 0)
                                    {
                                        if (!String.IsNullOrEmpty(sValue))
                                            sValue += " + ";

                                        sValue += String.Format("{0}", aDay[i].d);
                                    }
                                    break;
                            }

                            if (!String.IsNullOrEmpty(sValue))
                            {
                                HtmlElement PosTxtLbl = webBrowser2.Document.CreateElement("Label");
                                PosTxtLbl.InnerText = sValue;
                                PosTxt.AppendChild(PosTxtLbl);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Detaches the two footer click handlers from every recorded element and empties the list.
        /// This is called when the cache is reset, before new buttons are added.
        /// </summary>
        private void ReleaseListeners()
        {
            foreach (var HTML in _Listeners)
            {
                HTML.Click -= OnNoRmCellClick;
                HTML.Click -= OnOccCellClick;
            }
            _Listeners.Clear();
        }

        /// <summary>
        /// These nullable values record what the previous fill used. A null value means no fill has
        /// happened yet, which makes the change checks in TryFillCalCells skip the comparison.
        /// </summary>
        private Boolean? LastEchResGetColor
        {
            get { return _bLastEchResGetColor; }
            set { _bLastEchResGetColor = value; }
        }

        private Boolean? LastRoomBoard_CellDblHeight
        {
            get { return _bRoomBoard_CellDblHeight; }
            set { _bRoomBoard_CellDblHeight = value; }
        }

        private Boolean? LastShowImgsOnMonthly
        {
            get { return _bShowImgsOnMonthly; }
            set { _bShowImgsOnMonthly = value; }
        }

        /// <summary>
        /// Counts the rows of the RoomsBoard query per day. Each row goes to index (row dtStart -
        /// calendar start).Days, so a row starting three days after the start, even at noon, lands
        /// in index 3. Days with no rows stay null.
        /// </summary>
        private Tuple<Int16?, Boolean>[] GetNoRooms()
        {
            Tuple<Int16?, Boolean>[] aNoRooms = new Tuple<Int16?, Boolean>[_RoomCal.Days];

            String sSQL = _mdb.SQLQuery("RoomsBoard");
            sSQL = _mdb.RemoveRemarks(sSQL);
            // The query text needs at least one '~'. Only the section after the first '~' is used,
            // and its placeholders are filled by plain text replacement.
            sSQL = sSQL.Split(Convert.ToChar("~"))[1];
            sSQL = sSQL.Replace("@bHeadOffice", (_Token.bHeadOffice ? "1" : "0"));
            sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
            // In Year mode, @dtStart is filled with _RoomCal.dtEnd instead of dtStart.
            if (_ePeriodMode == ePeriod_t.Year)
                sSQL = sSQL.Replace("@dtStart", _RoomCal.dtEnd.ToString("yyyy-MM-dd"));
            else
                sSQL = sSQL.Replace("@dtStart", _RoomCal.dtStart.ToString("yyyy-MM-dd"));

            sSQL = sSQL.Replace("@dtEnd", _RoomCal.dtEnd.ToString("yyyy-MM-dd"));

            DataSet ds = _mdb.ds(sSQL);

            TimeSpan dtDiff;

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                dtDiff = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]) - _RoomCal.dtStart;
                Int32 iIndx = dtDiff.Days;
                
                // A day's first row creates the entry with a count of 0, and then every row adds
                // one through nullable Int16 arithmetic.
                if (aNoRooms[iIndx] == null)
                    aNoRooms[iIndx] = new Tuple<Int16?, Boolean>((Int16)0, false);

                aNoRooms[iIndx].a = (Int16?)(aNoRooms[iIndx].a + 1);
            }
            return aNoRooms;
        }

        /// <summary>
        /// Marks b = true on every day whose activity count is positive, mutating and returning the
        /// array it was given. A day with no count yet gets an entry whose a is null, which the
        /// footer treats as no count. An empty or missing result returns the array unchanged.
        /// </summary>
        private Tuple<Int16?, Boolean>[] HasActivities(Tuple<Int16?, Boolean>[] NoRooms)
        {
            List<EzSqlParam> _params = new List<EzSqlParam>();
            _params.Add(new EzSqlParam(SqlDbType.DateTime, _RoomCal.dtStart, "@start"));
            // The end bound is dtEnd plus one day with a strict comparison, so an activity ending
            // during the last shown day is included when dtEnd carries no time part.
            _params.Add(new EzSqlParam(SqlDbType.DateTime, _RoomCal.dtEnd.AddDays(1), "@end"));

            string sSQL = "SELECT dtStart AS Date, COUNT(*) AS Count FROM Activities WHERE @start <= dtStart AND dtEnd < @end";
            // Outside head-office stations, the query is limited to the current item.
            if (!_Token.bHeadOfficeStation)
            {
                sSQL += " AND iItemId = @iid";
                _params.Add(new EzSqlParam(SqlDbType.SmallInt, _Token.iItemId, "@iid"));
            }

            sSQL += " GROUP BY dtStart";
            
            DataSet ds = _mdb.Fill(sSQL, _params.ToArray());

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0 || ds.Tables[0].Rows == null || ds.Tables[0].Rows.Count == 0)
                return NoRooms;

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (Convert.ToInt32(dr["Count"]) > 0)
                {
                    Int32 Indx = (Convert.ToDateTime(dr["Date"]) - _RoomCal.dtStart).Days;

                    if (NoRooms[Indx] == null)
                        NoRooms[Indx] = new Tuple<Int16?, bool>(null, false);

                    NoRooms[Indx].b = true;
                }
            }

            return NoRooms;
        }

        /// <summary>
        /// Resets the element, sets a height of 54 or 27 pixels, then runs CellStyle, CellClass,
        /// CellFirstDiv and CellSecondDiv in turn. Each returns the updated cell whose style, class
        /// and child elements are appended. The waiting-list or quotation style and then the
        /// day-use style are applied last. A RoomStatus of 9 picks bHasDayUse_CheckedOut, and any
        /// other non-null value picks bHasDayUse.
        /// </summary>
        private void FillCallCell(EzCell Cell, HtmlElement Html, Boolean EchResGetColor, Boolean ShowRoomBoard, Boolean RoomBoard_CellDblHeight, Boolean ShowPersonsCount, Boolean ShowImgsOnMonthly)
        {
            Cell.Paint = false;
            Html.Style = String.Empty;
            Html.SetAttribute("name", "DragDrop");
            Html.InnerHtml = String.Empty;

            short iHeight;

            if (RoomBoard_CellDblHeight)
                iHeight = 54;
            else
                iHeight = 27;

            Html.Style = string.Format("white-space:nowrap;overflow:hidden;text-overflow:ellipsis;height:{0}px;", iHeight);

            //Cell Style
            Cell = CellStyle(Cell, EchResGetColor);
            if (!String.IsNullOrEmpty(Cell.Style))
                Html.Style += ";" + Cell.Style;

            //Cell Class
            Cell = CellClass(Cell, RoomBoard_CellDblHeight);
            if (!String.IsNullOrEmpty(Cell.Class))
                Html.SetAttribute("className", Cell.Class);
            else
                Html.SetAttribute("className", String.Empty);

            Cell = CellFirstDiv(Cell, ShowImgsOnMonthly);

            foreach (HtmlElement HTML in Cell.FirstDiv)
                Html.AppendChild(HTML);

            if (!String.IsNullOrEmpty(Cell.FirstDivStyle))
                Html.Style += Cell.FirstDivStyle;

            Cell = CellSecondDiv(Cell, EchResGetColor, ShowRoomBoard, RoomBoard_CellDblHeight, ShowPersonsCount);
            foreach (HtmlElement HTML in Cell.SecondDiv)
                Html.AppendChild(HTML);

            if (!String.IsNullOrEmpty(Cell.SecondDivStyle))
                Html.Style += Cell.SecondDivStyle;

            if (Cell.RoomDay.WaitList)
                SetCellStyle(Html, eCellStyle_t.WaitingList);
            else if (Cell.RoomDay.Quotation)
                SetCellStyle(Html, eCellStyle_t.Quotation);


            if (Cell.RoomDay.RoomStatus != null)
            {
                if (Cell.RoomDay.RoomStatus.Value == 9)
                    SetCellStyle(Html, eCellStyle_t.bHasDayUse_CheckedOut);
                else
                    SetCellStyle(Html, eCellStyle_t.bHasDayUse);
            }
        }

        /// <summary>
        /// Parses ids in the Cell[Y][X] form. "Cell[3][12]" loses its first five characters to give
        /// "3][12]", then becomes "3,12]" and "3,12", and returns ViewCalendar[3, 12] using the raw
        /// room index.
        /// </summary>
        private EzCell CellFromId(String sCellId)
        {
            sCellId = sCellId.Substring(5);
            sCellId = sCellId.Replace("][", ",");
            sCellId = sCellId.Replace("]", "");
            String[] aParam = sCellId.Split(new Char[] { ',' });

            return ViewCalendar[Convert.ToInt32(aParam[0]), Convert.ToInt32(aParam[1])];
        }


        /// <summary>
        /// An id such as "btWaingList_[5]" gives prefix "WaingList_" and column 5. Any id without
        /// that text is treated as a quotation button. The date comes from the first row that has a
        /// cached cell in that column.
        /// </summary>
        private void OnOccCellClick(Object Sender, HtmlElementEventArgs e)
        {
            try
            {
                HtmlElement el = (HtmlElement)Sender;
                String sCellKey = el.Id;
                String sPrefix = null;
                if (sCellKey.Contains("btWaingList_"))
                {
                    sPrefix = "WaingList_";
                    sCellKey = sCellKey.Replace("btWaingList_[", "");
                }
                else
                {
                    sPrefix = "Quotation_";
                    sCellKey = sCellKey.Replace("bQuotation_[", "");
                }
                sCellKey = sCellKey.Replace("]", "");

                Int32 iX = Convert.ToInt32(sCellKey);
                EzCell cell = null;
                // Rows is nullable, so a null value makes the loop run zero times. cell then stays
                // null, and the exception from reading its date is swallowed by the catch below.
                for (int i = 0; i < ViewCalendar.Rows; i++)
                {
                    cell = ViewCalendar[i, iX];
                    if (cell != null)
                        break;
                }

                Cell_Click(String.Format("{0}{1}", sPrefix, cell.Date.ToShortDateString()));
            }
            catch
            {
            }
        }

        /// <summary>
        /// An id such as "btNoRoom_[7]" gives column 7. Cell_Click then receives "iNoRooms_"
        /// followed by that day's short date.
        /// </summary>
        private void OnNoRmCellClick(Object Sender, HtmlElementEventArgs e)
        {
            try
            {
                HtmlElement el = (HtmlElement)Sender;
                String sCellKey = el.Id;
                sCellKey = sCellKey.Replace("btNoRoom_[", "");
                sCellKey = sCellKey.Replace("]", "");
                EzCell cell = null;
                for (int i = 0; i < ViewCalendar.Rows; i++)
                {
                    cell = ViewCalendar[i, Convert.ToInt32(sCellKey)];
                    if (cell != null)
                        break;
                }
                Cell_Click(String.Format("iNoRooms_{0}", cell.Date.ToShortDateString()));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Passes the column's item id, the short date and the clicked element's id inside an
        /// underscore-separated iNoRoomAdd_ key, with zero in the other three fixed positions.
        /// </summary>
        private void OnAddNoRmCellClick(Object Sender, HtmlElementEventArgs e)
        {
            try
            {
                HtmlElement el = (HtmlElement)Sender;
                String sCellKey = el.Id;
                sCellKey = sCellKey.Replace("btAddNoRoom[", "");
                sCellKey = sCellKey.Replace("]", "");
                Int32 iX = Convert.ToInt32(sCellKey);
                EzCell cell = null;
                for (int i = 0; i < ViewCalendar.Rows; i++)
                {
                    cell = ViewCalendar[i, iX];
                    if (cell != null)
                        break;
                }
                Cell_Click(String.Format("iNoRoomAdd_{0}_{1}_{2}_{3}_{4}_{5}", cell.ItemId, 0, cell.Date.ToShortDateString(), 0, 0, el.Id));
            }
            catch
            {
            }
        }

    }
}
