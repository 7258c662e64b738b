/*
 * Builds XML report documents from activity data. The first method loads activity rows with one
 * query taken from the "ActivityMgr" SQL set and sorts them in a DataView. It then walks the rows
 * once, nesting a Table per row under Level2 groups (by activity or by attendant) inside Day
 * elements. Running duration totals are written whenever a group closes, and extra scalar queries
 * look up a second attendant per row. The XML comes back through a ref string, workers seen are
 * collected in a ref dictionary, and the bool result is true when a row threw and cut the walk
 * short. The second method runs no queries: it serializes precomputed occupancy lines, a grand
 * total with an overall percentage, and weekday and hour breakdowns into one XML string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Xml;

using EldeTro;
using EZdb;

using EZMisc;

namespace MidaLia
{
    public static partial class CStatRpts
    {

        /// <summary>
        /// Builds the activities report XML in one pass over sorted query rows. Group changes are
        /// detected by comparing each row with the previous one, so the sort set below and the
        /// tracker variables must stay in step. Returns true when a row raised an exception and
        /// stopped the walk, false when every row was processed.
        /// </summary>
        public static bool xmlRptActivities_OLD(CInfoToken _Token, Int16 ByActivity0_ByAttendant1, bool bGoupByDate, bool bHeadOffice, BCDBInterface _DBInterface, CMdb mdb, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang, int iAddsLineId_filter, string a_sRpt, ref string sXml, ref Dictionary<short, EldeTro.Cache.bxServiceWorkers> lstWorkers)
        {
            // A new dictionary is assigned to the ref argument, so only workers met in this run
            // are returned and the caller's previous instance is not touched.
            lstWorkers = new Dictionary<short, EldeTro.Cache.bxServiceWorkers>();

            string sQry;
            DataSet ds;
            DataRowView dr;

            DateTime dtDay = new DateTime();
            // Sentinel day: in a date-grouped walk the first row opens a new Day unless it falls
            // on this same date.
            dtDay = Convert.ToDateTime("2000-01-01");

            // Group trackers start at values that differ from any real first row (activity 0,
            // worker -1), so the first row always counts as a key change and no totals are written
            // for a group that never existed.
            short iActivityId = 0;
            short iWorkerId = -1;
            short iActivityQty = 1;
            short iActivityItemId = 0;

            int iOrderId;
            // Running totals for the open Level2 group: dDuration sums fractional hours, while the
            // hour/minute pair is kept with minutes below 60.
            double dDuration = 0;
            int iDuration_Minutes = 0;
            int iDuration_Hours = 0;

            int iSecondAttendantId;

            // Item record whose iParentItemId is passed to the client lookup for every row.
            EldeTro.Cache.bxItemx o_itm = _DBInterface.Item(iItemId);

            sQry = mdb.SQLQuery("ActivityMgr");
            // The query text holds several queries separated by '~' and the part at index 13 is
            // used; a text with fewer parts throws here, outside the row loop's exception
            // handling.
            sQry = sQry.Split(new char[] { Convert.ToChar("~") })[13];

            #region GND Activity Only
            // Group-timing mode swaps the date-range condition for a filter on one line id, forces
            // date grouping (which also changes the sort and the bGoupByDate flag written below),
            // and blanks the title so it can be rebuilt from the data. Replace only acts if the
            // query contains exactly this text.
            if (a_sRpt == "RptActivities_GroupTiming")
            {
                string sFind = "and (('@dtStart' <= ACT.dtStart and ACT.dtStart < '@dtEnd') OR ('@dtStart' < ACT.dtEnd and ACT.dtEnd <= '@dtEnd'))";
                string sReplaceWith = "and A.iLineId = " + iAddsLineId_filter.ToString();
                sQry = sQry.Replace(sFind, sReplaceWith);
                bGoupByDate = true;
                sRptName = "";
            }
            #endregion
            else
            {
                // Dates are inserted as yyyy-MM-dd text, so any time of day on dtStart or dtEnd is
                // dropped.
                sQry = sQry.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sQry = sQry.Replace("@dtEnd", dtEnd.AddDays(+0).ToString("yyyy-MM-dd"));

            }

            // Head-office flag goes in as 1 or 0 and the item id as its number.
            sQry = sQry.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sQry = sQry.Replace("@iItemId", iItemId.ToString());


            ds = mdb.ds(sQry);
            // A DataView is used so the rows can be read in the sort order chosen below without
            // another query.
            var dv = ds.Tables[0].DefaultView;

            #region GND Activity Only # 2
            if (a_sRpt == "RptActivities_GroupTiming" && ds.Tables[0].Rows.Count > 0)
            {
                // The title is read from Rows[0]; with an empty result the title stays empty.
                sRptName = ds.Tables[0].Rows[0]["sExtraDesc"].ToString() + ": ";
                sRptName += ds.Tables[0].Rows[0]["sClientName"].ToString() + ", ";
                // The finished title reads like 'Extra: Client, Qty:3', with only the word Qty
                // translated.
                sRptName += _Token.Dictionary.Translate("Qty") + ":" + ds.Tables[0].Rows[0]["iAddsQty"].ToString();
            }
            #endregion

            String sSort = "";

            // The loop opens a group only when a key differs from the previous row, so rows of one
            // group must be adjacent. Activity mode always sorts by day first; attendant mode
            // sorts by day first when grouping by date, otherwise by worker first so each
            // attendant gets one Level2 spanning all days.
            if (ByActivity0_ByAttendant1 == 0)
            {
                sSort = "sdtStart, iActivityId, dtStart";
            }
            else
            {
                if (bGoupByDate)
                    sSort = "sdtStart, iWorkerId, dtStart";
                else
                    sSort = "iWorkerId, sdtStart, dtStart";
            }

            // Setting Sort reorders the view; dv[iRow] below reads rows in this order, not in
            // table order.
            dv.Sort = sSort;


            var xml = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = xml.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement elmntNode = null;
            XmlElement elmntLine2 = null;
            XmlElement elmntData = null;
            XmlText txtData;

            XmlElement root = xml.CreateElement("root");
            // InsertBefore with a null reference node appends, and the document is still empty
            // here, so the declaration ends up ahead of root.
            xml.InsertBefore(xmldecl, xml.DocumentElement);
            xml.AppendChild(root);

            elmntData = xml.CreateElement("sRptName");
            txtData = xml.CreateTextNode(sRptName);
            elmntData.AppendChild(txtData);
            root.AppendChild(elmntData);

            elmntData = xml.CreateElement("dtNow");
            txtData = xml.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            elmntData.AppendChild(txtData);
            root.AppendChild(elmntData);

            elmntData = xml.CreateElement("iLang");
            txtData = xml.CreateTextNode(((int)eLang).ToString());
            elmntData.AppendChild(txtData);
            root.AppendChild(elmntData);


            elmntData = xml.CreateElement("ByActivity0_ByAttendant1");
            txtData = xml.CreateTextNode(ByActivity0_ByAttendant1.ToString());
            elmntData.AppendChild(txtData);
            root.AppendChild(elmntData);

            // This method writes both filter flags as 0 every time.
            elmntData = xml.CreateElement("iFilter");
            txtData = xml.CreateTextNode("0");
            elmntData.AppendChild(txtData);
            root.AppendChild(elmntData);

            elmntData = xml.CreateElement("iFilter2");
            txtData = xml.CreateTextNode("0");
            elmntData.AppendChild(txtData);
            root.AppendChild(elmntData);

            elmntData = xml.CreateElement("bGoupByDate");
            txtData = xml.CreateTextNode(bGoupByDate ? "1" : "0");
            elmntData.AppendChild(txtData);
            root.AppendChild(elmntData);

            // Starts true so the first row opens a Level2 even when date grouping is off; it is
            // set again whenever a new Day opens and cleared once a Level2 opens.
            bool bAddNewDay = true;

            // Set only by the per-row catch; it stops the loop and becomes the return value.
            bool bForceExit = false;

            for (int iRow = 0; !bForceExit && iRow < dv.Count; iRow++)
            {
                // An exception in a row, e.g. a value that fails Convert, abandons that row and
                // every later one; elements already appended for the failing row stay in the
                // document.
                try
                {
                    dr = dv[iRow];

                    try
                    {
                        iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    }
                    catch
                    {

                        iOrderId = 0;

                    }

                    DateTime dtLineStart = Convert.ToDateTime(dr["dtStart"]);

                    // The day change is tested on the date part only, by formatting the start as a
                    // short date and parsing it back with the current culture.
                    if (bGoupByDate && dtDay != Convert.ToDateTime(dtLineStart.ToShortDateString()))
                    {
                        dtDay = Convert.ToDateTime(dtLineStart.ToShortDateString());

                        elmntNode = xml.CreateElement("Day");
                        root.AppendChild(elmntNode);

                        elmntData = xml.CreateElement("dtDate");
                        txtData = xml.CreateTextNode(dtDay.ToShortDateString());
                        elmntData.AppendChild(txtData);
                        elmntNode.AppendChild(elmntData);

                        bAddNewDay = true;
                    }
                    else
                    {
                        // Without a day change each row still appends a new undated Day to root;
                        // it only gets a Level2 child if the group key changes on this row, while
                        // the row's Table goes under the current Level2 wherever that sits.
                        elmntNode = xml.CreateElement("Day");
                        root.AppendChild(elmntNode);
                    }

                    if (ByActivity0_ByAttendant1 == 0)
                    {
                        // A group closes on a new activity id or a new day, so the same activity
                        // on two days yields two Level2 groups.
                        if (iActivityId != Convert.ToInt16(dr["iActivityId"]) || bAddNewDay)
                        {

                            // Totals go to the previous Level2 before the reference moves to the
                            // new one; the check on 0 skips this for the first group.
                            if (iActivityId > 0)
                            {
                                elmntData = xml.CreateElement("dTotalDuration");
                                txtData = xml.CreateTextNode(dDuration.ToString());
                                elmntData.AppendChild(txtData);
                                elmntLine2.AppendChild(elmntData);

                                elmntData = xml.CreateElement("sTotalDuration");
                                // Minutes are not padded: 2 hours 5 minutes gives '2:5' here and
                                // 125 in sTotalDuration_Minutes.
                                txtData = xml.CreateTextNode(iDuration_Hours.ToString() + ":" + iDuration_Minutes.ToString());
                                elmntData.AppendChild(txtData);
                                elmntLine2.AppendChild(elmntData);

                                elmntData = xml.CreateElement("sTotalDuration_Minutes");
                                txtData = xml.CreateTextNode((iDuration_Hours * 60 + iDuration_Minutes).ToString());
                                elmntData.AppendChild(txtData);
                                elmntLine2.AppendChild(elmntData);

                                // Reset so the new group starts its totals from zero.
                                dDuration = 0;
                                iDuration_Hours = iDuration_Minutes = 0;
                                                            }

                            iActivityId = Convert.ToInt16(dr["iActivityId"]);

                            elmntLine2 = xml.CreateElement("Level2");
                            elmntNode.AppendChild(elmntLine2);

                            elmntData = xml.CreateElement("iActivityId");
                            txtData = xml.CreateTextNode(iActivityId.ToString());
                            elmntData.AppendChild(txtData);
                            elmntLine2.AppendChild(elmntData);

                            elmntData = xml.CreateElement("iDeptId");
                            txtData = xml.CreateTextNode(dr["iDeptId"].ToString());
                            elmntData.AppendChild(txtData);
                            elmntLine2.AppendChild(elmntData);

                            elmntData = xml.CreateElement("sLevel2Desc");
                            txtData = xml.CreateTextNode(dr["sActivityDesc"].ToString());
                            elmntData.AppendChild(txtData);
                            elmntLine2.AppendChild(elmntData);

                            bAddNewDay = false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // The second-attendant lookups further down overwrite this value
                            // before it is ever read.
                            iSecondAttendantId = Convert.ToInt16(dr["iWorkerId"]);
                        }
                        catch
                        {
                            iSecondAttendantId = 0;
                        }

                        if (iWorkerId != Convert.ToInt16(dr["iWorkerId"]) || bAddNewDay)
                        {
                            // -1 marks that no worker group is open yet; worker id 0 is a real
                            // group, shown with the 'without' label below.
                            if (iWorkerId > -1)
                            {
                                elmntData = xml.CreateElement("dTotalDuration");
                                txtData = xml.CreateTextNode(dDuration.ToString());
                                elmntData.AppendChild(txtData);
                                elmntLine2.AppendChild(elmntData);

                                elmntData = xml.CreateElement("sTotalDuration");
                                txtData = xml.CreateTextNode(iDuration_Hours.ToString() + ":" + iDuration_Minutes.ToString());
                                elmntData.AppendChild(txtData);
                                elmntLine2.AppendChild(elmntData);

                                elmntData = xml.CreateElement("sTotalDuration_Minutes");
                                txtData = xml.CreateTextNode((iDuration_Hours * 60 + iDuration_Minutes).ToString());
                                elmntData.AppendChild(txtData);
                                elmntLine2.AppendChild(elmntData);

                                dDuration = 0;
                                iDuration_Hours = iDuration_Minutes = 0;
                            }

                            iWorkerId = Convert.ToInt16(dr["iWorkerId"]);

                            elmntLine2 = xml.CreateElement("Level2");
                            elmntNode.AppendChild(elmntLine2);

                            elmntData = xml.CreateElement("iWorkerId");
                            txtData = xml.CreateTextNode(iWorkerId.ToString());
                            elmntData.AppendChild(txtData);
                            elmntLine2.AppendChild(elmntData);

                            elmntData = xml.CreateElement("sLevel2Desc");
                            // Rows with worker id 0 or below get the translated 'without
                            // ServiceWorkers' label instead of the row's attendant name.
                            txtData = xml.CreateTextNode(iWorkerId > 0 ? dr["sAttendantName"].ToString() : _Token.Dictionary.Translate("without") + " " + _Token.Dictionary.Translate("ServiceWorkers"));
                            elmntData.AppendChild(txtData);
                            elmntLine2.AppendChild(elmntData);

                            bAddNewDay = false;
                        }

                        try
                        {
                            // In attendant mode the activity id is taken per row, because the
                            // second-attendant query for quantities above 1 filters on it.
                            iActivityId = Convert.ToInt16(dr["iActivityId"]);
                        }
                        catch
                        {
                            iActivityId = 0;
                        }

                        // Quantity and activity item id are read only for rows with a worker;
                        // otherwise both are zeroed.
                        if (iWorkerId > 0)
                        {

                            try
                            {
                                iActivityQty = Convert.ToInt16(dr["iActivityQty"]);
                            }
                            catch
                            {
                                iActivityQty = 0;
                            }

                            try
                            {
                                iActivityItemId = Convert.ToInt16(dr["iActivityItemId"]);
                            }
                            catch
                            {
                                iActivityItemId = 0;
                            }
                        }
                        else
                        {
                            iActivityQty = iActivityItemId = 0;
                        }

                    }

                    // Each row's Table goes under the current Level2; the first row always opens
                    // one in both modes, so elmntLine2 is set by the time this runs.
                    elmntNode = xml.CreateElement("Table");
                    elmntLine2.AppendChild(elmntNode);

                    elmntData = xml.CreateElement("iItemId");
                    txtData = xml.CreateTextNode(dr["iItemId"].ToString());
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);

                    // Parsed before being written, so a non-numeric status throws and ends the
                    // walk; its value decides below whether the row counts toward totals.
                    var iLineStatus = Convert.ToInt16(dr["iLineStatus"]);
                    elmntData = xml.CreateElement("iLineStatus");
                    txtData = xml.CreateTextNode(dr["iLineStatus"].ToString());
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);



                    dtLineStart = Convert.ToDateTime(dr["dtStart"]);

                    // When grouped by date the Day already carries the date, so only ungrouped
                    // rows get their own dtStart.
                    if (!bGoupByDate)
                    {
                        elmntData = xml.CreateElement("dtStart");
                        txtData = xml.CreateTextNode(dtLineStart.ToShortDateString());
                        elmntData.AppendChild(txtData);
                        elmntNode.AppendChild(elmntData);
                    }
                      elmntData = xml.CreateElement("tmStart");

                    // Hour is unpadded and minutes get a leading zero, giving e.g. 9:05 or 14:30.
                    txtData = xml.CreateTextNode(dtLineStart.Hour.ToString() + ":" + (dtLineStart.Minute.ToString().Length == 1 ? "0" : "") + dtLineStart.Minute.ToString());
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);

                    dtLineStart = Convert.ToDateTime(dr["dtEnd"]);
                    elmntData = xml.CreateElement("tmEnd");
                    txtData = xml.CreateTextNode(dtLineStart.Hour.ToString() + ":" + (dtLineStart.Minute.ToString().Length == 1 ? "0" : "") + dtLineStart.Minute.ToString());
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);

                    elmntData = xml.CreateElement("iDuration");

                    // Span from dtStart to dtEnd, written as fractional hours: 90 minutes gives
                    // 1.5.
                    var dspn = Convert.ToDateTime(dr["dtEnd"]) - Convert.ToDateTime(dr["dtStart"]);

                    // Only rows with a positive status add to the group totals, but every row
                    // still shows its own duration.
                    if (iLineStatus > 0)
                    {
                        dDuration += dspn.TotalHours;
                        // Hours is only the hour component of the span, so a span of a day or more
                        // adds fewer hours here than TotalHours adds to dDuration.
                        iDuration_Hours += dspn.Hours;
                        iDuration_Minutes += dspn.Minutes;

                        // Minutes were below 60 before adding at most 59, so one carry is enough:
                        // 50 + 25 = 75 becomes one more hour and 15 minutes.
                        if (iDuration_Minutes >= 60)
                        {
                            iDuration_Hours++;
                            iDuration_Minutes = iDuration_Minutes - 60;
                        }

                    }

                    txtData = xml.CreateTextNode(dspn.TotalHours.ToString());
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);

                    // Each row shows whichever of attendant or activity is not already the Level2
                    // heading.
                    if (ByActivity0_ByAttendant1 == 0)
                    {
                        elmntData = xml.CreateElement("sAttendantName");
                        txtData = xml.CreateTextNode(dr["sAttendantName"].ToString());
                        elmntData.AppendChild(txtData);
                        elmntNode.AppendChild(elmntData);
                    }
                    else
                    {
                        elmntData = xml.CreateElement("sActivityDesc");
                        txtData = xml.CreateTextNode(dr["sActivityDesc"].ToString());
                        elmntData.AppendChild(txtData);
                        elmntNode.AppendChild(elmntData);
                    }


                    elmntData = xml.CreateElement("sTreatDesc");
                    txtData = xml.CreateTextNode(dr["sTreatDesc"].ToString());
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);

                    elmntData = xml.CreateElement("sExtraDesc");
                    txtData = xml.CreateTextNode(dr["sExtraDesc"].ToString());
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);

                    elmntData = xml.CreateElement("iQty");
                    txtData = xml.CreateTextNode(dr["iQty"].ToString());
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);

                    string sGuestName = "";

                    try
                    {
                        // Read inside try, so a result without this column leaves the guest name
                        // empty.
                        sGuestName = dr["sGuestName"].ToString();
                    }
                    catch { }



                    var sClientName = dr["sClientName"].ToString();
                    int iClientId = Convert.ToInt32(dr["iClientId"]);


                    // The displayed name comes from the client lookup under the item's parent id
                    // and replaces the name from the row.
                    var o_client = _DBInterface.ClientLight(o_itm.iParentItemId, iClientId);

                    sClientName = o_client.sFullName;

                    var sTel1 = o_client.sTel1;

                    // A guest name leads, with the client in brackets, e.g. 'Guest, (Client)'.
                    if (!string.IsNullOrEmpty(sGuestName))
                    {
                        sClientName = sGuestName + ", (" + sClientName + ")";
                    }

                    elmntData = xml.CreateElement("sClientName");
                    txtData = xml.CreateTextNode(sClientName);
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);

                    elmntData = xml.CreateElement("sTel");
                    // The phone number is written from the row, not from the looked-up client.
                    txtData = xml.CreateTextNode(dr["sTel"].ToString());
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);

                    elmntData = xml.CreateElement("sRemark");
                    txtData = xml.CreateTextNode(dr["sRemark"].ToString());
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);


                    // Only true in attendant mode with a real worker: in activity mode iWorkerId
                    // stays -1 for the whole walk, so the worker dictionary stays empty and no
                    // second attendant is written.
                    if (iWorkerId > 0)
                    {
                        // Each worker is fetched once per run and then kept by id.
                        if (!lstWorkers.Keys.Contains(iWorkerId))
                        {
                            lstWorkers.Add(iWorkerId, _DBInterface.ServiceWorkers(iItemId, iWorkerId));
                        }

                        // For a quantity above 1 the second attendant is the lowest active worker
                        // id on the same item, line and activity, other than this row's worker.
                        if (iActivityQty > 1)
                        {
                            int iLineId = Convert.ToInt32(dr["iAddsLineId"]);
                            short iLineItemId = Convert.ToInt16(dr["iItemId"]);

                            sQry = "select min(iWorkerId) from Activities where iItemId = " + iLineItemId.ToString() + " and iAddsLineId = " + iLineId.ToString() + " and iActivityId = " + iActivityId.ToString() + " and iWorkerId <> " + iWorkerId.ToString() + " AND iStatus = 1";

                            iSecondAttendantId = mdb.ExecuteIntScalar(sQry);

                            if (iSecondAttendantId > 0)
                            {
                                // The name is looked up under the activity's item id, which can
                                // differ from the row's item id used in the query above; a failed
                                // lookup leaves an empty name, but the element is still written.
                                sQry = "select sName from ServiceWorkers where iItemId = " + iActivityItemId.ToString() + " and iWorkerId = " + iSecondAttendantId.ToString();
                                string sWorkerName = "";

                                try
                                {
                                    sWorkerName = mdb.ExecuteScaler(sQry);
                                }
                                catch { }

                                elmntData = xml.CreateElement("sSecondAttendantName");
                                txtData = xml.CreateTextNode(sWorkerName.ToString());
                                elmntData.AppendChild(txtData);
                                elmntNode.AppendChild(elmntData);
                            }
                        }
                        else if (iActivityQty == 1)
                        {
                            int iLineId = Convert.ToInt32(dr["iAddsLineId"]);
                            short iLineItemId = Convert.ToInt16(dr["iItemId"]);

                            sQry = "select min(iWorkerId) from Activities where iItemId = " + iLineItemId.ToString() + " and iAddsLineId = " + iLineId.ToString() + " and iWorkerId <> " + iWorkerId.ToString() + " AND iStatus = 1";
                            dtLineStart = Convert.ToDateTime(dr["dtStart"]);
                            // Seconds are written as 00, so the match is on the start time
                            // truncated to the minute.
                            sQry += " and dtStart = '" + dtLineStart.ToString("yyyy-MM-dd HH:mm:00") + "'";

                            iSecondAttendantId = mdb.ExecuteIntScalar(sQry);
                            if (iSecondAttendantId > 0)
                            {
                                sQry = "select sName from ServiceWorkers where iItemId = " + iActivityItemId.ToString() + " and iWorkerId = " + iSecondAttendantId.ToString();
                                string sWorkerName = "";

                                try
                                {
                                    sWorkerName = mdb.ExecuteScaler(sQry);
                                }
                                catch { }

                                elmntData = xml.CreateElement("sSecondAttendantName");
                                txtData = xml.CreateTextNode(sWorkerName.ToString());
                                elmntData.AppendChild(txtData);
                                elmntNode.AppendChild(elmntData);
                            }
                        }
                    }

                    // Parity of the row's position in the sorted view, counted across all groups:
                    // rows 0, 2 and 4 get 1, rows 1, 3 and 5 get 0.
                    Math.DivRem(iRow, 2, out int iRest);
                    bool bIsEven = iRest == 0;
                    elmntData = xml.CreateElement("bIsEven");
                    txtData = xml.CreateTextNode(bIsEven ? "1" : "0");
                    elmntData.AppendChild(txtData);
                    elmntNode.AppendChild(elmntData);

                }
                catch (Exception)
                {
                    bForceExit = true;
                }
            }

            // The last open group never sees a key change, so its totals are written here; after
            // an aborted walk this covers only the rows added before the failure.
            if (elmntLine2 != null)
            {
                elmntData = xml.CreateElement("dTotalDuration");
                txtData = xml.CreateTextNode(dDuration.ToString());
                elmntData.AppendChild(txtData);
                elmntLine2.AppendChild(elmntData);


                elmntData = xml.CreateElement("sTotalDuration");
                txtData = xml.CreateTextNode(iDuration_Hours.ToString() + ":" + iDuration_Minutes.ToString());
                elmntData.AppendChild(txtData);
                elmntLine2.AppendChild(elmntData);

                elmntData = xml.CreateElement("sTotalDuration_Minutes");
                txtData = xml.CreateTextNode((iDuration_Hours * 60 + iDuration_Minutes).ToString());
                elmntData.AppendChild(txtData);
                elmntLine2.AppendChild(elmntData);
            }


            // The XML goes back through sXml, and the return value says whether the walk was cut
            // short.
            sXml = xml.OuterXml;
            return bForceExit;
        }



        /// <summary>
        /// Serializes precomputed occupancy lines, a summed Total section and the weekday and hour
        /// breakdowns into one XML string.
        /// </summary>
        public static string xmlRptActvOcc(bool bHeadOffice, BCDBInterface _DBInterface, CMdb mdb, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang, List<GalvaRix.Reports.CRptActvOcc_Line> Lines, string sRptName_WeekDays, List<GalvaRix.Reports.CKeyDescValue> ByWeekDaysLines, string sRptName_ByHour, List<GalvaRix.Reports.CKeyDescValue> ByHourLines, string sTmpDir)
        {
            XmlDocument xml = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = xml.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement elmntNode = null;
            XmlElement elmntLine;
            XmlElement elmntData = null;
            XmlText txtData;

            XmlElement root = xml.CreateElement("root");
            // As above, the declaration lands ahead of root because the document is empty when it
            // is inserted.
            xml.InsertBefore(xmldecl, xml.DocumentElement);

            xml.AppendChild(root);

            elmntData = xml.CreateElement("sRptName");
            txtData = xml.CreateTextNode(sRptName);
            elmntData.AppendChild(txtData);
            root.AppendChild(elmntData);

            elmntData = xml.CreateElement("dtNow");
            txtData = xml.CreateTextNode(dt.Now().ToShortTimeString() + " " + dt.Now().ToShortDateString());
            elmntData.AppendChild(txtData);
            root.AppendChild(elmntData);

            elmntData = xml.CreateElement("iLang");
            txtData = xml.CreateTextNode(((int)eLang).ToString());
            elmntData.AppendChild(txtData);
            root.AppendChild(elmntData);


            elmntNode = xml.CreateElement("Table");
            root.AppendChild(elmntNode);

            // Totals summed over all lines for the Total section.
            int i100Percent_Minutes = 0, iActual_Minutes = 0, iQty = 0;

            // Lines are written in the order given; no sorting is done here.
            foreach (GalvaRix.Reports.CRptActvOcc_Line o_line in Lines)
            {
                elmntLine = xml.CreateElement("Line");
                elmntNode.AppendChild(elmntLine);

                elmntData = xml.CreateElement("iActivityId");
                txtData = xml.CreateTextNode(o_line.iActivityId.ToString());
                elmntData.AppendChild(txtData);
                elmntLine.AppendChild(elmntData);

                elmntData = xml.CreateElement("iQty");
                txtData = xml.CreateTextNode(o_line.iQty.ToString());
                elmntData.AppendChild(txtData);
                elmntLine.AppendChild(elmntData);

                elmntData = xml.CreateElement("sActivityDesc");
                txtData = xml.CreateTextNode(o_line.sActivityDesc.ToString());
                elmntData.AppendChild(txtData);
                elmntLine.AppendChild(elmntData);


                elmntData = xml.CreateElement("i100Percent_Minutes");
                txtData = xml.CreateTextNode(o_line.i100Percent_Minutes.ToString());
                elmntData.AppendChild(txtData);
                elmntLine.AppendChild(elmntData);

                elmntData = xml.CreateElement("iActual_Minutes");
                txtData = xml.CreateTextNode(o_line.iActual_Minutes.ToString());
                elmntData.AppendChild(txtData);
                elmntLine.AppendChild(elmntData);

                elmntData = xml.CreateElement("cOccPercent");
                // N2 follows the current culture: two decimals with group separators, e.g. 1234.5
                // gives 1,234.50 under en-US.
                txtData = xml.CreateTextNode(o_line.cOccPercent.ToString("N2"));
                elmntData.AppendChild(txtData);
                elmntLine.AppendChild(elmntData);

                i100Percent_Minutes += o_line.i100Percent_Minutes;
                iActual_Minutes += o_line.iActual_Minutes;
                iQty += o_line.iQty;

            }


            // Total holds a single Line with the sums; its children come in a different order from
            // the detail lines.
            elmntNode = xml.CreateElement("Total");
            root.AppendChild(elmntNode);

            elmntLine = xml.CreateElement("Line");
            elmntNode.AppendChild(elmntLine);

            elmntData = xml.CreateElement("i100Percent_Minutes");
            txtData = xml.CreateTextNode(i100Percent_Minutes.ToString());
            elmntData.AppendChild(txtData);
            elmntLine.AppendChild(elmntData);

            elmntData = xml.CreateElement("iQty");
            txtData = xml.CreateTextNode(iQty.ToString());
            elmntData.AppendChild(txtData);
            elmntLine.AppendChild(elmntData);

            elmntData = xml.CreateElement("iActual_Minutes");
            txtData = xml.CreateTextNode(iActual_Minutes.ToString());
            elmntData.AppendChild(txtData);
            elmntLine.AppendChild(elmntData);

            elmntData = xml.CreateElement("cOccPercent");
            {
                // The overall percentage is recomputed from the summed minutes rather than
                // averaged from line percentages: 90 actual out of 120 gives 75.00. Decimal
                // division avoids integer truncation, and when the full-occupancy minutes sum to 0
                // the value written is 1.
                txtData = xml.CreateTextNode((i100Percent_Minutes == 0 ? 1 : 100 * (Convert.ToDecimal(iActual_Minutes) / Convert.ToDecimal(i100Percent_Minutes))).ToString("N2"));
                elmntData.AppendChild(txtData);
                elmntLine.AppendChild(elmntData);

                elmntData = xml.CreateElement("sRptName_WeekDays");
                txtData = xml.CreateTextNode(sRptName_WeekDays);
                elmntData.AppendChild(txtData);
                root.AppendChild(elmntData);


                elmntNode = xml.CreateElement("ByWeekDays_Table");
                root.AppendChild(elmntNode);

                // Each breakdown line writes its description and value; the two tables differ only
                // in element names.
                foreach (GalvaRix.Reports.CKeyDescValue l in ByWeekDaysLines)
                {
                    elmntLine = xml.CreateElement("Line");
                    elmntNode.AppendChild(elmntLine);

                    elmntData = xml.CreateElement("sWeekDay");
                    txtData = xml.CreateTextNode(l.sPKDesc.ToString());
                    elmntData.AppendChild(txtData);
                    elmntLine.AppendChild(elmntData);

                    elmntData = xml.CreateElement("iValue");
                    txtData = xml.CreateTextNode(l.iValue.ToString());
                    elmntData.AppendChild(txtData);
                    elmntLine.AppendChild(elmntData);
                }

                elmntData = xml.CreateElement("sRptName_ByHour");
                txtData = xml.CreateTextNode(sRptName_ByHour);
                elmntData.AppendChild(txtData);
                root.AppendChild(elmntData);

                elmntNode = xml.CreateElement("ByHour_Table");
                root.AppendChild(elmntNode);

                foreach (GalvaRix.Reports.CKeyDescValue l in ByHourLines)
                {
                    elmntLine = xml.CreateElement("Line");
                    elmntNode.AppendChild(elmntLine);

                    elmntData = xml.CreateElement("sHour");
                    txtData = xml.CreateTextNode(l.sPKDesc.ToString());
                    elmntData.AppendChild(txtData);
                    elmntLine.AppendChild(elmntData);

                    elmntData = xml.CreateElement("iValue");
                    txtData = xml.CreateTextNode(l.iValue.ToString());
                    elmntData.AppendChild(txtData);
                    elmntLine.AppendChild(elmntData);
                }

                // OuterXml of the document includes the XML declaration ahead of root.
                return xml.OuterXml;
            }
        }
    }
}
