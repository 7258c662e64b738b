/*
 * Routes clicks from the HTML pages in the form's two embedded browsers to the room calendar's
 * actions. Each click arrives as a ";"-separated id: the first field picks a case, and later
 * fields carry arguments such as a period value, a day offset or a date. Reservation cases read
 * the selected reservation's ids from attributes on the "divResButtons" element of the second
 * browser and usually hide that panel. They then raise a named event through the token's
 * GeneralEvent with a ";"-joined argument string, or call CResActions directly. Setting cases
 * store a parameter through _mdb.SetParam or set a property on _RoomCal, navigation cases move
 * _dtDate, and these cases end with LoadCal so the calendar is redrawn. The print case builds XML
 * from a separate CRoomCalendar, adds day headers and day remarks, and shows the result in a
 * print-mode HTML form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Collections;
using EZdb;
using EldeTro;
using GarbeZa;
using GalvaRix;
using GarbeZa.Forms;
using GalvaRix.RoomsBoard;
using System.Text;
using CalvoNix;
using GarbeZa.MyClasses;
using EZMisc;
using RalteRia.Data.Types;
using DlgTouchScreen_SelectItemFromList = CalvoNix.Forms.DlgTouchScreen_SelectItemFromList;

namespace MidaLia
{
    public partial class CalendarRooms : System.Windows.Forms.Form, IDragCell, IChangeRoomStatus, IBrainUser,IBlockRoom,IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        #region OnClick event
        /// <summary>
        /// Takes the clicked element's id, which may carry arguments after ";". For example,
        /// "btPeriodMode;2" writes "2" into the period dropdown. The print case calls this method
        /// again with "btUpdate" so that pending cleaning edits are saved before the print data is
        /// read.
        /// </summary>
        public void bt_Click(string sId)
        {
            // Removes newlines and surrounding spaces so that ids taken from HTML markup match the
            // case labels exactly.
            sId = sId.Replace("\n", "").Trim();
            // Marks the click on the token before the switch, so a click whose id matches no case
            // is still recorded.
            _Settings.Token.MarkSystemClicked();
            // Several cases share this variable and set it from the panel's iItemId attribute. It
            // stays 0 when that attribute does not parse as a short.
            short iItemId = 0;
            // aId[0] is the command and aId[1], when present, is its argument. An id with no ";"
            // gives a one-element array, so the cases that read aId[1] depend on the HTML sending
            // one.
            string[] aId = sId.Split(Convert.ToChar(";"));
            switch (aId[0])
            {
                // "HeaderDay" is for mouse click in the header sYyy-MM-dd
                case "GDate":
                    {
                        // Toggles the GDateButtons panel by editing the text of its style, without
                        // looking at the computed layout.
                        HtmlElement hfo = webBrowser1.Document.GetElementById("GDateButtons");
                        // A null style counts as hidden, so the first click writes "display:block"
                        // whole instead of replacing text inside it.
                        if (hfo.Style == null || hfo.Style.Contains("none"))
                        {
                            hfo.Style = hfo.Style == null ? "display:block" : hfo.Style.Replace("none", "block");
                        }
                        else
                        {
                            // Replacing "block" turns "display:block" into "display:none". Any
                            // other occurrence of "block" in the style text changes as well.
                            hfo.Style = hfo.Style.Replace("block", "none");
                        }
                    }
                    break;

                case "btMore":
                    {
                        // Uses the same show/hide toggle as GDate, applied to the ActionBtns
                        // panel.
                        HtmlElement hfo = webBrowser1.Document.GetElementById("ActionBtns");
                        if (hfo.Style == null || hfo.Style.Contains("none"))
                        {
                            hfo.Style = hfo.Style == null ? "display:block" : hfo.Style.Replace("none", "block");
                        }
                        else { hfo.Style = hfo.Style.Replace("block", "none"); }
                    }
                    break;
                case "btPeriodMode":
                    {
                        HtmlElement hfo = webBrowser1.Document.GetElementById("ddlPeriodMode");
                        // Writes the period from aId[1] into the dropdown, then runs the
                        // dropdown's change handler, so a button press and a manual selection take
                        // the same path.
                        hfo.SetAttribute("value", aId[1]);
                        ddl_Change(hfo.Id);
                    }
                    break;
                case "btFindRoomsGroup":
                    {
                        HtmlElement hfo = webBrowser1.Document.GetElementById("ddlRoomsGroup");
                        // Works as a toggle. When a rooms group is already selected (value not
                        // "0"), the click only clears it and reloads, and the search list does not
                        // open.
                        if (hfo.GetAttribute("value") != "0")
                        {
                            hfo.SetAttribute("value", "0");
                            ddl_Change(hfo.Id);
                            break;
                        }
                        frmList fList = new frmList(_Settings.Token, _mdb);
                        fList.bHidebtNewClient = true;
                        fList.Title = _mdb.Translate("Find", _Settings.Token.eLang) + " " + _mdb.Translate("RoomsGroup", _Settings.Token.eLang);
                        fList.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");
                        // The stored query text has its item id and head-office placeholders
                        // replaced, is split on "~", and the section at index 14 (the fifteenth)
                        // becomes the list's query.
                        string sSQL = _mdb.SQLQuery("ClientList_Like");
                        sSQL = sSQL.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                        sSQL = sSQL.Replace("@bHeadOffice", _Settings.Token.bHeadOffice ? "1" : "0");
                        // The stored query must contain at least fifteen "~"-separated sections,
                        // or this indexing throws.
                        sSQL = sSQL.Split(Convert.ToChar("~"))[14];
                        string sFindWord = "";
                        string sText = "";
                        fList.sSQL = sSQL;
                        // The search opens with an empty word, which bAllowZeroLengthFind permits.
                        // Single quotes are doubled, the usual escaping for SQL text literals.
                        fList.bAllowZeroLengthFind = true;
                        fList.sFindWord = (sFindWord).Replace("'", "''");
                        fList.ShowDialog();
                        if (fList.DialogResult == System.Windows.Forms.DialogResult.OK)
                        {
                            try
                            {
                                // The list's return value uses "^" as its separator, and these
                                // become ";" before the value goes into the dropdown. If reading
                                // sRetVal throws, "0" is used, which is the no-group value.
                                sText = fList.sRetVal.Replace("^", ";");
                            }
                            catch
                            {
                                sText = "0";
                            }

                            // An empty return leaves the dropdown and the calendar unchanged.
                            if (sText.Length > 0)
                            {
                                hfo = webBrowser1.Document.GetElementById("ddlRoomsGroup");
                                hfo.SetAttribute("value", sText);
                                ddl_Change(hfo.Id);
                            }
                        }
                        break;
                    }
                case "btFindSI":  //Select Sub Items
                    {
                        HtmlElement hfo = webBrowser1.Document.GetElementById("ddlSubItemId");
                        string sqlItems;
                        // Offers only sub items with a positive quantity. The scope depends on the
                        // station: head office sees all items, and other stations see their own
                        // item.
                        if (_Token.bHeadOffice)
                        {
                            // Head office rows also return iItemId and are ordered by item and
                            // then name, so entries from different items stay grouped.
                            sqlItems =            "select iItemId, iSubItemId, sName from SubItems where iQty > 0 Order by iItemId, sName";
                        }
                        else if(_Token.Item.ItemBranchs.iItemBranchId == 0)
                        {
                            // A station whose branch id is 0 lists every sub item of its item. A
                            // station with a branch id lists only that branch's sub items.
                            sqlItems = string.Format("select iSubItemId, sName from SubItems where iItemId = {0} and iQty > 0 Order by sName", _Token.iItemId);
                        }
                        else
                        {
                            sqlItems = string.Format("select iSubItemId, sName from SubItems where iItemId = {0} and iQty > 0 and iItemBranchId = {1} Order by sName", _Token.iItemId, _Token.Item.ItemBranchs.iItemBranchId);
                        }


                        DataSet dsSubItems = _mdb.ds(sqlItems);
                        ArrayList alSubItems = new ArrayList();
                        DataRow r;
                        // The list always starts with a key "0" entry labelled to remove the
                        // filter. Choosing it writes "0" into the dropdown.
                        CListItemPlusDefValue oLvi = new CListItemPlusDefValue();
                        oLvi.sKey = "0";
                        oLvi.sText = _Token.Dictionary.Translate("remove") + " " + _Token.Dictionary.Translate("Filter");
                        alSubItems.Add(oLvi);
                        for (int i = 0; i < dsSubItems.Tables[0].Rows.Count; i++)
                        {
                            r = dsSubItems.Tables[0].Rows[i];
                            oLvi = new CListItemPlusDefValue();
                            oLvi.sKey = r["iSubItemId"].ToString();
                            // At head office each label is prefixed with the item id. For example,
                            // item 5 with name "Suite" shows "5 - Suite".
                            oLvi.sText = (_Token.bHeadOffice ? r["iItemId"].ToString() + " - " : "") + r["sName"].ToString();
                            alSubItems.Add(oLvi);
                        }
                        Point pt = Cursor.Position;
                       // Opens the dialog at the pointer, shifted 5 pixels up and to the left.
                       DlgTouchScreen_SelectItemFromList dlgSelectSubItem = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, pt.X - 5, pt.Y - 5);
                        dlgSelectSubItem.sCaption = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("SubItems", _Token.eLang);
                        dlgSelectSubItem.Lst = alSubItems;
                        // Single selection, so aRetVal holds at most one entry.
                        dlgSelectSubItem.bMultiLineSelection = false;
                        dlgSelectSubItem.bIsTouchScreen = false;
                        dlgSelectSubItem.ShowDialog();
                        if (dlgSelectSubItem.DialogResult == System.Windows.Forms.DialogResult.OK)
                        {
                            // With one entry chosen, sKeys ends up as that entry's key. With
                            // nothing returned it stays "", and that empty value is still written
                            // and applied below.
                            string sKeys = "";
                            for (int i = 0; i < dlgSelectSubItem.aRetVal.Length; i++)
                            {
                                if (i == 0) { sKeys += ";"; }
                                sKeys = ((CListItemPlusDefValue)dlgSelectSubItem.aRetVal.GetValue(i)).sKey;
                            }

                            hfo = webBrowser1.Document.GetElementById("ddlSubItemId");
                            hfo.SetAttribute("value", sKeys);
                            ddl_Change(hfo.Id);
                        }

                        break;
                    }
                case "bShowRoomBoard":
                    bool bShowRoomBoard = false;
                    // The checkbox's checked attribute is compared with true.ToString(), which is
                    // "True". The result is stored as a parameter, and the reload makes the
                    // calendar apply it.
                    bShowRoomBoard = webBrowser2.Document.GetElementById("bShowRoomBoard").GetAttribute("checked") == true.ToString();
                    _mdb.SetParam("bShowRoomBoard", bShowRoomBoard.ToString());
                    LoadCal();
                    break;
                case "rdGridLineHeight":
                    {
                        string sVal = "";
                        // When the first radio (id "rdGridLineHeight;0") is checked, the stored
                        // flag is False. Otherwise sVal is "27" and bRoomBoard_CellDblHeight is
                        // stored as True. sVal is used only to derive that flag.
                        if (webBrowser2.Document.GetElementById("rdGridLineHeight;0").GetAttribute("checked") == true.ToString())
                        { sVal = "0"; }
                        else
                        { sVal = "27"; }
                        _mdb.SetParam("bRoomBoard_CellDblHeight", (sVal == "27").ToString());
                    }
                    LoadCal();
                    break;



                case "btGuestRegCard":    //Click on calendar button
                    {
                        // The panel's attributes describe the reservation the user picked. The
                        // panel is hidden before the values are read.
                        HtmlElement hf = webBrowser2.Document.GetElementById("divResButtons");
                        hf.Style = hf.Style.Replace("block", "none");

                        int iOrderId = 0;
                        int iReservationsLineId = 0;
                        short iResLineId = 0;
                        dt.Now();

                        try { iItemId = Convert.ToInt16(hf.GetAttribute("iItemId")); }
                        catch { }

                        try { iOrderId = Convert.ToInt32(hf.GetAttribute("iOrderId")); }
                        catch { }
                        
                        try { Convert.ToDateTime(hf.GetAttribute("dtDate")); }
                        catch { }

                        try { Convert.ToInt16(hf.GetAttribute("iRoomId")); }
                        catch { }

                        // iResLineId becomes -1 when the attribute is missing or is not a valid
                        // short. The event string below checks for that value.
                        try { iResLineId = Convert.ToInt16(hf.GetAttribute("iResLineId")); }
                        catch {iResLineId = -1; }

                        try { iReservationsLineId = Convert.ToInt32(hf.GetAttribute("iReservationsLineId")); }
                        catch { }

                        // The event is raised only for a reservation line id above zero. Otherwise
                        // the click only hides the panel.
                        if (iReservationsLineId > 0)
                        {
                            Cursor = Cursors.WaitCursor;

                            _Settings.Token.GeneralEvent.RaiseEvent("GuestRegCard", iItemId + ";" + iOrderId + ";" + (iResLineId == -1 ? -1 : iReservationsLineId) + ";" + iReservationsLineId);

                            Cursor = Cursors.Default;
                        }
                    }
                    break;

                case "btAddExtras":
                    // Reads the same panel attributes as the other reservation buttons. Of these,
                    // only the values that appear in the event string below are passed on.
                    HtmlElement hfx = webBrowser2.Document.GetElementById("divResButtons");
                    hfx.Style = hfx.Style.Replace("block", "none");

                    int iOrderX = 0;
                    int iReservationsLineIdX = 0;
                    short iResLineIdX = 0;

                    DateTime dtX = EldeTro.dt.Now();
                    short iRoomIdX;
                    short iRoomStatusX;
                    bool bPaidX;

                    int iSubItemIdX;
                    bool bCouponX;
                    bool bCouponRecievedX;

                    // This value is always sent as 0 in the third field of the event string.
                    short iSecondsFromCind = 0; 

                    try { iItemId = Convert.ToInt16(hfx.GetAttribute("iItemId")); }
                    catch { }

                    try { iOrderX = Convert.ToInt32(hfx.GetAttribute("iOrderId")); }
                    catch { }


                    try { iReservationsLineIdX = Convert.ToInt32(hfx.GetAttribute("iReservationsLineId")); }
                    catch { }

                    try { iSubItemIdX = Convert.ToInt32(hfx.GetAttribute("iSubItemId")); }
                    catch { }


                    // dtX keeps the current time from EldeTro.dt.Now() when dtDate does not parse,
                    // so the event then carries today's date.
                    try { dtX = Convert.ToDateTime(hfx.GetAttribute("dtDate")); }
                    catch { }

                    try { iRoomIdX = Convert.ToInt16(hfx.GetAttribute("iRoomId")); }
                    catch { }

                    // Uses -1 as the marker for an unreadable line id, as the other reservation
                    // buttons do.
                    try { iResLineIdX = Convert.ToInt16(hfx.GetAttribute("iResLineId")); }
                    catch { iResLineIdX = -1; }

                    try { bPaidX = hfx.GetAttribute("bPaid") == "1"; }
                    catch { }

                    try { iRoomStatusX = Convert.ToInt16(hfx.GetAttribute("iRoomStatus")); }
                    catch { }
                    try { bCouponX = hfx.GetAttribute("bCoupon") == "1"; }
                    catch { }

                    try { bCouponRecievedX = hfx.GetAttribute("bCouponRecieved") == "1"; }
                    catch { }

                    // The arguments are item;order;0;resLine;date;reservationsLine. The date is
                    // written with ToShortDateString, so its format follows the current culture.
                    this._Settings.Token.GeneralEvent.RaiseEvent("btAddExtras", iItemId + ";" + iOrderX + ";" + iSecondsFromCind + ";" + iResLineIdX + ";" + dtX.ToShortDateString() + ";" + iReservationsLineIdX);

                    break;
                case "btRoomingList":
                    int? iOrderIdT;
                    // Only the item and order ids are read here, and this case leaves the panel's
                    // style unchanged.
                    HtmlElement hfT = webBrowser2.Document.GetElementById("divResButtons");

                    // The nullable order id is set to 0 before parsing, so the event string always
                    // contains a number.
                    iOrderIdT = 0;

                    try { iItemId = Convert.ToInt16(hfT.GetAttribute("iItemId")); }
                    catch { }

                    try { iOrderIdT = Convert.ToInt32(hfT.GetAttribute("iOrderId")); }
                    catch { }

                    short ik = 0;
                    
                    // The arguments are item;order;0. The third field is the constant ik.
                    this._Settings.Token.GeneralEvent.RaiseEvent("btRoomingList", iItemId + ";" + iOrderIdT + ";" + ik);
                    break;


                case "bShowPersonsCount":
                    bool bShowPersonsCount = false;
                    // Uses the same checkbox-to-parameter pattern as bShowRoomBoard, stored under
                    // bShowPersonsCount.
                    bShowPersonsCount = webBrowser2.Document.GetElementById("bShowPersonsCount").GetAttribute("checked") == true.ToString();
                    _mdb.SetParam("bShowPersonsCount", bShowPersonsCount.ToString());
                    LoadCal();
                    break;
                case "bOnToday_Show_Yesturday":
                    bool bOnToday_Show_Yesturday = false;
                    // The stored value is read later by btToday, which starts non-daily views one
                    // day before today when it is True.
                    bOnToday_Show_Yesturday = webBrowser2.Document.GetElementById("bOnToday_Show_Yesturday").GetAttribute("checked") == true.ToString();
                    _mdb.SetParam("bOnToday_Show_Yesturday", bOnToday_Show_Yesturday.ToString());
                    LoadCal();
                    break;
                case "bWeeklyAllwaysFromSunday":
                    bool bWeeklyAllwaysFromSunday = false;
                    // Stores the checkbox state under bWeeklyAllwaysFromSunday. The reload lets
                    // the calendar apply the new start of the week.
                    bWeeklyAllwaysFromSunday = webBrowser2.Document.GetElementById("bWeeklyAllwaysFromSunday").GetAttribute("checked") == true.ToString();
                    _mdb.SetParam("bWeeklyAllwaysFromSunday", bWeeklyAllwaysFromSunday.ToString());
                    LoadCal();
                    break;
                case "bShowImgOnMonthly":
                    // Unlike the stored checkboxes, this flag and bDisplayResWithNoLina are set
                    // only on the _RoomCal object and are not passed to SetParam.
                    bool bShowImgOnMonthly = (webBrowser2.Document.GetElementById("bShowImgOnMonthly").GetAttribute("checked") == true.ToString());
                    _RoomCal.ShowImgOnMonthly=bShowImgOnMonthly;
                    LoadCal();
                    break;
                case "bDisplayResWithNoLina":
                    bool bDisplayResWithNoLina = webBrowser2.Document.GetElementById("bDisplayResWithNoLina").GetAttribute("checked") == true.ToString();
                    _RoomCal.bDisplayResWithNoLina = bDisplayResWithNoLina;
                    
                    LoadCal();
                    break;
                case "btRoomHistory":
                    // Reads only the item, order and reservations line ids from the panel.
                    HtmlElement hf1 = webBrowser2.Document.GetElementById("divResButtons");
                    hf1.Style = hf1.Style.Replace("block", "none");

                    int iOrderId2 = 0;
                    int iReservationsLineId2 = 0;

                    try { iItemId = Convert.ToInt16(hf1.GetAttribute("iItemId")); }
                    catch { }

                    try { iOrderId2 = Convert.ToInt32(hf1.GetAttribute("iOrderId")); }
                    catch { }

                    try { iReservationsLineId2 = Convert.ToInt32(hf1.GetAttribute("iReservationsLineId")); }
                    catch { }

                    short iResLineId2 = 0;
                    // The arguments are item;order;0;reservationsLine. The third field is the
                    // constant iResLineId2.
                    _Settings.Token.GeneralEvent.RaiseEvent("btShowResHistory", iItemId + ";" + iOrderId2 + ";" + iResLineId2 + ";" + iReservationsLineId2);

                    break;

                case "btBlockRoom":
                    // Call-center users get an access-denied message, and the method returns
                    // before the panel is hidden.
                    if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.Callcenter) 
                    { 
                        CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang),MessageBoxButtons.OK, MessageBoxIcon.Asterisk); 
                        return; 
                    }

                    HtmlElement hfB = webBrowser2.Document.GetElementById("divResButtons");
                    hfB.Style = hfB.Style.Replace("block", "none");

                    int iOrderIdB = 0;
                    int iSubItemIdB = 0;
                    int iReservationsLineIdB = 0;
                    short iResLineIdB= 0;
                    DateTime dtB = dt.Now();
                    int iRoomIdB;
                    bool bPaidB = false;
                    short iRoomStatusB;
                    bool bCouponB = false;
                    bool bCouponRecievedB = false;


                    try { iItemId = Convert.ToInt16(hfB.GetAttribute("iItemId")); }
                    catch { }

                    try { iSubItemIdB = Convert.ToInt32(hfB.GetAttribute("iSubItemId")); }
                    catch { }

                    try { iOrderIdB = Convert.ToInt32(hfB.GetAttribute("iOrderId")); }
                    catch { }

                    try { iReservationsLineIdB = Convert.ToInt32(hfB.GetAttribute("iReservationsLineId")); }
                    catch { }

                    try { dtB = Convert.ToDateTime(hfB.GetAttribute("dtDate")); }
                    catch { }

                    try { iRoomIdB = Convert.ToInt16(hfB.GetAttribute("iRoomId")); }
                    catch { }

                    // A line id that cannot be parsed becomes -1 and is passed to both the direct
                    // action and the event below.
                    try { iResLineIdB = Convert.ToInt16(hfB.GetAttribute("iResLineId")); }
                    catch { iResLineIdB = -1; }

                    try
                    {
                        bPaidB = hfB.GetAttribute("bPaid") == "1";
                    }
                    catch { }

                    try { iRoomStatusB = Convert.ToInt16(hfB.GetAttribute("iRoomStatus")); }
                    catch { }

                    try { bCouponB = (hfB.GetAttribute("bCoupon")== "1"); }
                    catch { }

                    try { bCouponRecievedB = (hfB.GetAttribute("bCouponRecieved")== "1"); }
                    catch { }

                    // When an in-memory reservation list exists, the block is done here and the
                    // list is updated in place. Without a list, the block is handed over through
                    // the btBlockRoom event.
                    if (_InMemoryList != null)
                    {
                        short iNewRoomId2 = 0;
                        int BlockedOrderId = 0;

                        // Returns whether the block succeeded and gives the new room id and
                        // BlockedOrderId as outputs. A BlockedOrderId of 0 means an existing line
                        // was moved, and a non-zero value means a new blocking order was created.
                        if (CResActions.btBlockRoom(_Settings.Token, _mdb, iItemId, iOrderIdB, iResLineIdB, iReservationsLineIdB, eOrderLineType_t.Reservation, out iNewRoomId2, out BlockedOrderId, this))
                        {
                            if (BlockedOrderId == 0)//updated
                            {
                                // Only the room id of the cached line is changed, so the list is
                                // not reloaded. If the line is not in the list, nothing is
                                // changed.
                                var line = _InMemoryList.GetLine(iItemId, iReservationsLineIdB);
                                if (line != null) line.i_RoomId = iNewRoomId2;
                            }
                            else//Inserted
                            {
                                // A newly inserted order is not in the list yet, so the list is
                                // refilled with Fill(true).
                                if (_InMemoryList != null)
                                    _InMemoryList.Fill(true);
                            }
                            
                            LoadCal();
                        }

                        // Returns whether or not the block succeeded, so the event below runs only
                        // when there is no in-memory list.
                        return;
                    }


                    short bCreateEmpty = 0;

                    // The arguments are item;order;0;resLine;date;reservationsLine. The third
                    // field is bCreateEmpty, fixed at 0.
                    _Settings.Token.GeneralEvent.RaiseEvent("btBlockRoom", iItemId + ";" + iOrderIdB + ";" + bCreateEmpty + ";" + iResLineIdB + ";" + dtB.ToShortDateString() + ";" + iReservationsLineIdB);

                    break;
                case "RemarkKey":
                    if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.Callcenter)
                    {
                        CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                    else
                    {
                        // aId[1] is a day offset from the calendar's start date, and the remark
                        // key is that date passed through CMisc.ToInt32. For example, offset 3
                        // from a start on the 10th keys the remark to the 13th. An offset that
                        // does not fit a short throws.
                        int iNumOfDays = Convert.ToInt16(aId[1]);
                        int iDtRef = EZMisc.CMisc.ToInt32(_RoomCal.dtStart.AddDays(iNumOfDays));


                        // Head office stores the remark under the parent item; other stations
                        // store it under their own item.
                        short iCurrItemId = _Settings.Token.bHeadOfficeStation ? (short)_Settings.Token.iParentItemId : _Settings.Token.iItemId;
                        // The Remark dialog edits the DayRemark text for that key. The calendar
                        // reloads only when the dialog returns OK.
                        Remark _oRemarks = new Remark(_Settings.Token, _mdb, iCurrItemId, etblTextRefType_t.DayRemark, iDtRef);
                        _oRemarks.Name = _mdb.Translate("Day", _Settings.Token.eLang) + " - " + _mdb.Translate("Remark", _Settings.Token.eLang);
                        _oRemarks.ShowDialog();
                        if (_oRemarks.DialogResult == DialogResult.OK) { LoadCal(); }

                    }                    
                    break;
                case "btFilter":
                    // The button works as a toggle. With neither filter active it opens the filter
                    // dialog, and with either one active it turns both off.
                    if (_bFilterRoomsByVacancyDates == false && _bFilterCategories == false)
                    {
                        DialogFilter frm = new DialogFilter(_Settings.Token, _mdb);
                        frm.ShowDialog();
                        if (frm.DialogResult != DialogResult.OK) { return; }
                        // A dialog start date after 2001-01-01 turns on the vacancy filter, and an
                        // earlier date means no date filter. The category filter is on only when
                        // iCategories is above 0.
                        _bFilterRoomsByVacancyDates = frm.dtStart > Convert.ToDateTime("2001-01-01");
                        _bFilterCategories = frm.iCategories > 0;

                        if (_bFilterRoomsByVacancyDates)
                        {
                            _dtFilterVacancyStart = frm.dtStart;

                            // The end date is moved back one day, and if it then falls before the
                            // start it is set equal to the start. For example, start and end on
                            // the 10th give end 9th, which is raised back to the 10th.
                            _dtFilterVacancyEnd = frm.dtEnd.AddDays(-1);

                            if(_dtFilterVacancyEnd < _dtFilterVacancyStart)
                            {
                                 _dtFilterVacancyEnd = _dtFilterVacancyStart;
                            }
                          
                            // The calendar is positioned one day before the filter's first day.
                            _dtDate = frm.dtStart.AddDays(-1);
                        }

                        // Stored even when the value is 0. In that case _bFilterCategories is
                        // already false.
                        _iFilterCategories = frm.iCategories;
                        this.LoadCal();
                    }
                    else
                    {
                        this._bFilterCategories = this._bFilterRoomsByVacancyDates = false;
                        LoadCal();
                    }
                    break;


                case "Prev":
                    // Steps back one period: a month in Monthly, 7 days in Weekly, 14 days in
                    // GuestView, and one day in any other mode.
                    if (_ePeriodMode == ePeriod_t.Monthly) { _dtDate = _dtDate.AddMonths(-1); }
                    else if (_ePeriodMode == ePeriod_t.Weekly) { _dtDate = _dtDate.AddDays(-7); }
                    else if (_ePeriodMode == ePeriod_t.GuestView) { _dtDate = _dtDate.AddDays(-14); }
                    else { _dtDate = _dtDate.AddDays(-1); }
                    // For Waiter users, when the parent item's bClerkCanNotSeeBackwards parameter
                    // is "True", a date more than 8 days before now is set to today. Next never
                    // moves earlier, so it has no such check.
                    if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.Waiter)
                    {
                        if (_mdb.GetParam(_Settings.Token.iParentItemId, "bClerkCanNotSeeBackwards") == true.ToString())
                        {
                            if (_dtDate < System.DateTime.Now.AddDays(-8))
                            {
                                // Converting the short date string back to a DateTime drops the
                                // time of day, which gives today at midnight.
                                _dtDate = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                            }
                        }
                    }
                    LoadCal();
                    break;
                case "Next":
                    // Mirrors Prev with the same step sizes, moving forward.
                    if (_ePeriodMode == ePeriod_t.Monthly) { _dtDate = _dtDate.AddMonths(1); }
                    else if (_ePeriodMode == ePeriod_t.Weekly) { _dtDate = _dtDate.AddDays(7); }
                    else if (_ePeriodMode == ePeriod_t.GuestView) { _dtDate = _dtDate.AddDays(14); }
                    else { _dtDate = _dtDate.AddDays(1); }
                    LoadCal();
                    break;
                case "btToday":
                    _dtDate = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                    // In every mode except Daily, the bOnToday_Show_Yesturday parameter starts the
                    // view one day before today.
                    if (_ePeriodMode != ePeriod_t.Daily)
                    {
                        if (_mdb.GetParam("bOnToday_Show_Yesturday") == true.ToString())
                        {
                            _dtDate = _dtDate.AddDays(-1);
                        }
                    }
                    LoadCal();
                    break;

                case "MoveToDate":
                    {
                        int X;
                        int Y;
                        try
                        {
                            // Places the date picker 20 pixels up and to the left of the pointer.
                            // If reading the pointer fails, it is placed at (200,200).
                            Cursor = new Cursor(Cursor.Current.Handle);
                            Point pt = Cursor.Position;
                            X = pt.X - 20;
                            Y = pt.Y - 20;
                        }
                        catch { X = Y = 200; }

                        frmCalendar1 frm = new frmCalendar1(_Settings.Token, _mdb, X, Y);
                        frm.dt = _dtDate;
                        // The picker does not allow dates more than twelve years before now.
                        frm.MinDt = dt.Now().AddYears(-12);
                        frm.ShowDialog();
                        if (frm.DialogResult != DialogResult.OK) { return; }
                        _dtDate = frm.dt;

                        // Applies the same Waiter rule as Prev, so a picked date cannot get round
                        // the backward limit.
                        if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.Waiter)
                        {
                            if (_mdb.GetParam(_Settings.Token.iParentItemId, "bClerkCanNotSeeBackwards") == true.ToString())
                            {
                                if (_dtDate < System.DateTime.Now.AddDays(-8))
                                {
                                    _dtDate = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                                }
                            }
                        }
                        LoadCal();
                    }
                    break;

                
                case "HeaderDay":
                    // In Monthly, Weekly and GuestView the header carries a date in aId[1], and
                    // clicking it moves _dtDate there. A bad date is ignored silently in Monthly
                    // and logged in the other two modes.
                    if (_ePeriodMode == ePeriod_t.Monthly)
                    {
                        try { _dtDate = Convert.ToDateTime(aId[1]); }
                        catch { }
                    }
                    if (_ePeriodMode == ePeriod_t.Weekly || _ePeriodMode == ePeriod_t.GuestView)
                    {
                        try { _dtDate = Convert.ToDateTime(aId[1]); }
                        catch(Exception _e1) { CLogger.LogErr("CalendarRomms.bt_Click.HeaderDay1", _e1); }
                    }
                    // Always switches to Daily through the dropdown and its handler, so a header
                    // click opens that day's daily view.
                    webBrowser1.Document.GetElementById("ddlPeriodMode").SetAttribute("value", Convert.ToInt32(ePeriod_t.Daily).ToString());
                    ddl_Change("ddlPeriodMode");

                    break;
                case "btPrint":
                    int iFilter = 0;
                    int iFilterOrderId = 0;
                    // Saves pending cleaning edits first, so the print matches what the user sees.
                    if (_bNeedUpdate) { bt_Click("btUpdate"); }
                    
                    // Only daily rooming mode asks for a print filter, and cancelling that dialog
                    // stops the print. Filter 2 selects a single order, and if no order was chosen
                    // it falls back to filter 1.
                    if(_ePeriodMode == ePeriod_t.Daily && _eRoomCalMode == eRoomCalMode_t.Rooming)
                    {
                        RoomingListPringDlg dlg = new RoomingListPringDlg(_Settings);
                        dlg.dtDate = _dtDate;
                        dlg.ShowDialog();
                        if(dlg.DialogResult == DialogResult.OK)
                        {
                            iFilter = dlg.iFilter;
                            if (iFilter == 2) { iFilterOrderId = dlg.iFilterOrderId; if (iFilterOrderId == 0) { iFilter = 1; } }
                        }
                        else { return; }
                    }


                    DateTime dtStart = _dtDate;
                    DateTime dtEnd = _dtDate;
                    // A separate CRoomCalendar builds the print data. It uses the current modes,
                    // sub item list and _Filter.
                    CRoomCalendar _Cal = new CRoomCalendar(_Settings, _eRoomCalMode, _lstSubItems);
                    try
                    {
                        _Cal._Filter = _Filter;
                        HtmlElement he = webBrowser1.Document.GetElementById("ddlRoomsGroup");
                        if (he != null)
                        {
                            try { int iRoomsGroup = Convert.ToInt32(he.GetAttribute("value")); }
                            catch { }
                        }

                        _Cal.Init(_dtDate, _ePeriodMode, _eRoomCalMode);
                        _Cal.Fill(_dtDate);
                        // Cleaning data is added in Cleaning mode and in daily Rooming mode.
                        if (_eRoomCalMode == eRoomCalMode_t.Cleaning || (_eRoomCalMode == eRoomCalMode_t.Rooming && _ePeriodMode== ePeriod_t.Daily))
                        {
                            _Cal.FillCleanings(_mdb, _Settings.Token.iItemId);
                        }
                        string sXml = _Cal.GetXml(_ePeriodMode);
                        // Inserts iPreFilter just after the root tag, and adds iFilterOrderId only
                        // for filter 2. Both insertions depend on GetXml producing the literal
                        // text "<NewDataSet>".
                        sXml = sXml.Replace("<NewDataSet>", "<NewDataSet><iPreFilter>" + iFilter.ToString() + "</iPreFilter>");
                        if (iFilter == 2) { sXml = sXml.Replace("</iPreFilter>", "</iPreFilter><iFilterOrderId>" + iFilterOrderId.ToString() + "</iFilterOrderId>"); }

                        string sDays;

                        string sReportTitle = "";

                        // The daily title is the date followed by a one-letter weekday and an
                        // apostrophe. No day header list is built for it.
                        if (_ePeriodMode == ePeriod_t.Daily) 
                        {
                            sReportTitle = _dtDate.ToShortDateString() + " - יום ";
                            switch (_dtDate.DayOfWeek)
                            {
                                case DayOfWeek.Sunday:
                                    sReportTitle += "א"; break;
                                case DayOfWeek.Monday:
                                    sReportTitle += "ב"; break;
                                case DayOfWeek.Tuesday:
                                    sReportTitle += "ג"; break;
                                case DayOfWeek.Wednesday:
                                    sReportTitle += "ד"; break;
                                case DayOfWeek.Thursday:
                                    sReportTitle += "ה"; break;
                                case DayOfWeek.Friday:
                                    sReportTitle += "ו"; break;
                                case DayOfWeek.Saturday:
                                    sReportTitle += "ש"; break;
                            }
                            sReportTitle += "'";
                            sDays = "";
                        }
                        else
                        {
                            StringBuilder sDaysX = new StringBuilder();

                            // oDt starts at _dtDate. Monthly moves it to the first of the month
                            // and sets the end one month later. Weekly sets the end 7 days later,
                            // and other modes 14 days later.
                            CDateTime oDt = new CDateTime();
                            oDt.SetDate(_dtDate);

                            if (_ePeriodMode == ePeriod_t.Monthly)
                            {
                                oDt.SetFirstDayOfMonth(); dtEnd = oDt.dtDate; dtEnd = dtEnd.AddMonths(1);
                                sReportTitle = _mdb.Translate("RoomingList", _Settings.Token.eLang) + " - " + _dtDate.Month.ToString() + "/" + _dtDate.Year.ToString();
                            }
                            else if(_ePeriodMode == ePeriod_t.Weekly)
                            {
                                dtEnd = oDt.dtDate; dtEnd = dtEnd.AddDays(7);
                            }
                            else
                            {
                                dtEnd = oDt.dtDate; dtEnd = dtEnd.AddDays(14); 
                            }

                            // Times are dropped from both ends, and the end moves back one day so
                            // the range includes both ends. For example, the 15th of a 31-day
                            // month gives the 1st through the 31st, and a weekly start on the 10th
                            // gives the 10th through the 16th.
                            dtStart = oDt.dtDate; dtStart = Convert.ToDateTime(dtStart.ToShortDateString());
                            dtEnd = Convert.ToDateTime(dtEnd.ToShortDateString());
                            dtEnd = dtEnd.AddDays(-1);

                            if(_ePeriodMode == ePeriod_t.Weekly || _ePeriodMode == ePeriod_t.GuestView)
                            {
                                // The weekly and guest-view title lists the end date before the
                                // start date.
                                sReportTitle = _mdb.Translate("RoomingList", _Settings.Token.eLang) + " - " + dtEnd.ToShortDateString() + " - " + dtStart.ToShortDateString();
                            }


                            int _iFirstDayOfTheWeek = 1;
                            // The FirstDayOfWeek parameter of the parent item decides which days
                            // count as weekend. A value that is missing or not a number gives 1.
                            try { _iFirstDayOfTheWeek = Convert.ToInt32(_Settings.mdb.GetParam(_Settings.Token.iParentItemId, "FirstDayOfWeek")); }
                            catch { _iFirstDayOfTheWeek = 1; }

                            // Adds one Day element per printed date, with a D label, a WD weekday
                            // name, and bWeekEnd when the day counts as weekend.
                            for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                            {
                                sDaysX.Append("<Day>");
                                sDaysX.Append("<D>");
                                if (_ePeriodMode == ePeriod_t.Monthly)
                                {
                                    // Monthly labels are two-digit day numbers, so day 5 becomes
                                    // "05".
                                    sDaysX.Append(dt.Day.ToString().Length >= 2 ? dt.Day.ToString() : "0" + dt.Day.ToString());
                                }
                                else
                                {
                                    // Other modes remove "/" plus the year from the short date, so
                                    // a day/month/year date becomes day/month. Cultures that use
                                    // another separator keep the year.
                                    sDaysX.Append(dt.ToShortDateString().Replace("/" + dt.Year.ToString(), ""));
                                }
                                sDaysX.Append( "</D>");
                                sDaysX.Append("<WD>");
                                sDaysX.Append(EldeTro.CMisc.sDayOfWeek(Convert.ToInt32(dt.DayOfWeek), _Settings.Token.eLang));
                                sDaysX.Append("</WD>");
                                // The && operators bind before ||. With setting 1, Thursday and
                                // Friday are weekend days. With setting 2, Friday and Saturday
                                // are. Any other setting marks no day.
                                if (_iFirstDayOfTheWeek == 1 && (dt.DayOfWeek == DayOfWeek.Thursday || dt.DayOfWeek == DayOfWeek.Friday)
                                    ||
                                    _iFirstDayOfTheWeek == 2 && (dt.DayOfWeek == DayOfWeek.Saturday || dt.DayOfWeek == DayOfWeek.Friday))
                                {
                                    sDaysX.Append("<bWeekEnd>1</bWeekEnd>");
                                }
                                sDaysX.Append("</Day>");
                            }
                            sDays = sDaysX.ToString();
                        }
                        // This second replacement at the root tag puts bForPrint, the report title
                        // and the day list before the iPreFilter inserted earlier.
                        sXml = sXml.Replace("<NewDataSet>", "<NewDataSet><bForPrint>1</bForPrint><sRpt>" + sReportTitle + "</sRpt>" + sDays);

                        //Add Day Remarks
                        DataSet dsDayRemarks = null;
                        StringBuilder sRemarks = new StringBuilder();
                        Array iaRemarks = null;
                        try
                        {
                            // Day remark keys are counted in days from 2000-01-01, so 2000-01-11
                            // gives 10. The print range becomes the key range iDtStart to iDtEnd.
                            TimeSpan oSpan = dtStart - Convert.ToDateTime("2000-01-01");
                            int iDtStart = oSpan.Days;

                            oSpan = dtEnd - Convert.ToDateTime("2000-01-01");
                            int iDtEnd = oSpan.Days;

                            // Creates one slot per printed day, each set to "" so that days
                            // without a remark print as empty.
                            iaRemarks = Array.CreateInstance(typeof(string), iDtEnd - iDtStart + 1);
                            for (int i = 0; i < iaRemarks.Length; i++) { iaRemarks.SetValue("", i); }
                            

                            string sSQL = "select iRefId, sRemark from tblRemarks where iItemId = @iItemId and iRefType = @iRefType and iRefId >= @iDtStart and iRefId <= @iDtEnd order by iRefId";
                            // Head office reads remarks of the parent item, while a branch reads
                            // its own item. The remark dialog above saves under the same item.
                            sSQL = sSQL.Replace("@iItemId", _Settings.Token.bHeadOfficeStation ? _Settings.Token.iParentItemId.ToString() : _Settings.Token.iItemId.ToString());
                            sSQL = sSQL.Replace("@iRefType", ((int)etblTextRefType_t.DayRemark).ToString());
                            sSQL = sSQL.Replace("@iDtStart", iDtStart.ToString());
                            sSQL = sSQL.Replace("@iDtEnd", iDtEnd.ToString());


                            dsDayRemarks = _mdb.ds(sSQL);
                            for (int i = 0; i < dsDayRemarks.Tables[0].Rows.Count; i++)
                            {
                                int iRefId = Convert.ToInt32(dsDayRemarks.Tables[0].Rows[i]["iRefId"]);

                                DateTime dtRemark = Convert.ToDateTime("2000-01-01");
                                dtRemark = dtRemark.AddDays(iRefId);
                                string sRemarks2 = dsDayRemarks.Tables[0].Rows[i]["sRemark"].ToString();
                                // The slot index is the remark's date minus the print start, in
                                // days. For example, key 10 with a start key of 8 goes into slot
                                // 2.
                                oSpan = dtRemark - dtStart;
                                int iIndex = oSpan.Days;
                                iaRemarks.SetValue(sRemarks2, iIndex);
                            }
                        }
                        catch (Exception _e) { CLogger.LogErr("CalendarRooms.DayRemarks", _e); }
                        // The Remarks section is added only when at least one remark was found. It
                        // then holds one Day per printed date, in order, to line up with the day
                        // list.
                        if (dsDayRemarks != null && dsDayRemarks.Tables[0].Rows.Count > 0)
                        {
                            sRemarks.Append("<Remarks>");
                            for (int i = 0; i < iaRemarks.Length; i++)
                            {
                                sRemarks.Append("<Day>");
                                // Multi-line remarks are split on "\n" into separate RemarkLine
                                // elements. The text is escaped for XML.
                                string[] saLines = (iaRemarks.GetValue(i).ToString()).Split(Convert.ToChar("\n"));
                                for (int j = 0; j < saLines.Length; j++)
                                {
                                    sRemarks.Append("<Remark><RemarkLine>");
                                    sRemarks.Append(System.Security.SecurityElement.Escape(saLines[j]));
                                    sRemarks.Append("</RemarkLine></Remark>");
                                }
                                sRemarks.Append("</Day>");
                            }

                            sRemarks.Append("</Remarks>");
                            // The remarks are appended just before the closing root tag.
                            sXml = sXml.Replace("</NewDataSet>", sRemarks.ToString() + "</NewDataSet>");

                        }



                        frmSimpleHtml _Rpt = new frmSimpleHtml(_Settings.Token);
                        string sTitle0 = "CalendarRooms";
                        _Rpt.sTitle = _mdb.Translate(sTitle0,_Settings.Token.eLang );
                        // Cleaning mode uses the form's own caption and the
                        // "CalendarRoomsCleaningsRpt.xsl" stylesheet. Other modes use the
                        // translated "CalendarRooms" title and "CalendarRoomsRpt.xsl".
                        if (_eRoomCalMode == eRoomCalMode_t.Cleaning) { _Rpt.sTitle = this.Text; }
                        _Rpt.sXslPath = XslFactory.XmlXslPath(_Settings.Token, _mdb, _Settings.Token.eLang, sTitle0 + (_eRoomCalMode == eRoomCalMode_t.Cleaning ? "Cleanings" : "") + "Rpt.xsl");

                        _Rpt.sXML = sXml;
                        _Rpt.eType = eSimpleHtml_t.Printing;
                        _Rpt.LoadHtml(0, 0, _Settings.mdb);
                        _Rpt.ShowDialog();
                    }
                    catch (Exception _e0) { CLogger.LogErr("CalendarRooms.btClick0", _e0); }
                    break;
                case "btFrmClient":                    
                    // Call-center users are refused before the panel is read.
                    if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.Callcenter) 
                    { 
                        CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang),MessageBoxButtons.OK, MessageBoxIcon.Asterisk); 
                        return; 
                    }

                    HtmlElement hf11 = webBrowser2.Document.GetElementById("divResButtons");

                    string sLine11 = hf11.GetAttribute("name");

                    hf11.Style = hf11.Style.Replace("block", "none");

                    string[] sRow22 = sLine11.Split(Convert.ToChar("_"));

                    int iOId1 = 0;
                    int iSI1 = 0;
                    short iRId1;
                    DateTime dt1 = dt.Now();
                    short iRStatus1 = 0;
                    short iRLId1 = 0;
                    bool bPaid1 = false;

                    try { iItemId = Convert.ToInt16(hf11.GetAttribute("iItemId")); }
                    catch { }

                    try { iSI1 = Convert.ToInt32(hf11.GetAttribute("iSubItemId")); }
                    catch { }

                    try { iOId1 = Convert.ToInt32(hf11.GetAttribute("iOrderId")); }
                    catch { }

                    try { dt1 = Convert.ToDateTime(hf11.GetAttribute("dtDate")); }
                    catch { }

                    try { iRId1 = Convert.ToInt16(hf11.GetAttribute("iRoomId")); }
                    catch { }

                    try { iRLId1 = Convert.ToInt16(hf11.GetAttribute("iResLineId")); }
                    catch { iRLId1 = -1; }

                    try { bPaid1 = hf11.GetAttribute("bPaid") == "1"; }
                    catch { }

                    try { iRStatus1 = Convert.ToInt16(hf11.GetAttribute("iRoomStatus")); }
                    catch { }

                    

                    int iGuestRegCardType;
                    // First looks up the client on the room line itself: an active (status 1)
                    // reservation row of type 0 for this order and line. The ids are concatenated
                    // into the SQL text.
                    string sTmp = "select iClientId from Reservations where iLineStatus = 1 and iItemId = @iItemId and iOrderId = " + iOId1 + " and iLineType = 0 and iResLineId = " + iRLId1;
                    sTmp = sTmp.Replace("@iItemId", iItemId.ToString());
                    iGuestRegCardType = Convert.ToInt32(_mdb.ExecuteScaler(sTmp));
                    int iRegClientId;
                    // When the room line has its own client, the user chooses between the order's
                    // client and the room's client. A result of 0 or less returns without opening
                    // anything.
                    if (iGuestRegCardType > 0)
                    {
                        iRegClientId = iGuestRegCardType;
                        string sLP1 = _Token.Dictionary.Translate("Client");
                        string sLP2 = _Token.Dictionary.Translate("Reservation");
                        string sLP3 = _Token.Dictionary.Translate("Room");
                        var orderData = _Token.Cache.Orders.Get(iItemId, iOId1, 0);
                        var itemId = _Token.Cache.Items.Get(iItemId);
                        // Option 1 shows and opens the order's client from orderData; option 2
                        // shows the room's client.
                        var clientReservation = _Token.Cache.Clients.Get(itemId.iParentItemId, orderData.iClientId);
                        var clientRoom = _Token.Cache.Clients.Get(itemId.iParentItemId, iRegClientId);
                        // The word order of the labels depends on language: with Esh the word
                        // "Client" comes first.
                        string sLPP1 = (_Token.eLang == eLang_t.Esh ? sLP1 + " " + sLP2 : sLP2 + " " + sLP1) + ": " + clientReservation.sFullName;
                        string sLPP2 = (_Token.eLang == eLang_t.Esh ? (sLP1 + " " + sLP3) : (sLP3 + " " + sLP1)) + ": " + clientRoom.sFullName;
                        int i31 = CMsg.ShowOptions(this, _Token, sLPP1, sLPP2);
                        if (i31 > 0)
                        {
                            if (i31 == 1) { iGuestRegCardType = orderData.iClientId; }
                            else if (i31 == 2) { iGuestRegCardType = iRegClientId; }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // With no client on the room line, the order's own client is used and no
                        // choice is shown.
                        sTmp = "select iClientId from Orders where iItemId = @iItemId and iLineType = 0 and iOrderId = " + iOId1;
                        sTmp = sTmp.Replace("@iItemId", iItemId.ToString());
                        iGuestRegCardType = Convert.ToInt32(_mdb.ExecuteScaler(sTmp));
                    }


                    if (iGuestRegCardType > 0)
                    {
                        // The client editor opens only for a client id above 0. When it returns
                        // OK, OnReplBroughtData(null) is called on the main form.
                        if (new frmEdtClient(iItemId, iGuestRegCardType, _Settings.Token, _mdb).ShowDialog() == DialogResult.OK)
                        {
                            _Settings.Frm.OnReplBroughtData(null);
                        }
                    }
                    
                    break;

                case "btReservationFormPrn":
                    {
                        // Shows the wait cursor while the confirmation event runs.
                        this.Cursor = Cursors.WaitCursor;

                        HtmlElement hfP = webBrowser2.Document.GetElementById("divResButtons");
                        string sArgs = hfP.GetAttribute("name");
                        hfP.Style = hfP.Style.Replace("block", "none");
                        string[] sRow = sArgs.Split(Convert.ToChar("_"));
                        int iOrderIdP = 0;
                        int iSI = 0;

                        short iRIdP;
                        DateTime dtP = dt.Now();
                        

                        try { iItemId = Convert.ToInt16(hfP.GetAttribute("iItemId")); }
                        catch { }

                        try { iSI = Convert.ToInt32(hfP.GetAttribute("iSubItemId")); }
                        catch { }

                        try { iOrderIdP = Convert.ToInt32(hfP.GetAttribute("iOrderId")); }
                        catch { }

                        try { dtP = Convert.ToDateTime(hfP.GetAttribute("dtDate")); }
                        catch { }

                        try { iRIdP = Convert.ToInt16(hfP.GetAttribute("iRoomId")); }
                        catch { }

                        try { short i = Convert.ToInt16(hfP.GetAttribute("iResLineId")); }
                        catch { }

                        short iRLId2 = 0;
                        try { bool b = hfP.GetAttribute("bPaid") == "1"; }
                        catch { }

                        try { short i = Convert.ToInt16(hfP.GetAttribute("iRoomStatus")); }
                        catch { }
                        int iReservationsLineId = 0;
                        try { iReservationsLineId = Convert.ToInt32(hfP.GetAttribute("iReservationsLineId")); }
                        catch { }

                        // The arguments are item;order;0;reservationsLine. iRLId2 is always 0
                        // here.
                        _Settings.Token.GeneralEvent.RaiseEvent("ReservationConfirmation", iItemId + ";" + iOrderIdP + ";" + iRLId2 + ";" + iReservationsLineId);

                        this.Cursor = Cursors.Default; 
                    }
                    break;
                case "btCancelOrder":
                    // Call-center users are refused before the panel is hidden or the order is
                    // touched.
                    if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.Callcenter) 
                    { 
                        CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang),MessageBoxButtons.OK, MessageBoxIcon.Asterisk); 
                        return; 
                    }

                    HtmlElement hfc = webBrowser2.Document.GetElementById("divResButtons");

                    hfc.Style = hfc.Style.Replace("block", "none");
                    
                    int iOrderIdc = 0;
                    DateTime dtc;
                   

                    try { iItemId = Convert.ToInt16(hfc.GetAttribute("iItemId")); }
                    catch { }

                    try { Convert.ToInt32(hfc.GetAttribute("iSubItemId")); }
                    catch { }

                    try { iOrderIdc = Convert.ToInt32(hfc.GetAttribute("iOrderId")); }
                    catch { }

                    try { dtc = Convert.ToDateTime(hfc.GetAttribute("dtDate")); }
                    catch { }

                    try { Convert.ToInt16(hfc.GetAttribute("iRoomId")); }
                    catch { }

                    try { Convert.ToInt16(hfc.GetAttribute("iResLineId")); }
                    catch { }
                    
                    try { bool b = hfc.GetAttribute("bPaid") == "1"; }
                    catch { }

                    try { Convert.ToInt16(hfc.GetAttribute("iRoomStatus")); }
                    catch { }

                    eOrderLineType_t eOLT = eOrderLineType_t.Reservation;
                    // Cancels the whole order as a reservation-type order, using only the item and
                    // order ids.
                    bool bRet = CResActions.btCancelReservation(_Settings.Token, _mdb, iItemId, iOrderIdc, eOLT);
                    if (bRet)
                    {
                        // In online mode replication starts on another thread, and the reservation
                        // form event is then raised with item;order;line type.
                        if (_Token.eAppMode == AppMode.OnLine) { CDoRepl.ReplOnDiferentThread(_Token); }
                        _Token.GeneralEvent.RaiseEvent("btShowReservationForm", iItemId + ";" + iOrderIdc + ";" + Convert.ToInt32(eOLT)); 
                    }

                    if (bRet)
                    {
                        // After a cancel, the in-memory list, when present, is refilled from today
                        // onward, and the calendar is redrawn.
                        bool bFromToday = true;
                        // The in-memory list, when present, reloads from today onward, then the
                        // calendar is redrawn.
                        if (_InMemoryList != null)
                            _InMemoryList.Fill(bFromToday);

                        LoadCal();
                    }
                    break;
                case "btReservationForm":
                    {
                        // Call-center users cannot open the reservation form.
                        if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.Callcenter)
                        {
                            CMsg.Show(_Settings.Token, _mdb.Translate("Access denied",
                                                     _Settings.Token.eLang),
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        HtmlElement hfr = webBrowser2.Document.GetElementById("divResButtons");
                        hfr.Style = hfr.Style.Replace("block", "none");

                        int iOrderId = 0;

                        dt.Now();

                        try { iItemId = Convert.ToInt16(hfr.GetAttribute("iItemId")); }
                        catch { }

                        try { Convert.ToInt32(hfr.GetAttribute("iSubItemId")); }
                        catch { }

                        try { iOrderId = Convert.ToInt32(hfr.GetAttribute("iOrderId")); }
                        catch { }

                        try { Convert.ToDateTime(hfr.GetAttribute("dtDate")); }
                        catch { }

                        try { Convert.ToInt16(hfr.GetAttribute("iRoomId")); }
                        catch { }

                        try { Convert.ToInt16(hfr.GetAttribute("iResLineId")); }
                        catch { }
                       
                        try { bool b = hfr.GetAttribute("bPaid") == "1"; }
                        catch { }

                        try { Convert.ToInt16(hfr.GetAttribute("iRoomStatus")); }
                        catch { }

                        // Checks edit permission for this button using the user's permission, the
                        // item, its parent item and the order. When permission is denied, message
                        // 1984 is shown and the form is not opened.
                        if (!GalvaRix.Misc.HasEdtPermission("btReservationForm", _Token.eUserPermission, new CDBInterface(_mdb, (CWebService)null, _Token.Cache), iItemId, _Token.GetItem(iItemId).iParentItemId, iOrderId, (short)0))
                        {
                            CalvoNix.CMsg.Show(_Token, _mdb.Msg(1984, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }

                        // The order form opens without blocking, so the calendar stays usable
                        // while it is open.
                        var oOrderForm = new frmOrder(iItemId, EldeTro.eOrderLineType_t.Reservation, iOrderId, _Settings.Token, _mdb);
                        oOrderForm.Args = new CResChangedEventArgs<bool>(true);
                        oOrderForm.bIsNotDialog = true;
                        oOrderForm.Show();

                    }
                    break;
                case "btCheckOut":
                    {
                        // Call-center users cannot check out.
                        if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.Callcenter) 
                        { 
                            CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang),MessageBoxButtons.OK, MessageBoxIcon.Asterisk); 
                            return; 
                        }

                        HtmlElement hfr = webBrowser2.Document.GetElementById("divResButtons");

                        hfr.Style = hfr.Style.Replace("block", "none");

                        int iOrderId = 0;

                        dt.Now();
                        bool bPaid = false;
                        bool bCoupon = false;
                        bool bCouponRecieved = false;

                        try { iItemId = Convert.ToInt16(hfr.GetAttribute("iItemId")); }
                        catch { }

                        try { Convert.ToInt32(hfr.GetAttribute("iSubItemId")); }
                        catch { }

                        // An order id that cannot be read is explicitly reset to 0 before the
                        // permission check.
                        try { iOrderId = Convert.ToInt32(hfr.GetAttribute("iOrderId")); }
                        catch { iOrderId = 0; }

                        try { Convert.ToDateTime(hfr.GetAttribute("dtDate")); }
                        catch { }

                        try { Convert.ToInt16(hfr.GetAttribute("iRoomId")); }
                        catch { }

                        try { Convert.ToInt16(hfr.GetAttribute("iResLineId")); }
                        catch { }
                        try { bPaid = (hfr.GetAttribute("bPaid") == "1"); }
                        catch { }

                        try { Convert.ToInt16(hfr.GetAttribute("iRoomStatus")); }
                        catch { }
                        try { bCoupon = (hfr.GetAttribute("bCoupon")== "1"); }
                        catch { bCoupon = false; }
                        try { bCouponRecieved = (hfr.GetAttribute("bCouponRecieved") == "1"); }
                        catch { bCouponRecieved = false; }
                        int iReservationsLineId = 0;
                        try { iReservationsLineId = Convert.ToInt32(hfr.GetAttribute("iReservationsLineId")); }
                        catch { }
                        
                        short iOLT = (short)0;

                        // Uses the same permission check as the reservation form, under the
                        // "btCheckOut" key and with line type 0.
                        if (!GalvaRix.Misc.HasEdtPermission("btCheckOut", _Token.eUserPermission, new CDBInterface(_mdb, (CWebService)null, _Token.Cache), iItemId, _Token.GetItem(iItemId).iParentItemId, iOrderId, iOLT))
                        {
                            CalvoNix.CMsg.Show(_Token, _mdb.Msg(1984, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }

                        // Runs the check-out flow for the order and reservations line, passing the
                        // coupon flags. The list is then refilled from today and the calendar
                        // redrawn, whatever the action did.
                        CResActions.btCheckOut(this, eFlowType_t.GO1, _Settings.Token, _mdb, iItemId, iOrderId, (eOrderLineType_t)iOLT, iReservationsLineId, bCoupon,bCouponRecieved);

                        bool bFromToday = true;
                        if (_InMemoryList != null)
                            _InMemoryList.Fill(bFromToday);

                        LoadCal();
                    }
                    break;
                case "btUpdate":
                    // Does nothing unless a cleaning dropdown was changed and _bNeedUpdate was
                    // set.
                    if (!_bNeedUpdate) { break; }
                    Cursor = Cursors.WaitCursor;
                    // Goes through every room of the current item's sub items. Each room's
                    // dropdown has the id "ddlCleanType_" plus the room id, and rooms without a
                    // dropdown on the page are skipped.
                    string sSQ2 = "select iRoomId from tblSIRoomsNames where iSubItemId in (select iSubItemId from SubItems where iItemId = @iItemId)";
                    sSQ2 = sSQ2.Replace("@iItemId", _Settings.Token.iItemId.ToString());

                    HtmlElement he1;
                    DataSet dsSubItems2 = _mdb.ds(sSQ2);
                    bool bUpdated = true;
                    EZdb.CCleaningManual oCln = new EZdb.CCleaningManual();
                    for (int i = 0; i < dsSubItems2.Tables[0].Rows.Count; i++)
                    {
                        short iiRoomId = Convert.ToInt16(dsSubItems2.Tables[0].Rows[i]["iRoomId"]);

                        he1 = webBrowser2.Document.GetElementById("ddlCleanType_" + iiRoomId.ToString());
                        if (he1 == null) { he1 = null; }
                        if (he1 != null)
                        {
                            // Only dropdowns flagged bNeedUpdate are handled. Their "name"
                            // attribute holds the stored cleaning id, taken as 0 when it is
                            // unreadable.
                            if (he1.GetAttribute("bNeedUpdate") == true.ToString())
                            {
                                short iCurr;
                                try { iCurr = Convert.ToInt16(he1.GetAttribute("name")); }
                                catch { iCurr = 0; }

                                // An auto-clean room is always saved as active.
                                if (he1.GetAttribute("bAutoClean") == "1")
                                {
                                    oCln.iItemId = _Settings.Token.iItemId;
                                    oCln.iRoomId = iiRoomId;
                                    oCln.iOrderId = Convert.ToInt32(he1.GetAttribute("iOrderId"));
                                    oCln.iResLineId = Convert.ToInt16(he1.GetAttribute("iResLineId"));
                                    oCln.iCleaningId = Convert.ToInt16(he1.GetAttribute("value"));
                                    // The cleaning is dated to the calendar's current day with no
                                    // time.
                                    oCln.dtDate = Convert.ToDateTime(_dtDate.ToShortDateString());
                                    oCln.bActive = true;
                                    // A write happens only when the selected cleaning differs from
                                    // the stored one.
                                    if (oCln.iCleaningId != iCurr)
                                    {
                                        // Offline mode writes to the local database. Online mode
                                        // writes through a web service, which is created on first
                                        // use and kept in _Service.
                                        if (_Settings.eAppMode == AppMode.OffLine) { bUpdated = oCln.InsUpd(_mdb) > 0; }
                                        else
                                        {
                                            if (_Service == null) { _Service = new CWebService(_Settings.Token); }
                                            bUpdated = oCln.InsUpd(_Service) > 0;
                                        }
                                    }
                                }
                                else
                                {
                                    int iOrderId1 = Convert.ToInt32(he1.GetAttribute("iOrderId"));
                                    short iResLineId = Convert.ToInt16(he1.GetAttribute("iResLineId"));


                                    //Manual
                                    short iCleaningId = Convert.ToInt16(he1.GetAttribute("value"));
                                    oCln.iItemId = _Settings.Token.iItemId;
                                    oCln.iRoomId = iiRoomId;
                                    oCln.iOrderId = Convert.ToInt32(he1.GetAttribute("iOrderId"));
                                    oCln.iResLineId = Convert.ToInt16(he1.GetAttribute("iResLineId"));
                                    oCln.iCleaningId = Convert.ToInt16(he1.GetAttribute("value"));
                                    oCln.dtDate = Convert.ToDateTime(_dtDate.ToShortDateString());
                                    // A manual line is active only when a cleaning above 0 is
                                    // chosen, so choosing 0 saves it as inactive.
                                    oCln.bActive = oCln.iCleaningId > 0;
                                    if (oCln.iCleaningId != iCurr)
                                    {
                                        if (_Settings.eAppMode == AppMode.OffLine)
                                        {
                                            new CSchedCleaningLines(_mdb);
                                            bUpdated = oCln.InsUpd(_mdb) > 0;
                                        }
                                        else
                                        {
                                            if (_Service == null) { _Service = new CWebService(_Settings.Token); }
                                            bUpdated = oCln.InsUpd(_Service) > 0;
                                        }

                                        if (_Settings.Token.iItemId == 2091)
                                        {
                                            CLogger.LogErr("ManualLine.InsUpd return: " + bUpdated.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // After all rooms are written, online mode replicates on another thread. The
                    // flag is then cleared and the calendar reloaded to show the saved values.
                    if (_Settings.eAppMode == AppMode.OnLine) { CDoRepl.ReplOnDiferentThread(_Settings.Token); }
                    _bNeedUpdate = false;

                    LoadCal();
                    Cursor = Cursors.Default;
                    break;
                // The plain id has no action. Only the _0 and _1 radio ids change the setting.
                case "bEchResGetColor":
                    break;
                case "bEchResGetColor_0":
                case "bEchResGetColor_1":
                    // Stores True only when radio _1 is checked, and False otherwise.
                    if (webBrowser2.Document.GetElementById("bEchResGetColor_1").GetAttribute("checked") == true.ToString())
                    {
                        _mdb.SetParam("bEchResGetColor", true.ToString());
                    }
                    else
                    {
                        _mdb.SetParam("bEchResGetColor", false.ToString());
                    }
                    LoadCal();
                    break;
                case "rdResWithNoLinaLine_0":
                case "rdResWithNoLinaLine_1":
                case "rdResWithNoLinaLine_2":
                    // The three radios map to stored values "1", "2" and "0": _1 is checked first,
                    // then _2, and any other state gives "0".
                    if (webBrowser2.Document.GetElementById("rdResWithNoLinaLine_1").GetAttribute("checked") == true.ToString())
                    {
                        _mdb.SetParam("iShowResWithNoLinaLine", "1");
                    }
                    else if (webBrowser2.Document.GetElementById("rdResWithNoLinaLine_2").GetAttribute("checked") == true.ToString())
                    {
                        _mdb.SetParam("iShowResWithNoLinaLine", "2");
                    }
                    else
                    {
                        _mdb.SetParam("iShowResWithNoLinaLine", "0");
                    }
                    LoadCal();
                    break;
                case "btDecreaseColWidth":
                    // Narrows the room name column by 20 only when it is wider than 20. For
                    // example, 30 becomes 10, while 20 or 15 stay the same.
                    _mdb.SetParam("iRoomNameColWidth", (_RoomCal.iRoomNameColWidth <= 20 ? _RoomCal.iRoomNameColWidth : _RoomCal.iRoomNameColWidth - 20).ToString());
                    LoadCal();
                    break;
                case "btIncreaseColWidth":
                    // Widens the column by 20 with no upper limit.
                    _mdb.SetParam("iRoomNameColWidth", (_RoomCal.iRoomNameColWidth +20).ToString());
                    LoadCal();
                    break;
            }
        }

        #endregion
    }
}
