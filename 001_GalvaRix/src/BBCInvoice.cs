/*
 * Holds one invoice's header as public fields. These are the item, order, reservation-line and
 * client ids it belongs to, its amounts, dates and currency settings, and lists of its item and
 * tender lines. There are no methods, so callers set and read each field directly.
 */
using System;
using System.Collections.Generic;
using EldeTro;

namespace GalvaRix
{
    using Invoice;

    public class BBCInvoice
    {
        public short iHPIndex;
        /// <summary>
        /// The three date fields start at 1 January 2000. The string parses the same under either
        /// day-month order because day and month are both 1.
        /// </summary>
        public DateTime dtCreated = Convert.ToDateTime("01/01/2000");

        public EldeTro.eAttribution_t eAttribution;
        public short iResItemId;
        public int iReservationsLineId;
        public short iItemId;
        public int iInvoiceId;
        public int iOrderId;
        public int _iInvoiceInternalKey;
        public EldeTro.eInvoiceType_t eInvoiceType;

        /// <summary>
        /// Neither list is created here, so both stay null until a caller assigns them.
        /// </summary>
        public List<CInvoiceLine> lstInvoiceLines;
        public List<CInvoiceTenderLine> lstTenderLines;

        public int iClientId;
        public DateTime dtValue = Convert.ToDateTime("01/01/2000");
        public decimal cAmount;
        public decimal cVat;
        public decimal cAdvance;
        public decimal cCommission;
        public decimal cNikuyMasBaMakor;
        public decimal cDiscount;
        public DateTime dtPayment = Convert.ToDateTime("01/01/2000");
        public string sRemark;
        public short iCurrency;
        public short iTenderCurrency;
        public bool bClientNoVat;
        public decimal cExchangeRate;
        public bool bPriceWithNoVat;
        public bool bLocationHeadOffice;
        public short iCashRegistrNo;

        public string sInvFixedDetails = "";
    }
}
