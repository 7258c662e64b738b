/*
 * Holds one price level's values for an extra. BCExtra uses only positive price and weekend values
 * from it, and reads cRealWeekendPrice to decide whether a weekend price exists at all.
 */
namespace EldeTro
{
    public class CExtraPriceCategory
    {
        public short iCategoryId;
        public decimal cPrice;
        decimal _cWeekendPrice;
        public decimal cRealWeekendPrice
        {
            get
            {
                return _cWeekendPrice;
            }
        }

        

        /// <summary>
        /// Falls back to cPrice when the stored weekend price is 0 or less: a stored 0 with cPrice
        /// 80 reads 80.
        /// </summary>
        public decimal cWeekendPrice
        {
            get
            {
                if (_cWeekendPrice > 0)
                {
                    return _cWeekendPrice;
                }
                else
                {
                    return cPrice;
                }
            }

            set
            {
                _cWeekendPrice = value;
            }
        }
    }
}
