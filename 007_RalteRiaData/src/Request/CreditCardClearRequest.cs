/*
 * Card-clear request pairing a CreditClear entity with a transaction id string, a timeout string
 * and a language.
 */
using RalteRia.Data.Entity;

namespace RalteRia.Data.Request
{
    public class CreditCardClearRequest : BaseRequest
    {
        public string TimeoutMMSS { get; set; }
        public CreditClear Clear { get; set; }
        public string TransactionUniqueID { get; set; }
        public short Lang { get; set; }
    }
}
