using System;
using System.Data;
using EldeTro;
using EZdb;

namespace MidaLia
{
    /// <summary>What a line of the off-line to on-line log (OffLineToOnLineLog.iEntityType) renumbered.</summary>
    public enum eReplEntityType_t
    {
        Client = 1,
        Order = 2,
        Invoice = 3
    }

    /// <summary>
    /// The log of a transfer of an off-line station to on-line (CReplByLocal2): each client, order or
    /// invoice sent gets a line with its local (old) and its server (new) number, under the run's
    /// iTransId; the report RptOffLineToOnLine (CLocalMdb.XmlRptOffLineToOnLine) reads it.
    /// </summary>
    public class ReplicationLogEntity
    {
        private CMdb _mdb;
        private int _iTransId;

        public ReplicationLogEntity(CMdb mdb, int iTransId)
        {
            _mdb = mdb;
            _iTransId = iTransId;
        }

        public bool LogLine(short iItemId, eReplEntityType_t eEntityType, int iOldKey, int iNewKey, short iLineType)
        {
            return _mdb.ExecuteSQL("insert into OffLineToOnLineLog (iItemId, iTransId, iEntityType, iOldKey, iNewKey, iLineType, dtUpdate, dtRepl) values (@iItemId, @iTransId, @iEntityType, @iOldKey, @iNewKey, @iLineType, @dtUpdate, @dtUpdate)",
                new EzSqlParam[] {
                    new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"),
                    new EzSqlParam(SqlDbType.Int, _iTransId, "@iTransId"),
                    new EzSqlParam(SqlDbType.Int, (int)eEntityType, "@iEntityType"),
                    new EzSqlParam(SqlDbType.Int, iOldKey, "@iOldKey"),
                    new EzSqlParam(SqlDbType.Int, iNewKey, "@iNewKey"),
                    new EzSqlParam(SqlDbType.SmallInt, iLineType, "@iLineType"),
                    new EzSqlParam(SqlDbType.DateTime, dt.Now(), "@dtUpdate") });
        }
    }
}
