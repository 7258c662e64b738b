/*
 * Holds two plain invoice header shapes with no behaviour. CInvoiceHeader2 repeats every field of
 * CInvoiceHeader and adds iAttribution. It is a separate class, not a subclass, so fields must be
 * kept in step by hand in both classes.
 */
using System;

namespace RalteRia.Data.Types
{
    public class CInvoiceHeader
    {
        public Int16 iItemId;
        /// <summary>
        /// Shares its name and type with the iInvoiceInternalKey fields on CInvoiceLines and
        /// CInvoiceTender.
        /// </summary>
        public Int32 iInvoiceInternalKey;
        public Int16 iResItemId;
        public Int16 iHPIndex;
        public Int16 iInvoiceType;
        public Int32 iInvoiceId;
        public Int32 iClientId;
        /// <summary>
        /// Amounts are decimal so that money sums keep exact base-10 values.
        /// </summary>
        public decimal cAmount;
        public decimal cVat;
        public decimal cDiscount;
        public decimal cAdvance;
        public int iOrderId;
        public Int16 iRoomId;
        public string sRemark;
        public Int16 iCurrency;
        /// <summary>
        /// Decimal rate kept alongside iCurrency. The separate iTenderCurrency field is also an
        /// Int16.
        /// </summary>
        public decimal cExchangeRate;
        public bool bClientNoVat;
        public Int16 iTenderCurrency;
        public DateTime dtCreated;
        public bool bPriceWithNoVat;
        public bool bLocationHeadOffice;
        public decimal cNikuyMasBaMakor;
        public DateTime dtPayment;
        public DateTime dtValue;
        public string sInvFixedDetails;
        public int iReservationsLineId;
        public Int16 iCashRegistrNo;
        public int iUpdateBy;
        public bool bPrint;
    }

    /// <summary>
    /// Copy of CInvoiceHeader that adds iAttribution, and CInvoice2 uses it as its Header.
    /// </summary>
    public class CInvoiceHeader2
    {
        public Int16 iItemId;
        public Int32 iInvoiceInternalKey;
        public Int16 iResItemId;
        public Int16 iHPIndex;
        public Int16 iInvoiceType;
        public Int32 iInvoiceId;
        public Int32 iClientId;
        public decimal cAmount;
        public decimal cVat;
        public decimal cDiscount;
        public decimal cAdvance;
        public int iOrderId;
        public Int16 iRoomId;
        public string sRemark;
        public Int16 iCurrency;
        public decimal cExchangeRate;
        public bool bClientNoVat;
        public Int16 iTenderCurrency;
        public DateTime dtCreated;
        public bool bPriceWithNoVat;
        public bool bLocationHeadOffice;
        public decimal cNikuyMasBaMakor;
        public DateTime dtPayment;
        public DateTime dtValue;
        public string sInvFixedDetails;
        public int iReservationsLineId;
        public Int16 iCashRegistrNo;
        /// <summary>
        /// The only field that differs from CInvoiceHeader.
        /// </summary>
        public Int16 iAttribution;
        public int iUpdateBy;
        public bool bPrint;
    }
}
