/*
 * Builds two reports from the database: an XML string describing one day, and a DataSet of inquiry
 * status lines for a date range. The daily report first reads the saved column choice, which
 * decides which sections go into the XML. It then runs the reservation query, fills client names
 * into its rows, and walks those rows in order to nest rooms, extras and notices under each order.
 * After that it appends check-out, stay, notice, maintenance, remark and vacancy sections. Most
 * SQL comes from named query texts split on '~' and filled by plain string replacement of
 * @-placeholders. The inquiry report runs one list query, then per row further lookups for
 * history, status, reason and clerk, and copies the results into a fixed six-column table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EldeTro;
using EZdb;
using GalvaRix;
using System.Data;
using EZMisc;

namespace MidaLia
{
 public static partial class CLocalMdb
    {

    /// <summary>
    /// Returns the whole report as one XML string under a root element, or an empty string when any
    /// step throws. bHeadOffice and iItemId feed the reservation, notice and check-out queries. The
    /// column choice, the daily-services query, maintenance, remark and vacancy sections read the
    /// item and flags from _Token instead.
    /// </summary>
    public static string xmlDailyReport(CInfoToken _Token,CMdb _mdb, bool bHeadOffice, short iItemId, DateTime dtDate)
    {
        // i holds the current row's order id and iOrderIdPrev the previous row's; comparing them
        // decides when an order's Table element opens and closes.
        int                 i               = 0, iOrderIdPrev = 0;
        // s keeps the current row's line type, which is later passed as @iOrderType to the
        // per-order notices query.
        short               s               = 0;
        int                 t = 0;
        // x is never reassigned, so 0 is what reaches the check-out and stay queries as the branch
        // id.
        short               x               = 0;
        DataSet             ds;
        DataRow             dr;
        string              sql,sql1;
        System.Text.StringBuilder sb;
        DataSet             dsAdds;

        // One interface object is shared by the statistics call and the client fills in the
        // daily-services section.
        BCDBInterface       dbi = new EZdb.CDBInterface(_mdb);
        MyClasses.CRptCols ar = new MyClasses.CRptCols();

            try
            {
            // Keeps the connection open across the many queries below. The finally block turns
            // this off again whether the method returns normally or through the catch.
            _mdb.bKeepConnOpen = true;
            // The column choice is stored per item under the key "DailyRpt_Edt". When nothing is
            // stored, the default columns for that key are taken from the selection form class.
            var sSavedCols = _mdb.GetParamLong(_Token.iItemId, "DailyRpt_Edt");
            if (sSavedCols == null) sSavedCols = "";
            if (sSavedCols.Length > 0)
            {
                ar = new MyClasses.CRptCols();
                // If the saved text does not parse, ar becomes null, the ContainsKey calls below
                // throw, and the method ends in the catch with an empty string.
                try { ar.FromString(sSavedCols); }
                catch { ar = null; }
            }
            else
            {
                MidaLia.Forms.ColsSelection cs = new Forms.ColsSelection(_Token, _mdb,"DailyRpt_Edt");
               ar = cs.GetDefaultCols("DailyRpt_Edt");
            }
            // Each section flag is true only when its exact key is among the chosen columns.
            bool Show_PeopleOnSite = ar.lstColls.ContainsKey("iPeopleOnSite");
            bool Show_DailyServicies = ar.lstColls.ContainsKey("iDailyServicies");
            bool Show_CheckInToday = ar.lstColls.ContainsKey("iCheckInToday");
            bool Show_Checkout = ar.lstColls.ContainsKey("iCheckout today");
            bool Show_OnStay = ar.lstColls.ContainsKey("iStay");
            bool Show_FreeRooms = ar.lstColls.ContainsKey("iFreeRooms");
            bool Show_NoticesForToday = ar.lstColls.ContainsKey("iNoticesForToday");
            bool Show_RoomMaintenance = ar.lstColls.ContainsKey("iRoomMaintenance");
            bool Show_Remark = ar.lstColls.ContainsKey("iRemark");

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.CreateXmlDeclaration("1.0", "utf-8", null);
            sql = _mdb.SQLQuery("ReservationList");
            // Removing both markers uncomments the SQL that sits between them, so the report
            // variant of the query runs.
            sql = sql.Replace("/*For_RptDaily", "");
            sql = sql.Replace("For_RptDaily*/", "");
            // @bHeadOfficeStation must be replaced before @bHeadOffice because the shorter name is
            // a prefix of the longer one. The other order would leave "1Station" or "0Station" in
            // the text.
            sql = sql.Replace("@bHeadOfficeStation", (bHeadOffice ? "1" : "0"));
            sql = sql.Replace("@bHeadOffice", (bHeadOffice ? "1" : "0"));
            // Only the third '~'-separated segment is kept, after the marker and flag replacements
            // have been applied to the full text.
            sql = sql.Split(new char[] { Convert.ToChar("~") })[2];
            sql = sql.Replace("@iItemId", iItemId.ToString());
            sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
            // @dtToday takes the machine's current date, independent of the requested dtDate.
            sql = sql.Replace("@dtToday", DateTime.Now.ToString("yyyy-MM-dd"));
            ds = _mdb.ds(sql);
            if (ds != null && ds.Tables.Count > 0)
            {
                // Writes client names into the result rows in place, so the CheckIn loop below can
                // read sClientFullName, sClientTel and sPayFullName from the same rows.
                foreach (DataRow dr1 in ds.Tables[0].Rows)
                {
                    var iItemId1 = Convert.ToInt16(dr1["iItemId"]);
                    var iClientId = Convert.ToInt32(dr1["iRoomClientId"]);
                    var iClientId1 = Convert.ToInt32(dr1["iOClientId"]);
                    // The room client wins when positive, otherwise the order client is used; for
                    // example, iRoomClientId 0 and iOClientId 42 give 42.
                    var iClientId2 = iClientId > 0 ? iClientId : iClientId1;
                    CClientLight c = null;
                    // A new light client object is built per row under the parent of the row's own
                    // item. Its iClientId is set before the name and phone are read.
                    c = new CClientLight(_Token.GetItem(iItemId1).iParentItemId, new EZdb.CDBInterface(_mdb));
                    c.iClientId = iClientId2;
                    dr1["sClientFullName"] = c.sFullName;
                    dr1["sClientTel"] = c.sTel1;
                    var iPayClientId = Convert.ToInt32(dr1["iPayClientId"]);
                    // The payer name is overwritten only for a positive payer id; otherwise the
                    // row keeps whatever the query returned.
                    if (iPayClientId > 0)
                    {
                        c = new CClientLight(_Token.GetItem(iItemId1).iParentItemId, new EZdb.CDBInterface(_mdb));
                        c.iClientId = iPayClientId;
                        dr1["sPayFullName"] = c.sFullName;
                    }
                }
            }

            // sql1 keeps the full notices text. Its third segment is used per order in the CheckIn
            // loop, and its first and second segments feed the Notices section.
            sql1 = _mdb.SQLQuery("NoticesLst");
            sql1 = sql1.Replace("@bHeadOffice", (bHeadOffice ? "1" : "0"));
            sql1 = sql1.Replace("@iItemId", iItemId.ToString());
            sb = new StringBuilder();

            sb.Append("<root>");
            // This element is written only when true; no element is written for false.
            if(bHeadOffice)
            sb.Append("<bHeadOffice>1</bHeadOffice>");
            sb.Append("<iLang>" + Convert.ToInt16(_Token.eLang).ToString() + "</iLang>");
            sb.Append("<dtDate>" + dtDate.ToShortDateString() + "</dtDate>");

            // All nine flags are written as 1 or 0 even when a section's data is left out below.
            sb.Append("<bShow_PeopleOnSite>" + (Show_PeopleOnSite   ? "1" : "0") + "</bShow_PeopleOnSite>");
            sb.Append("<bShow_DailyServicies>" + (Show_DailyServicies ? "1" : "0") + "</bShow_DailyServicies>");
             sb.Append("<bShow_CheckInToday>" + (Show_CheckInToday  ? "1" : "0") + "</bShow_CheckInToday>");
            sb.Append("<bShow_Checkout>" + (Show_Checkout      ? "1" : "0") + "</bShow_Checkout>");
            sb.Append("<bShow_OnStay>" + (Show_OnStay        ? "1" : "0") + "</bShow_OnStay>");
            sb.Append("<bShow_FreeRooms>" + (Show_FreeRooms     ? "1" : "0") + "</bShow_FreeRooms>");
            sb.Append("<bShow_NoticesForToday>" + (Show_NoticesForToday ? "1" : "0") + "</bShow_NoticesForToday>");
            sb.Append("<bShow_RoomMaintenance>" + (Show_RoomMaintenance ? "1" : "0") + "</bShow_RoomMaintenance>");
            sb.Append("<bShow_Remark>" + (Show_Remark? "1" : "0") + "</bShow_Remark>");

            // The daily-services rows come from the statistics object rather than SQL text, and
            // are reshaped into a fresh table before being serialized.
            if (Show_DailyServicies)
            {
                var sr = new CStat2(dbi, _Token.eLang);
                var held = cStat2_ReportType_e.ExpecteToday_EPP;
                bool Only_UnPosted = true;
                bool bStayOvers_Only = false;
                bool bPayed_Only = false;
                bool bClosed_Only = false;
                var dic_Clients= new Dictionary<int, EZdb.CClient>();
                // Requests a one-day window from dtDate to the next day for the token's item and
                // branch.
                var op = sr.dsIncomeDetails(eFillSource_t.Adds, _Token.iItemId, _Token.iItemBranchId, "", dtDate, dtDate.AddDays(1), held, bStayOvers_Only, Only_UnPosted, bPayed_Only, bClosed_Only, 0, (short)-99);

                EZdb.CClient cAdds;
                DataSet dsAdds1 = new DataSet();
                DataTable dt1 = new DataTable("Table");
                dsAdds1.Tables.Add(dt1);
                dt1.Columns.Add("iItemId",typeof(short));
                dt1.Columns.Add("iExtraId",typeof(short));
                dt1.Columns.Add("iSubItemId",typeof(int));
                dt1.Columns.Add("iRoomId", typeof(short));
                dt1.Columns.Add("iClientId", typeof(int));
                dt1.Columns.Add("sSubItemName", typeof(string));
                dt1.Columns.Add("sClientFullName", typeof(string));
                dt1.Columns.Add("sAdds", typeof(string));
                dt1.Columns.Add("iQty_Adults", typeof(double));
                dt1.Columns.Add("iQty_Childs", typeof(double));
                dt1.Columns.Add("iOrderId", typeof(int));
                dt1.Columns.Add("sAddsRemark", typeof(string));

                // Copies selected columns into the new table, splitting quantity into adults and
                // children and resolving each client's name.
                foreach (DataRow dr1 in op.Tables[0].Rows)
                {
                    var dr2 = dt1.NewRow();
                    dr2["iItemId"] = dr1["iItemId"];
                    dr2["iOrderId"] = dr1["iOrderId"];
                    dr2["iExtraId"] = dr1["iExtraId"];
                    dr2["iSubItemId"] = dr1["iSubItemId"];
                    dr2["iClientId"] = dr1["iClientId"];
                    dr2["iRoomId"] = dr1["iRoomId"];
                    // Adults are the total minus children; for example, iQty 5 with iQty_Childs 2
                    // gives 3 adults and 2 children.
                    var qty = Convert.ToInt32(dr1["iQty"]);
                    var qty1 = Convert.ToInt32(dr1["iQty_Childs"]);
                    dr2["iQty_Adults"] = (qty - qty1);
                    dr2["iQty_Childs"] = qty1;
                    dr2["sAdds"] = dr1["sDeptDesc"];
                    dr2["sAddsRemark"] = dr1["sAddsRemark"];
                    var iClientId = Convert.ToInt32(dr1["iClientId"]);
                    // The dictionary caches filled clients by id, so each client is loaded once
                    // per report even if it appears on many rows.
                    if (dic_Clients.ContainsKey(iClientId))
                        cAdds =dic_Clients[iClientId];
                    else
                    {
                        cAdds = new EZdb.CClient(_mdb);
                        cAdds.Fill(dbi, iItemId, iClientId);
                        dic_Clients.Add(iClientId, cAdds);
                    }
                    // If reading the name throws, the row is still added with no client name.
                    try
                    {
                        dr2["sClientFullName"] = cAdds.sFullName;
                    }
                    catch { }
                    // Rows are added only after all columns are set, so a throw earlier in the
                    // loop leaves that row out and falls to the outer catch.
                    dt1.Rows.Add(dr2);
                }

                try
                {
                    // Builds a sub-item id to name map, then fills names for rows with a positive
                    // sub-item id. A duplicate id or a missing key throws, which the empty catch
                    // swallows, leaving the remaining names unset.
                    DataSet dsSubItems = _mdb.dsSubItemList(bHeadOffice,iItemId);
                    Dictionary<int, string> dicSubItems = new Dictionary<int, string>();
                    foreach (DataRow dr1 in dsSubItems.Tables[0].Rows)
                    {
                        dicSubItems.Add(Convert.ToInt32(dr1["iSubItemId"]), dr1["sName"].ToString());
                    }
                    foreach (DataRow dr2 in dsAdds1.Tables[0].Rows)
                    {
                        if (Convert.ToInt32(dr2["iSubItemId"]) > 0)
                            dr2["sSubItemName"] = dicSubItems[Convert.ToInt32(dr2["iSubItemId"])];
                    }
                }
                catch { }
                // GetXml names its root after the DataSet, which is renamed here so the section
                // element is DailyServicies with one Table element per row.
                sb.Append(dsAdds1.GetXml().Replace("NewDataSet", "DailyServicies"));
            }
            // iItemId is overwritten with each row's item inside the loop, so the requested value
            // is saved here and restored after the loop for the later sections.
            short iItemIdRequested = iItemId;
            sb.Append("<CheckIn>");
            if (ds != null)
            {
                // The loop re-checks that the table exists and has rows on every pass; with no
                // rows, nothing is written between the CheckIn tags.
                for (int ia1=0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ia1 < ds.Tables[0].Rows.Count; ia1++ )
                {
                    dr = ds.Tables[0].Rows[ia1];
                    // Later per-row queries use the row's own item, which can differ from the
                    // requested one.
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    i = Convert.ToInt32(dr["iOrderId"]);
                    s = Convert.ToInt16(dr["iLineType"]);

                    // Rows are expected sorted by order. For orders 7, 7, 8: the first row opens a
                    // Table for 7, the second only adds a room, and the third closes 7 and opens
                    // 8; the loop's end closes 8.
                    if (i != iOrderIdPrev)
                    {
                        if (iOrderIdPrev != 0)
                            sb.Append("</Table>");
                        // A row with order id 0 closes any open Table but opens none, and the
                        // block below is skipped for it.
                        if (i != 0)
                        {
                            sb.Append("<Table>");
                            sb.Append("<iItemId>" + dr["iItemId"].ToString() + "</iItemId>");
                            sb.Append("<iOrderId>" + dr["iOrderId"].ToString() + "</iOrderId>");
                            sb.Append("<iLineType>" + dr["iLineType"].ToString() + "</iLineType>");
                            sb.Append("<iCheckInOut>" + dr["iCheckInOut"].ToString() + "</iCheckInOut>");
                            sb.Append("<iClientId>" + dr["iUserId"].ToString() + "</iClientId>");
                            sb.Append("<sClientFullName>" + EldeTro.CStr.ParseXmlCompitible(dr["sClientFullName"].ToString()) + "</sClientFullName>");
                            sb.Append("<sClientTel>" + dr["sClientTel"].ToString().Replace("&", "&amp;") + "</sClientTel>");
                            sb.Append("<bRemark>" + (dr["sRemark"].ToString().Length > 0 ? "1" : "0") + "</bRemark>");
                            sb.Append("<sResRemark>" + EldeTro.CStr.ParseXmlCompitible(dr["sRemark"].ToString()) + "</sResRemark>");
                            sb.Append("<bPrivateRemark>" + (dr["sPrivateRemark"].ToString().Length > 0 ? "1" : "0") + "</bPrivateRemark>");
                            sb.Append("<sPrivateRemark>" + EldeTro.CStr.ParseXmlCompitible(dr["sPrivateRemark"].ToString()) + "</sPrivateRemark>");
                            sb.Append("<iPayClientId>" + dr["iPayClientId"].ToString() + "</iPayClientId>");
                            sb.Append("<sPayFullName>" + EldeTro.CStr.ParseXmlCompitible(dr["sPayFullName"].ToString()) + "</sPayFullName>");
                        }
                    }

                    // The per-row queries below interpolate the row's numbers straight into the
                    // SQL text.
                    if (i != 0)
                    {
                        t = Convert.ToInt32(dr["iResLineId"]);
                        if (t != 99)
                        {
                            sb.Append("<Room>");
                            sb.Append("<iSubItemId>" + dr["iSubItemId"].ToString() + "</iSubItemId>");
                            sb.Append("<sSubItemName>" + EldeTro.CStr.ParseXmlCompitible(dr["sSubItemName"].ToString()) + "</sSubItemName>");
                            sb.Append("<sRoomName>" + EldeTro.CStr.ParseXmlCompitible(dr["sRoomName"].ToString()) + "</sRoomName>");
                            sb.Append("<iRoomClientId>" + dr["iRoomClientId"].ToString() + "</iRoomClientId>");
                            sb.Append("<sClientFullName>" + EldeTro.CStr.ParseXmlCompitible(dr["sUserName"].ToString()) + "</sClientFullName>");
                            sb.Append("<iAdults>" + dr["iAdults"].ToString() + "</iAdults>");
                            sb.Append("<iChilds>" + dr["iChilds"].ToString() + "</iChilds>");
                            sb.Append("<iInfants>" + dr["iInfants"].ToString() + "</iInfants>");
                            sb.Append("<sRemark>" + EldeTro.CStr.ParseXmlCompitible(dr["sRoomRemark"].ToString()) + " " + EldeTro.CStr.ParseXmlCompitible(dr["sOperationRemark"].ToString()) + "</sRemark>");
                            sb.Append("<iNights>" + dr["iNights"].ToString() + "</iNights>");
                            sb.Append("<iNight>" + dr["iNight"].ToString() + "</iNight>");


                            // Fetches active adds for this room line only. A null adult quantity
                            // falls back to iQty, a null child quantity becomes 0, and a null
                            // remark becomes empty.
                            sql = "SELECT A.iLineId, A.iExtraId, A.sAdds, case when A.iQty_Adult is null then A.iQty else A.iQty_Adult end as iQty1, case when A.iQty_Child is null then 0 else A.iQty_Child end as iChildsQty, case when A.sRemark is null then '' else A.sRemark end as sRemark, ";
                            // An add dated with the placeholder base date shows the order's start
                            // date instead. Style 103 renders dates as dd/mm/yyyy.
                            sql += " case when A.dtValue = '2000-01-01' then convert(nvarchar(30), O.dtStart, 103) else convert(nvarchar(30), A.dtValue, 103) end as dtValue";
                            sql += " FROM Adds as A inner join Orders as O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType";
                            sql += " WHERE A.iItemId = @iItemId AND A.iLineType = 0 AND A.iOrderId = @iOrderId AND A.iResLineId = @iResLineId AND A.iLineStatus = 1";
                            sql = sql.Replace("@iItemId", iItemId.ToString());
                            sql = sql.Replace("@iOrderId", i.ToString());
                            sql = sql.Replace("@iResLineId", t.ToString());
                            dsAdds = _mdb.ds(sql);
                            // The count is written even when zero, before the optional Adds
                            // element.
                            sb.Append("<iAdds>" + dsAdds.Tables[0].Rows.Count.ToString() + "</iAdds>");
                            if (dsAdds != null && dsAdds.Tables.Count > 0 && dsAdds.Tables[0].Rows.Count > 0)
                            {
                                sb.Append("<Adds>");
                                for (int ia = 0; ia < dsAdds.Tables[0].Rows.Count; ia++)
                                {
                                    dr = dsAdds.Tables[0].Rows[ia];
                                    sb.Append("<Add>");
                                    sb.Append("<iLineId>" + dr["iLineId"].ToString() + "</iLineId>");
                                    int iExtraId = Convert.ToInt32(dr["iExtraId"]);
                                    // The shown description comes from the token's cached price
                                    // list for the item and extra, not from the sAdds column.
                                    var bxExtrasPriceList = _Token.Cache.ItemExtrasPriceList.Get(iItemId,iExtraId);
                                    var sDesc = bxExtrasPriceList.sDesc;
                                    // For a timed extra whose sAdds holds a '~' range, the range
                                    // is appended in brackets with a dash; for example,
                                    // description X with "a~b" becomes "X (a-b)".
                                    if (bxExtrasPriceList.bTiming && dr["sAdds"].ToString().Contains("~"))
                                    {
                                        sDesc = string.Format("{0} ({1})", sDesc, dr["sAdds"].ToString().Replace("~", "-"));
                                    }
                                    sb.Append("<sAdds>" + EldeTro.CStr.ParseXmlCompitible(sDesc) + "</sAdds>");
                                    sb.Append("<iQty>" + dr["iQty1"].ToString() + "</iQty>");
                                    sb.Append("<iChildsQty>" + dr["iChildsQty"].ToString() + "</iChildsQty>");
                                    sb.Append("<sRemark>" + EldeTro.CStr.ParseXmlCompitible(dr["sRemark"].ToString()) + "</sRemark>");
                                    sb.Append("<dtValue>" + dr["dtValue"].ToString() + "</dtValue>");
                                    sb.Append("</Add>");
                                }
                                sb.Append("</Adds>");
                            }
                            sb.Append("</Room>");
                        }

                        // iOrderIdPrev is only updated at the loop's end, so this still holds on
                        // the first row of each order. The order-level adds and notices are
                        // therefore written once per order, after that order's first Room element.
                        if (i != iOrderIdPrev)
                        {
                            sql = "SELECT A.iLineId, A.iExtraId, A.sAdds, case when A.iQty_Adult is null then A.iQty else A.iQty_Adult end as iQty1, case when A.iQty_Child is null then 0 else A.iQty_Child end as iChildsQty, case when A.sRemark is null then '' else A.sRemark end as sRemark, ";
                            sql += " case when A.dtValue = '2000-01-01' then convert(nvarchar(30), O.dtStart, 103) else convert(nvarchar(30), A.dtValue, 103) end as dtValue";
                            sql += " FROM Adds as A inner join Orders as O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType";
                            sql += " WHERE A.iItemId = @iItemId AND A.iLineType = 0 AND A.iOrderId = @iOrderId AND (A.iResLineId = 99 OR A.iResLineId is null) AND A.iLineStatus = 1";
                            sql = sql.Replace("@iItemId", iItemId.ToString());
                            sql = sql.Replace("@iOrderId", i.ToString());
                            dsAdds = _mdb.ds(sql);
                            sb.Append("<iAdds>" + dsAdds.Tables[0].Rows.Count.ToString() + "</iAdds>");
                            if (dsAdds != null && dsAdds.Tables.Count > 0 && dsAdds.Tables[0].Rows.Count > 0)
                            {
                                sb.Append("<Adds>");
                                for (int ia = 0; ia < dsAdds.Tables[0].Rows.Count; ia++)
                                {
                                    dr = dsAdds.Tables[0].Rows[ia];
                                    sb.Append("<Add>");
                                    sb.Append("<iLineId>" + dr["iLineId"].ToString() + "</iLineId>");
                                    int iExtraId = Convert.ToInt32(dr["iExtraId"]);
                                    var bxExtrasPriceList = _Token.Cache.ItemExtrasPriceList.Get(iItemId, iExtraId);
                                    var sDesc = bxExtrasPriceList.sDesc;
                                    if (bxExtrasPriceList.bTiming && dr["sAdds"].ToString().Contains("~"))
                                    {
                                        sDesc = string.Format("{0} ({1})", sDesc, dr["sAdds"].ToString().Replace("~", "-"));
                                    }
                                    sb.Append("<sAdds>" + EldeTro.CStr.ParseXmlCompitible(sDesc) + "</sAdds>");
                                    sb.Append("<iQty>" + dr["iQty1"].ToString() + "</iQty>");
                                    sb.Append("<iChildsQty>" + dr["iChildsQty"].ToString() + "</iChildsQty>");
                                    sb.Append("<sRemark>" + EldeTro.CStr.ParseXmlCompitible(dr["sRemark"].ToString()) + "</sRemark>");
                                    sb.Append("<dtValue>" + dr["dtValue"].ToString() + "</dtValue>");
                                    sb.Append("</Add>");
                                }
                                sb.Append("</Adds>");
                            }
                        }

                        // The per-order notices use the third notices segment, filled with item,
                        // order and the row's line type.
                        if (i != iOrderIdPrev)
                        {
                            sql = sql1;
                            sql = sql.Split(new char[] { Convert.ToChar("~") })[2];
                            sql = sql.Replace("@iItemId", iItemId.ToString());
                            sql = sql.Replace("@iOrderId", i.ToString());
                            sql = sql.Replace("@iOrderType", s.ToString());
                            dsAdds = _mdb.ds(sql);
                            sb.Append("<iNotices>" + dsAdds.Tables[0].Rows.Count.ToString() + "</iNotices>");
                            if (dsAdds != null && dsAdds.Tables.Count > 0 && dsAdds.Tables[0].Rows.Count > 0)
                            {
                                sb.Append("<Notices>");
                                for (int ia = 0; ia < dsAdds.Tables[0].Rows.Count; ia++)
                                {
                                    dr = dsAdds.Tables[0].Rows[ia];
                                    sb.Append("<Notice>");
                                    sb.Append("<iNoticeId>" + dr["iNoticeId"].ToString() + "</iNoticeId>");
                                    sb.Append("<sText>" + EldeTro.CStr.ParseXmlCompitible(dr["sText"].ToString())  + "</sText>");
                                    sb.Append("</Notice>");
                                }
                                sb.Append("</Notices>");
                            }
                        }

                    }

                    // Updating the previous order id last keeps the three "first row of order"
                    // checks above consistent for the whole row.
                    iOrderIdPrev = i;
                }
                // After the loop, i holds the last row's order id, so a Table left open by a
                // nonzero order is closed here.
                if (i != 0)
                    sb.Append("</Table>");

            }
        
            sb.Append("</CheckIn>");
            iItemId = iItemIdRequested;

            // Check-out rows are always included, with branch id 0, and are serialized under a
            // CheckOut root.
            ds = _mdb.dsDailyRpt_CheckOutList(bHeadOffice, iItemId, x, dtDate);
            sb.Append(ds.GetXml().Replace("NewDataSet", "CheckOut"));

            // The stay list reuses the second segment of the check-out query text with the same
            // item, branch and date.
            if (Show_OnStay)
            {
                sql = _mdb.SQLQuery("CheckOutList");
                sql = sql.Split(new Char[] { Convert.ToChar("~") })[1];
                sql = sql.Replace("@bHeadOffice", (bHeadOffice ? "1" : "0"));
                sql = sql.Replace("@iItemId", iItemId.ToString());
                sql = sql.Replace("@iItemBranchId", x.ToString());
                sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                ds = _mdb.ds(sql);
                sb.Append(ds.GetXml().Replace("NewDataSet", "OnStay"));
            }

            // The first notices segment lists notices for the item on the date; its rows carry
            // room and sub-item names.
            sql = sql1;
            sql = sql.Split(new char[] { Convert.ToChar("~") })[0];
            sql = sql.Replace("@iItemId", iItemId.ToString());
            sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
            // One Notices element wraps both notice queries and is written even when both return
            // nothing.
            sb.Append("<Notices>");
            dsAdds = _mdb.ds(sql);
            if (dsAdds != null && dsAdds.Tables.Count > 0 && dsAdds.Tables[0].Rows.Count > 0)
            {
                for (int ia = 0; ia < dsAdds.Tables[0].Rows.Count; ia++)
                {
                    dr = dsAdds.Tables[0].Rows[ia];
                    sb.Append("<Notice>");
                    sb.Append("<iItemId>" + dr["iItemId"].ToString() + "</iItemId>");
                    sb.Append("<iNoticeId>" + dr["iNoticeId"].ToString() + "</iNoticeId>");
                    sb.Append("<sText>" + EldeTro.CStr.ParseXmlCompitible(dr["sText"].ToString()) + "</sText>");
                    try
                    {
                        var itemp = Convert.ToInt32(dr["iOrderId"]);
        
                    }
                    catch
                    { }
                    sb.Append("<iOrderId>" + dr["iOrderId"].ToString() + "</iOrderId>");
                    sb.Append("<iOrderType>" + dr["iOrderType"].ToString() + "</iOrderType>");
                    sb.Append("<iLineType>" + dr["iOrderType"].ToString() + "</iLineType>");
                    sb.Append("<sSubItemName>" + EldeTro.CStr.ParseXmlCompitible(dr["sSubItemName"].ToString()) + "</sSubItemName>");
                    sb.Append("<sRoomName>" + EldeTro.CStr.ParseXmlCompitible(dr["sRoomName1"].ToString()) + "</sRoomName>");
                    sb.Append("</Notice>");
                }
            }
            // The second notices segment is filled with the date only and adds client, jumping
            // flag and time fields to each notice.
            sql = sql1;
            sql = sql.Split(new char[] { Convert.ToChar("~") })[1];
            sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
            dsAdds = _mdb.ds(sql);
            if (dsAdds != null && dsAdds.Tables.Count > 0 && dsAdds.Tables[0].Rows.Count > 0)
            {
                for (int ia = 0; ia < dsAdds.Tables[0].Rows.Count; ia++)
                {
                    dr = dsAdds.Tables[0].Rows[ia];
                    sb.Append("<Notice>");
                    sb.Append("<iItemId>" + dr["iItemId"].ToString() + "</iItemId>");
                    sb.Append("<iNoticeId>" + dr["iNoticeId"].ToString() + "</iNoticeId>");
                    sb.Append("<sText>" + EldeTro.CStr.ParseXmlCompitible(dr["sText"].ToString()) + "</sText>");
                    sb.Append("<iOrderId>" + dr["iOrderId"].ToString() + "</iOrderId>");
                    sb.Append("<iOrderType>" + dr["iOrderType"].ToString() + "</iOrderType>");
                    sb.Append("<iLineType>" + dr["iOrderType"].ToString() + "</iLineType>");
                    sb.Append("<iClientId>" + dr["iClientId"].ToString() + "</iClientId>");
                    sb.Append("<bJumping>" + (Convert.ToBoolean(dr["bJumping"]) ? "1" : "0") + "</bJumping>");
                    sb.Append("<sTime>" + dr["sTime"].ToString() + "</sTime>");

                    sb.Append("</Notice>");
                }
            }
            sb.Append("</Notices>");


            // Room maintenance uses the fourth segment, asking for all rooms (id 0) filtered by
            // status 0.
            sql = _mdb.SQLQuery("RoomMaintenance");
            sql = sql.Split(new char[] { Convert.ToChar("~") })[3];
            // This section takes the head-office flag and item id from the token rather than from
            // the method's arguments.
            sql = sql.Replace("@bHeadOffice", ( _Token.bHeadOffice ? "1" : "0"));
            sql = sql.Replace("@iItemId", _Token.iItemId.ToString());
            sql = sql.Replace("@dtDate", (dtDate).ToString("yyyy-MM-dd"));
            sql = sql.Replace("@iRoomId", "0");
            sql = sql.Replace("@bByStatus", "1");
            sql = sql.Replace("@bStatus", "0");
            ds = _mdb.ds(sql);
            sb.Append(ds.GetXml().Replace("NewDataSet", "RoomMaint"));

            if (Show_Remark)
            {
                // The day remark is stored with reference type 5 and keyed by the date as a day
                // count; head-office stations read it under the parent item.
                sql = "select sRemark from tblRemarks where ((@bHeadOfficeStation = 1 and iItemId = @iParentItemId) or (@bHeadOfficeStation = 0 and iItemId = @iItemId)) and iRefType = 5 and iRefId = @idtDate";
                sql = sql.Replace("@bHeadOfficeStation", (_Token.bHeadOfficeStation ? "1" : "0"));
                sql = sql.Replace("@iItemId", _Token.iItemId.ToString());
                sql = sql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                // The key is whole days since the base date; a dtDate ten days after it gives 10.
                sql = sql.Replace("@idtDate", ((dtDate) - Convert.ToDateTime("2000-01-01")).Days.ToString());
                string DayRemark = _mdb.ExecuteScaler(sql);
                if (DayRemark == null) DayRemark = "";
                // Newlines and '~' both split lines; "a\nb" yields two DayRemark elements, and an
                // empty or missing remark still yields one empty Line.
                DayRemark = DayRemark.Replace("\n", "~");
                string[] lst = DayRemark.Split(Convert.ToChar("~"));
                for (int ia = 0; ia < lst.Length; ia++)
                {
                    sb.Append("<DayRemark><Line>");
                    sb.Append(EldeTro.CStr.ParseXmlCompitible(lst[ia]));
                    sb.Append("</Line></DayRemark>");
                }
            }

            // The vacancy section is built in its own string and appended only when the flag is
            // set.
            string ssb = "";
            if (Show_FreeRooms)
            {
                ssb +="<FreeRooms>";
                GarbeZa.CSubItems_and_Rooms_Vacancy srf = new GarbeZa.CSubItems_and_Rooms_Vacancy(_Token,_mdb, _Token.iItemId);
                // Vacancy is checked for reservations from dtDate up to 30 minutes before the next
                // day.
                srf.Fill(eOrderLineType_t.Reservation, 0, dtDate, dtDate.AddDays(1).AddMinutes(-30), 0);
                for (int ia1 = 0; ia1 < srf.lstSubItems.Count; ia1++)
                {
                    EldeTro.CSubItem si = srf.lstSubItems[ia1];
                    var rsi = _Token.Cache.SubItems.Get(si.iItemId, si.iSubItemId);
                    // Sub-items marked hidden in the token's cache are skipped along with all
                    // their rooms.
                    if (rsi.bHide)
                        continue;
                    for (int ia2 = 0; ia2 < si.lstRooms.Count; ia2++)
                    {
                        EldeTro.CRoom room = si.lstRooms[ia2];
                        if (room.bVacancy)
                        {
                            ssb +="<FreeRoom>";
                            // The sort element carries the room id, so rooms are ordered by id by
                            // any consumer that sorts on it.
                            ssb += "<iRoomSort>" + room.iRoomId.ToString() + "</iRoomSort>";
                            ssb += "<sRoomName>" + EldeTro.CStr.ParseXmlCompitible(si.sName + " - " + room.sRoomName) + "</sRoomName>";
                            ssb +="</FreeRoom>";
                        }
                    }
                }
                ssb +="</FreeRooms>";
                sb.Append(ssb);
            }

            sb.Append("</root>");
            return sb.ToString();
        }
            catch(Exception e)
            {
                // Any failure is logged with the requested date and turned into an empty string,
                // so callers must treat "" as no report.
                EldeTro.CLogger.LogErr("xmkDailyReport dtDate:" + dtDate.ToShortDateString(), e);
                return "";

            }
        finally
            {
                _mdb.bKeepConnOpen=false;
            }
        }


  /// <summary>
  /// Returns a DataSet holding one "Table" whose six columns are filled in the order declared
  /// below. When the list query returns nothing, the table is empty.
  /// </summary>
  public static DataSet dsRptInquiries(EZdb.CMdb mdb, EZMisc.CInfoToken Token,DateTime dtStart, DateTime dtEnd, int iNextStatus, string sClosed)
    {
        // Takes the forty-fourth '~'-separated segment of the "Misc" query text.
        string sql = mdb.SQLQuery("Misc").Split(new Char[] { Convert.ToChar("~") })[43];
        // Unlike the daily report, placeholders here are string.Format slots {0} to {4}: parent
        // item, start and end dates, next status, and the closed text as given.
        sql = string.Format(sql, Token.iParentItemId, dtStart.ToString("yyyy-MM-dd"), dtEnd.ToString("yyyy-MM-dd"), iNextStatus, sClosed);
        var dsResult = mdb.ds(sql);

        DataTable dtResult = new DataTable("Table");
        dtResult.Columns.Add("dtUpdate", typeof(DateTime));
        dtResult.Columns.Add("sStatus", typeof(string));
        dtResult.Columns.Add("sReason", typeof(string));
        dtResult.Columns.Add("sSummary", typeof(string));
        dtResult.Columns.Add("sClientName", typeof(string));
        dtResult.Columns.Add("sClerk", typeof(string));

        DataSet ds = new DataSet();
        ds.Tables.Add(dtResult);

        if (dsResult != null && dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
        {
            // The history query is loaded once and re-filled for each list row.
            string sqlHist = mdb.SQLQuery("Marketing").Split(new char[] { Convert.ToChar("~") })[9];
            foreach (DataRow dr in dsResult.Tables[0].Rows)
            {
                // Each row's line id and the parent item select its history; rows without history
                // are dropped from the result.
                sql = sqlHist.Replace("@iLineId", dr["iLineId"].ToString());
                sql = sql.Replace("@iItemId", Token.iParentItemId.ToString());

                DataSet dsHist = mdb.ds(sql);
                if (dsHist == null || dsHist.Tables.Count == 0 || dsHist.Tables[0].Rows.Count == 0)
                {
                    continue;
                }
                CClientLight cl = new CClientLight(Token.iParentItemId, new EZdb.CDBInterface(mdb));
                // Client and status are read from the first history row only.
                cl.iClientId = Convert.ToInt32(dsHist.Tables[0].Rows[0]["iClientId"]);

                string sStatus = string.Empty;
                if (dsHist.Tables[0].Rows[0]["iStatus"].ToString() == "0") // 0 = Open
                    sStatus = Token.Dictionary.Translate("open", Token.eLang);
                else if (dsHist.Tables[0].Rows[0]["iStatus"].ToString() == "255") // 255 = Closed
                    sStatus = Token.Dictionary.Translate("close", Token.eLang);
                else
                {
                    // Any other status code is looked up by id in tblStatus for MarketingLines; if
                    // none is found, the status stays empty.
                    sql = string.Format("SELECT sDesc FROM tblStatus WHERE iStatusId = {0} AND sTblName = 'MarketingLines'", dsHist.Tables[0].Rows[0]["iStatus"]);
                    var dsMrktLines = mdb.ds(sql);
                    if (dsMrktLines != null && dsMrktLines.Tables[0].Rows.Count > 0)
                        sStatus = dsMrktLines.Tables[0].Rows[0]["sDesc"].ToString();
                }

                string sReason = string.Empty;
                if (!string.IsNullOrEmpty(dr["iNextStatus"].ToString()))
                {
                    // The reason is looked up only when the row's iNextStatus is not empty;
                    // otherwise it stays empty.
                    sql = string.Format("SELECT sDesc FROM tblStatus WHERE iStatusId = {0} AND sTblName = 'MarketingLines.Reasons'", dr["iNextStatus"].ToString());
                    var dsReason = mdb.ds(sql);
                    if (dsReason != null && dsReason.Tables[0].Rows.Count > 0)
                        sReason = dsReason.Tables[0].Rows[0]["sDesc"].ToString();
                }

                // dtStatus is parsed from its string form; a time of exactly midnight shows the
                // date alone, while 14:30 shows the short time before the date.
                DateTime dt = DateTime.Parse(dr["dtStatus"].ToString());
                string dtUpdate = dt.ToShortDateString();
                if (dt.Hour != 0 || dt.Minute != 0)
                    dtUpdate = string.Format("{0} {1}", dt.ToShortTimeString(), dtUpdate);
                
                string sClerk = string.Empty;
                // The clerk is looked up under the real parent item, while the other lookups use
                // the parent item.
                sql = string.Format("SELECT sFullName FROM Users WHERE iUserId = {0} AND iItemId = {1}", dr["iClerkId"].ToString(), Token.iRealParentItemId);
                var dsUser = mdb.ds(sql);
                if (dsUser != null && dsUser.Tables[0].Rows.Count > 0)
                    sClerk = dsUser.Tables[0].Rows[0]["sFullName"].ToString();

                // Values are added positionally, so this order must match the columns declared
                // above.
                dtResult.Rows.Add(dtUpdate, sStatus, sReason, dr["sSummary"], cl.sFullName, sClerk);
            }
        }

        return ds;
    }

    }
}
