/*
 * Declares an abstract base for a room record whose properties a derived class fills from a single
 * DataRow through Fill. The base only stores the values.
 */
using System.Data;

namespace RalteRia.Data.Cache
{
    public abstract class bxCntrRoom
    {
        /// <summary>
        /// Each subclass chooses its column mapping. Properties it does not set keep their defaults
        /// of zero, false or null.
        /// </summary>
        public abstract void Fill(DataRow dr);
        public short iItemId { get; set; }
        public int iCntrRoomId { get; set; }
        public short iQty { get; set; }
        public string sRoomName { get; set; }
        public string sShortName { get; set; }
        public int iPriceSubItemId { get; set; }
        public string sSubItemName { get; set; }
        public int iWuBookRoomId { get; set; }
        public short iSort { get; set; }
        public short iPersons { get; set; }
        public decimal cChangePricePercentage { get; set; }
        public bool bFmlyConnectedRoomsOnly { get; set; }
        public bool bFamilyConnectedRooms { get; set; }
        public bool bVilla { get; set; }
        public bool bWebsiteActive { get; set; }
        public int iMin2DaysType { get; set; }
    }
}
