/*
 * Loads one order into the invoice form, so that several orders can be merged by calling it once
 * per order. It reports the order's opening credits and fills or reuses the cached reservation in
 * _Params.m_Reservation. It then aligns the reservation's exchange rate and recomputes agent
 * commissions; under property management it also splits each room price into commission and
 * management-fee extras. Next it picks the billed client in _GGlobals.iClientId and sets controls
 * in the webBrowser1 HTML page, loading invoice lines from a CFrmInvoice response or from the
 * reservation and earlier documents. bFirstOrder gates client choice, VAT setting and client
 * locking, bLastOrder gates the final line checkbox, and the balance is computed only when both
 * are true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Security.Permissions;
using EldeTro;
using EZMisc;
using CalvoNix;
using GalvaRix;
using EZdb;
using GarbeZa;
using GalvaRix.Invoice;
using RalteRia.Data.Entity;
using RalteRia.Data.Types;



namespace EZInvoice
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class frmInvoice : Form, InvoiceUser
    {
        /// <summary>
        /// Down-payment loading is requested through a_bDownPaymentOnly. eCPaidBy set to Invoice
        /// stops earlier receipts and invoices from being loaded. bClientGroupByInvoice switches
        /// the remark to a running list of order numbers.
        /// </summary>
        private void LoadByOrder(eFrmInvoice_OpenParamType_t eOpenParamType, COrderKey OrderKey, bool bClientGroupByInvoice, bool bFirstOrder,
            bool bLastOrder, bool a_bDownPaymentOnly,eInvoiceType_t eCPaidBy)
        {
            string sSql;
            // The -999 value stays in place unless this call is both the first and last order.
            // Because it is not 0, a multi-order load never counts as a cleared balance.
            decimal cBalance = -999;
            decimal _cExchangeRate = 1;
            // The flag overrides the caller's open type, so the later open-type checks take the
            // down-payment branch.
            if (a_bDownPaymentOnly)
                eOpenParamType = eFrmInvoice_OpenParamType_t.DownPaymentOnly;

            // The wait cursor is restored in the finally block, even when loading throws.
            Cursor = Cursors.WaitCursor;
            try
            {
                HtmlElement element = null;
                // The opening-credit notice only runs when a client is already selected. It sums
                // that client's credit rows for this item and order.
                if ( _GGlobals.iClientId > 0 )
                {
                    sSql = "select sum(cInvoice) as cInvoice, sum(cReciept) as cReciept from ClientOpeningCredits where iItemId = " + OrderKey.iItemId.ToString() + " and iClientId = " + _GGlobals.iClientId.ToString() + " and iOrderId = " + OrderKey.iOrderId.ToString();
                    decimal cAmountToTake = 0;
                    // If the query fails, or a sum is DBNull, the conversion throws and both
                    // _Params credit fields keep whatever values they held before.
                    try
                    {
                        DataSet ds = _mdb.ds(sSql);
                        _Params.cOpeninCredits_Invoices = System.Convert.ToDecimal(ds.Tables[0].Rows[0][0]);
                        _Params.cOpeninCredits_Receipts = System.Convert.ToDecimal(ds.Tables[0].Rows[0][1].ToString());
                    }
                    catch (Exception)
                    {
                    }
                    // Receipts-only mode reports the receipt credits, and every other mode reports
                    // the invoice credits. A zero amount shows no message.
                    if (!_Params.bRecieptsOnly) cAmountToTake = _Params.cOpeninCredits_Invoices; else cAmountToTake = _Params.cOpeninCredits_Receipts;
                    if (cAmountToTake != 0)
                    {
                        // Message 130 is read in the user's language, and its @cAmount placeholder
                        // is replaced with the amount.
                        CMsg.Show(_Token, _mdb.Msg(130, _Token.eLang).Replace("@cAmount", cAmountToTake.ToString()),
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                
                // MsgDs is handed by reference to Fill. eLang starts as the user's language and
                // becomes the order client's language when the lookup below succeeds.
                DataSet MsgDs = null;
                eLang_t eLang = _Token.eLang;
                try
                {
                    // The order's client is read from its header row (iLineType 0). Any failure
                    // here leaves eLang at the user's language.
                    sSql = string.Format("SELECT iClientId from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0",
                        OrderKey.iItemId, OrderKey.iOrderId);
                    _ResClient = new CClientLight(_Token.GetItem(OrderKey.iItemId).iParentItemId, new EZdb.CDBInterface(_mdb));
                    _ResClient.iClientId = _mdb.ExecuteIntScalar(sSql );
                    eLang = _ResClient.eLang;
                }
                catch { ; }
                
               // A cached reservation is reused whenever its iOrderId equals this order's.
               // Otherwise a new one is built and fully filled, with names in eLang.
               if (_Params.m_Reservation == null || _Params.m_Reservation.iOrderId != OrderKey.iOrderId) {
                    _Params.m_Reservation = new COffLineEditReservation(OrderKey.iItemId, _Token, _mdb);
                    _Params.m_Reservation.iOrderId = OrderKey.iOrderId;
                    _Params.m_Reservation.Fill(_Token.GetItem(OrderKey.iItemId).iParentItemId, OrderKey.iItemId,
                        eOrderLineType_t.Reservation, _Params.m_Reservation.iOrderId, Convert.ToInt16(eLang), ref MsgDs,
                        true, eInvoiceType_t.Complex_Invoices, true, _Params.bMnthlyPay_CoordinatePayments, eResFill_t.Full);
                }

                // A rate of 1 means the reservation is priced in the country currency, and no
                // conversion happens.
                _cExchangeRate = 1;
                if (_Params.m_Reservation.iCurrency != _Token.iCountryCurrency)
                {
                    _cExchangeRate = _Params.lstExchangeRates.GetExchangeRate(_Params.m_Reservation.iCurrency);
                    // A rate of exactly 1 for a foreign currency is taken as "not loaded yet", so
                    // the rate list is refilled and queried again.
                    if (_cExchangeRate == 1)
                    {
                        Fill_Params_LstExchangeRate();
                        _cExchangeRate = _Params.lstExchangeRates.GetExchangeRate(_Params.m_Reservation.iCurrency);
                    }
                    // The rates are compared at two decimals, so 3.651 and 3.649 (both 3.65) leave
                    // the reservation unchanged. On a real change the new rate is stored and
                    // cPrice is reset to cTotal. Any exception from these setters is swallowed.
                    if ( Math.Round(_Params.m_Reservation.cExchangeRate,2) != Math.Round(_cExchangeRate,2) )
                    {
                        try
                        {
                            _Params.m_Reservation.cExchangeRate = _cExchangeRate;
                            _Params.m_Reservation.cPrice = _Params.m_Reservation.cTotal;
                      }
                        catch { ; }
                    }
                }

                // The agent comes from the item and is replaced by the reservation's own agent
                // when one is set.
                CAgentLignt agentLight = new CAgentLignt(_DBInterface, OrderKey.iItemId);
                if ( _Params.m_Reservation.iAgentId > 0 ) agentLight.iAgentId = _Params.m_Reservation.iAgentId ;
                try
                {
                    // Percent agents get a commission on every priced line after the reservation
                    // discount. With cPrice 1000, cDiscount 10 and cAgentPercent 5, that is (1000
                    // - 100) * 5 / 100 = 45.
                    if (agentLight.iAgentId > 0 && agentLight.eAgentType == eAgentType_t.Percent)
                    {
                        if (agentLight.cAgentPercent > 0)
                        {
                            // Each list may be null and is skipped then. The same formula runs
                            // over sub-items, grouped sub-items and reservation-level extras.
                            if ( _Params.m_Reservation.lstSubItems != null )
                            {
                                foreach (CSubItem subItem in _Params.m_Reservation.lstSubItems)
                                {
                                    subItem.cMidaliaCommission = (subItem.cPrice - subItem.cPrice * _Params.m_Reservation.cDiscount / 100) * agentLight.cAgentPercent / 100;
                                }
                            }
                            if (_Params.m_Reservation.lstSubItems_GroupBy != null)
                            {
                                foreach (CSubItem subItem in _Params.m_Reservation.lstSubItems_GroupBy)
                                {
                                    subItem.cMidaliaCommission = (subItem.cPrice - subItem.cPrice * _Params.m_Reservation.cDiscount / 100) * agentLight.cAgentPercent / 100;
                                }
                            }
                            if ( _Params.m_Reservation.lstAdds != null)
                            {
                                foreach (CAdd add in _Params.m_Reservation.lstAdds)
                                {
                                    add.cMidaliaCommission = (add.cPrice - add.cPrice * _Params.m_Reservation.cDiscount / 100) * agentLight.cAgentPercent / 100;
                                }
                            }
                        }
                    }
                }
                catch { ; }

                try
                {
                    // This runs only when the item parameter reads exactly "True". The two flags
                    // below count as on unless their parameter reads exactly "False".
                    if (_bPropertyManagement)
                    {
                        if ( _mdb.GetParam(OrderKey.iItemId, "bPrprtyMng_InvOnOperationAgentExtras") == true.ToString())
                        {
                            decimal cAmount, cAgentPercent = 0, cAgentFixedPrice = 0;
                            bool bInvOnOperation = (_mdb.GetParam(OrderKey.iItemId, "bPrprtyMng_InvOnOperation") != false.ToString());
                            bool bInvForAgent = (_mdb.GetParam(OrderKey.iItemId, "bPrprtyMng_InvAgent") != false.ToString());
                            // A fixed agent's amount is read from the order header row. A failed
                            // read leaves 0, and the per-line code then falls back to the percent.
                            if (_Params.m_Reservation.iAgentId > 0 && agentLight.eAgentType == eAgentType_t.Fixed)
                            {
                                try
                                {
                                    cAgentFixedPrice = System.Convert.ToDecimal(_mdb.ExecuteScaler(
                                        string.Format("select cAgentFixed from Orders where iItemId = {0} and iOrderId = {1} and iLineType = {2}",
                                          _Params.m_Reservation.iItemId, _Params.m_Reservation.iOrderId, 0)));
                                }
                                catch { ; }
                            }

                            // Within this loop cAgentPercent holds a commission amount, not a
                            // percent. It is reset to 0 for each sub-item, so percent agents
                            // contribute nothing here.
                            for (int index = 0; index < _Params.m_Reservation.lstSubItems.Count; index++)
                            {
                                cAmount = 0;
                                cAgentPercent = cAmount;
                                CSubItem subItem = _Params.m_Reservation.lstSubItems[index];
                                // The fixed amount from the order wins. Otherwise the commission
                                // is the percent of the price, for example 10 / 100 * 800 = 80.
                                if (agentLight.eAgentType == eAgentType_t.Fixed)
                                {
                                    if (cAgentFixedPrice > 0)  cAgentPercent = cAgentFixedPrice;
                                    else cAgentPercent = agentLight.cAgentPercent / 100 * subItem.cPrice;
                                }
                                decimal cPropertyOwnerPercent = 0;
                                // Only sub-items with a room look up the owner's share. Without a
                                // room the share stays 0, and the management part is then the
                                // whole price left after commission.
                                if ( subItem.iRoomId > 0 )
                                {
                                    sSql = string.Format("select cPropertyOwnerPercent from tblSIRoomsNames where iItemId = {0} and iRoomId = {1}", OrderKey.iItemId, subItem.iRoomId);
                                    // A room with no owner percent keeps 0, the same as a sub-item
                                    // with no room.
                                    try { cPropertyOwnerPercent = Convert.ToDecimal(_mdb.ExecuteScaler(sSql )); }
                                    catch { cPropertyOwnerPercent = 0; }
                                }
                                // The management share is the non-owner part of the price left
                                // after commission. With price 1000, commission 100 and owner 70%:
                                // 30 / 100 * 900 = 270.
                                cAmount = (100 - cPropertyOwnerPercent) / 100 * (subItem.cPrice - cAgentPercent);
                                // With the numbers above the price becomes 100 + 270 = 370. The
                                // check at the end of the loop then zeroes it once either part is
                                // positive, so those amounts are billed through the extras added
                                // below.
                                _Params.m_Reservation.lstSubItems[index].cPrice = cAgentPercent + cAmount;

                                // An agent-commission extra is added only when invoicing the agent
                                // is enabled and there is a commission amount. It is tied to the
                                // sub-item through iReservationLineId.
                                if ( bInvForAgent && cAgentPercent > 0)
                                {
                                    CAdd add = new CAdd();
                                    add.iItemId = subItem.iItemId;
                                    add.cUnitPrice = add.cPrice = cAgentPercent;
                                    add.iCurrency = _Params.m_Reservation.iCurrency;
                                    add.iReservationLineId = subItem.iLineId;
                                    try
                                    {
                                        // The extra id comes from the iExtraId_CommissionFee
                                        // parameter. It falls back to 0 when the parameter is
                                        // missing or not a number.
                                        add.iExtraId = System.Convert.ToInt16(_mdb.GetParam(subItem.iItemId, "iExtraId_CommissionFee"));
                                    }
                                    catch
                                    {
                                        add.iExtraId = 0;
                                    }
                                    try { add.sDesc = _mdb.ExecuteScaler(string.Format("select sDesc from ItemExtrasPriceList where iItemId = {0} and iExtraId = {1}",subItem.iItemId ,add.iExtraId)); }
                                    catch { add.sDesc = null; }
                                    // The description comes from the item's extras price list and
                                    // falls back to a fixed English text. It then gets the agent's
                                    // percent setting, plus the agent client's full name when
                                    // known.
                                    if (add.sDesc == null) add.sDesc = "Agent Commission Fee";
                                    add.sDesc = add.sDesc + ", " + agentLight.cAgentPercent.ToString() + "%";
                                    if (agentLight.iAgentClientId > 0)
                                    {
                                        try
                                        {
                                            CClientLight client = new CClientLight(_Token.GetItem(subItem.iItemId).iParentItemId, _DBInterface);
                                            client.iClientId = agentLight.iAgentClientId;
                                            add.sDesc = add.sDesc + " - " + client.sFullName;
                                        }
                                        catch { ; }
                                    }
                                    subItem.lstAdds.Add(add);
                                }

                                // A management-fee extra is added when invoicing operations is
                                // enabled and the management share is positive.
                                if (bInvOnOperation && cAmount > 0)
                                {
                                    CAdd add = new CAdd();
                                    add.iItemId = subItem.iItemId;
                                    add.cUnitPrice = add.cPrice = cAmount;
                                    add.iCurrency = _Params.m_Reservation.iCurrency;
                                    add.iReservationLineId = subItem.iLineId;
                                    try
                                    {
                                        add.iExtraId = System.Convert.ToInt16(_mdb.GetParam(subItem.iItemId, "iExtraId_MngFee"));
                                    }
                                    catch
                                    {
                                        add.iExtraId = 0;
                                    }
                                    try { add.sDesc = _mdb.ExecuteScaler(string.Format("select sDesc from ItemExtrasPriceList where iItemId = {0} and iExtraId = {1}",subItem.iItemId ,add.iExtraId)); }
                                    catch { add.sDesc = null; }
                                    if (add.sDesc == null) add.sDesc = "Management Fee";
                                    // The description shows the non-owner percent and the sub-item
                                    // name, e.g. "Management Fee, 30% - Suite". The room name is
                                    // appended when one is found.
                                    add.sDesc = add.sDesc + ", " + (100 - cPropertyOwnerPercent).ToString() + "%";
                                    add.sDesc = add.sDesc + " - " + subItem.sName;
                                    if (subItem.iRoomId > 0)
                                    {
                                        string sRoomName = "";
                                        try
                                        {
                                            sRoomName = _mdb.ExecuteScaler(string.Format("select sRoomName from TblSIRoomsNames where iItemId = {0} and iRoomId = {1}",subItem.iItemId, subItem.iRoomId ));
                                        }
                                        catch { ; }
                                        if ( sRoomName == null ) sRoomName = "";
                                        if ( sRoomName.Length > 0 ) add.sDesc = add.sDesc + ", " + sRoomName;
                                    }
                                    subItem.lstAdds.Add(add);
                                }
                                // The extras now carry the amounts, so the sub-item's own price is
                                // cleared to avoid billing it twice.
                                if ( cAmount >  0 || cAgentPercent > 0 ) subItem.cPrice = 0;
                            }
                        }
                    }
                }
                catch (Exception) { ; }
                 // When specific reservation lines are being invoiced, the billed client is taken
                 // from those lines. Otherwise, on the first order, it is chosen from the payer,
                 // agent and guest.
                 if (_iReservationsLineId > 0 || _lstReservationLines.Count > 0)
                {
                    if ( _eBillType == eBill_Type_t.Guest)
                    {
                        // For guest bills the loop does not stop, so the last matching line's
                        // client wins. A line without its own client falls back to the
                        // reservation's client.
                        for (int i = 0; i < _Params.m_Reservation.lstSubItems.Count; i++)
                        {
                            if ( _Params.m_Reservation.lstSubItems[i].iLineId == _iReservationsLineId ||  _lstReservationLines.IsInList(_Params.m_Reservation.lstSubItems[i].iLineId) )
                            {
                                _GGlobals.iClientId = _Params.m_Reservation.lstSubItems[i].iClientId;
                                if (_GGlobals.iClientId == 0)
                                    _GGlobals.iClientId = _Params.m_Reservation.iClientId;
                            }
                        }
                    }
                    else if (_Params.m_Reservation.iPayClientId > 0)
                        _GGlobals.iClientId = _Params.m_Reservation.iPayClientId;
                    else
                    {
                        // This loop only runs while no client is chosen. A client already set
                        // before this call is kept, and otherwise the first matching line decides.
                        for (int i = 0; _GGlobals.iClientId == 0 && i < _Params.m_Reservation.lstSubItems.Count; i++)
                        {
                            if ( _Params.m_Reservation.lstSubItems[i].iLineId == _iReservationsLineId ||  _lstReservationLines.IsInList(_Params.m_Reservation.lstSubItems[i].iLineId) )
                            {
                                _GGlobals.iClientId = _Params.m_Reservation.lstSubItems[i].iClientId;
                                if (_GGlobals.iClientId == 0)
                                    _GGlobals.iClientId = _Params.m_Reservation.iClientId;
                            }
                        }
                    }
                }
                else if (bFirstOrder && !_bInvoiceMerakezet)
                {
                    // An agent bill for a percent agent with no payer makes the agent's client the
                    // payer. This changes the cached reservation itself.
                    if (_eBillType == eBill_Type_t.AgentBill &&
                        _Params.m_Reservation.iPayClientId == 0 &&
                        _Params.m_Reservation.iAgentId > 0 && agentLight.eAgentType == eAgentType_t.Percent)
                    {
                        _Params.m_Reservation.iPayClientId = agentLight.iAgentClientId; 
                    }

                    if (_Params.m_Reservation.iPayClientId > 0)
                    {
                        if (_Params.m_Reservation.iAgentId > 0)
                        {
                            // If the payer is the agent's own client, agent bills go to the agent
                            // and other bills go to the guest. A different payer is billed
                            // directly.
                            if (agentLight.iAgentClientId == _Params.m_Reservation.iPayClientId)
                            {
                                if (_eBillType == eBill_Type_t.AgentBill)
                                    _GGlobals.iClientId = agentLight.iAgentClientId;
                                else
                                    _GGlobals.iClientId = _Params.m_Reservation.iClientId;
                            }
                            else
                                _GGlobals.iClientId = _Params.m_Reservation.iPayClientId;
                        }
                        else
                            _GGlobals.iClientId = _Params.m_Reservation.iPayClientId;
                    }
                    else
                        _GGlobals.iClientId = _Params.m_Reservation.iClientId;
                }

                if ( bFirstOrder)
                {
                    // The VAT-included dropdown is locked to the reservation's setting: "1" when
                    // prices carry no VAT, "0" otherwise.
                    element = webBrowser1.Document.GetElementById("ddlVatIncluded");
                    element.SetAttribute("disabled", "disabled");
                    element.SetAttribute("value", _Params.m_Reservation.bPriceWithNoVat ? "1" : "0");

                    // For a 100% VAT invoice, a chosen client other than the guest who is marked
                    // no-VAT is replaced by the reservation's client.
                    if (eOpenParamType == eFrmInvoice_OpenParamType_t.Inv100Vat && _GGlobals.iClientId != _Params.m_Reservation.iClientId )
                    {
                        CClientLight clntClient = new CClientLight(_Token.GetItem(_Params.m_Reservation.iItemId).iParentItemId, _DBInterface) { iClientId = _GGlobals.iClientId };
                        if (clntClient.bClientNoVat)
                            _GGlobals.iClientId = _Params.m_Reservation.iClientId;
                    }
                     LoadClientByClientId(_GGlobals.Item.iParentItemId, _GGlobals.iClientId);
                }
      
                // When the billed client's language differs from the one the reservation was
                // filled in, sub-item names are reloaded in the client's language. Failures keep
                // the old names.
                try
                {
                    CClientLight clntClient = new CClientLight(_Params.m_Reservation.iItemId, new EZdb.CDBInterface(_mdb));
                    clntClient.iClientId = _GGlobals.iClientId;
                    if (eLang != clntClient.eLang)
                    {
                        foreach (CSubItem item in _Params.m_Reservation.lstSubItems)
                        {
                            item.sName = _mdb.SubItemName(item.iSubItemId, clntClient.eLang);
                        }
                    }
                }
                catch { ; }

                CLogger.LogErr("if (bFirstOrder && bLastOrder)");
                // The balance is computed only for a single-order load, after the rate list is
                // refreshed. It is kept in both the _cBalance field and the local cBalance.
                if (bFirstOrder && bLastOrder) { Fill_Params_LstExchangeRate(); _cBalance = _Ext.CalcResBalance(OrderKey, _iReservationsLineId, _lstReservationLines); cBalance = _cBalance; }
                bool bCleanOutStanding = false;
                // The balance counts as cleared only outside the two receipt modes and only when
                // the computed balance is exactly 0. A cleared balance skips previous invoices and
                // line loading below.
                if (!_Params.bRecieptsOnly && !_Params.bRecieptsMixMode) bCleanOutStanding = cBalance == 0;

                CFrmInvoiceResponse frmInvoiceResponse = null;
                // Server-built lines are used only outside property management and for non-monthly
                // reservations, and only for the "all" open type. Every other type leaves the
                // response null.
                if (!_bPropertyManagement && ( ! _Params.m_Reservation.bMonthly ))
                {
                    switch (eOpenParamType)
                    {
                        case eFrmInvoice_OpenParamType_t.all:
                            {
                                CFrmInvoice frmInvoice = new CFrmInvoice(_DBInterface, _Token.eLang);
                                // ROOMS is used for a list of lines, ROOM for a single line id,
                                // and RES for the whole reservation.
                                if ( _lstReservationLines != null && _lstReservationLines.Count > 0)
                                    frmInvoiceResponse = frmInvoice.Get(eFrmInvoice_SecondaryLoadingType_t.ROOMS, _eInvoiceType, _eBillType,
                                         OrderKey.iItemId, OrderKey.iOrderId, _lstReservationLines.lst);

                                else if (_iReservationsLineId > 0)
                                    frmInvoiceResponse = frmInvoice.Get(eFrmInvoice_SecondaryLoadingType_t.ROOM, _eInvoiceType, _eBillType,
                                       OrderKey.iItemId, OrderKey.iOrderId, _iReservationsLineId);
                                else
                                    frmInvoiceResponse = frmInvoice.Get(eFrmInvoice_SecondaryLoadingType_t.RES, _eInvoiceType, _eBillType,
                                        OrderKey.iItemId, OrderKey.iOrderId);
                            }
                            break;
                        case eFrmInvoice_OpenParamType_t.shvaya:
                            break;
                        case eFrmInvoice_OpenParamType_t.PerOrder:
                            break;
                        case eFrmInvoice_OpenParamType_t.paydownpayment:
                            break;
                        case eFrmInvoice_OpenParamType_t.bydates:
                            break;
                        case eFrmInvoice_OpenParamType_t.DownPaymentOnly:
                            break;
                        case eFrmInvoice_OpenParamType_t.Inv100Vat:
                            break;
                    }
                    if (frmInvoiceResponse != null)
                    {
                        // Earlier receipts are loaded unless the form is receipts-only or paid by
                        // invoice. They are shown on screen only outside _bInvoiceMerakezet mode.
                        if ( ! _Params.bRecieptsOnly &&  eCPaidBy != eInvoiceType_t.Invoice) 
                        {
                            Load_Prev_Reciepts(OrderKey.iOrderId);
                            if (_bHasPrevReciepts && !_bInvoiceMerakezet )
                            {
                                CLogger.LogErr("Load_Gui_PrevReciepts");
                                Load_Gui_PrevReciepts();
                            }
                        }
                        // In _bInvoiceMerakezet mode each line is prefixed with the translated
                        // "Reservation" and the order id, so lines from merged orders stay
                        // distinguishable.
                        if (_bInvoiceMerakezet)
                        {
                            foreach(CInvoiceLines_Plus lines in frmInvoiceResponse.Lines)
                                lines.sDesc = _Token.Dictionary.Translate("Reservation") + " " + OrderKey.iOrderId.ToString () + " -" + lines.sDesc;
                        }
                    }
                }

 
                // Without server lines, earlier receipts are loaded the same way. Previous
                // invoices are also loaded unless the balance is cleared. In receipt mix mode paid
                // by receipt, only the previous invoices are loaded.
                if (frmInvoiceResponse == null)
                {
                    if (!_Params.bRecieptsOnly &&  eCPaidBy != eInvoiceType_t.Invoice)
                    {
                        Load_Prev_Reciepts(OrderKey.iOrderId);
                        if (_bHasPrevReciepts && !_bInvoiceMerakezet)
                        {
                            CLogger.LogErr("Load_Gui_PrevReciepts");
                            Load_Gui_PrevReciepts();
                        }
                        if (!bCleanOutStanding)
                        {
                            Load_Prev_Invoices(ref _Invoice, OrderKey, bClientGroupByInvoice);
                        }
                    }
                    else if ( _Params.bRecieptsMixMode && eCPaidBy == eInvoiceType_t.Reciept)
                    {
                        Load_Prev_Invoices(ref _Invoice, OrderKey, bClientGroupByInvoice);
                    }
                }

                bool bILsDesc_Detailed = false;
                try
                {
                    // This parameter is read from the invoice item. A missing or non-boolean value
                    // leaves the short description form.
                    bILsDesc_Detailed = System.Convert.ToBoolean(_mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bILsDesc_Detailed"));
                }
                catch
                {
                }

                // Checked in order: 100% VAT, then down payment only, then receipts-only with
                // Invoice as default type. The last branch loads invoice lines only when the
                // balance is not cleared.
                if (eOpenParamType == eFrmInvoice_OpenParamType_t.Inv100Vat)
                {
                    Load_Inv100Vat(OrderKey);
                }
                else if (eOpenParamType == eFrmInvoice_OpenParamType_t.DownPaymentOnly)
                {
                    Load_DownPaymentOnly(OrderKey);
                }
                else if (_Params.bRecieptsOnly  && _iDefaultInvoiceType == (int)eInvoiceType_t.Invoice)
                {
                    element = webBrowser1.Document.GetElementById("ddlInvoiceType");
                    element.SetAttribute("value", _iDefaultInvoiceType.ToString());
                    // _bFalseAlarm is raised only around this ddl_Change call.
                    _bFalseAlarm = true;
                    ddl_Change("ddlInvoiceType");
                    _bFalseAlarm = false;
                    // In the reservation's own currency the total is just its price. Otherwise it
                    // is rebuilt from lines and extras as below.
                    decimal cTotalAmount = _Params.m_Reservation.cPrice;
                    if (_Params.m_Reservation.iCurrency != _Token.iCountryCurrency)
                    {
                        ArrayList alCurrencies = new ArrayList();
                        List<short> lCyrrId = new List<short>();
                        const short iMAX_Currencies = 4;
                        // Five buckets are used. Currency ids 0 to 3 get their own bucket and any
                        // higher id shares bucket 4; for example id 2 goes to bucket 2 and id 7 to
                        // bucket 4.
                        for (int i = 0; i < iMAX_Currencies + 1; i++)
                        {
                            alCurrencies.Add(0);
                            lCyrrId.Add(0);
                        }
                        int index;
                        CSubItem subItem;
                        CAdd add;
                        for (int iSub = 0; iSub < _Params.m_Reservation.lstSubItems.Count; iSub++)
                        {
                            subItem = _Params.m_Reservation.lstSubItems[iSub];
                            index = _Params.m_Reservation.iCurrency <= iMAX_Currencies - 1 ? _Params.m_Reservation.iCurrency : iMAX_Currencies;
                            alCurrencies[index] = Convert.ToDecimal(alCurrencies[index]) + subItem.cPrice;
                            lCyrrId[index] = _Params.m_Reservation.iCurrency;
                            for (int iAdd = 0; iAdd < subItem.lstAdds.Count; iAdd++)
                            {
                                add = subItem.lstAdds[iAdd];
                                index = add.iCurrency <= iMAX_Currencies - 1 ? add.iCurrency : iMAX_Currencies;
                                alCurrencies[index] = Convert.ToDecimal(alCurrencies[index]) + add.cPrice;
                                lCyrrId[index] = add.iCurrency;
                            }
                        }
                        // Reservation-level extras are added into the same buckets.
                        for (int iAdd = 0; iAdd < _Params.m_Reservation.lstAdds.Count; iAdd++)
                        {
                            add = _Params.m_Reservation.lstAdds[iAdd];
                            index = add.iCurrency <= iMAX_Currencies - 1 ? add.iCurrency : iMAX_Currencies;
                            alCurrencies[index] = Convert.ToDecimal(alCurrencies[index]) + add.cPrice;
                        }
                        Fill_Params_LstExchangeRate();
                        cTotalAmount = 0;
                        // Each bucket is converted to local currency with its recorded currency's
                        // rate and summed. For example 100 in a currency at rate 3.5 gives 350.
                        for (int iCurr = 0; iCurr < alCurrencies.Count; iCurr++)
                        {
                            index = iCurr;
                            cTotalAmount = cTotalAmount + (Convert.ToDecimal(alCurrencies[index]) * _Params.lstExchangeRates.GetExchangeRate(lCyrrId[index]));
                        }
                        {
                            index = _Params.m_Reservation.iCurrency <= iMAX_Currencies - 1 ? _Params.m_Reservation.iCurrency : iMAX_Currencies;
                        }
                        // The reservation discount is applied to the local sum, and the result is
                        // converted back to the reservation currency. With the numbers above, 350
                        // less 10% is 315, and 315 / 3.5 = 90.
                        cTotalAmount = cTotalAmount - cTotalAmount * (_Params.m_Reservation.cDiscount / 100);
                        cTotalAmount = cTotalAmount / _Params.lstExchangeRates.GetExchangeRate(lCyrrId[index]);
                    }
                    element = webBrowser1.Document.GetElementById("tbResBalance");
                    decimal cResBalanceByCurrency = 0;
                    short iResCurrency = _Params.m_Reservation.iCurrency;
                    try
                    {
                        // The balance is parsed from the tbResBalance text with the currency
                        // symbol removed. It stays 0 if parsing fails, and is then converted to
                        // the reservation currency.
                        cResBalanceByCurrency = System.Convert.ToDecimal(element.InnerHtml.Replace(_Token.lstCurrencyInfo.GetCurrencyInfo(iResCurrency).sCurrencySymbol, ""));
                    }
                    catch { ; }
                    if (iResCurrency != _Token.iCountryCurrency)
                    {
                        Fill_Params_LstExchangeRate();
                        cResBalanceByCurrency = cResBalanceByCurrency / _Params.lstExchangeRates.GetExchangeRate(iResCurrency);
                    }
                    // Only if the first tender row exists is it set to the reservation currency
                    // and prefilled with total minus balance, in N2 format. Its name attribute
                    // carries the currency id.
                    if (webBrowser1.Document.GetElementById("TendercPrice;0") != null)
                    {
                        element = webBrowser1.Document.GetElementById("ddliTenderCurrency;0");
                        element.SetAttribute("value", iResCurrency.ToString());
                        HtmlElement oElementPrice = webBrowser1.Document.GetElementById("TendercPrice;0");
                        oElementPrice.SetAttribute("value", ((cTotalAmount - cResBalanceByCurrency) * 1).ToString("N2"));
                        oElementPrice.SetAttribute("name", iResCurrency.ToString());
                    }
                }
                else if (!bCleanOutStanding)
                {
                    bool bLoadInvoice = true;
                    if (frmInvoiceResponse != null)
                    {
                        // Lines come from the server response when one exists, or else from the
                        // reservation. A false result shows message 45 but loading continues.
                        bLoadInvoice = LoadInvoiceLines_ByRes_2(LConvert(frmInvoiceResponse.Lines));
                    }
                    else
                    {
                        bLoadInvoice = LoadInvoiceLines_ByRes(_Params.m_Reservation, OrderKey, bILsDesc_Detailed, bClientGroupByInvoice, a_bDownPaymentOnly);
                    }
                    if (!bLoadInvoice)
                    {
                        CMsg.Show(_Token, _mdb.Msg(45, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }

                if (!_Params.bRecieptsOnly)
                {
                    element = webBrowser1.Document.GetElementById("ddlInvoiceType");
                    // With earlier receipts, an "Invoice + Receipt" option is added to the
                    // dropdown and selected. Otherwise the invoice-receipt type is selected.
                    if (_bHasPrevReciepts)
                    {
                        webBrowser1.Document.InvokeScript("AddOption", new string[] { element.Id.ToString(),
                        _Token.Dictionary.Translate("Invoice") + " + " + _Token.Dictionary.Translate("Receipt"), ((int)eInvoiceType_t.Invoice_Plus_Reciept).ToString()});
                        element.SetAttribute("value", System.Convert.ToInt32(eInvoiceType_t.Invoice_Plus_Reciept).ToString());
                    }
                    else
                    {
                        element.SetAttribute("value", System.Convert.ToInt32(eInvoiceType_t.InvoiceReciept).ToString());
                    }

                    ddl_Change("ddlInvoiceType");

                    if (_Params.m_Reservation.cDiscount <= 0)
                    {
                        // The discount area is hidden when the reservation has no positive
                        // discount.
                        webBrowser1.Document.InvokeScript("Hide", new String[] { "DiscountArea" });
                    }
                }
                OnBlur("tbcPrice", "");

                // The server response supplies the remark except in _bInvoiceMerakezet mode, where
                // the text is built here.
                if (frmInvoiceResponse != null  && !_bInvoiceMerakezet )
                {
                    webBrowser1.Document.GetElementById("tbsRemark").SetAttribute("value", frmInvoiceResponse.sRemark);
                }
                else
                {
                    CDateTime dtResDate = new CDateTime();
                    dtResDate.SetDate(_Params.m_Reservation.sDate);
                    string s = "";
                    // _sRemark is a field, so grouped orders build one running text. The first
                    // order starts it with the translated "ReservationNo" and later orders append
                    // ", <id>", e.g. "ReservationNo 101 - A7, Group, 102".
                    if (bClientGroupByInvoice)
                    {
                        if (bFirstOrder)
                            _sRemark = _Token.Dictionary.Translate("ReservationNo", _eClientLang);
                        else
                            _sRemark = _sRemark + ",";
                        _sRemark = _sRemark + " " + OrderKey.iOrderId.ToString ();
                        if (_Params.m_Reservation.sAgentOrderId.Length > 0)
                            _sRemark = _sRemark + " - " + _Params.m_Reservation.sAgentOrderId;
                        if (_Params.m_Reservation.sGroupName.Length > 0)
                            _sRemark = _sRemark + ", " + _Params.m_Reservation.sGroupName;
                        webBrowser1.Document.GetElementById("tbsRemark").SetAttribute("value", _sRemark);
                    }
                    else
                    {
                        string sClientName = "";
                        s = _Token.Dictionary.Translate("ReservationNo", _eClientLang);
                        // The guest's name is added in parentheses only when a separate payer is
                        // set, so the invoice still names who stayed.
                        if (_Params.m_Reservation.iPayClientId > 0 && _Params.m_Reservation.iPayClientId != _Params.m_Reservation.iClientId)
                        {
                            sClientName = _mdb.sClientName(_Params.m_Reservation.iItemId, _Params.m_Reservation.iClientId);
                        }
                        s = s + ": " + _Params.m_Reservation.iOrderId.ToString();
                        s += _Params.m_Reservation.sAgentOrderId.Length > 0 ? " - " + _Params.m_Reservation.sAgentOrderId : "";
                        if (_Params.m_Reservation.sGroupName.Length > 0)  s = s + ", " + _Params.m_Reservation.sGroupName;
                        s += (sClientName.Length > 0) ? "(" + sClientName + ")" : "";
                        s = s + " - " + dtResDate.dtDate.ToShortDateString();
                        // Night counts are added except in Level_111 reservation mode, when the
                        // token item is not 3084 and iActiveDays is 0.
                        if (_Params.m_Reservation.eResMode != FormResMode_t.Level_111 )
                        {
                            if (_iReservationsLineId > 0)
                            {
                                int iLineNights = 0;
                                for (int i = 0; i < _Params.m_Reservation.lstSubItems.Count; i++)
                                {
                                    if ( _Params.m_Reservation.lstSubItems[i].iLineId == _iReservationsLineId )
                                    {
                                        // Nights for a single line count both end dates. Start on
                                        // the 1st and end on the 3rd gives 2 + 1 = 3. If several
                                        // lines match, the last one wins.
                                        iLineNights = (_Params.m_Reservation.lstSubItems[i].dtEnd - _Params.m_Reservation.lstSubItems[i].dtStart).Days + 1;
                                    }
                                }
                                if (_Token.iItemId != 3084 && _Params.m_Reservation.iActiveDays == 0 && iLineNights > 0)
                                    s = s + " - " + iLineNights.ToString() + " " + _Token.Dictionary.Translate("Nights", _eClientLang);
                            }
                            else
                            {
                                if (_Token.iItemId != 3084 && _Params.m_Reservation.iActiveDays == 0)
                                    s = s + " - " + _Params.m_Reservation.iNights.ToString() + " " + _Token.Dictionary.Translate("Nights", _eClientLang);
                            }
                        }
                        webBrowser1.Document.GetElementById("tbsRemark").SetAttribute("value", s);
                    }
                }

                // The client is locked after the first order, so later merged orders cannot change
                // it.
                if (bFirstOrder)
                    DisableClient();

                // On the last order, the checkbox whose id ends with the line count is checked and
                // disabled. For example, 5 loaded lines targets "chkYesno;5". Nothing happens if
                // that element is absent.
                if (bLastOrder)
                {
                    int iLoadInvLines = 0;
                    if (frmInvoiceResponse != null)
                    {
                        iLoadInvLines = frmInvoiceResponse.Lines.Count;
                    }
                    else
                    {
                        iLoadInvLines = _Invoice.lstInvoiceLines.Count;
                    }
                    if (iLoadInvLines > 0)
                    {
                        element = webBrowser1.Document.GetElementById("chkYesno;" + iLoadInvLines.ToString());
                        if (element != null)
                        {
                            element.SetAttribute("checked", "checked");
                            element.SetAttribute("disabled", "disabled");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception ends loading at that point and is logged. The form is left with
                // whatever was filled so far.
                CLogger.LogErr("frmInvoice.LOadByOrder", ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
