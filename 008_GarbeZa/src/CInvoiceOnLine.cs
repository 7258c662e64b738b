using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix.Invoice;

namespace GarbeZa
{
    /// <summary>
    /// The invoice document of a station working against the central server (AppMode.OnLine):
    /// DBInsert writes header, lines and tenders through the web service and answers the rows the
    /// server stored, which the caller then writes into the local tables.
    /// </summary>
    public class CInvoiceOnLine : CInvoice
    {
        public CInvoiceOnLine(CInfoToken Token, CMdb mdb) : base(Token, mdb) { }

        private CWebService Srv
        {
            get
            {
                if (_Service == null)
                    _Service = new CWebService(_Token);
                return _Service;
            }
        }

        /// <summary>Writes the document on the server; answers its key there, or 0 when a write fails.</summary>
        public override int DBInsert(CItem Item, List<CInvoiceLine> lstLines, int iClerkId)
        {
            short iInvItemId = InvItemId(Item);
            if (iResItemId == 0)
                iResItemId = Item.iItemId;
            dtCreated = DateTime.Now;
            if (dtValue.Year <= 2000)
                dtValue = dtCreated;
            if (dtPayment.Year <= 2000)
                dtPayment = dtCreated;
            short iRoomId = 0;
            if (lstLines != null && lstLines.Count > 0)
                iRoomId = lstLines[0].iRefRoomId;
            int iKey = Srv.InsInvoiceHeader(iInvItemId, iResItemId, iHPIndex, (short)eInvoiceType, iClientId, cAmount, cVat, cDiscount, cAdvance, iOrderId, iRoomId,
                sRemark ?? "", iCurrency, cExchangeRate, iTenderCurrency, bClientNoVat, dtCreated, bPriceWithNoVat, bLocationHeadOffice, cNikuyMasBaMakor, dtPayment, dtValue,
                sInvFixedDetails ?? "", iReservationsLineId, iCashRegistrNo, (short)eAttribution);
            bool bOk = iKey > 0;
            for (int i = 0; bOk && lstLines != null && i < lstLines.Count; i++)
                bOk = InsLine(iInvItemId, iKey, i + 1, lstLines[i]);
            for (int i = 0; bOk && lstTenderLines != null && i < lstTenderLines.Count; i++)
            {
                CInvoiceTenderLine T = lstTenderLines[i];
                bOk = Srv.InsInvoiceTender(iInvItemId, iKey, i + 1, T.iTenderId, T.cAmount, T.sDetails ?? "", T.iCurrency, T.cExchangeRate);
            }
            if (!bOk)
            {
                CLogger.LogErr("CInvoiceOnLine.DBInsert failed, iItemId " + iInvItemId + " iInvoiceInternalKey " + iKey);
                return 0;
            }
            iInvoiceInternalKey = iKey;
            return iKey;
        }

        private bool InsLine(short iInvItemId, int iKey, int iLineId, CInvoiceLine L)
        {
            return Srv.InsInvoiceLines(iInvItemId, L.iResItemId == 0 ? iResItemId : L.iResItemId, iKey, iLineId, L.sDesc ?? "", L.cPrice, L.iQty, L.cUnitPrice, L.cDiscount,
                L.iRefId, L.iRefId2, L.iRefType, (short)L.eTaxBaseDocType, L.iBaseDocId, (short)L.eTaxDealType, L.iRefRoomId, L.iItemInternalKey, L.iCurrency, L.cExchangeRate, L.cVat);
        }

        /// <summary>Writes the document on the server and answers the rows stored there; null when a write fails.</summary>
        public override DataSet DBInsert(CItem Item, int iClerkId, int iReturnDS_0ForDisplay_1ForInsert)
        {
            DateTime dtFrom = DateTime.Now.AddMinutes(-1);
            if (DBInsert(Item, lstInvoiceLines, iClerkId) <= 0)
                return null;
            return dsStored(Stored("InvoiceHeader", dtFrom), Stored("InvoiceLines", dtFrom), Stored("InvoiceTender", dtFrom), iReturnDS_0ForDisplay_1ForInsert);
        }

        /// <summary>The server's rows of this document in sTbl, from the rows changed since dtFrom.</summary>
        private DataTable Stored(string sTbl, DateTime dtFrom)
        {
            DataTable tbl = Srv.dstblRepl(iItemId, sTbl, dtFrom.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), _Token.iVer).Tables[0];
            DataTable t = tbl.Clone();
            t.TableName = sTbl;
            foreach (DataRow dr in tbl.Rows)
            {
                if (Convert.ToInt32(dr["iInvoiceInternalKey"]) == iInvoiceInternalKey)
                    t.ImportRow(dr);
            }
            return t;
        }

        /// <summary>
        /// Adds this document's lines after the last line of the server's document
        /// iInvoiceInternalKey, and its amount and VAT to that document's.
        /// </summary>
        public override bool DBInsert_ToExistsInvoice(CItem Item)
        {
            short iInvItemId = InvItemId(Item);
            DataTable tbl = Stored("InvoiceLines", new DateTime(2000, 1, 1));
            int iLastLine = 0;
            foreach (DataRow dr in tbl.Rows)
                iLastLine = Math.Max(iLastLine, Convert.ToInt32(dr["iLineId"]));
            DataTable tblH = Stored("InvoiceHeader", new DateTime(2000, 1, 1));
            bool bOk = tblH.Rows.Count > 0
                && Srv.InvoiceSetAmounts(iInvItemId, iInvoiceInternalKey, Convert.ToDecimal(tblH.Rows[0]["cAmount"]) + cAmount, Convert.ToDecimal(tblH.Rows[0]["cVat"]) + cVat);
            for (int i = 0; bOk && lstInvoiceLines != null && i < lstInvoiceLines.Count; i++)
                bOk = InsLine(iInvItemId, iInvoiceInternalKey, iLastLine + i + 1, lstInvoiceLines[i]);
            return bOk;
        }

        /// <summary>Sets the remark of the server's document iInvoiceInternalKey to sRemark.</summary>
        public override bool DBInsert_UpdIHRemark(CItem Item)
        {
            return Srv.InvoiceSetRemark(InvItemId(Item), iInvoiceInternalKey, sRemark ?? "");
        }
    }
}
