/*
 * Writes invoice documents into the local InvoiceHeader, InvoiceLines and InvoiceTender tables
 * with parameterized SQL. New keys are taken as the current maximum plus one for the item. The
 * three-argument DBInsert writes the header first, then the lines and then the tenders, each
 * numbered from 1, and answers the new internal key. The DataSet overload calls it with the
 * document's own lines and reads the stored rows back by that key. DBInsert_ToExistsInvoice adds
 * lines to a stored document and adds to its totals, and DBInsert_UpdIHRemark replaces its remark.
 * All statements depend on iInvoiceInternalKey, which DBInsert sets only when every write
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix.Invoice;

namespace GarbeZa
{
    /// <summary>
    /// The invoice document of a station working on its local database (AppMode.OffLine): DBInsert
    /// writes header, lines and tenders into the local tables, marked bForceOffLine so that
    /// CReplByLocal2 later moves them to the server.
    /// </summary>
    public class CInvoiceOffLine : CInvoice
    {
        /// <summary>For EzSerializer (a serialized invoice printed by Form1Ext); Token and mdb are set after.</summary>
        public CInvoiceOffLine() { }

        /// <summary>
        /// Token and mdb go to the base, which holds the _mdb used by every statement here.
        /// </summary>
        public CInvoiceOffLine(CInfoToken Token, CMdb mdb) : base(Token, mdb) { }

        /// <summary>The tables the document is written to: "" for InvoiceHeader/Lines/Tender.</summary>
        protected virtual string sTblPrefix { get { return ""; } }

        private static EzSqlParam P(string sName, object oValue)
        {
            SqlDbType eType = oValue is short ? SqlDbType.SmallInt : oValue is int ? SqlDbType.Int : oValue is bool ? SqlDbType.Bit
                : oValue is decimal ? SqlDbType.Money : oValue is DateTime ? SqlDbType.DateTime : SqlDbType.NVarChar;
            return new EzSqlParam(eType, oValue, "@" + sName);
        }

        /// <summary>
        /// Writes the document under the next internal key of the item, numbering it after the
        /// item's last document of the same type when it has no number yet, iClerkId as its clerk
        /// (iUpdateBy). Answers the new key, or 0 when a write fails.
        /// </summary>
        public override int DBInsert(CItem Item, List<CInvoiceLine> lstLines, int iClerkId)
        {
            // Every table name in the statements is this prefix followed by the base name, so a
            // subclass that overrides sTblPrefix moves all the writes to other tables.
            string sTbl = sTblPrefix;
            // The rows are keyed by InvItemId(Item); iResItemId falls back to Item.iItemId only
            // when it is still 0.
            short iInvItemId = InvItemId(Item);
            if (iResItemId == 0)
                iResItemId = Item.iItemId;
            EzSqlParam[] aKey = new[] { P("iItemId", iInvItemId), P("iInvoiceType", (int)eInvoiceType) };
            // The internal key counts across all invoice types of the item. For example, with keys
            // 1 to 7 already stored the new key is 8, and an item with no rows gets 1 through
            // isnull(..., 0).
            int iKey = Convert.ToInt32(_mdb.ExecuteScaler("select isnull(max(iInvoiceInternalKey), 0) + 1 from " + sTbl + "InvoiceHeader where iItemId = @iItemId", aKey));
            // The document number counts separately per item and invoice type, and a number that
            // is already set is kept as it is.
            if (iInvoiceId == 0)
                iInvoiceId = Convert.ToInt32(_mdb.ExecuteScaler("select isnull(max(iInvoiceId), 0) + 1 from " + sTbl + "InvoiceHeader where iItemId = @iItemId and iInvoiceType = @iInvoiceType", aKey));
            dtCreated = DateTime.Now;
            // A year of 2000 or earlier counts as unset (a default DateTime has year 1), so the
            // value and payment dates fall back to the creation time.
            if (dtValue.Year <= 2000)
                dtValue = dtCreated;
            if (dtPayment.Year <= 2000)
                dtPayment = dtCreated;

            // bStatus is fixed at 1, bPrint at 0 and bForceOffLine at 1, and dtRepl gets
            // dtCreated. bHasTenderLines is true only for a non-empty tender list.
            bool bOk = _mdb.ExecuteSQL("insert into " + sTbl + "InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceId, iInvoiceType, iResItemId, iHPIndex, iClientId, iOrderId, " +
                "cAmount, cVat, cDiscount, cAdvance, cNikuyMasBaMakor, cExchangeRate, iCurrency, iTenderCurrency, bClientNoVat, bPriceWithNoVat, bLocationHeadOffice, iCashRegistrNo, iAttribution, " +
                "sRemark, sInvFixedDetails, dtCreated, dtValue, dtPayment, iUpdateBy, bStatus, bPrint, bForceOffLine, bHasTenderLines, dtRepl) values (@iItemId, @iInvoiceInternalKey, @iInvoiceId, @iInvoiceType, " +
                "@iResItemId, @iHPIndex, @iClientId, @iOrderId, @cAmount, @cVat, @cDiscount, @cAdvance, @cNikuyMasBaMakor, @cExchangeRate, @iCurrency, @iTenderCurrency, @bClientNoVat, @bPriceWithNoVat, " +
                "@bLocationHeadOffice, @iCashRegistrNo, @iAttribution, @sRemark, @sInvFixedDetails, @dtCreated, @dtValue, @dtPayment, @iUpdateBy, 1, 0, 1, @bHasTenderLines, @dtRepl)",
                new[] { P("iItemId", iInvItemId), P("iInvoiceInternalKey", iKey), P("iInvoiceId", iInvoiceId), P("iInvoiceType", (int)eInvoiceType), P("iResItemId", iResItemId),
                    P("iHPIndex", iHPIndex), P("iClientId", iClientId), P("iOrderId", iOrderId), P("cAmount", cAmount), P("cVat", cVat), P("cDiscount", cDiscount), P("cAdvance", cAdvance),
                    P("cNikuyMasBaMakor", cNikuyMasBaMakor), P("cExchangeRate", cExchangeRate), P("iCurrency", iCurrency), P("iTenderCurrency", iTenderCurrency),
                    P("bClientNoVat", bClientNoVat), P("bPriceWithNoVat", bPriceWithNoVat), P("bLocationHeadOffice", bLocationHeadOffice), P("iCashRegistrNo", iCashRegistrNo),
                    P("iAttribution", (int)eAttribution), P("sRemark", sRemark ?? ""), P("sInvFixedDetails", sInvFixedDetails ?? ""), P("dtCreated", dtCreated), P("dtValue", dtValue), P("dtPayment", dtPayment), P("iUpdateBy", iClerkId),
                    P("bHasTenderLines", lstTenderLines != null && lstTenderLines.Count > 0), P("dtRepl", dtCreated) });
            // Lines are numbered 1, 2, 3 in list order. A null list writes no lines, and the first
            // failed insert stops the loop.
            for (int i = 0; bOk && lstLines != null && i < lstLines.Count; i++)
                bOk = InsLine(iInvItemId, iKey, i + 1, lstLines[i]);
            // Tender lines have their own numbering from 1 and are written only if every line
            // insert succeeded.
            for (int i = 0; bOk && lstTenderLines != null && i < lstTenderLines.Count; i++)
                bOk = InsTender(iInvItemId, iKey, i + 1, lstTenderLines[i]);
            if (!bOk)
            {
                CLogger.LogErr("CInvoiceOffLine.DBInsert failed, iItemId " + iInvItemId + " iInvoiceInternalKey " + iKey);
                return 0;
            }
            // The key is stored only on success; Stored and the later update methods select by it.
            iInvoiceInternalKey = iKey;
            return iKey;
        }

        /// <summary>
        /// One line; its amounts in the country currency go to cLineAmount (and without VAT to
        /// cLineAmount_NoVat).
        /// </summary>
        private bool InsLine(short iInvItemId, int iKey, int iLineId, CInvoiceLine Line)
        {
            // The price is converted to the country currency, with a zero exchange rate treated as
            // 1. For example, a price of 100 at rate 3.5 gives 350, and at rate 0 it gives 100.
            decimal cLineAmount = Line.cPrice * (Line.cExchangeRate == 0 ? 1 : Line.cExchangeRate);
            // cAmount gets the line price in its own currency. cVat is a percentage: 350 with cVat
            // 17 gives cLineAmount_NoVat = Round(350 / 1.17, 2) = 299.15, and with a cVat of 0 or
            // less the amount is kept unchanged. A line whose iResItemId is 0 takes the
            // document's.
            return _mdb.ExecuteSQL("insert into " + sTblPrefix + "InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, iResItemId, iHPIndex, iCashRegistrNo, sDesc, iQty, cUnitPrice, " +
                "cDiscount, cAmount, cVat, iCurrency, cExchangeRate, cLineAmount, cLineAmount_NoVat, iRefType, iRefId, iRefId2, iRefRoomId, iItemInternalKey, iBaseDocType, iBaseDocId, " +
                "iTaxDealType, iPriceLevel, dtRepl) values (@iItemId, @iInvoiceInternalKey, @iLineId, @iResItemId, @iHPIndex, @iCashRegistrNo, @sDesc, @iQty, @cUnitPrice, @cDiscount, @cAmount, @cVat, " +
                "@iCurrency, @cExchangeRate, @cLineAmount, @cLineAmount_NoVat, @iRefType, @iRefId, @iRefId2, @iRefRoomId, @iItemInternalKey, @iBaseDocType, @iBaseDocId, @iTaxDealType, @iPriceLevel, @dtRepl)",
                new[] { P("iItemId", iInvItemId), P("iInvoiceInternalKey", iKey), P("iLineId", iLineId), P("iResItemId", Line.iResItemId == 0 ? iResItemId : Line.iResItemId),
                    P("iHPIndex", iHPIndex), P("iCashRegistrNo", iCashRegistrNo), P("sDesc", Line.sDesc ?? ""), P("iQty", Line.iQty), P("cUnitPrice", Line.cUnitPrice),
                    P("cDiscount", Line.cDiscount), P("cAmount", Line.cPrice), P("cVat", Line.cVat), P("iCurrency", Line.iCurrency), P("cExchangeRate", Line.cExchangeRate),
                    P("cLineAmount", cLineAmount), P("cLineAmount_NoVat", Line.cVat > 0 ? Math.Round(cLineAmount / (1 + Line.cVat / 100), 2) : cLineAmount),
                    P("iRefType", (int)Line.eRefType), P("iRefId", Line.iRefId), P("iRefId2", Line.iRefId2), P("iRefRoomId", Line.iRefRoomId), P("iItemInternalKey", Line.iItemInternalKey),
                    P("iBaseDocType", (int)Line.eTaxBaseDocType), P("iBaseDocId", Line.iBaseDocId), P("iTaxDealType", (int)Line.eTaxDealType), P("iPriceLevel", Line.iPriceLevel), P("dtRepl", DateTime.Now) });
        }

        private bool InsTender(short iInvItemId, int iKey, int iLineId, CInvoiceTenderLine Tender)
        {
            // The tender's cLineAmount is converted the same way as a line's, with a zero rate
            // counted as 1.
            return _mdb.ExecuteSQL("insert into " + sTblPrefix + "InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, cAmount, sDetails, iCurrency, cExchangeRate, cLineAmount, dtRepl) " +
                "values (@iItemId, @iInvoiceInternalKey, @iLineId, @iTenderId, @cAmount, @sDetails, @iCurrency, @cExchangeRate, @cLineAmount, @dtRepl)",
                new[] { P("iItemId", iInvItemId), P("iInvoiceInternalKey", iKey), P("iLineId", iLineId), P("iTenderId", Tender.iTenderId), P("cAmount", Tender.cAmount),
                    P("sDetails", Tender.sDetails ?? ""), P("iCurrency", Tender.iCurrency), P("cExchangeRate", Tender.cExchangeRate),
                    P("cLineAmount", Tender.cAmount * (Tender.cExchangeRate == 0 ? 1 : Tender.cExchangeRate)), P("dtRepl", DateTime.Now) });
        }

        /// <summary>Writes the document (DBInsert with its own lines) and answers it as stored; null when a write fails.</summary>
        public override DataSet DBInsert(CItem Item, int iClerkId, int iReturnDS_0ForDisplay_1ForInsert)
        {
            // The document's own lstInvoiceLines are written; any failure, shown as a key of 0,
            // answers null.
            if (DBInsert(Item, lstInvoiceLines, iClerkId) <= 0)
                return null;
            // dsStored receives the three tables as they now stand in the database, together with
            // the caller's mode argument.
            return dsStored(Stored("InvoiceHeader"), Stored("InvoiceLines"), Stored("InvoiceTender"), iReturnDS_0ForDisplay_1ForInsert);
        }

        private DataTable Stored(string sTbl)
        {
            // Rows are selected by this document's iItemId and by the iInvoiceInternalKey that
            // DBInsert has just set. The code takes the first table of the result without checking
            // for it.
            DataTable tbl = _mdb.Fill("select * from " + sTblPrefix + sTbl + " where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey",
                new[] { P("iItemId", iItemId), P("iInvoiceInternalKey", iInvoiceInternalKey) }).Tables[0];
            // The table is renamed to the base name, without the prefix, so the tables carry the
            // same names whatever sTblPrefix is.
            tbl.TableName = sTbl;
            return tbl;
        }

        /// <summary>
        /// Adds this document's lines after the last line of the stored document iInvoiceInternalKey,
        /// and its amount and VAT to that document's.
        /// </summary>
        public override bool DBInsert_ToExistsInvoice(CItem Item)
        {
            short iInvItemId = InvItemId(Item);
            EzSqlParam[] aKey = new[] { P("iItemId", iInvItemId), P("iInvoiceInternalKey", iInvoiceInternalKey), P("cAmount", cAmount), P("cVat", cVat), P("dtRepl", DateTime.Now) };
            int iLastLine = Convert.ToInt32(_mdb.ExecuteScaler("select isnull(max(iLineId), 0) from " + sTblPrefix + "InvoiceLines where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey", aKey));
            // The header totals are increased by this document's cAmount and cVat. If no header
            // row matches, no lines are written and the method answers false.
            bool bOk = _mdb.Execute("update " + sTblPrefix + "InvoiceHeader set cAmount = cAmount + @cAmount, cVat = cVat + @cVat, dtRepl = @dtRepl " +
                "where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey", aKey) > 0;
            // As in DBInsert, the first failed line insert stops the remaining ones.
            for (int i = 0; bOk && lstInvoiceLines != null && i < lstInvoiceLines.Count; i++)
                bOk = InsLine(iInvItemId, iInvoiceInternalKey, iLastLine + i + 1, lstInvoiceLines[i]);
            return bOk;
        }

        /// <summary>Sets the remark of the stored document iInvoiceInternalKey to sRemark.</summary>
        public override bool DBInsert_UpdIHRemark(CItem Item)
        {
            // A null remark is stored as "". The method answers true only when a header row was
            // updated.
            return _mdb.Execute("update " + sTblPrefix + "InvoiceHeader set sRemark = @sRemark, dtRepl = @dtRepl where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey",
                new[] { P("iItemId", InvItemId(Item)), P("iInvoiceInternalKey", iInvoiceInternalKey), P("sRemark", sRemark ?? ""), P("dtRepl", DateTime.Now) }) > 0;
        }
    }
}
