/*
 * Holds one line object per row index of the treatment-type editor, each tied to the shared
 * WebBrowser. Reading an index creates and stores its line on first use, and assigning to an index
 * adds or replaces its line. Count is the number of indexes touched so far, which need not match
 * the rows on the page.
 */
namespace GarbeZa.Forms
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    public class CActvTreatType_GuiLines
    {
        private Dictionary<int, CActvTreatType_GuiLine> lst = new Dictionary<int, CActvTreatType_GuiLine>();
        private WebBrowser webBrowser1;

        public CActvTreatType_GuiLines(WebBrowser webBrowser)
        {
            this.webBrowser1 = webBrowser;
        }

        public CActvTreatType_GuiLine this[int iIndex]
        {
            get
            {
                if (!this.lst.ContainsKey(iIndex))
                {
                    CActvTreatType_GuiLine line = new CActvTreatType_GuiLine(this.webBrowser1, iIndex);
                    this.lst.Add(iIndex, line);
                }
                return this.lst[iIndex];
            }
            set
            {
                if (this.lst.ContainsKey(iIndex))
                {
                    this.lst[iIndex] = value;
                }
                else
                {
                    this.lst.Add(iIndex, value);
                }
            }
        }

        public int Count
        {
            get
            {
                return this.lst.Count;
            }
        }
    }
}
