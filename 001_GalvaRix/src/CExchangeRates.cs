/*
 * Loads exchange rates for dtDate from the database into the inherited dictionary. If dtDate is
 * not today, the base state is reset first. When the query returns a row, key 0 is fixed at 1 and
 * keys 1 to 3 come from the row's three rate columns. Any exception is swallowed.
 */
using System;
using System.Data;
using EldeTro;

namespace GalvaRix
{
    // מחלקת שערי מטבע
    public class CExchangeRates : BCExchangeRates
    {
        private BCDBInterface _DBInterface;

        // בנאי מקבל ממשק מסד נתונים
        public CExchangeRates(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override void Fill()
        {
            try
            {
                if (System.DateTime.Today != dtDate)
                    base.Reset();

                // The dictionary is replaced before the query runs. An empty result therefore
                // leaves it empty rather than stale, and a conversion error leaves it partly
                // filled.
                _dic = new System.Collections.Generic.Dictionary<short, decimal>();
                DataSet ds = _DBInterface.dsExchangeRates(dtDate);
                if ((ds != null) && (ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    _dic.Add(0, 1);
                    _dic.Add(1, System.Convert.ToDecimal(dr["cExchangeRate_1"]));
                    _dic.Add(2, System.Convert.ToDecimal(dr["cExchangeRate_2"]));
                    _dic.Add(3, System.Convert.ToDecimal(dr["cExchangeRate_3"]));
                }
            }
            catch
            {
            }
        }
    }
}
