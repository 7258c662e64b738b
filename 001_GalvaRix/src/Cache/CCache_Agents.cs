/*
 * Supplies the overrides that BCCache_Agents declares: a blank entry with an empty name,
 * whole-item and single-agent loads through dsAgents, a fill from a row, and copying. Unlike the
 * other caches here, the row mapping is written out column by column in Clean instead of going
 * through a Fill method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class CCache_Agents : BCCache_Agents
    {
        BCDBInterface _DBInterface;

        public CCache_Agents(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        /// <summary>
        /// sName starts as an empty string, so a blank entry never carries a null name.
        /// </summary>
        public override bxAgents NewLine(short iItemId, int iPK)
        {
            var tmp = new xAgents();
            tmp.iItemId = iItemId;
            tmp.iAgentId = iPK;

            tmp.sName = "";
            return tmp;
        }
        protected override DataSet _ds(short iItemId)
        {
            return _DBInterface.dsAgents(iItemId);
        }
        /// <summary>
        /// The agent id is narrowed to short for dsAgents. Convert.ToInt16 throws OverflowException
        /// for ids outside -32768..32767, for example 40000.
        /// </summary>
        protected override DataSet _ds(short iItemId, int iPK )
        {
            return _DBInterface.dsAgents(iItemId, Convert.ToInt16(iPK));
        }
        protected override DataSet _dsFirstTime(short iItemId)
        {
            return _ds(iItemId);
        }

         [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "<Pending>")]
        protected override void Clean(ref bxAgents L, DataRow dr)
        {

            // Null columns become 0, or an empty string for sName. iItemId is read without a null
            // check, so a null there throws from Convert.ToInt16. A null dr leaves L unchanged.
            try
            {
                if (dr != null)
                {
                    L.cAgent = dr.IsNull("cAgent")? 0 : Convert.ToDecimal(dr["cAgent"]);
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iAgentId = dr.IsNull("iAgentId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iAgentId"]);
                    L.iAgentType = dr.IsNull("iAgentType") ? Convert.ToInt16(0) :  Convert.ToInt16(dr["iAgentType"]);
                    L.iClientId = dr.IsNull("iClientId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iClientId"]);
                    L.iLineStatus = dr.IsNull("iLineStatus") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iLineStatus"]);
                    L.iPriceLevel = dr.IsNull("iPriceLevel") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPriceLevel"]);
                    L.sName = dr.IsNull("sName") ? "" : dr["sName"].ToString();
                }
            }
            catch (Exception ex) { throw ex; }
        } 


        /// <summary>
        /// Callers get new xAgents objects rather than the cached instances; the list overload does
        /// the same per element.
        /// </summary>
        protected override bxAgents Copy(bxAgents ToCopy)
        {
            return new xAgents(ToCopy);
        }

        protected override List<bxAgents> Copy(List<bxAgents> lstToCopy)
        {
            List<bxAgents> lstRet = new List<bxAgents>();
            foreach (bxAgents item in lstToCopy)
            {
                lstRet.Add(new xAgents(item));
            }
            return lstRet;
        }
    }

}
