/*
 * Extends xOrders with a public bClean flag, and Fill simply defers to the base.
 */
using EldeTro.Cache;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_xOrders : xOrders
    {
        public bool bClean;
        public override void Fill(DataRow dr)
        {
            base.Fill(dr);
        }
    }

}
