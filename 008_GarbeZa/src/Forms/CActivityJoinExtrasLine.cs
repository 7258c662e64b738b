using System.Data;
using EZdb;

namespace GarbeZa.Forms
{
    /// <summary>
    /// One link of ActivitiesJoinExtras: an activity (iActivityItemId, iActivityId) joined to an extra
    /// (iExtraItemId, iExtraId). Written through the central server when _Service is set, else into
    /// the local database (_mdb).
    /// </summary>
    public class CActivityJoinExtrasLine
    {
        public short iActivityItemId;
        public short iActivityId;
        public short iExtraItemId;
        public short iExtraId;
        public bool bStatus = true;
        public CMdb _mdb;
        public CWebService _Service;

        /// <summary>Adds the link (or sets it active again); false when it failed.</summary>
        public bool Ins()
        {
            bStatus = true;
            return Write();
        }

        /// <summary>Removes the link; false when it failed.</summary>
        public bool Del()
        {
            bStatus = false;
            if (_Service != null)
            {
                return Write();
            }
            return _mdb.Execute("delete from ActivitiesJoinExtras where iActivityItemId = @iActivityItemId and iActivityId = @iActivityId and iExtraItemId = @iExtraItemId and iExtraId = @iExtraId", Params()) > 0;
        }

        private bool Write()
        {
            if (_Service != null)
            {
                return _Service.InsUpdActivitiesJoinExtras(iExtraItemId, iActivityItemId, iActivityId, iExtraItemId, iExtraId, bStatus) > 0;
            }
            EzSqlParam[] aParams = Params();
            int iRows = _mdb.Execute("update ActivitiesJoinExtras set bStatus = @bStatus, dtRepl = getdate() where iActivityItemId = @iActivityItemId and iActivityId = @iActivityId and iExtraItemId = @iExtraItemId and iExtraId = @iExtraId", aParams);
            if (iRows == 0)
            {
                iRows = _mdb.Execute("insert into ActivitiesJoinExtras (iItemId, iActivityItemId, iActivityId, iExtraItemId, iExtraId, bStatus, dtRepl) values (@iExtraItemId, @iActivityItemId, @iActivityId, @iExtraItemId, @iExtraId, @bStatus, getdate())", aParams);
            }
            return iRows > 0;
        }

        private EzSqlParam[] Params()
        {
            return new EzSqlParam[] {
                new EzSqlParam(SqlDbType.SmallInt, iActivityItemId, "@iActivityItemId"),
                new EzSqlParam(SqlDbType.SmallInt, iActivityId, "@iActivityId"),
                new EzSqlParam(SqlDbType.SmallInt, iExtraItemId, "@iExtraItemId"),
                new EzSqlParam(SqlDbType.SmallInt, iExtraId, "@iExtraId"),
                new EzSqlParam(SqlDbType.Bit, bStatus, "@bStatus") };
        }
    }
}
