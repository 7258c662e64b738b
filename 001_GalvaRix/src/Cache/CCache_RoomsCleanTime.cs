/*
 * Connects the rooms-clean-time cache base to the database interface given at construction. The
 * item-only and first-time loads call dsRoomsCleanTime with the item id, and the keyed load adds
 * the int line id. Each row is mapped by the line's Fill, and copies come from the xRoomsCleanTime
 * copy constructor.
 */
using EldeTro;
using EldeTro.Cache;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_RoomsCleanTime : BCache_RoomsCleanTime
    {
        private BCDBInterface _DBInterface;
        public CCache_RoomsCleanTime(BCDBInterface a_DBInterface)
        {
            // The interface is stored without a null check, so a null one fails with
            // NullReferenceException only when a load first calls it.
            _DBInterface = a_DBInterface;
        }

        public override bxRoomsCleanTime NewLine(short iItemId, int iPK)
        {
            bxRoomsCleanTime B = new xRoomsCleanTime();
            B.iItemId = iItemId;
            B.iLineId = iPK;
            return B;
        }

        protected override DataSet _ds(short iItemId)
        {
            return _DBInterface.dsRoomsCleanTime(iItemId);
        }

        protected override DataSet _ds(short iItemId, int PK)
        {
            return _DBInterface.dsRoomsCleanTime(iItemId, PK);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            // The first-time load is the same query as the ordinary item-only load.
            return _ds(iItemId);
        }

        protected override void Clean(ref bxRoomsCleanTime L, DataRow dr)
        {
            L.Fill(dr);
        }

        protected override bxRoomsCleanTime Copy(bxRoomsCleanTime ToCopy)
        {
            return new xRoomsCleanTime(ToCopy);
        }

        protected override List<bxRoomsCleanTime> Copy(List<bxRoomsCleanTime> lstToCopy)
        {
            List<bxRoomsCleanTime> L = new List<bxRoomsCleanTime>();
            foreach (bxRoomsCleanTime ddL in lstToCopy)
            {
                L.Add(new xRoomsCleanTime(ddL));
            }
            return L;
        }
    }

}
