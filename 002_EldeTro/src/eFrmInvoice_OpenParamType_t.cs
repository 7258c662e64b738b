/*
 * Selects what an invoice form opens with, from NotSet (0) to BillAndLinesFromStock (24). The
 * values are explicit and contiguous. They mix source lists, such as coupons, deliveries and
 * unpaid orders, with invoice operations such as editing or adding lines.
 */
namespace EldeTro
{
    public enum eFrmInvoice_OpenParamType_t
    {
        NotSet = 0,
        CouponList = 1,
        DeliveryList = 2,
        MonthlyPropertyOwnerList = 3,
        PaymentToPropertyOwnr = 4,
        PerClient = 5,
        PerOrder = 6,
        iInvoiceCreditBasedOn = 7,
        PreSaleCoupons = 8,
        ServiceInvoiceBasedOn = 9,
        DownPaymentOnly = 10,
        Inv100Vat = 11,
        RptAgents = 12,
        Payment = 13,
        UnpaidOrders = 14,
        AgentUnpaidOrders = 15,
        EditInvoiceLines = 16,
        AddInvoiceLines = 17,
        MonthlyRecipientList = 18,
        GeneralInvoice = 19,
        all = 20,
        shvaya = 21,
        paydownpayment = 22,
        bydates = 23,
        BillAndLinesFromStock = 24
    }
}
