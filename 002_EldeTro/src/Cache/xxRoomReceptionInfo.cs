/*
 * Holds the reception state of one room line for an item: check-in, check-out, clean and
 * reception-mark dates, plus the last action. Fill turns each NULL date into the date parsed from
 * one fixed literal, so afterwards a NULL and a stored date equal to that literal look the same.
 * dtMarkReception is read inside its own try, so a row lacking that column still loads.
 */
using RalteRia.Data;
using RalteRia.Data.Cache;
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxRoomReceptionInfo
    {
        public Int16 iItemId;
        public Int16 iRoomId;
        public Int32 iReservationsLineId;
        public DateTime dtCheckIn;
        public DateTime dtCheckOut;
        public DateTime dtMarkClean;
        public Int16 iLastAction;
        public DateTime dtMarkReception;
        public abstract void Fill(DataRow dr);
    }
    public class xRoomReceptionInfo : bxRoomReceptionInfo
    {
        public xRoomReceptionInfo() { }
        /// <summary>
        /// Copies all eight fields that the base declares.
        /// </summary>
        public xRoomReceptionInfo(bxRoomReceptionInfo ToCopy)
        {
            dtCheckIn = ToCopy.dtCheckIn;
            dtCheckOut = ToCopy.dtCheckOut;
            dtMarkClean = ToCopy.dtMarkClean;
            iItemId = ToCopy.iItemId;
            iLastAction = ToCopy.iLastAction;
            iReservationsLineId = ToCopy.iReservationsLineId;
            iRoomId = ToCopy.iRoomId;
            dtMarkReception = ToCopy.dtMarkReception;
        }
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    this.dtCheckIn = (dr.IsNull("dtCheckIn") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCheckIn"]));
                    this.dtCheckOut = (dr.IsNull("dtCheckOut") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCheckOut"]));
                    this.dtMarkClean = (dr.IsNull("dtMarkClean") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtMarkClean"]));
                    // There is no null check here. DBNull throws, and values outside the Int16
                    // range throw OverflowException.
                    this.iItemId = Convert.ToInt16(dr["iItemId"]);
                    this.iLastAction = (dr.IsNull("iLastAction") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iLastAction"]));
                    this.iReservationsLineId = (dr.IsNull("iReservationsLineId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iReservationsLineId"]));
                    this.iRoomId = (dr.IsNull("iRoomId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomId"]));
                    // If this read fails, for example because the column is absent, the error is
                    // swallowed and dtMarkReception keeps its previous value, which is
                    // DateTime.MinValue on a new object.
                    try { this.dtMarkReception = (dr.IsNull("dtMarkReception") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtMarkReception"])); } catch { }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
