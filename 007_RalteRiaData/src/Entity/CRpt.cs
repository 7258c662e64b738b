/*
 * Holds a whole report: its names and titles, column definitions, rows of cell text, filters and
 * group-by fields, plus an error code and an error message that is empty by default.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Entity
{
    public class CRpt
    {
        public string sName;
        public string sDisplayName;
        public string sTitle;
        public string sSubTitle;
        public List<CCol> Cols;
        public List<CRptRow> Rows;
        public List<CRptFilter> Filters;
        public int iErr;
        public string sErr = "";
        public List<CRptGroupBy> GroupBy;
    }
}
