/*
 * Loads, in one query, who an order line belongs to and who pays it: the Orders row for the item,
 * order and line type, left-joined to Agents for the agent's type. Fill copies the first row into
 * the public fields and returns true. On a failed query or no row it returns false and leaves the
 * fields as they were.
 */
using System;
using System.Data;
using EldeTro;

namespace EZdb
{
    /// <summary>Who an order belongs to and who pays it: client, contact, agent (and its type), paying client.</summary>
    public class COrderSomeInfo
    {
        public int iClientId;
        public int iContactId;
        public int iPayClientId;
        public int iAgentId;
        public int iAgentContactId;
        public eAgentType_t eAgentType;
        public short iResMode;

        public bool Fill(CMdb mdb, short iItemId, int iOrderId, eOrderLineType_t eLineType)
        {
            DataSet oDs = mdb.Fill("select O.iClientId, O.iContactId, O.iPayClientId, O.iAgentId, O.iAgentContact, O.iResMode, A.iAgentType from Orders O"
                + " left join Agents A on A.iItemId = O.iItemId and A.iAgentId = O.iAgentId where O.iItemId = @iItemId and O.iOrderId = @iOrderId and O.iLineType = @iLineType",
                new[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iOrderId, "@iOrderId"), new EzSqlParam(SqlDbType.Int, (int)eLineType, "@iLineType") });
            // mdb.Fill returns null on failure and otherwise always holds at least one table, so
            // Tables[0] exists once oDs is not null.
            if (oDs == null || oDs.Tables[0].Rows.Count == 0) return false;
            DataRow dr = oDs.Tables[0].Rows[0];
            iClientId = ToInt(dr["iClientId"]);
            iContactId = ToInt(dr["iContactId"]);
            iPayClientId = ToInt(dr["iPayClientId"]);
            iAgentId = ToInt(dr["iAgentId"]);
            iAgentContactId = ToInt(dr["iAgentContact"]);
            iResMode = (short)ToInt(dr["iResMode"]);
            // With no matching Agents row the left join gives a null iAgentType, which ToInt turns
            // into 0 before the cast.
            eAgentType = (eAgentType_t)ToInt(dr["iAgentType"]);
            return true;
        }
        /// <summary>
        /// A null column reads as 0; any other value goes through Convert.ToInt32.
        /// </summary>
        private static int ToInt(object o)
        {
            return o is DBNull ? 0 : Convert.ToInt32(o);
        }
    }
}
