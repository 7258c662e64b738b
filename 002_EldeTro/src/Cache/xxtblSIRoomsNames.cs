/*
 * A room record of an item tied to a sub-item, with name, sort, cleaning, ownership, fee and date
 * fields. The concrete type is built empty, copied across all seventeen fields, or filled from a
 * DataRow. Fill turns NULL flags into false, NULL numbers into 0, NULL dates into the fixed
 * literal's date, and NULL names into an empty string.
 */
using RalteRia.Data;
using RalteRia.Data.Cache;
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxtblSIRoomsNames
    {
        public Int16 iItemId;
        public Int16 iRoomId;
        public Int32 iSubItemId;
        public string sRoomName;
        public Int32 iLineId;
        public Int16 iSort;
        public DateTime dtCleanDate;
        public bool bClean;
        public Int32 iCategories;
        public decimal cPropertyOwnerPercent;
        public bool bOOO;
        public Int16 iBlockSort;
        public decimal cManagementFee;
        public DateTime dtCreated;
        public DateTime dtEnd;
        public Int16 iSonRoomId;
        public Int16 iCleanId;
        public abstract void Fill(DataRow dr);
    }
    public class xtblSIRoomsNames : bxtblSIRoomsNames
    {
        public xtblSIRoomsNames() { }
        /// <summary>
        /// Copies every one of the seventeen declared fields, the same set that Fill assigns.
        /// </summary>
        public xtblSIRoomsNames(bxtblSIRoomsNames ToCopy)
        {
            this.bClean = ToCopy.bClean;
            this.bOOO = ToCopy.bOOO;
            this.cManagementFee = ToCopy.cManagementFee;
            this.cPropertyOwnerPercent = ToCopy.cPropertyOwnerPercent;
            this.dtCleanDate = ToCopy.dtCleanDate;
            this.dtCreated = ToCopy.dtCreated;
            this.dtEnd = ToCopy.dtEnd;
            this.iBlockSort = ToCopy.iBlockSort;
            this.iCategories = ToCopy.iCategories;
            this.iCleanId = ToCopy.iCleanId;
            this.iItemId = ToCopy.iItemId;
            this.iLineId = ToCopy.iLineId;
            this.iRoomId = ToCopy.iRoomId;
            this.iSonRoomId = ToCopy.iSonRoomId;
            this.iSort = ToCopy.iSort;
            this.iSubItemId = ToCopy.iSubItemId;
            this.sRoomName = ToCopy.sRoomName;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                // A null row leaves the object unchanged.
                if (dr != null)
                {
                    // Convert.ToBoolean turns a bit column or any nonzero number into true.
                    this.bClean = !dr.IsNull("bClean") && (Convert.ToBoolean(dr["bClean"]) == true);
                    this.bOOO = !dr.IsNull("bOOO") && (Convert.ToBoolean(dr["bOOO"]) == true);
                    this.cManagementFee = (dr.IsNull("cManagementFee") ? 0 : Convert.ToDecimal(dr["cManagementFee"]));
                    this.cPropertyOwnerPercent = (dr.IsNull("cPropertyOwnerPercent") ? 0 : Convert.ToDecimal(dr["cPropertyOwnerPercent"]));
                    // A NULL date becomes the value parsed from the fixed literal, not
                    // DateTime.MinValue.
                    this.dtCleanDate = (dr.IsNull("dtCleanDate") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCleanDate"]));
                    this.dtCreated = (dr.IsNull("dtCreated") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCreated"]));
                    this.dtEnd = (dr.IsNull("dtEnd") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtEnd"]));
                    // iItemId and iSubItemId have no null checks. A DBNull in either one throws
                    // after the fields above have already been assigned.
                    this.iItemId = Convert.ToInt16(dr["iItemId"]);
                    // Read as Int32 here, so ids up to 2147483647 load, while xSubItems reads its
                    // iSubItemId as Int16.
                    this.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    this.iBlockSort = (dr.IsNull("iBlockSort") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBlockSort"]));
                    this.iCategories = (dr.IsNull("iCategories") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iCategories"]));
                    this.iCleanId = (dr.IsNull("iCleanId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCleanId"]));
                    this.iLineId = (dr.IsNull("iLineId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iLineId"]));
                    this.iRoomId = (dr.IsNull("iRoomId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomId"]));
                    this.iSonRoomId = (dr.IsNull("iSonRoomId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSonRoomId"]));
                    this.iSort = (dr.IsNull("iSort") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSort"]));
                    this.sRoomName = dr.IsNull("sRoomName") ? "" : dr["sRoomName"].ToString();
                }
            }
            catch (Exception ex)
            {
                // The same exception reaches the caller, and the fields assigned before the
                // failure stay changed.
                throw ex;
            }
        }
    }
}
