namespace EZdb
{
    /// <summary>An item that can be sold on an invoice line: description, barcode and price.</summary>
    public class CSimpleItem
    {
        public string sDesc = "";
        public string sBarcode = "";
        public decimal cUnitPrice;
    }
}
