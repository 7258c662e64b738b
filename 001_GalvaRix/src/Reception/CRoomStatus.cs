/*
 * Builds a per-room status board for one item and one day. _Get starts from the item's rooms and
 * gives each visible room its cleaning state, read from a one-day Cleanings report, and a
 * reception flag. It then overlays reservation lines from the previous day and the day itself as
 * check-out, check-in or stay, and finally marks rooms with open maintenance. All results live in
 * the shared _Data dictionary, keyed by sub-item and room id, which every public getter refills
 * from scratch. A reservation without a room goes to the first room of its sub-item whose matching
 * slot is still free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Reception
    {
    /// <summary>
    /// Wraps the list returned by Get in an object with a single field.
    /// </summary>
    public class CRoomStatusViewList
        {
        public List<CRoomStatus> lst;
        }
    public class CRoomStatusView 
        {
        BCDBInterface _DBInterface;
        /// <summary>
        /// Refilled by each _Get call. GetData hands out this same instance, so a later call on
        /// this view replaces what an earlier caller holds.
        /// </summary>
        Dictionary<RoomKey, CRoomStatus> _Data;
        /// <summary>
        /// Loaded during _Get and also read by RKey, so RKey needs a prior _Get.
        /// </summary>
        Dictionary<int, RalteRia.Data.Cache.bxSubItems> _SubItems;
        public CRoomStatusView(BCDBInterface DBInterface)
            {
            _DBInterface = DBInterface;
            _Data = new Dictionary<RoomKey, CRoomStatus>();

            }
        public CRoomStatusViewList GetList(short iItemId, DateTime dtDate)
            {
            return new CRoomStatusViewList() { lst = Get(iItemId, dtDate)};
            }
        public Dictionary<RoomKey, CRoomStatus> GetData(short iItemId, DateTime dtDate)
            {
            _Get(iItemId, dtDate);
            return _Data;
            }
        /// <summary>
        /// Returns a new list built from the room entries, so unlike GetData the result is not
        /// changed by later calls.
        /// </summary>
        public List<CRoomStatus> Get(short iItemId, DateTime dtDate)
            {
            _Get(iItemId, dtDate);
            return _Data.Values.ToList();
            }
        void _Get(short iItemId, DateTime dtDate)
            {
            // Clearing first keeps entries from a previous item or date out of this result.
            _Data.Clear();

            var dicRooms = _DBInterface.Rooms(iItemId);
            // Rooms are walked by sort order, then by sub-item id. Only the first row for each
            // sub-item and room key is kept.
            var lstRoomsIds = dicRooms.Values.ToList().OrderBy(t => t.iSort).ThenBy(t=>t.iSubItemId).ToList();
            // A daily Cleanings report over the single day dtDate, so each room has one date
            // entry, which is read as Dates[0] below.
            var d = new Cleanings(_DBInterface, iItemId, 0, dtDate, dtDate, ePeriod_t.Daily)
                { 
                bShortVersion = true
                };

            CleningReport rptCleanings = d.Report;
            RoomKey k;
            CRoomStatus rs;
            _SubItems = _DBInterface.SubItems(iItemId);
            foreach (bxtblSIRoomsNames rmn in lstRoomsIds)
                {
                // Rows with a non-positive sub-item or room id are skipped, as are rooms whose
                // sub-item is hidden. The sub-item lookup expects every listed sub-item to be
                // present in _SubItems.
                if (rmn.iSubItemId > 0 && rmn.iRoomId > 0)
                    {
                    k = new RoomKey(rmn.iSubItemId, rmn.iRoomId);
                    if (!_Data.ContainsKey(k) && !_SubItems[rmn.iSubItemId].bHide)
                        {
                        rs = new CRoomStatus();
                        rs.iItemId = rmn.iItemId;
                        // For dormitory sub-items the stored room id is 0 and the name is blank.
                        // The dictionary key still uses the real room id, so each dorm room keeps
                        // its own entry.
                        rs.iRoomId = _SubItems[rmn.iSubItemId].bDorm ? Convert.ToInt16(0) : rmn.iRoomId;
                        rs.iSubItemId = rmn.iSubItemId;
                        rs.sRoomName = _SubItems[rmn.iSubItemId].bDorm ? "": rmn.sRoomName;
                        rs.sSubItemName = _SubItems[rmn.iSubItemId].sName;
                        // If the report has no entry for this room, or Clean is null, the
                        // exception is swallowed and bClean stays false with iCleanId 0.
                        try
                            {
                            rs.bClean = rptCleanings.Rooms[new RoomKey(rmn.iSubItemId, rmn.iRoomId)].Dates[0].Clean.Value;
                            rs.iCleanId = rptCleanings.Rooms[new RoomKey(rmn.iSubItemId, rmn.iRoomId)].Dates[0].CleanId;
                            }
                        catch { }
                        
                        // A missing reception record is replaced by a new empty one. bReception is
                        // true only when the reception mark is strictly later than check-in,
                        // check-out and the clean mark.
                        var rri = _DBInterface.RoomReceptionInfo(iItemId, rmn.iRoomId) ?? new xRoomReceptionInfo();
                        rs.bReception = rri.dtMarkReception > rri.dtCheckIn &&
                            rri.dtMarkReception > rri.dtCheckOut &&
                            rri.dtMarkReception > rri.dtMarkClean;


                        _Data.Add(k, rs);
                        }
                    }
                }
            
            // Takes lines from the previous day through dtDate with status 1, line status 1 and
            // line type 0. Sorting by room id descending handles lines with a fixed room before
            // those with room id 0, so unassigned lines only fill rooms the assigned ones left
            // free.
            var ls = _DBInterface.Reservations(iItemId, dtDate.AddDays(-1), dtDate).Where(t => t.iStatus == 1 && t.iLineStatus == 1 && t.iLineType == 0).ToList().OrderByDescending(t=>t.iRoomId).ToList();
            foreach (bxReservations r in ls)
                {
                if (r.iSubItemId > 0)
                    {
                    k = new RoomKey(r.iSubItemId, r.iRoomId);
                    // A line ending on the previous day is a departure today. Otherwise a line
                    // starting on dtDate is an arrival, and any other line is a stay. One room can
                    // collect flags from several lines, for example a check-out and a check-in on
                    // the same day.
                    if (r.dtEnd == dtDate.AddDays(-1))
                        {
                        // Lines with a room, and dorm lines, are looked up by their own key and
                        // get null if that room was not listed. Only non-dorm lines without a room
                        // go to GetFirstEmptyRoom.
                        if (r.iRoomId > 0 || _SubItems[r.iSubItemId].bDorm)
                            rs = _Data.ContainsKey(k) ? _Data[k] : null;
                        else
                            rs = GetFirstEmptyRoom(r.iItemId, r.iSubItemId, "CHECK_OUT");
                        if (rs != null)
                            {
                            // Lines without an order only mark the room as disabled. Room status 9
                            // counts as checked out, and the departing order goes in
                            // iOrderId_CheckOut so that iOrderId stays free for an arrival.
                            if (r.iOrderId > 0)
                                {
                                rs.bCheckOut = true;
                                rs.bCheckedOut= r.iRoomStatus == 9;
                                rs.iOrderId_CheckOut = r.iOrderId;
                                }
                            else
                                {
                                rs.bDisabled = true;
                                }
                            }
                        }
                    else if (r.dtStart == dtDate)
                        {
                        if (r.iRoomId > 0 || _SubItems[r.iSubItemId].bDorm)
                            rs = _Data.ContainsKey(k) ? _Data[k] : null;
                        else
                            rs = GetFirstEmptyRoom(r.iItemId, r.iSubItemId, "CHECK_IN");
                        if (rs != null)
                            {
                            if (r.iOrderId > 0)
                                {
                                rs.bCheckIn = true;
                                // Room status 8 counts as checked in.
                                rs.bCheckedIn = r.iRoomStatus == 8;
                                rs.iAdults = r.iAdults;
                                rs.iChilds = r.iChilds;
                                rs.iInfants = r.iInfants;
                                rs.iOrderId = r.iOrderId;
                                }
                            else
                                {
                                rs.bDisabled = true;
                                }
                            }
                        }
                    else
                        {
                        if (r.iRoomId > 0 || _SubItems[r.iSubItemId].bDorm)
                            rs = _Data.ContainsKey(k) ? _Data[k] : null;
                        else
                            rs = GetFirstEmptyRoom(r.iItemId, r.iSubItemId, "STAY");
                        if (rs != null)
                            {
                            if (r.iOrderId > 0)
                                {
                                rs.bStay = true;
                                // Both counts are inclusive: a stay from the 10th to the 12th,
                                // viewed on the 11th, gives iNights 3 and iNight 2.
                                rs.iNights = Convert.ToInt16((r.dtEnd - r.dtStart).Days + 1);
                                rs.iNight = Convert.ToInt16((dtDate - r.dtStart).Days + 1);
                                rs.iAdults = r.iAdults;
                                rs.iChilds = r.iChilds;
                                rs.iInfants = r.iInfants;
                                rs.iOrderId = r.iOrderId;
                                }
                            else
                                {
                                rs.bDisabled = true;
                                }
                            }
                        }
                    }
                }
            // Only records that are not deleted, have bStatus false and a room known to dicRooms
            // are applied. The sub-item comes from that room, so the key matches the one built
            // above.
            var lsRM = _DBInterface.RoomMaintenance(iItemId, dtDate);
            foreach (bxRoomMaintenance r in lsRM)
                {
                if (!r.bDeleted && !r.bStatus && r.iRoomId > 0 && dicRooms.ContainsKey(r.iRoomId))
                    {
                    k = new RoomKey(dicRooms[r.iRoomId].iSubItemId, r.iRoomId);
                    rs = _Data.ContainsKey(k) ? _Data[k] : null;
                    if (rs != null)
                        {
                        rs.bMaint = true;
                        // Descriptions from several records for one room are appended with no
                        // separator. The first append onto null yields just the description.
                        rs.sMaint += r.sDesc;
                        }
                    }
                }
            }
        /// <summary>
        /// Scans _Data in its enumeration order for the first room of the sub-item whose flag for
        /// sCell is still unset. An unknown sCell, or no free room, returns null.
        /// </summary>
        CRoomStatus GetFirstEmptyRoom(short iItemId, int iSubItemId, string sCell)
            {
            foreach (CRoomStatus li in _Data.Values)
                {
                if (li.iSubItemId == iSubItemId)
                    {
                    switch (sCell)
                        {
                        case "CHECK_OUT":
                            if (!li.bCheckOut)
                                {
                                return li;
                                }
                            break;
                        case "CHECK_IN":
                            if (!li.bCheckIn)
                                {
                                return li;
                                }
                            break;
                        case "STAY":
                            if (!li.bStay)
                                {
                                return li;
                                }
                            break;
                        default:
                            break;
                        }
                    }

                }
            return null;
            }
        /// <summary>
        /// Builds an item~subitem~room string, using 0 as the room for dorm sub-items; a sub-item
        /// missing from _SubItems is treated as not a dorm. For example, item 3, sub-item 12 and
        /// room 105 give 3~12~105, or 3~12~0 for a dorm.
        /// </summary>
        string RKey(short iItemId, int iSubItemId, short iRoomId)
            {

            bool bDorm = false;
            if (_SubItems.ContainsKey(iSubItemId))
                {
                bDorm = _SubItems[iSubItemId].bDorm;
                }

            string s = "{0}~{1}~{2}";
            return string.Format(s, iItemId, iSubItemId, (bDorm ? 0 : iRoomId));
            }
        }


    /// <summary>
    /// One row of the status board, filled field by field in _Get. Fields not set there keep their
    /// defaults of false, 0 or null.
    /// </summary>
    public class CRoomStatus
        {
        public short iItemId;
        public int 	iSubItemId;		
        public string sSubItemName;
        /// <summary>
        /// Set to 0 for dormitory sub-items.
        /// </summary>
        public short 	iRoomId;			
        public string sRoomName;
        public bool bCheckOut;	
        public bool bCheckedOut;
        public bool bCheckIn;	
        public bool bCheckedIn;
        public bool bStay;		
        public bool bDisabled;	
        public short iNight;	
        public short iNights;	
        public int 	iOrderId;	
        public int iOrderId_CheckOut;	
        public bool bClean;
        public short iCleanId;
        public short 	iAdults;	
        public short 	iChilds;	
        public short 	iInfants;
        public bool bMaint;
        /// <summary>
        /// Concatenated descriptions of open maintenance records, or null when the room has none.
        /// </summary>
        public string sMaint;
        public bool bReception;
        }
    }
