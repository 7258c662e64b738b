using System;
using System.Data;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using GalvaRix;
using GarbeZa.MyClasses;
using RalteRia.Data.Types;

namespace GarbeZa.Forms
{
    /// <summary>
    /// The helpers the other ActivityTiming pieces call: time-of-day values of the time lists
    /// (minutes from midnight), marking the board, filling a line's lists, the group schedule's
    /// lists, recurrence and the vacancy lists of workers, resources, guides and rooms.
    /// </summary>
    public partial class ActivityTiming : Form
    {
        #region Time values

        /// <summary>The value of a time option: minutes from midnight, e.g. 9:30 gives 570.</summary>
        private int iHourMinetes(int iHour, int iMinute)
        {
            return iHour * 60 + iMinute;
        }

        /// <summary>The hour and minute of a time option's value (minutes from midnight).</summary>
        private void SetHourMinutes(int iValue, ref int iHour, ref int iMinute)
        {
            iHour = iValue / 60;
            iMinute = iValue % 60;
        }

        /// <summary>The board's day at the time of a time option's value.</summary>
        private DateTime dtHoutMinutes(int iValue)
        {
            return _dtDate.AddMinutes(iValue);
        }

        #endregion

        #region Board

        /// <summary>
        /// Colours the cells of one line of this booking (its quantity of parallel cells in each
        /// slot, as LoadSchedualedActivities does for the stored bookings) and marks them with the
        /// line index.
        /// </summary>
        private void MarkActivityOnBoard(BCActivityLine a)
        {
            int iIndex = _lstActivities.lst.IndexOf(a);
            DateTime dtEnd = a.dtEnd;
            for (DateTime dtSlot = a.dtStart; dtSlot < dtEnd; dtSlot = dtSlot.AddMinutes(_iActvInterval))
            {
                string sKey = _eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom
                    ? "Cell;" + a.iActivityItemId + ";" + a.iActivityId + ";"
                    : "Cell;" + _Token.iParentItemId + ";" + a.iWorkerId + ";";
                sKey += dtSlot.Hour + ";" + dtSlot.Minute + ";";
                int iDupIndex = 0;
                for (int j = 0; j < Math.Max(1, (int)a.iQty); j++)
                {
                    // A cell is taken by another booking (bUsed, from LoadSchedualedActivities) or
                    // by another line of this one (its iIndex; ClearBoard empties it).
                    HtmlElement el = webBrowser1.Document.GetElementById(sKey + iDupIndex);
                    while (el != null && (el.GetAttribute("bUsed") == "1"
                           || (!string.IsNullOrEmpty(el.GetAttribute("iIndex")) && el.GetAttribute("iIndex") != iIndex.ToString())))
                    {
                        iDupIndex++;
                        el = webBrowser1.Document.GetElementById(sKey + iDupIndex);
                    }
                    if (el != null)
                    {
                        iDupIndex++;
                        el.Style = "background-color:" + sColorThisOne;
                        el.SetAttribute("iIndex", iIndex.ToString());
                        el.SetAttribute("bThisOne", "1");
                        el.SetAttribute("title", _Token.Dictionary.Translate("Line Id") + ": " + (iIndex + 1).ToString());
                    }
                }
            }
        }

        /// <summary>
        /// With the workers' shifts in use (bUseWorkersScheduler), greys the cells of the worker
        /// view where a worker is not on shift.
        /// </summary>
        private void MarkWorkerSchedOnBoard()
        {
            if (!_bUseWorkersScheduler || _dsWorkers == null || _eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom)
                return;

            _WorkersScheduler.Fill(_mdb, _Item, _dtDate);
            foreach (DataRow dr in _dsWorkers.Tables[0].Rows)
            {
                int iWorkerId = Convert.ToInt32(dr["iWorkerId"]);
                for (DateTime dtSlot = _dtDate.AddHours(_iWorkingHoursStart); dtSlot < _dtDate.AddHours(_iWorkingHoursEnd); dtSlot = dtSlot.AddMinutes(_iActvInterval))
                {
                    if (_WorkersScheduler.IsAvail(iWorkerId, dtSlot))
                        continue;
                    HtmlElement el = webBrowser1.Document.GetElementById("Cell;" + _Token.iParentItemId + ";" + iWorkerId + ";" + dtSlot.Hour + ";" + dtSlot.Minute + ";0");
                    if (el != null)
                        el.Style = "background-color:" + sEvenColor;
                }
            }
        }

        #endregion

        #region Lines

        /// <summary>One row of the page per line of the booking, its lists filled from the line.</summary>
        private void LoadGuiLines()
        {
            for (int i = 0; i < _lstActivities.lst.Count; i++)
            {
                AddRow(i);
                Load_LineDDls(i);
                HtmlElement el = webBrowser1.Document.GetElementById("tbsGuestName;" + i);
                if (el != null) el.SetAttribute("value", _lstActivities.lst[i].sGuestName);
                el = webBrowser1.Document.GetElementById("btRemark;" + i);
                if (el != null) el.SetAttribute("sRemark", _lstActivities.lst[i].sRemark);
            }
        }

        /// <summary>Fills every list of row iLine, in the order they depend on each other.</summary>
        private void Load_LineDDls(int iLine)
        {
            Load_ddlActivities(iLine);
            Load_ddldtDate(iLine);
            Load_ddlStart(iLine);
            Load_ddlEnd(iLine);
            Load_ddliQty(iLine);
            Load_ddlTreatId(iLine, true);
            Load_ddliWorkerId(iLine);
        }

        /// <summary>
        /// The activity list of a row: the activity types ("item;activity") in the activities
        /// view, the working attendants in the worker view; the line's own value is selected.
        /// </summary>
        private void Load_ddlActivities(int iLine)
        {
            BCActivityLine L = _lstActivities.lst[iLine];
            HtmlElement ddl = webBrowser1.Document.GetElementById("ddliActivityId;" + iLine);
            webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
            if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom)
            {
                webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, _mdb.Translate("select", _Token.eLang), "0;0" });
                foreach (CActivityTypeBase ActivityType in _lstActivityTypes.lst.Values)
                    webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, ActivityType.sDesc, ActivityType.iActivityItemId + ";" + ActivityType.iActivityId });
                ddl.SetAttribute("value", L.iActivityItemId + ";" + L.iActivityId);
            }
            else
            {
                webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, _mdb.Translate("select", _Token.eLang), "0" });
                DataView dv = _dsWorkers.Tables[0].DefaultView;
                dv.Sort = "sName";
                dv.RowFilter = "bIsWorking=1";
                for (int i = 0; i < dv.Count; i++)
                    webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, dv[i]["sName"].ToString(), dv[i]["iWorkerId"].ToString() });
                ddl.SetAttribute("value", L.iWorkerId.ToString());
            }
            ddl.SetAttribute("name", ddl.GetAttribute("value"));
        }

        /// <summary>
        /// The treatment list of row iLine (every row unless bOnlyTheCurrentRow): the treatments
        /// of the activity's department when its type has treatments (bit 2), or those the
        /// attendant gives in the worker view.
        /// </summary>
        private void Load_ddlTreatId(int iLine, bool bOnlyTheCurrentRow)
        {
            for (int i = bOnlyTheCurrentRow ? iLine : 0; i < (bOnlyTheCurrentRow ? iLine + 1 : _lstActivities.lst.Count); i++)
            {
                BCActivityLine L = _lstActivities.lst[i];
                HtmlElement ddl = webBrowser1.Document.GetElementById("ddlTreatId;" + i);
                if (ddl == null)
                    continue;
                if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom)
                {
                    CActivityTypeBase actt = _lstActivityTypes[L.iActivityItemId, L.iActivityId] as CActivityTypeBase;
                    if (actt != null && (actt.iActivityType & 2) > 0)
                    {
                        FillDdlTreats(ddl, L.iActivityItemId, actt.iDeptId);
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
                    FillDdlTreats_PerAttendent(ddl, _Item.iItemId, L.iWorkerId);
                }
                ddl.SetAttribute("value", L.iTreatId.ToString());
            }
        }

        /// <summary>
        /// The treatments of an activity item, of one department (all when iDeptId is 0). The rows
        /// of the last search are kept for the next call with the same item and department.
        /// </summary>
        private void FillDdlTreats(HtmlElement ddl, short iActivityItemId, short iDeptId)
        {
            if (_dsTreats == null || _iLastActivityItemId_dsTreatsSearch != iActivityItemId || _iLastDeptId_dsTreatsSearch != iDeptId)
            {
                _dsTreats = _mdb.Fill("select iTreatId, sDesc from ActvTreatTypes where iItemId = @iItemId and bActive = 1 and (@iDeptId = 0 or iDeptId = @iDeptId) order by sDesc",
                    new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, iActivityItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iDeptId, "@iDeptId") });
                _iLastActivityItemId_dsTreatsSearch = iActivityItemId;
                _iLastDeptId_dsTreatsSearch = iDeptId;
            }
            webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
            webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, _mdb.Translate("select", _Token.eLang), "0" });
            foreach (DataRow dr in _dsTreats.Tables[0].Rows)
                webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, dr["sDesc"].ToString(), dr["iTreatId"].ToString() });
        }

        /// <summary>
        /// The treatments an attendant gives (the bits of its iTreats); returns the first of them,
        /// or 0.
        /// </summary>
        private short FillDdlTreats_PerAttendent(HtmlElement ddl, short iItemId, short iWorkerId)
        {
            short iFirst = 0;
            long iTreats = 0;
            try
            {
                iTreats = Convert.ToInt64(_mdb.ExecuteScaler("select iTreats from ServiceWorkers where iItemId = @iItemId and iWorkerId = @iWorkerId",
                    new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iWorkerId, "@iWorkerId") }));
            }
            catch { }

            webBrowser1.Document.InvokeScript("DdlClear", new[] { ddl.Id });
            webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, _mdb.Translate("select", _Token.eLang), "0" });
            DataSet ds = _mdb.Fill("select iTreatId, sDesc from ActvTreatTypes where iItemId = @iItemId and bActive = 1 order by sDesc",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, iItemId, "@iItemId") });
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                long iTreatId = Convert.ToInt64(dr["iTreatId"]);
                if ((iTreatId & iTreats) > 0)
                {
                    webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, dr["sDesc"].ToString(), iTreatId.ToString() });
                    if (iFirst == 0)
                        iFirst = Convert.ToInt16(iTreatId);
                }
            }
            return iFirst;
        }

        private string sWorkerName(short iItemId, short iWorkerId)
        {
            return _mdb.ExecuteScaler("select sName from ServiceWorkers where iItemId = @iItemId and iWorkerId = @iWorkerId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iWorkerId, "@iWorkerId") });
        }

        /// <summary>
        /// Repeats the current line on each following day up to the order's end, as long as the
        /// booked quantity stays within the ordered one, then redraws the lines.
        /// </summary>
        private void InsRecurrenceLines()
        {
            BCActivityLine L = _lstActivities.lst[_iCurrActivityIndex];
            int iQty = 0;
            foreach (BCActivityLine a in _lstActivities.lst)
                iQty += a.iQty;

            for (DateTime dtStart = L.dtStart.AddDays(1); dtStart.Date <= _dtOrderEnd.Date && iQty + L.iQty <= _iAddsQty; dtStart = dtStart.AddDays(1))
            {
                CActivityLine N = new CActivityLine(_DBInterface);
                N.FromString(L.ToString());
                N.dtStart = dtStart;
                N.dtEnd = dtStart + (L.dtEnd - L.dtStart);
                N.iIndex = Convert.ToInt16(_lstActivities.lst.Count);
                _lstActivities.lst.Add(N);
                iQty += N.iQty;
            }
            LoadGuiLines();
            ClearBoard();
            MarkWorkerSchedOnBoard();
            foreach (BCActivityLine a in _lstActivities.lst)
                MarkActivityOnBoard(a);
        }

        #endregion

        #region Group schedule

        /// <summary>The treatment types of the item in the group schedule's list.</summary>
        private void GroupSched_FillDdlTreats()
        {
            HtmlElement ddl = webBrowser1.Document.GetElementById("GroupSched_TreatType");
            if (ddl != null)
                FillDdlTreats(ddl, _Item.iItemId, 0);
        }

        /// <summary>
        /// The attendants of the group schedule, each with a checked box (its iWorkerId as
        /// attribute): those giving the treatment, all of them when iTreat is 0.
        /// </summary>
        private void GroupSched_LoadWorkers(long iTreat)
        {
            HtmlElement el = webBrowser1.Document.GetElementById("GroupSched_TblServiceWorkers");
            if (el == null)
                return;
            DataSet ds = _mdb.Fill("select iWorkerId, sName, iTreats from ServiceWorkers where iItemId = @iItemId and bActive = 1 and iWorkerType = 1 order by sName",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, _lstActivities.iItemId, "@iItemId") });
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int i = 0;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (iTreat != 0 && (Convert.ToInt64(dr["iTreats"]) & iTreat) == 0)
                    continue;
                sb.Append("<input type=\"checkbox\" checked=\"checked\" id=\"TblRooms_bServiceWorkers;" + i + "\" iWorkerId=\"" + dr["iWorkerId"] + "\" />"
                          + System.Web.HttpUtility.HtmlEncode(dr["sName"].ToString()) + "<br/>");
                i++;
            }
            el.InnerHtml = sb.ToString();
        }

        #endregion

        #region Vacancy lists

        private DataSet GetdsVacancyResources(CMdb _mdb, short iItemId, int iAddsLineId, short iIndex, int iActivityId, DateTime dtStart, DateTime dtEnd)
        {
            return CActvProcs.GetdsVacancyResources(_mdb, iItemId, iAddsLineId, iIndex, iActivityId, dtStart, dtEnd, _iActvInterval);
        }

        /// <summary>
        /// The active attendants (worker type 1) giving the treatment (all when iTreatId is 0),
        /// each with iVacancy 0 when another booking holds them at some slot of the span.
        /// </summary>
        private DataSet GetdsVacancyWorkers(CMdb _mdb, short iItemId, int iAddsLineId, short iIndex, long iTreatId, DateTime dtStart, DateTime dtEnd)
        {
            return GetdsVacancyServiceWorkers(_mdb, iItemId, iAddsLineId, iIndex, (int)eWorkerType_t.Attendant, iTreatId, dtStart, dtEnd);
        }

        /// <summary>As GetdsVacancyWorkers, for the guides (worker type 4).</summary>
        private DataSet GetdsVacancyGuides(CMdb _mdb, short iItemId, int iAddsLineId, short iIndex, long iTreatId, DateTime dtStart, DateTime dtEnd, short iActivityItemId, short iActivityId)
        {
            return GetdsVacancyServiceWorkers(_mdb, iItemId, iAddsLineId, iIndex, (int)eWorkerType_t.Guide, iTreatId, dtStart, dtEnd);
        }

        private DataSet GetdsVacancyServiceWorkers(CMdb _mdb, short iItemId, int iAddsLineId, short iIndex, int iWorkerType, long iTreatId, DateTime dtStart, DateTime dtEnd)
        {
            DataSet ds = _mdb.Fill("select iItemId, iWorkerId, sName, 1 as iVacancy, iTreats from ServiceWorkers where iItemId = @iItemId and bActive = 1 and iWorkerType = @iWorkerType order by sName",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iWorkerType, "@iWorkerType") });
            for (int j = ds.Tables[0].Rows.Count - 1; j >= 0; j--)
            {
                if (iTreatId != 0 && (Convert.ToInt64(ds.Tables[0].Rows[j]["iTreats"]) & iTreatId) == 0)
                    ds.Tables[0].Rows.RemoveAt(j);
            }

            // The busy workers at each slot: the seventh query of ActivityMgr (as CActvProcs.GetdsVacancyResources).
            string sQry = _mdb.SQLQuery("ActivityMgr").Split(Convert.ToChar("~"))[6];
            sQry = sQry.Replace("@bHeadOffice", "0");
            sQry = sQry.Replace("@iItemId", iItemId.ToString());
            sQry = sQry.Replace("@iAddsLineId", iAddsLineId.ToString());
            sQry = sQry.Replace("@iIndex", iIndex.ToString());
            for (DateTime dt = dtStart; dt < dtEnd; dt = dt.AddMinutes(_iActvInterval))
            {
                DataSet dsBusy = _mdb.ds(sQry.Replace("@dtDate", dt.ToString("yyyy-MM-dd HH:mm")));
                foreach (DataRow drBusy in dsBusy.Tables[0].Rows)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if (Convert.ToInt32(dr["iWorkerId"]) == Convert.ToInt32(drBusy["iWorkerId"]))
                            dr["iVacancy"] = 0;
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// The activity types (rooms) the extra may use, value "iActivityItemId;iActivityId", each
        /// with iVacancy 1 when a unit of it stays free over the whole span (its quantity more than
        /// the most units booked in any slot), else 0.
        /// </summary>
        private DataSet GetdsVacancyRooms(CMdb _mdb, short iItemId, int iAddsLineId, short iExtraId, short iIndex, long iTreatId, DateTime dtStart, DateTime dtEnd)
        {
            DataSet ds = _mdb.Fill("select AT.iItemId as iActivityItemId, AT.iActivityId, AT.sDesc, AT.iQty, 1 as iVacancy from ActivitiesJoinExtras J inner join ActivitiesTypes AT on AT.iItemId = J.iActivityItemId and AT.iActivityId = J.iActivityId where J.bStatus = 1 and J.iExtraItemId = @iItemId and J.iExtraId = @iExtraId and AT.bActive = 1 order by AT.iSort",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iExtraId, "@iExtraId") });
            DataSet dsBooked = _mdb.Fill("select iActivityItemId, iActivityId, iQty, dtStart, dtEnd from Activities where iItemId = @iItemId and ifnull(iStatus, 1) > 0 and not (iAddsLineId = @iAddsLineId and iIndex = @iIndex) and dtStart < @dtEnd and dtEnd > @dtStart",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iAddsLineId, "@iAddsLineId"), new EzSqlParam(SqlDbType.Int, iIndex, "@iIndex"),
                                   new EzSqlParam(SqlDbType.DateTime, dtEnd, "@dtEnd"), new EzSqlParam(SqlDbType.DateTime, dtStart, "@dtStart") });
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                int iMaxBooked = 0;
                for (DateTime dt = dtStart; dt < dtEnd; dt = dt.AddMinutes(_iActvInterval))
                {
                    int iBooked = 0;
                    foreach (DataRow drB in dsBooked.Tables[0].Rows)
                    {
                        if (Convert.ToInt32(drB["iActivityItemId"]) == Convert.ToInt32(dr["iActivityItemId"]) && Convert.ToInt32(drB["iActivityId"]) == Convert.ToInt32(dr["iActivityId"])
                            && Convert.ToDateTime(drB["dtStart"]) <= dt && dt < Convert.ToDateTime(drB["dtEnd"]))
                            iBooked += Convert.ToInt32(drB["iQty"]);
                    }
                    iMaxBooked = Math.Max(iMaxBooked, iBooked);
                }
                dr["iVacancy"] = Convert.ToInt32(dr["iQty"]) - iMaxBooked > 0 ? 1 : 0;
            }
            return ds;
        }

        #endregion
    }
}
