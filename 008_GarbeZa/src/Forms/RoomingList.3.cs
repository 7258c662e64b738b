using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;

using System.Security.Permissions;

using Microsoft.PointOfService;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using GalvaRix;
using System.Drawing.Imaging;
using GarbeZa.Core;
using GarbeZa.Core.Services.Implementation;
using Lorraro.Pos.Model.Data;
using Lorraro.Pos.Client;
using GarbeZa.Services;
using GarbeZa.CommonObjects;
using GarbeZa.Forms.Wizards.Reservation;
using GarbeZa.Core.Services;
using GarbeZa.Services.Api.Implementation;
using GarbeZa.Core.Utils;

namespace GarbeZa.Forms
{
	#region RoomingListButtonHandler
	//this class is exposed to the browser.
	public partial class RoomingList : Form
	{

		#region Page events

		public void OnBlur(string sId, string sValue)
		{
			// Element ids have the form "name;bulk;line", so aId[0] picks the handler, aId[1] is
			// the bulk index and aId[2] is the line index. Filter and bulk-entry ids carry only
			// name and bulk.
			string[] aId = sId.Split(Convert.ToChar(";"));
			int iBulk, iLineIndex;
			HtmlElement eNew, e;
			switch(aId[0])
			{
				case "tbsChildsFilter":
					iBulk = Convert.ToInt32(aId[1]);
					eNew = webBrowser1.Document.GetElementById(sId);
					// Refreshing only on a real change avoids rebuilding the page on every blur of
					// the filter box.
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
					eNew = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString());
					eNew.SetAttribute("bNeedUpdate", true.ToString());
					// "*" marks the list as having unsaved edits. The line's bNeedUpdate attribute
					// marks which rows need saving.
					webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "*";
					_bNeedUpdate = true;
					break;
				case "tbcDiscount":
				case "tbcUnitPrice":
				{
					// The tariff type is read from the page dropdown on each edit, so a changed
					// dropdown applies to the next repriced line.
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
						// An empty or non-numeric price reads as 0, so clearing the field prices
						// the line at minus the discount.
						cUnitPrice = Convert.ToDecimal(webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value"));
					}
					catch
					{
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
					// The checkbox state is compared with the text "True" that true.ToString()
					// gives.
					bStaff = webBrowser1.Document.GetElementById("bStaff;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("checked") == true.ToString();

					switch(eTariffType)
					{
						case eTariffType_t.eFixed:
							// The staff percent is the share of the unit price that is charged,
							// not the amount taken off. For example, unit 200, percent 80 and
							// discount 10 give 200*80/100-10 = 150. The discount is taken off
							// after the staff factor.
							cPrice = (bStaff ? cUnitPrice * _cStaffDiscountPercent / 100 : cUnitPrice) - cDiscount;
							webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).SetAttribute("value", cPrice.ToString("N2"));
							break;
						case eTariffType_t.ePerDay:
						{
							// Days count both end dates of the whole list, so 3rd to 5th is 3
							// days. The result is (unit or staff price - discount) * days, e.g.
							// (100-10)*3 = 270.
							short iDays = Convert.ToInt16((_dtEnd - _dtStart).Days + 1);
							cPrice = (bStaff ? cUnitPrice * _cStaffDiscountPercent / 100 : cUnitPrice) - cDiscount;
							cPrice *= iDays;
							webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).SetAttribute("value", cPrice.ToString("N2"));
						}
							break;
						case eTariffType_t.ePerPersonPerDay:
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
							// Per-person pricing uses the bulk's own dates, not the list dates,
							// and ignores the staff flag. For example, unit 50, discount 5, 2
							// nights, 2 adults and 1 child give 45*2*3 = 270. Infants are not
							// counted.
							short iNights = Convert.ToInt16((oBulk.dtEnd - oBulk.dtStart).Days + 1);
							cPrice = cUnitPrice - cDiscount;
							cPrice *= iNights;
							cPrice *= (iAdults + iChilds);
							webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).SetAttribute("value", cPrice.ToString("N2"));
						}
							break;
					}
					// The night-price breakdown is updated before the totals so both reflect the
					// new price.
					SetbtNightPrice(iBulk, iLineIndex);
					SetTotals();
				}
					break;
				case "tbsAdults":
				case "tbsChilds":
				case "tbsInfants":
					iBulk = Convert.ToInt32(aId[1]);
					sValue = webBrowser1.Document.GetElementById(sId).GetAttribute("value");
					if(sValue.Length > 0)
					{
						iLineIndex = 0;
						e = webBrowser1.Document.GetElementById("lbl;" + iBulk.ToString() + ";" + iLineIndex.ToString());
						// A bulk count is copied onto at most 100 lines. Missing line ids are
						// skipped rather than ending the loop.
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
										bMngByBed = Convert.ToBoolean(dv[0]["bMngByBed"]);
									}
									catch{}

									// Bed-managed lines keep their own counts, since they hold one
									// person each. If the sub-item lookup fails, the line is
									// treated as not bed-managed and gets the bulk value.
									if (!bMngByBed)
									{
										eNew = webBrowser1.Document.GetElementById(aId[0].Replace("tbs", "ddl") + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
										eNew.SetAttribute("value", sValue);
										// Re-entering OnBlur with the line's ddl id runs the
										// per-line path, which normalizes counts and reprices that
										// line before the totals below.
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
						// The loop scans at least 300 lines and keeps going past 300 while
						// tbcDiscount elements are still found. A bulk value of "0" clears each
						// line's field instead of writing 0.
						for(iLineIndex = 0; iLineIndex < 300 || eNew != null; iLineIndex++)
						{
							eNew = webBrowser1.Document.GetElementById("tbcDiscount;" + iBulk.ToString() + ";" + iLineIndex.ToString());
							if(eNew != null)
							{
								eNew.SetAttribute("value", sValue=="0"? "": sValue);
								// The recursive call re-reads the field by id, so each line is
								// repriced from what was just written.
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
								// The value passed is not used by the price path, which reads the
								// field back from the page.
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
							// A bed-managed line holds one person. When adults plus children
							// exceed 1, an adult is kept if there is one, otherwise a child.
							// Infants are always reset to 0 on such lines.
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
						// The stored night-price breakdown carries guest counts per night. It is
						// rewritten with the normalized counts so it matches the line before
						// repricing. An empty or missing value leaves it untouched.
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

					// Repricing must come after the counts are normalized and the night breakdown
					// is rewritten, because both feed the line price.
					ResCalcLinePrice(iBulk, iLineIndex);
					SetTotals();
					break;
			}
		}



		public void On_Activate(string sId, string sName)
		{
			try
			{
				// English users always get the "en" input language, whatever name the page sent.
				if(_Token.eLang == eLang_t.eng)
				{
					sName = "en";
				}
				CMisc.InputLang(sName);

				string[] aId = sId.Split(Convert.ToChar(";"));
				HtmlElement eNew = webBrowser1.Document.GetElementById(aId[0] + ";" + (Convert.ToInt16(aId[1])+1).ToString());
			}
			catch(Exception e)
			{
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
			// Only digits and Enter are accepted. Any other key press is cancelled.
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
			// The size and position are saved as "width,height,left,top" under the form name plus
			// "Size".
			_mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
		}

		#endregion db


		/// <summary>
		/// Returns true when another line with the same sub-item, in a bulk whose stay overlaps the
		/// current bulk's, already has the room. Bulks are scanned until the next bulk has no line
		/// 0. With iRooms 0, lines are scanned until one is missing. Otherwise only the first
		/// iRooms lines of each bulk are scanned. The scan stops at the first match.
		/// </summary>
		public bool IsAlreadySelected(
			short iRooms, 
			int iSubItemId, 
			short iRoomId, 
			int iCurrBulk, 
			int iCurrLineIndex)
		{
			bool bRes = false;
			HtmlElement eBulk = webBrowser1.Document.GetElementById("BulkHeader;" + iCurrBulk.ToString());
			HtmlElement eSubItemId;

			DateTime dtRoomDateStart = Convert.ToDateTime(eBulk.GetAttribute("dtStart"));
			DateTime dtRoomDateCheckOut = Convert.ToDateTime(eBulk.GetAttribute("dtCheckOut"));
			DateTime dtRoomDateStart2;
			DateTime dtRoomDateCheckOut2;
			eSubItemId = webBrowser1.Document.GetElementById("ddlSubItemId;" + iCurrBulk.ToString() + ";" + iCurrLineIndex.ToString());
			int iBulk = 0;
			while(eSubItemId != null)
			{
				// The current line itself is not excluded. It matches its own room if its sub-item
				// is iSubItemId.
				for(int iLineIndex = 0; eSubItemId != null && !bRes && (iRooms == 0 || (iRooms > 0 && iLineIndex < iRooms)); iLineIndex++)
				{
					eSubItemId = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk.ToString() + ";" + iLineIndex.ToString());
					if(eSubItemId != null && eSubItemId.GetAttribute("value") == iSubItemId.ToString())
					{
						eBulk = webBrowser1.Document.GetElementById("BulkHeader;" + iBulk.ToString());
						dtRoomDateStart2 = Convert.ToDateTime(eBulk.GetAttribute("dtStart"));
						dtRoomDateCheckOut2 = Convert.ToDateTime(eBulk.GetAttribute("dtCheckOut"));
						if (CMisc.IsOverlapRanges_DateAndTime(dtRoomDateStart, dtRoomDateCheckOut, dtRoomDateStart2, dtRoomDateCheckOut2))
						{
							{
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

		/// <summary>
		/// Returns the peak number of other lines holding the sub-item on any single date in the
		/// current bulk's stay, not the sum over the stay. For example, if bulk A has 2 such lines
		/// and bulk B has 3 on different dates, the result is 3, not 5. The line at
		/// a_iBulk/a_iLineIndex is never counted. With no dates collected, the result is 0.
		/// </summary>
		public int CountHowManySelected(
			short iRooms, 
			int iSubItemId,
			int a_iBulk, int a_iLineIndex, bool bDorm)
		{
			int iRes = 0;
			HtmlElement eBulk = webBrowser1.Document.GetElementById("BulkHeader;" + a_iBulk.ToString());
			DateTime dtRoomDateStart = Convert.ToDateTime(eBulk.GetAttribute("dtStart"));
			DateTime dtRoomDateCheckOut = Convert.ToDateTime(eBulk.GetAttribute("dtCheckOut"));
			DateTime dtRoomDateStart2;
			DateTime dtRoomDateCheckOut2;
			CRoomingList_BulkLine oBulk;
			ArrayList lstDates = new ArrayList();
			int iLineIndex;

			for (int iBulk = 0; iBulk < _RoomingList.lstBulks.Count; iBulk++)
			{
				oBulk = _RoomingList.lstBulks[iBulk];
				// Candidate dates are bulk start and end dates that fall inside [start, checkout)
				// of the current bulk. Duplicates are kept once, so each date is counted once.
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
					// A bulk occupies a date from its start up to, but not including, its
					// checkout, so a checkout day is free for the next arrival.
					if (dtRoomDateCurr >= dtRoomDateStart2 && dtRoomDateCurr < dtRoomDateCheckOut2)
					{
						for (iLineIndex = 0; iLineIndex < oBulk.lstLines.Count; iLineIndex++)
						{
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
			return iMax;
		}

		public bool IsResComplex()
		{
			return false;
		}


		private void ResCalcLinePrice(int iBulk, int iLineIndex)
		{
			// Per-line repricing goes through the full overload with its flag off and the shared
			// dialog result.
			ResCalcLinePrice(iBulk, iLineIndex, false, ref _giDialogResult);
		}
	}
	#endregion RoomingListButtonHandler
}
