using System;

namespace GalvaRix
{
    /// <summary>
    /// One MOVEIN journal line as CHashavshevet hands it to a web service instead of a file: the
    /// fields of CHash_MoveInLine, with the currency as its printed code.
    /// </summary>
    public class wsMoveInLine
    {
        public string sMoveType;
        public string sRef1;
        public string sRef2;
        public string sRef3;
        public DateTime dtRef1;
        public DateTime dtValue;
        public DateTime dtValue3;
        public string Currency;
        public string sDetails;
        public string sAccDebit1;
        public string sAccDebit2;
        public string sAccCredit1;
        public string sAccCredit2;
        public decimal cAccDebit1;
        public decimal cAccDebit2;
        public decimal cAccCredit1;
        public decimal cAccCredit2;
        public decimal cAccDebit1_Forign;
        public decimal cAccDebit2_Forign;
        public decimal cAccCredit1_Forign;
        public decimal cAccCredit2_Forign;
        public decimal dQty;
    }

    /// <summary>
    /// One MOVEINX line for a web service: the lines of one document grouped by accounts, dates and
    /// profit centre, with their summed amounts and count.
    /// </summary>
    public class wsMoveInXLine
    {
        public string sRef1;
        public DateTime dtRef1;
        public DateTime dtValue;
        public string sAccDebit1;
        public string sAccCredit1;
        public decimal cAccDebit1;
        public decimal cAccCredit1;
        public string sProfitCenter;
        public decimal dQty;
    }
}
