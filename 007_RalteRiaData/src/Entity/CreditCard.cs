/*
 * CreditCard has no members; instances hold no card data here.
 */
namespace RalteRia.Data.Entity
{
    public class CreditCard
    {
    }
}
