/*
 * Handles the main window's toolbar width, stored font size, clock and caption, and the menu items
 * and buttons the designer wires up. Those handlers pass a screen or report name to COpenForms or
 * COpenRpts, or call bt_Click. The rest are members the boards' engines call back for messages,
 * translation, token values, room picks and day-use work. All of them share _Token, _mdb and
 * _Settings. Every so often timer1_Tick compares the time with _dtClock and calls SetClock only
 * when the minute or date has changed. Both the refresh menu item and a branch change end in
 * OnReplBroughtData.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using CalvoNix;
using CalvoNix.Forms;
using EldeTro;
using EZdb;
using GalvaRix.RoomsBoard;
using MidaLia.MyClasses;

namespace MidaLia
{
    /// <summary>The two widths of the main toolbar (panel1): with captions, or arrows only.</summary>
    public enum eToolBarWidth_t { WIDE, NARROW }

    /// <summary>A replication brought data: the open board rebuilds its page (Force: even when nothing changed).</summary>
    public class OnReplBroughtData : EventArgs
    {
        /// <summary>
        /// refreshDataToolStripMenuItem_Click sets this to true. A branch change in ddlItemBranches
        /// passes null instead of an instance, so it never asks for a forced rebuild.
        /// </summary>
        public bool Force;
    }

    /// <summary>The scheduler's replication ended having brought data.</summary>
    public class OnReplFinished : EventArgs
    {
    }

    public partial class Form1
    {
        #region Toolbar, font, clock and title

        /// <summary>Lays the main toolbar out wide (200 px, with captions) or narrow (its arrows only).</summary>
        private void SetToolBarWidth(eToolBarWidth_t eWidth)
        {
            // Records the chosen mode in the field; the only layout change made here is the
            // panel's width.
            _eToolBarWidth = eWidth;
            // WIDE gives 200 px and NARROW gives 40 px. No other controls are resized here.
            panel1.Width = eWidth == eToolBarWidth_t.WIDE ? 200 : 40;
        }

        /// <summary>Keeps the toolbar's font size (param iFontSize); LoadMainToolBar builds the bar with it.</summary>
        private void ChangeFontSize(int iFontSize)
        {
            // Stores the size as a string parameter in the database. Nothing is rebuilt here, so
            // the current toolbar keeps its font.
            _mdb.SetParam("iFontSize", iFontSize.ToString());
        }

        /// <summary>Shows the time (hh:mm) in the clock's four digits and the date beside them.</summary>
        private void SetClock(DateTime dtNow)
        {
            // Saved so timer1_Tick can tell when the shown minute or date is out of date.
            _dtClock = dtNow;
            // The 24-hour "HHmm" format always gives four characters, one per PictureBox. For
            // example, 09:05 gives "0905", so box 0 shows '0', box 1 '9', box 2 '0' and box 3 '5'.
            string sTime = dtNow.ToString("HHmm");
            PictureBox[] aDigits = { ClockDigit_0, ClockDigit_1, ClockDigit_2, ClockDigit_3 };
            for (int i = 0; i < aDigits.Length; i++)
            {
                // The Bitmap constructor throws on a zero width or height, for example when a box
                // has collapsed. The Math.Max(1, …) floor keeps the minimum at 1×1.
                Bitmap bmp = new Bitmap(Math.Max(1, aDigits[i].Width), Math.Max(1, aDigits[i].Height));
                using (Graphics g = Graphics.FromImage(bmp))
                using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    // Uses the date label's font and colour so the digits match it. The
                    // StringFormat centres each digit both ways in its box.
                    g.DrawString(sTime[i].ToString(), lblClockDate.Font, new SolidBrush(lblClockDate.ForeColor), new RectangleF(0, 0, bmp.Width, bmp.Height), sf);
                }
                // The old image is disposed only after the new one is assigned, so the box never
                // holds a disposed bitmap.
                Image old = aDigits[i].Image;
                aDigits[i].Image = bmp;
                if (old != null) old.Dispose();
            }
            // A short date in the current culture's format.
            lblClockDate.Text = dtNow.ToShortDateString();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            DateTime dtNow = DateTime.Now;
            // Say the last draw was at 10:41. A tick at 10:41:50 does nothing, and a tick at
            // 10:42:01 redraws. The date check also catches the same minute on a different day.
            if (dtNow.Minute != _dtClock.Minute || dtNow.Date != _dtClock.Date)
            {
                SetClock(dtNow);
            }
        }

        /// <summary>The title of the screen opened or activated last, shown in the window's caption.</summary>
        private string H1
        {
            get { return _sH1; }
            set
            {
                // A null value becomes "" so the Length test on the next line cannot fail.
                _sH1 = value ?? "";
                // For example, "Rooms" gives the caption "MidaLia - Rooms", and "" gives just
                // "MidaLia".
                Text = "MidaLia" + (_sH1.Length > 0 ? " - " + _sH1 : "");
            }
        }
        private string _sH1 = "";

        #endregion

        #region Menu and buttons wired by the designer

        private void toolStripMenuItem_FindCoupon_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "FindCoupon");
        }

        private void checkManuyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "CheckManuy");
        }

        private void inquiriesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bt_Click("Inquiries");
        }

        private void aptMngToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenRpts.OpenRpt(_Settings, "AptMng");
        }

        private void inventoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void inventoryInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "InventoryIn");
        }

        private void inventoryOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "InventoryOut");
        }

        private void inventoryStocktakingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "Inventory_Stocktaking");
        }

        private void rptInventoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenRpts.OpenRpt(_Settings, "RptInventory");
        }

        private void cashRegRibbonToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CMofGovTaxes gov = new CMofGovTaxes(_Settings);
            gov.DataPelet((int)CMofGovTaxes.ePelet.CashRegRibbon);
        }

        /// <summary>Brings the changes from the central server and has the open screen show them.</summary>
        private void refreshDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Replicates only when online with an agent. Otherwise the screen is only redrawn from
            // local data.
            if (_Settings.Token.eAppMode == AppMode.OnLine && _Settings.Agent != null)
            {
                _Settings.Agent.Repl();
            }
            // Force makes the open screen rebuild even if replication was skipped or brought
            // nothing new.
            OnReplBroughtData(new OnReplBroughtData() { Force = true });
        }

        private void priceCategoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "PriceCategory");
        }

        private void itemBranchesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "ItemBranches");
        }

        private void profitCentersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "ProfitCenters");
        }

        private void vendorsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "Vendors");
        }

        private void DiningRoom_toolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "DiningRoom");
        }

        private void roomStatusToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "RoomStatus");
        }

        private void sMSSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "SMS_Settings");
        }

        private void accClientToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "AccClient");
        }

        private void voucherTypesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "VoucherTypes");
        }

        private void cashRegNamesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "CashReg_Names");
        }

        private void activityResourcesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenForms.OpenFrm(this, _Settings, "ActivityResources");
        }

        private void iDHotelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            COpenRpts.OpenRpt(_Settings, "ID_Hotel");
        }

        private void toolStripStatusLabel_ver_Click(object sender, EventArgs e)
        {
            // Clicking the version label in the status bar does the same as the About menu item.
            aboutToolStripMenuItem1_Click(sender, e);
        }

        private void lblTempOffLine_Click(object sender, EventArgs e)
        {
            // Clicking the temporary off-line label does the same as its menu item.
            tempOffLineToolStripMenuItem_Click(sender, e);
        }

        private void btContactUs_Click(object sender, EventArgs e)
        {
            bt_Click("ContactUs");
        }

        private void btHelp_Click(object sender, EventArgs e)
        {
            bt_Click("Help");
        }

        private void btExit_Click(object sender, EventArgs e)
        {
            bt_Click("Exit");
        }

        /// <summary>The branch chosen becomes the token's branch, and the open screen shows it.</summary>
        private void ddlItemBranches_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Does nothing if there is no item or branch list, or if the selection was cleared
            // (index -1).
            if (_Token.Item == null || _Token.Item.ItemBranchs == null || ddlItemBranches.SelectedIndex < 0) return;
            // The dropdown's index is used as the index into ItemBranchs. The token's branch id is
            // read only after that index is set.
            _Token.Item.ItemBranchs.iItemBranches_Index = ddlItemBranches.SelectedIndex;
            _Token.iItemBranchId = _Token.Item.ItemBranchs.iItemBranchId;
            // Passes null rather than Force, so the screen refreshes with default arguments.
            OnReplBroughtData(null);
        }

        #endregion

        #region The boards' engines call back through these (IBlockRoom, IBrainUser, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem, ISmsSender)

        /// <summary>The day-use and rooming-list calls are GarbeZa.CData's, on this window's token and database.</summary>
        private GarbeZa.CData DayUse
        {
            get
            {
                // Each access builds a new CData. A web service is attached only in OnLine mode;
                // off-line, Service is null.
                return new GarbeZa.CData()
                {
                    Db = _mdb,
                    Service = _Token.eAppMode == AppMode.OnLine ? new CWebService(_Token) : null,
                    Token = _Token
                };
            }
        }

        public AppMode AppMode { get { return _Token.eAppMode; } }

        public Tuple<bool, int, short> SelectRoom(BlockRoom BlockRoom)
        {
            // Uses this window as the dialog's owner and the block's item as the list of rooms to
            // show.
            return SelectRoom(this, _Token, _mdb, BlockRoom.ItemId);
        }

        /// <summary>The room the reservation moves to (this window's and the room board's SelectRoom): a pick from the item's rooms (type;room), or Item1 false when none is picked.</summary>
        internal static Tuple<bool, int, short> SelectRoom(IWin32Window Owner, EZMisc.CInfoToken Token, CMdb mdb, short iItemId)
        {
            // Rooms come ordered by iSort, then by iRoomId.
            DataSet ds = mdb.Fill("select iSubItemId, iRoomId, sRoomName from TblSIRoomsNames where iItemId = @iItemId order by iSort, iRoomId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId") });
            ArrayList lst = new ArrayList();
            // A null result leaves the list empty, but the dialog is still shown.
            if (ds != null)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // The key packs both ids as "sub-item;room", for example "3;12", and is split
                    // apart after the pick.
                    lst.Add(new CListItem() { sKey = dr["iSubItemId"] + ";" + dr["iRoomId"], sText = dr["sRoomName"].ToString() });
                }
            }
            Point pnt = Cursor.Position;
            // The dialog opens 5 px up and left of the mouse pointer.
            DlgTouchScreen_SelectItemFromList dlg = new DlgTouchScreen_SelectItemFromList(Token, mdb, pnt.X - 5, pnt.Y - 5);
            dlg.sCaption = mdb.Translate("Room", Token.eLang);
            dlg.Lst = lst;
            dlg.ShowDialog(Owner);
            // Closing the dialog without OK, or with no item chosen, returns (false, 0, 0).
            if (dlg.DialogResult != DialogResult.OK || dlg.RetVal == null)
            {
                return new Tuple<bool, int, short>(false, 0, 0);
            }
            string[] a = dlg.RetVal.sKey.Split(';');
            // Key "3;12" gives (true, 3, 12): Item2 is iSubItemId as an int and Item3 is iRoomId
            // as a short.
            return new Tuple<bool, int, short>(true, Convert.ToInt32(a[0]), Convert.ToInt16(a[1]));
        }

        public bool YesNo(string Question)
        {
            return CMsg.Show(_Token, Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK;
        }

        public void Replicate()
        {
            // Starts replication through CDoRepl for this window's token.
            CDoRepl.ReplOnDiferentThread(_Token);
        }

        public void Alert(string Alert)
        {
            CMsg.Show(_Token, Alert, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>A system message by its number.</summary>
        public string Translate(int Text)
        {
            // Looks up the message by its number in the token's language. The string overload
            // below translates text instead.
            return _mdb.Msg(Text, _Token.eLang);
        }

        public void Inform(string Information)
        {
            CMsg.Show(_Token, Information, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public string Translate(string Text)
        {
            return _mdb.Translate(Text, _Token.eLang);
        }

        /// <summary>
        /// Gives the same value as LicenseType.
        /// </summary>
        public int License { get { return _Token.iLicenseType; } }

        public short ItemId { get { return _Token.iItemId; } }

        public CItem Item(short ItemId)
        {
            return _Token.GetItem(ItemId);
        }

        public Tuple<bool, decimal, DateTime, DateTime> ShowDayUseCheckOutDialog(short ItemId, int SubItemId, DateTime CheckIn, DateTime CheckOut, decimal FullPrice)
        {
            // Each day-use, history and alarm call below goes to a new DayUse instance, so nothing
            // carries over between calls.
            return DayUse.ShowDayUseCheckOutDialog(ItemId, SubItemId, CheckIn, CheckOut, FullPrice);
        }

        public int CurrentUserId { get { return _Token.iCurrUserId; } }

        public bool UpdateOrderTotal(short ItemId, int OrderId, eOrderLineType_t eLineType)
        {
            return DayUse.UpdateOrderTotal(ItemId, OrderId, eLineType);
        }

        public void Checkout(short ItemId, int OrderId, short LineType, int ResLineId, bool Coupon, bool CouponRecieved)
        {
            DayUse.Checkout(ItemId, OrderId, LineType, ResLineId, Coupon, CouponRecieved);
        }

        public void ReplOnDiferentThread()
        {
            DayUse.ReplOnDiferentThread();
        }

        public string AccessCodingSystem()
        {
            return DayUse.AccessCodingSystem();
        }

        public void ReplOneTbl_OnDiferentThread()
        {
            DayUse.ReplOneTbl_OnDiferentThread();
        }

        public void ShowFatalError()
        {
            DayUse.ShowFatalError();
        }

        public bool ResLinesHistory_InsertBaseLine(short iItemId, int iLineId)
        {
            return DayUse.ResLinesHistory_InsertBaseLine(iItemId, iLineId);
        }

        public bool ResLinesHistory_Log(short iItemId, int iLineId, int iColsChanged, string sHistoryValue)
        {
            return DayUse.ResLinesHistory_Log(iItemId, iLineId, iColsChanged, sHistoryValue);
        }

        public int LicenseType { get { return _Token.iLicenseType; } }

        public bool UpdateBezeqAlarmSystem(short ItemId, string RoomName, string Status)
        {
            return DayUse.UpdateBezeqAlarmSystem(ItemId, RoomName, Status);
        }

        public void ShowBezeqError()
        {
            DayUse.ShowBezeqError();
        }

        /// <summary>The mobile number SMS go to: the number as given when it is a mobile one, else "".</summary>
        public string GetSmsCell(string Tel)
        {
            // Returns a valid mobile number unchanged. Any other number gives "", which means
            // there is no SMS target.
            return new GarbeZa.CSMS().CheckCellNo(Tel) ? Tel : "";
        }

        #endregion
    }
}
