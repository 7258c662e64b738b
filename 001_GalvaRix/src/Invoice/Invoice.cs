/*
 * Builds the text of SMS messages that carry links to coupons, invoices, property owners and
 * service workers; each class is a SmsLink subclass supplying a client id, a Client dataset and
 * Text. Each Text loads a numbered message template in the client's language, replaces
 * @CLIENTNAME@ and, for coupons and invoices, @INVOICEID@ and @INVOICETYPE@. It then appends "<br
 * />" and a link from CSmsFriendlyLinkParams. Datasets are fetched on first access and cached per
 * instance, so the key properties must be set before ClientId, Client or Text is first read.
 * Message and InvoiceException are plain carrier types.
 */
using EldeTro;
using TorteLin.External.Services;
using System;
using System.Data;
using System.Net.Http;

namespace GalvaRix.Invoice
{
    public class Message
    {
        public string Msg { get; set; }
        public Int16 Icon { get; set; }
    }
    
    /// <summary>
    /// Adds no members; it exists only as a distinct exception type.
    /// </summary>
    public class InvoiceException : Exception
    {

    }

    public class CouponLink : SmsLink
    {
        DataSet _dsCoupon = null;
        /// <summary>
        /// Fetched once per instance; only its first row is used, for the guest client id and the
        /// coupon number.
        /// </summary>
        DataSet dsCoupon
        {
            get
            {
                if (_dsCoupon == null)
                {
                    _dsCoupon = Data.dsCouponLines(ItemId, iCouponInternalKey);
                }
                return _dsCoupon;
            }
        }
        public Int32 iCouponInternalKey { get; set; }
        public override int ClientId
        {
            get
            {
                // Reading this triggers the coupon query, so iCouponInternalKey must already be
                // set.
                return Convert.ToInt32(dsCoupon.Tables[0].Rows[0]["iGuestClientId"]);
            }
        }
        public override string Text
        {
            get
            {
                // Template 2002 is shared with InvoiceLink; here the type placeholder gets the
                // translated word "Coupon" and the id placeholder gets sCouponNo.
                string sMsg = Data.Msg(2002, ClientLang);
                // The client name is stored HTML-encoded, so "&amp;" is turned back into "&"
                // before it goes into the message text.
                sMsg = sMsg.Replace("@CLIENTNAME@", this.Client.Tables[0].Rows[0]["sFullName"].ToString().Replace("&amp;", "&"));
                sMsg = sMsg.Replace("@INVOICEID@", dsCoupon.Tables[0].Rows[0]["sCouponNo"].ToString());
                sMsg = sMsg.Replace("@INVOICETYPE@", Data.Translate("Coupon", this.ClientLang));

                CSmsFriendlyLinkParams cLink = new CSmsFriendlyLinkParams();
                string sLink = cLink.CouponUrl(ItemId, iCouponInternalKey);

                return sMsg + "<br />" + sLink;
            }
        }
        DataSet _Client = null;
        /// <summary>
        /// Depends on ClientId, so the first read runs the coupon query and then the client query.
        /// </summary>
        protected override DataSet Client
        {
            get
            {
                if (_Client == null)
                {
                    _Client = Data.dsClientDetails(ClientsItemId, ClientId);
                }
                return _Client;
            }
        }
    }

    public class InvoiceLink : SmsLink
    {
        DataSet _Invoice = null;
        public Int32 InvoiceInternalKey { get; set; }
        public override int ClientId
        {
            get
            {
                // Taken from the invoice header's first row, which also supplies the number and
                // type used in Text.
                return Convert.ToInt32(Invoice.Tables[0].Rows[0]["iClientId"]);
            }
        }
        DataSet Invoice
        {
            get
            {
                if (_Invoice == null)
                {
                    _Invoice = Data.dsInvoiceHeader(ItemId, InvoiceInternalKey);
                }
                return _Invoice;
            }
        }
        public override string Text
        {
            get
            {
                string sMsg = Data.Msg(2002, ClientLang);
                sMsg = sMsg.Replace("@CLIENTNAME@", this.Client.Tables[0].Rows[0]["sFullName"].ToString().Replace("&amp;","&"));
                // The invoice number goes through Int32 so it prints as a plain integer.
                sMsg = sMsg.Replace("@INVOICEID@", Convert.ToInt32(Invoice.Tables[0].Rows[0]["iInvoiceId"]).ToString());
                // The type placeholder is the enum member name, translated; for example, type
                // Invoice looks up the key "Invoice".
                sMsg = sMsg.Replace("@INVOICETYPE@", Data.Translate( ((EldeTro.eInvoiceType_t)Convert.ToInt32 (Invoice.Tables[0].Rows[0]["iInvoiceType"])).ToString() ,this.ClientLang));

                CSmsFriendlyLinkParams cLink = new CSmsFriendlyLinkParams();
                string sLink = cLink.InvoiceUrl(ItemId, InvoiceInternalKey);

                return sMsg + "<br />" + sLink;
            }
        }
        DataSet _Client = null;
        protected override DataSet Client { 
            get
            {
                if (_Client == null)
                {
                    _Client = Data.dsClientDetails(ClientsItemId, ClientId);
                }
                return _Client;
            }
        }
    }

    public class PropOwnerLink : SmsLink
    {
        public Int32 iPropertyOwnerId { get; set; }
        public override int ClientId
        {
            get
            {
                // The owner id is used directly as the client id, with no lookup.
                return iPropertyOwnerId;
            }
        }
        public override string Text
        {
            get
            {
                // Template 2068 fills only @CLIENTNAME@; no invoice placeholders are replaced.
                string sMsg = Data.Msg(2068, ClientLang);
                sMsg = sMsg.Replace("@CLIENTNAME@", this.Client.Tables[0].Rows[0]["sFullName"].ToString().Replace("&amp;","&"));

                CSmsFriendlyLinkParams cLink = new CSmsFriendlyLinkParams();
                string sLink = cLink.PropOwner(ItemId, iPropertyOwnerId);

                return sMsg + "<br />" + sLink;
            }
        }
        DataSet _Client = null;
        protected override DataSet Client
        {
            get
            {
                if (_Client == null)
                {
                    _Client = Data.dsClientDetails(ClientsItemId, ClientId);
                }
                return _Client;
            }
        }
    }

    public class ServiceWorkerLink : SmsLink
    {
        public Int32 iWorkerId { get; set; }
        public override int ClientId
        {
            get
            {
                // Always 0; Client looks the worker up by iWorkerId instead of by client id.
                return 0;
            }
        }
        public override string Text
        {
            get
            {
                string sMsg = Data.Msg(2070, ClientLang);
                // Reads sName from the worker record, not sFullName as the other link types do.
                sMsg = sMsg.Replace("@CLIENTNAME@", this.Client.Tables[0].Rows[0]["sName"].ToString().Replace("&amp;", "&"));

                CSmsFriendlyLinkParams cLink = new CSmsFriendlyLinkParams();
                string sLink = cLink.ServiceWorker(ItemId, iWorkerId);

                return sMsg + "<br />" + sLink;
            }
        }
        DataSet _Client = null;
        protected override DataSet Client
        {
            get
            {
                if (_Client == null)
                {
                    // The worker id is cast to Int16 for this lookup, so it must fit that range.
                    _Client = Data.dsServiceWorkers(ClientsItemId, (Int16)iWorkerId);
                }
                return _Client;
            }
        }
    }
}
