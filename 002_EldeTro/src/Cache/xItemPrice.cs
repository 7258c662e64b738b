/*
 * Caches one price-list line. The abstract base declares item, sub-item, price level and line ids,
 * a start/end range, flags and many decimal rate fields, and xItemPrice fills them from a DataRow
 * or copies them from another instance. Fill guards every one of the thirty-one columns against
 * DBNull, falling back to 0, the fixed literal date, false or, for bActive, true. Each column is
 * still read by the field's own name, so a table lacking any of them fails the whole load.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxItemPrice
    {

        #region "Variables"

        public short iItemId;
        public int iSubItemId;
        public short iPriceLevel;
        public int iLineId;
        /// <summary>
        /// Each decimal field is read from the same-named column and is 0 when that column is
        /// DBNull, so a stored 0 cannot be told apart from a missing amount.
        /// </summary>
        public decimal cWeekEnd;
        public decimal cMidWeek;
        public decimal cOneNightMidWeek;
        public decimal cOneNightWeekend;
        public short iAdultsIncInPrice;
        public decimal cAddAdult;
        public decimal cChild;
        public decimal cInfant;
        public int iUpdateBy;
        public decimal cSingle_MidWeek;
        public decimal cSingle_WeekEnd;
        public decimal cDailyRes_Single;
        public decimal cDailyRes;
        public decimal cAddAdult_Weekend;
        public decimal cChild_Weekend;
        public decimal cSingle_MidWeek_OneNight;
        public decimal cSingle_WeekEnd_OneNight;
        /// <summary>
        /// dtStart and dtEnd come from their columns, or from the fixed literal date when null;
        /// Fill does not check that dtStart precedes dtEnd.
        /// </summary>
        public DateTime dtStart;
        public DateTime dtEnd;
        /// <summary>
        /// bActive is true when its column is null, while bHolidayPriceList is false in that case.
        /// </summary>
        public bool bActive;
        public bool bHolidayPriceList;
        public short iCurrency;
        public short iBoardBase;
        public decimal cSaparateRoom_2Childs;
        public decimal cSaparateRoom_3Childs;
        public decimal cSaparateRoom_2Childs_Weekend;
        public decimal cSaparateRoom_3Childs_Weekend;
        #endregion

        #region "Functions"

        public abstract void Fill(DataRow dr);

        #endregion
    }

    public class xItemPrice : bxItemPrice
    {

        public xItemPrice()
        { }

        /// <summary>
        /// Copies all thirty-one fields one by one; every field is a value type, so the copy is
        /// fully independent of ToCopy.
        /// </summary>
        public xItemPrice(bxItemPrice ToCopy)
        {
            this.bActive = ToCopy.bActive;
            this.bHolidayPriceList = ToCopy.bHolidayPriceList;
            this.cAddAdult = ToCopy.cAddAdult;
            this.cAddAdult_Weekend = ToCopy.cAddAdult_Weekend;
            this.cChild = ToCopy.cChild;
            this.cChild_Weekend = ToCopy.cChild_Weekend;
            this.cDailyRes = ToCopy.cDailyRes;
            this.cDailyRes_Single = ToCopy.cDailyRes_Single;
            this.cInfant = ToCopy.cInfant;
            this.cMidWeek = ToCopy.cMidWeek;
            this.cOneNightMidWeek = ToCopy.cOneNightMidWeek;
            this.cOneNightWeekend = ToCopy.cOneNightWeekend;
            this.cSaparateRoom_2Childs = ToCopy.cSaparateRoom_2Childs;
            this.cSaparateRoom_2Childs_Weekend = ToCopy.cSaparateRoom_2Childs_Weekend;
            this.cSaparateRoom_3Childs = ToCopy.cSaparateRoom_3Childs;
            this.cSaparateRoom_3Childs_Weekend = ToCopy.cSaparateRoom_3Childs_Weekend;
            this.cSingle_MidWeek = ToCopy.cSingle_MidWeek;
            this.cSingle_MidWeek_OneNight = ToCopy.cSingle_MidWeek_OneNight;
            this.cSingle_WeekEnd = ToCopy.cSingle_WeekEnd;
            this.cSingle_WeekEnd_OneNight = ToCopy.cSingle_WeekEnd_OneNight;
            this.cWeekEnd = ToCopy.cWeekEnd;
            this.dtEnd = ToCopy.dtEnd;
            this.dtStart = ToCopy.dtStart;
            this.iAdultsIncInPrice = ToCopy.iAdultsIncInPrice;
            this.iBoardBase = ToCopy.iBoardBase;
            this.iCurrency = ToCopy.iCurrency;
            this.iItemId = ToCopy.iItemId;
            this.iLineId = ToCopy.iLineId;
            this.iPriceLevel = ToCopy.iPriceLevel;
            this.iSubItemId = ToCopy.iSubItemId;
            this.iUpdateBy = ToCopy.iUpdateBy;
        }

        /// <summary>
        /// A null row leaves the object unchanged. Otherwise the assignments run in the order
        /// below. If one throws, the fields before it already hold the new row's values, the rest
        /// keep their old ones, and the exception reaches the caller.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // For example, a row with both bActive and bHolidayPriceList DBNull gives
                    // bActive true and bHolidayPriceList false.
                    bActive = (dr.IsNull("bActive") == false) ? Convert.ToBoolean(dr["bActive"]) : true;
                    bHolidayPriceList = (dr.IsNull("bHolidayPriceList") == false) ? Convert.ToBoolean(dr["bHolidayPriceList"]) : false;
                    // Convert.ToDecimal accepts any IConvertible column value, so an integer or
                    // double column such as 120 or 99.5 becomes 120m or 99.5m; a string column is
                    // parsed with the current culture.
                    cAddAdult = (dr.IsNull("cAddAdult") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cAddAdult"]);
                    cAddAdult_Weekend = (dr.IsNull("cAddAdult_Weekend") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cAddAdult_Weekend"]);
                    cChild = (dr.IsNull("cChild") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cChild"]);
                    cChild_Weekend = (dr.IsNull("cChild_Weekend") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cChild_Weekend"]);
                    cDailyRes = (dr.IsNull("cDailyRes") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cDailyRes"]);
                    cDailyRes_Single = (dr.IsNull("cDailyRes_Single") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cDailyRes_Single"]);
                    cInfant = (dr.IsNull("cInfant") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cInfant"]);
                    cMidWeek = (dr.IsNull("cMidWeek") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cMidWeek"]);
                    cOneNightMidWeek = (dr.IsNull("cOneNightMidWeek") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cOneNightMidWeek"]);
                    cOneNightWeekend = (dr.IsNull("cOneNightWeekend") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cOneNightWeekend"]);
                    cSaparateRoom_2Childs = (dr.IsNull("cSaparateRoom_2Childs") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cSaparateRoom_2Childs"]);
                    cSaparateRoom_2Childs_Weekend = (dr.IsNull("cSaparateRoom_2Childs_Weekend") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cSaparateRoom_2Childs_Weekend"]);
                    cSaparateRoom_3Childs = (dr.IsNull("cSaparateRoom_3Childs") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cSaparateRoom_3Childs"]);
                    cSaparateRoom_3Childs_Weekend = (dr.IsNull("cSaparateRoom_3Childs_Weekend") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cSaparateRoom_3Childs_Weekend"]);
                    cSingle_MidWeek = (dr.IsNull("cSingle_MidWeek") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cSingle_MidWeek"]);
                    cSingle_MidWeek_OneNight = (dr.IsNull("cSingle_MidWeek_OneNight") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cSingle_MidWeek_OneNight"]);
                    cSingle_WeekEnd = (dr.IsNull("cSingle_WeekEnd") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cSingle_WeekEnd"]);
                    cSingle_WeekEnd_OneNight = (dr.IsNull("cSingle_WeekEnd_OneNight") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cSingle_WeekEnd_OneNight"]);
                    cWeekEnd = (dr.IsNull("cWeekEnd") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cWeekEnd"]);
                    // A null dtEnd and a null dtStart fall back to the same literal date, so a row
                    // with both null ends up with dtStart equal to dtEnd.
                    dtEnd = (dr.IsNull("dtEnd") == true) ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtEnd"]);
                    dtStart = (dr.IsNull("dtStart") == true) ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtStart"]);
                    iAdultsIncInPrice = (dr.IsNull("iAdultsIncInPrice") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iAdultsIncInPrice"]);
                    iBoardBase = (dr.IsNull("iBoardBase") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBoardBase"]);
                    iCurrency = (dr.IsNull("iCurrency") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCurrency"]);
                    // Unlike most Fill methods in this cache, iItemId here has a DBNull guard and
                    // falls back to 0.
                    iItemId = (dr.IsNull("iItemId") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iItemId"]);
                    iLineId = (dr.IsNull("iLineId") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iLineId"]);
                    iPriceLevel = (dr.IsNull("iPriceLevel") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPriceLevel"]);
                    // iSubItemId, iLineId and iUpdateBy are read as Int32 while the other i-fields
                    // are Int16. Only those three accept values above 32767; for example, an
                    // iPriceLevel of 40000 throws OverflowException.
                    iSubItemId = (dr.IsNull("iSubItemId") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iSubItemId"]);
                    iUpdateBy = (dr.IsNull("iUpdateBy") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iUpdateBy"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
