/*
 * Makes frmInvoice the host that InvoiceEngine works through. The engine reads the client, lines,
 * tenders, totals and item parameters from the public members here, and calls back for card
 * charging, messages, printing and results. Val prefers the live HTML element and falls back to
 * _dicPage, so values set before the page exists are still read. LoadDocument runs after the first
 * completed document: it reads the item's parameters, builds the item select list, then loads an
 * order, several orders, a credit's base invoice or a client. Every field change passes through
 * OnBlur, which updates FrmGui's lines and refreshes the totals. bt_Click builds a new engine for
 * each OK or draft.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using EldeTro;
using EldeTro.Cache;
using EZdb;
using EZMisc;
using CalvoNix;
using GalvaRix.Invoice;
using RalteRia.Data.Entity;
using EZInvoice.MyClasses;

namespace EZInvoice
{
    /// <summary>
    /// frmInvoice as InvoiceEngine's host (GalvaRix.Invoice.InvoiceUser) and the page handlers the
    /// other pieces call. What the page shows is kept in _dicPage by element id: OnBlur (called by
    /// the page) and SetVal write it, Val reads it, so the engine reads what the user typed.
    /// </summary>
    public partial class frmInvoice
    {
        /// <summary>
        /// Besides element values, this holds attribute entries keyed "name;tender;attr" from
        /// SetItemAttribute. Clear removes the tender ("Tender...") and payment field ("tbs;...")
        /// entries.
        /// </summary>
        private Dictionary<string, string> _dicPage = new Dictionary<string, string>();
        private BCCache _Cache;
        private int _iClerkId;

        #region page values
        /// <summary>
        /// Returns null both before a document is loaded and when no element has the id. Every
        /// caller checks for null.
        /// </summary>
        private HtmlElement Ele(string sId)
        {
            return webBrowser1.Document == null ? null : webBrowser1.Document.GetElementById(sId);
        }

        /// <summary>
        /// When the element exists, its current value wins, even one typed but not yet blurred. An
        /// id found nowhere gives an empty string.
        /// </summary>
        private string Val(string sId)
        {
            HtmlElement ele = Ele(sId);
            if (ele != null) return ele.GetAttribute("value") ?? "";
            string s;
            return _dicPage.TryGetValue(sId, out s) ? s : "";
        }

        /// <summary>
        /// The dictionary is written even when no element exists yet, so Val can return the value
        /// before the page is loaded.
        /// </summary>
        private void SetVal(string sId, string sValue)
        {
            _dicPage[sId] = sValue;
            HtmlElement ele = Ele(sId);
            if (ele != null) ele.SetAttribute("value", sValue);
        }

        /// <summary>
        /// Checked means the string "True". With no element, a stored value counts only if it is
        /// "True", as LoadClientByClientId stores for chkbNoVat through bool.ToString.
        /// </summary>
        private bool Checked(string sId)
        {
            HtmlElement ele = Ele(sId);
            if (ele != null) return ele.GetAttribute("checked") == true.ToString();
            return Val(sId) == true.ToString();
        }

        /// <summary>
        /// Any text that does not convert, including an empty string, gives 0.
        /// </summary>
        private decimal ValDecimal(string sId)
        {
            try { return Convert.ToDecimal(Val(sId)); }
            catch { return 0; }
        }

        /// <summary>
        /// Called by the page when a field loses focus: keeps the field's value and recalculates
        /// the lines, the totals and the balance.
        /// </summary>
        public void OnBlur(string sId, string sValue)
        {
            try
            {
                // An empty value does not overwrite what is stored, and the line update below is
                // then skipped as well.
                if (!string.IsNullOrEmpty(sValue)) SetVal(sId, sValue);
                string[] sTypes = sId.Split(';');
                if (sTypes.Length == 2 && FrmGui != null)
                {
                    int iLine;
                    if (int.TryParse(sTypes[1], out iLine) && sTypes[0] != "TendercPrice" && sTypes[0] != "TenderId")
                    {
                        // A line typed on an empty row of the page joins the document's lines.
                        while (!string.IsNullOrEmpty(sValue) && FrmGui.Lines.Count <= iLine) FrmGui.AddLine();
                    }
                    // No value (the form's own call after it set the line, as ddl_Change does for an item chosen) keeps the line.
                    if (!string.IsNullOrEmpty(sValue) && iLine < FrmGui.Lines.Count && sTypes[0] != "TendercPrice" && sTypes[0] != "TenderId")
                    {
                        // Reads go through Val rather than sValue, so they see the element's
                        // current value or the stored one.
                        CGui_InvLine Line = FrmGui.Lines[iLine];
                        // For the item select, "12~2~7" has three parts, so part 2 gives
                        // iItemInternalKey 7. A plain "5" gives 5, and a value with two parts
                        // takes part 0.
                        switch (sTypes[0])
                        {
                            // Editing the description does not change any amount.
                            case "tbsDesc": Line.sDesc = Val(sId); break;
                            // Quantity "3" with unit price 50 gives cPrice 150. A quantity that
                            // does not convert keeps the previous one, but the price is still
                            // recomputed.
                            case "tbiQty": try { Line.iQty = Convert.ToInt16(Val(sId)); } catch { } Line.cPrice = Line.cUnitPrice * Line.iQty; break;
                            // A unit price that does not convert becomes 0, and so does the line's
                            // price.
                            case "tbcUnitPrice": Line.cUnitPrice = ValDecimal(sId); Line.cPrice = Line.cUnitPrice * Line.iQty; break;
                            // A price typed directly replaces cPrice without touching the unit
                            // price, until the quantity or unit price changes again.
                            case "tbcPrice": Line.cPrice = ValDecimal(sId); break;
                            // The line's active mark decides whether it counts in Total and
                            // TotalVat.
                            case "chkYesno": Line.bActive = Checked(sId); break;
                            case "ddliLinesCurrency": try { Line.iCurrency = Convert.ToInt16(Val(sId)); } catch { } break;
                            // The item select's value: its key, or the item's barcode "item~kind~key" (ddl_Change).
                            case "ddliItemInternalKey": Line.sItemInternalKey = Val(sId); string[] aKey = Line.sItemInternalKey.Split('~'); int.TryParse(aKey[aKey.Length > 2 ? 2 : 0], out Line.iItemInternalKey); break;
                        }
                    }
                }
                // The total and the balance are shown after every change.
                SetVal("tbcTotal", Total.ToString("N2"));
                SetVal("tbcTotalVat", TotalVat.ToString("N2"));
                // The balance is Total less TotalPayments, both in local currency. A total of 1000
                // with 400 paid shows 600.00.
                SetVal("tbcBalance", (Total - TotalPayments).ToString("N2"));
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failing field never reaches the page's
                // call or the blur handler.
                CLogger.LogErr("frmInvoice.OnBlur", ex);
            }
        }
        #endregion

        #region form
        /// <summary>
        /// The handler unhooks itself before loading, so LoadDocument runs for the first completed
        /// document only and not on later navigations.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            webBrowser1.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
            LoadDocument();
        }

        /// <summary>
        /// Fills the page for what the form was opened for: the order(s), the invoice a credit is based on, or an empty document.
        /// </summary>
        private void LoadDocument()
        {
            // The item is the invoice item when one is set, otherwise the reservation item.
            _GGlobals.Item = _Token.GetItem(_GGlobals.iInvoiceItemId > 0 ? _GGlobals.iInvoiceItemId : _GGlobals.iResItemId);
            _Ext = new frmInvoiceExt(_Token, _mdb);
            // An existing FrmGui is kept together with its lines.
            if (FrmGui == null) FrmGui = new CGui_FrmInvoice();
            short iInvItemId = _GGlobals.Item.iInvoiceItemId;
            // These flags are true only for the exact string "True". A missing or other value
            // means false.
            _Params.bRecieptsOnly = _mdb.GetParam(iInvItemId, "bRecieptsOnly") == true.ToString();
            _Params.bRecieptsMixMode = _mdb.GetParam(iInvItemId, "bRecieptsMixMode") == true.ToString();
            _Params.bPrintRecieptDetails = _mdb.GetParam(iInvItemId, "bPrintRecieptDetails") == true.ToString();
            _Params.bManualInvoice = _mdb.GetParam(iInvItemId, "bManualInvoice") == true.ToString();
            // This one is read from the item's own id rather than the invoice item. It is true
            // unless the value is exactly "0", so a missing parameter counts as true.
            _Params.bMnthlyPay_CoordinatePayments = _mdb.GetParam(_GGlobals.Item.iItemId, "MnthlyPay_CoordinatePayments") != "0";
            // A value that does not convert leaves the previous setting unchanged.
            try { _Params.iHPIndex = Convert.ToInt16(_mdb.GetParam(iInvItemId, "iHPIndex")); } catch { }
            try { _iDefaultInvoiceType = Convert.ToInt32(_mdb.GetParam(iInvItemId, "iDefaultInvoiceType")); } catch { }
            _sHPNumber = _mdb.GetParam(iInvItemId, "sHPNumber") ?? "";
            _sInvoiceBusinessName = _mdb.GetParam(iInvItemId, "InvoiceBusinessName") ?? "";
            Fill_Params_LstExchangeRate();
            // The lines' item select (ddl_Change reads it): the item's room types and active extras, by barcode "item~kind~id".
            short iResItemId = _GGlobals.iResItemId;
            // Room types get the barcode "item~1~subitem" and active extras get "item~2~extra"
            // with their base price. For item 12 and sub item 7 the barcode is "12~1~7", and
            // OnBlur takes part 2 as the line's key.
            _aItemsList = new System.Collections.ArrayList();
            foreach (var Sub in _DBInterface.SubItems(iResItemId).Values)
                _aItemsList.Add(new CSimpleItem { sDesc = Sub.sName, sBarcode = iResItemId + "~1~" + Sub.iSubItemId });
            // Only active extras are offered. The list is built with the reservation item's parent
            // item and the signed-in language.
            foreach (GalvaRix.CExtra Extra in new GalvaRix.CExtrasList(_DBInterface, iResItemId, _Token.GetItem(iResItemId).iParentItemId, _Token.eLang).lstExtras)
                if (Extra.bActive) _aItemsList.Add(new CSimpleItem { sDesc = Extra.sDesc, sBarcode = iResItemId + "~2~" + Extra.iExtraId, cUnitPrice = Extra.cBasePrice });

            // Only the first case that applies is loaded: one order, then a list of orders, then a
            // credit's base invoice, then a client. With none of them the document stays empty.
            if (_GGlobals.iOrderId > 0)
            {
                // A single order is loaded with the third to fifth arguments false, true, true.
                LoadByOrder(_eFrmInvoice_LoadingType, new COrderKey(_GGlobals.iResItemId, _GGlobals.iOrderId), false, true, true, false, (eInvoiceType_t)_iDefaultInvoiceType);
            }
            else if (_lstOrderIds != null && _lstOrderIds.Count > 0)
            {
                for (int i = 0; i < _lstOrderIds.Count; i++)
                    LoadByOrder(_eFrmInvoice_LoadingType, new COrderKey(_lstOrderIds[i].iItemId, _lstOrderIds[i].iOrderId), true, i == 0, i == _lstOrderIds.Count - 1, false, (eInvoiceType_t)_iDefaultInvoiceType);
            }
            else if (_iInvoiceCreditBasedOn > 0)
                LoadInvoiceCredit_BasedOnInvoice(_GGlobals.iResItemId, _iInvoiceCreditBasedOn);
            else if (_GGlobals.iClientId > 0)
                LoadClientByClientId(_GGlobals.Item.iParentItemId, _GGlobals.iClientId);
        }

        private void frmInvoice_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A card clearing in progress must end first, unless the form is closed on purpose.
            if (_bInCCProcess && !_bCloseAnyway)
            {
                // ClearCard keeps _bInCCProcess true until the charge call returns. btCancel sets
                // _bCloseAnyway so that it can still close.
                e.Cancel = true;
                return;
            }
            // The form leaves the token's list of open forms only when the close goes ahead.
            _Token.Forms.Remove(this);
        }

        private void frmInvoice_ResizeEnd(object sender, EventArgs e)
        {
            // Saved in the order frmInvoice_Load reads back.
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }

        private void e_Click(object sender, HtmlElementEventArgs e)
        {
            HtmlElement ele = sender as HtmlElement;
            // A click on a page element goes to ddl_Change with that element's id.
            if (ele != null) ddl_Change(ele.Id);
        }

        private void e_GotFocus(object sender, HtmlElementEventArgs e)
        {
            _Token.MarkSystemClicked();
        }

        private void e_LostFocus(object sender, HtmlElementEventArgs e)
        {
            HtmlElement ele = sender as HtmlElement;
            // A blur passes the element's current value, so an emptied field keeps its stored
            // value in OnBlur.
            if (ele != null) OnBlur(ele.Id, ele.GetAttribute("value"));
        }

        private void e_KeyPress(object sender, HtmlElementEventArgs e)
        {
            // Enter moves on as a blur does.
            HtmlElement ele = sender as HtmlElement;
            if (ele != null && e.KeyPressedCode == 13) OnBlur(ele.Id, ele.GetAttribute("value"));
        }

        /// <summary>Reloads the exchange rates of the token into the form's rate slots.</summary>
        private void Fill_Params_LstExchangeRate()
        {
            // Slots 0 to 3 are always set, and slot i is given currency i. A missing array, a
            // short array or a rate of zero or less gives 1. The rates {3.7} put 3.7 in slot 0 and
            // 1 in slots 1 to 3.
            decimal[] aRates = _Token.aExchangeRates as decimal[];
            for (int i = 0; i < 4; i++)
                _Params.lstExchangeRates.SetExchangeRate(i, (short)i, aRates != null && i < aRates.Length && aRates[i] > 0 ? aRates[i] : 1);
        }

        /// <summary>Empties the invoice lines and the tenders of the page.</summary>
        private void Clear()
        {
            // Besides the lines and the invoice object, the stored tender and payment field values
            // are dropped.
            if (FrmGui != null) FrmGui.Lines.Clear();
            _Invoice.Clear();
            // The keys are copied first because a Dictionary cannot be changed while it is
            // enumerated.
            foreach (string sKey in new List<string>(_dicPage.Keys))
                if (sKey.StartsWith("Tender") || sKey.StartsWith("tbs;")) _dicPage.Remove(sKey);
        }

        /// <summary>Locks the client fields once the client comes from the order.</summary>
        private void DisableClient()
        {
            // Only elements already on the page are disabled. Nothing is kept in _dicPage, so this
            // has no effect before the page loads.
            foreach (string sId in new[] { "tbsUserFullName", "tbsTel", "tbsEmail", "tbsID" })
            {
                HtmlElement ele = Ele(sId);
                if (ele != null) ele.SetAttribute("disabled", "disabled");
            }
        }

        /// <summary>Shows the client's details in the client area.</summary>
        private void LoadClientByClientId(short iItemId, int iClientId)
        {
            // The client id and _Client are set even when no details row is found.
            _GGlobals.iClientId = iClientId;
            _Client = new EZdb.CClient(_mdb);
            _Client.iItemId = iItemId;
            _Client.iClientId = iClientId;
            DataSet ds = _DBInterface.dsClientDetails(iItemId, iClientId);
            if (ds.Tables[0].Rows.Count == 0) return;
            DataRow dr = ds.Tables[0].Rows[0];
            // A column missing from the result reads as an empty string, so the fields fill from
            // whatever columns dsClientDetails returns.
            Func<string, string> col = s => dr.Table.Columns.Contains(s) ? dr[s].ToString() : "";
            SetVal("tbsUserFullName", col("sFullName"));
            SetVal("tbsEmail", col("sEmailAdd"));
            SetVal("tbsTel", col("sTel1"));
            SetVal("tbsTel2", col("sTel2"));
            SetVal("tbsFax", col("sFax"));
            SetVal("tbsAddress", col("sAddress"));
            SetVal("tbsAddress2", col("sAddress2"));
            SetVal("tbsZipCode", col("sZipCode"));
            SetVal("tbsID", col("sID"));
            SetVal("ddliLang", col("iLang"));
            // A value of "1" or "True" from the database is stored as "True", which Checked reads
            // as checked.
            SetVal("chkbNoVat", (col("bNoVat") == "1" || col("bNoVat") == true.ToString()).ToString());
            _Client.sRemark2 = col("sRemark2");
            // The client language is used by ClientLang when the page has none and by PrintDraft.
            // A value that does not convert keeps the previous one.
            try { _eClientLang = (eLang_t)Convert.ToInt32(col("iLang")); } catch { }
        }

        /// <summary>
        /// Called by the page's buttons. "btOk" produces the document through InvoiceEngine,
        /// "btDraft" prints it as a draft, "btCancel" closes.
        /// </summary>
        public void bt_Click(string sId)
        {
            _Token.MarkSystemClicked();
            try
            {
                switch (sId)
                {
                    case "btOk":
                    case "btDraft":
                        // A new engine is built for each click, and the lists it may add to start
                        // empty. Previous receipts and closing invoices are copied in, so the
                        // form's own lists are not extended by the engine.
                        InvoiceEngine Engine = new InvoiceEngine
                        {
                            Data = _DBInterface,
                            User = this,
                            Invoice = _Invoice,
                            Reciept = _Reciept,
                            PrevReciepts = new List<CPrevReciept>(),
                            RecieptClosingInvoices = new List<BCInvoiceBase>(),
                            Cards = _Cards,
                            CCClearsucceeded = _lstCCClearsucceeded,
                            ReservationCards = _ResCards,
                            Delivery = new List<BCInvoiceBase>(),
                            CouponsForInvoice = new List<GalvaRix.Coupon.CCouponInvoiceLine>(),
                        };
                        if (_lstPrevReciepts != null)
                            foreach (CPrevReciept r in _lstPrevReciepts) Engine.PrevReciepts.Add(r);
                        if (_lstRecieptClosingInvoices != null)
                            foreach (BCInvoiceBase r in _lstRecieptClosingInvoices) Engine.RecieptClosingInvoices.Add(r);
                        if (sId == "btOk") Engine.Produce(); else Engine.Draft();
                        // A message is shown only when the engine failed and gave one.
                        if (!Engine.Ok && Engine.Message != null)
                            CMsg.Show(_Token, Engine.Message.Msg, MessageBoxButtons.OK, (MessageBoxIcon)Engine.Message.Icon);
                        break;
                    case "btCancel":
                        // Setting _bCloseAnyway lets frmInvoice_FormClosing close the form even
                        // while a card charge is marked as running.
                        _bCloseAnyway = true;
                        CloseDlg();
                        break;
                    case "bNikuyMasBaMakor":
                    case "bInvoiceCreadit_ShowTenderArea":
                        // OnBlur with an empty value stores nothing and changes no line; it only
                        // refreshes the total, VAT and balance.
                        OnBlur("tbcPrice;0", "");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown to the page.
                CLogger.LogErr("frmInvoice.bt_Click", ex);
            }
        }
        #endregion

        #region InvoiceUser: operation
        /// <summary>
        /// On line only when a service exists and reports itself on line.
        /// </summary>
        public bool IsServcieOnLine { get { return _Service != null && _Service.IsOnLine; } }
        public eInvoiceType_t InvoiceType { get { return _eInvoiceType; } }
        private eInvoiceType_t _eInvoiceType
        {
            get
            {
                int i;
                // The page's type select wins when its value parses as a number; otherwise the
                // invoice object's type is used.
                return int.TryParse(Val("ddlInvoiceType"), out i) ? (eInvoiceType_t)i : _Invoice.InvoiceType;
            }
        }
        public bool InvoiceCreadit_ShowTenderArea { get { return Checked("bInvoiceCreadit_ShowTenderArea"); } }
        /// <summary>
        /// The value goes both to the stored value and to the element's text, since the label shows
        /// its inner text.
        /// </summary>
        public string Remark2 { set { SetVal("lblRemark2", value); HtmlElement e = Ele("lblRemark2"); if (e != null) e.InnerText = value; } }
        /// <summary>
        /// More than one character after trimming is needed, so "A" fails and "Al" passes.
        /// </summary>
        public bool GuestNameValid { get { return UserFullName.Trim().Length > 1; } }

        /// <summary>The page's tender rows: tender id, amount and currency of each row.</summary>
        public List<Payment> PaymentTypes
        {
            get
            {
                List<Payment> lst = new List<Payment>();
                // Rows are counted from 0 up to the first index with neither an element nor a
                // stored TenderId. With rows 0 and 1 present and 2 missing, two rows are returned
                // even if row 3 exists.
                for (int i = 0; Ele("TenderId;" + i) != null || _dicPage.ContainsKey("TenderId;" + i); i++)
                {
                    Payment p = new Payment();
                    // A tender id that does not convert stays 0, and Payments then leaves the row
                    // out.
                    try { p.Type = Convert.ToInt32(Val("TenderId;" + i)); } catch { }
                    p.Amount = ValDecimal("TendercPrice;" + i);
                    // A currency that does not convert falls back to the country currency.
                    try { p.Currency = Convert.ToInt16(Val("ddliTenderCurrency;" + i)); } catch { p.Currency = _Token.iCountryCurrency; }
                    lst.Add(p);
                }
                return lst;
            }
        }
        /// <summary>
        /// Only rows with a chosen tender type count as payments.
        /// </summary>
        public List<Payment> Payments { get { return PaymentTypes.FindAll(p => p.Type > 0); } }
        public void WaitCursor() { Cursor = Cursors.WaitCursor; }
        public void DefaultCursor() { Cursor = Cursors.Default; }
        /// <summary>
        /// The country currency always has rate 1. Any other currency takes its rate slot.
        /// </summary>
        public decimal GetExchangeRate(int Currency) { return Currency == _Token.iCountryCurrency ? 1 : _Params.lstExchangeRates.GetExchangeRate(Currency); }
        public short CountryCurrency { get { return _Token.iCountryCurrency; } }
        public int GGlobalsOrderId { get { return _GGlobals.iOrderId; } }
        /// <summary>
        /// The reservation's currency when one is loaded, otherwise the country currency.
        /// </summary>
        public short OrderCurrency { get { return _Params.m_Reservation == null ? _Token.iCountryCurrency : _Params.m_Reservation.iCurrency; } }
        public string OrderExchangeRate { get { return Val("tbcExchangeRate;1"); } }
        public decimal TotalPayments
        {
            get
            {
                decimal c = 0;
                // Each payment is converted to local currency: 100 at a rate of 3.7 adds 370.
                foreach (Payment p in Payments) c += p.Amount * GetExchangeRate(p.Currency);
                return c;
            }
        }
        /// <summary>The active lines' amounts in local currency, with VAT added where prices are without VAT.</summary>
        public decimal Total
        {
            get
            {
                decimal c = 0;
                if (FrmGui != null)
                    foreach (CGui_InvLine Line in FrmGui.Lines)
                        if (Line.bActive) c += Line.cPrice * GetExchangeRate(Line.iCurrency);
                // tbcDiscount is a percentage of the lines' sum. Lines of 1000 with a discount of
                // 10 give 900, and TotalVat is added only when VatIncluded is "1".
                c -= c * Discount / 100;
                if (VatIncluded == "1") c += TotalVat;
                return c;
            }
        }
        /// <summary>
        /// True only for the exact string "True".
        /// </summary>
        public bool InvMustHaveID { get { return _mdb.GetParam(InvoiceItemId, "bInvMustHaveID") == true.ToString(); } }
        public decimal InvMustHaveIDAmoint { get { return EZMisc.CMisc.ToDecimal(_mdb.GetParam(InvoiceItemId, "cInvMustHaveIDAmount")); } }
        public string ID { get { return Val("tbsID"); } }
        /// <summary>
        /// A register number that does not convert gives 0.
        /// </summary>
        public short CashRegistrNo { get { try { return Convert.ToInt16(_mdb.GetParam(InvoiceItemId, "iCashRegistrNo")); } catch { return 0; } } }
        public short InvoiceItemId { get { return _GGlobals.Item.iInvoiceItemId; } }
        public short Lang { get { return (short)_Token.eLang; } }
        public bool IsOnLine { get { return _Token.eAppMode == AppMode.OnLine; } }
        public short HPItemId_when_NoMixItems { get { return _iHPItemId_when_NoMixItems; } }
        public string HPNumber { get { return _sHPNumber; } }
        public string InvoiceBusinessName { get { return _sInvoiceBusinessName; } }
        #endregion

        #region InvoiceUser: client
        /// <summary>
        /// The setter writes _GGlobals, so the engine and the form's loads share the same client
        /// id.
        /// </summary>
        public int ClientId { get { return _GGlobals.iClientId; } set { _GGlobals.iClientId = value; } }
        /// <summary>
        /// Each read builds a new client from the page's current values, under the clients' item,
        /// which is the parent of the current item.
        /// </summary>
        public BCClient FillClient
        {
            get
            {
                EZdb.CClient C = new EZdb.CClient(_mdb);
                C.iItemId = ClientsItemId;
                C.iClientId = _GGlobals.iClientId;
                C.sFullName = UserFullName;
                C.sEmailAdd = Email;
                C.sTel1 = Tel;
                C.sTel2 = Tel2;
                C.sFax = Fax;
                C.sAddress = Address;
                C.sAddress2 = Address2;
                C.sZipCode = ZipCode;
                C.sID = ClientUniqueId;
                return C;
            }
        }
        public short ClientsItemId { get { return _GGlobals.Item.iParentItemId; } }
        public string UserFullName { get { return Val("tbsUserFullName"); } }
        public string Email { get { return Val("tbsEmail"); } }
        public string Tel { get { return Val("tbsTel"); } }
        public string Tel2 { get { return Val("tbsTel2"); } }
        public string Fax { get { return Val("tbsFax"); } }
        public string Address { get { return Val("tbsAddress"); } }
        public string Address2 { get { return Val("tbsAddress2"); } }
        public string ZipCode { get { return Val("tbsZipCode"); } }
        /// <summary>
        /// The page's language select first, otherwise the language loaded with the client.
        /// </summary>
        public short ClientLang { get { try { return Convert.ToInt16(Val("ddliLang")); } catch { return (short)_eClientLang; } } }
        /// <summary>
        /// A string "1" or "0", as the engine expects.
        /// </summary>
        public string NoVat { get { return Checked("chkbNoVat") ? "1" : "0"; } }
        public string ClientUniqueId { get { return Val("tbsID"); } }
        public int InsUpdClient(BCClient Client)
        {
            return _mdb.InsUpdClient1(Client);
        }
        #endregion

        #region InvoiceUser: invoice
        public short HPIndex { get { return _Params.iHPIndex; } }
        public eAttribution_t Attribution { get { return _Params.eAttribution; } }
        public short ResItemId { get { return _GGlobals.iResItemId; } }
        /// <summary>
        /// The invoice item of the reservation item, which can differ from _GGlobals.Item.
        /// </summary>
        public short GlobalsiResItemIdiInvoiceItemId { get { return _Token.GetItem(_GGlobals.iResItemId).iInvoiceItemId; } }
        public short GGlobalsItemItemId { get { return _GGlobals.Item.iItemId; } }
        public short GGlobalsItemInvoiceItemId { get { return _GGlobals.Item.iInvoiceItemId; } }
        public int ReservationsLineId { get { return _iReservationsLineId; } }
        public List<decimal> ExchangeRates { get { return _Params.lstExchangeRates.lstRates; } }
        public short CountryAdditionalCurrency { get { try { return Convert.ToInt16(_mdb.GetParam(InvoiceItemId, "iCountryAdditionalCurrency")); } catch { return 0; } } }
        public void SetExchangeRate(int Index, short Currency, decimal ExchangeRate) { _Params.lstExchangeRates.SetExchangeRate(Index, Currency, ExchangeRate); }
        public bool LocationHeadOffice { get { return _Token.bHeadOffice; } }
        public bool ReceiptWithDetails { get { return _bReceiptWithDetails; } }
        public string VatIncluded { get { return Val("ddlVatIncluded"); } }
        /// <summary>
        /// Total in the current culture's default format, without rounding.
        /// </summary>
        public string PriceAfterVat { get { return (Total).ToString(); } }
        public decimal TotalVat
        {
            get
            {
                decimal c = 0;
                if (FrmGui != null)
                {
                    // The two rates are read once before the loop, as each read goes to the
                    // parameter store. Extras use cVat and other lines use cVatRooms.
                    decimal cVat = _cVat, cVatRooms = _cVatRooms;
                    foreach (CGui_InvLine Line in FrmGui.Lines)
                        if (Line.bActive && !Line.bNoVat && NoVat != "1")
                        {
                            // With a rate of 17, a line of 100 adds 17 when VatIncluded is "1". A
                            // line of 117 has 117 − 117/1.17 = 17 inside it otherwise.
                            decimal cRate = Line.bExtra ? cVat : cVatRooms;
                            decimal cLine = Line.cPrice * GetExchangeRate(Line.iCurrency);
                            // "1": prices are without VAT, so VAT is added; else it is inside the price.
                            c += VatIncluded == "1" ? cLine * cRate / 100 : cLine - cLine / (1 + cRate / 100);
                        }
                }
                // Rounded once on the sum, not per line.
                return Math.Round(c, 2);
            }
        }
        public string Reciept { get { return Val("tbsReciept"); } }
        public string Reference { get { return Val("tbsReference"); } }
        public string PaymentDate { get { return Val("tbsdtPayment"); } }
        public string Date { get { return Val("tbsdtValue"); } }
        public int InvoiceLines { get { return FrmGui == null ? 0 : FrmGui.Lines.Count; } }
        /// <summary>
        /// These per-line readers index FrmGui.Lines directly, so Line must be below InvoiceLines.
        /// </summary>
        public bool InvoiceLineActive(int Line) { return FrmGui.Lines[Line].bActive; }
        public string InvoiceLineDesc(int Line) { return FrmGui.Lines[Line].sDesc; }
        public short InvoiceLineQty(int Line) { return FrmGui.Lines[Line].iQty; }
        public decimal InvoiceLinePrice(int Line) { return FrmGui.Lines[Line].cPrice; }
        public short InvoiceLineCurrency(int Line) { return FrmGui.Lines[Line].iCurrency; }
        public decimal InvoiceLineUnitPrice(int Line) { return FrmGui.Lines[Line].cUnitPrice; }
        public bool InvoiceLineExtra(int Line) { return FrmGui.Lines[Line].bExtra; }
        /// <summary>
        /// The client's no-VAT mark applies to every line.
        /// </summary>
        public bool InvoiceLineNoVat(int Line) { return FrmGui.Lines[Line].bNoVat || NoVat == "1"; }
        public short InvoiceLineResItemId(int Line) { return FrmGui.Lines[Line].iResItemId; }
        public eRefType_t InvoiceLineRefType(int Line) { return FrmGui.Lines[Line].eRefType; }
        public short InvoiceLineRefRoomId(int Line) { return FrmGui.Lines[Line].iRefRoomId; }
        public int InvoiceLineRefId(int Line) { return FrmGui.Lines[Line].iRefId; }
        public int InvoiceLineRefId2(int Line) { return FrmGui.Lines[Line].iRefId2; }
        public int InvoiceLineItemInternalKey(int Line) { return FrmGui.Lines[Line].iItemInternalKey; }
        public eTaxBaseDocType_t InvoiceLineTaxBaseDocType(int Line) { return FrmGui.Lines[Line].eTaxBaseDocType; }
        public eTaxDealType_t InvoiceLineTaxDealType(int Line) { return FrmGui.Lines[Line].eTaxDealType; }
        public int InvoiceLineBaseDocId(int Line) { return FrmGui.Lines[Line].iBaseDocId; }
        public void InvoiceLineAlertDesc(int Line)
        {
            HtmlElement ele = Ele("tbsDesc" + FrmGui.Lines[Line].sElementIdExt);
            // The style is appended, so each call adds the pink background again before focusing
            // the field.
            if (ele != null) { ele.Style += ";background-color:#FFC0C0"; ele.Focus(); }
        }
        public string PaymentLineField(int Line, int Field) { return Val("tbs;" + Field + ";" + Line); }
        public void PaymentLineField(int Line, int Field, string Value) { SetVal("tbs;" + Field + ";" + Line, Value); }
        public void PaymentLineFieldFocus(int Line, int Field) { HtmlElement ele = Ele("tbs;" + Field + ";" + Line); if (ele != null) ele.Focus(); }
        public decimal Vat { get { return _cVat; } }
        public decimal VatRooms { get { return _cVatRooms; } }
        private decimal _cVat { get { return EZMisc.CMisc.ToDecimal(_mdb.GetParam(InvoiceItemId, "cVat")); } }
        /// <summary>The rooms' VAT rate; the general rate when the item has none.</summary>
        private decimal _cVatRooms
        {
            get
            {
                decimal c = EZMisc.CMisc.ToDecimal(_mdb.GetParam(InvoiceItemId, "cVatRooms"));
                // A zero rooms rate, as for a parameter that gives 0, falls back to the general
                // rate.
                return c == 0 ? _cVat : c;
            }
        }
        private bool _bPropertyManagement
        {
            get
            {
                // Read once and cached, so a later change of the parameter is not seen while the
                // form stays open.
                if (__bPropertyManagement == null)
                    __bPropertyManagement = _mdb.GetParam(_GGlobals.iResItemId, "bPropertyManagement") == true.ToString();
                return __bPropertyManagement.Value;
            }
        }
        public Tuple<int, short> GetRoom(short ItemId, int LineId)
        {
            DataSet ds = _mdb.Fill("select iSubItemId, iRoomId from Reservations where iItemId = @iItemId and iLineId = @iLineId",
                new[] { new EzSqlParam(SqlDbType.SmallInt, ItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, LineId, "@iLineId") });
            // Null when the reservation line is not found; otherwise the first row's sub item and
            // room.
            if (ds == null || ds.Tables[0].Rows.Count == 0) return null;
            return new Tuple<int, short>(Convert.ToInt32(ds.Tables[0].Rows[0]["iSubItemId"]), Convert.ToInt16(ds.Tables[0].Rows[0]["iRoomId"]));
        }
        public decimal _NikuyMasBaMakor { get { return _cNikuyMasBaMakor; } }
        public string NikuyMasBaMakor { get { return Checked("bNikuyMasBaMakor") ? "1" : "0"; } }
        public decimal Discount { get { return ValDecimal("tbcDiscount"); } }
        public bool IsManualInvoice { get { return _bIsManualInvoice; } }
        #endregion

        #region InvoiceUser: receipt / credit
        public BCInvoiceBase Invoice { get { return _Invoice; } }
        public bool HasPrevReciepts { get { return _bHasPrevReciepts; } }
        public List<Reciept> Reciepts
        {
            get
            {
                List<Reciept> lst = new List<Reciept>();
                if (_lstPrevReciepts != null)
                    for (int i = 0; i < _lstPrevReciepts.Count; i++)
                        lst.Add(new Reciept { Active = Ele("chkPrevReciept;" + i) == null || Checked("chkPrevReciept;" + i), Amount = ((CPrevReciept)_lstPrevReciepts[i]).cAmount });
                return lst;
            }
        }
        public int InvoiceCreditBasedOn { get { return _iInvoiceCreditBasedOn; } }
        private eInvoiceType_t _eExistInvoiceType;
        public int ExistInvoiceOrderId(short ItemId, int InvoiceInternalKey)
        {
            DataSet ds = _mdb.Fill("select iOrderId, iInvoiceType from InvoiceHeader where iItemId = @iItemId and iInvoiceInternalKey = @iKey",
                new[] { new EzSqlParam(SqlDbType.SmallInt, ItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, InvoiceInternalKey, "@iKey") });
            if (ds == null || ds.Tables[0].Rows.Count == 0) return 0;
            // ExistInvoiceType is valid only after this call found a row. A miss returns 0 and
            // leaves the type from an earlier call.
            _eExistInvoiceType = (eInvoiceType_t)Convert.ToInt32(ds.Tables[0].Rows[0]["iInvoiceType"]);
            return Convert.ToInt32(ds.Tables[0].Rows[0]["iOrderId"]);
        }
        public eInvoiceType_t ExistInvoiceType { get { return _eExistInvoiceType; } }
        public DataSet ExistInvoiceTenders(int iBaseInvoiceInternalKey)
        {
            return _DBInterface.dsInvoiceTender(InvoiceItemId, iBaseInvoiceInternalKey);
        }
        public bool RecieptClosingInvoices { get { return _bRecieptClosingInvoices; } }
        public decimal RecieptClosingInvoicesAmount { get { return _cRecieptClosingInvoices; } }
        public bool TakeInAccountPrevOpenReciepts { get { return _bTakeInAccountPrevOpenReciepts; } }
        public DataSet InvoiceAmounts
        {
            get
            {
                // All invoice headers of the current order and client under the invoice item.
                return _mdb.Fill("select iInvoiceInternalKey, iInvoiceType, iCurrency, cAmount from InvoiceHeader where iItemId = @iItemId and iOrderId = @iOrderId and iClientId = @iClientId",
                    new[] { new EzSqlParam(SqlDbType.SmallInt, InvoiceItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, _GGlobals.iOrderId, "@iOrderId"), new EzSqlParam(SqlDbType.Int, _GGlobals.iClientId, "@iClientId") });
            }
        }
        public bool Confirm(int Msg, byte Buttons, byte Icon) { return Confirm(_mdb.Msg(Msg, _Token.eLang), Buttons, Icon); }
        public bool Confirm(string Msg, byte Buttons, byte Icon)
        {
            // Buttons & 7 keeps a MessageBoxButtons value, so 4 gives YesNo. Icon & 0x70 keeps the
            // icon bits, so 0x20 gives Question. Both OK and Yes count as confirmed.
            DialogResult r = CMsg.Show(_Token, Msg, (MessageBoxButtons)(Buttons & 7), (MessageBoxIcon)(Icon & 0x70));
            return r == DialogResult.OK || r == DialogResult.Yes;
        }
        public int ServiceInvoiceBasedOn { get { return _iServiceInvoiceBasedOn; } }
        #endregion

        #region InvoiceUser: cards, printing, results
        /// <summary>
        /// Charges (or refunds, for a negative amount) the tender line's amount on the card through
        /// the item's EZCredit terminal (params sEZCredit_TermId / sEZCredit_TermPwd).
        /// </summary>
        public Tuple<bool, CreditTrans, string, bool> ClearCard(TenderCard DebitCard, bool bGoOn, CInvoiceTenderLine TenderLine)
        {
            // With no card or bGoOn false nothing is charged, and bGoOn is passed back unchanged.
            if (DebitCard == null || !bGoOn)
                return new Tuple<bool, CreditTrans, string, bool>(false, null, "", bGoOn);
            // While this is set, frmInvoice_FormClosing refuses to close unless _bCloseAnyway is
            // set.
            _bInCCProcess = true;
            _dtLastInCCProcess = DateTime.Now;
            GarbeZa.MyClasses.CCreditCard CC = new GarbeZa.MyClasses.CCreditCard();
            string sTermNo = _mdb.GetParam(InvoiceItemId, "sEZCredit_TermId") ?? "";
            CC.sTermNo = sTermNo;
            CC.sTermPwd = _mdb.GetParam(InvoiceItemId, "sEZCredit_TermPwd") ?? "";
            CC.sCardNumber = DebitCard.sCardNo;
            // A four-character MMYY value gives the month from its first two characters and the
            // year from its last two. A five-character value with a separator splits the same way,
            // and a shorter one leaves both unset.
            if (DebitCard.sExp.Length >= 4)
            {
                CC.sExpirationMonth = DebitCard.sExp.Substring(0, 2);
                CC.sExpirationYear = DebitCard.sExp.Substring(DebitCard.sExp.Length - 2);
            }
            CC.sOwnerId = DebitCard.sID;
            CC.sCVV = DebitCard.sCVV;
            CC.cAmount = TenderLine.cAmount;
            CC.iCurrency = TenderLine.iCurrency;
            CC.sAuthorizationNumber = DebitCard.sAouthorizationNo ?? "";
            // A card with an authorization number is sent as an authorized action, otherwise as a
            // regular charge.
            CC.eActionType = string.IsNullOrEmpty(DebitCard.sAouthorizationNo) ? eCC_ActionType_t.Regular : eCC_ActionType_t.Athorized;
            CC.sRemark = Val("tbsRemark");
            // Success is exactly the returned string "0".
            bool bOk = CC.MakePayment() == "0";
            if (!bOk)
                Remark2 = CC.sRetVal_Msg;
            // The transaction is built on failure too. Validation takes the authorization number
            // as it stands after the call.
            CreditTrans Trans = new CreditTrans
            {
                CardName = CC.sCreditCardName,
                CardCompany = (int)CC.eCardCredCompany,
                CardNumber = CC.sCardNumber,
                Expiry = DebitCard.sExp,
                Owner = DebitCard.sID,
                Cvv = DebitCard.sCVV,
                PaymentType = (int)CC.ePaymentType,
                Payments = CC.iPayments,
                FirstPayment = CC.cFirstPayment,
                OtherPayment = CC.cOtherPayments,
                Validation = CC.sAuthorizationNumber,
                Terminal = sTermNo,
            };
            // Cleared after the charge call returns.
            _bInCCProcess = false;
            return new Tuple<bool, CreditTrans, string, bool>(bOk, Trans, "", bGoOn);
        }
        public eLicenseType_t LicenseType { get { return (eLicenseType_t)_Token.GetItem(_GGlobals.iResItemId).iLicenseType; } }
        /// <summary>
        /// Slips go to the POS printer when one is set, otherwise to the default slip print with no
        /// alternate printer.
        /// </summary>
        public void HandleSlip(string Slip) { if (PosPrinter) PosPrint_CCSlip(Slip); else ShowSlip(Slip, ""); }
        public void SetItemAttribute(string Name, int Tender, string Attr, string Value)
        {
            HtmlElement ele = Ele(Name + ";" + Tender);
            if (ele != null) ele.SetAttribute(Attr, Value);
            // The attribute is also stored under "Name;Tender;Attr", for example
            // "TendercPrice;0;disabled", apart from the field's value key.
            _dicPage[Name + ";" + Tender + ";" + Attr] = Value;
        }
        public short TokenItemId { get { return _Token.iItemId; } }
        public eOrderLineType_t ReservationLineType { get { return _Params.m_Reservation == null ? eOrderLineType_t.Reservation : _Params.m_Reservation.eLineType; } }
        public int ReservationOrderId { get { return _Params.m_Reservation == null ? _GGlobals.iOrderId : _Params.m_Reservation.iOrderId; } }
        public void Clearsucceeded() { _bInCCProcess = false; }
        public CItem Item { get { return _GGlobals.Item; } }
        public bool InvoiceCreatedSuccess { get { return _bInvoiceCreatedSuccess; } set { _bInvoiceCreatedSuccess = value; } }
        public CItem GetItem(short ItemId) { return _Token.GetItem(ItemId); }
        public int Clerk { get { return _Token.iCurrUserId; } }
        public int RetVal_InvoiceInternalKey { get { return _iRetVal_InvoiceInternalKey; } set { _iRetVal_InvoiceInternalKey = value; } }
        public eInvoiceType_t RetVal_InvoiceType { set { _eRetVal_InvoiceType = value; } }
        public decimal RetVal_InvoiceAmount { set { _cRetVal_InvoiceAmount = value; } }
        public bool InsUpdLocalTbl(string TblName, DataTable Tbl) { return CDoRepl.InsUpdLocalTbl(_Token, TblName, Tbl); }
        public bool RecieptsOnly { get { return _Params.bRecieptsOnly; } }
        // The main window does the station's printing and drawer through the general events it
        // handles (004 Form1Ext), as the other screens raise them.
        public void OpenDrawer() { _Token.GeneralEvent.RaiseEvent("OpenDrawer", ""); }
        /// <summary>
        /// A cache set on the form wins over the token's.
        /// </summary>
        public BCCache Cache { get { return _Cache ?? _Token.Cache; } set { _Cache = value; } }
        public bool PosPrinter { get { return _Token.PrintSettings != null && _Token.PrintSettings.bPosPrinter; } }
        /// <summary>Makes AltPrn_EZCreditSlip (when given) the default printer; returns the previous default, for SetDefalutPrinter.</summary>
        public string SetDefaultPrinter(string AltPrn_EZCreditSlip)
        {
            // The current default is read before it changes, so the caller can restore it through
            // SetDefalutPrinter.
            string sDefault = new System.Drawing.Printing.PrinterSettings().PrinterName;
            if (!string.IsNullOrEmpty(AltPrn_EZCreditSlip)) CMisc2.SetDefaultPrinter(AltPrn_EZCreditSlip);
            return sDefault;
        }
        public void PosPrint_CCSlip(string sXML) { _Token.GeneralEvent.RaiseEvent("PosPrint", "EZCCSlip;" + sXML); }
        /// <summary>
        /// The payload is the alternate printer, ";" and the XML. With no printer it starts with
        /// ";".
        /// </summary>
        public void ShowSlip(string sXML, string AltPrn_EZCreditSlip) { _Token.GeneralEvent.RaiseEvent("CCSlipDefaultPrint", AltPrn_EZCreditSlip + ";" + sXML); }
        public void SetDefalutPrinter(string DefaultPrinter) { _Token.GeneralEvent.RaiseEvent("SetDefalutPrinter", DefaultPrinter); }
        public bool PosPrint(ePrnSlipType_t PrnSlipType) { return _Token.PrintSettings != null && _Token.PrintSettings.bPosPrint(PrnSlipType); }
        public BCDictionary Dictionary { get { return _Token.Dictionary; } }
        public void InvoicePrint(BCInvoiceBase Invoice, bool bPrint, bool bFirstPrint, int Milliseconds)
        {
            ((GarbeZa.CInvoice)Invoice).Print(this, _GGlobals.Item, Invoice.iInvoiceInternalKey, bPrint, null, bFirstPrint);
        }
        public bool IsDialog { get { return _bIsDialog; } }
        /// <summary>
        /// Setting DialogResult on a modal form closes it.
        /// </summary>
        public void Ok() { DialogResult = DialogResult.OK; }
        public void CloseDlg() { Close(); }
        public void OnReplBroughtData() { _Token.GeneralEvent.RaiseEvent("OnReplBroughtData", ""); }
        /// <summary>
        /// Shows the unsaved document (no key, nothing stored): xmlInvoice reads its header, lines,
        /// tenders and tender total from a DataSet in the columns CMdb.dsInvoiceHeader/Lines/Tender/TenderTotal
        /// give, under the POS draft's title, the clerk the signed-in user.
        /// </summary>
        public void PrintDraft(BCInvoiceBase Invoice)
        {
            GarbeZa.CInvoice Inv = (GarbeZa.CInvoice)Invoice;
            DataSet ds = new DataSet();
            // The internal key is 0 since nothing is stored. cPriceBeforeVat is the amount less
            // VAT, so 117 with VAT 17 gives 100. dtCreated is now and the clerk is the signed-in
            // user.
            DraftTbl(ds, "iInvoiceInternalKey,iInvoiceId,iInvoiceType,iResItemId,iHPIndex,iClientId,iOrderId,iCurrency,iCashRegistrNo,iClerkId,cAmount,cVatPrice,cPriceBeforeVat,cDiscount,cAdvance,cTotal,cExchangeRate,sRemark,sInvFixedDetails,dtCreated,dtValue,dtPayment")
                .Rows.Add(0, Inv.iInvoiceId, (int)Inv.eInvoiceType, Inv.iResItemId, Inv.iHPIndex, Inv.iClientId, Inv.iOrderId, Inv.iCurrency, Inv.iCashRegistrNo, _Token.iCurrUserId,
                    Inv.cAmount, Inv.cVat, Inv.cAmount - Inv.cVat, Inv.cDiscount, Inv.cAdvance, Inv.cAmount, Inv.cExchangeRate, Inv.sRemark, Inv.sInvFixedDetails, DateTime.Now, Inv.dtValue, Inv.dtPayment);
            DataTable tLines = DraftTbl(ds, "sLineDesc,iQty,cUnitPrice,cDiscount,cLinePrice,cVat,iCurrency,cExchangeRate");
            foreach (CInvoiceLine L in Inv.lstInvoiceLines)
                tLines.Rows.Add(L.sDesc, L.iQty, L.cUnitPrice, L.cDiscount, L.cPrice, L.cVat, L.iCurrency, L.cExchangeRate);
            DataTable tTender = DraftTbl(ds, "iTenderId,sDetails,iCurrency,cExchangeRate,cTenderForignPrice,cTenderPrice");
            foreach (CInvoiceTenderLine T in Inv.lstTenderLines)
                tTender.Rows.Add(T.iTenderId, T.sDetails, T.iCurrency, T.cExchangeRate, T.cAmount, T.cAmount * (T.cExchangeRate > 0 ? T.cExchangeRate : 1));
            // The table has a single row holding the sum of the local tender prices.
            DraftTbl(ds, "cTenderPriceTotal").Rows.Add(tTender.Compute("sum(cTenderPrice)", ""));
            GarbeZa.frmSimpleHtml frm = new GarbeZa.frmSimpleHtml(_Token)
            {
                sTitle = _Token.Dictionary.Translate("draft check", _Token.eLang),
                sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _eClientLang, "Invoice.xsl"),
                sXML = Inv.xmlInvoice(_GGlobals.Item.iInvoiceItemId, ds, _eClientLang),
                eType = eSimpleHtml_t.Invoice,
            };
            frm.LoadHtml(500, 360, _mdb);
            // The draft is shown modally over the invoice form.
            frm.ShowDialog(this);
        }
        /// <summary>A table of the draft's DataSet; a column's type by its name's prefix (dt, c, i, else text).</summary>
        private static DataTable DraftTbl(DataSet ds, string sCols)
        {
            DataTable tbl = ds.Tables.Add();
            foreach (string s in sCols.Split(','))
                tbl.Columns.Add(s, s.StartsWith("dt") ? typeof(DateTime) : s[0] == 'c' ? typeof(decimal) : s[0] == 'i' ? typeof(int) : typeof(string));
            return tbl;
        }
        /// <summary>
        /// Writes the document the server stored into the local tables: the DataSet holds pairs, a
        /// one-cell table naming the local table, then its rows (as GarbeZa.CInvoiceOnLine.DBInsert
        /// answers for insert, and as InvoiceEngine reads a receipt's).
        /// </summary>
        public bool InsInvoiceToLocalDB(DataSet dsRetval)
        {
            // A null DataSet gives false.
            bool bStatus = dsRetval != null;
            // Tables are taken in pairs, with the first cell of table i naming the table to write
            // from table i+1. Four tables give two writes, a trailing odd table is not written,
            // and the loop stops at the first failure.
            for (int i = 0; bStatus && i + 1 < dsRetval.Tables.Count; i += 2)
                bStatus = InsUpdLocalTbl(dsRetval.Tables[i].Rows[0][0].ToString(), dsRetval.Tables[i + 1]);
            return bStatus;
        }
        #endregion
    }
}
