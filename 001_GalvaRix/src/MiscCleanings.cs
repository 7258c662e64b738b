/*
 * Sets the last known cleaning state on a list of room rows. Every room is first given a
 * placeholder clean date and marked clean. Only when the item's bMarkCleanRooms parameter reads
 * True are the last seven days of cleaning lines fetched and applied, newest first. Lines tied to
 * an inactive reservation line are skipped, and on a shared date the clean time table decides
 * which line is kept. The same room objects are changed in place and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvaRix;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix
{
    public static class MiscCleanings
    {
        public static List<bxtblSIRoomsNames> SetCleanings(BCDBInterface DBInterface, List<bxtblSIRoomsNames> Rooms)
        {
            // Null or empty input comes back unchanged; otherwise the first room's item id is used
            // for the parameter and cleaning-line queries.
            if (Rooms == null || Rooms.Count == 0)
                return Rooms;
            short itemId = Rooms[0].iItemId;

            // Prepare default values
            foreach (bxtblSIRoomsNames room in Rooms)
            {
                // The placeholder date is older than any line in the seven-day window, so the
                // first matching line for a room always passes the date check below.
                room.dtCleanDate = Convert.ToDateTime("2001-01-01");
                room.bClean = true;
            }

            // The comparison is case-sensitive against the string True; any other value keeps the
            // defaults and returns the original list.
            if (DBInterface.GetParam(itemId, "bMarkCleanRooms") == true.ToString())
            {
                //Get all rooms for access
                Dictionary<int, bxtblSIRoomsNames> dctRooms = new Dictionary<int, bxtblSIRoomsNames>();

                foreach (bxtblSIRoomsNames room in Rooms)
                {
                    // Add throws on a repeated iRoomId, so room ids must be unique within the
                    // list.
                    dctRooms.Add(room.iRoomId, room);
                }
                //Get CleaningLines
                List<bxCleaningsLines> qryCleanLines = DBInterface.CleaningsLines(itemId, DateTime.Today.AddDays(-7), DateTime.Today)
                                            .Where(t => (t.iRoomId > 0) && (t.iLineStatus >= 1) && (t.iCleanId > 0))
                                            .ToList()
                                            .OrderByDescending(t => t.dtDate)
                                             .ThenBy(t => t.iLineStatus)
                                            .ToList();
                foreach (bxCleaningsLines L in qryCleanLines)
                {
                    if (dctRooms.ContainsKey(L.iRoomId))
                    {
                        if (L.iRefType == (byte)eRefType_t.ReservationLine)
                        {
                            bxReservations ResLine = DBInterface.ResLine(itemId, L.iRefLineId);
                            if ((ResLine.iLineStatus == 0) || (ResLine.iStatus == 0))
                            {
                                continue;
                            }
                        }
                        bxtblSIRoomsNames Room = dctRooms[L.iRoomId];
                        if (Room.dtCleanDate <= L.dtDate)
                        {
                            // On the same date, the cleaning with the longer clean time wins; on equal times the lower CleanId wins
                            bool UpdateCleaningTime = true;
                            if (Room.dtCleanDate == L.dtDate)
                            {
                                double Time1 = 0, Time2 = 0;
                                List<bxRoomsCleanTime> RoomTime1 = DBInterface.RoomsCleanTime(Room.iItemId)
                                    .Where(t => t.iRoomId == Room.iRoomId && t.iCleanId == Room.iCleanId).ToList();
                                List<bxRoomsCleanTime> RoomTime2 = DBInterface.RoomsCleanTime(L.iItemId)
                                    .Where(t => t.iRoomId == L.iRoomId && t.iCleanId == L.iCleanId).ToList();
                                // If either room has no clean time row, the index throws and the
                                // catch swallows it, so UpdateCleaningTime stays true and the
                                // later line replaces the current one. Example: times 30 and 45
                                // keep the 45 line; equal times of 30 with CleanIds 5 and 2 keep
                                // CleanId 2.
                                try
                                {
                                    Time1 = RoomTime1[0].dTime;
                                    try
                                    {
                                        Time2 = RoomTime2[0].dTime;
                                        if (Time1 == Time2)
                                        {
                                            UpdateCleaningTime = L.iCleanId < Room.iCleanId;
                                        }
                                        else
                                        {
                                            UpdateCleaningTime = Time2 > Time1;
                                        }
                                    }
                                    catch { }
                                }
                                catch { }
                            }
                            if (UpdateCleaningTime)
                            {
                                Room.dtCleanDate = L.dtDate;
                                Room.iCleanId = L.iCleanId;
                                // Only line status 2 counts as clean; status 1 marks the room as
                                // not clean.
                                Room.bClean = (L.iLineStatus == 2);
                            }
                        }
                    }
                }
                Rooms = dctRooms.Values.ToList();
            }
            return Rooms;
        }
    }
}
