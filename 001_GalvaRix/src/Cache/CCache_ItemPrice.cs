/*
 * Connects the item price cache base to the database interface given at construction. The
 * item-only and first-time loads call dsItemPrice with just the item id, and the keyed load adds
 * the int line key. Each row is mapped by the line's Fill, and copies come from the xItemPrice
 * copy constructor.
 */
using EldeTro;
using EldeTro.Cache;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_ItemPrice : BCache_ItemPrice
    {
        private BCDBInterface _DBInterface;
        public CCache_ItemPrice(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        public override bxItemPrice NewLine(short iItemId, int iPK)
        {
            // Only the item id and line key are set, and every other field keeps its xItemPrice
            // default.
            bxItemPrice B = new xItemPrice();
            B.iItemId = iItemId;
            B.iLineId = iPK;
            return B;
        }

        protected override DataSet _ds(short iItemId)
        {
            return _DBInterface.dsItemPrice(iItemId);
        }

        protected override DataSet _ds(short iItemId, int PK)
        {
            return _DBInterface.dsItemPrice(iItemId, PK);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return _ds(iItemId);
        }

        protected override void Clean(ref bxItemPrice L, DataRow dr)
        {
            L.Fill(dr);
        }

        protected override bxItemPrice Copy(bxItemPrice ToCopy)
        {
            return new xItemPrice(ToCopy);
        }

        protected override List<bxItemPrice> Copy(List<bxItemPrice> lstToCopy)
        {
            // Makes one new copy per element, in the same order.
            List<bxItemPrice> L = new List<bxItemPrice>();
            foreach (bxItemPrice ddL in lstToCopy)
            {
                L.Add(new xItemPrice(ddL));
            }
            return L;
        }
    }

}
