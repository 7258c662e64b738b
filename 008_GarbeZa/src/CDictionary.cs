/*
 * Translates keys through the Dictionary table, which is loaded once into a DataSet and searched
 * through its default view by key and language id. Init must run before Translate: until then,
 * Translate returns the key unchanged because its failure is caught.
 */
using System;
using System.Collections.Generic;
using EZMisc;
using EZdb;

namespace GarbeZa
{
    /// <summary>
    /// CDictionary 
    /// </summary>
    public class CDictionary : BCDictionary
    {
        #region "member classes/members"

        #endregion//member clases/members

        #region "public methods/properties"
        /// <summary>
        /// CDictionary
        /// </summary>
        /// <param name="a_mdb">a_mdb</param>
        public CDictionary(CMdb a_mdb, eLang_t eLang)
        {
            _mdb = a_mdb;
            _eLang = eLang;
        }

        /// <summary>
        /// ReInit
        /// </summary>
        public override void ReInit()
        {
            if (null != _ds)
                _ds.Clear();
            // Dropping the DataSet makes the null check in Init true, so the table is queried
            // again.
            _ds = null;
            Init();
        }//ReInit

        /// <summary>
        /// Init
        /// </summary>
        public override void Init()
        {
            if (null == _ds)
            {
                string sSQL = "select * from Dictionary";
                _ds = ((CMdb)(object)_mdb).ds(sSQL);
                _dv = _ds.Tables[0].DefaultView;
            }
        }

        /// <summary>
        /// Translate
        /// </summary>
        /// <param name="sKey">sKey</param>
        /// <param name="eLang">language</param>
        /// <returns>translated key</returns>
        public override string Translate(string sKey, eLang_t eLang)
        {
            string sres = sKey;
            try
            {
                // Single quotes are doubled so that a key such as it's stays a valid RowFilter
                // literal.
                string sFilterKey = sKey == null ? sKey : sKey.Replace("'", "''");
                _dv.RowFilter = "sKey = '" + sFilterKey + "' and iLang = " + ((int)eLang).ToString();
                if (_dv.Count > 0)
                {
                    sres = _dv[0]["sTranslation"].ToString();
                }
                else
                {//default - english
                    // Falls back to language id 1. If that has no row either, _dv[0] throws and
                    // the key itself is returned. The filter stays set on the shared view after
                    // the call.
                    _dv.RowFilter = "sKey = '" + sFilterKey + "' and iLang = " + (1).ToString();
                    sres = _dv[0]["sTranslation"].ToString();
                }
            }
            catch
            {

            }

            return sres;
        }//Translate
        #endregion//public methods/properties

    }//class CDictionary
}
