/*
 * Loads a client's display name, phone, VAT exemption, language and VIP flag for one item from the
 * Clients table each time iClientId is assigned. The constructor stores only the item id and the
 * database handle, so until an id is set the getters return empty strings, false and the Esh
 * language.
 */
using System;
using System.Data;

using System.Windows.Forms;
using EZMisc;
using EZdb;

namespace GarbeZa
{
    public class CClientLight
    {
        private CMdb _mdb;
        private string _sFullName = "";
        public string sFullName
        {
            get { return _sFullName; }
        }
        private string _sTel1 = "";
        public string sTel1
        {
            get { return _sTel1; }
        }
        private eLang_t _eLang = eLang_t.Esh;
        public bool bClientNoVat
        {
            get { return _bClientNoVat; }
        }
        public bool bVIP
        {
            get { return _bVIP; }
        }
        public eLang_t eLang
        {
            get { return _eLang; }
        }
        private short _iItemId;
        private int _iClientId;
        public int iClientId
        {
            get { return _iClientId; }
            set
            {
                // The id is stored before Fill runs, because Fill builds its query from it and may
                // reset it to 0.
                _iClientId = value;
                Fill();
            }
        }
        private bool _bClientNoVat;
        private bool _bVIP;

        public CClientLight(short a_iItemId, CMdb a_mdb)
        {
            _iItemId = a_iItemId;
            _mdb = a_mdb;
        }

        private void Fill()
        {
            string sSQL = string.Format("select sFullName, sTel1, bNoVat, iLang, bVIP from Clients where iItemId = {0} and iClientId = {1}", _iItemId, _iClientId);
            // An id of 0 skips the query and falls through to the last branch; both conditions
            // short-circuit before ds is touched.
            DataSet ds = _iClientId == 0 ? null : _mdb.ds(sSQL);
            if (_iClientId > 0 && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                _sFullName = ds.Tables[0].Rows[0]["sFullName"].ToString();
                try
                {
                    // If the phone read fails, the catch keeps the previous phone value while the
                    // other fields are still read.
                    _sTel1 = ds.Tables[0].Rows[0]["sTel1"].ToString();
                }
                catch { }
                _bClientNoVat = Convert.ToBoolean(ds.Tables[0].Rows[0]["bNoVat"]);
                _eLang = (eLang_t)(Convert.ToInt32(ds.Tables[0].Rows[0]["iLang"]));
                _bVIP = Convert.ToBoolean(ds.Tables[0].Rows[0]["bVIP"]);
            }
            else if (_iClientId > 0 && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 0)
            {
                // A positive id with no matching row gets a fixed Hebrew name, the Hebrew language
                // and no VAT exemption or VIP status.
                _sFullName = "לקוח מזדמן";
                _sTel1 = "";
                _bClientNoVat = false;
                _eLang = eLang_t.Heb;
                _bVIP = false;
            }
            else
            {
                // Reached for id 0, for a negative id (whose query still runs) or for a result
                // with no tables. The id itself is reset to 0.
                _iClientId = 0;
                _sFullName = "";
                _sTel1 = "";
                _bClientNoVat = false;
                _eLang = eLang_t.Esh;
                _bVIP = false;
            }
        }
    }
}
