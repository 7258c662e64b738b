/*
 * Turns booking data read through CMdb into XML strings for two reports. Each report is rooted at
 * a NewDataSet element that starts with the same header fields.
 * Rpt_difference_between_ordering_And_Arrivel runs one stored query and copies each result row
 * into a Table element, adding a per-row product and a grand total. RptOccStatus first reads room
 * and bed capacity. It then runs three passes over stay rows, spreading each stay's nights across
 * six month slots that start at the month of a_dtStart, and writes one Period element per pass.
 * The two methods share no state; each builds and returns its own document.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using EZdb;
using EldeTro;

namespace MidaLia
{
    public static partial class CStatRpts
    {
        /// <summary>
        /// Builds the XML for one result set of day differences and counts. The window sent to the
        /// query runs from a_dtStart to the day before a_dtEnd, so a caller passing an exclusive
        /// end date gets an inclusive last day. Rows are written in the order the query returns
        /// them. An empty result gives the header plus an iTotalCountRes of 0.
        /// </summary>
        public static string Rpt_difference_between_ordering_And_Arrivel(
            bool bHeadOffice, 
            CMdb mdb, 
            short iItemId, 
            string sRptName, 
            DateTime a_dtStart, 
            DateTime a_dtEnd, 
            eLang_t eLang)
        {
            string sQuery;
            DataSet rs = null;
            
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xmlTable; XmlElement xmldataNode; XmlText xmltext;
            XmlElement dataSetNode = xmlDoc.CreateElement("NewDataSet");
            // InsertBefore with a null reference node appends, and since the document is still
            // empty the declaration lands first, ahead of the root added next.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(dataSetNode);
            DateTime dtNow = dt.Now();
            xmldataNode = xmlDoc.CreateElement("sRpt");
            xmltext = xmlDoc.CreateTextNode("Rpt_difference_between_ordering_And_Arrivel");
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);
            xmldataNode = xmlDoc.CreateElement("sRptName");
            xmltext = xmlDoc.CreateTextNode(sRptName);
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);
            xmldataNode = xmlDoc.CreateElement("dtNow");
            // The dtNow text is the short time followed by a space and the short date, both in the
            // current culture's format.
            xmltext = xmlDoc.CreateTextNode(dtNow.ToShortTimeString() + " " + dtNow.ToShortDateString());
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);
            xmldataNode = xmlDoc.CreateElement("iLang");
            // The language is written as its underlying integer value, not its name.
            xmltext = xmlDoc.CreateTextNode(((int)eLang).ToString());
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);
            xmldataNode = xmlDoc.CreateElement("bHeadOffice");
            xmltext = xmlDoc.CreateTextNode(bHeadOffice ? "1" : "0");
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);

            // The "Misc" text is split on '~' and this report uses the piece at zero-based
            // position 31; an index past the last piece throws IndexOutOfRangeException.
            sQuery = mdb.SQLQuery("Misc");
            sQuery = sQuery.Split(Convert.ToChar("~"))[31];
            // Placeholders are replaced as plain text wherever they occur. Dates are sent in
            // yyyy-MM-dd form and the flag as 1 or 0.
            sQuery = sQuery.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
            sQuery = sQuery.Replace("@dtStart", a_dtStart.ToString("yyyy-MM-dd"));
            // Subtracting a day makes the end inclusive: an a_dtEnd on the first of a month sends
            // the last day of the month before.
            sQuery = sQuery.Replace("@dtEnd", a_dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
            rs = mdb.ds(sQuery);
            int iDayDiff;
            int iCountRes;
            int iMultpl;
            int iTotalCount = 0;
            // Each row becomes one Table element under the root, numbered from 0 by iLineIndex in
            // query order.
            for (int i = 0; i < rs.Tables[0].Rows.Count; ++i)
            {
                xmlTable = xmlDoc.CreateElement("Table");
                dataSetNode.AppendChild(xmlTable);

                xmldataNode = xmlDoc.CreateElement("iLineIndex");
                xmltext = xmlDoc.CreateTextNode(i.ToString());
                xmldataNode.AppendChild(xmltext);
                xmlTable.AppendChild(xmldataNode);

                // Convert.ToInt32 throws on DBNull, so the query must return non-null iDayDiff and
                // iCountRes for every row.
                iDayDiff = Convert.ToInt32(rs.Tables[0].Rows[i]["iDayDiff"]);
                xmldataNode = xmlDoc.CreateElement("iDayDiff");
                xmltext = xmlDoc.CreateTextNode(iDayDiff.ToString());
                xmldataNode.AppendChild(xmltext);
                xmlTable.AppendChild(xmldataNode);

                iCountRes = Convert.ToInt32(rs.Tables[0].Rows[i]["iCountRes"]);
                iTotalCount += iCountRes;
                xmldataNode = xmlDoc.CreateElement("iCountRes");
                xmltext = xmlDoc.CreateTextNode(iCountRes.ToString());
                xmldataNode.AppendChild(xmltext);
                xmlTable.AppendChild(xmldataNode);

                // The product lets a reader weight each difference by its count. Rows (2 days, 5)
                // and (4 days, 3) give 10 and 12 with a total count of 8, so the weighted mean is
                // 22 / 8 = 2.75 days.
                iMultpl = iDayDiff * iCountRes;
                xmldataNode = xmlDoc.CreateElement("iDayDiff_Multiple_iCountRes");
                xmltext = xmlDoc.CreateTextNode(iMultpl.ToString());
                xmldataNode.AppendChild(xmltext);
                xmlTable.AppendChild(xmldataNode);
            }//for (int i = 0; i < rs.Tables[0].Rows.Count; ++i)
            // Written after the loop as a sibling of the Table elements, so it follows them in
            // document order.
            xmldataNode = xmlDoc.CreateElement("iTotalCountRes");
            xmltext = xmlDoc.CreateTextNode(iTotalCount.ToString());
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Builds a six-month occupancy comparison. Capacity comes from SubItems, and occupied
        /// room-nights and bed-nights come from stored query texts, counted day by day. The output
        /// holds three Period elements in this order: "2" (one year earlier, only orders created on
        /// or before the date one year ago), "1" (the requested window) and "3" (one year earlier,
        /// all orders).
        /// </summary>
        public static string RptOccStatus(
            bool bHeadOffice, 
            CMdb mdb, 
            short iItemId, 
            string sRptName, 
            DateTime a_dtStart, 
            DateTime a_dtEnd, 
            eLang_t eLang)
        {
            string sQuery;
            string[] aQueries;
            DataSet rs = null;
            DateTime dtStart, dtEnd;
            int iBeds;
            int iRows, iRoomsTotal, iBedsTotal;
            int iIndex;

            // Six int slots, one per month starting with a_dtStart's month. aRooms and aBeds are
            // reused, first for period 1 and then for period 3.
            Array aRooms = Array.CreateInstance(typeof(int), 6);
            Array aBeds = Array.CreateInstance(typeof(int), 6);
            Array aRooms_SameMonth_LastYear = Array.CreateInstance(typeof(int), 6);
            Array aBeds_SameMonth_LastYear = Array.CreateInstance(typeof(int), 6);
            // Capacity counts SubItems rows with positive iQty for one item, unless bHeadOffice is
            // set, in which case all items are summed. A null iStandardPersons counts as 2 beds
            // per room: rows (qty 4, persons 3) and (qty 2, null) give 6 rooms and 12 + 4 = 16
            // beds.
            if (!bHeadOffice)
            {
                sQuery = string.Format("select sum(iQty) as iQty, sum(iQty * case when iStandardPersons is null then 2 else iStandardPersons end) as iBeds from SubItems where iItemId = {0} and iQty > 0", iItemId);
            }
            else
                sQuery = string.Format("select sum(iQty) as iQty, sum(iQty * case when iStandardPersons is null then 2 else iStandardPersons end) as iBeds from SubItems where iQty > 0");
            rs = mdb.ds(sQuery);
            // With no matching rows SUM returns NULL, which is read here as 0 capacity.
            iRoomsTotal = rs.Tables[0].Rows[0].IsNull("iQty") ? 0 : Convert.ToInt32(rs.Tables[0].Rows[0]["iQty"]);
            iBedsTotal = rs.Tables[0].Rows[0].IsNull("iBeds") ? 0 : Convert.ToInt32(rs.Tables[0].Rows[0]["iBeds"]);
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xmldataNode, xmldataNodePeriod, xmldataNodeMonth;
            XmlText xmltext;
            XmlElement dataSetNode = xmlDoc.CreateElement("NewDataSet");
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(dataSetNode);
            DateTime dtNow = dt.Now();
            xmldataNode = xmlDoc.CreateElement("sRptName");
            xmltext = xmlDoc.CreateTextNode(sRptName);
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);
            xmldataNode = xmlDoc.CreateElement("dtNow");
            xmltext = xmlDoc.CreateTextNode(dtNow.ToShortTimeString() + " " + dtNow.ToShortDateString());
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);
            xmldataNode = xmlDoc.CreateElement("iLang");
            xmltext = xmlDoc.CreateTextNode(((int)eLang).ToString());
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);
            xmldataNode = xmlDoc.CreateElement("bHeadOffice");
            xmltext = xmlDoc.CreateTextNode(bHeadOffice ? "1" : "0");
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);

            // Last-year header values are the same dates shifted back one year with AddYears,
            // which maps 29 February to 28 February.
            xmldataNode = xmlDoc.CreateElement("dtNow_LastYear");
            xmltext = xmlDoc.CreateTextNode(dtNow.AddYears(-1).ToShortTimeString() + " " + dtNow.AddYears(-1).ToShortDateString());
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);
            xmldataNode = xmlDoc.CreateElement("dtStart_LastYear");
            xmltext = xmlDoc.CreateTextNode(a_dtStart.AddYears(-1).ToShortDateString());
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);
            xmldataNode = xmlDoc.CreateElement("dtEnd_LastYear");
            xmltext = xmlDoc.CreateTextNode(a_dtEnd.AddYears(-1).ToShortDateString());
            xmldataNode.AppendChild(xmltext);
            dataSetNode.AppendChild(xmldataNode);

            sQuery = mdb.SQLQuery("Misc");
            // All three passes take their queries from this one split array: position 13 for the
            // filtered last-year pass and position 12 for the other two.
            aQueries = sQuery.Split(Convert.ToChar("~"));

            // Int arrays from CreateInstance already hold zeros; these loops set the starting
            // state explicitly before each pass.
            for (int i = 0; i < aRooms.Length; ++i)
            {
                aRooms_SameMonth_LastYear.SetValue(0, i);
                aBeds_SameMonth_LastYear.SetValue(0, i);
            }

            // Uses the same placeholders as the current-year query, but both ends of the window
            // are moved back one year.
            sQuery = aQueries[13];
            sQuery = sQuery.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
            sQuery = sQuery.Replace("@dtStart", a_dtStart.AddYears(-1).ToString("yyyy-MM-dd"));
            sQuery = sQuery.Replace("@dtEnd", a_dtEnd.AddYears(-1).AddDays(-1).ToString("yyyy-MM-dd"));
            // Text inserted before each "GROUP BY" limits this pass to rows whose O.dtCreated is
            // on or before the date one year ago. The condition refers to alias O, so the query
            // must use that alias. If the query has no "GROUP BY" with that exact spelling, no
            // limit is added.
            sQuery = sQuery.Replace("GROUP BY", " and O.dtCreated <= '" + dtNow.AddYears(-1).ToString("yyyy-MM-dd") + "' GROUP BY ");
            rs = mdb.ds(sQuery);
            for (int i = 0; i < rs.Tables[0].Rows.Count; ++i)
            {
                // Convert throws on DBNull, so the query must return non-null dtStart, dtEnd and
                // iBeds for every row.
                dtStart = Convert.ToDateTime(rs.Tables[0].Rows[i]["dtStart"]);
                dtEnd = Convert.ToDateTime(rs.Tables[0].Rows[i]["dtEnd"]);
                iBeds = Convert.ToInt32(rs.Tables[0].Rows[i]["iBeds"]);
                // Each stay is clipped to the shifted window and counted once per day, dtEnd
                // included. A stay from the 3rd to the 5th inside the window adds 3 room-nights
                // and 3 × iBeds bed-nights.
                for (DateTime date = dtStart < a_dtStart.AddYears(-1) ? a_dtStart.AddYears(-1) : dtStart; date <= (dtEnd > a_dtEnd.AddYears(-1).AddDays(-1) ? a_dtEnd.AddYears(-1).AddDays(-1) : dtEnd); date = date.AddDays(1))
                {
                    // Maps a calendar month to a slot relative to a_dtStart's month, wrapping
                    // across the year end: a start in October and a date in February give 12 + 2 -
                    // 10 = 4. Only slots 0 to 5 exist, so a date whose slot is 6 or more throws
                    // IndexOutOfRangeException, which this pass lets escape from the method.
                    if (date.Month >= a_dtStart.Month)
                        iIndex = date.Month - a_dtStart.Month;
                    else
                        iIndex = 12 + date.Month - a_dtStart.Month;
                    aRooms_SameMonth_LastYear.SetValue(Convert.ToInt32(aRooms_SameMonth_LastYear.GetValue(iIndex)) + 1, iIndex);
                    aBeds_SameMonth_LastYear.SetValue(Convert.ToInt32(aBeds_SameMonth_LastYear.GetValue(iIndex)) + iBeds, iIndex);
                }
            }//for (int i = 0; i < rs.Tables[0].Rows.Count; ++i)

            // Period "2" is emitted first. Its arrays are left unchanged afterwards because the
            // current-period loop compares against aRooms_SameMonth_LastYear.
            xmldataNodePeriod = xmlDoc.CreateElement("Period");
            dataSetNode.AppendChild(xmldataNodePeriod);
            xmldataNode = xmlDoc.CreateElement("sPeriodName");
            xmltext = xmlDoc.CreateTextNode("2");
            xmldataNode.AppendChild(xmltext);
            xmldataNodePeriod.AppendChild(xmldataNode);

            for (int i = 0; i < aRooms_SameMonth_LastYear.Length; ++i)
            {
                xmldataNodeMonth = xmlDoc.CreateElement("Month");
                xmldataNodePeriod.AppendChild(xmldataNodeMonth);

                xmldataNode = xmlDoc.CreateElement("iMonth");
                // Month and year labels come from adding i months to a_dtStart, so they follow the
                // same wrap as the slot index. sYear subtracts one year to label last year's data.
                xmltext = xmlDoc.CreateTextNode(a_dtStart.AddMonths(i).Month.ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("sMonth");
                // Month names are looked up by keys Month_1 to Month_12 in the requested language.
                xmltext = xmlDoc.CreateTextNode(mdb.Translate("Month_" + a_dtStart.AddMonths(i).Month.ToString(), eLang));
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("sYear");
                xmltext = xmlDoc.CreateTextNode(a_dtStart.AddMonths(i).AddYears(-1).Year.ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("iRooms");
                xmltext = xmlDoc.CreateTextNode(Convert.ToInt32(aRooms_SameMonth_LastYear.GetValue(i)).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("iBeds");
                xmltext = xmlDoc.CreateTextNode(Convert.ToInt32(aBeds_SameMonth_LastYear.GetValue(i)).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                // Counts the days between the same day in consecutive months, e.g. 31 from the
                // first of a 31-day month. Multiplied by capacity this gives the month's available
                // nights, such as 31 × 6 rooms = 186, regardless of how much of the month the
                // window covers.
                iRows = (a_dtStart.AddMonths(i + 1) - a_dtStart.AddMonths(i)).Days;

                xmldataNode = xmlDoc.CreateElement("iTotalNights");
                xmltext = xmlDoc.CreateTextNode((iRows * iRoomsTotal).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("iTotalBeds");
                xmltext = xmlDoc.CreateTextNode((iRows * iBedsTotal).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);
            }//for (int i = 0; i < aRooms_SameMonth_LastYear.Length; ++i)

            // Clears the slots before the current-year pass; aRooms_SameMonth_LastYear stays
            // intact for the bPlus comparison below.
            for (int i = 0; i < aRooms.Length; ++i)
            {
                aRooms.SetValue(0, i);
                aBeds.SetValue(0, i);
            }

            sQuery = aQueries[12];
            sQuery = sQuery.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
            sQuery = sQuery.Replace("@dtStart", a_dtStart.ToString("yyyy-MM-dd"));
            sQuery = sQuery.Replace("@dtEnd", a_dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
            rs = mdb.ds(sQuery);
            for (int i = 0; i < rs.Tables[0].Rows.Count; ++i)
            {
                dtStart = Convert.ToDateTime(rs.Tables[0].Rows[i]["dtStart"]);
                dtEnd = Convert.ToDateTime(rs.Tables[0].Rows[i]["dtEnd"]);
                iBeds = Convert.ToInt32(rs.Tables[0].Rows[i]["iBeds"]);
                // Same day-by-day spreading as the last-year pass, clipped to a_dtStart through
                // the day before a_dtEnd.
                for (DateTime date = dtStart < a_dtStart ? a_dtStart : dtStart; date <= (dtEnd > a_dtEnd.AddDays(-1) ? a_dtEnd.AddDays(-1) : dtEnd); date = date.AddDays(1))
                {
                    if (date.Month >= a_dtStart.Month)
                        iIndex = date.Month - a_dtStart.Month;
                    else
                        iIndex = 12 + date.Month - a_dtStart.Month;
                    aRooms.SetValue(Convert.ToInt32(aRooms.GetValue(iIndex)) + 1, iIndex);
                    aBeds.SetValue(Convert.ToInt32(aBeds.GetValue(iIndex)) + iBeds, iIndex);
                }
            }//for (int i = 0; i < rs.Tables[0].Rows.Count; ++i)

            xmldataNodePeriod = xmlDoc.CreateElement("Period");
            dataSetNode.AppendChild(xmldataNodePeriod);
            xmldataNode = xmlDoc.CreateElement("sPeriodName");
            xmltext = xmlDoc.CreateTextNode("1");
            xmldataNode.AppendChild(xmltext);
            xmldataNodePeriod.AppendChild(xmldataNode);

            for (int i = 0; i < aRooms.Length; ++i)
            {
                xmldataNodeMonth = xmlDoc.CreateElement("Month");
                xmldataNodePeriod.AppendChild(xmldataNodeMonth);

                xmldataNode = xmlDoc.CreateElement("iMonth");
                xmltext = xmlDoc.CreateTextNode(a_dtStart.AddMonths(i).Month.ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("sMonth");
                xmltext = xmlDoc.CreateTextNode(mdb.Translate("Month_" + a_dtStart.AddMonths(i).Month.ToString(), eLang));
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("sYear");
                xmltext = xmlDoc.CreateTextNode(a_dtStart.AddMonths(i).Year.ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("iRooms");
                xmltext = xmlDoc.CreateTextNode(Convert.ToInt32(aRooms.GetValue(i)).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("iBeds");
                xmltext = xmlDoc.CreateTextNode(Convert.ToInt32(aBeds.GetValue(i)).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                // bPlus compares current room-nights with the filtered last-year count for the
                // same slot, using a ±10% band. A last-year count of 50 gives bounds 55 and 45, so
                // 56 yields 1, 44 yields -1 and 50 yields 0. With a last-year count of 0, any
                // positive count yields 1.
                int iAtual = Convert.ToInt32(aRooms.GetValue(i));
                int iLastYear = Convert.ToInt32(aRooms_SameMonth_LastYear.GetValue(i));
                int iChange;
                if (Convert.ToDecimal(iAtual) > Convert.ToDecimal(iLastYear * 1.1))
                    iChange = 1;
                else if (Convert.ToDecimal(iAtual) < Convert.ToDecimal(iLastYear * 0.9))
                    iChange = -1;
                else
                    iChange = 0;
                xmldataNode = xmlDoc.CreateElement("bPlus");
                xmltext = xmlDoc.CreateTextNode((iChange).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                iRows = (a_dtStart.AddMonths(i + 1) - a_dtStart.AddMonths(i)).Days;

                xmldataNode = xmlDoc.CreateElement("iTotalNights");
                xmltext = xmlDoc.CreateTextNode((iRows * iRoomsTotal).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("iTotalBeds");
                xmltext = xmlDoc.CreateTextNode((iRows * iBedsTotal).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);
            }//for (int i = 0; i < aRooms.Length; ++i)

            // This reset is needed because aRooms and aBeds still hold the current-year counts
            // written above.
            for (int i = 0; i < aRooms.Length; ++i)
            {
                aRooms.SetValue(0, i);
                aBeds.SetValue(0, i);
            }

            // Same query as the current period, with the window shifted back one year and without
            // the creation-date limit, giving last year's full totals for the same months.
            sQuery = aQueries[12];
            sQuery = sQuery.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sQuery = sQuery.Replace("@iItemId", iItemId.ToString());
            sQuery = sQuery.Replace("@dtStart", a_dtStart.AddYears(-1).ToString("yyyy-MM-dd"));
            sQuery = sQuery.Replace("@dtEnd", a_dtEnd.AddYears(-1).AddDays(-1).ToString("yyyy-MM-dd"));
            rs = mdb.ds(sQuery);
            for (int i = 0; i < rs.Tables[0].Rows.Count; ++i)
            {
                DataRow dataRow = rs.Tables[0].Rows[i];
                dtStart = Convert.ToDateTime(dataRow["dtStart"]);
                dtEnd = Convert.ToDateTime(dataRow["dtEnd"]);
                iBeds = Convert.ToInt32(dataRow["iBeds"]);
                int iPax = Convert.ToInt32(dataRow["iOrderId"]);
                for (DateTime date = dtStart < a_dtStart.AddYears(-1) ? a_dtStart.AddYears(-1) : dtStart; date <= (dtEnd > a_dtEnd.AddYears(-1).AddDays(-1) ? a_dtEnd.AddYears(-1).AddDays(-1) : dtEnd); date = date.AddDays(1))
                {
                    // Unlike the other passes, any exception while counting a day is caught here.
                    // The date is logged through CLogger.LogErr and counting continues with the
                    // next day.
                    try
                    {
                        if (date.Month >= a_dtStart.Month)
                            iIndex = date.Month - a_dtStart.Month;
                        else
                            iIndex = 12 + date.Month - a_dtStart.Month;
                        aRooms.SetValue(Convert.ToInt32(aRooms.GetValue(iIndex)) + 1, iIndex);
                        aBeds.SetValue(Convert.ToInt32(aBeds.GetValue(iIndex)) + iBeds, iIndex);
                    }
                    catch (Exception)
                    {
                        CLogger.LogErr(date.ToShortDateString());
                    }
                }
            }//for (int i = 0; i < rs.Tables[0].Rows.Count; ++i)

            // Period "3" is written last and, like period "2", carries no bPlus element.
            xmldataNodePeriod = xmlDoc.CreateElement("Period");
            dataSetNode.AppendChild(xmldataNodePeriod);
            xmldataNode = xmlDoc.CreateElement("sPeriodName");
            xmltext = xmlDoc.CreateTextNode("3");
            xmldataNode.AppendChild(xmltext);
            xmldataNodePeriod.AppendChild(xmldataNode);

            for (int i = 0; i < aRooms.Length; ++i)
            {
                xmldataNodeMonth = xmlDoc.CreateElement("Month");
                xmldataNodePeriod.AppendChild(xmldataNodeMonth);

                xmldataNode = xmlDoc.CreateElement("iMonth");
                xmltext = xmlDoc.CreateTextNode(a_dtStart.AddMonths(i).Month.ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("sMonth");
                xmltext = xmlDoc.CreateTextNode(mdb.Translate("Month_" + a_dtStart.AddMonths(i).Month.ToString(), eLang));
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("sYear");
                xmltext = xmlDoc.CreateTextNode(a_dtStart.AddMonths(i).AddYears(-1).Year.ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("iRooms");
                xmltext = xmlDoc.CreateTextNode(Convert.ToInt32(aRooms.GetValue(i)).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("iBeds");
                xmltext = xmlDoc.CreateTextNode(Convert.ToInt32(aBeds.GetValue(i)).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                iRows = (a_dtStart.AddMonths(i + 1) - a_dtStart.AddMonths(i)).Days;

                xmldataNode = xmlDoc.CreateElement("iTotalNights");
                xmltext = xmlDoc.CreateTextNode((iRows * iRoomsTotal).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);

                xmldataNode = xmlDoc.CreateElement("iTotalBeds");
                xmltext = xmlDoc.CreateTextNode((iRows * iBedsTotal).ToString());
                xmldataNode.AppendChild(xmltext);
                xmldataNodeMonth.AppendChild(xmldataNode);
            }//for (int i = 0; i < aRooms.Length; ++i)

            // OuterXml returns the serialised document, including the XML declaration created at
            // the start.
            return xmlDoc.OuterXml;
        }
    }
}
