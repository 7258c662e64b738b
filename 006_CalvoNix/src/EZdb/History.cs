using System;
using System.Data;
using EZMisc;

namespace EZdb
{
    /// <summary>The change history of reservation lines (ResLinesHistory): a base copy, then each change.</summary>
    public static class History
    {
        /// <summary>Keeps the line as it is now, as the base the later changes are read against.</summary>
        public static bool ResLinesHistory_InsertBaseLine(CInfoToken Token, CMdb mdb, short iItemId, int iLineId)
        {
            if (mdb.ExecuteIntScalar("select count(*) from ResLinesHistory where iItemId = " + iItemId.ToString() + " and iLineId = " + iLineId.ToString()) > 0) return true;
            return ResLinesHistory_Log(Token, mdb, iItemId, iLineId, 0, "", (short)Token.iCurrUserId, DateTime.Now);
        }
        /// <summary>Records a change of the line: which columns (iColsChanged bits) and their values.</summary>
        public static bool ResLinesHistory_Log(CInfoToken Token, CMdb mdb, short iItemId, int iLineId, int iColsChanged, string sHistoryValue, short iUserId, DateTime dtCreated)
        {
            return mdb.ExecuteSQL("insert into ResLinesHistory (iItemId, iLineId, iColsChanged, sHistoryValue, iUpdateBy, dtCreated, dtRepl) values (@iItemId, @iLineId, @iColsChanged, @sHistoryValue, @iUpdateBy, @dtCreated, @dtCreated)",
                new[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iLineId, "@iLineId"), new EzSqlParam(SqlDbType.Int, iColsChanged, "@iColsChanged"),
                    new EzSqlParam(SqlDbType.NVarChar, sHistoryValue ?? "", "@sHistoryValue"), new EzSqlParam(SqlDbType.SmallInt, iUserId, "@iUpdateBy"), new EzSqlParam(SqlDbType.DateTime, dtCreated, "@dtCreated") });
        }
    }
}
