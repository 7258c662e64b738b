/*
 * Sends an HTML mail through Outlook automation. The constructor creates the Outlook application,
 * logs on to the MAPI namespace and picks the Sent Mail folder. SendViaOutlook then adds To, CC
 * and BCC recipients, rewrites numbered inline image tags to file paths, attaches existing files,
 * sends and logs off. Progress is written through CLogger.LogErr along the way, and a failure ends
 * in a false return rather than an exception.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using System.Data.SqlClient;
using EldeTro;

namespace CalvoNix
{
    /// <summary>
    /// Each instance can send once. A send logs off and clears the Outlook fields, so a later call
    /// on the same instance fails inside its try and returns false.
    /// </summary>
    public class COutlookMail
    {
        Microsoft.Office.Interop.Outlook.Application oApp;
        Microsoft.Office.Interop.Outlook._NameSpace oNameSpace;
        Microsoft.Office.Interop.Outlook.MAPIFolder oOutboxFolder;

        public COutlookMail()
        {
            // Errors are swallowed here. If Outlook cannot be started, the fields stay null and
            // SendViaOutlook fails inside its try and returns false.
            try
            {
                oApp = new Microsoft.Office.Interop.Outlook.Application();
                oNameSpace = oApp.GetNamespace("MAPI");
                oNameSpace.Logon(null, null, true, true);
                // This folder is assigned to SaveSentMessageFolder below, so the sent copy is
                // stored in the default Sent Mail folder.
                oOutboxFolder = oNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
            }
            catch
            {
            }
        }

        public bool SendViaOutlook(string TOs, string CCs, string BCCs, string sMailSubject, string sMailBody, string sAttachPics, string sAttachFiles)
        {

            EldeTro.CLogger.LogErr(string.Format("Sending via outlook begin TOs: {0}, CCs: {1}, BCCs: {2}, sMailSubject: {3}, sAttachPics: {4}, sAttachFiles: {5}", TOs, CCs, BCCs, sMailSubject, sAttachPics, sAttachFiles));
            bool retVal = true;
            try
            {
                Microsoft.Office.Interop.Outlook._MailItem oMailItem =
                    (Microsoft.Office.Interop.Outlook._MailItem)oApp.CreateItem(OlItemType.olMailItem);

                string[] aAddress;
                Microsoft.Office.Interop.Outlook.Recipients oRecips = (Microsoft.Office.Interop.Outlook.Recipients)oMailItem.Recipients;
                aAddress = TOs.Split(Convert.ToChar(";"));
                for (int i = 0; i < aAddress.Length; i++)
                {
                    if (aAddress[i] != null && aAddress[i].Length > 0)
                    {
                        oRecips.Add(aAddress[i]).Resolve();
                    }
                }
                aAddress = CCs.Split(Convert.ToChar(";"));
                for (int i = 0; i < aAddress.Length; i++)
                {
                    if (aAddress[i] != null && aAddress[i].Length > 0)
                    {
                        Microsoft.Office.Interop.Outlook.Recipient oRecp = (Microsoft.Office.Interop.Outlook.Recipient)oRecips.Add(aAddress[i]);
                        // This loop splits the list the same way as the To list but changes each
                        // entry's type to CC. The BCC loop below does the same with BCC.
                        oRecp.Type = (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC;
                        oRecp.Resolve();
                    }
                }
                aAddress = BCCs.Split(Convert.ToChar(";"));
                for (int i = 0; i < aAddress.Length; i++)
                {
                    if (aAddress[i] != null && aAddress[i].Length > 0)
                    {
                        Microsoft.Office.Interop.Outlook.Recipient oRecp = (Microsoft.Office.Interop.Outlook.Recipient)oRecips.Add(aAddress[i]);
                        oRecp.Type = (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC;
                        oRecp.Resolve();
                    }
                }


                oMailItem.Subject = sMailSubject;
                oMailItem.SaveSentMessageFolder = oOutboxFolder;


                string sAttachPic;
                sAttachPics = sAttachPics.Trim();

                EldeTro.CLogger.LogErr(string.Format("Trying to send pic sAttachPics: {0}", sAttachPics));
                if (sAttachPics.Length > 0)
                {
                    string[] aAttachPics = sAttachPics.Split(Convert.ToChar(";"));
                    EldeTro.CLogger.LogErr(string.Format("aAttachPics: {0}", aAttachPics.Length));

                    sAttachPic = "";
                    try
                    {

                        // Picture k replaces the tag written with cid:cid{k}. For
                        // "c:\a.png;c:\b.png", the cid:cid0 tag gets src c:\a.png and the cid:cid1
                        // tag gets c:\b.png. The match is on exact text, so a tag with other
                        // attributes or spacing is left unchanged.
                        for (int k = 0; k < aAttachPics.Length; k++)
                        {
                            sAttachPic = aAttachPics[k];
                            EldeTro.CLogger.LogErr(string.Format("sAttachPic: {0}", sAttachPic));
                            sMailBody = sMailBody.Replace(String.Format("<img src=\"cid:cid{0}\" alt=\"\" />", k), String.Format("<img src=\"{0}\" alt=\"\" />", sAttachPic));
                            EldeTro.CLogger.LogErr(string.Format("sMailBody: {0}", sMailBody));
                        }
                    }
                    catch (System.Exception eX)
                    {
                        CLogger.LogErr("SendMailViaOutlook.sAttachPics", eX);
                    }
                }
                oMailItem.BodyFormat = OlBodyFormat.olFormatHTML;
                oMailItem.HTMLBody = sMailBody;
                EldeTro.CLogger.LogErr(string.Format("HTMLBody: {0}", oMailItem.HTMLBody));

                string sAttachFile;
                aAddress = sAttachFiles.Split(Convert.ToChar(";"));
                for (int i = 0; i < aAddress.Length; i++)
                {
                    if (aAddress[i] != null && aAddress[i].Length > 0)
                    {


                        try
                        {
                            sAttachFile = aAddress[i];

                            // Paths that do not exist are skipped silently. Each attachment is
                            // named File_ plus its position in the split list, so skipped entries
                            // leave gaps in the numbering.
                            if (File.Exists(sAttachFile))
                            {
                                oMailItem.Attachments.Add(sAttachFile, OlAttachmentType.olByValue, null, "File_" + i);
                            }

                        }
                        catch (System.Exception eX)
                        {
                            CLogger.LogErr("SendMailViaOutlook.sAttachFiles", eX);
                        }
                    }
                }
                EldeTro.CLogger.LogErr(string.Format("Sending"));
                oMailItem.Send();
                EldeTro.CLogger.LogErr(string.Format("Sent"));
                // After the send, the namespace is logged off and the fields are cleared, which is
                // what limits an instance to one mail.
                oNameSpace.Logoff();

                oRecips = null;
                oMailItem = null;
                oNameSpace = null;
                oApp = null;
            }
            catch (System.Exception eX)
            {
                CLogger.LogErr("SendMailViaOutlook", eX);
                retVal = false;
            }
            return retVal;
        }
    }
}
