using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using EldeTro;
using EZMisc;

namespace EZdb
{
    /// <summary>
    /// Replication from the central server into the local database. Each call runs on a thread of
    /// its own and waits for it; a table's rows are pulled with dstblRepl (rows whose dtRepl is at
    /// or after the given time) and written into the local table, keyed by its primary key.
    /// </summary>
    public static class CDoRepl
    {
        /// <summary>Tables replicated by ReplSysTblsOnDiferentThread (shared by all items).</summary>
        public static readonly string[] aSysTbls = { "Dictionary", "Msgs", "Months", "tblTexts" };

        private static void Run(ThreadStart Job)
        {
            Thread t = new Thread(Job);
            t.Name = "ReplThread";
            t.IsBackground = true;
            t.Start();
            t.Join();
        }

        internal static string sdt(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>Replicates every table changed since the last replication (CReplicator).</summary>
        public static bool ReplOnDiferentThread(CInfoToken Token)
        {
            CReplicator Repl = new CReplicator(Token);
            Run(Repl.Replicate);
            return Repl.bStatus;
        }

        public static bool ReplOneTbl_OnDiferentThread(CInfoToken Token, string sTblName, DateTime dtFrom)
        {
            return ReplOneTbl_OnDiferentThread_WithRowCount(Token, sTblName, dtFrom) >= 0;
        }

        /// <summary>The rows written locally, or -1 when the table could not be replicated.</summary>
        public static int ReplOneTbl_OnDiferentThread_WithRowCount(CInfoToken Token, string sTblName, DateTime dtFrom, short iItemId = 0)
        {
            return ReplOneTbl_OnDiferentThread_WithRowCount_WithPKEntity(Token, sTblName, dtFrom, iItemId, 0);
        }

        /// <summary>
        /// As _WithRowCount, only the rows of one entity (the order iPKEntity) when it is not 0.
        /// </summary>
        public static int ReplOneTbl_OnDiferentThread_WithRowCount_WithPKEntity(CInfoToken Token, string sTblName, DateTime dtFrom, short iItemId, int iPKEntity)
        {
            int iRows = -1;
            Run(delegate ()
            {
                try
                {
                    DataSet ds = new CWebService(Token).dstblRepl(iItemId, sTblName, sdt(dtFrom), Token.iVer, iPKEntity);
                    using (CMdb mdb = new CMdb(Token, ""))
                    {
                        iRows = WriteLocal(mdb, sTblName, ds.Tables[0]);
                    }
                }
                catch (Exception ex)
                {
                    CLogger.LogErr("CDoRepl.ReplOneTbl: " + sTblName, ex);
                }
            });
            return iRows;
        }

        /// <summary>Replicates the system tables changed since dtLastSysTblsRepl.</summary>
        public static bool ReplSysTblsOnDiferentThread(CInfoToken Token)
        {
            bool bStatus = false;
            Run(delegate ()
            {
                try
                {
                    CWebService ws = new CWebService(Token);
                    DateTime dtServer = DateTime.Now;
                    if (!ws.Now(ref dtServer)) return;
                    using (CMdb mdb = new CMdb(Token, ""))
                    {
                        DateTime dtFrom = mdb.GetdtParam(Token.iItemId, "dtLastSysTblsRepl");
                        bStatus = true;
                        foreach (string sTbl in aSysTbls)
                        {
                            if (LocalColumns(mdb, sTbl).Count == 0) continue;
                            bStatus = bStatus && WriteLocal(mdb, sTbl, ws.dstblRepl(0, sTbl, sdt(dtFrom), Token.iVer).Tables[0]) >= 0;
                        }
                        if (bStatus) mdb.SetParam(Token.iItemId, "dtLastSysTblsRepl", dtServer);
                    }
                }
                catch (Exception ex)
                {
                    CLogger.LogErr("CDoRepl.ReplSysTbls", ex);
                    bStatus = false;
                }
            });
            return bStatus;
        }

        /// <summary>Writes the rows of a table the server sent into the local table.</summary>
        public static bool InsUpdLocalTbl(CInfoToken Token, string sTblName, DataTable dt)
        {
            using (CMdb mdb = new CMdb(Token, ""))
            {
                return WriteLocal(mdb, sTblName, dt) >= 0;
            }
        }

        /// <summary>The local table's columns (name, primary-key position); empty when there is no such table.</summary>
        internal static Dictionary<string, int> LocalColumns(CMdb mdb, string sTblName)
        {
            Dictionary<string, int> d = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            DataSet ds = mdb.ds("PRAGMA table_info(" + sTblName + ")");
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                    d[dr["name"].ToString()] = Convert.ToInt32(dr["pk"]);
            }
            return d;
        }

        private static SqlDbType DbType(object o)
        {
            if (o is int) return SqlDbType.Int;
            if (o is short) return SqlDbType.SmallInt;
            if (o is bool) return SqlDbType.Bit;
            if (o is DateTime) return SqlDbType.DateTime;
            if (o is decimal) return SqlDbType.Money;
            if (o is string) return SqlDbType.NVarChar;
            return SqlDbType.Variant;
        }

        /// <summary>
        /// Updates each row by the local table's primary key (else the key the server sent),
        /// inserting it when no row has the key. Columns the local table lacks are skipped. The rows written, or -1 on a failure.
        /// </summary>
        internal static int WriteLocal(CMdb mdb, string sTblName, DataTable dt)
        {
            Dictionary<string, int> dCols = LocalColumns(mdb, sTblName);
            if (dCols.Count == 0)
            {
                CLogger.LogErr("CDoRepl: no local table " + sTblName);
                return -1;
            }
            List<string> aCols = new List<string>();
            List<string> aKey = new List<string>();
            foreach (DataColumn c in dt.Columns)
            {
                int iPk;
                if (!dCols.TryGetValue(c.ColumnName, out iPk)) continue;
                aCols.Add(c.ColumnName);
                if (iPk > 0) aKey.Add(c.ColumnName);
            }
            bool bLocalKey = aKey.Count > 0;
            if (!bLocalKey)
            {
                // A local table without a key is matched by the key the server sent.
                foreach (DataColumn c in dt.PrimaryKey)
                    if (aCols.Contains(c.ColumnName)) aKey.Add(c.ColumnName);
            }
            List<string> aSet = aCols.FindAll(s => !aKey.Contains(s)).ConvertAll(s => s + " = @" + s);
            string sUpdate = "UPDATE " + sTblName + " SET " + string.Join(", ", aSet) + " WHERE " + string.Join(" AND ", aKey.ConvertAll(s => s + " = @" + s));
            string sInsert = "INSERT " + (bLocalKey ? "OR IGNORE " : "") + "INTO " + sTblName + " (" + string.Join(", ", aCols) + ") VALUES (" + string.Join(", ", aCols.ConvertAll(s => "@" + s)) + ")";

            int iRows = 0;
            bool bKeepConnOpen = mdb.bKeepConnOpen;
            mdb.bKeepConnOpen = true;
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    EzSqlParam[] aParams = aCols.ConvertAll(s => new EzSqlParam(DbType(dr[s]), dr[s], "@" + s)).ToArray();
                    int n = (aKey.Count > 0 && aSet.Count > 0) ? mdb.Execute(sUpdate, aParams) : 0;
                    if (n == 0) n = mdb.Execute(sInsert, aParams);
                    if (n < 0) return -1;
                    iRows++;
                }
            }
            finally
            {
                mdb.bKeepConnOpen = bKeepConnOpen;
            }
            return iRows;
        }
    }
}
