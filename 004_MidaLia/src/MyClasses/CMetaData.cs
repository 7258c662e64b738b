/*
 * Caches code-to-description pairs keyed by item, list kind and code. Fill loads one whole list of
 * an item at once. For most lists it queries a table whose first column is the code and second the
 * text. For the two enum-backed lists it translates each enum name into the token's language. A
 * caller should ask ContainsKey before GetValue, because the dictionary indexer throws
 * KeyNotFoundException for an absent key. A repeated Fill or Add replaces the earlier text of the
 * same key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;

namespace MidaLia.MyClasses
{
    /// <summary>The lists whose codes the editable reports show by their descriptions (CLocalMdb.FillUp_ds_Metadata).</summary>
    public enum eMetaData_EntityType_t
    {
        Advertiser = 1,
        SelfCust_0 = 2,
        SelfCust_1 = 3,
        SelfCust_2 = 4,
        OrderLineType = 5,
        SalesSegment = 6,
        PriceLevel = 7,
        CashRegistrNo = 8,
        Clerk = 9,
        Agent = 10,
        Status = 11,
        SubItem = 12,
        Room = 13,
        BoardBase = 14,
        RoomStatus = 15,
        Extra = 16,
        Dept = 17
    }

    /// <summary>A code of a list of an item.</summary>
    public class CMetaDataKey
    {
        /// <summary>
        /// Together with eEntityType and iKey this makes the identity that Equals and GetHashCode
        /// use, so none of the three may change once the key is stored in a CMetaData.
        /// </summary>
        public short iItemId;
        public eMetaData_EntityType_t eEntityType;
        public int iKey;

        public CMetaDataKey(short a_iItemId, eMetaData_EntityType_t a_eEntityType, int a_iKey)
        {
            iItemId = a_iItemId;
            eEntityType = a_eEntityType;
            iKey = a_iKey;
        }

        public override bool Equals(object obj)
        {
            CMetaDataKey o = obj as CMetaDataKey;
            // Keys are equal only when all three fields match; the same code under another item or
            // another list is a separate entry.
            return o != null && o.iItemId == iItemId && o.eEntityType == eEntityType && o.iKey == iKey;
        }

        public override int GetHashCode()
        {
            // For item 2, Clerk (9) and code 5 this gives (2 * 31 + 9) * 131071 + 5 = 9306046.
            return (iItemId * 31 + (int)eEntityType) * 131071 + iKey;
        }
    }

    /// <summary>
    /// The descriptions of codes, kept for one report run: Fill loads a whole list of an item at once
    /// (tblStatus for the small named lists, the lists' own tables for the others).
    /// </summary>
    public class CMetaData
    {
        private Dictionary<CMetaDataKey, string> _Values = new Dictionary<CMetaDataKey, string>();

        public bool ContainsKey(CMetaDataKey Key)
        {
            return _Values.ContainsKey(Key);
        }

        public void Add(CMetaDataKey Key, string sValue)
        {
            // Overwrites any earlier description of the same key and stores a null description as
            // an empty string, so GetValue never returns null.
            _Values[Key] = sValue ?? "";
        }

        public string GetValue(CMetaDataKey Key)
        {
            // Throws KeyNotFoundException for a key that was never added.
            return _Values[Key];
        }

        public void Fill(CInfoToken Token, eMetaData_EntityType_t eEntityType, short iItemId, CMdb mdb)
        {
            // Stays null only for a value outside the enum, which ends the method without adding
            // anything.
            string sSql = null;
            switch (eEntityType)
            {
                case eMetaData_EntityType_t.Advertiser: sSql = "select iAdvertiserId, sDesc from Advertisers where iItemId = @iItemId"; break;
                // The small named lists share tblStatus and are told apart by its sTblName column.
                case eMetaData_EntityType_t.SelfCust_0: sSql = TblStatus("CustField0"); break;
                case eMetaData_EntityType_t.SelfCust_1: sSql = TblStatus("CustField1"); break;
                case eMetaData_EntityType_t.SelfCust_2: sSql = TblStatus("CustField2"); break;
                case eMetaData_EntityType_t.SalesSegment: sSql = TblStatus("SalesSegment"); break;
                case eMetaData_EntityType_t.CashRegistrNo: sSql = TblStatus("CashRegName"); break;
                case eMetaData_EntityType_t.Status: sSql = TblStatus("Orders"); break;
                case eMetaData_EntityType_t.PriceLevel: sSql = "select iPriceLevel, sDesc from PriceLevels where iItemId = @iItemId"; break;
                case eMetaData_EntityType_t.Clerk: sSql = "select iUserId, sFullName from Users where iItemId = @iItemId"; break;
                // An agent's description is the full name of the client it is linked to in the
                // same item.
                case eMetaData_EntityType_t.Agent: sSql = "select A.iAgentId, C.sFullName from Agents A join Clients C on C.iItemId = A.iItemId and C.iClientId = A.iClientId where A.iItemId = @iItemId"; break;
                case eMetaData_EntityType_t.SubItem: sSql = "select iSubItemId, sName from SubItems where iItemId = @iItemId"; break;
                case eMetaData_EntityType_t.Room: sSql = "select iRoomId, sRoomName from TblSIRoomsNames where iItemId = @iItemId"; break;
                case eMetaData_EntityType_t.RoomStatus: sSql = "select iStatusId, sDesc from RoomStatus where iItemId = @iItemId"; break;
                case eMetaData_EntityType_t.Extra: sSql = "select iExtraId, sDesc from ItemExtrasPriceList where iItemId = @iItemId"; break;
                case eMetaData_EntityType_t.Dept: sSql = "select iDeptId, sDeptDesc from ExtrasDepartments where iItemId = @iItemId"; break;
                case eMetaData_EntityType_t.OrderLineType:
                    // These two lists come from enums rather than tables: each member's name is
                    // translated into the token's language and stored under its numeric value,
                    // with no query.
                    foreach (eOrderLineType_t e in Enum.GetValues(typeof(eOrderLineType_t)))
                        Add(new CMetaDataKey(iItemId, eEntityType, (int)e), mdb.Translate(e.ToString(), Token.eLang));
                    return;
                case eMetaData_EntityType_t.BoardBase:
                    foreach (eBoardBase_t e in Enum.GetValues(typeof(eBoardBase_t)))
                        Add(new CMetaDataKey(iItemId, eEntityType, (int)e), mdb.Translate(e.ToString(), Token.eLang));
                    return;
            }
            if (sSql == null) return;
            // Every query binds only @iItemId as a smallint and returns the code in column 0 and
            // the description in column 1.
            DataSet ds = mdb.Fill(sSql, new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId") });
            // A null DataSet leaves the cache unchanged for this list.
            if (ds == null) return;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Rows with a null code are skipped; a null description becomes an empty string
                // through DBNull.ToString.
                if (dr.IsNull(0)) continue;
                Add(new CMetaDataKey(iItemId, eEntityType, Convert.ToInt32(dr[0])), dr[1].ToString());
            }
        }

        private static string TblStatus(string sTblName)
        {
            // The table name goes into the SQL text as a quoted literal; it comes only from the
            // fixed names passed in Fill.
            return "select iStatusId, sDesc from tblStatus where iItemId = @iItemId and sTblName = '" + sTblName + "'";
        }
    }
}
