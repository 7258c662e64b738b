/*
 * Builds and sends a SOAP DeleteTransaction request and reads its reply. Body, overriding
 * MultiPassBase, fills the envelope from the inherited organization fields, PosId, TransactionId
 * and the current local time; every other tranInfo element is a fixed zero, false or empty value.
 * Post calls the base Post and deserializes what it returns into the envelope classes below. It
 * then walks Envelope, Body, response and result, and returns the result or null. The envelope
 * classes map only the path down to the result element.
 */
using System;
using EldeTro;
using System.Xml.Serialization;

namespace TorteLin.External.Services.MultiPass
{
    public class DeleteTransaction : MultiPassBase
    {
        public int TransactionId { get; set; }

        protected override string Body
        {
            get
            {//DeleteTransaction
                // Values are placed into the XML as plain text. The Action header takes _Url, and
                // PosDateTime is the local clock formatted to the second with no time zone offset.
                return String.Format(@"<s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">
                    <s:Header>
                        <Action xmlns=""http://schemas.microsoft.com/ws/2005/05/addressing/none"">{0}</Action>
                    </s:Header>
                    <s:Body>
                        <DeleteTransaction xmlns:i=""http://www.w3.org/2001/XMLSchema-instance"" xmlns=""https://wsSec1.mltp.co.il/GenericTransactionsService.asmx"">
                            <tranInfo>
                                <OrganizationID>{1}</OrganizationID>
                                <OrganizationUserName>{2}</OrganizationUserName>
                                <OrganizationPassword>{3}</OrganizationPassword>
                                <CardId>0</CardId>
                                <PosId>{4}</PosId>
                                <PinNumber>0</PinNumber>
                                <TranValue>0</TranValue>
                                <TranSum>0</TranSum>
                                <CatItemsList />
                                <ItemAmount>0</ItemAmount>
                                <PersonalId>0</PersonalId>
                                <BudgetSum>0</BudgetSum>
                                <TransactionId>{5}</TransactionId>
                                <PosDateTime>{6}</PosDateTime>
                                <PointsList />
                                <LoadId>0</LoadId>
                                <RecordsNumToShow>0</RecordsNumToShow>
                                <BenefitGroupLoadList />
                                <InitializationItems />
                                <CompanyID>0</CompanyID>
                                <ClientID>0</ClientID>
                                <EmployeeGroupID>0</EmployeeGroupID>
                                <IsActivated>false</IsActivated>
                            </tranInfo>
                        </DeleteTransaction>
                </s:Body>
                </s:Envelope>", _Url, OrganizationID, OrganizationUserName, OrganizationPassword, PosId, TransactionId, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            }

        }

        public DeleteTransactionResult Post()
        {
            var response = base.Post();

            EzSerializer<DeleteTransactionEnvelope> serializer = new EzSerializer<DeleteTransactionEnvelope>();
            // The as-cast yields null when the deserializer returns anything other than a
            // DeleteTransactionEnvelope.
            var obj = serializer.Deserialize(response) as DeleteTransactionEnvelope;

            // Null-conditional access returns null if any level is missing, so callers must handle
            // a null result as well as a ResultId.
            return obj?.Body?.AddTransactionResponse?.DeleteTransactionResult;
        }
    }

    /// <summary>
    /// Root element Envelope in the SOAP envelope namespace, matching the namespace of the request
    /// envelope.
    /// </summary>
    [XmlRoot("Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class DeleteTransactionEnvelope
    {
        [XmlElement(ElementName = "Body")]
        public DeleteTransactionBody Body { get; set; }
    }

    public class DeleteTransactionBody
    {
        /// <summary>
        /// The property name is AddTransactionResponse, but the element it binds is
        /// DeleteTransactionResponse in the service namespace.
        /// </summary>
        [XmlElement(ElementName = "DeleteTransactionResponse", Namespace = "https://wsSec1.mltp.co.il/GenericTransactionsService.asmx")]
        public DeleteTransactionResponse AddTransactionResponse { get; set; }
    }

    public class DeleteTransactionResponse
    {
        [XmlElement(ElementName = "DeleteTransactionResult")]
        public DeleteTransactionResult DeleteTransactionResult { get; set; }
    }

    /// <summary>
    /// Same fields as AddTransactionResult except for the transaction id, which a delete reply does
    /// not map.
    /// </summary>
    public class DeleteTransactionResult
    {
        public int ResultId { get; set; }
        public string ErrorMessage { get; set; }
        public string ResultMessage { get; set; }
    }
}
