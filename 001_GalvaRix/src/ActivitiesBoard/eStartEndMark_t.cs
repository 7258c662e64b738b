/*
 * Marks a point as none, start or end, valued 0, 1 and 2.
 */
using System.Web;

namespace GalvaRix.ActivitiesBoard
{
    public enum eStartEndMark_t
    {
        NONE = 0,
        START = 1,
        END = 2
    }
}
