/*
 * Sets the main form's menu captions to the current language and enables, disables, shows or hides
 * menu items. It decides this from _Settings.Token: the language, text direction, licence bit
 * mask, item type and item ids. It also reads per-item parameters through _mdb.GetParam, the
 * application mode and the room count. A keep-open flag on _Settings.mdb is set before the lookups
 * and cleared in the finally block, so it is reset on success and on failure. Any exception in the
 * body is logged and ends the remaining steps, while changes already applied stay in place.
 * Chain_Item_EnableDisable_MenuItems is called near the end, and the tag-based hiding of room-only
 * items runs after it as the last step.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;
using EldeTro;
using GalvaRix; using System.Collections.Generic; using System.Xml;
using System.Linq;

namespace MidaLia
{
	public partial class Form1 : System.Windows.Forms.Form, GalvaRix.RoomsBoard.IBrainUser, GalvaRix.ISmsSender, GalvaRix.RoomsBoard.IDynamicCheckInOutDayUse, GalvaRix.RoomsBoard.IBlockRoom, GalvaRix.RoomsBoard.IBezeqAlarmSystem, EldeTro.IRoomingListLine
	{


		/// <summary>
		/// Returns nothing and reports failure only through the log. Every decision uses the token
		/// and parameter values present at call time, so running it again re-applies captions and
		/// states from the current context.
		/// </summary>
		public void Translate()
		{
			// One outer try wraps all the steps. A throw at any point skips everything after it,
			// so later menu items keep their previous text and state, while the finally block
			// still clears the keep-open flag.
			try
			{
				// Set before the long run of Translate and GetParam calls so they share one
				// connection setting for the whole batch. It is paired with the reset in the
				// finally block, which runs whether or not an exception occurs.
				_Settings.mdb.bKeepConnOpen = true;
				// These five button captions are stored on the shared token rather than on this
				// form's controls, so any code holding _Settings.Token can read them. The lookup
				// keys are English words.
				_Settings.Token.sTranslation_OK = _Settings.mdb.Translate("OK", _Settings.Token.eLang);
				_Settings.Token.sTranslation_Cancel = _Settings.mdb.Translate("Cancel", _Settings.Token.eLang);
				_Settings.Token.sTranslation_TryAgain = _Settings.mdb.Translate("Retry", _Settings.Token.eLang);
				_Settings.Token.sTranslation_Yes = _Settings.mdb.Translate("Yes", _Settings.Token.eLang);
				_Settings.Token.sTranslation_No = _Settings.mdb.Translate("No", _Settings.Token.eLang);
				this.fileToolStripMenuItem.Text = _Settings.mdb.Translate("File", _Settings.Token.eLang);
				this.exitToolStripMenuItem.Text = _Settings.mdb.Translate("Exit", _Settings.Token.eLang);
				this.logOffToolStripMenuItem.Text = _Settings.mdb.Translate("log off", _Settings.Token.eLang);
				this.changePwdToolStripMenuItem.Text = _Settings.mdb.Translate("changePwd", _Settings.Token.eLang);
                // Both the log-off and change-password items show only when bUserMustLogin for
                // iRealParentItemId equals true.ToString(), which is "True". String equality is
                // case-sensitive, so "true" or any other value hides both items.
                this.logOffToolStripMenuItem.Visible = this.changePwdToolStripMenuItem.Visible = _mdb.GetParam(_Settings.Token.iRealParentItemId, "bUserMustLogin") == true.ToString();
                this.SettingsToolStripMenuItem.Text = _Settings.mdb.Translate("Settings", _Settings.Token.eLang);

				this.findReservationToolStripMenuItem.Text = _Settings.mdb.Translate("FindReservation", _Settings.Token.eLang);
				this.findInvoiceToolStripMenuItem.Text = _Settings.mdb.Translate("FindInvoice", _Settings.Token.eLang);
				// Composite captions join separately translated words with a single space in
				// English word order, whatever the language direction. Only the SMS settings
				// caption further down reorders its words by direction.
				toolStripMenuItem_FindCoupon.Text = _Settings.mdb.Translate("Find", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("Coupon", _Settings.Token.eLang);
				findClientToolStripMenuItem.Text = _Settings.mdb.Translate("Find", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("Client", _Settings.Token.eLang);
				this.addNoticeToolStripMenuItem.Text = _Settings.mdb.Translate("AddNotice", _Settings.Token.eLang);
				roomMaintenanceToolStripMenuItem1.Text = _Settings.mdb.Translate("roomMaintenance", _Settings.Token.eLang);
				// This inner try has an empty catch. If reading Token.Item.eItemType throws, the
				// flags already set stay as they are and the rest of Translate continues instead
				// of jumping to the outer catch.
				try
				{
					roomMaintenanceToolStripMenuItem1.Enabled = true;
					// Planning board, coupon series, coupon types, coupon publication and users
					// are enabled only when the current item's type is Sites.
					planningBoardToolStripMenuItem.Enabled = _Settings.Token.Item.eItemType == eItemType_t.Sites;
					this.couponsCreateSeriesToolStripMenuItem.Enabled = this.myCouponTypesToolStripMenuItem.Enabled = this.couponPublicationToolStripMenuItem.Enabled = _Settings.Token.Item.eItemType == eItemType_t.Sites;
					this.usersToolStripMenuItem.Enabled = _Settings.Token.Item.eItemType == eItemType_t.Sites;
				}
				catch
				{
				}
                this.mergeClientsToolStripMenuItem1.Text = _Settings.mdb.Translate("MergeClients", _Settings.Token.eLang);
				this.eZCreditToolStripMenuItem.Text = _Settings.mdb.Translate("EZCredit", _Settings.Token.eLang);
				this.marketingToolStripMenuItem.Text = _Settings.mdb.Translate("Marketing", _Settings.Token.eLang);
				this.inquiriesToolStripMenuItem.Text = _Settings.mdb.Translate("Inquiries", _Settings.Token.eLang);
				this.planningBoardToolStripMenuItem.Text = _Settings.mdb.Translate("PlanningBoard", _Settings.Token.eLang);
				this.workereSchedulerBoardToolStripMenuItem.Text = _Settings.mdb.Translate("WorkersScheduler", _Settings.Token.eLang);
				this.checkInOutBoardToolStripMenuItem.Text = _Settings.mdb.Translate("checkInOutBoard", _Settings.Token.eLang);
				// Licence checks treat iLicenseType as a bit mask and test one flag with bitwise
				// AND. For example, a mask of binary 110 tested against a flag of binary 100 gives
				// 100, which is greater than 0, so the item is enabled. A mask of 010 gives 0 and
				// disables it.
				this.restaurantToolStripMenuItem.Enabled = this.tableSettingsToolStripMenuItem.Enabled = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.CashRegister)) > 0;
				// Takes the translation from _Token.Dictionary instead of _Settings.mdb. Both
				// sources are used throughout this method, item by item.
				this.restaurantToolStripMenuItem.Text = _Token.Dictionary.Translate("Restaurant", _Settings.Token.eLang);
				this.tableSettingsToolStripMenuItem.Text = _Token.Dictionary.Translate("Tables", _Settings.Token.eLang);
				this.voucherTypesToolStripMenuItem1.Text = _Token.Dictionary.Translate("Vouchers", _Token.eLang) + " - " + _Settings.mdb.Translate("types", _Settings.Token.eLang);
				this.openFrmtToolStripMenuItem2.Text = _Settings.mdb.Translate("MakeFiles", _Settings.Token.eLang);
				// The open-format items and the Movein.doc item are visible only when the language
				// is Heb.
				this.openFormatToolStripMenuItem.Visible = _Settings.Token.eLang == eLang_t.Heb;
				openFormatToolStripMenuItem.Text = _Settings.mdb.Translate("OpenFrmt", _Settings.Token.eLang);
				// The dictionary and system-messages editors are visible only for item ids up to
				// 1007 or for one of five listed ids, compared as fixed literals.
				this.dictionaryToolStripMenuItem.Visible = this.sysMsgsToolStripMenuItem.Visible = _Settings.Token.iItemId <= 1007 || _Settings.Token.iItemId == 5685 || _Settings.Token.iItemId == 4467 || _Settings.Token.iItemId == 2826 || _Settings.Token.iItemId == 2085 || _Settings.Token.iItemId == 6501;
				dayUsePriceListToolStripMenuItem.Text = _Settings.mdb.Translate("DayUsePriceList", _Settings.Token.eLang);

				this.openFrmtToolStripMenuItem2.Visible = _Settings.Token.eLang == eLang_t.Heb;
				this.invoiceDocHeaderToolStripMenuItem.Text = _Settings.mdb.Translate("Output", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("InvoiceDocHeader", _Settings.Token.eLang);
				this.invoiceDocLinesToolStripMenuItem.Text = _Settings.mdb.Translate("Output", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("InvoiceDocLines", _Settings.Token.eLang);
				this.invoiceTenderLinesToolStripMenuItem.Text = _Settings.mdb.Translate("Output", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("InvoiceTenderLines", _Settings.Token.eLang);
				this.checkLineIdContinuityToolStripMenuItem1.Text = _Settings.mdb.Translate("ContinuityLineIdChck", _Settings.Token.eLang);
				this.ordersPeletToolStripMenuItem.Text = _Settings.mdb.Translate("Output", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("Header", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("Reservations", _Settings.Token.eLang);
				this.orderLinesPeletToolStripMenuItem.Text = _Settings.mdb.Translate("Output", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("ReservationDetails", _Settings.Token.eLang);
				this.ordersAddsToolStripMenuItem.Text = _Settings.mdb.Translate("Output", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("Adds", _Settings.Token.eLang);
				peletHazutiToolStripMenuItem1.Text = _Settings.mdb.Translate("PeletHazuti", _Settings.Token.eLang);
				peletDocsTotalToolStripMenuItem1.Text = _Settings.mdb.Translate("PeletDocsTotal", _Settings.Token.eLang);
				this.exportToolStripMenuItem1.Text = _Settings.mdb.Translate("Export", _Settings.Token.eLang);
				this.exportExcelToolStripMenuItem1.Text = _Settings.mdb.Translate("ExportExcel", _Settings.Token.eLang);
				this.exportHashavshevetToolStripMenuItem1.Text = _Settings.mdb.Translate("Export", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("InvoiceBook", _Settings.Token.eLang);
				// Here the key is whatever Text holds at call time. On the first call that is the
				// designer text; on a repeat call it is the caption produced by the previous call.
				// The same holds for every line that passes a control's own Text.
				this.billsTypesToolStripMenuItem.Text = _Settings.mdb.Translate(this.billsTypesToolStripMenuItem.Text, _Settings.Token.eLang);
				this.actionsToolStripMenuItem.Text = _Settings.mdb.Translate("Actions", _Settings.Token.eLang);
				this.checkManuyToolStripMenuItem.Text = _Settings.Token.Dictionary.Translate(this.checkManuyToolStripMenuItem.Text, _Settings.Token.eLang);
				// The import and import-extras items are visible only for item id 1002.
				this.importToolStripMenuItem.Visible = importExtrasToolStripMenuItem.Visible = _Settings.Token.iItemId == 1002;
				importToolStripMenuItem.Text = _Settings.mdb.Translate(importToolStripMenuItem.Text, _Settings.Token.eLang);
				this.importExtrasToolStripMenuItem.Text = _Settings.mdb.Translate("Import", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("Extras", _Settings.Token.eLang);
				this.openingCreditsToolStripMenuItem.Text = _Settings.mdb.Translate("OpeningCredits", _Settings.Token.eLang);
				this.subItemsInfoToolStripMenuItem.Text = _Settings.mdb.Translate("SubItemsInfo", _Settings.Token.eLang);
				this.frmGreetingsSettingsToolStripMenuItem.Text = _Settings.mdb.Translate("Greetings_Settings", _Settings.Token.eLang);
				this.setingsToolStripMenuItem.Text = _Settings.mdb.Translate("CRM", _Settings.Token.eLang);
				this.resFormSettingsToolStripMenuItem.Text = _Settings.mdb.Translate("ResFormSettings", _Settings.Token.eLang);
				replicateToolStripMenuItem.Text = _Settings.mdb.Translate("DownloadData", _Settings.Token.eLang);
				this.refreshDataToolStripMenuItem.Text = _Settings.mdb.Translate("refresh data", _Settings.Token.eLang);
				this.paramsToolStripMenuItem.Text = _Settings.mdb.Translate("EMailSettings", _Settings.Token.eLang);
				this.generalParamsToolStripMenuItem.Text = _Settings.mdb.Translate("GeneralParams", _Settings.Token.eLang);
				this.guestRegCardToolStripMenuItem.Text = _Settings.mdb.Translate(this.guestRegCardToolStripMenuItem.Text, _Settings.Token.eLang);
				this.frmItemPriceToolStripMenuItem1.Text = _Settings.mdb.Translate("PriceLists", _Settings.Token.eLang);
				// This item gets a caption but is then always hidden, as are the profit-centers
				// and price-category items further down.
				frmItemPriceToolStripMenuItem1.Visible = false;
				priceListHotelsToolStripMenuItem.Text = _Settings.mdb.Translate("PriceLists", _Settings.Token.eLang) + " - " + _Settings.mdb.Translate("Standard", _Settings.Token.eLang);
				this.frmAddsPriceList2ToolStripMenuItem.Text = _Settings.mdb.Translate("frmAddsPriceList", _Settings.Token.eLang);
				this.extrasAndDeptsMngToolStripMenuItem.Text = _Settings.mdb.Translate("Extras_And_Dept_Mng", _Settings.Token.eLang);
				this.deptsToolStripMenuItem.Text = _Settings.mdb.Translate("ExtrasDepts", _Settings.Token.eLang);
				this.roomStatusToolStripMenuItem1.Text = _Settings.mdb.Translate("RoomStatus", _Settings.Token.eLang);
				this.invoiceBookParamsToolStripMenuItem.Text = _Settings.mdb.Translate("InvoiceBookParams", _Settings.Token.eLang);
				this.frmSIRoomsNamesToolStripMenuItem.Text = _Settings.mdb.Translate("frmSIRoomsNames", _Settings.Token.eLang);
				this.frmPriceLevels2ToolStripMenuItem.Text = _Settings.mdb.Translate("frmPriceLevels", _Settings.Token.eLang);
				this.priceLevelsBetweenDatesToolStripMenuItem.Text = _Settings.mdb.Translate("PriceLists", _Settings.Token.eLang) + " - " + _Settings.mdb.Translate("Extended", _Settings.Token.eLang);
				this.priceListsToolStripMenuItem.Text = _Settings.mdb.Translate("Rates", _Settings.Token.eLang);
				this.generalSettingsToolStripMenuItem.Text = _Settings.mdb.Translate("System", _Settings.Token.eLang);
				this.ordersToolStripMenuItem.Text = _Settings.mdb.Translate("Orders", _Settings.Token.eLang);
				this.invoiceBookToolStripMenuItem.Text = _Settings.mdb.Translate("invoiceBook", _Settings.Token.eLang);
				this.invoiceBookToolStripMenuItem.Visible = true;
				this.taxSettingsToolStripMenuItem.Text = _Settings.mdb.Translate("TaxSettings", _Settings.Token.eLang);
				this.taxSettingsToolStripMenuItem.Visible = true;
				this.expensesTypesToolStripMenuItem.Text = _Settings.mdb.Translate(expensesTypesToolStripMenuItem.Text, _Settings.Token.eLang);
				this.tblBarcodesToolStripMenuItem.Text = _Settings.mdb.Translate("tblBarcodes", _Settings.Token.eLang);
				this.accClientToolStripMenuItem.Text = _Settings.mdb.Translate("AccClient", _Settings.Token.eLang);
				this.roomsInfoToolStripMenuItem1.Text = _Settings.mdb.Translate("RoomsInfo", _Settings.Token.eLang);
				this.roomGroupsToolStripMenuItem.Text = _Settings.mdb.Translate("RoomsGroup", _Settings.Token.eLang);
				this.roomsToolStripMenuItem.Text = _Settings.mdb.Translate("Rooms", _Settings.Token.eLang);
				this.cleanTypesToolStripMenuItem.Text = _Settings.mdb.Translate("CleanTypes", _Settings.Token.eLang);
				this.mngRoomsToolStripMenuItem.Text = _Settings.mdb.Translate(this.mngRoomsToolStripMenuItem.Text, _Settings.Token.eLang);
				this.frmAgentsToolStripMenuItem.Text = _Settings.mdb.Translate("frmAgents", _Settings.Token.eLang);
				this.couponTypesToolStripMenuItem.Text = _Settings.mdb.Translate("CouponTypes", _Settings.Token.eLang);
				this.holidaysEventsToolStripMenuItem.Text = _Settings.mdb.Translate("holidaysEvents", _Settings.Token.eLang);
				this.usersToolStripMenuItem.Text = _Settings.mdb.Translate("Users", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("and", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("Permissions", _Settings.Token.eLang);
				this.clientStatusTypesToolStripMenuItem.Text = _Settings.mdb.Translate("ClientStatusTypes", _Settings.Token.eLang);
				this.advertisersToolStripMenuItem.Text = _Settings.mdb.Translate("Advertisers", _Settings.Token.eLang);
				this.salesSegmentToolStripMenuItem.Text = _Settings.mdb.Translate("SalesSegment", _Settings.Token.eLang);
				profitCentersToolStripMenuItem.Visible = false;
				// Called with no language argument, unlike most lookups in this method.
				priceCategoryToolStripMenuItem.Text = _Settings.Token.Dictionary.Translate("PriceCategory");
				priceCategoryToolStripMenuItem.Visible = false;
				profitCentersToolStripMenuItem.Text = _Settings.mdb.Translate("ProfitCenters", _Settings.Token.eLang);
				this.myCouponTypesToolStripMenuItem.Text = _Settings.mdb.Translate("CouponTypes", _Settings.Token.eLang);
				this.couponPublicationToolStripMenuItem.Text = _Settings.mdb.Translate("CouponPublication", _Settings.Token.eLang);
				this.couponsCreateSeriesToolStripMenuItem.Text = _Settings.mdb.Translate("Coupons_CreateSeries", _Settings.Token.eLang);
				this.dynamicCouponSettingsToolStripMenuItem.Text = _Settings.mdb.Translate("DynamicCoupons", _Settings.Token.eLang) + " - " + _Settings.mdb.Translate("Settings", _Settings.Token.eLang);
				this.showMoveInToolStripMenuItem.Text = _Settings.mdb.Translate("Show", _Settings.Token.eLang) + " " + "Movein.doc";
				this.showMoveInToolStripMenuItem.Visible = _Settings.Token.eLang == eLang_t.Heb;
				this.cashRegNamesToolStripMenuItem.Text = _Settings.mdb.Translate("CashRegister", _Settings.Token.eLang) + " - " + _Settings.mdb.Translate("desc", _Settings.Token.eLang);

				//enabling - disabling menu items
				openFrmtToolStripMenuItem2.Enabled = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0;

				// The Invoice licence bit gates this item and several others: export, expenses
				// types, barcodes, client accounts, find invoice and opening credits.
				hashExportSettingsToolStripMenuItem.Enabled = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0;
				hashExportSettingsToolStripMenuItem.Text = _Settings.mdb.Translate("Export", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("InvoiceBook", _Settings.Token.eLang);
				exportHashavshevetToolStripMenuItem1.Enabled = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0;
				// Visibility is set independently of the Enabled state above. The item shows when
				// the language is Heb or iCountryCurrency is zero, even if it is disabled.
				exportHashavshevetToolStripMenuItem1.Visible = _Settings.Token.eLang == eLang_t.Heb || _Settings.Token.iCountryCurrency == (short)0;
				// && binds tighter than ||, so this is enabled for every non-Hebrew language. In
				// Hebrew it also needs the Invoice bit.
				invoiceBookParamsToolStripMenuItem.Enabled = _Settings.Token.eLang == eLang_t.Heb && (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0 || _Settings.Token.eLang != eLang_t.Heb;
				this.expensesTypesToolStripMenuItem.Enabled = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0;
				this.tblBarcodesToolStripMenuItem.Enabled = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0;
				this.accClientToolStripMenuItem.Enabled = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0;
				this.findInvoiceToolStripMenuItem.Enabled = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0;
				this.openingCreditsToolStripMenuItem.Enabled = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0;
				itemsListToolStripMenuItem.Text = _Token.Dictionary.Translate("SitesList", _Settings.Token.eLang);
				itemBranchesToolStripMenuItem.Text = _Token.Dictionary.Translate("ItemBranches", _Settings.Token.eLang);
				iDHotelToolStripMenuItem.Text = _Settings.mdb.Translate("ID_Hotel", _Settings.Token.eLang);
				workereSchedulerBoardToolStripMenuItem.Enabled = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Activities)) > 0;
				// Starts from the Activities licence bit and can only narrow it. The scheduler stays
				// enabled only if the current item or at least one item in lstItems has
				// bUseWorkersScheduler set to "True".
				if (workereSchedulerBoardToolStripMenuItem.Enabled)
				{
					// Counts as found if the current item or any item in lstItems has
					// bUseWorkersScheduler equal to "True".
					bool bWorkerSchedulerParamExists;
					bWorkerSchedulerParamExists = false;
					bWorkerSchedulerParamExists = _mdb.GetParam(_Settings.Token.iItemId, "bUseWorkersScheduler") == true.ToString();
					// The loop stops at the first match or at the end of the list. Example: the
					// current item gives "False" and lstItems holds three items whose second gives
					// "True"; indexes 0 and 1 are checked, the loop stops and the item stays
					// enabled. With an empty list only the current item decides.
					for (int i = 0; ! ((bWorkerSchedulerParamExists || i >= _Settings.Token.lstItems.Count)); i++)
					{
						// Every element must be an EldeTro.CItem. Any other type throws
						// InvalidCastException, which the outer catch logs, and the remaining
						// steps are skipped.
						EldeTro.CItem item = (EldeTro.CItem)_Settings.Token.lstItems[i];
						bWorkerSchedulerParamExists = _mdb.GetParam(item.iItemId, "bUseWorkersScheduler") == true.ToString();
					}
					this.workereSchedulerBoardToolStripMenuItem.Enabled = bWorkerSchedulerParamExists;
				}
				this.aboutToolStripMenuItem.Text = _Settings.mdb.Translate("Help", _Settings.Token.eLang);
				helpToolStripMenuItem.Text = _Settings.mdb.Translate("Help", _Settings.Token.eLang);
				aboutToolStripMenuItem1.Text = _Settings.mdb.Translate("About", _Settings.Token.eLang);
				this.activitiesToolStripMenuItem.Text = _Settings.mdb.Translate("Operatives", _Settings.Token.eLang);
				this.activitiesTypesToolStripMenuItem.Text = _Settings.mdb.Translate("Operatives", _Settings.Token.eLang) + " - " + _Settings.mdb.Translate("types", _Settings.Token.eLang);
				this.activitesJoinExtrasToolStripMenuItem1.Text = _Settings.mdb.Translate("ActivitiesJoinExtras", _Settings.Token.eLang);
				this.actvTreatTypesToolStripMenuItem1.Text = _Settings.mdb.Translate("actvTreatTypes", _Settings.Token.eLang);
				serviceWorkersToolStripMenuItem1.Text = _Settings.mdb.Translate("serviceWorkers", _Settings.Token.eLang);
				this.activityResourcesToolStripMenuItem.Text = _Settings.mdb.Translate("Resources", _Settings.Token.eLang);
				this.actSetCenterToolStripMenuItem.Text = _Settings.mdb.Translate("Operatives", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("Settings", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("with", _Settings.Token.eLang) + " " + _Settings.mdb.Translate("help", _Settings.Token.eLang);
				this.activityInfoToolStripMenuItem.Text = _Settings.mdb.Translate("Operatives", _Settings.Token.eLang) + " - " + _Settings.mdb.Translate("I.D", _Settings.Token.eLang);
				// Chained assignment: the Activities bit drives Enabled on the parent and Visible on
				// the four sub-entries together.
				activitiesToolStripMenuItem.Enabled = actSetCenterToolStripMenuItem.Visible = activitiesTypesToolStripMenuItem.Visible = actvTreatTypesToolStripMenuItem1.Visible = serviceWorkersToolStripMenuItem1.Visible = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Activities)) > 0;
				activitesJoinExtrasToolStripMenuItem1.Visible = false;
				// Word order follows text direction: ltr gives "Settings SMS", and every other
				// direction gives "SMS Settings".
				if (_Settings.Token.eLangDir == eDir_t.ltr)
				{
					this.sMSSettingsToolStripMenuItem.Text = _Token.Dictionary.Translate("Settings", _Settings.Token.eLang) + " " + _Token.Dictionary.Translate("SMS", _Settings.Token.eLang);
				}
				else
				{
					this.sMSSettingsToolStripMenuItem.Text = _Token.Dictionary.Translate("SMS", _Settings.Token.eLang) + " " + _Token.Dictionary.Translate("Settings", _Settings.Token.eLang);
				}
				this.tempOffLineToolStripMenuItem.Text = _Settings.mdb.Translate("tempOffLine", _Settings.Token.eLang);
				// Enabled only in online mode. It reads _Settings.eAppMode, while the
				// offline-to-online logic below reads _Settings.Token.eAppMode.
				this.tempOffLineToolStripMenuItem.Enabled = _Settings.eAppMode == AppMode.OnLine;
				// Forced offline means bForceOffLine is "True" and the mode is OffLine. In that
				// case the item shows with the text of message 428. Otherwise it is captioned
				// OfflineToOnline and visible only in offline mode without forced offline, so in
				// online mode it is hidden.
				if (_mdb.GetParam("bForceOffLine") == true.ToString() && _Settings.Token.eAppMode == AppMode.OffLine)
				{
					offlineToOnlineToolStripMenuItem.Text = _Settings.mdb.Msg(428, _Settings.Token.eLang);
					offlineToOnlineToolStripMenuItem.Visible = true;
				}
				else
				{
					offlineToOnlineToolStripMenuItem.Text = _Settings.mdb.Translate("OfflineToOnline", _Settings.Token.eLang);
					offlineToOnlineToolStripMenuItem.Visible = _Settings.Token.eAppMode == AppMode.OffLine && _mdb.GetParam("bForceOffLine") != true.ToString();
				}
				// Only Heb and Esh set a check mark. Other languages set neither, and neither
				// branch clears the other item's check.
				switch (_Settings.Token.eLang)
				{
					case eLang_t.Heb:
						{
							hebToolStripMenuItem.Checked = true;
							break;
						}

					case eLang_t.Esh:
						{
							// Any exception from reading or converting iDefaultCurrency is caught
							// here, so the us item is still checked.
							try
							{
								Convert.ToInt16(_mdb.GetParam(_Settings.Token.iInvoiceItemId, "iDefaultCurrency"));
							}
							catch (Exception ex)
							{
							}

							usToolStripMenuItem.Checked = true;
							break;
						}
				}
				// Uses the same early-exit search as the scheduler check, but only over lstItems
				// and not the current item. The first listed item with bPropertyManagement equal
				// to "True" shows room groups and apartment management; an empty list hides both.
				bool boImExporterEnabled = false;
				for (int i = 0; ! ((boImExporterEnabled || i >= _Settings.Token.lstItems.Count)); i++)
				{
					EldeTro.CItem item = (EldeTro.CItem)_Settings.Token.lstItems[i];
					boImExporterEnabled = _mdb.GetParam(item.iItemId, "bPropertyManagement") == true.ToString();
				}
				if (boImExporterEnabled)
				{
					this.roomGroupsToolStripMenuItem.Visible = true;
				}
				else
				{
					this.roomGroupsToolStripMenuItem.Visible = false;
				}
				this.aptMngToolStripMenuItem.Text = _Token.Dictionary.Translate(this.aptMngToolStripMenuItem.Text, _Settings.Token.eLang);
				this.aptMngToolStripMenuItem.Visible = boImExporterEnabled;
				// Inventory follows the Inventory licence bit. Item id 2085 turns it on even
				// without that bit.
				bool bInvOnOff = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Inventory)) > 0;
				if ((!bInvOnOff && _Settings.Token.iItemId == 2085))
				{
					bInvOnOff = true;
				}
				inventoryToolStripMenuItem.Text = _Token.Dictionary.Translate(this.inventoryToolStripMenuItem.Text, _Settings.Token.eLang);
				this.inventoryInToolStripMenuItem.Text = _Token.Dictionary.Translate(this.inventoryInToolStripMenuItem.Text, _Settings.Token.eLang);
				this.inventoryStocktakingToolStripMenuItem.Text = _Token.Dictionary.Translate("Inv_Stocktaking");
				this.vendorsToolStripMenuItem.Text = _Token.Dictionary.Translate(this.vendorsToolStripMenuItem.Text);
				this.DiningRoom_toolStripMenuItem.Text =_Token.Dictionary.Translate(this.DiningRoom_toolStripMenuItem.Text);
				this.inventoryToolStripMenuItem.Enabled = this.inventoryInToolStripMenuItem.Enabled = this.inventoryStocktakingToolStripMenuItem.Enabled = bInvOnOff;
				this.inventoryOutToolStripMenuItem.Text = _Token.Dictionary.Translate("Inv_StockOut");
				this.rptInventoryToolStripMenuItem.Text = _Token.Dictionary.Translate("Inv_RptStock");
				this.inventoryOutToolStripMenuItem.Enabled = this.rptInventoryToolStripMenuItem.Enabled = bInvOnOff;

				//Dining Room
                bool _HasDiningRoom = (_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.DiningRoomSeats)) > 0;
				// The dining-room item is enabled only with the DiningRoomSeats licence bit.
				this.DiningRoom_toolStripMenuItem.Enabled = _HasDiningRoom;
               
				// Called after all the licence and parameter toggles above and before the
				// room-only hiding pass below.
				Chain_Item_EnableDisable_MenuItems();

				// When RoomQty(0) returns zero, items whose Tag contains "RoomsOnly" are hidden at
				// three depths: top-level menus, their drop-down items, and the items one level
				// below those. Deeper levels are not visited. This pass only hides items and never
				// shows them again when rooms exist.
				if (_mdb.RoomQty((Int16)0) == 0)
				{
					// The foreach casts every top-level item to ToolStripMenuItem. Any other item
					// type there throws, and the outer catch ends the pass.
					foreach (ToolStripMenuItem mnu_ in this.menuStrip1.Items)
					{
						// A null Tag becomes an empty string. The check is a substring match, so a
						// tag such as "RoomsOnly,Admin" also matches.
						string sTag = (mnu_.Tag == null ? "" : mnu_.Tag.ToString() );
						if (sTag.IndexOf("RoomsOnly") > -1 )
						{
							mnu_.Visible = false;
						}
						foreach (ToolStripItem ctrl1 in mnu_.DropDownItems)
						{
							// The exact type comparison skips separators and any subclass of
							// ToolStripMenuItem, so those items and their children are never
							// hidden here.
							if (ctrl1.GetType() == typeof(ToolStripMenuItem))
							{
								sTag = (ctrl1.Tag == null ? "" : ctrl1.Tag.ToString());
								if (sTag.IndexOf("RoomsOnly") > -1 )
								{
									ctrl1.Visible = false;
								}
								foreach (ToolStripItem ctrl2 in ((ToolStripMenuItem)ctrl1).DropDownItems)
								{
									if (ctrl2.GetType() == typeof(ToolStripMenuItem))
									{
										sTag = (ctrl2.Tag == null ? "" : ctrl2.Tag.ToString());
										if (sTag.IndexOf("RoomsOnly") > -1 )
										{
											ctrl2.Visible = false;
										}
									}
								}
							}
						}
					}
				}

				
			}
			catch (Exception ex)
			{
				// Logged under the name "Translate" and not rethrown, so the caller cannot tell
				// that the menu setup stopped partway.
				EldeTro.CLogger.LogErr("Translate", ex);
			}
			finally
			{
				// Runs after both success and failure, so the keep-open flag never stays set past
				// this call.
				_Settings.mdb.bKeepConnOpen = false;
			}
		}
	}
}
