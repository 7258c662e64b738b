using EldeTro;

namespace GalvaRix.Invoice
{
    /// <summary>
    /// Brain Invoice Line.
    /// </summary>
    public class CInvoiceLine
    {
        /// <summary>
        /// Reservation Status Item Id.
        /// </summary>
        public short iResItemId;

        /// <summary>
        /// Invoice Price.
        /// </summary>
        public decimal cPrice;

        /// <summary>
        /// Flag if invoice line is reservation line.
        /// </summary>
        public bool bIsReservationLine;

        /// <summary>
        /// Invoice line id.
        /// </summary>
        public int iLineId;

        /// <summary>
        /// Flag if to include line in invoice total.
        /// </summary>
        public bool bInclude;

        /// <summary>
        /// Invoice description.
        /// </summary>
        public string sDesc;

        /// <summary>
        /// Invoice deal type.
        /// </summary>
        public eTaxDealType_t eTaxDealType = eTaxDealType_t.eHome;

        /// <summary>
        /// Invoice document type.
        /// </summary>
        public eTaxBaseDocType_t eTaxBaseDocType;

        /// <summary>
        /// Base Document Id.
        /// </summary>
        public int iBaseDocId;

        /// <summary>
        /// Invoice reference type.
        /// </summary>
        public eRefType_t eRefType;

        /// <summary>
        /// Reference Id.
        /// </summary>
        public int iRefId;

        /// <summary>
        /// Reference 2 Id.
        /// </summary>
        public int iRefId2;

        /// <summary>
        /// Reference Room Id.
        /// </summary>
        public short iRefRoomId;

        /// <summary>
        /// Invoice Item internal key.
        /// </summary>
        public int iItemInternalKey;

        /// <summary>
        /// Invoice Unit Price.
        /// </summary>
        public decimal cUnitPrice;

        /// <summary>
        /// Reservation Discount percent.
        /// </summary>
        public decimal cResDiscount;

        /// <summary>
        /// Invoice Quantity.
        /// </summary>
        public short iQty = 1;

        /// <summary>
        /// Invoice Discount.
        /// </summary>
        public decimal cDiscount;

        /// <summary>
        /// Invoice Currency Id.
        /// </summary>
        public short iCurrency;

        /// <summary>
        /// Invoice Vat.
        /// </summary>
        public decimal cVat;

        /// <summary>
        /// Invoice Exchange Rate.
        /// </summary>
        public decimal cExchangeRate = 1;

        /// <summary>
        /// Invoice Monthly Payment.
        /// </summary>
        public bool bMonthlyPayment;

        /// <summary>
        /// Invoice Payment Index.
        /// </summary>
        public short iPaymentIndex;

        /// <summary>
        /// Invoice Price level.
        /// </summary>
        public short iPriceLevel;

        /// <summary>
        /// Invoice Line Vat flag.
        /// </summary>
        public bool bLineNoVat;

        /// <summary>
        /// CInvoiceLine Constructor method.
        /// </summary>
        public CInvoiceLine() { }

        /// <summary>
        /// Invoice ilne reference type.
        /// </summary>
        public short iRefType
        {
            get { return ((short)this.eRefType); }
        }

        /// <summary>
        /// Invoice line Discount percent.
        /// </summary>
        public decimal cDiscountPercent
        {
            get
            {
                // Throws DivideByZeroException when cUnitPrice or iQty is zero. Example: price 90,
                // unit price 50, qty 2 gives (1 - 90/100) * 100 = 10.
                return ((1 - (cPrice / (cUnitPrice * iQty))) * 100);
            }
        }

        /// <summary>
        /// Flag if extra.
        /// </summary>
        public bool bIsExtra
        {
            get
            {
                switch (this.eRefType)
                {
                    case eRefType_t.ePOS:
                    case eRefType_t.eExtraRoom:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Reduce Returns Reservation Key.
        /// </summary>
        public string sReductiuonKey
        {
            get
            {
                // Lines with equal item, key, currency, unit price, VAT and description share this
                // key; qty, price and discounts are not part of it, so such lines can be merged. A
                // null sDesc becomes an empty segment.
                return $"{this.iResItemId}~{this.iItemInternalKey}~{this.iCurrency}~{this.cUnitPrice}~{this.cVat}~{this.sDesc}";
            }
        }

        /// <summary>
        /// Calculated Price.
        /// </summary>
        public decimal cCalaculatedPrice
        {
            get
            {
                // The flat discount comes off before the percent discount. Example: qty 2, unit
                // 50, discount 10, cResDiscount 10 gives 100 - 10 - 9 = 81.
                return (this.iQty * this.cUnitPrice)
                            - this.cDiscount
                            - (((this.iQty * this.cUnitPrice) - this.cDiscount) * this.cResDiscount / 100);
            }
        }

        /// <summary>
        /// Calculated Unit Price.
        /// </summary>
        public decimal cCalaculatedUnitPrice
        {
            get
            {
                // Reverses cCalaculatedPrice: 81 / 0.9 + 10 = 100, / 2 = 50. Throws when iQty is
                // zero or cResDiscount is 100.
                return (this.cPrice / (1 - this.cResDiscount / 100) + this.cDiscount) / this.iQty;
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Throws NullReferenceException when sDesc is null; iRefId2, cResDiscount and the
            // payment fields are not printed.
            return "" +
                " iResItemId:" + this.iResItemId.ToString() +
                " cPrice:" + this.cPrice.ToString() +
                " bIsReservationLine:" + this.bIsReservationLine.ToString() +
                " iLineId:" + this.iLineId.ToString() +
                " bInclude:" + this.bInclude.ToString() +
                " sDesc:" + this.sDesc.ToString() +
                " eTaxDealType:" + this.eTaxDealType.ToString() +
                " eTaxBaseDocType:" + this.eTaxBaseDocType.ToString() +
                " iBaseDocId:" + this.iBaseDocId.ToString() +
                " iRefType:" + ((int)this.eRefType).ToString() +
                " iRefId:" + this.iRefId.ToString() +
                " iRefRoomId:" + this.iRefRoomId.ToString() +
                " iItemInternalKey:" + this.iItemInternalKey.ToString() +
                " iQty:" + this.iQty.ToString() +
                " cUnitPrice:" + this.cUnitPrice.ToString() +
                " cVat:" + this.cVat.ToString() +
                " cDiscount:" + this.cDiscount.ToString() +
                " iCurrency:" + this.iCurrency.ToString() +
                " cExchangeRate:" + this.cExchangeRate.ToString() +
                "";
        }

        /// <summary>
        /// Dup InvoiceLine.
        /// </summary>
        /// <param name="ToCopy"></param>
        public CInvoiceLine(CInvoiceLine ToCopy)
        {
            // Field-by-field copy; a field added to the class must be added here too or copies
            // keep its default.
            this.bInclude = ToCopy.bInclude;
            this.bIsReservationLine = ToCopy.bIsReservationLine;
            this.bLineNoVat = ToCopy.bLineNoVat;
            this.bMonthlyPayment = ToCopy.bMonthlyPayment;
            this.cDiscount = ToCopy.cDiscount;
            this.cExchangeRate = ToCopy.cExchangeRate;
            this.cPrice = ToCopy.cPrice;
            this.cResDiscount = ToCopy.cResDiscount;
            this.cUnitPrice = ToCopy.cUnitPrice;
            this.cVat = ToCopy.cVat;
            this.eRefType = ToCopy.eRefType;
            this.eTaxBaseDocType = ToCopy.eTaxBaseDocType;
            this.eTaxDealType = ToCopy.eTaxDealType;
            this.iBaseDocId = ToCopy.iBaseDocId;
            this.iCurrency = ToCopy.iCurrency;
            this.iItemInternalKey = ToCopy.iItemInternalKey;
            this.iLineId = ToCopy.iLineId;
            this.iPaymentIndex = ToCopy.iPaymentIndex;
            this.iPriceLevel = ToCopy.iPriceLevel;
            this.iQty = ToCopy.iQty;
            this.iRefId = ToCopy.iRefId;
            this.iRefId2 = ToCopy.iRefId2;
            this.iRefRoomId = ToCopy.iRefRoomId;
            this.iResItemId = ToCopy.iResItemId;
            // The string is shared by reference, which is harmless because strings are immutable.
            this.sDesc = ToCopy.sDesc;
        }
    }
}
