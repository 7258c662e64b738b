/*
 * The form is the main window of the program. Its constructor ties it to a shared settings object
 * and registers it as that object's form. Load then restores toolbar width, size, position and
 * window state from named parameters read through GetParam. It mirrors the clock and status
 * controls for right-to-left layouts, subscribes to three token events, and builds the top bar by
 * rewriting a template's paths and handler names before loading it. Most steps run inside their
 * own try block, so a bad or missing setting only skips that step and the rest of Load still runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EZMisc;
using EldeTro;
using CalvoNix;
using GalvaRix;
using System.Threading;
using System.Drawing.Drawing2D;

namespace MidaLia
{
    // This attributes allows the methods of this class to be called from Javascripts
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class Form1 : Form, GalvaRix.ISmsSender, GalvaRix.RoomsBoard.IBlockRoom, 
        GalvaRix.RoomsBoard.IBrainUser, GalvaRix.RoomsBoard.IDynamicCheckInOutDayUse, IRoomingListLine,
        GalvaRix.RoomsBoard.IBezeqAlarmSystem
    {
        /// <summary>
        /// Shared settings passed to the constructor; _mdb and _Token are both taken from it, so it
        /// must be assigned before either is used.
        /// </summary>
        CSettings _Settings;

        /// <summary>
        /// Parameter store that Load reads its layout settings from; it is copied from
        /// _Settings.mdb in the constructor, after InitializeComponent.
        /// </summary>
        private EZdb.CMdb _mdb;
        /// <summary>
        /// Reads _Settings.Token on every access instead of caching it, so it always returns
        /// whatever token _Settings holds at that moment.
        /// </summary>
        private CInfoToken _Token { get { return _Settings.Token; } }
        private CalvoNix.frmSimpleMsg _fMsg;
        private frmSimpleProgressMsg _fProgMsg;
        private frmSendGreetingsMonitor _fSendMailMonitor;
        System.Windows.Forms.Form _frmPre;
        int _iProgressBarValue;
        private string sPrevSId = "";
        /// <summary>
        /// Holds the window state as it stands after Load has applied the stored "Form1WindowState"
        /// value.
        /// </summary>
        private FormWindowState _WindowState;
        eToolBarWidth_t _eToolBarWidth;

        private bool? _bHasSpa = null;
        private DateTime _dtClock = EZMisc.CMisc.dt20000101();
        private ToolTip _ttContactUs;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Designer-created controls, built in InitializeComponent; Load moves several of them (the
        /// clock digits, lblClockDate, btContactUs, progressBar1) when the layout is right-to-left.
        /// </summary>
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem SettingsToolStripMenuItem;
        private ToolStripMenuItem replicateToolStripMenuItem;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ProgressBar progressBar1;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem1;
        private ToolStripMenuItem setingsToolStripMenuItem;
        private ToolStripMenuItem frmGreetingsSettingsToolStripMenuItem;
        private ToolStripMenuItem priceListsToolStripMenuItem;
        private ToolStripMenuItem frmAddsPriceList2ToolStripMenuItem;
        private ToolStripMenuItem frmItemPriceToolStripMenuItem1;
        private ToolStripMenuItem frmPriceLevels2ToolStripMenuItem;
        private ToolStripMenuItem generalSettingsToolStripMenuItem;
        private ToolStripMenuItem paramsToolStripMenuItem;
        private ToolStripMenuItem generalParamsToolStripMenuItem;
        private ToolStripMenuItem ordersToolStripMenuItem;
        private ToolStripMenuItem resFormSettingsToolStripMenuItem;
        private ToolStripMenuItem invoiceBookToolStripMenuItem;
        private ToolStripMenuItem invoiceBookParamsToolStripMenuItem;
        private ToolStripMenuItem taxSettingsToolStripMenuItem;
        private ToolStripMenuItem hashExportSettingsToolStripMenuItem;
        private ToolStripMenuItem expensesTypesToolStripMenuItem;
        private ToolStripMenuItem tblBarcodesToolStripMenuItem;
        private ToolStripMenuItem guestRegCardToolStripMenuItem;
        private ToolStripMenuItem roomsToolStripMenuItem;
        private ToolStripMenuItem cleanTypesToolStripMenuItem;
        private ToolStripMenuItem roomsInfoToolStripMenuItem1;
        private ToolStripMenuItem frmSIRoomsNamesToolStripMenuItem;
        private ToolStripMenuItem mngRoomsToolStripMenuItem;
        private ToolStripMenuItem billsTypesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem frmAgentsToolStripMenuItem;
        private ToolStripMenuItem couponTypesToolStripMenuItem;
        private ToolStripMenuItem holidaysEventsToolStripMenuItem;
        private ToolStripMenuItem actionsToolStripMenuItem;
        private ToolStripMenuItem findReservationToolStripMenuItem;
        private ToolStripMenuItem addNoticeToolStripMenuItem;
        private ToolStripMenuItem roomMaintenanceToolStripMenuItem1;
        private ToolStripMenuItem openingCreditsToolStripMenuItem;
        private ToolStripMenuItem subItemsInfoToolStripMenuItem;
        private ToolStripMenuItem findInvoiceToolStripMenuItem;
        private ToolStripMenuItem eZCreditToolStripMenuItem;
        private ToolStripMenuItem usersToolStripMenuItem;
        private ToolStripMenuItem logOffToolStripMenuItem;
        private ToolStripMenuItem mergeClientsToolStripMenuItem1;
        private ToolStripMenuItem changePwdToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private ComboBox ddlItems;
        private ToolStripMenuItem clientStatusTypesToolStripMenuItem;
        private ToolStripMenuItem advertisersToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem couponPublicationToolStripMenuItem;
        private ToolStripMenuItem myCouponTypesToolStripMenuItem;
        private ToolStripMenuItem couponsCreateSeriesToolStripMenuItem;
        private ToolStripMenuItem tempOffLineToolStripMenuItem;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private ToolStripMenuItem offlineToOnlineToolStripMenuItem;
        private ToolStripStatusLabel toolStripStatusLabel_ver;
        private ToolStripMenuItem deptsToolStripMenuItem;
        private ToolStripMenuItem activitiesToolStripMenuItem;
        private ToolStripMenuItem activitiesTypesToolStripMenuItem;
        private ToolStripMenuItem activitesJoinExtrasToolStripMenuItem1;
        private ToolStripMenuItem actvTreatTypesToolStripMenuItem1;
        private ToolStripMenuItem serviceWorkersToolStripMenuItem1;
        private ToolStripMenuItem actSetCenterToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem marketingToolStripMenuItem;
        private ToolStripMenuItem planningBoardToolStripMenuItem;
        private ToolStripMenuItem languageToolStripMenuItem;
        private ToolStripMenuItem usToolStripMenuItem;
        private ToolStripMenuItem hebToolStripMenuItem;
        private ToolStripMenuItem activityInfoToolStripMenuItem;
        private ToolStripMenuItem roomGroupsToolStripMenuItem;
        private ToolStripMenuItem priceLevelsBetweenDatesToolStripMenuItem;
        private ToolStripMenuItem salesSegmentToolStripMenuItem;
        private ToolStripMenuItem findClientToolStripMenuItem;
        private ToolStripMenuItem workereSchedulerBoardToolStripMenuItem;
        private ToolStripMenuItem checkInOutBoardToolStripMenuItem;
        private ToolStripMenuItem showMoveInToolStripMenuItem;
        private ToolStripMenuItem itemsListToolStripMenuItem;
        private ToolStripStatusLabel toolStripStatusLabel_Clerk;
        private ToolStripMenuItem dynamicCouponSettingsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem priceListHotelsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripMenuItem exportToolStripMenuItem1;
        private ToolStripMenuItem openFormatToolStripMenuItem;
        private ToolStripMenuItem openFrmtToolStripMenuItem2;
        private ToolStripMenuItem peletHazutiToolStripMenuItem1;
        private ToolStripMenuItem checkLineIdContinuityToolStripMenuItem1;
        private ToolStripMenuItem peletDocsTotalToolStripMenuItem1;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripMenuItem invoiceDocHeaderToolStripMenuItem;
        private ToolStripMenuItem invoiceDocLinesToolStripMenuItem;
        private ToolStripMenuItem invoiceTenderLinesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator13;
        private ToolStripMenuItem ordersPeletToolStripMenuItem;
        private ToolStripMenuItem orderLinesPeletToolStripMenuItem;
        private ToolStripMenuItem ordersAddsToolStripMenuItem;
        private ToolStripMenuItem exportExcelToolStripMenuItem1;
        private ToolStripMenuItem exportHashavshevetToolStripMenuItem1;
        private ToolStripMenuItem russianToolStripMenuItem;
        private ToolStripMenuItem dictionaryToolStripMenuItem;
        private ToolStripMenuItem dayUsePriceListToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem sysMsgsToolStripMenuItem;
        private Label lblRelpStop;
        private ToolStripMenuItem importToolStripMenuItem;
        private ToolStripMenuItem importExtrasToolStripMenuItem;
        private ToolStripMenuItem extrasAndDeptsMngToolStripMenuItem;
        private ToolStripMenuItem restaurantToolStripMenuItem;
        private ToolStripMenuItem waitersToolStripMenuItem;
        private ToolStripMenuItem tableSettingsToolStripMenuItem;
        private ToolStripMenuItem accClientToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem cashRegRibbonToolStripMenuItem;
        private ToolStripMenuItem refreshDataToolStripMenuItem;
        private ToolStripMenuItem aptMngToolStripMenuItem;
        private ToolStripMenuItem sMSSettingsToolStripMenuItem;
        private ToolStripMenuItem voucherTypesToolStripMenuItem1;
        private ToolStripMenuItem profitCentersToolStripMenuItem;
        private ToolStripMenuItem cashRegNamesToolStripMenuItem;
        private ToolStripMenuItem checkManuyToolStripMenuItem;
        private ToolStripMenuItem activityResourcesToolStripMenuItem;
        private ToolStripMenuItem priceCategoryToolStripMenuItem;
        private Label lblStationSleep;
        private Label lblSchedLoop;
        private ToolStripMenuItem inventoryToolStripMenuItem;
        private ToolStripMenuItem inventoryInToolStripMenuItem;
        private ToolStripMenuItem inventoryStocktakingToolStripMenuItem;
        private ToolStripMenuItem vendorsToolStripMenuItem;
        private Panel panel1;
        private WebBrowser webBrowser1;
        private PictureBox btExit;
        private PictureBox btHelp;
        private ToolStripSeparator toolStripSeparator14;
        private PictureBox btContactUs;
        private ToolStripMenuItem inventoryOutToolStripMenuItem;
        private ToolStripMenuItem rptInventoryToolStripMenuItem;
        private Label lblTempOffLine;
        private PictureBox ClockDigit_Center;
        private PictureBox ClockDigit_1;
        private PictureBox ClockDigit_0;
        private PictureBox ClockDigit_3;
        private PictureBox ClockDigit_2;
        private System.Windows.Forms.Timer timer1;
        private Label lblClockDate;
        private ToolStripSeparator toolStripSeparator15;
        private ToolStripMenuItem itemBranchesToolStripMenuItem;
        private ComboBox ddlItemBranches;
        private ToolStripMenuItem roomStatusToolStripMenuItem1;
        private ToolTip toolTip1;
        private ToolStripMenuItem inquiriesToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem_FindCoupon;
        private Panel panel3;
        private WebBrowser webBrowserTopBar;
        private ToolStripMenuItem DiningRoom_toolStripMenuItem;
        private ToolStripMenuItem iDHotelToolStripMenuItem;

        /// <summary>
        /// a_frmPre is kept so that Load can repaint it. Load calls it outside any try block, so it
        /// must not be null.
        /// </summary>
        public Form1(CSettings a_Settings, System.Windows.Forms.Form a_frmPre)
        {
            // _Settings is stored before InitializeComponent runs, and the remaining fields are
            // read from it afterwards.
            _Settings = a_Settings;
            InitializeComponent();
            _mdb = _Settings.mdb;
            _frmPre = a_frmPre;
            // The form publishes itself on the settings object and adds itself to the token's form
            // collection. Each Form1 that is constructed adds one more entry to that collection.
            _Settings.Frm = this;
            _Settings.Token.Forms.Add(this);
        }

        /// <summary>
        /// Restores layout from stored parameters and wires up events and the top bar. The blocks
        /// run in order: size and position are restored before the right-to-left placement, because
        /// that placement is computed from this.Width.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            webBrowser1.ObjectForScripting = this; // This grants the web browser control access to the methods inside here (must be public)
            // Repaints the preceding form before the slower setup below begins.
            _frmPre.Refresh();
            try
            {
                // Turns off full repainting on every resize; any exception here is swallowed so
                // that Load continues.
                ResizeRedraw = false;
            }
            catch { }

            // For every language except Hebrew, the form and menu are forced to left-to-right, the
            // side panel is docked left and the title is fixed.
            if (_Settings.Token.eLang != eLang_t.Heb)
            {
                RightToLeft = RightToLeft.No;
                this.panel1.Dock = DockStyle.Left;
                menuStrip1.RightToLeft = RightToLeft.No;
                this.Text = "MidaLia";
            }

            // The comparison is exact and case-sensitive. Only "Narrow" switches the toolbar, and
            // any other stored value leaves the default width.
            if (_mdb.GetParam("LastToolBarWidth") == "Narrow")
            {
                SetToolBarWidth(eToolBarWidth_t.NARROW);
            }

            try
            {
                // If the translation fails, the exception is swallowed and the contact button
                // simply has no tooltip.
                this.toolTip1.SetToolTip(this.btContactUs, _Token.Dictionary.Translate("ContactUs"));
            }
            catch { }

            string sPosSize;
            try
            {
                // The value is stored as "width,height,left,top". For example, "1024,768,10,20"
                // gives Width 1024, Height 768, Left 10 and Top 20. The assignments take effect
                // one by one, so "1024,768" sets Height and Width and then throws at sarr[2]. That
                // exception is swallowed, which leaves the position unchanged and the size already
                // applied. A non-numeric field stops the block at the same point in the same way.
                sPosSize = _mdb.GetParam("Form1PosSize");
                // Convert.ToChar(",") is the single comma character used as the separator.
                string[] sarr = sPosSize.Split(Convert.ToChar(","));
                this.Height = Convert.ToInt32(sarr[1]);
                this.Width = Convert.ToInt32(sarr[0]);
                this.Left = Convert.ToInt32(sarr[2]);
                this.Top = Convert.ToInt32(sarr[3]);
            }
            catch { }

            try
            {
                // Only the exact text "Maximized" changes the state; any other value keeps the
                // state set by the designer.
                string sWindowState = _mdb.GetParam("Form1WindowState");
                if (sWindowState == "Maximized")
                {
                    this.WindowState = FormWindowState.Maximized;
                }
                // The state is captured whether or not it was changed above. Unlike the other
                // blocks in Load, a failure here is logged rather than silently ignored.
                this._WindowState = this.WindowState;
            }
            catch (Exception exc)
            {
                CLogger.LogErr("_WindowState = this.WindowState", exc);
            }

            try
            {
                // For right-to-left, the clock digits are laid out left to right in the order 0,
                // 1, Center, 2, 3, starting 100 px in from the form's width. Each label is then
                // placed to the left of the one before it. For example, with Width 1200 and a 80
                // px wide date label, ClockDigit_0.Left is 1100 and lblClockDate.Left is 1100 - 80
                // - 20 = 1000.
                if (_Token.eLangDir == eDir_t.rtl)
                {
                    // Docking these labels to the right keeps them on the reading-start side of
                    // the form.
                    lblRelpStop.Dock = DockStyle.Right;
                    lblTempOffLine.Dock = DockStyle.Right;
                    ClockDigit_0.Left = this.Width - 100;
                    ClockDigit_1.Left = ClockDigit_0.Left + ClockDigit_0.Width;
                    ClockDigit_Center.Left = ClockDigit_1.Left + ClockDigit_1.Width;
                    ClockDigit_2.Left = ClockDigit_Center.Left + ClockDigit_Center.Width;
                    ClockDigit_3.Left = ClockDigit_2.Left + ClockDigit_2.Width;
                    // The date label sits 20 px to the left of the first clock digit.
                    this.lblClockDate.Left = ClockDigit_0.Left - this.lblClockDate.Width - 20;
                    // Both btContactUs and progressBar1 are positioned from lblClockDate, with 20
                    // px and 50 px gaps, rather than from each other.
                    this.btContactUs.Left = this.lblClockDate.Left - this.btContactUs.Width - 20;
                    this.progressBar1.Left = this.lblClockDate.Left - progressBar1.Width - 50;
                    // The two drop-downs stay left-to-right even when the rest of the layout is
                    // right-to-left.
                    ddlItems.RightToLeft = RightToLeft.No;
                    ddlItemBranches.RightToLeft = RightToLeft.No;
                }
            }
            catch { }

            // Subscribed here, so the Shown handler runs once the form is first displayed, after
            // Load has finished.
            this.Shown += Form1_Shown;

            // These three handlers are attached with +=, once for each run of Load on this
            // instance, so the form reacts to reservation changes, server-connection display
            // requests and general events raised through the token.
            _Settings.Token.ResChangedEvent.ResChangedEvent += ResChangedEvent_ResChangedEvent;
            _Settings.Token.DisplayConnectToServer_Event.DisplayConnectToServer_Event += DisplayConnectToServer_Event_DisplayConnectToServer_Event;
            _Settings.Token.GeneralEvent.GeneralEvent_Event += GeneralEvent_GeneralEvent_Event;

            string generalView;
            try
            {
                // Loads the TopBar.htm template, then rewrites it one placeholder at a time before
                // it is shown.
                generalView = CWasMisc.InnerHTML("TopBar.htm", this._mdb, _Settings.Token, _Settings.Token.eLang);
                // "Css\\" is the literal text Css\ with a backslash, and it is replaced by the
                // token's CSS directory.
                generalView = generalView.Replace("Css\\", _Settings.Token.sCssDir);
                // Hebrew uses Hotel.css and every other language uses a numbered sheet. For
                // example, iLang 2 gives "Hotel_2.css".
                generalView = generalView.Replace("Default.css", _Settings.Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Settings.Token.iLang + ".css");
                // Both the backslash and forward-slash forms of the image prefix are replaced, so
                // template paths written in either style point to the token's image directory.
                generalView = generalView.Replace("Images\\", _Settings.Token.sImagesDir);
                generalView = generalView.Replace("Images/", _Settings.Token.sImagesDir);
                // Routes the template's button and drop-down handlers to window.external, so that
                // the page calls methods on the host form instead of page script. Only the exact
                // text "ddl_Change(this.id)" is rewritten.
                generalView = generalView.Replace("bt_Click", "window.external.bt_Click");
                generalView = generalView.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
                // Setting DocumentText starts an asynchronous load. The handler added on the next
                // line is in place before DocumentCompleted is raised on the UI thread. If
                // anything above throws, the exception is swallowed and the top bar never receives
                // the generated document.
                webBrowserTopBar.DocumentText = generalView;
                webBrowserTopBar.DocumentCompleted += WebBrowserTopBar_DocumentCompleted;
            }
            catch { }
        }
    }
}
