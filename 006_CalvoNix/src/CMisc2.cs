using System.ComponentModel;
using System.Runtime.InteropServices;

namespace CalvoNix
{
    /// <summary>Printer helpers of the program.</summary>
    public static class CMisc2
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "SetDefaultPrinter")]
        private static extern bool WinSetDefaultPrinter(string sPrinterName);

        /// <summary>Makes the printer the system's default printer (where the next print goes); throws when it cannot.</summary>
        public static void SetDefaultPrinter(string sPrinterName)
        {
            if (!WinSetDefaultPrinter(sPrinterName)) throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
