/*
 * Extends xReservations with a public bClean flag; Fill only calls the base Fill.
 */
namespace GalvaRix.Cache
{
    using EldeTro.Cache;
    using System.Data;

    public class CCache_xReservations : xReservations
    {
        public bool bClean;

        public override void Fill(DataRow dr)
        {
            base.Fill(dr);
        }
    }
}
