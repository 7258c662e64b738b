/*
 * Handles the events raised by the form's embedded web page. Clicks go to bt_Click and field blurs
 * go to OnBlur, whether they come from page script or from the HtmlElement handlers that forward
 * the element id. Ids of the form "name;bulk;line" index into _RoomingList.lstBulks and each
 * bulk's lstLines. Edits first live only in the page: the line's "lbl;bulk;line" element gets
 * bNeedUpdate and _bNeedUpdate is set. btUpdate then has UpdateLines copy the marked lines into
 * _RoomingList, save, and reload. IsAlreadySelected and CountHowManySelected read the page's
 * selects and bulk-header dates to find sub-items and rooms already in use on overlapping dates.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;


using EldeTro;
using EZMisc;
using CalvoNix;
using System.Drawing.Imaging;

namespace GarbeZa.Forms
{
	#region RoomingListButtonHandler
	//this class is exposed to the browser.
	public partial class RoomingList : Form
	{

		#region Page events

		/// <summary>
		/// The page's buttons and check boxes; ids are "name" or "name;bulk;line". A change to a line
		/// marks its "lbl;bulk;line" with bNeedUpdate; btUpdate writes the marked lines and reloads.
		/// </summary>
		public void bt_Click(string sId)
		{
			_Token.MarkSystemClicked();
			// For "bStaff;2;5", aId is {"bStaff","2","5"}, so iBulk is 2 and iLineIndex is 5. A
			// bare "btUpdate" gives iBulk 0 and iLineIndex -1. A non-numeric part makes
			// Convert.ToInt32 throw.
			string[] aId = sId.Split(Convert.ToChar(";"));
			int iBulk = aId.Length > 1 ? Convert.ToInt32(aId[1]) : 0;
			int iLineIndex = aId.Length > 2 ? Convert.ToInt32(aId[2]) : -1;
			HtmlElement el;
			switch (aId[0])
			{
				case "btUpdate":
					{
						bool bOk = UpdateLines();
						webBrowser1.Document.GetElementById("lblRemark").InnerText = _mdb.Translate(bOk ? "successfully updated" : "ActionFailed", _Token.eLang);
						// On failure, _bNeedUpdate stays set and the page is not reloaded, so the
						// typed values and bNeedUpdate marks remain for another try.
						if (bOk)
						{
							_bNeedUpdate = false;
							LoadGui();
						}
					}
					break;
				case "btCancel":
					Close();
					break;
				case "btCheckOut":
					// Every room of the order is checked out (room status 9), as FindRoom does.
					if (CMsg.Show(_Token, _mdb.Msg(186, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
					{
						// Every line of every bulk is flagged, so InsUpd receives the whole list.
						// Below, LoadGui runs whether or not the write succeeded, which differs
						// from btUpdate.
						foreach (CRoomingList_BulkLine oBulk in _RoomingList.lstBulks)
						{
							foreach (CRoomingListLine oLine in oBulk.lstLines)
							{
								oLine.iRoomStatus = 9;
								oLine.bResNeedUpdate = true;
							}
						}
						bool bOk = _RoomingList.InsUpd(_Token, _mdb, _Service);
						webBrowser1.Document.GetElementById("lblRemark").InnerText = _mdb.Translate(bOk ? "successfully updated" : "ActionFailed", _Token.eLang);
						LoadGui();
					}
					break;
				case "rdPrices_1":
				case "rdPrices_2":
					// rdPrices_1 means show prices. Both radios' checked attributes are set so
					// exactly one stays on. The flag also decides whether UpdateLines reads the
					// price fields of a line.
					_bShowPrices = aId[0] == "rdPrices_1";
					_mdb.SetParam("bRoomingListShowPrices", _bShowPrices.ToString());
					webBrowser1.Document.GetElementById("rdPrices_1").SetAttribute("checked", _bShowPrices ? "checked" : "");
					webBrowser1.Document.GetElementById("rdPrices_2").SetAttribute("checked", _bShowPrices ? "" : "checked");
					webBrowser1.Document.InvokeScript(_bShowPrices ? "Show" : "Hide", new object[] { "trPriceParams" });
					RefreshGui();
					break;
				case "bAutoBlock":
					// Kept as a parameter: webBrowser1_DocumentCompleted sets the box from it.
					_mdb.SetParam("bAutoBlock", (webBrowser1.Document.GetElementById(sId).GetAttribute("checked") == true.ToString()).ToString());
					break;
				case "bStaff":
					// Staff status changes the line's price through the staff discount, so the
					// line price and the totals are recalculated at once. bBlock and bNoVat below
					// only mark the line.
					MarkLineChanged(iBulk, iLineIndex);
					ResCalcLinePrice(iBulk, iLineIndex);
					SetTotals();
					break;
				case "bBlock":
				case "bNoVat":
					MarkLineChanged(iBulk, iLineIndex);
					break;
				case "btMealsPlan":
					btMealsPlan_Click(iBulk);
					break;
				case "btNightPrice":
					btNightPrice_Click(sId, iBulk, iLineIndex, webBrowser1);
					SetTotals();
					break;
				case "btRemark":
				case "btOperationRemark":
					{
						// The remark is kept on the button's own sRemark attribute, not in
						// _RoomingList, until UpdateLines reads it from a marked line.
						el = webBrowser1.Document.GetElementById(sId);
						string sRemark = el.GetAttribute("sRemark");
						SimpleInput frmInput = new SimpleInput(_Token, _mdb, _mdb.Translate("remark", _Token.eLang) + ":");
						frmInput.Name = frmInput.Text = "Remark";
						if (_Token.eLang == eLang_t.Heb)
						{
							frmInput.Dir = eDir_t.rtl;
						}
						if (sRemark != null && sRemark.Length > 0)
						{
							frmInput.sInput_0 = sRemark;
						}
						frmInput.ShowDialog();
						if (frmInput.DialogResult == DialogResult.OK)
						{
							el.SetAttribute("sRemark", frmInput.sInput_0);
							el.SetAttribute("title", frmInput.sInput_0);
							// A non-empty remark swaps the icon to btMoreOrange.png. Clearing the
							// remark to an empty string swaps it back to btMore.png.
							el.SetAttribute("src", frmInput.sInput_0.Length > 0 ? el.GetAttribute("src").Replace("btMore.png", "btMoreOrange.png") : el.GetAttribute("src").Replace("btMoreOrange.png", "btMore.png"));
							MarkLineChanged(iBulk, iLineIndex);
						}
					}
					break;
				case "btSeats":
					{
						// The seats of one line ("btSeats;bulk;line") or the group's default seats ("btSeats").
						List<CRoomSeats> lstRooms = new List<CRoomSeats>();
						foreach (CRoomingList_BulkLine oBulk in _RoomingList.lstBulks)
						{
							foreach (CRoomingListLine oLine in oBulk.lstLines)
							{
								// With iLineIndex -1 the || short-circuits, so the indexer is
								// never evaluated and every line of every bulk is collected.
								// Otherwise only the one line, matched by reference, is collected.
								if (iLineIndex == -1 || oLine == _RoomingList.lstBulks[iBulk].lstLines[iLineIndex])
								{
									CRoomSeats oRoom = new CRoomSeats(oLine.iReservationsLineId, oLine.iAdults, oLine.iChilds, 0, 0, 0);
									// A null sSeats is passed as an empty string.
									oRoom.sSeats = oLine.sSeats ?? "";
									lstRooms.Add(oRoom);
								}
							}
						}
						BoardBaseSeats frmSeats = new BoardBaseSeats(_Token, _mdb, _iItemId, _iOrderId, _dtStart, _dtEnd, _RoomingList.eBoardBase, lstRooms);
						if (frmSeats.ShowDialog() == DialogResult.OK)
						{
							// The chosen seats go onto the clicked button's sSeats attribute. Only
							// a per-line button marks its line, and UpdateLines reads
							// "btSeats;bulk;line" from the lines it finds marked.
							el = webBrowser1.Document.GetElementById(sId);
							el.SetAttribute("sSeats", frmSeats.sSeats);
							if (iLineIndex > -1)
							{
								MarkLineChanged(iBulk, iLineIndex);
							}
						}
					}
					break;
			}
		}

		private void MarkLineChanged(int iBulk, int iLineIndex)
		{
			// The id must follow the "lbl;bulk;line" pattern that UpdateLines looks up. The label
			// element is expected to exist. The "*" in lblRemark signals unsaved changes.
			webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString()).SetAttribute("bNeedUpdate", true.ToString());
			webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
			_bNeedUpdate = true;
		}

		/// <summary>
		/// Reads every line marked bNeedUpdate back from the page into _RoomingList and writes the
		/// list (CRoomingList.InsUpd), with each changed night-price list and bulk meals plan. False
		/// when a write failed.
		/// </summary>
		private bool UpdateLines()
		{
			// Walks the model's indexes rather than the page. Lines whose label is missing or not
			// marked "True" keep their in-memory values.
			for (int iBulk = 0; iBulk < _RoomingList.lstBulks.Count; iBulk++)
			{
				for (int iLine = 0; iLine < _RoomingList.lstBulks[iBulk].lstLines.Count; iLine++)
				{
					string sSuffix = ";" + iBulk.ToString() + ";" + iLine.ToString();
					HtmlElement el = webBrowser1.Document.GetElementById("lbl" + sSuffix);
					if (el == null || el.GetAttribute("bNeedUpdate") != true.ToString())
					{
						continue;
					}
					CRoomingListLine oLine = _RoomingList.lstBulks[iBulk].lstLines[iLine];
					string s;
					// The "0" prefix turns an empty value into 0: "" becomes "0" and then 0, while
					// "12" becomes "012" and then 12. A missing element leaves the model field
					// unchanged.
					if ((s = PageValue("ddlSubItemId" + sSuffix, "value")) != null) oLine.iSubItemId = Convert.ToInt32("0" + s);
					if ((s = PageValue("ddlRoomId" + sSuffix, "value")) != null) oLine.iRoomId = Convert.ToInt16("0" + s);
					if ((s = PageValue("tbsClientName" + sSuffix, "value")) != null) oLine.sClientName = s;
					if ((s = PageValue("ddlAdults" + sSuffix, "value")) != null) oLine.iAdults = Convert.ToInt16("0" + s);
					if ((s = PageValue("ddlChilds" + sSuffix, "value")) != null) oLine.iChilds = Convert.ToInt16("0" + s);
					if ((s = PageValue("ddlInfants" + sSuffix, "value")) != null) oLine.iInfants = Convert.ToInt16("0" + s);
					if ((s = PageValue("ddliBoardBase" + sSuffix, "value")) != null) oLine.eBoardBase = (eBoardBase_t)Convert.ToInt32("0" + s);
					// When prices are hidden, the unit price, discount and price already in the
					// model are kept.
					if (_bShowPrices)
					{
						if ((s = PageValue("tbcUnitPrice" + sSuffix, "value")) != null) oLine.cUnitPrice = EZMisc.CMisc.ToDecimal(s);
						if ((s = PageValue("tbcDiscount" + sSuffix, "value")) != null) oLine.cDiscount = EZMisc.CMisc.ToDecimal(s);
						if ((s = PageValue("tbcPrice" + sSuffix, "value")) != null) oLine.cPrice = EZMisc.CMisc.ToDecimal(s);
					}
					if ((s = PageValue("bStaff" + sSuffix, "checked")) != null) oLine.bStaff = s == true.ToString();
					if ((s = PageValue("bBlock" + sSuffix, "checked")) != null) oLine.bBlock = s == true.ToString();
					// An unchecked box sets NotSet, not a separate "no" value.
					if ((s = PageValue("bNoVat" + sSuffix, "checked")) != null) oLine.eNoVat = s == true.ToString() ? eNoVat_t.Yes : eNoVat_t.NotSet;
					if ((s = PageValue("btSeats" + sSuffix, "sSeats")) != null) oLine.sSeats = s;
					if ((s = PageValue("btRemark" + sSuffix, "sRemark")) != null) oLine.sRemark = s;
					if ((s = PageValue("btOperationRemark" + sSuffix, "sRemark")) != null) oLine.sOperationRemark = s;
					// Both need-update flags are raised on every line read here, before InsUpd is
					// called below.
					oLine.bResNeedUpdate = oLine.bRoomingListNeedUpdate = true;

					el = webBrowser1.Document.GetElementById("btNightPrice" + sSuffix);
					// The night-price list is written only when the button's value differs from
					// its PrevValue attribute. It is written per line, before InsUpd. A failure
					// returns false at once, so earlier lines' night prices may already be written
					// while the list itself is not.
					if (el != null && el.GetAttribute("value") != el.GetAttribute("PrevValue"))
					{
						CResNightPriceList oNightPrices = new CResNightPriceList(_DBInterface);
						oNightPrices.FromString(el.GetAttribute("value"));
						oLine.sNightPrice = el.GetAttribute("value");
						// bNightPrice is true when the parsed string yields at least one entry.
						oLine.bNightPrice = oNightPrices.lst.Count > 0;
						if (!oNightPrices.UpdateDB(oLine.iItemId, oLine.iReservationsLineId, _iOrderId, oLine.iResLineId))
						{
							return false;
						}
					}
				}
			}
			// && short-circuits, so meals plans are written only after InsUpd succeeds.
			return _RoomingList.InsUpd(_Token, _mdb, _Service) && UpdateMealsPlans();
		}

		// The attribute of a page element; null when the page has no such element.
		private string PageValue(string sElementId, string sAttribute)
		{
			HtmlElement el = webBrowser1.Document.GetElementById(sElementId);
			return el == null ? null : el.GetAttribute(sAttribute);
		}

		public void OnBlur(string sId, string sValue)
		{
			string[] aId = sId.Split(Convert.ToChar(";"));
			int iBulk, iLineIndex;
			HtmlElement eNew, e;
			// The blur value is read from the page in most cases, and the bulk-wide cases
			// overwrite sValue with the field's own value.
			switch(aId[0])
			{
				case "tbsChildsFilter":
					iBulk = Convert.ToInt32(aId[1]);
					eNew = webBrowser1.Document.GetElementById(sId);
					// The filter is stored, and RefreshGui runs, only when the text really
					// changed, so a plain blur does not redraw.
					if(_RoomingList.sFilter_Childs != eNew.GetAttribute("value"))
					{
						_RoomingList.sFilter_Childs = eNew.GetAttribute("value");
						RefreshGui();
					}
					break;
				case "tbsAdultsFilter":
					iBulk = Convert.ToInt32(aId[1]);
					eNew = webBrowser1.Document.GetElementById(sId);
					if(_RoomingList.sFilter_Adults != eNew.GetAttribute("value"))
					{
						_RoomingList.sFilter_Adults = eNew.GetAttribute("value");
						RefreshGui();
					}
					break;
				case "tbsClientNameFilter":
					iBulk = Convert.ToInt32(aId[1]);
					eNew = webBrowser1.Document.GetElementById(sId);
					if(_RoomingList.sFilter_sClientName != eNew.GetAttribute("value"))
					{
						_RoomingList.sFilter_sClientName = eNew.GetAttribute("value");
						RefreshGui();
					}
					break;
				case "tbsClientName":
					iBulk = Convert.ToInt32(aId[1]);
					iLineIndex = Convert.ToInt32(aId[2]);
					// The client name itself is only read from the page later, by UpdateLines.
					eNew = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString());
					eNew.SetAttribute("bNeedUpdate", true.ToString());
					webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
					_bNeedUpdate = true;
					break;
				case "tbcDiscount":
				case "tbcUnitPrice":
				{
					// The tariff type comes from the page's ddliTariffType select, so a change
					// there affects the next recalculation.
					eTariffType_t eTariffType = (eTariffType_t)Convert.ToInt16(webBrowser1.Document.GetElementById("ddliTariffType").GetAttribute("value"));
					iBulk = Convert.ToInt32(aId[1]);
					iLineIndex = Convert.ToInt32(aId[2]);
					eNew = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString());
					eNew.SetAttribute("bNeedUpdate", true.ToString());
					webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
					_bNeedUpdate = true;

					decimal cUnitPrice, cDiscount;
					decimal cPrice = 0;
					bool bStaff = false;
					try
					{
						cUnitPrice = Convert.ToDecimal(webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value"));
					}
					catch
					{
						// An unparsable or empty field counts as 0 rather than failing the blur.
						// Convert.ToDecimal parses with the current culture.
						cUnitPrice = 0;
					}
					try
					{
						cDiscount = Convert.ToDecimal(webBrowser1.Document.GetElementById("tbcDiscount;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value"));
					}
					catch
					{
						cDiscount = 0;
					}
					bStaff = webBrowser1.Document.GetElementById("bStaff;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("checked") == true.ToString();

					switch(eTariffType)
					{
						case eTariffType_t.Reg:
							// Example: unit 200, _cStaffDiscountPercent 50, discount 10 on a staff
							// line gives 200*50/100-10 = 90. A non-staff line gives 190. N2
							// formats with the current culture, so 1234.5 shows as "1,234.50"
							// under an English culture.
							cPrice = (bStaff ? cUnitPrice * _cStaffDiscountPercent / 100 : cUnitPrice) - cDiscount;
							webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).SetAttribute("value", cPrice.ToString("N2"));
							break;
						case eTariffType_t.Daily:
						{
							// Days are counted inclusively from the form's dates. If _dtEnd is
							// three days after _dtStart, iDays is 4, so the 90 above becomes 360.
							short iDays = Convert.ToInt16((_dtEnd - _dtStart).Days + 1);
							cPrice = (bStaff ? cUnitPrice * _cStaffDiscountPercent / 100 : cUnitPrice) - cDiscount;
							cPrice *= iDays;
							webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).SetAttribute("value", cPrice.ToString("N2"));
						}
							break;
						case eTariffType_t.PersonPerNight:
						{
							short iAdults = 0;
							short iChilds = 0;
							try
							{
								iAdults = Convert.ToInt16(webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value"));
							}
							catch
							{
								iAdults = 0;
							}
							try
							{
								iChilds = Convert.ToInt16(webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value"));
							}
							catch
							{
								iChilds = 0;
							}
							CRoomingList_BulkLine oBulk = _RoomingList.lstBulks[iBulk];
							// This branch uses the bulk's own dates, not the form's, and applies
							// no staff discount. Example: unit 100, discount 20, a bulk two days
							// long (3 nights by this count) and 2 adults plus 1 child give 80*3*3
							// = 720.
							short iNights = Convert.ToInt16((oBulk.dtEnd - oBulk.dtStart).Days + 1);
							cPrice = cUnitPrice - cDiscount;
							cPrice *= iNights;
							cPrice *= (iAdults + iChilds);
							webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).SetAttribute("value", cPrice.ToString("N2"));
						}
							break;
					}
					// Any tariff type not handled above leaves tbcPrice unchanged, but the
					// night-price button and the totals are still refreshed.
					SetbtNightPrice(iBulk, iLineIndex);
					SetTotals();
				}
					break;
				case "tbsAdults":
				case "tbsChilds":
				case "tbsInfants":
					iBulk = Convert.ToInt32(aId[1]);
					sValue = webBrowser1.Document.GetElementById(sId).GetAttribute("value");
					// An empty bulk field changes nothing. Otherwise the value is copied into each
					// line's matching ddl select, at most 100 lines.
					if(sValue.Length > 0)
					{
						iLineIndex = 0;
						e = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString());
						for(iLineIndex = 0; iLineIndex < 100; iLineIndex++)
						{
							eNew = webBrowser1.Document.GetElementById(aId[0].Replace("tbs", "ddl") + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
							if(eNew != null)
							{
								{
									bool bMngByBed = false;
									try
									{
										eNew = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk.ToString() + ";" + iLineIndex.ToString());
										int iSubItemIdNum = Convert.ToInt32(eNew.GetAttribute("value"));
										DataView dv =  _dsSubItems.Tables[0].DefaultView;
										dv.RowFilter = "iSubItemId=" + iSubItemIdNum.ToString();
										// Any failure here, such as no select, no matching row or
										// an unconvertible value, leaves bMngByBed false, so the
										// line receives the value.
										bMngByBed = Convert.ToBoolean(dv[0]["bMngByBed"]);
									}
									catch{}

									if (!bMngByBed)
									{
										eNew = webBrowser1.Document.GetElementById(aId[0].Replace("tbs", "ddl") + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
										eNew.SetAttribute("value", sValue);
										// Re-entering OnBlur with the select's id runs the ddl
										// case, which clamps bed-managed lines, updates night
										// prices and reprices the line.
										OnBlur(eNew.Id, sValue);

										eNew = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString());
										eNew.SetAttribute("bNeedUpdate", true.ToString());
										webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
										_bNeedUpdate = true;
									}
								}
							}
						}
						SetTotals();
					}
					break;
				case "tbcDiscounts":
					iBulk = Convert.ToInt32(aId[1]);
					sValue = webBrowser1.Document.GetElementById(sId).GetAttribute("value");
					if(sValue.Length > 0)
					{
						iLineIndex = 0;
						eNew = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString());
						// The loop runs while the index is under 300 or the last lookup found an
						// element, so it scans at least 300 lines and continues past that while
						// lines keep existing.
						for(iLineIndex = 0; iLineIndex < 300 || eNew != null; iLineIndex++)
						{
							eNew = webBrowser1.Document.GetElementById("tbcDiscount;" + iBulk.ToString() + ";" + iLineIndex.ToString());
							if(eNew != null)
							{
								// A value of "0" clears each field to empty. The recursive OnBlur
								// on "tbcDiscount;bulk;line" recomputes that line's price.
								eNew.SetAttribute("value", sValue=="0"? "": sValue);
								OnBlur(eNew.Id, sValue);

								eNew = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString());
								eNew.SetAttribute("bNeedUpdate", true.ToString());
								webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
								_bNeedUpdate = true;
							}
						}
						SetTotals();
					}
					break;
				case "tbcUnitPrices":
					iBulk = Convert.ToInt32(aId[1]);
					sValue = webBrowser1.Document.GetElementById(sId).GetAttribute("value");
					if(sValue.Length > 0)
					{
						iLineIndex = 0;
						eNew = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString());
						for(iLineIndex = 0; iLineIndex < 300 || eNew != null; iLineIndex++)
						{
							eNew = webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
							if(eNew != null)
							{
								eNew.SetAttribute("value", sValue=="0"? "": sValue);
								// The empty second argument does not matter here, because the
								// price case reads its values from the page.
								OnBlur(eNew.Id, "");

								eNew = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString());
								eNew.SetAttribute("bNeedUpdate", true.ToString());
								webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
								_bNeedUpdate = true;
							}
						}
						SetTotals();
					}
					break;
				case "ddlAdults":
				case "ddlChilds":
				case "ddlInfants":
					iBulk = Convert.ToInt32(aId[1]);
					iLineIndex = Convert.ToInt32(aId[2]);
					eNew = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString());
					eNew.SetAttribute("bNeedUpdate", true.ToString());
					webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
					_bNeedUpdate = true;

					#region manage adults+childs for bMngByBed
					{
						bool bMngByBed = false;
						try
						{
							eNew = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk.ToString() + ";" + iLineIndex.ToString());
							int iSubItemIdNum = Convert.ToInt32(eNew.GetAttribute("value"));
							DataView dv =  _dsSubItems.Tables[0].DefaultView;
							dv.RowFilter = "iSubItemId=" + iSubItemIdNum.ToString();
							bMngByBed = Convert.ToBoolean(dv[0]["bMngByBed"]);
						}
						catch{}

						// A bed-managed sub-item holds one occupant. With 2 adults and 1 child the
						// line becomes 1 adult and 0 children, and with 0 adults and 3 children it
						// becomes 0 adults and 1 child. Infants are always reset to 0.
						if(bMngByBed)
						{
							eNew = webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iLineIndex.ToString());
							short iAdults = 0;
							short iChilds = 0;
							short iInfants = 0;
							try
							{
								iAdults = Convert.ToInt16(eNew.GetAttribute("value"));
							}
							catch{}
							eNew = webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iLineIndex.ToString());
							try
							{
								iChilds = Convert.ToInt16(eNew.GetAttribute("value"));
							}
							catch{}
							eNew = webBrowser1.Document.GetElementById("ddlInfants;" + iBulk.ToString() + ";" + iLineIndex.ToString());
							try
							{
								iInfants = Convert.ToInt16(eNew.GetAttribute("value"));
							}
							catch{}
							if(iAdults + iChilds > 1)
							{
								if (iAdults > 0)
								{
									eNew = webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iLineIndex.ToString());
									eNew.SetAttribute("value", "1");

									eNew = webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iLineIndex.ToString());
									eNew.SetAttribute("value", "0");

								}
								else if (iChilds > 0)
								{
									eNew = webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iLineIndex.ToString());
									eNew.SetAttribute("value", "0");

									eNew = webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iLineIndex.ToString());
									eNew.SetAttribute("value", "1");
								}
							}
							if (iInfants > 0)
							{
								eNew = webBrowser1.Document.GetElementById("ddlInfants;" + iBulk.ToString() + ";" + iLineIndex.ToString());
								eNew.SetAttribute("value", "0");
							}
						}
						eNew = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
						string sNightPrice = "";
						try
						{
							sNightPrice = eNew.GetAttribute("value");
							if (sNightPrice == null)
							{
								sNightPrice = "";
							}
						}
						catch{sNightPrice="";}
						// A line with night prices gets every night entry rewritten with the
						// current counts. These are read after the clamp above, so they match the
						// selects.
						if (sNightPrice.Length > 0)
						{
							eNew = webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iLineIndex.ToString());
							short iAdults = 0;
							short iChilds = 0;
							short iInfants = 0;
							try
							{
								iAdults = Convert.ToInt16(eNew.GetAttribute("value"));
							}
							catch{}
							eNew = webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iLineIndex.ToString());
							try
							{
								iChilds = Convert.ToInt16(eNew.GetAttribute("value"));
							}
							catch{}
							eNew = webBrowser1.Document.GetElementById("ddlInfants;" + iBulk.ToString() + ";" + iLineIndex.ToString());
							try
							{
								iInfants = Convert.ToInt16(eNew.GetAttribute("value"));
							}
							catch{}

							CResNightPrice oResNightPrice;
							CResNightPriceList lstRes = new CResNightPriceList(new EZdb.CDBInterface(_mdb));
							lstRes.FromString(sNightPrice);
							for (int i = 0; i < lstRes.lst.Count; i++)
							{
								oResNightPrice = (CResNightPrice)lstRes.lst[i];
								oResNightPrice.iAdults = iAdults;
								oResNightPrice.iChilds = iChilds;
								oResNightPrice.iInfants = iInfants;
								lstRes.lst[i] = oResNightPrice;
							}
							eNew = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
							eNew.SetAttribute("value", lstRes.ToString());
						}
					}
					#endregion manage adults+childs for bMngByBed

					// Repricing comes last, after the clamp and the night-price update.
					ResCalcLinePrice(iBulk, iLineIndex);
					SetTotals();
					break;
			}
		}



		public void On_Activate(string sId, string sName)
		{
			try
			{
				// Under Esh the keyboard input language is forced to "en" whatever the page asked
				// for.
				if(_Token.eLang == eLang_t.Esh)
				{
					sName = "en";
				}
				EZMisc.CMisc.InputLang(sName);

				string[] aId = sId.Split(Convert.ToChar(";"));
				HtmlElement eNew = webBrowser1.Document.GetElementById(aId[0] + ";" + (Convert.ToInt16(aId[1])+1).ToString());
			}
			catch(Exception e)
			{
				// Any exception is logged rather than thrown back to the page.
				CLogger.LogErr("RoomInfo.On_Activate", e);
			}
		}


		public void On_KeyDown(string sId)
		{
		}
		#endregion Page events


		#region gui

		#region general events


		private void eNew_Click(object sender, HtmlElementEventArgs e)
		{
			bt_Click(((HtmlElement)sender).Id);
		}

		private void eNew_LostFocus(object sender, HtmlElementEventArgs e)
		{
			// The empty value is enough, because OnBlur reads the field's value from the page
			// itself.
			OnBlur(((HtmlElement)sender).Id, "");
		}

		private void eNew_ddlClick(object sender, HtmlElementEventArgs e)
		{
			ddl_Click(((HtmlElement) sender).Id);
		}

		private void e_LostFocus(object sender, HtmlElementEventArgs e)
		{
			OnBlur(((HtmlElement) sender).Id, "");
		}
		private void eNew_KeyPress(object sender, HtmlElementEventArgs e)
		{
			e_KeyPress(sender, e);
		}
		private void e_KeyPress(object sender, HtmlElementEventArgs e)
		{
			string eNewValue = ((HtmlElement)sender).GetAttribute("value");
			// Only digit keys and Enter (code 13) pass. Any other key, including a decimal point
			// or a minus sign, is cancelled through ReturnValue.
			if (e.KeyPressedCode < Convert.ToInt16('0') || e.KeyPressedCode > Convert.ToInt16('9'))
			{
				if (e.KeyPressedCode != Convert.ToInt16(13))
				{
					e.ReturnValue = false;
				}
			}
		}

		#endregion general events


		#endregion gui


		#region db

		private void RoomingList_ResizeEnd(object sender, System.EventArgs e)
		{
			// Saved as "width,height,left,top", for example "800,600,10,20", under a parameter
			// named after the form.
			_mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
		}

		#endregion db


		public bool IsAlreadySelected(
			short iRooms, 
			int iSubItemId, 
			short iRoomId, 
			int iCurrBulk, 
			int iCurrLineIndex)
		{
			bool bRes = false;
			// The current bulk's range comes from the dtStart and dtCheckOut attributes of its
			// BulkHeader element on the page.
			HtmlElement eBulk = webBrowser1.Document.GetElementById("BulkHeader;" + iCurrBulk.ToString());
			HtmlElement eSubItemId;

			DateTime dtRoomDateStart = Convert.ToDateTime(eBulk.GetAttribute("dtStart"));
			DateTime dtRoomDateCheckOut = Convert.ToDateTime(eBulk.GetAttribute("dtCheckOut"));
			DateTime dtRoomDateStart2;
			DateTime dtRoomDateCheckOut2;
			eSubItemId = webBrowser1.Document.GetElementById("ddlSubItemId;" + iCurrBulk.ToString() + ";" + iCurrLineIndex.ToString());
			int iBulk = 0;
			// The scan starts only if the current line's sub-item select exists. It then walks
			// bulks from 0 while each next bulk's first line has a select.
			while(eSubItemId != null)
			{
				// Within a bulk, lines are scanned until a select is missing, a match is found, or
				// iRooms lines have been seen, where an iRooms of 0 means no limit.
				for(int iLineIndex = 0; eSubItemId != null && !bRes && (iRooms == 0 || (iRooms > 0 && iLineIndex < iRooms)); iLineIndex++)
				{
					eSubItemId = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk.ToString() + ";" + iLineIndex.ToString());
					if(eSubItemId != null && eSubItemId.GetAttribute("value") == iSubItemId.ToString())
					{
						eBulk = webBrowser1.Document.GetElementById("BulkHeader;" + iBulk.ToString());
						dtRoomDateStart2 = Convert.ToDateTime(eBulk.GetAttribute("dtStart"));
						dtRoomDateCheckOut2 = Convert.ToDateTime(eBulk.GetAttribute("dtCheckOut"));
						if (EZMisc.CMisc.IsOverlapRanges_DateAndTime(dtRoomDateStart, dtRoomDateCheckOut, dtRoomDateStart2, dtRoomDateCheckOut2))
						{
							{
								// A match needs the same sub-item, overlapping bulk dates and the
								// same room value. Once bRes is true the inner loops stop, so it
								// stays true.
								bRes = (webBrowser1.Document.GetElementById("ddlRoomId;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value") == iRoomId.ToString());
							}
						}
					}
				}
				eSubItemId = webBrowser1.Document.GetElementById("ddlSubItemId;" + (iBulk+1).ToString() + ";0");
				iBulk++;
			}
			return bRes;
		}

		public int CountHowManySelected(
			short iRooms, 
			int iSubItemId,
			int a_iBulk, int a_iLineIndex, bool bDorm)
		{
			// Counts how many other lines use the same sub-item on the busiest date within the
			// given bulk's page range.
			int iRes = 0;
			HtmlElement eBulk = webBrowser1.Document.GetElementById("BulkHeader;" + a_iBulk.ToString());
			DateTime dtRoomDateStart = Convert.ToDateTime(eBulk.GetAttribute("dtStart"));
			DateTime dtRoomDateCheckOut = Convert.ToDateTime(eBulk.GetAttribute("dtCheckOut"));
			DateTime dtRoomDateStart2;
			DateTime dtRoomDateCheckOut2;
			CRoomingList_BulkLine oBulk;
			ArrayList lstDates = new ArrayList();
			int iLineIndex;

			// Collects distinct dates from the model's bulk starts and ends that fall within the
			// current bulk's range, end exclusive.
			for (int iBulk = 0; iBulk < _RoomingList.lstBulks.Count; iBulk++)
			{
				oBulk = _RoomingList.lstBulks[iBulk];
				if (oBulk.dtStart >= dtRoomDateStart && oBulk.dtEnd < dtRoomDateCheckOut)
				{
					if (lstDates.IndexOf(oBulk.dtStart) == -1)
					{
						lstDates.Add(oBulk.dtStart);
					}
				}
				if (oBulk.dtEnd >= dtRoomDateStart && oBulk.dtEnd < dtRoomDateCheckOut)
				{
					if (lstDates.IndexOf(oBulk.dtEnd) == -1)
					{
						lstDates.Add(oBulk.dtEnd);
					}
				}
			}
			iRes = 0;
			int iMax = 0;
			for (int iDateIndex = 0; iDateIndex < lstDates.Count; iDateIndex++)
			{
				iRes = 0;
				DateTime dtRoomDateCurr = Convert.ToDateTime(lstDates[iDateIndex]);
				for (int iBulk = 0; iBulk < _RoomingList.lstBulks.Count; iBulk++)
				{
					oBulk = _RoomingList.lstBulks[iBulk];
					HtmlElement eBulkCurr = webBrowser1.Document.GetElementById("BulkHeader;" + iBulk.ToString());
					dtRoomDateStart2 = Convert.ToDateTime(eBulkCurr.GetAttribute("dtStart"));
					dtRoomDateCheckOut2 = Convert.ToDateTime(eBulkCurr.GetAttribute("dtCheckOut"));
					// A bulk covers a date when its page header range contains it, start inclusive
					// and checkout exclusive. Example: A covers 1 to 3 with 2 matching lines and B
					// covers 2 to 4 with 1; at date 2 both count, so the result is 3.
					if (dtRoomDateCurr >= dtRoomDateStart2 && dtRoomDateCurr < dtRoomDateCheckOut2)
					{
						for (iLineIndex = 0; iLineIndex < oBulk.lstLines.Count; iLineIndex++)
						{
							// The line being edited is never counted against itself.
							if (!(a_iBulk == iBulk && a_iLineIndex == iLineIndex))
							{
								if (webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value") == iSubItemId.ToString())
								{
									iRes++;
								}
							}
						}
					}
				}
				if (iRes > iMax)
				{
					iMax = iRes;
				}
			}
			// When no dates were collected, the result is 0.
			return iMax;
		}

		public bool IsResComplex()
		{
			return false;
		}


		private void ResCalcLinePrice(int iBulk, int iLineIndex)
		{
			// This short form passes false and the form's shared _giDialogResult by reference to
			// the full overload.
			ResCalcLinePrice(iBulk, iLineIndex, false, ref _giDialogResult);
		}
	}
	#endregion RoomingListButtonHandler
}
