/*
 * Loads the agents of one parent item from the Agents table into the public dictionary lst. Build
 * it with a token and a database handle, then call Fill. Each Fill adds to lst and never clears
 * it, so the caller reads the rows from that shared dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MidaLia.MyClasses
{
    public class CLstAgents
    {
        private EZMisc.CInfoToken _Token;
        private EZdb.CMdb _mdb;
        /// <summary>
        /// Keyed by iAgentId. Fill throws ArgumentException if the query returns two rows with the
        /// same agent id, or if Fill runs twice on the same instance.
        /// </summary>
        public Dictionary<short, ST_Agent> lst = new Dictionary<short, ST_Agent>();

        public CLstAgents(EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
        }

        public void Fill()
        {
            // Filters on the token's iParentItemId, not on its iItemId.
            string stQ = string.Format("select * from Agents where iItemId = {0}", _Token.iParentItemId);
            System.Data.DataSet ds = _mdb.ds(stQ);

            for (int r = 0; r < ds.Tables[0].Rows.Count; r++)
            {
                System.Data.DataRow dr = ds.Tables[0].Rows[r];
                ST_Agent st = new ST_Agent();
                // Convert.ToInt16 throws when a value is outside the short range or is DBNull. The
                // exception leaves Fill with the rows read so far already in lst.
                st.iItemId = Convert.ToInt16(dr["iItemId"]);
                st.iAgentId = Convert.ToInt16(dr["iAgentId"]);
                // The agent percent is read as a decimal, so a fractional percent is kept.
                st.cPercent = Convert.ToDecimal(dr["cAgent"]);
                st.eAgentType = (EldeTro.eAgentType_t)Convert.ToInt32(dr["iAgentType"]);
                st.iClientId = Convert.ToInt32(dr["iClientId"]);
                lst.Add(st.iAgentId, st);
            }
        }


    }

    /// <summary>
    /// One agent of the Agents table, as CLstAgents.Fill reads it.
    /// </summary>
    public class ST_Agent
    {
        public short iItemId;
        public short iAgentId;
        public Decimal cPercent;
        public EldeTro.eAgentType_t eAgentType;
        public Int32 iClientId;
    }
}
