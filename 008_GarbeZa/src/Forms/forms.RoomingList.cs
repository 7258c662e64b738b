/*
 * Handles change events from drop-downs in a rooming list drawn inside the embedded WebBrowser.
 * Each element id has the form "name;bulk;line". ddl_Change splits that id and branches on the
 * name. It writes DOM attributes, sets the form-level _bNeedUpdate flag and stores values in
 * _RoomingList. It then reprices lines through ResCalcLinePrice and SetTotals. Room and subitem
 * changes also cascade to the following lines, and the subitem branch does this by calling
 * ddl_Change again, directly or through ddl_Click. AutoBlock goes through every line of one bulk
 * and gives each line that has a subitem but no room a vacant room, taken from _SIs_Rooms after
 * filling it for the bulk's dates.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;

using System.Web.Services;
using System.Web.Services.Description;
using System.Security.Permissions;

using EZdb;
using CalvoNix;
using EZMisc;
using EldeTro;
using System.Security.Cryptography;

namespace GarbeZa.Forms
{
    public partial class RoomingList : Form
    {
        /// <summary>
        /// sId is the id of the changed element. Except for the general "ddliBoardBase",
        /// "ddliTariffType", "ddliPriceLevel" and "ddliCurrency" ids, each branch expects the bulk
        /// index in sTag[1], and most also expect the line index in sTag[2].
        /// </summary>
        public void ddl_Change(String sId)
        {
            _Token.MarkSystemClicked();
            // Local variables
            HtmlElement htmlEl;
            int iBulk, i_Line;
            string sTmp;

            // Handle special events
            string[] sTag = sId.Split(Convert.ToChar(";"));
            // Unknown tags fall through to default and do nothing. Every editing branch marks its
            // row label with bNeedUpdate, puts "*" in lblRemark and sets _bNeedUpdate, so later
            // code can tell that there are unsaved changes.
            switch (sTag[0])
            {
                case "ddlRoomId":
                    iBulk = Convert.ToInt32(sTag[1]);
                    i_Line = Convert.ToInt32(sTag[2]);
                    // - Update
                    htmlEl = webBrowser1.Document.GetElementById("lbl;" + iBulk + ";" + i_Line);
                    htmlEl.SetAttribute("bNeedUpdate", true.ToString());
                    webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
                    _bNeedUpdate = true;
                    // --- get room id
                    short iRoomId;
                    // A missing element or a value that cannot be parsed counts as room 0, meaning
                    // no room selected.
                    try
                    {
                        htmlEl = webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk + ";" + i_Line);
                        iRoomId = Convert.ToInt16(htmlEl.GetAttribute("value"));
                    }
                    catch
                    {
                        iRoomId = 0;
                    }
                    htmlEl = webBrowser1.Document.GetElementById("tdddlRoomId;" + iBulk + ";" + i_Line);
                    // Recolours the room cell. A selected room swaps ff7900 for 668800 in the
                    // style, and 0 swaps it back. The catch covers a cell with no style, where
                    // Replace cannot run.
                    try
                    {
                        if (iRoomId > 0)
                            htmlEl.Style = htmlEl.Style.Replace("ff7900", "668800");
                        else
                            htmlEl.Style = htmlEl.Style.Replace("668800", "ff7900");
                    }
                    catch { }

                    // --- Auto block
                    htmlEl = webBrowser1.Document.GetElementById("bAutoBlock");
                    // The checkbox reads "True" only when it is ticked, because bool.ToString
                    // yields "True". Auto blocking therefore runs only while bAutoBlock is
                    // checked.
                    if (htmlEl.GetAttribute("checked") == true.ToString())
                    {
                        // --- get subitemid
                        int iSubItemId;
                        try
                        {
                            htmlEl = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk + ";" + i_Line);
                            iSubItemId = Convert.ToInt32(htmlEl.GetAttribute("value"));
                        }
                        catch
                        {
                            iSubItemId = 0;
                        }
                        // Later lines are filled only when a real room was chosen. Resetting a
                        // line to 0 leaves the following lines as they are.
                        if (iRoomId > 0)
                        {
                            // Load vacancy for full period
                            htmlEl = webBrowser1.Document.GetElementById("BulkHeader;" + iBulk);
                            DateTime dtCheckIn = Convert.ToDateTime(htmlEl.GetAttribute("dtStart"));
                            DateTime dtCheckOut = Convert.ToDateTime(htmlEl.GetAttribute("dtCheckOut"));
                            // Vacancy is loaded from 15:00 on the bulk's start date to 11:00 on
                            // its check-out date, limited to this subitem, so oSI.lstRooms
                            // reflects the whole stay.
                            _SIs_Rooms.Fill(eOrderLineType_t.Reservation, _iOrderId, dtCheckIn.AddHours(15), dtCheckOut.AddHours(11), _iActiveDays, iSubItemId);
                            // --- get auto block element
                            htmlEl = webBrowser1.Document.GetElementById("lbl;" + iBulk + ";" + i_Line);
                            // --- get vacancy for that subitem
                            CSubItem oSI = _SIs_Rooms.GetSubItem(iSubItemId);
                            // --- apply 
                            int i_iRoom = -1;
                            // Finds where the chosen room sits in lstRooms. If it is not listed,
                            // i_iRoom stays -1, so the i_iRoom++ below starts the search at index
                            // 0. Example: for rooms [101,102,103] with 102 chosen, i_iRoom is 1
                            // and the next empty line first tries index 2.
                            for (int i = 0; (i_iRoom == -1) && i < oSI.lstRooms.Count; i++)
                            {
                                if (iRoomId == oSI.lstRooms[i].iRoomId)
                                    i_iRoom = i;
                            }
                            Int16 iSelRoomId = 0;
                            DateTime dtEarlyArr = Convert.ToDateTime("2001-01-01");;
                            DateTime dtLateDep = Convert.ToDateTime("2001-01-01");
                            // Primed with the next line's element so the loop runs only if that
                            // line exists. The loop stops at the first missing line id, or once
                            // b_continue is cleared.
                            htmlEl = webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk + ";" + (i_Line + 1).ToString());
                            bool b_continue = true, b_isLastIteration = false;
                            for (int i_line = i_Line + 1; b_continue && htmlEl != null; i_line++)
                            {
                                // Look for subitem id
                                htmlEl = webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk + ";" + i_line);
                                if (htmlEl != null)
                                {
                                    iSelRoomId = 0;
                                    // Only lines that still have no room ("0" or empty) are
                                    // filled. The first line that already holds a room ends the
                                    // cascade.
                                    if (htmlEl.GetAttribute("value") == "0" || htmlEl.GetAttribute("value") == "")
                                    {
                                        // --- get subitemid
                                        int iSubItemId2;
                                        // Any failure leaves iSubItemId2 at 0. That stops the
                                        // cascade unless the changed line's subitem is also 0.
                                        try
                                        {
                                            htmlEl = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk + ";" + i_line);
                                            iSubItemId2 = Convert.ToInt32(htmlEl.GetAttribute("value"));
                                            htmlEl = webBrowser1.Document.GetElementById("BulkHeader;" + iBulk);
                                            DateTime dtCheckIn2 = Convert.ToDateTime(htmlEl.GetAttribute("dtStart"));
                                            DateTime dtCheckOut2 = Convert.ToDateTime(htmlEl.GetAttribute("dtCheckOut"));
                                        }
                                        catch
                                        {
                                            iSubItemId2 = 0;
                                        }
                                        // The cascade only runs through consecutive lines of the
                                        // same subitem. The first line with another subitem ends
                                        // it.
                                        if (iSubItemId == iSubItemId2)
                                        {
                                            // i_iRoom carries over from line to line, so each
                                            // following line starts searching just past the room
                                            // given to the line before. Rooms are therefore handed
                                            // out in lstRooms order.
                                            i_iRoom++;
                                            // A candidate must be vacant and IsAlreadySelected
                                            // must return false for it within this bulk. Otherwise
                                            // the index moves on until a room is picked, the list
                                            // ends, or b_isLastIteration is set.
                                            while (!b_isLastIteration && (iSelRoomId == 0) && (i_iRoom < oSI.lstRooms.Count))
                                            {
                                                if (oSI.lstRooms[i_iRoom].bVacancy)
                                                {
                                                    if (!IsAlreadySelected(0, iSubItemId, oSI.lstRooms[i_iRoom].iRoomId, iBulk, i_line))
                                                    {
                                                        // Reads the room on the line above. If it cannot be
                                                        // read it stays 0, and the iBlockSort lookup below
                                                        // is made for room 0.
                                                        htmlEl = webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk + ";" + (i_line - 1));
                                                        Int16 iPrevRoomId = 0;
                                                        try
                                                        {
                                                            iPrevRoomId = Convert.ToInt16(htmlEl.GetAttribute("value"));
                                                        }
                                                        catch { }
                                                        // iBlockSort orders the rooms within a block. If the
                                                        // candidate is more than one position after the
                                                        // previous line's room, every room in between must
                                                        // already be selected. For example, with a previous
                                                        // sort of 4 and a candidate of 7, sorts 5 and 6 are
                                                        // checked.
                                                        Int16 iIndex = _SIs_Rooms.GetRoom(iSubItemId, iPrevRoomId).iBlockSort;
                                                        Int16 iIndex_CurRoom = _SIs_Rooms.GetRoom(iSubItemId, oSI.lstRooms[i_iRoom].iRoomId).iBlockSort;
                                                        if ((iIndex_CurRoom - iIndex) > 1)
                                                        {
                                                            Int16 i_between = Convert.ToInt16(iIndex + 1);
                                                            while (!b_isLastIteration && i_between < iIndex_CurRoom)
                                                            {
                                                                CRoom oRoom = null;
                                                                for (int j = 0; oRoom == null && j < oSI.lstRooms.Count; j++)
                                                                {
                                                                    if (i_between == oSI.lstRooms[j].iBlockSort)
                                                                        oRoom = oSI.lstRooms[j];
                                                                }
                                                                // If a room in the gap is unselected, or no room has
                                                                // that sort value, b_isLastIteration is set. The
                                                                // flag is never reset, so neither this line nor any
                                                                // later line in this cascade gets a room.
                                                                if (oRoom != null && IsAlreadySelected(0, iSubItemId, oRoom.iRoomId, iBulk, i_line))
                                                                     i_between++;
                                                                else
                                                                     b_isLastIteration = true;
                                                            }
                                                        }
                                                        if (!b_isLastIteration)
                                                            iSelRoomId = oSI.lstRooms[i_iRoom].iRoomId;
                                                    }
                                                    else
                                                        i_iRoom++;
                                                }
                                                else
                                                    i_iRoom++;
                                            }
                                        }
                                        else
                                            b_continue = false;
                                    }
                                    else
                                        b_continue = false;

                                    // Through the page script AddOption, writes the chosen room
                                    // into the drop-down as a translated "select" option with
                                    // value 0 plus the room's own option, then selects it.
                                    // bAutoBlock on the element records that the room was assigned
                                    // automatically.
                                    if (iSelRoomId > 0)
                                    {
                                        htmlEl = webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk + ";" + i_line);
                                        object[] sParams = { htmlEl.Id, _mdb.Translate("select", _Token.eLang), "0" };
                                        webBrowser1.Document.InvokeScript("AddOption", sParams);
                                        sParams = new string[] { htmlEl.Id, oSI.lstRooms[i_iRoom].sRoomName, oSI.lstRooms[i_iRoom].iRoomId.ToString() };
                                        webBrowser1.Document.InvokeScript("AddOption", sParams);
                                        htmlEl.SetAttribute("value", iSelRoomId.ToString());
                                        // ------ Update
                                        htmlEl.SetAttribute("bAutoBlock", true.ToString());
                                        htmlEl = webBrowser1.Document.GetElementById("lbl;" + iBulk + ";" + i_line);
                                        htmlEl.SetAttribute("bNeedUpdate", true.ToString());
                                        htmlEl = webBrowser1.Document.GetElementById("tdddlRoomId;" + iBulk + ";" + i_line);
                                        if (htmlEl.Style == null)
                                        {
                                            HtmlElement tabEl2 = webBrowser1.Document.GetElementById("tdddlRoomId;" + iBulk + ";0");
                                            htmlEl.Style = tabEl2.Style;
                                        }
                                        if (iSelRoomId > 0)
                                            htmlEl.Style = htmlEl.Style.Replace("ff7900", "668800");
                                        else
                                            htmlEl.Style = htmlEl.Style.Replace("668800", "ff7900");
                                    }
                                }
                            }
                        }
                    }
                    break;
                // A new subitem invalidates the line's room. The room drop-down is renamed
                // "NeedFill" and reset to 0.
                case "ddlSubItemId":
                    iBulk = Convert.ToInt32(sTag[1]);
                    i_Line = Convert.ToInt32(sTag[2]);
                    // - Update
                    htmlEl = webBrowser1.Document.GetElementById("lbl;" + iBulk + ";" + i_Line);
                    htmlEl.SetAttribute("bNeedUpdate", true.ToString());
                    webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
                    _bNeedUpdate = true;
                    // - clear asignated room
                    htmlEl = webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk + ";" + i_Line);
                    htmlEl.SetAttribute("name", "NeedFill");
                    htmlEl.SetAttribute("value", "0");
                    // If the value reads back as empty after being set to "0", there was no option
                    // with value 0. A translated "Choose" option with value 0 is then added and
                    // selected.
                    if (htmlEl.GetAttribute("value") == "")
                    {
                        object[] sParams = { htmlEl.Id.ToString(), _mdb.Translate("Choose", _Token.eLang), "0" };
                        webBrowser1.Document.InvokeScript("AddOption", sParams);
                        htmlEl.SetAttribute("value", "0");
                    }
                    try
                    {
                        htmlEl = webBrowser1.Document.GetElementById("ddlAdults;" + iBulk + ";" + 0);
                        if (htmlEl.GetAttribute("value") == "")
                            htmlEl.SetAttribute("value", "2");
                    }
                    catch { }
                    // Reprices only the changed line here. Totals are refreshed at the end of this
                    // branch.
                    ResCalcLinePrice(iBulk, i_Line);

                    // - clear previous lines if auto block
                    htmlEl = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk + ";" + 0);
                    // Every other subitem drop-down in the bulk is renamed "NeedFill". The scan
                    // stops at the first line index with no element.
                    for (int i = 0; htmlEl != null; i++)
                    {
                        htmlEl = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk + ";" + i);
                        if (htmlEl != null)
                            if (i != i_Line)
                                htmlEl.SetAttribute("name", "NeedFill");
                    }

                    // - Auto block
                    int iLineSubItemId = 0;
                    // The changed line's subitem stays 0 if it cannot be read, which turns off the
                    // copying to the next line below.
                    htmlEl = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk + ";" + i_Line);
                    try
                    {
                        iLineSubItemId = Convert.ToInt32(htmlEl.GetAttribute("value"));
                    }
                    catch { }

                    // - Empty lines
                    i_Line = i_Line + 1;
                    // The next line takes the same subitem only if it exists and has no stored
                    // iReservationsLineId (0 or unreadable).
                    htmlEl = webBrowser1.Document.GetElementById("lbl;" + iBulk + ";" + i_Line);
                    if (htmlEl != null && iLineSubItemId > 0)
                    {
                        int iLineId = 0;
                        try
                        {
                            iLineId = Convert.ToInt32(htmlEl.GetAttribute("iReservationsLineId"));
                        }
                        catch { }
                        if (iLineId == 0)
                        {
                            htmlEl = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk + ";" + i_Line);
                            ddl_Click(htmlEl.Id);
                            htmlEl.SetAttribute("value", iLineSubItemId.ToString());
                            if (htmlEl.GetAttribute("value") == iLineSubItemId.ToString())
                                ddl_Change(htmlEl.Id);
                            else
                                htmlEl.SetAttribute("value", "0");
                        }
                    }

                    // Totals are refreshed once per call. A recursive chain refreshes them again
                    // at each level.
                    SetTotals();
                    break;
                case "ddliBoardBase":
                    // With a single-part id, the general board drop-down sets
                    // _RoomingList.eBoardBase and copies that value to every line of every bulk.
                    if (sTag.Length == 1)           // General board type assignation
                    {
                        htmlEl = webBrowser1.Document.GetElementById("ddliBoardBase");
                        _RoomingList.eBoardBase = (eBoardBase_t)Convert.ToInt32(htmlEl.GetAttribute("value"));
                        i_Line = 0;
                        for (iBulk = 0; iBulk < _RoomingList.lstBulks.Count; iBulk++)
                        {
                            CRoomingList_BulkLine oBulk = _RoomingList.lstBulks[iBulk];
                            i_Line = 0;
                            for (; i_Line < oBulk.lstLines.Count; i_Line++)
                            {
                                htmlEl = webBrowser1.Document.GetElementById("ddliBoardBase;" + iBulk + ";" + i_Line);
                                // Index positions with no board drop-down are skipped.
                                if (htmlEl != null)         // Unused rows
                                {
                                    htmlEl.SetAttribute("value", ((int)_RoomingList.eBoardBase).ToString());

                                    // Passing true makes ResCalcLinePrice do a full recalculation
                                    // for the new board.
                                    bool bRecalcLinePrice = true;
                                    int iDialogResult = -1;
                                    // bRecalcLinePrice true forces a full line price recalculation
                                    // for the new board. iDialogResult is only the ref output and is
                                    // discarded.
                                    ResCalcLinePrice(iBulk, i_Line, bRecalcLinePrice, ref iDialogResult);
                                    htmlEl = webBrowser1.Document.GetElementById("lbl;" + iBulk + ";" + i_Line);
                                    htmlEl.SetAttribute("bNeedUpdate", true.ToString());
                                    htmlEl = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk + ";" + i_Line);
                                    // Clears the line's night-price button value and swaps its
                                    // btMoreOrange.png image back to btMore.png, since the earlier
                                    // per-night prices no longer match the new board.
                                    htmlEl.SetAttribute("value", "");
                                    htmlEl.SetAttribute("src", htmlEl.GetAttribute("src").Replace("btMoreOrange.png", "btMore.png"));
                                }
                            }
                        }
                        // Totals and the unsaved-change marker are set once, after every line has
                        // been repriced.
                        SetTotals();
                        webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
                        _bNeedUpdate = true;
                    }
                    else
                    {
                        // A per-line board change resets only that line's night-price button, then
                        // reprices it and refreshes the totals.
                        iBulk = Convert.ToInt32(sTag[1]);
                        i_Line = Convert.ToInt32(sTag[2]);
                        // - Update
                        htmlEl = webBrowser1.Document.GetElementById("lbl;" + iBulk + ";" + i_Line);
                        htmlEl.SetAttribute("bNeedUpdate", true.ToString());
                        webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
                        _bNeedUpdate = true;
                        // - update prices
                        htmlEl = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk + ";" + i_Line);
                        htmlEl.SetAttribute("value", "");
                        htmlEl.SetAttribute("src", htmlEl.GetAttribute("src").Replace("btMoreOrange.png", "btMore.png"));
                        ResCalcLinePrice(iBulk, i_Line);

                        SetTotals();
                    }
                    break;
                // An empty filter value counts as 0. RefreshGui then redraws the list using the
                // stored filter.
                case "ddliFilterSubItemId":
                    iBulk = Convert.ToInt32(sTag[1]);
                    htmlEl = webBrowser1.Document.GetElementById(sId);
                    sTmp = htmlEl.GetAttribute("value");
                    if (sTmp == "")
                        sTmp = "0";
                    _RoomingList.iFilter_SubItemId = Convert.ToInt32(sTmp);
                    RefreshGui();
                    break;
                case "ddliFilterRoomId":
                    iBulk = Convert.ToInt32(sTag[1]);
                    htmlEl = webBrowser1.Document.GetElementById(sId);
                    sTmp = htmlEl.GetAttribute("value");
                    if (sTmp == "")
                        sTmp = "0";
                    _RoomingList.iFilter_RoomId = Convert.ToInt32(sTmp);
                    RefreshGui();
                    break;
                // Both ids share this branch. Price level and tariff type are each read from their
                // own drop-down and stored together, and every existing line is then repriced with
                // a forced recalculation.
                case "ddliTariffType":
                case "ddliPriceLevel":
                    htmlEl = webBrowser1.Document.GetElementById("ddliPriceLevel");
                    _RoomingList.iPriceLevel = Convert.ToInt16(htmlEl.GetAttribute("value"));
                    htmlEl = webBrowser1.Document.GetElementById("ddliTariffType");
                    _RoomingList.eTariffType = (eTariffType_t)Convert.ToInt32(htmlEl.GetAttribute("value"));
                    i_Line = 0;
                    for (iBulk = 0; iBulk < _RoomingList.lstBulks.Count; iBulk++)
                    {
                        CRoomingList_BulkLine oBulk = _RoomingList.lstBulks[iBulk];
                        i_Line = 0;
                        for (; i_Line < oBulk.lstLines.Count; i_Line++)
                        {
                            htmlEl = webBrowser1.Document.GetElementById("lbl;" + iBulk + ";" + i_Line);
                            if (htmlEl != null)         // Unused rows
                            {
                                // Only a change of tariff type resets the night-price buttons. A
                                // change of price level keeps them.
                                if (sId == "ddliTariffType")
                                {
                                    htmlEl = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk + ";" + i_Line);
                                    htmlEl.SetAttribute("value", "");
                                    htmlEl.SetAttribute("src", htmlEl.GetAttribute("src").Replace("btMoreOrange.png", "btMore.png"));
                                }

                                bool bRecalcLinePrice = true;
                                int iDialogResult = -1;
                                ResCalcLinePrice(iBulk, i_Line, bRecalcLinePrice, ref iDialogResult);
                                htmlEl = webBrowser1.Document.GetElementById("lbl;" + iBulk + ";" + i_Line);
                                htmlEl.SetAttribute("bNeedUpdate", true.ToString());
                            }
                        }
                    }
                    SetTotals();
                    webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
                    _bNeedUpdate = true;
                    break;
                // A currency change is only stored and marked unsaved. No line is repriced here.
                case "ddliCurrency":
                    htmlEl = webBrowser1.Document.GetElementById("ddliCurrency");
                    _RoomingList.iCurrency = Convert.ToInt16(htmlEl.GetAttribute("value"));
                    webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
                    _bNeedUpdate = true;
                    break;
                case "ddlSubItems":
                    // bTryAgain is set when a drop-down rejects the value, and it stops the pass
                    // through the remaining lines.
                    bool bTryAgain = false;
                    iBulk = Convert.ToInt32(sTag[1]);
                    // - Get subitem id
                    htmlEl = webBrowser1.Document.GetElementById(sId);
                    int iSetSubItemId = 0;
                    try
                    {
                        // A failed read leaves iSetSubItemId at 0, and with 0 the branch changes
                        // nothing.
                        iSetSubItemId = Convert.ToInt32(htmlEl.GetAttribute("value"));
                    }
                    catch { }
                    //
                    if (iSetSubItemId > 0)
                    {
                        // Applies the bulk-wide subitem to every line of the bulk. Line indexes
                        // come from _RoomingList.lstBulks, and lines with no bBlock element are
                        // skipped.
                        for(int i_2 = 0; !bTryAgain && i_2 < _RoomingList.lstBulks[iBulk].lstLines.Count; i_2++)
                        {
                            htmlEl = webBrowser1.Document.GetElementById("bBlock;" + iBulk + ";" + i_2);
                            if (htmlEl != null)         // If not, unused lines
                            {
                                bool bBlocked = false;
                                try
                                {
                                    // Lines whose bBlock box is ticked keep their own subitem.
                                    bBlocked = (htmlEl.GetAttribute("checked") == true.ToString());
                                }
                                catch{}
                                // Assign to next lines
                                htmlEl = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk + ";" + i_2);
                                int iCurSubItemId;
                                try
                                {
                                    iCurSubItemId = Convert.ToInt32(htmlEl.GetAttribute("value"));
                                }
                                catch { iCurSubItemId = 0; }
                                // Each change goes through ddl_Change, which can also copy the
                                // subitem to the following unstored lines. Those lines then
                                // already match iSetSubItemId when this loop reaches them, and are
                                // skipped.
                                if (iCurSubItemId != iSetSubItemId && !bBlocked)          // Empty lines or different subitemid, if not, do nothing
                                {
                                    ddl_Click(htmlEl.Id);
                                    htmlEl.SetAttribute("value", iSetSubItemId.ToString());
                                    if (iSetSubItemId.ToString() == htmlEl.GetAttribute("value"))
                                        ddl_Change(htmlEl.Id);
                                    else
                                    {
                                        // If the drop-down rejected the value, the previous
                                        // subitem is restored and the pass ends.
                                        htmlEl.SetAttribute("value", iCurSubItemId.ToString());
                                        bTryAgain = true;       // Cant apply to all at once
                                    }
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// AutoBlock gives rooms to every line of a bulk that has a subitem but no room. It takes
        /// each subitem's vacant rooms in lstRooms order, and lines that already have a room are
        /// left as they are.
        /// </summary>
        private void AutoBlock(int iBulk)
        {
            Int16 iRoomId = 0;
            int iSubItemId = 0;
            HtmlElement htmlEl;
            Dictionary<int, int> oHash = new Dictionary<int, int>();
            string s_tmpRoomName = "";
            // Get dates
            htmlEl = webBrowser1.Document.GetElementById("BulkHeader;" + iBulk);
            DateTime dtCheckIn = Convert.ToDateTime(htmlEl.GetAttribute("dtStart"));
            DateTime dtCheckOut = Convert.ToDateTime(htmlEl.GetAttribute("dtCheckOut"));

            // Load vacancy for full period
            _SIs_Rooms.Fill(eOrderLineType_t.Reservation, _iOrderId, dtCheckIn.AddHours(15), dtCheckOut.AddHours(11), _iActiveDays);

            htmlEl = webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk + ";" + 0);

            // The loop runs until the first line index whose room drop-down does not exist.
            for (int i_Line = 0; htmlEl != null; i_Line++)
            {
                // Look for subitem id
                htmlEl = webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk + ";" + i_Line);
                if (htmlEl != null)
                {
                    // --- get selected room and subitemid
                    iRoomId = 0;
                    iSubItemId = 0;
                    s_tmpRoomName = "";
                    // Values that cannot be read count as 0, so a line with no subitem is skipped.
                    try
                    {
                        htmlEl = webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk + ";" + i_Line);
                        iRoomId = Convert.ToInt16(htmlEl.GetAttribute("value"));
                    }
                    catch { }
                    try
                    {
                        htmlEl = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk + ";" + i_Line);
                        iSubItemId = Convert.ToInt32(htmlEl.GetAttribute("value"));
                    }
                    catch { }

                    if (iRoomId == 0 && iSubItemId > 0)
                    {
                        // --- get vacancy for that subitem
                        CSubItem oSI = _SIs_Rooms.GetSubItem(iSubItemId);
                        // --- Apply 
                        int iConsecutive = 0;
                        // oHash keeps a per-subitem cursor into lstRooms, so later lines of the
                        // same subitem continue from where the previous one stopped instead of
                        // starting from the top.
                        if (!oHash.ContainsKey(iSubItemId))
                            oHash.Add(iSubItemId, 0);
                        iConsecutive = oHash[iSubItemId];
                        // The cursor also moves past the room that is found. Example: with rooms
                        // [A vacant, B not vacant, C vacant], the first line gets A and the cursor
                        // becomes 1. The next line skips B, gets C, and leaves the cursor at 3.
                        for (; iRoomId == 0 && iConsecutive < oSI.lstRooms.Count; iConsecutive++)
                        {
                            if (oSI.lstRooms[iConsecutive].bVacancy && !IsAlreadySelected(0, iSubItemId, oSI.lstRooms[iConsecutive].iRoomId, iBulk, i_Line))
                            {
                                iRoomId = oSI.lstRooms[iConsecutive].iRoomId;
                                s_tmpRoomName = oSI.lstRooms[iConsecutive].sRoomName;
                            }
                        }
                        // The cursor is saved even when no room is found, so later lines of that
                        // subitem find nothing either.
                        oHash[iSubItemId] = iConsecutive;
                        if (iRoomId > 0)
                        {
                            htmlEl = webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk + ";" + i_Line);
                            // As in ddl_Change, a translated "select" option with value 0 and the
                            // room's option are added, and the room is selected and flagged with
                            // bAutoBlock.
                            object[] sParams = { htmlEl.Id, _mdb.Translate("select", _Token.eLang), "0" };
                            webBrowser1.Document.InvokeScript("AddOption", sParams);
                            sParams = new string[] { htmlEl.Id, s_tmpRoomName, iRoomId.ToString() };
                            webBrowser1.Document.InvokeScript("AddOption", sParams);
                            htmlEl.SetAttribute("value", iRoomId.ToString());
                            // ------ Update
                            htmlEl.SetAttribute("bAutoBlock", true.ToString());
                            htmlEl = webBrowser1.Document.GetElementById("lbl;" + iBulk + ";" + i_Line);
                            htmlEl.SetAttribute("bNeedUpdate", true.ToString());
                            // ------ Get old value
                            int iValueOld = 0;
                            try
                            {
                                // This reads "value" from the row label element. If that is 0 or
                                // cannot be read, the room option is added to the room drop-down a
                                // second time and selected again.
                                iValueOld = Convert.ToInt32(htmlEl.GetAttribute("value"));
                            }
                            catch { }
                            // ------ Filter
                            if (iValueOld == 0)
                            {
                                htmlEl = webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk + ";" + i_Line);
                                object[] sParams_2 = { htmlEl.Id.ToString(), s_tmpRoomName, iRoomId.ToString() };
                                webBrowser1.Document.InvokeScript("AddOption", sParams_2);
                                htmlEl.SetAttribute("value", iRoomId.ToString());
                            }
                            htmlEl = webBrowser1.Document.GetElementById("tdddlRoomId;" + iBulk + ";" + i_Line);
                            if (htmlEl.Style == null)
                            {
                                HtmlElement tabEl2 = webBrowser1.Document.GetElementById("tdddlRoomId;" + iBulk + ";0");
                                htmlEl.Style = tabEl2.Style;
                            }
                            if (iRoomId > 0)
                                htmlEl.Style = htmlEl.Style.Replace("ff7900", "668800");
                            else
                                htmlEl.Style = htmlEl.Style.Replace("668800", "ff7900");
                        }
                    }
                }
            }
        }
    }
}
