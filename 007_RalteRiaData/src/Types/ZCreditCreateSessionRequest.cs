using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalteRia.Data.Types
{
    /// <summary>
    /// Request for a hosted payment session. Key, SuccessUrl, CallbackUrl and CartItems are always
    /// serialized; the other properties are dropped from the JSON when null.
    /// </summary>
    public class ZCreditCreateSessionRequest
    {
        public string Key { get; set; }  // string – Key will be supplied to you by zcredit to enable you to create a session.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Local { get; set; }  // string, must be either ‘He’ or ‘En’ – Language used in this session.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string UniqueId { get; set; }  // string(50), Unique reference identifier, can be computed internally on ZCREDIT side in incorp with other values
        public string SuccessUrl { get; set; }  // string – If the session is successful the user will be returned to this url.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CancelUrl { get; set; }  // string – If the session is cancel by user the user will be returned to this url.
        /// <summary>
        /// The gateway calls this url when the customer leaves before reaching the success or
        /// cancel page, so it is the only notice of such pending payments.
        /// </summary>
        public string CallbackUrl { get; set; }  // string – In case the customer aborts the flow before reaching success or cancel page we will call the callback url to inform on pending transactions.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PaymentType { get; set; }  // string – "Regular" or "Token" – will the session do clearing or use token to authorize.
        /// <summary>
        /// This is a string flag, so it must be the text "true" or "false", not a bool.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CreateInvoice { get; set; }  // string – “true” or “false” – will create an invoice based on the cart.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AdditionalText { get; set; }  // string – Text that will be displayed on the payment page.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ShowCart { get; set; }  // string – “true” or “false” – will display a cart based on the cart items.
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ThemeColor { get; set; }  // string – Hexadecimal value for a specific color for the payment page.
        /// <summary>
        /// Leaving this null omits the installments block entirely.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ZCreditInstallmentsRequest Installments { get; set; }  // object:
                                                                      //   Type – “payments” or “charge” – represents the type of the buyer, if he is a payment buyer or credit buyer
                                                                      //   MinQuantity – number – minimum installments
                                                                      //   MaxQuantity
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ZCreditCustomerRequest Customer { get; set; }  // object containing the client information for the cart:
                                                              //   Email – string - email of customer
                                                              //   Name - string – full name of customer
                                                              //   PhoneNumber – string - phone number of customer
                                                              //   Customer attributes – object
                                                              //       Holder id – string(9) - Id number of the customer
                                                              //       Name – string -  full name of the customer
                                                              //       PhoneNumber – string – phone number of the customer
                                                              //       Email - string - email of customer

        public List<ZCreditCartItemsRequest> CartItems { get; set; }  // array - items in cart.Each item is an object containing – 
                                                                      //   Amount – number - Price
                                                                      //   Currency – string (“ILS”,”EUR”,”USD”,”GBP”,”AUD”,”CAD”,”JPY”,”CHF”) Currency of the item
                                                                      //   Name – string - Name of the item
                                                                      //   Description – string - description of the item
                                                                      //   Quantity – number – quantity of the item
                                                                      //   Image – string(uri) - URL of an image that represent item
    }
}
