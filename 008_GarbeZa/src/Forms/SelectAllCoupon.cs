/*
 * Resolves a scanned coupon code against up to three external providers and, if none of them
 * succeeds, against local coupon lines, then renders the benefits and client panes as HTML for the
 * hosting browser page. ShowBenefits tries each provider listed in CouponCompany in a fixed order.
 * It copies the first successful provider's Balance into this form and records that provider's
 * code in Company; otherwise it builds a one-item Balance from the database. BenefitsHtml reads
 * Company and Balance to decide which rows start checked and locked. bt_Click, called from the
 * page, runs searches, closes the dialog or sets each item's Selected flag by row index, so
 * ShowBenefits must fill Balance before either of them is used.
 */
using EZdb;
using EZMisc;
using CalvoNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Resources;
using EldeTro;
using EldeTro.Cache;
using System.IO;
using System.Windows.Forms;
using TorteLin.External.Services;
using TorteLin.External.Services.MultiPass;
using TorteLin.External.Services.Dts;

namespace GarbeZa.Forms
{
	[ComVisible(true)]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class SelectAllCoupon : SelectCoupon
	{

		public SelectAllCoupon(CMdb Local, CInfoToken Token, string Search) : base(Local, Token, Search) { }

        /// <summary>
        /// Only the values are read by ShowBenefits, so any entry whose value is 12, 11 or 10
        /// enables the matching lookup; the keys play no part.
        /// </summary>
        public Dictionary<int, int> CouponCompany { get; set; }
        /// <summary>
        /// Holds the code of the provider whose lookup succeeded (12, 11 or 10); BenefitsHtml
        /// treats 10 differently from every other value, and the local-database path never sets it,
        /// so it keeps whatever an earlier search left.
        /// </summary>
        public Int16 Company { get; set;  }

        /// <summary>
        /// Providers are tried in the order 12, 11, 10, and the first one whose ResultCode is "0"
        /// wins and returns. A provider that answers with another code adds its message to Err, and
        /// the next provider runs. An exception from any provider is logged, sets the generic Alert
        /// and is rethrown, so later providers and the database path do not run. Only when no
        /// listed provider succeeds does the search fall through to the local coupon tables.
        /// </summary>
        public override void ShowBenefits(string Search)
        {
            string Err = null;
            // CouponCompany must be assigned before the first search; a null dictionary makes this
            // line throw.
            var l = CouponCompany.Values.ToList();
            #region Multipass
            if (l.Contains(12))
            {
                // Each provider branch clears the alert and blanks both panes first, so a failed
                // lookup does not leave an earlier result on screen.
                Alert = string.Empty;
                this.List = EmptyBenefitsHtml;

                Client = EmptyClientHtml;

                try
                {
                    // A separate MultiPass form serves only as a lookup helper; its Balance is
                    // copied here and the helper is then dropped.
                    var cl = new SelectMultiPassCoupon(_Local, _Token, string.Empty);
                    cl.GetBenefits(Search);
                    Balance = cl.Balance;
                    // The search text is stored untrimmed here, whereas the DTS branch below
                    // stores the trimmed text.
                    Balance.DtsConfirmationNumber = Search;
                }
                catch (Exception ex)
                {
                    // Alert is set before rethrowing, so it holds the generic text when the
                    // exception leaves this method.
                    CLogger.LogErr(String.Format("GetBalance failed with error: {0}", ex.Message));
                    Alert = String.Format("Oooooops, an unexpeted error has occurred");
                    throw ex;
                }

                if (this.Balance.Result.ResultCode == "0")
                {
                    Company = 12;
                    // This class's BenefitsHtml is rendered only after Company is set, because
                    // Company decides which rows are pre-checked and locked.
                    List = BenefitsHtml;
                    this.BenefitClient = new BenefitClient
                    {
                        Rows = new List<ClientRow> {
                                    new ClientRow { Name = Translate("First Name"), Value = this.Balance.Customer.FirstName },
                                    new ClientRow { Name = Translate("Last Name"), Value = this.Balance.Customer.LastName },
                                    new ClientRow { Name = Translate("Company"), Value = this.Balance.Customer.OrganizationName }
                                    }
                    };

                    this.Client = ClientHtml;
                    return;
                }
                else
                {
                    // Strips <br> tags from the provider's message and appends its code in
                    // brackets; for example, message "Card blocked" with code 7 becomes "Card
                    // blocked (7)", which is then prefixed with the provider label.
                    var msg = String.Format("{0} ({1})", this.Balance.Result.ResultFriendlyMessage.Replace("<br>", string.Empty), this.Balance.Result.ResultCode);
                    Err = string.Format("מולטיפס: {0}", msg);
                }
            }

            #endregion

            #region Icmega
            if (l.Contains(11))
            {
                Alert = string.Empty;
                this.List = EmptyBenefitsHtml;

                Client = EmptyClientHtml;

                try
                {
                    var cl = new SelectIcmegaCoupon(_Local, _Token, string.Empty);
                    cl.GetBenefits(Search);
                    Balance = cl.Balance;
                }
                catch (Exception ex)
                {
                    CLogger.LogErr(String.Format("GetBalance failed with error: {0}", ex.Message));
                    Alert = String.Format("Oooooops, an unexpeted error has occurred");
                    throw ex;
                }

                if (this.Balance.Result.ResultCode == "0")
                {
                    Company = 11;
                    List = BenefitsHtml;
                    this.BenefitClient = new BenefitClient
                    {
                        Rows = new List<ClientRow> {
                                    new ClientRow { Name = Translate("First Name"), Value = this.Balance.Customer.FirstName },
                                    new ClientRow { Name = Translate("Last Name"), Value = this.Balance.Customer.LastName },
                                    new ClientRow { Name = Translate("Company"), Value = this.Balance.Customer.OrganizationName }
                                    }
                    };

                    this.Client = ClientHtml;
                    return;
                }
                else
                {
                    var msg = String.Format("{0} ({1})", this.Balance.Result.ResultFriendlyMessage.Replace("<br>", string.Empty), this.Balance.Result.ResultCode);
                    // Appends to whatever an earlier provider failure wrote, separated by <br>, so
                    // Err collects one line per failed provider in the order the providers were
                    // tried.
                    Err = string.Format("{0}{1}{2}: {3}", Err, "<br>", "איי סי מגה", msg);
                }
            }

            #endregion
            #region DTS
            if (l.Contains(10)) 
			{
                Alert = string.Empty;
                this.List = EmptyBenefitsHtml;

                Client = EmptyClientHtml;
                // Unlike the other branches, the helper is built outside the try, so an exception
                // from its constructor is not logged here.
                var cl = new SelectDtsCoupon(_Local, _Token, string.Empty);

                try
                {
                    cl.GetBenefits(Search);
                    Balance = cl.Balance;
                }
                catch (Exception ex)
                {
                    CLogger.LogErr(String.Format("GetBalance failed with error: {0}", ex.Message));
                    Alert = String.Format("Oooooops, an unexpeted error has occurred");
                    throw ex;
                }

                if (this.Balance.Result.ResultCode == "0")
                {
                    Balance.DtsConfirmationNumber = Search.Trim();
                    Company = 10;
                    // Renders through the DTS helper instance, whose Balance was filled by its own
                    // GetBenefits, instead of through this form's BenefitsHtml.
                    List = cl.BenefitsHtml;
                    this.BenefitClient = new BenefitClient
                    {
                        Rows = new List<ClientRow> {
                                    new ClientRow { Name = Translate("First Name"), Value = this.Balance.Customer.FirstName },
                                    new ClientRow { Name = Translate("Last Name"), Value = this.Balance.Customer.LastName },
                                    new ClientRow { Name = Translate("Company"), Value = this.Balance.Customer.OrganizationName }
                                    }
                    };

                    this.Client = ClientHtml;
                    return;
                }
                else
                {
                    var msg = String.Format("{0} ({1})", this.Balance.Result.ResultFriendlyMessage.Replace("<br>", string.Empty), this.Balance.Result.ResultCode);
                    Err = string.Format("{0}{1}{2}: {3}", Err, "<br>", "די טי אס", msg);
                    // Only this last provider branch copies Err into Alert. The accumulated text
                    // stays visible if the database path below returns early, and it is replaced
                    // if that path reaches its end or finds the coupon already used.
                    Alert = Err;
                }
            }
            #endregion

            // Database fallback: runs when no listed provider succeeded, including when
            // CouponCompany lists none of 12, 11 or 10.
            string ID = Search;
            if (String.IsNullOrEmpty(ID))
            {
                return;
            }
            var dbi = new CDBInterface(_Local, null, _Token.Cache);
            var ds = dbi.dsCouponLines(_Token.iItemId, ID);
            // RowFilter followed by ToTable yields a copy holding only rows with iStatus 1; only
            // the first such row is used below.
            ds.Tables[0].DefaultView.RowFilter = "iStatus=1";
            var dtLines = ds.Tables[0].DefaultView.ToTable();
            if (dtLines.Rows.Count == 0)
            {
                return;
            }
            // A used coupon stops the search here, with the translated MyCoupons title and message
            // number 2146 joined by " - ".
            if (!dtLines.Rows[0].IsNull("bUsed") && bool.Parse(dtLines.Rows[0]["bUsed"].ToString()))
            {
                Alert = dbi.Translate("MyCoupons", _Token.eLang) + " - " + dbi.Msg(2146, _Token.eLang);
                return;
            }
            // Both columns must hold integer text, since int.Parse throws on null or empty values.
            int iAddsLineId = int.Parse(dtLines.Rows[0]["iAddsLineId"].ToString());
            int iInvoiceInternalKey = int.Parse(dtLines.Rows[0]["iInvoiceInternalKey"].ToString());
            bxItemExtrasPriceList E = null;
            short iQty = 0;
            // Exactly one source supplies the quantity and cost: the adds line when iAddsLineId is
            // positive, otherwise the invoice line when iInvoiceInternalKey is positive; with
            // neither, the search ends with no list.
            if (iAddsLineId > 0)
            {
                var A = dbi.Adds(_Token.iItemId, iAddsLineId);
                iQty = A.iQty;
                E = dbi.ItemExtrasPriceList(_Token.iItemId, (int)A.iExtraId);
            }
            else if (iInvoiceInternalKey > 0)
            {
                var dsPay = dbi.dsInvoiceLines(_Token.iItemId, iInvoiceInternalKey);
                int ItemInternalKey = int.Parse(dsPay.Tables[0].Rows[0]["iItemInternalKey"].ToString());
                iQty = short.Parse(dsPay.Tables[0].Rows[0]["iQty"].ToString());
                // Takes the extra joined to the invoiced item, from the first active coupon-extras
                // join whose right side equals that item key.
                List<bxtblJoins> Joins = dbi.TblJoins(_Token.iItemId, eJoinType_t.et_26_Coupon_Extras);
                Joins = Joins.Where(EC => EC.bActive && EC.iRightId == ItemInternalKey).ToList();
                E = dbi.ItemExtrasPriceList(_Token.iItemId, Joins[0].iLeftId);
            }
            else
            {
                return;
            }
            // The cost is captured here, from the extra reached through the adds or invoice line.
            // E is later reassigned to the coupon's own extra, which supplies only the displayed
            // name and BenefitId.
            var cPrice = E.cPrice;

            // Client
            int iClientId = int.Parse(dtLines.Rows[0]["iClientId"].ToString());
            var c = dbi.ClientLight(_Token.iItemId, iClientId);
            // Local clients carry only a full name, so it goes in the first-name row and the other
            // two rows are left empty.
            this.BenefitClient = new BenefitClient
            {
                Rows = new List<ClientRow> {
														new ClientRow { Name = Translate("First Name"), Value = c.sFullName },
														new ClientRow { Name = Translate("Last Name"), Value = string.Empty },
														new ClientRow { Name = Translate("Company"), Value = string.Empty }
													}
            };

            // Extra
            Int16 CouponId = Int16.Parse(dtLines.Rows[0]["iCouponId"].ToString());
            List<bxtblJoins> J = dbi.TblJoins(_Token.iItemId, eJoinType_t.et_26_Coupon_Extras);
            // The coupon's extra comes from the first active join whose right side is the coupon
            // id. With no such join, the method returns after BenefitClient is filled but before
            // the client pane is shown.
            J = J.Where(EC => EC.bActive && EC.iRightId == CouponId).ToList();
            if (J.Count == 0)
            {
                return;
            }
            Int16 ExtraId = (Int16)J[0].iLeftId;
            E = dbi.ItemExtrasPriceList(_Token.iItemId, ExtraId);

            Client = ClientHtml;

            List<XslItem> lx = new List<XslItem>();
            // Builds a single row, always pre-checked, with the expiry taken from dtValidEnd in
            // the current culture's short date format.
            lx.Add(new XslItem
            {
                Business = String.Empty,
                Item = 0,
                Name = E.sDesc,
                Barcode = string.Empty,
                Expiry = Convert.ToDateTime(dtLines.Rows[0]["dtValidEnd"]).ToShortDateString(),
                Check = 1,
                Qty = iQty.ToString()
            });

            EzSerializer<Benefits> serializer = new EzSerializer<Benefits>();
            string xml = serializer.Serialize(new Benefits
            {
                Items = lx
            });
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(xml);
            XslCompiledTransform xct = new XslCompiledTransform();
            string Xslt = XslFactory.XmlXslPath(_Token, _Local, _Token.eLang, "CouponBenefitList.xsl");
            xct.Load(Xslt);
            var sw = new StringWriter(new StringBuilder());
            xct.Transform(xd, null, sw);
            string sHtml = sw.ToString();
            // Points image paths at the session's image folder and rewrites handler calls to
            // window.external.bt_Click, so the page calls into its host.
            sHtml = sHtml.Replace("Images/", _Token.sImagesDir);
            sHtml = sHtml.Replace("bt_Click", "window.external.bt_Click");
            List = sHtml;
            // The single item is marked Selected and packs local keys into the provider-shaped
            // fields: extra id as BenefitId, search text as FullBarCode, coupon id as Name, item
            // id as BusinessName and the coupon internal key as MemberId.
            Balance = new DtsGetBalanceResult
            {
                Items = new List<Item>
                {
                    new Item
                    {
                        Selected = true,
                        BenefitId = E.iExtraId.ToString(),
                        Quantity = iQty.ToString(),
                        FullBarCode = ID,
                        Name = CouponId.ToString(),
                        BusinessName = _Token.iItemId.ToString(),
                        OrganizationId = cPrice.ToString(), // Guess what? this is the COST!!!!!
                        MemberId = dtLines.Rows[0]["iCouponInternalKey"].ToString()
                    }
                }
            };
            Alert = String.Empty;
        }
    

		/// <summary>
		/// For every provider except 10, rows start checked and disabled; for 10, only a lone item
		/// starts checked and all rows stay editable. For example, Company 12 with three items
		/// gives three checked, locked rows that are all marked Selected, while Company 10 with
		/// three items gives three unchecked rows with nothing selected until the user clicks.
		/// Reading this property therefore changes Balance.
		/// </summary>
		public override string BenefitsHtml
		{
			get
			{
				EzSerializer<Benefits> serializer = new EzSerializer<Benefits>();

				List<XslItem> l = new List<XslItem>();
				for (Int16 i = 0; i < this.Balance.Items.Count; i++)
				{
					Item ec = this.Balance.Items[i];
					XslItem p = new XslItem
					{
						Business = ec.BusinessName,
						Item = i,
						Name = ec.Name,
						Barcode = ec.FullBarCode,
						PosBarcode = ec.PosBarcode,
						Qty = ec.Quantity,
						Expiry = ec.Expiry,
						Check = (byte)(this.Company != 10 || (i == 0 && this.Balance.Items.Count == 1) ? 1 : 0),
						Disable = (byte)(this.Company == 10 ? 0 : 1)
					};
					if (p.Check == 1 && p.Disable == 1)
					{
						ec.Selected = true;
					}
					l.Add(p);
				}
				// A single item is always selected, whatever Company holds.
				if (this.Balance.Items.Count == 1)
				{
					this.Balance.Items[0].Selected = true;
				}
				string xml = serializer.Serialize(new Benefits
				{
					Items = l
				});
				XmlDocument xd = new XmlDocument();
				xd.LoadXml(xml);
				XslCompiledTransform xct = new XslCompiledTransform();
				string Xslt = XslFactory.XmlXslPath(_Token, _Local, _Token.eLang, "CouponBenefitList.xsl");
				xct.Load(Xslt);
				var sw = new StringWriter(new StringBuilder());
				xct.Transform(xd, null, sw);
				string sHtml = sw.ToString();
				sHtml = sHtml.Replace("Images/", _Token.sImagesDir);
				sHtml = sHtml.Replace("bt_Click", "window.external.bt_Click");
				return sHtml;
			}
		}

		/// <summary>
		/// Performs no redemption for this combined form and returns null.
		/// </summary>
		public override Result UseBenefits(string TermId, string OriginalRequestId, string BenefitAsXml, List<string> Realized)
		{
			return null;
		}

		/// <summary>
		/// Id is a ';'-separated string whose first field names the action; for checkbox events the
		/// second field is the row index, so "check;2" updates Balance.Items[2]. Any exception is
		/// swallowed, which leaves the dialog open without a message.
		/// </summary>
		public override void bt_Click(string Id)
		{
			try
			{
				switch (Id.Split(';')[0])
				{
					case "btFind":
						ShowBenefits(WebBrowser1.Document.GetElementById("tbsSearchValue").GetAttribute("value"));
						break;
					case "btCancel":
						this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
						break;
					case "btUpdate":
						// The dialog closes with OK only when Finish returns true; otherwise it
						// stays open.
						if (!Finish())
						{
							break;
						}
						this.DialogResult = System.Windows.Forms.DialogResult.OK;
						break;
					case "check":
						// Convert.ToBoolean accepts only "True" or "False" in any letter case and
						// treats null as false; other text throws and is swallowed below.
						var ch = WebBrowser1.Document.GetElementById(Id).GetAttribute("checked");
						int i = Convert.ToInt32(Id.Split(';')[1]);
						if (Convert.ToBoolean(ch))
						{
							this.Balance.Items[i].Selected = true;
						}
						else
						{
							this.Balance.Items[i].Selected = false;
						}
						break;

				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Created lazily on first read and then kept, so every read on the same form returns the
		/// same GUID string.
		/// </summary>
		private string _SearchId;
		public string SearchId
		{
			get
			{
				if (_SearchId == null)
				{
					_SearchId = Guid.NewGuid().ToString();
				}

				return _SearchId;
			}
		}
	}
}
