/*
 * Appends error entries to ErrLog.txt. Every LogErr overload ends in the three-string version,
 * which takes a directory (by default from GetDefaultDataDir) and creates it if needed, falling
 * back to the current directory if that fails. It then writes a timestamped block with the info
 * text, the message if there is one, and a dashed separator. Errors while writing the file are
 * swallowed there, so file problems do not reach the caller.
 */
using System;
using System.IO;

namespace EldeTro
{
    public static class CLogger
    {
        public static void LogErr(string sInfo, Exception e)
        {
            LogErr(GetDefaultDataDir(), sInfo, e);

        }
        public static void LogErr(string sInfo, string sMessage)
        {
            LogErr(GetDefaultDataDir(), sInfo, sMessage);

        }
        public static void LogErr(string sErr)
        {
            // Passes an empty message, so the entry holds only the info line.
            LogErr(GetDefaultDataDir(), sErr, "");
        }

        /// <summary>
        /// Order: the roaming marker under AppData, then under LocalAppData, then C:\MidaLia, else
        /// D:\MidaLia. The result ends with a backslash, or is empty if lookup throws.
        /// </summary>
        public static string GetDefaultDataDir()
        {
            // Stays empty if the checks throw; LogErr then cannot create a directory from it and
            // writes to the current directory instead.
            string sDataDir = "";
            string sAppData = "";
            string sLocalApp_Data = "";
            try
            {
                sAppData = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            }
            catch { }
            try
            {
                sLocalApp_Data = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            }
            catch { }

            try
            {
                if (File.Exists(sAppData + "\\MidaLia\\MidaliaRoaming.txt"))
                {
                    sDataDir = sAppData + "\\MidaLia\\";
                }
                else if (File.Exists(sLocalApp_Data + "\\MidaLia\\MidaliaRoaming.txt"))
                {
                    sDataDir = sLocalApp_Data + "\\MidaLia\\";
                }
                else if (Directory.Exists("C:\\MidaLia"))
                {
                    sDataDir = "C:\\MidaLia\\";
                }
                else
                {
                    sDataDir = "D:\\MidaLia\\";
                }
            }
            catch { }
            return sDataDir;
        }
        public static void LogErr(string sDataDir, string sInfo, Exception e)
        {
            string sMessage = "";

            // e must not be null, because this line runs outside any try block.
            sMessage = e.Message;

            LogErr(sDataDir, sInfo, sMessage);

        }
        public static void LogErr_InnerException(string sInfo, Exception e)
        {
            Exception exInner = e;
            string sMessage = "";

            // The text starts with the outer message, then appends the ToString of each exception
            // in the InnerException chain, outermost first.
            sMessage = e.Message;

            while (exInner != null)
            {
                sMessage += exInner.ToString();
                exInner = exInner.InnerException;
            }
            LogErr(GetDefaultDataDir(), sInfo, sMessage);
        }
        public static void LogErr(string sDataDir, string sInfo, string sMessage)
        {
            try
            {
                try
                {
                    if (!Directory.Exists(sDataDir))
                    {
                        Directory.CreateDirectory(sDataDir);
                    }
                }
                catch
                {
                    // Any failure to check for or create the directory sends the log to the
                    // working directory instead.
                    sDataDir = Environment.CurrentDirectory + "\\";
                }
                // AppendText creates the file when it is absent. Each entry starts with a blank
                // line, then the date and long time, the indented info, the indented message if it
                // is not empty, and a dash line.
                using (StreamWriter swLog = File.AppendText(sDataDir + "ErrLog.txt"))
                {
                    swLog.Write("\r\n");
                    swLog.WriteLine("{0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());
                    swLog.WriteLine("  {0}", sInfo);
                    if (sMessage.Length > 0)
                    {
                        swLog.WriteLine("  {0}", sMessage);
                    }
                    swLog.WriteLine("--------------------------------------------------------------");
                    swLog.Flush();
                    swLog.Close();
                }

            }
            catch
            {
            }
        }

    }
}
