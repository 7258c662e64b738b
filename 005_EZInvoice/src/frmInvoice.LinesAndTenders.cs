/*
 * Builds the invoice form's lines from several sources: the reservation's rooms and extras,
 * server-prepared line sets, an invoice being credited, and the order's earlier receipts. Every
 * source ends in LoadInvoiceLines_ByRes_2, which writes each line into the page fields and into
 * _Invoice.lstInvoiceLines. Load_Prev_Invoices fills _setInvoicedRefs, and LoadInvoiceLines_ByRes
 * and AddExtraLine read it to skip lines already billed, so it has to run before them for that
 * skipping to work. The rest reads the order's receipts and cards, adds tender rows through page
 * scripts, and passes page key and click events on to the form's handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using GalvaRix.Invoice;
using GalvaRix.CreditCard;
using RalteRia.Data.Types;
using RalteRia.Data.Entity;
using EZInvoice.MyClasses;

namespace EZInvoice
{
    /// <summary>
    /// frmInvoice: loading the document's lines, earlier receipts and invoices, tenders and cards
    /// (called by LoadByOrder and ddl_Change), and the handlers the page calls.
    /// </summary>
    public partial class frmInvoice
    {
        /// <summary>Reservation lines (ref type, ref id) already billed on an earlier invoice of the order.</summary>
        private HashSet<string> _setInvoicedRefs = new HashSet<string>();

        #region lines
        /// <summary>
        /// Maps server-side invoice lines onto page lines field by field; a line that is not a
        /// reservation line is marked as an extra.
        /// </summary>
        private List<CGui_InvLine> LConvert(List<CInvoiceLines_Plus> Lines)
        {
            List<CGui_InvLine> lst = new List<CGui_InvLine>();
            foreach (CInvoiceLines_Plus L in Lines)
            {
                CGui_InvLine Line = new CGui_InvLine(0);
                Line.bActive = L.bInclude;
                Line.sDesc = L.sDesc ?? "";
                Line.iQty = L.iQty;
                Line.cUnitPrice = L.cUnitPrice;
                Line.cPrice = L.cAmount;
                Line.iCurrency = L.iCurrency;
                Line.bNoVat = L.bLineNoVat;
                Line.bExtra = !L.bIsReservationLine;
                Line.iResItemId = L.iResItemId;
                Line.eRefType = (eRefType_t)L.iRefType;
                Line.iRefRoomId = L.iRefRoomId;
                Line.iRefId = L.iRefId;
                Line.iRefId2 = L.iRefId2;
                Line.iItemInternalKey = L.iItemInternalKey;
                // The item dropdown is set from the string key, so an empty string key falls back
                // to the numeric one, e.g. iItemInternalKey 17 gives "17".
                Line.sItemInternalKey = string.IsNullOrEmpty(L.sItemInternalKey) ? L.iItemInternalKey.ToString() : L.sItemInternalKey;
                Line.eTaxBaseDocType = (eTaxBaseDocType_t)L.iBaseDocType;
                Line.eTaxDealType = (eTaxDealType_t)L.iTaxDealType;
                Line.iBaseDocId = L.iBaseDocId;
                lst.Add(Line);
            }
            return lst;
        }

        /// <summary>Puts the lines on the page (one row each) and on the invoice; false when there are none.</summary>
        private bool LoadInvoiceLines_ByRes_2(List<CGui_InvLine> Lines)
        {
            // Created on first use so that whichever loader runs first has a line collection to
            // append to.
            if (FrmGui == null) FrmGui = new CGui_FrmInvoice();
            foreach (CGui_InvLine L in Lines)
            {
                iLineCounter++;
                // The index is the line's position before it is added, so lines from several
                // loader calls keep running indices across the form.
                L.iIndex = FrmGui.Lines.Count;
                FrmGui.Lines.Add(L);
                SetVal("chkYesno" + L.sElementIdExt, L.bActive.ToString());
                SetVal("tbsDesc" + L.sElementIdExt, L.sDesc);
                SetVal("tbiQty" + L.sElementIdExt, L.iQty.ToString());
                // Amounts go to the page with two decimals and group separators, e.g. 1234.5 shows
                // as 1,234.50 where the culture groups with commas.
                SetVal("tbcUnitPrice" + L.sElementIdExt, L.cUnitPrice.ToString("N2"));
                SetVal("tbcPrice" + L.sElementIdExt, L.cPrice.ToString("N2"));
                SetVal("ddliLinesCurrency" + L.sElementIdExt, L.iCurrency.ToString());
                SetVal("ddliItemInternalKey" + L.sElementIdExt, L.sItemInternalKey);

                // The invoice's copy carries only description, amounts, currency, reference and
                // include flag; VAT, tax and item-key fields stay on the page line only.
                CInvoiceLine oLine = new CInvoiceLine();
                oLine.sDesc = L.sDesc;
                oLine.iQty = L.iQty;
                oLine.cUnitPrice = L.cUnitPrice;
                oLine.cPrice = L.cPrice;
                oLine.iCurrency = L.iCurrency;
                oLine.eRefType = L.eRefType;
                oLine.iRefId = L.iRefId;
                oLine.bInclude = L.bActive;
                _Invoice.lstInvoiceLines.Add(oLine);
            }
            // Reports whether any lines were passed in, so an empty source tells the caller there
            // is nothing to bill.
            return Lines.Count > 0;
        }

        /// <summary>
        /// The reservation's rooms and extras as invoice lines, after its discount, leaving out
        /// what an earlier invoice of the order billed; only the requested reservation lines when
        /// some are given. False when nothing is left to bill.
        /// </summary>
        private bool LoadInvoiceLines_ByRes(GarbeZa.COffLineEditReservation Res, COrderKey OrderKey, bool bILsDesc_Detailed, bool bClientGroupByInvoice, bool bDownPaymentOnly)
        {
            List<CGui_InvLine> lst = new List<CGui_InvLine>();
            // A single requested line id or a list of them narrows loading to those reservation
            // lines and also leaves out the reservation-level extras below.
            bool bSomeLines = _iReservationsLineId > 0 || _lstReservationLines.Count > 0;
            decimal cDiscount = Res.cDiscount;
            foreach (CSubItem Sub in Res.lstSubItems ?? new List<CSubItem>())
            {
                // An unrequested room line is skipped together with its own extras, because the
                // continue comes before the extras loop.
                if (bSomeLines && Sub.iLineId != _iReservationsLineId && !_lstReservationLines.IsInList(Sub.iLineId))
                    continue;
                // The key uses the same "type;id" form that Load_Prev_Invoices stores. A billed or
                // zero-priced room is left out, but its extras are still checked one by one below.
                if (!_setInvoicedRefs.Contains(eRefType_t.ReservationLine + ";" + Sub.iLineId) && Sub.cPrice != 0)
                {
                    CGui_InvLine Line = new CGui_InvLine(0);
                    Line.bActive = true;
                    Line.sDesc = Sub.sName + (bILsDesc_Detailed ? " " + Sub.dtStart.ToShortDateString() + " - " + Sub.dtEnd.ToShortDateString() : "");
                    // The discount is a percent: price 500 with discount 10 gives 500 - 50 = 450,
                    // used as both unit price and line price; the quantity is not set here.
                    Line.cUnitPrice = Line.cPrice = Sub.cPrice - Sub.cPrice * cDiscount / 100;
                    Line.iCurrency = Res.iCurrency;
                    Line.iResItemId = Sub.iItemId;
                    Line.eRefType = eRefType_t.ReservationLine;
                    Line.iRefId = Sub.iLineId;
                    Line.iRefRoomId = (short)Sub.iRoomId;
                    Line.iItemInternalKey = Sub.iSubItemId;
                    Line.eTaxBaseDocType = eTaxBaseDocType_t.Reservation;
                    lst.Add(Line);
                }
                foreach (CAdd Add in Sub.lstAdds ?? new List<CAdd>())
                    AddExtraLine(lst, Add, Res, cDiscount);
            }
            // Extras hung on the reservation itself are billed only when the whole reservation is
            // loaded.
            if (!bSomeLines)
                foreach (CAdd Add in Res.lstAdds ?? new List<CAdd>())
                    AddExtraLine(lst, Add, Res, cDiscount);
            return LoadInvoiceLines_ByRes_2(lst);
        }

        /// <summary>
        /// Turns one reservation extra into a discounted line, unless it is free or already billed
        /// on an earlier invoice.
        /// </summary>
        private void AddExtraLine(List<CGui_InvLine> lst, CAdd Add, GarbeZa.COffLineEditReservation Res, decimal cDiscount)
        {
            if (Add.cPrice == 0 || _setInvoicedRefs.Contains(eRefType_t.AddsLine + ";" + Add.iLineId))
                return;
            CGui_InvLine Line = new CGui_InvLine(0);
            Line.bActive = true;
            Line.bExtra = true;
            Line.sDesc = Add.sDesc;
            // Quantity is at least 1, so the unit price below never divides by zero; price 300,
            // discount 10, quantity 3 gives 270 and a unit price of 90, while quantity 0 gives 1
            // and 270.
            Line.iQty = (short)Math.Max(1, (int)Add.iQty);
            Line.cPrice = Add.cPrice - Add.cPrice * cDiscount / 100;
            Line.cUnitPrice = Line.cPrice / Line.iQty;
            Line.iCurrency = Add.iCurrency;
            Line.iResItemId = Add.iItemId;
            Line.eRefType = eRefType_t.AddsLine;
            Line.iRefId = Add.iLineId;
            // The second reference ties the extra to the reservation line it belongs to.
            Line.iRefId2 = Add.iReservationLineId;
            Line.iItemInternalKey = Add.iExtraId;
            Line.eTaxBaseDocType = eTaxBaseDocType_t.Reservation;
            lst.Add(Line);
        }

        /// <summary>
        /// Loads the server-built line set for this order; a null response or null line list leaves
        /// the page and invoice unchanged.
        /// </summary>
        private void Load_Inv100Vat(COrderKey OrderKey)
        {
            CFrmInvoiceResponse Response = new CFrmInvoice(_DBInterface, _Token.eLang).Get_Inv100Vat(eFrmInvoice_SecondaryLoadingType_t.RES, _eInvoiceType, _eBillType, OrderKey.iItemId, OrderKey.iOrderId);
            if (Response != null && Response.Lines != null)
                LoadInvoiceLines_ByRes_2(LConvert(Response.Lines));
        }

        /// <summary>
        /// Same path as Load_Inv100Vat but asks the server for the down-payment line set.
        /// </summary>
        private void Load_DownPaymentOnly(COrderKey OrderKey)
        {
            CFrmInvoiceResponse Response = new CFrmInvoice(_DBInterface, _Token.eLang).Get_DownPaymentOnly(eFrmInvoice_SecondaryLoadingType_t.RES, _eInvoiceType, _eBillType, OrderKey.iItemId, OrderKey.iOrderId);
            if (Response != null && Response.Lines != null)
                LoadInvoiceLines_ByRes_2(LConvert(Response.Lines));
        }

        /// <summary>A credit of the invoice: its client and its lines, each pointing at the invoice.</summary>
        private void LoadInvoiceCredit_BasedOnInvoice(short iItemId, int iInvoiceInternalKey)
        {
            // One parameter array serves both queries; the item parameter is the item's invoice
            // item id, not iItemId itself.
            EzSqlParam[] p = new[] { new EzSqlParam(SqlDbType.SmallInt, _Token.GetItem(iItemId).iInvoiceItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iInvoiceInternalKey, "@iKey") };
            DataSet dsH = _mdb.Fill("select iInvoiceId, iClientId from InvoiceHeader where iItemId = @iItemId and iInvoiceInternalKey = @iKey", p);
            // Without a header the method returns before noting the credited invoice, so the form
            // keeps its earlier state.
            if (dsH == null || dsH.Tables[0].Rows.Count == 0) return;
            _iInvoiceCreditBasedOn = iInvoiceInternalKey;
            int iInvoiceId = Convert.ToInt32(dsH.Tables[0].Rows[0]["iInvoiceId"]);
            LoadClientByClientId(_GGlobals.Item.iParentItemId, Convert.ToInt32(dsH.Tables[0].Rows[0]["iClientId"]));
            // Ordering by iLineId keeps the credit lines in the original invoice's line order.
            DataSet dsL = _mdb.Fill("select * from InvoiceLines where iItemId = @iItemId and iInvoiceInternalKey = @iKey order by iLineId", p);
            List<CGui_InvLine> lst = new List<CGui_InvLine>();
            foreach (DataRow dr in dsL.Tables[0].Rows)
            {
                CGui_InvLine Line = new CGui_InvLine(0);
                Line.bActive = true;
                Line.sDesc = dr["sDesc"].ToString();
                Line.iQty = Convert.ToInt16(dr["iQty"]);
                Line.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);
                Line.cPrice = Convert.ToDecimal(dr["cLineAmount"]);
                Line.iCurrency = Convert.ToInt16(dr["iCurrency"]);
                // The no-VAT flag is derived from the stored VAT amount being zero.
                Line.bNoVat = Convert.ToDecimal(dr["cVat"]) == 0;
                Line.iResItemId = Convert.ToInt16(dr["iResItemId"]);
                Line.eRefType = (eRefType_t)Convert.ToInt32(dr["iRefType"]);
                Line.iRefId = Convert.ToInt32(dr["iRefId"]);
                Line.iRefId2 = Convert.ToInt32(dr["iRefId2"]);
                Line.iItemInternalKey = Convert.ToInt32(dr["iItemInternalKey"]);
                // Each line points back at the credited invoice through its iInvoiceId, while the
                // lookup itself used the internal key.
                Line.eTaxBaseDocType = eTaxBaseDocType_t.Invoice;
                Line.iBaseDocId = iInvoiceId;
                lst.Add(Line);
            }
            LoadInvoiceLines_ByRes_2(lst);
        }
        #endregion

        #region earlier documents of the order
        /// <summary>The order's receipts not yet closed by an invoice (their amounts go against the new invoice).</summary>
        private void Load_Prev_Reciepts(int iOrderId)
        {
            // The list is rebuilt on each call, so repeated loads do not add receipts twice.
            _lstPrevReciepts = new ArrayList();
            // Receipts of this order with no InvoiceJoin row for their internal key, in key order.
            DataSet ds = _mdb.Fill("select H.iInvoiceInternalKey, H.cAmount from InvoiceHeader H where H.iItemId = @iItemId and H.iOrderId = @iOrderId and H.iInvoiceType = @iType"
                + " and not exists (select 1 from InvoiceJoin J where J.iItemId = H.iItemId and J.iInvInternalKey = H.iInvoiceInternalKey) order by H.iInvoiceInternalKey",
                new[] { new EzSqlParam(SqlDbType.SmallInt, _GGlobals.Item.iInvoiceItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iOrderId, "@iOrderId"), new EzSqlParam(SqlDbType.Int, (int)eInvoiceType_t.Reciept, "@iType") });
            if (ds != null)
                foreach (DataRow dr in ds.Tables[0].Rows)
                    _lstPrevReciepts.Add(new CPrevReciept { iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]), cAmount = Convert.ToDecimal(dr["cAmount"]) });
            // A null result leaves the list empty and the flag false.
            _bHasPrevReciepts = _lstPrevReciepts.Count > 0;
        }

        /// <summary>Lists the earlier receipts on the page, each with a box that includes it.</summary>
        private void Load_Gui_PrevReciepts()
        {
            // Each checkbox id ends with the receipt's index in _lstPrevReciepts, which is how a
            // click on it is tied back to that receipt.
            string s = "";
            for (int i = 0; i < _lstPrevReciepts.Count; i++)
            {
                CPrevReciept r = (CPrevReciept)_lstPrevReciepts[i];
                // The page state is set to "True" so it agrees with the checked attribute written
                // into the HTML.
                SetVal("chkPrevReciept;" + i, true.ToString());
                s += "<input type='checkbox' checked id='chkPrevReciept;" + i + "' onclick='OnBlur(this.id, this.checked)'/> "
                    + _Token.Dictionary.Translate("Receipt", _Token.eLang) + " " + r.iInvoiceInternalKey + " : " + r.cAmount.ToString("N2") + "<br/>";
            }
            // Without the area element the HTML is dropped, but the page-state values above are
            // already set.
            HtmlElement ele = Ele("PrevRecieptsArea");
            if (ele != null) ele.InnerHtml = s;
        }

        /// <summary>Notes the reservation lines an earlier invoice of the order billed, so they are not billed again.</summary>
        private void Load_Prev_Invoices(ref GarbeZa.BCInvoice Invoice, COrderKey OrderKey, bool bClientGroupByInvoice)
        {
            // Lines of invoices and invoice-receipts of this order and reservation item; receipts
            // alone are not counted here.
            DataSet ds = _mdb.Fill("select L.iRefType, L.iRefId from InvoiceLines L, InvoiceHeader H where H.iItemId = @iItemId and H.iOrderId = @iOrderId and H.iResItemId = @iResItemId"
                + " and H.iInvoiceType in (@iInvoice, @iInvoiceReciept) and L.iItemId = H.iItemId and L.iInvoiceInternalKey = H.iInvoiceInternalKey",
                new[] { new EzSqlParam(SqlDbType.SmallInt, _GGlobals.Item.iInvoiceItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, OrderKey.iOrderId, "@iOrderId"),
                    new EzSqlParam(SqlDbType.SmallInt, OrderKey.iItemId, "@iResItemId"), new EzSqlParam(SqlDbType.Int, (int)eInvoiceType_t.Invoice, "@iInvoice"),
                    new EzSqlParam(SqlDbType.Int, (int)eInvoiceType_t.InvoiceReciept, "@iInvoiceReciept") });
            if (ds != null)
                foreach (DataRow dr in ds.Tables[0].Rows)
                    _setInvoicedRefs.Add((eRefType_t)Convert.ToInt32(dr["iRefType"]) + ";" + dr["iRefId"]);
        }

        /// <summary>A detailed receipt: the order's earlier receipts are taken off as lines.</summary>
        private void Load_Prev_Reciepts_as_Invoices(ref GarbeZa.BCInvoice Invoice, COrderKey OrderKey, bool bClientGroupByInvoice)
        {
            // Also refreshes _bHasPrevReciepts as a side effect.
            Load_Prev_Reciepts(OrderKey.iOrderId);
            List<CGui_InvLine> lst = new List<CGui_InvLine>();
            foreach (CPrevReciept r in _lstPrevReciepts)
            {
                CGui_InvLine Line = new CGui_InvLine(0);
                Line.bActive = true;
                Line.bNoVat = true;
                Line.sDesc = _Token.Dictionary.Translate("Receipt", _Token.eLang) + " " + r.iInvoiceInternalKey;
                // The amount is negated so the receipt lowers the total: a receipt of 200 becomes
                // a line of -200, without VAT and in the local currency.
                Line.cUnitPrice = Line.cPrice = -r.cAmount;
                Line.iCurrency = _Token.iCountryCurrency;
                Line.eTaxBaseDocType = eTaxBaseDocType_t.Reciept;
                Line.iBaseDocId = r.iInvoiceInternalKey;
                lst.Add(Line);
            }
            LoadInvoiceLines_ByRes_2(lst);
        }
        #endregion

        #region tenders and cards
        /// <summary>Adds an empty tender row (no tender chosen, local currency).</summary>
        private void LoadTenderNewLine(int iRow)
        {
            // A row that already exists on the page or in page state is left alone, so a second
            // call for the same row adds nothing.
            if (Ele("TenderId;" + iRow) != null || _dicPage.ContainsKey("TenderId;" + iRow))
                return;
            SetVal("TenderId;" + iRow, "0");
            SetVal("TendercPrice;" + iRow, "");
            SetVal("ddliTenderCurrency;" + iRow, _Token.iCountryCurrency.ToString());
            // Page-state values are set even when the document is not loaded yet; only the script
            // call needs it.
            if (webBrowser1.Document != null)
                webBrowser1.Document.InvokeScript("AddTenderLine", new object[] { iRow });
        }

        /// <summary>Shows the detail fields of the chosen tender on its row (cheque: bank, branch, account, number, date; card: payments).</summary>
        private void LoadTenderDetailsArea(eTenderType_t eTender, int iRow)
        {
            if (webBrowser1.Document != null)
                webBrowser1.Document.InvokeScript("LoadTenderDetails", new object[] { (int)eTender, iRow });
        }

        /// <summary>Reads the order's cards (the card joins of the order).</summary>
        private void QueryCreditCards()
        {
            // Cleared first so a repeat call does not duplicate cards; a null view leaves the list
            // empty.
            _ResCards.Clear();
            DataView dv = _DBInterface.dvTblJoin_ByLeftId(_GGlobals.iResItemId, eJoinType_t.ResCreditCardNo, _GGlobals.iOrderId);
            if (dv == null) return;
            foreach (DataRowView dr in dv)
            {
                // Joins with no stored text or marked inactive are skipped; each remaining card is
                // parsed from its stored text.
                if (string.IsNullOrEmpty(dr["sText"].ToString()) || !Convert.ToBoolean(dr["bActive"])) continue;
                CCard Card = new CCard();
                Card.FromString(dr["sText"].ToString());
                _ResCards.Add(Card);
            }
        }

        /// <summary>The order's card to charge: the checked one, else the first; null when the order has none.</summary>
        private CCard SelectCreditCard()
        {
            // The first card is kept and is replaced only by a later checked card while the kept
            // one is unchecked, so the first checked card wins: for A, B checked and C checked it
            // returns B, and with none checked A.
            CCard Card = null;
            foreach (CCard c in _ResCards)
                if (Card == null || (c.bChecked && !Card.bChecked)) Card = c;
            return Card;
        }

        private string ToCreditCards(CreditCards Cards)
        {
            // Each card is preceded by a line break, so a non-empty result starts with one and an
            // empty collection gives "".
            string s = "";
            foreach (CCard c in Cards)
                s += "<br/>" + c.sCardNoLastDigits + " " + c.sExp;
            return s;
        }
        #endregion

        #region page handlers
        /// <summary>Enter on a field: the client name or telephone looks the client up.</summary>
        public void OnEnter_Click(string sId)
        {
            // Only the name and telephone fields trigger a lookup; the column name comes from
            // these two fixed choices and the typed value goes in as a parameter.
            if (sId == "tbsUserFullName" || sId == "tbsTel")
            {
                string sValue = Val(sId);
                if (sValue.Length == 0) return;
                object o = _mdb.ExecuteScaler("select iClientId from Clients where iItemId = @iItemId and " + (sId == "tbsTel" ? "sTel1" : "sFullName") + " = @sValue",
                    new[] { new EzSqlParam(SqlDbType.SmallInt, _GGlobals.Item.iParentItemId, "@iItemId"), new EzSqlParam(SqlDbType.NVarChar, sValue, "@sValue") });
                // No match leaves the form's client as it is.
                if (o != null) LoadClientByClientId(_GGlobals.Item.iParentItemId, Convert.ToInt32(o));
            }
            else
                OnBlur(sId, Val(sId));
        }

        public void LoadNextClientByTel() { OnEnter_Click("tbsTel"); }
        public void On_Activate(string sId) { _Token.MarkSystemClicked(); }
        /// <summary>
        /// Key 13 is Enter, which goes through the same handling as an explicit Enter.
        /// </summary>
        public void On_KeyPress(string sId, int iKey) { if (iKey == 13) OnEnter_Click(sId); }
        public void On_KeyDown(string sId, int iKey) { _Token.MarkSystemClicked(); }
        public void ddl_Click(string sId) { _Token.MarkSystemClicked(); }
        /// <summary>
        /// A double-click on a dropdown is handled as a change of its value.
        /// </summary>
        public void ddl_DblClick(string sId) { ddl_Change(sId); }
        #endregion
    }
}
