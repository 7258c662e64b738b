/*
 * A three-part key for filtering the rooms board: sub item, rooms group and branch. Equals
 * compares all three fields and GetHashCode combines the same three, so equal filters hash alike
 * and can be used as dictionary keys.
 */
namespace GarbeZa.MyClasses
{
    public class CRoomsBoardFilter
    {
        public int iSubItemId;
        public int iRoomsGroup;
        public short iItemBranchId;

        #region Methods
        public override bool Equals(object Obj)
        {
            // Obj must be a CRoomsBoardFilter; the cast throws InvalidCastException for any other
            // type.
            CRoomsBoardFilter cP = (CRoomsBoardFilter)Obj;
            if (this.iSubItemId != cP.iSubItemId)
            {
                return false;
            }
            if (this.iRoomsGroup != cP.iRoomsGroup)
            {
                return false;
            }
            if (this.iItemBranchId != cP.iItemBranchId)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Overflow wraps around instead of throwing, and the 17/31 steps make the field order
            // affect the hash.
            unchecked
            {
                int iHash = 17;
                iHash = iHash * 31 + iSubItemId;
                iHash = iHash * 31 + iRoomsGroup;
                iHash = iHash * 31 + iItemBranchId;
                return iHash;
            }
        }
        #endregion //Methods
    }
}
