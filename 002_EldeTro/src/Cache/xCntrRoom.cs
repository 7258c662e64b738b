/*
 * A concrete room record that can be built empty, copied field by field from another bxCntrRoom,
 * or filled from a DataRow. Fill maps each NULL column to false, 0 or an empty string, except
 * iItemId, which must be present and not null.
 */
using RalteRia.Data;
using RalteRia.Data.Cache;
using System;
using System.Data;

namespace EldeTro.Cache
{
    public class xCntrRoom : bxCntrRoom
    {
        public xCntrRoom() { }
        /// <summary>
        /// Copies the same sixteen fields that Fill sets. A field added to bxCntrRoom is carried
        /// over only if it gets a line here and in Fill.
        /// </summary>
        public xCntrRoom(bxCntrRoom ToCopy)
        {
            bFamilyConnectedRooms = ToCopy.bFamilyConnectedRooms;
            bFmlyConnectedRoomsOnly = ToCopy.bFmlyConnectedRoomsOnly;
            bVilla = ToCopy.bVilla;
            bWebsiteActive = ToCopy.bWebsiteActive;
            cChangePricePercentage = ToCopy.cChangePricePercentage;
            iCntrRoomId = ToCopy.iCntrRoomId;
            iItemId = ToCopy.iItemId;
            iMin2DaysType = ToCopy.iMin2DaysType;
            iPersons = ToCopy.iPersons;
            iPriceSubItemId = ToCopy.iPriceSubItemId;
            iQty = ToCopy.iQty;
            iSort = ToCopy.iSort;
            iWuBookRoomId = ToCopy.iWuBookRoomId;
            sRoomName = ToCopy.sRoomName;
            sShortName = ToCopy.sShortName;
            sSubItemName = ToCopy.sSubItemName;
        }
        /// <summary>
        /// Each named column must exist in the row's table, because DataRow.IsNull and the indexer
        /// throw ArgumentException for an unknown name.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            // A non-null value goes through Convert.ToBoolean, so a bit or any nonzero number
            // reads as true, and a string must spell true or false.
            this.bFamilyConnectedRooms = !dr.IsNull("bFamilyConnectedRooms") && (Convert.ToBoolean(dr["bFamilyConnectedRooms"]) == true);
            this.bFmlyConnectedRoomsOnly = !dr.IsNull("bFmlyConnectedRoomsOnly") && (Convert.ToBoolean(dr["bFmlyConnectedRoomsOnly"]) == true);
            this.bVilla = !dr.IsNull("bVilla") && (Convert.ToBoolean(dr["bVilla"]) == true);
            this.bWebsiteActive = !dr.IsNull("bWebsiteActive") && (Convert.ToBoolean(dr["bWebsiteActive"]) == true);
            this.cChangePricePercentage = (dr.IsNull("cChangePricePercentage") ? 0 : Convert.ToDecimal(dr["cChangePricePercentage"]));
            // There is no null check here. DBNull throws InvalidCastException, and a value outside
            // the Int16 range, such as 40000, throws OverflowException.
            this.iItemId = Convert.ToInt16(dr["iItemId"]);
            this.iCntrRoomId = (dr.IsNull("iCntrRoomId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iCntrRoomId"]));
            this.iMin2DaysType = (dr.IsNull("iMin2DaysType") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iMin2DaysType"]));
            this.iPersons = (dr.IsNull("iPersons") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPersons"]));
            this.iQty = (dr.IsNull("iQty") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iQty"]));
            this.iPriceSubItemId = (dr.IsNull("iPriceSubItemId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iPriceSubItemId"]));
            this.iSort = (dr.IsNull("iSort") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSort"]));
            this.iWuBookRoomId = (dr.IsNull("iWuBookRoomId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iWuBookRoomId"]));
            this.sRoomName = dr.IsNull("sRoomName") ? "" : dr["sRoomName"].ToString();
            this.sShortName = dr.IsNull("sShortName") ? "" : dr["sShortName"].ToString();
            this.sSubItemName = dr.IsNull("sSubItemName") ? "" : dr["sSubItemName"].ToString();
        }
    }
}
