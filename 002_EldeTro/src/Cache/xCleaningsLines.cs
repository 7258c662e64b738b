/*
 * Implements a cleaning-line record over bxCleaningsLines. It has a copy constructor that
 * duplicates the record field by field and a Fill that loads it from a DataRow by column name.
 * Fill maps nulls to false, zero or a fixed fallback date. Its catch rethrows when a named column
 * is absent or a value does not fit its field.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public class xCleaningsLines : bxCleaningsLines
    {
        public xCleaningsLines()
        {
        }
        /// <summary>
        /// Copies ten fields one by one, so any field added to the base class needs a line here as
        /// well.
        /// </summary>
        public xCleaningsLines(bxCleaningsLines ToCopy)
        {
            this.bManualSched = ToCopy.bManualSched;
            this.dtDate = ToCopy.dtDate;
            this.iCleanId = ToCopy.iCleanId;
            this.iItemId = ToCopy.iItemId;
            this.iLineId = ToCopy.iLineId;
            this.iLineStatus = ToCopy.iLineStatus;
            this.iRefLineId = ToCopy.iRefLineId;
            this.iRefType = ToCopy.iRefType;
            this.iRoomId = ToCopy.iRoomId;
            this.iServiceWorker = ToCopy.iServiceWorker;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // A null bManualSched reads as false, because && stops before
                    // Convert.ToBoolean, which would throw on DBNull.
                    this.bManualSched = dr.IsNull("bManualSched") == false && Convert.ToBoolean(dr["bManualSched"]) == true;
                    this.dtDate = dr.IsNull("dtDate") == true ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtDate"]);
                    this.iItemId = dr.IsNull("iItemId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iItemId"]);
                    this.iLineId = dr.IsNull("iLineId") == true ? Convert.ToInt32(0) : Convert.ToInt32(dr["iLineId"]);
                    this.iRefLineId = dr.IsNull("iRefLineId") == true ? Convert.ToInt32(0) : Convert.ToInt32(dr["iRefLineId"]);
                    this.iCleanId = dr.IsNull("iCleanId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCleanId"]);
                    this.iLineStatus = dr.IsNull("iLineStatus") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iLineStatus"]);
                    this.iRoomId = dr.IsNull("iRoomId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomId"]);
                    // iServiceWorker goes through Convert.ToInt32 while iCleanId and iRoomId go
                    // through Convert.ToInt16. So a value like 40000 loads here but would throw
                    // OverflowException in those columns.
                    this.iServiceWorker = dr.IsNull("iServiceWorker") == true ? Convert.ToInt32(0) : Convert.ToInt32(dr["iServiceWorker"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
