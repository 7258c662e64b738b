/*
 * Handles the calls that page scripts in the form's hosted web browsers make back into the room
 * calendar form: drag-and-drop, loading a range of cells, clicks on room and non-room cells, and
 * dropdown changes. Cell ids are underscore-separated strings, split into item id, room id, date
 * and, in Cell_Click, further parts. For a booked cell, the handlers gather order, client and
 * agent data from cached cell info, a data interface or direct SQL. They write the values as
 * attributes onto the clicked HTML element, build an HTML info block and invoke page scripts to
 * show it. An empty cell opens a non-modal order form after permission and past-date checks, and
 * dropdown changes end by reloading the calendar through LoadCal.
 */
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using RalteRia.Data.Types;
using MidaLia.MyClasses;
using System;
using System.Windows.Forms;
using GarbeZa;
using System.Security.Permissions;
using EldeTro.Cache;
using GalvaRix;
using GalvaRix.RoomsBoard;


namespace MidaLia
{
    public partial class CalendarRooms : System.Windows.Forms.Form, IDragCell, IChangeRoomStatus, IBrainUser, IBlockRoom, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        public void OnMouse_Over(string sId)
        {
        }

        /// <summary>
        /// Passes the move to a DragCell, with this form as the dragger (the class implements
        /// IDragCell) and the two element ids as source and target cells; all handling of the drop
        /// happens inside DragCell.Drop.
        /// </summary>
        public void OnDragDrop(string sSourceId, string sTargetId)
        {
            new DragCell() { Dragger = this, SourceCell = sSourceId, TargetCell = sTargetId }.Drop();
        }



        /// <summary>
        /// Fills calendar cells for a range the page asks for. FromTo is "from,to", so "10,40"
        /// gives iFrom 10 and iTo 40. Highlight and Repl are strings compared to "true" after
        /// lowering. Every exception, from parsing, parameters or scripts, is swallowed, so bad
        /// input leaves the page as it was.
        /// </summary>
        public void LoadCells(string FromTo, string Highlight, string Repl)
        {
            try
            {
                // Only the first two comma parts are read; input without a comma throws
                // IndexOutOfRangeException on the next index, which the outer catch absorbs.
                string[] sFromTo = FromTo.Split(',');
                int iFrom = Convert.ToInt32(sFromTo[0]);
                int iTo = Convert.ToInt32(sFromTo[1]);
                // GetParam returns a string and true.ToString() is "True", so each flag is on only
                // for that exact text; a stored "true" or "1" counts as off.
                bool echRes_GetColor = _mdb.GetParam("bEchResGetColor") == true.ToString();
                bool bShowBoard = _mdb.GetParam("bShowRoomBoard") == true.ToString();
                bool bRoomBoard_CellDblHeight = _mdb.GetParam("bRoomBoard_CellDblHeight") == true.ToString();
                bool bShowPersonsCount = _mdb.GetParam("bShowPersonsCount") == true.ToString();

                // Highlight "TRUE" lowers to "true" and so passes true, while anything else, "1"
                // included, passes false. The last argument comes from the calendar object's
                // ShowImgOnMonthly setting.
                this.TryFillCalCells(Highlight.ToLower() == "true", Repl.ToLower() == "true", iFrom, iTo, echRes_GetColor, bShowBoard, bRoomBoard_CellDblHeight, bShowPersonsCount, this._RoomCal.ShowImgOnMonthly);

                // The page's InitContainers script runs only after the fill, and only in SubItems
                // mode with a period other than Daily; other modes get no container setup call.
                if (_eRoomCalMode == eRoomCalMode_t.SubItems && _ePeriodMode != ePeriod_t.Daily)
                {
                    this.webBrowser2.Document.InvokeScript("InitContainers");
                }

            }
            catch
            {
            }
        }

        public void FillRows(string FromTo)
        {
        }


        /// <summary>
        /// Handles clicks on cells outside the room grid. An id starting with "iOccupancy" opens a
        /// one-day report; any other id, in SubItems mode, is read as
        /// "&lt;itemId&gt;_&lt;roomId&gt;_&lt;date&gt;". A booked cell is filled with attributes
        /// and info, and an empty one opens a new order. Unlike Cell_Click, the order header comes
        /// from the data interface, and coupon flags can come from the element itself.
        /// </summary>
        public void NonRoomCell_Click(string sId)
        {
            // Runs before any parsing, so it happens even when the id later fails to convert.
            _Settings.Token.MarkSystemClicked();
            // Convert.ToChar("_") yields the single character '_', so the id splits on every
            // underscore.
            string[] sParts = sId.Split(Convert.ToChar("_"));
            if (sParts[0] == "iOccupancy")
            {
                var oDate = Convert.ToDateTime(sParts[1]);
                var dt = Convert.ToDateTime(sParts[1]);
                var rpt = "OrdersByDtStart_WaitingListOnly";
                // The report gets the range from the parsed date to one day later, covering that
                // single day.
                MyClasses.COpenRpts.OpenRpt(_Settings, rpt, dt, dt.AddDays(1));
            }
            else
            {
                if (_eRoomCalMode == eRoomCalMode_t.SubItems)
                {
                    // The element with the full clicked id serves two roles: a fallback source of
                    // order and coupon attributes, and the target that receives all attributes
                    // written below.
                    HtmlElement hel2 = this.webBrowser2.Document.GetElementById(sId);
                    // Convert.ToInt16 limits item and room ids to the short range; a value such as
                    // 40000 throws OverflowException, which nothing in this method catches.
                    var iItemId = Convert.ToInt16(sParts[0]);
                    var iRoomId = Convert.ToInt16(sParts[1]);
                    var dtDate = Convert.ToDateTime(sParts[2]);

                    // The sub item stays 0 here, so GetCellInfo is queried with sub item 0 and the
                    // order form later resolves it from the room when needed.
                    var iSubItemId = 0;

                    var iOrderId = 0;
                    bool bCoupon = false;
                    bool bCouponRecieved = false;
                    // When the cached cell info exists, it supplies the order id and, further
                    // down, most attributes; when it is null, the values are read from the
                    // element's own attributes.
                    var ciResLineId = _RoomCal.GetCellInfo(iSubItemId, iRoomId, dtDate);
                    if (ciResLineId != null)
                    {
                        iOrderId = ciResLineId.iOrderId;
                    }
                    else
                    {
                        // Each attribute is parsed in its own try, so a missing or non-numeric one
                        // keeps its default without skipping the rest. For example, an empty
                        // iOrderId attribute makes Convert.ToInt32("") throw FormatException, and
                        // the order id stays 0.
                        try
                        {
                            iOrderId = Convert.ToInt32(hel2.GetAttribute("iOrderId"));
                        }
                        catch
                        {
                        }
                        try
                        {
                            bCoupon = Convert.ToInt32(hel2.GetAttribute("bCoupon")) == 1;
                        }
                        catch
                        {
                        }
                        try
                        {
                            bCouponRecieved = Convert.ToInt32(hel2.GetAttribute("bCouponRecieved")) == 1;
                        }
                        catch
                        {
                        }
                    }
                    // A negative order id does nothing, a positive one shows the booking details,
                    // and 0 is treated as an empty cell that may start a new order.
                    if (iOrderId >= 0)
                    {
                        if (iOrderId != 0)
                        {
                            string sql;
                            // Only on a head office station whose item is not a slave, the
                            // ddliRoomStatus dropdown gets four fixed options with values 0, 5, 8
                            // and 9, followed by the parent item's own statuses in query order.
                            if (_Settings.Token.bHeadOfficeStation &&
                                _Settings.Token.Item.bSlave == false)
                            {
                                //if this is Host
                                HtmlElement ddl = webBrowser2.Document.GetElementById("ddliRoomStatus");
                                // The AddOption page script takes three strings: the dropdown id,
                                // the visible text and the option value.
                                webBrowser2.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), _mdb.Translate("Status", _Settings.Token.eLang) + " - " + _mdb.Translate("reserved", _Settings.Token.eLang), "0" });
                                webBrowser2.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), _mdb.Translate("confirmed", _Settings.Token.eLang), "5" });
                                webBrowser2.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), _mdb.Translate("CheckedIn", _Settings.Token.eLang), "8" });
                                webBrowser2.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), _mdb.Translate("CheckedOut", _Settings.Token.eLang), "9" });


                                sql = @"select iStatusId, sDesc from RoomStatus where iItemId = " +
                                   _Settings.Token.iParentItemId;
                                ;
                                var dsRoomStatus = _mdb.ds(sql);
                                for (int i = 0; i < dsRoomStatus.Tables[0].Rows.Count; i++)
                                {
                                    webBrowser2.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), dsRoomStatus.Tables[0].Rows[i]["sDesc"].ToString(), dsRoomStatus.Tables[0].Rows[i]["iStatusId"].ToString() });
                                }
                            }

                            string msMoreInfo = "";
                            CInfoToken Token = _Settings.Token;
                            int iClientId = 0;

                            string sRemark = "";
                            string sPrivateRemark = "";
                            short iAgentId = 0;
                            // The data interface is built with a null web service and the token's
                            // cache; ResHeader then returns the order header for this item and
                            // order.
                            BCDBInterface oData = new CDBInterface(_mdb, (CWebService)null, Token.Cache);
                            bxOrders oResHeader = null;
                            try
                            {
                                // If ResHeader throws or returns null, the defaults remain: client
                                // 0, empty remarks, agent 0 and a null header. That null header is
                                // why bPaid is guarded below.
                                oResHeader = oData.ResHeader(iItemId, iOrderId, 0);
                                iClientId = oResHeader.iClientId;
                                sRemark = oResHeader.sRemark;
                                sPrivateRemark = oResHeader.sPrivateRemark;
                                try
                                {
                                    iAgentId = oResHeader.iAgentId;
                                }
                                catch
                                {

                                }
                            }
                            catch
                            {
                            }

                            string sFullName = "";
                            string sTel1 = "";
                            bool bVIP = false;
                            string sRemarkClient = "";
                            try
                            {
                                // Clients belong to the parent item of this item, hence the join
                                // on I.iParentItemId. Only the first row is read, and no row
                                // throws inside the try, leaving the defaults. Fields are assigned
                                // in order, so a failure on bVIP, for instance a DBNull, leaves
                                // the remark empty as well.
                                sql = @"SELECT C.sFullName, C.sTel1, C.bVIP, C.sRemark FROM Clients as C inner Join Items as I on I.iParentItemId = C.iItemId WHERE I.iItemId = " +
                                    iItemId.ToString() + " and iClientId = " + iClientId.ToString();
                                var dsClient = _mdb.ds(sql);
                                sFullName = dsClient.Tables[0].Rows[0]["sFullName"].ToString();
                                // Spaces in the phone become hyphens, so "12 34" is shown as
                                // "12-34".
                                sTel1 = dsClient.Tables[0].Rows[0]["sTel1"].ToString().Replace(" ", "-");
                                bVIP = Convert.ToBoolean(dsClient.Tables[0].Rows[0]["bVIP"]);
                                sRemarkClient = dsClient.Tables[0].Rows[0]["sRemark"].ToString();
                            }
                            catch
                            {
                            }

                            var hel = hel2;

                            // The resolved values are written onto the clicked element before the
                            // page click script is invoked, and the dtDate text uses the current
                            // culture's default DateTime format.
                            hel.SetAttribute("iItemId", iItemId.ToString());
                            hel.SetAttribute("iOrderId", iOrderId.ToString());
                            hel.SetAttribute("iSubItemId", iSubItemId.ToString());
                            hel.SetAttribute("dtDate", dtDate.ToString());
                            hel.SetAttribute("iRoomId", iRoomId.ToString());
                            hel.SetAttribute("bCoupon", (bCoupon ? "1" : "0"));
                            hel.SetAttribute("bCouponRecieved", (bCouponRecieved ? "1" : "0"));

                            // Cached cell info overrides the coupon flags set just above and adds
                            // line, status, package, board base and reservation-mode attributes.
                            // Without it, only bPaid (when a header was loaded) and the SQL client
                            // name are written.
                            if (ciResLineId != null)
                            {
                                hel.SetAttribute("iResLineId", ciResLineId.iResLineId.ToString());
                                hel.SetAttribute("iRoomStatus", ciResLineId.MoreData.iRoomStatus.ToString());
                                hel.SetAttribute("bPaid", (ciResLineId.bPaid ? "1" : "0"));
                                hel.SetAttribute("bCoupon", (ciResLineId.MoreData.bCoupon ? "1" : "0"));
                                hel.SetAttribute("iPackageId", ciResLineId.MoreData.iPackageId.ToString());
                                hel.SetAttribute("bCouponRecieved", (ciResLineId.MoreData.bCouponRecieved ? "1" : "0"));
                                hel.SetAttribute("iReservationsLineId", ciResLineId.MoreData.iReservationsLineId.ToString());
                                hel.SetAttribute("iboardbase", ciResLineId.MoreData.iBoardBase.ToString());
                                hel.SetAttribute("sClientName", ciResLineId.MoreData.sClientName.ToString());
                                hel.SetAttribute("iResMode", ciResLineId.MoreData.iResMode.ToString());
                            }
                            else
                            {
                                if (oResHeader != null)
                                {
                                    hel.SetAttribute("bPaid", (oResHeader.bPaid ? "1" : "0"));
                                }
                                hel.SetAttribute("sClientName", sFullName);
                            }


                            // The page click handler first runs with the attributes just set; the
                            // more-info panel is then reset and rebuilt, and the same script runs
                            // again at the end.
                            this.webBrowser2.Document.InvokeScript("Cell1_Click1_OnScript", new string[] { sId });



                            // Clearing the flag and text first means that if anything below
                            // throws, the panel shows nothing rather than the previous cell's
                            // details.
                            this.webBrowser2.Document.InvokeScript("SetbMoreInfo", new string[] { 0.ToString() });
                            this.webBrowser2.Document.InvokeScript("SetsMoreInfo", new string[] { "" });

                            // Values are HTML-encoded but translated labels are not. For order 512
                            // and client "A & B", the block starts "<b>label:</b> 512<br
                            // /><b>label:</b> A &amp; B<br />", with " V.I.P" in red inserted
                            // before the colon for VIP clients.
                            msMoreInfo += "<b>" + _mdb.Translate("ReservationNo", Token.eLang) + ":</b> " + iOrderId.ToString();
                            msMoreInfo += "<br />";
                            msMoreInfo += "<b>" + _mdb.Translate("Client", Token.eLang) + (bVIP ? " <span style=color:red>" + _mdb.Translate("V.I.P", Token.eLang) + "</span>" : "") + ":</b> " + System.Net.WebUtility.HtmlEncode(sFullName);
                            msMoreInfo += "<br />";
                            if (sTel1 != null && sTel1.Length > 0)
                            {
                                msMoreInfo += "<b>" + _mdb.Translate("tel", Token.eLang) + ":</b> " + System.Net.WebUtility.HtmlEncode(sTel1);
                                msMoreInfo += "<br />";
                            }
                            // An agent line appears only when the header gave a positive agent id.
                            // Agents cannot be queried directly, so the agent's client id is
                            // looked up first and then turned into a name. If a query throws, the
                            // id text is kept, so agent 7 shows as "7".
                            if (iAgentId > 0)
                            {
                                var myItem = Token.GetItem(iItemId);

                                string sFullnameAgent = iAgentId.ToString();
                                try
                                {
                                    //must convert to client ava, can not query agents directly
                                    sql = $"select iClientId from Agents where iItemId = {myItem.iParentItemId} and iAgentId = {iAgentId}";
                                    var iClientIdAgent = 0;
                                    iClientIdAgent = _mdb.ExecuteIntScalar(sql);

                                    if (iClientId > 0)
                                        sFullnameAgent = _mdb.sClientName(myItem.iParentItemId, iClientIdAgent);
                                }
                                catch
                                {
                                }
                                msMoreInfo += "<b>" + Token.Dictionary.Translate("Agent", Token.eLang) + ":</b> " + System.Net.WebUtility.HtmlEncode(sFullnameAgent);
                                msMoreInfo += "<br />";
                            }
                            // A single "Remarks" heading appears when any of the three remarks is
                            // non-empty, followed by each non-empty one on its own line: order
                            // remark, private remark, then client remark.
                            if (sRemark.Length > 0 || sPrivateRemark.Length > 0 || sRemarkClient.Length > 0)
                            {
                                msMoreInfo += "<b>" + Token.Dictionary.Translate("Remarks", Token.eLang) + ":</b> ";
                                msMoreInfo += "<br />";
                            }
                            if (sRemark.Length > 0)
                            {
                                msMoreInfo += System.Net.WebUtility.HtmlEncode(sRemark);
                                msMoreInfo += "<br />";
                            }
                            if (sPrivateRemark.Length > 0)
                            {
                                msMoreInfo += System.Net.WebUtility.HtmlEncode(sPrivateRemark);
                                msMoreInfo += "<br />";
                            }
                            if (sRemarkClient.Length > 0)
                            {
                                msMoreInfo += System.Net.WebUtility.HtmlEncode(sRemarkClient);
                                msMoreInfo += "<br />";
                            }


                            // The reservation line is always appended above, so at this point the
                            // flag is set to 1, the HTML is handed to the page, and the click
                            // script then runs again with the same id.
                            if (msMoreInfo.Length > 0)
                            {
                                this.webBrowser2.Document.InvokeScript("SetbMoreInfo", new string[] { 1.ToString() });
                                this.webBrowser2.Document.InvokeScript("SetsMoreInfo", new string[] { msMoreInfo });
                            }
                            this.webBrowser2.Document.InvokeScript("Cell1_Click1_OnScript", new string[] { sId });

                            return;
                        }
                        else
                        {
                            // In the empty-cell branch, read-only users get "Access denied" and
                            // nothing opens. Any other user is asked to confirm, through message
                            // 16, a cell whose next midnight is already before now; Cancel aborts.
                            DateTime dt = Convert.ToDateTime(sParts[2]);
                            if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                            {
                                CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                return;
                            }
                            if (iOrderId == 0)
                            {
                                // For a date-only cell on day D, D plus one day is midnight after
                                // D. If now is D+1 at noon, that is earlier, so the prompt shows;
                                // for a cell dated today it is later, so no prompt appears.
                                if (dt.AddDays(1) < EldeTro.dt.Now())
                                {
                                    if (CMsg.Show(_Settings.Token, _Settings.mdb.Msg(16, _Settings.Token.eLang), System.Windows.Forms.MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                                    {
                                        return;
                                    }
                                }
                                GarbeZa.frmOrder ofrmOrder;
                                // A positive room id other than 999 opens a room-specific order
                                // form, first resolving the sub item from the room when it is
                                // still 0. Room 0, a negative id or 999 uses the constructor
                                // without a room.
                                if (iRoomId > 0 && iRoomId != 999)
                                {
                                    if (iSubItemId == 0)
                                    {
                                        iSubItemId = _mdb.iSubItemId(iItemId, iRoomId);
                                    }
                                    ofrmOrder = new GarbeZa.frmOrder(iItemId, iSubItemId, iRoomId, dt, this._Settings.Token, this._mdb);

                                }
                                else
                                {
                                    ofrmOrder = new GarbeZa.frmOrder(iItemId, iSubItemId, dt, this._Settings.Token, this._mdb); //iItemId,iSubItemItemId,dt
                                }
                                // Show is used instead of ShowDialog, so this callback returns at
                                // once and the calendar stays usable while the order form is open.
                                ofrmOrder.bIsNotDialog = true;
                                ofrmOrder.Show();
                            }


                        }
                    }
                }
            }
        }


        /// <summary>
        /// Handles clicks on calendar cells. "WaingList", "Quotation" and "iNoRooms" prefixes open
        /// one-day reports filtered by that kind. Other ids, in SubItems mode, are rewritten into
        /// the seven-part form "item_room_date_order_subitem_elementId_clientName" before use.
        /// </summary>
        public void Cell_Click(string sId)
        {
            _Settings.Token.MarkSystemClicked();
            string[] sParts = sId.Split(Convert.ToChar("_"));
            if (sParts[0] == "WaingList")
            {
                var dt = Convert.ToDateTime(sParts[1]);
                var rpt = "OrdersByDtStart_WaitingListOnly";
                MyClasses.COpenRpts.OpenRpt(_Settings, rpt, dt, dt.AddDays(1));
            }
            else if (sParts[0] == "Quotation")
            {
                var dt = Convert.ToDateTime(sParts[1]);
                var rpt = "OrdersByDtStart_QuotationOnly";
                MyClasses.COpenRpts.OpenRpt(_Settings, rpt, dt, dt.AddDays(1));
            }
            else if (sParts[0] == "iNoRooms")
            {
                var dt = Convert.ToDateTime(sParts[1]);
                var rpt = "OrdersByDtStart_NoRoomsOnly";
                MyClasses.COpenRpts.OpenRpt(_Settings, rpt, dt, dt.AddDays(1));
            }
            else
            {
                if (_eRoomCalMode == eRoomCalMode_t.SubItems)
                {

                    var iOrderId = 0;
                    var iSubItemId = 0;

                    CRoom_DayInfo ciResLineId;
                    if (sParts[0] == "iNoRoomAdd")
                    {
                        // An "iNoRoomAdd" id drops its prefix and gains an empty name part. So
                        // "iNoRoomAdd_a_b_c_d_e_f" becomes "a_b_c_d_e_f_", and the trailing
                        // underscore makes part 6 an empty string after the split.
                        sId = $"{sParts[1]}_{sParts[2]}_{sParts[3]}_{sParts[4]}_{sParts[5]}_{sParts[6]}_{string.Empty}";
                        sParts = sId.Split(Convert.ToChar("_"));

                    }
                    else
                    {
                        // Other ids are resolved with CellFromId, and the original id is embedded
                        // as part 5. The layout only lines up when that id and the client name
                        // contain no underscore, since each extra one shifts the later parts by
                        // one. ToShortDateString and the Convert.ToDateTime below both use the
                        // current culture, so the date round-trips.
                        var c = CellFromId(sId);
                        sId = $"{c.ItemId}_{c.RoomId}_{c.Date.ToShortDateString()}_{c.RoomDay.iOrderId}_{c.SubItemId}_{sId}_{c.RoomDay.sClientName ?? string.Empty}";
                        sParts = sId.Split(Convert.ToChar("_"));
                    }

                    var iItemId = Convert.ToInt16(sParts[0]);
                    var iRoomId = Convert.ToInt16(sParts[1]);
                    var dtDate = Convert.ToDateTime(sParts[2]);

                    // The sub item comes from part 4; part 3, the order id text, is not parsed,
                    // because the order id comes from cell info or, failing that, the element's
                    // iOrderId attribute.
                    iSubItemId = Convert.ToInt32(sParts[4]);
                    ciResLineId = _RoomCal.GetCellInfo(iSubItemId, iRoomId, dtDate);
                    if (ciResLineId != null)
                    {
                        iOrderId = ciResLineId.iOrderId;
                    }

                    // Part 5 is the original element id, used both to read the fallback attribute
                    // and as the element that receives attributes and script calls.
                    HtmlElement hel2 = this.webBrowser2.Document.GetElementById(sParts[5]);

                    if (ciResLineId == null)
                    {
                        try
                        {
                            iOrderId = Convert.ToInt32(hel2.GetAttribute("iOrderId"));
                        }
                        catch
                        {
                        }
                    }
                    if (iOrderId >= 0)
                    {
                        if (iOrderId != 0)
                        {
                            string sql;
                            if (_Settings.Token.bHeadOfficeStation &&
                                _Settings.Token.Item.bSlave == false)
                            {
                                //if this is Host
                                HtmlElement ddl = webBrowser2.Document.GetElementById("ddliRoomStatus");
                                webBrowser2.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), _mdb.Translate("Status", _Settings.Token.eLang) + " - " + _mdb.Translate("reserved", _Settings.Token.eLang), "0" });
                                webBrowser2.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), _mdb.Translate("confirmed", _Settings.Token.eLang), "5" });
                                webBrowser2.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), _mdb.Translate("CheckedIn", _Settings.Token.eLang), "8" });
                                webBrowser2.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), _mdb.Translate("CheckedOut", _Settings.Token.eLang), "9" });


                                sql = @"select iStatusId, sDesc from RoomStatus where iItemId = " +
                                   _Settings.Token.iParentItemId;
                                ;
                                var dsRoomStatus = _mdb.ds(sql);
                                for (int i = 0; i < dsRoomStatus.Tables[0].Rows.Count; i++)
                                {
                                    webBrowser2.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), dsRoomStatus.Tables[0].Rows[i]["sDesc"].ToString(), dsRoomStatus.Tables[0].Rows[i]["iStatusId"].ToString() });
                                }
                            }

                            string msMoreInfo = "";
                            CInfoToken Token = _Settings.Token;
                            int iClientId = 0;

                            string sRemark = "";
                            string sPrivateRemark = "";
                            short iAgentId = 0;
                            try
                            {
                                // The order header is read straight from Orders, restricted to
                                // iLineType 0, with the placeholders replaced by plain text. The
                                // first row supplies the client, remarks and agent, and any
                                // failure leaves the defaults.
                                sql = @"select iClientId, sRemark, sPrivateRemark, iAgentId from Orders where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0"
                                    .Replace("@iItemId", iItemId.ToString())
                                    .Replace("@iOrderId", iOrderId.ToString());

                                var dsOrder = _mdb.ds(sql);
                                iClientId = Convert.ToInt32(dsOrder.Tables[0].Rows[0]["iClientId"]);
                                sRemark = dsOrder.Tables[0].Rows[0]["sRemark"].ToString();
                                sPrivateRemark = dsOrder.Tables[0].Rows[0]["sPrivateRemark"].ToString();

                                try
                                {
                                    iAgentId = Convert.ToInt16(dsOrder.Tables[0].Rows[0]["iAgentId"]);
                                }
                                catch
                                {

                                }
                            }
                            catch
                            {
                            }

                            var iResClientId = 0;
                            try
                            {
                                // When the cached cell info is null, reading its MoreData throws
                                // inside this try, so the reservation client stays 0 and no
                                // CClientLight is made.
                                sql = $"select iClientId from Reservations where iItemId = {iItemId} and iLineId = {ciResLineId.MoreData.iReservationsLineId}";

                                iResClientId = _mdb.ExecuteIntScalar(sql);
                            }
                            catch (Exception ex)
                            {
                                ; //silent all errors
                            }
                            CClientLight cl = null;
                            // A CClientLight exists only for a positive reservation client; when
                            // it exists, its phone replaces the order client's phone in the info
                            // block.
                            if (iResClientId > 0)
                            {
                                cl = new CClientLight(Token.GetItem(iItemId).iParentItemId, new CDBInterface(_mdb));
                                cl.iClientId = iResClientId;
                            }

                            string sFullName = "";
                            string sTel1 = "";
                            bool bVIP = false;
                            string sRemarkClient = "";
                            try
                            {
                                var c = Token.Cache.Clients.Get(Token.GetItem(iItemId).iParentItemId, iClientId);
                                // Same parent-item join as the other handler. With client name "A"
                                // and part 6 "B", the shown name becomes "A/B"; an empty part 6,
                                // or one equal to "A", leaves "A".
                                sql = @"SELECT C.sFullName, C.sTel1, C.bVIP, C.sRemark FROM Clients as C inner Join Items as I on I.iParentItemId = C.iItemId WHERE I.iItemId = " +
                                    iItemId.ToString() + " and iClientId = " + iClientId.ToString();
                                var dsClient = _mdb.ds(sql);
                                sFullName = dsClient.Tables[0].Rows[0]["sFullName"].ToString();
                                sTel1 = dsClient.Tables[0].Rows[0]["sTel1"].ToString().Replace(" ", "-");
                                bVIP = Convert.ToBoolean(dsClient.Tables[0].Rows[0]["bVIP"]);
                                sRemarkClient = dsClient.Tables[0].Rows[0]["sRemark"].ToString();

                                //if the order contains a different name then the main order name, then add it after the main order name
                                if (!String.IsNullOrEmpty(sParts[6]) && sParts[6] != sFullName)
                                    sFullName = $"{sFullName}/{sParts[6]}";
                            }
                            catch
                            {
                            }

                            var hel = hel2;

                            hel.SetAttribute("iItemId", iItemId.ToString());
                            hel.SetAttribute("iOrderId", iOrderId.ToString());
                            hel.SetAttribute("iSubItemId", iSubItemId.ToString());
                            hel.SetAttribute("dtDate", dtDate.ToString());
                            hel.SetAttribute("iRoomId", iRoomId.ToString());


                            // Unlike NonRoomCell_Click, no coupon attributes come from the element
                            // and, without cell info, no bPaid is written; only the client name is
                            // set.
                            if (ciResLineId != null)
                            {
                                hel.SetAttribute("iResLineId", ciResLineId.iResLineId.ToString());
                                hel.SetAttribute("iRoomStatus", ciResLineId.MoreData.iRoomStatus.ToString());
                                hel.SetAttribute("bPaid",
                                    (ciResLineId.bPaid || ciResLineId.MoreData.iOTH_HU == 1 ? "1" : "0") /*whole res is paid or the specific order is paid*/);
                                hel.SetAttribute("bCoupon", (ciResLineId.MoreData.bCoupon ? "1" : "0"));
                                hel.SetAttribute("iPackageId", ciResLineId.MoreData.iPackageId.ToString());
                                hel.SetAttribute("bCouponRecieved", (ciResLineId.MoreData.bCouponRecieved ? "1" : "0"));
                                hel.SetAttribute("iReservationsLineId", ciResLineId.MoreData.iReservationsLineId.ToString());
                                hel.SetAttribute("iboardbase", ciResLineId.MoreData.iBoardBase.ToString());
                                hel.SetAttribute("sClientName", ciResLineId.MoreData.sClientName.ToString());
                                hel.SetAttribute("iResMode", ciResLineId.MoreData.iResMode.ToString());
                            }
                            else
                            {
                                hel.SetAttribute("sClientName", sFullName);
                            }

                            this.webBrowser2.Document.InvokeScript("Cell1_Click1_OnScript", new string[] { sParts[5] });



                            this.webBrowser2.Document.InvokeScript("SetbMoreInfo", new string[] { 0.ToString() });
                            this.webBrowser2.Document.InvokeScript("SetsMoreInfo", new string[] { "" });

                            msMoreInfo += "<b>" + _mdb.Translate("ReservationNo", Token.eLang) + ":</b> " + iOrderId.ToString();
                            msMoreInfo += "<br />";
                            msMoreInfo += "<b>" + _mdb.Translate("Client", Token.eLang) + (bVIP ? " <span style=color:red>" + _mdb.Translate("V.I.P", Token.eLang) + "</span>" : "") + ":</b> " + System.Net.WebUtility.HtmlEncode(sFullName);
                            msMoreInfo += "<br />";
                            // Once a CClientLight exists, its phone is the only source: an empty
                            // phone there means no phone line, with no fallback to the order
                            // client's sTel1.
                            if (cl != null)
                            {
                                if (!String.IsNullOrEmpty(cl.sTel1))
                                {
                                    msMoreInfo += "<b>" + Token.Dictionary.Translate("tel", Token.eLang) + ":</b> " + System.Net.WebUtility.HtmlEncode(cl.sTel1);
                                    msMoreInfo += "<br />";
                                }
                            }
                            else
                            {
                                if (sTel1 != null && sTel1.Length > 0)
                                {
                                    msMoreInfo += "<b>" + _mdb.Translate("tel", Token.eLang) + ":</b> " + System.Net.WebUtility.HtmlEncode(sTel1);
                                    msMoreInfo += "<br />";
                                }
                            }
                            // Same agent lookup as in NonRoomCell_Click, with the agent id text
                            // kept when the lookups throw.
                            if (iAgentId > 0)
                            {
                                var myItem = Token.GetItem(iItemId);

                                string sFullnameAgent = iAgentId.ToString();
                                try
                                {
                                    //must convert to client ava, can not query agents directly
                                    sql = $"select iClientId from Agents where iItemId = {myItem.iParentItemId} and iAgentId = {iAgentId}";
                                    var iClientIdAgent = 0;
                                    iClientIdAgent = _mdb.ExecuteIntScalar(sql);

                                    if (iClientId > 0)
                                        sFullnameAgent = _mdb.sClientName(myItem.iParentItemId, iClientIdAgent);
                                }
                                catch
                                {
                                }
                                msMoreInfo += "<b>" + Token.Dictionary.Translate("Agent", Token.eLang) + ":</b> " + System.Net.WebUtility.HtmlEncode(sFullnameAgent);
                                msMoreInfo += "<br />";
                            }
                            if (sRemark.Length > 0 || sPrivateRemark.Length > 0 || sRemarkClient.Length > 0)
                            {
                                msMoreInfo += "<b>" + Token.Dictionary.Translate("Remarks", Token.eLang) + ":</b> ";
                                msMoreInfo += "<br />";
                            }
                            if (sRemark.Length > 0)
                            {
                                msMoreInfo += System.Net.WebUtility.HtmlEncode(sRemark);
                                msMoreInfo += "<br />";
                            }
                            if (sPrivateRemark.Length > 0)
                            {
                                msMoreInfo += System.Net.WebUtility.HtmlEncode(sPrivateRemark);
                                msMoreInfo += "<br />";
                            }
                            if (sRemarkClient.Length > 0)
                            {
                                msMoreInfo += System.Net.WebUtility.HtmlEncode(sRemarkClient);
                                msMoreInfo += "<br />";
                            }


                            if (msMoreInfo.Length > 0)
                            {
                                this.webBrowser2.Document.InvokeScript("SetbMoreInfo", new string[] { 1.ToString() });
                                this.webBrowser2.Document.InvokeScript("SetsMoreInfo", new string[] { msMoreInfo });
                            }
                            this.webBrowser2.Document.InvokeScript("Cell1_Click1_OnScript", new string[] { sParts[5] });

                            return;
                        }
                        else
                        {
                            // Empty-cell handling matches NonRoomCell_Click, using the parsed
                            // dtDate, except that both order form variants also get Args set to a
                            // CResChangedEventArgs<bool> holding true.
                            if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                            {
                                CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                                return;
                            }
                            if (iOrderId == 0)
                            {
                                if (dtDate.AddDays(1) < EldeTro.dt.Now())
                                {
                                    if (CMsg.Show(_Settings.Token, _Settings.mdb.Msg(16, _Settings.Token.eLang), System.Windows.Forms.MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                                    {
                                        return;
                                    }
                                }
                                frmOrder ofrmOrder;
                                if (iRoomId > 0 && iRoomId != 999)
                                {
                                    if (iSubItemId == 0)
                                    {
                                        iSubItemId = _mdb.iSubItemId(iItemId, iRoomId);
                                    }
                                    ofrmOrder = new GarbeZa.frmOrder(iItemId, iSubItemId, iRoomId, dtDate, this._Settings.Token, this._mdb);
                                    ofrmOrder.Args = new CResChangedEventArgs<bool>(true);
                                }
                                else
                                {
                                    ofrmOrder = new GarbeZa.frmOrder(iItemId, iSubItemId, dtDate, this._Settings.Token, this._mdb); //iItemId,iSubItemItemId,dt
                                    ofrmOrder.Args = new CResChangedEventArgs<bool>(true);

                                }
                                ofrmOrder.bIsNotDialog = true;
                                ofrmOrder.Show();
                            }


                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to a dropdown change, choosing the action from the first underscore part of the
        /// id. Every case except a blocked clean-type change or a conversion exception ends in
        /// LoadCal or in recalculating totals.
        /// </summary>
        public void ddl_Change(string sId)
        {
            string[] sParts = sId.Split(Convert.ToChar("_"));
            switch (sParts[0])
            {
                case "ddlRoomsGroup":
                case "ddlSubItemId":
                    LoadCal(false, false);

                    break;
                case "ddliRoomStatus":
                    // Log lines around the status change are written only when the token's item id
                    // equals 11448; they bracket the Cange call and the reload.
                    if (_Token.iItemId == 11448)
                    {
                        CLogger.LogErr($"Status change begine");
                    }
                    // Both the data interface and the day-use data evaluate the service expression
                    // separately. When online with no _Service, each therefore gets its own new
                    // CWebService; otherwise both share _Service. User is this form, which
                    // implements IChangeRoomStatus.
                    GalvaRix.RoomsBoard.RoomStatus orstatus = new GalvaRix.RoomsBoard.RoomStatus()
                    {
                        Data = new CDBInterface(_mdb, _Token.eAppMode == AppMode.OnLine && _Service == null ?
                        new CWebService(_Token) : _Service, _Token.Cache),
                        DayUse = new CData()
                        {
                            Db = _mdb,
                            Service = _Token.eAppMode == AppMode.OnLine && _Service == null ? new CWebService(_Token) :
                        _Service,
                            Token = _Token
                        },
                        User = this
                    };
                    // LoadCal runs after Cange returns, so the redrawn calendar is read after the
                    // status change call.
                    orstatus.Cange();
                    if (_Token.iItemId == 11448)
                    {
                        CLogger.LogErr($"LoadCal begine");
                    }

                    LoadCal(false, false);
                    if (_Token.iItemId == 11448)
                    {
                        CLogger.LogErr($"LoadCal end");
                    }

                    break;
                case "ddlCleanType":
                    {
                        if (_Settings.Token.eUserPermission == EldeTro.eUserPermission_t.ReadOnly)
                        {
                            CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                            return;
                        }
                        // Part 1 of the id is the sub item and must fit in a short; the element
                        // ids used below are built by appending it to a prefix.
                        short iSubItemId = 0;
                        iSubItemId = Convert.ToInt16(sParts[1]);
                        HtmlElement hc2 = this.webBrowser2.Document.GetElementById("chkActiveClean_" + iSubItemId.ToString());
                        hc2 = this.webBrowser2.Document.GetElementById("ddlCleanType_" + iSubItemId.ToString());
                        // The dropdown's value attribute must parse as a short; an empty value
                        // throws here, and nothing in this method catches it.
                        short iCleanTypeId = Convert.ToInt16(hc2.GetAttribute("value"));
                        var Dbl = GetCleanTime(iSubItemId, iCleanTypeId);
                        hc2 = this.webBrowser2.Document.GetElementById("lbldCleanTime_" + iSubItemId.ToString());
                        // The clean-time label may be absent and is checked for null; a time of 0
                        // clears it, and 1.5 shows as "1.50" through the N2 format.
                        if (hc2 != null)
                        {
                            hc2.InnerHtml = Dbl == 0 ? "" : Dbl.ToString("N2");

                        }
                        // The form-level flag and the element's bNeedUpdate attribute, written as
                        // "True", are both set before Calc_Sum_dCleanType recalculates the totals.
                        this._bNeedUpdate = true;
                        hc2 = this.webBrowser2.Document.GetElementById("ddlCleanType_" + iSubItemId.ToString());
                        hc2.SetAttribute("bNeedUpdate", true.ToString());
                        Calc_Sum_dCleanType();
                    }
                    break;
                case "ddlPeriodMode":

                    // The period value is read from the first browser's ddlPeriodMode element, not
                    // from webBrowser2 like the other cases.
                    string sValue = webBrowser1.Document.GetElementById("ddlPeriodMode").GetAttribute("value");
                    var bReturnWithoutMsg = false;
                    // Only a Manager choosing "0" while the parent item's bClerkCanNotSeeBackwards
                    // is "True" sees "Access denied". In that case the mode is neither saved nor
                    // applied, though LoadCal still runs with the previous mode.
                    if (sValue == "0" && _Settings.Token.eUserPermission == EldeTro.eUserPermission_t.Manager)
                    {
                        if (_Settings.mdb.GetParam(_Settings.Token.iParentItemId, "bClerkCanNotSeeBackwards") == true.ToString())
                        {
                            //if param is on
                            bReturnWithoutMsg = true;
                            CMsg.Show(_Settings.Token, _Settings.Token.Dictionary.Translate("Access denied"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    if (bReturnWithoutMsg == false)
                    {
                        // The chosen value is stored as Last_ePeriodMode before the field is set;
                        // a non-numeric value throws in the conversion after the parameter has
                        // already been written.
                        this._mdb.SetParam("Last_ePeriodMode", sValue);
                        this._ePeriodMode = (ePeriod_t)Convert.ToInt32(sValue);
                    }
                    LoadCal(false, false);
                    break;
            }
        }
    }
}
