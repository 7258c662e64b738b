/*
 * Routes toolbar clicks from the main MDI window to opening, activating or refreshing child
 * screens. It also carries display requests from background threads onto the UI thread: progress
 * bar, reminders, message boxes, status labels, and the progress and mailing monitor windows.
 * bt_Click parses an id such as "name;arg" and handles toolbar-only actions such as exit, width
 * toggle, font size and the group-reservations expander. It then checks permission and either
 * reactivates a form already found by IsFormOpen or builds a new one, finally storing H1 and
 * sPrevSId for the next click. SetFalseAtarm and UnSetFalseAtarm set and clear a bFalseAlarm flag
 * on four form types around activation and creation. Each Display method re-invokes itself through
 * a delegate when called off the UI thread and swallows any exception from Invoke. The shared
 * fields _fMsg, _fProgMsg and _fSendMailMonitor hold windows that are created on the first
 * non-empty call and closed and cleared on an all-empty call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Globalization;
using GalvaRix;
using EZMisc;
using CalvoNix;
using GarbeZa.Forms;
using EZInvoice;
using EldeTro;
using EZdb;
using System.Collections.Generic;

namespace MidaLia
{	
    public partial class Form1 : System.Windows.Forms.Form, GalvaRix.ISmsSender, GalvaRix.RoomsBoard.IBlockRoom, GalvaRix.RoomsBoard.IBrainUser,
      GalvaRix.RoomsBoard.IDynamicCheckInOutDayUse, EldeTro.IRoomingListLine, GalvaRix.RoomsBoard.IBezeqAlarmSystem
    {
        /// <summary>
        /// sId is split on ';', so "btFontSize;2" gives ss[0] "btFontSize" and ss[1] "2". The first
        /// switch may rewrite ss[0] before the later switches use it to find or build a form, so
        /// the screen opened can differ from sId. sId itself is rewritten only for Logo, and the
        /// CashRegister and frmStatistics checks near the end compare the raw sId.
        /// </summary>
        public void bt_Click(string sId)
        {
            // Runs first on every click, including Exit and the width toggle that returns early.
            _Settings.Token.MarkSystemClicked();
            string[] ss = sId.Split(Convert.ToChar(";"));
            bool bAccess = true;
            Form fForm;

            try
            {
                // A pending value in iItemLicense_Changed is consumed once: read, cleared, and
                // turned into an event if it names a different license. Any failure in this block
                // is swallowed so the click still proceeds.
                string sWasChanged = _mdb.GetParam("iItemLicense_Changed");
                if (sWasChanged == null) sWasChanged = "";

                if (sWasChanged.Length > 0)
                {
                    int iOldLicense = 0;
                    // A non-numeric stored value leaves iOldLicense at 0, so no event is raised,
                    // but the parameter is still cleared below.
                    try { iOldLicense = Convert.ToInt32(sWasChanged); }
                    catch { }

                    // Cleared before the event is raised, so even if RaiseEvent throws (caught by
                    // the outer catch) the next click will not raise it again.
                    _mdb.SetParam("iItemLicense_Changed", "");

                    // Example: a stored "3" while the token's license is 5 raises
                    // ItemLicense_Changed with "3"; a stored "5" matching the current license is
                    // just cleared.
                    if ((iOldLicense > 0) && (iOldLicense != _Settings.Token.iLicenseType))
                    {
                        _Settings.Token.GeneralEvent.RaiseEvent("ItemLicense_Changed", iOldLicense.ToString());
                    }
                }
            }
            catch { }


            // Handles toolbar actions that are not screens and remaps ids that stand for another
            // screen; any ss[0] left here that matches no form case ends with fForm null.
            switch(ss[0])
            {
                case "Exit":
                    // Sets bFalseAlarm on each of these four forms that is open, then closes the
                    // main window. The flags are not cleared afterwards. The case ends with break,
                    // so the rest of the method still runs with ss[0] "Exit".
                    SetFalseAtarm("frmReservations");
                    SetFalseAtarm("frmCRM");
                    SetFalseAtarm("frmStatistics");
                    SetFalseAtarm("Reception");
                    Close();
                    break;
                case "btGroupReservations":
                    // In wide mode the button expands or collapses an HTML section of the toolbar
                    // browser and opens nothing. In narrow mode it is remapped to the last
                    // reservation display.
                    if (_eToolBarWidth == eToolBarWidth_t.WIDE)
                    {
                        HtmlElement Note = this.webBrowser1.Document.GetElementById("divGroupReservations");
                        // The section is treated as hidden when its inline style text lacks
                        // "block". The arrow image src swaps the substring "Down" for "Up" or
                        // back, e.g. a path ending "_Down.png" becomes "_Up.png". The element id
                        // stays "BroupRes_Arrow_Down" in both directions.
                        if (Note.Style.IndexOf("block") == -1)
                        {
                            this.webBrowser1.Document.InvokeScript("Show", new String[] { Note.Id });
                            Note = this.webBrowser1.Document.GetElementById("BroupRes_Arrow_Down");
                            Note.SetAttribute("src", Note.GetAttribute("src").Replace("Down", "Up"));

                            // The current width is reapplied only after expanding, not after
                            // collapsing.
                            SetToolBarWidth(this._eToolBarWidth);
                        }
                        else
                        {
                            this.webBrowser1.Document.InvokeScript("Hide", new String[] { Note.Id });
                            Note = this.webBrowser1.Document.GetElementById("BroupRes_Arrow_Down");
                            Note.SetAttribute("src", Note.GetAttribute("src").Replace("Up", "Down"));
                        }                        
                        break;
                    }
                    else
                    {
                        try
                        {
                            // ss[0] becomes the stored LastResDisplay, so the code below opens
                            // that screen. A null value or a failed read falls back to
                            // frmReservations.
                            ss[0] = _mdb.GetParam("LastResDisplay");
                            if (ss[0] == null) ss[0] = "frmReservations";							
                        }
                        catch
                        {
                            ss[0] = "frmReservations";
                        }
                   }
                    break;

                // Flips the width and persists the choice as "Narrow" or "Wide". It returns at
                // once, so no form handling runs and H1 and sPrevSId keep their previous values.
                case "btNarrow":
                   if(this._eToolBarWidth == eToolBarWidth_t.WIDE)
                    {
                      SetToolBarWidth(eToolBarWidth_t.NARROW);
                      _mdb.SetParam("LastToolBarWidth", "Narrow");
                    }
                    else
                    {
                      SetToolBarWidth(eToolBarWidth_t.WIDE);
                      _mdb.SetParam("LastToolBarWidth", "Wide");
                    }
                    return;

                case "frmReservations":
                case "frmOccupancy":
                case "DayUseBoard":
                case "Reception":
                    // Remembers which of these four displays was chosen last; the narrow-mode
                    // group reservations button reads it back. break lets the screen open below.
                    _mdb.SetParam("LastResDisplay", sId);
                    break;

              case "btFontSize":
                // Expects an id like "btFontSize;N" with numeric N, which is passed to
                // ChangeFontSize before the toolbar is rebuilt. ss[0] stays "btFontSize", which
                // opens nothing.
                ChangeFontSize(Convert.ToInt32(ss[1]));
                LoadMainToolBar();
                break;

              case "Logo":
                // Both sId and ss[0] are redirected to the opening page. If it is already open, it
                // is closed and recreated below.
                sId = "frmOpeningPage";
                ss[0] = "frmOpeningPage"; break;
            }
            // Permission gate: only frmStatistics can clear bAccess, when the user is below
            // Manager and not Admin. Every other id keeps access.
            switch (ss[0])
            {
                case "frmStatistics":
                    bAccess = (_Settings.Token.eUserPermission >= eUserPermission_t.Manager || _Settings.Token.eUserPermission == eUserPermission_t.Admin);
                    break;
                case "frmReports":
                    break;
                case "frmInvoices":
                    break;
                case "frmCRM":
                    break;
                case "frmReservations":
                    break;
                case "Help":
                    break;
                case "ContactUs":
                    break;
                case "Reception":
                    break;
                case "PlanningBoard":
                    break;
                case "Marketing":
                    break;
                case "Restaurant":
                    break;
                case "Inquiries":
                    break;
            }
            if (!bAccess)
            {
                // Returns before H1 and sPrevSId are updated, so the previous screen stays
                // recorded as current.
                CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            try { Form fActive = ActiveMdiChild; }
            catch(Exception e) { CLogger.LogErr("Form1.btClick.fActive", e); }
            // An open form with this id is brought forward and refreshed instead of creating a
            // second copy.
            fForm = IsFormOpen(ss[0]);
            if (fForm != null)
            {
                // Both the previous and the target forms are flagged while Activate runs, then
                // cleared in reverse order. Ids outside the four types handled by SetFalseAtarm
                // pass through untouched.
                SetFalseAtarm(sPrevSId);
                SetFalseAtarm(ss[0]);
                fForm.Activate();
                UnSetFalseAtarm(ss[0]);
                UnSetFalseAtarm(sPrevSId);

                fForm.WindowState = FormWindowState.Maximized;
                // Per-type refresh of the reused form. The opening page is instead closed and
                // replaced by a fresh maximized child.
                switch (ss[0])
                {
                    case "Reception":
                        ((Reception)fForm).RefreshLists();
                        break;
                    case "Restaurant":
                        ((Restaurant)fForm).RefreshLists();
                        break;
                    case "frmCRM":
                        ((frmCRM)fForm).RefreshLists(true);
                        break;
                    case "frmStatistics":
                        ((frmStatistics)fForm).RefreshDisplay();
                        break;
                    case "CashRegister":
                        ((CashRegister)fForm).MyActivate();
                        break;
                    case "frmOpeningPage":
                        fForm.Close();
                        frmOpeningPage fOpeningPage = new frmOpeningPage(_Settings, _mdb);
                        fOpeningPage.MdiParent = this;
                        fOpeningPage.Show();
                        fOpeningPage.WindowState = FormWindowState.Maximized;
                        break;
                }
                // Jumps past creation and past the final UnSetFalseAtarm(sPrevSId), which was
                // already called above.
                goto Breakout;
            }

            // The previous screen stays flagged while the new form is built and shown; the flag is
            // cleared after the if block below.
            SetFalseAtarm(sPrevSId);
            switch (ss[0])
            {
                case "Reception":
                    fForm = new Reception(_Settings);
                    fForm.Text = _mdb.Translate("Reception", _Settings.Token.eLang);
                    break;
                case "Restaurant":
                    fForm = new Restaurant(_Settings.Token, _Settings.mdb, _Settings.Token.iItemId);
                    fForm.Text = _mdb.Translate("Restaurant", _Settings.Token.eLang);
                    fForm.Name = "Restaurant";
                    break;
                case "frmReservations":
                    fForm = new frmReservations(_Settings);
                    fForm.Text = _mdb.Translate("Calendar", _Settings.Token.eLang);
                    break;
                case "frmOccupation":
                case "frmOccupancy":
                    // Before the occupancy board opens, the fifth "~"-separated part (index 4) of
                    // the "Misc" query text is run with its placeholders replaced as text. For
                    // example, head office with item 12 puts "1" and "12" in place of @bHeadOffice
                    // and @iItemId. Any returned row shows message 72 and opens SIRoomsNames
                    // instead, leaving fForm null so no board opens.
                    string sSQL = _mdb.SQLQuery("Misc");
                    sSQL = sSQL.Split(Convert.ToChar("~"))[4];
                    sSQL = sSQL.Replace("@bHeadOffice", _Settings.Token.bHeadOffice ? "1" : "0");
                    sSQL = sSQL.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                    if (_mdb.ds(sSQL).Tables[0].Rows.Count > 0)
                    {
                        CMsg.Show(_Settings.Token, _mdb.Msg(72, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        MidaLia.MyClasses.COpenForms.OpenFrm(this, _Settings, "SIRoomsNames");
                        break;
                    }
                    fForm = new CalendarRooms(_Settings, eRoomCalMode_t.Regular);
                    fForm.Text = _mdb.Translate("board", _Settings.Token.eLang);
                    fForm.Name = "frmOccupancy";
                    break;
                case "frmCRM":
                    fForm = new frmCRM(_Settings);
                    break;
                case "frmStatistics":
                    fForm = new frmStatistics(_Settings);
                    ((frmStatistics)fForm).RefreshDisplay();
                    fForm.Text = _mdb.Translate("Statistics", _Settings.Token.eLang);
                    break;
              case "frmInvoices":
                fForm = new frmInvoiceBooks(_Settings.Token, _mdb);
                fForm.Name = "frmInvoices";
                    break;
                case "frmReports":
                    fForm = new frmReports(_Settings);
                    fForm.Text = _mdb.Translate("Reports", _Settings.Token.eLang);
                    break;
                case "ActivitiesBoard":
                    fForm = new ActivitiesBoard(_Settings, _mdb);
                    fForm.Text = _mdb.Translate("activities", _Settings.Token.eLang);
                    fForm.Name = "ActivitiesBoard";
                    break;
                case "AttractionsBoard":
                    fForm = new AttractionsBoard(_Settings, _Settings.Token, _mdb);
                    fForm.Text = _mdb.Translate("Attractions", _Settings.Token.eLang);
                    fForm.Name = "AttractionsBoard";
                    break;
                case "DayUseBoard":
                    fForm = new DayUseBoard(_Settings, _mdb);
                    fForm.Text = _mdb.Translate("DayUse", _Settings.Token.eLang);
                    fForm.Name = "DayUseBoard";
                    break;
                case "Help":
                    // Help and ContactUs build no MDI child; ContactUs runs modally here. fForm
                    // stays null, so H1 becomes "".
                    helpToolStripMenuItem_Click((Object)this, new EventArgs());
                    break;
                case "ContactUs":
                    frmConnectUs fConnectUs = new frmConnectUs(_Settings);
                    fConnectUs.ShowDialog();
                    break;
                case "PlanningBoard":
                    fForm = new MidaLia.Forms.PlanningBoard(_Settings.Token, _mdb);
                    break;
                case "Marketing":
                    // For a foreign item the call-center item id is passed, otherwise the parent
                    // item id; Inquiries below uses the same choice.
                    fForm = new GarbeZa.Forms.Marketing(_Settings.Token, _mdb, _Settings.Token.Item.bForeignItem ? _Settings.Token.Item.iCallCntrItemId : _Settings.Token.Item.iParentItemId);
                    break;
                case "CashRegister":
                    fForm = new GarbeZa.Forms.CashRegister(_Settings.Token, _Settings.Token.iItemId, _mdb, eCashRegisterForm_t.WalkInCustomer);
                    ((CashRegister)fForm).bCustumButtonsEnabled = true;

                    // An optional top-level department comes from iCashRegistr_TopLevelDept. A
                    // missing, non-numeric or out-of-Int16 value leaves -1, and only positive
                    // values are applied.
                    Int16 iTopLevelDept = -1;
                    try { iTopLevelDept = Convert.ToInt16(_mdb.GetParam("iCashRegistr_TopLevelDept")); }
                    catch { }
                    if (iTopLevelDept > 0)
                        ((CashRegister)fForm).iTopLevelDept = iTopLevelDept;

                    break;
                case "ActvAirPortBoard":
                    fForm = new MidaLia.Forms.ActvAirPortBoard(_Settings.Token, _mdb);
                    break;
                case "Inquiries":
                    // Inquiries opens only when the parent item's license has bit 8192 set;
                    // otherwise fForm stays null and nothing opens.
                    if ((_Token.GetItem(_Token.iParentItemId).iLicenseType & 8192) > 0)
                        fForm = new GarbeZa.Forms.Inquiries(_mdb, _Settings.Token, _Settings.Token.Item.bForeignItem ? _Settings.Token.Item.iCallCntrItemId : _Settings.Token.Item.iParentItemId);
                    break;
            }
            if (fForm != null)
            {
                bool bNonModalForm = false;

                // The cash register becomes a separate top-level window only when
                // bCashRegSaparateWindow equals true.ToString(), i.e. "True"; every other form
                // becomes an MDI child of this window.
                if (sId == "CashRegister")
                    bNonModalForm = _mdb.GetParam("bCashRegSaparateWindow") == true.ToString();

                if (!bNonModalForm)
                    fForm.MdiParent = this;

                // bFalseAlarm is held true on these two form types while Show and maximizing run,
                // then cleared.
                if (sId == "frmStatistics")
                    ((frmStatistics)(fForm)).bFalseAlarm = true;
                else if (sId == "CashRegister")
                    ((CashRegister)(fForm)).bFalseAlarm = true;

                fForm.Show();
                fForm.WindowState = FormWindowState.Maximized;

                if (sId == "frmStatistics")
                    ((frmStatistics)(fForm)).bFalseAlarm = false;
                else if (sId == "CashRegister")
                    ((CashRegister)(fForm)).bFalseAlarm = false;
            }

            UnSetFalseAtarm(sPrevSId);

        Breakout:

            try
            {
                // H1 takes the text of the form opened or activated, or "" when no form resulted,
                // e.g. Help, ContactUs, Exit or a blocked occupancy board.
                H1 = (fForm == null || fForm.Text == null) ? ("") : (fForm.Text);
            }
            catch
            {
                H1 = "";
            }

            // Stores the resolved id, not sId, so after a remap the next click flags the screen
            // actually opened.
            sPrevSId = ss[0];
        }


        /// <summary>
        /// Sets bFalseAlarm on an open form with this id, but only for four ids, each cast to its
        /// own type. Other ids and closed forms are ignored, so passing an empty or unknown
        /// sPrevSId does nothing.
        /// </summary>
        private void SetFalseAtarm(string sId)
        {
            Form fForm = IsFormOpen(sId);
            if (fForm != null)
            {
                switch (sId)
                {
                    case "frmReservations":
                        ((frmReservations)fForm).bFalseAlarm = true;
                        break;
                    case "frmCRM":
                        ((frmCRM)fForm).bFalseAlarm = true;
                        break;
                    case "Reception":
                        ((Reception)fForm).bFalseAlarm = true;
                        break;
                    case "frmStatistics":
                        ((frmStatistics)fForm).bFalseAlarm = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Mirror of SetFalseAtarm that clears the flag on the same four form types.
        /// </summary>
        private void UnSetFalseAtarm(string sId)
        {
            Form fForm = IsFormOpen(sId);
            if (fForm != null)
            {
                switch (sId)
                {
                    case "frmReservations":
                        ((frmReservations)fForm).bFalseAlarm = false;
                        break;
                    case "frmCRM":
                        ((frmCRM)fForm).bFalseAlarm = false;
                        break;
                    case "Reception":
                        ((Reception)fForm).bFalseAlarm = false;
                        break;
                    case "frmStatistics":
                        ((frmStatistics)fForm).bFalseAlarm = false;
                        break;
                }
            }
        }

        private delegate void Refresh_ThreadSafeCallback();
        /// <summary>
        /// Called from a worker thread, it re-invokes itself on the UI thread and blocks until
        /// done. Any exception from Invoke is swallowed, so a failed refresh is silent.
        /// </summary>
        public void Refresh_ThreadSafe()
        {
            if (this.InvokeRequired)
            {
                Refresh_ThreadSafeCallback d = new Refresh_ThreadSafeCallback(Refresh_ThreadSafe);
                try { this.Invoke(d, new object[] { }); }
                catch { }
            }
            else
              this.Refresh();
        }

        private delegate void TranslateMenuCallback();
        /// <summary>
        /// Same pattern as Refresh_ThreadSafe, running Translate on the UI thread.
        /// </summary>
        public void TranslateMenu_ThreadSafe()
        {
            if (this.InvokeRequired)
            {
                TranslateMenuCallback d = new TranslateMenuCallback(TranslateMenu_ThreadSafe);
                try { this.Invoke(d, new object[] { }); }
                catch { }
            }
            else 
                this.Translate();
        }

        delegate void DisplayConnectToServerCallback(Boolean bShow, bool bError);
        /// <summary>
        /// The progress bar's InvokeRequired decides the thread switch, but the call is marshalled
        /// through the form.
        /// </summary>
        public void DisplayConnectToServer(Boolean bShow, bool bError)
        {
            if (progressBar1.InvokeRequired)
            {
                DisplayConnectToServerCallback d = new DisplayConnectToServerCallback(DisplayConnectToServer);
                try { this.Invoke(d, new object[] { bShow, bError }); }
                catch { }
            }
            else
            {
                // Each shown call advances the bar one step and wraps to 0 after passing Maximum.
                // Hiding resets to 0 and then increments, so the value becomes 1. With Maximum 10,
                // successive calls give 1 through 10, then 0.
                if (!bShow)
                    _iProgressBarValue = 0;

                _iProgressBarValue++;
                if (_iProgressBarValue > progressBar1.Maximum)
                    _iProgressBarValue = 0;
                progressBar1.Value = _iProgressBarValue;

                progressBar1.Visible = bShow;
                // Without error, a showing call displays a Hebrew or English update message by
                // language and a hiding call clears the text. With an error, the translated
                // NoConnection text is shown whatever bShow is.
                if (!bError)
                    toolStripStatusLabel1.Text = bShow ? (_Settings.Token.eLang == eLang_t.Heb ? "מוריד עדכונים לתוכנה. אנא המתן..." : "Update Software, Please wait…") : "";
                else
                    toolStripStatusLabel1.Text = _mdb.Translate("NoConnection", _Settings.Token.eLang);
            }
        }

        delegate void DisplayReminderCallback(CScheduler.eRemindType RemindType);
        /// <summary>
        /// Each reminder type asks the user and records the outcome in parameters or settings.
        /// </summary>
        public void DisplayReminder(CScheduler.eRemindType RemindType)
        {
            if (this.InvokeRequired)
            {
                DisplayReminderCallback d = new DisplayReminderCallback(DisplayReminder);
                try { this.Invoke(d, new Object[] { RemindType}); }
                catch { }
            }
            else
            {
                switch (RemindType)
                {
                    case CScheduler.eRemindType.SysTblRepl:
                        // On OK, replication runs and today 08:00 is stored as the last reminder.
                        // On Cancel, the stored time is pushed back by interval minus one days.
                        if (CMsg.Show(_Settings.Token, _mdb.Msg(10, _Settings.Token.eLang),
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            replicateToolStripMenuItem_Click((Object)this, new EventArgs());

                            // Hide reminder for today
                            DateTime dtNextReplTime = Convert.ToDateTime(dt.Now().ToShortDateString() + " 08:00");
                            _mdb.SetParam("dtLastSysTblReplReminder", dtNextReplTime);
                        }
                        else
                        {
                            // Move reminder to the next day
                            int iReplInteval_Days = Convert.ToInt32(_mdb.GetParam("SysTblReplInterval_Days"));
                            // Example: interval 7 on the 10th gives AddDays(-6), the 4th at 08:00,
                            // which is seven days before the 11th. A null parameter converts to 0
                            // and gives tomorrow at 08:00. The date is rebuilt through the current
                            // culture's short date string.
                            DateTime dtNextReplTime = dt.Now().AddDays(-1 * iReplInteval_Days + 1);
                            dtNextReplTime = Convert.ToDateTime(dtNextReplTime.ToShortDateString() + " 08:00");
                            _mdb.SetParam("dtLastSysTblReplReminder", dtNextReplTime);
                        }
                        break;
                    case CScheduler.eRemindType.SendMails:
                        bool bProceed;
                        // After OK, a second confirmation (message 52) is asked only when
                        // IsSomeGreetingFlagsOf returns true; Cancel there stops the mailing.
                        if (CMsg.Show(_Settings.Token, _mdb.Msg(11, _Settings.Token.eLang),
                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            bProceed = true;
                            if (_mdb.IsSomeGreetingFlagsOf() &&
                                CMsg.Show(_Settings.Token, _mdb.Msg(52, _Settings.Token.eLang),
                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                                bProceed = false;

                            if (bProceed)
                            {
                                // Builds the mailing list for this station and item, then sets
                                // bSendGreetingMails on the shared settings.
                                CGreetings fGreet = new CGreetings(null, _mdb, _Settings);
                                fGreet.CreateMailingList(_Settings.Token.bHeadOfficeStation, _Settings.Token.iItemId);
                                _Settings.bSendGreetingMails = true;
                            }
                        }
                        break;
                    case CScheduler.eRemindType.SysMessages:
                        // Walks system messages in id order: MinSysMessagesId() gives the first
                        // and MinSysMessagesId(prev) the next, stopping at 0 or below. Each
                        // message is shown modally with a checkbox.
                        int iMessageId = _mdb.MinSysMessagesId();
                        while (iMessageId > 0)
                        {
                            frmSimpleMsg f = new frmSimpleMsg(_Settings.Token,
                                                              _mdb.SysMsg(iMessageId),
                                                              MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            f.sChkBoxText = _Settings.mdb.Msg(65, _Settings.Token.eLang);
                            f.ShowDialog();
                            // On OK, a checked box marks the message read, while an unchecked one
                            // only records when it was last shown. Closing the dialog another way
                            // leaves both untouched.
                            if (f.DialogResult == DialogResult.OK)
                            {
                                if (f.bChecked)
                                    _mdb.SetSysMsgRead(iMessageId);
                                else
                                    _mdb.SetSysMsg_dtLastShow(iMessageId);
                            }

                            iMessageId = _mdb.MinSysMessagesId(iMessageId);
                        }
                        break;
                }
            }
        }

        delegate void DisplayMsgCallback(string sMsg, MessageBoxButtons a_MessageBoxButtons, MessageBoxIcon a_MessageBoxIcon);
        /// <summary>
        /// Shows the message on the UI thread; the dialog result is discarded.
        /// </summary>
        public void DisplayMsg(string sMsg, MessageBoxButtons a_MessageBoxButtons, MessageBoxIcon a_MessageBoxIcon)
        {
            if (this.InvokeRequired)
            {
                DisplayMsgCallback d = new DisplayMsgCallback(DisplayMsg);
                try { this.Invoke(d, new Object[] { sMsg, a_MessageBoxButtons, a_MessageBoxIcon }); }
                catch { }
            }
            else
              CMsg.Show(_Settings.Token, sMsg, a_MessageBoxButtons, a_MessageBoxIcon);
        }

        delegate void DisplaySuspendMsgCallback(string sMsg);
        /// <summary>
        /// After the user dismisses the message, the click is recorded and the station is marked as
        /// no longer suspended.
        /// </summary>
        public void DisplaySuspendMsg(string sMsg)
        {
            if (this.InvokeRequired)
            {
                DisplaySuspendMsgCallback d = new DisplaySuspendMsgCallback(DisplaySuspendMsg); 
                try { this.Invoke(d, new Object[] { sMsg }); }
                catch { }
            }
            else
            {
                CMsg.Show(_Settings.Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                _Settings.Token.MarkSystemClicked();
                _Settings.Token.bStationIsSuspended = false;
            }
        }

        private delegate void Display_lblRelpStopCallback();
        /// <summary>
        /// lblRelpStop shows while replication is suspended or the cash register or restaurant is
        /// open. lblStationSleep shows when suspension is needed and the airport board is not open.
        /// BringToFront keeps each visible label above other controls.
        /// </summary>
        public void Display_lblRelpStop()
        {
            if (this.InvokeRequired)
            {
                Display_lblRelpStopCallback d = new Display_lblRelpStopCallback(Display_lblRelpStop);
                try { this.Invoke(d); }
                catch { }
            }
            else
            {
                lblRelpStop.Visible = (_Token.bSuspendRepl || _Token.bCashRegOpen || _Token.bRestaurantOpen);
                if (lblRelpStop.Visible) lblRelpStop.BringToFront();

                lblStationSleep.Visible = (_Token.bNeedSuspendStation && !_Token.bAirPortBoardOpen);
                if (lblStationSleep.Visible) lblStationSleep.BringToFront();
            }
        }

        private delegate void BlinkStaff_Callback(bool bLastState);
        /// <summary>
        /// Alternates the ContactUs button between a black background with ContactUs_2.png and a
        /// transparent one with ContactUs.png. bLastState true forces the transparent state.
        /// </summary>
        public void BlinkStaff(bool bLastState)
        {
            if (this.InvokeRequired)
            {
                BlinkStaff_Callback d = new BlinkStaff_Callback(BlinkStaff);
                try { this.Invoke(d, new Object[] { bLastState }); }
                catch { }
            }
            else
            {
                if(btContactUs.BackColor==Color.Black | bLastState)
                {
                    btContactUs.BackColor = Color.Transparent;
                    // Each call loads the image file again from the images folder.
                    btContactUs.Image = System.Drawing.Image.FromFile(_Token.sImagesDir + @"Tamar/ContactUs.png");
                }
                else
                {
                    btContactUs.BackColor = Color.Black;
                    btContactUs.Image = System.Drawing.Image.FromFile(_Token.sImagesDir + @"Tamar/ContactUs_2.png");
                }

                // The balloon tooltip is created and shown for 5000 ms only on the first call;
                // afterwards _ttContactUs is non-null and it is not shown again.
                if (_ttContactUs == null)
                {
                    _ttContactUs = new ToolTip();
                    _ttContactUs.IsBalloon = true;
                    _ttContactUs.Show(_Token.Dictionary.Translate("ContactUs"), btContactUs, 5000);
                }

                this.Refresh();
            }
        }

        private delegate void Display_SchedularLoop_Callback(DateTime dtNextRepl_LocalTime);
        /// <summary>
        /// Shows a replication countdown label, but only while ActvAirPortBoard is open; visibility
        /// ends up depending only on that lookup.
        /// </summary>
        public void Display_SchedularLoop(DateTime dtNextRepl_LocalTime)
        {
            if (this.InvokeRequired)
            {
                Display_SchedularLoop_Callback d = new Display_SchedularLoop_Callback(Display_SchedularLoop);
                try { this.Invoke(d, new Object[] { dtNextRepl_LocalTime }); }
                catch { }
            }
            else
            {
                lblSchedLoop.Visible = !lblSchedLoop.Visible;

                Form fForm = null;
                try { fForm = _Settings.Token.Forms.IsFormOpen("ActvAirPortBoard"); }
                catch { }
                lblSchedLoop.Visible = fForm != null;

                if (lblSchedLoop.Visible)
                {
                    lblSchedLoop.BackColor = Color.Transparent;
                    lblSchedLoop.TextAlign = ContentAlignment.MiddleCenter;

                    // Uses only the Minutes and Seconds parts of the difference, so hours and days
                    // are dropped: 1h 2m 5s gives 125. DateTime.Now is read twice.
                    int iSecToRepl = ((dtNextRepl_LocalTime - DateTime.Now).Minutes * 60) + ((dtNextRepl_LocalTime - DateTime.Now).Seconds);

                    lblSchedLoop.Text = Math.Abs(iSecToRepl).ToString();
                    lblSchedLoop.Width = 26;

                    // Examples: 90 seconds left shows "90" in yellow, 3 seconds past shows a blank
                    // green label, and 10 seconds past shows "STOP" in pink.
                    if (iSecToRepl < -5)
                    {
                        lblSchedLoop.Text = "STOP";
                        lblSchedLoop.ForeColor = Color.Pink;
                    }
                    else if (iSecToRepl <= 0)
                    {
                        lblSchedLoop.Text = "";
                        lblSchedLoop.BackColor = Color.Green;
                    }
                    else
                    {
                        lblSchedLoop.Text = iSecToRepl.ToString();
                        lblSchedLoop.ForeColor = Color.Yellow;
                    }

                    Refresh_ThreadSafe();
                    lblSchedLoop.BringToFront();
                }
            }
        }

        delegate void DisplayJumpingNoticeCallback(short iItemId, Int32 iNoticeId, string sMsg, Int32 iOrderId, eOrderLineType_t eOrderType, int iClientId);
        /// <summary>
        /// Passes the notice and its order and client data to CMsg.ShowJumpingNotice on the UI
        /// thread.
        /// </summary>
        public void DisplayJumpingNotice(short iItemId, Int32 iNoticeId, string sMsg, Int32 iOrderId, eOrderLineType_t eOrderType, int iClientId)
        {
            if (this.InvokeRequired)
            {
                DisplayJumpingNoticeCallback d = new DisplayJumpingNoticeCallback(DisplayJumpingNotice);
                try { this.Invoke(d, new Object[] { iItemId, iNoticeId, sMsg, iOrderId, eOrderType, iClientId }); }
                catch { }
            }
            else
              CMsg.ShowJumpingNotice(_Settings.Token, iItemId, iNoticeId, sMsg, MessageBoxIcon.Exclamation, iOrderId, eOrderType, iClientId);
        }


        delegate void DisplayProgressMsgCallback(string sMessage, string sSubMessage, string sSubMessage2);
        /// <summary>
        /// All three strings must be non-null, since .Length is read on each. An all-empty call
        /// closes and forgets the window.
        /// </summary>
        public void DisplayProgressMsg(string sMessage, string sSubMessage, string sSubMessage2)
        {
            if (this.InvokeRequired)
            {
                DisplayProgressMsgCallback d = new DisplayProgressMsgCallback(DisplayProgressMsg);
                try { this.Invoke(d, new object[] { sMessage, sSubMessage, sSubMessage2 }); }
                catch { }
            }
            else
            {
                if (sMessage.Length == 0 && sSubMessage.Length == 0 && sSubMessage2.Length == 0)
                {
                    if (_fMsg != null) _fMsg.Close();
                    _fMsg = null;
                    return;
                }

                // The first non-empty call creates the window with the message and first
                // sub-message. Later calls change those only when non-empty, but always replace
                // sSubMessage2, so passing "" clears it.
                if (_fMsg == null)
                {
                    _fMsg = new frmSimpleMsg(sMessage, _Settings.Token.eLang);
                    _fMsg.sSubMessage = sSubMessage;
                    _fMsg.Show();
                }
                else
                {
                    if (sMessage.Length > 0) _fMsg.sMessage = sMessage;
                    if (sSubMessage.Length > 0) _fMsg.sSubMessage = sSubMessage;
                    _fMsg.sSubMessage2 = sSubMessage2;
                    _fMsg.Refresh();
                }
            }
        }

        delegate void DisplaySimpleProgressMsgCallback(string sMessage, bool bStep);
        /// <summary>
        /// An empty message with bStep false closes the window. The first other call creates it
        /// without stepping. Every later call steps once, whatever bStep is, and replaces the
        /// message only when non-empty.
        /// </summary>
        public void DisplaySimpleProgressMsg(string sMessage, bool bStep)
        {
            if (this.InvokeRequired)
            {
                DisplaySimpleProgressMsgCallback d = new DisplaySimpleProgressMsgCallback(DisplaySimpleProgressMsg);
                try { this.Invoke(d, new object[] { sMessage, bStep }); }
                catch { }
            }
            else
            {
                if (sMessage.Length == 0 && !bStep)
                {
                    if (_fProgMsg != null) _fProgMsg.Close();
                    _fProgMsg = null;
                    return;
                }

                if (_fProgMsg == null)
                {
                    _fProgMsg = new frmSimpleProgressMsg(sMessage, _Settings);
                    _fProgMsg.Show();
                }
                else
                {
                    if (sMessage.Length > 0) _fProgMsg.sMessage = sMessage;
                    _fProgMsg.Step();
                    _fProgMsg.Refresh();
                }
            }
        }

        delegate void DisplaySendMailMonitorCallback(string sMessage, string sSubMessage, string sSubMessage2, eMailType_t eMailType);
        /// <summary>
        /// All three strings must be non-null. An all-empty call closes the monitor and clears
        /// _fSendMailMonitor.
        /// </summary>
        public void DisplaySendMailMonitor(string sMessage, string sSubMessage, string sSubMessage2, eMailType_t eMailType)
        {
            if (this.InvokeRequired)
            {
                DisplaySendMailMonitorCallback d = new DisplaySendMailMonitorCallback(DisplaySendMailMonitor);
                try { this.Invoke(d, new object[] { sMessage, sSubMessage, sSubMessage2, eMailType }); }
                catch { }
            }
            else
            {
                if (sMessage.Length == 0 && sSubMessage.Length == 0 && sSubMessage2.Length == 0)
                {
                    if (_fSendMailMonitor != null) _fSendMailMonitor.Close();
                    _fSendMailMonitor = null;
                    return;
                }

                if (_fSendMailMonitor == null)
                {
                    // The monitor is created not topmost and minimizable, so it can sit behind
                    // other windows while mail is sent.
                    _fSendMailMonitor = new frmSendGreetingsMonitor(_Settings, sMessage);
                    _fSendMailMonitor.sSubMessage = sSubMessage;
                    _fSendMailMonitor.TopMost = false;
                    _fSendMailMonitor.MinimizeBox = true;
                    _fSendMailMonitor.Show();
                }
                else
                {
                    // Each field changes only when its new text is non-empty, so a sub-message
                    // survives an empty update.
                    if (sMessage.Length > 0) _fSendMailMonitor.sMessage = sMessage;
                    if (sSubMessage.Length > 0) _fSendMailMonitor.sSubMessage = sSubMessage;
                    if (sSubMessage2.Length > 0) _fSendMailMonitor.sSubMessage2 = sSubMessage2;
                    _fSendMailMonitor.Refresh();

                    // On updates only, not on creation, an open CRM screen refreshes its greetings
                    // for this mail type.
                    Form form = IsFormOpen("frmCRM");
                    if (form != null)
                        ((frmCRM)form).RefreshGreetings(eMailType);
                }
            }
        }
    }
}
