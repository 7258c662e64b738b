using System;
using System.Data;

using EldeTro;
using EZMisc;
using EZdb;
using GarbeZa.MyClasses;

namespace MidaLia
{
    /// <summary>
    /// The room board's copy in memory of the reservation lines (section 0 of "RoomsBoard"), from
    /// the first day of the month it was made in (dtStartAt) onwards. Fill reloads it when a
    /// replication brought data since the last load (or when forced); the board then reads its
    /// periods from here instead of querying the database each time.
    /// </summary>
    public class CCalendarRooms_InMemoryList
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private CSubItemList _lstSubItems;
        private DateTime _dtStartAt;
        private DateTime _dtLastRepl = Convert.ToDateTime("2001-01-01");
        private DataTable _tbl;

        public CCalendarRooms_InMemoryList(CInfoToken a_Token, CMdb a_mdb, CSubItemList a_lstSubItems)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _lstSubItems = a_lstSubItems;
            _dtStartAt = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        }

        public DateTime dtStartAt { get { return _dtStartAt; } }

        public bool Fill()
        {
            return Fill(false);
        }

        public bool Fill(bool bForceLoad)
        {
            DateTime dtReplAll = Convert.ToDateTime("2001-01-01");
            try
            {
                dtReplAll = _mdb.GetdtParam(_Token.iLoginItemId, "dtLastReplLocalTime");
            }
            catch
            {
            }
            if (_tbl != null && !bForceLoad && !(dtReplAll.AddSeconds(10) > _dtLastRepl))
                return true;

            try
            {
                string sSQL = _mdb.SQLQuery("RoomsBoard").Split(Convert.ToChar("~"))[0];
                sSQL = _mdb.RemoveRemarks(sSQL);
                sSQL = sSQL.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
                sSQL = sSQL.Replace("@iSubItemId", "0");
                sSQL = sSQL.Replace("@iItemBranchId", "0");
                sSQL = sSQL.Replace("@dtStart", _dtStartAt.ToString("yyyy-MM-dd"));
                sSQL = sSQL.Replace("@dtEnd", "9999-12-31");
                DataSet ds = _mdb.ds(sSQL);
                _tbl = ds.Tables[0];
                _dtLastRepl = DateTime.Now;
                return true;
            }
            catch (Exception exp)
            {
                CLogger.LogErr("CCalendarRooms_InMemoryList.Fill", exp);
                return false;
            }
        }

        /// <summary>
        /// The lines of [dtStart, dtEnd] as the board's query gives them: with a room
        /// (bNoRoom false) or without one (bNoRoom true). iNight is counted from dtStart.
        /// </summary>
        public DataView dv(bool bHeadOffice, Int16 iItemId, DateTime dtStart, DateTime dtEnd, DateTime dtDate, CRoomsBoardFilter Filter, bool bNoRoom)
        {
            DataTable tbl = _tbl.Clone();
            foreach (DataRow dr in _tbl.Rows)
            {
                if (!bHeadOffice && Convert.ToInt16(dr["iItemId"]) != iItemId)
                    continue;
                int iRoomId = dr["i_RoomId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["i_RoomId"]);
                if (bNoRoom ? iRoomId != 0 : iRoomId <= 0)
                    continue;
                if (Filter != null && Filter.iSubItemId > 0 && Convert.ToInt32(dr["iSubItemId"]) != Filter.iSubItemId)
                    continue;
                if (Filter != null && Filter.iItemBranchId > 0 && !InBranch(Convert.ToInt32(dr["iSubItemId"]), Filter.iItemBranchId))
                    continue;
                DateTime dtLineStart = Convert.ToDateTime(dr["dt_Start"]).Date;
                DateTime dtLineEnd = Convert.ToDateTime(dr["dt_End"]).Date;
                if (dtLineEnd < dtLineStart)
                    dtLineEnd = dtLineStart;
                if (dtLineStart > dtEnd.Date || dtLineEnd < dtStart.Date)
                    continue;
                DataRow drNew = tbl.Rows.Add(dr.ItemArray);
                if (tbl.Columns.Contains("iNight"))
                    drNew["iNight"] = (dtStart.Date - dtLineStart).Days;
            }
            return tbl.DefaultView;
        }

        /// <summary>
        /// Day-use stays (ending before they start) starting in [dtStart, dtEnd], with a room.
        /// </summary>
        public DataView dvDayUse(bool bHeadOffice, Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add("iItemId", typeof(Int16));
            tbl.Columns.Add("iRoomId", typeof(Int16));
            tbl.Columns.Add("dtStart", typeof(DateTime));
            tbl.Columns.Add("iRoomStatus", typeof(Int16));
            foreach (DataRow dr in _tbl.Rows)
            {
                if (!bHeadOffice && Convert.ToInt16(dr["iItemId"]) != iItemId)
                    continue;
                int iRoomId = dr["i_RoomId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["i_RoomId"]);
                DateTime dtLineStart = Convert.ToDateTime(dr["dt_Start"]);
                DateTime dtLineEnd = Convert.ToDateTime(dr["dt_End"]);
                if (iRoomId > 0 && dtLineEnd < dtLineStart && dtStart.Date <= dtLineStart.Date && dtLineStart.Date <= dtEnd.Date)
                    tbl.Rows.Add(Convert.ToInt16(dr["iItemId"]), (Int16)iRoomId, dtLineStart, Convert.ToInt16(dr["iRoomStatus"]));
            }
            tbl.DefaultView.Sort = "iItemId, iRoomId, dtStart, iRoomStatus desc";
            return tbl.DefaultView;
        }

        /// <summary>
        /// Lines of orders on a waiting list or quotation (iResMode &gt; 0) that overlap
        /// [dtStart, dtEnd].
        /// </summary>
        public DataView dvWaitingListOrQuotation(bool bHeadOffice, Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add("iItemId", typeof(Int16));
            tbl.Columns.Add("iRoomId", typeof(Int16));
            tbl.Columns.Add("dtStart", typeof(DateTime));
            tbl.Columns.Add("dtEnd", typeof(DateTime));
            tbl.Columns.Add("iResMode", typeof(Int16));
            foreach (DataRow dr in _tbl.Rows)
            {
                if (!bHeadOffice && Convert.ToInt16(dr["iItemId"]) != iItemId)
                    continue;
                if (Convert.ToInt16(dr["iResMode"]) <= 0)
                    continue;
                DateTime dtLineStart = Convert.ToDateTime(dr["dt_Start"]);
                DateTime dtLineEnd = Convert.ToDateTime(dr["dt_End"]);
                if (dtLineStart.Date > dtEnd.Date || dtLineEnd.Date < dtStart.Date)
                    continue;
                int iRoomId = dr["i_RoomId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["i_RoomId"]);
                tbl.Rows.Add(Convert.ToInt16(dr["iItemId"]), (Int16)iRoomId, dtLineStart, dtLineEnd, Convert.ToInt16(dr["iResMode"]));
            }
            return tbl.DefaultView;
        }

        /// <summary>
        /// The line with this reservation line id, or null; setting its i_RoomId moves it in
        /// the list.
        /// </summary>
        public CCalendarRooms_InMemoryList_Line GetLine(Int16 iItemId, int iReservationsLineId)
        {
            if (_tbl == null)
                return null;
            foreach (DataRow dr in _tbl.Rows)
            {
                if (Convert.ToInt16(dr["iItemId"]) == iItemId && Convert.ToInt32(dr["iReservationsLineId"]) == iReservationsLineId)
                    return new CCalendarRooms_InMemoryList_Line(dr);
            }
            return null;
        }

        private bool InBranch(int iSubItemId, int iItemBranchId)
        {
            string s = _mdb.ExecuteScaler("select iItemBranchId from SubItems where iSubItemId = @iSubItemId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, iSubItemId, "@iSubItemId") });
            return s == iItemBranchId.ToString();
        }
    }

    public class CCalendarRooms_InMemoryList_Line
    {
        private DataRow _dr;

        public CCalendarRooms_InMemoryList_Line(DataRow dr)
        {
            _dr = dr;
        }

        public Int16 i_RoomId
        {
            get { return _dr["i_RoomId"] == DBNull.Value ? (Int16)0 : Convert.ToInt16(_dr["i_RoomId"]); }
            set { _dr["i_RoomId"] = value; }
        }

        public Int16 iRoomStatus
        {
            get { return _dr["iRoomStatus"] == DBNull.Value ? (Int16)0 : Convert.ToInt16(_dr["iRoomStatus"]); }
            set { _dr["iRoomStatus"] = value; }
        }
    }
}
