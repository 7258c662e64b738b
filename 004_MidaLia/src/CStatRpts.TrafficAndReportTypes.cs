/*
 * Builds the check-in/check-out traffic report as XML, keeps per-order summary columns up to date,
 * and defines the data types used by activity attendant and guide summaries.
 * XmlRptCheckInOutTraffic runs a stored, '~'-sectioned query after substituting its placeholders.
 * It sums each reservation line's price with its extras, looks up what was paid per order, and
 * writes one RoomLine element per row. UpdOrdes_CalcColumns recomputes start date, nights and room
 * count on orders changed since a stored timestamp, and moves that timestamp forward only when
 * every update succeeds. The summary header aggregates lines keyed by item, duration and extra,
 * while guide lines merge overlapping time ranges and sort them into weekend or midweek by a
 * day-of-week bitmask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using EZdb;
using EldeTro;
using EZMisc;
using GalvaRix;
using System.Linq;

namespace MidaLia
{
	public static partial class CStatRpts
	{

		/// <summary>
		/// Returns the report as an XML string under a NewDataSet root, or an empty string when any
		/// step throws; the exception is logged under the method name. Dates go into the SQL as
		/// yyyy-MM-dd text.
		/// </summary>
		public static string XmlRptCheckInOutTraffic(CInfoToken _Token, bool bHeadOffice, CMdb mdb, System.Int16 iItemId,
																	 System.Int16 iItemBranchId, string sRptName,
																	 System.DateTime a_dtStart,
																	 System.DateTime a_dtEnd,
																	 eLang_t eLang)
		{
			System.Collections.ArrayList arrList = new System.Collections.ArrayList();
			System.Collections.ArrayList arr = new System.Collections.ArrayList();

			DataSet ds;
			DataRow row;
			CRoomPriceAndPaid roomPriceAndPaid;
			int i;
			int ires;
			string sSQL;
			string sResult;
			string sPaidSQL;
			string[] tabs;
			System.Int16 iTenderCurrency = 0;

			decimal cPrice;
			cPrice = 0;
			decimal cPaid;
			cPaid = 0;
			bool bRecieptsOnly = false;
			// 7/2 formatted with N2 is "3.50" or "3,50" depending on the current culture, so the
			// character at index 1 is the culture's decimal separator. Prices read as text have
			// '.' swapped for it before Convert.ToDecimal parses them.
			string sDecimalSep = (Convert.ToDecimal(7) / Convert.ToDecimal(2)).ToString("N2").Substring(1, 1);

			try
			{
				mdb.bKeepConnOpen = true;
				// The flag is read from the parameters of the item's invoice item and compared
				// with the text "True". It chooses the paid-amount query and also how that query's
				// result is read for each row.
				bRecieptsOnly = mdb.GetParam(_Token.GetItem(iItemId).iInvoiceItemId, "bRecieptsOnly") == true.ToString();
				sSQL = bRecieptsOnly ? mdb.SQLQuery("ResLines_Paid") : mdb.SQLQuery("RptOrderInvoices");
				// Stored queries are split into '~'-separated sections; section 11 or section 1 is
				// kept with @iItemId and @iOrderId still in place, to be filled per row later.
				tabs = sSQL.Split(new char[] { Convert.ToChar("~") });
				sPaidSQL = bRecieptsOnly ? tabs[11] : tabs[1];
				sSQL = mdb.SQLQuery("CheckOutList");
				// Placeholders are replaced before the split so that sections 4 (room lines) and 5
				// (extras) carry the same filter values.
				sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
				sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
				sSQL = sSQL.Replace("@iItemBranchId", iItemBranchId.ToString());
				sSQL = sSQL.Replace("@dtStart", a_dtStart.ToString("yyyy-MM-dd"));
				sSQL = sSQL.Replace("@dtEnd", a_dtEnd.ToString("yyyy-MM-dd"));
				tabs = sSQL.Split(new char[] { Convert.ToChar("~") });
				sSQL = tabs[4];
				ds = mdb.ds(sSQL);

				// arrList and arr are filled in step: position n of arr holds the reservation line
				// id of the entry at position n of arrList, so arr.IndexOf finds the entry to
				// update.
				for (int iRow = 0; iRow < ds.Tables[0].Rows.Count; iRow++)
				{
					row = ds.Tables[0].Rows[iRow];
					roomPriceAndPaid = new CRoomPriceAndPaid();
					roomPriceAndPaid.iItemId = Convert.ToInt16(row["iItemId"]);
					roomPriceAndPaid.iOrderId = Convert.ToInt32(row["iOrderId"]);
					roomPriceAndPaid.iReservationsLineId = Convert.ToInt32(row["iReservationsLineId"]);

					roomPriceAndPaid.iCurrency = Convert.ToInt16(row["iCurrency"]);
					roomPriceAndPaid.cPrice = Convert.ToDecimal(row["cPrice"].ToString().Replace(".", sDecimalSep));
					arrList.Add(roomPriceAndPaid);
					arr.Add(roomPriceAndPaid.iReservationsLineId);
				}

				sSQL = tabs[5];
				DataSet dsExtras;
				dsExtras = mdb.ds(sSQL);
				// Each extras row adds its price to the room line with the same id. Extras with no
				// matching line are dropped, and a duplicated id only updates its first entry.
				// Example: a line of 4200 with extras of 300 and 150 ends with cPrice 4650.
				for (int iRow = 0; iRow < dsExtras.Tables[0].Rows.Count; iRow++)
				{
					row = dsExtras.Tables[0].Rows[iRow];
					ires = Convert.ToInt32(row["iReservationsLineId"]);
					i = arr.IndexOf(ires);
					if (i > -1)
					{
						((CRoomPriceAndPaid)arrList[i]).cPrice += Convert.ToDecimal(row["cPrice"].ToString().Replace(".", sDecimalSep));
					}
				}

				System.Xml.XmlDocument doc;
				System.Xml.XmlDeclaration declare;
				System.Xml.XmlElement RecordNode, RowNode, el1;
				System.Xml.XmlText text;
				System.Xml.XmlElement root;

				doc = new XmlDocument();
				declare = doc.CreateXmlDeclaration("1.0", "utf-8", null as string);
				RowNode = null;
				root = doc.CreateElement("NewDataSet");
				doc.InsertBefore(declare, doc.DocumentElement);
				doc.AppendChild(root);

				dsExtras = ds;
				i = -1;
				System.DateTime tmpDt;
				tmpDt = Convert.ToDateTime("2001-01-01");
				decimal cPriceD;
				decimal cDownPayment;
				cDownPayment = 0;
				bool bIsEven;
				short iOriginalCurrency, iMinCurrency, iMaxCurrency;

				iOriginalCurrency = 0;
				bIsEven = false;
				// The second pass over the same room rows writes the XML, with one child element
				// per column named after that column.
				for (int iRow = 0; iRow < ds.Tables[0].Rows.Count; iRow++)
				{
					roomPriceAndPaid = null;
					RowNode = doc.CreateElement("RoomLine");
					root.AppendChild(RowNode);

					row = ds.Tables[0].Rows[iRow];

					for (int iCol = 0; iCol < ds.Tables[0].Columns.Count; iCol++)
					{
						if (ds.Tables[0].Columns[iCol].ColumnName == "dtDate")
						{
							// bIsEven flips whenever dtDate differs from the previous row's date.
							// With the start value 2001-01-01, dates 5, 5, 6, 7 give 1, 1, 0, 1,
							// so rows sharing a date share a value.
							if (tmpDt != Convert.ToDateTime(ds.Tables[0].Rows[iRow][iCol]))
							{
								bIsEven = !bIsEven;
								tmpDt = Convert.ToDateTime(ds.Tables[0].Rows[iRow][iCol]);
							}

						}
						else if (ds.Tables[0].Columns[iCol].ColumnName == "cPrice")
						{
							cPrice = Convert.ToDecimal(ds.Tables[0].Rows[iRow][iCol]);
						}
						else if (ds.Tables[0].Columns[iCol].ColumnName == "cDownPayment")
						{
							cDownPayment = Convert.ToDecimal(ds.Tables[0].Rows[iRow][iCol]);
						}

						// This is a separate if chain from the one above, so the cPrice column is
						// both captured raw and written out. The index i set here must already
						// point at this row when cPrice is reached, so iReservationsLineId has to
						// come before cPrice in the column order.
						if (ds.Tables[0].Columns[iCol].ColumnName == "iReservationsLineId")
						{
							ires = Convert.ToInt32(ds.Tables[0].Rows[iRow][iCol].ToString());
							i = arr.IndexOf(ires);
							sResult = ires.ToString();
						}
						else if (ds.Tables[0].Columns[iCol].ColumnName == "cPrice")
						{
							// The element written is the summed price (line plus extras) in N0
							// format, not the raw cell.
							roomPriceAndPaid = (CRoomPriceAndPaid)arrList[i];
							sResult = roomPriceAndPaid.cPrice.ToString("N0");
						}
						else if (ds.Tables[0].Columns[iCol].ColumnName == "iCurrency")
						{
							iOriginalCurrency = Convert.ToInt16(ds.Tables[0].Rows[iRow][iCol].ToString());
							sResult = iOriginalCurrency.ToString();
						}
						else if (ds.Tables[0].Columns[iCol].DataType == typeof(System.DateTime))
						{
							// A DateTime cell that fails to convert, such as a null cell, is
							// written as empty text.
							try
							{
								sResult = Convert.ToDateTime(ds.Tables[0].Rows[iRow][iCol].ToString()).ToShortDateString();
							}
							catch
							{
								sResult = "";
							}
						}
						else
						{
							sResult = ds.Tables[0].Rows[iRow][iCol].ToString();
						}

						// A cell whose text is exactly "SKIP" gets no element.
						if (sResult != "SKIP")
						{
							el1 = doc.CreateElement(ds.Tables[0].Columns[iCol].ColumnName);
							text = doc.CreateTextNode(sResult);
							el1.AppendChild(text);
							RowNode.AppendChild(el1);
						}
					}

					// Paid amount and currencies are reset for each row, and they stay 0 when the
					// row has no cPrice column or the paid lookup fails.
					cPriceD = cPaid = 0;
					iTenderCurrency = iMinCurrency = iMaxCurrency = 0;
					if (roomPriceAndPaid != null)
					{
						sSQL = sPaidSQL.Replace("@iItemId", roomPriceAndPaid.iItemId.ToString());
						sSQL = sSQL.Replace("@iOrderId", roomPriceAndPaid.iOrderId.ToString());

						if (!bRecieptsOnly)
						{
							try
							{ 
								// Any query or conversion failure is swallowed and leaves cPaid at
								// 0.
								cPaid = Convert.ToDecimal(mdb.ExecuteScaler(sSQL));
							}
							catch
							{ }
						}
						else
						{
							dsExtras = mdb.ds(sSQL);
							try
							{
								iMinCurrency = Convert.ToInt16(dsExtras.Tables[0].Rows[0]["iMinCurrency"]);
								iMaxCurrency = Convert.ToInt16(dsExtras.Tables[0].Rows[0]["iMaxCurrency"]);
								// When all amounts share one currency, cAmount_1 is used in that
								// currency; otherwise the token's country currency and cAmount are
								// used. An empty result throws on Rows[0], and both values stay 0.
								if (iMinCurrency == iMaxCurrency)
								{
									iTenderCurrency = iMinCurrency;
									cPaid = Convert.ToDecimal(dsExtras.Tables[0].Rows[0]["cAmount_1"]);
								}
								else
								{
									iTenderCurrency = _Token.iCountryCurrency;
									cPaid = Convert.ToDecimal(dsExtras.Tables[0].Rows[0]["cAmount"]);
								}
							}
							catch
							{
							}
						}
					}

					if (roomPriceAndPaid != null)
					{
						cPrice = roomPriceAndPaid.cPrice;
					}
					// Balance is the summed price minus the down payment, e.g. 4650 − 1000 = 3650,
					// formatted with N0.
					cPriceD = cPrice - cDownPayment;
					el1 = doc.CreateElement("cBalance");
					text = doc.CreateTextNode(cPriceD.ToString("N0"));
					el1.AppendChild(text);
					RowNode.AppendChild(el1);
					el1 = doc.CreateElement("cPaid");
					// The paid amount is written twice: raw as cPaid and grouped with no decimals
					// as fcPaid.
					text = doc.CreateTextNode(cPaid.ToString());
					el1.AppendChild(text);
					RowNode.AppendChild(el1);
					el1 = doc.CreateElement("fcPaid");
					text = doc.CreateTextNode(cPaid.ToString("N0"));
					el1.AppendChild(text);
					RowNode.AppendChild(el1);
					el1 = doc.CreateElement("sCurrency");
					text = doc.CreateTextNode(_Token.GetCurrencySymbol(iOriginalCurrency));
					el1.AppendChild(text);
					RowNode.AppendChild(el1);
					el1 = doc.CreateElement("sTenderCurrency");
					text = doc.CreateTextNode(_Token.GetCurrencySymbol(iTenderCurrency));
					el1.AppendChild(text);
					RowNode.AppendChild(el1);

					el1 = doc.CreateElement("bIsEven");
					text = doc.CreateTextNode(bIsEven ? "1" : "0");
					el1.AppendChild(text);
					RowNode.AppendChild(el1);

					if (roomPriceAndPaid != null)
					{
						// Counts the order's room lines with type 0 and status 1;
						// bSingleRoomInOrder is "1" only when exactly one is found. Only rows that
						// have a cPrice column get this element.
						sSQL = string.Format("select count(iItemId) from Reservations where iItemId={0} and iOrderId={1} and iLineType = 0 and iLineStatus=1", roomPriceAndPaid.iItemId, roomPriceAndPaid.iOrderId);
						int iActiveRoomsInOrder = mdb.ExecuteIntScalar(sSQL);
						Boolean bSingleRoomInOrder = iActiveRoomsInOrder == 1;
						el1 = doc.CreateElement("bSingleRoomInOrder");
						text = doc.CreateTextNode(bSingleRoomInOrder ? "1" : "0");
						el1.AppendChild(text);
						RowNode.AppendChild(el1);
					}
				}
				return doc.OuterXml;
			}
			catch (Exception exc)
			{
				CLogger.LogErr("XmlRptCheckInOutTraffic", exc);
			}
			finally
			{
				// Runs on both success and failure, so the connection flag never stays set after
				// the report.
				mdb.bKeepConnOpen = false;
			}
			return "";
		}


		public static void UpdOrdes_CalcColumns( CInfoToken _Token, bool bHeadOffice, CMdb mdb,
																		 System.Int16 iItemId)
		{
			System.DateTime dt;
			// This fallback applies when the stored timestamp is missing or unreadable, so such a
			// run takes every order updated since 2001.
			dt = new DateTime(2001, 1, 1);
			try
			{
				dt = Convert.ToDateTime(mdb.GetdtParam("dtOrdersCalcColumns"));
			}
			catch
			{ }
		
			try
			{
				mdb.bKeepConnOpen = true;

				string sSQL;
				// The date filter is applied to each joined row before grouping. When the order
				// row itself changed, every active line is aggregated; otherwise only the lines
				// that changed are.
				sSQL = string.Format(@"select O.iItemId, O.iOrderId, count(R.iLineId) as iRooms, min(R.dtStart) as dtStart, max(R.dtEnd) as dtEnd from Orders as O inner join Reservations as R on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType where O.iLineType = 0 and R.iLineStatus = 1 and (O.dtUpdate >= '{0}' or R.dtUpdate >= '{0}') group by O.iItemId, o.iOrderId", dt.ToString("yyyy-MM-dd HH:mm"));
				DataSet ds;
				System.Int16 iItemId1;
				System.Int16 iRooms1;
				System.Int16 iNights1;
				System.Int32 iOrderId1;
				DateTime dtStart1;
				DateTime dtEnd1;

				ds = mdb.ds(sSQL);
				bool bDone = true;
				// The loop stops at the first update that ExecuteSQL reports as failed, and any
				// exception is swallowed without a result.
				for (int iRow = 0; bDone && iRow < ds.Tables[0].Rows.Count; iRow++)
				{
					DataRow dr;
					dr = ds.Tables[0].Rows[iRow];
					iItemId1 = Convert.ToInt16(dr["iItemId"]);
					iOrderId1 = Convert.ToInt32(dr["iOrderId"]);
					dtStart1 = Convert.ToDateTime(dr["dtStart"]);
					dtEnd1 = Convert.ToDateTime(dr["dtEnd"]);
					// Nights include both end days: a start on the 3rd and an end on the 5th give
					// 2 + 1 = 3. An end before the start gives 1.
					if (dtEnd1 >= dtStart1)
					{ 	iNights1 = Convert.ToInt16((dtEnd1 - dtStart1).Days + 1);
					}
					else
					{
						iNights1 = 1;
					}
					iRooms1 = Convert.ToInt16(dr["iRooms"]);

					sSQL = string.Format("update Orders set dtStart = '{2}', iNights = {3}, iRooms = {4} where iItemId = {0} and iOrderId = {1} and iLineType = 0", iItemId1, iOrderId1, dtStart1.ToString("yyyy-MM-dd"), iNights1, iRooms1);
					bDone = mdb.ExecuteSQL(sSQL);
				}
				if (bDone)
				{ 
					// The timestamp only advances when every update succeeded, so a failed run is
					// repeated from the same point next time. Setting it one minute before now
					// makes the next window overlap the end of this run.
					mdb.SetParam("dtOrdersCalcColumns", DateTime.Now.AddMinutes(-1));
				}
			}
			catch
			{ }
			finally
			{
				mdb.bKeepConnOpen = false;
			}
		}

		/// <summary>
		/// Which date dsClerkProduction counts an order by: its creation or its start.
		/// </summary>
		public enum eByDateType_t
		{
			dtCreate,
			dtStart
		}

		/// <summary>
		/// One report line of a sub item (or of one of its rooms) with a value per calendar month.
		/// </summary>
		public class SI_MonthValues
		{
			public int iSubItemId;
			public string sName;
			public short iRoomId;
			public string sRoomName;
			public short iQty;
			public Array aMonthValues_Lina;
			public Array aMonthValues_Adds;
			public Array aiOOO;
		}

		/// <summary>
		/// A reservation line's price, summed over its price rows.
		/// </summary>
		public class CRoomPriceAndPaid
		{
			public short iItemId;
			public int iOrderId;
			public int iReservationsLineId;
			public short iCurrency;
			/// <summary>
			/// Holds the main row's price plus every matching extras row price, as added up by
			/// XmlRptCheckInOutTraffic.
			/// </summary>
			public decimal cPrice;
		}

		public enum eGroupBy_t
		{
			PerRoom = 1,
			PerOrder = 2,
			MainItems = 3,
			AllRooms = 4
		}

		/// <summary>
		/// Base line of an attendant or guide summary; each subclass decides whether its quantities
		/// are stored counts or derived from time ranges.
		/// </summary>
		public abstract class BST_RptActivities_AttendantSummary_Line
		{
			public abstract int iQty { get; }


			public abstract int iQty_Midweek { get; set; }

			public abstract int iQty_Weekend { get; set; }

			public short iItemId;
			public int iDuration;
			public int iExtraId;
			public string sExtraDesc;

			protected int _iQty_Weekend;
			protected int _iQty_Midweek;

			/// <summary>
			/// Bitmask of weekend days, with bit n set for DayOfWeek value n (Sunday = 0). With 96,
			/// Friday (32) and Saturday (64) count as weekend.
			/// </summary>
			protected int iWeekendDays;

			public string sKey
			{
				get
				{
					// Joins item, duration and extra with '~', e.g. item 3, duration 60 and extra
					// 12 give "3~60~12".
					return $"{iItemId}~{iDuration}~{iExtraId}";
				}
			}
		}

		/// <summary>
		/// Attendant line: the caller sets the midweek and weekend counts, and iQty is their sum.
		/// </summary>
		public class ST_RptActivities_AttendantSummary_Line
			: BST_RptActivities_AttendantSummary_Line
		{
			public ST_RptActivities_AttendantSummary_Line(int a_iWeekendDays)
			{
				this.iWeekendDays = a_iWeekendDays;
			}

			public System.DateTime dtStart;
			public System.DateTime dtEnd;
			public override int iQty
			{
				get { return iQty_Midweek + iQty_Weekend; }
			}


			public override int iQty_Midweek
			{
				get 
				{
					return _iQty_Midweek;
				}
				set
				{
					_iQty_Midweek = value;
				}
			}

			public override int iQty_Weekend
			{
				get
				{
					return _iQty_Weekend;
				}
				set
				{
					_iQty_Weekend = value;
				}
			}
		}

		public class CRange
		{
			public System.DateTime dtStart;
			public System.DateTime dtEnd;

			public CRange()
			{

			}

			public CRange(System.DateTime dtS, System.DateTime dtE)
			{
				dtStart = dtS;
				dtEnd = dtE;
			}

			public bool IsOverLap(System.DateTime dtS, System.DateTime dtE)
			{
				// The overlap test is delegated to GalvaRix.Misc.IsTimeOverlap, so whether
				// touching ends count as overlap follows that helper.
				return GalvaRix.Misc.IsTimeOverlap(this.dtStart, this.dtEnd, dtS, dtE);
        }
		}
		/// <summary>
		/// Guide line: its quantities derive from merged time ranges, not from stored counts.
		/// </summary>
		public class ST_RptActivities_GuideSummary_Line
			: BST_RptActivities_AttendantSummary_Line
		{
			public ST_RptActivities_GuideSummary_Line(int a_iWeekendDays)
			{
				this.iWeekendDays = a_iWeekendDays;
			}


			public List<CRange> lstRanges = new List<CRange>();

			public void AddRange(System.DateTime dtS, System.DateTime dtE)
			{
				bool bMerge = false;
				// A new range widens every existing range it overlaps; existing ranges are not
				// merged with one another, and a range that overlaps none is appended. Example:
				// 09:00–10:00 followed by 09:30–11:00 leaves one range, 09:00–11:00.
				foreach (CRange objRange in lstRanges)
				{
					if (objRange.IsOverLap(dtS, dtE))
					{
						bMerge = true;
						if (dtS < objRange.dtStart)
						{
							objRange.dtStart = dtS;
						}
						if (dtE > objRange.dtEnd)
						{
							objRange.dtEnd = dtE;
						}
					}
				}

				if (!bMerge)
				{
					lstRanges.Add(new CRange(dtS, dtE));
				}
			}

			/// <summary>
			/// iQty is the number of ranges, so overlapping bookings count once.
			/// </summary>
			public override int iQty
			{
				get
				{
					return lstRanges.Count;
				}
			}

			public override int iQty_Midweek
			{
				get
				{
					int iCnt;
					iCnt = 0;
					foreach (CRange objRange in lstRanges)
					{
						// A range counts as midweek when the bit for its start day is clear in the
						// mask. A range that runs on into a weekend day is still classed by its
						// start.
						if (!((Convert.ToInt32(Math.Pow(2, Convert.ToInt32(objRange.dtStart.DayOfWeek))) & iWeekendDays) > 0))
						{
							iCnt++;
						}
					}

					return iCnt;
				}
				set
				{
					_iQty_Midweek = value;
				}
			}

			public override int iQty_Weekend
			{
				get
				{
					int iCnt;
					iCnt = 0;
					foreach (CRange objRange in lstRanges)
					{
						if ((Convert.ToInt32(Math.Pow(2, Convert.ToInt32(objRange.dtStart.DayOfWeek))) & iWeekendDays) > 0)
						{
							iCnt++;
						}
					}

					return iCnt;
				}
				set
				{
					_iQty_Weekend = value;
				}
			}


		}
		public class ST_RptActivities_AttendantSummary_Header
		{

			public short iItemId;
			public int iWorkerId;
			public eWorkerType_t eWorkerType;
			public string sAttendantName;

			private int iWeekendDays;

			public ST_RptActivities_AttendantSummary_Header(int a_iWeekendDays)
			{
				this.iWeekendDays = a_iWeekendDays;
			}

			/// <summary>
			/// The header's quantity totals add up each line's own counts.
			/// </summary>
			public Dictionary<string, BST_RptActivities_AttendantSummary_Line> lines = new Dictionary<string, BST_RptActivities_AttendantSummary_Line>();

			public string sKey
			{
				get
				{
					// Joins item and worker with '~', e.g. "3~41".
					return $"{iItemId}~{iWorkerId}";
				}
			}

			public int iQty
			{
				get
				{
					int iTotal;
					iTotal = 0;
					foreach (BST_RptActivities_AttendantSummary_Line line in lines.Values)
					{
						iTotal += line.iQty;
					}
					return iTotal;
				}
			}

			public int iQty_Weekend
			{
				get
				{
					int iTotal;
					iTotal = 0;
					foreach (BST_RptActivities_AttendantSummary_Line line in lines.Values)
					{
						iTotal += line.iQty_Weekend;
					}
					return iTotal;
				}
			}

			public int iQty_Midweek
			{
				get
				{
					int iTotal;
					iTotal = 0;
					foreach (BST_RptActivities_AttendantSummary_Line line in lines.Values)
					{
						iTotal += line.iQty_Midweek;
					}
					return iTotal;
				}
			}
			public int iTotalMinutes_Weekend
			{
				get
				{
					int iTotal;
					iTotal = 0;
					// For attendants, minutes are count times duration per line, e.g. 4 weekend
					// sessions of 45 minutes give 180. The foreach casts each line to the
					// attendant type, so such headers must hold only attendant lines; all other
					// worker types use merged periods.
					if (eWorkerType == eWorkerType_t.Attendant)
					{
						foreach (ST_RptActivities_AttendantSummary_Line line in lines.Values)
						{
							iTotal += line.iQty_Weekend * line.iDuration;
						}
					}
					else
					{
						// 2 selects only the merged periods that start on a weekend day.
						iTotal = _iTotalMinutes(2);
					}
					return iTotal;
				}
			}
			public int iTotalMinutes_Midweek
			{
				get
				{
					int iTotal;
					iTotal = 0;
					if (eWorkerType == eWorkerType_t.Attendant)
					{
						foreach (BST_RptActivities_AttendantSummary_Line line in lines.Values)
						{
							iTotal += line.iQty_Midweek * line.iDuration;
						}
					}
					else
					{
						iTotal = _iTotalMinutes(3);
					}
					return iTotal;
				}
			}


			// 1 	All
			// 2 	Weekend
			// 3    Mid-week

			private int _iTotalMinutes(int iAll_2Weekend_3Midweek)
			{
				// Merges every range of every line into shared periods, so two guide lines booked
				// for the same time count that time once. The cast in the foreach requires every
				// line to be a guide line.
				int iTotal;
				iTotal = 0;


				Dictionary<int, System.Tuple<DateTime, DateTime>> dicPeriods;
				dicPeriods = new Dictionary<int, System.Tuple<DateTime, DateTime>>();

				TimeSpan ts;
				foreach (ST_RptActivities_GuideSummary_Line line in lines.Values)
				{
					foreach (CRange objRange in line.lstRanges)
					{
						DateTime dtStart;
						dtStart = objRange.dtStart;
						DateTime dtEnd;
						dtEnd = objRange.dtEnd;

						bool bMerged;
						bMerged = false;
						// Iterates a snapshot so that entries can be replaced inside the loop. A
						// range that overlaps several periods widens each of them. Keys are the
						// count at insertion, which stays unique because nothing is removed.
						foreach (var kv2 in dicPeriods.ToList())
						{
							if (GalvaRix.Misc.IsTimeOverlap(dtStart, dtEnd, kv2.Value.Item1, kv2.Value.Item2))
							{
								bMerged = true;
								dicPeriods[kv2.Key] = new System.Tuple<DateTime, DateTime>(GalvaRix.Misc.Min(dtStart, kv2.Value.Item1),
									GalvaRix.Misc.Max(dtEnd, kv2.Value.Item2));
							}
						}
						if (!bMerged)
						{
							dicPeriods.Add(dicPeriods.Count, new System.Tuple<DateTime, DateTime>(dtStart, dtEnd));
						}
					}

				}

				foreach (var kv in dicPeriods)
				{
					bool bWeekend;
					// Each period is classed as weekend or midweek by its start day against the
					// mask.
					bWeekend = (Convert.ToInt32(Math.Pow(2, Convert.ToInt32(kv.Value.Item1.DayOfWeek))) & iWeekendDays) > 0;
					ts = kv.Value.Item2 - kv.Value.Item1;
					if (
						iAll_2Weekend_3Midweek == 1 ||
						(iAll_2Weekend_3Midweek == 2 && bWeekend) ||
						(iAll_2Weekend_3Midweek == 3 && !bWeekend)
						)
					{
						// Convert.ToInt32 rounds fractional minutes to the nearest whole, with
						// halves to even. Example: 10:00–11:00 and 10:30–12:00 merge to
						// 10:00–12:00 and add 120.
						iTotal += Convert.ToInt32(ts.TotalMinutes);
					}
				}
				return iTotal;
			}
			public int iTotalMinutes
			{
				get
				{
					// For non-attendants, each half merges the ranges separately, so the total is
					// weekend periods plus midweek periods.
					return iTotalMinutes_Midweek + iTotalMinutes_Weekend;
				}
			}

		}
	}
}
