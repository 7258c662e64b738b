/*
 * Pairs a field name with the key/value choices offered for filtering it.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Entity
{
    public class CRptFilter
    {
        public string sFieldName;
        public List<MyKeyValue> KeyValues;
    }
}
