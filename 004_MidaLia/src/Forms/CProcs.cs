using System;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;

namespace MidaLia
{
    public static class CProcs
    {
        /// <summary>
        /// A station upgraded from the version that kept the reservation form's terms in parameters
        /// (ResForm_sTermHeader_n and ResForm_sTermLines_n, n = 0..9, and ResForm_BottomLine) gets them
        /// as ResTerms lines: one TermText line per slot (its header, then its lines) and a BottomText
        /// line, in the station's language. True when every line was written.
        /// </summary>
        public static bool Old_Way_To_New_Way_Fill_tblResTerms(CInfoToken Token, CMdb mdb, CWebService Service)
        {
            bool bOk = true;
            int iLineId = mdb.ExecuteIntScalar("select max(iLineId) from ResTerms where iItemId = " + Token.iItemId.ToString());
            for (int i = 0; i < 10; i++)
            {
                string sText = (mdb.GetParamLong(Token.iItemId, "ResForm_sTermHeader_" + i) + "\n" + mdb.GetParamLong(Token.iItemId, "ResForm_sTermLines_" + i)).Trim();
                if (sText.Length > 0)
                {
                    bOk &= InsResTerm(Token, mdb, ++iLineId, (int)eResTermsSettings_LineType_t.TermText, i, sText);
                }
            }
            string sBottom = mdb.GetParamLong(Token.iItemId, "ResForm_BottomLine").Trim();
            if (sBottom.Length > 0)
            {
                bOk &= InsResTerm(Token, mdb, ++iLineId, (int)eResTermsSettings_LineType_t.BottomText, 10, sBottom);
            }
            return bOk;
        }

        private static bool InsResTerm(CInfoToken Token, CMdb mdb, int iLineId, int ieLineType, int iSort, string sValue)
        {
            return mdb.ExecuteSQL("insert into ResTerms (iItemId, iLineId, bActive, ieLineType, iLang, iSort, sValue_0, dtRepl) values (@iItemId, @iLineId, 1, @ieLineType, @iLang, @iSort, @sValue_0, @dtRepl)",
                new EzSqlParam[] {
                    new EzSqlParam(SqlDbType.SmallInt, Token.iItemId, "@iItemId"),
                    new EzSqlParam(SqlDbType.Int, iLineId, "@iLineId"),
                    new EzSqlParam(SqlDbType.Int, ieLineType, "@ieLineType"),
                    new EzSqlParam(SqlDbType.SmallInt, Token.iLang, "@iLang"),
                    new EzSqlParam(SqlDbType.Int, iSort, "@iSort"),
                    new EzSqlParam(SqlDbType.NVarChar, sValue, "@sValue_0"),
                    new EzSqlParam(SqlDbType.DateTime, dt.Now(), "@dtRepl") });
        }
    }
}
