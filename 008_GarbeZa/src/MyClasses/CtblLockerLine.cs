/*
 * Reserves, assigns and releases lockers for an item, recording each one as a join row whose sText
 * holds a type tag, an id and a dd/MM/yyyy checkout date. When a web service is supplied, every
 * operation forwards the record's fields to the matching service call. Otherwise it reads and
 * writes the database directly and saves through the inherited InsUpd. The expected order is
 * Locker_Hold to claim a number, then Locker_Assign to bind it to an order or reservation. Every
 * method returns 0 on failure or when no locker is free, logging any exception.
 */
using EldeTro;
using EZdb;
using EZMisc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace GarbeZa.MyClasses
{
    public class CtblLockerLine : GalvaRix.CtblJoinLine
    {
        /// <summary>
        /// A null service selects the direct database path in every method.
        /// </summary>
        private readonly CWebService _Service;
        private readonly CMdb _db;

        public CtblLockerLine(CWebService Service, CMdb db) : base(new CDBInterface(db, Service))
        {
            _Service = Service;
            _db = db;
        }

        /// <summary>
        /// Returns the held locker number, or 0 when the requested or ranged lockers are all taken
        /// or the save fails.
        /// </summary>
        public int Locker_Hold(string RangeDesc, DateTime dtCheckout)
        {
            try
            {
                if (_Service == null)
                {
                    // With no locker preset, the first free number in RangeDesc is chosen.
                    // Otherwise the preset number is only checked.
                    if (iLeftId == 0)
                    {
                        // The iLocker column is iLeftId when it is set, otherwise iRightId.
                        string sSQL = "SELECT sText, case when iLeftId > 0 then iLeftId else iRightId end as iLocker FROM tblJoins WHERE iItemId = @iItemId AND bActive = 1 AND iJoinType = @iJoinType ORDER BY iLocker ASC";
                        List<EzSqlParam> prms = new List<EzSqlParam>
                        {
                            new EzSqlParam(SqlDbType.SmallInt,iItemId, "@iItemId"),
                            new EzSqlParam(SqlDbType.Int,(int)eJoinType, "@iJoinType"),
                        };
                        var ds = _db.Fill(sSQL, prms.ToArray());
                        // Stays in ascending order because the query sorts by iLocker and rows are
                        // only skipped, which BinarySearch below depends on.
                        List<int> lstOccupied = new List<int>();
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            try
                            {
                                // Rows whose sText lacks a third comma field or a dd/MM/yyyy date
                                // throw here, are swallowed, and so never count as occupied.
                                DateTime dtCO = DateTime.ParseExact(dr["sText"].ToString().Split(',')[2], "dd/MM/yyyy", CultureInfo.CurrentCulture);
                                // A locker counts as occupied until 20:00 on its checkout day.
                                dtCO = new DateTime(dtCO.Year, dtCO.Month, dtCO.Day, 20, 0, 0);
                                if (dtCO < DateTime.Now) continue; // this locker is for the reservation that was checkout and the user didn't remove before save -->this is free now
                                lstOccupied.Add(Convert.ToInt32(dr["iLocker"]));
                            }
                            catch { }
                        }
                        // Ranges are tried in the given order. For example, "1-5,9" with lockers 1
                        // and 2 occupied yields 3, and 9 is tried only if 1 to 5 are all taken.
                        var ranges = RangeDesc.Split(',');
                        for (int i = 0; i < ranges.Length; i++)
                        {
                            var range = ranges[i].Split('-');
                            if (range.Length == 1)
                            {
                                if (lstOccupied.BinarySearch(Convert.ToInt32(range[0])) < 0)
                                {
                                    iLeftId = Convert.ToInt32(range[0]);
                                    break;
                                }
                            }
                            else
                            {
                                for (int j = Convert.ToInt32(range[0]); j <= Convert.ToInt32(range[1]); j++)
                                {
                                    if (lstOccupied.BinarySearch(j) < 0)
                                    {
                                        iLeftId = j;
                                        break;
                                    }
                                }
                                // Stops scanning further ranges once a number inside this one was
                                // found free.
                                if (iLeftId > 0)
                                    break;
                            }
                        }
                        if (iLeftId == 0) return 0;
                    }
                    else //check if it is free
                    {
                        // Any active row for this locker whose checkout is not yet past makes the
                        // hold fail.
                        string sSQL = "SELECT sText FROM tblJoins WHERE iItemId = @iItemId AND bActive = 1 AND iJoinType = @iJoinType AND iLeftId = @iLeftId";
                        List<EzSqlParam> prms = new List<EzSqlParam>
                        {
                            new EzSqlParam(SqlDbType.SmallInt,iItemId, "@iItemId"),
                            new EzSqlParam(SqlDbType.Int,(int)eJoinType, "@iJoinType"),
                            new EzSqlParam(SqlDbType.Int,(int)iLeftId, "@iLeftId"),
                        };
                        foreach (DataRow dr in _db.Fill(sSQL, prms.ToArray()).Tables[0].Rows)
                        {
                            DateTime dtCO = DateTime.ParseExact(dr["sText"].ToString().Split(',')[2], "dd/MM/yyyy", CultureInfo.CurrentCulture);
                            dtCO = new DateTime(dtCO.Year, dtCO.Month, dtCO.Day, 20, 0, 0);
                            if (dtCO >= DateTime.Now)
                                return 0;
                        }
                    }

                    // The X,Y prefix marks a hold, while the date lets later holds treat the
                    // locker as free once checkout passes.
                    sText = $"X,Y,{dtCheckout.ToString("dd/MM/yyyy")}";
                    if (InsUpd())
                        return iLeftId;

                }
                else
                    return _Service.Locker_Hold(iItemId, iLeftId, RangeDesc, dtCheckout);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CtblJoins.Locker_Hold", ex);
            }
            return 0;
        }

        /// <summary>
        /// Returns the assigned locker number, or 0 if either save fails.
        /// </summary>
        public int Locker_Assign(int iOrderId, int iReservationsLineId, DateTime dtCheckout)
        {
            try
            {
                if (_Service == null)
                {
                    // An order id is recorded only when iReservationsLineId is 0. Otherwise the
                    // reservation line id is recorded.
                    sText = iReservationsLineId == 0 ? $"O,{iOrderId},{dtCheckout.ToString("dd/MM/yyyy")}" : $"R,{iReservationsLineId},{dtCheckout.ToString("dd/MM/yyyy")}";
                    if (InsUpd())
                    {
                        // After the first save, the locker number moves from iLeftId to iRightId
                        // and the record is deactivated with empty text before a second save.
                        iRightId = iLeftId;
                        iLeftId = 0;
                        bActive = false; sText = string.Empty;
                        if (InsUpd())
                            return iRightId;
                    }
                }
                else
                    return _Service.Locker_Assign(iItemId, iLeftId, iRightId, iOrderId, iReservationsLineId, dtCheckout);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CtblJoins.Locker_Assign", ex);
            }
            return 0;
        }

        /// <summary>
        /// Saves the record as its fields currently stand and returns 1 on success. Any clearing of
        /// state is left to the caller.
        /// </summary>
        public int Locker_Release()
        {
            try
            {
                if (_Service == null)
                {
                    if (InsUpd())
                        return 1;
                }
                else
                    return _Service.Locker_Release(iItemId, iLeftId, iRightId);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CtblJoins.Locker_Release", ex);
            }
            return 0;
        }

    }
}
