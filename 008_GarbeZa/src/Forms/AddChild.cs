/*
 * A dialog for entering a child's first name, last name and birth date through an HTML form hosted
 * in a WebBrowser. On load it translates the title, restores the saved width and position, loads
 * the page template, points CSS and image paths at the token's directories, and routes the page's
 * handler calls to this form via window.external. A child assigned through Child before showing is
 * copied into the page fields once the document completes, and reading Child pulls the current
 * field values back from the page. Update closes with OK only after validation, and resizing
 * stores the window geometry.
 */
using System;
using System.Windows.Forms;
using EldeTro;

namespace GarbeZa.Forms
{
   [System.Runtime.InteropServices.ComVisibleAttribute(true)]
   [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]

   public partial class AddChild : Form
   {
      EZMisc.CInfoToken _Token;
      EZdb.CMdb _mdb;
      CClientChild _Child = null;

      public AddChild(EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb)
      {
         InitializeComponent();
         _Token = a_Token;
         _mdb = a_mdb;
      }

      /// <summary>
      /// The getter reads the live page fields, so it needs the loaded document and reuses any
      /// child assigned earlier.
      /// </summary>
      public CClientChild Child
      {
         get
         {
           if(_Child == null)
              _Child = new CClientChild();
           _Child.sFirstName = _sFirstName;
           _Child.sLastName = _sLastName;
           _Child.dtBirth = _dtBirth;
           return _Child;
         }
         set
         {
            _Child = value;
         }
      }

      private void AddChild_Load(object sender, EventArgs e)
      {
         webBrowser1.ObjectForScripting = this;

         Text = _mdb.Translate(Name, _Token.eLang);
         try
         {
            // The stored value has the form "width,height,left,top", as written on resize. The
            // height part is skipped, and a missing or malformed value is swallowed, leaving the
            // designer size. For "428,547,100,50" the result is Width 428, Left 100 and Top 50.
            string[] args = _mdb.GetParam(Name + "Size").Split(Convert.ToChar(","));
            Width = Convert.ToInt32(args[0]);
            Left = Convert.ToInt32(args[2]);
            Top = Convert.ToInt32(args[3]);
         }
         catch { }
         string html = CalvoNix.CWasMisc.InnerHTML("AddChild.htm", _mdb, _Token, _Token.eLang);
         html = html.Replace("Css\\", _Token.sCssDir);
         // Hebrew uses Hotel.css, and any other language uses Hotel_ followed by its iLang number,
         // so iLang 2 gives Hotel_2.css.
         html = html.Replace("Default.css", _Token.eLang == EldeTro.eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
         html = html.Replace("Images\\", _Token.sImagesDir);
         html = html.Replace("Images/", _Token.sImagesDir);
         // Prefixing the calls makes page script invoke public methods of this form, which
         // ObjectForScripting and ComVisible expose.
         html = html.Replace("bt_Click(", "window.external.bt_Click(");
         html = html.Replace("On_Blur(", "window.external.On_Blur(");
         html = html.Replace("On_Activate", "window.external.On_Activate");
         html = html.Replace("ddl_Change(", "window.external.ddl_Change(");

         webBrowser1.DocumentText = html;

         webBrowser1.DocumentCompleted += WebBrowser1_DocumentCompleted;
      }

      private void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
      {
         // The page fields exist only after the document completes, so a prefill is possible only
         // from here.
         if (_Child != null)
         {
           _sFirstName = _Child.sFirstName;
           _sLastName = _Child.sLastName;
           _dtBirth = _Child.dtBirth;
         }
      }

     private string _sFirstName
      {
         get
         {
            return webBrowser1.Document.GetElementById("tbsFirstName").GetAttribute("value");
         }
         set
         {
            webBrowser1.Document.GetElementById("tbsFirstName").SetAttribute("value", value);
         }
      }

     private string _sLastName
      {
         get
         {
            return webBrowser1.Document.GetElementById("tbsLastName").GetAttribute("value");
         }
         set
         {
             webBrowser1.Document.GetElementById("tbsLastName").SetAttribute("value", value);
         }
      }

      private DateTime _dtBirth
      {
         get
         {
           HtmlElement InputCtrl = webBrowser1.Document.GetElementById("tbsdtBirth");
           try
            {
               return Convert.ToDateTime(InputCtrl.GetAttribute("value"));
            }
            catch { }
            // An empty or unparseable field yields 1900-01-01, which the setter shows as a blank
            // field.
            return Convert.ToDateTime("1900-01-01");
         }
         set
         {
            // Dates on or before 1900-01-01 render empty, and other dates use the current
            // culture's short date format.
            webBrowser1.Document.GetElementById("tbsdtBirth").SetAttribute("value", value <= Convert.ToDateTime("1900-01-01") ? "" : value.ToShortDateString());
         }
      }

      public void bt_Click(string sId)
      {
         // Only the first ";"-separated part selects the button.
         string[] args = sId.Split(Convert.ToChar(";"));
         switch (args[0])
         {
            case "btCancel":
               DialogResult = DialogResult.Cancel;
               break;
            case "btUpdate":
               Cursor = Cursors.WaitCursor;
               Cursor = Cursors.Default;
               if (ValidInput)
                  DialogResult = DialogResult.OK;
               else
               {
                  // With invalid input the dialog stays open and shows this remark instead.
                  HtmlElement sRemark = webBrowser1.Document.GetElementById("sRemark");
                  sRemark.InnerText = "check Birth date 0-18";
               }
               break;

            default:
               break;
         }
      }

      bool ValidInput
      {
         get
         {

            bool OK = !string.IsNullOrEmpty(_sFirstName);
            if (OK)
              OK = !string.IsNullOrEmpty(_sLastName);
            if (OK)
              OK = DateTime.Today.AddYears(-18) < _dtBirth && _dtBirth < DateTime.Today;
            return OK;
         }
      }

      private void AddChild_ResizeEnd(object sender, EventArgs e)
      {
         // Written in the same order that the load step parses.
         _mdb.SetParam(Name + "Size", Width.ToString() + "," + Height.ToString() + "," + Left.ToString() + "," + Top.ToString());
      }

   }
}
