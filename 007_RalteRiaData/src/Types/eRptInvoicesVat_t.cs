/*
 * Codes the VAT choice as 0 for all, 1 for with-VAT only and 2 for VAT-free only.
 */
namespace RalteRia.Data.Types
{
    public enum eRptInvoicesVat_t
    {
        All =0, WithVat_Only=1, VatFree_Only=2
    }
}
