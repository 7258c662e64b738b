/*
 * Windows form that shows a card payment page in a browser control whose script object is the form
 * itself. On load it restores its saved size and position, loads the EzEmvCredit.htm template for
 * the token's language and rewrites its image, stylesheet and OnChange references. When the
 * document has loaded, it shows the terminal, the amount rounded to two decimals and the currency,
 * adds focus styling to the first-payment field and applies the payment-type rules. Later changes
 * to the payment-type list come back through the public OnChange. Page elements are looked up by
 * id on each access, so the setters need a loaded document.
 */
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using GarbeZa.MyClasses;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GarbeZa.Forms {
  /// <summary>
  /// ComVisible lets the page call the public OnChange through window.external, since the form is
  /// the browser's ObjectForScripting.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(true)]
  [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
  public class EzEmvCredit : Form {
    #region objects
    private readonly CMdb _Mdb;
    private readonly CInfoToken _Token;
    private readonly double _Amount;
    private readonly string _Currency;

    /// <summary>
    /// Last first-payment amount written through FirstPayment; null means the field was cleared.
    /// </summary>
    private double? _First;

    private IContainer components = null;
    private WebBrowser webBrowser1;
    #endregion
    #region constructors
    public EzEmvCredit(CMdb Mdb, CInfoToken Token, double Amount, string Currency) {
      InitializeComponent();
      // Set before any document is loaded, so page scripts can call window.external from the
      // start.
      webBrowser1.ObjectForScripting = this;
      _Mdb = Mdb;
      _Token = Token;
      _Amount = Amount;
      _Currency = Currency;
    }
    #endregion
    #region events
    private void OnLoad(object sender, EventArgs e) {
      #region size
      try {
        // The "<Name>Size" parameter is stored as "width,height,left,top" by OnResizeEnd, e.g.
        // "556,600,100,50". A missing or malformed value throws and leaves the designer size.
        string[] splits = _Mdb.GetParam(Name + "Size").Split(Convert.ToChar(","));
        Height = Convert.ToInt32(splits[1]);
        Width = Convert.ToInt32(splits[0]);
        Left = Convert.ToInt32(splits[2]);
        Top = Convert.ToInt32(splits[3]);
      } catch {
      }
      #endregion
      #region misc
      // Only non-Hebrew languages switch right-to-left layout off.
      if (_Token.eLang != eLang_t.Heb) {
        RightToLeft = System.Windows.Forms.RightToLeft.No;
      }
      #endregion
      // The window title is a fixed Hebrew string whatever the language.
      Text = "סליקת כרטיס אשראי מאובטחת";

      string Html =CWasMisc.InnerHTML("EzEmvCredit.htm", _Mdb, _Token, _Token.eLang);

      Html = Html.Replace("Images/", _Token.sImagesDir);
      Html = Html.Replace("Css\\", _Token.sCssDir);
      // Hebrew uses Hotel.css and other languages Hotel_<iLang>.css, e.g. iLang 2 gives
      // Hotel_2.css.
      Html = Html.Replace("Default.css", _Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
			// Routes the page's change handlers to this form's OnChange.
			Html = Html.Replace("OnChange(this.id)", "window.external.OnChange(this.id)");

      webBrowser1.DocumentText = Html;

    }
    private void OnResizeEnd(object sender, EventArgs e) {
      try {
        // ResizeEnd also fires when a move ends, so both size and position are saved as
        // "width,height,left,top".
        _Mdb.SetParam(Name + "Size", Width.ToString() + "," + Height.ToString() + "," + Left.ToString() + "," + Top.ToString());
      } catch {
      }
    }
    private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
      try {
        // Runs once the page exists, since every setter below finds its element by id; any failure
        // stops the rest of this setup.
        Terminal = TerminalId;
        Amount = Round(_Amount).ToString();
        Currency = _Currency;
        webBrowser1.Document.GetElementById("cFirstAmount").Click += OnClick;
        webBrowser1.Document.GetElementById("cFirstAmount").LostFocus += OnLostFocus;

        SetPayments();
      } catch (Exception) {
      }
    }
    #endregion
    #region properties
    private string Terminal {
      set { webBrowser1.Document.GetElementById("lblTermId").InnerHtml = value; }
    }
    /// <summary>
    /// Asks CCreditCard for the terminal name using the stored terminal id and password parameters
    /// and returns "id - name". An empty name or any exception gives a fixed Hebrew fallback label
    /// instead.
    /// </summary>
    private string TerminalId {
      get {
        try {
          CCreditCard CreditCard = new CCreditCard();
          string sTerminalName = CreditCard.TerminalName(_Mdb.GetParam(_Token.iItemId, "sEZCredit_TermId"), _Mdb.GetParam(_Token.iItemId, "sEZCredit_TermPwd"));

          if (string.IsNullOrEmpty(sTerminalName))
            throw new Exception();

          return string.Format("{0} - {1}", _Mdb.GetParam(_Token.iItemId, "sEZCredit_TermId"), sTerminalName);
        } catch {
          return string.Format("{0} {1}", "שרת סליקה לא זמין", "(סיסמה)");
        }
      }
    }
    private string Amount {
      set { webBrowser1.Document.GetElementById("cAmount").InnerHtml = value; }
    }
    #endregion
    #region events
    public void OnChange(string sender) {
      if (sender == "ddliPaymentType")
        SetPayments();
    }
    #endregion
    #region division
    /// <summary>
    /// Only payment type 0 changes anything: it passes false to both enable setters and clears the
    /// first-payment field. Types 1, 2 and others leave the fields as they are.
    /// </summary>
    private void SetPayments() {
      switch (PayType) {
        case 0: EnablePayments = false; FirstPayment = null; EnableFirstPayment = false; break;
        case 1: break;
        case 2: break;
        default: break;
      }
    }
    #endregion
    #region properties
    private int PayType {
      get { return Convert.ToInt32(webBrowser1.Document.GetElementById("ddliPaymentType").GetAttribute("value")); }
    }
    private int Payments {
      set { webBrowser1.Document.GetElementById("ddliPayments").SetAttribute("value", value.ToString()); }
    }
    private bool EnablePayments {
      set {
        if (value)
          webBrowser1.Document.GetElementById("ddliPayments").SetAttribute("disabled", "disabled");
        else
          webBrowser1.Document.GetElementById("ddliPayments").SetAttribute("disabled", string.Empty);
      }
    }
    #endregion
    #region events
    /// <summary>
    /// Clicking the first-payment field appends a white background; since the rule is appended, it
    /// overrides earlier ones.
    /// </summary>
    private void OnClick(object sender, HtmlElementEventArgs e) {
      try {
        HtmlElement el = (HtmlElement)sender;
        if (el.Id == "cFirstAmount") {
          el.Style += ";background:white;";
        }
      } catch {
      }
    }
    /// <summary>
    /// Leaving the field appends a grey background, undoing the click styling.
    /// </summary>
    private void OnLostFocus(object sender, HtmlElementEventArgs e) {
      try {
        HtmlElement el = (HtmlElement)sender;
        if (el.Id == "cFirstAmount") {
          el.Style += ";background:#F2F2F2;";
        }
      } catch {
      }
    }
    #endregion
    #region properties
    private string Currency {
      set { webBrowser1.Document.GetElementById("lblCurrency").InnerHtml = value; }
    }
    #endregion
    #region division
    private double Round(double Amount) {
      // Math.Round with two digits uses the default round-half-to-even rule; e.g. 12.3456 becomes
      // 12.35.
      return Math.Round(Amount, 2);
    }
    #endregion
    #region properties
    /// <summary>
    /// Stores the amount and shows it with its default ToString; null empties the field.
    /// </summary>
    private double? FirstPayment {
      set {
        _First = value;
        if (!_First.HasValue) {
          webBrowser1.Document.GetElementById("cFirstAmount").InnerHtml = string.Empty;
        } else {
          webBrowser1.Document.GetElementById("cFirstAmount").InnerHtml = _First.Value.ToString();
        }
      }
    }
    private bool EnableFirstPayment {
      set {
        if (value)
          webBrowser1.Document.GetElementById("cFirstAmount").SetAttribute("disabled", "disabled");
        else
          webBrowser1.Document.GetElementById("cFirstAmount").SetAttribute("disabled", string.Empty);
      }
    }
    #endregion
    #region designer
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Besides the browser layout, this wires DocumentCompleted, Load and ResizeEnd to the handlers
    /// that set up the page and save the window size.
    /// </summary>
    private void InitializeComponent() {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(EzEmvCredit));
      webBrowser1 = new WebBrowser();
      SuspendLayout();
      //
      // webBrowser1
      //
      webBrowser1.Dock = DockStyle.Fill;
      webBrowser1.Location = new Point(0, 0);
      webBrowser1.MinimumSize = new Size(20, 20);
      webBrowser1.Name = "webBrowser1";
      webBrowser1.Size = new Size(556, 600);
      webBrowser1.TabIndex = 0;
      webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(OnDocumentCompleted);
      //
      // EzEmvCredit
      //
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(556, 600);
      Controls.Add(webBrowser1);
      Icon = (Icon)resources.GetObject("$this.Icon");
      MaximizeBox = false;
      Name = "EzEmvCredit";
      Text = "EzEmvCredit";
      Load += new EventHandler(OnLoad);
      ResizeEnd += new EventHandler(OnResizeEnd);
      ResumeLayout(false);
    }
    #endregion
  }
}
