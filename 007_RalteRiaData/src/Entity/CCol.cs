/*
 * Holds one report column's name, description and type text, and whether the column is displayed,
 * summed and counted.
 */
namespace RalteRia.Data.Entity
{
    public class CCol
    {
        public string sName;
        public string sDesc;
        public string sTypeOf;
        public bool bDisplay;
        public bool bSum;
        public bool bCount;
    }
}
