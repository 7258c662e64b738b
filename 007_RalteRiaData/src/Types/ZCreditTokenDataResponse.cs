/*
 * Z-Credit token data reply. All fields, HasError included, are kept as strings.
 */
namespace RalteRia.Data.Types
{
    public class ZCreditTokenDataResponse
    {
        public string HasError { get; set; } // string - True or False
        public string ReturnCode { get; set; }
        public string ReturnMessage { get; set; }
        public string CardNumber { get; set; }
        public string ExpDate_MMYY { get; set; }
        public string HolderID { get; set; }

        /// <summary>
        /// Builds one line that lists every field, CardNumber and HolderID included, exactly as
        /// they were received.
        /// </summary>
        public override string ToString()
        {
            return $"HasError: {HasError}, ReturnCode: {ReturnCode}, ReturnMessage: {ReturnMessage}, CardNumber: {CardNumber}, ExpDate_MMYY: {ExpDate_MMYY}, HolderID: {HolderID}";
        }
    }
}
