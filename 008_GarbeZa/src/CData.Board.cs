using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa
{
    public partial class CData
    {
        /// <summary>
        /// The change history of a reservation (ResHistory.xsl): the ResLinesHistory rows of the
        /// order's room lines (iMode 0: iId is the order), or of one room line (otherwise: iId is the
        /// line), newest first, with the room and the clerk who made the change.
        /// </summary>
        public static string xmlResHistory(CMdb mdb, CInfoToken Token, short iItemId, int iId, short iLineType, int iMode)
        {
            string sSql = "select H.dtCreated, H.iLineId, R.iRoomId, ifnull(U.sFullName, '') as sClerk, H.iColsChanged, H.sHistoryValue"
                + " from ResLinesHistory H inner join Reservations R on R.iItemId = H.iItemId and R.iLineId = H.iLineId"
                + " left join Users U on U.iUserId = H.iUpdateBy and U.iItemId = (select case when I.iParentItemId > 0 then I.iParentItemId else I.iItemId end from Items I where I.iItemId = H.iItemId)"
                + " where H.iItemId = @iItemId and R.iLineType = @iLineType and " + (iMode == 0 ? "R.iOrderId = @iId" : "R.iLineId = @iId")
                + " order by H.dtCreated desc";
            DataSet ds = mdb.Fill(sSql, new EzSqlParam[] {
                new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"),
                new EzSqlParam(SqlDbType.SmallInt, iLineType, "@iLineType"),
                new EzSqlParam(SqlDbType.Int, iId, "@iId") });
            return ds == null ? "<NewDataSet></NewDataSet>" : ds.GetXml();
        }

        /// <summary>
        /// The tickets of an extras line (Adds) to print on the ticket printer: one per line, with
        /// the client's name, the extra and its quantities and date.
        /// </summary>
        public static List<CBon_PrnFlightTicket> lstFlightTicket(CInfoToken Token, CMdb mdb, CItem Item, int iAddsLineId, eLang_t eLang)
        {
            List<CBon_PrnFlightTicket> lst = new List<CBon_PrnFlightTicket>();
            DataSet ds = mdb.Fill("select A.iOrderId, A.iLineId, A.iExtraId, A.iQty, A.iQty_Adult, A.iQty_Child, A.dtValue, ifnull(A.sRemark, '') as sRemark,"
                + " ifnull(E.sDesc, A.sAdds) as sExtraDesc, ifnull(C.sFullName, '') as sFullName"
                + " from Adds A left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId"
                + " left join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType"
                + " left join Clients C on C.iItemId = @iParentItemId and C.iClientId = ifnull(O.iClientId, A.iClientId)"
                + " where A.iItemId = @iItemId and A.iLineId = @iLineId",
                new EzSqlParam[] {
                    new EzSqlParam(SqlDbType.SmallInt, Item.iItemId, "@iItemId"),
                    new EzSqlParam(SqlDbType.SmallInt, Item.iParentItemId > 0 ? Item.iParentItemId : Item.iItemId, "@iParentItemId"),
                    new EzSqlParam(SqlDbType.Int, iAddsLineId, "@iLineId") });
            if (ds == null) return lst;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                lst.Add(new CBon_PrnFlightTicket
                {
                    iItemId = Item.iItemId,
                    sFullName = dr["sFullName"].ToString(),
                    sExtraDesc = dr["sExtraDesc"].ToString(),
                    iOrderId = dr.IsNull("iOrderId") ? 0 : Convert.ToInt32(dr["iOrderId"]),
                    iAddsLineId = Convert.ToInt32(dr["iLineId"]),
                    iExtraId = dr.IsNull("iExtraId") ? 0 : Convert.ToInt32(dr["iExtraId"]),
                    sRemark = dr["sRemark"].ToString(),
                    iQty = dr.IsNull("iQty") ? (short)0 : Convert.ToInt16(dr["iQty"]),
                    iQty_Adults = dr.IsNull("iQty_Adult") ? (short)0 : Convert.ToInt16(dr["iQty_Adult"]),
                    iQtyChilds = dr.IsNull("iQty_Child") ? (short)0 : Convert.ToInt16(dr["iQty_Child"]),
                    dtDate = dr.IsNull("dtValue") ? dt.Now() : Convert.ToDateTime(dr["dtValue"])
                });
            }
            return lst;
        }

        /// <summary>
        /// Before the room board is built: a room of the item with a cleaning of today or earlier
        /// still open (CleaningsLines, iLineStatus 1) is not clean, every other room is.
        /// </summary>
        public static bool MarkCleanRooms(CInfoToken Token, CMdb mdb, short iItemId)
        {
            bool bOk = mdb.ExecuteSQL("update TblSIRoomsNames set bClean = case when exists (select 1 from CleaningsLines C where C.iItemId = TblSIRoomsNames.iItemId and C.iRoomId = TblSIRoomsNames.iRoomId"
                + " and C.iLineStatus = 1 and date(C.dtDate) <= date(@dtToday)) then 0 else 1 end where iItemId = @iItemId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.DateTime, dt.Now(), "@dtToday") });
            mdb.Refresh_tmpTblSIRoomsNames();
            return bOk;
        }
    }
}
