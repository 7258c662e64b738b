using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Transactions;
using EldeTro;
using EZMisc;
using Mono.Data.Sqlite;

namespace EZdb
{
    /// <summary>
    /// The station's local database: a SQLite file at Token.sMdbPath (a zero-byte file is an empty
    /// database that Upgrade4 fills). The program's T-SQL runs as written: CSqliteFunctions turns it
    /// into SQLite's form before each statement.
    /// </summary>
    public partial class CMdb : IDisposable
    {
        private readonly CInfoToken _Token;
        private readonly string _sLogFilePath;
        private SqliteConnection _Conn;
        private bool _bKeepConnOpen;
        /// <summary>One statement at a time on the connection (boards, timers and the replication thread share a CMdb).</summary>
        private readonly object _oLock = new object();

        public CMdb(CInfoToken Token, string sLogFilePath)
        {
            _Token = Token;
            _sLogFilePath = sLogFilePath;
            CSqliteFunctions.Register();
        }

        public CInfoToken Token { get { return _Token; } }

        /// <summary>While true, the connection stays open between statements; set false to close it.</summary>
        public bool bKeepConnOpen
        {
            get { return _bKeepConnOpen; }
            set
            {
                lock (_oLock)
                {
                    _bKeepConnOpen = value;
                    if (!value) Close();
                }
            }
        }

        private SqliteConnection Open()
        {
            if (_Conn == null)
            {
                _Conn = new SqliteConnection("Data Source=" + _Token.sMdbPath.Replace('\\', Path.DirectorySeparatorChar) + ";Version=3;");
            }
            if (_Conn.State != ConnectionState.Open)
            {
                // The local database takes no part in an ambient transaction: Mono.Data.Sqlite's Open
                // reads Transaction.Current, which throws when a finished scope is left on the thread.
                using (new TransactionScope(TransactionScopeOption.Suppress))
                {
                    _Conn.Open();
                }
            }
            return _Conn;
        }
        private void Close()
        {
            if (_Conn != null && !_bKeepConnOpen)
            {
                _Conn.Close();
            }
        }
        public void Dispose()
        {
            lock (_oLock)
            {
                _bKeepConnOpen = false;
                if (_Conn != null)
                {
                    _Conn.Dispose();
                    _Conn = null;
                }
            }
        }

        private void LogErr(string sInfo, string sql, Exception e)
        {
            CLogger.LogErr("CMdb." + sInfo + ": " + sql, e);
        }

        private SqliteCommand Command(string sql)
        {
            return new SqliteCommand(CSqliteFunctions.Translate(sql), Open());
        }

        /// <summary>Runs a query; null when it fails.</summary>
        public DataSet ds(string sql)
        {
            return Fill(sql, null);
        }

        /// <summary>Runs a query with parameters; null when it fails.</summary>
        public DataSet Fill(string sql, EzSqlParam[] aParams)
        {
            lock (_oLock)
            try
            {
                using (SqliteCommand cmd = Command(sql))
                {
                    AddParams(cmd, aParams);
                    DataSet oDs = new DataSet();
                    using (SqliteDataAdapter da = new SqliteDataAdapter(cmd))
                    {
                        da.Fill(oDs);
                    }
                    if (oDs.Tables.Count == 0) oDs.Tables.Add(new DataTable());
                    return oDs;
                }
            }
            catch (Exception e)
            {
                LogErr("ds", sql, e);
                return null;
            }
            finally
            {
                Close();
            }
        }

        private static void AddParams(SqliteCommand cmd, EzSqlParam[] aParams)
        {
            if (aParams == null) return;
            foreach (EzSqlParam p in aParams)
            {
                object o = p.oValue ?? DBNull.Value;
                if (o is DateTime) o = CSqliteFunctions.ToText((DateTime)o);
                cmd.Parameters.Add(new SqliteParameter(p.sName, o));
            }
        }

        /// <summary>Runs statements; false when they fail.</summary>
        public bool ExecuteSQL(string sql)
        {
            return Execute(sql, null) >= 0;
        }
        public bool ExecuteSQL(string sql, EzSqlParam[] aParams)
        {
            return Execute(sql, aParams) >= 0;
        }

        /// <summary>Runs statements with parameters; the rows changed, or -1 when they fail.</summary>
        public int Execute(string sql, EzSqlParam[] aParams)
        {
            lock (_oLock)
            try
            {
                using (SqliteCommand cmd = Command(sql))
                {
                    AddParams(cmd, aParams);
                    return Math.Max(0, cmd.ExecuteNonQuery());
                }
            }
            catch (Exception e)
            {
                LogErr("ExecuteSQL", sql, e);
                return -1;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>The first column of the first row as text; null when there is none, it is null or the query fails.</summary>
        public string ExecuteScaler(string sql)
        {
            return ExecuteScaler(sql, null);
        }
        /// <summary>As ExecuteScaler(sql); with bSilent a failing query is not logged.</summary>
        public string ExecuteScaler(string sql, bool bSilent)
        {
            object o = Scalar(sql, null, bSilent);
            return (o == null || o is DBNull) ? null : Convert.ToString(o);
        }
        public string ExecuteScaler(string sql, EzSqlParam[] aParams)
        {
            object o = Scalar(sql, aParams);
            return (o == null || o is DBNull) ? null : Convert.ToString(o);
        }

        private object Scalar(string sql, EzSqlParam[] aParams, bool bSilent = false)
        {
            lock (_oLock)
            try
            {
                using (SqliteCommand cmd = Command(sql))
                {
                    AddParams(cmd, aParams);
                    return cmd.ExecuteScalar();
                }
            }
            catch (Exception e)
            {
                if (!bSilent) LogErr("ExecuteScaler", sql, e);
                return null;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>The first column of the first row as int; 0 when it is empty or null.</summary>
        public int ExecuteIntScalar(string sql)
        {
            object o = Scalar(sql, null);
            return (o == null || o is DBNull) ? 0 : Convert.ToInt32(o);
        }

        /// <summary>The text of Queries/&lt;sName&gt;.sql in Token.sQueriesDir, whatever the case of the name.</summary>
        public string SQLQuery(string sName)
        {
            string sDir = (_Token.sQueriesDir ?? "").Replace('\\', Path.DirectorySeparatorChar);
            string sPath = Path.Combine(sDir, sName + ".sql");
            if (!File.Exists(sPath) && Directory.Exists(sDir))
            {
                foreach (string sFile in Directory.GetFiles(sDir, "*.sql"))
                {
                    if (string.Equals(Path.GetFileNameWithoutExtension(sFile), sName, StringComparison.OrdinalIgnoreCase))
                    {
                        sPath = sFile;
                        break;
                    }
                }
            }
            try
            {
                return File.ReadAllText(sPath);
            }
            catch (Exception e)
            {
                LogErr("SQLQuery", sName, e);
                return "";
            }
        }

        private static readonly Regex _rxRemarks = new Regex(@"/\*.*?\*/|--[^\r\n]*", RegexOptions.Singleline);

        /// <summary>The SQL without its /* */ and -- remarks (optional blocks of a named query stay out).</summary>
        public string RemoveRemarks(string sql)
        {
            return sql == null ? null : _rxRemarks.Replace(sql, " ");
        }
    }
}
