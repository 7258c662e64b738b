using System;
using System.Data;
using EZdb;

namespace GarbeZa.Forms
{
    /// <summary>
    /// One row of ActvTreatTypes (a treatment type of an item). InsUpd writes it through the central
    /// server when Service is set, else into the local database (mdb). A new treatment (iTreatId 0)
    /// gets the item's next free bit (1, 2, 4 ...): treatment ids are ANDed with an attendant's
    /// iTreats mask.
    /// </summary>
    public class CActvTreatType
    {
        public short iItemId;
        public long iTreatId;
        public short iDeptId;
        public string sDesc;
        public bool bActive;
        public string sColor;
        public CMdb mdb;
        public CWebService Service;

        public void Clear()
        {
            iItemId = iDeptId = 0;
            iTreatId = 0;
            sDesc = sColor = "";
            bActive = true;
        }

        /// <summary>The treatment id written, 0 when it failed.</summary>
        public long InsUpd()
        {
            if (Service != null)
            {
                return Service.InsUpdActvTreatTypes(iItemId, iTreatId, iDeptId, sDesc, bActive, sColor);
            }
            EzSqlParam pItem = new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId");
            if (iTreatId <= 0)
            {
                iTreatId = Math.Max(1, Convert.ToInt64("0" + mdb.ExecuteScaler("select max(iTreatId) from ActvTreatTypes where iItemId = @iItemId", new EzSqlParam[] { pItem })) * 2);
            }
            EzSqlParam[] aParams = new EzSqlParam[] {
                pItem,
                new EzSqlParam(SqlDbType.BigInt, iTreatId, "@iTreatId"),
                new EzSqlParam(SqlDbType.SmallInt, iDeptId, "@iDeptId"),
                new EzSqlParam(SqlDbType.NVarChar, sDesc, "@sDesc"),
                new EzSqlParam(SqlDbType.Bit, bActive, "@bActive"),
                new EzSqlParam(SqlDbType.NVarChar, sColor ?? "", "@sColor") };
            int iRows = mdb.Execute("update ActvTreatTypes set iDeptId = @iDeptId, sDesc = @sDesc, bActive = @bActive, sColor = @sColor, dtRepl = getdate() where iItemId = @iItemId and iTreatId = @iTreatId", aParams);
            if (iRows == 0)
            {
                iRows = mdb.Execute("insert into ActvTreatTypes (iItemId, iTreatId, iDeptId, sDesc, bActive, sColor, dtRepl) values (@iItemId, @iTreatId, @iDeptId, @sDesc, @bActive, @sColor, getdate())", aParams);
            }
            return iRows > 0 ? iTreatId : 0;
        }
    }
}
