using System;
using System.Collections.Generic;

namespace EldeTro.Cache
{
    /// <summary>
    /// Cache of tblJoins rows: item id, then join type, then a node keyed by (join type, left id,
    /// right id); the same rows are indexed by left id and by right id.
    /// </summary>
    public abstract class BCCache_tblJoins : BCCache_Table
    {
        protected Dictionary<short, Dictionary<eJoinType_t, CCache_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>>> _Data = new Dictionary<short, Dictionary<eJoinType_t, CCache_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>>>();
        protected Dictionary<short, Dictionary<eJoinType_t, Dictionary<int, CCache_Index<bxtblJoins>>>> _Ix_LeftId = new Dictionary<short, Dictionary<eJoinType_t, Dictionary<int, CCache_Index<bxtblJoins>>>>();
        protected Dictionary<short, Dictionary<eJoinType_t, Dictionary<int, CCache_Index<bxtblJoins>>>> _Ix_RightId = new Dictionary<short, Dictionary<eJoinType_t, Dictionary<int, CCache_Index<bxtblJoins>>>>();
        protected Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();

        public abstract void MarkDirty(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId);
        public abstract bxtblJoins Get(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId);
        public abstract List<bxtblJoins> Get(short iItemId, eJoinType_t eJoinType, int iLeftId);
        public abstract List<bxtblJoins> Get_ByRightId(short iItemId, eJoinType_t eJoinType, int iRightId);
        public abstract List<bxtblJoins> Get(short iItemId, eJoinType_t eJoinType);
    }
}
