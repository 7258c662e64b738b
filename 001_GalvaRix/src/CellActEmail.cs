/*
 * Sends one mail through a CellactCompact instance. Send copies the subject, sender, content path
 * and file name into it, along with the derived reply-to and recipient text, then calls SendMail
 * and stores the sender's Error only when sending fails.
 */
using TorteLin.External.Services.Cellact;
using System.Collections.Generic;

namespace GalvaRix
{
    public class CellActEmail
    {
        public string Subject { get; set; }

        public List<string> Recipients { get; set; }

        public string ContentPath { get; set; }

        public string SenderMail { get; set; }

        public string SenderName { get; set; }

        public string Error { get; set; }
        public string FileName { get; set; }

        public virtual bool Send()
        {
            var cellact = new CellactCompact
            {
                ContentPath = ContentPath,
                SenderMail = SenderMail,
                SenderName = SenderName,
                RecipientMail = RecipientMail,
                ReplyTo = ReplyTo,
                Subject = Subject,
                FileName = FileName
            };

            bool result = cellact.SendMail();
            // Error is not cleared on success, so it can still hold the message from an earlier
            // failure.
            if (!result)
                Error = cellact.Error;

            return result;
        }

        public virtual string ReplyTo { get { return SenderMail; } }

        public virtual string RecipientMail
        {
            get
            {
                string sRecipients = null;
                // Each recipient is wrapped as <string>x</string>, so a and b give
                // <string>a</string><string>b</string>; an empty list returns null.
                foreach (var recipient in Recipients)
                    sRecipients += string.Format("<string>{0}</string>", recipient);
                return sRecipients;
            }
        }
    }
}
