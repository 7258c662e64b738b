/*
 * A package header record for an item, made of an abstract base with nine fields and Fill, and a
 * concrete type built empty, by copying, or from a DataRow. Fill reads iItemId with no null check
 * and maps every other NULL column to false or 0. A null row leaves the object unchanged.
 */
using RalteRia.Data;
using RalteRia.Data.Cache;
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxPackageHeader {
        public Int16 iItemId;
        public Int16 iPackageId;
        public Int16 iExtraId;
        public bool bWithLina;
        public bool bActive;
        public decimal cRoomPrice;
        public bool bDynamic;
        public bool bVirtual;
        public bool bTicket;
        public abstract void Fill(DataRow dr);
    }
    public class xPackageHeader : bxPackageHeader
    {
        public xPackageHeader() { }
        /// <summary>
        /// Copies all header fields, including bVirtual.
        /// </summary>
        public xPackageHeader(bxPackageHeader ToCopy) {
            bActive = ToCopy.bActive;
            bDynamic = ToCopy.bDynamic;
            bVirtual = ToCopy.bVirtual;
            bWithLina = ToCopy.bWithLina;
            cRoomPrice = ToCopy.cRoomPrice;
            iExtraId = ToCopy.iExtraId;
            iItemId = ToCopy.iItemId;
            iPackageId = ToCopy.iPackageId;
            bTicket = ToCopy.bTicket;
        }
        public override void Fill(DataRow dr)
        {
            if (dr != null)
            {
                // A required column: DBNull throws InvalidCastException, and values beyond the
                // Int16 range throw OverflowException.
                this.iItemId = Convert.ToInt16(dr["iItemId"]);
                this.bActive = !dr.IsNull("bActive")  && (Convert.ToBoolean(dr["bActive"])==true);
                this.bDynamic = !dr.IsNull("bDynamic") && (Convert.ToBoolean(dr["bDynamic"]) == true);
                this.bVirtual = !dr.IsNull("bVirtual") && (Convert.ToBoolean(dr["bVirtual"]) == true);
                this.bWithLina = !dr.IsNull("bWithLina") && (Convert.ToBoolean(dr["bWithLina"]) == true);
                // A NULL price becomes 0, so a stored zero and a missing price look the same
                // afterwards.
                this.cRoomPrice = (dr.IsNull("cRoomPrice") ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cRoomPrice"]));
                this.iExtraId = (dr.IsNull("iExtraId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iExtraId"]));
                this.iPackageId = (dr.IsNull("iPackageId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPackageId"]));
                // Follows the same rule as the flags above: NULL or false gives false.
                this.bTicket = (!dr.IsNull("bTicket") && Convert.ToBoolean(dr["bTicket"])==true);
            }
        
        }
    }
}
