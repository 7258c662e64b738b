/*
 * Holds and renders the opening record: type 212, a two-character company code, a 60-character
 * remark, six blanks, a 20-character folder name and 109 blanks, 200 characters in all. The
 * constructor replaces the default code 01 only with a non-empty value. dtMonth is set by the
 * caller but not written.
 */
using System;

namespace GalvaRix.HashExport
{
    public class COne_HeaderLine
    {
        public string sFileLinesType = "212";
        public string sCompanyCode = "01";
        public string sRemark = "";
        public DateTime dtMonth = Convert.ToDateTime("2001-01-01");
        public string sFolderName = "";

        public COne_HeaderLine(string a_sCompanyCode)
        {
            if (!string.IsNullOrEmpty(a_sCompanyCode))
            {
                if (a_sCompanyCode.Length > 0)
                {
                    sCompanyCode = a_sCompanyCode;
                }
            }
        }

        public override string ToString()
        {
            string s = "";
            int iLen;

            iLen = 3; s += EldeTro.CStr.Format(sFileLinesType, iLen, " ");
            iLen = 2; s += EldeTro.CStr.Format(sCompanyCode, iLen, " ");
            iLen = 60; s += EldeTro.CStr.Format(sRemark, iLen, " ");
            iLen = 6; s += EldeTro.CStr.Format("", iLen, " ");
            iLen = 20; s += EldeTro.CStr.Format(sFolderName, iLen, " ");
            iLen = 109; s += EldeTro.CStr.Format("", iLen, " ");

            return s;

        }
    }
}
