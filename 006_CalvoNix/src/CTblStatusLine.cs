using System;
using System.Data;
using EZdb;

namespace CalvoNix
{
    /// <summary>
    /// One row of tblStatus, the program's small named lists (sTblName, e.g. "RoomsGroup"): an id and its
    /// text. InsUpd writes it into the local database when mdb is set, else through the central server
    /// (Service); a new row (iStatusId below 1) gets the next free id.
    /// </summary>
    public class CTblStatusLine
    {
        public string sTblName;
        public short iStatusId;
        public string sDesc = "";
        public CMdb mdb;
        public CWebService Service;

        public CTblStatusLine(string a_sTblName)
        {
            sTblName = a_sTblName;
        }

        /// <summary>The id written, 0 when it failed.</summary>
        public int InsUpd(short iItemId)
        {
            if (mdb == null)
            {
                return Service.InsUpdtblStatus(iItemId, sTblName, iStatusId, sDesc);
            }
            EzSqlParam pItem = new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId");
            EzSqlParam pTbl = new EzSqlParam(SqlDbType.NVarChar, sTblName, "@sTblName");
            if (iStatusId < 1)
            {
                iStatusId = (short)Math.Max(1, Convert.ToInt32("0" + mdb.ExecuteScaler("select max(iStatusId) + 1 from tblStatus where iItemId = @iItemId and sTblName = @sTblName", new EzSqlParam[] { pItem, pTbl })));
            }
            EzSqlParam[] aParams = new EzSqlParam[] { pItem, pTbl,
                new EzSqlParam(SqlDbType.SmallInt, iStatusId, "@iStatusId"),
                new EzSqlParam(SqlDbType.NVarChar, sDesc, "@sDesc") };
            int iRows = mdb.Execute("update tblStatus set sDesc = @sDesc, dtRepl = getdate() where iItemId = @iItemId and sTblName = @sTblName and iStatusId = @iStatusId", aParams);
            if (iRows == 0)
            {
                iRows = mdb.Execute("insert into tblStatus (iItemId, sTblName, iStatusId, sDesc, dtRepl) values (@iItemId, @sTblName, @iStatusId, @sDesc, getdate())", aParams);
            }
            return iRows > 0 ? iStatusId : 0;
        }
    }

    /// <summary>One client status type (ClientStatusTypes), written through the central server.</summary>
    public class CClientStatusTypeLine
    {
        public short iStatusId;
        public string sDesc = "";
        public CWebService Service;

        public int InsUpd(short iItemId)
        {
            return Service.InsUpdClientStatusType(iItemId, iStatusId, sDesc);
        }
    }
}
