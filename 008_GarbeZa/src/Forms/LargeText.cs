/*
 * Shows an HTML editor in a WebBrowser for one text line, identified by item id, reference type
 * and reference id. On load it restores the saved window bounds, builds the page from a template,
 * and rewrites handler names so that page scripts call back into this form through
 * window.external. After the document completes, it fills in the title and loads the stored text
 * into the text box. bt_Click then either cancels, or saves a changed text and closes with OK.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using EldeTro;
using EZdb;
using GalvaRix;
using CalvoNix;

namespace GarbeZa.Forms
{
    [ComVisible(true)]
    [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public partial class LargeText : Form
    {
        private EZMisc.CInfoToken _Token;
        private EZdb.CMdb _mdb;
        private CWebService _Service;
        private CDBInterface _DBInterface;
        private CtblTextLine _Line;
        private string _sTitle = "";
        /// <summary>
        /// When true, btUpdate only leaves the edited text in sRetVal and skips InsUpd and
        /// replication.
        /// </summary>
        private bool _bRetValOnly;
        
        public LargeText( EZMisc.CInfoToken a_Token , CMdb a_mdb , short a_iItemId , EldeTro.etblTextRefType_t a_tblTextRefType , int a_iRefId )
        {
      InitializeComponent();
      _Token = a_Token;
      _mdb = a_mdb;
      if (_Token.eAppMode == EldeTro.AppMode.OnLine)
        _Service = new EZdb.CWebService( _Token );
      _DBInterface = new CDBInterface( _mdb , _Service );
      _Line = new CtblTextLine( _DBInterface );
      _Line.iItemId = a_iItemId;
      _Line.iItemId = a_iItemId;
      _Line.etblTextRefType = a_tblTextRefType;
      _Line.iRefId = a_iRefId;
        }
        public string sTitle { set { _sTitle = value; } }
        public bool bRetValOnly { set { _bRetValOnly = value; } }
        public string sRetVal { get { return ( _Line.sText ); } }

        private void LargeText_ResizeEnd( object sender , EventArgs e )
        {
      // Stored as "width,height,left,top", the index order that Load reads back.
      _mdb.SetParam( this.Name + "Size" , this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString() );
        }

        private void LargeText_Load( object sender , EventArgs e )
        {
      webBrowser1.ObjectForScripting = this;
      this.Text = _mdb.Translate( this.Name , _Token.eLang );
      // A missing or malformed saved value throws and is ignored, so the form keeps the designer
      // size; values assigned before the failure stay applied.
      try
      {
        string[] sSize = _mdb.GetParam( this.Name + "Size" ).Split( Convert.ToChar( "," ) );
        this.Height = Convert.ToInt32( sSize[ 1 ] );
        this.Width = Convert.ToInt32( sSize[ 0 ] );
        this.Left = Convert.ToInt32( sSize[ 2 ] );
        this.Top = Convert.ToInt32( sSize[ 3 ] );
        if ( _mdb.GetParam( this.Name + "_WindowState" ) == "Maximized" )
          WindowState = FormWindowState.Maximized;
      }
      catch { }
      string sHTML;
      sHTML = CWasMisc.InnerHTML( "LargeText.htm" , _mdb , _Token , _Token.eLang );
      sHTML = sHTML.Replace( "Css\\" , _Token.sCssDir );
      sHTML = sHTML.Replace( "Default.css" , _Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css" );
      sHTML = sHTML.Replace( "Images\\" , _Token.sImagesDir );
      sHTML = sHTML.Replace( "Images/" , _Token.sImagesDir );
      // With ObjectForScripting set to this form, a page handler such as bt_Click('btUpdate') now
      // reaches the public bt_Click below.
      sHTML = sHTML.Replace( "bt_Click" , "window.external.bt_Click" );
      sHTML = sHTML.Replace( "ddl_Change(this.id)" , "window.external.ddl_Change(this.id)" );
      webBrowser1.DocumentText = sHTML;
      webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler( webBrowser1_DocumentCompleted );
        }

        private void webBrowser1_DocumentCompleted( object sender , WebBrowserDocumentCompletedEventArgs e )
        {
      webBrowser1.Document.GetElementById( "sTitle" ).InnerHtml = this.Text;
      // The text is loaded only after the page exists, so tbsText is there to receive it; a null
      // text leaves the template value.
      _Line.LoadFromDB();
      if ( _Line.sText != null )
         webBrowser1.Document.GetElementById( "tbsText" ).SetAttribute( "value" , _Line.sText );
      webBrowser1.Document.GetElementById( "tbsText" ).Focus();
        }

        public void bt_Click( string sId ) 
        {
      HtmlElement elem;
      // Ids split on ';' first and fall back to '_', so "btUpdate;1" and "btUpdate_1" both match
      // on "btUpdate".
      string[] sIdx = sId.Split( Convert.ToChar( ";" ) );
      if ( sIdx.Length == 1 )
        sIdx = sId.Split( Convert.ToChar( "_" ) );
      switch ( sIdx[ 0 ] )
      {
        case "btCancel":
          DialogResult = DialogResult.Cancel;
          return;
        case "btUpdate":
          {
            Cursor = Cursors.WaitCursor;
            elem = webBrowser1.Document.GetElementById( "tbsText" );
            // The comparison is made before trimming, so a value that differs only in outer spaces
            // is still saved; unchanged text skips saving but still closes with OK.
            if ( elem.GetAttribute( "value" ).Replace( "'" , "''" ).Replace( "''" , "'" ) != _Line.sText )
            {
              _Line.sText = elem.GetAttribute( "value" ).Replace( "'" , "''" ).Replace( "''" , "'" );
              _Line.sText = _Line.sText.Trim();
              if ( ! _bRetValOnly )
              {
                _Line.InsUpd();
                if (_Token.eAppMode == AppMode.OnLine )
                  CDoRepl.ReplOnDiferentThread( _Token );
              }
            }
            Cursor = Cursors.Default;
            DialogResult = DialogResult.OK;
            break;
          }
      }
        }
    }
}
