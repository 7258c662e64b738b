/*
 * Builds a dining-room meal count report over a date range and renders it as XML. Init fixes the
 * range, the grouping mode and the meal header list, and creates one empty date node per report
 * day. Fill then runs several database queries per day and adds adult, child and infant counts
 * into the meal slots of report lines. A line is keyed by order alone, or by sub-item, order and
 * reservation line for the room groupings. GetXml walks the same nodes to write rows, per-day
 * totals and grand totals. Init must run before Fill and GetXml, which both index aDates and the
 * header list it builds, and GetXml reports whatever Fill has accumulated.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using System.Collections;
using System.Data.OleDb;

namespace GarbeZa
{
	/// <summary>
	/// One instance serves one report. The header list persists across calls: once _MealsTyps
	/// exists, a later Init rebuilds only the date nodes and keeps the headers it already chose,
	/// even if the grouping changes.
	/// </summary>
	public class CDinningRoomRpt2
	{
		#region Global Members
		
		/// <summary>
		/// Session token. Supplies the item id, language, text direction and head-office flag used
		/// by every query and by the XML header.
		/// </summary>
		private EZMisc.CInfoToken _Token;
		/// <summary>
		/// Database gateway for all queries. Fill sets its bKeepConnOpen while it runs and clears
		/// it in a finally block.
		/// </summary>
		private EZdb.CMdb _mdb;

		/// <summary>
		/// Meal column headers. A header's position in lstMealsHeader is the slot index in each
		/// line's aaMeals and the order of every Meal list in the XML, so the list must not change
		/// between Fill and GetXml.
		/// </summary>
		private CMealsTypes _MealsTyps;

		/// <summary>
		/// Holds one CDinningRoomRpt_DateNode per report day, at index (date - _dtStart).Days. Each
		/// node keeps its report lines in lstValues.
		/// </summary>
		public Array aDates;
		
		/// <summary>
		/// Start of the report range; each node's date is this value plus the node's index.
		/// </summary>
		private DateTime _dtStart;
		/// <summary>
		/// End of the report range. It is inclusive for ByRoom, which gets a node for it, and
		/// exclusive for the other groupings.
		/// </summary>
		private DateTime _dtEnd;
		/// <summary>
		/// Node count computed by Init from the range and the grouping.
		/// </summary>
		private int _iDays;

		/// <summary>
		/// Grouping mode. It decides how lines are keyed, how many days there are, how Fill routes
		/// meal flag 1 requests, and which GetXml layout is used.
		/// </summary>
		private eDinningRoomGroupBy_t _eGroupBy;

		private ArrayList		_lstRooms;
		/// <summary>
		/// SubItems rows for the token's item, loaded by SetSubItemName on first use and reused
		/// afterwards.
		/// </summary>
		private DataSet			_dsSubItems;
		/// <summary>
		/// All rows of tblSIRoomsNames, loaded once by SetSubItemName and searched for room names
		/// and sort keys.
		/// </summary>
		private DataSet			_dsRoomNames;

		#endregion
		
		#region Propertyes
		/// <summary>
		/// Exposes the header list Init built, so callers can read the meal columns and their
		/// order.
		/// </summary>
		public CMealsTypes MealsTyps
		{
			get{return _MealsTyps;}
		}
		#endregion
		
		#region implimentation
		/// <summary>
		/// Only stores the token and the database handle; no query runs until Init and Fill.
		/// </summary>
		public CDinningRoomRpt2(EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb)
		{
			_Token = a_Token;
			_mdb = a_mdb;
		}

    	/// <summary>
    	/// Convenience overload. For ByRoomSingleMeal it asks Init to keep the header with extra
    	/// type 1 and extra id 0. For other groupings the extra values passed are 0 and are not
    	/// used.
    	/// </summary>
    	public void Init(eDinningRoomGroupBy_t a_eGroupBy, DateTime a_dtStart, DateTime a_dtEnd)
		{
			this.Init(a_eGroupBy, a_dtStart, a_dtEnd, a_eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal ? 1 : 0, 0);
		}

		/// <summary>
		/// Sets the range and the grouping, builds the header list on first use, and replaces the
		/// date nodes with empty ones. iExtraType and iExtraId only matter for ByRoomSingleMeal,
		/// where they pick the one header that is kept.
		/// </summary>
		public void Init(eDinningRoomGroupBy_t a_eGroupBy, DateTime a_dtStart, DateTime a_dtEnd, int iExtraType, int iExtraId)
		{
			_dtStart = a_dtStart;
			_dtEnd = a_dtEnd;
			_eGroupBy = a_eGroupBy;

			// The header list is built only once per instance; later Init calls reuse it as it
			// stands.
			if(_MealsTyps == null)
			{
				_MealsTyps = new CMealsTypes();
				// The report-type argument is 1 for ByRoom and 0 otherwise, cast to eRpt_t. The
				// date passed comes from EldeTro.dt.Now(), not from the report range.
				_MealsTyps.Fill(_Token.iItemId, _mdb, _Token.eLang, EldeTro.dt.Now(), (eRpt_t)(_eGroupBy == eDinningRoomGroupBy_t.ByRoom ? 1 : 0));

				if(_eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
				{
					// While more than one header remains, a matching first header causes the last
					// one to be dropped; otherwise the first one is dropped. With headers
					// (1,0),(2,0),(3,0) and target (2,0): (1,0) goes, then (2,0) matches and (3,0)
					// goes, leaving (2,0). If nothing matches, the last header in the list is what
					// remains.
					while(_MealsTyps.lstMealsHeader.Count > 1)
					{
						if(((CMealHeader)_MealsTyps.lstMealsHeader[0]).iExtraType == iExtraType && ((CMealHeader)_MealsTyps.lstMealsHeader[0]).iExtraId == iExtraId)
						{
							_MealsTyps.lstMealsHeader.RemoveAt(_MealsTyps.lstMealsHeader.Count - 1);
						}
						else
						{
							_MealsTyps.lstMealsHeader.RemoveAt(0);
						}
					}
				}
			}

			// ByRoom counts the end day itself. A range from day 1 to day 3 gives 3 nodes (days 1,
			// 2, 3) for ByRoom and 2 nodes (days 1, 2) for other groupings. An end before the
			// start gives a negative length, which Array.CreateInstance rejects with an exception.
			if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
				_iDays = (_dtEnd.AddDays(1) - _dtStart).Days;
			else
				_iDays = (_dtEnd - _dtStart).Days;


			// The new array replaces the previous one, so lines added by an earlier Fill are
			// discarded.
			aDates = Array.CreateInstance(typeof(CDinningRoomRpt_DateNode), _iDays);

			CDinningRoomRpt_DateNode dn;

			// Each node gets its own empty list, so Fill can append lines without null checks.
			for(int i = 0; i < aDates.Length; i++)
			{
				dn = new CDinningRoomRpt_DateNode();
				dn.dtDate = _dtStart.AddDays(i);
				dn.lstValues =  new ArrayList();
				aDates.SetValue(dn, i);
			}
		}

		/// <summary>
		/// Fills with no order or reservation-line filter and an empty caller. As a result no
		/// per-person detail lines are recorded, and the KitchenRpt sections run without the bUsed
		/// condition.
		/// </summary>
		public void Fill()
		{
			this.Fill(false, 0, false, 0, "");
		}

		/// <summary>
		/// Runs three day loops that add counts into the lines of aDates. The first reads the
		/// previous day's stays, the second reads DailyStatus meal bitmasks for the day, and the
		/// third reads the day's boards and then four KitchenRpt request sections. Positive
		/// iFilterByOrderId and iFilterByReservationsLineId narrow the queries; bFilterByOrderId
		/// only matters together with the Restaurant caller. An exception stops the rest of the
		/// fill and is logged, not rethrown, and lines already added stay in place.
		/// </summary>
		public void Fill(bool bFilterByOrderId, int iFilterByOrderId, bool bFilterByReservationsLineId, int iFilterByReservationsLineId, string sCaller)
		{
			CRoomMeal Meal;

			CMealsCodes mc = null;

			CDinningRoomRpt_DateNode dn;
			// nextdn is the node of the day after dt, used when a request is filed under the next
			// day.
			CDinningRoomRpt_DateNode nextdn = null;

			CDinningRoomRpt2_Line rl_dn = null;
			CDinningRoomRpt2_Line rl_today;

			#region query
			string sSQL;
			string[] aSQL;
			DataSet ds;
			#endregion

			// Declared outside the try so that the catch can log the reservation line of the last
			// DailyStatus row read.
			int iReservationsLineId = 0;

			#region params

			bool 
				bShowDaily_Persons = false,
				bShowDailyRequests = false;

			// Special board definitions, looked up by board base when the value is in the special
			// range.
			CSpecialBoards cSpecialBoards = new CSpecialBoards(_Token, _mdb);

			// Only the Restaurant caller records per-person detail lines (CRoomMealLines). If the
			// order filter flag is also set, bShowDailyRequests turns on. That skips both
			// DailyStatus loops and, inside the third loop, the DailyStatus query and KitchenRpt
			// sections 2 and 10, leaving sections 3 and 4.
			if(sCaller == "Restaurant")
			{
				bShowDaily_Persons = true;

				if(bFilterByOrderId)
					bShowDailyRequests = true;
			}
			#endregion
			#region Daily Persons
			try
			{
				int iOrderId = 0, iSubItemId, iAddsLineId;
				short iItemId, iRoomId, iResLineId;
				short iAdults, iChilds, iInfants;
				short iAdults_Save, iChilds_Save, iInfants_Save;
				short iMealFlag, iExtraId;
				string 
					sClientName,
					sRemark;

				short 
					iBlockSort;

				int iBoardBase, iMeals;

				DateTime dtFrom, dtTo, dtArrival;
				int iDaysFrom;

				int	iMealTypesIndex;

				CRoomMealLines rml;

				CSpecialBoard spbd;

				CMealParams mp;
				short iMealParamsIndex;

				// Keeps the connection open across the many queries below; the finally block
				// resets the flag.
				_mdb.bKeepConnOpen = true;

				// First loop, skipped when bShowDailyRequests is set. Its end bound matches the
				// node count from Init, so (dt - _dtStart).Days is always a valid index.
				for(DateTime dt = _dtStart; (!bShowDailyRequests && dt < (_eGroupBy == eDinningRoomGroupBy_t.ByRoom ? _dtEnd.AddDays(1) : _dtEnd)); dt = dt.AddDays(1))
				{
					dn = (CDinningRoomRpt_DateNode)aDates.GetValue((dt - _dtStart).Days);

					// DailyStatus holds several queries separated by '~'. Here remarks are
					// stripped and parameters substituted as text before section 4 is taken.
					sSQL = _mdb.SQLQuery("DailyStatus");
					sSQL = _mdb.RemoveRemarks(sSQL);
					sSQL = sSQL.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
					sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
					// The date is dt minus one day, so stays of day d-1 feed the counts on day d's
					// node.
					sSQL = sSQL.Replace("@dtDate", dt.AddDays(-1).ToString("yyyy-MM-dd"));

					sSQL = sSQL.Split('~')[4];

					// String.Replace changes every occurrence of WHERE in the section, so each
					// WHERE clause gets the order condition in front of its own conditions. The
					// same pattern is used for every filter below.
					if(iFilterByOrderId > 0)
						sSQL = sSQL.Replace("WHERE", "WHERE O.iOrderId = " + iFilterByOrderId + " AND ");

					if(iFilterByReservationsLineId > 0)
						sSQL = sSQL.Replace("WHERE", "WHERE R.iLineId = " + iFilterByReservationsLineId + " AND ");

					ds = _mdb.ds(sSQL);

					for(int i = 0; i < ds.Tables[0].Rows.Count; i++)
					{
						// Reset per row so that a failed conversion below gives 0 rather than the
						// previous row's value.
						iBoardBase = 0;

						iItemId			= Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
						iOrderId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
						iSubItemId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
						iReservationsLineId	= Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
						iRoomId			= Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
						iResLineId		= Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
						iBlockSort		= Convert.ToInt16(ds.Tables[0].Rows[i]["iBlockSort"]);

						if(_eGroupBy == eDinningRoomGroupBy_t.ByRes)	sClientName = ds.Tables[0].Rows[i]["sOrderClientName"].ToString();
						else											sClientName =	   ds.Tables[0].Rows[i]["sClientName"].ToString();

						// A board base that fails to convert is swallowed. The row then counts as
						// board base 0 and adds nothing in the board branch.
						try{iBoardBase = Convert.ToInt32(ds.Tables[0].Rows[i]["iBoardBase"]);}catch{}

						iMeals			= Convert.ToInt32(ds.Tables[0].Rows[i]["iMeals"]);

						dtFrom			= Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
						dtTo			= Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]);
						dtArrival		= Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
						iAdults			= Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
						iChilds			= Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
						iInfants		= Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);

						// Only rows with iMeals of -1 are handled here; rows with a meal bitmask
						// are handled by the later loops.
						if(iMeals == -1)
						{
							#region AA
							// Room groupings key lines by sub-item, order and reservation line.
							// Other groupings key by order alone, so in ByRes all rows of one
							// order share a line.
							if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)    rl_dn = this.GetLine((dt - _dtStart).Days, iSubItemId, iOrderId, iResLineId);
							else											rl_dn = this.GetLine((dt - _dtStart).Days, iOrderId);
							
							// A new line gets one empty CRoomMeal per header, so any slot index
							// taken from the header list can be read directly.
							if(rl_dn == null)
							{
								rl_dn = new CDinningRoomRpt2_Line();
								rl_dn.aaMeals = Array.CreateInstance(typeof(CRoomMeal), _MealsTyps.lstMealsHeader.Count);

								for(int j = 0; j < _MealsTyps.lstMealsHeader.Count; j++)
									rl_dn.aaMeals.SetValue(new CRoomMeal(), j);
								
								rl_dn.iOrderId = iOrderId;
								rl_dn.iSubItemId = iSubItemId;
								rl_dn.iResLineId = iResLineId;
								rl_dn.iRoomId = iRoomId;
								rl_dn.iBlockSort = iBlockSort;

								// Room groupings resolve the sub-item name, room name and sort key
								// before the line is stored.
								if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
									this.SetSubItemName(ref rl_dn);

								rl_dn.sClientName = sClientName;
								dn.lstValues.Add(rl_dn);
							}

							#region BB

							// Board bases below the SpecialBoard value are read as bits. Bit 2
							// feeds the header with extra type 1 and extra id 0; bit 4 feeds extra
							// type 2 and extra id 0. A value of 6 feeds both.
							if(iBoardBase < (int)eBoardBase_t.SpecialBoard)
							{
								// Values 0 and 1 add nothing here.
								if(iBoardBase > 1)
								{
									if((iBoardBase & 2) > 0)
									{
										if(iAdults > 0 || iChilds > 0)
										{
											// A negative index from GetMealTypeIndex means the
											// header is not in the list, for example after
											// single-meal trimming, and the count is dropped.
											iMealTypesIndex = _MealsTyps.GetMealTypeIndex(1, 0);

											if(iMealTypesIndex > -1)
											{
												Meal = (CRoomMeal)rl_dn.aaMeals.GetValue(iMealTypesIndex);

												// Board meals add to both the plain counts and the
												// IncludeInPrice counts; KitchenRpt requests later
												// add only to the plain counts.
												Meal.iAdults			+= iAdults;
												Meal.iChilds			+= iChilds;
												Meal.iInfants			+= iInfants;

												Meal.iAdults_IncludeInPrice	+= iAdults;
												Meal.iChilds_IncludeInPrice	+= iChilds;
												Meal.iInfants_IncludeInPrice	+= iInfants;

												// Restaurant callers also keep one CRoomMealLines
												// per contributing row, in a list created on first
												// use.
												if(bShowDaily_Persons)
												{
													rml = new CRoomMealLines();
													rml.iAdults = iAdults;
													rml.iChilds = iChilds;

													try
													{
														// If this conversion fails, the detail line keeps
														// its default reservation id.
														rml.iReservationsLineId	= Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
													}
													catch{}

													if(Meal.lstLines == null)
														Meal.lstLines = new ArrayList();

													Meal.lstLines.Add(rml);
												}
											}
										}
									}

									// Same as bit 2 but for the header with extra type 2. Infants
									// alone, without adults or children, add nothing.
									if((iBoardBase & 4) > 0 && (iAdults > 0 || iChilds > 0))
									{
										iMealTypesIndex = _MealsTyps.GetMealTypeIndex(2, 0);

										if(iMealTypesIndex > -1)
										{
											Meal = (CRoomMeal)rl_dn.aaMeals.GetValue(iMealTypesIndex);

											Meal.iAdults			+= iAdults;
											Meal.iChilds			+= iChilds;
											Meal.iInfants			+= iInfants;

											Meal.iAdults_IncludeInPrice	+= iAdults;
											Meal.iChilds_IncludeInPrice	+= iChilds;
											Meal.iInfants_IncludeInPrice	+= iInfants;

											if(bShowDaily_Persons)
											{
												rml = new CRoomMealLines();
												rml.iAdults = iAdults;
												rml.iChilds = iChilds;

												try
												{
													rml.iReservationsLineId	= Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
												}
												catch{}

												if(Meal.lstLines == null)
													Meal.lstLines = new ArrayList();

												Meal.lstLines.Add(rml);
											}
											
										}
									}
								}
							}
							else
							{
								#region Special Boards
								// Any failure in the special board lookup is swallowed, and the
								// row contributes nothing.
								try
								{
									spbd = cSpecialBoards.GetBoard(Convert.ToInt16(iBoardBase));

									if(spbd != null && spbd.aMeals.Count > 0)
									{
										for(iMealParamsIndex = 0; iMealParamsIndex < spbd.aMeals.Count; iMealParamsIndex++)
										{
											mp = (CMealParams)spbd.aMeals[iMealParamsIndex];
											
											// Only meals flagged Tomorrow are counted here,
											// because the row is the previous day's stay. Meals
											// flagged Today are added by the third loop with the
											// current date.
											if(mp.iMealFlag == Convert.ToInt16(CSpecialBoards.eMealFlag_t.Tomorrow))
											{
												iMealTypesIndex = _MealsTyps.GetMealTypeIndex(mp.iExtraType, mp.iExtraId);

												if(iMealTypesIndex > -1)
												{
													Meal = (CRoomMeal)rl_dn.aaMeals.GetValue(iMealTypesIndex);

													Meal.iAdults			+= iAdults;
													Meal.iChilds			+= iChilds;
													Meal.iInfants			+= iInfants;

													Meal.iAdults_IncludeInPrice	+= iAdults;
													Meal.iChilds_IncludeInPrice	+= iChilds;
													Meal.iInfants_IncludeInPrice	+= iInfants;

													if(bShowDaily_Persons)
													{
														rml = new CRoomMealLines();
														rml.iAdults = iAdults;
														rml.iChilds = iChilds;

														try
														{
															rml.iReservationsLineId	= Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
														}
														catch{}

														if(Meal.lstLines == null)
															Meal.lstLines = new ArrayList();

														Meal.lstLines.Add(rml);
													}
											
												}
											}
										}
									}
								}
								catch{}
								#endregion
							}
							#endregion
							#endregion
						}
					}
				}

				// Second loop. It runs DailyStatus section 5 with the current date and counts rows
				// whose iMeals is a positive bitmask.
				for(DateTime dt = _dtStart; (!bShowDailyRequests && dt < (_eGroupBy == eDinningRoomGroupBy_t.ByRoom ? _dtEnd.AddDays(1) : _dtEnd)); dt = dt.AddDays(1))
				{
					dn = (CDinningRoomRpt_DateNode)aDates.GetValue((dt - _dtStart).Days);

					sSQL = _mdb.SQLQuery("DailyStatus");
					// In this section the split happens before substitution, and RemoveRemarks is
					// not called.
					sSQL = sSQL.Split('~')[5];
					sSQL = sSQL.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
					sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
					sSQL = sSQL.Replace("@dtDate", dt.ToString("yyyy-MM-dd"));


					if(iFilterByOrderId > 0)
						sSQL = sSQL.Replace("WHERE", "WHERE O.iOrderId = " + iFilterByOrderId + " AND ");

					if(iFilterByReservationsLineId > 0)
						sSQL = sSQL.Replace("WHERE", "WHERE R.iLineId = " + iFilterByReservationsLineId + " AND ");


					ds = _mdb.ds(sSQL);

					for(int i = 0; i < ds.Tables[0].Rows.Count; i++)
					{
						iItemId			= Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
						iOrderId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
						iSubItemId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
						iReservationsLineId	= Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
						iRoomId			= Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
						iResLineId		= Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
						iBlockSort		= Convert.ToInt16(ds.Tables[0].Rows[i]["iBlockSort"]);

						if(_eGroupBy == eDinningRoomGroupBy_t.ByRes)	sClientName = ds.Tables[0].Rows[i]["sOrderClientName"].ToString();
						else											sClientName =	   ds.Tables[0].Rows[i]["sClientName"].ToString();

						try{iBoardBase = Convert.ToInt32(ds.Tables[0].Rows[i]["iBoardBase"]);}catch{}

						iMeals			= Convert.ToInt32(ds.Tables[0].Rows[i]["iMeals"]);

						dtFrom			= Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
						dtTo			= Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]);
						dtArrival		= Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
						iAdults			= Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
						iChilds			= Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
						iInfants		= Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);

						// Night index relative to arrival, one less than the day difference:
						// arrival on day 10 and dt on day 12 give 2 - 1 = 1.
						iDaysFrom = (dt - dtArrival).Days - 1;

						// When an active ResNightPrice row exists for that night, its adult, child
						// and infant counts replace the row's counts. Each value comes from its
						// own scalar query.
						sSQL = string.Format("select count(iItemId) from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom);

						if(_mdb.ExecuteIntScalar(sSQL) > 0)
						{
							sSQL = string.Format("select iAdults from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom);
							iAdults = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));

							sSQL = string.Format("select iChilds from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom);
							iChilds = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));

							sSQL = string.Format("select iInfants from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom);
							iInfants = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));
						}

						if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)	rl_dn = this.GetLine((dt - _dtStart).Days, iSubItemId, iOrderId, iResLineId);
						else											rl_dn = this.GetLine((dt - _dtStart).Days, iOrderId);
							
						// Lines are created even when nothing is counted below, so a row without
						// persons still appears as a line with zero meals.
						if(rl_dn == null)
						{
							rl_dn = new CDinningRoomRpt2_Line();
							rl_dn.aaMeals = Array.CreateInstance(typeof(CRoomMeal), _MealsTyps.lstMealsHeader.Count);

							for(int j = 0; j < _MealsTyps.lstMealsHeader.Count; j++)
								rl_dn.aaMeals.SetValue(new CRoomMeal(), j);
								
							rl_dn.iOrderId = iOrderId;
							rl_dn.iSubItemId = iSubItemId;
							rl_dn.iResLineId = iResLineId;
							rl_dn.iRoomId = iRoomId;
							rl_dn.iBlockSort = iBlockSort;
							rl_dn.sClientName = sClientName;

							if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
								this.SetSubItemName(ref rl_dn);

							dn.lstValues.Add(rl_dn);
						}

						// Rows with iMeals of 0 or -1 add nothing in this loop.
						if(iMeals > 0)
						{
							if(iAdults > 0 || iChilds > 0)
							{
								// Meal codes are loaded at most once per Fill, and only when some
								// row needs them.
								if(mc == null)
								{
									mc = new CMealsCodes(_Token, _mdb);
									mc.Fill(_Token.iItemId);
								}
							
								// Walks the powers of two up to iMeals. With iMeals = 6 it tries
								// 1, 2 and 4, matches 2 and 4, and stops at 8.
								for(int iMeal = 1; (iMeals > 0 && iMeal <= iMeals); iMeal = iMeal * 2)
								{
									if((iMeal & iMeals) > 0)
									{
										#region 
										// Bits 2, 4 and 8 map to meal flags 1, 2 and 3 with extra
										// id 0. Any other bit maps to flag 4, with an extra id
										// taken from the meal codes.
										switch(iMeal)
										{
											case 2:
												iMealFlag		= 1;
												iExtraId		= 0;
												break;
											case 4:
												iMealFlag		= 2;
												iExtraId		= 0;
												break;
											case 8:
												iMealFlag		= 3;
												iExtraId		= 0;
												break;
											default:
												iMealFlag		= 4;
												// iloop becomes the smallest k of at least 1 with
												// 2^k >= iMeal: 4 for iMeal 16, and 1 for iMeal 1.
												int iloop = 1;
												while(Math.Pow(2, iloop) < iMeal)
													iloop++;
												
												iExtraId		= mc.iExtraId(_Token.iItemId, iloop);
												break;
										}
										#endregion

										// The (flag, extra id) pair is located in the header list;
										// pairs with no header are dropped.
										iMealTypesIndex = _MealsTyps.GetMealTypeIndex(iMealFlag, iExtraId);

										if(iMealTypesIndex > -1)
										{
											Meal = (CRoomMeal)rl_dn.aaMeals.GetValue(iMealTypesIndex);

											Meal.iAdults			+= iAdults;
											Meal.iChilds			+= iChilds;
											Meal.iInfants			+= iInfants;

											Meal.iAdults_IncludeInPrice	+= iAdults;
											Meal.iChilds_IncludeInPrice	+= iChilds;
											Meal.iInfants_IncludeInPrice	+= iInfants;
										}
									}
								}
							}
						}
					}
				}


				// Third loop. It always runs over the same days, handling board meals for the day
				// itself and then the KitchenRpt request sections.
				for(DateTime dt = _dtStart; dt < (_eGroupBy == eDinningRoomGroupBy_t.ByRoom ? _dtEnd.AddDays(1) : _dtEnd); dt = dt.AddDays(1))
				{
					dn = (CDinningRoomRpt_DateNode)aDates.GetValue((dt - _dtStart).Days);

					#region Breakfast && dinner
					// With bShowDailyRequests set, ds is null and the row loop below does not run.
					if(!bShowDailyRequests)
					{
						sSQL = _mdb.SQLQuery("DailyStatus");
						sSQL = _mdb.RemoveRemarks(sSQL);
						sSQL = sSQL.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
						sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
						// Unlike the first loop, the date here is dt itself.
						sSQL = sSQL.Replace("@dtDate", dt.ToString("yyyy-MM-dd"));

						sSQL = sSQL.Split('~')[4];

						if(iFilterByOrderId > 0)
							sSQL = sSQL.Replace("WHERE", "WHERE O.iOrderId = " + iFilterByOrderId + " AND ");

						if(iFilterByReservationsLineId > 0)
							sSQL = sSQL.Replace("WHERE", "WHERE R.iLineId = " + iFilterByReservationsLineId + " AND ");

						ds = _mdb.ds(sSQL);
					}
					else
						ds = null;

					// The ds null check lets the loop be skipped without a separate branch.
					for(int i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
					{
						iBoardBase = 0;

						iItemId			= Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
						iOrderId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
						iSubItemId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
						iReservationsLineId	= Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
						iRoomId			= Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
						iResLineId		= Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
						iBlockSort		= Convert.ToInt16(ds.Tables[0].Rows[i]["iBlockSort"]);

						if(_eGroupBy == eDinningRoomGroupBy_t.ByRes)	sClientName = ds.Tables[0].Rows[i]["sOrderClientName"].ToString();
						else											sClientName =	   ds.Tables[0].Rows[i]["sClientName"].ToString();

						try{iBoardBase = Convert.ToInt32(ds.Tables[0].Rows[i]["iBoardBase"]);}catch{}

						iMeals			= Convert.ToInt32(ds.Tables[0].Rows[i]["iMeals"]);

						dtFrom			= Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
						dtTo			= Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]);
						dtArrival		= Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
						iAdults			= Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
						// The original counts are saved because the interval checks below may
						// replace them for a single meal bit, and each bit starts again from these
						// values.
						iAdults_Save	= iAdults;
						iChilds			= Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
						iChilds_Save	= iChilds;
						iInfants		= Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);
						iInfants_Save	= iInfants;

						#region AA
						if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)	rl_dn = this.GetLine((dt - _dtStart).Days, iSubItemId, iOrderId, iResLineId);
						else											rl_dn = this.GetLine((dt - _dtStart).Days, iOrderId);
							
						if(rl_dn == null)
						{
							rl_dn = new CDinningRoomRpt2_Line();
							rl_dn.aaMeals = Array.CreateInstance(typeof(CRoomMeal), _MealsTyps.lstMealsHeader.Count);

							for(int j = 0; j < _MealsTyps.lstMealsHeader.Count; j++)
								rl_dn.aaMeals.SetValue(new CRoomMeal(), j);
								
							rl_dn.iOrderId = iOrderId;
							rl_dn.iSubItemId = iSubItemId;
							rl_dn.iResLineId = iResLineId;
							rl_dn.iRoomId = iRoomId;
							rl_dn.iBlockSort = iBlockSort;
							rl_dn.sClientName = sClientName;

							if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
								this.SetSubItemName(ref rl_dn);

							dn.lstValues.Add(rl_dn);
						}
						#endregion

						// A row needs either a board base above 1 or a positive meal mask; rows
						// with neither add nothing.
						if(iBoardBase > 1 || iMeals > 0)
						{
							#region BB
							// For iMeals of -1 the board base decides. Below 20 only dinner bit 8
							// is counted here, since bits 2 and 4 are handled by the first loop
							// from the previous day's rows. Values of 20 and up are special
							// boards.
							if(iMeals == -1)
							{
								if(iBoardBase < 20)
								{
									#region Dinner
									// Bit 8 feeds the header with extra type 3 and extra id 0.
									if((iBoardBase & 8) > 0 && (iAdults > 0 || iChilds > 0))
									{
										iMealTypesIndex = _MealsTyps.GetMealTypeIndex(3, 0);

										if(iMealTypesIndex > -1)
										{
											Meal = (CRoomMeal)rl_dn.aaMeals.GetValue(iMealTypesIndex);

											Meal.iAdults			+= iAdults;
											Meal.iChilds			+= iChilds;
											Meal.iInfants			+= iInfants;

											Meal.iAdults_IncludeInPrice	+= iAdults;
											Meal.iChilds_IncludeInPrice	+= iChilds;
											Meal.iInfants_IncludeInPrice	+= iInfants;

											// Failures while recording the detail line are
											// swallowed; the counts above are already added.
											try
											{
												if(bShowDaily_Persons)
												{
													rml = new CRoomMealLines();
													rml.iAdults = iAdults;
													rml.iChilds = iChilds;
								
													rml.iReservationsLineId	= Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);

													if(Meal.lstLines == null)
														Meal.lstLines = new ArrayList();

													Meal.lstLines.Add(rml);
												}
											}
											catch{}
										}
									}
									#endregion
								}
								else
								{
									#region Special Boards
									try
									{
										spbd = cSpecialBoards.GetBoard(Convert.ToInt16(iBoardBase));

										if(spbd != null && spbd.aMeals.Count > 0)
										{
											for(iMealParamsIndex = 0; iMealParamsIndex < spbd.aMeals.Count; iMealParamsIndex++)
											{
												mp = (CMealParams)spbd.aMeals[iMealParamsIndex];

												// Only special board meals flagged Today are counted
												// here.
												if(mp.iMealFlag == Convert.ToInt16(CSpecialBoards.eMealFlag_t.Today))
												{
													iMealTypesIndex = _MealsTyps.GetMealTypeIndex(mp.iExtraType, mp.iExtraId);

													if(iMealTypesIndex > -1)
													{
														Meal = (CRoomMeal)rl_dn.aaMeals.GetValue(iMealTypesIndex);

														Meal.iAdults			+= iAdults;
														Meal.iChilds			+= iChilds;
														Meal.iInfants			+= iInfants;

														Meal.iAdults_IncludeInPrice	+= iAdults;
														Meal.iChilds_IncludeInPrice	+= iChilds;
														Meal.iInfants_IncludeInPrice	+= iInfants;

														if(bShowDaily_Persons)
														{
															rml = new CRoomMealLines();
															rml.iAdults = iAdults;
															rml.iChilds = iChilds;
															try
															{
																rml.iReservationsLineId	= Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);
															}
															catch{}
														
															if(Meal.lstLines == null)
																Meal.lstLines = new ArrayList();

															Meal.lstLines.Add(rml);
														}
 
													}
												}
											}
										}
									}
									catch{}
									#endregion
								}
							}
							else if(iAdults > 0 || iChilds > 0)
							{
								if(mc == null)
								{
									mc = new CMealsCodes(_Token, _mdb);
									mc.Fill(_Token.iItemId);
								}

								// For a meal mask with persons, each set bit is counted. With a
								// zero mask the loop makes no iterations.
								for(int iMeal = 1; (iMeals > 0 && iMeal <= iMeals); iMeal = iMeal * 2)
								{
									if((iMeal & iMeals) > 0)
									{
										#region 
										switch(iMeal)
										{
											case 2:
												iMealFlag		= 1;
												iExtraId		= 0;
												break;
											case 4:
												iMealFlag		= 2;
												iExtraId		= 0;
												break;
											case 8:
												iMealFlag		= 3;
												iExtraId		= 0;
												break;
											default:
												iMealFlag		= 4;
												int iloop = 1;
												while(Math.Pow(2, iloop) < iMeal)
													iloop++;
												
												iExtraId		= mc.iExtraId(_Token.iItemId, iloop);
												break;
										}
										#endregion

										#region Check Interval
										// Per-bit count selection. Every case starts from the
										// saved counts, so an override for one bit never carries
										// into the next.
										switch(iMeal)
										{
											// Bit 2 takes the ResNightPrice counts of night (dt -
											// arrival) - 1 when an active row exists: arrival on
											// day 10 and dt on day 11 look up night 0.
											case 2:
												iAdults = iAdults_Save;
												iChilds = iChilds_Save;
												iInfants = iInfants_Save;

												iDaysFrom = (dt - dtArrival).Days;

												sSQL = string.Format("select count(iItemId) from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom - 1);

												if(_mdb.ExecuteIntScalar(sSQL) > 0)
												{
													sSQL = string.Format("select iAdults from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom - 1);
													iAdults = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));

													sSQL = string.Format("select iChilds from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom - 1);
													iChilds = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));

													sSQL = string.Format("select iInfants from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom - 1);
													iInfants = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));
												}
												break;
											// Bit 4 uses the night row's counts only when that
											// row's iBoardBase is 15; otherwise the saved counts
											// stand. iBoardBase is overwritten here but not read
											// again for this row.
											case 4:
												iAdults = iAdults_Save;
												iChilds = iChilds_Save;
												iInfants = iInfants_Save;

												iDaysFrom = (dt - dtArrival).Days;

												sSQL = string.Format("select count(iItemId) from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom - 1);

												if(_mdb.ExecuteIntScalar(sSQL) > 0)
												{
													sSQL = string.Format("select iBoardBase from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom - 1);
													iBoardBase = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));

													if(iBoardBase == 15)
													{
														sSQL = string.Format("select iAdults from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom - 1);
														iAdults = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));

														sSQL = string.Format("select iChilds from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom - 1);
														iChilds = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));

														sSQL = string.Format("select iInfants from ResNightPrice where iItemId = {0} and iReservationsLineId = {1} and bActive = 1 and iNightIndex = {2}", iItemId, iReservationsLineId, iDaysFrom - 1);
														iInfants = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));
													}
												}
												break;
											// Every other bit always uses the saved counts.
											default:
												iAdults = iAdults_Save;
												iChilds = iChilds_Save;
												iInfants = iInfants_Save;
												break;
										}
										#endregion

										iMealTypesIndex = _MealsTyps.GetMealTypeIndex(iMealFlag, iExtraId);

										if(iMealTypesIndex > -1)
										{
											Meal = (CRoomMeal)rl_dn.aaMeals.GetValue(iMealTypesIndex);

											Meal.iAdults			+= iAdults;
											Meal.iChilds			+= iChilds;
											Meal.iInfants			+= iInfants;

											Meal.iAdults_IncludeInPrice	+= iAdults;
											Meal.iChilds_IncludeInPrice	+= iChilds;
											Meal.iInfants_IncludeInPrice	+= iInfants;

											if(bShowDaily_Persons)
											{
												try
												{
													rml = new CRoomMealLines();
													rml.iAdults = iAdults;
													rml.iChilds = iChilds;
								
													rml.iReservationsLineId	= Convert.ToInt32(ds.Tables[0].Rows[i]["iReservationsLineId"]);

													if(Meal.lstLines == null)
														Meal.lstLines = new ArrayList();

													Meal.lstLines.Add(rml);
												}
												catch{}
											}
										}
									}
								}
							}
							#endregion
						}
					}
					#endregion

					#region Daily Requests
					// KitchenRpt holds several '~'-separated queries, and sections 2, 10, 3 and 4
					// are used below. @bBreakFastOfTommorow is 1 only for ByRoom.
					sSQL = _mdb.SQLQuery("KitchenRpt");
					sSQL = _mdb.RemoveRemarks(sSQL);
					sSQL = sSQL.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
					sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
					sSQL = sSQL.Replace("@dtDate", dt.ToString("yyyy-MM-dd"));
					sSQL = sSQL.Replace("@bBreakFastOfTommorow", _eGroupBy == eDinningRoomGroupBy_t.ByRoom ? "1" : "0");

					// The query is split once per day, and aSQL is shared by all four sections.
					aSQL = sSQL.Split('~');

					if(!bShowDailyRequests)
					{
						sSQL = aSQL[2];

						if(iFilterByOrderId > 0)
							sSQL = sSQL.Replace("WHERE", "WHERE O.iOrderId = " + iFilterByOrderId + " AND ");

						if(iFilterByReservationsLineId > 0)
							sSQL = sSQL.Replace("WHERE", "WHERE R.iLineId = " + iFilterByReservationsLineId + " AND ");

						// Restaurant callers see only rows with MT.bUsed = 0.
						if(sCaller == "Restaurant")
							sSQL = sSQL.Replace("WHERE", "WHERE MT.bUsed = 0 AND ");

						ds = _mdb.ds(sSQL);
					}
					else
						ds = null;

					for(int i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
					{
						iOrderId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
						iSubItemId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
						iRoomId			= Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
						iResLineId		= Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
						iAddsLineId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iAddsLineId"]);

						// The row's iExtraType serves as the meal flag for the header lookup.
						iMealFlag	= Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
						iExtraId	= Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);
						iAdults		= Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
						iChilds		= Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
						iInfants	= Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);

						sClientName	= ds.Tables[0].Rows[i]["sClientName"].ToString();
						sRemark		= ds.Tables[0].Rows[i]["sRemark"].ToString();


						bool bInRange = false;
						bool bDinnerOfTommorow = false;

						// In ByRoom, requests with meal flag 1 go on the next day's node, which is
						// where GetXml reads extra type 1 meals from. All other requests stay on
						// dt.
						if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
						{
							if(iMealFlag == 1)
							{
								// dt + 1 < end + 1 is the same as dt < _dtEnd. On the last ByRoom
								// node the request is skipped, because no next node exists.
								bInRange = (dn.dtDate.AddDays(1) < _dtEnd.AddDays(1));

								if(bInRange)
								{
									bDinnerOfTommorow = true;
									nextdn = (CDinningRoomRpt_DateNode)aDates.GetValue(dn.dtDate.AddDays(1).Subtract(_dtStart).Days);
									rl_dn = this.GetLine(dn.dtDate.AddDays(1).Subtract(_dtStart).Days, iSubItemId, iOrderId, iResLineId);
								}
							}
							else
							{
								// Always true inside the loop, whose bound is _dtEnd + 1 for
								// ByRoom.
								bInRange = (dn.dtDate < _dtEnd.AddDays(1));

								if(bInRange)
									rl_dn = this.GetLine(dn.dtDate.Subtract(_dtStart).Days, iSubItemId, iOrderId, iResLineId);
							}
						}
						else
						{
							// Always true inside the loop, whose bound is _dtEnd for the other
							// groupings.
							bInRange = (dn.dtDate < _dtEnd);

							if(bInRange)
								rl_dn = this.GetLine(dn.dtDate.Subtract(_dtStart).Days, iOrderId);

						}

						if(bInRange)
						{
							// A new next-day line goes on nextdn. If no same-keyed line exists on
							// dt, an empty one is also added there, so the room has a row on the
							// request's own day too.
							if(rl_dn == null)
							{
								#region Create Line
								rl_dn = new CDinningRoomRpt2_Line();
								rl_dn.aaMeals = Array.CreateInstance(typeof(CRoomMeal), _MealsTyps.lstMealsHeader.Count);

								for(int j = 0; j < _MealsTyps.lstMealsHeader.Count; j++)
									rl_dn.aaMeals.SetValue(new CRoomMeal(), j);
								
								rl_dn.iOrderId = iOrderId;
								rl_dn.iSubItemId = iSubItemId;
								rl_dn.iResLineId = iResLineId;
								rl_dn.iRoomId = iRoomId;
								rl_dn.sClientName = sClientName;

								if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
									this.SetSubItemName(ref rl_dn);

								if(bDinnerOfTommorow)
								{
									nextdn.lstValues.Add(rl_dn);
									rl_today = this.GetLine(dn.dtDate.Subtract(_dtStart).Days, iSubItemId, iOrderId, iResLineId);

									if(rl_today == null)
									{
										rl_today = new CDinningRoomRpt2_Line();
										rl_today.aaMeals = Array.CreateInstance(typeof(CRoomMeal), _MealsTyps.lstMealsHeader.Count);

										for(int j = 0; j < _MealsTyps.lstMealsHeader.Count; j++)
											rl_today.aaMeals.SetValue(new CRoomMeal(), j);
								
										rl_today.iOrderId = iOrderId;
										rl_today.iSubItemId = iSubItemId;
										rl_today.iResLineId = iResLineId;
										rl_today.iRoomId = iRoomId;
										rl_today.sClientName = sClientName;

										dn.lstValues.Add(rl_today);
									}

								}
								else
									dn.lstValues.Add(rl_dn);
								#endregion
							}
					
							// Requests add only to the plain counts, not to IncludeInPrice, and
							// they append the row's remark.
							if(iAdults > 0 || iChilds > 0)
							{
								iMealTypesIndex = _MealsTyps.GetMealTypeIndex(iMealFlag, iExtraId);

								if(iMealTypesIndex > -1)
								{
									Meal = (CRoomMeal)rl_dn.aaMeals.GetValue(iMealTypesIndex);
									
									Meal.iAdults				+= iAdults;
									Meal.iChilds				+= iChilds;
									Meal.iInfants				+= iInfants;
									// Remarks are joined with ' * '. An empty remark plus 'no
									// salt' gives 'no salt'; adding 'late' then gives 'no salt *
									// late'.
									Meal.sRemark				= Meal.sRemark + (Meal.sRemark.Length > 0 ? " * " : "") + sRemark;

									// Detail lines for requests carry the extra id and the
									// adds-line id instead of a reservation line id.
									if(bShowDaily_Persons)
									{
										rml						= new CRoomMealLines();
										rml.iExtraId			= iExtraId;
										rml.iAdults				= iAdults;
										rml.iChilds				= iChilds;
										rml.iAddsLineId			= iAddsLineId;

										if(Meal.lstLines == null)
											Meal.lstLines = new ArrayList();

										Meal.lstLines.Add(rml);
									}
								}
							}
						}
					}
					#endregion

					#region Extras (10)
					// Section 10 is skipped and handled in the same way as section 2.
					if(!bShowDailyRequests)
					{
						sSQL = aSQL[10];

						if(iFilterByOrderId > 0)
							sSQL = sSQL.Replace("WHERE", "WHERE O.iOrderId = " + iFilterByOrderId + " AND ");

						if(iFilterByReservationsLineId > 0)
							sSQL = sSQL.Replace("WHERE", "WHERE R.iLineId = " + iFilterByReservationsLineId + " AND ");

						if(sCaller == "Restaurant")
							sSQL = sSQL.Replace("WHERE", "WHERE MT.bUsed = 0 AND ");

						ds = _mdb.ds(sSQL);
					}
					else
						ds = null;

					for(int i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
					{
						iOrderId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
						iSubItemId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
						iRoomId			= Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
						iResLineId		= Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
						iAddsLineId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iAddsLineId"]);

						iMealFlag	= Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
						iExtraId	= Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);
						iAdults		= Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
						iChilds		= Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
						iInfants	= Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);
						sClientName	= ds.Tables[0].Rows[i]["sClientName"].ToString();
						sRemark		= ds.Tables[0].Rows[i]["sRemark"].ToString();

						bool bInRange = false;
						bool bDinnerOfTommorow = false;

						if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
						{
							#region ByRoom
							if(iMealFlag == 1)
							{
								bInRange = (dn.dtDate.AddDays(1) < _dtEnd.AddDays(1));

								if(bInRange)
								{
									bDinnerOfTommorow = true;
									// As in section 2, a flag 1 request in ByRoom looks for its
									// line on the next node.
									nextdn = (CDinningRoomRpt_DateNode)aDates.GetValue(dn.dtDate.AddDays(1).Subtract(_dtStart).Days);
									rl_dn = this.GetLine(dn.dtDate.AddDays(1).Subtract(_dtStart).Days, iSubItemId, iOrderId, iResLineId);
								}
							}
							else
							{
								bInRange = (dn.dtDate < _dtEnd.AddDays(1));

								if(bInRange)
									rl_dn = this.GetLine(dn.dtDate.Subtract(_dtStart).Days, iSubItemId, iOrderId, iResLineId);
							}
							#endregion
						}
						else
						{
							bInRange = (dn.dtDate < _dtEnd);

							if(bInRange)
								rl_dn = this.GetLine(dn.dtDate.Subtract(_dtStart).Days, iOrderId);
						}		
					
						if(bInRange)
						{
							if(rl_dn == null)
							{
								#region Create Line
								rl_dn = new CDinningRoomRpt2_Line();
								rl_dn.aaMeals = Array.CreateInstance(typeof(CRoomMeal), _MealsTyps.lstMealsHeader.Count);
				
								for(int j = 0; j < _MealsTyps.lstMealsHeader.Count; j++)
									rl_dn.aaMeals.SetValue(new CRoomMeal(), j);
								
								rl_dn.iOrderId = iOrderId;
								rl_dn.iSubItemId = iSubItemId;
								rl_dn.iResLineId = iResLineId;
								rl_dn.iRoomId = iRoomId;
								rl_dn.sClientName = sClientName;

								if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
									this.SetSubItemName(ref rl_dn);

								if(bDinnerOfTommorow)
								{
									nextdn.lstValues.Add(rl_dn);
									rl_today = this.GetLine(dn.dtDate.Subtract(_dtStart).Days, iSubItemId, iOrderId, iResLineId);

									if(rl_today == null)
									{
										rl_today = new CDinningRoomRpt2_Line();
										rl_today.aaMeals = Array.CreateInstance(typeof(CRoomMeal), _MealsTyps.lstMealsHeader.Count);

										for(int j = 0; j < _MealsTyps.lstMealsHeader.Count; j++)
											rl_today.aaMeals.SetValue(new CRoomMeal(), j);
								
										rl_today.iOrderId = iOrderId;
										rl_today.iSubItemId = iSubItemId;
										rl_today.iResLineId = iResLineId;
										rl_today.iRoomId = iRoomId;
										rl_today.sClientName = sClientName;

										dn.lstValues.Add(rl_today);
									}

								}
								else
									dn.lstValues.Add(rl_dn);
								#endregion
							}
					
							// Adults or children are needed; an infants-only request adds nothing.
							if(iAdults > 0 || iChilds > 0)
							{
								iMealTypesIndex = _MealsTyps.GetMealTypeIndex(iMealFlag, iExtraId);

								if(iMealTypesIndex > -1)
								{
									Meal = (CRoomMeal)rl_dn.aaMeals.GetValue(iMealTypesIndex);

									Meal.iAdults		+= iAdults;
									Meal.iChilds		+= iChilds;
									Meal.iInfants		+= iInfants;
									Meal.sRemark		= Meal.sRemark + (Meal.sRemark.Length > 0 ? " * " : "") + sRemark;

									if(bShowDaily_Persons)
									{
										rml					= new CRoomMealLines();
										rml.iExtraId		= iExtraId;
										rml.iAdults			= iAdults;
										rml.iChilds			= iChilds;
										rml.iAddsLineId		= iAddsLineId;

										if(Meal.lstLines == null)
											Meal.lstLines = new ArrayList();

										Meal.lstLines.Add(rml);
									}
								}
							}
						}
					}
					#endregion

					#region Extras (3)
					// Sections 3 and 4 run even when bShowDailyRequests is set. They are skipped
					// whenever a reservation-line filter is given, and they take no
					// reservation-line condition.
					if(iFilterByReservationsLineId == 0)
					{
						sSQL = aSQL[3];

						if(iFilterByOrderId > 0)
							sSQL = sSQL.Replace("WHERE", "WHERE O.iOrderId = " + iFilterByOrderId + " AND ");

						if(sCaller == "Restaurant")
							sSQL = sSQL.Replace("WHERE", "WHERE MT.bUsed = 0 AND ");

						ds = _mdb.ds(sSQL);

						// No null check is needed here, because ds was just loaded.
						for(int i = 0; i < ds.Tables[0].Rows.Count; i++)
						{
							iOrderId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
							iSubItemId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
							iRoomId			= Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
							iResLineId		= Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
							iAddsLineId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iAddsLineId"]);

							iMealFlag	= Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
							iExtraId	= Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);
							iAdults		= Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
							iChilds		= Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
							iInfants	= Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);
							sClientName	= ds.Tables[0].Rows[i]["sClientName"].ToString();
							sRemark		= ds.Tables[0].Rows[i]["sRemark"].ToString();

							// In ByRoom, meal flag 1 is looked up on the following day's node
							// (index + 1). As in sections 2 and 10, such rows on the last day
							// are skipped.
							if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
							{
								if(iMealFlag == 1 && dt >= _dtEnd)
									continue;

								if(iMealFlag == 1)
									rl_dn = this.GetLine((dt - _dtStart).Days + 1, iSubItemId, iOrderId, iResLineId);
								else
									rl_dn = this.GetLine((dt - _dtStart).Days, iSubItemId, iOrderId, iResLineId);
							}
							else
								rl_dn = this.GetLine((dt - _dtStart).Days, iOrderId);

							if(rl_dn == null)
							{
								#region Create Line
								rl_dn = new CDinningRoomRpt2_Line();
								rl_dn.aaMeals = Array.CreateInstance(typeof(CRoomMeal), _MealsTyps.lstMealsHeader.Count);

								for(int j = 0; j < _MealsTyps.lstMealsHeader.Count; j++)
									rl_dn.aaMeals.SetValue(new CRoomMeal(), j);

								rl_dn.iOrderId = iOrderId;
								rl_dn.iSubItemId = iSubItemId;
								rl_dn.iResLineId = iResLineId;
								rl_dn.iRoomId = iRoomId;
								rl_dn.sClientName = sClientName;

								if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
									this.SetSubItemName(ref rl_dn);

								if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom && iMealFlag == 1)
								{
									// (dt - _dtStart).Days + 1 is a valid index because last-day
									// flag 1 rows were skipped above.
									nextdn = (CDinningRoomRpt_DateNode)aDates.GetValue((dt - _dtStart).Days + 1);
									nextdn.lstValues.Add(rl_dn);
								}
								else
									dn.lstValues.Add(rl_dn);
								#endregion
							}

							// As in the other request sections, only plain counts and the remark
							// are updated.
							if(iAdults > 0 || iChilds > 0)
							{
								iMealTypesIndex = _MealsTyps.GetMealTypeIndex(iMealFlag, iExtraId);

								if(iMealTypesIndex > -1)
								{
									// The counts go to rl_dn; in ByRoom a breakfast's rl_dn is this
									// row's own line on the next day.
									Meal = (CRoomMeal)rl_dn.aaMeals.GetValue(iMealTypesIndex);

									Meal.iAdults		+= iAdults;
									Meal.iChilds		+= iChilds;
									Meal.iInfants		+= iInfants;
									Meal.sRemark		= Meal.sRemark + (Meal.sRemark.Length > 0 ? " * " : "") + sRemark;

									if(bShowDaily_Persons)
									{
										rml					= new CRoomMealLines();
										rml.iExtraId		= iExtraId;
										rml.iAdults			= iAdults;
										rml.iChilds			= iChilds;
										rml.iAddsLineId		= iAddsLineId;

										if(Meal.lstLines == null)
											Meal.lstLines = new ArrayList();

										Meal.lstLines.Add(rml);
									}
								}
							}
						}
					}
					#endregion

					#region Extras (4)
					// Section 4 works like section 3. In addition, for ByRoom flag 1 requests it
					// makes sure a same-keyed line exists on dt, and in ByRoomSingleMeal it counts
					// only meal flag 1.
					if(iFilterByReservationsLineId == 0)
					{
						sSQL = aSQL[4];

						if(iFilterByOrderId > 0)
							sSQL = sSQL.Replace("WHERE", "WHERE O.iOrderId = " + iFilterByOrderId + " AND ");

						if(sCaller == "Restaurant")
							sSQL = sSQL.Replace("WHERE", "WHERE MT.bUsed = 0 AND ");

						ds = _mdb.ds(sSQL);

						for(int i = 0; i < ds.Tables[0].Rows.Count; i++)
						{
							iOrderId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
							iSubItemId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
							iRoomId			= Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
							iResLineId		= Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);
							iAddsLineId		= Convert.ToInt32(ds.Tables[0].Rows[i]["iAddsLineId"]);

							iMealFlag	= Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
							iExtraId	= Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);
							iAdults		= Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
							iChilds		= Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);
							iInfants	= Convert.ToInt16(ds.Tables[0].Rows[i]["iInfants"]);
							sClientName	= ds.Tables[0].Rows[i]["sClientName"].ToString();
							sRemark		= ds.Tables[0].Rows[i]["sRemark"].ToString();

							if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
							{
								#region ByRoom
								if(iMealFlag == 1 && dt >= _dtEnd)
									continue;

								if(iMealFlag == 1)
								{
									rl_dn = this.GetLine((dt - _dtStart).Days + 1, iSubItemId, iOrderId, iResLineId);
									// Makes sure the room also has a line on dt, named through
									// SetSubItemName, even when all its counts fall on the next
									// day.
									rl_today = this.GetLine((dt - _dtStart).Days, iSubItemId, iOrderId, iResLineId);

									if(rl_today == null)
									{
										rl_today = new CDinningRoomRpt2_Line();
										rl_today.aaMeals = Array.CreateInstance(typeof(CRoomMeal), _MealsTyps.lstMealsHeader.Count);

										for(int j = 0; j < _MealsTyps.lstMealsHeader.Count; j++)
											rl_today.aaMeals.SetValue(new CRoomMeal(), j);

										rl_today.iOrderId = iOrderId;
										rl_today.iSubItemId = iSubItemId;
										rl_today.iResLineId = iResLineId;
										rl_today.iRoomId = iRoomId;
										rl_today.sClientName = sClientName;

										if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
											this.SetSubItemName(ref rl_today);

										dn.lstValues.Add(rl_today);
									}
								}
								else
									rl_dn = this.GetLine((dt - _dtStart).Days, iSubItemId, iOrderId, iResLineId);
								#endregion
							}
							else
								rl_dn = this.GetLine((dt - _dtStart).Days, iOrderId);
					
							if(rl_dn == null)
							{
								#region Create Line
								rl_dn = new CDinningRoomRpt2_Line();
								rl_dn.aaMeals = Array.CreateInstance(typeof(CRoomMeal), _MealsTyps.lstMealsHeader.Count);
				
								for(int j = 0; j < _MealsTyps.lstMealsHeader.Count; j++)
									rl_dn.aaMeals.SetValue(new CRoomMeal(), j);
								
								rl_dn.iOrderId = iOrderId;
								rl_dn.iSubItemId = iSubItemId;
								rl_dn.iResLineId = iResLineId;
								rl_dn.iRoomId = iRoomId;
								rl_dn.sClientName = sClientName;

								if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom || _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
									this.SetSubItemName(ref rl_dn);

								if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom && iMealFlag == 1)
								{
									nextdn = (CDinningRoomRpt_DateNode)aDates.GetValue((dt - _dtStart).Days + 1);
									nextdn.lstValues.Add(rl_dn);
								}
								else
									dn.lstValues.Add(rl_dn);
								#endregion
							}
					
							if(iAdults > 0 || iChilds > 0)
							{
								#region ADD
								// In ByRoomSingleMeal only meal flag 1 rows are counted; every
								// other grouping counts all rows.
								bool bRun = true;

								if(_eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
								{
									if(iMealFlag == 1)
										bRun = true;
									else
										bRun = false;
								}

								if(bRun)
								{
									// Errors here are logged with the meal flag, and only this row
									// is skipped instead of the whole fill.
									try
									{
										iMealTypesIndex = _MealsTyps.GetMealTypeIndex(iMealFlag, iExtraId);

										if(iMealTypesIndex > -1)
										{
											Meal = (CRoomMeal)rl_dn.aaMeals.GetValue(iMealTypesIndex);

											Meal.iAdults		+= iAdults;
											Meal.iChilds		+= iChilds;
											Meal.iInfants		+= iInfants;
											Meal.sRemark		= Meal.sRemark + (Meal.sRemark.Length > 0 ? " * " : "") + sRemark;

											if(bShowDaily_Persons)
											{
												rml					= new CRoomMealLines();
												rml.iExtraId		= iExtraId;
												rml.iAdults			= iAdults;
												rml.iChilds			= iChilds;
												rml.iAddsLineId		= iAddsLineId;

												if(Meal.lstLines == null)
													Meal.lstLines = new ArrayList();

												Meal.lstLines.Add(rml);
											}

										}
									}
									catch
									{
										EldeTro.CLogger.LogErr("MealsTyps.GetMealTypeIndex(iExtraType, iExtraId " + iMealFlag);
									}
								}
								#endregion
							}
						}
					}
					#endregion
				}
			}
			catch(Exception x)
			{
				// Any other exception ends the fill, so the remaining days and sections are not
				// processed. The error is logged with the last DailyStatus reservation line id and
				// is not rethrown.
				EldeTro.CLogger.LogErr("FillMeals iReservationsLineId:" + iReservationsLineId, x);
			}
			finally
			{
				// Runs on success and on failure alike.
				_mdb.bKeepConnOpen = false;
			}
			#endregion

		}

		/// <summary>
		/// Scans one day's lines in order and returns the first with the given order id, or null
		/// when none matches. An index outside aDates throws from GetValue.
		/// </summary>
		private CDinningRoomRpt2_Line GetLine(int iDayIndex, int iOrderId)
		{
			CDinningRoomRpt2_Line rm = null;

			CDinningRoomRpt_DateNode dn = (CDinningRoomRpt_DateNode)aDates.GetValue(iDayIndex);

			for(int i = 0; i < dn.lstValues.Count; i++)
			{
				rm = (CDinningRoomRpt2_Line)dn.lstValues[i];

				if(rm.iOrderId == iOrderId)
					return rm;
			}

			return null;
		}

		/// <summary>
		/// Same scan, but sub-item, order and reservation line must all match.
		/// </summary>
		private CDinningRoomRpt2_Line GetLine(int iDayIndex, int iSubItemId, int iOrderId, short iResLineId)
		{
			CDinningRoomRpt2_Line rm = null;

			CDinningRoomRpt_DateNode dn = (CDinningRoomRpt_DateNode)aDates.GetValue(iDayIndex);

			for(int i = 0; i < dn.lstValues.Count; i++)
			{
				rm = (CDinningRoomRpt2_Line)dn.lstValues[i];

				if(rm.iSubItemId == iSubItemId && rm.iOrderId == iOrderId && rm.iResLineId == iResLineId)
					return rm;
			}

			return null;
		}

		/// <summary>
		/// Returns line iLine of the first date node only, or null when iLine is out of range. An
		/// empty aDates throws, because the node lookup sits outside the try.
		/// </summary>
		public CDinningRoomRpt2_Line GetDinningRoomRpt_ByOrder_Line(int iLine)
		{
			int iIndex = 0;
			CDinningRoomRpt_DateNode dn = (CDinningRoomRpt_DateNode)aDates.GetValue(iIndex);
			
			try{return (CDinningRoomRpt2_Line)dn.lstValues[iLine];}
			catch{return null;}
		}

		/// <summary>
		/// Serializes the filled nodes into a NewDataSet XML string. It writes a header with report
		/// settings and the meal names, then a layout chosen by grouping with per-day rows and
		/// totals and a grand total, plus remark blocks for some groupings.
		/// </summary>
		public string GetXml(string sRptName)
		{
			XmlDocument doc = new XmlDocument();

			XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
			
			XmlElement 
				root, child, child2, child3, grandchild, grandchild2, grandchild3, grandchild4, day;
			XmlText
				text;

			CRoomMeal Meal;

			root = doc.CreateElement("NewDataSet");
			// With no document element yet, the declaration becomes the first node, and the root
			// is appended after it.
			doc.InsertBefore(dec, doc.DocumentElement); 
			doc.AppendChild(root);

			#region Rpt Name,dir,Lang
			child = doc.CreateElement("sRpt");
			text = doc.CreateTextNode(sRptName.ToString());
			child.AppendChild(text);
			root.AppendChild(child);

			child = doc.CreateElement("dir");
			text = doc.CreateTextNode(_Token.eLangDir.ToString());
			child.AppendChild(text);
			root.AppendChild(child);
			
			child = doc.CreateElement("iLang");
			text = doc.CreateTextNode(((int)_Token.eLang).ToString());
			child.AppendChild(text);
			root.AppendChild(child);
			#endregion

			// The grouping is written as its integer value.
			child = doc.CreateElement("eGroupBy");
			text = doc.CreateTextNode(((int)_eGroupBy).ToString());
			child.AppendChild(text);
			root.AppendChild(child);

			child = doc.CreateElement("iMealsCount");
			text = doc.CreateTextNode(_MealsTyps.lstMealsHeader.Count.ToString());
			child.AppendChild(text);
			root.AppendChild(child);

			#region Filter
			// The three named groupings get these report settings as fixed values.
			if(_eGroupBy == eDinningRoomGroupBy_t.ByRes || _eGroupBy == eDinningRoomGroupBy_t.ByRoom ||  _eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
			{
				child = doc.CreateElement("iFilter");
				text = doc.CreateTextNode("1");
				child.AppendChild(text);
				root.AppendChild(child);

				child = doc.CreateElement("bShowDates");
				text = doc.CreateTextNode("1");
				child.AppendChild(text);
				root.AppendChild(child);

				child = doc.CreateElement("bForPrint");
				text = doc.CreateTextNode("1");
				child.AppendChild(text);
				root.AppendChild(child);

				child = doc.CreateElement("ePeriod");
				text = doc.CreateTextNode("2");
				child.AppendChild(text);
				root.AppendChild(child);
			}
			#endregion

			// bHeadOffice is written only when true and is absent otherwise.
			if(_Token.bHeadOffice)
			{
				child = doc.CreateElement("bHeadOffice");
				text = doc.CreateTextNode("1");
				child.AppendChild(text);
				root.AppendChild(child);
			}

			// Meal names in header order; every Meal list below follows the same order.
			grandchild4 = doc.CreateElement("MealsList");
			root.AppendChild(grandchild4);
			
			for(int i = 0; i < _MealsTyps.lstMealsHeader.Count; i++)
			{
				child2 = doc.CreateElement("Meals");
				grandchild4.AppendChild(child2);
				
				grandchild = doc.CreateElement("Meal");
				child2.AppendChild(grandchild);
				
				CMealHeader mh = (CMealHeader)_MealsTyps.lstMealsHeader[i];

				child = doc.CreateElement("sName");
				text = doc.CreateTextNode(mh.sDesc);
				child.AppendChild(text);
				grandchild.AppendChild(child);
			}

			#region Cal
			// Per-day sums, reset at the start of each day.
			Array iAdults	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
			Array iChilds	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
			Array iInfants	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);

			Array iAdults_IncludeInPrice	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
			Array iChilds_IncludeInPrice	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
			Array iInfants_IncludeInPrice	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);

			// Grand sums across all days, never reset.
			Array iTotalAdults	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
			Array iTotalChilds	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
			Array iTotalInfants	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);

			Array iTotalAdults_IncludeInPrice	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
			Array iTotalChilds_IncludeInPrice	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);
			Array iTotalInfants_IncludeInPrice	= Array.CreateInstance(typeof(int), _MealsTyps.lstMealsHeader.Count);

			for(int i = 0; i < iAdults.Length; i++)
			{
				iTotalAdults_IncludeInPrice.SetValue(0, i);
				iTotalChilds_IncludeInPrice.SetValue(0, i);
				iTotalInfants_IncludeInPrice.SetValue(0, i);

				iTotalAdults.SetValue(0, i);
				iTotalChilds.SetValue(0, i);
				iTotalInfants.SetValue(0, i);
			}
			#endregion

			// By Orders
			if(_eGroupBy == eDinningRoomGroupBy_t.ByRes || (int)_eGroupBy == 0)
			{
				#region Cal Meals

				// Layout for ByRes and for a grouping whose integer value is 0. iIndex advances
				// with dt, so it always equals (dt - _dtStart).Days.
				int iIndex = 0;
				// Days run from _dtStart up to but not including _dtEnd, matching the node count
				// Init makes for these groupings.
				for(DateTime dt = _dtStart; dt < _dtEnd; dt = dt.AddDays(1))
				{
					for(int i = 0; i < iAdults.Length; i++)
					{
						iAdults.SetValue(0, i);
						iChilds.SetValue(0, i);
						iInfants.SetValue(0, i);

						iAdults_IncludeInPrice.SetValue(0, i);
						iChilds_IncludeInPrice.SetValue(0, i);
						iInfants_IncludeInPrice.SetValue(0, i);
					}

					day = doc.CreateElement("DayDevide");
					root.AppendChild(day);

					// Each day gets a DayDevide element with its date and localized weekday name.
					CDinningRoomRpt_DateNode dn = (CDinningRoomRpt_DateNode)aDates.GetValue(iIndex++);
					
					#region Date
					child2 = doc.CreateElement("dtDate");
					text = doc.CreateTextNode(dn.dtDate.ToShortDateString());
					child2.AppendChild(text);
					day.AppendChild(child2);
					
					child2 = doc.CreateElement("sDayWeek");
					text = doc.CreateTextNode(CMisc.sDayOfWeek((int)dn.dtDate.DayOfWeek, _Token.eLang));
					child2.AppendChild(text);
					day.AppendChild(child2);
					#endregion

					for(int iLinesIndex = 0; iLinesIndex < dn.lstValues.Count; iLinesIndex++)
					{
                        // Only lines whose bHasPersons is true become Room elements, and only
                        // those lines enter the totals.
                        if (((CDinningRoomRpt2_Line)dn.lstValues[iLinesIndex]).bHasPersons == true)
                        {
                            grandchild = doc.CreateElement("Room");
                            day.AppendChild(grandchild);

                            child2 = doc.CreateElement("Day");
                            grandchild.AppendChild(child2);

                            child3 = doc.CreateElement("iOrderId");
                            text = doc.CreateTextNode(((CDinningRoomRpt2_Line)dn.lstValues[iLinesIndex]).iOrderId.ToString());
                            child3.AppendChild(text);
                            child2.AppendChild(child3);

                            child3 = doc.CreateElement("sClientName");
                            text = doc.CreateTextNode(((CDinningRoomRpt2_Line)dn.lstValues[iLinesIndex]).sClientName);
                            child3.AppendChild(text);
                            child2.AppendChild(child3);

                            child3 = doc.CreateElement("Meals");
                            grandchild.AppendChild(child3);


                            // Writes one Meal element per header, in header order, even when all
                            // of its counts are zero.
                            for (int iMealIndex = 0; iMealIndex < _MealsTyps.lstMealsHeader.Count; iMealIndex++)
                            {
                                grandchild2 = doc.CreateElement("Meal");
                                child3.AppendChild(grandchild2);

                                Meal = (CRoomMeal)((CDinningRoomRpt2_Line)dn.lstValues[iLinesIndex]).aaMeals.GetValue(iMealIndex);

                                if (Meal != null)
                                {
                                    child = doc.CreateElement("iAdults");
                                    text = doc.CreateTextNode(Meal.iAdults.ToString());
                                    child.AppendChild(text);
                                    grandchild2.AppendChild(child);

                                    child = doc.CreateElement("iChilds");
                                    text = doc.CreateTextNode(Meal.iChilds.ToString());
                                    child.AppendChild(text);
                                    grandchild2.AppendChild(child);

                                    child = doc.CreateElement("iInfants");
                                    text = doc.CreateTextNode(Meal.iInfants.ToString());
                                    child.AppendChild(text);
                                    grandchild2.AppendChild(child);

                                    child = doc.CreateElement("iAdults_IncludeInPrice");
                                    text = doc.CreateTextNode(Meal.iAdults_IncludeInPrice.ToString());
                                    child.AppendChild(text);
                                    grandchild2.AppendChild(child);

                                    child = doc.CreateElement("iChilds_IncludeInPrice");
                                    text = doc.CreateTextNode(Meal.iChilds_IncludeInPrice.ToString());
                                    child.AppendChild(text);
                                    grandchild2.AppendChild(child);

                                    child = doc.CreateElement("iInfants_IncludeInPrice");
                                    text = doc.CreateTextNode(Meal.iInfants_IncludeInPrice.ToString());
                                    child.AppendChild(text);
                                    grandchild2.AppendChild(child);

                                    #region Remark length

                                    child = doc.CreateElement("sRemark");
                                    text = doc.CreateTextNode(Meal.sRemark);
                                    child.AppendChild(text);
                                    grandchild2.AppendChild(child);

                                    child = doc.CreateElement("iRemarkLength");
                                    text = doc.CreateTextNode(Meal.sRemark.Length.ToString());
                                    child.AppendChild(text);
                                    grandchild2.AppendChild(child);

                                    #endregion

                                    #region Cal

                                    // The day sums and the grand sums grow together here, so both
                                    // match the rows written.
                                    iAdults.SetValue((int)iAdults.GetValue(iMealIndex) + Meal.iAdults, iMealIndex);
                                    iChilds.SetValue((int)iChilds.GetValue(iMealIndex) + Meal.iChilds, iMealIndex);
                                    iInfants.SetValue((int)iInfants.GetValue(iMealIndex) + Meal.iInfants, iMealIndex);

                                    iAdults_IncludeInPrice.SetValue((int)iAdults_IncludeInPrice.GetValue(iMealIndex) + Meal.iAdults_IncludeInPrice, iMealIndex);
                                    iChilds_IncludeInPrice.SetValue((int)iChilds_IncludeInPrice.GetValue(iMealIndex) + Meal.iChilds_IncludeInPrice, iMealIndex);
                                    iInfants_IncludeInPrice.SetValue((int)iInfants_IncludeInPrice.GetValue(iMealIndex) + Meal.iInfants_IncludeInPrice, iMealIndex);

                                    iTotalAdults.SetValue((int)iTotalAdults.GetValue(iMealIndex) + Meal.iAdults, iMealIndex);
                                    iTotalChilds.SetValue((int)iTotalChilds.GetValue(iMealIndex) + Meal.iChilds, iMealIndex);
                                    iTotalInfants.SetValue((int)iTotalInfants.GetValue(iMealIndex) + Meal.iInfants, iMealIndex);

                                    iTotalAdults_IncludeInPrice.SetValue((int)iTotalAdults_IncludeInPrice.GetValue(iMealIndex) + Meal.iAdults_IncludeInPrice, iMealIndex);
                                    iTotalChilds_IncludeInPrice.SetValue((int)iTotalChilds_IncludeInPrice.GetValue(iMealIndex) + Meal.iChilds_IncludeInPrice, iMealIndex);
                                    iTotalInfants_IncludeInPrice.SetValue((int)iTotalInfants_IncludeInPrice.GetValue(iMealIndex) + Meal.iInfants_IncludeInPrice, iMealIndex);

                                    #endregion
                                }
                            }
                        }
					}

					#region Total
					grandchild2 = doc.CreateElement("Total");
					day.AppendChild(grandchild2);

					// Day total per meal, in header order.
					for(int j = 0; j < iAdults.Length; j++)
					{
						child3 = doc.CreateElement("Meal");
						grandchild2.AppendChild(child3);

						child = doc.CreateElement("iPersons");
						// iPersons is adults plus children, with infants reported separately: 3
						// adults, 2 children and 1 infant give 5.
						text = doc.CreateTextNode((Convert.ToInt32(iAdults.GetValue(j)) + Convert.ToInt32(iChilds.GetValue(j))).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iAdults");
						text = doc.CreateTextNode(iAdults.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iChilds");
						text = doc.CreateTextNode(iChilds.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iInfants");
						text = doc.CreateTextNode(iInfants.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iPersons_IncludeInPrice");
						text = doc.CreateTextNode((Convert.ToInt32(iAdults_IncludeInPrice.GetValue(j)) + Convert.ToInt32(iChilds_IncludeInPrice.GetValue(j))).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iAdults_IncludeInPrice");
						text = doc.CreateTextNode(iAdults_IncludeInPrice.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iChilds_IncludeInPrice");
						text = doc.CreateTextNode(iChilds_IncludeInPrice.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iInfants_IncludeInPrice");
						text = doc.CreateTextNode(iInfants_IncludeInPrice.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);
					}
					#endregion

					#region Remarks
					// Booking remarks for each day, written only for ByRes.
					if(_eGroupBy == eDinningRoomGroupBy_t.ByRes)
					{
						string 
							sSQL = "";
						sSQL = _mdb.SQLQuery("KitchenRpt");

						sSQL = sSQL.Split('~')[9];

						// The two date predicates are rewritten before @dtStart is replaced,
						// because their search strings contain the literal @dtStart and would not
						// match afterwards. The result keeps stays that cover dt and orders with
						// iResMode 7 that start on dt.
						sSQL = sSQL.Replace("(R.iLineId is not null and '@dtStart' <= R.dtStart and R.dtStart <= '@dtEnd')", "(R.iLineId is not null and '@dtStart' between R.dtStart and R.dtEnd)");
						sSQL = sSQL.Replace("(O.iResMode = 7 and '@dtStart' <= O.dtStart and O.dtStart <= '@dtEnd')", "(O.iResMode = 7 and '@dtStart' = O.dtStart)");
						sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
						sSQL = sSQL.Replace("@dtStart", dt.ToString("yyyy-MM-dd"));
						
						DataSet 
							dsRemarks = _mdb.ds(sSQL);

						grandchild = doc.CreateElement("Remarks");
						day.AppendChild(grandchild);

						#region linesCount
						// iLinesCount counts every returned row, including rows later skipped
						// because their remark is empty.
						child = doc.CreateElement("iLinesCount");
						text = doc.CreateTextNode(dsRemarks.Tables[0].Rows.Count.ToString());
						child.AppendChild(text);
						grandchild.AppendChild(child);
						#endregion

						for(int iRemarkIndex = 0; iRemarkIndex < dsRemarks.Tables[0].Rows.Count; iRemarkIndex++)
						{
							DataRow 
								dr = dsRemarks.Tables[0].Rows[iRemarkIndex];
							short 
								iItemId			= 0;
							int 
								iOrderId		= 0;

							#region clients name
							// Resolves the client's full name into the row. On failure the query's
							// own sFullName stays, and iItemId or iOrderId may stay 0 for the
							// remark lookup below.
							try
							{
								iItemId = Convert.ToInt16(dr["iItemId"]);
								iOrderId = Convert.ToInt32(dr["iOrderId"]);

								CClientLight cc = new CClientLight(iItemId, _mdb);

								cc.iClientId = Convert.ToInt32(dr["iClientId"]);

								dr["sFullName"] = cc.sFullName;
							}
							catch{}
							#endregion

							#region Remarks
							try
							{
								// Loads the booking remark for the order and overwrites the
								// query's sRemark; failures are swallowed.
								CalvoNix.CtblRemarkLine _cTblOrderTextLine = new CalvoNix.CtblRemarkLine(_mdb, null);
								_cTblOrderTextLine.iItemId = iItemId;
								_cTblOrderTextLine.etblTextRefType = CalvoNix.etblTextRefType_t.BookingRemark;
								_cTblOrderTextLine.iRefId = iOrderId;

								_cTblOrderTextLine.LoadFromDB();

								dr["sRemark"] = _cTblOrderTextLine.sRemark;
							}catch{}
							#endregion
					
							string sRemark = dr["sRemark"].ToString();

							// Rows with an empty remark are not written.
							if(sRemark != null && sRemark.Length > 0)
							{
								child2 = doc.CreateElement("Remark");
								grandchild.AppendChild(child2);

								#region dates
								DateTime 
									dtFrom = Convert.ToDateTime(dr["dtStart"]);

								child = doc.CreateElement("dtDate");
								text = doc.CreateTextNode(dtFrom.ToShortDateString());
								child.AppendChild(text);
								child2.AppendChild(child);
								#endregion
								#region Members
								child = doc.CreateElement("iOrderId");
								text = doc.CreateTextNode(dr["iOrderId"].ToString());
								child.AppendChild(text);
								child2.AppendChild(child);

								child = doc.CreateElement("iClientId");
								text = doc.CreateTextNode(dr["iClientId"].ToString());
								child.AppendChild(text);
								child2.AppendChild(child);

								child = doc.CreateElement("sFullName");
								text = doc.CreateTextNode(dr["sFullName"].ToString());
								child.AppendChild(text);
								child2.AppendChild(child);
								#endregion							

								#region Lines
								// Each line of the remark becomes its own sRemark/sLine element.
								string[] sss = sRemark.Split('\n');

								for(int iLine = 0; iLine < sss.Length; iLine++)
								{
									grandchild3 = doc.CreateElement("sRemark");
									child2.AppendChild(grandchild3);

									child = doc.CreateElement("sLine");
									text = doc.CreateTextNode(sss[iLine]);
									child.AppendChild(text);
									grandchild3.AppendChild(child);
								}
								#endregion
							}
						}
					}
					#endregion
				}
				#endregion

				#region Total
				// Grand total for the whole range, written after all day elements.
				grandchild2 = doc.CreateElement("Total");
				root.AppendChild(grandchild2);

				for(int j = 0; j < iTotalAdults.Length; j++)
				{
					child3 = doc.CreateElement("Meal");
					grandchild2.AppendChild(child3);

					child = doc.CreateElement("iPersons");
					text = doc.CreateTextNode((Convert.ToInt32(iTotalAdults.GetValue(j)) + Convert.ToInt32(iTotalChilds.GetValue(j))).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iAdults");
					text = doc.CreateTextNode(iTotalAdults.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iChilds");
					text = doc.CreateTextNode(iTotalChilds.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iInfants");
					text = doc.CreateTextNode(iTotalInfants.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iPersons_IncludeInPrice");
					text = doc.CreateTextNode((Convert.ToInt32(iTotalAdults_IncludeInPrice.GetValue(j)) + Convert.ToInt32(iTotalChilds_IncludeInPrice.GetValue(j))).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iAdults_IncludeInPrice");
					text = doc.CreateTextNode(iTotalAdults_IncludeInPrice.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iChilds_IncludeInPrice");
					text = doc.CreateTextNode(iTotalChilds_IncludeInPrice.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iInfants_IncludeInPrice");
					text = doc.CreateTextNode(iTotalInfants_IncludeInPrice.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);
				}
				#endregion
			}
			// By Rooms
			else if(_eGroupBy == eDinningRoomGroupBy_t.ByRoom)
			{		
				#region Cal

				// ByRoom layout: one row per room line, with extra type 1 meals read from the next
				// day's node.
				int iIndex = 0;
				for(DateTime dt = _dtStart; dt < _dtEnd; dt = dt.AddDays(1))
				{
					for(int i = 0; i < iAdults.Length; i++)
					{
						iAdults.SetValue(0, i);
						iChilds.SetValue(0, i);
						iInfants.SetValue(0, i);
					}

					day = doc.CreateElement("DayDevide");
					root.AppendChild(day);

					CDinningRoomRpt_DateNode dn = (CDinningRoomRpt_DateNode)aDates.GetValue(iIndex++);
					CDinningRoomRpt_DateNode dn_tommorow = null;
					// This is always true inside the loop (dt < _dtEnd), and ByRoom has one more
					// node than the loop visits, so dn_tommorow is the node at iIndex, the day
					// after dn.
					if(dt.AddDays(1) < _dtEnd.AddDays(1))
						dn_tommorow = (CDinningRoomRpt_DateNode)aDates.GetValue(iIndex);
					
					#region Date
					child2 = doc.CreateElement("dtDate");
					text = doc.CreateTextNode(dn.dtDate.ToShortDateString());
					child2.AppendChild(text);
					day.AppendChild(child2);
					
					child2 = doc.CreateElement("sDayWeek");
					text = doc.CreateTextNode(CMisc.sDayOfWeek((int)dn.dtDate.DayOfWeek, _Token.eLang));
					child2.AppendChild(text);
					day.AppendChild(child2);
					#endregion

					// When today has no lines, the row count comes from tomorrow's node, so a room
					// whose only entries are on the next day still gets rows.
					int iLines = dn.lstValues.Count;

					if(iLines == 0)
						iLines = dn_tommorow.lstValues.Count;

					for(int iLinesIndex = 0; iLinesIndex < iLines; iLinesIndex++)
					{
						bool bHasPersons = false;
						grandchild = doc.CreateElement("Room");
						day.AppendChild(grandchild);
						
						CDinningRoomRpt2_Line rmLine;

						// Row identity comes from today's line when there is one, and otherwise
						// from tomorrow's line at the same position.
						if(dn.lstValues.Count > 0)
							rmLine = (CDinningRoomRpt2_Line)dn.lstValues[iLinesIndex];
						else
							rmLine = (CDinningRoomRpt2_Line)dn_tommorow.lstValues[iLinesIndex];

						#region Room type name

						child3 = doc.CreateElement("iSubItemId");
						text = doc.CreateTextNode(rmLine.iSubItemId.ToString());
						child3.AppendChild(text);
						grandchild.AppendChild(child3);

						child3 = doc.CreateElement("sRoomType");
						text = doc.CreateTextNode(rmLine.sSubItemName);
						child3.AppendChild(text);
						grandchild.AppendChild(child3);

						child3 = doc.CreateElement("iRoomId");
						text = doc.CreateTextNode(rmLine.iRoomId.ToString());
						child3.AppendChild(text);
						grandchild.AppendChild(child3);

						child3 = doc.CreateElement("sName");
						text = doc.CreateTextNode(rmLine.sRoomName);
						child3.AppendChild(text);
						grandchild.AppendChild(child3);
						#endregion
						#region Sort
						child3 = doc.CreateElement("iSort");
						text = doc.CreateTextNode(rmLine.iSort.ToString());
						child3.AppendChild(text);
						grandchild.AppendChild(child3);
						#endregion

						child2 = doc.CreateElement("Day");
						grandchild.AppendChild(child2);

						child3 = doc.CreateElement("iOrderId");
						text = doc.CreateTextNode(rmLine.iOrderId.ToString());
						child3.AppendChild(text);
						child2.AppendChild(child3);

						child3 = doc.CreateElement("sClientName");
						text = doc.CreateTextNode(rmLine.sClientName);
						child3.AppendChild(text);
						child2.AppendChild(child3);

						child3 = doc.CreateElement("Meals");
						grandchild.AppendChild(child3);

						for(int iMealIndex = 0; iMealIndex < _MealsTyps.lstMealsHeader.Count; iMealIndex++)
						{
							grandchild2 = doc.CreateElement("Meal");
							child3.AppendChild(grandchild2);

							CMealHeader _mh = (CMealHeader)_MealsTyps.lstMealsHeader[iMealIndex];

							// Extra type 1 headers are read from tomorrow's line with the same
							// order, sub-item and reservation line, because Fill stores those
							// meals on the following node. Other headers come from today's line.
							if(_mh.iExtraType == 1)
							{
								if(dn_tommorow == null)
									Meal = null;
								else
								{
									Meal = null;

									// The scan stops at the first match. When nothing matches,
									// Meal stays null and the Meal element is left empty.
									for(int _i = 0; Meal == null && _i < dn_tommorow.lstValues.Count; _i++)
									{
										if(iLinesIndex < dn.lstValues.Count)
										{
											if(((CDinningRoomRpt2_Line)dn_tommorow.lstValues[_i]).iOrderId == ((CDinningRoomRpt2_Line)dn.lstValues[iLinesIndex]).iOrderId && 
												((CDinningRoomRpt2_Line)dn_tommorow.lstValues[_i]).iSubItemId == ((CDinningRoomRpt2_Line)dn.lstValues[iLinesIndex]).iSubItemId &&
												((CDinningRoomRpt2_Line)dn_tommorow.lstValues[_i]).iResLineId == ((CDinningRoomRpt2_Line)dn.lstValues[iLinesIndex]).iResLineId)

												Meal = (CRoomMeal)((CDinningRoomRpt2_Line)dn_tommorow.lstValues[_i]).aaMeals.GetValue(iMealIndex);
										}
										else
											Meal = (CRoomMeal)((CDinningRoomRpt2_Line)dn_tommorow.lstValues[_i]).aaMeals.GetValue(iMealIndex);
									}
								}
							}
							else
							{
								// Without today's lines there is nothing to read for headers other
								// than extra type 1.
								if(dn.lstValues.Count > 0)
									Meal = (CRoomMeal)((CDinningRoomRpt2_Line)dn.lstValues[iLinesIndex]).aaMeals.GetValue(iMealIndex);
								else
									Meal = null;
							}

							if(Meal != null)
							{
								child = doc.CreateElement("iAdults");
								text = doc.CreateTextNode(Meal.iAdults.ToString());
								child.AppendChild(text);
								grandchild2.AppendChild(child);

								child = doc.CreateElement("iChilds");
								text = doc.CreateTextNode(Meal.iChilds.ToString());
								child.AppendChild(text);
								grandchild2.AppendChild(child);

								child = doc.CreateElement("iInfants");
								text = doc.CreateTextNode(Meal.iInfants.ToString());
								child.AppendChild(text);
								grandchild2.AppendChild(child);

								// Here bHasPersons is worked out from the meals written, not read
								// from the line, and is written after them.
								if((Meal.iAdults > 0 || Meal.iChilds > 0))
									bHasPersons = true;

								#region Remark length
								child = doc.CreateElement("sRemark");
								text = doc.CreateTextNode(Meal.sRemark);
								child.AppendChild(text);
								grandchild2.AppendChild(child);

								child = doc.CreateElement("iRemarkLength");
								text = doc.CreateTextNode(Meal.sRemark.Length.ToString());
								child.AppendChild(text);
								grandchild2.AppendChild(child);
								#endregion

								#region Cal

								// ByRoom keeps no IncludeInPrice sums; only plain counts go into
								// the day and grand totals.
								iAdults.SetValue((int)iAdults.GetValue(iMealIndex) + Meal.iAdults, iMealIndex);
								iChilds.SetValue((int)iChilds.GetValue(iMealIndex) + Meal.iChilds, iMealIndex);
								iInfants.SetValue((int)iInfants.GetValue(iMealIndex) + Meal.iInfants, iMealIndex);

								iTotalAdults.SetValue((int)iTotalAdults.GetValue(iMealIndex) + Meal.iAdults, iMealIndex);
								iTotalChilds.SetValue((int)iTotalChilds.GetValue(iMealIndex) + Meal.iChilds, iMealIndex);
								iTotalInfants.SetValue((int)iTotalInfants.GetValue(iMealIndex) + Meal.iInfants, iMealIndex);
								#endregion
							}
						}

						#region Room Has Persons
						// Marks rooms with no adults or children in any meal.
						child3 = doc.CreateElement("bHasPersons");
						text = doc.CreateTextNode(bHasPersons ? "1" : "0");
						child3.AppendChild(text);
						grandchild.AppendChild(child3);
						#endregion
					}

					#region Total
					// Day total with plain counts only, one Meal element per header.
					grandchild2 = doc.CreateElement("Total");
					day.AppendChild(grandchild2);

					for(int j = 0; j < iAdults.Length; j++)
					{
						child3 = doc.CreateElement("Meal");
						grandchild2.AppendChild(child3);

						child = doc.CreateElement("iPersons");
						text = doc.CreateTextNode((Convert.ToInt32(iAdults.GetValue(j)) + Convert.ToInt32(iChilds.GetValue(j))).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iAdults");
						text = doc.CreateTextNode(iAdults.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iChilds");
						text = doc.CreateTextNode(iChilds.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iInfants");
						text = doc.CreateTextNode(iInfants.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);
					}
					#endregion
				}
				#endregion

				#region Total
				grandchild2 = doc.CreateElement("Total");
				root.AppendChild(grandchild2);

				// Grand total, bounded by the same header count as the per-day arrays.
				for(int j = 0; j < iAdults.Length; j++)
				{
					child3 = doc.CreateElement("Meal");
					grandchild2.AppendChild(child3);

					child = doc.CreateElement("iPersons");
					text = doc.CreateTextNode((Convert.ToInt32(iTotalAdults.GetValue(j)) + Convert.ToInt32(iTotalChilds.GetValue(j))).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iAdults");
					text = doc.CreateTextNode(iTotalAdults.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iChilds");
					text = doc.CreateTextNode(iTotalChilds.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iInfants");
					text = doc.CreateTextNode(iTotalInfants.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);
				}
				#endregion
			}
			else if(_eGroupBy == eDinningRoomGroupBy_t.ByRoomSingleMeal)
			{		
				#region Cal

				// ByRoomSingleMeal layout: like ByRoom, but every meal is read from the day's own
				// node.
				int iIndex = 0;
				for(DateTime dt = _dtStart; dt < _dtEnd; dt = dt.AddDays(1))
				{
					for(int i = 0; i < iAdults.Length; i++)
					{
						iAdults.SetValue(0, i);
						iChilds.SetValue(0, i);
						iInfants.SetValue(0, i);
					}

					day = doc.CreateElement("DayDevide");
					root.AppendChild(day);

					CDinningRoomRpt_DateNode dn = (CDinningRoomRpt_DateNode)aDates.GetValue(iIndex++);
					CDinningRoomRpt_DateNode dn_tommorow = null;
					
					#region Date
					child2 = doc.CreateElement("dtDate");
					text = doc.CreateTextNode(dn.dtDate.ToShortDateString());
					child2.AppendChild(text);
					day.AppendChild(child2);
					
					child2 = doc.CreateElement("sDayWeek");
					text = doc.CreateTextNode(CMisc.sDayOfWeek((int)dn.dtDate.DayOfWeek, _Token.eLang));
					child2.AppendChild(text);
					day.AppendChild(child2);
					#endregion

					int iLines = dn.lstValues.Count;

					// dn_tommorow is never set in this branch, so iLines is today's line count and
					// a day without lines writes no rows.
					if(iLines == 0 && dn_tommorow != null)
						iLines = dn_tommorow.lstValues.Count;

					for(int iLinesIndex = 0; iLinesIndex < iLines; iLinesIndex++)
					{
						bool bHasPersons = false;
						grandchild = doc.CreateElement("Room");
						day.AppendChild(grandchild);
						
						CDinningRoomRpt2_Line rmLine;

						// Because iLines is 0 when today is empty, rmLine is never null inside the
						// loop.
						if(dn.lstValues.Count > 0)
							rmLine = (CDinningRoomRpt2_Line)dn.lstValues[iLinesIndex];
						else
							rmLine = null;

						#region Room type name

						child3 = doc.CreateElement("iSubItemId");
						text = doc.CreateTextNode(rmLine.iSubItemId.ToString());
						child3.AppendChild(text);
						grandchild.AppendChild(child3);

						child3 = doc.CreateElement("sRoomType");
						text = doc.CreateTextNode(rmLine.sSubItemName);
						child3.AppendChild(text);
						grandchild.AppendChild(child3);

						child3 = doc.CreateElement("iRoomId");
						text = doc.CreateTextNode(rmLine.iRoomId.ToString());
						child3.AppendChild(text);
						grandchild.AppendChild(child3);

						child3 = doc.CreateElement("sName");
						text = doc.CreateTextNode(rmLine.sRoomName);
						child3.AppendChild(text);
						grandchild.AppendChild(child3);
						#endregion
						#region Sort
						child3 = doc.CreateElement("iSort");
						text = doc.CreateTextNode(rmLine.iSort.ToString());
						child3.AppendChild(text);
						grandchild.AppendChild(child3);
						#endregion

						child2 = doc.CreateElement("Day");
						grandchild.AppendChild(child2);

						child3 = doc.CreateElement("iOrderId");
						text = doc.CreateTextNode(rmLine.iOrderId.ToString());
						child3.AppendChild(text);
						child2.AppendChild(child3);

						child3 = doc.CreateElement("sClientName");
						text = doc.CreateTextNode(rmLine.sClientName);
						child3.AppendChild(text);
						child2.AppendChild(child3);

						child3 = doc.CreateElement("Meals");
						grandchild.AppendChild(child3);

						for(int iMealIndex = 0; iMealIndex < _MealsTyps.lstMealsHeader.Count; iMealIndex++)
						{
							grandchild2 = doc.CreateElement("Meal");
							child3.AppendChild(grandchild2);

							CMealHeader _mh = (CMealHeader)_MealsTyps.lstMealsHeader[iMealIndex];

							// The header is read for its position only; the meal always comes from
							// today's line.
							if(dn.lstValues.Count > 0)
								Meal = (CRoomMeal)((CDinningRoomRpt2_Line)dn.lstValues[iLinesIndex]).aaMeals.GetValue(iMealIndex);
							else
								Meal = null;

							if(Meal != null)
							{
								child = doc.CreateElement("iAdults");
								text = doc.CreateTextNode(Meal.iAdults.ToString());
								child.AppendChild(text);
								grandchild2.AppendChild(child);

								child = doc.CreateElement("iChilds");
								text = doc.CreateTextNode(Meal.iChilds.ToString());
								child.AppendChild(text);
								grandchild2.AppendChild(child);

								child = doc.CreateElement("iInfants");
								text = doc.CreateTextNode(Meal.iInfants.ToString());
								child.AppendChild(text);
								grandchild2.AppendChild(child);

								if((Meal.iAdults > 0 || Meal.iChilds > 0))
									bHasPersons = true;

								#region Remark length
								child = doc.CreateElement("sRemark");
								text = doc.CreateTextNode(Meal.sRemark);
								child.AppendChild(text);
								grandchild2.AppendChild(child);

								child = doc.CreateElement("iRemarkLength");
								text = doc.CreateTextNode(Meal.sRemark.Length.ToString());
								child.AppendChild(text);
								grandchild2.AppendChild(child);
								#endregion

								#region Cal

								iAdults.SetValue((int)iAdults.GetValue(iMealIndex) + Meal.iAdults, iMealIndex);
								iChilds.SetValue((int)iChilds.GetValue(iMealIndex) + Meal.iChilds, iMealIndex);
								iInfants.SetValue((int)iInfants.GetValue(iMealIndex) + Meal.iInfants, iMealIndex);

								iTotalAdults.SetValue((int)iTotalAdults.GetValue(iMealIndex) + Meal.iAdults, iMealIndex);
								iTotalChilds.SetValue((int)iTotalChilds.GetValue(iMealIndex) + Meal.iChilds, iMealIndex);
								iTotalInfants.SetValue((int)iTotalInfants.GetValue(iMealIndex) + Meal.iInfants, iMealIndex);
								#endregion
							}
						}

						#region Room Has Persons
						child3 = doc.CreateElement("bHasPersons");
						text = doc.CreateTextNode(bHasPersons ? "1" : "0");
						child3.AppendChild(text);
						grandchild.AppendChild(child3);
						#endregion
					}

					#region Total
					// Day total with plain counts only.
					grandchild2 = doc.CreateElement("Total");
					day.AppendChild(grandchild2);

					for(int j = 0; j < iAdults.Length; j++)
					{
						child3 = doc.CreateElement("Meal");
						grandchild2.AppendChild(child3);

						child = doc.CreateElement("iPersons");
						text = doc.CreateTextNode((Convert.ToInt32(iAdults.GetValue(j)) + Convert.ToInt32(iChilds.GetValue(j))).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iAdults");
						text = doc.CreateTextNode(iAdults.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iChilds");
						text = doc.CreateTextNode(iChilds.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);

						child = doc.CreateElement("iInfants");
						text = doc.CreateTextNode(iInfants.GetValue(j).ToString());
						child.AppendChild(text);
						child3.AppendChild(child);
					}
					#endregion
				}
				#endregion

				#region Total
				// Grand total for the range.
				grandchild2 = doc.CreateElement("Total");
				root.AppendChild(grandchild2);

				for(int j = 0; j < iAdults.Length; j++)
				{
					child3 = doc.CreateElement("Meal");
					grandchild2.AppendChild(child3);

					child = doc.CreateElement("iPersons");
					text = doc.CreateTextNode((Convert.ToInt32(iTotalAdults.GetValue(j)) + Convert.ToInt32(iTotalChilds.GetValue(j))).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iAdults");
					text = doc.CreateTextNode(iTotalAdults.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iChilds");
					text = doc.CreateTextNode(iTotalChilds.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);

					child = doc.CreateElement("iInfants");
					text = doc.CreateTextNode(iTotalInfants.GetValue(j).ToString());
					child.AppendChild(text);
					child3.AppendChild(child);
				}
				#endregion
			}

			#region Remarks By Rooms
			// Range-wide remarks for the grouping whose integer value is 0, written once at the
			// root after the day elements.
			if((int)_eGroupBy == 0)
			{
				string 
					sSQL = "";

				sSQL = _mdb.SQLQuery("KitchenRpt");

				sSQL = sSQL.Split('~')[8];
				sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
				// Both ends of the range are substituted into section 8.
				sSQL = sSQL.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd"));
				sSQL = sSQL.Replace("@dtEnd", _dtEnd.ToString("yyyy-MM-dd"));
						
				DataSet 
					dsRemarks = _mdb.ds(sSQL);

				child = doc.CreateElement("Remarks");
				root.AppendChild(child);

				#region linesCount
				child2 = doc.CreateElement("iLinesCount");
				text = doc.CreateTextNode(dsRemarks.Tables[0].Rows.Count.ToString());
				child2.AppendChild(text);
				child.AppendChild(child2);
				#endregion

				for(int iRemarkIndex = 0; iRemarkIndex < dsRemarks.Tables[0].Rows.Count; iRemarkIndex++)
				{
					DataRow 
						dr = dsRemarks.Tables[0].Rows[iRemarkIndex];

					grandchild = doc.CreateElement("Remark");
					child.AppendChild(grandchild);

					#region dates
					DateTime 
						dtFrom = Convert.ToDateTime(dr["dtStart"]);
					DateTime
						dtTo = Convert.ToDateTime(dr["dtEnd"]);

					child2 = doc.CreateElement("dtDate");
					// A single-day remark shows one date. A range shows the start and the end plus
					// one day: a start on day 5 and an end on day 7 give day 5 - day 8 in
					// short-date form.
					text = doc.CreateTextNode(dtFrom.ToShortDateString() + (dtFrom == dtTo ? "" : " - " + dtTo.AddDays(1).ToShortDateString()));
					child2.AppendChild(text);
					grandchild.AppendChild(child2);
					#endregion
					#region Members
					child2 = doc.CreateElement("iOrderId");
					text = doc.CreateTextNode(dr["iOrderId"].ToString());
					child2.AppendChild(text);
					grandchild.AppendChild(child2);

					child2 = doc.CreateElement("iClientId");
					text = doc.CreateTextNode(dr["iClientId"].ToString());
					child2.AppendChild(text);
					grandchild.AppendChild(child2);

					child2 = doc.CreateElement("sFullName");
					text = doc.CreateTextNode(dr["sFullName"].ToString());
					child2.AppendChild(text);
					grandchild.AppendChild(child2);
					#endregion							

					#region Line
					string
						sRemark = dr["sRemark"].ToString();

					string[] 
						sss = sRemark.Split('\n');

					// Each line of the remark becomes its own sRemark/sLine element.
					for(int iLine = 0; iLine < sss.Length; iLine++)
					{
						grandchild2 = doc.CreateElement("sRemark");
						grandchild.AppendChild(grandchild2);

						child2 = doc.CreateElement("sLine");
						text = doc.CreateTextNode(sss[iLine]);
						child2.AppendChild(text);
						grandchild2.AppendChild(child2);
					}
					#endregion
				}
			}
			#endregion


			// Returns the whole document, declaration included.
			return doc.OuterXml;
		}

        /// <summary>
        /// Fills a line's sub-item name, room name and sort key from two cached tables. Fields with
        /// no matching row keep their previous values.
        /// </summary>
        private void SetSubItemName(ref CDinningRoomRpt2_Line Line)
        {
            string sSQL;
            bool bFound = false;

            // Both tables are loaded once per instance and reused for every line. The room names
            // table is read whole, not filtered by item.
            if (_dsSubItems == null)
            {
                sSQL = "select iSubItemId, sName from SubItems where iItemId = " + _Token.iItemId.ToString();
                _dsSubItems = _mdb.ds(sSQL);
            }

            if (_dsRoomNames == null)
            {
                sSQL = "select * from tblSIRoomsNames";
                _dsRoomNames = _mdb.ds(sSQL);
            }

            // The first sub-item row with the line's id gives its name.
            for (int i = 0; !bFound && i < _dsSubItems.Tables[0].Rows.Count; i++)
            {
                if (Line.iSubItemId == Convert.ToInt32(_dsSubItems.Tables[0].Rows[i]["iSubItemId"]))
                {
                    bFound = true;
                    Line.sSubItemName = _dsSubItems.Tables[0].Rows[i]["sName"].ToString();
                }
            }

            bFound = false;

            // A line with a positive room id takes the room name and sort key from that room's
            // row. Otherwise it takes only the sort key, from the first room row of its sub-item.
            if (Line.iRoomId > 0)
            {
                for (int i = 0; !bFound && i < _dsRoomNames.Tables[0].Rows.Count; i++)
                {
                    if (Line.iRoomId == Convert.ToInt32(_dsRoomNames.Tables[0].Rows[i]["iRoomId"]))
                    {
                        bFound = true;
                        Line.sRoomName = _dsRoomNames.Tables[0].Rows[i]["sRoomName"].ToString();
                        Line.iSort = Convert.ToInt16(_dsRoomNames.Tables[0].Rows[i]["iSort"]);
                    }
                }
            }
            else
            {
                for (int i = 0; !bFound && i < _dsRoomNames.Tables[0].Rows.Count; i++)
                {
                    if (Line.iSubItemId == Convert.ToInt32(_dsRoomNames.Tables[0].Rows[i]["iSubItemId"]))
                    {
                        bFound = true;
                        Line.iSort = Convert.ToInt16(_dsRoomNames.Tables[0].Rows[i]["iSort"]);
                    }
                }
            }
        }

		#endregion
	}
}
