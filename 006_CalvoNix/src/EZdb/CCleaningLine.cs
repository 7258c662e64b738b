/*
 * Holds a cleaning line bound to the token's item and the local database. InsUpd first gives a new
 * line a number one above the item's highest, then inserts or replaces the row, stamping dtRepl
 * with the time of writing.
 */
using System;
using System.Data;
using EldeTro;
using EZMisc;

namespace EZdb
{
    /// <summary>A scheduled cleaning of a room (CleaningsLines row).</summary>
    public class CCleaningLine : BCCleaningLine
    {
        private readonly CInfoToken _Token;
        private readonly CMdb _mdb;

        public CCleaningLine(short a_iCleanId, CInfoToken Token, CMdb mdb)
        {
            iCleanId = a_iCleanId;
            iItemId = Token.iItemId;
            _Token = Token;
            _mdb = mdb;
        }

        /// <summary>Writes the line (iCleaningId = its iLineId; a new id when 0).</summary>
        public bool InsUpd()
        {
            if (iCleaningId == 0)
            {
                iCleaningId = _mdb.ExecuteIntScalar("select ifnull(max(iLineId), 0) + 1 from CleaningsLines where iItemId = " + iItemId.ToString());
            }
            // With SQLite's insert or replace, a row that clashes with a unique key of an existing
            // row replaces that row instead of failing.
            return _mdb.ExecuteSQL("insert or replace into CleaningsLines (iItemId, iLineId, iCleanId, iOrderId, iRoomId, iTimingType, iTimingTypeValue, dtDate, iLineStatus, iRefLineId, dtRepl)"
                + " values (@iItemId, @iLineId, @iCleanId, @iOrderId, @iRoomId, @iTimingType, @iTimingTypeValue, @dtDate, @iLineStatus, @iRefLineId, @dtRepl)",
                new[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iCleaningId, "@iLineId"), new EzSqlParam(SqlDbType.SmallInt, iCleanId, "@iCleanId"),
                    new EzSqlParam(SqlDbType.Int, iOrderId, "@iOrderId"), new EzSqlParam(SqlDbType.SmallInt, iRoomId, "@iRoomId"), new EzSqlParam(SqlDbType.Int, iTimingType, "@iTimingType"),
                    new EzSqlParam(SqlDbType.Int, iTimingTypeValue, "@iTimingTypeValue"), new EzSqlParam(SqlDbType.DateTime, dtDate, "@dtDate"), new EzSqlParam(SqlDbType.SmallInt, iLineStatus, "@iLineStatus"),
                    new EzSqlParam(SqlDbType.Int, iRefLineId, "@iRefLineId"), new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtRepl") });
        }
    }
}
