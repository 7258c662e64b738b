/*
 * Pairs an item id with an order id; both start at zero.
 */
namespace RalteRia.Data.Entity
{
    public class FrmInvoice_LineToLoad_Order
    {
        public short iItemId;
        public int iOrderId;
    }
}
