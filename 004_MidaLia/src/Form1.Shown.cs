/*
 * Runs the main form's start-up sequence once the window is first shown. It closes the splash form
 * and runs maintenance on a first run, a new version or after a failed maintenance. It then
 * handles forced off-line licensing and replicates tables, collecting station mode and
 * registration on a first run. Later stages check for a published version, warn about licence
 * expiry, open setup forms, start the scheduler thread and may make the user log in. Many stages
 * end start-up by calling Close and returning, so later stages run only when earlier ones allow
 * it. Flags stored through _mdb.SetParam and read back with GetParam carry results between starts,
 * so an unfinished stage repeats next time, and iLogStep records how far the sequence got for the
 * final error log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GalvaRix;
using GalvaRix.RoomsBoard;
using EldeTro;
using EZdb;
using MidaLia.Forms;
using MidaLia.MyClasses;
using EZMisc;
using CalvoNix;
using CalvoNix.Forms;
using GarbeZa;
using GarbeZa.MyClasses;


namespace MidaLia
{
	public partial class Form1 : Form , ISmsSender , IBlockRoom , IBrainUser , IDynamicCheckInOutDayUse , IRoomingListLine , IBezeqAlarmSystem
	{
		/// <summary>
		/// Handles the form's Shown event. The whole sequence sits in one try, so an unhandled
		/// exception is logged with the current iLogStep rather than escaping the event handler.
		/// </summary>
		private void Form1_Shown(object sender, System.EventArgs e)
		{
			CLogger.LogErr("*** Form1_Shown");
			bool bSilent = default;
			string a;

			// Created only when a stage needs the web service, then reused by later stages; it is
			// also passed to the ResTerms fill near the end, where it can still be null if no
			// earlier stage created it.
			CWebService s1;

			// Set when the station is forced off-line; it makes the replication loop exit at once
			// and exempts the station from the close that follows a failed online replication.
			bool bNewOffLineLic;
			int iLogStep = 0;

			s1 = null;
			try
			{
				bNewOffLineLic = false;

				bool bShow = true;
				// Any exception from closing or disposing the splash form is swallowed so start-up
				// continues.
				try
				{
					_frmPre.Close();
					_frmPre.Dispose();
				}
				catch{}

				bool bDebugMode = false;
				try
				{
					// The presence of this marker file turns on extra logging of the maintenance
					// result.
					bDebugMode = File.Exists(@"C:\DebugFlag.txt");
				}
				catch { }
				if (bDebugMode)
				{
					CLogger.LogErr("bDebugMode = true");
				}

				try
				{
					this.ResizeRedraw = true;
				}
				catch { }

				iLogStep = 10;
				// Must be known before maintenance and replication, because both choose their
				// branch on it.
				_Settings.bFirstRun = IsFirstRun();




				//// Run Maintenance
				bool bRunMaintenanceSuccess = false;
				try 
				{
					// Anything other than the exact "True" string, including a missing parameter
					// or a read error, counts as failure and forces maintenance to run again.
					bRunMaintenanceSuccess = _mdb.GetParam("bRunMaintenanceSuccess") == bool.TrueString; 
				}
				catch {}
					
				CLogger.LogErr("*** " + this._Settings.Token.iItemId.ToString() + " - " + this._Settings.Token.iVer.ToString());
				
				try{SetClock(DateTime.Now);}catch{}

				// עדכון גרסה
				if (_Settings.bFirstRun || _Settings.bNewVer || !bRunMaintenanceSuccess)
				{
					try
					{
						// Cleared before the work starts, so a crash part way through leaves it
						// false and the next start retries.
						_mdb.SetParam("bRunMaintenanceSuccess", false.ToString());
						_Settings.LogDebugStart("Run Maintenance when Ver Changed");
						CMaintenance Maintenance = new CMaintenance(_mdb, _Settings);
						// The result becomes bShow; false here makes the block below show an error
						// and close the form.
						bShow = Maintenance.AddCol(_Settings.Token.iVer.ToString(), this);
						if (bShow)
						{
							_mdb.SetParam("bRunMaintenanceSuccess", true.ToString());
						}
						if (bDebugMode)
						{
							CLogger.LogErr("Run Maintenance: " + bShow.ToString());
						}
						_Settings.LogDebugEnd();
						string a1 = Environment.CurrentDirectory;
						// Image files are copied only when the working directory path contains a
						// parenthesis or the images directory equals that fixed default.
						if (Environment.CurrentDirectory.IndexOf("(") > -1 || _Settings.Token.sImagesDir == @"C:/MidaLia/Images/")
						{
							string sSourceDir = Environment.CurrentDirectory + @"\Images\";
							if (!Directory.Exists(_Settings.Token.sImagesDir))
							{
								Directory.CreateDirectory(_Settings.Token.sImagesDir);
							}

							// The root images folder and three fixed subfolders are mirrored the
							// same way: create the target if missing, then copy every file with
							// overwrite. A single failed copy is skipped, but a missing source
							// folder makes GetFiles throw, which reaches the catch below and sets
							// bShow to false.
							DirectoryInfo dir = new DirectoryInfo(sSourceDir);
							foreach (FileInfo f1 in dir.GetFiles("*.*"))
							{
								try
								{
									File.Copy(sSourceDir + f1.Name, _Settings.Token.sImagesDir + f1.Name, true);
								}
								catch { }
							}

							// Target paths are built by plain concatenation, so sImagesDir must
							// end with a separator.
							string sSourceParentDir = sSourceDir;
							sSourceDir += @"Dana\";
							if (!Directory.Exists(_Settings.Token.sImagesDir + "Dana/"))
							{
								Directory.CreateDirectory(_Settings.Token.sImagesDir + "Dana/");
							}

							dir = new DirectoryInfo(sSourceDir);
							foreach (FileInfo f1 in dir.GetFiles("*.*"))
							{
								try
								{
									File.Copy(sSourceDir + f1.Name, _Settings.Token.sImagesDir + "Dana/" + f1.Name, true);
								}
								catch { }
							}
							// Resets to the root source path before each subfolder name is
							// appended.
							sSourceDir = sSourceParentDir;
							sSourceDir += @"Yoav\";
							if (!Directory.Exists(_Settings.Token.sImagesDir + "Yoav/"))
							{
								Directory.CreateDirectory(_Settings.Token.sImagesDir + "Yoav/");
							}

							dir = new DirectoryInfo(sSourceDir);
							foreach (FileInfo f1 in dir.GetFiles("*.*"))
							{
								try
								{
									File.Copy(sSourceDir + f1.Name, _Settings.Token.sImagesDir + "Yoav/" + f1.Name, true);
								}
								catch { }
							}

							sSourceDir = sSourceParentDir;
							sSourceDir += @"Agents\";
							if (!Directory.Exists(_Settings.Token.sImagesDir + "Agents/"))
							{
								Directory.CreateDirectory(_Settings.Token.sImagesDir + "Agents/");
							}

							dir = new DirectoryInfo(sSourceDir);
							foreach (FileInfo f1 in dir.GetFiles("*.*"))
							{
								try
								{
									File.Copy(sSourceDir + f1.Name, _Settings.Token.sImagesDir + "Agents/" + f1.Name, true);
								}
								catch { }
							}

						}
					}
					catch (Exception x)
					{
						bShow = false;
						CLogger.LogErr("Form1_Shown.New Ver", x);
					}
				}

				CLogger.LogErr("ImagesDir: " + _Settings.Token.sImagesDir);

				// The finally makes sure Close runs even if showing or logging the message throws.
				if (!bShow)
				{
					try
					{
						try
						{
							CMsg.Show(_Settings.Token, _mdb.Msg(32, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
							CLogger.LogErr("Form1_Shown " + _mdb.Msg(32, _Settings.Token.eLang));
						}
						catch { }
					}
					finally
					{
						Close();
					}
					return;
				}

				try
				{
					// Reads the currency for the invoice item when one is set, otherwise for the
					// main item; any lookup or parse failure sets it to 0. Step 130 reads it again
					// for the invoice item.
					_Settings.Token.iCountryCurrency = Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId > 0 ? _Token.iInvoiceItemId : _Token.iItemId, "iCountryCurrency"));
				}
				catch{_Settings.Token.iCountryCurrency =0;}
				//// End Run Maintenance



				iLogStep = 20;
				try
				{
					// A failure here is only logged; later code calls _Settings.Agent directly, so
					// an exception there falls through to the outer catch.
					_Settings.Agent = new CAgent(this, _Settings);
				}
				catch (Exception e1)
				{
					CLogger.LogErr("_Settings.Agent = new CAgent(this, _Settings); FAILED" , e1);
				}
				toolStripStatusLabel3.Text = "";
				lblTempOffLine.Visible = false;
				// Forced off-line: warn the user, switch the app to off-line mode and show the
				// off-line status label.
				if (_mdb.GetParam("bForceOffLine") == true.ToString())
				{
					bNewOffLineLic = true;

					string sTemp = _mdb.Msg(191, _Settings.Token.eLang);
					// A message shorter than ten characters is treated as missing and replaced
					// with a built-in Hebrew text.
					if (sTemp.Length < 10)
					{
						sTemp = "לידיעתך! התחנה במצב עבודה לא מקוון, אין לעבוד בתחנה נוספת.  \nמצב לעבודה שוטפת בלבד";
					}
					CMsg.Show(_Settings.Token, sTemp, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					_Settings.eAppMode = AppMode.OffLine;
					toolStripStatusLabel3.Text = _Token.Dictionary.Translate("tempOffLine", _Settings.Token.eLang);
					lblTempOffLine.Visible = true;

					if (_mdb.GetParam("bForceOffLine") == true.ToString())
					{
						DateTime dtForceOffLine = _mdb.GetdtParam("dtForceOffLine");
						// After 14 days of forced off-line work the licence must be refreshed. If
						// licence replication fails even after settings are reloaded and the agent
						// is rebuilt, or the licence runs out within a day, the form closes.
						// Example: a licence date 12 hours from now is below now plus one day, so
						// start-up ends.
						if (dtForceOffLine < dt.Now().AddDays(-14))
						{
							bool val = _Settings.Agent.ReplicateLicenseOnly();
							if (!val)
							{
								_Settings.Load(true);
								_Settings.Agent = new CAgent(this, _Settings);
								val = _Settings.Agent.ReplicateLicenseOnly();
							}
							if (!val || _Settings.dtLicense < dt.Now().AddDays(1))
							{
								Close();
								return;
							}
						}

					}
				}
				iLogStep = 30;
				// Same pattern as maintenance: first-time setup repeats on each start until a run
				// records "True".
				string sFirstTimeSuccess = _mdb.GetParam("FirstTimeSuccess");
				bool bFirstTimeSuccess = sFirstTimeSuccess == bool.TrueString;
				if (_Settings.bFirstRun || _Settings.bNewVer || !bFirstTimeSuccess)
				{
					if (_Settings.bFirstRun)
					{
						// Reset on a first run so that an interrupted setup is retried on the next
						// start.
						_mdb.SetParam("FirstTimeSuccess", false.ToString());
					}
					bool bReplDone = false;
					// The body runs at least once. Paths that break (off-line, success, failure
					// while connected) skip the Retry/Cancel prompt in the while condition; only a
					// failure without internet reaches it, and Retry repeats the body.
					do
					{
						try
						{
							if (_Settings.bFirstRun)
							{
								// Station mode is asked only on a first run, in online mode, when
								// the web service reports that the invoice item uses a cash
								// register. Exceptions in this block are swallowed so replication
								// still runs.
								_Settings.FirstRunOnly_ForThisStation();
								if (_Settings.Token.eAppMode == AppMode.OnLine)
								{
									if (s1 == null) { s1 = new CWebService(_Settings.Token);}
									if (s1.GeneralCheck(_Settings.Token.iInvoiceItemId, "IsUseCashReg", "", "") == 1)
									{
										ArrayList alStationMode = new ArrayList();
										CListItem li = new CListItem();
										li.sKey = "1";
										li.sText = _Token.Dictionary.Translate("Standard", _Token.eLang);
										alStationMode.Add(li);
										// A Translate result equal to its key means no translation
										// was found; for Hebrew a built-in text is used instead.
										if (_Token.eLang == eLang_t.Heb && li.sText == "Standard")
										{
											li.sText = "סטנדרטי";
										}

										string sTemp = _Token.Dictionary.Translate("Smart_CashReg", _Token.eLang);
										if (_Token.eLang == eLang_t.Heb && sTemp == "Smart_CashReg")
										{
											sTemp = "קופה חכמה";
										}
										li = new CListItem();
										li.sKey = "4";
										li.sText = sTemp;
										alStationMode.Add(li);

										sTemp = _Token.Dictionary.Translate("Thin_CashReg", _Token.eLang);
										if (_Token.eLang == eLang_t.Heb && sTemp == "Thin_CashReg")
										{
											sTemp = "קופה רזה";
										}
										li = new CListItem();
										li.sKey = "2";
										// Keys 2 and 3 share the same base text; key 2 appends the
										// translated extra words to tell them apart.
										li.sText = sTemp + " " + _Token.Dictionary.Translate("Plus", _Token.eLang) + " " + _Token.Dictionary.Translate("Clients", _Token.eLang);
										alStationMode.Add(li);
										li = new CListItem();
										li.sKey = "3";
										li.sText = sTemp;
										alStationMode.Add(li);

										Point pnt = Cursor.Position;
										// The dialog opens at the cursor, offset five pixels up
										// and to the left.
										DlgTouchScreen_SelectItemFromList dlg = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, pnt.X - 5, pnt.Y - 5);
										sTemp = _Token.Dictionary.Translate("Station Mode", _Token.eLang);
										if (_Token.eLang == eLang_t.Heb && sTemp == "Station Mode")
										{
											sTemp = "סוג תחנת עבודה";
										}
										dlg.sCaption = sTemp;
										dlg.Lst = alStationMode;
										dlg.ShowDialog(this);
										int iStationMode = 0;
										if (dlg.DialogResult == DialogResult.OK)
										{
											try
											{
												// A key that fails to convert falls back to 1. Key 1
												// or a cancelled dialog leaves eStationMode
												// unchanged and stores nothing; keys 2, 3 and 4 set
												// the mode and store it as an integer.
												iStationMode = Convert.ToInt32((dlg.RetVal as CListItem).sKey);
											}
											catch
											{
												iStationMode = 1;
											}
											if (iStationMode == 2)
											{
												_Token.eStationMode = eStationMode_t.Thin_CashReg_Plus_Clients;
												_mdb.SetParam("eStationMode", ((int)_Token.eStationMode).ToString());
											}
											else 
												if (iStationMode == 3)
												{
													_Token.eStationMode = eStationMode_t.Thin_CashReg; 
													_mdb.SetParam("eStationMode", ((int)_Token.eStationMode).ToString());
												}
											else if (iStationMode == 4)
											{
												_Token.eStationMode = eStationMode_t.Smart_CashReg;
												_mdb.SetParam("eStationMode", ((int)_Token.eStationMode).ToString());
											}
										}
									}
								}
							}
						}
						catch { }
						iLogStep = 40;
						if (bNewOffLineLic)
						{
							break;
						}

						// Full replication; Status tells whether it succeeded.
						_Settings.Agent.Repl(true);
						if (_Settings.Agent.Status)
						{
							int cntActivities = 0;
							int cntAct_SubItemsActivities = 0;
							try
							{
								// Zero activity items, or zero sub-items with quantity (falling
								// back to a count of ActivitiesTypes), mean the item is not
								// registered yet, so the registration form is shown. A query error
								// counts as zero.
								cntActivities = Convert.ToInt32(_Settings.mdb.ExecuteScaler("SELECT COUNT(iItemId) FROM Items WHERE iItemId > 0 AND sName <> 'ItemName'"));
								cntAct_SubItemsActivities = Convert.ToInt32(_Settings.mdb.ExecuteScaler("SELECT COUNT(iSubItemId) FROM SubItems WHERE iSubItemId > 0 and iQty > 0"));
								if (cntAct_SubItemsActivities == 0)
								{
									cntAct_SubItemsActivities = Convert.ToInt32(_Settings.mdb.ExecuteScaler("SELECT COUNT(iItemId) FROM ActivitiesTypes"));
								}
							}
							catch
							{
								cntActivities = 0;
								cntAct_SubItemsActivities = 0;
							}
							if (cntActivities == 0 || cntAct_SubItemsActivities == 0)
							{
								if (_fMsg != null)
								{
									try
									{
										_fMsg.Close();
									}
									catch { }
								}
								bool bNeedOpenActivitiesSettings = false;
								bool bRoomsInserted = false;

								//// ItemRegistration
								string sActId = "";
								string sActCnt = "";
								frmRegistration cfrmRegistration = new frmRegistration(_Settings);
								cfrmRegistration.ShowDialog();
								if (cfrmRegistration.DialogResult == DialogResult.OK)
								{
									bNeedOpenActivitiesSettings = cfrmRegistration.bNeedOpenActivitiesSettings;
									bRoomsInserted = cfrmRegistration.bRoomsInserted;
									GarbeZa.ItemInfo itInfo = cfrmRegistration.ItemInfo1;
									// Sub-item names and quantities are joined into two parallel
									// semicolon-separated strings. Example: sub-items A×3 and B×5
									// give "A;B" and "3;5".
									for (int i = 0; i < itInfo.SubItemsList.Count; i++)
									{
										SubItemInfo sInfo = (SubItemInfo)itInfo.SubItemsList[i];

										if (i > 0)
										{
											sActId += ";";
											sActCnt += ";";
										}
										sActId += sInfo.sName;
										sActCnt += sInfo.iQty.ToString();
									}
									
									bool bShowRegError = false;
									try
									{
										if (!bShowRegError)
										{
											s1 = new CWebService(_Settings.Token);
											// When the service is off-line a reconnect loop is
											// tried; its failure is recorded, but registration is
											// still attempted.
											if (!s1.IsOnLine)
											{
												bShowRegError = !s1.LoopConnect();
											}

											// A positive result leads to another replication and
											// first-run setup; the beginners activity form opens
											// only when the registration form asked for it and no
											// rooms were inserted. A non-positive result or an
											// exception closes the form.
											if (s1.ItemRegistration(itInfo.sName, itInfo.sCityName, itInfo.sTel1, itInfo.sTel2, itInfo.sFax, sActId, sActCnt) > 0)
											{
												_Settings.Agent.Repl(true);
												_Settings.FirstRunOnly();
												if (bNeedOpenActivitiesSettings && !bRoomsInserted)
												{
													MidaLia.MyClasses.COpenForms.OpenFrm(this,_Settings, "ActivitySettings_Beginners");
												}
											}
											else
											{
												CLogger.LogErr("ItemRegistration Failed " + itInfo.sName
															+ " " + itInfo.sCityName
															+ " " + itInfo.sTel1
															+ " " + itInfo.sTel2
															+ " " + itInfo.sFax , sActId + " " + sActCnt);
												bShowRegError = true;
											}
										}
									}
									catch (Exception x)
									{
										CLogger.LogErr("CSettings.Load - Service" , x);
										bShowRegError = true;
									}
									if (bShowRegError)
									{
										bShow = false;
										Close();
										return;
									}
								}
								else
								{
									// Cancelling registration ends start-up.
									bShow = false;
									Close();
									return;
								}
							}
							if (_Settings.bFirstRun)
							{
								if (bShow)
								{
									_Settings.FirstRunOnly();
								}
							}
							// bShow is still true on every path that reaches this line, so this
							// stores "True" and the block is skipped on later starts unless it is
							// a first run or a new version.
							_mdb.SetParam("FirstTimeSuccess", bShow.ToString());
							bReplDone = true;
							break;
						}
						else
						{
							CLogger.LogErr("Form1_Shown Replication With sysTables - FAILED");
							// When replication fails but the internet is reachable, the failure is
							// reported once and the loop ends without a retry prompt; without
							// internet the prompt decides whether to try again.
							if (_Settings.Agent.bIsConnectedToInternet)
							{
								string sTemp = _mdb.Msg(78, _Settings.Token.eLang);
								if (sTemp.Length == 0)
								{
									sTemp = "Update Software Failed!";
								}
								CMsg.Show(_Settings.Token, sTemp, MessageBoxButtons.OK, MessageBoxIcon.Warning);
								bReplDone = true;
								break;
							}
						}
					}
					while (CMsg.Show(_Settings.Token, _mdb.Msg(1, _Settings.Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
					// In online mode, a replication that never completed (the user chose Cancel)
					// ends start-up; off-line modes continue.
					if (_Settings.eAppMode == AppMode.OnLine && !bNewOffLineLic && !bReplDone)
					{
						Close();
						return;
					}

					//// Init_tblStatistics() Got Rid of old table
					iLogStep = 50;
					// One-time table rebuilds, each triggered by a stored flag equal to "True".
					string sNeed_Init_tblStatistics = _mdb.GetParam(_Settings.Token.iItemId, "tblStatistics_NeedInit");
					if (sNeed_Init_tblStatistics == true.ToString())
					{
						Init_tblStatistics();
					}

					////Fast -> Slow
					string sNeed_Drop_tblResLines_Paid = _mdb.GetParam("Need_Drop_tblResLines_Paid");
					if (sNeed_Drop_tblResLines_Paid == true.ToString())
					{
						Init_tblResLines_Paid();
					}
					//// End Init_tblStatistics

					//// Clean Old Xsls
					CSpecialAgent.ClearXsls(_Settings, _Settings.mdb);
					DisplaySimpleProgressMsg("", false);
				}
				else
				{
					iLogStep = 60;
					// ClearXsls runs whenever the system currency symbol or short date pattern
					// differs from the values stored at the last start; the new values are then
					// stored.
					if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol != _mdb.GetParam("sLastSysCurrencySymbols")
							|| System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToString() != _mdb.GetParam("sLastDateFormat"))
					{
						CSpecialAgent.ClearXsls(_Settings, _Settings.mdb);
						_mdb.SetParam("sLastSysCurrencySymbols", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol);
						_mdb.SetParam("sLastDateFormat", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToString());
					}
					// The version check runs only when the service is reachable; the server call
					// sets bSilent, which selects the mandatory install path.
					if (_Settings.Agent.bServiceOnLine)
					{
						try
						{
							if (s1 == null)
							{
								s1 = new CWebService(_Settings.Token);
							}
							int nNewVer = s1.GetPublishedVer(Convert.ToInt16(_Settings.iLang), _Settings.Token.iVer, ref bSilent);
							if (nNewVer > _Settings.Token.iVer)
							{
								if (!bSilent)
								{
									if (CMsg.Show(_Settings.Token, _mdb.Msg(115, _Settings.Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
									{
										a = "";
										// The installer location is chosen by language; a
										// non-empty location is started and the form closes.
										if (_Settings.Token.eLang == eLang_t.Heb)
										{
											a = _mdb.GetParam("sMsiLocation");
										}
										else
										{
											a = _mdb.GetParam("sMsiLocation_1");
										}
										if (a != null && a.Length > 0)
										{
											Process.Start(a);
											Close();
											return;
										}
									}
								}
								else
								{
									// Mandatory path: only an OK notice is shown and the installer
									// starts without asking. The word "is " is added only for
									// left-to-right languages.
									CMsg.Show(_Settings.Token, _mdb.Msg(115, _Settings.Token.eLang) + "\n" + _Token.Dictionary.Translate("Installation") + " " + (_Settings.Token.eLangDir == eDir_t.rtl ? "" : "is ") + _Token.Dictionary.Translate("Mandatory"), MessageBoxButtons.OK, MessageBoxIcon.Question);
									a = "";
									if (_Settings.Token.eLang == eLang_t.Heb)
									{
										a = _mdb.GetParam("sMsiLocation");
									}
									else
									{
										a = _mdb.GetParam("sMsiLocation_1");
									}
									if (a != null && a.Length > 0)
									{
										Process.Start(a);
										Close();
										return;
									}
								}
							}
						}
						catch (Exception x)
						{
							CLogger.LogErr("Check if has new Version on the server" , x);
						}
					}

					_mdb.RefreshTokenItemsList(_Settings.Token);
					if (_Settings.eAppMode == AppMode.OnLine)
					{
						DateTime dtLastSysTblsRepl_Temp;
						try
						{
							dtLastSysTblsRepl_Temp = _mdb.GetdtParam("dtLastSysTblsRepl");
						}
						catch (Exception x)
						{
							CLogger.LogErr("Form1._mdb.GetdtParam(dtLastSysTblsRepl)", x);
							dtLastSysTblsRepl_Temp = Convert.ToDateTime("01/01/2000");
						}
						// System tables are forced to replicate when the last run is more than 7
						// days old. Example: last run 9 days ago gives true. A read failure uses a
						// year-2000 date, which always forces it.
						bool bIgnoreDtLastSysTblsRepl = dtLastSysTblsRepl_Temp.AddDays(7) < dt.Now();

						// If replication fails while the service is online, licence replication is
						// tried; if that also fails, settings and the agent are rebuilt and both
						// are tried again. The warning appears only when the licence then succeeds
						// but full replication still fails.
						if (!_Settings.Agent.Repl(bIgnoreDtLastSysTblsRepl))
						{
							if (_Settings.Agent.bServiceOnLine)
							{
								if (!_Settings.Agent.ReplicateLicenseOnly())
								{
									_Settings.Load(true);
									_Settings.Agent = new CAgent(this, _Settings);
									if (_Settings.Agent.ReplicateLicenseOnly() && !_Settings.Agent.Repl(bIgnoreDtLastSysTblsRepl))
									{
										CMsg.Show(_Settings.Token, _mdb.Msg(4, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
									}
								}
							}
							else
							{
								CMsg.Show(_Settings.Token, _mdb.Msg(4, _Settings.Token.eLang) + "\n\n" + _mdb.Msg(444, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}

						}
					}
				}

				iLogStep = 70;
				if (_fMsg != null)
				{
					try
					{
						_fMsg.Close();
						_fMsg = null;
					}
					catch { }
				}

				string sShowOpeningPage = _mdb.GetParam("bShowOpeningPage");
				// The opening page shows when the parameter is missing or parses as true; as an
				// MDI child it is maximised after being shown.
				if (sShowOpeningPage == null || Convert.ToBoolean(sShowOpeningPage))
				{
					frmOpeningPage fc = new frmOpeningPage(_Settings, _mdb);
					fc.MdiParent = this;
					fc.Show();

					fc.WindowState = FormWindowState.Maximized;
				}

				try
				{
					// The licence is refreshed from the server when it expires within a month.
					if ((_Settings.dtLicense) < dt.Now().AddMonths(1))
					{
						_Settings.Agent.ReplicateLicenseOnly();
					}
				}
				catch (Exception x)
				{
					CLogger.LogErr("Check License Date - Show a Message" , x);
				}

				iLogStep = 80;
				// Expiry notices appear only when the forced off-line flag is exactly "False"; a
				// missing parameter skips them.
				if (_mdb.GetParam("bForceOffLine") == false.ToString())
				{
					if ((_Settings.dtLicense) < dt.Now().Date.AddDays(14))
					{
						// Whole days from today to the licence date. Example: a licence that ended
						// 3 days ago gives -3, the expired message and a close; one ending in 5
						// days shows the warning with 5.
						TimeSpan days = _Settings.dtLicense - dt.Now().Date;
						if (days.Days < 0)
						{
							string a1 = _mdb.Msg(14, _Settings.Token.eLang);
							a1 = a1.Replace("@x", days.Days.ToString());
							// The message is turned into HTML for frmMsg: line breaks become tags,
							// a fixed product token gets styling, and a web address token becomes
							// a link labelled with message 68.
							a1 = a1.Replace("\n", "<BR />");
							a1 = a1.Replace("MIDALIA", "<font class='b'><i>MidaLia</i></font>");
							a1 = a1.Replace("www.midalia.co.il", "<a href='https://service.midalia.example/Login.aspx' target='_blank'>"
									+ _mdb.Msg(68, _Settings.Token.eLang) + "</a>");
							frmMsg f1 = new frmMsg(_Settings, "MidaLia", a1, MessageBoxButtons.OK);
							f1.ShowDialog();
							if ((_Settings.dtLicense) > dt.Now().Date.AddDays(-10))
							{
								Close();
							}
							else
							{
								Close();
							}
						}
						else
						{
							string a1 = _mdb.Msg(13, _Settings.Token.eLang);
							a1 = a1.Replace("@x", days.Days.ToString());
							a1 = a1.Replace("\n", "<BR />");
							a1 = a1.Replace("MIDALIA", "<font class='b'><i>MidaLia</i></font>");
							a1 = a1.Replace("www.midalia.co.il", "<a href='https://service.midalia.example/Login.aspx' target='_blank'>"
									+ _mdb.Msg(68, _Settings.Token.eLang) + "</a>");
							frmMsg f1 = new frmMsg(_Settings, "MidaLia", a1, MessageBoxButtons.OK);
							f1.ShowDialog();
							f1.Dispose();
						}
					}

					int i1 = 0;
					iLogStep = 90;
					// Voicemail licences that expire within 14 days but have not expired yet get
					// their own notice.
					for (i1 = 0; i1 < _Settings.aLicenseLst.Count; i1++)
					{
						CLicense li = (CLicense)_Settings.aLicenseLst[i1];
						if (li.eLicenseType == eLicenseType_t.VOICEMAIL)
						{
							if (li.dtLicense < dt.Now().AddDays(14) && li.dtLicense > dt.Now())
							{
								a = _mdb.Msg(86, _Settings.Token.eLang);
								TimeSpan days = li.dtLicense - dt.Now().Date;
								a = a.Replace("@x", days.Days.ToString());
								a = a.Replace("\n", "<BR />");
								a = a.Replace("MIDALIA", "<font class='b'><i>MidaLia</i></font>");
								a = a.Replace("www.midalia.co.il", "<a href='https://service.midalia.example/Login.aspx' target='_blank'>"
										+ _mdb.Msg(68, _Settings.Token.eLang) + "</a>");
								frmMsg f1 = new frmMsg(_Settings, "MidaLia", a, MessageBoxButtons.OK);
								f1.ShowDialog();
								f1.Dispose();
							}
						}
					}
				}

				iLogStep = 100;
				// The backup reminder is checked only in the first month of each quarter, and at
				// most once per month, because the last reminder's year and month are stored.
				switch (dt.Now().Month)
				{
					case 1:
					case 4:
					case 7:
					case 10:
						DateTime dtLastBackupReminder;
						try
						{
							dtLastBackupReminder = Convert.ToDateTime( _mdb.GetParam("_dtLastBackupReminder"));
						}
						catch
						{
							dtLastBackupReminder = Convert.ToDateTime("01/01/2000");
						}
						if (dtLastBackupReminder.Year != dt.Now().Year
							|| dtLastBackupReminder.Month != dt.Now().Month)
						{
							// Only Hebrew users see a message: holders of the back-office licence
							// bit see it only off-line, and others always do. The date is stored
							// whatever the language.
							if (_Settings.Token.eLang == eLang_t.Heb)
							{
								// iLicenseType is a bit mask; this tests the BACK_OFFICE bit.
								if ((_Settings.Token.iLicenseType & Convert.ToInt32(eLicenseType_t.BACK_OFFICE)) > 0)
								{
									if (_Settings.Token.eAppMode == AppMode.OffLine)
									{
										CMsg.Show(_Settings.Token, _Settings.mdb.Msg(46, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
									}
								}
								else
								{
									CMsg.Show(_Settings.Token, _Settings.mdb.Msg(87, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								}
							}
							_mdb.SetParam("_dtLastBackupReminder", dt.Now().ToShortDateString());
						}
						break;
				}

				iLogStep = 110;
				// First-run setup for stations that are not head office: room names are asked for
				// when none exist yet but sub-items have quantity, and the reservation form
				// settings open when the stored terms text is empty or null.
				if (_Settings.bFirstRun)
				{
					if (!_Settings.Token.bHeadOffice)
					{
						a = "SELECT Count(iLineId) FROM tblSIRoomsNames where iItemId = @iItemId";
						a = a.Replace("@iItemId", _Settings.Token.iItemId.ToString());
						if (Convert.ToInt32(_mdb.ExecuteScaler(a)) == 0)
						{
							a = "select sum(iQty) from SubItems where iItemId = @iItemId";
							a = a.Replace("@iItemId", _Settings.Token.iItemId.ToString());
							if (Convert.ToInt32(_mdb.ExecuteScaler(a)) > 0)
							{
								frmSIRoomsNames f0 = new frmSIRoomsNames(_Settings);
								f0.ShowDialog();
								f0.Dispose();
							}
						}
					}
					if (!_Settings.Token.bHeadOffice)
					{
						a = _mdb.GetParamLong(_Settings.Token.iItemId, "ResForm_sTermLines_0");
						if (a == null)
						{
							a = "";
						}
						if (a.Length == 0)
						{
							frmReservationForm_Settings f0 = new frmReservationForm_Settings(_Settings, false);
							f0.ShowDialog();
							f0.Dispose();
						}
					}
				}
				else
				{
					if (!_Settings.Token.bHeadOffice)
					{
						// On later starts an item with no price lines gets a notice with a "do not
						// show again" box; ticking it and pressing OK stores "1" and suppresses it
						// from then on.
						a = "SELECT Count(iLineId) FROM ItemPrice where iItemId = @iItemId";
						a = a.Replace("@iItemId", _Settings.Token.iItemId.ToString());
						if (Convert.ToInt32(_mdb.ExecuteScaler(a)) == 0)
						{
							if (_Settings.mdb.GetParam("bDoNotShow_67") != "1")
							{
								frmSimpleMsg f0 = new frmSimpleMsg(_Settings.Token, _Settings.mdb.Msg(67, _Settings.Token.eLang) + "\n" + _Settings.mdb.Msg(102, _Settings.Token.eLang)
										, MessageBoxButtons.OK, MessageBoxIcon.Question);
								f0.sChkBoxText = _Settings.mdb.Msg(65, _Settings.Token.eLang);
								f0.bChecked = false;
								f0.ShowDialog();
								if (f0.DialogResult == DialogResult.OK && f0.bChecked)
								{
									_Settings.mdb.SetParam("bDoNotShow_67", "1");
								}
							}
						}
					}
				}

				iLogStep = 120;
				_mdb.RefreshTokenItemsList(_Settings.Token);
				// The integrity check runs at most once per 23 hours, and only online, after a
				// successful replication, in Reg station mode. The check date is stored only when
				// the check passes, so a failing check repeats on every start.
				if (_Settings.Token.eAppMode == AppMode.OnLine && _Settings.Agent.Status && _Token.eStationMode == eStationMode_t.Reg)
				{
					DateTime dtLastIntegrityCheck = _mdb.GetdtParam("dtLastIntegrityCheck");
					if (dtLastIntegrityCheck < dt.Now().AddHours(-23))
					{
						MidaLia.MyClasses.CIntegrityCheck cic = new MidaLia.MyClasses.CIntegrityCheck(_Token, _mdb, _Token.Item);
						if (!cic.Check())
						{
							if (CMsg.Show(_Settings.Token, _mdb.Msg(195, _Settings.Token.eLang) + "\n" + _mdb.Msg(442, _Settings.Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
							{
								Cursor = Cursors.WaitCursor;
								bShow = cic.TryFix();
								Cursor = Cursors.Default;
								if (bShow)
								{
									// After TryFix the check runs again to choose between the
									// success message and the failure message.
									if (cic.Check())
									{
										CMsg.Show(_Settings.Token, _mdb.Msg(203, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
									}
									else
									{
										CMsg.Show(_Settings.Token, _mdb.Msg(45, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
									}
								}
								else
								{
									CMsg.Show(_Token, _mdb.Msg(45, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
								}
							}
						}
						else
						{
							_mdb.SetParam("dtLastIntegrityCheck", dt.Now());
						}

					}
				}

				// Head-office stations get an item selector. The first entry shows only the item
				// name; later entries are prefixed with the id, for example "12 - name".
				ddlItems.Visible = _Settings.Token.bHeadOffice;
				if (_Settings.Token.bHeadOffice)
				{
					for (int iIndex = 0; iIndex < _Settings.Token.lstItems.Count; iIndex++)
					{
						CItem it = (CItem)_Settings.Token.lstItems[iIndex];
						if (iIndex == 0)
						{
							ddlItems.Items.Add(_mdb.ItemName(it.iItemId));
						}
						else
						{
							ddlItems.Items.Add(it.iItemId + " - " + _mdb.ItemName(it.iItemId));
						}
					}
					ddlItems.SelectedIndex = 0;
				}

				// A branch selector appears when the item has branches; key 0 becomes the
				// all-branches entry, and the chosen index 0 is also stored on the item.
				if (_Token.Item != null && _Token.Item.ItemBranchs != null && _Token.Item.ItemBranchs.iCount > 0)
				{
					ddlItemBranches.Visible = true;
					ddlItemBranches.Items.Clear();
					foreach (KeyValuePair<int, CKeyDesc> _kv in _Token.Item.ItemBranchs._lstItemBranches)
					{
						if (_kv.Value.iKey == 0)
						{
							ddlItemBranches.Items.Add(_Token.Dictionary.Translate("All") + " " + _Token.Dictionary.Translate("ItemBranches"));
						}
						else
						{
							ddlItemBranches.Items.Add(_kv.Value.sDesc);
						}
					}
					ddlItemBranches.SelectedIndex = 0;
					_Token.Item.ItemBranchs.iItemBranches_Index = 0;
				}

				iLogStep = 130;
				Translate();
				LoadMainToolBar();
				// Currencies for the invoice item are loaded into the token before
				// InitToken_Currencies; a failed currency read here keeps the earlier value.
				_Settings.Token.dsCurrency = _mdb.ds("select iCurrencyId, sShortDesc, sCurrencySymbol from Currencies where iItemId = @iItemId"
						.Replace("@iItemId", _Settings.Token.iInvoiceItemId.ToString()));
				try
				{
					_Settings.Token.iCountryCurrency = Convert.ToInt16(_mdb.GetParam(_Settings.Token.iInvoiceItemId, "iCountryCurrency"));
				}
				catch {}
				InitToken_Currencies();

				iLogStep = 140;
				// The scheduler loop runs on its own named thread, except in the two thin
				// cash-register modes.
				if (_Token.eStationMode != eStationMode_t.Thin_CashReg && _Token.eStationMode != eStationMode_t.Thin_CashReg_Plus_Clients)
				{
					try
					{
						_Settings.Scheduler = new CScheduler(this, _Settings);
						_Settings.Scheduler.SchedulerThread = new Thread(new ThreadStart(_Settings.Scheduler.RunLoop));
						_Settings.Scheduler.SchedulerThread.Name = "SchedulerThread";
						_Settings.Scheduler.SchedulerThread.Start();
					}
					catch(Exception xx) 
					{ 
						CLogger.LogErr("Run Scedular FAILD!" , xx);  
					}
				}
				else
				{
					CLogger.LogErr("No Run Scheduler Mode");
				}

				// On a new version with an empty ResTerms table, a single-table replication is
				// tried; if the table is still empty it is filled from older data and replicated
				// again.
				if (_Settings.bNewVer && _mdb.ExecuteIntScalar("Select count(*) from ResTerms") < 1)
				{
					CDoRepl.ReplOneTbl_OnDiferentThread(_Settings.Token, "ResTerms", Convert.ToDateTime("2000-01-01"));
					if (_mdb.ExecuteIntScalar("Select count(*) from ResTerms") < 1)
					{
						bShow = CProcs.Old_Way_To_New_Way_Fill_tblResTerms(_Settings.Token, _mdb, s1);
						CDoRepl.ReplOneTbl_OnDiferentThread(_Settings.Token, "ResTerms", Convert.ToDateTime("2000-01-01"));
					}
				}

				iLogStep = 150;
				try
				{
					// Developer marker file; when present, a blank user name logs in as admin
					// below.
					_Token.bDevFlag = File.Exists(@"C:\MyFlags\MyStation.txt");
				}
				catch { }

				toolStripStatusLabel_Clerk.Text = "";
				string s1_FullOnlyOrLightOnlyOnError = _mdb.GetParam(_Settings.Token.iRealParentItemId, "bUserMustLogin");
				// Login is required when the parent item's parameter is "True". The dialog repeats
				// until a login is accepted or Cancel closes the form; wrong credentials simply
				// show it again.
				if (s1_FullOnlyOrLightOnlyOnError == bool.TrueString)
				{
					MidaLia.Forms.LoginUser frm = new LoginUser(_Settings);
					do
					{
						frm.ShowDialog();
						if (frm.DialogResult == DialogResult.OK)
						{
							string sUsrName = frm.sUserName;
							string sUsrPass = frm.sPwd;
							// Admin name and password come from parameters, with built-in defaults
							// used when a parameter is missing.
							string sAdminUserName = _mdb.GetParam(_Settings.Token.iRealParentItemId, "sAdminUserName");
							if (sAdminUserName == null)
							{
								sAdminUserName = "admin";
							}
							string sAdminPassword = _mdb.GetParam(_Settings.Token.iRealParentItemId, "sAdminPassword");
							if (sAdminPassword == null)
							{
								sAdminPassword = "admin";
							}

							if ((_Token.bDevFlag) && (sUsrName.Length == 0))
							{
								///// Just for the Programmers only
								_Settings.iCurrUserId = 0;
								_Settings.Token.eUserPermission = eUserPermission_t.Admin;
								SetPermissions();
								toolStripStatusLabel_Clerk.Text = _mdb.Translate("Admin", _Settings.Token.eLang);
								break;
							}
							else if ((sUsrName == sAdminUserName) && (sUsrPass == sAdminPassword))
							{
								_Settings.iCurrUserId = 0;
								_Settings.Token.eUserPermission = eUserPermission_t.Admin;
								SetPermissions();
								toolStripStatusLabel_Clerk.Text = _mdb.Translate("Admin", _Settings.Token.eLang);
								break;
							}
							else
							{
								short siUsrId = 0;
								// Doubling single quotes keeps a name with an apostrophe inside
								// the quoted SQL literal.
								string sUsrNameSql = (sUsrName ?? "").Replace("'", "''");
								a = "select iUserId from Users where iPermission < " + 150 + " and iItemId = " + _Settings.Token.iRealParentItemId + " AND bActive = 1 and sUserName = '" + sUsrNameSql + "'";
								// Any query or conversion failure leaves the id at 0, which
								// rejects the login.
								try { siUsrId = Convert.ToInt16( _mdb.ExecuteScaler(a)); }
								catch { }
								if (siUsrId > 0)
								{
									// A user's password is stored as a parameter named "UsrPwd"
									// followed by the user id.
									if (sUsrPass == _mdb.GetParam(_Settings.Token.iRealParentItemId, "UsrPwd" + siUsrId.ToString()))
									{
										_Settings.iCurrUserId = siUsrId;
										// A stored permission of 0 is read as 5.
										a = "select case when iPermission = 0 then 5 else iPermission end as iPermission from Users where iItemId = " + _Settings.Token.iRealParentItemId + " AND sUserName = '" + sUsrNameSql + "'";
										_Settings.Token.eUserPermission = (eUserPermission_t)Convert.ToInt32(_mdb.ExecuteScaler(a));
										SetPermissions();
										toolStripStatusLabel_Clerk.Text = _mdb.sClerkName2(_Settings.Token.GetItem(_Token.iItemId), siUsrId);
										break;
									}
								}
							}
						}
						else if (frm.DialogResult == DialogResult.Cancel)
						{
							Close();
							return;
						}
					}
					while (true);

					ChngPwd();
				}


				////Need at the start to fill u2u right increment and decrement exchange rates
				////which will not dissapear when windows mdiparent and app lost focus.
				try
				{
					GarbeZa.MyClasses.CExchangeRates er = new GarbeZa.MyClasses.CExchangeRates();
					er.FillToken(_Token, _mdb, _Token.Item);
				}
				catch {}

				short ClientItemId = _Settings.Token.GetItem(_Settings.Token.iItemId).iClientItemId;
				bool bMyGreetPic = false;
				// Looks for any custom greeting picture across seven indices and three name
				// patterns, stopping at the first one found. Example: index 0 checks
				// "MyGreetPicPath_0", "MyGreetPicPath_1_0" and "MyGreetPicPath_2_0".
				for (int i = 0; i < 7; i++)
				{
					string sMyGreetPicPath = string.Format("MyGreetPicPath_{0}", i);
					if (!string.IsNullOrEmpty(_mdb.GetParamLong(_Settings.Token.iItemId, sMyGreetPicPath)))
					{
						bMyGreetPic = true;
					}
					sMyGreetPicPath = string.Format("MyGreetPicPath_{0}_{1}", 1, i);
					if (!string.IsNullOrEmpty(_mdb.GetParamLong(_Settings.Token.iItemId, sMyGreetPicPath)))
					{
						bMyGreetPic = true;
					}
					sMyGreetPicPath = string.Format("MyGreetPicPath_{0}_{1}", 2, i);
					if (!string.IsNullOrEmpty(_mdb.GetParamLong(_Settings.Token.iItemId, sMyGreetPicPath)))
					{
						bMyGreetPic = true;
					}
					if (bMyGreetPic)
					{
						break;
					}

				}
				if (bMyGreetPic)
				{
					bool val = false;
					// val becomes true as soon as a greeting link for an index from 0 to 6 lacks
					// "zimclient"; message 2004 is shown only when custom pictures exist and every
					// checked link contains it.
					for (int i = 0; i < 7; i++)
					{
						if (!CMailing.GreetPicLink(0, (short)i, ClientItemId).Contains("zimclient"))
						{
							val = true;
						}
						if (val)
						{
							break;
						}
						if (!CMailing.GreetPicLink(0, (short)i, ClientItemId).Contains("zimclient"))
						{
							val = true;
						}
						if (val)
						{
							break;
						}
						if (!CMailing.GreetPicLink(0, (short)i, ClientItemId).Contains("zimclient"))
						{
							val = true;
						}
						if (val)
						{
							break;
						}
					}

					if (bMyGreetPic && !val)
					{
						CMsg.Show(_Settings.Token, _mdb.Msg(2004, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}

				// Enabled last, so the timer starts only when the sequence gets here without
				// returning or throwing.
				timer1.Enabled = true;


			}
			catch (Exception x)
			{
				// iLogStep names the last stage reached before the exception.
				CLogger.LogErr("Form1_Shown iLogStep: " + iLogStep.ToString(), x);
			}
		}

	}
}
