using System;
using System.IO;
using EldeTro;
using EZMisc;

namespace MidaLia
{
    /// <summary>
    /// The daily backup of the local database (CSettings.RunDailyBackup): once a day a copy of it is
    /// kept under the data folder's Backup folder, one per weekday (Calrarex_0 ... Calrarex_6, the
    /// oldest overwritten), and in the folder the user chose (param sBkupFolder) or, when asked
    /// (bBackupToMyDocuments), in My Documents\MidaLia Backup.
    /// </summary>
    public static class CBk
    {
        /// <summary>Backs up into sDataDir\Backup and, when given, into sBackupDir.</summary>
        public static bool DailyBackup(CInfoToken Token, string sDataDir, string sBackupDir)
        {
            bool bOk = Backup(Token, sDataDir + "Backup");
            if (sBackupDir != null && sBackupDir.Length > 0)
            {
                bOk = Backup(Token, sBackupDir) && bOk;
            }
            return bOk;
        }

        /// <summary>Backs up into sDataDir\Backup and, when bBackupToMyDocuments, into My Documents.</summary>
        public static bool DailyBackup(CInfoToken Token, string sDataDir, bool bBackupToMyDocuments)
        {
            bool bOk = Backup(Token, sDataDir + "Backup");
            if (bBackupToMyDocuments)
            {
                bOk = Backup(Token, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "MidaLia Backup")) && bOk;
            }
            return bOk;
        }

        /// <summary>Copies the database to sDir\Calrarex_&lt;weekday&gt;.mdb unless that copy was made today.</summary>
        private static bool Backup(CInfoToken Token, string sDir)
        {
            try
            {
                if (!File.Exists(Token.sMdbPath)) return false;
                if (!Directory.Exists(sDir)) Directory.CreateDirectory(sDir);
                string sTarget = Path.Combine(sDir, "Calrarex_" + ((int)dt.Now().DayOfWeek).ToString() + ".mdb");
                if (File.Exists(sTarget) && File.GetLastWriteTime(sTarget).Date == dt.Now().Date) return true;
                File.Copy(Token.sMdbPath, sTarget, true);
                return true;
            }
            catch (Exception e)
            {
                CLogger.LogErr("CBk.DailyBackup " + sDir, e);
                return false;
            }
        }
    }
}
