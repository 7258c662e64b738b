using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using EldeTro;
using EZMisc;

namespace EZdb
{
    /// <summary>Creating, upgrading and keeping the local database; the items of the station.</summary>
    public partial class CMdb
    {
        private static readonly Regex _rxCreate = new Regex(@"CREATE TABLE IF NOT EXISTS \[(\w+)\] \((.*?)\n\);", RegexOptions.Singleline);
        private static readonly Regex _rxColumn = new Regex(@"^\s*\[(\w+)\]\s+(.*?),?\s*$", RegexOptions.Multiline);

        /// <summary>The schema script shipped with the program (Schema.sql).</summary>
        public static string SchemaScript()
        {
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("EZdb.Schema.sql"))
            using (StreamReader sr = new StreamReader(s))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Creates the tables of the schema that are missing and adds the missing columns to the
        /// tables that exist, so an empty file becomes a working database and an older one is brought up to date.
        /// </summary>
        public bool Upgrade4()
        {
            string sScript = SchemaScript();
            bool bOk = true;
            bool bKeep = _bKeepConnOpen;
            _bKeepConnOpen = true;
            try
            {
                bOk = ExecuteSQL(sScript);
                foreach (Match mTbl in _rxCreate.Matches(sScript))
                {
                    DataSet dsCols = ds("PRAGMA table_info([" + mTbl.Groups[1].Value + "])");
                    if (dsCols == null) continue;
                    foreach (Match mCol in _rxColumn.Matches(mTbl.Groups[2].Value))
                    {
                        if (mCol.Groups[1].Value == "PRIMARY" || dsCols.Tables[0].Select("name = '" + mCol.Groups[1].Value + "'").Length > 0) continue;
                        string sDef = mCol.Groups[2].Value.Replace("NOT NULL", "").Replace("PRIMARY KEY", "");
                        bOk &= ExecuteSQL("ALTER TABLE [" + mTbl.Groups[1].Value + "] ADD COLUMN [" + mCol.Groups[1].Value + "] " + sDef);
                    }
                }
            }
            finally
            {
                bKeepConnOpen = bKeep;
            }
            return bOk;
        }

        /// <summary>Fills an empty database with the schema (the old blank file came filled).</summary>
        public bool FillBlank()
        {
            return Upgrade4();
        }

        /// <summary>True when the database file is sound.</summary>
        public bool Verify()
        {
            object o = ExecuteScaler("PRAGMA integrity_check");
            return o != null && o.ToString() == "ok";
        }
        public bool CheckIntegrity_Fast(CInfoToken Token)
        {
            object o = ExecuteScaler("PRAGMA quick_check");
            return o != null && o.ToString() == "ok";
        }
        /// <summary>0 when the database is sound, 2 when it is not.</summary>
        public Int16 CheckIntegrity(CInfoToken Token)
        {
            return (Int16)(Verify() ? 0 : 2);
        }

        /// <summary>Rebuilds the indexes and the file, then verifies it.</summary>
        public bool Repair()
        {
            ExecuteSQL("REINDEX");
            Shrink();
            return Verify();
        }

        /// <summary>Gives back the free space of the file.</summary>
        public bool Shrink()
        {
            return ExecuteSQL("VACUUM");
        }

        /// <summary>The periodic maintenance: updates the statistics and shrinks the file.</summary>
        public bool RunMaint()
        {
            return ExecuteSQL("ANALYZE") && Shrink();
        }

        /// <summary>True until the station has its own parameters (set by its first run).</summary>
        public bool IsFirstRun()
        {
            return ExecuteIntScalar("select count(*) from Params where iItemId = 0") == 0;
        }

        public int CountItems()
        {
            return ExecuteIntScalar("select count(*) from Items");
        }

        /// <summary>A short status of the local data for the central server: counts of the main tables.</summary>
        public string Spy(short iItemId)
        {
            string sRet = "iItemId=" + iItemId.ToString();
            foreach (string sTbl in new[] { "Orders", "Reservations", "Adds", "Clients", "InvoiceHeader" })
            {
                sRet += ";" + sTbl + "=" + ExecuteIntScalar("select count(*) from " + sTbl + " where iItemId = " + iItemId.ToString());
            }
            return sRet + ";dtLastRepl=" + GetdtParam("dtLastRepl").ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>The proxy kept in the station's params (sProxyAddress, iProxyPort, sProxyUsrName, sProxyPwd).</summary>
        public void FillUpProxyDetails(ref CProxyDetails ProxyDetails)
        {
            // no stored proxy: null, as the callers' checks read it
            string sAddress = GetParam("sProxyAddress");
            if (string.IsNullOrEmpty(sAddress)) { ProxyDetails = null; return; }
            if (ProxyDetails == null) ProxyDetails = new CProxyDetails();
            ProxyDetails.sProxyAddress = sAddress;
            int.TryParse(GetParam("iProxyPort"), out ProxyDetails.iProxyPort);
            ProxyDetails.sProxyUsrName = GetParam("sProxyUsrName") ?? "";
            ProxyDetails.sProxyPwd = GetParam("sProxyPwd") ?? "";
        }

        /// <summary>An item from the Items table; null when it is not there.</summary>
        public CItem GetItem(short iItemId)
        {
            ArrayList lst = FillLstItems(iItemId, false);
            return lst.Count > 0 ? (CItem)lst[0] : null;
        }

        /// <summary>The item, and with bWithChilds also the items whose parent it is, ordered by iSort.</summary>
        public ArrayList FillLstItems(short iItemId, bool bWithChilds)
        {
            ArrayList lst = new ArrayList();
            DataSet oDs = Fill("select * from Items where iItemId = @iItemId" + (bWithChilds ? " or iParentItemId = @iItemId or iRealParentItemId = @iItemId" : "")
                + " order by case when iItemId = @iItemId then 0 else 1 end, iSort, iItemId",
                new[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId") });
            if (oDs == null) return lst;
            foreach (DataRow dr in oDs.Tables[0].Rows)
            {
                CItem Itm = new CItem();
                Itm.iItemId = Convert.ToInt16(dr["iItemId"]);
                Itm.sName = dr["sName"].ToString();
                Itm.iParentItemId = ToShort(dr["iRealParentItemId"]) > 0 ? ToShort(dr["iRealParentItemId"]) : ToShort(dr["iParentItemId"]);
                Itm.iChainStatus = ToShort(dr["iChainStatus"]);
                Itm.iLicenseType = dr["iLicenseType"] is DBNull ? 0 : Convert.ToInt32(dr["iLicenseType"]);
                Itm.iItemType = ToShort(dr["iItemType"]);
                Itm.iMailItemId = ToShort(dr["iMailItemId"]);
                Itm.iInvoiceItemId = ToShort(dr["iInvoiceItemId"]);
                Itm.iCallCntrItemId = ToShort(dr["iCallCntrItemId"]);
                lst.Add(Itm);
            }
            return lst;
        }
        private static short ToShort(object o)
        {
            return (o == null || o is DBNull) ? (short)0 : Convert.ToInt16(o);
        }

        /// <summary>Reloads Token.lstItems: the login item and the items under it.</summary>
        public void RefreshTokenItemsList(CInfoToken Token)
        {
            ArrayList lst = FillLstItems(Token.iLoginItemId > 0 ? Token.iLoginItemId : Token.iItemId, true);
            if (lst.Count == 0) return;
            Token.lstItems.Clear();
            foreach (CItem Itm in lst) Token.AddItem(Itm);
        }
    }
}
