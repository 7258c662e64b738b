/*
 * Reduced extra record with prices only. Each such extra links to a list of EngineSale
 * descriptions.
 */
using System;
using System.Collections.Generic;

namespace RalteRia.Data.Types
{
    public class EngineExtra_Light
    {
        public int iExtraId;
        public Int16 iDeptId;
        public string sName = "";
        public string sDesc = "";
        public string sPic = "";
        public decimal cFullPrice;
        public decimal cPrice;
        public decimal cFullChildPrice;
        public decimal cChildPrice;


        // ------------ relation -----
        public List<EngineSale> Sales;
    }

    public class EngineSale
    {
        public int iSalesId;
        public string sDesc;
        public string sSaleDesc;
        public string sDatesRangeDesc;
    }
}
