/*
 * Declares the abstract slip-printer contract: claim a device, query its character sets and line
 * width, print plain, bold, double-size or centred lines, feed and cut, then release it.
 * BCPosPrintLine is the empty base type that PrintLine takes.
 */
namespace EZMisc
{
    /// <summary>A line for a slip printer (GarbeZa.CPosPrintLine).</summary>
    public abstract class BCPosPrintLine
    {
    }

    /// <summary>
    /// A slip printer: GarbeZa.CMyPosPrinter (OPOS device), CMyPosPrinterSimulator (shows the slip
    /// in a window), CEPosPrinter (ESC/POS). Claim before printing, Release after.
    /// </summary>
    public abstract class BCMyPosPrinter
    {
        /// <summary>
        /// Protected state that subclasses can keep for alignment, logical device name, character
        /// set and left offset.
        /// </summary>
        protected eAlign_t _eAlign;
        protected string _sPosLogicalName = "";
        protected int _iCharacterSet;
        protected int _iLeftOffset;

        public abstract bool Claim(string sPosLogicalName, int iCharacterSet, int iLeftOffset);
        /// <summary>
        /// The second Claim takes a page size, a start point and a landscape flag instead of a
        /// character set and offset.
        /// </summary>
        public abstract bool Claim(string sPosLogicalName, int iWidth, int iHeight, int iStartX, int iStartY, bool bLandscape);
        public abstract bool Release();
        public abstract int[] GetCharacterSetList();
        public abstract int GetCharacterSet();
        /// <summary>
        /// The one member with a body: unless overridden, it lists no devices.
        /// </summary>
        public virtual string[] GetDeviceList()
        {
            return new string[0];
        }
        public abstract int iRecLineChars();
        public abstract bool PrintLine(BCPosPrintLine Line);
        public abstract bool PrintLine_Simple(string sText);
        public abstract bool PrintLine_Bold(string sText);
        public abstract bool PrintLine_BoldDoubleSize(string sText);
        public abstract bool _PrintLine(string sText, bool bBold, ePosPrinterFontSize_t ePosPrinterFontSize, bool bCenter);
        public abstract bool _PrintLine(string sText, bool bBold, bool bDoubleSize, bool bCenter);
        public abstract void CutPaper(eCutPaper_t eCutPaper);
        public abstract void FeedLines(int iLinesCount);
    }
}
