/*
 * Appends a SaleTotal line for a finished invoice to a cash register ribbon, copying the invoice
 * ids, tender lines and totals.
 */
using System;
using System.Data;

using EZMisc;
using EldeTro;

using GalvaRix;
using GalvaRix.Invoice;

namespace GarbeZa
{
  /// <summary>
  /// CashRegister Extention functions
  /// </summary>
  static class CashRegisterExt
  {

    /// <summary>
    /// The line is logged with iRibbonTrackId + 1 as its track id.
    /// </summary>
    public static void Ribbon_Log(CInfoToken _Token, CCashRegRibbon _Ribbon, int iRibbonTrackId, BCInvoice Invoice, DataSet dsInvoice)
    {
      CCashRegRibbon_Line_SaleTotal oLine = new CCashRegRibbon_Line_SaleTotal();

      oLine.iTrackId = iRibbonTrackId + 1;
      oLine.eActionType = eCashRegRibbonActionType_t.SaleTotal;
      oLine.eInvoiceType = Invoice.InvoiceType;


			// Online, the ids come from the first row of the first table of dsInvoice; offline
			// they are read from the invoice object.
			if (_Token.eAppMode == AppMode.OnLine)
			{
				oLine.iInvoiceId = System.Convert.ToInt32(dsInvoice.Tables[0].Rows[0]["iInvoiceId"]);
				oLine.iInvoiceInternalMey = System.Convert.ToInt32(dsInvoice.Tables[0].Rows[0]["iInvoiceInternalKey"]);
			}
			else
			{
        oLine.iInvoiceId             = ((BBCInvoice)Invoice).iInvoiceId;
				oLine.iInvoiceInternalMey = Invoice.iInvoiceInternalKey;
			}
			// Tender id, currency and amount go into three parallel lists at the same index. The
			// lists are created on the first tender, so they stay null for an invoice without
			// tender lines.
			for (int j = 0; j < ((BBCInvoice)Invoice).lstTenderLines.Count; j++)
      {
        if (oLine.lstTenderId == null)
        {
          oLine.lstTenderId = new System.Collections.ArrayList();
          oLine.lstTenderCurrency = new System.Collections.ArrayList();
          oLine.lstTenderAmount = new System.Collections.ArrayList();
        }
        CInvoiceTenderLine oCInvoiceTenderLine =
                           (CInvoiceTenderLine)((BBCInvoice)Invoice).lstTenderLines[j];
        oLine.lstTenderId.Add(oCInvoiceTenderLine.iTenderId);
        oLine.lstTenderCurrency.Add(oCInvoiceTenderLine.iCurrency);
        oLine.lstTenderAmount.Add(oCInvoiceTenderLine.cAmount);
      }

      oLine.cPrice = ((BBCInvoice)Invoice).cAmount;
      oLine.cDiscount = ((BBCInvoice)Invoice).cDiscount;
      // The unit price is the amount before discount; for example, amount 90 with discount 10
      // gives 100, logged as quantity 1.
      oLine.cUnitPrice = ((BBCInvoice)Invoice).cAmount + ((BBCInvoice)Invoice).cDiscount;
      oLine.iQty = 1;

      _Ribbon.LogIt(oLine);

    }
  }
}
