/*
 * Builds and sends the application's greeting and notice mails. SendOneMail takes one item that
 * has unsent rows in tmpMailingList and reads that item's next batch of recipient rows.
 * ComposeMail then fills an HTML template with subject, regards, contact details and attachments,
 * and the mail goes out through COutlookMail or SendMails; UpdMailSent flags the rows whose
 * addresses come back as delivered. SendMails and the private SendMail choose, from database
 * parameters, among the mail item's own SMTP server with stored credentials, the EzSmtp connection
 * from CalvoNix.CMailing, and GalvaRix.InforUEmail, and record outcomes through LogMailSend.
 * Sender, SMTP server, user name and password are instance fields that every send overwrites, so
 * they hold the values of the last item used.
 */
using CalvoNix;
using EldeTro;
using EZdb;
using GarbeZa.MyClasses;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MidaLia
{
    /// <summary>
    /// Holds the settings and database handle used to look up each item's mail parameters, and
    /// carries the sender address and SMTP server between calls. Sends overwrite these fields, so
    /// after any send they describe the last mail item used, not the one resolved at construction.
    /// </summary>
    class CMailing
    {
        /// <summary>
        /// Read once from the Images.Url app setting, with a fixed default when the key is absent.
        /// GreetPicLink appends item, language and file parts directly after it, so the value needs
        /// its trailing slash.
        /// </summary>
        private static readonly String sImagesUrl = System.Configuration.ConfigurationManager.AppSettings["Images.Url"] ?? "https://secure.site.example/images/";
        /// <summary>
        /// Set during each send: from the mail item's sMailUsrName parameter, with the text
        /// "undefined" turned into "", or from EzSmtp.SmtpUser on the EzSmtp route. It starts empty
        /// and is also printed in the send log lines.
        /// </summary>
        private String _sMailUsrName = "";
        /// <summary>
        /// Filled through ItemParams only on the item's own SMTP route; on the EzSmtp route it
        /// keeps whatever an earlier send stored, or "" if there was none.
        /// </summary>
        private String _sMailPwd = "";
        /// <summary>
        /// Sender for the own SMTP route. The constructors take it from Token.iMailItemId;
        /// SendOneMail replaces it with the queued item's mail item before calling SendMails, whose
        /// short overload reads it.
        /// </summary>
        private String _sEmailFrom;
        /// <summary>
        /// Each public SendMail overload reloads this from Token.iMailItemId before use, and
        /// SendOneMail reloads it from the queued item's mail item.
        /// </summary>
        private String _sSMTPServer;

        /// <summary>
        /// Source of the Token (item ids, languages, license bits, data folder) and of the
        /// bSendGreetingMails flag that SendOneMail clears.
        /// </summary>
        CSettings _Settings;
        CMdb _mdb;


        Form _Frm;
        /// <summary>
        /// Uses the database held by the settings; sender and SMTP server are looked up right away,
        /// so _Settings.mdb and Token must already be set.
        /// </summary>
        public CMailing(CSettings a_Settings)
        {
            _Settings = a_Settings;

            _mdb = _Settings.mdb;

            _sEmailFrom = _mdb.sEmailAdd(_Settings.Token.iMailItemId);
            _sSMTPServer = _mdb.GetParam(_Settings.Token.iMailItemId, "SMTPServer");
        }

        /// <summary>
        /// Same lookups as the other constructor, but the database handle is passed in rather than
        /// taken from the settings, and the form is kept.
        /// </summary>
        public CMailing(CSettings a_Settings, Form a_Frm, CMdb a_mdb)
        {
            _Settings = a_Settings;

            _mdb = a_mdb;

            _Frm = a_Frm;

            _sEmailFrom = _mdb.sEmailAdd(_Settings.Token.iMailItemId);
            _sSMTPServer = _mdb.GetParam(_Settings.Token.iMailItemId, "SMTPServer");
        }

        /// <summary>
        /// Handles the first item that still has unsent rows: reads its next batch of recipient
        /// rows, builds one mail for all of them, sends it, and flags the rows whose addresses come
        /// back as delivered. The loop stops after one item, so emptying the queue takes repeated
        /// calls. Errors are logged and swallowed and the result is always true; the caller sees an
        /// empty queue only through _Settings.bSendGreetingMails turning false.
        /// </summary>
        public Boolean SendOneMail(Form1 Frm)
        {
            Int32 iId = 0;
            String sEmailTo_List = "";
            String sMailSubject = "";
            String sMailBody = null;
            String sAttachPics = "";
            // Trail of "Step n" markers appended as the work goes on; both catch blocks put it
            // into the log, so a logged error shows the last step reached.
            String sMailData = "";

            DataSet ds = null;

            // Only the first returned id is used, in whatever order the database returns them.
            String sSQL = "select distinct iItemId from tmpMailingList where bSend = 0";

            try
            {
                ds = _mdb.ds(sSQL);
                // The i < 1 bound limits the pass to one item even when several are pending; the
                // second bound covers an empty result.
                for (Int32 i = 0; i < 1 && i < ds.Tables[0].Rows.Count; i++)
                {
                    sMailData += "\n Step 1 ";

                    // Convert.ToInt16 throws on an id outside the Int16 range; the outer catch
                    // then logs it and ends the call.
                    Int16 iItemId = Convert.ToInt16(ds.Tables[0].Rows[i][0]);
                    CItem g_Item = null;
                    try
                    {
                        // A failed lookup is ignored and the current Token.Item is used instead,
                        // so mail for an unknown id goes out under the token's own item.
                        g_Item = _Settings.Token.GetItem(iItemId);
                    }
                    catch { }
                    if (g_Item == null)
                    {
                        g_Item = _Settings.Token.Item;
                    }

                    // Defaults only: each detail row overwrites type and language, so the whole
                    // batch is composed with the values of its last row.
                    eMailType_t e2sEmailType = eMailType_t.Welcome;
                    eLang_t e2Lang = eLang_t.Heb;

                    // Set only from Welcome or ByeBye rows; ComposeMail treats 0 as no entity.
                    Int32 iEntityId = 0;

                    // Columns read from these rows: sEmailAdd, iEmailType, iLang, iEntityId, iId
                    // and iItemId. A null set or an empty table skips sending for this item.
                    DataSet dsDetails = _mdb.GetNextEmailDetailsBulk(g_Item.iItemId);

                    if (dsDetails != null && dsDetails.Tables[0].Rows.Count > 0)
                    {
                        sMailData += "\n Step 2 ";

                        DataTable dtDetails = dsDetails.Tables[0];
                        sEmailTo_List = "";
                        for (Int32 idr = 0; idr < dtDetails.Rows.Count; idr++)
                        {
                            sMailData += "\n Step 3 ";


                            DataRow drDetails = dtDetails.Rows[idr];
                            // Builds the recipient list joined by ';'. Example: rows a@x and b@y
                            // give "a@x;b@y;", and the trailing separator is cut below, leaving
                            // "a@x;b@y".
                            sEmailTo_List += Convert.ToString(drDetails["sEmailAdd"]) + ';';
                            e2sEmailType = (eMailType_t)(Convert.ToInt32(drDetails["iEmailType"]));
                            e2Lang = (eLang_t)(Convert.ToInt32(drDetails["iLang"]));

                            if (e2sEmailType == eMailType_t.Welcome || e2sEmailType == eMailType_t.ByeBye)
                            {
                                try
                                {
                                    // Convert.ToInt32 throws on DBNull or non-numeric text, so the
                                    // catch maps both to 0.
                                    iEntityId = Convert.ToInt32(drDetails["iEntityId"]);
                                }
                                catch
                                {
                                    iEntityId = 0;
                                }
                            }
                        }

                        sMailData += "\n Step 4 ";

                        if (sEmailTo_List.Length > 0)
                        {
                            sEmailTo_List = sEmailTo_List.Substring(0, sEmailTo_List.Length - 1);
                        }

                        try
                        {
                            // The monitor update is wrapped so that a failure in the form does not
                            // stop the mail from being sent.
                            Frm.DisplaySendMailMonitor(
                                _mdb.Translate(e2sEmailType.ToString(), _Settings.Token.eLang),
                                sEmailTo_List,
                                "",
                                e2sEmailType);
                            Frm.Refresh_ThreadSafe();
                        }
                        catch { }

                        sMailData += "\n Step 5 ";

                        sMailData += "\n Step 6 ";
                        // The sender and server of the queued item's mail item replace the
                        // instance fields here; SendMails reads _sEmailFrom through its short
                        // overload.
                        _sEmailFrom = _mdb.sEmailAdd(g_Item.iMailItemId);
                        _sSMTPServer = _mdb.GetParam(g_Item.iMailItemId, "SMTPServer");

                        sMailData += "\n Step 7 ";
                        // ComposeMail is outside the inner try below, so an exception from it ends
                        // this call through the outer catch and no row is flagged.
                        ComposeMail(g_Item.iItemId,
                                    e2sEmailType, e2Lang, iEntityId,
                                    out sMailSubject, out sMailBody, out sAttachPics);

                        sMailData += "\n Step 8 ";

                        try
                        {
                            Boolean bValid = true;

                            // A mail without a subject is never sent, and its rows keep their mail
                            // flags unset.
                            if (bValid && !String.IsNullOrEmpty(sMailSubject))
                            {
                                sMailData += "\n Step 9 ";

                                String sPicLink = null;

                                if (e2sEmailType == eMailType_t.FreeText)
                                {
                                    Boolean bFreetxt_PicNoText = false;
                                    try
                                    {
                                        // Convert.ToBoolean gives false for a null parameter; text
                                        // that is not a boolean throws and the catch keeps false.
                                        bFreetxt_PicNoText = Convert.ToBoolean(_mdb.GetParam(g_Item.iItemId, "bFreetxt_PicNoText"));
                                    }
                                    catch
                                    { }

                                    if (bFreetxt_PicNoText)
                                    {
                                        string sFreeSubject = "";
                                        string sFreeText = "";
                                        string sFreeAttachFile = "";
                                        string sFreeOther = "";
                                        _mdb.FreeTextMail(g_Item.iItemId, ref sFreeSubject, ref sFreeText, ref sFreeAttachFile, ref sFreeOther);
                                    }
                                }

                                // The picture folder comes from the client item of Token.iItemId,
                                // not of the queued item; the recipient language and the mail type
                                // make up the rest of the path.
                                sPicLink = GreetPicLink(Convert.ToInt16(e2Lang), Convert.ToInt16(e2sEmailType), _Settings.Token.GetItem(_Settings.Token.iItemId).iClientItemId);

                                sMailData += "\n Step 10 ";

                                String ee = "";
                                Boolean b = false;
                                try
                                {
                                    // The comparison is with Boolean.ToString(), so only the exact
                                    // text "True" selects COutlookMail; any other value, or a
                                    // lookup that throws, sends through SendMails.
                                    b = (_mdb.GetParam("SendMailViaOutlook") == true.ToString());
                                }
                                catch
                                { }

                                if (b)
                                {
                                    sMailData += "\n Step 12 ";

                                    COutlookMail of = new COutlookMail();

                                    // COutlookMail gets the whole ';'-joined list as one recipient
                                    // string, together with the picture link and the attachment
                                    // text.
                                    if (of.SendViaOutlook(_mdb.sEmailAdd(g_Item.iMailItemId), "", sEmailTo_List, sMailSubject, sMailBody, sPicLink, sAttachPics))
                                    {
                                        ee = "";
                                        for (int i1 = 0; i1 < dtDetails.Rows.Count; i1++)
                                        {
                                            ee += "1;";
                                        }
                                    }
                                }
                                else
                                {
                                    sMailData += "\n Step 13 ";

                                    // SendMails returns the addresses it recorded as delivered,
                                    // each followed by ';', or "" or null when nothing was
                                    // recorded.
                                    ee = SendMails(g_Item.iItemId, g_Item.iMailItemId, _sSMTPServer, sEmailTo_List, sMailSubject, sMailBody, sPicLink, sAttachPics, e2sEmailType, e2Lang);
                                }

                                sMailData += "\n Step 14 ";

                                // With an empty or null result no row is flagged; otherwise only
                                // rows whose address appears in the result are.
                                if (!String.IsNullOrEmpty(ee))
                                {
                                    // Example: "a@x;b@y;" splits into a@x, b@y and a trailing
                                    // empty entry, and the empty entry matches no row's address.
                                    List<string> eees = ee == null ? new List<string>() : ee.Split(';').ToList();

                                    for (Int32 ii = 0; ii < dtDetails.Rows.Count; ii++)
                                    {
                                        DataRow drDetails = dtDetails.Rows[ii];

                                        // DataRow looks up column names without regard to case, so
                                        // this reads the same column as sEmailAdd above.
                                        String sEMailAdd = drDetails["sEMailAdd"].ToString();

                                        iId = Convert.ToInt32(drDetails["iId"]);

                                        // Exact, case-sensitive match: an address stored with
                                        // different capitals from the returned one is not flagged.
                                        List<string> fff = eees.Where(S => S == sEMailAdd).ToList();

                                        if (fff.Count > 0)
                                        {
                                            // Uses the row's own iItemId and iId; UpdMailSent
                                            // decides from the mail type whether iId is an order
                                            // id or a client id.
                                            UpdMailSent(Convert.ToInt16(drDetails["iItemId"]), iId, e2sEmailType, sEMailAdd);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ee)
                        {
                            // A send failure is logged with the step trail, and control still
                            // reaches the Done display below, so the monitor is reset either way.
                            CLogger.LogErr("SendOneMail:" + sMailData, ee);
                        }

                        // Unlike the first monitor call this one is not wrapped; if it throws, the
                        // outer catch handles it.
                        Frm.DisplaySendMailMonitor(
                            _mdb.Translate("SendMails", _Settings.Token.eLang), "", "",
                            eMailType_t.Done);


                    }
                }
                // The count comes from the query made before sending, so the flag drops only on a
                // call that finds nothing pending from the start.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    _Settings.bSendGreetingMails = false;
                }



            }
            catch (Exception ee)
            {
                CLogger.LogErr("Send One Mail" + sMailData, ee);
            }

            return true;
        }



        /// <summary>
        /// Returns a picture URL for a greeting. It probes sImagesUrl + ItemId/Lang/Greet_n first
        /// as .jpg, then as .png, with HEAD requests, and keeps the first one that answers.
        /// Example: ItemId 12, Lang 1, Greet 3 tries .../12/1/Greet_3.jpg, then
        /// .../12/1/Greet_3.png, and otherwise returns .../zimclient/Greet_3.jpg. Each probe can
        /// wait up to three seconds, so one call can block for about six seconds.
        /// </summary>
        public static String GreetPicLink(Int16 Lang, Int16 Greet, Int16 ItemId)
        {
            String sPicRoot = null;
            String sPic = String.Format("Greet_{1}", Lang, Greet);
            String sShortRoot = String.Format(sImagesUrl + "{0}/{1}/{2}",
                ItemId, Lang, sPic);

            try
            {
                String sTmpPicLink2 = String.Format("{0}.jpg", sShortRoot);
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(sTmpPicLink2);
                request.Timeout = 3000;
                request.Method = "HEAD";
                // GetResponse throws a WebException on an error status or a timeout; the empty
                // catch treats that as not found and leaves sPicRoot null.
                request.GetResponse();
                sPicRoot = sTmpPicLink2;
            }
            catch { }
            //-----
            if (String.IsNullOrEmpty(sPicRoot))
            {
                try
                {
                    String sTmpPicLink3 = String.Format("{0}.png", sShortRoot);
                    System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(sTmpPicLink3);
                    request.Timeout = 3000;
                    request.Method = "HEAD";
                    request.GetResponse();
                    sPicRoot = sTmpPicLink3;
                }
                catch { }
            }

            //-----
            if (String.IsNullOrEmpty(sPicRoot))
            {
                // The fallback depends only on the greeting number, not on item or language, and
                // is returned without being probed.
                sPicRoot = String.Format(sImagesUrl + "zimclient/{0}",
                    String.Format("{0}.jpg", sPic));
            }

            return sPicRoot;
        }

        #region Mail Sending Related Function ...

        /// <summary>
        /// Records on the source row that a mail of this type was sent. Welcome and ByeBye treat
        /// iId as an order id and flag the Orders row with iLineType 0; BirthDay and Marriage treat
        /// it as a client id and store dt.Now() formatted yyyy-MM-dd. Any other type leaves sSQL
        /// empty, and that empty text still goes to ExecuteSQL. The numeric ids are concatenated
        /// directly; only the address is quoted.
        /// </summary>
        private void UpdMailSent(short iItemId, int iId, eMailType_t eMailType, string sEMailAdd)
        {
            string sSQL = "";
            switch (eMailType)
            {
                case eMailType_t.Welcome:
                    sSQL = "UPDATE Orders SET bWelcomeMail = 1 WHERE iItemId = " + iItemId.ToString() + " and iLineType = 0 and iOrderId = " + iId.ToString();
                    break;
                case eMailType_t.ByeBye:
                    sSQL = "UPDATE Orders SET bByeByeMail = 1 WHERE iItemId = " + iItemId.ToString() + " and iLineType = 0 and iOrderId = " + iId.ToString();
                    break;
                case eMailType_t.BirthDay:
                    sSQL = "UPDATE Clients SET dtBirthMail = '" + dt.Now().ToString("yyyy-MM-dd") + "' WHERE iItemId = " + iItemId.ToString() + " and iClientId = " + iId.ToString();
                    break;
                case eMailType_t.Marriage:
                    sSQL = "UPDATE Clients SET dtMarriageMail = '" + dt.Now().ToString("yyyy-MM-dd") + "' WHERE iItemId = " + iItemId.ToString() + " and iClientId = " + iId.ToString();
                    break;
                case eMailType_t.FreeText:
                    // FreeText and holiday rows match either by client id or by address, so every
                    // client row sharing that address is marked too. Single quotes in the address
                    // are doubled to keep the literal intact.
                    sSQL = "UPDATE Clients SET bFreeTextMail = 1, dtLast_FreeTextMail = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "' WHERE iItemId = " + iItemId.ToString() + " and (iClientId = " + iId.ToString() + " OR sEMailAdd = '" + sEMailAdd.ToString().Replace("'", "''") + "')";
                    break;
                case eMailType_t.Passover:
                // Roshhashana (the new year) deliberately falls through to the Passover update and shares
                // dtHolidayMail.
                case eMailType_t.Roshhashana:
                    // The holiday stamp keeps only the date, while the FreeText stamp above also
                    // stores hours and minutes from DateTime.Now.
                    sSQL = "UPDATE Clients SET dtHolidayMail = '" + dt.Now().ToString("yyyy-MM-dd") + "' WHERE iItemId = " + iItemId.ToString() + " and (iClientId = " + iId.ToString() + " OR sEMailAdd = '" + sEMailAdd.ToString().Replace("'", "''") + "')";
                    break;
            }
            _mdb.ExecuteSQL(sSQL);
        }

        /// <summary>
        /// Fills subject, HTML body and attachment list for one mail type. It returns true whenever
        /// it returns at all, and failures surface as exceptions. FreeText uses the item's stored
        /// free text, FreeTextNewUsers a fixed message, and every other type a greeting built from
        /// regards parameters. All three then share the tail that puts item name, city, phones and
        /// web link into the body.
        /// </summary>
        public bool ComposeMail(short iItemId, eMailType_t eMailType, eLang_t eLang, Int32 iEntityId, out string sMailSubject, out string sMailBody, out String sAttachFiles)
        {
            if (eMailType == eMailType_t.FreeText)
            {

                string sClientFirstName = "";
                string sMsgTxt = "";
                string sAttachFile = "";
                string sttt = "";
                Boolean bFreetxt_PicNoText = false;
                try
                {
                    // Same conversion as in SendOneMail: a null parameter or unparsable text means
                    // false.
                    bFreetxt_PicNoText = Convert.ToBoolean(_mdb.GetParam(iItemId, "bFreetxt_PicNoText"));
                }
                catch
                { 
                }

                // FreeTextMail fills the four strings by reference: the first becomes the subject,
                // the second the text and the third the attachment list; the fourth is not read
                // here.
                _mdb.FreeTextMail(iItemId, ref sClientFirstName, ref sMsgTxt, ref sAttachFile, ref sttt);
                sMailSubject = sClientFirstName;
                if (!bFreetxt_PicNoText)
                {
                    // Read from Token.iMailItemId, not iItemId. Empty means picture on body; any
                    // other text goes to Boolean.Parse, which throws on anything but true or
                    // false, and that exception leaves ComposeMail uncaught.
                    String sHowMailLook = _mdb.GetParam(_Settings.Token.iMailItemId, "FreeTextImageAsBackground");
                    Boolean bPictureOnBody = true;

                    if (!String.IsNullOrEmpty(sHowMailLook))
                    {
                        bPictureOnBody = Boolean.Parse(sHowMailLook);
                    }
                    // This template is loaded in the token's language, not in the recipient's
                    // eLang.
                    sMailBody = CWasMisc.InnerHTML("FreeTextMailBody.htm", _mdb, _Settings.Token, _Settings.Token.eLang);

                    if (bPictureOnBody)
                    {
                        // The template holds two layouts between marker comments, and one is cut
                        // out together with its markers: with bPictureOnBody the Txt_and_Img block
                        // goes and Txt_On_Img stays, otherwise the reverse. Example:
                        // "A<!--Txt_and_Img START-->X<!--Txt_and_Img END-->B" becomes "AB". Both
                        // markers must be present, since IndexOf returns -1 otherwise and
                        // Substring throws.
                        int i1 = sMailBody.IndexOf("<!--Txt_and_Img START-->");
                        int i2 = sMailBody.IndexOf("<!--Txt_and_Img END-->");

                        sMailBody = sMailBody.Substring(0, i1) + sMailBody.Substring(i2 + Convert.ToString("<!--Txt_and_Img END-->").Length);
                    }
                    else
                    {
                        int i1 = sMailBody.IndexOf("<!--Txt_On_Img START-->");
                        int i2 = sMailBody.IndexOf("<!--Txt_On_Img END-->");

                        sMailBody = sMailBody.Substring(0, i1) + sMailBody.Substring(i2 + Convert.ToString("<!--Txt_On_Img END-->").Length);
                    }

                    sMailBody = sMailBody.Replace("@Subject", sClientFirstName);
                    // Carriage returns are dropped and line feeds become <br/>, so "a\r\nb" turns
                    // into "a<br/>b".
                    sMailBody = sMailBody.Replace("@sText", sMsgTxt.Replace("\r", "").Replace("\n", "<br/>"));
                }
                else
                {
                    // Picture-only variant: the greeting template in the recipient language, with
                    // the free text placed where greetings put their regards line.
                    sMailBody = CWasMisc.InnerHTML("GreetingMail.htm", _mdb, _Settings.Token, eLang);

                    sMailBody = sMailBody.Replace("@Subject", sClientFirstName);
                    if (eLang != eLang_t.Heb)
                    {
                        // The direction switch matches only the exact text dir='rtl' with single
                        // quotes; any other spelling in the template stays right-to-left.
                        sMailBody = sMailBody.Replace("dir='rtl'", "dir='ltr'");
                    }
                    sMailBody = sMailBody.Replace("@Regards", sMsgTxt);
                }

                sAttachFiles = sAttachFile;
            }
            else if (eMailType == eMailType_t.FreeTextNewUsers)
            {
                // FreeTextNewUsers uses Msg 28 in the token's language as both subject and text,
                // and never has attachments.
                string sClientFirstName = "";
                string sAttachFile = "";

                sMailBody = CWasMisc.InnerHTML("FreeTextMailBody.htm", _mdb, _Settings.Token, _Settings.Token.eLang);

                sMailSubject = _mdb.Msg(28, _Settings.Token.eLang);
                sClientFirstName = sMailSubject;
                sMailBody = sMailBody.Replace("@Subject", sClientFirstName);
                sMailBody = sMailBody.Replace("@sText", sClientFirstName);
                sAttachFiles = sAttachFile;
            }
            else
            {
                // Greeting types: the regards text is built from an optional per-entity remark
                // plus the stored regards parameter and its continuation, with a translated
                // fallback when both are empty.
                String sDefaultRegards = "";
                String sSpecialComment = "";
                // The remark key ends with the entity id, e.g. "WelcomeRoomRem17" for entity 17.
                if (iEntityId > 0)
                {
                    if (eMailType == eMailType_t.Welcome)
                    {
                        int iOId = iEntityId;
                        sSpecialComment = _mdb.GetParamLong(iItemId, "WelcomeRoomRem" + iOId.ToString(), eLang);
                        if (sSpecialComment == null) { sSpecialComment = ""; }
                        // Only the welcome remark has its CRLF pairs turned into <br />; the
                        // bye-bye remark is inserted as stored.
                        sSpecialComment = sSpecialComment.Replace("\r\n", "<br />");
                        if (sSpecialComment.Length > 0)
                        {
                            sDefaultRegards += sSpecialComment + "<br /><br />";
                        }
                    }
                    else if (eMailType == eMailType_t.ByeBye)
                    {
                        int iOId = iEntityId;
                        sSpecialComment = _mdb.GetParamLong(iItemId, "ByeByeAgentRem" + iOId.ToString(), eLang);
                        if (sSpecialComment == null) { sSpecialComment = ""; }
                        if (sSpecialComment.Length > 0)
                        {
                            sDefaultRegards += sSpecialComment + "<br /><br />";
                        }
                    }
                }
                try
                {
                    if (eLang == eLang_t.Heb)
                    {
                        // Hebrew keys carry only the mail type, while other languages put the
                        // language number first. Example: language 2 and type 5 read
                        // "Greetings_Regards_Line_2_5", and Hebrew with type 5 reads
                        // "Greetings_Regards_Line_5".
                        sDefaultRegards += _mdb.GetParamLong(iItemId, "Greetings_Regards_Line_" + Convert.ToInt32(eMailType).ToString());
                    }
                    else
                    {
                        sDefaultRegards += _mdb.GetParamLong(iItemId, "Greetings_Regards_Line_" + Convert.ToInt32(eLang).ToString() + '_' + Convert.ToInt32(eMailType).ToString());
                    }
                   

                    if (sDefaultRegards == null) { sDefaultRegards = ""; }
                    // A total length of exactly 500 pulls in the _B_ continuation parameter. The
                    // test covers all of sDefaultRegards, including any remark added above, so a
                    // remark changes whether the continuation is read.
                    if (sDefaultRegards.Length == 500)
                    {
                        string dt = "";
                        if (eLang == eLang_t.Heb)
                        {
                            dt += _mdb.GetParamLong(iItemId, "Greetings_Regards_Line_B_" + Convert.ToInt32(eMailType).ToString());
                        }
                        else
                        {
                            dt += _mdb.GetParamLong(iItemId, "Greetings_Regards_Line_B_" + Convert.ToInt32(eLang).ToString() + '_' + Convert.ToInt32(eMailType).ToString(), eLang);
                        }

                        if (dt == null) { dt = ""; }
                        sDefaultRegards += dt;
                    }
                }
                catch
                {
                    // A throwing lookup keeps whatever text was gathered before it; if that is
                    // empty, the translated BestRegards fallback below applies.
                    if (sDefaultRegards == null) { sDefaultRegards = ""; }
                }
                if (sDefaultRegards.Length == 0)
                {
                    sDefaultRegards = _mdb.Translate("BestRegards", eLang);
                }

                sMailBody = CWasMisc.InnerHTML("GreetingMail.htm", _mdb, _Settings.Token, eLang);

                if (eLang != eLang_t.Heb)
                {
                    sMailBody = sMailBody.Replace("dir='rtl'", "dir='ltr'");
                }
                sMailBody = sMailBody.Replace("@Regards", sDefaultRegards);

                // The subject is the translation of the enum name, e.g. the key "Welcome" for a
                // welcome mail.
                sMailSubject = _mdb.Translate(eMailType.ToString(), eLang);

                if (eLang == eLang_t.Heb)
                {
                    // This parameter may hold several paths joined by ';'. SendMail splits it,
                    // while SendMails passes the whole string to a single Attachment.
                    sAttachFiles = _mdb.GetParamLong(iItemId, "Greetings_AttachFile_" + Convert.ToInt32(eMailType).ToString());
                }
                else
                {
                    sAttachFiles = _mdb.GetParamLong(iItemId, "Greetings_AttachFile_" +  Convert.ToInt32(eLang).ToString() + '_' + Convert.ToInt32(eMailType).ToString());
                }

                
                if (sAttachFiles == null) { sAttachFiles = ""; }

                sAttachFiles = sAttachFiles.Trim();
            }

            string sTel;
            string sWebSite;


            // Plain text replacement: every occurrence of sItemName, sCityName and sTel in the
            // body is replaced, wherever it stands.
            sMailBody = sMailBody.Replace("sItemName", _mdb.ItemName(iItemId, eLang));
            sMailBody = sMailBody.Replace("sCityName", _mdb.CityName(iItemId, eLang));
            sTel = _mdb.ItemTels(iItemId);

            _mdb.sEmailAdd(_Settings.Token.GetItem(iItemId).iMailItemId);

            // The item's web site from the database is the default. The WebSiteAddress value from
            // CResTermsSettings replaces it when that lookup succeeds; any failure there,
            // including an empty list or another setting type, keeps the default.
            sWebSite = _mdb.sWebSite(iItemId);
            try
            {
                CResTermsSettings m_Settings = new CResTermsSettings(_Settings.Token, _mdb, (CWebService)null);
                m_Settings.Fill(iItemId);
                sWebSite = ((CResTermsSetting_WebSiteAddress)m_Settings.GetValues(
                    iItemId,
                    (short)0,
                    _Settings.Token.GetItem(iItemId).iParentItemId, //Parent item Id.
                    (short)0, //Language
                    eResTermsSettings_LineType_t.WebSiteAddress,
                    0,
                    (eOrderLineType_t)(-1),
                    false,
                    false,
                    false,
                    false,
                    0,
                    0,
                    (List<int>)null,
                    (List<int>)null
                    )[0]).sValue;
            }
            catch { }
            if (String.IsNullOrEmpty(sWebSite)) { sWebSite = ""; }

            if (!sWebSite.Contains("http") && !sWebSite.Contains("https"))
            {
                sWebSite = "http://" + sWebSite;
            }

            if (sWebSite != null && sWebSite.Length > 0)
            {
                // The link is added under the phone numbers, so it lands wherever the template has
                // sTel.
                sTel += "<br /><a href='" + sWebSite + "'>" + sWebSite + "</a>";
            }

            sMailBody = sMailBody.Replace("sTel", sTel);

            return true;
        }

        /// <summary>
        /// The public SendMail overloads reload _sSMTPServer from Token.iMailItemId and send from
        /// _sEmailFrom, so the sender is whatever the constructor or the last SendOneMail stored.
        /// </summary>
        public EldeTro.eSendMailStatus_t SendMail(string sEmailTo, eLang_t eLang, string sMailSubject, string sMailBody, eMailType_t eMailType)
        {
            _sSMTPServer = _mdb.GetParam(_Settings.Token.iMailItemId, "SMTPServer");
            return SendMail(_sSMTPServer, _sEmailFrom, sEmailTo, eLang, sMailSubject, sMailBody, "", "", eMailType);
        }
        /// <summary>
        /// Adds picture URLs and an attachment list, with no plain-text part and no CC.
        /// </summary>
        public eSendMailStatus_t SendMail(string sEmailTo, eLang_t eLang, string sMailSubject, string sMailBody, String sAttachPics, String sAttachFile, eMailType_t eMailType)
        {
            _sSMTPServer = _mdb.GetParam(_Settings.Token.iMailItemId, "SMTPServer");
            return SendMail(_sSMTPServer, _sEmailFrom, sEmailTo, eLang, sMailSubject, sMailBody, sAttachPics, sAttachFile, eMailType);
        }
        /// <summary>
        /// Passes "" as the plain-text part, and sCC must not be null, since the main overload
        /// reads its Length.
        /// </summary>
        public eSendMailStatus_t SendMail(string sEmailTo, eLang_t eLang, string sMailSubject, string sMailBody, String sAttachPics, String sAttachFile, eMailType_t eMailType, string sCC)
        {
            _sSMTPServer = _mdb.GetParam(_Settings.Token.iMailItemId, "SMTPServer");
            return SendMail(_sSMTPServer, _sEmailFrom, sEmailTo, eLang, sMailSubject, sMailBody, "", sAttachPics, sAttachFile, eMailType, sCC);
        }

        /// <summary>
        /// The only public overload that supplies a plain-text alternative; it sends no CC.
        /// </summary>
        public eSendMailStatus_t SendMail(string sEmailTo, eLang_t eLang, string sMailSubject, string sMailBody, 
            string sPlainTextBody, String sAttachPics, String sAttachFile, eMailType_t eMailType)
        {
            
            _sSMTPServer = _mdb.GetParam(_Settings.Token.iMailItemId, "SMTPServer");
            return SendMail(_sSMTPServer, _sEmailFrom, sEmailTo, eLang, sMailSubject, sMailBody, sPlainTextBody, sAttachPics, sAttachFile, eMailType, "");
        }

        /// <summary>
        /// Fills in an empty plain-text part and no CC before delegating.
        /// </summary>
        private eSendMailStatus_t SendMail(string sSMTPServer, string sEmailFrom, string sEmailTo, eLang_t eLang, string sMailSubject, string sMailBody, String sAttachPics, String sAttachFiles, eMailType_t eMailType)
        {
            String sPlainTextBody = "";
            return SendMail(sSMTPServer, sEmailFrom, sEmailTo, eLang, sMailSubject, sMailBody, sPlainTextBody, sAttachPics, sAttachFiles, eMailType, "");
        }

        /// <summary>
        /// Sends one mail to a single address and returns its status. The EzSmtp connection is used
        /// when SendMailViaMidalia or SendMailViaSupplier is set, and POD2erp_client always uses
        /// it. GalvaRix.InforUEmail sends when the supplier flag is set; otherwise the mail item's
        /// own SMTP server is used with its stored user name, password, SSL flag and port. A
        /// failure while building the message returns Failed without a LogMailSend entry; every
        /// path that reaches the sending stage ends in one.
        /// </summary>
        private eSendMailStatus_t SendMail(string sSMTPServer, string sEmailFrom, string sEmailTo, eLang_t eLang, string sMailSubject, string sMailBody, string sPlainTextBody, String sAttachPics, String sAttachFiles, eMailType_t eMailType, string sCC)
        {
            Boolean blnSendViaMidalia = false;
            // The provider SMTP is used when SendMailViaMidalia is "true" in any case, or when
            // SendMailViaSupplier equals "True" exactly.
            try
            { blnSendViaMidalia = _Settings.mdb.GetParam("SendMailViaMidalia").ToLower() == "true"; }
            catch { blnSendViaMidalia = false; }

            bool b = false;//Gmail
            // The supplier flag also switches blnSendViaMidalia on, so the supplier route loads
            // the EzSmtp connection and takes its sender address and credentials.
            bool b1 = (_mdb.GetParam("SendMailViaSupplier") == true.ToString());
            blnSendViaMidalia = blnSendViaMidalia | b1;

            // POD2erp_client always uses the EzSmtp connection and never the supplier, whatever
            // the parameters say.
            if (eMailType == eMailType_t.POD2erp_client)
            {
                blnSendViaMidalia = true;
                b1 = false;
            }

            MailAddress from, to;
            MailMessage message;
            SmtpClient smtpClient;
            eSendMailStatus_t SendMailStatus = eSendMailStatus_t.Failed;
            EZdb.ezgocoil.EzSmtp midaliaSmtp = null;
            string key = DateTime.Now.Ticks.ToString();
            string sSavedFileName = System.IO.Path.Combine(_Settings.Token.sRootDataDir, key);

            string[] arrAttachedFile;
            string sFileToAdd;
       
            try
            {
                if (blnSendViaMidalia)
                {
                    // The system connection is used here; SendSimpleCheckMail uses the default
                    // connection instead.
                    midaliaSmtp = CalvoNix.CMailing.EzSmtp(_Settings.Token, (short)EZdb.ezgocoil.EzSmtp.eConnectionCodeTypes.midaliaSystemSmtp);
                }

                // POD2erp mails show an address as display name, either sEmailFrom itself or
                // EzSmtp.SmtpFrom; all other types show the name of Token.iMailItemId in the mail
                // language.
                if (eMailType != eMailType_t.POD2erp)
                {
                    if (blnSendViaMidalia == false)
                    {
                        from = new MailAddress(sEmailFrom, _mdb.ItemName(_Settings.Token.iMailItemId, eLang), Encoding.UTF8);
                    }
                    else
                    {
                        from = new MailAddress(midaliaSmtp.SmtpUser, _mdb.ItemName(_Settings.Token.iMailItemId, eLang), Encoding.UTF8);
                    }
                }
                else
                {
                    if (blnSendViaMidalia == false)
                    {
                        from = new MailAddress(sEmailFrom, sEmailFrom, Encoding.UTF8);
                    }
                    else
                    {
                        from = new MailAddress(midaliaSmtp.SmtpUser, midaliaSmtp.SmtpFrom, Encoding.UTF8);
                    }
                }
                // sEmailTo must be one address: the MailAddress constructor throws FormatException
                // on text it cannot parse, and the catch below turns that into Failed.
                to = new MailAddress(sEmailTo, sEmailTo, Encoding.UTF8);

                message = new MailMessage(from, to);
                // POD2erp stays plain text; every other type is HTML.
                if (eMailType != eMailType_t.POD2erp) { message.IsBodyHtml = true; }

                message.BodyEncoding = System.Text.Encoding.UTF8;
                message.SubjectEncoding = System.Text.Encoding.UTF8;

                message.Subject = sMailSubject;

                // CC takes a single address, and "" means none.
                if (sCC.Length > 0)
                {
                    message.CC.Add(new MailAddress(sCC, sCC, Encoding.UTF8));
                }

                if (b)
                {
                    smtpClient = new SmtpClient("smtp.gmail.com");
                    smtpClient.Timeout = 180000;
                }
                else if (blnSendViaMidalia == false)
                {
                    smtpClient = new SmtpClient(sSMTPServer);
                    smtpClient.Timeout = 180000;
                }
                else
                {
                    smtpClient = new SmtpClient(midaliaSmtp.SmtpHost);
                    smtpClient.Timeout = 180000;
                }

                // Pictures are linked, not attached: entry n of the ';' list replaces the exact
                // placeholder <img src="cid:cidn" alt="" />. Example: "u0;u1" puts u0 into the
                // cid:cid0 tag and u1 into the cid:cid1 tag; placeholders written in any other
                // form stay unchanged.
                sAttachPics = sAttachPics.Trim();
                if (sAttachPics.Length > 0)
                {
                    string[] sAttachPicFiles = sAttachPics.Split(Convert.ToChar(";"));
                    String sAttachedPic = "";
                    try
                    {
                        for (int idx = 0; idx < sAttachPicFiles.Length; idx++)
                        {
                            sAttachedPic = sAttachPicFiles[idx];
                            sMailBody = sMailBody.Replace(string.Format("<img src=\"cid:cid{0}\" alt=\"\" />", idx), string.Format("<img src=\"{0}\" alt=\"\" />", sAttachedPic));
                        }
                    }
                    catch (Exception eee)
                    {
                        CLogger.LogErr("SendMail.sAttachFile.Length>0 sAttachPics: " + sAttachPics, eee);
                        return eSendMailStatus_t.Failed;
                    }
                }

                AlternateView plainView = null;

                // A plain view exists only when text was supplied; it is added to the message
                // before the HTML view below.
                if (sPlainTextBody.Length > 0)
                {
                    plainView = AlternateView.CreateAlternateViewFromString(sPlainTextBody, System.Text.Encoding.UTF8, "text/plain");
                }

                // Created from the body after the picture links are in place, so the links are
                // part of this view.
                AlternateView htmlView = AlternateView.CreateAlternateViewFromString(sMailBody, System.Text.Encoding.UTF8, "text/html");


                sAttachFiles = sAttachFiles.Trim();
                if (sAttachFiles.Length > 0)
                {
                    // Each path is attached on its own; a path that cannot be opened is logged and
                    // skipped, and the mail still goes out without it.
                    arrAttachedFile = sAttachFiles.Split(Convert.ToChar(";"));
                    for (int i = 0; i < arrAttachedFile.Length; i++)
                    {
                        try
                        {
                            sFileToAdd = arrAttachedFile[i];
                            if (sFileToAdd.Length > 0)
                            {
                                System.Net.Mail.Attachment dataAttachment = new System.Net.Mail.Attachment(sFileToAdd, "application/octet-stream");
                                message.Attachments.Add(dataAttachment);
                            }
                        }
                        catch (Exception eee)
                        {
                            CLogger.LogErr("SendMail.sAttachFile.Length>0 sAttachFile: " + arrAttachedFile[i], eee);
                        }
                    }
                }

                if (sPlainTextBody.Length > 0)
                {
                    // Adding the plain view before the HTML view puts HTML last, and mail clients
                    // prefer the last part among alternatives.
                    message.AlternateViews.Add(plainView);
                }

                if (eMailType != eMailType_t.POD2erp)
                {
                    message.AlternateViews.Add(htmlView);
                }
                else
                {
                    // POD2erp sends the body itself as a plain-text view and leaves out the HTML
                    // view.
                    plainView = AlternateView.CreateAlternateViewFromString(sMailBody, System.Text.Encoding.UTF8, "text/plain");
                    message.AlternateViews.Add(plainView);
                }

            }
            catch (Exception ee)
            {
                CLogger.LogErr("SendMail.BuildMailBody - " +
                    "sSMTPServer: " + sSMTPServer + "; " +
                    "sEmailFrom: " + sEmailFrom + "; " +
                    "sEmailTo: " + sEmailTo + "; " +
                    "sMailSubject: " + sMailSubject + "; " +
                    "sMailBody: " + sMailBody + "; " +
                    "sAttachPics: " + sAttachPics + "; " +
                    "sAttachFiles:" + sAttachFiles, ee);
                // This early return skips LogMailSend, so a mail that could not be built leaves no
                // send record.
                return eSendMailStatus_t.Failed;
            }

            bool bEnableSSL = false;
            Int32 iSmtpPort = 0;

            // Only the own-SMTP route reads the item's credentials, SSL flag and port; the EzSmtp
            // route takes all of them from the connection.
            if (!blnSendViaMidalia)
            {
                _sMailUsrName = _mdb.GetParam(_Settings.Token.iMailItemId, "sMailUsrName");
                if (_sMailUsrName == "undefined")
                {
                    _sMailUsrName = "";
                }

                ItemParams cItemParams = new ItemParams { Mdb = _mdb, Token = _Settings.Token };
                _sMailPwd = cItemParams.sMailPwd;

                // Convert.ToBoolean gives false for a null parameter but throws on other text;
                // this call is outside any try, so such a value makes SendMail throw to its
                // caller.
                bEnableSSL = Convert.ToBoolean(_mdb.GetParam(_Settings.Token.iMailItemId, "bEnableSSL"));
                try
                {
                    // A port of 0, whether missing or unreadable, keeps the SmtpClient default
                    // port.
                    iSmtpPort = Convert.ToInt32(_mdb.GetParam(_Settings.Token.iMailItemId, "iSmtpPort"));
                }
                catch
                {
                    iSmtpPort = 0;
                }
            }
            else
            {
                _sMailUsrName = midaliaSmtp.SmtpUser;
            }

            // Sending goes ahead when a user name and a password are both present, or when the
            // EzSmtp or supplier route is active; the non-short-circuit | evaluates every operand.
            if ((_sMailUsrName != null && _sMailPwd != null && _sMailUsrName.Length > 0 && _sMailPwd.Length > 0) | blnSendViaMidalia | b1)
            {
                try
                {
                    if (blnSendViaMidalia)
                    {
                        smtpClient.UseDefaultCredentials = midaliaSmtp.SmtpTrustedUser;
                        smtpClient.Credentials = new NetworkCredential(midaliaSmtp.SmtpUser, midaliaSmtp.SmtpPassword);
                        smtpClient.EnableSsl = midaliaSmtp.EnableSsl;

                    }
                    else
                    { 
                        // Explicit credentials replace the process identity, and the port changes
                        // only when a positive value was configured.
                        smtpClient.UseDefaultCredentials = false;
                        smtpClient.Credentials = new NetworkCredential(_sMailUsrName, _sMailPwd);
                        smtpClient.EnableSsl = bEnableSSL;
                        if (iSmtpPort > 0)
                        {
                            smtpClient.Port = iSmtpPort;
                        }
                    }

                    // The supplier route does not use smtpClient at all. Whether it may send
                    // depends on a license bit of the token: types ordered after Marriage in
                    // eMailType_t test one bit and the rest another, so the order of the enum
                    // matters. Without the bit the status stays Failed and nothing is logged about
                    // it.
                    if (b1)
                    {

                        Boolean allow = false;
                        if (eMailType > eMailType_t.Marriage)
                            allow = (_Settings.Token.iLicenseType & 131072) > 0;
                        else
                            allow = (_Settings.Token.iLicenseType & 262144) > 0;

                        if (allow)
                        {
                            // The body falls back to the plain text when the HTML body is empty.
                            string msgText = String.IsNullOrEmpty(sMailBody) ? sPlainTextBody : sMailBody;

                            //CellActEmail package structured into 1 object
                            var subject = new GalvaRix.InforUEmail()
                            {
                                SenderMail = "noreply@site.example",
                                SenderName = _mdb.ItemName(_Settings.Token.iMailItemId, eLang),
                                Recipients = sEmailTo.Split(';').ToList(),
                                Subject = sMailSubject,
                                Body = msgText,
                            };

                            // Send reports success as a Boolean; on false the status stays Failed
                            // and subject.Error is logged.
                            if (subject.Send())
                            {
                                SendMailStatus = eSendMailStatus_t.Success;
                            }
                            else
                                CLogger.LogErr(String.Format("Sending mail via CellAct Failed: {0}", subject.Error));
                        }
                    }
                    else
                    {
                        // The connection settings are written through LogErr before every send,
                        // with the password masked as ***.
                        CLogger.LogErr(String.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}",
                            smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, _sMailUsrName, "***", smtpClient.UseDefaultCredentials));
                        smtpClient.Send(message);

                        SendMailStatus = eSendMailStatus_t.Success;
                    }

                }
                catch (SmtpFailedRecipientException se)
                {
                    CLogger.LogErr("SendMail.Faild_10: RecipientException: sEmailTo:" + sEmailTo +
                        " sSMTPServer: " + sSMTPServer + ", Will Tty Other Way", se);
                    try
                    {
                        smtpClient.UseDefaultCredentials = true;

                        CLogger.LogErr(string.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}",
                            smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, _sMailUsrName, "***", smtpClient.UseDefaultCredentials));
                        smtpClient.Send(message);

                        SendMailStatus = eSendMailStatus_t.Success;
                    }
                    catch (Exception ee)
                    {
                        CLogger.LogErr("SendMail.Faild_11: sEmailTo:" + sEmailTo + " sSMTPServer: " + sSMTPServer + " sAttachFile: " + sAttachPics + " sMailBody:" + sMailBody   , ee);
                        SendMailStatus = eSendMailStatus_t.Failed;
                    }
                }
                catch (Exception e)
                {
                    Exception currentException = e;
                    string er = string.Empty;

                    // Collects the text of the whole inner-exception chain, so the log also shows
                    // the innermost SMTP or socket error.
                    while (currentException != null)
                    {
                        er += currentException.ToString();
                        currentException = currentException.InnerException;
                    }

                    CLogger.LogErr("SendMail.Faild_12: sEmailTo:" + sEmailTo
                        + " sSMTPServer: " + sSMTPServer
                        + " sAttachFile: " + sAttachPics
                        + " sMailBody:" + sMailBody  + "\n" + er, e);
                    SendMailStatus = eSendMailStatus_t.Failed;
                }
                finally
                {
                    // Disposing the message also disposes its attachments, which releases the
                    // attached files whatever the outcome.
                    message.Dispose();
                }
            }
            else
            {
                // This branch runs only when no user name and password are set and neither the
                // provider nor the supplier is selected. midaliaSmtp is then null, so these calls
                // throw and lead into the fallback below.
                try
                {
                    smtpClient.UseDefaultCredentials = midaliaSmtp.SmtpTrustedUser;
                    smtpClient.Credentials = new NetworkCredential(midaliaSmtp.SmtpUser, midaliaSmtp.SmtpPassword);
                    smtpClient.EnableSsl = midaliaSmtp.EnableSsl;

                    CLogger.LogErr(string.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}",
                                              smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, _sMailUsrName, "***", smtpClient.UseDefaultCredentials));
                    smtpClient.Send(message);
                    SendMailStatus = eSendMailStatus_t.Success;
                }
                catch (SmtpFailedRecipientException se)
                {
                    CLogger.LogErr("SendMail.Faild_20: RecipientException: sEmailTo:" + sEmailTo +
                        " sSMTPServer: " + sSMTPServer + ", Will Try in Other Way", se);
                    SendMailStatus = eSendMailStatus_t.Failed;
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("SendMail.Faild_21: sEmailTo:" + sEmailTo + " sSMTPServer: " + sSMTPServer + " sAttachFile: " + sAttachPics + " sMailBody:" + sMailBody, ee);
                    SendMailStatus = eSendMailStatus_t.Failed;

                    try
                    {
                        smtpClient.UseDefaultCredentials = false;
                        smtpClient.Credentials = CredentialCache.DefaultNetworkCredentials; 

                        CLogger.LogErr(string.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}",
                                  smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, _sMailUsrName, "***", smtpClient.UseDefaultCredentials));
                        smtpClient.Send(message);
                        SendMailStatus = eSendMailStatus_t.Success;
                        CLogger.LogErr("SendMail.Success - Last Try for Test:");
                    }
                    catch (Exception eee)
                    {
                        CLogger.LogErr("SendMail.Faild_Last Try for Test: " +
                                "sEmailTo:" + sEmailTo +
                                " sSMTPServer: " + sSMTPServer +
                                " sAttachFile: " + sAttachPics +
                                " sMailBody:" + sMailBody, eee);
                    }
                }
                finally
                {
                    message.Dispose();
                }
            }

            // Logged under Token.iMailItemId, one entry per call, whichever route was taken.
            _mdb.LogMailSend(_Settings.Token, _Settings.Token.iMailItemId, 0, sEmailTo, eMailType, 0, SendMailStatus);

            return SendMailStatus;
        }

        /// <summary>
        /// Sends a fixed test message through the midaliaDefaultSmtp connection and returns whether
        /// SmtpClient.Send completed without an exception. EnableSsl is not set, so it keeps the
        /// SmtpClient default. On failure the error is logged and shown in a MessageBox. The user
        /// name in the log line is whatever the last send stored.
        /// </summary>
        public Boolean SendSimpleCheckMail(short iItemId)
        {

            MailAddress from = new MailAddress("sender@site.example");
            MailAddress to = new MailAddress("webmaster@site.example");

            MailMessage message = new MailMessage(from, to);
            message.Subject = "Hello From - " + iItemId.ToString();
            message.Body = "Body";
            try
            {
                SmtpClient smtpClient;
                EZdb.ezgocoil.EzSmtp midaliaSmtp = CalvoNix.CMailing.EzSmtp(_Settings.Token, (short)EZdb.ezgocoil.EzSmtp.eConnectionCodeTypes.midaliaDefaultSmtp);

                smtpClient = new SmtpClient(midaliaSmtp.SmtpHost);
                smtpClient.Timeout = 180000;

                smtpClient.UseDefaultCredentials = midaliaSmtp.SmtpTrustedUser;
                smtpClient.Credentials = new NetworkCredential(midaliaSmtp.SmtpUser, midaliaSmtp.SmtpPassword);

                CLogger.LogErr(string.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}",
                                          smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, _sMailUsrName, "***", smtpClient.UseDefaultCredentials));
                smtpClient.Send(message);
             
                return true;

            }
            catch (Exception ee)
            {
                CLogger.LogErr("SendSimpleCheckMail", ee);
                MessageBox.Show(ee.Message);
            }

            return false;
        }
        /// <summary>
        /// Sends mails function will send to array of users
        /// </summary>
        /// <param name="sSMTPServer">SMTPServer selected for item id</param>
        /// <param name="sEmailTo_List">emails to List</param>
        /// <param name="sMailSubject">mail subject</param>
        /// <param name="sMailBody">mail body</param>
        /// <param name="sAttachPics">pictures to be attached (as links)</param>
        /// <param name="sAttachFiles">files to be attached</param>
        /// <returns>returns string with the addresses the mail was sent to, separated by semicolon</returns>
        public String SendMails(short iItemId, short iMailItemId, string sSMTPServer, string sEmailTo_List, string sMailSubject, string sMailBody, String sAttachPics, String sAttachFiles, eMailType_t eMailType, eLang_t eLang)
        {
            // Sends from _sEmailFrom, which SendOneMail sets from the queued item's mail item just
            // before the call.
            return SendMails(iItemId, iMailItemId, sSMTPServer, _sEmailFrom, sEmailTo_List, sMailSubject, sMailBody, sAttachPics, sAttachFiles, eMailType, eLang);

        }
        /// <summary>
        /// Sends one mail to a ';'-separated list and returns the addresses it recorded as
        /// delivered, each followed by ';'. It returns "" when the message could not be built and
        /// null when nothing was recorded. SendMailViaMidalia is read for iMailItemId, while the
        /// Outlook and supplier flags are global parameters. When the status ends as Success, every
        /// listed address is logged under iItemId, as sent or failed according to whether it is in
        /// the result.
        /// </summary>
        public String SendMails(short iItemId, short iMailItemId, string sSMTPServer, string sEmailFrom, string sEmailTo_List, string sMailSubject, string sMailBody, String sAttachPics, String sAttachFiles, eMailType_t eMailType, eLang_t eLang)
        {
            Int32 i;
            String sRes = null;
            Boolean blnSendViaMidalia = false;
            try
            {
                blnSendViaMidalia = _Settings.mdb.GetParam(iMailItemId, "SendMailViaMidalia").ToLower() == "true";
            }
            catch
            {
                blnSendViaMidalia = false;
            }

            Boolean b1 = (_mdb.GetParam("SendMailViaOutlook") == true.ToString());

            Boolean b2 = (_mdb.GetParam("SendMailViaSupplier") == true.ToString());
            blnSendViaMidalia = blnSendViaMidalia | b2;

            MailAddress from;
            MailMessage message;
            SmtpClient smtpClient;
            eSendMailStatus_t SendMailStatus = eSendMailStatus_t.Failed;
            EZdb.ezgocoil.EzSmtp midaliaSmtp = null;
            // Example: "a@x;b@y" gives two entries. A trailing ';' adds an empty entry, so "a@x;"
            // already counts as two.
            String[] aEmailsTo = sEmailTo_List.Split(Convert.ToChar(";"));

            try
            {
                if (blnSendViaMidalia)
                {
                    midaliaSmtp = CalvoNix.CMailing.EzSmtp(_Settings.Token, (short)EZdb.ezgocoil.EzSmtp.eConnectionCodeTypes.midaliaSystemSmtp);
                }

                if (blnSendViaMidalia == false)
                {
                    from = new MailAddress(sEmailFrom, _mdb.ItemName(iItemId, eLang), Encoding.UTF8);
                }
                else
                {
                    from = new MailAddress(midaliaSmtp.SmtpUser, _mdb.ItemName(iItemId, eLang), Encoding.UTF8);
                }

                message = new MailMessage();
                message.From = from;

                // With more than one entry every recipient goes into Bcc, so recipients do not see
                // each other. Entries that MailAddress rejects, such as the empty one from a
                // trailing ';', are skipped without a log entry.
                if (aEmailsTo.Length > 1)
                {
                    // The visible To is sEmailFrom even on the EzSmtp route, where From is the
                    // connection user.
                    message.To.Add(new MailAddress(sEmailFrom, sEmailFrom, Encoding.UTF8));
                    for (i = 0; i < aEmailsTo.Length; i++)
                    {
                        try
                        {
                            MailAddress toItem = new MailAddress(aEmailsTo[i], aEmailsTo[i], Encoding.UTF8);
                            message.Bcc.Add(toItem);
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    // A single address that MailAddress rejects leaves To empty.
                    try
                    {
                        MailAddress toItem = new MailAddress(aEmailsTo[0], aEmailsTo[0], Encoding.UTF8);
                        message.To.Add(toItem);
                    }
                    catch
                    {
                    }
                }

                message.BodyEncoding = System.Text.Encoding.UTF8;

                if (blnSendViaMidalia == false)
                {
                    smtpClient = new SmtpClient(sSMTPServer);
                    smtpClient.Timeout = 180000;
                }
                else
                {
                    smtpClient = new SmtpClient(midaliaSmtp.SmtpHost);
                    smtpClient.Timeout = 180000;
                }

                message.Subject = sMailSubject;
                message.SubjectEncoding = System.Text.Encoding.UTF8;
                message.IsBodyHtml = true;

                // Here sAttachPics is one URL. It replaces the cid:cid0 image placeholder, the
                // background of one exact table tag, and then any remaining cid:cid0 in the body.
                if (sAttachPics.Length > 0)
                {
                    try
                    {
                        string sAttachedPic = sAttachPics;
                        sMailBody = sMailBody.Replace(string.Format("<img src=\"cid:cid{0}\" alt=\"\" />", 0), string.Format("<img src=\"{0}\" alt=\"\" />", sAttachedPic));
                        sMailBody = sMailBody.Replace("<table align=\"center\" background=\"cid:cid0\" width=\"513\" height=\"348px\">", string.Format("<table align=\"center\" background=\"{0}\" width=\"513\" height=\"348px\">", sAttachedPic));
                        sMailBody = sMailBody.Replace("cid:cid0", sAttachedPic);
                    }
                    catch (Exception eee)
                    {
                        CLogger.LogErr("SendMail.sAttachFile.Length>0 sAttachFile: " + sAttachPics, eee);
                        // A failure here returns "", so SendOneMail flags no row.
                        return "";
                    }
                }

                AlternateView htmlView = AlternateView.CreateAlternateViewFromString(sMailBody, System.Text.Encoding.UTF8, "text/html");

                // The whole sAttachFiles string is one file path here, not a ';' list. It is
                // attached only when neither the Outlook nor the supplier flag is set.
                if ((sAttachFiles.Length > 0) && (b1 == false && b2 == false))
                {
                    try
                    {
                        System.Net.Mail.Attachment dataAttachment = new System.Net.Mail.Attachment(sAttachFiles, "application/octet-stream");
                        message.Attachments.Add(dataAttachment);
                    }
                    catch (Exception eee)
                    {
                        CLogger.LogErr("SendMails.sAttachFile.Length>0 sAttachFile: " + sAttachFiles, eee);
                    }
                }

                message.AlternateViews.Add(htmlView);

            }
            catch (Exception ee)
            {
                CLogger.LogErr("SendMails.SendMails", ee);
                return "";
            }

            Boolean bEnableSSL = false;
            Int32 iSmtpPort = 0;

            if (blnSendViaMidalia == false)
            {
                _sMailUsrName = _mdb.GetParam(iMailItemId, "sMailUsrName");
                if (_sMailUsrName == "undefined")
                {
                    _sMailUsrName = "";
                }

                // The password comes from Token.iMailItemId through ItemParams, while the user
                // name above comes from iMailItemId; the two can differ when SendOneMail sends for
                // another item.
                ItemParams cItemParams = new ItemParams { Mdb = _mdb, Token = _Settings.Token };
                _sMailPwd = cItemParams.sMailPwd;
                // As in SendMail, bEnableSSL text that is not a boolean throws out of this method,
                // and SendOneMail's inner catch logs it.
                bEnableSSL = Convert.ToBoolean(_mdb.GetParam(iMailItemId, "bEnableSSL"));
                try
                {
                    iSmtpPort = Convert.ToInt32(_mdb.GetParam(iMailItemId, "iSmtpPort"));
                }
                catch
                {
                    iSmtpPort = 0;
                }
            }
            else
            {
                _sMailUsrName = midaliaSmtp.SmtpUser;
            }


            // COutlookMail receives only message.To[0]: the sender's own address when several
            // recipients were given, the recipient when there was one. sRes is not filled on this
            // route.
            if (b1)
            {
                COutlookMail outlookviaMidalia = new COutlookMail();
                string outlookEmailAddress = message.To[0].Address.ToString();
                if (outlookviaMidalia.SendViaOutlook(outlookEmailAddress, "", "", sMailSubject, sMailBody, sAttachPics, sAttachFiles))
                {
                    SendMailStatus = eSendMailStatus_t.Success;
                }

            }
            else
            {
                if ((_sMailUsrName != null && _sMailPwd != null && _sMailUsrName.Length > 0 && _sMailPwd.Length > 0) | blnSendViaMidalia | b2)
                {
                    try
                    {
                        if (blnSendViaMidalia)
                        {
                            smtpClient.UseDefaultCredentials = midaliaSmtp.SmtpTrustedUser;
                            smtpClient.Credentials = new NetworkCredential(midaliaSmtp.SmtpUser, midaliaSmtp.SmtpPassword);
                            smtpClient.EnableSsl = midaliaSmtp.EnableSsl;

                        }
                        else
                        {
                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.Credentials = new NetworkCredential(_sMailUsrName, _sMailPwd);
                            smtpClient.EnableSsl = bEnableSSL;
                            if (iSmtpPort > 0)
                            {
                                smtpClient.Port = iSmtpPort;
                            }
                        }


                        // One InforUEmail per address, and only accepted addresses are added to
                        // sRes. The status is set to Success before the loop, so the per-address
                        // log below runs and marks each address by whether it reached sRes.
                        // Example: a@x accepted and b@y refused gives "a@x;".
                        if (b2)
                        {
                            Boolean allow = false;
                            if (eMailType > eMailType_t.Marriage)
                                allow = (_Settings.Token.iLicenseType & 131072) > 0;
                            else
                                allow = (_Settings.Token.iLicenseType & 262144) > 0;

                            if (allow)
                            {
                                SendMailStatus = eSendMailStatus_t.Success;

                                for (int i1 = 0; i1 < aEmailsTo.Length; i1++)
                                {
                                    string msgText = sMailBody;

                                    //CellActEmail package structured into 1 object
                                    var subject = new GalvaRix.InforUEmail()
                                    {
                                        SenderMail = "noreply@site.example",
                                        SenderName = _mdb.ItemName(_Settings.Token.iMailItemId, eLang),
                                        Recipients = new List<string> { aEmailsTo[i1] },
                                        Subject = sMailSubject,
                                        Body = msgText,
                                    };

                                    if (subject.Send())
                                    {
                                        sRes += String.Format("{0};", aEmailsTo[i1]);
                                        SendMailStatus = eSendMailStatus_t.Success;
                                    }
                                    else
                                        CLogger.LogErr(String.Format("Sending mail via CellAct Failed: {0}", subject.Error));
                                }
                            }
                        }
                        else
                        {
                            CLogger.LogErr(String.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}",
                                    smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, _sMailUsrName, "***", smtpClient.UseDefaultCredentials));
                            smtpClient.Send(message);

                            SendMailStatus = eSendMailStatus_t.Success;

                            // The To and the Bcc addresses are recorded, so the guests in Bcc count as sent.
                            foreach (var s in message.To.Concat(message.Bcc))
                            {
                                sRes += String.Format("{0};", s.Address);
                            }
                        }
                    }
                    catch (SmtpFailedRecipientsException e1)
                    {
                        for (i = 0; i < e1.InnerExceptions.Length; i++)
                        {
                            String failedToE = e1.InnerExceptions[i].FailedRecipient;
                            failedToE = failedToE.Replace("<", "");
                            failedToE = failedToE.Replace(">", "");

                            CLogger.LogErr("SendMail.Failed_31: RecipientsException sEmailTo:" + failedToE
                                + " sSMTPServer: " + sSMTPServer
                                + " sAttachFile: " + sAttachPics
                                + " sMailBody:" + sMailBody, e1);
                        }
                        SendMailStatus = eSendMailStatus_t.Success;
                    }
                    catch (SmtpFailedRecipientException se)
                    {
                        String failedToE = se.FailedRecipient;
                        failedToE = failedToE.Replace("<", "");
                        failedToE = failedToE.Replace(">", "");

                        CLogger.LogErr("SendMail.Failed_32: RecipientException: sEmailTo:" + failedToE
                            + " sSMTPServer: " + sSMTPServer
                            + " sAttachFile: " + sAttachPics
                            + " sMailBody:" + sMailBody, se);
                        SendMailStatus = eSendMailStatus_t.Success;
                    }
                    catch (Exception e)
                    {
                        // Any other error gets one more attempt with UseDefaultCredentials set to
                        // true, which swaps in the process's default network credentials; on
                        // success the To and Bcc addresses are recorded.
                        CLogger.LogErr("SendMail.Try in Other Way", e);

                        try
                        {
                            smtpClient.UseDefaultCredentials = true;
                            CLogger.LogErr(string.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}",
                                smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, _sMailUsrName, "***", smtpClient.UseDefaultCredentials));
                            smtpClient.Send(message);
                            SendMailStatus = eSendMailStatus_t.Success;
                            foreach (var s in message.To.Concat(message.Bcc))
                            {
                                sRes += String.Format("{0};", s.Address);
                            }
                        }
                        catch (SmtpFailedRecipientsException e1)
                        {
                            for (i = 0; i < e1.InnerExceptions.Length; i++)
                            {
                                String failedToE = e1.InnerExceptions[i].FailedRecipient;
                                failedToE = failedToE.Replace("<", "");
                                failedToE = failedToE.Replace(">", "");

                                CLogger.LogErr("SendMail.Failed_41: RecipientsException sEmailTo:" + failedToE
                                    + " sSMTPServer: " + sSMTPServer
                                    + " sAttachFile: " + sAttachPics
                                    + " sMailBody:" + sMailBody, e1);
                            }
                            SendMailStatus = eSendMailStatus_t.Success;
                        }
                        catch (SmtpFailedRecipientException se)
                        {
                            String failedToE = se.FailedRecipient;
                            failedToE = failedToE.Replace("<", "");
                            failedToE = failedToE.Replace(">", "");

                            CLogger.LogErr("SendMail.Failed_42: RecipientException: sEmailTo:" + failedToE
                                + " sSMTPServer: " + sSMTPServer
                                + " sAttachFile: " + sAttachPics
                                + " sMailBody:" + sMailBody, se);
                            SendMailStatus = eSendMailStatus_t.Success;
                        }
                        catch (Exception eee)
                        {
                            CLogger.LogErr("SendMail.Failed_43: sEmailTo_List:" + sEmailTo_List
                             + " sSMTPServer: " + sSMTPServer
                                  + " sAttachPics: " + sAttachPics
                                  + " sMailBody:" + sMailBody, eee);
                            CLogger.LogErr(string.Format("SendMail.Failed_43: {0}, EnableSsl: {1}, Host: {2}, Port: {3}, User: [{4}], Pass: [{5}], UseDefaultCredentials: {6}",
                                eee.Message, smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, _sMailUsrName, "***", smtpClient.UseDefaultCredentials));

                            SendMailStatus = eSendMailStatus_t.Failed;
                        }
                    }
                    finally
                    {
                        message.Dispose();
                    }
                }
                else
                {
                    // Reached with no user name or password and with neither the EzSmtp nor the
                    // supplier route active: the mail goes to sSMTPServer with the process's
                    // default network credentials.
                    try
                    {
                        smtpClient.UseDefaultCredentials = true;
                        CLogger.LogErr(string.Format("smtpClient.Send: EnableSsl: {0}, Host: {1}, Port: {2}, User: [{3}], Pass: [{4}], UseDefaultCredentials: {5}",
                                smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, _sMailUsrName, "***", smtpClient.UseDefaultCredentials));
                        smtpClient.Send(message);
                        SendMailStatus = eSendMailStatus_t.Success;
                        foreach (var s in message.To.Concat(message.Bcc))
                        {
                            sRes += String.Format("{0};", s.Address);
                        }

                    }
                    catch (SmtpFailedRecipientsException e1)
                    {
                        for (i = 0; i < e1.InnerExceptions.Length; i++)
                        {
                            String failedToE = e1.InnerExceptions[i].FailedRecipient;
                            failedToE = failedToE.Replace("<", "");
                            failedToE = failedToE.Replace(">", "");

                            CLogger.LogErr("SendMail.Failed_51: RecipientsException sEmailTo:" + failedToE
                                + " sSMTPServer: " + sSMTPServer
                                + " sAttachFile: " + sAttachPics
                                + " sMailBody:" + sMailBody, e1);
                        }
                        SendMailStatus = eSendMailStatus_t.Success;
                    }
                    catch (SmtpFailedRecipientException se)
                    {
                        String failedToE = se.FailedRecipient;
                        failedToE = failedToE.Replace("<", "");
                        failedToE = failedToE.Replace(">", "");

                        CLogger.LogErr("SendMail.Failed_52: RecipientException: sEmailTo:" + failedToE
                            + " sSMTPServer: " + sSMTPServer
                            + " sAttachFile: " + sAttachPics
                            + " sMailBody:" + sMailBody, se);
                        SendMailStatus = eSendMailStatus_t.Success;
                    }
                    catch (Exception e)
                    {
                        CLogger.LogErr("SendMail.Failed_43: sEmailTo_List:" + sEmailTo_List
                             + " sSMTPServer: " + sSMTPServer
                                  + " sAttachPics: " + sAttachPics
                                  + " sMailBody:" + sMailBody, e);
                        CLogger.LogErr(string.Format("SendMail.Failed_43: {0}, EnableSsl: {1}, Host: {2}, Port: {3}, User: [{4}], Pass: [{5}], UseDefaultCredentials: {6}",
                            e.Message, smtpClient.EnableSsl, smtpClient.Host, smtpClient.Port, _sMailUsrName, "***", smtpClient.UseDefaultCredentials));

                        SendMailStatus = eSendMailStatus_t.Failed;
                    }
                    finally
                    {
                        message.Dispose();
                    }
                }
            }

            // Per-address record under iItemId. Example: aEmailsTo a@x and b@y with sRes "a@x;"
            // logs a@x as Success and b@y as Failed. Matching is exact, so the same address with
            // different capitals counts as failed.
            if (SendMailStatus == eSendMailStatus_t.Success)
            {
                var success = sRes == null ? new List<string>() : sRes.Split(';').ToList();

                for (i = 0; i < aEmailsTo.Length; i++)
                {
                    List<String> fff = success.Where(S => S == (aEmailsTo[i]).ToString()).ToList();
                    _mdb.LogMailSend(_Settings.Token, iItemId, 0, aEmailsTo[i].ToString(), eMailType, 0,
                        fff.Count > 0 ? eSendMailStatus_t.Success : eSendMailStatus_t.Failed);
                }
            }

            return sRes;
        }
        #endregion
    }

    /// <summary>The mail parameters of the mail item (Token.iMailItemId) that the mail sending reads.</summary>
    public class ItemParams
    {
        /// <summary>
        /// Both fields must be set before sMailPwd is read, since its getter uses them. The
        /// password comes from the token's mail item, not from the item being sent.
        /// </summary>
        public EZdb.CMdb Mdb;
        public EZMisc.CInfoToken Token;

        /// <summary>The SMTP password (param sMailPwd); "" when not set.</summary>
        public string sMailPwd
        {
            get { return Mdb.GetParam(Token.iMailItemId, "sMailPwd") ?? ""; }
        }
    }
}
