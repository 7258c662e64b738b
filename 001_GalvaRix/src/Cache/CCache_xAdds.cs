/*
 * Extends xAdds with a public bClean flag and an unchanged Fill override.
 */
using System.Data;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class CCache_xAdds : xAdds 
    {
        public bool bClean;
   
        //------
        public override void Fill(DataRow dr)
        {
            base.Fill(dr);
        }
    }
}
