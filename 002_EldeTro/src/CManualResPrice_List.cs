/*
 * Holds a list of manual price lines plus five remark texts and stores them as one string. The
 * price lines, joined by "^", form the first "~"-separated field, followed by the group name and
 * four remarks. FromString splits the string the same way and appends each price line to the
 * existing list.
 */
using System;
using System.Collections;

namespace EldeTro
{
    public class CManualResPrice_List
    {
        public ArrayList lst;
        public string sGroupName = "";
        public string sBoardRemark = "";
        public string sLinaRemark = "";
        public string sRoomsCountRemark = "";
        public string sGuestCountRemark = "";

        public override string ToString()
        {
            string sValue = "";
            // A null list writes an empty first field.
            for (int i = 0; lst != null && i < lst.Count; i++)
            {
                if (i > 0)
                {
                    sValue += "^";
                }

                sValue += ((CManualResPrice_Line)lst[i]).ToString();
            }
            // Two lines and a group name give "1;10;;^2;20;;~Group~~~~"; the result always has six
            // "~"-separated fields.
            sValue += "~";
            sValue += this.sGroupName;

            sValue += "~";
            sValue += this.sBoardRemark;

            sValue += "~";
            sValue += this.sLinaRemark;

            sValue += "~";
            sValue += this.sRoomsCountRemark;

            sValue += "~";
            sValue += this.sGuestCountRemark;

            return sValue;
        }

        public void FromString(string s)
        {
            string[] aPar = s.Split(Convert.ToChar("~"));
            string[] aFirstPar = aPar[0].Length > 0 ? aPar[0].Split(Convert.ToChar("^")) : new string[0];
            foreach (string sValue in aFirstPar)
            {
                CManualResPrice_Line oManualResPrice_Line = new CManualResPrice_Line();
                oManualResPrice_Line.FromString(sValue);
                // lst must already exist; it is never created here. An empty string adds no line.
                lst.Add(oManualResPrice_Line);
            }
            // Each text field is overwritten only when present, so a shorter string leaves the
            // remaining fields as they were.
            if (aPar.Length > 1)
            {
                sGroupName = aPar[1];
            }
            if (aPar.Length > 2)
            {
                sBoardRemark = aPar[2];
            }
            if (aPar.Length > 3)
            {
                sLinaRemark = aPar[3];
            }
            if (aPar.Length > 4)
            {
                sRoomsCountRemark = aPar[4];
            }
            if (aPar.Length > 5)
            {
                sGuestCountRemark = aPar[5];
            }
        }
    }
}
