using Newtonsoft.Json;

namespace RalteRia.Data.Types
{
    /// <summary>
    /// Search filter for past transactions. Dates use the yyyyMMdd format, for example 20240131.
    /// </summary>
    public class ZCreditTransactionsRequest
    {
        public string TerminalNumber { get; set; } // string (13) – Terminal to make the transaction. Required.
        public string Password { get; set; } // string (12) – Terminal password. Required.
        public string FromDate { get; set; } // string (8) – From date. Format needed: yyyyMMdd. Required.
        public string ToDate { get; set; } // string (8) – To date. Format needed: yyyyMMdd. Required.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FromTransactionSum { get; set; } // string (9) – From amount of payment. Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ToTransactionSum { get; set; } // string (9) – To amount of payment. Optional.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Card4Digits { get; set; } // string (4) – A filter by which the credit card must end. Optional.
        /// <summary>
        /// Being a bool, this is always sent, and false by default, so foreign cards are left out
        /// unless it is set.
        /// </summary>
        public bool IncludeJ5 { get; set; } // bool (false) – Bool value. If true, include foreign cards in search. Required.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SearchType { get; set; } // string (1) – 0 - By summary transactions, 1 - By voucher (default). Optional.
    }
}
