/*
 * Recomputes the quantities and row totals of the extras rows shown in the form's embedded web
 * page, and reads room extras back from that page into the sub-item list. CalcResAddsQtys first
 * sums adult and child counts over the selected room rows. It then walks the extras rows
 * ddlsAdds;0, ddlsAdds;1 and onward, derives each row's quantity from its debit type and writes
 * quantity and total into the page. For meal extras it also rebuilds the per-night sMealsTiming
 * attribute on the row's btEdtAdd element. Page values are exchanged through element ids of the
 * form name;index, alongside state kept in _Params. FillByForm_ByRoomAdds reads room extras rows
 * with RoomAdd_ReadLineByForm, appends them to each sub-item's lstAdds and raises change levels
 * when lines or packages differ.
 */
#region namespace

using System;
using System.Collections.Generic;
using System.Windows.Forms;
#endregion


namespace GarbeZa.Forms
{
    public partial class Extras_FastInsert : Form
	{
		public void CalcSetTotalPrice()
		{
		}

        /// <summary>
        /// Works in two passes over the page. The first fills iAdults and iChilds with the guests
        /// of rooms that have a sub-item selected. The second visits the extras rows in index order
        /// and rewrites each row's quantities and total. What is written depends on the row's debit
        /// type and unit prices, and in edit mode on whether the user agrees to recalculate.
        /// </summary>
        public void CalcResAddsQtys()
        {
            System.Windows.Forms.HtmlElement div;
            System.Windows.Forms.HtmlElement divEdtAdd;
            // Guest totals of the selected rooms. The per-person cases below replace them with
            // counts read from a row when there are no rooms.
            Int16 iAdults = 0;
            Int16 iChilds = 0;
            Int16 iRoomAdults = 0;
            Int16 iRoomChilds = 0;
            Boolean bContinue = true;
            // Outcome of the recalculate question: 2 keeps the row as it is, and any other value
            // lets it be rewritten.
            Int32 iQty = 0;
            Int16 iCalcQty = 0;
            Int16 iCalcQty_Child = 0;
            String sVal;

            // Guest totals come from room rows only when rooms exist. With zero rooms, the
            // per-person debit types take their counts from each extras row instead.
            if (_Params.iRooms > 0)
            {
                if (_Params.frmResMode == EldeTro.FormResMode_t.QuickComplex)
                {
                    // Room rows form a grid i;j. The index i runs over groups until element i;0 is
                    // missing, and j runs inside a group until element i;j is missing. A cell
                    // counts only if both its sub-item selection and its quantity are above zero.
                    // For example, cell 0;0 with 2 adults and 1 child is counted, while cell 0;1
                    // with quantity 0 is not, giving totals of 2 and 1.
                    div = webBrowser1.Document.GetElementById("ddlSubItems_QuickComplex;0;0");
                    int i = 0;
                    while (div != null)
                    {
                        div = webBrowser1.Document.GetElementById("ddlSubItems_QuickComplex;" + i.ToString() + ";0");
                        int j = 0;
                        while (div != null)
                        {
                            div = webBrowser1.Document.GetElementById("ddlSubItems_QuickComplex;" + i.ToString() + ";" + j.ToString());
                            if ((div != null) && (Convert.ToInt16(div.GetAttribute("value")) > 0))
                            {
                                div = webBrowser1.Document.GetElementById("ddlSubItemQty_QuickComplex;" + i.ToString() + ";" + j.ToString());
                                if (Convert.ToInt32(div.GetAttribute("value")) > 0)
                                {
                                    div = webBrowser1.Document.GetElementById("ddlAdults_QuickComplex;" + i.ToString() + ";" + j.ToString());
                                    sVal = div.GetAttribute("value");
                                    iAdults = (Int16)(iAdults + Convert.ToInt16(sVal));
                                    div = webBrowser1.Document.GetElementById("ddlChilds_QuickComplex;" + i.ToString() + ";" + j.ToString());
                                    sVal = div.GetAttribute("value");
                                    iChilds = (Int16)(iChilds + Convert.ToInt16(sVal));
                                }
                            }
                            j++;
                        }
                        // Probes the first cell of the next group, so the outer loop ends after
                        // the last group that exists.
                        div = webBrowser1.Document.GetElementById("ddlSubItems_QuickComplex;" + (i + 1).ToString() + ";0");
                        i++;
                    }
                }
                else
                {
                    // Rooms are matched by record index, which can have gaps. iRecord skips
                    // forward over missing ids but never beyond iRooms * 2. For example, with 2
                    // rooms and only rows 0 and 2 present, the second room skips index 1 and reads
                    // row 2.
                    int i = 0;
                    int iRecord = 0;
                    while (i < _Params.iRooms)
                    {
                        div = webBrowser1.Document.GetElementById("ddlSubItems;" + iRecord.ToString());
                        while ((div == null) & (iRecord < (_Params.iRooms * 2)))
                        {
                            div = webBrowser1.Document.GetElementById("ddlSubItems;" + (++iRecord).ToString());
                        }

                        // If the scan ran out of indexes, div is null and this room adds no
                        // guests.
                        if ((div != null) && (Convert.ToInt16(div.GetAttribute("value")) > 0))
                        {
                            div = webBrowser1.Document.GetElementById("ddlAdults;" + iRecord.ToString());
                            sVal = div.GetAttribute("value");
                            iAdults = (Int16)(iAdults + Convert.ToInt16(sVal));
                            div = webBrowser1.Document.GetElementById("ddlChilds;" + iRecord.ToString());
                            sVal = div.GetAttribute("value");
                            iChilds = (Int16)(iChilds + Convert.ToInt16(sVal));
                        }

                        i++;
                        iRecord++;
                    }
                }
            }
            else
            {
                iAdults = 0;
                iChilds = 0;
            }
            // Extras rows are walked by index k, and the loop ends at the first k whose ddlsAdds
            // element is missing.
            div = webBrowser1.Document.GetElementById("ddlsAdds;0");
            int k = 0;
            while (div != null)
            {
                div = webBrowser1.Document.GetElementById("ddlsAdds;" + k.ToString());
                if (div != null)
                {
                    EldeTro.eDebitType_t eDebitType;
                    Decimal AdultsPrice;
                    Decimal ChildsPrice;
                    Decimal RoomPrice;

                    ChildsPrice = 0;
                    AdultsPrice = 0;

                    div = webBrowser1.Document.GetElementById("ddlsAdds;" + k.ToString());
                    sVal = div.GetAttribute("value");
                    // The selected option value is the extra's id, and the element's name
                    // attribute holds the debit type number. Empty text becomes 0 for both.
                    int iExtraItemId = sVal.Length > 0 ? Convert.ToInt32(sVal) : Convert.ToInt32(0);
                    sVal = div.GetAttribute("name");
                    eDebitType = (EldeTro.eDebitType_t)(sVal.Length > 0 ? Convert.ToInt16(sVal) : Convert.ToInt16(0));
                    // A unit price that is empty or fails to convert counts as zero. A row whose
                    // two prices are both zero is not rewritten below.
                    sVal = webBrowser1.Document.GetElementById("tbcAddsUnitPrice;" + k.ToString()).GetAttribute("value");
                    try
                    {
						AdultsPrice = (sVal.Length > 0) ? EZMisc.CMisc.ToDecimal(sVal) : Decimal.Zero;
                    }
                    catch
                    {
                        AdultsPrice = 0;
                    }
                    sVal = webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + k.ToString()).GetAttribute("value");
                    try
                    {
						ChildsPrice = (sVal.Length > 0) ? EZMisc.CMisc.ToDecimal(sVal) : Decimal.Zero;
                    }
                    catch
                    {
                        ChildsPrice = 0;
                    }
                    switch (eDebitType)
                    {
                        // PerPerson charges once per room: the quantity is the room count, so 2
                        // rooms at 50.00 give 100.00.
                        case EldeTro.eDebitType_t.PerPerson:
                            iCalcQty = _Params.iRooms;
                            RoomPrice = iCalcQty * AdultsPrice;
                            break;
                        // With no rooms, the counts come from the row itself and overwrite the
                        // method-wide totals. If the style text of the row's btEdtAdd element
                        // contains "block" past its first character, fields 1 and 2 of its
                        // semicolon-separated name attribute hold adults and children; missing or
                        // bad fields give 0 and 0. Otherwise the row's own quantity inputs are
                        // read. For example, 2 adults at 30 plus 1 child at 15 give 75.
                        case (EldeTro.eDebitType_t.PerPersonEachNight):
                            if (_Params.iRooms == 0)
                            {
                                divEdtAdd = webBrowser1.Document.GetElementById("btEdtAdd;" + k.ToString());
                                if (divEdtAdd.Style.IndexOf("block") > 0)
                                {
                                    sVal = divEdtAdd.GetAttribute("name");
                                    string[] sMealsTiming_Arr = sVal.Split(Convert.ToChar(';'));
                                    try
                                    {
                                        iAdults = Convert.ToInt16(sMealsTiming_Arr[1]);
                                        iChilds = Convert.ToInt16(sMealsTiming_Arr[2]);
                                    }
                                    catch
                                    {
                                        iAdults = 0;
                                        iChilds = 0;
                                    }
                                }
                                else
                                {
                                    iAdults = Convert.ToInt16(eliValue("tbiAddsQty;" + k.ToString()));
                                    iChilds = Convert.ToInt16(eliValue("tbiAddsQty_Child;" + k.ToString()));
                                }
                            }
                            iCalcQty = iAdults;
                            iCalcQty_Child = iChilds;
                            RoomPrice = iCalcQty * AdultsPrice + iCalcQty_Child * ChildsPrice;
                            break;
                        // The quantity is the night count regardless of guests, so 3 nights at 20
                        // give 60.
                        case EldeTro.eDebitType_t.PerRoomEachNight:
                            iCalcQty = _Params.iNights;
                            RoomPrice = iCalcQty * AdultsPrice;
                            break;
                        // Counts come from the same source as PerPersonEachNight, then each is
                        // multiplied by the nights: 2 adults and 1 child over 3 nights give
                        // quantities 6 and 3. Convert.ToInt16 throws OverflowException if a
                        // product exceeds 32767.
                        case EldeTro.eDebitType_t.PerPersonPerNight_ByDateTiming:
                            if (_Params.iRooms == 0)
                            {
                                divEdtAdd = webBrowser1.Document.GetElementById("btEdtAdd;" + k.ToString());
                                if (divEdtAdd.Style.IndexOf("block") > 0)
                                {
                                    sVal = divEdtAdd.GetAttribute("name");
                                    string[] sMealsTiming_Arr = sVal.Split(Convert.ToChar(';'));
                                    try
                                    {
                                        iAdults = Convert.ToInt16(sMealsTiming_Arr[1]);
                                        iChilds = Convert.ToInt16(sMealsTiming_Arr[2]);
                                    }
                                    catch
                                    {
                                        iAdults = 0;
                                        iChilds = 0;
                                    }
                                }
                                else
                                {
                                    iAdults = Convert.ToInt16(eliValue("tbiAddsQty;" + k.ToString()));
                                    iChilds = Convert.ToInt16(eliValue("tbiAddsQty_Child;" + k.ToString()));
                                }
                            }
                            iCalcQty = Convert.ToInt16(iAdults * _Params.iNights);
                            iCalcQty_Child = Convert.ToInt16(iChilds * _Params.iNights);
                            RoomPrice = iCalcQty * AdultsPrice + iCalcQty_Child * ChildsPrice;
                            break;
                        // Other debit types keep the quantity typed in the row. Text that fails to
                        // convert becomes 1, and children are not charged.
                        default:
                            div = webBrowser1.Document.GetElementById("tbiAddsQty;" + k.ToString());
                            try
                            {
                                iCalcQty = Convert.ToInt16(div.GetAttribute("value"));
                            }
                            catch
                            {
                                iCalcQty = 1;
                            }
                            RoomPrice = iCalcQty * AdultsPrice;
                            iCalcQty_Child = 0;
                            break;
                    }

                    // Only a row with a non-zero adult or child price has its quantities and total
                    // written back to the page.
                    if ((AdultsPrice > Decimal.Zero) || (ChildsPrice > Decimal.Zero))
                    {
                        bContinue = true;
                        // With rooms present in edit mode, a row with the four per-person or
                        // per-night debit types is recalculated only with consent. A stored row
                        // with 0 adults and 0 children is simply rewritten. Otherwise
                        // eReCalc_ResAdds decides. None asks every time. NeedAsk asks once, then
                        // stores Yes for a result of 1 and No for anything else. No keeps the row,
                        // and Yes rewrites it.
                        if (_Params.frmMode == EldeTro.FormMode_t.EditMode)
                        {
                            switch (eDebitType)
                            {
                                case (EldeTro.eDebitType_t.PerRoomEachNight):
                                case (EldeTro.eDebitType_t.PerPersonEachNight):
                                case EldeTro.eDebitType_t.PerPersonPerNight_ByDateTiming:
                                case EldeTro.eDebitType_t.PerPerson:
                                    if (_Params.iRooms > 0)
                                    {
                                        iRoomAdults = Convert.ToInt16(eliValue("tbiAddsQty;" + k.ToString()));
                                        iRoomChilds = Convert.ToInt16(eliValue("tbiAddsQty_Child;" + k.ToString()));
                                        if (iRoomAdults + iRoomChilds == 0)
                                            iQty = 1;
                                        else
                                        {
                                            switch (_Params.eReCalc_ResAdds.Value)
                                            {
                                                case EldeTro.eUserDecision_t.None:
                                                    iQty = CalvoNix.CMsg.ShowOptions(this, _Token, _mdb.Msg(133, _Token.eLang), _mdb.Msg(134, _Token.eLang));
                                                    break;
                                                case EldeTro.eUserDecision_t.NeedAsk:
                                                    iQty = CalvoNix.CMsg.ShowOptions(this, _Token, _mdb.Msg(133, _Token.eLang), _mdb.Msg(134, _Token.eLang));
                                                    _Params.eReCalc_ResAdds.Value = (iQty == 1 ? EldeTro.eUserDecision_t.Yes : EldeTro.eUserDecision_t.No);
                                                    break;
                                                case EldeTro.eUserDecision_t.No:
                                                    iQty = 2;
                                                    break;
                                                case EldeTro.eUserDecision_t.Yes:
                                                    iQty = 1;
                                                    break;
                                                default:
                                                    iQty = 1;
                                                    break;
                                            }
                                        }
                                        // A result of 2 leaves this row's quantities, total and
                                        // timing untouched.
                                        bContinue = (iQty != 2);
                                        break;
                                    }
                                    break;
                            }
                        }
                        if (bContinue)
                        {
                            // The child quantity field is left empty rather than showing 0. The
                            // total is written with two decimals in the current culture's N2
                            // format.
                            div = webBrowser1.Document.GetElementById("tbiAddsQty;" + k.ToString());
                            div.SetAttribute("value", iCalcQty.ToString());

                            div = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + k.ToString());
                            div.SetAttribute("value", iCalcQty_Child != 0 ? iCalcQty_Child.ToString() : "");

                            //RoomPrice = the Row total price
                            div = webBrowser1.Document.GetElementById("tbcAdds;" + k.ToString());
                            div.SetAttribute("value", RoomPrice.ToString("N2"));
                        }
                    }

                    // Per-night detail is rebuilt only when the row may be rewritten. The extra is
                    // looked up in the price list by the id read from the row.
                    if (bContinue)
                    {

						int iNights = _Params.iNights;
						GalvaRix.CExtra objExtra = _Params.AddsPriceList.GetExtraBy_iExtraId(iExtraItemId);
						divEdtAdd = webBrowser1.Document.GetElementById("btEdtAdd;" + k.ToString());
						// A meal extra is handled here only if its btEdtAdd element already
						// carries a non-empty sMealsTiming string. The first character of that
						// string is read as the meal type number.
						if (objExtra != null && EldeTro.CMisc.IsMeal(objExtra.eExtraType) && divEdtAdd.GetAttribute("sMealsTiming").Length > 0)
                        {
							RalteRia.Data.Types.eExtraType_t eExtraType = (RalteRia.Data.Types.eExtraType_t)Convert.ToInt32(divEdtAdd.GetAttribute("sMealsTiming").Substring(0, 1));
							//+1 = add night for breakfast, for example, to the end of the period
							if (eExtraType != RalteRia.Data.Types.eExtraType_t.Dinner)
								iNights += 1;

							// The string is built as the meal type followed by one three-field
							// group per night. The groups written below carry adults and children
							// in their first two fields and 0 in the third.
							string sMealsTiming = "";
							switch (eDebitType)
							{
								// PerPerson puts the whole quantity on the first night. With
								// quantity 2 and 3 nights, a non-dinner meal gets 4 groups: ;2;0;0
								// followed by three ;0;0;0 groups.
								case (EldeTro.eDebitType_t.PerPerson):
									{
										sMealsTiming += ((int)eExtraType).ToString();
										for (int i = 0; i < iNights; i++)
										{
											if (i == 0)
                                                sMealsTiming += ";" + iCalcQty.ToString() + ";0;0";
											else
												sMealsTiming += ";0;0;0";
										}
									break ;
									}
								case EldeTro.eDebitType_t.PerPersonEachNight:
									{
										// Keeps the nights already chosen in the stored timing but
										// replaces their counts with the current ones. If no
										// stored night has any guest, only the first night is
										// filled. Nights beyond the stored list and nights without
										// guests get zeros. For example, with stored nights 0 and
										// 2 having guests, 2 adults and 1 child give ;2;1;0 on
										// nights 0 and 2.
										sVal = divEdtAdd.GetAttribute("sMealsTiming");

										List<EldeTro.BCMealTimingLine> lstMealsTiming_temp = CMisc.lstMealsTiming_FromString(0, 0, EldeTro.dt.Now(), sVal);
										Boolean bEmptyTiming = true;
										GalvaRix.CMealTimingLine objMealTiming_temp;
										// Stops at the first stored night that has any guest.
										for (int j = 0; bEmptyTiming && (j < lstMealsTiming_temp.Count); j++)
										{
											objMealTiming_temp = (GalvaRix.CMealTimingLine)lstMealsTiming_temp[j];
											bEmptyTiming = bEmptyTiming && (objMealTiming_temp.iAdults == 0) && (objMealTiming_temp.iChilds == 0);
										}
										sMealsTiming += ((int)eExtraType).ToString();
										for (int i = 0; i < iNights; i++)
										{
											if ((i == 0) && bEmptyTiming)
												sMealsTiming += ";" + iAdults.ToString() + ";" + iChilds.ToString() + ";0";
											else if (i < lstMealsTiming_temp.Count)
											{
												objMealTiming_temp = (GalvaRix.CMealTimingLine)lstMealsTiming_temp[i];
												if ((objMealTiming_temp.iAdults > 0) || (objMealTiming_temp.iChilds > 0))
													sMealsTiming += ";" + iAdults.ToString() + ";" + iChilds.ToString() + ";0";
												else
													sMealsTiming += ";0;0;0";
											}
											else
												sMealsTiming += ";0;0;0";
										}
										break;
									}
								// Books one unit on every night of the period, including the extra
								// night added for non-dinner meals.
								case EldeTro.eDebitType_t.PerRoomEachNight:
									{
										sMealsTiming += ((int)eExtraType).ToString();
										for (int i = 0; i < iNights; i++)
										{
											sMealsTiming += ";1;0;0";
										}
										break;
									}
								case EldeTro.eDebitType_t.PerPersonPerNight_ByDateTiming:
									{
										// Recounts the quantities from the stored timing: each
										// night with guests is set to the current counts, and
										// those counts are added up. Inside this block bContinue
										// is true, so the current iAdults and iChilds are the
										// values used. For example, 2 adults on 3 chosen nights
										// give a quantity of 6.
										sVal = divEdtAdd.GetAttribute("sMealsTiming");

										List<EldeTro.BCMealTimingLine> lstMealsTiming_temp = CMisc.lstMealsTiming_FromString(0, 0, EldeTro.dt.Now(), sVal);

										iCalcQty_Child = iCalcQty = 0;
										GalvaRix.CMealTimingLine objMealTiming_temp;
										for (int i = 0; i < lstMealsTiming_temp.Count; i++)
										{
											objMealTiming_temp = (GalvaRix.CMealTimingLine)lstMealsTiming_temp[i];
											if ((objMealTiming_temp.iAdults > 0) || (objMealTiming_temp.iChilds > 0))
											{
												objMealTiming_temp.iAdults = bContinue ? iAdults : iRoomAdults;
												objMealTiming_temp.iChilds = bContinue ? iChilds : iRoomChilds;
												iCalcQty += bContinue ? iAdults : iRoomAdults;
												iCalcQty_Child += bContinue ? iChilds : iRoomChilds;
											}
										}
										
										// lstMealsTiming_ToString writes one triple more than the
										// count it is given, so every type is given iNights - 1:
										// one triple per night counted above, as the other debit
										// types write.
										sMealsTiming = CMisc.lstMealsTiming_ToString(false, eExtraType, EldeTro.dt.Now(), Convert.ToInt16(iNights - 1), lstMealsTiming_temp);
										// The total and the page fields are refreshed from the
										// recounted quantities, so 6 at 30 gives 180.00.
										RoomPrice = iCalcQty * AdultsPrice + iCalcQty_Child * ChildsPrice;
										if (bContinue)
										{
											div = webBrowser1.Document.GetElementById("tbiAddsQty;" + k.ToString());
											div.SetAttribute("value", iCalcQty.ToString());

											div = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + k.ToString());
											div.SetAttribute("value", iCalcQty_Child != 0 ? iCalcQty_Child.ToString() : "");

                                            sVal = RoomPrice.ToString("N2");
											div = webBrowser1.Document.GetElementById("tbcAdds;" + k.ToString());
											div.SetAttribute("value", sVal);
										}
										break;
									}
								// Other debit types put the row's typed quantity on the first
								// night. An unreadable or zero quantity counts as 1.
								default:
									{
										div = webBrowser1.Document.GetElementById("tbiAddsQty;" + k.ToString());
										try
										{ iCalcQty = Convert.ToInt16(div.GetAttribute("value")); }
										catch
										{ iCalcQty = 1; }
										if (iCalcQty == 0)
											iCalcQty = 1;
										sMealsTiming += ((int)eExtraType).ToString();
										for (int i = 0; i < iNights; i++)
										{
											if (i == 0)
												sMealsTiming += ";" + iCalcQty.ToString() + ";0;0";
											else
												sMealsTiming += ";0;0;0";
										}
										break;
									}
							}

							// Stores the rebuilt timing on the row, then parses it back so the
							// quantity fields show the sums over all nights. iAdults and iChilds
							// are reused to hold those sums.
							divEdtAdd = webBrowser1.Document.GetElementById("btEdtAdd;" + k.ToString());
							divEdtAdd.SetAttribute("sMealsTiming", sMealsTiming);

							List<EldeTro.BCMealTimingLine> lstMealsTiming = CMisc.lstMealsTiming_FromString(_Params.ResItem.iItemId, k, System.DateTime.Now, sMealsTiming);
							GalvaRix.CMealTimingLine objMealTiming;
							iAdults = 0;
							iChilds = 0;
							for (int i = 0; i < lstMealsTiming.Count; i++)
							{
								objMealTiming = (GalvaRix.CMealTimingLine)lstMealsTiming[i];
								iAdults += objMealTiming.iAdults;
								iChilds += objMealTiming.iChilds;
							}

							iCalcQty = iAdults;
							iCalcQty_Child = iChilds;

							div = webBrowser1.Document.GetElementById("tbiAddsQty;" + k.ToString());
							div.SetAttribute("value", iCalcQty.ToString());

							div = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + k.ToString());
							div.SetAttribute("value", iCalcQty_Child != 0 ? iCalcQty_Child.ToString() : "");


							OnBlur("tbiAddsQty;" + k.ToString(), "");
						} else if (objExtra != null && objExtra.bIsActivity)
                        {
                            // Activity lines are kept only if they fall inside the stay: starting
                            // no earlier than the order date and ending before the day after the
                            // last night. With 3 nights from day D, a line ending on D+3 is kept.
                            // A line starting on D-1 is reset to activity 0, with both of its
                            // dates set to D. The row's name attribute is rewritten only if some
                            // line changed.
                            string activities = divEdtAdd.GetAttribute("name");
                            if (activities.Length > 0)
                            {
                                DateTime dtStart = _Params.cdtOrder.dtDate;
                                DateTime dtEnd = _Params.cdtOrder.dtDate.AddDays(iNights);
                                GalvaRix.ClstActivities lstActivities = new GalvaRix.ClstActivities(_DBInterface);
                                lstActivities.FromString(activities);
                                Boolean bOverwrite = false;
                                for (int y = 0; y < lstActivities.lst.Count; y++)
                                {
                                    EldeTro.BCActivityLine objActivityItem = lstActivities.lst[y];
                                    if (!( dtStart <= objActivityItem.dtStart && objActivityItem.dtEnd < dtEnd.AddDays(1) ))
                                    { 
                                        objActivityItem.iActivityId = 0;
                                        objActivityItem.dtStart = objActivityItem.dtEnd = dtStart;
                                        bOverwrite = true;
                                    }
                                }
                                if (bOverwrite)
                                {
                                    divEdtAdd = webBrowser1.Document.GetElementById("btEdtAdd;" + k.ToString());
                                    divEdtAdd.SetAttribute("name", lstActivities.ToString());
                                }
                            }
                        }

                        // Points div at the next row, so the loop stops after the last row. When
                        // bContinue is false, div stays on this row and the next pass re-reads by
                        // index.
                        div = webBrowser1.Document.GetElementById("ddlsAdds;" + (k + 1).ToString());
                    }
                }
                k++;
            }
        }
        /// <summary>
        /// Reads an element's value attribute as a 16-bit number. A missing element, empty or
        /// non-numeric text, or a value outside -32768 to 32767 all give 0.
        /// </summary>
        public int eliValue(string sId)
        {
            Int32 iRetVal;
            System.Windows.Forms.HtmlElement div = webBrowser1.Document.GetElementById(sId);
            try
            {
                iRetVal = Convert.ToInt16(div.GetAttribute("value"));
            }
            catch
            {
                iRetVal = 0;
            }
            return (iRetVal);
        }

        /// <summary>
        /// Rebuilds each sub-item's room extras from the page, and reads only in Complex mode;
        /// otherwise it returns true at once. Sub-item j is paired with the next form record
        /// iRecord that has a tbcAdds;iRecord;0 element. Within a record, rows k = 0, 1 and onward
        /// are read until tbcAdds;iRecord;k is missing. Once a read fails, no later rows or
        /// sub-items are read, although j still advances to the end.
        /// </summary>
        private Boolean FillByForm_ByRoomAdds()
        {
            EldeTro.CAdd objAdd = null;
            Boolean bContinue = true;
            System.Windows.Forms.HtmlElement div;
            int j = 0;
            int iRecord = 0;

            while (j < this._lstSubItems.Count && _Params.frmResMode == EldeTro.FormResMode_t.Complex)
            {
                // if row based on qty for addons was deleted this count can have a big delta comparing to the in form element index.
                div = webBrowser1.Document.GetElementById("tbcAdds;" + iRecord.ToString() + ";0");
                // Searches no further than index 200. If no element is found, div stays null and
                // this sub-item gets no rows.
                while (div == null & iRecord < 200)
                {
                    div = webBrowser1.Document.GetElementById("tbcAdds;" + (++iRecord).ToString() + ";0");
                }

                int k = 0;

                while (bContinue && div != null)
                {
                    // A false result stops reading. A true result with a null objAdd skips the row
                    // and continues.
                    bContinue = RoomAdd_ReadLineByForm(j, iRecord, k, ref objAdd);
                    if (bContinue && objAdd != null)
                    {
                        objAdd.iReservationLineId = ((EldeTro.CSubItem)_lstSubItems[j]).iLineId;
                        objAdd.iResLineId = ((EldeTro.CSubItem)_lstSubItems[j]).iResLineId;
                        // A line that already exists is compared with its stored copy, found in
                        // _lstAdds by iLineId. Get_A_iChangeLevel_RoomAdd is called only when a
                        // match is found.
                        if (objAdd.iLineId > 0)
                        {
                            // get old logic for line adds, in case "PAX AUTO CALCULATE"
                            EldeTro.CAdd objOldLine = null;
                            Boolean bFoundOldLine = false;
                            // The first _lstAdds entry with the same iLineId ends the search.
                            for (int ti = 0; !bFoundOldLine && ti < this._lstSubItems.Count; ti++)
                            {
                                for (int tj = 0; !bFoundOldLine && tj < this._lstAdds.Count; tj++)
                                {
                                    objOldLine = (EldeTro.CAdd)this._lstAdds[tj];
                                    if (objOldLine.iLineId == objAdd.iLineId)
                                        bFoundOldLine = true;
                                }
                            }
                            if (bFoundOldLine)
                                Get_A_iChangeLevel_RoomAdd(objAdd, objOldLine);
                        }

                        ((EldeTro.CSubItem)_lstSubItems[j]).lstAdds.Add(objAdd);

                        // A package header is followed by its package lines
                        // ddlsAdds_PackageLine;iRecord;k;i, read with i = 0, 1 and onward until
                        // one is missing. Each result is combined with &&, so one failed line
                        // keeps bContinue false for the rest of the lines.
                        if (objAdd.bIsPackageHeader)
                        {
                            div = webBrowser1.Document.GetElementById("ddlsAdds_PackageLine;" + iRecord.ToString() + ";" + k.ToString() + ";0");
                            int i = 0;
                            while (div != null)
                            {
                                div = webBrowser1.Document.GetElementById("ddlsAdds_PackageLine;" + iRecord.ToString() + ";" + k.ToString() + ";" + i.ToString());

                                if (div != null)
                                {
                                    bContinue = RoomAdd_ReadLineByForm(j, iRecord, k, ref objAdd, true, i) && bContinue;
                                    if (bContinue && objAdd != null)
                                    {
                                        if (objAdd.iLineId > 0)
                                        {
                                            EldeTro.CAdd objOldLine = null;
                                            Boolean bFoundOldLine = false;
                                            // Package lines look for their stored copy in the
                                            // sub-items' lstAdds rather than in _lstAdds.
                                            for (int ti = 0; !bFoundOldLine && ti < this._lstSubItems.Count; ti++)
                                            {
                                                for (int tj = 0; !bFoundOldLine && tj < ((EldeTro.CSubItem)_lstSubItems[ti]).lstAdds.Count; tj++)
                                                {
                                                    objOldLine = (EldeTro.CAdd)((EldeTro.CSubItem)_lstSubItems[ti]).lstAdds[tj];
                                                    if (objOldLine.iLineId == objAdd.iLineId)
                                                        bFoundOldLine = true;
                                                }
                                            }
                                            // A detected change raises the reservation's
                                            // iChangeLevel from 0 to 1 and never lowers a higher
                                            // level.
                                            if (bFoundOldLine && objOldLine != null && Get_A_iChangeLevel_RoomAdd(objAdd, objOldLine) > 0 &&
                                                    _Params.NewRes.iChangeLevel == 0)
                                                _Params.NewRes.iChangeLevel = 1;
                                        }

                                        ((EldeTro.CSubItem)_lstSubItems[j]).lstAdds.Add(objAdd);
                                    }
                                }

                                i++;
                            }

                            // After the package-line loop, objAdd holds whatever the last read
                            // returned through ref. Its iPackageId selects the PackageHeader row,
                            // and the query expects at least one row, since Rows[0] throws if none
                            // exists.
                            string sSql = "";

                            sSql = "select bWithLina, cRoomPrice ";
                            sSql = sSql + " " + "from PackageHeader ";
                            sSql = sSql + " " + "where iItemId = @iItemId and iPackageId = @iPackageId";
                            sSql = sSql.Replace("@iItemId", _Params.ResItem.iItemId.ToString());
                            sSql = sSql.Replace("@iPackageId", objAdd.iPackageId.ToString());

                            // When bWithLina is set, the sub-item takes the package id. Its
                            // iChangeLevel goes from 0 to 1 only if the id actually changed.
                            if (Convert.ToBoolean(_mdb.ds(sSql).Tables[0].Rows[0]["bWithLina"]))
                            {
                                Boolean bPackageChanged = ((EldeTro.CSubItem)_lstSubItems[j]).iPackageId != objAdd.iPackageId;
                                ((EldeTro.CSubItem)_lstSubItems[j]).iPackageId = objAdd.iPackageId;
                                if (((EldeTro.CSubItem)_lstSubItems[j]).iChangeLevel == 0 && bPackageChanged)
                                    ((EldeTro.CSubItem)_lstSubItems[j]).iChangeLevel = 1;
                            }
                        }
                    }
                    // Whether row k + 1 of the same record exists decides if the inner loop goes
                    // on.
                    div = webBrowser1.Document.GetElementById("tbcAdds;" + iRecord.ToString() + ";" + (k + 1).ToString());
                    k++;
                }
                j++;
                // Moves iRecord past the record just read, so the next sub-item searches from the
                // following index.
                iRecord++;
            }

            return (bContinue);
        }
    }
}
