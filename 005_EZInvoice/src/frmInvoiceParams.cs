using EldeTro;
using GarbeZa;

namespace EZInvoice
{
    /// <summary>
    /// Settings of one frmInvoice session: how it was opened, the reservation it bills, the item's
    /// invoice options (read from its params when the form loads) and the exchange rates.
    /// </summary>
    public class frmInvoiceParams
    {
        public eAttribution_t eAttribution;
        public COffLineEditReservation m_Reservation;
        public CLstExchangeRates lstExchangeRates = new CLstExchangeRates();
        public short iHPIndex;
        public bool bRecieptsOnly;
        public bool bRecieptsMixMode;
        public bool bPrintRecieptDetails;
        public bool bManualInvoice;
        public bool bMnthlyPay_CoordinatePayments;
        public decimal cOpeninCredits_Invoices;
        public decimal cOpeninCredits_Receipts;
    }
}
