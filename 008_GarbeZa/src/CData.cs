/*
 * Builds the day view of reservations for one date as an XML string: a grid of items, their
 * sub-items and the reservations on each, plus a separate reception list. xmlReservationList loads
 * one named SQL text and fills its placeholders. It then splits the text on '~' into sections for
 * sub-items, vacancy, reservations, coupon status, day remarks and an alternative reservation
 * query, and narrows them by sub-item, branch, mode and order, client or room filters. The
 * reservation rows are enriched in memory with client names, paid state and coupon flags before
 * any XML is written. The grid depends on the sub-item and reservation views sharing one sub-item
 * order, because both are walked together with forward-only indexes.
 */
using System;
using System.Linq;
using System.Data;
using EZMisc;
using EZdb;

using System.Dynamic;
using System.Xml;
using System.Xml.XPath;
using System.Net.Http;
using System.Net.Http.Headers;

using System.Xml.Serialization;
using System.Web.Script.Serialization;

using System.Security.Cryptography;
using EldeTro;
using GalvaRix;
using static EZdb.CItemCashRepo;
using System.Security.Policy;

namespace GarbeZa
{
    public partial class CData : GalvaRix.RoomsBoard.IDynamicCheckInOutDayUse, EldeTro.IRoomingListLine, GalvaRix.RoomsBoard.IBezeqAlarmSystem
    {

        /// <summary>
        /// Returns the XML for dtDate. All0_CheckIn1_checkOut2_CheckStay4 picks the reservation
        /// set: 0 is all lines, 1 is arrivals on the date, 2 is departures, 3 is lines with an
        /// order whose start is not after their end, 6 is stays plus departures, and 8 is the
        /// separate query section. Any other value, such as 4, runs the shared branch with only the
        /// order, client and room filters. DetailedMode0_ResCenterMode1 is only echoed into the
        /// output. sReceptionFormat_SortBy must be a DataView sort expression over the reservation
        /// columns.
        /// </summary>
        public static string xmlReservationList(CInfoToken _Token, CMdb _mdb, bool bHeadOffice, int iItemId, short iItemBranchId, int iSubItemId, DateTime dtDate, eLang_t eLang, bool bFiveButtons, short All0_CheckIn1_checkOut2_CheckStay4, int iFilterBy_OrderId, int iFilterBy_ClientId, int iFilterBy_RoomId, short DetailedMode0_ResCenterMode1, short iParentItemId, string sReceptionFormat_SortBy, bool bReception_ConsiderRoomStatus)
        {
            bool bIsSubItem = false;
            // A positive iSubItemId restricts the sub-item, vacancy and reservation sections to
            // that sub-item; zero or a negative value keeps all of them.
            if (iSubItemId > 0)
                bIsSubItem = true;

            bool bDorm = false;
            DataSet dsSubItems, dsVacancy, dsReservations;
            DataView dvSubItems;
            string sDayRemarks = "";
            string[] arrDayRemarks;
            DataRowView drSubItems, drReservations;
            // The whole query set comes from one named text. It is split on '~' only after the
            // shared placeholders below are filled, so each substitution reaches every section at
            // once.
            string sql = _mdb.SQLQuery("ReservationList");
            sql = _mdb.RemoveRemarks(sql);
            // Tabs and line breaks become spaces so the text sits on one line. The literal
            // fragments searched for in modes 2 and 6 must still match this flattened text
            // exactly, spacing included.
            sql = sql.Replace("\t", " ");
            sql = sql.Replace("\n", " ");
            sql = sql.Replace("\r", " ");

            // "@bHeadOfficeStation" must be replaced before "@bHeadOffice". The shorter name is a
            // prefix of the longer one, so replacing it first would leave "Station" glued to the
            // inserted digit.
            sql = sql.Replace("@bHeadOfficeStation", bHeadOffice ? "1" : "0");
            sql = sql.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            sql = sql.Replace("@iLang", ((int)eLang).ToString());
            sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
            sql = sql.Replace("@iItemId", iItemId.ToString());
            sql = sql.Replace("@iParentItemId", iParentItemId.ToString());
            // @idtDate is the whole number of days from the fixed base day in the code to dtDate.
            // A date 30 days after that base gives 30, and an earlier date gives a negative
            // number.
            sql = sql.Replace("@idtDate", (dtDate - Convert.ToDateTime("2000-01-01")).Days.ToString());
            // @dtToday uses the server's local clock, not dtDate, so it can change between two
            // runs for the same dtDate.
            sql = sql.Replace("@dtToday", DateTime.Now.ToString("yyyy-MM-dd"));

            // Sections are used by position: 0 sub-items, 1 vacancy, 2 reservations, 4 coupon
            // status, 5 day remarks and 6 the mode 8 reservations. The text must therefore hold at
            // least six sections, and seven when mode 8 is used.
            string[] arrSQLs = sql.Split(Convert.ToChar("~"));

            if (bIsSubItem)
            {
                // String.Replace changes every "WHERE" in the section, so each SELECT in it,
                // including each side of a UNION, gets the sub-item condition prepended and must
                // expose the alias SI. A section without WHERE stays unfiltered.
                sql = arrSQLs[0];
                sql = sql.Replace("WHERE", " WHERE SI.iSubItemId = @iSubItemId AND ");
                sql = sql.Replace("@iSubItemId", iSubItemId.ToString());
                arrSQLs[0] = sql;

                sql = arrSQLs[1];
                sql = sql.Replace("WHERE", " WHERE SI.iSubItemId = @iSubItemId AND ");
                sql = sql.Replace("@iSubItemId", iSubItemId.ToString());
                arrSQLs[1] = sql;

                sql = arrSQLs[2];
                sql = sql.Replace("WHERE", " WHERE SI.iSubItemId = @iSubItemId AND ");
                sql = sql.Replace("@iSubItemId", iSubItemId.ToString());
                arrSQLs[2] = sql;
            }
            // A positive iItemBranchId adds a branch condition the same way. When a sub-item
            // filter was also given, the two conditions stack, with the newer one landing in front
            // of the older.
            if (iItemBranchId > 0)
            {
                sql = arrSQLs[0];
                sql = sql.Replace("WHERE", " WHERE SI.iItemBranchId = @iItemBranchId AND ");
                sql = sql.Replace("@iItemBranchId", iItemBranchId.ToString());
                arrSQLs[0] = sql;

                sql = arrSQLs[1];
                sql = sql.Replace("WHERE", " WHERE SI.iItemBranchId = @iItemBranchId AND ");
                sql = sql.Replace("@iItemBranchId", iItemBranchId.ToString());
                arrSQLs[1] = sql;

                sql = arrSQLs[2];
                // The reservation section is cut at each "UNION", and only the first two parts are
                // rejoined, so any later part is dropped. The first part gets the branch
                // condition; the second gets "1=2" and returns no rows, so a branch view holds
                // nothing from that second part.
                sql = sql.Replace("UNION", "~");
                string[] arrSQL = sql.Split(Convert.ToChar("~"));
                string sqlOther1 = arrSQL[0];
                string sqlOther2 = arrSQL[1];
                sqlOther1 = sqlOther1.Replace("WHERE", " WHERE SI.iItemBranchId = @iItemBranchId AND ");
                sqlOther1 = sqlOther1.Replace("@iItemBranchId", iItemBranchId.ToString());
                sqlOther2 = sqlOther2.Replace("WHERE", " WHERE 1=2 AND ");
                sql = sqlOther1 + " UNION " + sqlOther2;
                arrSQLs[2] = sql;
            }
            sql = arrSQLs[0];
            // Without a sub-item or branch filter the full sub-item section runs. With either
            // filter, only the text before its first UNION runs, which drops any rows the later
            // parts would add.
            if (!bIsSubItem && iItemBranchId == 0)
                dsSubItems = _mdb.ds(arrSQLs[0]);
            else
            {
                sql = arrSQLs[0];
                sql = sql.Replace("UNION", "~");
                string[] arrSQLs_ = sql.Split(Convert.ToChar("~"));
                dsSubItems = _mdb.ds(arrSQLs_[0]);
            }

            // This sort fixes the order of Item and SubItem elements in the grid. The reservation
            // view sorted below must list sub-items in the same order for the merge walk to reach
            // every row.
            dvSubItems = dsSubItems.Tables[0].DefaultView;
            dvSubItems.Sort = "iItemsSort, iItemId, iSISort, iSubItemId";

            dsVacancy = _mdb.ds(arrSQLs[1]);

            // Mode 0 without a sub-item or branch filter runs the whole reservation section. Mode
            // 0 with a filter keeps only the first UNION part, which under a branch filter also
            // discards the second part already emptied by "1=2".
            if (All0_CheckIn1_checkOut2_CheckStay4 == 0 && !bIsSubItem && iItemBranchId == 0)
            {
                sql = arrSQLs[2];
                dsReservations = _mdb.ds(sql);
            }
            else if (All0_CheckIn1_checkOut2_CheckStay4 == 0)
            {
                sql = arrSQLs[2];
                sql = sql.Replace("UNION", "~");
                string[] arrSQLs_ = sql.Split(Convert.ToChar("~"));
                dsReservations = _mdb.ds(arrSQLs_[0]);
            }
            else if (All0_CheckIn1_checkOut2_CheckStay4 == 8)
            {
                // Mode 8 ignores the reservation section and every filter. It runs section 6 with
                // @dtACTDate set to the current local time, to the minute.
                sql = arrSQLs[6];
                sql = sql.Replace("@dtACTDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                dsReservations = _mdb.ds(sql);
            }
            else
            {
                sql = arrSQLs[2];
                // For mode 1, removing both markers turns whatever text they enclosed into live
                // SQL, so the check-in list gets the extra clauses written between them.
                if (All0_CheckIn1_checkOut2_CheckStay4 == 1)
                {
                    sql = sql.Replace("/*For_RptDaily", "");
                    sql = sql.Replace("For_RptDaily*/", "");
                }
                sql = sql.Replace("UNION", "~");
                string[] arrSQLs_ = sql.Split(Convert.ToChar("~"));
                // From here on only the first UNION part, held in sql, carries the date
                // conditions. The second part, held in sqlOther, gets just the order, client and
                // room filters.
                sql = arrSQLs_[0];
                // Filters stack because each Replace hits the single WHERE left by the one before
                // it. With order 5 and client 7 the text reads roughly "WHERE (O.iClientId = 7)
                // AND O.iOrderId = 5 AND" followed by the existing condition. Each placeholder is
                // filled right after its condition is inserted.
                if (iFilterBy_OrderId > 0 || iFilterBy_ClientId > 0 || iFilterBy_RoomId > 0)
                {
                    if (iFilterBy_OrderId > 0)
                    {
                        sql = sql.Replace("WHERE", " WHERE O.iOrderId = @iOrderId AND ");
                        sql = sql.Replace("@iOrderId", iFilterBy_OrderId.ToString());
                    }
                    if (iFilterBy_ClientId > 0)
                    {
                        sql = sql.Replace("WHERE", " WHERE (O.iClientId = @iClientId) AND ");
                        sql = sql.Replace("@iClientId", iFilterBy_ClientId.ToString());
                    }
                    if (iFilterBy_RoomId > 0)
                    {
                        sql = sql.Replace("WHERE", " WHERE R.iRoomId = @iRoomId AND ");
                        sql = sql.Replace("@iRoomId", iFilterBy_RoomId.ToString());
                    }
                }
                if (All0_CheckIn1_checkOut2_CheckStay4 == 1) //check in Sec
                {
                    // Check-in keeps lines that belong to an order and start on dtDate. The date
                    // goes in as a quoted placeholder and is filled on the next line.
                    sql = sql.Replace("WHERE", " WHERE R.iOrderId > 0 and R.dtStart = '@dtDate' AND ");
                    sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                }
                else if (All0_CheckIn1_checkOut2_CheckStay4 == 2) //check out Sec
                {
                    // Check-out swaps the stay-range fragment, built here with dtDate already
                    // substituted, for "ended the day before dtDate". For the 10th of a month it
                    // keeps lines whose dtEnd is the 9th. If the query text does not hold the
                    // fragment exactly, nothing is replaced and the stay-range condition remains.
                    sql = sql.Replace("AND ((R.dtStart <= '" + dtDate.ToString("yyyy-MM-dd") + "' and R.dtEnd >= '" + dtDate.ToString("yyyy-MM-dd") + "') OR (R.dtEnd < R.dtStart and R.dtStart  = '" + dtDate.ToString("yyyy-MM-dd") + "'))", "AND (R.dtEnd = dateadd(d, -1, '@dtDate')) AND R.dtEnd >= R.dtStart");
                    sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                }
                else if (All0_CheckIn1_checkOut2_CheckStay4 == 3) //daily use Sec
                {
                    // Mode 3 keeps lines that belong to an order and whose start is not after
                    // their end. The date condition already in the query stays in place.
                    sql = sql.Replace("WHERE", " WHERE R.iOrderId > 0 and R.dtStart <= R.dtEnd AND ");
                    sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                }
                else if (All0_CheckIn1_checkOut2_CheckStay4 == 6) //check in + check out Sec
                {
                    // Mode 6 replaces the same fragment with an OR of the stay-range test and the
                    // departure test from mode 2, both limited to lines with an order. One list
                    // then shows guests staying on dtDate and those leaving on it.
                    sql = sql.Replace("AND ((R.dtStart <= '" + dtDate.ToString("yyyy-MM-dd") + "' and R.dtEnd >= '" + dtDate.ToString("yyyy-MM-dd") + "') OR (R.dtEnd < R.dtStart and R.dtStart  = '" + dtDate.ToString("yyyy-MM-dd") + "'))", "AND R.iOrderId > 0 and ((((R.dtStart <= '@dtDate' and R.dtEnd >= '@dtDate') OR (R.dtEnd < R.dtStart and R.dtStart  = '@dtDate'))) " +
                                                                       "OR ((R.dtEnd = dateadd(d, -1, '@dtDate')) AND R.dtEnd >= R.dtStart))");
                    sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                }

                // The second part exists only if the reservation section held a UNION; without
                // one, reading index 1 throws.
                string sqlOther = arrSQLs_[1];
                if (iFilterBy_OrderId > 0 || iFilterBy_ClientId > 0 || iFilterBy_RoomId > 0)
                {
                    if (iFilterBy_OrderId > 0)
                    {
                        sqlOther = sqlOther.Replace("WHERE", " WHERE O.iOrderId = @iOrderId AND ");
                        sqlOther = sqlOther.Replace("@iOrderId", iFilterBy_OrderId.ToString());
                    }
                    if (iFilterBy_ClientId > 0)
                    {
                        sqlOther = sqlOther.Replace("WHERE", " WHERE O.iClientId = @iClientId AND ");
                        sqlOther = sqlOther.Replace("@iClientId", iFilterBy_ClientId.ToString());
                    }
                    if (iFilterBy_RoomId > 0) //Other never has room candidate
                    {
                        sqlOther = sqlOther.Replace("WHERE", " WHERE 1=2 AND ");
                    }
                }
                // The two parts are joined back together, so the date conditions apply only to
                // rows from the first part.
                sql = sql + " UNION " + sqlOther;
                // Any "ORDER BY iSISort" in the joined text is widened so rows come out grouped by
                // item, sub-item, order and line.
                sql = sql.Replace("ORDER BY iSISort", "ORDER BY iItemId, iSISort, iSubItemId, iOrderId, iResLineId");
                dsReservations = _mdb.ds(sql);

            }

            short iRowItemId;
            // First enrichment pass. Client names come from the token's client cache, keyed by the
            // parent item of the row's item rather than by the row's own item id.
            for (int i = 0; dsReservations != null && dsReservations.Tables.Count > 0 && i < dsReservations.Tables[0].Rows.Count; i++)
            {
                DataRow drRes = dsReservations.Tables[0].Rows[i];
                iRowItemId = Convert.ToInt16(drRes["iItemId"]);
                short iRoomParentItemId = _Token.GetItem(iRowItemId).iParentItemId;
                int iClientRoomIdRes = Convert.ToInt32(drRes["iRoomClientId"]);
                int iClientRoomIdOrder = Convert.ToInt32(drRes["iOClientId"]);

                string sOrderClientFullName = "";
                string sRoomClientFullName = "";

                sOrderClientFullName = _Token.Cache.Clients.Get(iRoomParentItemId, iClientRoomIdOrder).sFullName;
                if (iClientRoomIdRes > 0)
                {
                    sRoomClientFullName = _Token.Cache.Clients.Get(iRoomParentItemId, iClientRoomIdRes).sFullName;
                }

                // sUserName shows the order's client, followed by "/" and the room's client when
                // the line has one, for example "A/B". sClientFullName holds only the room client,
                // and stays empty when iRoomClientId is 0 or less.
                drRes["sUserName"] = sOrderClientFullName + (iClientRoomIdRes > 0 ? "/" + sRoomClientFullName : "");
                drRes["sClientFullName"] = iClientRoomIdRes > 0 ? sRoomClientFullName : "";

            }

            // Second pass, which settles the paid state. A bPaid of 3 becomes 0 if any Adds row
            // for that item and line has iLineStatus 1, and 1 otherwise. A value that cannot be
            // read as an integer counts as 0 and is left as it is.
            for (int i = 0; dsReservations != null && dsReservations.Tables.Count > 0 && i < dsReservations.Tables[0].Rows.Count; i++)
            {
                DataRow drRes = dsReservations.Tables[0].Rows[i];
                int iPaid = 0;
                try
                {
                    iPaid = Convert.ToInt32(drRes["bPaid"]);
                }
                catch { }
                if (iPaid == 3)
                {
                    // This runs one scalar query per row in state 3.
                    sql = string.Format("select count(*) from Adds where iItemId = {0} and iReservationLineId = {1} and iLineStatus = 1", drRes["iItemId"].ToString(), drRes["iLineId"].ToString());
                    if (_mdb.ExecuteIntScalar(sql) > 0)
                        drRes["bPaid"] = 0;
                    else
                        drRes["bPaid"] = 1;
                }
                // For rows with iResLineId 0 that are still marked paid, the cached order for
                // item, order and line type decides. An unpaid order with a positive price turns
                // the row back to unpaid, while a price of 0 keeps the paid mark.
                if (Convert.ToInt32(drRes["iResLineId"]) == 0)
                {
                    // The comparison is on text, so the column must render as "1" for this check
                    // to run.
                    if (drRes["bPaid"].ToString() == 1.ToString())
                    {
                        EldeTro.Cache.bxOrders bxo = _Token.Cache.Orders.Get(Convert.ToInt16(drRes["iItemId"]), Convert.ToInt32(drRes["iOrderId"]), Convert.ToInt16(drRes["iLineType"]));
                        if (bxo.bPaid == false && bxo.cPrice > 0)
                            drRes["bPaid"] = 0;
                    }
                }
            }

            int iSubItemId_;
            int iOrderId;
            int iResLineId;
            bool bCoupon;
            bool bCouponRecieved;

            // i3 walks vacancy rows and i4 walks reservation rows. Both only move forward, so each
            // row is consumed at most once.
            int i3 = 0;
            int i4 = 0;
            // dvReservations is the table's DefaultView. The Sort set here, the coupon updates
            // below and the later reception Sort all act on this same view object and its
            // underlying rows.
            DataView dvReservations = dsReservations.Tables[0].DefaultView;

            // In check-in mode, guests within one line type are sorted by the display name built
            // in the first pass, so arrivals appear alphabetically. In every other mode the
            // query's iSort decides.
            if (All0_CheckIn1_checkOut2_CheckStay4 == 1) //check in Sec
            {
                dvReservations.Sort = "iItemId, iSISort, iSubItemId, iLineType, sUserName, iSort";
            }
            else
            {
                dvReservations.Sort = "iItemId, iSISort, iSubItemId, iLineType, iSort";
            }

            // Two-pointer merge over the table's own rows, not the sorted view. A vacancy row is
            // taken only when its iSubItemId equals the current row's, and only then does the
            // pointer advance. With sub-items 5, 7 and 9 and vacancy rows for 5 and 9, sub-item 5
            // gets its vacancy, 7 is passed without moving the pointer, and 9 gets the second row.
            // Sub-items without a match keep their queried iQty.
            for (int i = 0; i < dvSubItems.Count; i++)
            {
                if ((i3 < dsVacancy.Tables[0].Rows.Count) && (Convert.ToInt32(dsSubItems.Tables[0].Rows[i]["iSubItemId"]) == Convert.ToInt32(dsVacancy.Tables[0].Rows[i3]["iSubItemId"])))
                {
                    dsSubItems.Tables[0].Rows[i]["iQty"] = dsVacancy.Tables[0].Rows[i3]["iVacancy"];
                    i3 = i3 + 1;
                }
            }

            bool bExist = false;
            // Coupon statistics are folded into the reservation rows. Each statistic row is
            // matched, by linear scan, to the first reservation row with the same item, order,
            // sub-item and line.
            sql = arrSQLs[4];
            DataSet dsCouponStat = _mdb.ds(sql);
            for (int i = 0; i < dsCouponStat.Tables[0].Rows.Count; i++)
            {
                DataRow drCoup = dsCouponStat.Tables[0].Rows[i];
                iRowItemId = Convert.ToInt16(drCoup["iItemId"]);
                iSubItemId_ = Convert.ToInt32(drCoup["iSubItemId"]);
                int iOrderid = Convert.ToInt32(drCoup["iOrderId"]);
                iResLineId = Convert.ToInt32(drCoup["iResLineId"]);
                bCoupon = Convert.ToBoolean(drCoup["bCoupon"]);
                bCouponRecieved = Convert.ToBoolean(drCoup["bCouponRecieved"]);

                bExist = false;

                for (int x = 0; !bExist && x < dvReservations.Count; x++)
                {
                    if (Convert.ToInt16(dvReservations[x]["iItemId"]) == iRowItemId && Convert.ToInt32(dvReservations[x]["iOrderId"]) == iOrderid && Convert.ToInt32(dvReservations[x]["iSubItemId"]) == iSubItemId_ && Convert.ToInt16(dvReservations[x]["iResLineId"]) == iResLineId)
                    {
                        bExist = true;

                        // A reservation that already holds a coupon not yet received is left
                        // alone. Otherwise a statistic row that has a coupon overwrites both
                        // flags, and a statistic row without a coupon never clears flags already
                        // set.
                        if (!Convert.ToBoolean(dvReservations[x]["bCoupon"]) || Convert.ToBoolean(dvReservations[x]["bCouponRecieved"]))
                        {
                            if (bCoupon)
                            {
                                dvReservations[x]["bCoupon"] = bCoupon;
                                dvReservations[x]["bCouponRecieved"] = bCouponRecieved;
                            }
                        }
                    }
                }
            }
            // Replacing sRemark with count(*) turns the day-remark query into an existence check,
            // so the text query runs only when at least one remark row exists.
            sql = arrSQLs[5].Replace("sRemark", "count(*)");
            if (_mdb.ExecuteIntScalar(sql) > 0)
                sDayRemarks = _mdb.ExecuteScaler(arrSQLs[5]);
            // A null scalar result is treated as having no remark.
            if (sDayRemarks == null)
                sDayRemarks = "";
            // Each line of the remark becomes one DayRemark element. An empty or missing remark
            // still yields one DayRemark with an empty Line, because splitting an empty string
            // gives a single empty item.
            sDayRemarks = sDayRemarks.Replace("\n", "~");
            arrDayRemarks = sDayRemarks.Split(Convert.ToChar("~"));


            XmlDocument objXML;
            XmlDeclaration objDeclaration;
            XmlElement objRootElement;
            XmlElement objItemElement = null;
            XmlElement objSubItemElement;
            XmlElement objLineElement;
            XmlElement objTempElement;
            XmlText objData;


            int idItemId = 0;
            int iTotalOthers = 0;
            int iNumOfOthers = 0;

            // The declaration is inserted while the document is still empty, so it comes first in
            // OuterXml, ahead of root.
            objXML = new XmlDocument();
            objDeclaration = objXML.CreateXmlDeclaration("1.0", "utf-8", null);
            objRootElement = objXML.CreateElement("root");
            objXML.InsertBefore(objDeclaration, objXML.DocumentElement);
            objXML.AppendChild(objRootElement);

            //bHeadOffice
            objTempElement = objXML.CreateElement("bHeadOffice");
            objData = objXML.CreateTextNode(bHeadOffice ? "1" : "0");
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            //bFiveButtons
            objTempElement = objXML.CreateElement("bFiveButtons");
            objData = objXML.CreateTextNode(bFiveButtons ? "1" : "0");
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            //dir
            objTempElement = objXML.CreateElement("dir");
            // dir is 0 only for eLang_t.Esh; every other language gets 1.
            objData = objXML.CreateTextNode(eLang == EldeTro.eLang_t.Esh ? "0" : "1");
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            //Lang
            objTempElement = objXML.CreateElement("iLang");
            objData = objXML.CreateTextNode(((int)eLang).ToString());
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            //dtDate
            objTempElement = objXML.CreateElement("dtDate");
            // dtDate is written in the server culture's short date format. The separate year,
            // month and day elements give the same date as culture-independent numbers.
            objData = objXML.CreateTextNode(dtDate.ToShortDateString());
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            objTempElement = objXML.CreateElement("iYear");
            objData = objXML.CreateTextNode(dtDate.Year.ToString());
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            objTempElement = objXML.CreateElement("iMonth");
            objData = objXML.CreateTextNode(dtDate.Month.ToString());
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            objTempElement = objXML.CreateElement("iDay");
            objData = objXML.CreateTextNode(dtDate.Day.ToString());
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            objTempElement = objXML.CreateElement("wd");
            // wd follows DayOfWeek numbering, from Sunday as 0 to Saturday as 6.
            objData = objXML.CreateTextNode(((int)dtDate.DayOfWeek).ToString());
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            objTempElement = objXML.CreateElement("All0_CheckIn1_checkOut2_CheckStay4");
            objData = objXML.CreateTextNode(All0_CheckIn1_checkOut2_CheckStay4.ToString());
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            //iDisplayMode
            objTempElement = objXML.CreateElement("iDisplayMode");
            objData = objXML.CreateTextNode(DetailedMode0_ResCenterMode1.ToString());
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            //bEchResGetColor
            bool bCustomColour = false;
            // The flag turns on only when the parameter text equals "True" exactly, as
            // bool.ToString prints it. Any other text, or an exception while reading the
            // parameter, leaves it at 0.
            try { bCustomColour = _mdb.GetParam("bEchResGetColor") == true.ToString(); }
            catch { }
            objTempElement = objXML.CreateElement("bEchResGetColor");
            objData = objXML.CreateTextNode(bCustomColour ? "1" : "0");
            objTempElement.AppendChild(objData);
            objRootElement.AppendChild(objTempElement);

            for (int i2 = 0; i2 < arrDayRemarks.Length; i2++)
            {
                objTempElement = objXML.CreateElement("DayRemark");
                objRootElement.AppendChild(objTempElement);

                objSubItemElement = objXML.CreateElement("Line");
                objData = objXML.CreateTextNode(arrDayRemarks[i2]);
                objSubItemElement.AppendChild(objData);
                objTempElement.AppendChild(objSubItemElement);
            }

            for (int i2 = 0; i2 < dvSubItems.Count; i2++)
            {
                drSubItems = dvSubItems[i2];
                // Sub-item rows arrive grouped by item, so a change of iItemId closes the open
                // Item with its totals and opens a new one. idItemId starts at 0, which assumes
                // item ids are positive.
                if (idItemId != Convert.ToInt16(drSubItems["iItemId"]))
                {
                    if (idItemId > 0)
                    {
                        // iItemQty and iItemVacancy are the totals summed over the closing item's
                        // sub-items further down this loop.
                        objLineElement = objXML.CreateElement("iItemQty");
                        objData = objXML.CreateTextNode(iNumOfOthers.ToString());
                        objLineElement.AppendChild(objData);
                        objItemElement.AppendChild(objLineElement);

                        objLineElement = objXML.CreateElement("iItemVacancy");
                        objData = objXML.CreateTextNode(iTotalOthers.ToString());
                        objLineElement.AppendChild(objData);
                        objItemElement.AppendChild(objLineElement);
                    }

                    // items
                    objItemElement = objXML.CreateElement("Item");
                    // Each Item element is attached to root as soon as it opens. Its totals are
                    // appended only when it closes, so they follow all of its SubItem elements.
                    objRootElement.AppendChild(objItemElement);

                    objLineElement = objXML.CreateElement("iItemId");
                    objData = objXML.CreateTextNode(drSubItems["iItemId"].ToString());
                    objLineElement.AppendChild(objData);
                    objItemElement.AppendChild(objLineElement);

                    objLineElement = objXML.CreateElement("sItemName");
                    // Names are unescaped from "&amp;" because the text node escapes '&' again
                    // when serialized. Without this, a stored "&amp;" would come out as
                    // "&amp;amp;".
                    objData = objXML.CreateTextNode(drSubItems["sItemName"].ToString().Replace("&amp;", "&"));
                    objLineElement.AppendChild(objData);
                    objItemElement.AppendChild(objLineElement);

                    bool bExit = false;
                    int iRow;
                    // Scans every sub-item row in the table, not just the view, for one of this
                    // item that allows overbooking. The first hit stops the scan.
                    for (iRow = 0; !bExit && iRow < dsSubItems.Tables[0].Rows.Count; iRow++)
                    {
                        if (Convert.ToInt16(drSubItems["iItemId"]) == Convert.ToInt16(dsSubItems.Tables[0].Rows[iRow]["iItemId"]))
                        {
                            if (Convert.ToBoolean(dsSubItems.Tables[0].Rows[iRow]["bSIAllowOverBooking"]))
                            {
                                bExit = true;
                            }
                        }
                    }
                    short iSIAllowOverBooking = 0;
                    if (bExit)
                    {
                        iSIAllowOverBooking = 1;
                    }
                    objLineElement = objXML.CreateElement("iOverBookingStatus");
                    // An item-level iOverBookingStatus of -1 defers to its sub-items: it becomes 1
                    // if any of them allows overbooking, and 0 otherwise. Any other value is
                    // written unchanged.
                    objData = objXML.CreateTextNode(Convert.ToInt16(drSubItems["iOverBookingStatus"]) == -1 ? iSIAllowOverBooking.ToString() : drSubItems["iOverBookingStatus"].ToString());
                    objLineElement.AppendChild(objData);
                    objItemElement.AppendChild(objLineElement);

                    iTotalOthers = iNumOfOthers = 0;
                    idItemId = Convert.ToInt16(drSubItems["iItemId"]);
                }

                //sub items
                objSubItemElement = objXML.CreateElement("SubItem");
                objItemElement.AppendChild(objSubItemElement);

                objLineElement = objXML.CreateElement("iItemId");
                objData = objXML.CreateTextNode(drSubItems["iItemId"].ToString());
                objLineElement.AppendChild(objData);
                objSubItemElement.AppendChild(objLineElement);

                objLineElement = objXML.CreateElement("iSubItemId");
                objData = objXML.CreateTextNode(drSubItems["iSubItemId"].ToString());
                objLineElement.AppendChild(objData);
                objSubItemElement.AppendChild(objLineElement);

                objLineElement = objXML.CreateElement("sSubItemName");
                objData = objXML.CreateTextNode(drSubItems["sSubItemName"].ToString().Replace("&amp;", "&"));
                objLineElement.AppendChild(objData);
                objSubItemElement.AppendChild(objLineElement);

                objLineElement = objXML.CreateElement("bHide");
                objData = objXML.CreateTextNode(Convert.ToBoolean(drSubItems["bHide"]) ? "1" : "0");
                objLineElement.AppendChild(objData);
                objSubItemElement.AppendChild(objLineElement);

                objLineElement = objXML.CreateElement("iVacancy");
                // iVacancy carries iQty, which the vacancy merge above may have overwritten with
                // the queried vacancy. The iQty element further down comes from iQty2 instead.
                objData = objXML.CreateTextNode(drSubItems["iQty"].ToString());
                objLineElement.AppendChild(objData);
                objSubItemElement.AppendChild(objLineElement);

                bDorm = Convert.ToBoolean(drSubItems["bDorm"]);

                objLineElement = objXML.CreateElement("bDorm");
                objData = objXML.CreateTextNode(bDorm ? "1" : "0");
                objLineElement.AppendChild(objData);
                objSubItemElement.AppendChild(objLineElement);

                // A dorm adds one unit to the item vacancy when it has any vacancy, and one unit
                // to the item quantity; regular sub-items add their full numbers. An item with a
                // regular sub-item of vacancy 3 and quantity 5, plus a dorm of vacancy 4, gets
                // iItemVacancy 4 and iItemQty 6.
                if (!bDorm)
                {
                    iTotalOthers += Convert.ToInt32(drSubItems["iQty"]);
                }
                else
                {

                    iTotalOthers += Convert.ToInt32(drSubItems["iQty"]) > 0 ? 1 : 0;

                    drSubItems["iQty"].ToString();
                    // Only dorm sub-items carry an iBeds element.
                    objLineElement = objXML.CreateElement("iBeds");
                    objData = objXML.CreateTextNode(drSubItems["iBeds"].ToString());
                    objLineElement.AppendChild(objData);
                    objSubItemElement.AppendChild(objLineElement);
                }

                objLineElement = objXML.CreateElement("bResWithNoLina");
                objData = objXML.CreateTextNode(drSubItems["bResWithNoLina"].ToString());
                objLineElement.AppendChild(objData);
                objSubItemElement.AppendChild(objLineElement);

                objLineElement = objXML.CreateElement("iQty");
                objData = objXML.CreateTextNode(drSubItems["iQty2"].ToString());
                objLineElement.AppendChild(objData);
                objSubItemElement.AppendChild(objLineElement);

                if (!bDorm)
                {
                    iNumOfOthers += Convert.ToInt32(drSubItems["iQty2"]);
                }
                else
                {
                    // others
                    iNumOfOthers++;
                }

                // items' reservations
                while ((i4 < dvReservations.Count) && (Convert.ToInt32(drSubItems["iSubItemId"]) == Convert.ToInt32(dvReservations[i4]["iSubItemId"])))
                {
                    objLineElement = objXML.CreateElement("Reservation");
                    objSubItemElement.AppendChild(objLineElement);

                    drReservations = dvReservations[i4];

                    objTempElement = objXML.CreateElement("iItemId");
                    objData = objXML.CreateTextNode(drReservations["iItemId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    iOrderId = Convert.ToInt32(drReservations["iOrderId"]);
                    // Lines of a foreign item, seen without reservation-management permission and
                    // without an agent, get a negated order id, so 1234 becomes -1234. Zero and
                    // negative ids stay unchanged, which leaves the sign free to mark such lines.
                    if (Convert.ToBoolean(drReservations["bForignItem"]) && !Convert.ToBoolean(drReservations["bResMngPermission"]) && iOrderId > 0 && Convert.ToInt16(drReservations["iAgentId"]) <= 0)  //foreign
                        iOrderId = -(iOrderId);
                    objTempElement = objXML.CreateElement("iOrderId");
                    objData = objXML.CreateTextNode(iOrderId.ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);
                    drReservations["bForignItem"].ToString();

                    objTempElement = objXML.CreateElement("iLineType");
                    objData = objXML.CreateTextNode(drReservations["iLineType"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iShortOrderId");
                    objData = objXML.CreateTextNode(drReservations["iShortOrderId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iNights");
                    objData = objXML.CreateTextNode(drReservations["iNights"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iNight");
                    objData = objXML.CreateTextNode(drReservations["iNight"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iCheckInOut");
                    objData = objXML.CreateTextNode(drReservations["iCheckInOut"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iUserId");
                    objData = objXML.CreateTextNode(drReservations["iUserId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("sUserName");
                    objData = objXML.CreateTextNode(drReservations["sUserName"].ToString().Replace("&amp;", "&"));
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iReservationsLineId");
                    objData = objXML.CreateTextNode(drReservations["iLineId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iResLineId");
                    objData = objXML.CreateTextNode(drReservations["iResLineId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    // If one of the three columns cannot be converted, that flag and the flags
                    // after it stay false. The grid writes all three as 1 or 0.
                    bool bPaid = false;
                    bool bCoupon_ = false;
                    bool bCouponRecieved_ = false;
                    try
                    {
                        bPaid = Convert.ToBoolean(drReservations["bPaid"]);
                        bCoupon_ = Convert.ToBoolean(drReservations["bCoupon"]);
                        bCouponRecieved_ = Convert.ToBoolean(drReservations["bCouponRecieved"]);
                    }
                    catch { }

                    objTempElement = objXML.CreateElement("bPaid");
                    objData = objXML.CreateTextNode((bPaid ? 1 : 0).ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iInvoiceStatus");
                    objData = objXML.CreateTextNode(drReservations["iInvoiceStatus"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iResMode");
                    objData = objXML.CreateTextNode(drReservations["iResMode"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iOTH_HU");
                    objData = objXML.CreateTextNode(drReservations["iOTH_HU"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iRoomStatus");
                    objData = objXML.CreateTextNode(drReservations["iRoomStatus"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("bCoupon");
                    objData = objXML.CreateTextNode((bCoupon_ ? 1 : 0).ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("bCouponRecieved");
                    objData = objXML.CreateTextNode((bCouponRecieved_ ? 1 : 0).ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iRoomId");
                    objData = objXML.CreateTextNode(drReservations["iRoomId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("sRoomName");
                    objData = objXML.CreateTextNode(drReservations["sRoomName"].ToString().Replace("&amp;", "&"));
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iPackageId");
                    objData = objXML.CreateTextNode(drReservations["iPackageId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iFlag");
                    objData = objXML.CreateTextNode(drReservations["iFlag"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iAgentId");
                    objData = objXML.CreateTextNode(drReservations["iAgentId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    string sAgentName = "";
                    short iAgentId = 0;
                    try
                    {
                        iAgentId = Convert.ToInt16(drReservations["iAgentId"]);
                    }
                    catch { }
                    // Agent names cost one query per row that has an agent. The lookup uses the
                    // parent of the requested iItemId, not the row's own item, and sAgentName is
                    // added only when the agent exists with a positive client id.
                    if (iAgentId > 0)
                    {
                        sql = "select count(*), max(iClientId) as iClientId from Agents where iItemId = @iItemId and iAgentId = @iAgentId";
                        sql = sql.Replace("@iItemId", _Token.GetItem((short)iItemId).iParentItemId.ToString());
                        sql = sql.Replace("@iAgentId", iAgentId.ToString());
                        DataSet ds_ = _mdb.ds(sql);
                        if (Convert.ToInt32(ds_.Tables[0].Rows[0][0]) > 0)
                        {
                            int iAgClientId = Convert.ToInt32(ds_.Tables[0].Rows[0][1]);
                            if (iAgClientId > 0)
                            {
                                sAgentName = _mdb.sClientName(Convert.ToInt16(iItemId), iAgClientId);
                                objTempElement = objXML.CreateElement("sAgentName");
                                objData = objXML.CreateTextNode(sAgentName);
                                objTempElement.AppendChild(objData);
                                objLineElement.AppendChild(objTempElement);
                            }
                        }
                    }

                    // Remark data is attached only to lines with iCheckInOut -1 or 2. The row's
                    // sRemark column is not read here, so only the private and room remarks can
                    // set bHasRemarks.
                    if (Convert.ToInt32(drReservations["iCheckInOut"]) == -1 || Convert.ToInt32(drReservations["iCheckInOut"]) == 2)
                    {
                        string sRemark = "";
                        string sPrivateRemark = "";
                        string sRoomRemark = "";
                        sRemark = "";
                        try
                        {
                            sPrivateRemark = drReservations["sPrivateRemark"].ToString();
                            sRoomRemark = drReservations["sRoomRemark"].ToString();
                        }
                        catch { }
                        bool bHasRemark = false;
                        if (sRemark.Length > 0 || sPrivateRemark.Length > 0 || sRoomRemark.Length > 0)
                            bHasRemark = true;

                        objTempElement = objXML.CreateElement("bHasRemarks");
                        objData = objXML.CreateTextNode(bHasRemark ? "1" : "0");
                        objTempElement.AppendChild(objData);
                        objLineElement.AppendChild(objTempElement);

                        if (bHasRemark)
                        {
                            // Non-empty remarks are joined with newlines in a fixed order, so a
                            // private remark "X" and a room remark "Y" give "X\nY".
                            string sTemp = "";
                            if (sRemark.Length > 0)
                            {
                                sTemp += sRemark;
                            }
                            if (sPrivateRemark.Length > 0)
                            {
                                if (sTemp.Length > 0) sTemp += "\n";
                                sTemp += sPrivateRemark;
                            }
                            if (sRoomRemark.Length > 0)
                            {
                                if (sTemp.Length > 0) sTemp += "\n";
                                sTemp += sRoomRemark;
                            }
                            objTempElement = objXML.CreateElement("sRemark");
                            objData = objXML.CreateTextNode(sTemp);
                            objTempElement.AppendChild(objData);
                            objLineElement.AppendChild(objTempElement);
                        }
                        else
                        {
                            objTempElement = objXML.CreateElement("bHasRemarks");
                            objData = objXML.CreateTextNode(0.ToString());
                            objTempElement.AppendChild(objData);
                            objLineElement.AppendChild(objTempElement);
                        }
                    }

                    drReservations["bRoomClean"].ToString();

                    i4++;
                }
            }
            // The last Item never sees a change of item id, so its totals are written here, after
            // the loop ends.
            if (idItemId > 0)
            {
                objLineElement = objXML.CreateElement("iItemQty");
                objData = objXML.CreateTextNode(iNumOfOthers.ToString());
                objLineElement.AppendChild(objData);
                objItemElement.AppendChild(objLineElement);

                objLineElement = objXML.CreateElement("iItemVacancy");
                objData = objXML.CreateTextNode(iTotalOthers.ToString());
                objLineElement.AppendChild(objData);
                objItemElement.AppendChild(objLineElement);
            }
            // reception
            objSubItemElement = objXML.CreateElement("Reception");
            // The Reception list is appended inside the last Item element written, or under the
            // root when no sub-item row produced an Item element.
            (objItemElement ?? objRootElement).AppendChild(objSubItemElement);

            // reception rooms' reservations
            dvReservations = dsReservations.Tables[0].DefaultView;

            // The reception list reuses the same default view, so this re-sort replaces the grid's
            // order. The caller's expression must name existing columns, or DataView throws.
            dvReservations.Sort = sReceptionFormat_SortBy;

            // sRoomsList collects one key per emitted reception row. It is written as the last
            // child of Reception, and stays empty when no row is emitted.
            string sRoomsList = "";

            for (int i4_ = 0; i4_ < dvReservations.Count; i4_++)
            {
                bool bSkipTroughReservation = false;
                drReservations = dvReservations[i4_];
                short iRoomStatus = 0;
                try { iRoomStatus = Convert.ToInt16(drReservations["iRoomStatus"]);
                } catch { }
                // When bReception_ConsiderRoomStatus is set, rooms already handled for the mode
                // drop out: check-in hides rooms already checked in, check-out hides rooms already
                // checked out, and mode 3 hides rooms not yet checked in. An unreadable status
                // counts as 0.
                if (bReception_ConsiderRoomStatus)
                {
                    if (All0_CheckIn1_checkOut2_CheckStay4 == 1)
                    {
                        bSkipTroughReservation = iRoomStatus == (int)eRoomStatus_t.Checkedin;
                    }
                    else if (All0_CheckIn1_checkOut2_CheckStay4 == 2)
                    {
                        bSkipTroughReservation = iRoomStatus == (int)eRoomStatus_t.Checkedout;
                    }
                    else if (All0_CheckIn1_checkOut2_CheckStay4 == 3)
                    {
                        bSkipTroughReservation = iRoomStatus < (int)eRoomStatus_t.Checkedin;
                    }

                }
                if (!bSkipTroughReservation)
                {
                    // Reception rows form one flat list rather than sitting under their SubItem,
                    // so each row carries its own iSubItemId and sSubItemName.
                    objLineElement = objXML.CreateElement("Reservation");
                    objSubItemElement.AppendChild(objLineElement);

                    objTempElement = objXML.CreateElement("iItemId");
                    objData = objXML.CreateTextNode(drReservations["iItemId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iSubItemId");
                    objData = objXML.CreateTextNode(drReservations["iSubItemId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("sSubItemName");
                    objData = objXML.CreateTextNode(drReservations["sSubItemName"].ToString().Replace("&amp;", "&"));
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    iOrderId = Convert.ToInt32(drReservations["iOrderId"]);
                    // This is the same negation rule as in the grid, and the possibly negated id
                    // also goes into the row's key in sRoomsList.
                    if (Convert.ToBoolean(drReservations["bForignItem"]) && !Convert.ToBoolean(drReservations["bResMngPermission"]) && iOrderId > 0 && Convert.ToInt16(drReservations["iAgentId"]) <= 0)
                        iOrderId = -(iOrderId);
                    objTempElement = objXML.CreateElement("iOrderId");
                    objData = objXML.CreateTextNode(iOrderId.ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);
                    drReservations["bForignItem"].ToString();

                    objTempElement = objXML.CreateElement("iLineType");
                    objData = objXML.CreateTextNode(drReservations["iLineType"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iShortOrderId");
                    objData = objXML.CreateTextNode(drReservations["iShortOrderId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iNights");
                    objData = objXML.CreateTextNode(drReservations["iNights"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iNight");
                    objData = objXML.CreateTextNode(drReservations["iNight"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iCheckInOut");
                    objData = objXML.CreateTextNode(drReservations["iCheckInOut"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iUserId");
                    objData = objXML.CreateTextNode(drReservations["iUserId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    short iAgentId = 0;
                    string sAgentName = "";
                    try
                    {
                        iAgentId = Convert.ToInt16(drReservations["iAgentId"]);
                    }
                    catch { }
                    objTempElement = objXML.CreateElement("iAgentId");
                    objData = objXML.CreateTextNode(iAgentId.ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);
                    if (iAgentId > 0)
                    {
                        sql = "select count(*), max(iClientId) as iClientId from Agents where iItemId = @iItemId and iAgentId = @iAgentId";
                        sql = sql.Replace("@iItemId", _Token.GetItem((short)iItemId).iParentItemId.ToString());
                        sql = sql.Replace("@iAgentId", iAgentId.ToString());
                        DataSet ds_ = _mdb.ds(sql);
                        if (Convert.ToInt32(ds_.Tables[0].Rows[0][0]) > 0)
                        {
                            int iAgClientId = Convert.ToInt32(ds_.Tables[0].Rows[0][1]);
                            if (iAgClientId > 0)
                            {
                                sAgentName = _mdb.sClientName(Convert.ToInt16(iItemId), iAgClientId);
                                objTempElement = objXML.CreateElement("sAgentName");
                                objData = objXML.CreateTextNode(sAgentName);
                                objTempElement.AppendChild(objData);
                                objLineElement.AppendChild(objTempElement);
                            }
                        }
                    }

                    string sUserName = drReservations["sUserName"].ToString().Replace("&amp;", "&"); //Name can be in reservation room

                    objTempElement = objXML.CreateElement("iFlag");
                    objData = objXML.CreateTextNode(drReservations["iFlag"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("sUserName");
                    objData = objXML.CreateTextNode(sUserName);
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);


                    objTempElement = objXML.CreateElement("iReservationsLineId");
                    objData = objXML.CreateTextNode(drReservations["iLineId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iResLineId");
                    objData = objXML.CreateTextNode(drReservations["iResLineId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    // Unlike the grid, bPaid, bCoupon and bCouponRecieved are copied as the
                    // column's own text rather than written as 1 or 0.
                    objTempElement = objXML.CreateElement("bPaid");
                    objData = objXML.CreateTextNode(drReservations["bPaid"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iInvoiceStatus");
                    objData = objXML.CreateTextNode(drReservations["iInvoiceStatus"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iResMode");
                    objData = objXML.CreateTextNode(drReservations["iResMode"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iOTH_HU");
                    objData = objXML.CreateTextNode(drReservations["iOTH_HU"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iRoomStatus");
                    objData = objXML.CreateTextNode(drReservations["iRoomStatus"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("bCoupon");
                    objData = objXML.CreateTextNode(drReservations["bCoupon"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("bCouponRecieved");
                    objData = objXML.CreateTextNode(drReservations["bCouponRecieved"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iRoomId");
                    objData = objXML.CreateTextNode(drReservations["iRoomId"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("sRoomName");
                    objData = objXML.CreateTextNode(drReservations["sRoomName"].ToString().Replace("&amp;", "&"));
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    // iRowItemId selects the cleaning cache of the row's own item further down.
                    iRowItemId = Convert.ToInt16(drReservations["iItemId"]);
                    bool bRoomClean = Convert.ToBoolean(drReservations["bRoomClean"]);
                    objTempElement = objXML.CreateElement("bRoomClean");
                    objData = objXML.CreateTextNode(drReservations["bRoomClean"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    // Rooms not marked clean get a cleaning description and colour. Without a
                    // positive iRoomCleanId, or when the cache lookup throws, the description
                    // stays empty and the colour stays "red". The colour itself comes from the
                    // cleaning entry's sShortDesc.
                    if (!bRoomClean)
                    {
                        string sCleanDesc = "";
                        string sCleanColor = "red";
                        try
                        {
                            short iRoomCleanId = Convert.ToInt16(drReservations["iRoomCleanId"]);
                            if (iRoomCleanId > 0)
                            {
                                CClean cln = _Token.CashRipo[iRowItemId].lstCleanings[iRoomCleanId];
                                sCleanDesc = cln.sDesc;
                                sCleanColor = cln.sShortDesc;

                            }
                        }
                        catch { }
                        objTempElement = objXML.CreateElement("sCleanDesc");
                        objData = objXML.CreateTextNode(sCleanDesc);
                        objTempElement.AppendChild(objData);
                        objLineElement.AppendChild(objTempElement);

                        objTempElement = objXML.CreateElement("sCleanColor");
                        objData = objXML.CreateTextNode(sCleanColor);
                        objTempElement.AppendChild(objData);
                        objLineElement.AppendChild(objTempElement);
                    }

                    objTempElement = objXML.CreateElement("bResWithNoLina");
                    objData = objXML.CreateTextNode(drReservations["bResWithNoLina"].ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iAgentId");
                    objData = objXML.CreateTextNode((iAgentId).ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    // sAgentName is written on every reception row, and is empty when no agent
                    // name was found above.
                    objTempElement = objXML.CreateElement("sAgentName");
                    objData = objXML.CreateTextNode((sAgentName).ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    int iAdults = 0;
                    int iChilds = 0;
                    // If iAdults cannot be read, both counts stay 0; if only iChilds fails, the
                    // adult count is kept.
                    try
                    {
                        iAdults = Convert.ToInt32(drReservations["iAdults"]);
                        iChilds = Convert.ToInt32(drReservations["iChilds"]);
                    }
                    catch { }
                    objTempElement = objXML.CreateElement("iAdults");
                    objData = objXML.CreateTextNode((iAdults).ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    objTempElement = objXML.CreateElement("iChilds");
                    objData = objXML.CreateTextNode((iChilds).ToString());
                    objTempElement.AppendChild(objData);
                    objLineElement.AppendChild(objTempElement);

                    // Reception rows carry remarks only in check-in mode. Here the sRemark column
                    // is read as well and, unlike in the grid, without a guard, so the query must
                    // return all three remark columns in that mode.
                    if (All0_CheckIn1_checkOut2_CheckStay4 == 1) //check in Sec
                    {
                        string sRemark = "";
                        string sPrivateRemark = "";
                        string sRoomRemark = "";
                        sRemark = drReservations["sRemark"].ToString();
                        sPrivateRemark = drReservations["sPrivateRemark"].ToString();
                        sRoomRemark = drReservations["sRoomRemark"].ToString();
                        bool bHasRemark = false;
                        if (sRemark.Length > 0 || sPrivateRemark.Length > 0 || sRoomRemark.Length > 0)
                            bHasRemark = true;

                        objTempElement = objXML.CreateElement("bHasRemarks");
                        objData = objXML.CreateTextNode(bHasRemark ? "1" : "0");
                        objTempElement.AppendChild(objData);
                        objLineElement.AppendChild(objTempElement);

                        if (bHasRemark)
                        {
                            string sTemp = "";
                            if (sRemark.Length > 0)
                            {
                                sTemp += sRemark;
                            }
                            if (sPrivateRemark.Length > 0)
                            {
                                if (sTemp.Length > 0) sTemp += "\n";
                                sTemp += sPrivateRemark;
                            }
                            if (sRoomRemark.Length > 0)
                            {
                                if (sTemp.Length > 0) sTemp += "\n";
                                sTemp += sRoomRemark;
                            }
                            objTempElement = objXML.CreateElement("sRemark");
                            objData = objXML.CreateTextNode(sTemp);
                            objTempElement.AppendChild(objData);
                            objLineElement.AppendChild(objTempElement);
                        }
                    }
                    else
                    {
                        objTempElement = objXML.CreateElement("bHasRemarks");
                        objData = objXML.CreateTextNode(0.ToString());
                        objTempElement.AppendChild(objData);
                        objLineElement.AppendChild(objTempElement);
                    }

                    string sFamilyId = "";
                    // Each row key joins item, order id (negated for foreign lines), line type and
                    // line id with '^', and the keys are joined with '~'. Two rows would give
                    // something like "3^-1234^1^7~3^88^1^2".
                    sFamilyId = drReservations["iItemId"].ToString() + "^" +iOrderId.ToString() + "^" + drReservations["iLineType"].ToString() + "^" +
                                drReservations["iLineId"].ToString();
                    if (sRoomsList.Length > 0)
                        sRoomsList += "~";
                    sRoomsList += sFamilyId;



                }
            }
            objTempElement = objXML.CreateElement("sRoomsList");
            objData = objXML.CreateTextNode(sRoomsList);
            objTempElement.AppendChild(objData);
            objSubItemElement.AppendChild(objTempElement);

            // OuterXml returns the whole document, declaration included, as one string.
            return objXML.OuterXml;
        }

    }
}
