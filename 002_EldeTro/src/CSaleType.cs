/*
 * Pairs a sale period type with its discount kind.
 */
namespace EldeTro{
    public class CSaleType{
        public eSaleType_t eSaleType;
        public eSaleType_DiscountType DiscountType;

        public CSaleType(){
        }
    }
}
