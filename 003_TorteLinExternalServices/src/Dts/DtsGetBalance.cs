using System.Collections.Generic;

namespace TorteLin.External.Services.Dts
{
    /// <summary>
    /// Shape of the GetBalance reply. It is parsed from the JSON text carried inside the XML string
    /// element of the service response.
    /// </summary>
    public class DtsGetBalanceResult
    {
        public Result Result { get; set; }
        public Customer Customer { get; set; }
        public string DtsConfirmationNumber { get; set; }
        public string ConfirmationOrganizationId { get; set; }
        public List<Item> Items { get; set; }
    }

    /// <summary>
    /// Status block shared by the GetBalance, UseBenefits and Cancel replies. Success or failure is
    /// read from ResultCode and the message fields.
    /// </summary>
    public class Result
    {
        //"ResultMessage": "Success",
        //"ResultFriendlyMessage": "",
        //"ResultCode": "Z000",

        public string ResultCode { get; set; }
        public string ResultMessage { get; set; }
        public string ResultFriendlyMessage { get; set; }

        public string Coupon { get; set; }


        //(Request account has not been provisioned; Confirmation number is required for benefit usage;  (No benefits applicable found).;)

    }
}
