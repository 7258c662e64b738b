/*
 * Builds XML report documents from SQL text fetched by name through mdb.SQLQuery, filling
 * placeholders such as @iItemId, @dtStart and @dtEnd by plain text substitution and picking
 * segments split on '~'. Each method creates the same root header (sRptName, dtNow, iLang) and
 * turns result rows into Table elements whose child names are the result's column names.
 * xmlRptMarketingMgr adds status count lines, first for the whole item and then for each clerk
 * inside Clerk elements. xmlRptMarketingAdvertisers first writes dates into MarketingHeader, then
 * spreads per-status connection counts into iStatus_ columns per advertiser.
 * xmlRptSimple_BySQlNameAndIndex dumps one chosen segment, and every method returns the serialized
 * document as a string.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing.Printing;

using D = EZdb;
using C = EZMisc;
using MidaLia;
using System.Xml;

namespace MidaLia
{
    public static partial class CStatRpts
    {
        /// <summary>
        /// Builds the marketing manager report from the "Marketing" query text. It uses segment 6
        /// for status counts (once for the whole item, then once per clerk), segment 3 for booking
        /// rows and segment 5 for clerk rows. The counts become synthetic Table lines with fixed
        /// iStatus codes (90, 91, 0, 1, 2), and each one is emitted only when its count is above
        /// zero, so an item with no activity yields just the header elements.
        /// </summary>
        public static String xmlRptMarketingMgr(C.CInfoToken Token, D.CMdb mdb, bool bHeadOffice, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd)
        {
            string s;
            DataSet ds;

            s = mdb.SQLQuery("Marketing");
            // Placeholders are replaced as literal text before the split on '~', so every segment
            // sees the same values; booleans become 1 or 0 and dates become yyyy-MM-dd strings.
            s = s.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            s = s.Replace("@iItemId", iItemId.ToString());
            s = s.Replace("@iItemId", iItemId.ToString());
            s = s.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            s = s.Replace("@dtEnd", dtEnd.AddDays(0).ToString("yyyy-MM-dd"));
            // Segments are addressed by position (3, 5 and 6 here), so the stored query text must
            // keep at least seven '~'-separated parts in this order or the indexing below throws
            // IndexOutOfRangeException.
            string[] sSQLParam = s.Split(new Char[] { Convert.ToChar("~") });

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

            //Create the XML Declaration Section
            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);


            XmlText xmltext;
            XmlElement xmlelem;
            XmlElement xmlelemLine = null, xmlelemClerk = null;

            xmlelem = xmlDoc.CreateElement("root");
            // The root is not appended yet, so DocumentElement is still null and InsertBefore with
            // a null reference appends the declaration as the first child; the root element then
            // follows it.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(xmlelem);
            //sRptName
            xmlelem = xmlDoc.CreateElement("sRptName");
            xmltext = xmlDoc.CreateTextNode(sRptName);
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);
            //sPrint Date
            xmlelem = xmlDoc.CreateElement("dtNow");
            // Print stamp is time then date, each in the current culture's short format, as one
            // text node.
            xmltext = xmlDoc.CreateTextNode(EldeTro.dt.Now().ToShortTimeString() + " " + EldeTro.dt.Now().ToShortDateString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            xmlelem = xmlDoc.CreateElement("iLang");
            // The language enum is written as its integer value so the report template can switch
            // on it.
            xmltext = xmlDoc.CreateTextNode(((int)Token.eLang).ToString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            int iQuotationRowCount = 0, iWaitingListCount = 0,
                iWaitingBookingCount = 0, iDirectReservationCount = 0, iReservationsBasedOnQuotation = 0;

            //
            // Count for the header
            //
            s = sSQLParam[6].Replace("@iClerkId", "0");
            // Header-wide counts come from segment 6 with @iClerkId set to 0; the per-clerk pass
            // below reruns the same segment with each real clerk id.
            ds = mdb.ds(s);
            for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
            {
                // Each count row is keyed by its sDesc text: "0", "1", "2" and "-11" are taken,
                // any other value is ignored. A key that appears twice keeps the last row's
                // iCount, and a key with no row leaves its counter at 0.
                switch (ds.Tables[0].Rows[j]["sDesc"].ToString())
                {
                    case "0":
                        iWaitingBookingCount = Convert.ToInt32(ds.Tables[0].Rows[j]["iCount"]);
                        break;
                    case "1":
                        iQuotationRowCount = Convert.ToInt32(ds.Tables[0].Rows[j]["iCount"]);
                        break;
                    case "2":
                        iWaitingListCount = Convert.ToInt32(ds.Tables[0].Rows[j]["iCount"]);
                        break;
                    case "-11":
                        iReservationsBasedOnQuotation = Convert.ToInt32(ds.Tables[0].Rows[j]["iCount"]);
                        break;
                    default: break;
                }
            }

            // Example: rows "0"→5 and "-11"→2 give iWaitingBookingCount 7 and
            // iDirectReservationCount 7−2 = 5. So the reservations line totals both kinds, and the
            // direct line equals the raw "0" count.
            iWaitingBookingCount += iReservationsBasedOnQuotation;
            iDirectReservationCount = iWaitingBookingCount - iReservationsBasedOnQuotation;

            // Header lines are appended in the order 90 (direct), 91 (based on quotation), 0 (all
            // reservations), 1 (quotation), 2 (waiting list). Each Table has the same five
            // children, bMarketing, iItemId, iStatus, sDesc and iCount, so they sit alongside the
            // query-driven Table rows below.
            if (iDirectReservationCount > 0)
            {
                xmlelemLine = xmlDoc.CreateElement("Table");
                xmlDoc.DocumentElement.AppendChild(xmlelemLine);
                xmlelem = xmlDoc.CreateElement("bMarketing");
                xmltext = xmlDoc.CreateTextNode("0");
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iItemId");
                xmltext = xmlDoc.CreateTextNode(iItemId.ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iStatus");
                xmltext = xmlDoc.CreateTextNode("90");
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sDesc");
                xmltext = xmlDoc.CreateTextNode(mdb.Translate("DirectlReservation", Token.eLang));
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iCount");
                xmltext = xmlDoc.CreateTextNode(iDirectReservationCount.ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);
            }

            if (iReservationsBasedOnQuotation > 0)
            {
                xmlelemLine = xmlDoc.CreateElement("Table");
                xmlDoc.DocumentElement.AppendChild(xmlelemLine);
                xmlelem = xmlDoc.CreateElement("bMarketing");
                xmltext = xmlDoc.CreateTextNode("0");
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iItemId");
                xmltext = xmlDoc.CreateTextNode(iItemId.ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iStatus");
                xmltext = xmlDoc.CreateTextNode("91");
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sDesc");
                // The description is three separately translated words joined by single spaces, so
                // each word must exist in the translation table on its own.
                xmltext = xmlDoc.CreateTextNode(mdb.Translate("Reservations", Token.eLang) + " " + mdb.Translate("Based on", Token.eLang) + " " + mdb.Translate("Quotation", Token.eLang));
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iCount");
                xmltext = xmlDoc.CreateTextNode(iReservationsBasedOnQuotation.ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);
            }

            if (iWaitingBookingCount > 0)
            {
                xmlelemLine = xmlDoc.CreateElement("Table");
                xmlDoc.DocumentElement.AppendChild(xmlelemLine);
                xmlelem = xmlDoc.CreateElement("bMarketing");
                xmltext = xmlDoc.CreateTextNode("0");
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iItemId");
                xmltext = xmlDoc.CreateTextNode(iItemId.ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iStatus");
                xmltext = xmlDoc.CreateTextNode("0");
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sDesc");
                xmltext = xmlDoc.CreateTextNode(mdb.Translate("Reservations", Token.eLang));
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iCount");
                xmltext = xmlDoc.CreateTextNode(iWaitingBookingCount.ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);
            }

            if (iQuotationRowCount > 0)
            {
                xmlelemLine = xmlDoc.CreateElement("Table");
                xmlDoc.DocumentElement.AppendChild(xmlelemLine);
                xmlelem = xmlDoc.CreateElement("bMarketing");
                xmltext = xmlDoc.CreateTextNode("0");
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iItemId");
                xmltext = xmlDoc.CreateTextNode(iItemId.ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iStatus");
                xmltext = xmlDoc.CreateTextNode("1");
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sDesc");
                xmltext = xmlDoc.CreateTextNode(mdb.Translate("Quotation", Token.eLang));
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iCount");
                xmltext = xmlDoc.CreateTextNode(iQuotationRowCount.ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);
            }

            if (iWaitingListCount > 0)
            {
                xmlelemLine = xmlDoc.CreateElement("Table");
                xmlDoc.DocumentElement.AppendChild(xmlelemLine);
                xmlelem = xmlDoc.CreateElement("bMarketing");
                xmltext = xmlDoc.CreateTextNode("0");
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iItemId");
                xmltext = xmlDoc.CreateTextNode(iItemId.ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iStatus");
                xmltext = xmlDoc.CreateTextNode("2");
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("sDesc");
                xmltext = xmlDoc.CreateTextNode(mdb.Translate("WaitingList", Token.eLang));
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);

                xmlelem = xmlDoc.CreateElement("iCount");
                xmltext = xmlDoc.CreateTextNode(iWaitingListCount.ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);
            }

            // BOOKINGS         
            s = sSQLParam[3];
            // Booking rows from segment 3 are copied one Table per row. Element names are the
            // column names, so every column name must be a valid XML name or CreateElement throws
            // XmlException. Values go through ToString, so a DBNull becomes an empty text node.
            ds = mdb.ds(s);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                xmlelemLine = xmlDoc.CreateElement("Table");
                xmlDoc.DocumentElement.AppendChild(xmlelemLine);
                for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                {
                    //Create element and add inner text to element
                    xmlelem = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                    xmltext = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i][j].ToString());
                    xmlelem.AppendChild(xmltext);
                    //Add elements below the line element
                    xmlelemLine.AppendChild(xmlelem);
                }
            }
            //
            // BOOKING end here , go on with the clerks
            //
            s = sSQLParam[5];
            // Segment 5 rows must arrive grouped by iClerkId. A new Clerk element starts whenever
            // the id differs from the previous row's, so an unordered result would give the same
            // clerk several Clerk elements, each with its own copy of the count lines.
            ds = mdb.ds(s);
            // Starting at 0 works with the xmlelemClerk == null test: the first row always opens a
            // Clerk, even when its clerk id is itself 0.
            int iPrevClerkId = 0;
            // Loop for the Clerk name
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Is it a New Clerk?
                if (iPrevClerkId != Convert.ToInt32(ds.Tables[0].Rows[i]["iClerkId"]) || xmlelemClerk == null)
                {
                    //
                    // Create a new Clerk box for Quotation and Negotiation Stats
                    //
                    xmlelemClerk = xmlDoc.CreateElement("Clerk");
                    xmlDoc.DocumentElement.AppendChild(xmlelemClerk);
                    xmlelem = xmlDoc.CreateElement("iClerkId");
                    // iClerkId and sClerkName come from the first row of each clerk group;
                    // Convert.ToInt32 on the id throws InvalidCastException when that column is
                    // DBNull.
                    xmltext = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i]["iClerkId"].ToString());
                    xmlelem.AppendChild(xmltext);
                    xmlelemClerk.AppendChild(xmlelem);
                    xmlelem = xmlDoc.CreateElement("sClerkName");
                    xmltext = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i]["sClerkName"].ToString());
                    xmlelem.AppendChild(xmltext);
                    xmlelemClerk.AppendChild(xmlelem);
                    iPrevClerkId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClerkId"]);

                    // The same count segment as the header pass, now narrowed to this clerk by
                    // substituting its id for @iClerkId.
                    s = sSQLParam[6].Replace("@iClerkId", iPrevClerkId.ToString()); // Count for difference Headers;
                    // The counters are shared with the header pass, so they must be reset here.
                    // Without the reset, a clerk with no row for some key would show the previous
                    // clerk's count for it.
                    iWaitingListCount = iWaitingBookingCount = iQuotationRowCount = iDirectReservationCount = iReservationsBasedOnQuotation = 0;
                    DataSet dsCount = mdb.ds(s);
                    for (int j = 0; j < dsCount.Tables[0].Rows.Count; j++)
                    {
                        switch (dsCount.Tables[0].Rows[j]["sDesc"].ToString())
                        {
                            case "0":
                                iWaitingBookingCount = Convert.ToInt32(dsCount.Tables[0].Rows[j]["iCount"]);
                                break;
                            case "1":
                                iQuotationRowCount = Convert.ToInt32(dsCount.Tables[0].Rows[j]["iCount"]);
                                break;
                            case "2":
                                iWaitingListCount = Convert.ToInt32(dsCount.Tables[0].Rows[j]["iCount"]);
                                break;
                            case "-11":
                                iReservationsBasedOnQuotation = Convert.ToInt32(dsCount.Tables[0].Rows[j]["iCount"]);
                                break;
                            default: break;
                        }
                    }

                    // Same arithmetic as the header pass, e.g. "0"→3 and "-11"→1 give 4
                    // reservations of which 3 are direct.
                    iWaitingBookingCount += iReservationsBasedOnQuotation;
                    iDirectReservationCount = iWaitingBookingCount - iReservationsBasedOnQuotation;

                    // Per-clerk lines are appended under the Clerk element, not the root, and in a
                    // different order from the header: 0, 90, 91, 1, 2.
                    if (iWaitingBookingCount > 0)
                    {
                        xmlelemLine = xmlDoc.CreateElement("Table");
                        xmlelemClerk.AppendChild(xmlelemLine);
                        xmlelem = xmlDoc.CreateElement("bMarketing");
                        xmltext = xmlDoc.CreateTextNode("0");
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iItemId");
                        xmltext = xmlDoc.CreateTextNode(iItemId.ToString());
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iStatus");
                        xmltext = xmlDoc.CreateTextNode("0");
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("sDesc");
                        xmltext = xmlDoc.CreateTextNode(mdb.Translate("Reservations", Token.eLang));
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iCount");
                        xmltext = xmlDoc.CreateTextNode(iWaitingBookingCount.ToString());
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);
                    }

                    if (iDirectReservationCount > 0)
                    {
                        xmlelemLine = xmlDoc.CreateElement("Table");
                        xmlelemClerk.AppendChild(xmlelemLine);
                        xmlelem = xmlDoc.CreateElement("bMarketing");
                        xmltext = xmlDoc.CreateTextNode("0");
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iItemId");
                        xmltext = xmlDoc.CreateTextNode(iItemId.ToString());
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iStatus");
                        xmltext = xmlDoc.CreateTextNode("90");
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("sDesc");
                        xmltext = xmlDoc.CreateTextNode(mdb.Translate("DirectlReservation", Token.eLang));
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iCount");
                        xmltext = xmlDoc.CreateTextNode(iDirectReservationCount.ToString());
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);
                    }

                    if (iReservationsBasedOnQuotation > 0)
                    {
                        xmlelemLine = xmlDoc.CreateElement("Table");
                        xmlelemClerk.AppendChild(xmlelemLine);
                        xmlelem = xmlDoc.CreateElement("bMarketing");
                        xmltext = xmlDoc.CreateTextNode("0");
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iItemId");
                        xmltext = xmlDoc.CreateTextNode(iItemId.ToString());
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iStatus");
                        xmltext = xmlDoc.CreateTextNode("91");
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("sDesc");
                        xmltext = xmlDoc.CreateTextNode(mdb.Translate("Reservations", Token.eLang) + " " + mdb.Translate("Based on", Token.eLang) + " " + mdb.Translate("Quotation", Token.eLang));
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iCount");
                        xmltext = xmlDoc.CreateTextNode(iReservationsBasedOnQuotation.ToString());
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);
                    }

                    if (iQuotationRowCount > 0)
                    {
                        xmlelemLine = xmlDoc.CreateElement("Table");
                        xmlelemClerk.AppendChild(xmlelemLine);
                        xmlelem = xmlDoc.CreateElement("bMarketing");
                        xmltext = xmlDoc.CreateTextNode("0");
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iItemId");
                        xmltext = xmlDoc.CreateTextNode(iItemId.ToString());
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iStatus");
                        xmltext = xmlDoc.CreateTextNode("1");
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("sDesc");
                        xmltext = xmlDoc.CreateTextNode(mdb.Translate("Quotation", Token.eLang));
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iCount");
                        xmltext = xmlDoc.CreateTextNode(iQuotationRowCount.ToString());
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);
                    }

                    if (iWaitingListCount > 0)
                    {
                        xmlelemLine = xmlDoc.CreateElement("Table");
                        xmlelemClerk.AppendChild(xmlelemLine);
                        xmlelem = xmlDoc.CreateElement("bMarketing");
                        xmltext = xmlDoc.CreateTextNode("0");
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iItemId");
                        xmltext = xmlDoc.CreateTextNode(iItemId.ToString());
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iStatus");
                        xmltext = xmlDoc.CreateTextNode("2");
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("sDesc");
                        xmltext = xmlDoc.CreateTextNode(mdb.Translate("WaitingList", Token.eLang));
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);

                        xmlelem = xmlDoc.CreateElement("iCount");
                        xmltext = xmlDoc.CreateTextNode(iWaitingListCount.ToString());
                        xmlelem.AppendChild(xmltext);
                        xmlelemLine.AppendChild(xmlelem);
                    }
                }

                // Every segment 5 row, including the one that opened the clerk group, is also
                // copied as a Table under the current Clerk after that clerk's count lines.
                xmlelemLine = xmlDoc.CreateElement("Table");
                xmlelemClerk.AppendChild(xmlelemLine);
                for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                {
                    //Create element and add inner text to element
                    xmlelem = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                    xmltext = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i][j].ToString());
                    xmlelem.AppendChild(xmltext);
                    xmlelemLine.AppendChild(xmlelem);
                }
            }

            // OuterXml serializes the whole document, declaration included, as a .NET string.
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Builds the advertiser report from segment 2 of the "Marketing" query, after
        /// mdb.RemoveRemarks has been applied to the text. That segment is split on '^' into a
        /// statement run first, a query whose rows drive updates of
        /// MarketingHeader.dtTmpMarketingLinesStatus, and a ';'-separated pair of queries: the main
        /// advertiser rows and their per-status connection counts. The counts are placed into
        /// iStatus_&lt;id&gt; columns added to the main query, and the status list is emitted so
        /// the template can label those columns.
        /// </summary>
        public static String xmlRptMarketingAdvertisers(C.CInfoToken Token, D.CMdb mdb, bool bHeadOffice, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd)
        {
            string s;
            DataSet ds;

            s = mdb.SQLQuery("Marketing");
            s = mdb.RemoveRemarks(s);
            string[] sSQLParam = s.Split(new Char[] { Convert.ToChar("~") });
            s = sSQLParam[2];
            // sSQLResrv needs at least three '^' parts (indexes 0, 1 and 2) or the code below
            // throws IndexOutOfRangeException.
            string[] sSQLResrv = s.Split(new Char[] { Convert.ToChar("^") });
            s = sSQLResrv[0];
            // This statement runs before any query or update below, so its changes are in place
            // for the date writes and the counts.
            mdb.ExecuteSQL(s);


            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

            //Create the XML Declaration Section
            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);


            XmlText xmltext;
            XmlElement xmlelem;
            XmlElement xmlelemLine = null, xmlelemStatus = null;
            //
            // Compute Statistics based on MarketingHeader.dtStatus
            //


            s = sSQLResrv[1];
            s = s.Replace("@iItemId", iItemId.ToString());
            s = s.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            s = s.Replace("@dtEnd", dtEnd.AddDays(0).ToString("yyyy-MM-dd"));
            // Rows from this query must supply dtStatus, iItemId and iHeaderLineId. Only the
            // placeholders of this part are replaced here; part 2 gets its own replacements below.
            ds = mdb.ds(s); // Compute dtTmpMarketingLinesStatus
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                // One UPDATE per row copies the day of dtStatus (the time part is dropped by the
                // yyyy-MM-dd format) into the matching MarketingHeader line. The SQL that follows
                // can then read dtTmpMarketingLinesStatus. Convert.ToDateTime throws when dtStatus
                // is DBNull.
                s = "update MarketingHeader set dtTmpMarketingLinesStatus = '"
                    + Convert.ToDateTime(dr["dtStatus"]).ToString("yyyy-MM-dd")
                    + "' WHERE iItemId = " + dr["iItemId"].ToString()
                    + " and iLineId = " + dr["iHeaderLineId"].ToString();
                mdb.ExecuteSQL(s);
            }

            //
            // Get Status Count for the headers
            //
            s = sSQLResrv[2];
            s = s.Replace("@bHeadOffice", "0");
            s = s.Replace("@iItemId", iItemId.ToString());
            s = s.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            s = s.Replace("@dtEnd", dtEnd.AddDays(0).ToString("yyyy-MM-dd"));


            // Replacement happens before splitting on ';', so both the main query (tblParams[0])
            // and the per-status query (tblParams[1]) get the same item and date values.
            string[] tblParams = s.Split(new Char[] { Convert.ToChar(";") });
            s = tblParams[0];
            // Get current Status of the document definition
            string ss = "select iStatusId, sDesc from tblStatus where iItemId = @iItemId and sTblName = 'MarketingHeader'";
            ss = ss.Replace("@iItemId", iItemId.ToString());
            // The statuses defined for MarketingHeader on this item set both the extra columns and
            // the header list written to the XML, and both follow this result's row order.
            DataSet dsStatus = mdb.ds(ss);
            // dynamically add status to the query q
            ss = s;

            string strForDynamic = "";
            // Example: status ids 3 and 5 give ", 0 as iStatus_3, 0 as iStatus_5", so every
            // advertiser row starts with a zero in each status column.
            for (int i = 0; i < dsStatus.Tables[0].Rows.Count; i++)
            {
                strForDynamic += ", 0 as iStatus_" + dsStatus.Tables[0].Rows[i]["iStatusId"].ToString();
            }
            // String.Replace is case-sensitive and replaces every occurrence. The columns land
            // before each uppercase "FROM", so the main query should have exactly one uppercase
            // FROM, at its outer select, while lowercase "from" is left alone.
            ss = ss.Replace("FROM", strForDynamic + " FROM");
            ds = mdb.ds(ss);

            // Each row must supply iAdvertiserId, iConnections and iMarketingStatus, and all three
            // go through Convert, so DBNull values throw.
            DataSet dsPerStatus = mdb.ds(tblParams[1]);
            int iAdv, iConn;
            short iMarketingStatus;
            for (int i = 0; i < dsPerStatus.Tables[0].Rows.Count; i++)
            {
                DataRow dr = dsPerStatus.Tables[0].Rows[i];
                iAdv = Convert.ToInt32(dr["iAdvertiserId"]);
                iConn = Convert.ToInt32(dr["iConnections"]);
                iMarketingStatus = Convert.ToInt16(dr["iMarketingStatus"]);
                bool bFound = false;
                // A linear search finds the first main row with the same advertiser; advertisers
                // missing from the main query are skipped. A repeated advertiser and status pair
                // keeps the last iConnections value. Cost is rows × rows, since the search
                // restarts for each count row.
                for (int k = 0; !bFound && k < ds.Tables[0].Rows.Count; k++)
                {
                    if (iAdv == Convert.ToInt32(ds.Tables[0].Rows[k]["iAdvertiserId"])) // Same Advertiser
                    {
                        bFound = true;
                        // The column name is built from the status value, so a status not listed
                        // in tblStatus for this item has no matching column and the indexer throws
                        // ArgumentException.
                        ds.Tables[0].Rows[k]["iStatus_" + iMarketingStatus.ToString()] = iConn;
                    }
                }
            }

            //Add root element to the document
            xmlelem = xmlDoc.CreateElement("root");
            // As in the manager report, DocumentElement is null here, so the declaration goes
            // first and the root follows.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(xmlelem);
            //sRptName
            xmlelem = xmlDoc.CreateElement("sRptName");
            xmltext = xmlDoc.CreateTextNode(sRptName);
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);
            //sPrint Date
            xmlelem = xmlDoc.CreateElement("dtNow");
            xmltext = xmlDoc.CreateTextNode(EldeTro.dt.Now().ToShortTimeString() + " " + EldeTro.dt.Now().ToShortDateString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            xmlelem = xmlDoc.CreateElement("iLang");
            xmltext = xmlDoc.CreateTextNode(((int)Token.eLang).ToString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            //
            // Create the Status lines to be used as Headers for the Querie
            //
            xmlelem = xmlDoc.CreateElement("iStatusCount");
            // The status count is written both here and as iCountStatus below, each taken from the
            // same dsStatus row count.
            xmltext = xmlDoc.CreateTextNode(dsStatus.Tables[0].Rows.Count.ToString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);
            xmlelemStatus = xmlDoc.CreateElement("tblStatus");
            xmlDoc.DocumentElement.AppendChild(xmlelemStatus);
            // Status entries follow dsStatus row order, the same order used to build the iStatus_
            // columns, so the template can pair the nth header with the nth dynamic column.
            for (int i = 0; i < dsStatus.Tables[0].Rows.Count; i++)
            {
                xmlelemLine = xmlDoc.CreateElement("Status");
                xmlelemStatus.AppendChild(xmlelemLine);
                xmlelem = xmlDoc.CreateElement("iStatusId");
                xmltext = xmlDoc.CreateTextNode(dsStatus.Tables[0].Rows[i]["iStatusId"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);
                xmlelem = xmlDoc.CreateElement("sDesc");
                xmltext = xmlDoc.CreateTextNode(dsStatus.Tables[0].Rows[i]["sDesc"].ToString());
                xmlelem.AppendChild(xmltext);
                xmlelemLine.AppendChild(xmlelem);
            }
            // Number of Status in this alignment
            xmlelem = xmlDoc.CreateElement("iCountStatus");
            xmltext = xmlDoc.CreateTextNode(dsStatus.Tables[0].Rows.Count.ToString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            // Main rows are dumped with their iStatus_ columns, which now hold connection counts
            // or the initial 0. Column names become element names, so they must be valid XML
            // names.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                xmlelemLine = xmlDoc.CreateElement("Table");
                xmlDoc.DocumentElement.AppendChild(xmlelemLine);
                for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                {
                    //Create element and add inner text to element
                    xmlelem = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                    xmltext = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i][j].ToString());
                    xmlelem.AppendChild(xmltext);
                    xmlelemLine.AppendChild(xmlelem);
                }

            }

            // The result holds the header elements, the status list and one Table per advertiser
            // row.
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Generic report: fetches the named query text, substitutes the shared placeholders, runs
        /// the '~' segment at iQueryIndex and dumps its rows as Table elements under the standard
        /// header. iQueryIndex is zero-based and must be below the segment count or the indexing
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static String xmlRptSimple_BySQlNameAndIndex(C.CInfoToken Token, D.CMdb mdb, bool bHeadOffice, short iItemId, string sRptName, string sSQLQueryName, int iQueryIndex, DateTime dtStart, DateTime dtEnd)
        {
            string s, ss;
            DataSet ds;

            s = mdb.SQLQuery(sSQLQueryName);
            s = s.Replace("@bHeadOffice", "0");
            s = s.Replace("@iItemId", iItemId.ToString());
            s = s.Replace("@iItemId", iItemId.ToString());
            // @iRealParentItemId comes from the caller's token rather than a parameter, so queries
            // written for this method may reference it.
            s = s.Replace("@iRealParentItemId", Token.iRealParentItemId.ToString());
            s = s.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            s = s.Replace("@dtEnd", dtEnd.AddDays(0).ToString("yyyy-MM-dd"));
            // Only the chosen segment is executed; the other segments are split off but not run.
            ss = s.Split(new Char[] { Convert.ToChar("~") })[iQueryIndex];
            ds = mdb.ds(ss);

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

            //Create the XML Declaration Section
            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);


            XmlText xmltext;
            XmlElement xmlelem;
            XmlElement xmlelemLine = null;

            //Add root element to the document
            xmlelem = xmlDoc.CreateElement("root");
            // DocumentElement is still null at this point, so the declaration is appended first
            // and the root after it.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(xmlelem);
            //sRptName
            xmlelem = xmlDoc.CreateElement("sRptName");
            xmltext = xmlDoc.CreateTextNode(sRptName);
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);
            //sPrint Date
            xmlelem = xmlDoc.CreateElement("dtNow");
            xmltext = xmlDoc.CreateTextNode(EldeTro.dt.Now().ToShortTimeString() + " " + EldeTro.dt.Now().ToShortDateString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);

            xmlelem = xmlDoc.CreateElement("iLang");
            xmltext = xmlDoc.CreateTextNode(((int)Token.eLang).ToString());
            xmlelem.AppendChild(xmltext);
            xmlDoc.DocumentElement.AppendChild(xmlelem);


            // Each result row becomes one Table whose children are named after the columns. An
            // empty result yields just the header elements, and DBNull values become empty text.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                xmlelemLine = xmlDoc.CreateElement("Table");
                xmlDoc.DocumentElement.AppendChild(xmlelemLine);
                for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                {
                    //Create element and add inner text to element
                    xmlelem = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                    xmltext = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i][j].ToString());
                    xmlelem.AppendChild(xmltext);
                    //Add elements below the line element
                    xmlelemLine.AppendChild(xmlelem);
                }
            }
            // Returns the serialized document, declaration included, as a string.
            return xmlDoc.OuterXml;
        }
    }
}
