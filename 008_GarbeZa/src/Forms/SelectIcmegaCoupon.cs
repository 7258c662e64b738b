/*
 * Looks up and redeems a barcode with the Icmega service over HTTP and shows the answer in the
 * coupon form. GetBenefits posts a check request and maps the reply into a DtsGetBalanceResult,
 * which ShowBenefits and BenefitsHtml then render. SelectAllCoupon also calls GetBenefits directly
 * and copies its Balance. UseBenefits reads the barcode back from a serialized balance and posts a
 * use request.
 */
using EZdb;
using EZMisc;
using CalvoNix;
using System;
using System.Collections.Generic;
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
using TorteLin.External.Services.Icmega;
using TorteLin.External.Services.MultiPass;
using TorteLin.External.Services.Dts;

namespace GarbeZa.Forms
{
	[ComVisible(true)]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class SelectIcmegaCoupon : SelectCoupon
    {
		public SelectIcmegaCoupon() { }

		public SelectIcmegaCoupon(CMdb Local, CInfoToken Token, string Search) : base(Local, Token, Search) { }

		/// <summary>
		/// Blanks both panes before the call, so a non-zero code leaves only the alert showing.
		/// Exceptions are logged, replace the alert with the generic text and are rethrown.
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
				// Shows the friendly message as sent, with the code in brackets, for example
				// "Expired (3)".
				this.Alert = String.Format("{0} ({1})", this.Balance.Result.ResultFriendlyMessage, this.Balance.Result.ResultCode);
			}
		}

		public void GetBenefits(string Search)
		{
			// The supplier id sent as sapak_id is read from configuration through CouponRecieving.
			string TermId = CouponRecieving.GetIcmegaTermId(_Local, _Token);
			// Trimming keeps padding around a scanned code from reaching the service and from the
			// stored FullBarCode.
			Search = Search.Trim();

			var req = new HttpIcmegaCheck();
			req.Request = new IcmegaRequest
			{
				sapak_id = TermId,
				barcode = Search
			};
			// The check request waits at most five seconds.
			req.Timeout = new TimeSpan(0, 0, 5);


			var reply = req.Post();

			// HTTP status "200" is the only success: it maps to ResultCode "0" and an empty
			// message, while any other status passes the service's errCode and message through.
			// Customer fields are always empty strings because the reply carries no customer.
			Balance = new DtsGetBalanceResult {
				Result = new Result
				{
					ResultCode = reply.statusCode == "200" ? "0" : reply.errCode,
					ResultFriendlyMessage = reply.statusCode == "200" ? String.Empty : reply.message
				},
				Customer = new Customer
				{
					FirstName = String.Empty,
					LastName = String.Empty,
					OrganizationName = String.Empty,
				}
			};
			// On success, Items holds one row built from the reply, with ticket_type as BenefitId.
			if (reply.statusCode == "200")
			{
				Balance.Items = new List<Item>();
				Balance.Items.Add(new Item {
					FullBarCode = Search,
					Quantity = reply.q,
					Name = reply.title,
					BusinessName = String.Empty,
					BenefitId = reply.ticket_type
				});
			}
			// The raw response is logged at error level on every check, whether it succeeded or
			// not.
			CLogger.LogErr(String.Format("Check Response: [{0}]", req.ResponseAsString));
		}

		/// <summary>
		/// Only the first item's FullBarCode is sent, and OriginalRequestId and Realized are not
		/// consulted. A failure is reported as ResultCode "1", with the service message in both
		/// message fields.
		/// </summary>
		public override Result UseBenefits(string TermId, string OriginalRequestId, string BenefitAsXml, List<string> Realized)
		{
			var deserializer = new EzSerializer<DtsGetBalanceResult>();
			var balance = deserializer.Deserialize(BenefitAsXml) as DtsGetBalanceResult;

			var req = new HttpIcmegaUse();
			req.Request = new IcmegaRequest
			{
				sapak_id = TermId,
				barcode = balance.Items[0].FullBarCode
			};

			var reply = req.Post();
			CLogger.LogErr(String.Format("UseBenefits Response: [{0}]", req.ResponseAsString));

			return new Result
			{
				ResultCode = reply.statusCode == "200" ? "0" : "1",
				ResultFriendlyMessage = reply.statusCode == "200" ? String.Empty : reply.message,
				ResultMessage = reply.statusCode == "200" ? String.Empty : reply.message,
			};
		}

		public override string BenefitsHtml {
			get
			{
				EzSerializer<Benefits> serializer = new EzSerializer<Benefits>();

				// Only a lone item starts checked; with several items none is pre-checked, and
				// Selected is left as it was.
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
				// A single item is forced to Selected, so it counts as chosen without a click.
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
	}
}
