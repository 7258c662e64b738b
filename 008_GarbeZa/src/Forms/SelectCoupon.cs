/*
 * Runs a coupon selection dialog whose interface is an HTML page in a WebBrowser, and redeems the
 * chosen benefits. The abstract base handles layout, translation, the empty benefit list and
 * client panels, the page's button clicks and finding the checked benefit. Subclasses supply the
 * search, the list rendering and the redeem call. Load puts SelectCoupon.htm into the browser.
 * DocumentCompleted fills both panels with empty content and runs an initial search if one was
 * given, and btFind and btUpdate then drive ShowBenefits and Finish. Panels are built by
 * serializing objects to XML and transforming them with XSL stylesheets, and SelectDtsCoupon
 * fetches balances from an HTTP service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using EldeTro;
using TorteLin.External.Services.Dts;
using TorteLin.External.Services;

namespace GarbeZa.Forms
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public abstract partial class SelectCoupon : Form
    {
        /// <summary>
        /// _Local backs size persistence, templates, stylesheet paths and translation, and is null
        /// when the parameterless constructor is used.
        /// </summary>
        protected readonly EZdb.CMdb _Local;
        protected readonly EZMisc.CInfoToken _Token;
        /// <summary>
        /// Search text from the caller: DocumentCompleted writes it into the search box and runs it
        /// when not empty.
        /// </summary>
        private readonly string _Search;
        /// <summary>
        /// Translation cache keyed by the lower-cased word, filled on demand by Translate.
        /// </summary>
        private Dictionary<string, string> _Dic;
        private BenefitClient _BenefitClient;

        /// <summary>
        /// -1 until Finish runs. Finish then sets it to the index of the first checked box, or to
        /// the number of boxes if none is checked.
        /// </summary>
        private int _Selected = -1;
        public int Selected
        {
            get { return _Selected; }
            set { _Selected = value; }
        }
        private DtsGetBalanceResult _Balance;
        public DtsGetBalanceResult Balance
        {
            get { return _Balance; }
            set { _Balance = value; }
        }

        /// <summary>
        /// These setters write straight into page elements, so they work only after the document
        /// has loaded.
        /// </summary>
        protected string Alert { set { webBrowser1.Document.GetElementById("lblRemark").InnerHtml = value; } }
        private HtmlElement DivClient { get { return webBrowser1.Document.GetElementById("Client"); } }
        protected string Client { set { DivClient.InnerHtml = value; } }
        private HtmlElement DivBenefits { get { return webBrowser1.Document.GetElementById("List"); } }
        protected string List { set { DivBenefits.InnerHtml = value; } }
        /// <summary>
        /// Reading this has a side effect: Balance is reset to an empty item list before an empty
        /// Benefits is rendered through CouponBenefitList.xsl.
        /// </summary>
        protected string EmptyBenefitsHtml
        {
            get
            {
                this.Balance = new DtsGetBalanceResult() { Items = new List<Item>() };
                Benefits benefits = new Benefits() { Items = new List<XslItem>() };
                EzSerializer<Benefits> serializer = new EzSerializer<Benefits>();
                string Result = serializer.Serialize(benefits);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Result);

                XslCompiledTransform xslt = new XslCompiledTransform();
                string p = CalvoNix.XslFactory.XmlXslPath(_Token, _Local, _Token.eLang, "CouponBenefitList.xsl");

                xslt.Load(p);
                var writer = new StringWriter(new StringBuilder());
                xslt.Transform(doc, null, writer);
                return writer.ToString().Replace("Images/", _Token.sImagesDir).Replace("bt_Click", "window.external.bt_Click");
            }
        }
        /// <summary>
        /// Renders the current BenefitClient, which must be set before this is read.
        /// </summary>
        public string ClientHtml
        {
            get
            {
                EzSerializer<BenefitClient> serializer = new EzSerializer<BenefitClient>();
                string Result = serializer.Serialize(this.BenefitClient);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Result);

                XslCompiledTransform xslt = new XslCompiledTransform();
                string p = CalvoNix.XslFactory.XmlXslPath(_Token, _Local, _Token.eLang, "CouponBenefitClient.xsl");

                xslt.Load(p);
                var writer = new StringWriter(new StringBuilder());
                xslt.Transform(doc, null, writer);
                return writer.ToString().Replace("Images/", _Token.sImagesDir).Replace("bt_Click", "window.external.bt_Click");
            }
        }
        /// <summary>
        /// Reading this replaces BenefitClient with three translated rows whose values are empty,
        /// then renders them.
        /// </summary>
        protected string EmptyClientHtml
        {
            get
            {
                this.BenefitClient = new BenefitClient() { Rows = new List<ClientRow>() { new ClientRow() { Name = Translate(  "First Name"), Value = string.Empty }, new ClientRow() { Name = Translate("Last Name"), Value = string.Empty }, new ClientRow() { Name = Translate("Company"), Value = string.Empty }, } };

                EzSerializer<BenefitClient> serializer = new EzSerializer<BenefitClient>();
                string Result = serializer.Serialize(this.BenefitClient);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Result);

                XslCompiledTransform xslt = new XslCompiledTransform();
                string p = CalvoNix.XslFactory.XmlXslPath(_Token, _Local, _Token.eLang, "CouponBenefitClient.xsl");

                xslt.Load(p);
                var writer = new StringWriter(new StringBuilder());
                xslt.Transform(doc, null, writer);
                return writer.ToString().Replace("Images/", _Token.sImagesDir).Replace("bt_Click", "window.external.bt_Click");
            }
        }
        /// <summary>
        /// Prefixes "TS_" only when absent: "123" becomes "TS_123" while "TS_123" is returned
        /// unchanged.
        /// </summary>
        public static string DtsForeignTerminal(string TerminalId) { return TerminalId.Contains("TS_") ? TerminalId : string.Format("TS_{0}", TerminalId); }
        /// <summary>
        /// Reads the live search box, not _Search.
        /// </summary>
        public string Search { get { return webBrowser1.Document.GetElementById("tbsSearchValue").GetAttribute("value"); } }
        /// <summary>
        /// Returns an empty string when there are no items, otherwise the customer plus only the
        /// items whose quantity is above 0. Quantities "1","0","1" keep two items, and a
        /// non-numeric quantity throws.
        /// </summary>
        public string ResultAsXml
        {
            get
            {
                if (Balance == null || Balance.Items == null || Balance.Items.Count == 0) { return string.Empty; }
                EzSerializer<DtsGetBalanceResult> serializer = new EzSerializer<DtsGetBalanceResult>();
                List<Item> items = new List<Item>();
                foreach (var i in Balance.Items) { if (Convert.ToInt16(i.Quantity) > 0) { items.Add(i); } }
                DtsGetBalanceResult result = new DtsGetBalanceResult() { Customer = Balance.Customer, Items = items };
                return serializer.Serialize(result);
            }
        }
        protected WebBrowser WebBrowser1 { get { return webBrowser1; } }
        private void OnResize(object sender, EventArgs e)
        {
            try { _Local.SetParam(Name + "Size", Width.ToString() + "," + Height.ToString() + "," + Left.ToString() + "," + Top.ToString()); } catch { } }
        /// <summary>
        /// Load failures, including a missing template, are ignored, leaving an empty browser.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            try
            {
                webBrowser1.ObjectForScripting = this;
                if (_Local != null)
                {
                    // Expects "Width,Height,Left,Top" as written by OnResize; any bad value keeps
                    // the designer size.
                    try { string[] asSizes = _Local.GetParam(Name + "Size").Split(Convert.ToChar(",")); Height = Convert.ToInt32(asSizes[1]); Width = Convert.ToInt32(asSizes[0]); Left = Convert.ToInt32(asSizes[2]); Top = Convert.ToInt32(asSizes[3]); } catch { };
                }
                Text = Translate("CouponSelection");
                string Body = null;
                Body = CalvoNix.CWasMisc.InnerHTML("SelectCoupon.htm", _Local, _Token, _Token.eLang);
                Body = Body.Replace("bt_Click", "window.external.bt_Click");
                Body = Body.Replace("Images/", _Token.sImagesDir);
                Body = Body.Replace("Css\\", _Token.sCssDir);
                // Non-Hebrew languages get a stylesheet named by language number, e.g. iLang 2
                // gives "Hotel_2.css".
                Body = Body.Replace("Default.css", _Token.eLang == EldeTro.eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
                webBrowser1.DocumentText = Body;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only the three-argument constructor calls InitializeComponent, so only it creates the
        /// browser and wires the Load and Resize handlers.
        /// </summary>
        public SelectCoupon() { }
        public SelectCoupon(EZdb.CMdb Local) { _Local = Local; }
        public SelectCoupon(EZdb.CMdb Local, EZMisc.CInfoToken Token, string Search)
        {
            _Local = Local;
            _Token = Token;
            _Search = Search;
            InitializeComponent();
        }
        private Dictionary<string, string> Dic { get { if (_Dic == null) { _Dic = new Dictionary<string, string>(); } return _Dic; } }
        /// <summary>
        /// The first lookup of a word throws KeyNotFoundException, which is caught. The word is
        /// then translated through _Local and cached, so "First Name" is stored under "first name".
        /// </summary>
        protected string Translate(string Word)
        {
            Word = Word.ToLower();
            try { return Dic[Word]; }
            catch { }
            Dic[Word] = _Local.Translate(Word, _Token.eLang);
            return Dic[Word];
        }
        /// <summary>
        /// Balance is set before the panels are filled, so ResultAsXml and bt_Click have a list
        /// even if the search below fails. Focus is tried in its own block so the search box is
        /// still focused after a failed search.
        /// </summary>
        private void DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                this.Balance = new DtsGetBalanceResult() { Items = new List<Item>() };
                this.List = EmptyBenefitsHtml;
                Client = EmptyClientHtml;
                webBrowser1.Document.GetElementById("tbsSearchValue").SetAttribute("value", _Search);
                if (!string.IsNullOrEmpty(_Search)) { ShowBenefits(_Search); }
            }
            catch (Exception) { }
            try { webBrowser1.Document.GetElementById("tbsSearchValue").Focus(); } catch { }
        }

        #region Abstracts
        public BenefitClient BenefitClient
        {
            get { return _BenefitClient; }
            set { _BenefitClient = value; }
        }
        /// <summary>
        /// ShowBenefits fills the page for a search, UseBenefits redeems serialized benefits and
        /// BenefitsHtml renders the current Balance.
        /// </summary>
        public abstract void ShowBenefits(string Search);
        public abstract Result UseBenefits(string TermId, string OriginalRequestId, string BenefitAsXml, List<string> Realized);
        public abstract string BenefitsHtml { get; }
        #endregion
        /// <summary>
        /// The first ';'-separated part of Id selects the action; any exception, including one
        /// rethrown by ShowBenefits, is swallowed.
        /// </summary>
        public virtual void bt_Click(string Id)
        {
            try
            {
                string[] Att = Id.Split(';');
                switch (Att[0])
                {
                    case "btFind": ShowBenefits(webBrowser1.Document.GetElementById("tbsSearchValue").GetAttribute("value")); break;
                    case "btCancel": DialogResult = DialogResult.Cancel; break;
                    case "btUpdate":
                        // The dialog closes with OK only after Finish finds a checked box. If an
                        // item has a quantity above 1, message 1972 is shown: unless the answer is
                        // Cancel the loop stops and OK follows, while Cancel returns and leaves
                        // the form open.
                        if (Finish())
                        {
                            foreach (var i in Balance.Items)
                            {
                                if (Convert.ToInt16(i.Quantity) > 1)
                                {
                                    if (CalvoNix.CMsg.Show(_Token, _Local.Msg(1972, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Cancel) { break; }
                                    return;
                                }
                            }
                            DialogResult = DialogResult.OK; 
                        }
                        break;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Walks the checkboxes "check;0", "check;1", … until one is missing or one is checked.
        /// With three boxes and only check;1 checked, Selected is 1 and the result is true. With
        /// none checked, Selected is 3 and the result is false.
        /// </summary>
        protected bool Finish()
        {
            Alert = string.Empty;
            short i = 0;
            bool Checked = false;
            while (true)
            {
                HtmlElement e = webBrowser1.Document.GetElementById(string.Format("check;{0}", i));
                if (e == null) { break; }
                if (e.GetAttribute("checked") == true.ToString()) { Checked = true; }
                if (Checked) { break; }
                i++;
            }
            Selected = i;
            return Checked;
        }
    }
    /// <summary>
    /// Coupon selection backed by the Dts balance and use-benefits HTTP services.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class SelectDtsCoupon : SelectCoupon
    {
        public SelectDtsCoupon() { }
        public SelectDtsCoupon(EZdb.CMdb Local, EZMisc.CInfoToken Token, string Search) : base(Local, Token, Search) { }

        /// <summary>
        /// The panels are cleared first, which also resets Balance and BenefitClient. A fetch error
        /// is logged, shown as a generic alert and rethrown to the caller. ResultCode "0" renders
        /// the list and the customer's names; any other code shows the service's message followed
        /// by the code.
        /// </summary>
        public override void ShowBenefits(string Search)
        {
            Alert = string.Empty;
            this.List = EmptyBenefitsHtml;
            Client = EmptyClientHtml;
            try { GetBenefits(Search); }
            catch (Exception Ex) { EldeTro.CLogger.LogErr(string.Format("GetBalance failed with error: {0}", Ex.Message)); Alert = string.Format("Oooooops, an unexpeted error has occurred"); throw Ex; }
            if (Balance.Result.ResultCode == "0")
            {
                this.List = BenefitsHtml;
                this.BenefitClient = new BenefitClient() { Rows = new List<ClientRow>() { new ClientRow() { Name = Translate(  "First Name"), Value = Balance.Customer.FirstName }, new ClientRow() { Name = Translate("Last Name"), Value = Balance.Customer.LastName }, new ClientRow() { Name = Translate("Company"), Value = Balance.Customer.OrganizationName }, } };
                Client = ClientHtml;
                return;
            }
            Alert = string.Format("{0} ({1})", Balance.Result.ResultFriendlyMessage, Balance.Result.ResultCode);
        }
        /// <summary>
        /// Sends the trimmed search with the "TS_"-prefixed terminal id, then expands each item
        /// into one item per unit. A quantity of "3" yields three items each with quantity "1", and
        /// "0" yields none. Request and response are both written to the log.
        /// </summary>
        public void GetBenefits(string Search)
        {
            string ForeignTerminal = DtsForeignTerminal(CouponRecieving.GetDtsTermId(_Local,_Token));
            Search = Search.Trim();
            HttpDtsGetBalance w = new HttpDtsGetBalance()
            {
                Request = new DtsGetBalanceRequest()
                {
                    Request = new Request()
                    {
                        ForeignTerminal = ForeignTerminal,
                        SearchString = Search
                    }
                }
            };
            EldeTro.CLogger.LogErr(string.Format("GetBalance Request: [{0}], [{1}]", w.BodyAsJson, w.ServiceUrl));
            Balance = w.Post();
            List<Item> items = new List<Item>();
            if (Balance.Items != null)
            {
                for (short i = 0; i < Balance.Items.Count; i++)
                {
                    Item item = Balance.Items[i];
                    int Qt = Convert.ToInt32(item.Quantity);
                    for (short k = 0; k < Qt; k++)
                    {
                        items.Add(new Item()
                        {
                            BenefitId = item.BenefitId,
                            BusinessName = item.BusinessName,
                            Expiry = item.Expiry,
                            FullBarCode = item.FullBarCode,
                            MemberId = item.MemberId,
                            Name = item.Name,
                            OrganizationId = item.OrganizationId,
                            PosBarcode = item.PosBarcode,
                            Quantity = 1.ToString(),
                            RealizationsHistoryItems = item.RealizationsHistoryItems
                        });
                       }
                    if (Qt == 1)
                        Balance.Items[0].Selected = true;
                }
            }
            // The expanded list replaces the service's list, so indexes on the page refer to
            // single units.
            Balance.Items = items;
            EldeTro.CLogger.LogErr(string.Format("GetBalance Response: [{0}]", w.ResponseAsString));
        }

        /// <summary>
        /// BenefitAsXml is in the ResultAsXml form and needs at least one item, because the
        /// customer's MemberId is taken from the first. Each item becomes one request row with its
        /// quantity, the POS barcode is sent empty, and the service's Result is returned.
        /// </summary>
        public override Result UseBenefits(string TermId, string OriginalRequestId, string BenefitAsXml, List<string> Realized)
        {
            EzSerializer<DtsGetBalanceResult> serializer = new EzSerializer<DtsGetBalanceResult>();
            DtsGetBalanceResult results = serializer.Deserialize(BenefitAsXml) as DtsGetBalanceResult;
            results.Customer.MemberId = results.Items[0].MemberId;
            List<UseBenefitsItemRequest> rows = new List<UseBenefitsItemRequest>();
            foreach (var i in results.Items)
            {
                    rows.Add(new UseBenefitsItemRequest()
                    {
                        OrganizationId = i.OrganizationId,
                        FullBarCode = i.FullBarCode,
                        PosBarcode = string.Empty,
                        Quantity = Convert.ToInt16(i.Quantity)
                    });
            }

            HttpDtsUseBenefits w = new HttpDtsUseBenefits()
            {
                Request = new DtsUseBenefitsRequest()
                {
                    Request = new UseBenefitsRequest()
                    {
                        ForeignTerminal = DtsForeignTerminal(TermId),
                        TerminalNumber = string.Empty,
                        OriginalRequestId = OriginalRequestId
                    },
                    Customer = results.Customer,
                    DtsConfirmationNumber = null,
                    ConfirmationOrganizationId = null,
                    Items = rows
                }
            };
            EldeTro.CLogger.LogErr(string.Format("UseBenefits Request: [{0}], [{1}]", w.BodyAsJson, w.ServiceUrl));
            UseBenefitsResult father = w.Post();
            EldeTro.CLogger.LogErr(string.Format("UseBenefits Response: [{0}]", w.ResponseAsString));
            return father.Result;
        }

        /// <summary>
        /// Each row carries its position i in Balance.Items as Item. When there is exactly one item
        /// it is pre-checked and marked Selected.
        /// </summary>
        public override string BenefitsHtml
        {
            get
            {
                Benefits benefits = new Benefits();
                List<XslItem> items = new List<XslItem>();
                for (short i = 0; i < Balance.Items.Count; i++)
                {
                    Item item = Balance.Items[i];
                    items.Add(new XslItem() { Business = item.BusinessName, Item = i, Name = item.Name, Barcode = item.PosBarcode, Expiry = item.Expiry, Check = (byte)(Balance.Items.Count == 1 ? 1 : 0) });
                    if (Balance.Items.Count == 1)
                        Balance.Items[0].Selected = true;
                }
                benefits.Items = items;
                EzSerializer<Benefits> serializer = new EzSerializer<Benefits>();
                string Result = serializer.Serialize(benefits);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Result);

                XslCompiledTransform xslt = new XslCompiledTransform();
                string p = CalvoNix.XslFactory.XmlXslPath(_Token, _Local, _Token.eLang, "CouponBenefitList.xsl");

                xslt.Load(p);
                var writer = new StringWriter(new StringBuilder());
                xslt.Transform(doc, null, writer);
                return writer.ToString().Replace("Images/", _Token.sImagesDir).Replace("bt_Click", "window.external.bt_Click");
            }
        }
    }
}
