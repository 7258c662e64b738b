/*
 * A row given as a list of IColumn entries.
 */
using System.Collections.Generic;

namespace GalvaRix.CreditCard
{
    public interface IRow
    {
        List<IColumn> Columns {get;}
    }
}
