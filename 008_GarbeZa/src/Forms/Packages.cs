/*
 * Shows a package editor as an HTML page inside a WebBrowser and lets the page's scripts call back
 * into the form. Packages_Load loads the template, rewrites paths and handler calls to go through
 * window.external, and sets the page. webBrowser1_DocumentCompleted then fills it from the
 * database: the header flags, the room rows and the extra lines, with one empty trailing row.
 * ddl_Change and On_Blur keep rows, prices, percentages and _cPackagePrice in step, following the
 * mode in _eByPriceOrPercent. bt_Click("btUpdate") saves through SQL when offline and through
 * CWebService otherwise, then closes with OK. The checkbox state lives only in the page and is
 * read through the bVirtual, bDynamic and bTicket properties.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using GalvaRix;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;

namespace GarbeZa.Forms
{
	/// <summary>
	/// COM visibility is needed because Packages_Load sets this form as the browser's
	/// ObjectForScripting; WebBrowser rejects an object that is not COM-visible.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name="FullTrust")]
	public class Packages : System.Windows.Forms.Form
	{
		private CInfoToken _Token;
		private CMdb _mdb;
		/// <summary>
		/// Holds the "~"-separated query texts for this form's name. Index 1 reads lines, 2 and 3
		/// write a new or an existing header, and 4 and 5 insert or update a line. It is loaded
		/// lazily by whichever of DocumentCompleted or btUpdate runs first.
		/// </summary>
		private string[] _sSQLs;
		/// <summary>
		/// Zero means no PackageHeader row exists yet. The load path then shows blank rows, and the
		/// save path allocates or receives a new id and stores it here.
		/// </summary>
		private short _iPackageId;
		/// <summary>
		/// Id of the extra whose package is being edited. It keys the header and the name lookups,
		/// and it is left out of the line dropdown.
		/// </summary>
		private short _PackageiExtraId;
		private CWebService _Service;
		/// <summary>
		/// Loaded in DocumentCompleted. It supplies the dropdown options for the extra lines and,
		/// in virtual mode, the base price copied into a line.
		/// </summary>
		private CExtrasList _AddsPriceList;
		/// <summary>
		/// CSubItem entries for this item. Only the ones that are not dorms become room options.
		/// </summary>
		private ArrayList _lstSubItems;
		/// <summary>
		/// Package total as recalculated by On_Blur. It stays 0 until the first recalculation, and
		/// btUpdate checks it against the original price.
		/// </summary>
		private decimal _cPackagePrice;
		/// <summary>
		/// Price passed in by the caller. It is the base for every percentage measured against the
		/// original price and the total used in Percent mode.
		/// </summary>
		private decimal _cOriginalPackagePrice;
		/// <summary>
		/// Selects which column the user types into: prices, with percentages derived from them, or
		/// percentages, with prices derived from them.
		/// </summary>
		public enum eByPriceOrPercent_t
		{
			Price,
			Percent
		}
		/// <summary>
		/// Starts as Price, the enum's zero value, until ByPriceOrPercent_Changed reads the radio
		/// buttons.
		/// </summary>
		private eByPriceOrPercent_t _eByPriceOrPercent;
		private System.Windows.Forms.WebBrowser webBrowser1;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Only stores its arguments. All database and page work waits for Load and
		/// DocumentCompleted.
		/// </summary>
		public Packages(CInfoToken a_Token, CMdb a_mdb, short a_PackageiExtraId, decimal a_cPackagePrice)
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            _Token = a_Token;
            _mdb = a_mdb;
            _PackageiExtraId = a_PackageiExtraId;
			_cOriginalPackagePrice = a_cPackagePrice;
		}

		/// <summary>
		/// Total after the latest recalculation, for the caller to read once the dialog closes with
		/// OK.
		/// </summary>
		public decimal cPackagePrice
		{
			get
			{
				return( _cPackagePrice );
			}
		}

		private void Packages_Load(object sender, System.EventArgs e)
		{
			// Page scripts reach the public methods bt_Click, On_Blur, On_Activate and ddl_Change
			// through window.external only because of this assignment.
			webBrowser1.ObjectForScripting = this;

			this.Text = _mdb.Translate("Package", _Token.eLang);

			try
			{
				// The stored value is "width,height,left,top", as written by Packages_ResizeEnd.
				// For example, "450,538,10,20" gives Width 450, Height 538, Left 10 and Top 20. A
				// missing or malformed value is swallowed by the catch, and the designer size
				// stays.
				string[] sSize = _mdb.GetParam( this.Name + "Size" ).Split( System.Convert.ToChar( "," ) );
				this.Height = System.Convert.ToInt32( sSize[1] );
				this.Width = System.Convert.ToInt32( sSize[0] );
				this.Left = System.Convert.ToInt32( sSize[2] );
				this.Top = System.Convert.ToInt32( sSize[3] );
			}
			catch {}
			try
			{
				// Only "Maximized" is restored. Any other saved state leaves the window normal.
				if( _mdb.GetParam(this.Name + "_WindowState") == "Maximized" )
				{
					WindowState = FormWindowState.Maximized;
				}
			}
			catch {}

			string sHTML;
			//
			// Load html file
			//
			sHTML = "";
			// Reads the page template. The Replace calls below then turn its placeholder paths and
			// handler names into real ones.
			sHTML = CalvoNix.CWasMisc.InnerHTML( "Packages.htm", _mdb, _Token, _Token.eLang );
			//
			// Replace fake tags with real values
			//
			sHTML = sHTML.Replace( "Css\\", _Token.sCssDir );
			// Hebrew uses Hotel.css. Other languages use Hotel_ plus the language number, e.g.
			// Hotel_2.css for iLang 2.
			sHTML = sHTML.Replace( "Default.css", _Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css" );
			// Both slash styles are replaced so that image links written either way point at the
			// token's images directory.
			sHTML = sHTML.Replace( "Images\\", _Token.sImagesDir );
			sHTML = sHTML.Replace( "Images/", _Token.sImagesDir );

			// Prefixes each inline handler call so it goes to the form. For example,
			// bt_Click('btCancel') becomes window.external.bt_Click('btCancel'). On_Activate is
			// matched without its parenthesis, so any use of that name is rewritten.
			sHTML = sHTML.Replace("bt_Click(", "window.external.bt_Click(");
			sHTML = sHTML.Replace("On_Blur(", "window.external.On_Blur(");
			sHTML = sHTML.Replace("On_Activate", "window.external.On_Activate");
			sHTML = sHTML.Replace("ddl_Change(", "window.external.ddl_Change(");
			//
			// Show the document
			//
			webBrowser1.DocumentText = sHTML;

			// The page is parsed after DocumentText is set, so the fill-in work waits for
			// DocumentCompleted, where the element ids can be found.
			webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
		}

		/// <summary>
		/// Fills the page once it is parsed: the name label, the header flags, the room rows and
		/// the extra lines. For an existing package it then recalculates the totals and applies the
		/// price/percent mode.
		/// </summary>
		private void webBrowser1_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
		{
			if( _sSQLs == null )
			{
				// Kept in the field so that a later btUpdate reuses the same texts without
				// querying again.
				_sSQLs = _mdb.SQLQuery( this.Name ).Split( System.Convert.ToChar( "~" ) );
			}

			string sQuery;
			string sDesc;
			decimal cRoomPrice = 0;
			decimal cPackagePrice;
			decimal cTotalPercentage = 0;
			bool bWithLina = false, bIsDynamic = false, bIsVirtual = false, bIsTicket = false;
			DataSet ds;
			HtmlElement e1;

			//
			// Get the package's name
			//
			sQuery = "select sDesc from ItemExtrasPriceList where iItemId = " + _Token.iItemId.ToString() + " and iExtraId = " + _PackageiExtraId.ToString();
			// The description appears in the heading label together with the original price.
			sDesc = _mdb.ExecuteScaler( sQuery );
			//
			// Try to load a package for this extra
			//
			sQuery = "select iPackageId, bWithLina, cRoomPrice, bDynamic, bVirtual, bTicket from PackageHeader where iItemId = " + _Token.iItemId.ToString() + " and iExtraId = " + _PackageiExtraId.ToString();
			ds = _mdb.ds( sQuery );
			// When no header row exists, _iPackageId stays 0 and every flag keeps its false/0
			// default.
			if( ds.Tables[0].Rows.Count > 0 )
			{
				_iPackageId = System.Convert.ToInt16( ds.Tables[0].Rows[0]["iPackageId"] );

				try
				{
					// Each column is converted in its own try, so a null or invalid value only
					// resets that one flag or price and keeps the others.
					bWithLina = System.Convert.ToBoolean(ds.Tables[0].Rows[0]["bWithLina"]);
				}
				catch
				{
					bWithLina = false;
				}
				try
				{
					cRoomPrice = System.Convert.ToDecimal(ds.Tables[0].Rows[0]["cRoomPrice"]);
				}
				catch
				{
					cRoomPrice = 0;
				}
				try
				{
					bIsDynamic = System.Convert.ToBoolean(ds.Tables[0].Rows[0]["bDynamic"]);
				}
				catch
				{
					bIsDynamic = false;
				}
				try
				{
					bIsVirtual = System.Convert.ToBoolean(ds.Tables[0].Rows[0]["bVirtual"]);
				}
				catch
				{
					bIsVirtual = false;
				}

				try
				{
					bIsTicket = System.Convert.ToBoolean(ds.Tables[0].Rows[0]["bTicket"]);
				}
				catch
				{
					bIsTicket = false;
				}
			}
			
			//
			// Fill rooms' combo
			//
			_lstSubItems = new ArrayList();
			// Builds the list that PackageRooms_AddRow reads. It must be filled before any room
			// row 0 gets its options.
			ds = _mdb.dsSubItemList( false, _Token.iItemId );
			for( int i = 0; i < ds.Tables[0].Rows.Count; i++ )
			{
				CSubItem oSubItem = new CSubItem();
				oSubItem.iSubItemId = System.Convert.ToInt32( ds.Tables[0].Rows[i]["iSubItemId"] );
				oSubItem.sName = ds.Tables[0].Rows[i]["sName"].ToString();
				oSubItem.iRooms = System.Convert.ToInt16( ds.Tables[0].Rows[i]["iQty"] );
				oSubItem.bDorm = System.Convert.ToBoolean( ds.Tables[0].Rows[i]["bDorm"] );
				oSubItem.bAllowOverBooking = System.Convert.ToBoolean( ds.Tables[0].Rows[i]["bAllowOverBooking"] );
				_lstSubItems.Add( oSubItem );
			}

			//
			// Set the page's parms
			//
			e1 = webBrowser1.Document.GetElementById( "lblPackageDesc" );
			// Shows the description and the original price with two decimals, e.g. "Spa -
			// 1,200.00" under a culture that groups thousands with commas.
			e1.InnerHtml = sDesc + " - " + _cOriginalPackagePrice.ToString("N2");

			// Each setter writes the checkbox and runs bt_Click for it, so the dependent controls
			// are enabled or disabled. Ticket goes last, and its handler clears Dynamic and
			// Virtual when it is checked.
			bDynamic = bIsDynamic;
			bVirtual = bIsVirtual;
			bTicket = bIsTicket;

			e1 = webBrowser1.Document.GetElementById("chkbWithRoom");
			if( bWithLina )
			{
				webBrowser1.Document.GetElementById("chkbWithRoom").SetAttribute( "checked", "checked" );
				webBrowser1.Document.InvokeScript( "Show", new string[] { "RoomsArea" } );

				webBrowser1.Document.GetElementById("tbcRoomPrice").SetAttribute( "value", cRoomPrice.ToString("N2") );
				// Room share of the original price. For example, a room at 300 in a package of
				// 1200 shows 25.00. A zero original price shows 0 and avoids dividing by zero.
				webBrowser1.Document.GetElementById("tbcRoomPercent").SetAttribute( "value", (_cOriginalPackagePrice == 0 ? 0 : 100 * cRoomPrice / _cOriginalPackagePrice).ToString("N2") );

				cTotalPercentage += (_cOriginalPackagePrice == 0 ? 0 : ((100 * cRoomPrice) / _cOriginalPackagePrice));
			}
			//
			// Load extras
			//
			_AddsPriceList = new GalvaRix.CExtrasList(new CDBInterface(_mdb));
			// Must come before any PackageLines_AddRow(0), because that call builds row 0's
			// options from this list.
			_AddsPriceList.LoadFromDB( _Token.iItemId, _Token.eLang );
			//
			// Get the lines
			//
			if( _iPackageId == 0 )
			{
				// A package with no header gets three blank lines, rows 0, 1 and 2. The return
				// skips the recalculation and the mode setup done at the end for existing
				// packages.
				for( int i = 0; i < 3; i++ )
				{
					PackageLines_AddRow( i );
				}
				return;
			}
			else
			{
				// An existing package gets one room row per saved sub item and then an empty
				// trailing row. For example, two saved rooms fill rows 0 and 1 and leave row 2
				// blank.
				ds = _mdb.dsPackageRooms( _Token.iItemId, _iPackageId );
				DataRow dr;
				for( int i = 0; i < ds.Tables[0].Rows.Count; i++ )
				{
					// The row has to be created first so that "ddlSubItems;i" exists before its
					// value is set.
					PackageRooms_AddRow( i );
					dr = ds.Tables[0].Rows[i];
					e1 = webBrowser1.Document.GetElementById( "ddlSubItems;" + i.ToString() );
					e1.SetAttribute( "value", dr["iSubItemId"].ToString() );
					// PrevValue records the loaded id. On save, a difference between value and
					// PrevValue is how a changed room is detected.
					e1.SetAttribute( "PrevValue", dr["iSubItemId"].ToString() );
				}
				PackageRooms_AddRow( ds.Tables[0].Rows.Count );

				// The placeholders are replaced by plain text substitution. @bActive is set to 1,
				// so only active lines are loaded.
				sQuery = _sSQLs[1];
				sQuery = sQuery.Replace( "@iItemId", _Token.iItemId.ToString() );
				sQuery = sQuery.Replace( "@iPackageId", _iPackageId.ToString() );
				sQuery = sQuery.Replace( "@bActive", 1.ToString() );
				ds = _mdb.ds( sQuery );
				for( int i = 0; i < ds.Tables[0].Rows.Count; i++ )
				{
					PackageLines_AddRow(i);
					dr = ds.Tables[0].Rows[i];
					e1 = webBrowser1.Document.GetElementById( "ddliExtraId;" + i.ToString() );
					e1.SetAttribute( "value", dr["iExtraId"].ToString() );
					e1 = webBrowser1.Document.GetElementById( "tbiQty;" + i.ToString() );
					e1.SetAttribute( "value", dr["iQty"].ToString() );
					// A ticket package locks the quantity field. Price is locked for virtual or
					// ticket packages.
					e1.SetAttribute( "disabled", bTicket ? "disabled" : "" );
					e1 = webBrowser1.Document.GetElementById( "tbcPrice;" + i.ToString() );
					cPackagePrice = System.Convert.ToDecimal(dr["cPrice"]);
					e1.SetAttribute( "value", cPackagePrice.ToString("N2") );
					e1.SetAttribute( "disabled", bVirtual || bTicket ? "disabled" : "" );

					e1 = webBrowser1.Document.GetElementById( "tbcPercent;" + i.ToString() );
					// Line share of the original price. For example, 150 of 600 shows 25.00.
					e1.SetAttribute( "value", (_cOriginalPackagePrice == 0 ? 0 : 100 * cPackagePrice / _cOriginalPackagePrice).ToString("N2") );
					e1.SetAttribute( "disabled", bTicket ? "disabled" : "" );
					cTotalPercentage += ((_cOriginalPackagePrice == 0 ? 0 : (100 * cPackagePrice / _cOriginalPackagePrice)));
				}
				// One blank trailing row follows the loaded lines, so there is always a free row
				// to choose a new extra in.
				PackageLines_AddRow( ds.Tables[0].Rows.Count );
			}
			// Recalculates the total from the loaded values. It uses the mode already held, which
			// on the first load is the Price default.
			On_Blur( _eByPriceOrPercent == eByPriceOrPercent_t.Price ? "tbcPrice;0" : "tbcPercent;0" );

			// Goes through the radio handler, which reads the page's radio state into
			// _eByPriceOrPercent and enables only the fields of that mode.
			bt_Click( "rdByPrice" ); // Force calculation of fields
		}

		/// <summary>
		/// Called from the page when an element gains focus. The element's name is passed to
		/// CMisc.InputLang, and any exception is swallowed so a focus event cannot fail.
		/// </summary>
		public void On_Activate(string sId, string sName)
		{
			try
			{
				EZMisc.CMisc.InputLang( sName );
			}
			catch{}
		}

		/// <summary>
		/// Saves the geometry in the "width,height,left,top" order that Packages_Load splits.
		/// Window state is saved separately on closing.
		/// </summary>
		private void Packages_ResizeEnd(object sender, System.EventArgs e)
		{
			_mdb.SetParam( this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString() );			
		}

		/// <summary>
		/// Single entry point for page clicks. It dispatches on the text before any ";", so
		/// "btUpdate" and "x;3" are matched as "btUpdate" and "x".
		/// </summary>
		public void bt_Click(string sId)
		{
			bool bRet = true;
			HtmlElement e;
			bool bChecked;
			decimal cRoomPrice;
			bool bWithLina = false, bActive = false, bIsVirtual = false, bIsTicket = false;
			short iIndex, iQty;
			int iExtraId, iSubItemId, iPrevSubItemId = 0;
			decimal cPrice, cTotalPercentage, cPercentage;

			switch( sId.Split(System.Convert.ToChar(";"))[0] )
			{
				// Both radios lead to the same method, which re-reads rdByPrice itself, so the
				// clicked id does not matter.
				case "rdByPrice":
				case "rdByPercent":
					ByPriceOrPercent_Changed();
					break;
				case "btCancel":
					// Setting DialogResult closes a form shown with ShowDialog and returns Cancel
					// to the caller.
					this.DialogResult = DialogResult.Cancel;
					break;
				case "chkbWithRoom":
					e = webBrowser1.Document.GetElementById(sId);
					// The checked attribute comes back as text. It counts as checked only when it
					// equals true.ToString(), which is "True".
					bChecked = e.GetAttribute( "checked" ) == true.ToString();
					e = webBrowser1.Document.GetElementById( "RoomsArea" );
					webBrowser1.Document.InvokeScript( bChecked ? "Show" : "Hide", new string[] { e.Id } );
					// Checking the box adds room rows 0 to 2. Row 0 gets its options, and rows 1
					// and 2 copy row 0's markup.
					if( bChecked )
					{
						for( int i = 0; i < 3; i++ )
						{
							PackageRooms_AddRow( i );
						}
					}
					// Recalculates so the room price is added to or dropped from the total.
					On_Blur( _eByPriceOrPercent == eByPriceOrPercent_t.Price ? "tbcPrice;0" : "tbcPercent;0" );
					break;
				// Checking Virtual clears and locks Dynamic, clears Ticket, clears and hides With
				// Room, and forces price mode. The code after the if sets the locks from the box's
				// current state, so unchecking releases them again.
				case "chkbVirtual":
					e = webBrowser1.Document.GetElementById(sId);
					bChecked = e.GetAttribute( "checked" ) == true.ToString();
					if( bChecked )
					{
						e = webBrowser1.Document.GetElementById("chkbDynamic");
						bChecked = e.GetAttribute( "checked" ) == true.ToString();
						if( bChecked )
						{
							e.SetAttribute( "checked", "" );
							e.SetAttribute( "disabled", "disabled" );
						}
						e = webBrowser1.Document.GetElementById("chkbTicket");
						bChecked = e.GetAttribute( "checked" ) == true.ToString();
						if( bChecked )
						{
							e.SetAttribute( "checked", "" );
						}
						e = webBrowser1.Document.GetElementById("chkbWithRoom");
						bChecked = e.GetAttribute( "checked" ) == true.ToString();
						if( bChecked )
						{
							e.SetAttribute( "checked", "" );
							// Re-reading after the clear gives false, so the script call hides the
							// rooms area.
							bChecked = e.GetAttribute( "checked" ) == true.ToString();
							webBrowser1.Document.InvokeScript( bChecked ? "Show" : "Hide", new string[] { "RoomsArea" } );
							e.SetAttribute( "disabled", "disabled" );
						}
						e = webBrowser1.Document.GetElementById("rdByPrice");
						bChecked = e.GetAttribute("checked") == true.ToString();
						// When percent mode was active, price is checked and the radio handler
						// runs again to switch the mode. Both radios are then locked.
						if(!bChecked)
						{
							e.SetAttribute("checked", "checked");						
							bt_Click(e.Id);
							e.SetAttribute("disabled", "disabled");
							e = webBrowser1.Document.GetElementById("rdByPercent");
							e.SetAttribute("disabled", "disabled");
						}
					}

					// Re-reads the Virtual box so the locks below follow its final state, whether
					// checked or not.
					e = webBrowser1.Document.GetElementById(sId);
					bChecked = e.GetAttribute( "checked" ) == true.ToString();
					e = webBrowser1.Document.GetElementById("chkbDynamic");
					e.SetAttribute( "disabled", bChecked ? "disabled" : "" );

					e = webBrowser1.Document.GetElementById("chkbWithRoom");
					e.SetAttribute( "disabled", bChecked ? "disabled" : "" );

					e = webBrowser1.Document.GetElementById("rdByPrice");
					e.SetAttribute( "disabled", bChecked ? "disabled" : "" );
					e = webBrowser1.Document.GetElementById("rdByPercent");
					e.SetAttribute( "disabled", bChecked ? "disabled" : "" );

					// Row walk: e starts at row 0, and the loop goes on until "tbcPrice;i" is not
					// found. With rows 0 to 3, i runs 0 to 3 and stops at 4.
					e = webBrowser1.Document.GetElementById("tbcPrice;0");
					for( int i = 0; e != null; i++ )
					{
						e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
						if( e != null )
						{
							e.SetAttribute( "disabled", bChecked ? "disabled" : "" );
							e = webBrowser1.Document.GetElementById("tbcPercent;" + i.ToString());
							e.SetAttribute( "disabled", bChecked ? "disabled" : "" );
						}
					}
					break;
				// A checked Ticket clears Dynamic, With Room and Virtual and disables them, then
				// locks every line's price, percent and quantity and sets each quantity to 1.
				// Unchecking only re-enables these controls.
				case "chkbTicket":
					e = webBrowser1.Document.GetElementById(sId);
					bChecked = e.GetAttribute( "checked" ) == true.ToString();

					e = webBrowser1.Document.GetElementById("chkbDynamic");
					if( bChecked )
					{
						e.SetAttribute( "checked", "" );
					}
					e.SetAttribute( "disabled", bChecked ? "disabled" : "" );

					e = webBrowser1.Document.GetElementById("chkbWithRoom");
					if( e.GetAttribute( "checked" ) == true.ToString() )
					{
						if( bChecked )
						{
							e.SetAttribute( "checked", "" );
							// Re-enters the With Room handler with the box now cleared, which
							// hides the rooms area and recalculates the total.
							bt_Click("chkbWithRoom");
						}
					}
					e.SetAttribute( "disabled", bChecked ? "disabled" : "" );

					e = webBrowser1.Document.GetElementById("chkbVirtual");
					if( bChecked )
					{
						// Only the attribute is cleared here. The Virtual handler is not run, so
						// its own locks are not reapplied.
						e.SetAttribute( "checked", "" );
					}
					e.SetAttribute( "disabled", bChecked ? "disabled" : "" );

					e = webBrowser1.Document.GetElementById(sId);
					bChecked = e.GetAttribute( "checked" ) == true.ToString();
					e = webBrowser1.Document.GetElementById("tbcPrice;0");
					for( int i = 0; e != null; i++ )
					{
						e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
						if( e != null )
						{
							e.SetAttribute( "disabled", bChecked ? "disabled" : "" );
							e = webBrowser1.Document.GetElementById("tbcPercent;" + i.ToString());
							e.SetAttribute( "disabled", bChecked ? "disabled" : "" );
							e = webBrowser1.Document.GetElementById("tbiQty;" + i.ToString());
							e.SetAttribute( "disabled", bChecked ? "disabled" : "" );
							if( bChecked )
							{
								e.SetAttribute( "value", "1" );
							}
						}
					}

					break;
				// Reads the flags and room price from the page and saves the header, the room
				// joins and the lines. The save goes through SQL in offline mode and through the
				// web service otherwise, and success closes the dialog with OK.
				case "btUpdate":
					bWithLina = false;

					cRoomPrice = 0;

					// When not virtual, a positive total must equal the original price. For
					// example, with an original of 1000 and lines summing to 950, message 284 is
					// shown and the break keeps the dialog open. A total of 0 passes this check.
					if( !bVirtual && _cPackagePrice > 0 && _cPackagePrice != _cOriginalPackagePrice )
					{
						CMsg.Show( _Token, _mdb.Msg( 284, _Token.eLang ), MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
						break;
					}

					//
					// Get some parms
					//
					e = webBrowser1.Document.GetElementById("chkbWithRoom");
					// Each page read is guarded. A missing element or attribute counts as
					// unchecked, and an unparsable room price counts as 0.
					try
					{
						bWithLina = e.GetAttribute( "checked" ) == true.ToString();
					}
					catch
					{
						bWithLina = false;
					}
					e = webBrowser1.Document.GetElementById("chkbDynamic");
					try
					{
						bActive = e.GetAttribute( "checked" ) == true.ToString();
					}
					catch
					{
						bActive = false;
					}
					e = webBrowser1.Document.GetElementById("chkbVirtual");
					try
					{
						bIsVirtual = e.GetAttribute( "checked" ) == true.ToString();
					}
					catch
					{
						bIsVirtual = false;
					}
					e = webBrowser1.Document.GetElementById("chkbTicket");
					try
					{
						bIsTicket = e.GetAttribute( "checked" ) == true.ToString();
					}
					catch
					{
						bIsTicket = false;
					}
					e = webBrowser1.Document.GetElementById("tbcRoomPrice");
					try
					{
						cRoomPrice = System.Convert.ToDecimal(e.GetAttribute("value"));
					}
					catch
					{
						cRoomPrice = 0;
					}
					// Offline: the header, joins and lines are written with SQL through _mdb.
					if( _Token.eAppMode == AppMode.OffLine )
					{
						if( _sSQLs == null )
						{
							_sSQLs = _mdb.SQLQuery(this.Name).Split(System.Convert.ToChar("~"));
						}
						try
						{
							// Keeps one connection across the statements that follow. The finally
							// block resets the flag even if a statement throws.
							_mdb.bKeepConnOpen = true;
							//
							// Update package header
							//
							string sQuery;
							// A new package takes the highest existing id for this item plus one.
							// For example, a maximum of 7 gives 8, and the header insert text at
							// index 2 is used.
							if( _iPackageId == 0 )
							{
								sQuery = "select max(iPackageId) from PackageHeader where iItemId = " + _Token.iItemId.ToString();
								_iPackageId = System.Convert.ToInt16(_mdb.ExecuteIntScalar( sQuery ));
								_iPackageId++;
								sQuery = _sSQLs[2];
							}
							else
							{
								sQuery = _sSQLs[3];
							}
							sQuery = sQuery.Replace( "@iItemId", _Token.iItemId.ToString() );
							sQuery = sQuery.Replace( "@iPackageId", _iPackageId.ToString() );
							sQuery = sQuery.Replace( "@iExtraId", _PackageiExtraId.ToString() );
							sQuery = sQuery.Replace( "@bWithLina", bWithLina ? "1" : "0" );
							sQuery = sQuery.Replace( "@cRoomPrice", cRoomPrice.ToString() );
							// The header's @bActive comes from the total being positive. The local
							// bActive holds the Dynamic checkbox and fills @bDynamic instead.
							sQuery = sQuery.Replace( "@bActive", _cPackagePrice > 0 ? "1" : "0" );
							sQuery = sQuery.Replace( "@dtRepl", DateTime.Now.ToString( "yyyy-MM-dd" ) );
							sQuery = sQuery.Replace( "@bDynamic", bActive ? "1" : "0" );
							sQuery = sQuery.Replace( "@bVirtual", bIsVirtual ? "1" : "0" );
							sQuery = sQuery.Replace( "@bTicket", bIsTicket ? "1" : "0" );
							bRet = _mdb.ExecuteSQL( sQuery );

							if( bRet )
							{
								// Join rows link the package on the left to room sub items on the
								// right.
								CtblJoinLine oJoin = new CtblJoinLine(new CDBInterface(_mdb, _Service));
								oJoin.iItemId = _Token.iItemId;
								//
								// Clean old records
								//
								e = webBrowser1.Document.GetElementById("ddlSubItems;0");
								// First pass: delete the join for every row whose selection moved
								// away from a loaded id. Second pass: insert the new selections.
								// Deleting first matters when two rows swap: with row 0 going from
								// 5 to 9 and row 1 from 9 to 5, both old joins are removed before
								// 9 and 5 are inserted.
								for( int i = 0; e != null; i++ )
								{
									e = webBrowser1.Document.GetElementById("ddlSubItems;" + i.ToString());
									if( e != null )
									{
										try
										{
											iSubItemId = System.Convert.ToInt32(e.GetAttribute( "value" ));
										}
										catch
										{
											iSubItemId = 0;
										}
										try
										{
											iPrevSubItemId = System.Convert.ToInt32(e.GetAttribute( "PrevValue" ));
										}
										catch
										{
											iPrevSubItemId = 0;
										}
										// Covers a changed row and a cleared row (value 0). A row
										// that was empty when loaded has a PrevValue of 0 and has
										// nothing to delete.
										if( iPrevSubItemId != iSubItemId && iPrevSubItemId > 0 )
										{
											oJoin.eJoinType = eJoinType_t.PackageSubItems;
											oJoin.iLeftId = _iPackageId;
											oJoin.iRightId = iPrevSubItemId;
											bRet = oJoin.Del();
										}
									}
								}

								//
								// Insert or update new records
								//
								e = webBrowser1.Document.GetElementById("ddlSubItems;0");
								for( int i = 0; e != null; i++ )
								{
									e = webBrowser1.Document.GetElementById("ddlSubItems;" + i.ToString());
									if( e != null )
									{
										try
										{
											iSubItemId = System.Convert.ToInt32(e.GetAttribute( "value" ));
										}
										catch
										{
											iSubItemId = 0;
										}
										try
										{
											iPrevSubItemId = System.Convert.ToInt32(e.GetAttribute( "PrevValue" ));
										}
										catch
										{
											iPrevSubItemId = 0;
										}
										// Inserts only changed, non-empty selections. An unchanged
										// row already has its join.
										if( iPrevSubItemId != iSubItemId && iSubItemId > 0 )
										{
											oJoin.eJoinType = eJoinType_t.PackageSubItems;
											oJoin.iLeftId = _iPackageId;
											oJoin.iRightId = iSubItemId;
											bRet = oJoin.InsUpd();
										}
									}
								}
								oJoin = new EldeTro.CtblJoinLine(new CDBInterface(_mdb, _Service));
							}
							// All existing lines are first marked inactive. Every row with an
							// extra selected is then inserted or updated as active, so rows
							// cleared on the page stay inactive.
							if( bRet )
							{
								//
								// Delete old lines
								//
								sQuery = "update PackageLines set bActive = 0, dtRepl = '@dtRepl' where iItemId = @iItemId and iPackageId = @iPackageId";
								sQuery = sQuery.Replace( "@iItemId", _Token.iItemId.ToString() );
								sQuery = sQuery.Replace( "@iPackageId", _iPackageId.ToString() );
								sQuery = sQuery.Replace( "@dtRepl", DateTime.Now.ToString( "yyyy-MM-dd" ) );
								bRet = _mdb.ExecuteSQL( sQuery );

								e = webBrowser1.Document.GetElementById("ddliExtraId;0");
								for( int i = 0; e != null; i++ )
								{
									e = webBrowser1.Document.GetElementById("ddliExtraId;" + i.ToString());
									if( e != null )
									{
										try
										{
											iExtraId = System.Convert.ToInt32(e.GetAttribute( "value" ));
										}
										catch
										{
											iExtraId = 0;
										}
										if( iExtraId > 0 )
										{
											e = webBrowser1.Document.GetElementById("tbiQty;" + i.ToString());
											try
											{
												iQty = System.Convert.ToInt16(e.GetAttribute( "value" ));
											}
											catch
											{
												// An unparsable quantity falls back to 1 and an
												// unparsable price to 0.
												iQty = 1;
											}
											e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
											try
											{
												cPrice = System.Convert.ToDecimal(e.GetAttribute( "value" ));
											}
											catch
											{
												cPrice = 0;
											}

											// Lines are matched by row index, not by extra id.
											// When no stored line has this index, the insert text
											// at index 4 is used; otherwise the update text at
											// index 5.
											sQuery = "select count(iPackageId) from PackageLines where iItemId = @iItemId and iPackageId = @iPackageId and iIndex = " + i.ToString();
											sQuery = sQuery.Replace( "@iItemId", _Token.iItemId.ToString() );
											sQuery = sQuery.Replace( "@iPackageId", _iPackageId.ToString() );
											if( _mdb.ExecuteIntScalar( sQuery ) == 0 )
											{
												sQuery = _sSQLs[4];
											}
											else
											{
												sQuery = _sSQLs[5];
											}
											sQuery = sQuery.Replace( "@iItemId", _Token.iItemId.ToString() );
											sQuery = sQuery.Replace( "@iPackageId", _iPackageId.ToString() );
											sQuery = sQuery.Replace( "@iQty", iQty.ToString() );
											sQuery = sQuery.Replace( "@iIndex", i.ToString() );
											sQuery = sQuery.Replace( "@iExtraId", iExtraId.ToString() );
											sQuery = sQuery.Replace( "@cPrice", cPrice.ToString() );
											sQuery = sQuery.Replace( "@bActive", "1" );
											sQuery = sQuery.Replace( "@dtRepl", DateTime.Now.ToString( "yyyy-MM-dd" ) );

											bRet = _mdb.ExecuteSQL( sQuery );
										}
									}
								}
							}
						}
						finally
						{
							_mdb.bKeepConnOpen = false;
						}
					}
					else
					{
						// The service is created on first use and kept, so the join-line interface
						// below and any later save reuse it.
						if( _Service == null )
						{
							_Service = new CWebService( _Token );
						}
						// The header is marked active when the total is positive or the package is
						// a ticket. The returned id must be positive for the save to continue, and
						// a new package adopts it.
						short iPackageId = _Service.InsUpdPackageHeader( _Token.iItemId, _iPackageId, _PackageiExtraId, bWithLina, (_cPackagePrice > 0 || bIsTicket), cRoomPrice, bActive, bIsVirtual, bIsTicket );
						bRet = iPackageId > 0;
						if( bRet && _iPackageId == 0 )
						{
							_iPackageId = iPackageId;
						}

						if( bRet )
						{
							CtblJoinLine oJoin = new CtblJoinLine(new CDBInterface(_mdb, _Service));
							oJoin.iItemId = _Token.iItemId;
							//
							// Clean old records
							//
							e = webBrowser1.Document.GetElementById("ddlSubItems;0");
							for( int i = 0; e != null; i++ )
							{
								e = webBrowser1.Document.GetElementById("ddlSubItems;" + i.ToString());
								if( e != null )
								{
									try
									{
										iSubItemId = System.Convert.ToInt32(e.GetAttribute( "value" ));
									}
									catch
									{
										iSubItemId = 0;
									}
									try
									{
										iPrevSubItemId = System.Convert.ToInt32(e.GetAttribute( "PrevValue" ));
									}
									catch
									{
										iPrevSubItemId = 0;
									}
									if( iPrevSubItemId != iSubItemId && iPrevSubItemId > 0 )
									{
										oJoin.eJoinType = eJoinType_t.PackageSubItems;
										oJoin.iLeftId = _iPackageId;
										oJoin.iRightId = iPrevSubItemId;
										bRet = oJoin.Del();
									}
								}
							}

							//
							// Insert or update new records
							//
							e = webBrowser1.Document.GetElementById("ddlSubItems;0");
							for( int i = 0; e != null; i++ )
							{
								e = webBrowser1.Document.GetElementById("ddlSubItems;" + i.ToString());
								if( e != null )
								{
									try
									{
										iSubItemId = System.Convert.ToInt32(e.GetAttribute( "value" ));
									}
									catch
									{
										iSubItemId = 0;
									}
									try
									{
										iPrevSubItemId = System.Convert.ToInt32(e.GetAttribute( "PrevValue" ));
									}
									catch
									{
										iPrevSubItemId = 0;
									}
									// Unlike the offline path, InsUpd runs for every selected
									// room, whether or not it changed.
									if( iSubItemId > 0 )
									{
										oJoin.eJoinType = eJoinType_t.PackageSubItems;
										oJoin.iLeftId = _iPackageId;
										oJoin.iRightId = iSubItemId;
										bRet = oJoin.InsUpd();
									}
								}
							}
							oJoin = new EldeTro.CtblJoinLine(new CDBInterface(_mdb, _Service));
						}

						if( bRet )
						{
							_iPackageId = iPackageId;
							e = webBrowser1.Document.GetElementById("ddliExtraId;0");
							// Stops at the first failed line. Every row found is sent, including
							// rows with extra 0, and each line's active flag is whether its price
							// is positive.
							for( int i = 0; bRet && e != null; i++ )
							{
								e = webBrowser1.Document.GetElementById("ddliExtraId;" + i.ToString());
								if( e != null )
								{
									try
									{
										iExtraId = System.Convert.ToInt32(e.GetAttribute( "value" ));
									}
									catch
									{
										iExtraId = 0;
									}
									e = webBrowser1.Document.GetElementById("tbiQty;" + i.ToString());
									try
									{
										iQty = System.Convert.ToInt16(e.GetAttribute( "value" ));
									}
									catch
									{
										iQty = 1;
									}
									e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
									try
									{
										cPrice = System.Convert.ToDecimal(e.GetAttribute( "value" ));
									}
									catch
									{
										cPrice = 0;
									}
									bRet = _Service.InsUpdPackageLine( _Token.iItemId, _iPackageId, System.Convert.ToInt16(i), System.Convert.ToInt16(iExtraId), iQty, cPrice, (cPrice > 0) ) > 0;
								}
							}
							// Hands off to CDoRepl.ReplOnDiferentThread only after the header,
							// joins and lines all succeeded.
							CDoRepl.ReplOnDiferentThread( _Token );
						}
					}

					// A failed save leaves the dialog open without closing it.
					if( bRet )
					{
						this.DialogResult = DialogResult.OK;
					}
					break;
			}
		}

		/// <summary>
		/// Called from the page with "prefix;row". For an extra dropdown it clears or fills that
		/// row's price and makes sure a row exists after it. For a room dropdown it adds a trailing
		/// row when needed and recalculates.
		/// </summary>
		public void ddl_Change(string sId)
		{
			string[] asFields = sId.Split(System.Convert.ToChar(";"));
			int i;
			HtmlElement e;
			if( asFields[0] == "ddliExtraId" )
			{
				i = System.Convert.ToInt32(asFields[1]);
				e = webBrowser1.Document.GetElementById("ddliExtraId;" + i.ToString());
				// Choosing the "0" placeholder clears the row's price and recalculates, which also
				// clears its percent.
				if( e.GetAttribute( "value" ) == "0" )
				{
					e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
					e.SetAttribute( "value", "" );
					On_Blur( e.Id );
				}
				else if( bVirtual )
				{
					// In virtual mode the price comes from the extra's base price. An unparsable
					// value looks up extra 0.
					int iExtraId = 0;
					try
					{
						iExtraId = System.Convert.ToInt32(e.GetAttribute( "value" ));
					}
					catch {}
					CExtra oExtra = _AddsPriceList.GetExtraBy_iExtraId( iExtraId );

					e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
					e.SetAttribute( "value", oExtra.cBasePrice.ToString( "N2" ) );
					On_Blur( e.Id );
				}
				// Keeps one blank row after the edited one. For example, changing row 2 when only
				// rows 0 to 2 exist adds row 3.
				e = webBrowser1.Document.GetElementById("ddliExtraId;" + (i + 1).ToString());
				if( e == null )
				{
					PackageLines_AddRow( i + 1 );
				}
			}
			else if( asFields[0] == "ddlSubItems" )
			{
				i = System.Convert.ToInt32(asFields[1]);
				e = webBrowser1.Document.GetElementById("ddlSubItems;" + i.ToString());
				e = webBrowser1.Document.GetElementById("ddlSubItems;" + (i + 1).ToString());
				if( e == null )
				{
					PackageRooms_AddRow( i + 1 );
				}
				// Recalculates so the room area's state is reflected in the totals.
				On_Blur( _eByPriceOrPercent == eByPriceOrPercent_t.Price ? "tbcPrice;0" : "tbcPercent;0" );
			}
		}

		private void LoadGui()
		{
		}
		
		/// <summary>
		/// Row 0 already exists in the template and only gets its options: a translated "Choose
		/// Extra" entry with value 0, then the eligible extras. Other rows are created by the
		/// page's AddRow script and filled with a copy of row 0's markup.
		/// </summary>
		private void PackageLines_AddRow( int iIndex )
		{
			if( iIndex > 0 )
			{
				webBrowser1.Document.InvokeScript( "AddRow", new string[] { iIndex.ToString() } );

				HtmlElement e = webBrowser1.Document.GetElementById( "tdLine;" + iIndex.ToString() );
				HtmlElement e2 = webBrowser1.Document.GetElementById( "tdLine;0" );
				// Renumbers ids by replacing ";0" with ";i". For example, with iIndex 2,
				// "tbcPrice;0" becomes "tbcPrice;2" and the label reads "3.". Row 0 must have its
				// options before any other row is added.
				e.InnerHtml = e2.InnerHtml.Replace( ";0", ";" + iIndex.ToString() );

				e = webBrowser1.Document.GetElementById( "tdlbliIndex;" + iIndex.ToString() );
				e.InnerHtml = (iIndex + 1).ToString() + ".";
				e = webBrowser1.Document.GetElementById( "ddliExtraId;" + iIndex.ToString() );
				// The copied markup brings row 0's current values, so each field is reset to
				// blank, quantity 1 and extra 0.
				e.SetAttribute( "value", "0" );
				e = webBrowser1.Document.GetElementById( "tbiQty;" + iIndex.ToString() );
				e.SetAttribute( "value", "1" );
				e = webBrowser1.Document.GetElementById( "tbcPrice;" + iIndex.ToString() );
				e.SetAttribute( "value", "" );
				e = webBrowser1.Document.GetElementById( "tbcPercent;" + iIndex.ToString() );
				e.SetAttribute( "value", "" );
				return;
			}
			HtmlElement eItems = webBrowser1.Document.GetElementById( "ddliExtraId;" + iIndex.ToString() );
			webBrowser1.Document.InvokeScript( "AddOption", new string[] { eItems.Id.ToString(), _mdb.Translate("Choose Extra", _Token.eLang), "0" } );
			for( int i = 0; i < _AddsPriceList.lstExtras.Count; i++ )
			{
				// Offers only active extras that are not packages themselves and are not the extra
				// being edited.
				if( _AddsPriceList.lstExtras[i].bActive && !_AddsPriceList.lstExtras[i].bIsPackage && _AddsPriceList.lstExtras[i].iExtraId != _PackageiExtraId )
				{
					webBrowser1.Document.InvokeScript( "AddOption", new string[] { eItems.Id.ToString(), _AddsPriceList.lstExtras[i].sDesc.ToString(), _AddsPriceList.lstExtras[i].iExtraId.ToString() } );
				}
			}
		}

		/// <summary>
		/// Same pattern as PackageLines_AddRow for the room rows. Row 0 gets a translated "Choose"
		/// entry and the non-dorm sub items, and later rows copy row 0's markup under new ids.
		/// </summary>
		private void PackageRooms_AddRow( int iIndex )
		{
			if( iIndex > 0 )
			{
				webBrowser1.Document.InvokeScript( "AddRoomRow", new string[] { iIndex.ToString() } );

				HtmlElement e = webBrowser1.Document.GetElementById( "tdRoomLine;" + iIndex.ToString() );
				HtmlElement e2 = webBrowser1.Document.GetElementById( "tdRoomLine;0" );
				e.InnerHtml = e2.InnerHtml.Replace( ";0", ";" + iIndex.ToString() );

				e = webBrowser1.Document.GetElementById( "tdlblRoomIndex;" + iIndex.ToString() );
				e.InnerHtml = (iIndex + 1).ToString() + ".";
				e = webBrowser1.Document.GetElementById( "ddlSubItems;" + iIndex.ToString() );
				e.SetAttribute( "value", "0" );
				return;
			}
			HtmlElement eItems = webBrowser1.Document.GetElementById( "ddlSubItems;" + iIndex.ToString() );
			webBrowser1.Document.InvokeScript( "AddOption", new string[] { eItems.Id.ToString(), _mdb.Translate("Choose", _Token.eLang), "0" } );
			for( int i = 0; i < _lstSubItems.Count; i++ )
			{
				CSubItem oSubItem = (CSubItem)_lstSubItems[i];
				if( !oSubItem.bDorm )
				{
					webBrowser1.Document.InvokeScript( "AddOption", new string[] { eItems.Id.ToString(), oSubItem.sName, oSubItem.iSubItemId.ToString() } );
				}
			}
		}

		/// <summary>
		/// Forwards the focused element's id and name to On_Activate.
		/// </summary>
		private void e_GotFocus(object sender, System.Windows.Forms.HtmlElementEventArgs e)
		{
			On_Activate(((HtmlElement)sender).Id, ((HtmlElement)sender).Name);
		}

		/// <summary>
		/// Forwards the element's id to On_Blur for recalculation.
		/// </summary>
		private void e_LostFocus(object sender, System.Windows.Forms.HtmlElementEventArgs e)
		{
			On_Blur(((HtmlElement)sender).Id);
		}

		/// <summary>
		/// Recalculates after an edit, dispatched on the field prefix. Price fields act only in
		/// Price mode and percent fields only in Percent mode. Any other combination or id changes
		/// nothing.
		/// </summary>
		public void On_Blur(string sId)
		{
			string[] asFields = sId.Split(System.Convert.ToChar(";"));
			int iIndex;
			HtmlElement e;
			decimal cTotalPrice = 0, cPrice = 0, cRoomPrice = 0, cTotalPercentage = 0, cPercent = 0, cRoomPercent = 0, cPercentage = 0;
			if( asFields[0] == "tbcPrice" || asFields[0] == "tbcRoomPrice" || asFields[0] == "tbiQty" )
			{
				if( _eByPriceOrPercent == eByPriceOrPercent_t.Price )
				{
					if( asFields[0] == "tbcPrice" )
					{
						//
						// Update percents
						//
						iIndex = System.Convert.ToInt32(asFields[1]);
						if( _eByPriceOrPercent == eByPriceOrPercent_t.Price )
						{
							e = webBrowser1.Document.GetElementById("tbcPrice;" + iIndex.ToString());
							try
							{
								cPrice = System.Convert.ToDecimal(e.GetAttribute("value"));
							}
							catch
							{
								cPrice = 0;
							}
							e = webBrowser1.Document.GetElementById("tbcPercent;" + iIndex.ToString());
							if( _cOriginalPackagePrice == 0 )
							{
								e.SetAttribute("value", "0");
							}
							else
							{
								e.SetAttribute("value", (100 * cPrice / _cOriginalPackagePrice).ToString("N2"));
							}
						}
					}
					//
					// Recalculate
					//
					e = webBrowser1.Document.GetElementById("tbcPrice;0");
					// Walks the line rows until the first missing dropdown. Rows with an extra add
					// their price, where empty counts as 0, and rows without one have their price
					// cleared.
					for( int i = 0; e != null; i++ )
					{
						e = webBrowser1.Document.GetElementById("ddliExtraId;" + i.ToString());
						if( e != null )
						{
							short iExtraId;
							try
							{
								iExtraId = System.Convert.ToInt16(e.GetAttribute( "value" ));
							}
							catch
							{
								iExtraId = 0;
							}
							if( iExtraId > 0 )
							{
								e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
								cPrice = 0;
								if( e.GetAttribute("value").Length > 0 )
								{
									try
									{
										cPrice = System.Convert.ToDecimal(e.GetAttribute("value"));
									}
									catch
									{
										cPrice = 0;
									}
								}
								cTotalPrice += cPrice;
							}
							else
							{
								e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
								e.SetAttribute( "value", "" );
							}
						}
						else
						{
							break;
						}
					}
					// The room price counts only while With Room is checked.
					e = webBrowser1.Document.GetElementById("chkbWithRoom");
					if( e.GetAttribute( "checked" ) == true.ToString() )
					{
						e = webBrowser1.Document.GetElementById("tbcRoomPrice");
						cRoomPrice = 0;
						try
						{
							cRoomPrice = System.Convert.ToDecimal(e.GetAttribute("value"));
						}
						catch{}
						cTotalPrice += cRoomPrice;
					}
					// For example, lines of 200 and 300 plus a room of 500 give a total of 1000,
					// shown with two decimals.
					_cPackagePrice = cTotalPrice;
					e = webBrowser1.Document.GetElementById("tbcTotal");
					e.SetAttribute( "value", cTotalPrice.ToString( "N2" ) );

					//
					// Update percentages
					//
					bool bWithRoom;
					decimal cRoomPercentage;
					e = webBrowser1.Document.GetElementById("chkbWithRoom");
					try
					{
						bWithRoom = e.GetAttribute( "checked" ) == true.ToString();
					}
					catch
					{
						bWithRoom = false;
					}
					if( bWithRoom )
					{
						e = webBrowser1.Document.GetElementById("tbcRoomPrice");
						try
						{
							cRoomPrice = System.Convert.ToDecimal(e.GetAttribute("value"));
						}
						catch
						{
							cRoomPrice = 0;
						}
						// The room share is measured against the new total, not the original
						// price. For example, 500 of 1000 gives 50.00. A zero total shows 0.
						cRoomPercentage = cTotalPrice == 0 ? 0 : (100 * cRoomPrice / cTotalPrice);
						e = webBrowser1.Document.GetElementById("tbcRoomPercent");
						e.SetAttribute( "value", cRoomPercentage.ToString( "N2" ) );
					}
					// Rewrites each line's percent as its share of the new total. This replaces
					// the value set against the original price above, and rows without an extra
					// get both fields cleared.
					e = webBrowser1.Document.GetElementById("tbcPercent;0");
					for( int i = 0; e != null; i++ )
					{
						e = webBrowser1.Document.GetElementById("ddliExtraId;" + i.ToString());
						if( e != null )
						{
							short iExtraId;
							try
							{
								iExtraId = System.Convert.ToInt16(e.GetAttribute( "value" ));
							}
							catch
							{
								iExtraId = 0;
							}
							if( iExtraId > 0 )
							{
								cPrice = 0;
								try
								{
									e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
									cPrice = System.Convert.ToDecimal(e.GetAttribute("value"));
								}
								catch{}
								cPercentage = cTotalPrice == 0 ? 0 : (100 * cPrice / cTotalPrice);
								e = webBrowser1.Document.GetElementById("tbcPercent;" + i.ToString());
								e.SetAttribute( "value", cPercentage.ToString( "N2" ) );
							}
							else
							{
								e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
								e.SetAttribute( "value", "" );
								e = webBrowser1.Document.GetElementById("tbcPercent;" + i.ToString());
								e.SetAttribute( "value", "" );
							}
						}
						else
						{
							break;
						}
					}

				}
			}
			else if( asFields[0] == "tbcPercent" || asFields[0] == "tbcRoomPercent" )
			{
				if( _eByPriceOrPercent == eByPriceOrPercent_t.Percent )
				{
					cTotalPrice = _cOriginalPackagePrice;
					cTotalPercentage = 0;
					e = webBrowser1.Document.GetElementById("chkbWithRoom");
					bool bWithRoom;
					try
					{
						bWithRoom = e.GetAttribute( "checked" ) == true.ToString();
					}
					catch
					{
						bWithRoom = false;
					}
					if( bWithRoom )
					{
						e = webBrowser1.Document.GetElementById("tbcRoomPercent");
						try
						{
							cRoomPercent = System.Convert.ToDecimal(e.GetAttribute("value"));
						}
						catch
						{
							cRoomPercent = 0;
						}
						// The running sum is still 0 here, so the room is capped only above 100,
						// e.g. 120 becomes 100.
						if( cTotalPercentage + cRoomPercent > 100 )
						{
							cRoomPercent = 100 - cTotalPercentage;
							if( cRoomPercent < 0 )
							{
								cRoomPercent = 0;
							}
							e.SetAttribute( "value", cRoomPercent.ToString() );
						}
						cTotalPercentage += cRoomPercent;
						e = webBrowser1.Document.GetElementById("tbcRoomPrice");
						e.SetAttribute( "value", (cTotalPrice * cRoomPercent / 100).ToString( "N2" ) );
					}
					e = webBrowser1.Document.GetElementById("tbcPercent;0");
					for( int i = 0; e != null; i++ )
					{
						e = webBrowser1.Document.GetElementById("ddliExtraId;" + i.ToString());
						if( e != null )
						{
							short iExtraId;
							try
							{
								iExtraId = System.Convert.ToInt16(e.GetAttribute( "value" ));
							}
							catch
							{
								iExtraId = 0;
							}
							if( iExtraId > 0 )
							{
								cPercent = 0;
								try
								{
									e = webBrowser1.Document.GetElementById("tbcPercent;" + i.ToString());
									cPercent = System.Convert.ToDecimal(e.GetAttribute("value"));
								}
								catch{}
								// An overflowing percent is cut to what is left under 100, never
								// below 0, and written back unformatted.
								if( cTotalPercentage + cPercent > 100 )
								{
									cPercent = 100 - cTotalPercentage;
									if( cPercent < 0 )
									{
										cPercent = 0;
									}
									e.SetAttribute( "value", cPercent.ToString() );
								}
								cTotalPercentage += cPercent;
								e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
								e.SetAttribute( "value", (cTotalPrice * cPercent / 100).ToString( "N2" ) );
							}
							else
							{
								e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
								e.SetAttribute( "value", "" );
								e = webBrowser1.Document.GetElementById("tbcPercent;" + i.ToString());
								e.SetAttribute( "value", "" );
							}
						}
						else
						{
							break;
						}
					}
					e = webBrowser1.Document.GetElementById("tbcTotalPercent");
					try
					{
						e.SetAttribute( "value", cTotalPercentage.ToString( "N2" ) );
					}
					catch{}
					// For example, an original of 1000 at a total of 90 percent gives a package
					// price of 900.
					_cPackagePrice = cTotalPrice * cTotalPercentage / 100;
					e = webBrowser1.Document.GetElementById("tbcTotal");
					e.SetAttribute( "value", _cPackagePrice.ToString( "N2" ) );
					On_Blur("tbcPrice;0");
				}
			}
		}	

		private void e_KeyPress(object sender, System.Windows.Forms.HtmlElementEventArgs e)
		{
		}

		private void eNew_ddlClick(object sender, System.Windows.Forms.HtmlElementEventArgs e)
		{
		}

		private void eNew_Click(object sender, System.Windows.Forms.HtmlElementEventArgs e)
		{
		}

		private void eNew_GotFocus(object sender, System.Windows.Forms.HtmlElementEventArgs e)
		{
		}

		private void eNew_LostFocus(object sender, System.Windows.Forms.HtmlElementEventArgs e)
		{
		}

		private void eNew_KeyPress(object sender, System.Windows.Forms.HtmlElementEventArgs e)
		{
		}

		/// <summary>
		/// Writes the window state, e.g. "Maximized" or "Normal", only when it differs from the
		/// stored value. Packages_Load acts only on "Maximized".
		/// </summary>
		private void Packages_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if( _mdb.GetParam(this.Name + "_WindowState") != WindowState.ToString() )
			{
				_mdb.SetParam(this.Name + "_WindowState", WindowState.ToString());
			}
		}

		private void ByPriceOrPercent_Changed()
		{
			// Any state other than rdByPrice being checked is treated as Percent mode.
			if( webBrowser1.Document.GetElementById("rdByPrice").GetAttribute( "checked" ) == true.ToString() )
			{
				_eByPriceOrPercent = eByPriceOrPercent_t.Price;
			}
			else
			{
				_eByPriceOrPercent = eByPriceOrPercent_t.Percent;
			}
			ByPriceOrPercent_Changed( _eByPriceOrPercent );
		}

		/// <summary>
		/// Applies the mode to the inputs. The room price or room percent field is enabled with a
		/// white background, according to the mode, whatever the flags. Each line's price and
		/// percent are both locked when Ticket is checked. When Virtual is checked, both are locked
		/// too; otherwise only the field of the current mode is editable.
		/// </summary>
		private void ByPriceOrPercent_Changed(eByPriceOrPercent_t eByPriceOrPercent)
		{
			//
			// Update price/percentage fields
			//
			HtmlElement e = webBrowser1.Document.GetElementById("tbcRoomPrice");
			e.SetAttribute( "disabled", eByPriceOrPercent == eByPriceOrPercent_t.Price ? "" : "disabled" );
			e.Style = "background-color:" + (eByPriceOrPercent == eByPriceOrPercent_t.Price ? "white" : "transpatenrt");
			e = webBrowser1.Document.GetElementById("tbcRoomPercent");
			e.SetAttribute( "disabled", eByPriceOrPercent == eByPriceOrPercent_t.Percent ? "" : "disabled" );
			e.Style = "background-color:" + (eByPriceOrPercent == eByPriceOrPercent_t.Percent ? "white" : "transpatenrt");
			e = webBrowser1.Document.GetElementById("tbcPrice;0");
			for( int i = 0; e != null; i++ )
			{
				e = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
				if( e != null )
				{
					if( bTicket )
					{
						e.SetAttribute( "disabled", bTicket ? "disabled" : "" );
					}
					else
					{
						e.SetAttribute( "disabled", eByPriceOrPercent == eByPriceOrPercent_t.Price && !bVirtual ? "" : "disabled" );
					}
					e = webBrowser1.Document.GetElementById("tbcPercent;" + i.ToString());
					if( bTicket )
					{
						e.SetAttribute( "disabled", bTicket ? "disabled" : "" );
					}
					else
					{
						e.SetAttribute( "disabled", eByPriceOrPercent == eByPriceOrPercent_t.Percent && !bVirtual ? "" : "disabled" );
					}
				}
			}
		}

		/// <summary>
		/// Backed only by the page checkbox, so it can be used only after the document is loaded.
		/// The setter also runs the Virtual click handler so that the dependent locks follow.
		/// </summary>
		private bool bVirtual
		{
			get
			{
				HtmlElement e = webBrowser1.Document.GetElementById("chkbVirtual");
				return( e.GetAttribute( "checked" ) == true.ToString() );
			}
			set
			{
				HtmlElement e = webBrowser1.Document.GetElementById("chkbVirtual");
				e.SetAttribute( "checked", value ? "checked" : "" );
				bt_Click( e.Id );
			}
		}

		/// <summary>
		/// The setter calls bt_Click with "chkbDynamic", which matches no case there, so only the
		/// checkbox changes.
		/// </summary>
		private bool bDynamic
		{
			get
			{
				HtmlElement e = webBrowser1.Document.GetElementById("chkbDynamic");
				return( e.GetAttribute( "checked" ) == true.ToString() );
			}
			set
			{
				HtmlElement e = webBrowser1.Document.GetElementById("chkbDynamic");
				e.SetAttribute( "checked", value ? "checked" : "" );
				bt_Click( e.Id );
			}
		}

		/// <summary>
		/// The setter runs the Ticket click handler, which clears or locks the other flags and the
		/// line fields.
		/// </summary>
		private bool bTicket
		{
			get
			{
				HtmlElement e = webBrowser1.Document.GetElementById("chkbTicket");
				return( e.GetAttribute( "checked" ) == true.ToString() );
			}
			set
			{
				HtmlElement e = webBrowser1.Document.GetElementById("chkbTicket");
				e.SetAttribute( "checked", value ? "checked" : "" );
				bt_Click( e.Id );
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Packages));
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser1
			// 
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Location = new System.Drawing.Point(0, 0);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new System.Drawing.Size(450, 538);
			this.webBrowser1.TabIndex = 0;
			// 
			// Packages
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(450, 538);
			this.Controls.Add(this.webBrowser1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Packages";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Text = "Packages";
			this.Load += new System.EventHandler(this.Packages_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Packages_FormClosing);
			this.ResizeEnd += new System.EventHandler(this.Packages_ResizeEnd);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
