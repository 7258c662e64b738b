/*
 * Builds a SOAP request that adds a transaction, posts it through the base class and turns the
 * reply into a result object. Body fills a fixed envelope with the transaction fields and splices
 * in the item list, which CatItems and CatItem render through their own ToString overrides. Post
 * takes the response text from the base Post and deserializes it with AddTransactionEnvelope as
 * the root type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using EldeTro;

namespace TorteLin.External.Services.MultiPass
{
    public class AddTransaction : MultiPassBase
    {
        public String TranType { get; set; }
        public double TranValue { get; set; }
        public double TranSum { get; set; }

        public CatItems CatItems { get; set; }

        public double BudgetSum { get; set; }

        public String PosTranId { get; set; }
        public String PosDateTime { get; set; }

        public int LoadId { get; set; }

        public int RecordsNumToShow { get; set; }

        public int CompanyID { get; set; }
        public int ClientID { get; set; }
        public int EmployeeGroupID { get; set; }
        public Boolean IsActivated { get; set; }
        /// <summary>
        /// SecurityElement.Escape is applied only to the user name, password and card code, so
        /// characters such as &amp; or &lt; in them become entities. Numeric fields go in through
        /// their default string conversion. CardId, IsMaster, MasterAmount and TransactionId are
        /// fixed literals. CatItems must be set before Body is read, because placeholder {10} calls
        /// its ToString.
        /// </summary>
        protected override string Body
        {
            get
            {
                // {0} is _Url, so the SOAP action is the base URL followed by /AddTransaction.
                return String.Format(@"<s:Envelope xmlns:s=""http://schemas.xmlsoap.org/soap/envelope/"">
                        <s:Header>
                            <Action xmlns=""http://schemas.microsoft.com/ws/2005/05/addressing/none"">{0}/AddTransaction</Action>
                        </s:Header>
                        <s:Body>
                            <AddTransaction xmlns:i=""http://www.w3.org/2001/XMLSchema-instance"" xmlns=""https://wsSec1.mltp.co.il/GenericTransactionsService.asmx"">
                                <tranInfo>
                                    <OrganizationID>{1}</OrganizationID>
                                    <OrganizationUserName>{2}</OrganizationUserName>
                                    <OrganizationPassword>{3}</OrganizationPassword>
                                    <CardId>0</CardId>
                                    <CardCode>{4}</CardCode>
                                    <PosId>{5}</PosId>
                                    <PinNumber>{6}</PinNumber>
                                    <TranType>{7}</TranType>
                                    <IsMaster>N</IsMaster>
                                    <MasterAmount>0</MasterAmount>
                                    <TranValue>{8}</TranValue>
                                    <TranSum>{9}</TranSum>
                                    {10}
                                    <TransactionId>0</TransactionId>
                                    <PosDateTime>{11}</PosDateTime>
                                </tranInfo>
                            </AddTransaction>
                        </s:Body>
                    </s:Envelope>", _Url, OrganizationID, System.Security.SecurityElement.Escape(Convert.ToString(OrganizationUserName)), System.Security.SecurityElement.Escape(Convert.ToString(OrganizationPassword)), System.Security.SecurityElement.Escape(Convert.ToString(CardCode)), PosId, PinNumber, TranType, TranValue, TranSum, CatItems.ToString(), PosDateTime);
            }
        }

        /// <summary>
        /// Walks Envelope, then Body, then AddTransactionResponse, then AddTransactionResult. The
        /// as cast yields null if the deserializer returns another type, and that case also ends in
        /// the fallback result with ResultId -1.
        /// </summary>
        public AddTransactionResult Post()
        {
            String ResponseText = base.Post();
            var XmlResult = new EzSerializer<AddTransactionEnvelope>();
            AddTransactionEnvelope Result = XmlResult.Deserialize(ResponseText) as AddTransactionEnvelope;
            // A SOAP fault has no AddTransactionResult; it comes back as a failed result, not as null.
            return Result?.Body?.AddTransactionResponse?.AddTransactionResult ?? new AddTransactionResult { ResultId = -1, ErrorMessage = "No AddTransaction result" };
        }
    }


    public class CatItems
    {
        public List<CatItem> Items { get; set; }

        /// <summary>
        /// Concatenates the PosItem fragments in list order inside one CatItemsList element. Two
        /// items give
        /// &lt;CatItemsList&gt;&lt;PosItem&gt;…&lt;/PosItem&gt;&lt;PosItem&gt;…&lt;/PosItem&gt;&lt;/CatItemsList&gt;.
        /// </summary>
        public override string ToString()
        {
            String Result = "<CatItemsList>";
            // A null Items list still yields a well-formed, empty <CatItemsList></CatItemsList>,
            // so Body gets a valid fragment.
            if (Items != null)
                foreach (CatItem Item in Items)
                {
                    Result += Item.ToString();
                }
            Result += "</CatItemsList>";
            return Result;
        }
    }

    public class CatItem
    {
        public int PosItemID { get; set; }
        public int DisplayIndex { get; set; }
        public double Amount { get; set; }
        public double Price { get; set; }
        public double PriceSum { get; set; }
        public String CatalogItemCode { get; set; }
        public String Name { get; set; }
        public int CatalogItemId { get; set; }

        /// <summary>
        /// Renders one PosItem element. Only CatalogItemCode and Name are escaped, so a name of
        /// A&amp;B is written as A&amp;amp;B. IsActive is always written as true.
        /// </summary>
        public override string ToString()
        {
            return String.Format(@"<PosItem>
                    <PosItemID>{0}</PosItemID>
                    <DisplayIndex>{1}</DisplayIndex>
                    <CatalogItemCode>{2}</CatalogItemCode>
                    <Name>{3}</Name>
                    <Amount>{4}</Amount>
                    <Price>{5}</Price>
                    <PriceSum>{6}</PriceSum>
                    <IsActive>true</IsActive>
                    <CatalogItemId>{7}</CatalogItemId>
                </PosItem>", PosItemID, DisplayIndex, System.Security.SecurityElement.Escape(CatalogItemCode), System.Security.SecurityElement.Escape(Name), Amount, Price, PriceSum, CatalogItemId);
        }
    }

    /// <summary>
    /// The root name and the SOAP envelope namespace must both match the response for XmlSerializer
    /// to bind it. Only the Body child is mapped.
    /// </summary>
    [XmlRoot("Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class AddTransactionEnvelope
    {
        [XmlElement(ElementName = "Body")]
        public AddTransactionBody Body { get; set; }
    }
}
