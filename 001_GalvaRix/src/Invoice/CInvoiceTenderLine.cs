namespace GalvaRix.Invoice
{
    /// <summary>
    /// Brain Invoice Tender Line.
    /// </summary>
    public class CInvoiceTenderLine
    {
        /// <summary>
        /// Tender Id.
        /// </summary>
        public short iTenderId;

        /// <summary>
        /// Tender Ammount.
        /// </summary>
        public decimal cAmount;

        /// <summary>
        /// Tender Details Desciption.
        /// </summary>
        public string sDetails;

        /// <summary>
        /// Tender Currency Id.
        /// </summary>
        public short iCurrency;

        /// <summary>
        /// Tender Exchange Rate.
        /// </summary>
        public decimal cExchangeRate = 1;

        /// <summary>
        /// Tender Cleared By Emv flag.
        /// </summary>
        public bool ClearedByEmv;

        /// <summary>
        /// Tender Xml slip.
        /// </summary>
        public string sSlipXml = "";

        /// <summary>
        /// CInvoiceTenderLine Constructor method.
        /// </summary>
        public CInvoiceTenderLine() { }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // sDetails prints as empty when null, since it has no default;
            // ClearedByEmv and sSlipXml are not printed.
            return ""
                    + " iTenderId:" + this.iTenderId.ToString()
                    + " cAmount:" + this.cAmount.ToString()
                    + " sDetails:" + this.sDetails
                    + " iCurrency:" + this.iCurrency.ToString()
                    + " cExchangeRate:" + this.cExchangeRate.ToString()
                    + "";
        }

        /// <summary>
        /// Duplicates Tender.
        /// </summary>
        /// <param name="B"></param>
        public void Dup(CInvoiceTenderLine B)
        {
            // Overwrites every field of this instance with B's values; a field added to the class
            // must also be added here.
            this.cAmount = B.cAmount;
            this.cExchangeRate = B.cExchangeRate;
            this.ClearedByEmv = B.ClearedByEmv;
            this.iCurrency = B.iCurrency;
            this.iTenderId = B.iTenderId;
            this.sDetails = B.sDetails;
            this.sSlipXml = B.sSlipXml;
        }
    }
}
