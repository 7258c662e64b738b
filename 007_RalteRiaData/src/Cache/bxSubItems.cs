/*
 * Declares an abstract base for a subitem record: counts, person limits, flags and names that a
 * derived class fills from one DataRow through Fill. The base holds values only.
 */
using System.Data;

namespace RalteRia.Data.Cache
{
    public abstract class bxSubItems
    {
        #region Data Fill
        /// <summary>
        /// Implementations own the column mapping. A property they skip keeps its default, so an
        /// unset limit reads as 0 and cannot be told apart from a real zero.
        /// </summary>
        public abstract void Fill(DataRow dr);
        #endregion
        public short iItemId { get; set; }
        public int iSubItemId { get; set; }
        public short iQty { get; set; }
        public string sName { get; set; }
        public short iMaxPersons { get; set; }
        public short iMaxAdults { get; set; }
        public short iMaxChilds { get; set; }
        public short iMaxInfants { get; set; }
        public short iStandardPersons { get; set; }
        public short iResFormDefaultAdults { get; set; }
        public bool bDorm { get; set; }
        public short iSort { get; set; }
        public bool bAllowOverBooking { get; set; }
        public string sName_1 { get; set; }
        public string sResFormName { get; set; }
        public decimal cPropertyOwnerPercent { get; set; }
        public bool bHide { get; set; }
        public int iSIPriceMirror { get; set; }
        public string sColor { get; set; }
        public bool bMngByBed { get; set; }
        public bool bExcStat { get; set; }
        public short iItemBranchId { get; set; }
        public int iFlag { get; set; }
    }
}
