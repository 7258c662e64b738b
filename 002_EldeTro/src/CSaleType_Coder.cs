/*
 * Converts between CSaleType and a small integer code whose tens digit selects the period type and
 * units digit the discount type. Encode adds the two digit contributions, and Decode reads them
 * back with two independent switches over the same code.
 */
namespace EldeTro{
    public static class CSaleType_Coder{
        public static CSaleType Decode(int iYType){
            CSaleType SaleType = new CSaleType();
            // Tens digit: 10-12 is per reservation, 20-22 per day, and every other code, including
            // unlisted values such as 15 or 99, falls to per night.
            switch (iYType){
                case 10:
                case 11:
                case 12:
                    SaleType.eSaleType = eSaleType_t.PerRes; // ItemType.perStay
                    break;
                case 20:
                case 21:
                case 22:
                    SaleType.eSaleType = eSaleType_t.PerDay; // ItemType.perDay
                    break;
                default:
                    SaleType.eSaleType = eSaleType_t.PerNight; // ItemType.apply;
                    break;
            }
            // Only codes 0-2, 10-12 and 20-22 set the discount; any other code leaves DiscountType
            // at its enum default, so such codes do not come back unchanged through Encode.
            switch (iYType){
                case 0:
                case 10:
                case 20:
                    SaleType.DiscountType = eSaleType_DiscountType.Discount_Percent;
                    break;
                case 1:
                case 11:
                case 21:
                    SaleType.DiscountType = eSaleType_DiscountType.Discount_Amount;
                    break;
                case 2:
                case 12:
                case 22:
                    SaleType.DiscountType = eSaleType_DiscountType.AtPriceOf;
                    break;
            }
            return SaleType;
        }

        /// <summary>
        /// Inverse of Decode, e.g. per day with an amount discount gives 20 + 1 = 21; an enum value
        /// missing from a switch adds nothing.
        /// </summary>
        public static int Encode(CSaleType SaleType){
            int iYType =0;
            switch (SaleType.eSaleType){
                case eSaleType_t.PerNight: // ItemType.apply:
                    iYType += 0;
                    break;
                case eSaleType_t.PerRes: // ItemType.perStay
                    iYType += 10; // ItemType.perStay
                    break;
                case eSaleType_t.PerDay: // ItemType.perDay
                    iYType += 20; // ItemType.perDay
                    break;
            }
            switch (SaleType.DiscountType){
                case eSaleType_DiscountType.Discount_Percent:
                    iYType += 0;
                    break;
                case eSaleType_DiscountType.Discount_Amount:
                    iYType += 1;
                    break;
                case eSaleType_DiscountType.AtPriceOf:
                    iYType += 2;
                    break;
            }
            return iYType;
        }
    
    }
}
