/*
 * Builds and sends one e-mail for the program and reports the outcome, and also composes the
 * subject, body and attachment list that such a mail starts from. SendMail turns
 * semicolon-separated recipient, CC, picture and attachment strings into a MailMessage with UTF-8
 * plain and HTML views. It then delivers the message in one of two ways: through the supplier
 * mailer object when bSendMailViaSupplier is set and the token's license bits allow it, or over
 * SMTP, retrying with other credentials on some failures. SMTP settings come either from the
 * caller or from the Midalia settings that EzSmtp fetches through the web service. After any
 * attempt, a "LogMailSend" event carries the recipients, mail type, entity ids and status.
 * ComposeMail fills templates from the database for the caller to pass on to SendMail.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using System.Net;
using System.Net.Mime;
using System.Windows.Forms;
using EldeTro;
using EZMisc;
using System.Linq;

namespace CalvoNix
{
    /// <summary>
    /// Stateless helpers; the only shared value is the SMTP host field read once from
    /// configuration.
    /// </summary>
    public static class CMailing
    {
        // The Gmail SMTP server; appSettings "GmailSmtpHost" overrides.
        public static string sGmailSmtpHost = System.Configuration.ConfigurationManager.AppSettings["GmailSmtpHost"] ?? "smtp.gmail.com";

        /// <summary>
        /// Convenience overload for mails not tied to an entity: it forwards with item id 0, entity
        /// id 0, not a cancelation and no base64 images, so the logged event ends with
        /// ";0;0;&lt;status&gt;;False".
        /// </summary>
        public static eSendMailStatus_t SendMail(CInfoToken Token, bool bSendMailViaMidalia, string sSMTPServer, string sSMTP_UsrName, string sSMTP_Pwd,
            bool bEnableSSL, int iSmtpPort, string sEmailFrom, string sNameFrom, string sEmailTo, string sNameTo,
            eLang_t eLang, string sMailSubject, string sMailBody, string sPlainTextBody, string sAttachPics, string sAttachFiles,
            eMailType_t eMailType, string sCC, bool bSendMailViaSupplier, string sResConfCC)
        {
            return SendMail(Token, bSendMailViaMidalia, sSMTPServer, sSMTP_UsrName, sSMTP_Pwd,
            bEnableSSL, iSmtpPort, sEmailFrom, sNameFrom, sEmailTo, sNameTo,
            eLang, sMailSubject, sMailBody, sPlainTextBody, sAttachPics, sAttachFiles,
            eMailType, sCC, 0, 0, false, null, bSendMailViaSupplier, sResConfCC);
        }
        /// <summary>
        /// Runs in two phases. The message is built inside one try, and any build error returns
        /// Failed before sending and before the LogMailSend event is raised. The message is then
        /// sent, and every send path ends by raising the event and returning eRc.
        /// </summary>
        public static eSendMailStatus_t SendMail(CInfoToken Token, bool bSendMailViaMidalia, string sSMTPServer, string sSMTP_UsrName, string sSMTP_Pwd,
            bool bEnableSSL, int iSmtpPort, string sEmailFrom, string sNameFrom, string sEmailTo, string sNameTo,
            eLang_t eLang, string sMailSubject, string sMailBody, string sPlainTextBody, string sAttachPics, string sAttachFiles,
            eMailType_t eMailType, string sCC, Int16 iEntityItemId, int iEntityId, bool bEntityIsCancelation, List<string> Images, bool bSendMailViaSupplier, string sResConfCC)
        {

            bool bSendGmailSsl = false;

            MailAddress fromAddress;
            MailAddress toAddress;
            MailMessage mail;
            SmtpClient smtpClient;

            eSendMailStatus_t eRc = eSendMailStatus_t.Failed;
            EZdb.ezgocoil.EzSmtp smtp = null;
            string[] saEmail;


            try
            {
                if (bSendMailViaMidalia)
                {
                    // smtp stays null unless bSendMailViaMidalia is set, and every later read of
                    // its members is guarded by that same flag.
                    smtp = EzSmtp(Token, (short)EZdb.ezgocoil.EzSmtp.eConnectionCodeTypes.midaliaSystemSmtp);
                }

                // The sender differs only by display name: an editUserLicense mail shows the
                // address itself instead of sNameFrom. Mails sent via Midalia always use the
                // fetched user and sender name.
                if (eMailType != eMailType_t.editUserLicense)
                {
                    if (!bSendMailViaMidalia)
                        fromAddress = new MailAddress(sEmailFrom, sNameFrom, System.Text.Encoding.UTF8);
                    else
                        fromAddress = new MailAddress(smtp.SmtpUser, smtp.SmtpFrom, System.Text.Encoding.UTF8);
                }
                else
                {
                    if (!bSendMailViaMidalia)
                        fromAddress = new MailAddress(sEmailFrom, sEmailFrom, System.Text.Encoding.UTF8);
                    else
                        fromAddress = new MailAddress(smtp.SmtpUser, smtp.SmtpFrom, System.Text.Encoding.UTF8);
                }

                // The reservation-confirmation copy goes into the To list when the supplier
                // delivers the mail, because that path has no CC. Otherwise it is appended to sCC,
                // with a ';' only when sCC already has content.
                if (!string.IsNullOrEmpty(sResConfCC))
                {
                    if (bSendMailViaSupplier)
                    {
                        sEmailTo += string.Format(";{0}", sResConfCC);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(sCC)) sCC += ";";
                        sCC += sResConfCC;
                    }
                }


                // The first entry becomes the primary recipient, with the address as its display
                // name. For "a@x;;b@y" the To list is a@x then b@y, and the empty middle entry is
                // skipped. An empty first entry makes MailAddress throw, which the outer catch
                // turns into Failed.
                saEmail = sEmailTo.Split(Convert.ToChar(";"));
                toAddress = new MailAddress(saEmail[0], saEmail[0], System.Text.Encoding.UTF8);
                mail = new MailMessage(fromAddress, toAddress);

                for (int i = 1; i < saEmail.Length; i++)
                {
                    if ((saEmail[i] != null) && (saEmail[i].Length > 0))
                        mail.To.Add(new MailAddress(saEmail[i], saEmail[i], System.Text.Encoding.UTF8));
                }

                // License-edit mails keep IsBodyHtml false and get only the plain view added
                // further down.
                if (eMailType != eMailType_t.editUserLicense)
                    mail.IsBodyHtml = true;

                mail.BodyEncoding = System.Text.Encoding.UTF8;
                mail.SubjectEncoding = System.Text.Encoding.UTF8;
                // The subject is prefixed with the sender name, so "Ann" and "Offer" give "Ann |
                // Offer". The supplier path builds the same string again.
                mail.Subject = string.Format("{0} | {1}", sNameFrom, sMailSubject);

                // For supplier delivery, CC entries are folded into sEmailTo, because only that
                // string is split into recipients at send time. For SMTP they become real CC
                // headers.
                string[] saEmailCC = sCC.Split(Convert.ToChar(";"));
                for (int i = 0; i < saEmailCC.Length; i++)
                {
                    if ((saEmailCC[i] != null) && (saEmailCC[i].Length > 0))
                        if (bSendMailViaSupplier)
                        {// in order to send to supplier
                            sEmailTo += string.Format(";{0}", saEmailCC[i]);
                        }
                        else
                        {
                            mail.CC.Add(new MailAddress(saEmailCC[i], saEmailCC[i], System.Text.Encoding.UTF8));
                        }
                }

                if (bSendGmailSsl)
                {
                    smtpClient = new SmtpClient(sGmailSmtpHost);
                    // 180000 ms is a three-minute limit for each Send call. Each of the three host
                    // choices sets the same limit.
                    smtpClient.Timeout = 180000;
                }
                else if (!bSendMailViaMidalia)
                {
                    smtpClient = new SmtpClient(sSMTPServer);
                    smtpClient.Timeout = 180000;
                }
                else
                {
                    smtpClient = new SmtpClient(smtp.SmtpHost);
                    smtpClient.Timeout = 180000;
                }
                AlternateView plainView = null;
                // The plain-text alternative exists only when text was supplied, and it is added
                // to the message further down under the same length test.
                if (sPlainTextBody.Length > 0)
                {
                    plainView = AlternateView.CreateAlternateViewFromString(sPlainTextBody, System.Text.Encoding.UTF8, "text/plain");
                }
                // The HTML view is created from the body before the meta tag is removed, so only
                // later uses of sMailBody (license plain view, supplier body, logs) see the
                // stripped text.
                AlternateView htmlView = AlternateView.CreateAlternateViewFromString(sMailBody, System.Text.Encoding.UTF8, "text/html");
                sMailBody = sMailBody.Replace(@"<meta charset=""utf-8"" />", "");
                // Each picture path becomes an inline JPEG with content id "cid0", "cid1", … in
                // list order, so the HTML must refer to them by that position. A single bad path
                // aborts the whole send with Failed, unlike file attachments.
                if (sAttachPics.Length > 0)
                {
                    string[] sAttachPicsS = sAttachPics.Split(Convert.ToChar(";"));
                    try
                    {
                        for (int i = 0; i < sAttachPicsS.Length; i++)
                        {
                            LinkedResource res = new LinkedResource(sAttachPicsS[i], "image/jpeg");
                            res.ContentId = "cid" + i.ToString();
                            res.TransferEncoding = TransferEncoding.Base64;
                            htmlView.LinkedResources.Add(res);
                        }
                    }
                    catch (Exception ex)
                    {
                        CLogger.LogErr("SendMail.sAttachFile.Length>0 sAttachPics: " + sAttachPics, ex);
                        return eSendMailStatus_t.Failed;
                    }

                }

                // Attachment failures are logged per file and skipped, so the mail still goes out
                // with the files that could be read. Empty entries such as a trailing ';' are
                // ignored.
                if (sAttachFiles.Length > 0)
                {
                    string[] sAttachFilesS = sAttachFiles.Split(Convert.ToChar(";"));
                    for (int i = 0; i < sAttachFilesS.Length; i++)
                    {
                        try
                        {
                            string path = sAttachFilesS[i];
                            if (path.Length > 0)
                            {
                                Attachment aAttachFile = new Attachment(path, "application/octet-stream");
                                mail.Attachments.Add(aAttachFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            CLogger.LogErr("SendMail.sAttachFile.Length>0 sAttachFile: " + sAttachFilesS[i], ex);
                        }
                    }
                }

                // Base64 images are embedded with content ids "Barcode-0", "Barcode-1", …. A
                // decode or resource error stops the loop silently, and images added before it
                // stay in the mail.
                if (Images != null)
                {
                    try
                    {

                        for (int i = 0; i < Images.Count; i++)
                        {

                            //Convert Base64 String to byte[]
                            byte[] imageBytes = Convert.FromBase64String(Images[i]);
                            LinkedResource res = new LinkedResource(new MemoryStream(imageBytes, 0, imageBytes.Length) { Position = 0 });

                            string ContentId = string.Format("Barcode-{0}", i);

                            res.ContentType.Name = string.Format("{0}.jpg", ContentId);
                            res.ContentId = ContentId;
                            htmlView.LinkedResources.Add(res);
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
                // Views are attached only now, after all linked resources have been added to
                // htmlView.
                if(sPlainTextBody.Length > 0)
                {
                    mail.AlternateViews.Add(plainView);
                }
                if(eMailType != eMailType_t.editUserLicense)
                {
                    mail.AlternateViews.Add(htmlView);
                }
                else
                {
                    // For license edits the HTML view is replaced by a plain view of the stripped
                    // body. If plain text was also supplied, the message carries two plain views.
                    plainView = AlternateView.CreateAlternateViewFromString(sMailBody, System.Text.Encoding.UTF8, "text/plain");
                    mail.AlternateViews.Add(plainView);
                }
                 

            }
            catch (Exception ex)
            {
                // The log includes the full body and addresses, but no credentials.
                CLogger.LogErr("SendMail.BuildMailBody - " +
                    "sSMTPServer: " + sSMTPServer + "; " +
                    "sEmailFrom: " + sEmailFrom + "; " +
                    "sEmailTo: " + sEmailTo + "; " +
                    "sMailSubject: " + sMailSubject + "; " +
                    "sMailBody: " + sMailBody + "; " +
                    "sAttachPics: " + sAttachPics + "; " +
                    "sAttachFiles:" + sAttachFiles, ex);
                return eSendMailStatus_t.Failed;
            }

            // Overwriting the parameters with the fetched login makes the authentication test
            // below use the Midalia credentials instead of the caller's.
            if (bSendMailViaMidalia)
            {
                sSMTP_UsrName = smtp.SmtpUser;
                sSMTP_Pwd = smtp.SmtpPassword;
            }

            // Supplier delivery bypasses SmtpClient entirely and never disposes mail. eRc stays
            // Failed when the license bit is missing or the supplier send fails.
            if (bSendMailViaSupplier)
            {
                bool proceed = false;

                // Relies on enum order: mail types at or after ConfirmPax need the voucher license
                // bit, and earlier types need the request bit. Each is tested with a bitwise AND
                // against Token.iLicenseType.
                if (eMailType >= eMailType_t.ConfirmPax)
                    proceed = (Token.iLicenseType & (int)eLicenseType_t.CELL_SUPPLIER_MAIL_VOUCHER) > 0;
                else
                    proceed = (Token.iLicenseType & (int)eLicenseType_t.CELL_SUPPLIER_MAIL_REQUEST) > 0;


                if (proceed)
                {
                    // The supplier gets a single body, the stripped HTML when present and the
                    // plain text otherwise. Recipients are split from sEmailTo, which by now
                    // includes any CC and confirmation copies.
                    var email = string.IsNullOrEmpty(sMailBody) ? sPlainTextBody : sMailBody;
                    var act = new GalvaRix.InforUEmail()
                    {
                        SenderMail = "noreply@mailer.example",
                        SenderName = sNameFrom,
                        Recipients = ((string)sEmailTo).Split(';').ToList(),
                        Subject = string.Format("{0} | {1}", sNameFrom, sMailSubject),
                        Body = email
                    };
                    if (act.Send())
                        eRc = eSendMailStatus_t.Success;
                    else
                        CLogger.LogErr(string.Format("Sending mail via mail supplier using [{0}] Failed: {1}", sEmailFrom, act.Error));
                }
            }
            else
            {
                // Both user name and password must be non-empty to log in. Otherwise the anonymous
                // branch uses the process's default credentials.
                if ((sSMTP_UsrName.Length > 0) && (sSMTP_Pwd.Length > 0))
                {
                    try
                    {
                        if (bSendMailViaMidalia)
                        {
                            smtpClient.UseDefaultCredentials = smtp.SmtpTrustedUser;
                            smtpClient.EnableSsl = smtp.EnableSsl;
                            smtpClient.Credentials = new System.Net.NetworkCredential(smtp.SmtpUser, smtp.SmtpPassword) as ICredentialsByHost;
                        }
                        else
                        {
                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.EnableSsl = bEnableSSL;
                            // A zero or negative port leaves the client's default port in place.
                            if (iSmtpPort > 0)
                            {
                                smtpClient.Port = iSmtpPort;
                            }
                            smtpClient.Credentials = new System.Net.NetworkCredential(sSMTP_UsrName, sSMTP_Pwd) as ICredentialsByHost;
                        }
                        // Connection settings are written to the error log before sending, with
                        // the password masked.
                        CLogger.LogErr( String.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}", smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, sSMTP_UsrName, "****", smtpClient.UseDefaultCredentials) );
                        smtpClient.Send(mail);
                        eRc = eSendMailStatus_t.Success;
                    }
                    catch (SmtpFailedRecipientException ex)
                    {
                        // The failed recipient is reported in angle brackets, so they are stripped
                        // before the substring search in sEmailTo.
                        string sRecepient = ex.FailedRecipient;
                        sRecepient = sRecepient.Replace("<", "");
                        sRecepient = sRecepient.Replace(">", "");

                        // A rejected address that is not in the To string, for example a CC, does
                        // not count as a failure, and the result is Success without resending. A
                        // rejected To address triggers one retry with default credentials.
                        if (sEmailTo.IndexOf(sRecepient) == -1)
                        {
                            eRc = eSendMailStatus_t.Success;
                        }
                        else
                        {
                            CLogger.LogErr("SendMail.Faild_10: RecipientException: sEmailTo:" + sEmailTo + " sSMTPServer: " + sSMTPServer + ", Will Tty Other Way", ex);
                            try
                            {
                                smtpClient.UseDefaultCredentials = true;
                                CLogger.LogErr( String.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}", smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, sSMTP_UsrName, "****", smtpClient.UseDefaultCredentials) );
                                smtpClient.Send(mail);
                                eRc = eSendMailStatus_t.Success;
                            }
                            catch (Exception ex1)
                            {
                                #region ex
                                CLogger.LogErr("SendMail.Faild_11: " +
                            "sEmailTo:" + sEmailTo + " " +
                            "sSMTPServer: " + sSMTPServer + " " +
                            "sAttachFile: " + sAttachPics + " " +
                            "sMailBody:" + sMailBody
                            , ex1);

                                eRc = eSendMailStatus_t.Failed;
                                #endregion
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every exception in the InnerException chain is concatenated, so the
                        // logged text shows the root cause of SMTP failures.
                        Exception exCurrent = ex;
                        String sErrMsg = string.Empty;
                        while (exCurrent != null)
                        {
                            sErrMsg += exCurrent.ToString();
                            exCurrent = exCurrent.InnerException;
                        }
                        CLogger.LogErr("SendMail.Faild_12: " +
                            "sEmailTo:" + sEmailTo + " " +
                            "sSMTPServer: " + sSMTPServer + " " +
                            "sAttachFile: " + sAttachPics + " " +
                            "sMailBody:" + sMailBody + "\n" + sErrMsg
                            , ex);

                        eRc = eSendMailStatus_t.Failed;
                    }
                    finally { mail.Dispose(); }

                }
                else //anonumus sender
                {
                    try
                    {
                        smtpClient.UseDefaultCredentials = true;
                        CLogger.LogErr( String.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}", smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, sSMTP_UsrName, "****", smtpClient.UseDefaultCredentials) );
                        smtpClient.Send(mail);
                        eRc = eSendMailStatus_t.Success;
                    }
                    catch (SmtpFailedRecipientException ex)
                    {
                        // In the anonymous branch a rejected recipient ends with Failed and no
                        // retry, despite the log text.
                        CLogger.LogErr("SendMail.Faild_20: RecipientException: sEmailTo:" + sEmailTo + " sSMTPServer: " + sSMTPServer + ", Will Try in Other Way",
                            ex);
                        eRc = eSendMailStatus_t.Failed;
                    }
                    catch (Exception ex)
                    {
                        #region ex
                        CLogger.LogErr("SendMail.Faild_21: " +
                            "sEmailTo:" + sEmailTo + " " +
                            "sSMTPServer: " + sSMTPServer + " " +
                            "sAttachFile: " + sAttachPics + " " +
                            "sMailBody:" + sMailBody, ex);

                        eRc = eSendMailStatus_t.Failed;
                        // Final attempt for general errors: default credentials are switched off
                        // and the cached network credentials are set explicitly. Success logs a
                        // line, and failure leaves eRc at Failed.
                        try
                        {
                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.Credentials = CredentialCache.DefaultNetworkCredentials;
                            CLogger.LogErr( String.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}", smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, sSMTP_UsrName, "****", smtpClient.UseDefaultCredentials) );
                            smtpClient.Send(mail);
                            eRc = eSendMailStatus_t.Success;
                            CLogger.LogErr("SendMail.Success - Last Try for Test:");
                        }
                        catch (Exception ex1)
                        {
                            CLogger.LogErr("SendMail.Faild_Last Try for Test: " +
                            "sEmailTo:" + sEmailTo + " " +
                            "sSMTPServer: " + sSMTPServer + " " +
                            "sAttachFile: " + sAttachPics + " " +
                            "sMailBody:" + sMailBody
                            , ex1);
                        }
                        #endregion
                    }
                    finally { mail.Dispose(); }
                }
            }

            // Fields are joined with ';', so semicolons inside the To and CC lists are changed to
            // '~' to keep the field count fixed. With To "a@x;b@y", empty CC and the short
            // overload, the payload reads "a@x~b@y;;<type>;0;0;<status>;False".
            Token.GeneralEvent.RaiseEvent("LogMailSend", sEmailTo.Replace(";", "~") + ";" + sCC.Replace(";", "~") + ";" + ((int)eMailType).ToString() + ";" + iEntityItemId.ToString() + ";" + iEntityId.ToString() + ";" + ((int)eRc).ToString() + ";" + bEntityIsCancelation.ToString());

            return eRc;
        }

        /// <summary>
        /// Fills the subject, body and attachment list for the mail type. The only return statement
        /// returns true, and database or template errors outside the guarded lookups propagate to
        /// the caller. All three branches end with the same item placeholder replacement.
        /// </summary>
        public static bool ComposeMail(CInfoToken _Token, EZdb.CMdb _mdb, eMailType_t eMailType, eLang_t eLang, out string sMailSubject, out string sMailBody, out string sAttachFiles)
        {
            string sTels;
            string sWebSite;

            #region composeMsg

            if (eMailType == eMailType_t.FreeText)
            {
                string sSubject = "";
                string sText = "";

                string sAttachFile = "";
                string sBCC = "";

                sMailBody = CWasMisc.InnerHTML("FreeTextMailBody.htm", _mdb, _Token, _Token.eLang);
                // The database fills subject, text and attachment by ref for the token's current
                // item. The body template's "@Subject" and "@sText" markers receive them.
                _mdb.FreeTextMail(_Token.iItemId, ref sSubject, ref sText, ref sAttachFile, ref sBCC);
                sMailSubject = sSubject;
                sMailBody = sMailBody.Replace("@Subject", sSubject);
                sMailBody = sMailBody.Replace("@sText", sText);
                sAttachFiles = sAttachFile;
            }
            else if (eMailType == eMailType_t.ForgotPassword)
            {
                string sFinalBodyMessage = "";
                sMailBody = CWasMisc.InnerHTML("FreeTextMailBody.htm", _mdb, _Token, _Token.eLang);

                // Message id Renew is used both as the subject and as the body text.
                sMailSubject = _mdb.Msg((int)eParamUserMidaliaTexts.Renew, _Token.eLang);

                sFinalBodyMessage = sMailSubject;
                sMailBody = sMailBody.Replace("@Subject", sFinalBodyMessage);
                sMailBody = sMailBody.Replace("@sText", sFinalBodyMessage);
                sAttachFiles = "";

            }
            else // normal
            {
                string sGreetingsAndRegards;
                // Greeting parameter keys carry only the mail type number for Hebrew; other
                // languages insert the language number first, giving
                // "Greetings_Regards_Line_<lang>_<type>". A lookup error or null becomes empty,
                // and empty falls back to the translated "BestRegards".
                if (eLang == eLang_t.Heb)
                {
                    try { sGreetingsAndRegards = _mdb.GetParamLong(_Token.iMailItemId, "Greetings_Regards_Line_" + Convert.ToInt32(eMailType).ToString()); }
                    catch { sGreetingsAndRegards = ""; }
                    if (sGreetingsAndRegards == null)
                        sGreetingsAndRegards = "";
                }
                else
                {
                    try { sGreetingsAndRegards = _mdb.GetParamLong(_Token.iMailItemId, "Greetings_Regards_Line_" + Convert.ToInt32(eLang).ToString() + "_" + Convert.ToInt32(eMailType).ToString()); }
                    catch { sGreetingsAndRegards = ""; }
                    if (sGreetingsAndRegards == null)
                        sGreetingsAndRegards = "";
                }

                if (sGreetingsAndRegards.Length == 0)
                    sGreetingsAndRegards = _mdb.Translate("BestRegards", eLang);

                sMailBody = CWasMisc.InnerHTML("GreetingMail.htm", _mdb, _Token, eLang);
                // The greeting template is written right-to-left for Hebrew, so other languages
                // switch its dir attribute to left-to-right.
                if (eLang != eLang_t.Heb)
                    sMailBody = sMailBody.Replace(@"dir='rtl'", @"dir='ltr'");

                sMailBody = sMailBody.Replace("@Regards", sGreetingsAndRegards);
                // The subject is the translation keyed by the enum member's name.
                sMailSubject = _mdb.Translate(eMailType.ToString(), eLang);
                // Attachment keys follow the same language rule as the greeting keys. This lookup
                // has no try, so its exceptions reach the caller, while a null result becomes an
                // empty list.
                if (eLang == eLang_t.Heb)
                    sAttachFiles = _mdb.GetParamLong(_Token.iMailItemId, "Greetings_AttachFile_" + Convert.ToInt32(eMailType).ToString());
                else
                    sAttachFiles = _mdb.GetParamLong(_Token.iMailItemId, "Greetings_AttachFile_" + Convert.ToInt32(eLang).ToString() + "_" + Convert.ToInt32(eMailType).ToString());
                if (sAttachFiles == null)
                    sAttachFiles = "";
            }

            #endregion

            // The bare tokens sItemName, sCityName and sTel in the body are replaced for every
            // mail type.
            sMailBody = sMailBody.Replace("sItemName", _mdb.ItemName(_Token.iMailItemId, eLang));
            sMailBody = sMailBody.Replace("sCityName", _mdb.CityName(_Token.iMailItemId, eLang));


            sTels = _mdb.ItemTels(_Token.iMailItemId);
            _mdb.sEmailAdd(_Token.iMailItemId);

            sWebSite = _mdb.sWebSite(_Token.iMailItemId);
            if ((sWebSite != null) && (sWebSite.Length > 0))
            {
                sTels += "<br /><a href='http://" + sWebSite.Replace("http://", "") + "'>" + sWebSite + "</a> " + _mdb.Translate("WebSite", eLang);
            }
            sMailBody = sMailBody.Replace("sTel", sTels);
            return true;
        }
        /// <summary>
        /// Fetches one SMTP configuration (host, user, password, sender name, SSL and trusted-user
        /// flags) through the web service for the given connection type. A new service object is
        /// created on each call.
        /// </summary>
        public static EZdb.ezgocoil.EzSmtp EzSmtp(CInfoToken Token, short Type)
        {
            var ws = new EZdb.CWebService(Token);
            return ws.Mail_Get_Smtp(Type);
        }
    }
    /// <summary>Ids of the program's own texts in the messages table.</summary>
    public enum eParamUserMidaliaTexts { Renew = 2000 }
}
