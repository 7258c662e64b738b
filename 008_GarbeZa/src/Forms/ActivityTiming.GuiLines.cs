/*
 * Gives row-by-row read and write access to four drop-down lists (activity, quantity, treat and
 * worker) on a page hosted in a WebBrowser. CActivityTiming_GuiLines keeps one
 * CActivityTiming_GuiLine per row index and creates it the first time that index is read. Each
 * line builds its own four CArrayHtmlElement objects, one per list name, and only ever uses the
 * entry at its own row index. The integer getters turn the element's Value into a number and
 * return 0 if that fails. The element getters return null if the lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GarbeZa.MyClasses;

namespace GarbeZa.Forms {
    internal class ActivityTimingExt
    {
        public ActivityTimingExt() { }
    }

    public class CActivityTiming_GuiLines
    {
        /// <summary>
        /// Row cache keyed by row index; the indexer's getter fills it on first use, and its setter
        /// adds or replaces entries.
        /// </summary>
        Dictionary<int,CActivityTiming_GuiLine >  lst = new Dictionary<int,CActivityTiming_GuiLine>();
        private WebBrowser webBrowser1;

        public CActivityTiming_GuiLines(WebBrowser webBrowser)
        {
            this.webBrowser1 = webBrowser;
        }

        /// <summary>
        /// A missing index never yields null: the first read builds a line bound to the same
        /// browser and stores it. For example, reading this[3] twice returns the same instance.
        /// </summary>
        public CActivityTiming_GuiLine this[int iIndex]
        {
            get
            {
                if (!lst.ContainsKey(iIndex))
                {
                    CActivityTiming_GuiLine lines = new CActivityTiming_GuiLine(webBrowser1, iIndex);
                    lst.Add(iIndex, lines);
                }

                return lst[iIndex];

            }

            // Stores the given object as is, including null, replacing any line already cached for
            // that index.
            set
            {
                if (lst.ContainsKey(iIndex))
                    lst[iIndex] = value;
                else
                    lst.Add(iIndex, value);

            }
        }
    }

    public class CActivityTiming_GuiLine
    {
        WebBrowser webBrowser1;
        int iIndex;

        CArrayHtmlElement _aActivityId;
        CArrayHtmlElement _aiQty;
        CArrayHtmlElement _aiTreatId;
        CArrayHtmlElement _aiWorkerId;

        /// <summary>
        /// Each line gets its own CArrayHtmlElement objects; what sets lines apart is only the
        /// stored row index.
        /// </summary>
        public CActivityTiming_GuiLine(WebBrowser webBrowser, int a_iIndex)
        {
            webBrowser1 = webBrowser;
            iIndex = a_iIndex;
            _aActivityId = new CArrayHtmlElement(webBrowser1, "ddliActivityId", eHtmlElementType_t.ddl);
            _aiQty = new CArrayHtmlElement(webBrowser1, "ddliQty", eHtmlElementType_t.ddl);
            _aiTreatId = new CArrayHtmlElement(webBrowser1, "ddlTreatId", eHtmlElementType_t.ddl);
            _aiWorkerId = new CArrayHtmlElement(webBrowser1, "ddliWorkerId", eHtmlElementType_t.ddl);
        }


        public CGuiElement ActivityId
        {
            get
            {
                // Any exception from the lookup, such as no element at this row, is turned into a
                // null result.
                try
                {
                    return _aActivityId[iIndex];
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                _aActivityId[iIndex].Value = value.ToString();
            }
        }

        public int iActivityId
        {
            get
            {
                try
                {
                    // A null Value converts to 0. Empty or non-numeric text, or a failed lookup,
                    // throws and is caught, so each of these also reads as 0.
                    return Convert.ToInt32(_aActivityId[iIndex].Value);
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                // Writes the number's decimal text; unlike the getter there is no catch, so a
                // failed lookup reaches the caller.
                _aActivityId[iIndex].Value = value.ToString();
            }
        }

        public CGuiElement Qty
        {
            get
            {
                try
                {
                    return _aiQty[iIndex];
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                _aiQty[iIndex].Value = value.ToString();
            }
        }

        public int iQty
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_aiQty[iIndex].Value);
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                _aiQty[iIndex].Value = value.ToString();
            }
        }

        /// <summary>
        /// Follows the same read-as-0-on-failure rule, applied to the treat list.
        /// </summary>
        public int iTreatId
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_aiTreatId[iIndex].Value);
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                _aiTreatId[iIndex].Value = value.ToString();
            }
        }

        /// <summary>
        /// Follows the same rule again, applied to the worker list.
        /// </summary>
        public int iWorkerId
        {
            get
            {
                try
                {
                    return Convert.ToInt32(_aiWorkerId[iIndex].Value);
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                _aiWorkerId[iIndex].Value = value.ToString();
            }
        }


    }
}
