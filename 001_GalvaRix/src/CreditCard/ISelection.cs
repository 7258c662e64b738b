/*
 * A selection given as a list of IRow entries.
 */
namespace GalvaRix.CreditCard
{
    public interface ISelection
    {
        System.Collections.Generic.List<IRow> Rows {get;}
    }
}
