// Stand-in for Microsoft.PointOfService (POS for .NET, not served on NuGet): only the members GarbeZa calls.
// Every device is a text file in a folder (appSettings "PosDevicesDir", default <ApplicationData>/PointOfService):
// a receipt printer appends what it prints to <logical name>.txt, a cash drawer appends one line per opening.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace Microsoft.PointOfService
{
    public static class DeviceType
    {
        public const string PosPrinter = "PosPrinter";
        public const string CashDrawer = "CashDrawer";
    }

    public enum PrinterStation { None = 0, Journal = 1, Receipt = 2, Slip = 4 }

    public class PosControlException : Exception
    {
        public PosControlException(string sMessage) : base(sMessage) { }
    }

    public class DeviceInfo
    {
        public string Type;
        public string ServiceObjectName;
        public string[] LogicalNames;
        public DeviceInfo(string a_sType, string sName)
        {
            Type = a_sType;
            ServiceObjectName = sName;
            LogicalNames = new[] { sName };
        }
    }

    public class PosExplorer
    {
        public static string sDevicesDir = ConfigurationManager.AppSettings["PosDevicesDir"]
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PointOfService");

        /// <summary>The default printer and drawer, and every device that has printed before (a file in the folder).</summary>
        public List<DeviceInfo> GetDevices()
        {
            var lst = new List<DeviceInfo> { new DeviceInfo(DeviceType.PosPrinter, DeviceType.PosPrinter), new DeviceInfo(DeviceType.CashDrawer, DeviceType.CashDrawer) };
            if (Directory.Exists(sDevicesDir))
            {
                foreach (string f in Directory.GetFiles(sDevicesDir, "*.txt"))
                {
                    string sName = Path.GetFileNameWithoutExtension(f);
                    if (sName != DeviceType.PosPrinter && sName != DeviceType.CashDrawer) lst.Add(new DeviceInfo(DeviceType.PosPrinter, sName));
                }
            }
            return lst;
        }
        public DeviceInfo GetDevice(string sType) { return new DeviceInfo(sType, sType); }
        public DeviceInfo GetDevice(string sType, string sLogicalName) { return new DeviceInfo(sType, string.IsNullOrEmpty(sLogicalName) ? sType : sLogicalName); }
        public object CreateInstance(DeviceInfo Device)
        {
            if (Device.Type == DeviceType.CashDrawer) return new CashDrawer(Device.ServiceObjectName);
            return new PosPrinter(Device.ServiceObjectName);
        }
    }

    /// <summary>Open, Claim and DeviceEnabled as the real device requires before use.</summary>
    public abstract class PosCommon
    {
        protected readonly string _sFile;
        private bool _bOpen, _bClaimed;
        protected PosCommon(string sLogicalName) { _sFile = Path.Combine(PosExplorer.sDevicesDir, sLogicalName + ".txt"); }
        public bool DeviceEnabled { get; set; }
        public void Open() { Directory.CreateDirectory(PosExplorer.sDevicesDir); _bOpen = true; }
        public void Claim(int iTimeout) { if (!_bOpen) throw new PosControlException("Claim before Open"); _bClaimed = true; }
        public void Release() { _bClaimed = false; DeviceEnabled = false; }
        public void Close() { _bOpen = false; }
        protected void Write(string sText)
        {
            if (!_bClaimed || !DeviceEnabled) throw new PosControlException("The device is not claimed and enabled");
            File.AppendAllText(_sFile, sText);
        }
    }

    public class PosPrinter : PosCommon
    {
        public PosPrinter(string sLogicalName) : base(sLogicalName) { }
        public int CharacterSet { get; set; } = 998;
        public int[] CharacterSetList { get { return new[] { 437, 850, 862, 998 }; } }
        public int RecLineChars { get; set; } = 42;
        /// <summary>
        /// The station argument is ignored, so journal, receipt and slip all append to the same
        /// file, whereas a real printer prints on the station it is given.
        /// </summary>
        public void PrintNormal(PrinterStation Station, string sData) { Write(sData); }
    }

    public class CashDrawer : PosCommon
    {
        public CashDrawer(string sLogicalName) : base(sLogicalName) { }
        public void OpenDrawer() { Write("[drawer opened " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]" + Environment.NewLine); }
    }
}
