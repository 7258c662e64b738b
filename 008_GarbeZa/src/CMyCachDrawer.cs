/*
 * Finds a cash drawer through POS for .NET, brings it to the opened, claimed and enabled state,
 * opens it on request, and shuts it down again. Open must succeed before OpenDrawer is useful, and
 * Close undoes Open's steps in reverse. All three methods log failures through CLogger instead of
 * throwing.
 */
namespace GarbeZa
{
    using System;
    using Microsoft.PointOfService;
    using EldeTro;

    public class CMyCachDrawer
    {
        /// <summary>
        /// Stays null until Open reaches CreateInstance; until then OpenDrawer's call throws, and
        /// its catch logs it.
        /// </summary>
        CashDrawer _CashDrawer;
        public  bool Open(string sLogicalName)
        {
            // The result is false only when CreateInstance, Open, Claim or enabling throws; a
            // device that cannot be found is logged and still returns true.
            bool bRc = true;
            // Records the last step reached (1 to 5), so the log tells which call failed: 1
            // CreateInstance, 2 Open, 3 Claim, 4 enabling.
            int iStep = 0;
            try
            {
                PosExplorer posExplorer = new PosExplorer();
                DeviceInfo CashDrawerDevice = null;
                try
                {
                    // First looks for a cash drawer by device type alone.
                    CashDrawerDevice = posExplorer.GetDevice("CashDrawer");
                }
                catch
                {
                     bRc  = false;
               }
                if (!bRc || CashDrawerDevice == null)
                {
                    // Falls back to the device with the given logical name, with bRc reset so this
                    // lookup starts fresh.
                    bRc = true;
                    try
                    {
                        CashDrawerDevice = posExplorer.GetDevice("CashDrawer", sLogicalName);
                    }
                    catch (Exception err)
                    {
                        CLogger.LogErr("CMyCachDrawer.Open posExplorer.GetDevice Failes" + (posExplorer == null ? " posExplorer==null" : " posExplorer OK"), err);
                    }
                }
                if (CashDrawerDevice != null)
                {
                    iStep = 1;
                    _CashDrawer = (CashDrawer)posExplorer.CreateInstance(CashDrawerDevice);
                    iStep = 2;
                    _CashDrawer.Open();
                    iStep = 3;
                    // POS for .NET expects Open, then Claim (here with a 1000 ms timeout), then
                    // DeviceEnabled.
                    _CashDrawer.Claim(1000);
                    iStep = 4;
                    _CashDrawer.DeviceEnabled = true;
                    iStep = 5;
                }
                else
                {
                    CLogger.LogErr("CMyCachDrawer.Open CashDrawerDevice Is Null!" + iStep.ToString());
                }
            }
            catch (Exception err)
            {
                bRc = false;
                CLogger.LogErr("CMyCachDrawer.Open iStep:" + iStep.ToString(), err);
            }
            return bRc;
        }
        public  void OpenDrawer()
        {
            try
            {
                _CashDrawer.OpenDrawer();
            }
            catch (Exception err)
            {
                CLogger.LogErr("CMyCachDrawer.OpenDrawer", err);
            }
        }
        public  void Close()
        {
            try
            {
                if (_CashDrawer != null)
                {
                    // If any step throws, the remaining steps are skipped and the error is logged.
                    _CashDrawer.DeviceEnabled = false;
                    _CashDrawer.Release();
                    _CashDrawer.Close();
                }
            }
            catch (Exception err)
            {
                CLogger.LogErr("CMyCachDrawer.Close", err);
            }
        }
    }
}
