/*
 * Builds the application's runtime settings at startup and keeps them in a shared CInfoToken,
 * which other code reads through this class's pass-through properties. Init must run first. It
 * picks the data, XSL, CSS, docs, images, scripts and queries folders from flag files and drive
 * probes. It then opens or creates the local database in mdb, upgrades and maintains it, and loads
 * language, station mode, caches and print settings into Token. Load then signs the user in,
 * either from the Settings.dat file written by SerializeToFile or through the login and proxy
 * dialogs and the web service, and saves the result. The remaining methods handle backup,
 * first-run defaults, SMTP matching, license flags and timing logs.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.Generic;
using EldeTro;
using EZdb;
using EZMisc;
using GarbeZa;
using CalvoNix;
using CalvoNix.Forms;
using System.Xml;
using System.Xml.Xsl;
using RalteRia.Data;

namespace MidaLia
{
    public class CSettings
    {
        /// <summary>
        /// Shared session state. Init replaces it with a fresh instance, and every property below
        /// reads or writes through it, so using them before Init throws a NullReferenceException.
        /// </summary>
        public CInfoToken Token;

        /// <summary>
        /// These properties only forward to Token. The read-only ones (iLang, sUsrName, iUserId,
        /// sMdbPath) have no setter here, so those values are assigned on Token directly.
        /// </summary>
        public int iCurrUserId
        {
            get { return Token.iCurrUserId; }
            set { Token.iCurrUserId = value; }
        }
        public AppMode eAppMode
        {
            get { return Token.eAppMode; }
            set { Token.eAppMode = value; }
        }
        public int iLang
        {
            get { return Token.iLang; }
        }
        public string sUsrName
        {
            get { return Token.sUsrName; }
        }
        /// <summary>
        /// Write-through: setting sPwd changes the token, so the next SerializeToFile stores the
        /// new password.
        /// </summary>
        public string sPwd
        {
            get {return Token.sPwd;}
            set {Token.sPwd = value;}
        }
        public int iUserId
        {
            get { return Token.iUserId; }
        }
        public string sMdbPath
        {
            get { return Token.sMdbPath; }
        }
        /// <summary>
        /// Load does not use this property; it declares a local of the same name filled from
        /// IsFirstRun.
        /// </summary>
        public bool bFirstRun
        {
            get { return Token.bFirstRun; }
            set { Token.bFirstRun = value; }
        }
        public bool bNewVer
        {
            get { return Token.bNewVer; }
            set { Token.bNewVer = value; }
        }

        /// <summary>
        /// Expiry of the main license. LoadFromFile, the online refresh in Load and the
        /// client-details login all fill it. Load treats a value earlier than now as expired, and
        /// SerializeToFile stores it as text.
        /// </summary>
        public DateTime dtLicense;
        public CAgent Agent;
        public CScheduler Scheduler;
        /// <summary>
        /// Local database handle. Init creates it, more than once on some paths, and Load replaces
        /// it after login. Most methods here dereference it without a null check, so Init must have
        /// succeeded first.
        /// </summary>
        public EZdb.CMdb mdb;
        private string _sLogFilePath;
        public Form1 Frm;
        /// <summary>
        /// Declared volatile so that a value set on one thread is seen by code reading it on
        /// another.
        /// </summary>
        public volatile bool bSendGreetingMails = false;
        /// <summary>
        /// ArrayList of CLicense entries. CalcLicenseType and SerializeToFile iterate it and throw
        /// on null, so every loader assigns a new list before filling it.
        /// </summary>
        public ArrayList aLicenseLst;

        public System.Xml.Xsl.XslCompiledTransform transform;

        public bool bNoPrint = false;
        public eCoatingStyle_t eCoatingStyle;

        /// <summary>
        /// Returns false when the user cancels host selection, when the configured database file is
        /// missing, when a new database can't be created, or when any step outside its own try
        /// block throws. It also returns false when periodic maintenance runs and reports failure.
        /// Other failures are only logged and skipped. sInit collects a trail of steps that is
        /// logged only in the outer catch, so new steps should append to it.
        /// </summary>
        public bool Init()
        {
            bool bInit_OK = true;
            bool bResIsNew = false;
            bool bShowMsg = true;
            bool bDevFolder = false;
            string sInit = "";
            try
            {
                sInit += "\nBegin";
                // Token is rebuilt from scratch on every call, so anything stored on an earlier
                // token (forms, events, caches) is dropped.
                Token = new CInfoToken();
                Token.Forms = new FormsCollection();
                Token.bReplEnabled = true;
                Token.ResChangedEvent = new EZMisc.CResChangedEvent();
                Token.DisplayConnectToServer_Event = new EZMisc.CDisplayConnectToServer_Event();
                Token.GeneralEvent = new EZMisc.CGeneralEvent();
                Token.eUserPermission =  eUserPermission_t.None;
                
                sInit += "\nBegin 2";
                // Starting values for LogDebugEnd in case it is called before any LogDebugStart.
                _dtDebug = EldeTro.dt.Now();
                _sDebug = "";
                sInit += "\nBegin 3";
                eCoatingStyle = eCoatingStyle_t.ThreeD;
                // bShowMsg ends up true only if this flag file exists, or if the check itself
                // throws. When true, Init later shows the chosen data folder in a message box.
                try { bShowMsg = File.Exists("C:\\MidaLia\\bShowMsg.txt"); }
                catch { }
                // bDebugMode gates LogDebugStart.
                try { bDebugMode = System.IO.File.Exists("C:\\DebugFlag.txt"); }
                catch { }
                sInit += "\nSet Directories";
                // Holds the station mode read from the database. It is reset again just before
                // that read.
                eStationMode_t eAppNetworkRole = 0;
                try
                {
                    // NoPrint.txt sets bNoPrint. DevFlag.txt switches every folder to the fixed
                    // development layout below instead of the user-data search.
                    try { bNoPrint = File.Exists("C:\\MyFlags\\NoPrint.txt"); }
                    catch { }
                    try { bDevFolder = File.Exists("C:\\MyFlags\\DevFlag.txt"); }
                    catch { }
                    if (bDevFolder)
                    {
                        if (Directory.Exists("C:\\MidaLia_LocalHost\\"))
                        {
                            // The LocalHost data tree on C: is used if it exists. Otherwise the D:
                            // branch below is taken without checking that the D: folder exists.
                            Token.sDataDir = @"C:\MidaLia_LocalHost\";
                            Token.sXmlXslDir = Token.sDataDir + @"XMLXSL\";
                            Token.DocsDir = Path.Combine(Token.sDataDir,"Docs");
                            Token.sCssDir = Token.sDataDir + @"Css\";
                            {
                                Token.sImagesDir = @"C:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Images\";
                                Token.sScriptsDir = @"C:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Scripts\";
                                Token.sQueriesDir = @"C:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Queries\";
                            }
                        }
                        else
                        {
                            Token.sDataDir = @"D:\MidaLia_LocalHost\";
                            Token.sXmlXslDir = Token.sDataDir + @"XMLXSL\";
                            Token.DocsDir = Path.Combine(Token.sDataDir, "Docs");
                            Token.sCssDir = Token.sDataDir + @"Css\";
                            {
                                // The Scripts path is assigned here only as a probe. If that D:
                                // folder exists, the three D: folders are used, otherwise the C:
                                // ones; either way sImagesDir is overwritten before use.
                                Token.sImagesDir = @"D:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Scripts\";
                                if (Directory.Exists(Token.sImagesDir))
                                {
                                    Token.sImagesDir = @"D:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Images\";
                                    Token.sScriptsDir = @"D:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Scripts\";
                                    Token.sQueriesDir = @"D:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Queries\";
                                }
                                else
                                {
                                    Token.sImagesDir = @"C:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Images\";
                                    Token.sScriptsDir = @"C:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Scripts\";
                                    Token.sQueriesDir = @"C:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Queries\";
                                }
                            }
                        }
                        // The images path is converted to forward slashes, while the other folder
                        // paths keep backslashes. The production branch below does the same
                        // conversion.
                        Token.sImagesDir = Token.sImagesDir.Replace("\\", "/");
                    }
                    else
                    {
                        {
                            // Production search order for sDataDir: a ForceHere.txt marker on D:
                            // then C:, a marker in roaming then local AppData, an existing folder
                            // on C:, an existing folder on D:, and finally creation of a new
                            // folder. A failed GetFolderPath leaves its string empty.
                            string sAppDataFolder_Roaming = "";
                            string sAppDataFolder_Local = "";
                            try
                            {
                                sAppDataFolder_Roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                            }
                            catch { }
                            try
                            {
                                sAppDataFolder_Local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                            }
                            catch { }
                            // Marker files take precedence over everything else, and the D: marker
                            // is checked before the C: one.
                            if (File.Exists(@"D:\MidaLia\ForceHere.txt"))
                            {
                                sInit += "\nD:\\MidaLia";
                                Token.sDataDir = @"D:\MidaLia\";
                            }
                            else if (File.Exists(@"C:\MidaLia\ForceHere.txt"))
                            {
                                sInit += "\nC:\\MidaLia";
                                Token.sDataDir = @"C:\MidaLia\";
                            }
                            else if (File.Exists(sAppDataFolder_Roaming + "\\MidaLia\\MidaliaRoaming.txt")
                                || File.Exists(sAppDataFolder_Roaming + "\\MidaLia\\ForceHere.txt"))
                            {
                                sInit += "\nsAppDataFolder_Roaming";
                                Token.sDataDir = sAppDataFolder_Roaming + "\\MidaLia\\";  //"C:\\Documents and Settings\\UsrName\\אפיליקציות\\MidaLia\\"
                            }
                            else if (File.Exists(sAppDataFolder_Local + "\\MidaLia\\MidaliaRoaming.txt")
                                || File.Exists(sAppDataFolder_Local + "\\MidaLia\\ForceHere.txt"))
                            {
                                sInit += "\nsAppDataFolder_Local";
                                Token.sDataDir = sAppDataFolder_Local + "\\MidaLia\\";  //"C:\\Documents and Settings\\UsrName\\אפיליקציות\\MidaLia\\"
                            }
                            else if (Directory.Exists(@"C:\MidaLia"))
                            {
                                sInit += "\nC:\\MidaLia";
                                Token.sDataDir = @"C:\MidaLia\";
                            }
                            else
                            {
                                try
                                {
                                    bool bDataDir_OK = false;
                                    // Directory.Exists is case-insensitive on Windows, so this
                                    // literal still matches the folder assigned on the next line
                                    // despite the different letter case.
                                    if (Directory.Exists(@"D:\Midalia"))
                                    {
                                        sInit += "\nD:\\MidaLia";
                                        Token.sDataDir = @"D:\MidaLia\";
                                        bDataDir_OK = true;
                                    }
                                    else
                                    {
                                        sInit += "\nelse";
                                        try
                                        {
                                            // Chooses the drive for a new data folder. D: is used
                                            // only when it reports DRIVE_FIXED; any other drive
                                            // type sends the folder to C:.
                                            bool bDIsRegularDrive = ((int)EZMisc.CMisc.GetDriveType("D:") == (int)EZMisc.CMisc.eDriveType_t.DRIVE_FIXED);//if Not dvd drive

                                            if (!bDIsRegularDrive)
                                            {
                                                sInit += "\n!bDIsRegularDrive";
                                                Token.sDataDir = @"C:\MidaLia\";
                                                // Creates the folder and seeds it from the install
                                                // folder. File.Copy runs with overwrite false, so it
                                                // throws if the target exists; the catch then leaves
                                                // bDataDir_OK false and the roaming fallback below
                                                // takes over.
                                                try
                                                {
                                                    Directory.CreateDirectory(Token.sDataDir);
                                                    string sInstallDir = @"C:\Program Files\MidaLia\";
                                                    string sFileName = "Calrarex.mdb";
                                                    if (File.Exists(sInstallDir + sFileName))
                                                        File.Copy(sInstallDir + sFileName, Token.sDataDir + sFileName, false);
                                                    sFileName = "Settings.dat";
                                                    if (File.Exists(sInstallDir + sFileName))
                                                        File.Copy(sInstallDir + sFileName, Token.sDataDir + sFileName, false);
                                                    // bNewVer marks a freshly seeded folder. Later in
                                                    // Init it forces CSpecialAgent.ClearXsls even when
                                                    // Hotel.css exists.
                                                    bNewVer = true;
                                                    bDataDir_OK = true;
                                                }
                                                catch (Exception excC)
                                                {
                                                    CLogger.LogErr("CSettings.Init.CreateDirectory" + Token.sDataDir, excC);
                                                }
                                            }
                                            else
                                            {
                                                // Same seeding as the C: branch, but without its own
                                                // try block. A failure here jumps to the exDrive
                                                // catch, which also leaves bDataDir_OK false.
                                                sInit += "\nToken.sDataDir = D:\\MidaLia";
                                                Token.sDataDir = @"D:\MidaLia\";
                                                Directory.CreateDirectory(Token.sDataDir);
                                                string sInstallDir = @"D:\Program Files\MidaLia\";
                                                string sFileName = "Calrarex.mdb";
                                                if (File.Exists(sInstallDir + sFileName))
                                                    File.Copy(sInstallDir + sFileName, Token.sDataDir + sFileName, false);
                                                sFileName = "Settings.dat";
                                                if (File.Exists(sInstallDir + sFileName))
                                                    File.Copy(sInstallDir + sFileName, Token.sDataDir + sFileName, false);
                                                bNewVer = true;
                                                bDataDir_OK = true;
                                            }
                                        }
                                        catch (Exception exDrive)
                                        {
                                            CLogger.LogErr("CSettings.Init.CreateDirectory.bDataDir_OK" + bDataDir_OK.ToString(), exDrive);
                                        }

                                        // Fallback when neither drive could be used: roaming
                                        // AppData. A MidaliaRoaming.txt marker is also written so
                                        // that the search above picks this folder directly next
                                        // time.
                                        if (!bDataDir_OK)//טיפול בבעיות
                                        {
                                            sInit += "\nNo Permissions on C && D";
                                            Token.sDataDir = sAppDataFolder_Roaming + "\\MidaLia\\";  //"C:\\Documents and Settings\\UsrName\\אפיליקציות\\MidaLia\\"
                                            try
                                            {
                                                if (!Directory.Exists(Token.sDataDir))
                                                {
                                                    Directory.CreateDirectory(Token.sDataDir);
                                                }
                                                try
                                                {
                                                    File.Create(Token.sDataDir + "\\MidaliaRoaming.txt");
                                                }
                                                catch (Exception exC)
                                                {
                                                    CLogger.LogErr("CSettings.Init.File.Create Failed: " + Token.sDataDir + "\\MidaliaRoaming.txt", exC);
                                                }
                                            }
                                            catch (Exception exC)
                                            {
                                                CLogger.LogErr("CSettings.Init.CreateDirectory Failed: " + Token.sDataDir, exC);
                                            }
                                        }

                                        // Seeds the Css folder with the two style sheets from the
                                        // working directory's XmlXsl folder. hotel_1.css is copied
                                        // only when hotel.css exists, and an existing target makes
                                        // the copy throw and be logged.
                                        try
                                        {
                                            string sFileName = "hotel.css";
                                            Directory.CreateDirectory(Token.sDataDir + "Css");
                                            string sOriginalFolder = Environment.CurrentDirectory + "\\XmlXsl\\";
                                            if (File.Exists(sOriginalFolder + sFileName))
                                            {
                                                File.Copy(sOriginalFolder + sFileName, Token.sDataDir + "Css\\Hotel.css");
                                                File.Copy(sOriginalFolder + "hotel_1.css", Token.sDataDir + "Css\\Hotel_1.css");
                                            }
                                        }
                                        catch (Exception exC)
                                        {
                                            CLogger.LogErr("CSettings.Init.CreateDirectory.Css Failed: " + Token.sDataDir, exC);
                                        }
                                    }
                                }
                                catch (Exception excStep2)
                                {
                                    CLogger.LogErr("Settings.Init.SetDirectories.Step2", excStep2);
                                    // Last resort for this branch is the parent of the current
                                    // working directory. The trailing backslash lets the
                                    // concatenations below form valid paths.
                                    Token.sDataDir = Directory.GetParent(Environment.CurrentDirectory) + "\\";
                                }
                            }

                            // An EZData_2 subfolder turns on a host chooser. Index 0 is the base
                            // folder itself, and index j above 0 maps to subfolder EZData_{j+1}.
                            bool bHostsSelectionWindow_Enabled = Directory.Exists(Token.sDataDir + "EZData_2");
                            if (bHostsSelectionWindow_Enabled)
                            {
                                #region HostsSelectionWindow_Enabled
                                List<string> lstHotels = new List<string>();
                                try
                                {
                                    if (File.Exists(Token.sDataDir + "HotelsList.txt"))
                                    {
                                        // Names are read one per line using code page 1255. A
                                        // missing or unreadable file is only logged, and the list
                                        // is padded below.
                                        string[] sHotels = System.IO.File.ReadAllLines(Token.sDataDir + "HotelsList.txt", System.Text.Encoding.GetEncoding(1255));
                                        for (int i = 0; i < sHotels.Length; i++)
                                        {
                                            lstHotels.Add(sHotels[i]);
                                        }
                                    }
                                    else
                                    {
                                        CLogger.LogErr("HotelsList.txt Not exists: " + Token.sDataDir + "HotelsList.txt");
                                    }
                                }
                                catch (Exception exHotelsList)
                                {
                                    CLogger.LogErr("Read HotelsList Failed", exHotelsList);
                                }
                                // Pads the list to at least ten names. A file with 3 lines gets
                                // Hotel 4 through Hotel 10 added; a file with 12 lines keeps all
                                // 12 and gains none.
                                for (int i = lstHotels.Count; i < 10; i++)
                                {
                                    lstHotels.Add("Hotel " + (i + 1).ToString());//hard coded !!
                                }
                                ArrayList lstHotels2 = new ArrayList();
                                for (int j = 0; j < lstHotels.Count; j++)
                                {
                                    // Entry 0 is always offered. Entry j is offered only if its
                                    // EZData_{j+1} folder exists, so with EZData_2 and EZData_4
                                    // present the list shows keys 0, 1 and 3.
                                    if (j != 0)
                                    {
                                        if (!Directory.Exists(Token.sDataDir + "EZData_" + (j + 1).ToString()))
                                        {
                                            continue;
                                        }
                                    }
                                    CListItemPlusDefValue Item = new CListItemPlusDefValue();
                                    Item.sKey = j.ToString();
                                    Item.sText = lstHotels[j];
                                    lstHotels2.Add(Item);
                                }
                                // The dialog constructor receives 95, 95. mdb is passed as it
                                // currently stands, since Init assigns it only later.
                                System.Drawing.Point pntLocation = new System.Drawing.Point(100, 100);
                                DlgTouchScreen_SelectItemFromList fmSelectHotel = new DlgTouchScreen_SelectItemFromList(Token, mdb, pntLocation.X - 5, pntLocation.Y - 5);
                                fmSelectHotel.sCaption = "select Hotel:";
                                fmSelectHotel.Lst = lstHotels2;
                                fmSelectHotel.bMultiLineSelection = false;
                                fmSelectHotel.bIsTouchScreen = false;
                                fmSelectHotel.ShowDialog();
                                // OK with key 0 keeps the base folder, while key 3 appends
                                // EZData_4. Cancel aborts Init with false, and any other dialog
                                // result keeps the base folder.
                                if (fmSelectHotel.DialogResult == System.Windows.Forms.DialogResult.OK)
                                {
                                    int iHotel = 0;
                                    iHotel = Convert.ToInt32(fmSelectHotel.RetVal.sKey);
                                    if (iHotel > 0)
                                    {
                                        Token.sDataDir = Token.sDataDir + "EZData_" + (iHotel + 1).ToString() + @"\";
                                    }
                                }
                                else if (fmSelectHotel.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                                {
                                    return false;
                                }
                                #endregion
                            }

                            try
                            {
                                // A failed creation is only logged. The check below then falls
                                // back to the parent of the working directory, so sDataDir ends as
                                // either an existing folder or that parent.
                                if (!Directory.Exists(Token.sDataDir))
                                {
                                    System.IO.Directory.CreateDirectory(Token.sDataDir);
                                }
                            }
                            catch(Exception exMkDir)
                            {
                                CLogger.LogErr("Directory.CreateDirectory(sDataDir) " + Token.sDataDir, exMkDir);
                            }
                            if (!Directory.Exists(Token.sDataDir))
                            {
                                Token.sDataDir = Directory.GetParent(Environment.CurrentDirectory) + "\\";
                            }



                            // The derived folders are set only after sDataDir is final, so host
                            // selection and all fallbacks are reflected in them.
                            Token.sXmlXslDir = Token.sDataDir + @"XmlXsl\";
                            Token.DocsDir = Path.Combine(Token.sDataDir, "Docs");
                            Token.sCssDir = Token.sDataDir + @"Css\";

                            try
                            {
                                // Uses Token.eLang as it stands; the language is read from the
                                // database only further down in Init.
                                if (!Directory.Exists(Token.sXmlXsl_Dir(Token.eLang)))
                                {
                                    Directory.CreateDirectory(Token.sXmlXsl_Dir(Token.eLang));
                                }
                                if (!Directory.Exists(Token.sCssDir))
                                {
                                    Directory.CreateDirectory(Token.sCssDir);
                                }
                                if (!Directory.Exists(Token.DocsDir))
                                {
                                    Directory.CreateDirectory(Token.DocsDir);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // Client source trees on D:, then C:, override the bundled folders. A
                            // C:\LikeUsers.txt file disables both and forces the working-directory
                            // layout.
                            if (Directory.Exists(@"D:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Scripts\")
                                && !File.Exists("C:\\LikeUsers.txt"))
                            {
                                Token.sImagesDir = @"D:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Images\";
                                Token.sScriptsDir = @"D:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Scripts\";
                                Token.sQueriesDir = @"D:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Queries\";
                            }
                            else if (Directory.Exists(@"C:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Scripts\")
                                && !File.Exists("C:\\LikeUsers.txt"))
                            {
                                Token.sImagesDir = @"C:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Images\";
                                Token.sScriptsDir = @"C:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Scripts\";
                                Token.sQueriesDir = @"C:\CALRAREX\Client\MIDALIA\MIDALIA\CalrarexClient\Queries\";
                            }
                            else//operational
                            {
                                Token.sImagesDir = System.Environment.CurrentDirectory + "\\Images\\";
                                // A working directory whose path contains a parenthesis moves
                                // images to the data folder. Scripts and queries still come from
                                // the working directory.
                                if (Token.sImagesDir.IndexOf("(") > -1)
                                    Token.sImagesDir = Token.sDataDir + "Images\\";
                                Token.sScriptsDir = System.Environment.CurrentDirectory + "\\Scripts\\";
                                Token.sQueriesDir = System.Environment.CurrentDirectory + "\\Queries\\";
                            }
                            Token.sImagesDir = Token.sImagesDir.Replace("\\", "/");
                        }
                    }

                    // Optional EZConfig.xml in the data folder. The first row's
                    // LocalNetwork_DataDir goes into Token.sDataDir_LocalNetwork, and the database
                    // file at sMdbPath must then exist or Init stops with false. A missing column,
                    // an empty table or bad XML throws inside the try and is only logged.
                    DataSet dsEZConfigDat = new DataSet();
                    string sEZConfig_DatPath = Token.sDataDir + "EZConfig.xml";
                    if (File.Exists(sEZConfig_DatPath))
                    {
                        using (FileStream fsEZConfig = new FileStream(sEZConfig_DatPath, FileMode.Open))
                        {
                            try
                            {
                                dsEZConfigDat.ReadXml(fsEZConfig);
                                if (dsEZConfigDat.Tables.Count > 0)
                                {
                                    string sLocalNetworkDataDir = "";
                                    sLocalNetworkDataDir = dsEZConfigDat.Tables[0].Rows[0]["LocalNetwork_DataDir"].ToString();
                                    Token.sDataDir_LocalNetwork = sLocalNetworkDataDir;

                                    if (!File.Exists(Token.sMdbPath))
                                    {
                                        MessageBox.Show("File Not Exists " + Token.sMdbPath);
                                        CLogger.LogErr("sDataDir_LocalNetwork.FileNotExists " + Token.sMdbPath);
                                        return false;
                                    }
                                }
                            }
                            catch (Exception exConfig)
                            {
                                CLogger.LogErr("CSettings.Init.EZConfig.xml", exConfig);
                            }
                            finally
                            {
                                fsEZConfig.Close();
                            }
                        }
                    }

                }
                catch (Exception exDir)
                {
                    // Any unexpected failure during folder setup is shown and logged, and Init
                    // carries on with whatever sDataDir was set by then.
                    MessageBox.Show("Settings.Init.Directories " + exDir.Message);
                    CLogger.LogErr("CSettings.Init.Directories", exDir);
                }

                // The log path comes from CLogger's default folder, not from sDataDir. A log
                // larger than 20,000,000 bytes is deleted; a smaller one is kept and its size
                // logged.
                _sLogFilePath = EldeTro.CLogger.GetDefaultDataDir() + @"ErrLog.txt";
                try
                {
                    if (File.Exists(sLogFilePath))
                    {
                        FileInfo fiLogFile = new FileInfo(sLogFilePath);
                        if (fiLogFile.Length > 20000000)
                        {
                            File.Delete(sLogFilePath);
                            CLogger.LogErr("Init Log Error"); 
                        }
                        else
                        { 
                            CLogger.LogErr("Log Exists, Length: " + fiLogFile.Length.ToString()); 
                        }
                    }
                    else 
                    {
                        CLogger.LogErr("Init Log Error"); 
                    }
                }
                catch (Exception exDele) 
                { 
                    CLogger.LogErr("Error, Check Log File Size", exDele); 
                }
                // Records the chosen folders so the branch that was taken can be read from the
                // log.
                CLogger.LogErr("Data Directory: " + Token.sDataDir);
                CLogger.LogErr("sImagesDir: " + Token.sImagesDir);
                CLogger.LogErr("sMdbPath: " + Token.sMdbPath);
                if (bShowMsg)
                {
                    MessageBox.Show("Data Directory: " + Token.sDataDir);
                }

                // Existing database: a query that can never return rows ('where 1 = 2') only tests
                // that the Items table is readable. A null result or an exception triggers
                // Upgrade4, and upgrade failures are logged while Init goes on.
                if (File.Exists(Token.sMdbPath))
                {
                    try
                    {
                        mdb = new EZdb.CMdb(Token, sLogFilePath);
                        bool bUpgradeNeeded = false;
                        try
                        {
                            bUpgradeNeeded = mdb.ds("select * from Items where 1 = 2") == null;
                        }
                        catch
                        {
                            bUpgradeNeeded = true;
                        }
                        try
                        {
                            if (bUpgradeNeeded)
                            {
                                mdb.Upgrade4();
                            }
                        }
                        catch (Exception exUpgrade)
                        {
                            CLogger.LogErr("CSettings.Init.Upgrade db", exUpgrade);
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        // A fresh CMdb is created again after the upgrade attempt. The proxy
                        // settings stored in the database are then copied into Token.ProxyDetails.
                        mdb = new EZdb.CMdb(Token, sLogFilePath);
                        CProxyDetails proxyDetails = new CProxyDetails();
                        mdb.FillUpProxyDetails(ref proxyDetails);
                        Token.ProxyDetails = proxyDetails;
                    }
                    catch (Exception exMdb)
                    {
                        CLogger.LogErr("Copy Blank.mdb to Calrarex.mdb when need", exMdb);
                    }
                }
                else
                {
                    // No database yet: create the folder tree, copy Blank.sdf from the working
                    // directory to sMdbPath and run Upgrade4. If that fails, the user is told and
                    // a copy from a fixed D: path is tried; if that also throws, the catch below
                    // ends Init with false.
                    bResIsNew = true;
                    try
                    {
                        if (!Directory.Exists(Token.sDataDir))
                        {
                            Directory.CreateDirectory(Token.sDataDir);
                        }
                        if (!Directory.Exists(Token.sXmlXsl_Dir(Token.eLang)))
                        {
                            Directory.CreateDirectory(Token.sXmlXsl_Dir(Token.eLang));
                        }
                        if (!Directory.Exists(Token.sCssDir))
                        {
                            Directory.CreateDirectory(Token.sCssDir);
                        }
                        if (!Directory.Exists(Token.DocsDir))
                        {
                            Directory.CreateDirectory(Token.DocsDir);
                        }
                        try
                        {
                            // File.Copy without overwrite throws if sMdbPath already exists. That
                            // case does not arise here, because the file was just found missing.
                            File.Copy(Environment.CurrentDirectory + "\\Blank.sdf", Token.sMdbPath);
                            mdb = new EZdb.CMdb(Token, sLogFilePath);
                            mdb.Upgrade4();
                        }
                        catch (Exception exCopy)
                        {
                            MessageBox.Show("Failed Copy " + Environment.CurrentDirectory + "\\Blank.sdf to " + Token.sMdbPath + "\n" + exCopy.Message,
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            File.Copy(@"D:\CALRAREX\Client\Blank.sdf", Token.sMdbPath);
                        }
                        // Init stops with false if neither copy attempt produced a database file.
                        if (File.Exists(Token.sMdbPath))
                        {
                            mdb = new EZdb.CMdb(Token, sLogFilePath);
                            CSpecialAgent.ClearXsls(this, mdb);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception exNewDb)
                    {
                        CLogger.LogErr("CSettings.Init", exNewDb);
                        return false;
                    }
                }

                try
                {
                    // ClearXsls runs when the style sheet is missing or the data folder was just
                    // seeded (bNewVer), and only when a database handle exists.
                    if (!File.Exists(Token.sCssDir + "Hotel.css") || bNewVer)
                    {
                        if (mdb != null)
                        {
                            CSpecialAgent.ClearXsls(this, mdb);
                        }
                    }
                }
                catch (Exception exCss)
                {
                    CLogger.LogErr("CSettings.init.Hotel.css", exCss);
                }

                try
                {
                    // Fills currency slots 0 to 3 from fixed cultures. he-IL has its own try, so a
                    // missing culture there still lets the other three slots be filled.
                    CultureInfo ciCurrency;
                    try
                    {
                        ciCurrency = new CultureInfo("he-IL");
                        Token.lstCurrencyInfo.SetCurrencySymbol(0, ciCurrency.NumberFormat.CurrencySymbol);
                    }
                    catch
                    {
                    }
                    ciCurrency = new CultureInfo("en-US");
                    Token.lstCurrencyInfo.SetCurrencySymbol(1, ciCurrency.NumberFormat.CurrencySymbol);
                    ciCurrency = new CultureInfo("fr-FR");
                    Token.lstCurrencyInfo.SetCurrencySymbol(2, ciCurrency.NumberFormat.CurrencySymbol);
                    ciCurrency = new CultureInfo("en-GB");
                    Token.lstCurrencyInfo.SetCurrencySymbol(3, ciCurrency.NumberFormat.CurrencySymbol);
                }
                catch (Exception exCurrency)
                {
                    CLogger.LogErr("CSettings.Init.Token.sCurrencySymbol", exCurrency);
                }

                try
                {
                    // Runs Verify, then Repair if needed. A failed repair is only logged, and
                    // bInit_OK is reset to true so that neither outcome makes Init fail.
                    bInit_OK = mdb.Verify();
                    if (!bInit_OK)
                    {
                        bInit_OK = mdb.Repair();
                        if (!bInit_OK)
                        {
                            CLogger.LogErr("CSettings.Init.RunMaint");
                        }
                    }
                    bInit_OK = true;
                }
                catch (Exception exVerify)
                {
                    CLogger.LogErr("CSettings.Verify+Repair", exVerify);
                }

                try
                {
                    // Defaults to 2001-01-01, so a missing or unreadable dtLastShrink triggers
                    // maintenance.
                    DateTime dtLastShrink = Convert.ToDateTime("2001-01-01");
                    try
                    {
                        dtLastShrink = mdb.GetdtParam("dtLastShrink");
                    }
                    catch
                    {
                    }
                    // Maintenance runs when more than 13 whole days have passed. Fourteen days
                    // gives Days = 14 and runs it; 13 days and 23 hours gives 13 and skips it. The
                    // RunMaint result becomes Init's return value unless a later step throws, and
                    // the timestamp is saved only on success.
                    if ((DateTime.Now - dtLastShrink).Days > 13)
                    {
                        bInit_OK = mdb.RunMaint();
                        if (bInit_OK)
                        {
                            mdb.SetParam("dtLastShrink", DateTime.Now);
                        }
                    }
                }
                catch (Exception exMaint)
                {
                    CLogger.LogErr("CSettings.RunMaint", exMaint);
                }

                try
                {
                    // Language index 0, which is also the result when iLang is missing or not a
                    // number, gets right-to-left layout; any other value gets left-to-right. The
                    // translated captions below depend on eLang, so it is set first.
                    int iLangParam = 0;
                    try
                    {
                        iLangParam = Convert.ToInt32(mdb.GetParam("iLang"));
                    }
                    catch
                    {
                        iLangParam = 0;
                    }
                    Token.eLang = (eLang_t)iLangParam;
                    Token.eLangDir = iLangParam == 0 ? eDir_t.rtl : eDir_t.ltr;
                    Token.sTranslation_OK = mdb.Translate(true, "OK", Token.eLang);
                    Token.sTranslation_Cancel = mdb.Translate(true, "Cancel", Token.eLang);
                    Token.sTranslation_TryAgain = mdb.Translate(true, "Retry", Token.eLang);
                    Token.sTranslation_Yes = mdb.Translate(true, "Yes", Token.eLang);
                    Token.sTranslation_No = mdb.Translate("No", Token.eLang);
                }
                catch (Exception exLang)
                {
                    CLogger.LogErr("CSettings.Set Lang", exLang);
                }

                eAppNetworkRole = 0;
                try
                {
                    // A null parameter gives 0, because Convert.ToInt32 returns 0 for a null
                    // string. Empty or non-numeric text throws, and the catch leaves the role at
                    // 0. The raw value is logged only for one specific item id.
                    string sStationMode = mdb.GetParam("eStationMode");
                    if (Token.iItemId == 6699)
                    {
                        CLogger.LogErr(string.Format("eStationMode: [{0}]", sStationMode));
                    }
                    eAppNetworkRole = (eStationMode_t)Convert.ToInt32(sStationMode);
                }
                catch (Exception exStationMode)
                {
                    CLogger.LogErr("CSettings.Set Station Mode", exStationMode);
                }
                Token.eStationMode = eAppNetworkRole;
                // A role of 0 combined with a ThinCashReg.txt marker in the data folder becomes
                // Thin_CashReg.
                if (eAppNetworkRole == 0 && File.Exists(Token.sDataDir + "ThinCashReg.txt"))
                {
                    Token.eStationMode = eStationMode_t.Thin_CashReg;
                }

                try
                {
                    // The value is compared with true.ToString(), which is "True", so only that
                    // exact text enables forced offline mode. A failed read leaves the token's
                    // value unchanged.
                    Token.bTempOffLine = mdb.GetParam("bForceOffLine") == true.ToString();
                }
                catch
                {
                }

                // The cache is created before the dictionary because CDictionary receives
                // Token.Cache through its CDBInterface. Dictionary and message failures are
                // swallowed.
                Token.Cache = new GalvaRix.Cache.CCache(new CDBInterface(mdb));
                try
                {
                    Token.Dictionary = new CDictionary(new CDBInterface(mdb, (CWebService)null, Token.Cache), Token.eLang);
                    Token.Msgs = new CMsgs(mdb, Token.eLang);
                    Token.Dictionary.Init();
                }
                catch
                {
                }
                // Cash, client and price-list caches and print settings are built from mdb without
                // their own try block. A failure here reaches the outer catch and makes Init
                // return false.
                Token.CashRipo = new CCashRipo(Token, mdb, Token.eLang);
                Token.LocalCache.Clients = new GarbeZa.MyClasses.CLocalCache_Clients(Token, mdb);
                Token.LocalCache.ItemExtrasPriceList = new GarbeZa.MyClasses.CLocalCache_ItemExtrasPriceList(mdb);
                Token.PrintSettings = new CPrintSettings();
                Token.PrintSettings.Init(mdb);
                // SetNewParams reads Token.eLang and Token.iItemId, so it runs after both are set.
                SetNewParams();
            }
            catch (System.Exception ex)
            {
                // Logs the sInit trail to show how far Init got before the failure.
                CLogger.LogErr("CSettings.init.just in case", ex);
                CLogger.LogErr(sInit);
                bInit_OK = false;
            }

            try
            {
                // The path is relative, so safemode.txt is looked up in the current working
                // directory.
                if (File.Exists("safemode.txt"))
                {
                    Token.bSafeMode = true;
                }
                else
                {
                    Token.bSafeMode = false;
                }
            }
            catch
            {
            }
            CLogger.LogErr("CSettings.Init, End" + bInit_OK.ToString());
            return bInit_OK;
        }
        /// <summary>
        /// Adds iCountryCode for the current item only when it is absent and the language is Heb.
        /// Any error is ignored.
        /// </summary>
        private void SetNewParams()
        {
            try
            {
                if (mdb.GetParam(Token.iItemId, "iCountryCode") == null)
                {
                    if (Token.eLang == eLang_t.Heb)
                    {
                        mdb.SetParam(Token.iItemId, "iCountryCode", "109");
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Renames a 'Buckup' folder to 'Backup' when only the former exists, and makes sure Backup
        /// exists. It then runs CBk.DailyBackup unless bDailyBackup is explicitly false. Every
        /// return yields true; exceptions from the folder rename or creation reach the caller.
        /// </summary>
        public bool RunDailyBackup()
        {
            if(System.IO.Directory.Exists(Token.sDataDir + "Buckup")
                && !System.IO.Directory.Exists(Token.sDataDir + "Backup")) 
            {
                System.IO.Directory.Move(Token.sDataDir + "Buckup", Token.sDataDir + "Backup");
            }
            bool bBackupRepairedSuccessfuly = true;

            if (!Directory.Exists(Token.sDataDir + "Backup"))
            {
                Directory.CreateDirectory(Token.sDataDir + "Backup");
            }
            try
            {
                // Copies rar.exe.jpg from the images folder to Backup\rar.exe once. An existing
                // rar.exe is left alone, and copy errors are ignored.
                if (!File.Exists(Token.sDataDir + "Backup\\rar.exe"))
                    File.Copy(Token.sImagesDir + "rar.exe.jpg", Token.sDataDir + "Backup\\rar.exe", false);
            }
            catch
            {
            }

            bool bDailyBackup;
            try
            {
                // A missing or empty setting means enabled, and unparseable text also means
                // enabled through the catch.
                string sBuff = mdb.GetParam("bDailyBackup");
                if (sBuff == null || sBuff == "")
                {
                    sBuff = "True";
                }
                bDailyBackup = Convert.ToBoolean(sBuff);
            }
            catch
            {
                bDailyBackup = true;
            }
            if (bDailyBackup)
            {
                string sBackupDir;
                try
                {
                    // The first DailyBackup call always runs, with an empty string when no folder
                    // is set. In that case the bool overload runs as well, with
                    // bBackupToMyDocuments false when the setting is missing, empty or
                    // unparseable.
                    string sBkupFolder = mdb.GetParamLong(Token.iItemId, "sBkupFolder");
                    if (sBkupFolder == null)
                        sBkupFolder = "";
                    sBackupDir = sBkupFolder;
                }
                catch
                {
                    sBackupDir = "";
                }
                CBk.DailyBackup(Token, Token.sDataDir, sBackupDir);
                if (sBackupDir.Length == 0)
                {
                    bool bBackupToMyDocuments;
                    try
                    {
                        string sBuff = mdb.GetParam(Token.iItemId, "bBackupToMyDocuments");
                        if (sBuff == null || sBuff == "")
                        {
                            sBuff = "False";
                        }
                        bBackupToMyDocuments = Convert.ToBoolean(sBuff);
                    }
                    catch
                    {
                        bBackupToMyDocuments = false;
                    }
                    CBk.DailyBackup(Token, Token.sDataDir, bBackupToMyDocuments);
                }
            }
            return bBackupRepairedSuccessfuly;
        }
        /// <summary>
        /// Set by Init; null until Init has run.
        /// </summary>
        public string sLogFilePath 
        {
            get { return _sLogFilePath; }
        }
        /// <summary>
        /// Runs the login flow without forcing the form, then replaces mdb with a new CMdb. It
        /// needs Init's token and log path first.
        /// </summary>
        public bool Load()
        {
            bool bLoaded = Load(false);
            mdb = new EZdb.CMdb(Token, sLogFilePath);
            return bLoaded;
        }
        /// <summary>
        /// Acts only in OffLine mode: every cache table is first marked untrusted, then a fixed set
        /// of tables is marked trusted again. In OnLine mode the flags are left as they are.
        /// </summary>
        public void InitCache()
        {
            if (Token.eAppMode == AppMode.OffLine)
            {
                foreach (EldeTro.Cache.BCCache_Table Tbl in Token.Cache.lstCacheTables)
                {
                    Tbl.bTrustCache = false;
                }
                Token.Cache.Orders.bTrustCache = true;
                Token.Cache.ResLines.bTrustCache = true;
                Token.Cache.Adds.bTrustCache = true;
                Token.Cache.AddsMnged.bTrustCache = true;
                Token.Cache.Items.bTrustCache = true;
                Token.Cache.SubItems.bTrustCache = true;
                Token.Cache.Activities.bTrustCache = true;
                Token.Cache.Clients.bTrustCache = true;
                Token.Cache.Dictionary.bTrustCache = true;
                Token.Cache.ItemExtrasPriceList.bTrustCache = true;
                Token.Cache.ServiceWorkers.bTrustCache = true;
                Token.Cache.tblSIRoomsNames.bTrustCache = true;
                Token.Cache.WorkersScheduler.bTrustCache = true;
                Token.Cache.ResLinesLines.bTrustCache = true;
                Token.Cache.ItemBranches.bTrustCache = true;
            }
        }
        /// <summary>
        /// Returns true when a session is established. Unless the form is forced or this is the
        /// first run, Settings.dat is tried first, and an expired license is refreshed online. If
        /// that does not succeed, the login loop runs. The last local start time is written on
        /// every normal return.
        /// </summary>
        public bool Load(bool bForceLoginForm)
        {
            bool b = false;
            bool bAgain = true; 
            DataSet ds = null;
            CWebService Service = null;

            // This local comes from the database and hides the property of the same name.
            bool bFirstRun = IsFirstRun();
            if (!bForceLoginForm && !bFirstRun)
            {
                b = LoadFromFile();

                // A license that loaded but has expired is re-checked online. b stays false until
                // the refresh proves a future expiry.
                if (b && dtLicense < EldeTro.dt.Now())
                {
                    b = false;
                    try 
                    {
                        if (Service == null)
                            Service = new CWebService(Token);
                        // Asks the service for the dtLicense table, whose first row supplies
                        // bClientOnLine and the new expiry. The ItemLicense table then replaces
                        // the license list, the license flags are recomputed and Settings.dat is
                        // rewritten.
                        ds = Service.dstblRepl("dtLicense", "01/01/2001", Token.iVer);
                        if (ds == null)
                            b = false;
                        else
                        {
                            DataTable dtLicense2 = ds.Tables[0];
                            if (dtLicense2.Rows.Count > 0)
                            {
                                DataRow dr = dtLicense2.Rows[0];
                                bool bClientOnLine = Convert.ToBoolean(dr["bClientOnLine"]);
                                dtLicense = Convert.ToDateTime(dr["dtLicense"]);
                                // bClientOnLine true means OnLine, false means OffLine.
                                Token.eAppMode =  bClientOnLine ? AppMode.OnLine : AppMode.OffLine;

                                aLicenseLst = new ArrayList();
                                ds = Service.dstblRepl("ItemLicense", "01/01/2001", Token.iVer);
                                if (ds != null && ds.Tables.Count > 0)
                                {
                                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                                    {
                                        dr = ds.Tables[0].Rows[i];
                                        CLicense K1K1 = new CLicense();
                                        int iLicenseType = Convert.ToInt32(dr["iLicenseType"]);
                                        K1K1.eLicenseType = (eLicenseType_t)iLicenseType;
                                        K1K1.dtLicense = Convert.ToDateTime(dr["dtLicense"]);
                                        aLicenseLst.Add(K1K1);
                                    }
                                }
                                Token.iLicenseType = CalcLicenseType();

                                SerializeToFile();
                                // Counts as success only if the refreshed expiry is still in the
                                // future.
                                b = dtLicense > EldeTro.dt.Now();
                            }
                        }
                    }
                    catch 
                    {
                        b = false;
                    }
                    // Any failed refresh shows database message 14, and the login loop below then
                    // runs.
                    if (!b)
                    {
                        CMsg.Show(Token, mdb.Msg(14, Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        b = false;
                    }
                }
            }
            if (!b) // LoginFrm
            {
                string sAccessCode = "";
                string sUsrName = "";
                string sPwd = "";
                string sClientDetails = "";
                bool bQuit = false;
                bool b3 = false;
                // The loop ends when login succeeds (b), the user quits (bAgain false), or bQuit
                // is set because the service is offline. A rejection by the service leaves all
                // three unchanged, so the form shows again.
                while (!b && bAgain && !bQuit)
                {
                    CProxyDetails ProxyDetails = new CProxyDetails();
                    mdb.FillUpProxyDetails(ref ProxyDetails);
                    // b3 goes into the login form as whether stored proxy settings exist, and
                    // comes back as the form's proxy choice.
                    b3 = ProxyDetails != null;
                    bAgain = GetUserNmePwd_LoginForm(ref sAccessCode, ref sUsrName, ref sPwd, ref bQuit, ref b3);
                    // If a proxy is chosen, the proxy dialog is pre-filled from the stored values.
                    // OK saves them to the database only if something changed; any other result
                    // clears the stored address and drops the proxy. If no proxy is chosen, the
                    // stored address is cleared as well.
                    if (b3 && !bQuit)
                    {
                        MidaLia.ProxyDetails Frm = new MidaLia.ProxyDetails(this);
                        if (ProxyDetails != null)
                        {
                            Frm.sHostAddress = ProxyDetails.sProxyAddress != null
                                ? ProxyDetails.sProxyAddress : "";
                            Frm.iPort = ProxyDetails.iProxyPort = ProxyDetails.iProxyPort;
                            Frm.sUsrName = ProxyDetails.sProxyUsrName != null 
                                ? ProxyDetails.sProxyUsrName : "";
                            Frm.sUsrPwd = ProxyDetails.sProxyPwd != null 
                                ? ProxyDetails.sProxyPwd : "";
                        }
                        Frm.ShowDialog();
                        if (Frm.DialogResult == System.Windows.Forms.DialogResult.OK)
                        {
                            // A null stored proxy counts as changed, so the entered values are
                            // saved.
                            if (ProxyDetails == null
                                || Frm.sHostAddress != ProxyDetails.sProxyAddress
                                || Frm.iPort != ProxyDetails.iProxyPort
                                || Frm.sUsrName != ProxyDetails.sProxyUsrName
                                || Frm.sUsrPwd != ProxyDetails.sProxyPwd)//Changed
                            {
                                if (ProxyDetails == null)
                                    ProxyDetails = new CProxyDetails();
                                ProxyDetails.sProxyAddress = Frm.sHostAddress;
                                ProxyDetails.iProxyPort = Frm.iPort;
                                ProxyDetails.sProxyUsrName = Frm.sUsrName;
                                ProxyDetails.sProxyPwd = Frm.sUsrPwd;
                                mdb.SetParam("sProxyAddress", ProxyDetails.sProxyAddress);
                                mdb.SetParam("iProxyPort", ProxyDetails.iProxyPort.ToString());
                                mdb.SetParam("sProxyUsrName", ProxyDetails.sProxyUsrName);
                                mdb.SetParam("sProxyPwd", ProxyDetails.sProxyPwd);
                            }
                        }
                        else
                        {
                            mdb.SetParam("sProxyAddress", "");
                            ProxyDetails = null;
                        }
                        Token.ProxyDetails = ProxyDetails;
                    }
                    else if (!bQuit)
                    {
                        mdb.SetParam("sProxyAddress", "");
                        Token.ProxyDetails = null;
                    }

                    try
                    {
                        if (!bQuit)
                        {
                            #region Establish Service
                            // A new CWebService is built on each pass, after Token.ProxyDetails
                            // has been updated. If it reports offline, message 1 is shown and the
                            // loop ends.
                            Service = new CWebService(Token);
                            try
                            {
                                // An exception from IsOnLine is treated the same as being offline.
                                if (!Service.IsOnLine)
                                    bQuit = true;
                            }
                            catch (System.Exception ex)
                            {
                                CLogger.LogErr("CSettings.Load - Service.IsOnLine", ex);
                                bQuit = true;
                            }
                            if (bQuit)
                            {
                                CMsg.Show(Token, mdb.Msg(1, Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                            #endregion
                        }
                    }
                    catch (System.Exception ex)
                    {
                        CLogger.LogErr("CSettings.Load - Service", ex);
                        bQuit = true;
                    }
                    if (!bQuit)
                    {
                        b = true;
                        if (b)
                        {
                            // Client details come back in the first row of the first table. No
                            // tables means the credentials were rejected, which shows message 5.
                            ds = Service.dsClientDetails(sAccessCode, sUsrName, sPwd);
                        }                        
                        if (ds != null && ds.Tables.Count > 0)
                        {
                            try
                            {
                                #region Client Details
                                // Copies identity, item, mode and license expiry into Token and
                                // records the server's dtNow through SetLastServerTime.
                                // Convert.ToInt16 throws for ids outside the Int16 range, and the
                                // catch turns that into another pass of the loop.
                                DataRow dr = ds.Tables[0].Rows[0];
                                Token.sUsrName = sUsrName;
                                Token.sPwd = sPwd;
                                Token.iLoginItemId = Convert.ToInt16(dr["iItemId"]);
                                Token.iItemId = Convert.ToInt16(dr["iItemId"]);
                                Token.iUserId = Convert.ToInt32(dr["iUserId"]);
                                Token.eAppMode = Convert.ToBoolean(dr["bClientOnLine"])
                                    ? AppMode.OnLine : AppMode.OffLine;
                                Token.iLicenseType = Convert.ToInt32(dr["iLicenseType"]);
                                dtLicense = Convert.ToDateTime(dr["dtLicense"]);
                                DateTime dtServer = Convert.ToDateTime(dr["dtNow"]);
                                CItem Itm = new CItem();
                                Itm.iItemId = Convert.ToInt16(dr["iItemId"]);
                                Itm.iParentItemId = Convert.ToInt16(dr["iParentItemId"]);
                                Itm.iChainStatus = Convert.ToInt32(dr["iChainStatus"]);
                                // bHotel true selects Hotel; otherwise the item is a Zimmer.
                                Itm.eItemType = (Convert.ToBoolean(dr["bHotel"]) ? eItemType_t.Hotel : eItemType_t.Zimmer);
                                Token.AddItem(Itm);
                                SetLastServerTime(Token, dtServer);

                                /*********** License **************/
                                ds = Service.dsClientLicense(sAccessCode, sUsrName, sPwd);
                                // License rows from dsClientLicense build the list that
                                // CalcLicenseType turns into Token.iLicenseType, before the whole
                                // session is written to Settings.dat.
                                aLicenseLst = new ArrayList();
                                if (ds != null && ds.Tables.Count > 0)
                                {
                                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                                    {
                                        dr = ds.Tables[0].Rows[i];
                                        CLicense K1K1 = new CLicense();
                                        int iLicenseType = Convert.ToInt32(dr["iLicenseType"]);
                                        K1K1.eLicenseType = (eLicenseType_t)iLicenseType;
                                        K1K1.dtLicense = Convert.ToDateTime(dr["dtLicense"]);
                                        aLicenseLst.Add(K1K1);
                                    }
                                }
                                Token.iLicenseType = CalcLicenseType();
                                SerializeToFile();
                                b = true;
                                #endregion
                            }
                            catch (Exception exSerialize)
                            {
                                CLogger.LogErr("CSettings.Load - sClientDetails: " + sClientDetails, exSerialize);
                                b = false;
                            }
                        }
                        else
                        {
                            CMsg.Show(Token, mdb.Msg(5, Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            b = false;
                        }
                    }
                }
            }
            // Runs whether or not login succeeded.
            SetLastLocalTime(Token, EldeTro.dt.Now());
            return b;
        }
        /// <summary>
        /// Reads Settings.dat in the order SerializeToFile writes it: Int16 item id, Int32 user id,
        /// user name, password, Int16 mode, expiry text, Int32 license type, Int32 license count,
        /// then per license an Int32 type and date text. Each string is an Int32 length followed by
        /// one Int32 per character, stored as the character code plus 777. The item records
        /// SerializeToFile appends are not read, and any failure returns false.
        /// </summary>
        private bool LoadFromFile()
        {
            // Despite the local name, this holds the settings file path.
            string sDataDir  = Token.sSettingsDatPath; 
            FileStream objFileStream = null;
            BinaryReader objBR = null;
            try
            {
                objFileStream = new FileStream(sDataDir, FileMode.Open, FileAccess.Read);
                objBR = new BinaryReader(objFileStream);
                Token.iItemId = objBR.ReadInt16();
                Token.iLoginItemId = Token.iItemId;
                Token.iUserId = objBR.ReadInt32();
                int iChar;
                int iTotSize = objBR.ReadInt32();
                string sCh = "";
                for (int i = 0; i < iTotSize; i++)
                {
                    iChar = objBR.ReadInt32();
                    // For example, a stored 842 becomes 65, the character 'A'.
                    iChar -= 777;
                    sCh += Convert.ToChar(iChar).ToString();
                }
                Token.sUsrName = sCh;
                iTotSize = objBR.ReadInt32();
                sCh = "";
                for (int i = 0; i < iTotSize; i++)
                {
                    iChar = objBR.ReadInt32();
                    iChar -= 777;
                    sCh += Convert.ToChar(iChar).ToString();
                }
                Token.sPwd = sCh;
                // 0 means OffLine and any other value OnLine; SerializeToFile writes 0 or 1.
                Token.eAppMode = (objBR.ReadInt16() == 0) ? 
                    AppMode.OffLine : AppMode.OnLine;

                iTotSize = objBR.ReadInt32();
                sCh = "";
                for (int i = 0; i < iTotSize; i++)
                {
                    iChar = objBR.ReadInt32();
                    iChar -= 777; 
                    sCh += Convert.ToChar(iChar).ToString();
                }
                // Parsed with the current culture. Text that does not parse makes the whole load
                // return false.
                dtLicense = Convert.ToDateTime(sCh);
                Token.iLicenseType = objBR.ReadInt32();
                aLicenseLst = new ArrayList();
                // The license count is followed by that many records, each with its date stored in
                // the same length-prefixed form.
                int iTotLincense = objBR.ReadInt32();
                for (int i = 0; i < iTotLincense; i++)
                {
                    CLicense K1K1 = new CLicense();
                    int iLicenseType = objBR.ReadInt32();
                    K1K1.eLicenseType = (eLicenseType_t)iLicenseType;
                    iTotSize = objBR.ReadInt32();
                    sCh = "";
                    for (int i2 = 0; i2 < iTotSize; i2++)
                    {
                        iChar = objBR.ReadInt32();
                        iChar -= 777;
                        sCh += Convert.ToChar(iChar).ToString();
                    }
                    K1K1.dtLicense = Convert.ToDateTime(sCh);
                    aLicenseLst.Add(K1K1);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (objBR != null)
                    objBR.Close();
                if (objFileStream != null)
                    objFileStream.Close();
            }
            return true;
        }

        /// <summary>
        /// Writes the session to Settings.dat. Each string becomes its length, then one Int32 per
        /// character code plus 777, so 'A' is stored as 65 + 777 = 842. Item records (id, parent,
        /// chain status and license type, four Int32 each) follow the licenses. A null user name,
        /// password or license list makes the write throw, and the error is only logged.
        /// </summary>
        public void SerializeToFile()
        {
            try
            {
                // FileMode.Create truncates an existing file before writing.
                FileStream objFileStream = new FileStream(Token.sSettingsDatPath, FileMode.Create);
                BinaryWriter objBW = new BinaryWriter(objFileStream);
                objBW.Write(Token.iLoginItemId);
                objBW.Write(Token.iUserId);
                int iChar;
                string sCh = Token.sUsrName;
                iChar = sCh.Length;
                objBW.Write(iChar);
                for (int i = 0; i < sCh.Length; i++)
                {
                    // Each character becomes its code plus 777, written as a four-byte Int32.
                    iChar = Convert.ToInt32(Convert.ToChar(sCh.Substring(i, 1))) + 777;
                    objBW.Write(iChar);
                }
                sCh = Token.sPwd;
                iChar = sCh.Length;
                objBW.Write(iChar);
                for (int i = 0; i < sCh.Length; i++)
                {
                    iChar = Convert.ToInt32(Convert.ToChar(sCh.Substring(i, 1))) + 777;
                    objBW.Write(iChar);
                }
                // Written as Int16 so that LoadFromFile can read it back with ReadInt16.
                objBW.Write((Token.eAppMode == AppMode.OffLine) ? 
                    Convert.ToInt16(0) : Convert.ToInt16(1));
                // The main expiry uses DateTime.ToString and so keeps the time of day.
                sCh = dtLicense.ToString();
                iChar = sCh.Length;
                objBW.Write(iChar);
                for (int i = 0; i < sCh.Length; i++)
                {
                    iChar = Convert.ToInt32(Convert.ToChar(sCh.Substring(i, 1))) + 777;
                    objBW.Write(iChar);
                }
                objBW.Write(Token.iLicenseType);
                
                objBW.Write(aLicenseLst.Count);

                for (int i = 0; i < aLicenseLst.Count; i++)
                {
                    CLicense K1K1 = (CLicense)aLicenseLst[i];
                    objBW.Write(Convert.ToInt32(K1K1.eLicenseType));
                    // Short date text only, so a license's time of day is not kept.
                    sCh = K1K1.dtLicense.ToShortDateString();
                    iChar = sCh.Length;
                    objBW.Write(iChar);
                    for (int i2 = 0; i2 < sCh.Length; i2++)
                    {
                        iChar = Convert.ToInt32(Convert.ToChar(sCh.Substring(i2, 1))) + 777;
                        objBW.Write(iChar);
                    }
                }
                // A count of 0 is written when there is no item list.
                if (Token.lstItems == null)
                    objBW.Write(0);
                else
                {
                    objBW.Write(Token.lstItems.Count);
                    for (int i = 0; i < Token.lstItems.Count; i++)
                    {
                        CItem Itm = (CItem)Token.lstItems[i];
                        objBW.Write(Convert.ToInt32(Itm.iItemId));
                        objBW.Write(Convert.ToInt32(Itm.iRealParentItemId));
                        objBW.Write(Convert.ToInt32(Itm.iChainStatus));
                        objBW.Write(Convert.ToInt32(Itm.iLicenseType));
                    }
                }
                objBW.Close();
                objFileStream.Close();
            }
            catch (Exception ex)
            {
                CLogger.LogErr("SerializeToFile", ex);
            }
        }

        #region Dates Local Remote
        /// <summary>
        /// The local and server timestamps go to two small files in sDataDir, MSLOS.SYS and
        /// MSNOS.SYS. Both use the same length-prefixed, plus-777 character layout as Settings.dat.
        /// </summary>
        private void SetLastLocalTime(CInfoToken _Token, DateTime dtDate)
        {
            string _sFileName = _Token.sDataDir + "MSLOS.SYS";
            SerializeDateToFile(_sFileName, dtDate);
        }
        public void SetLastServerTime(CInfoToken _Token, DateTime dtDate)
        {
            string _sFileName = _Token.sDataDir + "MSNOS.SYS";
            SerializeDateToFile(_sFileName, dtDate);
        }
        public DateTime GetLastLocalTime(CInfoToken _Token)
        {
            string sFileName = _Token.sDataDir + "MSLOS.SYS";
            return GetDateFromFile(sFileName);
        }
        public DateTime GetLastServerTime(CInfoToken _Token)
        {
            string _sFileName = _Token.sDataDir + "MSNOS.SYS";
            return GetDateFromFile(_sFileName);
        }
        /// <summary>
        /// Stores only the short date text, so the time of day is lost and a value read back has
        /// midnight as its time. Errors are logged, and the streams are closed in finally.
        /// </summary>
        private void SerializeDateToFile(string sFileName, DateTime dtDate)
        {
            FileStream objFileStream = null;
            BinaryWriter objBW = null;
            try
            {
                objFileStream = new FileStream(sFileName, FileMode.Create);
                objBW = new BinaryWriter(objFileStream);
                int iChar;
                string sCh = dtDate.ToShortDateString();
                iChar = sCh.Length;
                objBW.Write(iChar);
                for (int i = 0; i < sCh.Length; i++)
                {
                    iChar = Convert.ToInt32(Convert.ToChar(sCh.Substring(i, 1))) + 777;
                    objBW.Write(iChar);
                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr("SerializeDateToFile. sFileName: " + sFileName, ex);
            }
            finally
            {
                if (objBW != null)
                    objBW.Close();
                if (objFileStream != null)
                    objFileStream.Close();
            }
        }
        /// <summary>
        /// Returns CMisc.dt20000101() when the file is missing or truncated, or when its text does
        /// not parse as a date.
        /// </summary>
        private DateTime GetDateFromFile(string sFileName)
        {
            FileStream objFileStream = null;
            BinaryReader objBR = null;
            try
            {
                objFileStream = new FileStream(sFileName, FileMode.Open, FileAccess.Read);
                objBR = new BinaryReader(objFileStream);
                int iChar;
                int iTotSize = objBR.ReadInt32();
                string sCh = "";
                for (int i = 0; i < iTotSize; i++)
                {
                    iChar = objBR.ReadInt32();
                    iChar -= 777;
                    sCh += Convert.ToChar(iChar).ToString();
                }
                // Parsed with the current culture.
                return Convert.ToDateTime(sCh);
            }
            catch (Exception)
            {
                return EZMisc.CMisc.dt20000101();
            }
            finally
            {
                if (objBR != null)
                    objBR.Close();
                if (objFileStream != null)
                    objFileStream.Close();
            }
        }
        #endregion
        #region Should Move To GUI***********************
        /// <summary>
        /// Reads the CLogin object's fields right after constructing it, with no other member
        /// called in between. Returns false when the user chose to quit, and passes the proxy
        /// choice back through a_bUsingProxy.
        /// </summary>
        private bool GetUserNmePwd_LoginForm(ref string a_sAccessCode, ref string a_sUsrName, ref string a_sPwd, ref bool a_bQuit, ref bool a_bUsingProxy)
        {
            CLogin CLogin = new CLogin(this);
            CLogin.bUsingProxy = a_bUsingProxy;
            a_sUsrName = CLogin.sUsrName;
            a_sPwd = CLogin.sUsrPwd;
            a_sAccessCode = CLogin.sAccessCode;
            a_bQuit = CLogin.bQuit;
            a_bUsingProxy = CLogin.bUsingProxy;
            return !a_bQuit;
        }
        #endregion

        /// <summary>
        /// Delegates to the database, so mdb must already exist.
        /// </summary>
        private bool IsFirstRun()
        {
            return mdb.IsFirstRun();
        }
        /// <summary>
        /// Writes default window sizes as four comma-separated numbers, a disabled POS printer and
        /// cash register 0 for this station.
        /// </summary>
        public void FirstRunOnly_ForThisStation()//Station Parameters
        {
            mdb.SetParam("Form1PosSize", "800,600,0,0");
            mdb.SetParam("frmOrderSize", "800,600,0,0");
            mdb.SetParam("frmInvoiceSize", "800,600,0,0");
            mdb.SetParam("frmEdtClientSize", "800,600,0,0");
            mdb.SetParam("bPosPrinter", false.ToString());
            mdb.SetParam("iCashRegistrNo", "0");
        }
        /// <summary>
        /// Seeds global and per-item defaults for a new installation, and every return yields true.
        /// The first day of the week is 1 for Heb and 2 otherwise. The item-dependent SQL runs only
        /// when Token.iItemId is positive.
        /// </summary>
        public bool FirstRunOnly()
        {
            mdb.SetParam(Token.iMailItemId, "SMTPServer", "");
            mdb.SetParam("Form1PosSize", "800,600,0,0");
            mdb.SetParam("Form1WindowState", "Normal");
            mdb.SetParam("Mails_Bcc_Bulk", "7");
            mdb.SetParam("frmResMode", ((int)FormResMode_t.ByRoom).ToString());
            if (Token.eLang == eLang_t.Heb)
            {
                mdb.SetParam(Token.iParentItemId, "FirstDayOfWeek", "1");
            }
            else
            {
                mdb.SetParam(Token.iParentItemId, "FirstDayOfWeek", "2");
            }
            mdb.SetParam(Token.iItemId, "bDailyBackup", true.ToString());
            mdb.SetParam(Token.iItemId, "iResFrmMandatoryFields", "0");
            mdb.SetParam(Token.iItemId, "iWorkingHoursStart", "8");
            mdb.SetParam(Token.iItemId, "iWorkingHoursEnd", "20");
            mdb.SetParam(Token.iItemId, "bWeekend_5", true.ToString());
            mdb.SetParam(Token.iItemId, "bWeekend_6", true.ToString());
            
            mdb.SetParam("ddlMode_Last","0");
            mdb.SetParam("eTariffType","0");

            if (Token.iItemId > 0)
            {
            string sSQL;
            for (int i = 0; i < 7; i++)
            {
                // No WHERE clause, so bGreet_0 to bGreet_6 are cleared on every row of Items.
                sSQL = @"UPDATE Items set bGreet_" + i.ToString() + " = 0";
                mdb.ExecuteSQL(sSQL);
            }
            // In OffLine mode, a base price level 0 is inserted for the current item when it has
            // none. Values are placed into the SQL text by string replacement. Single quotes in
            // the translated description are doubled because it sits inside a quoted literal.
            if (eAppMode == AppMode.OffLine)
            {
                sSQL = "select count(iItemId) from PriceLevels where iItemId = " + Token.iItemId.ToString();
                if (mdb.ExecuteIntScalar(sSQL) == 0)
                {
                    sSQL = @"insert into PriceLevels (iItemId, iPriceLevel, sDesc, bActive, dtRepl) Values(" +
                        "@iItemId, @iPriceLevel, '@sDesc', 1, '@dtRepl')";
                    sSQL = sSQL.Replace("@iItemId", Token.iItemId.ToString());
                    sSQL = sSQL.Replace("@iPriceLevel", "0");
                    sSQL = sSQL.Replace("@sDesc", (mdb.Translate("general", Token.eLang) ?? "").Replace("'", "''"));
                    // dtRepl is written as yyyy-MM-dd HH:mm text inside its quoted placeholder.
                    sSQL = sSQL.Replace("@dtRepl", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm"));
                    mdb.ExecuteSQL(sSQL);
                }
            }
            }
            return true;
        }
        /// <summary>
        /// Takes the text between the '@' and the first '.' after it, so '@' at index 4 and '.' at
        /// index 9 give Substring(5, 4). That text is compared with the part before '~' in
        /// SMTPServer_0, SMTPServer_1 and so on, stopping at the first missing or empty one. On a
        /// match, the part after '~' is saved as the mail item's SMTPServer and true is returned.
        /// Missing '@', a missing '.' after it, or a matched value without '~' throws; the error is
        /// logged and false returned.
        /// </summary>
        public bool MatchSMTPServer(string sEMail)
        {
            bool bFound = false;
            try
            {
                int lPoint = sEMail.IndexOf(Convert.ToChar("@"));
                int rPoint = sEMail.IndexOf(Convert.ToChar("."), lPoint);
                string sMatch = sEMail.Substring(lPoint + 1, rPoint - lPoint - 1);
                int iIndex = 0;
                string SMTPServer = "";
                SMTPServer = mdb.GetParam("SMTPServer_" + iIndex.ToString());
                while (SMTPServer != null && !bFound && SMTPServer.Length > 0)
                {
                    string[] sMatch__SMTPServer = SMTPServer.Split(Convert.ToChar("~"));
                    if (sMatch__SMTPServer[0] == sMatch)
                    {
                        bFound = true;
                        mdb.SetParam(Token.iMailItemId, "SMTPServer", sMatch__SMTPServer[1]);
                    }
                    else
                    {
                        iIndex++;
                        SMTPServer = mdb.GetParam("SMTPServer_" + iIndex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr("MatchSMTPServer Failed", ex);
            }
            return bFound;
        }
        /// <summary>
        /// ORs together the type values of licenses whose expiry is still in the future. Unexpired
        /// types 1 and 4 plus an expired 2 give 5. An empty list gives 0, and a null list throws.
        /// </summary>
        public int CalcLicenseType()
        {
            CLicense K;
            int iLicenseType = 0;
            for (int i = 0; i < aLicenseLst.Count; i++)
            {
                K = (CLicense)aLicenseLst[i];
                // Compared with EldeTro.dt.Now(), the same clock Load uses for the main expiry
                // check.
                if (K.dtLicense > EldeTro.dt.Now())
                {
                    iLicenseType |= Convert.ToInt32(K.eLicenseType);
                }
            }
            return iLicenseType;
        }
        /// <summary>
        /// Set in Init from the presence of C:\DebugFlag.txt.
        /// </summary>
        public bool bDebugMode;
        DateTime _dtDebug;
        string _sDebug;
        /// <summary>
        /// Records the remark and start time, and logs the start to the millisecond, only in debug
        /// mode.
        /// </summary>
        public void LogDebugStart(string sRemark)
        {
            if (bDebugMode)
            {
                _sDebug = sRemark;
                _dtDebug = EldeTro.dt.Now();
                CLogger.LogErr(" START " + _sDebug + " " + _dtDebug.ToString("yyyy-MM-dd HH:mm:ss") + ":" + _dtDebug.Millisecond.ToString());
            }
        }
        /// <summary>
        /// Not gated by bDebugMode, so it always logs. It uses the remark and start time from the
        /// last LogDebugStart, or the values Init set. The figure written is the Milliseconds
        /// component of the elapsed TimeSpan.
        /// </summary>
        public void LogDebugEnd()
        {
            TimeSpan ts = EldeTro.dt.Now() - _dtDebug;
            CLogger.LogErr(" END ***" + _sDebug + " " + ts.Milliseconds.ToString());
            if (ts.Milliseconds > 1000)
            {
                CLogger.LogErr("********************************");
            }
        }
    }  //end Class
} //end namespace
