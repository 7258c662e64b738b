/*
 * Base class for sections of the order form's hosted web page. Each subclass sets the form and
 * element id, and the properties here show, hide or disable that element through the form's
 * browser document.
 */
namespace GarbeZa
{
    public abstract class CGuiResFrmSection
    {
        protected frmOrder _frmOrder;
        /// <summary>
        /// Starts empty; subclass constructors must set this and _frmOrder before any setter runs,
        /// because every setter looks up the page element by this id.
        /// </summary>
        protected string _sElementId = "";
        private bool _bDisabled;
        
        public bool Show
        {
            get
            {
                return _bIsShow;
            }
            set
            {
                System.Windows.Forms.HtmlElement oHtmlElement = _frmOrder._webBrowser.Document.GetElementById(_sElementId);
                // Visibility is changed by calling the page's own Show or Hide script function,
                // passing the element id as its only argument.
                _frmOrder._webBrowser.Document.InvokeScript(value ? "Show" : "Hide", new string[] { _sElementId });

                _bIsShow = value;
            }
        }

        public bool Hide
        {
            get
            {
                // Derived from Show, so it also reports the cached flag rather than the page.
                return !Show;
            }
            set
            {
                Show = !value;
            }
        }

        public bool Disabled
        {
            get
            {
                return _bDisabled;
            }
            set
            {
                System.Windows.Forms.HtmlElement oHtmlElement = _frmOrder._webBrowser.Document.GetElementById(_sElementId);
                // True writes disabled="disabled", while false writes an empty value rather than
                // removing the attribute.
                oHtmlElement.SetAttribute("disabled", (value ? "disabled" : ""));
                _bDisabled = value;
            }
        }

        /// <summary>
        /// Starts at true and changes only through the Show setter, so it can differ from what the
        /// page actually displays.
        /// </summary>
        private bool _bIsShow = true;
    }
}
