/*
 * Holds one room cleaning-time row. bxRoomsCleanTime declares item, line, room and clean ids,
 * iRefType and a double dTime. xRoomsCleanTime copies them from another instance or fills them
 * from a DataRow, turning every null column into zero.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxRoomsCleanTime
    {
        public short iItemId;
        public int iLineId;
        public short iRoomId;
        public short iCleanId;
        public double dTime;
        public short iRefType;

        public abstract void Fill(DataRow dr);
    }

    public class xRoomsCleanTime : bxRoomsCleanTime
    {
        public xRoomsCleanTime()
        {
        }
        public xRoomsCleanTime(bxRoomsCleanTime ToCopy)
        {
            this.iItemId = ToCopy.iItemId;
            this.dTime = ToCopy.dTime;
            this.iCleanId = ToCopy.iCleanId;
            this.iLineId = ToCopy.iLineId;
            this.iRefType = ToCopy.iRefType;
            this.iRoomId = ToCopy.iRoomId;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                // A null row leaves the fields unchanged. All six columns must exist, because
                // IsNull on an unknown name throws ArgumentException, which is passed on to the
                // caller.
                if (dr != null)
                {
                    this.dTime = dr.IsNull("dTime") == true ? Convert.ToDouble(0) : Convert.ToDouble(dr["dTime"]);
                    this.iCleanId = dr.IsNull("iCleanId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCleanId"]);
                    this.iLineId = dr.IsNull("iLineId") == true ? Convert.ToInt32(0) : Convert.ToInt32(dr["iLineId"]);
                    this.iRefType = dr.IsNull("iRefType") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRefType"]);
                    this.iItemId = dr.IsNull("iItemId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iItemId"]);
                    this.iRoomId = dr.IsNull("iRoomId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomId"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
