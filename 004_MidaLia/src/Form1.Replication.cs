/*
 * Handles the replication side of the main MDI window. OnReplBroughtData is told that new data has
 * arrived, moves onto the UI thread through Invoke, and redraws the active child plus a set of
 * boards found open by name. The replicate menu command first clears the item cache and runs
 * several routines gated by marker files. When the service is online and offline mode is not
 * forced, it replicates the license and runs database maintenance. It then stops the background
 * replication thread and repeats full replication until it succeeds or the user gives up, then
 * re-enables replication in a finally block and reloads the toolbar and strings. Closing the form
 * waits briefly for the replication and scheduler threads, then unregisters the window.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;
using System.Security.Permissions;
using EldeTro;
using EZdb;
using MidaLia.Forms;
using GarbeZa.Forms;
using GarbeZa;
using GalvaRix;
using GalvaRix.VacancyEngine;
using GalvaRix.RoomsBoard;
using System.Drawing.Printing;
using System.Security.Cryptography;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using CalvoNix; 

namespace MidaLia
{
     public partial class Form1 : System.Windows.Forms.Form, ISmsSender, IBlockRoom, IBrainUser, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
     {
          #region *** WrkBoard Things ***
          #region Delegate OnReplBroughtDataCallback
          /// <summary>
          /// Signature used to re-enter OnReplBroughtData on the UI thread; it matches the method
          /// so the form can wrap itself in it.
          /// </summary>
          public delegate void OnReplBroughtDataCallback(System.EventArgs eArgs);
          /// <summary>
          /// Can be called from any thread. Off the UI thread it calls itself again through
          /// Control.Invoke, which blocks the caller until the redraw finishes. On the UI thread it
          /// refreshes the active MDI child chosen by its Name, then refreshes the
          /// ActvAirPortBoard, CalendarRooms, Reception, WorkersBoard, PlanningBoard and
          /// CheckInOutBoard forms when they are open. Most board refreshes have their own
          /// try/catch, so one failing board does not stop the others.
          /// </summary>
          public void OnReplBroughtData(EventArgs eArgs)
          {
               // InvokeRequired required compares the thread ID of the
               // calling thread to the thread ID of the creating thread.
               // If these threads are different, it returns true.
               if (this.InvokeRequired)
               {
                    // Wraps this same method, so the marshalled call lands in the else branch
                    // below.
                    OnReplBroughtDataCallback fDelegate =
                        new OnReplBroughtDataCallback(OnReplBroughtData);
                    try
                    {
                         // Invoke waits for the UI thread; exceptions from the marshalled call or
                         // from Invoke itself are dropped here.
                         this.Invoke(fDelegate, new object[] { eArgs });
                    }
                    catch (Exception)
                    {

                    }
               }
               else
               {
                    try
                    {
                         System.Windows.Forms.Form frmActive = null;
                         // A failure while reading ActiveMdiChild is ignored, leaving frmActive at
                         // null.
                         try
                         {
                              frmActive = this.ActiveMdiChild;
                         }
                         catch { }

                         // Unless the Restaurant form is the active child, the refresh flags of
                         // six page entries are set, whether or not their forms are open.
                         if (frmActive.Name != "Restaurant")
                         {
                              _Settings.Token.MyPages.Reservations.bNeedRefreshDisply = true;
                              _Settings.Token.MyPages.CalendarRooms.bNeedRefreshDisply = true;
                              _Settings.Token.MyPages.ActivityBoard.bNeedRefreshDisply = true;
                              _Settings.Token.MyPages.DayUseBoard.bNeedRefreshDisply = true;
                              _Settings.Token.MyPages.ActvAirPortBoard.bNeedRefreshDisply = true;
                              _Settings.Token.MyPages.AttractionsBoard.bNeedRefreshDisply = true;
                         }
                         // Dispatch is on the active child's Name string, and some names differ
                         // from the class, as "frmOccupancy" is cast to CalendarRooms; a form
                         // whose Name changes simply matches no branch.
                         if (frmActive.Name == "Restaurant")
                         {
                              ((Restaurant)frmActive).RefreshLists();
                         }
                         else if (frmActive.Name == "frmReservations")
                         {
                              try
                              {
                                   ((frmReservations)frmActive).RefreshDisplay();
                              }
                              catch (Exception e)
                              {
                                   CLogger.LogErr("OnReplBroughtData_0", e);
                              }
                         }
                         else if (frmActive.Name == "frmOccupancy")
                         {
                              try
                              {
                                   ((CalendarRooms)frmActive).RefreshDisplay(eArgs);
                              }
                              catch (Exception e)
                              {
                                   CLogger.LogErr("OnReplBroughtData_0", e);
                              }
                         }
                         else if (frmActive.Name == "ActivitiesBoard")
                         {
                              try
                              {
                                   // ActivitiesBoard alone takes a force flag; it defaults to
                                   // false and stays false when eArgs is null or the cast or
                                   // property read fails.
                                   Boolean bForce = false;
                                   try
                                   {
                                        if (eArgs != null) bForce = (eArgs as OnReplBroughtData).Force;
                                   }
                                   catch { bForce = false; }
                                   ((ActivitiesBoard)frmActive).RefreshDisplay(bForce);
                              }
                              catch (Exception e)
                              {
                                   CLogger.LogErr("OnReplBroughtData_0", e);
                              }
                         }
                         else if (frmActive.Name == "DayUseBoard")
                         {
                              try
                              {
                                   ((DayUseBoard)frmActive).RefreshDisplay();
                              }
                              catch (Exception e)
                              {
                                   CLogger.LogErr("OnReplBroughtData_0", e);
                              }
                         }
                         else if (frmActive.Name == "AttractionsBoard")
                         {
                              try
                              {
                                   ((AttractionsBoard)frmActive).RefreshDisplay();
                              }
                              catch (Exception e)
                              {
                                   CLogger.LogErr("OnReplBroughtData_0", e);
                              }
                         }

                         // The boards below are refreshed because they are open, regardless of
                         // which child is active.
                         System.Windows.Forms.Form frmX3 = _Settings.Token.Forms.IsFormOpen("ActvAirPortBoard");
                         if (frmX3 != null)
                         {
                              try
                              {
                                   ((MidaLia.Forms.ActvAirPortBoard)frmX3).RefreshDisplay();
                              }
                              catch (Exception e)
                              {
                                   CLogger.LogErr("OnReplBroughtData_0", e);
                              }
                         }
                         // CalendarRooms is handed the caller's eArgs here, as in the frmOccupancy
                         // branch above.
                         frmX3 = _Settings.Token.Forms.IsFormOpen("CalendarRooms");
                         if (frmX3 != null)
                         {
                              CalendarRooms frmDisplay = (CalendarRooms)frmX3;
                              try
                              {
                                   frmDisplay.RefreshDisplay(eArgs);
                              }
                              catch (Exception e)
                              {
                                   CLogger.LogErr("OnReplBroughtData_1", e);
                              }
                         }
                         // When Reception is active it refreshes without its own try/catch, so a
                         // failure there reaches the outer catch and skips WorkersBoard,
                         // PlanningBoard and CheckInOutBoard.
                         if (frmActive.Name == "Reception")
                         {
                              Reception frmDisplay = (Reception)frmActive;
                              frmDisplay.RefreshLists();
                         }
                         else
                         {
                              // This lookup goes through this.IsFormOpen rather than the token's
                              // form registry used for the other boards.
                              System.Windows.Forms.Form frmReception = this.IsFormOpen("Reception");
                              if (frmReception != null)
                              {
                                   
                                   Reception frmDisplay = (Reception)frmReception;
                                   try
                                   {
                                        // ver 8.3.75
                                        if (!frmDisplay.Focused)
                                        {
                                             frmDisplay.dtDate = System.DateTime.Now;
                                        }
                                        frmDisplay.RefreshLists();
                                   }
                                   catch (Exception e3)
                                   {
                                        CLogger.LogErr("OnReplBroughtData_3", e3);
                                   }
                              }
                         }
                         // Each board from here on logs under its own tag, so the log shows which
                         // one failed.
                         frmX3 = _Settings.Token.Forms.IsFormOpen("WorkersBoard");
                         if (frmX3 != null)
                         {
                              MidaLia.Forms.WorkersBoard frm = (MidaLia.Forms.WorkersBoard)frmX3;
                              try
                              {
                                   frm.RefreshDisplay();
                                   frm.RefreshDisplay();
                              }
                              catch (Exception e)
                              {
                                   CLogger.LogErr("OnReplBroughtData_4", e);
                              }
                         }

                         System.Windows.Forms.Form frmX = _Settings.Token.Forms.IsFormOpen("PlanningBoard");
                         if (frmX != null)
                         {
                              MidaLia.Forms.PlanningBoard frm = (MidaLia.Forms.PlanningBoard)frmX;
                              try
                              {
                                   frm.RefreshDisplay();
                              }
                              catch (Exception e)
                              {
                                   CLogger.LogErr("Form1.OnReplBroughtData_5", e);
                              }
                         }

                         frmX = _Settings.Token.Forms.IsFormOpen("CheckInOutBoard");
                         if (frmX != null)
                         {
                              MidaLia.Forms.CheckInOutBoard frm2 = (MidaLia.Forms.CheckInOutBoard)frmX;
                              try
                              {
                                   frm2.RefreshDisplay();
                              }
                              catch (Exception e)
                              {
                                   CLogger.LogErr("Form1.OnReplBroughtData_6", e);
                              }
                         }

                    }
                    catch (Exception x)
                    {
                         // Catches anything not handled per board, including failures in the
                         // Restaurant and active Reception branches.
                         CLogger.LogErr("OnReplBroughtData", x);
                    }
               }
          }
          #endregion


          /// <summary>
          /// Runs while the main window closes. It saves WindowState only when it differs from
          /// _WindowState. It then gives the replication thread up to 3 seconds and the scheduler
          /// thread up to 1 second; if they are still running, closing goes on anyway. The window
          /// is removed from the token's form registry last.
          /// </summary>
          private void Form1_FormClosing(object sender, FormClosingEventArgs e)
          {
			if (_WindowState != this.WindowState)
			{
				_mdb.SetParam("Form1WindowState", this.WindowState.ToString());
			}

               if (_Settings.Token.ReplThread != null && _Settings.Token.ReplThread.IsAlive)
               {
                    _Settings.Token.ReplThread.Join(3000);
               }
               if (_Settings.Scheduler != null)
               {
                    // Stop is raised before joining, so the one-second wait begins after the
                    // scheduler has been told to stop.
                    _Settings.Scheduler.Stop = true;
                    if (_Settings.Scheduler.SchedulerThread != null)
                    {
                         _Settings.Scheduler.SchedulerThread.Join(1000);

                    }
               }
               _Settings.Token.Forms.Remove(this);
          }
          #endregion

          /// <summary>
          /// Delegates the first-run check to the settings' database object.
          /// </summary>
          private bool IsFirstRun()
          {
               return _Settings.mdb.IsFirstRun();
          }


          #region exit
          private void exitToolStripMenuItem_Click(object sender, System.EventArgs e)
          {
               this.Close();
          }
          #endregion

          /// <summary>
          /// Downloads a page synchronously. For each of three markers, it slides an 8-character
          /// window forward from the marker's position until the window starts with '&gt;', ends
          /// with '&lt;' and has '.' as its third character, then keeps the six characters between
          /// the brackets. For example, the window "&gt;1.2345&lt;" yields "1.2345". If a marker is
          /// missing, IndexOf returns -1 and Substring throws, and a window running past the end
          /// throws too; both end in the catch, which logs the error.
          /// </summary>
          public static void DownloadStringInBackground2(string address)
          {
               try
               {
                    System.Net.WebClient http = new System.Net.WebClient();
                    System.Uri url = new System.Uri(address);
                    string data = http.DownloadString(url);
                    int index = data.IndexOf("p_id=1030");
                    string strResult = data.Substring(index, 8);
                    bool Found = false;
                    int i = index;
                    while (!Found)
                    {
                         strResult = data.Substring(i, 8);
                         if (strResult.Substring(0, 1) == ">" && strResult.Substring(7, 1) == "<" && strResult.Substring(2, 1) == ".")
                         {
                              strResult = strResult.Substring(1, 6);
                              Found = true;
                         }
                         i += 1;
                    }
                    index = data.IndexOf("p_id=1002");
                    Found = false;
                    i = index;
                    while (!Found)
                    {
                         strResult = data.Substring(i, 8);
                         if (strResult.Substring(0, 1) == ">" && strResult.Substring(7, 1) == "<" && strResult.Substring(2, 1) == ".")
                         {
                              strResult = strResult.Substring(1, 6);
                              Found = true;
                         }
                         i += 1;
                    }
                    index = data.IndexOf("p_id=1007");
                    Found = false;
                    i = index;
                    while (!Found)
                    {
                         strResult = data.Substring(i, 8);
                         if (strResult.Substring(0, 1) == ">" && strResult.Substring(7, 1) == "<" && strResult.Substring(2, 1) == ".")
                         {
                              strResult = strResult.Substring(1, 6);
                              Found = true;
                         }
                         i += 1;
                    }
               }
               catch (Exception e)
               {
                    CLogger.LogErr("DownloadStringInBackground2", e);
               }
          }

          /// <summary>
          /// Runs in this order: cache clear, item-100 reads, test hooks, then online replication
          /// or an offline message. On the online path the background replication thread must be
          /// stopped before full replication starts, and bReplEnabled is restored in a finally
          /// block. result carries the outcome of the latest step that set it and picks the final
          /// success or failure message.
          /// </summary>
          private void replicateToolStripMenuItem_Click(object sender, System.EventArgs e)
          {
               bool result = true;
               
               // Empties the cache for the current item before anything reads from it; a failure
               // here is ignored so the command still runs.
               try { _Token.Cache.Clear(_Token.iItemId); }
               catch { }


               // Only for item 100. Builds several engines, each over its own CDBInterface sharing
               // _Token.Cache, and loads rooms joins, room vacancy for one day, the rooms board
               // for seven days, activity vacancy and attendant scheduling for a 30-minute slot,
               // and a series of cache lists, all from fixed dates.
               if (_Token.iItemId == 100)
               {
                    DateTime dtFrom = Convert.ToDateTime("2023-10-14");

                    CDBInterface fDB = new CDBInterface(_mdb, null, _Token.Cache);
                    fDB.TblJoins_ByRightId(_Token.iItemId, eJoinType_t.ePackagesRooms, 73);

                    CRoomsVacancyEngine fVacEngine = new CRoomsVacancyEngine(new CDBInterface(_mdb, null, _Token.Cache));
                    fVacEngine.Get(_Token.iItemId, dtFrom, dtFrom.AddDays(1));

                    CRoomsBoard fRoomsBoard = new CRoomsBoard(new CDBInterface(_mdb, null, _Token.Cache));
                    fRoomsBoard.Get((Int16)_Token.iLang, _Token.iItemId, 0, dtFrom, dtFrom.AddDays(7));


                    CActvVacancyEngine ActVacEngine = new CActvVacancyEngine(new CDBInterface(_mdb, null, _Token.Cache));
                    dtFrom = Convert.ToDateTime("2023-02-26 11:30");
                    ActVacEngine.Get(_Token.iItemId, 4, dtFrom, dtFrom.AddMinutes(30), 1);

                    ActVacEngine.GetWorkersSchedulerGenders(_Token.iItemId, eWorkerType_t.Attendant, dtFrom, dtFrom.AddMinutes(30), 0);

                    _Token.Cache.CleaningsLines.Get(_Token.iItemId, DateTime.Today);

                    _Token.Cache.Clients.Get(_Token.iItemId);
                    _Token.Cache.ExtrasDepartments.Get(_Token.iItemId,0);

             
                    GalvaRix.Reception.CRoomStatusView fRoomStatusView_Engine = new GalvaRix.Reception.CRoomStatusView(new CDBInterface(_mdb, null, _Token.Cache));
                    fRoomStatusView_Engine.Get(_Token.iItemId, DateTime.Today);
               

                    _Token.Cache.Agents.Get(_Token.iItemId);


                    _Token.Cache.Agents.Get(_Token.iItemId);
                    _Token.Cache.ResNightPrice.Get(_Token.iItemId, 201341);
                    _Token.Cache.MealsPlan.Get(_Token.iItemId, 201342);
                    _Token.Cache.ItemOverBooking.Get(_Token.iItemId, DateTime.Today.AddYears(-1));


                    _Token.Cache.ResLines.Get(_Token.iItemId, DateTime.Today.AddDays(1), DateTime.Today.AddDays(1));
                    _Token.Cache.ResLines.Get(_Token.iItemId, DateTime.Today, DateTime.Today.AddDays(1));


                    try
                    {
                         _mdb.bKeepConnOpen = true;
                    }
                    catch { }
                    finally
                    {
                         _mdb.bKeepConnOpen = false;
                    }
               }

               _Settings.Token.MarkSystemClicked();

                    
               // Each of the next blocks runs only when its marker file exists on the local disk,
               // so a normal station skips them.
               if (File.Exists(@"C:\StatTests.txt"))//for testing
               {

                    CStat2 fStat = new CStat2(new CDBInterface(_mdb, null, _Settings.Token.Cache), _Settings.Token.eLang);
                    fStat.FillStatLines(eFillSource_t.UserRequest, _Settings.Token.iItemId, 0, Convert.ToDateTime("2013-01-01"), Convert.ToDateTime("2013-12-31"), cStat2_ReportType_e.ByDatesRange, false, false);
               }

               if(File.Exists(@"C:\HebCalTests.txt"))//for testing
               {
               System.Globalization.HebrewCalendar hCalendar = new System.Globalization.HebrewCalendar();
               System.Globalization.CultureInfo myCI = System.Globalization.CultureInfo.CreateSpecificCulture("he-IL");
               myCI.DateTimeFormat.Calendar = hCalendar;

               DateTime dtHeb = DateTime.Now;
               string s1 = dtHeb.ToString("dd/MMM/yyyy", myCI);
               string s2 = dtHeb.ToString("dd MMM yyyy", myCI);
               string s3 = dtHeb.ToString("dddd dd MMMM yyyy", myCI);
               }
               // Runs local replication over one year, then the other-tables pass only if the
               // first succeeded; the outcome goes into result.
               if (File.Exists(@"C:\StatTests000.txt"))//for testing
               {
                    DateTime dtFrom = Convert.ToDateTime("2000-01-01");
                    result = CReplByLocal.ReplByLocal(_Settings.Token, _Settings.mdb, dtFrom, dtFrom.AddYears(1));
                    if (result)
                         result = CReplByLocal.ReplByLocal_OtherTables(_Settings.Token, _Settings.mdb, dtFrom);
               }
               // Prints one line to a named printer and returns, skipping the rest of the command.
               if (File.Exists(@"C:\PrintTests000.txt"))//for testing
               {
                    CRowPrinter prtr = new CRowPrinter();
                    prtr.OpenPrinter("CutePDF Writer");
                    prtr.PrintLine("tester");
                    return;
               }
               // On a station with this marker it closes four boards and imports clients when a
               // second marker exists. It then asks about translating XSL and CSS files; when that
               // branch runs, it reloads the toolbar and returns early.
               if (File.Exists(@"C:\MyFlags\MyStation.txt"))//For My test station
               {
                    System.Windows.Forms.Form frmX = this.IsFormOpen("ActivitiesBoard");
                    if (frmX != null)
                    {
                         frmX.Close();
                    }
                    frmX = this.IsFormOpen("AttractionsBoard");
                    if (frmX != null)
                    {
                         frmX.Close();
                    }

                    frmX = this.IsFormOpen("frmOccupancy");
                    if (frmX != null)
                    {
                         frmX.Close();
                    }
                    frmX = this.IsFormOpen("DayUseBoard");
                    if (frmX != null)
                    {
                         frmX.Close();
                    }

                    if (File.Exists(@"D:\Temp\xxx.txt"))
                    {
                         CLocalMdb.ImportClients(_Settings.Token, _mdb);
                    }


                    if (CalvoNix.CMsg.Show(_Settings.Token, "TranslateXslCssFiles", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.OK)
                    {
                         CSpecialAgent.TranslateXslCssFiles(_Settings, _Settings.mdb,true);

                         DisplaySimpleProgressMsg("", false);
                         LoadMainToolBar();

                         return;
                    }

               }

               

               // The parameter is stored as text, so the check compares with true.ToString(),
               // which is "True"; a missing or differently cased value counts as false.
               Boolean bForceOffLine = _mdb.GetParam("bForceOffLine") == true.ToString();
               // Full replication runs only with the service online and offline mode not forced;
               // otherwise the else branch and the final check report why.
               if (_Settings.Agent.bServiceOnLine && !bForceOffLine)
               {
                    // License replication is retried once after reloading settings and building a
                    // new CAgent; if the retry also fails, a failure message shows but the command
                    // continues.
                    if (!_Settings.Agent.ReplicateLicenseOnly())
                    {
                         _Settings.Load(true);

                         _Settings.Agent = new CAgent(this, _Settings);
                         if (!_Settings.Agent.ReplicateLicenseOnly())
                         {
                              CMsg.Show(_Settings.Token, _mdb.Translate("ActionFailed", _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                         }
                    }

                    _Settings.eCoatingStyle = eCoatingStyle_t.eFlatStyle;

                    #region DeleteForTests

                   // Both blocks test the same marker: the database is emptied and shrunk, then
                   // filled blank; a failed empty shows a message but the fill still runs.
                   if (File.Exists("C:\\EmptyDB.txt")) //For Tests
                    {
                         result = CLocalMdb.EmptyDB(_mdb);
                         if (!result)
                         {
                              System.Windows.Forms.MessageBox.Show("Failed");
                         }
                         _mdb.Shrink();
                    }

                    if(File.Exists("C:\\EmptyDB.txt")) //For Tests
                    {
                         _mdb.FillBlank();
                    }

                    // Deletes agents that no order references, found by the left join where the
                    // order side is null. It then renumbers the remaining agents to 1..n in row
                    // order and rewrites Orders to match. For example, surviving ids 5 and 9
                    // become 1 and 2, and orders for agent 9 move to agent 2.
                    if (File.Exists(@"C:\LorriVex.txt")) //For Tests
                    {
                         string sQuery = "select A.iAgentId from Agents as a left join Orders as O on A.iAgentId = O.iAgentId where O.iAgentId is null";                         
                         DataSet dSet2 = _mdb.ds(sQuery);
                         for (int zi = 0; zi < dSet2.Tables[0].Rows.Count; zi++)
                         {
                              DataRow dRow2 = dSet2.Tables[0].Rows[zi];
                               sQuery = "delete from Agents where iAgentId = " + dRow2["iAgentId"].ToString();
                              result = _mdb.ExecuteSQL(sQuery);
                         }

                         sQuery = "Select iAgentId from Agents";
                         dSet2 = _mdb.ds(sQuery);                       
                         for (int zi = 0; zi < dSet2.Tables[0].Rows.Count; zi++)
                         {
                              DataRow dRow2 = dSet2.Tables[0].Rows[zi];

                              sQuery = "update Agents set iAgentId = " + (zi+1).ToString() + " where iAgentId = " + dRow2["iAgentId"].ToString();
                              result = _mdb.ExecuteSQL(sQuery);
                              sQuery = "update Orders set iAgentId = " + (zi + 1).ToString() + " where iAgentId = " + dRow2["iAgentId"].ToString();
                              result = _mdb.ExecuteSQL(sQuery);
                         }
                    }

                    // Counts rows before and after each delete. It removes Activities and
                    // AddsMealsTiming rows older than three months before now, with the cutoff
                    // formatted yyyy-MM-dd, and WorkersScheduler rows before a fixed cutoff.
                    // AddMonths clamps the day, so a run on the 31st whose target month has 30
                    // days uses the 30th.
                    if (File.Exists(@"C:\DelOldData.txt")) //For Tests
                    {
                         string sQuery = "select count(*) from Activities";
                         Int32 iCount = _mdb.ExecuteIntScalar(sQuery);

                         sQuery = @"delete from Activities where dtEnd < '{0}'";
                         sQuery = string.Format(sQuery, (DateTime.Now.AddMonths(-3)).ToString("yyyy-MM-dd"));
                         result = _mdb.ExecuteSQL(sQuery);

                         sQuery = "select count(*) from Activities";
                         iCount = _mdb.ExecuteIntScalar(sQuery);

                         sQuery = "select count(*) from AddsMealsTiming";
                         iCount = _mdb.ExecuteIntScalar(sQuery);

                         sQuery = @"delete from AddsMealsTiming where dtDate < '{0}'";
                         sQuery = string.Format(sQuery, (DateTime.Now.AddMonths(-3)).ToString("yyyy-MM-dd"));
                         result = _mdb.ExecuteSQL(sQuery);

                         sQuery = "select count(*) from AddsMealsTiming";
                         iCount = _mdb.ExecuteIntScalar(sQuery);

                         sQuery = "select count(*) from WorkersScheduler";
                         iCount = _mdb.ExecuteIntScalar(sQuery);
                         sQuery = string.Format("delete from WorkersScheduler where dtEnd < '2014-01-01'", (DateTime.Now));
                         result = _mdb.ExecuteSQL(sQuery);

                         sQuery = "select count(*) from WorkersScheduler";
                         iCount = _mdb.ExecuteIntScalar(sQuery);
                    }
                    #endregion



                    // A maintenance failure shows two messages joined by a newline but does not
                    // stop replication.
                    result = _mdb.RunMaint();
                    if (!result)
                    {
                         CMsg.Show(_Settings.Token, _mdb.Msg(302, _Settings.Token.eLang) + "\n" + _mdb.Msg(78, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }


                    DisplaySimpleProgressMsg(_Settings.Token.eLang == eLang_t.Heb ? "מוריד עדכונים לתוכנה. אנא המתן..." : "Update Software, Please wait…", false);
                    this.Refresh();

                    // bReplEnabled is cleared before the wait and restored in the finally block
                    // below. The loop pumps Windows messages between 100 ms waits, so any Invoke
                    // from that thread onto this one, such as the one in OnReplBroughtData, can
                    // complete instead of leaving both threads waiting on each other.
                    _Settings.Token.bReplEnabled = false;
                    if (_Settings.Token.ReplThread != null && _Settings.Token.ReplThread.IsAlive)
                    {
                         while (!_Settings.Token.ReplThread.Join(100))
                         {
                              Application.DoEvents();
                         }
                    }

                    _mdb.Dispose();

                    try
                    {
                         // Repeats full replication until the agent reports success, or until the
                         // user or a failed settings reload ends the loop; with the service online
                         // and settings reloading fine, a failed pass is retried without asking.
                         while (true)
                         {
                              _Settings.Agent.Repl(true);
                              try
                              {
                                   // After each pass the item dropdown is rebuilt from the
                                   // refreshed token list. The first entry shows only the item
                                   // name, the others show "id - name", and the first is selected.
                                   // Errors here are ignored so they cannot end the loop.
                                   if (ddlItems.Visible)
                                   {
                                        _mdb.RefreshTokenItemsList(_Settings.Token);
                                        ddlItems.Items.Clear();
                                        for (int iZ = 0; iZ < _Settings.Token.lstItems.Count; iZ++)
                                        {
                                             CItem fItem = (CItem)_Settings.Token.lstItems[iZ]; ;
                                             if (iZ == 0)
                                                  ddlItems.Items.Add(_mdb.ItemName(fItem.iItemId));
                                             else
                                                  ddlItems.Items.Add(fItem.iItemId.ToString() + " - " + _mdb.ItemName(fItem.iItemId));
                                        }
                                        ddlItems.SelectedIndex = 0;
                                   }
                              }
                              catch { }
                              // On success it clears XSL files and reloads the dictionary. In
                              // online mode it then decides whether to offer moving local data
                              // online, runs integrity checks and leaves the loop.
                              if (_Settings.Agent.Status)
                              {
                                   result = CSpecialAgent.ClearXsls(_Settings, _Settings.mdb);
                                   _Settings.Token.Dictionary.ReInit();
                                   if (_Settings.eAppMode == AppMode.OnLine)
                                   {
                                        Boolean bNeedTransfer = false;
                                        Boolean bIsItemIdChanged = false;


                                        if (!bIsItemIdChanged)
                                        {
                                             // A transfer counts as needed when the stored
                                             // TransferOffLineToOnLine parameter equals the
                                             // current item id, or when the item differs from its
                                             // real parent; a parameter that fails conversion
                                             // leaves it false.
                                             try
                                             {
                                                  Int16 iFromItemID = Convert.ToInt16(_mdb.GetParam("TransferOffLineToOnLine"));
                                                  bNeedTransfer = (_Settings.Token.iItemId == iFromItemID);
                                             }
                                             catch { bNeedTransfer = false; }

                                             if (_Settings.Token.iItemId != _Settings.Token.iRealParentItemId)
                                             {
                                                  bNeedTransfer = true;
                                             }
                                             // Otherwise the local client count for the parent
                                             // item is compared with the web service count. If
                                             // local is not larger, the item id is saved as the
                                             // parameter and the flag is set. For example, 120
                                             // local against 150 online sets it, while 200 against
                                             // 150 leaves it false.
                                             if (!bNeedTransfer)
                                             {
                                                  string sQuery = "SELECT COUNT(iClientId) FROM Clients WHERE iItemId = " + _Settings.Token.iParentItemId.ToString();
                                                  Int32 iOffLineClientsCount;
                                                  try
                                                  {
                                                       iOffLineClientsCount = Convert.ToInt32(_mdb.ExecuteScaler(sQuery));
                                                  }
                                                  catch
                                                  {
                                                       iOffLineClientsCount = 0;
                                                  }
                                                  CWebService fwebService = new CWebService(_Settings.Token);
                                                  Int32 iOnLineClientsCount = fwebService.iClientsCount(_Settings.Token.iParentItemId);
                                                  if (iOffLineClientsCount <= iOnLineClientsCount)
                                                  {
                                                       _mdb.SetParam("TransferOffLineToOnLine", _Settings.Token.iItemId.ToString());
                                                       bNeedTransfer = true;
                                                  }
                                             }
                                        }
                                        // A stored "True" marks an earlier transfer that did not
                                        // finish; a read error leaves it false.
                                        Boolean bTransOffToOnFailed = false;
                                        try
                                        {
                                             bTransOffToOnFailed = _mdb.GetParam("bTransOffToOnFailed") == true.ToString();
                                        }
                                        catch
                                        {
                                        }

                                        string sOrdersQuery = "select count(*) from Orders";
                                        Int32 iCount = _mdb.ExecuteIntScalar(sOrdersQuery);

                                        // With bIsItemIdChanged left false above, the question
                                        // appears when no transfer was flagged or when an earlier
                                        // transfer left bTransOffToOnFailed set.
                                        if (bIsItemIdChanged || (!bIsItemIdChanged && !bNeedTransfer) || bTransOffToOnFailed)
                                        {
                                             // A lookup that returns the literal "Msg_233" is
                                             // taken to mean the text is missing locally, so the
                                             // Msgs table is replicated before the question is
                                             // built.
                                             if (_mdb.Msg(233, _Settings.Token.eLang) == "Msg_233")
                                             {
                                                  CDoRepl.ReplOneTbl_OnDiferentThread(_Settings.Token, "Msgs", Convert.ToDateTime("2001-01-01"));
                                             }

                                             if (CMsg.Show(_Settings.Token, _mdb.Msg(233, _Settings.Token.eLang) + "\n" + _mdb.Msg(234, _Settings.Token.eLang) + "\n" + _mdb.Msg(235, _Settings.Token.eLang), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                                             {
                                                  // The failure flag is written before the transfer
                                                  // starts and cleared only after it succeeds, so an
                                                  // interrupted transfer makes the question reappear
                                                  // on the next run.
                                                  _mdb.SetParam("bTransOffToOnFailed", true.ToString());

                                                  // Local replication covers a fixed start through two
                                                  // years ahead. The other-tables pass runs only if
                                                  // the first succeeded, and the final result also
                                                  // depends on one more agent replication.
                                                  DateTime dtFrom = Convert.ToDateTime("2000-01-01");
                                                  DateTime dtTo = dt.Now().AddYears(2);
                                                  result = CReplByLocal.ReplByLocal(_Settings.Token, _Settings.mdb, dtFrom, dtTo);
                                                  if (result)
                                                  {
                                                       result = CReplByLocal.ReplByLocal_OtherTables(_Settings.Token, _Settings.mdb, dtFrom);
                                                  }

                                                  if (result)
                                                  {
                                                       CMsg.Show(_Settings.Token, _mdb.Msg(203, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                                  }
                                                  else
                                                  {
                                                       CMsg.Show(_Settings.Token, _mdb.Msg(202, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                                  }
                                                  if (result)
                                                  {
                                                       _mdb.SetParam("bTransOffToOnFailed", false.ToString());
                                                       _Settings.Agent.Repl();
                                                       result = _Settings.Agent.Status;
                                                  }
                                             }                                            
                                        }
                                        DisplaySimpleProgressMsg("", false);
                                   }
                                   // && binds tighter than ||, so checks run in online mode either
                                   // on a head office station that is head office or on any
                                   // station that is not a head office station. The fast and full
                                   // checks can each show message 195, so it may appear twice; the
                                   // full check signals a problem with the value 2.
                                   if (_Settings.eAppMode == AppMode.OnLine && (_Settings.Token.bHeadOfficeStation && _Settings.Token.bHeadOffice || !_Settings.Token.bHeadOfficeStation))
                                   {
                                        if (!_mdb.CheckIntegrity_Fast(_Settings.Token))
                                        {
                                             CMsg.Show(_Settings.Token, _mdb.Msg(195, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        }
                                        Int16 iCheck = _mdb.CheckIntegrity(_Settings.Token);
                                        if (iCheck == 2)
                                        {
                                             CMsg.Show(_Settings.Token, _mdb.Msg(195, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        }
                                   }
                                   break;
                              }
                              else
                              {
                                   // On failure result is forced false. With the service online,
                                   // settings are reloaded and the loop retries, ending only if
                                   // the reload fails. Offline, the user picks Retry to go round
                                   // again, or anything else to stop.
                                   result = false;
                                   if (_Settings.Agent.bServiceOnLine)
                                   {
                                        if (!_Settings.Load(true))
                                        {
                                             break;
                                        }
                                        this.Refresh();
                                   }
                                   else if (CMsg.Show(_Settings.Token, _mdb.Msg(1, _Settings.Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation) != DialogResult.Retry)
                                   {
                                        break;
                                   }
                              }
                         }

                    }
                    catch (Exception ee)
                    {
                         // An exception anywhere in the loop ends it and is logged; result keeps
                         // whatever value it had.
                         CLogger.LogErr("replicateToolStripMenuItem_Click *2*", ee);
                    }

                    finally
                    {
                         // Background replication is re-enabled on every exit from the loop,
                         // including exceptions.
                         _Settings.Token.bReplEnabled = true;
                    }
                    // The toolbar and translated strings are reloaded after the loop, before the
                    // outcome message.
                    DisplaySimpleProgressMsg(_mdb.Msg(109, _Settings.Token.eLang), true);
                    LoadMainToolBar();
                    DisplaySimpleProgressMsg(_mdb.Msg(109, _Settings.Token.eLang), true);//loading strings
                    Translate();
                    DisplaySimpleProgressMsg("", false);
                    // Because result comes from the latest step that set it, a maintenance failure
                    // followed by a successful pass without a transfer still reports failure.
                    if (result)
                    {
                         CMsg.Show(_Settings.Token, _mdb.Msg(6, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                         CMsg.Show(_Settings.Token, _mdb.Translate("ActionFailed", _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
               }
               else
               {
                    // Offline without force, XSL files are cleared and message 1 is shown; forced
                    // offline skips this and shows message 291 below instead.
                    if (!bForceOffLine)
                    {
                         result = CSpecialAgent.ClearXsls(_Settings, _Settings.mdb);
                         DisplaySimpleProgressMsg("", false);
                         CMsg.Show(_Settings.Token, _mdb.Msg(1, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
               }
               if (bForceOffLine)
               {
                    CMsg.Show(_Settings.Token, _mdb.Msg(291, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
               }
          }
     }
}
