/*
 * Builds three XML reports as strings for one item, each a "NewDataSet" root filled from database
 * rows. RptOccRel and RptMonthlyOrders each get a "~"-separated bundle of queries from
 * mdb.SQLQuery("Misc") and pick one by index. They fill "@name" placeholders by plain text
 * replacement and run the query through mdb.ds. Both write the same header elements (report name,
 * time, language, head office flag) before their data. XmlAddressBook picks a name-search query by
 * the number of words typed, then copies every returned column into an element of the same name.
 */
using System;
using System.Xml;
using System.Data;
using EldeTro;
using EZdb;

namespace MidaLia
{
	/**
	 * Complete XML report of an item data.
	 */
	public static partial class CStatRpts
	{
		/// <summary>
		/// Covers twelve months going backwards from a_dtStart. For each month it puts an order's
		/// booked nights into nine lead-time buckets by creation date. It then writes, per bucket,
		/// occupancy against room-night capacity and the share of the month's rows first reached in
		/// that bucket; a_dtEnd is read into locals but not used to pick months.
		/// </summary>
		public static string RptOccRel(bool bHeadOffice,
				CMdb mdb, short iItemId, short iItemBranchId, string sRptName, DateTime a_dtStart, DateTime a_dtEnd, eLang_t eLang)
		{
			string sQry;
			string[] arSQL;
			
			DataSet ds = null;
			DataSet ds1 = null;
			DataRow row;
			DateTime dtStart = a_dtStart;
			DateTime dtEnd = a_dtEnd;
			DateTime dtCreated;
			
			// Report 1
			DateTime dtStart1 = a_dtStart;
			DateTime dtEnd1 = a_dtEnd;
			int iCont = 0;
			int iCont1 = 0;
			decimal dPercentRooms;
			float fTotal = 0;
			float fTotalprev = 0;
			float iDiff = 0;
			float fPercSumOrders = 0;
			
			// The nine buckets share one index: 0 counts every row, 1 rows created in the stay
			// month, 2 up to 7 days ahead, 3 to 14 days, 4 to 21 days, 5 to one month, 6 to two
			// months, 7 to three months, 8 to six months. arRooms counts orders, arAuxRooms counts
			// their in-month nights, and arRoomsMonth is the night capacity.
			Array arRooms = Array.CreateInstance(typeof(int), 9);
			Array arAuxRooms = Array.CreateInstance(typeof(int), 9);
			Array arRoomsMonth = Array.CreateInstance(typeof(int), 9);

			// Auxiliars
			short iMonthDays;
			short iDaysLater;
			
			/* Init XML document */
			XmlDocument xmldoc = new XmlDocument();
			XmlDeclaration xmldecl;
			xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
			XmlElement root, row2, row3;
			XmlText text;
			XmlElement element1 = xmldoc.CreateElement("NewDataSet");
			// DocumentElement is still null here, so the declaration is appended, and it must be
			// in place before the root element.
			xmldoc.InsertBefore(xmldecl, xmldoc.DocumentElement);
			xmldoc.AppendChild(element1);

			DateTime dtNow = dt.Now();
			root = xmldoc.CreateElement("sRptName");
			text = xmldoc.CreateTextNode(sRptName);
			root.AppendChild(text);
			element1.AppendChild(root);

			root = xmldoc.CreateElement("dtNow");
			text = xmldoc.CreateTextNode(
				dtNow.ToShortTimeString() + " " + dtNow.ToShortDateString());
			root.AppendChild(text);
			element1.AppendChild(root);
			
			root = xmldoc.CreateElement("iLang");
			text = xmldoc.CreateTextNode(((int)eLang).ToString());
			root.AppendChild(text);
			element1.AppendChild(root);
			
			root = xmldoc.CreateElement("bHeadOffice");
			text = xmldoc.CreateTextNode(bHeadOffice ? "1" : "0");
			root.AppendChild(text);
			element1.AppendChild(root);
			
			row3 = xmldoc.CreateElement("Period");
			element1.AppendChild(row3);
			
			/* Get's first SQLQuery */			
			sQry = mdb.SQLQuery("Misc");
			// Index 13 is read below, so the bundle must split into at least 14 parts.
			arSQL = sQry.Split(Convert.ToChar("~"));

			// iMonth only counts the twelve passes; iCont, starting at 0 and going down by one,
			// moves dtStart back one month per pass.
			for (short iMonth = 12; iMonth > 0; iMonth--)
			{			
				iCont1 = 0;
				dtStart = a_dtStart.AddMonths(iCont);
				iMonthDays = Convert.ToInt16(DateTime.DaysInMonth(dtStart.Year,
					dtStart.Month));
				// dtEnd is the day before dtStart plus one month's length, taken from dtStart's
				// month. For example 15 March gives 15 + 30 = 14 April.
				dtEnd = dtStart.AddDays(iMonthDays - 1);
				iCont--;
				
				// Returns number of rooms with orders
				ds1 = mdb.dsOccupation(bHeadOffice, iItemId, iItemBranchId, dtStart, dtEnd, 0);
				if (ds1.Tables[0].Rows.Count == 0)
				{
					// If occupancy has no row for a month, the XML built so far is returned,
					// including any months already written, and the rest are skipped.
					return xmldoc.OuterXml;
				}
				float fRooms = Convert.ToInt32(ds1.Tables[0].Rows[0]["iRooms"]);
				float fMonthDays = Convert.ToInt32(ds1.Tables[0].Rows[0]["iMonthDays"]);

				fTotalprev = 0;
				
				sQry = arSQL[13];
				sQry = sQry.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
				sQry = sQry.Replace("@iItemId", iItemId.ToString());
				sQry = sQry.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
				sQry = sQry.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
				ds = mdb.ds(sQry);

				// All buckets restart each month, and every capacity starts at rooms times days.
				// For example 10 rooms × 30 days gives 300 room-nights.
				for (int iIdx = 0; iIdx < arRooms.Length; iIdx++)
				{
					arRooms.SetValue(0, iIdx);
					arAuxRooms.SetValue(0, iIdx);
					arRoomsMonth.SetValue(Convert.ToInt32(fRooms * fMonthDays), iIdx);
				}
				
				// We cicle through all the orders
				for (short i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					row = ds.Tables[0].Rows[i];
					
					// dtEnd1 is treated as the last night, inclusive; the day loops below run up
					// to and including it.
					dtStart1 = Convert.ToDateTime(row["dtStart"]);
					dtEnd1 = Convert.ToDateTime(row["dtEnd"]);
					dtCreated = Convert.ToDateTime(row["dtCreated"]);

					iMonthDays = Convert.ToInt16(DateTime.DaysInMonth(dtStart1.Year,
						dtStart1.Month));

					// bText makes the buckets cumulative. Once an order (iOrderId > 0) falls in
					// one lead-time window, it also counts in every later, shorter-lead bucket
					// down to index 1. A row with iOrderId of 0 or less never sets it.
					bool bText = false;

					iCont1++;
						
					// 6m
					if (dtCreated.Date >= dtStart.AddMonths(-6) &
						dtCreated.Date < dtStart.AddMonths(-3))
					{
						iDaysLater = 0;
						// Counts only the nights of the row's span that fall in dtStart's calendar
						// month and year. For example a stay from 28 March to 3 April, reported
						// for March, counts 4 nights.
						for (DateTime d = dtStart1; d <= dtEnd1;
							d = d.AddDays(1))
						{
							if (d.Month == dtStart.Month &
								d.Year == dtStart.Year)
							{
								iDaysLater++;
							}
						}
						
						// Rows that are not orders remove their in-month nights from that bucket's
						// capacity instead, so they lower the denominator of the percentage.
						if (Convert.ToInt32(row["iOrderId"]) > 0)
						{	
							arAuxRooms.SetValue(Convert.ToInt32(
								arAuxRooms.GetValue(8)) + iDaysLater, 8);
							arRooms.SetValue(Convert.ToInt32(
								arRooms.GetValue(8)) + 1, 8);
							bText = true;
						}
						else
						{
							arRoomsMonth.SetValue(Convert.ToInt32(
								arRoomsMonth.GetValue(8)) - iDaysLater, 8);
						}
					}

					// 3m
					if (dtCreated.Date >= dtStart.AddMonths(-3) &
						dtCreated.Date < dtStart.AddMonths(-2) | bText )
					{
						iDaysLater = 0;
						for (DateTime d = dtStart1; d <= dtEnd1;
							d = d.AddDays(1))
						{
							if (d.Month == dtStart.Month &
								d.Year == dtStart.Year)
							{
								iDaysLater++;
							}
						}
						
						if (Convert.ToInt32(row["iOrderId"]) > 0)
						{	
							arAuxRooms.SetValue(Convert.ToInt32(
								arAuxRooms.GetValue(7)) + iDaysLater, 7);
							arRooms.SetValue(Convert.ToInt32(
								arRooms.GetValue(7)) + 1, 7);
							bText = true;
						}
						else
						{
							arRoomsMonth.SetValue(Convert.ToInt32(
								arRoomsMonth.GetValue(7)) - iDaysLater, 7);
						}
					}

					// 2m
					if (dtCreated.Date >= dtStart.AddMonths(-2) &
						dtCreated.Date < dtStart.AddMonths(-1) | bText)
					{
						iDaysLater = 0;
						for (DateTime d = dtStart1; d <= dtEnd1;
							d = d.AddDays(1))
						{
							if (d.Month == dtStart.Month &
								d.Year == dtStart.Year)
							{
								iDaysLater++;
							}
						}
						
						if (Convert.ToInt32(row["iOrderId"]) > 0)
						{	
							arAuxRooms.SetValue(Convert.ToInt32(
								arAuxRooms.GetValue(6)) + iDaysLater, 6);
							arRooms.SetValue(Convert.ToInt32(
								arRooms.GetValue(6)) + 1, 6);
							bText = true;
						}
						else
						{
							arRoomsMonth.SetValue(Convert.ToInt32(
								arRoomsMonth.GetValue(6)) - iDaysLater, 6);
						}
					}

					// 1m
					if (dtCreated.Date >= dtStart.AddMonths(-1) &
						dtCreated.Date < dtStart.AddDays(-21) | bText)
					{
						iDaysLater = 0;
						for (DateTime d = dtStart1; d <= dtEnd1;
							d = d.AddDays(1))
						{
							if (d.Month == dtStart.Month &
								d.Year == dtStart.Year)
							{
								iDaysLater++;
							}
						}
						
						if (Convert.ToInt32(row["iOrderId"]) > 0)
						{	
							arAuxRooms.SetValue(Convert.ToInt32(
								arAuxRooms.GetValue(5)) + iDaysLater, 5);
							arRooms.SetValue(Convert.ToInt32(
								arRooms.GetValue(5)) + 1, 5);
							bText = true;
						}
						else
						{
							arRoomsMonth.SetValue(Convert.ToInt32(
								arRoomsMonth.GetValue(5)) - iDaysLater, 5);
						}
					}

					// 21 days away
					if (dtCreated.Date >= dtStart.AddDays(-21) &
						dtCreated.Date < dtStart.AddDays(-14) | bText)
					{
						iDaysLater = 0;
						for (DateTime d = dtStart1; d <= dtEnd1;
							d = d.AddDays(1))
						{
							if (d.Month == dtStart.Month &
								d.Year == dtStart.Year)
							{
								iDaysLater++;
							}
						}
						
						if (Convert.ToInt32(row["iOrderId"]) > 0)
						{	
							arAuxRooms.SetValue(Convert.ToInt32(
								arAuxRooms.GetValue(4)) + iDaysLater, 4);
							arRooms.SetValue(Convert.ToInt32(
								arRooms.GetValue(4)) + 1, 4);
							bText = true;
						}
						else
						{
							arRoomsMonth.SetValue(Convert.ToInt32(
								arRoomsMonth.GetValue(4)) - iDaysLater, 4);
						}
					}

					// 14 days away
					if (dtCreated.Date >= dtStart.AddDays(-14) &
						dtCreated.Date < dtStart.AddDays(-7) | bText)
					{
						iDaysLater = 0;
						for (DateTime d = dtStart1; d <= dtEnd1;
							d = d.AddDays(1))
						{
							if (d.Month == dtStart.Month &
								d.Year == dtStart.Year)
							{
								iDaysLater++;
							}
						}
						
						if (Convert.ToInt32(row["iOrderId"]) > 0)
						{	
							arAuxRooms.SetValue(Convert.ToInt32(
								arAuxRooms.GetValue(3)) + iDaysLater, 3);
							arRooms.SetValue(Convert.ToInt32(
								arRooms.GetValue(3)) + 1, 3);
							bText = true;
						}
						else
						{
							arRoomsMonth.SetValue(Convert.ToInt32(
								arRoomsMonth.GetValue(3)) - iDaysLater, 3);
						}
					}

					// 7 days away
					if (dtCreated.Date >= dtStart.AddDays(-7).Date & 
						dtCreated.Date <  dtStart.Date | bText)
					{
						iDaysLater = 0;
						for (DateTime d = dtStart1; d <= dtEnd1;
							d = d.AddDays(1))
						{
							if (d.Month == dtStart.Month &
								d.Year == dtStart.Year)
							{
								iDaysLater++;
							}
						}
						
						if (Convert.ToInt32(row["iOrderId"]) > 0)
						{	
							arAuxRooms.SetValue(Convert.ToInt32(
								arAuxRooms.GetValue(2)) + iDaysLater, 2);
							arRooms.SetValue(Convert.ToInt32(
								arRooms.GetValue(2)) + 1, 2);
							bText = true;
						}
						else
						{
							arRoomsMonth.SetValue(Convert.ToInt32(
								arRoomsMonth.GetValue(2)) - iDaysLater, 2);
						}
					}

					// Last month
					if (dtCreated.Month == dtStart.Month | bText)
					{
						iDaysLater = 0;
						for (DateTime d = dtStart1; d <= dtEnd1;
							d = d.AddDays(1))
						{
							if (d.Month == dtStart.Month &
								d.Year == dtStart.Year)
							{
								iDaysLater++;
							}
						}
						
						if (Convert.ToInt32(row["iOrderId"]) > 0)
						{	
							arAuxRooms.SetValue(Convert.ToInt32(
								arAuxRooms.GetValue(1)) + iDaysLater, 1);
							arRooms.SetValue(Convert.ToInt32(
								arRooms.GetValue(1)) + 1, 1);
						}
						else
						{
							arRoomsMonth.SetValue(Convert.ToInt32(
								arRoomsMonth.GetValue(1)) - iDaysLater, 1);
						}
					}

					// Total
					iDaysLater = 0;
					for (DateTime d = dtStart1; d <= dtEnd1;
						d = d.AddDays(1))
					{
						if (d.Month == dtStart.Month &
							d.Year == dtStart.Year)
						{
							iDaysLater++;
						}
					}
					
					if (Convert.ToInt32(row["iOrderId"]) > 0)
					{	
						arAuxRooms.SetValue(Convert.ToInt32(
							arAuxRooms.GetValue(0)) + iDaysLater, 0);
						arRooms.SetValue(Convert.ToInt32(
							arRooms.GetValue(0)) + 1, 0);
					}
					else
					{
						arRoomsMonth.SetValue(Convert.ToInt32(
							arRoomsMonth.GetValue(0)) - iDaysLater, 0);
					}
				}

				/* Prepare XML data for month element */
				row2 = xmldoc.CreateElement("Month");
				row3.AppendChild(row2);

				root = xmldoc.CreateElement("iMonth");
				text = xmldoc.CreateTextNode(dtStart.Month.ToString());
				root.AppendChild(text);
				row2.AppendChild(root);

				root = xmldoc.CreateElement("sMonth");
				text = xmldoc.CreateTextNode(mdb.Translate("Month_"+
					dtStart.Month.ToString(), eLang));
				root.AppendChild(text);
				row2.AppendChild(root);
				
				root = xmldoc.CreateElement("sYear");
				text = xmldoc.CreateTextNode(dtStart.Year.ToString());
				root.AppendChild(text);
				row2.AppendChild(root);

				// Walks from the longest lead time (8) to the total (0), so fTotalprev holds the
				// previous bucket's order count. iDiff is then the orders first reached in this
				// bucket.
				for (int i = 8; i >= 0; i--)
				{
					if (Convert.ToInt32(arRoomsMonth.GetValue(i)) > 0)
					{
						// Booked nights over available nights. For example 60 of 300 gives 20%; a
						// capacity of zero or less gives 0.
						dPercentRooms = Convert.ToDecimal(
							arAuxRooms.GetValue(i)) /
							Convert.ToDecimal(arRoomsMonth.GetValue(i)) * 100;
					}
					else
					{
						dPercentRooms = 0;
					}
					
					fTotal = fTotalprev;
					fTotalprev = Convert.ToInt32(arRooms.GetValue(i));
					iDiff = fTotalprev - fTotal;
					
					// iCont1 counts every row of the month, non-orders included. For example
					// bucket 8 with 4 orders, bucket 7 with 10 and 20 rows give 20% and then (10 −
					// 4) / 20 = 30%.
					if (iCont1 > 0)
					{
						fPercSumOrders = (iDiff / iCont1) * 100;
					}
					else
					{
						fPercSumOrders = 0;
					}
					
					// Each bucket gives three elements with its index in the name, such as
					// iRooms8, iSumOrders8 and iNightCount8. The percentages are written with at
					// most two decimals.
					root = xmldoc.CreateElement("iRooms" + i.ToString());
					text = xmldoc.CreateTextNode(dPercentRooms.ToString("0.##") + "%");
					root.AppendChild(text);
					row2.AppendChild(root);

					root = xmldoc.CreateElement("iSumOrders" + i.ToString());
					text = xmldoc.CreateTextNode(fPercSumOrders.ToString("0.##") + "%");
					root.AppendChild(text);
					row2.AppendChild(root);
					
					root = xmldoc.CreateElement("iNightCount" + i.ToString());
					text = xmldoc.CreateTextNode(
						Convert.ToInt32(arAuxRooms.GetValue(i)).ToString());
					root.AppendChild(text);
					row2.AppendChild(root);
				}
			}
			
			return xmldoc.OuterXml;
		}


		/// <summary>
		/// Lists each order in the period whose sales segment matches a_iSalesSegment, where 0
		/// takes all. Its price is cut down to the part of the stay inside a_dtStart to a_dtEnd.
		/// </summary>
		public static string RptMonthlyOrders(bool bHeadOffice,
				CMdb mdb, short iItemId, string sRptName, DateTime a_dtStart, DateTime a_dtEnd, 
				eLang_t eLang, short a_iSalesSegment)
		{
			string sQry;
			
			DataSet ds = null;
			DataRow row;
			DateTime dtStart;
			DateTime dtEnd;
			decimal dPrice;
			decimal dUnitPrice;
			short iSalesSegment;
			short iCurrency;
			eTariffType_t iTariffType;
			// 7/2 = 3.5 formatted with "N2" in the current culture gives "3.50" or "3,50".
			// Character 1 is therefore the culture's decimal separator.
			decimal dNum = Convert.ToDecimal(7) / Convert.ToDecimal(2);
			string sDecimalPoint = dNum.ToString("N2").Substring(1, 1);
			
			/* Init XML document */
			XmlDocument xmldoc = new XmlDocument();
			XmlDeclaration xmldecl;
			xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
			XmlElement root;
			XmlText text;
			XmlElement element1 = xmldoc.CreateElement("NewDataSet");
			xmldoc.InsertBefore(xmldecl, xmldoc.DocumentElement);
			xmldoc.AppendChild(element1);

			DateTime dtNow = dt.Now();
			root = xmldoc.CreateElement("sRptName");
			text = xmldoc.CreateTextNode(sRptName);
			root.AppendChild(text);
			element1.AppendChild(root);

			root = xmldoc.CreateElement("dtNow");
			text = xmldoc.CreateTextNode(
				dtNow.ToShortTimeString() + " " + dtNow.ToShortDateString());
			root.AppendChild(text);
			element1.AppendChild(root);
			
			root = xmldoc.CreateElement("iLang");
			text = xmldoc.CreateTextNode(((int)eLang).ToString());
			root.AppendChild(text);
			element1.AppendChild(root);
			
			root = xmldoc.CreateElement("bHeadOffice");
			text = xmldoc.CreateTextNode(bHeadOffice ? "1" : "0");
			root.AppendChild(text);
			element1.AppendChild(root);
			
			/* Get's first SQLQuery */			
			sQry = mdb.SQLQuery("Misc");
			// The bundle must split into at least 17 parts for index 16.
			sQry = sQry.Split(Convert.ToChar("~"))[16];
			
			sQry = sQry.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
			sQry = sQry.Replace("@iItemId", iItemId.ToString());
			sQry = sQry.Replace("@dtStart", a_dtStart.ToString("yyyy-MM-dd"));
			sQry = sQry.Replace("@dtEnd", a_dtEnd.ToString("yyyy-MM-dd"));
			ds = mdb.ds(sQry);

			for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
			{
				row = ds.Tables[0].Rows[i];

				dtStart = Convert.ToDateTime(row["dtStart"]);
				dtEnd = Convert.ToDateTime(row["dtEnd"]);
				// Turning "." into the local separator lets Convert.ToDecimal, which reads with
				// the current culture, take the price text.
				dPrice = Convert.ToDecimal(
					row["cPrice"].ToString().Replace(".", sDecimalPoint));
				dUnitPrice = Convert.ToDecimal(
					row["cUnitPrice"].ToString().Replace(".", sDecimalPoint));
				iSalesSegment = Convert.ToInt16(row["iSalesSegment"]);
				iCurrency = Convert.ToInt16(row["iCurrency"]);

				// Rows with iOrderId of 0 or less give no output, and neither do rows in another
				// segment.
				if (Convert.ToInt32(row["iOrderId"]) > 0)
				{
					iTariffType = (eTariffType_t)Convert.ToInt32(
						row["iTariffType"]);

					if ((a_iSalesSegment == 0) ||
						(a_iSalesSegment == iSalesSegment))
					{
						/* Prepare XML data for transaction element */
						XmlElement element2 = xmldoc.CreateElement("Table");
						element1.AppendChild(element2);

						decimal dTotal = 0;
						int iDiffDays = 0;

						// Stays that start on or after the period start and end before the period
						// end keep their full price. Others are prorated by the number of days
						// inside.
						if (dtStart >= a_dtStart &&
							dtEnd < a_dtEnd)
						{
							dTotal = dPrice;
						}
						else
						{
							if (dtStart <= a_dtStart &&
								a_dtEnd <= dtEnd)
							{
								// Stay covers the whole period: the period length in days.
								iDiffDays = (a_dtEnd - a_dtStart).Days;
							}
							else if (dtStart <= a_dtStart &&
								dtEnd <= a_dtEnd)
							{
								// Stay starts at or before the period and ends inside it, with
								// dtEnd counted as a night. For example stay 1–10 and period 5–20
								// give 10 − 5 + 1 = 6 days.
								iDiffDays = (dtEnd - a_dtStart).Days + 1;
							}
							else
							{
								// Remaining case: the stay starts after the period start and ends
								// on or after the period end.
								iDiffDays = (a_dtEnd - dtStart).Days;
							}
							
							// For this tariff type the unit price is spread over the period's
							// length. For example a unit price of 300, 6 days and a 30-day period
							// give 60.
							if (iTariffType == eTariffType_t.Server_Occupancy_Special &&
								dUnitPrice > 0 && (a_dtEnd - a_dtStart).Days > 0)
							{
								dTotal = dUnitPrice * (Convert.ToDecimal(iDiffDays) / Convert.ToDecimal((a_dtEnd - a_dtStart).Days));
							}
							else
							{
								// Otherwise the price is spread over the stay's own nights, dtEnd
								// inclusive. For example price 100 over nights 1–10 with 6 days
								// inside gives 60.
								dTotal = dPrice * (Convert.ToDecimal(iDiffDays) / Convert.ToDecimal((dtEnd - dtStart).Days + 1));
							}
						}
						
						root = xmldoc.CreateElement("iItemId");
						text = xmldoc.CreateTextNode(
							Convert.ToInt16(row["iItemId"]).ToString());
						root.AppendChild(text);
						element2.AppendChild(root);

						root = xmldoc.CreateElement("iOrderId");
						text = xmldoc.CreateTextNode(
							Convert.ToInt32(row["iOrderId"]).ToString());
						root.AppendChild(text);
						element2.AppendChild(root);

						root = xmldoc.CreateElement("iTariffType");
						text = xmldoc.CreateTextNode(Convert.ToInt32(iTariffType).ToString());
						root.AppendChild(text);
						element2.AppendChild(root);

						root = xmldoc.CreateElement("sFullName");
						text = xmldoc.CreateTextNode(row["sFullName"].ToString());
						root.AppendChild(text);
						element2.AppendChild(root);
											
						root = xmldoc.CreateElement("sSubItemName");
						text = xmldoc.CreateTextNode(row["sSubItemName"].ToString());
						root.AppendChild(text);
						element2.AppendChild(root);						
						
						root = xmldoc.CreateElement("sRoomName");
						text = xmldoc.CreateTextNode(row["sRoomName"].ToString());
						root.AppendChild(text);
						element2.AppendChild(root);
						
						root = xmldoc.CreateElement("dtStart");
						text = xmldoc.CreateTextNode(dtStart.ToShortDateString());
						root.AppendChild(text);
						element2.AppendChild(root);

						// Check-out is shown as the day after the last night, dtEnd.
						root = xmldoc.CreateElement("dtCheckOut");
						text = xmldoc.CreateTextNode(dtEnd.AddDays(1).ToShortDateString());
						root.AppendChild(text);
						element2.AppendChild(root);
						
						root = xmldoc.CreateElement("cUnitPrice");
						text = xmldoc.CreateTextNode(dUnitPrice.ToString());
						root.AppendChild(text);
						element2.AppendChild(root);

						root = xmldoc.CreateElement("cPrice");
						// cPrice carries the prorated total, not the stored row price.
						text = xmldoc.CreateTextNode(dTotal.ToString());
						root.AppendChild(text);
						element2.AppendChild(root);
						
						root = xmldoc.CreateElement("iCurrency");
						text = xmldoc.CreateTextNode(iCurrency.ToString());
						root.AppendChild(text);
						element2.AppendChild(root);
						
						root = xmldoc.CreateElement("iSalesSegment");
						text = xmldoc.CreateTextNode(Convert.ToInt16(
							row["iSalesSegment"]).ToString());
						root.AppendChild(text);
						element2.AppendChild(root);

						root = xmldoc.CreateElement("iRoomSort");
						text = xmldoc.CreateTextNode(Convert.ToInt16(
							row["iRoomSort"]).ToString());
						root.AppendChild(text);
						element2.AppendChild(root);
						
						root = xmldoc.CreateElement("iSubItemId");
						text = xmldoc.CreateTextNode(Convert.ToInt16(
							row["iSubItemId"]).ToString());
						root.AppendChild(text);
						element2.AppendChild(root);
						
						root = xmldoc.CreateElement("iRoomId");
						text = xmldoc.CreateTextNode(Convert.ToInt16(
							row["iRoomId"]).ToString());
						root.AppendChild(text);
						element2.AppendChild(root);
					}
				}
			}
			
			return xmldoc.OuterXml;
		}

		/// <summary>
		/// Searches an item's client list by the words in sWord and returns every column of each
		/// match as XML.
		/// </summary>
		public static string XmlAddressBook(bool bHeadOffice,
				CMdb mdb, short iItemId, eLang_t eLang, string sWord)
		{
			string sQry;
			string[] sqls, sWords;
			DataSet ds = null;
			
			// Split always returns at least one element. Two spaces in a row yield an empty
			// element, which then stands as the second word.
			sWords = sWord.Trim().Split(Convert.ToChar(" "));
			// Gets SQL from database
			sQry = mdb.SQLQuery("ClientList_Like");
			sQry = sQry.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
			sQry = sQry.Replace("@iItemId", iItemId.ToString());
			// Head office and item placeholders are filled in the whole bundle before it is split,
			// so both sqls[3] and sqls[4] receive them.
			sqls = sQry.Split(Convert.ToChar("~"));
			
			// If there is one word, take out sqls[3]
			if (sWords.Length <= 1)
			{
				sQry = sqls[3];
				// Doubled quotes are first collapsed, then every quote is doubled, so "O'Neil" and
				// "O''Neil" both become "O''Neil".
				sQry = sQry.Replace("@sName",
					sWord.Replace("''", "'").Replace("'", "''"));
			}
			else
			{
				// If there are more, take sqls[4]
				sQry = sqls[4];
				// Only the first two words are used; any further words are ignored.
				sQry = sQry.Replace("@sName1",
					sWords[0].Replace("''", "'").Replace("'", "''"));
				sQry = sQry.Replace("@sName2",
					sWords[1].Replace("''", "'").Replace("'", "''"));
			}
			// Gets the values
			ds = mdb.ds(sQry);
			
			/* Init XML document */
			XmlDocument xmldoc = new XmlDocument();
			XmlDeclaration xmldecl;
			xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
			XmlElement root, row;
			XmlText text;
			XmlElement element1 =
				xmldoc.CreateElement("NewDataSet");
			xmldoc.InsertBefore(xmldecl, xmldoc.DocumentElement);
			xmldoc.AppendChild(element1);
			
			if (ds.Tables[0].Rows.Count > 0)
			{
				for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					row = xmldoc.CreateElement("Table");
					element1.AppendChild(row);
					
					for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
					{
						/* Fill in normal params */
						root = xmldoc.CreateElement(
							ds.Tables[0].Columns[j].ColumnName);
						text = xmldoc.CreateTextNode(
							ds.Tables[0].Rows[i][j].ToString());
						root.AppendChild(text);
						row.AppendChild(root);
						
						/* Fill in iTel2 params */
						if (ds.Tables[0].Columns[j].ColumnName == "sTel2") {
							// iTel2 holds the character length of sTel2. A null value gives an
							// empty string and so 0.
							root = xmldoc.CreateElement("iTel2");
							text = xmldoc.CreateTextNode(
								ds.Tables[0].Rows[i][j].ToString().Length.ToString());
							root.AppendChild(text);
							row.AppendChild(root);							
						}
					}
				}
			}
			
			// With no matching rows the result is a NewDataSet root with no children.
			return xmldoc.OuterXml;
		}
		
	}
}
