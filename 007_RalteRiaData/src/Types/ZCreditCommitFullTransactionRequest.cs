using Newtonsoft.Json;

namespace RalteRia.Data.Types
{
    /// <summary>
    /// Request body for committing a full card transaction. Properties marked with
    /// NullValueHandling.Ignore are left out of the JSON when null, so only set values reach the
    /// gateway; the unmarked ones are always written, even as null.
    /// </summary>
    public class ZCreditCommitFullTransactionRequest
    {
        public string TerminalNumber { get; set; } // string (13) – Terminal to make the transaction. Required.
        public string Password { get; set; } // string (12) – Terminal password. Required.
        /// <summary>
        /// Either Track2 or CardNumber with ExpDate_MMYY must be set; nothing in this class
        /// enforces that.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Track2 { get; set; } // string – Transaction track2. Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CardNumber { get; set; } // string (16) – Transaction credit number.Track2 or CardNumber should have value.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CVV { get; set; } // string – Transaction CVV. Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ExpDate_MMYY { get; set; } // string (4) – Transaction credit expiration date.Track2 or ExpDate_MMYY should have value.
        /// <summary>
        /// Amounts travel as strings, so formatting and culture are the caller's job.
        /// </summary>
        public string TransactionSum { get; set; } // string (8) – Transaction total amount. Required.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string NumberOfPayments { get; set; } // string (2) – Number of installments. Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FirstPaymentSum { get; set; } // string (8) – The first installment amount.If 0, FirstPaymentSum = TransactionSum / NumberOfPayments.Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string OtherPaymentsSum { get; set; } // string (8) – Each installment amount except the first.If 0, OtherPaymentsSum = min Amount / NumberOfPayments.NumberOfPayments must greater than 0.Optional
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TransactionType { get; set; } // string (1) – The type of the transaction. (1-normal, 8-authourize only, 9-authorize post with supplier) Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CurrencyType { get; set; } // string (1) – The currency code of the TransactionSum field. (1-ILS) Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CreditType { get; set; } // string (1) – The credit type. (2-Reg. Credit) Optional.
        /// <summary>
        /// Always serialized because it has no ignore attribute, so a null J is sent as null rather
        /// than omitted.
        /// </summary>
        public string J { get; set; } // string (1) – Is the transaction a foreign purchase.(0-Normal, 5-foreign) Required.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string IsCustomerPresent { get; set; } // string (4) – Whether is the customer present(Test,Real) Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AuthNum { get; set; } // string – Authorization number.Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string HolderID { get; set; } // string – Holder ID.Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ExtraData { get; set; } // string – Save extra data in the transaction record, this information will be send us as part of the transaction.Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerName { get; set; } // string – Customer's full name.Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerAddress { get; set; } // string – Customer's address.Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerEmail { get; set; } // string – Customer's email.Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PhoneNumber { get; set; } // string – Customer's phone.Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ItemDescription { get; set; } // string – Transaction description.Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ObeligoAction { get; set; } // string – Fimi field. Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string OriginalZCreditReferenceNumber { get; set; } // string – Fimi field. Optional.
        /// <summary>
        /// Reusing the same id lets the gateway treat a resend as a duplicate, so a retry should
        /// keep the id of the first attempt.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TransactionUniqueID { get; set; } // string – Unique id for this transaction. If send the same id again, our server will detect that the transaction was sent twice.
    }
}
