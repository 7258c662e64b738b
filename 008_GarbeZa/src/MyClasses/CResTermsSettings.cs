/*
 * Saves the station's changed reservation-terms lines, using the base class's data and its _lst of
 * lines. Upsert walks the lines in order: with a web service it sends each line's fields to the
 * server, otherwise it updates the local ResTerms table and inserts when no row matched the item
 * and line ids. A saved line has its change mark cleared. After the first failure the remaining
 * lines are skipped and keep their marks, so a later Upsert tries them again.
 */
using System;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa.MyClasses
{
    /// <summary>
    /// The reservation terms page settings of the station (GalvaRix.CResTerms over its data),
    /// with Upsert saving the lines that changed: to the server when a service is given, else to
    /// the local database.
    /// </summary>
    public class CResTermsSettings : GalvaRix.CResTerms
    {
        private CMdb _mdb;
        /// <summary>
        /// When null, Upsert writes to the local database instead of the server.
        /// </summary>
        private CWebService _Service;

        public CResTermsSettings(CInfoToken Token, CMdb mdb, CWebService Service)
            : base(new CDBInterface(mdb, Service, Token.Cache))
        {
            _mdb = mdb;
            _Service = Service;
        }

        /// <summary>Saves every line marked bNeedUpdate; false when one of them fails.</summary>
        public bool Upsert()
        {
            bool bOk = true;
            foreach (BCResTermsSetting Rts in _lst)
            {
                // Once bOk is false, every later line is passed over with its bNeedUpdate still
                // set.
                if (!bOk || !Rts.bNeedUpdate) continue;
                if (_Service != null)
                {
                    bOk = _Service.InsUpdResTerms(Rts.iItemId, Rts.iLineId, Rts.bActive, (int)Rts.eLineType, Rts.iFlag_eOrderLineType, Rts.iFlag_eOrderType2, Rts.iItemBranchId,
                        Rts.iLang, Rts.iSalesSegment, Rts.iSelfCustField_0, Rts.iSort, Rts.lstDepts ?? "", Rts.lstSIs ?? "", Rts.sValue_0 ?? "");
                }
                else
                {
                    // dtRepl is stamped with the local time of this save; the same parameter array
                    // serves both the update and the insert.
                    EzSqlParam[] aParams = new[] { new EzSqlParam(SqlDbType.SmallInt, Rts.iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, Rts.iLineId, "@iLineId"),
                        new EzSqlParam(SqlDbType.Bit, Rts.bActive, "@bActive"), new EzSqlParam(SqlDbType.Int, (int)Rts.eLineType, "@ieLineType"),
                        new EzSqlParam(SqlDbType.Int, Rts.iFlag_eOrderLineType, "@iFlag_eOrderLineType"), new EzSqlParam(SqlDbType.Int, Rts.iFlag_eOrderType2, "@iFlag_eOrderType2"),
                        new EzSqlParam(SqlDbType.Int, Rts.iItemBranchId, "@iItemBranchId"), new EzSqlParam(SqlDbType.SmallInt, Rts.iLang, "@iLang"),
                        new EzSqlParam(SqlDbType.Int, Rts.iSalesSegment, "@iSalesSegment"), new EzSqlParam(SqlDbType.Int, Rts.iSelfCustField_0, "@iSelfCustField_0"),
                        new EzSqlParam(SqlDbType.Int, Rts.iSort, "@iSort"), new EzSqlParam(SqlDbType.NVarChar, Rts.lstDepts ?? "", "@lstDepts"),
                        new EzSqlParam(SqlDbType.NVarChar, Rts.lstSIs ?? "", "@lstSIs"), new EzSqlParam(SqlDbType.NVarChar, Rts.sValue_0 ?? "", "@sValue_0"),
                        new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtRepl") };
                    string sSet = "bActive = @bActive, ieLineType = @ieLineType, iFlag_eOrderLineType = @iFlag_eOrderLineType, iFlag_eOrderType2 = @iFlag_eOrderType2, "
                        + "iItemBranchId = @iItemBranchId, iLang = @iLang, iSalesSegment = @iSalesSegment, iSelfCustField_0 = @iSelfCustField_0, iSort = @iSort, "
                        + "lstDepts = @lstDepts, lstSIs = @lstSIs, sValue_0 = @sValue_0, dtRepl = @dtRepl";
                    // n is the number of rows the update changed for this item and line id.
                    int n = _mdb.Execute("update ResTerms set " + sSet + " where iItemId = @iItemId and iLineId = @iLineId", aParams);
                    if (n == 0)
                        n = _mdb.Execute("insert into ResTerms (iItemId, iLineId, bActive, ieLineType, iFlag_eOrderLineType, iFlag_eOrderType2, iItemBranchId, iLang, iSalesSegment, "
                            + "iSelfCustField_0, iSort, lstDepts, lstSIs, sValue_0, dtRepl) values (@iItemId, @iLineId, @bActive, @ieLineType, @iFlag_eOrderLineType, @iFlag_eOrderType2, "
                            + "@iItemBranchId, @iLang, @iSalesSegment, @iSelfCustField_0, @iSort, @lstDepts, @lstSIs, @sValue_0, @dtRepl)", aParams);
                    // A line counts as saved only when a row was written.
                    bOk = n > 0;
                }
                if (bOk)
                    Rts.bNeedUpdate = false;
            }
            // Also true when no line needed saving; false means a line failed and it and those
            // after it remain marked.
            return bOk;
        }
    }
}
