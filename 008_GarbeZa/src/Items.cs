/*
 * Lists three price-list modes, each with a fixed integer value.
 */
namespace GarbeZa.Forms
{
    public enum ePriceListIncVat_e
    {
        /// <summary>
        /// Zero, so an unassigned field of this type defaults here.
        /// </summary>
        ByContext = 0,
        IncVat = 1,
        NotIncVat = 2,
    } // ePriceListIncVat_e
}
