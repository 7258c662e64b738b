/*
 * Extends the light client record with a public bClean flag.
 */
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class CCache_CClientLight : xClientLight
    {
        public bool bClean;
        public CCache_CClientLight()
        {
        }
    }
}
