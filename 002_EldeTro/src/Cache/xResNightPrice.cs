/*
 * Caches a per-night price record for a reservation line, holding a night index, guest counts, a
 * decimal price, a board base and two strings. Fill loads it from a DataRow, or the copy
 * constructor copies it from another instance.
 */
using System.Data;
using System;

namespace EldeTro.Cache
{
    public abstract class bxResNightPrice
    {

        #region "Variables"

        public int iItemId;
        public int iReservationsLineId;
        public short iNightIndex;
        public bool bActive;
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public decimal cPrice;
        public short iBoardBase;
        public string sChnlRate;
        public string sSeats;
        #endregion

        #region "Functions"

        public abstract void Fill(DataRow dr);

        #endregion
    }

    public class xResNightPrice : bxResNightPrice
    {
        public xResNightPrice()
        { }

        /// <summary>
        /// Eleven fields are copied by assignment; the two strings are shared references, which
        /// cannot change because strings are immutable.
        /// </summary>
        public xResNightPrice(bxResNightPrice ToCopy)
        {
            this.bActive = ToCopy.bActive;
            this.cPrice = ToCopy.cPrice;
            this.iAdults = ToCopy.iAdults;
            this.iBoardBase = ToCopy.iBoardBase;
            this.iChilds = ToCopy.iChilds;
            this.iInfants = ToCopy.iInfants;
            this.iItemId = ToCopy.iItemId;
            this.iNightIndex = ToCopy.iNightIndex;
            this.iReservationsLineId = ToCopy.iReservationsLineId;
            this.sChnlRate = ToCopy.sChnlRate;
            this.sSeats = ToCopy.sSeats;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // bActive defaults to true when null, while counts and price default to 0. For
                    // example, a row with only iItemId 3 and iReservationsLineId 12 set gives an
                    // active night with iNightIndex, cPrice, iAdults, iChilds and iInfants all 0.
                    bActive = (dr.IsNull("bActive") == false) ? Convert.ToBoolean(dr["bActive"]) : true;
                    cPrice = (dr.IsNull("cPrice") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cPrice"]);
                    iBoardBase = (dr.IsNull("iBoardBase") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBoardBase"]);
                    iAdults = (dr.IsNull("iAdults") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iAdults"]);
                    iChilds = (dr.IsNull("iChilds") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iChilds"]);
                    iInfants = (dr.IsNull("iInfants") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iInfants"]);
                    // iItemId is declared int but converted with Convert.ToInt16. Values outside
                    // the Int16 range throw OverflowException, and DBNull throws
                    // InvalidCastException.
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    iNightIndex = (dr.IsNull("iNightIndex") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iNightIndex"]);
                    iReservationsLineId = (dr.IsNull("iReservationsLineId") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iReservationsLineId"]);
                    // sChnlRate and sSeats are stored as raw text, empty when null; Fill does not
                    // split or validate them.
                    sChnlRate = (dr.IsNull("sChnlRate") == true) ? "" : Convert.ToString(dr["sChnlRate"]);
                    sSeats = (dr.IsNull("sSeats") == true) ? "" : Convert.ToString(dr["sSeats"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
