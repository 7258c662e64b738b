/*
 * Combines an item id and a subitem id into one key whose Equals compares both fields and whose
 * hash is computed once and cached. EzCacheItemBranch only holds an item, a district and a branch
 * id.
 */
namespace RalteRia.Data.Cache
{
    public class DrpKey
    {
        readonly short _ItemId;
        readonly int _SubitemId;
        /// <summary>
        /// -1 marks the hash as not yet computed. A pair whose hash really is -1 is just recomputed
        /// on each call, with the same result.
        /// </summary>
        int _Hash = -1;

        public DrpKey(short ItemId, int SubitemId)
        {
            this._ItemId = ItemId;
            this._SubitemId = SubitemId;
        }

        private short ItemId { get => this._ItemId; }
        private int SubitemId { get => this._SubitemId; }

        /// <summary>
        /// A null argument or an object of another type is not equal.
        /// </summary>
        public override bool Equals(object Obj)
        {
            DrpKey DKey = Obj as DrpKey;
            if (DKey == null) return false;
            if (DKey.ItemId != this.ItemId)
                return false;
            if (DKey.SubitemId != this.SubitemId)
                return false;
            return true;
        }

        private int Hash
        {
            get
            {
                if (_Hash == -1)
                {
                    _Hash = 23;
                    // Example: ItemId 1 and SubitemId 2 give 23*31+1 = 714, then 714*31+2 = 22136.
                    // Overflow wraps unless the build turns on checked arithmetic.
                    _Hash = _Hash * 31 + ItemId;
                    _Hash = _Hash * 31 + SubitemId;

                }
                return _Hash;
            }
        }
        public override int GetHashCode()
        {
            return Hash;
        }
    }

    public class EzCacheItemBranch
    {
        public short ItemId { get; set; }
        public byte DistrictId { get; set; }
        public short ItemBranchId { get; set; }
    }
}
