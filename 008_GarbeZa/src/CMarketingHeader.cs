using EZdb;
using System;
using System.Data;

namespace GarbeZa
{
    /// <summary>
    /// Holds one marketing record (the header of its follow-up lines, CMarketingLines), keyed by
    /// iItemId plus iLineId, and saves it to the local database or, when Service is set, to the
    /// remote service.
    /// </summary>
    public class CMarketingHeader
    {
        public CMdb mdb;
        public CWebService Service;

        public short iItemId;
        public short iAdvertiserId;
        public short iMarketingStatus;
        public int iLineId;
        public int iClientId;
        public int iContactId;
        public int iClerkId;
        public bool bDeleted;
        public string sDesc = "";

        public CMarketingHeader(CMdb a_mdb)
        {
            mdb = a_mdb;
        }

        /// <summary>
        /// Saves the record and returns its iLineId, or 0 when the write fails or throws. An
        /// iLineId of 0 means insert (under the item's next id); any other value updates that row.
        /// </summary>
        public int InsUpd()
        {
            int ret = 0;
            try
            {
                if (Service == null)
                {
                    string ssql;
                    if (iLineId == 0)
                    {
                        iLineId = mdb.ExecuteIntScalar("select isnull(max(iLineId), 0) from MarketingHeader where iItemId = " + iItemId.ToString()) + 1;
                        ssql = "insert into MarketingHeader (iItemId, iLineId, bDeleted, iAdvertiserId, iClientId, iContactId, iMarketingStatus, sDesc, iClerkId, dtRepl) "
                            + "values (@iItemId, @iLineId, @bDeleted, @iAdvertiserId, @iClientId, @iContactId, @iMarketingStatus, @sDesc, @iClerkId, @dtRepl)";
                    }
                    else
                    {
                        ssql = "update MarketingHeader set bDeleted = @bDeleted, iAdvertiserId = @iAdvertiserId, iClientId = @iClientId, iContactId = @iContactId, "
                            + "iMarketingStatus = @iMarketingStatus, sDesc = @sDesc, iClerkId = @iClerkId, dtRepl = @dtRepl where iItemId = @iItemId and iLineId = @iLineId";
                    }
                    if (mdb.Execute(ssql, new[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iLineId, "@iLineId"),
                        new EzSqlParam(SqlDbType.Bit, bDeleted, "@bDeleted"), new EzSqlParam(SqlDbType.SmallInt, iAdvertiserId, "@iAdvertiserId"),
                        new EzSqlParam(SqlDbType.Int, iClientId, "@iClientId"), new EzSqlParam(SqlDbType.Int, iContactId, "@iContactId"),
                        new EzSqlParam(SqlDbType.SmallInt, iMarketingStatus, "@iMarketingStatus"), new EzSqlParam(SqlDbType.NVarChar, sDesc ?? "", "@sDesc"),
                        new EzSqlParam(SqlDbType.Int, iClerkId, "@iClerkId"), new EzSqlParam(SqlDbType.DateTime, EldeTro.dt.Now(), "@dtRepl") }) > 0)
                    {
                        ret = iLineId;
                    }
                }
                else
                {
                    // The service decides the id itself; its return value is passed through.
                    ret = Service.InsUpdMarketingHeader(iItemId, iLineId, bDeleted, iAdvertiserId, iClientId, iContactId, iMarketingStatus, sDesc ?? "", iClerkId);
                }
            }
            catch (Exception myExc)
            {
                EldeTro.CLogger.LogErr("CMarketingHeader.InsUpd", myExc);
            }
            return ret;
        }
    }
}
