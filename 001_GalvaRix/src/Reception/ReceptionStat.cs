/*
 * Counts reception figures for one item and date: arrivals, those already checked in, stays,
 * departures from the previous day and those already checked out. Data, ItemId and Date must be
 * set before Get, which fills the count properties.
 */
using System;
using System.Data;
using EldeTro;
using System.Linq;
using System.Collections.Generic;
using EldeTro.Cache;

namespace GalvaRix.Reception
    {
    public class ReceptionStat
        {
        public DateTime Date { get; set; }
        public BCDBInterface Data { get; set; }
        public short ItemId { get; set; }
        public int CheckIns { get; set; }
        public int CheckedIn { get; set; }
        public int Stays { get; set; }
        public int Checkouts { get; set; }
        public int Checkedout { get; set; }


        public void Get()
            {
            List<bxReservations> hall = Data.ResLines(ItemId, Date, Date);

            hall = hall.Where(R => R.iLineType == 0 && R.iStatus == 1 && R.iLineStatus == 1 && R.iOrderId > 0).ToList();
            CheckIns = hall.Count;

            // The condition reduces to room status 8, or to status 9 on a line whose end precedes
            // its start.
            List<bxReservations> halls = hall.Where(R => (R.dtEnd < R.dtStart && (R.iRoomStatus == 8 || R.iRoomStatus == 9)) || R.iRoomStatus == 8).ToList();
            CheckedIn = halls.Count;

            List<bxReservations> hstay = Data.ResLines(ItemId, Date, Date);
            // A separate query that keeps only lines whose range covers Date, both ends included.
            hstay = hstay.Where(S => S.iLineType == 0 && S.iStatus == 1 && S.iLineStatus == 1 && Date >= S.dtStart && Date <= S.dtEnd && S.iOrderId > 0).ToList();
            Stays = hstay.Count;

            DateTime Yest = Date.AddDays(-1);
            List<bxReservations> hcout = Data.ResLines(ItemId, Yest, Yest);
            // Departures are lines from the previous day's query that end exactly on that date and
            // do not end before they start. Those among them with status 9 count as checked out.
            hcout = hcout.Where(C => C.iLineType == 0 && C.iStatus == 1 && C.iLineStatus == 1 && C.dtEnd == Yest.Date && C.dtStart <= C.dtEnd && C.iOrderId > 0).ToList();
            Checkouts = hcout.Count;

            hcout = hcout.Where(C => C.iRoomStatus == 9).ToList();
            Checkedout = hcout.Count;
            }



        }
    }
