/*
 * Cached agent record. bxAgents declares the fields and an abstract Fill from a DataRow, and
 * xAgents implements Fill and a field-by-field copy constructor. Fill assigns fields in column
 * order inside a try block. If a conversion or column lookup throws, the fill stops at that column
 * without notice, and the fields after it keep their previous values.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxAgents
    {
        public short iItemId;
        public int iAgentId = 0;
        public string sName;
        public Decimal cAgent = 0;
        public int iClientId = 0;
        public short iAgentType = 0;
        public short iPriceLevel = 0;
        public short iLineStatus = 0;
        public abstract void Fill(DataRow dr);

    }
    public class xAgents : bxAgents
    {
        public xAgents()
        {
        }
        /// <summary>
        /// Copies all eight fields from any bxAgents into a separate xAgents instance.
        /// </summary>
        public xAgents(bxAgents ToCopy)
        {
            cAgent = ToCopy.cAgent;
            iAgentId = ToCopy.iAgentId;
            iAgentType = ToCopy.iAgentType;
            iClientId = ToCopy.iClientId;
            iItemId = ToCopy.iItemId;
            iLineStatus = ToCopy.iLineStatus;
            iPriceLevel = ToCopy.iPriceLevel;
            sName = ToCopy.sName;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                iItemId = Convert.ToInt16(dr["iItemId"]);
                // Convert.ToInt16 only accepts values from -32768 to 32767. A larger value throws,
                // and the fill stops at this field.
                iAgentId = Convert.ToInt16(dr["iAgentId"]);
                cAgent = Convert.ToDecimal(dr["cAgent"]);
                iAgentType = Convert.ToInt16(dr["iAgentType"]);
                iClientId = Convert.ToInt32(dr["iClientId"]);
                iLineStatus = Convert.ToInt16(dr["iLineStatus"]);
                iPriceLevel = Convert.ToInt16(dr["iPriceLevel"]);
                // A null sName column gives null here, not an empty string.
                sName = dr.IsNull("sName") ? null : dr["sName"].ToString();
            }
            catch
            {
            }
        }
    }
}
