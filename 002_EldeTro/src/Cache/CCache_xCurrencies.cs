/*
 * Holds one currency row. bxCurrencies declares the item and currency ids, three text columns and
 * a Fill contract. xCurrencies either copies another instance field by field or fills itself from
 * a DataRow, where a null id becomes 0 and a null text becomes the empty string.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxCurrencies
    {
        public short iItemId;
        public short iCurrencyId;
        public string sShortDesc;
        public string sCountryName;
        public string sCurrencySymbol;

        public abstract void Fill(DataRow dr);
    }

    public class xCurrencies : bxCurrencies
    {
        public xCurrencies()
        {
        }
        public xCurrencies(bxCurrencies ToCopy)
        {
            this.iItemId = ToCopy.iItemId;
            this.iCurrencyId = ToCopy.iCurrencyId;
            this.sCountryName = ToCopy.sCountryName;
            this.sCurrencySymbol = ToCopy.sCurrencySymbol;
            this.sShortDesc = ToCopy.sShortDesc;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                // A null dr is a no-op. All five columns must exist in the row's table, or IsNull
                // throws ArgumentException, which the catch passes on. An iCurrencyId outside
                // Int16 range, such as 70000, throws OverflowException.
                if (dr != null)
                {
                    this.iItemId = dr.IsNull("iItemId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iItemId"]);
                    this.iCurrencyId = dr.IsNull("iCurrencyId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCurrencyId"]);
                    this.sShortDesc = dr.IsNull("sShortDesc") == true ? "" : Convert.ToString(dr["sShortDesc"]);
                    this.sCountryName = dr.IsNull("sCountryName") == true ? "" : Convert.ToString(dr["sCountryName"]);
                    this.sCurrencySymbol = dr.IsNull("sCurrencySymbol") == true ? "" : Convert.ToString(dr["sCurrencySymbol"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
