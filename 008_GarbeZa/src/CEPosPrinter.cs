/*
 * Builds an ESC/POS slip in a buffer. Claim clears the buffer and writes the printer reset and the
 * character-table commands, so it must come before any line. The print, cut and feed methods then
 * append commands and text. Release sends the buffer and always empties it, so each slip goes out
 * at most once.
 */
using System;
using System.Text;
using EldeTro;
using EZMisc;

namespace GarbeZa
{
    /// <summary>
    /// An ESC/POS (Epos) slip printer: the lines and their ESC/POS commands are collected between
    /// Claim and Release, and Release sends them raw to the named printer (RawPrinterHelper).
    /// With bNoPrint nothing is sent.
    /// </summary>
    public class CEPosPrinter : BCMyPosPrinter
    {
        /// <summary>
        /// A value of zero or less makes iRecLineChars report 32.
        /// </summary>
        private int _iCharsPerLine;
        private bool _bNoPrint;
        private StringBuilder _sbSlip = new StringBuilder();

        /// <summary>
        /// These are the standard ESC/POS ESC (0x1b) and GS (0x1d) control characters.
        /// </summary>
        private const char ESC = (char)0x1b;
        private const char GS = (char)0x1d;

        public CEPosPrinter(eAlign_t a_eAlign, int iCharsPerLine, bool bNoPrint)
        {
            _eAlign = a_eAlign;
            _iCharsPerLine = iCharsPerLine;
            _bNoPrint = bNoPrint;
        }

        /// <summary>Starts a slip: initialise the printer and select the character table.</summary>
        public override bool Claim(string sPosLogicalName, int iCharacterSet, int iLeftOffset)
        {
            _sPosLogicalName = sPosLogicalName;
            _iCharacterSet = iCharacterSet;
            _iLeftOffset = iLeftOffset;
            _sbSlip.Clear();
            // ESC @ resets the printer and ESC t selects the code table. Only the low byte of the
            // table number is sent, so 0x10F goes out as 0x0F.
            _sbSlip.Append(ESC).Append('@');
            _sbSlip.Append(ESC).Append('t').Append((char)(iCharacterSet & 0xff));
            return true;
        }

        public override bool Claim(string sPosLogicalName, int iWidth, int iHeight, int iStartX, int iStartY, bool bLandscape)
        {
            // Width, height, start Y and orientation are ignored: iStartX becomes the left offset
            // and code table 0 is used.
            return Claim(sPosLogicalName, 0, iStartX);
        }

        /// <summary>Sends the slip to the printer.</summary>
        public override bool Release()
        {
            bool bRes = true;
            // When printing is off, or the buffer is empty, nothing is sent and true is returned.
            if (!_bNoPrint && _sbSlip.Length > 0)
            {
                try
                {
                    bRes = RawPrinterHelper.SendStringToPrinter(_sPosLogicalName, _sbSlip.ToString());
                }
                catch (Exception Err)
                {
                    // A failure while sending is logged and reported as false instead of being
                    // thrown.
                    CLogger.LogErr("CEPosPrinter.Release " + _sPosLogicalName, Err);
                    bRes = false;
                }
            }
            // Clearing after every attempt, whether it succeeded or failed, keeps a slip from
            // being sent again with the next one.
            _sbSlip.Clear();
            return bRes;
        }

        public override int[] GetCharacterSetList()
        {
            // Only the table given to Claim is reported.
            return new int[] { _iCharacterSet };
        }

        public override int GetCharacterSet()
        {
            return _iCharacterSet;
        }

        public override int iRecLineChars()
        {
            return _iCharsPerLine > 0 ? _iCharsPerLine : 32;
        }

        public override bool PrintLine(BCPosPrintLine Line)
        {
            // Line is cast to CPosPrintLine. The line is centred only when its own alignment is
            // Center, and any size other than Double prints at normal size.
            return _PrintLine(((CPosPrintLine)Line).sText, ((CPosPrintLine)Line).bBold,
                ((CPosPrintLine)Line).eFontSize == ePosPrinterFontSize_t.Double,
                ((CPosPrintLine)Line).eAlign == eAlign_t.Center);
        }

        public override bool PrintLine_Simple(string sText)
        {
            return _PrintLine(sText, false, false, false);
        }

        public override bool PrintLine_Bold(string sText)
        {
            return _PrintLine(sText, true, false, false);
        }

        public override bool PrintLine_BoldDoubleSize(string sText)
        {
            // Lines printed by this method are always bold, double-size and centred.
            return _PrintLine(sText, true, true, true);
        }

        public override bool _PrintLine(string sText, bool bBold, ePosPrinterFontSize_t ePosPrinterFontSize, bool bCenter)
        {
            // Any font size other than normal prints double.
            return _PrintLine(sText, bBold, ePosPrinterFontSize != ePosPrinterFontSize_t.normal, bCenter);
        }

        /// <summary>One line: alignment (ESC a), bold (ESC E) and size (GS !), then the text.</summary>
        public override bool _PrintLine(string sText, bool bBold, bool bDoubleSize, bool bCenter)
        {
            // A centred line uses 1. Otherwise the printer's alignment applies: 0 for Left, 1 for
            // Center and 2 for any other value.
            int iAlign = bCenter ? 1 : (_eAlign == eAlign_t.Left ? 0 : (_eAlign == eAlign_t.Center ? 1 : 2));
            _sbSlip.Append(ESC).Append('a').Append((char)iAlign);
            _sbSlip.Append(ESC).Append('E').Append((char)(bBold ? 1 : 0));
            // GS ! 0x11 doubles both the width and the height, and 0 restores the normal size.
            _sbSlip.Append(GS).Append('!').Append((char)(bDoubleSize ? 0x11 : 0));
            // The newline prints the line and feeds the paper.
            _sbSlip.Append(sText).Append('\n');
            return true;
        }

        public override void CutPaper(eCutPaper_t eCutPaper)
        {
            // GS V 0 makes a full cut, and GS V 1 is used for every other cut type.
            _sbSlip.Append(GS).Append('V').Append((char)(eCutPaper == eCutPaper_t.eCP_FULL ? 0 : 1));
        }

        public override void FeedLines(int iLinesCount)
        {
            // ESC d feeds n lines, where n must fit in one byte. The count is therefore clamped to
            // the range 0 to 255, so 300 becomes 255 and -2 becomes 0.
            _sbSlip.Append(ESC).Append('d').Append((char)Math.Max(0, Math.Min(255, iLinesCount)));
        }
    }
}
