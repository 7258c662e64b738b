/*
 * Holds one manual price line (a short code and a price) and converts it to and from a
 * ";"-separated string.
 */
using System;



namespace EldeTro
{
    public class CManualResPrice_Line
    {
        public short iDesc;
        public decimal cPrice;

        public override string ToString()
        {
            // iDesc 3 and price 120.5 give "3;120.5;;"; the two trailing empty fields are never
            // read back.
            return iDesc.ToString() + ";" + cPrice.ToString() + ";;";
        }

        public void FromString(string s)
        {
            string[] aPar = s.Split(Convert.ToChar(";"));
            // Input of one character or less leaves both fields unchanged.
            if (s.Length > 1)
            {
                iDesc = Convert.ToInt16(aPar[0]);
                cPrice = Convert.ToDecimal(aPar[1]);
            }
        }

    }
}
