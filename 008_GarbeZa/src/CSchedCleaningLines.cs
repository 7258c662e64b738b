/*
 * Creates and maintains CleaningsLines rows for rooms and reservations. SchedAutoRoomCleanings
 * reads which of the item's CleanTypes are flagged for check-in, check-out or daily cleaning. It
 * cancels the reservation's future automatic lines and then upserts one line per needed date.
 * SchedManualCleaning, DelClean, SetServiceWorker and SetIsClean each change a single line. Every
 * method except the first SchedAutoRoomCleanings overload checks _Service first and, when it is
 * set, forwards the call to the web service instead of running SQL through _mdb. Each upsert looks
 * for a matching line whose iLineStatus is below 2 and updates it, or otherwise inserts a line
 * whose id is one above the item's highest.
 */
using EZdb;
using System;
using System.Data;

namespace GarbeZa
{
    public class CSchedCleaningLines
    {
        /// <summary>
        /// Database connection used for every SQL path, including the reservation lookup in the
        /// first SchedAutoRoomCleanings overload even when _Service is set.
        /// </summary>
        private CMdb _mdb;
        /// <summary>
        /// Null means work directly on the database; when set, the methods delegate to it.
        /// </summary>
        private CWebService _Service;

        public CSchedCleaningLines(CMdb a_mdb)
        {
            _mdb = a_mdb;
        }
        public CSchedCleaningLines(CMdb a_mdb, CWebService a_Service)
        {
            _mdb = a_mdb;
            _Service = a_Service;
        }
        /// <summary>
        /// Write-only, so the service can be attached after construction with the single-argument
        /// constructor.
        /// </summary>
        public CWebService Service
        {
            set 
            { 
                _Service = value;
            }
        }
        /// <summary>
        /// Finds the active reservation line (iLineType 0, iLineStatus 1) for this order and room
        /// and schedules from it. The lookup is outside any try block, so whatever ExecuteIntScalar
        /// does when nothing matches reaches the caller or the second overload unchanged.
        /// </summary>
        public Boolean SchedAutoRoomCleanings(short iItemId, int iOrderId, short iRoomId)
        {
            string ssql;
            int iRefId = 0;

            ssql = "select iLineId from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0 and iRoomId = @iRoomId and iLineStatus = 1";
            ssql = ssql.Replace("@iItemId", iItemId.ToString());
            ssql = ssql.Replace("@iOrderId", iOrderId.ToString());
            ssql = ssql.Replace("@iRoomId", iRoomId.ToString());

            iRefId = _mdb.ExecuteIntScalar(ssql);

            return this.SchedAutoRoomCleanings(iItemId, iRefId);

        }
        /// <summary>
        /// bRet is overwritten by every write, so the result reflects only the last statement run.
        /// It is true when the item has no clean types at all and false when flags exist but no
        /// date qualifies, or on any exception. On the service path it is true when the service
        /// returns a positive number.
        /// </summary>
        public Boolean SchedAutoRoomCleanings(short iItemId, int a_iRefLineId)
        {
            string ssql;
            DataSet myds;
            DataRow myrow;
            Boolean bRet = false;

            short iCleanIdDailyCheckIn = 0, iCleanIdDailyCheckOut = 0, iCleanIdDaily = 0, iRoomId;
            DateTime dtStart;
            DateTime dtEnd;
            Boolean bCheckInL = false, bCheckOutL = false, bDailyL = false, bSetSpecificCleanUp = false;

            short iCleanId, iTimingType;
            int iTimingTypeValue;

            int iLineId = 0;

            try
            {
                if (_Service == null)
                {
                    ssql = "select iCleanId, bCheckIn, bCheckOut, bDaily from CleanTypes where iItemId = @iItemId";
                    ssql = ssql.Replace("@iItemId", iItemId.ToString());

                    myds = _mdb.ds(ssql);

                    // Each CleanTypes row falls into one category, checked in the order check-in,
                    // check-out, daily. If several rows share a category, the last row's iCleanId
                    // wins. A row with none of the three flags only enables the specific-cleanings
                    // step.
                    for (int i = 0; i < myds.Tables[0].Rows.Count; i++)
                    {
                        myrow = myds.Tables[0].Rows[i];

                        if (Convert.ToBoolean(myrow["bCheckIn"]))
                        {
                            bCheckInL = true;
                            iCleanIdDailyCheckIn = Convert.ToInt16(myrow["iCleanId"]);
                        }
                        else if (Convert.ToBoolean(myrow["bCheckOut"]))
                        {
                            bCheckOutL = true;
                            iCleanIdDailyCheckOut = Convert.ToInt16(myrow["iCleanId"]);
                        }
                        else if (Convert.ToBoolean(myrow["bDaily"]))
                        {
                            bDailyL = true;
                            iCleanIdDaily = Convert.ToInt16(myrow["iCleanId"]);
                        }
                        else
                        {
                            bSetSpecificCleanUp = true;
                        }
                    }

                    // With no clean types nothing is read or changed, and the else branch returns
                    // true.
                    if (bCheckInL || bCheckOutL || bDailyL || bSetSpecificCleanUp)
                    {
                        ssql = "select dtStart, dtEnd, iRoomId from Reservations where iItemId = @iItemId and iLineId = @iLineId";
                        ssql = ssql.Replace("@iItemId", iItemId.ToString());
                        ssql = ssql.Replace("@iLineId", a_iRefLineId.ToString());

                        myds = _mdb.ds(ssql);

                        // Only the first row is used; if the reservation line does not exist,
                        // indexing row 0 throws and the outer catch returns false.
                        dtStart = Convert.ToDateTime(myds.Tables[0].Rows[0]["dtStart"]);
                        dtEnd = Convert.ToDateTime(myds.Tables[0].Rows[0]["dtEnd"]);
                        iRoomId = Convert.ToInt16(myds.Tables[0].Rows[0]["iRoomId"]);


                        // Cancels (iLineStatus 0) this reservation's automatic lines dated today
                        // or later before rebuilding them; manual lines and past dates are left
                        // alone. The later searches accept iLineStatus below 2, so a cancelled
                        // line for a date that is still needed is found again and set back to 1
                        // instead of being duplicated.
                        ssql = "update CleaningsLines set iLineStatus = 0, dtRepl = '@dtRepl' where iItemId = @iItemId and iRefLineId = @iRefLineId and bManualSched = 0 and iLineStatus = 1 and dtDate >= '@dtToday'";
                        ssql = ssql.Replace("@iItemId", iItemId.ToString());
                        ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());
                        ssql = ssql.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                        ssql = ssql.Replace("@dtToday", EldeTro.dt.Now().ToString("yyyy-MM-dd"));

                        _mdb.ExecuteSQL(ssql);

                        // bCheckInL
                        if (bCheckInL)
                        {
                            // The check-in cleaning falls on dtStart and is scheduled only if that
                            // day is today or later; today is taken at midnight by converting the
                            // short date string back to a DateTime.
                            if (dtStart >= Convert.ToDateTime(EldeTro.dt.Now().ToShortDateString()))
                            {
                                iLineId = 0;

                                // The search is by reservation and date, not by clean type, so
                                // there is at most one automatic line per date in use. A line with
                                // status 2 or more does not match, so a new line is inserted for
                                // that date.
                                ssql = "select iLineId from CleaningsLines where iItemId = @iItemId and iRefLineId = @iRefLineId and dtDate = '@dtDate' and bManualSched = 0 and iLineStatus < 2";
                                ssql = ssql.Replace("@iItemId", iItemId.ToString());
                                ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());
                                ssql = ssql.Replace("@dtDate", dtStart.ToString("yyyy-MM-dd"));

                                try
                                {
                                    iLineId = _mdb.ExecuteIntScalar(ssql);
                                }
                                catch
                                {
                                    iLineId = 0;
                                }

                                if (iLineId > 0)
                                {
                                    ssql = "update CleaningsLines set iCleanId = @iCleanId, iLineStatus = 1, dtRepl = '@dtRepl'  where iItemId = @iItemId and iLineId = @iLineId";
                                }
                                else
                                {
                                    // New ids count per item across all its cleaning lines, e.g.
                                    // highest 41 gives 42; if the scalar query throws, numbering
                                    // starts at 1.
                                    ssql = "select max(iLineId) from CleaningsLines where iItemId = @iItemId";
                                    ssql = ssql.Replace("@iItemId", iItemId.ToString());

                                    try
                                    {
                                        iLineId = _mdb.ExecuteIntScalar(ssql);
                                    }
                                    catch
                                    {
                                        iLineId = 0;
                                    }

                                    iLineId++;

                                    // Automatic inserts always get iRefType 0, bManualSched 0, no
                                    // service worker and iLineStatus 1.
                                    ssql = "insert into CleaningsLines (iLineId, iItemId, iRefType, bManualSched, iRoomId, iRefLineId, dtDate, iCleanId, iServiceWorker, iLineStatus, dtRepl)";
                                    ssql += " Values(@iLineId, @iItemId, 0, 0, @iRoomId, @iRefLineId, '@dtDate', @iCleanId, 0, 1, '@dtRepl')";
                                }

                                // These replacements run on whichever statement was chosen;
                                // placeholders missing from the update text are simply not found,
                                // so this update leaves iRoomId unchanged.
                                ssql = ssql.Replace("@iItemId", iItemId.ToString());
                                ssql = ssql.Replace("@iLineId", iLineId.ToString());
                                ssql = ssql.Replace("@iRoomId", iRoomId.ToString());
                                ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());
                                ssql = ssql.Replace("@iCleanId", iCleanIdDailyCheckIn.ToString());
                                ssql = ssql.Replace("@dtDate", dtStart.ToString("yyyy-MM-dd"));
                                ssql = ssql.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));

                                bRet = _mdb.ExecuteSQL(ssql);
                            }
                        }

                        // bCheckOutL
                        if (bCheckOutL)
                        {
                            // The check-out cleaning falls on the day after dtEnd, e.g. dtEnd on
                            // the 10th gives a line on the 11th, which is still rescheduled on the
                            // 11th itself.
                            if ((dtEnd.AddDays(1) >= Convert.ToDateTime(EldeTro.dt.Now().ToShortDateString())))
                            {
                                iLineId = 0;

                                ssql = "select iLineId from CleaningsLines where iItemId = @iItemId and iRefLineId = @iRefLineId and dtDate = '@dtDate' and bManualSched = 0 and iLineStatus < 2";
                                ssql = ssql.Replace("@iItemId", iItemId.ToString());
                                ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());
                                ssql = ssql.Replace("@dtDate", dtEnd.AddDays(1).ToString("yyyy-MM-dd"));

                                try
                                {
                                    iLineId = _mdb.ExecuteIntScalar(ssql);
                                }
                                catch
                                {
                                    iLineId = 0;
                                }

                                if (iLineId > 0)
                                {
                                    // Unlike the other automatic updates, this one also rewrites
                                    // iRoomId from the reservation.
                                    ssql = "update CleaningsLines set iCleanId = @iCleanId, iRoomId = @iRoomId, iLineStatus = 1, dtRepl = '@dtRepl'  where iItemId = @iItemId and iLineId = @iLineId";
                                }
                                else
                                {
                                    ssql = "select max(iLineId) from CleaningsLines where iItemId = @iItemId";
                                    ssql = ssql.Replace("@iItemId", iItemId.ToString());

                                    try
                                    {
                                        iLineId = _mdb.ExecuteIntScalar(ssql);
                                    }
                                    catch
                                    {
                                        iLineId = 0;
                                    }

                                    iLineId++;

                                    ssql = "insert into CleaningsLines (iLineId, iItemId, iRefType, bManualSched, iRoomId, iRefLineId, dtDate, iCleanId, iServiceWorker, iLineStatus, dtRepl)";
                                    ssql += " Values(@iLineId, @iItemId, 0, 0, @iRoomId, @iRefLineId, '@dtDate', @iCleanId, 0, 1, '@dtRepl')";

                                }

                                ssql = ssql.Replace("@iItemId", iItemId.ToString());
                                ssql = ssql.Replace("@iLineId", iLineId.ToString());
                                ssql = ssql.Replace("@iRoomId", iRoomId.ToString());
                                ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());
                                ssql = ssql.Replace("@iCleanId", iCleanIdDailyCheckOut.ToString());
                                ssql = ssql.Replace("@dtDate", dtEnd.AddDays(1).ToString("yyyy-MM-dd"));
                                ssql = ssql.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));

                                bRet = _mdb.ExecuteSQL(ssql);
                            }
                        }

                        // bDailyL
                        if (bDailyL)
                        {
                            iLineId = 0;

                            // Daily lines start the day after dtStart if the stay has not yet
                            // begun, otherwise today, and run through dtEnd inclusive. For a stay
                            // from the 5th to the 8th seen on the 3rd that is the 6th to the 8th;
                            // seen on the 7th, the 7th and 8th. After dtEnd the loop does not run.
                            DateTime dtStartAux = dtStart >= Convert.ToDateTime(EldeTro.dt.Now().ToShortDateString()) ? dtStart.AddDays(1) : Convert.ToDateTime(EldeTro.dt.Now().ToShortDateString());
                            for (; dtStartAux <= dtEnd; dtStartAux = dtStartAux.AddDays(1))
                            {
                                ssql = "select iLineId from CleaningsLines where iItemId = @iItemId and iRefLineId = @iRefLineId and dtDate = '@dtDate' and bManualSched = 0 and iLineStatus < 2";
                                ssql = ssql.Replace("@iItemId", iItemId.ToString());
                                ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());
                                ssql = ssql.Replace("@dtDate", dtStartAux.ToString("yyyy-MM-dd"));

                                try
                                {
                                    iLineId = _mdb.ExecuteIntScalar(ssql);
                                }
                                catch
                                {
                                    iLineId = 0;
                                }

                                if (iLineId > 0)
                                {
                                    ssql = "update CleaningsLines set iCleanId = @iCleanId, iLineStatus = 1, dtRepl = '@dtRepl'  where iItemId = @iItemId and iLineId = @iLineId";
                                }
                                else
                                {
                                    ssql = "select max(iLineId) from CleaningsLines where iItemId = @iItemId";
                                    ssql = ssql.Replace("@iItemId", iItemId.ToString());

                                    try
                                    {
                                        iLineId = _mdb.ExecuteIntScalar(ssql);
                                    }
                                    catch
                                    {
                                        iLineId = 0;
                                    }

                                    iLineId++;

                                    ssql = "insert into CleaningsLines (iLineId, iItemId, iRefType, bManualSched, iRoomId, iRefLineId, dtDate, iCleanId, iServiceWorker, iLineStatus, dtRepl)";
                                    ssql += " Values(@iLineId, @iItemId, 0, 0, @iRoomId, @iRefLineId, '@dtDate', @iCleanId, 0, 1, '@dtRepl')";
                                }

                                ssql = ssql.Replace("@iItemId", iItemId.ToString());
                                ssql = ssql.Replace("@iLineId", iLineId.ToString());
                                ssql = ssql.Replace("@iRoomId", iRoomId.ToString());
                                ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());
                                ssql = ssql.Replace("@iCleanId", iCleanIdDaily.ToString());
                                ssql = ssql.Replace("@dtDate", dtStartAux.ToString("yyyy-MM-dd"));
                                ssql = ssql.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));

                                bRet = _mdb.ExecuteSQL(ssql);
                            }
                        }


                        if (bSetSpecificCleanUp)
                        {
                            // Specific cleanings come from Cleanings rows attached to this
                            // reservation line with iLineStatus 1, not from CleanTypes; the flag
                            // only decides whether this lookup happens.
                            ssql = "select * from Cleanings where iItemId = @iItemId and iRefLineId = @iRefLineId and iLineStatus = 1";
                            ssql = ssql.Replace("@iItemId", iItemId.ToString());
                            ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());

                            myds = _mdb.ds(ssql);

                            for (int i = 0; i < myds.Tables[0].Rows.Count; i++)
                            {
                                iCleanId = Convert.ToInt16(myds.Tables[0].Rows[i]["iCleanId"]);
                                iTimingType = Convert.ToInt16(myds.Tables[0].Rows[i]["iTimingType"]);
                                iTimingTypeValue = Convert.ToInt32(myds.Tables[0].Rows[i]["iTimingTypeValue"]);

                                // For Day timing, iTimingTypeValue is a weekday mask with bit n
                                // for DayOfWeek n, Sunday being 0. A value of 34 (2 + 32) selects
                                // Monday and Friday. The dates range the same way as the daily
                                // lines.
                                if (iTimingType == (short)TimingType.Day)
                                {
                                    DateTime dtStartAux = dtStart >= Convert.ToDateTime(EldeTro.dt.Now().ToShortDateString()) ? dtStart.AddDays(1) : Convert.ToDateTime(EldeTro.dt.Now().ToShortDateString());
                                    for (; dtStartAux <= dtEnd; dtStartAux = dtStartAux.AddDays(1))
                                    {
                                        if (((int)Math.Pow(2, (Int32)dtStartAux.DayOfWeek) & iTimingTypeValue) > 0)
                                        {

                                            iLineId = 0;

                                            // Because the search is per date, a date that already
                                            // has a daily line is updated here, and its iCleanId
                                            // becomes this row's clean id.
                                            ssql = "select iLineId from CleaningsLines where iItemId = @iItemId and iRefLineId = @iRefLineId and dtDate = '@dtDate' and bManualSched = 0 and iLineStatus < 2";
                                            ssql = ssql.Replace("@iItemId", iItemId.ToString());
                                            ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());
                                            ssql = ssql.Replace("@dtDate", dtStartAux.ToString("yyyy-MM-dd"));

                                            try
                                            {
                                                iLineId = _mdb.ExecuteIntScalar(ssql);
                                            }
                                            catch
                                            {
                                                iLineId = 0;
                                            }

                                            if (iLineId > 0)
                                            {
                                                ssql = "update CleaningsLines set iCleanId = @iCleanId, iLineStatus = 1, dtRepl = '@dtRepl'  where iItemId = @iItemId and iLineId = @iLineId";
                                            }
                                            else
                                            {
                                                ssql = "select max(iLineId) from CleaningsLines where iItemId = @iItemId";
                                                ssql = ssql.Replace("@iItemId", iItemId.ToString());

                                                try
                                                {
                                                    iLineId = _mdb.ExecuteIntScalar(ssql);
                                                }
                                                catch
                                                {
                                                    iLineId = 0;
                                                }

                                                iLineId++;

                                                ssql = "insert into CleaningsLines (iLineId, iItemId, iRefType, bManualSched, iRoomId, iRefLineId, dtDate, iCleanId, iServiceWorker, iLineStatus, dtRepl)";
                                                ssql += " Values(@iLineId, @iItemId, 0, 0, @iRoomId, @iRefLineId, '@dtDate', @iCleanId, 0, 1, '@dtRepl')";
                                            }

                                            ssql = ssql.Replace("@iItemId", iItemId.ToString());
                                            ssql = ssql.Replace("@iLineId", iLineId.ToString());
                                            ssql = ssql.Replace("@iRoomId", iRoomId.ToString());
                                            ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());
                                            ssql = ssql.Replace("@iCleanId", iCleanId.ToString());
                                            ssql = ssql.Replace("@dtDate", dtStartAux.ToString("yyyy-MM-dd"));
                                            ssql = ssql.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));

                                            bRet = _mdb.ExecuteSQL(ssql);
                                        }
                                    }
                                }
                                else if (iTimingType == (short)TimingType.Date)
                                {
                                    // For Date timing, one line is put on the row's own dtDate,
                                    // without checking it against the stay or today.
                                    DateTime dt_SpecificCleanUp_Date = Convert.ToDateTime(myds.Tables[0].Rows[i]["dtDate"]);

                                    iLineId = 0;

                                    ssql = "select iLineId from CleaningsLines where iItemId = @iItemId and iRefLineId = @iRefLineId and dtDate = '@dtDate' and bManualSched = 0 and iLineStatus < 2";
                                    ssql = ssql.Replace("@iItemId", iItemId.ToString());
                                    ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());
                                    ssql = ssql.Replace("@dtDate", dt_SpecificCleanUp_Date.ToString("yyyy-MM-dd"));

                                    try
                                    {
                                        iLineId = _mdb.ExecuteIntScalar(ssql);
                                    }
                                    catch
                                    {
                                        iLineId = 0;
                                    }

                                    if (iLineId > 0)
                                    {
                                        ssql = "update CleaningsLines set iCleanId = @iCleanId, iLineStatus = 1, dtRepl = '@dtRepl'  where iItemId = @iItemId and iLineId = @iLineId";
                                    }
                                    else
                                    {
                                        ssql = "select max(iLineId) from CleaningsLines where iItemId = @iItemId";
                                        ssql = ssql.Replace("@iItemId", iItemId.ToString());

                                        try
                                        {
                                            iLineId = _mdb.ExecuteIntScalar(ssql);
                                        }
                                        catch
                                        {
                                            iLineId = 0;
                                        }

                                        iLineId++;

                                        ssql = "insert into CleaningsLines (iLineId, iItemId, iRefType, bManualSched, iRoomId, iRefLineId, dtDate, iCleanId, iServiceWorker, iLineStatus, dtRepl)";
                                        ssql += " Values(@iLineId, @iItemId, 0, 0, @iRoomId, @iRefLineId, '@dtDate', @iCleanId, 0, 1, '@dtRepl')";
                                    }

                                    ssql = ssql.Replace("@iItemId", iItemId.ToString());
                                    ssql = ssql.Replace("@iLineId", iLineId.ToString());
                                    ssql = ssql.Replace("@iRoomId", iRoomId.ToString());
                                    ssql = ssql.Replace("@iRefLineId", a_iRefLineId.ToString());
                                    ssql = ssql.Replace("@iCleanId", iCleanId.ToString());
                                    ssql = ssql.Replace("@dtDate", dt_SpecificCleanUp_Date.ToString("yyyy-MM-dd"));
                                    ssql = ssql.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));

                                    bRet = _mdb.ExecuteSQL(ssql);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when the item has no clean types; nothing was changed.
                        bRet = true;
                    }

                }
                else
                {
                    bRet = _Service.SchedAutoRoomCleanings(iItemId, a_iRefLineId) > 0;

                }

            }
            catch
            {
                // Any exception gives false; statements already executed before it stay in effect.
                bRet = false;
            }



            return bRet;

        }
        /// <summary>
        /// Matches an existing line by room, reference type and date, whatever its reservation or
        /// manual flag, so it can take over an automatic line. Setting bManualSched to 1 keeps that
        /// line out of later automatic cancel and rebuild. Returns the line id, or 0 if the write
        /// fails.
        /// </summary>
        public int SchedManualCleaning(short iItemId, short iRefType_Room0_Actv1, short iRoomId, DateTime dtDate, short iCleanId)
        {
            string ssql;
            int ret = 0;

            if (_Service == null)
            {
                int iLineId = 0;

                ssql = "select iLineId from CleaningsLines where iItemId = @iItemId and iRefType = @iRefType and iRoomId = @iRoomId and dtDate = '@dtDate' and iLineStatus < 2";
                ssql = ssql.Replace("@iItemId", iItemId.ToString());
                ssql = ssql.Replace("@iRefType", iRefType_Room0_Actv1.ToString());
                ssql = ssql.Replace("@iRoomId", iRoomId.ToString());
                ssql = ssql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));

                try
                {
                    iLineId = _mdb.ExecuteIntScalar(ssql);
                }
                catch
                {
                    iLineId = 0;
                }

                if (iLineId > 0)
                {
                    // The update does not touch iRefLineId, so a taken-over line keeps its
                    // reservation reference; only new inserts get iRefLineId 0.
                    ssql = "update CleaningsLines set iCleanId = @iCleanId, bManualSched = @bManualSched, iLineStatus = 1, dtRepl = '@dtRepl' where iItemId = @iItemId and iLineId = @iLineId";
                }
                else
                {
                    ssql = "select max(iLineId) from CleaningsLines where iItemId = @iItemId";
                    ssql = ssql.Replace("@iItemId", iItemId.ToString());

                    try
                    {
                        iLineId = _mdb.ExecuteIntScalar(ssql);
                    }
                    catch
                    {
                        iLineId = 0;
                    }

                    iLineId++;

                    ssql = "insert into CleaningsLines (iLineId, iItemId, iRefType, bManualSched, iRoomId, iRefLineId, dtDate, iCleanId, iServiceWorker, iLineStatus, dtRepl)";
                    ssql += " Values(@iLineId, @iItemId, @iRefType, @bManualSched, @iRoomId, @iRefLineId, '@dtDate', @iCleanId, 0, 1, '@dtRepl')";

                }

                ssql = ssql.Replace("@iItemId", iItemId.ToString());
                ssql = ssql.Replace("@iLineId", iLineId.ToString());
                ssql = ssql.Replace("@iRefType", iRefType_Room0_Actv1.ToString());
                ssql = ssql.Replace("@iRoomId", iRoomId.ToString());
                ssql = ssql.Replace("@bManualSched", "1");
                ssql = ssql.Replace("@iRefLineId", "0");
                ssql = ssql.Replace("@iCleanId", iCleanId.ToString());
                ssql = ssql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                ssql = ssql.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                
                if (_mdb.ExecuteSQL(ssql))
                {
                    ret = iLineId;
                }

            }
            else
            {
                ret = _Service.SchedManualCleaning(iItemId, iRefType_Room0_Actv1, iRoomId, dtDate, iCleanId);

            }

            return ret;
        }

        /// <summary>
        /// Sets iLineStatus to 0 instead of deleting the row, so a later search for status below 2
        /// on the same date can reuse it.
        /// </summary>
        public Boolean DelClean(short iItemId, int iLineId)
        {
            string ssql;
            Boolean ret = false;
            if (_Service == null)
            {

                ssql = "update CleaningsLines set iLineStatus = 0, dtRepl = '@dtRepl' where iItemId = @iItemId and iLineId = @iLineId";
                ssql = ssql.Replace("@iItemId", iItemId.ToString());
                ssql = ssql.Replace("@iLineId", iLineId.ToString());
                ssql = ssql.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                ret = _mdb.ExecuteSQL(ssql);

            }
            else
            {
                ret = _Service.DelClean(iItemId, iLineId) > 0;

            }
            return ret;
        }
        /// <summary>
        /// Besides assigning the worker, this also overwrites the line's room; the service result
        /// counts as success when positive.
        /// </summary>
        public Boolean SetServiceWorker(short iItemId, int iLineId, int iServiceWorker, short iRoomId)
        {
            string ssql;
            Boolean ret = false;
            if (_Service == null)
            {


                ssql = "update CleaningsLines set iServiceWorker = @iServiceWorker, iRoomId = @iRoomId, dtRepl = '@dtRepl' where iItemId = @iItemId and iLineId = @iLineId";
                ssql = ssql.Replace("@iItemId", iItemId.ToString());
                ssql = ssql.Replace("@iLineId", iLineId.ToString());
                ssql = ssql.Replace("@iServiceWorker", iServiceWorker.ToString());
                ssql = ssql.Replace("@iRoomId", iRoomId.ToString());
                ssql = ssql.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                ret = _mdb.ExecuteSQL(ssql);

            }
            else
            {
                ret = _Service.SetServiceWorker(iItemId, iLineId, iServiceWorker, iRoomId) > 0;

            }
            return ret;
        }
        /// <summary>
        /// The status argument is written straight into iLineStatus; a value of 2 or more keeps the
        /// line out of every status-below-2 search above, so later scheduling for that date inserts
        /// a new line rather than reusing it.
        /// </summary>
        public Boolean SetIsClean(short iItemId, int iLineId, short iRoomId, short iStatus_NotClean1_Clean2)
        {
            string ssql;
            Boolean ret = false;
            if (_Service == null)
            {
                ssql = "update CleaningsLines set iRoomId = @iRoomId, iLineStatus = @iStatus_NotClean1_Clean2, dtRepl = '@dtRepl' where iItemId = @iItemId and iLineId = @iLineId";
                ssql = ssql.Replace("@iItemId", iItemId.ToString());
                ssql = ssql.Replace("@iLineId", iLineId.ToString());
                ssql = ssql.Replace("@iRoomId", iRoomId.ToString());
                ssql = ssql.Replace("@iStatus_NotClean1_Clean2", iStatus_NotClean1_Clean2.ToString());
                ssql = ssql.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));

                ret = _mdb.ExecuteSQL(ssql);

            }
            else
            {
                ret = _Service.SetIsClean(iItemId, iLineId, iRoomId, iStatus_NotClean1_Clean2) > 0;

            }
            return ret;

        }

    }
}
