/*
 * Shows coupon rows from an Excel file in an HTML grid inside a WebBrowser, lets the user correct
 * them, and writes them to the database as coupon types, coupon companies and join links. The rows
 * are parsed lazily from File on first access to ImportCoupon. Each row is matched against
 * existing coupon types, either by benefit code or by description plus company. The rows are then
 * serialized to XML and turned into HTML by an XSL transform. The form is the page's
 * ObjectForScripting, so script calls to window.external.bt_Click and ddl_Change reach the public
 * methods, which edit the cached row list and re-render the grid. mdb, Token, Service, Company and
 * File must be set before the form loads, because loading, rendering and parsing all read them.
 */
using ExcelDataReader;
using EldeTro;
using EldeTro.Cache;
using EZdb;
using CalvoNix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

namespace GarbeZa.Forms
{
    /// <summary>
    /// ComVisible is required for the WebBrowser to expose this form to page script as
    /// window.external.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ImportCoupons : Form
	{
		public ImportCoupons() { InitializeComponent(); }
		/// <summary>
		/// Picks the column layout used when parsing the file and the name shown in the header;
		/// only DTS and ICMEGA have column mappings, so other values give rows with no parsed
		/// fields.
		/// </summary>
		public eExternalCouponCompanies Company { get; set; }
		public CMdb mdb { get; set; }
		public EZMisc.CInfoToken Token { get; set; }
		public CWebService Service { get; set; }
		/// <summary>
		/// Path of the spreadsheet, opened read-only the first time ImportCoupon is read.
		/// </summary>
		public string File { get; set; }
		
		private CDBInterface _Data;
        /// <summary>
        /// Cached parsed rows; null means the next read of ImportCoupon parses the file again.
        /// </summary>
        private List<ImportCoupon> _ImportCoupon;
        private IContainer components;
        private WebBrowser webBrowser1;

        /// <summary>
        /// Created on first use so that mdb, Service and Token, which are set after construction,
        /// are already in place; Token must be non-null by then.
        /// </summary>
        private CDBInterface Data
        {
            get
            {
                if(this._Data == null)
                    this._Data = new CDBInterface(mdb, Service, Token.Cache );
                return this._Data;
            }
        }
        /// <summary>
        /// Restores the saved window geometry, loads the page template and rewrites its handler
        /// names so inline calls go through window.external; the outer catch swallows any failure,
        /// which leaves the browser empty.
        /// </summary>
        private void OnLoad(Object sender, EventArgs e)
        {
            try
            {
				webBrowser1.ObjectForScripting = this;
                this.Text = Data.Translate(this.Name, Token.eLang);
                try
                {
                    // The value is stored by OnResizeEnd as "width,height,left,top", so index 0 is
                    // width and index 1 is height; a missing or malformed value ends in the empty
                    // catch and keeps the designer size.
                    string sWh = Data.GetParam(this.Name + "Size");
                    string[] sWhs = sWh.Split(Convert.ToChar(","));
                    this.Height = Convert.ToInt32(sWhs[1]);
                    this.Width = Convert.ToInt32(sWhs[0]);
                    this.Left = Convert.ToInt32(sWhs[2]);
                    this.Top = Convert.ToInt32(sWhs[3]);
                }
                catch { }
                string sHtml = CWasMisc.InnerHTML("ImportCoupons.htm", mdb, Token, Token.eLang);
                // Rewrites relative stylesheet and image paths to the directories held in Token
                // and swaps the stylesheet name.
                sHtml = sHtml.Replace(@"Css\", Token.sCssDir);
                sHtml = sHtml.Replace("Default.css", "Hotel.css");
                sHtml = sHtml.Replace(@"Images\", Token.sImagesDir);
                sHtml = sHtml.Replace(@"Images/", Token.sImagesDir);
                // Prefixing window.external. routes the page's inline handlers to the public
                // methods of this form.
                sHtml = sHtml.Replace("bt_Click(",           "window.external.bt_Click(");
				sHtml = sHtml.Replace("On_Blur(",            "window.external.On_Blur(");
				sHtml = sHtml.Replace("On_Activate",         "window.external.On_Activate");
				sHtml = sHtml.Replace("ddl_Change(",         "window.external.ddl_Change(");
                webBrowser1.DocumentText = sHtml;
                // The grid is filled in OnCompleted because the lblHeader and Coupons elements can
                // only be looked up once the document has finished loading.
                webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(OnCompleted);
            }
            catch { }
		}
        private void OnCompleted(Object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			try
			{
                // Header shows the form title plus the company name; a value other than the three
                // listed gets a fixed Hebrew label.
                webBrowser1.Document.GetElementById("lblHeader").InnerHtml = string.Format("{0} - {1}", this.Text, (Company == eExternalCouponCompanies.DTS) ? "DTS" : (Company == eExternalCouponCompanies.ICMEGA ? "IcMega" : Company == eExternalCouponCompanies.MULTIPASS ? "Multipass" : "לא ידוע"));
                // Replicates first, so that the coupon types and joins used for matching are
                // current when CouponsHtml triggers the first parse of the file.
                Replicate();
                this.Coupons = CouponsHtml;
			}
			catch (Exception){}
		}
		
		private void OnResizeEnd(Object sender, EventArgs e)
		{
			try
            {
                // Stored in the same width,height,left,top order that OnLoad parses.
                mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
            }
            catch { }
		}
		
		/// <summary>
		/// sId has the form "control;row", where row is an index into ImportCoupon; it equals the
		/// row's Row value because Row counts only rows that were added. Any exception is shown in
		/// a message box.
		/// </summary>
		public void bt_Click(string sId)
		{
			try
			{
				string[] sParams = sId.Split(';');
				string sCtrl = sParams[0];
				switch (sCtrl)
				{					
					// Replicates before Import so lookups see current data, and after it so new
					// records propagate. The cache is then cleared, so the file is parsed again
					// and rows now match the coupons just created.
					case "btUpdate":
						Replicate();
						Import();
						Replicate();
						_ImportCoupon = null;
						Coupons = CouponsHtml;
						break;
					case "btCancel":
						DialogResult = DialogResult.Cancel;
						break;
					// Reassigns the company on every row that shares the clicked row's previous id
					// and name. For example, if rows 2 and 5 both hold id 0 and name "X" and
					// client 17 is chosen on row 2, both rows get id 17 and that client's name.
					case "btGetClient":
						int iRow = int.Parse(sParams[1]);
						string PrevName = ImportCoupon[iRow].CompanyName;
						int PrevId = ImportCoupon[iRow].CompanyId;
						bxClientLight Selected = GetCompany(iRow);
						foreach (ImportCoupon c in ImportCoupon)
						{
							if (c.CompanyId == PrevId && c.CompanyName == PrevName)
							{
								if(iRow == c.Row || c.CompanyName != null)
								{
									// A null selection clears both the id and the name, which
									// makes Import skip the row.
									if (Selected == null)
									{
										c.CompanyId = 0;
										c.CompanyName = string.Empty;
									}
									else
									{
										c.CompanyId = Selected.iClientId;
										c.CompanyName = Selected.sFullName;
									}
								}
							}
						}
						Coupons = CouponsHtml;
						break;
					case "btGetExtra":
						{
							// Item1 is the description, Item2 the extra id and Item3 the extra
							// item id; null means nothing was chosen and the row stays unchanged.
							Tuple<string,int,Int16,string> Extra = GetExtrta();
							if(Extra != null)
							{
								iRow = int.Parse(sParams[1]);
								ImportCoupon[iRow].HasExtra = 1;
								ImportCoupon[iRow].ExtraId = Extra.Item2;
								ImportCoupon[iRow].ExtraItemId = Extra.Item3;
								ImportCoupon[iRow].ExtraDesc = Extra.Item1;
								this.Coupons = CouponsHtml;
							}
						}
						break;
					case "btGetCoupon":
						{
							// Item2 holds "itemId~couponId"; an empty value means the dialog chose
							// nothing and the row is left as it was.
							Tuple<DialogResult,string> Result = frmOrder.SelectCoupon(mdb, Token, this, false, Token.iItemId, Token.Dictionary.Translate("select", Token.eLang) + " " + Token.Dictionary.Translate("CouponCompany", Token.eLang));
							
							if(string.IsNullOrEmpty(Result.Item2))
								break;
							string[] Vals = Result.Item2.Split('~');
							Int16 iItemId = Int16.Parse(Vals[0]);
							Int16 iCouponId = Int16.Parse(Vals[1]);
							iRow = int.Parse(sParams[1]);
							ImportCoupon[iRow].CouponId = iCouponId;
							bxCouponTypes CouponType = Data.CouponType(iItemId, iCouponId);
							ImportCoupon ToEdit = ImportCoupon[iRow];
							// Coupon type 0 maps to the paying label, 1 to offsetting-amount, and
							// any other value to offsetting-percent; CouponName and CouponCode use
							// the same mapping.
							ToEdit.CouponTypeAsString = CouponType.iCouponType == 0 ? Data.Translate("Paying", Token.eLang) : CouponType.iCouponType == 1 ? string.Format("{0} - {1}", Data.Translate("offsetting", Token.eLang),Data.Translate("amount", Token.eLang)) : string.Format("{0} - {1}", Data.Translate("offsetting", Token.eLang), Data.Translate("Percent", Token.eLang));
							ImportCoupon[iRow].CouponDesc = CouponType.sDesc;
							ImportCoupon[iRow].CompanyId = CouponType.iCouponCompanyId;
							bxClientLight Company = Data.ClientLight(Token.Item.iClientItemId,CouponType.iCouponCompanyId);
							ImportCoupon[iRow].CompanyName = Company.sFullName;
							List<GalvaRix.Coupon.CouponExtra> Extras = new GalvaRix.Coupon.CouponExtras() { CouponId = iCouponId, Itemid = iItemId, Data = Data }.Get();
							// Only the first extra of the coupon is attached to the row.
							ImportCoupon[iRow].HasExtra = Extras.Count == 0 ? (Byte)0 : (Byte)1;
							if (ImportCoupon[iRow].HasExtra == 1)
							{
								ImportCoupon[iRow].ExtraDesc = Extras[0].Desc;
								ImportCoupon[iRow].ExtraId = Extras[0].ExtraId;
							}
							else
							{
								ImportCoupon[iRow].ExtraDesc = "לא קיים";
								ImportCoupon[iRow].ExtraId = 0;
							}
							// FoundVariant is true only when the chosen type's benefit id equals
							// the file code; when it is true, Import does not record the code
							// again.
							ImportCoupon[iRow].FoundVariant = CouponType.sBenefitId == ImportCoupon[iRow].Code;
							this.Coupons = CouponsHtml;
						}
						break;
				}
			}
			catch (Exception e)
			{
				CMsg.Show(Token, e.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Processes rows in list order. A row with neither a company id nor a name is skipped. If
		/// creating a company fails, the 1-based line number is shown and processing stops, and
		/// rows already written stay written.
		/// </summary>
		private void Import()
		{
			if (ImportCoupon == null || ImportCoupon.Count == 0)
				return;
			for (int i = 0; i < ImportCoupon.Count; i++)
			{
				ImportCoupon Import = ImportCoupon[i];
				if (Import.CompanyId == 0 && string.IsNullOrEmpty(Import.CompanyName))
					continue;
				if (Import.CompanyId == 0)
				{
					// Each new company name is created once, and the loop below gives its id to
					// later rows with the same name and id 0, so no duplicate client is created.
					Import.CompanyId = InsertCouponCompany(Import.CompanyName);
					if (Import.CompanyId == 0)
					{
						LineError(i);
						
						return;
					}
					for (int j = i + 1; j < ImportCoupon.Count; j++)
						if (ImportCoupon[j].CompanyId == 0 && ImportCoupon[j].CompanyName == Import.CompanyName)
							ImportCoupon[j].CompanyId = Import.CompanyId;
					CtblJoinLine JoinLine;
					// Links the import source (left) to the coupon company (right) only when no
					// active link exists, then marks that cache entry dirty so later reads reload
					// it.
					var v = Data.TblJoins(Token.iItemId, eJoinType_t.CoumpoundCompany, (int)this.Company).Where(J => J.bActive && J.iRightId == Import.CompanyId).ToList();
					if (v.Count == 0)
					{
						JoinLine = new CtblJoinLine(Data)
						{
							iItemId = Token.iItemId,
							eJoinType = eJoinType_t.CoumpoundCompany,
							iLeftId = (int)Company,
							iRightId = Import.CompanyId,
							bActive = true
						};
						JoinLine.InsUpd();
						Token.Cache.tblJoins.MarkDirty(Token.iItemId, eJoinType_t.CoumpoundCompany, (int)Company, Import.CompanyId);
					}

				}
				bool NewCoupon = false;
				CCouponType Coupon;
				// A row with no matched coupon creates a new coupon type, using the file code as
				// its benefit id and the type chosen in the row's dropdown; start and end are both
				// set to the same fixed value.
				if (Import.CouponId == 0)
				{
					Coupon = new CCouponType();
					Coupon.bActive = true;
					Coupon.bExtra = Import.ExtraId > 0;
					Coupon.eCouponType = (RalteRia.Data.Types.eCouponType_t)Import.CouponType;
					Coupon.eFrmType = RalteRia.Data.Types.eFormCouponTypes_t.None;
					Coupon.iCouponCompanyId = Import.CompanyId;
					Coupon.iCouponId = 0;
					Coupon.iCouponType = (short)Import.CouponType;
					Coupon.iItemId = Token.iItemId;
					Coupon.sBenefitId = Import.Code;
					Coupon.sDesc = Import.Desc;
					Coupon.dtStart = new DateTime(2000, 1, 1);
					Coupon.dtEnd = new DateTime(2000, 1, 1);
					Import.CouponId = Data.InsUpd_CouponType(Coupon);
					NewCoupon = true;
				}
				// For an existing coupon that was not matched by code, an empty benefit id is
				// filled in with the code by re-saving the type. Otherwise the code is stored as
				// an extra card-code join numbered after the coupon's active ones: with two such
				// joins, the new one gets iRightId 3.
				if (!Import.FoundVariant && !NewCoupon)
				{
					bxCouponTypes C = Data.CouponType(Token.iItemId, (short)Import.CouponId);
					if (string.IsNullOrEmpty(C.sBenefitId))
					{
						Coupon = new CCouponType();
						Coupon.bActive = C.bActive;
						Coupon.eCouponType = (RalteRia.Data.Types.eCouponType_t)C.iCouponType;
						Coupon.eFrmType = RalteRia.Data.Types.eFormCouponTypes_t.None;
						Coupon.iCouponCompanyId = C.iCouponCompanyId;
						Coupon.iCouponId = C.iCouponId;
						Coupon.iCouponType = C.iCouponType;
						Coupon.iItemId = C.iItemId;
						Coupon.sBenefitId = Import.Code;
						Coupon.sDesc = C.sDesc;
						Coupon.dtStart = C.dtStart;
						Coupon.dtEnd = C.dtEnd;
						Import.CouponId = Data.InsUpd_CouponType(Coupon);
					}
					else
					{
						List<EldeTro.Cache.bxtblJoins> v = Data.TblJoins(Token.iItemId, eJoinType_t.CouponTypeCouponCardCodeName);
						v = v.Where(J => J.bActive && J.sText == Import.Code).ToList();
						if (v.Count == 0)
						{
							v = Data.TblJoins(Token.iItemId, eJoinType_t.CouponTypeCouponCardCodeName).Where(J => J.bActive && J.iLeftId == Import.CouponId).ToList();
						
							CtblJoinLine JoinLine = new CtblJoinLine(Data)
							{
								iItemId = Token.iItemId,
								eJoinType = eJoinType_t.CouponTypeCouponCardCodeName,
								iLeftId = Import.CouponId,
								iRightId = v.Count + 1,
								bActive = true,
								sText = Import.Code
							};
							JoinLine.InsUpd();
							Token.Cache.tblJoins.MarkDirty(Token.iItemId, eJoinType_t.CouponTypeCouponCardCodeName, Import.CouponId, v.Count);
						}
					}
				}
				// Links the chosen extra to the coupon unless an active link already exists.
				if (Import.ExtraId > 0)
				{
					var v = from E in Data.TblJoins(Token.iItemId, eJoinType_t.et_26_Coupon_Extras, Import.ExtraId) where E.bActive && E.iRightId == Import.CouponId select E;
					if (v.ToList().Count == 0)
					{
						new CtblJoinLine(Data)
						{
							iItemId = Token.iItemId,
							eJoinType = eJoinType_t.et_26_Coupon_Extras,
							iLeftId = Import.ExtraId,
							iRightId = Import.CouponId
						}.InsUpd();
						Token.Cache.tblJoins.MarkDirty(Token.iItemId, eJoinType_t.et_26_Coupon_Extras, Import.ExtraId, Import.CouponId);
					}
				}
			}
		}

		private string GetHtmlValue(string Id)
		{
			return webBrowser1.Document.GetElementById(Id).GetAttribute("value");
		}

		/// <summary>
		/// Online, checks client integrity through the service, saves there, and replicates when an
		/// id came back so the new client reaches local data. Offline, it writes to mdb directly. A
		/// return of 0 makes Import report the line and stop.
		/// </summary>
		private int InsertCouponCompany(string FullName)
		{
			EZdb.CClient C = new EZdb.CClient(mdb)
			{
				iItemId = Token.Item.iClientItemId,
				sFullName = FullName
			};
			if (Token.eAppMode == AppMode.OnLine)
			{
				if (!CMisc.bClientsIntegrityOk(Service, mdb ,C.iItemId))
					return 0;
				Service.InsUpdClientDetails(C.iItemId, C);
				if (C.iClientId > 0)
					Replicate();
				return C.iClientId;
			}
			else
				return mdb.InsUpdClient1(C);
		}
		/// <summary>
		/// Shows the 1-based row number of the failing line.
		/// </summary>
		private void LineError(int Line)
		{
			CMsg.Show(Token, (Line + 1).ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		private Tuple<string, int, Int16, string> GetExtrta()
		{
			return frmCouponJoinExtra.FindExtra(Token, mdb);
		}
		/// <summary>
		/// Opens the client editor. Any result other than OK returns the row's current company, so
		/// bt_Click reassigns the same value. If reading iClientId throws, the id is treated as 0
		/// and null is returned.
		/// </summary>
		private bxClientLight GetCompany(int Row)
		{
			frmEdtClient Client = new frmEdtClient(Token.Item.iClientItemId, 0, Token, mdb);
			Client.ShowDialog();
			if (Client.DialogResult != DialogResult.OK)
				return Data.ClientLight(Token.Item.iClientItemId, ImportCoupon[Row].CompanyId);
			int iClientId;
			try { iClientId = Client.iClientId;}
			catch { iClientId = 0; }
			bxClientLight _Client = null;
			if (iClientId > 0)
				_Client = Data.ClientLight(Token.Item.iClientItemId, iClientId);
			return _Client;
		}
		/// <summary>
		/// sId has the form "ddliCouponType;row"; a parse failure or bad row is swallowed by the
		/// catch.
		/// </summary>
		public void ddl_Change(string sId)
		{
			try
			{
				string[] sParams = sId.Split(';');
				string sCtrl = sParams[0];
				switch (sCtrl)
				{
					case "ddliCouponType":
						OnCouponTypeChange(int.Parse(sParams[1]));
						break;
				}
			}
			catch (Exception){}
		}

		/// <summary>
		/// Reads the selected value of the row's dropdown, whose element id is the same
		/// "ddliCouponType;row" string.
		/// </summary>
		private void OnCouponTypeChange(int Row)
		{
			string Val = GetHtmlValue(string.Format("ddliCouponType;{0}",Row));
			ImportCoupon[Row].CouponType = int.Parse(Val);
		}
		/// <summary>
		/// Serializes the rows, transforms them with the language-specific stylesheet, and applies
		/// the same path and handler rewrites as OnLoad, since the produced fragment also contains
		/// inline handlers. The stylesheet is loaded again on every read.
		/// </summary>
		private string CouponsHtml
		{
			get
			{
				string Xml = new EzSerializer<CouponFile>().Serialize(CouponFile);
				XmlDocument Doc = new XmlDocument();
				Doc.LoadXml(Xml);
				XslCompiledTransform Xsl = new XslCompiledTransform();
				string XslDir = XslFactory.XmlXslPath(Token, mdb, Token.eLang, "ImportCoupons.xsl");
				Xsl.Load(XslDir);
				StringWriter Writer = new StringWriter(new StringBuilder());
				Xsl.Transform(Doc, null, Writer);
				string HTML = Writer.ToString();
				return HTML.Replace(@"Css\", Token.sCssDir)
						   .Replace("Default.css", "Hotel.css")
						   .Replace(@"Images\", Token.sImagesDir)
						   .Replace(@"Images/", Token.sImagesDir)
						   .Replace("bt_Click(", "window.external.bt_Click(")
						   .Replace("On_Blur(", "window.external.On_Blur(")
						   .Replace("On_Activate", "window.external.On_Activate")
						   .Replace("ddl_Change(", "window.external.ddl_Change(");
			}
		}

		/// <summary>
		/// Wraps the current rows in the root object that the serializer expects.
		/// </summary>
		private CouponFile CouponFile
		{
			get
			{
				return new CouponFile() { Coupons = ImportCoupon };
			}
		}

		/// <summary>
		/// The list is assigned before reading starts, so if the read fails, the rows read so far
		/// stay cached after the error is shown and rethrown. For ICMEGA the first row is skipped,
		/// while in DTS files it is kept.
		/// </summary>
		private List<ImportCoupon> ImportCoupon
		{
			get
			{
				if (_ImportCoupon == null)
				{
					_ImportCoupon = new List<ImportCoupon>();
					try
					{
						using (var Stream = System.IO.File.Open(this.File, FileMode.Open, FileAccess.Read))
						{
							using (var Reader = ExcelReaderFactory.CreateReader(Stream))
							{
								bool FirstRow = true;
								int Line = 0;
								while (Reader.Read()) //Each row of the file
								{
									if (FirstRow)
									{
										FirstRow = false;
										if (Company == eExternalCouponCompanies.ICMEGA)
											continue;
									}
									ImportCoupon Coupon = new ImportCoupon { Row = Line, Select =Data.Translate("select", Token.eLang), Or =Data.Translate("or", Token.eLang) };
									Line++;
									_ImportCoupon.Add(Coupon);
									for (int i = 0; i < Reader.FieldCount; i++)
									{
										
										// Cells whose value is null are skipped, so the fields
										// they would set keep their defaults.
										if (Reader.GetValue(i) != null)
										{
											string sVal = Reader.GetValue(i).ToString().Trim();
											switch(Company)
											{
												// DTS columns are 0 company, 1 code and 2
												// description. The company name is matched against
												// the companies of active coupon types, with the
												// first match winning. The name is kept even without
												// a match so that Import can create it.
												case eExternalCouponCompanies.DTS:
													switch (i)
													{
														case 0:
															string CouponComapnyDesc = sVal;
															foreach (bxCouponTypes C in Data.CouponTypes(Token.iItemId))
															{
																if (C.bActive && Data.ClientLight(Token.Item.iClientItemId, C.iCouponCompanyId).sFullName == CouponComapnyDesc)
																{
																	Coupon.CompanyId = C.iCouponCompanyId;
																	break;
																}
															}
															Coupon.CompanyName = CouponComapnyDesc;
															break;
														case 1:
															// A code match also overwrites the company set from
															// column 0 with the matched coupon's company.
															Coupon = CouponCode(Coupon, sVal);
															break;
														case 2:
															Coupon.Desc = sVal;
															Coupon = CouponName(Coupon);
															break;
													}
													break;
												// ICMEGA columns are 0 code and 1 description; with
												// no company column, CouponName has nothing to match
												// unless CouponCode already set a company.
												case eExternalCouponCompanies.ICMEGA:
													switch (i)
													{
														case 0:
															Coupon = CouponCode(Coupon, sVal);
															break;
														case 1:
															Coupon.Desc = sVal;
															Coupon = CouponName(Coupon);
															break;
													}
													break;
											}

										}
									}
								}
							}
						}
					}
					catch(Exception e)
					{
						CMsg.Show(Token, e.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
						throw e;
					}
				}
				return _ImportCoupon;
			}
		}

		/// <summary>
		/// Fallback match by exact description and company among active coupon types, taking the
		/// first hit. It does nothing if the row already has a coupon or has no company id.
		/// </summary>
		private ImportCoupon CouponName(ImportCoupon Coupon)
		{
			if (Coupon.CouponId > 0)
				return Coupon;
			if (Coupon.CompanyId == 0)
				return Coupon;
			List<bxCouponTypes> Coupons = Data.CouponTypes(Token.iItemId);
			Coupons = Coupons.Where(C => C.sDesc == Coupon.Desc && C.iCouponCompanyId == Coupon.CompanyId && C.bActive).ToList();
			if (Coupons.Count > 0)
			{
				Coupon.CouponId = Coupons[0].iCouponId;
				Coupon.CouponTypeAsString = Coupons[0].iCouponType == 0 ? Data.Translate("Paying", Token.eLang) : Coupons[0].iCouponType == 1 ? string.Format("{0} - {1}", Data.Translate("offsetting", Token.eLang), Data.Translate("amount", Token.eLang)) : string.Format("{0} - {1}", Data.Translate("offsetting", Token.eLang), Data.Translate("Percent", Token.eLang));
				Coupon.CouponDesc = Coupons[0].sDesc;
				List<GalvaRix.Coupon.CouponExtra> Extras = new GalvaRix.Coupon.CouponExtras() { CouponId = (Int16)Coupon.CouponId, Itemid = Token.iItemId, Data = Data }.Get();
				Coupon.HasExtra = Extras.Count == 0 ? (Byte)0 : (Byte)1;
				if (Coupon.HasExtra == 1)
				{
					Coupon.ExtraDesc = Extras[0].Desc;
					Coupon.ExtraId = Extras[0].ExtraId;
				}
			}
			return Coupon;
		}

		/// <summary>
		/// Looks first for an active coupon type whose benefit id equals the code, which also sets
		/// the company. If none is found, it looks for an active card-code join whose text is the
		/// code, and that join's left id is the coupon id. A match by either route sets
		/// FoundVariant, and any resulting coupon id loads its first extra.
		/// </summary>
		private ImportCoupon CouponCode(ImportCoupon Coupon, string Code)
		{
			Coupon.Code = Code;
			List<bxCouponTypes> Coupons = Data.CouponTypes(Token.iItemId);
			var v = Coupons.Where(C => C.sBenefitId == Code && C.bActive).ToList();
			if (v.Count > 0)
			{
				Coupon.CouponId = v[0].iCouponId;
				Coupon.CouponTypeAsString = v[0].iCouponType == 0 ? Data.Translate("Paying", Token.eLang) : v[0].iCouponType == 1 ? string.Format("{0} - {1}", Data.Translate("offsetting", Token.eLang), Data.Translate("amount", Token.eLang)) : string.Format("{0} - {1}", Data.Translate("offsetting", Token.eLang), Data.Translate("Percent", Token.eLang));
				Coupon.CouponDesc = v[0].sDesc;
				Coupon.CompanyId = v[0].iCouponCompanyId;
				bxClientLight Company = Data.ClientLight(Token.Item.iClientItemId, v[0].iCouponCompanyId);
				Coupon.CompanyName = Company.sFullName;
				Coupon.FoundVariant = true;
			}
			else
			{
				List<EldeTro.Cache.bxtblJoins> T = Data.TblJoins(Token.iItemId, eJoinType_t.CouponTypeCouponCardCodeName);
				T = T.Where(J => J.bActive && J.sText == Code).ToList();
				if (T.Count > 0)
				{
					Coupon.FoundVariant = true;
					Coupon.CouponId = T[0].iLeftId;
					v = Coupons.Where(V => V.iCouponId == Coupon.CouponId).ToList();
					if (v.Count > 0)
					{
						Coupon.CouponTypeAsString = v[0].iCouponType == 0 ? Data.Translate("Paying", Token.eLang) : v[0].iCouponType == 1 ? string.Format("{0} - {1}", Data.Translate("offsetting", Token.eLang), Data.Translate("amount", Token.eLang)) : string.Format("{0} - {1}", Data.Translate("offsetting", Token.eLang), Data.Translate("Percent", Token.eLang));
						Coupon.CouponDesc = v[0].sDesc;
						Coupon.CompanyId = v[0].iCouponCompanyId;
						bxClientLight Company = Data.ClientLight(Token.Item.iClientItemId, v[0].iCouponCompanyId);
						Coupon.CompanyName = Company.sFullName;

					}
				}
			}
			if (Coupon.CouponId > 0)
			{
				List<GalvaRix.Coupon.CouponExtra> Extras = new GalvaRix.Coupon.CouponExtras() { CouponId = (Int16)Coupon.CouponId, Itemid = Token.iItemId, Data = Data }.Get();
				Coupon.HasExtra = Extras.Count == 0 ? (Byte)0 : (Byte)1;
				if (Coupon.HasExtra == 1)
				{
					Coupon.ExtraDesc = Extras[0].Desc;
					Coupon.ExtraId = Extras[0].ExtraId;
				}
			}
			return Coupon;
		}

		/// <summary>
		/// Write-only; replaces the grid's contents with the given HTML.
		/// </summary>
		private string Coupons
		{
			set
			{
				CouponsEl.InnerHtml = value;
			}
		}

		private HtmlElement CouponsEl
		{
			get
			{
				return webBrowser1.Document.GetElementById("Coupons");
			}
		}
		/// <summary>
		/// Does nothing in offline mode.
		/// </summary>
		private void Replicate()
		{
			if (Token.eAppMode == AppMode.OnLine)
			{
				CDoRepl.ReplOnDiferentThread(Token);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The form is right-to-left, and its Load and ResizeEnd handlers are wired here rather
		/// than in the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ImportCoupons));
			this.webBrowser1 = new WebBrowser();
			this.SuspendLayout();
			this.webBrowser1.Dock = DockStyle.Fill;
			this.webBrowser1.Location = new Point(0, 0);
			this.webBrowser1.MinimumSize = new Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new Size(708, 499);
			this.webBrowser1.TabIndex = 0;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(708, 499);
			this.Controls.Add(this.webBrowser1);
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportCoupons";
			this.RightToLeft = RightToLeft.Yes;
			this.Text = "ImportCoupons";
			this.Load += new EventHandler(OnLoad);
			this.ResizeEnd += new EventHandler(OnResizeEnd);
			this.ResumeLayout(false);
		}
	}
	/// <summary>
	/// Serialization root holding the rows for the XSL transform.
	/// </summary>
	public class CouponFile
	{
		public List<ImportCoupon> Coupons { get; set; }
	}
}
