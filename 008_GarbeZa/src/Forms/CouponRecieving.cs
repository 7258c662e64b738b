/*
 * Shows an order's coupon lines, or lines a caller supplies, as an HTML page in a hosted browser,
 * and writes the lines the user checks as received. The constructor reads the outside companies'
 * item parameters and hooks Load to LoadGui. When an order id is given, LoadGui queries the
 * room-line and extra coupon lines; it then hands the Coupons list to LoadCoupons, which builds
 * XML, transforms it with an XSL file and rewrites the HTML so its button calls reach bt_Click
 * through ObjectForScripting. The row index i ties page element ids such as "bActive;i" to
 * Coupons[i], so the list must keep its order once the page is built. btUpdate writes each line
 * through SetRecieved, either to the local database or through the web service, and replicates
 * afterwards when on line.
 */
namespace GarbeZa.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Xsl;

    using GalvaRix.Coupon;

    using EldeTro;
    using EldeTro.Cache;

    using EZdb;

    using EZMisc;

    using CalvoNix;

    using Item = TorteLin.External.Services.Dts.Item;

    /// <summary>
    /// Coupon receiving: the coupon lines of an order (room lines' coupons in ResLinesLines and
    /// coupon extras in Adds), or the lines a caller hands over in Coupons, one page row each
    /// (CouponRecieving.xsl). The page calls bt_Click: btUpdate marks the checked lines received,
    /// imgCouponCompany;row opens the outside company's coupon search for that row.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class CouponRecieving : Form
    {
        protected CInfoToken _Token;
        protected CMdb _mdb;
        /// <summary>
        /// Built in the constructor on the same CMdb and the token's cache; it is cast to
        /// BCDBInterface for the coupon lookups in ValidMidaLiaCoupon and LoadCoupons.
        /// </summary>
        protected CDBInterface _Data;
        /// <summary>
        /// Item whose coupon types are offered and whose order lines are read and updated; the
        /// company parameters below come from Token.iItemId instead.
        /// </summary>
        protected short _iItemId;
        protected int _iOrderId;
        /// <summary>
        /// Zero keeps all of the order's reservation lines; any other value keeps only that line's
        /// room coupons and extras.
        /// </summary>
        protected int _iReservationsLineId;
        /// <summary>
        /// Hosts the generated page; ObjectForScripting makes this form the page's window.external.
        /// </summary>
        protected WebBrowser Browser;

        /// <summary>The lines shown, indexed as the page rows.</summary>
        public List<Coupon> Coupons = new List<Coupon>();

        /// <summary>
        /// These six are read once, in the constructor, from the parameters of the token's item.
        /// </summary>
        protected string DtsTermId;
        protected string IcmegaTermId;
        protected string MultipassOrgId;
        protected string MultipassUser;
        protected string MultipassPass;
        protected string MultipassPosId;

        /// <summary>
        /// Coupon id to company, built on the first CouponToCompany call and reused for the form's
        /// life.
        /// </summary>
        private Dictionary<int, int> _CouponCompany;

        /// <summary>
        /// Opens with order 0, so LoadGui skips its query and shows whatever the caller put in
        /// Coupons before the form loads.
        /// </summary>
        public CouponRecieving(CInfoToken a_Token, CMdb a_mdb, short a_iItemId)
            : this(a_Token, a_mdb, a_iItemId, 0, 0)
        {
        }

        /// <summary>
        /// Only stores ids and reads parameters here; the query and the page wait for the Load
        /// event, so a caller can still fill Coupons after construction.
        /// </summary>
        public CouponRecieving(CInfoToken a_Token, CMdb a_mdb, short a_iItemId, int a_iOrderId, int a_iReservationsLineId)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _iItemId = a_iItemId;
            _iOrderId = a_iOrderId;
            _iReservationsLineId = a_iReservationsLineId;
            _Data = new CDBInterface(_mdb, null, _Token.Cache);

            DtsTermId = GetDtsTermId(_mdb, _Token);
            IcmegaTermId = GetIcmegaTermId(_mdb, _Token);
            MultipassOrgId = GetMiltipassOrgId(_mdb, _Token);
            MultipassUser = GetMultipassUser(_mdb, _Token);
            MultipassPass = GetMultipassPass(_mdb, _Token);
            MultipassPosId = GetMultipassPosId(_mdb, _Token);

            Browser = new WebBrowser();
            Browser.Dock = DockStyle.Fill;
            // The form is ComVisible, so the rewritten page script can call its public bt_Click
            // through window.external.
            Browser.ObjectForScripting = this;
            Controls.Add(Browser);
            ClientSize = new System.Drawing.Size(700, 400);
            Name = "CouponRecieving";
            Text = _mdb.Translate("CouponRecieving", _Token.eLang);
            RightToLeft = _Token.eLang == eLang_t.Heb ? RightToLeft.Yes : RightToLeft.No;
            Load += (sender, e) => LoadGui();
        }

        #region item params of the outside coupon companies

        /// <summary>
        /// Each getter returns the raw parameter string for the token's item; they are static and
        /// need only a CMdb and a token.
        /// </summary>
        public static string GetDtsTermId(CMdb mdb, CInfoToken Token)
        {
            return mdb.GetParam(Token.iItemId, "DtsTermId");
        }

        public static string GetIcmegaTermId(CMdb mdb, CInfoToken Token)
        {
            return mdb.GetParam(Token.iItemId, "IcmegaTermId");
        }

        public static string GetMiltipassOrgId(CMdb mdb, CInfoToken Token)
        {
            return mdb.GetParam(Token.iItemId, "MultipassOrgId");
        }

        public static string GetMultipassUser(CMdb mdb, CInfoToken Token)
        {
            return mdb.GetParam(Token.iItemId, "MultipassUser");
        }

        public static string GetMultipassPass(CMdb mdb, CInfoToken Token)
        {
            return mdb.GetParam(Token.iItemId, "MultipassPass");
        }

        public static string GetMultipassPosId(CMdb mdb, CInfoToken Token)
        {
            return mdb.GetParam(Token.iItemId, "MultipassPosId");
        }

        /// <summary>
        /// Coupon type id to its company (10 DTS, 11 Icmega, 12 Multipass ...), from the item's
        /// active Coupon_Coupon joins (GalvaRix.Coupon.CouponCompanies keeps one coupon per company).
        /// </summary>
        public static Dictionary<int, int> GetCouponCompany(CMdb mdb, short iItemId, BCCache Cache)
        {
            // Get must run before CompanyCoupon is read; ToDictionary swaps keys and values, so
            // two companies mapped to one coupon id would throw ArgumentException.
            CouponCompanies Companies = new CouponCompanies { Data = new CDBInterface(mdb, null, Cache), ItemId = iItemId };
            Companies.Get();
            return Companies.CompanyCoupon.ToDictionary(C => C.Value, C => C.Key);
        }

        #endregion

        /// <summary>The company of a coupon type; throws for a coupon of no outside company.</summary>
        public int CouponToCompany(int iCouponId)
        {
            // The first call loads the map. A coupon id missing from it throws
            // KeyNotFoundException, which LoadCoupons catches to leave that row's params empty.
            if (_CouponCompany == null)
                _CouponCompany = GetCouponCompany(_mdb, _iItemId, _Token.Cache);
            return _CouponCompany[iCouponId];
        }

        /// <summary>An own coupon is valid while not used (status 99) and not past its end date.</summary>
        public bool ValidMidaLiaCoupon(short iItemId, int iCouponInternalKey)
        {
            // Only the first returned row is tested; a null or empty result counts as invalid.
            DataSet ds = ((BCDBInterface)_Data).dsCouponLines(iItemId, iCouponInternalKey);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return false;
            DataRow dr = ds.Tables[0].Rows[0];
            // Dates compare by day, so a coupon whose end date is today still passes; a null end
            // date never expires.
            return Convert.ToInt32(dr["iStatus"]) != 99 && (dr.IsNull("dtValidEnd") || Convert.ToDateTime(dr["dtValidEnd"]).Date >= EldeTro.dt.Now().Date);
        }

        /// <summary>The order's coupon lines (when opened for an order), then the page.</summary>
        protected virtual void LoadGui()
        {
            if (_iOrderId > 0)
            {
                // Replaces any list the caller set, so the page rows match exactly the rows of
                // this query.
                Coupons = new List<Coupon>();
                EzSqlParam[] aParams = new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, _iOrderId, "@iOrderId"),
                    new EzSqlParam(SqlDbType.Int, _iReservationsLineId, "@iReservationsLineId") };
                // Both selects yield the same columns. Room coupons from ResLinesLines need
                // iCouponId > 0 and get quantity 1, price 0 and flag 0. Coupon extras from Adds
                // (bCoupon 1, iLineStatus 1) carry their own quantity and unit price and flag 1.
                DataSet ds = _mdb.Fill("select RLL.iReservationLineId, RLL.iLineId, RLL.iCouponItemId, RLL.iCouponId, RLL.sCouponNo, RLL.bCouponRecieved, 1 as iQty, 0 as cUnitPrice, 0 as Room0_Extra1 " +
                    "from ResLinesLines RLL inner join Reservations R on R.iItemId = RLL.iItemId and R.iLineId = RLL.iReservationLineId " +
                    "where RLL.iItemId = @iItemId and R.iOrderId = @iOrderId and (@iReservationsLineId = 0 or RLL.iReservationLineId = @iReservationsLineId) and RLL.iCouponId > 0 " +
                    "union all select A.iReservationLineId, A.iLineId, A.iCouponItemId, A.iCouponId, A.sCouponNo, A.bCouponRecieved, A.iQty, A.cUnitPrice, 1 " +
                    "from Adds A where A.iItemId = @iItemId and A.iOrderId = @iOrderId and (@iReservationsLineId = 0 or A.iReservationLineId = @iReservationsLineId) and A.bCoupon = 1 and A.iLineStatus = 1", aParams);
                // A null DataSet gives no lines; Index is the row number, which later becomes the
                // page row.
                for (int i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = ds.Tables[0].Rows[i];
                    // Null coupon columns become 0 and a null bCouponRecieved becomes false;
                    // Room0_Extra1 is kept as the text "0" or "1" that SetRecieved compares.
                    Coupons.Add(new Coupon
                    {
                        Index = (short)i,
                        iLineId = Convert.ToInt32(dr["iLineId"]),
                        iLineCounter = Convert.ToInt32(dr["iReservationLineId"]),
                        Room0_Extra1 = dr["Room0_Extra1"].ToString(),
                        iCouponItemId = dr.IsNull("iCouponItemId") ? (short)0 : Convert.ToInt16(dr["iCouponItemId"]),
                        iCouponId = dr.IsNull("iCouponId") ? (short)0 : Convert.ToInt16(dr["iCouponId"]),
                        sCouponNo = dr["sCouponNo"].ToString(),
                        bCouponRecieved = !dr.IsNull("bCouponRecieved") && Convert.ToBoolean(dr["bCouponRecieved"]),
                        Qty = Convert.ToInt16(dr["iQty"]),
                        Price = Convert.ToDecimal(dr["cUnitPrice"])
                    });
                }
            }
            // Runs in both cases, so an empty list still gives a page that offers the coupon
            // types.
            LoadCoupons(Coupons);
        }

        /// <summary>The lines as XML (with the item's coupon types to choose from) through CouponRecieving.xsl.</summary>
        protected void LoadCoupons(List<Coupon> lst)
        {
            XmlDocument oXml = new XmlDocument();
            // The page XML has one CouponTypes list and one Coupon element per line; these element
            // and attribute names are what CouponRecieving.xsl receives.
            XmlElement Root = oXml.CreateElement("CouponRecieving");
            oXml.AppendChild(Root);
            XmlElement Types = oXml.CreateElement("CouponTypes");
            Root.AppendChild(Types);
            // Only active types are offered. Each option value is "itemId~couponId", the same form
            // that btUpdate splits on '~'.
            foreach (bxCouponTypes C in ((BCDBInterface)_Data).CouponTypes(_iItemId).Where(C => C.bActive))
            {
                XmlElement Type = oXml.CreateElement("CouponType");
                Type.SetAttribute("value", C.iItemId + "~" + C.iCouponId);
                Type.InnerText = C.sDesc;
                Types.AppendChild(Type);
            }
            for (int i = 0; i < lst.Count; i++)
            {
                Coupon C = lst[i];
                // Stays empty for a coupon with no outside company, and imgCouponCompany then does
                // nothing for that row.
                string sParams = "";
                try
                {
                    // For example, a DTS coupon numbered 123 gives "DTS;123"; imgCouponCompany
                    // parses the enum name back with Enum.Parse and passes the number to the
                    // company's dialog.
                    sParams = ((CouponCompanyType)CouponToCompany(C.iCouponId)).ToString() + ";" + C.sCouponNo;
                }
                catch
                {
                    // a coupon of no outside company has no search
                }
                XmlElement Line = oXml.CreateElement("Coupon");
                // Row is the index into Coupons that every element id suffix ";i" on the page
                // refers back to.
                Line.SetAttribute("Row", i.ToString());
                Line.SetAttribute("iLineId", C.iLineId.ToString());
                Line.SetAttribute("iLineCounter", C.iLineCounter.ToString());
                Line.SetAttribute("Room0_Extra1", C.Room0_Extra1);
                // A line with no coupon item takes the form's item, so its value matches one of
                // the CouponTypes options.
                Line.SetAttribute("iCouponId", (C.iCouponItemId > 0 ? C.iCouponItemId : _iItemId) + "~" + C.iCouponId);
                Line.SetAttribute("sCouponNo", C.sCouponNo);
                Line.SetAttribute("bCouponRecieved", C.bCouponRecieved ? "1" : "0");
                Line.SetAttribute("sDesc", C.sDesc);
                Line.SetAttribute("Qty", C.Qty.ToString());
                Line.SetAttribute("params", sParams);
                Root.AppendChild(Line);
            }

            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "CouponRecieving.xsl"));
            StringWriter writer = new StringWriter(new StringBuilder());
            xslt.Transform(oXml, null, writer);
            string sHtml = writer.ToString();
            // Routes the page's handler calls through window.external to this form's bt_Click. The
            // other replacements point images and stylesheets at the token's folders and choose
            // Hotel.css for Hebrew, otherwise Hotel_<iLang>.css.
            sHtml = sHtml.Replace("bt_Click(", "window.external.bt_Click(");
            sHtml = sHtml.Replace("Images/", _Token.sImagesDir);
            sHtml = sHtml.Replace("Css\\", _Token.sCssDir);
            sHtml = sHtml.Replace("Default.css", _Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
            Browser.DocumentText = sHtml;
        }

        /// <summary>The page's buttons.</summary>
        public void bt_Click(string sId)
        {
            // Ids arrive as "name;row", and only the part before ';' picks the action; an unknown
            // name does nothing.
            switch (sId.Split(';')[0])
            {
                case "btUpdate":
                    btUpdate();
                    break;
                case "btCancel":
                    DialogResult = DialogResult.Cancel;
                    break;
                case "imgCouponCompany":
                    // Gets the whole id, because the row suffix is needed to find the row's
                    // elements.
                    imgCouponCompany(sId);
                    break;
            }
        }

        /// <summary>
        /// Marks each checked line not yet received as received with the coupon type and number
        /// chosen on its row (ResLinesLines for a room line, Adds for an extra), then closes.
        /// </summary>
        protected virtual void btUpdate()
        {
            for (int i = 0; i < Coupons.Count; i++)
            {
                HtmlElement elem = Browser.Document.GetElementById("bActive;" + i);
                // Skips a row whose checkbox is missing or not checked (its attribute is compared
                // with "True") and any line already received, so no line is written twice.
                if (elem == null || elem.GetAttribute("checked") != true.ToString() || Coupons[i].bCouponRecieved)
                    continue;
                // The dropdown value has the "itemId~couponId" form built in LoadCoupons; both
                // parts must parse as short.
                string[] sCouponIds = Browser.Document.GetElementById("ddliCouponId;" + i).GetAttribute("value").Split('~');
                Coupons[i].iCouponItemId = Convert.ToInt16(sCouponIds[0]);
                Coupons[i].iCouponId = Convert.ToInt16(sCouponIds[1]);
                Coupons[i].sCouponNo = Browser.Document.GetElementById("tbsCouponNo;" + i).GetAttribute("value");
                // Only a write that touched a row sets the flag, so a line whose write failed
                // stays unreceived in Coupons.
                if (SetRecieved(Coupons[i]))
                    Coupons[i].bCouponRecieved = true;
            }
            // On line the central server's rows come back once, after every line was written.
            if (_Token.eAppMode == AppMode.OnLine)
                CDoRepl.ReplOnDiferentThread(_Token);
            // Closes with OK even when some writes hit no row; the per-line outcome is visible
            // only in Coupons.
            DialogResult = DialogResult.OK;
        }

        /// <summary>Writes one order line as received (through the central server on line, btUpdate then replicates); true when a row was written.</summary>
        public bool SetRecieved(Coupon C)
        {
            if (_Token.eAppMode == AppMode.OnLine)
            {
                CWebService Service = new CWebService(_Token);
                // An extra is found by its line id alone, a room coupon also by its reservation
                // line (iLineCounter); a positive count returned means success.
                return (C.Room0_Extra1 == "1"
                    ? Service.UpdAddsCouponRecieved(_iItemId, C.iLineId, C.iCouponItemId, C.iCouponId, C.sCouponNo, _Token.iCurrUserId)
                    : Service.UpdResLinesLinesCouponRecieved(_iItemId, C.iLineCounter, C.iLineId, C.iCouponItemId, C.iCouponId, C.sCouponNo, _Token.iCurrUserId, EldeTro.dt.Now())) > 0;
            }
            List<EzSqlParam> lstParams = new List<EzSqlParam> { new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, C.iLineId, "@iLineId"),
                new EzSqlParam(SqlDbType.SmallInt, C.iCouponItemId, "@iCouponItemId"), new EzSqlParam(SqlDbType.SmallInt, C.iCouponId, "@iCouponId"),
                new EzSqlParam(SqlDbType.NVarChar, C.sCouponNo, "@sCouponNo"), new EzSqlParam(SqlDbType.Int, _Token.iCurrUserId, "@iCouponRecievedBy"),
                new EzSqlParam(SqlDbType.DateTime, EldeTro.dt.Now(), "@dtCouponRecieved") };
            // dtRepl is stamped with the same time as the receiving; the Adds update stops at this
            // SET clause.
            string sSet = "set bCouponRecieved = 1, iCouponItemId = @iCouponItemId, iCouponId = @iCouponId, sCouponNo = @sCouponNo, iCouponRecievedBy = @iCouponRecievedBy, dtRepl = @dtCouponRecieved ";
            if (C.Room0_Extra1 == "1")
                return _mdb.Execute("update Adds " + sSet + "where iItemId = @iItemId and iLineId = @iLineId", lstParams.ToArray()) > 0;
            // Only ResLinesLines also stores dtCouponRecieved, and it needs the reservation line
            // to find the row.
            sSet += ", dtCouponRecieved = @dtCouponRecieved ";
            lstParams.Add(new EzSqlParam(SqlDbType.Int, C.iLineCounter, "@iReservationLineId"));
            // The iCouponId > 0 test is on the stored value before the update, the same filter
            // LoadGui used to list room coupons.
            return _mdb.Execute("update ResLinesLines " + sSet + "where iItemId = @iItemId and iReservationLineId = @iReservationLineId and iLineId = @iLineId and iCouponId > 0", lstParams.ToArray()) > 0;
        }

        /// <summary>The outside company's search of a row's coupon (DTS, Icmega, MultiPass); the order's screen and the cash register's share it.</summary>
        protected virtual void imgCouponCompany(string Id)
        {
            try
            {
                // Id is "imgCouponCompany;row", so idParams[1] is the row index.
                var idParams = Id.Split(Convert.ToChar(";"));
                // The image element carries the params attribute that LoadCoupons wrote for this
                // row.
                var param = this.Browser.Document.GetElementById(Id).GetAttribute("params");
                if (string.IsNullOrEmpty(param))
                {
                    return;
                }

                var parameters = param.Split(';');
                // Enum.Parse throws for an unknown name; this and any other failure below is
                // swallowed by the outer catch, and the page stays as it was.
                var coupon = (CouponCompanyType)Enum.Parse(typeof(CouponCompanyType), parameters[0]);
                switch (coupon)
                {
                    case CouponCompanyType.DTS:
                        // parameters[1] is the coupon number the line had when the page was built,
                        // not any later edit on the row.
                        var frm = new SelectDtsCoupon(this._mdb, this._Token, parameters[1]);
                        if (frm.ShowDialog(this) == DialogResult.OK)
                        {
                            // Zeroes every balance item except the selected one before ResultAsXml
                            // is read.
                            for (var i = 0; i < frm.Balance.Items.Count; i++)
                            {
                                if (i != frm.Selected)
                                {
                                    frm.Balance.Items[i].Quantity = "0";
                                }
                            }

                            var result = frm.ResultAsXml;
                            if (!string.IsNullOrEmpty(result))
                            {
                                var itemId = Id.Split(';');
                                var elem = this.Browser.Document.GetElementById(string.Format("tbsCouponNo;{0}", itemId[1]));
                                // The row's number box gets the search text, and the dialog's XML
                                // goes in a param attribute; btUpdate reads only the box's value.
                                elem.SetAttribute("value", frm.Search);
                                elem.SetAttribute("param", result);
                            }
                        }

                        break;
                    case CouponCompanyType.ICMEGA:
                        var icmega = new SelectIcmegaCoupon(this._mdb, this._Token, parameters[1]);
                        if (icmega.ShowDialog(this) == DialogResult.OK)
                        {
                            var qty = (short)0;
                            // Sums the quantities of all balance items; a Quantity that is not a
                            // number throws into the outer catch.
                            foreach (Item item in icmega.Balance.Items)
                            {
                                qty += Convert.ToInt16(item.Quantity);
                            }

                            var elem = this.Browser.Document.GetElementById(string.Format("tbsLineType;{0}", idParams[1]));
                            Convert.ToInt32(elem.GetAttribute("iLineId"));
                            // qtyOrg is the row index parsed from the id and is used to index
                            // Coupons.
                            var qtyOrg = Convert.ToInt32(idParams[1]);
                            // Stops when the coupons found cover less than the line's quantity;
                            // for example, a line of 3 with balances 1 and 1 sums to 2, so the
                            // message shows and the row is left unchanged.
                            if (this.Coupons[qtyOrg].Qty > qty)
                            {
                                CMsg.Show(this._Token, this._mdb.Msg(1980, this._Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                CLogger.LogErr(string.Format("CouponRecieving.bt_Click imgCouponCompany The coupon quantity deas not cover the quantity needed"));
                                return;
                            }

                            var result = icmega.ResultAsXml;
                            if (!string.IsNullOrEmpty(result))
                            {
                                var itemId = Id.Split(';');
                                var elem1 = this.Browser.Document.GetElementById(string.Format("tbsCouponNo;{0}", itemId[1]));
                                elem1.SetAttribute("value", icmega.Search);
                                elem1.SetAttribute("param", result);
                            }
                        }

                        break;
                    case CouponCompanyType.MULTIPASS:
                        var multipass = new SelectMultiPassCoupon(this._mdb, this._Token, parameters[1]);
                        if (multipass.ShowDialog(this) == DialogResult.OK)
                        {
                            var qtyOrg = Convert.ToInt32(idParams[1]);
                            var qty = (short)0;
                            for (var i = 0; i < multipass.Balance.Items.Count; i++)
                            {
                                Item item = multipass.Balance.Items[i];
                                // Only the selected item counts: the others are zeroed, and the
                                // selected one's Name becomes the line total, so quantity 2 at
                                // price 50 gives 100 as text.
                                if (i != multipass.Selected)
                                {
                                    item.Quantity = 0.ToString();
                                }
                                else
                                {
                                    qty += Convert.ToInt16(item.Quantity);
                                    item.Name = (this.Coupons[qtyOrg].Qty * this.Coupons[qtyOrg].Price).ToString();
                                }
                            }

                            // The same cover check as for Icmega, but against the selected item's
                            // quantity alone.
                            if (this.Coupons[qtyOrg].Qty > qty)
                            {
                                CMsg.Show(this._Token, this._mdb.Msg(1980, this._Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                CLogger.LogErr(string.Format("CouponRecieving.bt_Click imgCouponCompany The coupon quantity deas not cover the quantity needed"));
                                return;
                            }

                            var result = multipass.ResultAsXml;
                            if (!string.IsNullOrEmpty(result))
                            {
                                var itemId = Id.Split(';');
                                var elem1 = this.Browser.Document.GetElementById(string.Format("tbsCouponNo;{0}", itemId[1]));
                                elem1.SetAttribute("value", multipass.Search);
                                elem1.SetAttribute("param", result);
                            }
                        }

                        break;
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>One coupon line being redeemed (RegCouponRecieving.btUpdate).</summary>
    public class CCouponRecievingLine
    {
        public short iItemId;
        public int iLineId;
        public short iLineCounter;
        /// <summary>
        /// An int flag, unlike the "0"/"1" text that Coupon.Room0_Extra1 holds.
        /// </summary>
        public int Res0_Extra1;
        public short iCouponItemId;
        public short iCouponId;
        public string sCouponNo;
        public string CouponParam;
        public int iUpdateBy;

        /// <summary>
        /// Sets every numeric field to zero and both strings to empty rather than null.
        /// </summary>
        public void Clear()
        {
            iItemId = 0;
            iLineId = 0;
            iLineCounter = 0;
            Res0_Extra1 = 0;
            iCouponItemId = 0;
            iCouponId = 0;
            sCouponNo = "";
            CouponParam = "";
            iUpdateBy = 0;
        }
    }
}
