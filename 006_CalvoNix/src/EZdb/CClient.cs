using System;
using System.Data;
using System.Reflection;
using EldeTro;
using EZMisc;

namespace EZdb
{
    /// <summary>A client (EldeTro's BCClient) kept through the local database or the central server.</summary>
    public partial class CClient : BCClient
    {
        private readonly CMdb _mdb;

        public CClient(CMdb mdb)
        {
            _mdb = mdb;
        }

        /// <summary>Saves the client: through the central server when one is given, else in the local database. Sets iClientId.</summary>
        public bool InsUpdClient(CInfoToken Token, CMdb mdb, CWebService Service)
        {
            int iId = Service != null ? Service.InsUpdClientDetails(iItemId, this) : mdb.InsUpdClient1(this);
            if (iId <= 0) return false;
            iClientId = iId;
            return true;
        }
    }

    public partial class CMdb
    {
        /// <summary>
        /// Inserts the client (a new id when iClientId is 0) or updates the fields set on it;
        /// returns its id, 0 on failure.
        /// </summary>
        public int InsUpdClient1(BCClient C)
        {
            if (C.iClientId == 0)
            {
                C.iClientId = Int("select ifnull(max(iClientId), 0) + 1 from Clients where iItemId = @iItemId", I("@iItemId", C.iItemId));
                if (Execute("insert into Clients (iItemId, iClientId, dtCreated) values (@iItemId, @iClientId, @dtNow)",
                    new[] { I("@iItemId", C.iItemId), I("@iClientId", C.iClientId), P("@dtNow", C.dtCreated) }) <= 0) return 0;
            }
            string sSet = "dtRepl = @dtRepl";
            System.Collections.Generic.List<EzSqlParam> lst = new System.Collections.Generic.List<EzSqlParam> { I("@iItemId", C.iItemId), I("@iClientId", C.iClientId), P("@dtRepl", DateTime.Now) };
            foreach (PropertyInfo pi in typeof(BCClient).GetProperties())
            {
                PropertyInfo piSet = typeof(BCClient).GetProperty("bSet_" + pi.Name);
                if (piSet == null || !(bool)piSet.GetValue(C, null)) continue;
                sSet += ", " + pi.Name + " = @" + pi.Name;
                object o = pi.GetValue(C, null);
                lst.Add(new EzSqlParam(o is DateTime ? SqlDbType.DateTime : SqlDbType.Variant, o is bool ? ((bool)o ? 1 : 0) : o, "@" + pi.Name));
            }
            return Execute("update Clients set " + sSet + " where iItemId = @iItemId and iClientId = @iClientId", lst.ToArray()) > 0 ? C.iClientId : 0;
        }
    }
}
