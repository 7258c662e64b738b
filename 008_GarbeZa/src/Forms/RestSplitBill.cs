using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix.Invoice;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Splits a restaurant table bill: the lines of its delivery invoice are listed (part 5 of the
    /// Restaurant query), and the checked ones move to a new delivery invoice of the same client,
    /// the old invoice getting them back with the opposite quantity. The new invoice's keys are
    /// iRetVal_InvoiceInternalKey and iRetVal_InvoiceId. Its page (RestSplitBill.htm) calls
    /// bt_Click.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class RestSplitBill : Form
    {
        private readonly CInfoToken _Token;
        private readonly CMdb _mdb;
        private readonly CItem _Item;
        private readonly int _iInvoiceInternalKey;
        private readonly CRestTable _Tbl;
        private readonly List<CCashRegItem> _lstLines = new List<CCashRegItem>();
        private CWebService _Service;
        private WebBrowser webBrowser1;

        public int iRetVal_InvoiceInternalKey;
        public int iRetVal_InvoiceId;

        public RestSplitBill(CInfoToken Token, CMdb mdb, short iItemId, int iInvoiceInternalKey, CRestTable Tbl, int iBillIndex, DateTime dtLastReplInvoices_ServerTime)
        {
            _Token = Token;
            _mdb = mdb;
            _Item = _Token.GetItem(iItemId);
            _iInvoiceInternalKey = iInvoiceInternalKey;
            _Tbl = Tbl;
            webBrowser1 = new WebBrowser();
            webBrowser1.Dock = DockStyle.Fill;
            webBrowser1.ObjectForScripting = this;
            Controls.Add(webBrowser1);
            ClientSize = new System.Drawing.Size(520, 420);
            StartPosition = FormStartPosition.CenterParent;
            Text = _mdb.Translate("SplitBill", _Token.eLang);
            RightToLeft = _Token.eLang == eLang_t.Heb ? RightToLeft.Yes : RightToLeft.No;
            LoadLines();
            Load += RestSplitBill_Load;
        }

        /// <summary>The lines of the bill's delivery invoice, one per unit so that a unit can move.</summary>
        private void LoadLines()
        {
            // Part 5 of the '~'-separated Restaurant query lists the invoice lines. The two keys
            // are pasted in as number text.
            string sSql = _mdb.SQLQuery("Restaurant").Split('~')[5];
            sSql = sSql.Replace("@iItemId", _Item.iInvoiceItemId.ToString()).Replace("@iInvoiceInternalKey", _iInvoiceInternalKey.ToString());
            DataView dv = _mdb.ds(sSql).Tables[0].DefaultView;
            // The order by iLineId fixes the unit order. Each checkbox id "chk;n" is an index into
            // _lstLines, so this order must stay the same while the form is open.
            dv.Sort = "iLineId";
            for (int i = 0; i < dv.Count; i++)
            {
                short iQty = Convert.ToInt16(dv[i]["iQty"]);
                // Each unit becomes its own entry, so a line with iQty 3 gives three checkboxes. A
                // line with iQty 0 or less gives none.
                for (int j = 0; j < iQty; j++)
                {
                    CCashRegItem Line = new CCashRegItem();
                    Line.iExtraId = Convert.ToInt16(dv[i]["iItemInternalKey"]);
                    Line.sDesc = dv[i]["sDesc"].ToString();
                    Line.iQty = 1;
                    Line.cUnitPrice = Convert.ToDecimal(dv[i]["cUnitPrice"]);
                    Line.cDiscountPercent = Convert.ToDecimal(dv[i]["cDiscountPercent"]);
                    // Coupon lines keep their coupon id and number, so a moved unit can carry the
                    // coupon reference onto the new invoice.
                    if (Convert.ToInt32(dv[i]["iRefType"]) == (int)eRefType_t.Coupon)
                    {
                        Line.iCouponId = Convert.ToInt16(dv[i]["iRefId"]);
                        Line.sCouponNo = dv[i]["iRefId2"].ToString();
                    }
                    // Every unit starts unchecked, which matches the unchecked boxes on the page.
                    Line.bActive = false;
                    _lstLines.Add(Line);
                }
            }
        }

        private void RestSplitBill_Load(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            // Row i's checkbox id is "chk;i", and bt_Click turns it back into the index of
            // _lstLines[i].
            for (int i = 0; i < _lstLines.Count; i++)
                sb.AppendFormat("<tr><td><input type=\"checkbox\" id=\"chk;{0}\" onclick=\"bt_Click(this.id)\" /></td><td>{1}</td><td>{2}</td></tr>",
                    i, System.Web.HttpUtility.HtmlEncode(_lstLines[i].sDesc), _lstLines[i].cPrice.ToString("N2"));
            string sHtml = CWasMisc.InnerHTML("RestSplitBill.htm", _mdb, _Token, _Token.eLang);
            // The page's bt_Click calls go to window.external, which ObjectForScripting makes this
            // form. They land on the public bt_Click below.
            sHtml = sHtml.Replace("bt_Click(", "window.external.bt_Click(");
            sHtml = sHtml.Replace("Css\\", _Token.sCssDir);
            // Hebrew uses Hotel.css. Any other language uses Hotel_<iLang>.css, so iLang 2 gives
            // Hotel_2.css.
            sHtml = sHtml.Replace("Default.css", _Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
            sHtml = sHtml.Replace("<!--Lines-->", sb.ToString()).Replace("{sTableName}", System.Web.HttpUtility.HtmlEncode(_Tbl.sTableName));
            webBrowser1.DocumentText = sHtml;
        }

        /// <summary>chk;n checks or unchecks a unit, btSplit moves the checked units, btCancel closes.</summary>
        public void bt_Click(string sId)
        {
            string[] aArgs = sId.Split(';');
            switch (aArgs[0])
            {
                case "chk":
                    CCashRegItem Line = _lstLines[Convert.ToInt32(aArgs[1])];
                    Line.bActive = !Line.bActive;
                    break;
                case "btSplit":
                    // When Split fails, message 12 shows and the form stays open for another try.
                    if (Split())
                        DialogResult = DialogResult.OK;
                    else
                        CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case "btCancel":
                    DialogResult = DialogResult.Cancel;
                    break;
            }
        }

        /// <summary>Moves the checked units to a new delivery invoice; false when none is checked or a write fails.</summary>
        public bool Split()
        {
            List<CCashRegItem> lstMoved = _lstLines.FindAll(L => L.bActive);
            // With nothing checked, nothing is written.
            if (lstMoved.Count == 0)
                return false;

            // The new invoice is written first. The old invoice is reversed only after the new one
            // succeeds.
            BCInvoice NewInvoice = NewDeliveryInvoice(lstMoved, 1);
            if (_Token.eAppMode == AppMode.OffLine)
            {
                // Off line, the keys come from the invoice object after its insert. On line, they
                // come from the first row of the returned DataSet.
                if (NewInvoice.DBInsert(_Item, NewInvoice.lstInvoiceLines, _Tbl.Table_Info.iWaiterId) <= 0)
                    return false;
                iRetVal_InvoiceInternalKey = NewInvoice.iInvoiceInternalKey;
                iRetVal_InvoiceId = NewInvoice.iInvoiceId;
            }
            else
            {
                DataSet ds = NewInvoice.DBInsert(_Item, _Tbl.Table_Info.iWaiterId, 0);
                if (ds == null)
                    return false;
                iRetVal_InvoiceInternalKey = Convert.ToInt32(ds.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                iRetVal_InvoiceId = Convert.ToInt32(ds.Tables[0].Rows[0]["iInvoiceId"]);
            }

            // If this write fails, Split returns false, but the new invoice is already stored and
            // iRetVal_* hold its keys.
            BCInvoice OldInvoice = NewDeliveryInvoice(lstMoved, -1);
            // The reversal lines are added to the existing invoice under its own key, not written
            // as a new invoice.
            OldInvoice.iInvoiceInternalKey = _iInvoiceInternalKey;
            return OldInvoice.DBInsert_ToExistsInvoice(_Item);
        }

        /// <summary>A delivery invoice of the bill's client with the units, their quantity times iSign.</summary>
        private BCInvoice NewDeliveryInvoice(List<CCashRegItem> lstLines, int iSign)
        {
            BCInvoice Invoice;
            if (_Token.eAppMode == AppMode.OffLine)
                Invoice = new CInvoiceOffLine(_Token, _mdb);
            else
            {
                // One web service object is shared by both invoices of a split.
                if (_Service == null)
                    _Service = new CWebService(_Token);
                Invoice = new CInvoiceOnLine(_Token, _mdb);
                ((CInvoiceOnLine)Invoice).Service = _Service;
            }
            decimal cVat = 0;
            // A missing or unreadable cVat parameter leaves 0, so no VAT is split out.
            try { cVat = EZMisc.CMisc.ToDecimal(_mdb.GetParam(_Item.iInvoiceItemId, "cVat")); }
            catch { }
            DataSet dsHeader = _mdb.Fill("select * from InvoiceHeader where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _Item.iInvoiceItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, _iInvoiceInternalKey, "@iInvoiceInternalKey") });
            // The bill's header row must exist. Rows[0] throws when none is found.
            DataRow drHeader = dsHeader.Tables[0].Rows[0];

            Invoice.InvoiceType = eInvoiceType_t.Delivery;
            Invoice.iItemId = _Item.iInvoiceItemId;
            Invoice.iResItemId = _Item.iItemId;
            // The register, client and fixed details are copied, so the new invoice belongs to the
            // same client as the bill.
            Invoice.iHPIndex = Convert.ToInt16(drHeader["iHPIndex"]);
            Invoice.iCashRegistrNo = Convert.ToInt16(drHeader["iCashRegistrNo"]);
            Invoice.iClientId = Convert.ToInt32(drHeader["iClientId"]);
            Invoice.sInvFixedDetails = drHeader["sInvFixedDetails"].ToString();
            Invoice.cExchangeRate = 1;
            Invoice.bLocationHeadOffice = _Token.bHeadOffice || _Token.bHeadOfficeStation;
            Invoice.dtPayment = DateTime.Now;
            Invoice.dtValue = DateTime.Now;
            Invoice.sRemark = "";
            Invoice.cAmount = 0;
            foreach (CCashRegItem Item in lstLines)
            {
                CInvoiceLine Line = new CInvoiceLine();
                Line.bInclude = true;
                Line.sDesc = Item.sDesc;
                // iSign is 1 for the new invoice and -1 for the reversal, so a moved unit is 1 on
                // one invoice and -1 on the other.
                Line.iQty = (short)(Item.iQty * iSign);
                Line.cUnitPrice = Item.cUnitPrice;
                Line.cDiscount = Item.cDiscount * iSign;
                Line.cPrice = Item.cPrice * iSign;
                Line.cVat = cVat;
                Line.iItemInternalKey = Item.iExtraId;
                Line.iResItemId = _Item.iItemId;
                Line.iCurrency = _Token.iCountryCurrency;
                Line.eTaxBaseDocType = eTaxBaseDocType_t.None;
                if (Item.bCoupon)
                {
                    Line.eRefType = eRefType_t.Coupon;
                    Line.iRefId = Item.iCouponId;
                    int iCouponNo;
                    // A coupon number that is not numeric leaves iRefId2 unset.
                    if (int.TryParse(Item.sCouponNo, out iCouponNo))
                        Line.iRefId2 = iCouponNo;
                }
                Invoice.lstInvoiceLines.Add(Line);
                Invoice.cAmount += Line.cPrice;
            }
            // Prices include VAT. With cAmount 117 and cVat 17, this is 117 − 117 / 1.17 = 17.
            Invoice.cVat = Invoice.cAmount - Invoice.cAmount / (1 + cVat / 100);
            return Invoice;
        }
    }
}
