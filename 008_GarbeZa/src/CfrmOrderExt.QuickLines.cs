/*
 * Turns the quick group-order form in the embedded web browser into reservation lines, appending
 * one CSubItem to _Params.NewRes.lstSubItems for each room, and for each active-day range, of each
 * filled group row. It walks the HTML select elements by block index i and row index j, and takes
 * the sub-item, room count, guest totals and prices from the parent frmOrder's FrmGui.GroupRooms
 * entry for the same (i, j). The form itself supplies check-in and check-out times, the per-block
 * dates and the seat choices. In insert mode, or with active days, the guest split comes from
 * CRoomRateFactory; otherwise the stored lines in dsReservationFormLines are rebalanced to the new
 * totals. Prices are then split per line, and each line gets a change level by comparison with the
 * stored rows and _Params.PrevRes. The method shares state through _Params, including the NewRes
 * change flags and a one-entry full-price cache, and any exception is logged and reported as
 * false.
 */
using System;
using System.Collections;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using EldeTro;
using GalvaRix;
using GalvaRix.RoomsBoard;
using EZdb;
using EZMisc;
using CalvoNix;
using GarbeZa.MyClasses;

namespace GarbeZa
{
    public partial class CfrmOrderExt
    {
        /// <summary>
        /// Returns true once every block and row has been read, or false after logging if anything
        /// throws. Lines are appended to NewRes.lstSubItems and the list is not cleared here, so
        /// the caller decides what it holds beforehand. Lines added before an exception stay in the
        /// list.
        /// </summary>
        public bool FillByForm_ResLines_Quick()
        {
            CSubItem l;
            string s;
            HtmlElement h;
            // These hold the current group row's totals. cCommission is loaded from the row's
            // cPrice and is compared with the previous grouped line's cPrice in edit mode.
            decimal cCommission = 0, cUnitPrice = 0, cDiscount = 0;
            // Declared outside the loops, so it keeps its last value between rows. It is only
            // reloaded when a row has a sub-item, and it sets how many lines each date range
            // produces.
            Int16 iRoomsInSI = 0;
            try
            {
                CGui_GroupRoom GroupRoom;
                // iNewResLineId also lives outside both loops, so line ids run 0, 1, 2… across
                // every block and row. In edit mode a matching stored row replaces the id with its
                // own iResLineId.
                Int16 iAdults = 0, iChilds = 0, iInfants = 0, iNewResLineId = 0;
                string sCheckInTime_QuickComplex = "", sCheckOutTime_QuickComplex = "";
                // Select ids have the form "ddlSubItems_QuickComplex;i;j", where i is the date
                // block and j is the room row within it. If the ";0;0" element is absent, no loop
                // body runs and the method returns true with nothing added.
                h = this.webBrowser1.Document.GetElementById("ddlSubItems_QuickComplex;0;0");
                // The outer loop runs while h is non-null. The element for block i + 1 is fetched
                // at the end of each pass, so the first missing block ends the walk.
                for (int i = 0; h != null; i++)
                {
                    h = this.webBrowser1.Document.GetElementById("ddlSubItems_QuickComplex;" + i.ToString() + ";0");
                    // The inner test reads h, which the body reassigns to the time, date and seat
                    // elements. The last element fetched in an iteration therefore decides whether
                    // j advances. When a row produces no lines, h is still the ";i;j" select
                    // itself.
                    for (int j = 0; h != null; j++)
                    {
                        // Group values come from the parent form's GUI object keyed by (i, j), not
                        // from the HTML. The page is only used for presence tests, times, dates
                        // and seats. _FrmParent must be a frmOrder for this cast.
                        GroupRoom = ((frmOrder)_FrmParent).FrmGui.GroupRooms[new Tuple<int, int>(i, j)];
                        h = this.webBrowser1.Document.GetElementById("ddlSubItems_QuickComplex;" + i.ToString() + ";" + j.ToString());
                        if (h != null)
                        {
                            int iSubItemId = GroupRoom.iSubItemId;
                            // The room count is only read when a sub-item has been chosen.
                            if (iSubItemId > 0)
                            {
                                iRoomsInSI = GroupRoom.iRooms;
                            }
                            // A row with no sub-item, or with zero rooms, adds no lines and leaves
                            // every NewRes flag untouched.
                            if (iSubItemId > 0 && iRoomsInSI > 0)
                            {
                                cCommission = GroupRoom.cPrice;
                                cUnitPrice = GroupRoom.cUnitPrice;
                                cDiscount = GroupRoom.cDiscount;
                                iAdults = GroupRoom.iAdults;
                                iChilds = GroupRoom.iChilds;
                                iInfants = GroupRoom.iInfants;

                                //*** in mng by bed si with 0 seats were entered - fix rooms
                                if (IsMngByBed(iSubItemId))
                                {
                                    // For by-bed sub-items, each guest gets a line of their own.
                                    // For example, 2 adults, 1 child and 1 infant give iRoomsInSI
                                    // = 4, whatever room count the row held.
                                    iRoomsInSI = Convert.ToInt16(iAdults + iChilds + iInfants);
                                }

                                // The form counts as complex only when a second block's check-in
                                // box exists. With a single block, the shared tbsCheckInTime and
                                // tbsCheckOutTime fields are read even though a ";0" box may be
                                // present.
                                bool bComplex = false;
                                h = this.webBrowser1.Document.GetElementById("tbsCheckInTime_QuickComplex;1");
                                bComplex = h != null;
                                if (bComplex)
                                {
                                    h = this.webBrowser1.Document.GetElementById("tbsCheckInTime_QuickComplex;" + i.ToString());
                                }
                                else
                                {
                                    h = this.webBrowser1.Document.GetElementById("tbsCheckInTime");
                                }
                                // GetAttribute("value") reads the input's current text. If the
                                // looked-up element is missing, h is null, the call throws, and
                                // the outer catch returns false.
                                s = h.GetAttribute("value");
                                sCheckInTime_QuickComplex = s;
                                if (bComplex)
                                {
                                    h = this.webBrowser1.Document.GetElementById("tbsCheckOutTime_QuickComplex;" + i.ToString());
                                }
                                else
                                {
                                    h = this.webBrowser1.Document.GetElementById("tbsCheckOutTime");
                                }
                                s = h.GetAttribute("value");
                                sCheckOutTime_QuickComplex = s;
                                // The defaults cover the order's first and last nights. For
                                // example, an order on day 10 with 3 nights gives dtStart day 10
                                // and dtEnd day 12.
                                DateTime dtStart = this._Params.cdtOrder.dtDate;
                                DateTime dtEnd = this._Params.cdtOrder.dtDate.AddDays(_Params.iNights - 1);
                                if (bComplex)
                                {
                                    h = this.webBrowser1.Document.GetElementById("tbsdtStart_QuickComplex;" + i.ToString());
                                    // Convert.ToDateTime parses the box text with the current
                                    // culture, so the page must write dates in that culture's
                                    // format.
                                    dtStart = Convert.ToDateTime(h.GetAttribute("value"));
                                    h = this.webBrowser1.Document.GetElementById("tbsdtEnd_QuickComplex;" + i.ToString());
                                    // The form's end date is the check-out day, so one day is
                                    // taken off to get the last night, as in the default dtEnd above.
                                    dtEnd = Convert.ToDateTime(h.GetAttribute("value")).AddDays(-1);
                                }

                                // The arrays are filled only on the factory path, and alRooms only
                                // on the stored-line path. Whichever one is not built stays null.
                                Array aAdults = null, aChilds = null, aInfants = null;
                                ArrayList alRooms = null;

                                // bChanged starts true and is only cleared in edit mode, when the
                                // matching previous grouped line has every compared value equal.
                                // Later it decides whether a per-line difference raises the line
                                // to level 2 or leaves it at 0.
                                bool bChanged = true;

                                if (this._Params.frmMode == FormMode_t.EditMode)
                                {
                                    bool isFound = false;
                                    CSubItem SubItem_Prev = null;
                                    // Looks for the first previous grouped line with the same
                                    // sub-item id, and the loop stops at that match. A null or
                                    // empty list leaves isFound false, so bChanged stays true.
                                    for (int z = 0; !isFound && _Params.PrevRes.lstSubItems_GroupBy != null && z < _Params.PrevRes.lstSubItems_GroupBy.Count; z++)
                                    {
                                        SubItem_Prev = _Params.PrevRes.lstSubItems_GroupBy[z];
                                        if (iSubItemId == SubItem_Prev.iSubItemId)
                                        {
                                            isFound = true;
                                        }
                                    }
                                    if (isFound)
                                    {
                                        //*** dates
                                        bool bDatesChanged = false;
                                        // Despite the flag's name, the test covers rooms, each
                                        // guest count, both dates and all three prices. Any single
                                        // difference keeps bChanged true.
                                        if (iRoomsInSI != SubItem_Prev.iRooms)
                                        {
                                            bDatesChanged = true;
                                        }
                                        if (iAdults != SubItem_Prev.iAdults)
                                        {
                                            bDatesChanged = true;
                                        }
                                        if (iChilds != SubItem_Prev.iChilds)
                                        {
                                            bDatesChanged = true;
                                        }
                                        if (iInfants != SubItem_Prev.iInfants)
                                        {
                                            bDatesChanged = true;
                                        }
                                        if (dtStart != SubItem_Prev.dtStart)
                                        {
                                            bDatesChanged = true;
                                        }
                                        if (dtEnd != SubItem_Prev.dtEnd)
                                        {
                                            bDatesChanged = true;
                                        }
                                        if (cCommission != SubItem_Prev.cPrice)
                                        {
                                            bDatesChanged = true;
                                        }
                                        if (cUnitPrice != SubItem_Prev.cUnitPrice)
                                        {
                                            bDatesChanged = true;
                                        }
                                        if (cDiscount != SubItem_Prev.cDiscount)
                                        {
                                            bDatesChanged = true;
                                        }
                                        if (cCommission != SubItem_Prev.cPrice)
                                        {
                                            bDatesChanged = true;
                                        }

                                        // Only a full match clears bChanged. For example, the same
                                        // sub-item with 2 rooms, 4 adults, equal dates and equal
                                        // prices makes stored-row differences below count as level
                                        // 0.
                                        if (!bDatesChanged)
                                        {
                                            bChanged = false;
                                        }
                                    }
                                }

                                // Insert mode, or any active days in _Params, takes the factory
                                // split. Edit mode without active days rebuilds the split from
                                // stored lines. The filter below tests NewRes.iActiveDays, which
                                // is a separate field from the _Params.iActiveDays tested here.
                                if (this._Params.frmMode == FormMode_t.InsertMode || this._Params.iActiveDays > 0)
                                {
                                    CRoomRateFactory RRateBrain = new CRoomRateFactory(this._DBInterface);
                                    // The arrays are filled by ref and read further on with
                                    // GetValue(k), for k from 0 to iRoomsInSI - 1.
                                    RRateBrain.GroupRes_DevideGuestsToRooms(ref aAdults, ref aChilds, ref aInfants, iAdults, iChilds, iInfants, iRoomsInSI);
                                }
                                else
                                {
                                    // alRooms holds one CSubItem per room that carries only guest
                                    // counts. These are seeded from the stored lines and then
                                    // adjusted until they sum to the group's totals.
                                    alRooms = new ArrayList();

                                    DateTime dtLTStart;
                                    DateTime dtLTEnd;

                                    if (bComplex)
                                    {
                                        dtLTStart = dtStart;
                                        dtLTEnd = dtEnd;
                                    }
                                    else
                                    {
                                        dtLTStart = _Params.cdtOrder.dtDate;
                                        dtLTEnd = dtLTStart.AddDays(_Params.iNights - 1);
                                    }
                                    // This view sits over the first table of
                                    // dsReservationFormLines. Sorting by sub-item and start date
                                    // makes dv[k] the k-th stored line for the room. Sort and
                                    // RowFilter are set on the shared DefaultView and stay set
                                    // after the method ends.
                                    DataView dv = this._Params.dsReservationFormLines.Tables[0].DefaultView; ;
                                    dv.Sort = "iSubItemId, dtStart";
                                    if (_Params.NewRes.iActiveDays == 0)
                                    {
                                        if (!bComplex)
                                        {
                                            // Without active days or blocks, every stored line of
                                            // the sub-item is a candidate.
                                            dv.RowFilter = "iSubItemId =" + iSubItemId.ToString();
                                        }
                                        else
                                        {
                                            // In the complex form, a stored line must also match
                                            // this block's exact start and end dates.
                                            dv.RowFilter = "iSubItemId =" + iSubItemId.ToString() + " and dtStart = '" + dtLTStart.ToString("yyyy-MM-dd") + "' and dtEnd = '" + (dtLTEnd).ToString("yyyy-MM-dd") + "'";
                                        }
                                    }
                                    else
                                    {
                                        // With active days, lines are matched on sub-item and
                                        // start date only.
                                        dv.RowFilter = "iSubItemId =" + iSubItemId.ToString() + " and dtStart = '" + dtLTStart.ToString("yyyy-MM-dd") + "'";
                                    }

                                    // A room with no stored row at index k keeps CSubItem's
                                    // initial counts. On a first pass these rooms count as empty.
                                    for (int k = 0; k < iRoomsInSI; k++)
                                    {
                                        l = new CSubItem();
                                        if (k < dv.Count)
                                        {
                                            l.iAdults = Convert.ToInt16(dv[k]["iAdults"]);
                                            l.iChilds = Convert.ToInt16(dv[k]["iChilds"]);
                                            l.iInfants = Convert.ToInt16(dv[k]["iInfants"]);
                                        }
                                        alRooms.Add(l);
                                    }

                                    Int16 i_iAdults = 0, i_iChilds = 0, i_iInfants = 0;
                                    Int16 cntZero = 0;
                                    // abZero marks rooms that had neither adults nor children
                                    // before any adjustment. The child and infant steps rely on
                                    // this snapshot because the adult step may since have filled
                                    // those rooms.
                                    bool[] abZero = new bool[iRoomsInSI];
                                    for (int k = 0; k < iRoomsInSI; k++)
                                    {
                                        l = (CSubItem)alRooms[k];
                                        if (l.iAdults == 0 && l.iChilds == 0)
                                        {
                                            cntZero++;
                                            abZero[k] = true;
                                        }
                                        i_iAdults += l.iAdults;
                                        i_iChilds += l.iChilds;
                                        i_iInfants += l.iInfants;
                                    }
                                    // Adult totals are fixed first. A shortfall goes to the empty
                                    // rooms when there are any, otherwise it is dealt out round
                                    // robin, and a surplus is trimmed round robin.
                                    if (i_iAdults < iAdults)
                                    {
                                        if (cntZero > 0)
                                        {
                                            int iPerRoom = ((iAdults - i_iAdults) / cntZero);
                                            int iFirstRoom = iPerRoom;
                                            // The first empty room takes the remainder of the
                                            // integer division. For example, a target of 7 with 2
                                            // stored adults and 2 empty rooms gives a difference
                                            // of 5 and iPerRoom 2, so the first room gets 5 - 2 =
                                            // 3 and the second gets 2.
                                            iFirstRoom = iAdults - i_iAdults - (iPerRoom * (cntZero - 1));
                                            bool bFirstChanged = false;
                                            for (int k = 0; k < iRoomsInSI; k++)
                                            {
                                                l = (CSubItem)alRooms[k];
                                                if (l.iAdults == 0 && l.iChilds == 0)
                                                {
                                                    if (!bFirstChanged)
                                                    {
                                                        l.iAdults = Convert.ToInt16(iFirstRoom);
                                                        bFirstChanged = true;
                                                    }
                                                    else
                                                    {
                                                        l.iAdults = Convert.ToInt16(iPerRoom);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // One adult is added per room in turn, starting at
                                            // room 0. For example, 3 extra adults over 2 rooms
                                            // give room 0 two and room 1 one. The cnt guard limits
                                            // the loop to 999 passes.
                                            int iRemaining = (iAdults - i_iAdults);
                                            int k = 0;
                                            int cnt = 0;
                                            while (iRemaining > 0 && (++cnt) < 1000)
                                            {
                                                l = (CSubItem)alRooms[k];
                                                l.iAdults++;
                                                iRemaining--;
                                                k++;
                                                if (k == iRoomsInSI) k = 0;
                                            }
                                        }
                                    }
                                    else if (i_iAdults > iAdults)
                                    {
                                        // Removes one adult per room in turn, skipping rooms
                                        // already at zero. For example, rooms [3, 2] with a target
                                        // of 2 become [2, 2], then [2, 1], then [1, 1]. Skipped
                                        // rooms still use up passes, so the 1000-pass cap always
                                        // ends the loop.
                                        int iRemaining = (i_iAdults - iAdults);
                                        int k = 0;
                                        int cnt = 0;
                                        while (iRemaining > 0 && (++cnt) < 1000)
                                        {
                                            l = (CSubItem)alRooms[k];
                                            if (l.iAdults > 0)
                                            {
                                                l.iAdults--;
                                                iRemaining--;
                                            }
                                            k++;
                                            if (k == iRoomsInSI) k = 0;
                                        }
                                    }

                                    // Children, and infants after them, follow the same fill and
                                    // trim rules as adults. The empty-room test uses the rooms
                                    // that were empty before the adult step.
                                    if (i_iChilds < iChilds)
                                    {
                                        if (cntZero > 0)
                                        {
                                            int iPerRoom = ((iChilds - i_iChilds) / cntZero);
                                            int iFirstRoom = iPerRoom;
                                            iFirstRoom = iChilds - i_iChilds - (iPerRoom * (cntZero - 1));
                                            bool bFirstChanged = false;
                                            for (int k = 0; k < iRoomsInSI; k++)
                                            {
                                                l = (CSubItem)alRooms[k];
                                                // Unlike the adult step, the room test reads the
                                                // snapshot, so a room that was just given adults
                                                // still receives its share of children.
                                                if (abZero[k])
                                                {
                                                    if (!bFirstChanged)
                                                    {
                                                        l.iChilds = Convert.ToInt16(iFirstRoom);
                                                        bFirstChanged = true;
                                                    }
                                                    else
                                                    {
                                                        l.iChilds = Convert.ToInt16(iPerRoom);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            int iRemaining = (iChilds - i_iChilds);
                                            int k = 0;
                                            int cnt = 0;
                                            while (iRemaining > 0 && (++cnt) < 1000)
                                            {
                                                l = (CSubItem)alRooms[k];
                                                l.iChilds++;
                                                iRemaining--;
                                                k++;
                                                if (k == iRoomsInSI) k = 0;
                                            }
                                        }
                                    }
                                    else if (i_iChilds > iChilds)
                                    {
                                        int iRemaining = (i_iChilds - iChilds);
                                        int k = 0;
                                        int cnt = 0;
                                        while (iRemaining > 0 && (++cnt) < 1000)
                                        {
                                            l = (CSubItem)alRooms[k];
                                            if (l.iChilds > 0)
                                            {
                                                l.iChilds--;
                                                iRemaining--;
                                            }
                                            k++;
                                            if (k == iRoomsInSI) k = 0;
                                        }
                                    }

                                    if (i_iInfants < iInfants)
                                    {
                                        if (cntZero > 0)
                                        {
                                            int iPerRoom = ((iInfants - i_iInfants) / cntZero);
                                            int iFirstRoom = iPerRoom;
                                            iFirstRoom = iInfants - i_iInfants - (iPerRoom * (cntZero - 1));
                                            bool bFirstChanged = false;
                                            for (int k = 0; k < iRoomsInSI; k++)
                                            {
                                                l = (CSubItem)alRooms[k];
                                                if (abZero[k])
                                                {
                                                    if (!bFirstChanged)
                                                    {
                                                        l.iInfants = Convert.ToInt16(iFirstRoom);
                                                        bFirstChanged = true;
                                                    }
                                                    else
                                                    {
                                                        l.iInfants = Convert.ToInt16(iPerRoom);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            int iRemaining = (iInfants - i_iInfants);
                                            int k = 0;
                                            int cnt = 0;
                                            while (iRemaining > 0 && (++cnt) < 1000)
                                            {
                                                l = (CSubItem)alRooms[k];
                                                l.iInfants++;
                                                iRemaining--;
                                                k++;
                                                if (k == iRoomsInSI) k = 0;
                                            }
                                        }
                                    }
                                    else if (i_iInfants > iInfants)
                                    {
                                        int iRemaining = (i_iInfants - iInfants);
                                        int k = 0;
                                        int cnt = 0;
                                        while (iRemaining > 0 && (++cnt) < 1000)
                                        {
                                            l = (CSubItem)alRooms[k];
                                            if (l.iInfants > 0)
                                            {
                                                l.iInfants--;
                                                iRemaining--;
                                            }
                                            k++;
                                            if (k == iRoomsInSI) k = 0;
                                        }
                                    }
                                }

                                // The full-price cache is keyed only by sub-item id. Clearing it
                                // per row stops a previous row with the same sub-item, but other
                                // dates or guests, from supplying its value.
                                _Params.LastCalcSIFullPrice_iSubItemId = 0;// force to recalc
                                _Params.LastCalcSIFullPrice_cPrice = 0;// force to recalc
                                // Produces rooms × ranges lines, room by room. For example, 2
                                // rooms and 3 active-day ranges add 6 lines, in the order room 0
                                // ranges 0–2, then room 1 ranges 0–2.
                                for (int k = 0; k < iRoomsInSI; k++)
                                {
                                    int ii = 0;
                                    while (ii < (_Params.NewRes.iActiveDays == 0 ? 1 : _Params.lstActiveDaysDtStart.Count))
                                    {
                                        l = new CSubItem();
                                        l.iSubItemId = iSubItemId;
                                        // Without active days, a line spans the block's dates or
                                        // the order's dates. With active days, it takes the ii-th
                                        // start and end from the two parallel lists, which must
                                        // have the same count.
                                        if (_Params.iActiveDays == 0)
                                        {
                                            if (bComplex)
                                            {
                                                l.dtStart = dtStart;
                                                l.dtEnd = dtEnd;
                                            }
                                            else
                                            {
                                                l.dtStart = _Params.cdtOrder.dtDate;
                                                l.dtEnd = l.dtStart.AddDays(_Params.iNights - 1);
                                            }
                                        }
                                        else
                                        {
                                            l.dtStart = Convert.ToDateTime(_Params.lstActiveDaysDtStart[ii]);
                                            l.dtEnd = Convert.ToDateTime(_Params.lstActiveDaysDtEnd[ii]);
                                        }
                                        // A change in the order's date or nights against PrevRes
                                        // tags every line with the change type 0x08 and marks the
                                        // new order's dates as changed.
                                        if (_Params.PrevRes != null && _Params.PrevRes.sDate != _Params.NewRes.sDate)
                                        {
                                            l.iChangeType = 0x08;
                                            _Params.NewRes.bDatesChanged = true;
                                        }
                                        if (_Params.PrevRes != null && _Params.PrevRes.iNights != _Params.NewRes.iNights)
                                        {
                                            l.iChangeType = 0x08;
                                            _Params.NewRes.bDatesChanged = true;
                                        }
                                        // This gives a provisional sequential id. Edit mode
                                        // overwrites it when a stored row exists.
                                        l.iResLineId = iNewResLineId++;

                                        // Edit mode takes guest counts from the rebalanced
                                        // alRooms. Other modes take them from the factory arrays.
                                        if (_Params.frmMode == FormMode_t.EditMode)
                                        {
                                            DataView dv = this._Params.dsReservationFormLines.Tables[0].DefaultView;
                                            dv.Sort = "iSubItemId, dtStart";
                                            if (_Params.NewRes.iActiveDays == 0)
                                            {
                                                if (!bComplex)
                                                {
                                                    dv.RowFilter = "iSubItemId =" + iSubItemId.ToString();
                                                }
                                                else
                                                {
                                                    dv.RowFilter = "iSubItemId =" + iSubItemId.ToString() + " and dtStart = '" + l.dtStart.ToString("yyyy-MM-dd") + "' and dtEnd = '" + (l.dtEnd).ToString("yyyy-MM-dd") + "'";
                                                }
                                            }
                                            else
                                            {
                                                dv.RowFilter = "iSubItemId =" + iSubItemId.ToString() + " and dtStart = '" + l.dtStart.ToString("yyyy-MM-dd") + "'";
                                            }

                                            try
                                            {
                                                // In edit mode with active days, alRooms is null, so
                                                // this read throws. The catch then takes the counts
                                                // from the k-th stored row for this range, or leaves
                                                // the initial counts if there is none. The outer
                                                // empty catch swallows any failure of that fallback.
                                                try
                                                {
                                                    l.iAdults = ((CSubItem)alRooms[k]).iAdults;
                                                    l.iChilds = ((CSubItem)alRooms[k]).iChilds;
                                                    l.iInfants = ((CSubItem)alRooms[k]).iInfants;
                                                }
                                                catch
                                                {
                                                    if (k < dv.Count)
                                                    {
                                                        l.iAdults = Convert.ToInt16(dv[k]["iAdults"]);
                                                        l.iChilds = Convert.ToInt16(dv[k]["iChilds"]);
                                                        l.iInfants = Convert.ToInt16(dv[k]["iInfants"]);
                                                    }
                                                }
                                            }
                                            catch { }

                                        }
                                        else
                                        {
                                            // These arrays exist here because only insert mode or
                                            // active days reach this branch with them filled.
                                            l.iAdults = Convert.ToInt16(aAdults.GetValue(k));
                                            l.iChilds = Convert.ToInt16(aChilds.GetValue(k));
                                            l.iInfants = Convert.ToInt16(aInfants.GetValue(k));
                                        }


                                        //*** times
                                        l.sCheckInTime = sCheckInTime_QuickComplex;
                                        // Every line of a block shares that block's check-in and
                                        // check-out times.
                                        l.sCheckOutTime = sCheckOutTime_QuickComplex;

                                        //*** lid prices fix discounts
                                        decimal cSIPrice;
                                        // These are the row's group totals. The branches below
                                        // turn them into per-line values.
                                        decimal cSIUnitPrice = GroupRoom.cUnitPrice;
                                        cSIPrice = GroupRoom.cPrice;
                                        decimal cSIDiscount = GroupRoom.cDiscount;

                                        // For the regular tariff, a price with no entered discount
                                        // is tested against a computed full price. Otherwise the
                                        // entered totals are split evenly.
                                        if (_Params.eTariffType == eTariffType_t.Reg)
                                        {
                                            string sLRMethod = string.Empty;
                                            decimal cSIFullPrice;
                                            // Equal unit price and price means no discount was
                                            // entered, so the full price is computed or taken from
                                            // the cache. A differing unit price is used as the
                                            // full price directly.
                                            if (cSIUnitPrice == cSIPrice)
                                            {
                                                if (iSubItemId == _Params.LastCalcSIFullPrice_iSubItemId)
                                                {
                                                    cSIFullPrice = _Params.LastCalcSIFullPrice_cPrice;
                                                }
                                                else
                                                {
                                                    // Passes the group's guest totals and room count.
                                                    // Nights come from the line's dates, for example day
                                                    // 10 to day 12 gives 3. The result is cached for the
                                                    // rest of this row's lines.
                                                    cSIFullPrice = this.CalcSIFullPrice(_Params.bPriceWithNoVat, _Params.Client.bNoVat, iSubItemId, _Params.iPriceLevel, _Params.iCurrency, _Params.eBoardBase, l.dtStart, Convert.ToInt16((l.dtEnd - l.dtStart).Days + 1), iAdults, iChilds, iInfants, iRoomsInSI, _Params.iActiveDays, ref sLRMethod);
                                                    _Params.LastCalcSIFullPrice_iSubItemId = iSubItemId;
                                                    _Params.LastCalcSIFullPrice_cPrice = cSIFullPrice;
                                                }
                                            }
                                            else
                                            {
                                                cSIFullPrice = cSIUnitPrice;
                                            }

                                            // When the entered price equals the computed full
                                            // price, the line is re-priced from its own guests and
                                            // not from a share of the total.
                                            if ((cSIUnitPrice == cSIPrice &&
                                                cSIUnitPrice == cSIFullPrice))
                                            {
                                                l.cDiscount = 0;
                                                // This call uses the line's own guest counts and no
                                                // room count, and the result has no discount.
                                                cSIPrice = this.CalcSIFullPrice(_Params.bPriceWithNoVat, _Params.Client.bNoVat, iSubItemId, _Params.iPriceLevel, _Params.iCurrency, _Params.eBoardBase, l.dtStart, Convert.ToInt16((l.dtEnd - l.dtStart).Days + 1), l.iAdults, l.iChilds, l.iInfants, _Params.iActiveDays, ref sLRMethod);
                                                if (cSIPrice > 0)
                                                {
                                                    // A positive result is split over the active-day
                                                    // ranges. For example, 600 over 3 ranges gives 200
                                                    // per line, used as both price and unit price.
                                                    l.cPrice = l.cUnitPrice = cSIPrice / (_Params.iActiveDays == 0 ? 1 : _Params.lstActiveDaysDtStart.Count);
                                                }
                                                else
                                                {
                                                    // When the per-room calculation returns nothing, the
                                                    // group's entered price is spread over the rooms and
                                                    // active day ranges instead.
                                                    l.cPrice = l.cUnitPrice = GroupRoom.cPrice / iRoomsInSI / (decimal)(_Params.iActiveDays == 0 ? 1 : _Params.lstActiveDaysDtStart.Count);
                                                }
                                            }
                                            else
                                            {
                                                // Discount and price are split over rooms and
                                                // ranges, and the unit price is rebuilt from them.
                                                // For example, a price of 900 with discount 90 over
                                                // 3 rooms and no active days gives cPrice 300,
                                                // cDiscount 30 and cUnitPrice 330.
                                                l.cDiscount = cSIDiscount / iRoomsInSI / (decimal)(_Params.iActiveDays == 0 ? 1 : _Params.lstActiveDaysDtStart.Count);
                                                l.cPrice = cSIPrice / iRoomsInSI / (decimal)(_Params.iActiveDays == 0 ? 1 : _Params.lstActiveDaysDtStart.Count);
                                                l.cUnitPrice = l.cPrice + l.cDiscount;
                                            }
                                        }
                                        else
                                        {
                                            // For other tariffs, the unit price and discount are
                                            // copied whole from the row and only the price is
                                            // split. For example, 600 over 2 rooms gives 300, and
                                            // with 3 active ranges 100.
                                            l.cUnitPrice = cSIUnitPrice;
                                            l.cDiscount = cSIDiscount;
                                            l.cPrice = cSIPrice / iRoomsInSI;
                                            if (_Params.NewRes.iActiveDays > 0)
                                            {
                                                l.cPrice = l.cPrice / _Params.lstActiveDaysDtStart.Count;
                                            }
                                        }


                                        // Every inserted line is a level-2 change, which also
                                        // marks the new order as changed and its dates as changed.
                                        if (_Params.frmMode == FormMode_t.InsertMode)
                                        {
                                            l.iChangeLevel = 2;
                                            // The 0x08 type is added to any value already set
                                            // above.
                                            l.iChangeType += 0x08;
                                            _Params.NewRes.bDatesChanged = true;
                                            _Params.NewRes.iChangeLevel = 1;
                                        }
                                        else
                                        {
                                            // Rebuilds the same filter as before, using this
                                            // line's own dates, so that dv[k] is the stored line
                                            // for this room and range.
                                            DataView dv = this._Params.dsReservationFormLines.Tables[0].DefaultView;
                                            dv.Sort = "iSubItemId, dtStart";
                                            if (_Params.NewRes.iActiveDays == 0)
                                            {
                                                if (!bComplex)
                                                {
                                                    dv.RowFilter = "iSubItemId =" + iSubItemId.ToString();
                                                }
                                                else
                                                {
                                                    dv.RowFilter = "iSubItemId =" + iSubItemId.ToString() + " and dtStart = '" + l.dtStart.ToString("yyyy-MM-dd") + "' and dtEnd = '" + (l.dtEnd).ToString("yyyy-MM-dd") + "'";
                                                }
                                            }
                                            else
                                            {
                                                dv.RowFilter = "iSubItemId =" + iSubItemId.ToString() + " and dtStart = '" + l.dtStart.ToString("yyyy-MM-dd") + "'";
                                            }

                                            if (k < dv.Count)
                                            {
                                                // A matching stored row makes this line an update of
                                                // that row, keyed by iLineId.
                                                l.iLineId = Convert.ToInt32(dv[k]["iLineId"]);

                                                // A difference in guests, price, dates, unit price
                                                // or discount sets level 2 when bChanged is true,
                                                // otherwise level 0. A later mismatch assigns the
                                                // level outright and can replace an earlier one.
                                                if (l.iAdults != Convert.ToInt16(dv[k]["iAdults"]))
                                                {
                                                    l.iChangeLevel = Convert.ToInt16(bChanged ? 2 : 0);
                                                }
                                                if (l.iChilds != Convert.ToInt16(dv[k]["iChilds"]))
                                                {
                                                    l.iChangeLevel = Convert.ToInt16(bChanged ? 2 : 0);
                                                }
                                                if (l.iInfants != Convert.ToInt16(dv[k]["iInfants"]))
                                                {
                                                    l.iChangeLevel = Convert.ToInt16(bChanged ? 2 : 0);
                                                }
                                                // Time differences only raise an unchanged line to
                                                // level 1. Level 1 does not mark the order's dates
                                                // as changed.
                                                if (l.sCheckInTime != dv[k]["sCheckInTime"].ToString() && l.iChangeLevel == 0)
                                                {
                                                    l.iChangeLevel = Convert.ToInt16(1);
                                                }
                                                if (l.sCheckOutTime != dv[k]["sCheckOutTime"].ToString() && l.iChangeLevel == 0)
                                                {
                                                    l.iChangeLevel = Convert.ToInt16(1);
                                                }
                                                // The line's split price is compared with the stored
                                                // cLinePrice column.
                                                if (l.cPrice != Convert.ToDecimal(dv[k]["cLinePrice"]))
                                                {
                                                    l.iChangeLevel = Convert.ToInt16(bChanged ? 2 : 0);
                                                }
                                                // A date mismatch also sets NewRes.bDatesChanged to
                                                // the value of bChanged.
                                                if (l.dtStart != Convert.ToDateTime(dv[k]["dtStart"]))
                                                {
                                                    l.iChangeLevel = Convert.ToInt16(bChanged ? 2 : 0);
                                                    _Params.NewRes.bDatesChanged = (bChanged ? true : false);
                                                }
                                                if (l.dtEnd != Convert.ToDateTime(dv[k]["dtEnd"]))
                                                {
                                                    l.iChangeLevel = Convert.ToInt16(bChanged ? 2 : 0);
                                                    _Params.NewRes.bDatesChanged = (bChanged ? true : false);
                                                }
                                                if (l.cUnitPrice != Convert.ToDecimal(dv[k]["cUnitPrice"]))
                                                {
                                                    l.iChangeLevel = Convert.ToInt16(bChanged ? 2 : 0);
                                                }
                                                if (l.cDiscount != Convert.ToDecimal(dv[k]["cDiscount"]))
                                                {
                                                    l.iChangeLevel = Convert.ToInt16(bChanged ? 2 : 0);
                                                }
                                                // If the stored commission column is missing or
                                                // cannot be converted, the value becomes 0.
                                                try
                                                {
                                                    l.cMidaliaCommission = Convert.ToDecimal(dv[k]["cMidaliaCommission"]);
                                                }
                                                catch { l.cMidaliaCommission = 0; }
                                                l.bPaid = Convert.ToBoolean(dv[k]["bPaid"]);
                                                l.bCoupon = Convert.ToBoolean(dv[k]["bCoupon"]);
                                                // Stored identity, room, client, remark, status and
                                                // flags carry over, replacing the sequential id
                                                // given earlier.
                                                l.iResLineId = Convert.ToInt16(dv[k]["iResLineId"]);
                                                l.iRoomId = Convert.ToInt16(dv[k]["iRoomId"]);
                                                l.iClientId = Convert.ToInt32(dv[k]["iClientId"]);
                                                l.sRemark = dv[k]["sRemark"].ToString();
                                                l.iRoomStatus = Convert.ToInt16(dv[k]["iRoomStatus"]);
                                                l.bDorm = Convert.ToBoolean(dv[k]["bDorm"]);
                                                l.bBlock = Convert.ToBoolean(dv[k]["bBlock"]);
                                            }
                                            else
                                            {
                                                // With no stored row at index k, the room is new, so
                                                // it is always a level-2 change.
                                                l.iChangeLevel = 2;
                                                _Params.NewRes.bDatesChanged = true;
                                            }
                                        }

                                        // Any level-2 line raises the order to level 1 and marks
                                        // its dates as changed.
                                        if (l.iChangeLevel == 2)
                                        {
                                            _Params.NewRes.iChangeLevel = 1;
                                            _Params.NewRes.bDatesChanged = true;
                                        }

                                        //*** seats
                                        h = this.webBrowser1.Document.GetElementById("btSeats");
                                        // Seat handling is wrapped so that any failure in it still
                                        // lets the line be added. It runs only when the page has a
                                        // btSeats element.
                                        try
                                        {
                                            if (h != null)
                                            {
                                                // The line's position is the number of lines already
                                                // in NewRes.lstSubItems. Lines left from before this
                                                // call shift that index.
                                                int iLinePosition = _Params.NewRes.lstSubItems.Count;
                                                s = h.GetAttribute("sSeats");
                                                if (s == null) s = "";
                                                // bIsChanged is compared with true.ToString(), which
                                                // is "True". Any other value, or a missing
                                                // attribute, means the seats were not edited.
                                                if (!(h.GetAttribute("bIsChanged") == true.ToString()))
                                                {
                                                    if (l.iLineId > 0)
                                                    {
                                                        // An unedited stored line keeps its seats from the
                                                        // previous line with the same iLineId. The last
                                                        // match in the list wins.
                                                        foreach (CSubItem si in _Params.PrevRes.lstSubItems)
                                                        {
                                                            if (si.iLineId == l.iLineId)
                                                            {
                                                                l.sSeats = si.sSeats;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The condition reduces to a non-empty sSeats,
                                                    // because a string containing "~" also has a length
                                                    // above zero.
                                                    if (s.Contains("~") || s.Length > 0)
                                                    {
                                                        // Each line's seats sit at its position in the
                                                        // "~"-separated list, and the first entry is used
                                                        // when the list is shorter. For example, "A~B~C"
                                                        // gives "B" at position 1 and "A" at position 5.
                                                        string[] aSeats = s.Split(Convert.ToChar("~"));
                                                        try
                                                        {
                                                            if (iLinePosition < aSeats.Length)
                                                            {
                                                                l.sSeats = aSeats[iLinePosition];
                                                            }
                                                            else
                                                            {
                                                                l.sSeats = aSeats[0];
                                                            }
                                                            // Seats equal to the order-level value are not
                                                            // stored again on the line.
                                                            if (l.sSeats == _Params.NewRes.sSeats)
                                                            {
                                                                l.sSeats = "";
                                                            }
                                                            // In a single-room order, or when the order has no
                                                            // seats yet, the line's seats move up to the order.
                                                            // The comparison that follows is then true, so the
                                                            // line's own value is cleared.
                                                            if (_Params.NewRes.iRooms == 1 || string.IsNullOrEmpty(_Params.NewRes.sSeats))
                                                            {
                                                                if (l.sSeats.Length > 0)
                                                                {
                                                                    _Params.NewRes.sSeats = l.sSeats;
                                                                    if (l.sSeats == _Params.NewRes.sSeats)
                                                                    {
                                                                        l.sSeats = "";
                                                                    }
                                                                }
                                                            }


                                                        }
                                                        catch { };
                                                        // Order-level seats that differ from the previous
                                                        // order's raise the order to level 1.
                                                        if (_Params.PrevRes != null && _Params.NewRes.sSeats != _Params.PrevRes.sSeats)
                                                        {
                                                            _Params.NewRes.iChangeLevel = 1;
                                                        }
                                                        // A line whose seats differ from the previous line
                                                        // at the same position becomes at least level 1, and
                                                        // the order becomes level 1. The position must exist
                                                        // in both the previous room count and the previous
                                                        // line list.
                                                        if (_Params.PrevRes != null && iLinePosition < _Params.PrevRes.iRooms && iLinePosition < _Params.PrevRes.lstSubItems.Count && l.sSeats != _Params.PrevRes.lstSubItems[iLinePosition].sSeats)
                                                        {
                                                            if (l.iChangeLevel == 0)
                                                            {
                                                                l.iChangeLevel = 1;
                                                            }
                                                            _Params.NewRes.iChangeLevel = 1;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch { }
                                        // The line is added once its dates, guests, prices, change
                                        // level and seats are set. ii then moves to the next
                                        // active range.
                                        _Params.NewRes.lstSubItems.Add(l);
                                        ii++;
                                    }
                                }
                            }
                        }
                    }

                    // Fetches the next block's first select. A null result ends the outer loop.
                    h = this.webBrowser1.Document.GetElementById("ddlSubItems_QuickComplex;" + (i + 1).ToString() + ";0");
                }
            }
            catch (Exception ex)
            {
                // Logs the exception under this method's name. The caller gets false, while the
                // lines added so far stay in place.
                EldeTro.CLogger.LogErr("FillByForm_ResLinesQuick", ex);
                return false;
            }

            return true;
        }
    }
}
