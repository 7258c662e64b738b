// Stand-in for Microsoft.Office.Interop.Outlook (the Outlook COM interop, not served on NuGet and with no
// Outlook on Linux): only the members CalvoNix.COutlookMail calls. The "MAPI profile" is a folder on disk
// (appSettings "OutlookStoreDir", default <ApplicationData>/Outlook); a sent mail is written as an .eml
// file into the folder given by SaveSentMessageFolder (default: the Sent Mail folder).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Mail;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }
    public enum OlDefaultFolders { olFolderOutbox = 4, olFolderSentMail = 5 }
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2 }
    public enum OlAttachmentType { olByValue = 1 }

    public class Application
    {
        public _NameSpace GetNamespace(string Type) { return new _NameSpace(); }
        /// <summary>
        /// Any item type gives a mail item here; Outlook creates the type asked for.
        /// </summary>
        public object CreateItem(OlItemType ItemType) { return new _MailItem(); }
    }

    public class _NameSpace
    {
        public static string sStoreDir = ConfigurationManager.AppSettings["OutlookStoreDir"]
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Outlook");
        /// <summary>
        /// Logon ignores its arguments and only creates the store folder; Outlook signs in to a
        /// profile.
        /// </summary>
        public void Logon(object Profile, object Password, object ShowDialog, object NewSession) { Directory.CreateDirectory(sStoreDir); }
        public void Logoff() { }
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return new MAPIFolder(Path.Combine(sStoreDir, FolderType == OlDefaultFolders.olFolderSentMail ? "Sent Mail" : "Outbox"));
        }
    }

    public class MAPIFolder
    {
        public readonly string FolderPath;
        public MAPIFolder(string sPath) { FolderPath = sPath; }
    }

    public class Recipient
    {
        public string Address;
        public int Type = (int)OlMailRecipientType.olTo;
        public bool Resolve()
        {
            // Resolve only checks that the text parses as a mail address; Outlook searches its
            // address books.
            try { new MailAddress(Address); return true; }
            catch { return false; }
        }
    }

    public class Recipients : List<Recipient>
    {
        public Recipient Add(string Name) { var r = new Recipient { Address = Name }; base.Add(r); return r; }
    }

    public class Attachments : List<string>
    {
        public object Add(object Source, object Type, object Position, object DisplayName) { base.Add((string)Source); return Source; }
    }

    public class _MailItem
    {
        public Recipients Recipients = new Recipients();
        public Attachments Attachments = new Attachments();
        public string Subject = "";
        public string HTMLBody = "";
        public OlBodyFormat BodyFormat;
        public MAPIFolder SaveSentMessageFolder;

        /// <summary>Writes the mail as an .eml file into SaveSentMessageFolder (else the Sent Mail folder).</summary>
        public void Send()
        {
            // Nothing is sent: the mail becomes an .eml file in a folder, from the local user at
            // localhost, unlike Outlook, which sends through the account.
            var mail = new MailMessage { From = new MailAddress(Environment.UserName + "@localhost"), Subject = Subject, Body = HTMLBody, IsBodyHtml = BodyFormat == OlBodyFormat.olFormatHTML };
            foreach (var r in Recipients)
            {
                var a = new MailAddress(r.Address);
                if (r.Type == (int)OlMailRecipientType.olCC) mail.CC.Add(a);
                else if (r.Type == (int)OlMailRecipientType.olBCC) mail.Bcc.Add(a);
                else mail.To.Add(a);
            }
            foreach (var f in Attachments) mail.Attachments.Add(new Attachment(f));
            string sDir = (SaveSentMessageFolder ?? new _NameSpace().GetDefaultFolder(OlDefaultFolders.olFolderSentMail)).FolderPath;
            Directory.CreateDirectory(sDir);
            using (mail)
            using (var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = sDir })
            {
                smtp.Send(mail);
            }
        }
    }
}
