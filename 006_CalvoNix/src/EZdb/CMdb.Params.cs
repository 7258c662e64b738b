using System;
using System.Data;
using System.Globalization;
using EldeTro;

namespace EZdb
{
    /// <summary>
    /// Params (per item; iItemId 0 = the station's own), long params, the Dictionary and the
    /// message tables.
    /// </summary>
    public partial class CMdb
    {
        private static EzSqlParam P(string sName, object oValue)
        {
            return new EzSqlParam(oValue is DateTime ? SqlDbType.DateTime : SqlDbType.NVarChar, oValue, sName);
        }

        private string ScalarText(string sql, params EzSqlParam[] aParams)
        {
            object o = Scalar(sql, aParams);
            return (o == null || o is DBNull) ? null : Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        /// <summary>The station's own parameter; null when not set.</summary>
        public string GetParam(string sName)
        {
            return GetParam(0, sName);
        }
        /// <summary>An item's parameter; null when not set.</summary>
        public string GetParam(short iItemId, string sName)
        {
            return ScalarText("select sValue from Params where iItemId = @iItemId and sName = @sName",
                P("@iItemId", iItemId), P("@sName", sName));
        }
        public bool SetParam(string sName, string sValue)
        {
            return SetParam(0, sName, sValue);
        }
        public bool SetParam(string sName, DateTime dtValue)
        {
            return SetParam(0, sName, dtValue);
        }
        public bool SetParam(short iItemId, string sName, DateTime dtValue)
        {
            return SetParam(iItemId, sName, CSqliteFunctions.ToText(dtValue));
        }
        public bool SetParam(short iItemId, string sName, string sValue)
        {
            return Execute("insert or replace into Params (iItemId, sName, sValue, dtRepl) values (@iItemId, @sName, @sValue, @dtRepl)",
                new[] { P("@iItemId", iItemId), P("@sName", sName), P("@sValue", sValue), P("@dtRepl", DateTime.Now) }) >= 0;
        }

        /// <summary>A date parameter; 2000-01-01 when not set.</summary>
        public DateTime GetdtParam(string sName)
        {
            return GetdtParam(0, sName);
        }
        public DateTime GetdtParam(short iItemId, string sName)
        {
            string s = GetParam(iItemId, sName);
            DateTime dt;
            if (s != null && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) return dt;
            return new DateTime(2000, 1, 1);
        }

        /// <summary>A long text parameter of an item; "" when not set.</summary>
        public string GetParamLong(short iItemId, string sName)
        {
            return ScalarText("select sValue from ParamsLong where iItemId = @iItemId and sName = @sName",
                P("@iItemId", iItemId), P("@sName", sName)) ?? "";
        }
        /// <summary>A long text parameter in a language (kept as sName_iLang); the plain one when that is not set.</summary>
        public string GetParamLong(short iItemId, string sName, eLang_t eLang)
        {
            string s = GetParamLong(iItemId, sName + "_" + ((int)eLang).ToString());
            return s.Length > 0 ? s : GetParamLong(iItemId, sName);
        }
        public bool SetParamLong(short iItemId, string sName, string sValue)
        {
            return Execute("insert or replace into ParamsLong (iItemId, sName, sValue, dtRepl) values (@iItemId, @sName, @sValue, @dtRepl)",
                new[] { P("@iItemId", iItemId), P("@sName", sName), P("@sValue", sValue), P("@dtRepl", DateTime.Now) }) >= 0;
        }

        /// <summary>A long text parameter in a language (read by GetParamLong(iItemId, sName, eLang)).</summary>
        public bool SetParamLong(short iItemId, string sName, string sValue, eLang_t eLang)
        {
            return SetParamLong(iItemId, sName + "_" + ((int)eLang).ToString(), sValue);
        }

        /// <summary>The key in the language, else in English (1), else the key itself.</summary>
        public string Translate(string sKey, eLang_t eLang)
        {
            return Translate(false, sKey, eLang);
        }
        /// <summary>As Translate(sKey, eLang); with bAddMissing, a key found in no language is added to the Dictionary.</summary>
        public string Translate(bool bAddMissing, string sKey, eLang_t eLang)
        {
            if (sKey == null) return null;
            string s = ScalarText("select sTranslation from Dictionary where sKey = @sKey and iLang = @iLang",
                P("@sKey", sKey), P("@iLang", (int)eLang))
                ?? ScalarText("select sTranslation from Dictionary where sKey = @sKey and iLang = 1", P("@sKey", sKey));
            if (s == null && bAddMissing)
            {
                Execute("insert or ignore into Dictionary (sKey, iLang, sTranslation) values (@sKey, 1, @sKey)", new[] { P("@sKey", sKey) });
            }
            return s ?? sKey;
        }

        /// <summary>Message iMsgId in the language, else in English (1); "Msg_" + iMsgId when there is none.</summary>
        public string Msg(int iMsgId, eLang_t eLang)
        {
            return ScalarText("select sMsg from Msgs where iMsgId = @iMsgId and iLang = @iLang", P("@iMsgId", iMsgId), P("@iLang", (int)eLang))
                ?? ScalarText("select sMsg from Msgs where iMsgId = @iMsgId and iLang = 1", P("@iMsgId", iMsgId))
                ?? "Msg_" + iMsgId;
        }

        /// <summary>The lowest unread system message id above iFromId that is due to show; 0 when none.</summary>
        public int MinSysMessagesId(int iFromId = 0)
        {
            object o = Scalar("select min(iMsgId) from SysMessages where bRead = 0 and iMsgId > @iFromId and (dtLastShow is null or dtLastShow < @dtDue)",
                new[] { P("@iFromId", iFromId), P("@dtDue", DateTime.Now.AddDays(-1)) });
            return (o == null || o is DBNull) ? 0 : Convert.ToInt32(o);
        }
        public string SysMsg(int iMsgId)
        {
            return ScalarText("select sMsg from SysMessages where iMsgId = @iMsgId", P("@iMsgId", iMsgId)) ?? "";
        }
        public bool SetSysMsgRead(int iMsgId)
        {
            return Execute("update SysMessages set bRead = 1 where iMsgId = @iMsgId", new[] { P("@iMsgId", iMsgId) }) >= 0;
        }
        public bool SetSysMsg_dtLastShow(int iMsgId)
        {
            return Execute("update SysMessages set dtLastShow = @dtNow where iMsgId = @iMsgId", new[] { P("@iMsgId", iMsgId), P("@dtNow", DateTime.Now) }) >= 0;
        }
    }
}
