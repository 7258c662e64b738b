/*
 * Describes a bookable extra with its prices and flags. PackageLines nests further EngineExtra
 * items, so a package can list its component extras. lstPriceCategories gives per-category prices.
 */
using System;
using System.Collections.Generic;

namespace RalteRia.Data.Types
{
    public class EngineExtra
    {
        public int iExtraId;
        public Int16 iDeptId;
        public string sName = "";
        public string sDesc = "";
        public string sPic = "";
        public int ieExtraType;
        public int iDuration;
        public int iDefaultQty;
        public int iQty;
        public decimal cFullPrice;
        public decimal cPrice;
        public decimal cFullChildPrice;
        public decimal cChildPrice;
        public decimal cWeekendDiff;
        public int ieFlag;
        public int ieEngineExtraFlag;
        public short iPackageId;
        public Boolean bTicketPackage;
        /// <summary>
        /// Both lists start null, so readers must check for null before looping.
        /// </summary>
        public List<EngineExtra> PackageLines;
        public List<ExtraPriceCategory> lstPriceCategories;
    }

    public class ExtraPriceCategory
    {
        public Int16 iExtraId;
        public Int16 iCategoryId;
        public string sDesc;
        /// <summary>
        /// Each category has its own weekday price and weekend price.
        /// </summary>
        public decimal cPrice;
        public decimal cWeekendPrice;
    }
}
