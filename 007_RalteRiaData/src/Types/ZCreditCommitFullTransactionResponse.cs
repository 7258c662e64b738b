namespace RalteRia.Data.Types
{
    /// <summary>
    /// Reply to a full transaction commit. HasError is a real bool here, while the token and
    /// session replies carry it as a string.
    /// </summary>
    public class ZCreditCommitFullTransactionResponse
    {
        public bool HasError { get; set; } // Whether the call was completed successfully.
        public string ReturnCode { get; set; } // Operation complete code. Please read the List of Error Codes available below.
        public string ReturnMessage { get; set; } // Operation error message, if any.
        public string CardNumber { get; set; } // Credit card number, truncated.
        public string ExpDate_MMYY { get; set; } // Credit card expiration date.
        public string CardName { get; set; } // Credit card name.
        public string CardIssuerCode { get; set; } // Credit card issuer code. For list of issuers please turn to the CardIssuerCode table below.
        public string CardFinancerCode { get; set; } // Credit card financer code. For list of financers please turn to the CardFinancerCode table below.
        public string CardBrandCode { get; set; } // Credit card brand code. For list of brands code please turn to the CardBrandCode table below.
        /// <summary>
        /// Keep this value, since later operations on the same transaction refer to it.
        /// </summary>
        public string ReferenceNumber { get; set; } // Transaction identifier in our database. Used to execute additional transattions (such as cancel, refund).
        public string VoucherNumber { get; set; } // Complete operation voucher identifier number. Mainly used to update accounting software.
        public string ApprovalNumber { get; set; } // Aproval number issued by the credit card brand company, as approval of this transaction.
        public string IsTelApprovalNeeded { get; set; } // Needed to ask for confirmation to execute a call through telephone for this transaction? If value is true you should ask the confirmation code and use it in the required fields.
        /// <summary>
        /// The token stands in for the card number in later transactions and does not carry the
        /// CVV.
        /// </summary>
        public string Token { get; set; } // Token for the following transactions, does not include the CVV number.
        public string ClientReciept { get; set; } // HTML document containing the client reciept.To get text or image version, use the following calls - GetVoucherHTMLText, CaptureHTMLScreenWithGD.
        public string SellerReciept { get; set; } // HTML document containing the seller reciept. To get text or image version, use the following calls - GetVoucherHTMLText, CaptureHTMLScreenWithGD.

        /// <summary>
        /// The output includes Token, CardNumber and both receipts, so anything that logs this
        /// string writes those values too.
        /// </summary>
        public override string ToString()
        {
            return $"HasError: {HasError}, ReturnCode: {ReturnCode}, ReturnMessage: {ReturnMessage}, CardNumber: {CardNumber}, ExpDate_MMYY: {ExpDate_MMYY}, CardName: {CardName}, CardIssuerCode: {CardIssuerCode}, CardFinancerCode: {CardFinancerCode}, CardBrandCode: {CardBrandCode}, ReferenceNumber: {ReferenceNumber}, VoucherNumber: {VoucherNumber}, VoucherNumber: {VoucherNumber}, ApprovalNumber: {ApprovalNumber}, IsTelApprovalNeeded: {IsTelApprovalNeeded}, Token: {Token}, ClientReciept: {ClientReciept}, SellerReciept: {SellerReciept}";
        }
    }
}
