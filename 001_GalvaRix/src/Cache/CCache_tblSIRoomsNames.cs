/*
 * Adapts the BCCache_tblSIRoomsNames base to room names keyed by room id. It creates blank lines,
 * loads DataSets through _DBInterface, fills lines with Fill and copies lines for callers.
 */
using System.Collections.Generic;
using EldeTro;
using EldeTro.Cache;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_tblSIRoomsNames : BCCache_tblSIRoomsNames
    {
        BCDBInterface _DBInterface;

        public CCache_tblSIRoomsNames(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            
        }


        public override bxtblSIRoomsNames NewLine(short iItemId, short iPK)
        {
            bxtblSIRoomsNames _new = new xtblSIRoomsNames();
            _new.iItemId = iItemId;
            _new.iRoomId = iPK;
            // A new line starts with an empty room name rather than null.
            _new.sRoomName = "";

            return _new;
        }
        /// <summary>
        /// The whole-item query passes 0 as the room id.
        /// </summary>
        protected override DataSet _ds(short iItemId) { return _DBInterface.dstblSIRoomsNames(iItemId,0); }
        protected override DataSet _ds(short iItemId, short iPK) { return _DBInterface.dstblSIRoomsNames(iItemId, iPK); }
        /// <summary>
        /// Loads the whole table, from which the base builds its list of keys.
        /// </summary>
        protected override DataSet _dsFirstTime(short iItemId) { return _ds(iItemId); }//This will fill the keys list
        
        protected override void Clean(ref  bxtblSIRoomsNames L, DataRow dr)
        {
            // Filling is left entirely to Fill, with no null-row check here.
            L.Fill(dr);
        }
        protected override  bxtblSIRoomsNames Copy(  bxtblSIRoomsNames ToCopy)
        {
            return new xtblSIRoomsNames(ToCopy);
        }
        /// <summary>
        /// Returns a new list of new xtblSIRoomsNames objects built from the input, in the same
        /// order.
        /// </summary>
        protected override List< bxtblSIRoomsNames> Copy(List< bxtblSIRoomsNames> lstToCopy)
        {
            List<bxtblSIRoomsNames> lstReturn = new List<bxtblSIRoomsNames>();
            foreach (bxtblSIRoomsNames L in lstToCopy)
            {
                lstReturn.Add((bxtblSIRoomsNames)new xtblSIRoomsNames(L));
            }

            return lstReturn;
        }
    }//class CCache_tblSIRoomsNames 
}
