using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace TorteLin.External.Services.Dts
{
    /// <summary>
    /// Matches the string element in the tempuri.org namespace that wraps every reply. XmlText puts
    /// the inner JSON into Value.
    /// </summary>
    [XmlRoot("string", Namespace = "http://tempuri.org/")]
    public class ResponseAsString
    {
        [XmlText]
        public string Value { get; set; }
    }


    /// <summary>
    /// Body of the UseBenefits call. Customer and the confirmation fields echo what GetBalance
    /// returned.
    /// </summary>
    public class DtsUseBenefitsRequest
    {
        public UseBenefitsRequest Request { get; set; }
        public Customer Customer { get; set; }
        public string DtsConfirmationNumber { get; set; }
        public string ConfirmationOrganizationId { get; set; }
        public List<UseBenefitsItemRequest> Items { get; set; }
    }

    public class UseBenefitsRequest
    {
        //  "Request": {
        //  "ForeignTerminal": "x", // our id globaly 
        //  "TerminalNumber": "x", // our id inside company
        //  "OriginalRequestId": "GetBalance Request internal Id",
        //},

        public string ForeignTerminal { get; set; }
        public string TerminalNumber { get; set; }
        public string OriginalRequestId { get; set; }
    }

    /// <summary>
    /// Quantity is a 16-bit integer here, while the GetBalance Item carries it as a string.
    /// </summary>
    public class UseBenefitsItemRequest
    {
        //  "OrganizationId": "123456789", - if the item from getbalance, we need to resend it
        //  "FullBarCode": [], - if the item from getbalance, we need to resend it
        //  "PosBarcode": "9862965", - the item id in the company
        //  "Quantity": 1,
        //  "Name": "x",

        public string OrganizationId { get; set; }
        public string FullBarCode { get; set; }
        public string PosBarcode { get; set; }
        public Int16 Quantity { get; set; }
        public string Name { get; set; }
    }

    public class UseBenefitsResult
    {
        public Result Result { get; set; }
        public Customer Customer { get; set; }
        public string DtsConfirmationNumber { get; set; }
        public string ConfirmationOrganizationId { get; set; }
        public List<UseBenefitsItemResult> Items { get; set; }
    }

    /// <summary>
    /// Reply items reuse the request item fields and add MemberId.
    /// </summary>
    public class UseBenefitsItemResult : UseBenefitsItemRequest
    {
        public string MemberId { get; set; }
    }

}
