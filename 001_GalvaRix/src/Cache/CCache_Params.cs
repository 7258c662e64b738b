/*
 * Caches item parameters keyed by parameter name. GetParam and GetdtParam return the string or
 * date value of the line that base.Get provides. Only single-parameter queries reach the database,
 * and the whole-item query returns null.
 */
using System;
using System.Collections.Generic;
using EldeTro;
using EldeTro.Cache;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_Params : BCCache_Params
    {
        BCDBInterface _DBInterface;

        public CCache_Params(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            
        }


        public override bxParams NewLine(short iItemId, string PK)
        {
            bxParams _new = new xParams();
            _new.iItemId = iItemId;
            _new.sParam = PK;
            return _new;
        }
        public override string GetParam(short iItemId, string PK)
        {
            // Returns only sValue from the line found for this item and parameter name.
            return base.Get(iItemId, PK).sValue;
        }

        public override DateTime  GetdtParam(short iItemId, string PK)
        {
            return base.Get(iItemId, PK).dtValue;
        }
        /// <summary>
        /// No whole-item query exists for parameters, and _dsFirstTime hands this same null to the
        /// base.
        /// </summary>
        protected override DataSet _ds(short iItemId) { return null; }
        protected override DataSet _ds(short iItemId, string PK) { return _DBInterface.dsParams(iItemId, PK); }
        protected override DataSet _dsFirstTime(short iItemId) { return _ds(iItemId); }//This will fill the keys list
        protected override void Clean(ref bxParams L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    // Null text columns become "", so a filled line holds no null strings from the
                    // row.
                    L.sParam = (dr.IsNull("sParam")) ? "" : dr["sParam"].ToString();
                    L.sValue = (dr.IsNull("sValue")) ? "" : dr["sValue"].ToString();
                    // A null dtValue becomes a fixed fallback date parsed from the literal, not
                    // DateTime.MinValue.
                    L.dtValue = (dr.IsNull("dtValue") ? Convert.ToDateTime("2001-01-01") :  Convert.ToDateTime(dr["dtValue"]));
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        protected override bxParams Copy(bxParams ToCopy)
        {
            return new xParams(ToCopy);
        }
        /// <summary>
        /// Returns a new list of new xParams built from the input lines, in the same order.
        /// </summary>
        protected override List<bxParams> Copy(List<bxParams> lstToCopy)
        {
            List<bxParams> lstReturn = new List<bxParams>();
            foreach (bxParams L in lstToCopy)
            {
                lstReturn.Add((bxParams)new xParams(L));
            }

            return lstReturn;
        }
    }//class CCache_Params 
}
