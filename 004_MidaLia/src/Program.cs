/*
 * Starts a Windows Forms application. It installs handlers for unhandled exceptions, shows a
 * borderless splash form built from a shared CSettings object, and initializes the settings. It
 * then works through a chain of startup steps before handing control to Form1. Most steps sit in
 * their own try/catch and talk to each other only through the bLoad flag and the _Settings
 * instance, so a failed step logs the error and later steps read bLoad to decide whether to run.
 * The order is Init, then image copying, the flag-file maintenance, first-run language selection,
 * the clock check that picks a full or cached Load, the daily backup, and finally Application.Run,
 * which happens only if bLoad ends true.
 */
using System;
using System.Windows.Forms;
using EldeTro;

namespace MidaLia
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // CatchException mode sends UI-thread exceptions to UIThreadException instead of the
            // default dialog; this must be set before any window is created, or
            // SetUnhandledExceptionMode throws.
            Application.ThreadException += UIThreadException;
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // Exceptions raised on non-UI threads go to CurrentDomain_UnhandledException, which
            // always ends the application.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Application.EnableVisualStyles();
            // Like the exception mode above, this must run before the first form is created, or it
            // throws.
            Application.SetCompatibleTextRenderingDefault(false);
            System.Threading.Thread.CurrentThread.Name = "MainThread";
            CSettings _Settings = new CSettings();

            // The splash is shown before the slow Init call; Refresh paints it at once because no
            // message loop is running yet.
            frmPre pr = new frmPre(_Settings);
            pr.FormBorderStyle = FormBorderStyle.None;
            pr.Show();
            pr.Refresh();
            // Stays false if Init throws, which skips every later step that checks bLoad.
            bool bLoad = false;

			// Runs outside any try block, so an exception here is not logged by Main's own catch
			// blocks.
			EZMisc.CMisc.SetRoamind_Flag_By_Checking_WritingPermmissions();
            
            try
            {
                bLoad = _Settings.Init();
            }
            catch (Exception errInit)
            {
                CLogger.LogErr("Program.Settings.Init Failed!", errInit);
            }

            try
            {
                if (bLoad == true)
                {
                    //only for Debug on my Computer allow a copy of the Images Folder to the Work
                    if ((Environment.CurrentDirectory.IndexOf(@"(") > -1) && (System.IO.Directory.Exists(_Settings.Token.sImagesDir) == false))
                    {
                        System.IO.Directory.CreateDirectory(_Settings.Token.sImagesDir);
                        string sCurDir = Environment.CurrentDirectory + @"\Images\";
                        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(sCurDir);
                        // A failed copy of a single file is swallowed and the loop continues, and
                        // existing files are overwritten.
                        foreach (System.IO.FileInfo f in di.GetFiles("*.*"))
                        {
                            try { System.IO.File.Copy(sCurDir + f.Name, _Settings.Token.sImagesDir + f.Name, true); }
                            catch { }
                        }

                        // Keeps the Images\ base so that Agents\ is appended to it rather than to
                        // Dana\.
                        string sDir2 = sCurDir;
                        sCurDir += @"Dana\";
                        if (System.IO.Directory.Exists(_Settings.Token.sImagesDir + @"Dana/") == false)
                        {
                            System.IO.Directory.CreateDirectory(_Settings.Token.sImagesDir + @"Dana/");
                        }
                        // If a source subfolder is missing, GetFiles throws; the outer catch logs
                        // "Copy Pics 1", and any later folders are not copied.
                        System.IO.DirectoryInfo di2 = new System.IO.DirectoryInfo(sCurDir);
                        foreach (System.IO.FileInfo f in di2.GetFiles("*.*"))
                        {
                            try { System.IO.File.Copy(sCurDir + f.Name, _Settings.Token.sImagesDir + @"Dana/" + f.Name, true); }
                            catch { }
                        }

                        sCurDir = sDir2;
                        sCurDir += @"Agents\";
                        if (System.IO.Directory.Exists(_Settings.Token.sImagesDir + @"Agents/") == false) {
                            System.IO.Directory.CreateDirectory(_Settings.Token.sImagesDir + @"Agents/");
                        }
                        System.IO.DirectoryInfo di3 = new System.IO.DirectoryInfo(sCurDir);
                        foreach (System.IO.FileInfo f in di3.GetFiles("*.*"))
                        {
                            try { System.IO.File.Copy(sCurDir + f.Name, _Settings.Token.sImagesDir + @"Agents/" + f.Name, true); }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception e) { CLogger.LogErr("Copy Pics 1", e); }


            try
            {
                //On Vista with windows UAC (operating system access) problem 
                if (System.IO.File.Exists(@"C:\Temp\bDelCalrarex.txt") == true)
                {
                    // The flag file in C:\Temp triggers a one-time prompt to delete the database
                    // at sMdbPath. The flag is deleted whatever the answer, but if deleting the
                    // database throws, the flag stays and the prompt returns on the next start.
                    if (CalvoNix.CMsg.Show(_Settings.Token, "delete " + _Settings.sMdbPath, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                    {
                        System.IO.File.Delete(_Settings.sMdbPath);
                    }
                    System.IO.File.Delete(@"C:\Temp\bDelCalrarex.txt");
                }
            }
            catch (Exception e)
            {
                CLogger.LogErr("on vista I can not find Calrarex.mdb - Need a way to delete it", e);
            }

            try
            {
                //On Vista with windows UAC (operating system access) problem 
                if (System.IO.File.Exists(@"C:\Temp\bCopyCalrarex.txt") == true)
                {
                    string midaLiaPath = @"C:\Midalia";
                    // On Cancel the flag file stays and startup continues, so the prompt appears
                    // again on the next run.
                    if (CalvoNix.CMsg.Show(_Settings.Token, "Copy " + _Settings.sMdbPath + @" To C:\Midalia\Calrarex.mdb", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                    {
                        if (System.IO.Directory.Exists(midaLiaPath) == false)
                        {
                            System.IO.Directory.CreateDirectory(midaLiaPath);
                        }
                        // File.Copy without overwrite throws if C:\Midalia\Calrarex.mdb exists; the flag
                        // file is then kept and the error logged.
                        System.IO.File.Copy(_Settings.sMdbPath, midaLiaPath + @"\Calrarex.mdb");
                        System.IO.File.Delete(@"C:\Temp\bCopyCalrarex.txt");
                        // After a confirmed copy, Main returns without loading settings or
                        // starting Form1, so the program ends here.
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                CLogger.LogErr("on vista I can not find Calrarex.mdb - Need a way to Copy it 2", e);
            }


            try
            {
                if (bLoad == true)
                {
                    // The language dialog appears only when IsFirstRun is true and the database
                    // also reports zero items. The splash is closed first so it does not cover the
                    // modal dialog.
                    if (IsFirstRun(_Settings) == true)
                    {
                        if (_Settings.mdb.CountItems() == 0)
                        {
                            pr.Close();
                            //only first time ask language
                            Language_Select f = new Language_Select(_Settings);
                            f.ShowDialog();

                            _Settings.Token.eLang = f.eLang;
                            // The language is stored as its integer value in text form under the
                            // "iLang" parameter.
                            _Settings.mdb.SetParam("iLang", Convert.ToInt32((int)_Settings.Token.eLang).ToString());

                            f.Dispose();
                            _Settings.FirstRunOnly();
                        }
                    }
                    else
                    {
                        // On later runs a missing or empty "iLang" parameter defaults to Heb.
                        if (_Settings.mdb.GetParam("iLang") == null || _Settings.mdb.GetParam("iLang").Length == 0)
                        {
                            _Settings.mdb.SetParam("iLang", Convert.ToInt32(eLang_t.Heb).ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CLogger.LogErr("Registration Form", e);
            }

            try
            {
                if (bLoad == true)
                {
                    bool bMemory = true;

                    DateTime dtLocal = _Settings.GetLastLocalTime(_Settings.Token);
                    DateTime dtServer = _Settings.GetLastServerTime(_Settings.Token);
                    // When both stored times equal the 2000-01-01 value from CMisc, no time has
                    // been recorded yet, so the cached path is kept.
                    if ((dtServer == EZMisc.CMisc.dt20000101()) && (dtLocal == EZMisc.CMisc.dt20000101()))
                    {
                        bMemory = true;
                    } 
                    else
                    {
                        // A clock earlier than the last recorded local time disables the cached
                        // path.
                        if (EldeTro.dt.Now() < dtLocal)
                        {
                            bMemory = false;
                        }
                        // Because == binds tighter than &&, this reads as: server time is set and
                        // now is not later than server time minus one day. For example, with a
                        // server time of the 10th at 12:00 and a clock of the 9th at 11:00, the
                        // cutoff is the 9th at 12:00, so now is not later, and bMemory becomes
                        // false.
                        if ((dtServer > Convert.ToDateTime("01/01/01")) && (EldeTro.dt.Now() > dtServer.AddDays(-1)) == false)
                        {
                            bMemory = false;
                        }
                    }

                    if (bMemory == false)
                    {
                        // When the clock check fails, Settings.dat is deleted and Load is called
                        // with true; otherwise Load() runs and the cache is initialized.
                        System.IO.File.Delete(_Settings.Token.sDataDir + @"Settings.dat");
                        bLoad = _Settings.Load(true);
                    }
                    else
                    {
                        bLoad = _Settings.Load();
                        _Settings.InitCache();
                    }

                    // The backup runs only after a successful load.
                    if (bLoad == true) //Before we start lets do the daily Backup that is needed once a day
                    {
                        _Settings.RunDailyBackup();
                    }
                }
            }
            catch (Exception errLoad)
            {
                CLogger.LogErr("Program.Settings.Load", errLoad);
                // Any exception while loading clears bLoad, so the UI starts only if the
                // forced-offline recovery below succeeds.
                bLoad = false;
            }

            try 
            {
                if (bLoad == false && _Settings.mdb != null)
                {
                    // This is a recovery path for a failed load with an open database. It runs
                    // only when the "bForceOffLine" parameter equals "True", which is the text of
                    // true.ToString(), and no item id is set.
                    if (_Settings.mdb.GetParam("bForceOffLine") == true.ToString() && _Settings.Token.iItemId == 0)
                    {
                        // Picks the smallest item that is its own parent; bLoad becomes true only
                        // if that id is positive.
                        string strQuery = "select min(iItemId) from Items where iItemId = iParentItemId";
                        try
                        {
                            // Convert.ToInt16 overflows above 32767; that exception, like any
                            // query error, is swallowed and bLoad stays false.
                            _Settings.Token.iItemId = Convert.ToInt16(_Settings.mdb.ExecuteIntScalar(strQuery));
                            bLoad = (_Settings.Token.iItemId > 0);
                        }
                        catch{}
                    }
                }


                if (bLoad == true)
                {
                    if (pr != null)
                    {
                        // Errors are ignored so that closing the first splash, which the language
                        // step may already have closed, cannot stop startup.
                        try
                        {
                            pr.Close();
                            pr.Dispose();
                        }
                        catch { }
                    }

                    try
                    {
                        // A fresh splash is created and passed to Form1 below, so it stays visible
                        // while the main form starts.
                        pr = new frmPre(_Settings);
                        pr.FormBorderStyle = FormBorderStyle.None;
                        pr.Show();
                    }
                    catch (Exception e)
                    {
                        CLogger.LogErr("Program.Main.Show Pre Failed!", e);
                    }

                    try
                    {
                        // Application.Run blocks until the main form closes. Any exception that
                        // escapes is logged along with a second advisory line.
                        Application.Run(new Form1(_Settings, pr));
                    }
                    catch (Exception e)
                    {
                        CLogger.LogErr(string.Format("Midalia Execution Failed! {0}", e.ToString()), e);
                        CLogger.LogErr("Please Run Windows Update!");
                    }
                }
            }
            catch (Exception e)
            {
                CLogger.LogErr("Program.Main.Last Step Failed!", e);
            }
        }


        /// <summary>
        /// Logs the exception text and stack trace, then asks Abort/Retry/Ignore. Only Abort exits;
        /// Retry and Ignore both let the application continue. If logging or the dialog itself
        /// throws, a fallback box is shown and the application exits whichever button is pressed.
        /// </summary>
        private static void UIThreadException(object sender, System.Threading.ThreadExceptionEventArgs t)
        {
            DialogResult result = DialogResult.Cancel;
            try
            {
                CLogger.LogErr(string.Format("An application error occurred with the following information:\n\n{0}\n\nStack Trace:\n{1}",
                                   t.Exception.Message, t.Exception.StackTrace));
                result = ShowThreadExceptionDialog("Windows Forms Error");
            }
            catch
            {
                try
                {
                    MessageBox.Show("Fatal Windows Forms Error", "Fatal Windows Forms Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Stop);
                }
                finally
                {
                    Application.Exit();
                }
            }

            // Exits the program when the user clicks Abort.
            if (result == DialogResult.Abort)
                Application.Exit();
        }

        /// <summary>
        /// The cast throws if ExceptionObject is not an Exception, which leads to the fallback
        /// message box. The finally block exits the application in every case.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {

            try
            {

                Exception ex = (Exception)e.ExceptionObject;
                 CLogger.LogErr(String.Format("An application error occurred with the following information:\n\n{0}\n\nStack Trace:\n{1}", ex.Message, ex.StackTrace));

            }
            catch (Exception exc)
            {

                MessageBox.Show("Fatal Non-UI Error",
                   "Fatal Non-UI Error. Could not write the error to the event log. Reason: "
                   + exc.Message, MessageBoxButtons.OK, MessageBoxIcon.Stop);

            }
            finally
            {

                Application.Exit();

            }

        }

        /// <summary>
        /// Returns the button the user pressed so UIThreadException can decide whether to exit.
        /// </summary>
        private static DialogResult ShowThreadExceptionDialog(string title)
        {
            DialogResult result = MessageBox.Show("An application error occurred. Please contact the MidaLia",
                       title, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Stop);
            return result;
        }

        /// <summary>
        /// Returns true when Items has no positive ids, when SubItems has none, or when
        /// "FirstTimeSuccess" is not "True". Convert.ToBoolean returns false for a null string, so
        /// a missing parameter also counts as a first run.
        /// </summary>
        private static bool IsFirstRun(CSettings _Settings)
        {
            try
            {
                EZdb.CMdb mdb = _Settings.mdb;
                if (Convert.ToInt32(mdb.ExecuteScaler("SELECT COUNT(iItemId) FROM Items WHERE iItemId > 0")) == 0)
                {
                    return true;
                }
                if (Convert.ToInt32(mdb.ExecuteScaler("SELECT COUNT(iSubItemId) FROM SubItems WHERE iSubItemId > 0")) == 0)
                {
                    return true;
                }
                // An empty or non-boolean parameter value makes Convert.ToBoolean throw; that
                // case, like any query failure, is logged and falls through to return true.
                return !Convert.ToBoolean(mdb.GetParam("FirstTimeSuccess"));
            }
            catch (Exception e)
            {
                CLogger.LogErr("IsFirstRun", e);
            }
            return true;
        }

        /// <summary>
        /// Appends to C:\Debug.txt a blank line, a date and time stamp, the indented message, and a
        /// dashed separator line.
        /// </summary>
        private static void LogDebug(string sInfo)
        {
            using (System.IO.StreamWriter w = System.IO.File.AppendText(@"C:\Debug.txt"))
            {
                w.Write("\r\n");
                w.WriteLine("{0} {1}", EldeTro.dt.Now().ToShortDateString(), EldeTro.dt.Now().ToLongTimeString());
                w.WriteLine("  {0}", sInfo);
                w.WriteLine("--------------------------------------------------------------");
                // Update the underlying file.
                w.Flush();
                // Close the writer and underlying file.
                w.Close();
            }
        }
    }
}
