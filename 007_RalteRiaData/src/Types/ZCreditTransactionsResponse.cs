using System.Collections.Generic;

namespace RalteRia.Data.Types
{
    /// <summary>
    /// Reply to a transaction search. ReturnCode is an int here, unlike the string in the commit
    /// reply.
    /// </summary>
    public class ZCreditTransactionsResponse
    {
        public bool HasError { get; set; } // Whether the call was completed successfully.
        public int ReturnCode { get; set; } // Operation complete code. Please read the List of Error Codes available below.
        public string ReturnMessage { get; set; } // Operation error message, if any.
        public List<ZCreditTransaction> Transactions { get; set; }
    }
}
