/*
 * Closes or reschedules client pop-up notices in the Notices table of the station's own item. Both
 * methods build their parameters through Params, which ties every update to Token.iItemId and the
 * given client and notice, and each runs one update through the shared CMdb. They return false
 * only when the statement fails; an update that matches no row still returns true.
 */
using System;
using System.Data;
using EZMisc;

namespace EZdb
{
    /// <summary>The pop-up notices of clients (Notices table).</summary>
    public class CNotices
    {
        private readonly CInfoToken _Token;
        private readonly CMdb _mdb;

        public CNotices(CInfoToken Token, CMdb mdb)
        {
            _Token = Token;
            _mdb = mdb;
        }
        /// <summary>The notice has popped up: it is done.</summary>
        public bool UpdNoticeJumped(int iClientId, int iNoticeId)
        {
            return _mdb.ExecuteSQL("update Notices set bDone = 1, dtRepl = @dtNow where iItemId = @iItemId and iClientId = @iClientId and iNoticeId = @iNoticeId", Params(iClientId, iNoticeId, DateTime.Now));
        }
        /// <summary>The notice pops up again at dtNotice (sTime: its "HH:mm").</summary>
        public bool UpdNoticeTiming(int iClientId, int iNoticeId, DateTime dtNotice, string sTime)
        {
            EzSqlParam[] aParams = Params(iClientId, iNoticeId, dtNotice);
            // Params gives four parameters, and the array grows by one to carry @sTime. Its @dtNow
            // slot holds dtNotice here, so the statement writes dtNotice into both dtNotice and
            // dtRepl.
            Array.Resize(ref aParams, aParams.Length + 1);
            aParams[aParams.Length - 1] = new EzSqlParam(SqlDbType.NVarChar, sTime, "@sTime");
            return _mdb.ExecuteSQL("update Notices set dtNotice = @dtNow, sTime = @sTime, bDone = 0, dtRepl = @dtNow where iItemId = @iItemId and iClientId = @iClientId and iNoticeId = @iNoticeId", aParams);
        }
        private EzSqlParam[] Params(int iClientId, int iNoticeId, DateTime dt)
        {
            return new[] { new EzSqlParam(SqlDbType.SmallInt, _Token.iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iClientId, "@iClientId"),
                new EzSqlParam(SqlDbType.Int, iNoticeId, "@iNoticeId"), new EzSqlParam(SqlDbType.DateTime, dt, "@dtNow") };
        }
    }
}
