/*
 * Connects the currencies cache base to the database interface given at construction. The
 * item-only load calls dsCurrency without a key, and the keyed load passes the short key. Each row
 * is mapped by the line's Fill, and copies come from the xCurrencies copy constructor.
 */
using EldeTro;
using EldeTro.Cache;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_Currencies : BCache_Currencies
    {
        private BCDBInterface _DBInterface;
        public CCache_Currencies(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        public override bxCurrencies NewLine(short iItemId, short iPK)
        {
            bxCurrencies B = new xCurrencies();
            B.iItemId = iItemId;
            // The short key is stored unchanged, with no narrowing.
            B.iCurrencyId = iPK;
            return B;
        }

        protected override DataSet _ds(short iItemId)
        {
            return _DBInterface.dsCurrency(iItemId);
        }

        protected override DataSet _ds(short iItemId, short PK)
        {
            return _DBInterface.dsCurrency(iItemId, PK);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            // The first-time load is the same query as the ordinary item-only load.
            return _ds(iItemId);
        }

        protected override void Clean(ref bxCurrencies L, DataRow dr)
        {
            L.Fill(dr);
        }

        protected override bxCurrencies Copy(bxCurrencies ToCopy)
        {
            return new xCurrencies(ToCopy);
        }

        protected override List<bxCurrencies> Copy(List<bxCurrencies> lstToCopy)
        {
            List<bxCurrencies> L = new List<bxCurrencies>();
            foreach (bxCurrencies ddL in lstToCopy)
            {
                L.Add(new xCurrencies(ddL));
            }
            return L;
        }
    }

}
