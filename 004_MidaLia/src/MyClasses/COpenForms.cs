/*
 * Turns a screen name into an open window or a finished action. OpenFrm asks Frm for the form,
 * gives it the translated name as its title when it has none, and shows it either as a modeless
 * board or as a modal dialog that is disposed afterwards. Frm builds most screens directly; a few
 * names instead run a lookup or merge dialog defined here, or pass the click to the main window,
 * and return null so OpenFrm stops. Results of those dialogs go back to the main window as
 * Token.GeneralEvent events whose text is ids joined by ';'.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;
using MidaLia.Forms;

namespace MidaLia.MyClasses
{
    /// <summary>
    /// Opens the screen a menu item, a page or the first-run wizard names (the names are used by
    /// many pages and must not change): the settings editors of 008/006, the settings screens of
    /// MidaLia.Forms, and the main window's own screens through Form1.bt_Click.
    /// </summary>
    public static class COpenForms
    {
        /// <summary>
        /// Entry point for menu items and pages; Owner becomes the modal owner, and Settings
        /// supplies both the token and the database used by every screen.
        /// </summary>
        public static void OpenFrm(Form Owner, CSettings Settings, string sName)
        {
            CInfoToken Token = Settings.Token;
            CMdb mdb = Settings.mdb;
            // Only the check-in/out board is kept to a single instance: a second request brings
            // the open one to the front instead of building another.
            if (sName == "CheckInOutBoard" && Token.Forms.IsFormOpen(sName) != null)
            {
                Token.Forms.IsFormOpen(sName).Activate();
                return;
            }
            // Frm returns null for unknown names and for names it already handled itself, such as
            // FindInvoice or PlanningBoard.
            Form f = Frm(Owner, Settings, sName);
            if (f == null) return;
            // A screen that set its own caption keeps it; otherwise the translated screen name is
            // used, e.g. "Users" gets the translation of "Users".
            if (f.Text.Length == 0) f.Text = mdb.Translate(sName, Token.eLang);
            if (f is frmBoardBase)
            {
                // A board stays open beside the main window, which refreshes it on new data
                // (frmBoardBase registers itself in Token.Forms).
                if (Settings.Frm != null && Settings.Frm.IsMdiContainer) f.MdiParent = Settings.Frm;
                // Shown modeless and not disposed here, since the board outlives this call; the
                // early return keeps it out of the ShowDialog and Dispose path below.
                f.Show();
                return;
            }
            // Every other screen blocks until closed, so its DialogResult and return fields can be
            // read before disposal.
            f.ShowDialog(Owner);
            // The order found (by its number) opens in the order form, as the main window's btEdtReservation opens one.
            if (f is GarbeZa.Forms.FindRes fr && fr.DialogResult == DialogResult.OK && fr.iFindByEntity == 0 && fr.iRetVal > 0)
                Token.GeneralEvent.RaiseEvent("btEdtReservation", Token.iItemId + ";" + fr.iRetVal + ";" + (int)eOrderLineType_t.Reservation);
            // Disposal happens only after the FindRes result has been read above.
            f.Dispose();
        }

        /// <summary>The screen of sName, not shown yet; null for a name opened by other means.</summary>
        public static Form Frm(Form Owner, CSettings Settings, string sName)
        {
            CInfoToken Token = Settings.Token;
            CMdb mdb = Settings.mdb;
            // Several names share one screen: ActivitySettings_Beginners and Operatives, ItemPrice
            // and PriceList_Hotels, the two coupon-series names; CouponTypes and MyCouponTypes
            // differ only by the boolean passed.
            switch (sName)
            {
                case "SIRoomsNames":
                    return new frmSIRoomsNames(Settings);
                case "ResFormSettings":
                    return new frmReservationForm_Settings(Settings, true);
                case "GuestRegCard":
                    {
                        // A blank card (no order) to fill by hand.
                        GarbeZa.frmSimpleHtml F = new GarbeZa.frmSimpleHtml(Token);
                        F.Name = sName;
                        F.sTitle = mdb.Translate(sName, Token.eLang);
                        // The XSL path depends on the current language, so the same card is laid
                        // out per language.
                        F.sXslPath = XslFactory.XmlXslPath(Token, mdb, Token.eLang, "GuestRegCard.xsl");
                        // Zero ids build the card's XML without any order or client data.
                        F.sXML = GarbeZa.CData.xmlGuestRegCard(Token, mdb, Token.Item, 0, 0, 0, (short)Token.eLang, 0);
                        F.eType = eSimpleHtml_t.eSimpleHtml_Print;
                        // The HTML is rendered here, before OpenFrm shows the form, so the dialog
                        // opens already filled.
                        F.LoadHtml(0, 0, mdb);
                        return F;
                    }
                case "ActivitySettings_Beginners":
                case "Operatives":
                    return new GarbeZa.Forms.ActivitiesTypes(Token, mdb);
                case "ActvTreatTypes":
                    return new GarbeZa.Forms.ActvTreatTypes(Token, mdb);
                case "frmActivityJoinExtras":
                    return new GarbeZa.Forms.ActivityJoinExtras(Token, mdb, 0, 0);
                case "frmDayUsePriceList":
                    return new GarbeZa.Forms.DayUsePriceList(Token, mdb);
                case "frmDepts":
                    return new GarbeZa.Forms.frmDept(Token, mdb, Token.iItemId, (short)0);
                case "frmExtrasAndDeptsMng":
                    return new ExtrasDepts(Token, mdb, 0);
                case "FindReservation":
                    return new GarbeZa.Forms.FindRes(Token, mdb);
                case "ServiceWorkers":
                    return new GarbeZa.Forms.ServiceWorkers(Token, mdb);
                case "SalesSegment":
                case "ProfitCenters":
                case "PriceCategory":
                case "CashReg_Names":
                case "ActivityResources":
                case "DiningRoom":
                case "RoomStatus":
                case "Vendors":
                case "AccClient":
                    // The item's small named lists (tblStatus by name).
                    return new tblStatus(Token.iItemId, Token, mdb, sName, mdb.Translate(sName, Token.eLang));
                case "ItemBranches":
                    return new ItemBranches(Token, mdb);
                case "Inventory_Stocktaking":
                    return new Stocktaking(Token, mdb);
                case "VoucherTypes":
                    return new VoucherTypes(Token, mdb);
                case "SMS_Settings":
                    return new SMSSettings(Token, mdb);

                case "Users":
                    return new Users(Token, mdb);
                case "Holidays":
                    return new Holidays(Token, mdb);
                case "PriceLevels":
                    return new PriceLevels(Token, mdb);
                case "PriceLevelsBetweenDates":
                    return new PriceLevelsBetweenDates(Token, mdb);
                case "ItemPrice":
                case "PriceList_Hotels":
                    return new ItemPrice(Token, mdb);
                case "frmAddsPriceList":
                    return new AddsPriceList(Token, mdb);
                case "CouponTypes":
                    return new CouponTypes(Token, mdb, false);
                case "MyCouponTypes":
                    return new CouponTypes(Token, mdb, true);
                case "CouponsCreateSeries":
                case "CouponsSaleSeries":
                    return new CouponsSeries(Token, mdb);
                case "SubItemsInfo":
                    return new SubItemsInfo(Token, mdb);
                case "RoomsInfo":
                    return new RoomsInfo(Token, mdb);
                case "MngRooms":
                    return new MngRooms(Token, mdb);
                case "CleanTypes":
                    return new CleanTypes(Token, mdb);
                case "ClientStatusTypes":
                    return new ClientStatusTypes(Token, mdb);
                case "Advertisers":
                    return new Advertisers(Token, mdb);
                case "frmAgents":
                    return new Agents(Token, mdb);
                case "Bills":
                    return new Bills(Token, mdb);
                case "OpeningCredits":
                    return new OpeningCredits(Token, mdb);
                case "RoomMaintenance":
                    return new RoomMaintenance(Token, mdb);
                case "AddNotice":
                    return new AddNotice(Token, mdb);
                case "ActivityInfo":
                    return new ActivityInfo(Token, mdb);
                case "GeneralParams":
                    return new GeneralParams(Token, mdb);
                case "SMTPSettings":
                    return new SMTPSettings(Token, mdb);
                case "GreetingsSettings":
                    return new GreetingsSettings(Token, mdb);
                case "dynamicCouponSettings":
                    return new DynamicCouponSettings(Token, mdb);

                case "CheckInOutBoard":
                    return new CheckInOutBoard(Token, mdb);
                case "ItemsList":
                    {
                        // The chain's items, shown as a report page.
                        DateTime dtToday = DateTime.Today;
                        GarbeZa.frmSimpleHtml F = new GarbeZa.frmSimpleHtml(Token);
                        F.Name = sName;
                        F.sTitle = mdb.Translate(sName, Token.eLang);
                        F.sXslPath = XslFactory.XmlXslPath(Token, mdb, Token.eLang, "Rpt.xsl");
                        // The named query "ItemsList" is run with the item, head-office flag and
                        // language defaults of xmlNamedQuery and no extra parameters.
                        F.sXML = COpenRpts.xmlNamedQuery(Token, mdb, sName, "ItemsList", F.sTitle, dtToday, dtToday, null);
                        F.eType = eSimpleHtml_t.eSimpleHtml_Print;
                        F.LoadHtml(0, 0, mdb);
                        return F;
                    }
                case "FindInvoice":
                    // These dialogs run entirely inside the helper; returning null tells OpenFrm
                    // there is nothing left to show.
                    FindInvoice(Token, mdb);
                    return null;
                case "FindCoupon":
                case "CheckManuy":
                    FindCoupon(Token, mdb);
                    return null;
                case "MergeClients":
                    MergeClients(Token, mdb);
                    return null;
                case "PlanningBoard":
                case "Marketing":
                    // The main window opens these itself from the same name its buttons use.
                    Settings.Frm.bt_Click(sName);
                    return null;
            }
            // A name matching no case is logged rather than thrown, and OpenFrm then quietly does
            // nothing.
            CLogger.LogErr("COpenForms.OpenFrm", new Exception("Unknown screen " + sName));
            return null;
        }

        /// <summary>
        /// Finds an invoice by its number or its client's name and prints it through the main
        /// window's btPrintInvoice event.
        /// </summary>
        public static void FindInvoice(CInfoToken Token, CMdb mdb)
        {
            GarbeZa.frmList frm = new GarbeZa.frmList(Token, mdb);
            frm.Title = mdb.Translate("FindInvoice", Token.eLang);
            frm.sXslPath = XslFactory.XmlXslPath(Token, mdb, Token.eLang, "List.xsl");
            // The left join keeps invoices that have no matching client; their name comes back as
            // an empty string. The client is looked up under the real parent item, while invoices
            // are filtered by the invoice item, and the newest invoice is listed first.
            frm.sSQL = "select H.iInvoiceInternalKey, H.iInvoiceId, H.iInvoiceType, H.dtCreated, ifnull(C.sFullName, '') as sFullName, H.cAmount from InvoiceHeader H"
                + " left join Clients C on C.iItemId = " + Token.iRealParentItemId + " and C.iClientId = H.iClientId"
                + " where H.iItemId = " + Token.iInvoiceItemId + " and (cast(H.iInvoiceId as text) like @sFindWord or C.sFullName like @sFindWord) order by H.dtCreated desc";
            frm.bHidebtNewClient = true;
            // An empty search word is accepted, so the list can be opened without typing anything.
            frm.bAllowZeroLengthFind = true;
            // An empty sRetVal raises nothing even when the dialog ends with OK.
            if (frm.ShowDialog() == DialogResult.OK && frm.sRetVal.Length > 0)
                Token.GeneralEvent.RaiseEvent("btPrintInvoice", Token.iInvoiceItemId + ";" + frm.sRetVal);
        }

        /// <summary>
        /// Finds a coupon (or a subscription card) by its number and shows its coupon type, order
        /// and use: the order's lines that used it.
        /// </summary>
        public static void FindCoupon(CInfoToken Token, CMdb mdb)
        {
            GarbeZa.frmList frm = new GarbeZa.frmList(Token, mdb);
            frm.Title = mdb.Translate("FindCoupon", Token.eLang);
            frm.sXslPath = XslFactory.XmlXslPath(Token, mdb, Token.eLang, "List.xsl");
            // Only extras lines that carry a coupon are listed (a null iCouponId counts as 0 and
            // is excluded), newest start date first; a null received flag is shown as 0.
            frm.sSQL = "select L.iOrderId, L.sCouponNo, ifnull(CT.sDesc, '') as sCouponDesc, L.dtStart, L.iQty, L.cPrice, ifnull(L.bCouponRecieved, 0) as bCouponRecieved from Adds L"
                + " left join CouponTypes CT on CT.iItemId = L.iItemId and CT.iCouponId = L.iCouponId"
                + " where L.iItemId = " + Token.iItemId + " and ifnull(L.iCouponId, 0) > 0 and L.sCouponNo like @sFindWord order by L.dtStart desc";
            frm.bHidebtNewClient = true;
            // The result is not read: the list only displays the coupon's use.
            frm.ShowDialog();
        }

        /// <summary>
        /// Merges two clients: the first one chosen is moved onto the second (its orders, room and
        /// extras lines, documents, notices and inquiries) and set inactive.
        /// </summary>
        public static void MergeClients(CInfoToken Token, CMdb mdb)
        {
            int iFrom = ChooseClient(Token, mdb, mdb.Translate("MergeClients", Token.eLang) + " (1)");
            // Zero means the first pick was cancelled or did not parse, so nothing is merged.
            if (iFrom <= 0) return;
            int iTo = ChooseClient(Token, mdb, mdb.Translate("MergeClients", Token.eLang) + " (2)");
            // Merging a client into itself is refused, as is a cancelled second pick.
            if (iTo <= 0 || iTo == iFrom) return;
            if (CMsg.Show(Token, mdb.Translate("MergeClients", Token.eLang) + " " + iFrom + " > " + iTo + " ?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.OK) return;
            // The returned success flag is not used by this dialog path.
            MergeClients(Token, mdb, iFrom, iTo);
        }

        /// <summary>
        /// Moves every reference from client iFrom to client iTo, then marks iFrom inactive instead
        /// of deleting it; returns false if any single update fails.
        /// </summary>
        public static bool MergeClients(CInfoToken Token, CMdb mdb, int iFrom, int iTo)
        {
            // One parameter array serves all the statements; each statement uses only the names it
            // needs, and every changed row receives the same @dtRepl time.
            EzSqlParam[] p = {
                new EzSqlParam(SqlDbType.Int, iFrom, "@iFrom"), new EzSqlParam(SqlDbType.Int, iTo, "@iTo"),
                new EzSqlParam(SqlDbType.SmallInt, Token.iRealParentItemId, "@iParentItemId"), new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtRepl") };
            bool bOk = true;
            foreach (string sTbl in new[] { "Orders", "Reservations", "Adds", "InvoiceHeader", "Notices", "MarketingHeader", "MailsLog", "ClientOpeningCredits" })
                bOk = mdb.ExecuteSQL("update " + sTbl + " set iClientId = @iTo, dtRepl = @dtRepl where iClientId = @iFrom", p) && bOk;
            // Orders also name a paying client, which is moved separately from the ordering
            // client.
            bOk = mdb.ExecuteSQL("update Orders set iPayClientId = @iTo, dtRepl = @dtRepl where iPayClientId = @iFrom", p) && bOk;
            // Only the client row under the real parent item is deactivated.
            bOk = mdb.ExecuteSQL("update Clients set bActive = 0, dtRepl = @dtRepl where iItemId = @iParentItemId and iClientId = @iFrom", p) && bOk;
            // Replication starts only when all updates succeeded and the app is online.
            if (bOk && Token.eAppMode == AppMode.OnLine) CDoRepl.ReplOnDiferentThread(Token);
            return bOk;
        }

        /// <summary>
        /// Returns the chosen client id, or 0 when the dialog is cancelled or its value is not a
        /// whole number.
        /// </summary>
        private static int ChooseClient(CInfoToken Token, CMdb mdb, string sTitle)
        {
            GarbeZa.frmList frm = new GarbeZa.frmList(Token, mdb);
            frm.Title = sTitle;
            frm.sXslPath = XslFactory.XmlXslPath(Token, mdb, Token.eLang, "List.xsl");
            // The stored query is adapted by text: @iItemId is replaced by the item's number, and
            // only the text before the first '~' is kept.
            frm.sSQL = mdb.SQLQuery("ClientList_Like").Replace("@iItemId", Token.iItemId.ToString()).Split('~')[0];
            frm.bHidebtNewClient = true;
            int iClientId = 0;
            if (frm.ShowDialog() == DialogResult.OK) int.TryParse(frm.sRetVal, out iClientId);
            return iClientId;
        }
    }
}
