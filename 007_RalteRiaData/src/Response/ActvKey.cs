/*
 * Immutable pair of item id and activity id with value equality, so it can serve as a dictionary
 * or set key.
 */
namespace RalteRia.Data.Response
{
    public class ActvKey
    {
        private readonly short _iItemId;
        public ActvKey(short iItemId, int iActivityId)
        {
            _iItemId = iItemId;
            _iActivityId = iActivityId;
        }

        public short iItemId => _iItemId;

        private readonly int _iActivityId;
        public int iActivityId => _iActivityId;

        /// <summary>
        /// Two keys are equal only when both the item id and the activity id match.
        /// </summary>
        public override bool Equals(object Obj)
        {
            ActvKey Obj2 = (ActvKey)Obj;

            if(Obj2.iItemId != iItemId)
                return false;
            if(Obj2.iActivityId != iActivityId)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Uses the 23/31 multiply-add pattern, so keys that are equal get the same hash. For
            // example, item 2 and activity 5 give ((713+2)*31)+5 = 22170.
            return (((23 * 31) + iItemId) * 31) + iActivityId;
        }
    }
}
