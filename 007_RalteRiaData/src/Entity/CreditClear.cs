/*
 * CreditClear is declared with no fields, properties or methods.
 */
namespace RalteRia.Data.Entity
{
    public class CreditClear
    {
    }
}
