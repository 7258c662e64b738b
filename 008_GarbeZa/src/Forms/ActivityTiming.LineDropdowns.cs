/*
 * Fills the per-line dropdowns of an HTML page hosted in the form's WebBrowser (quantity, date,
 * start time, end time and worker) from the activity line at a given index in _lstActivities.lst.
 * Each loader finds its element by a prefix, a semicolon and the line index, empties it through
 * the page script DdlClear, and appends entries through AddOption with id, display text and value.
 * It then sets value, PrevValue and name from the line. Load_ddlStart also empties the end-time
 * list, so Load_ddlEnd, which only appends, expects Load_ddlStart to run first for the same line.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;
using System.Data.Sql;

using System.Diagnostics;
using System.Data;
using System.Security.Permissions;

namespace GarbeZa.Forms
{
    public partial class ActivityTiming : System.Windows.Forms.Form
    {
        /// <summary>
        /// Builds quantity options 0 through iMaxQty. In room view the upper bound is the activity
        /// type's iQty, and in any other view it is 1. For example, an iQty of 3 yields options 0,
        /// 1, 2, 3.
        /// </summary>
        private void Load_ddliQty(int iLine)
        {

            HtmlElement ddliQty;


            EldeTro.BCActivityLine LinaLine = null;
            try
            { LinaLine = _lstActivities.lst[iLine]; }
            catch { }
            string sq;
            int iMaxQty = 0;
            System.Data.DataSet ds;

            if (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom)
            {

                // A line without an activity takes one from the active ActivitiesJoinExtras rows
                // for its extra item, but only when min equals max in both id columns, meaning
                // every row shares a single (item, activity) pair. With no matching rows the
                // aggregates are NULL, the Int16 conversion throws, and the catch leaves the line
                // unchanged.
                if (LinaLine.iActivityId == 0)
                {

                    // Placeholders are filled by plain text replacement of the numeric ids, not by
                    // SQL parameters.
                    sq = "select min(iActivityItemId), min(iActivityId), max(iActivityItemId), max(iActivityId) from ActivitiesJoinExtras where bStatus = 1 and iExtraItemId = @iItemId and iExtraId = @iExtraId";
                    sq = sq.Replace("@iItemId", LinaLine.iItemId.ToString());
                    sq = sq.Replace("@iExtraId", LinaLine.iExtraId.ToString());
                    ds = _mdb.ds(sq);
                    try
                    {
                        if (Convert.ToInt16(ds.Tables[0].Rows[0][0]) == Convert.ToInt16(ds.Tables[0].Rows[0][2]) &&
                             Convert.ToInt16(ds.Tables[0].Rows[0][1]) == Convert.ToInt16(ds.Tables[0].Rows[0][3]) )
                        {
                            LinaLine.iActivityItemId = Convert.ToInt16(ds.Tables[0].Rows[0][0]);
                            LinaLine.iActivityId = Convert.ToInt16(ds.Tables[0].Rows[0][1]);
                        }
                    }
                    catch { }
                }


                // An activity id still at 0 after the lookup falls back to a single-unit maximum.
                if (LinaLine.iActivityId > 0)
                {
                    iMaxQty = _lstActivityTypes[LinaLine.iActivityItemId, LinaLine.iActivityId].iQty;
                }
                else
                {
                    iMaxQty = 1;
                }
            }
            else
            { iMaxQty = 1; }

            ddliQty = this.webBrowser1.Document.GetElementById("ddliQty;" + iLine.ToString());
            this.webBrowser1.Document.InvokeScript("DdlClear", new string[] { ddliQty.Id });
            this.webBrowser1.Document.InvokeScript("AddOption", new string[] { ddliQty.Id, "0", "0" });

            for (int iQty = 1; iQty <= iMaxQty; iQty++)
            {
                this.webBrowser1.Document.InvokeScript("AddOption", new string[] { ddliQty.Id, iQty.ToString(), iQty.ToString() });
            }


            ddliQty.SetAttribute("value", LinaLine.iQty.ToString());
            ddliQty.SetAttribute("PrevValue", LinaLine.iQty.ToString());

            // An empty read-back means the stored quantity matched no option, so the selection
            // falls back to 1.
            if (ddliQty.GetAttribute("value") == "") { ddliQty.SetAttribute("value", "1"); }
            // The name attribute mirrors whatever value ended up selected.
            ddliQty.SetAttribute("name", ddliQty.GetAttribute("value"));
        }

        /// <summary>
        /// Date options run day by day, inclusive, from the order start to the order end. When
        /// _bResWithNoLina is set, they instead run from the order start to twelve months later.
        /// </summary>
        private void Load_ddldtDate(int iLine)
        {

            HtmlElement ddldtDate;


            EldeTro.BCActivityLine LinaLine = _lstActivities.lst[iLine];

            ddldtDate = this.webBrowser1.Document.GetElementById("ddldtDate;" + iLine.ToString());
            this.webBrowser1.Document.InvokeScript("DdlClear", new string[] { ddldtDate.Id });

            if (!_bResWithNoLina)
            {
                for (DateTime dt = _dtOrderStart; dt <= _dtOrderEnd; dt = dt.AddDays(1))
                {
                    this.webBrowser1.Document.InvokeScript("AddOption", new string[] { ddldtDate.Id, dt.ToShortDateString(), dt.ToShortDateString() });
                }
            }
            else
            {
                for (DateTime dt = _dtOrderStart; dt <= _dtOrderStart.AddMonths(12); dt = dt.AddDays(1))
                {
                    this.webBrowser1.Document.InvokeScript("AddOption", new string[] { ddldtDate.Id, dt.ToShortDateString(), dt.ToShortDateString() });
                }
            }

            ddldtDate.SetAttribute("value", LinaLine.dtStart.ToShortDateString());
            ddldtDate.SetAttribute("prevValue", LinaLine.dtStart.ToShortDateString());
            // A start date outside the listed range is appended as an extra option and selected.
            // If the value is still empty after that, the form-level _dtDate is used.
            if (ddldtDate.GetAttribute("value") == "")
            {
                this.webBrowser1.Document.InvokeScript("AddOption", new string[] { ddldtDate.Id, LinaLine.dtStart.ToShortDateString(), LinaLine.dtStart.ToShortDateString() });
                ddldtDate.SetAttribute("value", LinaLine.dtStart.ToShortDateString());
            }
            if (ddldtDate.GetAttribute("value") == "")
            {
                ddldtDate.SetAttribute("value", _dtDate.ToShortDateString());
            }
            ddldtDate.SetAttribute("name", ddldtDate.GetAttribute("value"));
        }

        /// <summary>
        /// Start-time options begin with a translated "select" entry valued 0. They then step by
        /// _iActvInterval minutes from _iWorkingHoursStart up to, but not including,
        /// _iWorkingHoursEnd on the line's day. For example, hours 8 to 10 with a 30-minute
        /// interval give 8:00, 8:30, 9:00 and 9:30.
        /// </summary>
        private void Load_ddlStart(int iLine)
        {
            HtmlElement ddlTmStart;
            HtmlElement ddlTmEnd;


            EldeTro.BCActivityLine LinaLine = _lstActivities.lst[iLine];
            ddlTmEnd = this.webBrowser1.Document.GetElementById("ddlTmEnd;" + iLine.ToString());
            // Clearing the end list here is what lets Load_ddlEnd append onto an empty list.
            this.webBrowser1.Document.InvokeScript("DdlClear", new string[] { ddlTmEnd.Id });
            ddlTmStart = this.webBrowser1.Document.GetElementById("ddlTmStart;" + iLine.ToString());
            this.webBrowser1.Document.InvokeScript("DdlClear", new string[] { ddlTmStart.Id });

            this.webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlTmStart.Id, _mdb.Translate("select", _Token.eLang), "0" });

            DateTime dtCounter;
            // Round-tripping through ToShortDateString drops the time of day, so the loop starts
            // from midnight plus the working-hours start.
            for (dtCounter = (Convert.ToDateTime(LinaLine.dtStart.ToShortDateString())).AddHours(_iWorkingHoursStart);
                dtCounter < Convert.ToDateTime(LinaLine.dtStart.ToShortDateString()).AddHours(_iWorkingHoursEnd);
                dtCounter = dtCounter.AddMinutes(_iActvInterval))
            {
                // Minutes are zero-padded, so 9 and 5 display as "9:05". The option value comes
                // from iHourMinetes.
                this.webBrowser1.Document.InvokeScript("AddOption",
                    new string[] { ddlTmStart.Id, dtCounter.Hour.ToString() + ":" + (dtCounter.Minute.ToString().Length == 2 ? dtCounter.Minute.ToString() : "0" + dtCounter.Minute.ToString()), iHourMinetes(dtCounter.Hour, dtCounter.Minute).ToString() });
            }
            // A line starting before working hours preselects the working-day start.
            if (LinaLine.dtStart.Hour >= _iWorkingHoursStart)
            {
                ddlTmStart.SetAttribute("value", iHourMinetes(LinaLine.dtStart.Hour, LinaLine.dtStart.Minute).ToString());
                ddlTmStart.SetAttribute("PrevValue", iHourMinetes(LinaLine.dtStart.Hour, LinaLine.dtStart.Minute).ToString());
            }
            else
            {
                ddlTmStart.SetAttribute("value", iHourMinetes(_iWorkingHoursStart, 0).ToString());
                ddlTmStart.SetAttribute("PrevValue", iHourMinetes(_iWorkingHoursStart, 0).ToString());
            }
            ddlTmStart.SetAttribute("name", ddlTmStart.GetAttribute("value"));
        }

        /// <summary>
        /// End-time options run from the line's start plus one interval up to and including the
        /// working-hours end on that day. Each option is labelled with its duration from the start.
        /// </summary>
        private void Load_ddlEnd(int iLine)
        {
            HtmlElement ddlTmEnd;


            EldeTro.BCActivityLine LinaLine = _lstActivities.lst[iLine];
            ddlTmEnd = this.webBrowser1.Document.GetElementById("ddlTmEnd;" + iLine.ToString());

            this.webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlTmEnd.Id, _mdb.Translate("select", _Token.eLang), "0" });


            string sDifferent;

            for (DateTime dtCounter = LinaLine.dtStart.AddMinutes(_iActvInterval);
                  dtCounter <= Convert.ToDateTime(LinaLine.dtStart.ToShortDateString()).AddHours(_iWorkingHoursEnd);
                  dtCounter = dtCounter.AddMinutes(_iActvInterval))
            {

                sDifferent = "";
                TimeSpan dtDifferent = dtCounter - LinaLine.dtStart;
                // Label rules: under an hour shows "(N minutes)", whole hours show "(N hour)", and
                // mixed durations show "(H:M )". For example, 9:00 to 10:30 gives "(1:30 )".
                if (dtDifferent.Hours == 0)
                { sDifferent = "(" + dtDifferent.Minutes.ToString() + " " + _sTranslation_Minutes + ")"; }
                else
                {
                    if (dtDifferent.Minutes == 0)
                    { sDifferent = "(" + dtDifferent.Hours.ToString() + " " + _sTranslation_Hour + ")"; }
                    else
                    {
                        sDifferent = "(" + dtDifferent.Hours.ToString() + ":" + dtDifferent.Minutes.ToString() + " )";
                    }
                }

                this.webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlTmEnd.Id, dtCounter.Hour.ToString() + ":" + (dtCounter.Minute.ToString().Length == 2 ? dtCounter.Minute.ToString() : "0" + dtCounter.Minute.ToString()) + " " + sDifferent, iHourMinetes(dtCounter.Hour, dtCounter.Minute).ToString() });

            }

            iHourMinetes(LinaLine.dtEnd.Hour, LinaLine.dtEnd.Minute);
            ddlTmEnd.SetAttribute("value", iHourMinetes(LinaLine.dtEnd.Hour, LinaLine.dtEnd.Minute).ToString());
            ddlTmEnd.SetAttribute("PrevValue", iHourMinetes(LinaLine.dtEnd.Hour, LinaLine.dtEnd.Minute).ToString());

            ddlTmEnd.SetAttribute("name", ddlTmEnd.GetAttribute("value"));
            // When the exact end time is not among the options, the code tries the minute of dtEnd
            // shifted by -5 and then by +5 minutes, keeping dtEnd's own hour. For example, an end
            // of 10:02 tries 10:57 and then 10:07.
            if (ddlTmEnd.GetAttribute("value") == "")
            {
                ddlTmEnd.SetAttribute("value", iHourMinetes(LinaLine.dtEnd.Hour, LinaLine.dtEnd.AddMinutes(-5).Minute).ToString());
                ddlTmEnd.SetAttribute("PrevValue", iHourMinetes(LinaLine.dtEnd.Hour, LinaLine.dtEnd.AddMinutes(-5).Minute).ToString());
                if (ddlTmEnd.GetAttribute("value") == "")
                {
                    ddlTmEnd.SetAttribute("value", iHourMinetes(LinaLine.dtEnd.Hour, LinaLine.dtEnd.AddMinutes(5).Minute).ToString());
                    ddlTmEnd.SetAttribute("PrevValue", iHourMinetes(LinaLine.dtEnd.Hour, LinaLine.dtEnd.AddMinutes(5).Minute).ToString());
                    ddlTmEnd.GetAttribute("value");
                }
            }


        }

        /// <summary>
        /// In room view, the worker cell depends on the activity type's flag bits. In any other
        /// view it shows the activity's description, valued "itemId;activityId".
        /// </summary>
        private void Load_ddliWorkerId(int iLine)
        {

            HtmlElement ddliWorkerId = null;

            string sq;


            EldeTro.BCActivityLine LinaLine = _lstActivities.lst[iLine];


            if (_eActvBooard_ViewType == RalteRia.Data.Types.eActvBooard_ViewType_t.ByRoom)
            {

                EldeTro.CActivityTypeBase activityType = _lstActivityTypes[LinaLine.iActivityItemId, LinaLine.iActivityId] as EldeTro.CActivityTypeBase;


                if (activityType != null)
                {
                    ddliWorkerId = this.webBrowser1.Document.GetElementById("ddliWorkerId;" + iLine.ToString());
                    // Any of flag bits 4, 8 or 16 gives the cell a single option holding the
                    // line's worker. For example, an iActivityType of 12 matches because it
                    // carries bits 4 and 8, while an iActivityType of 2 clears and disables the
                    // cell.
                    if ((activityType.iActivityType & 4) > 0 ||
                        (activityType.iActivityType & 8) > 0 ||
                        (activityType.iActivityType & 16) > 0)
                    {

                        this.webBrowser1.Document.InvokeScript("DdlClear", new string[] { ddliWorkerId.Id });
                        // The worker's display name is resolved through sWorkerName, using the
                        // form item's id and the line's worker id.
                        this.webBrowser1.Document.InvokeScript("AddOption", new string[] { ddliWorkerId.Id, sWorkerName(_Item.iItemId, LinaLine.iWorkerId), LinaLine.iWorkerId.ToString() });
                        ddliWorkerId.SetAttribute("value", LinaLine.iWorkerId.ToString());
                        ddliWorkerId.SetAttribute("PrevValue", LinaLine.iWorkerId.ToString());
                        ddliWorkerId.SetAttribute("disabled", "");
                        ddliWorkerId.SetAttribute("name", "NeedFill");
                    }
                    else
                    {
                        this.webBrowser1.Document.InvokeScript("DdlClear", new string[] { ddliWorkerId.Id });
                        ddliWorkerId.SetAttribute("disabled", "disabled");
                    }
                }
            }
            else
            {
                ddliWorkerId = this.webBrowser1.Document.GetElementById("ddliWorkerId;" + iLine.ToString());
                sq = string.Format("SELECT sDesc from ActivitiesTypes where iItemId = {0} and iActivityId = {1}", LinaLine.iActivityItemId, LinaLine.iActivityId);
                this.webBrowser1.Document.InvokeScript("DdlClear", new string[] { ddliWorkerId.Id });
                // The description comes from ActivitiesTypes for the line's activity item and
                // activity id.
                this.webBrowser1.Document.InvokeScript("AddOption", new string[] { ddliWorkerId.Id, _mdb.ExecuteScaler(sq), LinaLine.iActivityItemId.ToString() + ";" + LinaLine.iActivityId.ToString() });
                ddliWorkerId.SetAttribute("value", LinaLine.iActivityItemId.ToString() + ";" + LinaLine.iActivityId.ToString());
                ddliWorkerId.SetAttribute("PrevValue", LinaLine.iActivityItemId.ToString() + ";" + LinaLine.iActivityId.ToString());
                ddliWorkerId.SetAttribute("disabled", "");
                ddliWorkerId.SetAttribute("name", "NeedFill");

            }
        }

        /// <summary>
        /// Setting the date also writes it into the page field tbGroupSched_dtDate and disables
        /// that field. Any exception from the page access is swallowed, so the backing value is
        /// stored even when the page is not available.
        /// </summary>
        public DateTime _dtDate
        {
            get
            {
                return __dtDate;
            }
            set
            {
                __dtDate = value;
                try
                {
                    HtmlElement tbDate = this.webBrowser1.Document.GetElementById("tbGroupSched_dtDate");
                    tbDate.SetAttribute("value", _dtDate.ToShortDateString());
                    tbDate.SetAttribute("disabled", "disabled");
                }
                catch { }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The WebBrowser fills the whole form, and the Load and ResizeEnd handlers are wired to
        /// the form here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivityTiming));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(457, 471);
            this.webBrowser1.TabIndex = 0;
            // 
            // ActivityTiming
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(457, 471);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivityTiming";
            this.Text = "ActivityTiming";
            this.Load += new System.EventHandler(this.ActivityTiming_Load);
            this.ResizeEnd += new System.EventHandler(this.ActivityTiming_ResizeEnd);
            this.ResumeLayout(false);
        }

    }
}
