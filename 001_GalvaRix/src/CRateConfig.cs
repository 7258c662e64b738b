/*
 * Loads a price-level rate configuration through the database interface and parses the stored
 * parameter string into the base class fields. When no string is stored, it uses the requested
 * level for rooms and leaves all differences and discounts at zero.
 */
using System;
using System.Web;
using EldeTro;

namespace GalvaRix
{
    public class CRateConfig: BCRateConfig
    {
        private BCDBInterface _DBInterface;

        public CRateConfig(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        public void LoadFromDB(Int16 iItemId, Int16 iPriceLevel)
        {
            iPriceLevel_Rooms = iPriceLevel_Extras = 0;
            cDiff_Rooms = cDiff_Extras = cResDiscount = 0;
            // Any failure in the lookup or the parse is swallowed, leaving the values set so far.
            try
            {
                string sParams = "";
                
                sParams = _DBInterface.PriceLevels(iItemId, iPriceLevel).sParams;

                if (!(sParams == null || sParams.Length == 0))
                    base.FromString(sParams);
                else
                    iPriceLevel_Rooms = iPriceLevel;
            }
            catch { }
        }
    }
}
