/*
 * Loads light client and agent details from BCDBInterface on demand. CClientLight refills all its
 * fields from dsClientLight each time iClientId is set, using the item id it already holds, so
 * iItemId must be set first. CAgentLignt reloads agent type, client id and percent from dsAgents
 * only when a different agent id is assigned. It looks up the clients item id through WhoAmI once
 * and caches it.
 */
using System;
using System.Data;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix
{
    public class CClientLight : BCClientLight
    {
        protected BCDBInterface _DBInterface;
        public string sFullName { get { return _sFullName; } }
        public string sTel1 { get { return _sTel1; } }
        public bool bClientNoVat { get { return _bClientNoVat; } }
        public bool bVIP { get { return _bVIP; } }
        public eLang_t eLang { get { return _eLang; } }
        public string sAddress { get { return _sAddress; } }
        public string sID { get { return _sID; } }
        public string sHashClientId { get { return _sHashClientId; } }

        /// <summary>
        /// Each assignment runs Fill, which reads the database for any nonzero id, even when the id
        /// has not changed.
        /// </summary>
        public int iClientId
        {
            get { return _iClientId; }
            set
            {
                _iClientId = value;
                Fill();
            }
        }

        public short iItemId
        {
            get { return _iItemId; }
            set { _iItemId = value; }
        }

        /// <summary>
        /// Leaves _DBInterface unset, so a subclass must assign _DBInterface before setting
        /// iClientId.
        /// </summary>
        protected CClientLight()
        {
        }

        public CClientLight(short a_iItemId, BCDBInterface a_DBInterface)
        {
            _iItemId = a_iItemId;
            _DBInterface = a_DBInterface;
        }

        private void Fill()
        {
            // A zero id skips the query, and the _iClientId > 0 test that starts each condition
            // below keeps a null ds from being touched.
            var ds = _iClientId == 0 ? null : _DBInterface.dsClientLight(_iItemId, _iClientId);
            if (_iClientId > 0 && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                _sFullName = ds.Tables[0].Rows[0]["sFullName"].ToString().Replace("&amp;", "&");
                try
                {
                    _sAddress = ds.Tables[0].Rows[0]["sAddress"].ToString();
                }
                catch { }
                try
                {
                    _sID = ds.Tables[0].Rows[0]["sID"].ToString();
                }
                catch { }
                try
                {
                    _sTel1 = ds.Tables[0].Rows[0]["sTel1"].ToString();
                }
                catch { }
                _bClientNoVat = Convert.ToBoolean(ds.Tables[0].Rows[0]["bNoVat"]);
                _eLang = (eLang_t)Convert.ToInt32(ds.Tables[0].Rows[0]["iLang"]);
                _bVIP = Convert.ToBoolean(ds.Tables[0].Rows[0]["bVIP"]);
                try
                {
                    _sHashClientId = ds.Tables[0].Rows[0]["sHashClientId"].ToString();
                }
                catch { }
            }
            else if (_iClientId > 0 && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 0)
            {
                // A positive id with no matching row gets a fixed Hebrew name, Hebrew language, no
                // VAT exemption and no VIP flag.
                _sFullName = "לקוח מזדמן";
                _sTel1 = "";
                _bClientNoVat = false;
                _eLang = eLang_t.Heb;
                _bVIP = false;
                _sAddress = _sID = _sHashClientId = "";
            }
            else
            {
                // A zero or negative id, or a result with no tables, resets every field and forces
                // the id to 0 with language Esh.
                _iClientId = 0;
                _sFullName = "";
                _sTel1 = "";
                _bClientNoVat = false;
                _eLang = eLang_t.Esh;
                _bVIP = false;
                _sAddress = _sID = _sHashClientId = "";
            }
        }
    }

    public class CAgentLignt
    {
        private short _iItemId;
        private short _iAgentId;
        private eAgentType_t _eAgentType;
        private decimal _cAgentPercent;
        private int _iAgentClientId;
        private BCDBInterface _DBInterface;
        private short _ClientsItemId = -1;

        public CAgentLignt(BCDBInterface a_DBInterface, short a_iItemId)
        {
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;
        }

        public short iAgentId
        {
            get
            {
                return _iAgentId;
            }
            set
            {
                // Assigning the current id again does nothing, so the stored agent data is not
                // reloaded.
                if (_iAgentId != value)
                {
                    _iAgentId = value;
                    if (_iAgentId > 0)
                    {
                        DataSet ds = _DBInterface.dsAgents(ClientsItemId, _iAgentId);
                        try
                        {
                            // Only the agent type read is guarded, falling back to Client when it
                            // cannot be read.
                            _eAgentType = (eAgentType_t)Convert.ToInt32(ds.Tables[0].Rows[0]["iAgentType"]);
                        }
                        catch
                        {
                            _eAgentType = eAgentType_t.Client;
                        }
                        _iAgentClientId = Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);
                        _cAgentPercent = Convert.ToDecimal(ds.Tables[0].Rows[0]["cAgent"]);
                    }
                    else
                    {
                        _eAgentType = eAgentType_t.Client;
                        _iAgentClientId = 0;
                        _cAgentPercent = 0;
                    }
                }
            }
        }

        public eAgentType_t eAgentType
        {
            get { return _eAgentType; }
        }

        public decimal cAgentPercent
        {
            get { return _cAgentPercent; }
        }

        public int iAgentClientId
        {
            get { return _iAgentClientId; }
        }

        private short ClientsItemId
        {
            get
            {
                // -1 marks the clients item id as not yet looked up; after the first WhoAmI call
                // the cached value is reused.
                if (_ClientsItemId == -1)
                {
                    CWhoAmI WhoAmI = _DBInterface.WhoAmI(_iItemId);
                    _ClientsItemId = WhoAmI.iClientsItemId;
                }
                return _ClientsItemId;
            }
        }
    }
}
