/*
 * Loads the rooms of one item from the database on first use and serves them as a list or by room
 * id. The first read of Rooms or the indexer fills a dictionary keyed by iRoomId. Later reads
 * reuse it without querying again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EldeTro;

namespace GalvaRix
{
    public class CRoomsList
    {
        private BCDBInterface _DBInterface;
        private Dictionary<short, CRoom> _Rooms;
        private short _iItemId;

        public CRoomsList(BCDBInterface a_DBInterface, short a_iItemId)
        {
            this._DBInterface = a_DBInterface;
            this._iItemId = a_iItemId;
        }

        public List<CRoom> Rooms
        {
            get
            {
                if (this._Rooms == null) Fill();
                // Each read returns a new list built from the cached dictionary, so adding to or
                // removing from it leaves the cache unchanged.
                return _Rooms.Values.ToList<CRoom>();
            }
        }

        public CRoom this[short iRoomId]
        {
            get
            {
                if (this._Rooms == null) Fill();
                // A room id that is not among the loaded rooms throws KeyNotFoundException.
                return _Rooms[iRoomId];
            }
        }

        private void Fill()
        {
            // The dictionary is assigned before the rows are read. If the query throws, or a
            // duplicate iRoomId makes Add throw, later reads see a non-null, empty or partial
            // cache and do not retry.
            this._Rooms = new Dictionary<short, CRoom>();
            foreach (DataRow dr in this._DBInterface.dsRooms(this._iItemId).Tables[0].Rows)
            {
                CRoom rm = new CRoom();
                rm.iRoomId = System.Convert.ToInt16(dr["iRoomId"]);
                rm.iSubItemId = System.Convert.ToInt16(dr["iSubItemId"]);
                rm.sRoomName = dr["sDesc"].ToString();
                this._Rooms.Add(rm.iRoomId, rm);
            }
        }
    }
}
