/*
 * Connects the price-levels cache base to the database interface given at construction. The
 * item-only and first-time loads call dsPriceLevels with only the item id, and the keyed load adds
 * the short price level. Each row is mapped by the line's Fill, and copies come from the
 * xPriceLevels copy constructor.
 */
using EldeTro;
using EldeTro.Cache;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_PriceLevels : BCache_PriceLevels
    {
        private BCDBInterface _DBInterface;
        public CCache_PriceLevels(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override bxPriceLevels NewLine(short iItemId, short iPK)
        {
            bxPriceLevels B = new xPriceLevels();
            B.iItemId = iItemId;
            // The short key becomes the price level unchanged, and no other field is set.
            B.iPriceLevel = iPK;
            return B;
        }

        protected override DataSet _ds(short iItemId)
        {
            return _DBInterface.dsPriceLevels(iItemId);
        }

        protected override DataSet _ds(short iItemId, short PK)
        {
            return _DBInterface.dsPriceLevels(iItemId, PK);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return _ds(iItemId);
        }

        protected override void Clean(ref bxPriceLevels L, DataRow dr)
        {
            L.Fill(dr);
        }

        protected override bxPriceLevels Copy(bxPriceLevels ToCopy)
        {
            return new xPriceLevels(ToCopy);
        }

        protected override List<bxPriceLevels> Copy(List<bxPriceLevels> lstToCopy)
        {
            // Builds a separate list object of equal length and order.
            List<bxPriceLevels> L = new List<bxPriceLevels>();
            foreach (bxPriceLevels ddL in lstToCopy)
            {
                L.Add(new xPriceLevels(ddL));
            }
            return L;
        }
    }

}
