/*
 * Runs a touch-screen number-entry dialog whose keypad is an HTML page hosted in a WebBrowser. The
 * page's button and key handlers are rewritten to call back into this form's public bt_Click and
 * On_KeyDown through window.external. The value being typed always lives in the page element
 * "tbsValue", and iResult and dResult read it back after the dialog closes. In Calculator mode,
 * _cCurrValue, _eLastOperation and _bEndOfValue carry a running total between operator presses.
 * The window's size and position are saved through _mdb on every resize and restored on load, and
 * the initial amounts must be set before the form loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EZdb;
using EZMisc;
using EldeTro;
using CalvoNix;
using System.Security.Permissions;

namespace GarbeZa.Forms {
   /// <summary>
   /// ComVisible is required because the form itself is assigned as the browser's
   /// ObjectForScripting.
   /// </summary>
   [ComVisible(true)]
   [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
   public class DlgTouchScreenDigits: Form {
      private CInfoToken _Token;
      private CMdb _mdb;
      private eDlgDigits_t _eDlgDigits;
      private decimal _cInitAmount;
      private int _iInitAmount;
      /// <summary>
      /// Running calculator total, updated each time an operator or equals is applied.
      /// </summary>
      private decimal _cCurrValue;
      /// <summary>
      /// Operator waiting for its right-hand operand; NotSet means the next operator starts a new
      /// chain from the displayed value.
      /// </summary>
      private eMathOperation_t _eLastOperation;
      /// <summary>
      /// Set after an operator is applied, so the next digit replaces the shown result instead of
      /// appending to it.
      /// </summary>
      private bool _bEndOfValue;
      private IContainer components;
      private WebBrowser webBrowser1;

      public DlgTouchScreenDigits( CInfoToken a_Token, CMdb a_mdb, eDlgDigits_t a_eDlgDigits ) {
         InitializeComponent();
         _Token = a_Token;
         _mdb = a_mdb;
         _eDlgDigits = a_eDlgDigits;
      }

      /// <summary>
      /// Written into the field only on DocumentCompleted, and only when greater than zero.
      /// </summary>
      public decimal cInitAmount { set { _cInitAmount = value; } }
      public int iInitAmount { set { _iInitAmount = value; } }

      public int iResult {
         get {
            HtmlElement hDec = webBrowser1.Document.GetElementById("tbsValue");
            int iVal = 0;
            try {
               // Goes through decimal so a typed fraction is accepted and rounded, with ties to
               // the even integer (12.5 gives 12); empty or unparsable text yields 0.
               iVal = Convert.ToInt32( Convert.ToDecimal( hDec.GetAttribute("value") )) ;
            }
            catch { }

            return iVal;
         }
      }

      public decimal dResult {
         get {
            HtmlElement hDec = webBrowser1.Document.GetElementById("tbsValue");
            decimal dVal = 0;
            try {
               dVal = Convert.ToDecimal(hDec.GetAttribute("value"));
            }
            catch { }

            return dVal;
         }
      }


      private void DlgTouchScreenDigits_ResizeEnd( object sender, EventArgs e ) {
         // Stored as "width,height,left,top", the same order the Load handler splits it back in.
         _mdb.SetParam(Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
      }

      private void DlgTouchScreenDigits_Load( object sender, EventArgs e ) {
          webBrowser1.ObjectForScripting = this;
          string sHtmlText = CWasMisc.InnerHTML( "CashRegister_DlgDidits.htm", _mdb, _Token, _Token.eLang );
          sHtmlText = sHtmlText.Replace("Images", _Token.sImagesDir);
          // These rewrites route the page's handlers to this form, so bt_Click and On_KeyDown must
          // stay public.
          sHtmlText = sHtmlText.Replace("bt_Click(", "window.external.bt_Click(");
          sHtmlText = sHtmlText.Replace("On_KeyDown(", "window.external.On_KeyDown(");
          sHtmlText = sHtmlText.Replace("Css\\", _Token.sCssDir);
          // Hebrew uses Hotel.css; any other language uses Hotel_<iLang>.css.
          sHtmlText = sHtmlText.Replace("Default.css", (_Token.eLang == eLang_t.Heb) ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
          webBrowser1.DocumentText = sHtmlText;
          // Setting DocumentText loads the page later, so element access waits for this event.
          webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);

         // set window size to last one
         try {
            // Index 0 is width, 1 height, 2 left, 3 top; a missing or malformed parameter falls
            // into the catch and keeps the designer size.
            string[] sSize = _mdb.GetParam(Name + "Size").Split(Convert.ToChar(","));
            Height = Convert.ToInt32(sSize[1]);
            Width = Convert.ToInt32(sSize[0]);
            Left = Convert.ToInt32(sSize[2]);
            Top = Convert.ToInt32(sSize[3]);
            // Re-saves the restored geometry under the same key.
            DlgTouchScreenDigits_ResizeEnd(this, e);
         }
         catch
         { }

         Text = _mdb.Translate(Text, _Token.eLang);
      }

      private void webBrowser1_DocumentCompleted( object sender, WebBrowserDocumentCompletedEventArgs e ) {
         HtmlElement hdecimalValue = webBrowser1.Document.GetElementById( "tbsValue" );

         // Decimal amounts are shown with two decimals, so 12.5 appears as "12.50"; bt_Click
         // compares against this same text.
         if ( _eDlgDigits == eDlgDigits_t.Decimal && _cInitAmount > 0M )
            hdecimalValue.SetAttribute( "value", _cInitAmount.ToString("N2") );
         else if ( _eDlgDigits == eDlgDigits_t.Integer && _iInitAmount > 0 )
            hdecimalValue.SetAttribute( "value", _iInitAmount.ToString() );

         if ( _eDlgDigits == eDlgDigits_t.Calculator ) {
            // Calculator mode reveals two extra keypad rows by calling the page's Show script with
            // each row's id.
            hdecimalValue = webBrowser1.Document.GetElementById( "trCalculator;0" );
            webBrowser1.Document.InvokeScript( "Show", new[] { hdecimalValue.Id } );
            hdecimalValue = webBrowser1.Document.GetElementById( "trCalculator;1" );
            webBrowser1.Document.InvokeScript( "Show", new[] { hdecimalValue.Id } );
         }
      }
      public void On_KeyDown( string sId, string keyCode ) {
         int iKeyCode = Convert.ToInt32( keyCode );
         HtmlElement hValue = webBrowser1.Document.GetElementById( sId );
         if ( sId == "tbsValue" ) {
            string sValue = hValue.GetAttribute( "value" );
            // Code 13 evaluates in Calculator mode and confirms the dialog otherwise; 27 clears
            // the field, and 189 is accepted as minus alongside 109.
            if ( iKeyCode == 13 )
               if ( _eDlgDigits == eDlgDigits_t.Calculator )
                  bt_Click("btEqual");
               else
               bt_Click( "btOK" );
            else if ( iKeyCode >= 96 && iKeyCode <= 105 || (iKeyCode == 110)) {
            }
            else if ( _eDlgDigits == eDlgDigits_t.Calculator && iKeyCode == 106)
               bt_Click("btMultiple");
            else if ( _eDlgDigits == eDlgDigits_t.Calculator && iKeyCode == 107 )
               bt_Click( "btPlus" );
            else if ( _eDlgDigits == eDlgDigits_t.Calculator && (iKeyCode == 109 || iKeyCode == 189 ) )
               bt_Click( "btMinus" );
            else if ( _eDlgDigits == eDlgDigits_t.Calculator && iKeyCode == 111 )
               bt_Click( "btDevide" );
            else if ( _eDlgDigits == eDlgDigits_t.Calculator && iKeyCode == 187)
               bt_Click("btEqual");
            else if ( iKeyCode == 27 )
               bt_Click( "btClear" );

            // Compared against the character codes of '0' to '9' (48 to 57); after an operator,
            // such a key empties the field first so the new operand starts fresh.
            if ( iKeyCode >= '0' && iKeyCode <= '9' && _eDlgDigits == eDlgDigits_t.Calculator && _bEndOfValue ) {
               hValue.SetAttribute( "value", "" );
               _bEndOfValue = false;
            }
         }
      }

      public void bt_Click( string sId ) {
         HtmlElement hDec;
         switch ( sId ) {
         case "btOK":
            DialogResult = DialogResult.OK;
            break;
         case "btCancel":
            DialogResult = DialogResult.Cancel;
            break;
         case "btClear":
            hDec = webBrowser1.Document.GetElementById( "tbsValue" );
            hDec.SetAttribute( "value", "" );
            webBrowser1.Document.GetElementById("tbsValue").Focus();
            if ( _eDlgDigits == eDlgDigits_t.Calculator ) {
               _eLastOperation = eMathOperation_t.NotSet;
               _bEndOfValue = false;
            }
            break;
         case "btDecimalPoint":
            hDec = webBrowser1.Document.GetElementById( "tbsValue" );
            string sValue = hDec.GetAttribute( "value" );
            // Adds a point only when none is present, so "12." stays "12.".
            if ( sValue.IndexOf( "." ) == -1 )
               hDec.SetAttribute("value", sValue + "." );
            webBrowser1.Document.GetElementById("tbsValue").Focus();
            break;
         case "bt_0":
         case "bt_1":
         case "bt_2":
         case "bt_3":
         case "bt_4":
         case "bt_5":
         case "bt_6":
         case "bt_7":
         case "bt_8":
         case "bt_9":
            // "bt_7" splits into "bt" and "7", and the second part is the digit appended.
            string[] sNumber = sId.Split(Convert.ToChar("_"));
            hDec = webBrowser1.Document.GetElementById( "tbsValue" );
            string sCurrVal = hDec.GetAttribute("value");
            if ( sCurrVal == "0" )
               sCurrVal = "";

            // A pre-filled amount is replaced by the first digit rather than extended: "12.50"
            // followed by 3 gives "3".
            if (sCurrVal == _iInitAmount.ToString() || sCurrVal == _cInitAmount.ToString("N2"))
               sCurrVal = "";

            if ( _eDlgDigits == eDlgDigits_t.Calculator && _bEndOfValue ) {
               sCurrVal = "";
               _bEndOfValue = false;
            }
            hDec.SetAttribute("value", sCurrVal + sNumber[1] );
            webBrowser1.Document.GetElementById("tbsValue").Focus();
            break;
         case "btPlus":
            CalculatorCalc( eMathOperation_t.Plus );
            break;
         case "btMinus":
            CalculatorCalc( eMathOperation_t.minus );
            break;
         case "btMultiple":
            CalculatorCalc( eMathOperation_t.Multiple );
            break;
         case "btDevide":
            CalculatorCalc( eMathOperation_t.Devide );
            break;
         case "btEqual":
            CalculatorCalc( eMathOperation_t.Equal );
            break;
         }
      }

      private void CalculatorCalc( eMathOperation_t a_eMathOperation ) {
         HtmlElement hDec = webBrowser1.Document.GetElementById( "tbsValue" );
         decimal cDec = 0;
         try {
            // An empty or unparsable field counts as 0.
            cDec = Convert.ToDecimal(hDec.GetAttribute("value"));
         }
         catch
         { }
         // Applies the pending operator, not the one just pressed. With 5, +, 3, =: the plus
         // stores 5 because nothing is pending. The equals then adds 3 and shows 8.
         switch ( _eLastOperation ) {
         case eMathOperation_t.NotSet:
            _cCurrValue = cDec;
            _bEndOfValue = true;
            break;
         case eMathOperation_t.Plus:
            _cCurrValue += cDec;
            hDec.SetAttribute("value", _cCurrValue.ToString());
            _bEndOfValue = true;
            break;
         case eMathOperation_t.minus:
            _cCurrValue -= cDec;
            hDec.SetAttribute("value", _cCurrValue.ToString());
            _bEndOfValue = true;
            break;
         case eMathOperation_t.Multiple:
            _cCurrValue *= cDec;
            hDec.SetAttribute("value", _cCurrValue.ToString());
            _bEndOfValue = true;
            break;
         case eMathOperation_t.Devide:
            // Dividing by zero leaves the total unchanged, and it is still redisplayed.
            if ( cDec != 0M )
               _cCurrValue /= cDec;
            hDec.SetAttribute("value", _cCurrValue.ToString());
            _bEndOfValue = true;
            break;
         }
         // Equals clears the pending operator, so a following operator takes the shown result as
         // its new starting value.
         _eLastOperation = a_eMathOperation == eMathOperation_t.Equal ? eMathOperation_t.NotSet : a_eMathOperation;
      }

      protected override void Dispose( bool disposing ) {
         // components is never assigned in InitializeComponent, so only base disposal runs unless
         // it is set elsewhere.
         if ( disposing && components != null ) {
            components.Dispose();
         }
         base.Dispose( disposing );
      }

      /// <summary>
      /// The browser fills the whole client area, and the Load and ResizeEnd handlers are wired
      /// here.
      /// </summary>
      private void InitializeComponent() {
         ComponentResourceManager resources = new ComponentResourceManager( typeof( DlgTouchScreenDigits ) );
         this.webBrowser1 = new WebBrowser();
         this.SuspendLayout();
         // 
         // webBrowser1
         // 
         this.webBrowser1.Dock = DockStyle.Fill;
         this.webBrowser1.Location = new Point( 0, 0 );
         this.webBrowser1.MinimumSize = new Size( 20, 20 );
         this.webBrowser1.Name = "webBrowser1";
         this.webBrowser1.Size = new Size( 369, 453 );
         this.webBrowser1.TabIndex = 0;
         // 
         // DlgTouchScreenDigits
         // 
         this.AutoScaleDimensions = new SizeF( 6F, 13F );
         this.AutoScaleMode = AutoScaleMode.Font;
         this.ClientSize = new Size( 369, 453 );
         this.Controls.Add( this.webBrowser1 );
         this.Icon = ( (Icon)( resources.GetObject( "$this.Icon" ) ) );
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "DlgTouchScreenDigits";
         this.Text = "DlgTouchScreenDigits";
         this.Load += new EventHandler( this.DlgTouchScreenDigits_Load );
         this.ResizeEnd += new EventHandler( this.DlgTouchScreenDigits_ResizeEnd );
         this.ResumeLayout( false );
      }
   }
}
