/*
 * Links an activity to an extra through their ids, item ids and a status flag, using an abstract
 * base and one concrete record. The concrete type can be built empty, copied from any
 * bxActivitiesJoinExtras, or filled from a DataRow.
 */
using RalteRia.Data;
using RalteRia.Data.Cache;
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxActivitiesJoinExtras {
        public Int16 iExtraId;
        public Int16 iActivityId;
        public bool bStatus;
        public Int16 iActivityItemId;
        public Int16 iExtraItemId;
        public abstract void Fill(DataRow dr);
    }
    public class xActivitiesJoinExtras : bxActivitiesJoinExtras
    {
        public xActivitiesJoinExtras() { }

        /// <summary>
        /// Copies all five fields that the base declares.
        /// </summary>
        public xActivitiesJoinExtras(bxActivitiesJoinExtras ToCopy)
        {
            this.bStatus = ToCopy.bStatus;
            this.iActivityId = ToCopy.iActivityId;
            this.iActivityItemId = ToCopy.iActivityItemId;
            this.iExtraId = ToCopy.iExtraId;
            this.iExtraItemId = ToCopy.iExtraItemId;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                // A null row leaves the fields unchanged.
                if(dr != null)
                {
                    // Read first and with no null check, so a DBNull here throws before any other
                    // field is set.
                    this.iExtraItemId = Convert.ToInt16(dr["iExtraItemId"]);
                    // A NULL bStatus reads as true, not false.
                    this.bStatus = (dr.IsNull("bStatus") ? true : Convert.ToBoolean(dr["bStatus"]));
                    this.iActivityId = (dr.IsNull("iActivityId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iActivityId"]));
                    this.iActivityItemId = (dr.IsNull("iActivityItemId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iActivityItemId"]));
                    this.iExtraId = (dr.IsNull("iExtraId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iExtraId"]));
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
    }
}
