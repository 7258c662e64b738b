/*
 * Builds a SOAP GetBudget request for a card and its PIN, sends it through the base class's Post,
 * and maps the XML reply onto a small object graph. The Body property fills an envelope template
 * from inherited settings. Post deserializes the reply along Envelope, Body, GetBudgetResponse and
 * GetBudgetResult. BenefitInfo and Point hold the nested benefit and points lists of that result.
 */
using EldeTro;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TorteLin.External.Services.MultiPass
{
    public class GetBudget : MultiPassBase
    {
        protected override string Body
        {
            get
            {//GetBudget
                // The free-text values (user name, password, card code) go through
                // SecurityElement.Escape, so characters such as & or < cannot break the XML. _Url
                // is the prefix of the Action header, as in "{0}/GetBudget". CardId and IsMaster
                // are always sent as 0 and N.
                return String.Format(@"
                        <s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">
                        <s:Header>
                            <Action xmlns=""http://schemas.microsoft.com/ws/2005/05/addressing/none"">{0}/GetBudget</Action>
                        </s:Header>
                        <s:Body>
                            <GetBudget xmlns:i=""http://www.w3.org/2001/XMLSchema-instance"" xmlns=""https://wsSec1.mltp.co.il/GenericTransactionsService.asmx"">
                                <tranInfo>
                                    <OrganizationID>{1}</OrganizationID>
                                    <OrganizationUserName>{2}</OrganizationUserName>
                                    <OrganizationPassword>{3}</OrganizationPassword>
                                    <PosId>{4}</PosId>
                                    <CardCode>{5}</CardCode>
                                    <PinNumber>{6}</PinNumber>
                                    <CardId>0</CardId>
                                    <IsMaster>N</IsMaster>
                                </tranInfo>
                            </GetBudget>
                        </s:Body>
                    </s:Envelope>", _Url, OrganizationID, System.Security.SecurityElement.Escape(OrganizationUserName), System.Security.SecurityElement.Escape(OrganizationPassword), PosId, System.Security.SecurityElement.Escape(CardCode), PinNumber);
            }
        }

        /// <summary>
        /// Hides the base Post instead of overriding it. The base call returns the raw response,
        /// which is then turned into a typed result.
        /// </summary>
        public GetBudgetResult Post()
        {
            var response = base.Post();

            EzSerializer<GetBudgetEnvelope> serializer = new EzSerializer<GetBudgetEnvelope>();
            // The as cast turns any other object type into null, so it falls through to the same
            // fallback result as a missing element.
            var obj = serializer.Deserialize(response) as GetBudgetEnvelope;

            // A SOAP fault has no GetBudgetResult; it comes back as a failed result, not as null.
            return obj?.Body?.GetBudgetResponse?.GetBudgetResult ?? new GetBudgetResult { ResultId = -1, ErrorMessage = "No GetBudget result" };
        }
    }

    /// <summary>
    /// The root and Body match the SOAP envelope namespace, while GetBudgetResponse below names the
    /// service namespace explicitly.
    /// </summary>
    [XmlRoot("Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class GetBudgetEnvelope
    {
        [XmlElement(ElementName = "Body")]
        public GetBudgetBody Body { get; set; }
    }

    public class GetBudgetBody
    {
        [XmlElement(ElementName = "GetBudgetResponse", Namespace = "https://wsSec1.mltp.co.il/GenericTransactionsService.asmx")]
        public GetBudgetResponse GetBudgetResponse { get; set; }
    }

    public class GetBudgetResponse
    {
        [XmlElement(ElementName = "GetBudgetResult")]
        public GetBudgetResult GetBudgetResult { get; set; }
    }

    public class GetBudgetResult
    {
        /// <summary>
        /// Post sets -1 here when the reply carries no GetBudgetResult.
        /// </summary>
        public int ResultId { get; set; }
        public string ResultMessage { get; set; }
        public string ErrorMessage { get; set; }
        public double UpdatedBugdet { get; set; }
        public int CompanyId { get; set; }
        public string EmployeeName { get; set; }
        public string ClientName { get; set; }
        public List<BenefitInfo> BenefitList { get; set; }
    }

    public class BenefitInfo
    {
        public string BenefitName { get; set; }
        public int Amount { get; set; }
        public List<string> CouponCodes { get; set; }
        public int BenefitID { get; set; }
        public bool ExpirationDateAvailable { get; set; }
        public string ExpirationDate { get; set; }
        public List<Point> PointsBudgetList { get; set; }
    }

    public class Point
    {
        public int Type { get; set; }
        public double Amount { get; set; }
    }
}
