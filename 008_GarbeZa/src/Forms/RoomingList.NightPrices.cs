/*
 * The form shows its rooming list as an HTML page in a WebBrowser, and this part handles the
 * per-night price button of one row or of a whole bulk. Row values are read from page elements
 * whose ids follow the pattern "name;bulk;line". A per-night price list is rebuilt or resized from
 * the serialized string kept in the button's value attribute, then shown in a ResNightsPrice
 * dialog. An OK result writes the edited list back into the page and locks or unlocks the row's
 * person and price fields, while Retry clears the stored nights. The part also holds a page-backed
 * overbooking flag, disposal and the designer layout.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Security.Permissions;
using System.Security.Principal;
using System.Web;
using EZdb;
using EZMisc;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Xml.Serialization;

using m = EZMisc.CMisc;

namespace GarbeZa.Forms
{
	public partial class RoomingList : System.Windows.Forms.Form
	{
		#region CS-on_called
		/// <summary>
		/// Handles the night-price button for one row (iIndex of 0 or more) or for a whole bulk
		/// (iIndex of -1). Only Reg, Daily and PersonPerNight tariffs are handled, and nothing
		/// happens unless the row's sub item id is positive. sId is the id of the element that
		/// receives the edited list on OK.
		/// </summary>
		public void btNightPrice_Click(string sId, int iBulk, int iIndex, System.Windows.Forms.WebBrowser webBrowser1)
		{
			HtmlElement htmlElement;
			int iSubItemId;
			DateTime dtStart, dtEnd;
			string sResNightPrices = "";
			short iAdults, iChilds, iInfants;
			decimal t, cUnitPrice;
			// Starts from the rooming list's board base and is replaced below by the row's
			// dropdown value or line value.
			EldeTro.eBoardBase_t eBoardBase = this._RoomingList.eBoardBase;

			EldeTro.eOthHu_t eOthHu = EldeTro.eOthHu_t.None;
			int i = iIndex;
			string sSeats = "";
			// For a bulk-wide call, the first line whose sub item dropdown exists in the page
			// becomes the template row, because the loop condition stops at the first match.
			if (iIndex == -1)
			{
				for (int j = 0; (i == -1) && (j < this._RoomingList.lstBulks[iBulk].lstLines.Count); j++)
				{
					htmlElement = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk.ToString() + ";" + j.ToString());
					if (htmlElement != null)
					{
						i = j;
					}
				}
			}
			if ((this._RoomingList.eTariffType == EldeTro.eTariffType_t.Reg) || (this._RoomingList.eTariffType == EldeTro.eTariffType_t.Daily) || (this._RoomingList.eTariffType == EldeTro.eTariffType_t.PersonPerNight))
			{
				EldeTro.CRoomingListLine line = this._RoomingList.lstBulks[iBulk].lstLines[i];
				htmlElement = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk.ToString() + ";" + i.ToString());
				iSubItemId = System.Convert.ToInt32(htmlElement.GetAttribute("value"));
				dtStart = line.dtStart;
				dtEnd = line.dtEnd;
				// The end date is inclusive, so one day is added before counting nights. A line
				// from the 1st to the 3rd gives an exclusive end on the 4th and DeltaDays of 3,
				// which is also the target length of the night list.
				dtEnd = dtEnd.AddDays(1.0);
				short DeltaDays = System.Convert.ToInt16((dtEnd - dtStart).Days);
				htmlElement = this.webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + i.ToString());
				iAdults = System.Convert.ToInt16(htmlElement.GetAttribute("value"));
				htmlElement = this.webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + i.ToString());
				iChilds = System.Convert.ToInt16(htmlElement.GetAttribute("value"));
				htmlElement = this.webBrowser1.Document.GetElementById("ddlInfants;" + iBulk.ToString() + ";" + i.ToString());
				iInfants = System.Convert.ToInt16(htmlElement.GetAttribute("value"));
				htmlElement = this.webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + i.ToString());
				// t is the row's total price, and a missing or unreadable field falls back to the
				// line's stored price. The unit price and board base below use the same fallback.
				try
				{
					t = System.Convert.ToDecimal(htmlElement.GetAttribute("value"));
				}
				catch
				{
					t = line.cPrice;
				}
				htmlElement = this.webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + i.ToString());
				try
				{
					cUnitPrice = System.Convert.ToDecimal(htmlElement.GetAttribute("value"));
				}
				catch
				{
					cUnitPrice = line.cUnitPrice;
				}
				htmlElement = this.webBrowser1.Document.GetElementById("ddliBoardBase;" + iBulk.ToString() + ";" + i.ToString());
				try
				{
					eBoardBase = (EldeTro.eBoardBase_t)System.Convert.ToInt32(htmlElement.GetAttribute("value"));
				}
				catch
				{
					eBoardBase = line.eBoardBase;
				}
				// The night-price button's value attribute holds the row's serialized night list,
				// and an empty value means no per-night prices have been stored yet.
				htmlElement = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk.ToString() + ";" + i.ToString());
				sResNightPrices = htmlElement.GetAttribute("value");
				htmlElement = this.webBrowser1.Document.GetElementById("btSeats;" + iBulk.ToString() + ";" + i.ToString());
				sSeats = htmlElement.GetAttribute("sSeats");
				// Seats come from the row's seats button, then from a page-level btSeats element,
				// and become an empty string when neither has any.
				if (string.IsNullOrEmpty(sSeats))
				{
					htmlElement = this.webBrowser1.Document.GetElementById("btSeats");
					sSeats = htmlElement.GetAttribute("sSeats");
				}
				if (string.IsNullOrEmpty(sSeats))
				{
					sSeats = "";
				}
				if (iSubItemId > 0)
				{
					EldeTro.CResNightPrice oPrice;

					EldeTro.CResNightPriceList aResNightPriceList = new EldeTro.CResNightPriceList(new EZdb.CDBInterface(_mdb));
					bool bForceViewMode;
					// Stored nights still marked BB take the row's current board base, and nights
					// with no seats take the row's seats, so older entries follow the row's
					// present settings.
					if (sResNightPrices.Length > 0)
					{
						aResNightPriceList.FromString(sResNightPrices);
						for (int j = 0; j < aResNightPriceList.lst.Count; j++)
						{
							if (aResNightPriceList.lst[j].eBoardBase == EldeTro.eBoardBase_t.BB)
							{
								aResNightPriceList.lst[j].eBoardBase = eBoardBase;
							}
						}
						for (int j = 0; j < aResNightPriceList.lst.Count; j++)
						{
							if (aResNightPriceList.lst[j].sSeats == "")
							{
								aResNightPriceList.lst[j].sSeats = sSeats;
							}
						}
					}
					if (sResNightPrices.Length > 0)
					{
						// Daily: every stored night, up to the length of the stay, gets the flat
						// unit price.
						if (this._RoomingList.eTariffType == EldeTro.eTariffType_t.Daily)
						{
							int j = 0;
							DateTime dtNight = dtStart;
							while ((dtNight < dtEnd) && (j < aResNightPriceList.lst.Count))
							{
								oPrice = aResNightPriceList.lst[j];
								oPrice.cPrice = cUnitPrice;
								dtNight = dtNight.AddDays(1.0);
								j++;
							}
						}
						else if (this._RoomingList.eTariffType == EldeTro.eTariffType_t.PersonPerNight)
						{
							// PersonPerNight: each night's price is the unit price times that
							// night's adults plus children, and infants are not charged. A unit
							// price of 50 with 2 adults and 1 child gives 150.
							int j = 0;
							DateTime dtNight = dtStart;
							while ((dtNight < dtEnd) && (j < aResNightPriceList.lst.Count))
							{
								oPrice = aResNightPriceList.lst[j];
								oPrice.cPrice = cUnitPrice * (oPrice.iAdults + oPrice.iChilds);
								dtNight = dtNight.AddDays(1.0);
								j++;
							}
						}
						else
						{
							// For a single Reg row, a unit price that differs from the
							// stored list's price drops the stored nights. The empty list is then
							// rebuilt from the rate engine further down.
							if ((cUnitPrice != aResNightPriceList.cPrice) && (iIndex > -1))
							{
								aResNightPriceList.lst.Clear();
							}
							if (aResNightPriceList.lst.Count > 0)
							{
								htmlElement = this.webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + i.ToString());
								// Stored BB nights get the row's board base only while the adults
								// dropdown's disabled attribute reads "False".
								if (htmlElement.GetAttribute("disabled") == false.ToString())
								{
									for (int j = 0; j < aResNightPriceList.lst.Count; j++)
									{
										oPrice = aResNightPriceList.lst[j];
										if (oPrice.eBoardBase == EldeTro.eBoardBase_t.BB)
										{
											oPrice.eBoardBase = eBoardBase;
										}
									}
								}
							}
						}
						// The stored list is trimmed from its end or extended to match DeltaDays.
						// An empty list is left alone here and handled by the full rebuild below.
						if ((DeltaDays != aResNightPriceList.lst.Count) && (aResNightPriceList.lst.Count > 0))
						{
							while (DeltaDays < aResNightPriceList.lst.Count)
							{
								aResNightPriceList.lst.RemoveAt(aResNightPriceList.lst.Count - 1);
							}
							ArrayList Prices = null;
							decimal preTrPrice = 0;
							// For Reg, the rate engine is asked once for the whole stay;
							// preTrPrice is its total, and Prices receives its per-night amounts
							// indexed by night.
							if ((DeltaDays > aResNightPriceList.lst.Count) && (this._RoomingList.eTariffType == EldeTro.eTariffType_t.Reg))
							{
								Prices = new ArrayList();
								string FeaturesList = "";
								preTrPrice = new GalvaRix.CRoomRateFactory(this._DBInterface).GetPrice_OneRoom(this._Token.GetItem(this._RoomingList.iItemId),
									this._RoomingList.bPriceWithNoVat, this._RoomingList.bClientNoVat, this._RoomingList.eTariffType, eOthHu, iSubItemId,
									this._RoomingList.iPriceLevel, this._RoomingList.iCurrency, eBoardBase, dtStart, DeltaDays, iAdults, iChilds, iInfants, 0, ref Prices, ref FeaturesList);
							}
							while (DeltaDays > aResNightPriceList.lst.Count)
							{
								oPrice = new EldeTro.CResNightPrice();
								oPrice.iItemId = this._RoomingList.iItemId;
								oPrice.iOrderId = this._RoomingList.iOrderId;
								try
								{
									// The line's reservation id is copied when available; any
									// exception is swallowed and the field keeps its default.
									oPrice.iReservationsLineId = line.iReservationsLineId;
								}
								catch
								{
								}
								// New nights are numbered from the current list length, so they
								// continue after the kept ones.
								oPrice.iIndex = System.Convert.ToInt16(aResNightPriceList.lst.Count);
								oPrice.iAdults = iAdults;
								oPrice.iChilds = iChilds;
								oPrice.iInfants = iInfants;
								oPrice.eBoardBase = eBoardBase;
								oPrice.sSeats = sSeats;
								if (this._RoomingList.eTariffType == EldeTro.eTariffType_t.Reg)
								{
									// If the row's total differs from the engine's total, it is
									// spread evenly, so a total of 300 over 3 nights gives 100 per
									// night. Otherwise the engine's own price for that night index
									// is used, and non-Reg tariffs take the flat unit price.
									if (preTrPrice != t)
									{
										oPrice.cPrice = t / DeltaDays;
									}
									else
									{
										oPrice.cPrice = System.Convert.ToDecimal(Prices[aResNightPriceList.lst.Count]);
									}
								}
								else
								{
									oPrice.cPrice = cUnitPrice;
								}
								aResNightPriceList.lst.Add(oPrice);
							}
						}
					}
					// Full rebuild, used when no list was stored, the stored string produced no
					// nights, or the Reg branch cleared it. It adds one entry per night from
					// dtStart up to the exclusive dtEnd, priced by the same rule as appended
					// nights. The engine is called for every tariff, though only Reg uses its
					// result.
					if ((aResNightPriceList.lst == null) || (aResNightPriceList.lst.Count == 0))
					{
						aResNightPriceList.lst = new List<EldeTro.CResNightPrice>();
						ArrayList Prices = new ArrayList();
						string FeaturesList = "";
						decimal preTrPrice = new GalvaRix.CRoomRateFactory(_DBInterface).GetPrice_OneRoom(_Token.GetItem(_RoomingList.iItemId),
							_RoomingList.bPriceWithNoVat, _RoomingList.bClientNoVat, _RoomingList.eTariffType, eOthHu, iSubItemId,
							_RoomingList.iPriceLevel, _RoomingList.iCurrency, eBoardBase, dtStart, DeltaDays, iAdults, iChilds, iInfants, 0, ref Prices, ref FeaturesList);
						int i2 = 0;
						DateTime dtNight = dtStart;
						while (dtNight < dtEnd)
						{
							oPrice = new EldeTro.CResNightPrice();
							oPrice.iItemId = this._RoomingList.iItemId;
							oPrice.iOrderId = this._RoomingList.iOrderId;
							oPrice.iIndex = System.Convert.ToInt16(i2);
							oPrice.iAdults = iAdults;
							oPrice.iChilds = iChilds;
							oPrice.iInfants = iInfants;
							oPrice.eBoardBase = eBoardBase;
							oPrice.sSeats = sSeats;
							if (this._RoomingList.eTariffType == EldeTro.eTariffType_t.Reg)
							{
								if (preTrPrice != t)
								{
									oPrice.cPrice = t / DeltaDays;
								}
								else
								{
									oPrice.cPrice = System.Convert.ToDecimal(Prices[i2]);
								}
							}
							else
							{
								oPrice.cPrice = cUnitPrice;
							}
							aResNightPriceList.lst.Add(oPrice);
							dtNight = dtNight.AddDays(1.0);
							i2++;
						}
					}
					// The dialog is always opened with view mode forced on.
					bForceViewMode = true;

					ResNightsPrice aResNightsPriceForm = new ResNightsPrice(this._Token, this._mdb, dtStart, this._RoomingList.iItemId, iSubItemId, this._RoomingList.iPriceLevel,
							this._RoomingList.iCurrency, eBoardBase, this._RoomingList.eTariffType, aResNightPriceList.ToString(), bForceViewMode);
					// A bulk-wide call hides persons and price in the dialog; on OK, each row's
					// own persons and price are written over the returned nights.
					if (iIndex == -1)
					{
						aResNightsPriceForm.bHidePersonsAndPrice = true;
					}

					aResNightsPriceForm.ShowDialog();
					if (aResNightsPriceForm.DialogResult == System.Windows.Forms.DialogResult.OK)
					{
						sResNightPrices = aResNightsPriceForm.sResNightPriceList;
						EldeTro.CResNightPriceList tmpResNightsPriceList = new EldeTro.CResNightPriceList(new EZdb.CDBInterface(this._mdb));
						tmpResNightsPriceList.FromString(sResNightPrices);
						// The edited list is stored in the clicked element, and its icon switches
						// to the orange variant, which the Retry branch switches back.
						htmlElement = this.webBrowser1.Document.GetElementById(sId);
						htmlElement.SetAttribute("value", sResNightPrices);
						htmlElement.SetAttribute("src", htmlElement.GetAttribute("src").Replace("btMore.png", "btMoreOrange.png"));
						if (iIndex > -1)
						{
							// The row's label is flagged for update only when the new list differs
							// from the value kept in its PrevValue attribute.
							if (htmlElement.GetAttribute("value") != htmlElement.GetAttribute("PrevValue"))
							{
								htmlElement = this.webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iIndex.ToString());
								htmlElement.SetAttribute("bNeedUpdate", true.ToString());
							}
							// After the dialog, the row's total and unit price are read again, and
							// unreadable values become 0 rather than the line's stored values.
							htmlElement = this.webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iIndex.ToString());
							try
							{
								t = System.Convert.ToDecimal(htmlElement.GetAttribute("value"));
							}
							catch
							{
								t = 0;
							}
							htmlElement = this.webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iIndex.ToString());
							try
							{
								cUnitPrice = System.Convert.ToDecimal(htmlElement.GetAttribute("value"));
							}
							catch
							{
								cUnitPrice = 0;
							}
							// A nonzero unit price takes the place of the total in t.
							if (cUnitPrice != 0)
							{
								t = cUnitPrice;
							}
							if (this._RoomingList.eTariffType == EldeTro.eTariffType_t.Reg)
							{
								// When the nights differ in persons, the row's person dropdowns
								// are locked. Otherwise the first night's counts are copied into
								// them and they are unlocked.
								if (!tmpResNightsPriceList.bAllSamePersons)
								{
									htmlElement = this.webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("disabled", "disabled");
									htmlElement = this.webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("disabled", "disabled");
									htmlElement = this.webBrowser1.Document.GetElementById("ddlInfants;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("disabled", "disabled");
									// A list price that differs from the row's unit price is
									// written into the field with two decimals, and the field is
									// locked.
									if (cUnitPrice != tmpResNightsPriceList.cPrice)
									{
										htmlElement = this.webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iIndex.ToString());
										htmlElement.SetAttribute("disabled", "disabled");
										htmlElement.SetAttribute("value", tmpResNightsPriceList.cPrice.ToString("N2"));
									}
								}
								else
								{
									EldeTro.CResNightPrice oNightPrice = tmpResNightsPriceList.lst[0];
									htmlElement = this.webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("value", oNightPrice.iAdults.ToString());
									htmlElement.SetAttribute("disabled", "");
									htmlElement = this.webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("value", oNightPrice.iChilds.ToString());
									htmlElement.SetAttribute("disabled", "");
									htmlElement = this.webBrowser1.Document.GetElementById("ddlInfants;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("value", oNightPrice.iInfants.ToString());
									htmlElement.SetAttribute("disabled", "");
									if (cUnitPrice != tmpResNightsPriceList.cPrice)
									{
										htmlElement = this.webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iIndex.ToString());
										htmlElement.SetAttribute("disabled", "disabled");
										htmlElement.SetAttribute("value", tmpResNightsPriceList.cPrice.ToString("N2"));
										// Only in the same-persons case is OnBlur called with the
										// unit price field's id after the new price is written.
										OnBlur(htmlElement.Id, "");
									}
								}
								{
									// Mixed board bases lock the unit price field and end the
									// method early, as long as that field exists.
									if (!tmpResNightsPriceList.bAllSameBoardBase)
									{
										htmlElement = this.webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iIndex.ToString());

										if (htmlElement != null)
										{
											htmlElement.SetAttribute("disabled", "disabled");
											return;
										}
									}
								}
							}
							else if ((this._RoomingList.eTariffType == EldeTro.eTariffType_t.Daily) || (this._RoomingList.eTariffType == EldeTro.eTariffType_t.PersonPerNight))
							{
								// Daily and PersonPerNight handle persons the same way but leave
								// the unit price value untouched; only mixed board bases lock it.
								if (!tmpResNightsPriceList.bAllSamePersons)
								{
									htmlElement = this.webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("disabled", "disabled");
									htmlElement = this.webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("disabled", "disabled");
									htmlElement = this.webBrowser1.Document.GetElementById("ddlInfants;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("disabled", "disabled");
								}
								else
								{
									EldeTro.CResNightPrice oNightPrice = tmpResNightsPriceList.lst[0];
									htmlElement = this.webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("value", oNightPrice.iAdults.ToString());
									htmlElement.SetAttribute("disabled", "");
									htmlElement = this.webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("value", oNightPrice.iChilds.ToString());
									htmlElement.SetAttribute("disabled", "");
									htmlElement = this.webBrowser1.Document.GetElementById("ddlInfants;" + iBulk.ToString() + ";" + iIndex.ToString());
									htmlElement.SetAttribute("value", oNightPrice.iInfants.ToString());
									htmlElement.SetAttribute("disabled", "");
								}
								{
									if (!tmpResNightsPriceList.bAllSameBoardBase)
									{
										htmlElement = this.webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iIndex.ToString());
										if (htmlElement != null)
										{
											htmlElement.SetAttribute("disabled", "disabled");
											return;
										}
									}
								}
							}
						}
						else
						{
							// Bulk-wide OK: the returned list is applied to every row of the bulk
							// that has a night-price button.
							EldeTro.CResNightPriceList aResNightPriceList2 = new EldeTro.CResNightPriceList(new EZdb.CDBInterface(this._mdb));
							EldeTro.CResNightPrice oPrice2;
							EldeTro.CRoomingList_BulkLine bulk = this._RoomingList.lstBulks[iBulk];
							for (i = 0; i < bulk.lstLines.Count; i++)
							{
								htmlElement = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk.ToString() + ";" + i.ToString());
								if (htmlElement != null)
								{
									line = this._RoomingList.lstBulks[iBulk].lstLines[i];
									// The same night objects are overwritten for each row with
									// that row's line data. Each row's serialized value therefore
									// reflects its own line at the moment it is written.
									for (int j = 0; j < tmpResNightsPriceList.lst.Count; j++)
									{
										oPrice2 = tmpResNightsPriceList.lst[j];
										oPrice2.iReservationsLineId = line.iReservationsLineId;
										oPrice2.iAdults = line.iAdults;
										oPrice2.iChilds = line.iChilds;
										oPrice2.iInfants = line.iInfants;
										oPrice2.iItemId = line.iItemId;
										oPrice2.iResLineId = line.iResLineId;
										// With a price level above -1, each night is re-priced by
										// the rate engine as a one-night stay. The stay starts at
										// the bulk's start date plus the night index and uses the
										// row's sub item and the night's board base.
										if (this._RoomingList.iPriceLevel > -1)
										{
											string FeaturesList = "";
											var oRateFactory = new GalvaRix.CRoomRateFactory(_DBInterface);
											oPrice2.cPrice = oRateFactory.GetPrice_OneRoom(_Token.GetItem(_RoomingList.iItemId),
												_RoomingList.bPriceWithNoVat, _RoomingList.bClientNoVat, _RoomingList.eTariffType, 0,
												line.iSubItemId, _RoomingList.iPriceLevel, _RoomingList.iCurrency,
												oPrice2.eBoardBase, bulk.dtStart.AddDays(j), System.Convert.ToInt16(1),
												line.iAdults, line.iChilds, line.iInfants, 0, ref FeaturesList);
										}
									}
									htmlElement.SetAttribute("value", tmpResNightsPriceList.ToString());

									htmlElement.SetAttribute("src", htmlElement.GetAttribute("src").Replace("btMore.png", "btMoreOrange.png"));
									htmlElement = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + i.ToString());
									htmlElement.SetAttribute("bNeedUpdate", true.ToString());
									htmlElement = webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + i.ToString());
									// The list's price is then written into the row's unit price
									// field, and OnBlur is called for it.
									if (this._RoomingList.iPriceLevel > -1)
									{
										htmlElement.SetAttribute("value", tmpResNightsPriceList.cPrice.ToString("N2"));
										OnBlur(htmlElement.Id, "");
									}
								}
							}
							// Bulk-wide handling ends here, so the row-level logic above never
							// runs for it.
							return;
						}
					}
					else if (aResNightsPriceForm.DialogResult == System.Windows.Forms.DialogResult.Retry)
					{
						// Retry clears the stored nights of the clicked row, or of every row for a
						// bulk-wide call. Each cleared row gets its icon reset, its label flagged
						// and its person and unit price fields unlocked. Rows with no stored value
						// are skipped.
						EldeTro.CRoomingList_BulkLine bulk = this._RoomingList.lstBulks[iBulk];
						for (i = 0; i < bulk.lstLines.Count; i++)
						{
							if ((iIndex == -1) || (iIndex == i))
							{
								htmlElement = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk.ToString() + ";" + i.ToString());
								if ((htmlElement != null) && (htmlElement.GetAttribute("value") != ""))
								{
									htmlElement.SetAttribute("value", "");
									htmlElement.SetAttribute("src", htmlElement.GetAttribute("src").Replace("btMoreOrange.png", "btMore.png"));
									htmlElement = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + i.ToString());
									htmlElement.SetAttribute("bNeedUpdate", true.ToString());
									htmlElement = this.webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + i.ToString());
									htmlElement.SetAttribute("disabled", "");
									htmlElement = this.webBrowser1.Document.GetElementById("ddlInfants;" + iBulk.ToString() + ";" + i.ToString());
									htmlElement.SetAttribute("disabled", "");
									htmlElement = this.webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + i.ToString());
									if (htmlElement != null)
									{
										htmlElement.SetAttribute("disabled", "");
									}
									htmlElement = this.webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + i.ToString());
									htmlElement.SetAttribute("disabled", "");
									// OnBlur is called with the adults dropdown's id after all the
									// row's fields are unlocked.
									OnBlur(htmlElement.Id, "");
								}
							}
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Reads the page's overbooking checkbox by comparing its checked attribute to the text
		/// "True"; a missing element counts as false.
		/// </summary>
		private bool _bOverBookingEnabled
		{
			get
			{
				HtmlElement element = webBrowser1.Document.GetElementById("bOverBookingEnabled");
				if (element != null)
				{
					return (element.GetAttribute("checked") == true.ToString());
				}
				return false;
			}
		}

		/// <summary>
		/// Disposes the designer's component container when disposing is true, then disposes the
		/// base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region 화면 창
		/// <summary>
		/// Designer layout: one WebBrowser fills a 969 by 669 client area with right-to-left layout
		/// and no maximize or minimize box. It also attaches the form's Load and ResizeEnd
		/// handlers.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RoomingList));
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser1
			// 
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Location = new System.Drawing.Point(0, 0);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new System.Drawing.Size(969, 669);
			this.webBrowser1.TabIndex = 0;
			// 
			// RoomingList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(969, 669);
			this.Controls.Add(this.webBrowser1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RoomingList";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Text = "RoomingList";
			this.Load += new System.EventHandler(this.RoomingList_Load);
			this.ResizeEnd += new System.EventHandler(this.RoomingList_ResizeEnd);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
