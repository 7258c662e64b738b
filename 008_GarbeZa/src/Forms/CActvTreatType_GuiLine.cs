/*
 * Exposes one line of a grid of HTML form fields shown in a WebBrowser, picked by a fixed index.
 * The constructor builds five CArrayHtmlElement collections from the same browser, each pairing a
 * base name with an element kind. Each property then reads or writes the element at this line's
 * index in its collection. Getters swallow lookup failures and return null, while setters let any
 * exception propagate.
 */
using System.Windows.Forms;
using GarbeZa.MyClasses;

namespace GarbeZa.Forms
{
    public class CActvTreatType_GuiLine
    {
        private WebBrowser webBrowser1; // The web browser we want to read elements From
        /// <summary>
        /// Position of this line within every element collection; it is set once in the constructor
        /// and shared by all five properties.
        /// </summary>
        private int iIndex;

        // for each element in the WebBrowser that we're interested in,
        // we create an array so that we can access any.
        private CArrayHtmlElement _aiTreatId;
        private CArrayHtmlElement _aiDeptId;
        private CArrayHtmlElement _asDesc;
        private CArrayHtmlElement _aActive;
        private CArrayHtmlElement _aClr;

        /// <summary>
        /// Creates all five collections up front, so each property only indexes an existing
        /// collection rather than looking anything up itself.
        /// </summary>
        public CActvTreatType_GuiLine(WebBrowser webBrowser, int a_iIndex)
        {
            webBrowser1 = webBrowser;
            iIndex = a_iIndex;

            _aiTreatId = new CArrayHtmlElement(webBrowser1, "tbiTreatId", eHtmlElementType_t.Generic);
            _aiDeptId = new CArrayHtmlElement(webBrowser1, "ddliDeptId", eHtmlElementType_t.ddl);
            _asDesc = new CArrayHtmlElement(webBrowser1, "tbsDesc", eHtmlElementType_t.Generic);
            _aActive = new CArrayHtmlElement(webBrowser1, "bActive", eHtmlElementType_t.ChkBox);
            _aClr = new CArrayHtmlElement(webBrowser1, "btClr", eHtmlElementType_t.ClrBtn);
        }

        // public methods for the elements that exists on the WebBrowser
        public CGuiElement TreatId
        {
            get
            {
                // Any exception thrown by the indexer yields null instead, so callers must
                // null-check the result.
                try
                {
                    return _aiTreatId[iIndex];
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                // Unlike the getter, this is unguarded: a failing index throws, and a null value
                // throws NullReferenceException at ToString. The string form of the given element
                // is what gets written.
                _aiTreatId[iIndex].Value = value.ToString();
            }
        }

        public CGuiElement DeptId
        {
            get
            {
                try
                {
                    return _aiDeptId[iIndex];
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                _aiDeptId[iIndex].Value = value.ToString();
            }
        }

        public CGuiElement Desc
        {
            get
            {
                try
                {
                    return _asDesc[iIndex];
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                _asDesc[iIndex].Value = value.ToString();
            }
        }

        public CGuiElement Active
        {
            get
            {
                try
                {
                    return _aActive[iIndex];
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                _aActive[iIndex].Value = value.ToString();
            }
        }

        public CGuiElement Clr
        {
            get
            {
                try
                {
                    return _aClr[iIndex];
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                // The same unguarded write applies here and in the other setters.
                _aClr[iIndex].Value = value.ToString();
            }
        }
    }
}
