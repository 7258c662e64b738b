/*
 * Shows and edits an order's rooming list in a WebBrowser-hosted HTML page whose script calls back
 * into the form through window.external. Load applies the saved window size and loads the page
 * template. When the document completes, the form reads its price and discount parameters and
 * calls LoadGui, which fills the header dropdowns from a CRoomingList loaded from the database.
 * RefreshGui then turns that list into line rows through an XSL transform and fills each line's
 * controls. SetTotals recomputes the counts and prices from the values currently in the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using GalvaRix;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace GarbeZa.Forms
{
	[PermissionSet(SecurityAction.Demand, Name="FullTrust")]
	[ComVisible(true)]
	public partial class RoomingList : System.Windows.Forms.Form
	{
		CInfoToken _Token;
		short _iItemId;
		int _iOrderId;
		int _iActiveDays;
		eOrderLineType_t _eLineType;
		/// <summary>
		/// Staff discount percent; reset to 50 on every document load and replaced by the item's
		/// cStaffDiscountPercent parameter when that parses as an integer.
		/// </summary>
		decimal _cStaffDiscountPercent = 50;
		CMdb _mdb;
		BCDBInterface _DBInterface;
		CRoomingList _RoomingList;
		DataSet _dsSubItems;
		/// <summary>
		/// Room names of this item, ordered by name, queried once and then reused by every LoadGui
		/// and RefreshGui call.
		/// </summary>
		DataSet _dsRoomsLIst;
		/// <summary>
		/// Vacancy per sub-item; rebuilt on each LoadGui and filled by el_Click for the clicked
		/// bulk's dates before its dropdown is populated.
		/// </summary>
		public CSubItems_and_Rooms_Vacancy _SIs_Rooms;
		DateTime _dtStart;
		DateTime _dtEnd;

		/// <summary>
		/// When IsOn is true, el_Click fills the dropdown without showing the Loading window.
		/// </summary>
		CFalseAlarm _FalseAlarm;
		bool _bNeedUpdate;
		/// <summary>
		/// Controls whether RefreshGui tells the XSL to render prices and whether SetTotals sums
		/// and writes price totals.
		/// </summary>
		bool _bShowPrices = true;
		/// <summary>
		/// Empty means RefreshGui loads RoomingList.xsl as is; otherwise the field name is written
		/// into a temporary copy of it.
		/// </summary>
		string _sSortField = "";
		/// <summary>
		/// "number" makes RefreshGui replace the numeric sort placeholder; any other value replaces
		/// the text one.
		/// </summary>
		string _sSortFieldDataType = "";
		HtmlElement _el_SortCol;
		/// <summary>
		/// Sub-item definitions loaded once; SetTotals uses them to find sub-items managed by bed
		/// or as dorms.
		/// </summary>
		CSubItemList _lstSubItems;
		/// <summary>
		/// Created only in online mode; otherwise it stays null when passed to CDBInterface.
		/// </summary>
		CWebService _Service;
		int _giDialogResult = -1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.WebBrowser webBrowser1;

		/// <summary>
		/// Stores the order context and builds the data interface; nothing is loaded here, because
		/// loading waits for the page in webBrowser1 to finish.
		/// </summary>
		public RoomingList(CInfoToken a_Token, short a_iItemId, int a_iOrderId, eOrderLineType_t a_eLineType, CMdb a_mdb)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_Token = a_Token;
			_iItemId=a_iItemId;
            _iOrderId = a_iOrderId;
			_eLineType = a_eLineType;
			_mdb=a_mdb;
			if (_Token.eAppMode == AppMode.OnLine)
			{
				_Service = new CWebService(_Token);
			}
            _DBInterface = new CDBInterface(_mdb, _Service, _Token.Cache);

			// Only Esh keeps the designer's right-to-left layout; every other language switches
			// the form to left-to-right.
			if(_Token.eLang!=eLang_t.Esh)
			{
				this.RightToLeft = System.Windows.Forms.RightToLeft.No;
			}

			this.Text = _mdb.Translate(this.Text, _Token.eLang);
		}

		/// <summary>
		/// Restores the saved window bounds and loads the HTML template into the browser; the rest
		/// of the setup runs in webBrowser1_DocumentCompleted.
		/// </summary>
		private void RoomingList_Load(object sender, System.EventArgs e)
		{
			// Makes the form's public members callable from page script as window.external, which
			// is why the class is marked ComVisible.
			webBrowser1.ObjectForScripting = this;
			string[] _size;
			string sHtml;
			try
			{
				// The parameter is read as "width,height,left,top". A missing parameter, too few
				// parts or a non-number is swallowed, and the form keeps its designer bounds.
				_size = _mdb.GetParam(this.Name+"Size").Split(Convert.ToChar(","));
				Height = Convert.ToInt32(_size[1]);
				Width = Convert.ToInt32(_size[0]);
				Left = Convert.ToInt32(_size[2]);
				Top = Convert.ToInt32(_size[3]);

			}
			catch 
			{
			}

			sHtml = (CWasMisc.InnerHTML("RoomingList.htm", _mdb, _Token, _Token.eLang));
            // The template calls plain function names; each rewrite routes the call to this form's
            // method of that name. Dbl_Click maps to the method DblClick.
            sHtml = sHtml.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
            sHtml = sHtml.Replace("Dbl_Click(this.id)", "window.external.DblClick(this.id)");
            sHtml = sHtml.Replace("On_Click(", "window.external.On_Click(");

			sHtml = sHtml.Replace("On_Activate", "window.external.On_Activate");
            sHtml = sHtml.Replace("OnBlur(", "window.external.OnBlur(");
			sHtml = sHtml.Replace("ddl_Change(this.id)","window.external.ddl_Change(this.id)");
			// Image and CSS paths become the token's directories, and the default stylesheet is
			// swapped for Hotel.css.
			sHtml = sHtml.Replace("Images/",_Token.sImagesDir);
            sHtml = sHtml.Replace("Css\\", _Token.sCssDir);
			sHtml = sHtml.Replace("Default.css","Hotel.css");

			webBrowser1.DocumentText = sHtml;
			// The document is not ready as soon as DocumentText is set; this handler is what goes
			// on to run LoadGui.
			webBrowser1.DocumentCompleted+=new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
		}

		void LoadGui()
		{
			LoadGui(false);
		}
        /// <summary>
        /// Builds the header part of the page from _RoomingList (order id, group, dates, price
        /// level, currency, board base, seats, tariff type), then calls RefreshGui for the line
        /// rows. The sub-item dataset, sub-item list and room list are loaded only on the first
        /// call. The vacancy helper and _FalseAlarm are recreated on every call.
        /// </summary>
        void LoadGui(bool bNoNeedLoadDataFromDB)
		{
			// A new CRoomingList is created unless bNoNeedLoadDataFromDB is true and one already
			// exists. With bNoNeedLoadDataFromDB true, nothing is loaded into it here.
			if (!bNoNeedLoadDataFromDB || _RoomingList == null)
				_RoomingList = new CRoomingList();
			_FalseAlarm = new CFalseAlarm();
			_SIs_Rooms = new CSubItems_and_Rooms_Vacancy(_Token, _mdb, _iItemId);
            if (_dsSubItems == null)
            {
                _dsSubItems = _mdb.dsSubItemList(false, _iItemId);
            }

			if (_lstSubItems == null)
			{
				_lstSubItems = new CSubItemList();
				_lstSubItems.LoadFromDB(_DBInterface, _iItemId);

			}
			HtmlElement el;

			#region _dsRoomsLIst
			// The query is built on every call but runs only while _dsRoomsLIst is still null.
			string sql = string.Format("select iRoomId, sRoomName from tblSIRoomsNames where iItemId = {0} Order by sRoomName"
				, _iItemId);
			if (_dsRoomsLIst == null)
			{
				_dsRoomsLIst = _mdb.ds(sql);
			}
			#endregion

			if (!bNoNeedLoadDataFromDB)
			{
                // Loads through a new CDBInterface built on _mdb alone, not the shared
                // _DBInterface that carries the web service and cache.
                _RoomingList.LoadFromDB(new CDBInterface(_mdb), _iItemId, _iOrderId, _eLineType);
			}

			#region lbliOrderId
			el = webBrowser1.Document.GetElementById("lbliOrderId");
			el.InnerHtml= _RoomingList.iOrderId.ToString();
			// For line types other than Reservation, the order label shows the translated type
			// name and the check-out button "btCheckOut;1" is disabled.
			if (_eLineType != eOrderLineType_t.Reservation)
			{
				el= webBrowser1.Document.GetElementById("tdlblOrderId");
				el.InnerHtml = _Token.Dictionary.Translate(_eLineType.ToString())+":";
				el= webBrowser1.Document.GetElementById("btCheckOut;1");
				el.SetAttribute("disabled", "disabled");;

            }

            #endregion
            #region lblGroupName
            el = webBrowser1.Document.GetElementById("lblGroupName");
			el.InnerHtml = _RoomingList.sGroupName;
            #endregion

            #region lblDates
            _dtStart = _RoomingList.dtStart;
			_dtEnd = _RoomingList.dtEnd;
			el = webBrowser1.Document.GetElementById("lblDates");
			// The end date shown is dtEnd plus one day, and nights count inclusively. With dtEnd
			// two days after dtStart, the label runs from dtStart to dtEnd+1 and reads 3 Nights.
			el.InnerHtml = _dtStart.ToShortDateString()+" - "+_dtEnd.AddDays(1).ToShortDateString()+", "+((_dtEnd-_dtStart).Days+1)+" "+_mdb.Translate("Nights",_Token.eLang);

            #endregion

            #region PriceLevels
            sql = "SELECT iPriceLevel, sDesc FROM PriceLevels";
			sql+=" WHERE bActive = 1 and iItemId = " + _iItemId;
			sql += " ORDER BY iPriceLevel";
			DataSet ds = _mdb.ds(sql);

			// The list starts with a "select" placeholder valued -1, then a fixed Internet option
			// keyed 254, then this item's active price levels in iPriceLevel order. A null or
			// empty dataset adds only the first two.
			webBrowser1.Document.InvokeScript("AddOption2", new object[] { "ddliPriceLevel",  _mdb.Translate("select", _Token.eLang)+" "+_mdb.Translate("PriceLevel", _Token.eLang), "-1", true.ToString()});
			webBrowser1.Document.InvokeScript("AddOption2", new object[] { "ddliPriceLevel", _Token.Dictionary.Translate("Internet"), "254"});
			for (int i=0; ds!=null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
			{
				DataRow dr = ds.Tables[0].Rows[i];
				webBrowser1.Document.InvokeScript("AddOption2", new object[] { "ddliPriceLevel", dr["sDesc"].ToString(), dr["iPriceLevel"].ToString(), false.ToString()});
			}


			el = webBrowser1.Document.GetElementById("ddliPriceLevel");
			el.SetAttribute("value", _RoomingList.iPriceLevel.ToString());
			// PrevValue is read back from the element rather than copied from the list, so it
			// holds whatever value the dropdown actually took.
			el.SetAttribute("PrevValue", el.GetAttribute("value"));

			#endregion
			#region Currency
			el = webBrowser1.Document.GetElementById("ddliCurrency");
			el.SetAttribute("value", _RoomingList.iCurrency.ToString());
			el.SetAttribute("PrevValue", el.GetAttribute("value"));

			#endregion

			#region btMoreBoardBase & btGroupBoardBase
			// Board options use the token's item id. If building the list throws, the dropdown
			// keeps no board options, but the list's board value is still assigned below.
			GalvaRix.CSpecialBoards _Boards = new GalvaRix.CSpecialBoards(_Token.Item.iItemId, _DBInterface);
			bool IsBuyingPriceCalc = false;
			try
			{
				ArrayList lstBoards = _Boards.GetBoardsListForDdl(eBoardDesc_t.LongDesc, IsBuyingPriceCalc);
				el = webBrowser1.Document.GetElementById("ddliBoardBase");
				for (int i = 0; i < lstBoards.Count; i++)
				{
					CListItem li = (CListItem)lstBoards[i];
					webBrowser1.Document.InvokeScript("AddOption", new object[] { el.Id, li.sText, li.sKey });
				}

			}
			catch (Exception)
			{
			}
			el = webBrowser1.Document.GetElementById("ddliBoardBase");
            el.SetAttribute("value", ((int)_RoomingList.eBoardBase).ToString());
            el.SetAttribute("PrevValue", el.GetAttribute("value"));

            #endregion

            #region btSeats
            // The seats button may be missing from the template; a failure here is swallowed so
            // the remaining fields still load.
            try
			{
				el = webBrowser1.Document.GetElementById("btSeats");
				el.SetAttribute("sSeats", _RoomingList.sSeats);
				el.SetAttribute("PrevValue", el.GetAttribute("value"));

			}
			catch{}

			#endregion

			#region ddliTariffType
			el = webBrowser1.Document.GetElementById("ddliTariffType");
			el.SetAttribute("value", ((int)_RoomingList.eTariffType).ToString());
			el.SetAttribute("PrevValue", el.GetAttribute("value"));

			#endregion

			RefreshGui();
		}

		/// <summary>
		/// Writes _RoomingList as XML, adds the price and order-type flags, and transforms it with
		/// RoomingList.xsl into the "Content" element. It then fills the per-line board dropdowns,
		/// each bulk's meal plan and filter boxes, and the night-price buttons, and finishes with
		/// SetTotals. It relies on LoadGui having created _RoomingList and the cached datasets.
		/// </summary>
		void RefreshGui()
		{
            #region SetData
            HtmlElement el;
            System.Xml.XmlDataDocument xmldoc;
			StringWriter sw = new StringWriter (new System.Text.StringBuilder());

			string sXML = _RoomingList.sXML(_mdb, false, _dsSubItems, _dsRoomsLIst);
			// Both flags are inserted right after "<root>", so the second insert lands in front of
			// the first and root begins with iOrderType and then bShowPrices.
			sXML = sXML.Replace("<root>", "<root><bShowPrices>" + (_bShowPrices ? '1' : '0') + "</bShowPrices>");
			sXML = sXML.Replace("<root>", "<root><iOrderType>" + ((int)_eLineType).ToString() + "</iOrderType>");
			

			sw = new StringWriter(new StringBuilder());
			xmldoc = new XmlDataDocument();//get document from orginal XML
			xmldoc.LoadXml(sXML);

			XslCompiledTransform xsl = new XslCompiledTransform();
			
			String XslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "RoomingList.xsl");

			if (_sSortField.Length == 0)
			{
				xsl.Load(XslPath);
			}
			else
			{
				// For sorting, the XSL template is parsed, and its placeholder SortByNumder_1 or
				// SortByText_1 is replaced with the field name. The result is written to a
				// _tmp.xsl file beside the original, overwriting any earlier copy, and that file
				// is loaded.
				CHtmlTemplateParser parser = new CHtmlTemplateParser();
				parser.sTemplateFileName = XslPath;

				string s = Convert.ToString(parser.GetParsedHtmlFile());
				if (_sSortFieldDataType == "number")
				{
					s = s.Replace("SortByNumder_1",_sSortField);

				}
				else
				{
					s = s.Replace("SortByText_1",_sSortField);
                }

                StreamWriter writer1 = new StreamWriter(XslPath.Replace(".xsl", "_tmp.xsl"), false, Encoding.UTF8);
				writer1.WriteLine(s);
				writer1.Close();
				xsl.Load(XslPath.Replace(".xsl", "_tmp.xsl"));

			}

			try
			{
				// A failed transform is logged together with the XML, and Content then receives
				// whatever the writer holds.
				xsl.Transform(xmldoc,null, sw);

			}
			catch(Exception x) 
			{
				CLogger.LogErr("Cleanings.frmSimpleHtml: sXml="+sXML, x);
			}
			

			StringBuilder sb = sw.GetStringBuilder();
 
			// The generated HTML comes from the XSL, not the template, so the image path and the
			// handler calls need the same window.external rewrites as in Load.
			sb.Replace("Images/",_Token.sImagesDir);
			sb.Replace("bt_Click", "window.external.bt_Click");
			sb.Replace("Dbl_Click", "window.external.DblClick");
			sb.Replace("ddl_Change(this.id)","window.external.ddl_Change(this.id)");
			sb.Replace("ddl_Click(this.id)","window.external.ddl_Click(this.id)");
            sb.Replace("OnBlur(", "window.external.OnBlur(");
            sb.Replace("On_KeyDown(", "window.external.On_KeyDown(");

            string innerHtml = sb.ToString();
			el = webBrowser1.Document.GetElementById("Content");
			el.InnerHtml = innerHtml;
			#endregion

			#region LineBoardBase
			int iOrder;
			CRoomingList_BulkLine rlb;
			string sql;
			iOrder=0;
			for (int ib = 0; ib < _RoomingList.lstBulks.Count; ib++)
			{
				rlb = _RoomingList.lstBulks[ib];
				for (iOrder = 0; iOrder < rlb.lstLines.Count; iOrder++)
				{
					GalvaRix.CSpecialBoards _LineBoards = new GalvaRix.CSpecialBoards(_iItemId, _DBInterface);
					bool bIsBuyingPriceCalc = false;
					// Per-line board dropdowns have ids of the form "ddliBoardBase;bulk;line".
					// Rows the XSL did not render return null and are skipped.
					el = webBrowser1.Document.GetElementById("ddliBoardBase;" + ib.ToString() + ";" + iOrder.ToString());
					if (el != null)
					{
						try
						{
							ArrayList lstBoards = _LineBoards.GetBoardsListForDdl(eBoardDesc_t.ShortDesc, bIsBuyingPriceCalc);
							for (int i = 0; i < lstBoards.Count; i++)
							{
								CListItem item = (CListItem)lstBoards[i];
								webBrowser1.Document.InvokeScript("AddOption", new object[] { el.Id, item.sText, item.sKey });
							}
						}
						catch (Exception)
						{
						}
						el = webBrowser1.Document.GetElementById("ddliBoardBase;" + ib.ToString() + ";" + iOrder.ToString());
						if (el != null)
						{
							// The value is set from the element's PrevValue attribute after the
							// options are added, so it can match one of them.
							el.SetAttribute("value", el.GetAttribute("PrevValue"));
						}
					}
				}
			}
			#endregion

			#region MealsPlan
			// iOrder is 0 here and is not changed, so only the first line of each bulk is looked
			// up. Bulks with no lines skip the meal plan and the filter boxes below.
			iOrder=0;
			for (int ib = 0; ib < _RoomingList.lstBulks.Count; ib++)
			{
				EldeTro.CMealsPlan _MealsPlan = new EldeTro.CMealsPlan(new EZdb.CDBInterface(_mdb));
				_MealsPlan.lst = new ArrayList();
				rlb = _RoomingList.lstBulks[ib];

				if (_RoomingList.lstBulks[ib].lstLines.Count > iOrder)
				{
					CRoomingListLine li = _RoomingList.lstBulks[ib].lstLines[iOrder];
					sql = string.Format("select * from MealsPlan where iItemId = {0} and iReservationsLineId = {1} and bActive=1 order by iIndex"
						, _iItemId
						, li.iReservationsLineId);

					DataSet dsOrder = _mdb.ds(sql);
					// If the first line has no active meal plan, the bulk's last line is tried
					// instead. Message 1140 is shown only when that last line does have one.
					if (dsOrder.Tables[0].Rows.Count == 0)//we try to get the last line
					{
						int iLastLine = _RoomingList.lstBulks[ib].lstLines.Count-1;
						li = _RoomingList.lstBulks[ib].lstLines[iLastLine];
						sql = string.Format("select * from MealsPlan where iItemId = {0} and iReservationsLineId = {1} and bActive=1 order by iIndex"
							, _iItemId
							, li.iReservationsLineId);

						dsOrder = _mdb.ds(sql);
						if (dsOrder.Tables[0].Rows.Count > 0)
						{
							CMsg.Show(_Token, _mdb.Msg(1140, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
						}

					}

					for (int i = 0; i < dsOrder.Tables[0].Rows.Count; i++)
					{
						CMealPlanLine line = new CMealPlanLine();
						line.iItemId = Convert.ToInt16(dsOrder.Tables[0].Rows[i]["iItemId"]);
						line.iReservationsLineId = Convert.ToInt32(dsOrder.Tables[0].Rows[i]["iReservationsLineId"]);
						line.iIndex = Convert.ToInt16(dsOrder.Tables[0].Rows[i]["iIndex"]);
						line.iMeals = Convert.ToInt16(dsOrder.Tables[0].Rows[i]["iMeals"]);
						// Rows arrive ordered by iIndex, and filler lines are added so that each
						// line's position in lst equals its iIndex. Rows with iIndex 0 and 2 give
						// [row0, filler 1, row2]. A repeated iIndex is simply appended at the next
						// position.
						while (line.iIndex > _MealsPlan.lst.Count)
						{
							CMealPlanLine x = new CMealPlanLine();
							x.iItemId = Convert.ToInt16(dsOrder.Tables[0].Rows[i]["iItemId"]);
							x.iReservationsLineId = Convert.ToInt32(dsOrder.Tables[0].Rows[i]["iReservationsLineId"]);
							x.iIndex = Convert.ToInt16(_MealsPlan.lst.Count);
							_MealsPlan.lst.Add(x);
						}


						_MealsPlan.lst.Add(line);
					}

					el = webBrowser1.Document.GetElementById("btMealsPlan;" + ib.ToString());
					el.SetAttribute("value", _MealsPlan.ToString()) ;
					el.SetAttribute("PrevValue", _MealsPlan.ToString()) ;
					if (_MealsPlan.ToString().Length > 0)
					{
						// "Exists.png" is first reduced to ".png" and then every ".png" becomes
						// "Exists.png". This way both "btX.png" and "btXExists.png" end up as
						// "btXExists.png", never with the suffix twice.
						el.SetAttribute("src", el.GetAttribute("src").Replace("Exists.png", ".png").Replace(".png", "Exists.png"));
					}


					// The filter values belong to the whole list but are written into each bulk's
					// filter boxes. Any non-empty or positive filter gets a red border so it is
					// noticeable.
					el = webBrowser1.Document.GetElementById("tbsAdultsFilter;" + ib.ToString());
					if (el != null)
					{
						el.SetAttribute("value", _RoomingList.sFilter_Adults);
						if (_RoomingList.sFilter_Adults.Length > 0)
						{
							el.Style="width:85%;border:2px solid red" ;
						}
					}


					el = webBrowser1.Document.GetElementById("tbsChildsFilter;" + ib.ToString());
					if (el != null)
					{
						el.SetAttribute("value", _RoomingList.sFilter_Childs);
						if (_RoomingList.sFilter_Childs.Length > 0)
						{
							el.Style="width:85%;border:2px solid red" ;
						}
					}

					el = webBrowser1.Document.GetElementById("tbsClientNameFilter;" + ib.ToString());
					if (el != null)
					{
						el.SetAttribute("value", _RoomingList.sFilter_sClientName);
						if (_RoomingList.sFilter_sClientName.Length > 0)
						{
							el.Style="width:85%;border:2px solid red" ;
						}
					}

					el = webBrowser1.Document.GetElementById("ddliFilterSubItemId;" + ib.ToString());
					if (el != null)
					{
						el.SetAttribute("value", _RoomingList.iFilter_SubItemId.ToString());
						if (_RoomingList.iFilter_SubItemId > 0)
						{
							el.Style="width:85%;border:2px solid red;background-color:red" ;
						}
					}

					el = webBrowser1.Document.GetElementById("ddliFilterRoomId;" + ib.ToString());
					if (el != null)
					{
						el.SetAttribute("value", _RoomingList.iFilter_RoomId.ToString());
						if (_RoomingList.iFilter_RoomId > 0)
						{
							el.Style="width:85%;border:2px solid red;background-color:red" ;
						}
					}
				}
			}
			#endregion

			#region NightPrice
			// One night-price list is reused and reloaded through FromString for each line that
			// has per-night prices. Such lines get an orange button.
			CResNightPriceList _NightPrices = new CResNightPriceList(new CDBInterface(_mdb));
			for (int ib = 0; ib < _RoomingList.lstBulks.Count; ib++)
			{
				rlb = _RoomingList.lstBulks[ib];
				for (iOrder = 0; iOrder < rlb.lstLines.Count; iOrder++)
				{
					CRoomingListLine li = _RoomingList.lstBulks[ib].lstLines[iOrder];
					if (li.bNightPrice)
					{
						_NightPrices.FromString(li.sNightPrice);
						el = webBrowser1.Document.GetElementById("btNightPrice;" + ib.ToString() + ";" + iOrder.ToString());
						if (el != null)
						{
							el.SetAttribute("value", _NightPrices.ToString());
							el.SetAttribute("PrevValue", el.GetAttribute("value")) ;
							el.SetAttribute("src", el.GetAttribute("src").Replace("btMore.png", "btMoreOrange.png"));

							// When the number of persons varies by night, the person dropdowns and
							// the unit price are locked. A varying board base alone locks only the
							// unit price.
							if (!_NightPrices.bAllSamePersons)
							{
								el = webBrowser1.Document.GetElementById("ddlAdults;" + ib.ToString() + ";" + iOrder.ToString());
								el.SetAttribute("disabled", "disabled") ;
								el = webBrowser1.Document.GetElementById("ddlChilds;" + ib.ToString() + ";" + iOrder.ToString());
								el.SetAttribute("disabled", "disabled"); 
								el = webBrowser1.Document.GetElementById("ddlInfants;" + ib.ToString() + ";" + iOrder.ToString());
								el.SetAttribute("disabled", "disabled") ;
								el = webBrowser1.Document.GetElementById("tbcUnitPrice;" + ib.ToString() + ";" + iOrder.ToString());
								if (el != null) el.SetAttribute("disabled", "disabled") ;
							}

							if (!_NightPrices.bAllSameBoardBase || !_NightPrices.bAllSamePersons)
							{
								el = webBrowser1.Document.GetElementById("tbcUnitPrice;" + ib.ToString() + ";" + iOrder.ToString());
								if (el != null)el.SetAttribute("disabled", "disabled") ;
							}
						}
					}
				}
			}
			#endregion

			#region call SetTotals()
			SetTotals();
			#endregion

		}

		/// <summary>
		/// Fills a sub-item dropdown only when it is clicked. A dropdown whose name is "NeedFill"
		/// and differs from its value gets options for sub-items still vacant in its bulk's dates.
		/// Afterwards every other sub-item dropdown is marked NeedFill, so its next click
		/// recomputes options with this selection counted. The element id is expected to have the
		/// form "name;bulk;line".
		/// </summary>
		private void el_Click(object sender, System.Windows.Forms.HtmlElementEventArgs e)
		{
			string[] prms = ((HtmlElement)sender).Id.Split(Convert.ToChar(";"));

			int iLineIndex;
			int iBulkIndex;
			HtmlElement el;
			el = webBrowser1.Document.GetElementById(((HtmlElement)sender).Id.ToString());
			string Name = el.GetAttribute("name");
			string Value = el.GetAttribute("value"); 
			short iLinesCount=0;

			// Total number of lines across all bulks, passed to CountHowManySelected.
			for (int i=0; i<_RoomingList.lstBulks.Count; i++)
			{
				iLinesCount+=Convert.ToInt16(_RoomingList.lstBulks[i].lstLines.Count);
			}
			if (Name != Value && Name =="NeedFill")
			{
				Loading loading=null;
				try  
				{
					this.Cursor = new Cursor(Cursor.Current.Handle);
					
					Point pt=Cursor.Position;
					if (! _FalseAlarm.IsOn)
					{
						loading = new Loading(_Token, _mdb, pt.X-5, pt.Y-5);
						loading.Show();
						System.Threading.Thread.Sleep(150);
					}
					iBulkIndex=Convert.ToInt32(prms[1]);
					iLineIndex = Convert.ToInt32(prms[2]);
					int iSubItemId_old = 0;
					try
					{
						iSubItemId_old = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulkIndex.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value"));
					}
					catch {}
					HtmlElement elBulkHeader = webBrowser1.Document.GetElementById("BulkHeader;" + iBulkIndex.ToString());
					DateTime dtFrom = Convert.ToDateTime(elBulkHeader.GetAttribute("dtStart"));
					DateTime dtTo = Convert.ToDateTime(elBulkHeader.GetAttribute("dtCheckOut"));
					// The vacancy window runs from the bulk's start day at 15:00 to its check-out
					// day at 11:00.
					dtFrom = dtFrom.AddHours(15);
					dtTo = dtTo.AddHours(11);
					_SIs_Rooms.Fill(eOrderLineType_t.Reservation, _iOrderId, dtFrom, dtTo, _iActiveDays);

					// Index 0 holds a "Choose" option valued 0. A sub-item is offered only while
					// its vacancy exceeds the rooms already selected for it on other lines, and
					// none are offered when IsResComplex() is true.
					webBrowser1.Document.InvokeScript("AddOption", new object[] { el.Id.ToString(), _mdb.Translate("Choose", _Token.eLang), "0"});
					for (int i = 0; i < _SIs_Rooms.lstSubItems.Count; i++)
					{
						if (_SIs_Rooms.lstSubItems[i].iVacancy > 0 && ! IsResComplex())
						{
							int iSelected=0;
							iSelected = CountHowManySelected(iLinesCount, _SIs_Rooms.lstSubItems[i].iSubItemId, iBulkIndex, iLineIndex, _SIs_Rooms.lstSubItems[i].bDorm);
							if (_SIs_Rooms.lstSubItems[i].iVacancy > iSelected)
							{

								webBrowser1.Document.InvokeScript("AddOption", new object[] { el.Id.ToString(), _SIs_Rooms.lstSubItems[i].sName, _SIs_Rooms.lstSubItems[i].iSubItemId.ToString()});
							}

						}
					}

					// Restores the previous selection. Setting name equal to value stops this
					// dropdown from counting as NeedFill until another dropdown's click marks it
					// again.
					el.SetAttribute("value", Value) ;
					el.SetAttribute("name", Value) ;
					el = webBrowser1.Document.GetElementById("ddlSubItemId;0;0");
					int iBulk = 0;
					// Walks bulks from 0 and lines from 0 until an id is missing. A name that
					// already contains NeedFill is kept; any other name becomes NeedFill.
					while (el != null)
					{
						el = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk.ToString() + ";0");
						int iLine = 0;
						while (el != null)
						{
							
							el = webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk.ToString() + ";"+ iLine.ToString());
							if (el != null)
							{
								if(iBulk != iBulkIndex || iLine != iLineIndex)
								{
                                    string sName = el.GetAttribute("name");
									if (sName.IndexOf("NeedFill") == -1)
									{
                                        sName = "NeedFill";
									}
                                    el.SetAttribute("name", sName);
								}
							}
							iLine++;
						}
						iBulk++;
						el = webBrowser1.Document.GetElementById("ddlSubItemId;" +(iBulk).ToString() + ";0");
					}

				}
				catch 
				{
				}
				finally
				{
					if (loading != null)
					{
						loading.Close();
						loading.Dispose();
					}
				}
				return;

			}
		}


		/// <summary>
		/// Changes only the in-memory filter and re-renders; nothing is reloaded from the database.
		/// </summary>
		void SetFilter_iAdults(short iAdults)
		{

			_RoomingList.sFilter_Adults = iAdults.ToString();
			RefreshGui();
		}

		private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			try
			{
				// A missing or non-boolean parameter leaves prices shown.
				_bShowPrices = Convert.ToBoolean(_mdb.GetParam("bRoomingListShowPrices"));

			}
			catch 
			{
			}
			_cStaffDiscountPercent=  50;
			if (_mdb.GetParam(_iItemId, "cStaffDiscountPercent") != null)
			{
				try
				{
					_cStaffDiscountPercent = Convert.ToInt32(_mdb.GetParam(_iItemId, "cStaffDiscountPercent"));

				}
				catch { }
			}

			// With prices hidden, the second price radio is checked and the price parameter row is
			// hidden before the lines are rendered.
			if (!_bShowPrices)
			{
				HtmlElement el = webBrowser1.Document.GetElementById("rdPrices_2");
				el.SetAttribute("checked", "checked");

				el = webBrowser1.Document.GetElementById("trPriceParams");
				webBrowser1.Document.InvokeScript("Hide", new object[] { el.Id });
			}
			LoadGui();


			// The box is checked only when the parameter equals "True" exactly, the text of
			// true.ToString(); any other value leaves it unchecked.
			webBrowser1.Document.GetElementById("bAutoBlock").SetAttribute("checked", _mdb.GetParam("bAutoBlock") == true.ToString() ? "checked" : "");


		}

		/// <summary>
		/// Recomputes totals from the values currently in the page, not from _RoomingList, so
		/// unsaved edits are counted. Each bulk gets its own adult, child, infant, room and price
		/// labels, and the ids ending in ";-1" hold the grand totals.
		/// </summary>
		void SetTotals()
		{
			HtmlElement el;
			int iAllTotalAdults=0;
			int iAllTotalChilds=0;
			int iAllTotalInfants=0;
			int iAllTotalRows=0;
			int iTotalAdults;
			int iTotalChilds;
			int iTotalInfants;
			int iTotalRows;
			int iTotalRooms=0;
			decimal cPrice;
			decimal cAllTotalPrice = 0;
			CRoomingList_BulkLine li;
			List<int> lstSubItemIdNoNeedToAdd = new List<int>();

			for (int i=0; i < _RoomingList.lstBulks.Count; i++)
			{
				
				iTotalAdults = 0;
				iTotalRows = 0;
				iTotalChilds = 0;
				iTotalInfants = 0;
				cPrice =0;

				li = _RoomingList.lstBulks[i];

				for (int ii= 0; ii <li.lstLines.Count; ii++)
				{
					el = webBrowser1.Document.GetElementById("ddlAdults;" + i.ToString() + ";" + ii.ToString());
					// Lines whose adults dropdown is not in the page add nothing and do not
					// advance the row numbering.
					if (el != null)
					{
						iTotalRows += 1;
						iAllTotalRows += 1;

						int iSubItemId = li.lstLines[ii].iSubItemId;

						bool bCountRoom = true;
						if (iSubItemId > 0)
						{
							// Lines on a sub-item managed by bed or as a dorm count as one room
							// per sub-item across all bulks. Three lines on dorm sub-item 7 add
							// one room.
							if (_lstSubItems.GetSI(iSubItemId).bMngByBed || _lstSubItems.GetSI(iSubItemId).bDorm)
							{
								if (lstSubItemIdNoNeedToAdd.IndexOf(iSubItemId) != -1)
								{
									//We not needed to add
									bCountRoom = false;
								}
								else
								{
									lstSubItemIdNoNeedToAdd.Add(iSubItemId);
								}
							}
						}
						if (bCountRoom)
						{
							iTotalRooms++;
						}
						el = webBrowser1.Document.GetElementById("lbl;" + i.ToString() + ";" + ii.ToString());
						el.InnerHtml=(iTotalRows.ToString()+".");

						el = webBrowser1.Document.GetElementById("ddlAdults;" + i.ToString() + ";" + ii.ToString());
						// An empty or non-numeric value is skipped by the catch, so it counts as
						// zero.
						try {iTotalAdults += Convert.ToInt32(el.GetAttribute("value"));}catch{}
						try {iAllTotalAdults += Convert.ToInt32(el.GetAttribute("value"));}catch{}
						el = webBrowser1.Document.GetElementById("ddlChilds;" + i.ToString() + ";" + ii.ToString());
						try {iTotalChilds += Convert.ToInt32(el.GetAttribute("value"));}catch{}
						try {iAllTotalChilds += Convert.ToInt32(el.GetAttribute("value"));}catch{}
						el = webBrowser1.Document.GetElementById("ddlInfants;" + i.ToString() + ";" + ii.ToString());
						try {iTotalInfants += Convert.ToInt32(el.GetAttribute("value"));}catch{}
						try {iAllTotalInfants += Convert.ToInt32(el.GetAttribute("value"));}catch{}
						if (_bShowPrices)
						{
							el = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString() + ";" + ii.ToString());
							try {cPrice += Convert.ToDecimal(el.GetAttribute("value"));}catch{}
							try {cAllTotalPrice += Convert.ToDecimal(el.GetAttribute("value"));}catch{}
						}
                    }

				}
				el = webBrowser1.Document.GetElementById("lbliTotalAdults;" + i.ToString());
				el.InnerHtml = iTotalAdults.ToString();

				el = webBrowser1.Document.GetElementById("lbliTotalChilds;" + i.ToString());
				el.InnerHtml = iTotalChilds.ToString();

				el = webBrowser1.Document.GetElementById("lbliTotalInfants;" + i.ToString());
				el.InnerHtml = iTotalInfants.ToString();

				el = webBrowser1.Document.GetElementById("lbliTotalRows;" + i.ToString());
				el.InnerHtml = iTotalRooms.ToString();


				if (_bShowPrices)
				{
					el = webBrowser1.Document.GetElementById("lblcTotalPrice;" + i.ToString());
					// Prices are shown with two decimals and group separators in the current
					// culture.
					el.InnerHtml = cPrice.ToString("N2");
				}
			}
			el = webBrowser1.Document.GetElementById("lbliTotalAdults;-1");
			el.InnerHtml = iAllTotalAdults.ToString();

			el = webBrowser1.Document.GetElementById("lbliTotalChilds;-1");
			el.InnerHtml = iAllTotalChilds.ToString();

			el = webBrowser1.Document.GetElementById("lbliTotalInfants;-1");
			el.InnerHtml = iAllTotalInfants.ToString();

			el = webBrowser1.Document.GetElementById("lbliTotalRows;-1");
			el.InnerHtml = iAllTotalRows.ToString();

			if (_bShowPrices)
			{
				el = webBrowser1.Document.GetElementById("lblcTotalPrice;-1");
				el.InnerHtml = cAllTotalPrice.ToString("N2");
			}
		}
	}
}
