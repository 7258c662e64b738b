// Summarize : Use it for BCDBInterface - _dctMyProperties();
// Sample : iRoomNights, iRoomNightsWeek, iRoomNightsMonth
namespace EldeTro
{
    /// <summary>
    /// Combines three integers into one string key.
    /// </summary>
    public class CTripleKey
    {
        private int i1;
        private int i2;
        private int i3;

        public CTripleKey()
        {
        }

        public CTripleKey(int a_i1, int a_i2, int a_i3)
        {
            i1 = a_i1;
            i2 = a_i2;
            i3 = a_i3;
        }

        public string sKey
        {
            get
            {
                // Joins the values with "~", e.g. 3, 14, 60 gives "3~14~60"; Equals is not
                // overridden, so instances themselves compare by reference.
                return i1.ToString() + "~" + i2.ToString() + "~" + i3.ToString();
            }
        }
    }
}
