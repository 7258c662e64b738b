using System;
using System.Data;

namespace EldeTro.Cache
{
    /// <summary>
    /// Base shape for a cached worker schedule line (WorkersScheduler); subclasses supply Fill.
    /// </summary>
    public abstract class bxWorkersScheduler
    {
        public short iItemId;
        public int iLineId;
        public short iWorkerId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public bool bActive;
        public abstract void Fill(DataRow dr);
    }
    /// <summary>
    /// Worker schedule line; it copies every field.
    /// </summary>
    public class xWorkersScheduler : bxWorkersScheduler
    {
        public xWorkersScheduler()
        {
        }
        public xWorkersScheduler(bxWorkersScheduler ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iLineId = ToCopy.iLineId;
            iWorkerId = ToCopy.iWorkerId;
            dtStart = ToCopy.dtStart;
            dtEnd = ToCopy.dtEnd;
            bActive = ToCopy.bActive;
        }

        /// <summary>
        /// A null row leaves every field unchanged; a NULL column keeps its field as it is.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            if (dr == null) return;
            if (!dr.IsNull("iItemId")) iItemId = Convert.ToInt16(dr["iItemId"]);
            if (!dr.IsNull("iLineId")) iLineId = Convert.ToInt32(dr["iLineId"]);
            if (!dr.IsNull("iWorkerId")) iWorkerId = Convert.ToInt16(dr["iWorkerId"]);
            if (!dr.IsNull("dtStart")) dtStart = Convert.ToDateTime(dr["dtStart"]);
            if (!dr.IsNull("dtEnd")) dtEnd = Convert.ToDateTime(dr["dtEnd"]);
            bActive = !dr.IsNull("bActive") && Convert.ToBoolean(dr["bActive"]);
        }
    }
}
