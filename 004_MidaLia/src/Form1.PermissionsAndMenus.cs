/*
 * Sets which main menu items are enabled from the user's permission rank, the license bits and the
 * station's head office role, and handles the menu clicks that open forms, reports and dialogs.
 * SetPermissions gates items by user rank and then refreshes the HTML toolbar, while
 * Chain_Item_EnableDisable_MenuItems gates items by item and license, with no user check. LogOff
 * runs the login loop that sets _Settings.iCurrUserId and the token's permission, then calls
 * SetPermissions and ChngPwd. The password change handler writes the new password as an item
 * parameter, online through the web service or offline through _mdb, and always ends by logging
 * off so the user must sign in again.
 */
#region

using System;
using System.Windows.Forms;
using GalvaRix.CreditCard;
using GalvaRix.RoomsBoard;
using EldeTro;
using EZdb;
using CalvoNix;
using RalteRia.Data;
using MidaLia.Forms;
using MidaLia.MyClasses;

#endregion

namespace MidaLia {
	public partial class Form1 : Form, GalvaRix.ISmsSender, IBlockRoom, IBrainUser, IDynamicCheckInOutDayUse, IRoomingListLine,
		IBezeqAlarmSystem {
		#region CMenuPremittions

		/// <summary>
		/// Permission checks here compare the enum's integer values, so a higher value counts as a
		/// higher rank and "&gt;= SeniorManager" lets in every rank numbered at or above it.
		/// </summary>
		private void SetPermissions() {
			try {
				// On a slave item that is not a head office station, Manager rank is enough to
				// manage users. Everywhere else it takes SeniorManager or above.
				if (_Settings.Token.Item.bSlave && !_Settings.Token.bHeadOfficeStation) {
					usersToolStripMenuItem.Enabled =
						Convert.ToInt32(_Settings.Token.eUserPermission) >= Convert.ToInt32(eUserPermission_t.Manager);
				}
				else {
					usersToolStripMenuItem.Enabled = Convert.ToInt32(_Settings.Token.eUserPermission) >=
					                                 Convert.ToInt32(eUserPermission_t.SeniorManager);
				}

				subItemsInfoToolStripMenuItem.Enabled = _Settings.Token.eUserPermission == eUserPermission_t.Admin ||
				                                        _Settings.Token.eUserPermission ==
				                                        eUserPermission_t.SeniorManager;
				frmSIRoomsNamesToolStripMenuItem.Enabled = Convert.ToInt32(_Settings.Token.eUserPermission) >=
				                                           Convert.ToInt32(eUserPermission_t.SeniorManager);
				subItemsInfoToolStripMenuItem.Enabled = Convert.ToInt32(_Settings.Token.eUserPermission) >=
				                                        Convert.ToInt32(eUserPermission_t.SeniorManager);
				roomsInfoToolStripMenuItem1.Enabled = Convert.ToInt32(_Settings.Token.eUserPermission) >=
				                                      Convert.ToInt32(eUserPermission_t.SeniorManager);
				cleanTypesToolStripMenuItem.Enabled = Convert.ToInt32(_Settings.Token.eUserPermission) >=
				                                      Convert.ToInt32(eUserPermission_t.SeniorManager);
				mngRoomsToolStripMenuItem.Enabled = Convert.ToInt32(_Settings.Token.eUserPermission) >=
				                                    Convert.ToInt32(eUserPermission_t.SeniorManager);
				roomGroupsToolStripMenuItem.Enabled = Convert.ToInt32(_Settings.Token.eUserPermission) >=
				                                      Convert.ToInt32(eUserPermission_t.SeniorManager);
				billsTypesToolStripMenuItem.Enabled = Convert.ToInt32(_Settings.Token.eUserPermission) >=
				                                      Convert.ToInt32(eUserPermission_t.SeniorManager);
				// Needs both the Invoice bit in the license mask and SeniorManager rank. The
				// parameters item below simply mirrors this result.
				invoiceBookToolStripMenuItem.Enabled =
					(_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0 &&
					Convert.ToInt32(_Settings.Token.eUserPermission) >= Convert.ToInt32(eUserPermission_t.SeniorManager);
				invoiceBookParamsToolStripMenuItem.Enabled = invoiceBookToolStripMenuItem.Enabled;
				exportExcelToolStripMenuItem1.Enabled = Convert.ToInt32(_Settings.Token.eUserPermission) >=
				                                        Convert.ToInt32(eUserPermission_t.SeniorManager);
				// Any rank above ReadOnly counts for settings, but CleaningOnly is excluded
				// separately on the next lines, whatever its numeric value is.
				bool bSettings = Convert.ToInt32(_Settings.Token.eUserPermission) >
				                                    Convert.ToInt32(eUserPermission_t.ReadOnly);

				actionsToolStripMenuItem.Enabled = _Settings.Token.eUserPermission != eUserPermission_t.CleaningOnly;
				SettingsToolStripMenuItem.Enabled = bSettings && _Settings.Token.eUserPermission != eUserPermission_t.CleaningOnly;
			}
			catch (Exception err) {
				// A failure shows a generic message and is logged, and the remaining items keep
				// whatever state they had before the exception.
				CMsg.Show(_Settings.Token, "SetPermissions Error!", MessageBoxButtons.OK, MessageBoxIcon.Information);
				CLogger.LogErr(System.Reflection.MethodBase.GetCurrentMethod().Name, err);
			}

			// Runs after the try block, so the HTML toolbar is re-gated even when the menu checks
			// threw.
			SetMainToolBarPermmissions();
		}

		/// <summary>
		/// Applies item- and license-based rules with no check of the user's rank. When it runs
		/// after SetPermissions, it can re-enable items that SetPermissions turned off.
		/// </summary>
		private void Chain_Item_EnableDisable_MenuItems() {
			try {
				// Starts from the license bit alone. An invoice-side head office then replaces
				// this result with the scan below.
				invoiceBookToolStripMenuItem.Enabled =
					(_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.Invoice)) > 0;

				// On an invoice-side head office, the invoice book is enabled only if some other
				// item in lstItems names this item as its invoice item. For example, if item 5 is
				// this station and item 8 has iInvoiceItemId 5, the flag becomes true and the loop
				// stops.
				if (_Settings.Token.bHeadOffice &&
				    _Settings.Token.eHeadOfficeType == eHeadOffice_t.InvoiceSide) {
					bool flg = false;
					for (int i = 0; flg == false && i < _Settings.Token.lstItems.Count; i++) {
						var itm = (CItem) _Settings.Token.lstItems[i];
						// The station's own entry is skipped, so an item that is its own invoice
						// item does not count.
						if (_Settings.Token.iItemId != itm.iItemId) {
							flg = _Settings.Token.iItemId == itm.iInvoiceItemId;
						}
					}

					invoiceBookToolStripMenuItem.Enabled = flg;
				}


				setingsToolStripMenuItem.Enabled =
					_Settings.Token.iItemId == _Settings.Token.iParentItemId;
				couponPublicationToolStripMenuItem.Enabled = !_Settings.Token.Item.bForeignItem;
				itemsListToolStripMenuItem.Enabled =
					_Settings.Token.iItemId == _Settings.Token.iParentItemId && !_Settings.Token.Item.bForeignItem;

				advertisersToolStripMenuItem.Enabled = true;

				// On an invoice-side head office, coupons and advertisers are turned off even
				// after the settings above enabled them.
				if (_Settings.Token.bHeadOffice &&
				    _Settings.Token.eHeadOfficeType == eHeadOffice_t.InvoiceSide) {
					couponPublicationToolStripMenuItem.Enabled = false;
					advertisersToolStripMenuItem.Enabled = false;
				}

				roomsToolStripMenuItem.Enabled = true;
				// A head office station gets none of the room, price list and rate setup screens.
				frmSIRoomsNamesToolStripMenuItem.Enabled = !_Settings.Token.bHeadOffice;
				subItemsInfoToolStripMenuItem.Enabled = !_Settings.Token.bHeadOffice;
				roomsInfoToolStripMenuItem1.Enabled = !_Settings.Token.bHeadOffice;
				cleanTypesToolStripMenuItem.Enabled = !_Settings.Token.bHeadOffice;
				mngRoomsToolStripMenuItem.Enabled = !_Settings.Token.bHeadOffice;
				billsTypesToolStripMenuItem.Enabled = !_Settings.Token.bHeadOffice;
				roomGroupsToolStripMenuItem.Enabled = !_Settings.Token.bHeadOffice;

				frmItemPriceToolStripMenuItem1.Enabled = priceListHotelsToolStripMenuItem.Enabled =
					!_Settings.Token.bHeadOffice;

				frmAddsPriceList2ToolStripMenuItem.Enabled = extrasAndDeptsMngToolStripMenuItem.Enabled =
					dayUsePriceListToolStripMenuItem.Enabled = !_Settings.Token.bHeadOffice;

				frmPriceLevels2ToolStripMenuItem.Enabled = !_Settings.Token.bHeadOffice;
				priceLevelsBetweenDatesToolStripMenuItem.Enabled = !_Settings.Token.bHeadOffice;

				// Activities joined to extras need both a non-head-office station and the
				// Activities license bit.
				activitesJoinExtrasToolStripMenuItem1.Enabled = !_Settings.Token.bHeadOffice &&
				                                                (_Settings.Token.iLicenseType &
				                                                 Convert.ToInt32(eLicenseType_t.Activities)) > 0;

				// Departments stay available on ordinary stations and on the head office itself.
				// Only a head office station that is not the head office loses them.
				deptsToolStripMenuItem.Enabled = !_Settings.Token.bHeadOfficeStation || _Settings.Token.bHeadOffice;
				ordersToolStripMenuItem.Enabled = !_Settings.Token.bHeadOffice ||
				                                  _Settings.Token.eHeadOfficeType != eHeadOffice_t.InvoiceSide;

				setingsToolStripMenuItem.Enabled = !_Settings.Token.bHeadOffice ||
				                                   _Settings.Token.eHeadOfficeType != eHeadOffice_t.InvoiceSide;

				// When the settings menu is off, clientStatusTypes keeps its previous state rather
				// than being disabled.
				if (setingsToolStripMenuItem.Enabled) {
					clientStatusTypesToolStripMenuItem.Enabled =
						_Settings.Token.iItemId == _Settings.Token.iParentItemId;
				}

				eZCreditToolStripMenuItem.Enabled = (_Settings.Token.iLicenseType &
				                                     Convert.ToInt32(eLicenseType_t.EZCredit)) > 0;

				try {
					// The item type is read from Items only while it is still NotSet, then kept on
					// the token. A failed read leaves it NotSet, so the next call tries again.
					if (_Settings.Token.Item.eItemType == eItemType_t.NotSet) {
						string sql = "select iItemType from Items where iItemId = " +
						             _Settings.Token.Item.iItemId.ToString();
						_Settings.Token.Item.eItemType = (eItemType_t) _mdb.ExecuteIntScalar(sql);
					}
				}
				catch { }

				marketingToolStripMenuItem.Enabled = (_Settings.Token.iLicenseType &
				                                      Convert.ToInt32(eLicenseType_t.Marketing_Inquiries)) > 0;
				inquiriesToolStripMenuItem.Enabled = (_Settings.Token.iLicenseType &
				                                      Convert.ToInt32(eLicenseType_t.Marketing_Inquiries)) > 0;

				//שיווק ולקוחות משויכים
				marketingToolStripMenuItem.Visible = true;
				inquiriesToolStripMenuItem.Visible = true;

				// Reads the license of the item found by _Token.iItemId through GetItem rather
				// than the token's own iLicenseType, and this assignment sets the final state of
				// the EZCredit item.
				eZCreditToolStripMenuItem.Enabled = (_Settings.Token.GetItem(_Token.iItemId).iLicenseType &
				                                     Convert.ToInt32(eLicenseType_t.EZCredit)) > 0;
			}
			catch (Exception err) {
				CLogger.LogErr(System.Reflection.MethodBase.GetCurrentMethod().Name, err);
			}
		}

		#endregion

		private void helpToolStripMenuItem_Click(object sender, EventArgs e) {
			// An already open help window is brought to the front instead of opening a second one.
			var fm = (frmClientHelp) _Settings.Token.Forms.IsFormOpen("ClientHelp");
			if (fm == null) {
				fm = new frmClientHelp(_Settings);
				fm.Show();
			}
			else {
				fm.Activate();
			}
		}

		private void aboutToolStripMenuItem1_Click(object sender, EventArgs e) {
			var fm = new frmPre(_Settings, true);
			fm.ShowDialog(this);
		}

		private void reservationFormSettingsToolStripMenuItem_Click(object sender, EventArgs e) { }

		private void frmGreetingsSettingsToolStripMenuItem_Click_1(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "GreetingsSettings");
		}

		private void setingsToolStripMenuItem_Click(object sender, EventArgs e) { }

		private void rptOrdersToolStripMenuItem_Click(object sender, EventArgs e) { }

		private void rptCanceledOrdersToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "CanceledOrders");
		}

		private void rptMailsLogToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "MailsLog");
		}

		private void peletDocsTotalToolStripMenuItem_Click(object sender, EventArgs e) {
			var clsMofGovTaxes = new CMofGovTaxes(this._Settings);
			clsMofGovTaxes.DataPeletDocsTotal();
		}

		private void exportToolStripMenuItem_Click(object sender, EventArgs e) { }

		private void rptAgentsToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "Agents");
		}

		private void rptServiciesToolStripMenuItem_Click(object sender, EventArgs e) { }

		private void frmAddsPriceList2ToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "frmAddsPriceList");
		}

		private void frmItemPriceToolStripMenuItem1_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "ItemPrice");
		}

		private void frmPriceLevels2ToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "PriceLevels");
		}

		private void paramsToolStripMenuItem_Click_1(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "SMTPSettings");
		}

		private void generalParamsToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "GeneralParams");
		}

		private void resFormSettingsToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "ResFormSettings");
		}

		private void priceListsToolStripMenuItem_Click(object sender, EventArgs e) { }

		private void generalSettingsToolStripMenuItem_Click(object sender, EventArgs e) { }

		private void ordersToolStripMenuItem_Click(object sender, EventArgs e) { }

		private void invoiceBookParamsToolStripMenuItem_Click(object sender, EventArgs e) {
			var f = new Forms.InvBookParams(_Token, _mdb);
			f.ShowDialog();
		}

		private void taxSettingsToolStripMenuItem_Click(object sender, EventArgs e) {
			var fm = new TaxSettings(_Settings);
			fm.ShowDialog(this);
		}

		private void exportExcelToolStripMenuItem_Click(object sender, EventArgs e) {
			// Foreign items are refused the Excel export with an "Access denied" message.
			if (!_Settings.Token.Item.bForeignItem) {
				var frm = new frmExport(_Settings);
				frm.ShowDialog(this);
			}
			else {
				CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK,
					MessageBoxIcon.Information);
				return;
			}
		}

		private void exportHashavshevetToolStripMenuItem_Click(object sender, EventArgs e) {
			// The bookkeeping export runs only from the station whose item is its own invoice
			// item. An invoice-side head office is stopped next with message 155.
			if (_Settings.Token.iInvoiceItemId != _Settings.Token.iItemId) {
				CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK,
					MessageBoxIcon.Information);
				return;
			}
			else if (_Settings.Token.bHeadOffice && _Settings.Token.eHeadOfficeType == eHeadOffice_t.InvoiceSide) {
				CMsg.Show(_Settings.Token, _mdb.Msg(155, _Settings.Token.eLang), MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
				return;
			}

			try {
				GarbeZa.CBookKeepingExport frm = new GarbeZa.CBookKeepingExport(_Settings.Token, _mdb);
				// A null or empty sHashExportDir parameter falls back to the Hash folder under the
				// data directory.
				string hashDir = _mdb.GetParam(_Settings.Token.iInvoiceItemId, "sHashExportDir");
				if (hashDir == null) {
					hashDir = "";
				}

				if (hashDir.Length == 0) {
					hashDir = _Settings.Token.sDataDir + "Hash";
				}

				this.Cursor = Cursors.WaitCursor;
				frm.MakeFiles(hashDir);
			}
			catch (Exception err) {
				CLogger.LogErr(System.Reflection.MethodBase.GetCurrentMethod().Name, err);
			}

			// The cursor is reset after the catch, so it returns to normal even when MakeFiles
			// throws.
			this.Cursor = Cursors.Default;
		}

		private void hashExportSettingsToolStripMenuItem_Click(object sender, EventArgs e) {
			var frm = new EZInvoice.Forms.HashExport_Settings(_Settings.Token, _mdb);
			frm.ShowDialog(this);
		}

		private void expensesTypesToolStripMenuItem_Click(object sender, EventArgs e) {
			var frm = new EZInvoice.Forms.ExpensesTypes(_Settings.Token, _mdb);
			frm.ShowDialog(this);
		}

		private void tblBarcodesToolStripMenuItem_Click(object sender, EventArgs e) {
			var frm = new EZInvoice.Forms.frmItemBarcodes(_Settings.Token, _mdb);
			frm.ShowDialog(this);
		}

		private void guestRegCardToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "GuestRegCard");
		}

		private void cleaningTypesToolStripMenuItem_Click(object sender, EventArgs e) { }

		private void cleanTypesToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "CleanTypes");
		}

		private void roomsInfoToolStripMenuItem1_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "RoomsInfo");
		}

		private void frmSIRoomsNamesToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "SIRoomsNames");
		}

		private void mngRoomsToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "MngRooms");
		}

		private void cleaningsToolStripMenuItem_Click(object sender, EventArgs e) { }

		private void billsTypesToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "Bills");
		}

		private void billsToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "Bills");
		}

		private void frmAgentsToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "frmAgents");
		}

		private void couponTypesToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "CouponTypes");
		}

		private void holidaysEventsToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "Holidays");
		}

		private void rptCouponsToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "Coupons");
		}

		private void findReservationToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "FindReservation");
		}

		private void addNoticeToolStripMenuItem_Click(object sender, EventArgs e) {
			Cursor = Cursors.WaitCursor;
			COpenForms.OpenFrm(this, _Settings, "AddNotice");
			Cursor = Cursors.Default;
		}

		private void roomMaintenanceToolStripMenuItem1_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "RoomMaintenance");
		}

		private void openingCreditsToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "OpeningCredits");
		}

		private void subItemsInfoToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "SubItemsInfo");
		}

		private void findInvoiceToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "FindInvoice");
		}

		private void kremmer1ToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "kremmer");
		}

		private void rptNationalityToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "Nationality");
		}

		private void eZCreditToolStripMenuItem_Click(object sender, EventArgs e) {
			// ReadOnly users are always refused. An optional item parameter can then raise the
			// minimum rank further.
			if (_Settings.Token.eUserPermission == eUserPermission_t.ReadOnly) {
				CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang), MessageBoxButtons.OK,
					MessageBoxIcon.Information);
				return;
			}


			// Zero, set by a missing or unparsable parameter, means no extra check. With the
			// parameter at 3, a user whose permission value is 2 is refused.
			int iMinUserPermission = 0;
			try {
				iMinUserPermission =
					Convert.ToInt32(_mdb.GetParam(_Token.iItemId, "iMinUserPermission_ManualCCCredit"));
			}
			catch { }

			if (iMinUserPermission > 0) {
				if (iMinUserPermission > (int) _Settings.Token.eUserPermission) {
					CMsg.Show(_Settings.Token, _mdb.Translate("Access denied", _Settings.Token.eLang),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
			}

			// The dialog must close with OK and return a non-zero item, a non-zero order and a
			// card number, or nothing is changed.
			var f = new GarbeZa.Forms.EZCredit(_Settings.Token, _mdb);
			f.ShowDialog(this);
			if (f.DialogResult != DialogResult.OK) {
				return;
			}

			if (f.iItemId == 0 || f.iOrderId == 0) {
				return;
			}

			if (string.IsNullOrEmpty(f.sCardNumber)) {
				return;
			}

			try {
				// Loads the credit cards joined to the chosen reservation order. Their list order
				// sets the position used as iRightId below.
				var lstCCC = GarbeZa.frmOrder.QueryCreditCards(_mdb, _Token.iLicenseType, (int) f.iItemId,
					f.iOrderId,
					(int) CtblJoinLine.LineToJoin(eOrderLineType_t.Reservation), false);

				// iCardIdx counts from zero while the join line stores the card's position from
				// one, so the third card in the list is written with iRightId 3.
				int iCardIdx = -1;
				foreach (var ccc in lstCCC) {
					iCardIdx++;
					// A card matches only when its number equals the entered one and its stored
					// authorization number is non-empty and equal to the entered authorization
					// number.
					if (ccc.sCardNo == f.sCardNumber &&
					    string.IsNullOrEmpty(ccc.sAouthorizationNo) == false &&
					    string.IsNullOrEmpty(ccc.sAouthorizationNo) == false &&
					    string.IsNullOrEmpty(f.sAthorizedNumber) == false &&
					    ccc.sAouthorizationNo == f.sAthorizedNumber) {
						// Clearing the authorization number and flag and then saving the card's
						// text back to its join line takes the authorization off that card.
						ccc.sAouthorizationNo = string.Empty;
						ccc.cAouthorization = 0;

						CWebService ws = null;
						// Online, the web service is handed to CDBInterface and replication is
						// started afterwards. Offline, the change is written through _mdb alone.
						if (_Token.eAppMode == AppMode.OnLine) {
							ws = new CWebService(_Token);
						}

						CDBInterface dbi = new CDBInterface(_mdb, ws);

						new CtblJoinLine(dbi) {
							iItemId = f.iItemId,
							eJoinType = CtblJoinLine.LineToJoin(eOrderLineType_t.Reservation),
							iLeftId = f.iOrderId,
							iRightId = iCardIdx + 1,
							sText = ccc.ToString()
						}.InsUpd();

						if (_Token.eAppMode == AppMode.OnLine) {
							CDoRepl.ReplOnDiferentThread(_Token);
						}

						// Only the first matching card is changed. Any exception in the lookup or
						// the save is swallowed.
						break;
					}
				}
			}
			catch { }
		}

		private void rptEZCreditToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "EZCredit");
		}

		private void usersToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "Users");
		}

		#region LogOff

		/// <summary>
		/// May be called from a non-UI thread. It re-invokes itself on the form's thread through
		/// Invoke, and exceptions from Invoke are ignored.
		/// </summary>
		public void LogOff_ThreadSafe() {
			if (InvokeRequired) {
				Refresh_ThreadSafeCallback d = LogOff_ThreadSafe;

				try {
					Invoke(d, new object[] { });
				}
				catch { }
			}
			else {
				LogOff();
			}
		}

		private void LogOff() {
			// Login is required only when the parameter equals exactly "True", the text of
			// true.ToString(). Any other value makes log off close the main form.
			if (_mdb.GetParam(_Settings.Token.iRealParentItemId, "bUserMustLogin") == true.ToString()) {
				var frm = new LoginUser(_Settings);
				bool bLoggedIn = false;
				// The login dialog reopens after every failed attempt. Only Cancel or a successful
				// login ends the loop.
				while (!bLoggedIn) {
					frm.ShowDialog(this);
					if (frm.DialogResult == DialogResult.OK) {
						string sUserName = frm.sUserName;
						string sPwd = frm.sPwd;
						// Matching the admin name and password from the item parameters logs in as
						// Admin with user id 0, and ChngPwd skips password-age checks for user id
						// 0.
						if (sUserName == _mdb.GetParam(_Settings.Token.iRealParentItemId, "sAdminUserName") &&
						    sPwd == _mdb.GetParam(_Settings.Token.iRealParentItemId, "sAdminPassword")) {
							_Settings.iCurrUserId = 0;
							_Settings.Token.eUserPermission = eUserPermission_t.Admin;
							SetPermissions();
							toolStripStatusLabel_Clerk.Text = _mdb.Translate("Admin", _Settings.Token.eLang);
							bLoggedIn = true;
						}
						else {
							// Single quotes in the typed name are doubled so the name can sit
							// inside the SQL string literal.
							string sUserNameSql = (sUserName ?? string.Empty).Replace("'", "''");
							short iUserId = 0;
							string sql = "select iUserId from Users where iItemId = " +
							             _Settings.Token.iRealParentItemId.ToString() +
							             " AND bActive = 1 and sUserName = '" + sUserNameSql + "'";

							try {
								// A name that matches no active user, or a failed query, leaves
								// iUserId at 0, and the attempt counts as failed.
								iUserId = Convert.ToInt16(_mdb.ExecuteScaler(sql));
							}
							catch { }

							if (iUserId > 0) {
								// Each user's password is stored as the item parameter named
								// "UsrPwd" followed by the user id, such as UsrPwd12 for user 12.
								if (sPwd == _mdb.GetParam(_Settings.Token.iRealParentItemId, "UsrPwd" + iUserId.ToString())) {
									_Settings.iCurrUserId = iUserId;
									// A stored permission of 0 is read as 5. Any other value is
									// cast straight to the permission enum.
									sql = "select case when iPermission = 0 then 5" +
									      " else " +
									      " iPermission " +
									      " end as iPermission from Users where iItemId = " +
									      _Settings.Token.iRealParentItemId.ToString() + " AND sUserName = '" +
									      sUserNameSql + "'";
									_Settings.Token.eUserPermission =
										(eUserPermission_t) Convert.ToInt32(_mdb.ExecuteScaler(sql));
									SetPermissions();

									toolStripStatusLabel_Clerk.Text = _mdb.sClerkName2(_Settings.Token.Item, iUserId);
									bLoggedIn = true;
								}
							}
						}
					}
					else if (frm.DialogResult == DialogResult.Cancel) {
						break;
					}
				}

				// Cancel leaves bLoggedIn false, so the main form is closed.
				if (!bLoggedIn) {
					Close();
				}

				// Checks the new user's password age, which may force the change dialog before
				// work continues.
				ChngPwd();
			}
			else {
				Close();
			}
		}

		#endregion

		private void logOffToolStripMenuItem_Click(object sender, EventArgs e) {
			LogOff();
		}

		private void invoiceBookToolStripMenuItem_Click(object sender, EventArgs e) { }

		private void mergeClientsToolStripMenuItem1_Click(object sender, EventArgs e) {
			COpenForms.OpenFrm(this, _Settings, "MergeClients");
		}

		private void changePwdToolStripMenuItem_Click(object sender, EventArgs e) {
			// The same LoginUser dialog runs in change-password mode and returns the old and the
			// new password.
			var frm = new LoginUser(_Settings);
			frm.IsChangePwd = true;
			string sPwd;
			string sPwdNew;
			// The dialog reopens until the old password is right and the new one is not empty.
			// Cancel or any result other than OK returns with nothing changed.
			while (true) {
				frm.ShowDialog();
				if (frm.DialogResult != DialogResult.OK) {
					return;
				}

				sPwd = frm.sPwd;
				sPwdNew = frm.sPwdNew;
				// User id 0 is the admin login, whose password is the sAdminPassword item
				// parameter rather than a UsrPwd entry.
				if (_Settings.iCurrUserId == 0) {
					if (_mdb.GetParam(_Settings.Token.iRealParentItemId, "sAdminPassword") != sPwd) {
						continue;
					}

					if (sPwdNew.Length <= 0) {
						continue;
					}

					// Online, the new admin password is written through the web service and then
					// replicated on a background thread. Offline, it is set in the local database
					// only.
					if (_Settings.eAppMode == AppMode.OnLine) {
						CWebService ws = new CWebService(_Settings.Token);
						ws.InsUpdItemParam(_Settings.Token.iRealParentItemId, "sAdminPassword", sPwdNew);
						CDoRepl.ReplOnDiferentThread(this._Settings.Token);
					}
					else {
						_mdb.SetParam(_Settings.Token.iRealParentItemId, "sAdminPassword", sPwdNew);
					}

					// After a change, the user is logged off and must sign in again with the new
					// password.
					logOffToolStripMenuItem_Click(sender, e);
					return;
				}

				if (_mdb.GetParam(_Settings.Token.iRealParentItemId, "UsrPwd" + _Settings.iCurrUserId.ToString()) ==
				    sPwd && sPwdNew.Length > 0) {
					break;
				}
			}

			// Online, the user row is sent back with the fields read from storage, and the new
			// password goes in the UsrPwd item parameter. Offline, the parameter is set locally
			// and the row saved through InsUpd.
			var fUser = new CUsersLine();
			fUser.iUserId = _Settings.iCurrUserId;
			if (_Settings.eAppMode == AppMode.OnLine) {
				// the stored user, so that the server keeps its name, permission and other fields
				var xUser = new CDBInterface(_mdb).Users(_Token.iRealParentItemId, fUser.iUserId);
				fUser.sFullName = xUser.sFullName;
				fUser.sUserName = xUser.sUserName;
				fUser.sUserPwd = xUser.sUserPwd;
				fUser.ePermission = (RalteRia.Data.Types.eUserPermission_t) xUser.iPermission;
				fUser.bActive = xUser.bActive;
				fUser.sEMaillAdd = xUser.sEMailAdd;
				fUser.iBranchItemId = xUser.iBranchItemId;
				fUser.sTel1 = xUser.sTel1;
				fUser.bMidaliaNewsLetter = xUser.bMidaliaNewsLetter;
				var ws = new CWebService(_Settings.Token);
				ws.InsUpdItemParam(_Settings.Token.iRealParentItemId, "UsrPwd" + _Settings.iCurrUserId.ToString(), sPwdNew);
				ws.InsUpdUsers(
					_Token.iRealParentItemId,
					fUser.iUserId,
					fUser.sFullName,
					fUser.sUserName,
					fUser.sUserPwd,
					((short) fUser.ePermission),
					fUser.bActive,
					fUser.sEMaillAdd, fUser.iBranchItemId, fUser.sTel1,
					fUser.bMidaliaNewsLetter);
				CDoRepl.ReplOnDiferentThread(this._Settings.Token);
			}
			else {
				_mdb.SetParam(_Settings.Token.iRealParentItemId, "UsrPwd" + _Settings.iCurrUserId.ToString(), sPwdNew);
				fUser.mdb = this._mdb;
				fUser.InsUpd(_Token.iRealParentItemId);
			}

			// A user's password change also ends with log off, which shows the login dialog again
			// and then runs the password-age check.
			logOffToolStripMenuItem_Click(sender, e);
		}

		private void rptMonthStatisticsToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "MonthStatistics");
		}

		private void cleaningsToolStripMenuItem2_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "Cleanings");
		}

		private void cleaningsTotalsToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "CleaningsTotals");
		}

		private void rptSeToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "RptServices");
		}

		private void rptDailyServicedToolStripMenuItem_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "DailyServices");
		}

		private void kitchenRptToolStripMenuItem1_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "kitchen");
		}

		private void dinningRoomRptToolStripMenuItem1_Click(object sender, EventArgs e) {
			COpenRpts.OpenRpt(_Settings, "dinningRoom");
		}

		private void dailyDinningRoomRptToolStripMenuItem_Click(object sender, EventArgs e) {
			Cursor = Cursors.WaitCursor;
			COpenRpts.OpenRpt(_Settings, "DailyDinningRoom");
			Cursor = Cursors.Default;
		}
	}
}
