/*
 * Caches one maintenance entry for a room. The base declares room, order, start/end, status,
 * deletion flag, creation time and cost, and xRoomMaintenance fills them from a DataRow with
 * per-column null defaults or copies them from another instance.
 */
using System.Data;
using System;

namespace EldeTro.Cache
{
    public abstract class bxRoomMaintenance
    {

        #region "Variables"

        public short iItemId;
        public int iLineId;
        public short iRoomId;
        public string sDesc;
        public int iOrderId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public bool bStatus;
        public DateTime dtCreated;
        public bool bDeleted;
        public decimal cCost;
        #endregion

        #region "Functions"

        public abstract void Fill(DataRow dr);

        #endregion
    }

    public class xRoomMaintenance : bxRoomMaintenance
    {
        public xRoomMaintenance()
        { }

        /// <summary>
        /// Copies eleven fields by assignment; the only reference field is the immutable string
        /// sDesc.
        /// </summary>
        public xRoomMaintenance(bxRoomMaintenance ToCopy)
        {
            this.bDeleted = ToCopy.bDeleted;
            this.bStatus = ToCopy.bStatus;
            this.cCost = ToCopy.cCost;
            this.dtCreated = ToCopy.dtCreated;
            this.dtEnd = ToCopy.dtEnd;
            this.dtStart = ToCopy.dtStart;
            this.iItemId = ToCopy.iItemId;
            this.iLineId = ToCopy.iLineId;
            this.iOrderId = ToCopy.iOrderId;
            this.iRoomId = ToCopy.iRoomId;
            this.sDesc = ToCopy.sDesc;
        }

        /// <summary>
        /// A null row is skipped and leaves the fields as they were. Otherwise every column must
        /// exist, and a missing one throws out through the catch.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    bDeleted = (dr.IsNull("bDeleted") == false) ? Convert.ToBoolean(dr["bDeleted"]) : false;
                    // The two booleans default in opposite directions on null: bStatus becomes
                    // true, bDeleted false.
                    bStatus = (dr.IsNull("bStatus") == false) ? Convert.ToBoolean(dr["bStatus"]) : true;
                    cCost = (dr.IsNull("cCost") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cCost"]);
                    // All three dates share the same literal fallback, so a null dtCreated,
                    // dtStart and dtEnd end up equal to one another.
                    dtCreated = (dr.IsNull("dtCreated") == true) ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCreated"]);
                    dtEnd = (dr.IsNull("dtEnd") == true) ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtEnd"]);
                    dtStart = (dr.IsNull("dtStart") == true) ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtStart"]);
                    // Every field here is null-guarded, including iItemId. A row of all DBNull
                    // values therefore loads as zeros, the fallback dates, an empty sDesc, bStatus
                    // true and bDeleted false.
                    iItemId = (dr.IsNull("iItemId") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iItemId"]);
                    iLineId = (dr.IsNull("iLineId") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iLineId"]);
                    iOrderId = (dr.IsNull("iOrderId") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iOrderId"]);
                    iRoomId = (dr.IsNull("iRoomId") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomId"]);
                    sDesc = (dr.IsNull("sDesc") == true) ? "" : Convert.ToString(dr["sDesc"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
