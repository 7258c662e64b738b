/*
 * Builds two XML report documents from database results: a per-day list of scheduled activities
 * for one item over a date range, and a per-day count of occupied and out-of-order rooms. Both
 * methods load a stored SQL text by name, keep one "~"-separated segment, replace its
 * @-placeholders with literal values and run it through mdb.ds. They then write a root element
 * holding header fields, followed by Day elements. The activity report streams rows in start order
 * and opens a new Day when the date changes; the occupancy report first tallies counts into
 * per-day arrays and then writes one Day per date.
 */
#define MYDEBUG
#define TRIAL
#define NEW_MT_VOID_EDITING
#define NEWINV
#define NEWISSUE
#define OPPORTUNITY
#define SANDKING_FUNCTIONALITY
#define DEBUGGING1
#define CHAIRPPL
#define UNLIMITED_DP
#define PRINT2KITCHEN
#define LOADBALANCE
#define NEW_PAYMENT
#define DEVCODE
#define PLC
#define QTAG
#define DSBOOKING

#define CLOUD

#define CLOUD_24102021

using System;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using System.ServiceModel;

using GarbeZa;
using EldeTro;
using EldeTro.Cache;
using EZdb;
using EZMisc;
using GalvaRix;

using RalteRia.Data;
using System.Linq;

namespace MidaLia
{
    public static partial class CStatRpts
    {
        /// <summary>
        /// Returns the OuterXml of a document in which each distinct start date gets one Day
        /// element holding a dtDate and one Table element per activity row. Two root-level flags
        /// are appended after all Days.
        /// </summary>
        public static string xmlRptActivitiesByDate(bool bHeadOffice, BCDBInterface _DBInterface, CMdb mdb, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang)
        {
            string sSQL;
            DataSet ds;
            DataRow r;
            XmlDeclaration xmldecl;
            XmlElement xmlelem;
            XmlElement xmlTable;
            XmlElement xmlActHead = null;
            XmlText xmltext;
            // dtCurr holds the date of the Day element currently being filled. It starts at a
            // fixed early date, so the first row, whose date differs, opens the first Day.
            DateTime
                dtCurr = Convert.ToDateTime("2000-01-01")
                , dt1
                , dt2
                ;
            short iCurrActId = 0
                , iLineStatus
                ;
            object o;

            // These hold the duration of the most recent row whose iLineStatus is positive. They
            // are never reset, so they carry across rows and across Day boundaries.
            double dOldDuration = 0;
            int iOldDurationHours = 0;
            int iOldDurationMinutes = 0;

            // Zero-based position of the row within the current Day; it is reset each time a new
            // Day opens.
            short iRowNum = 0;

            // The item is fetched once so that iParentItemId can be passed to each client lookup
            // inside the loop.
            bxItemx bxItem = _DBInterface.Item(iItemId);

            sSQL = mdb.SQLQuery("ActivityMgr");
            // Keeps the segment at index 13 of the stored "ActivityMgr" text after splitting on
            // "~".
            sSQL = sSQL.Split(new char[] { Convert.ToChar("~") })[13];

            // Placeholders are replaced as plain text, so dates become 'yyyy-MM-dd' strings inside
            // the SQL.
            sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
            sSQL = sSQL.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            sSQL = sSQL.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));

            // Sorting by start time is what makes the day grouping below work: a new Day opens
            // only when the date differs from the previous row's, so unsorted rows would split one
            // date across several Day elements.
            sSQL += "ORDER BY  ACT.dtStart";

            ds = mdb.ds(sSQL);
            XmlDocument xmlDoc = new XmlDocument();
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            xmlelem = xmlDoc.CreateElement("root");
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(xmlelem);

            xmlelem = xmlDoc.CreateElement("sRptName");
            xmltext = xmlDoc.CreateTextNode(sRptName);
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            xmlelem = xmlDoc.CreateElement("dtNow");
            xmltext = xmlDoc.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            xmlelem = xmlDoc.CreateElement("iLang");
            xmltext = xmlDoc.CreateTextNode(((int)eLang).ToString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            // The three filter fields are always written as "0".
            xmlelem = xmlDoc.CreateElement("iFilter");
            xmltext = xmlDoc.CreateTextNode("0");
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            xmlelem = xmlDoc.CreateElement("iFilter2");
            xmltext = xmlDoc.CreateTextNode("0");
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            xmlelem = xmlDoc.CreateElement("iFilter3");
            xmltext = xmlDoc.CreateTextNode("0");
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            bool bShow_AttendantName_Column = false;
            bool bShow_TreatDesc_Column = false;

            string sTemp = "";
            string sTemp2 = "";
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                r = ds.Tables[0].Rows[i];
                try
                {
                    o = Convert.ToInt32(r["iOrderId"]);
                }
                catch
                { }
                dt1 = Convert.ToDateTime(r["dtStart"]);
                // Formatting the date as a short date string and parsing it back drops the time of
                // day, so every row on the same date compares equal.
                dt2 = Convert.ToDateTime(dt1.ToShortDateString());

                if (dtCurr != dt2)
                {
                    dtCurr = Convert.ToDateTime(dt1.ToShortDateString());

                    xmlActHead = xmlDoc.CreateElement("Day");
                    xmlDoc.DocumentElement.AppendChild(xmlActHead);

                    xmlelem = xmlDoc.CreateElement("dtDate");
                    xmltext = xmlDoc.CreateTextNode(dtCurr.ToShortDateString());
                    xmlelem.AppendChild(xmltext);
                    xmlActHead.AppendChild(xmlelem);

                    iRowNum = 0;
                }

                xmlTable = xmlDoc.CreateElement("Table");
                xmlActHead.AppendChild(xmlTable);

                xmlelem = xmlDoc.CreateElement("iItemId");
                xmltext = xmlDoc.CreateTextNode(r["iItemId"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                iLineStatus = Convert.ToInt16(r["iLineStatus"]);
                xmlelem = xmlDoc.CreateElement("iLineStatus");
                xmltext = xmlDoc.CreateTextNode(r["iLineStatus"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iAddsLineId");
                xmltext = xmlDoc.CreateTextNode(r["iAddsLineId"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sRowNum");
                // Written 1-based, so the first row of each Day shows "1".
                xmltext = xmlDoc.CreateTextNode((iRowNum + 1).ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                iCurrActId = Convert.ToInt16(r["iActivityId"]);
                xmlelem = xmlDoc.CreateElement("iActivityId");
                xmltext = xmlDoc.CreateTextNode(iCurrActId.ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iDeptId");
                xmltext = xmlDoc.CreateTextNode(r["iDeptId"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                dt1 = Convert.ToDateTime(r["dtStart"]);
                xmlelem = xmlDoc.CreateElement("dtDate");
                xmltext = xmlDoc.CreateTextNode(dt1.Date.ToString("yyyy-MM-dd"));
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("tmStart");
                // The hour is left unpadded while single-digit minutes get a leading zero, so 9:05
                // becomes "9:05" and 14:30 becomes "14:30".
                xmltext = xmlDoc.CreateTextNode(dt1.Hour.ToString() + ":" + (dt1.Minute.ToString().Length == 1 ? "0" : "") + dt1.Minute.ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                dt1 = Convert.ToDateTime(r["dtEnd"]);
                xmlelem = xmlDoc.CreateElement("tmEnd");
                xmltext = xmlDoc.CreateTextNode(dt1.Hour.ToString() + ":" + (dt1.Minute.ToString().Length == 1 ? "0" : "") + dt1.Minute.ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                iRowNum++;

                xmlelem = xmlDoc.CreateElement("iDuration");

                // iDuration is TotalHours, a fractional value: a 90-minute activity is written as
                // 1.5.
                TimeSpan tsDuration = Convert.ToDateTime(r["dtEnd"]) - Convert.ToDateTime(r["dtStart"]); 
                // Only rows with a positive iLineStatus update the carried totals. Any other row
                // writes the values left by the last qualifying row, or zeros if none has come
                // yet.
                if (iLineStatus > 0)
                {
                    dOldDuration = tsDuration.TotalHours;
                    // TimeSpan.Hours is the hour component only, so whole days are not part of it,
                    // while dOldDuration keeps them through TotalHours.
                    iOldDurationHours = tsDuration.Hours;
                    iOldDurationMinutes = tsDuration.Minutes;
                    if (iOldDurationMinutes >= 60)
                    {
                        iOldDurationHours++;
                        iOldDurationMinutes = iOldDurationMinutes - 60;
                    }
                }
                xmltext = xmlDoc.CreateTextNode(tsDuration.TotalHours.ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);



                sTemp = r["sAttendantName"].ToString();
                // Once any row has a non-blank attendant name, the flag stays true; it is written
                // at root level after the loop.
                if (sTemp != null && sTemp.Trim() != "")
                {
                    if (bShow_AttendantName_Column == false)
                    {
                        bShow_AttendantName_Column = true;
                    }
                }
                xmlelem = xmlDoc.CreateElement("sAttendantName");
                xmltext = xmlDoc.CreateTextNode(sTemp);
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sAttendantColor");
                xmltext = xmlDoc.CreateTextNode(r["sAttendantColor"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("bAttendantColor");
                xmltext = xmlDoc.CreateTextNode(r["bAttendantColor"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                sTemp2 = r["sTreatDesc"].ToString();
                // Same one-way flag for sTreatDesc, checked on the trimmed value.
                if (sTemp2 != null && sTemp2.Trim() != "")
                {
                    if (bShow_TreatDesc_Column == false)
                    {
                        bShow_TreatDesc_Column = true;
                    }
                }
                xmlelem = xmlDoc.CreateElement("sTreatDesc");
                xmltext = xmlDoc.CreateTextNode(r["sTreatDesc"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sExtraDesc");
                xmltext = xmlDoc.CreateTextNode(r["sExtraDesc"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sActivityDesc");
                xmltext = xmlDoc.CreateTextNode(r["sActivityDesc"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                string sGuestName;
                sGuestName = "";
                // If reading sGuestName throws, for example because the query returns no such
                // column, the guest name stays empty and the client name is used alone.
                try
                {
                    sGuestName = r["sGuestName"].ToString();
                }
                catch { }

                string s1 = r["sClientName"].ToString();

                int iClientId = Convert.ToInt32(r["iClientId"]);

                // The name and phone number written below come from this client lookup, not from
                // the query row: the row's sClientName is read and then overwritten.
                bxClientLight bxClient = _DBInterface.ClientLight(bxItem.iParentItemId, iClientId);
                s1 = bxClient.sFullName;
                string sClientCell = bxClient.sTel1;

                // With a guest present the name is written as "Guest (Client)".
                if (!string.IsNullOrEmpty(sGuestName))
                {
                    s1 = sGuestName + " (" + s1 + ")";
                }

                xmlelem = xmlDoc.CreateElement("sClientName");
                xmltext = xmlDoc.CreateTextNode(s1);
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iQty");
                xmltext = xmlDoc.CreateTextNode(r["iQty"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sTel");
                xmltext = xmlDoc.CreateTextNode(sClientCell);
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sRemark");
                xmltext = xmlDoc.CreateTextNode(r["sRemark"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sTotalDuration");
                // Minutes are not padded, so 1 hour 5 minutes is written as "1:5".
                xmltext = xmlDoc.CreateTextNode(iOldDurationHours.ToString() + ":" + iOldDurationMinutes.ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("dTotalDuration");
                xmltext = xmlDoc.CreateTextNode(dOldDuration.ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sTotalDuration_Minutes");
                // Total minutes from the carried parts: 1 hour 30 minutes gives 90.
                xmltext = xmlDoc.CreateTextNode(((iOldDurationHours * 60) + iOldDurationMinutes).ToString());
                xmlelem.AppendChild(xmltext);
                xmlTable.AppendChild(xmlelem);
            }

            // Show_AttendantName_Column
            xmlelem = xmlDoc.CreateElement("bShow_AttendantName_Column");
            // Written once, at root level, after all Day elements, to say whether any row had an
            // attendant name.
            xmltext = xmlDoc.CreateTextNode((bShow_AttendantName_Column) ? "1" : "0");
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            // Show_TreatDesc_Column
            xmlelem = xmlDoc.CreateElement("bShow_TreatDesc_Column");
            xmltext = xmlDoc.CreateTextNode((bShow_TreatDesc_Column) ? "1" : "0");
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Returns the OuterXml of a document holding one Day per date in [a_dtStart, a_dtEnd),
        /// each with occupied, out-of-order, total and net room counts.
        /// </summary>
        public static string xmlOcc_Detailed_GroupByDay(EZMisc.CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId
            , string sRptName, DateTime a_dtStart, DateTime a_dtEnd, eLang_t eLang)
        {
            string sSQL;
            DataSet ds;
            DataRow r;
            DateTime dtArrival, dtDeparture;
            int iDays, i, iOrderId;
            short iTotalRooms;
            Array aOcc, aOOO;

            TimeSpan tsWhole = a_dtEnd - a_dtStart;
            // The end date is exclusive: a start on the 1st and an end on the 4th give 3 days,
            // indexed 0 to 2.
            iDays = tsWhole.Days;
            aOcc = Array.CreateInstance(typeof(int), iDays);
            aOOO = Array.CreateInstance(typeof(int), iDays);
            // Each array slot is one report day, indexed by days since a_dtStart.
            for (int j = 0; j < iDays; j++)
            {
                aOcc.SetValue(0, j);
                aOOO.SetValue(0, j);
            }

            // Head office counts rooms as the sum of iQty over all SubItems; otherwise the room
            // count of the single item is used.
            if (bHeadOffice)
            {
                sSQL = "select sum(iQty) from SubItems";
                iTotalRooms = Convert.ToInt16(mdb.ExecuteIntScalar(sSQL));
            }
            else
                iTotalRooms = mdb.RoomQty(iItemId);

            sSQL = mdb.SQLQuery("CSIVAcancy");
            // Keeps the first "~"-separated segment of the stored "CSIVAcancy" text.
            sSQL = sSQL.Split(new char[] { Convert.ToChar("~") })[0];

            // This must run before the @bHeadOffice and @iItemId replacements, because it inserts
            // both placeholders into the text. With head office set to 1, the item filter is true
            // for every item.
            sSQL = sSQL.Replace("R.iItemId = @iItemId", "(@bHeadOffice = 1 OR (@bHeadOffice = 0 and R.iItemId = @iItemId))");
            sSQL = sSQL.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
            sSQL = sSQL.Replace("@dtStart", a_dtStart.ToString("yyyy-MM-dd"));
            sSQL = sSQL.Replace("@dtEnd", a_dtEnd.ToString("yyyy-MM-dd"));
            sSQL = sSQL.Replace("@iSubItemId", "0");
            sSQL = sSQL.Replace("@iOrderId", "0");
            sSQL = sSQL.Replace("@iOrderId2", "0");
            // The check-out placeholder is set to the report start date, and the order and line id
            // filters are set to 0.
            sSQL = sSQL.Replace("@dtCheckOut", a_dtStart.ToString("yyyy-MM-dd"));
            sSQL = sSQL.Replace("@iReservationLineId", "0");
            ds = mdb.ds(sSQL);

            for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
            {
                r = ds.Tables[0].Rows[j];
                dtArrival = Convert.ToDateTime(r["dtStart"]);
                dtDeparture = Convert.ToDateTime(r["dtEnd"]);
                iOrderId = Convert.ToInt32(r["iOrderId"]);
                // Rows whose departure is before their arrival add nothing to the counts.
                if (dtDeparture >= dtArrival)
                {
                    // Counting starts at the later of arrival and report start, and runs through
                    // the earlier of departure and the last report day, both inclusive. Example:
                    // report from the 1st to the 4th, stay from the 2nd to the 3rd, adds to
                    // indices 1 and 2.
                    DateTime dtDay = dtArrival < a_dtStart ? a_dtStart : dtArrival;
                    for (; dtDay <= (dtDeparture > a_dtEnd.AddDays(-1) ? a_dtEnd.AddDays(-1) : dtDeparture); dtDay = dtDay.AddDays(1))
                    {
                        i = (dtDay - a_dtStart).Days;
                        // A row with a positive order id counts as occupied; any other row counts
                        // as out of order.
                        if (iOrderId > 0)
                            aOcc.SetValue(Convert.ToInt32(aOcc.GetValue(i)) + 1, i);
                        else
                            aOOO.SetValue(Convert.ToInt32(aOOO.GetValue(i)) + 1, i);
                    }
                }
            }

            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement 
                xmlelem, 
                xmlHeader;

            XmlText 
                xmltext;

            xmlelem = xmlDoc.CreateElement("root");

            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(xmlelem);
            
            xmlelem = xmlDoc.CreateElement("sRptName");
            xmltext = xmlDoc.CreateTextNode(sRptName);
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            // The bHeadOffice element is written only when it is true and is absent otherwise.
            if (bHeadOffice)
            {
                xmlelem = xmlDoc.CreateElement("bHeadOffice");
                xmltext = xmlDoc.CreateTextNode("1");
                xmlelem.AppendChild(xmltext);
                xmlDoc.DocumentElement.AppendChild(xmlelem);
            }

            xmlelem = xmlDoc.CreateElement("dtNow");
            xmltext = xmlDoc.CreateTextNode(EldeTro.dt.Now().ToShortTimeString() + " " + EldeTro.dt.Now().ToShortDateString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            xmlelem = xmlDoc.CreateElement("iLang");
            xmltext = xmlDoc.CreateTextNode(((int)eLang).ToString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            // Exactly iDays Day elements are written, including days with zero counts.
            for (i = 0; i < iDays; i++)
            {
                xmlHeader = xmlDoc.CreateElement("Day");

                xmlDoc.DocumentElement.AppendChild(xmlHeader);

                xmlelem = xmlDoc.CreateElement("dtDate");
                xmltext = xmlDoc.CreateTextNode(a_dtStart.AddDays(i).ToShortDateString());
                xmlelem.AppendChild(xmltext);
                xmlHeader.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iOcc");
                xmltext = xmlDoc.CreateTextNode(aOcc.GetValue(i).ToString());
                xmlelem.AppendChild(xmltext);
                xmlHeader.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iOOO");
                xmltext = xmlDoc.CreateTextNode(aOOO.GetValue(i).ToString());
                xmlelem.AppendChild(xmltext);
                xmlHeader.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iRooms");
                xmltext = xmlDoc.CreateTextNode(iTotalRooms.ToString());
                xmlelem.AppendChild(xmltext);
                xmlHeader.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iNetRooms");
                // Net rooms are total rooms minus out-of-order rooms for that day: 20 rooms with 2
                // out of order give 18. Occupied rooms are not subtracted.
                xmltext = xmlDoc.CreateTextNode((iTotalRooms - Convert.ToInt32(aOOO.GetValue(i))).ToString());
                xmlelem.AppendChild(xmltext);
                xmlHeader.AppendChild(xmlelem);
            
            }

            return xmlDoc.OuterXml;

        }
    }
}
