/*
 * Saves one department row either through the central server or locally. Locally an update is
 * tried first, and an insert follows only when no row matched, so repeated calls with the same id
 * keep a single row.
 */
using System;
using System.Data;
using EZdb;

namespace CalvoNix
{
    /// <summary>
    /// One row of ExtrasDepartments (a department of extras). InsUpd writes it into the local database
    /// when mdb is set, else through the central server (Service). A new department (iDeptId below 0)
    /// gets the next free id from 10 up (0-9 are the fixed departments).
    /// </summary>
    public class CExtraDeptLine
    {
        /// <summary>
        /// A value below 0 marks a department not saved yet; a local InsUpd replaces it with the id
        /// it picks.
        /// </summary>
        public short iDeptId = -1;
        public short iParentDeptId = -1;
        public string sDesc = "";
        public bool bActive = true;
        public short iBonType;
        public short iFireType;
        public int iFlag;
        public string sColor = "";
        public CMdb mdb;
        public CWebService Service;

        /// <summary>The department id written, 0 when it failed.</summary>
        public int InsUpd(short iItemId)
        {
            // Without a local database, Service must be set, and the server's answer is returned
            // as it comes.
            if (mdb == null)
            {
                return Service.InsUpdExtrasDepartments(iItemId, iDeptId, iParentDeptId, sDesc, bActive, iBonType, iFireType, iFlag, sColor);
            }
            EzSqlParam pItem = new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId");
            if (iDeptId < 0)
            {
                // The "0" prefix makes a null result read as 0, and Max lifts anything under 10 to
                // 10. With departments up to 14 the new id is 15; with none, or only ids 0-9, it
                // is 10.
                iDeptId = (short)Math.Max(10, Convert.ToInt32("0" + mdb.ExecuteScaler("select max(iDeptId) + 1 from ExtrasDepartments where iItemId = @iItemId", new EzSqlParam[] { pItem })));
            }
            EzSqlParam[] aParams = new EzSqlParam[] {
                pItem,
                new EzSqlParam(SqlDbType.SmallInt, iDeptId, "@iDeptId"),
                new EzSqlParam(SqlDbType.SmallInt, iParentDeptId, "@iParentDeptId"),
                new EzSqlParam(SqlDbType.NVarChar, sDesc, "@sDesc"),
                new EzSqlParam(SqlDbType.Bit, bActive, "@bActive"),
                new EzSqlParam(SqlDbType.SmallInt, iBonType, "@iBonType"),
                new EzSqlParam(SqlDbType.SmallInt, iFireType, "@iFireType"),
                new EzSqlParam(SqlDbType.Int, iFlag, "@iFlag"),
                new EzSqlParam(SqlDbType.NVarChar, sColor ?? "", "@sColor") };
            int iRows = mdb.Execute("update ExtrasDepartments set iParentDeptId = @iParentDeptId, sDesc = @sDesc, bActive = @bActive, iBonType = @iBonType, iFireType = @iFireType, iFlag = @iFlag, sColor = @sColor, dtRepl = getdate() where iItemId = @iItemId and iDeptId = @iDeptId", aParams);
            if (iRows == 0)
            {
                iRows = mdb.Execute("insert into ExtrasDepartments (iItemId, iDeptId, iParentDeptId, sDesc, bActive, iBonType, iFireType, iFlag, sColor, dtRepl) values (@iItemId, @iDeptId, @iParentDeptId, @sDesc, @bActive, @iBonType, @iFireType, @iFlag, @sColor, getdate())", aParams);
            }
            // The id, possibly just assigned, when a row was updated or inserted; otherwise 0.
            return iRows > 0 ? iDeptId : 0;
        }
    }
}
