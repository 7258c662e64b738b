/*
 * Builds the XML strings behind the label, check-in/check-out/stay, daily-totals and occupancy
 * reports. The label and list methods take a query text from mdb.SQLQuery, replace its @
 * placeholders as plain text, split it on '~' and pick a segment. They pass that SQL to mdb.ds and
 * copy the first result table into a NewDataSet root, where report parameter elements come first
 * and then repeating Line, Table or Group elements. RptCheckInOutStay_Total and RptOccByWeekDay
 * instead walk each returned stay day by day and tally counts in arrays before writing Day
 * elements. The two occupancy methods hand their work to GalvaRix.COccRpts, and GetOverlappedDays
 * is a separate date-range helper.
 */
using System;
using System.Data;
using System.Xml;
using System.Resources;
using EZdb;
using EldeTro;
using EZMisc;

namespace MidaLia
{
    public static partial class CStatRpts
    {
        /// <summary>
        /// Returns one XML string per sheet of labels. Each string repeats the report parameters
        /// and layout settings, then holds that sheet's rows grouped into Line elements of
        /// iLabels_LabelsRow labels each. With no rows it returns an empty array.
        /// </summary>
        public static string[] RptCheckInLabels(bool bHeadOffice, CMdb mdb, short iItemId, short iItemBranchId, string sRptName, DateTime dtDate, eLang_t eLang)
        {
            string[] asSQL;
            DataSet dsRpt = null;

            // Collect data
            asSQL = mdb.SQLQuery("CheckOutList").Replace("@bHeadOffice", (bHeadOffice ? "1" : "0")).Replace("@iItemId", iItemId.ToString()).Replace("@iItemBranchId", iItemBranchId.ToString()).Split(Convert.ToChar("~"));
            // The three placeholders are replaced before the split, so every segment of the
            // CheckOutList text gets them. Only segment 2 is used here, and its @dtDate is then
            // filled with the date in yyyy-MM-dd form.
            string sSQL = asSQL[2];
            dsRpt = mdb.ds(sSQL.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd")));

            // Built-in defaults. iMargin_Sides stays at 6 because no parameter is read for it.
            int iLabel_Height = 34, iMargin_Top = 12, iMargin_Sides = 6, iLabels_LabelsRow = 3, iLabels_LabelsColumn = 8;
            // A flag is on only when the stored parameter text equals true.ToString(), that is
            // "True"; any other text or a null leaves it off.
            bool bLabels_ClientTel = (mdb.GetParam("bLabels_ClientTel") == true.ToString());
            bool bLabels_ClientId = (mdb.GetParam("bLabels_ClientId") == true.ToString());
            // A missing parameter falls back to its default text. If a stored value is not a
            // number, Convert.ToInt32 throws and the empty catch swallows it. That value and every
            // later one in the block keep their defaults, while earlier ones keep their parsed
            // values.
            try
            {
                string s;
                s = mdb.GetParam("iLabels_MarginTop"); if (s == null) s = "12"; iMargin_Top = Convert.ToInt32(s);
                s = mdb.GetParam("iLabels_LabelsRow"); if (s == null) s = "3"; iLabels_LabelsRow = Convert.ToInt32(s);
                s = mdb.GetParam("iLabels_LabelsColumn"); if (s == null) s = "8"; iLabels_LabelsColumn = Convert.ToInt32(s);
                s = mdb.GetParam("iLabels_Height"); if (s == null) s = "34"; iLabel_Height = Convert.ToInt32(s);
            }
            catch
            {
            }
            // Labels per sheet: for example, 3 across by 8 down gives 24.
            int iLabels_PerDocument = iLabels_LabelsRow * iLabels_LabelsColumn;

            int iRows = dsRpt.Tables[0].Rows.Count;
            // Ceiling division. For 50 rows at 24 per sheet, 50 / 24 = 2, and since 2 * 24 = 48 <
            // 50 one more sheet is added, making 3.
            int iDocuments = iRows / iLabels_PerDocument;
            if (iDocuments * iLabels_PerDocument < iRows)
                iDocuments++;
            // The array is created with element type string, so the cast to string[] on return
            // succeeds.
            Array arXml = Array.CreateInstance(typeof(string), iDocuments);
            // Create the XML Document.
            for (int iDocument = 0; iDocument < iDocuments; iDocument++)
            {
                // Create the XML Document.
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

                XmlElement elem;
                XmlElement lineElem = null;
                XmlElement tableElem;
                XmlText text;

                XmlElement root = xmlDoc.CreateElement("NewDataSet");
                // DocumentElement is still null here, so InsertBefore adds the declaration as the
                // only child, and the root appended next lands after it.
                xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
                xmlDoc.AppendChild(root);

                // Report Parameters
                elem = xmlDoc.CreateElement("sRptName");
                text = xmlDoc.CreateTextNode(sRptName);
                elem.AppendChild(text);
                root.AppendChild(elem);

                // Holds the current time followed by the current date, both in short form.
                elem = xmlDoc.CreateElement("dtNow");
                text = xmlDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
                elem.AppendChild(text);
                root.AppendChild(elem);

                elem = xmlDoc.CreateElement("dtDate");
                text = xmlDoc.CreateTextNode(dtDate.ToShortDateString());
                elem.AppendChild(text);
                root.AppendChild(elem);

                // iFilter and iFilter2 are written as 0 on every sheet.
                elem = xmlDoc.CreateElement("iFilter");
                text = xmlDoc.CreateTextNode("0");
                elem.AppendChild(text);
                root.AppendChild(elem);

                elem = xmlDoc.CreateElement("iFilter2");
                text = xmlDoc.CreateTextNode("0");
                elem.AppendChild(text);
                root.AppendChild(elem);

                elem = xmlDoc.CreateElement("iItemId");
                text = xmlDoc.CreateTextNode(iItemId.ToString());
                elem.AppendChild(text);
                root.AppendChild(elem);

                elem = xmlDoc.CreateElement("bHeadOffice");
                text = xmlDoc.CreateTextNode(bHeadOffice ? "1" : "0");
                elem.AppendChild(text);
                root.AppendChild(elem);

                elem = xmlDoc.CreateElement("iMargin_Top");
                text = xmlDoc.CreateTextNode(iMargin_Top.ToString());
                elem.AppendChild(text);
                root.AppendChild(elem);

                elem = xmlDoc.CreateElement("iMargin_Sides");
                text = xmlDoc.CreateTextNode(iMargin_Sides.ToString());
                elem.AppendChild(text);
                root.AppendChild(elem);

                elem = xmlDoc.CreateElement("iLabel_Height");
                text = xmlDoc.CreateTextNode(iLabel_Height.ToString());
                elem.AppendChild(text);
                root.AppendChild(elem);

                elem = xmlDoc.CreateElement("bDisplay_Tel");
                text = xmlDoc.CreateTextNode(bLabels_ClientTel ? "1" : "0");
                elem.AppendChild(text);
                root.AppendChild(elem);

                elem = xmlDoc.CreateElement("bDisplay_ID");
                text = xmlDoc.CreateTextNode(bLabels_ClientId ? "1" : "0");
                elem.AppendChild(text);
                root.AppendChild(elem);

                // Process each item in the report data set.
                // Create the elements for each row

                for (int iRow = (iDocument * iLabels_PerDocument); ((iRow < (iDocument + 1) * iLabels_PerDocument) && iRow < dsRpt.Tables[0].Rows.Count); iRow++)
                {
                    // This sheet takes rows iDocument*N through (iDocument+1)*N - 1, where N is
                    // labels per sheet. The row-count test stops the last sheet early.
                    int iLine = 0;
                    // The remainder of (iRow + 1) / iLabels_LabelsRow is 1 on the first label of
                    // each row across. With 3 across, rows 0, 3 and 6 give remainder 1 and open a
                    // new Line. With one label across the remainder is always 0, hence the second
                    // test. Labels per sheet is a multiple of labels across, so each sheet's first
                    // row opens a Line and lineElem is set before use.
                    Math.DivRem(iRow + 1, iLabels_LabelsRow, out iLine);
                    if (iLine == 1 || iLabels_LabelsRow == 1)
                    {
                        lineElem = xmlDoc.CreateElement("Line");
                        root.AppendChild(lineElem);
                    }

                    tableElem = xmlDoc.CreateElement("Table");
                    lineElem.AppendChild(tableElem);

                    elem = xmlDoc.CreateElement("iLineIndex");
                    // iLineIndex is the 1-based position over all sheets, not within the sheet:
                    // with 24 per sheet, the first label of sheet 2 gets 25.
                    text = xmlDoc.CreateTextNode((iRow + 1).ToString());
                    elem.AppendChild(text);
                    tableElem.AppendChild(elem);

                    for (int iColumn = 0; iColumn < dsRpt.Tables[0].Columns.Count; iColumn++)
                    {
                        // Element names come straight from the result's column names, so each must
                        // be a valid XML name or CreateElement throws. DBNull values become empty
                        // text.
                        elem = xmlDoc.CreateElement(dsRpt.Tables[0].Columns[iColumn].ColumnName);
                        text = xmlDoc.CreateTextNode(dsRpt.Tables[0].Rows[iRow][iColumn].ToString());
                        elem.AppendChild(text);
                        tableElem.AppendChild(elem);
                    }
                }
                arXml.SetValue(xmlDoc.OuterXml, iDocument);
            }
            return (string[])arXml;
        }

        /// <summary>
        /// Counts, for each day from dtStart to dtEnd inclusive, how many stays begin, continue or
        /// end on that day, and returns the counts as Day elements in one XML string.
        /// </summary>
        public static string RptCheckInOutStay_Total(bool bHeadOffice, CMdb mdb, short iItemId, short iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang)
        {
            string sSQL;
            DataView dv;

            // Both ends are included: a range from day 1 to day 7 gives 6 + 1 = 7 slots, and slot
            // 0 is dtStart.
            int iRange = (dtEnd - dtStart).Days + 1;
            Array aCheckins = Array.CreateInstance(typeof(int), iRange),
                  aStays = Array.CreateInstance(typeof(int), iRange),
                  aCheckouts = Array.CreateInstance(typeof(int), iRange);

            for (int i = 0; i < aCheckins.Length; i++)
            {
                aCheckins.SetValue(0, i);
                aStays.SetValue(0, i);
                aCheckouts.SetValue(0, i);
            }

            // Get rooms seleping night of processed date - This date in not in report range
            sSQL = mdb.SQLQuery("Misc");
            // Segment 12 of the Misc text; RptOccByWeekDay reads the same segment with different
            // date bounds.
            sSQL = sSQL.Split(Convert.ToChar("~"))[12];
            sSQL = sSQL.Replace("@bHeadOffice", (bHeadOffice ? "1" : "0"));
            sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
            // The lower bound is one day before dtStart. A stay whose last night is that day is
            // still fetched, and its check-out lands in slot 0.
            sSQL = sSQL.Replace("@dtStart", dtStart.AddDays(-1).ToString("yyyy-MM-dd")).Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            // These conditions are appended to the end of the segment text, so the segment must
            // end where an AND clause can follow. The branch filter is added only for a positive
            // branch id.
            sSQL += " AND R.iOrderId > 0";
            if (iItemBranchId > 0)
                sSQL += " AND SI.iItemBranchId = " + iItemBranchId.ToString();

            // Only the default view of the first returned table is read.
            dv = mdb.ds(sSQL).Tables[0].DefaultView;
            for (int i = 0; i < dv.Count; i++)
            {
                DataRowView row = dv[i];
                DateTime dt, dtWalk;
                dt = Convert.ToDateTime(row["dtStart"]);
                dtWalk = Convert.ToDateTime(row["dtEnd"]);
                // A row's dtStart counts as its check-in day, each later day through its dtEnd as
                // a stay, and the day after dtEnd as its check-out. For example, a row from day 3
                // to day 5 adds a check-in on 3, stays on 4 and 5, and a check-out on 6. Days
                // outside the slot range are skipped.
                for (DateTime dtStayWalk = dt; dtStayWalk <= dtWalk.AddDays(1); dtStayWalk = dtStayWalk.AddDays(1))
                {
                    int index = (dtStayWalk - dtStart).Days;
                    if (index >= 0 && index < aCheckins.Length)
                    {
                        // The check-out test comes first, so the day after dtEnd is counted only
                        // as a check-out.
                        if (dtWalk.AddDays(1) == dtStayWalk)
                            aCheckouts.SetValue(Convert.ToInt32(aCheckouts.GetValue(index)) + 1, index);
                        else if (dtStayWalk == dt)
                            aCheckins.SetValue(Convert.ToInt32(aCheckins.GetValue(index)) + 1, index);
                        else
                            aStays.SetValue(Convert.ToInt32(aStays.GetValue(index)) + 1, index);
                    }
                }
            }

            //Create XmlDocument
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement elem, xmlDay;
            XmlText text;

            // set the XML Root
            XmlElement root = xmlDoc.CreateElement("NewDataSet");
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(root);

            // Report Parameters
            elem = xmlDoc.CreateElement("sRptName");
            text = xmlDoc.CreateTextNode(sRptName);
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("sRpt");
            // Every output of this method carries this fixed report identifier.
            text = xmlDoc.CreateTextNode("RptTraffic_forecast");
            elem.AppendChild(text);
            root.AppendChild(elem);
            
            elem = xmlDoc.CreateElement("dtNow");
            text = xmlDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("iLang");
            // iLang holds the numeric value of eLang.
            text = xmlDoc.CreateTextNode(((int)eLang).ToString());
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("iItemId");
            text = xmlDoc.CreateTextNode(iItemId.ToString());
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("bHeadOffice");
            text = xmlDoc.CreateTextNode(bHeadOffice ? "1" : "0");
            elem.AppendChild(text);
            root.AppendChild(elem);

            // Days data
            for (DateTime dtWalk = dtStart; dtWalk <= dtEnd; dtWalk = dtWalk.AddDays(1))
            {
                // The walk covers the same inclusive range used to size the arrays, so index runs
                // from 0 to iRange - 1.
                int index = (dtWalk - dtStart).Days;
                xmlDay = xmlDoc.CreateElement("Day");
                root.AppendChild(xmlDay);

                elem = xmlDoc.CreateElement("dtDate");
                text = xmlDoc.CreateTextNode(dtWalk.ToShortDateString());
                elem.AppendChild(text);
                xmlDay.AppendChild(elem);

                elem = xmlDoc.CreateElement("iCheckIns");
                text = xmlDoc.CreateTextNode(aCheckins.GetValue(index).ToString());
                elem.AppendChild(text);
                xmlDay.AppendChild(elem);

                elem = xmlDoc.CreateElement("iStays");
                text = xmlDoc.CreateTextNode(aStays.GetValue(index).ToString());
                elem.AppendChild(text);
                xmlDay.AppendChild(elem);

                elem = xmlDoc.CreateElement("iCheckOuts");
                text = xmlDoc.CreateTextNode(aCheckouts.GetValue(index).ToString());
                elem.AppendChild(text);
                xmlDay.AppendChild(elem);
            }
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Builds one XML string with four Group elements, each holding the rows of one
        /// CheckOutList segment for dtDate. An empty result still yields its Group with name and
        /// number but no Table elements.
        /// </summary>
        public static string RptCheckInOutStay(bool bHeadOffice, CMdb mdb, short iItemId, short iItemBranchId, string sRptName, DateTime dtDate, eLang_t eLang)
        {
            string[] asSQL;
            DataSet dsRpt = null;
            DataSet dsCheckin, dsCheckout;

            // Collect data
            asSQL = mdb.SQLQuery("CheckOutList").Replace("@bHeadOffice", (bHeadOffice ? "1" : "0")).Replace("@iItemId", iItemId.ToString()).Replace("@iItemBranchId", iItemBranchId.ToString()).Split(Convert.ToChar("~"));
            // Shared placeholders are replaced before the split, and @dtDate per segment: segment
            // 0 gets the day before dtDate, while segments 1, 2 and 3 get dtDate itself.
            string sSQL = asSQL[2];
            DataSet dsOut = mdb.ds(sSQL.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd")));
            dsCheckin = mdb.ds(asSQL[0].Replace("@dtDate", dtDate.AddDays(-1).ToString("yyyy-MM-dd")));
            dsCheckout = mdb.ds(asSQL[1].Replace("@dtDate", dtDate.ToString("yyyy-MM-dd")));

            DataSet dsDayUse = mdb.ds(asSQL[3].Replace("@dtDate", dtDate.ToString("yyyy-MM-dd")));

            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement elem, xmlGroup, xmlData;
            XmlText text;

            XmlElement root = xmlDoc.CreateElement("NewDataSet");
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(root);

            // Report Parameters
            elem = xmlDoc.CreateElement("sRptName");
            text = xmlDoc.CreateTextNode(sRptName);
            elem.AppendChild(text);
            root.AppendChild(elem);


            elem = xmlDoc.CreateElement("dtNow");
            text = xmlDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("dtDate");
            text = xmlDoc.CreateTextNode(dtDate.ToShortDateString());
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("iFilter");
            text = xmlDoc.CreateTextNode("0");
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("iFilter2");
            text = xmlDoc.CreateTextNode("0");
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("iItemId");
            text = xmlDoc.CreateTextNode(iItemId.ToString());
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("bHeadOffice");
            text = xmlDoc.CreateTextNode(bHeadOffice ? "1" : "0");
            elem.AppendChild(text);
            root.AppendChild(elem);



            // The three switches fix group order and content. Pass 0 writes segment 2 under the
            // translated "CheckIn" key with number 99. Pass 1 writes segment 3 under "DayUse" with
            // 102, pass 2 writes segment 1 under "Stay" with 100, and pass 3 writes segment 0
            // under "CheckOut" with 101.
            for (int i = 0; i < 4; i++)
            {
                switch (i)
                {
                    case 0:
                        dsRpt = dsOut;
                        break;
                    case 1:
                        dsRpt = dsDayUse;
                        break;
                    case 2:
                        dsRpt = dsCheckout;
                        break;
                    case 3:
                        dsRpt = dsCheckin;
                        break;
                }

                xmlGroup = xmlDoc.CreateElement("Group");
                root.AppendChild(xmlGroup);

                elem = xmlDoc.CreateElement("sGroupName");
                switch (i)
                {
                    case 0:
                        text = xmlDoc.CreateTextNode(mdb.Translate("CheckIn", eLang));
                        break;
                    case 1:
                        text = xmlDoc.CreateTextNode(mdb.Translate("DayUse", eLang));
                        break;
                    case 2:
                        text = xmlDoc.CreateTextNode(mdb.Translate("Stay", eLang));
                        break;
                    case 3:
                        text = xmlDoc.CreateTextNode(mdb.Translate("CheckOut", eLang));
                        break;
                }

                elem.AppendChild(text);
                xmlGroup.AppendChild(elem);

                elem = xmlDoc.CreateElement("iGroupNo");
                switch (i)
                {
                    case 0:
                        text = xmlDoc.CreateTextNode("99");
                        break;
                    case 1:
                        text = xmlDoc.CreateTextNode("102");
                        break;
                    case 2:
                        text = xmlDoc.CreateTextNode("100");
                        break;
                    case 3:
                        text = xmlDoc.CreateTextNode("101");
                        break;
                }
                elem.AppendChild(text);
                xmlGroup.AppendChild(elem);

                if (dsRpt.Tables[0].Rows.Count > 0)
                {
                    // Process each item in the report data set.
                    // Create the elements for each room
                    for (int iRow = 0; iRow < dsRpt.Tables[0].Rows.Count; iRow++)
                    {
                        xmlData = xmlDoc.CreateElement("Table");
                        xmlGroup.AppendChild(xmlData);

                        elem = xmlDoc.CreateElement("iLineIndex");
                        // iLineIndex restarts at 1 in each group.
                        text = xmlDoc.CreateTextNode((iRow + 1).ToString());
                        elem.AppendChild(text);
                        xmlData.AppendChild(elem);

                        for (int iColumn = 0; iColumn < dsRpt.Tables[0].Columns.Count; iColumn++)
                        {
                            elem = xmlDoc.CreateElement(dsRpt.Tables[0].Columns[iColumn].ColumnName);
                            text = xmlDoc.CreateTextNode(dsRpt.Tables[0].Rows[iRow][iColumn].ToString());
                            elem.AppendChild(text);
                            xmlData.AppendChild(elem);
                        }
                    }
                }
            }
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Chooses the overlap mode from the grouping, has GalvaRix.COccRpts gather data for the
        /// date range, and returns that object's XML for the grouping.
        /// </summary>
        public static string xmlRptOcc(CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId, short iItemBranchId, string sRptName, DateTime a_dtStart, DateTime a_dtEnd, eLang_t eLang, EldeTro.eGroupBy_t eGroupBy)
        {
            // Overlap is on for RoomType and Month grouping and off otherwise, so the default
            // branch below passes true only for RoomType.
            bool bOverlap = eGroupBy == EldeTro.eGroupBy_t.RoomType || eGroupBy == EldeTro.eGroupBy_t.Month;
            GalvaRix.COccRpts cOrp = new GalvaRix.COccRpts(new CDBInterface(mdb), eLang, sRptName, iItemId, iItemBranchId, a_dtStart, a_dtEnd);
            cOrp.HeadOffice = bHeadOffice;
            // Fill runs once, after HeadOffice is set and before any GetXml call.
            cOrp.Fill(bOverlap);

            switch (eGroupBy)
            {
                case EldeTro.eGroupBy_t.Month:
                    return cOrp.GetXml_ByMonth();
                case EldeTro.eGroupBy_t.WeekDays:
                    return cOrp.GetXml_WeekDays();
                default:
                    return cOrp.GetXml_ByRoomType(bOverlap);
            }
        }

        /// <summary>
        /// Daily occupancy for one month. COccRpts is built from the year and month instead of a
        /// date range, Fill runs with overlap always on, and GetXmlDaily gets the same year and
        /// month.
        /// </summary>
        public static string xmlRptOccDaily(CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId, short iItemBranchId, string sRptName, int iYear, int iMonth, eLang_t eLang)
        {
            GalvaRix.COccRpts cOrp = new GalvaRix.COccRpts(new CDBInterface(mdb), eLang, sRptName, iItemId, iItemBranchId, iYear, iMonth);
            cOrp.HeadOffice = bHeadOffice;
            bool bOverlap = true;
            cOrp.Fill(bOverlap);

            return (cOrp.GetXmlDaily(iYear, iMonth));
        }

        /// <summary>
        /// Returns the number of days the two ranges share, measured as end minus start after
        /// clipping the reservation to the report. Inverted or disjoint ranges give 0, and so do
        /// ranges that only touch.
        /// </summary>
        public static short GetOverlappedDays(DateTime dtReportStart, DateTime dtReportEnd, DateTime dtReservationStart, DateTime dtReservationEnd)
        {
            if (dtReportStart > dtReportEnd)
                return 0; // Illegal report
            if (dtReservationStart > dtReservationEnd)
                return 0; // Illegal reservation
            if (dtReservationEnd < dtReportStart)
                return 0; // No begining overlap
            if (dtReportEnd < dtReservationStart)
                return 0; // No Trailing overlap

            // The later of the two starts and, below, the earlier of the two ends. For example,
            // report days 5 to 14 with a reservation from day 2 to day 8 clip to days 5 to 8 and
            // give 3.
            DateTime dtStart;
            if (dtReservationStart <= dtReportStart)
                dtStart = dtReportStart;
            else
                dtStart = dtReservationStart;

            DateTime dtEnd;
            if (dtReservationEnd >= dtReportEnd)
                dtEnd = dtReportEnd; // Extends beyond report ned
            else
                dtEnd = dtReservationEnd;

            // TimeSpan.Days counts only whole days, so any time-of-day remainder is dropped.
            return (short)(dtEnd - dtStart).Days;
        }

        /// <summary>
        /// Totals occupied nights and beds per weekday for nights from a_dtStart up to the day
        /// before a_dtEnd. Returns seven Day elements plus overall totals.
        /// </summary>
        public static string RptOccByWeekDay(bool bHeadOffice, CMdb mdb, short iItemId, string sRptName, DateTime a_dtStart, DateTime a_dtEnd, eLang_t eLang)
        {
            string sSQL;
            DataSet dsRpt = null;
            DateTime dtStart, dtEnd;
            int iTotNights = 0;
            int iTotBeds = 0;
            int iBeds;

            // Seven slots indexed by the numeric DayOfWeek value, with Sunday at 0 and Saturday at
            // 6.
            Array aRooms = Array.CreateInstance(typeof(int), 7);
            Array aBeds = Array.CreateInstance(typeof(int), 7);

            for (int i = 0; i < aRooms.Length; i++)
            {
                aRooms.SetValue(0, i);
                aBeds.SetValue(0, i);
            }

            sSQL = mdb.SQLQuery("Misc");
            sSQL = sSQL.Split(Convert.ToChar("~"))[12];
            sSQL = sSQL.Replace("@bHeadOffice", (bHeadOffice ? "1" : "0"));
            sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
            // a_dtEnd is exclusive: the query's upper bound and the clipping below both use the
            // day before it.
            sSQL = sSQL.Replace("@dtStart", a_dtStart.ToString("yyyy-MM-dd")).Replace("@dtEnd", a_dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));

            dsRpt = mdb.ds(sSQL);

            for (int i = 0; i < dsRpt.Tables[0].Rows.Count; i++)
            {
                DataRow row = dsRpt.Tables[0].Rows[i];

                dtStart = Convert.ToDateTime(row["dtStart"]);
                dtEnd = Convert.ToDateTime(row["dtEnd"]);
                iBeds = Convert.ToInt32(row["iBeds"]);

                // Each row's nights run from its dtStart through its dtEnd inclusive, clipped to
                // a_dtStart and the day before a_dtEnd. With a report from day 1 to day 8, a row
                // from day 6 to day 10 adds only nights 6 and 7.
                for (DateTime dt = ((dtStart < a_dtStart) ? a_dtStart : dtStart); dt <= ((dtEnd > (a_dtEnd.AddDays(-1))) ? a_dtEnd.AddDays(-1) : dtEnd); dt = dt.AddDays(1))
                {
                    // Each night adds one room and the row's iBeds to its weekday slot, and the
                    // same to the grand totals. So iTotalNights equals the sum of the iRooms
                    // values, and iTotalBeds the sum of the iBeds values.
                    aRooms.SetValue(Convert.ToInt32(aRooms.GetValue(Convert.ToInt32(dt.DayOfWeek))) + 1, Convert.ToInt32(dt.DayOfWeek));
                    aBeds.SetValue(Convert.ToInt32(aBeds.GetValue(Convert.ToInt32(dt.DayOfWeek))) + iBeds, Convert.ToInt32(dt.DayOfWeek));
                    iTotNights++;
                    iTotBeds += iBeds;
                }
            }

            //Create XmlDocument
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement elem, xmlDay;
            XmlText text;

            // set the XML Root
            XmlElement root = xmlDoc.CreateElement("NewDataSet");
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(root);

            // Report Parameters
            elem = xmlDoc.CreateElement("sRptName");
            text = xmlDoc.CreateTextNode(sRptName);
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("dtNow");
            text = xmlDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("dtStart");
            text = xmlDoc.CreateTextNode(a_dtStart.ToShortDateString());
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("dtEnd");
            text = xmlDoc.CreateTextNode(a_dtEnd.ToShortDateString());
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("iLang");
            text = xmlDoc.CreateTextNode(((int)eLang).ToString());
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("bHeadOffice");
            text = xmlDoc.CreateTextNode(bHeadOffice ? "1" : "0");
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("iTotalNights");
            text = xmlDoc.CreateTextNode(iTotNights.ToString());
            elem.AppendChild(text);
            root.AppendChild(elem);

            elem = xmlDoc.CreateElement("iTotalBeds");
            text = xmlDoc.CreateTextNode(iTotBeds.ToString());
            elem.AppendChild(text);
            root.AppendChild(elem);


            // Days data
            for (int i = 0; i < aRooms.Length; i++)
            {
                // Day elements are written in slot order, starting with the Sunday slot.
                xmlDay = xmlDoc.CreateElement("Day");
                root.AppendChild(xmlDay);

                elem = xmlDoc.CreateElement("sDay");
                // The translation key is the slot number plus one, so slot 0 uses "DayName_1".
                text = xmlDoc.CreateTextNode(mdb.Translate("DayName_" + (i + 1).ToString(), eLang));
                elem.AppendChild(text);
                xmlDay.AppendChild(elem);

                elem = xmlDoc.CreateElement("iRooms");
                text = xmlDoc.CreateTextNode(Convert.ToInt32(aRooms.GetValue(i)).ToString());
                elem.AppendChild(text);
                xmlDay.AppendChild(elem);

                elem = xmlDoc.CreateElement("iBeds");
                text = xmlDoc.CreateTextNode(Convert.ToInt32(aBeds.GetValue(i)).ToString());
                elem.AppendChild(text);
                xmlDay.AppendChild(elem);
            }
            return xmlDoc.OuterXml;
        }
    }
}
