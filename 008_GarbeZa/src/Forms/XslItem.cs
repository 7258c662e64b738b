/*
 * Holds one item's fields as strings and small numbers. The constructor sets Qty to "1", and every
 * other property starts at its type's default.
 */
namespace GarbeZa.Forms
{
    public class XslItem
    {
        public XslItem()
        {
            Qty = "1";
        }
        public short Item { get; set; }
        public string Business { get; set; }
        public string Name { get; set; }
        public string Qty { get; set; }
        public string Barcode { get; set; }
        public string PosBarcode { get; set; }
        public string Expiry { get; set; }
        public byte Check { get; set; }
        public byte Disable { get; set; }
    }
}
