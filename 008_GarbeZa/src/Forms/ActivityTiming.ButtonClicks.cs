/*
 * Routes clicks from the HTML page hosted in webBrowser1 to form actions. The clicked element's id
 * arrives as a semicolon-separated string: its first part picks the case, and later parts carry
 * row indexes, times or ids. Most cases work directly on the page's DOM, toggling areas, swapping
 * icons and calling page script functions such as Show, Hide and AddOption. Date navigation
 * rebuilds the board through a fixed sequence of loads. The update case copies per-row control
 * values, named with a ";index" suffix, back into _lstActivities, checks quantities and vacancy,
 * then sets DialogResult. The properties at the end read group scheduling inputs from the page and
 * fall back to defaults when reading fails.
 */
using EldeTro;
using EZMisc;
using EZdb;
using GalvaRix;
using CalvoNix;
using System;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using RalteRia.Data.Types;

namespace GarbeZa.Forms
{
  public partial class ActivityTiming : Form
  {
    /// <summary>
    /// Each case expects the page to contain the elements it looks up. GetElementById returns null
    /// for a missing id, and the member access that follows then throws in the cases that do not
    /// catch. Cases that re-enter bt_Click pass a case name as sId, and that name is also the id of
    /// the icon element they update.
    /// </summary>
    public void bt_Click(string sId)
    {
      HtmlElement el;
      
      // split parameters from id
      string[] Temp = sId.Split(Convert.ToChar(";"));
      string sLcalId = (Temp[0]);
      switch (sLcalId)
      {
        case "GDate":
          el = webBrowser1.Document.GetElementById("GDateButtons");
          // A null Style counts as hidden and gets "display:block". Otherwise every "none" in the
          // style text becomes "block", or the reverse, so the toggle assumes no other style value
          // contains those words.
          if (el.Style == null || el.Style.Contains("none"))
            el.Style = el.Style == null ? "display:block" : el.Style.Replace("none", "block");
          else
            el.Style = el.Style.Replace("block", "none");
          break;
        case "btMore":
          // Same toggle as the GDate case, applied to the ActionBtns panel.
          el = webBrowser1.Document.GetElementById("ActionBtns");
          if (el.Style == null || el.Style.Contains("none"))
            el.Style = el.Style == null ? "display:block" : el.Style.Replace("none", "block");
          else
            el.Style = el.Style.Replace("block", "none");
          break;
        case "GroupSched_chkAllServiceWorkers":
          bool bChecked;
          // The checked attribute is compared with the text "True", which is what true.ToString()
          // yields, so any other text counts as unchecked.
          string sIsChecked = webBrowser1.Document.GetElementById(sId).GetAttribute("checked");
          bChecked = sIsChecked == true.ToString();
          // Seeds el so the loop runs when row 0 exists. The loop re-fetches index 0 itself and
          // stops at the first index with no element, so a gap in the numbering leaves later rows
          // untouched. An empty string clears each checkbox.
          el = webBrowser1.Document.GetElementById("TblRooms_bServiceWorkers;0");
          int iC = 0;
          while (el != null)
          {
            el = webBrowser1.Document.GetElementById("TblRooms_bServiceWorkers;" + iC.ToString());
            if (el != null)
              el.SetAttribute("checked", bChecked ? "checked" : "");
            iC++;
          }
          break;
        case "GroupSched_chkAllRooms":
          bool bRooms;
          // Same pass as the service-worker case, applied to the TblRooms_bRoom;n checkboxes.
          sIsChecked = webBrowser1.Document.GetElementById(sId).GetAttribute("checked");
          bRooms = sIsChecked == true.ToString();
          el = webBrowser1.Document.GetElementById("TblRooms_bRoom;0");
          iC = 0;
          while (el != null)
          {
            el = webBrowser1.Document.GetElementById("TblRooms_bRoom;" + iC.ToString());
            if (el != null)
              el.SetAttribute("checked", bRooms ? "checked" : "");
            iC++;
          }
          break;
        case "tdlbliRowIndex":
          // Temp[1] carries the row index; a missing or non-numeric part throws here.
          int iIndex = Convert.ToInt32(Temp[1]);
          ChangeRowIndex(iIndex);
          break;
        case "GroupSched_btInsRecLines":
          // The loading form opens 5 pixels up and left of the pointer. The half-second sleep runs
          // on the UI thread before processing starts.
          this.Cursor = new Cursor(Cursor.Current.Handle);
          var originPoint = Cursor.Position;
          Loading f2log = new Loading(_Token, _mdb, originPoint.X - 5, originPoint.Y - 5);
          f2log.Show();
          Thread.Sleep(500);
          try
          {
            this.Cursor = Cursors.WaitCursor;
            GroupSched_Process();
            this.Cursor = Cursors.Default;
            // Re-invokes the toggle case to collapse the group area once processing finishes; any
            // exception skips this, restores the cursor and reports the error, leaving the area open.
            bt_Click("btShow_GroupSched");

          }
          catch (Exception ex)
          {
            this.Cursor = Cursors.Default;
            CMsg.Show(_Token, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
          finally
          {
            // Runs whether processing succeeded or failed, so the loading form is closed and
            // disposed on every path.
            f2log.Close();
            f2log.Dispose();
          }
          break;
        case "btShow_GroupSched":
          // Before the group area is toggled, the recurrence area is toggled closed by re-entering
          // bt_Click if its style contains "block".
          el = webBrowser1.Document.GetElementById("RecurrenceArea");
          if (el.Style.IndexOf("block") > -1)
            bt_Click("btShow_Recurrence");
          el = webBrowser1.Document.GetElementById("GroupSchedArea");
          
          if (el.Style.IndexOf("block") > -1)
          {
            // Closing hides the area, swaps the icon whose id equals sId from _UP to _Down, and
            // shows the activity list again.
            webBrowser1.Document.InvokeScript("Hide", new[] { el.Id });
            el = webBrowser1.Document.GetElementById(sId);
            el.SetAttribute("src", el.GetAttribute("src").Replace("_UP", "_Down"));
            webBrowser1.Document.InvokeScript("Show", new[] { "LstActivitiesArea" });
          
          }
          else
          {
            // Opening reverses that: it shows the area, sets the icon to _UP and hides the
            // activity list. The treatment dropdown is refilled on every open.
            webBrowser1.Document.InvokeScript("Show", new[] { el.Id });
            el = webBrowser1.Document.GetElementById(sId);
            el.SetAttribute("src", el.GetAttribute("src").Replace("_Down", "_UP"));
            webBrowser1.Document.InvokeScript("Hide", new[] { "LstActivitiesArea" });
          
            //fill Treatments
            GroupSched_FillDdlTreats();

            el = webBrowser1.Document.GetElementById("GroupSched_TimeStart");
            // The time dropdown is filled only while it has no content, so reopening the area adds
            // no duplicate options. The room table below sits in the same branch and is therefore
            // also built only once.
            if (el.InnerHtml == null)
            {
              // Options run from the working-day start up to, but excluding, the end, one every
              // _iActvInterval minutes. For example, a start of 8 and an interval of 15 gives
              // 8:00, 8:15, 8:30 and so on. Single-digit minutes are padded, so 5 shows as 05, and
              // each option value comes from iHourMinetes.
              for (DateTime dt = _dtDate.AddHours(_iWorkingHoursStart); dt < _dtDate.AddHours(_iWorkingHoursEnd);
                dt = dt.AddMinutes(_iActvInterval))
              {
                webBrowser1.Document.InvokeScript("AddOption",
                  new[] { el.Id, dt.Hour + ":" + (dt.Minute.ToString().Length == 2 ? dt.Minute.ToString() : "0" + dt.Minute) , iHourMinetes(dt.Hour, dt.Minute).ToString() });
              }
              // The group start time takes the value of the first activity row's start dropdown.
              // If that value is missing or not numeric, the group start is left unchanged.
              el = webBrowser1.Document.GetElementById("ddlTmStart;0");
              int iTmStart = 0;
              try
              {
                iTmStart = Convert.ToInt32(el.GetAttribute("value"));
                el = webBrowser1.Document.GetElementById("GroupSched_TimeStart");
                el.SetAttribute("value", iTmStart.ToString());
              }
              catch
              {
                iTmStart = 0;
              }

              // Adds one table row per activity type, in the order the collection's Values
              // enumerate. Row 0's checkbox already exists in the page; later rows get a new
              // checkbox created and appended to their cell. Every box starts checked and carries
              // "itemId;activityId" in its sActivityId attribute. The row's name cell shows the
              // type's description.
              for (int i = 0; i < _lstActivityTypes.lst.Count; i++)
              {
                CActivityTypeBase lstActType = (CActivityTypeBase)_lstActivityTypes.lst.Values.ToList()[i];

                webBrowser1.Document.InvokeScript("GroupSched_TblRooms_AddRow", new[] { (i).ToString() });

                HtmlElement el2;
                if (i > 0)
                {
                  el = webBrowser1.Document.GetElementById("tdTblRooms_bRoom;" + i.ToString());
                  el2 = webBrowser1.Document.CreateElement("INPUT");
                  el2.SetAttribute("type", "checkbox");
                  el2.SetAttribute("id", "TblRooms_bRoom;" + i.ToString());
                  el2.SetAttribute("checked", "checked");
                  el.AppendChild(el2);
                }
                else
                {
                  el2 = webBrowser1.Document.GetElementById("TblRooms_bRoom;" + i.ToString());
                }
                el2.SetAttribute("checked", "checked");
                el2.SetAttribute("sActivityId", lstActType.iActivityItemId.ToString() + ";" + lstActType.iActivityId.ToString());

                el = webBrowser1.Document.GetElementById("tdTblRooms_sRoomName;" + i.ToString());
                el.InnerHtml = lstActType.sDesc.ToString();
              }
              // Only the first activity type decides the worker section. An iActivityType above 1
              // loads workers for the selected treatment type. Otherwise the worker table, the
              // treatment type selector and their row and header elements are hidden.
              if (((CActivityTypeBase)_lstActivityTypes.lst.Values.ToList()[0]).iActivityType > 1)
              {
                long iTreat = 0;
                iTreat = iGroupSched_TreatType;
                GroupSched_LoadWorkers(iTreat);
              }
              else
              {
                el = webBrowser1.Document.GetElementById("GroupSched_TblServiceWorkers");
                webBrowser1.Document.InvokeScript("Hide", new[] { el.Id });
                el = webBrowser1.Document.GetElementById("GroupSched_TreatType");
                webBrowser1.Document.InvokeScript("Hide", new[] { el.Id });
                el = webBrowser1.Document.GetElementById("TR_TreatType");
                webBrowser1.Document.InvokeScript("Hide", new[] { el.Id });
                el = webBrowser1.Document.GetElementById("TH_TreatType");
                webBrowser1.Document.InvokeScript("Hide", new[] { el.Id });


                el = webBrowser1.Document.GetElementById("TR_ServiceWorkers");
                webBrowser1.Document.InvokeScript("Hide", new[] { el.Id });
                el = webBrowser1.Document.GetElementById("TR_ServiceWorkers_2");
                webBrowser1.Document.InvokeScript("Hide", new[] { el.Id });
              }
            }
          }
          break;
        case "btCancelRecLines":
          // Hides the recurrence area through the page's Hide script without changing its toggle
          // icon.
          el = webBrowser1.Document.GetElementById("RecurrenceArea");
          webBrowser1.Document.InvokeScript("Hide", new[] { el.Id });
          break;
        case "btShow_GroupSched000":
          el = webBrowser1.Document.GetElementById("GroupSchedArea");
          webBrowser1.Document.InvokeScript("Hide", new[] { el.Id });
          break;
        case "btInsRecLines":
          // Recurrence lines are inserted before the area is hidden, so an exception from
          // InsRecurrenceLines leaves the area open.
          InsRecurrenceLines();
          el = webBrowser1.Document.GetElementById("RecurrenceArea");
          webBrowser1.Document.InvokeScript("Hide", new[] { el.Id });


          break;
        case "MoveToDate":
          int iLeft;
          int iTop;
          // The calendar opens 20 pixels up and left of the pointer. If reading the cursor
          // position fails, it opens at 200,200 instead.
          try
          {
            this.Cursor = new Cursor(Cursor.Current.Handle);
            var sp = Cursor.Position;
            iLeft = sp.X - 20;
            iTop = sp.Y - 20;
          }
          catch
          {
            iLeft = 200;
            iTop = 200;
          }
          frmCalendar1 frmCal = new frmCalendar1(_Token, _mdb, iLeft, iTop);
          // Starts the calendar on the board's current date.
          frmCal.dt = _dtDate;
          frmCal.MinDt = dt.Now().AddMonths(-12);
          frmCal.ShowDialog();
          if (frmCal.DialogResult == DialogResult.OK)
          {
            _dtDate = frmCal.dt;
            this.Cursor = Cursors.WaitCursor;
            // The board is rebuilt in a fixed order: build the empty grid for the working-hours
            // window, clear it, mark worker schedules, then load scheduled activities. The Today,
            // Next and Prev cases repeat this sequence without the wait cursor.
            LoadEmptyBoard(_dtDate.AddHours(_iWorkingHoursStart), _dtDate.AddHours(_iWorkingHoursEnd));
            ClearBoard();
            MarkWorkerSchedOnBoard();
            LoadSchedualedActivities(_dtDate.AddHours(_iWorkingHoursStart), _dtDate.AddHours(_iWorkingHoursEnd));
            this.Cursor = Cursors.Default;
          }
          break;
        case "btToday":
          _dtDate = DateTime.Today;
          LoadEmptyBoard(_dtDate.AddHours(_iWorkingHoursStart), _dtDate.AddHours(_iWorkingHoursEnd));
          ClearBoard();
          MarkWorkerSchedOnBoard();
          LoadSchedualedActivities(_dtDate.AddHours(_iWorkingHoursStart), _dtDate.AddHours(_iWorkingHoursEnd));
          break;
        case "Next":
          // Next and Prev move the date by one calendar day and rebuild the board for the new
          // date.
          _dtDate = _dtDate.AddDays(1);
          LoadEmptyBoard(_dtDate.AddHours(_iWorkingHoursStart), _dtDate.AddHours(_iWorkingHoursEnd));
          ClearBoard();
          MarkWorkerSchedOnBoard();
          LoadSchedualedActivities(_dtDate.AddHours(_iWorkingHoursStart), _dtDate.AddHours(_iWorkingHoursEnd));
          break;
        case "Prev":
          _dtDate = _dtDate.AddDays(-1);
          LoadEmptyBoard(_dtDate.AddHours(_iWorkingHoursStart), _dtDate.AddHours(_iWorkingHoursEnd));
          ClearBoard();
          MarkWorkerSchedOnBoard();
          LoadSchedualedActivities(_dtDate.AddHours(_iWorkingHoursStart), _dtDate.AddHours(_iWorkingHoursEnd));
          break;
        case "btWorkersBoard":
        {
          // Raises the btWorkersBoard general event with "itemId;date;True": the date in short
          // date format and the flag as bool text.
          bool bForDateAndTime = true;
          _Token.GeneralEvent.RaiseEvent("btWorkersBoard",
            _lstActivities.iItemId + ";" + _dtDate.ToShortDateString() + ";" + bForDateAndTime);
          break;
        }
        case "btCancel":
          // Setting DialogResult closes the form when it was shown with ShowDialog.
          this.DialogResult = DialogResult.Cancel;
          break;
        case "btUpdate":
          // Update runs as a chain of stages, each guarded by _bStatus. The first failing stage
          // skips the rest and leaves DialogResult unset.
          _bStatus = true;
          BCActivityLine aLine;
          if (_bStatus)
          {
            int iSumOfQty = 0;

            // Sums the quantities of the lines that count. In the room view these are lines whose
            // activity id is positive or -1; otherwise, lines with a positive worker id. In both
            // views a line counts only if its quantity is positive.
            for (int i = 0; i < _lstActivities.lst.Count; i++)
            {
              aLine = _lstActivities.lst[i];
              aLine.iActvInterval = _iActvInterval;
              if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom)
              {
                if ((aLine.iActivityId > 0 || aLine.iActivityId == (-1)) && aLine.iQty > 0)
                {
                  iSumOfQty += aLine.iQty;
                }
              }
              else
              {
                if (aLine.iWorkerId > 0 && aLine.iQty > 0)
                {
                  iSumOfQty += aLine.iQty;
                }
              }
            }

            // Compares the sum with _iAddsQty. Above it, the update stops with message 198; below
            // it, message 197 asks for confirmation and Cancel stops; equal passes silently. For
            // example, with _iAddsQty 3 and two counted lines of quantity 1, the sum of 2 triggers
            // the confirmation.
            if (iSumOfQty <= _iAddsQty)
            {
              if (iSumOfQty < _iAddsQty)
              {
                if (CMsg.Show(_Token, _mdb.Msg(197, _Token.eLang), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) ==
                    DialogResult.OK)
                {
                  _bStatus = true;
                }
                else
                {
                  _bStatus = false;
                }
              }
            }
            else
            {
              _bStatus = false;
              CMsg.Show(_Token, _mdb.Msg(198, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
          }
          
          if (_bStatus)
          {
            //fill lstActivities
            for (int i = 0; i < _lstActivities.lst.Count; i++)
            {
              aLine = _lstActivities.lst[i];
              // Treatment ids come from each row's ddlTreatId;i dropdown; a missing element or
              // unparsable value stores 0.
              el = webBrowser1.Document.GetElementById("ddlTreatId;" + i.ToString());
              try
              {
                aLine.iTreatId = Convert.ToInt32(el.GetAttribute("value"));
              }
              catch
              {
                aLine.iTreatId = 0;
              }
            }
          }

          if (_bStatus)
          {
            // In the room view the ddliWorkerId dropdown holds a worker id; in the other view the
            // same dropdown holds "itemId;activityId". Values are parsed as 16-bit integers. Any
            // failure, including a value too large for Int16 or a missing second part, sets the
            // fields to 0.
            if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom)
            {
              for (int i = 0; i < _lstActivities.lst.Count; i++)
              {
                aLine = _lstActivities.lst[i];
                el = webBrowser1.Document.GetElementById("ddliWorkerId;" + i.ToString());
                try
                {
                  aLine.iWorkerId = Convert.ToInt16(el.GetAttribute("value"));
                }
                catch
                {
                  aLine.iWorkerId = 0;
                }
              }
            }
            else
            {
              for (int i = 0; i < _lstActivities.lst.Count; i++)
              {
                aLine = _lstActivities.lst[i];
                el = webBrowser1.Document.GetElementById("ddliWorkerId;" + i.ToString());
                try
                {
                  string[] S = el.GetAttribute("value").Split(Convert.ToChar(";"));
                  aLine.iActivityItemId = Convert.ToInt16(S[0]);
                  aLine.iActivityId = Convert.ToInt16(S[1]);
                }
                catch
                {
                  aLine.iActivityItemId = aLine.iActivityId = 0;
                }
              }
            }
          }
          
          if (_bStatus)
          {
            for (int i = 0; i < _lstActivities.lst.Count; i++)
            {
              aLine = _lstActivities.lst[i];
              el = webBrowser1.Document.GetElementById("btRemark;" + i.ToString());
              try
              {
                // A null sRemark attribute is stored as an empty string. This is the attribute the
                // btRemark case writes.
                aLine.sRemark = el.GetAttribute("sRemark") == null ? "" : el.GetAttribute("sRemark");
              }
              catch
              {
                aLine.sRemark = "";
              }
              try
              {
                // Failures here are ignored, so the line keeps its previous sGuestName.
                el = webBrowser1.Document.GetElementById("tbsGuestName;" + i.ToString());
                aLine.sGuestName = el.GetAttribute("value");
              }
              catch
              {
              }
            }
          }
          
          
          if (_bStatus)
          {
            int iStatus = 0;
            // Vacancy is checked twice. First on the lines grouped by GetLstActivities_GroupBy,
            // then on each ungrouped line that has a worker, using the overload that takes
            // iAddsLineId. Each loop stops at the first line reporting no vacancy, and an
            // exception counts as no vacancy. iLn ends at the last index checked, and iStatus
            // keeps that check's status.
            ClstActivities lst_Activities = CActivitiesMgr.GetLstActivities_GroupBy(_DBInterface, _lstActivities);

            bool bStatus = true;
            int iLn = 0;
            try
            {
              for (int j = 0; bStatus && j < lst_Activities.lst.Count; j++)
              {
                iLn = j;
                BCActivityLine Line;
                Line = lst_Activities.lst[j];
                Line.DBInterface = _DBInterface;
                Line.iItemId = _Item.iItemId;
                Line.iAddsLineId = _lstActivities.iAddsLineId;
                bStatus = Line.bVacancy(out iStatus);
              }
            }
            catch
            {
              bStatus = false;
            }
            _bStatus = bStatus;

            // Records the last worker line checked, for the status 4 message below.
            int iLnWorker = -1;
            if (bStatus)
            {
              try
              {
                for (int j = 0; bStatus && j < _lstActivities.lst.Count; j++)
                {
                  iLn = j;
                  BCActivityLine Line;
                  Line = _lstActivities.lst[j];
                  Line.DBInterface = _DBInterface;
                  Line.iItemId = _Item.iItemId;
                  Line.iAddsLineId = _lstActivities.iAddsLineId;
                  if (Line.iWorkerId > 0)
                  {
                    iLnWorker = j;
                    bStatus = Line.bVacancy(out iStatus, Line.iAddsLineId);
                  }
                }
              }
              catch
              {
                bStatus = false;
              }
            }
            _bStatus = bStatus;

            if (_bStatus)
            {
              DialogResult = DialogResult.OK;
            }
            else
            {
              try
              {
                ChangeRowIndex(iLn);
                el = webBrowser1.Document.GetElementById("lblRemark");
                if (iStatus == 2)
                {
                  el.InnerHtml = _mdb.Translate("No Vacancy", _Token.eLang);
                }
                else if (iStatus == 4)
                {
                  string s = _mdb.Msg(201, _Token.eLang);
                  s = s + " Line " + (iLnWorker + 1);
                  el.InnerHtml = s;
                }
                else
                {
                  el.InnerHtml = _mdb.Msg(261, _Token.eLang);
                }
              }
              catch
              {
              }
            }
          }
          break;
        case "Cell":
          // A board cell click carries four parts after "Cell": two ids, then an hour and a
          // minute. The current row's activity dropdown is filled on demand when its name is
          // "NeedFill". The room view then selects "Temp[1];Temp[2]", while the other view selects
          // Temp[2] alone.
          if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom)
          {
            el = webBrowser1.Document.GetElementById("ddliActivityId;" + _iCurrActivityIndex.ToString());
            if (el.GetAttribute("name") == "NeedFill")
            {
              int I = _iCurrActivityIndex;
              Load_LineDDls(I);
            }
            el.SetAttribute("value", Temp[1] + ";" + Temp[2]);
          }
          else
          {
            el = webBrowser1.Document.GetElementById("ddliActivityId;" + _iCurrActivityIndex.ToString());
            try
            {
              if (el.GetAttribute("name") == "NeedFill")
              {
                int I = _iCurrActivityIndex;
                Load_LineDDls(I);
              }
            }
            catch
            {
            }
            el.SetAttribute("value", Temp[2]);
          }

          // ddl_Change runs for the activity dropdown and then for the start time, each after its
          // value is set.
          ddl_Change("ddliActivityId;" + _iCurrActivityIndex.ToString());

          el = webBrowser1.Document.GetElementById("ddlTmStart;" + _iCurrActivityIndex.ToString());
          // The start value is Temp[3] * 60 + Temp[4]; for example, 9 and 30 give 570.
          el.SetAttribute("value", (Convert.ToInt32(Temp[3]) * 60 + Convert.ToInt32(Temp[4])).ToString());

          ddl_Change("ddlTmStart;" + _iCurrActivityIndex.ToString());
          break;
        case "btShow_Recurrence":
          // Mirrors btShow_GroupSched: an open group area is toggled closed first, then the
          // recurrence area and its icon are toggled. The activity list is not touched here.
          el = webBrowser1.Document.GetElementById("GroupSchedArea");
          if (el.Style.IndexOf("block") > -1)
            bt_Click("btShow_GroupSched");
          el = webBrowser1.Document.GetElementById("RecurrenceArea");
          if (el.Style.IndexOf("block") > -1)
          {
            webBrowser1.Document.InvokeScript("Hide", new[] { el.Id });
            el = webBrowser1.Document.GetElementById(sId);
            el.SetAttribute("src", el.GetAttribute("src").Replace("_UP", "_Down"));
          }
          else
          {
            webBrowser1.Document.InvokeScript("Show", new[] { el.Id });
            el = webBrowser1.Document.GetElementById(sId);
            el.SetAttribute("src", el.GetAttribute("src").Replace("_Down", "_UP"));
          }
          break;
        case "btRemark":
          el = null;
          // Temp[1] is the row index. The remark lives on the row's btRemark;n element as the
          // sRemark attribute, which btUpdate later copies into the line.
          short index = Convert.ToInt16(Temp[1]);
          el = webBrowser1.Document.GetElementById("btRemark;" + index.ToString());
          string sRemark = el.GetAttribute("sRemark");
          SimpleInput frmInput = new SimpleInput(_Token, _mdb, _mdb.Translate("remark", _Token.eLang) + ":");
          frmInput.Name = frmInput.Text = "Remark";
          // Hebrew switches the input to right-to-left, and an existing remark pre-fills the box.
          if (_Token.eLang == eLang_t.Heb)
          {
            frmInput.Dir = eDir_t.rtl;
          }
          if (sRemark != null && sRemark.Length > 0)
          {
            frmInput.sInput_0 = sRemark;
          }

          frmInput.ShowDialog();
          if (frmInput.DialogResult == DialogResult.OK)
          {
            sRemark = frmInput.sInput_0;
            el.SetAttribute("sRemark", sRemark);
            el.SetAttribute("title", sRemark);
            // The remark also becomes the tooltip. The icon turns orange when the remark is
            // non-empty and returns to plain when it is cleared.
            if (sRemark.Length > 0)
            {
              el.SetAttribute("src", el.GetAttribute("src").Replace("btMore.png", "btMoreOrange.png"));
            }
            else
            {
              el.SetAttribute("src", el.GetAttribute("src").Replace("btMoreOrange.png", "btMore.png"));
            }
          }

          break;
      }
    }

    /// <summary>
    /// Reads the GroupSched_iBreak input. A missing element, empty or non-numeric text, or a value
    /// outside the Int16 range all give 0. Assignments are discarded.
    /// </summary>
    private short iGroupSched_iBreak
    {
      get
      {
        short iV = 0;
        try
        {
          iV = Convert.ToInt16(webBrowser1.Document.GetElementById("GroupSched_iBreak").GetAttribute("value"));
        }
        catch
        {
          iV = 0;
        }
        return iV;
      }
      set { }
    }

    /// <summary>
    /// Reads the GroupSched_TreatType selection as a 16-bit integer and widens it to long; any
    /// failure returns 0. Assignments are discarded.
    /// </summary>
    private long iGroupSched_TreatType
    {
      get
      {
        int iV = 0;
        try
        {
          iV = Convert.ToInt16(webBrowser1.Document.GetElementById("GroupSched_TreatType").GetAttribute("value"));
        }
        catch
        {
        }
        return iV;
      }
      set { }
    }

    private bool bGroupSched_CurrentState
    {
      // True only when cbCurrentState's checked attribute reads "True"; a missing element gives
      // false.
      get
      {
        bool bV = false;
        try
        {
          bV = webBrowser1.Document.GetElementById("cbCurrentState").GetAttribute("checked") == true.ToString();
        }
        catch
        {
          bV = false;
        }
        return bV;
      }
      set
      {
        try
        {
          var el = webBrowser1.Document.GetElementById("cbCurrentState");
        }
        catch
        {
        }
      }
    }
  }
}
