/*
 * Reads a client's short record from a data row into bxClientLight, tolerating nulls in every
 * column, and declares an int-keyed cache of such records. xClientLight copies all ten fields from
 * another instance or fills them from a DataRow; BCClientLight is a separate plain holder of the
 * same fields with protected storage.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxClientLight
    {
        public short iItemId;
        public int iClientId;
        public string sFullName = "";
        public string sTel1 = "";
        public string sAddress = "";
        public string sID = "";
        public string sHashClientId = "";
        public bool bClientNoVat;
        public bool bVIP;
        public eLang_t eLang;
        public abstract void Fill(DataRow dr);
    }

    public class xClientLight : bxClientLight
    {

        public xClientLight() { }

        public xClientLight(bxClientLight ToCopy)
        {

            this.bClientNoVat = ToCopy.bClientNoVat;
            this.bVIP = ToCopy.bVIP;
            this.eLang = ToCopy.eLang;
            this.iClientId = ToCopy.iClientId;
            this.iItemId = ToCopy.iItemId;
            this.sAddress = ToCopy.sAddress;
            this.sFullName = ToCopy.sFullName;
            this.sHashClientId = ToCopy.sHashClientId;
            this.sID = ToCopy.sID;
            this.sTel1 = ToCopy.sTel1;
        }

        /// <summary>
        /// A null row leaves the object unchanged; each column is null-checked, so nulls become 0,
        /// false, empty text or language 1, and only a missing column or an out-of-range value
        /// throws, which is rethrown.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    this.iClientId = dr.IsNull("iClientId") ? 0 : Convert.ToInt32(dr["iClientId"]);
                    this.iItemId = dr.IsNull("iItemId") ? (short)0 : Convert.ToInt16(dr["iItemId"]);
                    // A null bNoVat counts as false, as bVIP below does.
                    this.bClientNoVat = !dr.IsNull("bNoVat") && Convert.ToBoolean(dr["bNoVat"]);
                    this.bVIP = !dr.IsNull("bVIP") && Convert.ToBoolean(dr["bVIP"]);
                    // iLang is read as Int16 and cast to eLang_t, so a stored 3 gives (eLang_t)3
                    // even if no named member has that value.
                    this.eLang = (eLang_t)(dr.IsNull("iLang") ? Convert.ToInt16(1) : Convert.ToInt16(dr["iLang"]));
                    this.sAddress = dr.IsNull("sAddress") ? "" : dr["sAddress"].ToString();
                    this.sFullName = dr.IsNull("sFullName") ? "" : dr["sFullName"].ToString();
                    this.sHashClientId = dr.IsNull("sHashClientId") ? "" : dr["sHashClientId"].ToString();
                    this.sTel1 = dr.IsNull("sTel1") ? "" : dr["sTel1"].ToString();
                    this.sID = dr.IsNull("sID") ? "" : dr["sID"].ToString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

    public class BCClientLight
    {
        protected short _iItemId;
        protected int _iClientId;
        protected string _sFullName = "";
        protected string _sTel1 = "";
        protected string _sAddress = "";
        protected string _sID = "";
        protected string _sHashClientId = "";
        protected bool _bClientNoVat;
        protected bool _bVIP;
        /// <summary>
        /// Defaults to eLang_t.Esh, whereas Fill maps a null iLang to the value 1.
        /// </summary>
        protected eLang_t _eLang = eLang_t.Esh;
    }

    public abstract class BCCache_Clients : BCCache_KeyValueTbl<int, bxClientLight> { }


}
