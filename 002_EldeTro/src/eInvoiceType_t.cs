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
        SelfInvoice = 18,
        StornoInvoice = 30,
        IT_INVOICE = 31,
        IT_TAX = 32,
        IT_REJECT = 33,
        IT_RECEIPT = 34,
        IT_DEPOSIT = 35,
        IT_TAX_REQUEST = 36,
        IT_TAX_DEPOSIT = 37,
        IT_REFUND_DEPOSIT = 38,
        ProForma = 39,
        Recharge = 40,
        CREDIT_CARD_TOKEN = 41,
        Income = 42,
        Rafam = 43,
        CuponAndInvoice = 44,
        RefundInvoice = 45,
        Combined = 46,
        ConsignmentReciept = 47,
        Refund = 48,
        Consignment = 49,
        Cancelled = 50,
        New = 51,
        Dept = 52,
        Adds = 53,
        DISCOUNT = 54,
        PURCHASE = 55,
        CREDIT100 = 100,
        BankCardTransaction = 56,
        CreditCardConfirmation = 57,
        Data = 58,
        Bill = 59,
        Complex_Invoices = 60
    }
}
