/*
 * Plain invoice line record, plus a subclass that adds fields of its own. Anything that takes a
 * CInvoiceLines can also hold a CInvoiceLines_Plus.
 */
using System;

namespace RalteRia.Data.Types
{
    public class CInvoiceLines
    {
        /// <summary>
        /// Same name and type as the key on the header and tender classes.
        /// </summary>
        public Int32 iInvoiceInternalKey;
        public Int16 iItemId;
        public Int16 iResItemId;
        public Int32 iLineId;
        public string sDesc;
        public decimal cAmount;
        public Int16 iQty;
        public decimal cUnitPrice;
        public decimal cDiscount;
        /// <summary>
        /// Two reference ids, a type and a base-document pair; only their names and types are
        /// defined here.
        /// </summary>
        public int iRefId;
        public int iRefId2;
        public Int16 iRefType;
        public Int16 iBaseDocType;
        public int iBaseDocId;
        public Int16 iTaxDealType;
        public Int16 iRefRoomId;
        public int iItemInternalKey;
        public Int16 iCurrency;
        public decimal cExchangeRate;
        public decimal cVat;
        public Int16 iPriceLevel;
    }


    /// <summary>
    /// Adds its own discount, VAT, payment and barcode fields on top of every CInvoiceLines field.
    /// </summary>
    public class CInvoiceLines_Plus : CInvoiceLines
    {
        public decimal cResDiscount;
        public bool bLineNoVat;
        public bool bMonthlyPayment;
        public Int16 iPaymentIndex;
        public bool bIsReservationLine;
        public Int16 iInvLineType;
        public Int16 iBarcodeEntityType;
        /// <summary>
        /// String counterpart of the int iItemInternalKey field that it inherits.
        /// </summary>
        public string sItemInternalKey;
        public bool bInclude;
    }


}
