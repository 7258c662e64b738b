/*
 * Adds a bClean flag to the scheduler record, set to true each time Fill loads a row and the base
 * fill returns.
 */
using EldeTro;
using EldeTro.Cache;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_xWorkersScheduler : EldeTro.Cache.xWorkersScheduler
    {
        // Public Variables
        public bool bClean;

        // Overrides
        public override void Fill(DataRow dr)
        {
            base.Fill(dr);
            bClean = true;
        }
    }
}
