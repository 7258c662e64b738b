/*
 * Shows a reservation search dialog built from an HTML page in a WebBrowser. The form is set as
 * the page's scripting object, so the page's buttons call the public bt_Click. Callers set the
 * label and show flags before the form loads, and DocumentCompleted then shows the matching page
 * sections. The method bt_Click stores the typed value, an order id and a search-kind code, then
 * closes with OK. Callers read these back through iRetVal, sRetVal and iFindByEntity. The window's
 * size and position are saved and restored through _mdb parameters named after the form.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using EZdb;
using EldeTro;
using EZMisc;
using CalvoNix;

namespace GarbeZa.Forms
{
	/// <summary>
	/// Summary description for FindRes.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand,Name="FullTrust")]
	public class FindRes : System.Windows.Forms.Form
	{
		private CInfoToken _Token;
		private CMdb _mdb;
		/// <summary>
		/// Holds two things: the label text set by the caller, then the value typed into the search
		/// box after a find. sRetVal returns whatever it holds last.
		/// </summary>
		private String _sText = "";
		private String _sText2 = "";
		private int _iOrderId;
		/// <summary>
		/// Set by each find button to a code telling the caller which search was chosen; the client
		/// button leaves it unchanged.
		/// </summary>
		private short _iFindByEntity;
		private bool _bShowFindByOrder = true;
		private bool _bShowFindByForignOrder;
		private bool _bShowFindByCoupon;
		private bool _bShowByClient;
		private bool _bShowBydtStart;
		private bool _bShowByPrice;
		private System.Windows.Forms.WebBrowser webBrowser1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		public FindRes(CInfoToken a_Token, CMdb a_mdb)
		{
			InitializeComponent();
			_Token = a_Token;
			_mdb = a_mdb;
		}
		#region Public Properties
		public String sText { set { _sText = value; } }
		public String sText2 { set { _sText2 = value; } }
		public bool bShowFindByOrder { set { _bShowFindByOrder = value; } }
		public bool bShowFindByForignOrder { set { _bShowFindByForignOrder = value; } }
		public bool bShowFindByCoupon { set { _bShowFindByCoupon = value; } }
		public bool bShowByClient { set { _bShowByClient = value; } }
		public bool bShowByPrice { set { _bShowByPrice = value; } }
		public bool bShowBydtStart { set { _bShowBydtStart = value; } }
		#endregion

		//*************************************************************************
		private void FindRes_Load(object sender, System.EventArgs e)
		{
			// Must be set before the page loads so window.external calls reach this form.
			webBrowser1.ObjectForScripting = this;
			try
			{
				String sHTML = CWasMisc.InnerHTML("FindReservation.htm", _mdb, _Token, _Token.eLang);
				sHTML = sHTML.Replace("Images", _Token.sImagesDir);
				// Rewrites the page's bt_Click handlers so they call this form's public bt_Click
				// through window.external.
				sHTML = sHTML.Replace("bt_Click(", "window.external.bt_Click(");
				sHTML = sHTML.Replace("Css\\", _Token.sCssDir);
				// Hebrew uses Hotel.css and any other language uses Hotel_<iLang>.css, e.g.
				// iLang 3 gives Hotel_3.css.
				sHTML = sHTML.Replace("Default.css", ((_Token.eLang == eLang_t.Heb) ? "Hotel.css" : ("Hotel_" + _Token.iLang + ".css")));//v8.0
				webBrowser1.DocumentText = sHTML;
				// Any failure while building the page is logged, and the form still opens without
				// page content.
				webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
			}
			catch (Exception RI)
			{
				CLogger.LogErr("StatRpts.Load", RI);
			}
			try
			{
				// The saved value is "width,height,left,top". A missing or malformed value is
				// swallowed, so the designer size stays.
				String[] size = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
				this.Height = Convert.ToInt32(size[1]);
				if (this.Height < 254)
					this.Height = 254;
				this.Width = Convert.ToInt32(size[0]);
				if (this.Width < 500)
					this.Width = 500;
				this.Left = Convert.ToInt32(size[2]);
				this.Top = Convert.ToInt32(size[3]);
				// Writes the clamped values back, so "400,200,10,20" is saved as "500,254,10,20".
				FindRes_ResizeEnd(this, e);
			}
			catch { }
			this.Text = _mdb.Translate(this.Text,_Token.eLang);
		}
		//*************************************************************************
		private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			System.Windows.Forms.HtmlDocument doc = webBrowser1.Document;
			// The order section is the only one shown or hidden explicitly. Other sections are
			// only shown when their flag is true, and otherwise keep the page's own default.
			doc.InvokeScript((_bShowFindByOrder ? "Show" : "Hide"), new string[] { "divByOrder" });

			if (_bShowFindByForignOrder)
			{
				doc.InvokeScript("Show", new string[] { "divByForignOrder" });
			}
			if (_bShowFindByCoupon)
			{
				doc.InvokeScript("Show", new string[] { "divByCoupon" });
			}
			if (_bShowByClient)
			{
				doc.InvokeScript("Show", new string[] { "divByClient" });
			}
			if (_bShowByPrice)
			{
				doc.InvokeScript("Show", new string[] { "divByPrice" });
			}
            if (_bShowBydtStart)
            {
                doc.InvokeScript("Show", new string[] { "divBydtStart" });
            }
            // The label elements are looked up only when there is text to put in them.
            if (_sText.Length > 0)
			{
				HtmlElement lblSpan = webBrowser1.Document.GetElementById("lbl");
				lblSpan.InnerHtml = _sText;
			}
			if (_sText2.Length > 0)
			{
				HtmlElement lblSpan = webBrowser1.Document.GetElementById("lbl2");
				lblSpan.InnerHtml = _sText2;
			}
			HtmlElement txb = webBrowser1.Document.GetElementById("tbFind");
			// Focus failures are ignored, so the dialog still opens if the box cannot take focus.
			try
			{
				txb.Focus();
			}
			catch { }
		
		}
		//*************************************************************************
		private void FindRes_ResizeEnd(object sender, System.EventArgs e)
		{
			// Called on every resize end and once from Load; stores the current bounds under the
			// form's name.
			_mdb.SetParam(this.Name + "Size", this.Width + "," + this.Height + "," + this.Left + "," + this.Top);
		}
		public int iRetVal { get { return _iOrderId; } }
		public String sRetVal { get { return _sText; } }
		public short iFindByEntity { get { return _iFindByEntity; } }
		/// <summary>
		/// Called from page script with the id of the clicked element. Every find branch sets
		/// DialogResult to OK, which closes the dialog once the call returns.
		/// </summary>
		public void bt_Click(string sId)
		{
				switch (sId)
				{
					case "btFind":
						HtmlElement div = webBrowser1.Document.GetElementById("tbFind");
						try
						{
							// A non-numeric entry leaves _iOrderId at its previous value, which
							// starts at 0. The raw text is still kept in _sText below.
							_iOrderId = Convert.ToInt32(div.GetAttribute("value"));
						}
						catch { }
						try
						{
							_sText = div.GetAttribute("value");
						}
						catch { }
						_iFindByEntity = 0;
						DialogResult = DialogResult.OK;
						break;
					case "btFindByForignOrder":
						div = webBrowser1.Document.GetElementById("tbFindByForignOrder");
						try
						{
							_sText = div.GetAttribute("value");
						}
						catch { }
						_iFindByEntity = 9;
						DialogResult = DialogResult.OK;
						break;
					case "btFindByCoupon":
						div = webBrowser1.Document.GetElementById("tbFindByCoupon");
						try
						{
							_sText = div.GetAttribute("value");
						}
						catch { }
						_iFindByEntity = 7;
						DialogResult = DialogResult.OK;
						break;
					case "btFindByPrice":
						div = webBrowser1.Document.GetElementById("tbFindByPrice");
						try
						{
							_sText = div.GetAttribute("value");
						}
						catch { }
						_iFindByEntity = 8;
						DialogResult = DialogResult.OK;
						break;
					case "btFindBydtStart":
                        // No page field is read here; the caller gets the literal "dtStart" back
                        // as sRetVal.
                        try
                        {
                            _sText = "dtStart";
                        }
                        catch { }
                        _iFindByEntity = 10;
                        DialogResult = DialogResult.OK;
                        break;
                    case "btFindByClient":
					case "tbFindByClient":
						int iClientId = 0;
						String sFindWord = "";
						frmList frmListF = new frmList(_Token,_mdb);
						frmListF.Title = _mdb.Translate("ClientsList", _Token.eLang);
						frmListF.sXslPath = XslFactory.XmlXslPath(_Token,_mdb, _Token.eLang, "List.xsl");
						// Find By Client like, added iItemId
						String sSQL = _mdb.SQLQuery("ClientList_Like");
						// The query is limited to the parent item, and only the text before the
						// first "~" is used.
						sSQL = sSQL.Replace("@iItemId", _Token.Item.iParentItemId + "");
						sSQL = sSQL.Split(Convert.ToChar("~"))[0];
						iClientId = 0;

						frmListF.sSQL = sSQL;
						frmListF.sFindWord = sFindWord;
						frmListF.ShowDialog();

						if (frmListF.DialogResult == DialogResult.OK)
						{
							try
							{
								iClientId = Convert.ToInt32(frmListF.sRetVal);
							}
							catch
							{
								iClientId = 0;
							}
						}
						// An id of 0 means the list was cancelled or returned a non-numeric value;
						// in that case no report opens and the dialog stays open.
						if (iClientId > 0)
						{
							DialogResult = DialogResult.OK;

							String sRptTitle = "RptOrders";
							String sRptTitleView = _mdb.Translate("RptOrders", _Token.eLang);
							// The first flag is true for head office, or for a head-office station
							// whose item is a slave, because && binds tighter than ||.
							String sXML = _mdb.xmlOrdersRpt((_Token.bHeadOffice || _Token.bHeadOfficeStation && _Token.Item.bSlave), _Token.iItemId, _Token.iItemBranchId, sRptTitle, sRptTitleView, iClientId, eOrderLineType_t.Reservation);
							// Head-office stations get an extra flag element inside the report XML
							// root.
							if (_Token.bHeadOfficeStation)
								sXML = sXML.Replace("<NewDataSet>", "<NewDataSet><bHeadOffice>1</bHeadOffice>");

							frmSimpleHtml FF = new frmSimpleHtml(_Token);
							FF.sTitle = _mdb.Translate(sRptTitle,_Token.eLang); ;
							FF.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, sRptTitle + ".xsl");
							FF.sXML = sXML;
							FF.LoadHtml(500, 360, _mdb);
							FF.ShowDialog();

						}
						break;
				}

		}
		//clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer components only when called explicitly.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindRes));
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser1
			// 
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Location = new System.Drawing.Point(0, 0);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.ScrollBarsEnabled = false;
			this.webBrowser1.Size = new System.Drawing.Size(301, 166);
			this.webBrowser1.TabIndex = 0;
			// 
			// FindRes
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(301, 166);
			this.Controls.Add(this.webBrowser1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindRes";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Text = "FindReservation";
			this.Load += new System.EventHandler(this.FindRes_Load);
			this.ResizeEnd += new System.EventHandler(this.FindRes_ResizeEnd);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
