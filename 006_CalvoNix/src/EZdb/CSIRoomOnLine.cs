/*
 * Holds one room's fields and sends them to the central server through the given CWebService.
 * InsUpd passes its own iItemId argument together with every field to InsUpdSIRoomsNames, and
 * returns true only when that call returns a number above 0.
 */
using System;

namespace EZdb
{
    /// <summary>A room (tblSIRoomsNames row) sent to the central server, when a station's off-line rooms go on line.</summary>
    public class CSIRoomOnLine
    {
        private readonly CWebService _Service;
        private readonly short _iItemId;
        public short iRoomId;
        public int iSubItemId;
        public string sRoomName = "";
        public short iSort;
        public short iBlockSort;
        public decimal cPropertyOwnerPercent;
        public decimal cManagementFee;
        public DateTime dtCreated;
        public DateTime dtEnd;

        public CSIRoomOnLine(CWebService Service, short iItemId)
        {
            _Service = Service;
            _iItemId = iItemId;
        }
        public bool InsUpd(short iItemId)
        {
            return _Service.InsUpdSIRoomsNames(iItemId, iRoomId, iSubItemId, sRoomName, iSort, iBlockSort, cPropertyOwnerPercent, cManagementFee, dtCreated, dtEnd) > 0;
        }
    }
}
