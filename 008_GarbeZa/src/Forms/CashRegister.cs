/*
 * Handles every command raised from the cash register's embedded HTML pages. sId is a
 * semicolon-separated string: its first part picks the action and the later parts carry that
 * action's arguments. Three switches run in order on the first part: one hides the line-actions
 * panel before line edits, one tries to settle the last created invoice before printing,
 * end-of-day or paid-out, and the last one performs the action. Many cases drive others by calling
 * On_Click again, for example btActions to toggle the actions panel, btDelLine once per line,
 * btExtra to add items and btQtyIncrement once per unit of a typed quantity. The cases share
 * state: the bill in _CashReg_Items with its focus index, the selected _Client, _eInvoiceType, the
 * fire and credit-dish lists and _iLastCreated_InvoiceInternalKey, so each command's result shapes
 * what later commands see.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using CalvoNix;
using CalvoNix.Forms;
using GarbeZa.MyClasses;
using EldeTro;
using EZMisc;
using EZdb;
using System.Timers;
using GalvaRix;
using System.Drawing.Printing;

namespace GarbeZa.Forms
{
    public partial class CashRegister
    {
        public void On_Click(string sId)
        {
            // Every call is written to the error log with its raw id. This includes the nested
            // calls that cases make to On_Click, so the log shows the whole chain of commands
            // behind one click.
            CLogger.LogErr(string.Format("On_Click: [{0}]", sId));
            HtmlElement elm = null;
            // aArgs[0] is the command and later parts are its arguments; for example,
            // "tdChangeQty;4" gives row index 4 in aArgs[1]. A bare command gives Length 1.
            // btCleanItems, btBulkDiscount, btSetTotal_Amount and btOpenDrawer use that to decide
            // whether to reopen the actions panel afterwards, so a caller that adds any extra part
            // skips the reopening.
            string[] aArgs = sId.Split(Convert.ToChar(";"));
            // Created only when a case needs the web service, then reused for the rest of this
            // call. The online invoice path overwrites it with a fresh instance before printing
            // and joining.
            CWebService cwsrv = null;

            // Runs before any dispatch, so commands that return early are marked on the token as
            // well.
            _Token.MarkSystemClicked();
            string sSQL;
            // Running success flag for the multi-step cases, mainly btPay, where each step's catch
            // clears it and later steps test it before doing work. The permission-gated cases
            // reuse it to hold the result of their access check.
            bool OkToGo = true;

            // Pre-pass for line edits and a few panel actions. It hides divLineActions and shows
            // Content first; control then falls through to the main switch, which performs the
            // action itself.
            switch (aArgs[0])
            {
                case "btOpenDrawer":
                case "btChangeUnitPrice":
                case "btDiscount":
                case "btCreditLine":
                case "btDelLine":
                case "btBulkDiscount":
                case "btCleanItems":
                case "btQtyIncrement":
                case "btQtyDecrement":
                    ShowHide("divLineActions", false);
                    ShowHide("Content", true);
                    break;
            }

            switch (aArgs[0])
            {
                // Pre-pass for commands that need the last invoice settled first. It acts only in
                // online mode with a pending key, and the existing comment below says when that
                // key is cleared.
                case "btPrintLastInvoice":
                case "btRptX":
                case "btCashRegisterEOD":
                case "btPaidOut":
                    {
                        bool CanPrint = false;
                        // Zero means no pending invoice. A positive key is only cleared once the
                        // invoice is in the local InvoiceHeader or replication reports success, so
                        // the EOD and paid-out cases below still see it as pending when
                        // replication fails.
                        if (_iLastCreated_InvoiceInternalKey > 0 && _Token.eAppMode == AppMode.OnLine)
                        {
                            // The short-circuit order matters: replication runs only when the
                            // local count is zero. For example, a key of 1520 found in the local
                            // InvoiceHeader gives a count of 1, the key is cleared and no
                            // replication call is made.
                            sSQL = string.Format("select count(*) from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", _Item.iInvoiceItemId, _iLastCreated_InvoiceInternalKey);
                            CanPrint = _mdb.ExecuteIntScalar(sSQL) > 0 || CDoRepl.ReplOnDiferentThread(_Token);

                            if (CanPrint)
                                _iLastCreated_InvoiceInternalKey = 0;
                        }
                    }
                    break;
            }

            switch (aArgs[0])
            {
                // Stores the flipped zoom flag as the text "True" or "False" under bCashRegZoomed
                // and closes the form. The return skips the focus handling that other cases do.
                case "btZoom":
                    {
                        _mdb.SetParam("bCashRegZoomed", (!_bZoomed).ToString());
                        Close();
                        return;
                    }

                // Toggles the actions panel from the 'more' button. When divActions is visible, it
                // is hidden and Content is shown. Otherwise, the bool returned by the one-argument
                // ShowHide for divLineActions decides whether Content is hidden or shown, and
                // divActions is hidden in both branches.
                case "btMoreBottons":
                    {
                        if (bIsShown("divActions"))
                        {
                            ShowHide("divActions", false);
                            ShowHide("Content", true);
                        }
                        else
                        {
                            if (ShowHide("divLineActions"))
                                ShowHide("Content", false);
                            else
                                ShowHide("Content", true);
                            ShowHide("divActions", false);
                        }
                    }
                    break;

                // Shrinks wbLeft_Bottom by 10 pixels, gives wbRigntBottom the same height, saves
                // that height under the CashReg_wbLeft_Bottom_Height parameter and rebuilds the
                // GUI.
                case "btIncreaseHeightBootomPanel":
                    {
                        wbLeft_Bottom.Height -= 10;
                        wbRigntBottom.Height = wbLeft_Bottom.Height;
                        _mdb.SetParam("CashReg_wbLeft_Bottom_Height", wbLeft_Bottom.Height.ToString());
                        LoagGui();
                    }
                    break;

                // Mirror of the case above: both bottom panels grow by 10 pixels (200 becomes 210)
                // and the new height is saved under the same parameter.
                case "btDecreaseHeightBootomPanel":
                    {
                        wbLeft_Bottom.Height += 10;
                        wbRigntBottom.Height = wbLeft_Bottom.Height;
                        _mdb.SetParam("CashReg_wbLeft_Bottom_Height", wbLeft_Bottom.Height.ToString());
                        LoagGui();
                    }
                    break;

                // Toggles the client panel first. Because btShowHideClient flips _bHideClient, a
                // false value afterwards means the panel has just been shown, and only then is
                // room selection opened.
                case "btShow_ClickSelect_Room":
                    {
                        On_Click("btShowHideClient");

                        if (!_bHideClient)
                            On_Click("btSelectRoom");
                    }
                    break;

                case "btShowHideClient":
                    {
                        elm = wbRigntBottom.Document.GetElementById("divClient");
                        // The page script gets the state from before the flip: a hidden panel
                        // (_bHideClient true) gets Show and a visible one gets Hide. The flag is
                        // flipped only after the call, and other cases rely on that order.
                        wbRigntBottom.Document.InvokeScript(_bHideClient ? "Show" : "Hide", new string[] { elm.Id });
                        _bHideClient = !_bHideClient;
                        LoagGui();
                    }
                    break;

                // Loads the unbilled lines of an existing reservation into an empty bill. The
                // steps are a permission gate, a refusal on thin stations, an empty-bill check, a
                // reservation number prompt, an order lookup with confirmation, and then a loop.
                // That loop lists the order's unprinted Adds lines and turns the chosen ones into
                // bill lines through btExtra.
                case "btMimushReservation":
                    {
                        OkToGo = true;

                        int iCashRegClerkPermissions = -1;

                        try
                        {
                            // A parameter that is absent or not a number leaves the value at -1,
                            // which disables the bit check below so any user may continue.
                            iCashRegClerkPermissions = Convert.ToInt32(_mdb.GetParam(_Token.iInvoiceItemId, "iCashRegClerkPermissions"));
                        }
                        catch { }

                        // When bit 16 of the clerk-permission mask is set, every user may run this
                        // action; when it is clear, only users above level 5 pass. For example,
                        // mask 18 (16+2) admits everyone, while mask 2 needs a level of 6 or more.
                        if (iCashRegClerkPermissions >= 0 && (iCashRegClerkPermissions & 16) == 0)
                        {

                            OkToGo = (int)_Token.eUserPermission > 5;

                            if (!OkToGo)
                                CMsg.Show(this, _Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        if (!OkToGo)
                            return;

                        // Thin register stations refuse this action with a fixed message and stop.
                        if (_Token.eStationMode == eStationMode_t.Thin_CashReg)
                        {
                            CMsg.Show(this, _Token, "לא פעיל לקופה רזה", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }

                        // The loop stops at the first active line. Any active line makes the case
                        // return without a message, so reservation lines are loaded only into a
                        // bill that has no active lines.
                        int iItemsCount = 0;
                        for (int i = 0; iItemsCount == 0 && i < _CashReg_Items.lst.Count; i++)
                            if (_CashReg_Items.lst[i].bActive)
                                iItemsCount += 1;

                        if (iItemsCount > 0)
                            return;

                        // Integer-only calculator for the reservation number. Cancelling ends the
                        // case without touching the bill.
                        DlgCalculator dlgCalc = new DlgCalculator(eDlgDigits_t.Integer);
                        dlgCalc.Name = _Token.Dictionary.Translate("ReservationNo", _Token.eLang);
                        dlgCalc.ShowDialog(this);

                        if (dlgCalc.DialogResult != DialogResult.OK)
                            return;

                        // These defaults matter for the branch below. When no header row is found,
                        // iStatus stays 1 but the load flag stays false, so the else branch shows
                        // message 125 instead of the cancelled-reservation text.
                        int iOrderId = dlgCalc.iResult;
                        int iClientId = 0;
                        short iStatus = 1;
                        int iAgentId = 0;
                        bool bIsCancelledorPaidOrder = false;
                        bool bRes_Paid = false;

                        // Reads only the header row (iLineType = 0) for this item and order
                        // number. Zero rows leave the defaults above in place.
                        sSQL = string.Format("select iOrderId, iClientId, iStatus, iAgentId, bPaid from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0", _Item.iItemId, iOrderId);
                        DataSet dsOrder = _mdb.ds(sSQL);
                        if (dsOrder.Tables[0].Rows.Count > 0)
                        {
                            iOrderId = Convert.ToInt32(dsOrder.Tables[0].Rows[0]["iOrderId"]);
                            iClientId = Convert.ToInt32(dsOrder.Tables[0].Rows[0]["iClientId"]);
                            iStatus = Convert.ToInt16(dsOrder.Tables[0].Rows[0]["iStatus"]);

                            // iAgentId can be empty in the row. The swallowed conversion error
                            // keeps it at 0, which skips the agent lookup below.
                            try { iAgentId = Convert.ToInt32(dsOrder.Tables[0].Rows[0]["iAgentId"]); } catch { }

                            bRes_Paid = Convert.ToBoolean(dsOrder.Tables[0].Rows[0]["bPaid"]);

                            // Only status 1 sets the load flag. Any other status, including 0,
                            // goes to the messages in the else branch at the end of the case.
                            if (iStatus == 1)
                                bIsCancelledorPaidOrder = true;
                        }

                        if (bIsCancelledorPaidOrder)
                        {
                            // Builds the confirmation text in this order: an unpaid warning when
                            // bPaid is false, the client label, the agent's client name followed
                            // by " / " when an agent is set, and finally the order's client name
                            // with message 360.
                            string sMsg = "";
                            if (!bRes_Paid)
                                sMsg += _Token.Dictionary.Translate("Note") + "!, " + _Token.Dictionary.Translate("Unpaid order") + " \n \n";

                            sMsg += _Token.Dictionary.Translate("ClientName", _Token.eLang) + ":\n";

                            EldeTro.Cache.bxAgents bxAgent = null;
                            if (iAgentId > 0)
                            {
                                try
                                {
                                    // The agent and its client come from the token cache. Any
                                    // failure is swallowed, so the agent's name is left out of the
                                    // message. bxAgent may then still be null, which sends the
                                    // client choice below to the order's own client.
                                    bxAgent = _Token.Cache.Agents.Get(_Item.iParentItemId, iAgentId);

                                    CClientLight cCl = new CClientLight(_Item.iParentItemId, new CDBInterface(_mdb));
                                    cCl.iClientId = bxAgent.iClientId;

                                    sMsg += cCl.sFullName + " / ";
                                }
                                catch { }
                            }

                            sMsg += _mdb.sClientName(_Item.iItemId, iClientId);

                            sMsg += " \n" + _mdb.Msg(360, _Token.eLang);

                            // The YesNo box continues only when CMsg.Show returns OK. Any other
                            // result ends the case with the bill unchanged.
                            if (CMsg.Show(this, _Token, sMsg, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.OK)
                                return;

                            try
                            {
                                // A pickup-type agent bills its own client; otherwise the order's
                                // client is used. A cache or cast failure here also falls back to
                                // the order's client.
                                if (bxAgent != null && bxAgent.iAgentType == (int)eAgentType_t.Pickup)
                                    _Client.iClientId = bxAgent.iClientId;
                                else
                                    _Client.iClientId = iClientId;
                            }
                            catch { _Client.iClientId = iClientId; }

                            int iLineId;
                            short iExtraId;
                            short iQty;
                            decimal cPrice;

                            // The loop reloads the list on every pass, so a line edited through
                            // DlgChangeExtra (the Retry result) is shown with its new values.
                            // Every other path leaves the loop through a return.
                            while (true)
                            {
                                // ArrayList of CListItem rows that feeds the selection dialog on
                                // this pass.
                                ArrayList items = new ArrayList();

                                // Selects the order's active Adds lines (iLineStatus = 1) that
                                // have no bon printed yet, counting a null bBonPrinted as 0, and
                                // excludes package headers. Lines billed through btPay in the
                                // walk-in form get bBonPrinted set to 1, so they disappear from
                                // later loads of the same order.
                                sSQL = string.Format("SELECT A.iLineId, A.iExtraId, A.iQty, A.iQty_Adult, A.iQty_Child, " +
                                "A.cAdds as cPrice, A.cUnitPrice, A.cUnitPrice_Adult, A.cUnitPrice_Child " +
                                "FROM Adds as A inner join Orders as O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType " +
                                "WHERE O.iItemId = {0} and O.iOrderId = {1} and O.iLineType = 0 and A.iLineStatus = 1 and case when A.bBonPrinted is null then 0 else A.bBonPrinted end = 0 and A.bIsPackageHeader = 0",
                                _Item.iItemId, iOrderId);

                                DataSet ds = _mdb.ds(sSQL);
                                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                                {
                                    DataRow dr = ds.Tables[0].Rows[i];
                                    iLineId = Convert.ToInt32(dr["iLineId"]);
                                    iExtraId = Convert.ToInt16(dr["iExtraId"]);
                                    iQty = Convert.ToInt16(dr["iQty"]);
                                    cPrice = Convert.ToDecimal(dr["cPrice"]);

                                    // One extra query per line fetches the display text from the
                                    // item's extras price list.
                                    sSQL = string.Format("select sDesc from ItemExtrasPriceList where iItemId = {0} and iExtraId = {1}", _Item.iItemId, iExtraId);
                                    string sDesc = _mdb.ExecuteScaler(sSQL);

                                    CListItem item = new CListItem();
                                    item.sKey = _Item.iItemId.ToString() + "~" + iLineId.ToString() + "~" + iExtraId.ToString() + "~" + iQty.ToString() + "~" + cPrice.ToString();
                                    item.sText = sDesc + "(" + iQty.ToString() + ")";
                                    items.Add(item);
                                }

                                // An order whose lines all have bons printed gives an empty list
                                // and ends the case without a message.
                                if (items.Count <= 0)
                                    return;

                                //Get the Permission Code from Item Settings using the Int var
                                int iPermCode = 99;

                                try
                                {
                                    iPermCode = Convert.ToInt32(_mdb.GetParam(_Item.iItemId, "iMinUserPermission_CashRegMimush_Edit"));
                                }
                                catch { }

                                // An absent parameter and a stored 0 both end at 99, so only a
                                // user level of at least 99 gets the editing dialog unless the
                                // parameter sets a lower level.
                                if (iPermCode == 0)
                                    iPermCode = 99;

                                // Users who may edit get the list dialog, which can also return
                                // Retry to change a line; other users get the plain multi-select
                                // list.
                                bool bCanEdit = (int)_Token.eUserPermission >= iPermCode;

                                bool retVal = false;
                                CListItem[] items1 = null;

                                // Both dialogs open at the cursor position, shifted 5 pixels up
                                // and left.
                                Point P = Cursor.Position;


                                if (bCanEdit)
                                {
                                    DlgTouchScreen_SelectItemFromList_Change dlg = new DlgTouchScreen_SelectItemFromList_Change(_Token, _mdb, P.X - 5, P.Y - 5);
                                    dlg.sCaption = _Token.Dictionary.Translate("Select", _Token.eLang);
                                    dlg.Lst = items;
                                    dlg.bMultiLineSelection = true;
                                    dlg.ShowDialog(this);
                                    // Retry means the user asked to change one line. The clicked
                                    // row's key gives the Adds line id, DlgChangeExtra edits that
                                    // line for today's date, and continue reloads the list with
                                    // the changes.
                                    if (dlg.DialogResult == DialogResult.Retry)
                                    {
                                        int iLastClickedIndex = dlg.iLastIndexClicked;
                                        // Split index 1 is the Adds line id packed into the key
                                        // above.
                                        iLineId = Convert.ToInt32(((CListItem)items[iLastClickedIndex]).sKey.Split(Convert.ToChar("~"))[1]);

                                        DateTime dt = DateTime.Today;
                                        if (iLineId > 0)
                                        {
                                            DlgChangeExtra dlgChangeExtra = new DlgChangeExtra(_Token, _mdb, P.X - 5, P.Y - 5, _iResItemId, iLineId, dt);
                                            dlgChangeExtra.ShowDialog(this);
                                        }
                                        continue;
                                    }
                                    // OK returns the selected rows in aRetVal. Any other result
                                    // skips the billing block, but the actions panel is still
                                    // toggled below before the return.
                                    retVal = dlg.DialogResult == DialogResult.OK;
                                    items1 = dlg.aRetVal;
                                }
                                else
                                {
                                    DlgTouchScreen_SelectItemFromList dlg = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, P.X - 5, P.Y - 5);
                                    dlg.sCaption = _Token.Dictionary.Translate("Select", _Token.eLang);
                                    dlg.Lst = items;
                                    dlg.bMultiLineSelection = true;
                                    dlg.ShowDialog(this);
                                    retVal = dlg.DialogResult == DialogResult.OK;
                                    items1 = dlg.aRetVal;
                                }


                                if (retVal)
                                {
                                    // Each selected row becomes a bill line. _iMultiply is set to
                                    // the row's quantity so the following btExtra adds that many
                                    // units. Only the first row is sent without IS_SAME_MIMUSH;
                                    // the later rows carry it, so btExtra's mimush guard lets them
                                    // through once the bill is in mimush state.
                                    foreach (var item in items1)
                                    {
                                        // Null entries in aRetVal are skipped.
                                        if (item != null)
                                        {
                                            string[] ss = item.sKey.Split(Convert.ToChar("~"));
                                            // The key fields come back in packing order; the item
                                            // id is parsed as a short.
                                            short iItemId = Convert.ToInt16(ss[0]);
                                            iLineId = Convert.ToInt32(ss[1]);
                                            iExtraId = Convert.ToInt16(ss[2]);
                                            iQty = Convert.ToInt16(ss[3]);
                                            cPrice = Convert.ToDecimal(ss[4]);

                                            _iMultiply = iQty;

                                            On_Click("btExtra;" + iExtraId.ToString() + (item == items1[0] ? "" : ";IS_SAME_MIMUSH") + ";THIS_CLICK_IS_MIMUSH");

                                            // Relies on btExtra leaving the new line selected. The
                                            // line is tied to its Adds row and priced per unit
                                            // from the order's total, so price 90 for qty 2 gives
                                            // a unit price of 45. sCouponNo gets "item-order", for
                                            // example "3-1500".
                                            CCashRegItem c1 = _CashReg_Items.GetSelecterItem;

                                            if (c1 != null)
                                            {
                                                c1.bMimushExtra = true;
                                                c1.iAddsLineId = iLineId;
                                                c1.cUnitPrice = cPrice / (decimal)iQty;
                                                c1.sCouponNo = iItemId.ToString() + '-' + iOrderId.ToString();
                                            }
                                        }
                                    }

                                    // Remembered for btPay, which does not send a mimush invoice
                                    // to the POS printer when this agent is of pickup type.
                                    _iLastMimush_AgentId = iAgentId;
                                    RefreshItemsList();

                                    // Caches the main text box element when no earlier step has
                                    // stored it.
                                    if (_tbsMain == null)
                                        _tbsMain = wbRigntBottom.Document.GetElementById("tbsMain");

                                    // Starts a new 100 ms System.Timers.Timer whose Elapsed event
                                    // runs OnTimedEvent on a thread-pool thread. Each run assigns
                                    // a fresh timer to aTimer.
                                    aTimer = new System.Timers.Timer(100);
                                    aTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
                                    aTimer.Enabled = true;
                                }

                                // Runs whether or not rows were confirmed. It toggles the actions
                                // panel this command is started from, then returns to leave the
                                // loop.
                                On_Click("btActions");

                                return;
                            }
                        }
                        else
                        {
                            // Status 0 shows the cancelled-reservation text. Any other status,
                            // including an order that was not found, shows message 125.
                            if (iStatus == 0)
                                CMsg.Show(this, _Token, _Token.Dictionary.Translate("ResCancelled"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            else
                                CMsg.Show(this, _Token, _mdb.Msg(125, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                    break;

                // Asks before wiping the bill; only an OK result from CMsg.Show continues.
                case "btCleanItems":
                    {
                        if (CMsg.Show(this, _Token, _Token.Dictionary.Translate("clean") + " " + _Token.Dictionary.Translate("table") + ", " + _Token.Dictionary.Translate("continue"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.OK)
                            return;

                        // Deletes line by line through btDelLine so fixed-menu, credit-dish and
                        // fire bookkeeping is undone for each line, then clears whatever remains.
                        // A line btDelLine keeps (a fixed-menu son of extra type goes with its
                        // menu) moves the focus on to the active line before it.
                        while (_CashReg_Items.iFocusItemIndex >= 0)
                        {
                            CCashRegItem cLine = _CashReg_Items.GetSelecterItem;
                            // btDelLine works on the focused line, so the focus index set by the
                            // loop decides which line is removed next.
                            On_Click("btDelLine");
                            // cLine was captured before the delete, so its bActive tells whether
                            // the line survived. The do-while moves back at least one step and
                            // skips inactive lines; reaching -1 ends the outer loop.
                            if (cLine.bActive)
                                do _CashReg_Items.iFocusItemIndex--; while (_CashReg_Items.iFocusItemIndex >= 0 && !_CashReg_Items.GetSelecterItem.bActive);
                        }
                        // Clear drops everything left, including inactive lines and any line that
                        // btDelLine kept.
                        _CashReg_Items.Clear();

                        // Activity timings collected for this bill are discarded along with it.
                        _Timings = null;

                        // Reopens the actions panel only for a bare click with no arguments.
                        if (aArgs.Length == 1)
                            On_Click("btActions;3");

                        RefreshItemsList();
                    }
                    break;

                // Applies one percentage to every active line by focusing each line in turn and
                // running btDiscount_FromBulkDiscount. That case checks permission again and skips
                // credit dishes, prepaid meals, fixed-menu sons and coupons. Focus ends on the
                // last line of the list.
                case "btBulkDiscount":
                    {
                        // In mimush state, or without the ChangeDiscount permission, break ends
                        // the case with nothing changed and without reopening the actions panel.
                        if (IsMimush() || !CheckPermmission("ChangeDiscount"))
                            break;

                        decimal cDisPerCent = 0;
                        DlgCalculator dlgCalc = new DlgCalculator(eDlgDigits_t.Decimal);
                        dlgCalc.ShowDialog(this);
                        if (dlgCalc.DialogResult == DialogResult.OK)
                        {
                            cDisPerCent = dlgCalc.dResult;
                            // Zero is accepted and clears every line's discount; a negative value
                            // changes nothing.
                            if (cDisPerCent >= 0)
                            {
                                for (int iTry = 0; iTry < _CashReg_Items.lst.Count; iTry++)
                                {
                                    _CashReg_Items.iFocusItemIndex = iTry;
                                    if (_CashReg_Items.GetSelecterItem.bActive)
                                    {
                                        // The percent travels as text in aArgs[1] and is parsed
                                        // back with Convert.ToDecimal in the called case.
                                        On_Click("btDiscount_FromBulkDiscount;" + cDisPerCent.ToString());
                                    }
                                }
                            }
                        }

                        if (aArgs.Length == 1)
                            On_Click("btActions;3");
                    }
                    break;

                // Discounts the bill down to a typed total. All active lines are first reset to
                // 0%. The needed percent is then computed from the undiscounted total and applied
                // to each active line only when it is below 20.
                case "btSetTotal_Amount":
                    {
                        decimal cDisPerCent = 0;
                        decimal cAmount = 0;

                        DlgCalculator dlgCalc = new DlgCalculator(eDlgDigits_t.Decimal);
                        dlgCalc.ShowDialog(this);

                        if (dlgCalc.DialogResult == DialogResult.OK)
                        {
                            cAmount = dlgCalc.dResult;
                            // A zero or negative amount leaves every discount as it was.
                            if (cAmount > 0)
                            {
                                for (int iTry = 0; iTry < _CashReg_Items.lst.Count; iTry++)
                                {
                                    _CashReg_Items.iFocusItemIndex = iTry;
                                    if (_CashReg_Items.GetSelecterItem.bActive)
                                    {
                                        // Resetting first means cTotal below holds the
                                        // undiscounted total, so the new percentage is not
                                        // computed on top of an earlier discount.
                                        On_Click("btDiscount_FromBulkDiscount;" + "0");
                                    }

                                }

                                if (cAmount > 0 && cAmount < _CashReg_Items.cTotal)
                                {
                                    // Example: a total of 200 and a typed 170 give 100 - 17000/200
                                    // = 15%, which brings the bill to 170. A typed 150 gives 25%,
                                    // which is not applied, so the bill stays at the undiscounted
                                    // 200. A typed amount at or above the total applies nothing.
                                    cDisPerCent = 100 - ((cAmount * 100) / _CashReg_Items.cTotal);

                                    if (cDisPerCent < 20)
                                    {
                                        for (int iTry = 0; iTry < _CashReg_Items.lst.Count; iTry++)
                                        {
                                            _CashReg_Items.iFocusItemIndex = iTry;
                                            if (_CashReg_Items.GetSelecterItem.bActive)
                                            {
                                                On_Click("btDiscount_FromBulkDiscount;" + cDisPerCent.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (aArgs.Length == 1)
                            On_Click("btActions;3");
                    }
                    break;

                // The drawer is opened by whatever handles the OpenDrawer event on the token's
                // general event object.
                case "btOpenDrawer":
                    {
                        _Token.GeneralEvent.RaiseEvent("OpenDrawer", "");
                        if (aArgs.Length == 1)
                            On_Click("btActions;2");
                    }
                    break;

                // Setting DialogResult closes a form shown with ShowDialog and returns Cancel to
                // its caller.
                case "btCancel":
                    {
                        DialogResult = DialogResult.Cancel;
                    }
                    break;

                // Paid out runs only when no invoice is pending, a state the pre-pass above may
                // just have reached; otherwise message 4 is shown. The register number is read
                // here from the iCashRegistrNo parameter, and is 0 when absent or not a number.
                case "btPaidOut":
                    {
                        if (_iLastCreated_InvoiceInternalKey == 0)
                        {
                            short iCashRegistrNo = 0;
                            try
                            {
                                iCashRegistrNo = Convert.ToInt16(_mdb.GetParam("iCashRegistrNo"));
                            }
                            catch { }

                            if (cwsrv == null)
                                cwsrv = new CWebService(_Token);

                            CCashRegActions.PaidOut(_Token, _mdb, cwsrv, iCashRegistrNo);
                        }
                        else
                        {
                            CMsg.Show(this, _Token, _mdb.Msg(4, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        break;
                    }

                // Beginning of day uses the form's _iCashRegistrNo, then toggles the actions
                // panel.
                case "btCashRegisterBOD":
                    {
                        if (cwsrv == null)
                            cwsrv = new CWebService(_Token);

                        CCashRegActions.BOD(this, _Token, _mdb, cwsrv, _iCashRegistrNo);
                        On_Click("btActions");
                        break;
                    }

                // End of day needs the pending invoice settled. After the pre-pass, a key still
                // set in online mode gets one more replication attempt. A key still above zero
                // after that blocks with message 4.
                case "btCashRegisterEOD":
                    {
                        if (_iLastCreated_InvoiceInternalKey > 0 && _Token.eAppMode == AppMode.OnLine)
                        {
                            if (CDoRepl.ReplOnDiferentThread(_Token))
                                _iLastCreated_InvoiceInternalKey = 0;
                        }

                        if (_iLastCreated_InvoiceInternalKey == 0)
                        {
                            // The confirmation text names the register (register 2 gives "... :
                            // 2"), then adds the EOD label and message 235. Only an OK answer runs
                            // EOD.
                            string sMsg = _Token.Dictionary.Translate("CashRegister", _Token.eLang) + (" " + _Token.Dictionary.Translate("No.", _Token.eLang) + ": " + _iCashRegistrNo.ToString());

                            sMsg += "\n" + _Token.Dictionary.Translate("EOD", _Token.eLang) + ".";
                            sMsg += "\n" + _mdb.Msg(235, _Token.eLang);

                            if (CMsg.Show(this, _Token, sMsg, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                            {
                                if (cwsrv == null)
                                    cwsrv = new CWebService(_Token);

                                CCashRegActions.EOD(_Token, _mdb, cwsrv, _iCashRegistrNo);
                            }
                        }
                        else
                        {
                            CMsg.Show(this, _Token, _mdb.Msg(4, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }

                        // Toggles the actions panel in every outcome of this case.
                        On_Click("btActions");

                        break;
                    }

                // Reprints the last Z report. The printer type comes from parameters: POS printer
                // when bPosPrinter is "True", otherwise narrow print when bCashRegisterNarrowPrint
                // is "True".
                case "btLastCashRegEOD":
                    {
                        bool bNarrow = false;
                        bool bPosPrinter = _mdb.GetParam("bPosPrinter") == true.ToString();

                        if (!bPosPrinter)
                            bNarrow = _mdb.GetParam("bCashRegisterNarrowPrint") == true.ToString();

                        CCashRegHistory_sValue2Ints_1Decimal c1 = new CCashRegHistory_sValue2Ints_1Decimal();
                        // Looks up the last Closure history row for this register. An end key of 0
                        // means no closure is recorded, and nothing is printed.
                        c1.FillLastAction(new CDBInterface(_mdb), _Item.iInvoiceItemId, _iCashRegistrNo, eCashRegHistory_ActionType_t.Closure);

                        // The event arguments are register;narrow;pos;PrintOnly, with empty fields
                        // for false flags. For example, register 2 on a narrow non-POS printer
                        // gives "2;bNarrow;;PrintOnly".
                        if (c1.iInvoiceInternalKey_End > 0)
                            _Token.GeneralEvent.RaiseEvent("CashRegRptZ", _iCashRegistrNo.ToString() + ";" + (bNarrow ? "bNarrow" : "") + ";" + (bPosPrinter ? "PosPrinter" : "") + ";PrintOnly");

                        On_Click("btActions");
                    }
                    break;

                // Reprints the last paid-out slip, found through the last PaidOut history row.
                // Only a row with a positive invoice key raises the print event, which receives
                // the history line id first.
                case "btLastPaidOut":
                    {
                        bool bNarrow = false;
                        bool bPosPrinter = _mdb.GetParam("bPosPrinter") == true.ToString();

                        if (!bPosPrinter)
                            bNarrow = _mdb.GetParam("bCashRegisterNarrowPrint") == true.ToString();

                        CCashRegHistory_sValue1Int1Decimal c1 = new CCashRegHistory_sValue1Int1Decimal();
                        c1.FillLastAction(new CDBInterface(_mdb), _Item.iInvoiceItemId, _iCashRegistrNo, eCashRegHistory_ActionType_t.PaidOut);

                        if (c1.iInvoiceInternalKey > 0)
                            _Token.GeneralEvent.RaiseEvent("CashRegPaidOut_SpecificLine2", c1._iLineId.ToString() + ";" + _iCashRegistrNo.ToString() + ";" + (bNarrow ? "bNarrow" : "") + ";" + (bPosPrinter ? "PosPrinter" : "") + ";PrintOnly");

                        On_Click("btActions");
                    }
                    break;

                // Uses the same printer selection and Closure lookup as the Z reprint, but raises
                // CashRegRptX without the PrintOnly flag.
                case "btLastRptX":
                    {
                        bool bNarrow = false;
                        bool bPosPrinter = _mdb.GetParam("bPosPrinter") == true.ToString();

                        if (!bPosPrinter)
                            bNarrow = _mdb.GetParam("bCashRegisterNarrowPrint") == true.ToString();

                        CCashRegHistory_sValue2Ints_1Decimal c1 = new CCashRegHistory_sValue2Ints_1Decimal();
                        c1.FillLastAction(new CDBInterface(_mdb), _Item.iInvoiceItemId, _iCashRegistrNo, eCashRegHistory_ActionType_t.Closure);

                        if (c1.iInvoiceInternalKey_End > 0)
                            _Token.GeneralEvent.RaiseEvent("CashRegRptX", _iCashRegistrNo.ToString() + ";" + (bNarrow ? "bNarrow" : "") + ";" + (bPosPrinter ? "PosPrinter" : ""));

                        On_Click("btActions");
                    }
                    break;

                // When bit 2 of the clerk-permission mask is set, every user may print; otherwise
                // a level above 5 is needed. The last invoice is the highest internal key for this
                // register within the invoice item, sent as "invoiceItemId;key" to the
                // btPrintInvoice event.
                case "btPrintLastInvoice":
                    {
                        OkToGo = true;

                        int iCashRegClerkPermissions = -1;

                        try
                        {
                            iCashRegClerkPermissions = Convert.ToInt32(_mdb.GetParam(_Token.iInvoiceItemId, "iCashRegClerkPermissions"));
                        }
                        catch { }

                        if (iCashRegClerkPermissions >= 0 && (iCashRegClerkPermissions & 2) == 0)
                        {

                            OkToGo = (int)_Token.eUserPermission > 5;

                            if (!OkToGo)
                                CMsg.Show(this, _Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        if (!OkToGo)
                            return;

                        int iLastInvoiceKey = 0;

                        sSQL = string.Format("select max(iInvoiceInternalKey) from InvoiceHeader where iItemId= {0} and iCashRegistrNo = {1}", _Token.Item.iInvoiceItemId, _iCashRegistrNo);
                        iLastInvoiceKey = _mdb.ExecuteIntScalar(sSQL);

                        _Token.GeneralEvent.RaiseEvent("btPrintInvoice", _Token.Item.iInvoiceItemId.ToString() + ";" + iLastInvoiceKey.ToString());
                        On_Click("btActions");
                    }
                    break;

                // Bit 8 of the clerk-permission mask gates this report in the same way. The report
                // itself is requested by raising RptEZCredit with the argument "0".
                case "btRptCCClear":
                    {
                        OkToGo = true;

                        int iCashRegClerkPermissions = -1;
                        try
                        {
                            iCashRegClerkPermissions = Convert.ToInt32(_mdb.GetParam(_Token.iInvoiceItemId, "iCashRegClerkPermissions"));
                        }
                        catch { }

                        if (iCashRegClerkPermissions >= 0 && (iCashRegClerkPermissions & 8) == 0)
                        {

                            OkToGo = (int)_Token.eUserPermission > 5;

                            if (!OkToGo)
                                CMsg.Show(this, _Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        if (!OkToGo)
                            return;

                        _Token.GeneralEvent.RaiseEvent("RptEZCredit", "0");
                        On_Click("btActions");
                    }
                    break;

                // Prints the X report for this register, then toggles the actions panel.
                case "btRptX":
                    {
                        CCashRegActions.RptX(_Token, _mdb, _iCashRegistrNo);

                        On_Click("btActions");
                    }
                    break;

                // Toggles the actions panel. Opening sets the header to the Actions label, swaps
                // the button image to its _Big_On variant and hides Content. Closing restores the
                // department header and the image, rebuilds the GUI and shows Content. Cases
                // started from the open panel call this at their end to close it.
                case "btActions":
                    {
                        Cursor = Cursors.WaitCursor;

                        elm = webBrowser1.Document.GetElementById("divActions");

                        webBrowser1.Document.GetElementById("Content");
                        // The result of the one-argument ShowHide decides which branch runs; true
                        // is treated as 'panel now shown'.
                        if (ShowHide("divActions"))
                        {
                            elm = webBrowser1.Document.GetElementById("sCurrDesc");
                            if (elm != null)
                                elm.InnerHtml = _Token.Dictionary.Translate("Actions");
                            elm = webBrowser1.Document.GetElementById("btActions");
                            elm.SetAttribute("src", elm.GetAttribute("src").Replace("_Big.png", "_Big_On.png"));
                            ShowHide("Content", false);
                        }
                        else
                        {
                            elm = webBrowser1.Document.GetElementById("sCurrDesc");
                            if (elm != null)
                                elm.InnerHtml = "";
                            // An _iCurrDept above -99 means a department view. Only ids above -1
                            // have a description to show, and a failed lookup leaves the header
                            // blank.
                            if (_iCurrDept > -99)
                            {
                                try
                                {
                                    elm = webBrowser1.Document.GetElementById("sCurrDesc");
                                    elm.InnerHtml = "";
                                    if (_iCurrDept > -1)
                                        elm.InnerHtml = _lstDepts.GetDept_ByDeptId((short)_iCurrDept).sDesc;
                                }
                                catch { }
                            }

                            // This Replace reverses the opening swap, so repeated toggles keep the
                            // image name consistent.
                            elm = webBrowser1.Document.GetElementById("btActions");
                            elm.SetAttribute("src", elm.GetAttribute("src").Replace("_Big_On.png", "_Big.png"));
                            LoagGui();
                            ShowHide("Content", true);
                        }

                        // The line-actions panel is hidden whichever way the toggle went.
                        ShowHide("divLineActions", false);
                    }
                    break;

                // Switches between a tax invoice and an invoice-receipt. When bit 4 of the
                // clerk-permission mask is set, any user may switch; otherwise a level above 5 is
                // needed. RoomCharge counts as the receipt side, so it switches to Invoice as
                // well.
                case "btChangeToInvoice":
                    {
                        OkToGo = true;

                        int iCashRegClerkPermissions = -1;

                        try
                        {
                            iCashRegClerkPermissions = Convert.ToInt32(_mdb.GetParam(_Token.iInvoiceItemId, "iCashRegClerkPermissions"));
                        }
                        catch { }

                        if (iCashRegClerkPermissions >= 0 && (iCashRegClerkPermissions & 4) == 0)
                        {

                            OkToGo = (int)_Token.eUserPermission > 5;

                            if (!OkToGo)
                                CMsg.Show(this, _Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        if (!OkToGo)
                            return;

                        if (_eInvoiceType == eInvoiceType_t.InvoiceReciept || _eInvoiceType == eInvoiceType_t.RoomCharge)
                        {
                            // Leaving room charge with a room line selected runs btSelectRoom
                            // first.
                            if (_eInvoiceType == eInvoiceType_t.RoomCharge && _RoomChargeInfo != null && _RoomChargeInfo.iReservationsLineId > 0)
                                On_Click("btSelectRoom");

                            // Invoice mode relabels the pay button to 'Create Invoice', hides its
                            // second label and sets the action label to offer the invoice-receipt
                            // again. Each element is changed only if the page has it.
                            _eInvoiceType = eInvoiceType_t.Invoice;
                            elm = wbItemsList.Document.GetElementById("btPay");
                            if (elm != null)
                                elm.SetAttribute("title", _Token.Dictionary.Translate("Create", _Token.eLang));

                            elm = wbItemsList.Document.GetElementById("lblbtPay");
                            if (elm != null)
                                elm.InnerHtml = _Token.Dictionary.Translate("Create", _Token.eLang) + "<br/>" + _Token.Dictionary.Translate("Invoice", _Token.eLang);

                            elm = wbItemsList.Document.GetElementById("lblbtPay2");
                            if (elm != null)
                                wbItemsList.Document.InvokeScript("Hide", new string[] { "lblbtPay2" });

                            elm = webBrowser1.Document.GetElementById("lblChangeToInvoice");
                            if (elm != null)
                                elm.InnerHtml = _Token.Dictionary.Translate("Change", _Token.eLang) + " " + _Token.Dictionary.Translate("to", _Token.eLang) + " " +
                                    _Token.Dictionary.Translate("InvoiceReceipt2", _Token.eLang);
                        }
                        else
                        {
                            // Receipt mode restores the Pay label, shows the second label and sets
                            // the action label to offer the tax invoice.
                            _eInvoiceType = eInvoiceType_t.InvoiceReciept;
                            elm = wbItemsList.Document.GetElementById("btPay");
                            if (elm != null)
                                elm.SetAttribute("title", _Token.Dictionary.Translate("Pay", _Token.eLang));

                            elm = wbItemsList.Document.GetElementById("lblbtPay");
                            if (elm != null)
                                elm.InnerHtml = _Token.Dictionary.Translate("Pay", _Token.eLang);

                            elm = wbItemsList.Document.GetElementById("lblbtPay2");
                            if (elm != null)
                                wbItemsList.Document.InvokeScript("Show", new string[] { "lblbtPay2" });

                            elm = webBrowser1.Document.GetElementById("lblChangeToInvoice");
                            if (elm != null)
                                elm.InnerHtml = _Token.Dictionary.Translate("Change", _Token.eLang) + " " + _Token.Dictionary.Translate("to", _Token.eLang) + " " +
                                    _Token.Dictionary.Translate("Invoice", _Token.eLang);
                        }

                        // Closes the actions panel the switch was made from.
                        On_Click("btActions");
                    }
                    break;

                // Checkout. btPay, btChargeRoom and btCreateDelivery share this path; only
                // btCreateDelivery is told apart, through the pay mode, while room charging
                // depends on the form type. The stages are: register-open check, earlier payments,
                // need for an invoice, walk-in client checks, pay mode, delivery client or coupons
                // and payment, room posting, invoice build and save, reservation and slips,
                // verification and printing, bill reset, bons, and a POS copy.
                case "btPay":
                case "btChargeRoom":
                case "btCreateDelivery":
                    {
                        #region Check OpenClosePos
                        // sFunc names the current stage so that each catch logs where it failed.
                        string sFunc = "";

                        sFunc = "Check ChashReg Open";


                        try
                        {
                            // When bCashRegMustBeOpen is "True", the latest CashRegisterHistory
                            // row for this register must not be a Closure; if it is, message 461
                            // is shown and checkout stops. A failure here is logged and clears
                            // OkToGo. OkToGo is set back to true before the invoice is built, so
                            // the failure does not stop checkout.
                            string sMustBeOpen = _mdb.GetParam(_Token.iInvoiceItemId, "bCashRegMustBeOpen");
                            if (sMustBeOpen == true.ToString())
                            {

                                sSQL = string.Format("select max(iLineId) from CashRegisterHistory where iItemId= {0} and iCashRegisterNo = {1}", _Token.Item.iInvoiceItemId, _iCashRegistrNo);
                                int iLineId = _mdb.ExecuteIntScalar(sSQL);

                                CCashRegHistory_sValue2Ints_1Decimal c1 = new CCashRegHistory_sValue2Ints_1Decimal();
                                c1.FillByLineId(new CDBInterface(_mdb), _Item.iInvoiceItemId, _iCashRegistrNo, iLineId);

                                if (c1._eActionType == eCashRegHistory_ActionType_t.Closure)
                                {
                                    CMsg.Show(this, _Token, _mdb.Msg(461, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                    return;
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            CLogger.LogErr("CashRegister." + sFunc, ex);
                            OkToGo = false;
                        }

                        #endregion Check OpenClosePos

                        // Created only in Pay and ChargeRoom_And_Pay modes. These are also the
                        // only modes whose change display reads it.
                        CashRegister_PayDialog payDlg = null;
                        decimal cAlreadyPaid = 0;

                        bool bHasCredit = false;
                        bool bHasActivity = false;
                        bool bNeedClient = false;
                        int iClientIdFromWalk = 0;
                        string sClientName = "";
                        string sClientTel = "";
                        CExtra extra;
                        CInvoiceOffLine invDupl = null;
                        eLang_t eLang = _Token.eLang;
                        // Set by the POS printer stage and passed on to the later POS print of the
                        // duplicate invoice.
                        bool bPosPrn_IsAsync = false;

                        // A refund left from a previous checkout is reset here. The credit
                        // question below can set Refund again for this bill.
                        if (_eInvoiceType == eInvoiceType_t.Refund)
                            _eInvoiceType = eInvoiceType_t.InvoiceReciept;

                        Refresh_CashRegisterNo();

                        // Handles earlier partial payments. Message 2000 shows the amount in place
                        // of XXX, formatted with N2 (for example "150.00"). OK drops the old
                        // tender lines so payment starts over. Otherwise the lines are kept and
                        // handed to the pay dialog, unless they already exceed the bill; then
                        // message 2005 stops checkout.
                        if (_CashReg_Items.cAlreadyPaid > 0)
                        {
                            string sMsg = _mdb.Msg(2000, _Token.eLang);
                            if (CMsg.Show(this, _Token, sMsg.Replace("XXX", _CashReg_Items.cAlreadyPaid.ToString("N2")), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                            {
                                _CashReg_Items.lstPaid_TenderLines.Clear();
                            }
                            else if (_CashReg_Items.cAlreadyPaid > _CashReg_Items.cTotal)
                            {
                                sMsg = _mdb.Msg(2005, _Token.eLang);
                                CMsg.Show(this, _Token, sMsg.Replace("XXX", _CashReg_Items.cAlreadyPaid.ToString("N2")), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                return;
                            }
                        }

                        // An invoice is needed for a positive total. It is also needed for a zero
                        // total when the bill has coupons and iTotal is above zero.
                        bool bCreateInvoice = _CashReg_Items.cTotal > 0 || (_CashReg_Items.bHasCoupons && _CashReg_Items.cTotal == 0 && _CashReg_Items.iTotal > 0);

                        // Check Z inv
                        if (!bCreateInvoice && _CashReg_Items.cTotal == 0 && _eInvoiceType == eInvoiceType_t.InvoiceReciept)
                        {
                            // A zero-total receipt is also allowed when bChashReg_ZeroInv is
                            // "True".
                            string sParam = _mdb.GetParam(_Token.iInvoiceItemId, "bChashReg_ZeroInv");
                            if (sParam == true.ToString())
                                bCreateInvoice = true;
                        }

                        #region Check Credit
                        // Reaching here with a non-zero total and no invoice means the total is
                        // negative, because any positive total already set bCreateInvoice.
                        // Confirming turns the bill into a Refund; declining leaves nothing to
                        // save.
                        if (!bCreateInvoice && _CashReg_Items.iCount != 0 && _CashReg_Items.cTotal != 0 && _eInvoiceType == eInvoiceType_t.InvoiceReciept)
                        {
                            // The label goes through Translate twice: first the key, then its
                            // translated text.
                            string sCredit = _Token.Dictionary.Translate(_Token.Dictionary.Translate("Credit", _Token.eLang), _Token.eLang) + "!\n" + _mdb.Msg(235, _Token.eLang);
                            if (CMsg.Show(this, _Token, sCredit, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                            {
                                bCreateInvoice = true;
                                _eInvoiceType = eInvoiceType_t.Refund;
                            }
                        }
                        #endregion Check Credit
                        // Without an invoice, none of the checkout stages run; only
                        // ShowAlreadyPaid is refreshed at the very end.
                        if (bCreateInvoice)
                        {
                            // Walk In Costumer Case
                            if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                            {
                                #region check if have credit and no client
                                // Walk-in only. A line debited to a client account or as credit
                                // needs a real client; with none selected, checkout stops with a
                                // 'Client Mandatory' message. Refunds skip this scan, and inactive
                                // lines, mimush lines and lines with zero or negative quantity are
                                // ignored.
                                sFunc = "Step 2";

                                try
                                {
                                    for (int iTry = 0; !bHasCredit && iTry < _CashReg_Items.lst.Count && _eInvoiceType != eInvoiceType_t.Refund; iTry++)
                                    {
                                        CCashRegItem c1 = _CashReg_Items.lst[iTry];
                                        if (c1.bActive && !c1.bMimushExtra && c1.iQty > 0)
                                        {
                                            extra = _lstExtras.GetExtraBy_iExtraId(c1.iExtraId);
                                            if (extra.eDebitType == eDebitType_t.ClientAccount || extra.eDebitType == eDebitType_t.Credit)
                                            {
                                                bHasCredit = true;
                                                bNeedClient = true;
                                            }
                                        }
                                    }

                                    if (bHasCredit && _Client.iClientId == 0)
                                    {
                                        CMsg.Show(this, _Token,
                                            _Token.Dictionary.Translate("Client") + " " + _Token.Dictionary.Translate("Mandatory"),
                                            MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CLogger.LogErr("CashRegister." + sFunc, ex);
                                    OkToGo = false;
                                }

                                #endregion check if have credit and no client

                                #region check Activities
                                sFunc = "Step 4";

                                try
                                {
                                    // Activity lines need a client too, for the reservation
                                    // created after saving. With none selected, the first bill
                                    // line that has a client id, active or not, supplies it.
                                    // Failing that, the clerk types a name and then a phone
                                    // number, the phone on an eLang_t.Esh keyboard. Cancelling the
                                    // name skips the phone, and checkout continues with both
                                    // empty.
                                    for (int iTry = 0; !bHasActivity && iTry < _CashReg_Items.lst.Count && _eInvoiceType != eInvoiceType_t.Refund; iTry++)
                                    {
                                        CCashRegItem c1 = _CashReg_Items.lst[iTry];
                                        if (c1.bActive && !c1.bMimushExtra && c1.iQty > 0)
                                        {
                                            extra = _lstExtras.GetExtraBy_iExtraId(c1.iExtraId);
                                            if (extra.bIsActivity)
                                            {
                                                bHasActivity = true;
                                            }
                                        }
                                    }

                                    if (bHasActivity)
                                    {
                                        bNeedClient = true;
                                        if (_Client.iClientId == 0)
                                        {
                                            for (int iTry = 0; iTry < _CashReg_Items.lst.Count; iTry++)
                                            {
                                                CCashRegItem c1 = _CashReg_Items.lst[iTry];
                                                if (c1.iClientId > 0)
                                                {
                                                    _Client.iClientId = c1.iClientId;
                                                    break;
                                                }
                                            }
                                        }

                                        if (_Client.iClientId == 0)
                                        {
                                            DlgKeyboard dlg = new DlgKeyboard(_Token);
                                            dlg.Instructions = _Token.Dictionary.Translate("ClientName", _Token.eLang);
                                            dlg.ShowDialog(this);
                                            if (dlg.DialogResult == DialogResult.OK)
                                            {
                                                sClientName = dlg.sResult;
                                                dlg = new DlgKeyboard(_Token);
                                                dlg.Instructions = _Token.Dictionary.Translate("Tel", _Token.eLang);
                                                dlg.eLang = eLang_t.Esh;
                                                dlg.ShowDialog(this);
                                                if (dlg.DialogResult == DialogResult.OK)
                                                    sClientTel = dlg.sResult;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CLogger.LogErr("CashRegister." + sFunc, ex);
                                    OkToGo = false;
                                }

                                #endregion check Activities
                            }

                            // Pay is the default; delivery, reservation-only and lobby-bar
                            // settings change it below.
                            ePayMode_t ePayMode = ePayMode_t.Pay;

                            #region Ask Pay/Charge Room/Create Drlivery Credit
                            sFunc = "Step 6";
                            try
                            {
                                if (aArgs[0] == "btCreateDelivery")
                                    ePayMode = ePayMode_t.Pay_Credit_Delivery;

                                // A reservation-only register skips payment whatever button was
                                // pressed, overriding the delivery choice set just above.
                                if (_bCashReg_For_Reservation_Only)
                                    ePayMode = ePayMode_t.Skip_Pay;
                                else
                                {
                                    // Lobby-bar checkout charges the room. With
                                    // bCashReg_OnRoomCharge_AskPay true, the clerk picks charge
                                    // room (key "1") or pay now (key "2"). Pay now becomes
                                    // ChargeRoom_And_Pay with an invoice-receipt, a key that
                                    // cannot be parsed counts as 1, and cancelling ends checkout.
                                    if (_CashRegisterFormType == eCashRegisterForm_t.LobbyBar)
                                    {
                                        bool bOnRoomCharge_AskPay = false;
                                        // An absent or non-boolean parameter stays false, so the
                                        // room is charged without asking.
                                        try { bOnRoomCharge_AskPay = Convert.ToBoolean(_mdb.GetParam(_Item.iItemId, "bCashReg_OnRoomCharge_AskPay")); } catch { }

                                        if (bOnRoomCharge_AskPay)
                                        {
                                            ArrayList items = new ArrayList();

                                            CListItem item = new CListItem();
                                            item.sKey = "1";
                                            item.sText = _Token.Dictionary.Translate("charge", _Token.eLang) + " " + _Token.Dictionary.Translate("Room", _Token.eLang);
                                            items.Add(item);

                                            item = new CListItem();
                                            item.sKey = "2";
                                            item.sText = _Token.Dictionary.Translate("Pay", _Token.eLang) + " " + _Token.Dictionary.Translate("now", _Token.eLang);
                                            items.Add(item);

                                            Point P = Cursor.Position;

                                            DlgTouchScreen_SelectItemFromList dlg = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, P.X - 5, P.Y - 5);
                                            dlg.sCaption = _Token.Dictionary.Translate("select", _Token.eLang);
                                            dlg.Lst = items;
                                            dlg.ShowDialog(this);

                                            int id = 0;
                                            ePayMode = ePayMode_t.ChargeRoom;
                                            if (dlg.DialogResult == DialogResult.OK)
                                            {
                                                try { id = Convert.ToInt32(((CListItem)dlg.RetVal).sKey); }
                                                catch { id = 1; }

                                                if (id == 2)
                                                {
                                                    ePayMode = ePayMode_t.ChargeRoom_And_Pay;
                                                    _eInvoiceType = eInvoiceType_t.InvoiceReciept;
                                                }
                                            }
                                            else
                                                return;
                                        }
                                        else
                                            ePayMode = ePayMode_t.ChargeRoom;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                CLogger.LogErr("CashRegister." + sFunc, ex);
                                OkToGo = false;
                            }
                            #endregion Ask Pay/Charge Room/Create Drlivery Credit

                            // The payment stage runs for Pay, ChargeRoom_And_Pay and delivery.
                            // Mimush bills, reservation-only registers and plain room charges skip
                            // it.
                            if (!IsMimush() && ePayMode != ePayMode_t.Skip_Pay && ePayMode != ePayMode_t.ChargeRoom)
                            {
                                #region Check Client (If ePayMode == Pay_Credit_Delivery)
                                // Delivery on credit needs a client. The typed number is matched
                                // as text against Clients.sId in the parent item, so 123 looks up
                                // sId '123'. Exactly one match is confirmed by name, and several
                                // matches show message 433. If there is still no client, the
                                // client list opens. Ending with no client means nothing is saved,
                                // because the save condition needs a client for delivery.
                                if (ePayMode == ePayMode_t.Pay_Credit_Delivery)
                                {
                                    if (_Client.iClientId == 0)
                                    {
                                        sFunc = "Need Client";

                                        try
                                        {
                                            int iClientId = 0;
                                            DlgCalculator dlgCalc = new DlgCalculator(eDlgDigits_t.Integer);
                                            dlgCalc.Text = _Token.Dictionary.Translate("ID");
                                            dlgCalc.Name = dlgCalc.Text;
                                            dlgCalc.ShowDialog(this);
                                            if (dlgCalc.DialogResult == DialogResult.OK)
                                            {
                                                try
                                                {
                                                    iClientId = dlgCalc.iResult;
                                                }
                                                catch { }

                                                if (iClientId > 0)
                                                {
                                                    sSQL = string.Format("select iClientId, sFullName from Clients where iItemId = {0} and sId = '{1}'", _Token.iParentItemId, iClientId.ToString());
                                                    DataSet ds = _mdb.ds(sSQL);
                                                    if (ds.Tables[0].Rows.Count > 0)
                                                    {
                                                        if (ds.Tables[0].Rows.Count > 1)
                                                            CMsg.Show(this, _Token, _mdb.Msg(433, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                                        else
                                                        {
                                                            if (CMsg.Show(this, _Token, ds.Tables[0].Rows[0]["sFullName"].ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                                                                _Client.iClientId = Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);
                                                        }
                                                    }
                                                }
                                            }

                                            if (_Client.iClientId == 0)
                                            {
                                                int iCustNo = 0;
                                                frmList dlg = new frmList(_Token, _mdb);
                                                dlg.Title = _Token.Dictionary.Translate("ClientsList", _Token.eLang);
                                                dlg.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");

                                                // The list query is the first '~' section of
                                                // ClientList_Like, with @iItemId set to the token's
                                                // item.
                                                sSQL = _mdb.SQLQuery("ClientList_Like");
                                                sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
                                                sSQL = sSQL.Split(Convert.ToChar("~"))[0];

                                                dlg.sSQL = sSQL;
                                                dlg.sFindWord = "";

                                                dlg.ShowDialog(this);
                                                if (dlg.DialogResult == DialogResult.OK)
                                                {
                                                    try
                                                    {
                                                        iCustNo = Convert.ToInt32(dlg.sRetVal);
                                                    }
                                                    catch
                                                    {
                                                        iCustNo = 0;
                                                    }
                                                }

                                                if (iCustNo > 0)
                                                {
                                                    _Client.iClientId = iCustNo;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            CLogger.LogErr("CashRegister." + sFunc, ex);
                                            OkToGo = false;
                                        }
                                    }
                                }
                                #endregion Check Client
                                else
                                {
                                    #region Coupons
                                    sFunc = "Pay";

                                    // Coupons. This dialog instance is used only for company
                                    // lookups; a new one is shown below. Each active coupon line
                                    // is tagged with its company (0 when the lookup fails) and
                                    // turned into a Coupon entry, which uses the full barcode as
                                    // its number when one is present.
                                    RegCouponRecieving dlg = new RegCouponRecieving(_Token, _mdb, _iResItemId);
                                    List<Coupon> lstCoupons = new List<Coupon>();
                                    bool bNeedToRegisterOneCoupon = false;
                                    for (short i1 = 0; i1 < _CashReg_Items.lst.Count; i1++)
                                    {
                                        CCashRegItem item = _CashReg_Items.lst[i1];
                                        if (item.bCoupon && item.bActive)
                                        {
                                            GalvaRix.Coupon.CouponUse newUse = null;
                                            string barcode = item.sCouponNo;
                                            int iCouponCompany = 0;
                                            try { iCouponCompany = dlg.CouponToCompany(item.iCouponId); } catch { }
                                            item.Company = iCouponCompany;

                                            // The three company values handled by name always set
                                            // the registration flag, even without a full barcode.
                                            // Any other company sets it only when a full barcode
                                            // exists and the dialog's validity check on the use
                                            // barcode passes. A failing line is skipped by
                                            // continue and gets no Coupon entry.
                                            switch (iCouponCompany)
                                            {
                                                case (int)eExternalCouponCompanies.Ilan:
                                                    if (!string.IsNullOrEmpty(item.FullBarcode))
                                                    {
                                                        barcode = item.FullBarcode;
                                                        newUse = new GalvaRix.Coupon.CouponUse
                                                        {
                                                            FullBarcode = item.FullBarcode,
                                                            UseBarcode = item.UseBarcode
                                                        };
                                                    }
                                                    bNeedToRegisterOneCoupon = true;
                                                    break;
                                                case (int)eExternalCouponCompanies.newIsrael:
                                                    if (!string.IsNullOrEmpty(item.FullBarcode))
                                                    {
                                                        barcode = item.FullBarcode;
                                                        newUse = new GalvaRix.Coupon.CouponUse
                                                        {
                                                            FullBarcode = item.FullBarcode
                                                        };
                                                    }
                                                    bNeedToRegisterOneCoupon = true;
                                                    break;
                                                case (int)eExternalCouponCompanies.MidaLia:
                                                    if (!string.IsNullOrEmpty(item.FullBarcode))
                                                    {
                                                        barcode = item.FullBarcode;
                                                        newUse = new GalvaRix.Coupon.CouponUse
                                                        {
                                                            FullBarcode = item.FullBarcode,
                                                            Price = item.cUnitPrice.ToString(),
                                                            Quantity = item.CouponQty,
                                                            UseBarcode = item.UseBarcode
                                                        };
                                                    }
                                                    bNeedToRegisterOneCoupon = true;
                                                    break;
                                                default:
                                                    if (!string.IsNullOrEmpty(item.FullBarcode))
                                                    {
                                                        // int.Parse needs a numeric UseBarcode. The continue
                                                        // here moves to the next bill line, not just out of
                                                        // the switch.
                                                        if (!dlg.ValidMidaLiaCoupon(_Token.iItemId, int.Parse(item.UseBarcode)))
                                                            continue;

                                                        bNeedToRegisterOneCoupon = true;
                                                        barcode = item.FullBarcode;

                                                        newUse = new GalvaRix.Coupon.CouponUse
                                                        {
                                                            FullBarcode = item.FullBarcode,
                                                            UseBarcode = item.UseBarcode
                                                        };
                                                    }
                                                    break;
                                            }

                                            // Index records the bill position so registration
                                            // results can be written back to the right line. A
                                            // line without its own coupon item id takes the last
                                            // scanned coupon item id.
                                            lstCoupons.Add(new Coupon
                                            {
                                                bCouponRecieved = item.bCouponRecieved,
                                                iCouponId = item.iCouponId,
                                                iCouponItemId = item.iCouponItemId > 0 ? item.iCouponItemId : _iLastCouponItemId,
                                                iLineCounter = 0,
                                                iLineId = 0,
                                                Room0_Extra1 = string.Empty,
                                                sCouponNo = barcode,
                                                sDesc = item.sDesc,
                                                Index = i1,
                                                Qty = item.iQty,
                                                Price = item.cUnitPrice,
                                                Use = newUse
                                            });
                                        }
                                    }
                                    // The dialog is shown only when some coupon needs
                                    // registration. Its results are copied back line by line, and
                                    // one unregistered coupon stops checkout before any payment.
                                    if (bNeedToRegisterOneCoupon && lstCoupons.Count > 0)
                                    {
                                        dlg = new RegCouponRecieving(_Token, _mdb, _iResItemId);
                                        dlg.Coupons = lstCoupons;
                                        dlg.ShowDialog(this);

                                        bool bAllRegistered = true;
                                        for (int i = 0; i < lstCoupons.Count; i++)
                                        {
                                            _CashReg_Items.lst[lstCoupons[i].Index].bCouponRecieved = lstCoupons[i].bCouponRecieved;
                                            _CashReg_Items.lst[lstCoupons[i].Index].iCouponId = lstCoupons[i].iCouponId;
                                            _CashReg_Items.lst[lstCoupons[i].Index].sCouponNo = lstCoupons[i].sCouponNo;

                                            // AND-accumulates over all coupons, so a single false
                                            // makes the whole result false.
                                            bAllRegistered &= lstCoupons[i].bCouponRecieved;
                                        }

                                        if (!bAllRegistered)
                                            return;
                                    }
                                    #endregion Coupons
                                    try
                                    {
                                        // The pay dialog gets the bill total, negated for a
                                        // refund, so a credit bill of -50 asks for 50.
                                        payDlg = new CashRegister_PayDialog(_Token, _mdb, eCashRegister_PayDlg_t.Reg);
                                        cAlreadyPaid = _CashReg_Items.cAlreadyPaid;
                                        payDlg.cAmount = _CashReg_Items.cTotal * (_eInvoiceType == eInvoiceType_t.Refund ? -1 : 1);

                                        // The tender list is passed by reference, so the dialog
                                        // works on the bill's own list object.
                                        if (_CashReg_Items.lstPaid_TenderLines == null)
                                            _CashReg_Items.lstPaid_TenderLines = new ArrayList();

                                        payDlg.lstPaid_TenderLines = _CashReg_Items.lstPaid_TenderLines;

                                        if (_eInvoiceType == eInvoiceType_t.InvoiceReciept || _eInvoiceType == eInvoiceType_t.Refund)
                                        {
                                            // The dialog is shown only for a receipt or refund
                                            // with a non-zero total. For a tax invoice it is
                                            // created but never shown, so its DialogResult stays
                                            // at the default None, and the save condition relies
                                            // on the invoice alternative instead.
                                            if (_CashReg_Items.cTotal != 0)
                                            {
                                                // A card swiped before checkout is handed over once:
                                                // the field is emptied and the dialog runs in
                                                // fast-lane mode. The finally block clears both
                                                // settings on the dialog whatever happens.
                                                if (_sCCNumber_ByMagneticReader.Length > 0)
                                                {
                                                    payDlg.sCCNumber_ByMagneticReader = _sCCNumber_ByMagneticReader;
                                                    _sCCNumber_ByMagneticReader = "";
                                                    payDlg.bFastLane = true;
                                                }

                                                if (_eInvoiceType == eInvoiceType_t.Refund)
                                                    payDlg.bCreditInvoice = true;

                                                try
                                                {
                                                    payDlg.ShowDialog(this);
                                                }
                                                catch (Exception ex) { CLogger.LogErr("CashReg.PayDialog.ShowDialog", ex); }
                                                finally
                                                {
                                                    payDlg.sCCNumber_ByMagneticReader = "";
                                                    payDlg.bFastLane = false;
                                                }
                                            }
                                            // A zero-total receipt with earlier payments drops
                                            // those tender lines from both lists.
                                            if (_CashReg_Items.cTotal == 0 && cAlreadyPaid > 0 && _eInvoiceType == eInvoiceType_t.InvoiceReciept)
                                            {
                                                payDlg.lstPaid_TenderLines.Clear();
                                                _CashReg_Items.lstPaid_TenderLines.Clear();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        CLogger.LogErr("CashRegister." + sFunc, ex);
                                        OkToGo = false;
                                    }
                                }
                            }

                            // Saving goes ahead when any of these holds: a lobby-bar room charge
                            // with a reservation line or tag; the pay dialog returned OK; a
                            // zero-total receipt or refund; a tax invoice with a positive total; a
                            // mimush bill; delivery with a client; a reservation-only register. &&
                            // binds tighter than ||, so the lobby-bar group is a single
                            // alternative. Otherwise nothing is saved.
                            if (_CashRegisterFormType == eCashRegisterForm_t.LobbyBar && ePayMode == ePayMode_t.ChargeRoom && _RoomChargeInfo != null && (_RoomChargeInfo.iReservationsLineId > 0 || _RoomChargeInfo.bByTag) ||

                                ((payDlg != null && payDlg.DialogResult == DialogResult.OK) ||
                                (_eInvoiceType == eInvoiceType_t.InvoiceReciept && _CashReg_Items.cTotal == decimal.Zero) ||
                                (_eInvoiceType == eInvoiceType_t.Invoice && _CashReg_Items.cTotal > 0) ||
                                (_eInvoiceType == eInvoiceType_t.Refund && _CashReg_Items.cTotal == decimal.Zero) ||
                                (IsMimush() || ((ePayMode == ePayMode_t.Pay_Credit_Delivery && _Client.iClientId > 0) || _bCashReg_For_Reservation_Only))))
                            {
                                try
                                {
                                    // Fresh start for the save stages, so failures from the
                                    // earlier checks do not carry over.
                                    OkToGo = true;

                                    // Lobby bar: before the invoice is built, the bill's lines are
                                    // posted to the guest's reservation. Paid marks are updated
                                    // first, and the extras are added only if that succeeded.
                                    // Either failure shows message 12 and leaves OkToGo false,
                                    // which skips FillInvoice, so nothing is saved.
                                    if (!IsMimush() && _CashRegisterFormType == eCashRegisterForm_t.LobbyBar)
                                    {
                                        sFunc = "Ins To Room";
                                        try
                                        {
                                            if (_RoomChargeInfo != null)
                                            {
                                                if (_RoomChargeInfo.iReservationsLineId > 0 || _RoomChargeInfo.bByTag)
                                                {
                                                    if (_CashReg_Items != null && _CashReg_Items.lst.Count > 0)
                                                    {
                                                        List<CCashRegItem> lstCCashRegItem = _CashReg_Items.lst;

                                                        CWebService webSrv = null;
                                                        // The web service is passed only in online mode;
                                                        // offline it stays null.
                                                        if (_Token.eAppMode == AppMode.OnLine)
                                                            webSrv = new CWebService(_Token);

                                                        OkToGo = CPaidProcs.Upd_Paid_Marks(new CDBInterface(_mdb, webSrv), _Token.GetItem(_RoomChargeInfo.iItemId).iInvoiceItemId,
                                                                                                            _RoomChargeInfo.iItemId,
                                                                                                            _RoomChargeInfo.iOrderId,
                                                                                                            eResPaidMark_WhatChanged_t.RoomExtrasAdded, _RoomChargeInfo.iReservationsLineId);


                                                        if (OkToGo)
                                                            OkToGo = CMakeRes.AddExtrasToReservation(eCallerOrigion_t.CashReg, _Token, webSrv, _mdb,
                                                                                                    _RoomChargeInfo.iItemId,
                                                                                                    _RoomChargeInfo.iOrderId,
                                                                                                    eOrderLineType_t.Reservation,
                                                                                                    _RoomChargeInfo.iReservationsLineId, ref lstCCashRegItem);

                                                        if (!OkToGo)
                                                        {
                                                            CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            CLogger.LogErr("CashRegister." + sFunc, ex);
                                            OkToGo = false;
                                        }
                                    }

                                    decimal cCashChangeToCustomer = 0;
                                    decimal cCashReceivedFromCustomer = 0;

                                    // The change display runs for Pay and ChargeRoom_And_Pay, the
                                    // modes that create the pay dialog. A positive change opens
                                    // DlgCashExcess modelessly with the received and change
                                    // amounts, and checkout goes on while that window is open.
                                    if (!IsMimush() && ePayMode != ePayMode_t.ChargeRoom && ePayMode != ePayMode_t.Pay_Credit_Delivery && ePayMode != ePayMode_t.Skip_Pay)
                                    {
                                        sFunc = "Show Cash Change To Customer";
                                        try
                                        {
                                            cCashChangeToCustomer = payDlg.cCashChangeToCustomer;
                                            cCashReceivedFromCustomer = payDlg.cCashReceivedFromCustomer;
                                            if (cCashChangeToCustomer > 0)
                                            {
                                                try
                                                {
                                                    DlgCashExcess ce = new DlgCashExcess(_Token, cCashReceivedFromCustomer, cCashChangeToCustomer);
                                                    ce.Show();
                                                    ce.Refresh();
                                                    System.Threading.Thread.Sleep(10);
                                                }
                                                catch (Exception) { }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            CLogger.LogErr("CashRegister." + sFunc, ex);
                                            OkToGo = false;
                                        }
                                    }

                                    #region Create Invoice Object

                                    BCInvoice inv;

                                    // Offline invoices are written locally. Online ones get a
                                    // fresh web service, which also replaces cwsrv for the later
                                    // print and join calls.
                                    if (_Token.eAppMode == AppMode.OffLine)
                                        inv = new CInvoiceOffLine(_Token, _mdb);
                                    else
                                    {
                                        inv = new CInvoiceOnLine(_Token, _mdb);
                                        cwsrv = new CWebService(_Token);
                                        ((CInvoiceOnLine)inv).Service = cwsrv;
                                    }

                                    CItem it = _Item;

                                    // Invoice type by mode: mimush gives ResMimush, a plain room
                                    // charge gives RoomCharge, delivery and reservation-only both
                                    // give Delivery, and everything else keeps the form's current
                                    // type (ChargeRoom_And_Pay has already set InvoiceReciept).
                                    if (IsMimush())
                                        inv.InvoiceType = eInvoiceType_t.ResMimush;
                                    else if (ePayMode == ePayMode_t.ChargeRoom)
                                        inv.InvoiceType = eInvoiceType_t.RoomCharge;
                                    else if (ePayMode == ePayMode_t.Pay_Credit_Delivery)
                                        inv.InvoiceType = eInvoiceType_t.Delivery;
                                    else if (ePayMode == ePayMode_t.Skip_Pay)
                                        inv.InvoiceType = eInvoiceType_t.Delivery;
                                    else
                                        inv.InvoiceType = _eInvoiceType;

                                    // FillInvoice receives the form's _eInvoiceType rather than
                                    // the type just set on inv. It runs only when the room posting
                                    // did not fail.
                                    if (OkToGo)
                                        OkToGo = FillInvoice(it, ref inv, _eInvoiceType);

                                    int iRibbonTrackId = 0;
                                    if (OkToGo)
                                    {
                                        // Charge-and-pay binds the invoice to the reservation's
                                        // order and marks each line's base document as that
                                        // reservation.
                                        if (ePayMode == ePayMode_t.ChargeRoom_And_Pay)
                                        {
                                            inv.OrderId = _RoomChargeInfo.iOrderId;
                                            inv.bPriceWithNoVat = _RoomChargeInfo.bOrderPriceWithNoVat;
                                            for (int iLine = 0; iLine < inv.lstInvoiceLines.Count; iLine++)
                                            {
                                                GalvaRix.Invoice.CInvoiceLine invLine = inv.lstInvoiceLines[iLine];
                                                invLine.eTaxBaseDocType = eTaxBaseDocType_t.Reservation;
                                                invLine.iBaseDocId = _RoomChargeInfo.iOrderId;
                                            }

                                            // When the order is priced without VAT, gross line
                                            // prices are made net: price 117 at rate 17 gives 117
                                            // / 1.17 = 100, and the unit price is that net price
                                            // over the quantity, with a zero quantity treated as
                                            // 1. Tourist-exempt extras for a VAT-exempt client get
                                            // their VAT rate set to 0 instead.
                                            if (inv.bPriceWithNoVat)
                                            {
                                                for (int iLine = 0; iLine < inv.lstInvoiceLines.Count; iLine++)
                                                {
                                                    GalvaRix.Invoice.CInvoiceLine invLine = inv.lstInvoiceLines[iLine];
                                                    if (_lstExtras.GetExtraBy_iExtraId(invLine.iItemInternalKey).bTuristNoVat && _Client.bClientNoVat)
                                                        invLine.cVat = 0;
                                                    else
                                                    {
                                                        invLine.cPrice = invLine.cPrice / (1 + invLine.cVat / 100);
                                                        invLine.cUnitPrice = invLine.cPrice / (invLine.iQty != 0 ? invLine.iQty : 1);
                                                    }
                                                }
                                            }

                                            // For a VAT-exempt client, the invoice VAT total is
                                            // rebuilt from the lines. Exempt extras get rate 0 and
                                            // add nothing. Other lines add price × rate / 100 when
                                            // prices are net (100 at 17 adds 17), or price - price
                                            // / (1 + rate / 100) when gross (117 at 17 adds 17).
                                            // Without the exemption, the VAT total stays as
                                            // FillInvoice set it.
                                            inv.bClientNoVat = _Client.bClientNoVat;
                                            if (inv.bClientNoVat)
                                            {
                                                inv.cVat = 0;
                                                for (int iLine = 0; iLine < inv.lstInvoiceLines.Count; iLine++)
                                                {
                                                    GalvaRix.Invoice.CInvoiceLine invLine = inv.lstInvoiceLines[iLine];
                                                    if (_lstExtras.GetExtraBy_iExtraId(invLine.iItemInternalKey).bTuristNoVat)
                                                        invLine.cVat = 0;
                                                    else if (inv.bPriceWithNoVat)
                                                        inv.cVat += invLine.cPrice * (invLine.cVat / 100);
                                                    else
                                                        inv.cVat += invLine.cPrice - invLine.cPrice / (1 + invLine.cVat / 100);
                                                }
                                            }
                                        }

                                        // Room charges get no ribbon track. For all other modes,
                                        // the invoice's fixed details store the ribbon track id
                                        // plus one, while iRibbonTrackId keeps the id before the
                                        // increment for Ribbon_Log. A failure is logged and the
                                        // invoice is saved without the track id.
                                        if (ePayMode != ePayMode_t.ChargeRoom)
                                        {
                                            #region Ribbon Track
                                            try
                                            {
                                                DateTime dtS = DateTime.Now;
                                                CInvFixedDetails invFixedDetails = new CInvFixedDetails();
                                                invFixedDetails.FromString(inv.sInvFixedDetails);
                                                iRibbonTrackId = _Ribbon.iTrackId;
                                                invFixedDetails.iCashRibbonTrackId = iRibbonTrackId + 1;
                                                inv.sInvFixedDetails = invFixedDetails.ToString();
                                                TimeSpan ts = DateTime.Now - dtS;
                                            }
                                            catch (Exception ex) { CLogger.LogErr("CashReg.CashRibon1", ex); }
                                            #endregion Ribbon Track
                                        }
                                    }
                                    else
                                        CLogger.LogErr("CashReg.FillInvoice Failed");

                                    // An online insert returns the saved rows as a DataSet; its
                                    // first row gives the internal key, invoice number and type,
                                    // cached as the last created invoice. An offline insert
                                    // returns the key, and the number and type are read back from
                                    // InvoiceHeader. A failed insert shows message 45 and returns
                                    // before the bill is touched, so the clerk can try again.
                                    DataSet dsSavedInvoice = null;
                                    if (OkToGo)
                                    {
                                        if (_Token.eAppMode == AppMode.OnLine)
                                        {
                                            DateTime dt = DateTime.Now;
                                            dsSavedInvoice = inv.DBInsert(it);
                                            OkToGo = dsSavedInvoice != null;

                                            if (OkToGo)
                                            {
                                                // A positive key marks the invoice as pending until
                                                // it is seen locally or replicated; see the pre-pass
                                                // at the top.
                                                _iLastCreated_InvoiceInternalKey = Convert.ToInt32(dsSavedInvoice.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                                                _iLastCreated_InvoiceId = Convert.ToInt32(dsSavedInvoice.Tables[0].Rows[0]["iInvoiceId"]);
                                                _iLastCreated_InvoiceType = Convert.ToInt16(dsSavedInvoice.Tables[0].Rows[0]["iInvoiceType"]);
                                            }

                                            TimeSpan ts = DateTime.Now - dt;
                                            // Elapsed time is logged as seconds:milliseconds, so
                                            // 1.25 s gives "1:250".
                                            CLogger.LogErr("CashReg SpeedCheck Invoice.DBInsert, " + ts.Seconds.ToString() + ":" + ts.Milliseconds.ToString());

                                        }
                                        else
                                        {
                                            _iLastCreated_InvoiceInternalKey = inv.DBInsert(it, inv.lstInvoiceLines);
                                            OkToGo = _iLastCreated_InvoiceInternalKey > 0;
                                            if (OkToGo)
                                            {
                                                sSQL = string.Format("select iInvoiceId from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", it.iInvoiceItemId, _iLastCreated_InvoiceInternalKey);
                                                _iLastCreated_InvoiceId = _mdb.ExecuteIntScalar(sSQL);


                                                sSQL = string.Format("select iInvoiceType from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", it.iInvoiceItemId, _iLastCreated_InvoiceInternalKey);
                                                _iLastCreated_InvoiceType = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));
                                            }
                                        }

                                        if (!OkToGo)
                                        {
                                            CMsg.Show(this, _Token, _mdb.Msg(45, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                            return;
                                        }

                                        #region Ribbon Track
                                        // Walk-in registers log the saved invoice to the ribbon,
                                        // using the track id from before the increment.
                                        if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                                        {
                                            try
                                            {
                                                DateTime dtS = DateTime.Now;
                                                CashRegisterExt.Ribbon_Log(_Token, _Ribbon, iRibbonTrackId, inv, dsSavedInvoice);
                                                TimeSpan ts = DateTime.Now - dtS;
                                            }
                                            catch (Exception ex) { CLogger.LogErr("CashReg.CashRibon2", ex); }
                                        }
                                        #endregion Ribbon Track
                                        // Runs after every successful insert, before the
                                        // reservation, verification and printing stages.
                                        HandleDynamicInventory(cwsrv);

                                        // Walk-in only. A bill with credit or activity lines
                                        // creates a walk-in reservation for today, with zero
                                        // nights and rooms, made by the current user, for the
                                        // selected client or else the walk-in customer. Without a
                                        // selected client, the typed name and phone go into the
                                        // remark fields.
                                        if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                                        {
                                            if (bNeedClient)
                                            {
                                                sFunc = "bNeedCreateResertavion";
                                                try
                                                {
                                                    CReservation cres;

                                                    if (_Token.eAppMode == AppMode.OffLine)
                                                        cres = new COffLineReservation(_iResItemId, _Token, _mdb);
                                                    else
                                                        cres = new COnLineReservation(_iResItemId, _Token, _mdb);

                                                    cres.eLineType = eOrderLineType_t.Reservation;
                                                    cres.iItemId = _iResItemId;

                                                    CDateTime d = new CDateTime();
                                                    d.SetDate(DateTime.Now);
                                                    cres.sDate = d.sDate;

                                                    cres.iNights = 0;
                                                    cres.iRooms = 0;
                                                    cres.eResMode = FormResMode_t.Walkin;
                                                    cres.iUserId = _Token.iCurrUserId;
                                                    cres.iClerkId = Convert.ToInt16(_Token.iCurrUserId);

                                                    cres.iClientId = _Client.iClientId > 0 ? _Client.iClientId : _WalkInCustomer.iClientId;

                                                    string sRemark = "";

                                                    if (_Client.iClientId == 0)
                                                    {
                                                        sRemark = sClientName;
                                                        cres.sRemark = sRemark;
                                                        cres.sPrivateRemark = sClientTel;
                                                    }
                                                    cres.iSalesSegment = Convert.ToInt16(0);

                                                    cres.cPrice = 0;
                                                    cres.Flags.MadeByCashRegister = true;

                                                    // Active activity lines with a positive quantity
                                                    // become zero-price coupon adds carrying their
                                                    // activity timings. Active credit or account lines
                                                    // become priced adds whose description is the line's
                                                    // sCouponNo. Only priced adds count toward the
                                                    // reservation price; credit lines of 40 and 60 give
                                                    // 100.
                                                    for (int iTry = 0; iTry < _CashReg_Items.lst.Count; iTry++)
                                                    {
                                                        CCashRegItem c1 = _CashReg_Items.lst[iTry];
                                                        CExtra e1 = _lstExtras.GetExtraBy_iExtraId(c1.iExtraId);

                                                        if (e1.bIsActivity && c1.bActive && c1.iQty > 0)
                                                        {
                                                            CAdd add = new CAdd();
                                                            add.iItemId = _iResItemId;
                                                            add.cPrice = 0;
                                                            add.bCoupon = true;
                                                            add.sDesc = e1.sDesc;
                                                            add.iExtraId = e1.iExtraId;
                                                            add.eExtraType = e1.eExtraType;
                                                            add.iQty = c1.iQty;
                                                            add.iResLineId = 99;
                                                            add.iChangeLevel = 2;
                                                            add.iClientId = c1.iClientId;
                                                            add.iChildIndex = c1.iChildIndex;

                                                            if (c1.lstActvTiming != null && c1.lstActvTiming.Count > 0)
                                                            {
                                                                add.lstActivities = new ClstActivities(_DBInterface);
                                                                foreach (GalvaRix.Timing.Activity actv in c1.lstActvTiming)
                                                                {
                                                                    CActivityLine actvLine = new CActivityLine(_DBInterface);
                                                                    actvLine.iActivityItemId = actv.ActivityItemId;
                                                                    actvLine.iActivityId = actv.ActivityId;
                                                                    actvLine.dtStart = actv.Start;
                                                                    actvLine.dtEnd = actv.End;
                                                                    actvLine.iQty = actv.Qty;
                                                                    if (actv.Therapist != null)
                                                                        actvLine.iWorkerId = actv.Therapist.WorkerId;
                                                                    if (actv.Treat != null)
                                                                        actvLine.iTreatId = actv.Treat.TreatId;
                                                                    actvLine.iGender = actv.GenderId;
                                                                    actvLine.sGuestName = actv.Guest;
                                                                    actvLine.sRemark = actv.Remark;
                                                                    // The first activity gets index -1 and later ones
                                                                    // their position. The first add sees Count 0 and
                                                                    // gets -1, the second sees 1 and gets 1, the third
                                                                    // sees 2 and gets 2; index 0 is not used.
                                                                    actvLine.iIndex = add.lstActivities.lst.Count == 0 ? (short)(-1) : (short)add.lstActivities.lst.Count;
                                                                    add.lstActivities.lst.Add(actvLine);
                                                                }
                                                            }

                                                            cres.lstAdds.Add(add);
                                                        }
                                                        else if (e1.eDebitType == eDebitType_t.ClientAccount || e1.eDebitType == eDebitType_t.Credit)
                                                        {
                                                            if (c1.bActive)
                                                            {
                                                                CAdd add = new CAdd();
                                                                add.iItemId = _iResItemId;
                                                                add.cUnitPrice = c1.cUnitPrice;
                                                                add.cDiscount = c1.cDiscount;
                                                                add.cPrice = c1.cPrice;
                                                                add.bCoupon = false;
                                                                add.iExtraId = e1.iExtraId;
                                                                add.eExtraType = e1.eExtraType;
                                                                add.eDebitType = e1.eDebitType;
                                                                add.iQty = c1.iQty;
                                                                add.iResLineId = 99;
                                                                add.iChangeLevel = 2;
                                                                add.sDesc = c1.sCouponNo;
                                                                add.iClientId = c1.iClientId;
                                                                add.iChildIndex = c1.iChildIndex;

                                                                cres.lstAdds.Add(add);

                                                                cres.cPrice += add.cPrice;
                                                            }
                                                        }
                                                    }

                                                    cres.iChangeLevel = 2;

                                                    // iClientIdFromWalk is still 0 here; it is set only
                                                    // while resetting the display further down.
                                                    RalteRia.Data.Response.wsInsUpdRes_response Upd = cres.MakeReservation(iClientIdFromWalk, "", true, true);
                                                    int iOrderId = Upd.iOrderId;
                                                    cres.iOrderId = Upd.iOrderId;
                                                    // Stamps the time of the last order made from the
                                                    // register and flags both activity boards to redraw.
                                                    _Token.dtCashReg_LastOrderCreated = DateTime.Now;

                                                    _Token.MyPages.ActivityBoard.bNeedRefreshDisply
                                                        = _Token.MyPages.ActvAirPortBoard.bNeedRefreshDisply
                                                        = true;

                                                    // The invoice and the order are joined only when the
                                                    // reservation has priced credit lines and a positive
                                                    // order id. The invoice item falls back to the
                                                    // reservation item if reading it throws.
                                                    if (cres.cPrice > 0 && iOrderId > 0)
                                                    {
                                                        try
                                                        {
                                                            CJoinInvoiceOrder cjio = new CJoinInvoiceOrder();
                                                            cjio.iItemId = it.iItemId;
                                                            try { cjio.iInvoiceItemId = it.iInvoiceItemId; }
                                                            catch { cjio.iInvoiceItemId = _iResItemId; }
                                                            cjio.iOrderId = Convert.ToInt32(iOrderId);
                                                            cjio.iInvoiceInternalKey = _iLastCreated_InvoiceInternalKey;
                                                            if (_Token.eAppMode == AppMode.OnLine && cwsrv == null)
                                                                cwsrv = new CWebService(_Token);

                                                            OkToGo = cjio.MakeJoin(_mdb, cwsrv);
                                                        }
                                                        catch (Exception ex) { CLogger.LogErr("CashRegister.CJoinInvoiceOrder.MakeJoin", ex); }
                                                    }

                                                    // Prints one slip per add. Credit and account adds
                                                    // show the extra's description, because their sDesc
                                                    // holds the coupon number. The name starts as the
                                                    // selected client or the typed name. An add with its
                                                    // own client uses that client's name, and a positive
                                                    // child index uses the child's name from the joins
                                                    // table.
                                                    for (int iTry = 0; iTry < cres.lstAdds.Count; iTry++)
                                                    {
                                                        CAdd add = cres.lstAdds[iTry];

                                                        string sDesc = add.sDesc;

                                                        if (add.eDebitType == eDebitType_t.Credit || add.eDebitType == eDebitType_t.ClientAccount)
                                                            sDesc = _lstExtras.GetExtraBy_iExtraId(add.iExtraId).sDesc;

                                                        string sSlipClientName = _Client.iClientId > 0 ? _Client.sFullName : sClientName;

                                                        try
                                                        {
                                                            if (add.iClientId > 0)
                                                            {
                                                                CClientLight slipClient = _Client;
                                                                if (add.iClientId != _Client.iClientId)
                                                                {
                                                                    slipClient = new CClientLight(_Client.iItemId, _DBInterface);
                                                                    slipClient.iClientId = add.iClientId;
                                                                }
                                                                sSlipClientName = slipClient.sFullName;

                                                                if (add.iChildIndex > 0)
                                                                {
                                                                    EldeTro.Cache.bxtblJoins join = _DBInterface.TblJoins(slipClient.iItemId, eJoinType_t.LinesWithChild_ClientsChild, slipClient.iClientId, (int)add.iChildIndex);
                                                                    CClientChild child = new CClientChild();
                                                                    child.FromString(join.sText);
                                                                    sSlipClientName = child.sFullName;
                                                                }
                                                            }
                                                        }
                                                        catch { }

                                                        CPrintingProcs.PosPrint_ExtraSlip(_Token, _mdb, it, iOrderId, _Client.iClientId,
                                                            sSlipClientName, sDesc, add.iQty, sRemark, _Token.eLang);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    CLogger.LogErr("CashRegister." + sFunc, ex);
                                                    OkToGo = false;
                                                }

                                            }

                                            // Walk-in only. The Adds rows of active mimush lines
                                            // are marked bon-printed with a dtRepl stamp in
                                            // "yyyy-MM-dd HH:mm" form, so the reservation loader
                                            // no longer offers them. Online, the web service must
                                            // report success first; offline, only the local row
                                            // changes.
                                            sFunc = "SetExtraBonPrinted";
                                            try
                                            {
                                                for (int iTry = 0; iTry < _CashReg_Items.lst.Count; iTry++)
                                                {
                                                    CCashRegItem c1 = _CashReg_Items.lst[iTry];

                                                    if (c1.bActive && c1.bMimushExtra)
                                                    {
                                                        bool Ok = true;
                                                        if (_Token.eAppMode == AppMode.OnLine)
                                                            Ok = cwsrv.SetExtraBonPrinted(_iResItemId, c1.iAddsLineId) > 0;

                                                        if (Ok)
                                                        {
                                                            sSQL = string.Format("update adds set bBonPrinted = 1, dtRepl = '{2}' where iItemId = {0} and iLineId = {1}", _iResItemId, c1.iAddsLineId, DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                                                            OkToGo = _mdb.ExecuteSQL(sSQL);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                CLogger.LogErr("CashRegister." + sFunc, ex);
                                                OkToGo = false;
                                            }
                                        }

                                        // Verification runs when the insert returned no DataSet,
                                        // which is the offline path. It confirms the header row,
                                        // then line rows for the listed invoice types, then tender
                                        // rows for receipt types that have tender lines. Rows not
                                        // found are logged line by line and later produce message
                                        // 93.
                                        bool bLinesOk = true;
                                        #region check for null ref in lines
                                        try
                                        {
                                            if (OkToGo)
                                            {
                                                if (dsSavedInvoice == null)
                                                {
                                                    if (_Token.eAppMode == AppMode.OnLine)
                                                        CDoRepl.ReplOnDiferentThread(_Token);

                                                    // The @ names are placeholders in the text and are
                                                    // filled by string Replace.
                                                    sSQL = "select count(iInvoiceInternalKey) from InvoiceHeader where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey";
                                                    sSQL = sSQL.Replace("@iItemId", it.iInvoiceItemId.ToString());
                                                    sSQL = sSQL.Replace("@iInvoiceInternalKey", inv.iInvoiceInternalKey.ToString());

                                                    OkToGo = _mdb.ExecuteIntScalar(sSQL) > 0;
                                                    if (OkToGo)
                                                    {
                                                        switch (inv.InvoiceType)
                                                        {
                                                            case eInvoiceType_t.Invoice:
                                                            case eInvoiceType_t.InvoiceReciept:
                                                            case eInvoiceType_t.Refund:
                                                            case eInvoiceType_t.Donation:
                                                            case eInvoiceType_t.RecieptCredit:
                                                            case eInvoiceType_t.ReceiptHotel:
                                                            case eInvoiceType_t.RoomCharge:
                                                                sSQL = "select count(iInvoiceInternalKey) from InvoiceLines where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey";
                                                                sSQL = sSQL.Replace("@iItemId", it.iInvoiceItemId.ToString());
                                                                sSQL = sSQL.Replace("@iInvoiceInternalKey", inv.iInvoiceInternalKey.ToString());

                                                                OkToGo = _mdb.ExecuteIntScalar(sSQL) > 0;
                                                                if (!OkToGo)
                                                                {
                                                                    bLinesOk = false;
                                                                    foreach (var line in inv.lstInvoiceLines)
                                                                        if (line.bInclude)
                                                                            CLogger.LogErr("Invoice Line: iInvoiceInternalKey: " + inv.iInvoiceInternalKey.ToString() + " - " + line.ToString());
                                                                }
                                                                break;
                                                        }
                                                    }

                                                    if (OkToGo)
                                                    {
                                                        switch (inv.InvoiceType)
                                                        {
                                                            case eInvoiceType_t.Reciept:
                                                            case eInvoiceType_t.InvoiceReciept:
                                                            case eInvoiceType_t.RecieptCredit:

                                                                if (inv.lstTenderLines.Count > 0)
                                                                {
                                                                    sSQL = "select count(iInvoiceInternalKey) from InvoiceTender where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey";
                                                                    sSQL = sSQL.Replace("@iItemId", it.iInvoiceItemId.ToString());
                                                                    sSQL = sSQL.Replace("@iInvoiceInternalKey", inv.iInvoiceInternalKey.ToString());

                                                                    OkToGo = _mdb.ExecuteIntScalar(sSQL) > 0;
                                                                    if (!OkToGo)
                                                                    {
                                                                        bLinesOk = false;
                                                                        foreach (var line in inv.lstTenderLines)
                                                                            CLogger.LogErr("Invoice Tender Line: iInvoiceInternalKey: " + inv.iInvoiceInternalKey.ToString() + " - " + line.ToString());
                                                                    }
                                                                }

                                                                break;
                                                        }
                                                    }
                                                }

                                                if (OkToGo)
                                                {
                                                    eLang = _Token.eLang;
                                                    try
                                                    {
                                                        // Printing language is the selected client's, else
                                                        // the walk-in customer's, or the token's when the
                                                        // walk-in id is 0.
                                                        eLang = _Client.iClientId > 0 ? _Client.eLang :
                                                              _WalkInCustomer.iClientId == 0 ? _Token.eLang : _WalkInCustomer.eLang;
                                                    }
                                                    catch { }

                                                    DateTime dtS = DateTime.Now;

                                                    // POS printer path. bPosPrn_IsAsync is true unless
                                                    // bPosPrnAsynchronousOnly is "True". The invoice is
                                                    // copied into an offline invoice object so it can be
                                                    // printed after the bill is reset. When no DataSet
                                                    // came back, the invoice is printed now by key,
                                                    // marked printed locally and, online, reported
                                                    // through InvoiceSetPrint.
                                                    if (_Token.PrintSettings.bPosPrinter)
                                                    {
                                                        sFunc = "PrintStep.1";

                                                        try
                                                        {
                                                            bPosPrn_IsAsync = _mdb.GetParam("bPosPrnAsynchronousOnly") != true.ToString();

                                                            invDupl = new CInvoiceOffLine(_Token, _mdb);
                                                            ((CInvoice)inv).Duplicate(invDupl);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            CLogger.LogErr("CashRegister." + sFunc, ex);
                                                            OkToGo = false;
                                                        }

                                                        if (dsSavedInvoice == null)
                                                        {
                                                            sFunc = "PrintStep.2";
                                                            try
                                                            {
                                                                bool Ok1 = inv.PosPrinterPrint((EldeTro.CDictionary)_Token.Dictionary, _Token.GetItem(inv.iItemId), inv.iInvoiceInternalKey, eLang);

                                                                if (_Token.eAppMode == AppMode.OnLine)
                                                                    CDoRepl.ReplOnDiferentThread(_Token);

                                                                if (Ok1)
                                                                {
                                                                    sSQL = "UPDATE InvoiceHeader SET bPrint = 1 WHERE iItemId = " + it.iInvoiceItemId.ToString() + " and iInvoiceInternalKey = " + inv.iInvoiceInternalKey.ToString();
                                                                    _mdb.ExecuteSQL(sSQL);

                                                                    if (_Token.eAppMode == AppMode.OnLine)
                                                                    {
                                                                        try
                                                                        {
                                                                            if (cwsrv == null)
                                                                                cwsrv = new CWebService(_Token);
                                                                            cwsrv.InvoiceSetPrint(it.iInvoiceItemId, inv.iInvoiceInternalKey);
                                                                        }
                                                                        catch (Exception ex) { CLogger.LogErr("CInvoice.OnLine.Service.InvoiceSetPrint ", ex); }
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                CLogger.LogErr("CashRegister." + sFunc, ex);
                                                                OkToGo = false;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Page-printer path. When sAltPrn_EZCreditSlip names
                                                        // a printer (more than one character), the current
                                                        // default printer is remembered, the system default
                                                        // is switched to it and the narrow invoice is
                                                        // printed through frmSimpleHtml. Afterwards the
                                                        // clerk is told, and SetDefalutPrinter restores the
                                                        // remembered name. Otherwise inv.Print prints the
                                                        // invoice.
                                                        sFunc = "PrintStep.3";
                                                        try
                                                        {
                                                            if (_Token.eAppMode == AppMode.OnLine && dsSavedInvoice == null)
                                                                CDoRepl.ReplOnDiferentThread(_Token);

                                                            string sDefaultPrinter = "";
                                                            string sAltPrn_EZCredit = "";

                                                            try
                                                            {
                                                                sAltPrn_EZCredit = _mdb.GetParam("sAltPrn_EZCreditSlip");
                                                            }
                                                            catch { sAltPrn_EZCredit = ""; }

                                                            if (sAltPrn_EZCredit == null)
                                                                sAltPrn_EZCredit = "";

                                                            if (sAltPrn_EZCredit.Length > 1)
                                                            {
                                                                try
                                                                {
                                                                    System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
                                                                    sDefaultPrinter = pd.PrinterSettings.PrinterName;
                                                                    CMisc2.SetDefaultPrinter(sAltPrn_EZCredit);
                                                                }
                                                                catch (Exception ex) { CLogger.LogErr("EZCredit.sAltPrn_EZCreditSlip", ex); }
                                                            }

                                                            if (sAltPrn_EZCredit.Length > 1)
                                                            {
                                                                int iNarrowDisplayWidth = 0;
                                                                try
                                                                {
                                                                    iNarrowDisplayWidth = Convert.ToInt32(_mdb.GetParam("iNarrowDisplayWidth"));
                                                                }
                                                                catch { }

                                                                if (iNarrowDisplayWidth == 0)
                                                                    iNarrowDisplayWidth = 150;
                                                            }

                                                            if (sAltPrn_EZCredit.Length > 1)
                                                            {
                                                                // The client's stored language picks the language of
                                                                // the invoice XML, which is built from the key or
                                                                // from the saved DataSet.
                                                                EZdb.CClient cCla = new EZdb.CClient(_mdb);
                                                                cCla.Fill(new CDBInterface(_mdb), it.iParentItemId, inv.iClientId);

                                                                string xml;
                                                                if (dsSavedInvoice == null)
                                                                    xml = inv.xmlInvoice(it.iInvoiceItemId, inv.iInvoiceInternalKey, (eLang_t)cCla.iLang);
                                                                else
                                                                    xml = inv.xmlInvoice(it.iInvoiceItemId, dsSavedInvoice, (eLang_t)cCla.iLang);

                                                                frmSimpleHtml fSH = new frmSimpleHtml(_Token)
                                                                {
                                                                    sTitle = _Token.Dictionary.Translate(inv.InvoiceType.ToString(), _Token.eLang),
                                                                    sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Invoice_Narrow.xsl"),
                                                                    sXML = xml
                                                                };

                                                                fSH.LoadHtml(500, 360, _mdb);
                                                                fSH.bIsNotDialog = true;
                                                                fSH.sAltPrn = sAltPrn_EZCredit;
                                                                fSH.eType = eSimpleHtml_t.Invoice;
                                                                fSH.Print();

                                                                if (_Token.eAppMode == AppMode.OnLine && dsSavedInvoice != null)
                                                                    CDoRepl.ReplOnDiferentThread(_Token);

                                                                // bPrint is set only if it is still 0, and online
                                                                // the service is told as well.
                                                                sSQL = "select count(iItemId) FROM InvoiceHeader WHERE bPrint = 0 and iItemId = " + it.iInvoiceItemId.ToString() +
                                                                    " and iInvoiceInternalKey = " + inv.iInvoiceInternalKey.ToString();

                                                                if (_mdb.ExecuteIntScalar(sSQL) > 0)
                                                                {
                                                                    sSQL = "UPDATE InvoiceHeader SET bPrint = 1 WHERE iItemId = " + it.iInvoiceItemId.ToString() +
                                                                    " and iInvoiceInternalKey = " + inv.iInvoiceInternalKey.ToString();

                                                                    _mdb.ExecuteSQL(sSQL);

                                                                    if (_Token.eAppMode == AppMode.OnLine)
                                                                    {
                                                                        try
                                                                        {
                                                                            if (cwsrv == null)
                                                                                cwsrv = new CWebService(_Token);
                                                                            cwsrv.InvoiceSetPrint(it.iInvoiceItemId, inv.iInvoiceInternalKey);
                                                                        }
                                                                        catch (Exception ex) { CLogger.LogErr("CInvoice.OnLine.Service.InvoiceSetPrint ", ex); }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // A zero key on inv is filled from the saved DataSet
                                                                // before printing.
                                                                if (inv.iInvoiceInternalKey == 0)
                                                                {
                                                                    try
                                                                    {
                                                                        inv.iInvoiceInternalKey = Convert.ToInt32(dsSavedInvoice.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                                                                    }
                                                                    catch { }
                                                                }
                                                                // The fourth argument is false only for item ids
                                                                // 1001 and 1002.
                                                                inv.Print(this, it, inv.iInvoiceInternalKey, it.iItemId != 1002 && it.iItemId != 1001, dsSavedInvoice);
                                                            }

                                                            if (sAltPrn_EZCredit.Length > 1)
                                                            {
                                                                CMsg.Show(this, _Token, _Token.Dictionary.Translate("DefaultPrinter", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                                                _Token.GeneralEvent.RaiseEvent("SetDefalutPrinter", sDefaultPrinter);
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            CLogger.LogErr("CashRegister." + sFunc, ex);
                                                            OkToGo = false;
                                                        }
                                                    }
                                                }

                                                // Shown after printing when verification found a
                                                // header without its lines or tenders.
                                                if (!bLinesOk)
                                                {
                                                    CMsg.Show(this, _Token, _mdb.Msg(93, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                                }
                                            }
                                            else
                                                CLogger.LogErr("frmInvoice, Insert into DB return False");
                                        }
                                        catch (Exception ex)
                                        {
                                            CLogger.LogErr("frmInvoice.Print Original", ex);
                                        }
                                        #endregion check for null ref in lines
                                        #endregion Create Invoice Object

                                        #region Clearn Display
                                        // The bill reset runs after any successful save, even if
                                        // verification or printing failed.
                                        DateTime dtClean = DateTime.Now;

                                        // The walk-in group sum adds the bill total for paid
                                        // receipts and refunds; a refund total of -50 adds -50.
                                        if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer && IsGroupSum_ON && ePayMode == ePayMode_t.Pay)
                                        {
                                            if (_eInvoiceType == eInvoiceType_t.InvoiceReciept || _eInvoiceType == eInvoiceType_t.Refund)
                                            {
                                                AddToGroupSum(_CashReg_Items.cTotal);
                                            }
                                        }

                                        // Restores the normal cursor, which the actions panel sets
                                        // to wait.
                                        Cursor = Cursors.Default;

                                        sFunc = "CleanDisplay";
                                        try
                                        {
                                            // A tax invoice switches the form back to
                                            // invoice-receipt through btChangeToInvoice, which
                                            // applies its own permission check and toggles the
                                            // actions panel; btActions then toggles it again. A
                                            // refund returns to invoice-receipt directly.
                                            if (_eInvoiceType == eInvoiceType_t.Invoice)
                                            {
                                                On_Click("btChangeToInvoice");
                                                On_Click("btActions");
                                            }
                                            else if (_eInvoiceType == eInvoiceType_t.Refund)
                                                _eInvoiceType = eInvoiceType_t.InvoiceReciept;

                                            // Clears the bill and reloads the department buttons
                                            // at the current department or the top level,
                                            // depending on _bAfterPay_StayOnLastDept.
                                            _CashReg_Items.Clear();

                                            if (_bAfterPay_StayOnLastDept)
                                                LoagGui(_iCurrDept);
                                            else
                                                LoagGui(_iTopLevelDept);

                                            // Keeps the client id for the ticket names below
                                            // before _Client is reset.
                                            iClientIdFromWalk = _Client.iClientId;
                                            if (_Client.iClientId > 0)
                                            {
                                                _Client.iClientId = 0;
                                                elm = webBrowser1.Document.GetElementById("btChangeClient");
                                                elm.SetAttribute("value", _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("Client", _Token.eLang));
                                            }

                                            // Puts the client area back to the walk-in customer:
                                            // its label, an empty id box and both walk-in rows
                                            // shown.
                                            string sName = _WalkInCustomer.sFullName;
                                            elm = wbRigntBottom.Document.GetElementById("lblClient");
                                            elm.InnerHtml = sName;
                                            Gui_ClientName = "";

                                            elm = wbRigntBottom.Document.GetElementById("tbsWalkInCustomer_Id");
                                            elm.SetAttribute("value", "");

                                            elm = wbRigntBottom.Document.GetElementById("trtbsWalkInCustomer_Name");
                                            wbRigntBottom.Document.InvokeScript("Show", new string[] { elm.Id });

                                            elm = wbRigntBottom.Document.GetElementById("trtbsWalkInCustomer_Id");
                                            wbRigntBottom.Document.InvokeScript("Show", new string[] { elm.Id });

                                            // Hides the client panel if it is visible, using the
                                            // same pre-flip order as btShowHideClient.
                                            if (!_bHideClient)
                                            {
                                                elm = wbRigntBottom.Document.GetElementById("divClient");
                                                wbRigntBottom.Document.InvokeScript(_bHideClient ? "Show" : "Hide", new string[] { elm.Id });
                                                _bHideClient = !_bHideClient;
                                            }

                                            // A lobby bar also drops the selected room and key.
                                            if (_CashRegisterFormType == eCashRegisterForm_t.LobbyBar)
                                            {
                                                ClearRoom(false, "btSelectRoom");
                                                ClearRoom(true, "btSelectKey");
                                            }
                                            // Resets the coupon and timing state of the finished
                                            // bill so it does not reach the next one.
                                            _iLastCouponId = 0; _iLastCouponItemId = 0;
                                            _bFalseAlarm_Not_a_DTS = false;
                                            _cLastCouponValue = 0;
                                            _Timings = null;
                                        }
                                        catch (Exception ex)
                                        {
                                            CLogger.LogErr("CashRegister." + sFunc, ex);
                                            OkToGo = false;
                                        }

                                        // Passes whether a change window was shown.
                                        RefreshItemsList(cCashChangeToCustomer > 0);

                                        TimeSpan tsClean = DateTime.Now - dtClean;
                                        CLogger.LogErr("CashReg SpeedCheck Clear Cash State, " + tsClean.Seconds.ToString() + ":" + tsClean.Milliseconds.ToString());

                                        #region Print Simpls Bons + Flights Tickets
                                        try
                                        {
                                            // Bons print only on the POS printer path, where
                                            // invDupl exists. For invoice-receipts and mimush
                                            // invoices, each positive-quantity line with an item,
                                            // extra, coupon or inventory reference type is routed
                                            // by its department's bon type.
                                            if (invDupl != null)
                                            {
                                                List<TBon_PrnSimple> lstSimpls = null;
                                                List<CBon_PrnFlightTicket> lstTickets = null;

                                                foreach (GalvaRix.Invoice.CInvoiceLine cInvLine in inv.lstInvoiceLines)
                                                {
                                                    if (inv.InvoiceType == eInvoiceType_t.InvoiceReciept || inv.InvoiceType == eInvoiceType_t.ResMimush)
                                                    {
                                                        if (cInvLine.iQty > 0)
                                                        {
                                                            if (cInvLine.iRefType == (int)eInvoiceRefType_t.InvoiceExtras  // Items
                                                                || cInvLine.iRefType == (int)eInvoiceRefType_t.SimpleExtra || cInvLine.iRefType == (int)eInvoiceRefType_t.QSExtra
                                                                || cInvLine.iRefType == (int)eInvoiceRefType_t.Coupon || cInvLine.iRefType == (int)eInvoiceRefType_t.SimpleInventory)
                                                            {
                                                                GalvaRix.CExtra ext = _lstExtras.GetExtraBy_iExtraId(cInvLine.iItemInternalKey);

                                                                CDept dp = _lstDepts.GetDept_ByDeptId(ext.iSubDeptId);

                                                                bool bTicketsPRN = false;
                                                                // The parameter is read again for every line; a
                                                                // value longer than one character enables ticket
                                                                // printing.
                                                                try { bTicketsPRN = _mdb.GetParam("sTicketsPRN").Length > 1; }
                                                                catch { }

                                                                // Flight-ticket departments print tickets only when
                                                                // a ticket printer is set; otherwise their lines
                                                                // fall through to simple bons.
                                                                if (dp.iBonType == (byte)eDeptBonType_t.FlightsTickets && bTicketsPRN)
                                                                {
                                                                    if (lstTickets == null)
                                                                        lstTickets = new List<CBon_PrnFlightTicket>();

                                                                    CBon_PrnFlightTicket bonFlight = new CBon_PrnFlightTicket();
                                                                    bonFlight.bCopy = false;
                                                                    bonFlight.iItemId = it.iInvoiceItemId;
                                                                    bonFlight.iQty = cInvLine.iQty;
                                                                    bonFlight.dtDate = DateTime.Now;
                                                                    bonFlight.iExtraId = ext.iExtraId;
                                                                    bonFlight.iIL_LineId = 0;
                                                                    // Tickets carry the key, number and type cached when
                                                                    // the invoice was saved.
                                                                    bonFlight.iInvoiceInternalKey = _iLastCreated_InvoiceInternalKey;
                                                                    try
                                                                    {
                                                                        bonFlight.iInvoiceId = _iLastCreated_InvoiceId;
                                                                        bonFlight.iInvoiceType = Convert.ToInt32(_iLastCreated_InvoiceType);
                                                                    }
                                                                    catch { }
                                                                    bonFlight.iOrderId = 0;
                                                                    bonFlight.iAddsLineId = 0;
                                                                    bonFlight.sExtraDesc = ext.sDesc;
                                                                    // Uses the remembered client's name, or the
                                                                    // translated walk-in customer name.
                                                                    bonFlight.sFullName = iClientIdFromWalk > 0 ? _mdb.sClientName(it.iParentItemId, iClientIdFromWalk) : _Token.Dictionary.Translate(_WalkInCustomer.sFullName);

                                                                    // The remark is looked up with ref type 17 and the
                                                                    // extra id placed in the @iOrderId slot.
                                                                    sSQL = "select sRemark from tblRemarks where iItemId = @iItemId and iRefType = 17 and iRefId = @iOrderId";
                                                                    sSQL = sSQL.Replace("@iItemId", it.iItemId.ToString());
                                                                    sSQL = sSQL.Replace("@iOrderId", ext.iExtraId.ToString());
                                                                    string sRemark = _mdb.ExecuteScaler(sSQL);
                                                                    if (sRemark == null)
                                                                        sRemark = "";

                                                                    if (sRemark.Length > 0)
                                                                        bonFlight.sRemark = sRemark;

                                                                    lstTickets.Add(bonFlight);
                                                                }
                                                                else if (dp.iBonType == (byte)eDeptBonType_t.Simple || dp.iBonType == (byte)eDeptBonType_t.FlightsTickets)
                                                                {
                                                                    if (lstSimpls == null)
                                                                        lstSimpls = new List<TBon_PrnSimple>();

                                                                    // Coupon lines with a quantity above 1 can print one
                                                                    // bon per person: invoice 812 with qty 3 gives
                                                                    // "812-1/3", "812-2/3" and "812-3/3", each with
                                                                    // quantity 1. Other lines print one bon numbered by
                                                                    // the invoice, carrying the full quantity.
                                                                    if (cInvLine.iQty > 1 && cInvLine.eRefType == eRefType_t.Coupon && _bOnCoupon_BonsPerPerson)
                                                                    {
                                                                        for (int i = 0; i < cInvLine.iQty; i++)
                                                                        {
                                                                            TBon_PrnSimple simpbon = new TBon_PrnSimple();
                                                                            simpbon.iQty = 1;
                                                                            simpbon.sBonNumber = string.Format("{0}-{1}/{2}", _iLastCreated_InvoiceId, i + 1, cInvLine.iQty);
                                                                            simpbon.sBusinessName = _mdb.ItemName(_Item.iItemId);
                                                                            simpbon.sExtraDesc = ext.sDesc;
                                                                            simpbon.iItemInternalKey = ext.iExtraId;
                                                                            simpbon.iSubDeptId = dp.iDeptId;
                                                                            lstSimpls.Add(simpbon);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        TBon_PrnSimple simpbon = new TBon_PrnSimple();
                                                                        simpbon.iQty = cInvLine.iQty;
                                                                        simpbon.sBonNumber = _iLastCreated_InvoiceId.ToString();
                                                                        simpbon.sBusinessName = _mdb.ItemName(_Item.iItemId);
                                                                        simpbon.sExtraDesc = ext.sDesc;
                                                                        simpbon.iItemInternalKey = ext.iExtraId;
                                                                        simpbon.iSubDeptId = dp.iDeptId;
                                                                        lstSimpls.Add(simpbon);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                if (lstSimpls != null && lstSimpls.Count > 0)
                                                    PrnSimpleBons(_Token, _mdb, _Token.eLang, lstSimpls);

                                                if (lstTickets != null && lstTickets.Count > 0)
                                                {
                                                    try
                                                    {
                                                        PrnFlightTicket(_Token, _mdb, cwsrv, it.iItemId, _Token.eLang, lstTickets);
                                                    }
                                                    catch (Exception ex) { CLogger.LogErr("CashReg.PrintFlightTicket Failed! " + ex); }
                                                }
                                            }
                                        }
                                        catch (Exception ex) { CLogger.LogErr("CashReg.Print Simple Bons", ex); }
                                        #endregion Print Simpls Bons

                                        #region TransferInvoiceToPrinter
                                        // The POS copy is printed after the bill is reset. A
                                        // mimush invoice for a pickup-type agent is not printed.
                                        // On success, the service is told online that the invoice
                                        // was printed.
                                        if (invDupl != null)
                                        {
                                            bool bPrint = true;
                                            if (invDupl.InvoiceType == eInvoiceType_t.ResMimush && _iLastMimush_AgentId > 0 &&
                                                _Token.Cache.Agents.Get(_Token.iParentItemId, _iLastMimush_AgentId).iAgentType ==
                                                    (int)eAgentType_t.Pickup)
                                            {
                                                bPrint = false;
                                            }

                                            if (bPrint)
                                            {
                                                DateTime dtPrn = DateTime.Now;
                                                bool bOk = invDupl.PosPrinterPrint((EldeTro.CDictionary)_Token.Dictionary, it, dsSavedInvoice, eLang, bPosPrn_IsAsync);
                                                TimeSpan ts1 = DateTime.Now - dtPrn;
                                                CLogger.LogErr("CashReg SpeedCheck3 Invoice.PosPrinterPrint, " + ts1.Seconds.ToString() + ":" + ts1.Milliseconds.ToString());

                                                // Reads the key from the saved DataSet that online
                                                // inserts return.
                                                inv.iInvoiceInternalKey = Convert.ToInt32(dsSavedInvoice.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                                                if (bOk)
                                                {
                                                    if (_Token.eAppMode == AppMode.OnLine)
                                                    {
                                                        try
                                                        {
                                                            if (cwsrv == null)
                                                                cwsrv = new CWebService(_Token);

                                                            dtPrn = DateTime.Now;
                                                            cwsrv.InvoiceSetPrint(it.iInvoiceItemId, inv.iInvoiceInternalKey);

                                                            ts1 = DateTime.Now - dtPrn;
                                                            CLogger.LogErr("CashReg SpeedCheck Invoice.InvoiceSetPrint, " + ts1.Seconds.ToString() + ":" + ts1.Milliseconds.ToString());
                                                        }
                                                        catch (Exception ex) { CLogger.LogErr("CInvoice.OnLine.Service.InvoiceSetPrint ", ex); }
                                                    }
                                                }
                                            }
                                        }

                                        #endregion TransferInvoiceToPrinter

                                        // Walk-in registers that ask for the room first reopen the
                                        // client panel and room selection for the next customer.
                                        if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                                            if (_bCashReg_AlwaysAskRoomFirst)
                                                On_Click("btShow_ClickSelect_Room");
                                        #endregion Clearn Display
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CLogger.LogErr("btPay 3", ex);
                                }
                            }

                            #region Finish and Print Dots
                            // Moves focus back to the main text box and caches it in _tbsMain;
                            // failures are ignored.
                            try
                            {
                                elm = wbRigntBottom.Document.GetElementById("tbsMain");
                                _tbsMain = elm;
                                elm.Focus();
                            }
                            catch { }

                            try
                            {
                                // Starts a new 3-second timer that runs OnTimedEvent.
                                aTimer = new System.Timers.Timer(3000);
                                aTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
                                aTimer.Enabled = true;
                            }
                            catch { }
                            #endregion Finish and Print Dots
                        }

                        // Runs for every checkout that reaches the end, whether or not an invoice
                        // was made.
                        ShowAlreadyPaid = _CashReg_Items.cAlreadyPaid;
                    }
                    break;

                // Closes the form with OK when any line is active, otherwise with Cancel. The scan
                // stops at the first active line.
                case "btAddListToReservation":
                    {
                        bool bNoActiveItems = true;
                        for (int iTry = 0; bNoActiveItems && iTry < _CashReg_Items.lst.Count; iTry++)
                            if (_CashReg_Items.lst[iTry].bActive)
                                bNoActiveItems = false;

                        if (bNoActiveItems)
                            DialogResult = DialogResult.Cancel;
                        else
                            DialogResult = DialogResult.OK;
                    }
                    break;

                // Sets the multiplier for the following item clicks.
                case "btMultiply":
                    {
                        DlgCalculator dlgCalc = new DlgCalculator(eDlgDigits_t.Integer);
                        dlgCalc.Name = _Token.Dictionary.Translate("Qty", _Token.eLang);
                        dlgCalc.ShowDialog(this);
                        if (dlgCalc.DialogResult == DialogResult.OK)
                        {
                            // Convert.ToInt16 throws OverflowException for values outside the
                            // short range, such as 40000.
                            _iMultiply = Convert.ToInt16(dlgCalc.iResult);
                            elm = wbRigntBottom.Document.GetElementById("btMultiply");
                            // The button shows "*" for a multiplier of 1 and, for example, "*3"
                            // for 3.
                            elm.SetAttribute("value", _iMultiply == 1 ? ("*") : ("*" + _iMultiply.ToString()));
                        }
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                    }
                    break;

                // Room selection receives the full sId. Key selection below makes the same call
                // with true and ignores any exception.
                case "btSelectRoom":
                    {
                        SelectRoom(false, sId);
                    }
                    break;

                case "btSelectKey":
                    {
                        try
                        {
                            SelectRoom(true, sId);
                        }
                        catch { }
                    }
                    break;

                // Adds one unit to the focused line. A line with activity timings ends the case at
                // once, and that break skips the focus step too. Credit dishes, prepaid meals,
                // fixed menus, their sons and lines with a use barcode are left unchanged.
                case "btQtyIncrement":
                    {
                        if (_CashReg_Items.iFocusItemIndex >= 0)
                            if (!IsMimush())
                            {
                                CCashRegItem c1 = _CashReg_Items.GetSelecterItem;

                                if (c1.lstActvTiming != null && c1.lstActvTiming.Count > 0)
                                    break;

                                if (!c1.bCreditDishes && !c1.bPrePaidMeals && !c1.bFixedMenu && !c1.bFixMenuSon && c1.UseBarcode == null)
                                {
                                    bool bNeedCreateLine = true;
                                    // A coupon line grows only when its coupon type has the
                                    // MultiplyQty flag. Otherwise, and for any line at quantity 0,
                                    // the line is duplicated instead.
                                    if (c1.bCoupon)
                                        bNeedCreateLine = (_Token.Cache.CouponTypes.Get(c1.iCouponItemId, c1.iCouponId).iFlag &
                                                                    (int)RalteRia.Data.Types.eCouponType_Flag_t.MultiplyQty) > 0;

                                    if (c1.bCoupon && !bNeedCreateLine || c1.iQty == 0)
                                        _CashReg_Items.DupLine(c1);      // Duplicate Line
                                    else
                                        _CashReg_Items.SetItem_IncrementiQty(); // Add one to the quantity


                                    #region Ribbon
                                    // The walk-in ribbon logs a copy of the line with quantity 1,
                                    // taken after the change, so the ribbon records only the added
                                    // unit.
                                    try
                                    {
                                        if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                                        {
                                            CCashRegItem c2 = new CCashRegItem();
                                            c2.FillBy(c1);
                                            c2.iQty = 1;
                                            CCashRegRibbon_Line_SimpleSaleLine rLine = new CCashRegRibbon_Line_SimpleSaleLine();
                                            rLine.cDiscount = c2.cDiscount;
                                            rLine.cUnitPrice = c2.cUnitPrice;
                                            rLine.eActionType = eCashRegRibbonActionType_t.BillLine;
                                            rLine.iItemInternalKey = c2.iExtraId;
                                            rLine.iQty = c2.iQty;
                                            rLine.cPrice = c2.cPrice;
                                            rLine.sDesc = c1.sDesc;
                                            _Ribbon.LogIt(rLine);
                                        }
                                    }
                                    catch (Exception ex) { CLogger.LogErr("Extra_Click_Like.Ribbon 2", ex); }
                                    #endregion Ribbon

                                    #region Fires
                                    // For a restaurant department fired from a list of dishes,
                                    // each added unit adds one extra-type fire entry; the list is
                                    // created on first use.
                                    if (_CashRegisterFormType == eCashRegisterForm_t.Resturante)
                                    {
                                        GalvaRix.CExtra ext = _lstExtras.GetExtraBy_iExtraId(c1.iExtraId);
                                        CDept dp = _lstDepts.GetDept_ByDeptId(ext.iSubDeptId);
                                        if (dp.iFireType == (int)eKitFire_Start_t.From_List_Of_Dishes)
                                        {
                                            if (_Fires == null)
                                                _Fires = new CFixedMenuSettings();

                                            CFixedMenuDish fd = new CFixedMenuDish();
                                            fd.eRefType_Extra_Or_Dept = eRefType_t.Extra;
                                            fd.lst_Or_Dishes.Add(ext.iExtraId);
                                            _Fires.lstDishes.Add(fd);
                                        }
                                    }
                                    #endregion
                                    RefreshItemsList();
                                }
                            }

                        #region Finish
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                        #endregion Finish
                    }
                    break;

                // Removes one unit from the focused line, with the same exclusions as the
                // increment. The ribbon logs quantity -1, and the restaurant fire list loses the
                // first entry matching the extra by ToString.
                case "btQtyDecrement":
                    {
                        if (_CashReg_Items.iFocusItemIndex >= 0)
                            if (!IsMimush())
                            {
                                CCashRegItem c1 = _CashReg_Items.GetSelecterItem;

                                if (c1.lstActvTiming != null && c1.lstActvTiming.Count > 0)
                                    break;

                                if (!c1.bCreditDishes && !c1.bPrePaidMeals && !c1.bFixedMenu && !c1.bFixMenuSon && c1.UseBarcode == null)
                                {
                                    _CashReg_Items.SetItem_DecrementiQty();

                                    #region Ribbon
                                    try
                                    {
                                        if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                                        {
                                            CCashRegItem c2 = new CCashRegItem();
                                            c2.FillBy(c1);
                                            c2.iQty = -1;
                                            CCashRegRibbon_Line_SimpleSaleLine rLine = new CCashRegRibbon_Line_SimpleSaleLine();
                                            rLine.cDiscount = c2.cDiscount;
                                            rLine.cUnitPrice = c2.cUnitPrice;
                                            rLine.eActionType = eCashRegRibbonActionType_t.BillLine;
                                            rLine.iItemInternalKey = c2.iExtraId;
                                            rLine.iQty = c2.iQty;
                                            rLine.cPrice = c2.cPrice;
                                            rLine.sDesc = c2.sDesc;
                                            _Ribbon.LogIt(rLine);
                                        }
                                    }
                                    catch (Exception ex) { CLogger.LogErr("Extra_Click_Like.Ribbon 2", ex); }
                                    #endregion Ribbon

                                    #region Fires
                                    if (_CashRegisterFormType == eCashRegisterForm_t.Resturante)
                                    {
                                        GalvaRix.CExtra ext = _lstExtras.GetExtraBy_iExtraId(c1.iExtraId);
                                        CDept dp = _lstDepts.GetDept_ByDeptId(ext.iSubDeptId);
                                        if (dp.iFireType == (int)eKitFire_Start_t.From_List_Of_Dishes)
                                        {
                                            CFixedMenuDish fdFind = new CFixedMenuDish();
                                            fdFind.eRefType_Extra_Or_Dept = eRefType_t.Extra;
                                            fdFind.lst_Or_Dishes.Add(ext.iExtraId);
                                            int iRemove = -1;
                                            for (int iR = 0; iRemove == -1 && iR < _Fires.lstDishes.Count; iR++)
                                                if (fdFind.ToString() == ((CFixedMenuDish)_Fires.lstDishes[iR]).ToString())
                                                    iRemove = iR;

                                            if (iRemove > -1)
                                                _Fires.lstDishes.RemoveAt(iRemove);
                                        }
                                    }
                                    #endregion
                                    RefreshItemsList();
                                }
                            }

                        #region Finish
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                        #endregion Finish
                    }
                    break;

                // Deletes the focused line according to its kind: fixed menu, fixed-menu son,
                // credit dish or prepaid meal, or an ordinary line.
                case "btDelLine":
                    {
                        if (_CashReg_Items.iFocusItemIndex >= 0)
                        {
                            bool bIsCredit = false;

                            CCashRegItem c2 = _CashReg_Items.GetSelecterItem;
                            // Fixed menu: its dishes come from the extra's sBonCookOptions. For
                            // each dish, the first active son showing it is focused and deleted,
                            // and a department-type dish also loses its fire entry. A dish with no
                            // son on the bill is taken as still on credit, and its first matching
                            // credit entry is removed. Finally the menu line itself is refocused
                            // and deleted.
                            if (c2.bFixedMenu)
                            {
                                int iSelectedIndex = _CashReg_Items.iFocusItemIndex;

                                CExtra cEx = _lstExtras.GetExtraBy_iExtraId(c2.iExtraId);

                                CFixedMenuSettings MnFix = new CFixedMenuSettings();
                                MnFix.FromString(cEx.sBonCookOptions);
                                for (int iFxDish = 0; MnFix != null && iFxDish < MnFix.lstDishes.Count; iFxDish++)
                                {
                                    CFixedMenuDish MnFixDish = (CFixedMenuDish)MnFix.lstDishes[iFxDish];
                                    bool bIsInVisibleList = false;
                                    for (int i = 0; !bIsInVisibleList && i < _CashReg_Items.lst.Count; i++)
                                    {
                                        CCashRegItem crItem = _CashReg_Items.lst[i];
                                        if (crItem.bActive && crItem.bFixMenuSon)
                                        {
                                            if (crItem.sFixedMenuSon_sDish == MnFixDish.ToString())
                                            {
                                                bIsInVisibleList = true;
                                                // DeleteSelectedItem works on the focused index, so
                                                // focus moves to the son first.
                                                _CashReg_Items.iFocusItemIndex = i;
                                                _CashReg_Items.DeleteSelectedItem();
                                            }
                                        }
                                    }

                                    if (bIsInVisibleList)
                                    {
                                        if (MnFixDish.eRefType_Extra_Or_Dept == eRefType_t.Department) // This is a Fire
                                        {
                                            bool bFireFound = false;

                                            for (int i = 0; !bFireFound && _Fires != null && i < _Fires.lstDishes.Count; i++)
                                                if (MnFixDish.ToString() == ((CFixedMenuDish)_Fires.lstDishes[i]).ToString())
                                                {
                                                    bFireFound = true;
                                                    _Fires.lstDishes.RemoveAt(i);
                                                }
                                        }
                                    }

                                    if (!bIsInVisibleList) // Is Credit
                                    {
                                        for (int i = 0; !bIsInVisibleList && _CreditDishes != null && i < _CreditDishes.lstDishes.Count; i++)
                                            if (MnFixDish.ToString() == ((CFixedMenuDish)_CreditDishes.lstDishes[i]).ToString())
                                            {
                                                bIsInVisibleList = true;
                                                _CreditDishes.lstDishes.RemoveAt(i);
                                            }
                                    }
                                }

                                // Restores the menu line's index, saved before the son deletions
                                // moved the focus.
                                _CashReg_Items.iFocusItemIndex = iSelectedIndex;

                                _CashReg_Items.DeleteSelectedItem();
                                // Reloading the current department refreshes the credit buttons
                                // along with the list.
                                LoagGui(_iCurrDept);
                                RefreshItemsList();
                            }
                            else if (c2.bFixMenuSon)
                            {
                                CFixedMenuDish cDx = new CFixedMenuDish();
                                cDx.FromString(c2.sFixedMenuSon_sDish);
                                // A son chosen from a department goes back to the credit list and
                                // is deleted. An extra-type son is left on the bill.
                                if (cDx.eRefType_Extra_Or_Dept != eRefType_t.Extra)
                                {
                                    _CreditDishes.lstDishes.Add(cDx);

                                    _CashReg_Items.DeleteSelectedItem();
                                    bIsCredit = true;

                                    LoagGui(_iCurrDept);
                                    RefreshItemsList();
                                }
                            }
                            else if (c2.bCreditDishes || c2.bPrePaidMeals) // Add the Credit Dish to the  _CreditDishes again so  when the return appears again, it should appear (if changed)
                            {
                                // Credit and prepaid lines put their entries back in their lists
                                // before deletion, so the choice can be offered again.
                                if (c2.bPrePaidMeals)
                                    _PrePaidMeals.lstDishes.Add(c2.PrePaidMeals);

                                if (c2.bCreditDishes)
                                    _CreditDishes.lstDishes.Add(c2.CreditDishes);

                                _CashReg_Items.DeleteSelectedItem();
                                bIsCredit = true;

                                RefreshItemsList();
                            }
                            #region Ribbon
                            else
                            {
                                // Ordinary line: the walk-in ribbon logs the line with its
                                // quantity negated (3 logged as -3) before the deletion.
                                try
                                {
                                    if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                                    {
                                        c2 = _CashReg_Items.GetSelecterItem;

                                        CCashRegItem c3 = new CCashRegItem();
                                        c3.FillBy(c2);
                                        c3.iQty = Convert.ToInt16(c3.iQty * -1);
                                        CCashRegRibbon_Line_SimpleSaleLine rLine = new CCashRegRibbon_Line_SimpleSaleLine();
                                        rLine.cDiscount = c3.cDiscount;
                                        rLine.cUnitPrice = c3.cUnitPrice;
                                        rLine.eActionType = eCashRegRibbonActionType_t.BillLine;
                                        rLine.iItemInternalKey = c3.iExtraId;
                                        rLine.iQty = c3.iQty;
                                        rLine.cPrice = c3.cPrice;
                                        rLine.sDesc = c3.sDesc;
                                        _Ribbon.LogIt(rLine);
                                    }
                                }
                                catch (Exception ex) { CLogger.LogErr("Extra_Click_Like.Ribbon 2", ex); }

                                _CashReg_Items.DeleteSelectedItem();
                                bIsCredit = true;
                                RefreshItemsList();
                            }

                            #endregion Ribbon

                            #region Fires
                            // For ordinary, credit, prepaid and department-son lines in a
                            // restaurant, a department fired from a list of dishes loses one fire
                            // entry per unit of the deleted line's quantity, so qty 3 removes up
                            // to three matching entries.
                            if (bIsCredit && _CashRegisterFormType == eCashRegisterForm_t.Resturante)
                            {
                                GalvaRix.CExtra ext = _lstExtras.GetExtraBy_iExtraId(c2.iExtraId);
                                CDept dp = _lstDepts.GetDept_ByDeptId(ext.iSubDeptId);
                                if (dp.iFireType == (int)eKitFire_Start_t.From_List_Of_Dishes)
                                {
                                    for (int z = 0; z < c2.iQty; z++)
                                    {
                                        CFixedMenuDish fdFind = new CFixedMenuDish();
                                        fdFind.eRefType_Extra_Or_Dept = eRefType_t.Extra;
                                        fdFind.lst_Or_Dishes.Add(ext.iExtraId);
                                        int iRemove = -1;
                                        for (int iR = 0; iRemove == -1 && iR < _Fires.lstDishes.Count; iR++)
                                            if (fdFind.ToString() == ((CFixedMenuDish)_Fires.lstDishes[iR]).ToString())
                                                iRemove = iR;

                                        if (iRemove > -1)
                                            _Fires.lstDishes.RemoveAt(iRemove);
                                    }
                                }
                            }
                            #endregion
                        }

                        #region Finish
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                        #endregion Finish
                    }
                    break;

                // Turns the focused line into a credit through SetItem_AsCredit. Credit dishes,
                // prepaid meals, fixed-menu sons and coupons are left alone. The walk-in ribbon
                // logs a copy carrying the quantity the line has after SetItem_AsCredit,
                // multiplied by two.
                case "btCreditLine":
                    {
                        if (_CashReg_Items.iFocusItemIndex >= 0)
                            if (!IsMimush())
                            {
                                CCashRegItem c1 = _CashReg_Items.GetSelecterItem;

                                if (!c1.bCreditDishes && !c1.bPrePaidMeals && !c1.bFixMenuSon && !c1.bCoupon)
                                {

                                    _CashReg_Items.SetItem_AsCredit();

                                    #region Ribbon
                                    try
                                    {
                                        if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                                        {
                                            CCashRegItem c2 = new CCashRegItem();
                                            c2.FillBy(c1);
                                            c2.iQty = Convert.ToInt16(c2.iQty * 2);
                                            CCashRegRibbon_Line_SimpleSaleLine rLine = new CCashRegRibbon_Line_SimpleSaleLine();
                                            rLine.cDiscount = c2.cDiscount;
                                            rLine.cUnitPrice = c2.cUnitPrice;
                                            rLine.eActionType = eCashRegRibbonActionType_t.BillLine;
                                            rLine.iItemInternalKey = c2.iExtraId;
                                            rLine.iQty = c2.iQty;
                                            rLine.cPrice = c2.cPrice;
                                            rLine.sDesc = c2.sDesc;
                                            _Ribbon.LogIt(rLine);
                                        }
                                    }
                                    catch (Exception ex) { CLogger.LogErr("Extra_Click_Like.Ribbon.btCreditLine 1", ex); }
                                    #endregion Ribbon
                                    RefreshItemsList();
                                }
                            }

                        #region Finish
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                        #endregion Finish
                    }
                    break;

                // Changes the focused line's unit price after a permission check. The walk-in
                // ribbon first logs the line with its quantity negated, then the changed line, so
                // the pair replaces the old entry: 2 at 10 is logged as -2 at 10, then as 2 at the
                // new price.
                case "btChangeUnitPrice":
                    {
                        if (_CashReg_Items.iFocusItemIndex >= 0)
                            if (!IsMimush() && CheckPermmission("ChangeUnitPrice"))
                            {
                                CCashRegItem ccc1 = _CashReg_Items.GetSelecterItem;
                                if (!ccc1.bCreditDishes && !ccc1.bPrePaidMeals && !ccc1.bFixMenuSon && !ccc1.bCoupon)
                                {
                                    decimal cNewPrice = 0;
                                    DlgCalculator dlgCalc = new DlgCalculator(eDlgDigits_t.Decimal);
                                    dlgCalc.ShowDialog(this);
                                    if (dlgCalc.DialogResult == DialogResult.OK)
                                    {
                                        cNewPrice = dlgCalc.dResult;

                                        #region Ribbon
                                        try
                                        {
                                            if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                                            {
                                                ccc1 = _CashReg_Items.GetSelecterItem;

                                                CCashRegItem c2 = new CCashRegItem();
                                                c2.FillBy(ccc1);
                                                c2.iQty = Convert.ToInt16(c2.iQty * -1);
                                                CCashRegRibbon_Line_SimpleSaleLine rLine = new CCashRegRibbon_Line_SimpleSaleLine();
                                                rLine.cDiscount = c2.cDiscount;
                                                rLine.cUnitPrice = c2.cUnitPrice;
                                                rLine.eActionType = eCashRegRibbonActionType_t.BillLine;
                                                rLine.iItemInternalKey = c2.iExtraId;
                                                rLine.iQty = c2.iQty;
                                                rLine.cPrice = c2.cPrice;
                                                rLine.sDesc = c2.sDesc;
                                                _Ribbon.LogIt(rLine);
                                            }
                                        }
                                        catch (Exception ex) { CLogger.LogErr("Extra_Click_Like.Ribbon 4b", ex); }

                                        _CashReg_Items.SetItem_cUnitPrice(cNewPrice);

                                        try
                                        {
                                            if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                                            {
                                                ccc1 = _CashReg_Items.GetSelecterItem;

                                                CCashRegRibbon_Line_SimpleSaleLine rLine = new CCashRegRibbon_Line_SimpleSaleLine();
                                                rLine.cDiscount = ccc1.cDiscount;
                                                rLine.cUnitPrice = ccc1.cUnitPrice;
                                                rLine.eActionType = eCashRegRibbonActionType_t.BillLine;
                                                rLine.iItemInternalKey = ccc1.iExtraId;
                                                rLine.iQty = ccc1.iQty;
                                                rLine.cPrice = ccc1.cPrice;
                                                rLine.sDesc = ccc1.sDesc;
                                                _Ribbon.LogIt(rLine);
                                            }
                                        }
                                        catch (Exception ex) { CLogger.LogErr("Extra_Click_Like.Ribbon 5b", ex); }
                                        #endregion Ribbon

                                        RefreshItemsList();
                                    }
                                }
                            }

                        #region Finish
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                        #endregion Finish
                    }
                    break;

                // Per-line discount percent, also used by the bulk discount with the percent in
                // aArgs[1]. The dialog starts at the focused line's own discount when it has one,
                // otherwise at the previous line's, so a line after one at 10% opens at 10. Ribbon
                // logging uses the same reversal pair as the unit price change.
                case "btDiscount":
                case "btDiscount_FromBulkDiscount":
                    {
                        if (_CashReg_Items.iFocusItemIndex >= 0)
                            if (!IsMimush() && CheckPermmission("ChangeDiscount"))
                            {
                                CCashRegItem c1 = _CashReg_Items.GetSelecterItem;

                                if (!c1.bCreditDishes && !c1.bPrePaidMeals && !c1.bFixMenuSon && !c1.bCoupon)
                                {
                                    decimal cDisPerCent = -1;
                                    c1 = null;
                                    // c1 is reused as the source of the default percent; at index
                                    // 0 with no discount there is no default.
                                    if (_CashReg_Items.GetSelecterItem.cDiscountPercent > 0)
                                        c1 = _CashReg_Items.GetSelecterItem;
                                    else if (_CashReg_Items.iFocusItemIndex > 0)
                                        c1 = _CashReg_Items.lst[_CashReg_Items.iFocusItemIndex - 1];

                                    bool OkToGo1 = false;
                                    if (aArgs[0] != "btDiscount_FromBulkDiscount")
                                    {
                                        DlgCalculator dlgCalc = new DlgCalculator(eDlgDigits_t.Decimal);

                                        if (c1 != null && c1.cDiscountPercent > 0)
                                            dlgCalc.cInitAmount = c1.cDiscountPercent;

                                        dlgCalc.ShowDialog(this);
                                        if (dlgCalc.DialogResult == DialogResult.OK)
                                            cDisPerCent = dlgCalc.dResult;
                                    }
                                    else
                                        cDisPerCent = Convert.ToDecimal(aArgs[1]);
                                    // Zero clears the discount. A cancelled dialog leaves -1, so
                                    // cancelling keeps the line's discount.
                                    if (cDisPerCent >= 0)
                                        OkToGo1 = true;
                                    if (OkToGo1)
                                    {

                                        #region Ribbon
                                        try
                                        {
                                            if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                                            {
                                                c1 = _CashReg_Items.GetSelecterItem;

                                                CCashRegItem c2 = new CCashRegItem();
                                                c2.FillBy(c1);
                                                c2.iQty = Convert.ToInt16(c2.iQty * -1);
                                                CCashRegRibbon_Line_SimpleSaleLine rLine = new CCashRegRibbon_Line_SimpleSaleLine();
                                                rLine.cDiscount = c2.cDiscount;
                                                rLine.cUnitPrice = c2.cUnitPrice;
                                                rLine.eActionType = eCashRegRibbonActionType_t.BillLine;
                                                rLine.iItemInternalKey = c2.iExtraId;
                                                rLine.iQty = c2.iQty;
                                                rLine.cPrice = c2.cPrice;
                                                rLine.sDesc = c2.sDesc;
                                                _Ribbon.LogIt(rLine);
                                            }
                                        }
                                        catch (Exception ex) { CLogger.LogErr("Extra_Click_Like.Ribbon 4", ex); }

                                        _CashReg_Items.SetItem_cDiscountPercent(cDisPerCent);

                                        try
                                        {
                                            if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                                            {
                                                c1 = _CashReg_Items.GetSelecterItem;

                                                CCashRegRibbon_Line_SimpleSaleLine rLine = new CCashRegRibbon_Line_SimpleSaleLine();
                                                rLine.cDiscount = c1.cDiscount;
                                                rLine.cUnitPrice = c1.cUnitPrice;
                                                rLine.eActionType = eCashRegRibbonActionType_t.BillLine;
                                                rLine.iItemInternalKey = c1.iExtraId;
                                                rLine.iQty = c1.iQty;
                                                rLine.cPrice = c1.cPrice;
                                                rLine.sDesc = c1.sDesc;
                                                _Ribbon.LogIt(rLine);
                                            }
                                        }
                                        catch (Exception ex) { CLogger.LogErr("Extra_Click_Like.Ribbon 5", ex); }
                                        #endregion Ribbon

                                        RefreshItemsList();
                                    }
                                }
                            }

                        #region Finish
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }

                        #endregion Finish
                    }
                    break;

                // Clicks on a row cell: aArgs[1] is the row index, which becomes the focus before
                // the cell's own action runs.
                case "tdChangeQty":
                case "tdChangeUnitPrice":
                case "tdChangeDiscount":
                case "Row":
                    {
                        int rowID = Convert.ToInt32(aArgs[1]);
                        _CashReg_Items.iFocusItemIndex = rowID;
                        RefreshItemsList();

                        #region Finish
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                        #endregion Finish

                        switch (aArgs[0])
                        {
                            case "tdChangeUnitPrice":
                                On_Click("btChangeUnitPrice");
                                break;

                            case "tdChangeQty":
                                {
                                    CCashRegItem c3 = _CashReg_Items.GetSelecterItem;
                                    // Lines with activity timings cannot change quantity here.
                                    if (c3.lstActvTiming != null && c3.lstActvTiming.Count > 0)
                                        return;

                                    // A typed quantity is reached through repeated increments or
                                    // decrements, so each unit follows the same rules: 2 to 5 runs
                                    // three btQtyIncrement calls, and 5 to 2 runs three
                                    // decrements. A coupon line may therefore be duplicated
                                    // instead of grown.
                                    if (!IsMimush() && CheckPermmission("ChangeQty"))
                                    {
                                        int iNew = 1;
                                        int iOld = 1;
                                        DlgCalculator dlgCalc = new DlgCalculator(eDlgDigits_t.Integer);
                                        if (c3 != null)
                                            dlgCalc.iInitAmount = iOld = _CashReg_Items.GetSelecterItem.iQty;
                                        dlgCalc.ShowDialog(this);
                                        if (dlgCalc.DialogResult == DialogResult.OK)
                                        {
                                            iNew = dlgCalc.iResult;

                                            if (iNew > iOld)
                                            {
                                                for (int i = iOld; i < iNew; i++)
                                                    On_Click("btQtyIncrement");
                                            }
                                            else if (iNew < iOld)
                                            {
                                                for (int i = iOld; i > iNew; i--)
                                                    On_Click("btQtyDecrement");
                                            }
                                        }
                                    }
                                }
                                break;

                            case "tdChangeDiscount":
                                On_Click("btDiscount");
                                break;
                        }

                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                    }
                    break;

                // Department buttons carry their id in the iDeptId attribute. Ids above -99 open
                // the department and set the header; -99 and below open the find dialog instead.
                case "btDept":
                    {
                        CLogger.LogErr(string.Format("On_Click: {0}", "btDept"));

                        elm = webBrowser1.Document.GetElementById(sId);
                        short iDeptId = Convert.ToInt16(elm.GetAttribute("iDeptId"));

                        // Back (-1) does nothing while the view is already at the configured top
                        // department.
                        if (iDeptId == -1 && _iTopLevelDept > 0 && _iCurrDept == _iTopLevelDept)
                            break;

                        CLogger.LogErr(string.Format("On_Click: iDeptId {0}", "iDeptId"));
                        _iCurrDept = iDeptId;
                        if (iDeptId > -99)
                        {
                            LoagGui(iDeptId);
                            CLogger.LogErr(string.Format("On_Click: {0}", "LoagGui"));
                            try
                            {
                                elm = webBrowser1.Document.GetElementById("sCurrDesc");
                                elm.InnerHtml = "";
                                if (iDeptId > -1)
                                    elm.InnerHtml = _lstDepts.GetDept_ByDeptId(iDeptId).sDesc;
                            }
                            catch { }
                        }
                        else
                            On_Click("btFind");
                    }
                    break;

                // Finds an extra from a list built by the eighth '~' section of ClientList_Like
                // for the reservation item, with "bActive = 1 and" inserted after every WHERE. A
                // positive numeric result is added as an item through btExtra; a cancel moves
                // focus back to the main box.
                case "btFind":
                    {
                        frmList dlg = new frmList(_Token, _mdb);
                        dlg.bHidebtNewClient = true;
                        dlg.Title = _Token.Dictionary.Translate("Find", _Token.eLang) + " " + _Token.Dictionary.Translate("Room", _Token.eLang);
                        dlg.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");
                        sSQL = _mdb.SQLQuery("ClientList_Like");
                        sSQL = sSQL.Replace("@iItemId", _iResItemId.ToString());
                        sSQL = sSQL.Split(Convert.ToChar("~"))[7];
                        sSQL = sSQL.Replace("WHERE", "WHERE bActive = 1 and ");
                        string sFind = "";
                        string sRet = "";

                        dlg.sSQL = sSQL;
                        dlg.bAllowZeroLengthFind = true;
                        dlg.sFindWord = sFind.Replace("'", "''");

                        dlg.ShowDialog(this);
                        if (dlg.DialogResult == DialogResult.OK)
                        {
                            try
                            {
                                // '^' in the returned value becomes ';'. A value that is then not
                                // a plain integer adds nothing.
                                sRet = dlg.sRetVal.Replace("^", ";");
                            }
                            catch
                            {
                                sRet = "0";
                            }

                            if (sRet.Length > 0)
                            {
                                int iSelectedId_ThatFireFromGivenSignExtra_or_Creditline = 0;

                                try
                                {
                                    iSelectedId_ThatFireFromGivenSignExtra_or_Creditline = Convert.ToInt32(sRet);
                                }
                                catch { }

                                if (iSelectedId_ThatFireFromGivenSignExtra_or_Creditline > 0)
                                    On_Click("btExtra;" + iSelectedId_ThatFireFromGivenSignExtra_or_Creditline.ToString());
                            }
                        }
                        else
                        {
                            #region Finish
                            try
                            {
                                elm = wbRigntBottom.Document.GetElementById("tbsMain");
                                elm.Focus();
                            }
                            catch { }
                            #endregion Finish
                        }
                    }
                    break;

                // Adds an item to the bill through Extra_Click. The format is btExtra;extraId,
                // optionally followed by flag parts. From btFindByCoupon it is followed by a fixed
                // 1, the full barcode, the coupon quantity, the use barcode and the search text.
                case "btExtra":
                    {
                        if (IsMimush())
                        {
                            CLogger.LogErr(string.Format("On_Click: {0}", "IsMimush"));
                            // In mimush state, only clicks carrying IS_SAME_MIMUSH get through.
                            // IndexOf gives -1 when the flag is absent, and it cannot be at 0
                            // because the command comes first.
                            if (sId.IndexOf("IS_SAME_MIMUSH") <= 0)
                                return;
                        }
                        RealizeType prType;
                        bool bTHIS_CLICK_IS_MIMUSH = sId.IndexOf("THIS_CLICK_IS_MIMUSH") > 0;

                        // Three parts or fewer are item clicks, mimush or not depending on the
                        // THIS_CLICK_IS_MIMUSH flag; more parts mark a coupon.
                        if (aArgs.Length <= 3)
                        {
                            CLogger.LogErr(string.Format("On_Click: {0}", "a.Length <= 3"));
                            prType = bTHIS_CLICK_IS_MIMUSH ? RealizeType.IS_MIMUSH : RealizeType.NOT_MIMUSH;
                        }
                        else
                            prType = RealizeType.IS_COUPON;

                        // Walk-in registers that ask for the room first: on an empty bill with no
                        // client, the client panel is shown and room selection opened. If there is
                        // still no client, the clerk is asked to confirm with messages 421 and
                        // 360, and a Cancel result ends the click.
                        if (!bTHIS_CLICK_IS_MIMUSH)
                        {
                            CLogger.LogErr(string.Format("On_Click: {0}", "!bTHIS_CLICK_IS_MIMUSH"));
                            if (_bCashReg_AlwaysAskRoomFirst && _CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                            {
                                CLogger.LogErr(string.Format("On_Click: {0}", "_bCashReg_AlwaysAskRoomFirst && _CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer"));
                                if (_Client == null || _Client.iClientId == 0)
                                {
                                    if (_CashReg_Items.lst.Count == 0)
                                    {
                                        // Show ClientPanel,
                                        if (_bHideClient)
                                            On_Click("btShowHideClient");

                                        // Change to Select Room mode
                                        On_Click("btSelectRoom");

                                        if (_Client == null || _Client.iClientId == 0)
                                        {
                                            if (CMsg.Show(this, _Token, _mdb.Msg(421, _Token.eLang) + "\n" + _mdb.Msg(360, _Token.eLang),
                                                                                         MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Cancel)
                                                return;
                                        }
                                    }
                                }
                            }
                        }

                        // Parts 3 to 6 are passed through when present and null otherwise.
                        short iExtraId = Convert.ToInt16(aArgs[1]);
                        Extra_Click(iExtraId, prType, aArgs.Length > 3 ? aArgs[3] : null,
                            aArgs.Length > 4 ? aArgs[4] : null, aArgs.Length > 5 ? aArgs[5] : null, aArgs.Length > 6 ? aArgs[6] : null);
                        RefreshItemsList();

                        #region Finish
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                        #endregion Finish
                    }
                    break;

                // With a client selected, the first btChangeClient clears it and the second opens
                // selection; without one, a single call opens selection.
                case "lblClientName_2":
                case "btChangeClient_2":
                    {
                        if (_Client.iClientId > 0)
                            On_Click("btChangeClient");

                        On_Click("btChangeClient");

                    }
                    break;

                // Selects or clears the client. With none selected, the first '~' section of
                // ClientList_Like drives the client list, and a cancel or an unparsable result
                // gives 0. With one selected, a selected room line is released through
                // btSelectRoom, the client is cleared and the panel hidden.
                case "btChangeClient":
                    {
                        int iCustNo = 0;

                        elm = webBrowser1.Document.GetElementById(sId);

                        if (_Client.iClientId == 0)
                        {
                            frmList dlg = new frmList(_Token, _mdb);
                            dlg.Title = _Token.Dictionary.Translate("ClientsList", _Token.eLang);
                            dlg.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");

                            sSQL = _mdb.SQLQuery("ClientList_Like");
                            sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
                            sSQL = sSQL.Split(Convert.ToChar("~"))[0];

                            dlg.sSQL = sSQL;
                            dlg.sFindWord = "";

                            dlg.ShowDialog(this);
                            if (dlg.DialogResult == DialogResult.OK)
                            {
                                try
                                {
                                    iCustNo = Convert.ToInt32(dlg.sRetVal);
                                }
                                catch
                                {
                                    iCustNo = 0;
                                }
                            }
                            _Client.iClientId = iCustNo;
                        }
                        else
                        {
                            if (_RoomChargeInfo != null && _RoomChargeInfo.iReservationsLineId > 0)
                                On_Click("btSelectRoom");

                            _Client.iClientId = 0;

                            _bHideClient = true;
                            HtmlElement elm2 = wbRigntBottom.Document.GetElementById("divClient");
                            wbRigntBottom.Document.InvokeScript(_bHideClient ? "Hide" : "Show", new string[] { elm2.Id });
                            Gui_ClientName = "";
                        }

                        // An id of 0 falls back to the walk-in customer, whose display keeps the
                        // id box enabled and offers 'select Client'. A real client disables the id
                        // box, offers 'Clear Client', shows the panel and reloads the GUI.
                        int iWalkIn = _WalkInCustomer.iClientId;
                        if (iCustNo == 0)
                            iCustNo = iWalkIn;

                        if (iCustNo > 0)
                        {
                            string sName = _mdb.sClientName(_Token.iItemId, iCustNo);
                            elm = wbRigntBottom.Document.GetElementById("lblClient");
                            elm.InnerHtml = sName;
                            if (iCustNo == iWalkIn)
                            {
                                Gui_ClientName = "";
                                elm = wbRigntBottom.Document.GetElementById("tbsWalkInCustomer_Id");
                                elm.SetAttribute("value", "");
                                elm.SetAttribute("disabled", "");

                                elm = webBrowser1.Document.GetElementById(sId);
                                elm.SetAttribute("title", _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("Client", _Token.eLang));
                            }
                            else
                            {
                                Gui_ClientName = sName;
                                elm = wbRigntBottom.Document.GetElementById("tbsWalkInCustomer_Id");
                                elm.SetAttribute("value", "");
                                elm.SetAttribute("disabled", "disabled");

                                elm = webBrowser1.Document.GetElementById(sId);
                                elm.SetAttribute("title", _Token.Dictionary.Translate("Clear", _Token.eLang) + " " + _Token.Dictionary.Translate("Client", _Token.eLang));

                                _bHideClient = false;
                                HtmlElement elm2 = wbRigntBottom.Document.GetElementById("divClient");
                                wbRigntBottom.Document.InvokeScript(_bHideClient ? "Hide" : "Show", new string[] { elm2.Id });

                                LoagGui();
                            }
                        }

                        #region Finish
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                        #endregion Finish
                    }
                    break;

                // Picks a dish for a credit entry: aArgs[1] is the entry's index in _CreditDishes,
                // and the element's sDish attribute defines the dish. After a choice the entry is
                // removed and the next identical entry, matched by ToString, is offered, so a menu
                // with two identical credits asks twice. Choosing 'not now' or cancelling stops.
                case "btCreditDish":
                    {
                        // Credit dishes are added one at a time, whatever multiplier was set.
                        _iMultiply = 1;
                        int iCreditNo = Convert.ToInt32(aArgs[1]);
                        elm = webBrowser1.Document.GetElementById(sId);
                        string sDish = elm.GetAttribute("sDish");

                        CFixedMenuDish sdFixDish = new CFixedMenuDish();
                        sdFixDish.FromString(sDish);

                        while (sdFixDish != null)
                        {
                            Dlg_SelectItem dlg = new Dlg_SelectItem(_Token, _mdb, sdFixDish.lst_Or_Dishes, _lstDepts, _lstExtras);
                            dlg.bShowNotNowCancel = true;
                            dlg.ShowDialog(this);

                            if (dlg.DialogResult == DialogResult.OK)
                            {
                                bool bFromeCreditDish = true;
                                Extra_Click_Like(dlg.RetValItem.iExtraId, true, null, null,
                                    bFromeCreditDish, sDish);

                                // iCreditNo is updated in the loop below to the index of the next
                                // identical entry.
                                _CreditDishes.lstDishes.RemoveAt(iCreditNo);

                                LoagGui(_iCurrDept);    //Refresh Credit/PaidOut/Invoice Buttons
                                RefreshItemsList();

                                string sSaveCurr = sdFixDish.ToString();

                                sdFixDish = null;
                                for (int i = 0; sdFixDish == null && i < _CreditDishes.lstDishes.Count; i++)
                                {
                                    CFixedMenuDish sdTemp = (CFixedMenuDish)_CreditDishes.lstDishes[i];
                                    if (sdTemp.ToString() == sSaveCurr)
                                    {
                                        iCreditNo = i;
                                        sdFixDish = new CFixedMenuDish();
                                        sdFixDish.FromString(sdTemp.ToString());
                                    }
                                }
                            }
                            else
                            {
                                sdFixDish = null;
                            }
                        }

                        #region Finish
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                        #endregion Finish
                    }
                    break;

                // Kitchen remark for the focused line, typed on the keyboard dialog; a cancel
                // keeps the old remark.
                case "btKitchenRemark":
                    {
                        CCashRegItem c1 = _CashReg_Items.GetSelecterItem;

                        if (c1 == null)
                            return;

                        DlgKeyboard dlg = new DlgKeyboard(_Token);

                        dlg.ShowDialog(this);
                        if (dlg.DialogResult == DialogResult.OK)
                        {
                            c1.sRemark = dlg.sResult;

                            RefreshItemsList();
                        }
                        #region Finish
                        try
                        {
                            elm = wbRigntBottom.Document.GetElementById("tbsMain");
                            elm.Focus();
                        }
                        catch { }
                        #endregion Finish
                    }
                    break;

                // Walk-in group sum. Turning it on stores 0 in cGroupSum. Turning it off prints
                // the stored amount, or 0 when the parameter cannot be read, and then resets it.
                // Paid checkouts add to it while it is on.
                case "btGroupSum":
                    {
                        if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer)
                        {
                            if (!IsGroupSum_ON)
                            {
                                IsGroupSum_ON = true;
                                _mdb.SetParam("cGroupSum", (0).ToString());
                                AddToGroupSum(0);
                            }
                            else
                            {
                                decimal cAmount = 0;

                                try
                                {
                                    cAmount = Convert.ToDecimal(_mdb.GetParam("cGroupSum"));
                                }
                                catch { }

                                CPrintingProcs.PosPrint_GroupSum(_Token, _mdb, _Token.iInvoiceItemId, cAmount, _Token.eLang);
                                IsGroupSum_ON = false;
                                AddToGroupSum(0);
                            }
                        }
                    }
                    break;

                // Adds items found from a scanned coupon. Nothing happens when CouponCompany is
                // empty.
                case "btFindByCoupon":
                    {
                        if (CouponCompany.Count == 0) break;
                        var regDlg = new RegCouponRecieving(_Token, _mdb, _iResItemId);

                        foreach (var cCpEx in TryFindingExtraFromCoupon())
                        {
                            // A coupon whose full barcode matches an active item in
                            // RetVal_ItemsList with different search text is refused with message
                            // 2013, which ends the whole command.
                            if (RetVal_ItemsList != null)
                            {
                                foreach (var item in RetVal_ItemsList)
                                {
                                    if (!string.IsNullOrEmpty(item.FullBarcode) && item.bActive)
                                    {
                                        if (cCpEx.Use.FullBarcode == item.FullBarcode)
                                        {
                                            if (cCpEx.Use.Search != item.Search)
                                            {
                                                CMsg.Show(_Token, _mdb.Msg(2013, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                return;
                                            }
                                        }
                                    }
                                }
                            }

                            int compNum = 0;
                            try
                            {
                                compNum = regDlg.CouponToCompany(cCpEx.CouponId);
                            }
                            catch { }

                            // Companies other than the three handled by name must pass the
                            // dialog's validity check on the use barcode. A failure, or a use
                            // barcode that is not a number, shows message 2012 and ends the
                            // command.
                            if (compNum != (int)eExternalCouponCompanies.Ilan && compNum != (int)eExternalCouponCompanies.newIsrael && compNum != (int)eExternalCouponCompanies.MidaLia)
                            {
                                bool bValidCoupon = false;
                                try
                                {
                                    bValidCoupon = regDlg.ValidMidaLiaCoupon(_Token.iItemId, int.Parse(cCpEx.Use.UseBarcode));
                                }
                                catch { }

                                if (!bValidCoupon)
                                {
                                    CMsg.Show(_Token, _mdb.Msg(2012, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    return;
                                }
                            }

                            // The coupon's quantity becomes the multiplier, and its id, coupon
                            // item and value are kept for btExtra and for checkout.
                            _iMultiply = cCpEx.Qty;

                            _iLastCouponId = cCpEx.CouponId;
                            _iLastCouponItemId = cCpEx.CouponItemId;
                            _cLastCouponValue = cCpEx.Value;

                            // Passes the coupon through btExtra arguments. MidaLia uses the scanned
                            // quantity, other companies use the use quantity.
                            On_Click($"btExtra;{cCpEx.ExtraId};1;{cCpEx.Use?.FullBarcode};{(compNum == (int)eExternalCouponCompanies.MidaLia ? cCpEx.Qty.ToString() : cCpEx.Use?.Quantity)};{cCpEx.Use?.UseBarcode};{cCpEx.Use?.Search}");
                            // Only the coupon id is reset after each item. The coupon item id
                            // stays set for checkout, which uses it for coupon lines that have
                            // none of their own.
                            _iLastCouponId = 0;
                        }
                    }
                    break;
            }
        }
    }
}
