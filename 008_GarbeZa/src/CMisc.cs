/*
 * Static helpers for a booking and invoicing client. They produce numbered counters, either from a
 * web service when online or from locally stored params with period resets. They also compare
 * coupon lists, convert per-day meal counts to and from a semicolon string, trim each sub-item's
 * room names to rooms not reserved by other orders during a stay, and check that the latest local
 * orders, invoices and clients match the web service. The methods keep no shared state and can be
 * called in any order. Their only link is the CMdb passed in, whose bKeepConnOpen flag two of the
 * integrity checks set and then clear in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Text;

using EZdb;
using EZMisc;
using GalvaRix;
using EldeTro;
using RalteRia.Data;
using RalteRia.Data.Types;

using System.Linq;

namespace GarbeZa
{
    public static class CMisc
    {
        /// <summary>
        /// Builds a composite key of item and order joined by "~", e.g. item 5 and order 120 give
        /// "5~120".
        /// </summary>
        public static string OKey(Int16 iItemId, int iOrderId) => string.Format("{0}~{1}", iItemId, iOrderId);

        /// <summary>
        /// Returns the next value of a named counter. Online, the service is asked up to three
        /// times and the first non-zero answer is kept. Offline, the counter and its last-reset
        /// date are read from local params, reset to 1 or incremented, and written back. Any
        /// exception is swallowed and the value reached so far is returned, so 0 means no number
        /// was obtained.
        /// </summary>
        public static int GetNextNumerator(CInfoToken _Token, CWebService _Service, CMdb _mdb, Int16 iItemId, string sNumeratorName, eResetNumeratorPeriod_t eResetNumeratorPeriod)
        {
            int iNumerator = 0;
            try
            {
                if (_Token.eAppMode == AppMode.OnLine)
                {
                    // The number is expected in the first cell of the first table; a missing table
                    // or row, or a value Convert.ToInt32 rejects, is swallowed and leaves
                    // iNumerator at 0.
                    DataSet dsNextNumerator = _Service.dsGeneralCheck(iItemId, "NextNumertor", sNumeratorName, eResetNumeratorPeriod.ToString());
                    try
                    {
                        iNumerator = Convert.ToInt32(dsNextNumerator.Tables[0].Rows[0][0]);
                    }
                    catch { }

                    // A zero answer is treated as a failed call and the identical request is
                    // repeated; after the third call 0 can still be returned.
                    if (iNumerator == 0)
                    {
                        dsNextNumerator = _Service.dsGeneralCheck(iItemId, "NextNumertor", sNumeratorName, eResetNumeratorPeriod.ToString());
                        try
                        {
                            iNumerator = Convert.ToInt32(dsNextNumerator.Tables[0].Rows[0][0]);
                        }
                        catch { }
                    }

                    if (iNumerator == 0)
                    {
                        dsNextNumerator = _Service.dsGeneralCheck(iItemId, "NextNumertor", sNumeratorName, eResetNumeratorPeriod.ToString());
                        try
                        {
                            iNumerator = Convert.ToInt32(dsNextNumerator.Tables[0].Rows[0][0]);
                        }
                        catch { }
                    }
                }
                else
                {
                    // Each counter is kept as two params: the value under sNumeratorName and its
                    // last-reset time under the same name prefixed with "dt".
                    string sParam = _mdb.GetParam(iItemId, sNumeratorName);
                    DateTime dtParam = _mdb.GetdtParam(iItemId, "dt" + sNumeratorName);
                    bool bResetNeeded = false;

                    // A counter that was never stored starts from "0", so the first increment
                    // yields 1.
                    if (sParam == null)
                    {
                        sParam = "0";
                    }

                    iNumerator = Convert.ToInt32(sParam);

                    // Period values not listed here leave bResetNeeded false, so that counter only
                    // ever increments.
                    switch (eResetNumeratorPeriod)
                    {
                        case eResetNumeratorPeriod_t.DAY:
                            // Compares calendar dates only, so the first call on a new day resets
                            // to 1 whatever the time.
                            bResetNeeded = (dtParam.Date != DateTime.Now.Date);
                            break;

                        case eResetNumeratorPeriod_t.MONTH:
                            // The year is checked too, so the same month in a later year still
                            // triggers a reset.
                            bResetNeeded = (dtParam.Month != DateTime.Now.Month || dtParam.Year != DateTime.Now.Year);
                            break;

                        case eResetNumeratorPeriod_t.YEAR:
                            bResetNeeded = (dtParam.Year != DateTime.Now.Year);
                            break;
                    }

                    // Only a reset rewrites the date param; later calls in the same period compare
                    // against that stored time and increment from 1.
                    if (bResetNeeded)
                    {
                        iNumerator = 1;
                        _mdb.SetParam(iItemId, "dt" + sNumeratorName, DateTime.Now);
                    }
                    else
                    {
                        iNumerator++;
                    }

                    // Written back as a string because GetParam reads it back as a string and
                    // converts it.
                    _mdb.SetParam(iItemId, sNumeratorName, iNumerator.ToString());
                }
            }
            catch { }
            return iNumerator;
        }

        /// <summary>
        /// Compares two coupon lists position by position, so equal coupons in a different order
        /// count as different. Each element is cast to CCoupon, so any other element type throws.
        /// The loop condition stops at the first mismatch.
        /// </summary>
        public static bool bIsSameCouponList(ArrayList a1, ArrayList a2)
        {
            bool bResult = true;
            if (a1.Count != a2.Count)
            {
                return false;
            }

            for (int i = 0; bResult && i < a1.Count; i++)
            {
                bResult = bIsSame((CCoupon)a1[i], (CCoupon)a2[i]);
            }
            return bResult;
        }

        /// <summary>
        /// Two coupons match when line id, coupon id and coupon number are all equal; a null on
        /// only one side returns false.
        /// </summary>
        public static bool bIsSame(CCoupon C1, CCoupon C2)
        {
            if (C1 == null && C2 != null)
            {
                return false;
            }
            if (C2 == null && C1 != null)
            {
                return false;
            }
            if (C1.iLineId != C2.iLineId)
            {
                return false;
            }
            if (C1.iCouponId != C2.iCouponId)
            {
                return false;
            }
            // String != compares by value, case-sensitively.
            if (C1.sCouponNo != C2.sCouponNo)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the string built by lstMealsTiming_ToString: the first field is the extra type as
        /// an integer, followed by adults;children;seat triples, one per day from dtStart. Example:
        /// "1;2;0;1;2;1;1" gives type 1, day 0 with 2 adults, 0 children, seat 1, and day 1 with 2
        /// adults, 1 child, seat 1. Integer division drops an incomplete trailing triple. A string
        /// without ";" gives an empty list, and a parse error stops with the lines built so far.
        /// </summary>
        public static List<BCMealTimingLine> lstMealsTiming_FromString(Int16 iItemId, int iAddsLineId, DateTime dtStart, string sMealsTiming)
        {
            List<BCMealTimingLine> l = new List<BCMealTimingLine>();

            if (sMealsTiming.Contains(";"))
            {
                try
                {
                    CMealTimingLine C;
                    string[] sA = sMealsTiming.Split(Convert.ToChar(";"));

                    // The extra type is read once and copied into every line.
                    eExtraType_t eExtraType = (eExtraType_t)Convert.ToInt32(sA[0]);

                    for (int i = 0; i < (sA.Length - 1) / 3; i++)
                    {
                        C = new CMealTimingLine();
                        C.iItemId = iItemId;
                        C.iAddsLineId = iAddsLineId;
                        // The round trip through ToShortDateString drops the time of day, so line
                        // i holds midnight of dtStart plus i days.
                        C.dtDate = Convert.ToDateTime(dtStart.ToShortDateString()).AddDays(i);
                        C.iAdults = Convert.ToInt16(sA[(i * 3) + 1]);
                        C.iChilds = Convert.ToInt16(sA[(i * 3) + 2]);
                        C.iSeat = Convert.ToInt16(sA[(i * 3) + 3]);
                        C.eExtraType = eExtraType;
                        // Lines are created as CMealTimingLine and stored as BCMealTimingLine;
                        // ToString casts them back.
                        l.Add((BCMealTimingLine)C);
                    }
                }
                catch { }
            }

            return l;
        }
        /// <summary>
        /// Passes an inclusive day count as iNights: an end two days after the start gives ts.Days
        /// 2, so 3 is passed. Convert.ToInt16 throws above 32767.
        /// </summary>
        public static string lstMealsTiming_ToString(bool bOneDateOnly, eExtraType_t eExtraType, DateTime dtStart, DateTime dtEnd, List<BCMealTimingLine> lstMealsTiming)
        {
            TimeSpan ts = dtEnd - dtStart;
            return lstMealsTiming_ToString(bOneDateOnly, eExtraType, dtStart, Convert.ToInt16(ts.Days + 1), lstMealsTiming);
        }

        /// <summary>
        /// Builds "type;a;c;s;..." with one triple per day. A null list is treated as empty.
        /// </summary>
        public static string lstMealsTiming_ToString(bool bOneDateOnly, eExtraType_t eExtraType, DateTime dtStart, Int16 iNights, List<BCMealTimingLine> lstMealsTiming)
        {
            StringBuilder sb = new StringBuilder();

            CMealTimingLine C;
            DateTime dtCompare = dtStart;
            if (lstMealsTiming == null)
            {
                lstMealsTiming = new List<BCMealTimingLine>();
            }

            sb.Append(((int)eExtraType).ToString());

            // Counts list entries consumed so far; it moves only when an entry's date matches the
            // day being written.
            int iCounter = 0;
            // add first day, or is booking on one day, we will need this
            if (!(iNights > 0 && !bOneDateOnly))
            {
                // This first triple is written only when iNights is 0 or less or bOneDateOnly is
                // set. It takes the first entry whatever its date; an empty list makes the index
                // throw, and the catch writes one adult and nothing else.
                C = null;
                try
                {
                    C = (CMealTimingLine)lstMealsTiming[0];
                    sb.Append(string.Format(";{0};{1};{2}", C.iAdults, C.iChilds, C.iSeat));
                }
                catch
                {
                    sb.Append(";1;0;0");
                }
            }

            // Skipped entirely when bOneDateOnly is set. DayIn writes iNights triples and other
            // types write iNights+1. Example: iNights 2, not DayIn, gives triples for start,
            // start+1 and start+2. With iNights 0 and not DayIn it runs once, so a single matching
            // line is written after the leading triple as well.
            for (int i = 0; !bOneDateOnly && i < iNights + (eExtraType == eExtraType_t.DayIn ? 0 : 1); i++)
            {
                // The list is read in order and only advances on a date match, so it must be
                // sorted by date. An entry whose date is never reached holds back all later
                // entries, and their days are written as zeros.
                if (iCounter < lstMealsTiming.Count)
                {
                    C = (CMealTimingLine)lstMealsTiming[iCounter];
                }
                else
                {
                    C = null;
                }

                // Dates are compared as short date strings, so the time of day is ignored.
                if (C != null && C.dtDate.ToShortDateString() == dtCompare.ToShortDateString())
                {
                    sb.Append(string.Format(";{0};{1};{2}", C.iAdults, C.iChilds, C.iSeat));
                    iCounter++;
                }
                else
                {
                    sb.Append(";0;0;0");
                }

                dtCompare = dtCompare.AddDays(1);
            }

            return (sb.ToString());
        }

        /// <summary>
        /// Reloads each sub-item's room names from tblSIRoomsNames, then removes rooms that other
        /// active reservations occupy during the stay. Stays of up to 7 nights are checked day by
        /// day. Longer stays check only dates gathered from reservation boundaries, and fall back
        /// to day by day once those dates number at least iNights. Each phase logs its own
        /// exception and the next phase still runs.
        /// </summary>
        public static void LoadSIsRoomNames(Int16 iItemId, CMdb _mdb, DateTime dtStart, Int16 iNights, ref ArrayList _lstSubItems, int iPervOrderId)
        {
            string sqlCmd, sqlCmd2;
            DataSet ds;
            CSIRoomLight SIRoomLight;
            bool bLoadAvailableRoomsOnly;
            ArrayList alDistinctDates = null;
            DateTime dt = dtStart;
            DateTime dtTmp;
            int iOrderId = 0;

            #region loadingAvailableRoomsList

            // If the item has no room names at all, the method returns before any sub-item list is
            // cleared, so existing lstRoomNames contents stay as they were.
            sqlCmd = "SELECT Count(iSubItemId) FROM tblSIRoomsNames where iItemId = @iItemId";
            sqlCmd = sqlCmd.Replace("@iItemId", iItemId.ToString());
            try
            {
                if (Convert.ToInt32(_mdb.ExecuteScaler(sqlCmd)) == 0)
                {
                    return;     // so the there is no names for the SubItem
                }

                // Each sub-item's list is cleared and refilled from the database; rows with an
                // empty name are skipped and never offered.
                sqlCmd = "SELECT iRoomId, iSubItemId, sRoomName FROM tblSIRoomsNames WHERE iSubItemId = @iSubItemId";
                for (int iSI = 0; iSI < _lstSubItems.Count; iSI++)
                {
                    CSubItem SI = (CSubItem)_lstSubItems[iSI];
                    sqlCmd2 = sqlCmd.Replace("@iSubItemId", SI.iSubItemId.ToString());

                    ds = _mdb.ds(sqlCmd2);
                    SI.lstRoomNames.Clear();

                    for (int j = 0; ds != null && ds.Tables.Count > 0 && j < ds.Tables[0].Rows.Count; j++)
                    {
                        if (ds.Tables[0].Rows[j]["sRoomName"].ToString().Length > 0)
                        {
                            SIRoomLight = new CSIRoomLight();

                            SIRoomLight.iRoomId = Convert.ToInt16(ds.Tables[0].Rows[j]["iRoomId"]);
                            SIRoomLight.sRoomName = ds.Tables[0].Rows[j]["sRoomName"].ToString();

                            SI.lstRoomNames.Add(SIRoomLight);
                        }
                    }
                }
            }
            catch (Exception _Err)
            {
                CLogger.LogErr("LoadSIsRoomNames_1", _Err);
            }

            // With 7 nights or fewer, querying every day is cheap enough, so the date-gathering
            // phase is skipped.
            bLoadAvailableRoomsOnly = (iNights < 8);

            // if more than 7 nights we need to get the distinct dates and load them one by one 
            // and remove the engaged ones.
            try
            {
                if (!bLoadAvailableRoomsOnly)
                {
                    // The first and last night always seed the list, so even a long stay checks at
                    // least those two days.
                    alDistinctDates = new ArrayList();
                    alDistinctDates.Add(dt);
                    alDistinctDates.Add(dt.AddDays(iNights - 1));
                    // 1. get all the reservation dtEnd between dtStart and end, 
                    sqlCmd = "SELECT dtEnd FROM Reservations WHERE iItemId = @iItemId and iLineType = 0 and iStatus = 1 and iLineStatus = 1 and iOrderId <> @iOrderId and '@dtDate' between dtStart and dtEnd";
                    // Step 1 collects the end dates of active room reservations (line type 0,
                    // statuses 1) that span the first night. These are the days within the stay on
                    // which occupancy can change.
                    sqlCmd = sqlCmd.Replace("@iItemId", iItemId.ToString());
                    sqlCmd = sqlCmd.Replace("@iOrderId", iOrderId.ToString());
                    sqlCmd = sqlCmd.Replace("@dtDate", dt.ToString("yyyy-MM-dd"));

                    ds = _mdb.ds(sqlCmd);
                    for (int i = 0; ds != null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
                    {
                        dtTmp = (DateTime)ds.Tables[0].Rows[i][0];
                        // Only the hour component is removed, so 14:00 becomes midnight of the
                        // same day; minutes and seconds are left as they are.
                        if (dtTmp.Hour > 0)
                        {
                            dtTmp = dtTmp.AddHours(-1 * dtTmp.Hour);
                        }

                        // A date is kept only when it falls in [dt, dt+iNights) and is not already
                        // listed.
                        if (dtTmp >= dt && dtTmp < dt.AddDays(iNights) && !_mdb.IsDtInArray(alDistinctDates, dtTmp))
                        {
                            alDistinctDates.Add(dtTmp);
                        }
                    }

                    // 2. if the list still not equal to the number of nights, then 
                    // we will load all the days that have dtStart between start and end
                    bLoadAvailableRoomsOnly = (alDistinctDates.Count >= iNights);
                    if (!bLoadAvailableRoomsOnly)
                    {
                        // Step 2 collects the start dates of reservations that span the last night
                        // of the stay.
                        sqlCmd = "SELECT dtStart FROM Reservations WHERE iItemId = @iItemId and iLineType = 0 and iStatus = 1 and iLineStatus = 1 and iOrderId <> @iOrderId and '@dtDate' between dtStart and dtEnd";
                        sqlCmd = sqlCmd.Replace("@iItemId", iItemId.ToString());
                        sqlCmd = sqlCmd.Replace("@iOrderId", iOrderId.ToString());
                        sqlCmd = sqlCmd.Replace("@dtDate", dt.AddDays(iNights - 1).ToString("yyyy-MM-dd"));

                        ds = _mdb.ds(sqlCmd);
                        for (int i = 0; ds != null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
                        {
                            dtTmp = (DateTime)ds.Tables[0].Rows[i][0];
                            if (dtTmp.Hour > 0)
                            {
                                dtTmp = dtTmp.AddHours(-1 * dtTmp.Hour);
                            }

                            if (dtTmp >= dt && dtTmp < dt.AddDays(iNights) && !_mdb.IsDtInArray(alDistinctDates, dtTmp))
                            {
                                alDistinctDates.Add(dtTmp);
                            }
                        }
                    }

                    // Recomputed so that step 3 runs only if the dates gathered so far are still
                    // fewer than the nights.
                    bLoadAvailableRoomsOnly = (alDistinctDates.Count >= iNights);

                    // 3. Load days between this and that                    
                    if (!bLoadAvailableRoomsOnly)
                    {
                        // Step 3 takes reservations lying strictly inside the stay; both their
                        // start and end dates become candidates.
                        sqlCmd = "SELECT dtStart, dtEnd FROM Reservations WHERE iItemId = @iItemId and iLineType = 0 and iStatus = 1 and iLineStatus = 1 and iOrderId <> @iOrderId and '@dtStart' < dtStart and dtEnd < '@dtEnd'";
                        sqlCmd = sqlCmd.Replace("@iItemId", iItemId.ToString());
                        sqlCmd = sqlCmd.Replace("@iOrderId", iOrderId.ToString());
                        sqlCmd = sqlCmd.Replace("@dtStart", dt.ToString("yyyy-MM-dd"));
                        sqlCmd = sqlCmd.Replace("@dtEnd", dt.AddDays(iNights - 1).ToString("yyyy-MM-dd"));

                        ds = _mdb.ds(sqlCmd);
                        for (int i = 0; ds != null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
                        {
                            dtTmp = (DateTime)ds.Tables[0].Rows[i][0];
                            if (dtTmp.Hour > 0)
                            {
                                dtTmp = dtTmp.AddHours(-1 * dtTmp.Hour);
                            }

                            if (dtTmp >= dt && dtTmp < dt.AddDays(iNights) && !_mdb.IsDtInArray(alDistinctDates, dtTmp))
                            {
                                alDistinctDates.Add(dtTmp);
                            }

                            dtTmp = (DateTime)ds.Tables[0].Rows[i][1];
                            if (dtTmp.Hour > 0)
                            {
                                dtTmp = dtTmp.AddHours(-1 * dtTmp.Hour);
                            }

                            if (dtTmp >= dt && dtTmp < dt.AddDays(iNights) && !_mdb.IsDtInArray(alDistinctDates, dtTmp))
                            {
                                alDistinctDates.Add(dtTmp);
                            }

                        }
                    }
                    // Once at least iNights dates are gathered, the every-day path is used
                    // instead.
                    bLoadAvailableRoomsOnly = (alDistinctDates.Count >= iNights);
                }
            }
            catch (Exception _Err)
            {
                CLogger.LogErr("LoadSIsRoomNames_2", _Err);
            }

            // A reservation occupies a room on a date when it starts by the end of that day and
            // ends at or after its start. @iOrderId receives iPervOrderId, so the order being
            // edited does not block its own rooms.
            sqlCmd = "SELECT iRoomId FROM Reservations WHERE iItemId = @iItemId and iLineType = 0 and iOrderId <> @iOrderId AND iSubItemId = @iSubItemId AND iStatus = 1 AND iLineStatus = 1 AND dtStart <= '@dtDate 23:59' AND '@dtDate 00:00' <= dtEnd";
            sqlCmd = sqlCmd.Replace("@iItemId", iItemId.ToString());
            try
            {
                // if need to take all the days
                if (bLoadAvailableRoomsOnly)
                {
                    dtTmp = dtStart;
                    // Checks dtStart through dtStart+iNights-1 with one query per sub-item per
                    // day; e.g. 3 nights and 2 sub-items run 6 queries.
                    while (dtTmp < dtStart.AddDays(iNights))
                    {
                        for (int i = 0; i < _lstSubItems.Count; i++)
                        {
                            CSubItem SI = (CSubItem)_lstSubItems[i];
                            sqlCmd2 = sqlCmd.Replace("@iSubItemId", SI.iSubItemId.ToString());
                            sqlCmd2 = sqlCmd2.Replace("@dtDate", dtTmp.ToString("yyyy-MM-dd"));
                            if (iPervOrderId != 0)
                            {
                                sqlCmd2 = sqlCmd2.Replace("@iOrderId", iPervOrderId.ToString());
                            }
                            else
                            {
                                sqlCmd2 = sqlCmd2.Replace("@iOrderId", "0");
                            }

                            ds = _mdb.ds(sqlCmd2);
                            // Matching indices are collected first and removed after the scan, so
                            // the inner loop does not change the list it is walking.
                            ArrayList alIndexToDelete = new ArrayList();
                            for (int j = 0; ds != null && ds.Tables.Count > 0 && j < ds.Tables[0].Rows.Count; j++)
                            {
                                Int16 iRoomId = Convert.ToInt16(ds.Tables[0].Rows[j]["iRoomId"]);
                                for (int x = 0; x < SI.lstRoomNames.Count; x++)
                                {
                                    SIRoomLight = (CSIRoomLight)SI.lstRoomNames[x];
                                    if (iRoomId == SIRoomLight.iRoomId)
                                    {
                                        SIRoomLight = null;
                                        alIndexToDelete.Add(x);
                                    }
                                }

                                // Removal runs in ascending index order, then the index list is
                                // emptied for the next reserved room.
                                for (int x = 0; x < alIndexToDelete.Count; x++)
                                {
                                    SI.lstRoomNames.RemoveAt(Convert.ToInt32(alIndexToDelete[x]));
                                }

                                alIndexToDelete.Clear();
                            }
                        }

                        dtTmp = dtTmp.AddDays(1);
                    }
                }
                else
                {
                    // The long-stay path applies the same per-date filtering, but only to the
                    // gathered dates.
                    for (int g = 0; g < alDistinctDates.Count; g++)
                    {
                        dtTmp = (DateTime)alDistinctDates[g];

                        for (int i = 0; i < _lstSubItems.Count; i++)
                        {
                            CSubItem SI = (CSubItem)_lstSubItems[i];
                            sqlCmd2 = sqlCmd.Replace("@iSubItemId", SI.iSubItemId.ToString());
                            sqlCmd2 = sqlCmd2.Replace("@dtDate", dtTmp.ToString("yyyy-MM-dd"));
                            if (iPervOrderId != 0)
                            {
                                sqlCmd2 = sqlCmd2.Replace("@iOrderId", iPervOrderId.ToString());
                            }
                            else
                            {
                                sqlCmd2 = sqlCmd2.Replace("@iOrderId", "0");
                            }

                            ds = _mdb.ds(sqlCmd2);
                            ArrayList alIndexToDelete = new ArrayList();
                            for (int j = 0; ds != null && ds.Tables.Count > 0 && j < ds.Tables[0].Rows.Count; j++)
                            {
                                Int16 iRoomId = Convert.ToInt16(ds.Tables[0].Rows[j]["iRoomId"]);
                                for (int x = 0; x < SI.lstRoomNames.Count; x++)
                                {
                                    SIRoomLight = (CSIRoomLight)SI.lstRoomNames[x];
                                    if (iRoomId == SIRoomLight.iRoomId)
                                    {
                                        SIRoomLight = null;
                                        alIndexToDelete.Add(x);
                                    }
                                }

                                for (int x = 0; x < alIndexToDelete.Count; x++)
                                {
                                    SI.lstRoomNames.RemoveAt(Convert.ToInt32(alIndexToDelete[x]));
                                }

                                alIndexToDelete.Clear();
                            }
                        }
                    }

                }
            }
            catch (Exception _Err)
            {
                CLogger.LogErr("LoadSIsRoomNames_3", _Err);
            }
            #endregion
        }// end of public static void LoadSIsRoomNames(Int16 iItemId, CMdb _mdb, DateTime dtStart, Int16 iNights, ref ArrayList _lstSubItems, int iPervOrderId)

        /// <summary>
        /// Takes the highest order id for each line type, skipping orders forced offline, and keeps
        /// the one with the latest dtCreated. It then asks the service whether that order exists
        /// there with the same creation time. No local orders gives true; any exception, including
        /// a failed first query that leaves ds null, gives false.
        /// </summary>
        public static bool bResIntegrityOk(CWebService _Service, CMdb _mdb, Int16 iItemId)
        {
            bool bResult = false;
            string sqlCmd;

            DataSet ds = null;

            try
            {
                // Keeps the local connection open across the several queries below; finally resets
                // the flag even when an exception occurs.
                _mdb.bKeepConnOpen = true;

                sqlCmd = string.Format("select iLineType, max(iOrderId) as iOrderId from Orders where iItemId = {0} and (bForceOffLine is null or bForceOffLine = 0) group by iLineType", iItemId);
                try
                {
                    ds = _mdb.ds(sqlCmd);
                }
                catch { }

                // Baseline creation time: an order is chosen only if created after it, otherwise
                // iOrderId and iLineType stay 0.
                DateTime dtMax = Convert.ToDateTime("2001-01-01");
                DateTime dtTmp;
                int iOrderId = 0;
                int iLineType = 0;

                if (ds.Tables[0].Rows.Count == 0)
                {
                    bResult = true;
                }
                else
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // Example: rows (type 0, order 150) and (type 1, order 80). If order 80
                        // was created later, "IsSame_Order_1" is asked about order 80.
                        sqlCmd = string.Format("select dtCreated from Orders where iItemId = {0} and iOrderId = {1} and iLineType = {2}", iItemId, ds.Tables[0].Rows[i]["iOrderId"].ToString(), ds.Tables[0].Rows[i]["iLineType"].ToString());
                        dtTmp = Convert.ToDateTime(_mdb.ExecuteScaler(sqlCmd));
                        if (dtTmp > dtMax)
                        {
                            dtMax = dtTmp;
                            iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                            iLineType = Convert.ToInt32(ds.Tables[0].Rows[i]["iLineType"]);
                        }
                    }

                    // Only a service answer of 1 counts as a match. The time is sent to the
                    // second, so finer differences are not compared.
                    bResult = (_Service.GeneralCheck(iItemId, "IsSame_Order_" + iLineType.ToString(), iOrderId.ToString(), dtMax.ToString("yyyy-MM-dd HH:mm:ss")) == 1);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }

            return bResult;
        }

        /// <summary>
        /// The invoice counterpart of bResIntegrityOk, but it picks the highest internal key rather
        /// than the latest creation time. A key of 0 or less counts as nothing to compare and
        /// returns true. A mismatch is logged with the key and time; an exception is logged and
        /// returns false.
        /// </summary>
        public static bool bInvIntegrityOk(CWebService _Service, CMdb _mdb, Int16 iInvoiceItemId)
        {
            bool bResult = false;
            string sqlCmd;

            int iInvoiceInternalKey = 0;
            DateTime dtCreated = Convert.ToDateTime("2001-01-01");

            try
            {
                _mdb.bKeepConnOpen = true;

                // The highest internal key among invoices not forced offline is taken as the
                // newest invoice.
                sqlCmd = string.Format("select max(iInvoiceInternalKey) as iInvoiceInternalKey from InvoiceHeader where iItemId = {0} and (bForceOffLine is null or bForceOffLine = 0)", iInvoiceItemId);
                iInvoiceInternalKey = _mdb.ExecuteIntScalar(sqlCmd);

                if (iInvoiceInternalKey > 0)
                {
                    dtCreated = Convert.ToDateTime("2001-01-01");
                    sqlCmd = string.Format("select dtCreated from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", iInvoiceItemId, iInvoiceInternalKey);
                    dtCreated = Convert.ToDateTime(_mdb.ExecuteScaler(sqlCmd));
                    // The service must confirm both the key and the creation time to the second.
                    bResult = (_Service.GeneralCheck(iInvoiceItemId, "IsSame_Invoice", iInvoiceInternalKey.ToString(), dtCreated.ToString("yyyy-MM-dd HH:mm:ss")) == 1);
                    if (!bResult)
                    {
                        CLogger.LogErr("bInvIntegrityOk: iInvoiceItemId: " + iInvoiceItemId.ToString() + ", " + dtCreated.ToString("yyyy-MM-dd HH:mm:ss") + ", iInvoiceInternalKey: " + iInvoiceInternalKey.ToString());
                    }
                }
                else
                {
                    // no active invoice or irregular format
                    bResult = true;
                }
            }
            catch (Exception Err)
            {
                CLogger.LogErr("bInvIntegrityOk", Err);
            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }

            return bResult;
        }

        /// <summary>
        /// Passes when the service's highest client id is at least the local highest. A failed
        /// remote or local read leaves that side at 0; e.g. online 500 and local 498 pass, while
        /// online 0 and local 10 fail. The service call itself sits outside the try, so its
        /// exceptions reach the caller.
        /// </summary>
        public static bool bClientsIntegrityOk(CWebService _Service, CMdb _mdb, Int16 iItemId)
        {
            bool bResult = false;
            string sqlCmd;

            DataSet dsReplRemt = null;
            int iClientIdOnLine = 0;
            int iClientIdLocal = 0;

            // The client id is read from the iClientId column of the first row of the first table.
            dsReplRemt = _Service.dstblRepl(iItemId, "iMaxClient", "01/01/2001", 1);
            try
            {
                iClientIdOnLine = Convert.ToInt32(dsReplRemt.Tables[0].Rows[0]["iClientId"]);
            }
            catch { }

            sqlCmd = "select max(iClientId) from Clients where iItemId = @iItemId";
            try
            {
                iClientIdLocal = _mdb.ExecuteIntScalar(sqlCmd.Replace("@iItemId", iItemId.ToString()));
            }
            catch { }

            bResult = (iClientIdOnLine >= iClientIdLocal);

            return bResult;
        }

        /// <summary>
        /// Follows an order to an email address. It takes the lowest positive room id among the
        /// order's active lines of the given type, finds the client joined to that room by an
        /// active ROOM_CLIENT join, and looks up that client's email. Returns "" when any step
        /// finds nothing or fails.
        /// </summary>
        public static string GetPropertyOwner_EMailAdd(CMdb _mdb, CItem Item, Int16 iItemId, int iOrderId, eOrderLineType_t eLineType)
        {
            string sResult = "";

            string sqlCmd = "select min(iRoomId) from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType and iLineStatus = 1 and iRoomId > 0";
            sqlCmd = sqlCmd.Replace("@iItemId", iItemId.ToString());
            sqlCmd = sqlCmd.Replace("@iOrderId", iOrderId.ToString());
            sqlCmd = sqlCmd.Replace("@iLineType", ((int)eLineType).ToString());

            Int16 iRoomId = 0;
            try
            {
                // min() over no rows gives no value; that case and a failed conversion leave
                // iRoomId 0 and skip the join lookup.
                iRoomId = Convert.ToInt16(_mdb.ExecuteIntScalar(sqlCmd));
            }
            catch { }

            if (iRoomId > 0)
            {
                CtblJoinLine JLine = new CtblJoinLine(new CDBInterface(_mdb));
                // In a ROOM_CLIENT join, the room is the right side and the client the left side.
                // The join is looked up by Item.iItemId, not the iItemId argument.
                sqlCmd = "select iLeftId from tblJoins where iItemId = @iItemId and iRightId = @iRoomId and bActive = 1 and iJoinType = @iJoinType";
                sqlCmd = sqlCmd.Replace("@iItemId", Item.iItemId.ToString());
                sqlCmd = sqlCmd.Replace("@iRoomId", iRoomId.ToString());
                sqlCmd = sqlCmd.Replace("@iJoinType", ((int)eJoinType_t.ROOM_CLIENT).ToString());

                int iClientId = 0;
                try
                {
                    iClientId = Convert.ToInt32(_mdb.ExecuteIntScalar(sqlCmd));
                }
                catch { }

                if (iClientId > 0)
                {
                    // The email is looked up under the parent item, not under the item that owns
                    // the reservation.
                    sResult = _mdb.sEmailAdd(Item.iParentItemId, iClientId);
                }
            }

            return sResult;
        }

        /// <summary>
        /// Splits dtStart..dtEnd into whole months plus leftover days in two calendar months.
        /// Example: start on day 20 of a 30-day month M, end on day 10 of M+2: iMonth ends at 1,
        /// the first month count is 11 (days 20..30 of M+1) and the second is 9. An end exactly k
        /// months after the start gives k months and no days.
        /// </summary>
        public static void SetiMonthiDays(DateTime dtStart, DateTime dtEnd, ref int iMonth, ref int iDays_OnFirstMonth, ref int iDays_SecondMonth)
        {
            DateTime dt = dtStart;
            iMonth = 0;
            iDays_OnFirstMonth = iDays_SecondMonth = 0;

            // Finds the smallest month count that reaches or passes dtEnd; the step back below
            // handles the case where it overshoots.
            while (dtStart.AddMonths(iMonth) < dtEnd)
            {
                iMonth = iMonth + 1;
            }

            // Stepping back one month leaves dt at the last whole-month point before dtEnd.
            if (dtStart.AddMonths(iMonth) != dtEnd)
            {
                iMonth = iMonth - 1;
                dt = dtStart.AddMonths(iMonth);

                // Counts days until dt crosses into dtEnd's month; when dt is already in that
                // month, this count stays 0.
                while (dt < dtEnd && dt.Month != dtEnd.Month)
                {
                    iDays_OnFirstMonth = iDays_OnFirstMonth + 1;
                    dt = dt.AddDays(1);
                }

                // The remaining days inside dtEnd's month up to, not including, dtEnd.
                while (dt < dtEnd)
                {
                    iDays_SecondMonth = iDays_SecondMonth + 1;
                    dt = dt.AddDays(1);
                }
            }
        }

        /// <summary>
        /// Looks up a cash register's description in tblStatus rows named 'CashRegName', keyed by
        /// Item.iInvoiceItemId. A number of 0 or less, a missing row or a failure all give "".
        /// </summary>
        public static string sCashRegistrName(CItem Item, CMdb _mdb, Int16 _iCashRegistrNo)
        {
            string sResult = "";

            try
            {
                if (_iCashRegistrNo > 0)
                {
                    string sqlCmd = string.Format("select sDesc from tblStatus where iItemId = {0} and sTblName = 'CashRegName' and iStatusId = {1}", Item.iInvoiceItemId, _iCashRegistrNo);
                    sResult = _mdb.ExecuteScaler(sqlCmd);
                    if (sResult == null) sResult = "";
                }
            }
            catch { }

            return sResult;
        }

        /// <summary>
        /// Inserts "~" as a line-break marker into texts longer than 13 characters. Spaces become
        /// ";" so the text can be split into words. A double space collapses to one separator, but
        /// longer runs can leave empty words. A null input throws inside the try, and null is
        /// returned.
        /// </summary>
        public static string BreakLongText_to_Two_Lines(string sDesc)
        {
            string sRes = sDesc;
            try
            {
                if (sDesc.Length > 13)
                {
                    sRes = sRes.Replace(" ", ";");
                    sRes = sRes.Replace(";;", ";");
                    string[] sA = sRes.Split(Convert.ToChar(";"));
                    if (sA.Length == 1)
                    {
                        // A single word is cut in the middle; e.g. a 14-character word becomes 7
                        // characters, "~", then 7 characters.
                        sRes = sDesc.Substring(0, sDesc.Length / 2) + "~" + sDesc.Substring(sDesc.Length / 2);
                    }
                    else if (sA.Length > 1)
                    {
                        // The first two words share the first line when their letters total under
                        // 13. E.g. "Deluxe Double Room" gives 6+6=12, so the result is "Deluxe
                        // Double~Room"; otherwise only the first word goes before "~".
                        if ((sA[0].Length + sA[1].Length) < 13)
                        {
                            sRes = sA[0] + " " + sA[1] + "~";
                            for (int i = 2; i < sA.Length; i++)
                            {
                                if (i > 2) sRes += " ";
                                sRes += sA[i];
                            }
                        }
                        else
                        {
                            sRes = sA[0] + "~";
                            for (int i = 1; i < sA.Length; i++)
                            {
                                if (i > 1) sRes += " ";
                                sRes += sA[i];
                            }
                        }
                    }
                }
            }
            catch { }
            return sRes;
        }
    }
}
