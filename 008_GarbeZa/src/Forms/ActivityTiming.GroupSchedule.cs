/*
 * Runs group auto-scheduling for the current order from settings held in form fields and in the
 * page shown in webBrowser1. It reads a start time, the checked workers and the checked rooms,
 * builds CMatrix_Params and a keyed list of activity types, and collects the other scheduled lines
 * plus, optionally, worker shift hours. It passes all of these to CMatrix.AutoBlock. The returned
 * lines replace _lstActivities.lst, and the board is rebuilt and marked in a fixed sequence. Any
 * exception anywhere shows message 18 instead.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using GalvaRix.ActivitiesBoard;
using EZdb;
using EldeTro;
using CalvoNix;
using GalvaRix;
using EZMisc;
using System.Security.Permissions;
using System.Linq;

namespace GarbeZa.Forms
{
    public partial class ActivityTiming : Form
    {
        private void GroupSched_Process()
        {

            CMatrix_Params oParams = new CMatrix_Params();
            CActivityTypesList lstActivityTypes = new CActivityTypesList();
            try
            {
                HtmlElement he;
                short iAddsQty = Convert.ToInt16(_iAddsQty);
                oParams.dtDate = _dtDate;
                oParams.iActivityInterval = _iActvInterval;
                oParams.iWorkingHoursStart = _iWorkingHoursStart;
                oParams.iWorkingHoursEnd = _iWorkingHoursEnd;
                CExtrasList lstExtras = new CExtrasList(_DBInterface);
                lstExtras.LoadFromDB(_lstActivities.iItemId, _lstActivities.iExtraId, _Token.eLang);
                CExtra oExtra = lstExtras.GetExtraBy_iExtraId(Convert.ToInt32(_lstActivities.iExtraId));
                // Falls back to the activity interval when the extra has no default duration: with
                // interval 15 and default 0, the duration becomes 15.
                oParams.iDuration = (oExtra.iActivityDefaultDuiration == 0 ? _iActvInterval : oExtra.iActivityDefaultDuiration);
                oParams.iX_Break_After_X_Treats = iGroupSched_iBreak;
                oParams.iTreatId = iGroupSched_TreatType;
                bool bCurrentState = bGroupSched_CurrentState;
                int iTmStart = 0;
                // Any failure here, such as a missing element or a non-numeric value, leaves the
                // start time at 0, which triggers the fallback below.
                try
                {
                    he = webBrowser1.Document.GetElementById("GroupSched_TimeStart");
                    iTmStart = Convert.ToInt32(he.GetAttribute("value"));
                }
                catch
                {
                    iTmStart = 0;
                }
                // Fallback reads the first row's start dropdown and copies its value into
                // "ddlGroupSched_TimeStart"; a further failure keeps 0.
                if (iTmStart == 0)
                {
                    he = webBrowser1.Document.GetElementById("ddlTmStart;0");
                    try
                    {
                        iTmStart = Convert.ToInt32(he.GetAttribute("value"));
                        he = webBrowser1.Document.GetElementById("ddlGroupSched_TimeStart");
                        he.SetAttribute("value", iTmStart.ToString());
                    }
                    catch
                    {
                        iTmStart = 0;
                    }
                }
                oParams.dtTimeStart = dtHoutMinutes(iTmStart);

                List<int> lstSelectedWorkers = new List<int>();

                // Workers are collected only when a treat type is chosen; otherwise AutoBlock gets
                // an empty list.
                if (oParams.iTreatId > 0)
                {// Complete workers
                    try
                    {
                        he = webBrowser1.Document.GetElementById("TblRooms_bServiceWorkers;0");
                        int ctr = 0;
                        // Walks ids ";0", ";1", … until an id is missing. Index 0 is fetched
                        // twice, and the first missing index ends the loop. The checked attribute
                        // is compared with "True". An exception stops the walk but keeps the
                        // workers already added.
                        while (he != null)
                        {
                            he = webBrowser1.Document.GetElementById("TblRooms_bServiceWorkers;" + ctr.ToString());
                            if (he != null)
                            {

                                if (he.GetAttribute("checked") == true.ToString())
                                {
                                    short iWorkerId = Convert.ToInt16(he.GetAttribute("iWorkerId"));
                                    lstSelectedWorkers.Add(iWorkerId);
                                }
                            }
                            ctr++;
                        }

                    }
                    catch
                    {

                    }
                }


                short sActivityItemId = 0;
                Int16 sActivityId = 0;
                he = webBrowser1.Document.GetElementById("TblRooms_bRoom;0");
                int ctr0 = 0;

                // Same index walk over room checkboxes; each one carries "itemId;activityId", so
                // "3;7" gives item 3 and activity 7. A value without the second part throws, which
                // ends the whole method in the outer catch.
                while (he != null)
                {
                    he = webBrowser1.Document.GetElementById("TblRooms_bRoom;" + ctr0.ToString());
                    if (he != null)
                    {
                        string[] sActIt = he.GetAttribute("sActivityId").Split(Convert.ToChar(";"));
                        sActivityItemId = Convert.ToInt16(sActIt[0]);
                        sActivityId = Convert.ToInt16(sActIt[1]);
                        CActivityTypeBase oActivityType = (CActivityTypeBase)_lstActivityTypes[sActivityItemId, sActivityId];
                        // Sets the flag on the shared entry in _lstActivityTypes itself, so the
                        // checkbox state stays there after this method returns.
                        oActivityType.bAutoSched_OnBlockGame = he.GetAttribute("checked") == true.ToString() ? true : false;
                        lstActivityTypes.Add(new COrderKey(oActivityType.iActivityItemId, oActivityType.iActivityId), oActivityType);
                    }
                    ctr0++;
                }

                CMatrix oMatrix = new CMatrix(oParams, lstActivityTypes, _DBInterface);
                List<BCActivityLine> lstScheduled = new List<BCActivityLine>();



                // Only rows whose bThisOne is false are turned into lines and passed to AutoBlock
                // as lstScheduled.
                foreach (DataRow dr in _dsSchedualedActivities.Tables[0].Rows)
                {
                    if (!Convert.ToBoolean(dr["bThisOne"]))
                    {
                        BCActivityLine oActivityLine = new CActivityLine(_DBInterface);
                        oActivityLine.iQty = Convert.ToInt16(dr["iQty"]);
                        oActivityLine.iActivityItemId =Convert.ToInt16( dr["iActivityItemId"]);
                        oActivityLine.iActivityId = Convert.ToInt16(dr["iActivityId"]);
                        oActivityLine.iAddsLineId = Convert.ToInt32(dr["iAddsLineId"]);
                        oActivityLine.dtStart = Convert.ToDateTime(dr["dtStart"]);
                        oActivityLine.dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                        oActivityLine.iWorkerId= Convert.ToInt16(dr["iWorkerId"]);
                        lstScheduled.Add(oActivityLine);            
                    }
                }
               // With the current-state option off, every line of this order has its activity and
               // worker reset to 0 before AutoBlock runs. The reset is in place and is not undone
               // if a later step throws.
               if(!bCurrentState)
                {
                    foreach(BCActivityLine oActivityLine in _lstActivities.lst)
                    {
                        oActivityLine.iActivityId = 0;
                        oActivityLine.iWorkerId = 0;
                    }
                }

                // Stays null when the workers scheduler is off, and AutoBlock receives null in
                // that case.
                List<WorkerScheduleNode> lstWorkerSchedHours = null;
                if (_bUseWorkersScheduler)
                {
                    lstWorkerSchedHours = new List<WorkerScheduleNode>();
                    string sQuery = _mdb.SQLQuery("WorkerSchedulerBoard");
                    // The stored query text holds several '~'-separated parts; the fifth (index 4)
                    // is used, and its placeholders are replaced as plain text. The date window
                    // runs from _dtDate to the next day, both formatted yyyy-MM-dd.
                    sQuery = sQuery.Split(Convert.ToChar("~"))[4];
                    sQuery = sQuery.Replace("@iItemId", _Item.iParentItemId.ToString());
                    sQuery = sQuery.Replace("@iWorkerId", "0");
                    sQuery = sQuery.Replace("@dtStart", _dtDate.ToString("yyyy-MM-dd"));
                    sQuery = sQuery.Replace("@dtEnd", _dtDate.AddDays(1).ToString("yyyy-MM-dd"));
                    foreach (DataRow dr in _mdb.ds(sQuery).Tables[0].Rows)
                    {
                        Int16 iWorkerId = Convert.ToInt16(dr["iWorkerId"]);

                        DateTime dtSchedStart = Convert.ToDateTime(dr["dtStart"]);
                        DateTime dtSchedEnd = Convert.ToDateTime(dr["dtEnd"]);

                        // Keeps shift rows only for selected workers, so with none selected the
                        // list is empty rather than null.
                        if (lstSelectedWorkers.Contains(iWorkerId))
                        {
                            WorkerScheduleNode wsn = default(WorkerScheduleNode);
                            wsn.iWorkerId = iWorkerId;
                            wsn.dtStart = dtSchedStart;
                            wsn.dtEnd = dtSchedEnd;
                            lstWorkerSchedHours.Add(wsn);
                        }
                    }
                }



                List<BCActivityLine> NewList = oMatrix.AutoBlock(lstScheduled, _lstActivities.lst, iAddsQty, lstSelectedWorkers,
                                     lstWorkerSchedHours);//<- WorkerScheduleNode structure!!!

                // The order's lines are replaced wholesale by the AutoBlock result before the
                // board is redrawn.
                _lstActivities.lst = NewList;
                object[] r0 = { "0" };
                DateTime dtMinStart;
                DateTime dtMaxEnd;
                DateTime dtStart;
                DateTime dtEnd;
                webBrowser1.Document.InvokeScript("AddRow", r0);
                // The board spans the working hours on _dtDate: with start 8 and end 20, it covers
                // 08:00 to 20:00.
                dtMinStart = _dtDate.AddHours(_iWorkingHoursStart);
                dtMaxEnd = _dtDate.AddHours(_iWorkingHoursEnd);
                // Redraw order: load an empty board, clear it, mark worker schedules, load
                // scheduled activities in auto-block mode, then load the GUI lines. The new lines
                // are marked on the board only after all of this.
                LoadEmptyBoard(dtMinStart, dtMaxEnd);
                ClearBoard();
                MarkWorkerSchedOnBoard();
                bool bAutoBlock = true;
                dtStart = _dtDate.AddHours(_iWorkingHoursStart);
                dtEnd = _dtDate.AddHours(_iWorkingHoursEnd);
                LoadSchedualedActivities(dtStart, dtEnd, bAutoBlock);
                LoadGuiLines();


               
                foreach (BCActivityLine oActivityLine in _lstActivities.lst)
                {
                    MarkActivityOnBoard(oActivityLine);
                }

                // Runs after every line is marked, so it sees the final board.
                AddNewLine_WhenNeeded();
            }
            catch (Exception)
            {
                // Any error is reported with message 18 in the token's language and is not
                // rethrown, so earlier in-place changes remain.
                CMsg.Show(_Token, _mdb.Msg(18, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }




        }
    }
}
