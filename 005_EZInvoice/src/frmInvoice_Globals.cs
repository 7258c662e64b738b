using EldeTro;

namespace EZInvoice
{
    /// <summary>
    /// What frmInvoice holds for the document it is building: the resource item, the order, the
    /// billing client, and the item whose invoice books are used.
    /// </summary>
    public class frmInvoice_Globals
    {
        public short iInvoiceItemId;
        public short iResItemId;
        public int iOrderId;
        public int iClientId;
        /// <summary>The item the document is written for (set by the form from iInvoiceItemId, else iResItemId).</summary>
        public CItem Item;
    }
}
