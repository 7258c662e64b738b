/*
 * Fills and copies cache entries for reservation night prices, keyed by item id, reservation line
 * id and night index. Only the first-time load and the load for one reservation line reach the
 * BCDBInterface given to the constructor; the other _ds overloads return null. Clean turns each
 * DataRow into an entry, the Copy overloads build new xResNightPrice objects from existing ones,
 * and NewLine builds an empty entry from the three key parts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class CCache_ResNightPrice : BCache_ResNightPrice
    {
        /// <summary>
        /// The data source for both loads. It is set once in the constructor and never checked for
        /// null, so a null argument only fails when _ds(iItemId, PK) or _dsFirstTime runs.
        /// </summary>
        BCDBInterface _DBInterface;

        public CCache_ResNightPrice(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        #region Overriding Methods
        /// <summary>
        /// Fills the caller's entry in place. A null row leaves L unchanged. Every column except
        /// iItemId falls back to false, 0 or an empty string when DBNull. A DBNull iItemId makes
        /// Convert.ToInt16 throw InvalidCastException, which the catch passes on.
        /// </summary>
        protected override void Clean(ref bxResNightPrice L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.bActive = dr.IsNull("bActive") ? false : Convert.ToBoolean(dr["bActive"]);
                    L.cPrice = dr.IsNull("cPrice") ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cPrice"]);
                    L.iAdults = dr.IsNull("iAdults") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iAdults"]);
                    L.iChilds = dr.IsNull("iChilds") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iChilds"]);
                    L.iBoardBase = dr.IsNull("iBoardBase") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBoardBase"]);
                    L.iInfants = dr.IsNull("iInfants") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iInfants"]);
                    L.iNightIndex = dr.IsNull("iNightIndex") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iNightIndex"]);
                    // The Int16 columns throw OverflowException on values outside the Int16 range.
                    // The reservation line id is read as Int32, which matches the Int32 PK used by
                    // _ds and NewLine.
                    L.iReservationsLineId = dr.IsNull("iReservationsLineId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iReservationsLineId"]);
                    L.sChnlRate = dr.IsNull("sChnlRate") ? "" : Convert.ToString(dr["sChnlRate"]);
                    L.sSeats = dr.IsNull("sSeats") ? "" : Convert.ToString(dr["sSeats"]);
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        protected override bxResNightPrice Copy(bxResNightPrice ToCopy)
        {
            // Returns a new xResNightPrice built by its constructor from ToCopy, not the ToCopy
            // reference itself.
            return new xResNightPrice(ToCopy);
        }

        protected override List<bxResNightPrice> Copy(List<bxResNightPrice> lstToCopy)
        {
            var ret = new List<bxResNightPrice>();
            // Keeps the order of the source list, one new object per element. A null list throws
            // in the foreach.
            foreach (var x in lstToCopy)
                ret.Add(new xResNightPrice(x));
            return ret;
        }

        protected override DataSet _ds(Int16 iItemId)
        {
            return null;
        }

        protected override DataSet _ds(Int16 iItemId, Int16 PK2)
        {
            return null;

        }

        protected override DataSet _ds(Int16 iItemId, Int32 PK)
        {
            // Loads every night-price row of one reservation line (PK) for the item.
            return _DBInterface.dsResNightPrice(iItemId, PK);
        }

        protected override DataSet _ds(Int16 iItemId, Int32 PK, Int16 PK2)
        {
            return null;
        }

        protected override DataSet _dsFirstTime(Int16 iItemId)
        {
            return _DBInterface.dsResNightPrice_FirstTime(iItemId);
        }

        public override bxResNightPrice NewLine(Int16 iItemId, Int32 PK, Int16 PK2)
        {
            bxResNightPrice NewValue = new xResNightPrice();
            NewValue.iItemId = iItemId;
            NewValue.iReservationsLineId = PK;
            NewValue.iNightIndex = PK2;
            return NewValue;
        }

        #endregion

        #region Own Methods

        public List<bxResNightPrice> Get(Int16 iItemId)
        {
            return null;
        }
        #endregion
    }
}
