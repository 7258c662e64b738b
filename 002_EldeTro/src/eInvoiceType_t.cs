namespace EldeTro
{
    /// <summary>
    /// The numbering has gaps and SelfInvoice, which is 18, is listed last, so treat the numbers as
    /// fixed.
    /// </summary>
    public enum eInvoiceType_t : int
    {
        Invoice = 0,
        Reciept = 1,
        InvoiceReciept = 2,
        InvoiceCredit = 3,
        Invoice_Plus_Reciept = 4,
        RecieptCredit = 5,
        ServiceInvoice = 6,
        ServiceInvoiceCredit = 7,
        Delivery = 8,
        RoomCharge = 9,
        DeliveryReturns = 10,
        VendorPayments = 11,
        Inv_StockIn = 20,
        Inv_Stocktaking = 21,
        Inv_StockOut = 22,
        ResMimush = 25,
        SelfInvoice = 18
    }
}
