// Stand-in for the winspool "raw printing" helper (RawPrinterHelper.SendStringToPrinter, the Windows print-spooler
// sample GarbeZa's CRowPrinter calls; there is no spooler here). A printer is a text file in a folder (appSettings
// "RawPrintersDir", default <ApplicationData>/RawPrinters): the raw string is appended to <printer name>.txt.
using System;
using System.Configuration;
using System.IO;

namespace GarbeZa
{
    public static class RawPrinterHelper
    {
        public static string sPrintersDir = ConfigurationManager.AppSettings["RawPrintersDir"]
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RawPrinters");

        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            Directory.CreateDirectory(sPrintersDir);
            File.AppendAllText(Path.Combine(sPrintersDir, szPrinterName + ".txt"), szString);
            return true;
        }
    }
}
