/*
 * Handles value changes for the dropdowns of an activity-timing grid rendered in a hosted web
 * page, where each control id has the form "name;rowIndex". ddl_Change reads values from the
 * page's elements, writes them into the BCActivityLine rows of _lstActivities, and rebuilds
 * dependent dropdowns through the page script functions DdlClear and AddOption. Cases chain into
 * each other by calling ddl_Change again with a new id: ddlTmStart, ddldtDate and ddliQty end in
 * ddlTmEnd, and ddliActivityId leads to ddliQty. ddlTmEnd is where a row is actually stored and
 * the vacancy check redraws the board. Most branches differ between the ByRoom view and the other
 * view types held in _eActvBooard_ViewType.
 */
using System;
using System.Data;
using System.Web;
using System.Windows.Forms;
using EldeTro;
using GalvaRix;
using EZdb;


namespace GarbeZa.Forms
{
    public partial class ActivityTiming
    {
        /// <summary>
        /// Single dispatcher for every dropdown on the page; sId carries the control name and, for
        /// row controls, the row index, and the same ids are rebuilt here when one case triggers
        /// another.
        /// </summary>
        public void ddl_Change(string sId)
        {
            HtmlElement ddl;
            string[] ss;
            // Splits the id on ';', so "ddlTmEnd;3" gives s[0] = "ddlTmEnd", which selects the
            // case, and s[1] = "3", the row index used to find the row's sibling controls.
            string[] s = sId.Split(Convert.ToChar(";"));
            // -1 marks "no start value read"; the ddlTmStart case stops when the value stays at
            // -1.
            int iSelectedValue = -1;
            int i;
            int iRow;
            short x;
            short y;
            int iEndValue;
            short t;
            DateTime dtStart;
            DateTime dtEnd;
            int iHour;
            int iMinute;
            bool bEnable;
            bool bVacancy;
            int iWorkingHours;
            int iMins;
            short iMaxQty;
            DateTime dtDate;

            switch (s[0])
            {
                // Update needs no work here; rows are already written into _lstActivities as each
                // control changes.
                case "btUpdate":
                    break;

                case "btCancel":
                    DialogResult = DialogResult.Cancel;
                    break;

                // Reloads the worker list from the current iGroupSched_TreatType field; s[1] is
                // not used for this id.
                case "GroupSched_TreatType":
                    long iTreatType = 0;
                    iTreatType = iGroupSched_TreatType;
                    GroupSched_LoadWorkers(iTreatType);
                    break;

                // In ByRoom the worker dropdown holds one worker id. In the other views it holds
                // an "itemId;activityId" pair.
                case "ddliWorkerId":
                    iRow = Convert.ToInt32(s[1]);

                    ddl = webBrowser1.Document.GetElementById("ddliWorkerId;" + iRow.ToString());

                    if (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom)
                    {
                        t = 0;
                        // A value that is empty or not numeric leaves the worker id at 0.
                        try { t = Convert.ToInt16(ddl.GetAttribute("value")); }
                        catch { }
                        _lstActivities.lst[iRow].iWorkerId = t;
                    }
                    else
                    {
                        x = 0;
                        y = 0;
                        // The first part goes to iActivityItemId and the second to iActivityId, so
                        // "12;5" gives item 12 and activity 5; a missing or bad part stays 0.
                        string[] sWV = ddl.GetAttribute("value").Split(Convert.ToChar(";"));
                        try { y = Convert.ToInt16(sWV[0]); }
                        catch { }
                        try { x = Convert.ToInt16(sWV[1]); }
                        catch { }
                        _lstActivities.lst[iRow].iActivityId = x;
                        _lstActivities.lst[iRow].iActivityItemId = y;
                    }
                    break;

                case "ddlTreatId":
                    // The whole case runs inside one try block, so a missing element, a bad number
                    // or a row outside the list ends it quietly with no further updates.
                    try
                    {
                        iRow = Convert.ToInt32(s[1]);
                        BCActivityLine activityLine = _lstActivities.lst[iRow];
                        ddl = webBrowser1.Document.GetElementById("ddlTreatId;" + iRow.ToString());
                        activityLine.iTreatId = Convert.ToInt32(ddl.GetAttribute("value"));
                        if (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom)
                        {
                            // In ByRoom a changed treatment means the row's worker list must be
                            // rebuilt; the "NeedFill" name is set before the element is handed to
                            // ddl_Click.
                            ddl = webBrowser1.Document.GetElementById("ddliWorkerId;" + iRow.ToString());
                            ddl.SetAttribute("name", "NeedFill");
                            ddl_Click(ddl.Id);
                        }
                        // In the attendant view, ddlTmEnd is rerun so the new treatment is stored
                        // together with the row's times and vacancy is checked again.
                        if (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByAttendant)
                            ddl_Change("ddlTmEnd;" + s[1]);
                    }
                    catch { }
                    break;

                // A new date replaces _dtDate and reloads the whole board for that day's working
                // hours. Choosing the current date skips the reload.
                case "ddldtDate":
                    iRow = Convert.ToInt32(s[1]);
                    ddl = webBrowser1.Document.GetElementById(sId);
                    DateTime dtToUse;
                    try
                    {
                        dtToUse = Convert.ToDateTime(ddl.GetAttribute("value"));
                        if (dtToUse != _dtDate)
                        {
                            _dtDate = dtToUse;
                            dtStart = dtToUse;
                            // Round-tripping through ToShortDateString drops the time part, so the
                            // working-hour offsets below count from midnight.
                            dtStart = Convert.ToDateTime(dtStart.ToShortDateString());
                            dtStart = dtStart.AddHours(_iWorkingHoursStart);
                            // With _iWorkingHoursStart 8 and _iWorkingHoursEnd 20, the board spans
                            // 08:00 to 20:00 of the chosen day.
                            dtEnd = dtStart.AddHours(_iWorkingHoursEnd - _iWorkingHoursStart);
                            LoadEmptyBoard(dtStart, dtEnd);
                            LoadSchedualedActivities(dtStart, dtEnd);
                        }
                    }
                    catch { }
                    // Runs even when the date could not be parsed, so the row is always saved
                    // again through ddlTmEnd.
                    ddl_Change("ddlTmEnd;" + iRow.ToString());
                    break;

                // Rebuilds the row's end-time list from the chosen start, picks a default end,
                // then saves the row through ddlTmEnd.
                case "ddlTmStart":
                    iRow = Convert.ToInt32(s[1]);
                    ddl = webBrowser1.Document.GetElementById("ddlTmStart;" + iRow.ToString());
                    try { iSelectedValue = Convert.ToInt32(ddl.GetAttribute("value")); }
                    catch { }
                    if (iSelectedValue == -1) break;
                    ddl = webBrowser1.Document.GetElementById("ddlTmEnd;" + iRow.ToString());

                    // Must be read before DdlClear, because clearing the end dropdown wipes its
                    // value; an empty end means the row had no end chosen yet.
                    bEnable = (ddl.GetAttribute("value") == "");

                    webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                    webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, _mdb.Translate("select", _Token.eLang), (0).ToString() });
                    // The first end option is one interval after the start. Options continue up to
                    // and including the end of the working day.
                    DateTime dt2 = dtHoutMinutes(iSelectedValue + _iActvInterval);
                    for (; dt2 <= _dtDate.AddHours(_iWorkingHoursEnd); dt2 = dt2.AddMinutes(_iActvInterval))
                    {
                        string s2 = "";
                        TimeSpan duration = dt2 - dtHoutMinutes(iSelectedValue);

                        // Labels show the length: under an hour gives "(45 minutes)", whole hours
                        // give "(1 hour)", and mixed lengths give "(1:30 )" with minutes not
                        // zero-padded.
                        if (duration.Hours == 0)
                            s2 = "(" + duration.Minutes + " " + _sTranslation_Minutes + ")";
                        else if (duration.Minutes == 0)
                            s2 = "(" + duration.Hours + " " + _sTranslation_Hour + ")";
                        else
                            s2 = "(" + duration.Hours + ":" + duration.Minutes + " )";

                        // Text is hour plus a two-digit minute, such as "9:05", followed by the
                        // length label. The option value comes from iHourMinetes for that hour and
                        // minute.
                        webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, (dt2.Hour + ":" + ((dt2.Minute.ToString().Length == 2) ? dt2.Minute.ToString() : ("0" + dt2.Minute.ToString())) + " " + s2), (iHourMinetes(dt2.Hour, dt2.Minute)).ToString() });
                    }

                    // Picks the default length to add to the start: _iPrevDuration for a row with
                    // no end yet, otherwise the length already stored for this row.
                    iWorkingHours = _iActvInterval;
                    if (bEnable)
                    {
                        iWorkingHours = _iPrevDuration;
                    }
                    else
                    {
                        try
                        {
                            TimeSpan ts = _lstActivities.lst[iRow].dtEnd - _lstActivities.lst[iRow].dtStart;
                            // A stored line shorter than one minute, or with equal start and end,
                            // falls back to one interval.
                            if (ts.Hours < 1 && ts.Minutes < 1)
                                iWorkingHours = _iActvInterval;
                            else
                                iWorkingHours = (ts.Hours * 60) + ts.Minutes;
                        }
                        catch
                        {
                            // Reached when reading the stored line throws, such as a row not yet
                            // in the list. The length is then taken from the previous row's start
                            // and end dropdowns, and row 0 keeps one interval.
                            try
                            {
                                if (iRow > 0)
                                {
                                    int iTmStart = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlTmStart;" + (iRow - 1)).GetAttribute("value"));
                                    int iTmEnd = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlTmEnd;" + (iRow - 1)).GetAttribute("value"));
                                    iHour = 0;
                                    iMinute = 0;
                                    SetHourMinutes(iTmStart, ref iHour, ref iMinute);
                                    DateTime dt = _dtDate.AddHours(iHour);
                                    DateTime dtTmpStart = dt.AddMinutes(iMinute);
                                    // The end value minus the start value is turned into hours and
                                    // minutes and added to the previous row's start, so the
                                    // difference in minutes becomes this row's default length.
                                    SetHourMinutes(iTmEnd - iTmStart, ref iHour, ref iMinute);
                                    dt = dtTmpStart.AddHours(iHour);
                                    TimeSpan dif = dt.AddMinutes(iMinute) - dtTmpStart;
                                    iWorkingHours = (dif.Hours * 60) + dif.Minutes;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Keeps the end strictly after the start, so a zero length becomes one
                    // interval.
                    if (iWorkingHours == 0) iWorkingHours += _iActvInterval;
                    // The end value is the start value plus the length in minutes. Firing the end
                    // control's id then stores the row.
                    ddl.SetAttribute("value", (iSelectedValue + iWorkingHours).ToString());
                    ddl_Change(ddl.Id);
                    break;

                // Collects the row's quantity, date, start and end from the page, writes them into
                // the row's line, runs the vacancy check and redraws the board.
                case "ddlTmEnd":
                    iRow = Convert.ToInt32(s[1]);
                    iMaxQty = 0;
                    ddl = webBrowser1.Document.GetElementById("ddliQty;" + iRow.ToString());
                    // A quantity that cannot be read is forced to 1, both on the page and in the
                    // value that is saved.
                    try { iMaxQty = Convert.ToInt16(ddl.GetAttribute("value")); }
                    catch { ddl.SetAttribute("value", "1"); iMaxQty = 1; }

                    dtDate = _dtDate;

                    ddl = webBrowser1.Document.GetElementById("ddldtDate;" + iRow.ToString());
                    // With no date chosen the row is not saved at all.
                    if (ddl.GetAttribute("value") == "") break;
                    dtDate = Convert.ToDateTime(ddl.GetAttribute("value"));

                    ddl = webBrowser1.Document.GetElementById("ddlTmStart;" + iRow.ToString());
                    // An unreadable start counts as 0. An unreadable end becomes the start plus
                    // one interval.
                    try { iSelectedValue = Convert.ToInt32(ddl.GetAttribute("value")); }
                    catch { iSelectedValue = 0; }

                    ddl = webBrowser1.Document.GetElementById("ddlTmEnd;" + iRow.ToString());
                    try { iEndValue = Convert.ToInt32(ddl.GetAttribute("value")); }
                    catch { iEndValue = iSelectedValue + _iActvInterval; }

                    iHour = 0;
                    iMinute = 0;
                    // SetHourMinutes fills iHour and iMinute from each value, and they are added
                    // to the row's date to give real start and end times.
                    SetHourMinutes(iSelectedValue, ref iHour, ref iMinute);
                    dt2 = dtDate.AddHours(iHour);
                    dtStart = dt2.AddMinutes(iMinute);
                    SetHourMinutes(iEndValue, ref iHour, ref iMinute);
                    dt2 = dtDate.AddHours(iHour);
                    dtEnd = dt2.AddMinutes(iMinute);
                    // An end earlier than the start is taken as the next day: start 22:00 and end
                    // 01:00 give an end of 01:00 on the following day.
                    if (dtEnd < dtStart) dtEnd = dtEnd.AddDays(1);

                    BCActivityLine lineToSave;
                    // Rows are added one at a time, so here iRow equals Count. The new line copies
                    // its times, ids and interval from row iRow - 1, and the assignment to
                    // lst[iRow] further down relies on it landing at that index.
                    if (iRow >= _lstActivities.lst.Count)
                    {
                        CActivityLine lMinus1 = new CActivityLine(_DBInterface);
                        BCActivityLine lsource = _lstActivities.lst[iRow - 1];
                        lMinus1.dtStart = lsource.dtStart;
                        lMinus1.dtEnd = lsource.dtEnd;
                        lMinus1.iAddsLineId = lsource.iAddsLineId;
                        lMinus1.iItemId = lsource.iItemId;
                        lMinus1.iExtraId = lsource.iExtraId;
                        lMinus1.iActvInterval = lsource.iActvInterval;
                        _lstActivities.lst.Add(lMinus1);
                        lineToSave = lMinus1;
                    }
                    else
                        lineToSave = _lstActivities.lst[iRow];
                    // The item id always comes from the list itself, overriding whatever the
                    // copied or existing line held.
                    lineToSave.iItemId = _lstActivities.iItemId;

                    ddl = webBrowser1.Document.GetElementById("ddliActivityId;" + iRow.ToString());
                    // The two row dropdowns swap roles by view. In ByRoom, the activity dropdown
                    // holds the "itemId;activityId" pair. In other views it holds the worker id,
                    // and the worker dropdown holds the pair.
                    if (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom)
                    {
                        ss = ddl.GetAttribute("value").Split(Convert.ToChar(";"));
                        try
                        {
                            lineToSave.iActivityItemId = Convert.ToInt16(ss[0]);
                            lineToSave.iActivityId = Convert.ToInt16(ss[1]);
                        }
                        catch { lineToSave.iActivityId = lineToSave.iActivityItemId = (short)0; }
                    }
                    else
                    {
                        // Unlike the pair below, this worker parse has no fallback. A non-numeric
                        // value throws out of this case before the row is stored.
                        lineToSave.iWorkerId = Convert.ToInt16(ddl.GetAttribute("value"));
                        ddl = webBrowser1.Document.GetElementById("ddliWorkerId;" + iRow.ToString());
                        ss = ddl.GetAttribute("value").Split(Convert.ToChar(";"));
                        try { lineToSave.iActivityItemId = Convert.ToInt16(ss[0]); lineToSave.iActivityId = Convert.ToInt16(ss[1]); }
                        catch { lineToSave.iActivityId = lineToSave.iActivityItemId = (short)0; }
                    }

                    lineToSave.iAddsLineId = _lstActivities.iAddsLineId;
                    // The row index is kept in the line so it lines up with the grid row, and the
                    // quantity read above is written here.
                    lineToSave.iIndex = Convert.ToInt16(iRow);
                    lineToSave.iQty = iMaxQty;
                    lineToSave.dtStart = dtStart;
                    lineToSave.dtEnd = dtEnd;
                    lineToSave.iActvInterval = _iActvInterval;
                    _lstActivities.lst[iRow] = lineToSave;

                    ddl = webBrowser1.Document.GetElementById("lblRemark");
                    // bVacancy reports through iMins which message to show. A value of 2 shows the
                    // translated "No Vacancy" text, and any other value shows message 261 from
                    // _mdb.Msg.
                    bVacancy = _lstActivities.bVacancy(out iMins);
                    if (!bVacancy)
                    {
                        _bStatus = false;
                        if (iMins == 2)
                            ddl.InnerHtml = _mdb.Translate("No Vacancy", _Token.eLang);
                        else
                            ddl.InnerHtml = _mdb.Msg(261, _Token.eLang);
                    }
                    else
                    {
                        _bStatus = true;
                        ddl.InnerHtml = "";
                        // On success the board is cleared and rebuilt from the worker schedules
                        // plus every line, so an edited row does not leave its old marking behind.
                        ClearBoard();
                        MarkWorkerSchedOnBoard();
                        foreach (BCActivityLine line in _lstActivities.lst)
                            MarkActivityOnBoard(line);
                    }

                    // Rebuilds the worker dropdown only when its value parses as a positive
                    // number, and puts the old value back after ddl_Click. In the non-ByRoom views
                    // that dropdown holds an "a;b" pair, so the parse fails and no rebuild
                    // happens.
                    ddl = webBrowser1.Document.GetElementById("ddliWorkerId;" + iRow.ToString());
                    ddl.SetAttribute("name", "NeedFill");
                    t = 0;
                    try { t = Convert.ToInt16(ddl.GetAttribute("value")); }
                    catch { }
                    if (t > 0)
                    {
                        ddl_Click(ddl.Id);
                        ddl.SetAttribute("value", t.ToString());
                    }
                    // Leaves _bStatus equal to the vacancy result, whichever branch ran.
                    _bStatus = bVacancy;

                    break;

                // Stores the chosen activity (ByRoom) or worker (other views) in the row, rebuilds
                // the row's treatment, worker and quantity dropdowns, then continues to ddliQty
                // when something was chosen.
                case "ddliActivityId":
                    iRow = Convert.ToInt32(s[1]);
                    ddl = webBrowser1.Document.GetElementById("ddliActivityId;" + iRow.ToString());
                    x = 0;
                    y = 0;
                    t = 0;
                    iMaxQty = 1;
                    string sQ;
                    short iActivityType = 0;
                    short iDeptId = 0;
                    if (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom)
                    {
                        try
                        {
                            ss = ddl.GetAttribute("value").Split(Convert.ToChar(";"));
                            y = Convert.ToInt16(ss[0]);
                            x = Convert.ToInt16(ss[1]);
                        }
                        catch { }

                        // A row past the end of the list gets a new line copied from the previous
                        // row, with the chosen ids set. As in ddlTmEnd, this needs iRow to equal
                        // Count.
                        if (iRow >= _lstActivities.lst.Count)
                        {
                            BCActivityLine l = new CActivityLine(_DBInterface);
                            BCActivityLine lMinus1 = _lstActivities.lst[iRow - 1];
                            l.dtStart = lMinus1.dtStart;
                            l.dtEnd = lMinus1.dtEnd;
                            l.iAddsLineId = lMinus1.iAddsLineId;
                            l.iItemId = lMinus1.iItemId;
                            l.iExtraId = lMinus1.iExtraId;
                            l.iActvInterval = lMinus1.iActvInterval;
                            l.iActivityItemId = y;
                            l.iActivityId = x;
                            _lstActivities.lst.Add(l);
                        }
                        else
                        {
                            _lstActivities.lst[iRow].iActivityItemId = y;
                            _lstActivities.lst[iRow].iActivityId = x;
                        }

                        // The maximum quantity comes from the ActivitiesTypes row for this item
                        // and activity. With no activity chosen it falls back to _iAddsQty.
                        if (x > 0)
                        {
                            sQ = "select iQty from ActivitiesTypes where iItemId = @iItemId and iActivityId = @iActivityId";
                            sQ = sQ.Replace("@iItemId", y.ToString());
                            sQ = sQ.Replace("@iActivityId", x.ToString());
                            iMaxQty = Convert.ToInt16(_mdb.ExecuteIntScalar(sQ));
                        }
                        else
                            iMaxQty = Convert.ToInt16(_iAddsQty);
                    }
                    else
                    {
                        try { t = Convert.ToInt16(ddl.GetAttribute("value")); }
                        catch { t = 0; }
                        if (iRow >= _lstActivities.lst.Count)
                        {
                            BCActivityLine l = new CActivityLine(_DBInterface);
                            BCActivityLine lMinus1 = _lstActivities.lst[iRow - 1];
                            l.dtStart = lMinus1.dtStart;
                            l.dtEnd = lMinus1.dtEnd;
                            l.iAddsLineId = lMinus1.iAddsLineId;
                            l.iItemId = lMinus1.iItemId;
                            l.iExtraId = lMinus1.iExtraId;
                            l.iActvInterval = lMinus1.iActvInterval;
                            l.iActivityItemId = 0;
                            l.iActivityId = 0;
                            l.iWorkerId = t;
                            _lstActivities.lst.Add(l);
                        }
                        else
                            _lstActivities.lst[iRow].iWorkerId = t;
                        // In the attendant views the quantity list always offers up to 1.
                        iMaxQty = Convert.ToInt16(1);
                    }

                    iActivityType = 0;
                    iDeptId = 0;
                    if (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom)
                    {
                        ddl = webBrowser1.Document.GetElementById("ddlTreatId;" + iRow.ToString());
                        // An activity id of -1 is handled like a chosen activity. The type is
                        // looked up in _lstActivityTypes by (itemId, activityId), and its
                        // iActivityType flags and department are used for both dropdowns below.
                        if ((x > 0) || (x == -1))
                        {
                            int iSelected = 0;
                            try { iSelected = Convert.ToInt32(ddl.GetAttribute("value")); }
                            catch { }
                            CActivityTypeBase actt = (CActivityTypeBase)_lstActivityTypes[new COrderKey(y, x)];
                            iActivityType = actt.iActivityType;
                            iDeptId = actt.iDeptId;
                            // Flag bit 2 turns on the treatment list for the department while
                            // keeping the earlier choice. Without it the list is cleared and
                            // disabled.
                            if ((iActivityType & 2) > 0)
                            {
                                FillDdlTreats(ddl, y, iDeptId);
                                ddl.SetAttribute("value", iSelected.ToString());
                                ddl.SetAttribute("disabled", "");
                            }
                            else
                            {
                                webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                                ddl.SetAttribute("disabled", "disabled");
                            }
                        }
                        else
                        {
                            ddl = webBrowser1.Document.GetElementById("ddlTreatId;" + iRow.ToString());
                            webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                            ddl.SetAttribute("disabled", "disabled");
                        }
                    }
                    else
                    {
                        ddl = webBrowser1.Document.GetElementById("ddlTreatId;" + iRow.ToString());
                        int iSelectedTreat = 0;
                        try { iSelectedTreat = Convert.ToInt32(ddl.GetAttribute("value")); }
                        catch { }
                        // FillDdlTreats_PerAttendent fills the list for this item and worker and
                        // returns a value. That value is used only when nothing was selected
                        // before, so a previous choice of 0 with a return of 7 selects 7.
                        short iNewValue = FillDdlTreats_PerAttendent(ddl, _Item.iItemId, t);
                        if (iSelectedTreat == 0 && iNewValue > 0)
                            iSelectedTreat = iNewValue;
                        ddl.SetAttribute("value", iSelectedTreat.ToString());
                        // If the page does not keep the value, because it is not among the new
                        // options, the list is reset to 0 and stays as it was; otherwise the list
                        // is enabled.
                        if (ddl.GetAttribute("value") != iSelectedTreat.ToString())
                            ddl.SetAttribute("value", "0");
                        else
                            ddl.SetAttribute("disabled", "");
                    }

                    ddl = webBrowser1.Document.GetElementById("ddliWorkerId;" + iRow.ToString());
                    if (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom)
                    {
                        if ((x > 0) || (x == -1))
                        {
                            short iSelected = 0;
                            try { iSelected = Convert.ToInt16(ddl.GetAttribute("value")); }
                            catch { }
                            // Bits are tested in order 4, 8, 16, so the first one set decides the
                            // list: type 12 (4 and 8) lists vacant workers only. Each list starts
                            // with a "select" option of 0, adds only rows whose iVacancy is "1",
                            // and then tries to restore the earlier choice.
                            if ((iActivityType & 4) > 0)
                            {
                                BCActivityLine line = _lstActivities.lst[iRow];
                                DataSet ds = GetdsVacancyWorkers(_mdb, line.iActivityItemId, line.iAddsLineId, line.iIndex, line.iTreatId, line.dtStart, line.dtEnd);
                                webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                                webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, _mdb.Translate("select", _Token.eLang), (0).ToString() });
                                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                                    if (ds.Tables[0].Rows[i]["iVacancy"].ToString() == "1")
                                        webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, ds.Tables[0].Rows[i]["sName"].ToString(), ds.Tables[0].Rows[i]["iWorkerId"].ToString() });
                                ddl.SetAttribute("value", iSelected.ToString());
                                ddl.GetAttribute("value");
                                ddl.SetAttribute("disabled", "");
                            }
                            else if ((iActivityType & 8) > 0)
                            {
                                BCActivityLine line = _lstActivities.lst[iRow];
                                DataSet ds = GetdsVacancyResources(_mdb, line.iActivityItemId, line.iAddsLineId, line.iIndex, line.iActivityId, line.dtStart, line.dtEnd);
                                webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                                webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, _mdb.Translate("select", _Token.eLang), (0).ToString() });
                                // This loop also checks ds for null, so a resource query that
                                // returns nothing leaves just the "select" option. The option
                                // values come from the iWorkerId column.
                                for (i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
                                    if (ds.Tables[0].Rows[i]["iVacancy"].ToString() == "1")
                                        webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, ds.Tables[0].Rows[i]["sName"].ToString(), ds.Tables[0].Rows[i]["iWorkerId"].ToString() });
                                ddl.SetAttribute("value", iSelected.ToString());
                                ddl.GetAttribute("value");
                                ddl.SetAttribute("disabled", "");
                            }
                            else if ((iActivityType & 16) > 0)
                            {
                                BCActivityLine line = _lstActivities.lst[iRow];
                                DataSet ds = GetdsVacancyGuides(_mdb, line.iActivityItemId, line.iAddsLineId, line.iIndex, line.iTreatId, line.dtStart, line.dtEnd, line.iActivityItemId, line.iActivityId);
                                webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                                webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, _mdb.Translate("select", _Token.eLang), (0).ToString() });
                                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                                    if (ds.Tables[0].Rows[i]["iVacancy"].ToString() == "1")
                                        webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, ds.Tables[0].Rows[i]["sName"].ToString(), ds.Tables[0].Rows[i]["iWorkerId"].ToString() });
                                ddl.SetAttribute("value", iSelected.ToString());
                                ddl.GetAttribute("value");
                                ddl.SetAttribute("disabled", "");
                            }
                            else
                            {
                                webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                                ddl.SetAttribute("disabled", "disabled");
                            }
                        }
                        else
                        {
                            ddl = webBrowser1.Document.GetElementById("ddliWorkerId;" + iRow.ToString());
                            webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                            ddl.SetAttribute("disabled", "disabled");
                        }
                    }
                    else
                    {
                        // In the attendant views the worker dropdown lists vacant rooms as
                        // "iActivityItemId;iActivityId" pairs, with "0;0" for "select", and puts
                        // back the earlier pair.
                        ddl = webBrowser1.Document.GetElementById("ddliWorkerId;" + iRow.ToString());
                        if (t > 0)
                        {
                            short iTreatRoomId = 0;
                            short iOrgId = 0;
                            string sV = "";
                            try { sV = ddl.GetAttribute("value"); }
                            catch { }
                            ss = sV.Split(Convert.ToChar(";"));
                            // A missing or bad part in the earlier pair falls back to "0;0", which
                            // selects the placeholder.
                            try { iTreatRoomId = Convert.ToInt16(ss[0]); iOrgId = Convert.ToInt16(ss[1]); }
                            catch { iTreatRoomId = iOrgId = 0; }
                            BCActivityLine line = _lstActivities.lst[iRow];
                            DataSet ds = GetdsVacancyRooms(_mdb, line.iActivityItemId, line.iAddsLineId, line.iExtraId, line.iIndex, line.iTreatId, line.dtStart, line.dtEnd);
                            webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                            webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, _mdb.Translate("select", _Token.eLang), (0).ToString() + ";" + (0).ToString() });
                            for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                                if (ds.Tables[0].Rows[i]["iVacancy"].ToString() == "1")
                                    webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, ds.Tables[0].Rows[i]["sDesc"].ToString(), ds.Tables[0].Rows[i]["iActivityItemId"].ToString() + ";" + ds.Tables[0].Rows[i]["iActivityId"].ToString() });
                            ddl.SetAttribute("value", iTreatRoomId.ToString() + ";" + iOrgId.ToString());
                            ddl.GetAttribute("value");
                            ddl.SetAttribute("disabled", "");
                        }
                        else
                        {
                            ddl = webBrowser1.Document.GetElementById("ddliWorkerId;" + iRow.ToString());
                            webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                            ddl.SetAttribute("disabled", "disabled");
                        }
                    }

                    // Rebuilds the quantity list as 0 through iMaxQty and restores the earlier
                    // quantity. If the page then reports an empty value, as it does for 5 when
                    // iMaxQty is 3, it selects 1.
                    ddl = webBrowser1.Document.GetElementById("ddliQty;" + iRow.ToString());
                    try
                    {
                        iSelectedValue = Convert.ToInt32(ddl.GetAttribute("value"));
                    }
                    catch { iSelectedValue = 1; }
                    webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                    webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, (0).ToString(), (0).ToString() });
                    for (i = 1; i <= iMaxQty; i++)
                        webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, i.ToString(), i.ToString() });
                    ddl.SetAttribute("value", iSelectedValue.ToString());
                    if (ddl.GetAttribute("value") == "")
                        ddl.SetAttribute("value", "1");
                    // Stops when nothing was chosen: in ByRoom an activity id of 0 or below other
                    // than -1, and in other views a worker id of 0 or below. This avoids adding
                    // rows or saving an empty line.
                    if (
                        (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom && ((x <= 0) && (x != -1))) ||
                        (_eActvBooard_ViewType != RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom && (t <= 0))
                       ) break;
                    ddl_Change("ddliQty;" + iRow.ToString());

                    break;

                // Sums quantities over the consecutive rows that exist, adds one more row while
                // the total is below _iAddsQty, and finally resaves the changed row.
                case "ddliQty":
                    iRow = Convert.ToInt32(s[1]);
                    int iCurRow = 0;
                    int iLastRow = 0;
                    int iSum = 0;
                    bool canAdd = true;
                    ddl = webBrowser1.Document.GetElementById("ddliQty;0");
                    // Scans rows from 0 until an id lookup returns null. A row with quantity 0 or
                    // activity value "0;0" stops the scan and blocks adding, so rows 0 and 1 with
                    // quantities 1 and 2 give iSum 3 and iLastRow 1.
                    while (canAdd && (ddl != null))
                    {
                        ddl = webBrowser1.Document.GetElementById("ddliQty;" + (iCurRow).ToString());
                        if (ddl != null)
                        {
                            iLastRow = iCurRow;
                            i = 0;
                            try { i = Convert.ToInt32(ddl.GetAttribute("value")); }
                            catch { }
                            iSum += i;

                            ddl = webBrowser1.Document.GetElementById("ddliActivityId;" + (iCurRow).ToString());
                            canAdd = (ddl.GetAttribute("value") != "0;0");
                            if (i == 0)
                                canAdd = false;
                        }
                        iCurRow += 1;
                    }
                    // With _iAddsQty 5 and iSum 3 a row 2 is added. Once the total reaches
                    // _iAddsQty no row is added.
                    if ((_iAddsQty > iSum) && canAdd)
                    {
                        AddRow(iLastRow + 1);
                        ddl = webBrowser1.Document.GetElementById("ddldtDate;" + (iLastRow + 1).ToString());
                        webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
                        // Date options run day by day from _dtOrderStart to _dtOrderEnd inclusive,
                        // extended by 12 months when _bResWithNoLina is set, and the current
                        // _dtDate is selected.
                        for (DateTime dt = _dtOrderStart; dt <= _dtOrderEnd.AddMonths(_bResWithNoLina ? 12 : 0); dt = dt.AddDays(1))
                            webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, (dt.ToShortDateString()), (dt.ToShortDateString()) });
                        ddl.SetAttribute("value", _dtDate.ToShortDateString());

                        ddl = webBrowser1.Document.GetElementById("ddlTmStart;" + (iLastRow + 1).ToString());
                        webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, _mdb.Translate("select", _Token.eLang), (0).ToString() });
                        // Start options cover the working day, excluding its end: hours 8 to 10
                        // with a 30-minute interval give 8:00, 8:30, 9:00 and 9:30.
                        for (DateTime dt = _dtDate.AddHours(_iWorkingHoursStart); dt < _dtDate.AddHours(_iWorkingHoursEnd); dt = dt.AddMinutes(_iActvInterval))
                            webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, dt.Hour + ":" + ((dt.Minute.ToString().Length == 2) ? dt.Minute.ToString() : ("0" + dt.Minute.ToString())), (iHourMinetes(dt.Hour, dt.Minute)).ToString() });
                        HtmlElement previousElement = webBrowser1.Document.GetElementById("ddlTmStart;" + iLastRow.ToString());
                        // The new row starts where the previous row starts. Firing its ddlTmStart
                        // id builds its end list and stores the new line through ddlTmEnd.
                        ddl.SetAttribute("value", previousElement.GetAttribute("value"));
                        ddl_Change(ddl.Id);

                        ddl = webBrowser1.Document.GetElementById("ddlTmEnd;" + (iLastRow + 1).ToString());
                    }
                    // Always resaves the row whose quantity changed, whether or not a row was
                    // added.
                    ddl_Change("ddlTmEnd;" + iRow.ToString());
                    break;

                default: break;
            }
        }
    }
}
