/*
 * XML serializer mapping for an AddTransaction reply. Body holds AddTransactionResponse in the
 * service namespace, which holds AddTransactionResult with the result id, the error and result
 * messages, and the new transaction id.
 */
using System.Xml.Serialization;

namespace TorteLin.External.Services.MultiPass
{
    public class AddTransactionBody
    {
        [XmlElement(ElementName = "AddTransactionResponse", Namespace = "https://wsSec1.mltp.co.il/GenericTransactionsService.asmx")]
        public AddTransactionResponse AddTransactionResponse { get; set; }
    }

    public class AddTransactionResponse
    {
        [XmlElement(ElementName = "AddTransactionResult")]
        public AddTransactionResult AddTransactionResult { get; set; }
    }

    public class AddTransactionResult
    {
        public int ResultId { get; set; }
        public string ErrorMessage { get; set; }
        public string ResultMessage { get; set; }
        public int MltpTransactionId { get; set; }
    }
}
