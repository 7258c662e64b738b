/*
 * Holds one holiday row for an item. bxHolidays declares the line id, start and end dates,
 * description and iType, and xHolidays copies another instance or fills itself from a DataRow.
 * Fill maps null ids to 0, null text to empty and null dates to one fixed fallback date.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxHolidays
    {
        public short iItemId;
        public int iLineId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public String sDesc;
        public short iType;

        public abstract void Fill(DataRow dr);
    }

    public class xHolidays : bxHolidays
    {
        public xHolidays()
        {
        }
        public xHolidays(bxHolidays ToCopy)
        {
            this.iItemId = ToCopy.iItemId;
            this.iLineId = ToCopy.iLineId;
            this.dtStart = ToCopy.dtStart;
            this.dtEnd = ToCopy.dtEnd;
            this.sDesc = ToCopy.sDesc;
            this.iType = ToCopy.iType;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    this.iItemId = dr.IsNull("iItemId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iItemId"]);
                    this.iLineId = dr.IsNull("iLineId") == true ? Convert.ToInt32(0) : Convert.ToInt32(dr["iLineId"]);
                    // When both date columns are null, dtStart and dtEnd come out as the same
                    // fallback instant, not as an error.
                    this.dtStart = dr.IsNull("dtStart") == true ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtStart"]);
                    this.dtEnd = dr.IsNull("dtEnd") == true ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtEnd"]);
                    this.sDesc = dr.IsNull("sDesc") == true ? "" : Convert.ToString(dr["sDesc"]);
                    this.iType = dr.IsNull("iType") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iType"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
