/*
 * Sends an email through the InforUMobile mail service. The inherited sender, reply-to, subject
 * and recipient values, plus its own Body, are mapped into an InforUData request. On failure it
 * stores the service's status description and id in Error and returns false.
 */
using System.Collections.Generic;

namespace GalvaRix
{
    public class InforUEmail : CellActEmail
    {
        public string Body { get; set; }

        /// <summary>
        /// Only the first entry of Recipients is reported here.
        /// </summary>
        public override string RecipientMail { get { return Recipients[0]; } }
        public List<TorteLin.External.Services.InforUMobile.Contact> RecipientMails
        {
            get
            {
                // A new contact list is built on every read, one contact per recipient in
                // Recipients order, with only Email set.
                List<TorteLin.External.Services.InforUMobile.Contact> items = new List<TorteLin.External.Services.InforUMobile.Contact>();
                foreach (string rcp in Recipients)
                {
                    items.Add(new TorteLin.External.Services.InforUMobile.Contact { Email = rcp });
                }
                return items;
            }
        }

        public override bool Send()
        {
            // CampaignName is the same fixed text for every send. The other fields are copied at
            // the moment Send is called.
            TorteLin.External.Services.InforUMobile.InforUData data = new TorteLin.External.Services.InforUMobile.InforUData
            {
                CampaignName = "Campaign Name",
                FromAddress = SenderMail,
                FromName = SenderName,
                ReplyAddress = ReplyTo,
                Subject = Subject,
                IncludeContacts = RecipientMails,
                Body = this.Body
            };
            TorteLin.External.Services.InforUMobile.InforUMail mail = new TorteLin.External.Services.InforUMobile.InforUMail
            {
                Data = data
            };
            bool isMailSend = mail.Send();
            // Error is written only when sending fails. A successful send leaves any earlier Error
            // text in place.
            if (!isMailSend) this.Error = $"{mail.Result.StatusDescription}, {mail.Result.StatusId}";
            return isMailSend;
        }
    }
}
