/*
 * Lookups on the local database that each run one parameterized query through the small wrappers
 * Text, Int and Q. Text turns a missing value into an empty string and Int turns null or DBNull
 * into 0, so for most public methods "not found" reads as "" or 0 rather than null. The
 * language-aware lookups try the *Lang tables first and fall back to the base table when that
 * gives an empty string. Many list queries take a bHeadOffice flag that, when 1, drops the item
 * filter. An iItemBranchId or iItemId of 0 drops that filter too. Dictionaries of several items'
 * rows are keyed "iItemId~id" so equal ids of different items stay apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EZMisc;

namespace EZdb
{
    /// <summary>One-query lookups of items, sub items, rooms and clients.</summary>
    public partial class CMdb
    {
        /// <summary>
        /// Builds an Int parameter; short ids and bool flags (passed as 1/0) are widened to int
        /// here.
        /// </summary>
        private static EzSqlParam I(string sName, int iValue)
        {
            return new EzSqlParam(SqlDbType.Int, iValue, sName);
        }
        /// <summary>
        /// A null scalar becomes "", so callers test Length &gt; 0; a stored empty string and a
        /// missing row read the same.
        /// </summary>
        private string Text(string sql, params EzSqlParam[] aParams)
        {
            return ScalarText(sql, aParams) ?? "";
        }
        /// <summary>
        /// 0 stands for no row, a null column or a real 0 alike. Any numeric scalar is converted,
        /// and one beyond int range throws OverflowException.
        /// </summary>
        private int Int(string sql, params EzSqlParam[] aParams)
        {
            object o = Scalar(sql, aParams);
            return (o == null || o is DBNull) ? 0 : Convert.ToInt32(o);
        }
        /// <summary>
        /// Callers treat a null DataSet as no result and otherwise read Tables[0].
        /// </summary>
        private DataSet Q(string sql, params EzSqlParam[] aParams)
        {
            return Fill(sql, aParams);
        }

        #region Items
        public string ItemName(short iItemId)
        {
            return Text("select sName from Items where iItemId = @iItemId", I("@iItemId", iItemId));
        }
        /// <summary>The item's name in the language (ItemsLang), else its own name.</summary>
        public string ItemName(short iItemId, eLang_t eLang)
        {
            string s = Text("select sName from ItemsLang where iItemId = @iItemId and iLang = @iLang", I("@iItemId", iItemId), I("@iLang", (int)eLang));
            // An empty or missing translation falls back to the name in Items.
            return s.Length > 0 ? s : ItemName(iItemId);
        }
        public string CityName(short iItemId, eLang_t eLang)
        {
            string s = Text("select sCityName from ItemsLang where iItemId = @iItemId and iLang = @iLang", I("@iItemId", iItemId), I("@iLang", (int)eLang));
            // Same fallback as ItemName: the translated city, else the one in Items.
            return s.Length > 0 ? s : Text("select sCityName from Items where iItemId = @iItemId", I("@iItemId", iItemId));
        }
        /// <summary>The item's phone numbers, "tel1, tel2".</summary>
        public string ItemTels(short iItemId)
        {
            DataSet oDs = Q("select sTel1, sTel2 from Items where iItemId = @iItemId", I("@iItemId", iItemId));
            // A null DataSet or no matching row gives an empty string.
            if (oDs == null || oDs.Tables[0].Rows.Count == 0) return "";
            string s1 = oDs.Tables[0].Rows[0]["sTel1"].ToString(), s2 = oDs.Tables[0].Rows[0]["sTel2"].ToString();
            // The separator appears only when both are set, e.g. "111" and "222" give "111, 222",
            // "111" and "" give "111", "" and "222" give "222"; DBNull columns read as "".
            return s1 + (s1.Length > 0 && s2.Length > 0 ? ", " : "") + s2;
        }
        /// <summary>The item's mail address.</summary>
        public string sEmailAdd(short iItemId)
        {
            return Text("select sEmailAdd from Items where iItemId = @iItemId", I("@iItemId", iItemId));
        }
        public string sWebSite(short iItemId)
        {
            return Text("select sWebSite from Items where iItemId = @iItemId", I("@iItemId", iItemId));
        }
        public int iItemFlag(short iItemId)
        {
            return Int("select iFlag from Items where iItemId = @iItemId", I("@iItemId", iItemId));
        }
        /// <summary>The item's check-in time ("HH:mm", param sCheckInTime), 14:00 when not set.</summary>
        public string sCheckInTime_Default(short iItemId)
        {
            string s = GetParam(iItemId, "sCheckInTime");
            // Both a null and an empty param fall back to the default.
            return string.IsNullOrEmpty(s) ? "14:00" : s;
        }
        /// <summary>The item's check-out time ("HH:mm", param sCheckOutTime), 11:00 when not set.</summary>
        public string sCheckOutTime_Default(short iItemId)
        {
            string s = GetParam(iItemId, "sCheckOutTime");
            return string.IsNullOrEmpty(s) ? "11:00" : s;
        }
        /// <summary>The item's details for a document header: name, address, phones, mail and business number (iHPIndex: which number).</summary>
        public string xmlItemInfo(short iItemId, short iHPIndex, eLang_t eLang)
        {
            DataSet oDs = Q("select sName, sAddress, sCityName, sTel1, sTel2, sFax, sEmailAdd, sWebSite, sHPNumber from Items where iItemId = @iItemId", I("@iItemId", iItemId));
            if (oDs == null || oDs.Tables[0].Rows.Count == 0) return "<ItemInfo />";
            DataRow dr = oDs.Tables[0].Rows[0];
            // The row's sName is overwritten with the name in the requested language before the
            // XML is built.
            dr["sName"] = ItemName(iItemId, eLang);
            // The business number comes from a per-index param, e.g. iHPIndex 2 reads
            // "sHPNumber_2"; when that is empty the Items column is kept.
            string sHP = GetParam(iItemId, "sHPNumber_" + iHPIndex.ToString());
            if (!string.IsNullOrEmpty(sHP)) dr["sHPNumber"] = sHP;
            // Renaming the table and set makes GetXml wrap the row as
            // <ItemInfoSet><ItemInfo>…</ItemInfo></ItemInfoSet>, so the element names match the
            // strings searched below.
            oDs.Tables[0].TableName = "ItemInfo";
            oDs.DataSetName = "ItemInfoSet";
            string sXml = oDs.GetXml();
            int i = sXml.IndexOf("<ItemInfo>");
            // Cuts from the first "<ItemInfo>" to the end of the last "</ItemInfo>", dropping the
            // outer ItemInfoSet element.
            return sXml.Substring(i, sXml.LastIndexOf("</ItemInfo>") + "</ItemInfo>".Length - i);
        }
        #endregion

        #region Sub items and rooms
        public DataSet dsSubItemList(bool bHeadOffice, short iItemId)
        {
            // When @bHeadOffice is 1 the item test is bypassed and the sub items of every item
            // come back, ordered by item, then iSort.
            return Q("select * from SubItems where (@bHeadOffice = 1 or iItemId = @iItemId) order by iItemId, iSort, iSubItemId",
                I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId));
        }
        public Dictionary<int, CSubItem> dicSubItemList(bool bHeadOffice, short iItemId, short iItemBranchId)
        {
            Dictionary<int, CSubItem> dic = new Dictionary<int, CSubItem>();
            // An iItemBranchId of 0 bypasses the branch filter in the same way bHeadOffice
            // bypasses the item filter.
            DataSet oDs = Q("select * from SubItems where (@bHeadOffice = 1 or iItemId = @iItemId) and (@iItemBranchId = 0 or iItemBranchId = @iItemBranchId)",
                I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId), I("@iItemBranchId", iItemBranchId));
            if (oDs == null) return dic;
            foreach (DataRow dr in oDs.Tables[0].Rows)
            {
                CSubItem si = new CSubItem();
                si.iItemId = Convert.ToInt16(dr["iItemId"]);
                si.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                si.sName = dr["sName"].ToString();
                // A DBNull flag reads as false rather than throwing in Convert.ToBoolean.
                si.bDorm = !(dr["bDorm"] is DBNull) && Convert.ToBoolean(dr["bDorm"]);
                si.bMngByBed = !(dr["bMngByBed"] is DBNull) && Convert.ToBoolean(dr["bMngByBed"]);
                // Keyed by iSubItemId alone; a later row with the same iSubItemId replaces an
                // earlier one.
                dic[si.iSubItemId] = si;
            }
            return dic;
        }
        /// <summary>The rooms keyed "iItemId~iRoomId".</summary>
        public Dictionary<string, CRoom> dicRoomsList(bool bHeadOffice, short iItemId, short iItemBranchId)
        {
            Dictionary<string, CRoom> dic = new Dictionary<string, CRoom>();
            // The left join keeps rooms whose sub item row is missing when no branch is given;
            // with a branch filter their S.iItemBranchId is null and they drop out.
            DataSet oDs = Q("select R.iItemId, R.iRoomId, R.iSubItemId, R.sRoomName from tblSIRoomsNames R left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId"
                + " where (@bHeadOffice = 1 or R.iItemId = @iItemId) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId)",
                I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId), I("@iItemBranchId", iItemBranchId));
            if (oDs == null) return dic;
            foreach (DataRow dr in oDs.Tables[0].Rows)
            {
                CRoom r = new CRoom();
                // Room ids are read as short; a stored value beyond short range throws.
                r.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                r.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                r.sRoomName = dr["sRoomName"].ToString();
                // e.g. item 3, room 12 gives the key "3~12".
                dic[dr["iItemId"].ToString() + "~" + r.iRoomId.ToString()] = r;
            }
            return dic;
        }
        /// <summary>The values of a self-defined order field (tblStatus rows of "SelfCustFld_n"), keyed "iItemId~iStatusId".</summary>
        public Dictionary<string, string> dicSelfCustFld(bool bHeadOffice, short iItemId, int iFld)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The field number picks the tblStatus group, e.g. iFld 2 reads rows with sTblName
            // "SelfCustFld_2".
            DataSet oDs = Q("select iItemId, iStatusId, sDesc from tblStatus where sTblName = @sTblName and (@bHeadOffice = 1 or iItemId = @iItemId)",
                P("@sTblName", "SelfCustFld_" + iFld.ToString()), I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId));
            if (oDs == null) return dic;
            foreach (DataRow dr in oDs.Tables[0].Rows)
            {
                // Key as in dicRoomsList, e.g. "5~7" for item 5, status 7.
                dic[dr["iItemId"].ToString() + "~" + dr["iStatusId"].ToString()] = dr["sDesc"].ToString();
            }
            return dic;
        }
        public string SubItemName(int iSubItemId)
        {
            return Text("select sName from SubItems where iSubItemId = @iSubItemId", I("@iSubItemId", iSubItemId));
        }
        public string SubItemName(int iSubItemId, eLang_t eLang)
        {
            string s = Text("select sName from SubItemsLang where iSubItemId = @iSubItemId and iLang = @iLang", I("@iSubItemId", iSubItemId), I("@iLang", (int)eLang));
            // Falls back to the sub item's own name when no translation exists.
            return s.Length > 0 ? s : SubItemName(iSubItemId);
        }
        public bool IsDorm(int iSubItemId)
        {
            // A missing row or null column reads as false.
            return Int("select bDorm from SubItems where iSubItemId = @iSubItemId", I("@iSubItemId", iSubItemId)) != 0;
        }
        public bool IsMngByBed(int iSubItemId)
        {
            return Int("select bMngByBed from SubItems where iSubItemId = @iSubItemId", I("@iSubItemId", iSubItemId)) != 0;
        }
        /// <summary>The number of rooms of the item (0: of all items).</summary>
        public short RoomQty(short iItemId)
        {
            // Passing branch 0 means no branch filter; an iItemId of 0 also matches every item in
            // the query below.
            return RoomQty(iItemId, 0);
        }
        /// <summary>The number of rooms of one room type.</summary>
        public short RoomQty(int iSubItemId)
        {
            // ifnull makes the sum 0 when no sub item matches; unlike the overload below, hidden
            // and excluded rows are counted.
            return (short)Int("select ifnull(sum(iQty), 0) from SubItems where iSubItemId = @iSubItemId", I("@iSubItemId", iSubItemId));
        }
        public short RoomQty(short iItemId, short iItemBranchId)
        {
            // Only sub items with bHide = 0 and bExcStat = 0 are counted.
            return (short)Int("select ifnull(sum(S.iQty), 0) from SubItems S where S.bHide = 0 and S.bExcStat = 0 and (@iItemId = 0 or S.iItemId = @iItemId) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId)",
                I("@iItemId", iItemId), I("@iItemBranchId", iItemBranchId));
        }
        public int iSubItemId(short iItemId, short iRoomId)
        {
            return Int("select iSubItemId from tblSIRoomsNames where iItemId = @iItemId and iRoomId = @iRoomId", I("@iItemId", iItemId), I("@iRoomId", iRoomId));
        }
        public string RoomName(short iItemId, short iRoomId, eLang_t eLang)
        {
            return Text("select sRoomName from tblSIRoomsNames where iItemId = @iItemId and iRoomId = @iRoomId", I("@iItemId", iItemId), I("@iRoomId", iRoomId));
        }
        public DataSet dsPackageRooms(short iItemId, int iPackageId)
        {
            // Only active lines, in iIndex order; the left join matches L.iExtraId to
            // S.iSubItemId, and sName is null when no sub item matches.
            return Q("select L.*, S.sName from PackageLines L left join SubItems S on S.iItemId = L.iItemId and S.iSubItemId = L.iExtraId where L.iItemId = @iItemId and L.iPackageId = @iPackageId and L.bActive = 1 order by L.iIndex",
                I("@iItemId", iItemId), I("@iPackageId", iPackageId));
        }
        public DataSet dsItemExtrasPriceList(short iItemId, int iExtraId)
        {
            return Q("select * from ItemExtrasPriceList where iItemId = @iItemId and iExtraId = @iExtraId", I("@iItemId", iItemId), I("@iExtraId", iExtraId));
        }
        /// <summary>The extras of the item changed since dtFrom.</summary>
        public DataSet dsItemExtrasPriceList(short iItemId, DateTime dtFrom)
        {
            // Rows with a null dtRepl are always included, along with those changed at or after
            // dtFrom.
            return Q("select * from ItemExtrasPriceList where iItemId = @iItemId and (dtRepl is null or dtRepl >= @dtFrom)", I("@iItemId", iItemId), P("@dtFrom", dtFrom));
        }
        /// <summary>Marks the extras that an activity joins (ActivitiesJoinExtras) with bIsJoinActivity.</summary>
        public bool UpdItemExtrasPriceList_bIsJoinActivity()
        {
            // Recomputes the flag on every row: 1 when an active join (bStatus = 1) matches the
            // row's item and extra, otherwise 0, so flags of removed joins are cleared too.
            return ExecuteSQL("update ItemExtrasPriceList set bIsJoinActivity = case when exists (select 1 from ActivitiesJoinExtras J where J.iExtraItemId = ItemExtrasPriceList.iItemId and J.iExtraId = ItemExtrasPriceList.iExtraId and J.bStatus = 1) then 1 else 0 end");
        }
        #endregion

        #region Clients, orders and users
        public string sClientName(short iItemId, int iClientId)
        {
            return Text("select sFullName from Clients where iItemId = @iItemId and iClientId = @iClientId", I("@iItemId", iItemId), I("@iClientId", iClientId));
        }
        /// <summary>A client of the item (kept under the item's client item).</summary>
        public string sClientName(CItem Item, int iClientId)
        {
            // Clients are looked up under the item's iClientItemId, not its own id.
            return sClientName(Item.iClientItemId, iClientId);
        }
        public string sAgentName(CItem Item, int iAgentId)
        {
            // The agent's name is the full name of the client row the agent points to, within the
            // same client item.
            return Text("select C.sFullName from Agents A join Clients C on C.iItemId = A.iItemId and C.iClientId = A.iClientId where A.iItemId = @iItemId and A.iAgentId = @iAgentId",
                I("@iItemId", Item.iClientItemId), I("@iAgentId", iAgentId));
        }
        /// <summary>The client's mail address.</summary>
        public string sEmailAdd(short iItemId, int iClientId)
        {
            return Text("select sEmailAdd from Clients where iItemId = @iItemId and iClientId = @iClientId", I("@iItemId", iItemId), I("@iClientId", iClientId));
        }
        public string sEmailAddByOrderId(short iItemId, int iOrderId, eOrderLineType_t eLineType)
        {
            // The client is joined by iClientId only, after the order is found by item, order id
            // and line type.
            return Text("select C.sEmailAdd from Orders O join Clients C on C.iClientId = O.iClientId where O.iItemId = @iItemId and O.iOrderId = @iOrderId and O.iLineType = @iLineType",
                I("@iItemId", iItemId), I("@iOrderId", iOrderId), I("@iLineType", (int)eLineType));
        }
        public short iClientLang(short iItemId, int iClientId)
        {
            return (short)Int("select iLang from Clients where iItemId = @iItemId and iClientId = @iClientId", I("@iItemId", iItemId), I("@iClientId", iClientId));
        }
        public int iClientIdByOrderId(short iItemId, int iOrderId, eOrderLineType_t eLineType)
        {
            return Int("select iClientId from Orders where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType", I("@iItemId", iItemId), I("@iOrderId", iOrderId), I("@iLineType", (int)eLineType));
        }
        public int iResStatus(short iItemId, int iOrderId, eOrderLineType_t eLineType)
        {
            return Int("select iStatus from Orders where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType", I("@iItemId", iItemId), I("@iOrderId", iOrderId), I("@iLineType", (int)eLineType));
        }
        public int ClientIdByTel(short iItemId, string sTel)
        {
            // When several clients share the phone in either column, the lowest iClientId wins; 0
            // when none match.
            return Int("select min(iClientId) from Clients where iItemId = @iItemId and (sTel1 = @sTel or sTel2 = @sTel)", I("@iItemId", iItemId), P("@sTel", sTel));
        }
        public int ClientIdByEmailAdd(short iItemId, string sEmail)
        {
            // The address is compared in lower case on both sides, so letter case does not matter.
            return Int("select min(iClientId) from Clients where iItemId = @iItemId and lower(sEmailAdd) = lower(@sEmail)", I("@iItemId", iItemId), P("@sEmail", sEmail));
        }
        public DataSet dsClientLight(short iItemId, int iClientId)
        {
            return Q("select * from Clients where iItemId = @iItemId and iClientId = @iClientId", I("@iItemId", iItemId), I("@iClientId", iClientId));
        }
        /// <summary>The item's clients changed since dtFrom.</summary>
        public DataSet dsClientLight(short iItemId, DateTime dtFrom)
        {
            return Q("select * from Clients where iItemId = @iItemId and (dtRepl is null or dtRepl >= @dtFrom)", I("@iItemId", iItemId), P("@dtFrom", dtFrom));
        }
        public DataSet dsClientDetails(short iItemId, int iClientId)
        {
            // Returns exactly what dsClientLight returns for the same client.
            return dsClientLight(iItemId, iClientId);
        }
        public DataSet dsClientList(short iItemId, string sLikeExpr)
        {
            // sLikeExpr is used as given, so the caller supplies any wildcards, e.g. "%abc%".
            return Q("select * from Clients where iItemId = @iItemId and (sFullName like @sLike or sTel1 like @sLike or sTel2 like @sLike or sEmailAdd like @sLike) order by sFullName",
                I("@iItemId", iItemId), P("@sLike", sLikeExpr));
        }
        /// <summary>The client's reservations, cancellations and last reservation date.</summary>
        public DataSet dsClientStatistics(short iItemId, int iClientId)
        {
            // Status 0 counts as a cancellation and any other status as a reservation, over
            // iLineType 0 orders of the item and of items whose parent it is; with no orders the
            // sums and max come back null.
            return Q("select sum(case when iStatus <> 0 then 1 else 0 end) as iReservations, sum(case when iStatus = 0 then 1 else 0 end) as iCancelations, max(dtStart) as dtLastReservation"
                + " from Orders where iLineType = 0 and iClientId = @iClientId and iItemId in (select iItemId from Items where iItemId = @iItemId or iParentItemId = @iItemId)",
                I("@iItemId", iItemId), I("@iClientId", iClientId));
        }
        /// <summary>Adults and children of the order's active reservation lines.</summary>
        public Tuple<short, short> GetOrderPersons(short iItemId, int iOrderId, int iLineType)
        {
            // Only lines with iLineStatus = 1 are summed; ifnull turns an empty sum into 0.
            DataSet oDs = Q("select ifnull(sum(iAdults), 0) as iAdults, ifnull(sum(iChilds), 0) as iChilds from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType and iLineStatus = 1",
                I("@iItemId", iItemId), I("@iOrderId", iOrderId), I("@iLineType", iLineType));
            // A null DataSet or empty table gives (0, 0).
            if (oDs == null || oDs.Tables[0].Rows.Count == 0) return new Tuple<short, short>(0, 0);
            // Totals beyond short range throw in Convert.ToInt16.
            return new Tuple<short, short>(Convert.ToInt16(oDs.Tables[0].Rows[0]["iAdults"]), Convert.ToInt16(oDs.Tables[0].Rows[0]["iChilds"]));
        }
        /// <summary>Future reservations made on this station while off line (dtStart from dtFrom).</summary>
        public int FutureLocalReservationsCount(DateTime dtFrom)
        {
            // Counts iLineType 0 orders with a non-zero status, the bForceOffLine flag set and a
            // start on or after dtFrom.
            return Int("select count(*) from Orders where iLineType = 0 and iStatus <> 0 and bForceOffLine = 1 and dtStart >= @dtFrom", P("@dtFrom", dtFrom));
        }
        public bool UpdReservation_iRoomStatus(short iItemId, int iLineId, eOrderLineType_t eLineType, int iOrderId, short iResLineId, short iRoomStatus)
        {
            // dtUpdate takes the local clock; the result is true only when at least one row
            // changed.
            return Execute("update Reservations set iRoomStatus = @iRoomStatus, dtUpdate = @dtNow where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType and iResLineId = @iResLineId",
                new[] { I("@iRoomStatus", iRoomStatus), P("@dtNow", DateTime.Now), I("@iItemId", iItemId), I("@iOrderId", iOrderId), I("@iLineType", (int)eLineType), I("@iResLineId", iResLineId) }) > 0;
        }
        /// <summary>The user's (clerk's) full name.</summary>
        public string sClerkName2(CItem Item, short iUserId)
        {
            // Users are looked up under the item's iRealParentItemId.
            return Text("select sFullName from Users where iItemId = @iItemId and iUserId = @iUserId", I("@iItemId", Item.iRealParentItemId), I("@iUserId", iUserId));
        }
        #endregion

        #region Dates
        public string HolidayName(bool bHeadOffice, short iItemId, DateTime dtDate)
        {
            // Only the date part of dtDate is compared, and both holiday ends are inclusive.
            return Text("select sDesc from Holidays where (@bHeadOffice = 1 or iItemId = @iItemId) and dtStart <= @dtDate and dtEnd >= @dtDate",
                I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId), P("@dtDate", dtDate.Date));
        }
        /// <summary>The holidays that touch the period.</summary>
        public DataView dvHolidays(CInfoToken Token, short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Holidays of the item or of Token.iParentItemId that overlap the period; dtStart is
            // cut to its date so a holiday ending that day is kept, while dtEnd is used as given.
            DataSet oDs = Q("select * from Holidays where iItemId in (@iItemId, @iParentItemId) and dtStart <= @dtEnd and dtEnd >= @dtStart order by dtStart",
                I("@iItemId", iItemId), I("@iParentItemId", Token.iParentItemId), P("@dtStart", dtStart.Date), P("@dtEnd", dtEnd));
            // A null DataSet gives the view of an empty table, so callers can iterate without a
            // null check.
            return (oDs ?? new DataSet { Tables = { new DataTable() } }).Tables[0].DefaultView;
        }
        public bool IsDtInArray(ArrayList alDates, DateTime dt)
        {
            foreach (object o in alDates)
            {
                // Each element goes through Convert.ToDateTime, so strings are parsed too, and
                // only date parts are compared; an element that cannot convert throws.
                if (Convert.ToDateTime(o).Date == dt.Date) return true;
            }
            return false;
        }
        /// <summary>The joins of a kind from a left id, valid from dtFrom.</summary>
        public DataView dvTblJoin_ByLeftId(short iItemId, eJoinType_t eJoinType, int iLeftId, DateTime dtFrom)
        {
            // Only active joins; rows with a null dtRepl are included as well as those changed
            // since dtFrom.
            DataSet oDs = Q("select * from tblJoins where iItemId = @iItemId and iJoinType = @iJoinType and iLeftId = @iLeftId and bActive = 1 and (dtRepl is null or dtRepl >= @dtFrom)",
                I("@iItemId", iItemId), I("@iJoinType", (int)eJoinType), I("@iLeftId", iLeftId), P("@dtFrom", dtFrom));
            // Same empty-view fallback as dvHolidays.
            return (oDs ?? new DataSet { Tables = { new DataTable() } }).Tables[0].DefaultView;
        }
        #endregion
    }
}
