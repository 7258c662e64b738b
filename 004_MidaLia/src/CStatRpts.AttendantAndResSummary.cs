/*
 * Builds two XML report strings from cached data and database queries. The first method checks
 * each cached activity against its add-on line, its optional reservation line and its order. It
 * groups the activities that pass by item and worker, and counts quantities per worker and line as
 * weekend or midweek. It then writes one Attendant element per worker, each with Table children.
 * The second method runs a named SQL query split on '~' into several statements. It copies the
 * first row's columns onto the root, then appends date-grouped items, activities, extras, meals
 * taken from a dining room report, and remark lines; it returns an empty string when the first
 * statement yields no rows.
 */
using EldeTro;
using EZdb;
using EZMisc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data;
using GalvaRix;
using dt = EldeTro.dt;
//! @cond -Hide this from Doxygen

namespace MidaLia
{
	public static partial class CStatRpts
	{
		/// <summary>
		/// Fills a dictionary keyed "item~worker" in one pass, then writes the XML in a second
		/// pass. Each header holds its own dictionary of lines, keyed by the line's sKey.
		/// iWeekendDays is a bit mask in which bit n stands for DayOfWeek value n (Sunday is 0);
		/// the mask is also passed to every header and line constructor.
		/// </summary>
		public static string xmlRptActivities_AttendantSummary(CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd
			, eLang_t eLang, int iWeekendDays)
		{
			DateTime dtMin = Convert.ToDateTime("2000-01-01");
			var dict = new Dictionary
				<string, ST_RptActivities_AttendantSummary_Header>();
			// The end date is moved back one day, so dtEnd is treated as exclusive. Only
			// activities with an active status and an assigned worker are counted.
			foreach( var ac in _Token.Cache.Activities.Get(iItemId, dtStart, dtEnd.AddDays(-1)).Where(a => a.iStatus == (int)eDbRowStatus_t.Active && a.iWorkerId > 0).ToList() ) 
			{
				// The add-on line must exist and have non-zero row and line status, or the
				// activity is skipped.
				var add = _Token.Cache.Adds.Get(ac.iItemId, ac.iAddsLineId);
				if( add == null || add.iStatus == 0 || add.iLineStatus == 0)
					continue;
				// The reservation line is checked only when the add-on points to one. A null line,
				// a zero status or an exception from the lookup all skip the activity.
				if( add.iReservationLineId > 0 ) 
				{
					try
					{
						if (_Token.Cache.ResLines.Get(ac.iItemId, add.iReservationLineId) is var rl && (rl == null || rl.iStatus == 0 || rl.iLineStatus == 0))
							continue;
					}
					catch { continue; };
				}
				try
				{
					// The order is looked up by item, order id and the add-on's line type. A
					// missing order, a zero status or an exception skips the activity.
					if( _Token.Cache.Orders.Get(ac.iItemId, add.iOrderId, add.iLineType) is var ord && (ord == null || ord.iStatus == 0))
						continue;
				}
				catch { continue; };
				// For example, item 3 and worker 17 give the key "3~17".
				var sKey = string.Format("{0}~{1}", ac.iItemId, ac.iWorkerId);
				ST_RptActivities_AttendantSummary_Header ah;
				if (dict.ContainsKey(sKey))
					ah = dict[sKey];
				else {
					ah = new ST_RptActivities_AttendantSummary_Header(iWeekendDays);
					ah.iItemId = ac.iItemId;
					ah.iWorkerId = ac.iWorkerId;
					var t = _Token.Cache.ServiceWorkers.Get(ac.iItemId, ac.iWorkerId);
					if (t == null)
						continue;
					// The worker type fixed here decides whether later lines become attendant
					// lines or guide lines. A worker missing from the cache drops the activity.
					ah.eWorkerType = (eWorkerType_t)t.iWorkerType;
					ah.sAttendantName = t.sName;
					dict.Add(ah.sKey, ah);
				}
				
				// al is a probe line: it supplies the key for the lookup below and the values
				// copied into a new line when none exists yet.
				var al = new ST_RptActivities_AttendantSummary_Line(iWeekendDays);
				al.iItemId = ac.iItemId;
				al.iExtraId = add.iExtraId;
				// Only the Hours and Minutes parts of the span are used, so whole days and seconds
				// are dropped. A 1h30m activity gives 90, but a 25h span gives 60.
				al.iDuration = (ac.dtEnd - ac.dtStart).Hours * 60 + ((ac.dtEnd - ac.dtStart).Minutes);
				BST_RptActivities_AttendantSummary_Line l;
				if( ah.lines.ContainsKey(al.sKey) )
					l = ah.lines[al.sKey];
				else 
				{
					// The line's class follows the header's worker type, and the casts further
					// down depend on this match.
					if(ah.eWorkerType == eWorkerType_t.Attendant)
						l = new ST_RptActivities_AttendantSummary_Line(iWeekendDays);
					else
						l = new ST_RptActivities_GuideSummary_Line(iWeekendDays);

					l.iItemId = al.iItemId;
					l.iExtraId = al.iExtraId;
					l.iDuration = al.iDuration;
					// A missing price-list entry leaves the description as an empty string, so the
					// later ToString call has a value to work on.
					l.sExtraDesc = _Token.Cache.ItemExtrasPriceList.Get(l.iItemId, l.iExtraId)?.sDesc ?? "";
					ah.lines.Add(l.sKey, l);
				}

				int iQty = ac.iQty;
				var dtStat = ac.dtStart;
				var dtEnd1 = ac.dtEnd;

				// Guide lines collect every time range through AddRange. Attendant lines keep only
				// the start and end of the most recent activity and add its quantity to one day
				// bucket.
				if (ah.eWorkerType == eWorkerType_t.Guide) 
				{
					var l2 = (ST_RptActivities_GuideSummary_Line)l;
					l2.AddRange(dtStat, dtEnd1);
				}
				else 
				{
					var l2 = (ST_RptActivities_AttendantSummary_Line)l;
					l2.dtStart = dtStat;
					l2.dtEnd = dtEnd1;
					// 2 to the power of the start day's DayOfWeek picks that day's bit. A Saturday
					// start gives 2^6 = 64, and with iWeekendDays = 65 (Sunday plus Saturday), 64
					// & 65 > 0, so the quantity counts as weekend; a Monday start gives 2, 2 & 65
					// = 0, and it counts as midweek.
					if ((Convert.ToInt32(Math.Pow(2, Convert.ToInt32(l2.dtStart.DayOfWeek))) & iWeekendDays) > 0)
						l.iQty_Weekend += iQty;
					else
						l.iQty_Midweek += iQty;
				}
			}

			XmlDocument xmlDoc = new XmlDocument();
			XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
			XmlElement elmntAtnd = null;
			XmlElement elmntTable;
			XmlElement elmntRoot = xmlDoc.CreateElement("root");
			// DocumentElement is still null here, so the declaration is inserted as the last child
			// of the empty document; the root is appended after it.
			xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
			xmlDoc.AppendChild(elmntRoot);
			XmlElement elmnt;
			XmlText txt;

			elmnt = xmlDoc.CreateElement("sRptName");
			txt = xmlDoc.CreateTextNode(sRptName);
			elmnt.AppendChild(txt);
			elmntRoot.AppendChild(elmnt);

			elmnt = xmlDoc.CreateElement("dtNow");
			// Generation time comes first, then the date, both in short form.
			txt = xmlDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
			elmnt.AppendChild(txt);
			elmntRoot.AppendChild(elmnt);

			elmnt = xmlDoc.CreateElement("iLang");
			txt = xmlDoc.CreateTextNode(((int)eLang).ToString());
			elmnt.AppendChild(txt);
			elmntRoot.AppendChild(elmnt);

			// Both filter fields are always written as "0" by this method.
			elmnt = xmlDoc.CreateElement("iFilter");
			txt = xmlDoc.CreateTextNode("0");
			elmnt.AppendChild(txt);
			elmntRoot.AppendChild(elmnt);

			elmnt = xmlDoc.CreateElement("iFilter2");
			txt = xmlDoc.CreateTextNode("0");
			elmnt.AppendChild(txt);
			elmntRoot.AppendChild(elmnt);

			// Headers are written in order of attendant name. Within each header, lines follow the
			// dictionary's enumeration order.
			foreach( ST_RptActivities_AttendantSummary_Header l in dict.Values.ToList().OrderBy(x => x.sAttendantName).ToList() )
			{
				elmntAtnd = xmlDoc.CreateElement("Attendant");
				elmntRoot.AppendChild(elmntAtnd);

				elmnt = xmlDoc.CreateElement("iWorkerId");
				txt = xmlDoc.CreateTextNode(l.iWorkerId.ToString());
				elmnt.AppendChild(txt);
				elmntAtnd.AppendChild(elmnt);

				elmnt = xmlDoc.CreateElement("sAttendantName");
				txt = xmlDoc.CreateTextNode(l.sAttendantName.ToString());
				elmnt.AppendChild(txt);
				elmntAtnd.AppendChild(elmnt);

				elmnt = xmlDoc.CreateElement("iWorkerType");
				txt = xmlDoc.CreateTextNode(Convert.ToInt32(l.eWorkerType).ToString());
				elmnt.AppendChild(txt);
				elmntAtnd.AppendChild(elmnt);

				// The three minute totals are read from header properties computed from its lines,
				// not from anything summed in this method.
				elmnt = xmlDoc.CreateElement("iTotalMinutes");
				txt = xmlDoc.CreateTextNode(l.iTotalMinutes.ToString());
				elmnt.AppendChild(txt);
				elmntAtnd.AppendChild(elmnt);

				elmnt = xmlDoc.CreateElement("iTotalMinutes_Midweek");
				txt = xmlDoc.CreateTextNode(l.iTotalMinutes_Midweek.ToString());
				elmnt.AppendChild(txt);
				elmntAtnd.AppendChild(elmnt);

				elmnt = xmlDoc.CreateElement("iTotalMinutes_Weekend");
				txt = xmlDoc.CreateTextNode(l.iTotalMinutes_Weekend.ToString());
				elmnt.AppendChild(txt);
				elmntAtnd.AppendChild(elmnt);

				int iLineCount = 0;
				foreach (BST_RptActivities_AttendantSummary_Line l1 in l.lines.Values)
				{
					elmntTable = xmlDoc.CreateElement("Table");
					elmntAtnd.AppendChild(elmntTable);

					elmnt = xmlDoc.CreateElement("iItemId");
					txt = xmlDoc.CreateTextNode(l1.iItemId.ToString());
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);

					elmnt = xmlDoc.CreateElement("iExtraId");
					txt = xmlDoc.CreateTextNode(l1.iExtraId.ToString());
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);

					elmnt = xmlDoc.CreateElement("sExtraDesc");
					txt = xmlDoc.CreateTextNode(l1.sExtraDesc.ToString());
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);

					elmnt = xmlDoc.CreateElement("iDurationMinutes");
					txt = xmlDoc.CreateTextNode(l1.iDuration.ToString());
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);

					elmnt = xmlDoc.CreateElement("iAddsQty");
					txt = xmlDoc.CreateTextNode(l1.iQty.ToString());
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);

					elmnt = xmlDoc.CreateElement("iQty_Midweek");
					txt = xmlDoc.CreateTextNode(l1.iQty_Midweek.ToString());
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);

					elmnt = xmlDoc.CreateElement("iQty_Weekend");
					txt = xmlDoc.CreateTextNode(l1.iQty_Weekend.ToString());
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);

					elmnt = xmlDoc.CreateElement("iDuration_Mul_Qty");
					// Each product multiplies one line's duration by one of its quantities. For
					// example, a 90-minute line with quantity 4 gives 360.
					txt = xmlDoc.CreateTextNode((l1.iDuration * l1.iQty).ToString());
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);

					elmnt = xmlDoc.CreateElement("iDuration_Mul_Qty_Weekend");
					txt = xmlDoc.CreateTextNode((l1.iDuration * l1.iQty_Weekend).ToString());
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);

					elmnt = xmlDoc.CreateElement("iDuration_Mul_Qty_Midweek");
					txt = xmlDoc.CreateTextNode((l1.iDuration * l1.iQty_Midweek).ToString());
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);

					// The counter restarts at zero for each attendant, so each attendant's first
					// Table has bIsEven "1", the second "0", and so on.
					Math.DivRem(iLineCount++, 2, out int iDR);
					bool bIsEven = iDR == 0;
					elmnt = xmlDoc.CreateElement("bIsEven");
					txt = xmlDoc.CreateTextNode(bIsEven ? "1" : "0");
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);

					// The attendant name is repeated in each Table so every row can be read
					// without its parent element.
					elmnt = xmlDoc.CreateElement("sAttendantName");
					txt = xmlDoc.CreateTextNode(l.sAttendantName);
					elmnt.AppendChild(txt);
					elmntTable.AppendChild(elmnt);
				}
			}
			return xmlDoc.OuterXml;
		}

        /// <param name="eeOrderLineType">a value from eOrderLineType_t</param>
        public static string xmlRptResSummary(CInfoToken Token, CMdb mdb, short iItemId, int iOrderId, eOrderLineType_t eeOrderLineType, string sRptName)
		{
			// The query text is fetched by name and its placeholders are replaced by plain text
			// substitution of numeric values. Split on '~', ss[0] is the header row, ss[1] the
			// activities, ss[2] the extras and ss[3] the remarks. @bHeadOffice is always replaced
			// with 0 here.
			string s = mdb.SQLQuery("RptResSummary");
			s = s.Replace("@bHeadOffice", "0");
			s = s.Replace("@iItemId", iItemId.ToString());
			s = s.Replace("@iOrderId", iOrderId.ToString());
			s = s.Replace("@iLineType", ((int)eeOrderLineType).ToString());
			string[] ss = s.Split('~');
			s = ss[0];
			DataSet ds = mdb.ds(s);

			string sValue;
			DateTime dtStart, dtCheckout;
			// With no header row the method returns an empty string and runs none of the later
			// statements.
			if (ds.Tables[0].Rows.Count > 0)
			{
				// The first row must contain dtStart and dtCheckOut columns. These values later
				// set the dining room report's range and fill in for placeholder extra dates.
				dtStart = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtStart"]);
				dtCheckout = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtCheckOut"]);

				XmlDocument xmlDoc = new XmlDocument();
				XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
				XmlElement elmnt1 = null;
				XmlElement elmnt2 = null;
				XmlElement elmnt3 = null, elmnt4;
				XmlText txt;
				XmlElement elmntRoot = xmlDoc.CreateElement("root");
				xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
				xmlDoc.AppendChild(elmntRoot);
				elmnt3 = xmlDoc.CreateElement("sRptName");
				txt = xmlDoc.CreateTextNode(sRptName);
				elmnt3.AppendChild(txt);
				elmntRoot.AppendChild(elmnt3);

				elmnt3 = xmlDoc.CreateElement("dtNow");
				txt = xmlDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
				elmnt3.AppendChild(txt);
				elmntRoot.AppendChild(elmnt3);

				elmnt3 = xmlDoc.CreateElement("iLang");
				txt = xmlDoc.CreateTextNode(((int)Token.eLang).ToString());
				elmnt3.AppendChild(txt);
				elmntRoot.AppendChild(elmnt3);

				elmnt3 = xmlDoc.CreateElement("iOrderType");
				txt = xmlDoc.CreateTextNode(((int)eeOrderLineType).ToString());
				elmnt3.AppendChild(txt);
				elmntRoot.AppendChild(elmnt3);

				// Each column of the first row becomes a root element named after the column.
				// DateTime columns are written as short dates, and a value that fails to convert,
				// such as DBNull, is written as 2001-01-01.
				for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
				{
					if (ds.Tables[0].Columns[i].DataType == typeof(DateTime))
					{
						DateTime dtt = Convert.ToDateTime("2001-01-01");
						try { dtt = Convert.ToDateTime(ds.Tables[0].Rows[0][i]); } catch { };
						sValue = dtt.ToShortDateString();
					}
					else
					{
						sValue = ds.Tables[0].Rows[0][i].ToString();
					}

					elmnt3 = xmlDoc.CreateElement(ds.Tables[0].Columns[i].ColumnName);
					txt = xmlDoc.CreateTextNode(sValue);
					elmnt3.AppendChild(txt);
					elmntRoot.AppendChild(elmnt3);
				}

				// Only the fifth '~' statement of the ReservationForm query is used. Replace
				// rewrites every "SELECT" and "GROUP BY" in it, inserting a dd/mm/yyyy start, a
				// checkout one day after dtEnd, and a night count of datediff + 1.
				string sQry = mdb.SQLQuery("ReservationForm");
				sQry = sQry.Replace("@iLineType", ((int)eeOrderLineType).ToString());
				sQry = sQry.Replace("@iItemId", iItemId.ToString());
				sQry = sQry.Replace("@iOrderId", iOrderId.ToString());
				sQry = sQry.Replace("@iLang", Token.iLang.ToString());
				sQry = sQry.Split('~')[4];
				sQry = sQry.Replace("SELECT", "SELECT CONVERT(nvarchar(30), R.dtStart, 103) as sdtStart, CONVERT(nvarchar(30), dateadd(d, 1, R.dtEnd), 103) as dtCheckout, datediff(d, R.dtStart, R.dtEnd) + 1 as iNights, ");
				sQry = sQry.Replace("GROUP BY", "GROUP BY R.dtStart, R.dtEnd, ");
				DataSet dsItemDetails = mdb.ds(sQry);
				// Each result row becomes one SubItem_GroupByDate element holding one child per
				// column.
				for (var i = 0; i < dsItemDetails.Tables[0].Rows.Count; i++)
				{
					elmnt4 = xmlDoc.CreateElement("SubItem_GroupByDate");
					elmntRoot.AppendChild(elmnt4);
					for (var j = 0; j < dsItemDetails.Tables[0].Columns.Count; j++)
					{
						elmnt3 = xmlDoc.CreateElement(dsItemDetails.Tables[0].Columns[j].ColumnName);
						txt = xmlDoc.CreateTextNode(dsItemDetails.Tables[0].Rows[i][j].ToString());
						elmnt3.AppendChild(txt);
						elmnt4.AppendChild(elmnt3);
					}
				}

				// Each activity row becomes an Activity element under Activities; Activities is
				// written only when rows exist.
				s = ss[1];
				ds = mdb.ds(s);
				if (ds.Tables[0].Rows.Count > 0)
				{
					elmnt2 = xmlDoc.CreateElement("Activities");
					elmntRoot.AppendChild(elmnt2);
					for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
					{
						elmnt3 = xmlDoc.CreateElement("Activity");
						elmnt2.AppendChild(elmnt3);

						for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
						{
							elmnt1 = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
							txt = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i][j].ToString());
							elmnt1.AppendChild(txt);
							elmnt3.AppendChild(elmnt1);
						}
					}
				}
				// Extras and meals are added only for reservation line types.
				if (eeOrderLineType == eOrderLineType_t.Reservation)
				{

					s = ss[2];
					ds = mdb.ds(s);
					if (ds.Tables[0].Rows.Count > 0)
					{
						elmnt2 = xmlDoc.CreateElement("Extras");
						elmntRoot.AppendChild(elmnt2);
						for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
						{
							elmnt3 = xmlDoc.CreateElement("Extra");
							elmnt2.AppendChild(elmnt3);

							for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
							{
								if (ds.Tables[0].Columns[j].DataType == typeof(DateTime))
								{
									DateTime dt1 = Convert.ToDateTime("2001-01-01");
									try { dt1 = Convert.ToDateTime(ds.Tables[0].Rows[i][j].ToString()); } catch { };
									// A DateTime cell holding 2001-01-01 or 2000-01-01 is replaced
									// by the stay's start date. A cell that fails to convert also
									// becomes 2001-01-01 and so shows the start date too.
									if (dt1 == Convert.ToDateTime("2001-01-01") || dt1 == Convert.ToDateTime("2000-01-01"))
										sValue = dtStart.ToShortDateString();
									else
										sValue = dt1.ToShortDateString();
								}
								else
								{
									sValue = ds.Tables[0].Rows[i][j].ToString();
								}

								elmnt1 = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
								txt = xmlDoc.CreateTextNode(sValue);
								elmnt1.AppendChild(txt);
								elmnt3.AppendChild(elmnt1);
							}
						}
					}

					// The dining room report covers the stay. A stay whose checkout equals its
					// start is widened to end one day later.
					var DinningRoomRpt2 = new CDinningRoomRpt2(new CDBInterface(mdb));
					DinningRoomRpt2.Init(Token.iItemId, Token.eLang, eDinningRoomGroupBy_t.ByDate, dtStart, dtCheckout == dtStart ? dtCheckout.AddDays(1) : dtCheckout);
					DinningRoomRpt2.Fill(iOrderId > 0, iOrderId, false, 0, "RptResSummary");

					// The report's XML is parsed back here to pull out meal counts.
					var sRmsLst = DinningRoomRpt2.GetXml(sRptName, Token.eLang);
					try
					{
						var lMealNames = new ArrayList();
						var lDts = new ArrayList();
						var lLineMealNames = new ArrayList();
						var lAdults = new ArrayList();
						var lChilds = new ArrayList();
						var lInfants = new ArrayList();
						DateTime dtDate = Convert.ToDateTime("2001-01-01");

						var xmlReport = new XmlDocument();
						xmlReport.LoadXml(sRmsLst);

						// The first node is taken to be the XML declaration, so its next sibling
						// is the report's root.
						var rootNode = xmlReport.FirstChild;
						XmlNode mealNode;
						rootNode = rootNode.NextSibling;
						if (rootNode.HasChildNodes)
						{
							for (var node = rootNode.FirstChild; node != null; node = node.NextSibling)
							{
								// MealsList has to come before DayDevide, because meal indexes
								// found later are looked up in lMealNames.
								if (node.Name == "MealsList")
								{
									for (mealNode = node.FirstChild; mealNode != null; mealNode = mealNode.NextSibling)
									{
										var sMealName = mealNode.FirstChild.InnerText.ToString();
										lMealNames.Add(sMealName);
									}
								}
								else if (node.Name == "DayDevide")
								{
									for (var dayNode = node.FirstChild; dayNode != null; dayNode = dayNode.NextSibling)
									{
										if (dayNode.Name == "dtDate")
											dtDate = Convert.ToDateTime(dayNode.InnerText);
										
										else if (dayNode.Name == "Room")
										{
											for (var roomNode = dayNode.FirstChild; roomNode != null; roomNode = roomNode.NextSibling)
											{
												if (roomNode.Name == "Meals")
												{
													var mealIndex = 0;
													// mealIndex is the 1-based position of the meal
													// within Meals. The third meal child gives mealIndex
													// 3, which reads lMealNames[2].
													for (var mealBellNode = roomNode.FirstChild; mealBellNode != null; mealBellNode = mealBellNode.NextSibling)
													{
														mealIndex++;

														var replyRmNode = mealBellNode.FirstChild;
														var iAdlts = 0;
														var iChlds = 0;
														var iInfts = 0;
														for (; replyRmNode != null; replyRmNode = replyRmNode.NextSibling)
														{
															if (replyRmNode.Name == "iAdults")
																iAdlts = Convert.ToInt32(replyRmNode.InnerText);
															else if (replyRmNode.Name == "iChilds")
																iChlds = Convert.ToInt32(replyRmNode.InnerText);
															else if (replyRmNode.Name == "iInfants")
																iInfts = Convert.ToInt32(replyRmNode.InnerText);
														}
														// Entries with only infants are skipped. The five
														// lists stay parallel, so index i in each refers to
														// the same meal.
														if (iAdlts > 0 || iChlds > 0)
														{
															lDts.Add(dtDate.ToShortDateString());
															lLineMealNames.Add(lMealNames[mealIndex - 1]);
															lAdults.Add(iAdlts);
															lChilds.Add(iChlds);
															lInfants.Add(iInfts);
														}
													}
												}
											}
										}
									}
								}
							}
						}
						// Any exception during parsing is swallowed, and the report is then
						// returned without the meals taken from the dining room report.
						if (lDts.Count > 0)
						{
							elmnt2 = xmlDoc.CreateElement("Meals");
							elmntRoot.AppendChild(elmnt2);
							for (int i = 0; i < lDts.Count; i++)
							{
								elmnt3 = xmlDoc.CreateElement("Meal");
								elmnt2.AppendChild(elmnt3);

								elmnt1 = xmlDoc.CreateElement("sMealName");
								txt = xmlDoc.CreateTextNode(lLineMealNames[i].ToString());
								elmnt1.AppendChild(txt);
								elmnt3.AppendChild(elmnt1);

								elmnt1 = xmlDoc.CreateElement("dtDate");
								txt = xmlDoc.CreateTextNode(lDts[i].ToString());
								elmnt1.AppendChild(txt);
								elmnt3.AppendChild(elmnt1);

								elmnt1 = xmlDoc.CreateElement("iAdults");
								txt = xmlDoc.CreateTextNode(lAdults[i].ToString());
								elmnt1.AppendChild(txt);
								elmnt3.AppendChild(elmnt1);

								elmnt1 = xmlDoc.CreateElement("iChilds");
								txt = xmlDoc.CreateTextNode(lChilds[i].ToString());
								elmnt1.AppendChild(txt);
								elmnt3.AppendChild(elmnt1);

                            }
                        }
					}
					catch (Exception)
					{
						// Do Nothing
					}
					finally
					{
						try { mdb.bKeepConnOpen = true; } catch { } finally { mdb.bKeepConnOpen = false; }
					}
				}
				// The remark is the first cell of the first row of the fourth statement. A missing
				// row or table gives an empty remark.
				s = ss[3];
				ds = mdb.ds(s);
				string sOperationRemark;
				try
				{
					sOperationRemark = ds.Tables[0].Rows[0][0].ToString();
				}
				catch { sOperationRemark = ""; }
				// Newlines become '~' so each remark line gets its own sOperationRemark element
				// with one Line child. An empty remark still yields one element with an empty
				// Line, and any "\r" stays inside the text.
				sOperationRemark = sOperationRemark.Replace("\n", "~");
				string[] sRemarkLines = sOperationRemark.Split(Convert.ToChar("~"));
				for (int i = 0; sRemarkLines != null && i < sRemarkLines.Length; i++)
				{
					elmnt1 = xmlDoc.CreateElement("sOperationRemark");
					elmntRoot.AppendChild(elmnt1);

					elmnt2 = xmlDoc.CreateElement("Line");
					txt = xmlDoc.CreateTextNode(sRemarkLines[i]);
					elmnt2.AppendChild(txt);
					elmnt1.AppendChild(elmnt2);
				}
				return xmlDoc.OuterXml;
			}
			else
			{
				return "";
			}
		}
	}
}
//! @endcond
