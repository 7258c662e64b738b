/*
 * Drives a receipt printer through POS for .NET. Claim looks up the logical name with PosExplorer,
 * opens, claims and enables the device, and keeps it in _Printer for later calls. Every print
 * helper ends in the bool-based _PrintLine, which puts escape sequences before the text and sends
 * it to the receipt station with PrintNormal. FeedLines and CutPaper send their own sequences the
 * same way, and Release releases and closes the device. Most failures are logged through CLogger
 * and returned as false, -1, null or a default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using EldeTro;
using Microsoft.PointOfService;
using System.Collections;
using EZMisc;

namespace GarbeZa
{
    public class CMyPosPrinter : BCMyPosPrinter
    {
        /// <summary>
        /// Null until Claim's lookup succeeds. Release, FeedLines and CutPaper check for null,
        /// while the other members rely on their catch blocks to absorb the NullReferenceException.
        /// </summary>
        private PosPrinter _Printer;

        /// <summary>
        /// _PrintLine uses this alignment whenever a line is not explicitly centered.
        /// </summary>
        public CMyPosPrinter(eAlign_t a_eAlign)
        {
            _eAlign = a_eAlign;
        }

        /// <summary>
        /// The cast throws InvalidCastException for any other subclass, and nothing here catches
        /// it. Only Double selects double size, and only Center forces centering; any other
        /// alignment falls back to _eAlign.
        /// </summary>
        public override bool PrintLine(BCPosPrintLine Line)
        {
            return _PrintLine(((CPosPrintLine)Line).sText, ((CPosPrintLine)Line).bBold,
                ((CPosPrintLine)Line).eFontSize == ePosPrinterFontSize_t.Double,
                ((CPosPrintLine)Line).eAlign == eAlign_t.Center);
        }

        /// <summary>
        /// Returns false if the device lookup throws, if an exception escapes ConnectToPrinter, or
        /// if ConnectToPrinter reports a failed Open, Claim or enable.
        /// </summary>
        public override bool Claim(string sPosLogicalName, int iCharacterSet, int iLeftOffset)
        {
          _sPosLogicalName = sPosLogicalName;
          _iCharacterSet = iCharacterSet;
          _iLeftOffset = iLeftOffset;
          bool bRes = true;

          try
          {
            // If the lookup throws, bRes becomes false and the connect step is skipped.
            _Printer = GetReceiptPrinter(_sPosLogicalName);
            
          }
          catch(Exception Err)
          {
            bRes = false;
            CLogger.LogErr("CMyPosPrinter.Claim Failed!: GetReceiptPrinter " + _sPosLogicalName, Err);
          }

          if(bRes == true)
          {
            try
            {
              // ConnectToPrinter returns 0 only when Open, Claim and enable all succeed. The
              // character set below is attempted even after a failed connect.
              bRes = ConnectToPrinter(_Printer) == 0;

              try
              {
                // Zero or a negative value leaves the character set unchanged. A failed read-back
                // or an exception is only logged and does not change bRes.
                if(iCharacterSet > 0)
                {
                  _Printer.CharacterSet = iCharacterSet;
                  if(_Printer.CharacterSet != iCharacterSet)
                  {
                    CLogger.LogErr("_Printer.CharacterSet Not Set, curr value: " + _Printer.CharacterSet.ToString());
                  }
                }
              }
              catch(Exception Err)
              {
                CLogger.LogErr("CMyPosPrinter.Claim.CharacterSet Failed!: ", Err);
              }
            }
            catch(Exception Err)
            {
              // ConnectToPrinter catches only PosControlException from Open and Claim, so other
              // exceptions from those calls land here and fail the claim.
              bRes = false;
              CLogger.LogErr("CMyPosPrinter.Claim Failed!: ConnectToPrinter", Err);
            }
          }

          return bRes;

        } // Claim


        /// <summary>
        /// Ignores its arguments, stores nothing and always returns false.
        /// </summary>
        public override bool Claim(string sPosLogicalName, int iWidth, int iHeight, int iStartX, int iStartY, bool bLandscape)
        {
          return false;

        } // Claim


        /// <summary>
        /// Returns null, not an empty array, when the read fails, including before Claim.
        /// </summary>
        public override int[] GetCharacterSetList()
        {
            try
            {
                return _Printer.CharacterSetList;
            }
            catch (Exception e)
            {
                CLogger.LogErr("GetCharacterSetList() Failed: ", e);
                return null;
            }

        } // GetCharacterSetList

        /// <summary>
        /// Collects the trimmed logical names of every device PosExplorer reports, not only
        /// printers, keeping duplicates. Exceptions are not caught.
        /// </summary>
        public override string[] GetDeviceList()
        {
          ArrayList List = new ArrayList();

          PosExplorer posExplorer = new PosExplorer();

          foreach(DeviceInfo deviceInfo in posExplorer.GetDevices())
          {
            foreach(string s in deviceInfo.LogicalNames)
            {
              string sLogicalName = s;
              if(sLogicalName == null)
              {
                sLogicalName = "";
              }
              sLogicalName = s.Trim();
              List.Add(sLogicalName);
            }
          }

          Array array = Array.CreateInstance(typeof(string), List.Count);
          for (int i = 0; i < List.Count; i++)
          {
            array.SetValue(List[i], i);
          }

          return (string[])array;

        } // GetDeviceList

        public override int GetCharacterSet()
        {
            try
            {
                return _Printer.CharacterSet;
            }
            catch
            {
                return -1;
            }

        } // GetCharacterSet

        /// <summary>
        /// Returns true even when disconnecting throws, and leaves _Printer set.
        /// </summary>
        public override bool Release()
        {
            try
            {
                if (_Printer != null)
                {
                    DisconnectFromPrinter(_Printer);
                }
            }
            catch (Exception e)
            {
                CLogger.LogErr("CMyPosPribter.Release: ", e);
                // Continue
            }

            return true;

        } // Release

        /// <summary>
        /// Reports one character fewer than the device does: 42 becomes 41.
        /// </summary>
        public override int iRecLineChars()
        {
            try
            {
                return _Printer.RecLineChars - 1;
            }
            catch
            {
                // Sane default
                return 32;
            }

        } // iRecLineChars

        public override bool PrintLine_Simple(string sText)
        {
            return _PrintLine(sText, false, false, false);

        } // PrintLine_Simple

        public override bool PrintLine_Bold(string sText)
        {
            return _PrintLine(sText, true, false, false);

        } // PrintLine_Bold

        /// <summary>
        /// Centers the line whatever the constructor's alignment.
        /// </summary>
        public override bool PrintLine_BoldDoubleSize(string sText)
        {
            return _PrintLine(sText, true, true, true);

        } // PrintLine_BoldDoubleSize

        /// <summary>
        /// Any size other than normal, not just Double, prints double size.
        /// </summary>
        public override bool _PrintLine(string sText, bool bBold, ePosPrinterFontSize_t ePosPrinterFontSize, bool bCenter)
        {
            return _PrintLine(sText, bBold, ePosPrinterFontSize != ePosPrinterFontSize_t.normal, bCenter);

        } // PrintLine

        /// <summary>
        /// Builds one string from an alignment sequence, the size and bold sequences, the text and
        /// a newline. Any exception, including a null _Printer, is logged and gives false.
        /// </summary>
        public override bool _PrintLine(string sText, bool bBold, bool bDoubleSize, bool bCenter)
        {
            bool bRes = true;
            String sLine = "";
            try
            {
                // The Center, Right and default cases below use the same prefix, so only Left
                // produces a different one.
                if (bCenter == true)
                {
                    sLine += System.Text.Encoding.ASCII.GetString(new byte[] { 0x1b, 0x7c, 0x63, 0x41 });
                }
                else
                {
                    switch (_eAlign)
                    {
                        case eAlign_t.Left:
                            sLine += System.Text.Encoding.ASCII.GetString(new byte[] { 0x1b, 0x7c, 0x72, 0x41 });
                            break;

                        case eAlign_t.Center:
                        case eAlign_t.Right:
                        default:
                            // Default to center anyway, might as well cater for a default property
                            sLine += System.Text.Encoding.ASCII.GetString(new byte[] { 0x1b, 0x7c, 0x63, 0x41 });
                            break;
                    } // switch
                }

                // When bDoubleSize is false, one size sequence comes before the optional bold one.
                // When it is true, bold comes first and a different size sequence follows, so each
                // line carries exactly one size sequence.
                if (bDoubleSize == false)
                    {
                    sLine += System.Text.Encoding.ASCII.GetString(new byte[] { 0x1b, 0x7c, 0x31, 0x43 });
                    }
                if (bBold == true)
                {
                    sLine += System.Text.Encoding.ASCII.GetString(new byte[] { 0x1b, 0x7c, 0x62, 0x43 });
                }
                if (bDoubleSize == true)
                {
                    sLine += System.Text.Encoding.ASCII.GetString(new byte[] { 0x1b, 0x7c, 0x34, 0x43 });
                }

                _Printer.PrintNormal(PrinterStation.Receipt, sLine + sText + Environment.NewLine);
            }
            catch (Exception Err)
            {
                CLogger.LogErr("", Err);
                bRes = false;
            } // Try Print

            return bRes;
        
        } // PrintLine

        #region Device Connection/Disconnect
        /// <summary>
        /// Release gives up the claim before Close, the reverse of ConnectToPrinter's order. If
        /// Release throws, Close is skipped.
        /// </summary>
        private void DisconnectFromPrinter(PosPrinter printer)
        {
            printer.Release();
            printer.Close();
        }

        /// <summary>
        /// Returns 0 on success, -1 for Open, -2 for Claim and -3 for enabling. Once a step fails,
        /// Continue skips the later steps, so the code names the earliest failure.
        /// </summary>
        private int ConnectToPrinter(PosPrinter printer)
        {
            int ReturnValue = 0;
            bool Continue = true;

            try
            {
                printer.Open();
            }
            catch (PosControlException ex)
            {
                CLogger.LogErr("ConnectToPrinter Failed, Open() " + ex.Message);
                ReturnValue = -1;
                Continue = false;
            }

            try
            {
                if (Continue)
                {
                    // Waits up to 5000 milliseconds for exclusive access.
                    printer.Claim(5000);
                }
            }
            catch (PosControlException ex)
            {
                CLogger.LogErr("ConnectToPrinter Failed, Claim() " + ex.Message);
                ReturnValue = -2;
                Continue = false;
            }

            try
            {
                if (Continue)
                {
                    printer.DeviceEnabled = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr("ConnectToPrinter Failed, DeviceEnabled " + ex.Message);
                ReturnValue = -3;
                Continue = false;
            }

            return ReturnValue;
        }
        /// <summary>
        /// Makes a second GetDevice call with the same arguments when the first returns null. Way
        /// records which call succeeded, and only success on the second is logged.
        /// </summary>
        private PosPrinter GetReceiptPrinter(string sPrinterLogicalName)
        {
          PosExplorer posExplorer = new PosExplorer();
          DeviceInfo devInfo = null;

          int Way = 0;
          bool bSucc = false;

          try
          {
            devInfo = posExplorer.GetDevice(DeviceType.PosPrinter, sPrinterLogicalName);

            if (devInfo == null)
            {
              devInfo = posExplorer.GetDevice(DeviceType.PosPrinter, sPrinterLogicalName);
              if (devInfo == null)
              {
                CLogger.LogErr("posExplorer.GetReceiptPrinter.GetDevice." + sPrinterLogicalName +
                  " Both Ways returns null");
              }
              else
              {
                bSucc = true;
                Way = 2;
              }
            }
            else
            {
              bSucc = true;
              Way = 1;
            }
          }
          catch (Exception Err)
          {
            CLogger.LogErr("GetReceiptPrinter.sPrinterLogicalName.II: " + sPrinterLogicalName, Err);
          }

          if(bSucc == true)
          {
            if(Way == 2)
            {
              CLogger.LogErr("GetReceiptPrinter.sPrinterLogicalName.Succes on Way II.");
            }
          }

          // devInfo is still null when both calls return null or the lookup throws. It is passed
          // on regardless, and Claim catches any resulting exception.
          return (PosPrinter)posExplorer.CreateInstance(devInfo);
        }

        /// <summary>
        /// The count goes in as decimal text, so 3 gives the prefix followed by 3lF. Nothing is
        /// sent without a device.
        /// </summary>
        public override void FeedLines(int iLinesCount)
        {
            try
            {
                if (_Printer != null)
                {
                    string sLine = "";
                    // Esc | n l F - Feed n lines (Forward direction)
                    sLine = System.Text.Encoding.ASCII.GetString(new byte[] { 0x1b, 0x7c }) + iLinesCount.ToString() + "lF";
                    _Printer.PrintNormal(PrinterStation.Receipt, sLine);
                }
            }
            catch (Exception Err)
            {
                CLogger.LogErr("FeedLines", Err);
                // Just ignore error, doesnt impact the FAS
            }

            return;
        }

        /// <summary>
        /// eCP_FULL sends one sequence, and every other value sends a longer one with two extra
        /// bytes before the last. Errors are only logged.
        /// </summary>
        public override void CutPaper(eCutPaper_t eCutPaper)
        {
            try
            {
                if (_Printer != null)
                {
                    string sLine = "";

                    if (eCutPaper == eCutPaper_t.eCP_FULL)
                    {
                        sLine = System.Text.Encoding.ASCII.GetString(new byte[] { 0x1b, 0x7c, 0x50 });
                    }
                    else
                    {
                        sLine = System.Text.Encoding.ASCII.GetString(new byte[] { 0x1b, 0x7c, 57, 48, 0x50 });
                    }
                    _Printer.PrintNormal(PrinterStation.Receipt, sLine);
                }
            }
            catch (Exception Err)
            {
                CLogger.LogErr("CutPaper", Err);
                // Just ignore error, doesnt impact the FAS
            }

            return;
        }

        #endregion Device Connection/Disconnect

    } // CMyPosPrinter

}
