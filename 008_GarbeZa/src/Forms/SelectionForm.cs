/*
 * Shows a choice dialog inside a WebBrowser control. The constructor loads and adjusts a page
 * template. When the document finishes loading, the selection XML is run through an XSL stylesheet
 * and the result is written into the element with id "Content". Buttons in that HTML call back
 * into the form through window.external. Opt closes with the checked option's value in Selected,
 * while Cancel closes with -1. Both close with DialogResult.OK, so callers must read Selected to
 * tell them apart.
 */
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using GarbeZa.MyClasses;
using System;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

namespace GarbeZa.Forms
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]

    public partial class SelectionForm : Form
    {
        readonly CInfoToken _Token;
        readonly Selection _Selection;
        int _Selected;
        CMdb _mdb;

        public SelectionForm(CInfoToken Token, CMdb mdb, GalvaRix.CreditCard.ISelection Selections)
            : base()
        {
            InitializeComponent();
            _mdb = mdb;
            _Selected = -1;
            // Making the form the scripting object, together with ComVisible on the class, lets
            // page script call the public bt_Click.
            webBrowser1.ObjectForScripting = this;
            _Token = Token;
            _Selection = new Selection(Selections, Token);
            string sHtml = CWasMisc.InnerHTML("SelectionForm.htm", mdb, Token, Token.eLang);
            sHtml = sHtml.Replace("Css\\", Token.sCssDir);
            sHtml = sHtml.Replace("Images", Token.sImagesDir);
            // Hebrew uses Hotel.css, and any other language uses a numbered sheet, e.g. iLang 2
            // gives "Hotel_2.css".
            sHtml = sHtml.Replace("Default.css", Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + Token.iLang + ".css");
            webBrowser1.DocumentText = sHtml;
        }
        void OnLoad(object sender, EventArgs e)
        {
        }
        void OnResize(object sender, EventArgs e)
        {
        }
        void OnResizeEnd(object sender, EventArgs e)
        {
        }
        void OnShown(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Content needs a loaded document, which is why the HTML is injected here rather than in
        /// the constructor.
        /// </summary>
        void OnCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                Content = Html;
                TrySelectSingle();
            }
            catch (Exception)
            {
            }
        }
        string Content { set { webBrowser1.Document.GetElementById("Content").InnerHtml = value; } }
        string Html
        {
            get
            {
                XmlDocument xmldoc = Xml;
                XslCompiledTransform xslCompiled = new XslCompiledTransform();
                string sXslt = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Selection.xsl");
                xslCompiled.Load(sXslt);
                StringWriter strWriter = new StringWriter(new StringBuilder());
                xslCompiled.Transform(xmldoc, null, strWriter);
                string sHtml = strWriter.ToString();
                // The generated markup calls bt_Click directly, so the call is prefixed to reach
                // the form's method.
                sHtml = sHtml.Replace("bt_Click(", "window.external.bt_Click(");
                sHtml = sHtml.Replace("Images/", _Token.sImagesDir);
                // Languages other than Esh swap left and right alignment. The placeholder keeps
                // the first rewrite from being undone by the second: "left" becomes XXXleftXXX,
                // "right" becomes "left", and then XXXleftXXX becomes "right".
                if (_Token.eLang != eLang_t.Esh)
                {
                    sHtml = sHtml.Replace("align=\"left\"", "align=\"XXXleftXXX\"");
                    sHtml = sHtml.Replace("align=\"right\"", "align=\"left\"");
                    sHtml = sHtml.Replace("align=\"XXXleftXXX\"", "align=\"right\"");
                }
                return sHtml;
            }
        }
        XmlDocument Xml { get { return _Selection.Xml; } }
        public string sSelectionCaption
        {
            set { _Selection.sCaption = value; }
        }
        public void bt_Click(string sButtonId)
        {
            try
            {
                // Only the text before the first ';' is matched, so "btOpt;3" acts as btOpt, and
                // unknown ids do nothing.
                switch (sButtonId.Split(Convert.ToChar(";"))[0])
                {
                    case "btCancel":
                        Cancel();
                        break;
                    case "btOpt":
                        Opt();
                        break;
                }
            }
            catch
            {
            }
        }
        void Cancel()
        {
            _Selected = -1;
            DialogResult = DialogResult.OK;
        }
        void Opt()
        {
            // With nothing checked, the dialog stays open.
            if (Opted == -1)
                return;
            _Selected = Opted;
            DialogResult = DialogResult.OK;
        }
        int Opted
        {
            get
            {
                // Takes the first input named "options" whose checked attribute reads "true" in
                // any case, and parses its value as an int. It returns -1 when none is checked.
                foreach (HtmlElement opt in this.webBrowser1.Document.GetElementsByTagName("input").GetElementsByName("options"))
                    if (opt.GetAttribute("checked").ToLower() == "true")
                    {
                        opt.GetAttribute("value");
                        return Convert.ToInt32(opt.GetAttribute("value"));
                    }
                return -1;
            }
        }
        /// <summary>
        /// Stays -1 after Cancel or if the dialog is closed without a choice.
        /// </summary>
        public int Selected
        {
            get
            {
                return _Selected;
            }
        }
        void TrySelectSingle()
        {
            // A lone option is pre-checked so Opt works without a click.
            if (this.webBrowser1.Document.GetElementsByTagName("input").GetElementsByName("options").Count == 1)
                this.webBrowser1.Document.GetElementsByTagName("input").GetElementsByName("options")[0].SetAttribute("checked", "True");
        }
    }
}
