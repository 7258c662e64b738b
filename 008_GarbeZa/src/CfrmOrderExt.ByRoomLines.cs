/*
 * Builds the reservation's per-room lines from the order form's embedded HTML page, one room at a
 * time. For each room it reads inputs whose ids end in ";" plus the room's index on the page, and
 * takes guest counts and discount from the parent form's room model. It also takes cleanings and
 * bills from lists held in `_Params`, and fills night prices and meals through sibling methods.
 * When a previous reservation exists, each value is compared with the same line of
 * `_Params.PrevRes`, raising change levels on the line and on `_Params.NewRes`. The earliest room
 * start then becomes the reservation date.
 */
using System;
using System.Collections;
using System.Data;
using GarbeZa.MyClasses;
using EZdb;
using GalvaRix;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Forms;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using System.Data.SqlTypes;
using System.Linq;
using EldeTro;
using System.Xml.Serialization;
using WPF = System.Windows;
using CalvoNix;
namespace GarbeZa{
	public partial class CfrmOrderExt
	{

		/// <summary>
		/// Appends one `CSubItem` per room to `_Params.NewRes.lstSubItems` without clearing that
		/// list first. It returns true on success. On any exception that escapes the inner
		/// handlers, it logs the error and returns false, and lines added before the failure stay
		/// in the list.
		/// </summary>
		public bool FillByForm_ResLines_ByRoom()
		{

			CSubItem SubItem;
			bool bValue;
			string sValue;
			HtmlElement element;
			// The parameter text must equal "True" exactly, since the comparison is
			// case-sensitive. It enables the single-room lookup further down.
			bool bPropertyManagement = (_mdb.GetParam(_Params.ResItem.iItemId, "bPropertyManagement")) == true.ToString();
			bool bReturn = true;
			try {
				int MaxActiveDays = _Params.NewRes.iActiveDays;
				// Sentinel start far in the future, lowered to the earliest room start. The check
				// after the loop against year 2500 detects whether any room replaced it.
				System.DateTime minStart = Convert.ToDateTime("01/01/3000");
				// `iResRoom` counts reservation lines produced, while `iReturnedElement` is the
				// room's index on the page; they can drift apart when page rows are missing.
				int iResRoom = 0;
				int iReturnedElement = 0;
				while (iResRoom < _Params.NewRes.iRooms) {
					element = webBrowser1.Document.GetElementById("ddlSubItems;" + iReturnedElement);
					while (element == null) {
						iReturnedElement = iReturnedElement + 1;
						element = webBrowser1.Document.GetElementById("ddlSubItems;" + iReturnedElement);
					}
					// The GUI room model is indexed by page index, not by reservation line, so it
					// stays aligned with the skipped rows.
					CGui_Room Room = ((frmOrder)_FrmParent).FrmGui.Rooms[iReturnedElement];

					SubItem = new CSubItem();

					//----------
					SubItem.iResLineId = Convert.ToInt16(iResRoom);

					// Change types are accumulated by addition. Insert mode starts the line at 8,
					// and later differences add 8, 4, 2 or 1 on top.
					if (_Params.frmMode == FormMode_t.InsertMode) {
						SubItem.iChangeType += 8;
					}

					if (_Params.PrevRes != null) {
						// Every comparison with the previous reservation is guarded so it only
						// runs when this position existed both in the previous room count and in
						// its line list. Rooms beyond that are handled by the sub-item check
						// below.
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							if (SubItem.iResLineId != _Params.PrevRes.lstSubItems[iResRoom].iResLineId) {
								SubItem.iChangeLevel = 1;
								SubItem.iChangeType += 4;
								_Params.NewRes.iChangeLevel = 1;
							}
						}
					}
					//----------
					sValue = webBrowser1.Document.GetElementById("ddlSubItems;" + iReturnedElement).GetAttribute("iLineId");

					try {
						// A missing line id attribute is treated as 0, which marks the line as new
						// with change level 2.
						if (sValue == "") {
							sValue = "0";
						}
						// The stored line id is kept only when editing an existing reservation. A
						// brand-new reservation always gets 0 and is therefore flagged as a new
						// line.
						if (_Params.PrevRes != null) {
							SubItem.iLineId = Convert.ToInt32(sValue);
						} else {
							SubItem.iLineId = 0;
						}
						if (SubItem.iLineId == 0) {
							SubItem.iChangeLevel = 2;
						}

					} catch (Exception ex) {
						sValue = "0";
						SubItem.iLineId = Convert.ToInt32(sValue);
						SubItem.iChangeLevel = 2;
					}


					//----------
					sValue = webBrowser1.Document.GetElementById("ddlRoomStatus;" + iReturnedElement).GetAttribute("value");

					try {
						// A status that fails to parse leaves `iRoomStatus` at the value
						// `CSubItem` was constructed with.
						SubItem.iRoomStatus = Convert.ToInt16(sValue);
					} catch (Exception ex) {
					}
					if (_Params.PrevRes != null) {
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							if (SubItem.iRoomStatus != _Params.PrevRes.lstSubItems[iResRoom].iRoomStatus) {
								// Plain assignments like this one overwrite whatever level was set
								// earlier. Checks that test `iChangeLevel == 0` first only raise
								// it from zero, so the final level depends on the order of the
								// checks.
								SubItem.iChangeLevel = 1;
								SubItem.iChangeType += 4;
								_Params.NewRes.iChangeLevel = 1;
							}
						}
					}
					//----------
					SubItem.iSubItemId = Room.iSubItemId;
					if (_Params.PrevRes != null) {
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							if (SubItem.iSubItemId != _Params.PrevRes.lstSubItems[iResRoom].iSubItemId) {
								SubItem.iChangeLevel = 2;
								SubItem.iChangeType++;
								_Params.NewRes.iChangeLevel = 1;
								_Params.NewRes.bDatesChanged = true;// New
							}
						} else if (iResRoom >= _Params.PrevRes.iRooms) {
							SubItem.iChangeLevel = 2;
							SubItem.iChangeType++;
							_Params.NewRes.iChangeLevel = 1;
							_Params.NewRes.bDatesChanged = true;// New
						}
					}
					//----------
					element = webBrowser1.Document.GetElementById("tbsdtStart;" + iReturnedElement);
					// When per-room date inputs are present, the start, nights and times come from
					// this room's fields. Otherwise the order date, the reservation's night count
					// and shared time fields are used.
					if (element != null) {
						sValue = webBrowser1.Document.GetElementById("tbsdtStart;" + iReturnedElement).GetAttribute("value");
						SubItem.dtStart = Convert.ToDateTime(sValue);
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								// Dates are compared as short date strings, so a difference only
								// in time of day is not a change.
								if (SubItem.dtStart.ToShortDateString() != _Params.PrevRes.lstSubItems[iResRoom].dtStart.ToShortDateString()) {
									SubItem.iChangeLevel = 2;
									_Params.NewRes.iChangeLevel = 1;
									SubItem.iChangeType += 8;
									_Params.NewRes.bDatesChanged = true;//New
								}
							}
						}
						sValue = webBrowser1.Document.GetElementById("ddlNights;" + iReturnedElement).GetAttribute("value");

						int iNights = Convert.ToInt32(sValue);
						// The end is the last night, not the checkout day. A start on the 10th
						// with 3 nights gives an end on the 12th.
						SubItem.dtEnd = SubItem.dtStart.AddDays(iNights - 1);
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								// When start and end both differ, the line's change type grows by
								// 16 through the two additions of 8.
								if (SubItem.dtEnd.ToShortDateString() != _Params.PrevRes.lstSubItems[iResRoom].dtEnd.ToShortDateString()) {
									SubItem.iChangeLevel = 2;
									_Params.NewRes.iChangeLevel = 1;
									SubItem.iChangeType += 8;
									_Params.NewRes.bDatesChanged = true;//New
								}
							}
						}
						element = webBrowser1.Document.GetElementById("tbsCheckInTime;" + iReturnedElement);
						sValue = element.GetAttribute("value");
						SubItem.sCheckInTime = sValue;
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								if (SubItem.sCheckInTime != _Params.PrevRes.lstSubItems[iResRoom].sCheckInTime) {
									SubItem.iChangeLevel = 1;
									_Params.NewRes.iChangeLevel = 1;
								}
							}
						}
						element = webBrowser1.Document.GetElementById("tbsCheckOutTime;" + iReturnedElement);
						sValue = element.GetAttribute("value");
						SubItem.sCheckOutTime = sValue;
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								if (SubItem.sCheckOutTime != _Params.PrevRes.lstSubItems[iResRoom].sCheckOutTime) {
									SubItem.iChangeLevel = 1;
									_Params.NewRes.iChangeLevel = 1;
								}
							}
						}
					} else {
						// Without per-room date fields, every room starts on the order date.
						SubItem.dtStart = _Params.cdtOrder.dtDate;
						SubItem.dtEnd = SubItem.dtStart.AddDays(_Params.NewRes.iNights - 1);
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								if (SubItem.dtStart.ToShortDateString() != _Params.PrevRes.lstSubItems[iResRoom].dtStart.ToShortDateString()) {
									SubItem.iChangeLevel = 2;
									_Params.NewRes.iChangeLevel = 1;
									SubItem.iChangeType += 8;
									_Params.NewRes.bDatesChanged = true;//New
								}
							}
						}
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								if (SubItem.dtEnd.ToShortDateString() != _Params.PrevRes.lstSubItems[iResRoom].dtEnd.ToShortDateString()) {
									SubItem.iChangeLevel = 2;
									_Params.NewRes.iChangeLevel = 1;
									SubItem.iChangeType += 8;
									_Params.NewRes.bDatesChanged = true;//New
								}
							}
						}
						// Check-in and check-out times come from single ids without the room
						// suffix, so every room gets the same values.
						element = webBrowser1.Document.GetElementById("tbsCheckInTime");
						sValue = element.GetAttribute("value");
						SubItem.sCheckInTime = sValue;
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								if (SubItem.sCheckInTime != _Params.PrevRes.lstSubItems[iResRoom].sCheckInTime) {
									SubItem.iChangeLevel = 1;
									_Params.NewRes.iChangeLevel = 1;
								}
							}
						}
						element = webBrowser1.Document.GetElementById("tbsCheckOutTime");
						sValue = element.GetAttribute("value");
						SubItem.sCheckOutTime = sValue;
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								if (SubItem.sCheckOutTime != _Params.PrevRes.lstSubItems[iResRoom].sCheckOutTime) {
									SubItem.iChangeLevel = 1;
									_Params.NewRes.iChangeLevel = 1;
								}
							}
						}
					}

					// Tracks the earliest start across rooms for the reservation date set after
					// the loop.
					if (SubItem.dtStart < minStart) {
						minStart = SubItem.dtStart;
					}
					//----------
					SubItem.iAdults = Room.iAdults;
					SubItem.iChilds = Room.iChilds;
					SubItem.iInfants = Room.iInfants;
					if (_Params.PrevRes != null) {
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							if (SubItem.iAdults != _Params.PrevRes.lstSubItems[iResRoom].iAdults) {
								SubItem.iChangeLevel = 2;
								_Params.NewRes.iChangeLevel = 1;
							}
						}
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							if (SubItem.iChilds != _Params.PrevRes.lstSubItems[iResRoom].iChilds) {
								SubItem.iChangeLevel = 2;
								_Params.NewRes.iChangeLevel = 1;
							}
						}
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							if (SubItem.iInfants != _Params.PrevRes.lstSubItems[iResRoom].iInfants) {
								SubItem.iChangeLevel = 2;
								_Params.NewRes.iChangeLevel = 1;
							}
						}
					}

					element = webBrowser1.Document.GetElementById("tbsSubItemRemark;" + iReturnedElement);
					if (element != null) {
						sValue = webBrowser1.Document.GetElementById("tbsSubItemRemark;" + iReturnedElement).GetAttribute("value");
						try {
							// Remarks are cut to 100 characters. A null attribute makes the length
							// check throw, and the handler stores an empty remark instead.
							if (sValue.Length > 100) {
								sValue = sValue.Substring(0, 100);
							}
							SubItem.sRemark = sValue;
						} catch (Exception ex) {
							sValue = "";
							SubItem.sRemark = sValue;
						}
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								if (SubItem.sRemark != _Params.PrevRes.lstSubItems[iResRoom].sRemark) {
									// Remark and operation-remark differences only raise a zero
									// level to 1, keeping any level 2 set by earlier checks.
									if (SubItem.iChangeLevel == 0) {
										SubItem.iChangeLevel = 1;
									}
									_Params.NewRes.iChangeLevel = 1;
								}
							}
						}
					}

					element = webBrowser1.Document.GetElementById("btEdtOperationRemark;" + iReturnedElement);
					if (element != null) {
						// The operation remark is held in a custom attribute of the edit button,
						// not in an input value, and gets the same 100-character limit.
						sValue = element.GetAttribute("sRemark");
						try {
							if (sValue.Length > 100) {
								sValue = sValue.Substring(0, 100);
							}
							SubItem.sOperationRemark = sValue;
						} catch (Exception ex) {
							sValue = "";
							SubItem.sOperationRemark = sValue;
						}
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								if (SubItem.sOperationRemark != _Params.PrevRes.lstSubItems[iResRoom].sOperationRemark) {
									if (SubItem.iChangeLevel == 0) {
										SubItem.iChangeLevel = 1;
									}
									_Params.NewRes.iChangeLevel = 1;
								}
							}
						}
					}
					//----------
					sValue = webBrowser1.Document.GetElementById("ddlRoomName;" + iReturnedElement).GetAttribute("value");
					try {

						// An empty room selection means no specific room (0), as does a value that
						// cannot be parsed.
						if (sValue.Length > 0) {
							SubItem.iRoomId = Convert.ToInt16(sValue);
						} else {
							SubItem.iRoomId = Convert.ToInt16(0);
						}
					} catch (Exception ex) {
						SubItem.iRoomId = 0;
					}
					// With property management and no room chosen, the room is picked
					// automatically only when the sub-item's room-name rows have equal minimum and
					// maximum id, meaning a single room id. With no rows, the conversion of the
					// null aggregate throws and the id stays 0.
					if (SubItem.iRoomId == 0 & bPropertyManagement) {
						string sSql = "select min(iRoomId), max(iRoomId) from tblSIRoomsNames where iSubItemId = " + SubItem.iSubItemId;
						DataSet dsRooms = _mdb.ds(sSql);
						try {
							if (Convert.ToInt16(dsRooms.Tables[0].Rows[0][0]) == Convert.ToInt16(dsRooms.Tables[0].Rows[0][1])) {
								SubItem.iRoomId = Convert.ToInt16(dsRooms.Tables[0].Rows[0][0]);
							}
						} catch (Exception ex) {
							SubItem.iRoomId = 0;
						}
					}
					if (_Params.PrevRes != null) {
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							// A room change adds 2 to the change type and raises the level to 1
							// only if it is still zero.
							if (SubItem.iRoomId != _Params.PrevRes.lstSubItems[iResRoom].iRoomId) {
								if (SubItem.iChangeLevel == 0) {
									SubItem.iChangeLevel = 1;
								}
								SubItem.iChangeType += 2;
								_Params.NewRes.iChangeLevel = 1;
							}
						}
					}
					//----------
					if (SubItem.iRoomId > 0) {
						sValue = webBrowser1.Document.GetElementById("bBlock;" + iReturnedElement).GetAttribute("checked");
						SubItem.bBlock = sValue == true.ToString();
					}
					if (_Params.PrevRes != null) {
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							if (SubItem.bBlock != _Params.PrevRes.lstSubItems[iResRoom].bBlock) {
								if (SubItem.iChangeLevel == 0) {
									SubItem.iChangeLevel = 1;
								}
								SubItem.iChangeType += 2;
								_Params.NewRes.iChangeLevel = 1;
							}
						}
					}
					//----------
					element = webBrowser1.Document.GetElementById("cPrice;" + iReturnedElement);
					sValue = element.GetAttribute("value");
					try {

						if (sValue == "") {
							sValue = "0";
						}
						// The stored price is net of the commission attribute: a shown price of
						// 500 with a commission of 50 is stored as 450. If the commission
						// attribute cannot be parsed, the commission keeps its previous value.
						SubItem.cPrice = Convert.ToDecimal(sValue);
						try {
							SubItem.cMidaliaCommission = Convert.ToDecimal(element.GetAttribute("cMidaliaCommission"));
						} catch (Exception ex) {

						}
						if (SubItem.cMidaliaCommission != 0)
							SubItem.cPrice = SubItem.cPrice - SubItem.cMidaliaCommission;
					} catch (Exception ex) {
						// Any failure reading the price stores 0.
						sValue = "0";
						SubItem.cPrice = Convert.ToDecimal(sValue);
					}
					if (_Params.PrevRes != null) {
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							if (SubItem.cPrice != _Params.PrevRes.lstSubItems[iResRoom].cPrice) {
								SubItem.iChangeLevel = 2;
								_Params.NewRes.iChangeLevel = 1;
							}
						}
					}
					//----------
					sValue = webBrowser1.Document.GetElementById("cPrice;" + iReturnedElement).GetAttribute("name");
					// Whether the line is paid is carried in the name attribute of the price
					// input.
					if (sValue == "bPaid") {
						SubItem.bPaid = true;
					} else {
						SubItem.bPaid = false;
					}
	        //----------
            element = webBrowser1.Document.GetElementById("chkCoupon;" + iReturnedElement);
 if (element != null) {
 				        bValue = Convert.ToBoolean(element.GetAttribute("checked"));

					// The coupon flag is only taken when the checkbox exists. Otherwise the line
					// keeps the flag it was constructed with, which is still compared below.
					if (SubItem.bCoupon != bValue) {
	                SubItem.bCoupon = bValue;
	            }

            }
			        if (_Params.PrevRes != null) {
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							if (SubItem.bCoupon != _Params.PrevRes.lstSubItems[iResRoom].bCoupon) {
								SubItem.iChangeLevel = 2;
								_Params.NewRes.iChangeLevel = 1;
							}
						}
					}
					////----------
					SubItem.lstCoupons.Clear();
	        Int16 iCouponId = 0;
	        Int16 iCouponItemId = 0;
	        ////----------
	        element = webBrowser1.Document.GetElementById("ddliCouponId;" + iReturnedElement + ";0");
					{
						// Coupon rows are read at indexes 0, 1, 2… until the first index with no
						// dropdown.
						int index = 0;
						while (element != null) {
							element = webBrowser1.Document.GetElementById("ddliCouponId;" + iReturnedElement + ";" + index);
							if (element != null) {
								// Each dropdown value holds the coupon item id and the coupon id
								// separated by "~". Any parse failure zeroes both, and such rows
								// are skipped.
								string[] Item = element.GetAttribute("value").Split(Convert.ToChar("~"));
								try {
									iCouponItemId = Convert.ToInt16(Item[0]);
									iCouponId = Convert.ToInt16(Item[1]);
								} catch {
									iCouponItemId = 0;
									iCouponId = 0;
								}
								// Skipped rows still advance the index, so a coupon's line id is
								// its row index on the page, not its position in the list.
								if (iCouponId > 0) {
									var Coupon = new CCoupon();
									Coupon.iReservationLineId = SubItem.iLineId;
									Coupon.iLineId = Convert.ToInt16(index);
									Coupon.iCouponItemId = iCouponItemId;
									Coupon.iCouponId = iCouponId;
									element = webBrowser1.Document.GetElementById("tbsCouponNo;" + iReturnedElement + ";" + index);
									string sCouponNo = element.GetAttribute("value");
									Coupon.sCouponNo = sCouponNo;
									// The coupon value defaults to 0 when its input is missing or
									// not a number.
									Coupon.cValue = 0;
									try {
										element = webBrowser1.Document.GetElementById("tbcCouponValue;" + iReturnedElement + ";" + index);
										Coupon.cValue = Convert.ToDecimal(element.GetAttribute("value"));
									} catch {
									}
								SubItem.lstCoupons.Add(Coupon);
								}
							}
							index++;
						}
						if (_Params.PrevRes != null)
						{
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count)
							{
								// Coupon lists are compared as a whole by the helper, and a
								// difference only raises a zero level to 1.
								if (!CMisc.bIsSameCouponList(SubItem.lstCoupons, _Params.PrevRes.lstSubItems[iResRoom].lstCoupons))
								{
									if (SubItem.iChangeLevel == 0) {
										SubItem.iChangeLevel = 1;
									}
									_Params.NewRes.iChangeLevel = 1;
								}
							}
						}
						
	        ////----------
	        sValue = webBrowser1.Document.GetElementById("cUnitPrice;" + iReturnedElement).GetAttribute("value");
					try {
						if (sValue == "") {
							sValue = "0";
						}
						// An empty or unparsable unit price is stored as 0. Unit price differences
						// set level 2.
						SubItem.cUnitPrice = Convert.ToDecimal(sValue);

					} catch (Exception ex) {
						sValue = "0";
						SubItem.cUnitPrice = Convert.ToDecimal(sValue);
					}
					if (_Params.PrevRes != null) {
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							if (SubItem.cUnitPrice != _Params.PrevRes.lstSubItems[iResRoom].cUnitPrice) {
								SubItem.iChangeLevel = 2;
								_Params.NewRes.iChangeLevel = 1;
							}
						}
					}
					//----------
					SubItem.cDiscount = Room.cDiscount;
					if (_Params.PrevRes != null) {
						if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
							if (SubItem.cDiscount != _Params.PrevRes.lstSubItems[iResRoom].cDiscount) {
								SubItem.iChangeLevel = 2;
								_Params.NewRes.iChangeLevel = 1;
							}
						}
					}
					//----------
					if (_Params.frmResMode == EldeTro.FormResMode_t.ByRoom) {
						element = webBrowser1.Document.GetElementById("btInsEdtClient;" + iReturnedElement);
						try {
							// The client button's name attribute holds the client id. Empty or
							// unparsable means no client (0).
							if (element.GetAttribute("name") == "") {
								SubItem.iClientId = 0;
							} else {
								SubItem.iClientId = Convert.ToInt32(element.GetAttribute("name"));
							}
						} catch (Exception ex) {
							SubItem.iClientId = 0;
						}
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								if (SubItem.iClientId != _Params.PrevRes.lstSubItems[iResRoom].iClientId) {
									SubItem.iChangeLevel = 2;
									_Params.NewRes.iChangeLevel = 1;
								}
							}
						}
						// Extra client buttons are suffixed ";1", ";2"… and read until one is
						// missing. The first positive id fills an empty main client; later ones go
						// to the extra list.
						int iIndex = 1;
						element = webBrowser1.Document.GetElementById("btInsEdtClient;" + iReturnedElement + ";" + iIndex);
						while (element != null) {
							int iClientId = 0;
							try {
								if (element.GetAttribute("name") == "") {
									iClientId = 0;
								} else {
									iClientId = Convert.ToInt32(element.GetAttribute("name"));
								}
							} catch (Exception ex) {
							}
							if (iClientId > 0) {
								if (SubItem.iClientId == 0) {
									SubItem.iClientId = iClientId;
								} else {
									SubItem.lstClientIds.Add(iClientId);
								}
							}
							iIndex++;
							element = webBrowser1.Document.GetElementById("btInsEdtClient;" + iReturnedElement + ";" + iIndex);
						}

						if (_Params.PrevRes != null) {
							// When the previous line had extra clients and none remain, a 0
							// placeholder is added. This makes the comparison below see a
							// difference, for example a previous list of {57} against {0}.
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count && _Params.PrevRes.lstSubItems[iResRoom].lstClientIds.Count > 0 && SubItem.lstClientIds.Count == 0) {
								SubItem.lstClientIds.Add(0);
							}
							// Client lists are compared only when nothing else has changed yet:
							// first by count, then entry by entry, with any failed comparison
							// ignored.
							if (SubItem.iChangeLevel == 0) {
								if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
									if (SubItem.lstClientIds.Count != _Params.PrevRes.lstSubItems[iResRoom].lstClientIds.Count) {
										SubItem.iChangeLevel = 2;
										_Params.NewRes.iChangeLevel = 1;
									}

									if (SubItem.iChangeLevel == 0) {
										for (int l = 0; l <= _Params.PrevRes.lstSubItems[iResRoom].lstClientIds.Count - 1; l++) {
											try {
												if (Convert.ToInt32(_Params.PrevRes.lstSubItems[iResRoom].lstClientIds[l]) != Convert.ToInt32(SubItem.lstClientIds[l]) && SubItem.iChangeLevel == 0) {
													SubItem.iChangeLevel = 2;
													_Params.NewRes.iChangeLevel = 1;
												}
											} catch {
											}
										}
									}
								}
							}
						}
					}

						//----------
						if (iReturnedElement < _Params.aResLines_Cleanings.Count) {
							SubItem.lstCleanings = (ArrayList)_Params.aResLines_Cleanings[iReturnedElement];
						}
						for (int l = 0; SubItem.lstCleanings != null && l < SubItem.lstCleanings.Count; l++) {
							// Each attached cleaning or bill whose room differs from the line's
							// room is retargeted and given level 1.
							if (((EldeTro.BCCleaningLine)((EZdb.CCleaningLine)SubItem.lstCleanings[l])).iRoomId != SubItem.iRoomId) {
								((EldeTro.BCCleaningLine)((EZdb.CCleaningLine)SubItem.lstCleanings[l])).iRoomId = SubItem.iRoomId;
								((EldeTro.BCCleaningLine)((EZdb.CCleaningLine)SubItem.lstCleanings[l])).iChangeLevel = 1;
							}
						}
						//----------
						if (iReturnedElement < _Params.aResLines_Bills.Count) {
							SubItem.lstBills = (ArrayList)_Params.aResLines_Bills[iReturnedElement];
						}
						for (int l = 0; SubItem.lstBills != null && l < SubItem.lstBills.Count; l++) {
							if (((EldeTro.BCOrderBillLine)((EZdb.COrderBillLine)SubItem.lstBills[l])).iRoomId != SubItem.iRoomId) {
								((EldeTro.BCOrderBillLine)((EZdb.COrderBillLine)SubItem.lstBills[l])).iRoomId = SubItem.iRoomId;
								((EldeTro.BCOrderBillLine)((EZdb.COrderBillLine)SubItem.lstBills[l])).iChangeLevel = 1;
							}
						}
						//----------
						SubItem.eBoardBase = (eBoardBase_t)_Params.NewRes.iBoardBase;
						
						element = webBrowser1.Document.GetElementById("ddliBoardBase;" + iReturnedElement);
						try {
							SubItem.eBoardBase = (eBoardBase_t)(Convert.ToInt32(element.GetAttribute("value")));
						} catch {
						}
						// A board base equal to the form-level value is stored as
						// `NotSet_ByPriceLevel`, so only differing values are kept on the line.
						if (SubItem.eBoardBase == _Params.eBoardBase) {
							SubItem.eBoardBase = EldeTro.eBoardBase_t.NotSet_ByPriceLevel;
						}

						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								if (SubItem.eBoardBase != _Params.PrevRes.lstSubItems[iResRoom].eBoardBase) {
									if (SubItem.iChangeLevel == 0) {
										SubItem.iChangeLevel = 1;
									}
									SubItem.iChangeType += 4;
									_Params.NewRes.iChangeLevel = 1;
								}
							}
						}
						//----------
						element = webBrowser1.Document.GetElementById("btSeats;" + iReturnedElement);
						try {
							SubItem.sSeats = element.GetAttribute("sSeats");
							// Seats equal to the reservation's seats are blanked on the line.
							if (SubItem.sSeats == _Params.NewRes.sSeats) {
								SubItem.sSeats = "";
							}
							// For a single-room reservation, or when the reservation has no seats
							// yet, the room's non-empty seats move up to the reservation and are
							// cleared from the line. For example, one room with seats "A1" ends
							// with the reservation holding "A1" and the line "".
							if (_Params.NewRes.iRooms == 1 || string.IsNullOrEmpty(_Params.NewRes.sSeats)) {
								if (SubItem.sSeats.Length > 0) {
									_Params.NewRes.sSeats = SubItem.sSeats;
									if (SubItem.sSeats == _Params.NewRes.sSeats) {
										SubItem.sSeats = "";
									}
								}
							}
							if (_Params.PrevRes != null) {
								if (_Params.NewRes.sSeats != _Params.PrevRes.sSeats) {
									_Params.NewRes.iChangeLevel = 1;
								}
							}
						} catch (Exception ex) {
						}
						if (_Params.PrevRes != null) {
							if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
								if (SubItem.sSeats != _Params.PrevRes.lstSubItems[iResRoom].sSeats) {
									if (SubItem.iChangeLevel == 0) {
										SubItem.iChangeLevel = 1;
									}
									_Params.NewRes.iChangeLevel = 1;
								}
							}
						}

						// PricesList-----------------------------------------------------
						this.FillByForm_ResNightPrice(_Params.NewRes.eTariffType, SubItem, iReturnedElement, iResRoom);

						try {
							if (_Params.PrevRes != null) {
								if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
									// Price lists are compared through their string forms. Any
									// exception during the comparison is swallowed, leaving the
									// levels unchanged.
									if (SubItem.ResNightPriceList != null && SubItem.ResNightPriceList.ToString().Length > 10 && _Params.PrevRes.lstSubItems[iResRoom].ResNightPriceList == null || (SubItem.ResNightPriceList != null & _Params.PrevRes.lstSubItems[iResRoom] != null && (SubItem.ResNightPriceList.ToString() != _Params.PrevRes.lstSubItems[iResRoom].ResNightPriceList.ToString()))) {
										if (SubItem.iChangeLevel == 0) {
											SubItem.iChangeLevel = 2;
											_Params.NewRes.iChangeLevel = 1;
										}
									}
								}
							}
						} catch (System.Exception ex) {
						}
						// PricesList-----------------------------------------------------

						// PricesList-----------------------------------------------------
						this.FillByForm_MealsPlan(SubItem, iReturnedElement, iResRoom);
						try {
							if (_Params.PrevRes != null) {
								if (iResRoom < _Params.PrevRes.iRooms && iResRoom < _Params.PrevRes.lstSubItems.Count) {
									if (SubItem.MealsPlan != null && SubItem.MealsPlan.ToString().Length > 10 && _Params.PrevRes.lstSubItems[iResRoom].MealsPlan == null || (SubItem.MealsPlan != null & _Params.PrevRes.lstSubItems[iResRoom].MealsPlan != null && (SubItem.MealsPlan.ToString() != _Params.PrevRes.lstSubItems[iResRoom].MealsPlan.ToString()))) {
										if (SubItem.iChangeLevel == 0) {
											if (SubItem.iChangeLevel == 0) {
												SubItem.iChangeLevel = 1;
											}
											_Params.NewRes.iChangeLevel = 1;
										}
									}
								}
							}
						} catch (System.Exception ex) {
						}
						// PricesList-----------------------------------------------------
						_Params.NewRes.lstSubItems.Add(SubItem);
						iResRoom = iResRoom + 1;
						iReturnedElement = iReturnedElement + 1;
					}
				}
				// The reservation date is set only if some room lowered the sentinel. A difference
				// from the previous date sets the reservation level to 2, not 1.
				if (minStart < Convert.ToDateTime("01/01/2500")) {
					CDateTime CDate = new CDateTime();
					CDate.SetDate(minStart);
					_Params.NewRes.sDate = CDate.sDate;
					if (_Params.PrevRes != null) {
						if (_Params.NewRes.sDate != _Params.PrevRes.sDate) {
							_Params.NewRes.iChangeLevel = 2;
						}
					}
				}
			} catch (System.Exception ex) {
				// Any exception not handled inside the loop aborts the remaining rooms, and the
				// failure is returned to the caller.
				bReturn = false;
				CLogger.LogErr("FillByForm_ResLines_ByRoom", ex);

			}
			return bReturn;
		}//FillByForm_ResLines_ByRoom

	}//CfrmOrderExt
}
