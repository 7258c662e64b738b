using System;
using System.Data;

namespace EZdb
{
    /// <summary>A cleaning chosen by hand for a room of a reservation on a day (CleaningsManual row).</summary>
    public class CCleaningManual
    {
        public short iItemId;
        public short iRoomId;
        public int iOrderId;
        public short iResLineId;
        public short iCleaningId;
        public DateTime dtDate;
        public bool bActive;

        /// <summary>Writes the row in the local database; 1 when done, 0 when not.</summary>
        public int InsUpd(CMdb mdb)
        {
            EzSqlParam[] aParams = {
                new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.SmallInt, iRoomId, "@iRoomId"), new EzSqlParam(SqlDbType.Int, iOrderId, "@iOrderId"),
                new EzSqlParam(SqlDbType.SmallInt, iResLineId, "@iResLineId"), new EzSqlParam(SqlDbType.SmallInt, iCleaningId, "@iCleaningId"), new EzSqlParam(SqlDbType.DateTime, dtDate, "@dtDate"),
                new EzSqlParam(SqlDbType.Bit, bActive ? 1 : 0, "@bActive"), new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtRepl") };
            mdb.ExecuteSQL("delete from CleaningsManual where iItemId = @iItemId and iRoomId = @iRoomId and dtDate = @dtDate", aParams);
            return mdb.ExecuteSQL("insert into CleaningsManual (iItemId, iRoomId, iOrderId, iResLineId, iCleaningId, dtDate, bActive, dtRepl) values (@iItemId, @iRoomId, @iOrderId, @iResLineId, @iCleaningId, @dtDate, @bActive, @dtRepl)", aParams) ? 1 : 0;
        }
        /// <summary>Schedules the cleaning on the central server (for a reservation line's room); its answer (&gt;0 done).</summary>
        public int InsUpd(CWebService Service)
        {
            return Service.SchedManualCleaning(iItemId, (int)EldeTro.eRefType_t.ReservationLine, iRoomId, dtDate, iCleaningId);
        }
    }
}
