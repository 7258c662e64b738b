/*
 * Holds the price and guest counts for one night of a reservation line, and round-trips through a
 * "^"-separated string of thirteen fields via ToString and FromString.
 */
using System;

namespace EldeTro
{
    public class CResNightPrice
    {
        public short iItemId;
        public int iReservationsLineId;
        public int iOrderId;
        public short iResLineId;
        /// <summary>
        /// Starts at -1; FromString overwrites it.
        /// </summary>
        public short iIndex = -1;
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public decimal cPrice;
        public bool bActive = true;
        public eBoardBase_t eBoardBase;
        public string sChnlRate;
        public string sSeats;

        public bool UpdateDB() { return false; }
        public bool UpdateDB(BCDBInterface a_DBInterface) { return false; }

        public override string ToString()
        {
            // The field order matches FromString. bActive is written as True or False, which
            // Convert.ToBoolean reads back, and the board base as its short value. A null
            // sChnlRate or sSeats becomes an empty field and reads back as an empty string.
            return "" + iItemId.ToString() + "^" +
                         iReservationsLineId.ToString() + "^" +
                         iOrderId.ToString() + "^" +
                         iResLineId.ToString() + "^" +
                         iIndex.ToString() + "^" +
                         iAdults.ToString() + "^" +
                         iChilds.ToString() + "^" +
                         iInfants.ToString() + "^" +
                         cPrice.ToString() + "^" +
                         bActive.ToString() + "^" +
                         ((short)eBoardBase).ToString() + "^" +
                         sChnlRate + "^" +
                         sSeats;

        }

        public bool FromString(string s)
        {
            // The method returns true whenever it completes; a malformed or missing field throws
            // from the Convert call or the array index instead.
            bool bOK = true;
            int i = 0;

            string[] aPar = s.Split(Convert.ToChar("^"));
            iItemId = Convert.ToInt16(aPar[i++]);
            iReservationsLineId = Convert.ToInt32(aPar[i++]);
            iOrderId = Convert.ToInt32(aPar[i++]);
            iResLineId = Convert.ToInt16(aPar[i++]);
            iIndex = Convert.ToInt16(aPar[i++]);
            iAdults = Convert.ToInt16(aPar[i++]);
            iChilds = Convert.ToInt16(aPar[i++]);
            iInfants = Convert.ToInt16(aPar[i++]);
            // Parsed with the current culture, the same culture ToString used to write it.
            cPrice = Convert.ToDecimal(aPar[i++]);
            bActive = Convert.ToBoolean(aPar[i++]);
            eBoardBase = (eBoardBase_t)Convert.ToInt16(aPar[i++]);
            sChnlRate = aPar[i++];
            sSeats = aPar[i++];

            return bOK;
        }

    }
}
