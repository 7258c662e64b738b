/*
 * Connects the item overbooking cache base to the database interface given at construction, with
 * lines keyed by a date rather than a number. NewLine stamps the date, loads pass an item id and a
 * date, rows are mapped by each line's Fill, and copies come from the xItemOverBooking copy
 * constructor.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_ItemOverBooking : BCache_ItemOverBooking
    {
        private BCDBInterface _DBInterface;
        public CCache_ItemOverBooking(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        public override bxItemOverBooking NewLine(short iItemId, DateTime iPK)
        {
            bxItemOverBooking B = new xItemOverBooking();
            B.iItemId = iItemId;
            B.dtDate = iPK;
            return B;
        }

        protected override DataSet _ds(short iItemId)
        {
            // Without a date, the load uses ten days before today. DateTime.Today is local
            // midnight, so the value has no time part and moves forward with the local clock each
            // day.
            return _DBInterface.dsItemOverBooking(iItemId, DateTime.Today.AddDays(-10));
        }

        protected override DataSet _ds(short iItemId, DateTime PK)
        {
            return _DBInterface.dsItemOverBooking(iItemId, PK);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return _ds(iItemId);
        }
        protected override void Clean(ref bxItemOverBooking L, DataRow dr)
        {
            L.Fill(dr);
        }

        protected override bxItemOverBooking Copy(bxItemOverBooking ToCopy)
        {
            return new xItemOverBooking(ToCopy);
        }

        protected override List<bxItemOverBooking> Copy(List<bxItemOverBooking> lstToCopy)
        {
            List<bxItemOverBooking> L = new List<bxItemOverBooking>();
            foreach (bxItemOverBooking ddL in lstToCopy)
            {
                L.Add(new xItemOverBooking(ddL));
            }
            return L;
        }
    }

}
