/*
 * Holds one report row as an ordered list of cell strings.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Entity
{
    public class CRptRow
    {
        public List<string> RowData;
    }
}
