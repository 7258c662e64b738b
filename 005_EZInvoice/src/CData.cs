using System.Data;
using EZdb;

namespace EZInvoice
{
    /// <summary>Invoice data helpers used by the program's reports.</summary>
    public static partial class CData
    {
        /// <summary>Marks the documents that have tender lines (InvoiceHeader.bHasTenderLines), which the invoice reports filter on.</summary>
        public static bool Calc_bHasTenderLines(CMdb mdb)
        {
            return mdb.ExecuteSQL("update InvoiceHeader set bHasTenderLines = case when exists (select 1 from InvoiceTender T where T.iItemId = InvoiceHeader.iItemId and T.iInvoiceInternalKey = InvoiceHeader.iInvoiceInternalKey) then 1 else 0 end");
        }
    }
}
