using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EZMisc
{
    /// <summary>Small helpers: numbers, dates as day numbers, the keyboard language, drives and the data-folder flag.</summary>
    public static class CMisc
    {
        public enum eDriveType_t
        {
            DRIVE_UNKNOWN = 0,
            DRIVE_NO_ROOT_DIR = 1,
            DRIVE_REMOVABLE = 2,
            DRIVE_FIXED = 3,
            DRIVE_REMOTE = 4,
            DRIVE_CDROM = 5,
            DRIVE_RAMDISK = 6
        }

        /// <summary>A number written with "." or "," as decimal point; 0 for empty or null.</summary>
        public static decimal ToDecimal(object o)
        {
            if (o == null || o is DBNull) return 0;
            if (!(o is string)) return Convert.ToDecimal(o, CultureInfo.InvariantCulture);
            string s = ((string)o).Trim();
            if (s.Length == 0) return 0;
            if (s.IndexOf(',') >= 0 && s.IndexOf('.') < 0) s = s.Replace(',', '.');
            return decimal.Parse(s.Replace(",", ""), NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static DateTime dt20000101()
        {
            return new DateTime(2000, 1, 1);
        }
        /// <summary>A date as the number of days since 2000-01-01 (the key of day remarks).</summary>
        public static int ToInt32(DateTime dt)
        {
            return (int)(dt.Date - dt20000101()).TotalDays;
        }
        /// <summary>The date of a day number of ToInt32.</summary>
        public static DateTime ToDateTime(int iDays)
        {
            return dt20000101().AddDays(iDays);
        }
        public static int iDaysOnMonth(DateTime dt)
        {
            return DateTime.DaysInMonth(dt.Year, dt.Month);
        }

        /// <summary>True when the two periods share time (touching ends do not overlap).</summary>
        public static bool IsOverlapRanges_DateAndTime(DateTime dtStart1, DateTime dtEnd1, DateTime dtStart2, DateTime dtEnd2)
        {
            return dtStart1 < dtEnd2 && dtStart2 < dtEnd1;
        }

        /// <summary>Sets the keyboard to the language of a field ("en", "he", "ru" ... the first two letters of its name).</summary>
        public static void InputLang(string sName)
        {
            if (string.IsNullOrEmpty(sName) || sName.Length < 2) return;
            string sLang = sName.Substring(0, 2).ToLowerInvariant();
            if (sLang == "hb") sLang = "he";
            foreach (InputLanguage Lang in InputLanguage.InstalledInputLanguages)
            {
                if (Lang.Culture.TwoLetterISOLanguageName == sLang)
                {
                    InputLanguage.CurrentInputLanguage = Lang;
                    return;
                }
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "GetDriveType")]
        private static extern uint GetDriveTypeW(string sRootPathName);

        public static eDriveType_t GetDriveType(string sDrive)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return eDriveType_t.DRIVE_NO_ROOT_DIR;
            try
            {
                return (eDriveType_t)GetDriveTypeW(sDrive.EndsWith("\\") ? sDrive : sDrive + "\\");
            }
            catch
            {
                return eDriveType_t.DRIVE_UNKNOWN;
            }
        }

        /// <summary>
        /// Where the program cannot write to C:\MidaLia, puts the flag file MidaLia\MidaliaRoaming.txt in the
        /// user's application-data folder, so CSettings.Init keeps the data there.
        /// </summary>
        public static void SetRoamind_Flag_By_Checking_WritingPermmissions()
        {
            try
            {
                string sRoaming = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MidaLia");
                string sFlag = Path.Combine(sRoaming, "MidaliaRoaming.txt");
                if (File.Exists(sFlag) || CanWrite(@"C:\MidaLia")) return;
                Directory.CreateDirectory(sRoaming);
                File.WriteAllText(sFlag, "");
            }
            catch (Exception e)
            {
                EldeTro.CLogger.LogErr("SetRoamind_Flag_By_Checking_WritingPermmissions", e);
            }
        }
        private static bool CanWrite(string sDir)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || !Directory.Exists(sDir)) return false;
            try
            {
                string sTest = Path.Combine(sDir, "wtest.tmp");
                File.WriteAllText(sTest, "");
                File.Delete(sTest);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
