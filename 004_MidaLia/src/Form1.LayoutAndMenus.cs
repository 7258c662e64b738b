/*
 * Handles the main window's layout, the business selector and most menu commands. Resize handlers
 * save the window geometry, place the clock and status controls for right-to-left languages, and
 * center the item selectors. Changing the selected item refreshes the branch list, the replicated
 * data, the open statistics or CRM child and any reports window. Most menu handlers open a form by
 * key through COpenForms, a report through COpenRpts, or a CMofGovTaxes export. Permission and
 * setup checks run before the data is touched. The offline handlers read and write the
 * bForceOffLine parameter and the token's mode to move the station between offline and online
 * work.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GalvaRix;
using EZMisc;
using EldeTro;
using CalvoNix;
using RalteRia.Data;
using GalvaRix.RoomsBoard;
using GarbeZa.Forms;
using MidaLia.Forms;
using MidaLia.MyClasses;

namespace MidaLia
{
    public partial class Form1 : Form, ISmsSender, IBlockRoom, IBrainUser, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        /// <summary>
        /// Refreshes the paid marks only in online mode. The Need_Drop_tblResLines_Paid parameter
        /// is cleared in either mode, so the request is treated as handled even when offline.
        /// </summary>
        private void Init_tblResLines_Paid()
        {
            if (_Settings.Token.eAppMode == AppMode.OnLine)
                MidaLia.MyClasses.CMisc.Refresh_Paid_Mark(_Token, _mdb, null);

            _mdb.SetParam("Need_Drop_tblResLines_Paid", false.ToString());
        }

        /// <summary>
        /// Rebuilds the statistics table for the current item, passing true and this form as the
        /// owner.
        /// </summary>
        private void Init_tblStatistics()
        {
            EZReports.Upd_tblStatistics(_Settings.Token.iItemId, _Settings.Token, _mdb, true, this);
        }

        private void rptOrdersByDtStartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenRpts.OpenRpt(_Settings, "OrdersByDtStart");
        }

        private void rptOrdersByDtCreatedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenRpts.OpenRpt(_Settings, "OrdersByDtCreated");
        }

        private void rptLMSToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenRpts.OpenRpt(_Settings, "LMS");
        }
               
        /// <summary>
        /// Forwards a general event's description and parameter to Form1Ext, along with this form
        /// and the shared settings, token and database.
        /// </summary>
        void GeneralEvent_GeneralEvent_Event(string sDesc, string sParam)
        {
            Form1Ext.GeneralEvent_Event(this, _Settings, _Settings.Token, _Settings.mdb, sDesc, sParam);
        }

        void DisplayConnectToServer_Event_DisplayConnectToServer_Event(bool bShow, bool bError)
        {
            DisplayConnectToServer(bShow,bError);
        }

        /// <summary>
        /// A reservation change is handled like newly replicated data, so the same refresh path
        /// runs for both.
        /// </summary>
        void ResChangedEvent_ResChangedEvent(EventArgs eArgs)
        {
            OnReplBroughtData(eArgs);
        }

        /// <summary>
        /// Saves the geometry as "width,height,left,top", for example "1280,800,40,20", in the
        /// Form1PosSize parameter, then rebuilds the toolbar for the new size.
        /// </summary>
        private void Form1_ResizeEnd(object sender, EventArgs e)
        {
            _mdb.SetParam("Form1PosSize", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());

            LoadMainToolBar();
        }

        private void Form1_MaximumSizeChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// In right-to-left mode, lays the top-bar controls out from the right edge toward the
        /// left. Any exception in that layout is swallowed, so the selector placement and toolbar
        /// reload below still run.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            try
            {
                if (_Token.eLangDir == eDir_t.rtl)
                {
                    lblRelpStop.Dock = DockStyle.Right;
                    lblTempOffLine.Dock = DockStyle.Right;
                    // The first clock digit starts 100 px from the form's right edge. Each later
                    // digit and the separator sit flush to the right of the one before it.
                    ClockDigit_0.Left = this.Width - 100;
                    ClockDigit_1.Left = ClockDigit_0.Left + ClockDigit_0.Width;
                    ClockDigit_Center.Left = ClockDigit_1.Left + ClockDigit_1.Width;
                    ClockDigit_2.Left = ClockDigit_Center.Left + ClockDigit_Center.Width;
                    ClockDigit_3.Left = ClockDigit_2.Left + ClockDigit_2.Width;

                    // Moving leftward, the date label sits 20 px left of the clock, the contact
                    // button 20 px left of the date, and the progress bar 50 px left of the
                    // button.
                    lblClockDate.Left = ClockDigit_0.Left - lblClockDate.Width - 20;

                    btContactUs.Left = lblClockDate.Left - btContactUs.Width - 20;

                    progressBar1.Left = btContactUs.Left - progressBar1.Width - 50;
                }

            }
            catch { }

            SetddlItemLocation();
            LoadMainToolBar();
        }

        /// <summary>
        /// Switches the working business. It stores the new index, rebuilds the branch list,
        /// refreshes data and the open child forms, and updates the menus. The wait cursor is
        /// always reset in finally, and any error is logged instead of thrown.
        /// </summary>
        private void ddlItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                _Settings.Token.iCurrItem_Index = ddlItems.SelectedIndex;
                // Kept so the selection can be restored at the end if the refresh steps moved it.
                int iOrgItemIndex = ddlItems.SelectedIndex;

                //++Load ddlItemBranches with _Settings.Token.Item.ItemBranchs
                ddlItemBranches.Visible = ((_Token.Item != null) && (_Token.Item.ItemBranchs != null) && (_Token.Item.ItemBranchs.iCount > 0));
                if ((ddlItemBranches.Visible) && (_Token.Item.ItemBranchs.iCount > 0))
                {
                    ddlItemBranches.Items.Clear();
                    foreach (KeyValuePair<int, CKeyDesc> kvp in _Token.Item.ItemBranchs._lstItemBranches)
                    {
                        // The entry with key 0 stands for every branch and is shown as the
                        // translated "All" plus "ItemBranches" text. The other entries show their
                        // own description.
                        if (kvp.Value.iKey == 0)
                            ddlItemBranches.Items.Add(_Token.Dictionary.Translate("All") + " " + _Token.Dictionary.Translate("ItemBranches"));
                        else
                            ddlItemBranches.Items.Add(kvp.Value.sDesc);
                    }
                    // Both the combo and the token's branch index reset to the first entry, so
                    // they stay in step after every item change.
                    ddlItemBranches.SelectedIndex = 0;
                    _Token.Item.ItemBranchs.iItemBranches_Index = 0;
                }

                SetddlItemLocation();

                // A null argument runs the same refresh that follows a replication pass.
                OnReplBroughtData(null);

                // Only the active MDI child is refreshed, and only when it is the statistics or
                // CRM form.
                if (this.ActiveMdiChild != null && this.ActiveMdiChild.Name == "frmStatistics")
                    ((frmStatistics)this.ActiveMdiChild).RefreshDisplay();

                else if (this.ActiveMdiChild != null && this.ActiveMdiChild.Name == "frmCRM")
                    ((frmCRM)this.ActiveMdiChild).RefreshLists(true);

                //Close and re-open reports
                try
                {
                    // Remembers whether the reports form was active, so it is reopened only in
                    // that case. With no active MDI child, reading Name throws and the empty catch
                    // skips both the close and the reopen.
                    bool bIsReportFrm = (ActiveMdiChild.Name == "frmReports");

                    Form _frmReport = null;

                    // Any open reports form is closed so its content does not keep showing the
                    // previous item's data.
                    _frmReport = IsFormOpen("frmReports");

                    if (_frmReport != null)
                        _frmReport.Close();

                    if (bIsReportFrm)
                        bt_Click("frmReports");

                }
                catch { }

                Chain_Item_EnableDisable_MenuItems();

                //Select index in group. Not to cause recursive loop.
                try
                {
                    // Puts the saved index back if the refresh steps changed the selection. The
                    // check avoids setting the same index again.
                    if (ddlItems.SelectedIndex != iOrgItemIndex)
                        ddlItems.SelectedIndex = iOrgItemIndex;
                }
                catch { }
            }
            catch (Exception Exc)
            {
                CLogger.LogErr("form1.ddlItems_SelectedIndexChanged", Exc);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets fixed widths of 200 and 177 px and centers ddlItems within the top bar. For
        /// example, with a 1000 px bar ddlItems.Left is 500 - 100 = 400, and in left-to-right mode
        /// the branch selector goes 20 px further left, at 400 - 177 - 20 = 203.
        /// </summary>
        private void SetddlItemLocation()
        {
            try
            {
                ddlItems.Width = 200;
                ddlItemBranches.Width = 177;

                if (_Token.eLangDir == eDir_t.ltr)
                {

                    ddlItems.Left = webBrowserTopBar.Width / 2 - ddlItems.Width / 2;

                    if (ddlItems.Visible)
                        ddlItemBranches.Left = ddlItems.Left - ddlItemBranches.Width - 20;
                    else
                        ddlItemBranches.Left = ddlItems.Left;
                }
                else
                {
                    ddlItems.Left = 6;
                    ddlItems.Left = webBrowserTopBar.Width / 2 - ddlItems.Width / 2;

                    // In right-to-left mode the branch selector is placed to the right, at
                    // ddlItems.Left + 5 + its own width.
                    if (ddlItems.Visible)
                        ddlItemBranches.Left = ddlItems.Left + 5 + ddlItemBranches.Width;
                    else
                        ddlItemBranches.Left = ddlItems.Left;
                }

            }
            catch { }
        }

        private void roomsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void clientStatusTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "ClientStatusTypes");

        }

        private void fileToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void actionsToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
        }

        private void reportsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void mealsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void statisticsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void openFrmtToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void peletHazutiToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void actionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Acts only on a double-click inside a small hotspot of the picture: X from 338 to 345 and
        /// Y from 46 to 59, with both bounds exclusive. The event arguments are cast to
        /// MouseEventArgs to read the position.
        /// </summary>
        private void pictureBox1_DoubleClick_1(object sender, EventArgs e)
        {
            if (((MouseEventArgs)e).X > 337 && ((MouseEventArgs)e).X < 346 && ((MouseEventArgs)e).Y > 45 && ((MouseEventArgs)e).Y < 60)
            {

                Language_Select lSelect = new Language_Select(_Settings);
                lSelect.ShowDialog(this);

                // After the language dialog returns OK, the language is read back from the iLang
                // parameter.
                if (lSelect.DialogResult == DialogResult.OK)
                {
                    try
                    {
                        // If iLang is missing or not numeric, the language falls back to
                        // eLang_t.Esh.
                        _Settings.Token.eLang = (eLang_t)Convert.ToInt32(_Settings.mdb.GetParam("iLang"));
                    }
                    catch
                    {
                        _Settings.Token.eLang = eLang_t.Esh;
                    }

                    // Runs the replicate menu action with the same sender and arguments as the
                    // double-click.
                    replicateToolStripMenuItem_Click(sender, e);
                }
            }
        }

        private void advertisersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "Advertisers");
        }

        private void myCouponTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "MyCouponTypes");
        }

        private void couponsCreateSeriesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "CouponsCreateSeries");
        }

        private void operativesToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Puts the station into forced offline mode. This runs only when bForceOffLine is not
        /// already "True" and the confirmation for message 193 returns OK.
        /// </summary>
        private void tempOffLineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this._mdb.GetParam("bForceOffLine") != true.ToString() && CMsg.Show(_Settings.Token, this._mdb.Msg(193, this._Settings.Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.OK)
            {
                // Stores the flag and the current time as parameters. This is the state the
                // offline-to-online handler checks later.
                this._mdb.SetParam("bForceOffLine", true.ToString());
                this._mdb.SetParam("dtForceOffLine", dt.Now());
                this._Settings.Token.eAppMode = AppMode.OffLine;
                this._Settings.Token.bTempOffLine = true;
                Translate();

                toolStripStatusLabel3.Text = _mdb.Translate("tempOffLine", _Settings.Token.eLang);
                lblTempOffLine.Visible = true;
                // The menu entry stays enabled only while the settings' mode is online.
                tempOffLineToolStripMenuItem.Enabled = (_Settings.eAppMode == AppMode.OnLine);
                string sMsg = "";
                sMsg += (_Token.Dictionary.Translate("tempOffLine"));

                CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Has two paths. Without the forced-offline flag, an offline station retries the license
        /// and, once it is online, replicates its local data to the server. With the flag set and
        /// the user's confirmation, integrity checks run first, then the offline changes since the
        /// stored time are transferred and the flag is cleared.
        /// </summary>
        private void offlineToOnlineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool success = true;

            if (this._mdb.GetParam("bForceOffLine") != true.ToString())
            {
                if (this._Settings.Token.eAppMode == AppMode.OffLine)
                {
                    // If the license check fails, the settings are reloaded and a new agent is
                    // built before one more attempt. The mode checked next is whatever that
                    // attempt leaves.
                    if (!this._Settings.Agent.ReplicateLicenseOnly())
                    {
                        this._Settings.Load(true);
                        this._Settings.Agent = new CAgent(this, this._Settings);
                        this._Settings.Agent.ReplicateLicenseOnly();
                    }
                    if (this._Settings.Token.eAppMode == AppMode.OnLine)
                    {
                        // The replication window starts at the fixed date held in d1 and ends two
                        // years after the current time.
                        DateTime d1 = Convert.ToDateTime("2001-02-02");
                        DateTime d2 = Convert.ToDateTime("2001-02-02");
                        if (d2 > d1)
                            d1 = d2;
                        DateTime tdt;
                        DateTime tdt_2 = (tdt = dt.Now()).AddYears(2);

                        success = CReplByLocal.ReplByLocal(_Settings.Token, _Settings.mdb, d1, tdt_2);
                        // The other tables are transferred only if the main replication succeeded.
                        // Message 6 reports success and message 45 reports failure.
                        if (success)
                            this._Settings.Agent.TransferOffLineToOnLine_OtherTables(d1);
                        if (success)
                            CMsg.Show(_Settings.Token, _mdb.Msg(6, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        else
                            CMsg.Show(_Settings.Token, _mdb.Msg(45, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                        CMsg.Show(_Settings.Token, this._mdb.Msg(45, this._Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else if (this._mdb.GetParam("bForceOffLine") == true.ToString() && CMsg.Show(_Settings.Token, this._mdb.Msg(233, this._Settings.Token.eLang) + "\n" + this._mdb.Msg(235, this._Settings.Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
            {
                string sMsg = "";
                // The dialog supplies the start time (dtForceOffLine) for the offline changes to
                // transfer.
                MidaLia.Forms.Dlg_OffLine_To_OnLine messageDlg = new MidaLia.Forms.Dlg_OffLine_To_OnLine(_Settings.Token, _mdb);
                messageDlg.ShowDialog(this);

                if (messageDlg.DialogResult == DialogResult.OK)
                {
                    
                    try
                    {
                        //Check Whehter Library Integrity is actually OK
                        _Token.eAppMode = AppMode.OnLine;

                        EZdb.CWebService WS = null;
                        WS = new EZdb.CWebService(_Token);

                        // The invoice check runs only after the reservation check passes. Any
                        // exception in either check counts as failure.
                        success = GarbeZa.CMisc.bResIntegrityOk(WS, this._mdb, _Token.iItemId);

                        if (success)
                            success = GarbeZa.CMisc.bInvIntegrityOk(WS, this._mdb, _Token.iInvoiceItemId);
                    }
                    catch { success = false; }
                    finally
                    {
                        _Token.eAppMode = AppMode.OffLine;
                    }

                    if (success)
                    {
                        DateTime dtForceOffLine = messageDlg.dtForceOffLine;

                        // Three transfer steps run in order: orders created or updated, then more
                        // tables, then the other tables. Each runs only if the one before it
                        // succeeded, so the first failure stops the rest.
                        CReplByLocal2 localTransfer = new CReplByLocal2(_Token, _mdb, dtForceOffLine);

                        success = localTransfer.ReplByLocal_Create_Upd_Orders();

                        if (success)
                            success = localTransfer.ReplByLocal_More_Tables();

                        if (success)
                            success = CReplByLocal.ReplByLocal_OtherTables(_Settings.Token, _mdb, dtForceOffLine);
                    }

                    if (success)
                    {
                        toolStripStatusLabel3.Text = "";
                        lblTempOffLine.Visible = false;
                        // Clearing the parameter and the token flag ends forced offline mode.
                        // After this, a new background replication pass is started.
                        this._mdb.SetParam("bForceOffLine", false.ToString());
                        _Settings.Token.bTempOffLine = false;

                        if (success)
                            EZdb.CDoRepl.ReplOnDiferentThread(_Token);

                        sMsg = _mdb.Msg(192, _Settings.Token.eLang);
                        // A message text shorter than 10 characters is treated as missing, and the
                        // built-in Hebrew text is used instead.
                        if (sMsg.Length < 10)
                            sMsg = "התחנה חזרה למצב עבודה אונליין.";

                        CMsg.Show(_Settings.Token, this._mdb.Msg(6, this._Settings.Token.eLang) + "\n" + sMsg, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        Translate();

                        // The offline-to-online report covers the local day. Converting the short
                        // date strings back gives midnight today through midnight tomorrow.
                        COpenRpts.OpenRpt(_Token, _mdb, "RptOffLineToOnLine", Convert.ToDateTime(DateTime.Now.ToShortDateString()), Convert.ToDateTime(DateTime.Now.AddDays(1).ToShortDateString()));
                    }
                    else
                    {
                        // On failure the user sees message 45 and then message 191 (or its
                        // built-in fallback), and the mode stays offline.
                        CMsg.Show(_Settings.Token, this._mdb.Msg(45, this._Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        sMsg = _mdb.Msg(191, _Settings.Token.eLang);

                        if (sMsg.Length < 10)
                            sMsg = "לידיעתך! התחנה במצב עבודה לא מקוון, אין לעבוד בתחנה נוספת.  \nמצב לעבודה שוטפת בלבד";


                        CMsg.Show(_Settings.Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        this._Settings.eAppMode = AppMode.OffLine;
                    }
                }
            }
        }

        private void deptsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "frmDepts");
        }

        private void activitesJoinExtrasToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void actvTreatTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void serviceWorkersToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void activitiesTypesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "Operatives");

        }

        private void activitesJoinExtrasToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "frmActivityJoinExtras");
        }

        private void actvTreatTypesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "ActvTreatTypes");
        }

        private void serviceWorkersToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "ServiceWorkers");
        }

        private void actSetCenterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "ActivitySettings_Beginners");
        }

        private void marketingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "Marketing");
        }

        private void planningBoardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "PlanningBoard");
        }

        /// <summary>
        /// The US and GB entries both store language "1", Hebrew stores "0" and Russian stores "2".
        /// The form then closes.
        /// </summary>
        private void usToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.SetLang("1");
            this.Close();
        }

        private void gbToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.SetLang("1");
            this.Close();
        }

        private void hebToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.SetLang("0");
            this.Close();
        }

        /// <summary>
        /// Writes the given string to the iLang parameter as it is. The numeric conversion above
        /// does not change what is stored, even when the string is not a number.
        /// </summary>
        private void SetLang(string sLang)
        {
            try
            {
                int i = Convert.ToInt32(sLang);
            }
            catch
            {
            }

            this._Settings.mdb.SetParam("iLang", sLang);
        }

        private void activityInfoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "ActivityInfo");
        }

        /// <summary>
        /// Opens the generic status-table editor modally on the RoomsGroup table, with the
        /// translated title.
        /// </summary>
        private void roomGroupsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            tblStatus frm = new CalvoNix.tblStatus(_Settings.Token.iItemId, _Settings.Token, _mdb, "RoomsGroup", _mdb.Translate("RoomsGroup", _Settings.Token.eLang));
            frm.ShowDialog();

        }

        private void priceLevelsBetweenDatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "PriceLevelsBetweenDates");
        }

        private void salesSegmentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "SalesSegment");
        }

        /// <summary>
        /// Lets the user pick a client from a list and opens that client's edit form. Nothing opens
        /// when the list is cancelled or returns a non-numeric or non-positive id.
        /// </summary>
        private void findClientToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GarbeZa.frmList frmC = new GarbeZa.frmList(_Settings.Token, _mdb);
            frmC.Title = _mdb.Translate("ClientsList", _Settings.Token.eLang);
            frmC.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");

            // The ClientList_Like query gets the current item id put in place of @iItemId, and
            // only the text before the first '~' is used.
            string strSQL = _mdb.SQLQuery("ClientList_Like");
            strSQL = strSQL.Replace("@iItemId", _Settings.Token.iItemId.ToString());
            strSQL = strSQL.Split('~')[0];

            int iCliId = 0;

            frmC.sSQL = strSQL;

            //Basic List Rendering.
            frmC.sFindWord = "";

            frmC.ShowDialog();
            if (frmC.DialogResult == DialogResult.OK)
            {
                try
                {
                    iCliId = Convert.ToInt32(frmC.sRetVal);
                }
                catch
                {
                    iCliId = 0;
                }
            }

            if (iCliId > 0)
            {
                // The client editor is opened under the parent item's id, not the current item's
                // id.
                GarbeZa.frmEdtClient frm = new GarbeZa.frmEdtClient(_Settings.Token.iParentItemId, iCliId, _Settings.Token, _mdb);
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Read-only users are refused outright. Other users may open the board only if their
        /// permission value is at least the iMinUserPermission_WorkersScheduler parameter.
        /// </summary>
        private void workereSchedulerBoardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_Settings.Token.eUserPermission == eUserPermission_t.ReadOnly)
            {
                CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            int iMaxPermission = 0;

            try
            {
                // A missing or non-numeric parameter leaves the threshold at 0, which lets every
                // user who is not read-only open the board.
                iMaxPermission = Convert.ToInt32(_mdb.GetParam(_Settings.Token.iItemId, "iMinUserPermission_WorkersScheduler"));
            }
            catch { }

            // For example, a threshold of 2 refuses a user whose permission value is 1 and admits
            // one whose value is 2 or higher.
            if (iMaxPermission <= (int)_Settings.Token.eUserPermission)
            {
                WorkersSchedulerBoard frm = new WorkersSchedulerBoard(_Settings, _mdb);
                frm.Show();
            }
            else
                CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void checkInOutBoardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "CheckInOutBoard");
        }



        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        private void showMoveInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Builds the move-in helper with the current token and database and runs it.
            CShowMoveIn s = new CShowMoveIn(_Settings.Token, _mdb);
            s.Run();
        }

        private void itemsListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "ItemsList");
        }

        private void dynamicCouponSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "dynamicCouponSettings");
        }

        private void priceListHotelsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "PriceList_Hotels");
        }

        /// <summary>
        /// Before the OPEN FORMAT files are created, the invoice business must have a business name
        /// (otherwise message 55) and a sHPNumber value (otherwise message 39).
        /// </summary>
        private void openFrmtToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            CheckChainStruct(_Settings.Token);

            string sHotelBusinessName = _Settings.mdb.GetParam(_Settings.Token.iInvoiceItemId, "InvoiceBusinessName");
            if ((sHotelBusinessName == null) || (sHotelBusinessName == ""))
            {
                CMsg.Show(_Settings.Token, _Settings.mdb.Msg(55, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            string sHotelPaybool;

            try
            {
                // A failed query, or a null result whose Trim throws, leaves an empty number, so
                // message 39 is shown.
                sHotelPaybool = _Settings.mdb.ExecuteScaler("select sHPNumber from Items WHERE iItemId = " + _Settings.Token.iInvoiceItemId.ToString());
                sHotelPaybool = sHotelPaybool.Trim();
            }
            catch
            {
                sHotelPaybool = "";
            }

            if ((sHotelPaybool == null) || (sHotelPaybool == ""))
            {
                CMsg.Show(_Settings.Token, _Settings.mdb.Msg(39, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            CMofGovTaxes gov = new CMofGovTaxes(_Settings);
            gov.CreateOpenFrmtFiles();
        }

        /// <summary>
        /// Runs the same two checks as the OPEN FORMAT export before the line-id continuity check.
        /// Here sHPNumber is read for the current item rather than the invoice item.
        /// </summary>
        private void checkLineIdContinuityToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            CheckChainStruct(_Settings.Token);


            string sHotelBusinessName = _Settings.mdb.GetParam(_Settings.Token.iInvoiceItemId, "InvoiceBusinessName");

            if ((sHotelBusinessName == null) || (sHotelBusinessName == ""))
            {
                CMsg.Show(_Settings.Token, _Settings.mdb.Msg(55, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            string sHotelPaybool;

            try
            {
                sHotelPaybool = _Settings.mdb.ExecuteScaler("select sHPNumber from Items WHERE iItemId = " + _Settings.Token.iItemId.ToString());
                sHotelPaybool = sHotelPaybool.Trim();
            }
            catch
            {
                sHotelPaybool = "";
            }

            if ((sHotelPaybool == null) || (sHotelPaybool == ""))
            {
                CMsg.Show(_Settings.Token, _Settings.mdb.Msg(39, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            CMofGovTaxes gov = new CMofGovTaxes(_Settings);
            gov.ContinuityLineIdCheck();

        }

        /// <summary>
        /// Runs the chain check, then the documents-total step. No business-name or number checks
        /// run first.
        /// </summary>
        private void peletDocsTotalToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            CheckChainStruct(_Settings.Token);

            CMofGovTaxes gov = new CMofGovTaxes(_Settings);
            gov.DataPeletDocsTotal();

        }


        /// <summary>
        /// Shows message 1137 when the token is a head office or when its item differs from its
        /// invoice item. It only shows the message and returns nothing to its caller.
        /// </summary>
        public void CheckChainStruct(CInfoToken Token)
        {
            bool bMsg = false;

            if (Token.bHeadOffice)
                bMsg = true;
         
            else if (Token.iItemId != Token.iInvoiceItemId)
                bMsg = true;
            

            if (bMsg)
            {
                CMsg.Show(_Token, _mdb.Msg(1137, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
        }

        /// <summary>
        /// The DataPelet handlers below differ only in the ePelet member they pass, cast to int.
        /// </summary>
        private void invoiceDocHeaderToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            CMofGovTaxes gov = new CMofGovTaxes(_Settings);
            gov.DataPelet((int)CMofGovTaxes.ePelet.InvoiceDocHeader);
        }

        private void invoiceDocLinesToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            CMofGovTaxes gov = new CMofGovTaxes(_Settings);
            gov.DataPelet((int)CMofGovTaxes.ePelet.InvoiceDocLines);
        }

        private void invoiceTenderLinesToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            CMofGovTaxes gov = new CMofGovTaxes(_Settings);
            gov.DataPelet((int)CMofGovTaxes.ePelet.InvoiceTenderLines);
        }

        private void ordersPeletToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            CMofGovTaxes gov = new CMofGovTaxes(_Settings);
            gov.DataPelet((int)CMofGovTaxes.ePelet.Orders);
        }

        private void orderLinesPeletToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            CMofGovTaxes gov = new CMofGovTaxes(_Settings);
            gov.DataPelet((int)CMofGovTaxes.ePelet.OrderLines);
        }

        private void ordersAddsToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            CMofGovTaxes gov = new CMofGovTaxes(_Settings);
            gov.DataPelet((int)CMofGovTaxes.ePelet.OrdersAdds);
        }

        /// <summary>
        /// The export form opens only for items that are not marked foreign. Other items get
        /// "Access denied".
        /// </summary>
        private void exportExcelToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (!_Settings.Token.Item.bForeignItem)
            {
                frmExport frmE = new frmExport(_Settings);
                frmE.ShowDialog(this);
            }
            else
                CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Bookkeeping export is allowed only when the current item is its own invoice item, and
        /// not for a head office of the HeadMother type (message 155).
        /// </summary>
        private void exportHashavshevetToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (_Settings.Token.iInvoiceItemId != _Settings.Token.iItemId)
            {
                CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (_Settings.Token.bHeadOffice && _Settings.Token.eHeadOfficeType == eHeadOffice_t.HeadMother)
            {
                CMsg.Show(_Settings.Token, _mdb.Msg(155, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            try
            {
                GarbeZa.CBookKeepingExport bke = new GarbeZa.CBookKeepingExport(_Settings.Token, _mdb);
                // A missing or empty sHashExportDir parameter falls back to the token's data
                // directory plus "Hash". For example, "C:\Data\" becomes "C:\Data\Hash".
                string sDirName = _mdb.GetParam(_Settings.Token.iInvoiceItemId, "sHashExportDir");
                if (sDirName == null)
                    sDirName = "";

                if (sDirName.Length == 0)
                    sDirName = _Settings.Token.sDataDir + "Hash";

                this.Cursor = Cursors.WaitCursor;
                // Errors are logged, and the cursor is reset after the catch, so it does not stay
                // on the wait cursor after a failure.
                bke.MakeFiles(sDirName);
            }
            catch (Exception Exc)
            {
                CLogger.LogErr("exportHashavshevetToolStripMenuItem_Click", Exc);
            }
            this.Cursor = Cursors.Default;
        }


        private void russianToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.SetLang("2");
            this.Close();
        }

        private void dictionaryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MidaLia.Forms.Dictionary frm = new MidaLia.Forms.Dictionary(_Settings, _Settings.Token, _mdb);
            frm.Show();
        }

        private void dayUsePriceListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "frmDayUsePriceList");
        }

        private void sysMsgsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MidaLia.Forms.SysMsgs frm = new MidaLia.Forms.SysMsgs(_Settings, _Settings.Token, _mdb);
            frm.Show();

        }

        /// <summary>
        /// Opens the electricity-file import form, non-modally.
        /// </summary>
        private void importExtrasToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MidaLia.Forms.frmImportElectrictyFile frm = new MidaLia.Forms.frmImportElectrictyFile(_Settings.Token, _mdb);
            frm.Show();
        }

        private void extrasAndDeptsMngToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "frmExtrasAndDeptsMng");
        }

        /// <summary>
        /// The waiters list is requested by raising the token's general event with
        /// "ServiceWorkersList" and "3" rather than by opening a form directly.
        /// </summary>
        private void waitersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _Settings.Token.GeneralEvent.RaiseEvent("ServiceWorkersList", "3");
        }

        /// <summary>
        /// Opens the restaurant table settings modally, owned by this form.
        /// </summary>
        private void tableSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GarbeZa.Forms.Restaurant_TableSettings rm = new GarbeZa.Forms.Restaurant_TableSettings(_Settings.Token, _Settings.mdb);
            rm.ShowDialog(this);
        }

        private void restaurantToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }
    }
}
