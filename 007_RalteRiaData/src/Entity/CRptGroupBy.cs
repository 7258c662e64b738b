/*
 * Names one field by which a report groups its rows.
 */
namespace RalteRia.Data.Entity
{
    public class CRptGroupBy
    {
        public string sFieldName;
    }
}
