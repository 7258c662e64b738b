using System.Data;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa
{
    /// <summary>
    /// The document of a station without the reservation licence: kept like an off-line document
    /// but in the tmpInvoice tables, which the reports read for demo invoices (CData
    /// bDemoInvoice), so it is never a real invoice.
    /// </summary>
    public class CDemoInvoice : CInvoiceOffLine
    {
        public CDemoInvoice(CInfoToken Token, CMdb mdb) : base(Token, mdb) { }

        protected override string sTblPrefix { get { return "tmp"; } }

        /// <summary>
        /// The document's XML from the tmpInvoice tables (header, lines, tenders, tender total, in
        /// the columns CMdb.dsInvoiceHeader/Lines/Tender give for the real ones).
        /// </summary>
        public override string xmlInvoice(short iItemId, int iInvoiceInternalKey, eLang_t eLang)
        {
            EzSqlParam[] aKey = new[] { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iInvoiceInternalKey, "@iKey") };
            DataSet ds = new DataSet();
            string[] aSql = new[] {
                "select *, iUpdateBy as iClerkId, cAmount as cTotal from tmpInvoiceHeader where iItemId = @iItemId and iInvoiceInternalKey = @iKey",
                "select *, sDesc as sLinedesc, cAmount as cLinePrice from tmpInvoiceLines where iItemId = @iItemId and iInvoiceInternalKey = @iKey order by iLineId",
                "select *, cAmount * case when cExchangeRate > 0 then cExchangeRate else 1 end as cTenderPrice, cAmount as cTenderForignPrice from tmpInvoiceTender where iItemId = @iItemId and iInvoiceInternalKey = @iKey order by iLineId",
                "select isnull(sum(cAmount * case when cExchangeRate > 0 then cExchangeRate else 1 end), 0) as cTenderPriceTotal from tmpInvoiceTender where iItemId = @iItemId and iInvoiceInternalKey = @iKey" };
            for (int i = 0; i < aSql.Length; i++)
            {
                DataTable tbl = _mdb.Fill(aSql[i], aKey).Tables[0].Copy();
                tbl.TableName = "Table" + i;
                ds.Tables.Add(tbl);
            }
            return xmlInvoice(iItemId, iInvoiceInternalKey, eLang, ds);
        }
    }
}
