/*
 * Packs three gender flags into a three-character string of '1' and '0' in the order both, male,
 * female. For example, bBoth false, bMale true and bFemale false give "010".
 */
using System;

namespace RalteRia.Data.Types
{
    public class ST_Genders
    {
        public bool bBoth;
        public bool bMale;
        public bool bFemale;

        public override string ToString()
        {
            return string.Format("{0}{1}{2}", (bBoth ? 1 : 0), (bMale ? 1 : 0), (bFemale ? 1 : 0));
        }

        public void FromString(string Value)
        {
            // The input needs at least three characters, or Substring throws. Any character other
            // than '1' reads as false.
            bBoth = Value.Substring(0, 1) == "1";
            bMale = Value.Substring(1, 1) == "1";
            bFemale = Value.Substring(2, 1) == "1";
        }
    }
    public class ST_SeatListValue
    {
        public Int32 iSeatId;
        public string sHour;
        public bool bEnabled;
    }
}
