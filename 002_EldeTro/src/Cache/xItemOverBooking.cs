/*
 * Caches one overbooking status per item and date. Fill reads iItemId, dtDate and iStatus from a
 * DataRow, using defaults for a null date or status, and the copy constructor duplicates those
 * three values.
 */
using System.Data;
using System;

namespace EldeTro.Cache
{
    public abstract class bxItemOverBooking
    {
        #region "Variables"

        public short iItemId;
        public DateTime dtDate;
        public short iStatus;
        #endregion

        #region "Functions"

        public abstract void Fill(DataRow dr);

        #endregion
    }

    public class xItemOverBooking : bxItemOverBooking
    {
        public xItemOverBooking()
        { }

        public xItemOverBooking(bxItemOverBooking ToCopy)
        {
            this.iItemId = ToCopy.iItemId;
            this.dtDate = ToCopy.dtDate;
            this.iStatus = ToCopy.iStatus;
        }
       
        /// <summary>
        /// A null row is ignored. A DBNull iItemId or a missing column throws, and the exception is
        /// rethrown from the catch.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    dtDate = (dr.IsNull("dtDate") == true) ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtDate"]);
                    iStatus = (dr.IsNull("iStatus") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iStatus"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
