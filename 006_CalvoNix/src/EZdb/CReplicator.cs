using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EZMisc;

namespace EZdb
{
    /// <summary>
    /// One replication of the station: every local table with a dtRepl column gets the rows the
    /// server changed since the last replication (param dtLastRepl of the item), which then moves
    /// to the server time taken before the pull. bStatus tells whether all tables came,
    /// bNeedRepl whether any row came.
    /// </summary>
    public class CReplicator
    {
        private CInfoToken _Token;

        public bool bStatus;
        public bool bNeedRepl;

        public CReplicator(CInfoToken Token)
        {
            _Token = Token;
        }

        private static List<string> ReplTables(CMdb mdb)
        {
            List<string> aTbls = new List<string>();
            DataSet ds = mdb.ds("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name");
            if (ds == null) return aTbls;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string sTbl = dr["name"].ToString();
                if (CDoRepl.LocalColumns(mdb, sTbl).ContainsKey("dtRepl")) aTbls.Add(sTbl);
            }
            return aTbls;
        }

        public void Replicate()
        {
            bStatus = false;
            bNeedRepl = false;
            try
            {
                CWebService ws = new CWebService(_Token);
                DateTime dtServer = DateTime.Now;
                if (!ws.Now(ref dtServer)) return;
                using (CMdb mdb = new CMdb(_Token, ""))
                {
                    string sFrom = CDoRepl.sdt(mdb.GetdtParam(_Token.iItemId, "dtLastRepl"));
                    int iRows = 0;
                    foreach (string sTbl in ReplTables(mdb))
                    {
                        int n = CDoRepl.WriteLocal(mdb, sTbl, ws.dstblRepl(sTbl, sFrom, _Token.iVer).Tables[0]);
                        if (n < 0) return;
                        iRows += n;
                    }
                    mdb.SetParam(_Token.iItemId, "dtLastRepl", dtServer);
                    _Token.dtLastRepl_LocalTime = DateTime.Now;
                    bNeedRepl = iRows > 0;
                    bStatus = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CReplicator.Replicate", ex);
                bStatus = false;
            }
        }
    }
}
