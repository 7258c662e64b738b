/*
 * Adapts the BCCache_RoomReceptionInfo base to room reception data keyed by room id. It creates
 * blank lines, loads DataSets through _DBInterface, fills lines from rows and copies lines for
 * callers.
 */
using System.Collections.Generic;
using EldeTro;
using EldeTro.Cache;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_RoomReceptionInfo : BCCache_RoomReceptionInfo
    {
        BCDBInterface _DBInterface;

        public CCache_RoomReceptionInfo(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            
        }


        public override bxRoomReceptionInfo NewLine(short iItemId, short iPK)
        {
            bxRoomReceptionInfo _new = new xRoomReceptionInfo();
            _new.iItemId = iItemId;
            // The key passed in is stored as the room id of the new line.
            _new.iRoomId = iPK;
            return _new;
        }
        /// <summary>
        /// The whole-item query uses the one-argument overload of dsRoomReceptionInfo instead of
        /// passing 0 as the key.
        /// </summary>
        protected override DataSet _ds(short iItemId) { return _DBInterface.dsRoomReceptionInfo(iItemId); }
        protected override DataSet _ds(short iItemId, short iPK) { return _DBInterface.dsRoomReceptionInfo(iItemId, iPK); }
        /// <summary>
        /// Loads the whole table, from which the base builds its list of keys.
        /// </summary>
        protected override DataSet _dsFirstTime(short iItemId) { return _ds(iItemId); }//This will fill the keys list
        
        protected override void Clean(ref  bxRoomReceptionInfo L, DataRow dr)
        {
            // Filling is left entirely to Fill, with no null-row check here.
            L.Fill(dr);
        }
        protected override   bxRoomReceptionInfo Copy(  bxRoomReceptionInfo ToCopy)
        {
            return new   xRoomReceptionInfo(ToCopy);
        }
        /// <summary>
        /// Returns a new list of new xRoomReceptionInfo objects built from the input, in the same
        /// order.
        /// </summary>
        protected override List< bxRoomReceptionInfo> Copy(List< bxRoomReceptionInfo> lstToCopy)
        {
            List<bxRoomReceptionInfo> lstReturn = new List<bxRoomReceptionInfo>();
            foreach (bxRoomReceptionInfo L in lstToCopy)
            {
                lstReturn.Add((bxRoomReceptionInfo)new   xRoomReceptionInfo(L));
            }

            return lstReturn;
        }
    }//class CCache_RoomReceptionInfo 
}
