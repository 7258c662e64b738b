/*
 * Handles click and double-click callbacks from the rooming-list HTML page shown in webBrowser1,
 * where each control id has the form "type;index;index" and is split on ';'. Each dropdown's
 * "name" attribute holds either its last accepted value or the marker "NeedFill". Clicking a
 * NeedFill dropdown fills its options through the page's AddOption script, using availability
 * loaded into _SIs_Rooms, and then flags the other dropdowns of that kind as NeedFill so they are
 * rebuilt against the new selection. A changed value on a filled dropdown goes to ddl_Change
 * instead. Double clicks on filter controls clear the matching filter on _RoomingList and redraw
 * with RefreshGui.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;

using EZMisc;
using EldeTro;
using CalvoNix;

namespace GarbeZa.Forms
{
	public partial class RoomingList: System.Windows.Forms.Form {
		#region Javascript

		/// <summary>
		/// Called from the page's script with the id of the clicked dropdown. It compares the
		/// current "value" with the stored "name" to decide whether anything changed, then either
		/// fills the options or forwards the change. Any exception in the body is logged with the
		/// id and not rethrown.
		/// </summary>
		public void ddl_Click(String sId)
		{
			int iSubItemId;
			int iSubItemId_Old, iRoomIndex_Old, iLineIndex_Old;
			// Total line count over all bulks, used as the search bound by IsAlreadySelected and
			// CountHowManySelected; for bulks with 2 and 3 lines it is 5.
			Int16 iLinesCount = 0;
			for (int x = 0; x < _RoomingList.lstBulks.Count; x++)
			{
				iLinesCount += Convert.ToInt16(_RoomingList.lstBulks[x].lstLines.Count);
			}
			try
			{

				HtmlElement elIn = webBrowser1.Document.GetElementById(sId);
				String sValue = elIn.GetAttribute("value");
				// The "name" attribute holds the previously accepted value, so a click that leaves
				// the selection unchanged does nothing.
				String sValue_Old = elIn.GetAttribute("name");

				String[] Obs = sId.Split(Convert.ToChar(";"));

				String sEl_IdType = Obs[0];
				switch (sEl_IdType)
				{
					case "ddlRoomId":
						{

							if (sValue != sValue_Old)
							{
								// "NeedFill" means the option list is stale and must be rebuilt
								// before the user picks from it.
								if (sValue_Old == "NeedFill")
								{
									this.Cursor = new System.Windows.Forms.Cursor(Cursor.Current.Handle);
									Point p = Cursor.Position;
									Loading wait = null;
									// The loading popup is shown at the cursor only when
									// _FalseAlarm is off; the short sleep gives it time to appear
									// before the blocking work.
									if (!_FalseAlarm.IsOn)
									{
										wait = new Loading(_Token,_mdb, p.X - 5, p.Y - 5);
										wait.Show();
										System.Threading.Thread.Sleep(150);
									}
									try
									{
										// For this id, Obs[1] is the line index and Obs[2] the
										// room index; the room type chosen at the same position
										// decides which rooms can be offered.
										iLineIndex_Old = Convert.ToInt32(Obs[1]);
										iRoomIndex_Old = Convert.ToInt32(Obs[2]);
										elIn = webBrowser1.Document.GetElementById("ddlSubItemId;" + iLineIndex_Old.ToString() + ";" + iRoomIndex_Old.ToString());
										try
										{

											iSubItemId = Convert.ToInt32(elIn.GetAttribute("value"));
										}
										catch
										{
											iSubItemId = 0;
										}

										// A room type of 0, or an unreadable value, leaves only a
										// blank option with value 0.
										if (iSubItemId > 0)
										{
											HtmlElement el_BulkHeader = webBrowser1.Document.GetElementById("BulkHeader;" + iLineIndex_Old.ToString());
											DateTime dtStart = Convert.ToDateTime(el_BulkHeader.GetAttribute("dtStart"));
											DateTime dtCheckOut = Convert.ToDateTime(el_BulkHeader.GetAttribute("dtCheckOut"));
											// Availability is reloaded for the bulk's dates read
											// from its header element; a header date at midnight
											// becomes 15:00 on the start day and 11:00 on the
											// check-out day.
											_SIs_Rooms.Fill(eOrderLineType_t.Reservation,_iOrderId, dtStart.AddHours(15), dtCheckOut.AddHours(11),_iActiveDays);
											elIn = webBrowser1.Document.GetElementById("ddlRoomId;" + iLineIndex_Old.ToString() +
												";" + iRoomIndex_Old.ToString());

											// The first option is always the translated "Choose"
											// entry with value 0.
											webBrowser1.Document.InvokeScript("AddOption", new string[] { elIn.Id.ToString(), _mdb.Translate("Choose",_Token.eLang), "0" });
											CSubItem subItem = _SIs_Rooms.GetSubItem(iSubItemId);
											for (int x = 0; x < subItem.lstRooms.Count; x++)
											{
												if (subItem.lstRooms[x].bVacancy)
												{
													// A vacant room is offered only if no other line or
													// room slot already holds it, so the same room
													// cannot be picked twice.
													if (!IsAlreadySelected(iLinesCount, subItem.iSubItemId,subItem.lstRooms[x].iRoomId, iLineIndex_Old,
														iRoomIndex_Old))
													{
														webBrowser1.Document.InvokeScript("AddOption", new string[] { elIn.Id.ToString(),
										subItem.lstRooms[x].sRoomName.ToString(), subItem.lstRooms[x].iRoomId.ToString() });
													}
												}

											}
										}
										else
										{
											elIn = webBrowser1.Document.GetElementById("ddlRoomId;" + iLineIndex_Old.ToString() + ";" + iRoomIndex_Old.ToString());
											webBrowser1.Document.InvokeScript("AddOption", new string[] { elIn.Id.ToString(), "", "0" });
										}

										try
										{
											// The clicked value is put back after the options are
											// rebuilt.
											elIn.SetAttribute("value", sValue);
											// If that value is not among the new options the
											// select reads back empty, so "0" is stored as the
											// accepted value instead.
											if (elIn.GetAttribute("value") == "")
												sValue = "0";
											elIn.SetAttribute("name", sValue);
										}
										catch (Exception exSet)
										{
											CLogger.LogErr("el.SetAttribute(value, sValue); " + sValue, exSet);
										}

										// Walks every ddlRoomId element by line and room index;
										// the inner loop ends at the first missing room index.
										elIn = webBrowser1.Document.GetElementById("ddlRoomId;0;0");
										for (int iLineIndex = 0; elIn != null; iLineIndex++)
										{
											elIn = webBrowser1.Document.GetElementById("ddlRoomId;" + iLineIndex.ToString() + ";0");
											for (int iRoomIndex = 0; elIn != null; iRoomIndex++)
											{
												elIn = webBrowser1.Document.GetElementById("ddlRoomId;" + iLineIndex.ToString() + ";" + iRoomIndex.ToString());
												if (elIn != null)
												{
													// Every room dropdown except the one just filled is
													// marked stale, since this choice changes what they
													// may offer.
													if (iLineIndex != iLineIndex_Old || iRoomIndex != iRoomIndex_Old)
													{
														elIn.SetAttribute("name", "NeedFill");
													}
												}
											}
											// Whether another line exists is tested through that
											// line's first ddlSubItemId element, which ends the
											// outer loop when it is absent.
											elIn = webBrowser1.Document.GetElementById("ddlSubItemId;" + (iLineIndex + 1).ToString() + ";0");
										}
									}
									catch (Exception exRoom)
									{
										CLogger.LogErr("ddlClick.ddlRoomName", exRoom);
									}
									finally
									{
										if (wait != null)
										{
											wait.Close();
											wait.Dispose();
										}
									}
								}
								else
								{
									// The list is already filled, so this is a real change:
									// ddl_Change applies it and the new value becomes the stored
									// one.
									ddl_Change(sId);
									elIn.SetAttribute("name",sValue);
								}
							}

							break;
						}
					case "ddlSubItemId":
						{

							if (sValue != sValue_Old) 
							{
								if (sValue_Old == "NeedFill")
								{
									Loading wait = null;
									try
									{
										this.Cursor = new System.Windows.Forms.Cursor(Cursor.Current.Handle);
										Point p = Cursor.Position;
										if (!_FalseAlarm.IsOn)
										{
											wait = new Loading(_Token, _mdb, p.X - 5, p.Y - 5);
											wait.Show();
											System.Threading.Thread.Sleep(150);
										}
										iLineIndex_Old = Convert.ToInt32(Obs[1]);
										iRoomIndex_Old = Convert.ToInt32(Obs[2]);
										try
										{

											// The old room type is read here; a missing or
											// non-numeric element gives 0.
											iSubItemId_Old = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlSubItemId;" + iLineIndex_Old.ToString() + ";" +
												iRoomIndex_Old.ToString()).GetAttribute("value"));
										}
										catch
										{
											iSubItemId_Old = 0;
										}

										HtmlElement el_BulkHeader = webBrowser1.Document.GetElementById("BulkHeader;" + iLineIndex_Old.ToString());
										DateTime dtStart = Convert.ToDateTime(el_BulkHeader.GetAttribute("dtStart"));
										DateTime dtCheckOut = Convert.ToDateTime(el_BulkHeader.GetAttribute("dtCheckOut"));
										_SIs_Rooms.Fill(eOrderLineType_t.Reservation, _iOrderId,dtStart.AddHours(15), dtCheckOut.AddHours(11),_iActiveDays);
										// Options are added to the clicked element, which still
										// refers to the dropdown found from sId.
										webBrowser1.Document.InvokeScript("AddOption", new string[] { elIn.Id.ToString(), _mdb.Translate("Choose",_Token.eLang), "0" });
										for (int iSubItem = 0; iSubItem < _SIs_Rooms.lstSubItems.Count; iSubItem++)
										{
											// With overbooking on, a type offers twice its room
											// count, for example 5 rooms give 10; otherwise its
											// vacancy count is used. With a vacancy of 3 and 2
											// matching selections elsewhere, 3 > 2 keeps the type
											// offered, while a third selection removes it.
											int iAvailable = _bOverBookingEnabled ? _SIs_Rooms.lstSubItems[iSubItem].iRooms * 2 : _SIs_Rooms.lstSubItems[iSubItem].iVacancy;
											//Vacancy có hoặc bật chức năng OverBook
											if (iAvailable > 0 && !IsResComplex())
											{
												int iOccupied = 0;

												// Selections already made on other lines for this
												// room type are subtracted, so the type is offered
												// only while iAvailable still exceeds them.
												iOccupied = CountHowManySelected(iLinesCount, _SIs_Rooms.lstSubItems[iSubItem].iSubItemId, iLineIndex_Old,
													iRoomIndex_Old,_SIs_Rooms.lstSubItems[iSubItem].bDorm);
												//Nếu còn Vacancy (hoặc bật chức năng OverBook) hoặc Chỗ ngủ chung
												if ( iAvailable > iOccupied)
												{
													webBrowser1.Document.InvokeScript("AddOption", new string[] { elIn.Id.ToString(),
												_SIs_Rooms.lstSubItems[iSubItem].sName, _SIs_Rooms.lstSubItems[iSubItem].iSubItemId.ToString() });
												}
											}
										}
										// The clicked value is put back and accepted as the stored
										// one.
										elIn.SetAttribute("value", sValue);
										elIn.SetAttribute("name", sValue);

										// Same walk as for rooms, over the ddlSubItemId elements,
										// skipping the one just filled.
										elIn = webBrowser1.Document.GetElementById("ddlSubItemId;0;0");
										for (int iLineIndex = 0; elIn != null; iLineIndex++)
										{
											elIn = webBrowser1.Document.GetElementById("ddlSubItemId;" + iLineIndex.ToString() + ";0");
											for (int iRoomIndex = 0; elIn != null; iRoomIndex++)
											{
												elIn = webBrowser1.Document.GetElementById("ddlSubItemId;" + iLineIndex.ToString() + ";" + iRoomIndex.ToString());
												if (elIn != null)
												{
													if (iLineIndex != iLineIndex_Old || iRoomIndex != iRoomIndex_Old)
													{
														string sName = elIn.GetAttribute("name");
														// "NeedFill" is set once and replaces any existing
														// name, so the exact marker is found on the next
														// click.
														if (sName.IndexOf("NeedFill") == -1)
														{
															elIn.SetAttribute("name", "NeedFill");
														}
													}
												}
											}
											// The next line is probed through its first
											// ddlSubItemId element; the walk ends when it is
											// missing.
											elIn = webBrowser1.Document.GetElementById("ddlSubItemId;" + (iLineIndex + 1).ToString() + ";0");
										}

									}
									catch
									{
										// Failures in this branch are caught without logging; the
										// finally block still closes the popup.
										iSubItemId = 0;
									}
									finally
									{
										if (wait != null)
										{
											wait.Close();
											wait.Dispose();
										}
									}

								}
								else
								{
									ddl_Change(sId);
									elIn.SetAttribute("name", sValue);

								}
							}

							break;
						}
					case "ddlAdults":
						{
							if (sValue != sValue_Old)
							{
								// Guest count changes need no option rebuild, so they go straight
								// to ddl_Change, after which the element is looked up again and
								// the new value stored as its name.
								ddl_Change(sId);
								elIn = webBrowser1.Document.GetElementById(sId);
								elIn.SetAttribute("name", sValue);

							}
							break;
						}
					case "ddlChilds":
						{
							if (sValue != sValue_Old)
							{
								ddl_Change(sId);
								elIn = webBrowser1.Document.GetElementById(sId);
								elIn.SetAttribute("name", sValue);

							}
							break;
						}
					case "ddlInfants":
						{
							if (sValue != sValue_Old)
							{
								ddl_Change(sId);
								elIn = webBrowser1.Document.GetElementById(sId);
								elIn.SetAttribute("name", sValue);

							}
							break;
						}
					case "ddlSubItems":
						{
							if (sValue != sValue_Old)
							{
								// These options come from _SIs_Rooms as it was last filled; no
								// reload is done for this dropdown, and Obs[1] must parse as an
								// integer or the outer catch logs the error.
								if (sValue_Old == "NeedFill")
								{
									iSubItemId_Old = Convert.ToInt32(Obs[1]);
									elIn = webBrowser1.Document.GetElementById(sId);

									for (int iSubItem = 0; iSubItem < _SIs_Rooms.lstSubItems.Count; iSubItem++)
									{
										webBrowser1.Document.InvokeScript("AddOption", new string[] { elIn.Id.ToString(),
											_SIs_Rooms.lstSubItems[iSubItem].sName, _SIs_Rooms.lstSubItems[iSubItem].iSubItemId.ToString() });
									}
									elIn.SetAttribute("value", sValue);
									elIn.SetAttribute("name", sValue);
								}
								else
								{
									// A change on an already filled list is applied by ddl_Change
									// and recorded as the new stored value.
									ddl_Change(sId);
									elIn.SetAttribute("name", sValue);
								}
							}
							break;
						}
					
				}


			}
			catch (Exception e)
			{
				CLogger.LogErr("RoominList.ddl_Click." + sId, e);
			}
		}
		/// <summary>
		/// Double-clicking a filter control clears that filter only when it currently holds
		/// something, then redraws the list. Obs[1] must parse as an integer, and this method has
		/// no catch of its own.
		/// </summary>
		public void DblClick(String sId)
		{
			String[] Obs = sId.Split(Convert.ToChar(";"));
			String sEl_IdType = Obs[0];
			switch (sEl_IdType)
			{
				case "tbsAdultsFilter":
					{
						int iLineIndex = Convert.ToInt32(Obs[1]);
						// Text filters count as set when their value is non-empty.
						if (webBrowser1.Document.GetElementById(sId).GetAttribute("value").Length > 0)
						{
							_RoomingList.sFilter_Adults = "";
							RefreshGui();

						}
						break;
					}
				case "tbsChildsFilter":
					{
						int iLineIndex = Convert.ToInt32(Obs[1]);
						if (webBrowser1.Document.GetElementById(sId).GetAttribute("value").Length > 0)
						{
							_RoomingList.sFilter_Childs = "";
							RefreshGui();
						}
						break;
					}
				case "tbsClientNameFilter":
					{
						int iLineIndex = Convert.ToInt32(Obs[1]);
						if (webBrowser1.Document.GetElementById(sId).GetAttribute("value").Length > 0)
						{
							_RoomingList.sFilter_sClientName = "";
							RefreshGui();
						}
						break;
					}
				case "ddliFilterSubItemId":
					{
						int iLineIndex = Convert.ToInt32(Obs[1]);
						// Dropdown filters count as set when their value is not "0", which is the
						// unset choice.
						if (webBrowser1.Document.GetElementById(sId).GetAttribute("value") != "0")
						{
							_RoomingList.iFilter_SubItemId = 0;
							RefreshGui();
						}
						break;
					}
				case "ddliFilterRoomId":
					{
						int iLineIndex = Convert.ToInt32(Obs[1]);
						if (webBrowser1.Document.GetElementById(sId).GetAttribute("value") != "0")
						{
							_RoomingList.iFilter_RoomId = 0;
							RefreshGui();
						}
						break;
					}
			}
		}

		#endregion
		#region Helper functions

		/// <summary>
		/// Reads the adult count of one slot; a missing element or a non-numeric value gives 0.
		/// </summary>
		int GetAdults(int iBulk, int iLineIndex)
		{
			HtmlElement ddl;
			ddl = webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iLineIndex.ToString());
			try
			{
				return Convert.ToInt32(ddl.GetAttribute("value"));
			}
			catch { }
			return 0;
		}
		/// <summary>
		/// Same as GetAdults for the child dropdown, also returning 0 on a missing element or bad
		/// value.
		/// </summary>
		int GetChilds(int iBulk, int iLineIndex)
		{
			HtmlElement ddl;
			ddl = webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iLineIndex.ToString());
			try
			{
				return Convert.ToInt32(ddl.GetAttribute("value"));
			}
			catch { }
			return 0;
		}
		/// <summary>
		/// On equal dates Min and Max both return dt2.
		/// </summary>
		DateTime Min(DateTime dt1, DateTime dt2)
		{
			return (dt1 < dt2) ? dt1 : dt2;
		}
		DateTime Max(DateTime dt1, DateTime dt2)
		{
			return (dt1 > dt2) ? dt1 : dt2;
		}
        #endregion
    }
}
