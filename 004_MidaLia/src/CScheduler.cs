/*
 * Runs a polling loop that wakes every 300 ms to update form indicators. When a throttling
 * counter, a two-minute warm-up and the station's state allow, it runs a round of periodic jobs: a
 * replication pass on its own thread in online mode, reminder pop-ups, greeting mail and SMS
 * sending, an offline report call, timed notices and a day-use checkout pass. Intervals and
 * last-run times are fields loaded by InitVariables from parameters through the CMdb built in the
 * constructor, and written back as jobs run. Setting Stop ends the loop, and the flag is rechecked
 * before each job. An exception in one pass is logged and the loop continues.
 */
using System;
using System.Threading;
using System.Data;
using EldeTro;
using EZdb;


namespace MidaLia
{
    /// <summary>
    /// Coordinates periodic work for a Form1 instance; every visible effect of the loop goes
    /// through calls on that form.
    /// </summary>
    public class CScheduler
    {
        #region PRIVATE CONSTANTS ----------------------------
        /// <summary>
        /// Kinds of reminder passed to Form1.DisplayReminder by RunLoop.
        /// </summary>
        public enum eRemindType { SysTblRepl, SendMails, SysMessages }
        #endregion ------------------------------------------

        #region PRIVATE VARIABLES ----------------------------
        private Form1 _Frm;
        /// <summary>
        /// Volatile so a write through Stop from another thread is seen by the loop thread on its
        /// next check.
        /// </summary>
        private volatile bool _bStop;
        private CSettings _Settings;
        private CMdb _mdb;
        /// <summary>
        /// Multiplied by 9 to give the number of 300 ms passes between job rounds; with the default
        /// of 1 a round needs the counter to reach 10, so roughly every 3 seconds plus work time.
        /// </summary>
        private int _iLoopInterval;
        private int _iSysTblReplInterval;
        private int _iSendMailReminderInterval;
        private int _iSysMsgReminderInterval;
        /// <summary>
        /// Seconds between replication attempts, kept within 15..300 by InitVariables.
        /// </summary>
        private int _iReplInterval;
        private int _iSendMailInterval;
        private int _iSendSmsInterval;
        private int _iSpyInterval;
        private DateTime _dtLastSysTblReplReminder;
        private DateTime _dtLastSendMailReminder;
        private DateTime _dtLastSysMsgReminder;
        private DateTime _dtLastRepl;
        /// <summary>
        /// Local time of the last successful replication; refreshed from the token at the start of
        /// each job round and stored per login item on success.
        /// </summary>
        private DateTime _dtLastReplLocalTime;
        /// <summary>
        /// Time of the last replication attempt, persisted as dtTryLastRepl so attempts are
        /// throttled even when they fail.
        /// </summary>
        private DateTime _dtTryLastRepl;
        /// <summary>
        /// Consecutive failed replications; after the fifth, an error message is shown and the
        /// count returns to zero.
        /// </summary>
        private int _iFaildCount;
        private DateTime _dtLastMailSend;
        private DateTime _dtLastSMSSend;
        private DateTime _dtLastSpy;
        public System.Threading.Thread SchedulerThread;
        private CMailing _Mailing;
        private CGreetings _Greetings;
        /// <summary>
        /// Remembers whether the send-mail monitor is shown, so turning mail sending off clears it
        /// only once.
        /// </summary>
        private bool _bDisplaySendMailMonitorIsOpen;
        private System.Threading.Mutex _Mutex;
        /// <summary>
        /// Last value (1 or 2) passed through to the stop-label refresh; starts at 0 so the first
        /// pass always redraws.
        /// </summary>
        private short _biLastDisplay_lblRelpStop;
        private int iSchedLoop_Counter;
        private bool _bUserMustLogin = true;
        #endregion ------------------------------------------

        #region CONSTRUCTORS ---------------------------------
        /// <summary>
        /// Builds the database wrapper and mailing helper first, because InitVariables reads and
        /// writes parameters through _mdb. Then it opens the named system mutex "ReplMutex"; a
        /// failure there is logged and construction still completes.
        /// </summary>
        public CScheduler(Form1 a_Frm, CSettings a_Settings)
        {
            _Settings = a_Settings;
            _Frm = a_Frm;
            _mdb = new CMdb(a_Settings.Token, a_Settings.sLogFilePath);
            _Mailing = new CMailing(_Settings, _Frm, _mdb);
            InitVariables();
            bool bGotMutex = false;
            try
            {
                // bGotMutex is false at this point, so ownership is not requested; the out
                // argument then reports whether the named mutex was newly created.
                _Mutex = new Mutex(bGotMutex, "ReplMutex", out bGotMutex);
            }
            catch (Exception Ex)
            {
                CLogger.LogErr("CScheduler", Ex);
            }
        }
        #endregion ------------------------------------------

        #region PROPERTIES -----------------------------------
        /// <summary>
        /// Write-only; setting true makes RunLoop exit after the current pass, since the flag is
        /// tested at the loop head and before each job.
        /// </summary>
        public bool Stop
        {
            set
            {
                _bStop = value;
            }
        }
        #endregion ------------------------------------------

        #region PRIVATE METHODS  ---------------------------
        /// <summary>
        /// Blocks the calling thread until _bStop is set. The inner try covers one pass, so a
        /// failing job only costs that pass; the outer catch covers errors outside it.
        /// </summary>
        public void RunLoop()
        {
            try
            {
                int iSchedLoop_Counter = 0;
                // Local timers for the notice check, the start-up blink window and the day-use
                // check, all measured from the loop's start.
                DateTime dtLastJumpingNoticeLoop = EldeTro.dt.Now();
                DateTime dtLoopStart = EldeTro.dt.Now();
                DateTime dtLastDayUseCheck = EldeTro.dt.Now();
                bool _bDoSMSAuto = false;
                bool _bDoWelcomeSMSAuto = false;
                // Starts in the past so the automatic-SMS flags are read on the first pass, then
                // every 5 minutes.
                DateTime _Last = Convert.ToDateTime("2001-01-01");
                while (!_bStop)
                {
                    System.Threading.Thread.Sleep(300);
                    try
                    {
                    // For the first 11 seconds after start BlinkStaff(false) is called each pass,
                    // from 11 to 20 seconds BlinkStaff(true), and after that neither.
                    if (EldeTro.dt.Now() < dtLoopStart.AddSeconds(11))
                    {
                        _Frm.BlinkStaff(false);
                    }
                    else if (EldeTro.dt.Now() < dtLoopStart.AddSeconds(20))
                    {
                        _Frm.BlinkStaff(true);
                    }
                    if (_Last.AddMinutes(5) < EldeTro.dt.Now())
                    {
                        // The parameters hold "True" or "False" strings; any other stored text
                        // counts as false.
                        _bDoSMSAuto = (_mdb.GetParam("bActvSMS_AoutoSend") == true.ToString());
                        _bDoWelcomeSMSAuto = (_mdb.GetParam("bWelcomeSMS_AutoSend") == true.ToString());
                        _Last = EldeTro.dt.Now();
                    }
                    if (!_bStop)
                    {
                        // The counter grows every pass and is reset only when a job round actually
                        // starts, so after a long blocked period the round fires on the first pass
                        // where the conditions at the next line hold. No round runs in the first
                        // two minutes.
                        if (_iLoopInterval * 9 < ++iSchedLoop_Counter && EldeTro.dt.Now() > dtLoopStart.AddMinutes(2))
                        {
                            // A round runs only when activity timing is closed and one of these
                            // holds: the station needs no suspension, it needs suspension but the
                            // airport board is open, it needs suspension and the last replication
                            // is over 30 minutes old, or either automatic SMS flag is on.
                            if (((_Settings.Token.bNeedSuspendStation && _dtLastReplLocalTime < System.DateTime.Now.AddMinutes(-30)) ||
                                (!_Settings.Token.bNeedSuspendStation) || (_Settings.Token.bNeedSuspendStation && _Settings.Token.bAirPortBoardOpen) || _bDoSMSAuto || _bDoWelcomeSMSAuto)
                                && !_Settings.Token.bIsOpen_ActivityTiming)
                            {
                                iSchedLoop_Counter = 0;
                                // The token's value replaces the field, so a replication recorded
                                // elsewhere on the token pushes the next attempt back.
                                _dtLastReplLocalTime = _Settings.Token.dtLastRepl_LocalTime;
                                if (_Settings.eAppMode == EldeTro.AppMode.OnLine)
                                {
                                    // Replication waits until _iReplInterval seconds after the
                                    // last success; e.g. with 300 and a success at 10:00:00,
                                    // nothing is attempted before 10:05:00.
                                    if (_iFaildCount < 6 && !(_bStop) &&
                                        EldeTro.dt.Now() > _dtLastReplLocalTime.AddSeconds(_iReplInterval))
                                    {
                                        if (EldeTro.dt.Now() > _Settings.Token.dtStartSystem.AddMinutes(1))
                                        {
                                            // Replication also needs the agent service online,
                                            // replication enabled, and neither the cash register
                                            // nor the restaurant open.
                                            if (_Settings.Agent.bServiceOnLine && _Settings.Token.bReplEnabled && !_Settings.Token.bCashRegOpen && !_Settings.Token.bRestaurantOpen)
                                            {
                                                // Second throttle on the attempt time; the value is
                                                // stored and then read back so the field matches
                                                // what the database holds.
                                                if (_dtTryLastRepl.AddSeconds(_iReplInterval) < DateTime.Now)
                                                {
                                                    _mdb.SetParam("dtTryLastRepl", DateTime.Now);
                                                    _dtTryLastRepl = _mdb.GetdtParam("dtTryLastRepl");
                                                    _Frm.DisplayConnectToServer(true, false);
                                                    // The replicator runs on its own thread, registered
                                                    // on the token. This thread waits for it and redraws
                                                    // the connect indicator every 500 ms, so the
                                                    // scheduler does no other work until replication
                                                    // ends.
                                                    CReplicator Repl = new CReplicator(_Settings.Token);
                                                    System.Threading.Thread ReplThread = new System.Threading.Thread(new System.Threading.ThreadStart(Repl.Replicate));
                                                    ReplThread.Name = "ScheduerReplThread";
                                                    _Settings.Token.ReplThread = ReplThread;
                                                    ReplThread.Start();
                                                    while (!ReplThread.Join(500))
                                                    {
                                                        _Frm.DisplayConnectToServer(true, false);
                                                    }
                                                    // On success the failure count is cleared and the
                                                    // local time is stored for the login item; the form
                                                    // is told to reload only when the replicator reports
                                                    // that it brought data.
                                                    if (Repl.bStatus)
                                                    {
                                                        _iFaildCount = 0;
                                                        _dtLastReplLocalTime = EldeTro.dt.Now();
                                                        _mdb.SetParam(_Settings.Token.iLoginItemId, "dtLastReplLocalTime", _dtLastReplLocalTime);
                                                        if (Repl.bNeedRepl)
                                                        {
                                                            _Frm.OnReplBroughtData(new OnReplFinished());
                                                        }
                                                    }
                                                    else
                                                    {
                                                        _iFaildCount++;
                                                        if (_iFaildCount >= 5)
                                                        {
                                                            // Message 267 in the token's language, with fixed
                                                            // text when none is found.
                                                            string sMsg = _mdb.Msg(267, _Settings.Token.eLang);
                                                            if (sMsg == null || sMsg.Equals(""))
                                                            {
                                                                sMsg = "Repl Error!";
                                                            }
                                                            _Frm.DisplayMsg(sMsg, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                            _iFaildCount = 0;
                                                        }
                                                    }
                                                    // Clears the connect indicator after every attempt,
                                                    // successful or not.
                                                    _Frm.DisplayConnectToServer(false, false);
                                                }
                                            }
                                        }
                                    }
                                }
                                if (_Settings.eAppMode == EldeTro.AppMode.OffLine)
                                {
                                    if (!(_bStop))
                                    {
                                        // Offline only, every _iSysTblReplInterval days (7 by
                                        // default). After the reminder, the time is re-read from
                                        // dtLastSysTblReplReminder rather than set to now, so if
                                        // that stored value has not moved the reminder shows again
                                        // next round.
                                        if (EldeTro.dt.Now() > _dtLastSysTblReplReminder.AddDays(_iSysTblReplInterval))
                                        {
                                            _Frm.DisplayReminder(eRemindType.SysTblRepl);
                                            _dtLastSysTblReplReminder = _mdb.GetdtParam("dtLastSysTblReplReminder");
                                        }
                                    }
                                }
                                if (!(_bStop))
                                {
                                    // Checked every _iSysMsgReminderInterval hours. While
                                    // MinSysMessagesId(0) is positive the reminder shows each
                                    // round and the timestamp is left alone; once it is not, the
                                    // timestamp is set to now and persisted.
                                    if (EldeTro.dt.Now() > _dtLastSysMsgReminder.AddHours(_iSysMsgReminderInterval))
                                    {
                                        if (_mdb.MinSysMessagesId(0) > 0)
                                        {
                                            _Frm.DisplayReminder(eRemindType.SysMessages);
                                        }
                                        else
                                        {
                                            _dtLastSysMsgReminder = EldeTro.dt.Now();
                                            _mdb.SetParam("dtLastSysMsgReminder", _dtLastSysMsgReminder);
                                        }
                                    }
                                }
                                if (!(_bStop))
                                {
                                    // The timestamp is reset to 08:00 today whether or not
                                    // greetings exist. E.g. with an interval of 1 day, a check at
                                    // 14:30 stores 08:00 today, so the next check comes after
                                    // 08:00 tomorrow. The string is parsed with the current
                                    // culture's short date format.
                                    if (EldeTro.dt.Now() > _dtLastSendMailReminder.AddDays(_iSendMailReminderInterval))
                                    {
                                        if (_mdb.HasGreetings(_Settings.Token.bHeadOfficeStation, _Settings.Token.iItemId, dt.Now()))
                                        {
                                            _Frm.DisplayReminder(eRemindType.SendMails);
                                        }
                                        _dtLastSendMailReminder = Convert.ToDateTime(EldeTro.dt.Now().ToShortDateString() + " 08:00");
                                        _mdb.SetParam("dtLastSendMailReminder", _dtLastSendMailReminder);
                                    }
                                }
                                if (!(_bStop))
                                {
                                    if (_Settings.bSendGreetingMails)
                                    {
                                        try
                                        {
                                            // Seconds left until the next mail, clamped at zero;
                                            // e.g. an interval of 61 with 20 seconds elapsed shows
                                            // 41, and the monitor is refreshed every round.
                                            TimeSpan tsSpan = EldeTro.dt.Now() - _dtLastMailSend;
                                            int iMailSendTimer = _iSendMailInterval - (int)tsSpan.TotalSeconds;
                                            if (iMailSendTimer < 0)
                                            {
                                                iMailSendTimer = 0;
                                            }
                                            try
                                            {
                                                _Frm.DisplaySendMailMonitor(_mdb.Translate("SendMails", _Settings.Token.eLang), "", iMailSendTimer.ToString(), EldeTro.eMailType_t.Welcome);
                                                _bDisplaySendMailMonitorIsOpen = true;
                                            }
                                            catch (Exception Ex) { CLogger.LogErr("Send Mails 2", Ex); }
                                            if (EldeTro.dt.Now() > (_dtLastMailSend.AddSeconds(_iSendMailInterval)))
                                            {
                                                // Marks the system as clicked before each send. When
                                                // SendOneMail returns false the monitor is cleared;
                                                // the send time is updated after every attempt
                                                // either way.
                                                _Settings.Token.MarkSystemClicked();
                                                if (!_Mailing.SendOneMail(_Frm))
                                                {
                                                    _Frm.DisplaySendMailMonitor("", "", "", EldeTro.eMailType_t.Welcome);
                                                    _bDisplaySendMailMonitorIsOpen = false;
                                                }
                                                _dtLastMailSend = EldeTro.dt.Now();
                                            }
                                        }
                                        catch (Exception Ex) { CLogger.LogErr("Send Mails 1", Ex); }
                                    }
                                    else
                                    {
                                        // Mail sending is off, so the monitor is cleared once if
                                        // it was left open.
                                        if (_bDisplaySendMailMonitorIsOpen)
                                        {
                                            _Frm.DisplaySendMailMonitor("", "", "", EldeTro.eMailType_t.Welcome);
                                            _bDisplaySendMailMonitorIsOpen = false;
                                        }
                                    }
                                }
                                if (!_bStop)
                                {
                                    try
                                    {
                                        TimeSpan tsSpan = EldeTro.dt.Now() - _dtLastSMSSend;
                                        int iSMSSendTimer = _iSendSmsInterval - tsSpan.Seconds;
                                        try
                                        {
                                            // Every _iSendSmsInterval seconds (fixed at 300),
                                            // activity SMS and then welcome SMS are sent when
                                            // their flags are set. The send time advances even
                                            // when neither flag is set.
                                            if (EldeTro.dt.Now() > (_dtLastSMSSend.AddSeconds(_iSendSmsInterval)))
                                            {
                                                bool bIsDomestic = true;
                                                if (_bDoSMSAuto)
                                                {
                                                    // Created on first use and shared by both SMS kinds
                                                    // for the rest of the loop.
                                                    if (_Greetings == null)
                                                    {
                                                        _Greetings = new CGreetings(null, _mdb, _Settings);
                                                    }
                                                    _Greetings.SendSMS(CLocalMdb.eSendSmsEMailType_t.ActivityOnly, bIsDomestic);
                                                }
                                                if (_bDoWelcomeSMSAuto)
                                                {
                                                    if (_Greetings == null)
                                                    {
                                                        _Greetings = new CGreetings(null, _mdb, _Settings);
                                                    }
                                                    _Greetings.SendSMS(CLocalMdb.eSendSmsEMailType_t.WelcomeOnly, bIsDomestic);
                                                }
                                                _dtLastSMSSend = EldeTro.dt.Now();
                                            }
                                        }
                                        catch (Exception Ex) { CLogger.LogErr("Send Mails 2", Ex); }
                                    }
                                    catch (Exception Ex) { CLogger.LogErr("Send Sms 1", Ex); }
                                }
                                if (_Settings.eAppMode == EldeTro.AppMode.OffLine)
                                {
                                    // Offline and not forced offline: every _iSpyInterval days, if
                                    // the agent service is online, the data from _mdb.Spy goes to
                                    // Agent.Spy. The time is persisted only when that returns
                                    // true, so a failed call is retried next round.
                                    bool bForceOffLine = (_mdb.GetParam("bForceOffLine") == true.ToString());
                                    if (!(_bStop) && (!bForceOffLine) && EldeTro.dt.Now() > _dtLastSpy.AddDays(_iSpyInterval))
                                    {
                                        if (_Settings.Agent.bServiceOnLine)
                                        {
                                            if (_Settings.Agent.Spy(_mdb.Spy(_Settings.Token.iItemId)))
                                            {
                                                _dtLastSpy = EldeTro.dt.Now();
                                                _mdb.SetParam("dtLastSpy", _dtLastSpy);
                                            }
                                        }
                                    }
                                }
                                if (!(_bStop))
                                {
                                    // Once a minute, notices due within the next minute are
                                    // fetched and each row goes to the form with its item, notice,
                                    // text (time line, then text), order, order type and client. A
                                    // null data set skips the loop.
                                    if (EldeTro.dt.Now() > dtLastJumpingNoticeLoop.AddMinutes(1))
                                    {
                                        if (_mdb.bHasJumpingNotice(_Settings.Token.bHeadOfficeStation, _Settings.Token.iItemId, EldeTro.dt.Now().AddMinutes(1)))
                                        {
                                            DataSet dsJumpingNotices = _mdb.dsJumpingNotice(_Settings.Token.bHeadOfficeStation, _Settings.Token.iItemId, EldeTro.dt.Now().AddMinutes(1));
                                            for (int i = 0; dsJumpingNotices != null && i < dsJumpingNotices.Tables[0].Rows.Count; i++)
                                            {
                                                _Frm.DisplayJumpingNotice(Convert.ToInt16(dsJumpingNotices.Tables[0].Rows[i]["iItemId"].ToString()),
                                                                            Convert.ToInt32(dsJumpingNotices.Tables[0].Rows[i]["iNoticeId"].ToString()),
                                                                            dsJumpingNotices.Tables[0].Rows[i]["sTime"].ToString() + "\n" + dsJumpingNotices.Tables[0].Rows[i]["sText"].ToString(),
                                                                            Convert.ToInt32(dsJumpingNotices.Tables[0].Rows[i]["iOrderId"]),
                                                                            (EldeTro.eOrderLineType_t)Convert.ToInt32(dsJumpingNotices.Tables[0].Rows[i]["iOrderType"]),
                                                                            Convert.ToInt32(dsJumpingNotices.Tables[0].Rows[i]["iClientId"]));
                                            }
                                        }
                                        dtLastJumpingNoticeLoop = EldeTro.dt.Now();
                                        System.Windows.Forms.Form frmActive = null;
                                        // Any exception reading the active child is treated as no
                                        // active child.
                                        try { frmActive = _Frm.ActiveMdiChild; }
                                        catch { }
                                        if (frmActive != null)
                                        {
                                            // When the active child is named "Restaurant", it is
                                            // refreshed with a null event argument each time the
                                            // notice check runs.
                                            if (frmActive.Name == "Restaurant")
                                            {
                                                _Frm.OnReplBroughtData(null);
                                            }
                                        }
                                    }
                                }
                                if (!(_bStop))
                                {
                                    // Runs at most once a minute, and only for stations that need
                                    // no suspension. dtTime is now with the seconds dropped by the
                                    // short time format, rebuilt through a culture-dependent
                                    // parse.
                                    if (!_Settings.Token.bNeedSuspendStation && EldeTro.dt.Now() > dtLastDayUseCheck.AddMinutes(1))
                                    {
                                        bool bNeedRecalcEverything = false;
                                        bool bAutoDayUseExtentCheckout = (_mdb.GetParam("bDayUse_Auto_Extent_CheckOut") == true.ToString());
                                        DateTime dtTime = Convert.ToDateTime(EldeTro.dt.Now().ToShortDateString() + " " + EldeTro.dt.Now().ToShortTimeString());
                                        if (bAutoDayUseExtentCheckout)
                                        {
                                            bNeedRecalcEverything = CLocalMdb.DayUse_Extent_CheckOut(_Settings.Token, _mdb, dtTime);
                                        }
                                        // After a checkout that needs a full recalculation, the
                                        // next check is pushed back. E.g. a run at 10:00 sets
                                        // 10:05, so the next run comes after 10:06.
                                        if (bNeedRecalcEverything)
                                        {
                                            dtLastDayUseCheck = EldeTro.dt.Now().AddMinutes(5);
                                        }
                                        else
                                        {
                                            dtLastDayUseCheck = EldeTro.dt.Now();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Runs every pass, outside the job-round gate: state 1 when the station is
                    // suspended with the airport board open, otherwise 2. The label is redrawn
                    // only when the state changes.
                    short iDisplayState = 0;
                    if (_Settings.Token.bNeedSuspendStation && _Settings.Token.bAirPortBoardOpen)
                    {
                        iDisplayState = 1;
                    }
                    else
                    {
                        iDisplayState = 2;
                    }
                    if (_biLastDisplay_lblRelpStop != iDisplayState)
                    {
                        _Frm.Display_lblRelpStop();
                        _biLastDisplay_lblRelpStop = iDisplayState;
                    }
                    // On passes where the counter is a multiple of 5, and only for the two listed
                    // item ids, the form shows when the next replication falls due.
                    if ((iSchedLoop_Counter % 5) == 0)
                    {
                        if (_Settings.Token.iItemId == 6750 || _Settings.Token.iItemId == 1000002)
                        {
                            _Frm.Display_SchedularLoop(_dtLastReplLocalTime.AddSeconds(_iReplInterval));
                        }
                    }
                    }
                    catch (Exception Ex)
                    {
                        CLogger.LogErr("CScheduler.RunLoop", Ex);
                    }
                }
            }
            catch (Exception Ex)
            {
                CLogger.LogErr("CScheduler.RunLoop", Ex);
            }
        }
        /// <summary>
        /// Loads each interval and last-run time from parameters. When an interval fails to
        /// convert, its default is used and written back. The outer catch swallows any other error,
        /// leaving the unloaded fields at zero or DateTime.MinValue, which the zero check at the
        /// end then repairs.
        /// </summary>
        private void InitVariables()
        {
            try
            {
                _dtLastSendMailReminder = _mdb.GetdtParam("dtLastSendMailReminder");
                _dtLastSysTblReplReminder = _mdb.GetdtParam("dtLastSysTblReplReminder");
                _dtLastSysMsgReminder = _mdb.GetdtParam("dtLastSysMsgReminder");
                try
                {
                    _iSysTblReplInterval = Convert.ToInt32(_mdb.GetParam("SysTblReplInterval_Days"));
                }
                catch
                {
                    _iSysTblReplInterval = 7;
                    _mdb.SetParam("SysTblReplInterval_Days", _iSysTblReplInterval.ToString());
                }
                try
                {
                    _iSendMailReminderInterval = Convert.ToInt32(_mdb.GetParam("SendMailReminderInterval_Days"));
                }
                catch
                {
                    _iSendMailReminderInterval = 1;
                    _mdb.SetParam("SendMailReminderInterval_Days", _iSendMailReminderInterval.ToString());
                }
                try
                {
                    _iSysMsgReminderInterval = Convert.ToInt32(_mdb.GetParam("SysMsgReminderInterval_Hours"));
                }
                catch
                {
                    _iSysMsgReminderInterval = 1;
                    _mdb.SetParam("SysMsgReminderInterval_Hours", _iSysMsgReminderInterval.ToString());
                }
                try
                {
                    _iLoopInterval = Convert.ToInt32(_mdb.GetParam("_iSchedulerLoopInterval_Minute"));
                }
                catch
                {
                    _iLoopInterval = 1;
                    _mdb.SetParam("_iSchedulerLoopInterval_Minute", _iLoopInterval.ToString());
                }
                try
                {
                    _iReplInterval = Convert.ToInt32(_mdb.GetParam("iAgentLoopInterval"));
                }
                catch
                {
                    _iReplInterval = 300;
                    _mdb.SetParam("iAgentLoopInterval", _iReplInterval.ToString());
                }
                // Out-of-range values become 300; e.g. 10 gives 300, 60 is kept and 900 gives 300.
                if (_iReplInterval < 15)
                {
                    _iReplInterval = 300;
                }
                if (_iReplInterval > 300)
                {
                    _iReplInterval = 300;
                }
                _dtLastRepl = _mdb.GetdtParam("dtLastRepl");
                // The attempt time is reset on every start, so a previous run's attempt does not
                // hold back the first replication.
                _mdb.SetParam("dtTryLastRepl", Convert.ToDateTime("2001-01-01"));
                _dtTryLastRepl = _mdb.GetdtParam("dtTryLastRepl");
                _dtLastReplLocalTime = _mdb.GetdtParam(_Settings.Token.iLoginItemId, "dtLastReplLocalTime");
                try
                {
                    _iSendMailInterval = Convert.ToInt32(_mdb.GetParam("iSendMailInterval"));
                }
                catch
                {
                    _iSendMailInterval = 61;
                    _mdb.SetParam("iSendMailInterval", _iSendMailInterval.ToString());
                }
                // Not read from parameters; SMS always use 300 seconds.
                _iSendSmsInterval = 300;
                // Both send times start 5 seconds ahead, so the first mail waits at least the mail
                // interval plus 5 seconds after start, and the first SMS 305 seconds.
                _dtLastMailSend = EldeTro.dt.Now().AddSeconds(5);
                _dtLastSMSSend = EldeTro.dt.Now().AddSeconds(5);
                try
                {
                    _dtLastSpy = _mdb.GetdtParam("dtLastSpy");
                }
                catch
                {
                    _dtLastSpy = Convert.ToDateTime("01/01/01");
                    _mdb.SetParam("dtLastSpy", _dtLastSpy);
                }
                try
                {
                    _iSpyInterval = Convert.ToInt32(_mdb.GetParam("iSpyInterval"));
                }
                catch
                {
                    _iSpyInterval = 2;
                    _mdb.SetParam("iSpyInterval", _iSpyInterval.ToString());
                }
                try
                {
                    _bUserMustLogin = (_mdb.GetParam(_Settings.Token.iRealParentItemId, "bUserMustLogin") == true.ToString());
                }
                catch
                {
                }
            }
            catch
            {
            }
            // If any of these intervals is zero, whether stored as 0 or left unset because loading
            // stopped early, all timing falls back to one set of defaults, which is then
            // persisted. Here replication uses 61 and mail 20, unlike the single-value defaults of
            // 300 and 61. The system-message reminder time is not reset.
            if (_iSysTblReplInterval == 0
                ||
                _iSendMailReminderInterval == 0
                ||
                _iSysMsgReminderInterval == 0
                ||
                _iLoopInterval == 0
                ||
                _iSpyInterval == 0)
            {
                _dtLastSpy = _dtLastSysTblReplReminder = _dtLastSendMailReminder = _dtLastReplLocalTime = _dtLastRepl = Convert.ToDateTime("01/01/01");
                _iSysTblReplInterval = 7;
                _iSendMailReminderInterval = 1;
                _iSysMsgReminderInterval = 1;
                _iLoopInterval = 1;
                _iReplInterval = 61;
                _iSendMailInterval = 20;
                _iSendSmsInterval = 300;
                _iSpyInterval = 7;
                _mdb.SetParam("SysTblReplInterval_Days", this._iSysTblReplInterval.ToString());
                _mdb.SetParam("SendMailReminderInterval_Days", this._iSendMailReminderInterval.ToString());
                _mdb.SetParam("SysMsgReminderInterval_Hours", this._iSysMsgReminderInterval.ToString());
                _mdb.SetParam("_iSchedulerLoopInterval_Minute", this._iLoopInterval.ToString());
                _mdb.SetParam("iAgentLoopInterval", this._iReplInterval.ToString());
                _mdb.SetParam("iSendMailInterval", this._iSendMailInterval.ToString());
                _mdb.SetParam("iSpyInterval", this._iSpyInterval.ToString());
                _mdb.SetParam("dtLastSpy", _dtLastSpy);
            }
        }
        #endregion ------------------------------------------
    }
}
