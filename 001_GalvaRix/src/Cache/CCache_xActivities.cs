/*
 * Activity record with an extra bClean flag; Fill defers wholly to the base.
 */
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_xActivities : EldeTro.Cache.xActivities
    {
        public bool bClean;

        public override void Fill(DataRow dr)
        {

            base.Fill(dr);
        }
    }
}
