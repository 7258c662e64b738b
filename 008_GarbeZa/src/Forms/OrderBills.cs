/*
 * Lets the user edit the bill lines of one order item in an HTML page hosted in a WebBrowser, and
 * writes the edits back into the caller's list of COrderBillLine objects. The form is the page's
 * script object, and the page's handler calls are rewritten to window.external, so clicks on the
 * page arrive in bt_Click, OnClick and On_Activate. When the page has loaded, row 0 is kept as a
 * template and AddRow builds one row for each existing bill line, filling each bill-type list from
 * BillsTypes. Update walks the rows from index 0 until one is missing and changes the list entries
 * in place, flagging those that changed. The window's size and position are saved to and restored
 * from a database parameter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using EldeTro;

using EZdb;

using EZMisc;

using CalvoNix;

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'UnmanagedCode' is unsupported on: 'ios', 'maccatalyst', 'tvos'
namespace GarbeZa.Forms
{
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
	public partial class OrderBills : System.Windows.Forms.Form
	{
		private CMdb _mdb ;
		private EZMisc.CInfoToken _Token;
		/// <summary>
		/// Inner HTML of the page's first row, with every ";0" id suffix turned into ";x", so
		/// AddRow can stamp out a row for any index.
		/// </summary>
		private string _sRowInnerHtml;
		/// <summary>
		/// The caller's own list object, so lines added or changed by Update are seen by the caller
		/// after the dialog closes.
		/// </summary>
		private ArrayList _lstBills;
		/// <summary>
		/// Restricts the bill types offered in every row's list to those of this item.
		/// </summary>
		private short _iItemId;

		private System.Windows.Forms.WebBrowser webBrowser1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public OrderBills(short a_iItemId,EZMisc.CInfoToken a_Token,EZdb.CMdb a_mdb,ref ArrayList a_lstBills)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_iItemId = a_iItemId;

			_Token = a_Token;
			_mdb = a_mdb;
			_lstBills = a_lstBills;
			// The designer sets right-to-left layout, so only Hebrew keeps it; every other
			// language turns it off.
			if(_Token.eLang!=EldeTro.eLang_t.Heb)
			{
				this.RightToLeft = RightToLeft.No;
			}
			this.Text = _mdb.Translate(this.Text,_Token.eLang);
		}

		private void OrderBills_Load(object sender, System.EventArgs e)
		{
			// Exposes this form's public methods to page script as window.external, which the
			// rewritten handlers below depend on.
			webBrowser1.ObjectForScripting = this;
			string sBrowser;
			try
			{
				// The saved value is "width,height,left,top", as written by OrderBills_ResizeEnd.
				// If it is missing or malformed the catch keeps the designer size, but fields set
				// before the failing one stay changed.
				string[] sParams = _mdb.GetParam(Name + "Size").Split(Convert.ToChar(","));
				this.Height = Convert.ToInt32(sParams[1]);
				this.Width = Convert.ToInt32(sParams[0]);
				this.Left = Convert.ToInt32(sParams[2]);
				this.Top = Convert.ToInt32(sParams[3]);
			}
			catch {}

			switch(1)
			{
				case 1:
					sBrowser = CWasMisc.InnerHTML("OrderBills.htm",_mdb,_Token,_Token.eLang);
					// The page's handlers call bare functions, and each one is rerouted to this
					// form through window.external.
					sBrowser = sBrowser.Replace("bt_Click(this.id)","window.external.bt_Click(this.id)");

					sBrowser = sBrowser.Replace("OnClick(","window.external.OnClick(");
					sBrowser = sBrowser.Replace("On_Activate","window.external.On_Activate");
					sBrowser = sBrowser.Replace("Images/",_Token.sImagesDir);
					sBrowser = sBrowser.Replace(@"Css\",_Token.sCssDir);
					// Hebrew uses Hotel.css, and any other language uses a file numbered by the
					// language, such as Hotel_2.css for iLang 2.
					sBrowser = sBrowser.Replace("Default.css",_Token.eLang==EldeTro.eLang_t.Heb?"Hotel.css":"Hotel_"+ _Token.iLang+".css");
					webBrowser1.DocumentText = sBrowser;
					break;
			}

			webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
		}

		private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			// The page's row 0 is the pattern of every row: its ids end in ";0", kept as ";x" for AddRow.
			_sRowInnerHtml = webBrowser1.Document.GetElementById("tdRow;0").InnerHtml.Replace(";0", ";x");
			// One row per bill line of the order, then an empty row for a new one.
			for (int i = 0; i < _lstBills.Count; i++)
			{
				COrderBillLine OrderBillLine = (COrderBillLine)_lstBills[i];
				AddRow(i);
				HtmlElement obj = webBrowser1.Document.GetElementById("ddlBillType;" + i);
				// The value selects the bill type. The name keeps the line's original bill id, so
				// Update still finds this line if the user changes it back to Choose.
				obj.SetAttribute("value", OrderBillLine.iBillId.ToString());
				obj.SetAttribute("name", OrderBillLine.iBillId.ToString());
				// Runs the same handling as a user choice: for a nonzero bill it enables the
				// who-pays radios, checks option 0 and adds a spare row if none follows.
				OnClick("ddlBillType;" + i);
				// Checks the saved payer's radio after OnClick has defaulted the row to option 0.
				obj = webBrowser1.Document.GetElementById("rdWhoPays_" + OrderBillLine.iWhoPays + ";" + i);
				if (obj != null) { obj.SetAttribute("checked", "checked"); }
				if (OrderBillLine.iWhoPays == 2)
				{
					// This enables the amount box and also clears it, so the saved amount is
					// written only afterwards.
					OnClick("rdWhoPays_2;" + i);
					webBrowser1.Document.GetElementById("tbcAmount;" + i).SetAttribute("value", OrderBillLine.cAmount.ToString());
				}
			}
			if (_lstBills.Count == 0)
			{
				AddRow(0);
			}
		}

		private void AddRow(int i)
		{
			// The page's AddRow script creates the row's container, which is then filled from the
			// template. For row 3, ids such as "ddlBillType;x" become "ddlBillType;3".
			webBrowser1.Document.InvokeScript("AddRow",new string[]{i.ToString()});
			string sRowInnerHtml = _sRowInnerHtml.Replace(";x",";"+i.ToString());
			HtmlElement oRow = webBrowser1.Document.GetElementById("tdRow;"+i.ToString());
			oRow.InnerHtml = sRowInnerHtml;
			oRow = webBrowser1.Document.GetElementById("ddlBillType;"+i.ToString());

			// The first option, "Choose", has value 0, which OnClick and Update both treat as no
			// bill selected.
			webBrowser1.Document.InvokeScript("AddOption",new string[]{oRow.Id.ToString(),_mdb.Translate("Choose",_Token.eLang),"0"});
			string sSql = "select iBillId, sDesc from BillsTypes where iItemId = @iItemId order by iBillId";
			// The item id is inserted into the SQL text as a number.
			sSql = sSql.Replace("@iItemId", _iItemId.ToString());
			DataSet ds = _mdb.ds(sSql);
			for(int j=0;j<ds.Tables[0].Rows.Count;j++)
			{
				webBrowser1.Document.InvokeScript("AddOption",new string[]{oRow.Id.ToString(),ds.Tables[0].Rows[j]["sDesc"].ToString(),ds.Tables[0].Rows[j]["iBillId"].ToString()});
			}
		}

		public void bt_Click(string sId)
		{
			// Page ids have the form "name;row", so sIds[0] selects the action and sIds[1], when
			// present, is the row.
			string[] sIds = sId.Split(Convert.ToChar(";"));
			int iRow;
			HtmlElement obj;

			switch(sIds[0])
			{
				case "btCancel": 
					DialogResult = DialogResult.Cancel;
					break;
				case "btUpdate":
				{
					short iId;
					int iNewRowBillId;
					short iWhoPays;
					bool bUpdate;
					decimal dAmount;

					iId = 0;
					iNewRowBillId = 0;
					dAmount = 0;

					this.Cursor = Cursors.WaitCursor;
					bUpdate = true;

					obj = webBrowser1.Document.GetElementById("ddlBillType;"+0);
					int i = 0;
					// Rows are read in index order until "ddlBillType;i" does not exist, so row i
					// matches _lstBills[i] for the lines loaded at start.
					while(bUpdate && obj!=null)
					{
						iWhoPays = 0;
						dAmount = 0;

						obj = webBrowser1.Document.GetElementById("ddlBillType;"+i);
						iId = Convert.ToInt16(obj.GetAttribute("value"));
						if(obj.GetAttribute("name").Length>0)
						{
							iNewRowBillId = Convert.ToInt32(obj.GetAttribute("name"));
						}
						else
						{
							iNewRowBillId = 0;
						}

						// A row with no bill keeps payer 0 and amount 0.
						if(iId>0)
						{
							obj = webBrowser1.Document.GetElementById("rdWhoPays_0;"+i);
							if(obj!=null && Convert.ToBoolean(obj.GetAttribute("checked")))
							{
								iWhoPays = 0;
							}
							else
							{
								obj = webBrowser1.Document.GetElementById("rdWhoPays_1;"+i);
								if(Convert.ToBoolean(obj.GetAttribute("checked")))
								{
									iWhoPays = 1;
								}
								else
								{
									// If neither of the first two radios is checked, the third is
									// assumed. An amount that is empty, unparseable or 0 falls
									// back to payer 0; for example, "abc" leaves dAmount at 0 and
									// gives payer 0.
									iWhoPays = 2;
									obj = webBrowser1.Document.GetElementById("tbcAmount;"+i);
									try
									{
										dAmount = Convert.ToDecimal(obj.GetAttribute("value"));
									}
									catch {}
									if(dAmount==0){iWhoPays=0;}
								}
							}
						}

						if(bUpdate)
						{
							// A row counts when it has a bill now or had one at load. An existing
							// line cleared to Choose is stored with bill 0, and an empty row that
							// was never used is skipped.
							if(iNewRowBillId>0 || iId>0)
							{
								COrderBillLine OrderBillLine;
								if(i<_lstBills.Count)
								{
									OrderBillLine = (COrderBillLine)_lstBills[i];
								}
								else
								{
									// A row past the end of the loaded list is a new line and is
									// added to the caller's list.
									OrderBillLine = new COrderBillLine(_iItemId,_Token,_mdb);
									_lstBills.Add(OrderBillLine);
								}
								if(OrderBillLine.iBillId != iId)
								{
									OrderBillLine.iBillId = iId;
									// iChangeLevel 1 flags a line whose bill, payer or amount
									// differs from what was loaded.
									OrderBillLine.iChangeLevel = 1;
								}
								if(OrderBillLine.iWhoPays != iWhoPays)
								{
									OrderBillLine.iWhoPays = iWhoPays;
									OrderBillLine.iChangeLevel = 1;
								}
								if(OrderBillLine.cAmount != dAmount)
								{
									OrderBillLine.cAmount = dAmount;
									OrderBillLine.iChangeLevel = 1;
								}
							}
						}
						obj = webBrowser1.Document.GetElementById("ddlBillType;"+(i+1));
						i++;
					}
					this.Cursor = Cursors.Default;
					if(bUpdate==false){break;}

					DialogResult = DialogResult.OK;
					break;
				}
				case "btCalendar":
				{
					iRow = Convert.ToInt32(sIds[1]);
					EldeTro.CDateTime dt = new CDateTime();
					// The calendar opens only when the row's third notice-type radio is checked
					// and enabled.
					if(webBrowser1.Document.GetElementById("rdNoticeType_2;"+iRow).GetAttribute("checked")=="True"
						&& webBrowser1.Document.GetElementById("rdNoticeType_2;"+iRow).GetAttribute("disabled")=="False")
					{
						int iLeft;
						int iTop;
						try
						{
							string sParams = _mdb.GetParam("frmCalendar1Size");
							if(sParams==null || sParams == "")
							{
								// Without its own saved position, the calendar is placed near the
								// centre of the order window. For frmOrderSize "800,600,100,50"
								// and this form at 400 by 300, left is 100+200-85 = 215 and top is
								// 50+150-10 = 190.
								sParams = _mdb.GetParam("frmOrderSize");
								string[] p = sParams.Split(Convert.ToChar(","));
								iLeft = Convert.ToInt32(p[2])+this.Width/2-85;
								iTop = Convert.ToInt32(p[3])+this.Height/2-10;
							}
							else
							{
								string[] p = sParams.Split(Convert.ToChar(","));
								iLeft = Convert.ToInt32(p[2]);
								iTop = Convert.ToInt32(p[3]);
							}
						}
						catch
						{
							// Any read or parse failure puts the calendar at 200,200.
							iLeft = iTop = 200;
						}
						CalvoNix.frmCalendar1 Calendar = new CalvoNix.frmCalendar1(_Token,_mdb,iLeft,iTop);

						HtmlElement obj2;
						obj2= webBrowser1.Document.GetElementById("tbsDate;"+iRow);
						try
						{
							if(obj2.GetAttribute("value").Length>0)
							{
								Calendar.dt = Convert.ToDateTime(obj2.GetAttribute("value"));
							}
							else
							{
								// An empty or unreadable date box starts the calendar at the
								// current date.
								Calendar.dt = EldeTro.dt.Now();
							}
						}
						catch
						{
							Calendar.dt = EldeTro.dt.Now();
						}
						// Dates earlier than seven days ago cannot be chosen.
						Calendar.MinDt = EldeTro.dt.Now().AddDays(-7);
						Calendar.ShowDialog();
						if(Calendar.DialogResult==DialogResult.OK)
						{
							// Only an OK result changes the row's date, written as a short date
							// string.
							obj2.SetAttribute("value",Calendar.dt.ToShortDateString());
						}
					}
					break;
				}
			}
		}

		//*** on webbrowser event
		public void OnClick(string sId)
		{
			HtmlElement obj;
			int iRow = 0;

			string[] sIds = sId.Split(Convert.ToChar(";"));
			// Ids without a ";row" part are treated as row 0.
			if(sIds.Length>1)
			{
				iRow = Convert.ToInt32(sIds[1]);
			}
			switch(sIds[0])
			{
				case "rdWhoPays_0":
				case "rdWhoPays_1":
				{
					obj = webBrowser1.Document.GetElementById("tbcAmount;"+iRow);
					obj.SetAttribute("value","");
					// When the bill is paid by option 0 or 1 no amount applies, so the box is
					// emptied, disabled and its white background swapped for transparent.
					obj.SetAttribute("disabled","disabled");
					obj.Style = obj.Style.Replace("white","transparent");
					break;
				}
				case "rdWhoPays_2":
				{
					obj = webBrowser1.Document.GetElementById("tbcAmount;"+iRow);
					obj.SetAttribute("value","");
					obj.SetAttribute("disabled","");
					obj.Style = obj.Style.Replace("transparent","white");
					break;
				}
				case "ddlBillType":
				{
					// Choose (value 0) disables all three payer radios; a real bill enables them
					// and defaults to option 0.
					if(Convert.ToInt32(webBrowser1.Document.GetElementById(sId).GetAttribute("value"))==0)
					{
						obj = webBrowser1.Document.GetElementById("rdWhoPays_0;"+iRow);
						if(obj != null){obj.SetAttribute("disabled","disabled")  ;}
						obj = webBrowser1.Document.GetElementById("rdWhoPays_1;"+iRow);
						if(obj != null){obj.SetAttribute("disabled","disabled")  ;}
						obj = webBrowser1.Document.GetElementById("rdWhoPays_2;"+iRow);
						if(obj != null){obj.SetAttribute("disabled","disabled")  ;}
					}
					else
					{
						obj = webBrowser1.Document.GetElementById("rdWhoPays_0;"+iRow);
						if(obj != null){obj.SetAttribute("checked","checked");}
						if(obj != null){obj.SetAttribute("disabled","") ;}
						obj = webBrowser1.Document.GetElementById("rdWhoPays_1;"+iRow);
						if(obj != null){obj.SetAttribute("disabled","") ;}
						obj = webBrowser1.Document.GetElementById("rdWhoPays_2;"+iRow);
						if(obj != null){obj.SetAttribute("disabled","") ;}

						obj = webBrowser1.Document.GetElementById("ddlBillType;"+(iRow+1));
						// Choosing a bill in the last row adds another, so one empty row stays at
						// the end.
						if(obj==null)
						{
							AddRow(iRow+1);
						}
					}
					break;
				}
			}
		}

		private void OrderBills_ResizeEnd(object sender, System.EventArgs e)
		{
			// Saved in the order read back by OrderBills_Load: width, height, left, top.
			_mdb.SetParam(Name + "Size",this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
		}

		public void On_Activate(string sId,string sName)
		{
			try
			{
				// set show language 
				if(_Token.eLang==EldeTro.eLang_t.Esh)
				{
					// For Esh the input language is always "en", whatever the page asked for.
					sName = "en";
				}
                EZMisc.CMisc.InputLang(sName);
			}
			catch(System.Exception err)
			{
				// Failures are logged and not rethrown, so a bad language name does not break the
				// page's script call.
				CLogger.LogErr("frmOrderBills.On_Activate",err);
			}
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(OrderBills));
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser1
			// 
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Location = new System.Drawing.Point(0, 0);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new System.Drawing.Size(325, 393);
			this.webBrowser1.TabIndex = 0;
			// 
			// OrderBills
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(325, 393);
			this.Controls.Add(this.webBrowser1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OrderBills";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Text = "OrderBills";
			this.Load += new System.EventHandler(this.OrderBills_Load);
			this.ResizeEnd += new System.EventHandler(this.OrderBills_ResizeEnd);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'UnmanagedCode' is unsupported on: 'ios', 'maccatalyst', 'tvos'
