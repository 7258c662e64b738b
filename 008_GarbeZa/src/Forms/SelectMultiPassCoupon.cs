/*
 * Reads and consumes MultiPass card benefits through the CardBudget and CardBenefit service
 * wrappers. GetBenefits loads the organisation, user, password and POS settings, queries the card
 * and turns each benefit into an Item of a DtsGetBalanceResult, which ShowBenefits and
 * BenefitsHtml render. UseBenefits reloads the same settings and reads quantity, price and catalog
 * code from the first item of a serialized balance. It then consumes the card once, unless the
 * card code is already listed as realized. bt_Click unticks the other checkboxes when one is
 * ticked and hands every other action to the base form.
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
using System.IO;
using System.Windows.Forms;
using TorteLin.External.Services;
using TorteLin.External.Services.MultiPass;
using TorteLin.External.Services.Dts;

namespace GarbeZa.Forms
{
	[ComVisible(true)]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class SelectMultiPassCoupon : SelectCoupon
	{
		public SelectMultiPassCoupon() { }

		public SelectMultiPassCoupon(CMdb Local, CInfoToken Token, string Search) : base(Local, Token, Search) { }
		/// <summary>
		/// Follows the same flow as the other providers: panes are blanked, the lookup runs,
		/// exceptions are logged and rethrown, and the result is either the rendered list or a
		/// "message (code)" alert.
		/// </summary>
		public override void ShowBenefits(string Search)
		{
			Alert = String.Empty;
			this.List = EmptyBenefitsHtml;

			Client = EmptyClientHtml;

			try
			{
				this.GetBenefits(Search);
			}
			catch (Exception ex)
			{
				CLogger.LogErr(String.Format("GetBalance failed with error: {0}", ex.Message));
				Alert = String.Format("Oooooops, an unexpeted error has occurred");
				throw ex;
			}

			if (this.Balance.Result.ResultCode == "0")
			{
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
			}
			else
			{
				this.Alert = String.Format("{0} ({1})", this.Balance.Result.ResultFriendlyMessage, this.Balance.Result.ResultCode);
			}
		}

		public void GetBenefits(string Search)
		{
			// The org and POS ids must be integer text; Convert.ToInt32 throws on other text and
			// turns null into 0.
			int OrgId = Convert.ToInt32(CouponRecieving.GetMiltipassOrgId(_Local, _Token));
			string User = CouponRecieving.GetMultipassUser(_Local, _Token);
			string Password = CouponRecieving.GetMultipassPass(_Local, _Token);
			int PosId = Convert.ToInt32(CouponRecieving.GetMultipassPosId(_Local, _Token));
			Search = Search.Trim();

			// Dashes are removed from the trimmed code, so "1234-5678" is sent as card code
			// "12345678".
			var svc = new CardBudget
			{
				OrganizationID = OrgId,
				UserName = User,
				Password = Password,
				CardCode = Search.Replace("-", String.Empty),

				PosId = PosId
			};
			var rslt = svc.Get();
			// Success needs both svc.Ok and ResultId 0; otherwise ResultCode carries ResultId as
			// text and the message is the service's ErrorMessage. The card holder's name goes to
			// FirstName only.
			Balance = new DtsGetBalanceResult
			{
				Result = new Result
				{
					ResultCode = svc.Ok && rslt.ResultId == 0 ? "0" : rslt.ResultId.ToString(),
					ResultFriendlyMessage = svc.Ok && rslt.ResultId == 0 ? String.Empty : rslt.ErrorMessage
				},
				Customer = new Customer
				{
					FirstName = rslt.ClientName,
					LastName = String.Empty,
					OrganizationName = String.Empty,
				}
			};
			if (svc.Ok && rslt.ResultId == 0)
			{
				Balance.Items = new List<Item>();
				// A null BenefitList leaves an empty Items list, so the card is accepted with
				// nothing to show.
				if (rslt.BenefitList != null)
				{
					foreach (var ec in rslt.BenefitList)
					{

						// Expiry is reformatted as day/month/year; text that DateTime.Parse
						// rejects leaves it empty rather than failing the lookup.
						string sDate = String.Empty;
						try
						{
							sDate = DateTime.Parse(ec.ExpirationDate).ToString("dd/MM/yyyy");
						}
						catch { }
						// BenefitID fills both PosBarcode and BenefitId; FullBarCode is the first
						// coupon code, or null when there are none.
						var item = new Item
						{
							Quantity = ec.Amount.ToString(),
							Name = ec.BenefitName,
							BusinessName = String.Empty,
							PosBarcode = ec.BenefitID.ToString(),
							Expiry = sDate,
							BenefitId = ec.BenefitID.ToString(),
							FullBarCode = ec.CouponCodes == null || ec.CouponCodes.Count == 0 ? null : ec.CouponCodes[0]
						};
						Balance.Items.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// The first item's Name is read as the price, so the serialized balance must hold decimal
		/// text there and integer text in Quantity.
		/// </summary>
		public override Result UseBenefits(string TermId, string OriginalRequestId, string BenefitAsXml, List<string> Realized)
		{
			var deserializer = new EzSerializer<DtsGetBalanceResult>();
			var balance = deserializer.Deserialize(BenefitAsXml) as DtsGetBalanceResult;
			int OrgId = Convert.ToInt32(CouponRecieving.GetMiltipassOrgId(_Local, _Token));
			string User = CouponRecieving.GetMultipassUser(_Local, _Token);
			string Password = CouponRecieving.GetMultipassPass(_Local, _Token);
			int PosId = Convert.ToInt32(CouponRecieving.GetMultipassPosId(_Local, _Token));

			int Amount = Convert.ToInt32(balance.Items[0].Quantity);
			decimal cPrice = Convert.ToDecimal(balance.Items[0].Name);

			// The card code comes from OriginalRequestId rather than the balance, with dashes
			// removed as in GetBenefits.
			string CardCode = OriginalRequestId.Replace("-", String.Empty);

			// check if realized
			if ((Realized ?? new List<string>()).Where(r => r == CardCode).ToList().Count > 0)
			{
				// A card code already in Realized returns success without calling the service, so
				// repeating the call for the same card does not consume it again; a null Realized
				// counts as empty.
				return new Result
				{
					ResultCode = "0",
					Coupon = CardCode
				};
			}

			// TotalAmount is sent in whole currency units, while the line values below are scaled;
			// the (int) casts drop anything below a hundredth, so 12.345 becomes 1234.
			var svc = new CardBenefit
			{
				OrganizationID = OrgId,
				UserName = User,
				Password = Password,

				PosId = PosId,
				CardCode = CardCode,

				TotalAmount = cPrice,
				
				Items = new CatItems
				{
					Items = new List<CatItem>
					{
						new CatItem
						{
							// Amounts are sent in hundredths: quantity 2 becomes 200, and cPrice
							// 12.5 becomes Price 1250.
							Amount = Amount * 100,
							CatalogItemId = 0,
							PosItemID = 0,
							DisplayIndex = 0,
							CatalogItemCode = balance.Items[0].FullBarCode,
							Price = (int)(cPrice * 100),
							PriceSum = (int)(cPrice * 100)
						}
					}
				}
			};

			// Consume is called once per redemption, and its outcome, including the transaction
			// id, is logged at error level whether or not it worked.
			var rslt = svc.Consume();

			CLogger.LogErr(String.Format("SelectMultiPassCoupon.UseBenefits Result: Ok: {0}, Result Id: {1}, Error Message: {2}, Result Message: {3}, Transaction Id: {4}", svc.Ok, rslt.ResultId, rslt.ErrorMessage, rslt.ResultMessage, rslt.MltpTransactionId));

			// A failure is reported as "1" rather than as the service's ResultId; Coupon always
			// carries the card code.
			return new Result
			{
				ResultCode = svc.Ok && rslt.ResultId == 0 ? "0" : "1",
				ResultFriendlyMessage = svc.Ok && rslt.ResultId == 0 ? String.Empty : rslt.ErrorMessage,
				ResultMessage = rslt.ResultMessage,
				Coupon = CardCode
			};
		}

		public override string BenefitsHtml
		{
			get
			{
				// Renders like the Icmega form: only a lone item starts checked, and it is forced
				// to Selected.
				EzSerializer<Benefits> serializer = new EzSerializer<Benefits>();

				List<XslItem> l = new List<XslItem>();
				for (Int16 i = 0; i < this.Balance.Items.Count; i++)
				{
					Item ec = this.Balance.Items[i];
					l.Add(new XslItem
					{
						Business = ec.BusinessName,
						Item = i,
						Name = ec.Name,
						Qty = ec.Quantity,
						Expiry = ec.Expiry,
						Check = (byte)((i == 0 && this.Balance.Items.Count == 1) ? 1 : 0)
					});
				}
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
		/// Returns the description of the first active cached extra whose barcode equals Code, or
		/// Code itself when none matches.
		/// </summary>
		private string ExtraOrCode( string Code)
		{
			var lst = _Token.Cache.ItemExtrasPriceList.Get(_Token.iItemId).Where(E => E.sBarcode == Code && E.bActive).ToList();
			if ( lst.Count == 0)
			{
				return Code;
			}
			return lst[0].sDesc;
		}

		/// <summary>
		/// Ticking a checkbox unticks every other "check;N" element, walking N up from 0 until an
		/// id is missing. For example, with three rows and "check;1" ticked, check;0 and check;2
		/// are set to False, check;1 is skipped, and the loop stops at check;3. Unticking changes
		/// nothing else, this case does not call the base handler, and exceptions are swallowed.
		/// </summary>
		public override void bt_Click(string Id)
		{
			// Only Multipass!! No combination between business partners (yet)
			try
			{
				switch (Id.Split(';')[0])
				{
					case "check":
						var bChecked = Convert.ToBoolean(WebBrowser1.Document.GetElementById(Id).GetAttribute("checked"));
						if (bChecked)
						{
							int i = 0;
							while (true)
							{
								string Check = String.Format("check;{0}", i++);
								if (Check == Id)
								{
									// Skips the clicked box; i has already been advanced, so the
									// loop moves on to the next id.
									continue;
								}
								if (WebBrowser1.Document.GetElementById(Check) == null)
								{
									break;
								}
								WebBrowser1.Document.GetElementById(Check).SetAttribute("checked", "False");
							}
						}
						break;
					default:
						// Every other action id is passed to the base form's handler.
						base.bt_Click(Id);
						break;
				}
			}
			catch (Exception) { }
		}
	}
}
